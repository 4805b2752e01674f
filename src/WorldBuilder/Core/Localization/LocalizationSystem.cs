/*
 * Loads per-domain localization tables from CSV files and looks up texts by key. Each registered
 * folder is read for English first and then for the current language, both into one dictionary.
 * Current-language entries therefore overwrite English ones, and English remains for keys left
 * untranslated. Lookups search one domain, or all domains in registration order, and can fill
 * $(name) placeholders from a parameter dictionary. Setup picks the language, registers the core
 * folder and keeps the settings object that ChangeLanguage writes to.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;

using UnityEngine;
using UnityEngine.UIElements;

using CsvHelper;
using System.Globalization;
using WorldBuilder.Plugins;

using WorldBuilder.Settings;

namespace WorldBuilder.Core.Localization
{
	public class LocalizationSystem : ILocalizationSystem
	{
		private class LocalizationFolder
		{
			public string Domain;
			public string Path;
		}

		public const string CORE_DOMAIN_NAME = "com.fentazo.world-builder.core";
		private static readonly string ENGLISH_LOCALIZATION_FILE_NAME = string.Format("{0}.csv", SystemLanguage.English);
		SettingsSystem m_BuilderSettings;
		List<LocalizationFolder> m_LocalizationFolders = new List<LocalizationFolder>();
		Dictionary<string, string> m_Localizations = new Dictionary<string, string>();
		List<string> m_Domains = new List<string>();

		const string USE_SYSTEM_LANGUAGE_SETTINGS_KEY = "useSystemLanguage";
		const string LANGUAGE_SETTINGS_KEY = "language";

		SystemLanguage m_Language = SystemLanguage.English;
		public SystemLanguage Language { get { return m_Language; } }

		public void Setup(SettingsSystem builderSettings)
		{
			m_BuilderSettings = builderSettings;

			if (builderSettings.ReadBool(USE_SYSTEM_LANGUAGE_SETTINGS_KEY, true))
			{
				m_Language = Application.systemLanguage;
			}
			else
			{
				m_Language = SystemLanguage.English;
				// When following the system language is turned off, the language name stored in
				// the settings is used.
				Enum.TryParse<SystemLanguage>(builderSettings.ReadString(LANGUAGE_SETTINGS_KEY), out m_Language);
			}

			RegisterLocalizationFolder(CORE_DOMAIN_NAME, Path.Combine(Application.streamingAssetsPath, "Localization"));
		}

		public void RegisterLocalizationPluginFolders(PluginProvider pluginProvider)
		{
			IEnumerable<ILocalization> localizationPlugins = pluginProvider.GetPlugins<ILocalization>();
			foreach (var plugin in localizationPlugins)
			{
				PluginBase pluginBase = (PluginBase)plugin;
				// A plugin's domain is its full type name, and its folder sits inside the plugin's
				// library folder.
				RegisterLocalizationFolder(pluginBase.GetType().FullName, System.IO.Path.Combine(pluginBase.LibraryFolder, plugin.LocalizationFolderName));
			}
		}

		public void RegisterLocalizationFolder(string domain, string folderPath)
		{
			LocalizationFolder localization = new LocalizationFolder();
			localization.Domain = domain;
			localization.Path = folderPath;
			m_LocalizationFolders.Add(localization);

			string filePath = Path.Combine(localization.Path, ENGLISH_LOCALIZATION_FILE_NAME);
			bool loadSuccesful = LoadLocalizationFile(localization.Domain, filePath);
			if (!loadSuccesful)
			{
				Debug.LogWarning("Missing a localization file for English at: " + filePath);
			}

			// A missing file for the current language is not reported; English alone is then used
			// for that folder.
			filePath = Path.Combine(localization.Path, string.Format("{0}.csv", m_Language));
			loadSuccesful = LoadLocalizationFile(localization.Domain, filePath);

			// The order of domains here decides which domain wins in the key-only Localize.
			m_Domains.Add(domain);
		}

		/// <summary>
		/// Stores the choice and turns off following the system language. It then rebuilds the
		/// dictionary from every registered folder: all English files first, then all files for the
		/// new language.
		/// </summary>
		public void ChangeLanguage(SystemLanguage language)
		{
			m_Language = language;
			m_BuilderSettings.WriteBool(USE_SYSTEM_LANGUAGE_SETTINGS_KEY, false);
			m_BuilderSettings.WriteString(LANGUAGE_SETTINGS_KEY, m_Language.ToString());
			m_BuilderSettings.Save();

			m_Localizations.Clear();
			foreach (LocalizationFolder locFolder in m_LocalizationFolders)
			{
				string filePath = Path.Combine(locFolder.Path, ENGLISH_LOCALIZATION_FILE_NAME);
				bool loadSuccesful = LoadLocalizationFile(locFolder.Domain, filePath);
				if (!loadSuccesful)
				{
					Debug.LogWarning("Missing a localization file for English at: " + filePath);
				}
			}

			foreach (LocalizationFolder locFolder in m_LocalizationFolders)
			{
				string filePath = Path.Combine(locFolder.Path, string.Format("{0}.csv", language));
				bool loadSuccesful = LoadLocalizationFile(locFolder.Domain, filePath);
			}
		}

		/// <summary>
		/// Returns the first non-empty text found across domains; an entry with empty text counts
		/// as missing. When nothing is found, it logs a warning and returns the key itself.
		/// </summary>
		public string Localize(string key, Dictionary<string, string> parameters = null)
		{
			string text = "";
			foreach (string domain in m_Domains)
			{
				text = Localize(domain, key, parameters, true);
				if (!string.IsNullOrEmpty(text))
				{
					break;
				}
			}

			if (string.IsNullOrEmpty(text))
			{
				Debug.LogWarning("The localized text with the key \"" + key + "\" couldn't be found!");
				text = key;
			}

			return text;
		}

		public string Localize(string domain, string key, Dictionary<string, string> parameters = null)
		{
			return Localize(domain, key, parameters, false);
		}

		public void LocalizeAll(VisualElement root, string domain, Dictionary<string, string> parameters = null)
		{
			UQueryBuilder<Label> labels = root.Query<Label>();
			foreach (Label label in labels.ToList())
			{
				label.text = Localize(domain, label.name, parameters);
			}
		}

		bool LoadLocalizationFile(string domain, string path)
		{
			if (!File.Exists(path))
			{
				return false;
			}

			using (var reader = new StreamReader(path))
			using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture))
			{
				var records = csv.GetRecords<LocalizationEntry>().ToList();
				foreach (LocalizationEntry entry in records)
				{
					// The stored key is the domain and key joined directly; for example, domain
					// "ui" and key "ok" give "uiok". A later row or file with the same joined key
					// overwrites the earlier one.
					m_Localizations[domain + entry.Key] = entry.LocalizedText;
				}
			}

			return true;
		}

		string Localize(string domain, string key, Dictionary<string, string> parameters, bool supressWarnings)
		{
			string text = "";
			try
			{
				// A missing key returns null, which the key-only overload treats as not found.
				if (!m_Localizations.TryGetValue(domain + key, out text))
				{
					if (!supressWarnings)
					{
						Debug.LogWarning("The localized text with the key \"" + key + "\" and the domain \"" + domain + "\" couldn't be found!");
					}
					return null;
				}
				// Each placeholder whose name is in the parameters is replaced everywhere by
				// Replace. An unknown one is stepped past by moving the search start one character
				// beyond it. For example, "Hi $(user), $(x)" with user = "Ann" becomes "Hi Ann,
				// $(x)".
				if (parameters != null)
				{
					int startIndex = 0;
					string valueKey = GetNextValueKey(text, ref startIndex);
					while (!string.IsNullOrEmpty(valueKey))
					{
						if (parameters.ContainsKey(valueKey))
						{
							text = text.Replace("$(" + valueKey + ")", parameters[valueKey]);
						}
						else
						{
							startIndex = text.IndexOf("$(" + valueKey + ")", startIndex) + 1;
						}
						valueKey = GetNextValueKey(text, ref startIndex);
					}
				}
			}
			catch
			{
				Debug.LogWarning("Failed to get localization with key: " + key);
			}
			return text;
		}

		/// <summary>
		/// Returns the name inside the next $( ) at or after startIndex, or null when none remains.
		/// A name starting with # ends the scan and only moves startIndex to its closing
		/// parenthesis. A doubled closing parenthesis is taken into the name, so "$(a))" yields
		/// "a)".
		/// </summary>
		string GetNextValueKey(string text, ref int startIndex)
		{
			int start = text.IndexOf("$(", startIndex);
			if (start < 0)
			{
				return null;
			}

			if (text[start + 2] == '#')
			{
				startIndex = text.IndexOf(")", start);
				return null;
			}

			int end = text.IndexOf(")", start);
			if (end < 0)
			{
				return null;
			}

			if (end + 1 < text.Length && text[end + 1] == ')')
			{
				end++;
			}

			return text.Substring(start + 2, end - (start + 2));
		}

		/// <summary>
		/// Logs every stored joined key with its text, one pair per line.
		/// </summary>
		void PrintOutKeyList()
		{
			string text = "";
			foreach (KeyValuePair<string, string> localization in m_Localizations)
			{
				text += localization.Key + " = " + localization.Value + "\n";
			}
			Debug.Log(text);
		}
	}
}
