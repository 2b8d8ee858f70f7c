/*
 * Builds and drives a timed notification for an incoming passport message, with a reply box. The
 * constructor picks the message text by the message type, then reads the sender's ID, profile name
 * and profile image once. Create registers one with the notification manager. Show fills the
 * NewPost background window, fits it to the text and attaches handlers, and Hide detaches them and
 * restores the saved sizes. Replies go through the HUD model, and the avatar button queues the
 * sender's profile as a one-shot simulator task.
 */
using System;
using Sims3.SimIFace;
using SocialFeatures = Sims3.SimIFace.SocialFeatures;
using Sims3.UI;

namespace Sims3.UI
{
	public class ConnectedPassportMsg : Notification
	{
		/// <summary>
		/// Child-window IDs used by number below: 12 kPostAuthor, 10 kPostText, 8 kPostTextEdit, 7
		/// kPostButton, 11 kViewButton, 5 kThumbOneBut, 20 kCloseButton.
		/// </summary>
		private enum ControlIDs : uint
		{
			kThumbOneBut = 0x5,
			kThumbOneImage,
			kNoMaskImage = 0x15,
			kPostButton = 0x7,
			kPostTextEdit,
			kPostText = 0xA,
			kViewButton,
			kPostAuthor,
			kMemoryThumb,
			kMemoryBG,
			kClickArrow,
			kCloseButton = 0x14
		}

		[Tunable]
		[TunableComment("default timeout for notifications (in seconds)")]
		private static float kDefaultTimeout = 10f;

		[Tunable]
		[TunableComment("Max size of the message window")]
		private static float kMaxSize = 250f;

		private long mNucleusID;

		private long mAuthorID;

		private string mText;

		private string mAuthorName;

		private ResourceKey mImage;

		/// <summary>
		/// Passport message ID; narrowed to int for each passport query and passed whole to
		/// SendTNSPassportMsg.
		/// </summary>
		private long mMsgID;

		/// <summary>
		/// Sizes captured in Show before resizing and restored in Hide.
		/// </summary>
		private Rect mOriginalTextArea;

		private Rect mOriginalBGArea;

		public ConnectedPassportMsg(long msgId) : base(kDefaultTimeout)
		{
			mNucleusID = SocialFeatures.Accounts.GetID();
			mMsgID = msgId;
			// Types 0, 1 and 3 carry a numeric value that the HUD model turns into perform-trick,
			// given-gift or respond-to-show text; any other type uses the message's own text.
			int passportMessageType = SocialFeatures.Passport.GetPassportMessageType((int)msgId);
			if (passportMessageType == 0)
			{
				int passportMessageValue = SocialFeatures.Passport.GetPassportMessageValue((int)msgId);
				mText = Responder.Instance.HudModel.GetPassportPerformTrickText(passportMessageValue);
			}
			else
			{
				if (passportMessageType == 1)
				{
					int passportMessageValue2 = SocialFeatures.Passport.GetPassportMessageValue((int)msgId);
					mText = Responder.Instance.HudModel.GetPassportGivenGiftText(passportMessageValue2);
				}
				else
				{
					if (passportMessageType == 3)
					{
						int passportMessageValue3 = SocialFeatures.Passport.GetPassportMessageValue((int)msgId);
						mText = Responder.Instance.HudModel.GetPassportRespondToShowText(passportMessageValue3);
					}
					else
					{
						mText = SocialFeatures.Passport.GetPassportMessageText((int)msgId);
					}
				}
			}
			// The sender ID drives the name and image shown here and the profile opened from the
			// avatar button.
			mAuthorID = SocialFeatures.Passport.GetPassportMessageSenderId((int)msgId);
			mAuthorName = SocialFeatures.Profile.GetProfileName(mAuthorID);
			mImage = SocialFeatures.Profile.GetProfileImage(mAuthorID);
		}

