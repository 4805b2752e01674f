// Stand-in for the Unity player and its window (see README "The player"): it creates the project's start object on an
// empty scene, runs frames on virtual time and takes the user's input as typed lines on standard input, one command a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.UIElements;

namespace UnityEngine.Player
{
	public static class PlayerHost
	{
		/// <summary>The project's start: the one MonoBehaviour of WorldBuilder.dll that the player creates, as Unity loads the
		/// first scene. Until that class exists the player runs an empty scene.</summary>
		public const string StartClassName = "WorldBuilder.Core.WorldBuilderStart";

		/// <summary>Frames always run after a command, and the cap (in virtual seconds) on the frames run while Busy answers true.</summary>
		public const int SettleFrames = 10;
		public const float BusyCapSeconds = 120f;

		/// <summary>Whether the program is still working on the last command (frames keep running while it is): a started
		/// Process of the program has not finished, or asynchronous operations are pending.</summary>
		public static Func<bool> Busy = () => Daltavio.Processes.ProcessManager.IsAnyProcessRunning || PlayerLoop.HasPendingOperations;

		public static int Main(string[] args)
		{
			Run(args.Length > 0 ? args[0] : AppContext.BaseDirectory);
			return 0;
		}

		/// <summary>Runs the player in playerFolder (it becomes the working directory) with the commands of the string, and
		/// answers everything the player and the program printed.</summary>
		public static string RunScript(string playerFolder, string commands)
		{
			TextReader oldIn = Console.In;
			TextWriter oldOut = Console.Out;
			var output = new StringWriter();
			try
			{
				Console.SetIn(new StringReader(commands));
				Console.SetOut(output);
				Run(playerFolder);
			}
			finally
			{
				Console.SetIn(oldIn);
				Console.SetOut(oldOut);
			}
			return output.ToString();
		}

		/// <summary>Runs the player in playerFolder, reading commands from Console.In until quit or the end of input.</summary>
		public static void Run(string playerFolder)
		{
			string oldDirectory = Directory.GetCurrentDirectory();
			playerFolder = Path.GetFullPath(playerFolder);
			Directory.SetCurrentDirectory(playerFolder);
			try
			{
				PlayerLoop.Reset(playerFolder);
				StartScene();
				Settle();
				while (!PlayerLoop.IsQuitting)
				{
					string line = Console.ReadLine();
					if (line == null) { Application.Quit(); break; }
					line = line.Trim();
					if (line.Length == 0 || line.StartsWith("#")) continue;
					string answer;
					try { answer = Execute(line); }
					catch (Exception e) { Debug.LogException(e); answer = null; }
					if (!string.IsNullOrEmpty(answer)) Console.Out.WriteLine(answer);
					if (!PlayerLoop.IsQuitting) Settle();
				}
			}
			finally
			{
				PlayerLoop.Reset(playerFolder);
				Directory.SetCurrentDirectory(oldDirectory);
			}
		}

		static void StartScene()
		{
			Type start = Assembly.Load("WorldBuilder").GetType(StartClassName);
			if (start == null || !typeof(MonoBehaviour).IsAssignableFrom(start))
			{
				Debug.Log("Player: no start class " + StartClassName + " in WorldBuilder.dll; running an empty scene");
				return;
			}
			new GameObject(start.Name).AddComponent(start);
		}

		/// <summary>Runs the frames that follow a command: a few always, then on while the program is busy, up to the cap, and
		/// a few again once it is no longer busy (a coroutine waiting for a finished process resumes in a later frame).</summary>
		static void Settle()
		{
			PlayerLoop.RunFrames(SettleFrames);
			double until = Time.timeAsDouble + BusyCapSeconds;
			while (!PlayerLoop.IsQuitting && Busy() && (Time.timeAsDouble < until || YoungChildProcessRunning()))
			{
				PlayerLoop.RunFrame();
				if (!Busy()) PlayerLoop.RunFrames(SettleFrames);
			}
		}

