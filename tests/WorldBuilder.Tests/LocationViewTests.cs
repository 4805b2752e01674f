using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xunit;

// The location view and its commands, as a user runs them with the player in a project created from
// the built-in template (location "Main"): objects placed from the placing toolbar, the hierarchy, the inspector,
// copy/paste/duplicate/undo/delete, the skybox, the signals; saved and opened again.
public class LocationViewTests : System.IDisposable
{
	readonly PlayerRun m_Run = new PlayerRun();

	/// <summary>
	/// This must match the name and folder typed in CreateProject; "Main" is the template's
	/// location.
	/// </summary>
	string Location => Path.Combine(m_Run.Documents, "Projects", "Moon Base", "Locations", "Main");
	string CreateProject => m_Run.Login + "click CreateProjectButton\nwait 2\ntype ProjectNameTextField Moon Base\n"
		+ $"type ProjectPathTextField {Path.Combine(m_Run.Documents, "Projects")}\nclick CreateButton\nwait 2\n";
	/// <summary>
	/// This is a toggle, so it is used once in a run; a second use would close the list again.
	/// </summary>
	const string ObjectList = "click View\nclick \"Toggle location object list\"\n";
	// the pointer back over the location view (a changed object list drops the row it was over)
	const string Hover = "click LocationViewLocationNameLabel\n";

	public void Dispose() => m_Run.Dispose();

	/// <summary>
	/// Occurrences are the pieces the split leaves, less one. "xAyA".Split("A") gives three pieces,
	/// so 2. A text without the part gives 0, and overlapping matches count once.
	/// </summary>
	static int Count(string text, string part) => text.Split(part).Length - 1;

	[Fact]
	public void A_placed_light_shows_in_the_hierarchy_is_dragged_under_a_text_object_the_inspector_changes_it_and_it_is_there_after_reopening()
	{
		string output = m_Run.Play(CreateProject + "drag #PLACING_TOOLBAR_FIXED_SLOT:2 LocationViewWorkSpace\ndrag #PLACING_TOOLBAR_FIXED_SLOT:3 LocationViewWorkSpace\n"
			+ ObjectList + "drag Light Text\ndump LocationObjectListPanel\nselect LocationObjectListPanel Light\ndump Inspector\nclick CoordinateSystem\ntype .text-field-inspector:1 1 2 3\nkey ctrl+s\n");

		Assert.Contains("Label \"Light\" .object-hierarchy-entry-label", output);
		Assert.Equal(4, Count(output, "Button .inspector-button")); // identifier, visibility, transform, light
		string saved = File.ReadAllText(Path.Combine(Location, "Location.json"));
		Assert.Contains("\"Name\": \"Light\"", saved);
		Assert.Contains("LightData", saved);
		JToken[] identifiers = JArray.Parse(saved).Select(entity => entity["DataComponents"][0]).ToArray(); // the light dragged onto the text
		Assert.Equal((string)identifiers.Single(i => (string)i["Name"] == "Text")["Guid"], (string)identifiers.Single(i => (string)i["Name"] == "Light")["ParentGuid"]);

		output = m_Run.Play(m_Run.Login + "click OpenProjectButton\nwait 2\n" + ObjectList
			+ "dump LocationObjectListPanel\nselect LocationObjectListPanel Light\nclick CoordinateSystem\ndump InspectorWindow\n");
		Assert.Contains("Label \"Light\" .object-hierarchy-entry-label", output);
		Assert.Contains("Vector3Field \"(1.00, 2.00, 3.00)\"", output);
	}

	[Fact]
	public void Copy_paste_duplicate_make_new_objects_undo_removes_the_pasted_one_and_delete_the_selected()
	{
		string output = m_Run.Play(CreateProject + "drag #PLACING_TOOLBAR_FIXED_SLOT:2 LocationViewWorkSpace\n" + ObjectList
			+ "select LocationObjectListPanel Light\nkey ctrl+c\n" + Hover + "key ctrl+d\n" + Hover + "key ctrl+v\n" + Hover
			+ "dump LocationObjectListPanel\nkey ctrl+z\ndump LocationObjectListPanel\nselect LocationObjectListPanel 1\nkey delete\ndump LocationObjectListPanel\n");

		// Skip(1) drops the text before the first dump, leaving the three dumps in the order they
		// were asked for.
		string[] dumps = output.Split("VisualElement #LocationObjectListPanel").Skip(1).ToArray();
		// The duplicate and the paste are both copies, so the first dump has 2. Undo takes the
		// pasted one away, leaving 1. The delete must then hit the remaining copy, leaving 0,
		// since the original is still counted once in every dump.
		Assert.Equal(new[] { 2, 1, 0 }, dumps.Select(d => Count(d, "Label \"Light (Copy)\"")));
		Assert.All(dumps, d => Assert.Equal(1, Count(d, "Label \"Light\" ")));
	}

