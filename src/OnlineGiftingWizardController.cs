/*
 * Runs a modal, three-step gifting dialog: the player picks a friend, then a gift, then types a
 * comment, and a final yes/no prompt commits the gift. A static Show method builds the controller
 * inside a using block, may preselect a friend or gift, and opens on whatever step the wizard
 * model reports before StartModal runs the dialog. The model owns step progression. Accept and
 * Back ask it to advance or back up, and SetWindowState redraws the step it returns. The
 * controller keeps only view state: the selected friend id, whether a valid gift is chosen, and
 * the friend page counters. Friend lists arrive through callbacks (ShowFriends,
 * FriendSearchResultsReady) after asynchronous requests, and both fill the same fifteen friend
 * buttons from mCurrentPage and mNumFriends.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using SocialFeatures = Sims3.SimIFace.SocialFeatures;
using VideoRecording = Sims3.SimIFace.VideoRecording;
using Sims3.UI;

namespace Sims3.UI
{
    /// <summary>
    /// The fields mirror what the wizard model and the friend services report. Controls are fetched
    /// from the loaded layout by ID each time a handler needs them, and only a few windows and
    /// buttons are cached in fields.
    /// </summary>
    public class OnlineGiftingWizardController : ModalDialog
    {

        // Button IDs from exported layout
        private enum ControlID : int
        {
            /// <summary>
            /// These values must equal the IDs in the exported layout, because each lookup casts
            /// them to uint and passes them to GetChildByID with a recursive search.
            /// </summary>
            AcceptButton						= 0xC5A12D0,
            CancelButton						= 0xC5A12D1,
            BackButton							= 0xC5A12D2,
            CurrentStepTitle					= 0xC5A12D5,

            /// <summary>
            /// These three step windows go into mFlowWindows in step order (friend, gift, comment),
            /// not in ID order, so each array index matches an OnlineGiftingWizardState value.
            /// </summary>
            UserCommentWindow					= 0xC5A12D7,
            PickGiftWindow						= 0xC5A12D8,
            PickFriendWindow					= 0xC5A12D9,
            /// <summary>
            /// SelectedFriend and SelectedGift are the summary windows whose normal-state drawable
            /// receives the chosen friend's profile image and the gift thumbnail.
            /// </summary>
            SelectedFriend						= 0xC99E060,
            SelectedGift						= 0xC99E061,
            UserComment							= 0xC99E062,

            // Narrative text
            FriendBreadcrumbText				= 0xCE5A120,
            GiftBreadcrumbText					= 0xCE5A121,
            UserCommentBreadcrumbText			= 0xCE5A122,

            // Friend Selection Window
            PaFSearchField						= 0xCC64180,
            /// <summary>
            /// The first MAX_FRIENDS_PER_PAGE children of this container are read by index as
            /// friend buttons. The layout must therefore hold at least fifteen button children in
            /// display order, or the casts yield null.
            /// </summary>
            PaFFriendContainer					= 0xCC64181,
            PaFSearchButton						= 0xCC67030,
            PaFClearSearchButton				= 0xCF5C0C0,
            PaFSearchContainerWindow			= 0xCF5C0C1,

            /// <summary>
            /// These are the single-page, multi-page (kNumPagesToSkip) and jump-to-first or
            /// jump-to-last paging buttons for the friend list, cached in the mPage fields and
            /// enabled by UpdateNavigationButtons.
            /// </summary>
            PaFToFrontButton					= 0xC6CB910,
            PaFBackMultiPageButton				= 0xC6CB911,
            PaFBackOnePageButton				= 0xC6CB912,
            PaFForwardOnePageButton				= 0xC6CB913,
            PaFForwardMultiPageButton			= 0xC6CB914,
            PaFToEndButton						= 0xC6CB915,

            /// <summary>
            /// This icon is shown while a friend request is pending. ShowFriends and
            /// ShowSearchedFriends hide it and reveal the button container.
            /// </summary>
            FriendLoadingIcon					= 0x8F95C02,
            FriendPageText                      = 0x8F95C22,

            // Gift Grid
            PaGItemGrid                         = 0xD5F3460,
            /// <summary>
            /// This text edit holds the user's comment. OnAcceptClicked copies its caption into the
            /// model on the comment step.
            /// </summary>
            UserCommentText						= 0xD645E80,

            GiftCountText                       = 0xDB7B4E0,

        }

		/// <summary>
		/// The values double as indexes into mFlowWindows. FlowComplete (3) is also that array's
		/// length, so it has no window, and SetWindowState must handle it before indexing.
		/// </summary>
		public enum OnlineGiftingWizardState
        {
            PickAFriend     = 0,
            PickAGift       = 1,
            TypeAComment    = 2,
            FlowComplete    = 3,
        }

        /// <summary>
        /// The field is static and so shared across instances. The constructor resets it to
        /// Invalid, and only a confirmed gift in VerifyDecision sets CompleteAndPause.
        /// </summary>
        public static ExitState mExitState = ExitState.Invalid;
		/// <summary>
		/// This is the page jump for the multi-page buttons. With 10, a forward jump from
		/// zero-based page 3 lands on page 13 when more than 13 pages exist.
		/// </summary>
		internal static int kNumPagesToSkip = 10;
        /// <summary>
        /// This value is both the page size used in every offset calculation and the number of
        /// friend buttons touched, so it must not exceed the buttons in PaFFriendContainer.
        /// </summary>
        public const int MAX_FRIENDS_PER_PAGE = 15;
        private static string kLayoutName = "OnlineGiftingWizard";
        private static int kExportID = 0x00000001;

        /// <summary>
        /// Taken from Responder in the constructor, the model holds the current step and gift
        /// selection and decides which step Accept and Back lead to.
        /// </summary>
        private IOnlineGiftingWizardModel mWizardModel;

        // Currently selected friend/gift combo
        private long mCurrentFriendId = 0;
        /// <summary>
        /// This is true when the chosen gift has a valid object id or is a mystery gift, and it
        /// alone gates Accept on the gift step.
        /// </summary>
        private bool mIsValidGiftSelected = false;

        /// <summary>
        /// Sized by FlowComplete, so it holds exactly the three visible steps.
        /// </summary>
        private Window[] mFlowWindows = new Window[Convert.ToInt32(OnlineGiftingWizardState.FlowComplete)];
        /// <summary>
        /// This flag is set on the first search click and then passed through to
        /// RequestSearchUsersList. Nothing shown here resets it.
        /// </summary>
        private bool mFriendSearch;
        /// <summary>
        /// Holds the search text captured by ShowSearchDialog when the search runs.
        /// </summary>
        private string mFindFriendString;
        /// <summary>
        /// This is the zero-based friend page. The first friend shown is at index mCurrentPage *
        /// MAX_FRIENDS_PER_PAGE, so page 2 starts at friend 30.
        /// </summary>
        private int mCurrentPage;

        // Currently selected profile image and gift display windows
        private Window mSelectedFriendWindow = null;
        private Window mSelectedGiftWindow = null;

        // Paging controls
        private Button mPageBackSingle = null;
        /// <summary>
        /// The paging buttons are cached here so UpdateNavigationButtons can enable or disable them
        /// after each list refresh.
        /// </summary>
        private Button mPageBackTunable = null;
        private Button mPageBackBeginning = null;
        private Button mPageForwardSingle = null;
        private Button mPageForwardTunable = null;
        private Button mPageForwardEnd = null;

        /// <summary>
        /// This is the page count, rounded up. For example, 31 friends give 31 / 15 = 2, plus 1 for
        /// the remainder, so 3 pages.
        /// </summary>
        private int mNumPages = 0;
        private int mNumFriends = 0;
        /// <summary>
        /// Holds the account id read in the constructor. The paging handlers pass it to
        /// RequestFriendsList.
        /// </summary>
        private long mNucleusId = 0;

        /// <summary>
        /// Assigned only in UpdateGiftList. OnItemGridMouseWheel forwards to it, and that handler
        /// is attached only to icons created after this assignment.
        /// </summary>
        private ItemGrid mGiftGrid = null;

        private TextEdit mUserCommentTextWindow = null;

        /// <summary>
        /// Shows how many gifts were sent against the per-timeframe limit. It is filled once, in
        /// SetupControls.
        /// </summary>
        private Text mGiftCountText = null;

		/// <summary>
		/// The layout loads with the simulator paused. The model and the step windows must exist
		/// before SetupControls runs. Friend and gift state are reset so Accept starts disabled.
		/// </summary>
		public OnlineGiftingWizardController() : base(kLayoutName, kExportID, true, ModalDialog.PauseMode.PauseSimulator, null)
        {
            // Stop video recording in order to allow for a screen capture.
            if (VideoRecording.VideoRecorder.Status == VideoRecording.Status.Recording)
            {
                // The recorder is stopped only when its status reports Recording. Otherwise it is
                // left alone.
                UIUtils.StopVideoRecorder();
            }

            // Every later step change goes through this model instance, so it must be available
            // before any Init method calls SetWindowState.
            mWizardModel = Responder.Instance.OnlineGiftingWizardModel;

            // Return an invalid Exit State if no one registers the delegate
            mExitState = ExitState.Invalid;

            // This id is reused by the page handlers. ShowFriends and ShowSearchDialog read the
            // account id again themselves.
            mNucleusId = SocialFeatures.Accounts.GetID();

            // Populate breadcrumb windows:
            mFlowWindows[0] = mModalDialogWindow.GetChildByID((uint)OnlineGiftingWizardController.ControlID.PickFriendWindow, true) as Window;
            mFlowWindows[1] = mModalDialogWindow.GetChildByID((uint)OnlineGiftingWizardController.ControlID.PickGiftWindow, true) as Window;
            mFlowWindows[2] = mModalDialogWindow.GetChildByID((uint)OnlineGiftingWizardController.ControlID.UserCommentWindow, true) as Window;

            // Setup Controls
            mCurrentFriendId = 0;	// Start with no friend selected
            mIsValidGiftSelected = false;
            SetupControls();

            // Setting CancelID to the cancel button's ID lets OnCancelClicked end the dialog with
            // that value, and EndDialog passes it to OnEnd.
            CancelID = (uint)ControlID.CancelButton;
        }

        // Setup interface controls
        void SetupControls()
        {
            // Accept starts enabled only if a friend id is already nonzero. After the
            // constructor's reset it is disabled until a friend is chosen.
            Button acceptButton = mModalDialogWindow.GetChildByID((uint)ControlID.AcceptButton, true) as Button;
            acceptButton.Click += OnAcceptClicked;
            acceptButton.Enabled = (mCurrentFriendId != 0);

            Button cancelButton = mModalDialogWindow.GetChildByID((uint)ControlID.CancelButton, true) as Button;
            cancelButton.Click += OnCancelClicked;

            Button backButton = mModalDialogWindow.GetChildByID((uint)ControlID.BackButton, true) as Button;

            // Wire up FriendPicker controls
            // Clear button
            Button clearSearchButton = mModalDialogWindow.GetChildByID((uint)ControlID.PaFClearSearchButton, true) as Button;
            clearSearchButton.Click += OnClearSearchResults;

            // Friend list - 15 buttons that are populated at runtime
            Window friendLayout = mModalDialogWindow.GetChildByID((uint)ControlID.PaFFriendContainer, true) as Window;
            // All fifteen buttons share one click handler. OnFriendClicked tells them apart by the
            // id stored in each button's Tag when a page is drawn.
            for (uint i = 0; i < MAX_FRIENDS_PER_PAGE; ++i)
            {
                Button friendButton = friendLayout.GetChildByIndex(i) as Button;
                friendButton.Click += OnFriendClicked;
                if (mCurrentFriendId == -1)
                {
                    // -1 is the sentinel value for FullBlast gifts. We don't care what the
                    // Friend is, so when the user sees this they don't see anything selected.
                    friendButton.Selected = true;
                }
            }

            // Back and forward navigation buttons
            Button forwardPageButton = mModalDialogWindow.GetChildByID((uint)ControlID.PaFForwardOnePageButton, true) as Button;
            // The one-page buttons get two handlers: OnChangeFriendPage here, which pages through
            // the model, and PageForwardSingleClick or PageBackSingleClick below, which page
            // through ConnectedDialogModel. One click therefore runs both.
            forwardPageButton.Click += OnChangeFriendPage;
            Button backPageButton = mModalDialogWindow.GetChildByID((uint)ControlID.PaFBackOnePageButton, true) as Button;
            backPageButton.Click += OnChangeFriendPage;

            backButton = mModalDialogWindow.GetChildByID((uint)ControlID.BackButton, true) as Button;
            backButton.Click += OnBackButtonClicked;

            // Setup the search button and search text
            Button searchButton = mModalDialogWindow.GetChildByID((uint)ControlID.PaFSearchButton, true) as Button;
            searchButton.Click += OnSearchButtonClicked;
            // Search stays disabled until OnSearchTextChanged sees at least four characters in an
            // enabled field.
            searchButton.Enabled = false;

            TextEdit searchField = mModalDialogWindow.GetChildByID((uint)ControlID.PaFSearchField, true) as TextEdit;
            searchField.MouseDown += OnTextEditPaFSearchMouseDown;
            // This placeholder is removed by OnTextEditPaFSearchMouseDown, which acts only while
            // the field is disabled.
            searchField.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/SocialFeatures/Friends:Search") + Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Ellipsis");
            searchField.TextChange += OnSearchTextChanged;

            // Setup friend and gift display
            mSelectedFriendWindow = mModalDialogWindow.GetChildByID((uint)ControlID.SelectedFriend, true) as Window;
            mSelectedGiftWindow = mModalDialogWindow.GetChildByID((uint)ControlID.SelectedGift, true) as Window;

            // User comment window
            mUserCommentTextWindow = mModalDialogWindow.GetChildByID((uint)ControlID.UserCommentText, true) as TextEdit;
            // The comment field starts disabled so that the first mouse-down goes to
            // OnTextEditFirstMouseDown. That handler enables the field, clears the default text
            // and then detaches itself.
            mUserCommentTextWindow.Enabled = false;
            mUserCommentTextWindow.MouseDown += OnTextEditFirstMouseDown;
            mUserCommentTextWindow.TextChange += OnTextEditFieldChange;

            // Page navigation
            mPageBackSingle = mModalDialogWindow.GetChildByID((uint)ControlID.PaFBackOnePageButton, true) as Button;
            // Unlike OnChangeFriendPage, these handlers move mCurrentPage themselves and request
            // the page directly from ConnectedDialogModel, with ShowFriends as the callback.
            mPageBackSingle.Click += PageBackSingleClick;
            mPageBackTunable = mModalDialogWindow.GetChildByID((uint)ControlID.PaFBackMultiPageButton, true) as Button;
            mPageBackTunable.Click += PageBackTunableClick;
            mPageBackBeginning = mModalDialogWindow.GetChildByID((uint)ControlID.PaFToFrontButton, true) as Button;
            mPageBackBeginning.Click += PageBackBeginningClick;
            mPageForwardSingle = mModalDialogWindow.GetChildByID((uint)ControlID.PaFForwardOnePageButton, true) as Button;
            mPageForwardSingle.Click += PageForwardSingleClick;
            mPageForwardTunable = mModalDialogWindow.GetChildByID((uint)ControlID.PaFForwardMultiPageButton, true) as Button;
            mPageForwardTunable.Click += PageForwardTunableClick;
            mPageForwardEnd = mModalDialogWindow.GetChildByID((uint)ControlID.PaFToEndButton, true) as Button;
            mPageForwardEnd.Click += PageForwardEndClick;

            // Breadcrumb titles
            Text currentTitleText = mModalDialogWindow.GetChildByID((uint)ControlID.FriendBreadcrumbText, true) as Text;
            // These are the placeholder breadcrumb captions. SetSelectedFriend, UpdateFriendSet
            // and the gift handlers overwrite them with the chosen friend's name or gift name.
            currentTitleText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/OnlineGifting/Wizard:SelectAFriend");

            currentTitleText = mModalDialogWindow.GetChildByID((uint)ControlID.GiftBreadcrumbText, true) as Text;
            currentTitleText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/OnlineGifting/Wizard:GiftCaption");

            currentTitleText = mModalDialogWindow.GetChildByID((uint)ControlID.UserCommentBreadcrumbText, true) as Text;
            currentTitleText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/OnlineGifting/Wizard:UserComment");

            mGiftCountText = mModalDialogWindow.GetChildByID((uint)ControlID.GiftCountText, true) as Text;
            UInt32 MinutesToRegen = SocialFeatures.Accounts.GetGiftTimeLimitElapseTimeMinutes();
            UInt32 LimitHours = (UInt32)Responder.Instance.OnlineGiftingWizardModel.GetGiftTimeLimit();
            // The caption is formatted with two arguments: the model's per-timeframe gift limit,
            // then the number of gifts already sent in that timeframe.
            mGiftCountText.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/OnlineGifting/Wizard:GiftCountText",
                                                Responder.Instance.OnlineGiftingWizardModel.GetGiftPerTimeframeLimit(),
                                                SocialFeatures.Accounts.GetNumGiftsSentInTimeLimit());
        }

        /// <summary>
        /// Search is enabled only for an enabled field whose caption has at least four characters.
        /// For example, "abc" disables it and "abcd" enables it. ShowSearchDialog repeats the same
        /// minimum.
        /// </summary>
        void OnSearchTextChanged(WindowBase sender, UITextChangeEventArgs eventArgs)
        {
            Button searchButton = mModalDialogWindow.GetChildByID((uint)ControlID.PaFSearchButton, true) as Button;
            TextEdit SearchField = mModalDialogWindow.GetChildByID((uint)ControlID.PaFSearchField, true) as TextEdit;

            if ( SearchField.Enabled && ( !string.IsNullOrEmpty(SearchField.Caption) && SearchField.Caption.Length >= 4 ) )
            {
                searchButton.Enabled = true;
            }
            else
            {
                searchButton.Enabled = false;
            }
        }

        /// <summary>
        /// Does nothing while a screen grab is in progress. The using block disposes the controller
        /// after StartModal returns, and Dispose ends the model's flow.
        /// </summary>
        public static void Show()
        {
            if (ScreenGrabController.InProgress == false)
            {
                using (OnlineGiftingWizardController wizardController = new OnlineGiftingWizardController())
                {
                    wizardController.InitGeneralGifting();
                    wizardController.StartModal(true);
                }
            }
        }

        /// <summary>
        /// Opens on whatever step the model already holds, without preselecting a friend or gift.
        /// </summary>
        void InitGeneralGifting()
        {
            SetWindowState(mWizardModel.CurrentState, true);
        }

        /// <summary>
        /// Same as Show, but the friend is preselected before the first step is drawn.
        /// </summary>
        public static void ShowWithSelectedFriend(long friendID)
        {
            if (ScreenGrabController.InProgress == false)
            {
                using (OnlineGiftingWizardController wizardController = new OnlineGiftingWizardController())
                {
                    wizardController.InitGiftingFromFriend(friendID);
                    wizardController.StartModal(true);
                }
            }
        }

        /// <summary>
        /// Same as Show, but the gift is preselected and reported to the model before the first
        /// step is drawn.
        /// </summary>
        public static void ShowWithSelectedGift(OnlineGiftingObject giftID)
        {
            if (ScreenGrabController.InProgress == false)
            {
                using (OnlineGiftingWizardController wizardController = new OnlineGiftingWizardController())
                {
                    wizardController.InitGiftingFromGiftObject(giftID);
                    wizardController.StartModal(true);
                }
            }
        }

		/// <summary>
		/// The friend must be set before SetWindowState, because the friend step recomputes Accept
		/// and the breadcrumb from mCurrentFriendId.
		/// </summary>
		void InitGiftingFromFriend(long friendID)
        {
            SetSelectedFriend(friendID);
            SetWindowState(mWizardModel.CurrentState, true);
        }

        /// <summary>
        /// SetSelectedGift calls the model's GiftSelected before SetWindowState reads CurrentState,
        /// so the model sees the gift before the first step is drawn.
        /// </summary>
        void InitGiftingFromGiftObject(OnlineGiftingObject giftID)
        {
            SetSelectedGift(giftID);
            SetWindowState(mWizardModel.CurrentState, true);
        }

        /// <summary>
        /// The dialog closes only when OnEnd approves the ID. It then stops the modal loop and
        /// disposes, which calls EndFlow on the model.
        /// </summary>
        protected override void EndDialog(uint endID)
        {
            if (OnEnd(endID))
            {
                StopModal();
                Dispose();
            }
        }

		/// <summary>
		/// Runs as the one-shot task that SetWindowState queues when the flow reaches FlowComplete.
		/// Yes saves through the model, records CompleteAndPause and ends with OkayID. No backs the
		/// model up one step. No redraw is needed, because SetWindowState returned before hiding
		/// the comment step.
		/// </summary>
		void VerifyDecision()
		{
			string verifyString = mWizardModel.GetVerifyString();
			string noString = mWizardModel.GetLocalizedString("Ui/Caption/SocialFeatures:No");
			string yesString = mWizardModel.GetLocalizedString("Ui/Caption/SocialFeatures:Yes");
			// The yes string is passed as the first button, and a true result is treated as
			// confirmation.
			if (TwoButtonDialog.Show(verifyString, yesString, noString))
			{
				mWizardModel.SaveAndEnd();
				mExitState = ExitState.CompleteAndPause;
				EndDialog(OkayID);
			}
			else
			{
				mWizardModel.BackUpStep();
			}
		}

        // Called from both the begining and end of the gift flow to
        // set up the window appropriately
        void SetWindowState(OnlineGiftingWizardState p, bool bForward)
        {
			// Do a final verification
			if (p == OnlineGiftingWizardState.FlowComplete && bForward)
			{
				// VerifyDecision runs later as a one-shot simulator task rather than inline. The
				// return skips the window updates below, so the last step stays visible behind the
				// prompt.
				Simulator.AddObject(new OneShotFunctionTask(new Function(VerifyDecision)));
				return;
			}

            // Clear out the whole flow
            foreach (Window w in mFlowWindows)
            {
                // All steps are hidden first, so exactly one step window is visible after the
                // index below is shown.
                w.Visible = false;
            }

            List<UIImage> dummyString = mWizardModel.GetImageNameForSteps();

            // Bring the correct step into focus
            mFlowWindows[(int)p].Visible = true;

            // Update the title on the wizard
            Text currentTitleText = mModalDialogWindow.GetChildByID((uint)ControlID.CurrentStepTitle, true) as Text;
            // Each step sets its title and its own Accept rule: the friend step needs a nonzero
            // friend id and the gift step needs a valid gift. The comment step leaves Accept as it
            // was.
            Button acceptButton = mModalDialogWindow.GetChildByID((uint)ControlID.AcceptButton, true) as Button;
            switch (p)
            {
                case OnlineGiftingWizardState.PickAFriend:
                    currentTitleText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/OnlineGifting/Wizard:SelectAFriend");
                    // This only starts the friend request. The buttons are filled later when
                    // ShowFriends is called back.
                    UpdateFriendSet();
					acceptButton.Enabled = (mCurrentFriendId != 0);
                    break;

                case OnlineGiftingWizardState.PickAGift:
                    currentTitleText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/OnlineGifting/Wizard:GiftCaption");
                    acceptButton.Enabled = mIsValidGiftSelected;
                    // Accept is set before the grid is rebuilt, and rebuilding does not change
                    // mIsValidGiftSelected, so a gift chosen earlier keeps Accept enabled.
                    UpdateGiftList();
                    break;

                case OnlineGiftingWizardState.TypeAComment:
                    currentTitleText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/OnlineGifting/Wizard:UserComment");
                    break;
            }

            Button backButton = mModalDialogWindow.GetChildByID((uint)ControlID.BackButton, true) as Button;
            // Back follows the model's IsBackUpEnabled answer on every step change.
            if (mWizardModel.IsBackUpEnabled())
            {
                backButton.Enabled = true;
            }
            else
            {
                backButton.Enabled = false;
            }

        }

        /// <summary>
        /// Hides the friend buttons behind the loading icon and asks the model for friends, with
        /// ShowFriends as the callback that swaps them back. It then refreshes the friend
        /// breadcrumb and the selected-friend image from mCurrentFriendId.
        /// </summary>
        void UpdateFriendSet()
        {
			Window friendLayout = mModalDialogWindow.GetChildByID((uint)ControlID.PaFFriendContainer, true) as Window;
            friendLayout.Visible = false;
            Window LoadingIcon = mModalDialogWindow.GetChildByID((uint)ControlID.FriendLoadingIcon, true) as Window;
            LoadingIcon.Visible = true;

            mWizardModel.RequestFriends(new FunctionWithParam(ShowFriends));

            // At this point the counts still come from the previous list. ShowFriends calls
            // UpdatePageNum again once the new total is known.
            UpdatePageNum();

            // Zero means no friend has been chosen, so the breadcrumb returns to its prompt
            // instead of showing a profile name.
            if (mCurrentFriendId == 0)
            {
			    Text friendText = mModalDialogWindow.GetChildByID((uint)ControlID.FriendBreadcrumbText, true) as Text;
                friendText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/OnlineGifting/Wizard:SelectAFriend");
            }
            else
            {
                Text currentTitleText = mModalDialogWindow.GetChildByID((uint)ControlID.FriendBreadcrumbText, true) as Text;
                currentTitleText.Caption = SocialFeatures.Profile.GetProfileName(mCurrentFriendId);

                ResourceKey profileKey = SocialFeatures.Profile.GetProfileImage(mCurrentFriendId);

                // Only the instance id of the profile image key is kept. The key is rebuilt with a
                // fixed type and group 0 before being wrapped as a medium thumbnail key.
                ResourceKey convertedKey = new ResourceKey(profileKey.InstanceId, 0xDC0FB990u, 0U);
                ThumbnailKey thumbKey = new ThumbnailKey(convertedKey, ThumbnailSize.Medium);

                StdDrawable friendDrawable = mSelectedFriendWindow.Drawable as StdDrawable;
                // The thumbnail replaces the normal-state image, and Invalidate makes the window
                // redraw it.
                friendDrawable[DrawableBase.ControlStates.kNormal] = UIManager.GetThumbnailImage(thumbKey);
                mSelectedFriendWindow.Invalidate();
            }
        }

        /// <summary>
        /// Rebuilds the gift grid from the model's GatherGiftableItems for the current friend. For
        /// each gift it loads a fresh icon layout, labels it, stores the gift in Tag, disables it
        /// when it cannot be delivered, sets its thumbnail and adds it to the grid.
        /// </summary>
        void UpdateGiftList()
        {
            mGiftGrid = mModalDialogWindow.GetChildByID((uint)ControlID.PaGItemGrid, true) as ItemGrid;
            // The grid is cleared first so that returning to the gift step does not add duplicate
            // icons.
            mGiftGrid.Clear();
            // Get known entitlements for friend
			uint entitlements = SocialFeatures.Profile.GetProfileEntitlements(mCurrentFriendId);

			// Icons are added in the dictionary's value enumeration order. The keys are not used
			// here.
			Dictionary<string, OnlineGiftingObject> giftList = Responder.Instance.OnlineGiftingWizardModel.GatherGiftableItems(mCurrentFriendId);
			foreach (OnlineGiftingObject giftItem in giftList.Values)
            {
				// Don't enable items that aren't present in the version of the game installed
				ResourceKey dummyKey = ResourceKey.CreateUILayoutKey("OnlineGiftingGiftIcon", 0);

				// A new icon layout is loaded for each gift, and its window with export ID 1
				// becomes the grid cell.
				Window itemWindow = UIManager.LoadLayout(dummyKey).GetWindowByExportID(1) as Window;
				// The icon button is found by a fixed child ID inside the icon layout.
				// ClearGiftSelection looks it up with the same ID.
				Button itemIcon = itemWindow.GetChildByID(0xD5F41C0, true) as Button;
				itemIcon.Click += OnItemGridCategoryClicked;
                // The mouse wheel is forwarded so that scrolling over an icon scrolls the grid
                // instead of stopping at the button.
                itemIcon.MouseWheel += OnItemGridMouseWheel;
				itemIcon.Visible = true;

                Window iconBorderWindow = itemIcon.GetChildByID(0xC217BF0, true) as Window;
				Text iconText = itemIcon.GetChildByID(0xC217C20, true) as Text;

                // For MysteryGifts:
                // - Use the HAL name for the string UI
                // - hard-code the tooltip to the hal name + 'Desc'
                if (giftItem.mMysteryGift)
                {
                    iconText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/OnlineGifting/BoxNames:" + giftItem.mHALName);
                    itemIcon.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/OnlineGifting/BoxNames:" + giftItem.mHALName + "Desc");
                }
                else
                {
				// Ordinary gifts use the object name for both the caption and the tooltip.
				itemIcon.TooltipText = iconText.Caption = giftItem.mObjectName;
                }

				// OnItemGridCategoryClicked casts this Tag back to OnlineGiftingObject, so each
				// icon must carry its gift.
				itemIcon.Tag = giftItem;
				
                // Make sure we can deliver this version of the object
				if (GameUtils.IsInstalled(giftItem.mNeededInstalledVersion) == false ||
				    !Responder.Instance.OnlineGiftingWizardModel.CanHouseholdAfford(giftItem.mCost))
				{
					// The icon stays visible but disabled when the product version it needs is not
					// installed or the household cannot afford the cost.
					itemIcon.Enabled = false;
				}

				// If requires entitlements the target doesn't have, set this item to disabled.
                CRGAMES gameLoc = mWizardModel.ProductVersionToCRGames(giftItem.mProductVersion);
				// Base-game gifts skip this check. Otherwise the model's CRGAMES value for the
				// gift acts as a bit mask over the friend's entitlement bits. For example,
				// entitlements 0b0110 with mask 0b0100 give a nonzero result and the icon stays
				// enabled, while mask 0b1000 gives zero and disables it.
				if (giftItem.mProductVersion != ProductVersion.BaseGame && ((uint)entitlements & Convert.ToUInt32(gameLoc)) == 0)
				{
					itemIcon.Enabled = false;

					// Update the tooltip to note this item requires an entitlement the friend doesn't have.
                    string ModifiedTooltip = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/OnlineGifting:NeedEPRegistered",
                                                                    SocialFeatures.Profile.GetProfileName(mCurrentFriendId),
                                                                    Responder.Instance.LocalizationModel.LocalizeString(GameUtils.GetInstalledProductNameFromVersion(giftItem.mProductVersion)));
                    // The entitlement note is appended after a blank line, so the gift name stays
                    // first in the tooltip.
                    itemIcon.TooltipText += ("\n\n" + ModifiedTooltip);
				}

                // Update the thumbnail
                if (iconBorderWindow != null)
                {
                    // The icon drawable is taken from the second entry of the button's
                    // MultiDrawable. The image is set only when both the border window and that
                    // cast exist.
                    IconDrawable iconDrawable = (itemIcon.Drawable as MultiDrawable)[1] as IconDrawable;
                    if (iconDrawable != null)
                    {
                        iconDrawable.Image = UIUtils.GetUIImageFromThumbnailKey(giftItem.mThumbnailKey);
                        iconBorderWindow.Invalidate();
                    }
                }

				// Add to list
                mGiftGrid.AddItem(new ItemGridCellItem(itemWindow, giftItem.mObjectName));
            }

            // Invalidate the item grid
            mGiftGrid.Invalidate();
        }

        /// <summary>
        /// Relies on mGiftGrid having been set by UpdateGiftList, which is the only place this
        /// handler is attached.
        /// </summary>
        void OnItemGridMouseWheel(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            mGiftGrid.OnGridMouseWheel(sender, eventArgs);
        }

        /// <summary>
        /// This callback serves both the model's RequestFriends and
        /// ConnectedDialogModel.RequestFriendsList. It ignores its argument and reads the total
        /// from the model, recomputes the page count, swaps the loading icon for the buttons, and
        /// fills the buttons for mCurrentPage.
        /// </summary>
        void ShowFriends(object result)
        {
            mNumFriends = 0;
            mNumFriends = (int)mWizardModel.GetNumberOfFriends();
            // This is the page count rounded up. For example, 40 friends give 40 / 15 = 2, and the
            // remainder of 10 adds a third page.
            mNumPages = mNumFriends / MAX_FRIENDS_PER_PAGE;
            if (mNumFriends % MAX_FRIENDS_PER_PAGE > 0)
                mNumPages++;

            // Remove loading icon and show actual friends
            Window friendLayout = mModalDialogWindow.GetChildByID((uint)ControlID.FriendLoadingIcon, true) as Window;
            friendLayout.Visible = false;
            friendLayout = mModalDialogWindow.GetChildByID((uint)ControlID.PaFFriendContainer, true) as Window;
            friendLayout.Visible = true;

            // Populate AND enable 15 friends, disable 15-n remaining friends :)
            int startPage = mCurrentPage * MAX_FRIENDS_PER_PAGE;
            // maxPage is one past the last friend on this page, that is, the smaller of startPage
            // + 15 and mNumFriends. For example, with 40 friends on page 2, startPage is 30 and 40
            // - 30 = 10, so maxPage is 40 and ten buttons are filled.
            int maxPage = 0;
            if (mNumFriends - startPage > MAX_FRIENDS_PER_PAGE)
                maxPage = startPage + MAX_FRIENDS_PER_PAGE;
            else
                maxPage = startPage + (mNumFriends - startPage);

            int currentFriendWindow = 0;
            for (int friendCount = startPage; friendCount < maxPage; ++friendCount, ++currentFriendWindow)
            {
                Button curFriend = friendLayout.GetChildByIndex((uint)currentFriendWindow) as Button;
                curFriend.Visible = true;
				// friendCount is a global index across all pages, not a button index. The returned
				// id is stored in Tag as a long for OnFriendClicked and the selection test below.
				curFriend.Tag = SocialFeatures.Friends.GetNucleusID(SocialFeatures.Accounts.GetID(), (uint)friendCount, CRFRIENDSTATUS.CRFRIENDSTATUS_NOTSET);

                // Child IDs 1 and 2 of each friend button are its picture window and its name
                // text.
                Window profilePicture = curFriend.GetChildByID(0x1, true) as Window;
                Text ProfileName = curFriend.GetChildByID(0x2, true) as Text;
			    profilePicture.TooltipText = SocialFeatures.Friends.GetCrossroadsName(SocialFeatures.Accounts.GetID(), (uint)friendCount, CRFRIENDSTATUS.CRFRIENDSTATUS_NOTSET);
                ProfileName.Caption = SocialFeatures.Friends.GetCrossroadsName(SocialFeatures.Accounts.GetID(), (uint)friendCount, CRFRIENDSTATUS.CRFRIENDSTATUS_NOTSET);
                curFriend.TooltipText = ProfileName.Caption;

                if (profilePicture != null)
                {
                    ResourceKey friendImageKey = SocialFeatures.Friends.GetFriendImage(SocialFeatures.Accounts.GetID(), (uint)friendCount, CRFRIENDSTATUS.CRFRIENDSTATUS_NOTSET);
                    // WaitForDownload is called for each visible friend's image before the
                    // thumbnail is set.
                    SimIFace.OnlineFeatures.WaitForDownload(friendImageKey.InstanceId);

                    profilePicture.SetImageThumbnail(friendImageKey, ThumbnailSize.Medium);
                }

				// A button is selected when its id matches the chosen friend, or when
				// mCurrentFriendId is -1, which selects every button.
				if (mCurrentFriendId == (long)curFriend.Tag || mCurrentFriendId == -1)
				{
					curFriend.Selected = true;
				}
				else
				{
					curFriend.Selected = false;
				}

				// Do they have the needed entitlement?
				ulong entitlements = SocialFeatures.Profile.GetProfileEntitlements((long)curFriend.Tag);
				ProductVersion giftProduct = mWizardModel.GetCurrentGiftProductVersion();
				// A friend is enabled when no gift has been chosen yet (the default
				// ProductVersion), when the gift is base game, or when the friend's entitlement
				// bits include the gift's CRGAMES mask. Disabled friends get a tooltip naming the
				// missing product.
				curFriend.Enabled = (giftProduct == default(ProductVersion) || giftProduct == ProductVersion.BaseGame ||
					(entitlements & Convert.ToUInt32(mWizardModel.ProductVersionToCRGames(giftProduct))) != 0);
				if (!curFriend.Enabled)
				{
					curFriend.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/OnlineGifting:FriendMissingEntitlement",
																		ProfileName.Caption,
																		Responder.Instance.LocalizationModel.LocalizeString(GameUtils.GetInstalledProductNameFromVersion(giftProduct)));
				}
            }

            // Clear out remaining buttons
            for (; currentFriendWindow < MAX_FRIENDS_PER_PAGE; ++currentFriendWindow)
            {
                // Unused buttons are hidden. For example, ten friends on the last page leave
                // buttons 10 to 14 hidden.
                Button curFriend = friendLayout.GetChildByIndex((uint)currentFriendWindow) as Button;
                curFriend.Visible = false;
            }

            // Update page #s
            UpdatePageNum();
            // Update navigation buttons
            UpdateNavigationButtons();
        }

        // Enables/Disables navigation buttons, as needed
        void UpdateNavigationButtons()
        {
            // Update back buttons
            int startPage = mCurrentPage * MAX_FRIENDS_PER_PAGE;
            // This repeats the ShowFriends calculation: maxPage is one past the last friend shown
            // on the current page.
            int maxPage = 0;
            if (mNumFriends - startPage > MAX_FRIENDS_PER_PAGE)
                maxPage = startPage + MAX_FRIENDS_PER_PAGE;
            else
                maxPage = startPage + (mNumFriends - startPage);

            // Disable back buttons if we're on the first ring
            if (startPage > 0)
            {
                // The back and first-page buttons are enabled only after page 0.
                mPageBackBeginning.Enabled = true;
                mPageBackSingle.Enabled = true;
            }
            else
            {
                mPageBackBeginning.Enabled = false;
                mPageBackSingle.Enabled = false;
            }
            // Disable forward buttons if we're on the last ring
            if (maxPage < mNumFriends)
            {
                // Forward and last-page are enabled while friends remain past this page. With 40
                // friends, page 1 ends at 30 (enabled) and page 2 ends at 40 (disabled).
                mPageForwardEnd.Enabled = true;
                mPageForwardSingle.Enabled = true;
            }
            else
            {
                mPageForwardEnd.Enabled = false;
                mPageForwardSingle.Enabled = false;
            }

            // Check to see if the jump buttons make sense (tunable sized) for page; if not, disable them too
            mPageBackTunable.Enabled = ((mCurrentPage - kNumPagesToSkip) >= 0);
            // The jump buttons need room for a full jump. With 25 pages, forward is enabled at
            // page 14 (24 < 25) but not at page 15. Back needs mCurrentPage to be at least 10.
            mPageForwardTunable.Enabled = ((mCurrentPage + kNumPagesToSkip) < mNumPages);
        }

        // This handles the text initialization to make sure
        // the default text is removed on initial selection.
        void OnTextEditFirstMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // Acts only while the field is disabled, which is its first click. It enables the
            // field, clears the default text, applies the edit text style, takes keyboard focus
            // and unsubscribes itself. Removing a new delegate works because delegates compare
            // equal by target and method.
            TextEdit sendTextEdit = sender as TextEdit;

            if (sendTextEdit != null && sendTextEdit.Enabled == false)
            {
                sendTextEdit.Enabled = true;
                sendTextEdit.Caption = string.Empty;
                sendTextEdit.TextStyle = 0x062EAE02;
                UIManager.SetFocus(InputContext.kICKeyboard, sendTextEdit);
                sendTextEdit.MouseDown -= new UIEventHandler<UIMouseEventArgs>(OnTextEditFirstMouseDown);
            }
        }

        void OnTextEditFieldChange(WindowBase sender, UITextChangeEventArgs eventArgs)
        {
            if (sender.Caption.Length > 0)
            {
                // Acceptance flag
            }
        }

        /// <summary>
        /// Ends with CancelID and marks the click handled. mExitState stays Invalid because only
        /// VerifyDecision changes it.
        /// </summary>
        void OnCancelClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Cancel
            EndDialog(CancelID);
            eventArgs.Handled = true;
        }

        /// <summary>
        /// OnTriggerOk also calls this with null arguments, so it must not read sender or
        /// eventArgs. When offline it shows the model's connection error and stays on the step. On
        /// the friend step it passes the selected id, on the comment step it stores the text, and
        /// it passes 0 otherwise.
        /// </summary>
        void OnAcceptClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            long friendID = 0;

            if (SimIFace.OnlineFeatures.IsConnectedToInternet() == false )
            {
                mWizardModel.ShowConnectionError();
                return;
            }

            switch (mWizardModel.CurrentState)
            {
                case OnlineGiftingWizardState.PickAFriend:
                    mModalDialogWindow.GetChildByID((uint)ControlID.SelectedFriend, true);
                    friendID = mCurrentFriendId;
                    break;

                case OnlineGiftingWizardState.TypeAComment:
                    // The comment is handed to the model before AcceptAndAdvance, so the model
                    // holds it when the flow reaches verification.
                    mWizardModel.SetUserMessage(mUserCommentTextWindow.Caption.ToString());
                    break;
            }

			// The model returns the next step, which is drawn moving forward. If that step is
			// FlowComplete, SetWindowState queues VerifyDecision instead of showing a window.
			SetWindowState(mWizardModel.AcceptAndAdvance(friendID), true);
        }

        /// <summary>
        /// Records the friend, shows their profile image and name, and enables Accept for any
        /// nonzero id. The model learns the friend only through AcceptAndAdvance in
        /// OnAcceptClicked.
        /// </summary>
        void SetSelectedFriend(long friendID)
        {
            mCurrentFriendId = friendID;
            mSelectedFriendWindow.SetImageThumbnail(SocialFeatures.Profile.GetProfileImage(mCurrentFriendId), ThumbnailSize.Medium);
            Text friendText = mModalDialogWindow.GetChildByID((uint)ControlID.FriendBreadcrumbText, true) as Text;
            friendText.Caption = SocialFeatures.Profile.GetProfileName(mCurrentFriendId);

            // Accept enable only if friend selected
            Button acceptButton = mModalDialogWindow.GetChildByID((uint)ControlID.AcceptButton, true) as Button;
            acceptButton.Enabled = (mCurrentFriendId != 0);
        }

        void SetSelectedGift(OnlineGiftingObject giftID)
        {
            // A mystery gift counts as valid even with an invalid object guid. An ordinary gift
            // needs a real guid.
            mIsValidGiftSelected = (giftID.mObjectID != ObjectGuid.InvalidObjectGuid || giftID.mMysteryGift);

            Text selectedGiftText = mModalDialogWindow.GetChildByID((uint)ControlID.GiftBreadcrumbText, true) as Text;
            selectedGiftText.Caption = giftID.mObjectName;

            StdDrawable giftImage = mSelectedGiftWindow.Drawable as StdDrawable;
            if (giftImage != null)
            {
                giftImage[DrawableBase.ControlStates.kNormal] = UIManager.GetThumbnailImage(giftID.mThumbnailKey);
            }

            // Change model state and row bookmark to newly selected gift
            mWizardModel.GiftSelected(giftID);

            // Set accept if friend AND gift are selected
            Button acceptButton = mModalDialogWindow.GetChildByID((uint)ControlID.AcceptButton, true) as Button;
            acceptButton.Enabled = mIsValidGiftSelected;
        }

        /// <summary>
        /// Clears all fifteen buttons before selecting the clicked one, so at most one button is
        /// selected. Tag was set to a long id when the page was drawn.
        /// </summary>
        void OnFriendClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            ClearFriendSelection();
            (sender as Button).Selected = true;

            SetSelectedFriend((long)sender.Tag);
        }

        /// <summary>
        /// Walks the fixed fifteen buttons, including hidden ones, so stale selection on hidden
        /// buttons is cleared too.
        /// </summary>
        void ClearFriendSelection()
        {
            // Clear selection out
            Window friendLayout = mModalDialogWindow.GetChildByID((uint)ControlID.PaFFriendContainer, true) as Window;
            for (uint i = 0; i < MAX_FRIENDS_PER_PAGE; ++i)
            {
                Button curFriend = friendLayout.GetChildByIndex(i) as Button;
                curFriend.Selected = false;
            }
        }

        /// <summary>
        /// Finds each cell's icon button by the same child ID that UpdateGiftList used and
        /// deselects it, before the clicked icon is reselected.
        /// </summary>
        void ClearGiftSelection()
        {
            ItemGrid pawGiftGrid = mModalDialogWindow.GetChildByID((uint)ControlID.PaGItemGrid, true) as ItemGrid;

            foreach (ItemGridCellItem curGift in pawGiftGrid.Items)
            {
                Button cellIcon = curGift.mWin.GetChildByID(0xD5F41C0, true) as Button;
                cellIcon.Selected = false;
            }
        }

        /// <summary>
        /// Only the one-page buttons reach a case here. The model reports whether the page moved,
        /// and only then is the list requested again. The page caption is refreshed either way.
        /// </summary>
        void OnChangeFriendPage(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            bool success = false;
            switch ((ControlID)sender.ID)
            {
                case ControlID.PaFForwardOnePageButton:
                    success = mWizardModel.FriendPageForwardOne();
                    break;
                case ControlID.PaFBackOnePageButton:
                    success = mWizardModel.FriendPageBackOne();
                    break;
                default:
                    break;
            }
            if (success == true)
                UpdateFriendSet();

            UpdatePageNum();
        }

        // Updates page number in x/y format;
        void UpdatePageNum()
        {
            // get the current page, INDEXED STARTING FROM 1
            // and get the number of pages.. in other words,
            // the last count that could be made..
            // the format required for the display will be a number,
            // followed by " / " and then the final number.

            mWizardModel.GetNumberOfFriends();

            // The page caption is looked up under the friend step window, and null is tolerated
            // when that child is absent.
            Window friendPageWindow = mModalDialogWindow.GetChildByID((uint)ControlID.PickFriendWindow, true) as Window;
            Text pageCaption = friendPageWindow.GetChildByID((uint)ControlID.FriendPageText, true) as Text;
            if (pageCaption != null)
            {
                // The display is one-based. Page 0 of 3 reads "1 / 3", and with no friends it
                // reads "1 / 0".
                string pageCount = (mCurrentPage + 1) + " / " + mNumPages;
                pageCaption.Caption = pageCount;
            }

        }

        /// <summary>
        /// Runs step-specific cleanup before the model backs up. On the friend step it restores the
        /// breadcrumb and resets the search UI to its starting look. On the gift step it clears the
        /// gift. The previous step is then drawn moving backward.
        /// </summary>
        void OnBackButtonClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            switch (mWizardModel.CurrentState)
            {
                case OnlineGiftingWizardState.PickAFriend:

					Text friendText = mModalDialogWindow.GetChildByID((uint)ControlID.FriendBreadcrumbText, true) as Text;
					friendText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport/Wizard:FriendCaption");

					// clear the searchfield, get out of edit mode.
					Button clearSearchButton = mModalDialogWindow.GetChildByID((uint)ControlID.PaFClearSearchButton, true) as Button;
					clearSearchButton.Visible = false;

					Button searchButton = mModalDialogWindow.GetChildByID((uint)ControlID.PaFSearchButton, true) as Button;
					searchButton.Enabled = false;
					
					Window searchContainer = mModalDialogWindow.GetChildByID((uint)ControlID.PaFSearchContainerWindow, true) as Window;
					searchContainer.Visible = true;

					TextEdit searchField = mModalDialogWindow.GetChildByID((uint)ControlID.PaFSearchField, true) as TextEdit;
					// Removing before adding guarantees exactly one subscription, whether or not
					// the first-click handler already detached itself.
					searchField.MouseDown -= OnTextEditPaFSearchMouseDown;
					searchField.MouseDown += OnTextEditPaFSearchMouseDown;
					searchField.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/SocialFeatures/Friends:Search") + Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Ellipsis");
					// The field is disabled again so that its next mouse-down clears the restored
					// placeholder.
					searchField.Enabled = false;
                    break;

                case OnlineGiftingWizardState.PickAGift:
                    ClearGift();
                    break;
            }

			// Passing false means a returned FlowComplete would not trigger verification, and only
			// the new step's window is shown.
			SetWindowState(mWizardModel.BackUpStep(), false);
		}

        /// <summary>
        /// Uses the same first-click pattern as OnTextEditFirstMouseDown: it acts only while the
        /// field is disabled, then enables it, clears it, focuses it and detaches.
        /// </summary>
        void OnTextEditPaFSearchMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            TextEdit sendTextEdit = sender as TextEdit;

            if (sendTextEdit != null && sendTextEdit.Enabled == false)
            {
                sendTextEdit.Enabled = true;
                sendTextEdit.Caption = string.Empty;
                sendTextEdit.TextStyle = 0x062EAE02;
                UIManager.SetFocus(InputContext.kICKeyboard, sendTextEdit);
                sendTextEdit.MouseDown -= new UIEventHandler<UIMouseEventArgs>(OnTextEditPaFSearchMouseDown);
            }
        }

        /// <summary>
        /// OnTriggerOk also calls this with null arguments. The search itself runs later in
        /// ShowSearchDialog as a one-shot simulator task.
        /// </summary>
        void OnSearchButtonClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mFriendSearch = true;
            Simulator.AddObject(new OneShotFunctionTask(new Function(ShowSearchDialog)));
        }

        /// <summary>
        /// Does nothing on page 0. Otherwise it steps back one page and requests fifteen friends
        /// starting at page * 15, so going from page 2 to page 1 requests offset 15.
        /// </summary>
        void PageBackSingleClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mCurrentPage <= 0)
                return;

            mCurrentPage--;
            Responder.Instance.ConnectedDialogModel.RequestFriendsList(mNucleusId, (uint)(mCurrentPage * MAX_FRIENDS_PER_PAGE), 15, CRFRIENDSTATUS_SEARCH.CRFRIENDSTATUS_SEARCH_INVALID, CRFRIENDSEARCH_SORT_FILTER.CRFRIENDSEARCH_NONE, false, new FunctionWithParam(ShowFriends));
        }

        /// <summary>
        /// Clamps at the first page. From page 7 the jump lands on 0, and from page 12 it lands on
        /// 2.
        /// </summary>
        void PageBackTunableClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // No previous page; skip back operation
            if ((mCurrentPage - kNumPagesToSkip) <= 0)
            {
                mCurrentPage = 0;
            }
            else
            {
                mCurrentPage -= kNumPagesToSkip;
            }
            // Populate friends on window
            Responder.Instance.ConnectedDialogModel.RequestFriendsList(mNucleusId, (uint)(mCurrentPage * MAX_FRIENDS_PER_PAGE), 15, CRFRIENDSTATUS_SEARCH.CRFRIENDSTATUS_SEARCH_INVALID, CRFRIENDSEARCH_SORT_FILTER.CRFRIENDSEARCH_NONE, false, new FunctionWithParam(ShowFriends));
        }
        /// <summary>
        /// Skips the request when already on the first page, then requests the friends at offset 0.
        /// </summary>
        void PageBackBeginningClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mCurrentPage == 0)
                return;

            mCurrentPage = 0;
            Responder.Instance.ConnectedDialogModel.RequestFriendsList(mNucleusId, (uint)(mCurrentPage * MAX_FRIENDS_PER_PAGE), 15, CRFRIENDSTATUS_SEARCH.CRFRIENDSTATUS_SEARCH_INVALID, CRFRIENDSEARCH_SORT_FILTER.CRFRIENDSEARCH_NONE, false, new FunctionWithParam(ShowFriends));
        }

        /// <summary>
        /// Does nothing on the last page. Otherwise it advances one page and requests that page's
        /// friends.
        /// </summary>
        void PageForwardSingleClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mCurrentPage >= mNumPages - 1)
                return;

            mCurrentPage++;
            Responder.Instance.ConnectedDialogModel.RequestFriendsList(mNucleusId, (uint)(mCurrentPage * MAX_FRIENDS_PER_PAGE), 15, CRFRIENDSTATUS_SEARCH.CRFRIENDSTATUS_SEARCH_INVALID, CRFRIENDSEARCH_SORT_FILTER.CRFRIENDSEARCH_NONE, false, new FunctionWithParam(ShowFriends));
        }

        /// <summary>
        /// Clamps at the last page. With 25 pages, page 16 goes to 24 because 16 &gt;= 15, and page
        /// 9 goes to 19.
        /// </summary>
        void PageForwardTunableClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // If we're close to the end, don't page past the number of pages available!
            if (mCurrentPage >= (mNumPages - kNumPagesToSkip))
            {
                mCurrentPage = mNumPages - 1;
            }
            else
            {
                mCurrentPage += kNumPagesToSkip;
            }
            // Populate friends on window
            Responder.Instance.ConnectedDialogModel.RequestFriendsList(mNucleusId, (uint)(mCurrentPage * MAX_FRIENDS_PER_PAGE), 15, CRFRIENDSTATUS_SEARCH.CRFRIENDSTATUS_SEARCH_INVALID, CRFRIENDSEARCH_SORT_FILTER.CRFRIENDSEARCH_NONE, false, new FunctionWithParam(ShowFriends));
        }
        /// <summary>
        /// Skips the request when already on the last page. Otherwise it requests the final page at
        /// offset (mNumPages - 1) * 15.
        /// </summary>
        void PageForwardEndClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mCurrentPage >= mNumPages - 1)
                return;

            mCurrentPage = mNumPages - 1;
            Responder.Instance.ConnectedDialogModel.RequestFriendsList(mNucleusId, (uint)(mCurrentPage * MAX_FRIENDS_PER_PAGE), 15, CRFRIENDSTATUS_SEARCH.CRFRIENDSTATUS_SEARCH_INVALID, CRFRIENDSEARCH_SORT_FILTER.CRFRIENDSEARCH_NONE, false, new FunctionWithParam(ShowFriends));
        }

        /// <summary>
        /// Reloads the normal friend list through the model, then swaps the clear button back for
        /// the search container, reversing FriendSearchResultsReady.
        /// </summary>
        void OnClearSearchResults(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            UpdateFriendSet();

			Button clearSearchButton = mModalDialogWindow.GetChildByID((uint)ControlID.PaFClearSearchButton, true) as Button;
			clearSearchButton.Visible = false;

			Window searchContainer = mModalDialogWindow.GetChildByID((uint)ControlID.PaFSearchContainerWindow, true) as Window;
			searchContainer.Visible = true;
        }

        /// <summary>
        /// The clicked icon's Tag is the gift. The handler shows its localized box name or object
        /// name, recomputes validity and the thumbnail, informs the model, leaves only this icon
        /// selected, and gates Accept on validity.
        /// </summary>
        void OnItemGridCategoryClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
			Text selectedGiftText = mModalDialogWindow.GetChildByID((uint)ControlID.GiftBreadcrumbText, true) as Text;
            if (((OnlineGiftingObject)sender.Tag).mMysteryGift)
            {
                selectedGiftText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/OnlineGifting/BoxNames:" + ((OnlineGiftingObject)sender.Tag).mHALName);
            }
            else
            {
			    selectedGiftText.Caption = ((OnlineGiftingObject)sender.Tag).mObjectName;
            }
            // This uses the same validity rule as SetSelectedGift: a real object guid or a mystery
            // gift.
            mIsValidGiftSelected = (((OnlineGiftingObject)sender.Tag).mObjectID != ObjectGuid.InvalidObjectGuid || ((OnlineGiftingObject)sender.Tag).mMysteryGift);

            StdDrawable giftDrawable = mSelectedGiftWindow.Drawable as StdDrawable;
            if (giftDrawable != null)
            {
                giftDrawable[DrawableBase.ControlStates.kNormal] = UIUtils.GetUIImageFromThumbnailKey(((OnlineGiftingObject)sender.Tag).mThumbnailKey);
            }
			// Change model state and row bookmark to newly selected gift
            mWizardModel.GiftSelected((OnlineGiftingObject)sender.Tag);

            mSelectedGiftWindow.Invalidate();
            ClearGiftSelection();
            (sender as Button).Selected = true;

            // Set accept if friend AND gift are selected
            Button acceptButton = mModalDialogWindow.GetChildByID((uint)ControlID.AcceptButton, true) as Button;
            acceptButton.Enabled = mIsValidGiftSelected;
        }

        /// <summary>
        /// Resets the gift breadcrumb, the default gift image, the model's gift and the validity
        /// flag together, so that going back from the gift step leaves no selection behind.
        /// </summary>
        void ClearGift()
        {
            // Clear out Dynamic Gift breadcrumb text
            Text selectedGiftText = mModalDialogWindow.GetChildByID((uint)ControlID.GiftBreadcrumbText, true) as Text;
            selectedGiftText.Caption = string.Empty;

            StdDrawable giftDrawable = mSelectedGiftWindow.Drawable as StdDrawable;
            if (giftDrawable != null)
            {
                UIImage curImage = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("GiftWizard_Step2", 0));
                giftDrawable[DrawableBase.ControlStates.kNormal] = curImage;
            }

            mWizardModel.ClearGift();
            mIsValidGiftSelected = false;
            mSelectedGiftWindow.Invalidate();
        }

        /// <summary>
        /// The model's flow is ended before the base dialog is disposed. This runs both from
        /// EndDialog and at the end of the using block in Show.
        /// </summary>
        public override void Dispose()
        {
            mWizardModel.EndFlow();
            base.Dispose();
        }

        /// <summary>
        /// This is the OK key path. When keyboard focus is on the search field, it searches only if
        /// the field is enabled and non-empty, and otherwise does nothing. With any other focus,
        /// including none, it acts as Accept. ShowSearchDialog then rejects one to three
        /// characters.
        /// </summary>
        public override void OnTriggerOk()
        {
            TextEdit txt = UIManager.GetFocus(InputContext.kICKeyboard) as TextEdit;
            if (txt != null && txt.ID == (uint)ControlID.PaFSearchField)
            {
                if (txt.Enabled == true && !string.IsNullOrEmpty(txt.Caption) && txt.Caption.Length > 0)
                {
                    OnSearchButtonClicked(null, null);
                    return;
                }
            }
            else
            {
		        OnAcceptClicked(null, null);
            }
        }

        /// <summary>
        /// Runs as a one-shot task. It rejects searches of one to three characters with a message
        /// and lets empty text through. It then resets to page 0 and requests fifteen results
        /// sorted ascending by name, delivered to FriendSearchResultsReady.
        /// </summary>
        void ShowSearchDialog()
        {
            ILocalizationModel localizer = Responder.Instance.LocalizationModel;

            TextEdit SearchField = mModalDialogWindow.GetChildByID((uint)ControlID.PaFSearchField, true) as TextEdit;
            mFindFriendString = SearchField.Caption.ToString();

            // For example, "abc" shows the invalid-search message, while "abcd" and an empty
            // string both go on to the request.
            if (mFindFriendString.Length < 4 && mFindFriendString.Length > 0)
            {
                SimpleMessageDialog.Show(localizer.LocalizeString("UI/Caption/SocialFeatures:FindFriendInvalidSearchTitle"), localizer.LocalizeString("UI/Caption/SocialFeatures:FindFriendInvalidSearchBody"), ModalDialog.PauseMode.PauseTask);
                return;
            }

            mCurrentPage = 0;

			// Games doesn't matter when searching for friends
			Responder.Instance.ConnectedDialogModel.RequestSearchUsersList(SocialFeatures.Accounts.GetID(), mFindFriendString, mFriendSearch, CRGAMES.CRGAMES_NONE, (uint)mCurrentPage, (uint)MAX_FRIENDS_PER_PAGE, CRFRIENDSEARCH_SORT_FILTER.CRFRIENDSEARCH_SORT_ASCEND, CRFRIENDSEARCH_SORT_TYPE.CRFRIENDSEARCH_SORT_BY_NAME, new FunctionWithParam(FriendSearchResultsReady));
        }

        /// <summary>
        /// Draws the results, then shows the clear button in place of the search container.
        /// OnClearSearchResults undoes this swap.
        /// </summary>
        void FriendSearchResultsReady(object result)
        {
            ShowSearchedFriends(null);
            Button clearSearchButton = mModalDialogWindow.GetChildByID((uint)ControlID.PaFClearSearchButton, true) as Button;
            clearSearchButton.Visible = true;

            Window searchContainer = mModalDialogWindow.GetChildByID((uint)ControlID.PaFSearchContainerWindow, true) as Window;
            searchContainer.Visible = false;
        }

        /// <summary>
        /// Reads the result count from the search service, not the model, recomputes the pages
        /// rounded up, updates navigation first, then fills the fifteen buttons the same way
        /// ShowFriends does.
        /// </summary>
        void ShowSearchedFriends(object result)
        {
            uint numFriends = SocialFeatures.Friends.GetNumberOfSearchResults();
            mNumFriends = (int)numFriends;
            mNumPages = mNumFriends / MAX_FRIENDS_PER_PAGE;

            if (mNumFriends % MAX_FRIENDS_PER_PAGE > 0)
            {
                mNumPages++;
            }

            UpdateNavigationButtons();

            // Remove loading icon and show actual friends
            Window friendLayout = mModalDialogWindow.GetChildByID((uint)ControlID.FriendLoadingIcon, true) as Window;
            friendLayout.Visible = false;
            friendLayout = mModalDialogWindow.GetChildByID((uint)ControlID.PaFFriendContainer, true) as Window;
            friendLayout.Visible = true;

            uint startingSearchPage = (uint)(mCurrentPage * MAX_FRIENDS_PER_PAGE);
            // The end index is the start plus the smaller of fifteen and the total. On page 0, 40
            // results fill indexes 0 to 14, and 7 results fill 0 to 6.
            uint endingSearchPage = startingSearchPage + ((numFriends > MAX_FRIENDS_PER_PAGE) ? MAX_FRIENDS_PER_PAGE : numFriends);

            int friendWindowIndex = 0;

            for (uint searchIndex = startingSearchPage; searchIndex < endingSearchPage; ++searchIndex, ++friendWindowIndex)
            {
                Button searchResult = friendLayout.GetChildByIndex((uint)friendWindowIndex) as Button;
                searchResult.Visible = true;
				// Tag receives the search result's id, so OnFriendClicked and the selection test
				// below treat search results like ordinary friends.
				searchResult.Tag = SocialFeatures.Friends.GetSearchResultNucleusID(searchIndex);

                Window profilePicture = searchResult.GetChildByID(0x1, true) as Window;
                Text ProfileName = searchResult.GetChildByID(0x2, true) as Text;
                ProfileName.Caption = SocialFeatures.Friends.GetSearchResultCrossroadsName(searchIndex);
                searchResult.TooltipText = ProfileName.Caption;

                if (profilePicture != null)
                {
                    ResourceKey TributeKey = SocialFeatures.Friends.GetSearchResultImageKey(searchIndex);
                    SimIFace.OnlineFeatures.WaitForDownload( TributeKey.InstanceId );

                    profilePicture.SetImageThumbnail(TributeKey, ThumbnailSize.Medium);
                }

				// Do they have the needed entitlement?
				ulong entitlements = SocialFeatures.Profile.GetProfileEntitlements((long)searchResult.Tag);
				ProductVersion giftProduct = mWizardModel.GetCurrentGiftProductVersion();
				// The entitlement rule matches ShowFriends: enabled with no gift, with a base-game
				// gift, or when the mask bit is present.
				searchResult.Enabled = (giftProduct == default(ProductVersion) || giftProduct == ProductVersion.BaseGame ||
					(entitlements & Convert.ToUInt32(mWizardModel.ProductVersionToCRGames(giftProduct))) != 0);
				if (!searchResult.Enabled)
				{
					searchResult.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/OnlineGifting:FriendMissingEntitlement",
																		ProfileName.Caption,
																		Responder.Instance.LocalizationModel.LocalizeString(GameUtils.GetInstalledProductNameFromVersion(giftProduct)));
				}

                // A result is selected when it matches the chosen friend or when mCurrentFriendId
                // is -1.
                if (mCurrentFriendId == (long)searchResult.Tag || mCurrentFriendId == -1)
                {
                    searchResult.Selected = true;
                }
                else
                {
                    searchResult.Selected = false;
                }
            }

            for (; friendWindowIndex < MAX_FRIENDS_PER_PAGE; ++friendWindowIndex)
            {
                // Buttons past the last result are hidden so that stale friends from an earlier
                // page do not remain visible.
                Button searchResult = friendLayout.GetChildByIndex((uint)friendWindowIndex) as Button;
                searchResult.Visible = false;
            }

            // Refreshes the "x / y" caption with the page count just computed from the search
            // results.
            UpdatePageNum();
        }
    }
}
