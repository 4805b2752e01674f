/*
 * Output carrying a Vector4 that can be typed as text in StringOutput's editable field. Each edit
 * is parsed into the stored vector, and the field background shows whether parsing succeeded.
 * Leaving the field writes the stored vector back as invariant "(x, y, z, w)" text. Reads of
 * Vector4Value use a supplied getter or a fallback that prefers a connected linked input, and the
 * constructor seeds the stored vector from the chosen getter.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.Nodes.IO
{
    public class Vector4Output : StringOutput
    {
        private Vector4 m_Vector4Value;
        private Func<Vector4> GetVector4Value;
        public Vector4 Vector4Value
        {
            get { return GetVector4Value.Invoke();}
            set 
            { 
                m_Vector4Value = value; 
                // The "R" format under the invariant culture keeps full float precision, so the
                // text parses back to the same vector; nothing is written if the field was never
                // created.
                if (m_TextField != null) m_TextField.value = m_Vector4Value.ToString("R", CultureInfo.InvariantCulture);
            }
        }

        private Vector4 InternalGetVector4Value()
        {
            if (LinkedInputReference != NodeTree.INVALID_GUID)
            {
                InputBase input = m_NodeTree.FindInput(LinkedInputReference);
                if (input.HasValidConnection())
                {
                    return input.GetVector4();
                }
            }
            return m_Vector4Value;
        }

        public Vector4Output(NodeTree nodeTree, Guid ownerGuid, Guid outputGuid, Func<Vector4> getValue = null, bool canEdit = false)
            : base(nodeTree, ownerGuid, outputGuid, null, canEdit)
        {
            if (getValue != null)
            {
                GetVector4Value = getValue;
            }
            else
            {
                GetVector4Value = InternalGetVector4Value;
            }
            // Seeds the stored vector from the getter. The default getter returns the field's own
            // default here, because no linked input is set yet.
            m_Vector4Value = GetVector4Value.Invoke();
            Type = NodeFactory.VarType.Vector4;
            m_SymbolColor = NodeTree.VarTypeColor(NodeFactory.VarType.Vector4);
        }

        public void SetGetValueFunc(Func<Vector4> getValue = null)
        {
            if (getValue != null)
            {
                GetVector4Value = getValue;
            }
            else
            {
                GetVector4Value = InternalGetVector4Value;
            }
        }

        private bool ParseValue(string valueString)
        {
            // Strips only outer parentheses: "(0, 1, 0.5, 2)" becomes "0, 1, 0.5, 2", which is
            // stored and then read back through the StringValue getter.
            StringValue = valueString.Trim(new char[] { '(', ')' });
            string[] stringArray = StringValue.Split(',');
            // Requires exactly four parts; "1,2,3" fails and the stored vector is left as it was.
            if (stringArray.Length != 4)
            {
                return false;
            }
            // Trim spaces.
            for (int i = 0; i < stringArray.Length; i++)
            {
                stringArray[i] = stringArray[i].Trim(' ');
            }

            CultureInfo oldCulture = CultureInfo.CurrentCulture;
            // TryParse follows the current culture, so it is set to invariant for dot decimals and
            // restored on every return path.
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
            if(!float.TryParse(stringArray[2], out float value2))
            {
                CultureInfo.CurrentCulture = oldCulture;
                return false;
            }
            if(!float.TryParse(stringArray[3], out float value3))
            {
                CultureInfo.CurrentCulture = oldCulture;
                return false;
            }
            CultureInfo.CurrentCulture = oldCulture;
            // Reached only if all four parse, for example giving (0, 1, 0.5, 2).
            m_Vector4Value = new Vector4(value0, value1, value2, value3);
            return true;
        }

        protected override void OnValueChanged(ChangeEvent<string> e)
        {
            // Tints the inner input element: the saved default colour on success, the warning
            // colour on failure.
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
            // Writes the last valid vector back into the field, so text that failed to parse is
            // replaced when focus leaves.
            Vector4Value = m_Vector4Value;
        }
    }
};
