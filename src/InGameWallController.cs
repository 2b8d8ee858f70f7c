/*
 * Runs the modal social wall dialog. It builds the player's wall posts, news (system) posts and
 * received gifts as stacked layout items inside scroll windows, and switches tab panels. It passes
 * likes, comments, deletions, flags, shares, and gift and job replies to the SocialFeatures wall
 * API and the Responder models. The static Show entry points construct an instance, push it on a
 * stack so GetActiveWallController can reach it, and block in StartModal until the dialog ends.
 * Selecting a tab sets mCurState, and UpdateState shows the matching panel and starts its data
 * load; the wall request calls back into UpdateWall, which either rebuilds every item or refreshes
 * counts in place. Each created control carries its post id, (post, comment) id pair or user id in
 * Tag, and the click handlers read it back from there.
 */
using System;
using System.Collections.Generic;
using Sims3.UI.Controller.SocialFeatures;
using Sims3.UI.Dialogs;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.SocialFeatures;
using Sims3.SimIFace.VideoRecording;

namespace Sims3.UI
{
	/// <summary>
	/// Modal dialog built from the "InGameWall" layout with export id 1, opened with
	/// PauseMode.PauseSimulator. The constructors fetch panel windows, tab controls and
	/// sub-controllers once, and they are reused until OnEnd. Many handlers queue work through
	/// Simulator.AddObject with one-shot tasks, so dialogs, browsers and wizards open after the
	/// current UI event returns.
	/// </summary>
	public class InGameWallController : ModalDialog
	{
		/// <summary>
		/// Layout name and export id handed to the ModalDialog base constructor by both instance
		/// constructors.
		/// </summary>
		static string kLayoutName = "InGameWall";
		static int kExportID = 1;

		/// <summary>
		/// Layout names for the per-item windows. AddWallPosts, UpdateNews, ShowIndividualPost and
		/// UpdateGiftPosts turn them into keys with CreateUILayoutKey(name, 0) each time they
		/// rebuild a list, and take export id 1 from each loaded layout as the item window.
		/// </summary>
		static string kThreadLayoutName = "PostThreadItem";
		static string kCommentItemLayoutName = "CommentPostItem";
		static string kGiftLayoutName = "OnlineGiftAd";

		/// <summary>
		/// Control ids kept outside ControlIDs. The first is looked up inside each gift item for
		/// its date text. The second finds the send-gift button of the single-post view. The third
		/// is matched against the focused text box id in OnTriggerOk to send a profile post.
		/// </summary>
		const uint kGiftPostDateTextID = 217091328;
		const uint kSinglePostGiftButtonID = 225887568;
		const uint kProfilePostTextID = 204728900;

		/// <summary>
		/// Upper bound on the wall posts AddWallPosts will consider. The loop index also advances
		/// over filtered posts, so with 30 or more posts of which 5 are filtered among the first
		/// 30, only 25 items are built.
		/// </summary>
		static uint mMaxPostsOnWall = 30;

		/// <summary>
		/// Signed-in account id from Accounts.GetID, used as the wall owner in every Wall query of
		/// this dialog. When it is 0 the constructors skip the avatar image setup, but the rest of
		/// the setup still runs.
		/// </summary>
		long mNucleusID = 0;
		/// <summary>
		/// Wall post count captured at the last full rebuild. UpdateWall compares it with the
		/// current count to choose between rebuilding every item and refreshing the existing ones.
		/// </summary>
		uint mNumPosts = 0;

		/// <summary>
		/// Current panel state; starts as WallPosts, the enum's first member. UpdateState reads it
		/// to decide which panel window to show, and several handlers branch on IndividualPosts to
		/// refresh the single-post view as well.
		/// </summary>
		InGameWallState mCurState = new InGameWallState();
		/// <summary>
		/// One panel window per InGameWallState value. UpdateState sets exactly one of these seven
		/// visible and hides the other six, so any new state needs a window here and a line in
		/// every case there.
		/// </summary>
		WindowBase mWallPostsWindow;
		WindowBase mIndividualPostWindow;
		WindowBase mFriendsListWindow;
		WindowBase mProfileWindow;
		WindowBase mBadgeWindow;
		WindowBase mNewsWindow;
		WindowBase mGiftsWindow;
		/// <summary>
		/// Sub-controllers created in SetupControls on the window handles of their panels.
		/// mChallengesController is replaced by a new instance in ShowBadgeCallback, so other code
		/// should not keep its own reference to it.
		/// </summary>
		FriendsListController mFriendsListController;
		PlayerProfileController mProfileController;
		ChallengesController mChallengesController;

		/// <summary>
		/// Post shown by the single-post view. HandleMoreCommentsClick and Show(long) set it, and
		/// ShowIndividualPost and the comment submission paths read it.
		/// </summary>
		long mCurrentPostId = 0;
		/// <summary>
		/// Tab controls cached by SetupControls. mBadgeTab's button starts disabled and only
		/// BadgeTabFinishedSetup enables it again.
		/// </summary>
		TabContainer mTabContainer = null;
		TabControl mProfileTab = null;
		TabControl mWallTab = null;
		TabControl mFriendsTab = null;
		TabControl mBadgeTab = null;
		/// <summary>
		/// Static, so the value outlives each dialog instance. OnTabSelect stores the id of every
		/// newly selected tab here.
		/// </summary>
		static ControlIDs mSelectedTab = ControlIDs.WallTab;

		/// <summary>
		/// Dialog instances currently inside StartModal. Each Show variant pushes before StartModal
		/// and pops after it returns, so nested openings stack up and the top is the innermost one
		/// still running.
		/// </summary>
		static Stack<InGameWallController> mActiveWallControllers = new Stack<InGameWallController>();

		/// <summary>
		/// Profile image key last applied to the avatar window. UpdateWall compares it with the
		/// current key so a changed avatar forces a full rebuild.
		/// </summary>
		Sims3.SimIFace.ResourceKey mAvatarImageKey = ResourceKey.kInvalidResourceKey;

		/// <summary>
		/// Background image for every news item, loaded once in LoadImages and assigned in
		/// UpdateNews.
		/// </summary>
		UIImage mNewsBGImage = null;

		/// <summary>
		/// Four button images in drawable-state order: normal, disabled, highlighted, active.
		/// SetFlagDeleteImage relies on this index order.
		/// </summary>
		UIImage[] mFlagPostImages = null;


		/// <summary>
		/// Control ids from the wall layouts, cast to uint for GetChildByID. Several ids (for
		/// example NumLikesText, PostAvatarImage, WallScrollingWindow) are reused across the
		/// thread, comment, news and gift layouts, so a lookup must start from the right item or
		/// panel to find the intended control.
		/// </summary>
		public enum ControlIDs
		{
			AvatarImage					= 203520112,
			WallUpdateScrollWin			= 203520113,
			IndividualPostScrollWin		= 203520114,
			ParentPostItem				= 203528848,
			AddCommentText				= 203528849,
			PostCommentButton			= 203528850,
			LikeComment					= 203528851,
			PostStatusButton			= 203528852,
			PostStatusText				= 203528853,
			MoreCommentText				= 203528854,
			PostFlagDeleteButton		= 203528855,
			PostAvatarImage				= 203527024,
			ThreadCommentScrollWin		= 203527025,
			ParentPostTitleText			= 203527026,
			ParentPostBodyText			= 203527027,
			TempCloseButton				= 203527028,
			GiftIcon					= 230313056,

			CommentTitleText			= 203593264,
			CommentBodyText				= 203593265,
			CommentFlagDeleteButton		= 203593266,
			CommentDateText				= 203593267,

			ThreadItemAutosize			= 203766400,
			CommentItemAutosize			= 203769040,

			WallUpdateWindow			= 204297808,
			NewsWindow					= 204297809,

			InGameWallContainerWindow	= 204397552,
			IndividualPostContainerWindow = 204397553,
			FriendListWindow			= 204809152,
			PlayerProfileWindow			= 204988816,
			BadgeWindow					= 204988817,
			NewsTabWindow				= 204988818,
			GiftTabWindow				= 204988819,

			TabContainer				= 204811024,
			WallTab						= 204811472,
			FriendsTab					= 204811488,
			PlayerProfileTab			= 204982096,
			BadgeTab					= 204982097,
			NewsTab						= 204982098,
			GiftTab						= 204982099,
			NewsScrollWin				= 205003411,
			LikePost					= 209659152,
			AcceptJob					= 210097312,
			DeclineJob					= 210097313,

			AcceptGift					= 224857600,
			DeclineGift					= 224857601,

			SharePhotoButton			= 210344624,
			AddFriendsWallButton		= 210344625,
			CommentPostItem_PlayerNameButton = 213125968,
			PostThreadItem_PlayerNameButton	= 213128880,
			PostShareButton				= 213708208,
			MemoryThumbnail				= 213708209,
			GiftIconWindow				= 232646752,
			PostAvatarButton			= 213897552,
			CommentPostAvatarButton		= 213898512,
			NumLikesText				= 213708210,
			PostDateText				= 216127728,
			SinglePostBackToWallButton	= 216336240,
			MemoryBackground			= 218743104,
			WallScrollingWindow			= 219075264,
			GiftContainerWindow			= 224774960,
			GiftScrollWin				= 224774961,
			PostFilterSettingButton		= 226425856,
			PostGiftButton				= 225887312,
			NoGiftMessageWindow			= 232630464,
			NoGiftSendGiftButton		= 232630465,
		}

		/// <summary>
		/// Count of post filter buttons; it matches the six non-zero flags in PostFilterFlags.
		/// </summary>
		public static uint kNumFilterButons = 6;

		/// <summary>
		/// One state per panel. SelectTab maps both WallPosts and IndividualPosts to the wall tab,
		/// and UpdateState clears the tab selection when it enters IndividualPosts.
		/// </summary>
		public enum InGameWallState
		{
			WallPosts,
			IndividualPosts,
			FriendsList,
			Profile,
			Badges,
			News,
			Gifts
		}

		/// <summary>
		/// Layout choices for UpdateScreenSpace: equal heights for the wall and news sections, or
		/// one of them enlarged while the other collapses.
		/// </summary>
		enum ScreenSpaceStates
		{
			EvenSpacing,
			MaxNewsSection,
			MaxWallSection
		}

		/// <summary>
		/// Crossroads time bit layout read by GetTimeString: minute in bits 0-5, hour in bits 6-10,
		/// day in bits 11-15, month in bits 16-19 and year in bits 20-31. Each field is (value
		/// &amp; mask) &gt;&gt; shift; for a value whose low 11 bits are 926, that gives hour 926
		/// &gt;&gt; 6 = 14 and minute 926 &amp; 63 = 30.
		/// </summary>
		static int CRTIME_MIN_SHIFT  =  0;
		static uint CRTIME_MIN_MASK 	= 63; // 0x0000003F;
		static int CRTIME_HOUR_SHIFT =  6;
		static uint CRTIME_HOUR_MASK 	= 1984; // 0x000007C0;
		static int CRTIME_DAY_SHIFT  = 11;
		static uint CRTIME_DAY_MASK 	= 63488; // 0x0000F800;
		static int CRTIME_MON_SHIFT  = 16;
		static uint CRTIME_MON_MASK 	= 983040; // 0x000F0000;
		static int CRTIME_YEAR_SHIFT = 20;
		static uint CRTIME_YEAR_MASK = 4293918720; // 0xFFF00000;

		/// <summary>
		/// Bitmask kept in mPostFilterFlags; a set bit hides the post types ShouldFilterPost maps
		/// to it. For example, flags 9 (Memories | UserPost) hides memory snapshots and plain user
		/// posts and shows everything else.
		/// </summary>
		public enum PostFilterFlags : uint
		{
			PostFilter_NoFilter = 0,
			PostFilter_Memories	= 1, //Flag 1 - memories
			PostFilter_Gifts = 2, //Flag 2 - Gifts
			PostFilter_SimPort = 4, //Flag 3 - SimPort
			PostFilter_UserPost = 8, //Flag 4 - User posts
			PostFilter_Badges = 16, //Flag 5 - Badges
			PostFilter_Exchange = 32
		}

		/// <summary>
		/// Filter bits read from the "PostFilterFlags" device option by the constructors, and
		/// re-read in ShowFriendProfileDialog to detect changes made while another dialog was open.
		/// </summary>
		uint mPostFilterFlags = 0;

		/// <summary>
		/// Pairs a window with the post id, and for comments also the comment id, whose image it
		/// shows.
		/// </summary>
		struct ImageToUpdate
		{
			public WindowBase Image;

			public long PostId;

			// For comments
			public bool IsComment;
			public long CommentId;

			/// <summary>
			/// Post-image form; it sets IsComment to false and CommentId to 0.
			/// </summary>
			public ImageToUpdate(WindowBase image, long postId)
			{
				Image = image;
				PostId = postId;
				IsComment = false;
				CommentId = 0;
			}

			/// <summary>
			/// Comment-image form that sets every field from its arguments.
			/// </summary>
			public ImageToUpdate(WindowBase image, long postId, bool isComment, long commmentId)
			{
				Image = image;
				PostId = postId;
				IsComment = isComment;
				CommentId = commmentId;
			}
		}

		/// <summary>
		/// Returns the innermost dialog still running StartModal. Stack.Peek throws
		/// InvalidOperationException when no Show call is active, so callers must only use it while
		/// a wall dialog is open.
		/// </summary>
		public static InGameWallController GetActiveWallController()
		{
			return mActiveWallControllers.Peek();
		}

		/// <summary>
		/// Passed to ChallengesController as its callback. It goes through SelectTab, so the tab
		/// container raises OnTabSelect, which resets the profile to the signed-in account and
		/// updates the state.
		/// </summary>
		public void AvatarClicked()
		{
			SelectTab(InGameWallState.Profile);
		}

		/// <summary>
		/// Ends the dialog with CancelID, which SetupControls sets to the close button's id; OnEnd
		/// then undoes the constructor's UI setup.
		/// </summary>
		public void End()
		{
			EndDialog(CancelID);
		}

		/// <summary>
		/// Finds the tab control for a state and selects it through mTabContainer. The container
		/// raises OnTabSelect, which sets mCurState and calls UpdateState, so callers do not set
		/// the state themselves. It needs mTabContainer, which SetupControls assigns.
		/// </summary>
		void SelectTab(InGameWallState state)
		{
			TabControl control = null;
			switch (state) {
				case InGameWallState.WallPosts:
				case InGameWallState.IndividualPosts:
					control = mModalDialogWindow.GetChildByID((uint) InGameWallController.ControlIDs.WallTab, true) as TabControl;
					break;
				case InGameWallState.FriendsList:
					control = mModalDialogWindow.GetChildByID((uint) InGameWallController.ControlIDs.FriendsTab, true) as TabControl;
					break;
				case InGameWallState.Profile:
					control = mModalDialogWindow.GetChildByID((uint) InGameWallController.ControlIDs.PlayerProfileTab, true) as TabControl;
					break;
				case InGameWallState.Badges:
					control = mModalDialogWindow.GetChildByID((uint) InGameWallController.ControlIDs.BadgeTab, true) as TabControl;
					break;
				case InGameWallState.News:
					control = mModalDialogWindow.GetChildByID((uint) InGameWallController.ControlIDs.NewsTab, true) as TabControl;
					break;
				case InGameWallState.Gifts:
					control = mModalDialogWindow.GetChildByID((uint) InGameWallController.ControlIDs.GiftTab, true) as TabControl;
					break;
			}

			// Nothing is selected when the lookup fails or the found window is not a TabControl.
			if (control != null)
				mTabContainer.SelectTab(control);
		}

		#region Constructor
		/// <summary>
		/// Default constructor. Setup runs inside a try block, and any exception ends the dialog
		/// with CancelID instead of escaping the constructor, so Show still reaches StartModal and
		/// the using block.
		/// </summary>
		public InGameWallController()
			: base(kLayoutName, kExportID, false, PauseMode.PauseSimulator, null)
		{
			try
			{
				// An active video recording is stopped before the modal opens.
				if (VideoRecorder.Status == Status.Recording)
				{
					UIUtils.StopVideoRecorder();
				}

				// Loads the stored filter bits into mPostFilterFlags before any wall items are
				// built.
				DeviceConfig.GetOption("PostFilterFlags", out mPostFilterFlags);

				// Darkens the background, makes this window modal and sets the dialog cursor;
				// OnEnd reverses all three.
				UIManager.DarkenBackground(true);

				UIManager.BeginModal(mModalDialogWindow);

				UIManager.SetOverrideCursor(0x05aed100);

				// Save is disabled while the dialog is open; OnEnd sets it back to false.
				Responder.Instance.OptionsModel.UIDisableSave = true;
				mNucleusID = Sims3.SimIFace.SocialFeatures.Accounts.GetID();
				if (mNucleusID != 0)
				{
					Window avatarImage = mModalDialogWindow.GetChildByID((uint)ControlIDs.AvatarImage, true) as Window;
					if (avatarImage != null)
					{
						// Kept in mAvatarImageKey so the first UpdateWall compares against the
						// image already shown.
						mAvatarImageKey = Sims3.SimIFace.SocialFeatures.Profile.GetProfileImage(mNucleusID);
						avatarImage.SetImageThumbnail(mAvatarImageKey, ThumbnailSize.ExtraLarge);
						// The Tag holds the account id; OnAvatarClicked reads it back to show that
						// profile.
						avatarImage.Tag = mNucleusID;
						avatarImage.MouseDown += OnAvatarClicked;
					}
				}

				// The panel windows must be fetched before SetupControls, which searches inside
				// mWallPostsWindow, mIndividualPostWindow and mGiftsWindow.
				mWallPostsWindow = mModalDialogWindow.GetChildByID((uint) ControlIDs.InGameWallContainerWindow, true);
				mIndividualPostWindow = mModalDialogWindow.GetChildByID((uint) ControlIDs.IndividualPostContainerWindow, true);
				mNewsWindow = mModalDialogWindow.GetChildByID((uint) ControlIDs.NewsTabWindow, true);
				mGiftsWindow = mModalDialogWindow.GetChildByID((uint) ControlIDs.GiftTabWindow, true);

    			// Loads the news background and flag images that UpdateNews and SetFlagDeleteImage
    			// assign later.
    			LoadImages();

				SetupControls();

				// Makes the badge tab itself visible; its button stays disabled from SetupControls
				// until ChallengesController reports that setup has finished.
				TabControl newsTab = mModalDialogWindow.GetChildByID((uint) ControlIDs.BadgeTab, true) as TabControl;
				newsTab.Visible = true;					
			}
			catch (Exception e)
			{
				// Any failure in the setup above ends the dialog with the cancel id.
				EndDialog(CancelID);
			}
		}

		/// <summary>
		/// A construtor that sets the player profile as the first thing we see.
		/// </summary>
		/// <param name="profileId">NucleusId of the player for which to show the profile.</param>
		public InGameWallController(long profileId)
			: base(kLayoutName, kExportID, false, PauseMode.PauseSimulator, null)
		{
			// Same setup as the default constructor, but without the video recorder check, and
			// ending with a request to show the given player's profile.
			try
			{
				UIManager.DarkenBackground(true);

				UIManager.BeginModal(mModalDialogWindow);

				DeviceConfig.GetOption("PostFilterFlags", out mPostFilterFlags);

				UIManager.SetOverrideCursor(0x05aed100);

				Responder.Instance.OptionsModel.UIDisableSave = true;
				mNucleusID = Sims3.SimIFace.SocialFeatures.Accounts.GetID();
				if (mNucleusID != 0)
				{
					Window avatarImage = mModalDialogWindow.GetChildByID((uint)ControlIDs.AvatarImage, true) as Window;
					if (avatarImage != null)
					{
						Sims3.SimIFace.ResourceKey imageKey = Sims3.SimIFace.SocialFeatures.Profile.GetProfileImage(mNucleusID);
						avatarImage.SetImageThumbnail(imageKey, ThumbnailSize.ExtraLarge);
						avatarImage.Tag = mNucleusID;
						avatarImage.MouseDown += OnAvatarClicked;
					}
				}

				mWallPostsWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.InGameWallContainerWindow, true);
				mIndividualPostWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.IndividualPostContainerWindow, true);
				mNewsWindow = mModalDialogWindow.GetChildByID((uint) ControlIDs.NewsTabWindow, true);
				mGiftsWindow = mModalDialogWindow.GetChildByID((uint) ControlIDs.GiftTabWindow, true);

