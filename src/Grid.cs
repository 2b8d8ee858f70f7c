/*
 * Wraps a native grid window, reached through a uint handle, as a managed WindowBase whose
 * properties, events and commands all forward to UIManager. Properties read and write typed
 * values, or single bits of one state-flag property. Nearly every command goes through
 * UIManager.GridGeneric, which takes a command id and four by-ref slots (two ints, a uint and a
 * float); each command reads or fills those slots as listed on GridGenericID. Managed tags for the
 * grid, its rows, columns and cells live in one dictionary stored in the base Tag slot. That
 * dictionary is keyed by nonzero ids from a static counter, and each id is saved in the native
 * extra data of its target. Clearing or deleting cells, rows and columns first drops the matching
 * dictionary entries, then issues the native command.
 */
using Sims3.SimIFace;
using System;
using System.Collections.Generic;

namespace Sims3.UI
{
	// Inheritance: Object -> WindowBase -> Grid
	public class Grid : WindowBase
	{
		// Static function that is the creation function for Win::Factory.
		internal static Grid Create(uint winHandle)
		{
			return new Grid(winHandle);
		}

		// Constructor.  For internal use only.
		protected internal Grid(uint winHandle) : base(winHandle)
		{
			// The three tag accessors hold only a back-reference to this grid; every read and
			// write goes through the grid's BaseTag dictionary and the native extra data.
			mCellTags = new CellTag(this);
			mRowTags = new RowTag(this);
			mColumnTags = new ColumnTag(this);
		}

		/// <summary>
		/// Rebinds this wrapper to a new native handle through the base class, then builds fresh
		/// tag accessors as the constructor does, so RowTags, ColumnTags and CellTags are set after
		/// either path.
		/// </summary>
		internal override void Revive(uint winHandle)
		{
			base.Revive(winHandle);
			mCellTags = new CellTag(this);
			mRowTags = new RowTag(this);
			mColumnTags = new ColumnTag(this);
		}

		#region Events
		/// <summary>
		/// Handlers are not stored in this class: add and remove pass the delegate and this event's
		/// GridEvents id to UIManager, which keeps the registration. DoubleClick and MouseOver
		/// follow the same pattern with their own ids.
		/// </summary>
		public event UIEventHandler<UIGridMouseEventArgs> SingleClick
		{
			add
			{
				UIManager.RegisterEvent<UIGridMouseEventArgs>(this, (uint)Grid.GridEvents.kEventGridSingleClick, value);
			}
			remove
			{
				UIManager.DeRegisterEvent<UIGridMouseEventArgs>(this, (uint)Grid.GridEvents.kEventGridSingleClick, value);
			}
		}

		public event UIEventHandler<UIGridMouseEventArgs> DoubleClick
		{
			add
			{
				UIManager.RegisterEvent<UIGridMouseEventArgs>(this, (uint)Grid.GridEvents.kEventGridDoubleClick, value);
			}
			remove
			{
				UIManager.DeRegisterEvent<UIGridMouseEventArgs>(this, (uint)Grid.GridEvents.kEventGridDoubleClick, value);
			}
		}

		public event UIEventHandler<UIGridMouseEventArgs> MouseOver
		{
			add
			{
				UIManager.RegisterEvent<UIGridMouseEventArgs>(this, (uint)Grid.GridEvents.kEventGridMouseOver, value);
			}
			remove
			{
				UIManager.DeRegisterEvent<UIGridMouseEventArgs>(this, (uint)Grid.GridEvents.kEventGridMouseOver, value);
			}
		}

		/// <summary>
		/// Unlike the three mouse events, this one carries UISelectionChangeEventArgs; it is
		/// registered under kEventGridSelectionChanged.
		/// </summary>
		public event UIEventHandler<UISelectionChangeEventArgs> SelectionChanged
		{
			add
			{
				UIManager.RegisterEvent<UISelectionChangeEventArgs>(this, (uint)Grid.GridEvents.kEventGridSelectionChanged, value);
			}
			remove
			{
				UIManager.DeRegisterEvent<UISelectionChangeEventArgs>(this, (uint)Grid.GridEvents.kEventGridSelectionChanged, value);
			}
		}
		#endregion

		#region Grid-specific Properties

		/// <summary>
		/// Each property below reads or writes one native property of this window's handle on every
		/// access; nothing is cached, so each read is a UIManager call.
		/// </summary>
		public Rect Gutter
		{
			get { return UIManager.GetRectProperty(WinHandle, (uint)Grid.PropertyID.kPropGridGutter); }
			set { UIManager.SetRectProperty(WinHandle, (uint)Grid.PropertyID.kPropGridGutter, value); }
		}

		public Rect ClipGutter
		{
			get { return UIManager.GetRectProperty(WinHandle, (uint)Grid.PropertyID.kPropGridClipGutter); }
			set { UIManager.SetRectProperty(WinHandle, (uint)Grid.PropertyID.kPropGridClipGutter, value); }
		}

		public Rect CellGutter
		{
			get { return UIManager.GetRectProperty(WinHandle, (uint)Grid.PropertyID.kPropGridCellGutter); }
			set { UIManager.SetRectProperty(WinHandle, (uint)Grid.PropertyID.kPropGridCellGutter, value); }
		}

		public Color ColumnGridColor
		{
			get { return UIManager.GetColorProperty(WinHandle, (uint)Grid.PropertyID.kPropGridColumnGridColor); }
			set { UIManager.SetColorProperty(WinHandle, (uint)Grid.PropertyID.kPropGridColumnGridColor, value); }
		}

		public Color RowGridColor
		{
			get { return UIManager.GetColorProperty(WinHandle, (uint)Grid.PropertyID.kPropGridRowGridColor); }
			set { UIManager.SetColorProperty(WinHandle, (uint)Grid.PropertyID.kPropGridRowGridColor, value); }
		}

		/// <summary>
		/// Default sizes are floats passed through unchanged; GetColumnWidth and GetRowHeight
		/// report the per-column and per-row values instead.
		/// </summary>
		public float DefaultColumnWidth
		{
			get { return UIManager.GetFloatProperty(WinHandle, (uint)Grid.PropertyID.kPropGridDefaultColumnWidth); }
			set { UIManager.SetFloatProperty(WinHandle, (uint)Grid.PropertyID.kPropGridDefaultColumnWidth, value); }
		}

