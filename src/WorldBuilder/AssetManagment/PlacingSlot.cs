/*
 * A placing slot holds a list of assets with one selected index and raises
 * OnAssetAssignmentChanged with the newly selected asset, or null, whenever the assignment or
 * selection changes. An empty slot is a list with one null entry, so the code checks entry 0 for
 * null instead of checking for an empty list. AssignAsset adds loaded assets at once and loads the
 * others through a LoadAssetProcess, finishing the add in its completion callback. Pending
 * processes are tracked so that SetSlotIndexCoroutine can wait for them before restoring a
 * selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WorldBuilder.Core;
using WorldBuilder.Plugins;
using Daltavio.Processes;
using UnityEngine;

namespace WorldBuilder.AssetManagment
{
    public class PlacingSlot
    {
        private bool m_IsAssignable;

        private List<Asset> m_Assets = new List<Asset>(); // the dynamic slots can hold multiple assets (i.e. images, fonts, etc.)
        private List<Process> m_LoadAssetProcesses = new List<Process>();

        /// <summary>
        /// Index into m_Assets; Asset and CanBePlaced read the entry it points to.
        /// </summary>
        private int m_SlotIndex;

        private IReferenceProvider m_ReferenceProvider;

        #region PROPERTIES
        public event Action<Asset> OnAssetAssignmentChanged;

        public bool IsAssignable { get { return m_IsAssignable; } }
        public bool IsAssigned { get { return m_Assets.Count > 0; } }

        public Asset Asset { get { return m_Assets[m_SlotIndex]; } }
        public List<Asset> Assets { get { return m_Assets; } }
        public int SlotIndex { get { return m_SlotIndex; } }

        public IReferenceProvider ReferenceProvider { get { return m_ReferenceProvider; } }

        #endregion PROPERTIES

        public PlacingSlot(bool isAssignable, IReferenceProvider referenceProvider, Asset asset = null)
        {
            m_IsAssignable = isAssignable;
            // A null default gives the slot its single null entry, the empty state.
            m_Assets.Add(asset);
            m_ReferenceProvider = referenceProvider;
        }

        public PlacingSlot(bool isAssignable, IReferenceProvider referenceProvider, Asset[] assets)
        {
            m_IsAssignable = isAssignable;
            // The group constructor copies the array into a new list, so later adds do not touch
            // the caller's array.
            m_Assets = assets.ToList();
            m_ReferenceProvider = referenceProvider;
        }

        public void AssignAsset(Asset asset, bool showProgressScreen = true)
        {
            // The cursor is reset before any check, even on slots that refuse the assignment.
            m_ReferenceProvider.CursorController.SetCursor(ICursorController.Modes.Default);

            if (!m_IsAssignable)
                return;

            if (asset != null && !asset.CanBeInADynamicSlot()) 
                return;

            if (asset == null)
            {
                // A null asset changes nothing and only tells listeners that there is no asset.
                OnAssetAssignmentChanged?.Invoke(asset);
                return;
            }

            // An asset already in the slot is ignored, so each asset appears at most once.
            if (m_Assets.Contains(asset))
                return;

            if (asset.IsLoaded)
            {
                // The null placeholder is replaced at index 0; otherwise the asset is appended and
                // selected. For example, slot [A] with B assigned becomes [A, B] with index 1.
                if (m_Assets[0] == null)
                {
                    m_SlotIndex = 0;
                    m_Assets[0] = asset;
                }
                else
                {
                    m_Assets.Add(asset);
                    m_SlotIndex = m_Assets.Count - 1;
                }
                OnAssetAssignmentChanged?.Invoke(asset);
            }
            else
            {
                Process loadAssetProcess = new LoadAssetProcess(asset);
                // The asset is added only when the load completes, but the process is dropped from
                // tracking whatever its status is.
                loadAssetProcess.onFinished += (status) =>
                {
                    if (status == Process.ProcessStatus.Completed)
                    {
                        if (m_Assets[0] == null)
                        {
                            m_SlotIndex = 0;
                            m_Assets[0] = asset;
                        }
                        else
                        {
                            m_Assets.Add(asset);
                            m_SlotIndex = m_Assets.Count - 1;
                        }
                        OnAssetAssignmentChanged?.Invoke(asset);
                    }
                    m_LoadAssetProcesses.Remove(loadAssetProcess);
                };

                if (showProgressScreen)
                    m_ReferenceProvider.ProgressScreen.Show(loadAssetProcess);

                loadAssetProcess.Start();
                // Tracked so that SetSlotIndexCoroutine can tell when every pending load has
                // finished.
                m_LoadAssetProcesses.Add(loadAssetProcess);
            }
        }

        public void UnAssignAsset(Asset asset)
        {
            // A single-entry slot is emptied back to one null entry, whichever asset was passed
            // in.
            if (m_Assets.Count == 1)
            {
                m_Assets[0] = null;
                OnAssetAssignmentChanged?.Invoke(null);
                m_SlotIndex = 0;
                return;
            }

            int removedIndex = m_Assets.IndexOf(asset);
            m_Assets.Remove(asset);

            // Removing an asset before the selection shifts the index down so the same asset stays
            // selected: [A, B, C] at index 2 without A becomes [B, C] at index 1. Removing the
            // last, selected asset clamps the index instead.
            if (removedIndex >= 0 && removedIndex < m_SlotIndex)
                m_SlotIndex--;

            if (m_SlotIndex >= m_Assets.Count)
                m_SlotIndex = m_Assets.Count - 1;
                
            OnAssetAssignmentChanged?.Invoke(m_Assets[m_SlotIndex]);
        }

        public void ChangeSelectedAsset(Asset asset)
        {
            m_SlotIndex = m_Assets.IndexOf(asset);
            OnAssetAssignmentChanged?.Invoke(asset);
        }

        public void SetSlotIndex(int slotIndex)
        {
            m_SlotIndex = slotIndex;
            OnAssetAssignmentChanged?.Invoke(m_Assets[slotIndex]);
        }

        public IEnumerator SetSlotIndexCoroutine(int slotIndex, int assetsCount)
        {
            // Polls once per frame end until every pending load process has finished.
            while (m_LoadAssetProcesses.Count > 0)
            {
                yield return new WaitForEndOfFrame();
            }

            // Clamps to the assets actually present: a saved index of 2 with only two assets
            // loaded becomes 1.
            m_SlotIndex = Math.Min(slotIndex, m_Assets.Count - 1);
            OnAssetAssignmentChanged?.Invoke(m_Assets[m_SlotIndex]);
        }

        public void Clear()
        {
            // A new list replaces the old one, holding the single null entry that marks an empty
            // slot.
            m_Assets = new List<Asset>() { null };
            m_SlotIndex = 0;
            OnAssetAssignmentChanged?.Invoke(null);
        }

        public bool CanBePlaced()
        {
            // An empty selected entry cannot be placed.
            if (m_Assets[m_SlotIndex] == null) return false;
            return m_Assets[m_SlotIndex].CanBePlaced();
        }
    }
}
