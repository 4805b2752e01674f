/*
 * Builds the shared inspector for screen objects: an object-type selection, grabbable-only
 * fly-back and gravity options, a screen-type selection, height and width fields, and a shadow
 * toggle. Changes that alter which entries exist (object type, fly-back, gravity) clear the window
 * and call the virtual CreateInspectorEntries again, so subclasses such as the image views also
 * redraw their own entries. A screen-type change does not rebuild; it only re-enables the stored
 * height and width fields through OnScreenTypeChanged. Those fields therefore refer to the
 * controls from the most recent build.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core.Components;
using WorldBuilder.Plugins;
using WorldBuilder.UI;
using WorldBuilder.Plugins.UI;

namespace WorldBuilder.Core.Components.Inspectors
{
    public class ScreenDataInspectorView : GenericDataComponentInspectorViewBase<ScreenData>
    {
        /// <summary>
        /// These are kept as fields so each size callback can refresh the other field, and so
        /// OnScreenTypeChanged can toggle them after a screen-type change.
        /// </summary>
        private FloatField m_HeightField = null;
        private FloatField m_WidthField = null;

        public ScreenDataInspectorView(Texture2D icon) : base(icon)
        {
        }

        protected override void CreateInspectorEntries(VisualElement window, IReferenceProvider referenceProvider, IUIElementFactory elementFactory, ScreenData instance)
        {
            // A null window, factory or instance leaves the panel empty instead of throwing.
            if (window == null || elementFactory == null || instance == null)
            {
                return;
            }
            elementFactory.CreateLabel(window, "Object Type", LabelStyles.InspectorEntryTitleMedium);
            var screenDataType = elementFactory.CreateInspectorTabSelection(window);

            var solidIcon = referenceProvider.IconProvider.GetIconByName("Solid");
            screenDataType.Add("#VISUAL_OBJECT_SOLID", solidIcon,
                () =>
                {
                    instance.ChangeScreenDataType(ScreenDataTypes.Solid);
                    // Clearing and then rebuilding lets the grabbable-only section appear or
                    // vanish to match the new type.
                    window.Clear();
                    CreateInspectorEntries(window, referenceProvider, elementFactory, instance);
                });

            var teleportIcon = referenceProvider.IconProvider.GetIconByName("Teleport");
            screenDataType.Add("#VISUAL_OBJECT_SOLID_AND_TELEPORT", teleportIcon,
                () =>
                {
                    instance.ChangeScreenDataType(ScreenDataTypes.SolidAndTeleport);
                    window.Clear();
                    CreateInspectorEntries(window, referenceProvider, elementFactory, instance);
                });

            var grabbableIcon = referenceProvider.IconProvider.GetIconByName("Grabbable");
            screenDataType.Add("#VISUAL_OBJECT_GRABBABLE", grabbableIcon,
                () =>
                {
                    instance.ChangeScreenDataType(ScreenDataTypes.Grabbable);
                    window.Clear();
                    CreateInspectorEntries(window, referenceProvider, elementFactory, instance);
                });

            // The enum's integer value is used as the tab index, so Solid, SolidAndTeleport and
            // Grabbable must keep the same order as the three Add calls above.
            screenDataType.SelectNoNotify((int)instance.ScreenDataType);

            if (instance.ScreenDataType == ScreenDataTypes.Grabbable)
            {
                elementFactory.CreateLabel(window, "Fly Back Options:", LabelStyles.BlackboardDescriptionLabel);

                // Toggling fly-back rebuilds the panel, so the delay and time fields below are
                // shown only while FlyBack is on.
                var flyBackToggle = elementFactory.CreateToggle(window, "Fly Back", instance.FlyBack, ToggleStyles.InspectorToggleMedium);
                flyBackToggle.RegisterValueChangedCallback(value =>
                {
                    instance.ToggleFlyBack(value.newValue);
                    window.Clear();
                    CreateInspectorEntries(window, referenceProvider, elementFactory, instance);
                });

                if (instance.FlyBack)
                {
                    elementFactory.CreateInspectorFloatField(window, "Fly back delay", instance.FlyBackDelay, (oldValue, newValue) => instance.ChangeFlyBackDelay(newValue));
                    elementFactory.CreateInspectorFloatField(window, "Fly back time", instance.FlyBackTime, (oldValue, newValue) => instance.ChangeFlyBackTime(newValue));
                }

                var gravityToggle = elementFactory.CreateToggle(window, "Has Gravity", instance.HasGravity, ToggleStyles.InspectorToggleMedium);
                gravityToggle.RegisterValueChangedCallback(value =>
                {
                    instance.SetGravity(value.newValue);
                    window.Clear();
                    CreateInspectorEntries(window, referenceProvider, elementFactory, instance);
                });


                elementFactory.CreateInspectorSignalConnector(window, instance.OnGrabSignalConnector, "Grabbed Signal");
            }

            elementFactory.CreateLabel(window, "Screen Type", LabelStyles.InspectorEntryTitleMedium);
            var screenType = elementFactory.CreateInspectorTabSelection(window);

            AddScreenTypeSelectionEntry(referenceProvider, screenType, instance, ScreenData.ScreenTypes.Fixed_Width, "#FIXED_WIDTH", "LockedWidth");
            AddScreenTypeSelectionEntry(referenceProvider, screenType, instance, ScreenData.ScreenTypes.Fixed_Height, "#FIXED_HEIGHT", "LockedHeight");
            AddScreenTypeSelectionEntry(referenceProvider, screenType, instance, ScreenData.ScreenTypes.Fixed_Width_And_Height, "#FIXED_WIDTH_AND_HEIGHT", "LockedWidthAndHeight");

            // Array.IndexOf finds the value's position in Enum.GetValues, which is ordered by
            // underlying value. That position matches the right tab only if the three entries
            // above were added in the same order as the enum's values.
            screenType.SelectNoNotify(Array.IndexOf(Enum.GetValues(typeof(ScreenData.ScreenTypes)), instance.ScreenType));

            // After the height change, the width field is reloaded from the instance, so any width
            // the instance derives from the new height is shown. m_WidthField is only assigned
            // below, so this callback relies on running after construction has finished.
            m_HeightField = elementFactory.CreateInspectorFloatFieldLocalized(window, "HEIGHT", instance.Height, (float x, float y) =>
              {
                  instance.ChangeHeight(y, false);
                  m_WidthField.value = instance.Width;
              }, "m");
            // Height is editable only when the screen type fixes height; with Fixed_Width it is
            // greyed out. Width below follows the mirror-image rule.
            if (instance.ScreenType == ScreenData.ScreenTypes.Fixed_Height || instance.ScreenType == ScreenData.ScreenTypes.Fixed_Width_And_Height)
            {
                m_HeightField.SetEnabled(true);
            }
            else
                m_HeightField.SetEnabled(false);

            m_WidthField = elementFactory.CreateInspectorFloatFieldLocalized(window, "WIDTH", instance.Width, (float x, float y) =>
            {
                instance.ChangeWidth(y, false);
                m_HeightField.value = instance.Height;
            }, "m");
            if (instance.ScreenType == ScreenData.ScreenTypes.Fixed_Width || instance.ScreenType == ScreenData.ScreenTypes.Fixed_Width_And_Height) m_WidthField.SetEnabled(true);
            else m_WidthField.SetEnabled(false);

            elementFactory.CreateLabel(window, "Has Shadow", LabelStyles.InspectorEntryTitleMedium);
            var shadowTabSelection = elementFactory.CreateInspectorTabSelection(window);
            shadowTabSelection.Add("On", () => instance.ChangeHasShadow(true));
            shadowTabSelection.Add("Off", () => instance.ChangeHasShadow(false));
            shadowTabSelection.SelectNoNotify(instance.HasShadow ? 0 : 1);
        }

        /// <summary>
        /// Applies the same enable rules used when the fields were built, without a rebuild.
        /// Fixed_Width enables only width, Fixed_Height enables only height, and
        /// Fixed_Width_And_Height enables both; any other value leaves both fields as they are.
        /// </summary>
        private void OnScreenTypeChanged(ScreenData.ScreenTypes value)
        {
            if (value == ScreenData.ScreenTypes.Fixed_Width)
            {
                m_HeightField.SetEnabled(false);
                m_WidthField.SetEnabled(true);
            }
            else if (value == ScreenData.ScreenTypes.Fixed_Height)
            {
                m_HeightField.SetEnabled(true);
                m_WidthField.SetEnabled(false);
            }
            else if (value == ScreenData.ScreenTypes.Fixed_Width_And_Height)
            {
                m_HeightField.SetEnabled(true);
                m_WidthField.SetEnabled(true);
            }
        }

        /// <summary>
        /// Adds one icon tab whose click stores the given screen type on the instance and then
        /// updates which size fields are editable. The icon is looked up by name from the reference
        /// provider's icon provider.
        /// </summary>
        private void AddScreenTypeSelectionEntry(IReferenceProvider referenceProvider, IUISelection selection, ScreenData instance, ScreenData.ScreenTypes screenType, string tooltipKey, string iconName)
        {
            var icon = referenceProvider.IconProvider.GetIconByName(iconName);
            selection.Add(tooltipKey, icon,
                () =>
                {
                    instance.ChangeScreenType(screenType);
                    OnScreenTypeChanged(screenType);
                });
        }
    }
}
