/*
 * Shows one page of Crossroads friends, or of user-search results, in a fixed grid of buttons, and
 * pages through them. Subclasses supply the control ids, page size, sort and search filter, and
 * the click and page-number handling. Init finds the controls and then asks ConnectedDialogModel
 * for the first page. The data arrives through RefreshFriends, which rebuilds mFriendsData from
 * Friends.Get* calls indexed from mCurrentPage * MaxFriendsPerPage and fills each button through
 * PopulateFriend. Page buttons and search callbacks change mCurrentPage, mGridState or mNumFriends
 * and then call RefreshFriends again, often deferred through a Simulator one-shot task.
 */
using System.Collections.Generic;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.SocialFeatures;

namespace Sims3.UI.Controller.SocialFeatures
{
    /// <summary>
    /// A controller for the friend screen used in several dialogs.
    /// </summary>
    public abstract class CrossroadsFriendsWindowBase : WindowBase
    {
        /// <summary>
        /// Callback passed in at construction and kept in mFriendClickedCallback; the shown base
        /// class stores it but leaves click handling to OnFriendClicked overrides.
        /// </summary>
        public delegate void FriendClickedCallback(long nucleusId);

        /// <summary>
        /// Friends reads the friend list of mNucleusId by index and status; UserSearch reads the
        /// last user-search results by index.
        /// </summary>
        public enum FriendGridState : byte
        {
            Friends,
            UserSearch
        }

        /// <summary>
        /// Account whose friends are listed; comparing it with Accounts.GetID() decides whether the
        /// find-friend button is shown.
        /// </summary>
        protected long mNucleusId;
        /// <summary>
        /// Total entries for the current state, not just this page; it drives mNumPages and
        /// IsIndexOutOfFriendRange.
        /// </summary>
        protected uint mNumFriends = 0u;
        /// <summary>
        /// Zero-based page index; mNumPages is the rounded-up page count.
        /// </summary>
        protected int mCurrentPage = 0;
        protected int mNumPages = 0;
        /// <summary>
        /// One entry per grid slot of the current page, in the same order as mFriendsList, so slot
        /// i shows mFriendsData[i].
        /// </summary>
        protected List<CrossroadsFriendObject> mFriendsData = null;
        protected FriendGridState mGridState = FriendGridState.Friends;
        protected List<Button> mFriendsList = null;
        protected FriendClickedCallback mFriendClickedCallback = null;

        protected Button mPageBackSingle = null;
        protected Button mPageBackBeginning = null;
        protected Button mPageForwardSingle = null;
        protected Button mPageForwardEnd = null;
        protected Button mReturnToFriends = null;
        protected Button mSearchFriends = null;

        /// <summary>
        /// Number of slots per page; also the divisor for every page count, so it must be nonzero.
        /// </summary>
        protected abstract uint MaxFriendsPerPage { get; }
        public abstract uint MaxFriendsPerSearch { get; }

        /// <summary>
        /// Ids of the paging, title and search controls, looked up under this window.
        /// </summary>
        protected abstract uint ControlIdPageBackSingle { get; }
        protected abstract uint ControlIdPageBackBeginning { get; }
        protected abstract uint ControlIdPageForwardSingle { get; }
        protected abstract uint ControlIdPageForwardEnd { get; }
        protected abstract uint ControlIdFriendTitleText { get; }
        protected abstract uint ControlIdPageNumbers { get; }
        protected abstract uint ControlIdReturnToFriendsButton { get; }
        protected abstract uint ControlIdFindFriendButton { get; }

        /// <summary>
        /// Ids looked up inside each friend button, not under the window.
        /// </summary>
        protected abstract uint ControlIdFriendName { get; }
        protected abstract uint ControlIdFriendImage { get; }
        protected abstract uint ControlIdFriendGrid { get; }

        /// <summary>
        /// Passed to every friend-list request; SearchType is also mapped to a CRFRIENDSTATUS by
        /// ConvertSearchEnum for the Friends.Get* calls.
        /// </summary>
        protected abstract CRFRIENDSEARCH_SORT_FILTER SortType { get; }
        protected abstract CRFRIENDSTATUS_SEARCH SearchType { get; }

        protected bool IsAscending
        {
            get
            {
                return this.mIsAscending;
            }
        }

        /// <summary>
        /// False until SetSortDirection runs; sent with each friend-list request.
        /// </summary>
        private bool mIsAscending = false;

