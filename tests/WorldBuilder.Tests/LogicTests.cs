using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;
using Daltavio.Environments.Runtime;
using Daltavio.Processes;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using WorldBuilder.Hopper;
using WorldBuilder.Nodes;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Plugins;
using WorldBuilder.Signals;
using WorldBuilder.UI;
using Xunit;

// The node families compute what they should when the LogicRunner runs a location's logic: nodes made by the
// node factory (as the search dialog makes them), connected as a dragged connection connects them, the flow started as
// the simulation mode starts it.
[Collection("Player")]
public class LogicTests : IDisposable
{
	readonly string m_Folder = Directory.CreateTempSubdirectory("wb-logic-").FullName;
	readonly Dictionary<string, object> m_Provided = new Dictionary<string, object> { ["get_HopperParameters"] = new Dictionary<string, string>() };
	readonly List<string> m_Log = new List<string>();
	readonly IHopperReference m_Hopper;
	readonly LogicRunner m_Runner;
	NodeTree m_Tree;
	NodeTreeVisualizer m_Visualizer; // where added nodes are drawn, in the player's Logic page
	readonly string m_PlayerFolder;

	public LogicTests()
	{
		string folder = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(folder, "build", "player", "WorldBuilder_Data")))
			folder = Path.GetDirectoryName(folder);
		PlayerLoop.Reset(m_PlayerFolder = Path.Combine(folder, "build", "player")); // the views are read from the player's Resources
		var colors = new GameObject("UIStyleColorProvider");
		UIDocument document = colors.AddComponent<UIDocument>();
		SetField(colors.AddComponent<UIStyleColorProvider>(), "m_Document", document);
		new GameObject("SignalsManager").AddComponent<SignalsManager>();
		new GameObject("ObjectManager").AddComponent<ObjectManager>();
		_ = ProcessManager.Instance;
		m_Provided["get_LoadedLocation"] = Answering<ILocation>(new Dictionary<string, object> { ["get_LogicPath"] = Path.Combine(m_Folder, "Logic.wbl") });
		m_Runner = new GameObject("LogicRunner").AddComponent<LogicRunner>();
		var hopper = new GameObject("HopperReference").AddComponent<WorldBuilderHopperReference>();
		SetField(hopper, "m_LogicRunner", m_Runner);
		// the rig is the Hopper player's (World Builder has none)
		hopper.GetType().GetProperty("Rig").SetValue(hopper, Answering<IRig>(new Dictionary<string, object> { ["GetHeadPosition"] = new Vector3(1, 2, 3) }));
		m_Provided["get_HopperReference"] = m_Hopper = hopper;
		m_Runner.LoadLogicFileLocal(Path.Combine(m_Folder, "Logic.wbl"), Answering<IReferenceProvider>(m_Provided), out _);
		m_Tree = m_Runner.LocationNodeTree;
		Application.logMessageReceived += (message, stack, type) => m_Log.Add(message);
	}

	public void Dispose()
	{
		PlayerLoop.Reset();
		Directory.Delete(m_Folder, true);
	}

	/// <summary>An interface whose members answer the given values by member name (e.g. "get_HopperReference").</summary>
	public class Answers : DispatchProxy
	{
		public Dictionary<string, object> Values;
		public List<string> Calls = new List<string>();
		protected override object Invoke(MethodInfo method, object[] args)
		{
			Calls.Add(method.Name + (args.Length > 0 ? " " + string.Join(" ", args.Take(2)) : ""));
			return Values.TryGetValue(method.Name, out object value) ? value : method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
		}
	}

	static List<string> CallsOf(object answering) => ((Answers)answering).Calls;

	static T Answering<T>(Dictionary<string, object> values)
	{
		T proxy = DispatchProxy.Create<T, Answers>();
		((Answers)(object)proxy).Values = values;
		return proxy;
	}

	static void SetField(object target, string name, object value) =>
		target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

	NodeBase Add(string name)
	{
		NodeFactory factory = m_Tree.NodeFactory;
		NodeBase node = factory.CreateNode(m_Tree, factory.FilterTitles(name).First(description => description.name == name).create);
		m_Visualizer?.Visualize(node, new Vector2(150 * m_Tree.NodeList.Count, 1000));
		m_Tree.CompileIO();
		return node;
	}

	/// <summary>A node that only its own creator makes (a signal's or an object's node), as NodeFactory.CreateVarNode makes it.</summary>
	NodeBase AddVar(Type nodeType, Guid id)
	{
		NodeBase node = m_Tree.NodeFactory.CreateVarNode(m_Tree, id, Guid.Parse((string)nodeType.GetProperty("NODE_GUID").GetValue(null)));
		m_Tree.CompileIO();
		return node;
	}

	/// <summary>Connects as a connection dragged from the output to the input does.</summary>
	static bool Connect(NodeBase from, int output, NodeBase to, int input)
	{
		OutputBase fromOutput = from.Outputs[output];
		InputBase toInput = to.Inputs[input];
		if (!toInput.TryConnectTo(fromOutput, true))
			return false;
		fromOutput.InputReference = toInput.InputGuid;
		return true;
	}

	NodeBase Float(float value)
	{
		NodeBase node = Add("Float");
		((FloatOutput)node.Outputs[0]).FloatValue = value;
		return node;
	}

	NodeBase Text(string value)
	{
		NodeBase node = Add("Text");
		((StringOutput)node.Outputs[0]).StringValue = value;
		return node;
	}

	NodeBase Debug(NodeBase from, int output, NodeBase text, int textOutput)
	{
		NodeBase debug = Add("Debug");
		Connect(from, output, debug, 0);
		Connect(text, textOutput, debug, 1);
		return debug;
	}

	static float FloatOf(NodeBase node, int output = 0) => ((FloatOutput)node.Outputs[output]).FloatValue;

	[Fact]
	public void Start_runs_through_an_if_to_a_debug_node_that_logs_the_computed_value()
	{
		NodeBase start = Add("Start"), ifNode = Add("If"), sum = Add("x?y"), compare = Add("Compare x ? y");
		Connect(start, 0, ifNode, 0);
		Connect(Float(1), 0, compare, 0);
		Connect(Float(2), 0, compare, 1);
		Connect(compare, 0, ifNode, 1);
		Connect(Float(2), 0, sum, 0);
		Connect(Float(3.5f), 0, sum, 1);
		Debug(ifNode, 0, Text("true"), 0);
		Debug(ifNode, 1, sum, 0);
		NodeBase sine = Add("f(x)");
		Connect(Float(30), 0, sine, 0);

		m_Runner.SetRunTree(true);
		Assert.Contains("5.5", m_Log);
		Assert.DoesNotContain("true", m_Log);
		Assert.Equal(0.5f, FloatOf(sine), 4);
		// a flow connection back to where the flow came from is refused
		Assert.False(Connect(ifNode, 0, ifNode, 0));
		NodeBase loop = Add("Debug");
		Assert.True(Connect(ifNode, 0, loop, 0));
		Assert.False(Connect(loop, 0, ifNode, 0));
		Assert.Equal(start.Outputs[0].OutputGuid, ifNode.Inputs[0].OutputReference);
	}

	[Fact]
	public void Lerp_clamps_t_and_vectors_merge_and_split()
	{
		NodeBase lerp = Add("Lerp (x,y,t)"), t = Float(0.25f);
		Connect(Float(0), 0, lerp, 0);
		Connect(Float(10), 0, lerp, 1);
		Connect(t, 0, lerp, 2);
		Assert.Equal(2.5f, FloatOf(lerp));
		((FloatOutput)t.Outputs[0]).FloatValue = 3;
		Assert.Equal(10f, FloatOf(lerp));

		NodeBase merge = Add("Merge (x,y,z)"), split = Add("Split (x,y,z)");
		for (int i = 0; i < 3; i++)
			Connect(Float(i + 1), 0, merge, i);
		Connect(merge, 0, split, 0);
		Assert.Equal((1f, 2f, 3f), (FloatOf(split, 0), FloatOf(split, 1), FloatOf(split, 2)));
	}

	[Fact]
	public void Comparisons_and_bool_logic()
	{
		NodeBase compare = Add("Compare x ? y"), invert = Add("Invert Bool");
		Connect(Float(2), 0, compare, 0);
		Connect(Float(1), 0, compare, 1);
		Connect(compare, 0, invert, 0);
		Assert.True(((BoolOutput)compare.Outputs[0]).BoolValue);
		Assert.False(((BoolOutput)invert.Outputs[0]).BoolValue);
		// a number is true unless it is 0
		NodeBase number = Add("Number");
		Connect(number, 0, invert, 0);
		Assert.True(((BoolOutput)invert.Outputs[0]).BoolValue);
	}

	[Fact]
	public void Text_nodes_combine_and_format_time_and_guids()
	{
		NodeBase combine = Add("Combine Text"), number = Add("Number"), iso = Add("Seconds To ISO8601"), guid = Add("Generate GUID");
		((IntOutput)number.Outputs[0]).IntValue = 7;
		Connect(Text("Room "), 0, combine, 0);
		Connect(number, 0, combine, 1);
		Connect(Float(90), 0, iso, 0);
		Assert.Equal("Room 7", ((StringOutput)combine.Outputs[0]).StringValue);
		Assert.Equal("PT1M30S", ((StringOutput)iso.Outputs[0]).StringValue);
		Assert.True(DateTime.Now - System.Xml.XmlConvert.ToDateTime(((StringOutput)Add("ISO Date and Time").Outputs[0]).StringValue, System.Xml.XmlDateTimeSerializationMode.Local) < TimeSpan.FromMinutes(1));
		Assert.NotEqual(Guid.Parse(((StringOutput)guid.Outputs[0]).StringValue), Guid.Parse(((StringOutput)guid.Outputs[0]).StringValue));
	}

	/// <summary>Saves the location's logic with every node drawn in the editor (the file keeps their positions) and loads it again.</summary>
	void SaveAndLoad()
	{
		int place = 0;
		foreach (NodeBase node in m_Tree.NodeList.Values)
			SetField(node, "m_NodeBox", new VisualElement { style = { left = 150 * place, top = 80 * place++ } });
		m_Runner.SaveNodeTrees();
		m_Runner.LoadLogicFileLocal(Path.Combine(m_Folder, "Logic.wbl"), m_Tree.ReferenceProvider, out _);
		m_Tree = m_Runner.LocationNodeTree;
	}

	NodeBase Only(string className) => m_Tree.NodeList.Values.Single(node => node.NodeClassName == className);

	[Fact]
	public void The_logic_is_saved_and_loads_again_the_same_with_a_web_request_that_runs()
	{
		using var server = new System.Net.HttpListener();
		var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		port.Start();
		string url = $"http://127.0.0.1:{((System.Net.IPEndPoint)port.LocalEndpoint).Port}/";
		port.Stop();
		server.Prefixes.Add(url);
		server.Start();
		server.BeginGetContext(result =>
		{
			var context = server.EndGetContext(result);
			byte[] answer = System.Text.Encoding.UTF8.GetBytes("answered " + context.Request.HttpMethod + " " + new StreamReader(context.Request.InputStream).ReadToEnd());
			context.Response.OutputStream.Write(answer);
			context.Response.Close();
		}, null);

		NodeBase request = Add("Web Request");
		((WebRequestNode.Params)request.GetType().GetField("m_Params", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(request)).Url = url; // as typed into its URL field
		Connect(Add("Start"), 0, request, 0);
		Connect(Text("hello"), 0, request, 2);
		Debug(request, 1, request, 3);
		ObjectIdentifierData lamp = new GameObject("Lamp").AddComponent<ObjectIdentifierData>();
		lamp.ChangeName("Lamp");
		ObjectManager.Instance.RegisterObject(lamp);
		m_Tree.AddNode(new GameObjectNode(m_Tree, Guid.NewGuid(), lamp.Guid));
		SetField(Add("Video Player"), "m_VideoPath", "http://localhost/a.mp4"); // as typed into its Url field
		AddVar(typeof(GroupNode), Guid.NewGuid());
		string saved = JsonOf(m_Tree);

		SaveAndLoad();
		Assert.Equal(saved, JsonOf(m_Tree));
		Assert.Equal(lamp.Guid, ((GameObjectOutput)Only("Scene Object").Outputs[1]).GameObjectValue);
		Assert.Equal("http://localhost/a.mp4", typeof(VideoPlayerNode).GetField("m_VideoPath", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Only("Video Player")));

		m_Runner.SetRunTree(true);
		for (int i = 0; i < 500 && !m_Log.Contains("answered POST hello"); i++, System.Threading.Thread.Sleep(10))
			PlayerLoop.RunFrame();
		Assert.Contains("answered POST hello", m_Log);
	}

	/// <summary>The tree's nodes (class, title), connections and literal values, in a comparable form.</summary>
	static string JsonOf(NodeTree tree) => string.Join("\n", tree.NodeList.Values.OrderBy(node => node.NodeInstanceGuid).Select(node =>
		$"{node.NodeClassName} {node.Title} " + string.Join(" ", node.Inputs.Select(input => input.InputGuid + ">" + input.OutputReference)) + " | "
		+ string.Join(" ", node.Outputs.Select(output => output.OutputGuid + ">" + output.InputReference + (output is StringOutput text && output.Type == NodeFactory.VarType.String ? "=" + text.StringValue : "")))));

	[Fact]
	public void Signal_nodes_set_a_signal_and_run_when_it_changes()
	{
		var signal = new BoolSignal("Door open", false);
		SignalsManager.Instance.Add(signal);
		NodeBase set = AddVar(typeof(BoolSignalNode), signal.Id), changed = AddVar(typeof(BoolSignalEventNode), signal.Id), value = Add("Boolean");
		((BoolOutput)value.Outputs[0]).BoolValue = true;
		Connect(Add("Start"), 0, set, 0);
		Connect(value, 0, set, 1);
		Debug(changed, 0, changed, 2);

		m_Runner.SetRunTree(true);
		Assert.True(signal.Value);
		Assert.True(((BoolOutput)set.Outputs[1]).BoolValue);
		Assert.Contains("True", m_Log);

		// an event node deleted on the logic page runs its flow no more
		NodeBase deleted = AddVar(typeof(BoolSignalEventNode), signal.Id);
		Debug(deleted, 0, Text("deleted node ran"), 0);
		deleted.DestroyNode();
		signal.ChangeValue(false);
		Assert.DoesNotContain("deleted node ran", m_Log);
	}

	[Fact]
	public void An_audio_text_player_plays_its_audio_again_each_time_its_flow_runs()
	{
		// a half-second tone, imported as an asset, on a speaker object
		var tone = new AssetMetaData();
		tone.ChangeValues(Guid.NewGuid(), AssetTypes.Audio, "Tone", "");
		string assetFile = Path.Combine(m_Folder, tone.Id + ".wbb");
		File.WriteAllBytes(Path.Combine(m_Folder, "tone.wav"), AssetTests.Wav(8000, 4000));
		bool imported = false;
		AssetImportHandler.ImportAsset(null, AssetTypes.Audio, assetFile, new List<string> { Path.Combine(m_Folder, "tone.wav") }, tone.Id, id => imported = true);
		AssetTests.RunFramesUntil(() => imported);
		var assets = new GameObject("AssetDatabase").AddComponent<AssetDatabase>();
		assets.AddAsset(new Asset(null, tone, assetFile, null, null, null, new LoadLocalAssetProcess(tone, null)));
		m_Provided["get_AssetDatabase"] = assets;
		DataComponentBase.SetLoadShallowAssets(false); // as outside a location load (an earlier test may have ended inside one)
		ObjectIdentifierData speaker = new GameObject("Speaker").AddComponent<ObjectIdentifierData>();
		speaker.gameObject.AddComponent<AudioData>();
		ObjectManager.Instance.RegisterObject(speaker);
		NodeBase player = Add("Audio Text Player");
		object data = typeof(AudioTextPlayerNode).GetField("m_Data", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(player);
		SetField(data, "AudioAssetId", tone.Id.ToString()); // as picked in its dropdowns
		SetField(data, "AudioSourceId", speaker.GuidString);

		m_Runner.SetRunTree(true);
		for (int play = 0; play < 2; play++)
		{
			player.Inputs[0].ExcuteRunAction(); // its Play input, as a flow runs it
			AssetTests.RunFramesUntil(() => speaker.GetComponent<AudioSource>().isPlaying); // loaded, on the first run, in wall time
			PlayerLoop.RunFrames(60); // the tone has ended
			Assert.False(speaker.GetComponent<AudioSource>().isPlaying);
		}
	}

	[Fact]
	public void Completing_the_only_task_of_a_tasks_node_begins_it_again()
	{
		var tasks = (TaskNode)Add("Tasks");
		tasks.GetTaskDescription.TaskList.Add(new TaskNode.TaskEntry { TaskName = "Open the door" }); // as added with its + button
		tasks.SetNextTask(); // as a Complete Task node with "Complete Task (next)" on (its default) completes it
		Assert.Equal("Open the door", tasks.GetTaskDescription.CurrentTask);
	}

	[Fact]
	public void Update_drives_timer_and_delay_each_frame()
	{
		NodeBase update = Add("Update"), timer = Add("Timer"), delay = Add("Delay");
		Connect(update, 0, timer, 0);
		Connect(timer, 0, delay, 0);
		Connect(Float(0.5f), 0, delay, 2);
		Debug(delay, 1, Text("delayed"), 0);

		m_Runner.SetRunTree(true);
		PlayerLoop.RunFrames(20);
		Assert.Equal(20 * Time.deltaTime, FloatOf(timer, 1), 3);
		Assert.DoesNotContain("delayed", m_Log);
		PlayerLoop.RunFrames(20);
		Assert.Contains("delayed", m_Log);
	}

	[Fact]
	public void A_scene_object_node_hands_its_object_to_a_text_display()
	{
		ObjectIdentifierData sign = new GameObject("Sign").AddComponent<ObjectIdentifierData>();
		TextObjectData text = sign.gameObject.AddComponent<TextObjectData>();
		ObjectManager.Instance.RegisterObject(sign);
		NodeBase display = Add("Display Text"), signNode = new GameObjectNode(m_Tree, Guid.NewGuid(), sign.Guid);
		m_Tree.AddNode(signNode);
		m_Tree.CompileIO();
		Connect(Add("Start"), 0, display, 0);
		Connect(signNode, 1, display, 1);
		Connect(Text("Welcome"), 0, display, 2);

		m_Runner.SetRunTree(true);
		Assert.Equal("Welcome", text.Text);
	}

	/// <summary>Runs the player in this process, as PlayerRun runs it in its own, on the lines of the steps; an Action among
	/// them runs between two commands on the program's scene (for what the player can't do, such as dragging a connection).</summary>
	string PlayHere(PlayerRun run, params object[] steps)
	{
		var lines = new Queue<object>(steps.SelectMany(step => step is string text ? text.Split('\n') : new[] { step }));
		string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
		TextReader input = Console.In;
		TextWriter output = Console.Out, printed = new StringWriter();
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(run.Home, ".config"));
		Console.SetIn(new StepReader(lines));
		Console.SetOut(printed);
		try
		{
			UnityEngine.Player.PlayerHost.Run(m_PlayerFolder);
		}
		finally
		{
			Console.SetIn(input);
			Console.SetOut(output);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
		}
		return printed.ToString();
	}

	class StepReader(Queue<object> steps) : TextReader
	{
		public override string ReadLine()
		{
			while (steps.TryPeek(out object step) && step is Action action)
			{
				steps.Dequeue();
				action();
			}
			return steps.TryDequeue(out object line) ? (string)line : null;
		}
	}

	// The logic editor and its run from the Logic page, as the user reaches them in the player: a signal made on the Events page and a
	// placed light are added from the page's dropdowns; connected as above (the player can't drag a connection), they run in
	// simulation mode: the signal's change and the light's name are printed, an Info popup shows and its Ok runs on to a
	// parameter and a location change (which stops the logic). A node is copied and pasted with ctrl+c / ctrl+v over the
	// page, and saved with the location.
	[Fact]
	public void Signal_and_object_nodes_from_the_logic_page_run_and_a_popup_shows_and_nodes_are_copied_and_pasted()
	{
		using var run = new PlayerRun();
		string output = PlayHere(run, run.Login + "click CreateProjectButton\nwait 2\ntype ProjectNameTextField Moon Base\n"
			+ $"type ProjectPathTextField {Path.Combine(run.Documents, "Projects")}\nclick CreateButton\nwait 2\n"
			+ "drag #PLACING_TOOLBAR_FIXED_SLOT:2 LocationViewWorkSpace\nclick SignalsManager\ntype .text-field-signal-manager-create Door\nclick Create\n"
			+ "click Logic\nwait 1\nselect SignalNodes Door (event)\nselect SignalNodes Door\nselect ObjectNodes Light\n", (Action)(() =>
		{
			m_Visualizer = UnityEngine.Object.FindAnyObjectByType<NodeTreeVisualizer>();
			m_Tree = m_Visualizer.NodeTree;
			NodeBase set = Only("Bool Signal"), value = Add("Boolean"), popup = Add("Popup (Info)"), parameter = Add("System Parameter"), change = Add("Change Location");
			((BoolOutput)value.Outputs[0]).BoolValue = true;
			Connect(Add("Start"), 0, set, 0);
			Connect(value, 0, set, 1);
			Debug(set, 0, Only("Scene Object"), 1);
			Connect(Debug(Only("Bool Signal Event"), 0, Only("Bool Signal Event"), 2), 0, popup, 0);
			Connect(Text("Door open"), 0, popup, 1);
			Connect(Debug(popup, 0, Text("Ok clicked"), 0), 0, parameter, 0);
			Connect(Text("on"), 0, parameter, 1);
			SetField(parameter, "m_KeyString", "light"); // as typed into its key field
			Connect(parameter, 0, change, 0);
			SetField(change, "m_LocationPath", "Moon Base"); // as picked in its destination dropdown
		}), "click Show\nkey ctrl+c\nkey ctrl+v\nclick LocationView\nclick SimPlaying\ndump PopupWindow\nclick Ok\nwait 1\ndump PopupWindow\n", (Action)(() =>
		{
			Assert.Equal("on", UnityEngine.Object.FindAnyObjectByType<ReferenceProvider>().HopperParameters["light"]);
			Assert.False(UnityEngine.Object.FindAnyObjectByType<LogicRunner>().IsRunning);
		}), "click Ok\nkey ctrl+s\n");

		Assert.Contains("\nTrue\n", output); // the signal's new value
		Assert.Contains("\nLight\n", output);
		Assert.Contains("Label #PopupTitle \"Door open\"", output);
		Assert.Contains("\nOk clicked\n", output);
		Assert.Contains("Label #PopupTitle \"Change Location\"", output);
		string saved = File.ReadAllText(Path.Combine(run.Documents, "Projects", "Moon Base", "Locations", "Main", "Logic.wbl"));
		Assert.Equal(2, saved.Split(PopupInfoNode.NODE_GUID).Length - 1); // the pasted one too
	}

	[Fact]
	public void Head_and_rig_nodes_read_and_move_the_rig()
	{
		NodeBase head = Add("Head"), rig = Add("Rig");
		Connect(Add("Start"), 0, rig, 0);
		Connect(head, 0, rig, 1);
		Assert.Equal(new Vector3(1, 2, 3), ((Vector3Output)head.Outputs[0]).Vector3Value);

		m_Runner.SetRunTree(true);
		Assert.Contains("SetAvatarPosition (1.00, 2.00, 3.00) (0.00, 0.00, 0.00)", CallsOf(m_Hopper.Rig));
	}

	// The logic as a user runs it: a location's logic opens in the project's Logic page, runs in simulation mode and
	// is saved with the location (it loads again the same, nodes where they were).
	[Fact]
	public void The_logic_page_shows_the_location_logic_which_runs_and_is_saved_with_the_location()
	{
		NodeBase start = Add("Start"), ifNode = Add("If"), sum = Add("x?y"), compare = Add("Compare x ? y");
		Connect(start, 0, ifNode, 0);
		Connect(Float(1), 0, compare, 0);
		Connect(Float(2), 0, compare, 1);
		Connect(compare, 0, ifNode, 1);
		Connect(Float(2), 0, sum, 0);
		Connect(Float(3.5f), 0, sum, 1);
		Debug(ifNode, 0, Text("true"), 0);
		Debug(ifNode, 1, sum, 0);
		SaveAndLoad();
		string saved = JsonOf(m_Tree), logicFile = File.ReadAllText(Path.Combine(m_Folder, "Logic.wbl"));
		using var run = new PlayerRun();
		string project = Path.Combine(run.Documents, "Projects", "Moon Base"), location = Path.Combine(project, "Locations", "Main");
		Directory.CreateDirectory(location);
		File.WriteAllText(Path.Combine(location, "LocationData.json"), "{\"LocationName\": \"Main\"}");
		File.WriteAllText(Path.Combine(location, "Logic.wbl"), logicFile);

		string output = run.Play(run.Login + $"click LoadButton\n{project}\nclick Ok\nwait 1\nclick OpenProjectButton\nwait 2\n" +
			"click Logic\nwait 1\ndump LogicPage\nclick LocationView\nclick SimPlaying\nclick Logic\nwait 1\nkey ctrl+s\nwait 1\n");

		Assert.Contains("TextField \"x?y: x?y\"", output);
		Assert.Contains("TextField \"3.5\"", output);
		Assert.Contains("Toggle #CommentModeToggle", output);
		Assert.Contains("\n5.5\n", output);
		Assert.DoesNotContain("\ntrue\n", output);
		File.Copy(Path.Combine(location, "Logic.wbl"), Path.Combine(m_Folder, "Logic.wbl"), true);
		m_Runner.LoadLogicFileLocal(Path.Combine(m_Folder, "Logic.wbl"), m_Tree.ReferenceProvider, out string reloaded);
		Assert.Equal(saved, JsonOf(m_Runner.LocationNodeTree));
		Assert.Equal(Newtonsoft.Json.Linq.JObject.Parse(logicFile)["NodePosition"], Newtonsoft.Json.Linq.JObject.Parse(reloaded)["NodePosition"]);
	}

	static void Press(VisualElement target, int button)
	{
		Vector2 at = target.worldBound.center;
		target.SendEvent(PointerDownEvent.GetPooled(PointerId.mousePointerId, button, at));
		target.SendEvent(PointerUpEvent.GetPooled(PointerId.mousePointerId, button, at));
	}

	/// <summary>Picks a node in the open search dialog, as the user types its name and clicks it in the list.</summary>
	static void Choose(string name)
	{
		PlayerUICommands.Type("TextField", name);
		PlayerUICommands.Select("VarList", "0");
		PlayerLoop.RunFrames(2);
	}

	// In the logic editor as the start builds it, nodes are added through the search dialog (a right click on the
	// workspace, or a connection dragged from a free connector, which connects the new node), copied, pasted and deleted.
	[Fact]
	public void Nodes_are_added_from_the_search_dialog_connected_copied_pasted_and_deleted()
	{
		var localization = new WorldBuilder.Core.Localization.LocalizationSystem();
		localization.Setup(new WorldBuilder.Settings.SettingsSystem());
		var icons = ScriptableObject.CreateInstance<IconProvider>();
		var references = new GameObject("ReferenceProvider").AddComponent<ReferenceProvider>();
		SetField(references, "m_IconProvider", icons);
		references.SetLocalizationSystem(localization);
		var factory = new GameObject("UIElementFactory");
		factory.SetActive(false);
		SetField(factory.AddComponent<UIElementFactory>(), "m_ReferenceProvider", references);
		factory.SetActive(true);
		m_Provided["get_ElementFactory"] = factory.GetComponent<UIElementFactory>();
		m_Provided["get_IconProvider"] = icons;
		m_Provided["get_CursorController"] = Answering<WorldBuilder.ICursorController>(new Dictionary<string, object>());
		GameObject prefabs = new GameObject("Prefabs"), dialog = new GameObject("SearchDialog"), editor = new GameObject("NodeEditor");
		prefabs.SetActive(false);
		editor.SetActive(false);
		dialog.transform.SetParent(prefabs.transform);
		var panel = ScriptableObject.CreateInstance<PanelSettings>();
		UIDocument dialogDocument = dialog.AddComponent<UIDocument>(), editorDocument = editor.AddComponent<UIDocument>();
		dialogDocument.panelSettings = editorDocument.panelSettings = panel;
		dialogDocument.sortingOrder = 1;
		dialogDocument.visualTreeAsset = Resources.Load<VisualTreeAsset>("Views/SearchDialog");
		SetField(dialog.AddComponent<SearchDialog>(), "m_Document", dialogDocument);
		var visualizer = editor.AddComponent<NodeTreeVisualizer>();
		SetField(visualizer, "m_SearchDialogPrefab", dialog);
		SetField(visualizer, "m_LogicController", editor);
		SetField(visualizer, "m_LogicRunner", m_Runner);
		var mouseHandler = editor.AddComponent<WorldBuilder.Editor.MouseHandler>();
		SetField(mouseHandler, "m_HUDDocument", editorDocument);
		m_Provided["get_MouseHandler"] = mouseHandler;
		editor.SetActive(true);
		// the side bar puts the Logic page in the location view's content area
		VisualElement page = new VisualElement { name = "LogicPage" }, contentArea = new VisualElement { name = "LocationViewContentArea" };
		editorDocument.rootVisualElement.Add(contentArea);
		contentArea.Add(page);
		m_Provided["get_HUD_UIRoot"] = editorDocument.rootVisualElement;
		visualizer.BuildPage(m_Tree.ReferenceProvider, m_Tree, m_Runner.LocationNodeFile, page);
		PlayerLoop.RunFrames(2);

		Press(visualizer.Workspace, 1);
		Assert.Contains("Start", PlayerUICommands.Dump("VarList"));
		Choose("Start");
		NodeBase start = Only("Start");
		visualizer.OnDragConnection(start.Outputs[0].ConnectorSymbol, new Vector2(400, 300)); // a connection dragged from the output to empty space
		Choose("Debug");
		NodeBase debug = Only("Debug");
		Assert.Equal(start.Outputs[0].OutputGuid, debug.Inputs[0].OutputReference);
		Assert.Equal(2, visualizer.Nodespace.childCount);

		visualizer.NodeRoot.SendEvent(PointerEnterEvent.GetPooled(PointerId.mousePointerId, 0, Vector2.zero));
		debug.Select(true);
		Assert.True(new WorldBuilder.Core.Commands.CopyCommand().Do(m_Tree.ReferenceProvider));
		debug.Select(false);
		Assert.True(new WorldBuilder.Core.Commands.PasteCommand().Do(m_Tree.ReferenceProvider));
		NodeBase pasted = m_Tree.NodeList.Values.Single(node => node.NodeClassName == "Debug" && node != debug);
		Assert.True(pasted.IsSelected);
		Assert.Equal(3, visualizer.Nodespace.childCount);

		visualizer.NodeRoot.SendEvent(KeyDownEvent.GetPooled('\0', KeyCode.Delete, EventModifiers.None));
		Assert.Equal(new[] { "Debug", "Start" }, m_Tree.NodeList.Values.Select(node => node.NodeClassName).OrderBy(name => name));

		// a selected node dragged by its title (NodeDragger) moves by the drag's delta
		debug.Select(true);
		VisualElement title = debug.NodeBox.Q(null, NodeBase.CLASS_TITLE);
		Vector2 from = debug.NodeBox.layout.position, grab = title.worldBound.position + new Vector2(5, 5), to = grab + new Vector2(40, 25);
		title.SendEvent(PointerDownEvent.GetPooled(PointerId.mousePointerId, 0, grab));
		title.SendEvent(PointerMoveEvent.GetPooled(PointerId.mousePointerId, 0, to));
		title.SendEvent(PointerUpEvent.GetPooled(PointerId.mousePointerId, 0, to));
		Assert.Equal(from + new Vector2(40, 25), debug.NodeBox.layout.position);
		m_Runner.SaveNodeTrees(); // the saved logic holds the moved position
		var saved = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(m_Folder, "Logic.wbl")))["NodePosition"][debug.NodeInstanceGuid.ToString()];
		Assert.Equal(from + new Vector2(40, 25), new Vector2((float)saved["x"], (float)saved["y"]));

		// with the comment mode on (the page's toggle), a rectangle drawn on the workspace is a comment, saved with the logic
		visualizer.ChangeCommentMode(true);
		visualizer.NodeRoot.SendEvent(PointerDownEvent.GetPooled(PointerId.mousePointerId, 0, new Vector2(10, 10)));
		visualizer.NodeRoot.SendEvent(PointerMoveEvent.GetPooled(PointerId.mousePointerId, 0, new Vector2(210, 110)));
		visualizer.NodeRoot.SendEvent(PointerUpEvent.GetPooled(PointerId.mousePointerId, 0, new Vector2(210, 110)));
		Vector2 size = Assert.Single(m_Tree.Comments).Size; // in the (zoomed) node space
		Assert.True(size.x > size.y && size.y > 0);
		SaveAndLoad();
		Assert.Equal(size, Assert.Single(m_Tree.Comments).Size);
	}
}
