/*
 * Creates UI Toolkit sliders: a labelled slider, a label-less inspector slider that may carry a
 * signal connector, and a three-axis inspector slider with X, Y and Z rows. Look is set through
 * USS class names, and a unit suffix, when given, is shown as a label inside the slider's text
 * input. The inspector methods add their entry to a parent only when it is non-null. The plain
 * slider always adds to its parent.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.Signals;

namespace WorldBuilder.UI
{
    public class UISliderFactory
    {
        /// <summary>
        /// start and end set the slider range; with the Default style, both the slider and its
        /// input field get the default style classes.
        /// </summary>
        public Slider CreateSlider(UILabelFactory labelFactory, VisualElement parent, string label, float start, float end, bool showInputField, SliderStyles styles = SliderStyles.Default, string unit = "")
        {
            Slider slider = new Slider(label, start, end);
            slider.showInputField = showInputField;

            if (IsStyle(SliderStyles.Default, styles))
            {
                slider.AddToClassList(DEFAULT_SLIDER_STYLE_NAME);
            }

            if (showInputField)
            {
                // Q returns the first descendant TextField; the null-conditional calls skip
                // styling if the slider has none.
                TextField sliderText = slider.Q<TextField>();

                if (IsStyle(SliderStyles.Default, styles))
                {
                    sliderText?.AddToClassList(TEXT_FIELD_FANCY_STYLE_NAME);
                    sliderText?.AddToClassList(SLIDER_INPUT_FIELD_STYLE_NAME);
                }
            }

            if (!string.IsNullOrEmpty(unit))
            {
                // "unity-text-input" is the element name UI Toolkit gives a text field's inner
                // input, so the unit label appears inside the typed value box.
                var sliderTextInputField = slider.Q<VisualElement>("unity-text-input");
                var unitLabel = (labelFactory.CreateLabel(sliderTextInputField, unit));
                unitLabel.AddToClassList(UNIT_LABEL_STYLE_NAME);
            }

            // The parent is used without a null check here, unlike the inspector methods.
            parent.Add(slider);
            return slider;
        }

        /// <summary>
        /// The slider and its optional connector buttons share one horizontal row; no label is
        /// created, so the caller supplies any caption.
        /// </summary>
        public Slider CreateInspectorSlider(IReferenceProvider referenceProvider, UISignalConnectorFactory signalConnectorFactory, UILabelFactory labelFactory, VisualElement parent, float start, float end, bool showInputField, string unit = "", SignalConnector signalConnector = null)
        {
            var inspectorEntry = new VisualElement();
            inspectorEntry.style.flexDirection = FlexDirection.Row;
            inspectorEntry.AddToClassList(INSPECTOR_ENTRY_STYLE_NAME);

            parent?.Add(inspectorEntry);

            Slider slider = new Slider("", start, end);

            slider.showInputField = showInputField;
            slider.AddToClassList(INSPECTOR_SLIDER_STYLE_NAME);
            // Removing the built-in label drops its column, so the track uses the row's full
            // width.
            slider.labelElement.RemoveFromHierarchy();

            if (showInputField)
            {
                TextField sliderText = slider.Q<TextField>();

                sliderText?.AddToClassList(TEXT_FIELD_FANCY_STYLE_NAME);
                sliderText?.AddToClassList(SLIDER_INPUT_FIELD_STYLE_NAME);
            }

            if (!string.IsNullOrEmpty(unit))
            {
                var sliderTextInputField = slider.Q<VisualElement>("unity-text-input");
                var unitLabel = (labelFactory.CreateLabel(sliderTextInputField, unit));
                unitLabel.AddToClassList(UNIT_LABEL_STYLE_NAME);
            }

            inspectorEntry.Add(slider);

            // The connector buttons are appended after the slider, so they sit at the right end of
            // the row.
            if (signalConnector != null)
            {
                signalConnectorFactory.CreateSignalConnector(referenceProvider, inspectorEntry, signalConnector);
            }

            return slider;
        }

        /// <summary>
        /// A vertical column holding one row per axis; each row has an axis label followed by its
        /// slider, and the optional connectors are indexed by axis.
        /// </summary>
        public IUIVector3Slider CreateInspectorVector3Slider(IReferenceProvider referenceProvider, UILabelFactory labelFactory, UISignalConnectorFactory signalConnectorFactory, VisualElement parent, float start, float end, bool showInputField, string unit = "", SignalConnector[] signalConnectors = null)
        {
            var inspectorEntry = new VisualElement();
            inspectorEntry.style.flexDirection = FlexDirection.Column;
            inspectorEntry.AddToClassList(INSPECTOR_ENTRY_STYLE_NAME);

            parent?.Add(inspectorEntry);

            // All three sliders share the same range and receive the same styling in the loop
            // below.
            Slider[] sliders = new Slider[] { new Slider("", start, end), new Slider("", start, end), new Slider("", start, end) };

            foreach (var slider in sliders)
            {
                slider.showInputField = showInputField;
                slider.AddToClassList(INSPECTOR_SLIDER_STYLE_NAME);
                slider.labelElement.RemoveFromHierarchy();

                if (showInputField)
                {
                    TextField sliderText = slider.Q<TextField>();

                    sliderText?.AddToClassList(TEXT_FIELD_FANCY_STYLE_NAME);
                    sliderText?.AddToClassList(SLIDER_INPUT_FIELD_STYLE_NAME);
                }

                if (!string.IsNullOrEmpty(unit))
                {
                    var unitLabel = new Label(unit);
                    unitLabel.AddToClassList(UNIT_LABEL_STYLE_NAME);

                    //Add to container
                    slider.Children().ToArray()[0].Add(unitLabel);
                }
            }

            VisualElement[] containers = new VisualElement[] { new VisualElement(), new VisualElement(), new VisualElement() };
            string[] axisLabels = new string[] {"X", "Y", "Z"};

            for (int i = 0;i<containers.Length;i++)
            {
                var container = containers[i];
                container.style.flexDirection = FlexDirection.Row;

                // Each row shows the axis letter before its slider.
                Label axisLabel = labelFactory.CreateLabel(container, axisLabels[i], LabelStyles.Flat | LabelStyles.Black);
                axisLabel.AddToClassList(INSPECTOR_SLIDER_VECTOR3_LABEL_STYLE_NAME);
                container.Add(axisLabel);

                container.Add(sliders[i]);
                inspectorEntry.Add(container);

                // When the array is given it is indexed 0 to 2, so it needs three entries; a null
                // entry leaves that axis without a connector, placed in the column after its axis
                // row.
                if (signalConnectors != null && signalConnectors[i] != null)
                {
                    var signalConnector = signalConnectorFactory.CreateSignalConnector(referenceProvider, inspectorEntry, signalConnectors[i]);
                    inspectorEntry.Add(signalConnector.Root);
                }
            }

            // The result exposes the X, Y and Z sliders in array order along with the column as
            // its root.
            return new UIVector3Slider(sliders[0], sliders[1], sliders[2], inspectorEntry);
        }

        private bool IsStyle(SliderStyles checkStyle, SliderStyles styles)
        {
            return ((styles & checkStyle) != 0);
        }

        private const string INSPECTOR_SLIDER_STYLE_NAME = "slider-inspector";
        private const string DEFAULT_SLIDER_STYLE_NAME = "slider-default";
        private const string TEXT_FIELD_FANCY_STYLE_NAME = "text-field-fancy";
        private const string SLIDER_INPUT_FIELD_STYLE_NAME = "slider-default-input-field";
        private const string UNIT_LABEL_STYLE_NAME = "slider-unit-label";
        private const string INSPECTOR_ENTRY_STYLE_NAME = "data-component-inspector-entry";
        private const string INSPECTOR_SLIDER_VECTOR3_LABEL_STYLE_NAME = "slider-inspector-vector3-label";
    }
}
