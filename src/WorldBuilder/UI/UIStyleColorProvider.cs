using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Reads the colours that the theme's style sheets declare as custom properties (e.g. "--confirm-color").
    /// </summary>
    public class UIStyleColorProvider : MonoBehaviour
    {
        public static UIStyleColorProvider Instance { get; private set; }

        [SerializeField] private UIDocument m_Document;

        private void Awake()
        {
            // Whichever component wakes last becomes Instance, so the scene should hold only one.
            Instance = this;
        }

        public Color GetColorFromStyleClass(string cssVariable)
        {
            // If the root's resolved style lacks the property, TryGetValue leaves color at
            // default: all channels zero.
            m_Document.rootVisualElement.customStyle.TryGetValue(new CustomStyleProperty<Color>(cssVariable), out Color color);
            return color;
        }
    }
}
