/*
 * Provides an integer output built on StringOutput's text field. Typed text is parsed as an Int32;
 * unparsable text tints the background as a warning and keeps the previous value. Reads go through
 * a getter delegate: either a supplied one, or a default that prefers the linked input's integer
 * when that input is connected. Focus loss commits the last good value.
 */
using System;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes.IO
{
    public class IntOutput : StringOutput
    {
        int m_IntValue;
        Func<int> GetIntValue = null;

        /// <summary>
        /// Reading invokes the current getter; writing only sets the stored field.
        /// </summary>
        public int IntValue { get => GetIntValue.Invoke(); set => m_IntValue = value; }

        /// <summary>
        /// Default getter: it returns the linked input's GetInt result when that input has a live
        /// connection, and the stored integer otherwise.
        /// </summary>
        int InternalGetIntValue()
        {
            if (LinkedInputReference != NodeTree.INVALID_GUID)
            {
                InputBase linkedInput = this.NodeTree.FindInput(LinkedInputReference);
                if (linkedInput.HasValidConnection())
                {
                    return linkedInput.GetInt();
                }
            }
            return m_IntValue;
        }

        /// <summary>
        /// A null getValue selects the default getter. Type and the symbol color are then changed
        /// from the string defaults to Int.
        /// </summary>
        public IntOutput(NodeTree nodeTree, Guid ownerGuid, Guid outputGuid, Func<int> getValue, bool canEdit = false) : base(nodeTree, ownerGuid, outputGuid, null, canEdit)
        {
            if (getValue != null)
            {
                GetIntValue = getValue;
            }
            else
            {
                GetIntValue = InternalGetIntValue;
            }

            Type = NodeFactory.VarType.Int;
            m_SymbolColor = NodeTree.VarTypeColor(NodeFactory.VarType.Int);
        }

        public void SetGetValueFunc(Func<int> getValue = null)
        {
            if (getValue != null)
            {
                GetIntValue = getValue;
            }
            else
            {
                GetIntValue = InternalGetIntValue;
            }
        }

        protected override void OnValueChanged(UnityEngine.UIElements.ChangeEvent<string> e)
        {
            // Text such as "12a" or "3.5" fails Int32.TryParse, so m_IntValue stays at its last
            // good value while the warning color is shown.
            if (Int32.TryParse(e.newValue, out int value))
            {
                m_IntValue = value;
                m_TextBackground.style.backgroundColor = m_TextDefaultColor;
            }
            else
            {
                m_TextBackground.style.backgroundColor = TextWarningColor;
            }
        }

        protected override void OnFocusOut(UnityEngine.UIElements.FocusOutEvent e)
        {
            // Writes the last successfully parsed value back through the setter, which only stores
            // it in the field.
            IntValue = m_IntValue;
        }
    }
}
