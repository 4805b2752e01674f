/*
 * A window that a plugin fills, shown or hidden through its parent membership and a transition
 * class. Open attaches it to the parent if needed and removes the class; Close adds a class and
 * detaches the window. Header and Footer are always added to the given styles, and Content and
 * Footer are found by name in the created window.
 */
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
    /// <summary>
    /// A window with header, content and footer that a plugin fills; it slides in with its transition class
    /// when opened and out when closed.
    /// </summary>
    public class UIWindow
    {
        public IReferenceProvider ReferenceProvider { get; }
        public VisualElement Window { get; }
        public VisualElement Content { get; }
        public VisualElement Footer { get; }
        public bool IsOpen { get; private set; }

        private readonly VisualElement m_Parent;
        private readonly string m_TransitionClass;

        public UIWindow(IReferenceProvider referenceProvider, VisualElement parent, string transitionClass, WindowStyles styles, string name)
        {
            ReferenceProvider = referenceProvider;
            m_Parent = parent;
            m_TransitionClass = transitionClass;

            // Created without a parent; only Open attaches it.
            Window = referenceProvider.ElementFactory.CreateWindow(null, styles | WindowStyles.Header | WindowStyles.Footer, name);
            Content = Window.Q<VisualElement>(UIWindowElementNames.CONTENT);
            Footer = Window.Q<VisualElement>(UIWindowElementNames.FOOTER);
            // The window starts with the transition class, so the first Open removes it.
            Window.AddToClassList(transitionClass);

            if ((styles & WindowStyles.CloseOnEscape) != 0)
            {
                Window.RegisterCallback<KeyDownEvent>(evt =>
                {
                    if (evt.keyCode == KeyCode.Escape)
                    {
                        // Key events reach the window only when focus is inside it, and Escape
                        // closes with the constructor's transition class.
                        Close(m_TransitionClass);
                    }
                });
            }
            if ((styles & WindowStyles.OpenOnStart) != 0)
            {
                Open();
            }
        }

        public void Open()
        {
            // The window is added only when it is not already under the parent.
            if (Window.parent != m_Parent)
            {
                m_Parent.Add(Window);
            }
            Window.RemoveFromClassList(m_TransitionClass);
            IsOpen = true;
        }

        public void Close(string transitionClass)
        {
            Window.AddToClassList(transitionClass);
            // The window is detached right after the class is added, within the same call.
            Window.RemoveFromHierarchy();
            IsOpen = false;
        }
    }
}
