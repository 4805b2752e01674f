using System.IO;
using System.Linq;
using Daltavio.Processes;
using Scripts.Interfaces.References;
using Scripts.Processes;
using UnityEngine;
using UnityEngine.SceneManagement;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using WorldBuilder.Core.Processes;
using WorldBuilder.Nodes;
using WorldBuilder.Signals;
using Xunit;

// Projects, templates and locations, as a user runs them with the player: the create-project screen goes back to the projects screen;
// a project is created from the built-in template (an empty name refused first; a broken template passed over), opens
// with the loading screen, the side bar and its location, and exiting it shows it on the projects screen; in an opened project the
// location manager creates, renames, switches and deletes locations, the save shortcut writes the location's files, and
// the project opened again shows what was saved.
public class ProjectTests : System.IDisposable
{
	/// <summary>
	/// xUnit builds one instance per test, so every test has its own home and account.
	/// </summary>
	readonly PlayerRun m_Run = new PlayerRun();

	string Projects => Path.Combine(m_Run.Documents, "Projects");
	string Login => m_Run.Login;
	string Play(string commands) => m_Run.Play(commands);

	public void Dispose() => m_Run.Dispose();

	[Fact]
	public void A_project_is_created_from_the_built_in_template_and_opens_with_its_location()
	{
		// The first Create is pressed with an empty name, to get the refusal popup. Ok dismisses
		// it before the name and path are typed. LoadingWindow is dumped straight after Create to
		// catch its label.
		string output = Play(Login + "click CreateProjectButton\nwait 2\nclick BackButton\nwait 2\ndump ProjectsHUBScreen\nclick CreateProjectButton\nwait 2\n"
			+ "click CreateButton\ndump PopupContainer\nclick Ok\nwait 1\n"
			+ $"type ProjectNameTextField Moon Base\ntype ProjectPathTextField {Projects}\nclick CreateButton\ndump LoadingWindow\nwait 2\ndump HUD\n"
			+ "click ExitProjectButton\nclick Yes\nwait 1\ndump ProjectsHUBScreen\n");

		Assert.Contains("The value of project name is not valid.", output);
		Assert.Contains("Label #LoadingLabel \"Finish loading project\"", output);
		Assert.Contains("Button #LocationManager", output);
		Assert.Contains("Label #LocationViewLocationNameLabel \"Main\"", output);
		// Only output after Back is searched. If the echo is missing, IndexOf gives -1 and
		// Substring throws.
		Assert.Contains("Button #CreateProjectButton", output.Substring(output.IndexOf("clicked Button BackButton")));
		// After the project is exited, its title must be on the projects screen.
		Assert.Contains("Label #ProjectTitleLabel \"Moon Base\"", output.Substring(output.IndexOf("clicked Button ExitProjectButton")));
		string project = Path.Combine(Projects, "Moon Base");
		Assert.True(File.Exists(Path.Combine(project, "Locations", "Main", "LocationData.json")));
		Assert.Equal("An empty project with one location to start from.", File.ReadAllText(Path.Combine(project, "description.txt")));
		// The project is remembered in projects.json under the player's persistent data path.
		Assert.Contains($"\"name\":\"Moon Base\",\"path\":\"{project}\"", File.ReadAllText(Path.Combine(m_Run.PersistentDataPath, "projects.json")));
	}

	[Fact]
	public void A_template_folder_without_description_is_passed_over_and_the_good_templates_are_offered()
	{
		// a purchased template without its project zip: its folder gets no description
		string guid = CALRINORBackendForTests.Backend.AddProduct("Broken", "No project in it.", new[] { 15 }, new (string, byte[], int)[0]);
		CALRINORBackendForTests.Backend.AddOrder(m_Run.Email, guid);

		string output = Play(Login + "click CreateProjectButton\nwait 2\ndump TemplateSelectionScrollView\n"
			+ $"type ProjectNameTextField Moon Base\ntype ProjectPathTextField {Projects}\nclick CreateButton\nwait 2\n");

		Assert.Contains("Label #TitleLabel \"Empty\"", output);
		// A template that was not passed over would show its guid as its title.
		Assert.DoesNotContain($"#TitleLabel \"{guid}\"", output);
		Assert.DoesNotContain("[Exception]", output);
		// Creation still succeeds with the good template.
		Assert.True(File.Exists(Path.Combine(Projects, "Moon Base", "Locations", "Main", "LocationData.json")));
	}

