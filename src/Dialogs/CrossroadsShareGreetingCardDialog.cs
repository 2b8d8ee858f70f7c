/*
 * Modal dialog that lets the player share a greeting card, either on their own wall with optional
 * Facebook and Twitter posting, or to chosen friends. Show runs at most one instance at a time and
 * returns whether the dialog ended through the accept button. Accept goes through LoginDialog to
 * ShareTask, which copies the edited title and description onto the card and checks login and
 * product registration. It then either queues the friend picker or shares with flags built from
 * the checked networks. The InitNameText, InitDescriptionText and InitImageThumbnail overrides
 * fill the controls from the card.
 */
using System.Collections.Generic;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.SocialFeatures;
using Sims3.UI.Controller.SocialFeatures;


namespace Sims3.UI.Dialogs
{
    public class CrossroadsShareGreetingCardDialog : ShareImageDialogBase
    {
        /// <summary>
        /// Layout control IDs; the overridden ControlId properties and Init use the same values.
        /// </summary>
        private enum ControlId
        {
            ButtonAccept = 2,
            ButtonCancel = 3,
            TextName = 0x0AE15650,
            TextDescription = 0x0AE15630,
            CheckTwitter = 0x0CC67570,
            CheckFacebook = 0x0CC67560,
            ImageThumbnail = 0x0AE15660,
            RadioMyWall = 0x0DAD3E80,
            RadioFriendsWall = 0x0DAD3EA0,
            FacebookIcon = 4,
            TwitterIcon = 5
        }

        private const string kLayoutName = "CrossroadsShareGreetingCardDialog";

        private const int kWinExportId = 2;

        private Button mRadioButtonMyWall;

        private Button mRadioButtonFriendsWall;

        private TextEdit mTitleText;

        private TextEdit mDescriptionText;

        private IGreetingCard mGreetingCard;

        /// <summary>
        /// Non-null only while the modal loop in Show is running.
        /// </summary>
        private static CrossroadsShareGreetingCardDialog sDialog = null;

        private bool mResult = false;

        public bool Result => mResult;

        protected override uint ControlIdButtonAccept => 2u;

        protected override uint ControlIdButtonCancel => 3u;

        protected override uint ControlIdFacebookCheck => 0x0CC67560u;

        protected override uint ControlIdTwitterCheck => 0x0CC67570u;

        protected override uint ControlIdNameText => 0x0AE15650u;

        protected override uint ControlIdDescriptionText => 0x0AE15630u;

        protected override uint ControlIdThumbnailImage => 0x0AE15660u;

        protected override uint ControlIdFacebookIcon => 4u;

        protected override uint ControlIdTwitterIcon => 5u;

        public static bool Show(IGreetingCard greetingCard)
        {
            // A call made while a dialog is already open returns false without showing another;
            // the finally block clears sDialog even if construction or the modal loop throws.
            bool result = false;
            if (sDialog == null)
            {
                try
                {
                    sDialog = new CrossroadsShareGreetingCardDialog(greetingCard);
                    sDialog.StartModal();
                    result = sDialog.Result;
                }
                finally
                {
                    sDialog = null;
                }
            }
            return result;
        }

        public CrossroadsShareGreetingCardDialog(IGreetingCard greetingCard)
            : base("CrossroadsShareGreetingCardDialog", 2)
        {
            mGreetingCard = greetingCard;
            Init();
        }

        protected override void Init()
        {
            base.Init();
            mRadioButtonMyWall = mModalDialogWindow.GetChildByID(0x0DAD3E80u, true) as Button;
            // My wall starts selected and friends wall unselected; both buttons share
            // OnClickRadioButton.
            mRadioButtonMyWall.Selected = true;
            mRadioButtonMyWall.Click += OnClickRadioButton;
            mTitleText = (mModalDialogWindow.GetChildByID(0x0AE15650u, true) as TextEdit);
            mDescriptionText = (mModalDialogWindow.GetChildByID(0x0AE15630u, true) as TextEdit);
            mRadioButtonFriendsWall = (mModalDialogWindow.GetChildByID(0x0DAD3EA0u, true) as Button);
            mRadioButtonFriendsWall.Selected = false;
            mRadioButtonFriendsWall.Click += OnClickRadioButton;
        }

        protected override bool OnEnd(uint endID)
        {
            // Only endID 2, the accept button ID, counts as success, and only then is the success
            // message shown before the base handling.
            mResult = (endID == 2);
            if (mResult)
            {
                ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
                SimpleMessageDialog.Show(localizationModel.LocalizeString("SocialFeaturesLogin:ShareFBTwitterSuccessTitle"), localizationModel.LocalizeString("SocialFeaturesLogin:ShareGreetingCardSuccessMsg"));
            }
            return base.OnEnd(endID);
        }

