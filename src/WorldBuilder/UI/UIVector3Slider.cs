/*
 * Holds the three sliders for the x, y and z components and the element that contains them; it
 * only stores the references passed to its constructor and adds no behavior.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public class UIVector3Slider : IUIVector3Slider
    {
        private Slider m_X;
        public Slider X { get { return m_X; } }
        private Slider m_Y;
        public Slider Y { get { return m_Y; } }
        private Slider m_Z;
        public Slider Z { get { return m_Z; } }
        private VisualElement m_Root;
        public VisualElement Root { get { return m_Root; } }

        public UIVector3Slider(Slider X, Slider Y, Slider Z, VisualElement root)
        {
            m_X = X;
            m_Y = Y;
            m_Z = Z;
            m_Root = root;
        }
    }
}
