using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using WorldBuilder.Core;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Plugins;

namespace WorldBuilder.Nodes
{
    /// <summary>
    /// Loads, Saves, updates and runs tha Logic (node system) associated with the worlds and current locations.
    /// </summary>
	public class LogicRunner : MonoBehaviour, ILogicRunner
	{
        private const string TEMP_FILE_NAME = "currentLocationLogicTempFile.wbl"; // Use this to save logic of the new locations, until it is saved for an Explodable Book.

        [SerializeField] private GameObject m_ReferenceProviderGO;
        [SerializeField] private NodeTreeVisualizer m_NodeTreeVisualizer; // Could also be outside of the scene (in which case this can't be serialized.)

        /// <summary>
        /// Node tree of the world (contains nodes like Time on and Playtime.)
        /// </summary>
        private NodeTree m_WorldNodeTree;
        private NodeFile m_WorldNodeFile;

        /// <summary>
        /// Node tree of the current location (contains nodes like Go To.)
        /// </summary>
        private NodeTree m_LocationNodeTree;
        private NodeFile m_LocationNodeFile;

        // Controls the Execution of the node tree updates
        private bool m_RunTree = false;

        public event Action<bool> OnIsRunningChanged;

        private IReferenceProvider m_ReferenceProvider;
        private NodeFactory m_NodeFactory;

        private bool m_HasCurrentLocationLogicFileBeenLoaded = false; // Set if everything was setup correctly inside the logic editor for the current location.

        // ----------------------------------------------  Properties ----------------------------------------
        public NodeTree WorldNodeTree { get { return m_WorldNodeTree; } }
        public NodeFile WorldNodeFile { get { return m_WorldNodeFile; } }
        public string WorldNodeFilePath
        {
            get
            {
                return "";
            }
        }
        public NodeTree LocationNodeTree { get { return m_LocationNodeTree; } }
        public NodeFile LocationNodeFile { get { return m_LocationNodeFile; } }
        /// <summary>
        /// Needs m_ReferenceProvider, which is set in Start or by LoadLogicFileLocal.
        /// </summary>
        public string LocationNodeFilePath { get { return m_ReferenceProvider.LoadedLocation.LogicPath; } }
        public bool IsRunning
        {
            get
            {
                return m_RunTree;
            }
        }

        // --------------------------------- Callbacks --------------------------------------------------------

        private void Awake()
        {
            m_NodeFactory = new NodeFactory();
            // With this subscription, every switch to running fires the StartNodes once before
            // Update begins running the UpdateNodes.
            this.OnIsRunningChanged += StartRun;
        }

        private void OnDestroy()
        {
            this.OnIsRunningChanged -= StartRun;
        }

        private void Start()
        {
            m_ReferenceProvider = m_ReferenceProviderGO.GetComponent<IReferenceProvider>();
            m_ReferenceProvider.OnLocationLoaded += OnLocationLoaded;
        }

        private void OnLocationLoaded(ILocation location)
        {
            StartCoroutine(LoadLogicFileCoroutine(location));
        }

        /// <summary>
        /// Toggles between start and stop of logic execution and notifies subscribers (e.g. VariablesView.cs).
        /// </summary>
        public void ToggleSimulationMode()
        {
            // Subscribers, StartRun included, are notified below with the new state.
            m_RunTree = !m_RunTree;

            if (m_RunTree)
            {
                Debug.Log("Logic is RUNNING");
            }
            else
            {
                Debug.Log("Logic is STOPPED");
            }

            this.OnIsRunningChanged?.Invoke(m_RunTree);
        }

        /// <summary>
        /// Updates the runtime world and locations node trees every frame while logic is running.
        /// </summary>
        private void Update()
        {
            if (!m_RunTree) { return; }

            // The world tree runs before the location tree every frame; a tree that is still null
            // is skipped.
            RunNodeTree(m_WorldNodeTree);
            RunNodeTree(m_LocationNodeTree);
        }

