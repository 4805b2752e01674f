/*
 * Maps pointer positions on the element to a Vector2 in 0..1. Pointer down captures the pointer
 * and sets the value, moves set it only while the pointer is captured, and pointer up releases it.
 * Each value passes through SetValueWithoutNotify, which clamps it and places the dragger.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    /// <summary>
    /// A field of two values in 0..1 picked on an area: x from left to right, y from bottom to top.
    /// Its child "dragger" marks the value.
    /// </summary>
    public class Slider2D : BaseField<Vector2>
    {
        private readonly VisualElement m_Dragger;

        public Slider2D() : base(null, null)
        {
            m_Dragger = new VisualElement { name = "dragger", pickingMode = PickingMode.Ignore };
            m_Dragger.style.position = Position.Absolute;
            Add(m_Dragger);

            RegisterCallback<PointerDownEvent>(evt =>
            {
                this.CapturePointer(evt.pointerId);
                SetValueFromPosition(evt.localPosition);
            });
            RegisterCallback<PointerMoveEvent>(evt =>
            {
                if (this.HasPointerCapture(evt.pointerId))
                {
                    SetValueFromPosition(evt.localPosition);
                }
            });
            RegisterCallback<PointerUpEvent>(evt => this.ReleasePointer(evt.pointerId));
        }

        public override void SetValueWithoutNotify(Vector2 newValue)
        {
            // Clamping keeps a drag past the edge in range: on a width of 200, x = 250 / 200 =
            // 1.25 becomes 1.
            newValue = new Vector2(Mathf.Clamp01(newValue.x), Mathf.Clamp01(newValue.y));
            base.SetValueWithoutNotify(newValue);
            m_Dragger.style.left = Length.Percent(newValue.x * 100f);
            m_Dragger.style.bottom = Length.Percent(newValue.y * 100f);
        }

        private void SetValueFromPosition(Vector2 position)
        {
            Rect area = layout;
            // Before layout the size is 0, and dividing by it would give infinity or NaN.
            if (area.width <= 0 || area.height <= 0)
            {
                return;
            }
            // y is flipped because local y grows downward: on a 200 x 100 area, the point (50, 25)
            // gives (0.25, 0.75).
            value = new Vector2(position.x / area.width, 1f - position.y / area.height);
        }
    }
}
