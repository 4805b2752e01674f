using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// The assigned tags of an object with a text field that suggests and adds tags.
    /// </summary>
    public interface IUITagSection
    {
        VisualElement Root { get; }
        /// <summary>
        /// Exposed so callers can read or react to the tag text being typed.
        /// </summary>
        TextField TextField { get; }
    }
}
