/*
 * Pop-up panel for editing the incoming or outgoing signal list of a SignalConnector. Setup builds
 * the window once: an add button, a strip of colour markers for the allowed signal types, a table
 * of signals and a Confirm button. Show fills the table with every signal of the allowed types
 * from SignalsManager and preselects the ones the connector already holds. It also puts a
 * full-screen blocking layer under the window, so a click on the layer or Escape hides the panel.
 * Confirm writes the selection back to the connector before hiding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core.Components;
using WorldBuilder.Signals;

namespace WorldBuilder.UI
{
    public class UISignalSelectionPanel : MonoBehaviour
    {
        #region Designer Variables
        [SerializeField]
        private UIDocument m_Document;
        [SerializeField]
        private Plugins.ReferenceProvider m_ReferenceProvider;
        [SerializeField]
        private UIElementFactory m_ElementFactory;
        [SerializeField]
        private SignalsManager m_SignalsManager;
        #endregion Designer Variables

        #region Private Variables
        private const float WINDOW_WIDTH = 350;
        private const float WINDOW_HEIGHT = 450;
        private const string SIGNAL_ENTRY_BASE_STYLE_NAME = "signal-connector-selection-entry-base";
		private const string POSSIBLE_TYPES_HEADER = "signal-connector-selection-possible-types-header";
		private const string ICON_STYLE_NAME = "signal-connector-selection-entry-icon";


        /// <summary>
        /// Guards Setup so the window and the blocking layer are built only once.
        /// </summary>
        private bool m_IsSetupFinished = false;

        /// <summary>
        /// Full-screen element placed under the window while it is open; it closes the panel on a
        /// click or on Escape.
        /// </summary>
        private VisualElement m_BlockingLayer;

        private VisualElement m_Window;
        /// <summary>
        /// Context of the latest Show call. AssignSignals, the add button and the row builder read
        /// these fields, so Show must run before any of them.
        /// </summary>
        private SignalConnector m_SignalConnector;
        private UISignalConnector m_UISignalConnector;
        /// <summary>
        /// Chooses between the connector's incoming and outgoing lists, allowed types and row icons
        /// throughout this panel.
        /// </summary>
        private bool m_IsIncoming;
        /// <summary>
        /// Pending close coroutine; Show stops it so that an earlier Hide's delayed step can't hide
        /// a reopened window.
        /// </summary>
        private Coroutine m_HideCoroutine;

        private IUITable m_SignalList;
        private VisualElement m_PossibleSignalTypes;

        UIInspectorController m_InspectorController;
        #endregion Private Variables

        #region Interface

        /// <summary>
        /// Later calls return at once. Creates the blocking layer first, then the window on the
        /// document root at 350×450, initially not displayed. The final Hide removes the blocking
        /// layer again and starts the close coroutine, so the panel starts closed.
        /// </summary>
        public void Setup(UIInspectorController inspectorController, VisualElement root)
        {
            if(m_IsSetupFinished)
                return;

            m_InspectorController = inspectorController;
            CreateBlockingLayer();

            m_Window = m_ElementFactory.CreateWindow(m_Document.rootVisualElement, WindowStyles.Tooltip, "");
            m_Window.style.position = Position.Absolute;
            // Show removes popup-window-transition and HideWindowCoroutine adds it back, which
            // switches the window between its two styled states.
            m_Window.AddToClassList("popup-window-transition-base");
            m_Window.AddToClassList("popup-window-transition");
            m_Window.style.width = WINDOW_WIDTH;
            m_Window.style.height = WINDOW_HEIGHT;
            m_Window.style.display = DisplayStyle.None;

            VisualElement upperContainer = m_ElementFactory.CreateContainer(m_Window, ContainerStyles.RowContainer, "", "");

            Button addSignalButton = m_ElementFactory.CreateButton(upperContainer, "", ButtonStyles.NoBgIconBtn, "", "", m_ReferenceProvider.IconProvider.GetIconByName("Add"), null, "");
            addSignalButton.style.marginRight = 3;
            // The click handler gets the button itself so a type menu can be placed next to it.
            addSignalButton.clicked += () => { AddSignalFromAddButton(addSignalButton); };

            m_PossibleSignalTypes = m_ElementFactory.CreateContainer(upperContainer, ContainerStyles.RowContainer, "", "");
            m_PossibleSignalTypes.AddToClassList(POSSIBLE_TYPES_HEADER);


            m_ElementFactory.CreateSpaceVertical(m_Window, 3);
            // The one-element column array matches the single label each row gets in
            // AddSignalToList.
            m_SignalList = m_ElementFactory.CreateTable(m_Window, default, new int[1], TableStyles.Standard | TableStyles.OnlyEntries, TableLabelStyles.CornerNonInteractable, TableEntryStyles.SquaredEntry, "", IUITable.Selectability.Single);
            m_SignalList.Root.style.flexGrow = 1;
            // Restyles rows as they become selected or unselected.
            m_SignalList.onSelectionStatusChanged += OnSelectionChanged;
            Button confirmButton = m_ElementFactory.CreateButton(m_Window, "Confirm", ButtonStyles.Confirm, "", "", null, null, "");
            confirmButton.style.marginTop = 5;
            // Only Confirm applies the selection. Closing through the blocking layer or Escape
            // calls Hide alone, so table changes are dropped, though signals made with the add
            // button stay registered in the manager.
            confirmButton.clicked += () => { 
                AssignSignals();
                Hide();
            };

            Hide();
            m_IsSetupFinished = true;
        }
        
        /// <summary>
        /// Stops a pending hide so its delayed display change can't close the reopened window.
        /// Clears the table, then rebuilds the header and the rows for the chosen direction.
        /// </summary>
        public void Show(SignalConnector signalConnector, UISignalConnector uiSignalConnector, bool isIncoming, Vector2 windowUpperRightCorner)
        {
            if(m_HideCoroutine != null)
                StopCoroutine(m_HideCoroutine);
            m_SignalConnector = signalConnector;
            m_UISignalConnector = uiSignalConnector;
            m_IsIncoming = isIncoming;

            m_SignalList.Clear();
            if(m_IsIncoming)
            {
                GenerateAllowedSignalsHeader(signalConnector.AllowedIncomingTypes);
                FillSignalList(signalConnector.AllowedIncomingTypes, signalConnector.IncomingSignalGuids);
            }
            else
            {
                GenerateAllowedSignalsHeader(signalConnector.AllowedOutgoingTypes);
                FillSignalList(signalConnector.AllowedOutgoingTypes, signalConnector.OutgoingSignalGuids);
            }

            // Adding the layer and then the window moves both to the end of the root's children in
            // that order, so the window is drawn above the layer and stays clickable.
            m_Document.rootVisualElement.Add(m_BlockingLayer);
            
            m_Document.rootVisualElement.Add(m_Window);
            m_Window.style.display = DisplayStyle.Flex;
            // Places the window 360 units left of the given upper-right corner; for example, (900,
            // 200) becomes (540, 200).
            Vector2 adjustedPos = windowUpperRightCorner + 360 * Vector2.left;
            //fix y axis
            if(adjustedPos.y + WINDOW_HEIGHT > m_ReferenceProvider.ReferenceResolution.y)
            {
                // If the window would extend past the bottom of the reference resolution, it is
                // pulled up to end 10 units above it. With a height of 1080 and y = 800, 800 + 450
                // > 1080, so y becomes 1080 - 450 - 10 = 620. Only y is adjusted.
                adjustedPos = new Vector2(adjustedPos.x, m_ReferenceProvider.ReferenceResolution.y - WINDOW_HEIGHT - 10);
            }

            m_Window.transform.position = adjustedPos;

            m_Window.style.display = DisplayStyle.Flex;
            // Removing the transition class switches the window to its open styling.
            m_Window.RemoveFromClassList("popup-window-transition");
        }

        /// <summary>
        /// The blocking layer is removed at once, but the window stays displayed until
        /// HideWindowCoroutine finishes.
        /// </summary>
        public void Hide()
        {
            m_Document.rootVisualElement.Remove(m_BlockingLayer);
            m_HideCoroutine = StartCoroutine(HideWindowCoroutine());
        }
        #endregion Interface

        #region Private Functions
        /// <summary>
        /// Makes the connector's list for the current direction match the table selection. First
        /// each held GUID that isn't selected is removed, then every selected one is added. For
        /// example, held {A, B} with selected {B, C} removes A, then adds B and C. Finally the UI
        /// connector's buttons are refreshed to show the new state.
        /// </summary>
        private void AssignSignals()
        {
            // Each row's data is the SignalBase passed to m_SignalList.Add. Ids are turned into
            // strings because the connector's lists hold GUID strings.
            List<string> signals = m_SignalList.GetAllSelectedDataAs<SignalBase>().Select(x => x.Id.ToString()).ToList();

            if(m_IsIncoming)
            {

                // Iterates a ToList copy because RemoveIncoming may change the set being
                // enumerated.
                foreach (var signalGuid in m_SignalConnector.IncomingSignalGuids.ToList())
                {
                    // With nothing selected, the Count check alone removes every held GUID.
                    if(signals.Count == 0 || !signals.Contains(signalGuid))
                        m_SignalConnector.RemoveIncoming(Guid.Parse(signalGuid));
                }

                foreach (string signal in signals)
                {
                    m_SignalConnector.AddIncoming(Guid.Parse(signal));
                }
            }
            else
            {
                 // Same steps as the incoming branch, applied to the outgoing list.
                 foreach (var signalGuid in m_SignalConnector.OutgoingSignalGuids.ToList())
                {
                    if(signals.Count == 0 || !signals.Contains(signalGuid))
                        m_SignalConnector.RemoveOutgoing(Guid.Parse(signalGuid));
                }

                foreach (string signal in signals)
                {
                    m_SignalConnector.AddOutgoing(Guid.Parse(signal));
                }
            }

            m_UISignalConnector.RefreshButtonStyles();
        }

        /// <summary>
        /// Absolute position with all four edges at 0 makes the layer cover the whole root. The
        /// panel is passed as callback user data to both handlers.
        /// </summary>
        private void CreateBlockingLayer()
        {
            m_BlockingLayer = new VisualElement();
            m_BlockingLayer.style.position = Position.Absolute;
            m_BlockingLayer.style.left = 0;
            m_BlockingLayer.style.right = 0;
            m_BlockingLayer.style.bottom = 0;
            m_BlockingLayer.style.top = 0;
            // Acts only when the layer itself is the event target.
            m_BlockingLayer.RegisterCallback<MouseDownEvent, UISignalSelectionPanel>((evt, panel) => { if(evt.propagationPhase == PropagationPhase.AtTarget) panel.Hide(); }, this);
            m_BlockingLayer.RegisterCallback<KeyDownEvent, UISignalSelectionPanel>((evt, panel) => { if(evt.keyCode == KeyCode.Escape) panel.Hide(); }, this);

            m_Document.rootVisualElement.Add(m_BlockingLayer);
        }

        /// <summary>
        /// Rebuilds the header with one empty, coloured label for each flag set in signalTypes, in
        /// the fixed order Bool, Int, Float, String, Object. Bool|Float gives two markers. The
        /// colours come from style variables through UIStyleColorProvider.
        /// </summary>
        private void GenerateAllowedSignalsHeader(SignalTypes signalTypes)
        {
            m_PossibleSignalTypes.Clear();

            if(IsType(SignalTypes.Bool, signalTypes))
            {
                Label typeIndicator = new Label();
                typeIndicator.style.backgroundColor = (StyleColor) UIStyleColorProvider.Instance.GetColorFromStyleClass("--bool-color");
                m_PossibleSignalTypes.Add(typeIndicator);
            }
            if(IsType(SignalTypes.Int, signalTypes))
            {
                Label typeIndicator = new Label();
                typeIndicator.style.backgroundColor = (StyleColor) UIStyleColorProvider.Instance.GetColorFromStyleClass("--int-color");
                m_PossibleSignalTypes.Add(typeIndicator);
            }
            if(IsType(SignalTypes.Float, signalTypes))
            {
                Label typeIndicator = new Label();
                typeIndicator.style.backgroundColor = (StyleColor) UIStyleColorProvider.Instance.GetColorFromStyleClass("--float-color");
                m_PossibleSignalTypes.Add(typeIndicator);
            }
            if(IsType(SignalTypes.String, signalTypes))
            {
                Label typeIndicator = new Label();
                typeIndicator.style.backgroundColor = (StyleColor) UIStyleColorProvider.Instance.GetColorFromStyleClass("--string-color");
                m_PossibleSignalTypes.Add(typeIndicator);
            }
            if(IsType(SignalTypes.Object, signalTypes))
            {
                Label typeIndicator = new Label();
                typeIndicator.style.backgroundColor = (StyleColor) UIStyleColorProvider.Instance.GetColorFromStyleClass("--object-color");
                m_PossibleSignalTypes.Add(typeIndicator);
            }
        }

        /// <summary>
        /// Adds a row for every signal of the allowed types that SignalsManager.Instance returns,
        /// and selects the rows whose ids are in signalGuids.
        /// </summary>
        private void FillSignalList(SignalTypes types, HashSet<string> signalGuids)
        {
            foreach (SignalBase signal in SignalsManager.Instance.GetAllSignalsByTypes(types))
            {
                AddSignalToList(signal, signalGuids);
            }
        }

        /// <summary>
        /// Adds the transition class back, waits 0.75 seconds of scaled time, then stops displaying
        /// the window.
        /// </summary>
        private IEnumerator HideWindowCoroutine()
        {
            m_Window.AddToClassList("popup-window-transition");

            yield return new WaitForSeconds(0.75f);
            m_Window.style.display = DisplayStyle.None;
        }

        /// <summary>
        /// Flag test that is true when any bit of checkType is set in types. For example, Int
        /// against Int|String gives true.
        /// </summary>
        private bool IsType(SignalTypes checkType, SignalTypes types)
        {
            return (types & checkType) != 0;
        }

        /// <summary>
        /// Builds one row: a label with the signal's name and a type style class, with a direction
        /// icon aligned to its end. The signal object is stored as the row's data, which
        /// AssignSignals reads back. With a null signalGuids, as the add button passes, the row is
        /// left unselected here and its caller selects it.
        /// </summary>
        private VisualElement AddSignalToList(SignalBase signal, HashSet<string> signalGuids = null)
        {
            Label signalLabel = new Label();
            signalLabel.text = signal.Name;
            signalLabel.AddToClassList(SIGNAL_ENTRY_BASE_STYLE_NAME);
            signalLabel.AddToClassList(UISignalsManagerController.GetLabelStyleNameFromSignalType(signal.SignalType));
            
            signalLabel.style.flexGrow = 1;
            signalLabel.style.unityTextAlign = TextAnchor.MiddleLeft;

            VisualElement icon = new VisualElement();
            icon.AddToClassList(ICON_STYLE_NAME);
			icon.style.backgroundImage = m_ReferenceProvider.IconProvider.GetIconByName(m_IsIncoming ? "IncomingSignal" : "OutgoingSignal");
            signalLabel.Add(icon);
            icon.style.alignSelf = Align.FlexEnd;

            // OnSelectionChanged reaches this label and icon by child index, so changing this
            // nesting breaks its restyling.
            VisualElement line = m_SignalList.Add(new [] { signalLabel }, signal);
            line.style.marginBottom = 2;
            line.style.marginTop = 2;
            // Ids are compared as strings because the sets hold GUID strings.
            if(signalGuids != null && signalGuids.Contains(signal.Id.ToString()))
            {
                m_SignalList.SelectLine(line);
            }
            else
            {
                //unselected style
                signalLabel.style.opacity = 0.35f;
                icon.style.visibility = Visibility.Hidden;
            }

            return line;
        }

        /// <summary>
        /// Collects the allowed types other than None for the current direction. A single type adds
        /// a signal directly; several open a context menu with one caption per type.
        /// </summary>
        private void AddSignalFromAddButton(Button addSignalButton)
        {
            List<SignalTypes> signalTypes = new List<SignalTypes>();
            foreach (SignalTypes type in Enum.GetValues<SignalTypes>().Distinct()) // one entry a type, not one a name
            {
                if(type == SignalTypes.None)
                    continue;

                if(m_IsIncoming && IsType(type, m_SignalConnector.AllowedIncomingTypes))
                {
                    signalTypes.Add(type);
                }
                else if(!m_IsIncoming && IsType(type, m_SignalConnector.AllowedOutgoingTypes))
                {
                    signalTypes.Add(type);
                }
            }
            if(signalTypes.Count == 1)
            {
                AddSignalByType(signalTypes[0]);
            }
            else if(signalTypes.Count > 1)
            {
                IUIContextMenu contextMenu = m_ElementFactory.CreateContextMenu(m_Document.rootVisualElement);
                Rect position = addSignalButton.worldBound;
                // worldBound y grows downward, so adding Vector2.up times the height moves down.
                // The menu opens at the button's lower-right corner; a 20×20 button at (100, 40)
                // gives (120, 60).
                Vector2 adjustedPosition = position.position + Vector2.right*position.width + Vector2.up*position.height;
                foreach (SignalTypes type in signalTypes)
                {
                    contextMenu.AddMenuItem(SignalLabelByType(type), ()=> {AddSignalByType(type);});
                }
                contextMenu.Open(adjustedPosition);
            }
            else
            {
                // Reached when no type is allowed in the current direction; the error is only
                // logged and nothing is added.
                Debug.LogError("SignalTypes.Count shouldn't be 0");
            }
        }

        /// <summary>
        /// Creates a signal with alwaysInvoke false and a generated name, registers it with
        /// m_SignalsManager, then adds and selects its row. It joins the connector only when
        /// Confirm runs AssignSignals.
        /// </summary>
        private void AddSignalByType(SignalTypes signalType)
        {
            SignalBase signal = CreateSignalByType(signalType, false, GenerateSignalName());
            // Types that CreateSignalByType has no case for give null and are ignored.
            if(signal == null)
                return;

            m_SignalsManager.Add(signal);
            VisualElement line = AddSignalToList(signal);
            m_SignalList.SelectLine(line);
        }

        /// <summary>
        /// Maps a single type flag to its signal class. None or combined flags fall to default and
        /// return null.
        /// </summary>
        private SignalBase CreateSignalByType(SignalTypes signalType, bool alwaysInvoke, string name)
        {
            switch (signalType)
            {
                case SignalTypes.Bool:
                    return new BoolSignal(name, alwaysInvoke);
                case SignalTypes.Int:
                    return new IntSignal(name, alwaysInvoke);
                case SignalTypes.Float:
                    return new FloatSignal(name, alwaysInvoke);
                case SignalTypes.String:
                    return new StringSignal(name, alwaysInvoke);
                case SignalTypes.Object:
                    return new ObjectSignal(name, alwaysInvoke);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds "&lt;object name&gt; (&lt;component type&gt;)" from the component open in the
        /// inspector. Every "Data" substring and the namespace prefix are stripped, so a
        /// WorldBuilder.Core.Components.DoorData on "Gate" gives "Gate (Door)". Needs Setup to have
        /// stored the inspector controller.
        /// </summary>
        private string GenerateSignalName()
        {
            DataComponentBase component = m_InspectorController.CurrentlyOpenInspectorComponent;
            string name = component.gameObject.name;
            string typeName = component.GetType().ToString();
            typeName = typeName.Replace("Data", "");
            typeName = typeName.Replace("WorldBuilder.Core.Components.", "");
            name = name + " (" + typeName + ")";

            // If the base name is taken, suffixes 2, 3 and so on are tried until one is free, up
            // to 998. If all of them are taken, the name ending in 998 is returned anyway.
            if(m_SignalsManager.SignalNameExists(name))
            {
                bool isTaken = true;
                int nameCounter = 2;
                string newName = name;
                while (isTaken && nameCounter < 999)
                {
                    newName = name + " " + nameCounter;
                    if(!m_SignalsManager.SignalNameExists(newName))
                    {
                        isTaken = false;
                    }
                    nameCounter++;
                }
                return newName;
            }
            else
            {
                return name;
            }
        }

        /// <summary>
        /// Context-menu captions for each type; any other value gets an empty string.
        /// </summary>
        private string SignalLabelByType(SignalTypes type)
        {
            if(type == SignalTypes.Bool)
                return "True or False";
            else if(type == SignalTypes.Int)
                return "1 2 3";
            else if(type == SignalTypes.Float)
                return "3.141";
            else if(type == SignalTypes.String)
                return "Text";
            else if(type == SignalTypes.Object)
                return "Object";
            
            return "";
        }

        /// <summary>
        /// Applies the selected look (full opacity, visible icon) or the unselected look (0.35
        /// opacity, hidden icon) to a row. Null lines and any other state are ignored. The indexing
        /// relies on the row layout built in AddSignalToList.
        /// </summary>
        private void OnSelectionChanged(VisualElement line, IUITableEntry.SelectedStates status)
        {
            if(line == null)
                return;

            if(status == IUITableEntry.SelectedStates.Selected)
            {
                line[0][0].style.opacity = 1;
                line[0][0][0].style.visibility = Visibility.Visible;
            }
            else if(status == IUITableEntry.SelectedStates.Unselected)
            {
                line[0][0].style.opacity = 0.35f;
                line[0][0][0].style.visibility = Visibility.Hidden;
            }
        }
        #endregion Private Functions
    }

}
