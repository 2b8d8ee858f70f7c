/*
 * Lists online-dating messages in a modal, simulator-pausing dialog, where each message can be
 * deleted or, if it allows it, accepted. Show builds the dialog around the caller's list. The
 * constructor wires OK and Cancel and calls PopulateGrid, which builds one entry layout per
 * message and adds it, together with the message, to the grid. Delete removes the message from
 * that same list and rebuilds the whole grid, while accept updates only the clicked entry in
 * place. OK and Cancel both end the dialog with their button ID, and OnEnd lets it close.
 */
using System;
using Sims3.SimIFace;
using System.Collections.Generic;

#pragma warning disable 1591

namespace Sims3.UI.OnlineDating
{
    public class CheckMessagesDialog : ModalDialog
    {
        public static void Show( List<IOnlineDatingMessage> messages )
        {
            // When modal dialogs are disabled, nothing is shown and the messages are left
            // untouched.
            if (ModalDialog.EnableModalDialogs)
            {
                using (CheckMessagesDialog dialog = new CheckMessagesDialog(messages))
                {
                    dialog.StartModal();
                }
            }
        }

        #region Members

        /// <summary>
        /// Values without an initialiser follow the previous one by one. ButtonCancelID and
        /// MessagesGrid therefore sit just after ButtonOkID, and the entry IDs run on in order from
        /// EntryThumbnail.
        /// </summary>
        private enum ControlIDs : int
        {
            ButtonOkID = 0xDFC2500,
            ButtonCancelID,
            MessagesGrid,
            EntryThumbnail = 0xDFC2540,
            EntryBodyText,
            EntryNameText,
            EntryTitleText,
            EntryDeleteButton,
            EntryAcceptedImage,
            EntryAcceptButton
        }

        private const string kLayoutName = "CheckMessagesDialog";

        private const int kWinExportID = 1;

        /// <summary>
        /// This is the same list object the caller passed in, so deletions made here are seen by
        /// the caller.
        /// </summary>
        private List<IOnlineDatingMessage> mMessages;
        private ItemGrid mMessageGrid;

        #endregion Members

        #region CTor

        protected CheckMessagesDialog( List<IOnlineDatingMessage> messages )
            : base( kLayoutName, kWinExportID, true, ModalDialog.PauseMode.PauseSimulator, null )
        {
            if (mModalDialogWindow != null)
            {
                mMessages = messages;
                // Unlike the grid, OK and Cancel are searched only among direct children, and
                // either one may be absent without error.
                Button button = mModalDialogWindow.GetChildByID( (uint)ControlIDs.ButtonOkID, false ) as Button;
                if (button != null)
                {
                    button.Click += new UIEventHandler<UIButtonClickEventArgs>( OnButtonClick );
                }

                button = mModalDialogWindow.GetChildByID( (uint)ControlIDs.ButtonCancelID, false ) as Button;
                if (button != null)
                {
                    button.Click += new UIEventHandler<UIButtonClickEventArgs>( OnButtonClick );
                }

                mMessageGrid = mModalDialogWindow.GetChildByID( (uint)ControlIDs.MessagesGrid, true ) as ItemGrid;

                PopulateGrid();

                mModalDialogWindow.CenterInParent();

                // Registers OK and Cancel as the dialog's accept and cancel controls, and starts
                // with OK selected.
                OkayID = (uint)ControlIDs.ButtonOkID;
                CancelID = (uint)ControlIDs.ButtonCancelID;

                SelectedID = OkayID;
            }
        }

        #endregion CTor

        #region Private Methods

