/*
 * Builds the inspector for a VisualObjectData. A tab row chooses the object type; each choice
 * stores the type, clears the window and calls this method again, so type-specific fields appear
 * or vanish. Only the grabbable type adds fly-back settings, a gravity toggle and a grab signal,
 * and the fly-back toggle itself rebuilds the panel so its delay and time fields follow it. An
 * Expose button opens a popup for the instance's children. Last comes a material dropdown whose
 * callback finds its target through the m_Instance field and defers the change until an unloaded
 * material asset has finished loading.
 */
using WorldBuilder.Core.Components;
using WorldBuilder.Core.Systems;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;
using WorldBuilder.UI;

using Unity.Profiling;

using System;
using UnityEngine;
using UnityEngine.UIElements;

using WorldBuilder.Core.Components.Inspectors.Helper;
using WorldBuilder.Signals;
using WorldBuilder.AssetManagment;

namespace WorldBuilder.Core.Components.Inspectors
{
    /// <summary>
    /// Inspector view for visual object data.
    /// </summary>
    public class VisualObjectDataInspectorView : GenericDataComponentInspectorViewBase<VisualObjectData>
    {
        #region Variables

        /// <summary>
        /// The material callbacks are passed as method groups and carry no instance, so they read
        /// the target from here. It is overwritten on each build, so a load that finishes later
        /// applies to the most recently shown instance.
        /// </summary>
        private VisualObjectData m_Instance = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualObjectDataInspectorView"/> class.
        /// </summary>
        /// <param name="icon">Icon.</param>
        public VisualObjectDataInspectorView(Texture2D icon) : base(icon)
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
        protected override void CreateInspectorEntries(VisualElement window, IReferenceProvider referenceProvider, IUIElementFactory elementFactory, VisualObjectData instance)
        {
            // Object Type
            elementFactory.CreateLabel(window, "Object Type");
            // This method never clears the window itself, so every rebuild callback below clears
            // it first; without that, each change would add a full second copy of the entries.
            IUISelection selection1 = elementFactory.CreateInspectorTabSelection(window);


            Texture2D solidIcon = referenceProvider.IconProvider.GetIconByName("Solid");
            // Each tab stores its type, clears the window and redraws, because the grabbable
            // section below depends on ObjectType.
            selection1.Add("#VISUAL_OBJECT_SOLID", solidIcon, () => { instance.ChangeObjectType(VisualObjectTypes.SOLID); window.Clear(); CreateInspectorEntries(window, referenceProvider, elementFactory, instance); });

            Texture2D teleportIcon = referenceProvider.IconProvider.GetIconByName("Teleport");
            selection1.Add("#VISUAL_OBJECT_SOLID_AND_TELEPORT", teleportIcon, () => { instance.ChangeObjectType(VisualObjectTypes.SOLID_AND_TELEPORT); window.Clear(); CreateInspectorEntries(window, referenceProvider, elementFactory, instance); });

            Texture2D ghostIcon = referenceProvider.IconProvider.GetIconByName("Ghost");
            selection1.Add("#VISUAL_OBJECT_GOHST", ghostIcon, () => { instance.ChangeObjectType(VisualObjectTypes.GHOST); window.Clear(); CreateInspectorEntries(window, referenceProvider, elementFactory, instance); });

            Texture2D grabIcon = referenceProvider.IconProvider.GetIconByName("Grabbable");
            selection1.Add("#VISUAL_OBJECT_GRABBABLE", grabIcon, () => { instance.ChangeObjectType(VisualObjectTypes.GRABBABLE); window.Clear(); CreateInspectorEntries(window, referenceProvider, elementFactory, instance); });

            // The index is the enum's integer value, so SOLID, SOLID_AND_TELEPORT, GHOST and
            // GRABBABLE must be 0 to 3 in the same order as the Add calls.
            selection1.SelectNoNotify((int)instance.ObjectType);

            if (instance.ObjectType == VisualObjectTypes.GRABBABLE)
            {
                elementFactory.CreateLabel(window, "Fly Back Options:", LabelStyles.H3);
                Toggle flyBackToggle = elementFactory.CreateToggle(window, "Fly Back", instance.FlyBack);
                // Toggling fly back redraws the panel, so the delay and time fields below appear
                // only while it is on.
                flyBackToggle.RegisterValueChangedCallback(value =>
                {
                    instance.ToggleFlyBack(value.newValue);
                    window.Clear();
                    CreateInspectorEntries(window, referenceProvider, elementFactory, instance);
                });

                // The delay and time fields are built only while fly back is on. Both callbacks
                // ignore the old value and store the new one.
                if (instance.FlyBack)
                {
                    elementFactory.CreateInspectorFloatField(window, "Fly back delay", instance.FlyBackDelay, (float oldValue, float newValue) => instance.ChangeFlyBackDelay(newValue));
                    elementFactory.CreateInspectorFloatField(window, "Fly back time", instance.FlyBackTime, (float oldValue, float newValue) => instance.ChangeFlyBackTime(newValue));
                }

                Toggle gravityToggle = elementFactory.CreateToggle(window, "Has Gravity", instance.HasGravity);
                // The gravity toggle also stores the value and redraws the whole panel.
                gravityToggle.RegisterValueChangedCallback(value =>
                {
                    instance.SetGravity(value.newValue);
                    window.Clear();
                    CreateInspectorEntries(window, referenceProvider, elementFactory, instance);
                });
        
                elementFactory.CreateInspectorSignalConnector(window, instance.OnGrabSignalConnector, "Grabbed Signal");
            }

            // EXPOSE SYSTEM
            elementFactory.CreateLabel(window, "Exposed Children");
            Button exposeButton = elementFactory.CreateButton(window, "Expose", ButtonStyles.GREEN, "", "", null, null);
            // The popup gets the reference provider, the element factory and the instance being
            // inspected.
            exposeButton.clicked += () => VisualObjectExposePopup.OpenExposePopup(referenceProvider, elementFactory, instance);

            CreateMaterialAssetSelectionDropdown(instance, elementFactory, window);
        }

