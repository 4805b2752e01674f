/*
 * Manages object selection and the transform gizmo in the editor's location view. On mouse-down,
 * the control key decides between toggling and replacing the selection. MouseHandler raycasts are
 * tested against the gizmo layer first, then the object layer, and each hit is climbed to a
 * selectable root. While the LogicRunner runs, a hit with ButtonData is pushed, and released on
 * mouse-up, instead of being selected. At most one gizmo lives in m_EditGizmo; it is built from
 * the current mode's prefab and placed on the last selected object, and a mode change destroys and
 * rebuilds it. Loading a location or project clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.InputSystem;
using WorldBuilder.Editor;
using WorldBuilder.Plugins;
using Object = UnityEngine.Object;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;

namespace WorldBuilder.Editor
{
    public class WorldEditor : MonoBehaviour, IWorldEditor
    {
        [SerializeField] ReferenceProvider m_ReferenceProvider;
        [SerializeField] CameraController m_CameraController;
        [SerializeField] Core.Commands.CommandMapper m_CommandMapper;
        [SerializeField] InputAction m_ControlKey;
        [SerializeField] MouseHandler m_MouseHandler;
        [SerializeField] LayerMask m_ObjectsLayer;
        [SerializeField] Nodes.LogicRunner m_LogicRunner;
        [SerializeField] AssetManagment.PlacingManager m_PlacingManager;

        [Header("Editor Gizmos")]
        [SerializeField] LayerMask m_GizmoLayer;
        [SerializeField] GameObject m_RotatePrefab;
        [SerializeField] GameObject m_TranslatePrefab;
        [SerializeField] GameObject m_ScalePrefab;

        public event Action<EditMode> OnEditModeChanged;
        /// <summary>
        /// The argument is whether anything is selected afterwards; batch calls turn off the
        /// per-item events and raise this once at the end.
        /// </summary>
        public event Action<bool> OnSelectionChanged;

        public enum EditMode
        {
            Translate = 0,
            Rotate = 1,
            Scale = 2
        }

        /// <summary>
        /// One selection entry; SpecialObject is set only when the object itself has
        /// SpecialSceneObject, and that object is told to EndSelection on deselect.
        /// </summary>
        public class SelectedObject
        {
            public SpecialSceneObject SpecialObject;

            public GameObject gameObject;
        }

        // List of Selected Objects.
        List<SelectedObject> m_SelectedObjects = new List<SelectedObject>();

        EditMode m_EditMode = EditMode.Translate;

        /// <summary>
        /// The single live gizmo, or null when hidden; clearing it makes GetEditGizmo build a fresh
        /// one from the current mode's prefab.
        /// </summary>
        GameObject m_EditGizmo;

        Core.Components.ButtonData m_PushedButton;

        public bool IsAnythingSelected => m_SelectedObjects.Count > 0;

        /// <summary>
        /// Returns the live list rather than a copy, so callers that change it change the selection
        /// without raising OnSelectionChanged or moving the gizmo.
        /// </summary>
        public List<SelectedObject> SelectedGameObjects => m_SelectedObjects;

        void OnEnable()
        {
            m_ControlKey.Enable();
            m_ReferenceProvider.OnLocationLoaded += OnLocationLoaded;
            m_ReferenceProvider.OnProjectLoaded += OnProjectLoaded;
        }

        void OnDisable()
        {
            m_ControlKey.Disable();
            m_ReferenceProvider.OnLocationLoaded -= OnLocationLoaded;
            m_ReferenceProvider.OnProjectLoaded -= OnProjectLoaded;
        }

        public void OnMouseButtonDown()
        {
            var isControlPressed = m_ControlKey.IsPressed();

            ClickOnObject(isControlPressed);
        }

        public void TestSelected(bool isAnythingSelected)
        {
            if (isAnythingSelected)
            {
                Debug.Log("selection changed");
            }
            else
            {
                Debug.Log("nothing is currently selected");
            }
        }

        /// <summary>
        /// The early return keeps a repeated request from rebuilding the gizmo or raising
        /// OnEditModeChanged; listeners hear of the change before the old gizmo is destroyed.
        /// </summary>
        public void EnterTranslateMode()
        {
            if (m_EditMode == EditMode.Translate)
                return;

            m_EditMode = EditMode.Translate;
            OnEditModeChanged?.Invoke(m_EditMode);

            var position = Vector3.zero;
            var rotation = Quaternion.identity;

            // Destroy only takes effect at frame end, so the field is nulled here; otherwise
            // GetEditGizmo would still see the old gizmo and ShowGizmo would keep the previous
            // mode's handles.
            if (m_EditGizmo != null)
            {
                position = m_EditGizmo.transform.position;
                rotation = m_EditGizmo.transform.rotation;

                // kill previous gizmo:
                Destroy(m_EditGizmo);
                m_EditGizmo = null;
            }
            ShowGizmo();
        }

        /// <summary>
        /// Same steps as EnterTranslateMode, with the rotate prefab chosen when ShowGizmo rebuilds.
        /// </summary>
        public void EnterRotateMode()
        {
            if (m_EditMode == EditMode.Rotate)
                return;

            m_EditMode = EditMode.Rotate;
            OnEditModeChanged?.Invoke(m_EditMode);

            var position = Vector3.zero;
            var rotation = Quaternion.identity;

            if (m_EditGizmo != null)
            {
                position = m_EditGizmo.transform.position;
                rotation = m_EditGizmo.transform.rotation;

                // kill previous gizmo:
                Destroy(m_EditGizmo);
                m_EditGizmo = null;
            }
            ShowGizmo();
        }

        /// <summary>
        /// Same steps as EnterTranslateMode, with the scale prefab.
        /// </summary>
        public void EnterScaleMode()
        {
            if (m_EditMode == EditMode.Scale)
                return;

            m_EditMode = EditMode.Scale;
            OnEditModeChanged?.Invoke(m_EditMode);

            var position = Vector3.zero;
            var rotation = Quaternion.identity;

            if (m_EditGizmo != null)
            {
                position = m_EditGizmo.transform.position;
                rotation = m_EditGizmo.transform.rotation;

                // kill previous gizmo:
                Destroy(m_EditGizmo);
                m_EditGizmo = null;
            }
            ShowGizmo();
        }

        /// <summary>
        /// Replaces the selection as a batch: the clear and each add run with callbacks off, then
        /// one event reports the final state. An empty array ends with false and the gizmo hidden
        /// by ShowGizmo.
        /// </summary>
        public void SelectObjects(GameObject[] objects)
        {
            DeselectAll(false);

            foreach (var item in objects)
            {
                SelectObject(item, false);
            }

            OnSelectionChanged?.Invoke(SelectedGameObjects.Count > 0);
            ShowGizmo();
        }

        /// <summary>
        /// Ends special selection for the entries in order, then empties the list. The gizmo is
        /// hidden and false is raised only when something was selected and callbacks are on; with
        /// false, the caller must refresh the gizmo itself, as SelectObjects does through
        /// ShowGizmo.
        /// </summary>
        public void DeselectAll(bool invokeChangedCallback = true)
        {
            var anythingSelected = false;
            // An exception from EndSelection stops the loop and is discarded, but the list is
            // still cleared below.
            try
            {
                foreach (var item in m_SelectedObjects)
                {
                    anythingSelected = true;
                    EndSpecialSelection(item);
                }
            }
            catch {}

            m_SelectedObjects.Clear();
            if (anythingSelected && invokeChangedCallback)
            {
                HideGizmo();
                OnSelectionChanged?.Invoke(false);
            }
        }

        /// <summary>
        /// Keeps selection order and skips entries with no ObjectIdentifierData on the selected
        /// object itself; children are not searched.
        /// </summary>
        public List<ObjectIdentifierData> GetSelectedObjectIdentifiers()
        {
            var selectedIdentifiers = new List<ObjectIdentifierData>();

            foreach (var item in m_SelectedObjects)
            {
                var identifier = item.gameObject.GetComponent<ObjectIdentifierData>();

                if (identifier != null)
                {
                    selectedIdentifiers.Add(identifier);
                }
            }

            return selectedIdentifiers;
        }

        void OnLocationLoaded(Core.ILocation location)
        {
            DeselectAll();
        }

        /// <summary>
        /// The placing slots load in a coroutine on this component, and the selection is cleared at
        /// once without waiting for it.
        /// </summary>
        void OnProjectLoaded(Core.IProject project)
        {
            StartCoroutine(m_PlacingManager.LoadPlacingSlots());
            DeselectAll();
        }
        
        void ClickOnObject(bool ctrlKeyIsPressed)
        {
            if (!m_MouseHandler.IsInLocationViewWorkSpace)
            {
                return;
            }
            
            // A gizmo hit returns before any deselection, so the current selection and gizmo stay
            // as they are.
            if (IsClickOnGizmo())
                return;

           
            // The raycast runs before deselecting because RaycastNextObject prefers roots not yet
            // selected. With A selected at 2 m and B behind it at 5 m, a plain click picks B and
            // the next click picks A, cycling through overlapping objects.
            var nextObjectToSelect = RaycastNextObject();
            

            if (!ctrlKeyIsPressed)
            {
                DeselectAll(true);
            }

            if (nextObjectToSelect == null)
            {
                HideGizmo();
                return;
            }

            // A control-click on a selected root removes it; RaycastNextObject returns a selected
            // root only when no hit has an unselected root.
            if (ctrlKeyIsPressed && FindGameObjectFromSelected(nextObjectToSelect) != null)
            {
                DeselectObject(nextObjectToSelect);
            }
            else
            {
                // During a logic run, ButtonData anywhere under the hit root is pushed instead of
                // selected, after a plain click has already cleared the selection.
                if (m_LogicRunner.IsRunning)
                {
                    var button = nextObjectToSelect.GetComponentInChildren<Core.Components.ButtonData>();

                    if (button != null)
                    {
                        PushButton(button);
                    }
                    else
                    {
                        SelectObject(nextObjectToSelect);
                    }
                }
                else
                {
                    SelectObject(nextObjectToSelect);
                }
            }

            ShowGizmo();
        }

        #region Gizmos

        void HideGizmo()
        {
            if (m_EditGizmo != null)
            {
                Destroy(m_EditGizmo);
                m_EditGizmo = null;
            }
        }

        /// <summary>
        /// Reuses the existing gizmo when there is one; only its position and target are set, so
        /// its rotation stays as instantiated.
        /// </summary>
        void ShowGizmo()
        {
            // No selected Objects.
            if (m_SelectedObjects.Count == 0)
            {
                HideGizmo();
                return;
            }
            var gizmo = GetEditGizmo();

            var position = CalcGizmoPosition();

            gizmo.transform.position = position;
            // The prefab must carry GizmoScript on its root, since the result is used without a
            // null check; the target is the last selected entry, matching CalcGizmoPosition.
            gizmo.GetComponent<RuntimeGizmos.Scripts.GizmoScript>().GizmoTarget = m_SelectedObjects[m_SelectedObjects.Count - 1].gameObject.transform;
        }

        GameObject GetEditGizmo()
        {
            var position = Vector3.zero;

            if (m_EditGizmo == null)
            {
                switch (m_EditMode)
                {
                    case EditMode.Rotate:
                        m_EditGizmo = Instantiate(m_RotatePrefab, position, Quaternion.identity);
                        break;
                    case EditMode.Translate:
                        m_EditGizmo = Instantiate(m_TranslatePrefab, position, Quaternion.identity);
                        break;
                    case EditMode.Scale:
                        m_EditGizmo = Instantiate(m_ScalePrefab, position, Quaternion.identity);
                        break;
                }
            }

            return m_EditGizmo;
        }

        Vector3 CalcGizmoPosition()
        {
            var position = Vector3.zero;
            // lets do only last selected object:
            if (m_SelectedObjects.Count == 0)
            {
                return position;
            }
            return m_SelectedObjects[m_SelectedObjects.Count - 1].gameObject.transform.position;
        }

        #endregion

        /// <summary>
        /// Any hit on the gizmo layer counts, whatever its distance compared with object hits.
        /// </summary>
        bool IsClickOnGizmo()
        {
            return m_MouseHandler.TestHit(m_GizmoLayer).Length > 0;
        }

        GameObject RaycastNextObject()
        {
            RaycastHit[] hits = m_MouseHandler.TestHit(m_ObjectsLayer);
            if (hits.Length == 0) return null;

            // Sorted nearest first, in place, so the loop below picks the closest unselected root.
            Array.Sort(hits, (RaycastHit a, RaycastHit b) => a.distance.CompareTo(b.distance));

            foreach (var obj in hits)
            {
                var go = obj.transform.gameObject;
                var go_root = FindSelectableRoot(go);

                if (go_root != null && !IsObjectSelected(go_root))
                    return go_root;
            }

            // Reached when no hit has an unselected root; returns the nearest hit's root, which
            // may be null. For example, with A at 2 m and B at 5 m both selected, A is returned.
            return FindSelectableRoot(hits[0].transform.gameObject);
        }

        /// <summary>
        /// Climbs from obj through its parents to the first object with TransformData, PrefabRoot
        /// or SpecialSceneObject, checked in that order at each level; returns null once past the
        /// scene root.
        /// </summary>
        GameObject FindSelectableRoot(GameObject obj)
        {
            while (obj != null)
            {
                if (obj.GetComponent<Core.Components.TransformData>() != null)
                    return obj; // TransformData identifies GOs that can be selected

                if (obj.GetComponent<PrefabRoot>() != null)
                    return obj; // prefabs don't have TransformData. obj.transform is equal to actual transform of prefab. 

                if (obj.GetComponent<SpecialSceneObject>() != null)
                    return obj; // for checkpoint objects and others

                obj = obj.transform.parent?.gameObject;
            }

            return null;
        }

        bool IsObjectSelected(GameObject obj)
        {
            return m_SelectedObjects.Any(selected => selected.gameObject == obj);
        }

        /// <summary>
        /// Removes the entry before ending its special selection, then reports the remaining state;
        /// the gizmo is left to the caller, as ClickOnObject calls ShowGizmo afterwards.
        /// </summary>
        void DeselectObject(GameObject go)
        {
            var objectToDeselect = FindGameObjectFromSelected(go);

            if(objectToDeselect == null)
                return;

            m_SelectedObjects.Remove(objectToDeselect);
            EndSpecialSelection(objectToDeselect);

            OnSelectionChanged?.Invoke(IsAnythingSelected);
        }

        /// <summary>
        /// Clearing SpecialObject keeps a later call on the same entry from calling EndSelection
        /// twice.
        /// </summary>
        static void EndSpecialSelection(SelectedObject item)
        {
            if (item.SpecialObject != null)
                item.SpecialObject.EndSelection();
            item.SpecialObject = null;
        }

        /// <summary>
        /// Checks only go itself, not its parents; when SpecialSceneObject is there, it adds an
        /// entry, starts selection and returns true so SelectObject skips the TransformData path.
        /// </summary>
        bool CheckAndHAndleSpecialObjects(GameObject go, bool invokeChangedCallback = true)
        {
            GameObject obj = null;
            SpecialSceneObject specialSceneObject = go.GetComponent<SpecialSceneObject>();

            if (specialSceneObject != null)
            {
                obj = go;
                m_SelectedObjects.Add(new SelectedObject(){SpecialObject = specialSceneObject, gameObject = go});
                specialSceneObject.StartSelection();

                if (invokeChangedCallback)
                {
                    OnSelectionChanged?.Invoke(true);
                }
            }

            return obj != null;
        }

        /// <summary>
        /// Non-special objects are selected through the nearest object with TransformData, either
        /// go or an ancestor; with none up to the root, nothing is added and no event fires.
        /// </summary>
        void SelectObject(GameObject go, bool invokeChangedCallback = true)
        {
            if (CheckAndHAndleSpecialObjects(go))
            {
                return;
            }

            if (FindGameObjectFromSelected(go) == null)
            {
                while(go.GetComponent<Core.Components.TransformData>() == null)
                {
                    if (go.transform.parent == null)
                    {
                        return;
                    }

                    go = go.transform.parent.gameObject;
                }
                
                m_SelectedObjects.Add(new SelectedObject(){gameObject = go});

                if (invokeChangedCallback)
                {
                    OnSelectionChanged?.Invoke(true);
                }
            }
        }

        /// <summary>
        /// Returns the nearest object with PrefabRoot, either go or an ancestor, or go itself when
        /// none has one.
        /// </summary>
        GameObject FindPrefabRootObject(GameObject go)
        {
            var root = go;
            while(true)
            {
                if (root.GetComponent<PrefabRoot>() != null)
                    return root;

                if (root.transform.parent == null)
                {
                    root = null;
                    break;
                }

                root = root.transform.parent.gameObject;
            }

            if(root == null)
                return go;
            else
                return root;
        }

        SelectedObject FindGameObjectFromSelected(GameObject go)
        {
            foreach (var item in m_SelectedObjects)
            {
                if (item.gameObject == go)
                {
                    return item;
                }
            }
            return null;
        }

        #region Nodes Debugging

        /// <summary>
        /// Sends a press now and subscribes for mouse-up so the release goes to the same button;
        /// unsubscribing there makes each press produce one release.
        /// </summary>
        void PushButton(Core.Components.ButtonData buttonData)
        {
            m_PushedButton = buttonData;

            m_PushedButton.InvokeTestPush(true);

            m_MouseHandler.onMouseUp.AddListener(InvokeTestPushMouseUp);
        }

        void InvokeTestPushMouseUp()
        {
            m_PushedButton.InvokeTestPush(false);

            m_MouseHandler.onMouseUp.RemoveListener(InvokeTestPushMouseUp);
        }

        #endregion

    }
}
