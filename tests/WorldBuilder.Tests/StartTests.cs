using System;
using System.IO;
using Xunit;

// The start and the projects screen, as a user runs them: the player (build/player) starts the program, the plugins load and set up, the
// CALRINOR login plugin asks for the login (its backend stand-in runs for the tests) and then the projects screen shows;
// there projects are added (the folder dialog answered on the console), listed, renamed and deleted, and kept in
// persistentDataPath/projects.json. Each run is a player of its own, with HOME and XDG_CONFIG_HOME in a temporary folder.
public class StartTests : IDisposable
{
	readonly PlayerRun m_Run = new PlayerRun();

	string Login => m_Run.Login;
	/// <summary>
	/// Read again on each use, so it reflects the latest run.
	/// </summary>
	string ProjectList => File.ReadAllText(Path.Combine(m_Run.PersistentDataPath, "projects.json"));
	string Play(string commands) => m_Run.Play(commands);

	public void Dispose() => m_Run.Dispose();

	[Fact]
	public void The_plugins_load_and_set_up_and_the_projects_screen_shows_after_the_login()
	{
		string output = Play("dump ProjectsHUBScreen\n" + Login + "dump ProjectsHUBScreen\n");

		Assert.Contains("Plugin set up: CyvaZo.Templates.BuiltInProjectTemplateProvider (Success)", output);
		Assert.Contains("Plugin set up: EllaRa.AccountManagment.LoginPlugin (Success)", output);
		int loggedIn = output.IndexOf("Logged in as: " + m_Run.Email);
		// Before the login the hub is not shown yet, so the first dump reports it missing before
		// the login line.
		Assert.InRange(output.IndexOf("no shown element 'ProjectsHUBScreen'"), 0, loggedIn);
		Assert.True(output.IndexOf("Button #LoadButton", loggedIn) > loggedIn);
		Assert.DoesNotContain("[Exception]", output);
	}

	[Fact]
	public void A_project_folder_is_added_renamed_listed_again_after_a_restart_and_deleted()
	{
		string project = Path.Combine(m_Run.Documents, "Projects", "Moon Base");
		string renamed = Path.Combine(m_Run.Documents, "Projects", "Mars Base");
		Directory.CreateDirectory(project);

		// Saving a new name renames the folder on disk as well as the entry.
		Play(Login + "click LoadButton\n" + project + "\nclick Ok\nwait 1\nclick EditDescriptionButton\ntype ProjectNameTextField Mars Base\nclick Save\n");
		Assert.True(Directory.Exists(renamed) && !Directory.Exists(project));
		Assert.Contains($"{{\"name\":\"Mars Base\",\"path\":\"{renamed}\"", ProjectList);

		// A new player run, so the listing here comes from projects.json.
		string output = Play(Login + "dump ProjectsListContainer\nclick DeleteProjectButton\nclick Yes\n");
		Assert.Contains("Button \"Mars Base\"", output);
		Assert.False(Directory.Exists(renamed));
		// Deleting removes the folder and leaves an empty list.
		Assert.Equal("{\"projects\":[]}", ProjectList);
	}
}
