/*
 * Binds two buttons to a signal connector. Each button opens the shared signal selection panel for
 * the incoming or outgoing side, and each is highlighted while its side has at least one signal
 * GUID. Styles are computed once at construction; later changes to the connector's GUID lists show
 * only when RefreshButtonStyles runs again. The panel is given both the connector and this object.
 */
using UnityEngine.UIElements;
using WorldBuilder.Signals;

namespace WorldBuilder.UI
{
    public class UISignalConnector : IUISignalConnector
    {
        public VisualElement Root { get { return m_ButtonContainer; } }

        private const string ACTIVE_STYLE_NAME = "signal-connector-active-button";

        private VisualElement m_ButtonContainer;
        private Button m_IncomingSignalsButton;
        private Button m_OutgoingSignalsButton;
        private SignalConnector m_SignalConnector;
        private UISignalSelectionPanel m_SignalSelectionPanel;
        
        public UISignalConnector(
            SignalConnector signalConnector,
            UISignalSelectionPanel signalSelectionPanel,
            Button incomingButton,
            Button outgoingButton,
            VisualElement buttonContainer,
            VisualElement windowPositionReference)
        {
            m_SignalConnector = signalConnector;
            m_SignalSelectionPanel = signalSelectionPanel;
            m_IncomingSignalsButton = incomingButton;
            m_OutgoingSignalsButton = outgoingButton;
            m_ButtonContainer = buttonContainer;
            Setup(windowPositionReference);
        }

        public void RefreshButtonStyles()
        {
            // Without a connector, both buttons keep whatever classes they already have.
            if (m_SignalConnector == null)
            {
                return;
            }

            if (m_IncomingSignalsButton != null)
            {
                // The class is removed first and added back only when needed, so the highlight
                // follows the current count: 0 incoming GUIDs leaves the button plain, 2 adds the
                // class.
                m_IncomingSignalsButton.RemoveFromClassList(ACTIVE_STYLE_NAME);

                if (m_SignalConnector.IncomingSignalGuids.Count > 0)
                {
                    m_IncomingSignalsButton.AddToClassList(ACTIVE_STYLE_NAME);
                }
            }

            if (m_OutgoingSignalsButton != null)
            {
                m_OutgoingSignalsButton.RemoveFromClassList(ACTIVE_STYLE_NAME);

                if (m_SignalConnector.OutgoingSignalGuids.Count > 0)
                {
                    m_OutgoingSignalsButton.AddToClassList(ACTIVE_STYLE_NAME);
                }
            }
        }

        /// <summary>
        /// Either button may be null, and a null button is simply left unwired.
        /// </summary>
        private void Setup(VisualElement windowPositionReference)
        {
            RefreshButtonStyles();
            
            if (m_IncomingSignalsButton != null)
            {
                m_IncomingSignalsButton.clicked += () => {
                    // The position is read when the click happens, so the panel opens at the
                    // reference element's current world position. true is passed for the incoming
                    // button and false for the outgoing one.
                    m_SignalSelectionPanel.Show(m_SignalConnector, this, true, windowPositionReference.worldBound.position);
                };
            }

            if (m_OutgoingSignalsButton != null)
            {
                m_OutgoingSignalsButton.clicked += () => {
                    m_SignalSelectionPanel.Show(m_SignalConnector, this, false, windowPositionReference.worldBound.position);
                };
            }
        }
    }
}
