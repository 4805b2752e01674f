/*
 * Shows a strip of buttons for the world editor's current selection, plus a popup window that
 * inspects one data component. Setup subscribes to the editor's selection event. ChangeVisibility
 * then rebuilds the strip: one button per component that has a registered view, or a single count
 * button when several objects are selected. Clicking a component button calls Show, which places
 * the popup beside that button and lets the matching view fill its scroll view. Clicking the
 * blocking layer or pressing Escape calls Hide, which empties the popup and tells the component it
 * was closed.
 */
namespace WorldBuilder.UI
{
    using System;
    using System.Collections.Generic;
    using WorldBuilder.Core.Components;
    using WorldBuilder.Core.Components.Inspectors;
    using WorldBuilder.Plugins;
    using UnityEngine;
    using UnityEngine.UIElements;
    using WorldBuilder.Editor;

    public class UIInspectorController : MonoBehaviour, IUIInspectorController
    {
        [SerializeField]
        private WorldEditor m_WorldEditor;
        [SerializeField]
        private UIDocument m_Document;
        [SerializeField]
        private UIElementFactory m_ElementFactory;
        [SerializeField]
        private ReferenceProvider m_ReferenceProvider;
        [SerializeField]
        private Texture2D m_SelectedObjectsIcon;

        private const string INSPECTOR_NAME = "Inspector";
        private const string INSPECTOR_BUTTON_STYLE_NAME = "inspector-button";
        private const string INSPECTOR_BUTTON_ICON_STYLE_NAME = "inspector-button-icon";
        private const string INSPECTOR_BUTTON_LABEL_STYLE_NAME = "inspector-button-label";
        private const string SLOT_EDIT_STYLE_NAME = "placing-toolbar-source-edit";

        private bool m_IsSetupFinished;
        private VisualElement m_Inspector;
        private VisualElement m_BlockingLayer;
        private VisualElement m_Window;
        private VisualElement m_ComponentElement;
        private ScrollView m_Scrollview;
        /// <summary>
        /// Keyed by the exact runtime type of the component, so a subclass of a registered type
        /// finds no view and gets no button.
        /// </summary>
        private Dictionary<Type, DataComponentInspectorViewBase> m_InspectorViews = new Dictionary<Type, DataComponentInspectorViewBase>();
        /// <summary>
        /// Set when a component button is clicked and cleared by Hide; it is the component that
        /// receives OnInspectorOpened and OnInspectorClosed.
        /// </summary>
        private DataComponentBase m_CurrentlyOpenInspectorComponent;

        public DataComponentBase CurrentlyOpenInspectorComponent => m_CurrentlyOpenInspectorComponent;

        public void Setup()
        {
            // Setup runs once; later calls return here.
            if (m_IsSetupFinished)
            {
                return;
            }

            m_WorldEditor.OnSelectionChanged += ChangeVisibility;

            m_Inspector = m_Document.rootVisualElement.Q(INSPECTOR_NAME);
            m_Inspector.style.display = DisplayStyle.None;
            // CreateBlockingLayer must come first: CreateWindow ends by calling Hide, which
            // removes m_BlockingLayer from the root and needs it to exist.
            CreateBlockingLayer();
            CreateWindow();
            m_IsSetupFinished = true;
        }

        /// <summary>
        /// A null view is ignored; Dictionary.Add throws if a view for the same component type is
        /// already registered.
        /// </summary>
        public void RegisterInspectorView(DataComponentInspectorViewBase inspectorView)
        {
            if (inspectorView == null)
            {
                return;
            }
            m_InspectorViews.Add(inspectorView.TypeOfDataComponent, inspectorView);
        }