	// an imported image dragged from the asset browser onto a slot, White (built in) chosen in a slot's selection
	// panel; the image dropped onto the workspace, a text onto its screen, White onto the screen (applied); the slots come back.
	[Fact]
	public void Slots_take_an_imported_image_and_White_which_are_placed_and_applied_and_the_slots_work_after_reopening()
	{
		const string White = "6f1c1a52-3b1e-4a8e-9f4a-2d0b5e7c9a01";
		string image = Path.Combine(m_Run.Home, "moon.png");
		File.WriteAllBytes(image, AssetTests.Encode(8, 8, SKEncodedImageFormat.Png));
		// The image takes the first empty slot, so White goes into the next one. Assigned slots 1
		// and 2 are then the image and White, in the order the settings check expects.
		m_Run.Play(CreateProject + $"click AssetManager\nclick Import\nclick \"Image:2\"\nclick ...:4\n{image}\nclick Import\nwait 1\ntype AssetSearchField moon\nkey enter\n"
			+ "drag moon #PLACING_TOOLBAR_EMPTY_SLOT\nclick LocationView\nclick #PLACING_TOOLBAR_EMPTY_SLOT middle\ntype .search-field-text-field Whi\nkey enter\nclick White\n"
			+ "drag #PLACING_TOOLBAR_ASSIGNED_SLOT:1 LocationViewWorkSpace\ndrag #PLACING_TOOLBAR_FIXED_SLOT:3 LocationViewWorkSpace\ndrag #PLACING_TOOLBAR_ASSIGNED_SLOT:2 LocationViewWorkSpace\nkey ctrl+s\n");

		// The imported image is the only asset file in the project's local assets, and its file
		// name is its id.
		string moon = Path.GetFileNameWithoutExtension(Directory.GetFiles(Path.Combine(m_Run.Documents, "Projects", "Moon Base", "Assets", "Local"), "*.wbm").Single());
		string settings = Path.Combine(m_Run.Documents, "Projects", "Moon Base", "builderProjectSettings.json");
		// The settings list the slots in order; only the first two were filled, so the rest are
		// not compared.
		Assert.Equal(new[] { moon, White }, JObject.Parse(File.ReadAllText(settings))["DynamicSlotsAssignedAssets"].Take(2).Select(id => (string)id));
		JToken[] components = JArray.Parse(File.ReadAllText(Path.Combine(Location, "Location.json"))).SelectMany(entity => entity["DataComponents"]).ToArray();
		// White dropped onto the screen replaced the image there, so exactly one component names
		// an image, and it is White.
		Assert.Equal(White, (string)components.Single(c => c["ImageAssetGuid"] != null)["ImageAssetGuid"]);
		Assert.Single(components, c => ((string)c["$type"]).StartsWith("WorldBuilder.Core.Components.TextObjectData"));

		// reopened, the first dynamic slot (every slot now says assigned) holds the image again: dropped onto the screen, it is applied
		m_Run.Play(m_Run.Login + "click OpenProjectButton\nwait 2\ndrag #PLACING_TOOLBAR_ASSIGNED_SLOT:5 LocationViewWorkSpace\nkey ctrl+s\n");
		Assert.Equal(new[] { moon, White }, JObject.Parse(File.ReadAllText(settings))["DynamicSlotsAssignedAssets"].Take(2).Select(id => (string)id));
		Assert.Contains($"\"ImageAssetGuid\": \"{moon}\"", File.ReadAllText(Path.Combine(Location, "Location.json")));
	}

	[Fact]
	public void Signals_are_created_renamed_and_deleted_a_component_sends_one_and_the_skybox_is_set_and_kept_after_reopening()
	{
		string sky = Path.Combine(m_Run.Home, "sky.png");
		File.WriteAllBytes(sky, AssetTests.Encode(8, 8, SKEncodedImageFormat.Png));
		const string Create = "click Create\ntype .text-field-signal-manager-create ";
		// The second click on Create still has "Lamp" in the field and is refused with a popup,
		// which Ok closes. The rename turns Door into Gate and the second remove button takes
		// Lamp, so Gate is the only signal left.
		string output = m_Run.Play(CreateProject + "click SignalsManager\ntype .text-field-signal-manager-create Door\n" + Create + "Lamp\n"
			+ "click Create\nclick Create\ndump PopupContainer\nclick Ok\nwait 1\ntype Door Gate\nclick #REMOVE_ASSET:2\nclick Yes\nwait 1\n"
			+ "click LocationView\ndrag #PLACING_TOOLBAR_FIXED_SLOT:2 LocationViewWorkSpace\nclick Visible\nclick OutgoingSignal\nclick Gate\nclick Confirm\n"
			+ $"click AssetManager\nclick Import\nclick \"Skybox:2\"\nclick ...:4\n{sky}\nclick Import\nwait 1\n"
			+ "click LocationView\nclick View\nclick \"Change Skybox\"\nclick sky\nwait 1\nkey ctrl+s\n");

		Assert.Contains("Event with the name \"Lamp\" already exists.", output);
		output = m_Run.Play(m_Run.Login + "click OpenProjectButton\nwait 2\nclick SignalsManager\ndump .table-standard\nkey ctrl+s\n");
		Assert.Contains("TextField \"Gate\"", output);
		JObject data = JObject.Parse(File.ReadAllText(Path.Combine(Location, "LocationData.json")));
		JToken signal = Assert.Single(data["Signals"]);
		Assert.Equal("Gate", (string)signal["Name"]);
		string skybox = Directory.GetFiles(Path.Combine(m_Run.Documents, "Projects", "Moon Base", "Assets", "Local"), "*.wbm").Single();
		Assert.Equal(Path.GetFileNameWithoutExtension(skybox), (string)data["SkyboxAssetId"]);
		// The light is the only object placed; its second data component is the visibility, whose
		// outgoing signal must be Gate's id.
		JToken visibility = JArray.Parse(File.ReadAllText(Path.Combine(Location, "Location.json"))).Single()["DataComponents"][1];
		Assert.Equal((string)signal["Id"], (string)Assert.Single(visibility["IsVisibleSignalConnector"]["OutgoingSignalGuids"]));

		// the skybox asset deleted in the asset manager: the location, which still names it, opens with its light
		m_Run.Play(m_Run.Login + "click OpenProjectButton\nwait 2\nclick AssetManager\nclick \"Delete sky\"\nwait 1\n");
		Assert.False(File.Exists(skybox));
		output = m_Run.Play(m_Run.Login + "click OpenProjectButton\nwait 2\n" + ObjectList + "dump LocationObjectListPanel\n");
		Assert.Contains("Label \"Light\" .object-hierarchy-entry-label", output);
	}
}