		public override void Show()
		{
			NotificationManager instance = NotificationManager.Instance;
			if (instance != null)
			{
				mNotificationWindow = instance.GetBackground(NotificationManager.Backgrounds.NewPost);
				Text text = mNotificationWindow.GetChildByID(12u, true) as Text;
				// The author slot shows the sender's name alone, with no localized wrapper.
				text.Caption = mAuthorName;
				text = (mNotificationWindow.GetChildByID(10u, true) as Text);
				text.Caption = mText;
				WindowBase windowBase = mNotificationWindow;
				TextEdit textEdit = mNotificationWindow.GetChildByID(8u, true) as TextEdit;
				// The reply box starts disabled and shows the reply placeholder until its first
				// mouse-down.
				textEdit.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:ReplyBox", new object[0]);
				textEdit.Enabled = false;
				textEdit.Parent.Visible = true;
				textEdit.MouseDown += OnTextEditFirstMouseDown;
				textEdit.TextChange += OnTextEditFieldChange;
				mOriginalTextArea = text.Area;
				mOriginalBGArea = mNotificationWindow.Area;
				// Screen-space gap between the background's bottom-right and the text's
				// bottom-right, measured before AutoSize; its y keeps that gap when the background
				// grows.
				Vector2 bottomMargin = text.Parent.WindowToScreen(text.Area.BottomRight) - windowBase.Parent.WindowToScreen(windowBase.Area.BottomRight);
				text.AutoSize(true);
				// Shrunken text is shifted down by half the lost height: slot 50, text 30 gives
				// (int)(25 - 15) = 10.
				if (text.Area.Height < mOriginalTextArea.Height)
				{
					int centerOffset = (int)(mOriginalTextArea.Height / 2f - text.Area.Height / 2f);
					Vector2 v = new Vector2(0f, (float)centerOffset);
					text.Area = new Rect(text.Area.TopLeft + v, text.Area.BottomRight + v);
				}
				// Taller text makes the background reach the text bottom plus the gap: text bottom
				// 140 and margin y -16 give height 156, width and top-left unchanged.
				if (text.Area.Height > mOriginalTextArea.Height)
				{
					Vector2 v2 = new Vector2(windowBase.Area.Width, text.Area.BottomRight.y);
					v2.y -= bottomMargin.y;
					windowBase.Area = new Rect(windowBase.Area.TopLeft, windowBase.Area.TopLeft + v2);
				}
				// Hides ID 14 (kMemoryBG) and shows the sender's thumbnail in ID 6
				// (kThumbOneImage).
				Window windowBase2 = mNotificationWindow.GetChildByID(14u, true) as Window;
				windowBase2.Visible = false;
				windowBase2 = mNotificationWindow.GetChildByID(6u, true) as Window;
				windowBase2.Visible = true;
				if (windowBase2 != null)
				{
					windowBase2.SetImageThumbnail(mImage, ThumbnailSize.Small);
				}
				Button button = mNotificationWindow.GetChildByID(20u, true) as Button;
				if (button != null)
				{
					button.Click += OnCloseButton;
				}
				button = (mNotificationWindow.GetChildByID(7u, true) as Button);
				if (button != null)
				{
					button.Click += OnCommentClicked;
				}
				button = (mNotificationWindow.GetChildByID(11u, true) as Button);
				if (button != null)
				{
					// The view button is hidden, so no wall handler is attached here or removed in
					// Hide.
					button.Visible = false;
				}
				button = (mNotificationWindow.GetChildByID(5u, true) as Button);
				if (button != null)
				{
					button.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:GoToPlayerProlfile", new object[]
					{
						mAuthorName
					});
					button.Click += OnAvatarClicked;
				}
				Window clickArrow = mNotificationWindow.GetChildByID(15u, true) as Window;
				if (clickArrow != null)
				{
					clickArrow.Visible = true;
				}
			}
			// Runs even when no manager exists, in which case no window was set up.
			base.Show();
		}

		public override void Hide()
		{
			// Removes the handlers Show attached, then puts back the saved text and background
			// areas; mNotificationWindow is cleared last, so repeating Hide does nothing.
			base.Hide();
			if (mNotificationWindow != null)
			{
				Button button = mNotificationWindow.GetChildByID(20u, true) as Button;
				if (button != null)
				{
					button.Click -= OnCloseButton;
				}
				button = (mNotificationWindow.GetChildByID(7u, true) as Button);
				if (button != null)
				{
					button.Click -= OnCommentClicked;
				}
				button = (mNotificationWindow.GetChildByID(5u, true) as Button);
				if (button != null)
				{
					button.Click -= OnAvatarClicked;
				}
				TextEdit textEdit = mNotificationWindow.GetChildByID(8u, true) as TextEdit;
				textEdit.MouseDown -= OnTextEditFirstMouseDown;
				textEdit.TextChange -= OnTextEditFieldChange;
				Text messageText = mNotificationWindow.GetChildByID(10u, true) as Text;
				messageText.Area = mOriginalTextArea;
				mNotificationWindow.Area = mOriginalBGArea;
				mNotificationWindow = null;
			}
		}

