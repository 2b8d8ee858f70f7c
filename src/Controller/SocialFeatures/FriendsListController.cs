/*
 * Runs a friends-list window that adds a status filter, a sort-direction toggle, multi-page jump
 * buttons, a gift button and invite handling to the paging grid of CrossroadsFriendsWindowBase.
 * Init sets the search type and then wires the sort controls, and the page-button setup wires the
 * jump and gift buttons. A filter change or page jump stores the new state in mFilterType,
 * mSearchType, mSortType and mCurrentPage, then queues RefreshFriends as a simulator task.
 * RefreshFriends turns the paging state into the enabled and visible state of the extra controls.
 * Dialogs and the gifting wizard are queued as OneShotFunctionTask objects rather than run inside
 * the click handler.
 */
using System.Collections.Generic;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using System;
using Sims3.UI.CAS;
using Sims3.UI.Controller.SocialFeatures;

namespace Sims3.UI.Controller.SocialFeatures
{
    public class FriendsListController : CrossroadsFriendsWindowBase, ITooltippable
    {
        #region Tunables
        /// <summary>
        /// The four tooltip tunables below feed UseDefaultTiming, which copies the other three into
        /// the timing values only while this flag is false.
        /// </summary>
        [Tunable]
        [TunableComment("Set to false if Buy Controller is going to use these tunable values.")]
        static bool kToolTip_Use_ToolTipManager_Defaults = true;

        [Tunable]
        [TunableComment("Time before tooltip show up.")]
        static float kToolTip_BuyController_StartTime = 1.5f;

        [Tunable]
        [TunableComment("Timeout time, when tooltip will go away. Set to -1 if tooltip should always display when on")]
        static float kToolTip_BuyController_TimeoutTime = 15.0f;

        [Tunable]
        [TunableComment("Transition Time when to use start time after rolling off another tooltip item. Set to -1 if transition time will use Tooltip Manager Default")]
        static float kToolTip_BuyController_TransitionTime = -1f;

        [Tunable, TunableComment("Zoom Tick amount.")]
        internal static int kZoomIncrement = 10;

        [Tunable, TunableComment("Pitch Tick amount.")]
        internal static int kPitchIncrement = 10;

        [Tunable, TunableComment("Yaw Tick amount.")]
        internal static int kYawIncrement = 45;

        [Tunable, TunableComment("Time to determine a click (in seconds).")]
        internal static float kClickTime = 0.3f;

        [Tunable, TunableComment("Camera Lerp time on click (in seconds)")]
        internal static float kLerpTime = 0.5f;

        /// <summary>
        /// Used both to enable the jump buttons in RefreshFriends and to move mCurrentPage in the
        /// two jump click handlers.
        /// </summary>
        [Tunable, TunableComment("Number of pages to jump at a time.")]
        internal static int kNumPagesToSkip = 10;
        #endregion
        
        #region Window Controls
        /// <summary>
        /// Window control IDs looked up with GetChildByID; the ControlId overrides below hand many
        /// of them to the base class.
        /// </summary>
        enum ControlIDs : uint
        {
            //Grid
            FriendGrid = 0xC788C60u,

            //Sorting Combo box
            SortComboBox = 0xC2BE3C0u,

            //The find and import friends button.
            FindFriendButton = 0xC2EC0E1u,

            //Button for returning to the friends list view once button is in other grid state
            ReturnToFriendsButton = 0xC36B9A0u,

            //Ids for each friend card
            FriendImage = 0xC217BF0u,
            FriendName = 0xC217C20u,

            //Id for the forward and back buttons for the pages.
            PageNumbers = 0xC217C40u,

            //Ids for the list windows that show each friends particular badges and entitlements
            BadgeList = 0xC36C3C0u,

            EntitlementList = 0xC368D40u,

            PageBackSingle = 0xC788BD2u,

            PageBackTunable = 0xC788BD1u,

            PageBackBeginning = 0xC788BD0u,

            PageForwardSingle = 0xC788BD3u,

            PageForwardTunable = 0xC788BD4u,

            PageForwardEnd = 0xC788BD5u,

            SortDirectionButton = 0xCC8D130u,

            FriendTitleText = 0xCE49F80u,

