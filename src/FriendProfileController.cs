/*
 * Runs a modal dialog that shows an online player's profile, friends list, badges and single
 * wall-post threads, one panel at a time. The constructor moves the window, hides the tabs it does
 * not use, wires every control and child controller in SetupControls, then selects the profile
 * tab. Tab events and child-controller callbacks set mCurState and call UpdateState, which shows
 * the matching panel. Clicking a thread stores its post id in mCurrentPostId and asks the
 * connected-dialog model to fetch that post; the model then calls ShowIndividualPost, which
 * rebuilds the thread view from the SocialFeatures.Wall getters. Likes and comments go straight to
 * SocialFeatures.Wall, while shares, deletes and reports run as simulator tasks that show dialogs
 * or the in-game browser.
 */
namespace Sims3.UI
{
    using Sims3.SimIFace;
    using SocialFeatures = Sims3.SimIFace.SocialFeatures;
    using Sims3.UI.Controller.SocialFeatures;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Modal dialog built from the "InGameWall" layout, export 1, that pauses the game task while
    /// it is open. It owns the profile, friends-list and challenges child controllers that
    /// SetupControls creates.
    /// </summary>
    public class FriendProfileController : ModalDialog
    {
        /// <summary>
        /// Id of the post shown in the single-post view. HandleMoreCommentsClick and
        /// OnThreadClicked write it, and ShowIndividualPost and the comment path read it.
        /// </summary>
        private long mCurrentPostId;
        /// <summary>
        /// Selects the panel that UpdateState shows. It starts as Profile, so the constructor's
        /// first UpdateState call opens the profile panel.
        /// </summary>
        private FriendProfileState mCurState = FriendProfileState.Profile;
        private WindowBase mFriendsListWindow;
        private FriendsListController mFriendsListController;
        private static string kLayoutName = "InGameWall";
        private static int kExportID = 1;
        private WindowBase mIndividualPostWindow;
        private static string kCommentItemLayoutName = "CommentPostItem";
        /// <summary>
        /// Account id of the logged-in player, read once in the constructor. It is compared with
        /// post and comment author ids to choose between delete and flag, to decide whether sharing
        /// is offered, and to set the like state.
        /// </summary>
        private long mNucleusId;
        private PlayerProfileController mProfileController;
        private WindowBase mProfileWindow;
        /// <summary>
        /// Id of the player the dialog was opened for. It is passed to the child controllers and
        /// serves as the wall owner in most SocialFeatures.Wall calls.
        /// </summary>
        private long mShownNucleusId;
        private TabContainer mTabContainer;
        /// <summary>
        /// Static, so every instance shares the last selected tab and the value survives after the
        /// dialog closes. OnTabSelect and AvatarClicked write it.
        /// </summary>
        private static ControlIDs mSelectedTab = ControlIDs.PlayerProfileTab;
        private ChallengesController mChallengesController;
        private TabControl mProfileTab;
        private TabControl mFriendsTab;
        private TabControl mBadgeTab;
        private WindowBase mBadgeWindow;
        /// <summary>
        /// Holds four images: index 0 normal, 1 disabled, 2 highlighted and 3 active. LoadImages
        /// fills it and SetFlagDeleteImage applies it, so LoadImages must run before any thread is
        /// built.
        /// </summary>
        private UIImage[] mFlagPostImages;
        /// <summary>
        /// Read in the constructor from the device configuration option "PostFilterFlags".
        /// </summary>
        private uint mPostFilterFlags;

        /// <summary>
        /// Ids of the layout's child windows. Most GetChildByID calls below pass these values as
        /// raw literals; for example 0xC352CD0 is WallTab and 0xC219A91 is AddCommentText.
        /// OnTabSelect casts a tab's ID back to this enum to pick a state.
        /// </summary>
        public enum ControlIDs
        {
            AvatarImage = 0xC217870,
            WallUpdateScrollWin = 0xC217871,
            IndividualPostScrollWin = 0xC217872,
            ParentPostItem = 0xC219A90,
            AddCommentText = 0xC219A91,
            PostCommentButton = 0xC219A92,
            LikeComment = 0xC219A93,
            PostStatusButton = 0xC219A94,
            PostStatusText = 0xC219A95,
            MoreCommentText = 0xC219A96,
            PostFlagDeleteButton = 0xC219A97,
            PostAvatarImage = 0xC219370,
            ThreadCommentScrollWin = 0xC219371,
            ParentPostTitleText = 0xC219372,
            ParentPostBodyText = 0xC219373,
            TempCloseButton = 0xC219374,
            CommentTitleText = 0xC229630,
            CommentBodyText = 0xC229631,
            CommentFlagDeleteButton = 0xC229632,
            CommentDateText = 0xC229633,
            ThreadItemAutosize = 0xC253A80,
            CommentItemAutosize = 0xC2544D0,
            WallUpdateExpand = 0xC2D4FE0,
            WallUpdateCollapse = 0xC2D4FE1,
            WallUpdateRestore = 0xC2D4FE2,
            WallUpdateWindow = 0xC2D5650,
            NewsWindow = 0xC2D5651,
            InGameWallContainerWindow = 0xC2EDBF0,
            IndividualPostContainerWindow = 0xC2EDBF1,
            FriendListWindow = 0xC3523C0,
            PlayerProfileWindow = 0xC37E190,
            BadgeWindow = 0xC37E191,
            NewsTabWindow = 0xC37E192,
            TabContainer = 0xC352B10,
            WallTab = 0xC352CD0,
            FriendsTab = 0xC352CE0,
            PlayerProfileTab = 0xC37C750,
            BadgeTab = 0xC37C751,
            NewsTab = 0xC37C752,
            GiftTab = 0xC37C753,
            NewsExpand = 0xC381A90,
            NewsCollapse = 0xC381A91,
            NewsRestore = 0xC381A92,
            NewsScrollWin = 0xC381A93,
            LikePost = 0xC7F2510,
            AcceptJob = 0xC85D4A0,
            DeclineJob = 0xC85D4A1,
            SharePhotoButton = 0xC899AB0,
            AddFriendsWallButton = 0xC899AB1,
            CommentPostItem_PlayerNameButton = 0xCB40B50,
            PostThreadItem_PlayerNameButton = 0xCB416B0,
            PostShareButton = 0xCBCEDB0,
            MemoryThumbnail = 0xCBCEDB1,
            PostAvatarButton = 0xCBFD150,
            CommentPostAvatarButton = 0xCBFD510,
            NumLikesText = 0xCBCEDB2,
            PostDateText = 0xCE1D8F0,
            SinglePostBackToWallButton = 0xCE50770,
            MemoryBackground = 0xD09C140,
            WallScrollingWindow = 0xD0ED2C0
        }

        /// <summary>
        /// The four panels exclude each other: each case in UpdateState makes exactly one of the
        /// four panel windows visible.
        /// </summary>
        public enum FriendProfileState
        {
            IndividualPosts,
            FriendsList,
            Profile,
            Badges
        }

