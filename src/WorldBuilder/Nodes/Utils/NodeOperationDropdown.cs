/*
 * Places a dropdown in a node's visual for choosing one operation name from a fixed list. Both the
 * closed dropdown and its list entries show the operation framed by optional left and right
 * labels. The callback that formats the selected value also records the current choice, and
 * Operation reports it.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;
using WorldBuilder.Plugins.UI;
using WorldBuilder.UI;

namespace WorldBuilder.Nodes.Utils
{
    public class NodeOperationDropdown
    {
        string m_Operation;
        List<string> m_OperationList;
        DropdownField m_OperationDropdown;
        string m_LeftValueLabel;
        string m_RightValueLabel;
        /// <summary>
        /// Holds the start value until the dropdown first formats its selection. After that it
        /// holds the most recently selected entry.
        /// </summary>
        public string Operation => m_Operation;

        public NodeOperationDropdown(string operationStarValue, string leftValueLabel, string rightValueLabel, List<string> operationList)
        {
            m_Operation = operationStarValue;
            m_OperationList = operationList;
            m_LeftValueLabel = leftValueLabel;
            m_RightValueLabel = rightValueLabel;
        }

        public void InsertVisual(IUIElementFactory elementFactory, VisualElement nodeBox)
        {
            // A start value not found in the list falls back to index 0.
            int selectedOperationIndex = FindSelectedOperation(m_Operation);
            m_OperationDropdown = elementFactory.CreateDropdownField(null, "", m_OperationList, selectedOperationIndex, DropdownStyles.Node | DropdownStyles.Background);
            m_OperationDropdown.formatSelectedValueCallback += FormatString;
            m_OperationDropdown.formatListItemCallback += FormatListCallback;
            // Placed as the node box's second child.
            nodeBox.Insert(1, m_OperationDropdown);
        }

        int FindSelectedOperation(string operation)
        {
            for(int i=0; i < m_OperationList.Count; i++)
            {
                if (operation == m_OperationList[i])
                {
                    return i;
                }
            }
            return 0;
        }

        string FormatString(string inString)
        {
            // Display formatting doubles as selection tracking, so m_Operation follows each change
            // the dropdown shows.
            m_Operation = inString;

            // With both labels empty, the entry is shown as is. With only the right label, "+" and
            // "B" give "+ B". Otherwise both labels frame it: "A", "+" and "B" give "A + B".
            if (string.IsNullOrEmpty(m_LeftValueLabel) && string.IsNullOrEmpty(m_RightValueLabel))
            {
                return inString;
            }

            if (string.IsNullOrEmpty(m_LeftValueLabel))
            {
                return $"{inString} {m_RightValueLabel}";
            }

            return $"{m_LeftValueLabel} {inString} {m_RightValueLabel}";
        }

        /// <summary>
        /// Formats list entries the same way as the selected value, but leaves m_Operation
        /// unchanged, so browsing the list does not alter Operation.
        /// </summary>
        string FormatListCallback(string inString)
        {
            if (string.IsNullOrEmpty(m_LeftValueLabel) && string.IsNullOrEmpty(m_RightValueLabel))
            {
                return inString;
            }

            if (string.IsNullOrEmpty(m_LeftValueLabel))
            {
                return $"{inString} {m_RightValueLabel}";
            }

            return $"{m_LeftValueLabel} {inString} {m_RightValueLabel}";
        }
    }
}