		protected override void Dispose(bool fromDtor)
		{
			if (!fromDtor)
			{
				// An explicit dispose suppresses finalization before the base cleanup.
				GC.SuppressFinalize(this);
			}
			base.Dispose(fromDtor);
		}

		/// <summary>
		/// Returns null without building anything when no manager exists; otherwise registers the
		/// notification under the Connected category.
		/// </summary>
		public static ConnectedPassportMsg Create(long msgId)
		{
			NotificationManager instance = NotificationManager.Instance;
			if (instance != null)
			{
				ConnectedPassportMsg connectedPassportMsg = new ConnectedPassportMsg(msgId);
				instance.Add(connectedPassportMsg, NotificationManager.TNSCategory.Connected);
				return connectedPassportMsg;
			}
			return null;
		}

		private void OnCloseButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			CloseNow();
			eventArgs.Handled = true;
		}

		private void OnViewWallClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
		}

		private void OnCommentClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Offline: show a dialog and return with the event unhandled, leaving the notification
			// open.
			if (!OnlineFeatures.IsConnectedToInternet())
			{
				SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitle", new object[0]), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitleMsg", new object[0]));
				return;
			}
			// If the action-state check fails, the click does nothing at all.
			if (IsValidSocialFeaturesNotificationActionState())
			{
				TextEdit textEdit = mNotificationWindow.GetChildByID(8u, true) as TextEdit;
				// Only an activated, non-empty box sends a reply to mMsgID; afterwards the
				// placeholder returns, the box and post button are disabled and the first-click
				// handler is re-attached. Closing follows either way.
				if (textEdit.Enabled && textEdit.Caption.Length != 0)
				{
					Responder.Instance.HudModel.SendTNSPassportMsg(mMsgID, textEdit.Caption);
					textEdit.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:ReplyBox", new object[0]);
					textEdit.Enabled = false;
					textEdit.MouseDown += OnTextEditFirstMouseDown;
					Button button = mNotificationWindow.GetChildByID(7u, true) as Button;
					button.Enabled = false;
				}
				CloseNow();
				eventArgs.Handled = true;
			}
		}

		/// <summary>
		/// The first click on the disabled box enables it, clears the placeholder, sets the edit
		/// style, takes keyboard focus and detaches itself until a reply is sent.
		/// </summary>
		private void OnTextEditFirstMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			TextEdit textEdit = sender as TextEdit;
			if (textEdit != null && !textEdit.Enabled)
			{
				textEdit.Enabled = true;
				textEdit.Caption = string.Empty;
				textEdit.TextStyle = 103722498u;
				UIManager.SetFocus(InputContext.kICKeyboard, textEdit);
				textEdit.MouseDown -= OnTextEditFirstMouseDown;
			}
		}

		/// <summary>
		/// Keeps the post button enabled exactly while the box has text, and tells the manager only
		/// on the empty/non-empty transitions, read from the button's prior state.
		/// </summary>
		private void OnTextEditFieldChange(WindowBase sender, UITextChangeEventArgs eventArgs)
		{
			Button button = mNotificationWindow.GetChildByID(7u, true) as Button;
			if (sender.Caption.Length != 0)
			{
				if (!button.Enabled)
				{
					NotificationManager.Instance.SetKeyboardTypingOccurred();
				}
				button.Enabled = true;
				return;
			}
			if (button.Enabled)
			{
				NotificationManager.Instance.SetKeyboardTextRemoved();
			}
			button.Enabled = false;
		}

		private void OnAvatarClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Opening the profile is deferred to the simulator; the notification stays open.
			Simulator.AddObject(new OneShotFunctionTask(OpenProfile));
		}

		private void OpenProfile()
		{
			// The action-state check comes before the connectivity check, and each failure shows
			// its own dialog.
			if (IsValidSocialFeaturesNotificationActionState())
			{
				if (OnlineFeatures.IsConnectedToInternet())
				{
					InGameWallController.ShowFriendProfile(mAuthorID);
					return;
				}
				SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitle", new object[0]), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitleMsg", new object[0]));
				return;
			}
			else
			{
				SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailableTitle", new object[0]), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailable", new object[0]));
				return;
			}
		}
	}
}
