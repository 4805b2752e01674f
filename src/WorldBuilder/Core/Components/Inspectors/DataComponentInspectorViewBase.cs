using System;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;

namespace WorldBuilder.Core.Components.Inspectors
{
    /// <summary>The inspector view of one kind of data component: its icon and the entries it builds for a component.
    /// Views are registered with the inspector controller (by the StandardInspectorViews plugin).</summary>
    public abstract class DataComponentInspectorViewBase
    {
        private readonly Texture2D m_Icon;

        public Texture2D Icon => m_Icon;

        /// <summary>The type of data component this view shows.</summary>
        public abstract Type TypeOfDataComponent { get; }

        protected DataComponentInspectorViewBase(Texture2D icon)
        {
            m_Icon = icon;
        }

        /// <summary>
        /// Callers must pass a component of TypeOfDataComponent; the generic base casts to it
        /// without a check.
        /// </summary>
        public abstract void CreateInspectorEntries(VisualElement window, IReferenceProvider referenceProvider, IUIElementFactory elementFactory, DataComponentBase dataComponent);
    }
}
