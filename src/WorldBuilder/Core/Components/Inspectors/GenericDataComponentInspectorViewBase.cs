/*
 * Adapts the untyped inspector entry point to a typed one for components of type T, and reports T
 * as the component type it handles.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;

namespace WorldBuilder.Core.Components.Inspectors
{
    /// <summary>An inspector view of the data component type T.</summary>
    public abstract class GenericDataComponentInspectorViewBase<T> : DataComponentInspectorViewBase where T : DataComponentBase
    {
        public override Type TypeOfDataComponent => typeof(T);

        protected GenericDataComponentInspectorViewBase(Texture2D icon) : base(icon)
        {
        }

        public sealed override void CreateInspectorEntries(VisualElement window, IReferenceProvider referenceProvider, IUIElementFactory elementFactory, DataComponentBase dataComponent)
        {
            // The cast throws if a component of another type is passed; sealing leaves subclasses
            // only the typed overload to implement.
            CreateInspectorEntries(window, referenceProvider, elementFactory, (T)dataComponent);
        }

        protected abstract void CreateInspectorEntries(VisualElement window, IReferenceProvider referenceProvider, IUIElementFactory elementFactory, T instance);
    }
}
