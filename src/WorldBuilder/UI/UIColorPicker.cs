/*
 * Runs a modal color-picker window in which a 2D saturation/value pad, a hue strip, RGB or HSV
 * sliders, an inverted alpha slider and a hex text field all edit one color held as hue,
 * saturation, value and alpha. Each control's change handler writes those four values and then
 * calls OnColorChanged, which rebuilds the color and pushes it back into the other controls
 * without raising their change events, so handlers never trigger each other. Each edit is also
 * sent live to the external color field, the optional callback and the preview field.
 * SetExternalColorField records the color that Cancel restores, and Show creates the textures,
 * positions the window and displays it.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;
using UnityEngine;
using WorldBuilder.Plugins;

namespace WorldBuilder.UI
{
    public class UIColorPicker : IUIColorPicker
    {
        /// <summary>
        /// Supplies the reference resolution that Show uses to keep the window inside the screen
        /// height.
        /// </summary>
        IReferenceProvider m_ReferenceProvider;

        enum ColorSlidersMode
        {
            rgb,
            hsv
        }

        /// <summary>
        /// Sliders work on a 0 to 100 scale, while the stored channels are 0 to 1.
        /// </summary>
        const float sliderScale = 100f;


        VisualElement m_Window;

        /// <summary>
        /// Color captured by SetExternalColorField; Cancel restores it.
        /// </summary>
        Color m_OldColor = Color.white;
        Color m_NewColor = Color.white;

        /// <summary>
        /// Hue, saturation, value and alpha, each 0 to 1, are the state every control is refreshed
        /// from.
        /// </summary>
        float m_H;
        float m_S;
        float m_V;
        float m_A;

        Slider m_RSlider;
        Slider m_GSlider;
        Slider m_BSlider;
        Slider m_HSlider;
        Slider m_SSlider;
        Slider m_VSlider;
        Slider m_ASlider;

        Slider2D m_GradientSlider;
        Slider m_HueSlider;

        VisualElement m_GradientSliderDragger;
        VisualElement m_HueSliderDragger;

        Texture2D m_GradientTexture;
        Texture2D m_HueSliderTexture;

        Button m_CloseButton;
        Button m_CancelButton;

        IUIColorField m_ExternalColorField;

        Action<Color> m_Callback;
        IUIColorField m_OldColorField;
        IUIColorField m_NewColorField;

        TextField m_HexField;

        const float WINDOW_WIDTH = 400f;
        const float WINDOW_HEIGHT = 662f;
        /// <summary>
        /// Extra displacement added in Show to the position derived from the external field's
        /// button.
        /// </summary>
        Vector2 m_WindowOffset = Vector2.zero;

        VisualElement m_BlockingLayer;

        ColorSlidersMode m_ColorSlidersMode;

        public UIColorPicker(IReferenceProvider referenceProvider, VisualElement window, VisualElement blockingLayer, Slider2D gradientSlider, Slider hueSlider, Slider[] sliders, TextField hexField, IUISelection selection, Button cancelButton, Button closeButton, IUIColorField newColorField, IUIColorField oldColorField, Action<Color> callback = null)
        {
            m_ReferenceProvider = referenceProvider;
            m_Window = window;
            m_BlockingLayer = blockingLayer;
            // Mouse-downs that bubble up to the blocking layer (clicks outside the window) close
            // it and keep the current color.
            m_BlockingLayer.RegisterCallback<MouseDownEvent>((evt) =>
            {
                if (evt.propagationPhase == PropagationPhase.BubbleUp)
                {
                    CloseWindow();
                }
            }, TrickleDown.NoTrickleDown);

            m_BlockingLayer.RegisterCallback<KeyDownEvent>((evt) =>
            {
                if (evt.keyCode == KeyCode.Escape)
                {
                    CloseWindow();
                }
            }, TrickleDown.NoTrickleDown);

            m_GradientSlider = gradientSlider;
            m_GradientSliderDragger = gradientSlider.Q("dragger");
            m_HueSlider = hueSlider;
            m_HueSliderDragger = hueSlider.Q("unity-dragger");

            // The slider array must hold at least seven entries in the order R, G, B, H, S, V, A.
            m_RSlider = sliders[0];
            m_GSlider = sliders[1];
            m_BSlider = sliders[2];

            m_HSlider = sliders[3];
            m_SSlider = sliders[4];
            m_VSlider = sliders[5];

            m_ASlider = sliders[6];

            m_RSlider.RegisterValueChangedCallback((ev) => { SetColorFromRSlider(ev.newValue); });
            m_GSlider.RegisterValueChangedCallback((ev) => { SetColorFromGSlider(ev.newValue); });
            m_BSlider.RegisterValueChangedCallback((ev) => { SetColorFromBSlider(ev.newValue); });

            m_HSlider.RegisterValueChangedCallback((ev) => { SetColorFromHSlider(ev.newValue); });
            m_SSlider.RegisterValueChangedCallback((ev) => { SetColorFromSSlider(ev.newValue); });
            m_VSlider.RegisterValueChangedCallback((ev) => { SetColorFromVSlider(ev.newValue); });

            m_ASlider.RegisterValueChangedCallback((ev) => { SetAlphaValueFromASlider(ev.newValue); });

            m_HueSlider.RegisterValueChangedCallback((ev) => { SetColorFromHueSlider(ev); });
            m_GradientSlider.RegisterValueChangedCallback((ev) => { SetColorFromGradientSlider(ev); });


            // RGB and HSV sliders share the space; only the selected set is visible, and the mode
            // decides which hidden set still gets refreshed.
            selection.Add("RGB", () => { ShowRGBSliders(true); m_ColorSlidersMode = ColorSlidersMode.rgb; }, () => { ShowRGBSliders(false); }, false);
            selection.Add("HSV", () => { ShowHSVSliders(true); m_ColorSlidersMode = ColorSlidersMode.hsv; }, () => { ShowHSVSliders(false); }, false);
            // Visibility is also set directly so the RGB layout is right before any selection
            // callback runs.
            selection.Select(0);
            ShowRGBSliders(true);
            ShowHSVSliders(false);

            m_HexField = hexField;
            m_HexField.RegisterValueChangedCallback((ev) => { SetColourFromHexField(ev.newValue); });

            m_CloseButton = closeButton;
            m_CloseButton.clicked += CloseWindow;

            m_CancelButton = cancelButton;
            // Cancel pushes the old color out before the window is hidden; Close simply hides and
            // keeps what was already sent.
            m_CancelButton.clicked += () => { Cancel(); CloseWindow(); };

            m_Callback = callback;

            m_OldColorField = oldColorField;
            m_NewColorField = newColorField;

            // Hidden until Show is called.
            m_Window.style.display = DisplayStyle.None;
        }

        public void Show(Color color)
        {
            // Passing true for every flag, including the HSV sliders, fills every control
            // regardless of the current slider mode.
            Color.RGBToHSV(color, out m_H, out m_S, out m_V);
            m_A = color.a;
            CreateTextures();
            OnColorChanged(true, true, true, true, true);

            // Alpha slider is inverted: alpha 1 gives 0 and alpha 0.25 gives 75.
            m_ASlider.SetValueWithoutNotify((1f - m_A) * sliderScale);
            // Assigning value rather than using SetValueWithoutNotify means a changed string can
            // reach SetColourFromHexField.
            m_HexField.value = "#" + ColorUtility.ToHtmlStringRGBA(color);

            if (m_ExternalColorField != null && m_Window != null)
            {
                // Places the window's left edge one window width left of the field's button;
                // positioning is skipped when no external field has been set.
                var offset = m_ExternalColorField.Button.worldBound.position - new Vector2(WINDOW_WIDTH, 0) + m_WindowOffset;
                // Keeps the bottom inside the reference height with a 15 unit margin: for height
                // 1080 and y 600, 600+662 exceeds 1080, so y becomes 1080-15-662 = 403.
                if (offset.y + WINDOW_HEIGHT >= m_ReferenceProvider.ReferenceResolution.y)
                {
                    offset.y = m_ReferenceProvider.ReferenceResolution.y - 15 - WINDOW_HEIGHT;
                }
                m_Window.transform.position = offset;
            }

            if (m_BlockingLayer != null)
            {
                m_BlockingLayer.style.display = DisplayStyle.Flex;
                m_BlockingLayer.BringToFront();
            }

            m_Window.style.display = DisplayStyle.Flex;
            m_Window.BringToFront();
        }

        /// <summary>
        /// Call before Show: it records the color that Cancel restores and lets Show place the
        /// window next to this field.
        /// </summary>
        public void SetExternalColorField(IUIColorField colorField)
        {
            m_ExternalColorField = colorField;

            m_OldColor = m_ExternalColorField.GetColor();
            m_OldColorField.ChangeColor(m_OldColor);

            m_NewColor = m_OldColor;
            m_NewColorField.ChangeColor(m_NewColor);


        }

        public void SetWindowOffset(Vector2 offset)
        {
            m_WindowOffset = offset;
        }

        /// <summary>
        /// The blocking layer is re-added before the window so the window sits above it in the new
        /// parent; both elements must already have a parent.
        /// </summary>
        public void SetParent(VisualElement newParent)
        {
            if (m_BlockingLayer != null)
            {
                m_BlockingLayer.parent.Remove(m_BlockingLayer);
                newParent.Add(m_BlockingLayer);
            }
            if (m_Window != null)
            {
                m_Window.parent.Remove(m_Window);
                newParent.Add(m_Window);
            }
        }

        void CloseWindow()
        {
            if (m_Window == null)
            {
                return;
            }
            m_Window.style.display = DisplayStyle.None;
            if (m_BlockingLayer != null)
            {
                m_BlockingLayer.style.display = DisplayStyle.None;
            }
        }

        /// <summary>
        /// Resends the old color to the same targets OnColorChanged notifies, apart from the
        /// preview field.
        /// </summary>
        void Cancel()
        {
            m_NewColor = m_OldColor;

            if (m_ExternalColorField != null)
            {
                m_ExternalColorField.ChangeColor(m_NewColor);
            }

            if (m_Callback != null)
            {
                m_Callback(m_NewColor);
            }
        }

        void ShowRGBSliders(bool value)
        {
            if (value)
            {
                m_RSlider.style.display = DisplayStyle.Flex;
                m_GSlider.style.display = DisplayStyle.Flex;
                m_BSlider.style.display = DisplayStyle.Flex;
            }
            else
            {
                m_RSlider.style.display = DisplayStyle.None;
                m_GSlider.style.display = DisplayStyle.None;
                m_BSlider.style.display = DisplayStyle.None;
            }
        }
        void ShowHSVSliders(bool value)
        {
            if (value)
            {
                m_HSlider.style.display = DisplayStyle.Flex;
                m_SSlider.style.display = DisplayStyle.Flex;
                m_VSlider.style.display = DisplayStyle.Flex;
            }
            else
            {
                m_HSlider.style.display = DisplayStyle.None;
                m_SSlider.style.display = DisplayStyle.None;
                m_VSlider.style.display = DisplayStyle.None;
            }
        }

        /// <summary>
        /// Pad x is saturation and y is value; the gradient is not refreshed because hue is
        /// unchanged and the pad is the control being dragged.
        /// </summary>
        void SetColorFromGradientSlider(ChangeEvent<Vector2> ev)
        {
            m_S = ev.newValue.x;
            m_V = ev.newValue.y;
            OnColorChanged(false, false, true, true, true);
        }

        /// <summary>
        /// The hue strip works in degrees, so 180 gives a hue of 0.5; the gradient is redrawn for
        /// the new hue.
        /// </summary>
        void SetColorFromHueSlider(ChangeEvent<float> ev)
        {
            m_H = ev.newValue / 360f;
            OnColorChanged(false, true, true);
            if (m_ColorSlidersMode == ColorSlidersMode.hsv)
            {
                // In HSV mode OnColorChanged skips the HSV sliders, so H is synced here: 0.5
                // becomes 50.
                m_HSlider.SetValueWithoutNotify(sliderScale * Round(m_H, 3));
            }
        }

        /// <summary>
        /// Rebuilds RGB from the stored HSV, swaps in one channel (slider 50 gives 0.5) and
        /// converts back, so HSV remains the only stored form.
        /// </summary>
        void SetColorFromRSlider(float value)
        {
            var c = Color.HSVToRGB(m_H, m_S, m_V);
            c.r = value / sliderScale;
            Color.RGBToHSV(c, out m_H, out m_S, out m_V);
            OnColorChanged(true, true, true);
        }
        void SetColorFromGSlider(float value)
        {
            var c = Color.HSVToRGB(m_H, m_S, m_V);
            c.g = value / sliderScale;
            Color.RGBToHSV(c, out m_H, out m_S, out m_V);
            OnColorChanged(true, true, true);
        }
        void SetColorFromBSlider(float value)
        {
            var c = Color.HSVToRGB(m_H, m_S, m_V);
            c.b = value / sliderScale;
            Color.RGBToHSV(c, out m_H, out m_S, out m_V);
            OnColorChanged(true, true, true);
        }

        /// <summary>
        /// H slider 25 gives hue 0.25, and in HSV mode the hue strip is moved to 90 degrees.
        /// </summary>
        void SetColorFromHSlider(float value)
        {
            m_H = value / sliderScale;
            OnColorChanged(true, true, true);
            if (m_ColorSlidersMode == ColorSlidersMode.hsv)
            {
                m_HueSlider.SetValueWithoutNotify(360f * Round(m_H, 3));
            }
        }
        void SetColorFromSSlider(float value)
        {
            m_S = value / sliderScale;
            OnColorChanged(true, true, true);
        }
        void SetColorFromVSlider(float value)
        {
            m_V = value / sliderScale;
            OnColorChanged(true, true, true);
        }

        void SetAlphaValueFromASlider(float value)
        {
            // Inverts the slider: 75 gives alpha 0.25.
            m_A = 1f - (value / sliderScale);
            OnAlphaValueChanged(true);
        }

        /// <summary>
        /// Rebuilds the color from hue, saturation, value and alpha, updates the controls selected
        /// by the flags, then notifies the external field, callback and preview.
        /// </summary>
        void OnColorChanged(bool updateHue, bool updateGradient, bool updateHexField, bool updateColorSliders = true, bool updateHSVSliders = false)
        {
            m_NewColor = Color.HSVToRGB(m_H, m_S, m_V);
            m_NewColor.a = m_A;

            if (updateColorSliders)
            {
                // Hue strip handle shows the pure hue at full saturation and value; the pad handle
                // shows the current color.
                m_HueSliderDragger.style.backgroundColor = Color.HSVToRGB(m_H, 1f, 1f);
                m_GradientSliderDragger.style.backgroundColor = m_NewColor;

                // Values are rounded to three decimals before scaling, so a red of 0.12345 shows
                // as 12.3.
                m_RSlider.SetValueWithoutNotify(sliderScale * Round(m_NewColor.r, 3));
                m_GSlider.SetValueWithoutNotify(sliderScale * Round(m_NewColor.g, 3));
                m_BSlider.SetValueWithoutNotify(sliderScale * Round(m_NewColor.b, 3));
                // HSV sliders are refreshed when in RGB mode, where they are hidden, or when
                // forced; in HSV mode their own handlers set them.
                if (m_ColorSlidersMode == ColorSlidersMode.rgb | updateHSVSliders)
                {
                    m_HSlider.SetValueWithoutNotify(sliderScale * Round(m_H, 3));
                    m_SSlider.SetValueWithoutNotify(sliderScale * Round(m_S, 3));
                    m_VSlider.SetValueWithoutNotify(sliderScale * Round(m_V, 3));
                }
            }

            // In HSV mode the hue strip is synced by SetColorFromHSlider instead.
            if (updateHue && m_ColorSlidersMode == ColorSlidersMode.rgb)
            {
                m_HueSlider.SetValueWithoutNotify(m_H * 360f);
            }

            if (updateGradient)
            {
                // The texture depends only on hue, but it is redrawn whenever the gradient is
                // asked to update.
                UpdateGradientTexture();
                m_GradientSlider.SetValueWithoutNotify(new Vector2(m_S, m_V));
            }

            if (updateHexField)
            {
                m_HexField.SetValueWithoutNotify("#" + ColorUtility.ToHtmlStringRGBA(m_NewColor));
            }

            if (m_ExternalColorField != null)
            {
                m_ExternalColorField.ChangeColor(m_NewColor);
            }
            if (m_Callback != null)
            {
                m_Callback(m_NewColor);
            }

            m_NewColorField.ChangeColor(m_NewColor);

        }

        /// <summary>
        /// Only alpha changed, so sliders, hue strip and pad are left alone; the color is still
        /// rebuilt and sent out.
        /// </summary>
        void OnAlphaValueChanged(bool updateHexField)
        {
            OnColorChanged(false, false, updateHexField, updateColorSliders: false);
        }


        /// <summary>
        /// Fresh textures are made on each Show; the hue strip is drawn here, and the gradient is
        /// drawn by the OnColorChanged call that follows.
        /// </summary>
        void CreateTextures()
        {
            m_GradientTexture = new Texture2D(64, 64, TextureFormat.RGB24, false);
            m_GradientTexture.filterMode = FilterMode.Point;
            m_GradientTexture.hideFlags = HideFlags.HideAndDontSave;
            m_GradientSlider.style.backgroundImage = m_GradientTexture;

            m_HueSliderTexture = new Texture2D(1, 64, TextureFormat.RGB24, false);
            m_HueSliderTexture.filterMode = FilterMode.Point;
            m_HueSliderTexture.hideFlags = HideFlags.HideAndDontSave;
            m_HueSlider.style.backgroundImage = m_HueSliderTexture;

            UpdateHueSliderTexture();
        }

        void UpdateHueSliderTexture()
        {
            if (m_HueSliderTexture == null)
            {
                return;
            }

            var h = m_HueSliderTexture.height;
            for (int i = 0; i < h; i++)
            {
                // Row i gets hue i/63, so row 0 and row 63 are both hue 0 and 1, the two ends of
                // the circle.
                m_HueSliderTexture.SetPixel(0, i, Color.HSVToRGB((float)i / (m_HueSliderTexture.height - 1), 1, 1));
            }
            m_HueSliderTexture.Apply();

            m_HueSlider.MarkDirtyRepaint();
        }

        void UpdateGradientTexture()
        {
            if (m_GradientTexture == null)
            {
                return;
            }

            var x = m_GradientTexture.width;
            var y = m_GradientTexture.height;
            var colors = new Color[x * y];
            for (int i = 0; i < x; i++)
            {
                for (int j = 0; j < y; j++)
                {
                    // SetPixels reads rows upward from the bottom, so i is the row and sets value,
                    // while j is the column and sets saturation, matching pad x and y; dividing by
                    // 64 makes the top row reach 63/64. The index i*x+j works only because the
                    // texture is square.
                    colors[i * x + j] = Color.HSVToRGB(m_H, (float)j / m_GradientTexture.height, (float)i / m_GradientTexture.width);
                }
            }
            m_GradientTexture.SetPixels(colors, 0);
            m_GradientTexture.Apply();

            m_GradientSlider.MarkDirtyRepaint();
        }

        /// <summary>
        /// With 3 digits the factor is 1000: 0.4567 becomes 456.7, rounds to 457, and gives 0.457.
        /// </summary>
        static float Round(float value, int digits)
        {
            var mult = Mathf.Pow(10.0f, (float)digits);
            return Mathf.Round(value * mult) / mult;
        }

        void SetColourFromHexField(string hexCode)
        {
            // Partial or malformed text is ignored, so typing part of a code changes nothing.
            if (!IsValidHexCode(hexCode))
            {
                return;
            }

            var color = HexToColor(hexCode);
            Color.RGBToHSV(color, out m_H, out m_S, out m_V);
            m_A = color.a;
            // The hex field is not rewritten, so the user's text, including its prefix, is not
            // replaced while typing.
            OnColorChanged(true, true, false);
            OnAlphaValueChanged(false);
        }

        bool IsValidHexCode(string hex)
        {
            // Accepts "#", "0x" or no prefix, followed by exactly 6 or 8 hex digits.
            if (hex.StartsWith("#"))
            {
                if (hex.Length != 7 && hex.Length != 9)
                {
                    return false;
                }
                for (int i = 1; i < hex.Length; i++)
                {
                    char c = hex[i];
                    if (!IsHexDigit(c))
                    {
                        return false;
                    }
                }
            }
            else if (hex.StartsWith("0x"))
            {
                if (hex.Length != 8 && hex.Length != 10)
                {
                    return false;
                }
                for (int i = 2; i < hex.Length; i++)
                {
                    char c = hex[i];
                    if (!IsHexDigit(c))
                    {
                        return false;
                    }
                }
            }
            else
            {
                if (hex.Length != 6 && hex.Length != 8)
                {
                    return false;
                }
                for (int i = 0; i < hex.Length; i++)
                {
                    char c = hex[i];
                    if (!IsHexDigit(c))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Only ASCII 0-9, a-f and A-F count.
        /// </summary>
        bool IsHexDigit(char c)
        {
            return (c >= '0' && c <= '9') ||
                   (c >= 'a' && c <= 'f') ||
                   (c >= 'A' && c <= 'F');
        }

        /// <summary>
        /// Expects input already passed by IsValidHexCode; after the prefix is removed, digit pairs
        /// give red, green, blue and optional alpha.
        /// </summary>
        Color HexToColor(string hex)
        {
            hex = hex.Replace("0x", "");
            hex = hex.Replace("#", "");
            byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            byte a;
            if (hex.Length == 8)
            {
                a = byte.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
            }
            else
            {
                // Without alpha digits the current alpha is kept, quantised to a byte: 0.5 becomes
                // 127 and then about 0.498.
                a = (byte)(m_A * 255);
            }
            return new Color((float)r / 255, (float)g / 255, (float)b / 255, (float)a / 255);
        }
    }
}