        /// <summary>
        /// The whole setup runs inside a try. If any lookup or wiring step throws, the dialog ends
        /// with CancelID instead of staying open half built.
        /// </summary>
        public FriendProfileController(long nucleusID) : base(kLayoutName, kExportID, true, PauseMode.PauseTask, null)
        {
            try
            {
                // The window is registered as modal before it is moved and filled.
                UIManager.BeginModal(mModalDialogWindow);
                Rect area = mModalDialogWindow.Area;
                // Moves the dialog 125 right and 25 down from its layout position. Both corners
                // shift by the same amount, so the size stays the same; a rect from (0,0) to
                // (800,600) becomes (125,25) to (925,625).
                float offsetX = 125f;
                float offsetY = 25f;
                DeviceConfig.GetOption("PostFilterFlags", out mPostFilterFlags);
                Rect movedArea = new Rect(area.TopLeft.x + offsetX, area.TopLeft.y + offsetY, area.BottomRight.x + offsetX, area.BottomRight.y + offsetY);
                mModalDialogWindow.Area = movedArea;
                mShownNucleusId = nucleusID;
                // Id of the logged-in account, which differs from nucleusID when the dialog shows
                // a friend.
                mNucleusId = SocialFeatures.Accounts.GetID();
                // Hides the wall, news and gift tabs (WallTab, NewsTab and GiftTab), leaving only
                // the profile, friends and badge tabs.
                SkewerTabControl control = mModalDialogWindow.GetChildByID(0xC352CD0, true) as SkewerTabControl;
                control.Visible = false;
                control = mModalDialogWindow.GetChildByID(0xC37C752, true) as SkewerTabControl;
                control.Visible = false;
                control = mModalDialogWindow.GetChildByID(0xC37C753, true) as SkewerTabControl;
                control.Visible = false;
                // If the viewed player's privacy settings hide their friends list, the friends tab
                // stays visible, but its button is disabled and its tooltip gives the reason.
                if (!SocialFeatures.Profile.GetPrivacySettingsIsFriendsListViewable(mShownNucleusId))
                {
                    control = mModalDialogWindow.GetChildByID(0xC352CE0, true) as SkewerTabControl;
                    control.Button.Enabled = false;
                    control.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:BlockedByPrivacy", new object[0]);
                }
                // Hides the InGameWallContainerWindow child.
                WindowBase base2 = mModalDialogWindow.GetChildByID(0xC2EDBF0, true);
                base2.Visible = false;
                // The order matters. The images must exist before any thread calls
                // SetFlagDeleteImage, and SetupControls must assign mTabContainer, mProfileTab and
                // the panel windows before SelectTab and UpdateState use them.
                LoadImages();
                SetupControls();
                mTabContainer.SelectTab(mProfileTab);
                UpdateState();
            }
            catch (Exception)
            {
                EndDialog(CancelID);
            }
        }

        /// <summary>
        /// Finds the panel windows and controls by id, attaches every event handler, and creates
        /// the three child controllers. Each controller gets callbacks into this dialog, so clicks
        /// inside it can switch panels here.
        /// </summary>
        private void SetupControls()
        {
            mIndividualPostWindow = mModalDialogWindow.GetChildByID(0xC2EDBF1, true);
            // The close button's id is also assigned to CancelID at the end, so closing and
            // cancelling end the dialog with the same result id.
            Button button = mModalDialogWindow.GetChildByID(0xC219374, true) as Button;
            button.Click += OnCloseButtonClick;
            button = mIndividualPostWindow.GetChildByID(0xCE50770, true) as Button;
            button.Click += OnBackToWallClicked;
            // The comment box starts as a placeholder. The first mouse-down turns it into a
            // working editor (see OnTextEditFirstMouseDown).
            TextEdit edit = mIndividualPostWindow.GetChildByID(0xC219A91, true) as TextEdit;
            edit.MouseDown += OnTextEditFirstMouseDown;
            button = mIndividualPostWindow.GetChildByID(0xC219A92, true) as Button;
            button.Click += OnPostCommentClicked;
            button.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:AddComment", new object[0]);
            mTabContainer = mModalDialogWindow.GetChildByID(0xC352B10, true) as TabContainer;
            mTabContainer.TabSelect += OnTabSelect;
            mProfileTab = mModalDialogWindow.GetChildByID(0xC37C750, true) as TabControl;
            mFriendsTab = mModalDialogWindow.GetChildByID(0xC352CE0, true) as TabControl;
            mBadgeTab = mModalDialogWindow.GetChildByID(0xC37C751, true) as TabControl;
            // The badge tab stays disabled until ChallengesController reports through
            // BadgeTabFinishedSetup that it has finished loading.
            mBadgeTab.Button.Enabled = false;
            mFriendsListWindow = mModalDialogWindow.GetChildByID(0xC3523C0, true);
            // Choosing a friend in the list calls FriendProfileClickedCallback, which switches the
            // profile panel to that friend.
            CrossroadsFriendsWindowBase.FriendClickedCallback callback = FriendProfileClickedCallback;
            mFriendsListController = new FriendsListController(mFriendsListWindow.WinHandle, mShownNucleusId, callback);
            mProfileWindow = mModalDialogWindow.GetChildByID(0xC37E190, true);
            PlayerProfileController.ShowBadgesCallback showBadgeCallback = ShowBadgeCallback;
            mProfileController = new PlayerProfileController(mProfileWindow.WinHandle, mShownNucleusId, this, showBadgeCallback, OnUserClick);
            mBadgeWindow = mModalDialogWindow.GetChildByID(0xC37E191, true);
            // For the player's own profile, the controller is built without an id. For anyone
            // else, mShownNucleusId is passed so that player's badges load.
            if (mShownNucleusId == SocialFeatures.Accounts.GetID())
            {
                mChallengesController = new ChallengesController(mBadgeWindow.WinHandle, AvatarClicked, BadgeTabFinishedSetup);
            }
            else
            {
                mChallengesController = new ChallengesController(mBadgeWindow.WinHandle, AvatarClicked, mShownNucleusId, BadgeTabFinishedSetup);
            }
            // OnIndividualViewMouseWheel scrolls this view itself. ArrowDelta of 75 is the step it
            // multiplies by the number of wheel notches.
            ScrollWindow individualPostScroll = mIndividualPostWindow.GetChildByID(0xC217872, true) as ScrollWindow;
            individualPostScroll.MouseWheel += OnIndividualViewMouseWheel;
            individualPostScroll.VerticalScrollBar.ArrowDelta = 0x4b;
            // A button inside the profile panel opens the wall filter settings.
            button = mProfileWindow.GetChildByID(0xD7EFC00, true) as Button;
            button.Click += OnProfileFilterButtonClicked;
            CancelID = 0xC219374;
        }

