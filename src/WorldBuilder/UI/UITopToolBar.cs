/*
 * Builds the location view's top toolbar. It holds a dropdown menu of view actions, spacers, the
 * object manipulator tabs, the logic simulation controls and a help button, added in that order.
 * Once built, the root is stored and OnToolbarSetup is raised so other code can add its own
 * elements.
 */
namespace WorldBuilder.UI
{
    using UnityEngine.UIElements;
    using UnityEngine;
    using WorldBuilder.Plugins;
    using WorldBuilder.Plugins.UI;
    using UnityEngine.UI;

    public class UITopToolBar : MonoBehaviour, ILocationViewToolbar
    {
        [SerializeField]
        private UIDocument m_Document;
        [SerializeField]
        private UIElementFactory m_ElementFactory;
        [SerializeField]
        private UIObjectManipulatorTools m_ObjectManipulatorTools;
        [SerializeField]
        private UILogicSimulationController m_LogicSimulationController;

        [SerializeField]
        private UILocationViewObjectHierarchyController m_ObjectHierachyController;
        [SerializeField]
        private UISkyboxSelector m_SkyboxSelector;
        [SerializeField]
        private UISunDataEditor m_SunDataEditor;
        [SerializeField]
        private UIAmbientAudioEditor m_AmbientAudioEditor;
        [SerializeField]
        private CameraController m_CameraController;

        private const string TOOL_BAR_PANEL_NAME = "ToolBar";

        /// <summary>
        /// Null until Setup has run.
        /// </summary>
        private VisualElement m_ToolbarRoot;

        public event System.Action<VisualElement> OnToolbarSetup;
        public VisualElement ToolbarRoot => m_ToolbarRoot;

        public void Setup()
        {
            VisualElement toolbarRoot = m_Document.rootVisualElement.Q<VisualElement>(TOOL_BAR_PANEL_NAME);

            var menu = m_ElementFactory.CreateDropdownMenuLocalized(toolbarRoot, "LOCATION_VIEW_TOP_TOOLBAR_DROPDOWN_MENU", ButtonStyles.WorldBuilderDropDownButtonStyle, "", "#LOCATION_VIEW_TOP_TOOLBAR_DROPDOWN_MENU");

            menu.AddMenuItem("Toggle location object list", _ => m_ObjectHierachyController.ToggleVisibility());
            menu.AddSeparator();
            // The skybox, sun and ambient audio editors are mutually exclusive: each item toggles
            // its own panel and hides the other two.
            menu.AddMenuItem("Change Skybox", _ =>
            {
                m_SkyboxSelector.ToggleVisibility();
                m_SunDataEditor.Hide();
                m_AmbientAudioEditor.Hide();
            });
            menu.AddMenuItem("Edit Sun Settings", _ =>
            {
                m_SunDataEditor.ToggleVisibility();
                m_SkyboxSelector.Hide();
                m_AmbientAudioEditor.Hide();
            });
            menu.AddMenuItem("Change location ambient audio", _ =>
            {
                m_AmbientAudioEditor.ToggleVisibility();
                m_SunDataEditor.Hide();
                m_SkyboxSelector.Hide();
            });

            menu.AddSeparator();
            menu.AddMenuItem("Reset Camera", _ => m_CameraController.PlaceCameraBehindStartPosition());

            menu.AddSeparator();
            // Opens the external documentation page for this view in the system browser.
            menu.AddMenuItem("Help", _ => Application.OpenURL("https://www.dradevo.com/docs/world-builder-location-view"));

            m_ElementFactory.CreateSpaceHorizontal(toolbarRoot);
            // These elements appear in the toolbar in the order they are created here.
            m_ObjectManipulatorTools.Setup(toolbarRoot);
            m_LogicSimulationController.Setup(toolbarRoot);

            m_ElementFactory.CreateSpaceHorizontal(toolbarRoot);
            m_ToolbarRoot = toolbarRoot;

            m_ElementFactory.CreateHelpButton(m_ToolbarRoot, "world-builder-location-view");

            // Raised last so subscribers get a fully built toolbar and add their elements after
            // the help button.
            OnToolbarSetup?.Invoke(m_ToolbarRoot);
        }
    }
}
