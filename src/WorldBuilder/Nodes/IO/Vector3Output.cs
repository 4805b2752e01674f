/*
 * Output carrying a Vector3 that can be typed as text in StringOutput's editable field. Each edit
 * is parsed into the stored vector, and the field background marks failure with the warning
 * colour. On focus loss the stored vector is written back as invariant "(x, y, z)" text. Reads of
 * Vector3Value use a supplied getter or a fallback that prefers a connected linked input. The
 * constructor seeds the stored vector from whichever getter is chosen.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.Nodes.IO
{
    public class Vector3Output : StringOutput
    {
        private Vector3 m_Vector3Value;
        private Func<Vector3> GetVector3Value;
        public Vector3 Vector3Value
        {
            get { return GetVector3Value.Invoke();}
            set 
            { 
                m_Vector3Value = value; 
                // The "R" format under the invariant culture yields text that ParseValue reads
                // back exactly; the write is skipped when no editable field was built.
                if (m_TextField != null) m_TextField.value = m_Vector3Value.ToString("R", CultureInfo.InvariantCulture);
            }
        }

        private Vector3 InternalGetVector3Value()
        {
            if (LinkedInputReference != NodeTree.INVALID_GUID)
            {
                InputBase input = m_NodeTree.FindInput(LinkedInputReference);
                if (input.HasValidConnection())
                {
                    return input.GetVector3();
                }
            }
            return m_Vector3Value;
        }

        public Vector3Output(NodeTree nodeTree, Guid ownerGuid, Guid outputGuid, Func<Vector3> getValue = null, bool canEdit = false)
            : base(nodeTree, ownerGuid, outputGuid, null, canEdit)
        {
            if (getValue != null)
            {
                GetVector3Value = getValue;
            }
            else
            {
                GetVector3Value = InternalGetVector3Value;
            }
            // Seeds the stored vector from the getter. With the default getter the linked input is
            // still INVALID_GUID here, so the field's own default is returned.
            m_Vector3Value = GetVector3Value.Invoke();
            Type = NodeFactory.VarType.Vector3;
            m_SymbolColor = NodeTree.VarTypeColor(NodeFactory.VarType.Vector3);
        }

        public void SetGetValueFunc(Func<Vector3> getValue = null)
        {
            if (getValue != null)
            {
                GetVector3Value = getValue;
            }
            else
            {
                GetVector3Value = InternalGetVector3Value;
            }
        }

        private bool ParseValue(string valueString)
        {
            // Only outer parentheses are removed: "(1, 2.5, -3)" becomes "1, 2.5, -3", which
            // splits into three parts.
            StringValue = valueString.Trim(new char[] { '(', ')' });
            string[] stringArray = StringValue.Split(',');
            // Exactly three comma-separated parts are required; on failure the stored vector keeps
            // its previous value.
            if (stringArray.Length != 3)
            {
                return false;
            }
            // Trim spaces.
            for (int i = 0; i < stringArray.Length; i++)
            {
                stringArray[i] = stringArray[i].Trim(' ');
            }

            CultureInfo oldCulture = CultureInfo.CurrentCulture;
            // Switches to the invariant culture so that a dot is always the decimal separator,
            // restoring the caller's culture before every return.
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
            CultureInfo.CurrentCulture = oldCulture;
            // All three parts parsed, for example to (1, 2.5, -3); only now is the stored vector
            // replaced.
            m_Vector3Value = new Vector3(value0, value1, value2);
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
            // Replaces whatever text is in the field with the last valid vector, so unparsed input
            // is discarded when focus leaves.
            Vector3Value = m_Vector3Value;
        }
    }
};
