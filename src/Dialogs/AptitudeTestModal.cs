/*
 * Shows a modal result screen for a sim's aptitude test: the total score, a per-degree score table
 * and whether a partial or full scholarship was granted. The constructor looks up the layout's
 * child controls, resets the scholarship badge to an empty image, clears the table and calls
 * PopulateScoreTable. PopulateScoreTable sets the scholarship texts and badge from scholarshipType
 * and adds one row per ISUATData entry. Each row is filled by a SUATRowController, which adds
 * three cell controllers in column order and writes the degree name, subscore and credit award
 * into them. Show runs the dialog modally and disposes it once the OK button ends it.
 */
using Sims3.SimIFace;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Sims3.UI.Dialogs
{
    /// <summary>
    /// Modal dialog to show Aptitude Test results
    /// </summary>
    public class AptitudeTestModal : ModalDialog
    {
        /// <summary>
        /// Layout IDs of the dialog's child controls; they must match the controls in the
        /// AptitudeTest layout.
        /// </summary>
        private enum ControlIds : uint
        {
            kOKAY_BUTTON = 244722304u,
            kSimScoreMsg = 244726224u,
            kScoreTable = 244824480u,
            kScholarshipIcon = 245868288u,
            kScholarshipText = 245868336u,
            kScholarshipDesc = 247598032u,
            kEnrollText = 247679440u,
            kNoScholarShipText = 248276720u
        }

        /// <summary>
        /// Plain property bag implementing ISUATData; it does no validation or formatting of its
        /// own.
        /// </summary>
        public class SUATData : Sims3.UI.Hud.ISUATData
        {
            private string mDegreeStr;
            private uint mSubScore;
            /// <summary>
            /// Read by SUATRowController as the award kind: 0 selects the partial credit icon and
            /// text, 1 the full ones, and any other value leaves that cell without an icon or text.
            /// </summary>
            private int mScholarship;
            /// <summary>
            /// Multiplied by 6 to give the credit count shown in the row.
            /// </summary>
            private int mScholarshipVal;

            public string DegreeString
            {
                get
                {
                    return mDegreeStr;
                }
                set
                {
                    mDegreeStr = value;
                }
            }

            public uint SubScore
            {
                get
                {
                    return mSubScore;
                }
                set
                {
                    mSubScore = value;
                }
            }

            public int Scholarship
            {
                get
                {
                    return mScholarship;
                }
                set
                {
                    mScholarship = value;
                }
            }

            public int ScholarshipVal
            {
                get
                {
                    return mScholarshipVal;
                }
                set
                {
                    mScholarshipVal = value;
                }
            }
        }

        /// <summary>
        /// Fills one table row for one degree and exposes that row's cells as string properties.
        /// </summary>
        public class SUATRowController
        {
            /// <summary>
            /// Column order that the constructor follows when it adds cell controllers; the members
            /// are not referenced directly.
            /// </summary>
            private enum ColumnIds
            {
                kDegreeName,
                kScore,
                kScholorship
            }

            private TableRow mRow;
            private TableContainer mTable;
            public TableTextController mTextControlSubject;
            public TableTextController mTextControlCost;
            public TableThumbAndTextController mThumbScholorship;

            /// <summary>
            /// Cell controllers are added in column order, and Name and SubScore are set only after
            /// their controller is in the list, because their setters find it by position 0 and 1.
            /// The row must supply at least three cell windows.
            /// </summary>
            public SUATRowController(TableRow row, TableContainer table, Sims3.UI.Hud.ISUATData suatData, int degreeIndex)
            {
                mRow = row;
                mTable = table;
                List<CellController> cellControllers = mRow.CellControllers;
                List<WindowBase> cellWindows = mRow.CellWindows;

                TableTextController tableTextController = new TableTextController(cellWindows[0]);
                mTextControlSubject = tableTextController;
                cellControllers.Add(tableTextController);
                Name = suatData.DegreeString;
                // The name cell and the score cell both show the same career tooltip, chosen by
                // degreeIndex.
                cellWindows[0].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/AptitudeTestModal:Career" + degreeIndex);
                cellWindows[1].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/AptitudeTestModal:Career" + degreeIndex);

                TableTextController tableTextController2 = new TableTextController(cellWindows[1]);
                mTextControlCost = tableTextController2;
                cellControllers.Add(tableTextController2);
                // The subscore is passed through a localized format string rather than shown as a
                // raw number.
                SubScore = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/AptitudeTestModal:SubScore", suatData.SubScore);

                TableThumbAndTwoTextController tableThumbAndTwoTextController = new TableThumbAndTwoTextController(cellWindows[2]);
                // Starts with no thumbnail, so a row without an award shows an empty icon.
                tableThumbAndTwoTextController.Thumbnail = ThumbnailKey.kInvalidThumbnailKey;
                switch (suatData.Scholarship)
                {
                    // degreeIndex picks the icon from the six-entry name arrays, so a row with an
                    // award must have an index from 0 to 5. The credit count is ScholarshipVal
                    // times 6: a value of 2 shows 12 credits.
                    case 0:
                        tableThumbAndTwoTextController.Thumbnail = new ThumbnailKey(ResourceKey.CreatePNGKey(PartialScholarshipCreditsIconName[degreeIndex], ResourceUtils.ProductVersionToGroupId(ProductVersion.DesktopUI)), ThumbnailSize.Small);
                        tableThumbAndTwoTextController.Entry1 = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/AptitudeModal/Awards:Partial" + degreeIndex);
                        tableThumbAndTwoTextController.Entry2 = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/AptitudeModal:CreditAwardDesc", suatData.ScholarshipVal*6, suatData.DegreeString);
                        break;
                    case 1:
                        tableThumbAndTwoTextController.Thumbnail = new ThumbnailKey(ResourceKey.CreatePNGKey(FullScholarshipCreditsIconName[degreeIndex], ResourceUtils.ProductVersionToGroupId(ProductVersion.DesktopUI)), ThumbnailSize.Small);
                        tableThumbAndTwoTextController.Entry1 = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/AptitudeModal/Awards:Full" + degreeIndex);
                        tableThumbAndTwoTextController.Entry2 = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/AptitudeModal:CreditAwardDesc", suatData.ScholarshipVal*6, suatData.DegreeString);
                        break;
                }
                cellControllers.Add(tableThumbAndTwoTextController);
            }

            /// <summary>
            /// Reads and writes the first cell's text; it returns null when that cell is missing or
            /// is not a TableTextController, and in that case the setter does nothing.
            /// </summary>
            public virtual string Name
            {
                get
                {
                    List<CellController> cellControllers = mRow.CellControllers;
                    if (cellControllers.Count > 0)
                    {
                        TableTextController tableTextController = cellControllers[0] as TableTextController;
                        if (tableTextController != null)
                        {
                            return tableTextController.Entry;
                        }
                    }
                    return null;
                }
                private set
                {
                    List<CellController> cellControllers = mRow.CellControllers;
                    if (cellControllers.Count > 0)
                    {
                        TableTextController tableTextController = cellControllers[0] as TableTextController;
                        if (tableTextController != null)
                        {
                            tableTextController.Entry = value;
                        }
                    }
                }
            }

            /// <summary>
            /// Same lookup as Name, applied to the second cell.
            /// </summary>
            public virtual string SubScore
            {
                get
                {
                    List<CellController> cellControllers = mRow.CellControllers;
                    if (cellControllers.Count > 1)
                    {
                        TableTextController tableTextController = cellControllers[1] as TableTextController;
                        if (tableTextController != null)
                        {
                            return tableTextController.Entry;
                        }
                    }
                    return null;
                }
                private set
                {
                    List<CellController> cellControllers = mRow.CellControllers;
                    if (cellControllers.Count > 1)
                    {
                        TableTextController tableTextController = cellControllers[1] as TableTextController;
                        if (tableTextController != null)
                        {
                            tableTextController.Entry = value;
                        }
                    }
                }
            }

            /// <summary>
            /// Same lookup as Name, applied to the third cell; it yields null when fewer than three
            /// controllers exist or the cast fails.
            /// </summary>
            public virtual string Scholorship
            {
                get
                {
                    List<CellController> cellControllers = mRow.CellControllers;
                    if (cellControllers.Count > 2)
                    {
                        TableTextController tableTextController = cellControllers[2] as TableTextController;
                        if (tableTextController != null)
                        {
                            return tableTextController.Entry;
                        }
                    }
                    return null;
                }
                private set
                {
                    List<CellController> cellControllers = mRow.CellControllers;
                    if (cellControllers.Count > 2)
                    {
                        TableTextController tableTextController = cellControllers[2] as TableTextController;
                        if (tableTextController != null)
                        {
                            tableTextController.Entry = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both arrays are indexed by row position, so entry i serves the i-th element of SuatInfo.
        /// </summary>
        public static string[] PartialScholarshipCreditsIconName = new string[] { "w_credits_low_business", "w_credits_low_technology", "w_credits_low_science", "w_credits_low_fine_arts", "w_credits_low_communication", "w_credits_low_phys_ed" };
        public static string[] FullScholarshipCreditsIconName = new string[] { "w_credits_high_business", "w_credits_high_technology", "w_credits_high_science", "w_credits_high_fine_arts", "w_credits_high_communication", "w_credits_high_phys_ed" };
        /// <summary>
        /// Images for the scholarship badge, loaded by PopulateScoreTable for scholarship types 2
        /// and 3.
        /// </summary>
        public string FullScholarshipIconName = "w_scholarship_full";
        public string PartialScholarshipIconName = "w_scholarship_partial";
        private const string kLayoutName = "AptitudeTest";
        private const int kWinExportID = 1;
        private Button mOkayButton;
        private Text mSimScoreMsg;
        private Text mScholarshipText;
        private Text mScholarshipDesc;
        private Text mEnrollText;
        private Text mNoScholarshipText;
        private TableContainer mScoreTable;
        private Window mThumbIcon;

        /// <summary>
        /// Shows the Aptitude Test modal dialog
        /// </summary>
        /// <param name="SimName">The first name of the sim</param>
        /// <param name="SuatInfo">Array of SUATData</param>
        /// <param name="totalScore">the total SUAT score</param>
        /// <param name="scholarshipType">the scholarship type: 2 for a partial scholarship, 3 for a full scholarship</param>
        /// <param name="scholarshipAmount">the score to display for the scholarship amount</param>
        /// <param name="isTeen">true if the sim is a teen</param>
        /// <param name="isFemale">true if the sim is female </param>
        public AptitudeTestModal(string SimName, Sims3.UI.Hud.ISUATData[] SuatInfo, uint totalScore, int scholarshipType, int scholarshipAmount, bool isTeen, bool isFemale) : base(kLayoutName, kWinExportID, true, ModalDialog.PauseMode.PauseSimulator)
        {
            // These lookups pass true, so each control may sit at any depth under the dialog
            // window.
            mOkayButton = mModalDialogWindow.GetChildByID((uint)ControlIds.kOKAY_BUTTON, true) as Button;
            mOkayButton.Click += OnOkayButtonClick;
            mSimScoreMsg = mModalDialogWindow.GetChildByID((uint)ControlIds.kSimScoreMsg, true) as Text;
            mSimScoreMsg.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/AptitudeModal:TotalSimScore", totalScore);
            mEnrollText = mModalDialogWindow.GetChildByID((uint)ControlIds.kEnrollText, true) as Text;
            mNoScholarshipText = mModalDialogWindow.GetChildByID((uint)ControlIds.kNoScholarShipText, true) as Text;
            mScholarshipText = mModalDialogWindow.GetChildByID((uint)ControlIds.kScholarshipText, true) as Text;
            // The scholarship text starts disabled; PopulateScoreTable enables it only for types 2
            // and 3.
            mScholarshipText.Enabled = false;
            mScholarshipDesc = mModalDialogWindow.GetChildByID((uint)ControlIds.kScholarshipDesc, true) as Text;
            mThumbIcon = (mModalDialogWindow.GetChildByID((uint)ControlIds.kScholarshipIcon, true) as Window);
            mThumbIcon.Enabled = true;
            // Sets the badge to the image for an invalid key, so no award icon shows until
            // PopulateScoreTable picks one.
            ImageDrawable dwbl = mThumbIcon.Drawable as ImageDrawable;
            ResourceKey thumbKey = ResourceKey.kInvalidResourceKey;
            dwbl.Image = UIManager.LoadUIImage(thumbKey);
            mThumbIcon.Invalidate();
            mThumbIcon.TooltipText = null;
            mScoreTable = mModalDialogWindow.GetChildByID((uint)ControlIds.kScoreTable, true) as TableContainer;
            // Sorting is turned off, so rows stay in the order they are added.
            mScoreTable.Sortable = false;
            mScoreTable.Flush();
            PopulateScoreTable(SuatInfo, totalScore, scholarshipType, scholarshipAmount, SimName, isTeen, isFemale);
        }

        /// <summary>
        /// First sets the no-scholarship state, then overrides it by scholarshipType: 2 shows the
        /// partial badge and texts, 3 shows the full ones, and any other value keeps the
        /// no-scholarship message with the badge as the constructor left it. It then adds one row
        /// per entry of SuatInfo.
        /// </summary>
        private void PopulateScoreTable(Sims3.UI.Hud.ISUATData[] SuatInfo, uint totalScore, int scholarshipType, int scholarshipAmount, string SimName, bool isTeen, bool isFemale)
        {
            mScoreTable.Clear();
            // The enrollment line is set only for teens; otherwise it keeps the caption from the
            // layout.
            if (isTeen)
            {
                mEnrollText.Caption = Responder.Instance.LocalizationModel.LocalizeString(isFemale, "Ui/Dialog/AptitudeModal:TeenEnrollment", SimName);
            }

            // Gendered default message with the sim's name, visible unless a scholarship case
            // below hides it.
            mNoScholarshipText.Caption = Responder.Instance.LocalizationModel.LocalizeString(isFemale, "Ui/Dialog/AptitudeModal:NoScholarshipGrantedDesc", SimName);
            mNoScholarshipText.Enabled = true;
            mNoScholarshipText.Visible = true;
            mScholarshipText.Visible = false;
            mScholarshipText.Enabled = false;

            switch (scholarshipType)
            {
                case 2:
                    mScholarshipText.Enabled = true;
                    mNoScholarshipText.Visible = false;
                    mScholarshipText.Visible = true;
                    mThumbIcon.Enabled = true;
                    ImageDrawable dwblPartial = mThumbIcon.Drawable as ImageDrawable;
                    ResourceKey thumbKeyPartial = ResourceKey.CreatePNGKey(PartialScholarshipIconName, ResourceUtils.ProductVersionToGroupId(ProductVersion.DesktopUI));
                    dwblPartial.Image = UIManager.LoadUIImage(thumbKeyPartial);
                    mThumbIcon.Invalidate();
                    // The badge tooltip and the scholarship text tooltip use the same amount
                    // string; the description additionally passes the sim's name.
                    mThumbIcon.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/AptitudeTestModal:PartialScholarShipAmt", new object[] { scholarshipAmount});
                    mScholarshipText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/AptitudeModal:PartialScholarship");
                    mScholarshipText.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/AptitudeTestModal:PartialScholarShipAmt", new object[] { scholarshipAmount});
                    mScholarshipDesc.Caption = Responder.Instance.LocalizationModel.LocalizeString(isFemale, "Ui/Dialog/AptitudeModal:ScholarshipDesc", SimName, scholarshipAmount);
                    break;
                case 3:
                    mScholarshipText.Enabled = true;
                    mNoScholarshipText.Visible = false;
                    mScholarshipText.Visible = true;
                    mThumbIcon.Enabled = true;
                    ImageDrawable dwblFull = mThumbIcon.Drawable as ImageDrawable;
                    ResourceKey thumbKeyFull = ResourceKey.CreatePNGKey(FullScholarshipIconName, ResourceUtils.ProductVersionToGroupId(ProductVersion.DesktopUI));
                    dwblFull.Image = UIManager.LoadUIImage(thumbKeyFull);
                    mThumbIcon.Invalidate();
                    mThumbIcon.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/AptitudeTestModal:FullScholarShipAmt", new object[] { scholarshipAmount});
                    mScholarshipText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/AptitudeModal:FullScholarship");
                    mScholarshipText.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/AptitudeTestModal:FullScholarShipAmt", new object[] { scholarshipAmount});
                    mScholarshipDesc.Caption = Responder.Instance.LocalizationModel.LocalizeString(isFemale, "Ui/Dialog/AptitudeModal:ScholarshipDesc", SimName, scholarshipAmount);
                    break;
            }

            // Counts rows from 0; each row uses this count to pick its tooltip key and its credit
            // icon.
            int degreeIndex = 0;
            foreach ( Sims3.UI.Hud.ISUATData data in SuatInfo )
            {
                TableRow row = mScoreTable.CreateRow();

                // Pads the name with three spaces on the caller's own object. The padded text
                // therefore appears in both the name cell and the credit description, and each
                // further pass over the same objects adds three more spaces.
                data.DegreeString = "   " + data.DegreeString;

                SUATRowController suatRController = new SUATRowController(row, mScoreTable, data, degreeIndex);

                degreeIndex++;
                // The controller is attached to the row before the row is added to the table.
                row.RowController = suatRController;

                mScoreTable.AddRow(row);
            }
        }

        /// <summary>
        /// Static method to show the Aptitude Test modal
        /// </summary>
        /// <param name="SimName">The first name of the sim</param>
        /// <param name="SuatInfo">Array of SUATData</param>
        /// <param name="totalScore">the total SUAT score</param>
        /// <param name="scholarshipType">the scholarship type: 2 for a partial scholarship, 3 for a full scholarship</param>
        /// <param name="scholarshipAmt">the score to display for the scholarship amount</param>
        /// <param name="isTeen">true if the sim is a teen</param>
        /// <param name="isFemale">true if the sim is female </param>
        public static void Show(string SimName, Sims3.UI.Hud.ISUATData[] SuatInfo, uint totalScore, int scholarshipType, int scholarshipAmt, bool isTeen, bool isFemale)
        {
            // Blocks in StartModal until OK ends the dialog, then disposes it; nothing is returned
            // to the caller.
            using (AptitudeTestModal atm = new AptitudeTestModal(SimName, SuatInfo, totalScore, scholarshipType, scholarshipAmt, isTeen, isFemale))
            {
                atm.StartModal();
            }
        }

        private void OnOkayButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            // Ends the dialog with ID 0; no selection is read back from it.
            EndDialog(0u);
        }
    }
}
