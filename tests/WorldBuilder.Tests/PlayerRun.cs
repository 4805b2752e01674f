using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using Xunit;

/// <summary>
/// The program as a user runs it: the player (build/player) in a process of its own, with HOME and XDG_CONFIG_HOME
/// in a temporary folder, and an account at the CALRINOR backend stand-in to log in with (the login plugin asks
/// for it before the projects screen shows).
/// </summary>
public class PlayerRun : IDisposable
{
	/// <summary>
	/// Each test gets its own HOME, so the player's settings and projects never carry over from one
	/// run to the next.
	/// </summary>
	public readonly string Home = Directory.CreateTempSubdirectory("wb-player-").FullName;
	/// <summary>
	/// A fresh address every run, so registering at the shared backend never meets an account that
	/// already exists.
	/// </summary>
	public readonly string Email = Guid.NewGuid().ToString("N") + "@example.org";

	/// <summary>The player's commands that log in with the run's account.</summary>
	public string Login => $"type LoginEmail {Email}\ntype LoginPassword secret\nclick LoginButton\n";
	/// <summary>
	/// The player keeps its persistent data under XDG_CONFIG_HOME, which Play points into Home.
	/// </summary>
	public string PersistentDataPath => Path.Combine(Home, ".config", "unity3d", "Daltavio", "WorldBuilder");
	public string Documents => Path.Combine(Home, "Documents");

	public PlayerRun()
	{
		Directory.CreateDirectory(Documents);
		string account = $"{{\"firstName\":\"Ada\",\"lastName\":\"Lovelace\",\"email\":\"{Email}\",\"password\":\"secret\"}}";
		using HttpClient client = new HttpClient();
		// Blocking on the result means a refused registration throws here, before any player
		// starts.
		client.PostAsync(CALRINORBackendForTests.Backend.Url + "micro_auth/oauth/register", new StringContent(account, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
	}

	public void Dispose() => Directory.Delete(Home, true);

	/// <summary>Runs the player with the commands (then quit) and answers what it printed.</summary>
	public string Play(string commands)
	{
		string folder = AppContext.BaseDirectory;
		// This walks up from the test binaries to the solution folder, where build/player lies.
		while (!File.Exists(Path.Combine(folder, "WorldBuilder.sln")))
			folder = Path.GetDirectoryName(folder);
		folder = Path.Combine(folder, "build", "player");
		ProcessStartInfo info = new ProcessStartInfo(Path.Combine(folder, "Player")) { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true };
		info.Environment["HOME"] = Home;
		info.Environment["XDG_CONFIG_HOME"] = Path.Combine(Home, ".config");
		using Process player = Process.Start(info);
		// The trailing quit ends the player, and closing stdin stops it from waiting on more
		// commands.
		player.StandardInput.Write(commands + "quit\n");
		player.StandardInput.Close();
		// Stdout is read to the end before waiting, so a full output pipe cannot leave both
		// processes waiting on each other.
		string output = player.StandardOutput.ReadToEnd();
		player.WaitForExit();
		Assert.Equal(0, player.ExitCode);
		return output;
	}
}
