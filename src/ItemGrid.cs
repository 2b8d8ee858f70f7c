using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
	// A scrolling grid of item cells. Each item is a cell window with a tag (ItemGridCellItem).
	// The items sit in an inner Grid in the order they were added, row by row, VisibleColumns to a
	// row; item i is in column i % columns, row i / columns, and its tag is also the cell tag. A
	// grid one row high with more than one column keeps all its items in that row and scrolls
	// sideways. The inner grid and its scrollbar come from the "ItemGrid" layout. The selection is
	// the inner grid's own, so selecting through InternalGrid selects the item too.
	public class ItemGrid : Window
	{
		public delegate void ItemGridItemClickedEventHandler(ItemGrid sender, ItemGridCellClickEvent itemClicked);

		public delegate void ItemGridItemRowsChangedCallback();

		public delegate void ItemGridVisibleSizeChangedCallback();

		private enum ControlIDs : uint
		{
			// Windows that scroll the grid while the mouse is held on them (or while a drag hovers
			// them) use these two IDs: the first scrolls back, the second forward.
			ScrollBackZone = 0x06000000,
			ScrollForwardZone = 0x06000001,
			Grid = 0x06000002,
			VScrollbar = 0x06000003
		}

		// While a scroll zone is held, the grid moves one line every this many frames.
		private const int kScrollRepeatFrames = 6;

		private Grid mGrid;

		private Scrollbar mVScrollbar;

		private List<ItemGridCellItem> mItems = new List<ItemGridCellItem>();

		private WindowBase mTempItemWin;

		private bool mHasTempItem;

		private uint mVisibleColumns = 1;

		private uint mVisibleRows = 1;

		private Vector2 mCellArea;

		private Rect mCellPadding;

		private Rect mGridPadding;

		private string mDefaultLayout;

		private bool mbForceCellTooltips;

		private bool mPickingDisabled;

		private uint mItemRows;

		private int mScrollDirection;

		private int mScrollFrames;

		private ItemGridPopulateCallback mPopulateCallback;

		private IEnumerator mPopulateEnumerator;

		private int mPopulateStride;

		private ResourceKey mPopulateItemKey;

		private object mPopulateContext;

		public event ItemGridItemClickedEventHandler ItemClicked;

		public event ItemGridItemClickedEventHandler ItemDoubleClicked;

		public event ItemGridItemRowsChangedCallback ItemRowsChanged;

		public event ItemGridVisibleSizeChangedCallback VisibleSizeChanged;

		public event UIEventHandler<UISelectionChangeEventArgs> SelectionChanged;

		public ItemGrid(uint winHandle)
			: base(winHandle)
		{
		}

		public override void PreInit()
		{
			ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("ItemGrid", 0u);
			UIManager.LoadLayoutAndAddToWindow(resourceKey, this);
			mGrid = GetChildByID((uint)ControlIDs.Grid, true) as Grid;
			mVScrollbar = GetChildByID((uint)ControlIDs.VScrollbar, true) as Scrollbar;
			mGrid.SetSelectionRule(Grid.SelectionRule.SelectByCells, 1);
			UpdateSize();
		}

		// Some owners call Init themselves before the grid is attached, and the attach calls it
		// again, so each handler is removed before it is added.
		public override void Init()
		{
			mGrid.SingleClick -= OnGridSingleClick;
			mGrid.SingleClick += OnGridSingleClick;
			mGrid.DoubleClick -= OnGridDoubleClick;
			mGrid.DoubleClick += OnGridDoubleClick;
			mGrid.SelectionChanged -= OnGridSelectionChanged;
			mGrid.SelectionChanged += OnGridSelectionChanged;
			mGrid.MouseWheel -= OnGridMouseWheel;
			mGrid.MouseWheel += OnGridMouseWheel;
			mVScrollbar.ScrollbarValueChange -= OnScrollbarValueChange;
			mVScrollbar.ScrollbarValueChange += OnScrollbarValueChange;
		}

		#region Designer properties

		// The layout sets these before PreInit has found the inner grid; PreInit then applies them.

		[DesignerEditable(0x06000101)]
		public uint VisibleColumns
		{
			get { return mVisibleColumns; }
			set
			{
				if (mVisibleColumns != value)
				{
					mVisibleColumns = value;
					OnVisibleSizeChange();
				}
			}
		}

		[DesignerEditable(0x06000102)]
		public uint VisibleRows
		{
			get { return mVisibleRows; }
			set
			{
				if (mVisibleRows != value)
				{
					mVisibleRows = value;
					OnVisibleSizeChange();
				}
			}
		}

		// The size of one cell window.
		[DesignerEditable(0x06000103)]
		public Vector2 CellArea
		{
			get { return mCellArea; }
			set
			{
				mCellArea = value;
				if (mGrid != null)
				{
					UpdateSize();
				}
			}
		}

		// Space around each cell window: left and top in TopLeft, right and bottom in BottomRight.
		[DesignerEditable(0x06000104)]
		public Rect CellPadding
		{
			get { return mCellPadding; }
			set
			{
				mCellPadding = value;
				if (mGrid != null)
				{
					UpdateSize();
				}
			}
		}

		// Space around the cells as a whole, given the same way as CellPadding.
		[DesignerEditable(0x06000105)]
		public Rect GridPadding
		{
			get { return mGridPadding; }
			set
			{
				mGridPadding = value;
				if (mGrid != null)
				{
					UpdateSize();
				}
			}
		}

		// The name of the layout the owner builds its cell windows from.
		[DesignerEditable(0x06000106)]
		public string DefaultLayout
		{
			get { return mDefaultLayout; }
			set { mDefaultLayout = value; }
		}

		// When set, the tooltip comes from the cell window under the mouse.
		[DesignerEditable(0x06000107)]
		public bool ForceCellTooltips
		{
			get { return mbForceCellTooltips; }
			set { mbForceCellTooltips = value; }
		}

		#endregion

		public Grid InternalGrid
		{
			get { return mGrid; }
		}

		public Scrollbar VScrollbar
		{
			get { return mVScrollbar; }
		}

		public List<ItemGridCellItem> Items
		{
			get { return mItems; }
		}

		public int Count
		{
			get { return mItems.Count; }
		}

		// The number of rows the items fill.
		public uint ItemRows
		{
			get { return mItemRows; }
		}

		// While set, clicks on the cells neither select nor report anything.
		public bool PickingDisabled
		{
			set { mPickingDisabled = value; }
		}

		public bool HasTempItem
		{
			get { return mHasTempItem; }
		}

		// The index of the selected cell, or -1 when no cell is selected. Setting -1 clears the
		// selection; setting an index selects that cell, even one past the last item.
		public int SelectedItem
		{
			get
			{
				int column = 0;
				int row = 0;
				if (mGrid.GetSelection(ref column, ref row))
				{
					return row * LayoutColumns + column;
				}
				return -1;
			}
			set
			{
				if (value < 0)
				{
					mGrid.ClearSelection();
				}
				else
				{
					mGrid.SetSelection(value % LayoutColumns, value / LayoutColumns);
				}
			}
		}

		// The tag of the selected item, or null when no item is selected.
		public object SelectedTag
		{
			get
			{
				int index = SelectedItem;
				if (index >= 0 && index < mItems.Count)
				{
					return mItems[index].mTag;
				}
				return null;
			}
		}

		public void AddItem(ItemGridCellItem item)
		{
			mItems.Add(item);
			mGrid.ColumnCount = LayoutColumns;
			mGrid.RowCount = LayoutRows;
			PlaceItem(mItems.Count - 1);
			UpdateItemRows();
			UpdateScrollbar();
		}

		// Adds a placeholder item (such as an unsaved design) and selects it. It stays until
		// RemoveTempItem or Clear.
		public void AddTempItem(ItemGridCellItem item)
		{
			AddItem(item);
			mTempItemWin = item.mWin;
			mHasTempItem = true;
			SelectedItem = mItems.Count - 1;
		}

		// The items after the placeholder move up one place; a selection of any other item stays
		// on that item.
		public void RemoveTempItem()
		{
			if (!mHasTempItem)
			{
				return;
			}
			int tempIndex = mItems.FindIndex(delegate(ItemGridCellItem item) { return item.mWin == mTempItemWin; });
			int selected = SelectedItem;
			mItems.RemoveAt(tempIndex);
			mTempItemWin = null;
			mHasTempItem = false;
			Relayout();
			if (selected > tempIndex)
			{
				selected--;
			}
			SelectedItem = (selected == tempIndex) ? -1 : selected;
		}

		public void Clear()
		{
			Clear(false);
		}

		// Removes every item. The cell windows are disposed only when disposeItems is set; owners
		// that keep their windows for reuse clear without it.
		public void Clear(bool disposeItems)
		{
			AbortPopulating();
			mGrid.ClearSelection();
			mGrid.ClearAllCells();
			if (disposeItems)
			{
				foreach (ItemGridCellItem item in mItems)
				{
					if (item.mWin != null)
					{
						item.mWin.Dispose();
					}
				}
			}
			mItems.Clear();
			mTempItemWin = null;
			mHasTempItem = false;
			Relayout();
			ScrollToLine(0);
		}

		// Orders the items by their tags: with the comparer when one is given, else by the tags'
		// own CompareTo. keepSelection keeps the selected item selected at its new place.
		public void Sort(bool ascending, IComparer comparer, bool keepSelection)
		{
			int selected = SelectedItem;
			WindowBase selectedWin = (selected >= 0 && selected < mItems.Count) ? mItems[selected].mWin : null;
			IComparer tagComparer = (comparer != null) ? comparer : Comparer.Default;
			mItems.Sort(delegate(ItemGridCellItem a, ItemGridCellItem b)
			{
				int result = tagComparer.Compare(a.mTag, b.mTag);
				return ascending ? result : -result;
			});
			Relayout();
			if (keepSelection && selectedWin != null)
			{
				SelectedItem = mItems.FindIndex(delegate(ItemGridCellItem item) { return item.mWin == selectedWin; });
			}
			else
			{
				SelectedItem = -1;
			}
		}

		// Selects the first item whose tag equals the given one (by CompareTo when the item's tag
		// is comparable). processChange also scrolls the item into view. Returns false when no
		// item matches.
		public bool SelectByComparableTag(object tag, bool processChange)
		{
			for (int i = 0; i < mItems.Count; i++)
			{
				object itemTag = mItems[i].mTag;
				IComparable comparable = itemTag as IComparable;
				if ((comparable != null) ? (comparable.CompareTo(tag) == 0) : object.Equals(itemTag, tag))
				{
					SelectedItem = i;
					if (processChange)
					{
						MakeItemVisible(i);
					}
					return true;
				}
			}
			return false;
		}

		public void ShowSelectedItem()
		{
			ShowSelectedItem(true);
		}

		// Scrolls the selected cell into view: at once when immediate is set, otherwise by moving
		// the scrollbar's target so that the grid glides there.
		public void ShowSelectedItem(bool immediate)
		{
			int index = SelectedItem;
			if (index < 0)
			{
				return;
			}
			int line = LineToShow(index);
			if (immediate)
			{
				ScrollToLine(line);
			}
			else
			{
				mVScrollbar.TargetValue = line;
			}
		}

		// Scrolls as little as needed to bring the item into view.
		public void MakeItemVisible(int index)
		{
			ScrollToLine(LineToShow(index));
		}

		public int GetFirstVisibleItem()
		{
			int column = 0;
			int row = 0;
			mGrid.GetFirstVisibleCell(ref column, ref row);
			return row * LayoutColumns + column;
		}

		// position is in this window's coordinates. Returns -1 when no item is there.
		public int GetItemIndexAtPosition(Vector2 position)
		{
			int column = 0;
			int row = 0;
			if (mGrid.DoCursorHitTest(position - mGrid.Position, ref column, ref row) != Grid.CursorHitTestResult.CellArea)
			{
				return -1;
			}
			return ItemIndex(column, row);
		}

		public bool GetItemAtPosition(Vector2 position, ref ItemGridCellItem item)
		{
			int index = GetItemIndexAtPosition(position);
			if (index < 0)
			{
				return false;
			}
			item = mItems[index];
			return true;
		}

		// Fills the grid from a collection a batch at a time: the callback gets each element and
		// adds the items it wants, returning true for an element that gave an item. Once
		// itemsPerTick elements have given items, the rest follow a batch per frame (a negative
		// itemsPerTick means one screenful). After the last element the callback is called once more
		// with null. Clear stops a population that is still running.
		public void BeginPopulating(ItemGridPopulateCallback callback, IEnumerable collection, int itemsPerTick, ResourceKey itemKey)
		{
			BeginPopulating(callback, collection, itemsPerTick, itemKey, null);
		}

		public void BeginPopulating(ItemGridPopulateCallback callback, IEnumerable collection, int itemsPerTick, ResourceKey itemKey, object context)
		{
			AbortPopulating();
			if (itemsPerTick < 0)
			{
				itemsPerTick = (int)(mVisibleColumns * mVisibleRows);
			}
			mPopulateCallback = callback;
			mPopulateEnumerator = collection.GetEnumerator();
			mPopulateStride = Math.Max(1, itemsPerTick);
			mPopulateItemKey = itemKey;
			mPopulateContext = context;
			if (PopulateBatch())
			{
				Tick += OnPopulateTick;
			}
		}

		public void OnGridMouseWheel(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseWheelDelta != 0)
			{
				ScrollToLine(FirstVisibleLine + ((eventArgs.MouseWheelDelta < 0) ? 1 : -1));
				eventArgs.Handled = true;
			}
		}

		public void OnScrollButtonMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			mScrollDirection = (sender.ID == (uint)ControlIDs.ScrollBackZone) ? -1 : 1;
			mScrollFrames = 0;
			ScrollToLine(FirstVisibleLine + mScrollDirection);
			Tick -= OnScrollTick;
			Tick += OnScrollTick;
		}

		public void OnScrollButtonMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			Tick -= OnScrollTick;
		}

		public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
		{
			if (mbForceCellTooltips)
			{
				WindowBase cellWindow = CellWindowAt(ref mousePosition);
				if (cellWindow != null)
				{
					return cellWindow.CreateTooltip(mousePosition, mousedOverWindow, ref tooltipPosition);
				}
			}
			return base.CreateTooltip(mousePosition, mousedOverWindow, ref tooltipPosition);
		}

		public override ulong ShouldShowTooltip(Vector2 mousePosition, WindowBase mousedOverWindow)
		{
			if (mbForceCellTooltips)
			{
				WindowBase cellWindow = CellWindowAt(ref mousePosition);
				if (cellWindow != null)
				{
					return cellWindow.ShouldShowTooltip(mousePosition, mousedOverWindow);
				}
			}
			return base.ShouldShowTooltip(mousePosition, mousedOverWindow);
		}

		#region Implementation

		private bool InOneRow
		{
			get { return mVisibleRows == 1 && mVisibleColumns > 1; }
		}

		private int LayoutColumns
		{
			get { return InOneRow ? Math.Max(1, mItems.Count) : (int)Math.Max(1u, mVisibleColumns); }
		}

		private int LayoutRows
		{
			get { return (mItems.Count + LayoutColumns - 1) / LayoutColumns; }
		}

		// The grid scrolls by lines: rows, or columns for a grid kept in one row.
		private int LineCount
		{
			get { return InOneRow ? LayoutColumns : LayoutRows; }
		}

		private int VisibleLines
		{
			get { return (int)(InOneRow ? mVisibleColumns : mVisibleRows); }
		}

		private int FirstVisibleLine
		{
			get
			{
				int column = 0;
				int row = 0;
				mGrid.GetFirstVisibleCell(ref column, ref row);
				return InOneRow ? column : row;
			}
		}

		private int ItemIndex(int column, int row)
		{
			int index = row * LayoutColumns + column;
			if (column < LayoutColumns && index < mItems.Count)
			{
				return index;
			}
			return -1;
		}

		private void PlaceItem(int index)
		{
			int column = index % LayoutColumns;
			int row = index / LayoutColumns;
			mGrid.SetCellWindow(column, row, mItems[index].mWin);
			mGrid.CellTags[column, row] = mItems[index].mTag;
		}

		// Puts every item back into its cell after the order or the column count changed.
		private void Relayout()
		{
			mGrid.ClearAllCells();
			mGrid.ColumnCount = LayoutColumns;
			mGrid.RowCount = LayoutRows;
			for (int i = 0; i < mItems.Count; i++)
			{
				PlaceItem(i);
			}
			UpdateItemRows();
			UpdateScrollbar();
		}

		private void UpdateItemRows()
		{
			uint itemRows = (uint)(InOneRow ? Math.Min(1, mItems.Count) : LayoutRows);
			if (itemRows != mItemRows)
			{
				mItemRows = itemRows;
				if (ItemRowsChanged != null)
				{
					ItemRowsChanged();
				}
			}
		}

		// The scrollbar counts lines, and shows only while some lines are out of view.
		private void UpdateScrollbar()
		{
			mVScrollbar.UpperBoundValue = LineCount;
			mVScrollbar.VisibleRange = VisibleLines;
			mVScrollbar.Visible = LineCount > VisibleLines;
			if (FirstVisibleLine > Math.Max(0, LineCount - VisibleLines))
			{
				ScrollToLine(LineCount - VisibleLines);
			}
		}

		private void ScrollToLine(int line)
		{
			line = Math.Max(0, Math.Min(line, LineCount - VisibleLines));
			if (InOneRow)
			{
				mGrid.SetFirstVisibleCell(line, 0);
			}
			else
			{
				mGrid.SetFirstVisibleCell(0, line);
			}
			mVScrollbar.Value = line;
		}

		// The first visible line that shows the item, moving the view as little as possible.
		private int LineToShow(int index)
		{
			int line = InOneRow ? index : index / LayoutColumns;
			int first = FirstVisibleLine;
			if (line < first)
			{
				return line;
			}
			if (line >= first + VisibleLines)
			{
				return line - VisibleLines + 1;
			}
			return first;
		}

		// Sizes the inner grid to VisibleColumns by VisibleRows cells with the scrollbar on its
		// right, and this window around both. Cells stay where they are in item order.
		private void UpdateSize()
		{
			int selected = SelectedItem;
			float columnWidth = mCellArea.x + mCellPadding.TopLeft.x + mCellPadding.BottomRight.x;
			float rowHeight = mCellArea.y + mCellPadding.TopLeft.y + mCellPadding.BottomRight.y;
			float width = mGridPadding.TopLeft.x + mGridPadding.BottomRight.x + mVisibleColumns * columnWidth;
			float height = mGridPadding.TopLeft.y + mGridPadding.BottomRight.y + mVisibleRows * rowHeight;
			float scrollbarWidth = mVScrollbar.Area.Width;
			mGrid.Gutter = mGridPadding;
			mGrid.CellGutter = mCellPadding;
			mGrid.DefaultColumnWidth = columnWidth;
			mGrid.DefaultRowHeight = rowHeight;
			mGrid.Area = new Rect(0f, 0f, width, height);
			mVScrollbar.Area = new Rect(width, 0f, width + scrollbarWidth, height);
			Rect area = Area;
			Area = new Rect(area.TopLeft.x, area.TopLeft.y, area.TopLeft.x + width + scrollbarWidth, area.TopLeft.y + height);
			Relayout();
			if (selected >= 0)
			{
				SelectedItem = selected;
			}
		}

		private void OnVisibleSizeChange()
		{
			if (mGrid != null)
			{
				UpdateSize();
			}
			if (VisibleSizeChanged != null)
			{
				VisibleSizeChanged();
			}
		}

		// mousePosition comes in the parent's coordinates and leaves in the inner grid's.
		private WindowBase CellWindowAt(ref Vector2 mousePosition)
		{
			int column = 0;
			int row = 0;
			mousePosition -= Position + mGrid.Position;
			mGrid.DoCursorHitTest(mousePosition, ref column, ref row);
			return mGrid.GetCellWindow(column, row);
		}

		// A click on an item selects it (telling SelectionChanged when that changes the
		// selection) and then reports it through ItemClicked.
		private void OnGridSingleClick(WindowBase sender, UIGridMouseEventArgs eventArgs)
		{
			int index = ItemIndex(eventArgs.Column, eventArgs.Row);
			if (mPickingDisabled || eventArgs.CursorHitTestResult != Grid.CursorHitTestResult.CellArea || index < 0)
			{
				return;
			}
			if (SelectedItem != index)
			{
				SelectedItem = index;
				if (SelectionChanged != null)
				{
					UISelectionChangeEventArgs selectionArgs = new UISelectionChangeEventArgs();
					selectionArgs.Init((uint)Grid.GridEvents.kEventGridSelectionChanged, this, null, (int)ID, index, 0, 0f, 0f, 0f, 0f, false, null);
					SelectionChanged(this, selectionArgs);
				}
			}
			if (ItemClicked != null)
			{
				ItemGridCellItem item = mItems[index];
				ItemClicked(this, new ItemGridCellClickEvent(item.mWin, item.mTag, eventArgs.Button, eventArgs.Modifiers, false));
				eventArgs.Handled = true;
			}
		}

		private void OnGridDoubleClick(WindowBase sender, UIGridMouseEventArgs eventArgs)
		{
			int index = ItemIndex(eventArgs.Column, eventArgs.Row);
			if (mPickingDisabled || eventArgs.CursorHitTestResult != Grid.CursorHitTestResult.CellArea || index < 0)
			{
				return;
			}
			if (ItemDoubleClicked != null)
			{
				ItemGridCellItem item = mItems[index];
				ItemDoubleClicked(this, new ItemGridCellClickEvent(item.mWin, item.mTag, eventArgs.Button, eventArgs.Modifiers, true));
				eventArgs.Handled = true;
			}
		}

		private void OnGridSelectionChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
		{
			if (SelectionChanged != null)
			{
				SelectionChanged(this, eventArgs);
			}
		}

		private void OnScrollbarValueChange(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			if (InOneRow)
			{
				mGrid.SetFirstVisibleCell(eventArgs.NewValue, 0);
			}
			else
			{
				mGrid.SetFirstVisibleCell(0, eventArgs.NewValue);
			}
		}

		private void OnScrollTick(WindowBase sender, UIEventArgs eventArgs)
		{
			if (++mScrollFrames % kScrollRepeatFrames == 0)
			{
				ScrollToLine(FirstVisibleLine + mScrollDirection);
			}
		}

		// Returns true while elements remain. A callback that clears the grid ends the population.
		private bool PopulateBatch()
		{
			int added = 0;
			while (mPopulateCallback != null && added < mPopulateStride)
			{
				if (!mPopulateEnumerator.MoveNext())
				{
					ItemGridPopulateCallback callback = mPopulateCallback;
					ResourceKey itemKey = mPopulateItemKey;
					object context = mPopulateContext;
					AbortPopulating();
					callback(this, null, itemKey, context);
					return false;
				}
				if (mPopulateCallback(this, mPopulateEnumerator.Current, mPopulateItemKey, mPopulateContext))
				{
					added++;
				}
			}
			return mPopulateCallback != null;
		}

		private void OnPopulateTick(WindowBase sender, UIEventArgs eventArgs)
		{
			if (mPopulateCallback != null)
			{
				PopulateBatch();
			}
		}

		private void AbortPopulating()
		{
			if (mPopulateCallback != null)
			{
				Tick -= OnPopulateTick;
				mPopulateCallback = null;
				mPopulateEnumerator = null;
				mPopulateContext = null;
			}
		}

		#endregion
	}
}
