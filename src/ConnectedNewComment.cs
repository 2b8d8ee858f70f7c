/*
 * Builds and drives a timed notification for a new comment on a wall post, with a reply box. The
 * constructor reads the local account ID and the post's first comment (text, author name, author
 * image, author ID) once, so the window shows that snapshot. Create builds one and registers it
 * with the notification manager. Show fills the NewPost background window, fits it to the comment
 * text and attaches button, mouse and text handlers, and Hide detaches them and restores the saved
 * sizes. Clicks close the notification, post a reply through the HUD model, or queue the wall or
 * the author's profile as one-shot simulator tasks.
 */
using System;
using Sims3.SimIFace;
using SocialFeatures = Sims3.SimIFace.SocialFeatures;
using Sims3.UI;

namespace Sims3.UI
{
	public class ConnectedNewComment : Notification
	{
		/// <summary>
		/// Child-window IDs inside the notification background; the code below passes the raw
		/// numbers, e.g. 12 is kPostAuthor, 10 kPostText, 8 kPostTextEdit, 7 kPostButton, 11
		/// kViewButton, 5 kThumbOneBut and 20 kCloseButton.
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

		/// <summary>
		/// Local player's account ID, read once and passed with mPostID to every wall query and to
		/// the reply.
		/// </summary>
		private long mNucleusID;

		private string mText;

		private string mAuthor;

		private ResourceKey mImage;

		private long mAuthorId;

		private long mPostID;

		private long mCommentID;

		/// <summary>
		/// Sizes of the message text and the background before Show resized them; Hide writes them
		/// back.
		/// </summary>
		private Rect mOriginalTextArea;

		private Rect mOriginalBGArea;

		public ConnectedNewComment(long postId) : base(kDefaultTimeout)
		{
			mNucleusID = SocialFeatures.Accounts.GetID();
			mPostID = postId;
			// Takes the comment at index 0 of the post; the four reads below all key on this ID,
			// so they describe that same comment.
			mCommentID = SocialFeatures.Wall.GetCommentXroadsID(mNucleusID, mPostID, 0u);
			mText = SocialFeatures.Wall.GetCommentText(mNucleusID, mPostID, mCommentID);
			mAuthor = SocialFeatures.Wall.GetCommentAuthor(mNucleusID, mPostID, mCommentID);
			mImage = SocialFeatures.Wall.GetCommentAuthorImage(mNucleusID, mPostID, mCommentID);
			mAuthorId = SocialFeatures.Wall.GetCommentNucleusID(mNucleusID, mPostID, mCommentID);
		}

