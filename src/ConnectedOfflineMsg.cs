/*
 * Builds and shows a notification for one of the pending-friend, pending-passport, pending-gift or
 * passport-result events, using the shared "new post" background from NotificationManager. Callers
 * go through Create, which keeps at most one live message for each of the three pending types in a
 * static field; Dispose clears that field again, and CloseStatic closes it from outside. Show
 * fills the captions and button labels, lays the text out and wires the button handlers. Hide
 * unwires the handlers and puts back the layout Show changed. Button actions are queued as
 * one-shot simulator tasks, and each checks IsValidSocialFeaturesNotificationActionState before it
 * opens a screen.
 */
using System;
using Sims3.SimIFace;
using SocialFeatures = Sims3.SimIFace.SocialFeatures;

namespace Sims3.UI
{
	public class ConnectedOfflineMsg : Notification
	{
		
		/// <summary>
		/// Chooses the captions, the image and the click behaviour. Only PendingFriends,
		/// PendingHWAs and PendingGifts are limited to one live instance by Create.
		/// </summary>
		public enum MsgTypes : int
		{
			PendingFriends,
			PendingHWAs,
			PassportComplete,
			PassportExpired,
			PassportRejected,
			PendingGifts
		}

		[Tunable, TunableComment("default timeout for notifications (in seconds)")]
		private static float kDefaultTimeout = 10f;

		[Tunable, TunableComment("Max size of the message window")]
		private static float kMaxSize = 250;

		/// <summary>
		/// Live instance for each pending type, or null. Create sets these, Dispose clears them,
		/// and CloseStatic reads them. PendingHWAs messages are kept in sPendingPassportMsg.
		/// </summary>
		public static ConnectedOfflineMsg	sPendingFriendsMsg = null;
		public static ConnectedOfflineMsg	sPendingGiftsMsg = null;
		public static ConnectedOfflineMsg	sPendingPassportMsg = null;
		
		private long				mNucleusID;
		private string				mAuthor;
		private ResourceKey			mImage;
		/// <summary>
		/// Meaning depends on mMsgType: a count for the pending types, a challenge id for
		/// PassportComplete, and a value cast to PASSPORTSLOT for PassportExpired and
		/// PassportRejected.
		/// </summary>
		private uint				mNumValue;
		private MsgTypes			mMsgType;

		/// <summary>
		/// Captured in Show before autosizing and resizing, so that Hide can restore the post text
		/// and background to their template sizes.
		/// </summary>
		private Rect				mOriginalTextArea;
		private Rect				mOriginalBGArea;

		private enum ControlIDs : uint
		{
			kThumbOneBut = 5,
			kThumbOneImage = 6,
			kNoMaskImage = 21,
			kPostButton = 7,
			kPostTextEdit = 8,
			kPostText = 10,
			kViewButton = 11,
			kPostAuthor = 12,
			kMemoryThumb = 13,
			kMemoryBG = 14,
			kClickArrow = 15,
			kCloseButton = 20
		}

		public ConnectedOfflineMsg(MsgTypes type, uint value)
			: base(kDefaultTimeout)
		{
			mNumValue = value;
			mMsgType = type;
			// The profile image of the current account is the thumbnail for every type except
			// PassportComplete, which shows the challenge image named by value.
			mNucleusID = SocialFeatures.Accounts.GetID();
			mAuthor = SocialFeatures.Profile.GetProfileName(mNucleusID);
			if (type == MsgTypes.PassportComplete)
			{
				mImage = Responder.Instance.PassportModel.GetChallengeImage(value);
			}
			else
			{
				mImage = SocialFeatures.Profile.GetProfileImage(mNucleusID);
			}
		}

