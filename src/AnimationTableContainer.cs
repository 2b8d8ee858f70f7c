/*
 * A table container that keeps its visible row count and middle column width in step with the size
 * of its parent window, and scrolls vertically in pixels rather than whole rows. Init turns on
 * smooth scrolling and finds the middle column. InitializeResizeVariables must run after that. It
 * records the parent's starting size, the column's starting width and the starting row count, and
 * OnAreaChange measures every later resize against these. RepopulateGrid measures the total height
 * of all rows, passes it to UpdateScrollbar, and leaves the view scrolled to the end.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class AnimationTableContainer : TableContainer
    {
        /// <summary>
        /// Row count when InitializeResizeVariables ran; resize deltas are added to this value,
        /// never to the current count.
        /// </summary>
        private uint mVisibleRowsInitial;
        /// <summary>
        /// -1 means no baseline has been taken, and OnAreaChange does nothing until this is
        /// positive.
        /// </summary>
        private float mParentWindowInitialHeight = -1;
        private float mParentWindowInitialWidth = -1;
        /// <summary>
        /// Width of the middle column at baseline; the column later grows or shrinks by exactly the
        /// parent's width change.
        /// </summary>
        private float mMiddleColumnInitialWidth = -1;

        private int mTotalRowHeightInPixels; //can be more than available screen space
        private ColumnControl mMiddleColumn;

        public AnimationTableContainer(uint winHandle)
            : base(winHandle)
        {
        }

        public override void Init()
        {
            base.Init();  
            mGrid.SmoothScrolling = true;
            mVScrollbar.SmoothScrolling = true;
            mVScrollbar.ScrollToIncrement = false;    // Set To false to allow for smoother line by line scrolling going forwards and backwards
            // The scrollbar's upper bound is the row height in pixels, so each arrow click moves
            // 40 pixels.
            mVScrollbar.ArrowDelta = 40;

            mMiddleColumn = GetChildByID(0xca55a2b, true) as ColumnControl;
        }

        public void InitializeResizeVariables()
        {
            // Each call adds another AreaChange subscription.
            AreaChange += new UIEventHandler<UIAreaChangeEventArgs>(OnAreaChange);
            Window parentWin = Parent as Window;
            if(parentWin != null)
            {
                mParentWindowInitialHeight = parentWin.PhysicalArea.Height;
                mParentWindowInitialWidth = parentWin.PhysicalArea.Width;
                if(mMiddleColumn != null)
                {
                    mMiddleColumnInitialWidth = mMiddleColumn.Area.Width;
                }
            }
            mVisibleRowsInitial = VisibleRows;
        }

        /// <summary>
        /// Example: baseline height 400, RowHeight 40 and 5 initial rows; the parent grows to 520,
        /// so the change of 120 gives 3 extra rows, 8 visible rows, and the grid is scrolled 3
        /// cells.
        /// </summary>
        private void OnAreaChange(WindowBase sender, UIAreaChangeEventArgs eventArgs)
        {
            if(mParentWindowInitialHeight > 0)
            {
                Window parentWin = Parent as Window;
                if(parentWin != null)
                {
                    float parentNewHeight = parentWin.PhysicalArea.Height;
                    float totalHeightChange = parentNewHeight - mParentWindowInitialHeight;
                    // Not rounded here; the fraction is dropped by the uint and int casts below,
                    // so 5 + 2.7 rows becomes 7.
                    float roundedAdditionalRows = (float)(totalHeightChange / RowHeight);

                    uint newVisibleRows = (uint)(mVisibleRowsInitial + roundedAdditionalRows);
                    // A result of zero is raised to one, so the table keeps at least one visible
                    // row.
                    if (newVisibleRows <= 0)
                    {
                        newVisibleRows = 1;
                    }
                    // Scrolls by the same whole number of rows that were added or removed, before
                    // the new row count is applied.
                    mGrid.ScrollCells(Grid.Orientation.Vertical, (int)roundedAdditionalRows);
                    VisibleRows = newVisibleRows;

                    // Width only follows when a width baseline and a middle column were both found
                    // in InitializeResizeVariables.
                    if(mParentWindowInitialWidth > 0 && mMiddleColumn != null)
                    {
                        float parentNewWidth = parentWin.PhysicalArea.Width;
                        float totalWidthChange = parentNewWidth - mParentWindowInitialWidth;
                        float newColumnWidth = mMiddleColumnInitialWidth + totalWidthChange;
                        // A width of zero or less is skipped, leaving the column at its last
                        // width.
                        if(newColumnWidth > 0)
                        {
                            Rect newColumnArea = mMiddleColumn.Area;
                            newColumnArea.Width = newColumnWidth;
                            // Column index 1 is the middle column; the grid's column width and the
                            // control's own area are both set so they stay matched.
                            mGrid.SetColumnWidth(1, newColumnWidth);
                            mMiddleColumn.Area = newColumnArea;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pixel height of the visible rows, e.g. 40-pixel rows with 8 visible give 320;
        /// UpdateScrollbar uses this as the visible range.
        /// </summary>
        protected override float GetRowHeightTotal()
        {
            return RowHeight * VisibleRows;
        }

        /// <summary>
        /// Does nothing before Init has run; otherwise it clears the grid, returns to the top,
        /// measures all rows and then scrolls to the end.
        /// </summary>
        protected override void RepopulateGrid(uint newNumVisI)
        {
            if (!InitCalled)
                return;

            ClearGrid();
            mGrid.ScrollToRow(0);          // Go back to the top.

            // When items can't be placed, mTotalRowHeightInPixels keeps its previous value.
            if (LegalToPlaceItem())
            {
                // Always populate all of the sprites
                mTotalRowHeightInPixels = (int)Math.Ceiling(UpdateRowColorsAndHeights(false));
            }

            // Must follow the height measurement so the scrollbar bounds use the new total.
            UpdateScrollbar();

                // Total minus visible range puts the thumb at the end, e.g. 1000 pixels of rows
                // with 320 visible gives 680.
                mVScrollbar.Value = mTotalRowHeightInPixels - mVScrollbar.VisibleRange;
                mVScrollbar.TargetValue = mTotalRowHeightInPixels - mVScrollbar.VisibleRange;

                // Scroll to the vertical position
                mGrid.ScrollUnits(Grid.Orientation.Vertical, mVScrollbar.TargetValue);   // TargetValue exists to support enhanced smoothscrolling
        }

        #region Scrollbar
        /// <summary>
        /// Scrolls by the difference between the new and old values, so the grid moves relative to
        /// where it is rather than to an absolute position.
        /// </summary>
        protected override void OnScrollbarValueChange(WindowBase sender, UIValueChangedEventArgs eventArgs)
        {
            mGrid.ScrollUnits(Grid.Orientation.Vertical, eventArgs.NewValue - eventArgs.OldValue);   // OldValue exists to support NoSmoothScrolling
        }

        protected override void UpdateScrollbar()
        {
            // Configure the scrollbar.
            mVScrollbar.UpperBoundValue = mTotalRowHeightInPixels;
            // With the upper bound also in pixels, the scrollbar range and thumb size both measure
            // pixels.
            mVScrollbar.VisibleRange = (int)GetRowHeightTotal();

            SetScrollBarSize(mTotalRowHeightInPixels);
        }
        #endregion
    }
}
