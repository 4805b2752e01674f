/*
 * Each test creates objects and signals through the SignalsManager and ObjectManager made in the
 * constructor. It then drives them by direct calls, by sent messages or by pumping PlayerLoop
 * frames. The two save tests write two files with SaveLocationDataProcess and
 * SaveExportEntitiesProcess from one LocationData, empty the signal list, and read both files back
 * with LoadLocationProcess. Every signal found afterwards therefore came from the files. Run pumps
 * each process to completion before the next one starts, and Dispose resets the loop and deletes
 * the temporary folder.
 */
using System;
using System.IO;
using Daltavio.Processes;
using Scripts.Interfaces.References;
using Scripts.Processes;
using UnityEngine;
using UnityEngine.SceneManagement;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes;
using WorldBuilder.Signals;
using Xunit;

// A location's objects saved to its files and loaded again, signals that reach their listeners, and slider, knob and
// snap field at run time.
[Collection("Player")]
public class SceneDataTests : IDisposable
{
	/// <summary>
	/// Each test instance gets its own temporary folder, because xUnit makes a new instance for
	/// every test; the save files of different tests never share a path, and Dispose removes the
	/// folder.
	/// </summary>
	readonly string m_Folder = Directory.CreateTempSubdirectory("wb-scene-").FullName;
	readonly SignalsManager m_Signals;
	readonly ObjectManager m_Objects;

	public SceneDataTests()
	{
		// The loop is reset before any object is made, so the managers below are created from the
		// state Reset leaves, and Dispose resets it again.
		PlayerLoop.Reset();
		m_Signals = new GameObject("SignalsManager").AddComponent<SignalsManager>();
		m_Objects = new GameObject("ObjectManager").AddComponent<ObjectManager>();
		_ = ProcessManager.Instance; // beside the managers, outside the location scene that loading replaces
		// The new scene is made active last, so every object a test creates lands in it, while the
		// managers made before stay in the scene that was active then.
		SceneManager.SetActiveScene(SceneManager.CreateScene("LocationScene"));
	}

	public void Dispose()
	{
		PlayerLoop.Reset();
		Directory.Delete(m_Folder, true);
	}

	/// <summary>
	/// Pumps up to 600 frames, stopping early once the process is finished; the status check then
	/// fails both for a process that failed and for one still unfinished at the limit.
	/// </summary>
	static void Run(Process process)
	{
		process.Start();
		for (int i = 0; i < 600 && !process.IsFinished(); i++) PlayerLoop.RunFrame();
		Assert.Equal(Process.ProcessStatus.Success, process.Status);
	}

	/// <summary>
	/// Builds an object the way the save processes see one: identifier plus TransformData, named,
	/// tagged and registered with ObjectManager.Instance. Tags go through UnionWith, so a tag given
	/// twice is kept once.
	/// </summary>
	static ObjectIdentifierData NewObject(string name, params string[] tags)
	{
		var identifier = new GameObject(name).AddComponent<ObjectIdentifierData>();
		identifier.gameObject.AddComponent<TransformData>();
		identifier.ChangeName(name);
		identifier.Tags.UnionWith(tags);
		ObjectManager.Instance.RegisterObject(identifier);
		return identifier;
	}

	/// <summary>
	/// Registers the signal with this test's SignalsManager and returns it, so a test can create
	/// it, register it and take its Id in one expression.
	/// </summary>
	T Signal<T>(T signal) where T : SignalBase
	{
		m_Signals.Add(signal);
		return signal;
	}

