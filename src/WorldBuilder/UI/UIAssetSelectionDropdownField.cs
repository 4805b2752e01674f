/*
 * Wraps a dropdown listing the names of all assets of one type, with an asset list kept
 * index-aligned to the choices so a picked index maps back to an asset. The constructor searches
 * the asset database, can prepend a null entry, preselects by id and forwards changes to the
 * stored callback. SetValueWithoutNotify selects by id without firing that callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;

namespace WorldBuilder.UI
{
    public class UIAssetSelectionDropdownField : IUIAssetSelectionDropdownField
    {
        DropdownField m_DropdownField;
        public DropdownField DropdownField => m_DropdownField;
        Action<Asset> m_OnSelectedCallback;

        List<Asset> m_Assets;
        public UIAssetSelectionDropdownField(UIDropdownFactory dropdownFactory, VisualElement parent, DropdownStyles dropdownStyles, LabelStyles labelStyles, AssetTypes assetType, string label, Guid selectedAssetId, Action<Asset> onSelectedCallback, bool createNoneEntry, string noneEntryLabel)
        {
            m_Assets = AssetDatabase.Instance.Search(new List<AssetTypes>() { assetType });
            List<string> choices = m_Assets.Select((x) => { return x.MetaData.Name; }).ToList();

            if (createNoneEntry)
            {
                // Null goes in at the same index as the label, so assets and choices stay aligned;
                // with three assets, asset 0 moves to index 1.
                m_Assets.Insert(0, null);
                choices.Insert(0, noneEntryLabel);
            }

            int index = 0;

            if (selectedAssetId != Guid.Empty)
            {
                // If no id matches, index stays 0: the none entry if there is one, else the first
                // asset. The loop does not break, so with duplicate ids the last match is used.
                for (int i = 0; i < m_Assets.Count; i++)
                {
                    if (m_Assets[i] != null && m_Assets[i].MetaData.Id == selectedAssetId)
                    {
                        index = i;
                    }
                }
            }

            m_DropdownField = dropdownFactory.CreateDropdownField(parent, label, choices, index, dropdownStyles, labelStyles);


            m_OnSelectedCallback = onSelectedCallback;

            m_DropdownField.RegisterValueChangedCallback((evt) =>
            {
                int index = m_DropdownField.index;

                // Picking the none entry passes null to the callback.
                if (m_Assets != null && m_Assets.Count > index)
                {
                    m_OnSelectedCallback?.Invoke(m_Assets[index]);
                }
            });
        }

        public void SetValue(int index)
        {
            // Returns when there are no choices; otherwise index must lie within choices.
            if (m_DropdownField.choices == null || m_DropdownField.choices.Count <= 0)
            {
                return;
            }

            m_DropdownField.value = m_DropdownField.choices[index];
            m_DropdownField.label = m_DropdownField.value;
        }

        public void SetValueWithoutNotify(Guid selectedAssetId)
        {
            if (m_Assets == null || m_Assets.Count == 0)
            {
                return;
            }

            for (int i = 0; i < m_Assets.Count; i++)
            {
                Asset asset = m_Assets[i];

                // Guid.Empty selects the none entry; with no match the current value is kept.
                if(asset == null && selectedAssetId == Guid.Empty)
                {
                    m_DropdownField.SetValueWithoutNotify(m_DropdownField.choices[i]);
                    return;
                }
                else if(asset != null && asset.MetaData.Id == selectedAssetId)
                {
                    m_DropdownField.SetValueWithoutNotify(m_DropdownField.choices[i]);
                    return;
                }
            }
        }

        public void AddOnSelectedCallback(Action<Asset> onSelectedCallback)
        {
            // This replaces the stored callback, and the change handler reads the field on each
            // event, so the new callback applies from the next change.
            m_OnSelectedCallback = onSelectedCallback;
        }

        public int GetIndex()
        {
            return m_DropdownField.index;
        }
    }
}
