using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
	/// <summary>
	/// Keeps at most one custom theme sheet applied on top of every enabled UIDocument, and
	/// remembers which one.
	/// </summary>
	public class UICustomThemeLoader : MonoBehaviour, Plugins.Themes.IUIThemeLoader
	{
		[SerializeField]
		private Plugins.ReferenceProvider m_ReferenceProvider;

		[SerializeField]
		private List<string> m_AvailableThemeNames = new List<string>();
		private string m_CurrentThemeName = "";

		private const string DEFAULT_THEME_NAME = "Default";

		private ThemeStyleSheet m_CustomTheme = null;
		private bool m_IsThemeSelectionAllowed = true;

		// Settings properties

		public bool IsThemeSelectionAllowed { get { return m_IsThemeSelectionAllowed; } }

		/// <summary>
		/// Returns a copy, so callers cannot alter the serialized list.
		/// </summary>
		public List<string> AvailableThemeNames { get { return new List<string>(m_AvailableThemeNames); } }

		public string CurrentThemeName { get { return m_CurrentThemeName; } }

		public bool UseSelectedTheme { get { return m_ReferenceProvider.BuilderSettings.ReadBool(SETTINGS_USE_SELECTED_THEME_KEY, false); } }

		private const string SETTINGS_USE_SELECTED_THEME_KEY = "useSelectedTheme";
		private const string SETTINGS_SELECTED_THEME_NAME_KEY = "selectedThemeName";

		public void Setup(Plugins.ITheme theme)
		{
			// A saved selection wins over the supplied theme. An empty saved name reaches
			// ChangeTheme as "", which removes any custom sheet.
			if (UseSelectedTheme)
			{
				ChangeTheme(m_ReferenceProvider.BuilderSettings.ReadString(SETTINGS_SELECTED_THEME_NAME_KEY, ""), false);
			}
			else if (theme != null)
			{
				ChangeTheme(theme.ThemeName, false);
			}
		}

		/// <summary>
		/// Assigns a given theme to a set of actions to be executed on it.
		/// </summary>
		/// <param name="themeName">The name of the theme.</param>
		/// <param name="save">If true, the style sheet will be stored as a user preference in the project settings.</param>
		public void ChangeTheme(string themeName, bool save)
		{
			// "Default" means no custom sheet, so the current name becomes null rather than
			// "Default".
			if (themeName == DEFAULT_THEME_NAME)
				themeName = null;

			ThemeStyleSheet customTheme = null;
			if (!string.IsNullOrEmpty(themeName))
			{
				customTheme = Resources.Load<ThemeStyleSheet>("CustomThemes/" + themeName);
				// An unknown theme leaves the applied sheet, the current name and the stored
				// preference unchanged.
				if (customTheme == null)
					return;
			}

			// Apply theme
			UIDocument[] documents = FindObjectsOfType<UIDocument>();
			foreach (UIDocument document in documents)
			{
				// Disabled documents keep their old sheets. ApplyCustomTheme covers documents
				// shown later.
				if (!document.enabled)
					continue;

				// The previous sheet is removed first, so themes never stack.
				if (m_CustomTheme != null)
					document.rootVisualElement.styleSheets.Remove(m_CustomTheme);

				if (customTheme != null)
					document.rootVisualElement.styleSheets.Add(customTheme);
			}

			// Update remembered theme name
			m_CustomTheme = customTheme;
			m_CurrentThemeName = themeName;

			// Save theme preference
			m_ReferenceProvider.BuilderSettings.WriteString(SETTINGS_SELECTED_THEME_NAME_KEY, themeName);

			Debug.Log("Custom theme loaded: " + (string.IsNullOrEmpty(themeName) ? DEFAULT_THEME_NAME : themeName));
		}

		public void ApplyCustomTheme(UIDocument target)
		{
			if (m_CustomTheme != null && target != null)
				target.rootVisualElement.styleSheets.Add(m_CustomTheme);
		}

		/// <summary>
		/// Disable theme selection from the application settings. Should be used for example by websites that have their own theming system.
		/// Will not prevent custom themes from loading if loaded before this is called.
		/// </summary>
		public void DontAllowThemeSelection()
		{
			m_IsThemeSelectionAllowed = false;
		}

		/// <summary>
		/// Gets the index of currentThemeName in m_AvailableThemeNames.
		/// </summary>
		/// <returns>The index of the current theme name, or 0 if it is not found.</returns>
		public int GetCurrentThemeId()
		{
			for (int i = 0; i < m_AvailableThemeNames.Count; i++)
			{
				if (m_AvailableThemeNames[i] == m_CurrentThemeName)
					return i;
			}

			// Also returns 0 for the default theme, whose name is null and so is not in the list.
			return 0;
		}

		public void SetUseSelectedTheme(bool useSelectedTheme)
		{
			m_ReferenceProvider.BuilderSettings.WriteBool(SETTINGS_USE_SELECTED_THEME_KEY, useSelectedTheme, false);
			// Clears the stored name when the preference is turned off, so Setup falls back to the
			// supplied theme.
			m_ReferenceProvider.BuilderSettings.WriteString(SETTINGS_SELECTED_THEME_NAME_KEY, useSelectedTheme ? m_CurrentThemeName : "", false);
			m_ReferenceProvider.BuilderSettings.Save();
		}

		/// <summary>
		/// Gets the currently selected ThemeName.
		/// </summary>
		/// <returns>The currently selected theme name.</returns>
		public string GetCurrentThemeName()
		{
			// Throws when the list is empty. It returns the first entry when the current theme is
			// not listed.
			return m_AvailableThemeNames[GetCurrentThemeId()];
		}

		/// <summary>
		/// Checks if a theme with the given name exists in m_AvailableThemeNames.
		/// </summary>
		/// <param name="name">The theme name to search for.</param>
		/// <returns>Returns true if the theme with the given name was found in m_AvailableThemeNames, false otherwise.</returns>
		public bool DoesThemeExists(string name)
		{
			foreach (string themeName in m_AvailableThemeNames)
			{
				if (themeName == name)
					return true;
			}

			return false;
		}
	}
}
