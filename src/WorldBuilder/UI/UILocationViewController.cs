/*
 * Sets up the location view's UI the first time its page opens and keeps the location name label
 * up to date. Every open or close is passed to the camera controller. The toolbars, inspector,
 * signal panel, hierarchy and placing toolbar are set up only on the first open.
 */
namespace WorldBuilder.UI
{
    using UnityEngine;
    using UnityEngine.UIElements;
    using WorldBuilder.Core;
    using WorldBuilder.Plugins;

    public class UILocationViewController : MonoBehaviour
    {
        [SerializeField]
        private ReferenceProvider m_ReferenceProvider;

        [SerializeField]
        private CameraController m_CameraController;

        [SerializeField]
        private UITopToolBar m_TopToolbar;
        [SerializeField]
        private UIInspectorController m_InspectorController;
        [SerializeField]
        private UISignalSelectionPanel m_SignalSelectionPanel;
        [SerializeField]
        private UILocationViewObjectHierarchyController m_ObjectHierachyController;
        [SerializeField]
        private UIPlacingToolbarController m_PlacingToolbarController;

        private const string LOCATION_NAME_LABEL_NAME = "LocationViewLocationNameLabel";

        private bool m_IsSetupFinished;
        private Label m_LocationNameLabel;

        public void OnMenuOpenClose(bool open, VisualElement pageRoot)
        {
            // Runs on both open and close, before the early returns.
            m_CameraController.OnWorldViewOpen(open, pageRoot);

            if (!open)
            {
                return;
            }

            if (m_IsSetupFinished)
            {
                return;
            }

            m_TopToolbar.Setup();

            // The inspector is set up before the signal selection panel, which receives it.
            m_InspectorController.Setup();

            m_SignalSelectionPanel.Setup(m_InspectorController, pageRoot);

            m_ObjectHierachyController.Setup();

            m_PlacingToolbarController.Setup(pageRoot);

            m_LocationNameLabel = pageRoot.Q<Label>(LOCATION_NAME_LABEL_NAME);
            m_ReferenceProvider.OnLocationLoaded += SetLocationNameLabel;
            // Subscribes for later loads and applies the location already loaded; a null location
            // leaves the label's current text.
            SetLocationNameLabel(m_ReferenceProvider.LoadedLocation);

            m_IsSetupFinished = true;
        }

        private void SetLocationNameLabel(ILocation location)
        {
            if (location != null)
            {
                m_LocationNameLabel.text = location.Name;
            }
        }
    }
}
