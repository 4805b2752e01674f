/*
 * Output that carries a string and, when built with canEditValue, shows an editable text field in
 * place of its name label. Reads of StringValue go through a replaceable getter. That getter is
 * either a supplied function or a fallback that returns the linked input's string while that input
 * has a valid connection, and the locally stored text otherwise. Typed edits reach the stored text
 * through OnValueChanged, and OnFocusOut is an empty hook; both are virtual so that the vector
 * outputs can parse the text instead.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Worldbuilder.Nodes.Manipulators;

namespace WorldBuilder.Nodes.IO
{
    public class StringOutput : OutputBase
    {
        protected TextField m_TextField = null;

        private string m_StringValue;
        /// <summary>
        /// Set in the constructor and replaceable through SetGetValueFunc; it is never null,
        /// because a null argument selects InternalGetStringValue.
        /// </summary>
        private Func<string> GetStringValue;

        // different color when there is warning.
        protected StyleColor m_TextDefaultColor;
        protected StyleColor TextWarningColor { get {return new Color(0.98046875f, 0.6875f, 0.6875f);} }

        // It's easier if we can get background to set color.
        protected VisualElement m_TextBackground;

        // allows editing not linked.
        protected bool m_CanEditValue;

        private const string CLASS_OUTPUTCONNECTOR_TEXT = "outputconnector-text-field";
        /// <summary>
        /// Reads go through GetStringValue, while the setter only stores the text that the default
        /// getter falls back to.
        /// </summary>
        public string StringValue
        {
            get { return GetStringValue.Invoke();}
            set { m_StringValue = value; }
        }

        public virtual TextField TextField => m_TextField;
        /// <summary>
        /// Passes the fixed name "String" and the String type to the base; subclasses overwrite
        /// Type and the symbol colour afterwards.
        /// </summary>
        public StringOutput(NodeTree nodeTree, Guid ownerGuid, Guid outputGuid, Func<string> getValue, bool canEditValue = false)
            : base(nodeTree, ownerGuid, outputGuid, "String", NodeFactory.VarType.String)
        {
            if(getValue != null)
            {
                GetStringValue = getValue;
            }
            else
            {
                GetStringValue = InternalGetStringValue;
            }
            m_CanEditValue = canEditValue;
        }

        /// <summary>
        /// Passing null, or no argument, restores the default getter.
        /// </summary>
        public void SetGetValueFunc(Func<string> getValue = null)
        {
            if(getValue != null)
            {
                GetStringValue = getValue;
            }
            else
            {
                GetStringValue = InternalGetStringValue;
            }
        }

        private string InternalGetStringValue()
        {
            // A linked input's string wins only while it reports a valid connection; otherwise
            // m_StringValue is returned, which stays null until something sets it.
            if (LinkedInputReference != NodeTree.INVALID_GUID)
            {
                InputBase input = NodeTree.FindInput(LinkedInputReference);
                if (input.HasValidConnection())
                {
                    return input.GetString();
                }
            }
            return m_StringValue;
        }

        public override void InsertVisual(NodeTreeVisualizer nodeTreeVisualizer, VisualElement outputBox) 
        {
            OutputConnectorBox = new VisualElement();

            OutputConnectorBox.AddToClassList(CLASS_OUTPUTCONNECTOR);

            // In the editable form the TextField's own label element becomes m_LabelVe but is
            // hidden, so DisplayName writes go to it without being shown.
            if (m_CanEditValue)
            {
                m_TextField = new TextField();
                OutputConnectorBox.Add(m_TextField);
                m_LabelVe = m_TextField.labelElement;
                m_LabelVe.style.display = DisplayStyle.None;
                
                m_TextField.AddToClassList(CLASS_OUTPUTCONNECTOR_TEXT);
                m_TextField.label = "";
                // Shows the stored text rather than StringValue, so a linked or supplied value is
                // not displayed here.
                m_TextField.value = m_StringValue;
                m_TextField.RegisterCallback<ChangeEvent<string>>(OnValueChanged);
                m_TextField.RegisterCallback<FocusOutEvent>(OnFocusOut);

                // unity-text-input is the field's inner input element; its starting background
                // colour is saved so that the warning tint can be undone.
                m_TextBackground = m_TextField.Q<VisualElement>("unity-text-input");
                m_TextDefaultColor = m_TextBackground.style.backgroundColor;
            }
            else
            {
                m_LabelVe = new Label();
                m_LabelVe.text = m_DisplayName;
                m_LabelVe.AddToClassList(CLASS_OUTPUTCONNECTOR_LABEL);
                OutputConnectorBox.Add(m_LabelVe);
            }

            // Reuses the base symbol setup, which also hooks the mouse and connection-state
            // handlers to this box.
            CreateConnectorSymbol(nodeTreeVisualizer, m_SymbolClass);
        
            outputBox.Add(OutputConnectorBox);
        }
        
        /// <summary>
        /// Stores each edit as it is made; subclasses override this to parse instead.
        /// </summary>
        protected virtual void OnValueChanged(ChangeEvent<string> e)
        {
            StringValue = e.newValue;
        }

        protected virtual void OnFocusOut(FocusOutEvent e)
        {

        }
    }
};
