/*
 * Modal dialog in which the player picks friends; it reports which of its Post, Cancel or Back
 * buttons closed it. Show keeps at most one instance in sDialog and runs it modally. It then reads
 * Result and, for Post, the controller's selection, and clears sDialog. The constructor hooks the
 * three buttons to one handler that ends the dialog with the clicked button's ID, and OnEnd maps
 * that ID to a ReturnResult. The selection itself lives in a CrossroadsFriendPickerController
 * built over the layout's friend window.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Metadata;
using Sims3.UI.Store;
using Sims3.UI.Controller.SocialFeatures;


namespace Sims3.UI.Dialogs
{
    public class CrossroadsFriendPickerDialog : ModalDialog
    {
        /// <summary>
        /// While another dialog is open, returns Cancel with a null list without showing anything;
        /// Cancel and Back also leave the list null.
        /// </summary>
        public static ReturnResult Show(out List<CrossroadsFriendObject> outList)
        {
            outList = null;
            ReturnResult result = ReturnResult.Cancel;
            if (sDialog == null)
            {
                try
                {
                    sDialog = new CrossroadsFriendPickerDialog();
                    sDialog.StartModal();
                    result = sDialog.Result;
                    if (result == ReturnResult.Post)
                    {
                        outList = sDialog.SelectedFriends;
                    }
                }
                finally
                {
                    // Cleared in finally so a later Show can open the dialog again even if the
                    // modal run throws.
                    sDialog = null;
                }
            }
            return result;
        }

        public ReturnResult Result
        {
            get
            {
                return mResult;
            }
        }

        public List<CrossroadsFriendObject> SelectedFriends
        {
            get
            {
                if (mFriendPickerController != null)
                {
                     // Null if the constructor stopped early because the layout window was
                     // missing.
                     return mFriendPickerController.SelectedFriends;
                }
                return null;
            }
        }

        public CrossroadsFriendPickerDialog()
          : base(kLayoutName, kWinExportID,
            true, PauseMode.PauseSimulator, null)
        {
            if (mModalDialogWindow == null)
                return;

             OkayID = (uint)(ControlId.ButtonPost);
             CancelID = (uint)(ControlId.ButtonCancel);
            Button friendButton = mModalDialogWindow.GetChildByID((uint)ControlId.ButtonPost, true) as Button;
            friendButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnButtonClicked);

            friendButton = mModalDialogWindow.GetChildByID((uint)ControlId.ButtonCancel, true) as Button;
            friendButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnButtonClicked);

            // Back goes through the same handler; OnEnd turns its ID into ReturnResult.Back.
            friendButton = mModalDialogWindow.GetChildByID((uint)ControlId.ButtonBack, true) as Button;
            friendButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnButtonClicked);

            mFriendPickerWindow = mModalDialogWindow.GetChildByID((uint)ControlId.FriendWindow, true);
            mFriendPickerController = new CrossroadsFriendPickerController(mFriendPickerWindow.WinHandle, Sims3.SimIFace.SocialFeatures.Accounts.GetID(), null);
            mModalDialogWindow.CenterInParent();
            mModalDialogWindow.Visible = true;
        }

        /// <summary>
        /// Control IDs looked up inside the loaded layout; they are also the end IDs that OnEnd
        /// switches on.
        /// </summary>
        private enum ControlId : uint
        {
            ButtonPost = 1,
            ButtonCancel = 2,
            ButtonBack = 3,
            FriendWindow = 4
        };

        public enum ReturnResult : int
        {
            Post = 0,
            Cancel = 1,
            Back = 2
        };

        private void OnButtonClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            EndDialog(sender.ID);
        }


        protected override bool OnEnd(uint endID)
        {
            switch (endID)
            {
                case (uint)ControlId.ButtonPost:
                    mResult = ReturnResult.Post;
                    break;
                case (uint)ControlId.ButtonCancel:
                    mResult = ReturnResult.Cancel;
                    break;
                case (uint)ControlId.ButtonBack:
                    mResult = ReturnResult.Back;
                    break;

                // Other end IDs leave mResult as it was, which for a new dialog is Post, the
                // enum's zero value.
                default:
                    break;
            }
            return base.OnEnd(endID);
        }

 
   

        private const string kLayoutName = "CrossroadsFriendPickerDialog";
        private const int kWinExportID = 1;

        /// <summary>
        /// Non-null only while Show is running, which is what blocks a second Show.
        /// </summary>
        private static CrossroadsFriendPickerDialog sDialog = null;

        private WindowBase mFriendPickerWindow = null;
        private CrossroadsFriendPickerController mFriendPickerController = null;

        private ReturnResult mResult;
    }
}
