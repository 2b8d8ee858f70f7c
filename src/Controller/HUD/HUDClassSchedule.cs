/*
 * Shows a modal dialog that pauses the simulator and lists the active Sim's class schedule, one
 * table row per course. Show keeps at most one dialog alive through a static reference, runs it
 * modally, and clears the reference when the modal loop returns. The constructor wires up the
 * table and the close button, then fills the rows through RepopulateGrid. RepopulateGrid asks the
 * HUD model for the schedule and gives each course to a ClassScheduleRowController. The
 * constructor then centres the window on its parent. Each row controller fills five cells by
 * column position: name, location with a thumbnail, days, start time and end time.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI.Hud;

namespace Sims3.UI.Controller.HUD
{
    public class HUDClassSchedule : ModalDialog
    {
        const string kLayoutName = "ClassSchedule";
        const int kWinExportID = 1;
        static HUDClassSchedule sSingletonDialog;
        enum ControlIds : uint
        {
            CloseButton = 0x3E4E800,
            ClassScheduleButton = 0x3E4E810
        }

        IHudModel mHudModel;

        Button mCloseButton;
        TableContainer mClassScheduleTable;

        public HUDClassSchedule()
            : base(kLayoutName, kWinExportID, true, ModalDialog.PauseMode.PauseSimulator, null)
        {
            // All setup below depends on the layout having produced a window; if it is null, the
            // dialog is never filled or made visible.
            if (mModalDialogWindow != null)
            {
                mHudModel = HudController.Instance.Model;

                mClassScheduleTable = mModalDialogWindow.GetChildByID((uint)ControlIds.ClassScheduleButton, true) as TableContainer;
                // -1 leaves every row unselected when the dialog opens.
                mClassScheduleTable.SelectedItem = -1;
                mClassScheduleTable.TableChanged += new TableContainer.TableChangedEventHandler(OnTableChanged);
                mClassScheduleTable.SelectionChanged += OnSelectionChanged;
                mClassScheduleTable.ItemDoubleClicked += OnItemDoubleClicked;
                // These tooltip settings apply to the whole table; each row controller also blanks
                // the tooltip text of its own cell windows.
                mClassScheduleTable.ToolTipUseDefault = false;
                mClassScheduleTable.ToolTipStartTime = 0.1f;

                mCloseButton = mModalDialogWindow.GetChildByID((uint)ControlIds.CloseButton, true) as Button;
                mCloseButton.Click += OnClose;

                // RepopulateGrid reads mHudModel and mClassScheduleTable, so it must run after
                // both are assigned above.
                RepopulateGrid();

                // Center window on screen
                Rect area = mModalDialogWindow.Area;
                float winDx = area.BottomRight.x - area.TopLeft.x;
                float winDy = area.BottomRight.y - area.TopLeft.y;

                Rect screenArea = mModalDialogWindow.Parent.Area;
                float screenDx = screenArea.BottomRight.x - screenArea.TopLeft.x;
                float screenDy = screenArea.BottomRight.y - screenArea.TopLeft.y;

                float x, y;
                // Example: on a 1024x768 parent with a 400x300 window, x = round(312) = 312 and y
                // = round(234) - 50 = 184, so the window sits centred horizontally and 50 pixels
                // above vertical centre.
                x = (float)Math.Round((screenDx - winDx) / 2);
                y = (float)Math.Round((screenDy - winDy) / 2) - 50; // back up by 50 pixels
                // The window keeps its own width and height; only its top-left corner moves to (x,
                // y).
                area.Set(x, y, x + winDx, y + winDy);
                mModalDialogWindow.Area = area;

                // The window is shown only after it has been filled and positioned, so it never
                // appears half-built or off-centre.
                mModalDialogWindow.Visible = true;
            }
        }

        protected override bool OnEnd(uint endID)
        {
            return base.OnEnd(endID);
        }

        public static void Show()
        {
            if (sSingletonDialog == null)
            {
                // While this call is open, a second call to Show sees a non-null sSingletonDialog
                // and does nothing. StartModal blocks until EndDialog runs, and the using block
                // then disposes the dialog.
                using (sSingletonDialog = new HUDClassSchedule())
                {
                    sSingletonDialog.StartModal();
                }

                // Clearing the reference lets the next Show build a fresh dialog with up-to-date
                // schedule data.
                sSingletonDialog = null;
            }
        }

        void RepopulateGrid()
        {
            // The table is cleared and flushed first, so calling this again does not duplicate
            // rows. Turning sorting off keeps the rows in the order the model returns them.
            mClassScheduleTable.Clear();
            mClassScheduleTable.Flush();
            mClassScheduleTable.Sortable = false;

            List<UIAcademicCourseInfo> classInfo_list = mHudModel.GetClassScheduleForActiveSim();
            // A null schedule leaves the table empty and raises no error.
            if (classInfo_list != null)
            {
                foreach (UIAcademicCourseInfo classInfo in classInfo_list)
                {
                    TableRow row = mClassScheduleTable.CreateRow();
                    // The row controller fills the row's cells during construction, so the row is
                    // complete before AddRow.
                    ClassScheduleRowController rowController = new ClassScheduleRowController(row, mClassScheduleTable, classInfo);

                    row.RowController = rowController;
                    mClassScheduleTable.AddRow(row);
                }
            }
        }

        void OnTableChanged()
        {
        }

        void OnSelectionChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
        }

        void OnItemDoubleClicked(TableContainer sender, TableRow row)
        {
        }

        void OnClose(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // EndDialog ends the modal loop started in Show, which lets Show dispose the dialog.
            // The click is then marked as handled.
            EndDialog(0);
            eventArgs.Handled = true;
        }
    }

    /// <summary>
    /// Fills the cells of one schedule row from a single course record. It keeps the row, the table
    /// and the course, but does no work after its constructor.
    /// </summary>
    public class ClassScheduleRowController
    {
        /// <summary>
        /// These values are used as indexes into the row's CellWindows, so their order must match
        /// the column order of the table layout.
        /// </summary>
        enum ColumnIds : int
        {
            kClassName,        // String name of class
            kClassLocation,    // String name of location
            kClassDays,        // Days class is in session
            kClassStartTime,   // Class start time
            kClassEndTime      // Class end time
        }

        private TableRow mRow;
        private TableContainer mTable;
        private UIAcademicCourseInfo mClassInfo;

        public ClassScheduleRowController(TableRow row, TableContainer table, UIAcademicCourseInfo classInfo)
        {
            mRow = row;
            mTable = table;
            mClassInfo = classInfo;

            // Controllers are appended in column order, so controller index i belongs to cell
            // window i.
            List<CellController> controllerList = mRow.CellControllers;
            List<WindowBase> windowList = mRow.CellWindows;

            TableTextController textCntrl;

            // Class name
            textCntrl = new TableTextController(windowList[(int)ColumnIds.kClassName]);
            textCntrl.Entry = classInfo.CourseName;
            controllerList.Add(textCntrl);

            // Class location
            TableThumbAndTextController thumbCntrl;
            // The location column uses a thumbnail-and-text controller, so the location icon is
            // shown next to its name.
            thumbCntrl = new TableThumbAndTextController(windowList[(int)ColumnIds.kClassLocation]);
            thumbCntrl.Entry = classInfo.LocationName;
            thumbCntrl.Thumbnail = classInfo.LocationIcon;
            controllerList.Add(thumbCntrl);


            // Days with class
            textCntrl = new TableTextController(windowList[(int)ColumnIds.kClassDays]);
            textCntrl.Entry = classInfo.DaysWithClass;
            controllerList.Add(textCntrl);

            // Class start time
            textCntrl = new TableTextController(windowList[(int)ColumnIds.kClassStartTime]);
            textCntrl.Entry = classInfo.StartTime; 
            controllerList.Add(textCntrl);

            // Class end time
            textCntrl = new TableTextController(windowList[(int)ColumnIds.kClassEndTime]);
            textCntrl.Entry = classInfo.EndTime; 
            controllerList.Add(textCntrl);

            // Sets the tooltip text of every cell window to an empty string.
            foreach (WindowBase win in windowList)
            {
                win.TooltipText = string.Empty;
            }
        }
    }
}
