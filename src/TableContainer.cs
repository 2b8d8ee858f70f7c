/*
 * Shows rows of cell windows in a grid with a vertical scrollbar, sizing the grid from the
 * ColumnControl children laid out on this window. Changes to columns, row height or page size only
 * set bits in a dirty flag and hook the Tick event; Flush then rebuilds sizes, clears content or
 * removes queued rows in one pass and unhooks itself. Rows arrive either through AddRow, which
 * resizes, sorts and re-places every row, or in batches through BeginPopulating, which feeds
 * collection items to a callback over several ticks and does the layout once per batch. Grid
 * selection, double-click, mouse-up and wheel events are passed on through this container's own
 * events, and the wheel moves the scrollbar one row at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.UI
{
	/// <summary>
	/// PreInit must run before any member that touches mGrid, mVScrollbar or mBackground, because
	/// those are looked up only there.
	/// </summary>
	public class TableContainer : Window
	{
		public delegate void ItemGridButtonSensitiveItemClickedEventHandler(TableContainer sender, TableRow row, MouseKeys button);

		public delegate void ItemGridItemClickedEventHandler(TableContainer sender, TableRow row);

		public delegate void MouseUpEventHandler(WindowBase sender, UIMouseEventArgs args);

		public delegate void SortDelegate(int column);

		public delegate void TableChangedEventHandler();

		/// <summary>
		/// Returns true when the callback used the row; only then does the row count against the
		/// batch size. The context is null once the collection is exhausted.
		/// </summary>
		public delegate bool TablePopulateCallback(TableContainer table, TableRow newRow, object context);

		public delegate void TablePopulateFinishedCallback();

		/// <summary>
		/// IDs of the children looked up in PreInit, which passes the same values as literals.
		/// </summary>
		private enum ControlIDs : int
		{
			Grid = 97608577,
			VScrollbar = 97608578,
			Background = 97608579
		}

		/// <summary>
		/// Bits of pending work for Flush. Setting any bit from kClean hooks OnTick, so a nonzero
		/// flag means a Flush is scheduled. Because the flag starts at kAll, the setters add no
		/// hook before Init adds the first one.
		/// </summary>
		private enum DirtyFlag : uint
		{
			kClean = 0u,
			kContentType = 1u,
			kSize = 2u,
			kRemoved = 4u,
			kAll = 0xFFFFu
		}

		protected Grid mGrid;

		protected Scrollbar mVScrollbar;

		protected Window mBackground;

		/// <summary>
		/// Page size in rows; drives the grid height, the scrollbar's visible range and the default
		/// batch size.
		/// </summary>
		private uint mVisibleRows;

		/// <summary>
		/// Base row height in pixels; while it is zero UpdateGridSize does nothing.
		/// </summary>
		private uint mRowHeight;

		private bool mbSelectableRows = true;

		/// <summary>
		/// Count passed to the grid's row selection rule; a negative value means the current row
		/// count, and zero turns row highlighting off.
		/// </summary>
		private int mNumSelectableRows = 1;

		private int mNumCols;

		/// <summary>
		/// Sort column index and direction, copied onto the first row before sorting; Sort(int)
		/// flips the direction on a repeat column.
		/// </summary>
		private int mSortColumn;

		private bool mForwardSort = true;

		private DirtyFlag mDirtyFlag = DirtyFlag.kAll;

		private bool mbAddColumnDivider = true;

		private bool mbSortable = true;

		/// <summary>
		/// Rows in display order; index i here is grid row i.
		/// </summary>
		protected List<TableRow> mRows;

		/// <summary>
		/// Controllers queued by RemoveRowByController; Flush removes the first matching row for
		/// each entry.
		/// </summary>
		private List<object> mRowControllersToRemove;

		/// <summary>
		/// Width of the last column laid out by UpdateGridSize, after gutters are subtracted;
		/// SetScrollBarSize applies it again to the final column.
		/// </summary>
		protected float mLastColumnWidth;

		private bool mbForceCellTooltips;

		private float mScrollBarPad;

		/// <summary>
		/// The grid's own highlight colour, kept from PreInit so it can be restored after
		/// highlighting is hidden by setting it to the background colour.
		/// </summary>
		private uint mHighlightColor;

		/// <summary>
		/// ARGB for odd rows; zero turns alternate colouring off.
		/// </summary>
		private uint mAltColor;

		public SortDelegate mSortDelegate;

		/// <summary>
		/// When set, RepopulateGrid keeps the old page height if placing rows made RowHeight grow.
		/// </summary>
		private bool mNoAutoSizeGridResize;

		private UIEventHandler<UISelectionChangeEventArgs> mSelectionChanged;

		private ItemGridItemClickedEventHandler mItemDoubleClicked;

		private ItemGridButtonSensitiveItemClickedEventHandler mButtonSensitiveItemDoubleClicked;

		private UIEventHandler<UIMouseEventArgs> mInternalMouseWheel;

		private MouseUpEventHandler mMouseBtnUp;

		private TableChangedEventHandler mTableChanged;

		/// <summary>
		/// Items per tick. The batch loops run while the counter is at least zero, so each batch
		/// can take one more accepted row than this.
		/// </summary>
		private int mPopulateStride;

		private TablePopulateCallback mPopulateCallback;

		private IEnumerable mPopulateEnumerable;

		private IEnumerator mPopulateEnumerator;

		/// <summary>
		/// While true, AddRow only appends and skips AddRowHelper, so resizing and sorting happen
		/// once per batch.
		/// </summary>
		private bool mPopulating;

		private TablePopulateFinishedCallback mPopulationCompleted;

		/// <summary>
		/// The event accessors lock on the instance through MethodImplOptions.Synchronized while
		/// combining or removing delegates.
		/// </summary>
		public event Sims3.UI.TableContainer.ItemGridButtonSensitiveItemClickedEventHandler ButtonSensitiveItemDoubleClicked
		{

			[MethodImpl(MethodImplOptions.Synchronized)]

			add
			{
				mButtonSensitiveItemDoubleClicked = (Sims3.UI.TableContainer.ItemGridButtonSensitiveItemClickedEventHandler)System.Delegate.Combine(mButtonSensitiveItemDoubleClicked, value);
			}

			[MethodImpl(MethodImplOptions.Synchronized)]

			remove
			{
				mButtonSensitiveItemDoubleClicked = (Sims3.UI.TableContainer.ItemGridButtonSensitiveItemClickedEventHandler)System.Delegate.Remove(mButtonSensitiveItemDoubleClicked, value);
			}
		}
		public event Sims3.UI.TableContainer.ItemGridItemClickedEventHandler ItemDoubleClicked
		{

			[MethodImpl(MethodImplOptions.Synchronized)]

			add
			{
				mItemDoubleClicked = (Sims3.UI.TableContainer.ItemGridItemClickedEventHandler)System.Delegate.Combine(mItemDoubleClicked, value);
			}

			[MethodImpl(MethodImplOptions.Synchronized)]

			remove
			{
				mItemDoubleClicked = (Sims3.UI.TableContainer.ItemGridItemClickedEventHandler)System.Delegate.Remove(mItemDoubleClicked, value);
			}
		}
		public event UIEventHandler<UISelectionChangeEventArgs> SelectionChanged
		{

			[MethodImpl(MethodImplOptions.Synchronized)]

			add
			{
				mSelectionChanged = (UIEventHandler<UISelectionChangeEventArgs>)System.Delegate.Combine(mSelectionChanged, value);
			}

			[MethodImpl(MethodImplOptions.Synchronized)]

			remove
			{
				mSelectionChanged = (UIEventHandler<UISelectionChangeEventArgs>)System.Delegate.Remove(mSelectionChanged, value);
			}
		}
		public event Sims3.UI.TableContainer.MouseUpEventHandler MouseBtnUp
		{

			[MethodImpl(MethodImplOptions.Synchronized)]

			add
			{
				mMouseBtnUp = (Sims3.UI.TableContainer.MouseUpEventHandler)System.Delegate.Combine(mMouseBtnUp, value);
			}

			[MethodImpl(MethodImplOptions.Synchronized)]

			remove
			{
				mMouseBtnUp = (Sims3.UI.TableContainer.MouseUpEventHandler)System.Delegate.Remove(mMouseBtnUp, value);
			}
		}
		public event UIEventHandler<UIMouseEventArgs> InternalMouseWheel
		{

			[MethodImpl(MethodImplOptions.Synchronized)]

			add
			{
				mInternalMouseWheel = (UIEventHandler<UIMouseEventArgs>)System.Delegate.Combine(mInternalMouseWheel, value);
			}

			[MethodImpl(MethodImplOptions.Synchronized)]

			remove
			{
				mInternalMouseWheel = (UIEventHandler<UIMouseEventArgs>)System.Delegate.Remove(mInternalMouseWheel, value);
			}
		}
		public event Sims3.UI.TableContainer.TableChangedEventHandler TableChanged
		{

			[MethodImpl(MethodImplOptions.Synchronized)]

			add
			{
				mTableChanged = (Sims3.UI.TableContainer.TableChangedEventHandler)System.Delegate.Combine(mTableChanged, value);
			}

			[MethodImpl(MethodImplOptions.Synchronized)]

			remove
			{
				mTableChanged = (Sims3.UI.TableContainer.TableChangedEventHandler)System.Delegate.Remove(mTableChanged, value);
			}
		}
		/// <summary>
		/// OnPopulateTick calls these subscribers when tick-driven population ends. When
		/// BeginPopulating finishes in one call, or AbortPopulating cancels, all subscribers are
		/// removed without being called.
		/// </summary>
		public event Sims3.UI.TableContainer.TablePopulateFinishedCallback mPopulationCompletedCallback
		{

			[MethodImpl(MethodImplOptions.Synchronized)]

			add
			{
				mPopulationCompleted = (Sims3.UI.TableContainer.TablePopulateFinishedCallback)System.Delegate.Combine(mPopulationCompleted, value);
			}

			[MethodImpl(MethodImplOptions.Synchronized)]

			remove
			{
				mPopulationCompleted = (Sims3.UI.TableContainer.TablePopulateFinishedCallback)System.Delegate.Remove(mPopulationCompleted, value);
			}
		}
		/// <summary>
		/// Only the row lists are created here; the child windows are found in PreInit.
		/// </summary>
		public TableContainer(uint winHandle)
			: base(winHandle)
		{
			mRows = new List<TableRow>();
			mRowControllersToRemove = new List<object>();
		}

		/// <summary>
		/// The layout must contain a Grid child, since its highlight colour is read right after the
		/// lookup.
		/// </summary>
		public override void PreInit()
		{
			ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("TableContainer", 0u);
			UIManager.LoadLayoutAndAddToWindow(resourceKey, this);
			mGrid = (GetChildByID(97608577u, true) as Grid);
			mHighlightColor = mGrid.GetHighlightedBackgroundColor();
			mVScrollbar = (GetChildByID(97608578u, true) as Scrollbar);
			mBackground = (GetChildByID(97608579u, true) as Window);
		}

		/// <summary>
		/// In the designer Init can run again, so each handler is removed before being added to
		/// keep one subscription. If rows already exist there, both dirty flags are set instead of
		/// hooking directly; the setters hook OnTick when the flag was clean.
		/// </summary>
		public override void Init()
		{
			bool hookTick = true;
			if (UIManager.IsRunningDesigner)
			{
				mVScrollbar.ScrollbarValueChange -= OnScrollbarValueChange;
				mGrid.MouseWheel -= OnMouseWheel;
				mGrid.DoubleClick -= OnGridDoubleClick;
				mGrid.MouseUp -= OnMouseUp;
				mGrid.SelectionChanged -= OnGridSelectionChange;
				if (mRows.Count > 0)
				{
					GridContentTypeDirty = true;
					GridSizeDirty = true;
					hookTick = false;
				}
			}
			mVScrollbar.ScrollbarValueChange += OnScrollbarValueChange;
			mGrid.MouseWheel += OnMouseWheel;
			mGrid.DoubleClick += OnGridDoubleClick;
			mGrid.MouseUp += OnMouseUp;
			mGrid.SelectionChanged += OnGridSelectionChange;
			if (hookTick)
			{
				if (UIManager.IsRunningDesigner)
				{
					Tick -= OnTick;
				}
				Tick += OnTick;
			}
		}

		[DesignerEditable(97608562u)]

		public uint VisibleRows
		{

			get { return mVisibleRows; }

			set {
				if (mVisibleRows != value)
				{
					// In the designer, going from zero to a nonzero page also marks content dirty,
					// so Flush rebuilds the sample row.
					if (mVisibleRows == 0 && value != 0 && UIManager.IsRunningDesigner)
					{
						GridContentTypeDirty = true;
					}
					mVisibleRows = value;
					GridSizeDirty = true;
				}
			}
		}
		[DesignerEditable(97608563u)]

		public uint RowHeight
		{

			get { return mRowHeight; }

			set {
				if (mRowHeight != value)
				{
					mRowHeight = value;
					GridSizeDirty = true;
				}
			}
		}
		[DesignerEditable(97608564u)]

		public bool SelectableRows
		{
			get
			{
				return mbSelectableRows;
			}
			set
			{
				// The selection rule changes only when the value changes. A negative
				// NumSelectableRows allows up to the current row count, and zero keeps row
				// selection but makes the highlight invisible by using the background colour.
				if (mbSelectableRows != value)
				{
					if (value)
					{
						if (NumSelectableRows >= 0)
						{
							mGrid.SetSelectionRule(Grid.SelectionRule.SelectByRows, NumSelectableRows);
						}
						else
						{
							mGrid.SetSelectionRule(Grid.SelectionRule.SelectByRows, mRows.Count);
						}
						if (NumSelectableRows == 0)
						{
							mGrid.SetHighlightedBackgroundColor(mGrid.GetBackgroundColor());
						}
						else
						{
							mGrid.SetHighlightedBackgroundColor(mHighlightColor);
						}
					}
					else
					{
						mGrid.SetSelectionRule(Grid.SelectionRule.SelectByCells, 0);
						mGrid.SetHighlightedBackgroundColor(mGrid.GetBackgroundColor());
					}
				}
				mbSelectableRows = value;
			}
		}

		[DesignerEditable(97608566u)]

		public int NumSelectableRows
		{
			get
			{
				return mNumSelectableRows;
			}
			set
			{
				if (mNumSelectableRows != value)
				{
					mNumSelectableRows = value;
					// Zero, or row selection being off, switches to cell selection with no count;
					// a negative value uses the current row count, which AddRowHelper applies
					// again as rows are added.
					if (value == 0 || !mbSelectableRows)
					{
						mGrid.SetSelectionRule(Grid.SelectionRule.SelectByCells, 0);
						mGrid.SetHighlightedBackgroundColor(mGrid.GetBackgroundColor());
					}
					else if (value < 0)
					{
						mGrid.SetSelectionRule(Grid.SelectionRule.SelectByRows, mRows.Count);
						mGrid.SetHighlightedBackgroundColor(mHighlightColor);
					}
					else
					{
						mGrid.SetSelectionRule(Grid.SelectionRule.SelectByRows, mNumSelectableRows);
						mGrid.SetHighlightedBackgroundColor(mHighlightColor);
					}
				}
			}
		}
		[DesignerEditable(97608565u)]

		public bool ForceCellTooltips
		{

			get { return mbForceCellTooltips; }

			set {
				mbForceCellTooltips = value;
			}
		}
		[DesignerEditable(106763456u)]

		public bool GridLinesVisible
		{
			get
			{
				// True if either line direction is on; the setter sets both to the same value.
				return mGrid.RowGrid || mGrid.ColumnGrid;
			}
			set
			{
				mGrid.RowGrid = (mGrid.ColumnGrid = value);
			}
		}
		[DesignerEditable(97608567u)]

		public Color AlternateRowColor
		{

			// The setter marks nothing dirty, so a new colour shows only at the next
			// UpdateRowColorsAndHeights.
			get { return new Color(mAltColor); }

			set {
				mAltColor = value.ARGB;
			}
		}
		[DesignerEditable(97608568u)]

		public float ScrollbarPadding
		{

			get { return mScrollBarPad; }

			set {
				mScrollBarPad = value;
				GridSizeDirty = true;
			}
		}
		/// <summary>
		/// Hooked when a dirty flag is first set; Flush unhooks it.
		/// </summary>
		private void OnTick(WindowBase sender, UIEventArgs eventArgs)
		{
			Flush();
		}

		public void Flush()
		{
			// Size is rebuilt first. The scrollbar is updated here only when content is not about
			// to be cleared, because the content branch updates it after clearing.
			if (GridSizeDirty)
			{
				UpdateGridSize();
				if (!GridContentTypeDirty)
				{
					UpdateScrollbar();
				}
			}
			if (GridContentTypeDirty)
			{
				// Clear drops all rows and stops any population. In the designer one sample row
				// built from the column layouts is added so the table has something to show.
				Clear();
				if (UIManager.IsRunningDesigner)
				{
					AddRow(CreateRow());
				}
				UpdateScrollbar();
			}
			// Each queued controller removes at most one row, the first whose RowController is the
			// same reference; the break leaves the inner loop right after Remove changes the list.
			// The grid is then refilled, scrolled to the top and listeners are told.
			if (mRowControllersToRemove.Count > 0)
			{
				foreach (object current in mRowControllersToRemove)
				{
					foreach (TableRow tableRow in mRows)
					{
						if (tableRow.RowController == current)
						{
							mRows.Remove(tableRow);
							break;
						}
					}
				}
				RepopulateGrid(VisibleRows);
				VScrollBar.Value = 0;
				mRowControllersToRemove.Clear();
				FireTableChanged();
			}
			if (mRows.Count == 0)
			{
				mGrid.Visible = false;
			}
			// All bits are cleared and the hook removed, so the next setter hooks again from the
			// clean state.
			mDirtyFlag = DirtyFlag.kClean;
			Tick -= OnTick;
		}

		public void GetFirstVisibleCell(ref int column, ref int row)
		{
			// With no grid, column and row are left as the caller passed them.
			if (mGrid != null)
			{
				mGrid.GetFirstVisibleCell(ref column, ref row);
			}
		}

		public void UpdateGridSize()
		{
			// Returns early before Init or while RowHeight is zero; Flush still clears the size
			// bit in that case.
			if (!InitCalled || RowHeight == 0)
			{
				return;
			}
			mGrid.RowCount = mRows.Count;
			mGrid.DefaultRowHeight = (int)RowHeight;
			// Running x position; it starts at 1 when dividers are on, which leaves a pixel before
			// the first column.
			float totalWidth = mbAddColumnDivider ? 1 : 0;
			float headerHeight = 0f;
			mNumCols = 0;
			ColumnControl previousColumn = null;
			int childIndex = 0;
			while (true)
			{
				WindowBase childByIndex = GetChildByIndex((uint)childIndex);
				if (childByIndex == null)
				{
					break;
				}
				ColumnControl columnControl = childByIndex as ColumnControl;
				if (columnControl != null)
				{
					// Worked example with widths 100 and 50, dividers on, left gutter 2 and right
					// gutter 3: column 0 sits at x 1 and gets 101 - 2 - 3 = 96; when column 1 is
					// found, column 0 is centred and reset to 96 + 3 = 99; column 1 sits at x 102
					// and gets 51 - 3 = 48. Only the last column keeps its right-gutter cut.
					if (previousColumn != null)
					{
						previousColumn.Center = true;
						mGrid.SetColumnWidth(mNumCols - 1, mLastColumnWidth + mGrid.Gutter.BottomRight.x);
					}
					columnControl.ColumnNumber = mNumCols;
					columnControl.Position = new Vector2(totalWidth, columnControl.Area.TopLeft.y);
					if (mbAddColumnDivider)
					{
						mLastColumnWidth = columnControl.Area.Width + 1f;
					}
					else
					{
						mLastColumnWidth = columnControl.Area.Width;
					}
					totalWidth += mLastColumnWidth;
					if (columnControl.Area.Height > headerHeight)
					{
						headerHeight = columnControl.Area.Height;
					}
					if (mNumCols == 0)
					{
						mLastColumnWidth -= mGrid.Gutter.TopLeft.x;
					}
					mLastColumnWidth -= mGrid.Gutter.BottomRight.x;
					mGrid.SetColumnWidth(mNumCols++, mLastColumnWidth);
					previousColumn = columnControl;
				}
				childIndex++;
			}
			// The grid sits below the tallest column header and is as tall as the visible rows
			// plus both vertical gutters. The window is widened by the scrollbar width and
			// ScrollbarPadding; the third and fourth Rect arguments act as right and bottom edges
			// here.
			mGrid.ColumnCount = mNumCols;
			float rowHeightTotal = GetRowHeightTotal();
			float gridBottom = rowHeightTotal + headerHeight + mGrid.Gutter.TopLeft.y + mGrid.Gutter.BottomRight.y;
			mGrid.Area = new Rect(0f, headerHeight, totalWidth, gridBottom);
			mBackground.Area = mGrid.Area;
			Area = new Rect(Area.TopLeft.x, Area.TopLeft.y, totalWidth + Area.TopLeft.x + mVScrollbar.Area.Width + mScrollBarPad, gridBottom + Area.TopLeft.y);
		}

		/// <summary>
		/// Sets each grid row to RowHeight plus its RowHeightAdd but sums only the first
		/// VisibleRows of them, so the grid is one page tall. With no rows the page is RowHeight
		/// times VisibleRows, e.g. 20 by 8 gives 160.
		/// </summary>
		protected virtual float GetRowHeightTotal()
		{
			float total = 0f;
			for (int i = 0; i < NumberRows; i++)
			{
				mGrid.SetRowHeight(i, (float)RowHeight + mRows[i].RowHeightAdd);
				if (i < VisibleRows)
				{
					total += (float)RowHeight + mRows[i].RowHeightAdd;
				}
			}
			if (NumberRows == 0)
			{
				total = (float)(RowHeight * VisibleRows);
			}
			return total;
		}

		/// <summary>
		/// Clears the grid's cells and places every row's cell windows and heights again. Nothing
		/// is placed unless there is at least one visible row and one column.
		/// </summary>
		protected virtual void RepopulateGrid(uint newNumVisI)
		{
			if (!InitCalled)
			{
				return;
			}
			ClearGrid();
			UpdateScrollbar();
			uint visibleHeight = RowHeight * newNumVisI;
			uint oldRowHeight = RowHeight;
			if (LegalToPlaceItem())
			{
				UpdateRowColorsAndHeights(true);
				// Keeps the old page height by reducing VisibleRows and spreading the height
				// evenly: a 200-pixel page at a new height of 30 gives 6 rows of 33. Both setters
				// mark the size dirty.
				if (mNoAutoSizeGridResize && oldRowHeight < RowHeight)
				{
					VisibleRows = visibleHeight / RowHeight;
					RowHeight = visibleHeight / VisibleRows;
				}
				int rowCount = 0;
				int row = 0;
				foreach (TableRow current in mRows)
				{
					current.UpdateAnyHeightDiff((float)RowHeight);
					mGrid.SetRowHeight(row, rowCount, (float)RowHeight + current.RowHeightAdd);
					row++;
				}
			}
		}

		/// <summary>
		/// Puts each row's cell windows into grid cells in column order, skipping null cells but
		/// still advancing the column, and colours odd rows when an alternate colour is set.
		/// Returns the sum of all row heights, not only the visible page.
		/// </summary>
		protected float UpdateRowColorsAndHeights(bool forceConstantRowHeight)
		{
			int column = 0;
			int row = 0;
			float totalHeight = 0f;
			foreach (TableRow current in mRows)
			{
				column = 0;
				List<WindowBase> cellWindows = current.CellWindows;
				foreach (WindowBase cellWindow in cellWindows)
				{
					if (cellWindow != null)
					{
						mGrid.SetCellWindow(column, row, cellWindow);
					}
					if (row % 2 != 0 && mAltColor != 0)
					{
						mGrid.SetCellBackgroundColor(column, row, mAltColor);
						// With row highlighting off, odd rows highlight in their own alternate
						// colour so hovering shows no change; otherwise they use the grid's normal
						// highlight colour.
						if (!mbSelectableRows || mNumSelectableRows == 0)
						{
							mGrid.SetCellHighlightedColor(column, row, mAltColor);
							mGrid.SetCellSelectedColor(column, row, mGrid.GetSelectedBackgroundColor());
							mGrid.SetCellDisabledColor(column, row, mGrid.GetDisabledBackgroundColor());
						}
						else
						{
							mGrid.SetCellHighlightedColor(column, row, mGrid.GetHighlightedBackgroundColor());
							mGrid.SetCellSelectedColor(column, row, mGrid.GetSelectedBackgroundColor());
							mGrid.SetCellDisabledColor(column, row, mGrid.GetDisabledBackgroundColor());
						}
					}
					column++;
				}
				List<CellController> cellControllers = current.CellControllers;
				foreach (CellController cellController in cellControllers)
				{
					if (cellController != null)
					{
						// Cell controllers get their handlers set up and their wheel events routed
						// to OnMouseWheelInternal; removing before adding keeps a single
						// subscription across repeated calls.
						cellController.InitHandlers();
						cellController.InternalMouseWheel -= OnMouseWheelInternal;
						cellController.InternalMouseWheel += OnMouseWheelInternal;
					}
				}
				// Each row is told to refresh and then to update its height difference against
				// RowHeight, whose RowHeightAdd is read next.
				current.FireRowChanged(TableRow.UpdateFlags.kForceUpdate);
				current.UpdateAnyHeightDiff((float)RowHeight);
				float rowHeight = (float)RowHeight + current.RowHeightAdd;
				totalHeight += rowHeight;
				mGrid.SetRowHeight(row, column, rowHeight);
				// Each row's extra height is added into RowHeight itself, which marks the size
				// dirty and raises the base height used for the following rows.
				if (forceConstantRowHeight)
				{
					RowHeight += (uint)current.RowHeightAdd;
				}
				row++;
			}
			return totalHeight;
		}

		protected int NumberColumns
		{
			get
			{
				return mNumCols;
			}
		}

		/// <summary>
		/// If fewer than a page of rows remain from the first visible row, the grid scrolls back,
		/// but never past row 0. Example: 12 rows, 8 visible, first visible 7 leaves 5, so it
		/// scrolls up 3 to start at row 4.
		/// </summary>
		protected virtual void UpdateScrollbar()
		{
			int count = mRows.Count;
			int firstColumn = 0;
			int firstRow = 0;
			mGrid.GetFirstVisibleCell(ref firstColumn, ref firstRow);
			if (count - firstRow < VisibleRows)
			{
				int rowsToScroll = (int)VisibleRows - (count - firstRow);
				if (rowsToScroll > firstRow)
				{
					rowsToScroll = firstRow;
				}
				mGrid.ScrollCells(Grid.Orientation.Vertical, -rowsToScroll);
			}
			mVScrollbar.UpperBoundValue = count;
			mVScrollbar.VisibleRange = (int)VisibleRows;
			SetScrollBarSize(count);
		}

		/// <summary>
		/// The scrollbar is shown only when there are more rows than one page, and always in the
		/// designer. Whether or not it shows, the last column gets its gutter-reduced width again
		/// and the grid's right edge is pulled in by the scrollbar width.
		/// </summary>
		protected void SetScrollBarSize(int rowCountMetric)
		{
			if (UIManager.IsRunningDesigner)
			{
				mVScrollbar.Visible = true;
			}
			else
			{
				mVScrollbar.Visible = (rowCountMetric > mVScrollbar.VisibleRange);
			}
			if (NumberColumns > 0)
			{
				mGrid.SetColumnWidth(NumberColumns - 1, mLastColumnWidth);
				mGrid.Area = new Rect(mGrid.Area.TopLeft.x, mGrid.Area.TopLeft.y, Area.Width - mVScrollbar.Area.Width, mGrid.Area.BottomRight.y);
				mBackground.Area = mGrid.Area;
			}
			// The scrollbar runs from the grid's top to the window's bottom at the right edge.
			mVScrollbar.Area = new Rect(Area.Width - mVScrollbar.Area.Width, mGrid.Area.TopLeft.y, Area.Width, Area.Height);
		}

		private void OnGridSelectionChange(WindowBase sender, UISelectionChangeEventArgs eventArgs)
		{
			if (mSelectionChanged != null)
			{
				mSelectionChanged(this, eventArgs);
			}
		}

		protected virtual void OnScrollbarValueChange(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			// Scrolls the grid by the difference between the new and old values; going from 3 to 5
			// scrolls two rows.
			mGrid.ScrollCells(Grid.Orientation.Vertical, eventArgs.NewValue - eventArgs.OldValue);
		}

		private void OnMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			// The event is marked handled only when there is a subscriber, and the grid, not this
			// container, is passed as sender.
			if (mMouseBtnUp != null)
			{
				mMouseBtnUp(sender, eventArgs);
				eventArgs.Handled = true;
			}
		}

		private void OnGridDoubleClick(WindowBase sender, UIGridMouseEventArgs eventArgs)
		{
			// Only double-clicks on a cell area with a row index in range raise events; both
			// events can fire for one click, the button-aware one first.
			if (eventArgs.CursorHitTestResult == Grid.CursorHitTestResult.CellArea)
			{
				TableRow row = GetRow(eventArgs.Row);
				if (row != null)
				{
					if (mButtonSensitiveItemDoubleClicked != null)
					{
						mButtonSensitiveItemDoubleClicked(this, row, eventArgs.Button);
						eventArgs.Handled = true;
					}
					if (mItemDoubleClicked != null)
					{
						mItemDoubleClicked(this, row);
						eventArgs.Handled = true;
					}
				}
			}
		}

		private void OnMouseWheel(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			// Wheel down, a negative delta, sets the scrollbar one row past the grid's first
			// visible row, and wheel up one row before, unless the scrollbar is already at that
			// end. This path leaves the event unhandled.
			OnMouseWheelExternal(sender, eventArgs);
			int firstColumn = 0;
			int firstRow = 0;
			mGrid.GetFirstVisibleCell(ref firstColumn, ref firstRow);
			if (eventArgs.MouseWheelDelta < 0)
			{
				if (!mVScrollbar.AtBottom())
				{
					mVScrollbar.Value = firstRow + 1;
				}
			}
			else if (!mVScrollbar.AtTop())
			{
				mVScrollbar.Value = firstRow - 1;
			}
		}

		internal void OnMouseWheelExternal(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			// Runs before either wheel handler scrolls, so subscribers see every wheel event from
			// the grid and from cell controllers.
			if (mInternalMouseWheel != null)
			{
				mInternalMouseWheel(sender, eventArgs);
			}
		}

		/// <summary>
		/// Wheel events coming from cell controllers are also scrolled here by one row, through the
		/// scrollbar. The row
		/// bound stops scrolling past the last full page.
		/// </summary>
		private void OnMouseWheelInternal(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			OnMouseWheelExternal(sender, eventArgs);
			int firstColumn = 0;
			int firstRow = 0;
			mGrid.GetFirstVisibleCell(ref firstColumn, ref firstRow);
			if (eventArgs.MouseWheelDelta < 0)
			{
				// With 20 rows and 8 visible, scrolling down stops once row 12 is first. This path
				// marks the event handled only when it scrolls.
				if (firstRow < mRows.Count - mVisibleRows)
				{
					mVScrollbar.Value = firstRow + 1;
					eventArgs.Handled = true;
				}
			}
			else if (firstRow > 0)
			{
				mVScrollbar.Value = firstRow - 1;
				eventArgs.Handled = true;
			}
		}

		public void FireTableChanged()
		{
			if (mTableChanged != null)
			{
				mTableChanged();
			}
		}

		public Grid InternalGrid
		{
			get
			{
				return mGrid;
			}
		}

		public bool ColumnDividerSpace
		{
			get
			{
				return mbAddColumnDivider;
			}
			set
			{
				mbAddColumnDivider = value;
			}
		}

		public bool NoAutoSizeGridResize
		{
			set
			{
				mNoAutoSizeGridResize = value;
			}
		}

		protected bool LegalToPlaceItem()
		{
			// NumberColumns is counted only in UpdateGridSize, so this stays false until the
			// columns have been laid out once.
			return VisibleRows > 0u && NumberColumns > 0;
		}

		/// <summary>
		/// Setting true hooks OnTick only when no bit was set, so one Flush handles all pending
		/// work; setting false clears only the size bit and leaves the hook.
		/// </summary>
		public bool GridSizeDirty
		{
			get
			{
				return (mDirtyFlag & DirtyFlag.kSize) != 0;
			}
			set
			{
				if (value)
				{
					if (mDirtyFlag == 0)
					{
						Tick += OnTick;
					}
					mDirtyFlag |= DirtyFlag.kSize;
				}
				else
				{
					mDirtyFlag &= ~DirtyFlag.kSize;
				}
			}
		}

		/// <summary>
		/// Scheduled the same way as GridSizeDirty; Flush answers this bit by clearing all rows.
		/// </summary>
		public bool GridContentTypeDirty
		{
			get
			{
				return (mDirtyFlag & DirtyFlag.kContentType) != 0;
			}
			set
			{
				if (value)
				{
					if (mDirtyFlag == 0)
					{
						Tick += OnTick;
					}
					mDirtyFlag |= DirtyFlag.kContentType;
				}
				else
				{
					mDirtyFlag &= ~DirtyFlag.kContentType;
				}
			}
		}

		/// <summary>
		/// Builds one cell window per ColumnControl child, in child order, by loading the column's
		/// layout and taking its window with export ID 1, widened to the column's width. A column
		/// with no layout name or no such window gets a null entry, so cell indices stay aligned
		/// with column numbers. The row is not added to the table.
		/// </summary>
		public TableRow CreateRow()
		{
			TableRow tableRow = new TableRow();
			List<WindowBase> cellWindows = tableRow.CellWindows;
			cellWindows.Clear();
			int childIndex = 0;
			while (true)
			{
				WindowBase childByIndex = GetChildByIndex((uint)childIndex);
				if (childByIndex == null)
				{
					break;
				}
				ColumnControl columnControl = childByIndex as ColumnControl;
				if (columnControl != null)
				{
					if (columnControl.LayoutName != null)
					{
						ResourceKey key = ResourceKey.CreateUILayoutKey(columnControl.LayoutName, 0u);
						WindowBase windowByExportID = UIManager.LoadLayout(key).GetWindowByExportID(1);
						if (windowByExportID != null)
						{
							cellWindows.Add(windowByExportID);
							Rect area = windowByExportID.Area;
							area.Width = columnControl.Area.Width;
							windowByExportID.Area = area;
						}
						else
						{
							cellWindows.Add(null);
						}
					}
					else
					{
						cellWindows.Add(null);
					}
				}
				childIndex++;
			}
			return tableRow;
		}

		public void AddRow(TableRow row)
		{
			mRows.Add(row);
			// During population the row is only appended; the batch's AddRowHelper does the layout
			// once.
			if (!mPopulating)
			{
				AddRowHelper();
			}
		}

		/// <summary>
		/// Resizes, sorts (which also places all rows in the grid again), applies the selection
		/// rule again so a negative NumSelectableRows tracks the new row count, then shows the
		/// grid. Sort also raises TableChanged, so listeners see it twice per call.
		/// </summary>
		public void AddRowHelper()
		{
			UpdateGridSize();
			Sort();
			if (SelectableRows)
			{
				if (NumSelectableRows < 0)
				{
					mGrid.SetSelectionRule(Grid.SelectionRule.SelectByRows, mRows.Count);
				}
				else
				{
					mGrid.SetSelectionRule(Grid.SelectionRule.SelectByRows, NumSelectableRows);
				}
			}
			else
			{
				mGrid.SetSelectionRule(Grid.SelectionRule.SelectByCells, 0);
			}
			mGrid.Visible = true;
			FireTableChanged();
		}

		/// <summary>
		/// Marking content dirty makes the next Flush clear every existing row.
		/// </summary>
		public void AddColumn(ColumnControl column)
		{
			AddChild(column);
			column.MoveToBack();
			GridContentTypeDirty = true;
			GridSizeDirty = true;
		}

		/// <summary>
		/// Removal waits for Flush. The controller is compared by reference there, and one queued
		/// twice removes two rows if two match.
		/// </summary>
		public void RemoveRowByController(object controller)
		{
			if (mDirtyFlag == 0)
			{
				Tick += OnTick;
			}
			mRowControllersToRemove.Add(controller);
			mDirtyFlag |= DirtyFlag.kRemoved;
		}

		/// <summary>
		/// Stable insertion sort on TableRow.CompareTo: each row moves left past every earlier row
		/// that compares greater, so equal rows keep their order, unlike List.Sort.
		/// </summary>
		public void DoInsertionSort()
		{
			int count = mRows.Count;
			for (int i = 1; i < count; i++)
			{
				TableRow tableRow = mRows[i];
				int j;
				for (j = i - 1;
					j >= 0 && mRows[j].CompareTo(tableRow) > 0;
					j--)
				{
					mRows[j + 1] = mRows[j];
				}
				mRows[j + 1] = tableRow;
			}
		}

		public bool Sortable
		{
			set
			{
				mbSortable = value;
			}
		}

		public void Sort()
		{
			Sort(true);
		}

		public void Sort(bool useDefaultSort)
		{
			// Only the first row is given the sort column and direction before comparing.
			if (mbSortable && mRows.Count > 0)
			{
				mRows[0].ForwardSort = mForwardSort;
				mRows[0].SortColumn = mSortColumn;
				if (useDefaultSort)
				{
					mRows.Sort();
				}
				else
				{
					DoInsertionSort();
				}
			}
			// Even when sorting is off or there are no rows, the grid is filled again,
			// TableChanged fires and the column headers are reset.
			RepopulateGrid(VisibleRows);
			FireTableChanged();
			int columnIndex = 0;
			int childIndex = 0;
			while (true)
			{
				WindowBase childByIndex = GetChildByIndex((uint)childIndex);
				if (childByIndex == null)
				{
					break;
				}
				ColumnControl columnControl = childByIndex as ColumnControl;
				if (columnControl != null)
				{
					// The header whose index matches mSortColumn shows the direction; every other
					// header, or all of them when sorting is off, is cleared.
					if (columnIndex++ == mSortColumn && mbSortable)
					{
						columnControl.Sort = mForwardSort;
					}
					else
					{
						columnControl.NoSort();
					}
				}
				childIndex++;
			}
		}

		public virtual void Sort(int column)
		{
			// A repeat column flips the direction; a new column starts forward.
			if (column == mSortColumn)
			{
				mForwardSort = !mForwardSort;
			}
			else
			{
				mSortColumn = column;
				mForwardSort = true;
			}
			Sort();
		}

		/// <summary>
		/// Removes cell windows from the grid but keeps mRows, so RepopulateGrid can place them
		/// again.
		/// </summary>
		public void ClearGrid()
		{
			mGrid.ClearAllCells();
		}

		public void Clear()
		{
			// Stops any population first so no later tick adds rows to the emptied table; each row
			// is told to delete itself before the list is emptied.
			AbortPopulating();
			mGrid.ClearAllCells();
			foreach (TableRow current in mRows)
			{
				current.FireRowChanged(TableRow.UpdateFlags.kDeleteThis);
			}
			mRows.Clear();
			mGrid.Visible = false;
			mVScrollbar.Value = 0;
			UpdateScrollbar();
		}

		public void ClearColumns()
		{
			Clear();
			uint childIndex = 0u;
			WindowBase childByIndex = GetChildByIndex(childIndex);
			while (childByIndex != null)
			{
				// The index advances only past other children, because removing a child shifts the
				// next one into the same index.
				if (childByIndex is ColumnControl)
				{
					RemoveChild(childByIndex);
				}
				else
				{
					childIndex += 1u;
				}
				childByIndex = GetChildByIndex(childIndex);
			}
			GridContentTypeDirty = true;
			GridSizeDirty = true;
		}

		public TableRow GetRow(int row)
		{
			if (row < mRows.Count && row >= 0)
			{
				return mRows[row];
			}
			return null;
		}

		public bool IsRowSelected(int row)
		{
			// Selection is read from column 0 of the row.
			return row < mRows.Count && row >= 0 && mGrid.IsCellSelected(0, row);
		}

		public int SelectedItem
		{
			// Returns the row of the grid's selection, or -1 when there is none; the setter adds
			// to the selection rather than replacing it.
			get
			{
				int result = 0;
				int column = 0;
				if (mGrid.GetSelection(ref column, ref result))
				{
					return result;
				}
				return -1;
			}
			set
			{
				mGrid.AddToSelection(0, value);
			}
		}

		public void ClearSelection()
		{
			mGrid.ClearSelection();
		}

		public void SetSelection(int row)
		{
			mGrid.SetSelection(0, row);
		}

		public void ScrollRowToTop(int row)
		{
			// Row 0 and negative rows are ignored. Row 10 with 8 visible first makes row 17
			// visible, then sets the scrollbar to 10.
			if (row > 0)
			{
				int pageBottomRow = row + (int)VisibleRows - 1;
				mGrid.MakeCellVisible(0, pageBottomRow);
				mVScrollbar.Value = row;
				mVScrollbar.TargetValue = row;
			}
		}

		public int NumberRows
		{
			get
			{
				return mRows.Count;
			}
		}

		public Scrollbar VScrollBar
		{
			get
			{
				return mVScrollbar;
			}
		}

		public float ScrollBarWidth
		{
			get
			{
				return mVScrollbar.Area.Width;
			}
		}

		public bool BGVisible
		{
			get
			{
				return mBackground.Visible;
			}
			set
			{
				mBackground.Visible = value;
			}
		}

		public string BGImage
		{
			// Ignored when the background has no StdDrawable; otherwise the named PNG becomes its
			// normal-state image.
			set
			{
				if (mBackground != null)
				{
					StdDrawable stdDrawable = mBackground.Drawable as StdDrawable;
					if (stdDrawable != null)
					{
						stdDrawable[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(value, 0u));
					}
				}
			}
		}

		/// <summary>
		/// Gutters feed the column widths and grid height in UpdateGridSize, but setting this marks
		/// nothing dirty.
		/// </summary>
		public Rect Gutter
		{
			get
			{
				return mGrid.Gutter;
			}
			set
			{
				mGrid.Gutter = value;
			}
		}

		private void OnPopulationCompleted()
		{
			if (mPopulationCompleted != null)
			{
				mPopulationCompleted();
			}
		}

		/// <summary>
		/// Replaces any population already running and runs the first batch now; a negative
		/// itemsPerTick means one page. A stride of 3 takes up to 4 accepted rows. Returns true
		/// when the collection ran out in this call, false when the rest is left to OnPopulateTick.
		/// </summary>
		public bool BeginPopulating(TablePopulateCallback callback, IEnumerable collection, int itemsPerTick)
		{
			if (mPopulateCallback != null)
			{
				Tick -= OnPopulateTick;
				mPopulateCallback = null;
			}
			mPopulateEnumerable = collection;
			mPopulateEnumerator = collection.GetEnumerator();
			if (itemsPerTick < 0)
			{
				itemsPerTick = (int)VisibleRows;
			}
			mPopulateCallback = callback;
			mPopulateStride = itemsPerTick;
			mPopulating = true;
			bool hasMore = false;
			while (itemsPerTick >= 0)
			{
				object context = null;
				// At the end of the collection the batch is laid out first, and the callback is
				// still called once with a null context and a new row. A null context, from the
				// end or from a null item, stops the loop.
				hasMore = mPopulateEnumerator.MoveNext();
				if (hasMore)
				{
					context = mPopulateEnumerator.Current;
				}
				else
				{
					AddRowHelper();
				}
				TableRow newRow = CreateRow();
				if (mPopulateCallback(this, newRow, context))
				{
					itemsPerTick--;
				}
				if (context == null)
				{
					break;
				}
			}
			mPopulating = false;
			// hasMore is still true only if the batch filled up before the collection ran out. The
			// rest is left to the per-frame tick.
			if (hasMore)
			{
				AddRowHelper();
				Tick += OnPopulateTick;
				return false;
			}
			// Finishing in one call removes completion subscribers without calling them.
			mPopulateEnumerator = null;
			mPopulateCallback = null;
			mPopulateEnumerable = null;
			mPopulationCompleted = null;
			return true;
		}

		public void AbortPopulating()
		{
			// Does nothing unless a population is running; rows already added stay.
			if (mPopulateCallback != null)
			{
				Tick -= OnPopulateTick;
				mPopulateEnumerator = null;
				mPopulateCallback = null;
				mPopulateEnumerable = null;
				mPopulationCompleted = null;
			}
		}

		/// <summary>
		/// Runs one more batch per tick with the same stride and end handling as BeginPopulating.
		/// When the collection runs out, or no callback is set, the completion subscribers are
		/// called and then all population state and the tick hook are released.
		/// </summary>
		private void OnPopulateTick(WindowBase sender, UIEventArgs eventArgs)
		{
			if (mPopulateCallback != null)
			{
				int itemsLeft = mPopulateStride;
				mPopulating = true;
				bool hasMore = false;
				while (itemsLeft >= 0)
				{
					object context = null;
					hasMore = mPopulateEnumerator.MoveNext();
					if (hasMore)
					{
						context = mPopulateEnumerator.Current;
					}
					else
					{
						AddRowHelper();
					}
					TableRow newRow = CreateRow();
					if (mPopulateCallback(this, newRow, context))
					{
						itemsLeft--;
					}
					if (context == null)
					{
						break;
					}
				}
				mPopulating = false;
				if (hasMore)
				{
					AddRowHelper();
					return;
				}
			}
			OnPopulationCompleted();
			AbortPopulating();
		}

		public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
		{
			// The mouse position is made relative to the grid, and the tooltip comes from the cell
			// window under it, which receives that grid-relative position; over an empty cell the
			// window's own tooltip is used.
			if (ForceCellTooltips)
			{
				int column = 0;
				int row = 0;
				mousePosition -= Position + mGrid.Position;
				mGrid.DoCursorHitTest(mousePosition, ref column, ref row);
				WindowBase cellWindow = mGrid.GetCellWindow(column, row);
				if (cellWindow != null)
				{
					return cellWindow.CreateTooltip(mousePosition, mousedOverWindow, ref tooltipPosition);
				}
			}
			return base.CreateTooltip(mousePosition, mousedOverWindow, ref tooltipPosition);
		}

		public override ulong ShouldShowTooltip(Vector2 mousePosition, WindowBase mousedOverWindow)
		{
			// Uses the same hit test as CreateTooltip, so both ask the same cell window.
			if (ForceCellTooltips)
			{
				int column = 0;
				int row = 0;
				mousePosition -= Position + mGrid.Position;
				mGrid.DoCursorHitTest(mousePosition, ref column, ref row);
				WindowBase cellWindow = mGrid.GetCellWindow(column, row);
				if (cellWindow != null)
				{
					return cellWindow.ShouldShowTooltip(mousePosition, mousedOverWindow);
				}
			}
			return base.ShouldShowTooltip(mousePosition, mousedOverWindow);
		}
	}
}
