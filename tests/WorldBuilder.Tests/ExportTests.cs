using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BasicHttpServerFramework;
using WorldBuilder.Core.Processes;
using Xunit;

// Export, publishing and test mode, as a user runs them with the player in a new project (location Main).
public class ExportTests : System.IDisposable
{
	readonly PlayerRun m_Run = new PlayerRun();

	string Project => Path.Combine(m_Run.Documents, "Projects", "Moon");
	string CreateProject => m_Run.Login + "click CreateProjectButton\nwait 2\ntype ProjectNameTextField Moon\n"
		+ $"type ProjectPathTextField {Path.GetDirectoryName(Project)}\nclick CreateButton\nwait 2\n"
		+ "drag #PLACING_TOOLBAR_FIXED_SLOT:2 LocationViewWorkSpace\nclick WorldMenu\nwait 1\n"; // a light placed

	public void Dispose() => m_Run.Dispose();

	// the multi-user settings reach the export's VRML; a custom publishing target is created, edited,
	// published to (a folder, the VRML's domain and description filled in) and deleted; the export is deleted.
	[Fact]
	public void Exports_are_published_to_a_custom_target_and_deleted()
	{
		string published = Path.Combine(m_Run.Home, "Published");
		Directory.CreateDirectory(published);
		string output = m_Run.Play(CreateProject
			+ "click Multiuser\ntoggle \"[ ] Activate multiuser\"\ntype \"Address: \" mu.example.org\ntype \"Port: 8080\" 9000\n"
			+ "click Export\nwait 1\nclick Main\nclick Export:3\ntype \"Export Name: \" First\nclick Export\nwait 1\nclick Yes\nwait 3\n"
			+ "click \"Publishing Targets\"\nclick \"Add Publishing Target\"\nclick \"Custom Publishing\"\nwait 1\ntype \"Name: \" Web\n"
			+ "type \"Domain Description: \" Our worlds\ntype \"Domain: \" https://worlds.example.org/\nclick Save\nwait 1\n"
			+ "click Edit\nwait 1\ntype \"Name: Web\" Site\nclick Save\nwait 1\ndump MainContentArea\n"
			+ $"click Publishing\ntoggle \"[ ] \"\ntoggle \"[ ] \"\nclick Publish\n{published}\nwait 1\n"
			+ "click \"Publishing Targets\"\nclick DeleteAsset\nwait 1\nclick Yes\nwait 1\ndump MainContentArea\n"
			+ "click Publishing\ndump MainContentArea\nclick DeleteAsset\nwait 1\nclick Yes\nwait 1\n");

		string[] targetTables = Regex.Split(output, "Label \"Publishing Targets\"").Skip(1).ToArray();
		Assert.Contains("Label \"Site\"", targetTables[0]);
		Assert.DoesNotContain("Label \"Site\"", targetTables[1]);
		Assert.Contains("Label \"First\"", output);
		Assert.True(File.Exists(Path.Combine(published, "world-builder-loader")));
		string vrml = File.ReadAllText(Path.Combine(published, "Main.vrml"));
		Assert.Contains(">Moon - Main</Name>", vrml);
		Assert.Contains("<Domain>https://worlds.example.org/</Domain>", vrml);
		Assert.Contains("<Description>Our worlds</Description>", vrml);
		Assert.Contains("<MultiuserMode>Enabled</MultiuserMode>", vrml);
		Assert.Contains("<Param name=\"multiuser_address\">mu.example.org</Param>", vrml);
		Assert.Contains("<Param name=\"multiuser_port\">9000</Param>", vrml);
		Assert.Contains("\"MultiuserPort\": \"9000\"", File.ReadAllText(Path.Combine(Project, "projectSettings.json")));
		using (ZipArchive location = ZipFile.OpenRead(Path.Combine(published, "Main.zip")))
		{
			Assert.Superset(new[] { "AssetArchive.zip", "LocationData.json", "Location.json" }.ToHashSet(), location.Entries.Select(e => e.FullName).ToHashSet());
			Assert.Contains("LightData", new StreamReader(location.GetEntry("Location.json").Open()).ReadToEnd());
		}
		Assert.Empty(Directory.GetDirectories(Path.Combine(Project, "Exports")));
	}