		public float DefaultRowHeight
		{
			get { return UIManager.GetFloatProperty(WinHandle, (uint)Grid.PropertyID.kPropGridDefaultRowHeight); }
			set { UIManager.SetFloatProperty(WinHandle, (uint)Grid.PropertyID.kPropGridDefaultRowHeight, value); }
		}

		/// <summary>
		/// The native count is a uint. The getter casts it to int and the setter casts back, so
		/// under default unchecked arithmetic a negative value is passed on as a large unsigned
		/// number.
		/// </summary>
		public int ColumnCount
		{
			get { return (int)UIManager.GetUInt32Property(WinHandle, (uint)Grid.PropertyID.kPropGridColumnCount); }
			set { UIManager.SetUInt32Property(WinHandle, (uint)Grid.PropertyID.kPropGridColumnCount, (uint)value); }
		}

		public int RowCount
		{
			get { return (int)UIManager.GetUInt32Property(WinHandle, (uint)Grid.PropertyID.kPropGridRowCount); }
			set { UIManager.SetUInt32Property(WinHandle, (uint)Grid.PropertyID.kPropGridRowCount, (uint)value); }
		}

		/// <summary>
		/// This and the following bool properties each read or set one bit of the shared
		/// kPropGridStateFlags value, chosen by its GridStateFlags mask. For example,
		/// UseVerticalScrollbar selects bit 0x0004 through its mask.
		/// </summary>
		public bool UseHorizontalScrollbar
		{
			get { return UIManager.GetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsHScrollbar); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsHScrollbar, value); }
		}

		public bool UseVerticalScrollbar
		{
			get { return UIManager.GetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsVScrollbar); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsVScrollbar, value); }
		}

		public bool ColumnGrid
		{
			get { return UIManager.GetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsColumnGrid); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsColumnGrid, value); }
		}

		public bool RowGrid
		{
			get { return UIManager.GetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsRowGrid); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsRowGrid, value); }
		}

		public bool DrawOutline
		{
			get { return UIManager.GetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsDrawOutline); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsDrawOutline, value); }
		}

		public bool DrawGridOutline
		{
			get { return UIManager.GetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsDrawGridOutline); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsDrawGridOutline, value); }
		}

		public bool DrawPastLastColumn
		{
			get { return UIManager.GetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsDrawPastLastColumn); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsDrawPastLastColumn, value); }
		}

		public bool DrawPastLastRow
		{
			get { return UIManager.GetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsDrawPastLastRow); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsDrawPastLastRow, value); }
		}

		public bool CellsOverlapped
		{
			get { return UIManager.GetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsCellsOverlapped); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsCellsOverlapped, value); }
		}

		public bool HighlightCellDataOnly
		{
			get { return UIManager.GetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsHighlightCellDataOnly); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsHighlightCellDataOnly, value); }
		}

		public bool ScaleCellContents
		{
			get { return UIManager.GetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsScaleCellContents); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsScaleCellContents, value); }
		}

		public bool HighlightNonEmptyCellsOnly
		{
			get { return UIManager.GetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsHighlightNonEmptyCellsOnly); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsHighlightNonEmptyCellsOnly, value); }
		}

		public bool MultipleSelectionIsToggle
		{
			get { return UIManager.GetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsMultipleSelectionIsToggle); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsMultipleSelectionIsToggle, value); }
		}

		public bool ForwardDrawStates
		{
			get { return UIManager.GetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsForwardDrawStates); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsForwardDrawStates, value); }
		}

		public bool SmoothScrolling
		{
			get { return UIManager.GetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsSmoothScrolling); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsSmoothScrolling, value); }
		}

		public bool AcceptKeyboardModifiers
		{
			get { return UIManager.GetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsAcceptKeyboardModifiers); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)Grid.PropertyID.kPropGridStateFlags, (uint)Grid.GridStateFlags.kMaskGridStateFlagsAcceptKeyboardModifiers, value); }
		}

		#endregion

		#region Grid-specific Methods

		/// <summary>
		/// Text access forwards straight to UIManager by column and row; column comes before row in
		/// every cell method of this class.
		/// </summary>
		public string GetCellTextValue(int column, int row)
		{
			return UIManager.GridGetCellTextValue(this, column, row);
		}

		public void SetCellTextValue(int column, int row, string text)
		{
			UIManager.GridSetCellTextValue(this, column, row, text);
		}

		/// <summary>
		/// Picks the horizontal command only when orientation equals Horizontal; any other value,
		/// including Vertical, selects kGridScrollUnitsV. The count goes in the first int slot, and
		/// the native bool is returned as the result.
		/// </summary>
		public bool ScrollUnits(Grid.Orientation orientation, int numUnitsToScroll)
		{
			int dummyInt = 0;
			uint dummyUint = 0U;
			float dummyFloat = 0.0f;
			Grid.GridGenericID which = (orientation == Grid.Orientation.Horizontal ?
																	Grid.GridGenericID.kGridScrollUnitsH :
																	Grid.GridGenericID.kGridScrollUnitsV);
			return UIManager.GridGeneric(this, which, ref numUnitsToScroll, ref dummyInt, ref dummyUint, ref dummyFloat);
		}

		/// <summary>
		/// Same choice of command as ScrollUnits, but counted in cells:
		/// ScrollCells(Orientation.Horizontal, 3) sends kGridScrollCellH with 3 in the first int
		/// slot.
		/// </summary>
		public bool ScrollCells(Grid.Orientation orientation, int numCellsToScroll)
		{
			int dummyInt = 0;
			uint dummyUint = 0U;
			float dummyFloat = 0.0f;
			Grid.GridGenericID which = (orientation == Grid.Orientation.Horizontal ?
																	Grid.GridGenericID.kGridScrollCellH :
																	Grid.GridGenericID.kGridScrollCellV);
			return UIManager.GridGeneric(this, which, ref numCellsToScroll, ref dummyInt, ref dummyUint, ref dummyFloat);
		}

		/// <summary>
		/// Page-sized scrolling. The sign and range of numPagesToScroll are handled by the native
		/// command, not checked here.
		/// </summary>
		public bool ScrollPages(Grid.Orientation orientation, int numPagesToScroll)
		{
			int dummyInt = 0;
			uint dummyUint = 0U;
			float dummyFloat = 0.0f;
			Grid.GridGenericID which = (orientation == Grid.Orientation.Horizontal ?
																	Grid.GridGenericID.kGridScrollPageH :
																	Grid.GridGenericID.kGridScrollPageV);
			return UIManager.GridGeneric(this, which, ref numPagesToScroll, ref dummyInt, ref dummyUint, ref dummyFloat);
		}

		/// <summary>
		/// Column and row travel in the two int slots, in that order, as for the other
		/// cell-addressed commands.
		/// </summary>
		public bool ScrollToCell(int column, int row)
		{
			uint dummyUint = 0U;
			float dummyFloat = 0.0f;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridScrollToCell, ref column, ref row, ref dummyUint, ref dummyFloat);
		}

		/// <summary>
		/// Only the first int slot carries a value here. ScrollToRow below also puts its row in the
		/// first slot, not the second.
		/// </summary>
		public bool ScrollToColumn(int column)
		{
			int dummyInt = 0;
			uint dummyUint = 0U;
			float dummyFloat = 0.0f;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridScrollToCol, ref column, ref dummyInt, ref dummyUint, ref dummyFloat);
		}

		public bool ScrollToRow(int row)
		{
			int dummyInt = 0;
			uint dummyUint = 0U;
			float dummyFloat = 0.0f;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridScrollToRow, ref row, ref dummyInt, ref dummyUint, ref dummyFloat);
		}

		/// <summary>
		/// Both this and IsCellVisible send column and row and return the native bool; they differ
		/// only in the command id.
		/// </summary>
		public bool MakeCellVisible(int column, int row)
		{
			uint dummyUint = 0U;
			float dummyFloat = 0.0f;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridMakeCellVisible, ref column, ref row, ref dummyUint, ref dummyFloat);
		}

		public bool IsCellVisible(int column, int row)
		{
			uint dummyUint = 0U;
			float dummyFloat = 0.0f;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridIsCellVisible, ref column, ref row, ref dummyUint, ref dummyFloat);
		}

		/// <summary>
		/// The command id kIsCellSelected lacks the kGrid prefix but sits in the same
		/// implicit-value sequence as the others.
		/// </summary>
		public bool IsCellSelected(int column, int row)
		{
			uint dummyUint = 0U;
			float dummyFloat = 0.0f;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kIsCellSelected, ref column, ref row, ref dummyUint, ref dummyFloat);
		}

		/// <summary>
		/// The rule is passed as its int value in the first slot (SelectByColumns 0, SelectByRows
		/// 1, SelectByCells 2), and the maximum count in the second.
		/// </summary>
		public bool SetSelectionRule(Grid.SelectionRule selectionRule, int maxSelectionCount)
		{
			uint dummyUint = 0U;
			float dummyFloat = 0.0f;
			int selectionRuleInt = (int)selectionRule;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridSetSelectionRule, ref selectionRuleInt, ref maxSelectionCount, ref dummyUint, ref dummyFloat);
		}

		/// <summary>
		/// The selected column and row come back through the two refs; check the return value
		/// before relying on them.
		/// </summary>
		public bool GetSelection(ref int outColumn, ref int outRow)
		{
			uint dummyUint = 0U;
			float dummyFloat = 0.0f;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridGetSelection, ref outColumn, ref outRow, ref dummyUint, ref dummyFloat);
		}

		public bool SetSelection(int column, int row)
		{
			uint dummyUint = 0U;
			float dummyFloat = 0.0f;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridSetSelection, ref column, ref row, ref dummyUint, ref dummyFloat);
		}

		/// <summary>
		/// Adding and removing share kGridAddToSelection, and the uint slot decides: 1 adds the
		/// cell, 0 removes it.
		/// </summary>
		public bool AddToSelection(int column, int row)
		{
			uint selectionFlag = 1;
			float dummyFloat = 0.0f;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridAddToSelection, ref column, ref row, ref selectionFlag, ref dummyFloat);
		}

		/// <summary>
		/// Same command as AddToSelection with the flag set to 0, so any change to that command's
		/// arguments affects both methods.
		/// </summary>
		public bool RemoveFromSelection(int column, int row)
		{
			uint selectionFlag = 0;
			float dummyFloat = 0.0f;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridAddToSelection, ref column, ref row, ref selectionFlag, ref dummyFloat);
		}

		/// <summary>
		/// No cell is addressed; the command applies to the grid's whole selection.
		/// </summary>
		public bool ClearSelection()
		{
			int dummyInt1 = 0;
			int dummyInt2 = 0;
			uint dummyUint = 0U;
			float dummyFloat = 0.0f;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridClearSelection, ref dummyInt1, ref dummyInt2, ref dummyUint, ref dummyFloat);
		}

		/// <summary>
		/// The cell's tag id is read, and its dictionary entry dropped, before the native clear
		/// runs. A cell whose id is 0 has no tag and is skipped.
		/// </summary>
		public bool ClearCell(int column, int row)
		{
			// Also clear the cell's extra data.
			uint cellData = GetCellExtraData(column, row);
			if (cellData != 0)
				RemoveTag(cellData);

			uint dummyUint = 0U;
			float dummyFloat = 0.0f;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridClearCell, ref column, ref row, ref dummyUint, ref dummyFloat);
		}

		/// <summary>
		/// ClearAllTags empties the whole dictionary before the native clear. That includes the
		/// grid's own Tag and all row and column tags, not only cell tags.
		/// </summary>
		public bool ClearAllCells()
		{
			ClearAllTags();
			int dummyInt1 = 0;
			int dummyInt2 = 0;
			uint dummyUint = 0U;
			float dummyFloat = 0.0f;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridClearAllCells, ref dummyInt1, ref dummyInt2, ref dummyUint, ref dummyFloat);
		}

		/// <summary>
		/// Drops the tags of every column in the range before the native delete: DeleteColumns(2,
		/// 3) looks up columns 2, 3 and 4. A count of zero or less skips the loop.
		/// </summary>
		public bool DeleteColumns(int columnStart, int columnCount)
		{
			// Also delete the extra data for all the columns being deleted.
			for (int ii = columnStart; ii < columnStart + columnCount; ++ii) {
				uint colData = GetColumnExtraData(ii);
				if (colData != 0)
					RemoveTag(colData);
			}

			uint dummyUint = 0U;
			float dummyFloat = 0.0f;
			// columnStart and columnCount were not changed by the loop, which used its own index,
			// so the native call receives the caller's original range.
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridDeleteColumns, ref columnStart, ref columnCount, ref dummyUint, ref dummyFloat);
		}

		/// <summary>
		/// Same two-step order as DeleteColumns: row tags in rowStart up to rowStart + rowCount - 1
		/// are removed, then the native rows are deleted.
		/// </summary>
		public bool DeleteRows(int rowStart, int rowCount)
		{
			// Also delete the extra data for all the rows being deleted.
			for (int ii = rowStart; ii < rowStart + rowCount; ++ii) {
				uint rowData = GetRowExtraData(ii);
				if (rowData != 0)
					RemoveTag(rowData);
			}

			uint dummyUint = 0U;
			float dummyFloat = 0.0f;

			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridDeleteRows, ref rowStart, ref rowCount, ref dummyUint, ref dummyFloat);
		}

		/// <summary>
		/// On success, the returned handle is turned into its managed wrapper through
		/// UIManager.WrapperFromHandle; on failure, null is returned.
		/// </summary>
		public WindowBase GetCellWindow(int column, int row)
		{
			uint windowHandle = 0U;
			float dummyFloat = 0.0f;
			if (UIManager.GridGeneric(this, Grid.GridGenericID.kGridGetCellWindow, ref column, ref row, ref windowHandle, ref dummyFloat))
				return UIManager.WrapperFromHandle(windowHandle);

			return null;
		}

		/// <summary>
		/// Defaults the stretch flag to true.
		/// </summary>
		public bool SetCellWindow(int column, int row, WindowBase window)
		{
			return SetCellWindow(column, row, window, true);
		}

		/// <summary>
		/// The window's handle goes in the uint slot, and the stretch choice goes in the float slot
		/// as 1.0 or 0.0. A null window throws NullReferenceException when its WinHandle is read.
		/// </summary>
		public bool SetCellWindow(int column, int row, WindowBase window, bool stretchCellWindows)
		{
			uint windowHandle = window.WinHandle;
			float stretch = (stretchCellWindows ? 1.0f : 0.0f);
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridSetCellWindow, ref column, ref row, ref windowHandle, ref stretch);
		}

		/// <summary>
		/// Each successful call wraps the returned handle in a new UIImage object, so two calls for
		/// the same cell give two distinct wrapper objects.
		/// </summary>
		public UIImage GetCellImage(int column, int row)
		{
			uint imageHandle = 0U;
			float dummyFloat = 0.0f;
			if (UIManager.GridGeneric(this, Grid.GridGenericID.kGridGetCellImage, ref column, ref row, ref imageHandle, ref dummyFloat))
				return new UIImage(imageHandle);

			return null;
		}

		/// <summary>
		/// Passes the image's UIImageHandle in the uint slot; a null image throws when that
		/// property is read.
		/// </summary>
		public bool SetCellImage(int column, int row, UIImage image)
		{
			uint imageHandle = image.UIImageHandle;
			float dummyFloat = 0.0f;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridSetCellImage, ref column, ref row, ref imageHandle, ref dummyFloat);
		}

		/// <summary>
		/// The width comes back through the float slot. When the native call fails, -1.0f is
		/// returned in its place.
		/// </summary>
		public float GetColumnWidth(int column)
		{
			int dummyInt = 0;
			uint dummyUint = 0U;
			float columnWidth = 0.0f;
			if (UIManager.GridGeneric(this, Grid.GridGenericID.kGridGetColumnWidth, ref column, ref dummyInt, ref dummyUint, ref columnWidth))
				return columnWidth;

			return -1.0f;
		}

		/// <summary>
		/// Treated as a range of one column: SetColumnWidth(4, 120f) becomes SetColumnWidth(4, 1,
		/// 120f).
		/// </summary>
		public bool SetColumnWidth(int column, float width)
		{
			return SetColumnWidth(column, 1, width);
		}

		/// <summary>
		/// Start and count go in the int slots and the width in the float slot, so one call gives
		/// columnCount columns the same width.
		/// </summary>
		public bool SetColumnWidth(int columnStart, int columnCount, float width)
		{
			uint dummyUint = 0U;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridSetColumnWidth, ref columnStart, ref columnCount, ref dummyUint, ref width);
		}

		/// <summary>
		/// Mirrors GetColumnWidth: the height comes back through the float slot, and -1.0f is
		/// returned when the call fails.
		/// </summary>
		public float GetRowHeight(int row)
		{
			int dummyInt = 0;
			uint dummyUint = 0U;
			float rowHeight = 0.0f;
			if (UIManager.GridGeneric(this, Grid.GridGenericID.kGridGetRowHeight, ref row, ref dummyInt, ref dummyUint, ref rowHeight))
				return rowHeight;

			return -1.0f;
		}

		public bool SetRowHeight(int row, float height)
		{
			return SetRowHeight(row, 1, height);
		}

		/// <summary>
		/// Start row and count go in the int slots and the height in the float slot.
		/// </summary>
		public bool SetRowHeight(int rowStart, int rowCount, float height)
		{
			uint dummyUint = 0U;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridSetRowHeight, ref rowStart, ref rowCount, ref dummyUint, ref height);
		}

		#region extra data
		/// <summary>
		/// Extra-data calls choose their target through the float slot: 0 for the grid, 1 for a
		/// column, 2 for a row, 3 for a cell. The native success flag is not read here, so a failed
		/// lookup returns the initial 0, which means "no tag".
		/// </summary>
		internal uint GetCellExtraData(int column, int row)
		{
			uint data = 0U;
			float kGridCellDataExtraData = 3.0f;
			UIManager.GridGeneric(this, Grid.GridGenericID.kGridGetExtraData, ref column, ref row, ref data, ref kGridCellDataExtraData);
			return data;
		}

		/// <summary>
		/// Stores a tag id for one cell; ids written by CellTag come from the shared counter and
		/// are never 0.
		/// </summary>
		internal bool SetCellExtraData(int column, int row, uint data)
		{
			float kGridCellDataExtraData = 3.0f;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridSetExtraData, ref column, ref row, ref data, ref kGridCellDataExtraData);
		}

		/// <summary>
		/// Column target 1; the column goes in the first int slot.
		/// </summary>
		internal uint GetColumnExtraData(int column)
		{
			uint data = 0U;
			float kGridColumnExtraData = 1.0f;
			int dummyInt = 0;
			UIManager.GridGeneric(this, Grid.GridGenericID.kGridGetExtraData, ref column, ref dummyInt, ref data, ref kGridColumnExtraData);
			return data;
		}

		internal bool SetColumnExtraData(int column, uint data)
		{
			float kGridColumnExtraData = 1.0f;
			int dummyInt = 0;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridSetExtraData, ref column, ref dummyInt, ref data, ref kGridColumnExtraData);
		}

		/// <summary>
		/// Row target 2. Unlike ScrollToRow, the row goes in the second int slot, with the first
		/// left at 0.
		/// </summary>
		internal uint GetRowExtraData(int row)
		{
			uint data = 0U;
			float kGridRowExtraData = 2.0f;
			int dummyInt = 0;
			UIManager.GridGeneric(this, Grid.GridGenericID.kGridGetExtraData, ref dummyInt, ref row, ref data, ref kGridRowExtraData);
			return data;
		}

		internal bool SetRowExtraData(int row, uint data)
		{
			float kGridRowExtraData = 2.0f;
			int dummyInt = 0;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridSetExtraData, ref dummyInt, ref row, ref data, ref kGridRowExtraData);
		}

		/// <summary>
		/// Grid target 0, with both int slots at 0. The returned id keys the grid's own Tag entry.
		/// </summary>
		internal uint GetGridExtraData()
		{
			uint data = 0U;
			float kGridExtraData = 0.0f; // the grid's own extra data
			int dummyInt1 = 0;
			int dummyInt2 = 0;
			UIManager.GridGeneric(this, Grid.GridGenericID.kGridGetExtraData, ref dummyInt1, ref dummyInt2, ref data, ref kGridExtraData);
			return data;
		}

		internal bool SetGridExtraData(uint data)
		{
			float kGridExtraData = 0.0f; // the grid's own extra data
			int dummyInt1 = 0;
			int dummyInt2 = 0;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridSetExtraData, ref dummyInt1, ref dummyInt2, ref data, ref kGridExtraData);
		}
		#endregion

		/// <summary>
		/// The column and row of the first visible cell come back through the refs.
		/// </summary>
		public bool GetFirstVisibleCell(ref int outColumn, ref int outRow)
		{
			uint dummyUint = 0U;
			float dummyFloat = 0.0f;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridGetFirstVisibleCell, ref outColumn, ref outRow, ref dummyUint, ref dummyFloat);
		}

		public bool SetFirstVisibleCell(int column, int row)
		{
			uint dummyUint = 0U;
			float dummyFloat = 0.0f;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridSetFirstVisibleCell, ref column, ref row, ref dummyUint, ref dummyFloat);
		}

		/// <summary>
		/// The counts of visible columns and rows come back through the two refs.
		/// </summary>
		public bool GetVisibleColumnAndRowCount(ref int outColumnCount, ref int outRowCount)
		{
			uint dummyUint = 0U;
			float dummyFloat = 0.0f;
			return UIManager.GridGeneric(this, Grid.GridGenericID.kGridGetVisibleCount, ref outColumnCount, ref outRowCount, ref dummyUint, ref dummyFloat);
		}

		/// <summary>
		/// The horizontal flag picks the horizontal or vertical metrics command. visibleRange and
		/// upperBound are filled through the int slots, and increment through the uint slot.
		/// </summary>
		public bool GetScrollMetrics(bool horizontal, ref int visibleRange, ref int upperBound, ref uint increment)
		{
			Grid.GridGenericID which = (horizontal ? Grid.GridGenericID.kGridHorizontalScrollMetrics : Grid.GridGenericID.kGridVerticalScrollMetrics);
			float dummyFloat = 0.0f;
			return UIManager.GridGeneric(this, which, ref visibleRange, ref upperBound, ref increment, ref dummyFloat);
		}

		/// <summary>
		/// Cursor coordinates are rounded with Math.Round, which rounds halves to even (2.5 to 2,
		/// 3.5 to 4), and sent in the int slots. The same slots come back holding the column and
		/// row that were hit.
		/// </summary>
		public Grid.CursorHitTestResult DoCursorHitTest(Vector2 mouseCursor, ref int outColumn, ref int outRow)
		{
			uint resultCode = 0U;
			float dummyFloat = 0.0f;
			int column = (int)System.Math.Round(mouseCursor.x);
			int row = (int)System.Math.Round(mouseCursor.y);
			// The native bool is not read. resultCode starts at 0, which is
			// CursorHitTestResult.None, so a call that writes nothing reads as None.
			UIManager.GridGeneric(this, Grid.GridGenericID.kGridDoCursorHitTest, ref column, ref row, ref resultCode, ref dummyFloat);
			outColumn = column;
			outRow = row;
			return (Grid.CursorHitTestResult)resultCode;
		}

		/// <summary>
		/// Sends kGridRefresh with no arguments and discards the result.
		/// </summary>
		public void Refresh()
		{
			int dummyInt1 = 0;
			int dummyInt2 = 0;
			uint dummyUint = 0U;
			float dummyFloat = 0.0f;
			UIManager.GridGeneric(this, Grid.GridGenericID.kGridRefresh, ref dummyInt1, ref dummyInt2, ref dummyUint, ref dummyFloat);
		}

		/// <summary>
		/// Grid-wide colors move as a uint through the uint slot. Each getter starts at 0 and
		/// returns whatever the native call leaves there.
		/// </summary>
		public uint GetBackgroundColor()
		{
			uint nColor = 0U;
			int dummyInt1 = 0;
			int dummyInt2 = 0;
			float dummyFloat = 0.0f;
			UIManager.GridGeneric(this, Grid.GridGenericID.kGridGetBackgroundColor, ref dummyInt1, ref dummyInt2, ref nColor, ref dummyFloat);
			return nColor;
		}

		/// <summary>
		/// The color setters return nothing, so a failed native call is not reported to the caller.
		/// </summary>
		public void SetBackgroundColor(uint nColor)
		{
			int dummyInt1 = 0;
			int dummyInt2 = 0;
			float dummyFloat = 0.0f;
			UIManager.GridGeneric(this, Grid.GridGenericID.kGridSetBackgroundColor, ref dummyInt1, ref dummyInt2, ref nColor, ref dummyFloat);
		}

		public uint GetHighlightedBackgroundColor()
		{
			uint nColor = 0U;
			int dummyInt1 = 0;
			int dummyInt2 = 0;
			float dummyFloat = 0.0f;
			UIManager.GridGeneric(this, Grid.GridGenericID.kGridGetHighlightedBackgroundColor, ref dummyInt1, ref dummyInt2, ref nColor, ref dummyFloat);
			return nColor;
		}

		public void SetHighlightedBackgroundColor(uint nColor)
		{
			int dummyInt1 = 0;
			int dummyInt2 = 0;
			float dummyFloat = 0.0f;
			UIManager.GridGeneric(this, Grid.GridGenericID.kGridSetHighlightedBackgroundColor, ref dummyInt1, ref dummyInt2, ref nColor, ref dummyFloat);
		}

		public uint GetSelectedBackgroundColor()
		{
			uint nColor = 0U;
			int dummyInt1 = 0;
			int dummyInt2 = 0;
			float dummyFloat = 0.0f;
			UIManager.GridGeneric(this, Grid.GridGenericID.kGridGetSelectedBackgroundColor, ref dummyInt1, ref dummyInt2, ref nColor, ref dummyFloat);
			return nColor;
		}

		public void SetSelectedBackgroundColor(uint nColor)
		{
			int dummyInt1 = 0;
			int dummyInt2 = 0;
			float dummyFloat = 0.0f;
			UIManager.GridGeneric(this, Grid.GridGenericID.kGridSetSelectedBackgroundColor, ref dummyInt1, ref dummyInt2, ref nColor, ref dummyFloat);
		}

		public uint GetDisabledBackgroundColor()
		{
			uint nColor = 0U;
			int dummyInt1 = 0;
			int dummyInt2 = 0;
			float dummyFloat = 0.0f;
			UIManager.GridGeneric(this, Grid.GridGenericID.kGridGetDisabledBackgroundColor, ref dummyInt1, ref dummyInt2, ref nColor, ref dummyFloat);
			return nColor;
		}

		public void SetDisabledBackgroundColor(uint nColor)
		{
			int dummyInt1 = 0;
			int dummyInt2 = 0;
			float dummyFloat = 0.0f;
			UIManager.GridGeneric(this, Grid.GridGenericID.kGridSetDisabledBackgroundColor, ref dummyInt1, ref dummyInt2, ref nColor, ref dummyFloat);
		}

		/// <summary>
		/// Per-cell color setters address the cell through the int slots and pass the color in the
		/// uint slot; each returns nothing.
		/// </summary>
		public void SetCellBackgroundColor(int column, int row, uint nColor)
		{
			float dummyFloat = 0.0f;
			UIManager.GridGeneric(this, Grid.GridGenericID.kGridSetCellBackgroundColor, ref column, ref row, ref nColor, ref dummyFloat);
		}

		public void SetCellDisabledColor(int column, int row, uint nColor)
		{
			float dummyFloat = 0.0f;
			UIManager.GridGeneric(this, Grid.GridGenericID.kGridSetCellDisabledColor, ref column, ref row, ref nColor, ref dummyFloat);
		}

		public void SetCellSelectedColor(int column, int row, uint nColor)
		{
			float dummyFloat = 0.0f;
			UIManager.GridGeneric(this, Grid.GridGenericID.kGridSetCellSelectedColor, ref column, ref row, ref nColor, ref dummyFloat);
		}

		public void SetCellHighlightedColor(int column, int row, uint nColor)
		{
			float dummyFloat = 0.0f;
			UIManager.GridGeneric(this, Grid.GridGenericID.kGridSetCellHighlightedColor, ref column, ref row, ref nColor, ref dummyFloat);
		}
		#endregion // Grid-specific Methods

		// Tag wrapper
		public override object Tag
		{
			// Returns only the grid's own entry. The result is null when no dictionary exists yet,
			// when the grid has no id, or when the id has no entry.
			get
			{
				Dictionary<uint, object> dict = BaseTag as Dictionary<uint, object>;
				if (dict != null) {
					uint gridExtraData = GetGridExtraData();
					if (gridExtraData != 0) {
						object tagValue = null;
						// TryGetValue sets tagValue to null when the key is absent, so a missing
						// entry also yields null.
						dict.TryGetValue(gridExtraData, out tagValue);
						return tagValue;
					}
				}

				return null;
			}

			// Creates the dictionary on first use, and gives the grid an id only if it has none,
			// so later sets overwrite the same entry. Example: on a fresh grid with the counter at
			// 5, the grid gets id 5, dict[5] holds the value, and the counter moves to 6.
			set
			{
				Dictionary<uint, object> dict = BaseTag as Dictionary<uint, object>;
				if (dict == null) {
					dict = new Dictionary<uint, object>();
					// Storing through BaseTag puts the dictionary in the base class slot, where
					// the accessors, RemoveTag and ClearAllTags look for it.
					BaseTag = dict;
				}

				uint gridExtraData = GetGridExtraData();
				if (gridExtraData == 0) {
					// Post-increment: the grid receives the current counter value, and the counter
					// then advances by one.
					gridExtraData = sTagCounter++;
					SetGridExtraData(gridExtraData);
				}

				dict[gridExtraData] = value;
			}
		}

		/// <summary>
		/// Static, so the grid, its rows, columns and cells, and every other Grid all draw ids from
		/// one sequence. 0 is never handed out and means no tag.
		/// </summary>
		private static uint sTagCounter = 1; // start at 1 for grid extra data and all children, reserve 0 for "no data"

		/// <summary>
		/// Drops one entry; a missing key or missing dictionary is ignored.
		/// </summary>
		private void RemoveTag(uint key)
		{
			Dictionary<uint, object> dict = BaseTag as Dictionary<uint, object>;
			if (dict != null)
				dict.Remove(key);
		}

		/// <summary>
		/// Empties every tag of this grid at once. Only the managed dictionary is touched; the ids
		/// stored in native extra data are left as they are.
		/// </summary>
		public void ClearAllTags()
		{
			Dictionary<uint, object> dict = BaseTag as Dictionary<uint, object>;
			if (dict != null)
				dict.Clear();
		}

		/// <summary>
		/// Indexer view over cell tags. It shares the grid's dictionary and counter, so cell ids
		/// never coincide with row, column or grid ids.
		/// </summary>
		public class CellTag
		{
			public CellTag(Grid grid)
			{
				mGrid = grid;
			}

			/// <summary>
			/// Indexed as [column, row]. The getter returns null without creating anything; the
			/// setter creates the dictionary and the cell's id as needed.
			/// </summary>
			public object this[int column, int row]
			{
				get
				{
					Dictionary<uint, object> dict = mGrid.BaseTag as Dictionary<uint, object>;
					if (dict != null) {
						uint cellData = mGrid.GetCellExtraData(column, row);
						if (cellData != 0) {
							object tagValue = null;
							dict.TryGetValue(cellData, out tagValue);
							return tagValue;
						}
					}
					return null;
				}

				set
				{
					Dictionary<uint, object> dict = mGrid.BaseTag as Dictionary<uint, object>;
					if (dict == null)
					{
						dict = new Dictionary<uint, object>();
						mGrid.BaseTag = dict;
					}

					uint cellData = mGrid.GetCellExtraData(column, row);
					if (cellData == 0)
					{
						// Takes the next id from the grid's static counter, then writes it into
						// the cell's native extra data so the next lookup finds it.
						cellData = Grid.sTagCounter++;
						mGrid.SetCellExtraData(column, row, cellData);
					}

					dict[cellData] = value;
				}
			}

			private Grid mGrid;
		}

		/// <summary>
		/// Same scheme as CellTag, keyed by the row's extra data (target 2).
		/// </summary>
		public class RowTag
		{
			public RowTag(Grid grid)
			{
				mGrid = grid;
			}

			public object this[int row]
			{
				get
				{
					Dictionary<uint, object> dict = mGrid.BaseTag as Dictionary<uint, object>;
					if (dict != null) {
						uint rowData = mGrid.GetRowExtraData(row);
						if (rowData != 0) {
							object tagValue = null;
							dict.TryGetValue(rowData, out tagValue);
							return tagValue;
						}
					}
					return null;
				}

				set
				{
					Dictionary<uint, object> dict = mGrid.BaseTag as Dictionary<uint, object>;
					if (dict == null)
					{
						dict = new Dictionary<uint, object>();
						mGrid.BaseTag = dict;
					}

					uint rowData = mGrid.GetRowExtraData(row);
					if (rowData == 0)
					{
						// A row id comes from the same counter as cell, column and grid ids.
						rowData = Grid.sTagCounter++;
						mGrid.SetRowExtraData(row, rowData);
					}

					dict[rowData] = value;
				}
			}

			private Grid mGrid;
		}

		/// <summary>
		/// Same scheme as CellTag, keyed by the column's extra data (target 1).
		/// </summary>
		public class ColumnTag
		{
			public ColumnTag(Grid grid)
			{
				mGrid = grid;
			}

			public object this[int column]
			{
				get
				{
					Dictionary<uint, object> dict = mGrid.BaseTag as Dictionary<uint, object>;
					if (dict != null) {
						uint columnData = mGrid.GetColumnExtraData(column);
						if (columnData != 0) {
							object tagValue = null;
							dict.TryGetValue(columnData, out tagValue);
							return tagValue;
						}
					}
					return null;
				}

				set
				{
					Dictionary<uint, object> dict = mGrid.BaseTag as Dictionary<uint, object>;
					if (dict == null)
					{
						dict = new Dictionary<uint, object>();
						mGrid.BaseTag = dict;
					}

					uint columnData = mGrid.GetColumnExtraData(column);
					if (columnData == 0)
					{
						columnData = Grid.sTagCounter++;
						mGrid.SetColumnExtraData(column, columnData);
					}

					dict[columnData] = value;
				}
			}

			private Grid mGrid;
		}

		/// <summary>
		/// Raw access to the base class's Tag slot, which holds the shared id-to-object dictionary;
		/// the public Tag override exposes only the grid's own entry. If anything else is stored
		/// there, the as-casts yield null, and the next tag set replaces it with a new dictionary.
		/// </summary>
		private object BaseTag
		{
			get { return base.Tag; }
			set { base.Tag = value; }
		}

		/// <summary>
		/// Used as grid.RowTags[3] = value; the accessor objects are created in the constructor and
		/// in Revive.
		/// </summary>
		public RowTag RowTags
		{
			get { return mRowTags; }
		}

		public ColumnTag ColumnTags
		{
			get { return mColumnTags; }
		}

		public CellTag CellTags
		{
			get { return mCellTags; }
		}

		RowTag mRowTags;
		ColumnTag mColumnTags;
		CellTag mCellTags;

		#region Constants
		/// <summary>
		/// Values after None follow on from 0, so CellArea is 5. The cast in DoCursorHitTest relies
		/// on the native codes matching this order.
		/// </summary>
		public enum CursorHitTestResult : uint
		{
			None = 0,
			GutterArea,
			RowHeadingArea,
			ColumnHeadingArea,
			HeadingSelectAllArea,
			CellArea
		}

		/// <summary>
		/// Event ids passed as uint to UIManager when handlers are registered or removed.
		/// </summary>
		public enum GridEvents : uint
		{
			kEventGridSelectionChanged = 0x9A1552D2,
			kEventGridSingleClick = 0x9A1552D3,
			kEventGridDoubleClick = 0x9A1552D4,
			kEventGridMouseOver = 0x9A1552D6
		}

		/// <summary>
		/// Members after the first take implicit values 2, 3 and so on. Inserting or reordering one
		/// shifts the id of every member after it, and also the values of Orientation. The trailing
		/// comments list what each command reads from or writes to the four GridGeneric slots.
		/// </summary>
		internal enum GridGenericID : int
		{
			kGridScrollCellH = 1,
			kGridScrollCellV,
			kGridScrollPageH,
			kGridScrollPageV,
			kGridScrollToCol,
			kGridScrollToRow,
			kGridScrollToCell,	// Column & Row
			kGridSetSelectionRule, // SelectionRule, _int max selection count
			kGridGetSelection,	// Column & Row
			kGridSetSelection,	// Column & Row
			kGridClearSelection,
			kGridClearCell, // Column & Row
			kGridClearAllCells,
			kGridGetCellWindow, // Column & Row, Returns window
			kGridSetCellWindow, // Column & Row, _WindowID, _float stretch flag (0.0 = do not stretch)
			kGridGetCellImage, // Column & Row, Returns image
			kGridSetCellImage, // Column & Row, _UIImage*
			kGridGetColumnWidth, // _int column, Returns width in _float
			kGridSetColumnWidth, // _int _int (start column, column count) _float width
			kGridGetRowHeight, // _int row, Returns height in _float
			kGridSetRowHeight, // _int _int (start row, row count) _float height
			kGridGetExtraData,		// _int column #, _int row #, _float target (column = 1, row = 2, grid = 0, cell = 3), Returns _uint
			kGridSetExtraData, // _int column #, _int row #, _uint data, _float target (column = 1, row = 2, grid = 0, cell = 3)
			kGridMakeCellVisible, // Column & Row
			kGridIsCellVisible, // Column & Row
			kGridDeleteColumns, // _int column #, _int column count
			kGridDeleteRows, // _int row #, _int row count
			kGridGetFirstVisibleCell,	// _int column #, _int row #
			kGridSetFirstVisibleCell, // _int column #, _int row #
			kGridDoCursorHitTest, // _int x, _int y, returns CursorHitTestResult in _uint, sets column and row
			kGridAddToSelection, // Column & Row (pass 1 in _uint to add, 0 to remove)
			kGridGetVisibleCount, // _int columns visible, _int rows visible
			kGridRefresh,
			kGridSetBackgroundColor, // pass color in _uint nColor
			kGridGetBackgroundColor, // returns color in _uint nColor
			kGridSetSelectedBackgroundColor, // pass color in _uint nColor
			kGridGetSelectedBackgroundColor, // returns color in _uint nColor
			kGridSetHighlightedBackgroundColor,  // pass color in _uint nColor
			kGridGetHighlightedBackgroundColor, // returns color in _uint nColor
			kGridSetDisabledBackgroundColor, // pass color in _uint nColor
			kGridGetDisabledBackgroundColor, // returns color in _uint nColor
			kIsCellSelected, // column and row, returns true or false
			kGridSetCellBackgroundColor, // _int column #, _int row #, _uint nColor
			kGridSetCellDisabledColor, // _int column #, _int row #, _uint nColor
			kGridSetCellHighlightedColor, // _int column #, _int row #, _uint nColor
			kGridSetCellSelectedColor, // _int column #, _int row #, _uint nColor
			kGridScrollUnitsH, // _int num units
			kGridScrollUnitsV, // _int num units
			kGridHorizontalScrollMetrics, // integer visibleRange, integer count, uint* unitIncrement
			kGridVerticalScrollMetrics, // integer visibleRange, integer count, uint* unitIncrement
		}

		/// <summary>
		/// Tied to the values of kGridScrollCellH and kGridScrollCellV (1 and 2); the scroll
		/// methods compare only against Horizontal.
		/// </summary>
		public enum Orientation : int
		{
			Horizontal = (int)Grid.GridGenericID.kGridScrollCellH,
			Vertical = (int)Grid.GridGenericID.kGridScrollCellV
		}

		/// <summary>
		/// Ids of native properties, each read and written with the type named in its trailing
		/// comment.
		/// </summary>
		protected enum PropertyID : uint
		{
			kPropGridStateFlags = 0xEEC2B000, // GridStateFlags
			kPropGridGutter = 0xEEC2B001, // Rect
			kPropGridCellGutter = 0xEEC2B005, // Rect
			kPropGridColumnGridColor = 0xEEC2B00A, // Color
			kPropGridRowGridColor = 0xEEC2B00B, // Color
			kPropGridDefaultColumnWidth = 0xEEC2B00C, // float
			kPropGridDefaultRowHeight = 0xEEC2B00D, // float
			kPropGridColumnCount = 0xEEC2B00E, // _uint
			kPropGridRowCount = 0xEEC2B00F, // _uint
			kPropGridClipGutter = 0xEEC2B011 // Rect
		}

		/// <summary>
		/// Bit masks within kPropGridStateFlags. Each mask is one distinct bit, so flags are tested
		/// and set independently.
		/// </summary>
		protected enum GridStateFlags : uint
		{
			kMaskGridStateFlagsEditable = 0x0001,
			kMaskGridStateFlagsHScrollbar = 0x0002,
			kMaskGridStateFlagsVScrollbar = 0x0004,
			kMaskGridStateFlagsColumnGrid = 0x0020,
			kMaskGridStateFlagsRowGrid = 0x0040,
			kMaskGridStateFlagsDrawOutline = 0x0200,
			kMaskGridStateFlagsDrawGridOutline = 0x0400,
			kMaskGridStateFlagsCellWrapping = 0x0800,
			kMaskGridStateFlagsFixedColumnCount = 0x2000,
			kMaskGridStateFlagsFixedRowCount = 0x4000,
			kMaskGridStateFlagsDrawPastLastColumn = 0x8000,
			kMaskGridStateFlagsDrawPastLastRow = 0x00010000,
			kMaskGridStateFlagsCellsOverlapped = 0x00020000,
			kMaskGridStateFlagsHighlightCellDataOnly = 0x00080000,
			kMaskGridStateFlagsScaleCellContents = 0x00200000,
			kMaskGridStateFlagsHighlightNonEmptyCellsOnly = 0x00400000,
			kMaskGridStateFlagsMultipleSelectionIsToggle = 0x00800000,
			kMaskGridStateFlagsForwardDrawStates = 0x01000000,
			kMaskGridStateFlagsSmoothScrolling = 0x02000000,
			kMaskGridStateFlagsAcceptKeyboardModifiers = 0x08000000,
		}

		/// <summary>
		/// Passed by SetSelectionRule as its int value 0, 1 or 2.
		/// </summary>
		public enum SelectionRule : int
		{
			SelectByColumns,
			SelectByRows,
			SelectByCells
		}

		internal const uint ClassId = 0x6F1F1AA6;
		#endregion // Constants
	}
}
