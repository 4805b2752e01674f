/*
 * Creates scene objects from assets, or applies an asset to the object under the mouse, and owns
 * the placing slots the editor offers. GetMode raycasts under the cursor, walks up to the object
 * that carries ObjectIdentifierData, and picks applying or placing for the asset. Placing either
 * creates an empty object or instantiates the asset's GameObject, adds data components for the
 * asset type, names and registers the object, and then applies the asset when it can be applied.
 * Setup must run before anything reads the slots, since it builds four fixed slots and ten dynamic
 * ones. SavePlacingSlots and LoadPlacingSlots move their selected indices and assigned asset ids
 * through the current project's settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;

using UnityEngine;

using WorldBuilder.UI;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using WorldBuilder.Editor;
using WorldBuilder.Plugins;

using static WorldBuilder.Math;

namespace WorldBuilder.AssetManagment
{
    public class PlacingManager : MonoBehaviour, IPlacingManager
    {
        /// <summary>
        /// Result of GetMode. None is returned for a null asset, or when the asset can neither be
        /// applied to the object under the cursor nor placed.
        /// </summary>
        public enum Modes : byte
        {
            None,
            Placing,
            Applying
        }

        #region INSPECTOR_FIELDS

        [SerializeField]
        private ReferenceProvider m_ReferenceProvider;

        [SerializeField]
        private WorldEditor m_WorldEditor;

        [SerializeField]
        private Camera m_Camera;

        [SerializeField]
        private MouseHandler m_MouseHandler;

        /// <summary>
        /// Passed to the mouse handler's hit test by both TryGet…HitObject methods, so only
        /// colliders on these layers count.
        /// </summary>
        [SerializeField]
        private LayerMask m_RayCastLayers;

        #endregion INSPECTOR_FIELDS

        /// <summary>
        /// Built with isAssignable false, so AssignAsset returns early on them; their assets come
        /// only from the special assets provider.
        /// </summary>
        private PlacingSlot[] m_FixedSlots;
        /// <summary>
        /// Assignable slots. Each starts with a single null entry because the PlacingSlot
        /// constructor stores its default null asset.
        /// </summary>
        private PlacingSlot[] m_DynamicSlots;

        #region PROPERTIES

        public PlacingSlot[] FixedSlots { get { return m_FixedSlots; } }
        public PlacingSlot[] DynamicSlots { get { return m_DynamicSlots; } }

        #endregion PROPERTIES

        public void Setup(SpecialAssetsProvider specialAssetsProvider)
        {
            // The position of each slot in this array is its position in the saved
            // FixedSlotSelectedAssetIndices. The fourth slot groups five interaction assets, and
            // its SlotIndex chooses which of them is active.
            m_FixedSlots = new PlacingSlot[] {
                new PlacingSlot(false,m_ReferenceProvider, specialAssetsProvider.EmptyObject),
                new PlacingSlot(false,m_ReferenceProvider, specialAssetsProvider.Light),
                new PlacingSlot(false,m_ReferenceProvider, specialAssetsProvider.TextObject),
                new PlacingSlot(false,m_ReferenceProvider, new Asset[] { specialAssetsProvider.TriggerZone, specialAssetsProvider.SnapField, specialAssetsProvider.Button, specialAssetsProvider.Slider, specialAssetsProvider.Knob })
            };

            // This count sets the length of every dynamic-slot array written in SavePlacingSlots,
            // and LoadPlacingSlots reads the saved arrays by this same length.
            m_DynamicSlots = new PlacingSlot[10];
            for (int i = 0; i < m_DynamicSlots.Length; i++)
            {
                m_DynamicSlots[i] = new PlacingSlot(true, m_ReferenceProvider);
            }

        }

        public Vector3 GetPositionUnderCursor()
        {
            return m_MouseHandler.GetPositionUnderCursor();
        }

        public bool IsInWorkspace()
        {
            return m_MouseHandler.IsInLocationViewWorkSpace;
        }

        public Modes GetMode(Asset asset)
        {
            if (asset == null)
                return Modes.None;

            // Uses the first hit in the order the mouse handler returns, not the nearest one.
            bool hasHit = TryGetFirstHitObject(out RaycastHit hit);

            GameObject objectIdentifierObjectUnderCursor = null;
            if (hasHit)
            {
                // The collider may sit on a child, so the search climbs to the object that carries
                // ObjectIdentifierData. A hit with no such object counts as no hit.
                objectIdentifierObjectUnderCursor = GetObjectIdentifierObject(hit.collider.gameObject);
                if (objectIdentifierObjectUnderCursor == null)
                    hasHit = false;
            }

            // Applying wins over placing. It needs an identified object under the cursor that
            // already has the component required for this asset type; otherwise a placeable asset
            // falls back to Placing.
            if (asset.CanBeApplied() && hasHit && AssetTypeSettings.HasRequiredComponent(objectIdentifierObjectUnderCursor, asset.MetaData.AssetType))
            {
                return Modes.Applying;
            }
            else if (asset.CanBePlaced())
            {
                return Modes.Placing;
            }

            return Modes.None;
        }

        public bool TryGetFirstHitObject(out RaycastHit hit)
        {
            // When there is no hit, the out value stays this default RaycastHit.
            hit = new RaycastHit();

            RaycastHit[] hits = m_MouseHandler.TestHit(m_RayCastLayers);
            if (hits != null && hits.Length > 0)
            {
                hit = hits[0];
                return true;
            }

            return false;
        }

        public bool TryGetClosestHitObject(out RaycastHit hit)
        {
            hit = new RaycastHit();

            RaycastHit[] hits = m_MouseHandler.TestHit(m_RayCastLayers);
            if (hits != null && hits.Length > 0)
            {
                // Sorts by distance from the ray origin. Because Length > 0 was checked,
                // FirstOrDefault always finds a real hit here.
                hit = hits.OrderBy(x => x.distance).FirstOrDefault();
                return true;
            }

            return false;
        }

        public void TryPlacingAndTryApply(Asset asset, Vector3 position)
        {
            if (asset == null)
                return;

            if (!asset.CanBePlaced())
                return;

            GameObject go = null;

            // An asset whose object is not a GameObject yields null here, and a new empty object
            // named after the asset type is created instead.
            GameObject object2Place = (asset.GetObject() as GameObject);

            if (object2Place == null)
            {
                go = new GameObject(GetPlacingObjectName(asset));
                go.transform.position = position;
            }
            else
            {
                go = Instantiate(object2Place, position, Quaternion.identity);
            }

            if (go == null)
                return;

            // Only the camera's yaw is copied, so the object faces the camera's heading but stays
            // upright. For example, camera angles (30, 90, 0) give the object the rotation (0, 90,
            // 0).
            go.transform.rotation =
                Quaternion.Euler(0f, m_Camera.transform.eulerAngles.y, 0f);

            // Components must exist before TryApply runs, because AssetApplier only looks up
            // components such as ImageScreenData or AudioData. It does not add them, except for
            // Script assets.
            ApplyDataComponents(asset, go);

            // The offset uses the position and camera set above, so it must run after the rotation
            // and before selection.
            AdjustPlacingPosition(asset, go);

            if (asset.CanBeApplied())
            {
                TryApply(asset, go);
            }

            GameObject[] newObjects = new GameObject[] { go };
            // The placed object becomes the editor's selection, replacing whatever was selected
            // before.
            m_WorldEditor.SelectObjects(newObjects);
        }

        /// <summary>
        /// Parent variant: the object is placed at the parent's origin. It gets no camera-facing
        /// rotation and no placing offset, and it is not selected.
        /// </summary>
        public void TryPlacingAndTryApply(Asset asset, GameObject parent)
        {
            if (asset == null || parent == null)
                return;

            if (!asset.CanBePlaced())
                return;

            GameObject go = null;

            GameObject object2Place = (asset.GetObject() as GameObject);

            if (object2Place == null)
            {
                go = new GameObject(GetPlacingObjectName(asset));
                go.transform.parent = parent.transform;
                go.transform.localPosition = Vector3.zero;
                go.transform.localRotation = Quaternion.identity;
            }
            else
            {
                // Instantiating under a parent makes the prefab's own transform values local to
                // the parent.
                go = Instantiate(object2Place, parent.transform);
            }

            if (go == null)
                return;

            ApplyDataComponents(asset, go);

            if (asset.CanBeApplied())
            {
                TryApply(asset, go);
            }
        }

        public void TryApply(Asset asset, GameObject target)
        {
            if (asset == null || target == null)
                return;

            // All type dispatch happens in AssetApplier; this method only screens out null inputs.
            AssetApplier.ApplyAsset(asset, target);
        }


        /// <summary>
        /// Writes the slot indices to project file
        /// </summary>
        public void SavePlacingSlots()
        {
            // Each saved entry is the index of the selected asset inside that slot's asset list.
            int[] fixedSlotIndices = new int[m_FixedSlots.Length];
            for (int i = 0; i < m_FixedSlots.Length; i++)
            {
                fixedSlotIndices[i] = m_FixedSlots[i].SlotIndex;
            }

            int[] dynamicSlotIndices = new int[m_DynamicSlots.Length];
            string[] dynamicSlotsAssignedAssets = new string[m_DynamicSlots.Length];
            for (int i = 0; i < m_DynamicSlots.Length; i++)
            {
                List<Asset> slotAssets = m_DynamicSlots[i].Assets;

                // A null id string marks an empty slot. Otherwise the ids are joined by '|', so a
                // slot holding assets A and B stores "A|B".
                string assetIds = null;
                // Only entry 0 is checked because an empty slot holds exactly one null entry, not
                // an empty list.
                if (slotAssets.Count > 0 && slotAssets[0] != null)
                {
                    assetIds = "";
                    for (int j = 0; j < slotAssets.Count; j++)
                    {
                        assetIds += slotAssets[j].MetaData.Id;
                        if (j < slotAssets.Count - 1)
                            assetIds += "|";
                    }
                }

                dynamicSlotsAssignedAssets[i] = assetIds;
                dynamicSlotIndices[i] = m_DynamicSlots[i].SlotIndex;
            }

            // All three arrays are set on the settings before the project writes them out in the
            // final call.
            ProjectManager.CurrentProject.BuilderProjectSettings.FixedSlotSelectedAssetIndices = fixedSlotIndices;
            ProjectManager.CurrentProject.BuilderProjectSettings.DynamicSlotSelectedAssetIndices = dynamicSlotIndices;
            ProjectManager.CurrentProject.BuilderProjectSettings.DynamicSlotsAssignedAssets = dynamicSlotsAssignedAssets;
            ProjectManager.CurrentProject.SavePlacingSlots();
        }
    
        /// <summary>
        /// Restores the slots saved by SavePlacingSlots. With no saved fixed indices it stops at
        /// once and leaves every slot as it is.
        /// </summary>
        public IEnumerator LoadPlacingSlots()
        {
            WorldBuilder.Core.BuilderProjectSettings builderSettings = ProjectManager.CurrentProject.BuilderProjectSettings;
            if (builderSettings.FixedSlotSelectedAssetIndices == null ||
                builderSettings.FixedSlotSelectedAssetIndices.Length == 0)
                yield break;

            // Waits until the asset database reports a change, which means assets have been added,
            // before any id is looked up.
            yield return new WaitUntil(() => AssetDatabase.Instance.IsDirty());
            yield return null; // the asset providers add the project's (local) assets on the same project loaded event, after this

            // Fixed Slots
            for (int i = 0; i < m_FixedSlots.Length; i++)
            {
                // The saved array needs at least as many entries as there are fixed slots;
                // SetSlotIndex also raises the slot's change event.
                m_FixedSlots[i].SetSlotIndex(builderSettings.FixedSlotSelectedAssetIndices[i]);
            }

            // Dynamic Slots
            for (int i = 0; i < m_DynamicSlots.Length; i++)
            {
                // Clear drops earlier assignments and leaves a single null entry, so AssignAsset
                // below fills entry 0 first.
                m_DynamicSlots[i].Clear();
                if (!string.IsNullOrEmpty(builderSettings.DynamicSlotsAssignedAssets[i]))
                {
                    string[] assetJsonGuids = builderSettings.DynamicSlotsAssignedAssets[i].Split("|");
                    for (int j = 0; j < assetJsonGuids.Length; j++)
                    {
                        // Guid.Parse throws on a malformed entry. A null search result only raises
                        // the slot's change event in AssignAsset and stores nothing.
                        Guid assetGuid = Guid.Parse(assetJsonGuids[j]);
                        Asset asset = AssetDatabase.Instance.Search(assetGuid);
                        // False hides the progress screen, so unloaded assets load in background
                        // processes that the slot tracks.
                        m_DynamicSlots[i].AssignAsset(asset, false);
                    }

                    // The saved selection can only be applied after those loads finish, so it runs
                    // as a coroutine that waits for them and clamps the index to the assets
                    // actually present.
                    StartCoroutine(m_DynamicSlots[i].SetSlotIndexCoroutine(builderSettings.DynamicSlotSelectedAssetIndices[i], assetJsonGuids.Length));
                }
            }

            yield return null;
        }

        private void ApplyDataComponents(Asset asset, GameObject go)
        {
            // the object identifier is always needed
            TryAddComponent<ObjectIdentifierData>(go);
            // Read back after the add, because a prefab may already carry this component and
            // TryAddComponent then adds nothing.
            var objectIdentifierData = go.GetComponent<ObjectIdentifierData>();

            TryAddComponent<VisibilityData>(go);
            TryAddComponent<TransformData>(go);

            AssetTypes assetType = asset.MetaData.AssetType;

            // Visual objects also get the asset id. WordCollection, Script and types not listed
            // here, such as EmptyObject, get only the three common components added above.
            switch (assetType)
            {
                case AssetTypes.Visual:
                    TryAddComponent<VisualObjectData>(go);
                    go.GetComponent<VisualObjectData>().SetGuid(asset.MetaData.Id);
                    break;
                case AssetTypes.Light:
                    TryAddComponent<LightData>(go);
                    break;
                case AssetTypes.Text:
                    TryAddComponent<TextObjectData>(go);
                    break;
                case AssetTypes.TriggerZone:
                    TryAddComponent<TriggerZoneData>(go);
                    break;
                case AssetTypes.SnapField:
                    TryAddComponent<SnapFieldData>(go);
                    break;
                case AssetTypes.Button:
                    TryAddComponent<ButtonData>(go);
                    break;
                case AssetTypes.Slider:
                    TryAddComponent<SliderData>(go);
                    break;
                case AssetTypes.Knob:
                    TryAddComponent<KnobData>(go);
                    break;
                case AssetTypes.Font:
                    TryAddComponent<TextObjectData>(go);
                    break;
                case AssetTypes.Image:
                    TryAddComponent<ImageScreenData>(go);
                    break;
                case AssetTypes.ImageCollection:
                    TryAddComponent<ImageCollectionScreenData>(go);
                    break;
                case AssetTypes.Audio:
                    TryAddComponent<AudioData>(go);
                    break;
                case AssetTypes.Video:
                    TryAddComponent<VideoScreenData>(go);
                    break;
                case AssetTypes.WordCollection:
                    break;
                case AssetTypes.Script:
                    break;
            }
            
            string name = asset.MetaData.Name;
            // Without a name in the metadata, the object is named with the localized display name
            // of its asset type.
            if(string.IsNullOrEmpty(name))
                name = m_ReferenceProvider.LocalizationSystem.Localize(m_ReferenceProvider.AssetDataProvider.GetNameLocalizationKeyForAssetType(asset.MetaData.AssetType));
            
            objectIdentifierData.ChangeName(name);

            // When no ObjectManager instance exists, the object is named but not registered.
            ObjectManager.Instance?.RegisterObject(objectIdentifierData);
        }

        /// <summary>
        /// Checking first avoids a second component on prefabs that already carry one of type T.
        /// </summary>
        private void TryAddComponent<T>(GameObject go) where T : DataComponentBase
        {
            if (go.GetComponent<T>() == null)
            {
                go.AddComponent<T>();
            }
        }

        /// <summary>
        /// Used only for objects created empty, when the asset's object is not a GameObject.
        /// </summary>
        private string GetPlacingObjectName(Asset asset)
        {
            switch (asset.MetaData.AssetType)
            {
                case AssetTypes.EmptyObject:
                    return "Empty";

                case AssetTypes.Text:
                    return "TextObject";

                case AssetTypes.Audio:
                    return "AudioSource";

                case AssetTypes.Light:
                    return "Light";

                case AssetTypes.Image:
                case AssetTypes.ImageCollection:
                    return "Screen";

                case AssetTypes.Video:
                    return "VideoScreen";

                default:
                    return "Unknown";
            }
        }

        private GameObject GetObjectIdentifierObject(GameObject hitGo)
        {
            if (hitGo == null)
                return null;

            // on object itself or on the child object
            if (hitGo.GetComponent<ObjectIdentifierData>() != null)
                return hitGo;

            // Unity's GetComponentInParent also checks the object itself before its ancestors, so
            // the nearest identified object wins.
            ObjectIdentifierData objectIdentifierData = hitGo.GetComponentInParent<ObjectIdentifierData>();
            if (objectIdentifierData != null)
                return objectIdentifierData.gameObject;

            return null;
        }

        /// <summary>
        /// Shifts screens and buttons along the camera's right and up axes, depending on which side
        /// of the camera the object landed. Example: an image right of and above the camera moves
        /// 1.6 to the left and 0.9 down. An image left of or below the camera is not moved on that
        /// axis, while a button moves 0.5 toward the camera's centre line on each axis.
        /// </summary>
        private void AdjustPlacingPosition(Asset asset, GameObject go)
        {
            AssetTypes assetType = asset.MetaData.AssetType;

            if ((assetType == AssetTypes.Image || assetType == AssetTypes.ImageCollection || assetType == AssetTypes.Video || assetType == AssetTypes.Button))
            {
                bool goRightOfCamera;
                // A dot product of zero, with the object straight ahead, counts as the right side.
                if (Vector3.Dot(m_Camera.transform.right, go.transform.position - m_Camera.transform.position) >= 0)
                {
                    goRightOfCamera = true;
                }
                else
                {
                    goRightOfCamera = false;
                }
                bool goUpOfCamera;
                if (Vector3.Dot(m_Camera.transform.up, go.transform.position - m_Camera.transform.position) >= 0)
                {
                    goUpOfCamera = true;
                }
                else
                {
                    goUpOfCamera = false;
                }
                
                if(goRightOfCamera)
                {
                    if (assetType == AssetTypes.Image || assetType == AssetTypes.ImageCollection || assetType == AssetTypes.Video)
                        go.transform.position -= 1.6f * m_Camera.transform.right;
                    else if(assetType == AssetTypes.Button)
                        go.transform.position -= 0.5f * m_Camera.transform.right;
                }
                else
                {
                    if(assetType == AssetTypes.Button)
                        go.transform.position += 0.5f * m_Camera.transform.right;
                }
                
                if(goUpOfCamera)
                {
                    if (assetType == AssetTypes.Image || assetType == AssetTypes.ImageCollection || assetType == AssetTypes.Video)
                        go.transform.position -= 0.9f * m_Camera.transform.up;
                    else if (assetType == AssetTypes.Button)
                        go.transform.position -= 0.5f * m_Camera.transform.up;
                }
                else
                {
                    if (assetType == AssetTypes.Button)
                        go.transform.position += 0.5f * m_Camera.transform.up;
                }
            }
        }
    }
}
