/*
 * Builds and keeps current the profile page of one account inside a parent wall dialog: player
 * card, bio, avatar, earned badges, game entitlement icons and a wall of posts that each show up
 * to two comments. The constructor loads the flag images and wires the fixed controls. Init then
 * sets the friend, block and gift buttons from the friend status and either requests profile data
 * with Update as the callback or calls Update directly. Update switches between the visible and
 * hidden panels by privacy, fills the name and bio and goes through UpdateWall to BuildWall.
 * BuildWall either rebuilds every post window on a simulator task (AddWallPosts) or refreshes
 * dates and likes in place (UpdateWallPosts), using mNumPosts and mAvatarImageKey as its cache.
 * Most click handlers check the internet connection, push dialog work onto Simulator one-shot
 * tasks, and then refresh through Init, Update or BuildWall.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.SocialFeatures;
using Sims3.UI.Hud;
using Sims3.UI.Dialogs;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Controller.SocialFeatures;

namespace Sims3.UI
{
    public class PlayerProfileController : WindowBase
    {
        private const uint mNumGameIcons = 7;
        private const uint mNumStuffIcons = 5;

        /// <summary>
        /// Caps how many post indices AddWallPosts reads. With 40 posts only indices 0 to 14 are
        /// visited, and a post skipped by the filter or by the gift and invite rules still uses up
        /// an index, so fewer than 15 threads may appear.
        /// </summary>
        private static uint mMaxPostsOnWall = 15;

        //layout controllers
        private static string kThreadLayoutName = "PostThreadItem";
        private static string kCommentItemLayoutName = "CommentPostItem";

        //profile name button of a post
        private const uint kProfileNameButtonID = 0xCB416B0;

        //gift image of a gift post
        private const uint kGiftImageID = 0xDDDE860;

        /// <summary>
        /// Signature of the callback kept in mButtonCallback, which ShowBadges invokes with the
        /// shown account id.
        /// </summary>
        public delegate void ShowBadgesCallback(long nucleusId);

        /// <summary>
        /// Window IDs looked up with GetChildByID, mostly with a recursive search. GameIconStart
        /// and RecentBadgeIconsStart are bases of runs of consecutive IDs that are reached by
        /// adding an index. Some IDs, such as NumLikesText and PostAvatarImage, are looked up both
        /// in thread windows and in comment windows.
        /// </summary>
        public enum ControlIDs : int
        {
            //main profile windows
            ProfileAvatar = 0xC33EA40,
            ProfileBio = 0xC33EA41,
            StatusTitle = 0xC33EA42,
            UpdateStatusTextEdit = 0xC33EA44,
            UpdateStatusPostButton = 0xC33EA45,
            PostsWindow = 0xC33EA46,
            WallScrollWindow = 0xC33EA47,
            AutosizeController = 0xC33EA48,
            LikePost = 0xC7F2510,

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
            CommentTitleText = 0xC229630,
            CommentBodyText = 0xC229631,
            CommentFlagDeleteButton = 0xC229632,
            CommentDateText = 0xC229633,

            ThreadItemAutosize = 0xC253A80,
            CommentItemAutosize = 0xC2544D0,

            //simmer, stuff, etc
            GameIconStart = 0xC368D40,

            //badges container
            BadgesWindow = 0xC36B760,

            //block/unblock user button
            BlockUnblockButton = 0xC3E46A0,
            RepondToRequestButton = 0xC3E46A1,
            RemoveFriendButton = 0xC3E46A2,
            SubscribeFriend = 0xC3E46A3,

            //player card window
            ProfilePlayerCard = 0xCA67D60,

            //public window
            ProfileWallWindow = 0xCA67D61,

            //hidden wall window
            ProfileHiddenWindow = 0xCA67D62,

            //update hidden wall window
            WallHiddenWindow = 0xCA67D63,

            //share memory button
            PostShareButton = 0xCBCEDB0,

            //memory mouse clicked as tag
            MemoryThumbnail = 0xCBCEDB1,

            //share photo button
            SharePhotoButton = 0xC899AB0,

            BioScrollWin = 0xCDA2880,

            NumLikesText = 0xCBCEDB2,
            PostDateText = 0xCE1D8F0,
            AcceptJob = 0xC85D4A0,
            DeclineJob = 0xC85D4A1,
            RegisterGame = 0xC85D4A2,
            MemoryBackground = 0xD09C140,

            WallScrollingWindow = 0xD0ED2C0,

            PostAvatarButton = 0xCBFD150,

            CommentPostAvatarButton = 0xCBFD510,

            EditAvatarIcon = 0xD144420,

            EditBioButton = 0xD144090,

            PrivacySettings = 0xD1598A0,

            RecentBadgeIconsStart = 0xD1D6570,

            SendGiftButton = 0xD75AFB0,

            PostGiftButton = 0xD76C450
        }

        #region Member Variables
        /// <summary>
        /// Account whose profile is shown. Each own-profile choice in this class compares it with
        /// mSignedInProfileID, and Update returns at once when it is zero.
        /// </summary>
        long mShownNucleusID;
        /// <summary>
        /// Signed-in account id, read once in the constructor from Accounts.GetID and used to tell
        /// the viewer's own posts, comments and profile apart from other people's.
        /// </summary>
        long mSignedInProfileID;
        ShowBadgesCallback mButtonCallback;
        /// <summary>
        /// Dialog that hosts this page. AddWallPosts checks its runtime type to pick the
        /// more-comments handler and to decide whether gift and invite posts are shown, and
        /// VerifyHost and VerifySend call its OnTriggerCancel after an accepted invite.
        /// </summary>
        private ModalDialog mParentWall;

        //component controls
        private TextEdit mStatusUpdate;
        private Window mPostWindow;
        private Button mStatusUpdatePost;
        private Window mBadgeContainer;

        private Button mBlockUnblockButton;
        private Button mFriendResponseButton;
        private Button mRemoveFriendButton;
        private Button mSendGiftButton;
        private Button mSubscribeButton;

        private Window mAvatarWindow;

        //total post counter
        private uint mNumPosts = 0;

        /// <summary>
        /// When true, Init, Update and UpdateWall ask the server for data and continue in a
        /// callback. When false they call Update, UpdateEntitlements and BuildWall directly with
        /// data already held.
        /// </summary>
        private bool mDoRequests = true;

        /// <summary>
        /// Profile image key seen at the last full rebuild. Starting from the invalid key makes the
        /// first BuildWall rebuild unless the profile image is also the invalid key.
        /// </summary>
        private ResourceKey mAvatarImageKey = ResourceKey.kInvalidResourceKey;

        /// <summary>
        /// True from sending a friend invite in ShowFriendResponseDialog until InviteFinished runs,
        /// and exposed through InviteProcessing for the owner of this page.
        /// </summary>
        private bool mInviteProcessing = false;

        /// <summary>
        /// Click handler supplied by the owner and attached to every post and comment name or
        /// avatar button. Each of those buttons carries an account id in its Tag for the handler to
        /// read.
        /// </summary>
        UIEventHandler<UIButtonClickEventArgs> mOnProfileNameClicked;

        public long ShowProfileId
        {
            get { return mShownNucleusID; }
        }

        public bool InviteProcessing
        {
            get { return mInviteProcessing; }
        }

        private string[] kGameEPTooltipText = 
        {
            "Ui/Tooltip/ProfileTab:BaseGame",
            "Ui/Tooltip/ProfileTab:ExpansionPack1",
            "Ui/Tooltip/ProfileTab:ExpansionPack2",
            "Ui/Tooltip/ProfileTab:ExpansionPack3",
            "Ui/Tooltip/ProfileTab:ExpansionPack4",
            "Ui/Tooltip/ProfileTab:ExpansionPack5",
            "Ui/Tooltip/ProfileTab:ExpansionPack6",
            "Ui/Tooltip/ProfileTab:StuffPack1",
            "Ui/Tooltip/ProfileTab:StuffPack2",
            "Ui/Tooltip/ProfileTab:StuffPack3",
            "Ui/Tooltip/ProfileTab:StuffPack4",
            "Ui/Tooltip/ProfileTab:StuffPack5"
        };
        #endregion

        #region Constructors

        /// <summary>
        /// The two ids are stored before GetComponents runs, because GetComponents compares them to
        /// show or hide the edit controls. LoadImages also has to run first, since
        /// SetFlagDeleteImage reads mFlagPostImages. No data is requested here; that starts in
        /// Init.
        /// </summary>
        public PlayerProfileController(uint winHandle, long nucleusID, ModalDialog parentWall, ShowBadgesCallback callback, UIEventHandler<UIButtonClickEventArgs> OnProfileNameClick)
            :base(winHandle)
        {

            mShownNucleusID = nucleusID;
            mParentWall = parentWall;

            mSignedInProfileID = Accounts.GetID();

            LoadImages();

            mButtonCallback = callback;

            mOnProfileNameClicked = OnProfileNameClick;

            GetComponents();
        }

        #endregion

        /// <summary>
        /// Finds the fixed controls and attaches their handlers once. The cast results are used
        /// without null checks, so the layout has to contain every ID looked up here.
        /// </summary>
        private void GetComponents()
        {

            mStatusUpdate = GetChildByID((uint)ControlIDs.UpdateStatusTextEdit, true) as TextEdit;
            // The status box starts disabled and shows a prompt. The first mouse-down handler
            // enables it, clears it and then removes itself.
            mStatusUpdate.MouseDown +=new UIEventHandler<UIMouseEventArgs>(OnTextEditFirstMouseDown);
            mStatusUpdate.TextChange += new UIEventHandler<UITextChangeEventArgs>(OnUpdateStatusTextChange);

            mPostWindow = GetChildByID((uint)ControlIDs.PostsWindow, true) as Window;
            mStatusUpdatePost = GetChildByID((uint)ControlIDs.UpdateStatusPostButton, true) as Button;
            mStatusUpdatePost.Click += new UIEventHandler<UIButtonClickEventArgs>(OnUpdateStatusClicked);
            // The post button stays disabled until OnUpdateStatusTextChange sees text in the
            // status box.
            mStatusUpdatePost.Enabled = false;

            mBadgeContainer = GetChildByID((uint)ControlIDs.BadgesWindow, true) as Window;

            Window playerCard = GetChildByID((uint)ControlIDs.ProfilePlayerCard, true) as Window;
            Button registerGame = playerCard.GetChildByID((uint)ControlIDs.RegisterGame, true) as Button;
            registerGame.Click +=new UIEventHandler<UIButtonClickEventArgs>(OnClickRegisterGameButton);

            mBlockUnblockButton = GetChildByID((uint)ControlIDs.BlockUnblockButton, true) as Button;
            mBlockUnblockButton.Click +=new UIEventHandler<UIButtonClickEventArgs>(OnBlockUnblockClicked);

            mFriendResponseButton = GetChildByID((uint)ControlIDs.RepondToRequestButton, true) as Button;
            mFriendResponseButton.Click +=new UIEventHandler<UIButtonClickEventArgs>(OnFriendResponseClicked);

            mRemoveFriendButton = GetChildByID((uint)ControlIDs.RemoveFriendButton, true) as Button;
            mRemoveFriendButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnRemoveFriendClicked);

            mSendGiftButton = GetChildByID((uint)ControlIDs.SendGiftButton, true) as Button;
            mSendGiftButton.Click +=new UIEventHandler<UIButtonClickEventArgs>(OnSendGiftClicked);

            mAvatarWindow = GetChildByID((uint)ControlIDs.ProfileAvatar, true) as Window;
            mAvatarWindow.MouseDown +=new UIEventHandler<UIMouseEventArgs>(AvatarClicked);
            // Only on the viewer's own profile does the avatar get an edit tooltip; AvatarClicked
            // likewise only acts on the own profile.
            if (mShownNucleusID == mSignedInProfileID)
            {
                mAvatarWindow.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures/Profile:EditAvatar");
            }

            Window windowEditAvatar = GetChildByID((uint)ControlIDs.EditAvatarIcon, true) as Window;

            windowEditAvatar.Visible = mShownNucleusID == mSignedInProfileID;

            Button memoryShare = GetChildByID((uint)ControlIDs.SharePhotoButton, true) as Button;
            memoryShare.Click +=new UIEventHandler<UIButtonClickEventArgs>(OnShareMemoriesClicked);

            Button editBioIcon = GetChildByID((uint)ControlIDs.EditBioButton, true) as Button;
            editBioIcon.Click += new UIEventHandler<UIButtonClickEventArgs>(OnEditBio);
            editBioIcon.Visible = mShownNucleusID == mSignedInProfileID;

            ScrollWindow scrollWindow = GetChildByID((uint)ControlIDs.WallScrollWindow, true) as ScrollWindow;
            scrollWindow.MouseWheel += new UIEventHandler<UIMouseEventArgs>(OnMouseWheel);
            // Pixel amount per wheel step used by OnMouseWheel. One wheel notch reported as 120
            // gives one step and moves the wall 75 pixels.
            scrollWindow.VerticalScrollBar.ArrowDelta = 75;

            // The memoryShare variable is reused here for the privacy settings button, which only
            // the profile owner sees.
            memoryShare = GetChildByID((uint)ControlIDs.PrivacySettings, true) as Button;
            memoryShare.Click += new UIEventHandler<UIButtonClickEventArgs>(OnShowPrivacySettings);
            memoryShare.Visible = mShownNucleusID == mSignedInProfileID;

            mSubscribeButton = GetChildByID((uint)ControlIDs.SubscribeFriend, true) as Button;
            mSubscribeButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSubscribeClicked);
            // Subscribing is offered only on a friend's profile. The tooltip and icon below are
            // still set while the button is hidden, so they are right if it is shown later.
            if(mShownNucleusID == mSignedInProfileID || Friends.GetFriendStatusID(mShownNucleusID) != CRFRIENDSTATUS.kCRFriendStatusIsFriend)
            {
                mSubscribeButton.Visible = false;
            }
            // The icon is the second layer of the button's MultiDrawable. If that layer is not an
            // IconDrawable, only the tooltip changes.
            MultiDrawable drawable = mSubscribeButton.Drawable as MultiDrawable;
            IconDrawable drawableIcon = drawable[1] as IconDrawable;

            bool isSubscribed = Friends.IsSubscribed(mShownNucleusID);

            // The icon and tooltip show the action a click will take: an account that is not
            // subscribed gets the Subscribe art, and a subscribed one gets the Unsubscribe art.
            if(isSubscribed == false)
            {
                mSubscribeButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Tooltip/SocialFeatures/Wall:SubscribeFriend");
                if (drawableIcon != null)
                {
                    drawableIcon.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("Subscribe", 0));
                    mSubscribeButton.Invalidate();
                }
            }
            else
            {
                mSubscribeButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Tooltip/SocialFeatures/Wall:Unsubscribe");
                if (drawableIcon != null)
                {
                    drawableIcon.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("Unsubscribe", 0));
                    mSubscribeButton.Invalidate();
                }
            }
        }

        private void OnShowPrivacySettings(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Runs PrivacySettings on a Simulator one-shot task instead of inside the click
            // handler. The sender is passed along, but PrivacySettings does not read it.
            Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionWithParams(PrivacySettings, sender));
        }

        /// <summary>
        /// Opens the privacy settings page in the in-game browser when logged in; otherwise it
        /// shows a log-in message.
        /// </summary>
        private void PrivacySettings(object obj)
        {
            if (Accounts.IsLoggedIn())
            {
                string loginToken = Accounts.GetLoginToken();
                string locale = StringTable.GetLocale();
                // The locale is rewritten from a hyphen form to an underscore form with an
                // upper-case region, so "en-us" becomes "en_US". The split needs a hyphen, because
                // temp[1] is read directly.
                string[] temp = locale.Split('-');
                locale = temp[0] + "_" + temp[1].ToUpper();
                // The page URL carries the locale, fixed section states and the encrypted login
                // token. OverrideInGameBrowserUrlXroads then points the browser at it before the
                // browser is shown.
                string URL = "igPrivacySettings.html?locale=" + locale + "&privacySettings=expand&wallFilterSettings=collapse&shareSettings=collapse&encryptedLoginToken=" + loginToken;
                OnlineFeatures.OverrideInGameBrowserUrlXroads(URL);
                InGameBrowser.ShowWithoutNavigationButtons("SocialFeatures:PrivacySettings");
            }
            else
            {
                SimpleMessageDialog.Show(string.Empty, Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:LogInToUseThisFeature"));
            }
        }
        private void OnEditBio(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(ShowEditBioDialog));
        }

        private void ShowEditBioDialog()
        {
            // The dialog is pre-filled with the current bio, given a 255 limit and pauses the
            // simulator. The result is then checked by length: an empty string does nothing, 1 to
            // 255 characters are saved, and 256 or more show the too-long message.
            string bio = StringInputDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures/Profile:EditBio"), string.Empty, Profile.GetProfileCrossroadsDesc(mShownNucleusID), 255, ThumbnailKey.kInvalidThumbnailKey, new Vector2(-1, -1), StringInputDialog.Validation.None, true, ModalDialog.PauseMode.PauseSimulator, false, false);
            if (bio.Length > 0)
            {
                if (bio.Length < 256)
                {
                    Responder.Instance.ConnectedDialogModel.SetCrossroadsDesc(mShownNucleusID, bio, SetBioCallback);
                    // Right after saving, the basic profile is requested again with Update as the
                    // callback, so the page shows the new bio once the request finishes.
                    Responder.Instance.ConnectedDialogModel.RequestProfile(mShownNucleusID, CRREQTYPE.kRequestTypeBasic, CRREQTYPE.kRequestTypeBasic, Update);
                }
                else
                {
                    SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:BioTooLong256Title"), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:BioTooLong256Msg"));
                }
            }
        }

        /// <summary>
        /// Scrolls the wall by moving its inner scrolling window rather than by setting the scroll
        /// bar value, then calls Update on the scroll window so the bar follows the new position.
        /// </summary>
        private void OnMouseWheel(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            ScrollWindow scrollWindow = sender as ScrollWindow;

            WindowBase scrollHeight = sender.GetChildByID((uint)ControlIDs.WallScrollingWindow, true);
            if(scrollWindow.VerticalScrollBar.Visible)
            {
                // Wheel delta is turned into whole steps with its sign flipped, so a delta of -240
                // gives 2 steps down and 240 gives 2 steps up.
                int wheelSteps = -(eventArgs.MouseWheelDelta / 100);

                // Deltas smaller than 100 would round to zero steps. Here they still give one
                // step, so a delta of 50 scrolls one step up and -50 one step down.
                if (wheelSteps == 0)
                {
                    wheelSteps = eventArgs.MouseWheelDelta < 0 ? 1 : -1;
                }
                //check if the scroll bar is not already at the end(can't go any further)
                if (((wheelSteps < 0) && !scrollWindow.VerticalScrollBar.AtTop()) || ((wheelSteps > 0) &&!scrollWindow.VerticalScrollBar.AtBottom()))
                {
                    int scrollAmount = wheelSteps * scrollWindow.VerticalScrollBar.ArrowDelta;
                    // The first clamp keeps Value + scrollAmount from dropping below MinValue. For
                    // example, with Value 30, Min 0 and a step of -75, scrollAmount becomes -30.
                    scrollAmount = ((scrollWindow.VerticalScrollBar.Value + scrollAmount < scrollWindow.VerticalScrollBar.MinValue) ? scrollWindow.VerticalScrollBar.MinValue - scrollWindow.VerticalScrollBar.Value : scrollAmount);
                    // The second clamp stops the bar at UpperBoundValue - VisibleRange. For
                    // example, with Value 780, Upper 1000, VisibleRange 200 and a step of 75, scrollAmount
                    // becomes 20.
                    scrollAmount = ((scrollWindow.VerticalScrollBar.Value + scrollAmount > (scrollWindow.VerticalScrollBar.UpperBoundValue - scrollWindow.VerticalScrollBar.VisibleRange)) ? scrollWindow.VerticalScrollBar.UpperBoundValue - scrollWindow.VerticalScrollBar.VisibleRange - scrollWindow.VerticalScrollBar.Value : scrollAmount);
                    // Moving the content up by scrollAmount scrolls down. A step of 75 from
                    // position y 0 puts the content at y -75.
                    scrollHeight.Position = new Vector2(scrollHeight.Position.x, scrollHeight.Position.y - scrollAmount);
                    scrollWindow.Update();
                }   
            }
        }

        /// <summary>
        /// Same stepping and clamping as OnMouseWheel, but it moves the bio text inside the bio
        /// scroll window, using the ArrowDelta of 20 that Update sets.
        /// </summary>
        private void OnMouseWheelBio(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            ScrollWindow scrollWindow = sender as ScrollWindow;

            WindowBase scrollHeight = sender.GetChildByID((uint)ControlIDs.ProfileBio, true);
            if (scrollWindow.VerticalScrollBar.Visible)
            {
                int wheelSteps = -(eventArgs.MouseWheelDelta / 100);

                if (wheelSteps == 0)
                {
                    wheelSteps = eventArgs.MouseWheelDelta < 0 ? 1 : -1;
                }
                //check if the scroll bar is not already at the end(can't go any further)
                if (((wheelSteps < 0) && !scrollWindow.VerticalScrollBar.AtTop()) || ((wheelSteps > 0) && !scrollWindow.VerticalScrollBar.AtBottom()))
                {
                    int scrollAmount = wheelSteps * scrollWindow.VerticalScrollBar.ArrowDelta;
                    scrollAmount = ((scrollWindow.VerticalScrollBar.Value + scrollAmount < scrollWindow.VerticalScrollBar.MinValue) ? scrollWindow.VerticalScrollBar.MinValue - scrollWindow.VerticalScrollBar.Value : scrollAmount);
                    scrollAmount = ((scrollWindow.VerticalScrollBar.Value + scrollAmount > (scrollWindow.VerticalScrollBar.UpperBoundValue - scrollWindow.VerticalScrollBar.VisibleRange)) ? scrollWindow.VerticalScrollBar.UpperBoundValue - scrollWindow.VerticalScrollBar.VisibleRange - scrollWindow.VerticalScrollBar.Value : scrollAmount);
                    scrollHeight.Position = new Vector2(scrollHeight.Position.x, scrollHeight.Position.y - scrollAmount);
                    scrollWindow.Update();
                }
            }
        }

        /// <summary>
        /// Sets the relationship controls for the shown account and then loads the data. It runs
        /// once at start and again after block or unblock, friend removal, accepting or rejecting a
        /// request, and a finished invite, so every button it touches is reset here first.
        /// </summary>
        public override void Init()
        {
            mFriendResponseButton.Visible = false;
            mRemoveFriendButton.Visible = false;
            // Viewing someone else's profile: the register button is hidden, and posting, gifting,
            // blocking and the friend actions are set from the friend status.
            if (mShownNucleusID != mSignedInProfileID)
            {
                //Detect the status
                Window unregNotice = GetChildByID((uint)ControlIDs.ProfilePlayerCard, true) as Window;
                Button registerButton = unregNotice.GetChildByID((uint)ControlIDs.RegisterGame, true) as Button;
                registerButton.Visible = false;

                CRFRIENDSTATUS status = Friends.GetFriendStatusID(mShownNucleusID);
                // Privacy may allow posting, but an account with Blocker status cannot post
                // whatever the privacy setting says.
                bool canPost = Profile.GetPrivacySettingsIsPostAllowed(mShownNucleusID);

                if (status == CRFRIENDSTATUS.kCRFriendStatusBlocker)
                {
                    canPost = false;
                }

                if (canPost == false)
                {
                    // With posting not allowed, the status composer is collapsed to zero height
                    // and hidden, and the post list moves up to y 5 so the wall starts near the
                    // top.
                    UpdateWindowHeight(mStatusUpdate.Parent, 0);
                    mStatusUpdate.Parent.Visible = false;
                    mPostWindow.Position = new Vector2(0, 5);
                }

                mSendGiftButton.Visible = true;
                // Gifts can only be sent to a friend, so the button is shown first and then hidden
                // for every other status.
                if (status != CRFRIENDSTATUS.kCRFriendStatusIsFriend)
                {
                    mSendGiftButton.Visible = false;
                }

                Button memoryShare = GetChildByID((uint)ControlIDs.SharePhotoButton, true) as Button;
                memoryShare.Visible = false;

                mBlockUnblockButton.Visible = true;

                ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
                MultiDrawable drawable = mBlockUnblockButton.Drawable as MultiDrawable;
                IconDrawable drawableIcon = drawable[1] as IconDrawable;

                // Pending requests and no friendship hide the block button. A Blocker status shows
                // the unblock tooltip, and every other status, friends included, shows the block
                // tooltip. Each case also swaps the icon when the icon layer exists.
                switch (status)
                {
                    case CRFRIENDSTATUS.kCRFriendStatusSentVerification:
                    case CRFRIENDSTATUS.kCRFriendStatusReceivedVerification:
                    case CRFRIENDSTATUS.kCRFriendStatusNoFriend:
                    case CRFRIENDSTATUS.kCRFriendStatusReceivedReVerify:
                        //Display, but they are not blocked
                        mBlockUnblockButton.Visible = false;
                        break;
                    case CRFRIENDSTATUS.kCRFriendStatusBlocker:
                        //Unblock, they are blocked
                        mBlockUnblockButton.TooltipText = localizationModel.LocalizeString("Ui/Caption/SocialFeatures/Friends:UnblockUser");
                        if (drawableIcon != null)
                        {
                            drawableIcon.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("BlockIcon", 0));
                            mBlockUnblockButton.Invalidate();
                        }
                        break;
                    default:
                        //Display, no additional information
                        mBlockUnblockButton.TooltipText = localizationModel.LocalizeString("Ui/Caption/SocialFeatures/Friends:BlockUser");
                        if (drawableIcon != null)
                        {
                            drawableIcon.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("UnBlockIcon", 0));
                            mBlockUnblockButton.Invalidate();
                        }
                        break;
                }

                // A friend request or re-verify received from this account shows the response
                // button, and an existing friendship shows the remove button. Both were hidden at
                // the top of Init.
                if (status == CRFRIENDSTATUS.kCRFriendStatusReceivedVerification ||
                    status == CRFRIENDSTATUS.kCRFriendStatusReceivedReVerify)
                {
                    mFriendResponseButton.Visible = true;
                }
                if (status == CRFRIENDSTATUS.kCRFriendStatusIsFriend)
                {
                    mRemoveFriendButton.Visible = true;
                }
            }
            else
            {
                // On the viewer's own profile only the register-game button is offered; block and
                // friend actions do not apply.
                mBlockUnblockButton.Visible = false;
                Window playerCard = GetChildByID((uint)ControlIDs.ProfilePlayerCard, true) as Window;
                Button registerGame = playerCard.GetChildByID((uint)ControlIDs.RegisterGame, true) as Button;
                registerGame.Visible = true;
            }

            if (mDoRequests)
            {
                // The profile basics and memories are requested, and Update runs as the callback
                // when they arrive.
                Responder.Instance.ConnectedDialogModel.RequestProfile(mShownNucleusID, CRREQTYPE.kRequestTypeProfileBasics, CRREQTYPE.kRequestTypeProfileMemories, Update);
            }
            else
            {
                Update();
            }
        }

        private void ShowConnectionError()
        {
            SimpleMessageDialog.Show(
                Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitle"),
                Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:NetworkNotConnectedTitleMsg")
                );
        }

        /// <summary>
        /// Fills the page from the profile data already held and is the callback for the profile
        /// requests. A zero id does nothing, and a logged-out state ends the active wall controller
        /// before anything is drawn.
        /// </summary>
        public void Update()
        {
            if (mShownNucleusID == 0)
            {
                return;
            }

            if(!Accounts.IsLoggedIn())
            {
                InGameWallController.GetActiveWallController().End();
                return;
            }

            bool showProfile = Profile.GetPrivacySettingsIsProfileViewable(mShownNucleusID);

            CRFRIENDSTATUS status = Friends.GetFriendStatusID(mShownNucleusID);
            // A received friend request overrides Init's button choice here, hiding block and
            // showing the response button, even on the own profile.
            if(CRFRIENDSTATUS.kCRFriendStatusReceivedVerification == status)
            {
                mBlockUnblockButton.Visible = false;
                mFriendResponseButton.Visible = true;
            }

            if(mShownNucleusID != mSignedInProfileID && status == CRFRIENDSTATUS.kCRFriendStatusReceivedReVerify)
            {
                mFriendResponseButton.Visible = true;
            }

            //Load the avatar
            if (mAvatarWindow != null)
            {
                ResourceKey tempImageKey = Profile.GetProfileImage(mShownNucleusID);

                mAvatarWindow.SetImageThumbnail(tempImageKey, ThumbnailSize.kLarge);
            }

            // The profile is private: the player card and wall are hidden and the two
            // hidden-notice panels are shown instead.
            if (showProfile == false)
            {
                Window profileWin = GetChildByID((uint)ControlIDs.ProfilePlayerCard, true) as Window;

                profileWin.Visible = false;

                profileWin = GetChildByID((uint)ControlIDs.ProfileWallWindow, true) as Window;

                profileWin.Visible = false;

                profileWin = GetChildByID((uint)ControlIDs.ProfileHiddenWindow, true) as Window;

                profileWin.Visible = true;

                profileWin = GetChildByID((uint)ControlIDs.WallHiddenWindow, true) as Window;

                profileWin.Visible = true;

            }
            else
            {
                // The profile is viewable: the card and wall are shown and the profile hidden
                // notice is hidden. WallHiddenWindow is left alone here; UpdateWall shows it when
                // only wall activity is private.
                Window tempChallengeWindow;
                tempChallengeWindow = GetChildByID((uint)ControlIDs.ProfilePlayerCard, true) as Window;

                tempChallengeWindow.Visible = true;

                tempChallengeWindow = GetChildByID((uint)ControlIDs.ProfileWallWindow, true) as Window;

                tempChallengeWindow.Visible = true;

                tempChallengeWindow = GetChildByID((uint)ControlIDs.ProfileHiddenWindow, true) as Window;

                tempChallengeWindow.Visible = false;

                Text t;
                t = GetChildByID((uint)ControlIDs.StatusTitle, true) as Text;
                t.Caption = Sims3.SimIFace.SocialFeatures.Profile.GetProfileName(mShownNucleusID);
                string descriptionFromCrossroads = Profile.GetProfileCrossroadsDesc(mShownNucleusID);
                
                t = GetChildByID((uint)ControlIDs.ProfileBio, true) as Text;
                // An empty or null bio shows the localized default text instead of a blank area.
                if (string.IsNullOrEmpty(descriptionFromCrossroads))
                {
                    t.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures/Profile:DefaultBio");
                }
                else
                {
                    t.Caption = descriptionFromCrossroads;
                }
                // The bio text is resized to its content before the scroll window updates, so the
                // scroll range matches the new text height.
                t.AutoSize(true);
                ScrollWindow scrollWindow = GetChildByID((uint)ControlIDs.BioScrollWin, true) as ScrollWindow;
                scrollWindow.MouseWheel += new UIEventHandler<UIMouseEventArgs>(OnMouseWheelBio);
                scrollWindow.VerticalScrollBar.ArrowDelta = 20;
                scrollWindow.Update();

                // UpdateWall may rebuild the wall on a later simulator task, so the wall can still
                // show old posts while the rest of this method finishes.
                UpdateWall();

                

                // Hides every game icon button with consecutive IDs from GameIconStart until a
                // lookup returns null. UpdateEntitlements then shows only the games found in the
                // mask.
                uint i = (uint)ControlIDs.GameIconStart;
                Button tempSprite = GetChildByID(i, true) as Button;
                while (tempSprite != null)
                {
                    tempSprite.Visible = false;
                    //get the next button
                    tempSprite = GetChildByID(++i, true) as Button;
                }

                //Update pin entitlement
                if (mDoRequests)
                {
                    // UpdateEntitlements receives the entitlement mask in the request callback.
                    // Without requests it gets null, which leaves every icon hidden.
                    Responder.Instance.ConnectedDialogModel.RequestEntitlements(mShownNucleusID, UpdateEntitlements);
                }
                else
                {
                    UpdateEntitlements(null);
                }

                UpdateEarnedBadges(null);
            }
        }

        /// <summary>
        /// Fills a BadgeData from the challenges model for one badge of the shown account. A
        /// completer name other than the empty string counts as completed and gives the date,
        /// completer and complete icon; otherwise the current time, empty fields and the incomplete
        /// icon are used.
        /// </summary>
        private bool SetupBadgeData(System.Guid badgeID, out ChallengesController.BadgeData data, bool forceCompletedIcon)
        {
            data = new ChallengesController.BadgeData();
            data.mBadgeID = badgeID;

            // Any exception from the model is caught, so data can come back partly filled. The
            // method returns true on every path.
            try
            {
                data.mCategories = Responder.Instance.ChallengesTabModel.GetCategoriesForID(badgeID);
                data.mBadgeName = Responder.Instance.ChallengesTabModel.GetBadgeNameForID(badgeID);
                data.mDescription = Responder.Instance.ChallengesTabModel.GetBadgeDescriptionForID(badgeID);


                data.mXRPoints = Responder.Instance.ChallengesTabModel.GetXRPointsForID(badgeID);
                data.mMedalType = Responder.Instance.ChallengesTabModel.GetMedalTypeForID(badgeID);

                System.DateTime completionTimestamp;
                uint completeType;
                string completerName = null;
                uint requestType;
                uint completerType;
                string completerImageURL;
                string completerHoodName;

                Responder.Instance.ChallengesTabModel.GetCompletionData(mShownNucleusID, badgeID,
                    out completionTimestamp, out completeType, out completerName, out requestType, out completerType,
                    out completerImageURL, out completerHoodName);

                if (completerName != string.Empty)
                {
                    data.mCompletionTimestamp = completionTimestamp;
                    // The date text is month, day and year joined with slashes and no zero
                    // padding, so month 3 and day 7 start as "3/7/".
                    data.mCompletionDateTime = completionTimestamp.Month.ToString() + "/" + completionTimestamp.Day.ToString() + "/" + completionTimestamp.Year.ToString(); ;
                    data.mCompletersName = completerName;
                    data.mCompleterType = (int)completeType;
                    data.mBadgeIconKey = Responder.Instance.ChallengesTabModel.GetCompleteIcon(badgeID);
                }
                else //Incomplete contract
                {
                    data.mCompletionTimestamp = System.DateTime.Now;
                    data.mCompletionDateTime = String.Empty;
                    data.mCompletersName = string.Empty;
                    data.mCompleterType = 0;
                    data.mBadgeIconKey = Responder.Instance.ChallengesTabModel.GetIncompleteIcon(badgeID);
                }

                // With forceCompletedIcon set, the complete icon replaces whatever the completion
                // branch chose. UpdateEarnedBadges passes true, so earned badges show the complete
                // art.
                if (forceCompletedIcon)
                {

                    data.mBadgeIconKey = Responder.Instance.ChallengesTabModel.GetCompleteIcon(badgeID);
                }
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// Hides every badge slot, then shows up to ten badges. On the own profile the list comes
        /// from the recently completed challenges; for others each of the ten slots is read from
        /// the profile by index.
        /// </summary>
        private void UpdateEarnedBadges(object param)
        {
            uint numBadges = 10; //badges only have 10 favorite badges
            // Hide existing badge icons.
            uint index = 0;
            // Walks the container's children by index until GetChildByIndex returns null, hiding
            // each one. This clears badges left over from a previous account.
            while (true)
            {
                Window tempChallengeWindow = mBadgeContainer.GetChildByIndex(index) as Window;
                if (tempChallengeWindow == null)
                {
                    break;
                }
                tempChallengeWindow.Visible = false;
                index++;
            }

            //Add favorite badge icons
            System.Guid[] badgeIDs;
            if (mShownNucleusID == mSignedInProfileID)
            {
                badgeIDs = Responder.Instance.ChallengesTabModel.GetRecentlyCompletedChallenges();
            }
            else
            {
                badgeIDs = new System.Guid[numBadges];
                for (uint i = 0; i < numBadges; ++i)
                {
                    badgeIDs[i] = new System.Guid(Profile.GetEarnedBadgeID(mShownNucleusID, i));
                }
            }

            uint tempIcon = 0;
            for (uint i = 0; i < numBadges; i++)
            {
                Window tempBadgeWindow;
                // Empty Guids leave their slot hidden. A badge at index 3 goes into the window
                // with ID RecentBadgeIconsStart + 3, so slots line up with list positions and not
                // with a count of shown badges.
                if (badgeIDs[i] != System.Guid.Empty)
                {
                    tempBadgeWindow = mBadgeContainer.GetChildByID((uint)ControlIDs.RecentBadgeIconsStart + i, true) as Window;
                    if (tempBadgeWindow == null)
                    {
                        // The first missing slot window ends the method, so later badges in the
                        // list are not shown.
                        return;
                    }
                    tempBadgeWindow.Visible = true;

                    //Load the icon into the window
                    ImageDrawable tempDrawable = tempBadgeWindow.Drawable as ImageDrawable;

                    ChallengesController.BadgeData data;
                    SetupBadgeData(badgeIDs[i], out data, true);
                    tempBadgeWindow.SetImageThumbnail(data.mBadgeIconKey, ThumbnailSize.kLarge);
                    tempBadgeWindow.TooltipText = data.mBadgeName;
                }
                tempIcon++;
            }
        }
        /// <summary>
        /// Shows the wall only when online. If wall activity is private, it swaps the wall panel
        /// for the hidden notice; otherwise it requests the account's own posts or builds from
        /// posts already held.
        /// </summary>
        private void UpdateWall()
        {
            if (OnlineFeatures.IsConnectedToInternet() == true)
            {
                //Wall is viewable
                bool wallView = Profile.GetPrivacySettingsIsWallActivityViewable(mShownNucleusID);

                if (wallView == true)
                {
                    if (mDoRequests)
                    {
                        Responder.Instance.ConnectedDialogModel.RequestWallPosts(mShownNucleusID, CROSSROADSWALLFILTERTYPE.kFilterOwn,  BuildWall);
                    }
                    else
                    {
                        // Passes the account id, not a bool, so BuildWall treats this call as not
                        // forced.
                        BuildWall(mShownNucleusID);
                    }
                }
                else
                {
                    Window tempWindow = GetChildByID((uint)ControlIDs.ProfileWallWindow, true) as Window;
                    tempWindow.Visible = false;
                    tempWindow = GetChildByID((uint)ControlIDs.WallHiddenWindow, true) as Window;
                    tempWindow.Visible = true;
                }
            }
            else
            {
                ShowConnectionError();
            }
        }

        /// <summary>
        /// Shows one icon button for each game whose bit is set in the entitlement mask. Null
        /// becomes a zero mask and shows nothing.
        /// </summary>
        private void UpdateEntitlements(object param)
        {
            uint param1 = 0;

            if(param != null)
            {
                param1 = Convert.ToUInt32(param);    
            }

            uint i = (uint)ControlIDs.GameIconStart;
            Button tempSprite = GetChildByID(i, true) as Button;
            // Buttons are filled in order and the next button is fetched only after a match. With
            // the first and third enum values set in the mask, their icons go into GameIconStart
            // and GameIconStart + 1. The loop stops when no button is left.
            foreach (CRGAMES name in Enum.GetValues(typeof(CRGAMES)))
            {
                if(tempSprite == null)
                {
                    break;
                }
                if ((param1 & (uint)name) != 0)
                {
                    tempSprite.TooltipText = Accounts.GetEntitlementName(name);

                    ResourceKey iconKey = Accounts.GetEntitlementImageKey(name);
                    // @NOTE It needs to wait for 'iconKey' to be downloaded before Update (Hide icon).
                    OnlineFeatures.WaitForDownload(iconKey.InstanceId);
                    tempSprite.SetImageThumbnail(iconKey, ThumbnailSize.kLarge);
                    tempSprite.Visible = true;
                    tempSprite = GetChildByID(++i, true) as Button;
                }
            }
        }

        private void SetBioCallback()
        {

        }

        /// <summary>
        /// Entry point for wall refreshes, reached from the wall request callback, from UpdateWall
        /// and from UpdateWallWithNoRequest. Only a boxed bool is read as forceUpdate; a long
        /// account id or null leaves it false.
        /// </summary>
        public void BuildWall(object param)
        {
            bool forceUpdate = false;
            if (param != null)
            {
                if (param.GetType() == typeof(System.Boolean))
                {
                    forceUpdate = (System.Boolean)param;
                }
            }

            //only rebuild the wall if we absolutely have to(more posts)
            if (mNumPosts != Wall.GetNumberOfWallPosts(mShownNucleusID) || mAvatarImageKey != Profile.GetProfileImage(mShownNucleusID) || forceUpdate)
            {
                // The rebuild runs on a simulator one-shot task, so it happens after the current
                // handler returns. The in-place refresh below runs at once.
                Simulator.AddObject(new OneShotFunctionTask(AddWallPosts));
            }
            else
            {
                UpdateWallPosts();
            }
        }

        /// <summary>
        /// Destroys every post thread and rebuilds them from the wall data, stacking the threads
        /// top to bottom and sizing the post and scroll windows to fit. It also stores the count
        /// and avatar key that BuildWall compares against next time.
        /// </summary>
        private void AddWallPosts()
        {
            if (mPostWindow != null)
            {

                #region Cleanup any windows left over in the post window.
                Window tempThreadWindow;
                uint tempCommentStart = (uint)ControlIDs.ParentPostItem;


                #endregion
                // Each search finds a parent post item anywhere under the post window and destroys
                // its parent, the loaded layout root. The loop repeats until none is found, so
                // every old thread is gone before new ones load.
                while (true)
                {
                    tempThreadWindow = mPostWindow.GetChildByID(tempCommentStart, true) as Window;
                    if (tempThreadWindow == null)
                    {
                        break;
                    }


                    mPostWindow.DestroyChild(tempThreadWindow.Parent);
                }

                mNumPosts = Wall.GetNumberOfWallPosts(mShownNucleusID);
                mAvatarImageKey = Profile.GetProfileImage(mShownNucleusID);
                if (mAvatarWindow != null)
                {
                    mAvatarWindow.SetImageThumbnail(mAvatarImageKey, ThumbnailSize.kLarge);
                }

                ResourceKey tempLayout = ResourceKey.CreateUILayoutKey(kThreadLayoutName, 0);
                ResourceKey tempCommentLayout = ResourceKey.CreateUILayoutKey(kCommentItemLayoutName, 0);



                // The current server time is the "now" that GetTimeString compares each post and
                // comment time against.
                uint time = Accounts.GetCrossroadsTime();

                CRFRIENDSTATUS status = Friends.GetFriendStatusID(mShownNucleusID);
                bool tempClick = Profile.GetPrivacySettingsIsPostAllowed(mShownNucleusID);

                // tempClick decides whether likes and comments are offered. It starts from the
                // privacy setting and is cleared for Blocker and NoFriend statuses, which is
                // stricter than the posting check in Init.
                if (status == CRFRIENDSTATUS.kCRFriendStatusBlocker
                    || status == CRFRIENDSTATUS.kCRFriendStatusNoFriend)
                {
                    tempClick = false;
                }

                uint inPost;
                // The device option PostFilterFlags is read once and handed to ShouldFilterPost
                // for each post, so filtered types are skipped before any window loads.
                DeviceConfig.GetOption("PostFilterFlags", out inPost);
                
                float height = 0;

                //begin all of the new data gathering
                for (uint i = 0; ((i < mNumPosts) && (i < mMaxPostsOnWall)); i++)
                {
                    //get the xroads id of the post
                    long postXroadsID = Wall.GetWallPostXroadsID(mShownNucleusID, i);
                    // The post type is read by the post's server id, and the value is cast through
                    // uint before becoming the enum.
                    CROSSROADSWALLPOSTTYPE type = (CROSSROADSWALLPOSTTYPE)(uint)Wall.GetWallPostType(mShownNucleusID, postXroadsID);
                    long userIDOfPost = Wall.GetWallPostNucleusID(mShownNucleusID, postXroadsID);//User ID

                    //extra data types: job/gift
                    bool isHAWithdraw = CROSSROADSWALLPOSTTYPE.kPostHTInvite == type || CROSSROADSWALLPOSTTYPE.kPostHTMissingSimInvite == type || CROSSROADSWALLPOSTTYPE.kPostHTVisit == type;
                    bool isGif = CROSSROADSWALLPOSTTYPE.kPostGift == type;

                    if (InGameWallController.ShouldFilterPost(type, inPost))
                    {
                        continue;
                    }

                    // Ordinary posts are built on any wall. Gift and invite posts are built only
                    // on the viewer's own profile inside an InGameWallController; a gift post on a
                    // friend's page opened through FriendProfileController is skipped.
                    if ((!isGif && !isHAWithdraw) || (mSignedInProfileID == mShownNucleusID && mParentWall.GetType() == typeof(InGameWallController)))
                    {
                        //load the new win thread
                        WindowBase tempPostWindow = UIManager.LoadLayoutAndAddToWindow(tempLayout, mPostWindow).GetWindowByExportID((uint)1);

                        Text titleText = tempPostWindow.GetChildByID((uint)ControlIDs.ParentPostBodyText, true) as Text;
                        // Gift captions: with no expansion text, the caption is only the gift
                        // message. With expansion text, the message follows it after a blank line.
                        // The message is a localized default, chosen by gift type 2 or any other
                        // type, when the post uses default text, and the post's own text
                        // otherwise.
                        if (isGif)
                        {
                            string contract = Responder.Instance.OnlineGiftingModel.GetGiftEPString((ProductVersion)Wall.GetGiftPostGiftParam(mShownNucleusID, postXroadsID));
                            if (contract == string.Empty)
                            {
                                if (Wall.GetGiftPostDefaultText(mShownNucleusID, postXroadsID))
                                {
                                    if (Wall.GetGiftPostGiftType(mShownNucleusID, postXroadsID) == 2)
                                    {
                                        titleText.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/OnlineGifting:DevGiftMesage");
                                    }
                                    else
                                    {
                                        titleText.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/OnlineGifting:DefaultGiftMessage");
                                    }
                                }
                                else
                                {
                                    titleText.Caption = Wall.GetWallPostText(mShownNucleusID, postXroadsID);
                                }
                            }
                            else
                            {
                                if (Wall.GetGiftPostDefaultText(mShownNucleusID, postXroadsID))
                                {
                                    if (Wall.GetGiftPostGiftType(mShownNucleusID, postXroadsID) == 2)
                                    {
                                        contract = contract + "\n\n" + Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/OnlineGifting:DevGiftMesage");
                                    }
                                    else
                                    {
                                        contract = contract + "\n\n" + Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/OnlineGifting:DefaultGiftMessage");
                                    }
                                    titleText.Caption = contract;
                                }
                                else
                                {
                                    contract = contract + "\n\n" + Wall.GetWallPostText(mShownNucleusID, postXroadsID);
                                    titleText.Caption = contract;
                                }
                            }
                        }
                        else if (type == CROSSROADSWALLPOSTTYPE.kPostGiftHSSentAuto)
                        {
                            string haReturnMessage = Wall.GetGiftPostGiftHALId(mShownNucleusID, postXroadsID);
                            ulong id = 0;
                            string[] haReturnMessageParts = haReturnMessage.Split(new Char[] { ',' });
                            if (haReturnMessageParts.Length > 1)
                            {
                                string test7 = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/OnlineGifting/ReturnPost:PackagePostText");
                                foreach (string messagePart in haReturnMessageParts)
                                {
                                    test7 += "\n  ";

                                    if (ulong.TryParse(messagePart, out id))
                                    {
                                        test7 += Responder.Instance.LocalizationModel.LocalizeString(id);
                                    }
                                    else
                                    {
                                        test7 += Responder.Instance.LocalizationModel.LocalizeString(messagePart);
                                    }
                                }

                                titleText.Caption = test7;

                            }
                            else
                            {
                                if (ulong.TryParse(haReturnMessage, out id))
                                {
                                    titleText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/OnlineGifting/ReturnPost:PostText"
                                                                                                            ,Responder.Instance.LocalizationModel.LocalizeString(id));
                                }
                                else
                                {
                                    titleText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/OnlineGifting/ReturnPost:PostText"
                                                                                                            ,Responder.Instance.LocalizationModel.LocalizeString(haReturnMessage));
                                }
                            }
                        }
                        else if (titleText != null)
                        {
                            titleText.Caption = Wall.GetWallPostText(mShownNucleusID, postXroadsID);
                        }

                        Button giftButton = tempPostWindow.GetChildByID((uint)ControlIDs.PostGiftButton, true) as Button;
                        giftButton.Click += new UIEventHandler<UIButtonClickEventArgs>(SendGiftFromPost);

                        // The gift button on a post is offered only when its author is a friend
                        // and not the viewer.
                        if (Friends.GetFriendStatusID(userIDOfPost) != CRFRIENDSTATUS.kCRFriendStatusIsFriend || 
                            userIDOfPost == mSignedInProfileID)
                        {
                            giftButton.Visible = false;
                        }

                        Text name = tempPostWindow.GetChildByID((uint)ControlIDs.ParentPostTitleText, true) as Text;
                        // System gifts show a localized title instead of an author name.
                        name.Caption = Wall.GetGiftPostIsSystemGift(mShownNucleusID, postXroadsID)  ?
                                        Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures/DevGift:Title")  :
                                        Wall.GetWallPostAuthor(mShownNucleusID, postXroadsID);

                        // The name text is re-measured and the invisible name button takes its
                        // area at the origin, so the clickable region covers the name. The Tag
                        // holds the post author's account id for mOnProfileNameClicked.
                        Button profileNameButton = tempPostWindow.GetChildByID(kProfileNameButtonID, true) as Button;
                        if (profileNameButton != null)
                        {
                            profileNameButton.Tag = Wall.GetWallPostNucleusID(mShownNucleusID, postXroadsID);
                            if (name != null)
                            {
                                name.AutoSize(false);
                                name.AutoSize(true);
                                profileNameButton.Area = name.Area;
                                profileNameButton.Position = new Vector2(0, 0);
                            }
                            profileNameButton.Click += mOnProfileNameClicked;
                        }

                        // The post avatar button opens the same profile as the name button by
                        // copying its Tag.
                        Button commentProfileNameButton = tempPostWindow.GetChildByID((uint)ControlIDs.PostAvatarButton, true) as Button;
                        if (commentProfileNameButton != null)
                        {
                            commentProfileNameButton.Tag = profileNameButton.Tag;
                            commentProfileNameButton.Click += mOnProfileNameClicked;
                        }

                        // The comment box starts as a disabled prompt and is enabled on first
                        // click. It is shown only on ordinary posts, and only when tempClick
                        // allows comments.
                        TextEdit addCommentEdit = tempPostWindow.GetChildByID((uint)ControlIDs.AddCommentText, true) as TextEdit;
                        addCommentEdit.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnTextEditFirstMouseDown);
                        addCommentEdit.Tag = postXroadsID;
                        addCommentEdit.Parent.Visible = !isHAWithdraw && !isGif ? tempClick : false;

                        addCommentEdit.Tag = postXroadsID;
                        addCommentEdit.TextChange += new UIEventHandler<UITextChangeEventArgs>(OnAddCommentTextChanged);


                        // The post's server id in the more-comments Tag lets the parent dialog's
                        // HandleMoreCommentsClick find the thread.
                        Button add = tempPostWindow.GetChildByID((uint)ControlIDs.MoreCommentText, true) as Button;
                        add.Tag = postXroadsID;

                        Text numLikes = tempPostWindow.GetChildByID((uint)ControlIDs.NumLikesText, true) as Text;
                        numLikes.Caption = InGameWallController.LocalizeLikeText(Wall.GetNumberOfLikes(mShownNucleusID, postXroadsID));
                        numLikes.Visible = !isHAWithdraw && !isGif;

                        // The post's server id is stored on the like count and date texts.
                        // UpdateWallPosts later reads the date Tag to refresh each thread without
                        // a rebuild.
                        numLikes.Tag = postXroadsID;

                        Text postDate = tempPostWindow.GetChildByID((uint)ControlIDs.PostDateText, true) as Text;

                        //get xroads help going
                        uint postTime = Wall.GetWallPostTime(mShownNucleusID, postXroadsID);

                        //get the timestamp into the date format
                        postDate.Caption = InGameWallController.GetTimeString(time, postTime);

                        postDate.Tag = postXroadsID;

                        //Detect how many comments we have and populate
                        uint numComments = Wall.GetNumberOfComments(mShownNucleusID, postXroadsID);


                        // With fewer than 3 comments the two shown below are all of them, so the
                        // more button is hidden and its row collapsed to zero height. Otherwise
                        // the parent dialog's handler is attached, and only the two known parent
                        // types get one.
                        if (numComments < 3)
                        {
                            add.Visible = false;
                            UpdateWindowHeight(add.Parent, 0);
                        }
                        else
                        {
                            if (mParentWall.GetType() == typeof(InGameWallController))
                            {
                                add.MouseDown += new UIEventHandler<UIMouseEventArgs>((mParentWall as InGameWallController).HandleMoreCommentsClick);
                            }
                            else if (mParentWall.GetType() == typeof(FriendProfileController))
                            {
                                add.MouseDown += new UIEventHandler<UIMouseEventArgs>((mParentWall as FriendProfileController).HandleMoreCommentsClick);
                            }
                        }

                        Window tempAvatar = tempPostWindow.GetChildByID((uint)ControlIDs.PostAvatarImage, true) as Window;
                        // System gifts use a fixed plumbob image; other posts load the author's
                        // thumbnail.
                        if (Wall.GetGiftPostIsSystemGift(mShownNucleusID, postXroadsID))
                        {
                            tempAvatar.SetImage("Wall_Post_Plumbob");
                        }
                        else if (tempAvatar != null)
                        {
                            ResourceKey tempKey = Wall.GetWallPostAuthorImage(mShownNucleusID, postXroadsID);

                            tempAvatar.SetImageThumbnail(tempKey, ThumbnailSize.kLarge);
                        }

                        // At most two comments are placed in the thread's comment scroller. Each
                        // one sits at the bottom of the previous one, and the scroller grows by
                        // each comment's height.
                        Window tempScroller = tempPostWindow.GetChildByID((uint)ControlIDs.ThreadCommentScrollWin, true) as Window;

                        if (tempScroller != null)
                        {
                            float tempArea = 0;

                            if (numComments >= 2)
                            {
                                // Comment index 1 is loaded first and index 0 second, so index 1
                                // ends up on top. Starting at height H, comments 40 and 60 high
                                // sit at y 0 and y 40, and the scroller ends at H + 100.
                                for (int j = 1; j >= 0; j--)
                                {
                                    WindowBase tempCommentWindow = UIManager.LoadLayoutAndAddToWindow(tempCommentLayout, tempScroller).GetWindowByExportID((uint)1);

                                    long commentXroadsID = Wall.GetCommentXroadsID(mShownNucleusID, postXroadsID, (uint)j);

                                    Text commentBodyText = tempCommentWindow.GetChildByID((uint)ControlIDs.CommentBodyText, true) as Text;
                                    commentBodyText.Caption = Wall.GetCommentText(mShownNucleusID, postXroadsID, commentXroadsID);

                                    Text commentTitleText = tempPostWindow.GetChildByID((uint)ControlIDs.CommentTitleText, true) as Text;
                                    commentTitleText.Caption = Wall.GetCommentAuthor(mShownNucleusID, postXroadsID, commentXroadsID);

                                    profileNameButton = tempPostWindow.GetChildByID(kProfileNameButtonID, true) as Button;
                                    if (profileNameButton != null)
                                    {
                                        profileNameButton.Tag = Wall.GetCommentNucleusID(mShownNucleusID, postXroadsID, commentXroadsID);
                                        if (name != null)
                                        {
                                            name.AutoSize(false);
                                            name.AutoSize(true);
                                            profileNameButton.Area = name.Area;
                                            profileNameButton.Position = new Vector2(0, 0);
                                        }
                                        profileNameButton.Click += mOnProfileNameClicked;
                                    }

                                    // The comment avatar button takes its Tag from
                                    // profileNameButton, which at this point holds this comment
                                    // author's account id set just above.
                                    commentProfileNameButton = tempCommentWindow.GetChildByID((uint)ControlIDs.CommentPostAvatarButton, true) as Button;
                                    if (commentProfileNameButton != null)
                                    {
                                        commentProfileNameButton.Tag = profileNameButton.Tag;
                                        commentProfileNameButton.Click += mOnProfileNameClicked;
                                    }

                                    AutosizeBaseController commentAutosize = tempCommentWindow.GetChildByID((uint)ControlIDs.CommentItemAutosize, true) as AutosizeBaseController;
                                    // The comment is autosized before it is positioned, so the
                                    // Area read below reflects the filled text.
                                    commentAutosize.AutosizeFields();

                                    Button commentLike = tempCommentWindow.GetChildByID((uint)ControlIDs.LikeComment, true) as Button;
                                    commentLike.Click += new UIEventHandler<UIButtonClickEventArgs>(OnLikeCommentClicked);
                                    // The post and comment ids travel as a pair in the Tag, which
                                    // OnLikeCommentClicked and OnDeleteCommentClicked unpack.
                                    commentLike.Tag = new KeyValuePair<long, long>(postXroadsID, commentXroadsID);
                                    commentLike.Visible = tempClick;
                                    // A comment the viewer already liked shows a disabled like
                                    // button.
                                    commentLike.Enabled = !Wall.GetCommentUserLiked(mShownNucleusID, postXroadsID, commentXroadsID);

                                    Button tempDelete = tempCommentWindow.GetChildByID((uint)ControlIDs.CommentFlagDeleteButton, true) as Button;
                                    tempDelete.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDeleteCommentClicked);
                                    tempDelete.Tag = new KeyValuePair<long, long>(postXroadsID, commentXroadsID);

                                    bool isUserComment = Wall.GetCommentNucleusID(mShownNucleusID, postXroadsID, commentXroadsID) == mSignedInProfileID;

                                    // The viewer's own comments keep the delete art; other
                                    // people's get the flag art and report tooltip.
                                    SetFlagDeleteImage(tempDelete, isUserComment);

                                    numLikes = tempCommentWindow.GetChildByID((uint)ControlIDs.NumLikesText, true) as Text;
                                    numLikes.Caption = InGameWallController.LocalizeLikeText(Wall.GetNumberOfCommentLikes(mShownNucleusID, postXroadsID, commentXroadsID));
                                    // The comment id on the like count text is how UpdateWallPosts
                                    // finds the comment again during an in-place refresh.
                                    numLikes.Tag = commentXroadsID;

                                    postDate = tempCommentWindow.GetChildByID((uint)ControlIDs.CommentDateText, true) as Text;
                                    //get xroads help going
                                    uint commentPostTime = Wall.GetWallCommentTime(mShownNucleusID, postXroadsID, commentXroadsID);

                                    //get the timestamp into the date format
                                    postDate.Caption = InGameWallController.GetTimeString(time, commentPostTime);

                                    Window commentAvatar = tempCommentWindow.GetChildByID((uint)ControlIDs.PostAvatarImage, true) as Window;

                                    if (commentAvatar != null)
                                    {
                                        ResourceKey tempKey = Wall.GetCommentAuthorImage(mShownNucleusID, postXroadsID, commentXroadsID);

                                        commentAvatar.SetImageThumbnail(tempKey, ThumbnailSize.kLarge);
                                    }

                                    tempCommentWindow.Position = new Vector2(0, tempArea);
                                    tempArea = tempCommentWindow.Area.BottomRight.y;

                                    float newHeight = tempCommentWindow.Area.Height;
                                    newHeight += tempScroller.Area.Height;

                                    Rect areaRect = tempScroller.Area;
                                    areaRect.Height = newHeight;
                                    tempScroller.Area = areaRect;
                                }
                            }
                            else if (numComments == 1) //need just one comment
                            {

                                WindowBase tempCommentWindow = UIManager.LoadLayoutAndAddToWindow(tempCommentLayout, tempScroller).GetWindowByExportID((uint)1);

                                long commentXroadsID = Wall.GetCommentXroadsID(mShownNucleusID, postXroadsID, 0);

                                Text commentBodyText = tempCommentWindow.GetChildByID((uint)ControlIDs.CommentBodyText, true) as Text;
                                commentBodyText.Caption = Wall.GetCommentText(mShownNucleusID, postXroadsID, commentXroadsID);

                                Text commentTitleText = tempPostWindow.GetChildByID((uint)ControlIDs.CommentTitleText, true) as Text;
                                commentTitleText.Caption = Wall.GetCommentAuthor(mShownNucleusID, postXroadsID, commentXroadsID);


                                profileNameButton = tempPostWindow.GetChildByID(kProfileNameButtonID, true) as Button;
                                if (profileNameButton != null)
                                {
                                    profileNameButton.Tag = Wall.GetCommentNucleusID(mShownNucleusID, postXroadsID, commentXroadsID);
                                    if (name != null)
                                    {
                                        name.AutoSize(false);
                                        name.AutoSize(true);
                                        profileNameButton.Area = name.Area;
                                        profileNameButton.Position = new Vector2(0, 0);
                                    }
                                    profileNameButton.Click += mOnProfileNameClicked;
                                }

                                commentProfileNameButton = tempCommentWindow.GetChildByID((uint)ControlIDs.CommentPostAvatarButton, true) as Button;
                                if (commentProfileNameButton != null)
                                {
                                    commentProfileNameButton.Tag = profileNameButton.Tag;
                                    commentProfileNameButton.Click += mOnProfileNameClicked;
                                }

                                AutosizeBaseController commentAutosize = tempCommentWindow.GetChildByID((uint)ControlIDs.CommentItemAutosize, true) as AutosizeBaseController;
                                commentAutosize.AutosizeFields();

                                tempCommentWindow.Position = new Vector2(0, tempArea);
                                tempArea = tempCommentWindow.Area.BottomRight.y;

                                Button commentLike = tempCommentWindow.GetChildByID((uint)ControlIDs.LikeComment, true) as Button;
                                commentLike.Click += new UIEventHandler<UIButtonClickEventArgs>(OnLikeCommentClicked);
                                commentLike.Tag = new KeyValuePair<long, long>(postXroadsID, commentXroadsID);
                                commentLike.Visible = tempClick;
                                commentLike.Enabled = !Wall.GetCommentUserLiked(mShownNucleusID, postXroadsID, commentXroadsID);

                                Button tempDelete = tempCommentWindow.GetChildByID((uint)ControlIDs.CommentFlagDeleteButton, true) as Button;
                                tempDelete.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDeleteCommentClicked);
                                tempDelete.Tag = new KeyValuePair<long, long>(postXroadsID, commentXroadsID);

                                bool isUserComment = Wall.GetCommentNucleusID(mShownNucleusID, postXroadsID, commentXroadsID) == mSignedInProfileID;

                                SetFlagDeleteImage(tempDelete, isUserComment);

                                numLikes = tempCommentWindow.GetChildByID((uint)ControlIDs.NumLikesText, true) as Text;
                                numLikes.Caption = InGameWallController.LocalizeLikeText(Wall.GetNumberOfCommentLikes(mShownNucleusID, postXroadsID, commentXroadsID));
                                numLikes.Tag = commentXroadsID;

                                postDate = tempCommentWindow.GetChildByID((uint)ControlIDs.CommentDateText, true) as Text;
                                //get xroads help going
                                uint commentPostTime = Wall.GetWallCommentTime(mShownNucleusID, postXroadsID, commentXroadsID);

                                //get the timestamp into the date format
                                postDate.Caption = InGameWallController.GetTimeString(time, commentPostTime);

                                Window commentAvatar = tempCommentWindow.GetChildByID((uint)ControlIDs.PostAvatarImage, true) as Window;

                                if (commentAvatar != null)
                                {
                                    ResourceKey tempKey = Wall.GetCommentAuthorImage(mShownNucleusID, postXroadsID, commentXroadsID);

                                    commentAvatar.SetImageThumbnail(tempKey, ThumbnailSize.kLarge);
                                }

                                float newHeight = tempCommentWindow.Area.Height;
                                newHeight += tempScroller.Area.Height;

                                Rect areaRect = tempScroller.Area;
                                areaRect.Height = newHeight;
                                tempScroller.Area = areaRect;
                            }
                        }

                        //load extra data details
                        if (type == CROSSROADSWALLPOSTTYPE.kPostGiftReceived)
                        {
                            Button memoryButton = tempPostWindow.GetChildByID((uint)ControlIDs.MemoryThumbnail, true) as Button;
                            memoryButton.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnMemoryClicked);
                            UpdateWindowHeight(memoryButton, 186);

                            StdDrawable stdMemoryButton = memoryButton.Drawable as StdDrawable;

                            if (stdMemoryButton != null)
                            {
                                ResourceKey memoryImage = Wall.GetWallPostImage(mShownNucleusID, postXroadsID);

                                ResourceKey satThumb = new ResourceKey(memoryImage.InstanceId, 0xDC0FB990, 0);
                                ThumbnailKey memoryThumb = new ThumbnailKey(satThumb, ThumbnailSize.kExtraLarge);

                                OnlineFeatures.WaitForDownload(memoryImage.InstanceId);


                                stdMemoryButton[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(memoryImage);

                                memoryButton.Tag = memoryImage;
                                memoryButton.Invalidate();
                            }

                            Window memoryBackground = tempPostWindow.GetChildByID((uint)ControlIDs.MemoryBackground, true) as Window;
                            memoryBackground.Visible = true;
                        }
                        else if (type == CROSSROADSWALLPOSTTYPE.kPostHTStay)
                        {
                            Button memoryButton = tempPostWindow.GetChildByID((uint)ControlIDs.MemoryThumbnail, true) as Button;
                            if (memoryButton != null)
                            {
                                UpdateWindowHeight(memoryButton, 64);
                                Rect rect = memoryButton.Area;
                                rect.Width = 64;
                                memoryButton.Area = rect;
                                memoryButton.SetImageThumbnail(Wall.GetWallPostImage(mShownNucleusID, postXroadsID), ThumbnailSize.kLarge);
                            }
                        }
                        else if (isHAWithdraw)
                        {
                            Window hwSim = tempPostWindow as Window;
                            if (hwSim != null)
                            {
                                StdDrawable tempDraw = hwSim.Drawable as StdDrawable;
                                UIImage tempImage = UIManager.LoadUIImage(Responder.Instance.ConnectedDialogModel.GetHWAPostBackgroundImage(postXroadsID, type));

                                if (tempImage != null)
                                {
                                    tempDraw[DrawableBase.ControlStates.kNormal] = tempImage;
                                }
                            }
                        }
                        else if (isGif)
                        {
                            Window gifWin = tempPostWindow as Window;
                            if (gifWin != null)
                            {
                                StdDrawable drawable = gifWin.Drawable as StdDrawable;
                                UIImage image = Responder.Instance.ConnectedDialogModel.GetGiftPostBackgroundImage(postXroadsID);

                                if (image != null)
                                {
                                    drawable[DrawableBase.ControlStates.kNormal] = image;
                                }
                            }

                            Window giftImage = tempPostWindow.GetChildByID(kGiftImageID, true) as Window;
                            if (giftImage != null && Wall.GetGiftPostGiftType(mShownNucleusID, postXroadsID) != 2)
                            {
                                ImageDrawable image = giftImage.Drawable as ImageDrawable;
                                UIImage temp = UIUtils.GetUIImageFromThumbnailKey(Responder.Instance.OnlineGiftingModel.GetThumbnailKeyFromPost(postXroadsID));

                                if (image != null)
                                {
                                    image.Image = temp;
                                }
                            }
                            giftImage.Visible = true;
                        }

                        //initialize autosize after all calls for text changes.
                        AutosizeBaseController autosizeController = tempPostWindow.GetChildByID((uint)ControlIDs.ThreadItemAutosize, true) as AutosizeBaseController;
                        autosizeController.AutosizeFields();

                        Button postCommentButton = tempPostWindow.GetChildByID((uint)ControlIDs.PostCommentButton, true) as Button;
                        postCommentButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPostCommentClicked);
                        postCommentButton.Tag = postXroadsID; //post XroadsID
                        postCommentButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:AddComment");
                        // The comment send button starts disabled; OnAddCommentTextChanged enables
                        // it once the box has text.
                        postCommentButton.Enabled = false;

                        //like post button
                        Button postLike = tempPostWindow.GetChildByID((uint)ControlIDs.LikePost, true) as Button;
                        postLike.Click += new UIEventHandler<UIButtonClickEventArgs>(OnLikePostClicked);
                        postLike.Tag = postXroadsID;
                        // Likes are offered only on ordinary posts and only when tempClick allows
                        // them. A post the viewer already liked gets a disabled button.
                        postLike.Visible = isHAWithdraw || isGif ? false : tempClick;

                        postLike.Enabled = !Wall.GetWallPostUserLiked(mShownNucleusID, postXroadsID);

                        Button postDelete = tempPostWindow.GetChildByID((uint)ControlIDs.PostFlagDeleteButton, true) as Button;
                        postDelete.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDeletePostClicked);
                        postDelete.Tag = postXroadsID;
                        postDelete.Visible = isHAWithdraw || isGif ? false : true;
                        //Detect if this is the user's post, if so, then display delete and put in the confirm window
                        //Else, display the ability to mark as in appropriate
                        bool isUserPost = Wall.GetWallPostNucleusID(mShownNucleusID, postXroadsID) == mSignedInProfileID;

                        SetFlagDeleteImage(postDelete, isUserPost);

                        if (isHAWithdraw)
                        {
                            Button btnAcceptV = tempPostWindow.GetChildByID((uint)ControlIDs.AcceptJob, true) as Button;
                            btnAcceptV.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAcceptJobClicked);
                            btnAcceptV.Tag = postXroadsID;
                            // Accept and decline are shown for invites from other people, and only
                            // when that expansion is installed. Accept is disabled while the
                            // viewer is hosting a sim.
                            btnAcceptV.Visible = isHAWithdraw && userIDOfPost != mSignedInProfileID && GameUtils.IsInstalled(ProductVersion.EP11);
                            btnAcceptV.Enabled = !Responder.Instance.PassportModel.GetIsHostingSim();

                            Button btnDeclineV = tempPostWindow.GetChildByID((uint)ControlIDs.DeclineJob, true) as Button;
                            btnDeclineV.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDeclineJobClicked);
                            btnDeclineV.Tag = postXroadsID;
                            btnDeclineV.Visible = isHAWithdraw && userIDOfPost != mSignedInProfileID && GameUtils.IsInstalled(ProductVersion.EP11);
                        }
                        else if(isGif)
                        {
                            Button btnAcceptV = tempPostWindow.GetChildByID((uint)ControlIDs.AcceptJob, true) as Button;
                            btnAcceptV.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAcceptGiftClicked);
                            btnAcceptV.Tag = postXroadsID;
                            btnAcceptV.Visible = isGif && Accounts.GetID() == mSignedInProfileID;

                            Button btnDeclineV = tempPostWindow.GetChildByID((uint)ControlIDs.DeclineJob, true) as Button;
                            btnDeclineV.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDeclineGiftClicked);
                            btnDeclineV.Tag = postXroadsID;
                            btnDeclineV.Visible = isGif && Accounts.GetID() == mSignedInProfileID;
                        }

                        //Share button
                        Button postShare = tempPostWindow.GetChildByID((uint)ControlIDs.PostShareButton, true) as Button;
                        postShare.Click += new UIEventHandler<UIButtonClickEventArgs>(ShareClicked);
                        postShare.Tag = postXroadsID;
                        // Sharing is offered only for the viewer's own ordinary posts on the
                        // viewer's own profile.
                        postShare.Visible = !isHAWithdraw && !isGif ?
                            userIDOfPost == mSignedInProfileID && mSignedInProfileID == mShownNucleusID :
                            false;

                        // With more than 2 comments the more button stays visible, so the thread
                        // grows by its height.
                        if (numComments > 2)
                        {
                            UpdateWindowHeight(tempPostWindow, tempPostWindow.Area.Height + add.Area.Height);
                        }

                        //calculate new height of this
                        tempPostWindow.Position = new Vector2(0, height);
                        height = tempPostWindow.Area.BottomRight.y;
                    }
                }

                // The post window takes the total height, and the scrolling window gets 35 more,
                // so 200 becomes 235.
                UpdateWindowHeight(mPostWindow, height);

                WindowBase blarg = GetChildByID((uint)ControlIDs.WallScrollingWindow, true);
                UpdateWindowHeight(blarg, height + 35);

                /* This calls the scroll window's Update() to make sure that the values are correct,
                 * solves a position bug that persists from the multiple scrolling windows
                 * when talking to xroads
                 */
                ScrollWindow view = GetChildByID((uint)ControlIDs.WallScrollWindow, true) as ScrollWindow;
                if (view != null)
                {
                    view.Update();
                }
            }
        }

        /// <summary>
        /// Refreshes dates, like counts and like buttons in the threads AddWallPosts built, without
        /// reloading layouts. Post ids come from the date text Tags and comment ids from the like
        /// count Tags.
        /// </summary>
        private void UpdateWallPosts()
        {
            //first "update" the wall posts, their numbers, their thumbnails
            ScrollWindow wallScroll = GetChildByID((uint)ControlIDs.WallScrollWindow, true) as ScrollWindow;
            if (wallScroll != null)
            {
                WindowBase postWindow = GetChildByID((uint)ControlIDs.PostsWindow, true);
                uint controlPost = 0;
                WindowBase post = postWindow.GetChildByIndex(controlPost);

                //for testing xroads call
                uint time = Accounts.GetCrossroadsTime();
                long tempPostId = 0;

                while (post != null)
                {


                    //set the date text
                    Text dateWindow = post.GetChildByID((uint)ControlIDs.PostDateText, true) as Text;
                    if (dateWindow != null)
                    {
                        tempPostId = (long)dateWindow.Tag;
                        uint postTime = Wall.GetWallPostTime(mShownNucleusID, tempPostId);
                        dateWindow.Caption = InGameWallController.GetTimeString(time, postTime);
                    }

                    //set the like text
                    Text textWindow = post.GetChildByID((uint)ControlIDs.NumLikesText, true) as Text;
                    if (textWindow != null)
                    {
                        textWindow.Caption = InGameWallController.LocalizeLikeText(Wall.GetNumberOfLikes(mShownNucleusID, tempPostId));
                    }


                    Button likeButton = post.GetChildByID((uint)ControlIDs.LikePost, true) as Button;
                    // Like buttons are only disabled here, never re-enabled; a full rebuild
                    // recomputes them.
                    if (Wall.GetWallPostUserLiked(mShownNucleusID, tempPostId))
                    {
                        likeButton.Enabled = false;
                    }

                    //now time for the comments/avatars
                    WindowBase comments = post.GetChildByID((uint)ControlIDs.ThreadCommentScrollWin, true);
                    uint controlCount = 0;
                    WindowBase comment = comments.GetChildByIndex(controlCount);
                        
                    while (comment != null)
                    {
                        long commentXroadsID = 0;

                        //set the like window(the game had a button underneath that vanished too quickly)
                        textWindow = comment.GetChildByID((uint)ControlIDs.NumLikesText, true) as Text;
                        if (textWindow != null)
                        {
                            // The Tag holds a boxed long comment id set by AddWallPosts, and
                            // Convert.ToInt64 unboxes it.
                            commentXroadsID = Convert.ToInt64(textWindow.Tag);

                            textWindow.Caption = InGameWallController.LocalizeLikeText(Wall.GetNumberOfCommentLikes(mShownNucleusID, tempPostId, commentXroadsID));
                            
                            Button btn = comment.GetChildByID((uint)ControlIDs.LikeComment, true) as Button;
                            if (Wall.GetCommentUserLiked(mShownNucleusID, tempPostId, commentXroadsID))
                            {
                                btn.Enabled = false;
                            }

                            //ALSO update the time of the comments
                            Text timeWindow = comment.GetChildByID((uint)ControlIDs.PostDateText, true) as Text;
                            if (timeWindow != null)
                            {
                                uint tempTime = Wall.GetWallCommentTime(mShownNucleusID, tempPostId, commentXroadsID);
                                timeWindow.Caption = InGameWallController.GetTimeString(time, tempTime);
                            }
                        }

                        //get the next window
                        comment = comments.GetChildByIndex(++controlCount);

                    }

                    post = postWindow.GetChildByIndex(++controlPost);
                }

                wallScroll.Update();
            }
        }

        /// <summary>
        /// Keeps the window's position and width and changes only its height by writing a modified
        /// Area back.
        /// </summary>
        private void UpdateWindowHeight(WindowBase window, float newHeight)
        {
            Rect windowArea = window.Area;
            windowArea.Height = newHeight;
            window.Area = windowArea;
        }

        /// <summary>
        /// Flag art in the order normal, disabled, highlighted, active, filled by LoadImages and
        /// indexed the same way in SetFlagDeleteImage.
        /// </summary>
        private UIImage[] mFlagPostImages;

        /// <summary>
        /// Swaps the button to flag art and a report tooltip for items the viewer did not write.
        /// The viewer's own items keep the layout's delete art; the click handlers make the
        /// delete-or-report choice separately.
        /// </summary>
        private void SetFlagDeleteImage(Button window, bool isCurUser)
        {
            if(!isCurUser)
            {
                StdDrawable drawable = window.Drawable as StdDrawable;
                drawable[DrawableBase.ControlStates.kNormal] = mFlagPostImages[0];
                drawable[DrawableBase.ControlStates.kDisabled] = mFlagPostImages[1];
                drawable[DrawableBase.ControlStates.kHighlighted] = mFlagPostImages[2];
                drawable[DrawableBase.ControlStates.kActive] = mFlagPostImages[3];
                window.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/SocialFeatures:ReportPost");
            }
        }

        private void LoadImages()
        {
            mFlagPostImages = new UIImage[4];
            mFlagPostImages[0] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("FlagPost_Normal", 0));
            mFlagPostImages[1] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("FlagPost_Disabled", 0));
            mFlagPostImages[2] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("FlagPost_Highlighted", 0));
            mFlagPostImages[3] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("FlagPost_Active", 0));
        }

        //changes the shown id in the profile controller
        public void ChangeShownID(long newID)
        {
            // Only the field changes; no controls or cached wall values are refreshed here.
            if (mShownNucleusID != newID)
            {
                mShownNucleusID = newID;
            }
        }

        /// <summary>
        /// Turns a prompt-state text box into a live one on first click: it enables the box, clears
        /// the prompt, applies the edit style and takes keyboard focus. Removing a new delegate
        /// instance works because delegates compare equal by target and method, and the post
        /// handlers attach it again when they reset the box.
        /// </summary>
        private void OnTextEditFirstMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            TextEdit temp = sender as TextEdit;

            if (temp != null)
            {
                if (temp.Enabled == false)
                {
                    temp.Enabled = true;

                    temp.Caption = string.Empty;
                    temp.TextStyle = 0x062EAE02;
                    UIManager.SetFocus(InputContext.kICKeyboard, temp);
                    temp.MouseDown -= new UIEventHandler<UIMouseEventArgs>(OnTextEditFirstMouseDown);
                }
            }
        }

        /// <summary>
        /// Only a left click on the viewer's own avatar while online opens the avatar page; offline
        /// clicks show the connection error.
        /// </summary>
        private void AvatarClicked(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (OnlineFeatures.IsConnectedToInternet() == true)
            {
                if (mShownNucleusID == mSignedInProfileID)
                {
                    if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
                    {
                        Simulator.AddObject(new OneShotFunctionTask(ShowAvatarClickedDialog));
                        
                    }
                }
            }
            else
            {
                ShowConnectionError();
            }
        }

        private void ShowBadges(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mButtonCallback != null)
            {
                // The registered callback receives the shown account id; with no callback nothing
                // happens.
                mButtonCallback(mShownNucleusID);
            }
        }

        private void OnClickRegisterGameButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(InGameBrowser.ShowRegisterGamePage));
        }

        /// <summary>
        /// Opens the avatar page in the in-game browser, building the URL the same way as
        /// PrivacySettings, then schedules Update 500 milliseconds later so a changed image is
        /// picked up.
        /// </summary>
        private void ShowAvatarClickedDialog()
        {
            ILocalizationModel localModel = Responder.Instance.LocalizationModel;

            string loginToken = Accounts.GetLoginToken();
            string locale = StringTable.GetLocale();
            string[] temp = locale.Split('-');
            locale = temp[0] + "_" + temp[1].ToUpper();
            string URL = "igAvatar.html?locale=" + locale + "&encryptedLoginToken=" + loginToken;
            OnlineFeatures.OverrideInGameBrowserUrlXroads(URL);

            InGameBrowser.ShowWithoutNavigationButtons("SocialFeatures:ChooseAvatar");
            //Check if the image changes
            Simulator.AddObject(new OneShotFunctionTask(Update, StopWatch.TickStyles.Milliseconds, 500f));
        }

        /// <summary>
        /// The enabled check separates real text from the disabled prompt. The comment is sent, a
        /// forced rebuild is scheduled, and the box returns to its prompt state.
        /// </summary>
        private void OnPostCommentClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (OnlineFeatures.IsConnectedToInternet() == true)
            {
                TextEdit tempComment = sender.Parent.GetChildByID((uint)ControlIDs.AddCommentText, true) as TextEdit;
                if (tempComment.Enabled && string.IsNullOrEmpty(tempComment.Caption) == false && tempComment.Caption.Length > 0)
                {
                    long tempPostID = (long)sender.Tag;

                    Wall.SendComment(mShownNucleusID,tempPostID, tempComment.Caption);
                    // The forced rebuild runs on a later simulator task, so the lines below still
                    // reset this thread's existing box before it is replaced.
                    UpdateWallWithNoRequest(true);

                    tempComment.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:AddComment");
                    tempComment.Enabled = false;
                    tempComment.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnTextEditFirstMouseDown);
                }
            }
            else
            {
                ShowConnectionError();
            }
        }

        /// <summary>
        /// Sends a new wall post from the status box, resets the box to its prompt state, and calls
        /// Update, which requests the profile again when mDoRequests is set.
        /// </summary>
        private void OnUpdateStatusClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (OnlineFeatures.IsConnectedToInternet() == true)
            {
                TextEdit tempComment = sender.Parent.GetChildByID((uint)ControlIDs.UpdateStatusTextEdit, true) as TextEdit;
                if (tempComment.Enabled && string.IsNullOrEmpty(tempComment.Caption) == false && tempComment.Caption.Length > 0)
                {
                    Wall.SendPost(mShownNucleusID, tempComment.Caption);

                    tempComment.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:MakeNewPost");
                    tempComment.Enabled = false;
                    tempComment.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnTextEditFirstMouseDown);

                    Update();
                }
            }
            else
            {
                ShowConnectionError();
            }
        }

        private void OnBlockUnblockClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (OnlineFeatures.IsConnectedToInternet() == true)
            {
                Simulator.AddObject(new OneShotFunctionTask(ShowConfirmDialog));
            }
            else
            {
                ShowConnectionError();
            }
        }

        /// <summary>
        /// The status is read again when the dialog opens. A Blocker status asks to unblock and
        /// sends false; any other status asks to block and sends true. The button stays disabled
        /// until the request callback runs.
        /// </summary>
        private void ShowConfirmDialog()
        {
            CRFRIENDSTATUS status = Friends.GetFriendStatusID(mShownNucleusID);
            ILocalizationModel localModel = Responder.Instance.LocalizationModel;
            switch (status)
            {
                case CRFRIENDSTATUS.kCRFriendStatusBlocker:
                    if (AcceptCancelDialog.Show(localModel.LocalizeString("Ui/Caption/SocialFeatures/Friends:UnblockConfirm")) == true)
                    {
                        Responder.Instance.PassportModel.RequestBlockUnblock(mShownNucleusID, false, BlockUnblockCallback);
                        mBlockUnblockButton.Enabled = false;
                    }
                    break;
                default:
                    if (AcceptCancelDialog.Show(localModel.LocalizeString("Ui/Caption/SocialFeatures/Friends:BlockConfirm")) == true)
                    {
                        Responder.Instance.PassportModel.RequestBlockUnblock(mShownNucleusID, true, BlockUnblockCallback);
                        mBlockUnblockButton.Enabled = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// The block request callback schedules the follow-up on a simulator task, so Init and the
        /// button change run as a simulator task and not inside the callback.
        /// </summary>
        private void BlockUnblockCallback(object param)
        {
            Simulator.AddObject(new OneShotFunctionTask(SetupPostBlockUnblockCallback));
        }

        private void SetupPostBlockUnblockCallback()
        {
            // Init recomputes the relationship buttons from the new status, and only then is the
            // block button enabled again.
            Init();
            mBlockUnblockButton.Enabled = true;
        }

        private void OnRemoveFriendClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (OnlineFeatures.IsConnectedToInternet() == true)
            {
                Simulator.AddObject(new OneShotFunctionTask(ShowFriendRemoveDialog));
            }
            else
            {
                ShowConnectionError();
            }
        }

        private void OnSubscribeClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (OnlineFeatures.IsConnectedToInternet() == true)
            {
                Simulator.AddObject(new OneShotFunctionTask(SetFriendSubcription));
            }
            else
            {
                ShowConnectionError();
            }
        }

        /// <summary>
        /// Asks to subscribe or unsubscribe based on the current state, and a No answer changes
        /// nothing. After toggling, the icon shows the next available action, so an account that
        /// was subscribed gets the Subscribe art.
        /// </summary>
        private void SetFriendSubcription()
        {
            bool isSubscribed = Friends.IsSubscribed(mShownNucleusID);
            string promptMessage;
            if (isSubscribed)
            {
                promptMessage = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/SocialFeatures/Wall:UnsubscribeFriendPromt");
            }
            else
            {
                promptMessage = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/SocialFeatures/Wall:SubscribeFriendPromt");
            }
            if (TwoButtonDialog.Show(promptMessage,
                Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:Yes"),
                Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:No")) == false)
            {
                return;
            }

            Friends.SetFriendSubscription(mShownNucleusID, !isSubscribed);

            MultiDrawable drawable = mSubscribeButton.Drawable as MultiDrawable;
            IconDrawable drawableIcon = drawable[1] as IconDrawable;

            if (isSubscribed)
            {
                mSubscribeButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Tooltip/SocialFeatures/Wall:SubscribeFriend");
                if (drawableIcon != null)
                {
                    drawableIcon.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("Subscribe", 0));
                    mSubscribeButton.Invalidate();
                }
            }
            else
            {
                mSubscribeButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Tooltip/SocialFeatures/Wall:Unsubscribe");
                if (drawableIcon != null)
                {
                    drawableIcon.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("Unsubscribe", 0));
                    mSubscribeButton.Invalidate();
                }
            }
        }

        private void OnSendGiftClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (OnlineFeatures.IsConnectedToInternet() == true)
            {
                Simulator.AddObject(new OneShotFunctionTask(ShowSendGiftWizard));
            }
            else
            {
                ShowConnectionError();
            }
        }

        private void ShowFriendRemoveDialog()
        {
            if (AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures/Friends:ConfirmRemove")) == true)
            {
                // Init runs after removal so the remove, gift and block buttons match the changed
                // friend status.
                Friends.RemoveFriend(mShownNucleusID);
                Init();
            }
        }

        /// <summary>
        /// On another account's profile the gifting wizard opens with that account as recipient; on
        /// the viewer's own profile it opens without one.
        /// </summary>
        private void ShowSendGiftWizard()
        {
            if (mShownNucleusID != mSignedInProfileID)
            {
                Responder.Instance.OnlineGiftingWizardModel.LaunchWizard(mShownNucleusID);
            }
            else
            {
                Responder.Instance.OnlineGiftingWizardModel.LaunchWizard();
            }
        }

        private void OnFriendResponseClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (OnlineFeatures.IsConnectedToInternet() == true)
            {
                Simulator.AddObject(new OneShotFunctionTask(ShowFriendResponseDialog));
            }
            else
            {
                ShowConnectionError();
            }
        }

        /// <summary>
        /// A received request gets accept, reject and cancel. Cancel does nothing, and the other
        /// two update the friendship and rerun Init. A re-verify instead asks to send an invite,
        /// and the response button and the parent dialog's scan-lines window stay disabled until
        /// InviteFinished.
        /// </summary>
        private void ShowFriendResponseDialog()
        {
            ILocalizationModel localModel = Responder.Instance.LocalizationModel;
            CRFRIENDSTATUS status = Friends.GetFriendStatusID(mShownNucleusID);
            if (status == CRFRIENDSTATUS.kCRFriendStatusReceivedVerification)
            {
                string bodyText = localModel.LocalizeString("UI/Caption/SocialFeatures:AcceptRejectBody");
                string acceptText = localModel.LocalizeString("UI/Caption/SocialFeatures:AcceptRejectAcceptOption");
                string rejectText = localModel.LocalizeString("UI/Caption/SocialFeatures:AcceptRejectRejectOption");
                string cancelText = localModel.LocalizeString("UI/Caption/SocialFeatures:AcceptRejectCancelOption");

                ThreeButtonDialog.ButtonPressed clickedButton = ThreeButtonDialog.Show(bodyText, acceptText, rejectText, cancelText);
                switch (clickedButton)
                {
                    case ThreeButtonDialog.ButtonPressed.FirstButton:
                        {
                            Friends.AcceptFriendInvite(mShownNucleusID);
                            Init();
                            break;
                        }
                    case ThreeButtonDialog.ButtonPressed.SecondButton:
                        {
                            Friends.RejectFriendInvite(mShownNucleusID);
                            Init();
                            break;
                        }
                }
            }
            else if (status == CRFRIENDSTATUS.kCRFriendStatusReceivedReVerify)
            {
                if (AcceptCancelDialog.Show(localModel.LocalizeString("UI/Caption/SocialFeatures:AddFriendConfirm")) == true)
                {
                    Responder.Instance.ConnectedDialogModel.InviteToBeFriend(mShownNucleusID, InviteFinished);
                    mInviteProcessing = true;
                    mFriendResponseButton.Enabled = false;
                    WindowBase scanWindow = Parent.GetChildByID((uint)ModalDialog.ControlIDs.ModalDialogScanLines, true);
                    scanWindow.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Undoes the locks set when the invite was sent and reruns Init for the new status. It
        /// needs the same parent scan-lines window to exist.
        /// </summary>
        private void InviteFinished()
        {
            WindowBase scanWindow = Parent.GetChildByID((uint)ModalDialog.ControlIDs.ModalDialogScanLines, true);
            scanWindow.Enabled = true;
            mInviteProcessing = false;
            mFriendResponseButton.Enabled = true;
            Init();
        }

        /// <summary>
        /// The count shown is the stored count plus one, set before LikePost, so 4 likes display as
        /// 5 at once. Disabling the button stops a second like from this page.
        /// </summary>
        private void OnLikePostClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (OnlineFeatures.IsConnectedToInternet() == true)
            {
                Text numLikesText = sender.Parent.GetChildByID((uint)ControlIDs.NumLikesText, true) as Text;
                numLikesText.Caption = InGameWallController.LocalizeLikeText(Wall.GetNumberOfLikes(mShownNucleusID, (long)sender.Tag) + 1);

                Wall.LikePost(mShownNucleusID, (long)sender.Tag);
                sender.Enabled = false;


            }
            else
            {
                ShowConnectionError();
            }

        }

        /// <summary>
        /// Same as liking a post, using the post and comment id pair stored in the Tag.
        /// </summary>
        private void OnLikeCommentClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (OnlineFeatures.IsConnectedToInternet() == true)
            {
                KeyValuePair<long, long> keys = (KeyValuePair<long, long>)sender.Tag;

                Text numLikesText = sender.Parent.GetChildByID((uint)ControlIDs.NumLikesText, true) as Text;
                numLikesText.Caption = InGameWallController.LocalizeLikeText(Wall.GetNumberOfCommentLikes(mShownNucleusID, keys.Key, keys.Value) + 1);

                Wall.LikeComment(mShownNucleusID, keys.Key, keys.Value);
                sender.Enabled = false;

            }
            else
            {
                ShowConnectionError();
            }

        }

        private void OnShareMemoriesClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (OnlineFeatures.IsConnectedToInternet() == true)
            {
                Simulator.AddObject(new OneShotFunctionTask(ScrapbookDialog.Show));

            }
            else
            {
                ShowConnectionError();
            }
        }

        /// <summary>
        /// The viewer's own post gets a confirm-and-delete task. Anyone else's opens the report
        /// form with the post id and author name.
        /// </summary>
        private void OnDeletePostClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (OnlineFeatures.IsConnectedToInternet() == true)
            {
                long id = (long)sender.Tag;
                if (Wall.GetWallPostNucleusID(mShownNucleusID, id) == mSignedInProfileID)
                {
                    Simulator.AddObject(new OneShotFunctionWithParams(DeletePostAfterConfirm, id));
                    
                }
                else 
                {
                    string author = Wall.GetWallPostAuthor(mShownNucleusID, id);

                    KeyValuePair<long, string> temp = new KeyValuePair<long,string>(id, author);

                    Simulator.AddObject(new OneShotFunctionWithParams(InGameWallController.ShowFlagPostFormInBrowser, temp));
                }

            }
            else
            {
                ShowConnectionError();
            }
        }

        /// <summary>
        /// Decides from the profile owner, not from the post author. When the owner is a friend and
        /// not the viewer, the wizard opens with the owner as recipient; otherwise it opens with no
        /// recipient.
        /// </summary>
        private void SendGiftFromPost(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Function temp = null;

            CRFRIENDSTATUS status = Friends.GetFriendStatusID(mShownNucleusID);

            if (status != CRFRIENDSTATUS.kCRFriendStatusIsFriend ||
                mShownNucleusID == Accounts.GetID())
            {
                Simulator.AddObject(new OneShotFunctionTask(Responder.Instance.OnlineGiftingWizardModel.LaunchWizard));
            }
            else
            {
                if (temp == null)
                {
                    temp = delegate()
                    {
                        Responder.Instance.OnlineGiftingWizardModel.LaunchWizard(mShownNucleusID);
                    };
                }

                Simulator.AddObject(new OneShotFunctionTask(temp));
            }
        }

        /// <summary>
        /// The viewer's own comment gets a confirm-and-delete task with the id pair. Anyone else's
        /// opens the comment report form with the comment id and author.
        /// </summary>
        private void OnDeleteCommentClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (OnlineFeatures.IsConnectedToInternet() == true)
            {
                KeyValuePair<long, long> keys = (KeyValuePair<long, long>)sender.Tag;

                if (Wall.GetCommentNucleusID(mShownNucleusID, keys.Key, keys.Value) == mSignedInProfileID)
                {
                    Simulator.AddObject(new OneShotFunctionWithParams(DeleteCommentAfterConfirm, sender.Tag));
                   
                }
                else
                {
                    string author = Wall.GetCommentAuthor(mShownNucleusID, keys.Key, keys.Value);

                    KeyValuePair<long, string> temp = new KeyValuePair<long, string>(keys.Value, author);

                    Simulator.AddObject(new OneShotFunctionWithParams(InGameWallController.ShowFlagCommentFormInBrowser, temp));
                }

            }
            else
            {
                ShowConnectionError();
            }

        }

        /// <summary>
        /// The param is the boxed long post id from OnDeletePostClicked. After a Yes, the post is
        /// deleted and a forced rebuild removes its thread.
        /// </summary>
        private void DeletePostAfterConfirm(object param)
        {
            long id = Convert.ToInt64(param);

            if (TwoButtonDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/InGameWall:DeletePostConfirm"),
                Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:Yes"), 
                Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:No")) == true)
            {
                Wall.DeletePost(mShownNucleusID, id);

                UpdateWallWithNoRequest(true);
            }
        }

        /// <summary>
        /// The param is the post and comment id pair from the comment's delete button Tag. After a
        /// Yes, the comment is deleted and the wall is rebuilt.
        /// </summary>
        private void DeleteCommentAfterConfirm(object param)
        {
            KeyValuePair<long, long> keys = (KeyValuePair<long, long>)param;
            if (TwoButtonDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/InGameWall:DeleteCommentConfirm"),
                Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:Yes"),
                Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:No")) == true)
            {
                Wall.DeleteComment(mShownNucleusID, keys.Key, keys.Value);

                UpdateWallWithNoRequest(true);
            }

        }


        /// <summary>
        /// Acts only when the button holds a memory key and the mouse event landed on the thumbnail
        /// itself. The snapshot dialog then opens on a simulator task with that key.
        /// </summary>
        private void OnMemoryClicked(WindowBase sender, UIMouseEventArgs evertArgs)
        {
            Function temp = null;

            if (OnlineFeatures.IsConnectedToInternet() == true)
            {
                if (sender.Tag != null && 
                    evertArgs.DestinationWindow.ID == (uint)ControlIDs.MemoryThumbnail)
                {
                    if(temp == null)
                    {
                        temp = delegate()
                        {
                            LifeEventSnapshotDialog.Show((ResourceKey)sender.Tag);
                        };
                    }

                    Simulator.AddObject(new OneShotFunctionTask(temp));
                }
            }
            else
            {
                ShowConnectionError();
            }
        }

        /// <summary>
        /// Keeps the status post button enabled exactly while the status box holds text.
        /// </summary>
        private void OnUpdateStatusTextChange(WindowBase sender, UITextChangeEventArgs eventArgs)
        {
            if (string.IsNullOrEmpty(mStatusUpdate.Caption) == false)
            {
                mStatusUpdatePost.Enabled = true;
            }
            else
            {
                mStatusUpdatePost.Enabled = false;
            }
        }

        /// <summary>
        /// Finds the send button next to the comment box that changed and enables it only while
        /// that box holds text.
        /// </summary>
        private void OnAddCommentTextChanged(WindowBase sender, UITextChangeEventArgs eventArgs)
        {
            TextEdit temp = sender as TextEdit;
            Button commentButton = sender.Parent.GetChildByID((uint)ControlIDs.PostCommentButton, true) as Button;

            if (string.IsNullOrEmpty(temp.Caption) == false)
            {
                commentButton.Enabled = true;
            }
            else
            {
                commentButton.Enabled = false;
            }
        }

        /// <summary>
        /// Boxes the flag into BuildWall's object parameter. True forces a full rebuild; false
        /// rebuilds only when the post count or avatar changed and otherwise refreshes in place.
        /// </summary>
        private void UpdateWallWithNoRequest(bool forceUpdate)
        {
            BuildWall(forceUpdate);
        }

        /// <summary>
        /// Looks up the post type behind the clicked button's post id. Missing-sim invites go to
        /// VerifySend, invites and visits go to VerifyHost, and every other type is ignored.
        /// </summary>
        private void OnAcceptJobClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (OnlineFeatures.IsConnectedToInternet() == false)
            {
                ShowConnectionError();
                return;
            }

            //Detect what type of contract this is and call the approbate function for it.
            CROSSROADSWALLPOSTTYPE type = (CROSSROADSWALLPOSTTYPE)(uint)Wall.GetWallPostType(mShownNucleusID, (long)sender.Tag);

            switch (type)
            {
                case CROSSROADSWALLPOSTTYPE.kPostHTMissingSimInvite:
                    {
                        Simulator.AddObject(new OneShotFunctionWithParams(VerifySend, sender.Tag));
                        break;
                    }
                case CROSSROADSWALLPOSTTYPE.kPostHTInvite:
                    {
                        Simulator.AddObject(new OneShotFunctionWithParams(VerifyHost, sender.Tag));
                        break;
                    }
                case CROSSROADSWALLPOSTTYPE.kPostHTVisit:
                    {
                        Simulator.AddObject(new OneShotFunctionWithParams(VerifyHost, sender.Tag));
                        break;
                    };
                case CROSSROADSWALLPOSTTYPE.kPostHTStart:
                default:
                    {
                        //Un-supported
                        break;
                    };
            }
        }

        /// <summary>
        /// Each passport check can stop the flow before the host prompt appears. Accepting calls
        /// the parent wall's OnTriggerCancel; declining runs Update to refresh the page.
        /// </summary>
        private void VerifyHost(object param)
        {
            if (Responder.Instance.PassportModel.VerifyNotSameSave(Convert.ToInt64(param)) == false)
            {
                return;
            }

            if (Responder.Instance.PassportModel.VerifyUserIsInOwnWorld() == false)
            {
                return;
            }

            if(Responder.Instance.PassportModel.VerifyUserHasLotType(Convert.ToInt64(param)) == false)
            {
                return;
            }

            if (Responder.Instance.PassportModel.AcceptHostSimYesNoPopup(Convert.ToInt64(param)) == true)
            {
                mParentWall.OnTriggerCancel();
            }
            else
            {
                Update();
            }
        }

        /// <summary>
        /// Needs an open send slot first, then asks about sending with the post's author id.
        /// Accepting calls the parent wall's OnTriggerCancel.
        /// </summary>
        private void VerifySend(object param)
        {
            if (Responder.Instance.PassportModel.VerifyUserHasOpenSendSlot() == false)
            {
                return;
            }

            long id = Wall.GetWallPostNucleusID(mShownNucleusID, Convert.ToInt64(param));

            if (Responder.Instance.PassportModel.AcceptSendSimYesNoPopup(Convert.ToInt64(param), id) == true)
            {
                mParentWall.OnTriggerCancel();
            }
        }

        private void OnDeclineJobClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (OnlineFeatures.IsConnectedToInternet() == true)
            {
                Simulator.AddObject(new OneShotFunctionWithParams(VerifyDecline, sender));
            }
            else
            {
                ShowConnectionError();
            }
        }

        /// <summary>
        /// The param is the decline button. After a Yes, the invite named by its Tag is rejected,
        /// both buttons are disabled, and the wall refreshes without forcing a rebuild.
        /// </summary>
        private void VerifyDecline(object sender)
        {
            WindowBase temp = sender as WindowBase;

            string bodyText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:ConfirmDecline");
            string firstButtonText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:Yes");
            string backButtonText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:no");

            if(TwoButtonDialog.Show(bodyText,firstButtonText,backButtonText))
            {
                Passport.RejectPassportInvite(Convert.ToInt64(temp.Tag));

                temp.Enabled = false;
                Button acceptButton = temp.Parent.GetChildByID((uint)ControlIDs.AcceptJob,true) as Button;
                acceptButton.Enabled = false;

                UpdateWallWithNoRequest(false);
            }
        }

        /// <summary>
        /// Accepts the gift named by the button Tag without a connection check. The unforced
        /// refresh rebuilds only if the post count or avatar changed.
        /// </summary>
        private void OnAcceptGiftClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Responder.Instance.OnlineGiftingModel.AcceptGift((long)sender.Tag);
            UpdateWallWithNoRequest(false);
        }

        /// <summary>
        /// Declines the gift named by the button Tag, then refreshes the same way as accepting.
        /// </summary>
        private void OnDeclineGiftClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Responder.Instance.OnlineGiftingModel.DeclineGift((long)sender.Tag);
            UpdateWallWithNoRequest(false);
        }

        private void ShareClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (OnlineFeatures.IsConnectedToInternet() == true)
            {
                Simulator.AddObject(new OneShotFunctionWithParams(ShowShareDialog, sender.Tag));
            }
            else
            {
                ShowConnectionError();
            }
        }

        /// <summary>
        /// Selecting no network does nothing. Otherwise the viewer's basic profile is refreshed
        /// first. Exactly Facebook or exactly Twitter shares to that one network, and any other
        /// selection shares to both, with ShareComplete reporting the result.
        /// </summary>
        private void ShowShareDialog(object param)
        {
            string shareMessage = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:SharePrompt");

            ShareToSocialNetwork.SocialNetworkFlags shareFlags = ShareToSocialNetwork.Show(shareMessage);

            if (shareFlags != ShareToSocialNetwork.SocialNetworkFlags.NoNetworksSelected)
            {
                Profile.RefreshProfile(Accounts.GetID(), CRREQTYPE.kRequestTypeBasic, CRREQTYPE.kRequestTypeBasic);

                if (shareFlags == ShareToSocialNetwork.SocialNetworkFlags.FacebookSelected || shareFlags == ShareToSocialNetwork.SocialNetworkFlags.TwitterSelected)
                {
                    if (shareFlags == ShareToSocialNetwork.SocialNetworkFlags.FacebookSelected)
                    {
                        Responder.Instance.ConnectedDialogModel.SharePostToSingleNetwork((long)param, CRSOCIALNETWORKS.kFacebook, ShareComplete);
                    }
                    else
                    {
                        Responder.Instance.ConnectedDialogModel.SharePostToSingleNetwork((long)param, CRSOCIALNETWORKS.kTwitter, ShareComplete);
                    }
                }
                else
                {
                    Responder.Instance.ConnectedDialogModel.SharePostToBothNetworks((long)param, ShareComplete);
                }
            }
        }

        /// <summary>
        /// The result pair holds a status in Key, where 0 means success, and network bits in Value,
        /// where 1 is Facebook and 2 is Twitter. A Value of 3 lists both names on separate lines in
        /// the success message; any nonzero Key shows the failure message.
        /// </summary>
        private void ShareComplete(object param)
        {
            KeyValuePair<uint, long> share = (KeyValuePair<uint, long>)param;

            if (share.Key == 0)
            {
                string successfulInfo = "";
                if ((share.Value & 1) != 0)
                {
                    successfulInfo += Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/InGameWall/SocialNetwork:Facebook");
                    if ((share.Value & 2) != 0)
                    {
                        successfulInfo += "\n";
                    }
                }
                if ((share.Value & 2) != 0)
                {
                    successfulInfo += Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/InGameWall/SocialNetwork:Twitter");
                }

                SimpleMessageDialog.Show("", Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/InGameWall/SocialNetwork:ShareSuccess", successfulInfo), ModalDialog.PauseMode.PauseTask);
            }
            else
            {
                SimpleMessageDialog.Show("", Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/InGameWall/SocialNetwork:ShareFailed"), ModalDialog.PauseMode.PauseTask);
            }
        }
    }
}
