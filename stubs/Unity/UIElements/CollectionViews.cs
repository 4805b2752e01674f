// Stand-in of Unity's UI Toolkit (UnityEngine.UIElements): ListView and TreeView. Without layout there
// is no virtualization: every shown item gets a row (made by makeItem, filled by bindItem) in the view's
// ScrollView; pressing a row selects it, a double press (or Enter) chooses it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
	public enum SelectionType { None, Single, Multiple }

	/// <summary>Maps the rows (indices) of a collection view to its items' ids.</summary>
	public class CollectionViewController
	{
		readonly BaseVerticalCollectionView m_View;
		internal CollectionViewController(BaseVerticalCollectionView view) { m_View = view; }
		public int GetIndexForId(int id) => m_View.IndexForId(id);
		public int GetIdForIndex(int index) => m_View.IdForIndex(index);
		public object GetItemForIndex(int index) => m_View.GetItemForIndex(index);
	}

	public abstract class BaseVerticalCollectionView : VisualElement
	{
		readonly ScrollView m_ScrollView = new ScrollView();
		readonly List<int> m_SelectedIndices = new List<int>();
		Func<VisualElement> m_MakeItem;
		Action<VisualElement, int> m_BindItem;

		protected BaseVerticalCollectionView()
		{
			AddToClassList("unity-collection-view");
			focusable = true;
			hierarchy.Add(m_ScrollView);
			viewController = new CollectionViewController(this);
		}

		public Func<VisualElement> makeItem { get => m_MakeItem; set { if (value == m_MakeItem) return; m_MakeItem = value; Rebuild(); } }
		public Action<VisualElement, int> bindItem { get => m_BindItem; set { if (value == m_BindItem) return; m_BindItem = value; Rebuild(); } }
		/// <summary>
		/// In this stub fixedItemHeight, reorderable and horizontalScrollingEnabled are only
		/// stored. Unity uses them for the row height, for dragging rows to reorder them and for
		/// the horizontal scroller.
		/// </summary>
		public float fixedItemHeight { get; set; } = 22;
		public SelectionType selectionType { get; set; } = SelectionType.Single;
		public bool reorderable { get; set; }
		public bool horizontalScrollingEnabled { get; set; }
		public CollectionViewController viewController { get; }

		public event Action<IEnumerable<object>> selectionChanged;
		public event Action<IEnumerable<object>> itemsChosen;

		public int selectedIndex => m_SelectedIndices.Count == 0 ? -1 : m_SelectedIndices[0];
		public IEnumerable<int> selectedIndices => m_SelectedIndices;
		public IEnumerable<object> selectedItems => m_SelectedIndices.Select(GetItemForIndex).ToList();

		internal abstract int ItemCount { get; }
		internal abstract object GetItemForIndex(int index);
		internal virtual int IdForIndex(int index) => index;
		internal virtual int IndexForId(int id) => id;

		/// <summary>Makes and binds a row for every shown item.</summary>
		public void Rebuild()
		{
			if (m_ScrollView.parent != this)
				hierarchy.Add(m_ScrollView);
			m_ScrollView.Clear();
			if (m_MakeItem == null)
				return;
			m_SelectedIndices.RemoveAll(i => i >= ItemCount);
			for (int index = 0; index < ItemCount; index++)
			{
				VisualElement item = m_MakeItem();
				item.AddToClassList("unity-collection-view__item");
				int rowIndex = index;
				item.RegisterCallback<PointerDownEvent>(evt => OnRowPointerDown(evt, rowIndex));
				m_ScrollView.Add(MakeRow(item, index));
				if (m_BindItem != null)
					m_BindItem(item, index);
				else if (item is Label label)
					label.text = GetItemForIndex(index)?.ToString();
				item.EnableInClassList("unity-collection-view__item--selected", m_SelectedIndices.Contains(index));
			}
		}

		internal virtual VisualElement MakeRow(VisualElement item, int index) => item;


		void OnRowPointerDown(PointerDownEvent evt, int index)
		{
			if (evt.button != (int)MouseButton.LeftMouse)
				return;
			if (evt.clickCount >= 2 && m_SelectedIndices.Contains(index))
			{
				itemsChosen?.Invoke(selectedItems);
				return;
			}
			// With Multiple selection this stub only toggles a row under the action key. Unity
			// also extends the selection over a range when Shift is held, which a shifted press
			// here does not do, since it replaces the selection.
			if (selectionType == SelectionType.Multiple && evt.actionKey)
			{
				if (m_SelectedIndices.Contains(index))
					RemoveFromSelection(index);
				else
					AddToSelection(index);
			}
			else
				SetSelection(index);
		}

		/// <summary>Enter on the focused view chooses the selected items.</summary>
		protected override void ExecuteDefaultAction(EventBase evt)
		{
			// Only Enter and keypad Enter are handled here. The arrow, Home, End and page keys do
			// not move the selection in this stub, whereas Unity's collection views navigate rows
			// with them.
			if (evt is KeyDownEvent key && (key.keyCode == KeyCode.Return || key.keyCode == KeyCode.KeypadEnter) && m_SelectedIndices.Count > 0)
				itemsChosen?.Invoke(selectedItems);
		}

		#region Selection

		public void SetSelection(int index) => SetSelection(index < 0 ? Enumerable.Empty<int>() : new[] { index });
		public void SetSelection(IEnumerable<int> indices) => ChangeSelection(indices);
		public void ClearSelection() => ChangeSelection(Enumerable.Empty<int>());
		public void AddToSelection(int index) => ChangeSelection(m_SelectedIndices.Append(index));
		public void RemoveFromSelection(int index) => ChangeSelection(m_SelectedIndices.Where(i => i != index));

		void ChangeSelection(IEnumerable<int> indices)
		{
			List<int> newSelection = selectionType == SelectionType.None ? new List<int>()
				: indices.Where(i => i >= 0 && i < ItemCount).Distinct().ToList();
			if (selectionType == SelectionType.Single && newSelection.Count > 1)
				newSelection = newSelection.Skip(newSelection.Count - 1).ToList();
			if (newSelection.SequenceEqual(m_SelectedIndices))
				return;
			m_SelectedIndices.Clear();
			m_SelectedIndices.AddRange(newSelection);
			foreach (VisualElement item in this.Query<VisualElement>(null, "unity-collection-view__item").ToList())
				item.EnableInClassList("unity-collection-view__item--selected", m_SelectedIndices.Contains(RowIndexOf(item)));
			selectionChanged?.Invoke(selectedItems);
		}

		/// <summary>The item row elements in index order (the player's select command presses one).</summary>
		internal List<VisualElement> Rows => this.Query<VisualElement>(null, "unity-collection-view__item").ToList();
		int RowIndexOf(VisualElement item) => Rows.IndexOf(item);

		#endregion
	}

	public class ListView : BaseVerticalCollectionView
	{
		IList m_ItemsSource;

		public ListView() { AddToClassList("unity-list-view"); }

		public IList itemsSource
		{
			get => m_ItemsSource;
			set { m_ItemsSource = value; Rebuild(); }
		}

		internal override int ItemCount => m_ItemsSource?.Count ?? 0;
		internal override object GetItemForIndex(int index) => m_ItemsSource[index];
	}

	public readonly struct TreeViewItemData<T>
	{
		readonly List<TreeViewItemData<T>> m_Children;

		public TreeViewItemData(int id, T data, List<TreeViewItemData<T>> children = null)
		{
			this.id = id;
			this.data = data;
			m_Children = children ?? new List<TreeViewItemData<T>>();
		}

		public int id { get; }
		public T data { get; }
		public IEnumerable<TreeViewItemData<T>> children => m_Children;
		public bool hasChildren => m_Children != null && m_Children.Count > 0;
	}

	/// <summary>A tree of items shown as rows in depth-first order; a collapsed item hides its children.</summary>
	public class TreeView : BaseVerticalCollectionView
	{
		sealed class Node
		{
			public int Id, Depth;
			public object Data;
			public List<Node> Children = new List<Node>();
		}

		readonly List<Node> m_Roots = new List<Node>();
		readonly List<Node> m_Rows = new List<Node>();
		readonly HashSet<int> m_Expanded = new HashSet<int>();

		public TreeView() { AddToClassList("unity-tree-view"); }

		public bool autoExpand { get; set; }

		/// <summary>Sent when the user moves an item (id) under another parent (id, -1 for the root); only a drag does that.</summary>
		public event Action<int, int> itemIndexChanged;

		public void SetRootItems<T>(IList<TreeViewItemData<T>> rootItems)
		{
			m_Roots.Clear();
			foreach (TreeViewItemData<T> item in rootItems)
				m_Roots.Add(ToNode(item, 0));
			Rebuild();
		}

		Node ToNode<T>(TreeViewItemData<T> item, int depth)
		{
			Node node = new Node { Id = item.id, Data = item.data, Depth = depth };
			foreach (TreeViewItemData<T> child in item.children)
				node.Children.Add(ToNode(child, depth + 1));
			if (autoExpand && item.hasChildren)
				m_Expanded.Add(item.id);
			return node;
		}

		void Flatten(IEnumerable<Node> nodes)
		{
			foreach (Node node in nodes)
			{
				m_Rows.Add(node);
				if (m_Expanded.Contains(node.Id))
					Flatten(node.Children);
			}
		}

		internal override int ItemCount
		{
			get
			{
				m_Rows.Clear();
				Flatten(m_Roots);
				return m_Rows.Count;
			}
		}

		internal override object GetItemForIndex(int index) => index >= 0 && index < ItemCount ? m_Rows[index].Data : null;
		public int GetIdForIndex(int index) => index >= 0 && index < ItemCount ? m_Rows[index].Id : -1;
		public T GetItemDataForIndex<T>(int index) => (T)GetItemForIndex(index);
		internal override int IdForIndex(int index) => GetIdForIndex(index);
		internal override int IndexForId(int id) => ItemCount >= 0 ? m_Rows.FindIndex(n => n.Id == id) : -1;

		/// <summary>Puts the item into a row with an expand toggle (when the item has children) and its depth's indent.</summary>
		internal override VisualElement MakeRow(VisualElement item, int index)
		{
			Node node = m_Rows[index];
			VisualElement row = new VisualElement();
			row.AddToClassList("unity-tree-view__item");
			row.style.flexDirection = FlexDirection.Row;
			row.style.paddingLeft = node.Depth * 15;
			if (node.Children.Count > 0)
			{
				Toggle toggle = new Toggle { name = "unity-tree-view__item-toggle" };
				toggle.SetValueWithoutNotify(m_Expanded.Contains(node.Id));
				toggle.RegisterValueChangedCallback(e =>
				{
					if (e.newValue)
						m_Expanded.Add(node.Id);
					else
						m_Expanded.Remove(node.Id);
					schedule.Execute(Rebuild);
				});
				row.Add(toggle);
			}
			row.Add(item);
			return row;
		}
	}
}
