/*
 * Runs a smartphone blog screen as a small state machine. mBlogUIState picks one of five layouts,
 * and UpdateBlogUI shows, hides and fills controls for that layout from the IBlogAppModel. The
 * constructor picks the starting state from whether the sim already has a blog. SetupControls must
 * find and wire every control before UpdateBlogUI first reads them. Most button handlers queue a
 * OneShotFunctionTask that changes the state and calls UpdateBlogUI again. The photo viewer walks
 * mBlogPhotos with mCurrentPhotoIndex, switches between portrait and landscape views through a
 * rotate effect that OnRotateFinished completes, and pushes edited captions to the model when
 * leaving a photo.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
	/// <summary>
	/// Keeps the sim's guid, the model reference and every looked-up control in fields, so all
	/// handlers read and write the same shared state; only one screen state is active at a time.
	/// </summary>
	public class BlogAppDialog : SmartphoneDialogBase
	{
		/// <summary>
		/// OnTick multiplies this speed by kTickerUpdateInterval to get the step for one update: 70
		/// × 0.04 = 2.8 pixels.
		/// </summary>
		[Tunable, TunableComment("Float : Speed to move the blog ticker text.")]
		private static float kTickerTextRate = 70f; // pixels per second.
		/// <summary>
		/// OnTick moves the ticker only when mTickCount is a multiple of this value. With 1, every
		/// tick moves it; with 3, only one tick in three would. It is used as a modulus, so a value
		/// of zero would throw a DivideByZeroException.
		/// </summary>
		[Tunable, TunableComment("Number of ticks per update of ticker text")]
		private static int kNumTicksPerUpdateOfTarget = 1; 
		
		/// <summary>
		/// Child window IDs passed to GetChildByID after a cast to uint. Each value must match a
		/// control in the loaded layout, because every lookup result goes through an as-cast to the
		/// expected control type.
		/// </summary>
		private enum ControlIDs
		{
			MakeNewBlogButton = 241806176,
			BlogBackgroundWindow = 241806177,
			FollowersText = 241806178,
			BlogTitleText = 241806179,
			BlogThemeText = 241806180,
			BlogIcon = 241806181,
			BlogRatingFillController = 241806182,
			CreateNewPostButton = 241806183,
			ChangeThemeButton = 241806184,
			ViewPhotosButton = 241806185,
			RecentPost1Text = 241806186,
			RecentPost2Text = 241806187,
			RecentPost3Text = 241806188,
			BlogTypeText = 241806189,
			BlogTypeCombobox = 241806190,
			CreateThisBlogButton = 241806191,
			UploadPhotosButton = 245240992,
			PortraitPhotoView = 243970496,
			LandscapePhotoView = 243970497,
			PhotoImageWindow =243971200,
			PreviousPhotoButton = 243971201,
			NextPhotoButton = 243971202,
			FollowersLikedText = 243971203,
			ReturnToBlogButton = 243971204,
			Post1ThumbsUp = 245242736,
			Post1ThumbsDown = 245242752,
			Post1ThumbsNeutral = 249657904,
			Post1Text = 245242768,
			Post2ThumbsUp = 245251184,
			Post2ThumbsDown = 245251200,
			Post2ThumbsNeutral = 249657936,
			Post2Text = 245251216,
			Post3ThumbsUp = 245251232,
			Post3ThumbsDown = 245251248,
			Post3ThumbsNeutral = 249657952,
			Post3Text = 245251264,
			LooseFollowersText = 245323904,
			PhotoDeleteButton = 245358976,
			PhotoCaptionTextEdit = 245358992,
			LandscapePhotoCaptionTextEdit = 250614896,
			PostToBlogButton = 245502736,
			ChangeBlogNameTextEdit =245503136,
			TickerText = 245778928,
			AcceptBuyOutButton = 245870096,
			CrackedOverlay = 1,
			BlogTypeBackground = 248535792,
			ChangeThisBlogButton = 248547568,
			FollowersTooltipWindow = 248806832
		}

		/// <summary>
		/// Screen layouts the dialog can show. UpdateBlogUI has one case for each value, and OnTick
		/// and OnRotateFinished also branch on the current one.
		/// </summary>
		private enum BlogUIStates : uint
		{
			MakeNewButton = 0,
			CreateBlogType = 1,
			DisplayBlog = 2,
			ViewPhotos = 3,
			SetPostName = 4
		}

		private const string sLocalizationKey = "UI/Caption/BlogApp";

		/// <summary>
		/// Starts at MakeNewButton. The constructor sets DisplayBlog when the sim already has a
		/// blog, and each task method or handler sets the state before calling UpdateBlogUI.
		/// </summary>
		private BlogAppDialog.BlogUIStates mBlogUIState = BlogAppDialog.BlogUIStates.MakeNewButton;
		private ObjectGuid mSimGuid;
		IBlogAppModel mBlogModel= null;
		/// <summary>
		/// Local copy of the blog's photos. It is replaced from the model in the constructor and on
		/// every theme selection change, and the viewer indexes into it with mCurrentPhotoIndex.
		/// </summary>
		private List<BlogPhotoInfo> mBlogPhotos = new List<BlogPhotoInfo>();
		/// <summary>
		/// Index of the photo shown in the viewer. It is reset to 0 on entering ViewPhotos, and the
		/// previous, next and delete handlers clamp it to the range 0 to Count-1.
		/// </summary>
		private int mCurrentPhotoIndex = 0;

		// Blog UI Controls
		private Window mBlogBackground = null;
		private Window mBlogTypeBackground = null;
		private Window mCrackedOverlay = null;
		private Text mBlogTitleText = null;
		private Text mBlogThemeText = null;
		private Text mBlogFollowersText = null;
		private Text mRecentPost1Text = null;
		private Text mRecentPost2Text = null;
		private Text mRecentPost3Text = null;
		private Button mMakeNewBlogButton = null;
		private Button mNewPostButton = null;
		private Button mChangeThemeButton = null;
		private Button mViewPhotosButton = null;
		private Button mUploadPhotosButton = null;
		private Button mBuyOutButton = null;

		// Create New Blog UI Controls
		private TextEdit mBlogTypeTextEdit = null;
		private ComboBox mBlogThemeCombo = null;
		private Button mCreateThisBlogButton = null;
		private Button mChangeThisBlogButton = null;

		// Blog Star Rating
		private FillBarController mStarRating = null;

		// Photo Display UI Controls
		private Window mPortraitPhotoViewWindow = null;
		private Window mLandscapePhotViewWindow = null;

		// Recent Thumbs Post UI Controls
		Window mPost1ThumbsUpIcon;
		Window mPost1ThumbsDownIcon;
		Window mPost1ThumbsNeutralIcon;
		Text mPost1FollowerText;

		Window mPost2ThumbsUpIcon;
		Window mPost2ThumbsDownIcon;
		Window mPost2ThumbsNeutralIcon;
		Text mPost2FollowerText;

		Window mPost3ThumbsUpIcon;
		Window mPost3ThumbsDownIcon;
		Window mPost3ThumbsNeutralIcon;
		Text mPost3FollowerText;
		Text mLooseFollowerText;
		Window mFollowersTooltipWindow;

		// View Photo UI
		TextEdit mPhotoCaptionTextEdit;
		TextEdit mLandscapePhotoCaptionTextEdit;

		// Post To Blog UI
		Button mSendPostButton;
		TextEdit mBlogPostTextEdit;
		Text mTickerTextWindow;
		/// <summary>
		/// Counts ticks modulo kNumTicksPerUpdateOfTarget, so it stays between 0 and that value
		/// minus one.
		/// </summary>
		int mTickCount = 0;

		// Ticker Text update time
		static float kTickerUpdateInterval = 0.04f;

		/// <summary>
		/// Constructor for the blog application screen.
		/// </summary>
		/// <param name="simGuid">The sim's guid.</param>
		public BlogAppDialog(ObjectGuid simGuid)
			: base(simGuid, Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/BlogApp:BlogAppTitle"), kLayoutName)
		{
			mSimGuid = simGuid;
			// Everything below depends on the model. When the model is null, SetupControls and
			// UpdateBlogUI are skipped and every control field stays null.
			mBlogModel = Responder.Instance.BlogAppModel;
			if(null != mBlogModel)
			{
				// A sim without a blog starts on the make-new-blog button. Only an existing blog
				// is initialized in the model and has its photos loaded.
				if(false == mBlogModel.SimHasABlog(simGuid))
				{
					mBlogUIState = BlogUIStates.MakeNewButton;
				}
				else
				{
					mBlogModel.InitBlogApp(mSimGuid);
					mBlogUIState = BlogUIStates.DisplayBlog;
					mBlogPhotos = mBlogModel.GetPhotosForBlog(mSimGuid);
				}
				// SetupControls must come first, because UpdateBlogUI reads every control field
				// that it assigns.
				SetupControls();
				UpdateBlogUI();
			}
		}

		protected override bool OnEnd(uint endID)
		{
			return base.OnEnd(endID);
		}

		/// <summary>
		/// Localize a string corresponding to this particular dialog.
		/// </summary>
		/// <param name="name">Name of the string.</param>
		/// <param name="parameters">Parameters to the string.</param>
		/// <returns>Localized string.</returns>
		protected static string LocalizeString(string name, params object[] parameters)
		{
			// Prepends this dialog's key prefix, so LocalizeString("MakeNewBlog") looks up
			// "UI/Caption/BlogApp:MakeNewBlog" with the given parameters.
			return Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/BlogApp:" + name, parameters);
		}
		
		/// <summary>
		/// Update the state of the blog UI based on current state.
		/// </summary>
		private void UpdateBlogUI()
		{
			// Each case sets the visibility of the panels that its layout depends on, so any state
			// can be entered from any other. Every case also refreshes the cracked overlay from
			// the model and clears the thumbs icons.
			switch(mBlogUIState)
			{
				case BlogUIStates.MakeNewButton:
					mBlogBackground.Visible = false;
					mMakeNewBlogButton.Visible = true;
					mBlogTypeTextEdit.Visible = false;
					mBlogThemeCombo.Visible = false;
					mCreateThisBlogButton.Visible = false;
					mChangeThisBlogButton.Visible = false;
					mPortraitPhotoViewWindow.Visible = false;
					mLandscapePhotViewWindow.Visible = false;
					mLooseFollowerText.Visible = false;
					mUploadPhotosButton.Visible = false;

					mCrackedOverlay.Visible = mBlogModel.IsSmartPhoneBroken(mSimGuid);

					TurnOffAllThumbs();
					break;

				case BlogUIStates.CreateBlogType:
					mBlogBackground.Visible = false;
					mMakeNewBlogButton.Visible = false;
					mBlogTypeTextEdit.Visible = true;
					mCreateThisBlogButton.Visible = true;
					mChangeThisBlogButton.Visible = true;
					mBlogThemeCombo.Visible = true;
					// The theme combo stays visible but is disabled when the model reports that
					// the sim can't change its blog type.
					mBlogThemeCombo.Enabled = mBlogModel.SimCanChangeBlogType(mSimGuid);
					mPortraitPhotoViewWindow.Visible = false;
					mLandscapePhotViewWindow.Visible = false;
					// The lost-followers warning appears only when IsBlogAppTypeValid is true and
					// the combo selection differs from the current blog type; otherwise it stays
					// hidden.
					if (false == mBlogModel.IsBlogAppTypeValid(mSimGuid))
					{
						mLooseFollowerText.Visible = false;
					}
					else
					{
						mLooseFollowerText.Visible = (mBlogThemeCombo.CurrentSelection == mBlogModel.GetCurrentBlogType(mSimGuid)) ? false : true;
					}
					mUploadPhotosButton.Visible = false;

					mBlogTypeTextEdit.Caption = mBlogModel.GetBlogTitle(mSimGuid);
					uint textLength = (uint)(mBlogTypeTextEdit.Caption.Length);
					// An anchor of 0 and a cursor at the caption length select the whole title. A
					// 12-character title gets AnchorIndex 0 and CursorIndex 12, so typing replaces
					// it.
					mBlogTypeTextEdit.AnchorIndex = 0;
					mBlogTypeTextEdit.CursorIndex = textLength;
					UIManager.SetFocus(InputContext.kICKeyboard, mBlogTypeTextEdit);
					mBlogTypeTextEdit.HideCaret = false;

					mCrackedOverlay.Visible = mBlogModel.IsSmartPhoneBroken(mSimGuid);

					mBlogThemeCombo.TooltipText = mBlogModel.GetChangeThemeTooltip(mSimGuid);

					ImageDrawable drawTypeable = mBlogTypeBackground.Drawable as ImageDrawable;
					if(null != drawTypeable)
					{
						// The preview background follows the combo's current selection, not the
						// saved type, so when BlogThemeChanged reruns this case the newly picked
						// theme is shown.
						drawTypeable.Image = UIManager.LoadUIImage( mBlogModel.GetComboBoxBlogBackgroundImage(mSimGuid, mBlogThemeCombo.CurrentSelection));
					}
					mBlogTypeBackground.Visible = true;
					mBlogTypeBackground.Invalidate();

					TurnOffAllThumbs();
					break;

					// Keeps the blog background but hides the blog's own buttons and the post
					// follower counts, leaving the post text box and its send button.
					case BlogUIStates.SetPostName:
					mBlogBackground.Visible = true;
					mMakeNewBlogButton.Visible = false;
					mBlogTypeTextEdit.Visible = false;
					mBlogThemeCombo.Visible = false;
					mCreateThisBlogButton.Visible = false;
					mChangeThisBlogButton.Visible = false;
					mPortraitPhotoViewWindow.Visible = false;
					mLandscapePhotViewWindow.Visible = false;
					mLooseFollowerText.Visible = false;
					mUploadPhotosButton.Visible = false;
					mViewPhotosButton.Visible = false;
					mNewPostButton.Visible = false;
					mChangeThemeButton.Visible = false;
					mPost1FollowerText.Visible = false;
					mPost2FollowerText.Visible = false;
					mPost3FollowerText.Visible = false;
					mSendPostButton.Visible = true;
					mBlogPostTextEdit.Visible = true;

					mCrackedOverlay.Visible = mBlogModel.IsSmartPhoneBroken(mSimGuid);

					TurnOffAllThumbs();
					break;

				case BlogUIStates.DisplayBlog:
					mBlogBackground.Visible = true;
					mMakeNewBlogButton.Visible = false;
					mBlogTypeTextEdit.Visible = false;
					mBlogThemeCombo.Visible = false;
					mCreateThisBlogButton.Visible = false;
					mChangeThisBlogButton.Visible = false;
					mPortraitPhotoViewWindow.Visible = false;
					mLandscapePhotViewWindow.Visible = false;
					mLooseFollowerText.Visible = false;
					mUploadPhotosButton.Visible = true;
					// The upload button stays visible but is disabled when the model reports that
					// the sim can't take a smartphone photo.
					mUploadPhotosButton.Enabled = mBlogModel.CanSimTakeSmartPhonePhoto(mSimGuid);

					mViewPhotosButton.Visible = true;
					// Viewing needs at least one photo, because the ViewPhotos case opens at index
					// 0.
					mViewPhotosButton.Enabled = (mBlogPhotos.Count > 0) ? true : false;

					mChangeThemeButton.Enabled = mBlogModel.SimCanChangeBlogType(mSimGuid);

					mBlogTitleText.Caption = mBlogModel.GetBlogTitle(mSimGuid);
					mBlogThemeText.Caption = mBlogModel.GetBlogThemeText(mSimGuid);
					mBlogFollowersText.Caption = mBlogModel.GetBlogFollowersText(mSimGuid);

					mStarRating.Value = mBlogModel.GetBlogStarRating(mSimGuid);

					// The model must return at least three titles; entries 0 to 2 fill the three
					// recent-post lines.
					string[] postTitles = mBlogModel.GetRecentPostTitles(mSimGuid);
					mRecentPost1Text.Caption = postTitles[0];
					mRecentPost2Text.Caption = postTitles[1];
					mRecentPost3Text.Caption = postTitles[2];

					mBuyOutButton.Enabled = mBlogModel.IsBuyOutAvailable(mSimGuid);

					// TurnOffAllThumbs must run before UpdateThumbsIconsAndText, which only
					// switches icons on. Without it, an icon left over from an earlier visit could
					// stay lit beside the new one.
					TurnOffAllThumbs();
					UpdateThumbsIconsAndText();

					mFollowersTooltipWindow.TooltipText = mBlogModel.GetBlogFollowerTooltip(mSimGuid);
					mChangeThemeButton.TooltipText = mBlogModel.GetChangeThemeTooltip(mSimGuid);

					ImageDrawable drawable = mBlogBackground.Drawable as ImageDrawable;
					if(null != drawable)
					{
						drawable.Image = UIManager.LoadUIImage( mBlogModel.GetCurrentBlogBackgroundImage(mSimGuid) );
					}

					mCrackedOverlay.Visible = mBlogModel.IsSmartPhoneBroken(mSimGuid);
					
					// Each entry into this state restarts the ticker from the right edge with
					// fresh text.
					ResetTicker();
					break;

				case BlogUIStates.ViewPhotos:
					mBlogBackground.Visible = false;
					mMakeNewBlogButton.Visible = false;
					mBlogTypeTextEdit.Visible = false;
					mCreateThisBlogButton.Visible = false;
					mChangeThisBlogButton.Visible = false;
					mBlogThemeCombo.Visible = false;
					mPortraitPhotoViewWindow.Visible = false;
					mLandscapePhotViewWindow.Visible = false;
					mLooseFollowerText.Visible = false;
					mUploadPhotosButton.Visible = false;

					mCrackedOverlay.Visible = mBlogModel.IsSmartPhoneBroken(mSimGuid);
					
					// The viewer always opens on the first photo, so mBlogPhotos must hold at
					// least one entry when this state is entered.
					mCurrentPhotoIndex = 0;
					// A landscape first photo is not shown directly. The rotate effect is
					// triggered with false, and OnRotateFinished makes the landscape view visible
					// when the effect ends. A portrait photo is shown at once.
					if(true == mBlogPhotos[mCurrentPhotoIndex].IsLandscape)
					{
						RotateEffect effect = mModalDialogWindow.EffectList[0] as RotateEffect;
						effect.TriggerEffect(false);
					}
					else
					{
						mPortraitPhotoViewWindow.Visible = true;
					}
					TurnOffAllThumbs();

					// Fills the image, buttons, follower count and caption for index 0 in the view
					// that matches its orientation.
					UpdatePhotoView();
					break;
			}

		}

		/// <summary>
		/// Update the image shown in the photo view screen.
		/// </summary>
		private void UpdatePhotoView()
		{
			// The portrait and landscape views each hold their own navigation buttons, image
			// window and follower text, so every child is looked up under the view that matches
			// the current photo.
			Window photoViewWindow = (true == mBlogPhotos[mCurrentPhotoIndex].IsLandscape) ? mLandscapePhotViewWindow : mPortraitPhotoViewWindow;

			Button prevPhotoButton = photoViewWindow.GetChildByID((uint)ControlIDs.PreviousPhotoButton, true) as Button;
			// Previous is disabled on the first photo and next on the last. With three photos,
			// index 0 enables only next, index 2 enables only previous, and a single photo
			// disables both.
			if(0 == mCurrentPhotoIndex)
			{
				prevPhotoButton.Enabled = false;
			}
			else
			{
				prevPhotoButton.Enabled = true; 
			}
		
			Button nextPhotoButton = photoViewWindow.GetChildByID((uint)ControlIDs.NextPhotoButton, true) as Button;
			if(mCurrentPhotoIndex >= (mBlogPhotos.Count-1))
			{
				nextPhotoButton.Enabled = false;
			}
			else
			{
				nextPhotoButton.Enabled = true; 
			}

			Window photoWindow = photoViewWindow.GetChildByID((uint)ControlIDs.PhotoImageWindow, true) as Window;
			ImageDrawable imageDrawable = photoWindow.Drawable as ImageDrawable;
			if(null != imageDrawable)
			{
				// The photo's image data is loaded into the drawable, and the window is
				// invalidated so that it redraws; a window without an ImageDrawable is left
				// unchanged.
				imageDrawable.Image = UIManager.LoadUIImage(mBlogPhotos[mCurrentPhotoIndex].ImageData);
				photoWindow.Invalidate();
			}

			Text followersText = photoViewWindow.GetChildByID((uint)ControlIDs.FollowersLikedText, true) as Text;
			followersText.Caption = mBlogPhotos[mCurrentPhotoIndex].FollowersLiked.ToString();

			// An empty caption shows a localized placeholder in a disabled text edit. The disabled
			// state marks the text as a placeholder, so SetCaption won't store it, and
			// OnTextEditFirstMouseDown clears and enables the text edit on the first click.
			if(true == mBlogPhotos[mCurrentPhotoIndex].IsLandscape)
			{
				if (String.IsNullOrEmpty(mBlogPhotos[mCurrentPhotoIndex].Caption))
				{
					mLandscapePhotoCaptionTextEdit.Caption = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Skills/SocialNetworking:AddCaptionHere");
					mLandscapePhotoCaptionTextEdit.Enabled = false;

					// Removing the handler before adding it keeps it from being subscribed twice
					// when this view is filled repeatedly.
					mLandscapePhotoCaptionTextEdit.MouseDown -= OnTextEditFirstMouseDown;
					mLandscapePhotoCaptionTextEdit.MouseDown += OnTextEditFirstMouseDown;
				}
				else
				{
					mLandscapePhotoCaptionTextEdit.Caption = mBlogPhotos[mCurrentPhotoIndex].Caption;
					mLandscapePhotoCaptionTextEdit.Enabled = true;
				
					// A real caption is editable straight away, so the first-click handler is
					// detached.
					mLandscapePhotoCaptionTextEdit.MouseDown -= OnTextEditFirstMouseDown;
				}
			}
			else
			{
				// The portrait caption box follows the same placeholder rule as the landscape one.
				if (String.IsNullOrEmpty(mBlogPhotos[mCurrentPhotoIndex].Caption))
				{
					mPhotoCaptionTextEdit.Caption = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Skills/SocialNetworking:AddCaptionHere");
					mPhotoCaptionTextEdit.Enabled = false;

					mPhotoCaptionTextEdit.MouseDown -= OnTextEditFirstMouseDown;
					mPhotoCaptionTextEdit.MouseDown += OnTextEditFirstMouseDown;
				}
				else
				{
					mPhotoCaptionTextEdit.Caption = mBlogPhotos[mCurrentPhotoIndex].Caption;
					mPhotoCaptionTextEdit.Enabled = true;
				
					mPhotoCaptionTextEdit.MouseDown -= OnTextEditFirstMouseDown;
				}
			}

			
		}

		/// <summary>
		/// Update the blog caption to the model and current photo info.
		/// </summary>
		private void SetCaption(TextEdit textField)
		{
			// Only an enabled, non-empty text edit is saved. A placeholder or a cleared caption
			// leaves the stored caption unchanged.
			if(true == textField.Enabled && false == String.IsNullOrEmpty(textField.Caption))
			{
				// The local photo entry is updated as well as the model, so coming back to this
				// photo in the same session shows the new caption.
				if(mCurrentPhotoIndex >= 0 && mCurrentPhotoIndex < mBlogPhotos.Count)
				{
					mBlogPhotos[mCurrentPhotoIndex].Caption = textField.Caption;
				}
				mBlogModel.SetCaptionForPhoto(mSimGuid, mCurrentPhotoIndex, textField.Caption);
			}
		}

		/// <summary>
		/// Turn off all visibility on the thumbs up and down, including the neutral thumb.
		/// </summary>
		private void TurnOffAllThumbs()
		{
			// All nine icons are cleared so that UpdateThumbsIconsAndText can then light exactly
			// one icon per post.
			mPost1ThumbsUpIcon.Visible = false;
			mPost1ThumbsDownIcon.Visible = false;
			mPost1ThumbsNeutralIcon.Visible = false;

			mPost2ThumbsUpIcon.Visible = false;
			mPost2ThumbsDownIcon.Visible = false;
			mPost2ThumbsNeutralIcon.Visible = false;

			mPost3ThumbsUpIcon.Visible = false;
			mPost3ThumbsDownIcon.Visible = false;
			mPost3ThumbsNeutralIcon.Visible = false;
		}

		/// <summary>
		/// Set the thumbs up and down visibility based on the model.
		/// </summary>
		private void UpdateThumbsIconsAndText()
		{
			// The sign of each of the first three values picks the icon for its post, and the
			// array must have at least three entries. For example, {4, -2, 0} lights the up, down
			// and neutral icons and sets the captions "4", "-2" and "0".
			int[] newFollowers = mBlogModel.GetRecentPostFollowers(mSimGuid);

			if(newFollowers[0] > 0)
			{
				mPost1ThumbsUpIcon.Visible = true;
			}
			else if(newFollowers[0] < 0)
			{
				mPost1ThumbsDownIcon.Visible = true;
			}
			else
			{
				mPost1ThumbsNeutralIcon.Visible = true;
			}

			if(newFollowers[1] > 0)
			{
				mPost2ThumbsUpIcon.Visible = true;
			}
			else if(newFollowers[1] < 0)
			{
				mPost2ThumbsDownIcon.Visible = true;
			}
			else
			{
				mPost2ThumbsNeutralIcon.Visible = true;
			}

			if(newFollowers[2] > 0)
			{
				mPost3ThumbsUpIcon.Visible = true;
			}
			else if(newFollowers[2] < 0)
			{
				mPost3ThumbsDownIcon.Visible = true;
			}
			else
			{
				mPost3ThumbsNeutralIcon.Visible = true;
			}

			mPost1FollowerText.Caption = newFollowers[0].ToString();
			mPost2FollowerText.Caption = newFollowers[1].ToString();
			mPost3FollowerText.Caption = newFollowers[2].ToString();
		}

		/// <summary>
		/// Locate all dialog controls from the ui script.
		/// </summary>
		private void SetupControls()
		{
			// Runs once, from the constructor. Every lookup searches the dialog window's tree. No
			// code here detaches the handlers that are subscribed, except the caption first-click
			// handler, which UpdatePhotoView and OnTextEditFirstMouseDown attach and detach.
			mBlogBackground = mModalDialogWindow.GetChildByID((uint)ControlIDs.BlogBackgroundWindow, true) as Window;
			mBlogTitleText = mModalDialogWindow.GetChildByID((uint)ControlIDs.BlogTitleText, true) as Text;
			mBlogThemeText = mModalDialogWindow.GetChildByID((uint)ControlIDs.BlogThemeText, true) as Text;
			mBlogFollowersText = mModalDialogWindow.GetChildByID((uint)ControlIDs.FollowersText, true) as Text;
			mRecentPost1Text = mModalDialogWindow.GetChildByID((uint)ControlIDs.RecentPost1Text, true) as Text;
			mRecentPost2Text = mModalDialogWindow.GetChildByID((uint)ControlIDs.RecentPost2Text, true) as Text;
			mRecentPost3Text = mModalDialogWindow.GetChildByID((uint)ControlIDs.RecentPost3Text, true) as Text;

			mMakeNewBlogButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.MakeNewBlogButton, true) as Button;
			mMakeNewBlogButton.Click += OnCreateNewBlogClicked;
			mNewPostButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.CreateNewPostButton, true) as Button;
			mNewPostButton.Click += OnCreatePostClicked;
			mChangeThemeButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.ChangeThemeButton, true) as Button;
			mChangeThemeButton.Click += OnChangeThemeClicked;
			mViewPhotosButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.ViewPhotosButton, true) as Button;
			mViewPhotosButton.Click += OnViewPhotosClicked;
			mBuyOutButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.AcceptBuyOutButton, true) as Button;
			mBuyOutButton.Click +=OnAcceptBuyOutClicked;

			// Disabled up front for a sim with no photos; the DisplayBlog case and
			// BlogThemeChanged set it again later from the photo count.
			if(0 == mBlogPhotos.Count)
			{
				mViewPhotosButton.Enabled = false;
			}

			mUploadPhotosButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.UploadPhotosButton, true) as Button;
			mUploadPhotosButton.Click +=OnUploadPhotosClicked;

			mStarRating = mModalDialogWindow.GetChildByID((uint)ControlIDs.BlogRatingFillController, true) as FillBarController;
			// The fill bar is initialized once here; the DisplayBlog case writes the model's star
			// rating into its Value each time that layout is shown.
			mStarRating.Initialize(0.0f, 5.0f, 0.0f);

			mBlogTypeTextEdit = mModalDialogWindow.GetChildByID((uint)ControlIDs.BlogTypeText, true) as TextEdit;
			mBlogTypeTextEdit.TextAccept += OnCustomBlogNameTextEditAccept;
			mBlogTypeTextEdit.TextChange += OnCustomBlogNameTextEditChange;

			mBlogThemeCombo = mModalDialogWindow.GetChildByID((uint)ControlIDs.BlogTypeCombobox, true) as ComboBox;
			mBlogThemeCombo.SelectionChange += BlogThemeChanged;

			mCreateThisBlogButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.CreateThisBlogButton, true) as Button;
			mCreateThisBlogButton.Click += OnCreateThisBlogClicked;
			mChangeThisBlogButton  = mModalDialogWindow.GetChildByID((uint)ControlIDs.ChangeThisBlogButton, true) as Button;
			// The create and change buttons both run the CreateThisBlog task; only the captions
			// that other methods give them differ.
			mChangeThisBlogButton.Click += OnCreateThisBlogClicked;

			mMakeNewBlogButton.Caption = LocalizeString("MakeNewBlog");
			mCreateThisBlogButton.Caption = LocalizeString("CreateThisBlog");

			mPortraitPhotoViewWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.PortraitPhotoView, true) as Window;
			mLandscapePhotViewWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.LandscapePhotoView, true) as Window;

			// Each photo view has its own previous, next and return buttons. Each pair shares one
			// handler, so both orientations behave the same.
			Button photoButton = mPortraitPhotoViewWindow.GetChildByID((uint)ControlIDs.PreviousPhotoButton, true) as Button;
			photoButton.Click += OnPrevPhotoClicked;
			photoButton = mLandscapePhotViewWindow.GetChildByID((uint)ControlIDs.PreviousPhotoButton, true) as Button;
			photoButton.Click += OnPrevPhotoClicked;

			photoButton = mPortraitPhotoViewWindow.GetChildByID((uint)ControlIDs.NextPhotoButton, true) as Button;
			photoButton.Click += OnNextPhotoClicked;
			photoButton = mLandscapePhotViewWindow.GetChildByID((uint)ControlIDs.NextPhotoButton, true) as Button;
			photoButton.Click += OnNextPhotoClicked;

			photoButton = mPortraitPhotoViewWindow.GetChildByID((uint)ControlIDs.ReturnToBlogButton, true) as Button;
			photoButton.Click += OnBackToBlogClicked;
			photoButton = mLandscapePhotViewWindow.GetChildByID((uint)ControlIDs.ReturnToBlogButton, true) as Button;
			photoButton.Click += OnBackToBlogClicked;

			// The portrait delete button is searched from the whole dialog tree and the landscape
			// one from its own view; both run OnDeletePhotoClicked.
			photoButton = mModalDialogWindow.GetChildByID( (uint)ControlIDs.PhotoDeleteButton, true) as Button;
			photoButton.Click += OnDeletePhotoClicked;
			photoButton = mLandscapePhotViewWindow.GetChildByID( (uint)ControlIDs.PhotoDeleteButton, true) as Button;
			photoButton.Click += OnDeletePhotoClicked;

			// Rotation completion is where the viewer finishes switching orientation or returns to
			// the blog layout.
			mModalDialogWindow.EffectFinished += OnRotateFinished;

			mPost1ThumbsUpIcon = mModalDialogWindow.GetChildByID((uint)ControlIDs.Post1ThumbsUp, true) as Window;
			mPost1ThumbsDownIcon = mModalDialogWindow.GetChildByID((uint)ControlIDs.Post1ThumbsDown, true) as Window;
			mPost1ThumbsNeutralIcon = mModalDialogWindow.GetChildByID((uint)ControlIDs.Post1ThumbsNeutral, true) as Window;
			mPost1FollowerText = mModalDialogWindow.GetChildByID((uint)ControlIDs.Post1Text, true) as Text;

			mPost2ThumbsUpIcon = mModalDialogWindow.GetChildByID((uint)ControlIDs.Post2ThumbsUp, true) as Window;
			mPost2ThumbsDownIcon = mModalDialogWindow.GetChildByID((uint)ControlIDs.Post2ThumbsDown, true) as Window;
			mPost2ThumbsNeutralIcon = mModalDialogWindow.GetChildByID((uint)ControlIDs.Post2ThumbsNeutral, true) as Window;
			mPost2FollowerText = mModalDialogWindow.GetChildByID((uint)ControlIDs.Post2Text, true) as Text;

			mPost3ThumbsUpIcon = mModalDialogWindow.GetChildByID((uint)ControlIDs.Post3ThumbsUp, true) as Window;
			mPost3ThumbsDownIcon = mModalDialogWindow.GetChildByID((uint)ControlIDs.Post3ThumbsDown, true) as Window;
			mPost3ThumbsNeutralIcon = mModalDialogWindow.GetChildByID((uint)ControlIDs.Post3ThumbsNeutral, true) as Window;
			mPost3FollowerText = mModalDialogWindow.GetChildByID((uint)ControlIDs.Post3Text, true) as Text;
			mLooseFollowerText = mModalDialogWindow.GetChildByID((uint)ControlIDs.LooseFollowersText, true) as Text;

			mPhotoCaptionTextEdit = mModalDialogWindow.GetChildByID((uint)ControlIDs.PhotoCaptionTextEdit, true) as TextEdit;
			// Both caption boxes start with the first-click handler attached; UpdatePhotoView
			// detaches it when a photo already has a caption.
			mPhotoCaptionTextEdit.MouseDown += OnTextEditFirstMouseDown;
			mLandscapePhotoCaptionTextEdit = mModalDialogWindow.GetChildByID((uint)ControlIDs.LandscapePhotoCaptionTextEdit, true) as TextEdit;
			mLandscapePhotoCaptionTextEdit.MouseDown += OnTextEditFirstMouseDown;

			mSendPostButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.PostToBlogButton, true) as Button;
			mSendPostButton.Click += OnSendPostClicked;

			mBlogPostTextEdit = mModalDialogWindow.GetChildByID((uint)ControlIDs.ChangeBlogNameTextEdit, true) as TextEdit;
			mBlogPostTextEdit.TextChange += OnCustomBlogPostTextEditChange;

			mTickerTextWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.TickerText, true) as Text;
			// The ticker scrolls from its own Tick event, handled in OnTick.
			mTickerTextWindow.Tick += OnTick;

			mCrackedOverlay = mModalDialogWindow.GetChildByID((uint)ControlIDs.CrackedOverlay, true) as Window;
			mBlogTypeBackground = mModalDialogWindow.GetChildByID((uint)ControlIDs.BlogTypeBackground, true) as Window;
			mFollowersTooltipWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.FollowersTooltipWindow, true) as Window;
		}

		// The ticker gets updated inside of this class for UI responsiveness reasons.
		private void OnTick(WindowBase sender, UIEventArgs eventArgs)
		{
			// Moves the ticker left by kTickerTextRate × kTickerUpdateInterval, which is 2.8
			// pixels, on each update, but only on the DisplayBlog screen. Other states leave the
			// text where it is while the counter keeps advancing.
			if((mTickCount % kNumTicksPerUpdateOfTarget == 0) && (mBlogUIState == BlogUIStates.DisplayBlog))
			{
				float distance = kTickerTextRate*kTickerUpdateInterval;
				mTickerTextWindow.Position = new Vector2(mTickerTextWindow.Position.x - distance,mTickerTextWindow.Position.y);
				// Once the right edge reaches x = 0 the text is entirely off the left side, so it
				// restarts from the right with fresh text.
				if(mTickerTextWindow.Area.BottomRight.x <= 0.0f)
				{
					ResetTicker();
				}
			}

			// The counter wraps at kNumTicksPerUpdateOfTarget; with the value 1 it stays at 0, so
			// every tick moves the text.
			mTickCount = ((mTickCount+1) % kNumTicksPerUpdateOfTarget);
		}

		// The ticker info may be updated, so get a new one and put it at the far right side of the text window.
		private void ResetTicker()
		{
			// Places the text at an x equal to the parent's width, at its right edge, so it
			// scrolls in from the right. The caption is refreshed from the model, and AutoSize
			// runs after the caption changes so that the window's area fits the new text before
			// OnTick tests its right edge.
			mTickerTextWindow.Position = new Vector2(mTickerTextWindow.Parent.Area.Width, mTickerTextWindow.Position.y);
			mTickerTextWindow.Caption = mBlogModel.GetTickerText(mSimGuid);
			mTickerTextWindow.AutoSize(false);
		}

		/// <summary>
		/// Start a task to move to the create blog screen.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void OnCreateNewBlogClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// The work is queued on the simulator as a OneShotFunctionTask instead of running
			// inside the click handler; the other button handlers that change screens follow the
			// same pattern.
			Simulator.AddObject(new OneShotFunctionTask(CreateNewBlog));
			eventArgs.Handled = true;
		}

		/// <summary>
		/// Handles moving to the create blog screen and setting focus.
		/// </summary>
		private void CreateNewBlog()
		{
			// The new state is set first so that the UpdateBlogUI call at the end lays out the
			// CreateBlogType screen.
			mBlogUIState = BlogUIStates.CreateBlogType;
			UIManager.SetFocus(InputContext.kICKeyboard, mBlogThemeCombo);
			UIManager.SetFocus(InputContext.kICMouse, mBlogThemeCombo);

			// Only sim related
			mBlogModel.CreateNewBlog(mSimGuid, ref mBlogTypeTextEdit, ref mBlogThemeCombo);
			// UI related
			mBlogModel.SetBlogTheme(mSimGuid, mBlogThemeCombo.CurrentSelection);
			// By this point the model has filled the title box and the combo through the ref
			// arguments, and SetBlogTheme has stored the combo's selection. The combo is populated
			// only after that, and UpdateBlogUI then uses its selection for the preview
			// background.
			mBlogModel.PopulateComboBox(mSimGuid, ref mBlogThemeCombo);

			UpdateBlogUI();
		}

		/// <summary>
		/// Start a task to move to the create post screen.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void OnCreatePostClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionTask(CreateNewPost));
			eventArgs.Handled = true;
		}

		/// <summary>
		/// Handles moving to the create blog post screen and setting focus.
		/// </summary>
		private void CreateNewPost()
		{
			mBlogUIState = BlogUIStates.SetPostName;
			UIManager.SetFocus(InputContext.kICKeyboard, mBlogTitleText);
			UIManager.SetFocus(InputContext.kICMouse, mBlogTitleText);

			// UI control.
			mBlogPostTextEdit.Caption = mBlogModel.GetRandomizedBlogTitles(mSimGuid);

			// The prefilled title is fully selected, with the anchor at 0 and the cursor at its
			// length, so typing replaces it.
			uint textLength = (uint)(mBlogPostTextEdit.Caption.Length);
			mBlogPostTextEdit.AnchorIndex = 0;
			mBlogPostTextEdit.CursorIndex = textLength;
			// This last keyboard focus call is the one that stays, moving focus from the title
			// text to the post box.
			UIManager.SetFocus(InputContext.kICKeyboard, mBlogPostTextEdit);
			mBlogPostTextEdit.HideCaret = false;

			UpdateBlogUI();
		}

		/// <summary>
		/// Start a task to move to the view photos screen.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void OnViewPhotosClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionTask(this.ViewPhotos));
			eventArgs.Handled = true;
		}

		/// <summary>
		/// Handles changing to ViewPhotos screen.
		/// </summary>
		private void ViewPhotos()
		{
			mBlogUIState = BlogUIStates.ViewPhotos;
			UpdateBlogUI();
		}

		/// <summary>
		/// Start a task to upload photos to this blog.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void OnUploadPhotosClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionTask(this.UploadPhotos));
			eventArgs.Handled = true;
		}

		/// <summary>
		/// Close this UI and start the process of taking a photo to upload.
		/// </summary>
		private void UploadPhotos()
		{
			// Stops the modal loop first, then hands off to the model to take the photo.
			StopModal();

			mBlogModel.TakeSmartPhonePhoto(mSimGuid);
		}

		/// <summary>
		/// Start a task to move to the change theme screen.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void OnChangeThemeClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionTask(this.ChangeBlogTheme));
			eventArgs.Handled = true;
		}

		/// <summary>
		/// Handles changing to change theme screen.
		/// </summary>
		private void ChangeBlogTheme()
		{
			mBlogUIState = BlogUIStates.CreateBlogType;
			UIManager.SetFocus(InputContext.kICKeyboard, mBlogThemeCombo);
			UIManager.SetFocus(InputContext.kICMouse, mBlogThemeCombo);

			// The combo is repopulated, the theme is reset to the current type and the selection
			// is matched to it, so the screen opens with no pending change. The button reads
			// return to blog and the lost-followers text is empty.
			mBlogModel.PopulateComboBox(mSimGuid, ref mBlogThemeCombo);
			mBlogModel.ChangeBlogTheme(mSimGuid, mBlogModel.GetCurrentBlogType(mSimGuid));
			mBlogThemeCombo.CurrentSelection = mBlogModel.GetCurrentBlogType(mSimGuid);
			mChangeThisBlogButton.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/BlogApp:ReturnToBlog");
			mLooseFollowerText.Caption = string.Empty;

			UpdateBlogUI();
		}

		/// <summary>
		/// Start a task to create a new blog or change this blog's theme to the specified theme.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void OnCreateThisBlogClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionTask(this.CreateThisBlog));
			eventArgs.Handled = true;
		}

		/// <summary>
		/// Handles applying the new theme and moving back to the display blog screen.
		/// </summary>
		private void CreateThisBlog()
		{
			// Used both for a new blog and for a theme change. The combo is passed to the model
			// before the DisplayBlog layout is redrawn.
			mBlogUIState = BlogUIStates.DisplayBlog;
			mBlogModel.CreateThisBlog(mSimGuid, ref mBlogThemeCombo);
			UpdateBlogUI();
		}

		/// <summary>
		/// Handles blog theme selection change in another ui control.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void BlogThemeChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
		{
			// The lost-followers count is read before the theme is set below. Choosing a type
			// other than the current one shows the warning and relabels the button as change
			// theme. Choosing the current type again relabels it return to blog, and UpdateBlogUI
			// hides the warning because the selection matches again.
			int followersThatWillBeLost = mBlogModel.GetFollowersThatWillBeLost();
			if (mBlogThemeCombo.CurrentSelection != mBlogModel.GetCurrentBlogType(mSimGuid))
			{
				mLooseFollowerText.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/BlogApp:LooseFollowers", followersThatWillBeLost);
				mChangeThisBlogButton.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/BlogApp:ChangeTheme");
			}
			else
			{
				mChangeThisBlogButton.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/BlogApp:ReturnToBlog");
			}

			// The model's theme is updated on every selection change, not only on confirm, and the
			// photo list is reloaded so the view-photos button matches it.
			mBlogModel.SetBlogTheme(mSimGuid, mBlogThemeCombo.CurrentSelection);
			mBlogPhotos = mBlogModel.GetPhotosForBlog(mSimGuid);
			mViewPhotosButton.Enabled = (mBlogPhotos.Count > 0) ? true : false;

			UpdateBlogUI();
			eventArgs.Handled = true;
		}

		/// <summary>
		/// Handles Type in the Custom Blog Name.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void OnCustomBlogNameTextEditAccept(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
		{
			// Stores the typed title in the model when the text edit reports an accept.
			mBlogModel.CreateCustomBlogTitle(mSimGuid, sender.Caption);
			eventArgs.Handled = true;
		}

		/// <summary>
		/// Handles Type in the Custom Blog Name.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void OnCustomBlogNameTextEditChange(WindowBase sender, UITextChangeEventArgs eventArgs)
		{
			// An empty name disables both confirm buttons, and keyboard focus is handed back to
			// the title box after each change.
			mCreateThisBlogButton.Enabled = (mBlogTypeTextEdit.Caption != string.Empty);
			mChangeThisBlogButton.Enabled = (mBlogTypeTextEdit.Caption != string.Empty);

			eventArgs.Handled = true;
			UIManager.SetFocus(InputContext.kICKeyboard, mBlogTypeTextEdit);
		}

		/// <summary>
		/// Handles typing in the Custom Blog Post Text.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void OnCustomBlogPostTextEditChange(WindowBase sender, UITextChangeEventArgs eventArgs)
		{
			// An empty post disables the send button, and keyboard focus is handed back to the
			// post box after each change.
			mSendPostButton.Enabled = (mBlogPostTextEdit.Caption != string.Empty);

			eventArgs.Handled = true;
			UIManager.SetFocus(InputContext.kICKeyboard, mBlogPostTextEdit);
		}

		/// <summary>
		/// Delete this photo from the blog.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void OnDeletePhotoClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Removes the photo from the local list, then shows the one before it, or the first
			// photo if index 0 was removed. Deleting index 2 of four photos leaves three and shows
			// index 1; deleting index 0 shows the former second photo at index 0.
			bool oldIsLandscape = mBlogPhotos[mCurrentPhotoIndex].IsLandscape;
			mBlogPhotos.RemoveAt(mCurrentPhotoIndex);

			if(mBlogPhotos.Count > 0)
			{
				mCurrentPhotoIndex--;
				if(mCurrentPhotoIndex < 0)
				{
					mCurrentPhotoIndex = 0;
				}
				// The state is set to ViewPhotos again so that OnRotateFinished, if a rotation
				// follows, swaps the photo views instead of redrawing the blog.
				mBlogUIState = BlogUIStates.ViewPhotos;

				bool newIsLandscape = mBlogPhotos[mCurrentPhotoIndex].IsLandscape;
				// When the orientation differs from the deleted photo, the rotate effect is
				// triggered, with true when the new photo is portrait, and OnRotateFinished swaps
				// the visible view. UpdatePhotoView fills the new view right away.
				if(oldIsLandscape != newIsLandscape)
				{
					RotateEffect effect = mModalDialogWindow.EffectList[0] as RotateEffect;
					effect.TriggerEffect( (newIsLandscape == false) ? true : false );
				}
				UpdatePhotoView();
			}
			else // Nothing left, go back to Display Blog.
			{
				// With no photos left the screen returns to DisplayBlog. If the last photo was
				// landscape, the view also rotates back, and OnRotateFinished runs UpdateBlogUI a
				// second time when the rotation ends.
				mBlogUIState = BlogUIStates.DisplayBlog;

				RotateEffect effect = mModalDialogWindow.EffectList[0] as RotateEffect;
				if( (oldIsLandscape == true) && (null != effect))
				{
					effect.TriggerEffect(true);
				}
				UpdateBlogUI();
			}

			eventArgs.Handled = true;
		}

		/// <summary>
		/// Post a new blog post to this particular blog.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void OnSendPostClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// The post text goes to the model and the dialog is closed straight away, without
			// returning to the blog screen.
			mBlogModel.CreateCustomBlogPost(mSimGuid, mBlogPostTextEdit.Caption);
			eventArgs.Handled = true;
			StopModal();
		}

		/// <summary>
		/// Set caption if exist for exiting photo before moving back to blog main screen.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void OnBackToBlogClicked(WindowBase sender,UIButtonClickEventArgs eventArgs)
		{
			// The current caption is saved before leaving. For a landscape photo the layout change
			// waits for the rotation: OnRotateFinished sees that the state is no longer ViewPhotos
			// and calls UpdateBlogUI. A portrait photo redraws at once.
			if(mCurrentPhotoIndex >= 0 && mCurrentPhotoIndex < mBlogPhotos.Count)
			{
				if(mBlogPhotos[mCurrentPhotoIndex].IsLandscape)
				{
					SetCaption(mLandscapePhotoCaptionTextEdit);
				}
				else
				{
					SetCaption(mPhotoCaptionTextEdit);
				}

				mBlogUIState = BlogUIStates.DisplayBlog;
				if(true == mBlogPhotos[mCurrentPhotoIndex].IsLandscape)
				{
					RotateEffect effect = mModalDialogWindow.EffectList[0] as RotateEffect;
					if(null != effect)
					{
						effect.TriggerEffect(true);
					}
				}
				else
				{
					UpdateBlogUI();
				}
			}

			eventArgs.Handled = true;
		}

		/// <summary>
		/// Switch to previous photo.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void OnPrevPhotoClicked(WindowBase sender,UIButtonClickEventArgs eventArgs)
		{
			// The caption of the photo being left is saved first, then the index steps back and is
			// clamped at 0. The rotate effect fires only when the orientation changes, with true
			// for portrait, and OnRotateFinished then shows the matching view.
			if(true == mBlogPhotos[mCurrentPhotoIndex].IsLandscape)
			{
				SetCaption(mLandscapePhotoCaptionTextEdit);
			}
			else
			{
				SetCaption(mPhotoCaptionTextEdit);
			}

			bool oldIsLandscape = mBlogPhotos[mCurrentPhotoIndex].IsLandscape;
			mCurrentPhotoIndex--;
			if(mCurrentPhotoIndex < 0)
			{
				mCurrentPhotoIndex = 0;
			}
			bool newIsLandscape = mBlogPhotos[mCurrentPhotoIndex].IsLandscape;
			if(oldIsLandscape != newIsLandscape)
			{
				RotateEffect effect = mModalDialogWindow.EffectList[0] as RotateEffect;
				effect.TriggerEffect(newIsLandscape == false ? true : false);
			}

			UpdatePhotoView();
			eventArgs.Handled = true;
		}

		/// <summary>
		/// Switch to next photo.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void OnNextPhotoClicked(WindowBase sender,UIButtonClickEventArgs eventArgs)
		{
			// Mirrors the previous-photo handler. After the caption is saved, the index steps
			// forward and is clamped to Count-1, so on the last of five photos index 4 stays at 4.
			if(true == mBlogPhotos[mCurrentPhotoIndex].IsLandscape)
			{
				SetCaption(mLandscapePhotoCaptionTextEdit);
			}
			else
			{
				SetCaption(mPhotoCaptionTextEdit);
			}
			bool oldIsLandscape = mBlogPhotos[mCurrentPhotoIndex].IsLandscape;
			mCurrentPhotoIndex++;
			if(mCurrentPhotoIndex >= mBlogPhotos.Count)
			{
				mCurrentPhotoIndex = (mBlogPhotos.Count-1);
			}
			bool newIsLandscape = mBlogPhotos[mCurrentPhotoIndex].IsLandscape;
			if(oldIsLandscape != newIsLandscape)
			{
				RotateEffect effect = mModalDialogWindow.EffectList[0] as RotateEffect;
				effect.TriggerEffect(newIsLandscape == false ? true : false);
			}

			UpdatePhotoView();
			eventArgs.Handled = true;
		}

		/// <summary>
		/// Handler for rotate effect effect finished. Restore the images back to being shown or hidden and show the right one.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void OnRotateFinished(WindowBase sender,UIHandledEventArgs eventArgs)
		{
			// In ViewPhotos both views are hidden and only the one matching the current photo's
			// orientation is shown. In any other state the rotation came from leaving the viewer,
			// so the whole layout for that state is drawn.
			if(mBlogUIState == BlogUIStates.ViewPhotos)
			{
				mLandscapePhotViewWindow.Visible = false;
				mPortraitPhotoViewWindow.Visible = false;
				Window photoViewWindow = mBlogPhotos[mCurrentPhotoIndex].IsLandscape ? mLandscapePhotViewWindow : mPortraitPhotoViewWindow;
				photoViewWindow.Visible = true;
			}
			else
			{
				UpdateBlogUI();
			}

			eventArgs.Handled = true;
		}

		/// <summary>
		/// End the blog view controller if clicked on. Save any changes to captions in the model created for the photos.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		public override void OnCloseClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Only the viewer can hold an unsaved caption; it is saved for the current photo
			// before the base close handling runs.
			if(mBlogUIState == BlogUIStates.ViewPhotos)
			{
				if(mCurrentPhotoIndex >= 0 && mCurrentPhotoIndex < mBlogPhotos.Count)
				{
					if(mBlogPhotos[mCurrentPhotoIndex].IsLandscape)
					{
						SetCaption(mLandscapePhotoCaptionTextEdit);
					}
					else
					{
						SetCaption(mPhotoCaptionTextEdit);
					}
				}
			}

			base.OnCloseClicked(sender, eventArgs);
			eventArgs.Handled = true;
		}

		/// <summary>
		/// Back out of this ui and sell the blog.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		public void OnAcceptBuyOutClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// The model completes the buy-out first, then the dialog ends with the buy-out
			// button's ID as its end code.
			mBlogModel.AcceptBuyOut(mSimGuid);
			EndDialog((uint)ControlIDs.AcceptBuyOutButton);
			eventArgs.Handled = true;
		}

		/// <summary>
		/// Handle a mouse down on a text edit area about the first time it's clicked on.
		/// </summary>
		/// <param name="sender">Mouse event sender.</param>
		/// <param name="eventArgs">The arguments for the event.</param>
		private void OnTextEditFirstMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			// Only a disabled text edit, which is the placeholder state set by UpdatePhotoView, is
			// cleared and enabled. The handler then removes itself, so later clicks edit the text
			// normally.
			TextEdit textField = sender as TextEdit;
			if ((null != textField) && (!textField.Enabled))
			{
				textField.Caption = string.Empty;
				textField.Enabled = true;
				textField.MouseDown -= OnTextEditFirstMouseDown;

				UIManager.SetFocus(InputContext.kICKeyboard, textField);
			}
		}
		
		public static void Show(ObjectGuid simGuid)
		{
			// Do not show a new blog dlg when a screenshot is being taken.
			if (ScreenGrabController.InProgress)
			{
				return;
			}
			// Nothing opens while a screenshot is being taken. The using block disposes of the
			// dialog once StartModal returns.
			using (BlogAppDialog dialog = new BlogAppDialog(simGuid)) 
            {
                dialog.StartModal();
            }
		}

		/// <summary>
		/// Passed to the base constructor as the layout name. As a static field it is initialized
		/// before any instance is built, so its place at the end of the class makes no difference.
		/// </summary>
		private static string kLayoutName = "BlogAppDialog";
	}
}
