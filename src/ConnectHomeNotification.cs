/*
 * Shows one notification for the player's own account in the shared ConnectedHome window of
 * NotificationManager. Show wires that window's post button, profile-thumbnail button and text box
 * to handlers and loads the account's profile image. Typing enables posting and tells the manager
 * when text appears or vanishes, which holds off or restarts the panel's auto-close timeout.
 * Posting sends the text through HudModel and puts the box back into a disabled placeholder state
 * that the next click clears. Hide detaches everything Show attached, so the two must run in pairs
 * on the same window.
 */
using System;

using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.UI
{
    public class ConnectHomeNotification : Notification
    {
        /// <summary>
        /// Passed to the base constructor as the timeout of every instance of this class.
        /// </summary>
        private static float kTimeout;
		
		/// <summary>
		/// Account ID read once at construction; Show loads this account's profile image with it,
		/// and OnPostClicked sends posts under it.
		/// </summary>
		private long mNucleusID;

        public ConnectHomeNotification()
            : base(kTimeout)
        {
            mNucleusID = Sims3.SimIFace.SocialFeatures.Accounts.GetID();
        }

        public override void Show()
        {
            // With no manager loaded nothing is wired and mNotificationWindow keeps its previous
            // value, but base.Show still runs.
            NotificationManager notificationManager = NotificationManager.Instance;
            if (notificationManager != null)
            {
				// The window belongs to the manager's layout, not to this object, so every handler
				// attached below must be detached again in Hide.
				mNotificationWindow = notificationManager.GetBackground(NotificationManager.Backgrounds.ConnectedHome);

                Button newPostBut = mNotificationWindow.GetChildByID((uint)ControlIDs.kPostButton, true) as Button;
                if (newPostBut != null)
                {
                    newPostBut.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPostClicked);
                }

                // The same variable is reused for the thumbnail button, whose click opens the
                // profile wall through OnAvatarClicked.
                newPostBut = mNotificationWindow.GetChildByID((uint)ControlIDs.kThumbOneBut, true) as Button;
                if (newPostBut != null)
                {
                    newPostBut.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAvatarClicked);
                }
                
                TextEdit textEdit = mNotificationWindow.GetChildByID((uint)ControlIDs.kPostTextEdit, true) as TextEdit;
                // MouseDown clears the placeholder on the first click and then detaches itself;
                // TextChange keeps the post button's enabled state in step with the text.
                textEdit.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnTextEditFirstMouseDown);
                textEdit.TextChange += new UIEventHandler<UITextChangeEventArgs>(OnTextEditFieldChange);

                // Items for Picture
                Window window = mNotificationWindow.GetChildByID((uint)ControlIDs.kThumbOneImage, true) as Window;
                if (window != null)
                {
                    ResourceKey imageKey = Sims3.SimIFace.SocialFeatures.Profile.GetProfileImage(mNucleusID);
                    window.SetImageThumbnail(imageKey, ThumbnailSize.Medium);
                }
            }

            base.Show();
        }

		public override void Hide()
		{
            // Base Hide runs first, then each handler Show attached is removed. Removing a newly
            // built delegate works because C# delegates compare equal by target and method, and
            // removing one that is no longer attached, such as MouseDown after the first click,
            // does nothing.
            base.Hide();

			if (mNotificationWindow != null)
			{
				TextEdit textEdit = mNotificationWindow.GetChildByID((uint)ControlIDs.kPostTextEdit, true) as TextEdit;
				textEdit.MouseDown -= new UIEventHandler<UIMouseEventArgs>(OnTextEditFirstMouseDown);
				textEdit.TextChange -= new UIEventHandler<UITextChangeEventArgs>(OnTextEditFieldChange);

				Button newPostBut = mNotificationWindow.GetChildByID((uint)ControlIDs.kPostButton, true) as Button;
				if (newPostBut != null)
				{
					newPostBut.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnPostClicked);
				}

				newPostBut = mNotificationWindow.GetChildByID((uint)ControlIDs.kThumbOneBut, true) as Button;
				if (newPostBut != null)
				{
					newPostBut.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnAvatarClicked);
				}

				// Dropping the reference makes a second Hide skip this detach block.
				mNotificationWindow = null;
			}
		}

        protected override void Dispose(bool fromDtor)
        {
            // A false fromDtor means an explicit call, so finalization is suppressed before the
            // base releases its own part.
            if (!fromDtor)
                GC.SuppressFinalize(this);

            base.Dispose(fromDtor);
        }

        /// <summary>
        /// Creates and adds the notification to the TNS window.
        /// </summary>
        public static ConnectHomeNotification Create()
        {
            // Returns null when no manager is loaded. The instance is still returned when Add
            // turns it down and disposes it, which happens when the ReceiveConnectTNS option reads
            // zero.
            NotificationManager notificationManager = NotificationManager.Instance;
            if (notificationManager != null)
            {
                ConnectHomeNotification notification = new ConnectHomeNotification();
				notificationManager.Add(notification, Sims3.UI.NotificationManager.TNSCategory.Connected);
                return notification;
            }

            return null;
        }

		private void OnPostClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// The network check runs before the feature-state check here, the reverse of
			// OpenProfile, so an offline player always gets the network dialog.
			if (!Sims3.SimIFace.OnlineFeatures.IsConnectedToInternet())
			{
				SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitle"),
				Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitleMsg"));
				return;
			}

			if (IsValidSocialFeaturesNotificationActionState())
			{
				TextEdit textEdit = mNotificationWindow.GetChildByID((uint)ControlIDs.kPostTextEdit, true) as TextEdit;
				// After a post the box is disabled and holds the placeholder, so clicking Post
				// again sends nothing until the box is clicked and text is typed.
				if (textEdit.Enabled && textEdit.Caption.Length > 0)
				{
					Responder.Instance.HudModel.SendTNSPost(mNucleusID, textEdit.Caption);

					// The box gets a localized placeholder, is disabled, and gets its first-click
					// handler back so the next click empties it; the post button stays disabled
					// until new text arrives.
					textEdit.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:MakeNewPost");
					textEdit.Enabled = false;
					textEdit.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnTextEditFirstMouseDown);
					Button newPostBut = mNotificationWindow.GetChildByID((uint)ControlIDs.kPostButton, true) as Button;
					newPostBut.Enabled = false;
				}
				// Handled is set whether or not anything was sent.
				eventArgs.Handled = true;

				Responder.Instance.HudModel.ShowIGMTutorial();
			}
			else
			{
				SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailableTitle"),
					Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailable"));
			}
		}

        private void OnAvatarClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The profile wall is opened from a one-shot Simulator task, not from inside the click
            // callback.
            Simulator.AddObject(new OneShotFunctionTask(new Function(OpenProfile)));
        }

        private void OpenProfile()
        {
			if (IsValidSocialFeaturesNotificationActionState())
			{
				if (!Sims3.SimIFace.OnlineFeatures.IsConnectedToInternet())
				{
					SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitle"),
					Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitleMsg"));
					return;
				}

				InGameWallController.Show();

				Responder.Instance.HudModel.ShowIGMTutorial();
			}
			else
			{
				SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailableTitle"),
					Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailable"));
			}
        }

        private void OnTextEditFirstMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // This only acts while the box is disabled, which is the placeholder state. It then
            // enables, empties and restyles the box, gives it keyboard focus and detaches itself
            // so later clicks keep the typed text. The tutorial calls below run on every mouse
            // down.
            TextEdit textEdit = sender as TextEdit;
            if (textEdit != null && !textEdit.Enabled)
            {
                textEdit.Enabled = true;
                textEdit.Caption = string.Empty;
                textEdit.TextStyle = 103722498u;

                UIManager.SetFocus(InputContext.kICKeyboard, textEdit);
                textEdit.MouseDown -= new UIEventHandler<UIMouseEventArgs>(OnTextEditFirstMouseDown);
            }

            //new TNS tutorial for TNS-my-Wall
            Responder.Instance.HudModel.ShowIGMTutorial();
            Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.MyWall);
        }

        private void OnTextEditFieldChange(WindowBase sender, UITextChangeEventArgs eventArgs)
        {
            // The manager is told only about transitions. The first character typed while Post is
            // disabled reports typing, which cancels the auto-close timeout, and deleting the last
            // character while Post is enabled reports removal, which restarts it. Typing a and b
            // and then deleting both makes one call of each kind.
            Button newPostBut = mNotificationWindow.GetChildByID((uint)ControlIDs.kPostButton, true) as Button;
            if (sender.Caption.Length > 0)
            {
                if (!newPostBut.Enabled)
                {
                    NotificationManager.Instance.SetKeyboardTypingOccurred();
                }

                newPostBut.Enabled = true;
            }
            else
            {
                if (newPostBut.Enabled)
                {
                    NotificationManager.Instance.SetKeyboardTextRemoved();
                }

                newPostBut.Enabled = false;
            }
        }

        /// <summary>
        /// Child IDs looked up inside the ConnectedHome background window.
        /// </summary>
        private enum ControlIDs : uint
        {
            kThumbOneBut = 0x5,
            kThumbOneImage = 0x6,
            kNoMaskImage = 0x15,
            kPostButton = 0x7,
            kPostTextEdit = 0x8,
        }
    }
}