        /// <summary>
        /// Stores the instance for the SetMaterial callback and builds the dropdown, with the
        /// current material preselected. The entry shown for no selection is labelled as the
        /// standard material.
        /// </summary>
        private void CreateMaterialAssetSelectionDropdown(VisualObjectData instance, IUIElementFactory elementFactory, VisualElement window)
        {
            // An unparsable MaterialAssetGuid leaves guid as Guid.Empty, which opens the dropdown
            // with no material asset selected.
            Guid.TryParse(instance.MaterialAssetGuid, out Guid guid);

            m_Instance = instance;
            elementFactory.CreateInspectorAssetSelectionDropdownField(window, AssetTypes.SYSTEM_MATERIAL, "Material", guid, SetMaterial, true, "- Standard Material -");
        }

        private void SetMaterial(Asset materialAsset)
        {
            // This has to be called for first load because it has to do some procedures when loaded and shown in dropdown the first time
            if(materialAsset == null)
            {
                // No asset means the standard material, stored as Guid.Empty.
                m_Instance.ChangeMaterial(Guid.Empty);
            }
            else if (materialAsset.IsLoaded)
            {
                // A loaded asset can be applied at once.
                m_Instance.ChangeMaterial(materialAsset.MetaData.Id);
            }
            else
            {
                // The handler is attached before Load is called, so a load that completes at once
                // still reaches it.
                materialAsset.OnAssetLoaded += OnMaterialAssetLoaded;
                materialAsset.Load();
            }
        }

        private void OnMaterialAssetLoaded(Asset materialAsset)
        {
            // The null check covers the case where the field was never set. The change goes to
            // whatever m_Instance holds when the load completes.
            m_Instance?.ChangeMaterial(materialAsset.MetaData.Id);
            // Detaching makes the handler run once per requested load, and later loads of the same
            // asset do not reapply the material.
            materialAsset.OnAssetLoaded -= OnMaterialAssetLoaded;
        }
        #endregion
    }
}
