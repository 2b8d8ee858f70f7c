/*
 * Shows a modal dialog with one table row per IReportCardData entry, and pauses the simulator
 * while it is open. The constructor looks up the OK button and the student table by control ID.
 * PopulateStudentTable then creates a row for each entry and hands it to a
 * ReportCardRowController, which builds four cell controllers and fills them with the sim name,
 * term GPA, degree name with a credits meter, and overall GPA with a thumbnail. The meter starts
 * at zero and gets the earned-to-total credit ratio only after the row is added to the table.
 * ReportCardData is a plain settable implementation of the data interface; Show runs the dialog
 * and the OK button ends it.
 */
using System.Collections.Generic;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI.GameEntry;

namespace Sims3.UI.Dialogs
{
	public class ReportCard : ModalDialog
	{
        /// <summary>
        /// Binds one table row to one report entry and fills its cells once, in the constructor;
        /// after that, only the meter can change, through MeterValue.
        /// </summary>
        public class ReportCardRowController
        {
            /// <summary>
            /// These index into the row's cell windows, so the row layout must supply at least four
            /// cells or the indexing throws.
            /// </summary>
            private enum ColumnIds
            {
                kCol0 = 0,
                kCol1,
                kCol2,
                kCol3            
            }

            TableRow mRow;
            TableContainer mTable;

            public TableTextController mTextControlCol0;
            public TableTextController mTextControlCol1;
            public TableTextAndMeter mTextAndMeterControlCol2;
            public TableThumbAndTextController mTableThumbAndTextControllerCol3;

            /// <summary>
            /// Write-only; it forwards to the third column's meter.
            /// </summary>
            public float MeterValue {
                set {
                    this.mTextAndMeterControlCol2.SetMeterValue(value);
                }
            }

