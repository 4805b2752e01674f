/*
 * Assembles the colour picker UI from the other UI factories and passes every built element, by
 * position, to the UIColorPicker constructor. It also creates the colour field buttons.
 * CreateColorPicker adds a hidden full-size blocking layer and a window to the same parent. It
 * then fills the window with an upper bar, a gradient area, seven percent sliders and a bottom
 * bar. The inspector colour field differs from the plain one only by a window offset set on the
 * controller and an extra class on the field's root.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
    public class UIColorPickerFactory
    {
        #region css selectors

        private const string WINDOW_STYLE_NAME = "color-picker-window";
        private const string CONTENT_AREA_STYLE_NAME = "color-picker-content-area";
        private const string UPPER_AREA_STYLE_NAME = "color-picker-upper-area";
        private const string CLOSE_BUTTON_STYLE_NAME = "color-picker-close-button";
        private const string CANCEL_BUTTON_STYLE_NAME = "color-picker-cancel-button";
        private const string GRADIENT_AREA_STYLE_NAME = "color-picker-gradient-area";
        private const string GRADIENT_SLIDER_STYLE_NAME = "color-picker-gradient-slider";
        private const string GRADIENT_SLIDER_DRAGGER_STYLE_NAME = "color-picker-gradient-slider-dragger";
        private const string HUE_SLIDER_STYLE_NAME = "color-picker-hue-slider";
        private const string BOTTOM_AREA_STYLE_NAME = "color-picker-bottom-area";
        private const string RGB_HSV_SELECTION_STYLE_NAME = "color-picker-rgb-hsv-selection";
        private const string HEX_FIELD_STYLE_NAME = "color-picker-hex-field";

        private const string COLOR_FIELD_BUTTON_STYLE_NAME = "color-field-button";

        private const string INSPECTOR_ENTRY_STYLE_NAME = "data-component-inspector-entry";

        #endregion

        /// <summary>
        /// parent must not be null, because it is used directly for the blocking layer. The block
        /// is added before the window, so the window is drawn above it.
        /// </summary>
        public IUIColorPicker CreateColorPicker(IReferenceProvider referenceProvider, UIWindowFactory windowFactory, UIButtonFactory buttonFactory,  UISliderFactory sliderFactory, UITextFieldFactory textFieldFactory, UISelectionFactory selectionFactory, UILabelFactory labelFactory, VisualElement parent, Action<Color> callback = null) 
        {
            var block = CreateBlockingLayer();
            parent.Add(block);

            var window = windowFactory.CreateWindow(parent, WindowStyles.Buttons, "Color Picker", false);
            window.AddToClassList(WINDOW_STYLE_NAME);

            var content = new VisualElement() { name = "content" };
            content.AddToClassList(CONTENT_AREA_STYLE_NAME);
            window?.Add(content);

            var upperArea = new VisualElement() { name = "upperArea" };
            upperArea.AddToClassList(UPPER_AREA_STYLE_NAME);
            content.Add(upperArea);

            var cancelBtn = buttonFactory.CreateButton(upperArea, "Cancel", ButtonStyles.Secondary, "cancelButton");
            cancelBtn.AddToClassList(CANCEL_BUTTON_STYLE_NAME);

            // Both swatches start white. The first field created here is passed to UIColorPicker
            // as the old colour and the second as the new one.
            var oldColorField = CreateColorField(Color.white, upperArea);
            var newColorField = CreateColorField(Color.white, upperArea);

            // The label is empty, so the Solid style shows only the icon looked up by name from
            // the provider.
            var closeBtn = buttonFactory.CreateButton(upperArea, "", ButtonStyles.Solid, iconTexture: referenceProvider.IconProvider.GetIconByName("Close2"));
            closeBtn.AddToClassList(CLOSE_BUTTON_STYLE_NAME);

            var gradientArea = new VisualElement() { name = "gradientArea" };
            gradientArea.AddToClassList(GRADIENT_AREA_STYLE_NAME);
            content.Add(gradientArea);

            var sliderDrag = new Slider2D();
            sliderDrag.AddToClassList(GRADIENT_SLIDER_STYLE_NAME);
            var dragger =  sliderDrag.Q("dragger");
            dragger.AddToClassList(GRADIENT_SLIDER_DRAGGER_STYLE_NAME);
            gradientArea.Add(sliderDrag);
            
            // This slider is vertical, covers 0 to 360 degrees and starts at 0, unlike the percent
            // sliders below.
            var hueSlider = new Slider(label: null, 0.0f, 360.0f, SliderDirection.Vertical, 0.0f);
            hueSlider.AddToClassList(HUE_SLIDER_STYLE_NAME);
            var intHueDragger = hueSlider.Q("unity-dragger");

            gradientArea.Add(hueSlider);

            // Each of these sliders runs from 0 to 100 with a percent suffix and is added to
            // content in the order created.
            var red = sliderFactory.CreateSlider(labelFactory, content, "Red", 0, 100, true, SliderStyles.Labeled, "%");
            var blue = sliderFactory.CreateSlider(labelFactory, content, "Green", 0, 100, true, SliderStyles.Labeled, "%");
            var green = sliderFactory.CreateSlider(labelFactory, content, "Blue", 0, 100, true, SliderStyles.Labeled, "%");

            var hue = sliderFactory.CreateSlider(labelFactory, content, "Color", 0, 100, true, SliderStyles.Labeled, "%");
            var saturation = sliderFactory.CreateSlider(labelFactory, content, "Saturation", 0, 100, true, SliderStyles.Labeled, "%");
            var brightness = sliderFactory.CreateSlider(labelFactory, content, "Brightness", 0, 100, true, SliderStyles.Labeled, "%");

            var transparency = sliderFactory.CreateSlider(labelFactory, content, "Transparency", 0, 100, true, SliderStyles.Labeled, "%");

            // UIColorPicker receives the sliders in this array order, so reordering the array
            // changes which slider sits at each position.
            var sliders = new[] { red, blue, green, hue, saturation, brightness, transparency };

            var bottomArea = new VisualElement { name = "bottomArea" };
            bottomArea.AddToClassList(BOTTOM_AREA_STYLE_NAME);
            content.Add(bottomArea);

            var hexField = textFieldFactory.CreateTextField(bottomArea, "HEX-Code");
            hexField.AddToClassList(HEX_FIELD_STYLE_NAME);

            // The class goes on the selection's Root element, because the selection object is not
            // itself a VisualElement here.
            var rgHsvSelection = selectionFactory.CreateTabSelection(bottomArea, false, "rgb-hsv-tabSelection");
            rgHsvSelection.Root.AddToClassList(RGB_HSV_SELECTION_STYLE_NAME);


            return new UIColorPicker(referenceProvider, window, block, sliderDrag, hueSlider, sliders, hexField,rgHsvSelection, cancelBtn, closeBtn, newColorField, oldColorField, callback);
        }

        /// <summary>
        /// Creates the field with the given colour, optional controller, label and callback, then
        /// adds the button class to its Button. CreateColorPicker calls this with only colour and
        /// parent for its two swatches.
        /// </summary>
        public IUIColorField CreateColorField(Color color, VisualElement parent, UIColorPickerController colorPickerController = null, UILabelFactory labelFactory = null, LabelStyles labelStyle = LabelStyles.Normal, Action<Color> callback = null, string label = "")
        {
            var res = new UIColorField(color, parent, colorPickerController, labelFactory, labelStyle, callback, label);
            res.Button.AddToClassList(COLOR_FIELD_BUTTON_STYLE_NAME);
            return res;
        }

        public IUIColorField CreateInspectorColorField(Color color, VisualElement parent, UIColorPickerController colorPickerController = null, UILabelFactory labelFactory = null, LabelStyles labelStyle = LabelStyles.Normal, Action<Color> callback = null, string label = "")
        {
            //hack - to many manual properties
            colorPickerController?.SetWindowOffset(new Vector2(132, 0)); 
            // Before the field is created, a window offset of (132, 0) is set on the controller.
            // With a null controller this step is skipped.
            var res = CreateColorField(color, parent, colorPickerController, labelFactory, labelStyle, callback, label);
            // The class goes on Root rather than Button, so the whole entry carries the inspector
            // styling.
            res.Root.AddToClassList(INSPECTOR_ENTRY_STYLE_NAME);
            return res;
        }

        /// <summary>
        /// Absolute positioning with all four insets at 0 stretches the layer over the parent's
        /// full area. Display None keeps it hidden and out of layout until its display is changed.
        /// </summary>
        private VisualElement CreateBlockingLayer()
        {
            var res = new VisualElement() { name = "blockingLayerColorPicker" };
            res.style.position = Position.Absolute;
            res.style.left = 0;
            res.style.right = 0;
            res.style.top = 0;
            res.style.bottom = 0;
            res.style.display = DisplayStyle.None;
            return res;
        }
    }
}
