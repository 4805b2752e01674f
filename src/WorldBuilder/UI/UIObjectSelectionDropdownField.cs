/*
 * Wraps a DropdownField that lists ObjectManager objects of one data type. m_Objects and the
 * displayed names are kept parallel by index, so the field's index picks the object handed to the
 * selection callback. Exposed children of the listed objects can be appended after them, and an
 * optional null "none" entry sits at index 0. Repeated names get numbered suffixes so every choice
 * text is distinct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UIElements;
using WorldBuilder.Core.Components;

namespace WorldBuilder.UI
{
    public class UIObjectSelectionDropdownField : IUIObjectSelectionDropdownField
    {
        DropdownField m_DropdownField = default;
        Action<ObjectIdentifierData> m_OnSelectedCallback = default;

        /// <summary>
        /// Parallel to the dropdown's choices; a null entry at index 0 stands for the none choice.
        /// </summary>
        List<ObjectIdentifierData> m_Objects = default;

        public DropdownField DropdownField => m_DropdownField;

        public UIObjectSelectionDropdownField(UIDropdownFactory dropdownFactory, VisualElement parent, DropdownStyles dropdownStyles, LabelStyles labelStyles, string label, Guid selectedObjectId, Type filterDataType, Action<ObjectIdentifierData> onSelectedCallback, bool createNoneEntry, string noneEntryLabel, bool includeExposedChildren)
        {
            m_Objects = ObjectManager.Instance.GetList(filterDataType);
            if (includeExposedChildren)
            {
                List<ObjectIdentifierData> exposedChildrenObjects = new();
                // Adds only one level of exposed children, and only of the type-filtered objects;
                // the children themselves are not filtered by type.
                foreach (ObjectIdentifierData objectIdentifierData in m_Objects)
                {
                    foreach (string childGuid in objectIdentifierData.ExposedChildGuids)
                    {
                        ObjectIdentifierData childObjectIdentifierData = ObjectManager.Instance.GetObjectIdentifierData(childGuid);
                        if (childObjectIdentifierData != null)
                        {
                            exposedChildrenObjects.Add(childObjectIdentifierData);
                        }
                    }
                }
                m_Objects.AddRange(exposedChildrenObjects);
            }

            List<string> names = m_Objects.Select(x => x.Name).ToList();
            if (createNoneEntry)
            {
                // Inserting into both lists at 0 keeps object and name indexes aligned.
                m_Objects.Insert(0, null);
                names.Insert(0, noneEntryLabel);
            }
            names = ModifyObjectNames(names);

            int index = 0;
            // The default Guid means no preselection, so index 0 is used, which is the none entry
            // when present. The loop keeps the last match.
            if (selectedObjectId != default)
            {
                for (int i = 0; i < m_Objects.Count; ++i)
                {
                    ObjectIdentifierData currentObjectIdentifierData = m_Objects[i];
                    if (currentObjectIdentifierData?.Guid == selectedObjectId)
                    {
                        index = i;
                    }
                }
            }

            m_DropdownField = dropdownFactory.CreateDropdownField(parent, label, names, index, dropdownStyles, labelStyles);

            m_OnSelectedCallback = onSelectedCallback;
            m_DropdownField.RegisterValueChangedCallback(evt =>
            {
                int index  = m_DropdownField.index;
                // The count check stops an index past the end of the object list from being read;
                // the none entry passes null to the callback.
                if (m_Objects != null && m_Objects.Count > index)
                {
                    m_OnSelectedCallback?.Invoke(m_Objects[index]);
                }
            });
        }

        /// <summary>
        /// The index must be within the choices. Assigning value notifies listeners, so the
        /// selection callback runs, and the label is then set to the chosen text.
        /// </summary>
        public void SetValue(int index)
        {
            if (m_DropdownField.choices == null || m_DropdownField.choices.Count <= 0)
            {
                return;
            }

            m_DropdownField.value = m_DropdownField.choices[index];
            m_DropdownField.label = m_DropdownField.value;
        }

        /// <summary>
        /// Skips the none entry, so no Guid selects it; if nothing matches, the current value is
        /// kept, and no callback runs either way.
        /// </summary>
        public void SetValueWithoutNotify(Guid selectedObjectGuid)
        {
            if (m_Objects == null || m_Objects.Count == 0)
            {
                return;
            }

            for (int i = 0; i < m_Objects.Count; ++i)
            {
                ObjectIdentifierData currentObjectIdentifierData = m_Objects[i];
                if (currentObjectIdentifierData == null)
                {
                    continue;
                }

                if (currentObjectIdentifierData.Guid == selectedObjectGuid)
                {
                    m_DropdownField.SetValueWithoutNotify(m_DropdownField.choices[i]);
                }
            }
        }

        /// <summary>
        /// Replaces the callback given to the constructor rather than adding to it; only one is
        /// kept.
        /// </summary>
        public void AddOnSelectedCallback(Action<ObjectIdentifierData> onSelectedCallback)
        {
            m_OnSelectedCallback = onSelectedCallback;
        }

        public int GetIndex()
        {
            return m_DropdownField.index;
        }

        /// <summary>
        /// Counts occurrences and suffixes each repeat with its count, e.g. ["Tree", "Rock",
        /// "Tree", "Tree"] becomes ["Tree", "Rock", "Tree(2)", "Tree(3)"].
        /// </summary>
        List<string> ModifyObjectNames(List<string> objectNames)
        {
            Dictionary<string, int> nameCount = new();
            List<string> newNames = new();

            foreach (var name in objectNames)
            {
                if(nameCount.ContainsKey(name))
                {
                    nameCount[name]++;
                    newNames.Add($"{name}({nameCount[name]})");
                }
                else
                {
                    nameCount[name] = 1;
                    newNames.Add(name);
                }
            }

            return newNames;
        }
    }
}