        public void ShareTask()
        {
            mGreetingCard.Title = mTitleText.Caption;
            mGreetingCard.Description = mDescriptionText.Caption;
            // A logged-in user with no registered product gets one message and a user who is not
            // logged in gets another; both cases stop here and leave the dialog open.
            bool isLoggedIn = SocialFeaturesUIManager.IsLoggedIn();
            if (isLoggedIn)
            {
                long iD = Accounts.GetID();
                Profile.RefreshProfile(iD, 10u, 10u);
                if (!Profile.HasRegisteredProduct(iD))
                {
                    SimpleMessageDialog.Show(string.Empty, Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:NoRegisteredGames"));
                    return;
                }
            }
            if (!isLoggedIn)
            {
                SimpleMessageDialog.Show(string.Empty, Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/ShareGreetingCard:NotLoggedIn"));
                return;
            }
            // The friends wall path hands off to the friend picker on a simulator one-shot task,
            // which ends the dialog itself.
            if (mRadioButtonFriendsWall.Selected)
            {
                Simulator.AddObject(new OneShotFunctionTask(new Function(ShowFriendPickerDialog)));
                return;
            }
            // Flags start at 5. Value 2 is added only if Facebook is checked, its confirmation is
            // accepted and the credential prompt succeeds, and value 8 likewise for Twitter. For
            // example, Facebook confirmed with Twitter unchecked gives 7.
            uint shareFlags = 5u;
            if (FacebookButtonChecked && AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/ShareGreetingCard:FacebookShareConfirmation")) && InGameBrowser.PromptForFacebookCredentialsIfNeeded())
            {
                shareFlags |= 2u;
            }
            if (TwitterButtonChecked && AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/ShareGreetingCard:TwitterShareConfirmation")) && InGameBrowser.PromptForTwitterCredentialsIfNeeded())
            {
                shareFlags |= 8u;
            }
            OnlineFeatures.ShareHolidayGreetingCard(shareFlags, mGreetingCard.GetShareableItem(null));
            EndDialog(ControlIdButtonAccept);
        }

        protected override void OnClickAcceptButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            LoginDialog.PromptIfSuccessCall(new Function(ShareTask));
        }

        private void ShowFriendPickerDialog()
        {
            List<CrossroadsFriendObject> friends;
            CrossroadsFriendPickerDialog.ReturnResult returnResult = CrossroadsFriendPickerDialog.Show(out friends);
            switch (returnResult)
            {
                // Post with a non-empty list shares to those friends with flags 5 and ends as
                // accepted, while an empty or null list leaves the dialog open. Cancel ends it as
                // cancelled, and any other result does nothing.
                case CrossroadsFriendPickerDialog.ReturnResult.Post:
                    if (friends != null && friends.Count == 0)
                    {
                        break;
                    }
                    if (friends != null)
                    {
                        OnlineFeatures.ShareHolidayGreetingCard(5u, mGreetingCard.GetShareableItem(friends));
                        EndDialog(ControlIdButtonAccept);
                    }
                    break;
                case CrossroadsFriendPickerDialog.ReturnResult.Cancel:
                    EndDialog(ControlIdButtonCancel);
                    break;
            }
        }

        protected override void OnClickEndButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Ends with the clicked button's ID, so OnEnd sets Result only for the accept button.
            EndDialog(sender.ID);
        }

        private void OnClickRadioButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // My wall enables the Facebook and Twitter checks and friends wall disables them,
            // since the friend share path always uses flags 5.
            switch (sender.ID)
            {
                case 0x0DAD3E80u:
                    ButtonFacebook.Enabled = true;
                    ButtonTwitter.Enabled = true;
                    break;
                case 0x0DAD3EA0u:
                    ButtonFacebook.Enabled = false;
                    ButtonTwitter.Enabled = false;
                    break;
            }
        }

        protected override void InitNameText()
        {
            TextEditName.Caption = mGreetingCard.Title;
        }

        protected override void InitDescriptionText()
        {
            TextEditDescription.Caption = mGreetingCard.Description;
        }

        protected override void InitImageThumbnail()
        {
            // Keeps the left, top and right edges and sets the bottom to the top plus the width,
            // which makes the area square, then loads the card picture as the normal-state image.
            float x = ButtonImageThumbnail.PhysicalArea.TopLeft.y;
            float x2 = ButtonImageThumbnail.PhysicalArea.TopLeft.x;
            float bottom = x + ButtonImageThumbnail.PhysicalArea.Width;
            float right = ButtonImageThumbnail.PhysicalArea.BottomRight.x;
            Rect area = new Rect(x2, x, right, bottom);
            ButtonImageThumbnail.Area = area;
            ((StdDrawable)ButtonImageThumbnail.Drawable)[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(mGreetingCard.PictureKey);
            ButtonImageThumbnail.Invalidate();
        }

    }
}
