using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Daltavio.Processes;
using UnityEngine.SceneManagement;
using UnityEngine;
using Scripts.Serialization;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using System.Linq;



/// <summary>
/// Writes every object in the location scene that has data components, leaving out exposed
/// children, as a JSON list of export entities.
/// </summary>
public class SaveExportEntitiesProcess : Process
{

    private readonly string m_LocationFilePath;
    private readonly LocationData m_LocationData;

    private const string LOCATION_SCENE_NAME = "LocationScene";

    public SaveExportEntitiesProcess(string locationFilePath,LocationData locationData) : base($"Save Export Entities to: {locationFilePath}")
    {
        m_LocationFilePath = locationFilePath;
        m_LocationData = locationData;
    }

    protected override IEnumerator ProcessFunc()
    {
        // Get all root gameobjects in location scene
        Scene locationScene = SceneManager.GetSceneByName(LOCATION_SCENE_NAME);
        GameObject[] rootGameobjects = locationScene.GetRootGameObjects();

        // Create a list of all gameobjects and their children recursively
        List<GameObject> allGameObjects = new();
        // Depth-first pre-order, so each parent comes before its children in the output.
        foreach (GameObject rootGameObject in rootGameobjects)
        {
            AddGameObjectsRecursively(rootGameObject, allGameObjects);
        }

        // Generate Export Entities from game objects
        List<ExportEntity> exportEntities = GenerateExportEntityList(allGameObjects);
        // Yields between collecting the entities and writing the file, which spreads the work over
        // two frames.
        yield return null;


        // write export entities to new location file
        JsonSerializerSettings jsonSerializerSettings = JsonSerializationHelper.CreateJsonSerializerSettings();
        WriteObjectAsJsonIntoFile(m_LocationFilePath, exportEntities, jsonSerializerSettings);
        yield return null;
    }
    
    private List<ExportEntity> GenerateExportEntityList(List<GameObject> gameObjects)
    {
        List<ExportEntity> exportEntities = new();
        foreach (GameObject gameObject in gameObjects)
        {
            // if it contains components derived from datacomponentbase that are not exposed children of other objects
            List<DataComponentBase> dataComponents = gameObject.GetComponents<DataComponentBase>().ToList();
            // Objects without data components are skipped. Their children were already added by
            // the recursion, so they are still checked.
            if (dataComponents.Count > 0)
            {
                // check if it is not an exposed child
                bool isExposedChild = false;
                foreach (DataComponentBase component in dataComponents)
                {
                    // A single identifier marked as an exposed child excludes the whole object,
                    // including its other data components.
                    if (component is ObjectIdentifierData identifier)
                    {
                        if (identifier.IsExposedChild)
                        {
                            isExposedChild = true; //skip this game object
                            break;
                        }
                    }
                }
                if (!isExposedChild)
                {
                    // Entities are named by gameObject.name, and duplicate names are kept as they
                    // are.
                    exportEntities.Add(new ExportEntity(gameObject.name, dataComponents));
                }

            }
        }

        return exportEntities;
    }

    
    private void WriteObjectAsJsonIntoFile(string path, object obj, JsonSerializerSettings jsonSerializerSettings)
    {
        if (File.Exists(path))
        {
            Debug.LogWarning($"Location Serialization: file already exists and will be overwritten at path: {path}");
            File.Delete(path);
        }

        string locationJson = JsonConvert.SerializeObject(obj, Formatting.Indented, jsonSerializerSettings);
        File.WriteAllText(path, locationJson);
    }
    
    /// <summary>
    /// Function to recursively add all game objects in a hierarchy to a list
    /// </summary>
    /// <param name="go"></param>
    /// <param name="gameObjects"></param>
    private void AddGameObjectsRecursively(GameObject go,List<GameObject> gameObjects)
    {
        // The recursion depth equals the depth of the hierarchy.
        gameObjects.Add(go);
        foreach(Transform transform in go.transform)
        {
            AddGameObjectsRecursively(transform.gameObject,gameObjects);
        }
    }
}