            GiveGiftButton = 0xD75AFB0u
        }

        /// <summary>
        /// The sort combo box is filled in the value order of this enum, and OnSortFilterChanged
        /// casts the selected index straight back to it. Values must therefore stay 0, 1, 2, 3 in
        /// the same order as the combo entries.
        /// </summary>
        public enum FriendFilterTypes
        {
            Filter_Accepted = 0x0,
            Filter_Pending = 0x1,
            Filter_Blocked = 0x2,
            Filter_RecentActivity = 0x3,
        };

        #endregion

        #region Consts and Variables

        /// <summary>
        /// Page size used for the grid and for request offsets: page 2 starts at offset 2 * 20 = 40
        /// and asks for 20 friends.
        /// </summary>
        const uint MAX_FRIENDS_PER_PAGE = 20;

        public const uint MAX_FRIENDS_PER_SEARCH = 100;
        #region Window Controls

        protected override uint MaxFriendsPerPage
        {
            get { return MAX_FRIENDS_PER_PAGE; }
        }

        public override uint MaxFriendsPerSearch
        {
            get { return MAX_FRIENDS_PER_SEARCH; }
        }
        private Button mPageForwardTunable;

        private Button mPageBackTunable;
        // The sort direction button
        private Button mSortDirectionButton;

        private ComboBox mSortOptions;

        /// <summary>
        /// The last filter chosen; SetSearchAndSort turns it into mSearchType and mSortType.
        /// </summary>
        private FriendFilterTypes mFilterType;
        private List<string> mSortIDs;
        #endregion

        #region CrossroadsFriendsWindowBase

        /// <summary>
        /// SortType and SearchType return the fields that SetSearchAndSort writes, so the base
        /// class sees whatever filter was chosen last.
        /// </summary>
        protected override CRFRIENDSEARCH_SORT_FILTER SortType
        {
            get { return mSortType; }
        }

        protected override CRFRIENDSTATUS_SEARCH SearchType
        {
            get { return mSearchType; }
        }
        private CRFRIENDSEARCH_SORT_FILTER mSortType;
        private CRFRIENDSTATUS_SEARCH mSearchType;

        /// <summary>
        /// These overrides map the base class's generic control slots to this layout's IDs.
        /// </summary>
        protected override uint ControlIdPageBackSingle
        {
            get { return (uint)ControlIDs.PageBackSingle; }
        }

        protected override uint ControlIdPageBackBeginning
        {
            get { return (uint)ControlIDs.PageBackBeginning; }
        }

        protected override uint ControlIdPageForwardSingle
        {
            get { return (uint)ControlIDs.PageForwardSingle; }
        }

        protected override uint ControlIdPageForwardEnd
        {
            get { return (uint)ControlIDs.PageForwardEnd; }
        }

        protected override uint ControlIdFriendTitleText
        {
            get { return (uint)ControlIDs.FriendTitleText; }
        }

        protected override uint ControlIdPageNumbers
        {
            get { return (uint)ControlIDs.PageNumbers; }
        }

        protected override uint ControlIdReturnToFriendsButton
        {
            get { return (uint)ControlIDs.ReturnToFriendsButton; }
        }

        protected override uint ControlIdFindFriendButton
        {
            get { return (uint)ControlIDs.FindFriendButton; }
        }

        protected override uint ControlIdFriendName
        {
            get { return (uint)ControlIDs.FriendName; }
        }

        protected override uint ControlIdFriendImage
        {
            get { return (uint)ControlIDs.FriendImage; }
        }

        protected override uint ControlIdFriendGrid
        {
            get { return (uint)ControlIDs.FriendGrid; }
        }
        #endregion

        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// The window starts hidden.
        /// </summary>
        public FriendsListController(uint winHandle, long nucleusId, FriendClickedCallback callback)
            : base(winHandle, nucleusId, callback)
        {
            Visible = false;
        }

        #endregion

        #region CrossroadsFriendsWindowBase

        /// <summary>
        /// The search type is set to Accepted before base.Init runs. mSortType keeps its default
        /// value until a filter is applied, and the sort controls are wired only after the base
        /// setup.
        /// </summary>
        public override void Init()
        {
            mSearchType = CRFRIENDSTATUS_SEARCH.CRFRIENDSTATUS_SEARCH_ACCEPTED;

            base.Init();
            SetupSortIDs();

        }

