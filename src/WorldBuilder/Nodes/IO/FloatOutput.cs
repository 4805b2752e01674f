/*
 * Provides a float output built on StringOutput's text field. Typed text is parsed as a float
 * using invariant culture; the background is tinted as a warning while the text fails to parse,
 * and the last good value is kept. Reads go through a getter delegate: either a supplied one, or a
 * default that uses the linked input when it is connected and the stored float otherwise.
 */
using System;
using System.Globalization;
using WorldBuilder.Core.Components;
using WorldBuilder.Core.Inventory;
using WorldBuilder.Nodes;

namespace WorldBuilder.Nodes.IO
{
    public class FloatOutput : StringOutput
    {
        float m_FloatValue;
        Func<float> GetFloatValue = null;

        public float FloatValue { get => GetFloatValue.Invoke(); set => m_FloatValue = value; }

        /// <summary>
        /// Default getter: it returns the linked input's float when that input has a live
        /// connection, and otherwise the last parsed or assigned value.
        /// </summary>
        float InternalGetFloatValue()
        {
            if (LinkedInputReference != NodeTree.INVALID_GUID)
            {
                InputBase linkedInput = m_NodeTree.FindInput(LinkedInputReference);
                if (linkedInput.HasValidConnection())
                {
                    return linkedInput.GetFloat();
                }
            }
            return m_FloatValue;
        }

        /// <summary>
        /// The base gets null and the edit flag; Type and the symbol color are then switched from
        /// the string defaults to Float.
        /// </summary>
        public FloatOutput(NodeTree nodeTree, Guid ownerGuid, Guid outputGuid, Func<float> getValue = null, bool canEdit = false) : base(nodeTree, ownerGuid, outputGuid, null, canEdit)
        {
            if (getValue != null)
            {
                GetFloatValue = getValue;
            }
            else
            {
                GetFloatValue = InternalGetFloatValue;
            }

            Type = NodeFactory.VarType.Float;
            m_SymbolColor = NodeTree.VarTypeColor(NodeFactory.VarType.Float);
        }

        public void SetGetValueFunc(Func<float> getValue = null)
        {
            if (getValue != null)
            {
                GetFloatValue = getValue;
            }
            else
            {
                GetFloatValue = InternalGetFloatValue;
            }
        }

        protected override void OnValueChanged(UnityEngine.UIElements.ChangeEvent<string> e)
        {
            StringValue = e.newValue;
            // The current culture is swapped for the invariant one during parsing so that "2.5"
            // parses as 2.5 even where the user's culture uses a comma separator. It is restored
            // afterwards.
            CultureInfo currentCulture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            if (float.TryParse(StringValue, out float result))
            {
                m_FloatValue = result;
                m_TextBackground.style.backgroundColor = m_TextDefaultColor;
            }
            else
            {
                // On a failed parse, m_FloatValue keeps its previous value.
                m_TextBackground.style.backgroundColor = TextWarningColor;
            }
            CultureInfo.CurrentCulture = currentCulture;
        }

        protected override void OnFocusOut(UnityEngine.UIElements.FocusOutEvent e)
        {
            // Commits the last successfully parsed value through the setter, which only writes the
            // stored field.
            FloatValue = m_FloatValue;
        }
    }
}