	// test mode exports the location to the project's Test folder, starts the HTTP server, which serves the VRML
	// to the Portal Hopper stand-in, shows its progress, and ends both again on Stop; a Hopper path that can't be
	// started stops the progress before testing, and Stop still ends test mode.
	[Fact]
	public void Test_mode_serves_the_location_to_the_hopper_and_stops()
	{
		string hopper = Path.Combine(Path.GetDirectoryName(typeof(ExportTests).Assembly.Location), "..", "..", "..", "..", "..", "build", "portal-hopper", "PortalHopper.exe");
		string notAHopper = Path.Combine(m_Run.Home, "NotAHopper.exe");
		File.WriteAllText(notAHopper, "not a program");
		Directory.CreateDirectory(m_Run.PersistentDataPath);
		File.WriteAllText(Path.Combine(m_Run.PersistentDataPath, "builderSettings.json"), $"{{\"hopperPath\":\"{Path.GetFullPath(hopper)}\"}}");
		string output, testMode = "click \"Enter Test Mode\"\nwait 1\nclick Yes\nwait 300\ndump TestModeScreen\nclick StopButton\nwait 2\ndump TestModeScreen\n";
		// the server's port (8000) is fixed in the code: one test-mode run at a time on this machine; the Hopper takes wall
		// time to start and fetch, which 300 virtual seconds (some seconds of frames) leave it on a loaded machine too
		using (FileStream port = WaitForLock(Path.Combine(Path.GetTempPath(), "worldbuilder-test-mode-8000.lock")))
			output = m_Run.Play(CreateProject + testMode + $"click Settings\nclick Tools\nclick \"Change Path\"\n{notAHopper}\n" + testMode.Replace("wait 300", "wait 10"));

		Assert.Contains("Portal Hopper: loaded http://localhost:8000/download/Main.vrml: \"Moon - Main\"", output);
		Assert.Contains("RadioButton #TestingRadioButton \"[x] Testing\"", output);
		Assert.Contains("RadioButton #TestingRadioButton \"[ ] Testing\"", output);
		Assert.Equal(2, Regex.Matches(output, "no shown element 'TestModeScreen'").Count);
		string vrml = File.ReadAllText(Path.Combine(Project, "Test", "Main.vrml"));
		Assert.Contains("<Domain>http://localhost:8000/download/</Domain>", vrml);
		foreach (Match started in Regex.Matches(output, "key: \\S+ id: (\\d+)"))
			Assert.Throws<System.ArgumentException>(() => System.Diagnostics.Process.GetProcessById(int.Parse(started.Groups[1].Value)));
	}

	// test mode's HTTP server (its program, with the config that test mode writes) serves on after a client has left in the
	// middle of a download
	[Fact]
	public void The_test_mode_server_serves_on_after_a_client_left_during_a_download()
	{
		string served = Path.Combine(m_Run.Home, "Test");
		string server = Path.Combine(Path.GetDirectoryName(typeof(ExportTests).Assembly.Location), "..", "..", "..", "..", "..", "build", "player", "HttpServer", "HttpServer.exe");
		Directory.CreateDirectory(served);
		File.WriteAllBytes(Path.Combine(served, "Main.zip"), new byte[64 << 20]);
		File.WriteAllText(Path.Combine(served, "Main.vrml"), "<Vrml/>");
		var free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		new CreateTestModeServerConfigProcess(null, null).SaveHttpServerConfig(Path.Combine(m_Run.Home, "config.json"), new List<string> { $"http://127.0.0.1:{port}/" },
			new List<BasicHttpServer.HttpRoute> { new BasicHttpServer.HttpRoute(BasicHttpServer.HttpRouteType.DOWNLOAD, BasicHttpServer.HttpMethod.GET, "/download", served) });
		using var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Path.GetFullPath(server)) { WorkingDirectory = m_Run.Home, RedirectStandardOutput = true });
		try
		{
			process.StandardOutput.ReadLine(); // serving
			using (var client = new TcpClient("127.0.0.1", port))
			{
				client.GetStream().Write(Encoding.ASCII.GetBytes("GET /download/Main.zip HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n"));
				client.GetStream().ReadExactly(new byte[1024]);
				client.LingerState = new LingerOption(true, 0); // the connection is reset, not ended
			}
			Thread.Sleep(2000);
			using var http = new HttpClient();
			Assert.Equal("<Vrml/>", http.GetStringAsync($"http://127.0.0.1:{port}/download/Main.vrml").Result);
		}
		finally
		{
			process.Kill();
		}
	}

	// the project exported as a template (zip with the project folder, description and banner) is offered on the
	// create-project screen once it is a template the user has (here bought from the marketplace stand-in).
	[Fact]
	public void The_project_exported_as_a_template_is_offered_when_creating_a_project()
	{
		string templates = Path.Combine(m_Run.Home, "Templates");
		Directory.CreateDirectory(templates);
		string export = $"click ExportTemplateButton\nwait 1\nclick ...\n{templates}\nclick Export\nwait 2\ndump PopupContainer\n";
		string output = m_Run.Play(CreateProject + export + "click Ok\n" + export); // the same name to the same folder again is refused

		Assert.Contains($"Successfully exported template Moon to {templates}.", output);
		Assert.Contains("Couldn't export template because an export with same name already exists at the provided export path.", output);
		Assert.False(Directory.Exists(Path.Combine(templates, "Moon")));
		byte[] template = File.ReadAllBytes(Path.Combine(templates, "Moon.zip"));
		using (ZipArchive zip = new ZipArchive(new MemoryStream(template)))
			Assert.Superset(new[] { "description.txt", "banner.png", "Project/Locations/Main/LocationData.json" }.ToHashSet(), zip.Entries.Select(e => e.FullName).ToHashSet());
		string guid = CALRINORBackendForTests.Backend.AddProduct("Moon", "A moon base", new[] { 15 }, new[] { ("Moon.zip", template, 4) });
		CALRINORBackendForTests.Backend.AddOrder(m_Run.Email, guid);
		output = m_Run.Play(m_Run.Login + "click CreateProjectButton\nwait 2\ndump TemplateSelectionScrollView\n");
		Assert.Contains(guid, output);
		Assert.Contains("A moon base", output);
	}

	static FileStream WaitForLock(string path)
	{
		while (true)
			try { return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
			catch (IOException) { Thread.Sleep(500); }
	}
}
