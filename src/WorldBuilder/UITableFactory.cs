/*
 * Builds UI Toolkit tables from stylesheet classes and inline sizes. CreateTable validates labels
 * and widths, then builds a root holding an optional header row from CreateLabels and a vertical
 * scroll view. It wraps that root in a UITable together with this factory, the widths and the
 * entry style. Each CreateEntry overload builds one row, either from strings or from existing
 * elements wrapped in cells, and sizes item i from widths[i]. Style enums are tested as bit flags
 * through the IsStyle overloads, so several classes can apply at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.UI;
using Worldbuilder.UI;

namespace WorldBuilder
{
    public class UITableFactory
    {
        private const string STANDARD_STYLE_NAME = "table-standard";
        private const string ONLY_ENTRIES_STYLE_NAME_ = "table-only-entries";
        private const string STANDARD_SCROLL_VIEW_STYLE_NAME = "table-standard-scroll-view";
        private const string STANDARD_LABEL_CONTAINER_STYLE_NAME = "table-standard-label-container";
        private const string STANDARD_LABEL_STYLE_NAME = "table-standard-label";
        private const string STANDARD_ENTRY_CONTAINER_STYLE_NAME = "table-standard-entry-container";
        private const string STANDARD_ENTRY_CONTAINER_ODD_STYLE_NAME = "table-standard-entry-container-odd";
        private const string STANDARD_ENTRY_STYLE_NAME = "table-standard-entry";

        private const string DRAGGABLE_TABLE_ENTRY_CONTAINER_STYLE_NAME = "table-draggable-entry-container";
        private const string DRAGGABLE_TABLE_ENTRY_STYLE_NAME = "table-draggable-entry";
        private const string NO_PADDING_ENTRY_CONTAINER_STYLE_NAME = "table-no-padding-entry";

        public IUITable CreateTable(VisualElement parent, string[] labels, int[] widths,
            TableStyles styles = TableStyles.Standard,
            TableLabelStyles labelStyle = TableLabelStyles.Standard,
            TableEntryStyles entryStyle = TableEntryStyles.Standard,
            string name = "", IUITable.Selectability selectability = IUITable.Selectability.Disabled)
        {
            // With OnlyEntries there is no header, so only widths are required. Otherwise every
            // label needs a matching width: three labels need exactly three widths.
            if (IsStyle(TableStyles.OnlyEntries, styles))
            {
                if (widths == null)
                {
                    throw new Exception("Invalid data exception");
                }
            }
            else if (labels == null || labels.Length == 0 || widths == null || labels.Length != widths.Length) 
            {
                throw new Exception("Invalid data exception");
            }

            VisualElement root = new VisualElement();
            root.name = name;
            if(IsStyle(TableStyles.Standard, styles))
            {
                root.AddToClassList(STANDARD_STYLE_NAME);
            }

            if (IsStyle(TableStyles.OnlyEntries, styles))
            {
                // If both flags are set, the root carries both the standard and the only-entries
                // classes.
                root.AddToClassList(ONLY_ENTRIES_STYLE_NAME_);
            }

            parent?.Add(root);

            // The header is added before the scroll view, so it comes first in the root's child
            // order, above the scrolling rows.
            if (!IsStyle(TableStyles.OnlyEntries, styles))
            {
                CreateLabels(root, labels, widths, labelStyle);
            }

            ScrollView scrollView = new ScrollView();
            scrollView.name = name;
            scrollView.mode = ScrollViewMode.Vertical;
            scrollView.AddToClassList(STANDARD_SCROLL_VIEW_STYLE_NAME);
            if (IsStyle(TableStyles.AlwaysShowScrollbar, styles))
            {
                scrollView.verticalScrollerVisibility = ScrollerVisibility.Hidden;
                scrollView.horizontalScrollerVisibility = ScrollerVisibility.Hidden;
            }
            else
            {
                scrollView.verticalScrollerVisibility = ScrollerVisibility.AlwaysVisible;
            }

            root.Add(scrollView);
            // The root is handed over, not the scroll view; the scroll view is the root's last
            // child.
            return new UITable(this, widths, entryStyle, root, selectability);

        }

        /// <summary>
        /// Builds a row of text labels. widths must have at least data.Length items or the indexing
        /// throws. isOdd adds the odd-row class so alternate rows can be styled apart.
        /// </summary>
        public VisualElement CreateEntry(string[] data, int[] widths,
            TableEntryStyles entryStyle,
            bool isOdd)
        {
            VisualElement entry = new VisualElement();
            entry.AddToClassList(STANDARD_ENTRY_CONTAINER_STYLE_NAME);
            if (isOdd)
            {
                entry.AddToClassList(STANDARD_ENTRY_CONTAINER_ODD_STYLE_NAME);
            }

            for(int i = 0; i < data.Length; i++)
            {
                Label label = new Label();
                label.text = data[i];
                label.AddToClassList(STANDARD_ENTRY_STYLE_NAME);
                // A width of zero or less leaves the label's size to the stylesheet.
                if(widths[i] > 0)
                {
                    label.style.width = widths[i];
                    label.style.flexGrow = 0;
                }

                entry.Add(label);
            }
            return entry;
        }

        /// <summary>
        /// Wraps each given element in its own row cell. Unlike the string overload, the odd-row
        /// class is added only when the Standard entry flag is set.
        /// </summary>
        public VisualElement CreateEntry(VisualElement[] data, int[] widths,
            TableEntryStyles entryStyle,
            bool isOdd,
            bool useStandardStyleForLabels = true)
        {
            VisualElement dataContainer = new VisualElement();
            dataContainer.name = "TableEntryDataContainer";
            

            if (IsStyle(TableEntryStyles.Standard, entryStyle))
            {
                dataContainer.AddToClassList(STANDARD_ENTRY_CONTAINER_STYLE_NAME);
            }

            if (IsStyle(TableEntryStyles.Draggable, entryStyle))
            {
                dataContainer.AddToClassList(DRAGGABLE_TABLE_ENTRY_CONTAINER_STYLE_NAME);
            }

            if (IsStyle(TableEntryStyles.Standard, entryStyle) && isOdd)
            {
                dataContainer.AddToClassList(STANDARD_ENTRY_CONTAINER_ODD_STYLE_NAME);
            }

            if (IsStyle(TableEntryStyles.NoPadding, entryStyle))
            {
                dataContainer.AddToClassList(NO_PADDING_ENTRY_CONTAINER_STYLE_NAME);
            }

            for (int i = 0; i < data.Length; i++)
            {
                VisualElement cell = new VisualElement();
                cell.name = "cell";
                cell.style.flexDirection = FlexDirection.Row;
                cell.style.alignItems = Align.Center;

                // HorizontalOnly clears all four margins. Otherwise cells get a left margin of 2
                // and a right margin of 4 and keep the stylesheet's top and bottom margins.
                if (IsStyle(TableEntryStyles.HorizontalOnly, entryStyle))
                {
                    cell.style.marginLeft = 0.0f; 
                    cell.style.marginRight = 0.0f;
                    cell.style.marginTop = 0.0f;
                    cell.style.marginBottom = 0.0f;

                }
                else
                {
                    cell.style.marginLeft = 2;
                    cell.style.marginRight = 4;
                }
                

                // A positive width fixes the cell's size, zero lets the cell grow to fill space,
                // and a negative width leaves flex to the stylesheet. For example, widths {120, 0,
                // -1} give a 120-wide cell, a stretching cell and a default one.
                if (widths[i] > 0)
                {
                    cell.style.width = widths[i];
                    cell.style.flexGrow = 0;
                }
                else if(widths[i] == 0)
                {
                    cell.style.flexGrow = 1;
                }

                // The exact type test sends Label subclasses to the else branch, where they are
                // added without the entry classes.
                if (useStandardStyleForLabels && data[i].GetType() == typeof(Label))
                {
                    Label dataLabel = (Label)data[i];
                    if (IsStyle(TableEntryStyles.Standard, entryStyle))
                    {
                        dataLabel.AddToClassList(STANDARD_ENTRY_STYLE_NAME);
                    }

                    if (IsStyle(TableEntryStyles.Draggable, entryStyle))
                    {
                        dataLabel.AddToClassList(DRAGGABLE_TABLE_ENTRY_STYLE_NAME);
                    }

                    // Inline label margins are zeroed so the cell's own margins alone set the
                    // spacing.
                    dataLabel.style.marginLeft = 0;
                    dataLabel.style.marginRight = 0;

                    cell.Add(dataLabel);
                }
                else
                {
                    cell.Add(data[i]);
                }

                dataContainer.Add(cell);
            }

            return dataContainer;
        }

        /// <summary>
        /// Only forwards its arguments to a new UITableDragAndDropManipulator; T is passed through
        /// unchanged.
        /// </summary>
        public IUITableDragAndDropManipulator CreateTableDragAndDropManipulator<T>(IReferenceProvider referenceProvider,
            VisualElement visualTarget,
            VisualElement parent,
            List<IUITable> allTables,
            IUITable draggedFromTable,
            Func<T, IUITable, VisualElement> addFileToTableFunc) where T : class
        {
            return new UITableDragAndDropManipulator<T>(referenceProvider, visualTarget, parent, allTables, draggedFromTable,
                addFileToTableFunc);

        }

        /// <summary>
        /// Builds the header row with one label per title. widths is read by the same index, so the
        /// length check in CreateTable keeps it in range.
        /// </summary>
        private void CreateLabels(VisualElement root, string[] labels, int[] widths,
            TableLabelStyles labelStyle)
        {
            VisualElement labelContainer = new VisualElement();
            labelContainer.AddToClassList(STANDARD_LABEL_CONTAINER_STYLE_NAME);

            for (int i = 0; i < labels.Length; i++)
            {
                Label label = new Label();
                label.text = labels[i];
                label.AddToClassList(STANDARD_LABEL_STYLE_NAME);
                // A width of zero or less leaves the header label's size to the stylesheet,
                // matching the string entry rows.
                if (widths[i] > 0)
                {
                    label.style.width = widths[i];
                    label.style.flexGrow = 0;
                }

                labelContainer.Add(label);
            }

            root.Add(labelContainer);
        }

        /// <summary>
        /// A flag counts as set when the two values share any bit.
        /// </summary>
        private bool IsStyle(TableStyles checkStyle, TableStyles styles)
        {
            return (styles & checkStyle) != 0;
        }

        /// <summary>
        /// The same bit test, applied to entry style flags.
        /// </summary>
        private bool IsStyle(TableEntryStyles checkStyle, TableEntryStyles styles)
        {
            return (styles & checkStyle) != 0;
        }
    }
}
