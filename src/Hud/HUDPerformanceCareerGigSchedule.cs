/*
 * Shows the active Sim's scheduled performance gigs in a modal, simulator-pausing table, one
 * unsortable row per UiGigInfo from the HUD model. The dialog constructor finds the table and
 * close button, fills the grid, places the window 50 px above centre and makes it visible. The
 * table's selection, change and double-click handlers are empty, so the table only displays rows.
 * Each PerformanceCareerGigScheduleRowController writes one gig's venue, day, start and end times
 * and steady marker into five cells. Show builds the dialog in a using block, so it is disposed
 * after StartModal returns.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;

namespace Sims3.UI.HUD
{
    public class HUDPerformanceCareerGigSchedule : ModalDialog
    {
        private enum ControlIds : uint
        {
            CloseButton = 0x03E4E800,
            GigScheduleTable = 0x03E4E810
        }
        private const string kLayoutName = "GigSchedule";
        private const int kWinExportID = 1;

        /// <summary>
        /// Non-null only while Show's modal loop runs, which blocks a second Show from opening
        /// another schedule.
        /// </summary>
        private static HUDPerformanceCareerGigSchedule sSingletonDialog;

        private IHudModel mHudModel;

        // Control members
        private Button mCloseButton = null;
        private TableContainer mGigScheduleTable = null;

        public HUDPerformanceCareerGigSchedule()
            : base(kLayoutName, kWinExportID, true, ModalDialog.PauseMode.PauseSimulator, null)
        {

            // If the layout window was not created, no controls are wired and the dialog stays
            // hidden.
            if (mModalDialogWindow != null)
            {
                // Get the data model.
                mHudModel = HudController.Instance.Model;

                // Register Event Handlers for controls.  
                mGigScheduleTable = mModalDialogWindow.GetChildByID((uint)ControlIds.GigScheduleTable, true) as TableContainer;
                mGigScheduleTable.SelectedItem = -1;

                mGigScheduleTable.TableChanged += OnTableChanged;
                mGigScheduleTable.SelectionChanged += OnSelectionChanged;
                mGigScheduleTable.ItemDoubleClicked += OnItemDoubleClicked;

                mGigScheduleTable.ToolTipUseDefault = false;
                mGigScheduleTable.ToolTipStartTime = 0.1f;

                mCloseButton = mModalDialogWindow.GetChildByID((uint)ControlIds.CloseButton, true) as Button;

                // Register Click handlers for the buttons.
                mCloseButton.Click += OnClose;

                // Populate the gig list.
                RepopulateGrid();

                // Center the dialog
                Rect parentRect = mModalDialogWindow.Area;               
                // Same centering as the festival ticket dialog: e.g. a 1024x768 parent and a
                // 500x400 dialog give left = 262 and top = round(184) - 50 = 134.
                float dialogWidth = (parentRect.BottomRight.x - parentRect.TopLeft.x);
                float dialogHeight = (parentRect.BottomRight.y - parentRect.TopLeft.y);

                Rect parentRect2 = mModalDialogWindow.Parent.Area;              
                float mainWindowWidth = (parentRect2.BottomRight.x - parentRect2.TopLeft.x);
                float mainWindowHeight = (parentRect2.BottomRight.y - parentRect2.TopLeft.y);
                               
                float left = (float)Math.Round((mainWindowWidth - dialogWidth) / 2f);
                float top = (float)Math.Round((mainWindowHeight - dialogHeight) / 2f)
                    - 50f;
                parentRect.Set(left, top, left + dialogWidth, top + dialogHeight);

                mModalDialogWindow.Area = parentRect;

                // Make visible.
                mModalDialogWindow.Visible = true;
            }
        }

        /// <summary>
        /// Only defers to the base; no handlers are detached on close.
        /// </summary>
        protected override bool OnEnd(uint endID)
        {
            return base.OnEnd(endID);
        }

        /// <summary>
        /// The using block disposes the dialog after StartModal returns, and the static reference
        /// is cleared afterwards so Show can open it again.
        /// </summary>
        public static void Show()
        {
            if (sSingletonDialog == null)
            {
                using (sSingletonDialog = new HUDPerformanceCareerGigSchedule())
                {
                    sSingletonDialog.StartModal();
                }
                sSingletonDialog = null;
            }
        }
        
        private void RepopulateGrid()
        {
            mGigScheduleTable.Clear();
            mGigScheduleTable.Flush();

            // Rows keep the order in which the model returns the gigs.
            mGigScheduleTable.Sortable = false;

            List<UiGigInfo> gigs = mHudModel.GetScheduledGigsForActiveSim();
            // A null list from the model leaves the table empty instead of failing.
            if (gigs != null)
            {
                foreach (UiGigInfo gigInfo in gigs)
                {
                    TableRow row = mGigScheduleTable.CreateRow();
                    PerformanceCareerGigScheduleRowController r = new PerformanceCareerGigScheduleRowController(row, mGigScheduleTable, gigInfo);
                    row.RowController = r;
                    mGigScheduleTable.AddRow(row);
                }
            }
        }
        
        /// <summary>
        /// Empty handlers: the table is display-only, so changes, selections and double-clicks do
        /// nothing.
        /// </summary>
        private void OnTableChanged()
        {
        }

        private void OnSelectionChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
        }

        private void OnItemDoubleClicked(TableContainer sender, TableRow row)
        {
        }

        private void OnClose(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            EndDialog((uint)IGZWin.DialogResult.kDialogResultCancel);
            eventArgs.Handled = true;
        }
    }
   
    public class PerformanceCareerGigScheduleRowController
    {
        private TableRow mRow;
        private TableContainer mTable;
        private UiGigInfo mGigInfo;
        /// <summary>
        /// Cell window positions in each row; cells are added to CellControllers in this same
        /// order.
        /// </summary>
        private enum ColumnIds : int
        {
            kGigLocation = 0,
            kGigDayOfWeek = 1,
            kGigStartTime = 2,
            kGigEndTime = 3, 
            kGigIsSteady = 4
        }

        public PerformanceCareerGigScheduleRowController(TableRow row, TableContainer table, UiGigInfo gigInfo)
        {
            // Store off the params.
            mRow = row;
            mTable = table;
            mGigInfo = gigInfo;

            // Fill out the data.
            List<CellController> rowItems = mRow.CellControllers;
            List<WindowBase> rowCells = mRow.CellWindows;

            // The venue name and icon share one thumbnail-and-text cell.
            TableThumbAndTextController gigLocationCell = new TableThumbAndTextController(rowCells[(int)ColumnIds.kGigLocation]);
            gigLocationCell.Entry = gigInfo.VenueName;
            gigLocationCell.Thumbnail = gigInfo.VenueIcon;            
            rowItems.Add(gigLocationCell);

            // This one variable is reused for the day, start-time and end-time cells, each a fresh
            // TableTextController.
            TableTextController gigDayOfWeekCell = null;
            gigDayOfWeekCell = new TableTextController(rowCells[(int)ColumnIds.kGigDayOfWeek]);
            gigDayOfWeekCell.Entry = gigInfo.GigDayOfWeekString;
            rowItems.Add(gigDayOfWeekCell);

            gigDayOfWeekCell = new TableTextController(rowCells[(int)ColumnIds.kGigStartTime]);
            gigDayOfWeekCell.Entry = gigInfo.GigStartTime;
            rowItems.Add(gigDayOfWeekCell);

            gigDayOfWeekCell = new TableTextController(rowCells[(int)ColumnIds.kGigEndTime]);
            gigDayOfWeekCell.Entry = gigInfo.GigEndTime;
            rowItems.Add(gigDayOfWeekCell);

            TableThumbAndTextController gigIsSteadyCell = new TableThumbAndTextController(rowCells[(int)ColumnIds.kGigIsSteady]);
            gigIsSteadyCell.Entry = String.Empty;            
            // Steady gigs show an icon from the base-game PNG resource with one text colour; other
            // gigs get an empty thumbnail key and a different colour, and the cell text is empty
            // either way.
            if (gigInfo.IsSteady)
            {
                gigIsSteadyCell.Thumbnail = new ThumbnailKey(ResourceKey.CreatePNGKey("glb_i_ok_r2", ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame)), ThumbnailSize.Large);
                gigIsSteadyCell.Color = new Color(0xFF002D74);
            }
            else
            {
                gigIsSteadyCell.Thumbnail = default(ThumbnailKey);
                gigIsSteadyCell.Color = new Color(0xFFFF0000);                
            }
            rowItems.Add(gigIsSteadyCell);

            // Every cell's tooltip is cleared, since the table turns off its default tooltips.
            foreach (WindowBase cellWindow in rowCells)
            {
                cellWindow.TooltipText = String.Empty;
            }
        }
    }
}
