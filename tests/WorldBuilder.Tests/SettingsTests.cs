/*
 * Each test builds one command script of clicks, typed text, keys, waits and dumps, runs it once
 * through PlayerRun and checks the text that comes back. Part cuts that text between two markers,
 * so an assertion about one page looks only at that page's dump.
 */
using System;
using System.IO;
using Xunit;

// A shortcut runs its command, the language switch relabels the settings page, the developer console (help, clear,
// a line of C#, a compile error) and the licence manager with no licence installed,
// as a user runs them in the player.
public class SettingsTests : IDisposable
{
	/// <summary>
	/// One PlayerRun per test instance; Dispose ends it and its temporary folders.
	/// </summary>
	readonly PlayerRun m_Run = new PlayerRun();

	public void Dispose() => m_Run.Dispose();

	/// <summary>
	/// Returns the text from the first from marker up to the next to marker after it, or to the end
	/// when to is absent; a missing from fails with the marker as message. For "a X b Y c" with X
	/// and Y it gives "X b ".
	/// </summary>
	static string Part(string output, string from, string to)
	{
		int start = output.IndexOf(from);
		Assert.True(start >= 0, from);
		int end = output.IndexOf(to, start);
		return output.Substring(start, (end < 0 ? output.Length : end) - start);
	}

	[Fact]
	public void German_relabels_the_settings_page_and_the_shortcut_opens_the_console_that_runs_help_code_and_clear()
	{
		string project = Path.Combine(m_Run.Documents, "Projects", "Moon Base");
		Directory.CreateDirectory(project);
		string script = Path.Combine(project, "Hello.cs");
		File.WriteAllText(script, "UnityEngine.Debug.Log(\"Hello from \" + System.IO.Path.GetFileName(\"a/Hello.cs\"));");
		// The lines after the LoadButton and LoadScriptFileButton clicks are paths that answer the
		// dialog each of those clicks opens.
		string output = m_Run.Play(m_Run.Login + "click LoadButton\n" + project + "\nclick Ok\nwait 1\nclick OpenProjectButton\nwait 2\n" +
			"click Settings\nclick Deutsch\ndump SettingsPage\nclick Tastenkürzel\ndump SettingsPage\ndump DeveloperDashboard\nkey ctrl+shift+d\n" +
			"type CommandTextField help\nclick CommandExecuteButton\ntype CommandTextField UnityEngine.Debug.Log(6 * 7);\nclick CommandExecuteButton\n" +
			"click LoadScriptFileButton\n" + script + "\nclick CommandExecuteButton\n" +
			"type CommandTextField UnityEngine.Debug.Log(undefinedName);\nclick CommandExecuteButton\ndump LogScrollView\n" +
			"click ClearButton\ndump LogScrollView\n");

		// The settings dump is cut where the dashboard dump reports it not shown, which is before
		// the shortcut opens the console.
		string settings = Part(output, "VisualElement #SettingsPage", "no shown element 'DeveloperDashboard'");
		Assert.Contains("Label \"Einstellungen\"", settings);
		Assert.Contains("Label \"Allgemeine Einstellungen\"", settings);
		Assert.Contains("Button \"Tastenkürzel\"", settings);
		// These entries come from the shortcuts dump after clicking Tastenkürzel, so they are
		// matched in the whole output.
		Assert.Contains("Label \"Rückgängig\" .table-standard-entry\n", output);
		Assert.Contains("Label \"ctrl + z\" .table-standard-entry\n", output);
		string log = Part(output, "ScrollView #LogScrollView", "clicked Button ClearButton");
		Assert.Contains("Command list:", log);
		Assert.Contains("Label #LogTypeLabel \"42\"", log);
		Assert.Contains("Label #LogTypeLabel \"Hello from Hello.cs\"", log);
		// The compile error is shown in the log wrapped in red colour markup, with its position
		// and code.
		Assert.Contains("<color=red>(7,47): error CS0103", log);
		// Right after the clear, the log view header is followed by no indented child line, which
		// together shows the view is empty.
		Assert.Contains("clicked Button ClearButton\nScrollView #LogScrollView\n", output);
		Assert.DoesNotContain("clicked Button ClearButton\nScrollView #LogScrollView\n ", output);
	}

	[Fact]
	public void The_licence_manager_lists_no_licence_refuses_a_broken_and_an_unsigned_file_and_offers_to_quit_on_close()
	{
		string broken = Path.Combine(m_Run.Home, "broken.license");
		string unsigned = Path.Combine(m_Run.Home, "unsigned.license");
		// broken is cut-off JSON that cannot be read; unsigned is complete JSON with no signature,
		// so it is read but not verified.
		File.WriteAllText(broken, "{\"Product\": \"World Builder\",");
		File.WriteAllText(unsigned, "{\"Product\": \"World Builder\", \"ExpirationDate\": \"2999-01-01T00:00:00\"}");
		string output = m_Run.Play(m_Run.Login + "click ProfileButton\nclick \"License Manager\"\nclick \"Add License\"\n" + broken +
			"\nclick \"Add License\"\n" + unsigned + "\ndump LicenseManagerWindow-container\nclick Close2\ndump PopupContainer\nclick Yes\ndump\n");

		Assert.Contains("Could not read the license file " + broken, output);
		Assert.Contains("Could not verify the license file " + unsigned, output);
		// The window's dump ends at the empty table scroll view, so no licence row was listed.
		Assert.EndsWith("ScrollView .table-standard-scroll-view", Part(output, "TemplateContainer #LicenseManagerWindow-container", "clicked").TrimEnd());
		// No Licenses folder exists under persistentDataPath, so neither refused file was copied
		// in.
		Assert.False(Directory.Exists(Path.Combine(m_Run.PersistentDataPath, "Licenses")));
		Assert.Contains("Do you want to leave the app?", output);
		// The last dump adds nothing after Yes, because the app is leaving once Yes is clicked.
		Assert.EndsWith("clicked Button Yes", output.TrimEnd());
	}
}