        /// <summary>
        /// Fills the combo box with one localized caption per filter, keyed "UI/Caption/Passport:"
        /// plus the enum name, so combo index equals filter value. When mNucleusId is not the
        /// signed-in account's ID (another user's list), the filter and sort-direction controls are
        /// hidden.
        /// </summary>
        private void SetupSortIDs()
        {
            mSortDirectionButton = GetChildByID((uint)ControlIDs.SortDirectionButton, true) as Button;
            mSortDirectionButton.Click += OnSortDirectionButtonClicked;

            mSortIDs = new List<string>();

            mSortOptions = GetChildByID((uint)ControlIDs.SortComboBox, true) as ComboBox;
            foreach (FriendFilterTypes filter in Enum.GetValues(typeof(FriendFilterTypes)))
            {
                mSortOptions.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/Passport:" + filter.ToString()));
            }
            mSortOptions.SelectionChange += OnSortFilterChanged;

            if (mNucleusId != Sims3.SimIFace.SocialFeatures.Accounts.GetID())
            {
                mSortOptions.Visible = false;
                mSortDirectionButton.Visible = false;
            }
        }

        /// <summary>
        /// Runs the base page-button setup first, then wires the two multi-page jump buttons and
        /// the gift button. The layout must contain all three, because each as-cast result is used
        /// without a null check.
        /// </summary>
        protected override void SetupPageButtons()
        {
            base.SetupPageButtons();
            mPageForwardTunable = GetChildByID((uint)ControlIDs.PageForwardTunable, true) as Button;
            mPageForwardTunable.Click += OnPageForwardTunableClick;

            mPageBackTunable = GetChildByID((uint)ControlIDs.PageBackTunable, true) as Button;
            mPageBackTunable.Click += OnPageBackTunableClick;

            Button giftButton = GetChildByID((uint)ControlIDs.GiveGiftButton, true) as Button;
            giftButton.Click += OnGiftButtonClicked;
        }

