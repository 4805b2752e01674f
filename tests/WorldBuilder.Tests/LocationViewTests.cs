using System.IO;
using System.Linq;
using Xunit;

// Jobs L5-L11 and the location-view commands of S6, as a user runs them with the player in a project created from
// the built-in template (location "Main"): objects placed from the placing toolbar, the hierarchy, the inspector,
// copy/paste/duplicate/undo/delete, the skybox, the signals; saved and opened again.
public class LocationViewTests : System.IDisposable
{
	readonly PlayerRun m_Run = new PlayerRun();

	string Location => Path.Combine(m_Run.Documents, "Projects", "Moon Base", "Locations", "Main");
	string CreateProject => m_Run.Login + "click CreateProjectButton\nwait 2\ntype ProjectNameTextField Moon Base\n"
		+ $"type ProjectPathTextField {Path.Combine(m_Run.Documents, "Projects")}\nclick CreateButton\nwait 2\n";
	const string ObjectList = "click View\nclick \"Toggle location object list\"\n";
	// the pointer back over the location view (a changed object list drops the row it was over)
	const string Hover = "click LocationViewLocationNameLabel\n";

	public void Dispose() => m_Run.Dispose();

	static int Count(string text, string part) => text.Split(part).Length - 1;

	[Fact]
	public void A_placed_light_shows_in_the_hierarchy_and_the_inspector_changes_it_and_it_is_there_after_reopening()
	{
		string output = m_Run.Play(CreateProject + "drag #PLACING_TOOLBAR_FIXED_SLOT:2 LocationViewWorkSpace\n" + ObjectList
			+ "dump LocationObjectListPanel\nselect LocationObjectListPanel Light\ndump Inspector\nclick CoordinateSystem\ntype .text-field-inspector:1 1 2 3\nkey ctrl+s\n");

		Assert.Contains("Label \"Light\" .object-hierarchy-entry-label", output);
		Assert.Equal(4, Count(output, "Button .inspector-button")); // identifier, visibility, transform, light
		string saved = File.ReadAllText(Path.Combine(Location, "Location.json"));
		Assert.Contains("\"Name\": \"Light\"", saved);
		Assert.Contains("LightData", saved);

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

		string[] dumps = output.Split("VisualElement #LocationObjectListPanel").Skip(1).ToArray();
		Assert.Equal(new[] { 2, 1, 0 }, dumps.Select(d => Count(d, "Label \"Light (Copy)\"")));
		Assert.All(dumps, d => Assert.Equal(1, Count(d, "Label \"Light\" ")));
	}
}
