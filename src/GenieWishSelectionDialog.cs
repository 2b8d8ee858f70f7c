/*
 * Shows a modal list of genie wishes and returns the wish the player picks, or null. Show creates
 * the dialog, blocks in StartModal, and reads Result before the using block disposes it. The
 * constructor loads the layout, hooks the table, accept and close handlers, fills one
 * GenieWishRowController row per wish, centers the window and sorts the table. Selection stores
 * the chosen row index in mWishToMake; Accept or a double-click turns that index into
 * mSelectedWish before EndDialog, while Close ends with a null Result.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.UI.Hud;

namespace Sims3.UI
{
    public class GenieWishSelectionDialog : ModalDialog
    {
        enum ControlID : uint
        {
            CloseButton = 0x03E4E800,
            TraitInventoryTable = 0x03E4E810,
            SimBust = 0x03E4E813,
            AcceptListButton = 0x03E4E822,
            ClearListButton = 0x03E4E823
        }

        /// <summary>
        /// The layout resource name and the window export ID passed to the ModalDialog base.
        /// </summary>
        const string kLayoutName = "HUDGenieWishSelectDialog";
        const Int32 kWinExportID = 1;

        //
        // UI Components
        //
        Button mCloseButton;

        TableContainer mGenieWishTable;
        Button mAcceptListButton;

        /// <summary>
        /// Static, so it is shared by all instances; each constructor replaces it with the list it
        /// is given, and RepopulateGrid reads it.
        /// </summary>
        static List<IGenieWish> mGenieWishDictionary;
        IGenieWish mSelectedWish = null;

        bool mbQuiting = false;

        /// <summary>
        /// The instance currently shown by Show; while it is non-null, Show refuses to open a
        /// second dialog.
        /// </summary>
        static GenieWishSelectionDialog mDialog = null;

        /// <summary>
        /// The using block disposes the dialog after the modal loop returns, and Result is read
        /// inside the block. mDialog is reset afterwards so the next Show can run.
        /// </summary>
        public static IGenieWish Show(List<IGenieWish> wishes)
        {
            if(mDialog == null)
            {
                IGenieWish wishResult = null;
                using (mDialog = new GenieWishSelectionDialog(wishes))
                {
                    mDialog.StartModal();
                    wishResult = mDialog.Result;
                }
                mDialog = null;
                return wishResult;
            }

            // Reached only while another dialog from Show is still open.
            return null;
        }

        static String Localize(String instring)
        {
            return Responder.Instance.LocalizationModel.LocalizeString(instring);
        }

        //
        // Private Variables
        //
        int mWishToMake = -1;

        public GenieWishSelectionDialog(List<IGenieWish> wishes)
            : base(kLayoutName, kWinExportID, true, PauseMode.PauseSimulator, null)
        {
            // If the layout window was not created, nothing is wired and the wish list is not
            // stored.
            if (mModalDialogWindow != null)
            {
                mGenieWishDictionary = wishes;

                mGenieWishTable = mModalDialogWindow.GetChildByID((uint)ControlID.TraitInventoryTable, true) as TableContainer;
                // A value of -1 starts the table with no selected row.
                mGenieWishTable.SelectedItem = -1;
                mGenieWishTable.InternalGrid.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnMouseUp);
                mGenieWishTable.TableChanged += new TableContainer.TableChangedEventHandler(OnTableChanged);
                mGenieWishTable.SelectionChanged += new UIEventHandler<UISelectionChangeEventArgs>(OnSelectionChanged);
                mGenieWishTable.ItemDoubleClicked += new TableContainer.ItemGridItemClickedEventHandler(OnItemDoubleClicked);

                mGenieWishTable.ToolTipUseDefault = false;
                mGenieWishTable.ToolTipStartTime = 0.1f;

                mAcceptListButton = mModalDialogWindow.GetChildByID((uint)ControlID.AcceptListButton, true) as Button;
                mAcceptListButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAcceptClick);

                mCloseButton = mModalDialogWindow.GetChildByID((uint)ControlID.CloseButton, true) as Button;
                mCloseButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnClose);

                // The grid is filled only after mGenieWishDictionary is assigned above, because
                // RepopulateGrid reads it.
                RepopulateGrid();

                //
                // Centers the panel on its parent, raised slightly
                //
                Rect CASWindowArea = mModalDialogWindow.Area;
                Single CASWindowAreaWidth = CASWindowArea.BottomRight.x - CASWindowArea.TopLeft.x;
                Single CASWindowAreaHeight = CASWindowArea.BottomRight.y - CASWindowArea.TopLeft.y;

                Rect desktopRect = mModalDialogWindow.Parent.Area;
                Single desktopWidth = desktopRect.BottomRight.x - desktopRect.TopLeft.x;
                Single desktopHeight = desktopRect.BottomRight.y - desktopRect.TopLeft.y;

                // Centers the dialog in its parent and then raises it 50 units. For example, a
                // 1024x768 parent and a 400x300 dialog give left 312 and top 234-50=184, so the
                // area runs from 312,184 to 712,484.
                Single nLeft = (Single)Math.Round((desktopWidth - CASWindowAreaWidth) / 2.0f);
                Single nTop = (Single)Math.Round((desktopHeight - CASWindowAreaHeight) / 2.0f);

                nTop = nTop - 50f;
                
                CASWindowArea.Set(nLeft, nTop, nLeft + CASWindowAreaWidth, nTop + CASWindowAreaHeight);

                mModalDialogWindow.Area = CASWindowArea;

                // The table is sorted on column 0 once all rows have been added.
                mGenieWishTable.Sort(0);
                mModalDialogWindow.Visible = true;
            }
        }

        //
        // The modal infrastructure requests that the dialog end, not that
        // a command (like Accept, Cancel, etc.) Do not call this
        // function. Use your command functions.
        //
        protected override bool OnEnd(uint controlID)
        {
            //Request for the window to close, not that the dialog
            //will close because of the accept/cancel/etc.
            mCloseButton.Click -= OnClose;
            // Removing the button handlers stops a late click from calling EndDialog again after
            // the dialog has ended.
            mAcceptListButton.Click -= OnAcceptClick;

            return true;
        }

        public IGenieWish Result
        {
            get
            {
                // This stays null unless Accept or a double-click on an enabled wish set it.
                return mSelectedWish;
            }
        }

        
        void RepopulateGrid()
        {
            // The table is cleared and flushed, then one row is added per wish. Each row gets its
            // controller before AddRow, and its Disabled state is set after the row is added.
            mGenieWishTable.Clear();
            mGenieWishTable.Flush();

            foreach (IGenieWish genieWish in mGenieWishDictionary)
            {
                TableRow row = mGenieWishTable.CreateRow();
                GenieWishRowController rowController = new GenieWishRowController(row, mGenieWishTable, genieWish);
                row.RowController = rowController;
                mGenieWishTable.AddRow(row);
                rowController.Disabled = IsWishDisabled(genieWish);
            }
        }

        private bool IsWishDisabled(IGenieWish wish)
        {
            return wish.IsDisabled();
        }

        void OnItemDoubleClicked(TableContainer sender, TableRow row)
        {
            GenieWishRowController rowController = null;
            // A double-click counts only when a row index is selected. A disabled wish sets
            // mSelectedWish back to null, so the dialog stays open.
            if (mWishToMake >= 0 && row != null)
            {
                rowController = row.RowController as GenieWishRowController;
                if (rowController != null)
                {
                    mSelectedWish = rowController.WishItem;
                    if (mSelectedWish.IsDisabled())
                    {
                        //
                        // Disregard this selection as it's disabled!
                        //
                        mSelectedWish = null;
                    }
                }
            }
            if (mSelectedWish != null)
            {
                EndDialog(0);
            }
        }

        void OnMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (mbQuiting == true)
            {
                CloseSound = "ui_lifetime_reward_buy"; // The close sound for the dialog box.
                EndDialog(0);
                eventArgs.Handled = true;
            }
        }

        void OnTableChanged()
        {
            // Any change to the table contents invalidates the stored index and disables Accept
            // until a new selection is made.
            mWishToMake = -1;
            mAcceptListButton.Enabled = false;
        }

        void OnSelectionChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            bool ignoreClick = false;
            // SelectedItem is -1 when nothing is selected. In that case ignoreClick stays false
            // and Accept is enabled, and pressing it ends the dialog with a null Result.
            mWishToMake = mGenieWishTable.SelectedItem;
            if (mWishToMake >= 0)
            {
                TableRow row = mGenieWishTable.GetRow(mWishToMake);
                if (row != null)
                {
                    GenieWishRowController rowController = row.RowController as GenieWishRowController;
                    if (rowController != null)
                    {
                        IGenieWish wish = rowController.WishItem;
                        if (wish.IsDisabled())
                        {
                            ignoreClick = true;
                        }
                    }
                }
            }
            // The click sound plays on every selection change, including on disabled rows.
            Audio.StartSound("ui_tertiary_button");
            if (ignoreClick)
            {
                mAcceptListButton.Enabled = false;
            }
            else
            {
                mAcceptListButton.Enabled = true;
            }
        }

        void OnAcceptClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            GenieWishRowController rowController = null;
            // With no valid row, mSelectedWish is left unchanged, but the dialog still ends below.
            if (mWishToMake >= 0)
            {
                TableRow row = mGenieWishTable.GetRow(mWishToMake);
                if (row != null)
                {
                    rowController = row.RowController as GenieWishRowController;
                    if (rowController != null)
                    {
                        mSelectedWish = rowController.WishItem;
                    }
                }
            }
            EndDialog(0);
        }

        void OnClose(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Close leaves mSelectedWish unset, so Show returns null; marking the event handled
            // stops it from being processed further.
            EndDialog(0);
            eventArgs.Handled = true;
        }
    }
}