        /// <summary>
        /// Init is virtual and runs here, so a subclass override runs before the subclass
        /// constructor body.
        /// </summary>
        public CrossroadsFriendsWindowBase(uint winHandle, long nucleusId, FriendClickedCallback callback) : base(winHandle)
        {
            this.mNucleusId = nucleusId;
            this.mFriendClickedCallback = callback;

            Init();
        }

        /// <summary>
        /// Controls must be found before SetNumberOfFriends runs, because its request ends in
        /// RefreshFriends, which uses the page buttons and the title.
        /// </summary>
        public override void Init ()
        {
            this.mCurrentPage = 0;
            // mNumFriends is still 0 at this point, so IsIndexOutOfFriendRange hides every button
            // until data arrives.
            SetupFriendsGrid();
            SetupFriendsData();
            SetupPageButtons();
            SetupFindUserButton();
            SetupSearchFriendsButton();

            // Searching is only offered on the viewer's own list; RefreshFriends shows the button
            // again under the same test.
            if (this.mNucleusId != Accounts.GetID())
            {
                this.mSearchFriends.Visible = false;
            }

            SetNumberOfFriends(null);
            // ChangeState returns at once when the state is already Friends, as it is after
            // construction.
            ChangeState(FriendGridState.Friends);
        }

        /// <summary>
        /// Virtual, so a subclass can wire the paging buttons differently.
        /// </summary>
        protected virtual void SetupPageButtons()
        {
            mPageBackSingle = GetChildByID(ControlIdPageBackSingle, true) as Button;
            mPageBackSingle.Click += OnPageBackSingleClick;

            mPageBackBeginning = GetChildByID(ControlIdPageBackBeginning, true) as Button;
            mPageBackBeginning.Click += OnPageBackBeginningClick;

            mPageForwardSingle = GetChildByID(ControlIdPageForwardSingle, true) as Button;
            mPageForwardSingle.Click += OnPageForwardSingleClick;

            mPageForwardEnd = GetChildByID(ControlIdPageForwardEnd, true) as Button;
            mPageForwardEnd.Click += OnPageForwardEndClick;
        }

        /// <summary>
        /// Builds the current page of data without touching the buttons.
        /// </summary>
        protected void SetupFriendsData()
        {
            mFriendsData = new List<CrossroadsFriendObject>();

            // For example, page 2 with 16 slots starts at index 32 and covers 32 to 47.
            uint startIndex = (uint)(mCurrentPage * MaxFriendsPerPage);
            for (uint i = 0u; i < MaxFriendsPerPage; ++i)
            {
                CrossroadsFriendObject friendObject = default(CrossroadsFriendObject);
                uint friendIndex = startIndex + i;
                CRFRIENDSTATUS status = ConvertSearchEnum(SearchType);

                if (mGridState == FriendGridState.Friends)
                {
                    friendObject.FriendName = Friends.GetCrossroadsName(this.mNucleusId, friendIndex, status);
                    friendObject.FriendImage = Friends.GetFriendImage(this.mNucleusId, friendIndex, status);
                    friendObject.FriendBio = Friends.GetCrossroadsDesc(this.mNucleusId, friendIndex, status);
                    friendObject.FriendStatus = Friends.GetFriendStatus(this.mNucleusId, friendIndex);
                    friendObject.FriendID = Friends.GetNucleusID(this.mNucleusId, friendIndex, status);
                }
                else
                {
                    // Search results have no bio and get a fixed mutual-friend status.
                    friendObject.FriendName = Friends.GetSearchResultCrossroadsName(friendIndex);
                    friendObject.FriendImage = Friends.GetSearchResultImageKey(friendIndex);
                    friendObject.FriendBio = "";
                    friendObject.FriendStatus = CRFRIENDSTATUS.CRFRIENDSTATUS_MUTUALFRIEND;
                    friendObject.FriendID = Friends.GetSearchResultNucleusID(friendIndex);
                }

                this.mFriendsData.Add(friendObject);
            }
        }

        /// <summary>
        /// The return button stays hidden until ChangeState enters UserSearch.
        /// </summary>
        private void SetupFindUserButton()
        {
            mReturnToFriends= GetChildByID(ControlIdReturnToFriendsButton, true) as Button;
            mReturnToFriends.Click += this.OnResetFriendsClicked;
            mReturnToFriends.Visible = false;
        }

        private void SetupSearchFriendsButton ()
        {
            this.mSearchFriends = GetChildByID(ControlIdFindFriendButton, true) as Button;
            this.mSearchFriends.Click += this.OnSearchFriendsClicked;

            this.mReturnToFriends = GetChildByID(ControlIdReturnToFriendsButton, true) as Button;
            this.mReturnToFriends.Click += this.OnResetFriendsClicked;
            this.mReturnToFriends.Visible = false;
        }
        