		public override void Show()
		{
			NotificationManager instance = NotificationManager.Instance;
			if (instance != null)
			{
				mNotificationWindow = instance.GetBackground(NotificationManager.Backgrounds.NewPost);
				Text captionText = mNotificationWindow.GetChildByID(12u, true) as Text;
				// Uses the "your post" wording when the post owner's ID equals the local account
				// ID, else the general new-comment wording; both take the author name.
				if (mNucleusID == SocialFeatures.Wall.GetWallPostNucleusID(mNucleusID, mPostID))
				{
					captionText.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Wall/TNS:NewCommentYourPost", new object[]
					{
						mAuthor
					});
				}
				else
				{
					captionText.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Wall/TNS:NewComment", new object[]
					{
						mAuthor
					});
				}
				captionText = (mNotificationWindow.GetChildByID(10u, true) as Text);
				captionText.Caption = mText;
				WindowBase windowBase = mNotificationWindow;
				TextEdit textEdit = mNotificationWindow.GetChildByID(8u, true) as TextEdit;
				textEdit.Enabled = false;
				textEdit.Parent.Visible = true;
				// The reply box starts disabled; its first mouse-down enables it, and the
				// text-change handler then toggles the post button.
				textEdit.MouseDown += OnTextEditFirstMouseDown;
				textEdit.TextChange += OnTextEditFieldChange;
				// Both areas must be saved before AutoSize changes the text, because Hide restores
				// exactly these values.
				mOriginalTextArea = captionText.Area;
				mOriginalBGArea = mNotificationWindow.Area;
				// Screen-space offset from the background's bottom-right to the text's
				// bottom-right, taken before resizing; its y keeps the same gap under the text
				// when the background grows.
				Vector2 bottomMargin = captionText.Parent.WindowToScreen(captionText.Area.BottomRight) - windowBase.Parent.WindowToScreen(windowBase.Area.BottomRight);
				captionText.AutoSize(true);
				// Text shorter than its slot moves down by half the lost height, centring it: slot
				// 60 high, text 20 high gives 30 - 10 = 20.
				if (captionText.Area.Height < mOriginalTextArea.Height)
				{
					int offset = (int)(mOriginalTextArea.Height / 2f - captionText.Area.Height / 2f);
					Vector2 v = new Vector2(0f, (float)offset);
					captionText.Area = new Rect(captionText.Area.TopLeft + v, captionText.Area.BottomRight + v);
				}
				// Text taller than its slot grows the background instead: margin y -20 and a new
				// text bottom at 130 give a height of 130 - (-20) = 150, width and top-left
				// unchanged.
				if (captionText.Area.Height > mOriginalTextArea.Height)
				{
					Vector2 v2 = new Vector2(windowBase.Area.Width, captionText.Area.BottomRight.y);
					v2.y -= bottomMargin.y;
					windowBase.Area = new Rect(windowBase.Area.TopLeft, windowBase.Area.TopLeft + v2);
				}
				// Hides ID 14 (kMemoryBG) and shows the author's thumbnail in ID 6
				// (kThumbOneImage).
				Window windowBase2 = mNotificationWindow.GetChildByID(14u, true) as Window;
				windowBase2.Visible = false;
				windowBase2 = mNotificationWindow.GetChildByID(6u, true) as Window;
				windowBase2.Visible = true;
				windowBase2.SetImageThumbnail(mImage, ThumbnailSize.Small);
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
					button.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:ViewWall", new object[0]);
					button.Click += OnViewWallClicked;
					button.Visible = true;
				}
				button = (mNotificationWindow.GetChildByID(5u, true) as Button);
				if (button != null)
				{
					button.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:GoToPlayerProlfile", new object[]
					{
						mAuthor
					});
					button.Click += OnAvatarClicked;
				}
				Window clickArrow = mNotificationWindow.GetChildByID(15u, true) as Window;
				if (clickArrow != null)
				{
					clickArrow.Visible = true;
				}
			}
			base.Show();
		}

		public override void Hide()
		{
			// Each handler added in Show is removed here; if the manager hands out the same
			// background window again, a missed removal would leave a second handler firing.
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
				button = (mNotificationWindow.GetChildByID(11u, true) as Button);
				if (button != null)
				{
					button.Click -= OnViewWallClicked;
				}
				button = (mNotificationWindow.GetChildByID(5u, true) as Button);
				if (button != null)
				{
					button.Click -= OnAvatarClicked;
				}
				TextEdit textEdit = mNotificationWindow.GetChildByID(8u, true) as TextEdit;
				textEdit.MouseDown -= OnTextEditFirstMouseDown;
				textEdit.TextChange -= OnTextEditFieldChange;
				Text captionText = mNotificationWindow.GetChildByID(10u, true) as Text;
				// Undoes the resizing from Show; clearing mNotificationWindow afterwards makes a
				// repeated Hide skip this block.
				captionText.Area = mOriginalTextArea;
				mNotificationWindow.Area = mOriginalBGArea;
				mNotificationWindow = null;
			}
		}

		protected override void Dispose(bool fromDtor)
		{
			// An explicit dispose no longer needs the finalizer, so it is suppressed before the
			// base cleanup.
			if (!fromDtor)
			{
				GC.SuppressFinalize(this);
			}
			base.Dispose(fromDtor);
		}

		/// <summary>
		/// Returns null and builds nothing when no notification manager exists; otherwise the
		/// notification is registered under the Connected category.
		/// </summary>
		public static ConnectedNewComment Create(long postId)
		{
			NotificationManager instance = NotificationManager.Instance;
			if (instance != null)
			{
				ConnectedNewComment connectedNewComment = new ConnectedNewComment(postId);
				instance.Add(connectedNewComment, NotificationManager.TNSCategory.Connected);
				return connectedNewComment;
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
			// Opening the wall is queued as a one-shot simulator task instead of running inside
			// the click handler, and the notification closes without waiting for it.
			Simulator.AddObject(new OneShotFunctionTask(delegate
			{
				InGameWallController.Show(mPostID);
			}));
			CloseNow();
			eventArgs.Handled = true;
		}

		private void OnCommentClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// When offline, only a dialog is shown; the event stays unhandled and the notification
			// stays open.
			if (!OnlineFeatures.IsConnectedToInternet())
			{
				SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitle", new object[0]), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitleMsg", new object[0]));
				return;
			}
			if (IsValidSocialFeaturesNotificationActionState())
			{
				TextEdit textEdit = mNotificationWindow.GetChildByID(8u, true) as TextEdit;
				// A reply is sent only if the box was activated and holds text; the box then
				// returns to its placeholder, is disabled and re-arms its first-click handler. The
				// notification closes whether or not anything was sent.
				if (textEdit.Enabled && textEdit.Caption.Length != 0)
				{
					Responder.Instance.HudModel.SendTNSComment(mNucleusID, mPostID, textEdit.Caption);
					textEdit.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:AddComment", new object[0]);
					textEdit.Enabled = false;
					textEdit.MouseDown += OnTextEditFirstMouseDown;
					Button button = mNotificationWindow.GetChildByID(7u, true) as Button;
					button.Enabled = false;
				}
				CloseNow();
				eventArgs.Handled = true;
				return;
			}
			// Reached when the game is not in a state that allows social actions.
			SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailableTitle", new object[0]), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailable", new object[0]));
		}

		/// <summary>
		/// Runs once per activation: enables the box, clears the placeholder, applies the editing
		/// text style, takes keyboard focus and detaches itself; OnCommentClicked re-attaches it
		/// after a send.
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
		/// The post button's enabled flag serves as the previous state, so the manager hears of
		/// typing only on the empty-to-text change and of removal only on the change back to empty.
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
			// Defers OpenProfile to a simulator task; unlike the other buttons this leaves the
			// notification open.
			Simulator.AddObject(new OneShotFunctionTask(OpenProfile));
		}

		private void OpenProfile()
		{
			// The action-state check comes before the connectivity check, and each failure shows
			// its own dialog instead of the profile.
			if (IsValidSocialFeaturesNotificationActionState())
			{
				if (OnlineFeatures.IsConnectedToInternet())
				{
					InGameWallController.ShowFriendProfile(mAuthorId);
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
