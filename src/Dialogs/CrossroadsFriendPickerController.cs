/*
 * Lets the player pick several mutual friends from the paged Crossroads friend grid, optionally
 * narrowed by a user search. It keeps the picks in mSelectedFriends and lists them in a second
 * item grid with per-entry remove buttons. Friends are matched by FriendID throughout. Clicking a
 * grid button toggles a friend; DeselectFriend rebuilds the selected grid and clears the highlight
 * in the main grid. PopulateFriend reapplies highlights whenever a page is repainted, so
 * selections survive paging.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.Controller.SocialFeatures;

namespace Sims3.UI.Dialogs
{
    public class CrossroadsFriendPickerController : CrossroadsFriendsWindowBase
    {
        /// <summary>
        /// Prefix joined to every key passed to LocalizeString.
        /// </summary>
        private static readonly string sLocalizationKey = "Ui/Caption/SocialFeatures:";
        /// <summary>
        /// Layout loaded once for each entry of the selected-friends grid.
        /// </summary>
        private const string kGridItemLayoutName = "CrossroadsFriendPickerSelectedFriend";
        /// <summary>
        /// Added to the first visible index when the selected grid is rebuilt, so that a row
        /// further down is scrolled into view.
        /// </summary>
        private const int kIndexOfLastSelectedFriendGridEntry = 11;

        /// <summary>
        /// Null until the first selection; DoesSelectedFriendsContain and DeselectFriend handle
        /// that.
        /// </summary>
        private List<CrossroadsFriendObject> mSelectedFriends;
        private ItemGrid mSelectedFriendsGrid;
        private ComboBox mSortDirectionComboBox;
        private TextEdit mSearchTextEdit;

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Responder.Instance.LocalizationModel.LocalizeString(sLocalizationKey + name, parameters);
        }

        /// <summary>
        /// Can be null when nothing has been picked.
        /// </summary>
        public List<CrossroadsFriendObject> SelectedFriends
        {
            get { return this.mSelectedFriends; }
        }

        /// <summary>
        /// Name text colors for selected and unselected slots, applied by HighlightFriend.
        /// </summary>
        private Color mSelectedTextColor = Color.White;
        private Color mUnselectedTextColor = new Color(4281349026u);

        /// <summary>
        /// Init has already run from the base constructor by the time this body runs.
        /// </summary>
        public CrossroadsFriendPickerController(uint winHandle,long nucleusId,FriendClickedCallback callback)
            :base (winHandle,nucleusId,callback)
        {
            Visible = true;
        }

        /// <summary>
        /// The base Init runs first and issues the first friend-list request; the controls added
        /// here are wired afterwards.
        /// </summary>
        public override void Init()
        {
            base.Init();

            mSelectedFriendsGrid = GetChildByID((uint)ControlID.SelectedFriendsGrid, true) as ItemGrid;

            mSortDirectionComboBox = GetChildByID((uint)ControlID.SortDirectionComboBox, true) as ComboBox;
            // The list order sets the index read by OnSortDirectionSelectionChanged.
            mSortDirectionComboBox.ValueList.Add(LocalizeString("SortAscending", new object[0]));
            mSortDirectionComboBox.ValueList.Add(LocalizeString("SortDescending", new object[0]));
            mSortDirectionComboBox.CurrentSelection = 0;
            mSortDirectionComboBox.SelectionChange += new UIEventHandler<UISelectionChangeEventArgs>(OnSortDirectionSelectionChanged);

            mSearchTextEdit = GetChildByID((uint)ControlID.SearchTextEdit,true) as TextEdit;
            // The first mouse-down re-enables the box after OnResetFriendsClicked disabled it.
            mSearchTextEdit.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnTextEditFirstMouseDown);
            mSearchTextEdit.TextChange += new UIEventHandler<UITextChangeEventArgs>(OnTextEditTextChanged);
        }

        /// <summary>
        /// Sixteen slots per page; the friend grid layout must provide that many buttons.
        /// </summary>
        protected override uint MaxFriendsPerPage
        {
            get
            {
                return 16u;
            }
        }

        /// <summary>
        /// Cap on results requested for a user search.
        /// </summary>
        public override uint MaxFriendsPerSearch
        {
            get
            {
                return 100u;
            }
        }

        protected override CRFRIENDSEARCH_SORT_FILTER SortType
        {
            get
            {
                return CRFRIENDSEARCH_SORT_FILTER.CRFRIENDSEARCH_SORT_FRIENDNAME;
            }
        }

        /// <summary>
        /// ConvertSearchEnum maps this to CRFRIENDSTATUS_MUTUALFRIEND for the indexed lookups.
        /// </summary>
        protected override CRFRIENDSTATUS_SEARCH SearchType
        {
            get
            {
                return CRFRIENDSTATUS_SEARCH.CRFRIENDSTATUS_MUTUALFRIENDS;
            }
        }

        /// <summary>
        /// Each id property returns its value from the private ControlID enum.
        /// </summary>
        protected override uint ControlIdPageBackSingle
        {
            get
            {
                return (uint) ControlID.PageBackSingle;
            }
        }
        protected override uint ControlIdPageBackBeginning
        {
            get
            {
                return (uint)ControlID.PageBackBeginning;
            }
        }
        protected override uint ControlIdPageForwardSingle
        {
            get
            {
                return (uint)ControlID.PageForwardSingle;
            }
        }
        protected override uint ControlIdPageForwardEnd
        {
            get
            {
                return (uint)ControlID.PageForwardEnd;
            }
        }
        protected override uint ControlIdFriendTitleText
        {
            get
            {
                return (uint)ControlID.FriendTitleText;
            }
        }
        protected override uint ControlIdPageNumbers
        {
            get
            {
                return (uint)ControlID.PageNumbers;
            }
        }
        protected override uint ControlIdReturnToFriendsButton
        {
            get
            {
                return (uint)ControlID.ReturnToFriendsButton;
            }
        }
        protected override uint ControlIdFindFriendButton
        {
            get
            {
                return (uint)ControlID.FindFriendButton;
            }
        }
        protected override uint ControlIdFriendGrid
        {
            get
            {
                return (uint)ControlID.FriendGrid;
            }
        }

        protected override uint ControlIdFriendName
        {
            get
            {
                return (uint)ControlID.FriendName;
            }
        }
        protected override uint ControlIdFriendImage
        {
            get
            {
                return (uint)ControlID.FriendImage;
            }
        }
        
        /// <summary>
        /// Toggles the friend stored in the button's Tag by PopulateFriend. Deselecting clears the
        /// highlight through DeselectFriend.
        /// </summary>
        protected override void OnFriendClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            CrossroadsFriendObject fo = (CrossroadsFriendObject)sender.Tag;
            if (DoesSelectedFriendsContain(fo))
            {
                DeselectFriend(fo);
                return;
            }

            SelectFriend(fo);
            HighlightFriend(sender, true);
        }

        /// <summary>
        /// Ignores an empty box. Otherwise it requests up to MaxFriendsPerSearch matches from
        /// offset 0, sorted by Crossroads name. The results land in FriendSearchResultsReady.
        /// </summary>
        protected override void OnSearchFriendsClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            string searchText = mSearchTextEdit.Caption;
            if (string.IsNullOrEmpty(searchText))
            {
                return;
            }

            Responder.Instance.ConnectedDialogModel.RequestSearchUsersList(mNucleusId, searchText, true, CRGAMES.CRGAMES_BASEGAME, 0u, MaxFriendsPerSearch, CRFRIENDSEARCH_SORT_FILTER.CRFRIENDSEARCH_SORT_CROSSROADSNAME, CRFRIENDSEARCH_SORT_TYPE.CRFRIENDSEARCH_SORT_ALPHA_ASC, new FunctionWithParam(FriendSearchResultsReady));
        }

        /// <summary>
        /// After the base reload, it clears and disables the search box and hides the button that
        /// was clicked.
        /// </summary>
        protected override void OnResetFriendsClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            base.OnResetFriendsClicked(sender, eventArgs);
            mSearchTextEdit.Caption = string.Empty;
            mSearchTextEdit.Enabled = false;
            sender.Visible = false;
        }

        /// <summary>
        /// Highlights a shown slot when its friend is already picked, so the selection shows again
        /// after a page change.
        /// </summary>
        protected override bool PopulateFriend(Button button, int index)
        {
            if (base.PopulateFriend(button, index))
            {
                HighlightFriend(button, DoesSelectedFriendsContain(mFriendsData[index]));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shows a 1-based page number: page index 1 of 3 pages gives 2 and 3. With no pages it
        /// shows 0 and 0.
        /// </summary>
        protected override void UpdatePageNumber()
        {
            Text textWindow = GetChildByID ((uint)ControlID.PageNumbers, true) as Text;
            if (mNumPages > 0)
            {
                textWindow.Caption = LocalizeString("Pagination", mCurrentPage + 1, mNumPages);
                return;
            }

            textWindow.Caption = LocalizeString("Pagination", 0, 0);
        }

        /// <summary>
        /// Linear scan matching by FriendID only, so a search result and a friend entry with the
        /// same id count as the same pick.
        /// </summary>
        private bool DoesSelectedFriendsContain(CrossroadsFriendObject fo)
        {
            if (this.mSelectedFriends == null || this.mSelectedFriends.Count == 0)
            {
                return false;
            }

            foreach (CrossroadsFriendObject each in this.mSelectedFriends)
            {
                if (fo.FriendID == each.FriendID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds to the list and to the selected grid. It does not check for duplicates;
        /// OnFriendClicked checks first.
        /// </summary>
        private void SelectFriend(CrossroadsFriendObject fo)
        {
            Lazy.Add<List<CrossroadsFriendObject>, CrossroadsFriendObject>(ref this.mSelectedFriends, fo);
            AddFriendToSelectedGrid(fo);
        }

        /// <summary>
        /// Removes the matching pick, rebuilds the selected grid from the list, restores its scroll
        /// position and clears the highlight on any visible grid button with that id.
        /// </summary>
        private void DeselectFriend(CrossroadsFriendObject fo)
        {
            if (this.mSelectedFriends != null)
            {
                // A default struct stands for "not found"; with several matches the last one is
                // removed.
                CrossroadsFriendObject friendToRemove = default(CrossroadsFriendObject);
                foreach (CrossroadsFriendObject each in this.mSelectedFriends)
                {
                    if (each.FriendID == fo.FriendID)
                    {
                        friendToRemove = each;
                    }
                }
                if (!friendToRemove.Equals(default(CrossroadsFriendObject)))
                {
                    this.mSelectedFriends.Remove(friendToRemove);
                }
            }

            // The grid is emptied and refilled rather than edited in place, so its scroll position
            // is read first.
            int indexOfFirstVisibleCell = this.mSelectedFriendsGrid.GetFirstVisibleItem();
            this.mSelectedFriendsGrid.Clear();
            if (this.mSelectedFriends != null)
            {
                foreach (CrossroadsFriendObject each in this.mSelectedFriends)
                {
                    AddFriendToSelectedGrid(each);
                }
            }

            // If the first visible row was 5, this selects row 16, or row Count - 1 if 16 is past
            // the end. At row 0, no scroll is applied.
            if (indexOfFirstVisibleCell > 0)
            {
                indexOfFirstVisibleCell += kIndexOfLastSelectedFriendGridEntry;
                int maxIdx = this.mSelectedFriendsGrid.Count - 1;
                indexOfFirstVisibleCell = (indexOfFirstVisibleCell > maxIdx) ? maxIdx : indexOfFirstVisibleCell;
                this.mSelectedFriendsGrid.SelectedItem = indexOfFirstVisibleCell;
                this.mSelectedFriendsGrid.ShowSelectedItem(true);
            }

            if (this.mFriendsList != null)
            {
                foreach (Button each in this.mFriendsList)
                {
                    // Tag is null on buttons that PopulateFriend never filled.
                    if (each.Tag != null)
                    {
                        CrossroadsFriendObject currentFriendObject = (CrossroadsFriendObject)each.Tag;
                        if (currentFriendObject.FriendID == fo.FriendID)
                        {
                            HighlightFriend(each, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expects both the FriendSelected and FriendName children to exist in the button.
        /// </summary>
        private void HighlightFriend(WindowBase button, bool highlight)
        {
            Window backgroundWindow = button.GetChildByID((uint)ControlID.FriendSelected, true) as Window;
            Text name = button.GetChildByID((uint)ControlID.FriendName, true) as Text;
            if (highlight)
            {
                backgroundWindow.Visible = true;
                name.TextColor = mSelectedTextColor;
            }
            else
            {
                backgroundWindow.Visible = false;
                name.TextColor = mUnselectedTextColor;
            }
        }

        /// <summary>
        /// Each entry gets its own layout instance: export 1 is the cell, child 1 is the name and
        /// child 2 is a remove button tagged with the friend.
        /// </summary>
        private void AddFriendToSelectedGrid(CrossroadsFriendObject fo)
        {
            Layout layout = UIManager.LoadLayout(ResourceKey.CreateUILayoutKey(kGridItemLayoutName,0));
            Window gridWindow = layout.GetWindowByExportID(1) as Window;

            Text friendName = gridWindow.GetChildByID(1u, false) as Text;
            friendName.Caption = fo.FriendName;

            Button removeButton = gridWindow.GetChildByID(2u, false) as Button;
            removeButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnRemoveFromSelectedGrid);
            removeButton.Tag = fo;

            this.mSelectedFriendsGrid.AddItem(new ItemGridCellItem(gridWindow, null));
        }

        /// <summary>
        /// Deselects the friend tagged on the remove button.
        /// </summary>
        private void OnRemoveFromSelectedGrid(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            CrossroadsFriendObject fo = (CrossroadsFriendObject)sender.Tag;
            DeselectFriend(fo);
        }

        /// <summary>
        /// Index 0 passes false and any other index passes true; SetSortDirection then re-requests
        /// the current page.
        /// </summary>
        private void OnSortDirectionSelectionChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            SetSortDirection(eventArgs.NewIndex != 0);
        }

        /// <summary>
        /// A disabled box is enabled and cleared on the first click, and keyboard focus always
        /// moves to it.
        /// </summary>
        private void OnTextEditFirstMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (mSearchTextEdit.Enabled == false)
            {
                mSearchTextEdit.Enabled = true;
                mSearchTextEdit.Caption = string.Empty;
            }

            UIManager.SetFocus(InputContext.kICKeyboard, mSearchTextEdit);
        }

        /// <summary>
        /// Shows the return button whenever the box holds text, whatever the grid state.
        /// </summary>
        private void OnTextEditTextChanged(WindowBase sender, UITextChangeEventArgs eventArgs)
        {
            GetChildByID((uint)ControlID.ReturnToFriendsButton,true).Visible = !string.IsNullOrEmpty(this.mSearchTextEdit.Caption);
        }

        /// <summary>
        /// Window ids of this dialog's controls in its layout.
        /// </summary>
        private enum ControlID : int
        {
            FriendGrid = 209226848,
            SortDirectionComboBox = 214487344, 
            PageBackSingle = 209226706, 
            PageBackBeginning = 209226704, 
            PageForwardSingle = 209226707, 
            PageForwardEnd = 209226709, 
            FriendTitleText = 216309632, 
            PageNumbers = 203521088, 
            ReturnToFriendsButton = 204913056, 
            FindFriendButton = 204390625, 
            FriendImage = 228584512, 
            FriendName = 228584480, 
            FriendSelected = 228839680, 
            SelectedFriendsGrid = 228847904, 
            SearchTextEdit = 229019120
        }
    }
}
