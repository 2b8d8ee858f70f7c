/*
 * Builds and shows a toast for one wall post, reading its text, author, author id, type and image
 * from the social wall API in the constructor. Show takes a background window from
 * NotificationManager, sets captions by post type, shows or hides the comment row, resizes the
 * text and background, hooks button handlers, and queues UpdateImage on the simulator to wait for
 * the image download. Hide unhooks those same handlers, restores the saved areas and sets
 * mNotificationWindow to null; UpdateImage and OnTextEditFieldChange check that field before
 * touching the window. Create is the entry point that builds a post and registers it with the
 * manager, and ProcessInitialHWAs uses Create for the first need or passport post it finds.
 */
using System;
using Sims3.UI;
using Sims3.UI.Dialogs;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;

namespace Sims3.UI
{
	public class ConnectedNewPost : global::Sims3.UI.Notification
	{
		/// <summary>
		/// Child window IDs that Show, UpdateImage and Hide look up inside the background with
		/// GetChildByID, so each value must match a child in that layout.
		/// </summary>
		private enum ControlIDs : uint
		{
			kThumbOneBut = 5u,
			kThumbOneImage = 6u, 
			kNoMaskImage = 21u,
			kPostButton = 7u,
			kPostTextEdit = 8u,
			kPostText = 10u,
			kViewButton = 11u,
			kPostAuthor = 12u,
			kMemoryThumb = 13u,
			kMemoryBG = 14u,
			kClickArrow = 15u,
			kCloseButton = 20u,
		}

		/// <summary>
		/// default timeout for notifications (in seconds)
		/// </summary>
		[Tunable, TunableComment("default timeout for notifications (in seconds)")]
		private static float kDefaultTimeout = 10.0f;

		/// <summary>
		/// Max size of the message window
		/// </summary>
		[Tunable, TunableComment("Max size of the message window")]
		static private float kMaxSize = 250.0f;

		/// <summary>
		/// Local account ID, fetched once in the constructor and passed as the first argument to
		/// every Wall and HudModel call for this post.
		/// </summary>
		long mNucleusID;
		string mText;
		string mAuthor;
		/// <summary>
		/// Post image for SIMOLEANMEMORY and GREETING posts and the author's image for all others;
		/// UpdateImage waits on its InstanceId before drawing it.
		/// </summary>
		ResourceKey mImage;
		/// <summary>
		/// Author's account ID, which OpenProfile uses to open that author's profile.
		/// </summary>
		long mAuthorId;
		long mPostID;

		/// <summary>
		/// Captured in Show before AutoSize and the background resizing, so that Hide can put both
		/// windows back to their pre-Show layout.
		/// </summary>
		Rect mOriginalTextArea;
		Rect mOriginalBGArea;

		CROSSROADSWALLPOSTTYPE mPostType;

		public ConnectedNewPost(long postId) : base(kDefaultTimeout)
		{
			this.mNucleusID = Sims3.SimIFace.SocialFeatures.Accounts.GetID();
			mPostID = postId;

			// A GIFT post with the default-text flag set gets a localized message instead of its
			// stored text, and a Dev gift type picks a different string; every other post uses the
			// text stored on the wall.
			if (Sims3.SimIFace.SocialFeatures.Wall.GetWallPostType(mNucleusID, mPostID) == ((uint)CROSSROADSWALLPOSTTYPE.GIFT))
			{
				if (Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostDefaultText(mNucleusID, mPostID))
				{
					if ((CrossRoadsGiftType)Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostGiftType(mNucleusID, mPostID) == CrossRoadsGiftType.Dev)
					{
						this.mText = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/OnlineGifting:DevGiftMesage");					
					}
					else
					{
						this.mText = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/OnlineGifting:DefaultGiftMessage");
					}
				}
				else
				{
					this.mText = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostText(mNucleusID, postId);
				}
			}
			else
			{
				this.mText = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostText(mNucleusID, postId);
			}
			this.mAuthor = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostAuthor(mNucleusID, mPostID);
			this.mAuthorId = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostNucleusID(mNucleusID, mPostID);
			// The type is queried again and cast to the enum; it drives the captions, layout and
			// button choices in Show, the image branch in UpdateImage and the target in
			// OnViewWallClicked.
			this.mPostType = (CROSSROADSWALLPOSTTYPE) Sims3.SimIFace.SocialFeatures.Wall.GetWallPostType(mNucleusID, mPostID);


			// Memory and greeting posts carry their own picture, while every other type shows the
			// author's image.
			switch (mPostType)
			{
				case CROSSROADSWALLPOSTTYPE.SIMOLEANMEMORY:
				case CROSSROADSWALLPOSTTYPE.GREETING:
					this.mImage = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostImage(mNucleusID, mPostID);
					break;
				default:
					this.mImage = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostAuthorImage(mNucleusID, mPostID);
					break;
			}
		}


