/*
 * Adds a two-tab toggle that starts or stops the logic runner's tree simulation and keeps the
 * selected tab in step with the runner's running state.
 */
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Nodes;

namespace WorldBuilder.UI
{
    public class UILogicSimulationController : MonoBehaviour
    {
        [SerializeField]
        private UIElementFactory m_ElementFactory;
        [SerializeField]
        private IconProvider m_IconProvider;
        [SerializeField]
        private LogicRunner m_LogicRunner;

        private const string SIMULATE_TOOLTIP_KEY = "#LOGIC_SIMULATING";
        private const string NOT_SIMULATE_TOOLTIP_KEY = "#LOGIC_NOT_SIMULATING";

        public void Setup(VisualElement root)
        {
            var selection = m_ElementFactory.CreateTabSelection(root, false);
            selection.Add(SIMULATE_TOOLTIP_KEY, m_IconProvider.GetIconByName("SimPlaying"),
                () => m_LogicRunner.SetRunTree(true));
            selection.Add(NOT_SIMULATE_TOOLTIP_KEY, m_IconProvider.GetIconByName("SimStopped"),
                () => m_LogicRunner.SetRunTree(false));
            // Tab 0 means running and tab 1 stopped; SelectNoNotify updates the highlight without
            // firing the tab actions, so syncing does not call SetRunTree again.
            selection.SelectNoNotify(m_LogicRunner.IsRunning ? 0 : 1);

            // Keeps the tabs in sync when the running state changes from elsewhere, again without
            // re-triggering the tab actions.
            m_LogicRunner.OnIsRunningChanged += (value) => selection.SelectNoNotify(value ? 0 : 1);
        }
    }
}