        public void RefreshNodeFactory()
        {
            m_NodeFactory?.Refresh();
        }

        public void LoadLogicFileLocal(string path, IReferenceProvider referenceProvider, out string fileContent)
        {
            m_ReferenceProvider = referenceProvider;

            // Load from logic path.
            m_LocationNodeFile = LoadNodeTree(path, out m_LocationNodeTree, out fileContent);
            m_LocationNodeTree.CompileIO();
            m_LocationNodeTree.LogicRunner = this;
            // Allows OnLogicEditorClosed to write the temp file for this location.
            m_HasCurrentLocationLogicFileBeenLoaded = true;
        }

        public void SetRunTree(bool runTree)
        {
            // The event fires even when the value is unchanged, so calling this with true again
            // runs the start nodes again.
            m_RunTree = runTree;
            this.OnIsRunningChanged?.Invoke(m_RunTree);
        }

        public void OnLogicEditorClosed()
        {
            // Don't do anything for a location that doesn't have a logic file, to prevent overwriting the former location logic by another location logic file.
            if (!m_HasCurrentLocationLogicFileBeenLoaded) { return; }

            NodeFile locationNodeFile = new NodeFile();
            string locationFileContent = locationNodeFile.SaveToJsonString(m_LocationNodeTree);

            m_NodeTreeVisualizer.SaveCurrentZoomAndPanState();

            // keep the empty file ".wbl" that has been created on "setup logic".
            if (string.IsNullOrEmpty(locationFileContent))
            {
                // "{}" is needed here because SaveTempLogicFile refuses null or empty content.
                locationFileContent = "{}";
            }

            SaveTempLogicFile(locationFileContent);

            // The node file is replaced even though only the temp file was written, not the
            // location logic path.
            m_LocationNodeFile = locationNodeFile;

            // explodable books:
            // - for saving the logic file this function is not used => SaveNodeTrees() (directly from SceneManager::SaveContent())
            // - for loading the new logic file for each new location this function is not used => LoadLogicFileLocal() (directly from SceneManager::RestorePrevSceneContent())
            // - Saving of modified node file for current location only (temp file)
        }

        public void SetHasCurrentLocationLogicFileBeenLoaded(bool value)
        {
            m_HasCurrentLocationLogicFileBeenLoaded = value;
        }

        private NodeFile LoadNodeTree(string path, out NodeTree nodeTree, out string fileContent)
        {
            bool runTreeOldValue = m_RunTree;

            string fileContentString = "{}";

            nodeTree = new NodeTree(m_ReferenceProvider, m_NodeFactory);
            // A freshly loaded tree starts with no group selected.
            nodeTree.CurrentGroupGuid = NodeTree.INVALID_GUID;
            try
            {
                StreamReader reader = File.OpenText(path);
                fileContentString = reader.ReadToEnd();
                fileContent = fileContentString;
                reader.Close();
            }
            catch (Exception)
            {
                m_RunTree = runTreeOldValue;
                // On a read failure the caller still gets the fresh empty tree, an empty NodeFile
                // and "{}" content.
                fileContent = "{}";
                return new NodeFile();
            }

            NodeFile nodeFile = NodeFile.LoadFromJsonString(fileContentString);

            nodeFile.BuildTree(nodeTree, m_ReferenceProvider);

            Debug.Log("successfully loaded NodeTree file from " + path);

            m_RunTree = runTreeOldValue;

            return nodeFile;
        }

        /// <summary>
        /// Calls Start Run for the world and location node trees when it receives the new logic run state as a parameter (isRunning). Does nothing when the parameter is false/!isRunning.
        /// </summary>
        private void StartRun(bool isRunning)
        {
            if (!isRunning) { return; }

            StartRunNodeTree(m_WorldNodeTree);
            StartRunNodeTree(m_LocationNodeTree);
        }

        private void SaveTempLogicFile(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                Debug.LogError("Couldn't save logic temp file, because fileContent is null or empty.");
                return;
            }

