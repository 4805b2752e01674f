/*
 * Inspector for plain image screens that adds no entries of its own. The override only calls the
 * base, so the panel shows just the shared screen settings while reporting ImageScreenData as the
 * component type it handles.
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
    public class ImageScreenDataInspectorView : ScreenDataInspectorView
    {
        public override System.Type TypeOfDataComponent
        {
            get
            {
                return typeof(ImageScreenData);
            }
        }

        public ImageScreenDataInspectorView(Texture2D icon) : base(icon)
        {
        }

        protected override void CreateInspectorEntries(VisualElement window, IReferenceProvider referenceProvider, IUIElementFactory elementFactory, ScreenData instance)
        {
            base.CreateInspectorEntries(window, referenceProvider, elementFactory, instance);
        }
    }
}
