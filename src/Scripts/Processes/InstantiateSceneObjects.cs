/*
 * Builds the location's GameObjects from data that earlier load steps produced, and it must run
 * after those steps finish. It copies the location data onto the parent LoadLocationProcess and
 * clears the ObjectManager. It then sets the static shallow-asset mode on DataComponentBase and
 * applies the skybox, sun and start point. Next it creates one GameObject per ExportEntity,
 * cloning a model prefab when a VisualObjectData resolves to one, and attaches a copy of every
 * data component. In shallow mode assets come from the archive's LoadedAssets dictionary;
 * otherwise they come from AssetDatabase, waiting frames until each referenced asset loads.
 * Parents are rebuilt last, and in shallow mode the archive's hidden prefab holder is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Daltavio.Processes;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using WorldBuilder.Plugins.Serialization;

namespace Scripts.Processes
{
    public class InstantiateSceneObjects : Process
    {
        /// <summary>
        /// These four references give access to earlier processes whose results ProcessFunc reads,
        /// so those processes must have finished first. LoadLocationProcess passes null for the
        /// archive process when it is not loading assets, and it then also passes false for shallow
        /// mode, so the archive process is only dereferenced when it exists.
        /// </summary>
        private LoadLocationProcess m_LoadLocationProcess;
        private LoadLocationFileProcess m_LoadLocationFileProcess;
        private LoadLocationDataProcess m_LoadLocationDataProcess;
        private LoadAssetArchiveProcess m_LoadAssetArchiveProcess;
        /// <summary>
        /// Selects the asset source: true reads from the archive's LoadedAssets, false resolves
        /// guids through AssetDatabase and loads them on demand.
        /// </summary>
        private bool m_UseShallowAssets;
        private string m_LogicFilePath;

        public InstantiateSceneObjects(
            string logicFilePath,
            LoadLocationProcess loadLocationProcess,
            LoadLocationFileProcess loadLocationFileProcess,
            LoadLocationDataProcess loadLocationDataProcess,
            LoadAssetArchiveProcess loadAssetArchiveProcess,
            bool useShallowAssets
        ) : base("Load Logic File")
        {
            m_LogicFilePath = logicFilePath;
            m_LoadLocationProcess = loadLocationProcess;
            m_LoadLocationFileProcess = loadLocationFileProcess;
            m_LoadLocationDataProcess = loadLocationDataProcess;
            m_UseShallowAssets = useShallowAssets;
            m_LoadAssetArchiveProcess = loadAssetArchiveProcess;
        }

        protected override IEnumerator ProcessFunc()
        {
            // Populates LocationDataResult and StartPointData on the parent process; this needs
            // LoadLocationDataProcess to have produced LocationData already.
            m_LoadLocationProcess.FinalizeLocationLoad();

            var locationData = m_LoadLocationDataProcess.LocationData;
            List<ExportEntity> results = m_LoadLocationFileProcess.ExportEntities;

            // Called before any entity is created, so the ReconstructParents loop at the end walks
            // the objects registered from this load onward.
            ObjectManager.Instance.ClearAllObjects();

            // The shallow flags are static on DataComponentBase and are set before any component
            // is added below. The false branch also resets the shared asset map to null, so a
            // dictionary from an earlier shallow load is not kept.
            if (m_UseShallowAssets)
            {
                DataComponentBase.SetLoadShallowAssets(true);
                DataComponentBase.SetShallowAssets(m_LoadAssetArchiveProcess.LoadedAssets);
            }
            else
            {
                DataComponentBase.SetLoadShallowAssets(false);
                DataComponentBase.SetShallowAssets(null);
            }

            // An empty or null SkyboxAssetId leaves RenderSettings.skybox unchanged.
            if (!string.IsNullOrEmpty(locationData.SkyboxAssetId))
            {
                if (m_UseShallowAssets)
                {
                    // In shallow mode, a skybox id missing from LoadedAssets is skipped without a
                    // log message. An object that is not a Material assigns null through the as
                    // cast.
                    if (!string.IsNullOrEmpty(locationData.SkyboxAssetId) && m_LoadAssetArchiveProcess.LoadedAssets.ContainsKey(locationData.SkyboxAssetId))
                    {
                        RenderSettings.skybox = m_LoadAssetArchiveProcess.LoadedAssets[locationData.SkyboxAssetId].Object as Material;
                    }
                }
                else
                {
                    // Guid.Parse throws on a malformed id, and the exception ends this coroutine.
                    var skybox = AssetDatabase.Instance.Search(Guid.Parse(locationData.SkyboxAssetId));
                    if (skybox == null)
                    {
                        Debug.LogError("Couldn't find skybox asset with id: " + locationData.SkyboxAssetId);
                    }
                    else
                    {
                        // An asset that is not yet loaded is started here, and WaitUntil polls
                        // every frame until IsLoaded turns true.
                        if (!skybox.IsLoaded)
                        {
                            skybox.Load();
                            yield return new WaitUntil(() => skybox.IsLoaded);
                        }
                        RenderSettings.skybox = skybox.GetObject() as Material;
                    }
                }
            }

            // Only the first instance found of each component type is updated, and the ?. skips
            // the call when the scene has none.
            UnityEngine.Object.FindAnyObjectByType<SunComponent>()?.ApplyLocationSunData(locationData.SunData);
            UnityEngine.Object.FindAnyObjectByType<StartPointComponent>()?.SetStartPoint(locationData.StartPointData);

            if (m_UseShallowAssets)
            {
                foreach (var gameObjectData in results)
                {
                    GameObject newGameObject = null;
                    List<DataComponentBase> componentBases = gameObjectData.GetDataComponents();

                    foreach (var componentBase in componentBases)
                    {
                        // This is an exact type match, so a subclass of VisualObjectData is not
                        // used as a model source.
                        if (componentBase.GetType() == typeof(VisualObjectData))
                        {
                            var visualComponent = (VisualObjectData)componentBase;
                            // GetValueOrDefault returns null for a guid that is not in the
                            // archive, and ?.Object carries that null forward, as does a loaded
                            // object that is not a GameObject.
                            var modelObjectPrefab = m_LoadAssetArchiveProcess.LoadedAssets.GetValueOrDefault(visualComponent.AssetGuid)?.Object as GameObject;

                            if (modelObjectPrefab == null)
                            {
                                // Only the first VisualObjectData counts: both exits break, so a
                                // later one in the list is never tried in shallow mode.
                                break;
                            }

                            newGameObject = GameObject.Instantiate(modelObjectPrefab);
                            break;
                        }
                    }

                    if (newGameObject == null)
                    {
                        // Entities without a usable model still get an empty GameObject so that
                        // their data components have a host.
                        newGameObject = new GameObject();
                    }

                    newGameObject.name = gameObjectData.GetEntityIdentifier();

                    // Every data component, the VisualObjectData included, is added as a new
                    // instance of the same runtime type. Each is filled by CopyFrom and then gets
                    // AfterDeserialization, in list order.
                    foreach (var componentBase in componentBases)
                    {
                        var componentType = componentBase.GetType();
                        // A failing component is logged and skipped, and the remaining components
                        // and entities still load. The non-shallow branch below has no such guard.
                        try
                        {
                            // The as cast gives null when the added component is not a
                            // DataComponentBase, and both following calls then do nothing.
                            DataComponentBase newComponent = newGameObject.AddComponent(componentType) as DataComponentBase;
                            if (newComponent != null)
                            {
                                newComponent.CopyFrom(componentBase);
                            }

                            newComponent?.AfterDeserialization();
                        }
                        catch (Exception e)
                        {
                            Debug.LogError($"componentType={componentType}, Error: {e}");
                        }
                    }

                }
            }
            else
            {
                foreach (var gameObjectData in results)
                {
                    GameObject newGameObject = null;
                    List<DataComponentBase> componentBases = gameObjectData.GetDataComponents();

                    // Before an entity is instantiated, every asset each of its components
                    // references is resolved and loaded, one at a time. So a location with many
                    // unloaded assets takes many frames.
                    foreach (var componentBase in componentBases)
                    {
                        // Load asset references
                        var assetGuidStrings = componentBase.GetAssetReferences();
                        if (assetGuidStrings != null)
                        {
                            foreach (var assetGuidString in assetGuidStrings)
                            {
                                // Guid.Parse throws on a malformed reference string, which ends
                                // the coroutine.
                                var asset = AssetDatabase.Instance.Search(Guid.Parse(assetGuidString));

                                if (asset == null)
                                {
                                    Debug.LogError("Couldn't find asset with id: " + assetGuidString);
                                    // A guid with no AssetDatabase entry is logged and skipped,
                                    // and the entity still loads without it.
                                    continue;
                                }

                                if (!asset.IsLoaded)
                                {
                                    asset.Load();
                                    yield return new WaitUntil(() => asset.IsLoaded);
                                }
                            }
                        }

                        // The newGameObject == null check makes the first VisualObjectData that
                        // yields a prefab win, while later ones are ignored.
                        if (newGameObject == null && componentBase.GetType() == typeof(VisualObjectData))
                        {
                            var visualComponent = (VisualObjectData)componentBase;
                            var modelAsset = AssetDatabase.Instance.Search(Guid.Parse(visualComponent.AssetGuid));

                            if (modelAsset != null)
                            {
                                var modelObjectPrefab = modelAsset.GetObject() as GameObject;
                                if (modelObjectPrefab == null)
                                {
                                    // Unlike the shallow branch, this continue moves on to the
                                    // next component, so a later VisualObjectData can still supply
                                    // the model.
                                    continue;
                                }

                                newGameObject = GameObject.Instantiate(modelObjectPrefab);
                                continue;
                            }
                        }
                    }

                    if (newGameObject == null)
                    {
                        newGameObject = new GameObject();
                    }

                    newGameObject.name = gameObjectData.GetEntityIdentifier();

                    // There is no try/catch here, so an exception from AddComponent, CopyFrom or
                    // AfterDeserialization stops the whole coroutine.
                    foreach (var componentBase in componentBases)
                    {
                        var componentType = componentBase.GetType();
                        DataComponentBase newComponent = newGameObject.AddComponent(componentType) as DataComponentBase;
                        if (newComponent != null)
                        {
                            newComponent.CopyFrom(componentBase);
                        }

                        newComponent?.AfterDeserialization();
                    }

                    newGameObject = null;
                }
            }

            // This runs only after all entities exist rather than per entity, so any object a
            // parent link refers to has been created regardless of list order.
            foreach (ObjectIdentifierData identifier in ObjectManager.Instance.Objects)
            {
                identifier.ReconstructParents();
            }

            if (m_UseShallowAssets)
            {
                // The instances are clones made by GameObject.Instantiate, so destroying the
                // inactive holder also removes the archive's prefab copies parented under it
                // without touching the scene objects.
                UnityEngine.Object.Destroy(m_LoadAssetArchiveProcess.HiddenParent);
                //wait three frames because the destroy doesn't actually clean up the parent hierarchy until the after those frames!!! 
                yield return null;
                yield return null;
                yield return null;
            }

            yield return null;
        }
    }
}
