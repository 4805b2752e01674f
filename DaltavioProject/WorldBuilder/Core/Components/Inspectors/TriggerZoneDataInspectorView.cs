using WorldBuilder.Core.Signals;
using WorldBuilder.Modules;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;
using WorldBuilder.UI;

using System;
using UnityEngine;
using UnityEngine.UIElements;

using WorldBuilder.Core.Components;

namespace WorldBuilder.Core.Components.Inspectors
{
    /// <summary>
    /// Inspector view for trigger zone data.
    /// </summary>
    public class TriggerZoneDataInspectorView : GenericDataComponentInspectorViewBase<TriggerZoneData>
    {
        #region Properties

        /// <summary>
        /// Gets the type of data component for which the inspector is for.
        /// </summary>
        public override Type TypeOfDataComponent
        {
            get
            {
                // Reports TriggerZoneData as the component type this inspector serves.
                return typeof(TriggerZoneData);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TriggerZoneDataInspectorView"/> class.
        /// </summary>
        /// <param name="icon">Icon.</param>
        public TriggerZoneDataInspectorView(Texture2D icon) : base(icon)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates the inspector entries.
        /// </summary>
        /// <param name="window">Window.</param>
        /// <param name="referenceProvider">Reference provider.</param>
        /// <param name="elementFactory">Element factory.</param>
        /// <param name="instance">The <see cref="TComponent"/> instance.</param>
        protected override void CreateInspectorEntries(VisualElement window, IReferenceProvider referenceProvider, IUIElementFactory elementFactory, TriggerZoneData instance)
        {
            // If the window, factory or instance is null, no entries are added at all.
            if (window != null && elementFactory != null && instance != null)
            {
                // Size is stored as a factor and shown as a percentage. A width of 1.5 displays as
                // 150, and entering 50 stores 0.5, so the divide on write must mirror the multiply
                // on read.
                Vector3Field v2 = elementFactory.CreateInspectorVector3Field(window, "Size", new Vector3(instance.Width * 100, instance.Height * 100, instance.Depth * 100), (Vector3 oldValue, Vector3 newValue) => instance.ChangeSize(newValue / 100), "%");

                // Exposes the zone's object signal for connecting.
                elementFactory.CreateInspectorSignalConnector(window, instance.ObjectSignalConnector, "Object Signal");
            }
        }

        #endregion
    }
}