		public override void Show()
		{
			NotificationManager notificationManager = NotificationManager.Instance;

			if (notificationManager != null)
			{
				// Title caption keyed by message type; expired and rejected passports share one
				// string and include the sim name from the slot.
				mNotificationWindow = notificationManager.GetBackground(NotificationManager.Backgrounds.NewPost);
				Text title = mNotificationWindow.GetChildByID((uint)ControlIDs.kPostAuthor, true) as Text;

				switch (mMsgType)
				{
					case MsgTypes.PendingFriends:
						title.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:FriendInvites");
						break;
					case MsgTypes.PendingHWAs:
						title.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:PassportMessages");
						break;
					case MsgTypes.PassportComplete:
						title.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:PassportCompleteTNSTitle");
						break;
					case MsgTypes.PassportExpired:
					case MsgTypes.PassportRejected:
						string SimName = SocialFeatures.Passport.GetPassportSimName((PASSPORTSLOT)mNumValue);
						title.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:PassportExpiredOrFailedTitle", SimName);
						break;
					case MsgTypes.PendingGifts:
						title.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:PendingGifts");
						break;
				}

				title = mNotificationWindow.GetChildByID((uint)ControlIDs.kPostText, true) as Text;

				// Body text; for the pending types a value above 1 uses the counted string with
				// mNumValue, while 0 or 1 uses the singular one.
				switch (mMsgType)
				{
					case MsgTypes.PendingFriends:
						if (mNumValue > 1)
						{
							title.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:NumFriendInvites", mNumValue);
						}
						else
						{
							title.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:NumFriendInviteSingle");
						}
						break;
					case MsgTypes.PendingHWAs:
						if (mNumValue > 1)
						{
							title.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:NumPassportMessages", mNumValue);
						}
						else
						{
							title.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:NumPassportMessageSingle");
						}
						break;
					case MsgTypes.PassportComplete:
						// Picks "sent" or "hosted" wording depending on whether the challenge id
						// is outbound.
						if (Responder.Instance.PassportModel.IsChallengeOutbound(mNumValue))
						{
							title.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:PassportSentCompleteTNSDesc");
						}
						else
						{
							title.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:PassportHostedCompleteTNSDesc");
						}
						break;
					case MsgTypes.PassportExpired:
					case MsgTypes.PassportRejected:
						string SimName = SocialFeatures.Passport.GetPassportSimName((PASSPORTSLOT)mNumValue);
						title.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:PassportExpiredOrFailed", SimName);
						break;
					case MsgTypes.PendingGifts:
						if (mNumValue > 1)
						{
							title.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:NumPendingGifts", mNumValue);
						}
						else
						{
							title.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:NumPendingGiftsSingle");
						}
						break;
				}

				WindowBase messagesBG = mNotificationWindow;

				TextEdit tempTextEdit = mNotificationWindow.GetChildByID((uint)ControlIDs.kPostTextEdit, true) as TextEdit;
				// Hides the reply box panel, whose height is removed from the background further
				// down.
				tempTextEdit.Parent.Visible = false;

				mOriginalTextArea = title.Area;
				mOriginalBGArea = mNotificationWindow.Area;

				// Screen-space offset from the background's bottom-right to the text's
				// bottom-right, taken before autosizing; its y part is the bottom margin used when
				// the background must grow.
				Vector2 deltaSize = title.Parent.WindowToScreen(title.Area.BottomRight) - messagesBG.Parent.WindowToScreen(messagesBG.Area.BottomRight);

				title.AutoSize(true);

				// Short text is centred in its original slot: with an original height of 60 and an
				// autosized height of 20, it moves down by 60/2 - 20/2 = 20.
				if (title.Area.Height < mOriginalTextArea.Height)
				{
					int height = (int)(mOriginalTextArea.Height / 2f - (title.Area.Height / 2f));
					Vector2 move = new Vector2(0f, height);
					title.Area = new Rect(title.Area.TopLeft + move, title.Area.BottomRight + move);
				}
				// Tall text stretches the background to the text's new bottom minus deltaSize.y,
				// which keeps the original gap below it. A text bottom of 120 with a gap of 15
				// gives a height of 135.
				if (title.Area.Height > mOriginalTextArea.Height)
				{
					Vector2 resize = new Vector2(mOriginalBGArea.Width, (title.Area.BottomRight.y - deltaSize.y));
					messagesBG.Area = new Rect(messagesBG.Area.TopLeft, (messagesBG.Area.TopLeft + resize));
				}
				// The bottom edge moves up by the hidden reply panel's height in every case, so
				// the empty space it leaves is dropped.
				Vector2 windowSize = new Vector2(messagesBG.Area.BottomRight.x, (messagesBG.Area.BottomRight.y - tempTextEdit.Parent.Area.Height));
				messagesBG.Area = new Rect(messagesBG.Area.TopLeft, windowSize);

				// The same local is reused: the memory background is hidden and the thumbnail
				// image is shown.
				Window arrow = mNotificationWindow.GetChildByID((uint)ControlIDs.kMemoryBG, true) as Window;
				arrow.Visible = false;

				arrow = mNotificationWindow.GetChildByID((uint)ControlIDs.kThumbOneImage, true) as Window;
				arrow.Visible = true;

				// Challenge images are set directly; profile images go through the 64-pixel
				// thumbnail path.
				if (mMsgType == MsgTypes.PassportComplete)
				{
					arrow.SetImage(mImage);
				}
				else
				{
					arrow.SetImageThumbnail(mImage, ThumbnailSize.Thumb64);
				}

				Button closeButton = mNotificationWindow.GetChildByID((uint)ControlIDs.kCloseButton, true) as Button;
				if (closeButton != null)
				{
					closeButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCloseButton);
				}

				Button postButton = mNotificationWindow.GetChildByID((uint)ControlIDs.kPostButton, true) as Button;

				Button viewButton = mNotificationWindow.GetChildByID((uint)ControlIDs.kViewButton, true) as Button;
				if (viewButton != null)
				{
					// PassportComplete, PassportExpired, PassportRejected and PendingHWAs all
					// label the button "view passport"; what it opens is chosen in
					// OnViewWallClicked.
					switch (mMsgType)
					{
						case MsgTypes.PendingFriends:
							viewButton.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:ViewFriends");
							break;
						case MsgTypes.PendingHWAs:
						case MsgTypes.PassportComplete:
						case MsgTypes.PassportExpired:
						case MsgTypes.PassportRejected:
							viewButton.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:ViewPassport");
							break;
						case MsgTypes.PendingGifts:
							viewButton.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:ViewGifts");
							break;
					}
					viewButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnViewWallClicked);
					viewButton.Visible = true;
				}

