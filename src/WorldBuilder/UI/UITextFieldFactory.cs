/*
 * Builds UI Toolkit input fields (text, integer, float and Vector3) and attaches them to a parent.
 * For text fields it turns a TextFieldStyles flag set into USS class names and a bound validator.
 * The basic creators set name, label and tooltip, add the field to the parent when one is given,
 * then add classes chosen by IsStyle bit tests. The inspector creators first put a separate
 * inspector label into the same parent, so the label comes before the field. They then set the
 * start value, and only after that register a callback that passes the previous and new value to
 * the caller. The float variant wraps its field in a row container that can also hold a signal
 * connector.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Misc;
using WorldBuilder.Plugins;
using WorldBuilder.Signals;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Has no instance fields, only constant class names, so one instance can serve every caller.
    /// </summary>
    public class UITextFieldFactory
    {
        // ================================================================
        // STYLE CLASS CONSTANTS - Text Field Styles
        // ================================================================
        private const string STANDARD_TEXT_FIELD_STYLE_NAME = "text-field-standard";
        private const string FANCY_TEXT_FIELD_STYLE_NAME = "text-field-fancy";
        private const string INSPECTOR_TEXT_FIELD_STYLE_NAME = "text-field-inspector";
        private const string NO_BORDER_TEXT_FIELD_STYLE_NAME = "text-field-no-border";
        private const string NO_MARGIN_TEXT_FIELD_STYLE_NAME = "text-field-no-margin";

        /// <summary>
        /// Node editor classes; the margin class is only ever added together with the node editor
        /// class, see CreateTextField.
        /// </summary>
        private const string NODE_EDITOR_STYLE_NAME = "outputconnector-text-field";
        private const string NODE_EDITOR_MARGIN_STYLE_NAME = "node-editor-text-field-margin";
        private const string NODE_EDITOR_LABEL_TEXT_STYLE_NAME = "node-editor-text-label";

        private const string STANDARD_INT_FIELD_STYLE_NAME = "int-field-standard";
        private const string FANCY_INT_FIELD_STYLE_NAME = "int-field-fancy";
        private const string NO_MARGIN_INT_FIELD_STYLE_NAME = "int-field-no-margin";
        private const string NO_BORDER_INT_FIELD_STYLE_NAME = "int-field-no-border";
        private const string INSPECTOR_INT_FIELD_STYLE_NAME = "int-field-inspector";
        /// <summary>
        /// Unit label classes go on the label created for a non-empty unit in the inspector integer
        /// and float creators.
        /// </summary>
        private const string INSPECTOR_INT_FIELD_UNIT_LABEL_STYLE_NAME = "int-field-inspector-unit-label";

        private const string STANDARD_FLOAT_FIELD_STYLE_NAME = "float-field-standard";
        private const string FANCY_FLOAT_FIELD_STYLE_NAME = "float-field-fancy";
        private const string NO_MARGIN_FLOAT_FIELD_STYLE_NAME = "float-field-no-margin";
        private const string NO_BORDER_FLOAT_FIELD_STYLE_NAME = "float-field-no-border";
        private const string INSPECTOR_FLOAT_FIELD_STYLE_NAME = "float-field-inspector";
        private const string INSPECTOR_FLOAT_FIELD_UNIT_LABEL_STYLE_NAME = "float-field-inspector-unit-label";

        private const string STANDARD_LABEL_STYLE_NAME = "text-standard";
        /// <summary>
        /// Shared by the inspector creators: it goes on the text and integer field itself, but on
        /// the float field's row container.
        /// </summary>
        private const string INSPECTOR_ENTRY_STYLE_NAME = "data-component-inspector-entry";

        // ================================================================
        // TEXT FIELD FACTORY METHODS
        // ================================================================
        public TextField CreateTextField(VisualElement parent, string labelText, TextFieldStyles styles = TextFieldStyles.Basic, string name = "", string tooltip = "")
        {
            // Create the text field.
            TextField textField = new TextField();
            textField.name = name;
            textField.label = labelText;
            textField.tooltip = tooltip;
            // A null parent leaves the field unattached, and the caller must add it to the
            // hierarchy itself; the other creators behave the same way.
            parent?.Add(textField);

            // Add the specified styles to the text field.
            if (IsStyle(TextFieldStyles.Standard, styles))
            {
                // Only the first of Standard, Fancy, Inspector and NodeEditor found in this chain
                // applies: for Standard | Fancy only the standard classes are added. Standard is
                // also the only case here that styles the built-in label element.
                textField.AddToClassList(STANDARD_TEXT_FIELD_STYLE_NAME);
                textField.labelElement.AddToClassList(STANDARD_LABEL_STYLE_NAME);
            }
            else if (IsStyle(TextFieldStyles.Fancy, styles))
            {
                textField.AddToClassList(FANCY_TEXT_FIELD_STYLE_NAME);
            }
            else if (IsStyle(TextFieldStyles.Inspector, styles))
            {
                textField.AddToClassList(INSPECTOR_TEXT_FIELD_STYLE_NAME);
            }
            else if (IsStyle(TextFieldStyles.NodeEditor, styles))
            {
                textField.AddToClassList(NODE_EDITOR_STYLE_NAME);
                textField.labelElement.AddToClassList(NODE_EDITOR_LABEL_TEXT_STYLE_NAME);

                // NodeEditorMargin is only checked inside the NodeEditor branch, so on its own it
                // adds nothing.
                if (IsStyle(TextFieldStyles.NodeEditorMargin, styles))
                {
                    textField.AddToClassList(NODE_EDITOR_MARGIN_STYLE_NAME);
                }
            }

            // Bind validation to the text field.
            if (IsStyle(TextFieldStyles.NotNullOrEmpty, styles))
            {
                // Validation flags are exclusive in the same way: NotNullOrEmpty wins over
                // IsEmail, IsPassword and IsValidFolderName, so at most one validator is bound.
                UIHelper.BindValidationToTextField(textField, Validator.IsNotNullAndEmpty);
            }
            else if (IsStyle(TextFieldStyles.IsEmail, styles))
            {
                UIHelper.BindValidationToTextField(textField, Validator.IsValidEmail);
            }
            else if (IsStyle(TextFieldStyles.IsPassword, styles))
            {
                // Password input is masked as well as validated, but only when no earlier
                // validation flag in the chain was set.
                textField.isPasswordField = true;
                UIHelper.BindValidationToTextField(textField, Validator.IsPassword);
            }
            else if (IsStyle(TextFieldStyles.IsValidFolderName, styles))
            {
                UIHelper.BindValidationToTextField(textField, Validator.IsValidFolderName);
            }

            // Add the specified styles to the text field.
            if (IsStyle(TextFieldStyles.NoBorder, styles))
            {
                // NoBorder and NoMargin are tested apart from the chains above, so they combine
                // with any main style.
                textField.AddToClassList(NO_BORDER_TEXT_FIELD_STYLE_NAME);
            }

            if (IsStyle(TextFieldStyles.NoMargin, styles))
            {
                textField.AddToClassList(NO_MARGIN_TEXT_FIELD_STYLE_NAME);
            }

            return textField;
        }

        /// <summary>
        /// Integer version of CreateTextField; only Standard, Fancy, NoMargin and NoBorder have an
        /// effect, and other flags, including the validation ones, are ignored. Note that styles
        /// comes last here, unlike in CreateTextField.
        /// </summary>
        public IntegerField CreateIntegerField(VisualElement parent, string labelText, string name = "", string tooltip = "", TextFieldStyles styles = TextFieldStyles.Basic)
        {
            // Create the integer field.
            IntegerField integerField = new IntegerField();
            integerField.name = name;
            integerField.label = labelText;
            integerField.tooltip = tooltip;
            parent?.Add(integerField);

            // Add the specified styles to the integer field.
            if (IsStyle(TextFieldStyles.Standard, styles))
            {
                integerField.AddToClassList(STANDARD_INT_FIELD_STYLE_NAME);
            }
            else if (IsStyle(TextFieldStyles.Fancy, styles))
            {
                integerField.AddToClassList(FANCY_INT_FIELD_STYLE_NAME);
            }

            if (IsStyle(TextFieldStyles.NoMargin, styles))
            {
                integerField.AddToClassList(NO_MARGIN_INT_FIELD_STYLE_NAME);
            }

            if (IsStyle(TextFieldStyles.NoBorder, styles))
            {
                integerField.AddToClassList(NO_BORDER_INT_FIELD_STYLE_NAME);
            }

            // The standard label class is added whatever styles are given, whereas CreateTextField
            // adds it only for Standard.
            integerField.labelElement.AddToClassList(STANDARD_LABEL_STYLE_NAME);

            return integerField;
        }

        /// <summary>
        /// Same flow as CreateIntegerField, using the float class names.
        /// </summary>
        public FloatField CreateFloatField(VisualElement parent, string labelText, string name = "", string tooltip = "", TextFieldStyles styles = TextFieldStyles.Basic)
        {
            // Create the float field.
            FloatField floatField = new FloatField();
            floatField.name = name;
            floatField.label = labelText;
            floatField.tooltip = tooltip;
            parent?.Add(floatField);

            // Add the specified styles to the float field.
            if (IsStyle(TextFieldStyles.Standard, styles))
            {
                floatField.AddToClassList(STANDARD_FLOAT_FIELD_STYLE_NAME);
            }
            else if (IsStyle(TextFieldStyles.Fancy, styles))
            {
                floatField.AddToClassList(FANCY_FLOAT_FIELD_STYLE_NAME);
            }

            if (IsStyle(TextFieldStyles.NoMargin, styles))
            {
                floatField.AddToClassList(NO_MARGIN_FLOAT_FIELD_STYLE_NAME);
            }

            if (IsStyle(TextFieldStyles.NoBorder, styles))
            {
                floatField.AddToClassList(NO_BORDER_FLOAT_FIELD_STYLE_NAME);
            }

            floatField.labelElement.AddToClassList(STANDARD_LABEL_STYLE_NAME);

            return floatField;
        }

        /// <summary>
        /// Lays out an inspector row as two siblings in parent: first a label from labelFactory,
        /// then a text field with no label of its own that carries the inspector and entry classes.
        /// </summary>
        public TextField CreateInspectorTextField(VisualElement parent, UILabelFactory labelFactory, string labelText, string startValue, Action<string, string> valueChanged = null, string name = "", string tooltip = "")
        {
            // Create the label.
            Label textLabel = labelFactory.CreateLabel(parent, labelText, LabelStyles.InspectorLabel);

            // Create the text field.
            TextField textField = CreateTextField(parent, null, TextFieldStyles.Inspector);
            textField.AddToClassList(INSPECTOR_ENTRY_STYLE_NAME);
            // The value is set before the callback is registered, so the start value is never
            // reported to valueChanged.
            textField.value = startValue;

            // Set the change callback.
            if (valueChanged != null)
            {
                textField.RegisterValueChangedCallback(evt =>
                {
                    // The caller receives (previous, new); e.g. a change from "a" to "ab" invokes
                    // valueChanged("a", "ab").
                    valueChanged.Invoke(evt.previousValue, evt.newValue);
                });
            }

            return textField;
        }

        /// <summary>
        /// Works like the other inspector creators, but the float field sits in a row container,
        /// added to parent after the label, so that an optional signal connector can be placed next
        /// to it.
        /// </summary>
        public FloatField CreateInspectorFloatField(IReferenceProvider referenceProvider, UISignalConnectorFactory signalConnectorFactory, VisualElement parent, UILabelFactory labelFactory, string labelText, float startValue, Action<float, float> valueChanged = null, string unit = "", string name = "", string tooltip = "", SignalConnector signalConnector = null)
        {
            // Create the label.
            Label textLabel = labelFactory.CreateLabel(parent, labelText, LabelStyles.InspectorLabel);

            VisualElement horizontalContainer = new VisualElement()
            {
                style =
                {
                    flexDirection = FlexDirection.Row
                }
            };
            horizontalContainer.AddToClassList(INSPECTOR_ENTRY_STYLE_NAME);

            parent?.Add(horizontalContainer);

            FloatField floatField = new FloatField();
            floatField.value = startValue;
            floatField.tooltip = tooltip;
            // flexGrow 1 stretches the field across the width the row leaves free.
            floatField.style.flexGrow = 1;
            horizontalContainer?.Add(floatField);

            if (string.IsNullOrEmpty(unit) == false)
            {
                // The unit label goes into the float field's last child, so it is drawn inside the
                // field's own element tree, not as a row sibling. It is skipped when unit is null
                // or empty.
                Label unitLabel = labelFactory.CreateLabel(floatField.Children().Last(), unit);
                unitLabel.AddToClassList(INSPECTOR_FLOAT_FIELD_UNIT_LABEL_STYLE_NAME);
            }

            // Add style class.
            floatField.AddToClassList(INSPECTOR_FLOAT_FIELD_STYLE_NAME);

            // Set the float field value.
            floatField.value = startValue;

            // Set the change callback.
            if (valueChanged != null)
            {
                // Registered after both start value assignments, so only later edits reach
                // valueChanged, as (previous, new).
                floatField.RegisterValueChangedCallback(evt =>
                {
                    valueChanged.Invoke(evt.previousValue, evt.newValue);
                });
            }

            if (signalConnector != null)
            {
                // Created only when a connector is given; it goes into the row container after the
                // float field.
                signalConnectorFactory.CreateSignalConnector(referenceProvider, horizontalContainer, signalConnector);
            }

            return floatField;
        }

        /// <summary>
        /// Integer version of the inspector text field: a label sibling, then the field added
        /// straight to parent, with an optional unit label placed in its last child.
        /// </summary>
        public IntegerField CreateInspectorIntegerField(VisualElement parent, UILabelFactory labelFactory, string labelText, int startValue, Action<int, int> valueChanged = null, string unit = "", string name = "", string tooltip = "")
        {
            // Create the label.
            Label textLabel = labelFactory.CreateLabel(parent, labelText, LabelStyles.InspectorLabel);

            // Create the integer field.
            IntegerField integerField = new IntegerField();
            integerField.AddToClassList(INSPECTOR_ENTRY_STYLE_NAME);
            integerField.value = startValue;
            integerField.tooltip = tooltip;
            parent?.Add(integerField);

            if (string.IsNullOrEmpty(unit) == false)
            {
                Label unitLabel = labelFactory.CreateLabel(integerField.Children().Last(), unit);
                unitLabel.AddToClassList(INSPECTOR_INT_FIELD_UNIT_LABEL_STYLE_NAME);
            }

            // Add style class.
            integerField.AddToClassList(INSPECTOR_INT_FIELD_STYLE_NAME);

            // Set the integer field value.
            integerField.value = startValue;

            // Set the change callback.
            if (valueChanged != null)
            {
                // Registered after both start value assignments, so neither of them reaches
                // valueChanged.
                integerField.RegisterValueChangedCallback(evt =>
                {
                    valueChanged.Invoke(evt.previousValue, evt.newValue);
                });
            }

            return integerField;
        }

        /// <summary>
        /// Vector3 version; the field carries the inspector text field class rather than a class of
        /// its own.
        /// </summary>
        public Vector3Field CreateInspectorVector3Field(VisualElement parent, UILabelFactory labelFactory, string labelText, Vector3 startValue, Action<Vector3, Vector3> valueChanged = null, string unit = "", string name = "", string tooltip = "")
        {
            // Create the label.
            Label textLabel = labelFactory.CreateLabel(parent, labelText, LabelStyles.InspectorLabel);

            // Create the vector field.
            Vector3Field vector3Field = new Vector3Field();
            vector3Field.AddToClassList(INSPECTOR_ENTRY_STYLE_NAME);
            vector3Field.value = startValue;
            vector3Field.tooltip = tooltip;
            parent?.Add(vector3Field);

            if (string.IsNullOrEmpty(unit) == false)
            {
                // With a unit, each child of the field's first child gets its own unit label in
                // its last child; e.g. three children give three labels with the same text.
                foreach (VisualElement child in vector3Field.Children().First().Children())
                {
                    labelFactory.CreateLabel(child.Children().Last(), unit);
                }
            }

            // Add style class.
            vector3Field.AddToClassList(INSPECTOR_TEXT_FIELD_STYLE_NAME);

            // Set the vector field value.
            vector3Field.value = startValue;

            // Set the change callback.
            if (valueChanged != null)
            {
                vector3Field.RegisterValueChangedCallback(evt =>
                {
                    valueChanged.Invoke(evt.previousValue, evt.newValue);
                });
            }

            return vector3Field;
        }

        // ================================================================
        // PRIVATE HELPER METHODS
        // ================================================================
        private bool IsStyle(TextFieldStyles checkStyle, TextFieldStyles styles)
        {
            return (styles & checkStyle) != 0;
        }
    }
}
