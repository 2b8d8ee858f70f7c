/*
 * Shows a modal popup that pauses the simulator for a single received gift and returns whether the
 * player chose Yes or No. Show constructs the popup, and the constructor finds controls by the IDs
 * listed in ControlID and wires both buttons. Init fills each caption and the thumbnail from one
 * GiftObjectUIData, and StartModal blocks until a click handler stores mResult and ends the dialog
 * with code 0.
 */
namespace Sims3.UI
{
    using Sims3.SimIFace;

    public class MysteryGiftOpenedPopup : ModalDialog
    {
        private Text mBottom;
        private Window mGiftIcon;
        /// <summary>
        /// Read by Show after the modal loop; true only after the Yes button is clicked.
        /// </summary>
        public bool mResult;
        private static string kLayoutName = "MysteryGiftOpenedPopup";
        private static int kExportID = 1;
        private Button mDecline;
        private Text mGiftLocationText;
        private Text mItemDescription;
        private Text mSenderMessageText;
        private Text mSenderNameText;
        private Button mSend;
        private Text mTop;

        public MysteryGiftOpenedPopup() : base(kLayoutName, kExportID, true, ModalDialog.PauseMode.PauseSimulator, null)
        {
            // The literal IDs match the ControlID enum; for example, 230296784 is GiftThumbnail
            // and 232037904 is ItemDescription.
            this.mTop = base.mModalDialogWindow.GetChildByID(230225152u, true) as Text;
            this.mBottom = base.mModalDialogWindow.GetChildByID(230225168u, true) as Text;
            this.mSend = base.mModalDialogWindow.GetChildByID(230225184u, true) as Button;
            this.mSend.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnSendClicked);
            this.mSend.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/SocialFeatures:Yes", new object[0]);
            this.mDecline = base.mModalDialogWindow.GetChildByID(230225200u, true) as Button;
            this.mDecline.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnDeclineClicked);
            this.mDecline.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/SocialFeatures:No", new object[0]);
            this.mGiftIcon = base.mModalDialogWindow.GetChildByID(230296784u, true) as Window;
            this.mSenderNameText = base.mModalDialogWindow.GetChildByID(230734176u, true) as Text;
            this.mSenderMessageText = base.mModalDialogWindow.GetChildByID(230734192u, true) as Text;
            this.mGiftLocationText = base.mModalDialogWindow.GetChildByID(230727472u, true) as Text;
            this.mItemDescription = base.mModalDialogWindow.GetChildByID(232037904u, true) as Text;
        }

        /// <summary>
        /// All captions come from this one gift, including the location and item description, which
        /// are copied straight from the data.
        /// </summary>
        public void Init(GiftObjectUIData data)
        {
            // Potions get their own heading string; both variants pass the gift name as the only
            // format argument.
            if (data.mIsPotion)
            {
                this.mTop.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/SocialFeatures:MysteryGiftBoxPotionGrantedSpecialCase", new object[] { data.mName });
            }
            else
            {
                this.mTop.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/SocialFeatures:MysteryGiftBoxItemGranted", new object[] { data.mName });
            }
            // System gifts and gifts from another player get different bottom texts, decided by
            // the wall entry for the current account and this gift's post ID.
            if (Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostIsSystemGift(Sims3.SimIFace.SocialFeatures.Accounts.GetID(), data.mPostID))
            {
                this.mBottom.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/SocialFeatures:MysteryGiftBoxReturnGiftSystem", new object[0]);
            }
            else
            {
                this.mBottom.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/SocialFeatures:MysteryGiftBoxReturnGift", new object[0]);
            }
            // The thumbnail is applied only when the icon's drawable is an ImageDrawable;
            // otherwise the layout's image stays.
            ImageDrawable drawable = this.mGiftIcon.Drawable as ImageDrawable;
            UIImage uIImageFromThumbnailKey = UIUtils.GetUIImageFromThumbnailKey(data.mKey);
            if (drawable != null)
            {
                drawable.Image = uIImageFromThumbnailKey;
            }
            // A post flagged for default text shows the localized default message instead of the
            // sender's own text.
            if (Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostDefaultText(Sims3.SimIFace.SocialFeatures.Accounts.GetID(), data.mPostID))
            {
                this.mSenderMessageText.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/OnlineGifting:DefaultGiftMessage", new object[0]);
            }
            else
            {
                this.mSenderMessageText.Caption = data.mSenderMessage;
            }
            this.mSenderNameText.Caption = data.mSenderName;
            this.mGiftLocationText.Caption = data.mGiftLocation;
            this.mItemDescription.Caption = data.mItemDescription;
        }

        private void OnDeclineClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            this.mResult = false;
            base.EndDialog(0u);
        }

        private void OnSendClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            this.mResult = true;
            base.EndDialog(0u);
        }

        /// <summary>
        /// During a screen grab it returns false without showing the popup. Otherwise it plays the
        /// gift sound, runs the modal loop and returns mResult, disposing the popup when the using
        /// block exits.
        /// </summary>
        public static bool Show(GiftObjectUIData data)
        {
            if (ScreenGrabController.InProgress)
            {
                return false;
            }
            using (MysteryGiftOpenedPopup popup = new MysteryGiftOpenedPopup())
            {
                popup.Init(data);
                Audio.StartSound("sting_ep7_passport_gift");
                popup.StartModal(true);
                return popup.mResult;
            }
        }

        private enum ControlID
        {
            BottomText = 230225168,
            DeclineGift = 230225200,
            GiftLocation = 230727472,
            GiftThumbnail = 230296784,
            ItemDescription = 232037904,
            SenderMessage = 230734192,
            SenderName = 230734176,
            SendGift = 230225184,
            TopText = 230225152
        }
    }
}