        /// <summary>
        /// Reverses Show. It removes the blocking layer, puts back the transition class that holds
        /// the window in its hidden state, empties the scroll view, unmarks the slot button and
        /// notifies the open component. It also runs once during setup from CreateWindow, when
        /// nothing is open.
        /// </summary>
        internal void Hide()
        {
            m_Document.rootVisualElement.Remove(m_BlockingLayer);
            m_Window.AddToClassList("popup-window-transition");
            m_Scrollview.Clear();
            m_ComponentElement?.RemoveFromClassList(SLOT_EDIT_STYLE_NAME);
            m_ComponentElement = null;
            m_CurrentlyOpenInspectorComponent?.OnInspectorClosed();
            m_CurrentlyOpenInspectorComponent = null;
        }

        public Texture2D GetDataComponentIcon(DataComponentBase component)
        {
            // Returns null when no view is registered for the component's exact type.
            if (!m_InspectorViews.TryGetValue(component.GetType(), out var view))
            {
                return null;
            }

            return view.Icon;
        }

        private void ChangeVisibility(bool isVisible)
        {
            // Returns until Setup has looked up the strip element.
            if (m_Inspector == null)
                return;

            m_Inspector.style.display = isVisible ? DisplayStyle.Flex : DisplayStyle.None;

            // With nothing selected the strip is not rebuilt, so its earlier buttons stay in
            // place.
            if (m_WorldEditor.SelectedGameObjects.Count == 0)
                return;

            if (m_WorldEditor.SelectedGameObjects.Count == 1)
            {
                DisplayInspectorForOneSelectedObject(m_WorldEditor.SelectedGameObjects[0]);
            }
            else
            {
                DisplayInspectorForMultipleSelectedObjects(m_WorldEditor.SelectedGameObjects);
            }
        }

        private void DisplayInspectorForOneSelectedObject(WorldEditor.SelectedObject selectedObject)
        {
            if (selectedObject == null)
                return;

            m_Inspector.Clear();

            // Components without a registered view are skipped by CreateEntryForSingleSelection,
            // so the strip can end up empty.
            var components = selectedObject.gameObject.GetComponents<DataComponentBase>();

            foreach (var component in components)
            {
                CreateEntryForSingleSelection(component);
            }
        }

        private void DisplayInspectorForMultipleSelectedObjects(List<WorldEditor.SelectedObject> selectedObjects)
        {
            m_Inspector.Clear();

            // Multi-selection shows only an icon and the count, for example "3" for three objects;
            // this button has no click handler, so it opens no popup.
            CreateEntryForMultiSelection(m_SelectedObjectsIcon, selectedObjects.Count);
        }

        private void CreateBlockingLayer()
        {
            m_BlockingLayer = new VisualElement();

            // Stretched over the whole root so any click outside the popup lands on it.
            m_BlockingLayer.style.position = Position.Absolute;

            m_BlockingLayer.style.left = 0;
            m_BlockingLayer.style.right = 0;
            m_BlockingLayer.style.top = 0;
            m_BlockingLayer.style.bottom = 0;

            m_BlockingLayer.RegisterCallback<MouseDownEvent>(evt =>
            {
                // Only clicks on the layer itself close the popup; events bubbling up from other
                // elements are ignored.
                if (evt.propagationPhase == PropagationPhase.AtTarget)
                    Hide();
            }, TrickleDown.NoTrickleDown);

            m_BlockingLayer.RegisterCallback<KeyDownEvent>(evt =>
            {
                if (evt.keyCode == KeyCode.Escape)
                {
                    Hide();
                }
            }, TrickleDown.NoTrickleDown);

            m_Document.rootVisualElement.Add(m_BlockingLayer);
        }

        private void CreateWindow()
        {
            // Width is fixed at 300 below; Show reads it back to place the window left of the
            // slot.
            m_Window = m_ElementFactory.CreateWindow(m_Document.rootVisualElement, WindowStyles.WindowContainer_placingToolbar, "InspectorWindow", true);
            m_Window.style.position = Position.Absolute;

            m_Window.AddToClassList("popup-window-transition-base");
            m_Window.AddToClassList("popup-window-transition");

            m_Window.style.width = 300;
            m_Window.style.display = DisplayStyle.None;

            // The scroll view must exist before the Hide call at the end, which clears it.
            m_Scrollview = m_ElementFactory.CreateScrollView(m_Window);
            m_Scrollview.horizontalScrollerVisibility = ScrollerVisibility.Hidden;

            Hide();
        }