        /// <summary>
        /// Launches the online gifting wizard as a queued simulator task instead of from inside the
        /// click event.
        /// </summary>
        private void OnGiftButtonClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(Responder.Instance.OnlineGiftingWizardModel.LaunchWizard));
        }

        /// <summary>
        /// After the base refresh, the sort controls are hidden in the UserSearch grid state. They
        /// are shown again only for the account's own list; for another user's list they keep their
        /// current visibility.
        /// </summary>
        public override void RefreshFriends(object result)
        {
            base.RefreshFriends(result);

            if (mGridState == FriendGridState.UserSearch)
            {
                mSortDirectionButton.Visible = false;
            }
            else if (mNucleusId == Sims3.SimIFace.SocialFeatures.Accounts.GetID())
            {
                mSortDirectionButton.Visible = true;
            }

            // The forward jump is enabled only when a full skip fits. With page 0 of 15 and a skip
            // of 10, nextPage + 10 = 11 <= 15, so it is enabled; with 5 pages, 11 > 5, so it is
            // disabled. On the last page nextPage >= mNumPages disables it.
            int nextPage = mCurrentPage + 1;
            if (nextPage >= mNumPages)
            {
                mPageForwardTunable.Enabled = false;
            }
            else if (nextPage + kNumPagesToSkip <= mNumPages)
            {
                mPageForwardTunable.Enabled = true;
            }
            else
            {
                mPageForwardTunable.Enabled = false;
            }

            // The back jump needs at least kNumPagesToSkip pages behind the current one. Page 12
            // gives 12 - 10 = 2 >= 0, so it is enabled; page 5 gives -5, so it is disabled.
            if (mCurrentPage == 0)
            {
                mPageBackTunable.Enabled = false;
            }
            else if (mCurrentPage - kNumPagesToSkip >= 0)
            {
                mPageBackTunable.Enabled = true;
            }
            else
            {
                mPageBackTunable.Enabled = false;
            }

            if (mGridState == FriendGridState.UserSearch)
            {
                mSortOptions.Visible = false;
            }
            else if (mNucleusId == Sims3.SimIFace.SocialFeatures.Accounts.GetID())
            {
                mSortOptions.Visible = true;
            }
        }

        /// <summary>
        /// A friend whose status is Invited gets the accept/reject dialog, queued as a task. Any
        /// other status passes the friend ID to the click callback.
        /// </summary>
        protected override void OnFriendClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            CRFRIENDSTATUS status = Sims3.SimIFace.SocialFeatures.Friends.GetFriendStatusID(((CrossroadsFriendObject)sender.Tag).FriendID);
            if (status == CRFRIENDSTATUS.CRFRIENDSTATUS_INVITED)
            {
                Function del = null;
                if (del == null)
                {
                    del = () =>
                    {
                        ShowFriendResponseDialog(((CrossroadsFriendObject)sender.Tag).FriendID);
                    };
                }

                Simulator.AddObject(new OneShotFunctionTask(del));

            }
            else
            {
                mFriendClickedCallback(((CrossroadsFriendObject) sender.Tag).FriendID);
            }
        }

        protected override void OnSearchFriendsClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(ShowSearchDialog));
        }

        /// <summary>
        /// mCurrentPage is zero-based but shown one-based: page 0 of 3 reads "1 / 3". With no pages
        /// the caption is "0 / 0" rather than "1 / 0".
        /// </summary>
        protected override void UpdatePageNumber()
        {
            Text pageNum = GetChildByID((uint)ControlIDs.PageNumbers, true) as Text;

            if (pageNum != null)
            {
                if (mNumPages > 0)
                {
                    string value = (mCurrentPage + 1) + " / " + mNumPages;
                    pageNum.Caption = value;
                }
                else
                {
                    string value = 0 + " / " + 0;
                    pageNum.Caption = value;
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Flips the current sort direction through the base's SetSortDirection.
        /// </summary>
        private void OnSortDirectionButtonClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetSortDirection(!IsAscending);
        }

        /// <summary>
        /// Clamps to the last page when a full jump would overshoot. With 20 pages, page 3 moves to
        /// 13; page 12 (12 &gt;= 20 - 10) moves to 19.
        /// </summary>
        private void OnPageForwardTunableClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mCurrentPage >= mNumPages - kNumPagesToSkip)
            {
                mCurrentPage = mNumPages - 1;
            }
            else
            {
                mCurrentPage += kNumPagesToSkip;
            }
            Simulator.AddObject(new OneShotFunctionWithParams(RefreshFriends, mNucleusId));
        }

        /// <summary>
        /// Clamps to the first page. Page 12 moves to 2; page 7 (7 - 10 &lt;= 0) moves to 0.
        /// </summary>
        private void OnPageBackTunableClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mCurrentPage - kNumPagesToSkip <= 0)
            {
                mCurrentPage = 0;
            }
            else
            {
                mCurrentPage -= kNumPagesToSkip;
            }

            Simulator.AddObject(new OneShotFunctionWithParams(RefreshFriends, mNucleusId));
        }

        /// <summary>
        /// A new filter resets to the first page before the search and sort types are rebuilt and
        /// the list is refreshed. The index cast relies on the combo order matching
        /// FriendFilterTypes.
        /// </summary>
        private void OnSortFilterChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            mFilterType = (FriendFilterTypes)eventArgs.NewIndex;
            mCurrentPage = 0;
            SetSearchAndSort();
            Simulator.AddObject(new OneShotFunctionWithParams(RefreshFriends, mNucleusId));
        }

        /// <summary>
        /// The status is checked again because this runs later as a task. ThreeButtonDialog.Show
        /// returns the chosen button, so the method waits for the user's choice. Accept and reject
        /// change the invite and then re-request the current page, e.g. page 1 asks for offset 20,
        /// count 20, with RefreshFriends as the callback. The third button opens the friend through
        /// the click callback.
        /// </summary>
        private void ShowFriendResponseDialog(long friendID)
        {
            ILocalizationModel loc = Responder.Instance.LocalizationModel;
            CRFRIENDSTATUS status = Sims3.SimIFace.SocialFeatures.Friends.GetFriendStatusID(friendID);

            if (status == CRFRIENDSTATUS.CRFRIENDSTATUS_INVITED)
            {
                string textDlg = loc.LocalizeString("UI/Caption/SocialFeatures:AcceptRejectBody");
                string yesButText = loc.LocalizeString("UI/Caption/SocialFeatures:AcceptRejectAcceptOption");
                string noButText = loc.LocalizeString("UI/Caption/SocialFeatures:AcceptRejectRejectOption");
                string viewProfileText = loc.LocalizeString("Ui/Caption/SocialFeatures/Friends:ViewProfile");
                ThreeButtonDialog.ButtonPressed pressed = ThreeButtonDialog.Show(textDlg, yesButText, noButText, viewProfileText);

                switch (pressed)
                {
                    case ThreeButtonDialog.ButtonPressed.FirstButton:
                        Sims3.SimIFace.SocialFeatures.Friends.AcceptFriendInvite(friendID);
                        string confirmText = loc.LocalizeString("Ui/Caption/SocialFeatures/Friends:FriendAdded");
                        string okayText = loc.LocalizeString("Ui/Caption/SocialFeatures/Friends:ViewProfile");
                        string viewProfileText2 = loc.LocalizeString("Ui/Caption/Global:Ok");
                        // A true result reloads the current page. A false result opens the newly
                        // added friend through the click callback.
                        if (TwoButtonDialog.Show(confirmText, viewProfileText2, okayText))
                        {
                            Responder.Instance.ConnectedDialogModel.RequestFriendsList(mNucleusId, (uint)(mCurrentPage * MAX_FRIENDS_PER_PAGE),
                                (uint)MAX_FRIENDS_PER_PAGE, mSearchType, mSortType, this.IsAscending, RefreshFriends);
                        }
                        else
                        {
                            mFriendClickedCallback(friendID);
                        }
                        break;
                    case ThreeButtonDialog.ButtonPressed.SecondButton:
                        Sims3.SimIFace.SocialFeatures.Friends.RejectFriendInvite(friendID);
                        Responder.Instance.ConnectedDialogModel.RequestFriendsList(mNucleusId, (uint)(mCurrentPage * MAX_FRIENDS_PER_PAGE),
                            (uint)MAX_FRIENDS_PER_PAGE, mSearchType, mSortType, this.IsAscending, RefreshFriends);
                        break;
                    case ThreeButtonDialog.ButtonPressed.ThirdButton:
                        mFriendClickedCallback(friendID);
                        break;
                }
            }
        }

        /// <summary>
        /// Search results are delivered to FriendSearchResultsReady.
        /// </summary>
        public void ShowSearchDialog()
        {
            FriendSearchDialog.Show(FriendSearchResultsReady);
        }
        #endregion

        /// <summary>
        /// Selects the combo entry by finding the same localized caption that SetupSortIDs added,
        /// then rebuilds the search and sort types. Unlike OnSortFilterChanged, it neither resets
        /// the page nor queues a refresh.
        /// </summary>
        public void SetSearchFilter(FriendFilterTypes filter)
        {
            mSortOptions.CurrentSelection = (uint)mSortOptions.ValueList.IndexOf(Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/Passport:" + filter.ToString()));
            mFilterType = filter;
            SetSearchAndSort();
        }

        /// <summary>
        /// Maps the filter to a friend-status search; all four filters use alphabetical sort. A
        /// value outside the enum, such as a combo index of 4, throws ArgumentOutOfRangeException.
        /// </summary>
        private void SetSearchAndSort()
        {
            switch (mFilterType)
            {
                case FriendFilterTypes.Filter_Accepted:
                    mSearchType = CRFRIENDSTATUS_SEARCH.CRFRIENDSTATUS_SEARCH_ACCEPTED;
                    mSortType = CRFRIENDSEARCH_SORT_FILTER.CRFRIENDSORT_ALPHABETICAL_ON;
                    break;
                case FriendFilterTypes.Filter_Pending:
                    mSearchType = CRFRIENDSTATUS_SEARCH.CRFRIENDSTATUS_SEARCH_INVITED;
                    mSortType = CRFRIENDSEARCH_SORT_FILTER.CRFRIENDSORT_ALPHABETICAL_ON;
                    break;
                case FriendFilterTypes.Filter_Blocked:
                    mSearchType = CRFRIENDSTATUS_SEARCH.CRFRIENDSTATUS_SEARCH_BLOCKED;
                    mSortType = CRFRIENDSEARCH_SORT_FILTER.CRFRIENDSORT_ALPHABETICAL_ON;
                    break;
                case FriendFilterTypes.Filter_RecentActivity:
                    mSearchType = CRFRIENDSTATUS_SEARCH.CRFRIENDSTATUS_SEARCH_RECENT_ACTIVITY; //these sort for recent activity
                    mSortType = CRFRIENDSEARCH_SORT_FILTER.CRFRIENDSORT_ALPHABETICAL_ON; //these sort for recent activity
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #region ITooltippable

        /// <summary>
        /// Builds a tooltip from the "FriendCard" layout and fills the name and bio captions.
        /// </summary>
        public class FriendCardTooltip : Tooltip
        {
            const string kLayoutName = "FriendCard";
            const int kTooltipWinExportID = 1;
            const int BOTTOM_GUTTER = -30;
            const int SIDE_BOTTOM_GUTTER = 30;

            enum TooltipControlIDs : uint
            {
                FriendNameTooltip = 0xC296310u,
                FriendBioTooltip = 0xC296330u,
                FriendGamesItemGridTooltip = 0xC296420u,
                FriendBadgesItemGridTooltip = 0xC296460u
            }

            public FriendCardTooltip(CrossroadsFriendObject friend, Vector2 position)
                : base(kLayoutName, kTooltipWinExportID)
			{
                Text friendName = mTooltipWindow.GetChildByID((uint)TooltipControlIDs.FriendNameTooltip, true) as Text;
                friendName.Caption = friend.FriendName;

                Text friendBio = mTooltipWindow.GetChildByID((uint)TooltipControlIDs.FriendBioTooltip, true) as Text;
                friendBio.Caption = friend.FriendBio;

                SetupBadges(friend);
                SetupEntitlements(friend);

                // Auto-sizing comes after the captions are set, so the text fields size to the
                // friend's actual name and bio.
                friendName.AutoSize(true);
                friendBio.AutoSize(true);

                mTooltipWindow.Position = position;
    	    }

            private void SetupBadges(CrossroadsFriendObject friend)
            {
            }

            private void SetupEntitlements(CrossroadsFriendObject friend)
            {
            }
        }

        /// <summary>
        /// Returns zero for every mouse position and window.
        /// </summary>
        ulong ITooltippable.ShouldShowTooltip(Vector2 mousePosition, WindowBase mousedOverWindow)
        {
            return 0UL;
        }
        
        /// <summary>
        /// Returns no tooltip for any position or window.
        /// </summary>
        Tooltip ITooltippable.CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
           return null;
		}

        public Tooltip CreateFriendCardTooltip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
        {
            if (parent.Tag == null)
                return null;

            return null;
        }

        /// <summary>
        /// Reads the tag of a default cell and forwards its top object to the HUD model only when
        /// that tag is a non-empty inventory stack.
        /// </summary>
        void ITooltippable.NotifyTooltipHidden()
        {
            ItemGridCellItem ICell = default(ItemGridCellItem);
            IInventoryItemStack Badges = ICell.mTag as IInventoryItemStack;
            if (Badges != null && Badges.Count > 0)
            {
                Responder.Instance.HudModel.NotifyTooltipHidden(Badges.TopObject);
            }
        }

        // Called for each Tooltip type once auto-display occurs.
        // return standard display timing.
        bool ITooltippable.UseDefaultTiming(ref float startTime, ref float timeoutTime, ref float transitionTime)
        {
            // Only when the manager defaults are turned off are the class tunables written into
            // the caller's timing values. The return value tells the caller which timing set
            // applies.
            if (!kToolTip_Use_ToolTipManager_Defaults)
            {
                startTime = kToolTip_BuyController_StartTime;
                timeoutTime = kToolTip_BuyController_TimeoutTime;
                transitionTime = kToolTip_BuyController_TransitionTime;
            }

            return kToolTip_Use_ToolTipManager_Defaults;
        }
        #endregion
    }
}