		/// <summary>Whether a program the player started (e.g. the PowerPoint converter) runs and started less than a minute ago:
		/// its work takes wall time, which the frames' virtual time outruns on a loaded machine.</summary>
		static bool YoungChildProcessRunning()
		{
			foreach (string dir in Directory.GetDirectories("/proc"))
			{
				try
				{
					string stat = File.ReadAllText(Path.Combine(dir, "stat"));
					if (int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]) == Environment.ProcessId &&
						DateTime.Now - System.Diagnostics.Process.GetProcessById(int.Parse(Path.GetFileName(dir))).StartTime < TimeSpan.FromMinutes(1))
						return true;
				}
				catch (Exception e) when (e is IOException || e is FormatException || e is ArgumentException || e is UnauthorizedAccessException || e is InvalidOperationException || e is System.ComponentModel.Win32Exception) { }
			}
			return false;
		}

		static string Execute(string line)
		{
			string[] parts = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
			string command = parts[0].ToLowerInvariant();
			string arg1 = parts.Length > 1 ? parts[1] : null;
			string rest = parts.Length > 2 ? parts[2] : null;
			// an element named by words in quotes: click "Location Name"
			int quote = line.IndexOf('"'), closing = quote < 0 ? -1 : line.IndexOf('"', quote + 1);
			if (arg1 != null && arg1.StartsWith('"') && closing > quote)
			{
				arg1 = line.Substring(quote + 1, closing - quote - 1);
				rest = line.Substring(closing + 1).Trim();
				rest = rest.Length == 0 ? null : rest;
			}
			switch (command)
			{
				case "click": return arg1 == null ? Usage("click <element> [right|middle]") : PlayerUICommands.Click(arg1, rest);
				case "type": return arg1 == null ? Usage("type <element> <text>") : PlayerUICommands.Type(arg1, rest ?? "");
				case "drag": return arg1 == null || rest == null ? Usage("drag <element> <element>") : PlayerUICommands.Drag(arg1, rest);
				case "toggle": return arg1 == null ? Usage("toggle <element>") : PlayerUICommands.Toggle(arg1);
				case "select": return arg1 == null || rest == null ? Usage("select <element> <index or text>") : PlayerUICommands.Select(arg1, rest);
				case "dump":
					string tree = PlayerUICommands.Dump(arg1 == null ? null : (rest == null ? arg1 : arg1 + " " + rest));
					return string.IsNullOrEmpty(tree) ? "(nothing shown)" : tree;
				case "key": return arg1 == null ? Usage("key <combo>") : Key(arg1);
				case "frames":
					if (!int.TryParse(arg1, out int n) || n < 0) return Usage("frames <n>");
					PlayerLoop.RunFrames(n);
					return null;
				case "wait":
					if (!float.TryParse(arg1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float seconds) || seconds < 0) return Usage("wait <seconds>");
					double end = Time.timeAsDouble + seconds;
					while (!PlayerLoop.IsQuitting && Time.timeAsDouble < end) PlayerLoop.RunFrame();
					return null;
				case "quit":
					Application.Quit();
					return null;
				default:
					return "unknown command: " + command + " (commands: click, type, toggle, select, key, frames, wait, dump, quit)";
			}
		}

		static string Usage(string usage) => "usage: " + usage;

		/// <summary>Presses the keys of a combo such as ctrl+s: through the Input System (the actions bound to them are
		/// performed), and to the focused UI element; they are released after one frame.</summary>
		static string Key(string combo)
		{
			string[] keys = combo.Split('+', StringSplitOptions.RemoveEmptyEntries);
			int performed = InputSystem.InputSystem.PressKeys(keys);
			EventModifiers modifiers = EventModifiers.None;
			KeyCode main = KeyCode.None;
			foreach (string key in keys.Select(InputSystem.InputSystem.KeyName))
			{
				switch (key)
				{
					case "ctrl": modifiers |= EventModifiers.Control; break;
					case "shift": modifiers |= EventModifiers.Shift; break;
					case "alt": modifiers |= EventModifiers.Alt; break;
					case "meta": modifiers |= EventModifiers.Command; break;
					default: main = ToKeyCode(key); break;
				}
			}
			string ui = main == KeyCode.None ? null : PlayerUICommands.Key(main, modifiers);
			PlayerLoop.RunFrame();
			InputSystem.InputSystem.ReleaseKeys();
			return performed == 0 && ui == null ? "key " + combo + ": nothing took it" : ui;
		}

		static KeyCode ToKeyCode(string key)
		{
			if (key.Length == 1 && char.IsLetter(key[0])) return KeyCode.A + (char.ToLowerInvariant(key[0]) - 'a');
			if (key.Length == 1 && char.IsDigit(key[0])) return KeyCode.Alpha0 + (key[0] - '0');
			switch (key)
			{
				case "enter": return KeyCode.Return;
				case "up": case "uparrow": return KeyCode.UpArrow;
				case "down": case "downarrow": return KeyCode.DownArrow;
				case "left": case "leftarrow": return KeyCode.LeftArrow;
				case "right": case "rightarrow": return KeyCode.RightArrow;
				case "pageup": return KeyCode.PageUp;
				case "pagedown": return KeyCode.PageDown;
			}
			return Enum.TryParse(key, true, out KeyCode code) ? code : KeyCode.None;
		}
	}
}