            public ReportCardRowController(TableRow row, TableContainer table, IReportCardData reportCardData)
            {
                mRow = row;
                mTable = table;

                List<CellController> cellControllers = mRow.CellControllers;
                List<WindowBase> cells = mRow.CellWindows;

                string colText0 = string.Empty;
                string colText1 = string.Empty;
                string colText2 = string.Empty;
                string colText3 = string.Empty;

                colText0 = reportCardData.SimName;
                colText1 = reportCardData.TermGPA;
                colText2 = reportCardData.DegreeName;
                colText3 = reportCardData.OverallGPA;

                TableTextController columnController = new TableTextController(cells[(int)ColumnIds.kCol0]);
                this.mTextControlCol0 = columnController;
                cellControllers.Add(columnController);                

                // columnController is reused here, so from this point it refers to the
                // second-column controller, which is the one the term GPA step below fills.
                columnController = new TableTextController(cells[(int)ColumnIds.kCol1]);
                this.mTextControlCol1 = columnController;
                cellControllers.Add(columnController);

                TableTextAndMeter TextAndMeterController = new TableTextAndMeter(cells[(int)ColumnIds.kCol2]);
                this.mTextAndMeterControlCol2 = TextAndMeterController;
                cellControllers.Add(TextAndMeterController);

                TableThumbAndTextController ThumbAndTextController = new TableThumbAndTextController(cells[(int)ColumnIds.kCol3]);
                this.mTableThumbAndTextControllerCol3 = ThumbAndTextController;
                cellControllers.Add(ThumbAndTextController);
                             

                if (cellControllers.Count > (int)ColumnIds.kCol0)
                {
                    if (mTextControlCol0 != null)
                    {
                        mTextControlCol0.Entry = colText0;
                    }
                }

                if (cellControllers.Count > (int)ColumnIds.kCol1)
                {
                    if (columnController != null)
                    {
                        columnController.Entry = colText1;
                    }
                }

                if (cellControllers.Count > (int)ColumnIds.kCol2)
                {
                    if (TextAndMeterController != null)
                    {
                        TextAndMeterController.Entry = colText2;           
                        // The meter starts at zero; PopulateStudentTable sets the credit ratio
                        // after the row is added.
                        TextAndMeterController.SetMeterValue(0);
                    }
                }

                if (cellControllers.Count > (int)ColumnIds.kCol3)
                {
                    if (ThumbAndTextController != null)
                    {
                        ThumbAndTextController.Entry = colText3;
                        // The thumbnail key is always assigned; for an entry that is not
                        // graduating, the thumbnail is only hidden, not cleared.
                        ThumbAndTextController.Thumbnail = reportCardData.ThumbnailKey;

                        if (reportCardData.Graduating == false)
                        {
                            ThumbAndTextController.ThumbnailVisible = false;
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Child IDs looked up in the loaded layout through GetChildByID.
		/// </summary>
		private enum ControlIds : uint
		{
			kOKAY_BUTTON = 0x0EC4B810,
            kStudentTable = 0x0EC49AA0,
		}

		private const string kLayoutName = "ReportCard";
		private const int kWinExportID = 1;

		private Button mOkayButton;
        private TableContainer mStudentTable;

		/// <summary>
		/// Localizes the specified string using the dialog string table.
		/// </summary>
		/// <param name="name">Hash string</param>
		/// <param name="parameters">Optional string parameters.</param>
		/// <returns>The localized string.</returns>
		public static string LocalizeReportCard(string name, params object[] parameters)
		{
			// The key is the name appended to a fixed prefix, so a name of "Title" becomes
			// "Ui/Dialog/ReportCard:Title"; the parameters pass straight through to
			// LocalizeString.
			return Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/ReportCard:" + name, parameters);
		}

        /// <summary>
        /// Mutable data holder whose fields stay null, zero or false until set. The GPA values are
        /// preformatted strings copied straight into cells, and in this dialog the credit counts
        /// feed only the meter ratio.
        /// </summary>
        public class ReportCardData : IReportCardData
        {
            private string mSimName;
            private string mDegreeName;
            private string mTermGPA;
            private string mOverallGPA;
            private int mCreditsEarned;
            private int mTotalCredits;
            private bool mGraduating;
            
            /// <summary>
            /// Built once per instance from a fixed PNG resource in the EP9 product group at Large
            /// size; since there is no setter, every entry shows the same image.
            /// </summary>
            private ThumbnailKey mThumbnailKey = new ThumbnailKey(ResourceKey.CreatePNGKey("moodlet_just_graduated", ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9)), ThumbnailSize.Large);

            public string SimName
            {
                get { return mSimName; }
                set { mSimName = value; }
            }

            public string DegreeName
            {
                get { return mDegreeName; }
                set { mDegreeName = value; }
            }

            public string TermGPA
            {
                get { return mTermGPA; }
                set { mTermGPA = value; }
            }

            public string OverallGPA
            {
                get { return mOverallGPA; }
                set { mOverallGPA = value; }
            }

            public int CreditsEarned
            {
                get { return mCreditsEarned; }
                set { mCreditsEarned = value; }
            }

            public int TotalCredits
            {
                get { return mTotalCredits; }
                set { mTotalCredits = value; }
            }

            public bool Graduating
            {
                get { return mGraduating; }
                set { mGraduating = value; }
            }

            public ThumbnailKey ThumbnailKey
            {
                get { return mThumbnailKey; }
            }
        }

        /// <summary>
        /// The base call loads the ReportCard layout and pauses the simulator. Both child lookups
        /// are cast with as and used without a null check, so the layout must contain both
        /// controls.
        /// </summary>
        public ReportCard(IReportCardData[] ReportCardInfo)
            : base(kLayoutName, kWinExportID, true, PauseMode.PauseSimulator, null)
        {
			mOkayButton = mModalDialogWindow.GetChildByID((uint)ControlIds.kOKAY_BUTTON, true) as Button;
            mOkayButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOkayButtonClick);

            mStudentTable = mModalDialogWindow.GetChildByID((uint)ControlIds.kStudentTable, true) as TableContainer;
            // Sorting is off, so rows keep the order in which PopulateStudentTable adds them.
            mStudentTable.Sortable = false;

            mStudentTable.Flush();

            PopulateStudentTable(ReportCardInfo);
        }

        /// <summary>
        /// Adds rows in array order; an empty array leaves the table empty, and a null array throws
        /// in the foreach.
        /// </summary>
        private void PopulateStudentTable(IReportCardData[] ReportCardInfo)
        {
            mStudentTable.Clear();

            foreach (IReportCardData reportData in ReportCardInfo)
            {
                TableRow tableRow = mStudentTable.CreateRow();

                ReportCardRowController tableController = new ReportCardRowController(tableRow, mStudentTable, reportData);
                tableRow.RowController = tableController;
                mStudentTable.AddRow(tableRow);

                // Guards the division, so zero or negative total credits leave the meter at 0
                // rather than a float infinity or NaN. For example, 30 earned of 120 gives 0.25;
                // nothing clamps the value, so 150 of 120 gives 1.25.
                if (reportData.TotalCredits > 0)
                {
                    tableController.MeterValue = (float)((float)reportData.CreditsEarned / (float)reportData.TotalCredits);
                }
                else
                {
                    tableController.MeterValue = 0;
                }

            }
        }

        /// <summary>
        /// With modal dialogs disabled nothing is shown; otherwise the dialog runs modally and is
        /// disposed when StartModal returns.
        /// </summary>
        public static void Show(IReportCardData[] ReportCardInfo)
        {
			if (EnableModalDialogs)
            {
                using (ReportCard dialog = new ReportCard(ReportCardInfo))
                {
                    dialog.StartModal();
                }
            }
        }

		private void OnOkayButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Marks the click handled and ends the dialog with 0, a value Show does not read.
			eventArgs.Handled = true;
			EndDialog(0);
		}
	}
}