        /// <summary>
        /// Takes the grid's first MaxFriendsPerPage children by index and keeps only those that are
        /// buttons. Every button is hooked to OnFriendClicked.
        /// </summary>
        private void SetupFriendsGrid()
        {
            mFriendsList = new List<Button> ();
            Window friendGrid = GetChildByID(ControlIdFriendGrid, true) as Window;

            for (uint i = 0u; i < MaxFriendsPerPage; ++i)
            {
                Button friendUI = new Button(0);
                friendUI = friendGrid.GetChildByIndex(i) as Button;
                if (friendUI != null)
                {
                    PopulateFriend(friendUI, (int)i);
                    friendUI.Click += OnFriendClicked;
                    mFriendsList.Add(friendUI);
                }
            }
        }

        /// <summary>
        /// Maps the search filter to the status used for indexed lookups. FOLLOWED maps to ADMIREE
        /// and FOLLOWS_YOU maps to ADMIRER. Any unlisted value falls through to BOTH.
        /// </summary>
        protected static CRFRIENDSTATUS ConvertSearchEnum(CRFRIENDSTATUS_SEARCH searchType)
        {
            CRFRIENDSTATUS_SEARCH rhs = searchType;
            switch (rhs)
            {
                case CRFRIENDSTATUS_SEARCH.CRFRIENDSTATUS_FOLLOWED:
                    return CRFRIENDSTATUS.CRFRIENDSTATUS_ADMIREE;

                case CRFRIENDSTATUS_SEARCH.CRFRIENDSTATUS_MUTUALFRIENDS:
                    return CRFRIENDSTATUS.CRFRIENDSTATUS_MUTUALFRIEND;

                case CRFRIENDSTATUS_SEARCH.CRFRIENDSTATUS_ADOPTED:
                    return CRFRIENDSTATUS.CRFRIENDSTATUS_ADOPTED;

                case CRFRIENDSTATUS_SEARCH.CRFRIENDSTATUS_LIKED:
                    return CRFRIENDSTATUS.CRFRIENDSTATUS_LIKED;

                case CRFRIENDSTATUS_SEARCH.CRFRIENDSTATUS_ONLINE:
                    return CRFRIENDSTATUS.CRFRIENDSTATUS_ONLINE;

                case CRFRIENDSTATUS_SEARCH.CRFRIENDSTATUS_FOLLOWS_YOU:
                    return CRFRIENDSTATUS.CRFRIENDSTATUS_ADMIRER;
            }

            return CRFRIENDSTATUS.CRFRIENDSTATUS_BOTH;
        }