	[Fact]
	public void Locations_are_created_renamed_switched_and_deleted_and_the_saved_location_is_loaded_again()
	{
		// The project exists only on disk, with one location Main, and is opened through
		// LoadButton. The project path is the line after LoadButton.
		string project = Path.Combine(Projects, "Moon Base"), locations = Path.Combine(project, "Locations");
		Directory.CreateDirectory(Path.Combine(locations, "Main"));
		File.WriteAllText(Path.Combine(locations, "Main", "LocationData.json"), "{\"LocationName\": \"Main\"}");
		string open = Login + "click LoadButton\n" + project + "\nclick Ok\nwait 1\nclick OpenProjectButton\nwait 2\n";

		string output = Play(open + "click LocationManager\nclick #LOCATION_MANAGER_CREATE_LOCATION\nclick No\nwait 1\ntype \"Location Name\" Garden\nclick Create\nwait 1\n"
			+ "dump LocationViewLocationNameLabel\nclick LocationManager\nclick #LOCATION_MANAGER_EDIT_LOCATION\ntype \"Location Name\" Lobby\nclick Edit\nwait 1\n"
			+ "click Lobby\nclick No\nwait 1\ndump LocationViewLocationNameLabel\nclick LocationManager\nclick #LOCATION_MANAGER_DELETE_LOCATION\nclick Yes\nwait 1\n"
			+ "dump LocationManagerPage\nclick LocationView\nclick View\nclick \"Edit Sun Settings\"\ntype Height 45\nkey ctrl+s\nwait 1\n");

		Assert.Contains("Label #LocationViewLocationNameLabel \"Garden\"", output);
		Assert.Contains("Label #LocationViewLocationNameLabel \"Lobby\"", output);
		// Once the delete has run, Garden is no longer listed on the manager page.
		Assert.DoesNotContain("Garden", output.Substring(output.IndexOf("#LocationManagerPage")));
		// Only Lobby remains on disk: neither Main nor Garden is left.
		Assert.Equal(new[] { "Lobby" }, Directory.GetDirectories(locations).Select(Path.GetFileName));
		// The sun height of 45, saved with ctrl+s, appears in the location's data file.
		Assert.Contains("\"x\": 45.0", File.ReadAllText(Path.Combine(locations, "Lobby", "LocationData.json")));
		Assert.True(File.Exists(Path.Combine(locations, "Lobby", "Location.json")) && File.Exists(Path.Combine(locations, "Lobby", "Logic.wbl")));

		// The second run shares the same Home, so the project is known without loading it again.
		// The login is still needed every run.
		output = Play(Login + "click OpenProjectButton\nwait 2\nclick View\nclick \"Edit Sun Settings\"\ndump SunDataEditor\n");
		Assert.Contains("Slider \"Height: 45\"", output);
	}
}

// A location written as one zip by SerializeLocationProcess is downloaded from a local URL, extracted and
// loaded again by LoadLocationFromZipProcess, with its objects and signals.
[Collection("Player")]
public class LocationZipTests : System.IDisposable
{
	readonly string m_Folder = Directory.CreateTempSubdirectory("wb-zip-").FullName;

	public LocationZipTests() => PlayerLoop.Reset();

	public void Dispose()
	{
		PlayerLoop.Reset();
		Directory.Delete(m_Folder, true);
	}

	static void Run(Process process)
	{
		process.Start();
		System.DateTime until = System.DateTime.Now.AddSeconds(30); // the file reads run on threads: wall-clock time, not frames
		while (!process.IsFinished() && System.DateTime.Now < until) PlayerLoop.RunFrame();
		Assert.Equal(Process.ProcessStatus.Success, process.Status);
	}

	[Fact]
	public void A_location_zip_is_loaded_again_from_a_local_url()
	{
		var signals = new GameObject("SignalsManager").AddComponent<SignalsManager>();
		var objects = new GameObject("ObjectManager").AddComponent<ObjectManager>();
		// ProcessManager is made before the scene switch, so it sits beside the managers and not
		// in the location scene.
		_ = ProcessManager.Instance;
		SceneManager.SetActiveScene(SceneManager.CreateScene("LocationScene"));
		string locationPath = Path.Combine(m_Folder, "Harbour");
		Directory.CreateDirectory(locationPath);
		File.WriteAllText(Path.Combine(locationPath, Location.LOCATION_DATA_FILE_NAME), "{\"LocationName\": \"Harbour\"}");
		signals.Add(new BoolSignal("Door", false));
		var lamp = new GameObject("Lamp").AddComponent<ObjectIdentifierData>();
		lamp.gameObject.AddComponent<TransformData>().ChangePosition(new Vector3(1, 2, 3));
		lamp.ChangeName("Lamp");
		objects.RegisterObject(lamp);
		var logic = new GameObject("LogicRunner").AddComponent<LogicRunner>();
		logic.enabled = false; // the location's logic only, without the program's reference provider
		logic.LoadLogicFileLocal(Path.Combine(locationPath, "Logic.wbl"), null, out _);
		string zip = Path.Combine(m_Folder, "Export", "Harbour.zip");
		Directory.CreateDirectory(Path.GetDirectoryName(zip));
		string[] own = { Path.Combine(m_Folder, "Export", "temp", "notes.txt"), Path.Combine(m_Folder, "Export", "ziptemp", "notes.txt") }; // the user's own folders beside the zip
		foreach (string file in own) { Directory.CreateDirectory(Path.GetDirectoryName(file)); File.WriteAllText(file, "mine"); }

		Run(new SerializeLocationProcess(new Location(locationPath), zip));
		// The zip is written without touching the temp and ziptemp folders the user keeps beside
		// it.
		Assert.All(own, file => Assert.Equal("mine", File.ReadAllText(file)));
		// The signals are cleared here, so those checked below can only come from the zip.
		signals.SetSignals(null);
		// A file URI serves as the local URL. Download and extraction each go to their own folder.
		Run(new LoadLocationFromZipProcess(new LoadProcessHooks(), new System.Uri(zip).AbsoluteUri, Path.Combine(m_Folder, "Download", "Harbour.zip"), Path.Combine(m_Folder, "Extracted")));

		Assert.Equal(new[] { "Door" }, signals.Signals.ConvertAll(s => s.Name));
		ObjectIdentifierData loaded = Assert.Single(objects.Objects);
		Assert.Equal(("Lamp", new Vector3(1, 2, 3)), (loaded.Name, loaded.transform.position));
	}
}
