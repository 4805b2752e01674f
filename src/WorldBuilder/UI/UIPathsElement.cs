/*
 * Holder tying together a root element, a text field and a list of path strings. The setters only
 * store references, so callers fill it in any order and share the list with it.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    public class UIPathsElement : IUIPathsElement
    {
        VisualElement m_Root = default;
        TextField m_TextField = default;
        List<string> m_Paths = default;

        public VisualElement Root => m_Root;
        public TextField TextField => m_TextField;
        public List<string> Paths => m_Paths;

        public void SetPaths(List<string> paths)
        {
            m_Paths = paths;
        }

        public void SetRoot(VisualElement root)
        {
            m_Root = root;
        }

        public void SetTextField(TextField textField)
        {
            m_TextField = textField;
        }
    }
}
