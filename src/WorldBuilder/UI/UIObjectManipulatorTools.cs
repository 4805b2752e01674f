/*
 * Adds translate, rotate and scale tabs to the toolbar. Choosing a tab executes the command that
 * puts the editor in that mode, and mode changes reported by the editor move the highlighted tab
 * to match.
 */
namespace WorldBuilder.UI
{
    using UnityEngine;
    using UnityEngine.UIElements;

    public class UIObjectManipulatorTools : MonoBehaviour
    {
        [SerializeField]
        private UIElementFactory m_ElementFactory;
        [SerializeField]
        private WorldBuilder.Editor.WorldEditor m_Editor;
        [SerializeField]
        private Texture2D m_TranslateIcon;
        [SerializeField]
        private Texture2D m_RotateIcon;
        [SerializeField]
        private Texture2D m_ScaleIcon;

        private const string TRANSLATE_TOOLTIP_KEY = "#LOCATION_VIEW_OBJECT_MANIPULATOR_TRANSLATE";
        private const string ROTATE_TOOLTIP_KEY = "#LOCATION_VIEW_OBJECT_MANIPULATOR_ROTATE";
        private const string SCALE_TOOLTIP_KEY = "#LOCATION_VIEW_OBJECT_MANIPULATOR_SCALE";

        public void Setup(VisualElement toolbarRoot)
        {
            var tabSelection = m_ElementFactory.CreateTabSelection(toolbarRoot);

            // Tabs get indices in the order added: 0 translate, 1 rotate, 2 scale. The cast below
            // relies on this order matching the edit mode values.
            tabSelection.Add(TRANSLATE_TOOLTIP_KEY, m_TranslateIcon, () =>
            {
                new WorldBuilder.Core.Commands.EnterTranslateModeCommand().Execute();
            },
            null);

            tabSelection.Add(ROTATE_TOOLTIP_KEY, m_RotateIcon, () =>
            {
                new WorldBuilder.Core.Commands.EnterRotateModeCommand().Execute();
            },
            null);

            tabSelection.Add(SCALE_TOOLTIP_KEY, m_ScaleIcon, () =>
            {
                new WorldBuilder.Core.Commands.EnterScaleModeCommand().Execute();
            },
            null);

            // Starts with the translate tab selected.
            tabSelection.Select(0);

            m_Editor.OnEditModeChanged += (value) =>
            {
                // The tab index is the edit mode cast to int, so a mode value of 2 selects the
                // scale tab.
                tabSelection.SelectNoNotify((int)value);
            };
        }
    }
}
