/*
 * Wraps an ItemGrid in a window that can grow upward to show more rows. PreInit optionally loads a
 * sub-layout by name, looks up the grid, the sub-layout window and the toggle button by ID, and
 * sorts the sub-layout window's direct children into show-when-expanded and show-when-contracted
 * lists by ID range. Init subscribes to the button click and to the grid's row and size events,
 * which decide whether the button is enabled. SetExpanded makes every state change: it resizes the
 * grid, offsets the sub-layout window, updates widgets, tooltip and tab containers, then raises
 * ExpandChanged. PreInit must run before Init and before any expansion.
 */
using Sims3;
using Sims3.SimIFace;
using Sims3.UI;
using System.Collections.Generic; // for List

namespace Sims3.UI
{
    public class ExpandableCatalogGrid : Window
    {
        public delegate void ExpandChangedCallback();
        /// <summary>
        /// ExpandChanged is raised at the end of SetExpanded, after the flag, ExtraHeight and
        /// visibility are all updated, so handlers can read the new state.
        /// </summary>
        public event ExpandChangedCallback ExpandChanged;

        private Window mSubLayoutWin;       // window containing the catalog grid and expand/contract button
        private Window mCatalogGridWin;     // window containing just the catalog grid
        private ItemGrid mItemGrid;
        private Button mExpandToggleButton;
        /// <summary>
        /// Used both as the row count shown when contracted and as the threshold in MayExpand: the
        /// grid must have more item rows than this to expand.
        /// </summary>
        private uint mClosedNumRows = 2;
        /// <summary>
        /// Upper limit on rows shown when expanded; it has no setter, so it is always 6.
        /// </summary>
        private uint mMaxRowsExpanded = 6;
        /// <summary>
        /// Defaults to 0, which lets any column count pass the check in MayExpand.
        /// </summary>
        private uint mMinColumnsToExpand;   // number of columns needed to enable the expand/contract button
        private bool mbIsExpanded;
        /// <summary>
        /// The height added by expanding; it is 0 while contracted and is exposed through
        /// ExtraHeight.
        /// </summary>
        private float mExtraHeight;
        /// <summary>
        /// These values are remembered so the VisibleColumns and VisibleRows setters work before
        /// the grid is found, and so PreInit can apply them again to a newly found grid.
        /// </summary>
        private uint mInitVisibleColumns = 2;
        private uint mInitVisibleRows = 2;
        private List<WindowBase> mWidgetsShownOnOpen;
        private List<WindowBase> mWidgetsShownOnClose;
        private string mLayoutName;
        /// <summary>
        /// When set, expanding disables the tabs of TabContainers that are direct children of the
        /// parent or grandparent window, and contracting enables them again.
        /// </summary>
        private bool mAutoDisableTabsInParent;
        private bool mAutoDisableTabsInGrandparent;
        /// <summary>
        /// The sub-layout loaded from mLayoutName. Outside the designer it is shut down before a
        /// reload in PreInit, and Dispose shuts it down and disposes it.
        /// </summary>
        private Sims3.UI.Layout mSubLayout;

        // Control IDs that must match the values in ExpandableCatalogGrid.layout/bld
        private enum ControlIDs : int
        {
            MainWindowBG                = 0x05820670,
            InternalItemGrid            = 0x0A5FE43C,
            SubLayoutWin                = 0x0A5FE3B0,
            ExpandToggleButton          = 0x0A6520DD,
            /// <summary>
            /// The ranges are inclusive. A sub-layout child with ID 0x250 is shown when expanded,
            /// one with 0x300 is shown when contracted, and one with 0x400 belongs to neither list
            /// and is left alone.
            /// </summary>
            ShowOnOpenWidgetRangeStart  = 0x200,
            ShowOnOpenWidgetRangeEnd    = 0x2ff,
            ShowOnCloseWidgetRangeStart = 0x300,
            ShowOnCloseWidgetRangeEnd   = 0x3ff,
        }

        public ExpandableCatalogGrid(uint winHandle)
            : base(winHandle)
        {
        }

