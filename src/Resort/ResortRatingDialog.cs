/*
 * Shows a modal dialog that lists resort rating entries in a table, with a title and an OK button.
 * The static Show builds the dialog from an IResortData. Its GetRatingInfo fills a list of
 * RatingData and returns the title text. That list is passed to the table, and
 * PopulateTableCallback turns each RatingData context into a row driven by a
 * ResortRatingRowController.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.Enums;

namespace Sims3.UI.Resort
{
    public class ResortRatingDialog : ModalDialog
    {
        #region Types

        private enum ControlID : int
        {
            Title          = 0x1,
            Table          = 0x2,
            OkButton       = 0x3,
        }

        /// <summary>
        /// One table row's values: a name, a thumbnail and a score.
        /// </summary>
        public struct RatingData
        {
            public String Name;
            public ThumbnailKey Thumbnail;
            public float Score;

            public RatingData(String name, ThumbnailKey key, float score)
            {
                Name = name;
                Thumbnail = key;
                Score = score;
            }
        };
        #endregion

        #region Constants

        private const string kLayoutName = "ResortRatingDialog";
        private const int kExportId = 3;

        #endregion

        #region Members

        /// <summary>
        /// Non-null only while a dialog is open, so Show cannot open a second one on top of it.
        /// </summary>
        private static ResortRatingDialog sDialog;

        #endregion

        #region Constructor

        public ResortRatingDialog(PauseMode pauseMode, IResortData resortData) 
            : base(kLayoutName, kExportId, true, pauseMode, null, true, UICategory.Dialogs)
        {
            // Hook up ok button
            Button okButton = mModalDialogWindow.GetChildByID((int)ControlID.OkButton, true) as Button;
            okButton.Click += OnOkClick;

            // Update caption of window
            Text titleText = mModalDialogWindow.GetChildByID((int)ControlID.Title, true) as Text;
            List<RatingData> data = new List<ResortRatingDialog.RatingData>();
            titleText.Caption = resortData.GetRatingInfo(data);

            // Update table
            TableContainer table = mModalDialogWindow.GetChildByID((int)ControlID.Table, true) as TableContainer;
            // The table is flushed and cleared before populating, so no rows from earlier contents
            // remain.
            table.Flush();
            table.Clear();
            table.BeginPopulating(PopulateTableCallback, data, 10);
            
            // position window properly
            mModalDialogWindow.CenterInParent();
        }
        #endregion

        #region Methods

        
        private bool PopulateTableCallback(TableContainer table, TableRow newRow, Object context)
        {
            // A context that is not a RatingData adds no row, and the callback returns false.
            if(context is RatingData)
            {
                RatingData data = (RatingData)context;
                ResortRatingRowController rowController = new ResortRatingRowController(newRow, table, data);
                newRow.RowController = rowController;
                table.AddRow(newRow);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Show the rating dialog, blocking modally.
        /// </summary>
        public static void Show(IResortData resortData)
        {
            // Does nothing when modal dialogs are disabled or a rating dialog is already showing.
            // StartModal returns once the dialog closes, and clearing sDialog afterwards lets a
            // later call open it again.
            if (EnableModalDialogs && sDialog == null)
            {
                sDialog = new ResortRatingDialog(PauseMode.PauseSimulator, resortData);
                sDialog.StartModal();
                sDialog = null;
            }
        }

        private void OnOkClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            OnTriggerOk();
        }
        #endregion
    }    
}
