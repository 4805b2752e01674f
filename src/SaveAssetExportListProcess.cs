using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using WorldBuilder.AssetManagment;
using Newtonsoft.Json;
using Daltavio.Processes;
using UnityEngine.SceneManagement;
using UnityEngine;
using Scripts.Serialization;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes;
using System;
using System.Linq;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.Serialization;

/// <summary>
/// Writes a JSON list of the assets a location needs: component references, skybox, node tree and
/// ambient audio.
/// </summary>
public class SaveAssetExportListProcess : Process
{
    // Add assets in these objects
    // Skybox
    // Node Tree
    // Ambient Audio Component
    private readonly string m_AssetExportListFilePath;
    private readonly LocationData m_LocationData;

    private const string LOCATION_SCENE_NAME = "LocationScene";

    public SaveAssetExportListProcess(string assetExportListFilePath,LocationData locationData) : base($"Save Asset Export List to: {assetExportListFilePath}")
    {
        m_AssetExportListFilePath = assetExportListFilePath;
        m_LocationData = locationData;
    }

    protected override IEnumerator ProcessFunc()
    {
        #region Collect asset ids to export
        // Collect asset guids to export
        HashSet<string> assetIds = GenerateAssetIdHashSet();
        // Yielding between steps spreads the work over several frames.
        yield return null;
        // create the asset export list
        AssetExportList assetExportList = GenerateAssetExportList(assetIds);
        yield return null;
        #endregion

        // write asset export list to file
        JsonSerializerSettings jsonSerializerSettings = JsonSerializationHelper.CreateJsonSerializerSettings();
        WriteObjectAsJsonIntoFile(m_AssetExportListFilePath, assetExportList, jsonSerializerSettings);
        yield return null;
    }

    private HashSet<string> GenerateAssetIdHashSet()
    {
        // A set, so an asset referenced by several components is listed once.
        HashSet<string> assetIds = new();

        #region Add asset references of components into asset id list
        // Get all gameobjects in the LocationScene
        Scene locationScene = SceneManager.GetSceneByName(LOCATION_SCENE_NAME);
        GameObject[] rootGameobjects = locationScene.GetRootGameObjects();
        List<GameObject> allGameObjects = new List<GameObject>();
        foreach (GameObject rootGameObject in rootGameobjects)
        {
            AddGameObjectsRecursively(rootGameObject, allGameObjects);
        }

        // Add assets needed to export from components and remove duplicates
        foreach (GameObject go in allGameObjects)
        {
            var components = go.GetComponents<DataComponentBase>().ToList();
            foreach (DataComponentBase component in components)
            {
                List<string> assetIdsFromComponent = component.GetAssetReferences();
                if (assetIdsFromComponent == null)
                    continue;
                foreach (string assetId in assetIdsFromComponent)
                {
                    // Make sure to iterate through all assets for models and prefabs and add their depdent assets such as textures and materials. These dependent assets will not be referenced.
                    Asset asset2Add = AssetDatabase.Instance.Search(Guid.Parse(assetId));
                    if (asset2Add != null && asset2Add.DependantAssets != null)
                    {
                        // Dependencies are followed one level deep only; dependants of dependants
                        // are not added.
                        foreach (string dependentAssetId in asset2Add.DependantAssets)
                        {
                            assetIds.Add(dependentAssetId);
                        }
                    }
                    assetIds.Add(assetId);
                }
            }
        }
        #endregion

        #region Add asset references of custom location based data into the asset id list

        // Assets from skybox
        {
            if (!string.IsNullOrEmpty(m_LocationData.SkyboxAssetId)) // there is a skybox selected
            {
                assetIds.Add(m_LocationData.SkyboxAssetId);
            }
        }

        // Assets from node tree
        {
            //Get Node Tree
            var logicRunner = GameObject.FindObjectOfType<LogicRunner>();
            //Get all Guids using assets
            foreach (var assetId in logicRunner.LocationNodeTree.GetAssetReferences())
            {
                assetIds.Add(assetId.ToString());
            }
        }

        // Ambient Audio Asset
        {
            // The all-zero guid means no audio is selected, as in KnobData.
            if (!string.IsNullOrEmpty(m_LocationData.AmbientAudioData.AssetGuidString) && m_LocationData.AmbientAudioData.AssetGuidString != "00000000-0000-0000-0000-000000000000")
            {
                assetIds.Add(m_LocationData.AmbientAudioData.AssetGuidString);
            }
        }
        #endregion

        return assetIds;

    }


    private AssetExportList GenerateAssetExportList(HashSet<string> assetIds)
    {
        AssetExportList assetExportList = new();

        #region Add asset export list entries
        List<Asset> assetsToBeExported = new();
        foreach (string assetIdStr in assetIds)
        {
            Asset asset = AssetDatabase.Instance.Search(Guid.Parse(assetIdStr));
            if (asset != null)
            {
                assetsToBeExported.Add(asset);
            }
            else
            {
                // Unknown ids are logged and left out of the list.
                Debug.LogError("Tried to add asset with guid \"" +assetIdStr + "\" to asset export list");
            }

        }

        foreach (Asset asset in assetsToBeExported)
        {
            AssetExport assetExport = new()
            {
                AssetType = asset.MetaData.AssetType,
                AssetFilename = Path.GetFileName(asset.LocalAssetPath),
                Guid = asset.MetaData.Id.ToString(),
            };
            assetExportList.Assets.Add(assetExport);
        }
        #endregion

        return assetExportList;
    }

    private void WriteObjectAsJsonIntoFile(string path, object obj, JsonSerializerSettings jsonSerializerSettings)
    {
        if (File.Exists(path))
        {
            Debug.LogWarning($"Location Serialization: file already exists and will be overwritten at path: {path}");
            File.Delete(path);
        }

        string assetExportListJson = JsonConvert.SerializeObject(obj, Formatting.Indented, jsonSerializerSettings);
        File.WriteAllText(path, assetExportListJson);
    }

    private void AddAssetsToLocationFile(AssetExportList assetExportList,ZipArchive zipArchive)
    {
        foreach(AssetExport asset in assetExportList.Assets)
        {
            Asset assetToAdd = AssetDatabase.Instance.Search(Guid.Parse(asset.Guid));
            if (assetToAdd != null)
            {
                if (string.IsNullOrEmpty(assetToAdd.LocalAssetPath))
                {
                    continue;
                }

                //if the asset provider is the built in provider then dont add the asset as it will be available at import
                if (((PluginBase)(object)assetToAdd.Provider).Name() == "CyvaZo.AssetManagment.BuiltInAssetsProvider")
                {
                    continue;
                }

                //create an entry for the file in the zip archive
                ZipArchiveEntry archiveEntry = zipArchive.CreateEntry(Path.GetFileName(assetToAdd.LocalAssetPath));
                //load source file 
                byte[] assetData = File.ReadAllBytes(assetToAdd.LocalAssetPath);
                using (MemoryStream assetMemoryStream = new MemoryStream(assetData))
                {
                    using (Stream archiveEntryStream = archiveEntry.Open())
                    {
                        assetMemoryStream.CopyTo(archiveEntryStream);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Function to recursively add all game objects in a hierarchy to a list
    /// </summary>
    /// <param name="go"></param>
    /// <param name="gameObjects"></param>
    private void AddGameObjectsRecursively(GameObject go,List<GameObject> gameObjects)
    {
        // Pre-order: each parent is added before its children.
        gameObjects.Add(go);
        foreach(Transform transform in go.transform)
        {
            AddGameObjectsRecursively(transform.gameObject,gameObjects);
        }
    }
}
