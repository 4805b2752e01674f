/*
 * Saves and restores a location made of game objects with data components. Saving walks every
 * object under the location scene's roots and keeps those with data components as ExportEntity
 * records. It collects the asset ids they, the skybox and the logic node tree reference, writes
 * the entities and an asset export list as indented JSON, and can zip the asset files. Loading
 * runs as coroutines that load assets either from such an archive or through AssetDatabase, then
 * instantiate a prefab or empty object per entity and copy each stored component onto it. Both
 * loaders finish by calling ReconstructParents on every ObjectManager entry, after all objects
 * exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;
using Scripts.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using WorldBuilder.AssetManagment;
using CyvaZo.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.Serialization;
using Object = System.Object;

namespace WorldBuilder.Core
{
    public class LocationSerializer : MonoBehaviour
    {
        private static LocationSerializer s_Instance;

        /// <summary>
        /// Lazily resolves the singleton. It first searches the scenes and otherwise creates a
        /// named host object that survives scene loads.
        /// </summary>
        public static LocationSerializer Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = FindObjectOfType<LocationSerializer>();
                    if (s_Instance == null)
                    {
                        GameObject go = new GameObject();
                        s_Instance = go.AddComponent<LocationSerializer>();
                        go.name = typeof(LocationSerializer).ToString() + " (Singleton)";
                        DontDestroyOnLoad(go);
                    }
                }

                return s_Instance;
            }
        }

        /// <summary>
        /// Assets whose provider reports this name are not written into the asset archive.
        /// </summary>
        private const string BUILTIN_ASSET_PROVIDER_NAME = "CyvaZo.AssetManagment.BuiltInAssetsProvider";

        /// <summary>
        /// Only root objects of the scene with this name, and their descendants, are saved.
        /// </summary>
        private const string LOCATION_SCENE_NAME = "LocationScene";

        

        /// <summary>
        /// Writes one archive entry per exported asset, holding that asset's local file. Ids
        /// missing from AssetDatabase, assets without a local path and built-in assets are skipped.
        /// The entry is named by file name only, which is the same value GenerateAssetExportList
        /// stores as AssetFilename, so the loader can find it. Guid.Parse throws on a malformed id.
        /// </summary>
        public static void AddAssetsToLocationFile(AssetExportList assetExportList, ZipArchive zipArchive)
        {
            foreach (AssetExport assetExport in assetExportList.Assets)
            {
                Asset asset = AssetDatabase.Instance.Search(Guid.Parse(assetExport.Guid));
                if(asset == null)
                    continue;
                
                if(string.IsNullOrEmpty(asset.LocalAssetPath))
                    continue;
                
                if(asset.Provider.Name() == BUILTIN_ASSET_PROVIDER_NAME)
                    continue;

                ZipArchiveEntry zipEntry = zipArchive.CreateEntry(Path.GetFileName(asset.LocalAssetPath));
                using (MemoryStream origFileMemoryStream = new MemoryStream(File.ReadAllBytes(asset.LocalAssetPath)))
                using (Stream writer = zipEntry.Open())
                    origFileMemoryStream.CopyTo(writer);
            }
        }

        /// <summary>
        /// Rebuilds a location from the entity JSON, the asset export list and the asset archive.
        /// Gravity is zeroed while objects are built and restored on each early exit and at the
        /// end. Assets are loaded one after another, each waiting until its load process finishes.
        /// </summary>
        public System.Collections.IEnumerator DeserializeLocationWithAssets(LocationData locationData, string locationFilePath, string locationLogicFilePath, string assetExportListFilePath, string assetArchiveFilePath, string videoExtractionDirectory)
        {
            Vector3 oldGravity = Physics.gravity;
            Physics.gravity = Vector3.zero;
            
            if (!File.Exists(locationFilePath))
            {
                Debug.LogError("Location Deserialization: Location file doesn't exist at path: " + locationFilePath);
                Physics.gravity = oldGravity;
                yield break;
            }
            
            if (!File.Exists(assetExportListFilePath))
            {
                Debug.LogError("Location Deserialization: Asset export list file doesn't exist at path: " + assetExportListFilePath);
                Physics.gravity = oldGravity;
                yield break;
            }
            
            if(!File.Exists(assetArchiveFilePath))
            {
                Debug.LogError("Location Deserialization: Asset archive file doesn't exist at path: " + assetArchiveFilePath);
                Physics.gravity = oldGravity;
                yield break;
            }

            // put ObjectManager in the global scene so it doesn't cause trouble when loading and unloading locations
            GameObject objManager = new GameObject("ObjectManager");
            objManager.AddComponent<ObjectManager>();
                
            string assetExportListJsonText = File.ReadAllText(assetExportListFilePath);
            // The shared serializer settings are used here and for the entity list, matching how
            // SerializeLocation wrote both files.
            AssetExportList assetExportList = JsonConvert.DeserializeObject<AssetExportList>(assetExportListJsonText, JsonSerializationHelper.CreateJsonSerializerSettings());
            
            List<ShallowAsset> assetsToLoad = new List<ShallowAsset>();
            foreach (AssetExport asset in assetExportList.Assets)
            {
                ShallowAsset shallowAsset = new ShallowAsset
                {
                    Guid = asset.Guid,
                    AssetFilename = asset.AssetFilename,
                    AssetType = asset.AssetType
                };
                assetsToLoad.Add(shallowAsset);
            }
            
            // The whole archive is read into memory, keyed by entry name. Each entry is itself a
            // zip that is opened again below, and a duplicate entry name makes Dictionary.Add
            // throw. Each stream is rewound so later readers start at byte zero.
            Dictionary<string, MemoryStream> fileMemoryStreams = new Dictionary<string, MemoryStream>();
            using (ZipArchive zipArchive = ZipFile.OpenRead(assetArchiveFilePath))
            {
                foreach (ZipArchiveEntry entry in zipArchive.Entries)
                {
                    using (Stream reader = entry.Open())
                    {
                        MemoryStream mem = new MemoryStream();
                        reader.CopyTo(mem);
                        mem.Position = 0;
                        
                        fileMemoryStreams.Add(entry.Name, mem);
                    }
                }
            }
            
            // Built-in assets are recognized by comparing their Id.ToString() with the exported
            // guid string. Both use the lowercase hyphenated form that Guid.ToString produces.
            string builtInAssetsText = Resources.Load<TextAsset>("BuiltInAssets/BuiltInAssets").text;
            AssetList builtInAssetList = JsonConvert.DeserializeObject<AssetList>(builtInAssetsText);
            List<AssetMetaData> builtInAssetIds = new List<AssetMetaData>();
            foreach (AssetMetaData asset in builtInAssetList.m_Assets)
                builtInAssetIds.Add(asset);
                

            // store the asset's prefabs while loading as children of an inactive game object 
            DeserializationReferenceProvider referenceProvider = FindObjectOfType<DeserializationReferenceProvider>();
            // hiddenParent is destroyed once every entity has been instantiated. Instances are
            // clones, so they outlive it.
            GameObject hiddenParent = new GameObject();
            hiddenParent.SetActive(false);

            // Keyed by guid, so a guid listed twice in the export list throws on Add.
            Dictionary<string, ShallowAsset> assets = new Dictionary<string, ShallowAsset>();
            foreach (ShallowAsset shallowAsset in assetsToLoad)
            {
                bool isBuiltInAsset = false;
                AssetMetaData builtInAssetMetaData = null;
                foreach (AssetMetaData builtInAsset in builtInAssetIds)
                {
                    if (builtInAsset.Id.ToString() == shallowAsset.Guid)
                    {
                        isBuiltInAsset = true;
                        builtInAssetMetaData = builtInAsset;
                        break;
                    }
                }

                if (isBuiltInAsset)
                {
                    LoadBuiltInAssetProcess loadAssetFromMemoryStreamProcess = new LoadBuiltInAssetProcess(builtInAssetMetaData);
                    loadAssetFromMemoryStreamProcess.Start();
                    yield return new WaitUntil(loadAssetFromMemoryStreamProcess.IsFinished);
                    shallowAsset.Object = loadAssetFromMemoryStreamProcess.LoadedObject;
                    if(shallowAsset.AssetType == AssetTypes.Prefab)
                    {
                        GameObject prefabClone = shallowAsset.Object as GameObject;
                        try
                        {
                            // A failure while reparenting a built-in object is swallowed, and the
                            // asset is still registered below.
                            prefabClone?.transform.SetParent(hiddenParent.transform);
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                    
                    assets.Add(shallowAsset.Guid, shallowAsset);
                }
                else
                {
                    // Looks up the archive entry named by AssetFilename, and throws
                    // KeyNotFoundException if the archive lacks it. The inner zip's entries are
                    // unpacked and passed with the asset type, reference provider and video
                    // directory to the loader.
                    using (ZipArchive zipArchive = new ZipArchive(fileMemoryStreams[shallowAsset.AssetFilename], ZipArchiveMode.Read))
                    {
                        Dictionary<string, MemoryStream> fileMemoryStreams2 = new Dictionary<string, MemoryStream>();
                        foreach (ZipArchiveEntry entry in zipArchive.Entries)
                        {
                            using (Stream reader = entry.Open())
                            {
                                MemoryStream mem = new MemoryStream();
                                reader.CopyTo(mem);
                                mem.Position = 0;

                                fileMemoryStreams2.Add(entry.Name, mem);
                            }
                        }

                        LoadAssetFromMemoryStreamProcess loadAssetFromMemoryStreamProcess =
                            new LoadAssetFromMemoryStreamProcess(fileMemoryStreams2, shallowAsset.AssetType,
                                referenceProvider, shallowAsset.AssetFilename, videoExtractionDirectory);
                        loadAssetFromMemoryStreamProcess.Start();
                        yield return new WaitUntil(loadAssetFromMemoryStreamProcess.IsFinished);
                        shallowAsset.Object = loadAssetFromMemoryStreamProcess.LoadedObject;
                        // Only prefab assets that loaded as GameObjects are moved under the
                        // inactive parent.
                        if (shallowAsset.AssetType == AssetTypes.Prefab && shallowAsset.Object is GameObject asGameObject)
                        {
                            asGameObject.transform.SetParent(hiddenParent.transform);
                        }
                    }
                    
                    assets.Add(shallowAsset.Guid, shallowAsset);
                }
            }
            // The skybox is applied only when its id was among the loaded assets. A non-material
            // object yields null.
            if (!String.IsNullOrEmpty(locationData.SkyboxAssetId) && assets.ContainsKey(locationData.SkyboxAssetId))
            {
                RenderSettings.skybox = assets[locationData.SkyboxAssetId].Object as Material;
            }

            // Sun and ambient audio data are applied only when such components exist in the scene.
            FindAnyObjectByType<SunComponent>()?.ApplyLocationSunData(locationData.SunData);
            FindAnyObjectByType<AmbientAudioComponent>()?.ApplyLocationAmbientAudioData(locationData.AmbientAudioData);
            
            // The load-shallow-assets flag and this location's asset dictionary are set on
            // DataComponentBase before any component is added. DeserializeLocationWithoutAssets
            // resets them to false and null.
            DataComponentBase.SetLoadShallowAssets(true);
            DataComponentBase.SetShallowAssets(assets);
            
            string objectsText = File.ReadAllText(locationFilePath);
            var results = JsonConvert.DeserializeObject<List<ExportEntity>>(objectsText, JsonSerializationHelper.CreateJsonSerializerSettings());

            foreach (ExportEntity result in results)
            {
                GameObject newGameObject = null;
                List<DataComponentBase> componentBases = result.GetDataComponents();
                foreach (DataComponentBase dataComponent in componentBases)
                {
                    // An exact type match is required. The first VisualObjectData ends the search
                    // even when its asset is missing or not a GameObject.
                    if (dataComponent.GetType() == typeof(VisualObjectData))
                    {
                        VisualObjectData visualObjectData = (VisualObjectData)dataComponent;
                        if (assets.TryGetValue(visualObjectData.AssetGuid, out ShallowAsset visualAsset) && visualAsset.Object is GameObject assetAsPrefab)
                        {
                            newGameObject = Instantiate(assetAsPrefab);
                        }
                        break;
                    }
                }

                // Entities without a usable prefab get an empty object.
                if (newGameObject == null)
                    newGameObject = new GameObject();

                newGameObject.name = result.GetEntityIdentifier();
                // Each stored component, including VisualObjectData, is added as a new component,
                // filled by CopyFrom, then given its AfterDeserialization call. This happens in
                // list order, so a component's hook can run before later components of the same
                // entity exist. A failing component is logged and the rest still run.
                foreach (DataComponentBase componentBase in componentBases)
                {
                    var componentType = componentBase.GetType();
                    try
                    {

                        var secondComponent = newGameObject.AddComponent(componentType) as DataComponentBase;
                        if (secondComponent != null)
                        {
                            secondComponent.CopyFrom(componentBase); 
                        }
                        
                        secondComponent?.AfterDeserialization();
                        Debug.Log("After Dese " + componentType);  
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError(string.Format("componentType={0}, Error: {1}", componentType, ex));
                    }
                }
            }

            // Parents are rebuilt only after every entity exists, so an object can refer to a
            // parent that appears later in the file.
            foreach (ObjectIdentifierData identif in ObjectManager.Instance.Objects)
            {
                identif.ReconstructParents();
            }

            // Destroys the loaded prefab sources held under the inactive parent.
            Destroy(hiddenParent);

            // Three frames pass before gravity comes back.
            yield return null;
            yield return null;
            yield return null;
            
            Physics.gravity = oldGravity;

            // A missing logic file is only logged, and the rebuilt objects stay in place. When the
            // file is found, the load error message is not checked before the tree is set running.
            if (File.Exists(locationLogicFilePath))
            {
                GameObject o = new GameObject("LogicRunner");
                LogicRunner logicRunner = o.AddComponent<LogicRunner>();

                logicRunner.LoadLogicFileLocal(locationLogicFilePath, referenceProvider, out var errorMessage);
                logicRunner.SetRunTree(true);
            }
            else
            {
                Debug.LogError("Failed to load " + locationLogicFilePath + " for the LogicRunner! ");
            }
        }

        /// <summary>
        /// Rebuilds a location from the entity JSON alone, taking assets from AssetDatabase. This
        /// path leaves gravity untouched and also applies the start point.
        /// </summary>
        public System.Collections.IEnumerator DeserializeLocationWithoutAssets(LocationData locationData, string locationFilePath)
        {
            if ( !File.Exists(locationFilePath) )
            {
                Debug.LogError("Location Deserialization: Location file doesn't exist at path: " + locationFilePath);
                yield break;
            }

            string objectsText = File.ReadAllText(locationFilePath);
            var results = JsonConvert.DeserializeObject<List<ExportEntity>>(objectsText, JsonSerializationHelper.CreateJsonSerializerSettings());
            DataComponentBase.SetLoadShallowAssets(false);
            DataComponentBase.SetShallowAssets(null);

            // Guid.Parse throws if the skybox id is not a guid. An unloaded skybox asset is
            // loaded, and the coroutine waits for it first.
            if (!String.IsNullOrEmpty(locationData.SkyboxAssetId))
            {
                Asset skybox = AssetDatabase.Instance.Search(Guid.Parse(locationData.SkyboxAssetId));
                if (skybox != null && !skybox.IsLoaded)
                {
                    skybox.Load();
                    yield return new WaitUntil(() => skybox.IsLoaded);
                }

                if (skybox != null)
                    RenderSettings.skybox = skybox.GetObject() as Material;
            }

            FindAnyObjectByType<SunComponent>()?.ApplyLocationSunData(locationData.SunData);
            FindAnyObjectByType<AmbientAudioComponent>()?.ApplyLocationAmbientAudioData(locationData.AmbientAudioData);
            FindAnyObjectByType<StartPointComponent>()?.SetStartPoint(locationData.StartPointData);
            
            foreach (ExportEntity gameObjectData in results)
            {
                GameObject newGameObject = null;
                List<DataComponentBase> componentBases = gameObjectData.GetDataComponents();
                // Each referenced asset is loaded and awaited one at a time before the entity is
                // instantiated. Ids unknown to AssetDatabase are logged and skipped.
                foreach (DataComponentBase componentBase in componentBases)
                {
                    var assetReferences = componentBase.GetAssetReferences();
                    if (assetReferences != null)
                    {
                        foreach (string assetId in assetReferences)
                        {
                            Asset asset = AssetDatabase.Instance.Search(Guid.Parse(assetId));
                            if (asset == null)
                            {
                                Debug.LogError("Couldn't find asset with id: " + assetId);
                                continue;
                            }
                            
                            if (!asset.IsLoaded)
                            {
                                asset.Load();
                                yield return new WaitUntil(() => asset.IsLoaded);
                            }
                        }
                    }

                    // The break happens only when the visual asset exists, and it also ends this
                    // loop. Components listed after that VisualObjectData therefore get no asset
                    // loading here. If the asset is missing, the scan goes on.
                    if (componentBase.GetType() == typeof(VisualObjectData))
                    {
                        VisualObjectData visualObjectData = (VisualObjectData)componentBase;
                        Asset asset = AssetDatabase.Instance.Search(Guid.Parse(visualObjectData.AssetGuid));
                        if (asset != null)
                        {
                            if ( asset.GetObject() is GameObject asGameObject)
                            {
                                newGameObject = Instantiate(asGameObject);
                            }
                            break;
                        }
                    }
                }

                if (newGameObject == null)
                    newGameObject = new GameObject();

                newGameObject.name = gameObjectData.GetEntityIdentifier();
                // Unlike the archive path, nothing catches exceptions here, so a failing component
                // ends the coroutine.
                foreach (DataComponentBase componentBase in componentBases)
                {
                    var componentType = componentBase.GetType();
                    var secondComponent = newGameObject.AddComponent(componentType) as DataComponentBase;
                    if (secondComponent != null)
                    {
                        secondComponent.CopyFrom(componentBase); 
                    }
                    secondComponent?.AfterDeserialization();
                }
            }

            foreach (ObjectIdentifierData identif in ObjectManager.Instance.Objects)
            {
                identif.ReconstructParents();
            }
            
            yield return null;
        }
        
        /// <summary>
        /// Saves the location scene, yielding a frame between steps. A FindObjectOfType call is
        /// expected to find a LogicRunner, whose node tree adds its asset ids. The archive is
        /// written only when withAssets is true, and an existing archive is deleted first.
        /// </summary>
        public System.Collections.IEnumerator SerializeLocation(LocationData locationData, string locationFilePath, string assetExportListFilePath, bool withAssets, string assetArchiveFilePath)
        {
            Scene locationScene = SceneManager.GetSceneByName(LOCATION_SCENE_NAME);
            GameObject[] gameObjectsScene = locationScene.GetRootGameObjects();
            
            List<GameObject> gameObjects = new List<GameObject>();
            
            foreach (GameObject go in gameObjectsScene)
                AddGameObjectsRecursively(go, gameObjects);

            List<ExportEntity> exportEntities = GenerateExportEntityList(gameObjects);

            yield return null;
            
            // The HashSet removes duplicates, so an asset used by many components or nodes is
            // exported once.
            HashSet<string> assetIds = GenerateAssetIdHashSet(exportEntities);
            if (!String.IsNullOrEmpty(locationData.SkyboxAssetId))
            {
                assetIds.Add(locationData.SkyboxAssetId);
            }

            
            LogicRunner logicRunner = FindObjectOfType<LogicRunner>();
            
            
            foreach (var nodeId in logicRunner.LocationNodeTree.GetAssetReferences())
            {
                assetIds.Add(nodeId.ToString());
            }
            
            yield return null;
            
            AssetExportList assetExportList = GenerateAssetExportList(assetIds);

            yield return null;
            
            JsonSerializerSettings settings = JsonSerializationHelper.CreateJsonSerializerSettings();
            WriteObjectAsJsonIntoFile(locationFilePath, exportEntities, settings);
            
            yield return null;

            WriteObjectAsJsonIntoFile(assetExportListFilePath, assetExportList, settings);
            
            yield return null;
            if (!withAssets)
                yield break;
            
            if (File.Exists(assetArchiveFilePath))
            {
                Debug.LogWarning("Location Serialization: Asset archive file already exist and will be overwritten at path: " + assetArchiveFilePath);
                File.Delete(assetArchiveFilePath);
            }

            using (ZipArchive zipArchive = ZipFile.Open(assetArchiveFilePath, ZipArchiveMode.Create))
                AddAssetsToLocationFile(assetExportList, zipArchive);
        }
        
        /// <summary>
        /// Builds entities from the gathered objects. Objects without data components are dropped,
        /// as are objects whose ObjectIdentifierData marks them as an exposed child. The live
        /// component instances go into each entity under the object's name.
        /// </summary>
        private List<ExportEntity> GenerateExportEntityList(List<GameObject> gameObjects)
        {
            List<ExportEntity> exportEntities = new List<ExportEntity>();
            
            foreach (GameObject go in gameObjects)
            {
                List<DataComponentBase> componentBases = go.GetComponents<DataComponentBase>().ToList();
                if(componentBases.Count == 0)
                    continue;
                
                bool isExposed = false;
                foreach (DataComponentBase comp in componentBases)
                {
                    if (comp is ObjectIdentifierData asIdentifierData && asIdentifierData.IsExposedChild)
                    {
                        isExposed = true;
                        break;
                    }
                }

                if (isExposed)
                {
                    continue;
                }
                
                exportEntities.Add(new ExportEntity(go.name, componentBases));
            }

            return exportEntities;
        }

        /// <summary>
        /// Gathers every asset reference of every component, and tolerates components that return a
        /// null list.
        /// </summary>
        private HashSet<string> GenerateAssetIdHashSet(List<ExportEntity> exportEntities)
        {
            HashSet<string> assetIds = new HashSet<string>();
            foreach (ExportEntity exportEntity in exportEntities)
            {
                List<DataComponentBase> componentBases = exportEntity.GetDataComponents(); 
                foreach (DataComponentBase componentBase in componentBases)
                {
                    List<string> assetRefs = componentBase.GetAssetReferences();
                    if (assetRefs != null)
                    {
                        foreach(string assetRef in assetRefs)
                        {
                            assetIds.Add(assetRef);
                        }
                    }        
                }
            }

            return assetIds;
        }

        /// <summary>
        /// Ids unknown to AssetDatabase are logged and left out. Each entry's guid is rewritten
        /// from metadata, so an uppercase id string is stored in lowercase hyphenated form. Entry
        /// order follows HashSet enumeration.
        /// </summary>
        private AssetExportList GenerateAssetExportList(HashSet<string> assetIds)
        {
            AssetExportList assetExportList = new AssetExportList();
            
            List<WorldBuilder.AssetManagment.Asset> assetsInUse = new List<WorldBuilder.AssetManagment.Asset>();
            foreach (string assetId in assetIds)
            {
                Asset asset = WorldBuilder.AssetManagment.AssetDatabase.Instance.Search(Guid.Parse(assetId));
                if (asset != null)
                {
                    assetsInUse.Add(asset);
                }
                else
                {
                    Debug.LogError($"Tried to add asset with guid \"{assetId}\" to asset export list");
                }
            }
            
            foreach(WorldBuilder.AssetManagment.Asset asset in assetsInUse)
            {
                AssetExport assetExport = new AssetExport
                {
                    AssetType = asset.MetaData.AssetType,
                    AssetFilename = Path.GetFileName(asset.LocalAssetPath),
                    Guid = asset.MetaData.Id.ToString()
                };
            
                assetExportList.Assets.Add(assetExport);
            }

            return assetExportList;
        }
        /// <summary>
        /// Writes obj as indented JSON. An existing file is logged as a warning and deleted before
        /// the write.
        /// </summary>
        private void WriteObjectAsJsonIntoFile(string path, System.Object obj, JsonSerializerSettings jsonSerializerSettings)
        {
            if (File.Exists(path))
            {
                Debug.LogWarning("Location Serialization: file already exist and will be overwritten at path: " + path);
                File.Delete(path);
            }
            string objJsonText = JsonConvert.SerializeObject(obj, Formatting.Indented, jsonSerializerSettings);
            File.WriteAllText(path, objJsonText);
        }

        /// <summary>
        /// Adds go and then its descendants depth-first, including inactive ones. A root A with
        /// children B (which has child C) and D gives A, B, C, D.
        /// </summary>
        private void AddGameObjectsRecursively(GameObject go, List<GameObject> gameObjects)
        {
            gameObjects.Add(go);
            foreach (Transform trans in go.transform)
            {
                AddGameObjectsRecursively(trans.gameObject, gameObjects);
            }
        }
            
    }
}
