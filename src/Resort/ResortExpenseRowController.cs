/*
 * Shows a modal resort expense dialog. The constructor fills in occupancy, revenue and expense
 * totals from an IResortData and fills a table from its GetExpenses list, with
 * PopulateTableCallback building one ResortExpenseRowController for each ExpenseData row. Left
 * clicks on the selected row go to the expense dialog model with that row's data. Static state
 * ties Show, SwitchToCAS and SwitchFromCAS together: sDialog marks the open dialog, and two flags
 * let SwitchToCAS close it, wait out CAS, and have Show open it again with the same data. While
 * the dialog is up, the pie menu is moved into it, and Dispose moves it back.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;


namespace Sims3.UI.Resort
{
	/// <summary>
	/// Fills the four cells of one table row from an ExpenseData and keeps that data for click
	/// handling. The row must supply at least four cell windows.
	/// </summary>
	class ResortExpenseRowController
	{
		protected List<CellController> mCellControllers;
		protected List<WindowBase> mCellWindows;
		private ResortExpenseDialog.ExpenseData mExpenseData;
		public ResortExpenseDialog.ExpenseData RowData
		{
			get { return mExpenseData; }
		}

		public ResortExpenseRowController(TableRow row, TableContainer table, ResortExpenseDialog.ExpenseData expenseData)
		{
			mCellControllers = row.CellControllers;
			mCellWindows = row.CellWindows;

			// Cell 0 shows the thumbnail and name, and cell 1 shows the type text.
			TableThumbAndTextController cell = new TableThumbAndTextController(mCellWindows[0]);
			cell.Thumbnail = expenseData.Thumbnail;
			cell.Entry = expenseData.Name;
			mCellControllers.Add((CellController)cell);

			TableTextController cell2 = new TableTextController(mCellWindows[1]);
			cell2.Entry = expenseData.Type;
			mCellControllers.Add((CellController)cell2);

			TableMoneyController cell3 = new TableMoneyController(mCellWindows[2]);
			// The float is truncated to whole money, so 12.9 shows as 12 and -3.7 shows as -3.
			cell3.Number = (int)expenseData.Expenses;
			mCellControllers.Add((CellController)cell3);

			cell2 = new TableTextController(mCellWindows[3]);
			// Chooses the localization key ending in Active or Inactive from IsActive.
			cell2.Entry = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/ResortExpenseDialog:" + ((expenseData.IsActive == true) ? "Active" : "Inactive"));
			mCellControllers.Add((CellController)cell2);

			this.mExpenseData = expenseData;
		}
	}

	public class ResortExpenseDialog
    : ModalDialog
    {
        /// <summary>
        /// One expense row. It is boxed into the object context passed to PopulateTableCallback,
        /// and the row controller carries it back to ClickRow.
        /// </summary>
        public struct ExpenseData
        {
            public string Name;
            public ThumbnailKey Thumbnail;
            public string Type;
            public float Expenses;
            public bool IsActive;
            public ObjectGuid ObjectId;
            public ExpenseType TypeOfExpense;

            public ExpenseData( string name, ThumbnailKey key, string type, float expenses, bool isActive, ObjectGuid objectId, ExpenseType expenseType )
            {
                Name = name;
                Thumbnail = key;
                Type = type;
                Expenses = expenses;
                IsActive = isActive;
                ObjectId = objectId;
                TypeOfExpense = expenseType;
            }

        };
        /// <summary>
        /// EmployeeAndObject has the value 3, the bitwise OR of Employee (1) and Object (2).
        /// </summary>
        public enum ExpenseType : uint
        {
            None = 0U,          // 0x00000000
            Employee = 1U,          // 0x00000001
            Object = 2U,          // 0x00000002
            EmployeeAndObject = 3U,          // 0x00000003
        }

        /// <summary>
        /// Child window IDs looked up in the dialog layout; they are cast to uint for GetChildByID.
        /// </summary>
        private enum ControlID : int
        {
            // Window Controls
            Title = 1,
            Table = 2,
            OkButton = 3,
            OccupancyTitle = 4,
            Occupancy = 5,
            RevenueTitle = 6,
            Revenue = 7,
            ExpensesTitle = 8,
            Expenses = 9,
        }

        private const string kLayoutName = @"ResortExpenseDialog";
        private const int kExportId = 3;

        private WindowBase mPieMenuParent;
        private TableContainer mTable;
        private IResortData mResortData;
        /// <summary>
        /// Set by SwitchToCAS and reset at the top of each Show pass. If it is still true after the
        /// dialog closes, Show opens a new dialog.
        /// </summary>
        static Boolean sReentry;
        /// <summary>
        /// True from SwitchToCAS until SwitchFromCAS clears it; Show's loop waits on it.
        /// </summary>
        static Boolean sWaitingForCAS;
        /// <summary>
        /// Non-null only while a dialog opened by Show is modal. Show will not open a second one,
        /// and RefreshGrid and SwitchToCAS do nothing without it.
        /// </summary>
        public static ResortExpenseDialog sDialog = null;

        public ResortExpenseDialog( ModalDialog.PauseMode pauseMode, IResortData resortData )
            : base( kLayoutName, kExportId, true, pauseMode, null )
        {
            // The window is sized to the whole screen before it is centered and sent to the back
            // below.
            mModalDialogWindow.Area = UIManager.ScreenArea;

            Button okButton = mModalDialogWindow.GetChildByID((uint)ControlID.OkButton, true) as Button;
            okButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOkClick);

            Text titleText = mModalDialogWindow.GetChildByID((uint)ControlID.Title, true) as Text;
            titleText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/ResortExpenseDialog:Title", resortData.Name);

            // Get controls.
            titleText = mModalDialogWindow.GetChildByID((uint)ControlID.OccupancyTitle, true) as Text;
            titleText.AutoSize(false);
            titleText = mModalDialogWindow.GetChildByID((uint)ControlID.Occupancy, true) as Text;
            // Both values are truncated to whole numbers and joined with a slash, for example
            // 3/12.
            titleText.Caption = ((int)resortData.CurrentOccupancy).ToString() + "/" + ((int)resortData.MaxOccupancy).ToString();
            titleText = mModalDialogWindow.GetChildByID((uint)ControlID.RevenueTitle, true) as Text;
            titleText.AutoSize(false);
            titleText = mModalDialogWindow.GetChildByID((uint)ControlID.Revenue, true) as Text;
            titleText.Caption = UIUtils.FormatMoney(resortData.Revenue);
            titleText = mModalDialogWindow.GetChildByID((uint)ControlID.ExpensesTitle, true) as Text;
            titleText.AutoSize(false);
            titleText = mModalDialogWindow.GetChildByID((uint)ControlID.Expenses, true) as Text;
            // Expenses are truncated to an int before formatting, while revenue is formatted as
            // given.
            titleText.Caption = UIUtils.FormatMoney((int)resortData.Expenses);

            mTable = mModalDialogWindow.GetChildByID( (uint)ControlID.Table, true ) as TableContainer;
            // Existing rows are flushed and cleared before population starts; RepopulateTable
            // repeats the same three steps.
            mTable.Flush();
            mTable.Clear();
            mResortData = resortData;
            mTable.BeginPopulating(new TableContainer.TablePopulateCallback(this.PopulateTableCallback), mResortData.GetExpenses(), 10);

            mModalDialogWindow.CenterInParent();
            mModalDialogWindow.MoveToBack();
        
            // Removing before adding keeps a single copy of each handler for this instance.
            mTable.MouseBtnUp -= new TableContainer.MouseUpEventHandler(OnMouseUpOnGrid);
            mTable.MouseBtnUp += new TableContainer.MouseUpEventHandler(OnMouseUpOnGrid);

            mModalDialogWindow.MouseDown -= new UIEventHandler<UIMouseEventArgs>(OnMouseDownOnDialog);
            mModalDialogWindow.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnMouseDownOnDialog);

            // The pie menu's parent is saved so Dispose can put it back. The menu is then moved
            // into this window and to the front.
            mPieMenuParent = Hud.PieMenu.Instance.Parent;
            UIManager.Reparent(Hud.PieMenu.Instance, this.mModalDialogWindow, true);
            Hud.PieMenu.Instance.MoveToFront();
        }

        /// <summary>
        /// Returns false and adds nothing when the context is not an ExpenseData. Otherwise it
        /// builds the row's cells, attaches the controller and adds the row.
        /// </summary>
        bool PopulateTableCallback(TableContainer table, TableRow newRow, object context)
        {
            if (context is ResortExpenseDialog.ExpenseData)
            {
                ResortExpenseDialog.ExpenseData expenseData = (ResortExpenseDialog.ExpenseData)context;
                ResortExpenseRowController rowController = new ResortExpenseRowController(newRow, table, expenseData);
                newRow.RowController = rowController;
                table.AddRow(newRow);
                return true;
            }
            return false;
        }

        void RepopulateTable()
        {
            mTable.Flush();
            mTable.Clear();
            mTable.BeginPopulating(new TableContainer.TablePopulateCallback(this.PopulateTableCallback), mResortData.GetExpenses(), 10);
        }

        /// <summary>
        /// Any mouse press on the dialog hides the pie menu.
        /// </summary>
        private void OnMouseDownOnDialog(WindowBase sender, UIMouseEventArgs args)
        {
            Hud.PieMenu.Hide();
        }

        /// <summary>
        /// Acts on the selected row, not the row under the cursor, and only for the left button.
        /// Other buttons and the no-selection case do nothing.
        /// </summary>
        private void OnMouseUpOnGrid(WindowBase sender, UIMouseEventArgs args)
        {
            TableRow currentRow = mTable.GetRow(mTable.SelectedItem);
            if (currentRow != null)
            {
                if (args.MouseKey == MouseKeys.kMouseLeft)
                {
                    ResortExpenseRowController rowController = currentRow.RowController as ResortExpenseRowController;
                    Hud.IExpenseDialogModel expenseDialogModel = Responder.Instance.ExpenseDialogModel;
                    expenseDialogModel.ClickRow(rowController.RowData, args);
                }
            }
        }

        /// <summary>
        /// Puts the pie menu back under its saved parent and hides it before the base class
        /// disposes the dialog.
        /// </summary>
        public override void Dispose()
        {
            UIManager.Reparent(Hud.PieMenu.Instance, mPieMenuParent, true);
            Hud.PieMenu.Hide();

            base.Dispose();
        }

        /// <summary>
        /// Blocks in StartModal while the dialog is up. After it closes, the inner loop yields with
        /// Simulator.Sleep(0) until sWaitingForCAS is false and RealEstateDialog.ModalIsUp()
        /// returns true. It then opens the dialog again with the same resortData if sReentry was
        /// set during that pass. Example: SwitchToCAS sets both flags and closes the dialog,
        /// SwitchFromCAS clears sWaitingForCAS, and once the real estate dialog reports up, a new
        /// expense dialog opens.
        /// </summary>
        public static void Show(IResortData resortData)
        {
            if (EnableModalDialogs && sDialog == null)
            {
                do
                {
                    sWaitingForCAS = false; 
                    sReentry = false;
                    sDialog = new ResortExpenseDialog(ModalDialog.PauseMode.PauseSimulator, resortData);
                    sDialog.StartModal();
                    sDialog = null;
                    while (sWaitingForCAS || !RealEstateDialog.ModalIsUp())
                    {
                        Sims3.SimIFace.Simulator.Sleep(0U);
                    }
                }
                while (sReentry);
            }
        }

        /// <summary>
        /// Rebuilds the rows from GetExpenses on the open dialog; does nothing when no dialog is
        /// open.
        /// </summary>
        public static void RefreshGrid()
        {
            if (sDialog != null)
                sDialog.RepopulateTable();
        }

        /// <summary>
        /// Sets both flags before closing so that Show's loop waits and then reopens. It yields
        /// until Show has cleared sDialog, then calls RealEstateDialog.SwitchToCAS.
        /// </summary>
        public static void SwitchToCAS()
        {
            if (sDialog != null)
            {
                sWaitingForCAS = true;
                sReentry = true;
                sDialog.OnTriggerOk();
                while (sDialog != null)
                {
                    Sims3.SimIFace.Simulator.Sleep(0U);
                }
                RealEstateDialog.SwitchToCAS();
            }
        }

        /// <summary>
        /// Only clears the wait flag; the reopening happens in Show's loop.
        /// </summary>
        public static void SwitchFromCAS()
        {
            if(sWaitingForCAS)
                sWaitingForCAS = false;
        }

        /// <summary>
        /// The OK button closes the dialog through the same OnTriggerOk path that SwitchToCAS uses.
        /// </summary>
        private void OnOkClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            OnTriggerOk();
        }
    }
}
