using WorldBuilder.Core.Signals;
using WorldBuilder.Modules;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;
using WorldBuilder.UI;

using UnityEngine;
using UnityEngine.UIElements;


namespace WorldBuilder.Core.Components.Inspectors
{
    /// <summary>
    /// Inspector view for visibility data.
    /// </summary>
    public class VisibilityDataInspectorView : GenericDataComponentInspectorViewBase<VisibilityData>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VisibilityDataInspectorView"/> class.
        /// </summary>
        /// <param name="icon">Icon.</param>
        public VisibilityDataInspectorView(Texture2D icon) : base(icon)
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
        protected override void CreateInspectorEntries(VisualElement window, IReferenceProvider referenceProvider, IUIElementFactory elementFactory, VisibilityData instance)
        {
            // Visibility
            elementFactory.CreateLabel(window, "Visibility");
            IUISelection selection1 = elementFactory.CreateInspectorTabSelection(window, false, "", instance.IsVisibleSignalConnector);
            // The order of Add defines the indices: Visible is 0 and Hidden is 1. The initial
            // selection below depends on this order.
            selection1.Add(null, referenceProvider.IconProvider.GetIconByName("Visible"), () => instance.ChangeVisibility(true));
            selection1.Add(null, referenceProvider.IconProvider.GetIconByName("Hidden"), () => instance.ChangeVisibility(false));
            // Selecting without notification shows the current state without calling
            // ChangeVisibility when the inspector opens.
            selection1.SelectNoNotify(instance.IsVisible ? 0 : 1);
        }

        #endregion
    }
}