	[Fact]
	public void A_saved_location_is_loaded_with_its_values_parents_and_signal_connections()
	{
		// The Ids are kept because after the load the restored signals are reached only through
		// GetValueByGuid with these Ids.
		Guid range = Signal(new FloatSignal("Range", false)).Id, entered = Signal(new ObjectSignal("Entered", false)).Id;
		Guid slid = Signal(new FloatSignal("Slid", true)).Id, turned = Signal(new FloatSignal("Turned", false)).Id;

		ObjectIdentifierData lamp = NewObject("Lamp", "light");
		lamp.GetComponent<TransformData>().ChangePosition(new Vector3(1, 2, 3));
		var light = lamp.gameObject.AddComponent<LightData>();
		light.ChangeColor(Color.red);
		light.ChangeRange(4f);
		light.RangeSignalConnector.AddIncoming(range);
		ObjectIdentifierData zone = NewObject("Zone");
		zone.SetParent(lamp);
		var trigger = zone.gameObject.AddComponent<TriggerZoneData>();
		trigger.ChangeSize(new Vector3(2, 3, 4));
		trigger.ObjectSignalConnector.AddOutgoing(entered);
		NewObject("Slider").gameObject.AddComponent<SliderData>().ValueSignalConnector.AddOutgoing(slid);
		var knob = NewObject("Knob").gameObject.AddComponent<KnobData>();
		knob.ValueSignalConnector.AddOutgoing(turned);
		knob.ChangeValue(0.25f);
		knob.ChangeModelRotation(new Vector3(0, 0, 30));
		// The guid strings are taken before saving; after the load they are the only way the test
		// finds the lamp and the zone again in the ObjectManager.
		string lampGuid = lamp.GuidString, zoneGuid = zone.GuidString;

		string dataFile = Path.Combine(m_Folder, "LocationData.json"), locationFile = Path.Combine(m_Folder, "Location.json");
		// Both save processes get the same LocationData holding the live signal list, so the data
		// file and the entity file are written from one state.
		var locationData = new LocationData { LocationName = "Test", Signals = m_Signals.Signals };
		Run(new SaveLocationDataProcess(dataFile, locationData));
		Run(new SaveExportEntitiesProcess(locationFile, locationData));
		// With the signal list emptied here, the names asserted after the load, in their original
		// order, must have been read back from the saved file.
		m_Signals.SetSignals(null);
		// The asset export list and logic paths point into the folder but the test never writes
		// those files; Run still requires the load to end in Success.
		Run(new LoadLocationProcess(new LoadProcessHooks(), dataFile, locationFile, Path.Combine(m_Folder, "AssetExportList.json"), null, Path.Combine(m_Folder, "Logic.wbl")));

		Assert.Equal(new[] { "Range", "Entered", "Slid", "Turned" }, m_Signals.Signals.ConvertAll(s => s.Name));
		Assert.Equal(4, m_Objects.Objects.Count);
		ObjectIdentifierData loadedLamp = m_Objects.GetObjectIdentifierData(lampGuid), loadedZone = m_Objects.GetObjectIdentifierData(zoneGuid);
		Assert.Equal("Lamp", loadedLamp.Name);
		Assert.Contains("light", loadedLamp.Tags);
		Assert.Equal(new Vector3(1, 2, 3), loadedLamp.transform.position);
		var loadedLight = loadedLamp.GetComponent<LightData>();
		Assert.Equal(Color.red, loadedLight.Color);
		// Range is checked on Unity's Light as well as on LightData, so the loaded value reached
		// the engine component and not only the data.
		Assert.Equal(4f, loadedLamp.GetComponent<Light>().range);
		Assert.Same(loadedLamp.transform, loadedZone.transform.parent);
		var loadedTrigger = loadedZone.GetComponent<TriggerZoneData>();
		Assert.Equal(new Vector3(2, 3, 4), new Vector3(loadedTrigger.Width, loadedTrigger.Height, loadedTrigger.Depth));
		Assert.Contains(entered.ToString(), loadedTrigger.ObjectSignalConnector.OutgoingSignalGuids);

		// an incoming signal drives the light; an outgoing one (always invoked) hears the slider once per change
		((FloatSignal)m_Signals.GetValueByGuid(range)).ChangeValue(9f);
		// The signal change reaches LightData.Range at once, with no frame run in between.
		Assert.Equal(9f, loadedLight.Range);
		var slidSignal = (FloatSignal)m_Signals.GetValueByGuid(slid);
		int heard = 0;
		slidSignal.OnValueChanged += (oldValue, newValue) => heard++;
		UnityEngine.Object.FindObjectOfType<SliderData>().ChangeValue(1.5f);
		// ChangeValue(1.5f) leaves 1 on the signal, so the slider limits the value before sending
		// it out; heard being 1 shows one notification for the one change.
		Assert.Equal((1f, 1), (slidSignal.Value, heard));

		// the knob's model rotation is on its handle once; its visuals turn with the value
		var loadedKnob = UnityEngine.Object.FindObjectOfType<KnobData>();
		Assert.Equal(0.25f, loadedKnob.Value);
		Transform visuals = loadedKnob.transform.Find("KnobVisuals");
		Assert.True(Quaternion.Angle(Quaternion.Euler(0, 0, 30), visuals.Find("KnobHandle").localRotation) < 0.01f);
		// With value 0.25 the visuals are turned to -45 degrees about Y, while the saved model
		// rotation of 30 about Z sits only on the handle below them.
		Assert.True(Quaternion.Angle(Quaternion.Euler(0, -45, 0), visuals.localRotation) < 0.01f);
		loadedKnob.ChangeValue(1f);
		// Turning the loaded knob to 1 sends the value out through its restored outgoing
		// connection.
		Assert.Equal(1f, ((FloatSignal)m_Signals.GetValueByGuid(turned)).Value);
	}

