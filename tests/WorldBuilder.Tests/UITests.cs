/*
 * The constructor finds the player build above the test binaries and resets the player loop there.
 * It then sets up localization, the ReferenceProvider and the UIElementFactory and links them both
 * ways. Scene makes each component on an inactive object, sets its private fields by reflection
 * and then activates it, so Awake already sees those fields. Tests then act through
 * PlayerUICommands, clicking and typing by element name, and check the results on the controls or
 * in text dumps.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder;
using WorldBuilder.Core.Localization;
using WorldBuilder.Plugins;
using WorldBuilder.Settings;
using WorldBuilder.UI;
using Xunit;

// UI infrastructure: popups, tables, the colour picker and validated text fields, built by the scene's UI
// systems (fields set as the start sets them) and driven as the user clicks and types.
[Collection("Player")]
public class UITests : IDisposable
{
	readonly PanelSettings m_Panel;
	readonly ReferenceProvider m_References;
	readonly UIElementFactory m_Factory;

	public UITests()
	{
		// Walks up parent folders until one holds build/player/WorldBuilder_Data; if none does,
		// GetDirectoryName reaches null at the root and Path.Combine throws.
		string folder = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(folder, "build", "player", "WorldBuilder_Data")))
			folder = Path.GetDirectoryName(folder);
		PlayerLoop.Reset(Path.Combine(folder, "build", "player"));
		m_Panel = ScriptableObject.CreateInstance<PanelSettings>();
		var localization = new LocalizationSystem();
		localization.Setup(new SettingsSystem());
		// The provider needs the factory and the factory needs the provider, so the provider is
		// built first and its m_ElementFactory is set once the factory exists.
		m_References = Scene<ReferenceProvider>(("m_IconProvider", ScriptableObject.CreateInstance<IconProvider>()), ("m_StartUIDocument", Document()));
		m_References.SetLocalizationSystem(localization);
		m_Factory = Scene<UIElementFactory>(("m_ReferenceProvider", m_References));
		Set(m_References, "m_ElementFactory", m_Factory);
	}

	public void Dispose() => PlayerLoop.Reset();

	/// <summary>
	/// Sets a private instance field by name; an unknown name makes GetField return null and the
	/// call throw.
	/// </summary>
	static void Set(object target, string field, object value) =>
		target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

	/// <summary>A component on its own object, its fields set before it wakes (as a scene is loaded).</summary>
	static T Scene<T>(params (string field, object value)[] fields) where T : Component
	{
		var go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		T component = go.AddComponent<T>();
		foreach (var (field, value) in fields)
			Set(component, field, value);
		go.SetActive(true);
		return component;
	}

	/// <summary>A shown document with the view of that name.</summary>
	UIDocument Document(string view = null)
	{
		// The object stays inactive while panel and tree are set, so both are in place when the
		// document is enabled; with no view the tree is null and the root starts empty.
		var go = new GameObject(view ?? "Document");
		go.SetActive(false);
		var document = go.AddComponent<UIDocument>();
		document.panelSettings = m_Panel;
		document.visualTreeAsset = view == null ? null : Resources.Load<VisualTreeAsset>("Views/" + view);
		go.SetActive(true);
		return document;
	}

	/// <summary>
	/// A reply not starting with clicked, such as for an element not found, fails the test at the
	/// click itself.
	/// </summary>
	static void Click(string element) => Assert.StartsWith("clicked", PlayerUICommands.Click(element));

	/// <summary>
	/// As with Click, a reply not starting with typed fails the test at once.
	/// </summary>
	static void Type(string element, string text) => Assert.StartsWith("typed", PlayerUICommands.Type(element, text));

	[Fact]
	public void Popup_runs_the_clicked_buttons_action_and_closes_and_the_next_popup_waits_until_then()
	{
		UIDocument popups = Document("Popups");
		PopupSystem system = Scene<PopupSystem>(("m_ReferenceProvider", m_References), ("m_MainDocument", popups),
			("m_PopupContainerName", "PopupContainer"), ("popupTemplate", Resources.Load<VisualTreeAsset>("Views/Popup")),
			("templatePopupTemplate", Resources.Load<VisualTreeAsset>("Views/TemplatePopup")), ("m_ButtonContainerName", "PopupButtons"),
			("m_TitleTextName", "PopupTitle"), ("m_TextName", "PopupText"), ("m_TemplateContainerName", "PopupContent"));
		string answer = null;
		// Two popups are requested; the first is shown and the second waits, so after two frames
		// the dump has no Saved.
		system.ShowYesNoPopup("Delete project", "Delete it?", () => answer = "yes", () => answer = "no");
		system.ShowOkPopup("Saved", "The project is saved.");
		PlayerLoop.RunFrames(2);
		Assert.DoesNotContain("Saved", PlayerUICommands.Dump(null));

		Click("Yes");
		Assert.Equal("yes", answer);
		// Sixty frames let the closed popup leave and the waiting one appear.
		PlayerLoop.RunFrames(60);
		string shown = PlayerUICommands.Dump(null);
		Assert.DoesNotContain("Delete project", shown);
		Assert.Contains("Saved", shown);

		Click("Ok");
		PlayerLoop.RunFrames(60);
		// After Ok the popup container has no children left.
		Assert.Equal(0, popups.rootVisualElement.Q("PopupContainer").childCount);
	}

	[Fact]
	public void Table_adds_rows_and_reports_the_selected_row()
	{
		// Exclusive selection: clicking another row moves the selection to it, and clicking the
		// selected row again clears it.
		IUITable table = m_Factory.CreateTable(Document().rootVisualElement, new[] { "Name", "Size" }, new[] { 0, 50 }, selectability: IUITable.Selectability.Exclusive);
		table.Add(new[] { "Alpha", "1" }, "alpha");
		table.Add(new[] { "Beta", "2" }, "beta");
		Assert.Equal(2, table.LineCount);

		Click("Alpha");
		Assert.Equal(new[] { "alpha" }, table.GetAllSelectedDataAs<string>());
		Click("Beta");
		Assert.Equal(new[] { "beta" }, table.GetAllSelectedDataAs<string>());
		Click("Beta");
		Assert.Empty(table.GetAllSelectedDataAs<string>());
	}

	[Fact]
	public void Colour_picker_hex_field_sets_the_colour_of_the_field_that_opened_it()
	{
		UIDocument document = Document();
		Scene<UIColorPickerController>(("m_ReferenceProvider", m_References), ("m_Document", document));
		PlayerLoop.RunFrames(1);
		Color chosen = Color.white;
		IUIColorField field = m_Factory.CreateColorField(document.rootVisualElement, Color.white, color => chosen = color);

		Click("ColorFieldButton");
		Type("HEX-Code", "ff000080");
		// ff000080 is read as RGBA: red ff = 1, green 0, blue 0, alpha 80 hex = 128, giving
		// 128/255.
		Assert.Equal(new Color(1, 0, 0, 128 / 255f), chosen);
		Assert.Equal(chosen, field.GetColor());
		Assert.Contains("HEX-Code: ff000080", PlayerUICommands.Dump(null)); // what the user typed stays
	}

	[Fact]
	public void Validated_text_field_marks_invalid_input()
	{
		// IsValidFolderName rejects my:folder, so the field gets the invalid class, and accepting
		// my folder removes that class again.
		TextField folder = m_Factory.CreateTextField(Document().rootVisualElement, "Folder", TextFieldStyles.IsValidFolderName, "FolderField");
		Type("FolderField", "my:folder");
		Assert.Contains("standard-text-field-invalid", folder.GetClasses());
		Type("FolderField", "my folder");
		Assert.DoesNotContain("standard-text-field-invalid", folder.GetClasses());
	}
}