				LoadImages();
				SetupControls();

				TabControl newsTab = mModalDialogWindow.GetChildByID((uint) ControlIDs.BadgeTab, true) as TabControl;
				newsTab.Visible = true;

				// Queues ShowFriendProfileDialog as a simulator task, so the friend profile opens
				// after construction and StartModal. No profile opens when profileId is the
				// signed-in account.
				FriendProfileClickedCallback(profileId);
			}
			catch (Exception e)
			{
				EndDialog(CancelID);
			}
		}

		/// <summary>
		/// Shows the localized "not connected" title and message. Every network action in this
		/// class calls this when OnlineFeatures reports no internet connection.
		/// </summary>
		public static void ShowConnectionError()
		{
			SimpleMessageDialog.Show(
					Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitle"), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitleMsg"));
		}


		/// <summary>
		/// Wires the controls that exist in the layout before any items are built. The post and
		/// comment buttons start disabled and the text-change handlers enable them once there is
		/// text. It creates the friends, profile and challenges sub-controllers, and sets CancelID
		/// to the close button's id.
		/// </summary>
		void SetupControls()
		{
			Button closeButton = mModalDialogWindow.GetChildByID((uint) ControlIDs.TempCloseButton, true) as Button;
			closeButton.Click += OnCloseButtonClick;
			closeButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/InGameWall/ToolTip:Cancel");

			TextEdit postStatusWindow = mWallPostsWindow.GetChildByID((uint) ControlIDs.PostStatusText, true) as TextEdit;
			// The text boxes start disabled with placeholder text; the first mouse down enables
			// and clears them (see OnTextEditFirstMouseDown).
			postStatusWindow.MouseDown += OnTextEditFirstMouseDown;
			postStatusWindow.TextChange += OnPostStatusTextChanged;

			TextEdit individualCommentWindow = mIndividualPostWindow.GetChildByID((uint) ControlIDs.AddCommentText, true) as TextEdit;
			individualCommentWindow.MouseDown += OnTextEditFirstMouseDown;
			individualCommentWindow.TextChange += OnIndividualCommentChanged;

			Button wallPostButton = mWallPostsWindow.GetChildByID((uint) ControlIDs.PostStatusButton, true) as Button;
			wallPostButton.Click += OnPostStatusClicked;
			// Stays disabled until OnPostStatusTextChanged sees a non-empty caption.
			wallPostButton.Enabled = false;

			Button individualPostButton = mIndividualPostWindow.GetChildByID((uint) ControlIDs.PostCommentButton, true) as Button;
			individualPostButton.Click += OnPostCommentClicked;
			individualPostButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:AddComment");
			individualPostButton.Enabled = false;

			Button sharePhotoButton = mWallPostsWindow.GetChildByID((uint) ControlIDs.SharePhotoButton, true) as Button;
			sharePhotoButton.Click += OnShareMemoriesClicked;

			Button addFriendsWallButton = mWallPostsWindow.GetChildByID((uint) ControlIDs.AddFriendsWallButton, true) as Button;
			addFriendsWallButton.Click += OnAddFriendsFromWall;

			// The single-post view keeps its item between visits, so its flag button handler is
			// attached once here; ShowIndividualPost only updates the button's Tag.
			Window parentPostItem = mIndividualPostWindow.GetChildByID((uint) ControlIDs.ParentPostItem, true) as Window;

			Button postFlagButton = parentPostItem.GetChildByID((uint) ControlIDs.PostFlagDeleteButton, true) as Button;
			postFlagButton.Click += OnDeletePostClicked;

			Button backToWallButton = mIndividualPostWindow.GetChildByID((uint) ControlIDs.SinglePostBackToWallButton, true) as Button;
			backToWallButton.Click += OnBackToWallClicked;

			// OnTabSelect drives all panel switching from the tab container's selection events.
			mTabContainer = mModalDialogWindow.GetChildByID((uint)InGameWallController.ControlIDs.TabContainer, true) as TabContainer;
			mTabContainer.TabSelect += new TabContainer.TabSelectHandler(OnTabSelect);

			mProfileTab = mModalDialogWindow.GetChildByID((uint)InGameWallController.ControlIDs.PlayerProfileTab, true) as TabControl;
			mWallTab = mModalDialogWindow.GetChildByID((uint)InGameWallController.ControlIDs.WallTab, true) as TabControl;
			mFriendsTab = mModalDialogWindow.GetChildByID((uint)InGameWallController.ControlIDs.FriendsTab, true) as TabControl;
			mBadgeTab = mModalDialogWindow.GetChildByID((uint)InGameWallController.ControlIDs.BadgeTab, true) as TabControl;
			// Disabled until the challenges controller calls BadgeTabFinishedSetup. OnTabSelect
			// also refuses the badge tab while IsFinishedSetup is false.
			mBadgeTab.Button.Enabled = false;

			mFriendsListWindow = mModalDialogWindow.GetChildByID((uint) ControlIDs.FriendListWindow, true);
			// Clicking a friend in the list calls FriendProfileClickedCallback, which opens that
			// friend's profile dialog.
			CrossroadsFriendsWindowBase.FriendClickedCallback friendClicked = new CrossroadsFriendsWindowBase.FriendClickedCallback(FriendProfileClickedCallback);
			mFriendsListController = new FriendsListController(mFriendsListWindow.WinHandle, mNucleusID, friendClicked);

			mProfileWindow = mModalDialogWindow.GetChildByID((uint) ControlIDs.PlayerProfileWindow, true);
			// The profile controller gets this dialog, a callback that opens the badge view for a
			// player, and OnUserClick for name and avatar buttons.
			PlayerProfileController.ShowBadgesCallback showBadges = new PlayerProfileController.ShowBadgesCallback(ShowBadgeCallback);
			mProfileController = new PlayerProfileController(mProfileWindow.WinHandle, mNucleusID, this, showBadges, OnUserClick);

			mBadgeWindow = mModalDialogWindow.GetChildByID((uint) ControlIDs.BadgeWindow, true);
			// The challenges controller can call AvatarClicked to switch to the profile tab, and
			// BadgeTabFinishedSetup to enable the badge tab.
			mChallengesController = new ChallengesController(mBadgeWindow.WinHandle, new Function(AvatarClicked),
					new Function(BadgeTabFinishedSetup));

			// End and OnCloseButtonClick use CancelID, so they end the dialog with the same id as
			// this close button.
			CancelID = (uint)ControlIDs.TempCloseButton;

			ScrollWindow individualPostScroll = mIndividualPostWindow.GetChildByID((uint) ControlIDs.IndividualPostScrollWin, true) as ScrollWindow;
			individualPostScroll.MouseWheel += OnIndividualViewMouseWheel;
			// ArrowDelta is the pixel step per wheel notch in OnIndividualViewMouseWheel.
			individualPostScroll.VerticalScrollBar.ArrowDelta = 75;

			// The wall and news scroll windows share OnMouseWheel, which moves each one's
			// WallScrollingWindow child.
			ScrollWindow updateScroll = mModalDialogWindow.GetChildByID((uint) ControlIDs.WallUpdateScrollWin, true) as ScrollWindow;
			updateScroll.MouseWheel += OnMouseWheel;

			ScrollWindow newsWindow = mModalDialogWindow.GetChildByID((uint) ControlIDs.NewsScrollWin, true) as ScrollWindow;
			newsWindow.MouseWheel += OnMouseWheel;

			// The wall panel and the profile panel each have a filter button, and both open the
			// same filter settings page.
			Button postFilterButton = mWallPostsWindow.GetChildByID((uint) ControlIDs.PostFilterSettingButton, true) as Button;
			postFilterButton.Click += OnWallFilterButtonClicked;
			postFilterButton = mProfileWindow.GetChildByID((uint) ControlIDs.PostFilterSettingButton, true) as Button;
			postFilterButton.Click += OnWallFilterButtonClicked;

			Button sendGiftButton = mGiftsWindow.GetChildByID((uint) ControlIDs.NoGiftSendGiftButton, true) as Button;
			sendGiftButton.Click += OnSendGiftClicked;
		}

		/// <summary>
		/// Launches the gift wizard without a recipient as a queued task instead of inside the
		/// click event.
		/// </summary>
		void OnSendGiftClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionTask(Responder.Instance.OnlineGiftingWizardModel.LaunchWizard));
		}
		#endregion

		/// <summary>
		/// Queues the filter page so the browser opens after the click event returns.
		/// </summary>
		void OnWallFilterButtonClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionTask(ShowWallFilterSettings));
		}

		/// <summary>
		/// Opens the filter section of the privacy settings page in the in-game browser when logged
		/// in; otherwise it shows a log-in message. After a filter change, the registered callback
		/// rebuilds both walls.
		/// </summary>
		private void ShowWallFilterSettings()
		{
			if (Sims3.SimIFace.SocialFeatures.Accounts.IsLoggedIn())
			{
				string authToken = Sims3.SimIFace.SocialFeatures.Accounts.GetLoginToken();
				string city = StringTable.GetLocale();
				// Converts a hyphenated locale such as "en-us" into "en_US" for the page's locale
				// parameter.
				string[] sCity = city.Split('-');
				city = sCity[0] + "_" + sCity[1].ToUpper();
				string uri = "igPrivacySettings.html?locale=" + city + "&privacySettings=collapse&wallFilterSettings=expand&shareSettings=collapse&encryptedLoginToken=" + authToken;

				// The relative page address is set before the browser is shown, and the callback
				// is registered so the wall rebuilds once the filter is changed there.
				OnlineFeatures.OverrideInGameBrowserUrlXroads(uri);
				Responder.Instance.ConnectedDialogModel.SetGetWallAfterFilterChangeCallback(UpdateWallOnFilterChange);
				InGameBrowser.ShowWithoutNavigationButtons("SocialFeatures:PrivacySettings");
			}
			else
			{
				SimpleMessageDialog.Show(string.Empty,
					Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:LogInToUseThisFeature"));
			}
		}

		/// <summary>
		/// Forces a rebuild of this dialog's wall and of the profile panel's wall after the filter
		/// settings page reports a change. The parameters are not read.
		/// </summary>
		public void UpdateWallOnFilterChange(object parameters)
		{
			UpdateWall(true);
			mProfileController.BuildWall(true);
		}

		/// <summary>
		/// Scrolls by moving the WallScrollingWindow child directly instead of setting the scroll
		/// bar value, then calls Update so the container refreshes. The offset is clamped to the
		/// bar's range before the move.
		/// </summary>
		void OnMouseWheel(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			ScrollWindow container = sender as ScrollWindow;
			WindowBase postsWindow = sender.GetChildByID((uint) ControlIDs.WallScrollingWindow, true);

			if (container.VerticalScrollBar.Visible)
			{
				int dir;
				// Converts the wheel delta into whole steps, with the sign flipped so that a
				// positive delta scrolls up. A delta of 120 gives -1 and -240 gives 2. A small
				// delta such as 50 divides to 0 and the next line still turns it into one step,
				// here -1.
				dir = -(eventArgs.MouseWheelDelta / 100);
				if (dir == 0)
					dir = (eventArgs.MouseWheelDelta < 0) ? 1 : -1;

				// Nothing moves when the bar is already at the end in the scroll direction.
				if (dir < 0 && !container.VerticalScrollBar.AtTop() || dir > 0 && !container.VerticalScrollBar.AtBottom())
				{
					int offset = dir * container.VerticalScrollBar.ArrowDelta;
					// Clamps the upward move. With Value 10, MinValue 0 and ArrowDelta 75, dir -1
					// gives offset -75. Because 10 - 75 < 0, the offset becomes 0 - 10 = -10, so
					// the content moves down by only 10.
					offset = (container.VerticalScrollBar.Value + offset < container.VerticalScrollBar.MinValue) ?
						container.VerticalScrollBar.MinValue - container.VerticalScrollBar.Value : offset;
					// Clamps the downward move so Value + offset stays at or below UpperBoundValue
					// - VisibleRange, the last position at which a full page is still visible.
					offset = (container.VerticalScrollBar.Value + offset >
							 container.VerticalScrollBar.UpperBoundValue - container.VerticalScrollBar.VisibleRange) ?
							 container.VerticalScrollBar.UpperBoundValue - container.VerticalScrollBar.VisibleRange - container.VerticalScrollBar.Value
							 : offset;

					// Setting the scrollbar's value will reposition all the children so we have to do it manually
					postsWindow.Position = new Vector2(postsWindow.Position.x, postsWindow.Position.y - offset);
					container.Update();
				}
			}
		}

		/// <summary>
		/// Same wheel arithmetic as OnMouseWheel, but it moves the parent of the single-post view's
		/// ParentPostItem, which holds the post and all its comments.
		/// </summary>
		void OnIndividualViewMouseWheel(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			WindowBase postWindow = mIndividualPostWindow.GetChildByID((uint) ControlIDs.ParentPostItem, true).Parent;

			ScrollWindow container = sender as ScrollWindow;

			if (container.VerticalScrollBar.Visible)
			{
				int dir;
				dir = -(eventArgs.MouseWheelDelta / 100);
				if (dir == 0)
					dir = (eventArgs.MouseWheelDelta < 0) ? 1 : -1;

				if (dir < 0 && !container.VerticalScrollBar.AtTop() || dir > 0 && !container.VerticalScrollBar.AtBottom())
				{
					int offset = dir * container.VerticalScrollBar.ArrowDelta;
					offset = (container.VerticalScrollBar.Value + offset < container.VerticalScrollBar.MinValue) ?
						container.VerticalScrollBar.MinValue - container.VerticalScrollBar.Value : offset;
					offset = (container.VerticalScrollBar.Value + offset >
								 container.VerticalScrollBar.UpperBoundValue - container.VerticalScrollBar.VisibleRange) ?
								 container.VerticalScrollBar.UpperBoundValue - container.VerticalScrollBar.VisibleRange -
								 container.VerticalScrollBar.Value : offset;

					// Setting the scrollbar's value will reposition all the children so we have to do it manually
					postWindow.Position = new Vector2(postWindow.Position.x, postWindow.Position.y - offset);
					container.Update();
				}
			}
		}

		/// <summary>
		/// Loads the news background and the four flag button images once per dialog.
		/// </summary>
		void LoadImages()
		{
			mNewsBGImage = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("NewsPost_BG", 0));

			// Load all possible flag images
			mFlagPostImages = new UIImage[4];
			mFlagPostImages[0] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("FlagPost_Normal", 0));
			mFlagPostImages[1] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("FlagPost_Disabled", 0));
			mFlagPostImages[2] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("FlagPost_Highlighted", 0));
			mFlagPostImages[3] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("FlagPost_Active", 0));
		}

		#region UpdateFunctions
		/// <summary>
		/// Requests fresh wall posts, which call UpdateWall when they arrive, and system posts,
		/// which call UpdateNews. UpdateState calls it each time the wall panel is shown.
		/// </summary>
		void Update()
		{
			Responder.Instance.ConnectedDialogModel.RequestWallPosts(mNucleusID, CROSSROADSWALLFILTERTYPE.WALLFILTER_ALL, UpdateWall);

			// Show news feed even if not logged in
			Responder.Instance.ConnectedDialogModel.RequestSystemPosts(mNucleusID, UpdateNews);

		}

		/// <summary>
		/// Runs UpdateWall on the wall data already held, without a new request. The bool is boxed
		/// so UpdateWall can read it as its force flag; false still rebuilds if the post count or
		/// avatar changed.
		/// </summary>
		void UpdateWallWithNoRequest(bool forceUpdate)
		{
			UpdateWall(forceUpdate);
		}

		/// <summary>
		/// Chooses between a full rebuild and an in-place refresh. Only a boxed bool argument can
		/// force the rebuild, so a request callback passing another object or null leaves
		/// forceUpdate false. The rebuild also happens when the post count or profile image differs
		/// from what AddWallPosts last recorded.
		/// </summary>
		void UpdateWall(object parameters)
		{
			bool forceUpdate = false;
			if (parameters != null && parameters.GetType() == typeof(bool))
			{
				forceUpdate = (bool) parameters;
			}

			if ((mNumPosts != Sims3.SimIFace.SocialFeatures.Wall.GetNumberOfWallPosts(mNucleusID)) ||
				(mAvatarImageKey != Sims3.SimIFace.SocialFeatures.Profile.GetProfileImage(mNucleusID)) ||
				forceUpdate)
			{
				// FIX FOR JIRA #1335 - FORCED THIS TO BE QUEUED AS A TASK
				Simulator.AddObject(new OneShotFunctionTask(AddWallPosts));
			}
			else
			{
				// Same posts as last time, so only times, like counts and like-button states are
				// refreshed.
				UpdateWallPosts();
			}
		}

		/// <summary>
		/// Returns true when the filter bit for the post's type is set. Types with no case here,
		/// such as SYSTEM_FRIENDADDED or RETURNGIFT_SEND, are never filtered. For example, a
		/// MEMORY_SNAPSHOT post with flags 1 returns true and is hidden.
		/// </summary>
		public static bool ShouldFilterPost(CROSSROADSWALLPOSTTYPE postType, uint flags)
		{
			switch (postType)
			{
			case CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_PLAIN:
				return (flags & (uint) PostFilterFlags.PostFilter_UserPost) != 0;
			case CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_JOBHISTORY_HOST:
			case CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_JOBHISTORY_SEND:
			case CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_AUTO_HOSTINGCAR:
			case CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_AUTO_JOBREFERRAL:
				return (flags & (uint) PostFilterFlags.PostFilter_SimPort) != 0;
			case CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_MEMORY_SNAPSHOT:
				return (flags & (uint) PostFilterFlags.PostFilter_Memories) != 0;
			case CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_EXCHANGE_BUY:
			case CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_EXCHANGE_SELL:
				return (flags & (uint) PostFilterFlags.PostFilter_Exchange) != 0;
			case CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_CHALLENGE_COMPLETE:
				return (flags & (uint) PostFilterFlags.PostFilter_Badges) != 0;
			case CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_GIFT_SEND:
				return (flags & (uint) PostFilterFlags.PostFilter_Gifts) != 0;
			}

			return false;
		}

		/// <summary>
		/// This function re-creates all of the posts in the wall ScrollWindow
		/// </summary>
		void AddWallPosts()
		{
			// Clears the wall scroll window and builds one item per shown post. Each item gets its
			// text, author, time, likes, at most two preview comments, type-specific images and
			// action buttons, then is stacked below the previous one. The content height is set to
			// the bottom of the last item so the scroll range covers the whole list.
			ResourceKey parentItemKey = ResourceKey.CreateUILayoutKey(kThreadLayoutName, 0);
			ResourceKey commentItemKey = ResourceKey.CreateUILayoutKey(kCommentItemLayoutName, 0);

			ScrollWindow modalWindow = mModalDialogWindow.GetChildByID((uint) ControlIDs.WallUpdateScrollWin, true) as ScrollWindow;

			if (modalWindow != null)
			{
				// A wheel notch scrolls 75 pixels in OnMouseWheel.
				modalWindow.VerticalScrollBar.ArrowDelta = 75;
				Window contentWindow = modalWindow.GetChildByID((uint) ControlIDs.WallScrollingWindow, true) as Window;

				// Current server time is read once, so every relative time string in this rebuild
				// is measured against the same moment.
				uint crTime = Sims3.SimIFace.SocialFeatures.Accounts.GetCrossroadsTime();

				Window individualPost;
				// Old items are removed by finding any remaining ParentPostItem and destroying its
				// parent, the whole item, until the recursive search finds none.
				while ((individualPost = (contentWindow.GetChildByID((uint) ControlIDs.ParentPostItem, true) as Window)) != null)
					contentWindow.DestroyChild(individualPost.Parent);

				// Recording the count and avatar key here is what lets the next UpdateWall tell
				// whether another rebuild is needed.
				mNumPosts = Sims3.SimIFace.SocialFeatures.Wall.GetNumberOfWallPosts(mNucleusID);
				mAvatarImageKey = Sims3.SimIFace.SocialFeatures.Profile.GetProfileImage(mNucleusID);

				Window myAvatarImage = mModalDialogWindow.GetChildByID((uint)ControlIDs.AvatarImage, true) as Window;
				if (myAvatarImage != null)
				{
					myAvatarImage.SetImageThumbnail(mAvatarImageKey, ThumbnailSize.ExtraLarge);
				}

				// Running y position; each item is placed here and the value then moves to that
				// item's bottom edge.
				float currentItemCreationY = 0;
				for ( uint postIndex = 0; postIndex < mNumPosts && postIndex < mMaxPostsOnWall; postIndex++ )
				{
					long postId = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostXroadsID(mNucleusID, postIndex);
					uint numComments = Sims3.SimIFace.SocialFeatures.Wall.GetNumberOfComments(mNucleusID, postId);

					// Check to see if this post has a filterable post type
					CROSSROADSWALLPOSTTYPE postType = (CROSSROADSWALLPOSTTYPE) Sims3.SimIFace.SocialFeatures.Wall.GetWallPostType(mNucleusID, postId);
					long posterId = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostNucleusID(mNucleusID, postId);

					// Job history and referral posts are treated alike. They hide the comment,
					// like and flag controls, get a special background, and may show accept and
					// decline job buttons.
					bool badFlag = (postType == CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_JOBHISTORY_HOST) ||
								   (postType == CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_JOBHISTORY_SEND) ||
								   (postType == CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_AUTO_JOBREFERRAL);

					bool giftPost = (postType == CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_GIFT_SEND);

					// Filter the post
					if (!ShouldFilterPost(postType, mPostFilterFlags))
					{
						WindowBase item =
						   UIManager.LoadLayoutAndAddToWindow(parentItemKey, contentWindow).GetWindowByExportID(1);

						Text title = item.GetChildByID((uint)ControlIDs.ParentPostTitleText, true) as Text;
						if (title != null)
						{
							// System gifts show a localized developer-gift title; other posts show
							// their author's name.
							title.Caption = Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostIsSystemGift(mNucleusID, postId) ?
											Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures/DevGift:Title") :
											Sims3.SimIFace.SocialFeatures.Wall.GetWallPostAuthor(mNucleusID, postId);
						}

						Button postNameButton = item.GetChildByID((uint)ControlIDs.PostThreadItem_PlayerNameButton, true) as Button;
						if (postNameButton != null)
						{
							postNameButton.Tag = posterId;
							if(title != null)
							{
								// Turning AutoSize off then on resizes the title to its new
								// caption. The name button then takes the title's area at the
								// origin, so its clickable region matches the text.
								title.AutoSize(false);
								title.AutoSize(true);
								postNameButton.Area = title.Area;
								postNameButton.Position = new Vector2(0.0f, 0.0f);
							}
						}
						postNameButton.Click += OnUserClick;

						Text post = item.GetChildByID((uint) ControlIDs.ParentPostBodyText, true) as Text;

						// Gift posts combine an optional product string with a message. With an
						// empty product string the caption is the default message (developer or
						// normal) or the post's own text. Otherwise the message is appended after
						// a blank line. For example, product string "P" with a non-developer
						// default text gives "P\n\n" followed by the localized default message.
						if (giftPost)
						{
							string giftText = Responder.Instance.OnlineGiftingModel.GetGiftEPString(
											  (ProductVersion) Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostGiftParam(mNucleusID, postId));

							if (giftText == string.Empty)
							{
								//Figure out if we have a default gift message and use that instead
								if (Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostDefaultText(mNucleusID, postId))
								{
									if (Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostGiftType(mNucleusID, postId) ==
										(int) CRGAMES.CRGAMES_SERVER_DEVELOPER)
									{
										post.Caption = Responder.Instance.LocalizationModel.LocalizeString(
													   "UI/Caption/OnlineGifting:DevGiftMesage");
									}
									else
									{
										post.Caption = Responder.Instance.LocalizationModel.LocalizeString(
													   "UI/Caption/OnlineGifting:DefaultGiftMessage");
									}
								}
								else
								{
									post.Caption = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostText(mNucleusID, postId);
								}
							}
							else
							{
								//Figure out if we have a default gift message and use that instead
								if (Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostDefaultText(mNucleusID, postId))
								{
									if (Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostGiftType(mNucleusID, postId) ==
										(int) CRGAMES.CRGAMES_SERVER_DEVELOPER)
									{
										giftText = giftText + "\n\n" + Responder.Instance.LocalizationModel.LocalizeString(
												   "UI/Caption/OnlineGifting:DevGiftMesage");
									}
									else
									{
										giftText = giftText + "\n\n" + Responder.Instance.LocalizationModel.LocalizeString(
												   "UI/Caption/OnlineGifting:DefaultGiftMessage");
									}
									post.Caption = giftText;
								}
								else
								{
									giftText = giftText + "\n\n" + Sims3.SimIFace.SocialFeatures.Wall.GetWallPostText(mNucleusID, postId);
									post.Caption = giftText;
								}
							} 
						}
						else if (postType == CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_RETURNGIFT_SEND)
						{
							string packageID = Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostGiftHALId(mNucleusID, postId);
							string[] originalPackageIDs = packageID.Split(',');
							ulong temp = 0;
							if (originalPackageIDs.Length > 1)
							{
								var message = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/OnlineGifting/ReturnPost:PackagePostText");

								foreach (string packageId in originalPackageIDs)
								{
									message += "\n  ";
									if (ulong.TryParse(packageId, out temp))
									{
										message += Responder.Instance.LocalizationModel.LocalizeString(temp);
									}
									else
									{
										message += Responder.Instance.LocalizationModel.LocalizeString(packageId);
									}
								}
								post.Caption = message;
							}
							else if (ulong.TryParse(packageID, out temp))
							{
								post.Caption = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/OnlineGifting/ReturnPost:PostText", Responder.Instance.LocalizationModel.LocalizeString(temp));
							}
							else
							{
								post.Caption = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/OnlineGifting/ReturnPost:PostText", Responder.Instance.LocalizationModel.LocalizeString(packageID));
							}
						}
						else if (post != null)
						{
							post.Caption = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostText(mNucleusID, postId);
						} 

						TextEdit commentText = item.GetChildByID((uint) ControlIDs.AddCommentText, true) as TextEdit;

						if (commentText != null)
						{
							commentText.MouseDown += OnTextEditFirstMouseDown;
							// The comment box row is hidden for job and gift posts. Tag holds the
							// post id so the comment button in the same parent can send to it.
							commentText.Parent.Visible = (!badFlag && !giftPost);
							commentText.Tag = postId;
							commentText.TextChange += OnAddCommentTextChanged;
						}

						Button moreCommentText = item.GetChildByID((uint) ControlIDs.MoreCommentText, true) as Button;
						if (moreCommentText != null)
						{
							// The "more comments" button opens the single-post view through
							// HandleMoreCommentsClick, which reads the post id from Tag.
							moreCommentText.MouseDown += OnThreadClicked;
							moreCommentText.Tag = postId;
							moreCommentText.Visible = (!badFlag && !giftPost);
						}

						// The send-gift button's Tag holds the poster id; OnPostGiftClicked checks
						// friendship again at click time.
						Button sendGiftPost = item.GetChildByID((uint) ControlIDs.PostGiftButton, true) as Button;
						sendGiftPost.Tag = posterId;
						sendGiftPost.Click += OnPostGiftClicked;

						// Hide the button if it's our post OR we're not friends
						if (Sims3.SimIFace.SocialFeatures.Friends.GetFriendStatusID(posterId) != CRFRIENDSTATUS.CRFRIENDSTATUS_FRIENDS 
							|| posterId == mNucleusID)
						{
							sendGiftPost.Visible = false;
						}

						Text postTime = item.GetChildByID((uint) ControlIDs.PostDateText, true) as Text;
						if (postTime != null)
						{
							uint creationTime = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostTime(mNucleusID, postId);
							// Shows a relative time string computed from the server time read
							// before the loop.
							postTime.Caption = GetTimeString(crTime, creationTime);
							postTime.Tag = postId;
						}

						Text like = item.GetChildByID((uint) ControlIDs.NumLikesText, true) as Text;
						if (like != null)
						{
							// Like count text and the post id in Tag, which UpdateWallPosts reads
							// back when it refreshes in place.
							like.Caption = LocalizeLikeText((uint)Sims3.SimIFace.SocialFeatures.Wall.GetNumberOfLikes(mNucleusID, postId));
							like.Visible = (!badFlag && !giftPost);
							like.Tag = postId;
						}                      

						// With fewer than 3 comments every comment fits in the preview, so the
						// "more" button is hidden and its row collapsed to zero height.
						if (numComments < 3)
						{
							moreCommentText.Visible = false;
							UpdateWindowHeight(moreCommentText.Parent, 0.0f);
						}
						else
							moreCommentText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:MoreComments"); 

						Button postAvatar = item.GetChildByID((uint) ControlIDs.PostAvatarButton, true) as Button;
						if (postAvatar != null)
						{
							postAvatar.Tag = posterId;
							postAvatar.Click += OnUserClick;
						}

						Window postImage = item.GetChildByID((uint) ControlIDs.PostAvatarImage, true) as Window;
						// System gifts show the plumbob image instead of an author thumbnail.
						if (Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostIsSystemGift(mNucleusID, postId))
						{
							postImage.SetImage("Wall_Post_Plumbob");
						}
						else if (postImage != null)
						{
							ResourceKey avatarImage = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostAuthorImage(mNucleusID, postId);

							postImage.SetImageThumbnail(avatarImage, ThumbnailSize.ExtraLarge);
						}

						Window threadCommentScrollWindow = item.GetChildByID((uint) ControlIDs.ThreadCommentScrollWin, true) as Window;
						if (threadCommentScrollWindow != null)
						{
							float commentItemCreationY = 0.0f;

							// Previews only comments 0 and 1. Index 1 is created first at the top
							// and index 0 is placed below it.
							if(numComments >= 2)
							{
								for ( int commentIndex = 1; commentIndex >= 0; commentIndex-- )
								{
									// The comment index is mapped to its comment id, which every
									// following Wall call uses.
									long commentID = Sims3.SimIFace.SocialFeatures.Wall.GetCommentXroadsID(mNucleusID, postId, (uint)commentIndex);
									WindowBase commentItem =
										UIManager.LoadLayoutAndAddToWindow(commentItemKey, threadCommentScrollWindow).GetWindowByExportID(1);

									Text commentBody = commentItem.GetChildByID((uint) ControlIDs.CommentBodyText, true) as Text;
									if (commentBody != null)
									{
										commentBody.Caption = Sims3.SimIFace.SocialFeatures.Wall.GetCommentText(mNucleusID, postId, commentID);
									}

									Text commentAuthor = commentItem.GetChildByID((uint) ControlIDs.CommentTitleText, true) as Text;
									if (commentAuthor != null)
									{
										commentAuthor.Caption = Sims3.SimIFace.SocialFeatures.Wall.GetCommentAuthor(mNucleusID, postId, commentID);
									}

									like = commentItem.GetChildByID((uint) ControlIDs.NumLikesText, true) as Text;
									if (like != null)
									{
										like.Caption = LocalizeLikeText(
													   (uint)Sims3.SimIFace.SocialFeatures.Wall.GetNumberOfCommentLikes(mNucleusID, postId, commentID));
										// Tag holds the comment id; UpdateWallPosts uses it to
										// refresh this comment's like count in place.
										like.Tag = commentID;
									}

									Text commentDate = commentItem.GetChildByID((uint) ControlIDs.CommentDateText, true) as Text;
									uint commentCreation = Sims3.SimIFace.SocialFeatures.Wall.GetWallCommentTime(mNucleusID, postId, commentID);
									if (commentDate != null)
									{
										commentDate.Caption = GetTimeString(crTime, commentCreation);
									}

									Button commentNameButton = commentItem.GetChildByID((uint) ControlIDs.CommentPostItem_PlayerNameButton, true) as Button;
									if (commentNameButton != null)
									{
										commentNameButton.Tag = Sims3.SimIFace.SocialFeatures.Wall.GetCommentNucleusID(mNucleusID, postId, commentID);
										if(commentAuthor != null)
										{
											commentAuthor.AutoSize(false);
											commentAuthor.AutoSize(true);
											commentNameButton.Area = commentAuthor.Area;
											commentNameButton.Position = new Vector2(0.0f, 0.0f);
										}
										commentNameButton.Click += OnUserClick;
									}

									Button commentAvatarButton = commentItem.GetChildByID((uint) ControlIDs.CommentPostAvatarButton, true) as Button;
									if (commentAvatarButton != null)
									{
										commentAvatarButton.Tag = Sims3.SimIFace.SocialFeatures.Wall.GetCommentNucleusID(mNucleusID, postId, commentID);
										commentAvatarButton.Click += OnUserClick;
									}

									AutosizeBaseController autosizingContainer =
										commentItem.GetChildByID((uint)ControlIDs.CommentItemAutosize, true) as AutosizeBaseController;
									if (autosizingContainer != null)
									{
										autosizingContainer.AutosizeFields();
									}

									Button commentLikeButton = commentItem.GetChildByID((uint) ControlIDs.LikeComment, true) as Button;
									if (commentLikeButton != null)
									{
										commentLikeButton.Click += OnLikeCommentClicked;
										// The (post id, comment id) pair in Tag is what
										// OnLikeCommentClicked and OnDeleteCommentClicked read
										// back.
										commentLikeButton.Tag = new KeyValuePair<long, long>(postId, commentID);
										commentLikeButton.Enabled = 
											!Sims3.SimIFace.SocialFeatures.Wall.GetCommentUserLiked(mNucleusID, postId, commentID);
									}

									Button commentFlagDeleteButton = commentItem.GetChildByID((uint) ControlIDs.CommentFlagDeleteButton, true) as Button;
									if (commentFlagDeleteButton != null)
									{
										commentFlagDeleteButton.Click += OnDeleteCommentClicked;
										commentFlagDeleteButton.Tag = new KeyValuePair<long, long>(postId, commentID);
										bool isCurUser =
											Sims3.SimIFace.SocialFeatures.Wall.GetCommentNucleusID(mNucleusID, postId, commentID) == mNucleusID;
										// Comments by other users switch this button to the flag
										// images; the signed-in user's own comments keep the
										// layout's images.
										SetFlagDeleteImage(commentFlagDeleteButton, isCurUser);
									}

									Window commentPostImage = commentItem.GetChildByID((uint) ControlIDs.PostAvatarImage, true) as Window;

									if (commentPostImage != null)
									{
										ResourceKey commentAvatarImage = 
											Sims3.SimIFace.SocialFeatures.Wall.GetCommentAuthorImage(mNucleusID, postId, commentID);

										commentPostImage.SetImageThumbnail(commentAvatarImage, ThumbnailSize.ExtraLarge);
									}

									if (commentItem != null)
									{
										// Each comment sits below the previous one. The thread
										// window grows by each comment's height, so two comments
										// of 40 and 50 add 90 to its starting height.
										commentItem.Position = new Vector2(0.0f, commentItemCreationY);
										commentItemCreationY = commentItem.Area.BottomRight.y;

										float desiredHeight = commentItem.Area.Height;
										if (threadCommentScrollWindow != null)
										{
											desiredHeight += threadCommentScrollWindow.Area.Height;

											Rect rect = threadCommentScrollWindow.Area;
											rect.Height = desiredHeight;

											threadCommentScrollWindow.Area = rect;
										}
									}

								}
							}
							else if(numComments == 1)
							{
								long commentID = Sims3.SimIFace.SocialFeatures.Wall.GetCommentXroadsID(mNucleusID, postId, 0);
								WindowBase commentItem =
									UIManager.LoadLayoutAndAddToWindow(commentItemKey, threadCommentScrollWindow).GetWindowByExportID(1);
								if (commentItem != null)
								{
									Text commentBody = commentItem.GetChildByID((uint) ControlIDs.CommentBodyText, true) as Text;
									if (commentBody != null)
									{
										commentBody.Caption = Sims3.SimIFace.SocialFeatures.Wall.GetCommentText(mNucleusID, postId, commentID);
									}

									Text commentAuthor = commentItem.GetChildByID((uint) ControlIDs.CommentTitleText, true) as Text;
									if (commentAuthor != null)
									{
										commentAuthor.Caption = Sims3.SimIFace.SocialFeatures.Wall.GetCommentAuthor(mNucleusID, postId, commentID);
									}

									like = commentItem.GetChildByID((uint) ControlIDs.NumLikesText, true) as Text;
									if (like != null)
									{
										like.Caption = LocalizeLikeText((uint)Sims3.SimIFace.SocialFeatures.Wall.GetNumberOfCommentLikes(mNucleusID, postId, commentID));
										like.Tag = commentID;
									}

									Text commentDate = commentItem.GetChildByID((uint) ControlIDs.CommentDateText, true) as Text;
									if (commentDate != null)
									{
										uint commentCreation = Sims3.SimIFace.SocialFeatures.Wall.GetWallCommentTime(mNucleusID, postId, commentID);
										commentDate.Caption = GetTimeString(crTime, commentCreation);
									}

									Button commentNameButton = commentItem.GetChildByID((uint) ControlIDs.CommentPostItem_PlayerNameButton, true) as Button;
									if (commentNameButton != null)
									{
										commentNameButton.Tag = Sims3.SimIFace.SocialFeatures.Wall.GetCommentNucleusID(mNucleusID, postId, commentID);
										if(commentAuthor != null)
										{
											commentAuthor.AutoSize(false);
											commentAuthor.AutoSize(true);
											commentNameButton.Area = commentAuthor.Area;
											commentNameButton.Position = new Vector2(0.0f, 0.0f);
										}
										commentNameButton.Click += OnUserClick;
									}

									AutosizeBaseController autosizingContainer =
										commentItem.GetChildByID((uint)ControlIDs.CommentItemAutosize, true) as AutosizeBaseController;
									if (autosizingContainer != null)
									{
										autosizingContainer.AutosizeFields();
									}

									commentItem.Position = new Vector2(0.0f, commentItemCreationY);
									commentItemCreationY = commentItem.Area.BottomRight.y;

									Button commentLikeButton = commentItem.GetChildByID((uint) ControlIDs.LikeComment, true) as Button;
									if (commentLikeButton != null)
									{
										commentLikeButton.Click += OnLikeCommentClicked;
										commentLikeButton.Tag = new KeyValuePair<long, long>(postId, commentID);
										commentLikeButton.Enabled = 
											!Sims3.SimIFace.SocialFeatures.Wall.GetCommentUserLiked(mNucleusID, postId, commentID);
									}

									Button commentFlagDeleteButton = commentItem.GetChildByID((uint) ControlIDs.CommentFlagDeleteButton, true) as Button;
									if (commentFlagDeleteButton != null)
									{
										commentFlagDeleteButton.Click += OnDeleteCommentClicked;
										commentFlagDeleteButton.Tag = new KeyValuePair<long, long>(postId, commentID);
										bool isCurUser =
											Sims3.SimIFace.SocialFeatures.Wall.GetCommentNucleusID(mNucleusID, postId, commentID) == mNucleusID;
										SetFlagDeleteImage(commentFlagDeleteButton, isCurUser);
									}

									Window commentPostImage = commentItem.GetChildByID((uint) ControlIDs.PostAvatarImage, true) as Window;

									if (commentPostImage != null)
									{
										ResourceKey commentAvatarImage = 
											Sims3.SimIFace.SocialFeatures.Wall.GetCommentAuthorImage(mNucleusID, postId, commentID);

										commentPostImage.SetImageThumbnail(commentAvatarImage, ThumbnailSize.ExtraLarge);
									}

									if (threadCommentScrollWindow != null)
									{
										float desiredHeight = commentItem.Area.Height;
										desiredHeight += threadCommentScrollWindow.Area.Height;

										Rect rect = threadCommentScrollWindow.Area;
										rect.Height = desiredHeight;

										threadCommentScrollWindow.Area = rect;
									}

								}
							}
						}
						// Adds type-specific imagery. Friend-added and memory posts get a 186-high
						// clickable picture, challenge posts a 64 by 64 thumbnail, and job and
						// gift posts a custom background.
						switch (postType)
						{
						case CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_SYSTEM_FRIENDADDED:
							Button image = item.GetChildByID((uint) ControlIDs.MemoryThumbnail, true) as Button;
							if (image != null)
							{
								//Increase size of the button
								UpdateWindowHeight(image, 186.0f);
								StdDrawable imageDrawable = image.Drawable as StdDrawable;
								if (imageDrawable != null)
								{
									ResourceKey badgeRef = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostImage(mNucleusID, postId);
									// The download wait for the image's instance id runs before
									// LoadUIImage, so this runs synchronously inside the rebuild
									// task.
									OnlineFeatures.WaitForDownload(badgeRef.InstanceId);
									imageDrawable[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(badgeRef);
									// The image key in Tag is what OnMemoryClicked passes to
									// LifeEventSnapshotDialog.
									image.Tag = badgeRef;
									image.Invalidate();
								}
								image.MouseDown += OnMemoryClicked;
							}

							Window memoryBackgroundFill = item.GetChildByID((uint) ControlIDs.MemoryBackground, true) as Window;
							memoryBackgroundFill.Visible = true;
							break;
						case CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_MEMORY_SNAPSHOT:
							Button memoryImage = item.GetChildByID((uint) ControlIDs.MemoryThumbnail, true) as Button;
							if (memoryImage != null)
							{
								UpdateWindowHeight(memoryImage, 186.0f);
								StdDrawable imageDrawable = memoryImage.Drawable as StdDrawable;
								if (imageDrawable != null)
								{
									ResourceKey imageRef = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostImage(mNucleusID, postId);
									OnlineFeatures.WaitForDownload(imageRef.InstanceId);
									imageDrawable[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(imageRef);
									memoryImage.Tag = imageRef;
									memoryImage.Invalidate();
								}
								memoryImage.MouseDown += OnMemoryClicked;
							}

							Window memoryBackgroundFill2 = item.GetChildByID((uint) ControlIDs.MemoryBackground, true) as Window;
							memoryBackgroundFill2.Visible = true;
							break;
						// Challenge completion posts show a 64 by 64 thumbnail from the post's
						// image key.
						case CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_CHALLENGE_COMPLETE:
							Button giftImage = item.GetChildByID((uint) ControlIDs.MemoryThumbnail, true) as Button;
							if (giftImage != null)
							{
								UpdateWindowHeight(giftImage, 64.0f);
								Rect rect = giftImage.Area;
								rect.Width = 64;
								giftImage.Area = rect;
								giftImage.SetImageThumbnail(Sims3.SimIFace.SocialFeatures.Wall.GetWallPostImage(mNucleusID, postId), ThumbnailSize.ExtraLarge);
							}
							break;
						default:
							// Job posts get a background chosen by ConnectedDialogModel from the
							// post id and type; the image is only applied when one loads.
							if (badFlag)
							{
								Window msgWindow = item as Window;
								if (msgWindow != null)
								{
									StdDrawable backgroundDrawable = msgWindow.Drawable as StdDrawable;
									UIImage backgroundImage = UIManager.LoadUIImage(Responder.Instance.ConnectedDialogModel.GetHWAPostBackgroundImage(postId,
																					postType));
									if (backgroundImage != null)
									{
										backgroundDrawable[DrawableBase.ControlStates.kNormal] = backgroundImage;
									}
								}
							}
							else if (giftPost)
							{
								Window msgWindow = item as Window;
								if (msgWindow != null)
								{
									StdDrawable backgroundDrawable = msgWindow.Drawable as StdDrawable;
									UIImage backgroundImage = Responder.Instance.ConnectedDialogModel.GetGiftPostBackgroundImage(postId);
									if (backgroundImage != null)
									{
										backgroundDrawable[DrawableBase.ControlStates.kNormal] = backgroundImage;
									}
								}

								// The gift icon image is only set for non-developer gifts, but the
								// icon window is made visible for every gift post.
								Window giftIconWindow = item.GetChildByID((uint) ControlIDs.GiftIconWindow, true) as Window;
								if (giftIconWindow != null)
								{
									if (Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostGiftType(mNucleusID, postId) != (int) CRGAMES.CRGAMES_SERVER_DEVELOPER)
									{
										ImageDrawable imageDrawable = giftIconWindow.Drawable as ImageDrawable;
										UIImage backgroundImage = UIUtils.GetUIImageFromThumbnailKey(Responder.Instance.OnlineGiftingModel.GetThumbnailKeyFromPost(postId));
										if (imageDrawable != null)
										{
											imageDrawable.Image = backgroundImage;
										}
									}
								}
								giftIconWindow.Visible = true;
							}
							break;
						}

						// Autosizing runs after all content is filled, so the item's height fits
						// the final text and images.
						AutosizeBaseController autosizingContainerPost =
							   item.GetChildByID((uint) ControlIDs.ThreadItemAutosize, true) as AutosizeBaseController;
						if (autosizingContainerPost != null)
						{
							autosizingContainerPost.AutosizeFields();
						}

						// The post's comment button stays disabled until OnAddCommentTextChanged
						// sees text in the box next to it.
						Button commentPostButton = item.GetChildByID((uint) ControlIDs.PostCommentButton, true) as Button;
						if (commentPostButton != null)
						{
							commentPostButton.Click += OnPostCommentClicked;
							commentPostButton.Tag = postId;
							commentPostButton.Visible = (!badFlag && !giftPost);
							commentPostButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:AddComment");
							commentPostButton.Enabled = false;
						}

						Button likePostButton = item.GetChildByID((uint) ControlIDs.LikePost, true) as Button;
						if (likePostButton != null)
						{
							likePostButton.Click += OnLikePostClicked;
							likePostButton.Tag = postId;
							likePostButton.Visible = (!badFlag && !giftPost);
							// Disabled once the signed-in user has liked the post.
							likePostButton.Enabled = !Sims3.SimIFace.SocialFeatures.Wall.GetWallPostUserLiked(mNucleusID, postId);
						}

						Button acceptOfferButton = item.GetChildByID((uint) ControlIDs.AcceptJob, true) as Button;

						if (acceptOfferButton != null)
						{

							// Gift accept is shown for gifts from others or from the system. It is
							// disabled, with a tooltip naming the required entitlement, when the
							// product version that the gift needs is not installed.
							if (giftPost)
							{
								acceptOfferButton.Click += OnAcceptGiftClicked;
								acceptOfferButton.Tag = postId;
								acceptOfferButton.Visible = giftPost && (posterId != mNucleusID ||
															Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostIsSystemGift(mNucleusID, postId));

								CRGAMES giftEPNeeded = Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostGiftRequiredEP(mNucleusID, postId);
								if (!GameUtils.IsInstalled(Responder.Instance.OnlineGiftingWizardModel.CRGAMEStoProductVersion(giftEPNeeded)))
								{
									acceptOfferButton.Enabled = false;
									acceptOfferButton.TooltipText =
										Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/OnlineGifting:NeedEPInstalled",
												Sims3.SimIFace.SocialFeatures.Accounts.GetEntitlementName(giftEPNeeded));
								}
							}
							else
							{
								acceptOfferButton.Click += OnAcceptJobClicked;
								acceptOfferButton.Tag = postId;
								// Job accept is shown only for job posts by other users, and only
								// when ProductVersion.EP6 is installed.
								acceptOfferButton.Visible = (badFlag && posterId != mNucleusID && GameUtils.IsInstalled(ProductVersion.EP6));

								// Outbound send posts check the passport's outbound rules, and
								// other job posts the inbound rules. A non-empty disabled text
								// disables the button and becomes its tooltip.
								if (postType == CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_JOBHISTORY_SEND)
								{
									string disabledText = PassportBookController.GetOutboundDisabledText((uint)Sims3.SimIFace.SocialFeatures.Passport.GetPassportIdFromPost(postId));
									if (!string.IsNullOrEmpty(disabledText))
									{
										acceptOfferButton.Enabled = false;
										acceptOfferButton.TooltipText = disabledText;
									}
								}
								else
								{
									string disabledText = PassportBookController.GetInboundDisabledText();
									if (!string.IsNullOrEmpty(disabledText))
									{
										acceptOfferButton.Enabled = false;
										acceptOfferButton.TooltipText = disabledText;
									}
								}
							}
						}

						Button declineOfferButton = item.GetChildByID((uint) ControlIDs.DeclineJob, true) as Button;
						if (declineOfferButton != null)
						{
							if (giftPost)
							{
								declineOfferButton.Click += OnDeclineGiftClicked;
								declineOfferButton.Tag = postId;
								declineOfferButton.Visible = giftPost && (posterId != mNucleusID ||
															Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostIsSystemGift(mNucleusID, postId));
							}
							else
							{
								declineOfferButton.Click += OnDeclineJobClicked;
								declineOfferButton.Tag = postId;
								// The decline button follows the same visibility rule as the job
								// accept button.
								declineOfferButton.Visible = (badFlag && posterId != mNucleusID && GameUtils.IsInstalled(ProductVersion.EP6));
							}
						}

						// One button deletes or flags, depending on authorship;
						// OnDeletePostClicked makes the same author check when it is clicked.
						Button postFlagButton = item.GetChildByID((uint) ControlIDs.PostFlagDeleteButton, true) as Button;
						if (postFlagButton != null)
						{
							postFlagButton.Click += OnDeletePostClicked;
							postFlagButton.Tag = postId;
							postFlagButton.Visible = !giftPost && !badFlag;
							bool isCurUser = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostNucleusID(mNucleusID, postId) == mNucleusID;
							SetFlagDeleteImage(postFlagButton, isCurUser);
						}

						Button postShareButton = item.GetChildByID((uint) ControlIDs.PostShareButton, true) as Button;
						if (postShareButton != null)
						{
							postShareButton.Click += ShareClicked;
							postShareButton.Tag = postId;
							// Sharing is offered only on the signed-in user's own posts that are
							// neither gifts nor job posts.
							postShareButton.Visible = !giftPost && !badFlag && posterId == mNucleusID;
						}

						// More than 2 comments means the "more" row stays visible, so the item
						// grows by that row's height.
						if (numComments > 2)
						{
							UpdateWindowHeight(item, item.Area.Height + moreCommentText.Area.Height);
						}

						// Job posts hide the comment box row, so the item shrinks by that row's
						// height.
						if (badFlag)
						{
							UpdateWindowHeight(item, item.Area.Height - commentText.Parent.Area.Height);
						}

						// Places the item at the running y and advances it to this item's bottom
						// edge.
						item.Position = new Vector2(0.0f, currentItemCreationY);
						currentItemCreationY = item.Area.BottomRight.y;
					}
				}

				// The content height equals the last item's bottom edge, which sets the scroll
				// range.
				UpdateWindowHeight(contentWindow, currentItemCreationY);
				modalWindow.Update();
			}
		}

		/// <summary>
		/// Tag holds the poster id. When that user is no longer a friend, or is the signed-in user,
		/// the wizard opens with no recipient; otherwise it opens addressed to the poster.
		/// </summary>
		void OnPostGiftClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			long senderId = (long) sender.Tag;
			CRFRIENDSTATUS friendStatus = Sims3.SimIFace.SocialFeatures.Friends.GetFriendStatusID(senderId);
			if (friendStatus != CRFRIENDSTATUS.CRFRIENDSTATUS_FRIENDS || senderId == mNucleusID) {
				Simulator.AddObject(new OneShotFunctionTask(Responder.Instance.OnlineGiftingWizardModel.LaunchWizard));
			} else {
				Simulator.AddObject(new OneShotFunctionTask(delegate { Responder.Instance.OnlineGiftingWizardModel.LaunchWizard(senderId); }));
			}
		}

		/// <summary>
		/// This function does an in-place like/comment count update and saves a re-query of the wall posts
		/// </summary>
		void UpdateWallPosts()
		{
			ScrollWindow modalWindow = mModalDialogWindow.GetChildByID((uint) ControlIDs.WallUpdateScrollWin, true) as ScrollWindow;
			Window contentWindow = modalWindow.GetChildByID((uint) ControlIDs.WallScrollingWindow, true) as Window;

			if (modalWindow != null)
			{
				uint childIndex = 0;
				WindowBase wallPost = contentWindow.GetChildByIndex(childIndex);

				uint crTime = Sims3.SimIFace.SocialFeatures.Accounts.GetCrossroadsTime();

				long postId = 0;
				while (wallPost != null)
				{
					Text creationDate = wallPost.GetChildByID((uint) ControlIDs.PostDateText, true) as Text;
					uint creationTime;
					if (creationDate != null)
					{
						postId = (long)creationDate.Tag;
						creationTime = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostTime(mNucleusID, postId);
						creationDate.Caption = GetTimeString(crTime, creationTime);
					}

					Text like = wallPost.GetChildByID((uint) ControlIDs.NumLikesText, true) as Text;
					if (like != null)
					{
						like.Caption = LocalizeLikeText((uint)Sims3.SimIFace.SocialFeatures.Wall.GetNumberOfLikes(mNucleusID, postId));
					}

					Button like1 = wallPost.GetChildByID((uint) ControlIDs.LikePost, true) as Button;
					if (like1 != null)
					{
						like1.Enabled = !Sims3.SimIFace.SocialFeatures.Wall.GetWallPostUserLiked(mNucleusID, postId);
					}

					WindowBase commentThreadWindow = wallPost.GetChildByID((uint) ControlIDs.ThreadCommentScrollWin, true);

					uint commentChildIndex = 0;
					// Walks the preview comments of this item the same way, by index until null.
					WindowBase commentPost = commentThreadWindow.GetChildByIndex(commentChildIndex);

					while (commentPost != null)
					{
						long commentID = 0;
						like = commentPost.GetChildByID((uint) ControlIDs.NumLikesText, true) as Text;
						if (like != null)
						{
							commentID = (long)like.Tag;
							like.Caption = LocalizeLikeText((uint)Sims3.SimIFace.SocialFeatures.Wall.GetNumberOfCommentLikes(mNucleusID, postId, commentID));

							Button like2 = commentPost.GetChildByID((uint) ControlIDs.LikeComment, true) as Button;
							if (like2 != null)
							{
								like2.Enabled = !Sims3.SimIFace.SocialFeatures.Wall.GetCommentUserLiked(mNucleusID, postId, commentID);
							}

							Text commentDate = commentPost.GetChildByID((uint) ControlIDs.PostDateText, true) as Text;
							if (commentDate != null)
							{
								uint commentTime = Sims3.SimIFace.SocialFeatures.Wall.GetWallCommentTime(mNucleusID, postId, commentID);
								commentDate.Caption = GetTimeString(crTime, commentTime);
							}
						}

						commentChildIndex++;
						commentPost = commentThreadWindow.GetChildByIndex(commentChildIndex);
					}

					childIndex++;
					wallPost = contentWindow.GetChildByIndex(childIndex);
				}

				modalWindow.Update();
			}
		}

		/// <summary>
		/// This function re-creates all of the news posts in the wall ScrollWindow
		/// </summary>
		void UpdateNews(object parameters)
		{
			ResourceKey parentItemKey = ResourceKey.CreateUILayoutKey(kThreadLayoutName, 0);
			ResourceKey commentItemKey = ResourceKey.CreateUILayoutKey(kCommentItemLayoutName, 0);
			ScrollWindow modalWindow = mModalDialogWindow.GetChildByID((uint) ControlIDs.NewsScrollWin, true) as ScrollWindow;
			if (modalWindow != null)
			{
				modalWindow.VerticalScrollBar.ArrowDelta = 75;
			}
			Window contentWindow = modalWindow.GetChildByID((uint) ControlIDs.WallScrollingWindow, true) as Window;
			uint crTime = Sims3.SimIFace.SocialFeatures.Accounts.GetCrossroadsTime();
			Window individualNewsPost;

			// Removes old news items the same way AddWallPosts removes wall items.
			while ((individualNewsPost = (contentWindow.GetChildByID((uint) ControlIDs.ParentPostItem, true) as Window)) != null)
				contentWindow.DestroyChild(individualNewsPost.Parent);

			if (modalWindow != null)
			{
				long myid = Accounts.GetID();
				uint numPosts = SystemPostsWall.GetNumberOfSystemWallPosts(myid);
				float currentItemCreationY = 0.0f;
				for (uint postIndex = 0; postIndex < numPosts; postIndex++ )
				{
					long postId = SystemPostsWall.GetSystemWallPostXroadsID(mNucleusID, postIndex);

					WindowBase item = UIManager.LoadLayoutAndAddToWindow(parentItemKey, contentWindow).GetWindowByExportID(1);

					Window container = item as Window;
					if (container != null)
					{
						StdDrawable backgroundDrawable = container.Drawable as StdDrawable;
						backgroundDrawable[DrawableBase.ControlStates.kNormal] = mNewsBGImage;
					}

					Text post = item.GetChildByID((uint) ControlIDs.ParentPostBodyText, true) as Text;
					if (post != null)
					{
						post.Caption = SystemPostsWall.GetSystemWallPostText(mNucleusID, postId);
					}

					Text threadTitle = item.GetChildByID((uint) ControlIDs.ParentPostTitleText, true) as Text;
					if (threadTitle != null)
					{
						threadTitle.Caption = Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostIsSystemGift(mNucleusID, postId) ?
											  Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures/DevGift:Title") :
											  SystemPostsWall.GetSystemWallPostAuthor(mNucleusID, postId);
					}

					Button postNameButton = item.GetChildByID((uint) ControlIDs.PostThreadItem_PlayerNameButton, true) as Button;
					if (postNameButton != null)
					{
						// The name button's Tag is the signed-in account id.
						// ShowFriendProfileDialog ignores that id, so clicking a news author's
						// name opens no profile.
						postNameButton.Tag = mNucleusID;
						if(threadTitle != null)
						{
							threadTitle.AutoSize(false);
							threadTitle.AutoSize(true);
							postNameButton.Area = threadTitle.Area;
							postNameButton.Position = new Vector2(0.0f, 0.0f);
						}
						postNameButton.Click += OnUserClick;
					}

					Button commentsButton = item.GetChildByID((uint) ControlIDs.MoreCommentText, true) as Button;
					if (commentsButton != null)
					{
						commentsButton.Visible = false;
						// News items never show the "more comments" row, so it is collapsed to
						// zero height.
						UpdateWindowHeight(commentsButton.Parent, 0);
					}
					
					Button sendGiftPost = item.GetChildByID((uint) ControlIDs.PostGiftButton, true) as Button;
					sendGiftPost.Visible = false;

					Text like = item.GetChildByID((uint) ControlIDs.NumLikesText, true) as Text;
					if (like != null)
					{
						like.Caption = LocalizeLikeText((uint)SystemPostsWall.GetNumberOfSystemPostLikes(mNucleusID, postId));
					}

					Text postTime = item.GetChildByID((uint) ControlIDs.PostDateText, true) as Text;
					uint creationTime = SystemPostsWall.GetSystemWallPostTime(mNucleusID, postId);
					if (postTime != null)
					{
						postTime.Caption = GetTimeString(crTime, creationTime);
						postTime.Visible = true;
					}

					TextEdit commentText = item.GetChildByID((uint) ControlIDs.AddCommentText, true) as TextEdit;
					if (commentText != null)
					{
						commentText.Parent.Visible = false;
					}

					Window postImage = item.GetChildByID((uint) ControlIDs.PostAvatarImage, true) as Window;
					if (postImage != null)
					{
						ResourceKey avatarImage = SystemPostsWall.GetSystemWallPostAuthorImage(mNucleusID, postId);
						postImage.SetImageThumbnail(avatarImage, ThumbnailSize.ExtraLarge);
					}

					AutosizeBaseController autosizingContainer =
									  item.GetChildByID((uint) ControlIDs.ThreadItemAutosize, true) as AutosizeBaseController;
					if (autosizingContainer != null)
					{
						autosizingContainer.AutosizeFields();
					}

					Button postCommentButton = item.GetChildByID((uint) ControlIDs.PostCommentButton, true) as Button;
					if (postCommentButton != null)
					{
						postCommentButton.Visible = false;
						postCommentButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:AddComment");
					}

					Button likePostButton = item.GetChildByID((uint) ControlIDs.LikePost, true) as Button;
					if (likePostButton != null)
					{
						// Likes go through OnLikeSystemPostClicked, which uses the system post API
						// instead of the wall API.
						likePostButton.Click += OnLikeSystemPostClicked;
						likePostButton.Tag = postId;
						likePostButton.Enabled = !SystemPostsWall.GetSystemWallPostUserLiked(mNucleusID, postId);
					}

					Button postFlagDeleteButton = item.GetChildByID((uint) ControlIDs.PostFlagDeleteButton, true) as Button;
					if (postFlagDeleteButton != null)
					{
						postFlagDeleteButton.Visible = false;
					}

					Button postShareButton = item.GetChildByID((uint) ControlIDs.PostShareButton, true) as Button;
					if (postShareButton != null)
					{
						postShareButton.Visible = false;
					}

					// Each news item is trimmed by 20 before it is stacked.
					UpdateWindowHeight(item, item.Area.Height - 20);
					item.Position = new Vector2(0.0f, currentItemCreationY);
					currentItemCreationY = item.Area.BottomRight.y;
				}
				// The content height covers all news items so the scroll range matches.
				UpdateWindowHeight(contentWindow, currentItemCreationY);
			}
			modalWindow.Update();
		}

		/// <summary>
		/// Requests fresh wall posts and rebuilds the gift panel from them when they arrive.
		/// </summary>
		void UpdateGifts(object parameters)
		{
			Responder.Instance.ConnectedDialogModel.RequestWallPosts(mNucleusID, CROSSROADSWALLFILTERTYPE.WALLFILTER_ALL, UpdateGiftPosts);
		}

		/// <summary>
		/// Clears the gift scroll window and adds one item for each gift post sent by another user
		/// or by the system. It shows the gift's background, icon, message, sender, time and accept
		/// or decline buttons. When no item is added, the "no gifts" message window is shown
		/// instead.
		/// </summary>
		void UpdateGiftPosts(object param)
		{
			uint numSavedGifts = 0;
			ResourceKey parentItemKey = ResourceKey.CreateUILayoutKey(kGiftLayoutName, 0);
			ScrollWindow modalWindow = mModalDialogWindow.GetChildByID((uint) ControlIDs.GiftScrollWin, true) as ScrollWindow;
			Window contentWindow = modalWindow.GetChildByID((uint) ControlIDs.WallScrollingWindow, true) as Window;
			uint crTime = Sims3.SimIFace.SocialFeatures.Accounts.GetCrossroadsTime();
			Window individualPost;

			while ((individualPost = (contentWindow.GetChildByID((uint) ControlIDs.ParentPostItem, true) as Window)) != null)
				contentWindow.DestroyChild(individualPost.Parent);

			if (contentWindow != null)
			{
				long myid = Accounts.GetID();
				uint numPosts = Sims3.SimIFace.SocialFeatures.Wall.GetNumberOfWallPosts(myid);
				float currentItemCreationY = 0;
				for ( uint postIndex = 0; postIndex < numPosts; postIndex++ )
				{
					long postId = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostXroadsID(myid, postIndex);

					CROSSROADSWALLPOSTTYPE postType =
									(CROSSROADSWALLPOSTTYPE) Sims3.SimIFace.SocialFeatures.Wall.GetWallPostType(myid, postId);

					bool giftPost = (postType == CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_GIFT_SEND);

					bool systemGift = Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostIsSystemGift(myid, postId);

					if (giftPost)
					{
						// The signed-in user's own outgoing gifts are left out unless they are
						// system gifts.
						if (Sims3.SimIFace.SocialFeatures.Wall.GetWallPostNucleusID(myid, postId) != myid || systemGift)
						{
							// The gift layout is loaded and then added to the content window in
							// two separate steps.
							Window item = UIManager.LoadLayout(parentItemKey).GetWindowByExportID(1) as Window;
							contentWindow.AddChild(item);
							numSavedGifts++;

							//Set background
							UIImage backgroundImage = Responder.Instance.ConnectedDialogModel.GetGiftPostBackgroundImage(postId);
							StdDrawable backgroundDrawable = item.Drawable as StdDrawable;
							if (backgroundDrawable != null)
							{
								backgroundDrawable[DrawableBase.ControlStates.kNormal] = backgroundImage;
							}

							Window giftIcon = item.GetChildByID((uint)ControlIDs.GiftIcon, true) as Window;

							ImageDrawable imageDrawable = giftIcon.Drawable as ImageDrawable;

							// The icon image is only set for non-developer gifts.
							if (Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostGiftType(mNucleusID, postId) != (int) CRGAMES.CRGAMES_SERVER_DEVELOPER)
							{
								UIImage tempImage = UIUtils.GetUIImageFromThumbnailKey(Responder.Instance.OnlineGiftingModel.GetThumbnailKeyFromPost(postId));

								if (imageDrawable != null)
								{
									imageDrawable.Image = tempImage;
								}
							}

							Text post = item.GetChildByID((uint) ControlIDs.ParentPostBodyText, true) as Text;

							string giftText = Responder.Instance.OnlineGiftingModel.GetGiftEPString(
											  (ProductVersion) Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostGiftParam(myid, postId));

							// The gift message follows the same four cases as in AddWallPosts: the
							// default or developer message, or the post text, optionally after the
							// product string and a blank line.
							if (giftText == string.Empty)
							{
								//Figure out if we have a default gift message and use that instead
								if (Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostDefaultText(myid, postId))
								{
									if (Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostGiftType(myid, postId) ==
										(int) CRGAMES.CRGAMES_SERVER_DEVELOPER)
									{
										post.Caption = Responder.Instance.LocalizationModel.LocalizeString(
													   "UI/Caption/OnlineGifting:DevGiftMesage");
									}
									else
									{
										post.Caption = Responder.Instance.LocalizationModel.LocalizeString(
													   "UI/Caption/OnlineGifting:DefaultGiftMessage");
									}
								}
								else
								{
									post.Caption = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostText(myid, postId);
								}
							}
							else
							{
								//Figure out if we have a default gift message and use that instead
								if (Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostDefaultText(myid, postId))
								{
									if (Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostGiftType(myid, postId) ==
										(int) CRGAMES.CRGAMES_SERVER_DEVELOPER)
									{
										giftText = giftText + "\n\n" + Responder.Instance.LocalizationModel.LocalizeString(
												   "UI/Caption/OnlineGifting:DevGiftMesage");
									}
									else
									{
										giftText = giftText + "\n\n" + Responder.Instance.LocalizationModel.LocalizeString(
												   "UI/Caption/OnlineGifting:DefaultGiftMessage");
									}
									post.Caption = giftText;
								}
								else
								{
									giftText = giftText + "\n\n" + Sims3.SimIFace.SocialFeatures.Wall.GetWallPostText(myid, postId);
									post.Caption = giftText;
								}
							}

							Text threadTitle = item.GetChildByID((uint) ControlIDs.ParentPostTitleText, true) as Text;
							threadTitle.Caption = systemGift ? Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures/DevGift:Title") :
												  Sims3.SimIFace.SocialFeatures.Wall.GetWallPostAuthor(myid, postId);

							// Gift items keep their date text under an id outside ControlIDs.
							Text postTime = item.GetChildByID(kGiftPostDateTextID, true) as Text;
							uint creationTime = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostTime(myid, postId);
							postTime.Caption = GetTimeString(crTime, creationTime);

							Window postImage = item.GetChildByID((uint) ControlIDs.PostAvatarImage, true) as Window;
							if (systemGift)
							{
								postImage.SetImage("Wall_Post_Plumbob");
							}
							else if (postImage != null)
							{
								ResourceKey avatarImage = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostAuthorImage(myid, postId);
								postImage.SetImageThumbnail(avatarImage, ThumbnailSize.ExtraLarge);
							}

							AutosizeBaseController autosizingContainer =
								item.GetChildByID((uint)ControlIDs.ThreadItemAutosize, true) as AutosizeBaseController;
							autosizingContainer.AutosizeFields();

							Button acceptOfferButton = item.GetChildByID((uint) Sims3.UI.InGameWallController.ControlIDs.AcceptGift, true) as Button;
							acceptOfferButton.Click += OnAcceptGiftClicked;
							acceptOfferButton.Tag = postId;
							acceptOfferButton.Visible = giftPost;

							// Accept is disabled with a tooltip naming the entitlement when the
							// required product version is not installed.
							CRGAMES giftEPNeeded = Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostGiftRequiredEP(mNucleusID, postId);
							if (!GameUtils.IsInstalled(Responder.Instance.OnlineGiftingWizardModel.CRGAMEStoProductVersion(
									giftEPNeeded)))
							{
								acceptOfferButton.Enabled = false;
								acceptOfferButton.TooltipText =
									Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/OnlineGifting:NeedEPInstalled",
											Sims3.SimIFace.SocialFeatures.Accounts.GetEntitlementName(giftEPNeeded));
							}

							Button declineOfferButton = item.GetChildByID((uint) Sims3.UI.InGameWallController.ControlIDs.DeclineGift, true) as Button;
							declineOfferButton.Click += OnDeclineGiftClicked;
							declineOfferButton.Tag = postId;
							declineOfferButton.Visible = giftPost;

							item.Position = new Vector2(0.0f, currentItemCreationY);
							currentItemCreationY = item.Area.BottomRight.y;
						}
					}
				}

				UpdateWindowHeight(contentWindow, currentItemCreationY);

				WindowBase newGiftsWindow = mModalDialogWindow.GetChildByID((uint) ControlIDs.NoGiftMessageWindow, true);

				// The "no gifts" message is shown only when the loop added zero items.
				if (numSavedGifts > 0)
				{
					newGiftsWindow.Visible = false;
				}
				else
				{
					newGiftsWindow.Visible = true;
				}
			}
			modalWindow.Update();
		}
		#endregion

		#region UIFunctions
		/// <summary>
		/// Shows only the panel for mCurState and starts its data load. WallPosts requests wall and
		/// news posts, and IndividualPosts clears the tab selection. Profile and Badges queue their
		/// controller's setup as simulator tasks, and Gifts requests gift posts. FriendsList and
		/// News only change visibility; news content comes from the wall state's Update call.
		/// </summary>
		void UpdateState()
		{
			switch (mCurState)
			{
				case InGameWallState.WallPosts:
				{
					mIndividualPostWindow.Visible = false;
					mFriendsListWindow.Visible = false;
					mWallPostsWindow.Visible = true;
					mProfileWindow.Visible = false;
					mBadgeWindow.Visible = false;
					mNewsWindow.Visible = false;
					mGiftsWindow.Visible = false;

					Update();
				}
				break;

				case InGameWallState.IndividualPosts:
				{
					mIndividualPostWindow.Visible = true;
					mFriendsListWindow.Visible = false;
					mWallPostsWindow.Visible = false;
					mProfileWindow.Visible = false;
					mBadgeWindow.Visible = false;
					mNewsWindow.Visible = false;
					mGiftsWindow.Visible = false;

					mTabContainer.DeselectAllTabs();
				}
				break;

				case InGameWallState.FriendsList:
				{
					mIndividualPostWindow.Visible = false;
					mFriendsListWindow.Visible = true;
					mWallPostsWindow.Visible = false;
					mProfileWindow.Visible = false;
					mBadgeWindow.Visible = false;
					mNewsWindow.Visible = false;
					mGiftsWindow.Visible = false;
				}
				break;

				case InGameWallState.Profile:
				{
					mIndividualPostWindow.Visible = false;
					mFriendsListWindow.Visible = false;
					mWallPostsWindow.Visible = false;
					mProfileWindow.Visible = true;
					mBadgeWindow.Visible = false;
					mNewsWindow.Visible = false;
					mGiftsWindow.Visible = false;

					Simulator.AddObject(new OneShotFunctionTask(mProfileController.Init));
				}
				break;

				case InGameWallState.Badges:
				{
					mIndividualPostWindow.Visible = false;
					mFriendsListWindow.Visible = false;
					mWallPostsWindow.Visible = false;
					mProfileWindow.Visible = false;
					mBadgeWindow.Visible = true;
					mNewsWindow.Visible = false;
					mGiftsWindow.Visible = false;

					Simulator.AddObject(new OneShotFunctionTask(mChallengesController.SwitchToStandardView));
				}
				break;

				case InGameWallState.News:
				{
					mIndividualPostWindow.Visible = false;
					mFriendsListWindow.Visible = false;
					mWallPostsWindow.Visible = false;
					mProfileWindow.Visible = false;
					mBadgeWindow.Visible = false;
					mNewsWindow.Visible = true;
					mGiftsWindow.Visible = false;
				}
				break;

				case InGameWallState.Gifts:
				{
					mIndividualPostWindow.Visible = false;
					mFriendsListWindow.Visible = false;
					mWallPostsWindow.Visible = false;
					mProfileWindow.Visible = false;
					mBadgeWindow.Visible = false;
					mNewsWindow.Visible = false;
					mGiftsWindow.Visible = true;

					UpdateGifts(null);
				}
				break;
			}
		}

		/// <summary>
		/// Fills the persistent single-post view for mCurrentPostId. It is called as the
		/// GetIndividualPost callback and directly after local changes. Old comments are removed
		/// and the heights reset to small fixed values; then the post fields and every comment are
		/// rebuilt and the whole view is autosized. The argument is ignored.
		/// </summary>
		void ShowIndividualPost(object unused)
		{
			long postId = mCurrentPostId;

			ScrollWindow modalWindow = mIndividualPostWindow.GetChildByID((uint) ControlIDs.IndividualPostScrollWin, true) as ScrollWindow;

			ResourceKey commentItemKey = ResourceKey.CreateUILayoutKey(kCommentItemLayoutName, 0);

			// The scroll window that HandleMoreCommentsClick hid is shown again now that the data
			// is being filled in.
			modalWindow.Visible = true;
			//Update the postId field so the other buttons work
			Window postContainer = mIndividualPostWindow.GetChildByID((uint) ControlIDs.ParentPostItem, true) as Window;

			Window threadCommentScrollWindow = postContainer.GetChildByID((uint) ControlIDs.ThreadCommentScrollWin, true) as Window;

			Button postCommentButton = mIndividualPostWindow.GetChildByID((uint) ControlIDs.PostCommentButton, true) as Button;

			if (postCommentButton != null)
			{
				// Tag holds the post id that OnPostCommentClicked sends the comment to.
				postCommentButton.Tag = postId;
				postCommentButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:AddComment");
			}

			Window postImage = mIndividualPostWindow.GetChildByID((uint) ControlIDs.PostAvatarImage, true) as Window;
			postImage.SetImageThumbnail(Sims3.SimIFace.SocialFeatures.Wall.GetWallPostAuthorImage(mNucleusID, postId), ThumbnailSize.ExtraLarge);

			uint numComments = Sims3.SimIFace.SocialFeatures.Wall.GetNumberOfComments(mNucleusID, postId);

			CROSSROADSWALLPOSTTYPE postType = (CROSSROADSWALLPOSTTYPE) Sims3.SimIFace.SocialFeatures.Wall.GetWallPostType(mNucleusID, postId);
			long posterId = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostNucleusID(mNucleusID, postId);

			bool badFlag = (postType == CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_JOBHISTORY_HOST) ||
						   (postType == CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_JOBHISTORY_SEND) ||
						   (postType == CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_AUTO_JOBREFERRAL);

			Text commentTitle;
			// Removes every existing comment by finding a comment body and destroying its parent,
			// until none is left.
			while ((commentTitle = (threadCommentScrollWindow.GetChildByID((uint) ControlIDs.CommentBodyText, true) as Text)) != null)
				threadCommentScrollWindow.DestroyChild(commentTitle.Parent);

			// Heights are reset before rebuilding: thread area 0, scroll content 100, post item
			// 110 and body text 5. Autosizing and the comment loop then grow them to fit, so a
			// previous, longer post does not leave extra space.
			float modH = 0.0f;
			Rect commentRect = threadCommentScrollWindow.Area;
			commentRect.Height = modH;
			threadCommentScrollWindow.Area = commentRect;

			float containerH = 100.0f;
			Rect scrollContainerRect = postContainer.Parent.Area;
			scrollContainerRect.Height = containerH;
			postContainer.Parent.Area = scrollContainerRect;

			float threadH = 110.0f;
			Rect threadContainerRect = postContainer.Area;
			threadContainerRect.Height = threadH;
			postContainer.Area = threadContainerRect;

			Text parentBodyText = postContainer.GetChildByID((uint) ControlIDs.ParentPostBodyText, true) as Text;
			float parentTextH = 5.0f;
			Rect parentTextRect = parentBodyText.Area;
			parentTextRect.Height = parentTextH;
			parentBodyText.Area = parentTextRect;

			TextEdit postCommentText = mIndividualPostWindow.GetChildByID((uint) ControlIDs.AddCommentText, true) as TextEdit;
			if (postCommentText != null)
			{
				postCommentText.Tag = postId;
			}

			Button sendGiftPost = mIndividualPostWindow.GetChildByID(kSinglePostGiftButtonID, true) as Button;
			sendGiftPost.Tag = posterId;
			// Removing the handler before adding it keeps exactly one subscription, since these
			// controls persist across every visit to the single-post view.
			sendGiftPost.Click -= OnPostGiftClicked;
			sendGiftPost.Click += OnPostGiftClicked;

			// Hide the button if it's our post OR we're not friends
			if (Sims3.SimIFace.SocialFeatures.Friends.GetFriendStatusID(posterId) != CRFRIENDSTATUS.CRFRIENDSTATUS_FRIENDS || posterId == mNucleusID)
			{
				// Hidden for the signed-in user's own posts and for posters who are not friends.
				sendGiftPost.Visible = false;
			}

			uint crTime = Sims3.SimIFace.SocialFeatures.Accounts.GetCrossroadsTime();
			if (modalWindow != null)
			{
				float currentItemCreationY = 0;

				Button avatarButton = modalWindow.GetChildByID((uint) ControlIDs.PostAvatarButton, true) as Button;
				if (avatarButton != null)
				{
					avatarButton.Tag = posterId;
					avatarButton.Click -= OnUserClick;
					avatarButton.Click += OnUserClick;
				}

				if (parentBodyText != null)
				{
					parentBodyText.Caption = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostText(mNucleusID, postId);
				}

				Text threadTitle = postContainer.GetChildByID((uint) ControlIDs.ParentPostTitleText, true) as Text;
				if (threadTitle != null)
				{
					threadTitle.Caption = Sims3.SimIFace.SocialFeatures.Wall.GetGiftPostIsSystemGift(mNucleusID, postId) ?
										  Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures/DevGift:Title") :
										  Sims3.SimIFace.SocialFeatures.Wall.GetWallPostAuthor(mNucleusID, postId);
				}

				Button postNameButton = modalWindow.GetChildByID((uint) ControlIDs.PostThreadItem_PlayerNameButton, true) as Button;
				if (postNameButton != null)
				{
					postNameButton.Tag = posterId;
					if(threadTitle != null)
					{
						threadTitle.AutoSize(false);
						threadTitle.AutoSize(true);
						postNameButton.Area = threadTitle.Area;
						postNameButton.Position = new Vector2(0.0f, 0.0f);
					}
					postNameButton.Click -= OnUserClick;
					postNameButton.Click += OnUserClick;
				}

				Text postTime = postContainer.GetChildByID((uint) ControlIDs.PostDateText, true) as Text;
				uint creationTime = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostTime(mNucleusID, postId);
				if (postTime != null)
				{
					postTime.Caption = GetTimeString(crTime, creationTime);
				}

				Text like = postContainer.GetChildByID((uint) ControlIDs.NumLikesText, true) as Text;
				if (like != null)
				{
					like.Caption = LocalizeLikeText((uint)Sims3.SimIFace.SocialFeatures.Wall.GetNumberOfLikes(mNucleusID, postId));
					// Job posts hide the like count, flag, share and like controls in this view
					// too.
					like.Visible = (!badFlag);
				}

				Button postFlagButton = postContainer.GetChildByID((uint) ControlIDs.PostFlagDeleteButton, true) as Button;
				if (postFlagButton != null)
				{
					postFlagButton.Tag = postId;
					postFlagButton.Visible = !badFlag;

					bool isCurUser = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostNucleusID(mNucleusID, postId) == mNucleusID;
					SetFlagDeleteImage(postFlagButton, isCurUser);
				}

				Button postShareButton = postContainer.GetChildByID((uint) ControlIDs.PostShareButton, true) as Button;
				if (postShareButton != null)
				{
					postShareButton.Click -= ShareClicked;
					postShareButton.Click += ShareClicked;
					postShareButton.Tag = postId;
					postShareButton.Visible = 
						(!badFlag) && (posterId == mNucleusID);
				}

				Button postLikeButton = postContainer.GetChildByID((uint) ControlIDs.LikePost, true) as Button;
				if (postLikeButton != null)
				{
					postLikeButton.Click -= OnLikePostClicked;
					postLikeButton.Click += OnLikePostClicked;
					postLikeButton.Tag = postId;
					postLikeButton.Visible = !badFlag;
					postLikeButton.Enabled = !Sims3.SimIFace.SocialFeatures.Wall.GetWallPostUserLiked(mNucleusID, postId);
				}

				// Builds all comments from the last index down to 0, so the last index ends at the
				// top. With numComments 0, numComments - 1 wraps to 4294967295 as a uint, and the
				// default unchecked cast to int gives -1, so the loop does not run.
				for ( int commentIndex = (int) (numComments - 1); commentIndex >= 0; commentIndex-- )
				{
					long commentID = Sims3.SimIFace.SocialFeatures.Wall.GetCommentXroadsID(mNucleusID, postId, (uint)commentIndex);
					long commentUserId = Sims3.SimIFace.SocialFeatures.Wall.GetCommentNucleusID(mNucleusID, postId, commentID);
					WindowBase commentItem =
						UIManager.LoadLayoutAndAddToWindow(commentItemKey, threadCommentScrollWindow).GetWindowByExportID(1);

					if (commentItem != null)
					{
						Text commentItemBody = commentItem.GetChildByID((uint) ControlIDs.CommentBodyText, true) as Text;
						if (commentItemBody != null)
						{
							commentItemBody.Caption = Sims3.SimIFace.SocialFeatures.Wall.GetCommentText(mNucleusID, postId, commentID);
						}

						Text commentAuthorText = commentItem.GetChildByID((uint) ControlIDs.CommentTitleText, true) as Text;
						if (commentAuthorText != null)
						{
							commentAuthorText.Caption = Sims3.SimIFace.SocialFeatures.Wall.GetCommentAuthor(mNucleusID, postId, commentID);
						}

						Button commentNameButton = commentItem.GetChildByID((uint) ControlIDs.CommentPostItem_PlayerNameButton, true) as Button;
						if (commentNameButton != null)
						{
							commentNameButton.Tag = commentUserId;
							if(commentAuthorText != null)
							{
								commentAuthorText.AutoSize(false);
								commentAuthorText.AutoSize(true);
								commentNameButton.Area = commentAuthorText.Area;
								commentNameButton.Position = new Vector2(0.0f, 0.0f);
							}
							// These comment items are new on every call, so plain += does not
							// duplicate handlers.
							commentNameButton.Click += OnUserClick;
						}

						AutosizeBaseController autosizingContainer =
								commentItem.GetChildByID((uint) ControlIDs.CommentItemAutosize, true) as AutosizeBaseController;
						if (autosizingContainer != null)
						{
							autosizingContainer.AutosizeFields();
						}

						Button commentLikeButton = commentItem.GetChildByID((uint) ControlIDs.LikeComment, true) as Button;
						if (commentLikeButton != null)
						{
							commentLikeButton.Click += OnLikeCommentClicked;
							commentLikeButton.Tag = new KeyValuePair<long, long>(postId, commentID);
							commentLikeButton.Enabled = !Sims3.SimIFace.SocialFeatures.Wall.GetCommentUserLiked(mNucleusID, postId, commentID);
						}

						Button commentFlagDeleteButton = commentItem.GetChildByID((uint) ControlIDs.CommentFlagDeleteButton, true) as Button;
						if (commentFlagDeleteButton != null)
						{
							commentFlagDeleteButton.Click += OnDeleteCommentClicked;
							commentFlagDeleteButton.Tag = new KeyValuePair<long, long>(postId, commentID);
							bool isCurUser = Sims3.SimIFace.SocialFeatures.Wall.GetCommentNucleusID(mNucleusID, postId, commentID) == mNucleusID;
							SetFlagDeleteImage(commentFlagDeleteButton, isCurUser);
						}


						//Fill in like and date info
						like = commentItem.GetChildByID((uint) ControlIDs.NumLikesText, true) as Text;
						if (like != null)
						{
							like.Caption = LocalizeLikeText(
										   (uint)Sims3.SimIFace.SocialFeatures.Wall.GetNumberOfCommentLikes(mNucleusID, postId, commentID));
						}

						Text commentDate = commentItem.GetChildByID((uint) ControlIDs.CommentDateText, true) as Text;
						if (commentDate != null)
						{
							uint commentCreation = Sims3.SimIFace.SocialFeatures.Wall.GetWallCommentTime(mNucleusID, postId, commentID);
							commentDate.Caption = GetTimeString(crTime, commentCreation);
						}

						Window commentPostImage = commentItem.GetChildByID((uint) ControlIDs.PostAvatarImage, true) as Window;

						if (commentPostImage != null)
						{
							ResourceKey commentAvatarImage = 
								Sims3.SimIFace.SocialFeatures.Wall.GetCommentAuthorImage(mNucleusID, postId, commentID);

							commentPostImage.SetImageThumbnail(commentAvatarImage, ThumbnailSize.ExtraLarge);
						}

						commentNameButton = commentItem.GetChildByID((uint) ControlIDs.CommentPostAvatarButton, true) as Button;
						if (commentNameButton != null)
						{
							commentNameButton.Tag = commentUserId;
							commentNameButton.Click += OnUserClick;
						}
					}

					if (commentItem != null)
					{

						// Comments stack from y 0, and the thread window grows by each comment's
						// height, starting from the 0 set above.
						commentItem.Position = new Vector2(0.0f, currentItemCreationY);
						currentItemCreationY = commentItem.Area.BottomRight.y;

						float desiredHeight = commentItem.Area.Height;
						desiredHeight += threadCommentScrollWindow.Area.Height;

						Rect rect = threadCommentScrollWindow.Area;
						rect.Height = desiredHeight;

						threadCommentScrollWindow.Area = rect;

					}
				}

				// Autosizing runs once after all comments exist, so the single-post container fits
				// the post and its comment list.
				AutosizeBaseController singlePostAutosizingContainer =
								postContainer.Parent.GetChildByID((uint) ControlIDs.ThreadItemAutosize, true) as AutosizeBaseController;
				if (singlePostAutosizingContainer != null)
				{
					singlePostAutosizingContainer.AutosizeFields();
				}

				if (modalWindow != null)
				{
					modalWindow.Update();
				}
			}
		}
		#endregion

		#region EventHandlers
		/// <summary>
		/// Mouse-down entry point for the "more comments" button; it hands off to
		/// HandleMoreCommentsClick.
		/// </summary>
		void OnThreadClicked(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			HandleMoreCommentsClick(sender, eventArgs);
		}

		/// <summary>
		/// Text boxes sit disabled with placeholder text. The first click enables and clears the
		/// box, applies the edit text style, gives it keyboard focus and unsubscribes itself. Code
		/// that restores a placeholder subscribes this handler again so the next click clears it.
		/// </summary>
		void OnTextEditFirstMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			TextEdit senderWindow = sender as TextEdit;
			if (senderWindow != null && !senderWindow.Enabled)
			{
				senderWindow.Enabled = true;
				senderWindow.Caption = string.Empty;
				senderWindow.TextStyle = 103722498;
				UIManager.SetFocus(InputContext.kICKeyboard, senderWindow);
				senderWindow.MouseDown -= OnTextEditFirstMouseDown;
			}
		}

		/// <summary>
		/// Ends the dialog with the cancel id and marks the click handled.
		/// </summary>
		void OnCloseButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			EndDialog(CancelID);
			eventArgs.Handled = true;
		}

		/// <summary>
		/// Sends the comment in the box next to the clicked button to the post id in the button's
		/// Tag. It needs a connection and a non-empty caption on an enabled box. In the single-post
		/// view it also rebuilds that view; both paths force a wall rebuild from the data already
		/// held. The box then returns to its disabled placeholder state.
		/// </summary>
		void OnPostCommentClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (OnlineFeatures.IsConnectedToInternet())
			{
				TextEdit commentText = sender.Parent.GetChildByID((uint) ControlIDs.AddCommentText, true) as TextEdit;
				if (commentText != null && commentText.Enabled && !string.IsNullOrEmpty(commentText.Caption) && commentText.Caption.Length > 0)
				{
					long postId = (long) sender.Tag;

					if (mCurState == InGameWallState.IndividualPosts)
					{
						Sims3.SimIFace.SocialFeatures.Wall.SendComment(mNucleusID, postId, commentText.Caption);
						ShowIndividualPost(null);
						UpdateWallWithNoRequest(true);
					}
					else
					{
						Sims3.SimIFace.SocialFeatures.Wall.SendComment(mNucleusID, postId, commentText.Caption);
						UpdateWallWithNoRequest(true);
					}

					commentText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:AddComment");
					commentText.Enabled = false;
					commentText.MouseDown += OnTextEditFirstMouseDown;
				}
			} else
			{
				ShowConnectionError();
			}
		}

		void EmptyCallback()
		{}

		void OnPostStatusClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			TextEdit statusText = sender.Parent.GetChildByID((uint) ControlIDs.PostStatusText, true) as TextEdit;

			SendStatusHelper(statusText);
		}

		/// <summary>
		/// Posts the text box's caption to the signed-in user's own wall when connected and the box
		/// holds text. The box then returns to its placeholder and the post button is disabled. The
		/// wall rebuilds only when UpdateWall sees a changed post count or avatar.
		/// </summary>
		void SendStatusHelper(TextEdit textbox)
		{
			if (OnlineFeatures.IsConnectedToInternet())
			{
				if (textbox.Enabled && !string.IsNullOrEmpty(textbox.Caption) && textbox.Caption.Length > 0)
				{
					Sims3.SimIFace.SocialFeatures.Wall.SendPost(mNucleusID, textbox.Caption);

					textbox.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:MakeNewPost");
					textbox.Enabled = false;
					textbox.MouseDown += OnTextEditFirstMouseDown;

					Button wallPostButton = mWallPostsWindow.GetChildByID((uint) ControlIDs.PostStatusButton, true) as Button;
					wallPostButton.Enabled = false;

					UpdateWallWithNoRequest(false);
				}
			} else
			{
				ShowConnectionError();
			}
		}

		/// <summary>
		/// Shows the new like count before the like is sent: a post with 4 likes displays the text
		/// for 5 right away. The button is then disabled so it cannot be liked twice from this
		/// item.
		/// </summary>
		void OnLikePostClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (OnlineFeatures.IsConnectedToInternet())
			{
				Text like = sender.Parent.GetChildByID((uint) ControlIDs.NumLikesText, true) as Text;
				like.Caption = LocalizeLikeText((uint)Sims3.SimIFace.SocialFeatures.Wall.GetNumberOfLikes(mNucleusID, (long) sender.Tag) + 1);

				Sims3.SimIFace.SocialFeatures.Wall.LikePost(mNucleusID, (long) sender.Tag);
				sender.Enabled = false;
			} else
			{
				ShowConnectionError();
			}
		}

		/// <summary>
		/// Enables the post's comment button only while its box holds text.
		/// </summary>
		void OnAddCommentTextChanged(WindowBase sender, UITextChangeEventArgs eventArgs)
		{
			TextEdit comment = sender as TextEdit;

			Button commentButton = sender.Parent.GetChildByID((uint) ControlIDs.PostCommentButton, true) as Button;
			if (!string.IsNullOrEmpty(comment.Caption))
			{
				commentButton.Enabled = true;
			}
			else
			{
				commentButton.Enabled = false;
			}
		}

		/// <summary>
		/// Enables the single-post view's comment button only while its box holds text.
		/// </summary>
		void OnIndividualCommentChanged(WindowBase sender, UITextChangeEventArgs eventArgs)
		{
			TextEdit comment = sender as TextEdit;

			Button commentButton = mIndividualPostWindow.GetChildByID((uint) ControlIDs.PostCommentButton, true) as Button;
			if (!string.IsNullOrEmpty(comment.Caption))
			{
				commentButton.Enabled = true;
			}
			else
			{
				commentButton.Enabled = false;
			}
		}

		/// <summary>
		/// Enables the status post button only while the status box holds text.
		/// </summary>
		void OnPostStatusTextChanged(WindowBase sender, UITextChangeEventArgs eventArgs)
		{
			TextEdit resultString = sender as TextEdit;

			Button statusButton = sender.Parent.GetChildByID((uint) ControlIDs.PostStatusButton, true) as Button;
			if (!string.IsNullOrEmpty(resultString.Caption))
			{
				statusButton.Enabled = true;
			}
			else
			{
				statusButton.Enabled = false;
			}
		}

		/// <summary>
		/// Accepts the gift whose post id is in Tag, then rebuilds the gift list and refreshes the
		/// wall from the data already held.
		/// </summary>
		void OnAcceptGiftClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Responder.Instance.OnlineGiftingModel.AcceptGift((long) sender.Tag);
			UpdateGiftPosts(null);
			UpdateWallWithNoRequest(false);
		}

		/// <summary>
		/// Declines the gift whose post id is in Tag, then rebuilds the gift list and refreshes the
		/// wall from the data already held.
		/// </summary>
		void OnDeclineGiftClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Responder.Instance.OnlineGiftingModel.DeclineGift((long) sender.Tag);
			UpdateGiftPosts(null);
			UpdateWallWithNoRequest(false);
		}

		/// <summary>
		/// The job post type decides which verification runs. Outbound send posts go to VerifySend;
		/// host and referral posts go to VerifyHost. Both are queued, with the post id from Tag, so
		/// their popups open outside the click.
		/// </summary>
		void OnAcceptJobClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			CROSSROADSWALLPOSTTYPE postType = (CROSSROADSWALLPOSTTYPE) Sims3.SimIFace.SocialFeatures.Wall.GetWallPostType(mNucleusID, (long) sender.Tag);

			switch (postType)
			{
				case CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_JOBHISTORY_SEND:
					Simulator.AddObject(new OneShotFunctionWithParams(VerifySend, sender.Tag));
					break;
				case CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_JOBHISTORY_HOST:
				case CROSSROADSWALLPOSTTYPE.CROSSROADSWALLPOST_AUTO_JOBREFERRAL:
					Simulator.AddObject(new OneShotFunctionWithParams(VerifyHost, sender.Tag));
					break;
			}
		}

		/// <summary>
		/// Checks, in order, that no Sim is being hosted, that the post is not from the same save,
		/// that the user is in their own world and that a suitable lot type exists; the first
		/// failing check ends the method. If the host popup is accepted the dialog closes with id
		/// 0; otherwise the wall is requested again.
		/// </summary>
		void VerifyHost(object param)
		{
			if (Responder.Instance.PassportModel.GetIsHostingSim())
			{
				SimpleMessageDialog.Show("", "Ui/Tooltip/Passport:CurrentlyHostingASim");
				return;
			}

			if (!Responder.Instance.PassportModel.VerifyNotSameSave(Convert.ToInt64(param)))
			{
				return;
			}

			if (!Responder.Instance.PassportModel.VerifyUserIsInOwnWorld())
			{
				return;
			}

			if (!Responder.Instance.PassportModel.VerifyUserHasLotType(Convert.ToInt64(param)))
			{
				return;
			}

			if (Responder.Instance.PassportModel.AcceptHostSimYesNoPopup(Convert.ToInt64(param)))
			{
				EndDialog(0);
			}
			else
			{
				Update();
			}
		}

		/// <summary>
		/// Requires an open send slot. The post author's id is passed as the destination, and the
		/// dialog closes with id 0 when the popup is accepted.
		/// </summary>
		void VerifySend(object param)
		{
			if (!Responder.Instance.PassportModel.VerifyUserHasOpenSendSlot())
			{
				return;
			}

			long toSimUserId = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostNucleusID(mNucleusID, Convert.ToInt64(param));
			if (Responder.Instance.PassportModel.AcceptSendSimYesNoPopup(Convert.ToInt64(param), toSimUserId))
			{
				EndDialog(0);
			}
		}

		/// <summary>
		/// The button itself is passed, because VerifyDecline needs its Tag and its parent to
		/// disable both job buttons.
		/// </summary>
		void OnDeclineJobClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionWithParams(VerifyDecline, sender));
		}

		/// <summary>
		/// After a yes on the confirmation, it rejects the passport invite whose post id is in the
		/// button's Tag. It disables this button and the accept button beside it, then refreshes
		/// the wall.
		/// </summary>
		void VerifyDecline(object sender)
		{
			WindowBase senderWindow = sender as WindowBase;

			string message = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:ConfirmDecline");
			string okButtonText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:Yes");
			string cancelButtonText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:no");

			if (TwoButtonDialog.Show(message, okButtonText, cancelButtonText))
			{
				Sims3.SimIFace.SocialFeatures.Passport.RejectPassportInvite(Convert.ToInt64(senderWindow.Tag));
				senderWindow.Enabled = false;

				Button senderButton = senderWindow.Parent.GetChildByID((uint) ControlIDs.AcceptJob, true) as Button;
				senderButton.Enabled = false;
				UpdateWallWithNoRequest(false);

			}
		}

		/// <summary>
		/// Same immediate count-plus-one update as OnLikePostClicked, but for news items, with the
		/// like sent through ConnectedDialogModel.
		/// </summary>
		void OnLikeSystemPostClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (OnlineFeatures.IsConnectedToInternet())
			{
				Text like = sender.Parent.GetChildByID((uint) ControlIDs.NumLikesText, true) as Text;
				like.Caption = LocalizeLikeText((uint)SystemPostsWall.GetNumberOfSystemPostLikes(mNucleusID, (long) sender.Tag) + 1);

				Responder.Instance.ConnectedDialogModel.LikeSystemPost(mNucleusID, (long) sender.Tag, null);
				sender.Enabled = false;
			} else
			{
				ShowConnectionError();
			}
		}

		/// <summary>
		/// Tag holds the (post id, comment id) pair. The count is shown plus one, and the like is
		/// sent. The single-post view is rebuilt when it is showing, and the wall refreshes from
		/// the data already held.
		/// </summary>
		void OnLikeCommentClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (OnlineFeatures.IsConnectedToInternet())
			{
				KeyValuePair<long, long> myKVP = (KeyValuePair<long, long>) sender.Tag;

				Text like = sender.Parent.GetChildByID((uint) ControlIDs.NumLikesText, true) as Text;
				like.Caption = LocalizeLikeText((uint)Sims3.SimIFace.SocialFeatures.Wall.GetNumberOfCommentLikes(mNucleusID, myKVP.Key, myKVP.Value) + 1);

				Sims3.SimIFace.SocialFeatures.Wall.LikeComment(mNucleusID, myKVP.Key, myKVP.Value);

				if (mCurState == InGameWallState.IndividualPosts)
				{
					ShowIndividualPost(null);
					UpdateWallWithNoRequest(false);
				} else
				{
					UpdateWallWithNoRequest(false);
				}
				sender.Enabled = false;
			} else
			{
				ShowConnectionError();
			}
		}

		/// <summary>
		/// Queues the share prompt with the post id from Tag when connected.
		/// </summary>
		void ShareClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (OnlineFeatures.IsConnectedToInternet())
			{
				Simulator.AddObject(new OneShotFunctionWithParams(ShowShareDialog, sender.Tag));
			} else
			{
				ShowConnectionError();
			}
		}

		/// <summary>
		/// Connection is checked again because this task runs after the click. It refreshes the
		/// profile before sharing. A single chosen network asks for that network's credentials and
		/// shares when they are given. Choosing both asks for both and shares when either succeeds.
		/// ShareComplete reports the result.
		/// </summary>
		void ShowShareDialog(object param)
		{
			if (!OnlineFeatures.IsConnectedToInternet())
			{
				SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitle"),
						Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitleMsg"));
				return;
			}

			// Prompt to select social network(s)
			ShareToSocialNetwork.SocialNetworkFlags networks =
					ShareToSocialNetwork.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:SharePrompt"));

			// Check if we actually want to share
			if (networks != ShareToSocialNetwork.SocialNetworkFlags.NoNetworksSelected)
			{
				Sims3.SimIFace.SocialFeatures.Profile.RefreshProfile(Accounts.GetID(), 10, 10);

				// Check if we want to share to one network
				if (networks == ShareToSocialNetwork.SocialNetworkFlags.FacebookSelected ||
					networks == ShareToSocialNetwork.SocialNetworkFlags.TwitterSelected)
				{
					if (networks == ShareToSocialNetwork.SocialNetworkFlags.FacebookSelected)
					{
						// Prompt for Facebook credentials if needed
						bool facebookCredentials = InGameBrowser.PromptForFacebookCredentialsIfNeeded();
						// If it's true, try to share
						if (facebookCredentials)
						{
							Responder.Instance.ConnectedDialogModel.SharePostToSingleNetwork((long)param, CRSOCIALNETWORKS.CRSOCIALNETWORKS_FACEBOOK, ShareComplete);
						}
					}
					else
					{
						// Prompt for Twitter credentials if needed
						bool twitterCredentials = InGameBrowser.PromptForTwitterCredentialsIfNeeded();
						// If it's true, try to share
						if (twitterCredentials)
						{
							Responder.Instance.ConnectedDialogModel.SharePostToSingleNetwork((long)param, CRSOCIALNETWORKS.CRSOCIALNETWORKS_TWITTER, ShareComplete);
						}
					}
				}
				else
				{
					// Check if we want to share to both networks
					bool credentials = false;
					// Prompt for Facebook credentials
					credentials = InGameBrowser.PromptForFacebookCredentialsIfNeeded();
					// Prompt for Twitter credentials
					credentials |= InGameBrowser.PromptForTwitterCredentialsIfNeeded();
					// If either check passed, try to share
					if (credentials)
					{
						Responder.Instance.ConnectedDialogModel.SharePostToBothNetworks((long)param, ShareComplete);
					}
				}
			}
		}

		/// <summary>
		/// The callback argument is a (status, networks) pair. Status 0 means success and the
		/// second value is a bitmask of the networks reached. With both bits set, the two localized
		/// names are joined by a newline in the success message; any other status shows the failure
		/// message.
		/// </summary>
		void ShareComplete(object param)
		{
			KeyValuePair<uint, long> returnData = (KeyValuePair<uint, long>)param;

			if (returnData.Key == 0)
			{
				string sharedNetworks = "";
				if ((returnData.Value & (int)CRSOCIALNETWORKS.CRSOCIALNETWORKS_FACEBOOK) != 0)
				{
					sharedNetworks += Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/InGameWall/SocialNetwork:Facebook");
					if ((returnData.Value & (int)CRSOCIALNETWORKS.CRSOCIALNETWORKS_TWITTER) != 0)
						sharedNetworks += "\n";
				}
				if ((returnData.Value & (int)CRSOCIALNETWORKS.CRSOCIALNETWORKS_TWITTER) != 0)
				{
					sharedNetworks += Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/InGameWall/SocialNetwork:Twitter");
				}
				string messageString = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/InGameWall/SocialNetwork:ShareSuccess",
					sharedNetworks);
				SimpleMessageDialog.Show(string.Empty, messageString, ModalDialog.PauseMode.PauseTask);
			}
			else
			{
				SimpleMessageDialog.Show(string.Empty, Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/InGameWall/SocialNetwork:ShareFailed"), ModalDialog.PauseMode.PauseTask);
			}
		}


		/// <summary>
		/// Goes through SelectTab, so OnTabSelect switches back to the wall state and reloads it.
		/// </summary>
		void OnBackToWallClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			SelectTab(InGameWallState.WallPosts);
		}

		/// <summary>
		/// The signed-in user's own posts go to the delete confirmation. Posts by others go to the
		/// flag form with the post id and author name. Both are queued, and both need a connection.
		/// </summary>
		void OnDeletePostClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (OnlineFeatures.IsConnectedToInternet())
			{
				long postId = (long) sender.Tag;

				if (Sims3.SimIFace.SocialFeatures.Wall.GetWallPostNucleusID(mNucleusID, postId) == mNucleusID)
				{
					Simulator.AddObject(new OneShotFunctionWithParams(DeletePostAfterConfirm, postId));
				}
				else
				{
					string userName = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostAuthor(mNucleusID, postId);
					KeyValuePair<long, string> postKey = new KeyValuePair<long, string>(postId, userName);
					Simulator.AddObject(new OneShotFunctionWithParams(ShowFlagPostFormInBrowser, postKey));
				}
			} else
			{
				ShowConnectionError();
			}
		}

		/// <summary>
		/// Same split as OnDeletePostClicked for comments. Deletion gets the whole (post, comment)
		/// pair, while the flag form gets only the comment id and its author name.
		/// </summary>
		void OnDeleteCommentClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (OnlineFeatures.IsConnectedToInternet())
			{
				KeyValuePair<long, long> myKVP = (KeyValuePair<long, long>) sender.Tag;

				if (Sims3.SimIFace.SocialFeatures.Wall.GetCommentNucleusID(mNucleusID, myKVP.Key, myKVP.Value) == mNucleusID)
				{
					Simulator.AddObject(new OneShotFunctionWithParams(DeleteCommentAfterConfirm, sender.Tag));
				}
				else
				{
					string userName = Sims3.SimIFace.SocialFeatures.Wall.GetCommentAuthor(mNucleusID, myKVP.Key, myKVP.Value);
					KeyValuePair<long, string> postKey = new KeyValuePair<long, string>(myKVP.Value, userName);
					Simulator.AddObject(new OneShotFunctionWithParams(ShowFlagCommentFormInBrowser, postKey));
				}
			} else
			{
				ShowConnectionError();
			}
		}

		/// <summary>
		/// After a yes on the confirmation, it opens the report form for a post in the in-game
		/// browser. The argument is a (message id, author name) pair.
		/// </summary>
		public static void ShowFlagPostFormInBrowser(object param)
		{
			KeyValuePair<long, string> postKey = (KeyValuePair<long, string>)param;

			if (TwoButtonDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/InGameWall:FlagPostConfirm"),
					Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:Yes"),
					Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:No")))
			{
				string uri = BuildFlagMessageString(false, postKey.Key, postKey.Value);

				OnlineFeatures.OverrideInGameBrowserUrlXroads(uri);
				InGameBrowser.ShowWithoutNavigationButtons("SocialFeatures:FlagPost");
			}
		}

		/// <summary>
		/// Same as ShowFlagPostFormInBrowser, but the report type is Comment.
		/// </summary>
		public static void ShowFlagCommentFormInBrowser(object param)
		{
			KeyValuePair<long, string> postKey = (KeyValuePair<long, string>)param;

			if (TwoButtonDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/InGameWall:FlagCommentConfirm"),
					Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:Yes"),
					Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:No")))
			{
				string uri = BuildFlagMessageString(true, postKey.Key, postKey.Value);

				OnlineFeatures.OverrideInGameBrowserUrlXroads(uri);
				InGameBrowser.ShowWithoutNavigationButtons("SocialFeatures:FlagPost");
			}
		}

		/// <summary>
		/// Builds the relative report page address. For a comment with id 42 by "abc" under locale
		/// "en-us", it yields
		/// "igReport.html?platform=PC&amp;locale=en_US&amp;type=Comment&amp;id=42&amp;wallUserScreenName=abc&amp;encryptedLoginToken="
		/// followed by the login token.
		/// </summary>
		private static string BuildFlagMessageString(bool isComment, long messageID, string wallUserName)
		{
			string uri = "igReport.html?";

			// platform 
			uri += "platform=PC";

			// locale 
			string city = StringTable.GetLocale();
			string[] sCity = city.Split('-');
			city = sCity[0] + "_" + sCity[1].ToUpper();
			uri += "&locale=" + city;

			// type 
			if (!isComment)
			{
				uri += "&type=Post";
			}
			else
			{
				uri += "&type=Comment";
			}

			// id 
			uri += "&id=" + messageID;

			// wallUserScreenName 
			uri += "&wallUserScreenName=" + wallUserName;

			// encryptedLoginToken 
			uri += "&encryptedLoginToken=" + Accounts.GetLoginToken();

			return uri;
		}

		/// <summary>
		/// After a yes, it deletes the post. If the single-post view is showing, it first goes back
		/// to the wall tab, because that post no longer exists; then it refreshes the wall from the
		/// data already held.
		/// </summary>
		void DeletePostAfterConfirm(object param)
		{
			long postId = Convert.ToInt64(param);

			if (TwoButtonDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/InGameWall:DeletePostConfirm"),
					Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:Yes"),
						Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:No")))
			{
				Sims3.SimIFace.SocialFeatures.Wall.DeletePost(mNucleusID, postId);

				if (mCurState == InGameWallState.IndividualPosts)
				{
					SelectTab(InGameWallState.WallPosts);
				}

				UpdateWallWithNoRequest(false);
			}
		}

		/// <summary>
		/// After a yes, it deletes the comment and rebuilds the single-post view when it is
		/// showing, then forces a wall rebuild.
		/// </summary>
		void DeleteCommentAfterConfirm(object param)
		{
			KeyValuePair<long, long> myKVP = (KeyValuePair<long, long>) param;

			if (TwoButtonDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/InGameWall:DeleteCommentConfirm"),
					Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:Yes"),
						Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:No")))
			{
				Sims3.SimIFace.SocialFeatures.Wall.DeleteComment(mNucleusID, myKVP.Key, myKVP.Value);

				if (mCurState == InGameWallState.IndividualPosts)
				{
					ShowIndividualPost(null);
				}

				UpdateWallWithNoRequest(true);
			}
		}

		/// <summary>
		/// Opens the scrapbook dialog as a queued task when connected.
		/// </summary>
		void OnShareMemoriesClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (OnlineFeatures.IsConnectedToInternet())
			{
				Simulator.AddObject(new OneShotFunctionTask(ScrapbookDialog.Show));
			} else
			{
				ShowConnectionError();
			}
		}
		#endregion

		#region TabControl Stuff
		/// <summary>
		/// Called by the tab container for every selection. Each tab sets its state and calls
		/// UpdateState. The wall tab clears new-post notifications, the friends and gift tabs close
		/// their pending offline messages, and the profile tab resets to the signed-in account. The
		/// badge tab is refused until challenges setup has finished, by selecting the old tab
		/// again, which re-enters this handler with that tab.
		/// </summary>
		void OnTabSelect(TabControl oldTab, TabControl newTab)
		{
			InGameWallController.mSelectedTab = (InGameWallController.ControlIDs) newTab.ID;
			switch ((InGameWallController.ControlIDs) newTab.ID)
			{
				case InGameWallController.ControlIDs.WallTab:
				{
					mCurState = InGameWallState.WallPosts;

					NotificationManager notificationManager = NotificationManager.Instance;
					if (notificationManager != null)
					{
						notificationManager.ClearAllNewPostNotifications();
					}
	
					UpdateState();
				}
				break;
				case InGameWallController.ControlIDs.FriendsTab:
				{
					mCurState = InGameWallState.FriendsList;

					ConnectedOfflineMsg.CloseStatic(ConnectedOfflineMsg.MsgTypes.PendingFriends);

					UpdateState();
				}
				break;
				case InGameWallController.ControlIDs.PlayerProfileTab:
				{
					mProfileController.ChangeShownID(mNucleusID);
					mCurState = InGameWallState.Profile;
					UpdateState();
				}
				break;
				case InGameWallController.ControlIDs.BadgeTab:
				{
					if (mChallengesController.IsFinishedSetup)
					{
						mCurState = InGameWallState.Badges;

						UpdateState();
					}
					else
					{
						mTabContainer.SelectTab(oldTab);
					}
				}
				break;
				case InGameWallController.ControlIDs.NewsTab:
				{
					mCurState = InGameWallState.News;
					UpdateState();
				}
				break;
				case InGameWallController.ControlIDs.GiftTab:
				{
					mCurState = InGameWallState.Gifts;
					ConnectedOfflineMsg.CloseStatic(ConnectedOfflineMsg.MsgTypes.PendingGifts);
					UpdateState();
				}
				break;
			}
		}
		#endregion

		/// <summary>
		/// Selecting the profile tab first runs OnTabSelect, which shows the signed-in account. The
		/// shown id is then changed to the clicked window's Tag and the state is updated again, so
		/// the clicked profile is the one shown.
		/// </summary>
		void OnAvatarClicked(WindowBase sender, UIMouseEventArgs evertArgs)
		{
			long profileID = (long)sender.Tag;

			mTabContainer.SelectTab(mModalDialogWindow.GetChildByID((uint)InGameWallController.ControlIDs.PlayerProfileTab, true) as TabControl);

			mCurState = InGameWallState.Profile;

			mProfileController.ChangeShownID(profileID);
			UpdateState();
		}

		/// <summary>
		/// Replaces the challenges controller with a new one on the same window handle, set up for
		/// the given player, and shows that player's badges. Tabs are deselected because this view
		/// is not reached through a tab.
		/// </summary>
		public void ShowBadgeCallback(long nucleusID)
		{
			mTabContainer.DeselectAllTabs();
			mCurState = InGameWallState.Badges;

			uint handle = mChallengesController.WinHandle;

			mChallengesController = null;
			mChallengesController = new ChallengesController(handle, new Function(AvatarClicked), nucleusID, 
					new Function(BadgeTabFinishedSetup));
			mChallengesController.SwitchToFriendBadgeView(nucleusID);

			UpdateState();
		}

		/// <summary>
		/// Queues the friend profile dialog for the given account id.
		/// </summary>
		public void FriendProfileClickedCallback(long nucleusID)
		{
			Simulator.AddObject(new OneShotFunctionWithParams(ShowFriendProfileDialog, nucleusID));
		}

		/// <summary>
		/// Ignores the signed-in account's own id. Otherwise it shows the friend profile dialog,
		/// which returns when closed. It then refreshes the friends list and takes back the
		/// darkened background and modal focus for this dialog. The filter bits are re-read, and
		/// both walls are rebuilt if they changed while the other dialog was open.
		/// </summary>
		void ShowFriendProfileDialog(object param)
		{
			long profile = (long)param;

			if (profile != Accounts.GetID())
			{
				FriendProfileController.Show((long)param);
				mFriendsListController.RefreshFriends(null);

				UIManager.DarkenBackground(true);
				UIManager.BeginModal(mModalDialogWindow);

				uint newFlags;
				DeviceConfig.GetOption("PostFilterFlags", out newFlags);
				if (mPostFilterFlags != newFlags)
				{
					mPostFilterFlags = newFlags;

					UpdateWallWithNoRequest(true);
					mProfileController.BuildWall(true);
				}
			}
		}

		#region Helper Functions
		/// <summary>
		/// Changes only the window's height; its position and width stay as they were.
		/// </summary>
		void UpdateWindowHeight(WindowBase window, float newHeight)
		{
			Rect rect = window.Area;
			rect.Height = newHeight;

			window.Area = rect;
		}

		/// <summary>
		/// Resizes the wall and news sections for the chosen split. Each scroll window is kept 46
		/// shorter than its section, and the collapsed section is reduced to 48 with its scroll
		/// window hidden. The wall section is moved to the y value fixed for each split.
		/// </summary>
		void UpdateScreenSpace(ScreenSpaceStates state)
		{
			Window parentPost = mModalDialogWindow.GetChildByID((uint) ControlIDs.WallUpdateWindow, true) as Window;
			Window news = mModalDialogWindow.GetChildByID((uint) ControlIDs.NewsWindow, true) as Window;

			ScrollWindow modalWindow = mModalDialogWindow.GetChildByID((uint) ControlIDs.WallUpdateScrollWin, true) as ScrollWindow;
			ScrollWindow newsWindow = mModalDialogWindow.GetChildByID((uint) ControlIDs.NewsScrollWin, true) as ScrollWindow;

			switch (state)
			{
				case ScreenSpaceStates.EvenSpacing:
				{
					UpdateWindowHeight(parentPost, 248);
					UpdateWindowHeight(modalWindow, 202);
					modalWindow.Visible = true;
					parentPost.Position = new Vector2(parentPost.Position.x, 372);

					UpdateWindowHeight(news, 248);
					UpdateWindowHeight(newsWindow, 202);
					newsWindow.Visible = true;
				}
				break;

				case ScreenSpaceStates.MaxNewsSection:
				{
					UpdateWindowHeight(parentPost, 48);
					modalWindow.Visible = false;
					parentPost.Position = new Vector2(parentPost.Position.x, 571);

					UpdateWindowHeight(news, 448);
					UpdateWindowHeight(newsWindow, 402);
					newsWindow.Visible = true;
				}
				break;

				case ScreenSpaceStates.MaxWallSection:
				{
					UpdateWindowHeight(parentPost, 448);
					UpdateWindowHeight(modalWindow, 402);
					modalWindow.Visible = true;
					parentPost.Position = new Vector2(parentPost.Position.x, 168);

					UpdateWindowHeight(news, 48);
					newsWindow.Visible = false;
				}
				break;
			}


			modalWindow.Update();
		}
		#endregion

		#region WallControlhooks
		/// <summary>
		/// Every name and avatar button on the wall, news and comment items stores a user id in
		/// Tag. Clicking one queues that user's profile dialog, which does nothing for the
		/// signed-in user.
		/// </summary>
		public void OnUserClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionWithParams(ShowFriendProfileDialog, sender.Tag));
		}
		#endregion

		/// <summary>
		/// Opens the snapshot only when the button has an image key in Tag and the click landed on
		/// the thumbnail control itself. The dialog is queued so the current click finishes before
		/// the image is looked up.
		/// </summary>
		void OnMemoryClicked(WindowBase sender, UIMouseEventArgs evertArgs)
		{
			if (sender.Tag != null && evertArgs.DestinationWindow.ID == (uint) ControlIDs.MemoryThumbnail)
			{
				// FIX FOR GPE #1605 - Click on image causes server API to flip out - the delegate allows the previous click to finish
				// (suppressing the warnings) before trying to find the image file.
				Simulator.AddObject(new OneShotFunctionTask(delegate { LifeEventSnapshotDialog.Show((ResourceKey)(sender.Tag)); }));
			}
		}

		/// <summary>
		/// Switches to the friends tab, then queues the friend search dialog.
		/// </summary>
		void OnAddFriendsFromWall(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			SelectTab(InGameWallState.FriendsList);

			Simulator.AddObject(new OneShotFunctionTask(mFriendsListController.ShowSearchDialog));
		}

		#region BaseControlHookups
		/// <summary>
		/// Switches to the single-post view for the post id in the clicked control's Tag. The
		/// view's scroll window is hidden until ShowIndividualPost fills it. A comment box left
		/// enabled from an earlier visit is reset to its placeholder, and its button disabled. The
		/// post is requested with ShowIndividualPost as the callback, and UpdateState shows the
		/// panel.
		/// </summary>
		public void HandleMoreCommentsClick(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			mCurState = InGameWallState.IndividualPosts;
			mCurrentPostId = (long) sender.Tag;

			WindowBase windowThatContainsEverything = mIndividualPostWindow.GetChildByID((uint) ControlIDs.IndividualPostScrollWin, true);
			if (windowThatContainsEverything != null)
			{
				windowThatContainsEverything.Visible = false;
			}
			
			TextEdit singlePostTextEdit = mIndividualPostWindow.GetChildByID((uint)ControlIDs.AddCommentText, true) as TextEdit;
			if (singlePostTextEdit.Enabled)
			{
				singlePostTextEdit.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:AddComment");
				singlePostTextEdit.Enabled = false;
				singlePostTextEdit.MouseDown += OnTextEditFirstMouseDown;

				Button singlePostCommentButton = mIndividualPostWindow.GetChildByID((uint)ControlIDs.PostCommentButton, true) as Button;
				singlePostCommentButton.Enabled = false;
			}

			Responder.Instance.ConnectedDialogModel.GetIndividualPost(mNucleusID, mCurrentPostId, CROSSROADSWALLFILTERTYPE.WALLFILTER_ALL, ShowIndividualPost);
			UpdateState();
		}

		/// <summary>
		/// Same request and state update as HandleMoreCommentsClick, for a mCurrentPostId and
		/// mCurState already set by the caller.
		/// </summary>
		public void GoToIndividualPost()
		{
			Responder.Instance.ConnectedDialogModel.GetIndividualPost(mNucleusID, mCurrentPostId, CROSSROADSWALLFILTERTYPE.WALLFILTER_ALL, ShowIndividualPost);
			UpdateState();
		}

		/// <summary>
		/// Does nothing while a screen grab is in progress or a tutorial is running, unless that
		/// tutorial is exiting. Otherwise it blocks in StartModal with the instance on the active
		/// stack; the using block disposes the instance afterwards.
		/// </summary>
		public static void Show()
		{
			if (ScreenGrabController.InProgress)
			{
				return;
			}

			if (Responder.Instance.TutorialModel.IsTutorialRunning() && !Responder.Instance.TutorialModel.AreYouExitingTutorial())
			{
				return;
			}

			using (InGameWallController instance = new InGameWallController())
			{
				mActiveWallControllers.Push(instance);
				instance.StartModal();
				mActiveWallControllers.Pop();
			}
		}

		/// <summary>
		/// Same guards as Show. Selects the badge tab and asks the challenges controller for the
		/// completed-category view before the modal loop starts. OnTabSelect keeps the old tab if
		/// badge setup has not finished yet.
		/// </summary>
		public static void ShowChallengesTabCategoryComplete()
		{
			if (ScreenGrabController.InProgress)
			{
				return;
			}

			if (Responder.Instance.TutorialModel.IsTutorialRunning() && !Responder.Instance.TutorialModel.AreYouExitingTutorial())
			{
				return;
			}

			using (InGameWallController instance = new InGameWallController())
			{
				TabControl badgeTab = instance.mModalDialogWindow.GetChildByID((uint) ControlIDs.BadgeTab, true) as TabControl;
				instance.mTabContainer.SelectTab(badgeTab);
				instance.mChallengesController.ShowCategoryViewComplete();

				mActiveWallControllers.Push(instance);
				instance.StartModal();
				mActiveWallControllers.Pop();
			}
		}

		/// <summary>
		/// Like ShowChallengesTabCategoryComplete, but opens the named challenge category.
		/// </summary>
		public static void ShowChallengesTabCategory(string categoryToDisplay)
		{
			if (ScreenGrabController.InProgress)
			{
				return;
			}

			if (Responder.Instance.TutorialModel.IsTutorialRunning() && !Responder.Instance.TutorialModel.AreYouExitingTutorial())
			{
				return;
			}

			using (InGameWallController instance = new InGameWallController())
			{
				TabControl badgeTab = instance.mModalDialogWindow.GetChildByID((uint)ControlIDs.BadgeTab, true) as TabControl;
				instance.mTabContainer.SelectTab(badgeTab);
				instance.mChallengesController.ShowCategoryView(categoryToDisplay);

				mActiveWallControllers.Push(instance);
				instance.StartModal();
				mActiveWallControllers.Pop();
			}
		}

		/// <summary>
		/// Opens straight into the single-post view for postId: it sets the state and post id, then
		/// requests the post before the modal loop starts.
		/// </summary>
		public static void Show(long postId)
		{
			if (ScreenGrabController.InProgress)
			{
				return;
			}

			if (Responder.Instance.TutorialModel.IsTutorialRunning() && !Responder.Instance.TutorialModel.AreYouExitingTutorial())
			{
				return;
			}

			using (InGameWallController instance = new InGameWallController())
			{
				instance.mCurState = InGameWallState.IndividualPosts;
				instance.mCurrentPostId = postId;
				instance.GoToIndividualPost();

				mActiveWallControllers.Push(instance);
				instance.StartModal();
				mActiveWallControllers.Pop();
			}
		}

		/// <summary>
		/// Opens on the tab for startstate. For the friends list, the pending-request filter is set
		/// first. SelectTab then raises OnTabSelect, which sets the state again and loads the
		/// panel.
		/// </summary>
		public static void Show(InGameWallState startstate)
		{
			if (ScreenGrabController.InProgress)
			{
				return;
			}

			if (Responder.Instance.TutorialModel.IsTutorialRunning() && !Responder.Instance.TutorialModel.AreYouExitingTutorial())
			{
				return;
			}

			using (InGameWallController instance = new InGameWallController())
			{
				if (startstate == InGameWallState.FriendsList)
				{
					instance.mFriendsListController.SetSearchFilter(FriendsListController.FriendFilterTypes.Filter_Pending);
				}
				instance.mCurState = startstate;

				instance.SelectTab(startstate);

				mActiveWallControllers.Push(instance);
				instance.StartModal();
				mActiveWallControllers.Pop();
			}
		}

		/// <summary>
		/// Uses the profile constructor, which queues the given player's profile dialog during
		/// construction.
		/// </summary>
		public static void ShowFriendProfile(long profileId)
		{
			if (ScreenGrabController.InProgress)
			{
				return;
			}

			if (Responder.Instance.TutorialModel.IsTutorialRunning() && !Responder.Instance.TutorialModel.AreYouExitingTutorial())
			{
				return;
			}

			using (InGameWallController instance = new InGameWallController(profileId))
			{
				mActiveWallControllers.Push(instance);
				instance.StartModal();
				mActiveWallControllers.Pop();
			}
		}
		#endregion

		#region OfflineTNSHandler
		/// <summary>
		/// Creates offline notices for pending job posts, outgoing friend requests awaiting
		/// approval and gift posts; a count of zero creates none. Job notices are only created, and
		/// the offline job messages cleared, when ProductVersion.EP6 is installed.
		/// </summary>
		public static void SendOfflineTNSMessages()
		{
			int numOfflineMsgs = Sims3.SimIFace.SocialFeatures.Wall.GetNumOfflineTNSMessages();

			if (numOfflineMsgs != 0)
			{
				if (GameUtils.IsInstalled(ProductVersion.EP6))
				{
					ConnectedOfflineMsg.Create(ConnectedOfflineMsg.MsgTypes.PendingHWAs, (uint)numOfflineMsgs);
					Sims3.SimIFace.SocialFeatures.Wall.ClearOfflineTNSMessages();
				}
			}

			int numOfflineFriends = (int)Sims3.SimIFace.SocialFeatures.Friends.GetNumberOfFriends(Accounts.GetID(), 
					CRFRIENDSTATUS.CRFRIENDSTATUS_OUTGOING_PENDING_APPROVAL);

			if (numOfflineFriends != 0)
			{
				ConnectedOfflineMsg.Create(ConnectedOfflineMsg.MsgTypes.PendingFriends, (uint)numOfflineFriends);
			}

			int numOfflineGifts = (int) Sims3.SimIFace.SocialFeatures.Wall.GetNumberOfGiftPosts(Accounts.GetID());

			if (numOfflineGifts != 0)
			{
				ConnectedOfflineMsg.Create(ConnectedOfflineMsg.MsgTypes.PendingGifts, (uint)numOfflineGifts);
			}
		}
		#endregion

		#region Dialog overrides
		/// <summary>
		/// Undoes the constructor's setup, re-enables the border buttons, hides any pie menu and
		/// clears the social event queue before the base dialog ends.
		/// </summary>
		protected override bool OnEnd(uint endID)
		{
			Responder.Instance.OptionsModel.UIDisableSave = false;
			UIManager.DarkenBackground(false);
			BorderTreatmentsController.SetButtonEnabled(true);
			UIManager.EndModal(mModalDialogWindow);
			PieMenu.Hide();
			UIManager.SetOverrideCursor(0);
			Responder.Instance.ConnectedDialogModel.ClearSFEventQueue();
			return base.OnEnd(endID);
		}

		/// <summary>
		/// Submits the focused, enabled, non-empty text box by its id: a status post, a comment on
		/// the post in its Tag (refreshing the single-post view, profile wall or main wall to match
		/// the state), or a post to the profile shown in the profile panel.
		/// </summary>
		public override void OnTriggerOk()
		{
			TextEdit focusedEdit = UIManager.GetFocus(InputContext.kICKeyboard) as TextEdit;
			if (focusedEdit != null && focusedEdit.Enabled && !string.IsNullOrEmpty(focusedEdit.Caption) && focusedEdit.Caption.Length > 0)
			{
				switch (focusedEdit.ID)
				{
					case (uint) ControlIDs.PostStatusText:
						SendStatusHelper(focusedEdit);
						break;
					case (uint) ControlIDs.AddCommentText:
						if (mCurState == InGameWallState.IndividualPosts)
						{
							Sims3.SimIFace.SocialFeatures.Wall.SendComment(mNucleusID, (long) focusedEdit.Tag, focusedEdit.Caption);
							Responder.Instance.ConnectedDialogModel.GetIndividualPost(mNucleusID, mCurrentPostId, CROSSROADSWALLFILTERTYPE.WALLFILTER_ALL, ShowIndividualPost);
						}
						else if (mCurState == InGameWallState.Profile)
						{
							Sims3.SimIFace.SocialFeatures.Wall.SendComment(mNucleusID, (long) focusedEdit.Tag, focusedEdit.Caption);
							mProfileController.BuildWall(true);
						}
						else
						{
							Sims3.SimIFace.SocialFeatures.Wall.SendComment(mNucleusID, (long) focusedEdit.Tag, focusedEdit.Caption);
							UpdateWallWithNoRequest(true);
						}
						focusedEdit.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:AddComment");
						break;
					case kProfilePostTextID:
						Sims3.SimIFace.SocialFeatures.Wall.SendPost(mProfileController.ShowProfileId, focusedEdit.Caption);
						focusedEdit.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:MakeNewPost");
						mProfileController.Update();
						break;
				}

				// Runs for any focused, enabled, non-empty text box, including ids not matched
				// above: the box is disabled and will clear itself on its next click.
				focusedEdit.Enabled = false;
				focusedEdit.MouseDown += OnTextEditFirstMouseDown;
			}
		}

		public override void OnTriggerCancel()
		{
			base.OnTriggerCancel();
		}
		#endregion

		#region Badge stuff
		/// <summary>
		/// Called by ChallengesController once setup completes; it makes the badge tab selectable.
		/// </summary>
		void BadgeTabFinishedSetup()
		{
			mBadgeTab.Button.Enabled = true;
		}
		#endregion
		#region Flag / Delete
		/// <summary>
		/// Only other users' items are changed: they get the four flag images and the report
		/// tooltip. The signed-in user's items keep the images and tooltip from the layout.
		/// </summary>
		void SetFlagDeleteImage(Button window, bool isCurUser)
		{
			if (!isCurUser)
			{
				StdDrawable drawable = window.Drawable as StdDrawable;
				drawable[DrawableBase.ControlStates.kNormal] = mFlagPostImages[0];
				drawable[DrawableBase.ControlStates.kDisabled] = mFlagPostImages[1];
				drawable[DrawableBase.ControlStates.kHighlighted] = mFlagPostImages[2];
				drawable[DrawableBase.ControlStates.kActive] = mFlagPostImages[3];

				window.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/SocialFeatures:ReportPost");
			}
		}
		#endregion
		#region String util functions
		/// <summary>
		/// Unpacks both packed times as UTC, converts them to local time and picks a phrase. Under
		/// 60 minutes it gives minutes ago. Under 24 hours on the same weekday it gives today at
		/// the creation time, and under 48 hours on the previous weekday yesterday at that time.
		/// Otherwise it gives month, day and time. For example, 10:05 against 10:47 gives
		/// MinutesAgo with 42. 23:30 against 08:00 the next day is 8.5 hours on a different
		/// weekday, so it gives yesterday.
		/// </summary>
		public static string GetTimeString(uint currentTime, uint creationTime)
		{
			// Crossroads time packs minute, hour, day, month and year into one 32-bit value
			string timeString;
			try
			{
				uint creationHour = (creationTime & CRTIME_HOUR_MASK) >> CRTIME_HOUR_SHIFT;
				uint creationMin = (creationTime & CRTIME_MIN_MASK) >> CRTIME_MIN_SHIFT;
				uint creationDay = (creationTime & CRTIME_DAY_MASK) >> CRTIME_DAY_SHIFT;
				uint creationMon = (creationTime & CRTIME_MON_MASK) >> CRTIME_MON_SHIFT;
				uint creationYear = (creationTime & CRTIME_YEAR_MASK) >> CRTIME_YEAR_SHIFT;

				uint currentHour = (currentTime & CRTIME_HOUR_MASK) >> CRTIME_HOUR_SHIFT;
				uint currentMin = (currentTime & CRTIME_MIN_MASK) >> CRTIME_MIN_SHIFT;
				uint currentDay = (currentTime & CRTIME_DAY_MASK) >> CRTIME_DAY_SHIFT;
				uint currentMon = (currentTime & CRTIME_MON_MASK) >> CRTIME_MON_SHIFT;
				uint currentYear = (currentTime & CRTIME_YEAR_MASK) >> CRTIME_YEAR_SHIFT;

				// DateTime throws ArgumentOutOfRangeException for an invalid field, such as month
				// 0 or a day past the month's end; the catch below then returns the one-minute
				// text.
				DateTime creation = new DateTime((int) creationYear, (int) creationMon, (int) creationDay,
												 (int) creationHour, (int) creationMin, 0, DateTimeKind.Utc);

				creation = creation.ToLocalTime();

				DateTime current = new DateTime((int) currentYear, (int) currentMon, (int) currentDay,
												(int) currentHour, (int) currentMin, 0, DateTimeKind.Utc);

				current = current.ToLocalTime();

				TimeSpan diff = current - creation;

				string creationTimeOfDay = EAText.GetTimeString(creation.Hour, creation.Minute, -1, false);

				if (diff.TotalMinutes < 60)
				{
					// TotalMinutes is a double, so a fractional value is what the localized string
					// receives.
					timeString = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:MinutesAgo", diff.TotalMinutes);
				}
				else if (diff.TotalHours < 24 && (creation.DayOfWeek == current.DayOfWeek))
				{
					timeString = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:TimeToday", creationTimeOfDay);
				}
				else
				{
					// Compares weekdays instead of calendar days, so "yesterday" means the
					// creation weekday equals the weekday one day before now.
					if (diff.TotalHours < 48 && (creation.DayOfWeek == current.AddDays(-1).DayOfWeek))
					{
						timeString = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:TimeYesterday", creationTimeOfDay);
					}
					else
					{
						string month;
						switch (creation.Month)
						{
							case 1:
								month = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:January");
								break;
							case 2:
								month = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:February");
								break;
							case 3:
								month = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:March");
								break;
							case 4:
								month = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:April");
								break;
							case 5:
								month = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:May");
								break;
							case 6:
								month = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:June");
								break;
							case 7:
								month = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:July");
								break;
							case 8:
								month = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:August");
								break;
							case 9:
								month = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:September");
								break;
							case 10:
								month = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:October");
								break;
							case 11:
								month = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:November");
								break;
							case 12:
								month = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:December");
								break;
							default:
								month = string.Empty;
								break;
						}
						timeString = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:TimeDate", month, creation.Day,
																						 creationTimeOfDay);
					}
				}
			}
			catch (Exception e)
			{
				// Any failure while building the string falls back to the minutes-ago text with 1.
				timeString = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:MinutesAgo", 1);
			}

			return timeString;
		}

		/// <summary>
		/// Exactly 1 like uses the singular string. Every other count, including 0, goes into the
		/// plural string with the number, so 0 gives NumberOfLikes with 0.
		/// </summary>
		public static string LocalizeLikeText(uint numLikes)
		{
			if (numLikes == 1)
			{
				return Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:SingleLike");
			}
			else
			{
				return Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NumberOfLikes", numLikes);
			}
		}
		#endregion
	}
}
