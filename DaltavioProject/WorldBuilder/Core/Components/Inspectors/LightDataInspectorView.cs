/*
 * Builds the light inspector: a Point/Spot type dropdown, spot cone sliders shown only for spot
 * lights, then color, range, intensity and shadow controls. Changing the type clears the window
 * and calls this method again. The cone sliders then appear or disappear, and the two slider
 * fields are reassigned to the newly built controls. The inner and outer cone sliders are kept in
 * order by their callbacks, and the intensity slider shows a percentage that is scaled to and from
 * the light's own value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core.Components;
using WorldBuilder.Plugins;
using WorldBuilder.UI;
using WorldBuilder.Plugins.UI;

namespace WorldBuilder.Core.Components.Inspectors
{
    public class LightDataInspectorView : GenericDataComponentInspectorViewBase<LightData>
    {
        /// <summary>
        /// These are held as fields so that each cone callback can read and move the other slider.
        /// </summary>
        private Slider m_InnerSpotAngleSlider;
        private Slider m_OuterSpotAngleSlider;

        public LightDataInspectorView(Texture2D icon) : base(icon)
        {
        }

        protected override void CreateInspectorEntries(VisualElement window, IReferenceProvider referenceProvider, IUIElementFactory elementFactory, LightData instance)
        {
            List<string> choices = new List<string>();
            choices.Add(LightType.Point.ToString());
            choices.Add(LightType.Spot.ToString());
            // This stays 0 when the current type is neither Point nor Spot, so the dropdown then
            // shows Point.
            int defaultIndex = 0;

            for (int i = 0; i < choices.Count; i++)
            {
                if (choices[i] == instance.Type.ToString())
                {
                    defaultIndex = i;
                    break;
                }
            }

            var type = elementFactory.CreateInspectorDropdownField(window, "Light Type", choices, defaultIndex, "", "");

            type.RegisterValueChangedCallback((value) =>
            {
                // The chosen string is parsed back into LightType; it can only be one of the two
                // names built from that enum above.
                instance.ChangeLightType((LightType)System.Enum.Parse(typeof(LightType), value.newValue));
                window.Clear();
                CreateInspectorEntries(window, referenceProvider, elementFactory, instance);
            });

            if(instance.Type == LightType.Spot)
            {
                elementFactory.CreateLabel(window, "Inner Cone", LabelStyles.InspectorEntryTitleMedium);
                m_InnerSpotAngleSlider = elementFactory.CreateInspectorSlider(window, 0, 179, true, "°");
                m_InnerSpotAngleSlider.SetValueWithoutNotify(instance.InnerSpotAngle);

                m_InnerSpotAngleSlider.RegisterValueChangedCallback((evt) =>
                {
                    instance.ChangeInnerSpotAngle(evt.newValue);

                    // Keeps inner no larger than outer. With outer at 30 and inner dragged to 45,
                    // outer is set to 45. That assignment fires the outer callback, whose own
                    // check (45 < 45) fails, so the pair does not bounce back and forth.
                    if (evt.newValue > m_OuterSpotAngleSlider.value)
                    {
                        m_OuterSpotAngleSlider.value = evt.newValue;
                    }
                });

                elementFactory.CreateLabel(window, "Outer Cone", LabelStyles.InspectorEntryTitleMedium);
                m_OuterSpotAngleSlider = elementFactory.CreateInspectorSlider(window, 0, 179, true, "°");
                m_OuterSpotAngleSlider.SetValueWithoutNotify(instance.OuterSpotAngle);

                m_OuterSpotAngleSlider.RegisterValueChangedCallback((evt) =>
                {
                    instance.ChangeOuterSpotAngle(evt.newValue);

                    if (evt.newValue < m_InnerSpotAngleSlider.value)
                    {
                        m_InnerSpotAngleSlider.value = evt.newValue;
                    }
                });
            }

            elementFactory.CreateInspectorColorField(window, instance.Color, instance.ChangeColor, "Color");
            elementFactory.CreateInspectorFloatField(window, "Range", instance.Range, (oldValue, newValue) => instance.ChangeRange( newValue), "m", "", "", instance.RangeSignalConnector);

            float intensityMaxValue = 8f;
            elementFactory.CreateLabel(window, "Intensity", LabelStyles.InspectorEntryTitleMedium);
            var intensity = elementFactory.CreateInspectorSlider(window, 0, 200, true, "%", instance.IntensitySignalConnector);
            // Set before the callback is registered, so showing the stored intensity does not
            // write it back. With the maximum of 8, an intensity of 4 shows as 100 and a slider
            // value of 50 stores 2.
            intensity.value = (instance.Intensity / intensityMaxValue) * 200;
            intensity.RegisterValueChangedCallback((evt) =>
            {
                instance.ChangeIntensity((evt.newValue / 200f) * intensityMaxValue);
            });

            elementFactory.CreateLabel(window, "Shadows", LabelStyles.InspectorEntryTitleMedium);
            var isShadowsOn = elementFactory.CreateInspectorTabSelection(window);
            isShadowsOn.Add("on", () => instance.ChangeIsShadowEnabled(true));
            isShadowsOn.Add("off", () => instance.ChangeIsShadowEnabled(false));
            isShadowsOn.SelectNoNotify(instance.IsShadowEnabled ? 0 : 1);
        }
    }
}
