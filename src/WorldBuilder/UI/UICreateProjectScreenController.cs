/*
 * Drives the create-project screen. Setup wires the name and path fields, the folder picker, the
 * template list and the back and create buttons, then hides the root until Show is called. The
 * template buttons are rebuilt whenever ProjectTemplateManager reports loaded templates.
 * SelectTemplate keeps m_SelectedTemplate and each button's marker and enabled state in step.
 * Create validates both fields, builds the project, starts a LoadProjectProcess and flips the same
 * transition class that Show and Back use.
 */
using WorldBuilder.Core;
using WorldBuilder.Misc;
using WorldBuilder.UI;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;

using SFB;

namespace WorldBuilder.UI
{
	public class UICreateProjectScreenController : MonoBehaviour, IUICreateProjectScreenController
	{
		[SerializeField]
		private UILoadingScreenController m_LoadingScreenController = default;
		[SerializeField]
		private UIDocument m_Document = null;
		[SerializeField]
		private VisualTreeAsset m_TemplateSelectionButtonTemplate = null;
		[SerializeField]
		private Plugins.ReferenceProvider m_ReferenceProvider = null;

		[SerializeField]
		private UnityEvent m_OnBack = null;

		/// <summary>
		/// Stays null until Setup runs from Start, so the popup callbacks depend on Setup having
		/// completed.
		/// </summary>
		private PopupSystem m_PopupSystem = null;

		#region Reference to UI

		private VisualElement m_CreateProjectWindow = null;
		private VisualElement m_ButtonBar = null;

		#endregion // !Reference to UI

		/// <summary>
		/// A button's position in this list equals the index its click handler captured, and the
		/// list is cleared together with the scroll view.
		/// </summary>
		private List<TemplateButtonData> m_TemplateButtons = new List<TemplateButtonData>();
		/// <summary>
		/// Stays null when no template has been selected, and is passed to
		/// ProjectManager.CreateProject as it is.
		/// </summary>
		private Core.ProjectTemplate m_SelectedTemplate = null;

		private class TemplateButtonData
		{
			public Core.ProjectTemplate template;
			public Button button;
			public VisualElement selectedMarker;
		}

		public VisualElement ButtonBar { get { return m_ButtonBar; } }

		private const string CREATE_PROJECT_WINDOW_NAME = "CreateProjectWindow";
		private const string PROJECT_NAME_TEXT_FIELD_NAME = "ProjectNameTextField";
		private const string PROJECT_PATH_TEXT_FIELD_NAME = "ProjectPathTextField";
		private const string PROJECT_PATH_MODAL_WINDOW_BUTTON_NAME = "ProjectPathButton";
		private const string BUTTON_BAR_NAME = "ButtonBar";
		private const string TEMPLATE_SELECTION_SCROLL_VIEW_NAME = "TemplateSelectionScrollView";
		private const string TEMPLATE_SCELECTION_BUTTON_BANNER_NAME = "Banner";
		private const string TEMPLATE_SCELECTION_BUTTON_SELECTED_MARKER_NAME = "SelectedMarker";
		private const string TEMPLATE_SELECTION_BUTTON_TITLE_LABEL_NAME = "TitleLabel";
		private const string TEMPLATE_SELECTION_BUTTON_DESCIPTION_LABEL_NAME = "DescriptionLabel";
		private const string TEMPLATE_SELECTION_BUTTON_MORE_INFOS_BUTTON_NAME = "MoreInfosButton";
		private const string BACK_BUTTON_NAME = "BackButton";
		private const string CREATE_BUTTON_NAME = "CreateButton";

		private IEnumerator Start()
		{
			// Finish setup
			Setup();
			yield break;
		}

		/// <summary>
		/// Needs Setup to have run first, because m_CreateProjectWindow is assigned there.
		/// </summary>
		public void Show()
		{
			// Show home screen
			m_Document.rootVisualElement.style.display = DisplayStyle.Flex;

			// utilize bottom transition
			m_CreateProjectWindow.ToggleInClassList("bottom-side-transition");
		}

