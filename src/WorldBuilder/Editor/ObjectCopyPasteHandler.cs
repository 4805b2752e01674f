/*
 * Copies, cuts, pastes and duplicates selected world objects by going through the system clipboard
 * as JSON. Each object is stored as its data components plus its name, and the group also stores
 * the centroid of the objects' positions. When pasting, new GameObjects are created, either by
 * instantiating a loaded asset or as empty objects. The stored components are then re-added and
 * filled in, each pasted object gets a new identity, and the objects are moved relative to the
 * cursor or kept where they were. The new identifier GUIDs are kept in LastPastedObjects, and the
 * pasted objects become the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using WorldBuilder.Plugins;
using Scripts.Serialization;

namespace WorldBuilder.Editor
{
    /// <summary>
    /// A serializable snapshot of one object. Json.NET writes the private fields under the names
    /// given here and ignores the public accessors, so each value appears only once in the JSON.
    /// </summary>
    public class ObjectCopy
    {
        [JsonIgnore]
        public List<DataComponentBase> DataComponents => m_DataComponents;

        [JsonIgnore]
        public string GameObjectName => m_GameObjectName;

        [JsonProperty("DataComponents")]
        private List<DataComponentBase> m_DataComponents;

        [JsonProperty("GameObjectName")]
        private string m_GameObjectName;

        public ObjectCopy(List<DataComponentBase> dataComponents, string gameObjectName)
        {
            m_DataComponents = dataComponents;
            m_GameObjectName = gameObjectName;
        }
    }

    /// <summary>
    /// The top-level clipboard payload. GroupPosition is the centroid of the copied objects and
    /// acts as the anchor when the group is placed at the cursor.
    /// </summary>
    public class ObjectGroupCopy
    {
        [JsonIgnore]
        public List<ObjectCopy> ObjectCopies => m_ObjectCopies;

        [JsonIgnore]
        public Vector3 GroupPosition => m_GroupPosition;

        [JsonProperty("ObjectCopies")]
        private List<ObjectCopy> m_ObjectCopies;

        /// <summary>
        /// Stored as a Unity.Mathematics float3, which converts implicitly from Vector3 in the
        /// constructor and back to Vector3 in the GroupPosition getter.
        /// </summary>
        [JsonProperty("GroupPosition")]
        private Unity.Mathematics.float3 m_GroupPosition;

        public ObjectGroupCopy(List<ObjectCopy> objectCopies, Vector3 groupPosition)
        {
            m_ObjectCopies = objectCopies;
            m_GroupPosition = groupPosition;
        }
    }

    public class ObjectCopyPasteHandler : MonoBehaviour
    {
        [SerializeField]
        private ReferenceProvider m_ReferenceProvider;

        [SerializeField]
        private WorldEditor m_WorldEditor;

        [SerializeField]
        private MouseHandler m_MouseHandler;
        
        /// <summary>
        /// Null until the first paste whose JSON deserializes to a usable group. After that it
        /// holds the fresh GUIDs given to pasted identifier components, and it is replaced on each
        /// such paste. Pasted objects without ObjectIdentifierData add nothing to it.
        /// </summary>
        private List<Guid> m_LastPastedObjects = null;

        public List<Guid> LastPastedObjects => m_LastPastedObjects;

        /// <summary>
        /// Copy returns the same selection list it serialized. If serialization throws for an
        /// object with exposed children, the clipboard keeps its previous content, because the
        /// assignment never runs.
        /// </summary>
        public List<WorldEditor.SelectedObject> Copy()
        {
            var selectedObjects = m_WorldEditor.SelectedGameObjects;
            GUIUtility.systemCopyBuffer = SerializeSelectedObjects(selectedObjects);
            return selectedObjects;
        }

        /// <summary>
        /// Copying happens first, so an exception there leaves every selected object untouched.
        /// After a successful copy, each object is deregistered from ObjectManager if it has an
        /// identifier, then destroyed, and finally the selection is cleared.
        /// </summary>
        public void Cut()
        {
            var copyCopies = Copy();
            foreach (var selectedObject in copyCopies)
            {
                var objectIdentifier = selectedObject.gameObject.GetComponent<ObjectIdentifierData>();
                
                //Deregister gameObject if it is a registered WorldBuilder object.
                if (objectIdentifier != null)
                {
                    ObjectManager.Instance.DeregisterObject(objectIdentifier);
                }
                
                UnityEngine.GameObject.Destroy(selectedObject.gameObject);
            }
            
            m_WorldEditor.DeselectAll();
        }

        public void Paste()
        {
            PasteObjectGroup(GUIUtility.systemCopyBuffer);
        }

        /// <summary>
        /// Duplicate works through the system clipboard, so it also overwrites whatever the user
        /// last copied. The duplicates keep their original positions instead of following the
        /// cursor.
        /// </summary>
        public void Duplicate()
        {
            Copy();
            PasteObjectGroup(GUIUtility.systemCopyBuffer, true);
        }

        /// <summary>
        /// If any selected object has an exposed child or is one, the whole copy is aborted with an
        /// exception. Each object contributes all its DataComponentBase components and its name.
        /// The group position is the centroid of the objects' world positions.
        /// </summary>
        private string SerializeSelectedObjects(List<WorldEditor.SelectedObject> selectedObjects)
        {
            List<GameObject> selectedGameiObjects = selectedObjects.Select(selectedObject => selectedObject.gameObject).ToList();
            
            List<ObjectCopy> serializedObjectCopies = new List<ObjectCopy>();
            List<Vector3> positions = new List<Vector3>();
            
            foreach (GameObject selectedObject in selectedGameiObjects)
            {
                ObjectIdentifierData objectIdentifierData = selectedObject.GetComponent<ObjectIdentifierData>();
                
                //Check if the object has exposed children and if so, cancel the copying.
                if (objectIdentifierData != null)
                {
                    if (objectIdentifierData.HasExposedChild || objectIdentifierData.IsExposedChild)
                    {
                        throw new Exception("Copying or duplicating of Objects with Exposed Children is not supported yet");
                    }
                }
                
                ObjectCopy objectCopy = new ObjectCopy(selectedObject.GetComponents<DataComponentBase>().ToList(), selectedObject.name);
                serializedObjectCopies.Add(objectCopy);
                positions.Add(selectedObject.transform.position);
            }

            ObjectGroupCopy objectGroupCopy = new ObjectGroupCopy(serializedObjectCopies, Centroid(positions));
            return JsonConvert.SerializeObject(objectGroupCopy, Formatting.Indented, JsonSerializationHelper.CreateJsonSerializerSettings());
        }
        
        /// <summary>
        /// Invalid JSON is logged and the paste is ignored. Null content or a missing object list
        /// returns silently and leaves LastPastedObjects as it was. Each object is pasted on its
        /// own, so one failure is logged and skipped while the others still appear. Only the
        /// objects that were actually spawned end up selected.
        /// </summary>
        private void PasteObjectGroup(string serializedObjectGroup, bool pasteAtSamePosition = false)
        {
            ObjectGroupCopy deserializedObjectGroup;
            try
            {
                deserializedObjectGroup = JsonConvert.DeserializeObject<ObjectGroupCopy>(serializedObjectGroup,
                    JsonSerializationHelper.CreateJsonSerializerSettings());
            }
            catch (JsonException exception)
            {
                Debug.LogError("Clipboard content could not be pasted. " + exception);
                return;
            }

            if (deserializedObjectGroup == null || deserializedObjectGroup.ObjectCopies == null)
            {
                return;
            }

            var spawnedObjects = new List<GameObject>();
            m_LastPastedObjects = new List<Guid>();
            foreach (var objectCopy in deserializedObjectGroup.ObjectCopies)
            {
                try
                {
                    // The cursor position is read again for each pasted object.
                    var spawnedObject = PasteNewObject(objectCopy, deserializedObjectGroup.GroupPosition,
                        m_MouseHandler.GetPositionUnderCursor(), pasteAtSamePosition);
                    if (spawnedObject != null)
                    {
                        spawnedObjects.Add(spawnedObject);
                    }
                }
                catch (Exception exception)
                {
                    Debug.LogError("Pasting or duplicating of new object failed. " + exception);
                }
            }

            //Select copied / pasted objects
            m_WorldEditor.SelectObjects(spawnedObjects.ToArray());
        }

        /// <summary>
        /// Components are added in one pass and filled in a second pass. This way every component
        /// already exists on the object before any CopyFrom or AfterDeserialization call runs. The
        /// method returns null when the source asset is not loaded.
        /// </summary>
        private GameObject PasteNewObject(ObjectCopy objectCopy, Vector3 groupPosition, Vector3 mousePosition, bool pasteAtSamePosition = false)
        {
            var spawnedObject = CreateNewGameObject(objectCopy);
            if (spawnedObject == null)
            {
                return null;
            }

            foreach (var component in objectCopy.DataComponents)
            {
                spawnedObject.AddComponent(component.GetType());
            }

            foreach (var component in objectCopy.DataComponents)
            {
                var type = component.GetType();
                var addedComponent = spawnedObject.GetComponent(type) as DataComponentBase;
                OnComponentAdded(addedComponent, component, groupPosition, mousePosition, pasteAtSamePosition);
            }

            return spawnedObject;
        }

        /// <summary>
        /// Copies the saved state into the new component and then adjusts its identity or position.
        /// AfterDeserialization is called last, so it sees the adjusted values. A missing component
        /// is only logged.
        /// </summary>
        private void OnComponentAdded(DataComponentBase component, DataComponentBase originalComponent, Vector3 groupPosition,
            Vector3 mousePosition, bool pasteAtSamePosition)
        {
            if (component != null)
            {
                component.CopyFrom(originalComponent);
                if (component is ObjectIdentifierData objectIdentifier)
                {
                    // The copy gets a name suffix and a fresh GUID so it does not share an
                    // identity with the original object. The new GUID is recorded for
                    // LastPastedObjects.
                    objectIdentifier.ChangeName(objectIdentifier.Name + " (Copy)");
                    Guid newGuid = Guid.NewGuid();
                    objectIdentifier.ChangeGuid(newGuid);
                    m_LastPastedObjects.Add(newGuid);
                }
                else if (component is TransformData transformData)
                {
                    //Transform group to cursor position
                    if (pasteAtSamePosition == false)
                    {
                        // Each object keeps its offset from the group centroid while the centroid
                        // moves under the cursor. For example, centroid (2,0,2), saved position
                        // (3,0,2) and cursor (10,0,5) give a new position of (11,0,5).
                        var newPosition = mousePosition + (transformData.SerializedPosition - groupPosition);
                        transformData.ChangePosition(newPosition);
                    }
                    //Preserve the position in the group
                    else
                    {
                        transformData.ChangePosition(transformData.SerializedPosition);
                    }
                }

                component.AfterDeserialization();
            }
            else
            {
                Debug.LogError("Couldn't get freshly added component of spawned object");
            }
        }

        /// <summary>
        /// An object with a VisualObjectData is rebuilt by instantiating its asset from the asset
        /// database, and that asset must already be loaded. Any other object starts as a new empty
        /// GameObject named after the copy. A malformed asset GUID makes Guid.Parse throw, and
        /// PasteObjectGroup catches and logs that exception.
        /// </summary>
        private GameObject CreateNewGameObject(ObjectCopy objectCopy)
        {
            var assetGuidAsString = TryGetVisualObjectAssetGuid(objectCopy);
            if (String.IsNullOrEmpty(assetGuidAsString) == false)
            {
                var assetGuid = Guid.Parse(assetGuidAsString);
                var asset = m_ReferenceProvider.AssetDatabase.Search(assetGuid);
                if (asset.IsLoaded == false)
                {
                    Debug.LogError("Couldn't copy object because asset is not loaded");
                    return null;
                }

                return UnityEngine.GameObject.Instantiate(asset.GetObject() as GameObject);
            }
            return new GameObject(objectCopy.GameObjectName + " (Copy)");
        }

        /// <summary>
        /// Returns the asset GUID of the first VisualObjectData found, or an empty string when
        /// there is none, which CreateNewGameObject treats as having no asset.
        /// </summary>
        private string TryGetVisualObjectAssetGuid(ObjectCopy objectCopy)
        {
            foreach (DataComponentBase component in objectCopy.DataComponents)
            {
                if (component is VisualObjectData)
                {
                    return ((VisualObjectData)component).AssetGuid;
                }
            }

            return "";
        }

        /// <summary>
        /// The centroid is the arithmetic mean of the positions: for example, (0,0,0) and (2,0,4)
        /// give (1,0,2). With an empty list, zero is divided by zero and every component becomes
        /// NaN.
        /// </summary>
        private Vector3 Centroid(List<Vector3> positions)
        {
            Vector3 centroid = Vector3.zero;
            foreach (var position in positions)
            {
                centroid += position;
            }

            return centroid / positions.Count;
        }
    }
}