        /// <summary>
        /// The browser work is deferred to a one-shot simulator task instead of running inside the
        /// click handler.
        /// </summary>
        private void OnProfileFilterButtonClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(ShowWallFilterSettings));
        }

        /// <summary>
        /// Builds the privacy-settings page URL with only the wall-filter section expanded and
        /// opens it in the in-game browser. After the player changes the filters, the model calls
        /// UpdateWallOnFilterChange, which rebuilds the wall.
        /// </summary>
        private void ShowWallFilterSettings()
        {
            if (SocialFeatures.Accounts.IsLoggedIn())
            {
                string loginToken = SocialFeatures.Accounts.GetLoginToken();
                string locale = StringTable.GetLocale();
                // Turns a hyphenated locale into underscore form with an upper-case region, so
                // "en-us" becomes "en_US". The code expects at least one hyphen.
                string[] strArray = locale.Split(new char[] { '-' });
                locale = strArray[0] + "_" + strArray[1].ToUpper();
                string overrideURL = "igPrivacySettings.html?locale=" + locale + "&privacySettings=collapse&wallFilterSettings=expand&shareSettings=collapse&encryptedLoginToken=" + loginToken;
                OnlineFeatures.OverrideInGameBrowserUrlXroads(overrideURL);
                // The callback is registered before the browser opens, so the filter-change notice
                // reaches this dialog.
                Responder.Instance.ConnectedDialogModel.SetGetWallAfterFilterChangeCallback(UpdateWallOnFilterChange);
                InGameBrowser.ShowWithoutNavigationButtons("SocialFeatures:PrivacySettings");
            }
            else
            {
                // Without a login there is no token for the URL, so the player only sees a message
                // asking them to log in.
                SimpleMessageDialog.Show(string.Empty, Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:LogInToUseThisFeature", new object[0]));
            }
        }

        /// <summary>
        /// Rebuilds the profile wall by calling BuildWall with true. The parameters object is
        /// ignored.
        /// </summary>
        public void UpdateWallOnFilterChange(object parameters)
        {
            mProfileController.BuildWall(true);
        }

        private void LoadImages()
        {
            mFlagPostImages = new UIImage[4];
            mFlagPostImages[0] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("FlagPost_Normal", 0x0));
            mFlagPostImages[1] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("FlagPost_Disabled", 0x0));
            mFlagPostImages[2] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("FlagPost_Highlighted", 0x0));
            mFlagPostImages[3] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("FlagPost_Active", 0x0));
        }

        /// <summary>
        /// Does nothing while a screen grab is in progress. Otherwise it builds the dialog, runs it
        /// modally until it ends, and disposes it through the using block.
        /// </summary>
        public static void Show(long nucleusID)
        {
            if (ScreenGrabController.InProgress)
            {
                return;
            }
            using (FriendProfileController controller = new FriendProfileController(nucleusID))
            {
                controller.StartModal();
            }
        }

        /// <summary>
        /// Opens the thread view for the post whose id is in the sender's Tag. The scroll area
        /// stays hidden until ShowIndividualPost fills it and makes it visible, and any comment the
        /// player had started is reset to the placeholder.
        /// </summary>
        public void HandleMoreCommentsClick(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            mCurState = FriendProfileState.IndividualPosts;
            mCurrentPostId = (long) sender.Tag;
            WindowBase individualPostScroll = mIndividualPostWindow.GetChildByID(0xC217872, true);
            if (individualPostScroll != null)
            {
                individualPostScroll.Visible = false;
            }
            TextEdit edit = mIndividualPostWindow.GetChildByID(0xC219A91, true) as TextEdit;
            // Only an enabled box can hold typed text. Resetting it re-subscribes the first-click
            // handler, which removed itself when the box was activated, so the next click
            // activates the box again.
            if (edit.Enabled)
            {
                edit.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:AddComment", new object[0]);
                edit.Enabled = false;
                edit.MouseDown += OnTextEditFirstMouseDown;
                Button button = mIndividualPostWindow.GetChildByID(0xC219A92, true) as Button;
                button.Enabled = false;
            }
            // The model fetches the post asynchronously and calls ShowIndividualPost when done,
            // while UpdateState switches the panel right away.
            Responder.Instance.ConnectedDialogModel.GetIndividualPost(mShownNucleusId, mCurrentPostId, CROSSROADSWALLFILTERTYPE.kCROSSROADSWALLFILTER_EVERYTHING, ShowIndividualPost);
            UpdateState();
        }

        /// <summary>
        /// Does nothing while the profile controller is still processing an invite, so the dialog
        /// cannot close in the middle of one; OnTriggerCancel follows the same rule.
        /// </summary>
        private void OnCloseButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (!mProfileController.InviteProcessing)
            {
                UIManager.EndModal(mModalDialogWindow);
                EndDialog(CancelID);
                eventArgs.Handled = true;
            }
        }

        /// <summary>
        /// A disabled edit shows a localized hint. The first click enables it, clears the hint,
        /// applies the typing text style, gives it keyboard focus and unsubscribes this handler, so
        /// later clicks behave normally. Every reset path adds the handler again.
        /// </summary>
        private void OnTextEditFirstMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            TextEdit edit = sender as TextEdit;
            if ((edit != null) && !edit.Enabled)
            {
                edit.Enabled = true;
                edit.Caption = string.Empty;
                edit.TextStyle = 0x62EAE02;
                UIManager.SetFocus(InputContext.kICKeyboard, edit);
                edit.MouseDown -= OnTextEditFirstMouseDown;
            }
        }

        /// <summary>
        /// Works like HandleMoreCommentsClick but does not reset the comment box or hide the scroll
        /// area. It fetches the post with mNucleusId as the wall owner.
        /// </summary>
        private void OnThreadClicked(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            mCurState = FriendProfileState.IndividualPosts;
            mCurrentPostId = (long) sender.Tag;
            Responder.Instance.ConnectedDialogModel.GetIndividualPost(mNucleusId, mCurrentPostId, CROSSROADSWALLFILTERTYPE.kCROSSROADSWALLFILTER_EVERYTHING, ShowIndividualPost);
            UpdateState();
        }

        /// <summary>
        /// Sends the typed comment for the post id in the button's Tag, which ShowIndividualPost
        /// sets. A disabled or empty box is ignored, so clicking while the placeholder shows sends
        /// nothing.
        /// </summary>
        private void OnPostCommentClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            TextEdit edit = sender.Parent.GetChildByID(0xC219A91, true) as TextEdit;
            if (edit.Enabled && !(string.IsNullOrEmpty(edit.Caption) || (edit.Caption.Length == 0)))
            {
                long tag = (long) sender.Tag;
                // In the thread view, the post is fetched again so the new comment appears. In any
                // other state the comment is only sent.
                if (mCurState == FriendProfileState.IndividualPosts)
                {
                    SocialFeatures.Wall.SendComment(mNucleusId, tag, edit.Caption);
                    Responder.Instance.ConnectedDialogModel.GetIndividualPost(mNucleusId, mCurrentPostId, CROSSROADSWALLFILTERTYPE.kCROSSROADSWALLFILTER_EVERYTHING, ShowIndividualPost);
                }
                else
                {
                    SocialFeatures.Wall.SendComment(mNucleusId, tag, edit.Caption);
                }
                // Puts the box back into its placeholder state and re-adds the first-click
                // handler.
                edit.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:AddComment", new object[0]);
                edit.Enabled = false;
                edit.MouseDown += OnTextEditFirstMouseDown;
            }
        }

        /// <summary>
        /// Goes back to the profile panel. It records the profile tab in the static mSelectedTab
        /// before selecting it.
        /// </summary>
        public void AvatarClicked()
        {
            mCurState = FriendProfileState.Profile;
            mSelectedTab = ControlIDs.PlayerProfileTab;
            mTabContainer.SelectTab(mProfileTab);
            UpdateState();
        }

        private void EmptyCallback()
        {
        }

        /// <summary>
        /// The only place that maps mCurState to panel visibility; every state change above ends by
        /// calling it.
        /// </summary>
        private void UpdateState()
        {
            switch (mCurState)
            {
                case FriendProfileState.IndividualPosts:
                    mIndividualPostWindow.Visible = true;
                    mFriendsListWindow.Visible = false;
                    mProfileWindow.Visible = false;
                    mBadgeWindow.Visible = false;
                    // The thread view has no tab of its own, so all tabs show as unselected.
                    mTabContainer.DeselectAllTabs();
                    return;

                case FriendProfileState.FriendsList:
                    mIndividualPostWindow.Visible = false;
                    mFriendsListWindow.Visible = true;
                    mProfileWindow.Visible = false;
                    mBadgeWindow.Visible = false;
                    return;

                case FriendProfileState.Profile:
                    mIndividualPostWindow.Visible = false;
                    mFriendsListWindow.Visible = false;
                    mProfileWindow.Visible = true;
                    mBadgeWindow.Visible = false;
                    // Each time the dialog enters the Profile state, it schedules the profile
                    // controller's Init as a one-shot simulator task, so the profile reloads after
                    // every switch back.
                    Simulator.AddObject(new OneShotFunctionTask(mProfileController.Init));
                    return;

                case FriendProfileState.Badges:
                    mIndividualPostWindow.Visible = false;
                    mFriendsListWindow.Visible = false;
                    mProfileWindow.Visible = false;
                    mBadgeWindow.Visible = true;
                    return;
            }
        }

        /// <summary>
        /// Rebuilds the thread view for mCurrentPostId from the data the model fetched. It clears
        /// the old comment items, fills in the parent post's text, author, time, likes and buttons,
        /// then adds one item per comment and grows the thread window to fit. The argument is
        /// ignored.
        /// </summary>
        private void ShowIndividualPost(object unused)
        {
            long uniqueID = mCurrentPostId;
            ScrollWindow scrollWindow = mIndividualPostWindow.GetChildByID(0xC217872, true) as ScrollWindow;
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey(kCommentItemLayoutName, 0x0);
            scrollWindow.Visible = true;
            Window postWindow = mIndividualPostWindow.GetChildByID(0xC219A90, true) as Window;
            Window threadWindow = postWindow.GetChildByID(0xC219371, true) as Window;
            Button button = mIndividualPostWindow.GetChildByID(0xC219A92, true) as Button;
            if (button != null)
            {
                button.Tag = uniqueID;
                button.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:AddComment", new object[0]);
            }
            uint numberOfComments = SocialFeatures.Wall.GetNumberOfComments(mShownNucleusId, uniqueID);
            CROSSROADSWALLPOSTTYPE wallPostType = (CROSSROADSWALLPOSTTYPE) SocialFeatures.Wall.GetWallPostType(mShownNucleusId, uniqueID);
            long wallPostNucleusID = SocialFeatures.Wall.GetWallPostNucleusID(mShownNucleusId, uniqueID);
            // For any of the three announcement post types, the like count and the like,
            // flag/delete and share buttons are hidden below.
            bool isAnnouncement = ((wallPostType == CROSSROADSWALLPOSTTYPE.kCROSSROADSWALLPOST_ANNOUNCEMENTNEW) || (wallPostType == CROSSROADSWALLPOSTTYPE.kCROSSROADSWALLPOST_ANNOUNCEMENTGENERIC)) || (wallPostType == CROSSROADSWALLPOSTTYPE.kCROSSROADSWALLPOST_ANNOUNCEMENTNOURL);
            Text child;
            // Clears the previous comments: each pass finds a remaining comment body text and
            // destroys the item that contains it, until none is left.
            while ((child = threadWindow.GetChildByID(0xC229631, true) as Text) != null)
            {
                threadWindow.DestroyChild(child.Parent);
            }
            // Resets the heights before rebuilding. The thread window goes to 0 so the loop can
            // add each item's height, and the post item goes to 111 as its base height before
            // autosizing.
            float threadHeight = 0f;
            Rect area = threadWindow.Area;
            area.Height = threadHeight;
            threadWindow.Area = area;
            float postItemHeight = 111f;
            Rect postItemArea = postWindow.Parent.Area;
            postItemArea.Height = postItemHeight;
            postWindow.Parent.Area = postItemArea;
            // The comment box's Tag gets the post id, so OnTriggerOk knows which post a comment
            // typed here belongs to.
            TextEdit edit = mIndividualPostWindow.GetChildByID(0xC219A91, true) as TextEdit;
            if (edit != null)
            {
                edit.Tag = uniqueID;
            }
            Window authorImageWindow = mIndividualPostWindow.GetChildByID(0xC219370, true) as Window;
            ResourceKey authorImageID = SocialFeatures.Wall.GetWallPostAuthorImage(mShownNucleusId, uniqueID);
            authorImageWindow.SetImageThumbnail(authorImageID, ThumbnailSize.Large);
            uint crossroadsTime = SocialFeatures.Accounts.GetCrossroadsTime();
            Button giftButton = mIndividualPostWindow.GetChildByID(0xD76C550, true) as Button;
            giftButton.Tag = wallPostNucleusID;
            // Removing the handler before adding it keeps exactly one subscription on these reused
            // buttons, however often the thread is rebuilt.
            giftButton.Click -= OnPostGiftClicked;
            giftButton.Click += OnPostGiftClicked;
            giftButton.Visible = true;
            // The gift button shows only when the author is neither a friend nor the logged-in
            // player.
            if ((SocialFeatures.Friends.GetFriendStatusID(wallPostNucleusID) != CRFRIENDSTATUS.kRF_NOTFRIENDS) || (wallPostNucleusID == SocialFeatures.Accounts.GetID()))
            {
                giftButton.Visible = false;
            }
            if (scrollWindow != null)
            {
                float nextCommentY = 0f;
                Button userButton = scrollWindow.GetChildByID(0xCBFD150, true) as Button;
                if (userButton != null)
                {
                    userButton.Tag = wallPostNucleusID;
                    userButton.Click -= OnUserClick;
                    userButton.Click += OnUserClick;
                }
                Text postText = postWindow.GetChildByID(0xC219373, true) as Text;
                if (postText != null)
                {
                    postText.Caption = SocialFeatures.Wall.GetWallPostText(mShownNucleusId, uniqueID);
                }
                Text authorText = postWindow.GetChildByID(0xC219372, true) as Text;
                if (authorText != null)
                {
                    authorText.Caption = SocialFeatures.Wall.GetWallPostAuthor(mShownNucleusId, uniqueID);
                }
                userButton = scrollWindow.GetChildByID(0xCB416B0, true) as Button;
                if (userButton != null)
                {
                    userButton.Tag = wallPostNucleusID;
                    if (authorText != null)
                    {
                        // Turning autosize off and on again recomputes the size of the name text,
                        // so the clickable name button can be sized to cover it exactly.
                        authorText.AutoSize(false);
                        authorText.AutoSize(true);
                        userButton.Area = authorText.Area;
                        userButton.Position = new Vector2(0f, 0f);
                    }
                    userButton.Click -= OnUserClick;
                    userButton.Click += OnUserClick;
                }
                Text timeText = postWindow.GetChildByID(0xCE1D8F0, true) as Text;
                uint wallPostTime = SocialFeatures.Wall.GetWallPostTime(mShownNucleusId, uniqueID);
                if (timeText != null)
                {
                    string timeString = InGameWallController.GetTimeString(crossroadsTime, wallPostTime);
                    timeText.Caption = timeString;
                }
                Text likesText = postWindow.GetChildByID(0xCBCEDB2, true) as Text;
                if (likesText != null)
                {
                    likesText.Caption = InGameWallController.LocalizeLikeText(SocialFeatures.Wall.GetNumberOfLikes(mShownNucleusId, uniqueID));
                    likesText.Visible = !isAnnouncement;
                }
                button = postWindow.GetChildByID(0xC219A97, true) as Button;
                if (button != null)
                {
                    button.Tag = uniqueID;
                    button.Visible = !isAnnouncement;
                    // The player's own posts keep the button's layout images; other players' posts
                    // get the flag images and the report tooltip.
                    bool isCurUser = SocialFeatures.Wall.GetWallPostNucleusID(mShownNucleusId, uniqueID) == mNucleusId;
                    SetFlagDeleteImage(button, isCurUser);
                    button.Click -= OnDeletePostClicked;
                    button.Click += OnDeletePostClicked;
                }
                button = postWindow.GetChildByID(0xCBCEDB0, true) as Button;
                if (button != null)
                {
                    button.Click -= ShareClicked;
                    button.Click += ShareClicked;
                    button.Tag = uniqueID;
                    // Sharing is offered only for posts the logged-in player wrote, and never for
                    // announcements.
                    button.Visible = !isAnnouncement && (wallPostNucleusID == mNucleusId);
                }
                button = postWindow.GetChildByID(0xC7F2510, true) as Button;
                if (button != null)
                {
                    button.Click -= OnLikePostClicked;
                    button.Click += OnLikePostClicked;
                    button.Tag = uniqueID;
                    button.Visible = !isAnnouncement;
                    // The like button is disabled once the logged-in player has liked the post.
                    button.Enabled = !SocialFeatures.Wall.GetWallPostUserLiked(mNucleusId, uniqueID);
                }
                // Walks the comment indexes from last to first, so index count-1 ends up at the
                // top. With zero comments the loop starts at -1 and adds nothing.
                for (int i = ((int) numberOfComments) - 1; i >= 0; i--)
                {
                    long xroadsCommentID = SocialFeatures.Wall.GetCommentXroadsID(mShownNucleusId, uniqueID, (uint) i);
                    long commentNucleusID = SocialFeatures.Wall.GetCommentNucleusID(mShownNucleusId, uniqueID, xroadsCommentID);
                    // Each comment loads a new copy of the comment layout into the thread window
                    // and uses its export-1 window as the item. These new buttons have no earlier
                    // handlers, so += is enough.
                    WindowBase commentItem = UIManager.LoadLayoutAndAddToWindow(layoutKey, threadWindow).GetWindowByExportID(1);
                    if (commentItem != null)
                    {
                        Text commentText = commentItem.GetChildByID(0xC229631, true) as Text;
                        if (commentText != null)
                        {
                            commentText.Caption = SocialFeatures.Wall.GetCommentText(mShownNucleusId, uniqueID, xroadsCommentID);
                        }
                        Text commentAuthorText = commentItem.GetChildByID(0xC229630, true) as Text;
                        if (commentAuthorText != null)
                        {
                            commentAuthorText.Caption = SocialFeatures.Wall.GetCommentAuthor(mShownNucleusId, uniqueID, xroadsCommentID);
                        }
                        userButton = commentItem.GetChildByID(0xCB40B50, true) as Button;
                        if (userButton != null)
                        {
                            userButton.Tag = commentNucleusID;
                            if (commentAuthorText != null)
                            {
                                commentAuthorText.AutoSize(false);
                                commentAuthorText.AutoSize(true);
                                userButton.Area = commentAuthorText.Area;
                                userButton.Position = new Vector2(0f, 0f);
                            }
                            userButton.Click += OnUserClick;
                        }
                        // Autosizing the item before reading its Area gives the stacking step
                        // below the item's final height.
                        AutosizeBaseController controller = commentItem.GetChildByID(0xC2544D0, true) as AutosizeBaseController;
                        if (controller != null)
                        {
                            controller.AutosizeFields();
                        }
                        button = commentItem.GetChildByID(0xC219A93, true) as Button;
                        if (button != null)
                        {
                            button.Click += OnLikeCommentClicked;
                            // Comment buttons carry the pair (post id, comment id) in their Tag,
                            // which the like and delete handlers unpack.
                            button.Tag = new KeyValuePair<long, long>(uniqueID, xroadsCommentID);
                            button.Enabled = !SocialFeatures.Wall.GetCommentUserLiked(mShownNucleusId, uniqueID, xroadsCommentID);
                        }
                        button = commentItem.GetChildByID(0xC229632, true) as Button;
                        if (button != null)
                        {
                            button.Click += OnDeleteCommentClicked;
                            button.Tag = new KeyValuePair<long, long>(uniqueID, xroadsCommentID);
                            bool isCommentAuthor = SocialFeatures.Wall.GetCommentNucleusID(mShownNucleusId, uniqueID, xroadsCommentID) == mNucleusId;
                            SetFlagDeleteImage(button, isCommentAuthor);
                        }
                        likesText = commentItem.GetChildByID(0xCBCEDB2, true) as Text;
                        if (likesText != null)
                        {
                            likesText.Caption = InGameWallController.LocalizeLikeText(SocialFeatures.Wall.GetNumberOfCommentLikes(mShownNucleusId, uniqueID, xroadsCommentID));
                        }
                        Text commentTimeText = commentItem.GetChildByID(0xC229633, true) as Text;
                        if (commentTimeText != null)
                        {
                            uint timeStamp = SocialFeatures.Wall.GetWallCommentTime(mShownNucleusId, uniqueID, xroadsCommentID);
                            string commentTime = InGameWallController.GetTimeString(crossroadsTime, timeStamp);
                            commentTimeText.Caption = commentTime;
                        }
                        Window commentAuthorImage = commentItem.GetChildByID(0xC219370, true) as Window;
                        if (commentAuthorImage != null)
                        {
                            ResourceKey key2 = SocialFeatures.Wall.GetCommentAuthorImage(mShownNucleusId, uniqueID, xroadsCommentID);
                            commentAuthorImage.SetImageThumbnail(key2, ThumbnailSize.Large);
                        }
                        userButton = commentItem.GetChildByID(0xCBFD510, true) as Button;
                        if (userButton != null)
                        {
                            userButton.Tag = commentNucleusID;
                            userButton.Click += OnUserClick;
                        }
                        // Stacks the items from top to bottom and grows the thread window by each
                        // item's height. Items 40 and 60 high are placed at y 0 and y 40, and the
                        // thread ends up 100 high.
                        commentItem.Position = new Vector2(0f, nextCommentY);
                        Rect rect4 = commentItem.Area;
                        nextCommentY = rect4.BottomRight.y;
                        Rect rect5 = commentItem.Area;
                        float height = rect5.Height;
                        height += threadWindow.Area.Height;
                        Rect rect6 = threadWindow.Area;
                        rect6.Height = height;
                        threadWindow.Area = rect6;
                    }
                }
                // Once the thread has its final height, the post item's autosizer resizes the
                // fields around it and the scroll window is refreshed.
                AutosizeBaseController threadAutosizer = postWindow.Parent.GetChildByID(0xC253A80, true) as AutosizeBaseController;
                if (threadAutosizer != null)
                {
                    threadAutosizer.AutosizeFields();
                }
                if (scrollWindow != null)
                {
                    scrollWindow.Update();
                }
            }
        }

        /// <summary>
        /// Uses the author id stored in the Tag. For an author who is neither a friend nor the
        /// logged-in player, the gifting wizard opens with that player already chosen; otherwise it
        /// opens with no recipient. Both cases run as one-shot simulator tasks.
        /// </summary>
        private void OnPostGiftClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            long senderId = (long) sender.Tag;
            CRFRIENDSTATUS friendStatusID = SocialFeatures.Friends.GetFriendStatusID(senderId);
            if ((friendStatusID == CRFRIENDSTATUS.kRF_NOTFRIENDS) && (senderId != SocialFeatures.Accounts.GetID()))
            {
                Simulator.AddObject(new OneShotFunctionTask(delegate {
                    Responder.Instance.OnlineGiftingWizardModel.LaunchWizard(senderId);
                }));
            }
            else
            {
                Simulator.AddObject(new OneShotFunctionTask(Responder.Instance.OnlineGiftingWizardModel.LaunchWizard));
            }
        }

        /// <summary>
        /// Casts the new tab's id to ControlIDs to pick the state. If the badge tab is chosen
        /// before the challenges controller has finished setup, the old tab is selected again and
        /// the state does not change.
        /// </summary>
        private void OnTabSelect(TabControl oldTab, TabControl newTab)
        {
            mSelectedTab = (ControlIDs) ((int) newTab.ID);
            switch (mSelectedTab)
            {
                case ControlIDs.PlayerProfileTab:
                    mCurState = FriendProfileState.Profile;
                    UpdateState();
                    return;

                case ControlIDs.FriendsTab:
                    mCurState = FriendProfileState.FriendsList;
                    UpdateState();
                    return;

                case ControlIDs.BadgeTab:
                    if (mChallengesController.IsFinishedSetup)
                    {
                        mCurState = FriendProfileState.Badges;
                        UpdateState();
                    }
                    else
                    {
                        mTabContainer.SelectTab(oldTab);
                    }
                    return;
            }
        }

        /// <summary>
        /// Tells the challenges controller which player's badges to show, then shows the badge
        /// panel with no tab selected.
        /// </summary>
        public void ShowBadgeCallback(long nucleusID)
        {
            mTabContainer.DeselectAllTabs();
            mCurState = FriendProfileState.Badges;
            mChallengesController.SwitchToFriendBadgeView(nucleusID);
            UpdateState();
        }

        /// <summary>
        /// When viewing a friend's profile, the friends and badge tabs are hidden, leaving only the
        /// profile tab for that friend.
        /// </summary>
        public void FriendProfileClickedCallback(long nucleusID)
        {
            mTabContainer.SelectTab(mProfileTab);
            mFriendsTab.Visible = false;
            mBadgeTab.Visible = false;
            mCurState = FriendProfileState.Profile;
            mProfileController.ChangeShownID(nucleusID);
            UpdateState();
        }

        /// <summary>
        /// Reads the player id from the clicked button's Tag and points both the profile view and
        /// the badge view at that player, then shows the profile panel with no tab selected.
        /// </summary>
        public void OnUserClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            long tag = (long) sender.Tag;
            mTabContainer.DeselectAllTabs();
            mCurState = FriendProfileState.Profile;
            mProfileController.ChangeShownID(tag);
            mChallengesController.SwitchToFriendBadgeView(tag);
            UpdateState();
        }

        /// <summary>
        /// When the OK trigger fires, sends the text of the edit that has keyboard focus. Empty,
        /// disabled or unfocused edits are ignored. The edit's ID decides whether the text is a
        /// comment (AddCommentText) or a new post on the profile being shown.
        /// </summary>
        public override void OnTriggerOk()
        {
            TextEdit edit = UIManager.GetFocus(InputContext.kICKeyboard) as TextEdit;
            if (((edit != null) && edit.Enabled) && (!string.IsNullOrEmpty(edit.Caption) && (edit.Caption.Length != 0)))
            {
                uint iD = edit.ID;
                if (iD != 0xC219A91)
                {
                    if (iD == 0xC33EA44)
                    {
                        SocialFeatures.Wall.SendPost(mProfileController.ShowProfileId, edit.Caption);
                        edit.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:MakeNewPost", new object[0]);
                        mProfileController.Update();
                    }
                }
                else
                {
                    // The post id comes from the Tag that ShowIndividualPost put on the box. In
                    // the thread view the post is fetched again; otherwise the profile wall is
                    // rebuilt.
                    long tag = (long) edit.Tag;
                    SocialFeatures.Wall.SendComment(mShownNucleusId, tag, edit.Caption);
                    if (mCurState == FriendProfileState.IndividualPosts)
                    {
                        Responder.Instance.ConnectedDialogModel.GetIndividualPost(mShownNucleusId, tag, CROSSROADSWALLFILTERTYPE.kCROSSROADSWALLFILTER_EVERYTHING, ShowIndividualPost);
                    }
                    else
                    {
                        mProfileController.BuildWall(true);
                    }
                    edit.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:AddComment", new object[0]);
                    edit.Enabled = false;
                    edit.MouseDown += OnTextEditFirstMouseDown;
                }
                edit.Enabled = false;
                edit.MouseDown += OnTextEditFirstMouseDown;
            }
        }

        /// <summary>
        /// Uses the same invite guard as the close button.
        /// </summary>
        public override void OnTriggerCancel()
        {
            if (!mProfileController.InviteProcessing)
            {
                base.OnTriggerCancel();
            }
        }

        /// <summary>
        /// ChallengesController calls this when its setup finishes; from then on OnTabSelect lets
        /// the badge tab open.
        /// </summary>
        private void BadgeTabFinishedSetup()
        {
            mBadgeTab.Button.Enabled = true;
        }

        /// <summary>
        /// Applies the flag images and the report tooltip only to content the player did not write;
        /// the player's own content is left unchanged.
        /// </summary>
        private void SetFlagDeleteImage(Button window, bool isCurUser)
        {
            if (!isCurUser)
            {
                StdDrawable drawable = window.Drawable as StdDrawable;
                drawable[DrawableBase.ControlStates.kNormal] = mFlagPostImages[0];
                drawable[DrawableBase.ControlStates.kDisabled] = mFlagPostImages[1];
                drawable[DrawableBase.ControlStates.kHighlighted] = mFlagPostImages[2];
                drawable[DrawableBase.ControlStates.kActive] = mFlagPostImages[3];
                window.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/SocialFeatures:ReportPost", new object[0]);
            }
        }

        /// <summary>
        /// Passes the post id from the sender's Tag to ShowShareDialog on a simulator task. When
        /// offline, only the connection error is shown.
        /// </summary>
        private void ShareClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (OnlineFeatures.IsConnectedToInternet())
            {
                Simulator.AddObject(new OneShotFunctionWithParams(ShowShareDialog, sender.Tag));
            }
            else
            {
                InGameWallController.ShowConnectionError();
            }
        }

        /// <summary>
        /// Shares a post to the social networks the player picks. If one network is chosen, only
        /// that network's credentials are checked and the post goes to it alone. Any other
        /// non-empty choice prompts for both, and the post goes to both if either prompt succeeded.
        /// </summary>
        private void ShowShareDialog(object param)
        {
            ShareToSocialNetwork.SocialNetworkFlags shareSelections = ShareToSocialNetwork.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:SharePrompt", new object[0]));
            if (shareSelections != ShareToSocialNetwork.SocialNetworkFlags.NoNetworksSelected)
            {
                // Refreshes the logged-in player's profile before any network prompt appears.
                SocialFeatures.Profile.RefreshProfile(SocialFeatures.Accounts.GetID(), 10, 10);
                if ((shareSelections == ShareToSocialNetwork.SocialNetworkFlags.FacebookSelected) || (shareSelections == ShareToSocialNetwork.SocialNetworkFlags.TwitterSelected))
                {
                    if (shareSelections == ShareToSocialNetwork.SocialNetworkFlags.FacebookSelected)
                    {
                        if (InGameBrowser.PromptForFacebookCredentialsIfNeeded())
                        {
                            Responder.Instance.ConnectedDialogModel.SharePostToSingleNetwork((long) param, CRSOCIALNETWORKS.eCROSSROADSSOCIALNETWORK_FACEBOOK, ShareComplete);
                        }
                        return;
                    }
                    if (InGameBrowser.PromptForTwitterCredentialsIfNeeded())
                    {
                        Responder.Instance.ConnectedDialogModel.SharePostToSingleNetwork((long) param, CRSOCIALNETWORKS.eCROSSROADSSOCIALNETWORK_TWITTER, ShareComplete);
                    }
                    return;
                }
                bool anyNetworkReady = false;
                // Uses |= rather than || so both credential prompts always run, even when the
                // first one already succeeded.
                anyNetworkReady |= InGameBrowser.PromptForFacebookCredentialsIfNeeded();
                anyNetworkReady |= InGameBrowser.PromptForTwitterCredentialsIfNeeded();
                if (anyNetworkReady)
                {
                    Responder.Instance.ConnectedDialogModel.SharePostToBothNetworks((long) param, ShareComplete);
                }
            }
        }

        /// <summary>
        /// The result pair holds a status, where 0 means success, and a bit mask of networks. Bit 1
        /// adds the Facebook caption and bit 2 the Twitter caption, so a mask of 3 lists both on
        /// separate lines.
        /// </summary>
        private void ShareComplete(object param)
        {
            KeyValuePair<uint, long> pair = (KeyValuePair<uint, long>) param;
            if (pair.Key == 0)
            {
                string networkNames = "";
                if ((pair.Value & 1L) != 0L)
                {
                    networkNames = networkNames + Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/InGameWall/SocialNetwork:Facebook", new object[0]);
                    if ((pair.Value & 2L) != 0L)
                    {
                        networkNames = networkNames + "\n";
                    }
                }
                if ((pair.Value & 2L) != 0L)
                {
                    networkNames = networkNames + Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/InGameWall/SocialNetwork:Twitter", new object[0]);
                }
                SimpleMessageDialog.Show("", Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/InGameWall/SocialNetwork:ShareSuccess", new object[] { networkNames }), PauseMode.PauseTask);
            }
            else
            {
                SimpleMessageDialog.Show("", Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/InGameWall/SocialNetwork:ShareFailed", new object[0]), PauseMode.PauseTask);
            }
        }

        /// <summary>
        /// Shows the like count as the current server count plus one before LikePost is sent. The
        /// button is then disabled so it cannot like the same post twice.
        /// </summary>
        private void OnLikePostClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (OnlineFeatures.IsConnectedToInternet())
            {
                Text numLikesText = sender.Parent.GetChildByID(0xCBCEDB2, true) as Text;
                numLikesText.Caption = InGameWallController.LocalizeLikeText(SocialFeatures.Wall.GetNumberOfLikes(mShownNucleusId, (long) sender.Tag) + 1);
                SocialFeatures.Wall.LikePost(mShownNucleusId, (long) sender.Tag);
                sender.Enabled = false;
            }
            else
            {
                InGameWallController.ShowConnectionError();
            }
        }

        /// <summary>
        /// Works like liking a post but for the (post id, comment id) pair. In the thread view, the
        /// whole thread is then rebuilt.
        /// </summary>
        private void OnLikeCommentClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (OnlineFeatures.IsConnectedToInternet())
            {
                KeyValuePair<long, long> tag = (KeyValuePair<long, long>) sender.Tag;
                Text numLikesText = sender.Parent.GetChildByID(0xCBCEDB2, true) as Text;
                numLikesText.Caption = InGameWallController.LocalizeLikeText(SocialFeatures.Wall.GetNumberOfCommentLikes(mShownNucleusId, tag.Key, tag.Value) + 1);
                SocialFeatures.Wall.LikeComment(mShownNucleusId, tag.Key, tag.Value);
                if (mCurState == FriendProfileState.IndividualPosts)
                {
                    ShowIndividualPost(null);
                }
                sender.Enabled = false;
            }
            else
            {
                InGameWallController.ShowConnectionError();
            }
        }

        /// <summary>
        /// For the player's own post, asks to confirm the delete. For anyone else's post, opens the
        /// report form with the post id and author name.
        /// </summary>
        private void OnDeletePostClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (OnlineFeatures.IsConnectedToInternet())
            {
                long tag = (long) sender.Tag;
                if (SocialFeatures.Wall.GetWallPostNucleusID(mShownNucleusId, tag) == mNucleusId)
                {
                    Simulator.AddObject(new OneShotFunctionWithParams(DeletePostAfterConfirm, tag));
                }
                else
                {
                    string wallUserName = SocialFeatures.Wall.GetWallPostAuthor(mShownNucleusId, tag);
                    KeyValuePair<long, string> pair = new KeyValuePair<long, string>(tag, wallUserName);
                    Simulator.AddObject(new OneShotFunctionWithParams(ShowFlagPostFormInBrowser, pair));
                }
            }
            else
            {
                InGameWallController.ShowConnectionError();
            }
        }

        /// <summary>
        /// For a report, only the comment id and the author name are passed on; the post id is not.
        /// </summary>
        private void OnDeleteCommentClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (OnlineFeatures.IsConnectedToInternet())
            {
                KeyValuePair<long, long> tag = (KeyValuePair<long, long>) sender.Tag;
                if (SocialFeatures.Wall.GetCommentNucleusID(mShownNucleusId, tag.Key, tag.Value) == mNucleusId)
                {
                    Simulator.AddObject(new OneShotFunctionWithParams(DeleteCommentAfterConfirm, sender.Tag));
                }
                else
                {
                    string wallUserName = SocialFeatures.Wall.GetCommentAuthor(mShownNucleusId, tag.Key, tag.Value);
                    KeyValuePair<long, string> pair = new KeyValuePair<long, string>(tag.Value, wallUserName);
                    Simulator.AddObject(new OneShotFunctionWithParams(ShowFlagCommentFormInBrowser, pair));
                }
            }
            else
            {
                InGameWallController.ShowConnectionError();
            }
        }

        /// <summary>
        /// After the player confirms, points the in-game browser at the report page for this post
        /// and opens it.
        /// </summary>
        public static void ShowFlagPostFormInBrowser(object param)
        {
            KeyValuePair<long, string> pair = (KeyValuePair<long, string>) param;
            if (TwoButtonDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/InGameWall:FlagPostConfirm", new object[0]), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:Yes", new object[0]), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:No", new object[0])))
            {
                string reportUrl = BuildFlagMessageString(false, pair.Key, pair.Value);
                OnlineFeatures.OverrideInGameBrowserUrlXroads(reportUrl);
                InGameBrowser.Show("SocialFeatures:FlagPost");
            }
        }

        public static void ShowFlagCommentFormInBrowser(object param)
        {
            KeyValuePair<long, string> pair = (KeyValuePair<long, string>) param;
            if (TwoButtonDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/InGameWall:FlagCommentConfirm", new object[0]), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:Yes", new object[0]), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:No", new object[0])))
            {
                string reportUrl = BuildFlagMessageString(true, pair.Key, pair.Value);
                OnlineFeatures.OverrideInGameBrowserUrlXroads(reportUrl);
                InGameBrowser.Show("SocialFeatures:FlagPost");
            }
        }

        /// <summary>
        /// Builds the report page URL. For post 42 by "Name" in locale "en-us" it gives
        /// igReport.html?platform=PC&amp;locale=en_US&amp;type=Post&amp;id=42&amp;wallUserScreenName=Name,
        /// followed by the encrypted login token.
        /// </summary>
        private static string BuildFlagMessageString(bool isComment, long messageID, string wallUserName)
        {
            string url = "igReport.html?";
            url = url + "platform=PC";
            string locale = StringTable.GetLocale();
            string[] localeParts = locale.Split(new char[] { '-' });
            locale = localeParts[0] + "_" + localeParts[1].ToUpper();
            url = url + "&locale=" + locale;
            if (!isComment)
            {
                url = url + "&type=Post";
            }
            else
            {
                url = url + "&type=Comment";
            }
            url = url + "&id=" + messageID.ToString();
            url = url + "&wallUserScreenName=" + wallUserName;
            return (url + "&encryptedLoginToken=" + SocialFeatures.Accounts.GetLoginToken());
        }

        /// <summary>
        /// Deletes the post after a yes/no confirmation. If the thread view was showing, SelectTab
        /// is called with the Profile state.
        /// </summary>
        private void DeletePostAfterConfirm(object param)
        {
            long tag = Convert.ToInt64(param);
            if (TwoButtonDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/InGameWall:DeletePostConfirm", new object[0]), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:Yes", new object[0]), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:No", new object[0])))
            {
                SocialFeatures.Wall.DeletePost(mShownNucleusId, tag);
                if (mCurState == FriendProfileState.IndividualPosts)
                {
                    SelectTab(FriendProfileState.Profile);
                }
            }
        }

        /// <summary>
        /// After confirmation, deletes the comment named by the (post id, comment id) pair and
        /// rebuilds the thread if it is showing.
        /// </summary>
        private void DeleteCommentAfterConfirm(object param)
        {
            KeyValuePair<long, long> tag = (KeyValuePair<long, long>) param;
            if (TwoButtonDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/InGameWall:DeleteCommentConfirm", new object[0]), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:Yes", new object[0]), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:No", new object[0])))
            {
                SocialFeatures.Wall.DeleteComment(mShownNucleusId, tag.Key, tag.Value);
                if (mCurState == FriendProfileState.IndividualPosts)
                {
                    ShowIndividualPost(null);
                }
            }
        }

        /// <summary>
        /// Maps a state to its tab. IndividualPosts maps to the profile tab because the thread view
        /// has no tab of its own.
        /// </summary>
        private void SelectTab(FriendProfileState state)
        {
            TabControl control = null;
            switch (state)
            {
                case FriendProfileState.Profile:
                case FriendProfileState.IndividualPosts:
                    control = mModalDialogWindow.GetChildByID(0xC37C750, true) as TabControl;
                    break;

                case FriendProfileState.FriendsList:
                    control = mModalDialogWindow.GetChildByID(0xC352CE0, true) as TabControl;
                    break;

                case FriendProfileState.Badges:
                    control = mModalDialogWindow.GetChildByID(0xC37C751, true) as TabControl;
                    break;
            }
            if (control != null)
            {
                mTabContainer.SelectTab(control);
            }
        }

        private void OnBackToWallClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SelectTab(FriendProfileState.Profile);
        }

        /// <summary>
        /// Scrolls the thread view by moving the post item's parent window instead of setting the
        /// scroll bar value. Each wheel delta of 100 is one step, and smaller deltas still count as
        /// one step in their direction, so a delta of 120 gives -1 and a delta of -50 gives 1.
        /// </summary>
        private void OnIndividualViewMouseWheel(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            WindowBase parent = mIndividualPostWindow.GetChildByID(0xC219A90, true).Parent;
            ScrollWindow scrollWindow = sender as ScrollWindow;
            if (scrollWindow.VerticalScrollBar.Visible)
            {
                int wheelSteps = -(eventArgs.MouseWheelDelta / 100);
                if (wheelSteps == 0)
                {
                    wheelSteps = (eventArgs.MouseWheelDelta < 0) ? 1 : -1;
                }
                // Skips the scroll when moving up at the top or down at the bottom.
                if (((wheelSteps >= 0) || !scrollWindow.VerticalScrollBar.AtTop()) && ((wheelSteps <= 0) || !scrollWindow.VerticalScrollBar.AtBottom()))
                {
                    int scrollAmount = wheelSteps * scrollWindow.VerticalScrollBar.ArrowDelta;
                    // Keeps the move inside the scroll range. With value 30, minimum 0 and one
                    // step up of -75, the amount becomes -30, so the window moves 30 down and
                    // stops at the top.
                    scrollAmount = ((scrollWindow.VerticalScrollBar.Value + scrollAmount) < scrollWindow.VerticalScrollBar.MinValue) ? (scrollWindow.VerticalScrollBar.MinValue - scrollWindow.VerticalScrollBar.Value) : scrollAmount;
                    scrollAmount = ((scrollWindow.VerticalScrollBar.Value + scrollAmount) > (scrollWindow.VerticalScrollBar.UpperBoundValue - scrollWindow.VerticalScrollBar.VisibleRange)) ? ((scrollWindow.VerticalScrollBar.UpperBoundValue - scrollWindow.VerticalScrollBar.VisibleRange) - scrollWindow.VerticalScrollBar.Value) : scrollAmount;
                    // A positive amount moves the content up, because it is subtracted from the
                    // parent's y position.
                    parent.Position = new Vector2(parent.Position.x, parent.Position.y - scrollAmount);
                    scrollWindow.Update();
                }
            }
        }
    }
}
