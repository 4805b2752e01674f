/*
 * Builds the incoming and outgoing signal buttons for a SignalConnector and wraps them, together
 * with a shared selection panel, in a UISignalConnector. A button is created only for a direction
 * whose allowed signal types are not None, so either button may be null. A single-direction button
 * gets an extra style class. The inspector variant first builds a labelled row and then places the
 * buttons in it.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.Serialization;
using WorldBuilder.Signals;

namespace WorldBuilder.UI
{
    [Serializable]
    public class UISignalConnectorFactory
    {
        /// <summary>
        /// Incoming is created before outgoing, so when both exist the incoming button sits to the
        /// left in the row container.
        /// </summary>
        public IUISignalConnector CreateSignalConnector(IReferenceProvider referenceProvider, VisualElement parent, SignalConnector signalConnector)
        {
            VisualElement buttonContainer = new VisualElement();
            buttonContainer.name = "SignalConnectorButtonContainer";
            buttonContainer.AddToClassList(BUTTON_CONTAINER_STYLE_NAME);
            buttonContainer.style.flexDirection = FlexDirection.Row;

            Button incomingButton = CreateIncomingButton(referenceProvider, signalConnector, buttonContainer);
            Button outgoingButton = CreateOutgoingButton(referenceProvider, signalConnector, buttonContainer);

            // With a null parent the container is left detached, and the caller must attach it
            // through the returned connector.
            parent?.Add(buttonContainer);

            // Every connector made by this factory receives the same serialized
            // m_SignalSelectionPanel instance.
            return new UISignalConnector(signalConnector, m_SignalSelectionPanel, incomingButton, outgoingButton, buttonContainer, parent);
        }

        /// <summary>
        /// The row holds the label first and the button container second; SpaceBetween pushes the
        /// label to the left edge and the buttons to the right edge.
        /// </summary>
        public IUISignalConnector CreateInspectorSignalConnector(IReferenceProvider referenceProvider, UILabelFactory labelFactory, VisualElement parent, SignalConnector signalConnector, string label)
        {
            VisualElement inspectorEntry = new VisualElement();
            inspectorEntry.style.flexDirection = FlexDirection.Row;
            inspectorEntry.style.justifyContent = Justify.SpaceBetween;
            inspectorEntry.AddToClassList(INSPECTOR_ENTRY_STYLE_NAME);

            parent?.Add(inspectorEntry);

            labelFactory.CreateLabel(inspectorEntry, label, LabelStyles.Flat | LabelStyles.Black);

            return CreateSignalConnector(referenceProvider, inspectorEntry, signalConnector);
        }

        /// <summary>
        /// Returns null when the connector accepts no incoming types, and the button is then never
        /// added to the container.
        /// </summary>
        private Button CreateIncomingButton(IReferenceProvider referenceProvider, SignalConnector signalConnector, VisualElement buttonContainer)
        {
            Button incomingButton = null;

            if (signalConnector.AllowedIncomingTypes != SignalTypes.None)
            {
                incomingButton = new Button();
                incomingButton.AddToClassList(INCOMING_BUTTON_STYLE_NAME);

                VisualElement incomingIcon = new VisualElement();
                incomingIcon.AddToClassList(BUTTON_ICON_STYLE_NAME);
                incomingIcon.style.backgroundImage = referenceProvider.IconProvider.GetIconByName("IncomingSignal");
                incomingButton.Add(incomingIcon);

                // If there is no outgoing direction, this is the only button, so it gets a class
                // that lets it be styled on its own.
                if (signalConnector.AllowedOutgoingTypes == SignalTypes.None)
                {
                    incomingButton.AddToClassList(ONLY_INCOMING_BUTTON_STYLE_NAME);
                }

                buttonContainer.Add(incomingButton);
            }

            return incomingButton;
        }

        /// <summary>
        /// Mirror of CreateIncomingButton for the outgoing direction; it returns null when
        /// AllowedOutgoingTypes is None.
        /// </summary>
        private Button CreateOutgoingButton(IReferenceProvider referenceProvider, SignalConnector signalConnector, VisualElement buttonContainer)
        {
            Button outgoingButton = null;

            if (signalConnector.AllowedOutgoingTypes != SignalTypes.None)
            {
                outgoingButton = new Button();
                outgoingButton.AddToClassList(OUTGOING_BUTTON_STYLE_NAME);

                VisualElement outgoingIcon = new VisualElement();
                outgoingIcon.AddToClassList(BUTTON_ICON_STYLE_NAME);
                outgoingIcon.style.backgroundImage = referenceProvider.IconProvider.GetIconByName("OutgoingSignal");
                outgoingButton.Add(outgoingIcon);

                // Marks the button as the only one when the connector has no incoming direction.
                if (signalConnector.AllowedIncomingTypes == SignalTypes.None)
                {
                    outgoingButton.AddToClassList(ONLY_OUTGOING_BUTTON_STYLE_NAME);
                }

                buttonContainer.Add(outgoingButton);
            }


            return outgoingButton;
        }

        /// <summary>
        /// Assigned through Unity serialization, since no code here sets it.
        /// </summary>
        [SerializeField]
        private UISignalSelectionPanel m_SignalSelectionPanel;
        private const string BUTTON_CONTAINER_STYLE_NAME = "signal-connector-button-container";
        private const string INCOMING_BUTTON_STYLE_NAME = "signal-connector-incoming-button";
        private const string OUTGOING_BUTTON_STYLE_NAME = "signal-connector-outgoing-button";
        private const string ONLY_INCOMING_BUTTON_STYLE_NAME = "signal-connector-only-incoming-button";
        private const string ONLY_OUTGOING_BUTTON_STYLE_NAME = "signal-connector-only-outgoing-button";
        private const string BUTTON_ICON_STYLE_NAME = "signal-connector-button-icon";
        private const string INSPECTOR_ENTRY_STYLE_NAME = "data-component-inspector-entry";
    }
}
