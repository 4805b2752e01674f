/*
 * Provides a boolean output connector whose value comes from a getter delegate. The caller can
 * supply that delegate; otherwise a default one reads the linked input when that input has a live
 * connection, and falls back to the stored value when it does not. InsertVisual builds either an
 * editable False/True dropdown or a plain label, depending on the edit flag given to the
 * constructor. The dropdown writes the user's choice back into the stored value.
 * SetValueWithoutNotify uses the dropdown that InsertVisual creates when editing is enabled, so it
 * belongs after that call.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;
using WorldBuilder.Nodes;
using WorldBuilder.UI;

namespace WorldBuilder.Nodes.IO
{
    public class BoolOutput : OutputBase
    {
        public new const string CLASS_OUTPUTCONNECTOR_ENUM = "outputconnector_enum";

        DropdownField m_Enum;
        bool m_CanEditValue;
        bool m_BoolValue;

        /// <summary>
        /// Index 0 means false and index 1 means true; both the dropdown and SetValueWithoutNotify
        /// rely on this order.
        /// </summary>
        List<string> m_Labels = new List<string>() { "False", "True" };

        /// <summary>
        /// Reading runs the current getter delegate, but writing only sets the stored field. With a
        /// custom getter installed, a written value is not what a later read returns.
        /// </summary>
        public bool BoolValue { get => GetBoolValue.Invoke(); set => m_BoolValue = value; }

        Func<bool> GetBoolValue;

        /// <summary>
        /// Default getter: it prefers the value of the linked input, but only if that input still
        /// reaches an existing output, and otherwise returns the stored value.
        /// </summary>
        private bool InternalGetBoolValue()
        {
            if (LinkedInputReference != NodeTree.INVALID_GUID)
            {
                InputBase linkedInput = m_NodeTree.FindInput(LinkedInputReference);
                if (linkedInput.HasValidConnection())
                {
                    return linkedInput.GetBool();
                }
            }
            return m_BoolValue;
        }

        public BoolOutput
            (
            NodeTree nodeTree,
            Guid ownerGuid,
            Guid outputGuid,
            Func<bool> getValue,
            bool candEditValue = false,
            string displayName = "Boolean") : base(nodeTree, ownerGuid, outputGuid, "Boolean", NodeFactory.VarType.Bool, NodeTree.CLASS_CONNECTOR_SYMBOL_GENERAL)
        {
           
            // A null getValue selects the default getter, so GetBoolValue is never left unset
            // after construction.
            if (getValue != null)
            {
                GetBoolValue = getValue;
            }
            else
            {
                GetBoolValue = InternalGetBoolValue;
            }

            m_CanEditValue = candEditValue;

            m_DisplayName = displayName;
        }

        /// <summary>
        /// Passing null, or no argument, restores the default linked-input/stored-value getter.
        /// </summary>
        public void SetGetValueFunc(Func<bool> getValue = null)
        {
            if (getValue != null)
            {
                GetBoolValue = getValue;
            }
            else
            {
                GetBoolValue = InternalGetBoolValue;
            }
        }

        public override void InsertVisual(NodeTreeVisualizer nodeTreeVisualizer, VisualElement outputBox)
        {
            OutputConnectorBox = new VisualElement();
            outputBox.Add(OutputConnectorBox);
            OutputConnectorBox.AddToClassList(CLASS_OUTPUTCONNECTOR);

            if (m_CanEditValue)
            {
                // The dropdown starts at index 0 ("False"). The next line then moves it to match
                // the stored value.
                m_Enum = NodeTree.ReferenceProvider.ElementFactory.CreateDropdownField(OutputConnectorBox, "", m_Labels, 0, DropdownStyles.InputConnector);
                SetValueWithoutNotify(m_BoolValue);
                m_Enum.RegisterValueChangedCallback(evt =>
                {
                    // Only the "True" entry, index 1, yields true; any other value yields false.
                    m_BoolValue = (m_Labels.IndexOf(m_Enum.value) == 1);
                });
            }
            else
            {
                m_LabelVe = new Label();
                m_LabelVe.text = m_DisplayName;
                m_LabelVe.AddToClassList(CLASS_OUTPUTCONNECTOR_LABEL);
                OutputConnectorBox.Add(m_LabelVe);
            }

            CreateConnectorSymbol(nodeTreeVisualizer, m_SymbolClass);
        }

        public void SetValueWithoutNotify(bool value)
        {
            m_BoolValue = value;
            // Updates the dropdown text without raising its change callback, so the callback does
            // not write the value back a second time.
            m_Enum.SetValueWithoutNotify(m_Labels[value ? 1 : 0]);
        }
    }
}