		public override void Show()
		{
			NotificationManager notificationManager = NotificationManager.Instance;

			// With no manager there is no background to fill, so only the base Show runs and
			// mNotificationWindow is not set here.
			if (notificationManager == null)
			{
				base.Show();
				return;
			}

			mNotificationWindow = notificationManager.GetBackground(NotificationManager.Backgrounds.NewPost);

			Text author = (mNotificationWindow.GetChildByID((uint)ControlIDs.kPostAuthor, true) as Text);
			switch(mPostType)
			{
				case CROSSROADSWALLPOSTTYPE.NEED:
					author.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:NeedsGig", mAuthor);
					break;

				case CROSSROADSWALLPOSTTYPE.SIMOLEANMEMORY:
					author.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Wall/TNS:NewMemory", mAuthor);
				break;

				case CROSSROADSWALLPOSTTYPE.NEED_PERFORMER:
					author.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:NeedsPerformer", mAuthor);
				break;
				
				case CROSSROADSWALLPOSTTYPE.GREETING:
					author.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Wall/TNS:NewHolidayGreetingCard", mAuthor);
				break;

				case CROSSROADSWALLPOSTTYPE.PASSPORT:
					author.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:PassportWaiting", mAuthor);
				break;

				case CROSSROADSWALLPOSTTYPE.GIFT:
					author.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:NewGiftPost", mAuthor);
				break;

				// A post on the player's own wall shows "author -> own persona" unlocalized, and
				// any other post uses the localized NewPost string.
				default:
					// check to see if it is my wall or another wall
					if (Sims3.SimIFace.SocialFeatures.Wall.GetWallPostIsPostToMyWall(mNucleusID, mPostID) == true)
					{
						author.Caption = mAuthor + " -> " + Sims3.SimIFace.SocialFeatures.Profile.GetProfilePersona(mNucleusID);
					}
					else
					{
						author.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Wall/TNS:NewPost", mAuthor);					
					}
				break;
			}
			
			Text text = (mNotificationWindow.GetChildByID((uint)ControlIDs.kPostText, true) as Text);
			text.Caption = mText;

			WindowBase bg = mNotificationWindow;

			TextEdit editText = (mNotificationWindow.GetChildByID((uint)ControlIDs.kPostTextEdit, true) as TextEdit);

			// These four types take no comment, so the whole comment row is hidden; otherwise the
			// box starts disabled with a placeholder, and its first MouseDown enables it.
			if (mPostType == CROSSROADSWALLPOSTTYPE.NEED || mPostType == CROSSROADSWALLPOSTTYPE.NEED_PERFORMER || mPostType == CROSSROADSWALLPOSTTYPE.PASSPORT || mPostType == CROSSROADSWALLPOSTTYPE.GIFT)
			{
				editText.Parent.Visible = false;
			}
			else
			{
				editText.Parent.Visible = true;
				
				editText.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnTextEditFirstMouseDown);
				editText.TextChange += new UIEventHandler<UITextChangeEventArgs>(OnTextEditFieldChange);
				editText.Enabled = false;
				editText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:AddComment");
			}
			
			mOriginalTextArea = text.Area;
			mOriginalBGArea = mNotificationWindow.Area;

			// Screen-space gap between the text's bottom-right and the background's bottom-right,
			// taken before AutoSize so the background can keep that same bottom margin if the text
			// grows.
			Vector2 textBottomRightOffset = text.Parent.WindowToScreen(text.Area.BottomRight) - bg.Parent.WindowToScreen(bg.Area.BottomRight);

			text.AutoSize(true);

			// Shorter text is centred in the original box: an original height of 60 and an
			// autosized height of 20 give a downward shift of 30 - 10 = 20.
			if (text.Area.Height < mOriginalTextArea.Height)
			{
				int verticalShift = (int)(mOriginalTextArea.Height/2.0f - (text.Area.Height / 2.0f));
				Vector2 shift = new Vector2(0, verticalShift);
				text.Area = new Rect(text.Area.TopLeft + shift, text.Area.BottomRight + shift);
			}

			// Taller text pushes the background's bottom to the text's bottom minus the saved
			// offset; with the text bottom at 150 and offset.y of -30, the background becomes 180
			// tall.
			if (text.Area.Height > mOriginalTextArea.Height)
			{
				Vector2 bgBottomRight = new Vector2(bg.Area.Width, text.Area.BottomRight.y);
				bgBottomRight.y -= textBottomRightOffset.y;
				bg.Area = new Rect(bg.Area.TopLeft, bg.Area.TopLeft + bgBottomRight);
			}