	[Fact]
	public void A_saved_audio_object_without_an_asset_is_loaded_and_hears_its_volume_signal()
	{
		// The speaker is saved with no audio asset; the load must still succeed, and the incoming
		// volume signal must then set both AudioData.Volume and the AudioSource volume.
		Guid volume = Signal(new FloatSignal("Volume", false)).Id;
		NewObject("Speaker").gameObject.AddComponent<AudioData>().VolumeSignalConnector.AddIncoming(volume);

		string dataFile = Path.Combine(m_Folder, "LocationData.json"), locationFile = Path.Combine(m_Folder, "Location.json");
		var locationData = new LocationData { LocationName = "Test", Signals = m_Signals.Signals };
		Run(new SaveLocationDataProcess(dataFile, locationData));
		Run(new SaveExportEntitiesProcess(locationFile, locationData));
		m_Signals.SetSignals(null);
		Run(new LoadLocationProcess(new LoadProcessHooks(), dataFile, locationFile, Path.Combine(m_Folder, "AssetExportList.json"), null, Path.Combine(m_Folder, "Logic.wbl")));

		((FloatSignal)m_Signals.GetValueByGuid(volume)).ChangeValue(0.3f);
		var speaker = UnityEngine.Object.FindObjectOfType<AudioData>();
		Assert.Equal((0.3f, 0.3f), (speaker.Volume, speaker.GetComponent<AudioSource>().volume));
	}

	[Fact]
	public void A_knob_or_slider_lets_go_of_the_scene_objects_it_took_as_its_handle()
	{
		// Four objects, one for each handle the knob and slider take and must release.
		ObjectIdentifierData first = NewObject("First"), second = NewObject("Second"), third = NewObject("Third"), fourth = NewObject("Fourth");
		var knob = NewObject("Knob").gameObject.AddComponent<KnobData>();
		knob.ChangeKnobType(KnobData.KnobTypes.Object);
		knob.ChangeObjectGuid(first.Guid);
		// Each ChangeObjectGuid takes the given object as the handle; picking another, or
		// switching to the Asset type, must return the previous one to the scene root.
		knob.ChangeObjectGuid(second.Guid); // another object picked: the first goes back to the scene
		knob.ChangeKnobType(KnobData.KnobTypes.Asset); // and the second when the knob takes a model
		var slider = NewObject("Slider").gameObject.AddComponent<SliderData>();
		slider.ChangeSliderType(SliderData.SliderTypes.Object);
		slider.ChangeObjectGuid(third.Guid);
		slider.ChangeObjectGuid(fourth.Guid);
		slider.ChangeSliderType(SliderData.SliderTypes.Asset);
		// One frame runs before the check, so a release done on the next update still counts.
		PlayerLoop.RunFrames(1);

		// The null check is Unity's overloaded one, which is also true for a destroyed object, so
		// an object destroyed instead of released fails here rather than throwing.
		Assert.All(new[] { first, second, third, fourth }, o => Assert.True(o != null && o.transform.parent == null, o.Name + " is not back in the scene"));
	}

	/// <summary>
	/// A logic runner that always reports running; the snap test creates one before anything else.
	/// </summary>
	class RunningLogic : MonoBehaviour, ILogicRunner
	{
		public bool IsRunning => true;
	}

	[Fact]
	public void A_snap_field_takes_an_object_by_its_tag_rule_and_gives_back_its_physics()
	{
		new GameObject("LogicRunner").AddComponent<RunningLogic>();
		var entered = Signal(new ObjectSignal("Entered", false));
		ObjectIdentifierData field = NewObject("Field");
		field.GetComponent<TransformData>().ChangePosition(new Vector3(5, 0, 0));
		var snapField = field.gameObject.AddComponent<SnapFieldData>();
		// TagsEqual with the field tagged red: the ball tagged blue is refused, and the same ball
		// retagged red is taken.
		snapField.ChangeSnapBehavior(SnapFieldData.SnapBehaviors.TagsEqual);
		snapField.Tags.Add("red");
		snapField.ObjectSignalConnector.AddOutgoing(entered.Id);
		ObjectIdentifierData ball = NewObject("Ball", "blue");
		ball.gameObject.AddComponent<VisualObjectData>();
		var body = ball.gameObject.AddComponent<Rigidbody>();
		body.isKinematic = true;
		var collider = ball.gameObject.AddComponent<BoxCollider>();
		// A frame runs so the components just added wake before any trigger message arrives.
		PlayerLoop.RunFrames(1);

		// SendMessage calls the field's trigger handler directly with the ball's collider, with no
		// physics step.
		field.gameObject.SendMessage("OnTriggerEnter", collider);
		Assert.Null(entered.Value);

		ball.Tags.Remove("blue");
		ball.Tags.Add("red");
		body.isKinematic = true;
		field.gameObject.SendMessage("OnTriggerEnter", collider);
		Assert.Same(ball, entered.Value);
		// A taken ball is moved to the field's position (5, 0, 0) and loses gravity while held.
		Assert.Equal(new Vector3(5, 0, 0), ball.transform.position);
		Assert.False(body.useGravity);

		// On exit the body gets back what it had before entry: kinematic true, as set above, and
		// gravity on, the Rigidbody default.
		PlayerLoop.RunFrames(4);
		field.gameObject.SendMessage("OnTriggerExit", collider);
		Assert.True(body.isKinematic);
		Assert.True(body.useGravity);
	}
}