				Button avatarButton = mNotificationWindow.GetChildByID((uint)ControlIDs.kThumbOneBut, true) as Button;
				if (avatarButton != null)
				{
					if (mMsgType == MsgTypes.PassportComplete)
					{
						// No need to show profile of server / host.
						avatarButton.Enabled = false;
						avatarButton.TooltipText = string.Empty;
					}
					else
					{
						avatarButton.Enabled = true;
						avatarButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:MyProfile");
					}
					avatarButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAvatarClicked);
				}

				Window noMask = mNotificationWindow.GetChildByID((uint)ControlIDs.kClickArrow, true) as Window;
				if (noMask != null)
				{
					// The click arrow follows the avatar button: both are off for
					// PassportComplete, because that thumbnail is not a profile.
					if (mMsgType == MsgTypes.PassportComplete)
					{
						// No need to show profile of server / host.
						noMask.Visible = false;
					}
					else
					{
						noMask.Visible = true;
					}
				}
			}

			base.Show();
		}

		public override void Hide()
		{
			// Handlers are removed with new delegate instances; removal still works because
			// delegates compare equal when they have the same target and method.
			base.Hide();

			if(mNotificationWindow != null)
			{
				Button closeButton = mNotificationWindow.GetChildByID((uint)ControlIDs.kCloseButton, true) as Button;
				if (closeButton != null)
				{
					closeButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnCloseButton);
				}

				Button viewButton = mNotificationWindow.GetChildByID((uint)ControlIDs.kViewButton, true) as Button;
				if (viewButton != null)
				{
					viewButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnViewWallClicked);	
				}

				Button avatarButton = mNotificationWindow.GetChildByID((uint)ControlIDs.kThumbOneBut, true) as Button;
				if (avatarButton != null)
				{
					avatarButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnAvatarClicked);
				}

				Text title = mNotificationWindow.GetChildByID((uint)ControlIDs.kPostText, true) as Text;
				title.Area = mOriginalTextArea;
				mNotificationWindow.Area = mOriginalBGArea;
				// Clearing the window makes a second Hide skip all the cleanup.
				mNotificationWindow = null;
			}
		}

		protected override void Dispose(bool fromDtor)
		{
			// Frees the pending type's slot so that Create can make a new message of that type;
			// the passport-result types hold no slot.
			if (mMsgType == MsgTypes.PendingFriends)
			{
				sPendingFriendsMsg = null;
			}
			else if (mMsgType == MsgTypes.PendingHWAs)
			{
				sPendingPassportMsg = null;
			}
			else if (mMsgType == MsgTypes.PendingGifts)
			{
				sPendingGiftsMsg = null;
			}

			if (!fromDtor)
			{
				GC.SuppressFinalize(this);
			}
			base.Dispose(fromDtor);
		}

		public static ConnectedOfflineMsg Create(MsgTypes type, uint value)
		{
			// Returns null without doing anything while a pending message of the same type is
			// still live, so repeated calls do not stack duplicates.
			if (((type == MsgTypes.PendingFriends) && (sPendingFriendsMsg != null))
				|| ((type == MsgTypes.PendingHWAs) && (sPendingPassportMsg != null))
				|| ((type == MsgTypes.PendingGifts) && (sPendingGiftsMsg != null)))
			{
				return null;
			}

			NotificationManager notificationManager = NotificationManager.Instance;
			
			if (notificationManager != null)
			{
				if (type == MsgTypes.PendingFriends)
				{
					sPendingFriendsMsg = new ConnectedOfflineMsg(type, value);
					notificationManager.Add(sPendingFriendsMsg, NotificationManager.TNSCategory.Connected);

					return sPendingFriendsMsg;
				}
				else if (type == MsgTypes.PendingHWAs)
				{
					sPendingPassportMsg = new ConnectedOfflineMsg(type, value);
					notificationManager.Add(sPendingPassportMsg, NotificationManager.TNSCategory.Connected);
					return sPendingPassportMsg;
				}
				else if (type == MsgTypes.PendingGifts)
				{
					sPendingGiftsMsg = new ConnectedOfflineMsg(type, value);
					notificationManager.Add(sPendingGiftsMsg, NotificationManager.TNSCategory.Connected);
					return sPendingGiftsMsg;
				}
				else
				{
					// Passport-result messages are not tracked, so each call adds another one.
					ConnectedOfflineMsg tempNoti = new ConnectedOfflineMsg(type, value);
					notificationManager.Add(tempNoti, NotificationManager.TNSCategory.Connected);
					return tempNoti;
				}
			}

			return null;
		}

		/// <summary>
		/// Only the three pending types have a tracked instance; for any other type, or when none
		/// is live, nothing happens.
		/// </summary>
		public static void CloseStatic(MsgTypes type)
		{
			if ((type == MsgTypes.PendingFriends) && (sPendingFriendsMsg != null))
			{
				sPendingFriendsMsg.CloseNow();
			}
			else if ((type == MsgTypes.PendingHWAs) && (sPendingPassportMsg != null))
			{
				sPendingPassportMsg.CloseNow();
			}
			else if ((type == MsgTypes.PendingGifts) && ( sPendingGiftsMsg != null))
			{
				sPendingGiftsMsg.CloseNow();
			}
		}

		private void OnCloseButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			CloseNow();
			eventArgs.Handled = true;
		}

		private void OnViewWallClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// When the check passes, the target screen opens later through a queued task and this
			// notification closes now. When it fails, a dialog explains and the notification stays
			// open.
			if (IsValidSocialFeaturesNotificationActionState())
			{
				switch (mMsgType)
				{
					case MsgTypes.PendingFriends:
						Simulator.AddObject(new OneShotFunctionTask(OnFriendButtonClicked));
						break;
					case MsgTypes.PendingHWAs:
					case MsgTypes.PassportExpired:
					case MsgTypes.PassportRejected:
						Simulator.AddObject(new OneShotFunctionTask(PassportBookController.Show));
						break;
					case MsgTypes.PassportComplete:
						// The lambda reads mNumValue as a challenge id when the task runs.
						Simulator.AddObject(new OneShotFunctionTask(delegate ()
							{
								PassportBookController.ShowByChallengeId(mNumValue);
							}));
						break;
					case MsgTypes.PendingGifts:
						Simulator.AddObject(new OneShotFunctionTask(OnGiftButtonClicked));
						break;
				}
				CloseNow();
				eventArgs.Handled = true;
			}
			else
			{
				SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailableTitle"), 
					Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailable"));
			}
			
		}

		private void OnAvatarClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// The state check happens inside OpenProfile, when the task runs and not at click
			// time; the notification is not closed here.
			Simulator.AddObject(new OneShotFunctionTask(OpenProfile));
		}

		private void OpenProfile()
		{
			if (IsValidSocialFeaturesNotificationActionState())
			{
				InGameWallController.Show();
			}
			else
			{
				SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailableTitle"),
					Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailable"));
			}
		}

		private void OnFriendButtonClicked()
		{
			if (IsValidSocialFeaturesNotificationActionState())
			{
				InGameWallController.Show(InGameWallController.InGameWallState.FriendsList);
			}
			else
			{
				SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailableTitle"),
					Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailable"));
			}
		}

		private void OnGiftButtonClicked()
		{
			if (IsValidSocialFeaturesNotificationActionState())
			{
				InGameWallController.Show(InGameWallController.InGameWallState.Gifts);
			}
			else
			{
				SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailableTitle"),
					Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailable"));
			}
		}
	}
}
