/*
 * Turns a toolbar slot element into a drag source that places the slot's asset in the 3D workspace
 * or applies it to an object there. A left press captures the pointer and clones the slot's look
 * into a floating element. When the slot can be placed, it also spawns a hidden preview object
 * without colliders. Moves then drag the clone, and the preview is shown only while placing inside
 * the workspace. Releasing the capture tears down the clone and preview, then, if the drag is
 * still active, asks the PlacingManager to place at a hit point or cursor position, or to apply
 * onto the hit object.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.UI
{
    using AssetManagment;
    using Core;
    using WorldBuilder.Core.Components;

    public class UIPlacingDragAndDropManipulator : PointerManipulator
    {
        /// <summary>
        /// Layer index written onto the preview object and every child transform it contains.
        /// </summary>
        private const int GIZMO_LAYER = 7;

        private PlacingSlot m_Slot;
        private PlacingManager m_PlacingManager;
        private CursorController m_CursorController;
        private UIAssetSelectionPanel m_AssetSelectionPanel;
        private UIAssetBrowser m_UIAssetBrowser;

        /// <summary>
        /// Press-time positions; CalcTargetPosition adds the pointer's travel since the press to
        /// the element's start position.
        /// </summary>
        private Vector2 m_TargetStartPosition = Vector2.zero;
        private Vector3 m_PointerStartPosition = Vector3.zero;

        private Camera m_Camera;
        /// <summary>
        /// Set by a left press; PointerUpHandler clears it when the pointer is released over the
        /// slot's own parent, so the capture-out handler only cleans up instead of placing.
        /// </summary>
        private bool m_IsActive;

        private VisualElement m_GrabVisual;
        private GameObject m_Gizmo;

        /// <summary>
        /// Assigning target registers the pointer callbacks on that element right away through the
        /// Manipulator base class.
        /// </summary>
        public UIPlacingDragAndDropManipulator(PlacingSlot slot, VisualElement dragableObject, PlacingManager placingManager, CursorController cursorController, UIAssetSelectionPanel assetSelectionPanel, UIAssetBrowser uiAssetBrowser, Camera camera)
        {
            this.m_Slot = slot;
            this.target = dragableObject;
            this.m_PlacingManager = placingManager;
            this.m_CursorController = cursorController;
            this.m_AssetSelectionPanel = assetSelectionPanel;
            this.m_UIAssetBrowser = uiAssetBrowser;
            this.m_Camera = camera;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<PointerDownEvent>(PointerDownHandler);

            target.RegisterCallback<PointerMoveEvent>(PointerMoveHandler);

            target.RegisterCallback<PointerUpEvent>(PointerUpHandler);
            target.RegisterCallback<PointerCaptureOutEvent>(PointerCaptureOutHandler);

            target.RegisterCallback<PointerEnterEvent>(OnPointerEnter);
            target.RegisterCallback<PointerLeaveEvent>(OnPointerExit);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<PointerDownEvent>(PointerDownHandler);
          
            target.UnregisterCallback<PointerMoveEvent>(PointerMoveHandler);

            target.UnregisterCallback<PointerUpEvent>(PointerUpHandler);
            target.UnregisterCallback<PointerCaptureOutEvent>(PointerCaptureOutHandler);

            target.UnregisterCallback<PointerEnterEvent>(OnPointerEnter);
            target.UnregisterCallback<PointerLeaveEvent>(OnPointerExit);
        }

        /// <summary>
        /// While an asset from the browser is held, the cursor shows Grabbing over the slot and
        /// goes back to Grab when it leaves.
        /// </summary>
        private void OnPointerEnter(PointerEnterEvent eventData)
        {
            if (m_UIAssetBrowser.HasGrabbedObject)
            {
                m_CursorController.SetCursor(ICursorController.Modes.Grabbing);
            }
        }

        private void OnPointerExit(PointerLeaveEvent eventData)
        {
            if (m_UIAssetBrowser.HasGrabbedObject)
            {
                m_CursorController.SetCursor(ICursorController.Modes.Grab);
            }
        }

        /// <summary>
        /// Buttons are checked in order: button 1 lists the slot's assigned assets, any other
        /// non-left button opens the selection panel on assignable slots and is otherwise ignored,
        /// and only the left button starts a drag.
        /// </summary>
        private void PointerDownHandler(PointerDownEvent evt)
        {
          
            if (evt.button == 1)
            {
                m_AssetSelectionPanel.ShowAssignedAssets(m_Slot, target.parent.worldBound, target.parent);
                return;
            }

            if (m_Slot.IsAssignable && evt.button != 0)
            {
                m_AssetSelectionPanel.Show(m_Slot, target.parent.worldBound, target.parent);
                return;
            }

            if (evt.button != 0)
            {
                return;
            }

            m_TargetStartPosition = target.transform.position;
            m_PointerStartPosition = evt.position;

            // Capture keeps move and up events coming to this element after the pointer leaves it;
            // releasing it later raises PointerCaptureOutEvent, where all drop handling happens.
            target.CapturePointer(evt.pointerId);
            m_CursorController.SetCursor(ICursorController.Modes.Grab);
            m_GrabVisual = CreateClone(target);

            // m_Gizmo stays null for slots that cannot be placed, or if the asset's object is not
            // a GameObject, and the move handler then skips the preview.
            if (m_Slot.CanBePlaced())
            {
                m_Gizmo = InstantiateGizmo(m_Slot.Asset);
            }

            m_IsActive = true;
        }

        private void PointerMoveHandler(PointerMoveEvent evt)
        {
            if (m_IsActive && target.HasPointerCapture(evt.pointerId))
            {
                // The mode is queried on every move, so the cursor and preview follow changes
                // while dragging.
                var mode = m_PlacingManager.GetMode(m_Slot.Asset);

                m_GrabVisual.transform.position = CalcTargetPosition(evt.position);

                if (mode == PlacingManager.Modes.Applying)
                {
                    m_CursorController.SetCursor(ICursorController.Modes.Grabbing);
                }
                else
                {
                    m_CursorController.SetCursor(ICursorController.Modes.Grab);
                }

                if (m_Gizmo != null)
                {
                    // The preview is visible only inside the workspace in Placing mode, and it is
                    // moved to the world position under the cursor either way.
                    m_Gizmo.SetActive(m_PlacingManager.IsInWorkspace() && mode == PlacingManager.Modes.Placing);
                    m_Gizmo.transform.position = m_PlacingManager.GetPositionUnderCursor();
                }
            }
        }

        private void PointerUpHandler(PointerUpEvent evt)
        {
            if (m_IsActive && target.HasPointerCapture(evt.pointerId))
            {
                // The pointer position is converted into the parent's local space because
                // ContainsPoint tests local coordinates; a release over the slot counts as a
                // click, not a drop.
                if (target.parent.ContainsPoint(target.parent.WorldToLocal(evt.position)))
                {
                    // An assignable slot opens the selection panel on that click.
                    if (m_Slot.IsAssignable)
                    {
                        m_AssetSelectionPanel.Show(m_Slot, target.parent.worldBound, target.parent);
                    }
                    
                    m_IsActive = false;
                }

                // Releasing here fires PointerCaptureOutHandler, which sees whether m_IsActive was
                // cleared above.
                target.ReleasePointer(evt.pointerId);
            }
        }

        private void PointerCaptureOutHandler(PointerCaptureOutEvent evt)
        {
            // Clean-up runs before the mode checks, so clone and preview go away even when nothing
            // is placed.
            CleanUp();
            if (m_IsActive)
            {
                var mode = m_PlacingManager.GetMode(m_Slot.Asset);

                if (mode == PlacingManager.Modes.Placing)
                {
                    if (m_PlacingManager.IsInWorkspace())
                    {

                        // A hit within 5 world units of the camera is used as the drop point.
                        // Example: a hit 3 units away places there, a hit 8 units away falls back
                        // to GetPositionUnderCursor.
                        if (m_PlacingManager.TryGetClosestHitObject(out RaycastHit hit) && Vector3.Distance(hit.point, m_Camera.transform.position) <= 5)
                        {
                            m_PlacingManager.TryPlacingAndTryApply(m_Slot.Asset, hit.point);
                        }
                        else
                        {
                            m_PlacingManager.TryPlacingAndTryApply(m_Slot.Asset, m_PlacingManager.GetPositionUnderCursor());
                        }
                    }
                }
                else
                {
                    if (mode == PlacingManager.Modes.Applying)
                    {
                        if (m_PlacingManager.IsInWorkspace())
                        {
                            if (m_PlacingManager.TryGetClosestHitObject(out RaycastHit hit))
                            {
                                // The collider may sit on a child, so this walks up to the object
                                // carrying ObjectIdentifierData; with none found nothing is
                                // applied.
                                GameObject hitGo = GetObjectIdentifierObject(hit.collider.gameObject);
                                if (hitGo != null)
                                {
                                    m_PlacingManager.TryApply(m_Slot.Asset, hitGo);
                                }
                            }
                        }
                    }
                }
            }

            m_IsActive = false;
        }

        /// <summary>
        /// Example: start position (10,20), pointer moved from (100,100) to (130,90) gives delta
        /// (30,-10) and position (40,10). That position is taken as local to the target, turned
        /// into world space and then into the clone parent's space.
        /// </summary>
        private Vector2 CalcTargetPosition(Vector3 pointerPosition)
        {
            var pointerDelta = pointerPosition - m_PointerStartPosition;
            var targetPosition = new Vector2(m_TargetStartPosition.x + pointerDelta.x, m_TargetStartPosition.y + pointerDelta.y);
            var target_in_local_space = target.LocalToWorld(targetPosition);
            return m_GrabVisual.parent.WorldToLocal(target_in_local_space);
        }

        private void CleanUp()
        {
            if (m_Gizmo != null)
            {
                UnityEngine.Object.Destroy(m_Gizmo);
                m_Gizmo = null;
            }

            m_GrabVisual?.RemoveFromHierarchy();
            m_GrabVisual = null;

            // The cursor is reset to Arrow after every drag, whatever the result.
            m_CursorController.SetCursor(ICursorController.Modes.Arrow);
        }

        /// <summary>
        /// The clone ignores picking so it never sits between the pointer and the elements below.
        /// It copies the original's classes and inline background image. It is absolutely
        /// positioned in the original's grandparent at the original's on-screen spot.
        /// </summary>
        private VisualElement CreateClone(VisualElement original)
        {
            VisualElement clone = new VisualElement
            {
                pickingMode = PickingMode.Ignore
            };

            foreach (var item in original.GetClasses())
            {
                clone.AddToClassList(item);
            }

            clone.style.backgroundImage = original.style.backgroundImage;
            clone.style.position = UnityEngine.UIElements.Position.Absolute;
            original.parent.parent.Add(clone);
            clone.transform.position = original.parent.parent.WorldToLocal(original.LocalToWorld(original.transform.position));


            return clone;
        }

        /// <summary>
        /// The instance is stripped of all colliders, including inactive ones, and moved to
        /// GIZMO_LAYER, then left inactive until a move shows it. It returns null when the asset's
        /// object is not a GameObject.
        /// </summary>
        private GameObject InstantiateGizmo(Asset asset)
        {
            var gizmoPrefab = asset.GetObject() as GameObject;

            GameObject gizmo = null;
            if (gizmoPrefab != null)
            {
                gizmo = UnityEngine.Object.Instantiate(gizmoPrefab);

                //remove colliders
                foreach (var collider in gizmo.GetComponentsInChildren<Collider>(true))
                {
                    UnityEngine.Object.Destroy(collider);
                }

                //set layer
                foreach (var transform in gizmo.GetComponentsInChildren<Transform>(true))
                {
                    transform.gameObject.layer = GIZMO_LAYER;
                }

                gizmo.SetActive(false);
            }

            return gizmo;
        }

        private GameObject GetObjectIdentifierObject(GameObject hitGo)
        {
            // Returns the hit object itself if it has ObjectIdentifierData, otherwise the nearest
            // ancestor with it, or null.
            if (hitGo == null) return null;
            // Fist check if the hit is the right object.
            if (hitGo.GetComponent<ObjectIdentifierData>() != null) return hitGo;
            // If not - check Parent.
            var hitDataInParent = hitGo.GetComponentInParent<ObjectIdentifierData>();
            return hitDataInParent != null ? hitDataInParent.gameObject : null;
        }

    }

}
