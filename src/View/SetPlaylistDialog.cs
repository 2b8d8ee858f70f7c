/*
 * A modal jukebox dialog. The user checks songs in a sortable song list to build an ordered play
 * list, can reorder or delete play-list entries and preview a song, and gets back the chosen
 * songs. Song-list rows use SongDataRowController (checkbox, name, artist). A checkbox click goes
 * through SongCheckBoxClicked to OnClickSongList, which adds or removes a play-list row built by
 * SongDataTextRowController (name, artist). Songs are matched between the two lists by
 * SongFileName. GrayOutSongs locks the unchecked song rows once the play list is full. Show blocks
 * in StartModal, then returns Result: the play list on OK, an empty list on Cancel, or null if a
 * screen grab is in progress.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;

namespace Sims3.UI.View
{
    /// <summary>
    /// Controller for one song-list row: a checkbox cell, then name and artist text cells. The
    /// checkbox and the name controller are public so the dialog can read the checkbox state.
    /// </summary>
    public class SongDataRowController
    {
        protected TableRow mRow;
        protected TableContainer mTable;
        protected ISongData mSongData;
        protected bool mDisabled;
        public TableCheckboxController mCheckBox;
        public TableTextController mTextControl;

        public ISongData SongData
        {
            get { return mSongData; }
        }

        enum ColumnIds : int
        {
            kCheckBox,
            kName,
            kArtistName
        }

        /// <summary>
        /// This parameterless constructor lets SongDataTextRowController set the fields and build
        /// its own cells without getting a checkbox.
        /// </summary>
        public SongDataRowController()
        {
        }

        public SongDataRowController(TableRow row, TableContainer table, ISongData songData)
        {
            mRow = row;
            mTable = table;
            mSongData = songData;
            List<CellController> controllerList = mRow.CellControllers;
            List<WindowBase> windowList = mRow.CellWindows;

            // The column index is cast to ColumnIds. Any column past kArtistName matches no case
            // and gets no controller. Because controllers are added in column order, the Name
            // property reads index 1 and ArtistName reads index 2.
            for (int iCol = 0; iCol < windowList.Count; iCol++)
            {
                switch ((ColumnIds)iCol)
                {
                    case ColumnIds.kName:
                        {
                            TableTextController textCntrl = new TableTextController(windowList[iCol]);
                            mTextControl = textCntrl;
                            controllerList.Add(textCntrl);
                            // The Name setter writes to controllerList[1]. That index exists at
                            // this point because the checkbox controller was added at index 0 and
                            // this one at index 1.
                            Name = mSongData.SongDisplayName;
                            Disabled = false;
                            break;
                        }
                    case ColumnIds.kCheckBox:
                        {
                            TableCheckboxController checkCntrl = new TableCheckboxController(windowList[iCol]);
                            mCheckBox = checkCntrl;
                            controllerList.Add(checkCntrl); 
                            break;
                        }
                    case ColumnIds.kArtistName:
                        {
                            TableTextController textCntrl = new TableTextController(windowList[iCol]);
                            controllerList.Add(textCntrl);
                            ArtistName = mSongData.ArtistName;
                            Disabled = false;
                            break;
                        }
                }
            }
        }

        public virtual string Name
        {
            get
            {
                List<CellController> controllerList = mRow.CellControllers;
                // If the row has fewer than two controllers, this returns null instead of indexing
                // past the end of the list.
                if (controllerList.Count > 1)
                {
                    TableTextController textCntrl = controllerList[1] as TableTextController;
                    if(textCntrl != null) 
                        return textCntrl.Entry;
                }
                return null;
            }
            private set
            {
                List<CellController> controllerList = mRow.CellControllers;

                if (controllerList.Count > 1)
                {
                    TableTextController textCntrl = controllerList[1] as TableTextController;
                    if(textCntrl != null) 
                        textCntrl.Entry = value;
                }
            }
        }

        public virtual string ArtistName
        {
            get
            {
                List<CellController> controllerList = mRow.CellControllers;
                // Same guard for the artist cell at index 2. With fewer than three controllers,
                // the getter returns null and the setter does nothing.
                if (controllerList.Count > 2)
                {
                    TableTextController textCntrl = controllerList[2] as TableTextController;
                    if(textCntrl != null) 
                        return textCntrl.Entry;
                }
                return null;
            }
            private set
            {
                List<CellController> controllerList = mRow.CellControllers;
                if (controllerList.Count > 2)
                {
                    TableTextController textCntrl = controllerList[2] as TableTextController;
                    if (textCntrl != null)
                        textCntrl.Entry = value;
                }
            }
        }

        /// <summary>
        /// The shade applied to every cell window of a disabled row.
        /// </summary>
        private static uint kDisabledShade = 0x99FFFFFF;
        public bool Disabled
        {
            get { return mDisabled; }
            set
            {
                // The cells are repainted only when the value changes. Setting the same value
                // again does nothing.
                if (mDisabled != value)
                {
                    mDisabled = value;
                    foreach (WindowBase win in mRow.CellWindows)
                    {
                        if (mDisabled)
                        {
                            win.ShadeColor = new Color(kDisabledShade);
                            win.FillColor = new Color(0xFFFFFFFF);
                        }
                        else
                        {
                            win.ShadeColor = new Color(0xFFFFFFFF);
                            win.FillColor = new Color(0x00000000);
                        }
                    }
                }
            }
        }
        public void Update(CellController.UpdateFlags flags)
        {
        }

        /// <summary>
        /// Forwards to the flagged overload with kNone. That overload currently has an empty body.
        /// </summary>
        public void Update()
        {
            Update(CellController.UpdateFlags.kNone);
        }
    }
    /// <summary>
    /// Controller for a play-list row: two text cells, name at column 0 and artist at column 1,
    /// with no checkbox, so mCheckBox stays null. Name is overridden to read index 0, because the
    /// base getter reads index 1.
    /// </summary>
    public class SongDataTextRowController : SongDataRowController
    {
        public SongDataTextRowController(TableRow row, TableContainer table, ISongData songData)
        {
            mRow = row;
            mTable = table;
            mSongData = songData;
            List<CellController> controllerList = mRow.CellControllers;
            List<WindowBase> windowList = mRow.CellWindows;

            TableTextController textCntrl = new TableTextController(windowList[0]);
            mTextControl = textCntrl;
            controllerList.Add(textCntrl);
            textCntrl.Entry = mSongData.SongDisplayName;

            textCntrl = new TableTextController(windowList[1]);
            controllerList.Add(textCntrl);
            textCntrl.Entry = mSongData.ArtistName;

            Disabled = false;
        }

        public override string Name
        {
            get
            {
                List<CellController> controllerList = mRow.CellControllers;
                // This indexes directly without a count check, so the row must already have its
                // first controller.
                TableTextController textCntrl = controllerList[0] as TableTextController;
                if (textCntrl != null)
                    return textCntrl.Entry;
                return null;
            }
        }
    }

    public class SetPlayListDialog : ModalDialog
    {
        const string kLayoutName = "Jukebox";
        const int kWinExportID = 1;
        /// <summary>
        /// Static, so it is shared by every instance. Show sets it, the preview uses it as the
        /// sound's source object, and OnEnd resets it to invalid.
        /// </summary>
        static ObjectGuid mObjectGuid = ObjectGuid.InvalidObjectGuid;

        enum ControlIDs : uint
        {
            ButtonOK = 0xA83F6208,
            ButtonUp = 0xC804AC0,
            ButtonDown = 0xC819ED0,
            ButtonPreview = 0xA83F6297,
            ButtonTrash1 = 0xC804AA0,
            ButtonTrash2 = 0xC819EA0,
            ButtonTrash3 = 0xC819EB0,
            ButtonTrash4 = 0xC819EC0,
            ButtonTrash5 = 0xC81BEA0,
            SongListID = 0xC85D360,
            PlayListID = 0xA83F6296,
            Trash1ID = 0xC819EB0,
            CancelButton = 0xA83F6209,
        };

        TableContainer mSongList;
        TableContainer mPlayList;
        List<ISongData> mResult = new List<ISongData>();
        /// <summary>
        /// Handle of the preview sound; 0 means nothing is playing. It is stopped on OK, on Cancel,
        /// and before each new preview.
        /// </summary>
        uint mSongPlaying;

        public List<ISongData> Result
        {
            get { return mResult; }
        }

        /// <summary>
        /// The dialog is disposed when the using block exits, after Result has been read. mResult
        /// is still the list that was returned.
        /// </summary>
        public static List<ISongData> Show(ObjectGuid objGuid, List<ISongData> songList, List<ISongData> currentPlayList)
        {
            // Screen grab in progress, bail
            if (ScreenGrabController.InProgress)
            {
                return null;
            }

            mObjectGuid = objGuid;
            Responder.Instance.HudModel.RestoreUIVisibility();
            using (SetPlayListDialog dialog = new SetPlayListDialog(songList, currentPlayList))
            {
                dialog.StartModal();
                List<ISongData> files = dialog.Result;
                return files;
            }
        }

        public SetPlayListDialog(List<ISongData> songList, List<ISongData> currentPlayList)
            : base(kLayoutName, kWinExportID, true, ModalDialog.PauseMode.PauseSimulator, null)
        {
			// The base class's background darkening is turned off. Darkening is done here with
			// UIManager.DarkenBackground instead, and OnEnd undoes it.
			mEnableBackgroundDarkening = false;

            Button button;

            button = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonOK, true) as Button;
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAccept);

            button = mModalDialogWindow.GetChildByID((uint)ControlIDs.CancelButton, true) as Button;
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCancel);

            // The handler names are crossed. The Up button runs OnPLButtonDown, which swaps the
            // selected row with the one before it. The Down button runs OnPLButtonUp, which swaps
            // it with the one after it.
            button = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonUp, true) as Button;
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPLButtonDown);

            button = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonDown, true) as Button;
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPLButtonUp);

            button = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonPreview, true) as Button;
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnButtonPreview);

            button = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonTrash1, true) as Button;
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDeleteButton);

            mSongList = mModalDialogWindow.GetChildByID((uint)ControlIDs.SongListID, true) as TableContainer;
            mSongList.Sortable = true;

            mPlayList = mModalDialogWindow.GetChildByID((uint)ControlIDs.PlayListID, true) as TableContainer;
            mPlayList.Clear();
            mPlayList.Flush();
            mPlayList.Sortable = false;

            // OkayID and CancelID are later passed to EndDialog by OnAccept and OnCancel.
            OkayID = (uint)ControlIDs.ButtonOK;
            CancelID = (uint)ControlIDs.CancelButton;

            RepopulateGrid(songList);
            // currentPlayList may be null, which leaves the play list empty.
            RepopulatePlayListGrid(currentPlayList);

            UIManager.DarkenBackground(true);

            // Modal state, the override cursor and the save lock are all set here and reversed in
            // OnEnd.
            UIManager.BeginModal(mModalDialogWindow);
            UIManager.SetOverrideCursor(0x5AED100);

            Responder.Instance.OptionsModel.UIDisableSave = true;
        }

        /// <summary>
        /// Reverses the constructor's setup. EndModal is called only if this window is still the
        /// current modal window.
        /// </summary>
        protected override bool OnEnd(uint endID)
        {
            Responder.Instance.OptionsModel.UIDisableSave = false;
            UIManager.DarkenBackground(false);
            Sims3.UI.Hud.BorderTreatmentsController.SetButtonEnabled(true);
            WindowBase winBase = UIManager.GetModalWindow();
            if (winBase == mModalDialogWindow)
            {
                UIManager.EndModal(mModalDialogWindow);
            }
            Sims3.UI.Hud.PieMenu.Hide();
            mObjectGuid = ObjectGuid.InvalidObjectGuid;
            UIManager.SetOverrideCursor(0);

            return base.OnEnd(endID);
        }


        public void OnClickSongList(int index)
        {
            if (index >= 0) // -1 if deselected, >= row if row selected
            {
                TableRow row = mSongList.GetRow(index);
                if (row != null)
                {
                    // The checkbox has already changed by the time this runs. Checked on an
                    // enabled row appends the song to the play list. Any other state removes the
                    // matching play-list row, if one exists.
                    SongDataRowController controller = row.RowController as SongDataRowController;
                    TableCheckboxController checkControl = controller.mCheckBox;
                    if (checkControl.Checked && controller.Disabled == false)
                    {
                        //Add to the playlist
                        TableRow newRow = mPlayList.CreateRow();
                        SongDataTextRowController newController = new SongDataTextRowController(newRow, mPlayList, controller.SongData);
                        newRow.RowController = newController;
                        mPlayList.AddRow(newRow);
                        newController.Disabled = false;
                        // An offset of 0 is used because the new row is already counted in
                        // NumberRows.
                        GrayOutSongs(0);
                    }
                    else
                    {
                        int playIndex = FindRowIndex(controller.SongData);  // Find entry in play list for this song
                        if (playIndex >= 0)
                        {
                            TableRow prow = mPlayList.GetRow(playIndex);
                            if (prow != null)
                            {
                                SongDataTextRowController pController = prow.RowController as SongDataTextRowController;
                                mPlayList.RemoveRowByController(pController);
                                // The row was removed before this call, so NumberRows already
                                // excludes it, and the -1 lowers the count further.
                                GrayOutSongs(-1);
                            }
                        }
                    }
                }
            }

        }

        public void GrayOutSongs(int onRemove)
        {
            // Example: with 4 rows, adding one gives 5 + 0 >= 5, so unchecked rows lock. After a
            // removal that leaves 5 rows, 5 - 1 = 4 < 5, so they unlock.
            bool lockBox = mPlayList.NumberRows + onRemove >= 5;
            for (int pos = 0; pos < mSongList.NumberRows; pos++)
            {
                TableRow row = mSongList.GetRow(pos);
                if (row != null)
                {
                    SongDataRowController controller = row.RowController as SongDataRowController;
                    if (controller != null)
                    {
                        TableCheckboxController checker = controller.mCheckBox;
                        // Only unchecked rows are locked or unlocked. Checked songs stay
                        // clickable, so they can still be unchecked and removed.
                        if (!checker.Checked)
                        {
                            controller.Disabled = lockBox;
                            if (!checker.Checked)
                            {
                                controller.mCheckBox.Enabled = !lockBox;
                            }
                        }
                    }
                }
            }
        }

        //Find a match in the playlist
        public int FindRowIndex(ISongData songData)
        {
            // Linear scan of the play list, returning the first row whose SongFileName matches, or
            // -1 if none does. songData must not be null.
            for (int pos = 0; pos < mPlayList.NumberRows; pos++)
            {
                TableRow row = mPlayList.GetRow(pos);
                if (row != null)
                {
                    SongDataTextRowController controller = row.RowController as SongDataTextRowController;
                    if (controller != null)
                    {
                        if (controller.SongData != null && controller.SongData.SongFileName == songData.SongFileName)
                        {
                            return pos;
                        }
                    }
                }
            }
            return -1;
        }
        //Try to find a match
        public int FindRowIndexOfController(CellController cellController)
        {
            // Finds the song row whose checkbox controller is this exact instance, compared by
            // reference. Returns -1 if there is none.
            for (int pos = 0; pos < mSongList.NumberRows; pos++)
            {
                TableRow row = mSongList.GetRow(pos);
                if (row != null)
                {
                    SongDataRowController controller = row.RowController as SongDataRowController;
                    if (controller != null)
                    {
                        if (controller.SongData != null && controller.mCheckBox == cellController)
                        {
                            return pos;
                        }
                    }
                }
            }
            return -1;
        }
        //Another overload for Removing a matched index at the playlist
        public int FindRowIndexOfController(ISongData songData)
        {
            // Same file-name match as FindRowIndex, but over the song list. OnDeleteButton uses it
            // to uncheck the deleted song's box.
            for (int pos = 0; pos < mSongList.NumberRows; pos++)
            {
                TableRow row = mSongList.GetRow(pos);
                if (row != null)
                {
                    SongDataRowController controller = row.RowController as SongDataRowController;
                    if (controller != null)
                    {
                        if (controller.SongData != null && controller.SongData.SongFileName == songData.SongFileName)
                        {
                            return pos;
                        }
                    }
                }
            }
            return -1;
        }


        public void SongCheckBoxClicked(CellController cellController, bool check)
        {
            // The check argument is not read here. OnClickSongList reads the checkbox state
            // itself.
            int cellIndex = FindRowIndexOfController(cellController);
            if (cellIndex >= 0)
            {
                OnClickSongList(cellIndex);
            }
        }

        void OnSongItemClicked(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            EndDialog((uint)CancelID);
            eventArgs.Handled = true;
        }

        void OnItemDoubleClicked(TableContainer sender, TableRow row)
        {
            // Ends with CancelID. Unlike OnCancel, it does not clear mResult or stop a preview
            // sound.
            EndDialog((uint)CancelID);
        }

        /// <summary>
        /// Copies the play-list songs into mResult in table order, skipping rows with null song
        /// data. It then stops any preview and ends with OkayID.
        /// </summary>
        void OnAccept(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            //Toss everything into the results
            for (int pos = 0; pos < mPlayList.NumberRows; pos++)
            {
                TableRow row = mPlayList.GetRow(pos);
                if (row != null)
                {
                    SongDataTextRowController controller = row.RowController as SongDataTextRowController;
                    if (controller != null)
                    {
                        if(controller.SongData != null)
                            mResult.Add(controller.SongData);
                    }
                }
            }

            // The preview is stopped before the dialog closes, so it does not keep playing
            // afterward.
            if (mSongPlaying != 0)
            {
                Audio.StopSound(mSongPlaying);
                mSongPlaying = 0;
            }
            EndDialog((uint)OkayID);
            eventArgs.Handled = true;
        }

        void OnCancel(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mSongPlaying != 0)
            {
                Audio.StopSound(mSongPlaying);
                mSongPlaying = 0;
            }
            // Clearing mResult makes Show return an empty list, not null, when the user cancels.
            mResult.Clear();
            EndDialog((uint)CancelID);
            eventArgs.Handled = true;
        }

        void OnPLButtonUp(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            int select = mPlayList.SelectedItem;
            // Example: with 3 rows and row 1 selected, rows 1 and 2 are swapped. If the last row
            // is selected, nothing happens.
            if ((select >= 0) && (select < mPlayList.NumberRows - 1))
            {
                List<ISongData> playList = GetPlayList();
                ISongData temp = playList[select];
                playList[select] = playList[select + 1];
                playList[select + 1] = temp;
                // The whole play list is rebuilt from the reordered copy returned by GetPlayList.
                RepopulatePlayListGrid(playList);
            }
        }

        void OnPLButtonDown(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            int select = mPlayList.SelectedItem;
            // If row 0 or nothing (-1) is selected, nothing happens.
            if (select > 0)
            {
                List<ISongData> playList = GetPlayList();
                ISongData temp = playList[select];
                playList[select] = playList[select - 1];
                playList[select - 1] = temp;
                RepopulatePlayListGrid(playList);
            }
        }

        void OnDeleteButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            int select = mPlayList.SelectedItem;
            if(select >= 0)
            {
                TableRow row = mPlayList.GetRow(select);
                if (row != null)
                {
                    SongDataTextRowController controller = row.RowController as SongDataTextRowController;
                    mPlayList.RemoveRowByController(controller);
                    // Finds the same song in the song list by file name and unchecks its box, so
                    // the two lists stay in step.
                    int songIndex = FindRowIndexOfController(controller.SongData);
                    if(songIndex >= 0)
                    {
                        TableRow songrow = mSongList.GetRow(songIndex);
                        if(songrow != null)
                        {
                            SongDataRowController songController = songrow.RowController as SongDataRowController;
                            TableCheckboxController checkControl = songController.mCheckBox;
                            checkControl.Checked = false;
                        }
                    }
                    // The row is already gone, so the -1 offset is applied to the reduced count,
                    // as in OnClickSongList.
                    GrayOutSongs(-1);
                }
            }
        }

        void OnButtonPreview(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The preview plays the song selected in the song list, not the one selected in the
            // play list.
            int select = mSongList.SelectedItem;
            if (select >= 0)
            {
                // Any earlier preview is stopped first, so at most one preview handle is held at a
                // time.
                if (mSongPlaying != 0)
                {
                    Audio.StopSound(mSongPlaying);
                    mSongPlaying = 0;
                }
                TableRow row = mSongList.GetRow(select);
                if (row != null)
                {
                    SongDataRowController controller = row.RowController as SongDataRowController;
                    // The sound is started on the jukebox object passed to Show. Its handle is
                    // kept so it can be stopped later.
                    mSongPlaying = Audio.StartObjectSound(mObjectGuid, controller.SongData.SongFileName, false);
                }
            }
        }


        /// <summary>
        /// Returns a snapshot of the play list in table order. Unlike OnAccept, it keeps null song
        /// data. The reorder handlers swap entries in this snapshot and rebuild the table from it.
        /// </summary>
        public List<ISongData> GetPlayList()
        {
            List<ISongData> files = new List<ISongData>();
            for (int pos = 0; pos < mPlayList.NumberRows; pos++)
            {
                TableRow row = mPlayList.GetRow(pos);
                if (row != null)
                {
                    SongDataTextRowController controller = row.RowController as SongDataTextRowController;
                    if (controller != null)
                    {
                        files.Add(controller.SongData);
                    }
                }
            }
            return files;
        }

        void RepopulateGrid(List<ISongData> songList)
        {
            mSongList.Clear();
            mSongList.Flush();
            mSongList.Sortable = true;
            // songList must not be null, because it is enumerated without a check.
            foreach (ISongData songData in songList)
            {
                TableRow row = mSongList.CreateRow();
                SongDataRowController rowController = new SongDataRowController(row, mSongList, songData);

                TableCheckboxController checkControl = rowController.mCheckBox;
                // Every row's checkbox is routed to the same handler, which finds the row again
                // through its checkbox controller.
                checkControl.CheckboxClicked += SongCheckBoxClicked;

                row.RowController = rowController;
                mSongList.AddRow(row);
                rowController.Disabled = false;
            }
        }

        void RepopulatePlayListGrid(List<ISongData> songList)
        {
            mPlayList.Clear();
            mPlayList.Flush();
            mPlayList.Sortable = false;
            // A null list leaves the play list cleared and empty.
            if (songList == null) return;
            foreach (ISongData songData in songList)
            {
                TableRow row = mPlayList.CreateRow();
                SongDataTextRowController rowController = new SongDataTextRowController(row, mPlayList, songData);

                row.RowController = rowController;
                mPlayList.AddRow(row);
                rowController.Disabled = false;
            }
        }
    }
}
