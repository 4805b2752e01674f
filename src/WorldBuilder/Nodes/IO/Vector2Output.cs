/*
 * Output carrying a Vector2 that can be typed as text in StringOutput's editable field. ParseValue
 * parses each edit into the stored vector, and the field is tinted as a warning when parsing
 * fails. On focus loss the stored vector is written back to the field in a round-trippable
 * invariant format. Reads of Vector2Value go through a supplied getter or a fallback that prefers
 * a connected linked input.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.Nodes.IO
{
    public class Vector2Output : StringOutput
    {
        private Vector2 m_Vector2Value;
        private Func<Vector2> GetVector2Value;
        public Vector2 Vector2Value
        {
            get { return GetVector2Value.Invoke();}
            set 
            { 
                m_Vector2Value = value; 
                // Formats each component with "R" under the invariant culture, giving "(x, y)"
                // text that ParseValue accepts back; the field is null unless the output was built
                // editable.
                if (m_TextField != null) m_TextField.value = m_Vector2Value.ToString("R", CultureInfo.InvariantCulture);
            }
        }

        private Vector2 InternalGetVector2Value()
        {
            if (LinkedInputReference != NodeTree.INVALID_GUID)
            {
                InputBase input = m_NodeTree.FindInput(LinkedInputReference);
                if (input.HasValidConnection())
                {
                    return input.GetVector2();
                }
            }
            return m_Vector2Value;
        }

        public Vector2Output(NodeTree nodeTree, Guid ownerGuid, Guid outputGuid, Func<Vector2> getValue, bool canEdit = false)
            : base(nodeTree, ownerGuid, outputGuid, null, canEdit)
        {
            if (getValue != null)
            {
                GetVector2Value = getValue;
            }
            else
            {
                GetVector2Value = InternalGetVector2Value;
            }
            Type = NodeFactory.VarType.Vector2;
            m_SymbolColor = NodeTree.VarTypeColor(NodeFactory.VarType.Vector2);
        }

        public void SetGetValueFunc(Func<Vector2> getValue = null)
        {
            if (getValue != null)
            {
                GetVector2Value = getValue;
            }
            else
            {
                GetVector2Value = InternalGetVector2Value;
            }
        }

        private bool ParseValue(string valueString)
        {
            // Trim strips only leading and trailing parentheses, so "(1.5, 2)" becomes "1.5, 2".
            // That text is stored and then read back through the StringValue getter before
            // splitting.
            StringValue = valueString.Trim(new char[] { '(', ')' });
            string[] stringArray = StringValue.Split(',');
            // Anything other than exactly two parts, such as "1" or "1,2,3", fails and leaves the
            // stored vector unchanged.
            if (stringArray.Length != 2)
            {
                return false;
            }
            // Trim spaces.
            for (int i = 0; i < stringArray.Length; i++)
            {
                stringArray[i] = stringArray[i].Trim(' ');
            }

           
            CultureInfo oldCulture = CultureInfo.CurrentCulture;
            // float.TryParse without a culture uses the current one, so it is switched to
            // invariant here to accept a dot as the decimal point in any locale; each return path
            // restores the old culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            if(!float.TryParse(stringArray[0], out float value0))
            {
                CultureInfo.CurrentCulture = oldCulture;
                return false;
            }
            if(!float.TryParse(stringArray[1], out float value1))
            {
                CultureInfo.CurrentCulture = oldCulture;
                return false;
            }
            CultureInfo.CurrentCulture = oldCulture;
            // Reached only when both parts parse: "1.5" and "2" give (1.5, 2).
            m_Vector2Value = new Vector2(value0, value1);
            m_TextBackground.style.backgroundColor = m_TextDefaultColor;
            return true;
        }

        protected override void OnValueChanged(ChangeEvent<string> e)
        {
            if (ParseValue(e.newValue))
            {
                m_TextBackground.style.backgroundColor = m_TextDefaultColor;
            }
            else
            {
                m_TextBackground.style.backgroundColor = TextWarningColor;
            }
        }

        protected override void OnFocusOut(FocusOutEvent e)
        {
            // Rewrites the field from the last successfully parsed vector, replacing invalid text;
            // the resulting change event parses that text again and restores the default
            // background.
            Vector2Value = m_Vector2Value;
        }
    }
};
