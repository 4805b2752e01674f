/*
 * Builds the inspector panel for a SnapFieldData component, drawing a different set of fields for
 * each snap field type. A tab row picks Zone, Asset or Object. Picking one changes the type and
 * then calls this method again, so the panel is rebuilt from scratch for the new type. Zone and
 * Asset get a behavior row, Asset gets an asset dropdown and, when filtering by tags, a tag
 * section, and Object gets an object dropdown. Every type then gets the center offset from the
 * sibling TransformData, a color, a hologram visibility toggle and an object signal connector.
 */
using WorldBuilder.AssetManagment;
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
    /// Inspector view for snap field data.
    /// </summary>
    public class SnapFieldDataInspectorView : GenericDataComponentInspectorViewBase<SnapFieldData>
    {
        #region Properties

        /// <summary>
        /// Gets the type of data component for which the inspector is for.
        /// </summary>
        public override Type TypeOfDataComponent
        {
            get
            {
                return typeof(SnapFieldData);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SnapFieldDataInspectorView"/> class.
        /// </summary>
        /// <param name="icon">Icon.</param>
        public SnapFieldDataInspectorView(Texture2D icon) : base(icon)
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
        protected override void CreateInspectorEntries(VisualElement window, IReferenceProvider referenceProvider, IUIElementFactory elementFactory, SnapFieldData instance)
        {
            // Nothing is drawn unless the window, factory and instance are all present.
            if(window != null && elementFactory != null && instance != null)
            {
                // The method is re-entered from the selection callbacks below, so the old entries
                // must be removed first or each rebuild would stack a second copy under the first.
                window.Clear();

                // Shared by all three tabs: it applies the new type and then rebuilds the whole
                // panel, because the set of fields below depends on SnapFieldType.
                Action<SnapFieldData.SnapFieldTypes> changeSnapFieldType = (SnapFieldData.SnapFieldTypes snapFieldType) => { instance.ChangeSnapFieldType(snapFieldType); CreateInspectorEntries(window, referenceProvider, elementFactory, instance); };
                IUISelection selection1 = elementFactory.CreateInspectorTabSelection(window);
                selection1.Add("Zone",   () => changeSnapFieldType.Invoke(SnapFieldData.SnapFieldTypes.Zone));
                selection1.Add("Asset",  () => changeSnapFieldType.Invoke(SnapFieldData.SnapFieldTypes.Asset));
                selection1.Add("Object", () => changeSnapFieldType.Invoke(SnapFieldData.SnapFieldTypes.Object));
                // The tab index is the enum's integer value, so the order of the Add calls must
                // match the enum order (Zone, Asset, Object). NoNotify marks the current tab
                // without running its callback, which would otherwise rebuild the panel again.
                selection1.SelectNoNotify((int)instance.SnapFieldType);

                // Objects are chosen directly, so the tag-based behavior row only applies to Zone
                // and Asset.
                if (instance.SnapFieldType != SnapFieldData.SnapFieldTypes.Object)
                {
                    // A behavior change also rebuilds, since the tag section below is shown or
                    // hidden by SnapBehavior.
                    Action<SnapFieldData.SnapBehaviors> changeBehavior = (SnapFieldData.SnapBehaviors behavior) => { instance.ChangeSnapBehavior(behavior); CreateInspectorEntries(window, referenceProvider, elementFactory, instance); };
                    IUISelection selection2 = elementFactory.CreateInspectorTabSelection(window);
                    selection2.Add("All",               () => changeBehavior.Invoke(SnapFieldData.SnapBehaviors.ALL));
                    selection2.Add("TagsEqual",         () => changeBehavior.Invoke(SnapFieldData.SnapBehaviors.TAGS_EQUAL));
                    selection2.Add("TagsAny",           () => changeBehavior.Invoke(SnapFieldData.SnapBehaviors.TAGS_ANY));
                    selection2.Add("TagsContainedIn",   () => changeBehavior.Invoke(SnapFieldData.SnapBehaviors.TAGS_CONTAINIED_IN));
                    // As with the type row, the index relies on ALL, TAGS_EQUAL, TAGS_ANY and
                    // TAGS_CONTAINIED_IN having the values 0 to 3 in this order.
                    selection2.SelectNoNotify((int)instance.SnapBehavior);
                }

                if (instance.SnapFieldType == SnapFieldData.SnapFieldTypes.Asset)
                {
                    // The parse result is ignored; a missing or malformed AssetGuid leaves guid as
                    // Guid.Empty, so the dropdown opens with no asset selected.
                    Guid.TryParse(instance.AssetGuid, out Guid guid);
                    // Clearing the dropdown passes a null asset, which is stored as Guid.Empty.
                    // Unlike the tabs, this change does not rebuild the panel.
                    elementFactory.CreateInspectorAssetSelectionDropdownField(window, AssetTypes.SYSTEM_PREFAB, "Asset", guid, (Asset asset) => { if (asset != null) { instance.ChangeAssetGuid(asset.MetaData.Id); } else { instance.ChangeAssetGuid(Guid.Empty); } }, true, "None");

                    // Tags are only edited when the behavior compares them; with ALL every
                    // candidate matches and no tags are needed.
                    if (instance.SnapBehavior != SnapFieldData.SnapBehaviors.ALL)
                    {
                        elementFactory.CreateTagSection(window, instance.Tags);
                    }
                }

                if (instance.SnapFieldType == SnapFieldData.SnapFieldTypes.Object)
                {
                    // Same fallback as for assets: an unparsable ObjectGuid shows as no selection.
                    Guid.TryParse(instance.ObjectGuid, out Guid guid);
                    // Only VisualObjectData objects are offered, and clearing the selection stores
                    // Guid.Empty.
                    elementFactory.CreateInspectorObjectSelectionDropdownField(window, "Object", guid, typeof(VisualObjectData), (ObjectIdentifierData obj) => instance.ChangeObjectGuid(obj != null ? obj.Guid : Guid.Empty), true, "None");
                }

                // The center offset is stored on a TransformData on the same GameObject, not on
                // SnapFieldData, so that component must exist there.
                TransformData transformData = instance.gameObject.GetComponent<TransformData>();
                elementFactory.CreateInspectorVector3Field(window, "Center", transformData.CenterOffset, (Vector3 oldValue, Vector3 newValue) => transformData.ChangeCenterOffset(newValue), "m");
                elementFactory.CreateInspectorColorField(window, instance.Color, instance.ChangeZoneColor, "Color");

                elementFactory.CreateLabel(window, "Hologram");
                IUISelection selection3 = elementFactory.CreateInspectorTabSelection(window);
                // Index 0 shows the hologram and index 1 hides it; the selection below depends on
                // this order.
                selection3.Add(null, referenceProvider.IconProvider.GetIconByName("Visible"), () => instance.ChangeShowHologram(true));
                selection3.Add(null, referenceProvider.IconProvider.GetIconByName("Hidden"), () => instance.ChangeShowHologram(false));
                selection3.SelectNoNotify(instance.ShowHologram ? 0 : 1);

                elementFactory.CreateInspectorSignalConnector(window, instance.ObjectSignalConnector, "Object Signal");
            }
        }

        #endregion
    }
}
