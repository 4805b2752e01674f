using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;

using UnityEngine;
using UnityEngine.UIElements;


namespace WorldBuilder.Core.Components.Inspectors
{
    /// <summary>
    /// Inspector view for transform data.
    /// </summary>
    public class TransformDataInspectorView : GenericDataComponentInspectorViewBase<TransformData>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TransformDataInspectorView"/> class.
        /// </summary>
        /// <param name="icon">Icon.</param>
        public TransformDataInspectorView(Texture2D icon) : base(icon)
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
        protected override void CreateInspectorEntries(VisualElement window, IReferenceProvider referenceProvider, IUIElementFactory elementFactory, TransformData instance)
        {
            // Each callback ignores the old value and passes only the new one to the matching
            // Change method. The last argument is the unit label shown beside the field, metres
            // here.
            elementFactory.CreateInspectorVector3Field(window, "Position", instance.WorldPosition, (Vector3 oldValue, Vector3 newVAlue) => instance.ChangePosition(newVAlue), "m");
            elementFactory.CreateInspectorVector3Field(window, "Center Offset", instance.CenterOffset, (Vector3 oldValue, Vector3 newVAlue) => instance.ChangeCenterOffset(newVAlue), "m");
            // Rotation is edited as a Vector3 whose unit label is degrees.
            elementFactory.CreateInspectorVector3Field(window, "Rotation", instance.Rotation, (Vector3 oldValue, Vector3 newVAlue) => instance.ChangeRotation(newVAlue), "°");
            // Scale gets an empty unit label.
            elementFactory.CreateInspectorVector3Field(window, "Scale", instance.Scale, (Vector3 oldValue, Vector3 newVAlue) => instance.ChangeScale(newVAlue), "");
        }

        #endregion
    }
}