        public override void PreInit()
        {
            // Outside the designer, a previous sub-layout is shut down before a new one is loaded,
            // so a LayoutName change, which calls PreInit again, does not leave the old layout
            // running.
            if (!UIManager.IsRunningDesigner)
            {
                if (mSubLayout != null)
                {
                    mSubLayout.Shutdown();
                }
            }

            // we could load the layout at this point rather than keep it in the grids' layouts as sub-layouts 
            // but that makes it harder to use them in the editor since the elements aren't shown in the editor window tree view
            if (mLayoutName != null)
            {
                ResourceKey resKey = ResourceKey.CreateUILayoutKey(mLayoutName, 0);
                mSubLayout = UIManager.LoadLayoutAndAddToWindow(resKey, this);
            }
            // Each as cast leaves its field null if the control is missing or has another type.
            // Most later code checks for null, but SetExpanded needs both mItemGrid and
            // mSubLayoutWin to be found.
            mCatalogGridWin = GetChildByID((uint)ControlIDs.MainWindowBG, true) as Window;
            mItemGrid = GetChildByID((uint)ControlIDs.InternalItemGrid, true) as ItemGrid;
            mSubLayoutWin = GetChildByID((uint)ControlIDs.SubLayoutWin, true) as Window;
            mExpandToggleButton = GetChildByID((uint)ControlIDs.ExpandToggleButton, true) as Button;

            if (mSubLayoutWin != null)
            {
                // A zero area is the contracted position. SetExpanded(true) later replaces it with
                // an offset area.
                mSubLayoutWin.Area = new Rect(0f, 0f, 0f, 0f);
            }

            if (mItemGrid != null)
            {
                // Reapplies the stored sizes to the grid found by this PreInit call.
                mItemGrid.VisibleColumns = mInitVisibleColumns;
                mItemGrid.VisibleRows = mInitVisibleRows;
            }

            // create lists for the show/hide widgets with ID ranges
            mWidgetsShownOnOpen = new List<WindowBase>();
            mWidgetsShownOnClose = new List<WindowBase>();
            if (mSubLayoutWin != null)
            {
                // Children are read by index from 0 until GetChildByIndex returns null; the
                // post-increment in each call advances i after the lookup. Only direct children of
                // the sub-layout window are sorted into the lists.
                uint i = 0;
                WindowBase child = mSubLayoutWin.GetChildByIndex(i++);
                while (child != null)
                {
                    uint childID = child.ID;
                    if (childID >= (uint)ControlIDs.ShowOnOpenWidgetRangeStart && childID <= (uint)ControlIDs.ShowOnOpenWidgetRangeEnd)
                    {
                        mWidgetsShownOnOpen.Add(child);
                    }
                    else if (childID >= (uint)ControlIDs.ShowOnCloseWidgetRangeStart && childID <= (uint)ControlIDs.ShowOnCloseWidgetRangeEnd)
                    {
                        mWidgetsShownOnClose.Add(child);
                    }
                    child = mSubLayoutWin.GetChildByIndex(i++);
                }
            }
            Clip = false;   // not clipped so the rows inside the item grid can expand outside of it
        }

        public override void Init()
        {
            // this is in Init and not PreInit so the other windows in the UI have been created when mMinColumnsToExpand is checked against
            if (UIManager.IsRunningDesigner)
            {
                // In the designer, handlers are removed before they are added again, so a repeated
                // Init does not attach each handler twice. Removing a delegate that was never
                // attached does nothing in C#.
                if (mExpandToggleButton != null)
                {
                    mExpandToggleButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnExpandClick);
                }
                if (mItemGrid != null)
                {
                    mItemGrid.ItemRowsChanged -= new ItemGrid.ItemGridItemRowsChangedCallback(OnItemRowsChanged);
                    mItemGrid.VisibleSizeChanged -= new ItemGrid.ItemGridVisibleSizeChangedCallback(OnVisibleSizeChanged);
                }
            }
            if (mExpandToggleButton != null)
            {
                mExpandToggleButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnExpandClick);
            }
            if (mItemGrid != null)
            {
                mItemGrid.ItemRowsChanged += new ItemGrid.ItemGridItemRowsChangedCallback(OnItemRowsChanged);
                mItemGrid.VisibleSizeChanged += new ItemGrid.ItemGridVisibleSizeChangedCallback(OnVisibleSizeChanged);
            }