        /// <summary>
        /// Callback for friend-list requests and for the deferred one-shot tasks; its argument is
        /// ignored. It recounts, rebuilds the page from mCurrentPage, repaints every slot and
        /// updates the paging buttons.
        /// </summary>
        public virtual void RefreshFriends(object result)
        {
            if (mFriendsData == null)
            {
                SetupFriendsData();
            }
            else
            {
                this.mFriendsData.Clear();
            }

            if (mGridState == FriendGridState.Friends)
            {
                // Recounted on every refresh, so a list that shrank on the server also shrinks the
                // page count.
                mNumFriends = Friends.GetNumberOfFriends(mNucleusId, ConvertSearchEnum(SearchType));
            }
            else
            {
                mNumFriends = Friends.GetNumberOfSearchResults();
            }


            // Rounded-up page count: 35 entries at 16 per page give 35/16 = 2, remainder 3, so 3
            // pages.
            mNumPages = (int)(mNumFriends/ MaxFriendsPerPage);
            if ((mNumFriends % MaxFriendsPerPage) > 0)
            {
                mNumPages++;
            }

            if (this.mGridState == FriendGridState.UserSearch)
            {
                (GetChildByID(ControlIdFriendTitleText, true) as Text).Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures/Friends:SearchResults",new object[0]);
            }
            else
            {
                // Shows the find button again on the own account's list after leaving a search.
                if (this.mNucleusId == Accounts.GetID())
                {
                    this.mSearchFriends.Visible = true;
                }

                (GetChildByID(ControlIdFriendTitleText, true) as Text).Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/InGameWall:FriendsTab",new object[0]);
            }

            uint startIndex = (uint)(mCurrentPage * MaxFriendsPerPage);
            for (uint i = 0u; i < MaxFriendsPerPage; ++i)
            {
                CrossroadsFriendObject friendObject = default(CrossroadsFriendObject);
                uint friendIndex = startIndex + i;

                if (mGridState == FriendGridState.Friends)
                {
                    CRFRIENDSTATUS status = ConvertSearchEnum(SearchType);
                    friendObject.FriendName = Friends.GetCrossroadsName(this.mNucleusId, friendIndex, status);
                    friendObject.FriendImage = Friends.GetFriendImage(this.mNucleusId, friendIndex, status);
                    friendObject.FriendBio = Friends.GetCrossroadsDesc(this.mNucleusId, friendIndex, status);
                    friendObject.FriendStatus = Friends.GetFriendStatus(this.mNucleusId, friendIndex);
                    friendObject.FriendID = Friends.GetNucleusID(this.mNucleusId, friendIndex, status);
                }
                else
                {
                    friendObject.FriendName = Friends.GetSearchResultCrossroadsName(friendIndex);
                    friendObject.FriendImage = Friends.GetSearchResultImageKey(friendIndex);
                    friendObject.FriendBio = "";
                    friendObject.FriendStatus = CRFRIENDSTATUS.CRFRIENDSTATUS_MUTUALFRIEND;
                    friendObject.FriendID = Friends.GetSearchResultNucleusID(friendIndex);
                }

                this.mFriendsData.Add(friendObject);

                // Indexes mFriendsList by slot, so it relies on SetupFriendsGrid having found a
                // button for every slot.
                PopulateFriend(mFriendsList[(int)i], (int)i);
            }

            UpdatePageNumber();

            // With 3 pages, page 2 gives 3 >= 3 and disables forward paging. With 0 pages, 1 >= 0
            // disables it as well.
            if (mCurrentPage + 1 >= mNumPages)
            {
                mPageForwardSingle.Enabled = false;
                mPageForwardEnd.Enabled = false;
            }
            else
            {
                mPageForwardSingle.Enabled = true;
                mPageForwardEnd.Enabled = true;
            }

            if (mCurrentPage == 0)
            {
                mPageBackSingle.Enabled = false;
                mPageBackBeginning.Enabled = false;
            }
            else
            {
                mPageBackSingle.Enabled = true;
                mPageBackBeginning.Enabled = true;
            }
        }

        /// <summary>
        /// Counts the friend list, whatever the grid state, and requests the first page from offset
        /// 0. Its callers first reset mCurrentPage to 0.
        /// </summary>
        private void SetNumberOfFriends(object result)
        {
            mNumFriends = (uint) Friends.GetNumberOfFriends(this.mNucleusId, ConvertSearchEnum(SearchType));
            this.mNumPages = (int)(this.mNumFriends / MaxFriendsPerPage);
            if ((this.mNumFriends % MaxFriendsPerPage) > 0u)
            {
                this.mNumPages++;
            }

            Responder.Instance.ConnectedDialogModel.RequestFriendsList(this.mNucleusId, 0u, MaxFriendsPerPage, SearchType, SortType, IsAscending, new FunctionWithParam(RefreshFriends));
        }

