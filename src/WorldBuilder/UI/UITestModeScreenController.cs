/*
 * Shows a test-mode progress screen while the TestModeManager reports test mode active, and hides
 * it otherwise. Each step-completion event from the manager checks that step's radio button and
 * raises the progress bar. Show resets every radio button and the bar, and wires the stop button
 * to exit test mode.
 */
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core;

namespace WorldBuilder.UI
{
	public class UITestModeScreenController : MonoBehaviour
	{
		[SerializeField] TestModeManager m_TestModeManager;

		[SerializeField] UIDocument m_Document;

		[SerializeField] UICustomThemeLoader m_ThemeLoader;

		const string STOP_BUTTON_NAME = "StopButton";
		const string PREPARATIONS_RADIO_BUTTON_NAME = "PreperationsRadioButton";
		const string VRML_RADIO_BUTTON_NAME = "VRMLRadioButton";
		const string SERIALIZE_WORLD_RADIO_BUTTON_NAME = "SerializeWorldRadioButton";
		const string START_SERVER_RADIO_BUTTON_NAME = "StartServerRadioButton";
		const string START_HOPPER_RADIO_BUTTON_NAME = "StartHopperRadioButton";
		const string TESTING_RADIO_BUTTON_NAME = "TestingRadioButton";

		void Start()
		{
			// The screen starts hidden until the manager reports that test mode is active.
			Hide();

			m_TestModeManager.onIsActiveChanged += OnTestModeChanged;
			
			m_TestModeManager.onPreparationsAreCompleted += OnPreparationsAreCompleted;
			m_TestModeManager.onVRMLCreationIsCompleted += OnVRMLCreationIsCompleted;
			m_TestModeManager.onSerializeWorldIsCompleted += OnSerializeWorldIsCompleted;
			m_TestModeManager.onStartServerIsCompleted += OnStartServerIsCompleted;
			m_TestModeManager.onStartHopperIsCompleted += OnStartHopperIsCompleted;
		}

		void OnDestroy()
		{
			m_TestModeManager.onIsActiveChanged -= OnTestModeChanged;
		}
		
		void OnTestModeChanged(bool isActive)
		{
			if (isActive)
			{
				Show();
			}
			else
			{
				Hide();
			}
		}

		void Show()
		{
			m_Document.enabled = true;
			
			// The theme is applied and the elements are queried after enabling, because UIDocument
			// builds its visual tree when it is enabled.
			m_ThemeLoader.ApplyCustomTheme(m_Document);

			var root = m_Document.rootVisualElement;
			root.Q<Button>(STOP_BUTTON_NAME).clicked += m_TestModeManager.ExitTestMode;
			// Q without a name takes the first ProgressBar in the tree, which is the one every
			// step handler updates.
			root.Q<ProgressBar>().value = 0;

			root.Q<RadioButton>(PREPARATIONS_RADIO_BUTTON_NAME).value = false;
			root.Q<RadioButton>(VRML_RADIO_BUTTON_NAME).value = false;
			root.Q<RadioButton>(SERIALIZE_WORLD_RADIO_BUTTON_NAME).value = false;
			root.Q<RadioButton>(START_SERVER_RADIO_BUTTON_NAME).value = false;
			root.Q<RadioButton>(START_HOPPER_RADIO_BUTTON_NAME).value = false;
			root.Q<RadioButton>(TESTING_RADIO_BUTTON_NAME).value = false;
		}
		
		void Hide()
		{
			m_Document.enabled = false;
		}

		void OnPreparationsAreCompleted()
		{
			m_Document.rootVisualElement.Q<RadioButton>(PREPARATIONS_RADIO_BUTTON_NAME).value = true;
			// Bar values track the steps in order: 1 preparations, 2 VRML, 3 serialize world, 4
			// start server.
			m_Document.rootVisualElement.Q<ProgressBar>().value = 1;
		}
		
		void OnVRMLCreationIsCompleted()
		{
			m_Document.rootVisualElement.Q<RadioButton>(VRML_RADIO_BUTTON_NAME).value = true;
			m_Document.rootVisualElement.Q<ProgressBar>().value = 2;
		}
		
		void OnSerializeWorldIsCompleted()
		{
			m_Document.rootVisualElement.Q<RadioButton>(SERIALIZE_WORLD_RADIO_BUTTON_NAME).value = true;
			m_Document.rootVisualElement.Q<ProgressBar>().value = 3;
		}
		
		void OnStartServerIsCompleted()
		{
			m_Document.rootVisualElement.Q<RadioButton>(START_SERVER_RADIO_BUTTON_NAME).value = true;
			m_Document.rootVisualElement.Q<ProgressBar>().value = 4;
		}
		
		void OnStartHopperIsCompleted()
		{
			m_Document.rootVisualElement.Q<RadioButton>(START_HOPPER_RADIO_BUTTON_NAME).value = true;
			m_Document.rootVisualElement.Q<RadioButton>(TESTING_RADIO_BUTTON_NAME).value = true;
			// The final event checks both the hopper and testing radio buttons and moves the bar
			// from 4 straight to 6.
			m_Document.rootVisualElement.Q<ProgressBar>().value = 6;
		}
	}
}
