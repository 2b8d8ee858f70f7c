/*
 * Shows a modal popup that pauses the simulator, presents a list of received gifts with their
 * sender, and reports whether the player chose Yes or No. The static Show builds the dialog, whose
 * constructor looks up each control by ID and wires both buttons. Init then fills the captions and
 * up to four thumbnails from the gift list, and StartModal blocks until a button is clicked. Both
 * click handlers end the dialog with the same code 0, so mResult is the only thing that tells the
 * two answers apart.
 */
namespace Sims3.UI
{
    using Sims3.SimIFace;
    using System.Collections.Generic;

    public class CarePackageOpenedPopup : ModalDialog
    {
        private Text mBottom;
        private Window mGiftIcon1;
        private Window mGiftIcon2;
        private Window mGiftIcon3;
        private Window mGiftIcon4;
        /// <summary>
        /// Public so Show can read it after StartModal returns; it stays false unless the Yes
        /// button was clicked.
        /// </summary>
        public bool mResult;
        private static string kLayoutName = "CarePackageOpenedPopup";
        private static int kExportID = 1;
        private Button mDecline;
        private Text mGiftLocationText;
        private Text mItemDescription;
        private Text mSenderNameText;
        private Text mSenderMessageText;
        private Button mSend;
        private Text mTop;
 
        public CarePackageOpenedPopup() : base(kLayoutName, kExportID, true, ModalDialog.PauseMode.PauseSimulator, null)
        {
            // Each literal ID equals a member of the ControlID enum below; for example, 230225152
            // is TopText and 230225184 is SendGift.
            this.mTop = base.mModalDialogWindow.GetChildByID(230225152u, true) as Text;
            this.mBottom = base.mModalDialogWindow.GetChildByID(230225168u, true) as Text;
            this.mSend = base.mModalDialogWindow.GetChildByID(230225184u, true) as Button;
            this.mSend.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnSendClicked);
            this.mSend.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/SocialFeatures:Yes", new object[0]);
            this.mDecline = base.mModalDialogWindow.GetChildByID(230225200u, true) as Button;
            this.mDecline.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnDeclineClicked);
            this.mDecline.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/SocialFeatures:No", new object[0]);
            this.mGiftIcon1 = base.mModalDialogWindow.GetChildByID(230296784u, true) as Window;
            this.mGiftIcon2 = base.mModalDialogWindow.GetChildByID(230296785u, true) as Window;
            this.mGiftIcon3 = base.mModalDialogWindow.GetChildByID(230296786u, true) as Window;
            this.mGiftIcon4 = base.mModalDialogWindow.GetChildByID(230296787u, true) as Window;
            this.mSenderNameText = base.mModalDialogWindow.GetChildByID(230734176u, true) as Text;
            this.mSenderMessageText = base.mModalDialogWindow.GetChildByID(230734192u, true) as Text;
            this.mGiftLocationText = base.mModalDialogWindow.GetChildByID(230727472u, true) as Text;
            this.mItemDescription = base.mModalDialogWindow.GetChildByID(232037904u, true) as Text;
        }

        /// <summary>
        /// The system-gift check, sender name and sender message all come from data[0], so the list
        /// needs at least one entry. Every entry adds its name to the description, and only the
        /// first four also get a thumbnail.
        /// </summary>
        public void Init(List<GiftObjectUIData> data)
        {
            // System gifts and gifts from another player get different bottom texts, looked up by
            // the current account ID and the first gift's post ID.
            if (Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostIsSystemGift(Sims3.SimIFace.SocialFeatures.Accounts.GetID(), data[0].mPostID))
            {
                this.mBottom.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/SocialFeatures:MysteryGiftBoxReturnGiftSystem", new object[0]);
            }
            else
            {
                this.mBottom.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/SocialFeatures:MysteryGiftBoxReturnGift", new object[0]);
            }
            // Each of the four slots is filled only when the list is long enough: with two gifts,
            // slots 1 and 2 get images and slots 3 and 4 keep whatever the layout gave them. A
            // slot is also left alone if its drawable is not an ImageDrawable.
            if (data.Count > 0)
            {
                ImageDrawable drawable = this.mGiftIcon1.Drawable as ImageDrawable;
                UIImage uIImageFromThumbnailKey = UIUtils.GetUIImageFromThumbnailKey(data[0].mKey);
                if (drawable != null)
                {
                    drawable.Image = uIImageFromThumbnailKey;
                }
            }
            if (data.Count > 1)
            {
                ImageDrawable drawable2 = this.mGiftIcon2.Drawable as ImageDrawable;
                UIImage uIImageFromThumbnailKey2 = UIUtils.GetUIImageFromThumbnailKey(data[1].mKey);
                if (drawable2 != null)
                {
                    drawable2.Image = uIImageFromThumbnailKey2;
                }
            }
            if (data.Count > 2)
            {
                ImageDrawable drawable3 = this.mGiftIcon3.Drawable as ImageDrawable;
                UIImage image3 = UIUtils.GetUIImageFromThumbnailKey(data[2].mKey);
                if (drawable3 != null)
                {
                    drawable3.Image = image3;
                }
            }
            if (data.Count > 3)
            {
                ImageDrawable drawable4 = this.mGiftIcon4.Drawable as ImageDrawable;
                UIImage image4 = UIUtils.GetUIImageFromThumbnailKey(data[3].mKey);
                if (drawable4 != null)
                {
                    drawable4.Image = image4;
                }
            }
            // When the post is flagged as using the default text, the localized default gift
            // message replaces the sender's own message.
            if (Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostDefaultText(Sims3.SimIFace.SocialFeatures.Accounts.GetID(), data[0].mPostID))
            {
                this.mSenderMessageText.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/OnlineGifting:DefaultGiftMessage", new object[0]);
            }
            else
            {
                this.mSenderMessageText.Caption = data[0].mSenderMessage;
            }
            this.mSenderNameText.Caption = data[0].mSenderName;
            this.mItemDescription.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/OnlineGifting/Popup:PackageDescription", new object[0]);
            // Appends one bulleted line per gift after the header, so gifts named A and B give the
            // header, then "\n• A", then "\n• B". A fifth or later gift appears here even though
            // it has no thumbnail.
            foreach (GiftObjectUIData data2 in data)
            {
                this.mItemDescription.Caption = this.mItemDescription.Caption + "\n• " + data2.mName;
            }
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
        /// Returns false without showing anything while a screen grab is in progress. Otherwise it
        /// plays the gift sound, blocks in StartModal until a button ends the dialog and returns
        /// the stored answer, and the using block disposes the popup afterward.
        /// </summary>
        public static bool Show(List<GiftObjectUIData> data)
        {
            if (ScreenGrabController.InProgress)
            {
                return false;
            }
            using (CarePackageOpenedPopup popup = new CarePackageOpenedPopup())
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
            GiftThumbnail1 = 230296784,
            GiftThumbnail2 = 230296785,
            GiftThumbnail3 = 230296786,
            GiftThumbnail4 = 230296787,
            ItemDescription = 232037904,
            SenderMessage = 230734192,
            SenderName = 230734176,
            SendGift = 230225184,
            TopText = 230225152
        }
    }
}