        /// <summary>
        /// Does nothing when the state is unchanged. The return button is shown only in UserSearch.
        /// Entering Friends resets to page 0 and reloads. Entering UserSearch loads nothing, so the
        /// caller must refresh.
        /// </summary>
        protected void ChangeState(FriendGridState newState)
        {
            if (newState == this.mGridState)
            {
                return;
            }

            this.mGridState = newState;
            this.mReturnToFriends.Visible = (this.mGridState == FriendGridState.UserSearch);

            switch (this.mGridState)
            {
                case FriendGridState.Friends:
                    {
                        this.mCurrentPage = 0;
                        SetNumberOfFriends(null);
                    }
                    break;
                case FriendGridState.UserSearch:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns true only when the slot shows a friend. An index past mNumFriends on the last
        /// page hides the button instead.
        /// </summary>
        protected virtual bool PopulateFriend(Button button, int index)
        {
            if ((button == null) || (index < 0) || ((uint)index >= MaxFriendsPerPage) || (IsIndexOutOfFriendRange(index)))
            {
                button.Visible = false;
                return false;
            }

            Text friendName = button.GetChildByID(ControlIdFriendName, true) as Text;
            if (friendName != null)
            {
                friendName.Caption = this.mFriendsData[index].FriendName;
                friendName.Visible = true;
            }

            // Click handlers read the friend back from the Tag.
            button.Tag = this.mFriendsData[index];

            Window imageWindow = button.GetChildByID(ControlIdFriendImage, true) as Window;
            if (imageWindow != null)
            {
                ResourceKey image = mFriendsData[index].FriendImage;
                // Calls WaitForDownload with the image's instance id before setting the thumbnail.
                OnlineFeatures.WaitForDownload(image.InstanceId);
                imageWindow.SetImageThumbnail(image, ThumbnailSize.Medium);
                imageWindow.Visible = true;
            }

            button.Visible = true;

            return true;
        }

        /// <summary>
        /// Converts a slot to an absolute index: page 2, slot 3, 16 per page gives 35, which is out
        /// of range when mNumFriends is 35.
        /// </summary>
        private bool IsIndexOutOfFriendRange(int index)
        {
            int actualIndex = index + (int)(this.mCurrentPage * MaxFriendsPerPage);

            return (actualIndex >= this.mNumFriends);
        }

        /// <summary>
        /// Called at the end of each RefreshFriends, after mCurrentPage and mNumPages are set.
        /// </summary>
        protected abstract void UpdatePageNumber();

        /// <summary>
        /// Stores the direction, then re-requests the current page's range; page 2 at 16 per page
        /// requests from offset 32.
        /// </summary>
        protected void SetSortDirection(bool ascending)
        {
            this.mIsAscending = ascending;

            Responder.Instance.ConnectedDialogModel.RequestFriendsList(
                this.mNucleusId,
                (uint)(this.mCurrentPage * MaxFriendsPerPage),
                MaxFriendsPerPage,
                SearchType,
                SortType,
                this.mIsAscending,
                new FunctionWithParam(RefreshFriends));
        }

        /// <summary>
        /// Completion callback for a user search: starts at page 0 with the search count and
        /// switches to UserSearch.
        /// </summary>
        protected void FriendSearchResultsReady(object result)
        {
            mCurrentPage = 0;
            mNumFriends = Friends.GetNumberOfSearchResults();
            ChangeState(FriendGridState.UserSearch);

            // ChangeState does not reload for UserSearch, so this queued refresh paints the
            // results. It still runs when the state was already UserSearch.
            Simulator.AddObject(new OneShotFunctionWithParams(
                new FunctionWithParam(this.RefreshFriends),
                this.mNucleusId));

            if (mNumFriends == 0)
            {
                ILocalizationModel lm = Responder.Instance.LocalizationModel;
                SimpleMessageDialog.Show(
                    lm.LocalizeString("SocialFeatures:NoSearchResultsFoundTitle", new object[0]),
                    lm.LocalizeString("SocialFeatures:NoSearchResultsFoundBody", new object[0]));
            }
        }

        /// <summary>
        /// Each paging handler checks its bound, moves mCurrentPage and queues RefreshFriends on
        /// the simulator instead of calling it directly.
        /// </summary>
        private void OnPageBackSingleClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mCurrentPage <= 0)
            {
                return;
            }
            mCurrentPage--;

            Simulator.AddObject(new OneShotFunctionWithParams(
                new FunctionWithParam(this.RefreshFriends),
                this.mNucleusId));
        }

        private void OnPageBackBeginningClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mCurrentPage == 0)
            {
                return;
            }

            mCurrentPage = 0;

            Simulator.AddObject(new OneShotFunctionWithParams(
                new FunctionWithParam(this.RefreshFriends),
                this.mNucleusId));
        }

        private void OnPageForwardSingleClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Stops at the last page; RefreshFriends also disables this button there.
            if (mCurrentPage >= (mNumPages - 1))
            {
                return;
            }
            mCurrentPage++;

            Simulator.AddObject(new OneShotFunctionWithParams(
                new FunctionWithParam(this.RefreshFriends),
                this.mNucleusId));
        }

        private void OnPageForwardEndClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mCurrentPage == (mNumPages-1) )
            {
                return;
            }

            // The last page index is one less than the count: 3 pages end at page 2.
            mCurrentPage = (mNumPages - 1);

            Simulator.AddObject(new OneShotFunctionWithParams(
                new FunctionWithParam(this.RefreshFriends),
                this.mNucleusId));
        }

        protected abstract void OnFriendClicked(WindowBase sender, UIButtonClickEventArgs eventArgs);

        protected abstract void OnSearchFriendsClicked(WindowBase sender, UIButtonClickEventArgs eventArgs);
        /// <summary>
        /// Returns to the friend list, which reloads from page 0.
        /// </summary>
        protected virtual void OnResetFriendsClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            ChangeState(FriendGridState.Friends);
        }
    }
}
