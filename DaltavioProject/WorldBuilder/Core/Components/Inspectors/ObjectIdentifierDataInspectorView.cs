/*
 * Builds the identity panel for an object. It shows the GUID string as a read-only label, an
 * editable name field whose new value goes to the instance's ChangeName, and a tag section built
 * from the instance's Tags.
 */
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core.Components;
using WorldBuilder.Plugins;
using WorldBuilder.UI;
using WorldBuilder.Plugins.UI;

namespace WorldBuilder.Core.Components.Inspectors
{
    public class ObjectIdentifierDataInspectorView : GenericDataComponentInspectorViewBase<ObjectIdentifierData>
    {
        public ObjectIdentifierDataInspectorView(Texture2D icon) : base(icon)
        {
        }

        protected override void CreateInspectorEntries(VisualElement window, IReferenceProvider referenceProvider, IUIElementFactory elementFactory, ObjectIdentifierData instance)
        {
            elementFactory.CreateLabel(window, "ID", LabelStyles.InspectorEntryTitleMedium);
            elementFactory.CreateLabel(window, instance.GuidString, LabelStyles.InspectorEntryTitleMedium);

            elementFactory.CreateInspectorTextField(window, "Name", instance.Name, (oldValue, newValue) => ChangeName(instance, newValue));

            elementFactory.CreateLabel(window, "Tags", LabelStyles.InspectorEntryTitleMedium);
            elementFactory.CreateInspectorTagSection(window, instance.Tags);
        }

        /// <summary>
        /// Forwards only the new name; the old value from the text field callback is dropped before
        /// it reaches the instance.
        /// </summary>
        private void ChangeName(ObjectIdentifierData instance, string newName)
        {
            instance.ChangeName(newName);
        }
    }
}
