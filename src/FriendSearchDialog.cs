/*
 * Runs a modal dialog where the user types a name, picks all users or friends only, and picks a
 * game entitlement filter, then sends one user-search request that carries the caller's callback.
 * Show builds the dialog, runs StartModal and then reads the text that OnEnd captured. It returns
 * an empty string when modal dialogs are disabled or the dialog closes any way other than OK. The
 * constructor looks up controls, fills both combo boxes and hooks events. Every text, checkbox and
 * game-filter event re-applies one text-length rule to the OK button. Confirming, by the OK button
 * or by triggering the text field, calls DoSearch before EndDialog.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.SocialFeatures;

namespace Sims3.UI
{
    public class FriendSearchDialog : ModalDialog
    {
        /// <summary>
        /// Child window IDs in the layout, looked up with GetChildByID and also used as the
        /// dialog's OkayID, CancelID and SelectedID values.
        /// </summary>
        enum ControlID : uint
        {
            kSearchTypeComboBox = 0x01,
            kInputTextEditID    = 0x0A,
            kOKButtonID         = 0x03,
            kCancelButtonID     = 0x04,
            kTitleTextID        = 0x05,
            kInputAreaBG        = 0x07,
            kShowtimeOnlyCheck  = 0x08,
            kSupernaturalCheck  = 0x09,
            kEntitlementDropDown= 0x0b
        }

        /// <summary>
        /// DoSearch compares the combo box's CurrentSelection index with these values, so
        /// SetupEvents must add the items in this same order; adding Friends first would make index
        /// 0 mean a friends-only search.
        /// </summary>
        enum SearchTypes
        {
            // Order must be same as loaded
            Search_AllUsers = 0,
            Search_Friends,
        }

        enum SortTypes
        {
            Sort_Ascending = 0,
            Sort_Descending,
            Sort_RecentActive
        }

        /// <summary>
        /// DoSearch maps the game combo box's selected index to a CRGAMES value through these
        /// numbers, so the three ValueList.Add calls in SetupEvents must keep this order.
        /// </summary>
        enum EntitlementSearch
        {
            //	Order must be same as loaded
            Search_AllGames = 0,
            Search_EP6,
            Search_EP7,
        }

        const string kLayoutName = "FriendSearchDialog";            // Hard Coded Layout Name
        const int kWinExportID = 0x00001000;                        // win.xml exported ID

        Button mOkButton = null;
        Button mCancelButton = null;
        TextEdit mSearchText = null;
        ComboBox mSearchComboBox = null;
        Button mShowtimeCheck = null;
        Button mSupernaturalCheck = null;
        ComboBox mGameComboBox = null;

        /// <summary>
        /// Handed unchanged to RequestSearchUsersList in DoSearch; the dialog never invokes it
        /// itself.
        /// </summary>
        FunctionWithParam mCallback = null;

        public static string Show(FunctionWithParam searchDoneCallback)
        {
            string result;

            if (ModalDialog.EnableModalDialogs)
            {
                using (FriendSearchDialog dialog = new FriendSearchDialog(searchDoneCallback))
                {
                    dialog.StartModal();

                    //	Save the result because result's storage will be destroyed on function exit
                    result = dialog.Result;
                }
            }
            else
            {
                return "";
            }

            return result;
        }

        /// <summary>
        /// Stays empty unless OnEnd sees the OK ID while the text field is enabled, so Cancel, the
        /// close button or a missing text field all give an empty result.
        /// </summary>
        string mResult = "";
        public FriendSearchDialog(FunctionWithParam searchDoneCallback)
            : base(kLayoutName, kWinExportID, true, PauseMode.PauseTask, null)
        {
            // When the base constructor leaves no dialog window, nothing below runs: no controls,
            // callback or events are set up.
            if (mModalDialogWindow != null)
            {
                mCallback = searchDoneCallback;

                SetupControls();
                SetupEvents();

                mModalDialogWindow.CloseButtonPressed += new UIEventHandler<UIDialogFinishedEventArgs>(OnCloseButtonClick);

                // The OK and Cancel IDs let the base dialog route accept and cancel triggers, and
                // the text field starts selected, so the trigger cycle in OnTriggerForward and
                // OnTriggerBackward begins there.
                OkayID = (uint)ControlID.kOKButtonID;
                SelectedID = (uint)ControlID.kInputTextEditID;
                CancelID = (uint)ControlID.kCancelButtonID;
                // Enabled from the start because the text begins empty and IsSearchStringValid
                // accepts an empty string.
                mOkButton.Enabled = true;
                mModalDialogWindow.Tick += new UIEventHandler<UIEventArgs>(OnTick);
            }
        }

        private void SetupControls()
        {
            // Each lookup uses as, so a control that is missing or of another type leaves its
            // field null; SetupEvents checks each one before hooking it.
            mOkButton               = mModalDialogWindow.GetChildByID((uint)ControlID.kOKButtonID, false) as Button;
            mCancelButton           = mModalDialogWindow.GetChildByID((uint)ControlID.kCancelButtonID, false) as Button;
            mSearchComboBox         = mModalDialogWindow.GetChildByID((uint)ControlID.kSearchTypeComboBox, true) as ComboBox;
            mShowtimeCheck          = mModalDialogWindow.GetChildByID((uint)ControlID.kShowtimeOnlyCheck, true) as Button;
            mSupernaturalCheck      = mModalDialogWindow.GetChildByID((uint)ControlID.kSupernaturalCheck, true) as Button;
            mSearchText             = mModalDialogWindow.GetChildByID((uint)ControlID.kInputTextEditID, true) as TextEdit;
            mGameComboBox           = mModalDialogWindow.GetChildByID((uint)ControlID.kEntitlementDropDown, true) as ComboBox;
        }

        private void SetupEvents()
        {
            if (mOkButton != null)
            {
                mOkButton.Click                 += new UIEventHandler<UIButtonClickEventArgs>(OnOkButtonClick);
            }
            if (mCancelButton != null)
            {
                mCancelButton.Click             += new UIEventHandler<UIButtonClickEventArgs>(OnCancelButtonClick);
            }

            // Populate the search type options
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            if (mSearchComboBox != null)
            {
                // Items are added in SearchTypes order, so each item's index equals its enum
                // value.
                mSearchComboBox.ValueList.Add(localizationModel.LocalizeString("Ui/Caption/SocialFeatures/Friends:SearchAllUsers"), SearchTypes.Search_AllUsers);
                mSearchComboBox.ValueList.Add(localizationModel.LocalizeString("Ui/Caption/SocialFeatures/Friends:SearchInFriends"), SearchTypes.Search_Friends);
            }
            if (mSearchText != null)
            {
                mSearchText.TextChange          += new UIEventHandler<UITextChangeEventArgs>(OnSearchTextChanged);
            }
            if (mShowtimeCheck != null)
            {
                mShowtimeCheck.Click            += new UIEventHandler<UIButtonClickEventArgs>(OnShowtimeButtonClicked);
            }
            if (mSupernaturalCheck != null)
            {
                mSupernaturalCheck.Click        += new UIEventHandler<UIButtonClickEventArgs>(OnSupernaturalButtonClicked);
            }
            if (mGameComboBox != null)
            {
                mGameComboBox.ValueList.Add(localizationModel.LocalizeString("UI/Caption/SocialFeatures/Friends:SearchAllGames"), EntitlementSearch.Search_AllGames);
                mGameComboBox.ValueList.Add(localizationModel.LocalizeString("UI/Caption/SocialFeatures/Friends:SearchShowtime"), EntitlementSearch.Search_EP6);
                mGameComboBox.ValueList.Add(localizationModel.LocalizeString("UI/Caption/SocialFeatures/Friends:SearchSupernatural"), EntitlementSearch.Search_EP7);
                // Switching the game filter re-runs the OK-button check.
                mGameComboBox.SelectionChange   += new UIEventHandler<UISelectionChangeEventArgs>(OnGameSearchSelectionChanged);
            }
        }

        public string Result
        {
            get { return mResult; }
        }

        /// <summary>
        /// The window's close button is treated as Cancel, so OnEnd does not capture the text.
        /// </summary>
        private void OnCloseButtonClick(WindowBase sender, UIDialogFinishedEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            EndDialog((uint)ControlID.kCancelButtonID);
        }

        private void OnCancelButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            // sender.ID is the Cancel button's ID, so OnEnd leaves the result empty.
            EndDialog(sender.ID);
        }

        private void OnOkButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The search is sent before EndDialog, so it reads the controls' current selections;
            // OnEnd then stores the text as the result.
            DoSearch();

            eventArgs.Handled = true;
            EndDialog(sender.ID);
        }

        private void OnTick(WindowBase sender, UIEventArgs eventArgs)
        {
            if (mSearchText != null)
            {
                // Puts the caret at the end of the current text with nothing selected and gives
                // the field keyboard focus; for the caption "abc", both anchor and cursor become
                // 3.
                uint caretPosition = (uint)mSearchText.Caption.Length;
                mSearchText.AnchorIndex = caretPosition;
                mSearchText.CursorIndex = caretPosition;
                UIManager.SetFocus(InputContext.kICKeyboard, mSearchText);
                mSearchText.HideCaret = false;
            }

            // We only want to set up the caret position and set the focus after the dialog box has been created, not each time through the Tick function
            mModalDialogWindow.Tick -= OnTick;
        }

        private void OnSearchTextChanged(WindowBase sender, UITextChangeEventArgs eventArgs)
        {
            // Re-evaluated on every edit: typing "ab" disables OK, and a fourth character
            // re-enables it.
            if (IsSearchStringValid())
            {
                mOkButton.Enabled = true;
            }
            else
            {
                mOkButton.Enabled = false;
            }
        }

        private void OnShowtimeButtonClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Uses the same text-length test as OnSearchTextChanged; the checkbox's own state
            // plays no part in it.
            if (IsSearchStringValid())
            {
                mOkButton.Enabled = true;
            }
            else
            {
                mOkButton.Enabled = false;
            }
        }

        private void OnSupernaturalButtonClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Same rule as the other handlers, applied when this checkbox is clicked.
            if (IsSearchStringValid())
            {
                mOkButton.Enabled = true;
            }
            else
            {
                mOkButton.Enabled = false;
            }
        }


        private void OnGameSearchSelectionChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            // Changing the game filter re-applies the same text-length test to the OK button.
            if (IsSearchStringValid())
            {
                mOkButton.Enabled = true;
            }
            else
            {
                mOkButton.Enabled = false;
            }
        }

        public override void OnTriggerForward()
        {
            // Moves the keyboard selection in the cycle OK, Cancel, text field and back to OK; any
            // other selected ID is left unchanged.
            switch ((ControlID)this.SelectedID)
            {
                case ControlID.kOKButtonID:      // 0x03
                    this.SelectedID = (uint)ControlID.kCancelButtonID;      // CancelButton = 0x04
                    break;

                case ControlID.kCancelButtonID:      // 0x04
                    this.SelectedID = (uint)ControlID.kInputTextEditID;     // Text = 0x0A
                    break;

                case ControlID.kInputTextEditID:     // 0x0A is the default
                    this.SelectedID = (uint)ControlID.kOKButtonID;          // OkayButton = 0x03
                    break;
            }
        }

        public override void OnTriggerBackward()
        {
            // The reverse cycle: text field, Cancel, OK and back to the text field.
            switch ((ControlID)this.SelectedID)
            {
                case ControlID.kOKButtonID:      // 0x03
                    this.SelectedID = (uint)ControlID.kInputTextEditID;     // Text = 0x0A
                    break;

                case ControlID.kCancelButtonID:      // 0x04
                    this.SelectedID = (uint)ControlID.kOKButtonID;          // OkayButton = 0x03
                    break;

                case ControlID.kInputTextEditID:     // 0x0A is the default
                    this.SelectedID = (uint)ControlID.kCancelButtonID;      // Cancel = 0x04
                    break;
            }
        }

        public override void OnTriggerControl(uint controlID)
        {
            // Triggering the text field while OK is enabled acts like pressing OK, so the search
            // is sent and the dialog ends with the OK ID; triggers on other controls do nothing
            // here.
            if (controlID == (uint)ControlID.kInputTextEditID && mOkButton.Enabled)
            {
                DoSearch();
                EndDialog((uint)ControlID.kOKButtonID);
            }
        }

        protected override bool OnEnd(uint buttonID)
        {
            // Returns true for every ID, so no close is refused; only the OK ID copies the caption
            // into mResult.
            if (buttonID == (uint)ControlID.kOKButtonID)
            {
                // The text field is fetched again here instead of using mSearchText, and its
                // caption is taken only while the field is enabled.
                TextEdit text = mModalDialogWindow.GetChildByID((uint)ControlID.kInputTextEditID, true) as TextEdit;

                if (text != null && text.Enabled)
                {
                    mResult = text.Caption;
                }
            }

            return true;
        }

        private void DoSearch()
        {
            // Builds one request from the current controls: the sort filter and sort order are
            // fixed to recent-active and ascending, friendsOnly follows the search combo box, and
            // the game filter stays NONE unless the game index is Search_EP6 or Search_EP7.
            CRFRIENDSEARCH_SORT_FILTER filter   = CRFRIENDSEARCH_SORT_FILTER.RECENT_ACTIVE;
            CRFRIENDSEARCH_SORT_TYPE sortOrder  = CRFRIENDSEARCH_SORT_TYPE.ASCENDING;
            CRGAMES gamesType                   = CRGAMES.NONE;
            string searchName                   = mSearchText.Caption;
            bool friendsOnly                    = (mSearchComboBox.CurrentSelection == (int)SearchTypes.Search_Friends);

            if (mGameComboBox.CurrentSelection == (int)EntitlementSearch.Search_EP6)
            {
                gamesType = CRGAMES.EP6;
            }
            else if (mGameComboBox.CurrentSelection == (int)EntitlementSearch.Search_EP7)
            {
                gamesType = CRGAMES.EP7;
            }

            // The account comes from Accounts.GetID(), and the constants 0 and 100 and the stored
            // callback are passed through unchanged.
            Responder.Instance.ConnectedDialogModel.RequestSearchUsersList(Accounts.GetID(), searchName,
                                                                           friendsOnly,
                                                                           gamesType,
                                                                           0, 100, filter, sortOrder,
                                                                           mCallback);
        }

        private bool IsSearchStringValid()
        {
            // Accepts an empty caption or one longer than three characters and rejects lengths 1
            // to 3, so "abc" disables OK while "" and "abcd" allow it.
            if (mSearchText.Caption.Length == 0 || mSearchText.Caption == string.Empty)
            {
                return true;
            }
            else if (mSearchText.Caption.Length > 3)
            {
                return true;
            }
            return false;
        }

    }

}