		private void Setup()
		{
			m_PopupSystem = FindObjectOfType<PopupSystem>();

			VisualElement root = m_Document.rootVisualElement;
			m_CreateProjectWindow = root.Q<VisualElement>(CREATE_PROJECT_WINDOW_NAME);
			// Every flip of this class counts. This one, the one in Show and the ones in the two
			// transitions only match the visible state if Show and a transition alternate. Calling
			// Show twice in a row would undo the first call.
			m_CreateProjectWindow.ToggleInClassList("bottom-side-transition");


			TextField projectNameTextField = m_CreateProjectWindow.Q<TextField>(PROJECT_NAME_TEXT_FIELD_NAME);
			UIHelper.BindValidationToTextField(projectNameTextField, Validator.IsNotNullAndEmpty);

			TextField projectPathTextField = m_CreateProjectWindow.Q<TextField>(PROJECT_PATH_TEXT_FIELD_NAME);
			// Set last selected path on creation
			projectPathTextField.value = m_ReferenceProvider.BuilderSettings.ReadString("defaultProjectFolderPath", ProjectManager.DefaultProjectsFolder);
			projectPathTextField.RegisterValueChangedCallback(evt => m_ReferenceProvider.BuilderSettings.WriteString("defaultProjectFolderPath", evt.newValue));
			// Validation is bound after the initial value is set, so the field shows no invalid
			// style until its value changes.
			UIHelper.BindValidationToTextField(projectPathTextField, Validator.IsNotNullAndEmpty);

			// Register modal window
			m_CreateProjectWindow.Q<Button>(PROJECT_PATH_MODAL_WINDOW_BUTTON_NAME).clicked += () =>
			{
				// The picker allows one folder only; an empty result, as on cancel, leaves the
				// current path unchanged.
				StandaloneFileBrowser.OpenFolderPanelAsync("Select project path", projectPathTextField.value, false, paths =>
				{
					if (paths.Length > 0)
					{
						projectPathTextField.value = paths[0];
					}
				});
			};

			// Cache button bar reference
			m_ButtonBar = root.Q<VisualElement>(BUTTON_BAR_NAME);

			// Setup project template selection
			ProjectTemplateManager.OnTemplatesLoaded += SetupTemplateSelectionScrollView;
			// Subscribing before this check means templates that finish loading later still
			// rebuild the list.
			if (ProjectTemplateManager.IsInitialized)
				SetupTemplateSelectionScrollView(ProjectTemplateManager.Templates);
			else
				ClearTemplateSelectionScrollView();

			// Register button callbacks
			// utilize bottom transition
			root.Q<Button>(BACK_BUTTON_NAME).clicked += () => StartCoroutine(TransitionToPrevious());

			root.Q<Button>(CREATE_BUTTON_NAME).clicked += () =>
			{
				// The name is checked before the path, so at most one popup appears per click.
				if (!Validator.IsNotNullAndEmpty(projectNameTextField.value))
				{
					// Show input invalid
					m_PopupSystem.ShowInvalidInputPopup("project name");
				}
				else if (!Validator.IsNotNullAndEmpty(projectPathTextField.value))
				{
					// Show input invalid
					m_PopupSystem.ShowInvalidInputPopup("path");
				}
				else
				{
					Plugins.ReferenceProvider provider = FindAnyObjectByType<Plugins.ReferenceProvider>();
					ProjectData project = ProjectManager.CreateProject(projectNameTextField.value, projectPathTextField.value, m_SelectedTemplate);
					Core.Processes.LoadProjectProcess process = new(m_LoadingScreenController, project, provider);

					// StartCoroutine runs up to the first yield at once, so the window starts its
					// transition before the load process begins.
					StartCoroutine(TransitionToProjectView());
					process.Start();
				}
			};

			// Help button

			m_ReferenceProvider.ElementFactory.CreateHelpButton(m_CreateProjectWindow, "world-builder-create-project", HelpButtonStyles.Corner);

			// Hide screen until it is shown
			m_Document.rootVisualElement.style.display = DisplayStyle.None;
		}