        private void Show(Rect slotRect, VisualElement slotElement, DataComponentBase dataComponent)
        {
            // Without a view for this exact type nothing opens and no state changes.
            if (!m_InspectorViews.TryGetValue(dataComponent.GetType(), out var view))
            {
                return;
            }

            m_ComponentElement = slotElement;
            m_ComponentElement.AddToClassList(SLOT_EDIT_STYLE_NAME);

            // Re-adding moves the layer and window to the end of the root's children, so they are
            // drawn above the rest of the UI and the layer catches outside clicks.
            m_Document.rootVisualElement.Add(m_BlockingLayer);
            m_Document.rootVisualElement.Add(m_Window);
            m_Window.style.display = DisplayStyle.Flex;

            // Puts the window's left edge 310 units left of the slot (300 width plus a 10 gap), at
            // the same y: a slot at x=800 gives x=490.
            Vector2 position = slotRect.position - new Vector2(m_Window.style.width.value.value + 10, 0);

            // Keeps the window's bottom 10 units above the reference resolution height. With a
            // height of 1080, a window height of 200 and y=900, 1100 ≥ 1070, so y becomes 870.
            if (position.y + m_Window.style.height.value.value >= m_Document.panelSettings.referenceResolution.y - 10)
            {
                position.y = m_Document.panelSettings.referenceResolution.y - 10 - m_Window.style.height.value.value;
            }

            m_Window.transform.position = position;
            // Limits the window to the space below its top, less 5: with y=870 and a height of
            // 1080 the max height is 205.
            float maxHeight = m_Document.panelSettings.referenceResolution.y - m_Window.transform.position.y - 5;
            m_Window.style.maxHeight = maxHeight;

            // Removing this class lets the window transition from its hidden state to visible.
            m_Window.RemoveFromClassList("popup-window-transition");
            view.CreateInspectorEntries(m_Scrollview, m_ReferenceProvider, m_ElementFactory, dataComponent);
        }

        private Button CreateEntryForMultiSelection(Texture2D icon, int count)
        {
            var button = new Button();
            button.AddToClassList(INSPECTOR_BUTTON_STYLE_NAME);
            var iconElement = new VisualElement();
            iconElement.AddToClassList(INSPECTOR_BUTTON_ICON_STYLE_NAME);
            button.Add(iconElement);
            m_Inspector.Add(button);
            iconElement.style.backgroundImage = icon;

            var counter = new Label();
            counter.AddToClassList(INSPECTOR_BUTTON_LABEL_STYLE_NAME);
            counter.text = count.ToString();
            button.Add(counter);

            return button;
        }

        private Button CreateEntryForSingleSelection(DataComponentBase component)
        {
            if (!m_InspectorViews.TryGetValue(component.GetType(), out var view))
            {
                return null;
            }

            var button = new Button();
            button.AddToClassList(INSPECTOR_BUTTON_STYLE_NAME);
            var icon = new VisualElement();
            icon.AddToClassList(INSPECTOR_BUTTON_ICON_STYLE_NAME);
            button.Add(icon);
            m_Inspector.Add(button);
            icon.style.backgroundImage = view.Icon;
            button.clicked += () =>
            {
                // worldBound is the button's rectangle in panel coordinates, which Show uses to
                // place the popup beside it.
                Show(button.worldBound, button, component);
                m_CurrentlyOpenInspectorComponent = component;
                m_CurrentlyOpenInspectorComponent?.OnInspectorOpened();
            };

            return button;
        }
    }
}
