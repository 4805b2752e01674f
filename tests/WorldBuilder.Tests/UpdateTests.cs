/*
 * The constructor writes a version list and one installer file into a temporary folder, starts
 * VersionServer on port 0 so the system picks a free port, and points the static VersionCheckUrl
 * at it. Dispose restores the URL and stops the server before deleting the folder. The test pumps
 * PlayerLoop frames until each process finishes, within 30 seconds of wall time.
 */
using System;
using System.IO;
using System.Reflection;
using Daltavio.Processes;
using UnityEngine;
using WorldBuilder.Licensing;
using WorldBuilder.VersionManagment;
using Xunit;

// Check for updates at the version server (its stand-in, on a free port) and download and start an installer;
// without a valid licence no update is checked.
[Collection("Player")]
public class UpdateTests : IDisposable
{
	/// <summary>
	/// This id names the version-list file the server reads and is parsed into the Guid the check
	/// sends.
	/// </summary>
	const string k_WorldBuilderId = "33f5cb97-64ab-4af4-ae11-76a9eb77fb8e";
	readonly string m_Folder = Directory.CreateTempSubdirectory("wb-update-").FullName;
	readonly VersionServer m_Server;

	public UpdateTests()
	{
		PlayerLoop.Reset(m_Folder);
		File.WriteAllText(Path.Combine(m_Folder, k_WorldBuilderId + ".json"), @"{""release"": [
			{""version"": ""1.2.0"", ""installer"": ""WorldBuilderSetup-1.2.0.exe"", ""modified_date"": ""2026-11-02"", ""change_log"": ""Faster loading""},
			{""version"": ""1.1.0"", ""installer"": ""WorldBuilderSetup-1.1.0.exe"", ""modified_date"": ""2026-06-01"", ""change_log"": ""First release""}],
			""beta"": [], ""test"": []}");
		// Only the newest release has an installer file in the folder; it is the one the test
		// downloads.
		File.WriteAllText(Path.Combine(m_Folder, "WorldBuilderSetup-1.2.0.exe"), "installer 1.2.0");
		m_Server = new VersionServer(m_Folder, 0);
		CheckForUpdateWebRequestProcess.VersionCheckUrl = m_Server.VersionCheckUrl;
	}

	public void Dispose()
	{
		// VersionCheckUrl is static, so it is set back here; otherwise it would still point at the
		// server stopped on the next line.
		CheckForUpdateWebRequestProcess.VersionCheckUrl = "http://localhost/version-check.php";
		m_Server.Dispose();
		PlayerLoop.Reset();
		Directory.Delete(m_Folder, true);
	}

	/// <summary>
	/// Waits on wall time rather than a frame count, because the requests finish over the network;
	/// a process still running after 30 seconds fails the assert.
	/// </summary>
	static void RunUntilFinished(Process process)
	{
		DateTime until = DateTime.Now.AddSeconds(30);
		while (!process.IsFinished() && DateTime.Now < until) PlayerLoop.RunFrame();
		Assert.True(process.IsFinished());
	}

	[Fact]
	public void The_versions_are_read_from_the_server_and_an_installer_is_downloaded_and_started()
	{
		var gameObject = new GameObject("UpdateManager");
		gameObject.SetActive(false);
		var updateManager = gameObject.AddComponent<UpdateManager>();
		// The licence manager is set on the inactive object before activation, so the update
		// manager has it when it wakes.
		typeof(UpdateManager).GetField("m_LicenseManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(updateManager, gameObject.AddComponent<LicenseManager>());
		gameObject.SetActive(true);
		PlayerLoop.RunFrames(5);
		// With no valid licence, five frames pass without an updateable product being set, so no
		// check has run.
		Assert.Null(updateManager.WorldBuilderUpdateableProduct);

		var check = new CheckForUpdateWebRequestProcess(Guid.Parse(k_WorldBuilderId), "World Builder", Guid.NewGuid(), false, false);
		check.Start();
		RunUntilFinished(check);
		Assert.Equal(Process.ProcessStatus.Success, check.Status);
		// Releases come back in the order the server lists them, newest first.
		Assert.Equal(new[] { "1.2.0", "1.1.0" }, check.ReleaseVersions.ConvertAll(v => v.Version));
		Assert.Equal(new DateTime(2026, 11, 2), check.ReleaseVersions[0].ReleaseDate);

		DownloadFileWebRequestProcess download = updateManager.InstallVersion(check.ReleaseVersions[0]);
		RunUntilFinished(download);
		PlayerLoop.RunFrames(2);
		// The installer is saved under persistentDataPath/Update with its file name, and once it
		// is started the app is quitting.
		Assert.Equal("installer 1.2.0", File.ReadAllText(Path.Combine(Application.persistentDataPath, "Update", "WorldBuilderSetup-1.2.0.exe")));
		Assert.True(PlayerLoop.IsQuitting);
	}
}