			// Runs after any growth above and removes the hidden comment row's height from the
			// background, so a 200-tall background with a 40-tall row ends at 160.
			if (mPostType == CROSSROADSWALLPOSTTYPE.NEED || mPostType == CROSSROADSWALLPOSTTYPE.NEED_PERFORMER || mPostType == CROSSROADSWALLPOSTTYPE.PASSPORT || mPostType == CROSSROADSWALLPOSTTYPE.GIFT)
			{
				Vector2 bgBottomRight = new Vector2(bg.Area.Width, bg.Area.Height);
				bgBottomRight.y -= editText.Parent.Area.Height;
				bg.Area = new Rect(bg.Area.TopLeft, bg.Area.TopLeft + bgBottomRight);
			}

			// The image is set on a separate simulator task because UpdateImage blocks in
			// WaitForDownload until the download finishes.
			Simulator.AddObject(new OneShotFunctionTask(UpdateImage));

			Button closeButton = (mNotificationWindow.GetChildByID((uint)ControlIDs.kCloseButton, true) as Button);
			if (closeButton != null)
			{
				closeButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCloseButton);
			}

			Button button = (mNotificationWindow.GetChildByID((uint)ControlIDs.kPostButton, true) as Button);
			if (button != null)
			{
				button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnCommentClicked);
			}

			button = (mNotificationWindow.GetChildByID((uint)ControlIDs.kViewButton, true) as Button);
			if (button != null)
			{
				// The caption uses the same test as OnViewWallClicked, so the label matches what
				// the button opens: passport when that product flag is installed and the post is
				// need or passport, gifts for GIFT, and the wall otherwise.
				if (GameUtils.IsInstalled((ProductVersion)2048) && (mPostType == CROSSROADSWALLPOSTTYPE.NEED || mPostType == CROSSROADSWALLPOSTTYPE.NEED_PERFORMER || mPostType == CROSSROADSWALLPOSTTYPE.PASSPORT))
				{
					button.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:ViewPassport");
				}
				else if (mPostType == CROSSROADSWALLPOSTTYPE.GIFT)
				{
					button.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:ViewGifts");
				}
				else
				{
					button.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:ViewWall");
				}
				button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnViewWallClicked);
				button.Visible = true;
			}

			button = (mNotificationWindow.GetChildByID((uint)ControlIDs.kThumbOneBut, true) as Button);
			if (button != null)
			{
				button.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/NotificationManager:GoToPlayerProlfile", this.mAuthor);
				button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAvatarClicked);
			}

			Window w = (mNotificationWindow.GetChildByID((uint)ControlIDs.kClickArrow, true) as Window);
			if (w != null)
			{
				w.Visible = true;
			}

			base.Show();

			return;
		}


		/// <summary>
		/// Runs as a simulator task queued by Show and may finish after the toast is gone, hence
		/// the null check after the wait.
		/// </summary>
		private void UpdateImage()
		{
			Sims3.SimIFace.OnlineFeatures.WaitForDownload(this.mImage.InstanceId);

			// The notification may have been hidden while the download was pending.
			if (mNotificationWindow == null)
			{
				return;
			}

			// Memory and greeting posts hide the regular thumbnail and show the full image in the
			// memory frame; all other types do the reverse and use a medium thumbnail.
			switch (mPostType)
			{
				case CROSSROADSWALLPOSTTYPE.SIMOLEANMEMORY:
				case CROSSROADSWALLPOSTTYPE.GREETING:
					Window NoMaskImage = mNotificationWindow.GetChildByID((uint)ControlIDs.kThumbOneImage, true) as Window;
					NoMaskImage.Visible = false;
					NoMaskImage = mNotificationWindow.GetChildByID((uint)ControlIDs.kMemoryBG, true) as Window;
					NoMaskImage.Visible = true;

					Window memImage = mNotificationWindow.GetChildByID(((uint)ControlIDs.kMemoryThumb), true) as Window;
					memImage.SetImage(mImage);
					break;

				default:
				{
					memImage = mNotificationWindow.GetChildByID((uint)ControlIDs.kMemoryBG, true) as Window;
					memImage.Visible = false;
					memImage = mNotificationWindow.GetChildByID((uint)ControlIDs.kThumbOneImage, true) as Window;

					memImage.Visible = true;

					memImage.SetImageThumbnail(mImage, ThumbnailSize.Medium);
				}
					break;
			}
		}

		/// <summary>
		/// Undoes what Show set up; removing a freshly built delegate works because C# delegates
		/// compare equal when their target and method match.
		/// </summary>
		public override void Hide()
		{
			base.Hide();

			if (mNotificationWindow != null)
			{
				Button closeButton = (mNotificationWindow.GetChildByID((uint)ControlIDs.kCloseButton, true) as Button);
				if (closeButton != null)
				{
					closeButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnCloseButton);
				}
				
				Button button = (mNotificationWindow.GetChildByID((uint)ControlIDs.kPostButton, true) as Button);
				if (button != null)
				{
					button.Click -= new UIEventHandler<UIButtonClickEventArgs>(this.OnCommentClicked);
				}

				button = (mNotificationWindow.GetChildByID((uint)ControlIDs.kViewButton, true) as Button);
				if (button != null)
				{
					button.Click -= new UIEventHandler<UIButtonClickEventArgs>(this.OnViewWallClicked);
				}

				button = (mNotificationWindow.GetChildByID((uint)ControlIDs.kThumbOneBut, true) as Button);
				if (button != null)
				{
					button.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnAvatarClicked);
				}

				TextEdit editText = (mNotificationWindow.GetChildByID((uint)ControlIDs.kPostTextEdit, true) as TextEdit);
				editText.MouseDown -= new UIEventHandler<UIMouseEventArgs>(OnTextEditFirstMouseDown);
				editText.TextChange -= new UIEventHandler<UITextChangeEventArgs>(this.OnTextEditFieldChange);

				Text text = (mNotificationWindow.GetChildByID((uint)ControlIDs.kPostText, true) as Text);
				text.Area = mOriginalTextArea;
				mNotificationWindow.Area = mOriginalBGArea;

				// Clearing the window makes a second Hide do nothing, and it makes pending
				// UpdateImage and text-change callbacks return early.
				mNotificationWindow = null;
			}
		}


		/// <summary>
		/// Finalization is suppressed only on the explicit-dispose path; the finalizer path goes
		/// straight to the base.
		/// </summary>
		protected override void Dispose(bool fromDtor)
		{
			if (!fromDtor)
			{
				GC.SuppressFinalize(this);
			}

			base.Dispose(fromDtor);
		}


		/// <summary>
		/// Returns null when there is no NotificationManager; otherwise the post is added under the
		/// Connected category and also registered as a new-post notification.
		/// </summary>
		public static ConnectedNewPost Create(long postId)
		{
			NotificationManager notificationManager = NotificationManager.Instance;
			if (notificationManager == null) return null;

			ConnectedNewPost post = new ConnectedNewPost(postId);
			notificationManager.Add(post, NotificationManager.TNSCategory.Connected);
			notificationManager.AddNewPostNotification(post);

			return post;
		}

		/// <summary>
		/// param is converted to a count, and indices 0 through count-1 are used as post IDs; a
		/// count of zero creates nothing. The first NEED, NEED_PERFORMER or PASSPORT post gets a
		/// notification and the loop stops, so at most one is created. GIFT posts are not matched.
		/// </summary>
		public static void ProcessInitialHWAs(object param)
		{
			uint finalWallPostIndex = System.Convert.ToUInt32(param);
			long nucleusId;

			for (uint i = 0; i < finalWallPostIndex; i++ )
			{
				nucleusId = Sims3.SimIFace.SocialFeatures.Accounts.GetID();

				CROSSROADSWALLPOSTTYPE type = (CROSSROADSWALLPOSTTYPE)Sims3.SimIFace.SocialFeatures.Wall.GetWallPostType(nucleusId, i);
				if (type == CROSSROADSWALLPOSTTYPE.NEED || type == CROSSROADSWALLPOSTTYPE.NEED_PERFORMER || type == CROSSROADSWALLPOSTTYPE.PASSPORT)
				{
					Create(i);
					break;  // Only display the top most NEED
				}
			}
		}

		/// <summary>
		/// Closes the toast at once and marks the click handled.
		/// </summary>
		private void OnCloseButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			base.CloseNow();
			eventArgs.Handled = true;
		}

		/// <summary>
		/// The chosen screen opens on a simulator task, and the toast closes only in that
		/// valid-state branch; otherwise a dialog appears and the toast stays up.
		/// </summary>
		void OnViewWallClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Make sure a feature is enabled before trying to open it
			if (this.IsValidSocialFeaturesNotificationActionState() == true)
			{
				if (GameUtils.IsInstalled((ProductVersion)2048) && (mPostType == CROSSROADSWALLPOSTTYPE.NEED || mPostType == CROSSROADSWALLPOSTTYPE.NEED_PERFORMER || mPostType == CROSSROADSWALLPOSTTYPE.PASSPORT))
				{					
					Simulator.AddObject(new OneShotFunctionTask(PassportBookController.Show));
				}
				else if (mPostType == CROSSROADSWALLPOSTTYPE.GIFT)
				{
					Simulator.AddObject(new OneShotFunctionTask(delegate() { InGameWallController.Show(InGameWallController.InGameWallState.Gifts); }));
				}
				else
				{
					Simulator.AddObject(new OneShotFunctionTask(InGameWallController.Show));
				}

				base.CloseNow();
				eventArgs.Handled = true;
			}
			else
			{
				// Put up a dialog that tells them its not available
				SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailableTitle"), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailable"));
			}
		}

		/// <summary>
		/// When offline, a dialog is shown and the toast stays open with any typed comment. In a
		/// valid state the toast closes whether or not a comment was sent.
		/// </summary>
		void OnCommentClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (!OnlineFeatures.IsConnectedToInternet())
			{
				SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitle"), 
										 Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitleMsg"));
				return;
			}
			else if (this.IsValidSocialFeaturesNotificationActionState() == true)
			{
				TextEdit editText = (mNotificationWindow.GetChildByID((uint)ControlIDs.kPostTextEdit, true) as TextEdit);
				// A disabled box still holds the placeholder, so only text the player typed after
				// the first click is sent; the box is then reset to its disabled placeholder
				// state.
				if (editText.Enabled == true && editText.Caption.Length > 0)
				{
					Responder.Instance.HudModel.SendTNSComment(this.mNucleusID, mPostID, editText.Caption);
					editText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:AddComment");
					editText.Enabled = false;
					editText.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnTextEditFirstMouseDown);
					Button comment = (mNotificationWindow.GetChildByID((uint)ControlIDs.kPostButton, true) as Button);
					comment.Enabled = false;
				}
				base.CloseNow();
				eventArgs.Handled = true;
			}
			else
			{
				// Put up a dialog that tells them its not available
				SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailableTitle"), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailable"));
			}
		}

		/// <summary>
		/// On the first click into the disabled box, it clears the placeholder, enables the box,
		/// applies the typing text style and takes keyboard focus. It then unhooks itself so later
		/// clicks keep the typed text.
		/// </summary>
		private void OnTextEditFirstMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			TextEdit window = sender as TextEdit;

			if (window != null)
			{
				if (window.Enabled == false)
				{
					//Focus window
					window.Enabled = true;
					window.Caption = string.Empty;
					window.TextStyle = 103722498u;
					UIManager.SetFocus(InputContext.kICKeyboard, window);
					window.MouseDown -= new UIEventHandler<UIMouseEventArgs>(OnTextEditFirstMouseDown);
				}
			}
		}

		/// <summary>
		/// Enables the post button only while the box has text. The manager is told only on
		/// changes: the first typed character with the button disabled calls
		/// SetKeyboardTypingOccurred once, and clearing the last character with it enabled calls
		/// SetKeyboardTextRemoved once.
		/// </summary>
		private void OnTextEditFieldChange(WindowBase sender, UITextChangeEventArgs eventArgs)
		{
			if (mNotificationWindow == null)
			{
				return;
			}

			Button button = (mNotificationWindow.GetChildByID((uint)ControlIDs.kPostButton, true) as Button);
			if (sender != null && sender.Caption != null)
			{
				if (sender.Caption.Length > 0)
				{
					if (button.Enabled == false)
					{
						NotificationManager.Instance.SetKeyboardTypingOccurred();
					}

					button.Enabled = true;
				}
				else
				{
					if (button.Enabled == true)
					{
						NotificationManager.Instance.SetKeyboardTextRemoved();
					}

					button.Enabled = false;
				}
			}
		}

		/// <summary>
		/// The profile is opened on a simulator task rather than inside the click handler.
		/// </summary>
		void OnAvatarClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionTask(OpenProfile));
		}

		/// <summary>
		/// Checks the social-features state first, then the connection, and shows a different
		/// dialog for each failure; only when both pass does it open the profile for mAuthorId.
		/// </summary>
		private void OpenProfile()
		{
			// Make sure a feature is enabled before trying to open it
			if (this.IsValidSocialFeaturesNotificationActionState() == true)
			{
				if (OnlineFeatures.IsConnectedToInternet())
				{
					InGameWallController.ShowFriendProfile(this.mAuthorId);
				}
				else
				{
					SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitle"),
											 Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitleMsg"));
				}
			}
			else
			{
				// Put up a dialog that tells them its not available
				SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailableTitle"), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:FeatureNotAvailable"));
			}
		}
	}
}