            // Brings the widgets and tooltip in line with mbIsExpanded before any toggle, so the
            // show-on-close widgets start visible.
            UpdateWidgetVisibility();
            UpdateButtonTooltip();
        }


        // handlers for callbacks from the catalog grid - this controls when the expand/contract button gets enabled/disabled
        private void OnItemRowsChanged()
        {
            // A change in row count or visible size can change whether MayExpand passes, so both
            // grid events re-evaluate the button's enabled state.
            UpdateExpandButton();
        }

        private void OnVisibleSizeChanged()
        {
            UpdateExpandButton();
        }


        // properties for the ItemGrid

        [DesignerEditable(0x0A5FE62C)]
        public uint VisibleColumns
        {
            // The getter returns the live grid's value, or 0 when there is no grid. The setter
            // also stores the value, so the next PreInit reapplies it.
            get { return (mItemGrid != null) ? mItemGrid.VisibleColumns : 0; }
            set
            {
                mInitVisibleColumns = value;
                if (mItemGrid != null)
                {
                    mItemGrid.VisibleColumns = value;
                }
            }
        }

        [DesignerEditable(0x0A5FE678)]
        public uint VisibleRows
        {
            get { return (mItemGrid != null) ? mItemGrid.VisibleRows : 0; }
            set
            {
                mInitVisibleRows = value;
                if (mItemGrid != null)
                {
                    mItemGrid.VisibleRows = value;
                }
            }
        }

        // properties for the ExpandableGrid

        [DesignerEditable(0x0A6549BD)]
        public uint ClosedNumRows
        {
            // A new value takes effect only at the next SetExpanded or button re-evaluation; the
            // current grid is not resized here.
            get { return mClosedNumRows; }
            set { mClosedNumRows = value; }
        }

        [DesignerEditable(0x0A65409E)]
        public uint MinColumnsToExpand
        {
            get { return mMinColumnsToExpand; }
            set { mMinColumnsToExpand = value; }
        }

        [DesignerEditable(0x0A67984D)]
        public string LayoutName
        {
            get { return mLayoutName; }
            set
            {
                // Assigning the same name does nothing. A new name reruns PreInit, which loads the
                // new sub-layout and looks up controls again, and then Init.
                if (mLayoutName != value)
                {
                    mLayoutName = value;
                    PreInit();
                    Init();
                }
            }
        }

        [DesignerEditable(0x0A9E1381)]
        public bool AutoDisableTabsInParent
        {
            get { return mAutoDisableTabsInParent; }
            set { mAutoDisableTabsInParent = value; }
        }

        [DesignerEditable(0x0A9E1424)]
        public bool AutoDisableTabsInGrandparent
        {
            get { return mAutoDisableTabsInGrandparent; }
            set { mAutoDisableTabsInGrandparent = value; }
        }

        // properties for the ExpandableGrid - these are properties of the ItemGrid which we may wish to expose in t he ExpandableGrid
        public Vector2 CellArea
        {
            // Each of these getters returns zero values when no grid was found, instead of
            // throwing.
            get { return (mItemGrid != null) ? mItemGrid.CellArea : new Vector2(0, 0); }
        }

        public Rect CellPadding
        {
            get { return (mItemGrid != null) ? mItemGrid.CellPadding : new Rect(0, 0, 0, 0); }
        }

        public Rect GridPadding
        {
            get { return (mItemGrid != null) ? mItemGrid.GridPadding : new Rect(0, 0, 0, 0); }
        }

        public ItemGrid Grid
        {
            get { return mItemGrid; }
        }

        public float ExtraHeight
        {
            get { return mExtraHeight; }
        }

        public bool Expanded
        {
            get { return mbIsExpanded; }
            set
            {
                // Assigning the current value does nothing. Unlike a button click, this setter
                // does not check MayExpand before expanding.
                if (value != mbIsExpanded)
                {
                    SetExpanded(value);
                }
            }
        }

        // implementation

        private bool MayExpand()
        {
            // For example, with 4 visible columns, a minimum of 3 and 5 item rows against 2 closed
            // rows, the result is true. With exactly 2 item rows it is false, because 2 > 2 fails.
            return (mItemGrid != null) && (mItemGrid.VisibleColumns >= mMinColumnsToExpand) && (mItemGrid.ItemRows > mClosedNumRows);
        }

        private void UpdateExpandButton()
        {
            if (mExpandToggleButton != null)
            {
                // A selected button stays enabled even when MayExpand fails, so an expanded grid
                // can always be contracted.
                mExpandToggleButton.Enabled = mExpandToggleButton.Selected || MayExpand();
            }
        }

        /// <summary>
        /// Applies b whether or not it matches the current state. The flag is updated only after
        /// the grid and sub-window changes and before the widget, tooltip and tab updates, all of
        /// which read mbIsExpanded.
        /// </summary>
        private void SetExpanded(bool b)
        {
            if (b)
            {
                // expand window - calulate extra height needed and set sub-window to the correct position
                uint numRowsToShow = mItemGrid.ItemRows;
                // The shown rows are capped at mMaxRowsExpanded: 10 item rows become 6.
                if (numRowsToShow > mMaxRowsExpanded)
                {
                    numRowsToShow = mMaxRowsExpanded;
                }
                // One row is the cell height plus its padding height. With 6 rows, 2 closed rows,
                // CellArea.y 60 and padding height 4, the extra height is (6 - 2) * 64 = 256, and
                // the sub-layout window's area gets a top of -256.
                mExtraHeight = (((float)numRowsToShow) - ((float)mClosedNumRows)) * (mItemGrid.CellArea.y + mItemGrid.CellPadding.Height);
                mSubLayoutWin.Area = new Rect(0, -mExtraHeight, 0, 0);

                if (mItemGrid != null)
                {
                    // call ItemGrid function to make it show extra rows
                    mItemGrid.VisibleRows = numRowsToShow;
                }
                if (mExpandToggleButton != null)
                {
                    // update state of toggle button
                    mExpandToggleButton.Selected = true;
                }
            }
            else
            {
                // contract window
                mExtraHeight = 0;
                mSubLayoutWin.Area = new Rect(0, 0, 0, 0);

                if (mItemGrid != null)
                {
                    // call ItemGrid function to make it show normal number of rows
                    mItemGrid.VisibleRows = mClosedNumRows;
                }
                if (mExpandToggleButton != null)
                {
                    // update state of toggle button
                    mExpandToggleButton.Selected = false;
                }
            }
            // update flag
            mbIsExpanded = b;

            // update other UI parts
            UpdateWidgetVisibility();
            UpdateButtonTooltip();
            // Tab containers are disabled while expanded and enabled again when contracted.
            EnableDisableTabContainers(!mbIsExpanded);

            // ExpandChanged is null when no handler is subscribed, so it is raised only when at
            // least one handler exists.
            if (ExpandChanged != null)
            {
                ExpandChanged();
            }
        }

        private void UpdateWidgetVisibility()
        {
            // make sure the correct widgets are visible

            if (mWidgetsShownOnOpen != null)
            {
                foreach (WindowBase widget in mWidgetsShownOnOpen)
                {
                    if (widget != null)
                    {
                        // Each open-list widget is visible exactly when expanded, and each
                        // close-list widget exactly when contracted; null entries are skipped.
                        widget.Visible = mbIsExpanded;
                    }
                }
            }
            if (mWidgetsShownOnClose != null)
            {
                foreach (WindowBase widget in mWidgetsShownOnClose)
                {
                    if (widget != null)
                    {
                        widget.Visible = !mbIsExpanded;
                    }
                }
            }
        }

        private void UpdateButtonTooltip()
        {
            if (mExpandToggleButton != null)
            {
                // update tooltip
                if (mbIsExpanded)
                {
                    // The tooltip always describes the action the next click performs: contract
                    // while expanded, expand while contracted.
                    mExpandToggleButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Global:ContractCatalog");
                }
                else
                {
                    mExpandToggleButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Global:ExpandCatalog");
                }
            }
        }

        private void EnableDisableTabContainers(bool bEnable)
        {
            if (mAutoDisableTabsInParent)
            {
                // A null Parent is allowed; EnableDisableChildTabContainers does nothing for a
                // null window.
                EnableDisableChildTabContainers(Parent, bEnable);
            }
            if (mAutoDisableTabsInGrandparent)
            {
                WindowBase parent = Parent;
                if (parent != null)
                {
                    EnableDisableChildTabContainers(parent.Parent, bEnable);
                }
            }
        }

        /// <summary>
        /// Scans only the direct children of window, not deeper descendants, and switches the tabs
        /// of every TabContainer found there.
        /// </summary>
        public void EnableDisableChildTabContainers(WindowBase window, bool bEnable)
        {
            if (window != null)
            {
                uint i = 0;
                WindowBase child = window.GetChildByIndex(i++);
                while (child != null)
                {
                    TabContainer childTC = child as TabContainer;
                    if (childTC != null)
                    {
                        if (bEnable)
                        {
                            childTC.EnableTabs();
                        }
                        else
                        {
                            childTC.DisableTabs();
                        }
                    }
                    child = window.GetChildByIndex(i++);
                }
            }
        }

        private void OnExpandClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The requested state is ANDed with MayExpand. If the button becomes selected but the
            // grid cannot expand, the grid stays contracted, and SetExpanded(false) clears the
            // button's selection.
            bool bNewExpandedState = eventArgs.ButtonSelected && MayExpand();
            SetExpanded(bNewExpandedState);
            eventArgs.Handled = true;
        }

        public override void Dispose()
        {
            // Shutdown runs before Dispose, and the field is then cleared so a second Dispose call
            // skips this block. base.Dispose runs last.
            if (mSubLayout != null)
            {
                mSubLayout.Shutdown();
                mSubLayout.Dispose();
                mSubLayout = null;
            }
            base.Dispose();
        }
    }
}
