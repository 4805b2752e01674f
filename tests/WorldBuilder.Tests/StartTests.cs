using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using Xunit;

// Jobs S1 and S2, as a user runs them: the player (build/player) starts the program, the plugins load and set up, the
// CALRINOR login plugin asks for the login (its backend stand-in runs for the tests) and then the projects screen shows;
// there projects are added (the folder dialog answered on the console), listed, renamed and deleted, and kept in
// persistentDataPath/projects.json. Each run is a player of its own, with HOME and XDG_CONFIG_HOME in a temporary folder.
public class StartTests : IDisposable
{
	readonly string m_Home = Directory.CreateTempSubdirectory("wb-start-").FullName;
	readonly string m_Email = Guid.NewGuid().ToString("N") + "@example.org";

	string Login => $"type LoginEmail {m_Email}\ntype LoginPassword secret\nclick LoginButton\n";
	string ProjectList => File.ReadAllText(Path.Combine(m_Home, ".config", "unity3d", "Daltavio", "WorldBuilder", "projects.json"));

	public StartTests()
	{
		Directory.CreateDirectory(Path.Combine(m_Home, "Documents"));
		string account = $"{{\"firstName\":\"Ada\",\"lastName\":\"Lovelace\",\"email\":\"{m_Email}\",\"password\":\"secret\"}}";
		using HttpClient client = new HttpClient();
		client.PostAsync(CALRINORBackendForTests.Backend.Url + "micro_auth/oauth/register", new StringContent(account, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
	}

	public void Dispose() => Directory.Delete(m_Home, true);

	/// <summary>Runs the player with the commands (then quit) and answers what it printed.</summary>
	string Play(string commands)
	{
		string folder = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(folder, "WorldBuilder.sln")))
			folder = Path.GetDirectoryName(folder);
		folder = Path.Combine(folder, "build", "player");
		ProcessStartInfo info = new ProcessStartInfo(Path.Combine(folder, "Player")) { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true };
		info.Environment["HOME"] = m_Home;
		info.Environment["XDG_CONFIG_HOME"] = Path.Combine(m_Home, ".config");
		using Process player = Process.Start(info);
		player.StandardInput.Write(commands + "quit\n");
		player.StandardInput.Close();
		string output = player.StandardOutput.ReadToEnd();
		player.WaitForExit();
		Assert.Equal(0, player.ExitCode);
		return output;
	}

	[Fact]
	public void The_plugins_load_and_set_up_and_the_projects_screen_shows_after_the_login()
	{
		string output = Play("dump ProjectsHUBScreen\n" + Login + "dump ProjectsHUBScreen\n");

		Assert.Contains("Plugin set up: CyvaZo.Templates.BuiltInProjectTemplateProvider (Success)", output);
		Assert.Contains("Plugin set up: EllaRa.AccountManagment.LoginPlugin (Success)", output);
		int loggedIn = output.IndexOf("Logged in as: " + m_Email);
		Assert.InRange(output.IndexOf("no shown element 'ProjectsHUBScreen'"), 0, loggedIn);
		Assert.True(output.IndexOf("Button #LoadButton", loggedIn) > loggedIn);
		Assert.DoesNotContain("[Exception]", output);
	}

	[Fact]
	public void A_project_folder_is_added_renamed_listed_again_after_a_restart_and_deleted()
	{
		string project = Path.Combine(m_Home, "Documents", "Projects", "Moon Base");
		string renamed = Path.Combine(m_Home, "Documents", "Projects", "Mars Base");
		Directory.CreateDirectory(project);

		Play(Login + "click LoadButton\n" + project + "\nclick Ok\nwait 1\nclick EditDescriptionButton\ntype ProjectNameTextField Mars Base\nclick Save\n");
		Assert.True(Directory.Exists(renamed) && !Directory.Exists(project));
		Assert.Contains($"{{\"name\":\"Mars Base\",\"path\":\"{renamed}\"", ProjectList);

		string output = Play(Login + "dump ProjectsListContainer\nclick DeleteProjectButton\nclick Yes\n");
		Assert.Contains("Button \"Mars Base\"", output);
		Assert.False(Directory.Exists(renamed));
		Assert.Equal("{\"projects\":[]}", ProjectList);
	}
}
