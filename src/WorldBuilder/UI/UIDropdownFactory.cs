/*
 * Creates dropdown controls for the UI. The first CreateDropdownField builds a Unity DropdownField
 * directly, fills in its label, choices and starting index, and attaches it under an optional
 * parent. It then turns DropdownStyles and LabelStyles flags into USS classes on the field and its
 * label. The asset, inspector asset and inspector object selection methods build wrapper fields
 * with fixed style choices and hand this factory to them. The overload taking an
 * IReferenceProvider first picks the element its scroll view is placed under, then builds a
 * UIDropdownField. IsStyle and IsLabelStyle are the bitwise tests all style checks share, and the
 * factory keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
    public class UIDropdownFactory
    {
        /// <summary>
        /// USS class names for the dropdown field itself; the node editor ones are only used when
        /// the NodeEditor style branch is taken.
        /// </summary>
        private const string STANDARD_DROPDOWN_FIELD_STYLE_NAME = "dropdown-field-standard";
        private const string FANCY_DROPDOWN_FIELD_STYLE_NAME = "dropdown-field-fancy";
        private const string INSPECTOR_DROPDOWN_FIELD_STYLE_NAME = "dropdown-field-inspector";
        private const string INSPECTOR_ENTRY_STYLE_NAME = "data-component-inspector-entry";
        private const string NODE_EDITOR_FIELD_STYLE_NAME = "node-editor-dropdown-field";
        private const string NODE_EDITOR_FIELD_MARGIN_STYLE_NAME = "node-editor-dropdown-field-margin";
        private const string NODE_EDITOR_FIELD_CENTERED_STYLE_NAME = "node-editor-dropdown-field-centered";
        private const string NODE_EDITOR_LABEL_TEXT_STYLE_NAME = "node-editor-text-label";

        /// <summary>
        /// USS class names placed on the dropdown's label element according to LabelStyles.
        /// </summary>
        private const string STANDARD_TEXT_STYLE_NAME = "text-standard";
        private const string WINDOW_TITLE_TEXT_STYLE_NAME = "text-title-window";
        private const string SECTION_TITLE_TEXT_STYLE_NAME = "text-title-section";
        private const string SMALL_LABEL_TEXT_STYLE_NAME = "text-label-small";
        private const string MEDIUM_SIZE_TEXT_STYLE_NAME = "text-medium-size";
        private const string NODE_EDITOR_TEXT_STYLE_NAME = "text-node-editor";

        /// <summary>
        /// A dropdown menu to select an option from a list.
        /// </summary>
        /// <param name="parent">The VisualElement that the dropdown menu will be added under</param>
        /// <param name="labelText">The label for the dropdown menu</param>
        /// <param name="entries">The list of entries for the dropdown menu</param>
        /// <param name="startIndex">The index of the entry that is selected when the dropdown menu is created</param>
        /// <param name="styles">Styles related to the appearance and functionality of the dropdown menu</param>
        /// <param name="labelStyles">Styles for the label of the dropdown menu</param>
        /// <param name="name">Object name for the dropdown menu (not displayed like label)</param>
        /// <param name="tooltip">Tooltip/Mouse hover event text for the dropdown menu</param>
        public DropdownField CreateDropdownField(VisualElement parent, string labelText, List<string> entries, int startIndex, DropdownStyles styles = DropdownStyles.Standard, LabelStyles labelStyles = LabelStyles.Standard, string name = "", string tooltip = "")
        {
            DropdownField dropdownField = new DropdownField();
            dropdownField.name = name;
            dropdownField.label = labelText;
            dropdownField.tooltip = tooltip;
            // choices is assigned before index because startIndex is a position within entries;
            // for example, startIndex 0 selects entries[0].
            dropdownField.choices = entries;
            dropdownField.index = startIndex;

            parent?.Add(dropdownField);

            // Only one field style branch runs, tried in the order Standard, Fancy, NodeEditor,
            // Inspector; if styles has bits of more than one, the earliest match wins and the
            // others are ignored.
            if (IsStyle(DropdownStyles.Standard, styles))
            {
                dropdownField.AddToClassList(STANDARD_DROPDOWN_FIELD_STYLE_NAME);
            }
            else if (IsStyle(DropdownStyles.Fancy, styles))
            {
                dropdownField.AddToClassList(FANCY_DROPDOWN_FIELD_STYLE_NAME);
            }
            else if (IsStyle(DropdownStyles.NodeEditor, styles))
            {
                // Node editor fields style their label here, including an inline bold italic font
                // style, and return early below, so labelStyles is never applied to them.
                dropdownField.AddToClassList(NODE_EDITOR_FIELD_STYLE_NAME);
                dropdownField.labelElement.AddToClassList(NODE_EDITOR_LABEL_TEXT_STYLE_NAME);
                dropdownField.labelElement.style.unityFontStyleAndWeight = FontStyle.BoldAndItalic;

                // The margin and centered modifiers are only read inside the NodeEditor branch;
                // combined with any other field style they add nothing.
                if (IsStyle(DropdownStyles.NodeEditorMargin, styles))
                {
                    dropdownField.AddToClassList(NODE_EDITOR_FIELD_MARGIN_STYLE_NAME);
                }

                if (IsStyle(DropdownStyles.NodeEditorCentered, styles))
                {
                    dropdownField.AddToClassList(NODE_EDITOR_FIELD_CENTERED_STYLE_NAME);
                }

                return dropdownField;
            }
            else if(IsStyle(DropdownStyles.Inspector, styles))
            {
                dropdownField.AddToClassList(INSPECTOR_DROPDOWN_FIELD_STYLE_NAME);
                dropdownField.AddToClassList(INSPECTOR_ENTRY_STYLE_NAME);
            }

            // Label styles follow the same first-match rule, in the order Standard, WindowTitle,
            // SectionTitle, Small, Medium, NodeEditor; a value matching none leaves the label with
            // no text class.
            if (IsLabelStyle(LabelStyles.Standard, labelStyles))
            {
                dropdownField.labelElement.AddToClassList(STANDARD_TEXT_STYLE_NAME);
            }
            else if (IsLabelStyle(LabelStyles.WindowTitle, labelStyles))
            {
                dropdownField.labelElement.AddToClassList(WINDOW_TITLE_TEXT_STYLE_NAME);
            }
            else if (IsLabelStyle(LabelStyles.SectionTitle, labelStyles))
            {
                dropdownField.labelElement.AddToClassList(SECTION_TITLE_TEXT_STYLE_NAME);
            }
            else if (IsLabelStyle(LabelStyles.Small, labelStyles))
            {
                dropdownField.labelElement.AddToClassList(SMALL_LABEL_TEXT_STYLE_NAME);
            }
            else if (IsLabelStyle(LabelStyles.Medium, labelStyles))
            {
                dropdownField.labelElement.AddToClassList(MEDIUM_SIZE_TEXT_STYLE_NAME);
            }
            else if (IsLabelStyle(LabelStyles.NodeEditor, labelStyles))
            {
                dropdownField.labelElement.AddToClassList(NODE_EDITOR_TEXT_STYLE_NAME);
            }

            return dropdownField;
        }

        /// <summary>
        /// Always uses the Fancy dropdown style; only the label style is up to the caller, and the
        /// remaining arguments go straight to the UIAssetSelectionDropdownField constructor along
        /// with this factory.
        /// </summary>
        public IUIAssetSelectionDropdownField CreateAssetSelectionDropdownField(
            VisualElement parent,
            AssetTypes assetType,
            string label,
            Guid selectedAssetId,
            Action<Asset> onSelectedCallback,
            bool createNoneEntry,
            string noneEntryLabel, 
            LabelStyles labelStyles)
        {
            return new UIAssetSelectionDropdownField(
                this,
                parent, 
                DropdownStyles.Fancy,
                labelStyles,
                assetType,
                label, 
                selectedAssetId, 
                onSelectedCallback,
                createNoneEntry,
                noneEntryLabel);
        }

        public IUIAssetSelectionDropdownField CreateInspectorAssetSelectionDropdownField(
            VisualElement parent,
            AssetTypes assetType,
            string label,
            Guid selectedAssetId,
            Action<Asset> onSelectedCallback,
            bool createNoneEntry,
            string noneEntryLabel)
        {
            // Fixed to the Inspector dropdown style with Small labels, like the object selection
            // variant further down.
            UIAssetSelectionDropdownField dropdownField = new UIAssetSelectionDropdownField(
                this,
                parent,
                DropdownStyles.Inspector,
                LabelStyles.Small,
                assetType,
                label,
                selectedAssetId,
                onSelectedCallback,
                createNoneEntry,
                noneEntryLabel);

            // Adds the inspector entry class to the wrapped DropdownField once the wrapper has
            // been constructed.
            dropdownField.DropdownField.AddToClassList(INSPECTOR_ENTRY_STYLE_NAME);

            return dropdownField;
        }

        public IUIDropdownField CreateDropdownField(IReferenceProvider referenceProvider, VisualElement parent,
            Action selectedCallback = null, DropdownStyles styles = DropdownStyles.Standard, bool isDropup = false,
            UIDocument document = null)
        {
            VisualElement scrollViewParent;

            // A supplied UIDocument takes precedence, and its root element becomes the scroll view
            // parent; otherwise the HUD root from referenceProvider is used, which requires
            // referenceProvider to be non-null.
            if (document == null)
            {
                scrollViewParent = referenceProvider.HUD_UIRoot;
            }
            else
            {
                scrollViewParent = document.rootVisualElement;
            }

            // A null scroll view parent only logs a warning; the UIDropdownField is still built
            // and returned with that null value.
            if (scrollViewParent is null)
            {
                Debug.LogWarning("Scroll view parent for Dropdown field is null");
            }

            return new UIDropdownField(referenceProvider, parent, scrollViewParent, selectedCallback, styles, isDropup);
        }

        public IUIObjectSelectionDropdownField CreateInspectorObjectSelectionDropdownField(
            VisualElement parent,
            string label,
            Guid selectedObjectId,
            Type filterDataType,
            Action<ObjectIdentifierData> onSelectedCallback,
            bool createNoneEntry,
            string noneEntryLabel,
            bool includeExposedChildren)
        {
            // Inspector style and Small labels are fixed here; filterDataType and
            // includeExposedChildren are passed through unchanged to the wrapper along with this
            // factory.
            return new UIObjectSelectionDropdownField(
                this,
                parent,
                DropdownStyles.Inspector,
                LabelStyles.Small,
                label,
                selectedObjectId,
                filterDataType,
                onSelectedCallback,
                createNoneEntry,
                noneEntryLabel,
                includeExposedChildren);
        }

        /// <summary>
        /// Both helpers report true when the two flag values share any set bit, which lets a
        /// combined flag value pass the check for each flag it contains.
        /// </summary>
        private bool IsStyle(DropdownStyles checkStyle, DropdownStyles styles)
        {
            return (styles & checkStyle) != DropdownStyles.None;
        }

        private bool IsLabelStyle(LabelStyles checkStyle, LabelStyles styles)
        {
            return (styles & checkStyle) != LabelStyles.None;
        }
    }
}
