/*
 * Builds the inspector panel for a ButtonData component. Each control is created through the
 * element factory, wired to a change method on the instance, and given its starting value without
 * firing its callback. Controls are sorted into a UI-mode list and a mesh-mode list, which the
 * button-mode selection shows or hides. A third list holds the fixed-model size and position
 * controls, which are shown only while a pushed model is set. Asset dropdowns all route through
 * SetAsset: a loaded asset is applied at once, while an unloaded one gets a one-shot loaded
 * handler and is then loaded. Model assets are applied through SetModelTop and SetModelBottom,
 * which use the stored instance, reference provider and dropdown fields, so CreateInspectorEntries
 * must have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UIElements;
using WorldBuilder.Core.Components;
using WorldBuilder.UI;
using WorldBuilder.Signals;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;
using UnityEngine;
using WorldBuilder.AssetManagment;
using TMPro;

namespace WorldBuilder.Core.Components.Inspectors
{
    /// <summary>
    /// Inspector view bound to one ButtonData. All state lives in the fields below and is filled
    /// when CreateInspectorEntries runs.
    /// </summary>
    public class ButtonDataInspectorView : GenericDataComponentInspectorViewBase<ButtonData>
    {
        /// <summary>
        /// Kept for the asset-loaded handlers and the model setters, which receive only an asset or
        /// a Guid and have no instance argument.
        /// </summary>
        private ButtonData m_Instance = null;
        /// <summary>
        /// Used by SetModelTop and SetModelBottom to look up an asset's name and to show an error
        /// popup.
        /// </summary>
        private IReferenceProvider m_ReferenceProvider = null;
        /// <summary>
        /// Controls shown only in UI button mode: icon, text, colour, border and padding controls,
        /// plus the icon dropdown, which CreateAssetSelectionDropdown adds for Image2D.
        /// </summary>
        private List<VisualElement> m_UIModeControls = new List<VisualElement>();
        /// <summary>
        /// Controls shown only in Mesh button mode, including both model dropdowns, which
        /// CreateAssetSelectionDropdown adds for Model.
        /// </summary>
        private List<VisualElement> m_MeshModeControls = new List<VisualElement>();
        /// <summary>
        /// Subset of the mesh controls: the fixed-model size and position rows. They are hidden
        /// whenever no pushed model is set, even in Mesh mode. The fixed-model rotation row and the
        /// fixed-model dropdown are not in this list.
        /// </summary>
        private List<VisualElement> m_MeshModeModelBottomControls = new List<VisualElement>();
        /// <summary>
        /// Pushed-model dropdown, kept so SetModelTop can reset it to no selection when the model
        /// is rejected.
        /// </summary>
        private IUIAssetSelectionDropdownField m_AssetSelectionModelTop = null;
        /// <summary>
        /// Fixed-model dropdown, kept so SetModelTop can enable or disable it and SetModelBottom
        /// can reset it.
        /// </summary>
        private IUIAssetSelectionDropdownField m_AssetSelectionModelBottom = null;

        /// <summary>
        /// The icon is handed to the base view unchanged.
        /// </summary>
        public ButtonDataInspectorView(Texture2D icon)
        : base(icon)
        {
        }

        /// <summary>
        /// Creates every row of the inspector under window, in the order the calls are made. The
        /// instance and reference provider are stored first because later callbacks and handlers
        /// read them from the fields. Visibility of the mode-specific rows is set only at the end,
        /// once all three lists are filled.
        /// </summary>
        protected override void CreateInspectorEntries(VisualElement window, IReferenceProvider referenceProvider, IUIElementFactory elementFactory, ButtonData instance)
        {
            //Storage
            m_Instance = instance;
            // Must be set before any model asset can be chosen, since error handling in the model
            // setters reads it.
            m_ReferenceProvider = referenceProvider;

            //Lets convert our guids from strings
            Guid imageGuid = Guid.Empty;
            // A null or empty string leaves Guid.Empty, which the dropdowns treat as no selection.
            // A non-empty string that is not a valid Guid makes Guid.Parse throw a
            // FormatException, which stops the inspector from being built.
            if(!string.IsNullOrEmpty(instance.ImageAssetGuid))
                imageGuid = Guid.Parse(instance.ImageAssetGuid);

            // Preselected value for the clicked-sound dropdown.
            Guid clickedSoundGuid = Guid.Empty;
            // Same empty-string rule as the image Guid.
            if (!string.IsNullOrEmpty(instance.AudioAssetGuid))
                clickedSoundGuid = Guid.Parse(instance.AudioAssetGuid);

            // Besides preselecting the pushed-model dropdown, this value decides whether the
            // fixed-model dropdown starts enabled and whether the fixed-model rows start visible.
            Guid modelTopGuid = Guid.Empty;
            if (!string.IsNullOrEmpty(instance.ModelTopAssetGuid))
                modelTopGuid = Guid.Parse(instance.ModelTopAssetGuid);

            // Preselected value for the fixed-model dropdown.
            Guid modelBottomGuid = Guid.Empty;
            // Same empty-string rule as the other Guids.
            if (!string.IsNullOrEmpty(instance.ModelBottomAssetGuid))
                modelBottomGuid = Guid.Parse(instance.ModelBottomAssetGuid);

            //Create the active state selection
            IUISelection selection = elementFactory.CreateInspectorTabSelection(window, false);
            // Entries are indexed in add order: Active is 0 and Deactivated is 1.
            selection.Add("Active", () => instance.ChangeIsActive(true));
            // Second entry, index 1.
            selection.Add("Deactivated", () => instance.ChangeIsActive(false));
            // Marks the entry matching the current state without running its action, so opening
            // the inspector does not call ChangeIsActive.
            selection.SelectNoNotify(instance.IsActive ? 0 : 1);

            //Width
            elementFactory.CreateInspectorFloatField(window,
                                                     "Width",
                                                     instance.ButtonDimensions.x,
                                                     (oldValue, newValue) => ChangeWidth(instance, newValue),
                                                     "m");

            //Height
            elementFactory.CreateInspectorFloatField(window,
                                                     "Height",
                                                     instance.ButtonDimensions.y,
                                                     (oldValue, newValue) => ChangeHeight(instance, newValue),
                                                     "m");

            //Push depth
            elementFactory.CreateInspectorFloatField(window,
                                                     "Push Depth",
                                                     instance.ButtonDimensions.z,
                                                     (oldValue, newValue) => ChangeDepth(instance, newValue),
                                                     "m");

            //Connector
            elementFactory.CreateInspectorSignalConnector(window, instance.ClickedSignalConnector, "Clicked Signal");

            //ClickedSound
            CreateAssetSelectionDropdown(elementFactory, window, instance, "Clicked Sound", AssetTypes.Audio, clickedSoundGuid, true, "- No sound -");

            //ClickedSoundVolume
            elementFactory.CreateLabel(window, "Clicked Sound Volume");
            // The slider works in percent from 0 to 100, while the instance stores a fraction.
            Slider clickedSoundVolumeSlider = elementFactory.CreateInspectorSlider(window, 0.0f, 100.0f, true, "%");
            // Percent becomes a fraction here: a slider value of 75 stores 0.75.
            clickedSoundVolumeSlider.RegisterValueChangedCallback((ChangeEvent<float> evt) => instance.ChangeClickedSoundVolume(evt.newValue / 100f));
            // A fraction becomes percent here: a stored 0.5 shows as 50.
            clickedSoundVolumeSlider.SetValueWithoutNotify(instance.ClickedSoundVolume * 100f);

            //Button mode selection
            elementFactory.CreateLabel(window, "Button Mode");
            // UI is index 0 and Mesh is index 1, matching the SelectNoNotify below.
            IUISelection buttonModeSelection = elementFactory.CreateInspectorTabSelection(window, false);
            // Switching to UI hides every mesh row. This includes the fixed-model rows, because
            // they are also in the mesh list.
            buttonModeSelection.Add("UI", () => {
                                                instance.ChangeButtonMode(ButtonData.ButtonMode.UI);
                                                // Reveals the UI-mode rows.
                                                DisplayControls(m_UIModeControls, true);
                                                // Hides all mesh rows, fixed-model rows included.
                                                DisplayControls(m_MeshModeControls, false);
                                                });
            // Switching to Mesh first shows the whole mesh list, which includes the fixed-model
            // rows, and then hides those again if no pushed model is set. The order matters: the
            // last DisplayControls call must run after the mesh list is shown.
            buttonModeSelection.Add("Mesh", () => {
                                                   instance.ChangeButtonMode(ButtonData.ButtonMode.Mesh);
                                                   DisplayControls(m_UIModeControls, false);
                                                   // This shows the fixed-model rows too, so the check
                                                   // below has to follow it.
                                                   DisplayControls(m_MeshModeControls, true);

                                                   //We need to check here if we need to show the model bottom slider
                                                   Guid modelTopGuid = Guid.Empty;
                                                   // Reads the instance at click time instead of the
                                                   // Guid captured when the inspector was built,
                                                   // because the pushed model may have changed since.
                                                   if (!string.IsNullOrEmpty(instance.ModelTopAssetGuid))
                                                       modelTopGuid = Guid.Parse(instance.ModelTopAssetGuid);

                                                   // Runs last so it overrides the blanket show above.
                                                   // An empty pushed model hides the size and position
                                                   // rows.
                                                   DisplayControls(m_MeshModeModelBottomControls, modelTopGuid != Guid.Empty);
            });
            // Any mode other than UI selects index 1 (Mesh).
            buttonModeSelection.SelectNoNotify(instance.CurrentButtonMode == ButtonData.ButtonMode.UI ? 0 : 1);

            //Button push mode Box
            elementFactory.CreateLabel(window, "Push Mode");
            IUISelection buttonPushModeSelection = elementFactory.CreateInspectorTabSelection(window, false);
            // Click, Toggle and Hold are added as indices 0, 1 and 2.
            buttonPushModeSelection.Add("Click", () => instance.ChangePushMode(ButtonPhysics.PushMode.Click));
            // Index 1.
            buttonPushModeSelection.Add("Toggle", () => instance.ChangePushMode(ButtonPhysics.PushMode.Toggle));
            // Index 2.
            buttonPushModeSelection.Add("Hold", () => instance.ChangePushMode(ButtonPhysics.PushMode.Hold));
            // Casting the push mode straight to an index assumes its numeric values follow the add
            // order: Click 0, Toggle 1, Hold 2.
            buttonPushModeSelection.SelectNoNotify((int)instance.CurrentPushMode);

            ////////////////////////////////////////// UI Mode ///////////////////////////////////////
            //Image
            CreateAssetSelectionDropdown(elementFactory, window, instance, "Icon", AssetTypes.Image2D, imageGuid, true, "- No icon - ");

            //Icon position
            Label iconPlacementLabel = elementFactory.CreateLabel(window, "Icon Position");
            // One entry per IconPlacement value.
            IUISelection iconPlacementSelection = elementFactory.CreateInspectorTabSelection(window, false);
            // Enum.GetValues returns the values sorted by their numeric value, so entry indices
            // follow that order.
            foreach (ButtonData.IconPlacement iconPlacement in Enum.GetValues(typeof(ButtonData.IconPlacement)))
            {
                // Adds one labelled entry for this placement.
                AddIconPositionSelectionEntry(referenceProvider, iconPlacementSelection, instance, iconPlacement);
            }
            // The cast to an index holds only if the placement values run 0, 1, 2… with no gaps,
            // matching the entry order.
            iconPlacementSelection.SelectNoNotify((int)instance.CurrentIconPlacement);
            // The label and the selection root are both listed, so the whole row hides together.
            m_UIModeControls.Add(iconPlacementLabel);
            // The root element holds all the placement entries.
            m_UIModeControls.Add(iconPlacementSelection.Root);

            //Icon size
            Label iconSizeLabel = elementFactory.CreateLabel(window, "Icon Size");
            // Range 0.1 to 1.0. The value is passed to the instance unscaled.
            Slider iconSizeSlider = elementFactory.CreateInspectorSlider(window, 0.1f, 1.0f);
            // The new value goes directly to ChangeIconSize.
            iconSizeSlider.RegisterValueChangedCallback((ChangeEvent<float> evt) => instance.ChangeIconSize(evt.newValue));
            // Sets the starting position without firing the callback.
            iconSizeSlider.SetValueWithoutNotify(instance.IconSize);
            // The label and slider hide together.
            m_UIModeControls.Add(iconSizeLabel);
            // Slider part of the icon size row.
            m_UIModeControls.Add(iconSizeSlider);

            //Text input
            TextField textInputField = elementFactory.CreateInspectorTextField(window, "Text Input", string.IsNullOrEmpty(instance.Text) ? "" : instance.Text);
            // Every edit goes through SetText, which forwards the whole new string.
            textInputField.RegisterValueChangedCallback((ChangeEvent<string> evt) => SetText(instance, evt.newValue));
            // Lets the button text span several lines.
            textInputField.multiline = true;
            // Leaves room for several lines of text in the panel.
            textInputField.style.minHeight = 70;
            m_UIModeControls.Add(textInputField);
            // The field's own label element is listed as well as the field, so both are hidden in
            // Mesh mode.
            m_UIModeControls.Add(textInputField.labelElement);

            //Text size
            Label textSizeLabel = elementFactory.CreateLabel(window, "Text Size");
            // Range 0.1 to 1.0. The value is passed to the instance unscaled.
            Slider textSizeSlider = elementFactory.CreateInspectorSlider(window, 0.1f, 1.0f);
            // The new value goes directly to ChangeTextSize.
            textSizeSlider.RegisterValueChangedCallback((ChangeEvent<float> evt) => instance.ChangeTextSize(evt.newValue));
            // Sets the starting position without firing the callback.
            textSizeSlider.SetValueWithoutNotify(instance.TextSize);
            // The label and slider hide together.
            m_UIModeControls.Add(textSizeLabel);
            // Slider part of the text size row.
            m_UIModeControls.Add(textSizeSlider);

            //Horizontal text alignment
            Label textAlignmentLabel = elementFactory.CreateLabel(window, "Text Alignment");
            // The helper builds the six-entry alignment selection and preselects the current
            // alignment.
            IUISelection horizontalTextAlignmentSelection = CreateHorizontalTextAlignmentSelection(referenceProvider, elementFactory, window, instance);
            // The label and the selection root hide together.
            m_UIModeControls.Add(textAlignmentLabel);
            // The returned selection's root is the element that gets hidden.
            m_UIModeControls.Add(horizontalTextAlignmentSelection.Root);

            //Icon color
            IUIColorField iconColorField = elementFactory.CreateInspectorColorField(window, instance.IconColor, instance.ChangeIconColor, "Icon Color");
            // The instance's change method is passed directly as the colour callback. Only the
            // field's root is listed for hiding.
            m_UIModeControls.Add(iconColorField.Root);

            //Text color
            IUIColorField textColorField = elementFactory.CreateInspectorColorField(window, instance.TextColor, instance.ChangeTextColor, "Text Color");
            // Same pattern as the icon colour field.
            m_UIModeControls.Add(textColorField.Root);

            //Background color
            IUIColorField backgroundColorField = elementFactory.CreateInspectorColorField(window, instance.ButtonBackgroundColor, instance.SetButtonBackgroundColor, "Background Color");
            // Same pattern, bound to SetButtonBackgroundColor.
            m_UIModeControls.Add(backgroundColorField.Root);

            //Border normal color
            IUIColorField normalBorderColorField = elementFactory.CreateInspectorColorField(window, instance.NormalColor, instance.ChangeNormalColor, "Border Color");
            // Bound to NormalColor.
            m_UIModeControls.Add(normalBorderColorField.Root);

            //Border pushed color
            IUIColorField pushedColorField = elementFactory.CreateInspectorColorField(window, instance.PushedColor, instance.ChangePushedColor, "Hover Border Color");
            // This field edits PushedColor.
            m_UIModeControls.Add(pushedColorField.Root);

            //Border clicked color
            IUIColorField clickedColorField = elementFactory.CreateInspectorColorField(window, instance.ClickedColor, instance.ChangeClickedColor, "Clicked Border Color");
            // Bound to ClickedColor.
            m_UIModeControls.Add(clickedColorField.Root);

            //Border deactivated color
            IUIColorField deactivatedColorField = elementFactory.CreateInspectorColorField(window, instance.DeactivatedColor, instance.ChangeDeactivatedColor, "Deactivated Border Color");
            // Bound to DeactivatedColor.
            m_UIModeControls.Add(deactivatedColorField.Root);

            //Border width
            Label borderWidthLabel = elementFactory.CreateLabel(window, "Border Width");
            // Range 0 to 0.5, passed to ChangeBorderWidth unscaled.
            Slider borderWidthSlider = elementFactory.CreateInspectorSlider(window, 0.0f, 0.5f);
            // The new value goes directly to ChangeBorderWidth.
            borderWidthSlider.RegisterValueChangedCallback((ChangeEvent<float> evt) => instance.ChangeBorderWidth(evt.newValue));
            // Sets the starting position without firing the callback.
            borderWidthSlider.SetValueWithoutNotify(instance.BorderWidth);
            // The label and slider hide together.
            m_UIModeControls.Add(borderWidthLabel);
            // Slider part of the border width row.
            m_UIModeControls.Add(borderWidthSlider);

            //Padding
            Label paddingLabel = elementFactory.CreateLabel(window, "Padding");
            // Range 0 to 0.5, passed to ChangePadding unscaled.
            Slider paddingSlider = elementFactory.CreateInspectorSlider(window, 0.0f, 0.5f);
            // The new value goes directly to ChangePadding.
            paddingSlider.RegisterValueChangedCallback((ChangeEvent<float> evt) => instance.ChangePadding(evt.newValue));
            // Sets the starting position without firing the callback.
            paddingSlider.SetValueWithoutNotify(instance.Padding);
            // The label and slider hide together.
            m_UIModeControls.Add(paddingLabel);
            // Slider part of the padding row.
            m_UIModeControls.Add(paddingSlider);

            ////////////////////////////////////////// Mesh Mode ///////////////////////////////////////
            //ModelTop
            m_AssetSelectionModelTop = CreateAssetSelectionDropdown(elementFactory, window, instance, "Pushed Model", AssetTypes.Model, modelTopGuid, true, "- No model - ");

            //Model rotation
            Label modelTopRotationLabel = elementFactory.CreateLabel(window, "Pushed Model Rotation");
            // Three axis sliders, each from -180 to 180 degrees.
            IUIVector3Slider modelTopRotationSlider = elementFactory.CreateInspectorVector3Slider(window, -180.0f, 180.0f, true, "°");
            // Each axis callback rebuilds the vector from the instance's current rotation and
            // replaces only its own component. Example: with a rotation of (10, 20, 30), moving X
            // to 45 stores (45, 20, 30).
            modelTopRotationSlider.X.RegisterValueChangedCallback((ChangeEvent<float> evt) => instance.ChangeUserRotationModelTop(new Vector3(evt.newValue, instance.UserRotationModelTop.y, instance.UserRotationModelTop.z)));
            // Sets the X start value without firing the callback.
            modelTopRotationSlider.X.SetValueWithoutNotify(instance.UserRotationModelTop.x);
            // Y callback: keeps the current X and Z and replaces Y.
            modelTopRotationSlider.Y.RegisterValueChangedCallback((ChangeEvent<float> evt) => instance.ChangeUserRotationModelTop(new Vector3(instance.UserRotationModelTop.x, evt.newValue, instance.UserRotationModelTop.z)));
            modelTopRotationSlider.Y.SetValueWithoutNotify(instance.UserRotationModelTop.y);
            // Z callback: keeps the current X and Y and replaces Z.
            modelTopRotationSlider.Z.RegisterValueChangedCallback((ChangeEvent<float> evt) => instance.ChangeUserRotationModelTop(new Vector3(instance.UserRotationModelTop.x, instance.UserRotationModelTop.y, evt.newValue)));
            modelTopRotationSlider.Z.SetValueWithoutNotify(instance.UserRotationModelTop.z);
            // Pushed-model rotation belongs only to the mesh list.
            m_MeshModeControls.Add(modelTopRotationLabel);
            // The root holds all three axis sliders.
            m_MeshModeControls.Add(modelTopRotationSlider.Root);

            //ModelBottom
            m_AssetSelectionModelBottom = CreateAssetSelectionDropdown(elementFactory, window, instance, "Fixed Model", AssetTypes.Model, modelBottomGuid, true, "- No model - ", 1);
            // The fixed-model dropdown is usable only once a pushed model exists. SetModelTop
            // toggles this later.
            m_AssetSelectionModelBottom.DropdownField.SetEnabled(modelTopGuid != Guid.Empty);

            //Model size
            Label modelBottomSizeLabel = elementFactory.CreateLabel(window, "Fixed Model Size");
            // Scale factor from 0.001 to 5.
            Slider modelBottomSizeSlider = elementFactory.CreateInspectorSlider(window, 0.001f, 5f, true);
            // The new value goes directly to ChangeUserScaleFactorModelBottom.
            modelBottomSizeSlider.RegisterValueChangedCallback((ChangeEvent<float> evt) => instance.ChangeUserScaleFactorModelBottom(evt.newValue));
            // Sets the starting position without firing the callback.
            modelBottomSizeSlider.SetValueWithoutNotify(instance.UserScaleFactorModelBottom);
            // Added to the mesh list for mode switching.
            m_MeshModeControls.Add(modelBottomSizeLabel);
            m_MeshModeControls.Add(modelBottomSizeSlider);
            // Also added to the fixed-model list, so the row shows only in Mesh mode while a
            // pushed model is set.
            m_MeshModeModelBottomControls.Add(modelBottomSizeLabel);
            // Slider part of the fixed-model size row.
            m_MeshModeModelBottomControls.Add(modelBottomSizeSlider);

            //Model position
            Label modelBottomPosLabel = elementFactory.CreateLabel(window, "Fixed Model Position");
            // Three axis sliders, each from -5 to 5 metres.
            IUIVector3Slider modelBottomPosSlider = elementFactory.CreateInspectorVector3Slider(window, -5f, 5f, true, "m");
            // Same one-axis rebuild as the rotation sliders. Example: with an offset of (0, 1, 0),
            // moving X to 2 stores (2, 1, 0).
            modelBottomPosSlider.X.RegisterValueChangedCallback((ChangeEvent<float> evt) => instance.ChangeUserPositionOffsetModelBottom(new Vector3(evt.newValue, instance.UserPositionOffsetModelBottom.y, instance.UserPositionOffsetModelBottom.z)));
            // Sets the X start value without firing the callback.
            modelBottomPosSlider.X.SetValueWithoutNotify(instance.UserPositionOffsetModelBottom.x);
            // Y callback: keeps the current X and Z and replaces Y.
            modelBottomPosSlider.Y.RegisterValueChangedCallback((ChangeEvent<float> evt) => instance.ChangeUserPositionOffsetModelBottom(new Vector3(instance.UserPositionOffsetModelBottom.x, evt.newValue, instance.UserPositionOffsetModelBottom.z)));
            modelBottomPosSlider.Y.SetValueWithoutNotify(instance.UserPositionOffsetModelBottom.y);
            // Z callback: keeps the current X and Y and replaces Z.
            modelBottomPosSlider.Z.RegisterValueChangedCallback((ChangeEvent<float> evt) => instance.ChangeUserPositionOffsetModelBottom(new Vector3(instance.UserPositionOffsetModelBottom.x, instance.UserPositionOffsetModelBottom.y, evt.newValue)));
            modelBottomPosSlider.Z.SetValueWithoutNotify(instance.UserPositionOffsetModelBottom.z);
            // Added to the mesh list for mode switching.
            m_MeshModeControls.Add(modelBottomPosLabel);
            m_MeshModeControls.Add(modelBottomPosSlider.Root);
            // Also added to the fixed-model list, like the size row.
            m_MeshModeModelBottomControls.Add(modelBottomPosLabel);
            // The root holds all three axis sliders.
            m_MeshModeModelBottomControls.Add(modelBottomPosSlider.Root);

            //Model rotation
            Label modelBottomRotationLabel = elementFactory.CreateLabel(window, "Fixed Model Rotation");
            // Three axis sliders, each from -180 to 180 degrees.
            IUIVector3Slider modelBottomRotationSlider = elementFactory.CreateInspectorVector3Slider(window, -180f, 180f, true, "°");
            // Same one-axis rebuild pattern, applied to the fixed-model rotation.
            modelBottomRotationSlider.X.RegisterValueChangedCallback((ChangeEvent<float> evt) => instance.ChangeUserRotationModelBottom(new Vector3(evt.newValue, instance.UserRotationModelBottom.y, instance.UserRotationModelBottom.z)));
            // Sets the X start value without firing the callback.
            modelBottomRotationSlider.X.SetValueWithoutNotify(instance.UserRotationModelBottom.x);
            // Y callback: keeps the current X and Z and replaces Y.
            modelBottomRotationSlider.Y.RegisterValueChangedCallback((ChangeEvent<float> evt) => instance.ChangeUserRotationModelBottom(new Vector3(instance.UserRotationModelBottom.x, evt.newValue, instance.UserRotationModelBottom.z)));
            modelBottomRotationSlider.Y.SetValueWithoutNotify(instance.UserRotationModelBottom.y);
            // Z callback: keeps the current X and Y and replaces Z.
            modelBottomRotationSlider.Z.RegisterValueChangedCallback((ChangeEvent<float> evt) => instance.ChangeUserRotationModelBottom(new Vector3(instance.UserRotationModelBottom.x, instance.UserRotationModelBottom.y, evt.newValue)));
            modelBottomRotationSlider.Z.SetValueWithoutNotify(instance.UserRotationModelBottom.z);
            // This row is added only to the mesh list. Unlike the size and position rows, it stays
            // visible in Mesh mode when no pushed model is set.
            m_MeshModeControls.Add(modelBottomRotationLabel);
            // The root holds all three axis sliders.
            m_MeshModeControls.Add(modelBottomRotationSlider.Root);

            //Set visibilities
            DisplayControls(m_UIModeControls, instance.CurrentButtonMode == ButtonData.ButtonMode.UI);
            // This also shows the fixed-model rows in Mesh mode, so the call below must come after
            // it.
            DisplayControls(m_MeshModeControls, instance.CurrentButtonMode == ButtonData.ButtonMode.Mesh);

            //Display modell bottom controls depending on if the top model slider is empty
            DisplayControls(m_MeshModeModelBottomControls, modelTopGuid != Guid.Empty);
        }
        /// <summary>
        /// Creates an asset dropdown whose choice is passed to SetAsset, and files it into a
        /// visibility list by asset type. The option argument matters only for models: 0 means the
        /// pushed model and 1 the fixed model. The field is returned so model dropdowns can be
        /// stored.
        /// </summary>
        private IUIAssetSelectionDropdownField CreateAssetSelectionDropdown(IUIElementFactory elementFactory, VisualElement window, ButtonData instance, string label, AssetTypes assetType, Guid selectedAssetId, bool createNoneEntry, string noneEntryLabel, int option = 0)
        {
            // The callback captures assetType, instance and option, so each dropdown keeps its own
            // routing. A null asset means the none entry was picked.
            IUIAssetSelectionDropdownField newSelection = elementFactory.CreateInspectorAssetSelectionDropdownField(window,
                                                                                                                    assetType,
                                                                                                                    label,
                                                                                                                    selectedAssetId,
                                                                                                                    (asset) => SetAsset(asset, assetType, instance, option),
                                                                                                                    createNoneEntry,
                                                                                                                    noneEntryLabel);

            // Only the dropdown element is listed, not the returned wrapper.
            switch (assetType)
            {
                // The icon dropdown is shown only in UI mode.
                case AssetTypes.Image2D:
                    m_UIModeControls.Add(newSelection.DropdownField);
                    break;

                // The sound dropdown goes in no list, so it stays visible in both modes.
                case AssetTypes.Audio:
                    break;

                // Both model dropdowns are shown only in Mesh mode.
                case AssetTypes.Model:
                    m_MeshModeControls.Add(newSelection.DropdownField);
                    break;

                default:
                    break;
            }

            // Callers that ignore the result still get the dropdown added to the window and lists.
            return newSelection;
        }

        /// <summary>
        /// Runs when a deferred image load completes. It writes to the stored instance and then
        /// unsubscribes, so it fires once per subscription.
        /// </summary>
        private void OnImageAssetLoaded(Asset asset)
        {
            // Uses m_Instance because the event passes only the asset.
            m_Instance.SetImage(asset.MetaData.Id);
            // Detaching here stops a later load event from reapplying the image.
            asset.OnAssetLoaded -= OnImageAssetLoaded;
        }

        /// <summary>
        /// Clicked-sound counterpart of the image handler, also one-shot.
        /// </summary>
        private void OnClickedSoundAssetLoaded(Asset asset)
        {
            m_Instance.SetClickedSound(asset.MetaData.Id);
            // Detaches itself after applying the sound.
            asset.OnAssetLoaded -= OnClickedSoundAssetLoaded;
        }

        /// <summary>
        /// Deferred pushed-model load. It goes through SetModelTop, so error display and
        /// fixed-model enabling also happen.
        /// </summary>
        private void OnModelTopAssetLoaded(Asset asset)
        {
            SetModelTop(asset.MetaData.Id);
            // Detaches itself after applying the model.
            asset.OnAssetLoaded -= OnModelTopAssetLoaded;
        }

        /// <summary>
        /// Deferred fixed-model load, routed through SetModelBottom for error handling.
        /// </summary>
        private void OnModelBottomAssetLoaded(Asset asset)
        {
            SetModelBottom(asset.MetaData.Id);
            // Detaches itself after applying the model.
            asset.OnAssetLoaded -= OnModelBottomAssetLoaded;
        }

        /// <summary>
        /// Applies a dropdown choice in one of three ways. A null asset clears the slot with
        /// Guid.Empty. A loaded asset is applied immediately by Id. An unloaded asset gets the
        /// matching one-shot loaded handler and is then loaded. For models, an option other than 0
        /// or 1 does nothing.
        /// </summary>
        private void SetAsset(Asset asset, AssetTypes assetType, ButtonData instance, int option = 0)
        {
            // Null comes from the dropdown's none entry.
            if (asset == null)
            {
                // Clearing uses the same targets as assigning, with Guid.Empty as the Id.
                switch (assetType)
                {
                    // Clears the icon.
                    case AssetTypes.Image2D:
                        instance.SetImage(Guid.Empty);
                        break;

                    // Clears the clicked sound.
                    case AssetTypes.Audio:
                        instance.SetClickedSound(Guid.Empty);
                        break;

                    // Clearing the pushed model through SetModelTop also disables and hides the
                    // fixed-model controls.
                    case AssetTypes.Model:
                        if (option == 0)
                            SetModelTop(Guid.Empty);
                        else if (option == 1)
                            SetModelBottom(Guid.Empty);
                        break;

                    default:
                        break;
                }
            }
            else if (asset.IsLoaded)
            {
                // The asset is ready, so its Id is applied without waiting.
                switch (assetType)
                {
                    // Applies the icon at once.
                    case AssetTypes.Image2D:
                        instance.SetImage(asset.MetaData.Id);
                        break;

                    // Applies the clicked sound at once.
                    case AssetTypes.Audio:
                        instance.SetClickedSound(asset.MetaData.Id);
                        break;

                    // Option 0 is the pushed model and option 1 the fixed model.
                    case AssetTypes.Model:
                        if (option == 0)
                            SetModelTop(asset.MetaData.Id);
                        else if (option == 1)
                            SetModelBottom(asset.MetaData.Id);
                        break;

                    default:
                        break;
                }
            }
            else
            {
                // Picks the handler that matches the asset type and slot.
                switch (assetType)
                {
                    case AssetTypes.Image2D:
                        // Image handler attached before loading.
                        asset.OnAssetLoaded += OnImageAssetLoaded;
                        break;

                    case AssetTypes.Audio:
                        // Sound handler attached before loading.
                        asset.OnAssetLoaded += OnClickedSoundAssetLoaded;
                        break;

                    // The option decides which model handler is attached.
                    case AssetTypes.Model:
                        if (option == 0)
                            asset.OnAssetLoaded += OnModelTopAssetLoaded;
                        else if (option == 1)
                            asset.OnAssetLoaded += OnModelBottomAssetLoaded;
                        break;

                    default:
                        break;
                }
                // The handler is attached before Load, so a completion raised during this call
                // still reaches it. Choosing the same unloaded asset again before it loads
                // attaches the handler a second time.
                asset.Load();
            }
        }

        /// <summary>
        /// Forwards the edited text to the instance unchanged.
        /// </summary>
        private void SetText(ButtonData instance, string newValue)
        {
            // The whole string is passed each time, not a diff.
            instance.SetText(newValue);
        }

        /// <summary>
        /// Adds one selection entry for a placement, with a fixed English label. A value not
        /// handled in the switch still gets an entry, with an empty label, so entry indices stay
        /// aligned with the enum values.
        /// </summary>
        private void AddIconPositionSelectionEntry(IReferenceProvider referenceProvider, IUISelection selection, ButtonData instance, ButtonData.IconPlacement iconPlacement)
        {
            // Stays empty for any placement not in the switch.
            string label = "";
            // Maps each known placement to its label.
            switch (iconPlacement)
            {
                case ButtonData.IconPlacement.Center:
                    label = "Center";
                    break;
                case ButtonData.IconPlacement.Left:
                    label = "Left";
                    break;
                case ButtonData.IconPlacement.Right:
                    label = "Right";
                    break;
                case ButtonData.IconPlacement.Top:
                    label = "Top";
                    break;
                case ButtonData.IconPlacement.Bottom:
                    label = "Bottom";
                    break;
                default:
                    break;
            }

            // The lambda captures this call's placement, so each entry sets its own value.
            selection.Add(label, () => instance.ChangeIconPlacement(iconPlacement));
        }

        /// <summary>
        /// Passes both the current dimensions and the new ones, with only X replaced. Example: (1,
        /// 0.5, 0.1) with width 2 becomes (2, 0.5, 0.1).
        /// </summary>
        private void ChangeWidth(ButtonData instance, float newValue)
        {
            // The current dimensions go in as the first argument and a copy with the new X as the
            // second.
            instance.ChangeButtonDimensions(instance.ButtonDimensions, new Vector3(newValue, instance.ButtonDimensions.y, instance.ButtonDimensions.z));
        }

        /// <summary>
        /// Same as ChangeWidth but replaces Y. Example: (1, 0.5, 0.1) with height 0.8 becomes (1,
        /// 0.8, 0.1).
        /// </summary>
        private void ChangeHeight(ButtonData instance, float newValue)
        {
            instance.ChangeButtonDimensions(instance.ButtonDimensions, new Vector3(instance.ButtonDimensions.x, newValue, instance.ButtonDimensions.z));
        }

        /// <summary>
        /// Replaces Z, the push depth. Example: (1, 0.5, 0.1) with depth 0.2 becomes (1, 0.5, 0.2).
        /// </summary>
        private void ChangeDepth(ButtonData instance, float newValue)
        {
            instance.ChangeButtonDimensions(instance.ButtonDimensions, new Vector3(instance.ButtonDimensions.x, instance.ButtonDimensions.y, newValue));
        }

        /// <summary>
        /// Builds six icon entries in a fixed order: Left, Center, Right, Justified, Flush and
        /// Geometry at indices 0 to 5. Icons are looked up by name from the icon provider. The
        /// matching entry is then preselected without notify. The selection is returned so the
        /// caller can hide its root.
        /// </summary>
        private IUISelection CreateHorizontalTextAlignmentSelection(IReferenceProvider referenceProvider, IUIElementFactory elementFactory, VisualElement parent, ButtonData instance)
        {
            // The selection is created under parent, which the caller passes as the inspector
            // window.
            IUISelection selection = elementFactory.CreateInspectorTabSelection(parent, false);

            //Align left
            Texture2D alignTopIcon = referenceProvider.IconProvider.GetIconByName("AlignLeft");
            // Index 0, Left.
            selection.Add("#ALIGN_TOP", alignTopIcon, () => instance.ChangeTextAligmentHorizontal(HorizontalAlignmentOptions.Left));

            //Align center
            Texture2D alignMiddleIcon = referenceProvider.IconProvider.GetIconByName("AlignCenter");
            // Index 1, Center.
            selection.Add("#ALIGN_CENTER", alignMiddleIcon, () => instance.ChangeTextAligmentHorizontal(HorizontalAlignmentOptions.Center));

            //Align right
            Texture2D alignBottomIcon = referenceProvider.IconProvider.GetIconByName("AlignRight");
            // Index 2, Right.
            selection.Add("#ALIGN_BOTTOM", alignBottomIcon, () => instance.ChangeTextAligmentHorizontal(HorizontalAlignmentOptions.Right));

            //Align justify
            Texture2D alignJustifyIcon = referenceProvider.IconProvider.GetIconByName("AlignJustify");
            // Index 3, Justified.
            selection.Add("#ALIGN_JUSTIFY", alignJustifyIcon, () => instance.ChangeTextAligmentHorizontal(HorizontalAlignmentOptions.Justified));

            //Align flush
            Texture2D alignFlushIcon = referenceProvider.IconProvider.GetIconByName("AlignFlush");
            // Index 4, Flush.
            selection.Add("#ALIGN_FLUSH", alignFlushIcon, () => instance.ChangeTextAligmentHorizontal(HorizontalAlignmentOptions.Flush));

            //Align geometry center
            Texture2D alignGeometryCenterIcon = referenceProvider.IconProvider.GetIconByName("AlignGeometryCenter");
            // Index 5, Geometry.
            selection.Add("#ALIGN_GEOMETRY_CENTER", alignGeometryCenterIcon, () => instance.ChangeTextAligmentHorizontal(HorizontalAlignmentOptions.Geometry));

            //Select the current value
            if(instance.HorizontalTextAlignment == TMPro.HorizontalAlignmentOptions.Left)
                selection.SelectNoNotify(0);

            // Each check is independent, and at most one can match. If the current alignment is
            // none of the six, no entry is preselected.
            if (instance.HorizontalTextAlignment == TMPro.HorizontalAlignmentOptions.Center)
                selection.SelectNoNotify(1);

            // Index 2 must stay in step with the Right entry's add position.
            if (instance.HorizontalTextAlignment == TMPro.HorizontalAlignmentOptions.Right)
                selection.SelectNoNotify(2);

            // Justified maps to index 3.
            if (instance.HorizontalTextAlignment == TMPro.HorizontalAlignmentOptions.Justified)
                selection.SelectNoNotify(3);

            // Flush maps to index 4.
            if (instance.HorizontalTextAlignment == TMPro.HorizontalAlignmentOptions.Flush)
                selection.SelectNoNotify(4);

            // Geometry maps to index 5.
            if (instance.HorizontalTextAlignment == TMPro.HorizontalAlignmentOptions.Geometry)
                selection.SelectNoNotify(5);

            // The caller adds the returned Root to the UI-mode list.
            return selection;
        }

        /// <summary>
        /// Builds a three-entry vertical alignment selection under parent: Top, Middle and Bottom
        /// at indices 0 to 2. It preselects the instance's current value without notify. Nothing is
        /// returned.
        /// </summary>
        private void CreateVerticalTextAlignmentSelection(IReferenceProvider referenceProvider, IUIElementFactory elementFactory, VisualElement parent, ButtonData instance)
        {
            // The selection is created under parent.
            IUISelection selection = elementFactory.CreateInspectorTabSelection(parent, false);

            //Align top
            Texture2D alignTopIcon = referenceProvider.IconProvider.GetIconByName("AlignTop");
            // Index 0, Top.
            selection.Add("#ALIGN_TOP", alignTopIcon, () => instance.ChangeTextAligmentVertical(VerticalAlignmentOptions.Top));

            //Align middle
            Texture2D alignMiddleIcon = referenceProvider.IconProvider.GetIconByName("AlignMiddle");
            // Index 1, Middle.
            selection.Add("#ALIGN_MIDDLE", alignMiddleIcon, () => instance.ChangeTextAligmentVertical(VerticalAlignmentOptions.Middle));

            //Align bottom
            Texture2D alignBottomIcon = referenceProvider.IconProvider.GetIconByName("AlignBottom");
            // Index 2, Bottom.
            selection.Add("#ALIGN_BOTTOM", alignBottomIcon, () => instance.ChangeTextAligmentVertical(VerticalAlignmentOptions.Bottom));

            //Select the current value
            if (instance.VerticalTextAlignment == TMPro.VerticalAlignmentOptions.Top)
                selection.SelectNoNotify(0);

            // Independent checks, as in the horizontal version. An unmatched value leaves nothing
            // selected.
            if (instance.VerticalTextAlignment == TMPro.VerticalAlignmentOptions.Middle)
                selection.SelectNoNotify(1);

            // Bottom maps to index 2.
            if (instance.VerticalTextAlignment == TMPro.VerticalAlignmentOptions.Bottom)
                selection.SelectNoNotify(2);
        }

        /// <summary>
        /// Shows or hides every element in the list. DisplayStyle.None removes an element from
        /// layout rather than only making it invisible. An empty list does nothing.
        /// </summary>
        private void DisplayControls(List<VisualElement> controls, bool display)
        {
            // Applied element by element, so a shared element ends up in the state set by the last
            // call.
            foreach(VisualElement element in controls)
            {
                // Flex restores normal layout and None removes the element from layout.
                element.style.display = display ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }

        /// <summary>
        /// Assigns the pushed model and updates the fixed-model controls to match. Guid.Empty
        /// disables the fixed-model dropdown and hides its rows. A non-empty error string shows a
        /// popup, resets the pushed dropdown to none, and disables and hides the fixed-model
        /// controls. Success enables and shows them.
        /// </summary>
        private void SetModelTop(Guid assetId)
        {
            // The instance is called before any branch, even for Guid.Empty. A null or empty
            // return means success.
            string error = m_Instance.SetModelTop(assetId);
            // The clearing case is checked first, so any error string returned for Guid.Empty is
            // ignored.
            if (assetId == Guid.Empty)
            {
                //Disable the bottom model selection
                m_AssetSelectionModelBottom.DropdownField.SetEnabled(false);

                //Hide the controls
                DisplayControls(m_MeshModeModelBottomControls, false);
            }
            else if (!string.IsNullOrEmpty(error))
            {
                //We had an error lets show it
                Asset asset = m_ReferenceProvider.AssetDatabase.Search(assetId);
                // The popup message is "Model ", the asset's name, a newline, then the instance's
                // error text.
                m_ReferenceProvider.PopupSystem.ShowErrorPopup("Model " + asset.MetaData.Name + ":\n" + error);

                //Lets deselect the model selection
                m_AssetSelectionModelTop.SetValueWithoutNotify(Guid.Empty);

                //Disable the bottom model selection
                m_AssetSelectionModelBottom.DropdownField.SetEnabled(false);

                //Hide the controls
                DisplayControls(m_MeshModeModelBottomControls, false);
            }
            else
            {
                //Enable the bottom model selection
                m_AssetSelectionModelBottom.DropdownField.SetEnabled(true);

                //Show the controls
                DisplayControls(m_MeshModeModelBottomControls, true);
            }
        }

        /// <summary>
        /// Assigns the fixed model. On an error it shows a popup and resets only the fixed-model
        /// dropdown. Otherwise it re-sends the instance's current scale factor and position offset
        /// through its change methods. Guid.Empty has no special branch: it follows whichever
        /// branch the returned error selects.
        /// </summary>
        private void SetModelBottom(Guid assetId)
        {
            // A null or empty return means the model was accepted.
            string error = m_Instance.SetModelBottom(assetId);
            // Only a non-empty error string leads to the popup.
            if (!string.IsNullOrEmpty(error))
            {
                //We had an error lets show it
                Asset asset = m_ReferenceProvider.AssetDatabase.Search(assetId);
                // Same message format as the pushed-model error.
                m_ReferenceProvider.PopupSystem.ShowErrorPopup("Model " + asset.MetaData.Name + ":\n" + error);

                //Lets deselect the model selection
                m_AssetSelectionModelBottom.SetValueWithoutNotify(Guid.Empty);
            }
            else
            {
               // Passes the stored scale factor back into its own change method after the new
               // model is set.
               m_Instance.ChangeUserScaleFactorModelBottom(m_Instance.UserScaleFactorModelBottom);
               // Does the same for the stored position offset.
               m_Instance.ChangeUserPositionOffsetModelBottom(m_Instance.UserPositionOffsetModelBottom);
            }
        }
    }
}