            // A single fixed temp file is shared by all locations, so each save overwrites the
            // previous location's content.
            StreamWriter sr = File.CreateText(Path.Combine(Application.temporaryCachePath, TEMP_FILE_NAME));
            sr.Write(content);
            sr.Close();

            Debug.Log("Saved Temporary wbl file");
        }

        private string LoadTempLogicFile()
        {
            string content;
            try
            {
                StreamReader reader = File.OpenText(Path.Combine(Application.temporaryCachePath, TEMP_FILE_NAME));
                content = reader.ReadToEnd();
                reader.Close();
            }
            catch (Exception e)
            {
                // A missing or unreadable temp file yields null, which SaveNodeTree treats the
                // same as empty content.
                content = null;
                Debug.LogException(e);
            }

            return content;
        }

        private void RunNodeTree(NodeTree nodeTree)
        {
            if(nodeTree == null) { return; }

            foreach (KeyValuePair<Guid, NodeBase> kvp in nodeTree.NodeList)
            {
                // Only UpdateNodes run each frame. StartNodes run only when the running state
                // switches on.
                UpdateNode node = kvp.Value as UpdateNode;
                if (node != null)
                {
                    node.Run();
                }
            }
        }

        private void StartRunNodeTree(NodeTree nodeTree)
        {
            if (nodeTree == null) { return; }

            foreach (KeyValuePair<Guid, NodeBase> kvp in nodeTree.NodeList)
            {
                StartNode node = kvp.Value as StartNode;
                if (node != null)
                {
                    node.Run();
                }
            }
        }

        public void SaveNodeTree(NodeTree tree)
        {
            // Only the location tree is written; any other tree passed in, the world tree
            // included, returns without saving.
            if (tree == m_LocationNodeTree)
            {
                NodeFile file = SaveNodeTree(tree, LocationNodeFilePath, out string fileContent);

                // The temp file gets the same content as the location logic path.
                SaveTempLogicFile(fileContent);

                // A null file means the content came from the temp file or is "{}", so the
                // previously loaded node file is kept.
                if (file != null)
                {
                    m_LocationNodeFile = file;
                }
            }
        }

        public void SaveNodeTrees() 
        {
            SaveNodeTree(m_LocationNodeTree);
            SaveNodeTree(m_WorldNodeTree);
        }

        private NodeFile SaveNodeTree(NodeTree nodeTree, string filePath, out string fileContent)
        {
            NodeFile nodeFile = new NodeFile();
            fileContent = nodeFile.SaveToJsonString(nodeTree);

            // Check if the fileContent is empty.
            string loadedFromTempNote = "";
            // When the tree serializes to nothing, the temp file's content is written instead, and
            // the null result tells the caller to keep its previous node file.
            if (string.IsNullOrEmpty(fileContent))
            {
                fileContent = LoadTempLogicFile();
                loadedFromTempNote = " (copied from temporary node file)";
                nodeFile = null; // Flag for the caller that we couldn't create a valid file.
            }

            // Unless we couldn't load the temp file, set a new content for the nodes file.
            if(string.IsNullOrEmpty(fileContent))
            {
                fileContent = "{}";
                loadedFromTempNote = " (node file is still empty)";
            }

            StreamWriter writer = File.CreateText(filePath);
            writer.Write(fileContent);
            writer.Close();

            Debug.Log("saved NodeFile  " + filePath + loadedFromTempNote);

            return nodeFile;
        }

        private IEnumerator LoadLogicFileCoroutine(ILocation location)
        {
            // Waits one frame after the location-loaded event before reading the logic file.
            yield return null;

            // This also swaps the reference provider for the one from Start and marks the location
            // as loaded. A missing file still yields an empty tree and "{}" content.
            LoadLogicFileLocal(location.LogicPath, m_ReferenceProvider, out string fileContent);
            
            // Keep temporary notes file updated, in case the user does not save before moving on to a new location.
            SaveTempLogicFile(fileContent);
        }
    }
}