        private void PopulateGrid()
        {
            // Remembers the row just past the visible ones before the grid is cleared, so it can
            // be reselected after rebuilding. For example, first visible item 2 and 4 visible rows
            // give index 6, which is selected only if at least 7 entries remain.
            int index = mMessageGrid.GetFirstVisibleItem() + (int)mMessageGrid.VisibleRows;
            mMessageGrid.SelectedItem = -1;
            mMessageGrid.Clear();

            ResourceKey entryKey = ResourceKey.CreateUILayoutKey( "CheckMessagesDialogEntry", 0x00000000 );
            foreach (IOnlineDatingMessage message in mMessages)
            {
                // A fresh entry layout is loaded for every message, and its export ID reuses
                // kWinExportID.
                Window entry = UIManager.LoadLayout( entryKey ).GetWindowByExportID( kWinExportID ) as Window;

                Window imageWindow = entry.GetChildByID( (uint)ControlIDs.EntryThumbnail, true ) as Window;
                ImageDrawable imageDrawable = imageWindow.Drawable as ImageDrawable;
                if (imageDrawable != null)
                {
                    imageDrawable.Image = UIUtils.GetUIImageFromThumbnailKey( message.ThumbKey );
                    imageWindow.Invalidate();
                }

                Text text;

                text = entry.GetChildByID( (uint)ControlIDs.EntryBodyText, true ) as Text;
                text.Caption = message.LocalizedText;

                text = entry.GetChildByID( (uint)ControlIDs.EntryNameText, true ) as Text;
                text.Caption = message.LocalizedName;

                text = entry.GetChildByID( (uint)ControlIDs.EntryTitleText, true ) as Text;
                text.Caption = message.LocalizedTitle;

                if (message.Accepted)
                {
                    WindowBase acceptedImage = entry.GetChildByID( (uint)ControlIDs.EntryAcceptedImage, true );
                    acceptedImage.Visible = true;
                }

                mMessageGrid.AddItem( new ItemGridCellItem( entry, message ) );

                Button button = (Button)entry.GetChildByID( (uint)ControlIDs.EntryDeleteButton, true );
                button.Tag = message;
                button.Click += new UIEventHandler<UIButtonClickEventArgs>( OnMessageDelete );
                // Forwards wheel events from the entry buttons to the grid, so scrolling still
                // works while the pointer is over them.
                button.MouseWheel += new UIEventHandler<UIMouseEventArgs>( mMessageGrid.OnGridMouseWheel );

                // The accept button is wired and made visible only for acceptable messages; for
                // other messages it keeps its layout state.
                if (message.Acceptable)
                {
                    button = (Button)entry.GetChildByID( (uint)ControlIDs.EntryAcceptButton, true );
                    button.Tag = message;
                    button.Click += new UIEventHandler<UIButtonClickEventArgs>( OnMessageAccept );
                    button.Visible = true;
                    button.MouseWheel += new UIEventHandler<UIMouseEventArgs>( mMessageGrid.OnGridMouseWheel );
                }
            }

            if (index < mMessageGrid.Count)
            {
                mMessageGrid.SelectedItem = index;
                mMessageGrid.ShowSelectedItem( true );
            }
        }

        void OnMessageDelete( WindowBase sender, UIButtonClickEventArgs eventArgs )
        {
            IOnlineDatingMessage message = sender.Tag as IOnlineDatingMessage;
            if (message != null)
            {
                mMessages.Remove( message );
                // The grid is rebuilt from the shortened list rather than removing the single row.
                PopulateGrid();
            }
        }

        void OnMessageAccept( WindowBase sender, UIButtonClickEventArgs eventArgs )
        {
            IOnlineDatingMessage message = sender.Tag as IOnlineDatingMessage;
            if (message != null)
            {
                // Accepting changes the entry in place without a rebuild. The clicked button is
                // hidden, and the stamp in the same entry, found through the button's parent, is
                // shown.
                message.AcceptRequest();
                sender.Visible = false; // hide the accept button

                WindowBase acceptedImage = sender.Parent.GetChildByID( (uint)ControlIDs.EntryAcceptedImage, true ); // show the 'ACCEPTED!' stamp
                acceptedImage.Visible = true;
            }
        }

        private void OnButtonClick( WindowBase sender, UIButtonClickEventArgs eventArgs )
        {
            eventArgs.Handled = true;
            EndDialog( eventArgs.ButtonID );
        }

        #endregion Private Methods

        #region Overrides

        /// <summary>
        /// Returning true lets the dialog close for either end ID with no extra work.
        /// </summary>
        protected override bool OnEnd( uint controlID )
        {
            return true;
        }

        #endregion Overrides

        /// <summary>
        /// Holds the data a message row needs: name, thumbnail, title and body text for display,
        /// plus the flags that decide whether the accept button or the accepted stamp appears.
        /// AcceptRequest is called when the accept button is clicked.
        /// </summary>
        [Persistable]
        public interface IOnlineDatingMessage
        {
            ulong OwnerId { get; }
            string LocalizedName { get; }
            ThumbnailKey ThumbKey { get; }
            string LocalizedTitle { get; }
            string LocalizedText { get; }
            bool Acceptable { get; }
            bool Accepted { get; }
            void AcceptRequest();
        }
    }
}