		/// <summary>
		/// The scroll view and the button list are cleared together before rebuilding, so indices
		/// restart at 0. The first template is selected only when the array is non-empty.
		/// </summary>
		private void SetupTemplateSelectionScrollView(ProjectTemplate[] templates)
		{
			ScrollView scrollView = m_Document.rootVisualElement.Q<ScrollView>(TEMPLATE_SELECTION_SCROLL_VIEW_NAME);
			scrollView.Clear();
			m_TemplateButtons.Clear();

			for (int i = 0; i < templates.Length; i++)
				AddTemplateSelectionButton(i, templates[i], scrollView);

			if (templates.Length > 0)
				SelectTemplate(0);
		}

		private void ClearTemplateSelectionScrollView()
		{
			ScrollView scrollView = m_Document.rootVisualElement.Q<ScrollView>(TEMPLATE_SELECTION_SCROLL_VIEW_NAME);
			scrollView.Clear();
			m_TemplateButtons.Clear();
		}

		/// <summary>
		/// Each button's closure captures its own index, which matches its slot because buttons are
		/// appended in order after a clear.
		/// </summary>
		private void AddTemplateSelectionButton(int index, ProjectTemplate template, ScrollView scrollView)
		{
			// Setup template button
			Button templateButton = m_TemplateSelectionButtonTemplate.Instantiate().Children().First() as Button;
			templateButton.clicked += () => SelectTemplate(index);

			// Without a banner texture, the banner keeps the background set in the button asset.
			if (template.BannerTexture != null)
				templateButton.Q<VisualElement>(TEMPLATE_SCELECTION_BUTTON_BANNER_NAME).style.backgroundImage = template.BannerTexture;

			VisualElement selectedMarker = templateButton.Q<VisualElement>(TEMPLATE_SCELECTION_BUTTON_SELECTED_MARKER_NAME);
			// The marker starts hidden, and only SelectTemplate shows it.
			selectedMarker.style.display = DisplayStyle.None;

			templateButton.Q<Label>(TEMPLATE_SELECTION_BUTTON_TITLE_LABEL_NAME).text = template.Name;

			templateButton.Q<Label>(TEMPLATE_SELECTION_BUTTON_DESCIPTION_LABEL_NAME).text = template.Description;

			templateButton.Q<Button>(TEMPLATE_SELECTION_BUTTON_MORE_INFOS_BUTTON_NAME).clicked += () =>
			{
				m_PopupSystem.ShowOkPopup(template.Name, template.Description);
			};

			scrollView.Add(templateButton);

			// Add button data
			TemplateButtonData buttonData = new()
			{
				template = template,
				button = templateButton,
				selectedMarker = selectedMarker
			};
			m_TemplateButtons.Add(buttonData);
		}

		/// <summary>
		/// An index outside the list throws. For example, with three templates SelectTemplate(1)
		/// disables button 1 and shows its marker, while buttons 0 and 2 are enabled with their
		/// markers hidden.
		/// </summary>
		private void SelectTemplate(int selectedIndex)
		{
			m_SelectedTemplate = m_TemplateButtons[selectedIndex].template;

			for (int i = 0; i < m_TemplateButtons.Count; i++)
			{
				bool isSelected = i == selectedIndex;

				TemplateButtonData buttonData = m_TemplateButtons[i];
				buttonData.button.SetEnabled(!isSelected);
				buttonData.selectedMarker.style.display = isSelected ? DisplayStyle.Flex : DisplayStyle.None;
			}
		}

		// utilize bottom transition
		private IEnumerator TransitionToPrevious()
		{
			m_CreateProjectWindow.ToggleInClassList("bottom-side-transition");

			yield return new WaitForSeconds(1.5f);

			m_Document.rootVisualElement.style.display = DisplayStyle.None;

			// The back event fires only after the screen is hidden.
			m_OnBack?.Invoke();
		}

		private IEnumerator TransitionToProjectView()
		{
			m_CreateProjectWindow.ToggleInClassList("bottom-side-transition");

			// Give the transition time to finish before hiding the screen
			yield return new WaitForSeconds(1.5f);

			m_Document.rootVisualElement.style.display = DisplayStyle.None;
		}
	}
}
