/*
 * Runs a modal, step-by-step wizard in which the player picks a venue, a Sim, a challenge and a
 * friend (or all friends), then confirms the choice. The dialog only draws the steps: step order,
 * the current step, back-up rules and saving belong to the IPassportWizardModel taken from
 * Responder. Each Accept sends the current selection to AcceptAndAdvance and passes the returned
 * state to SetWindowState, which shows that step's window and refreshes the breadcrumb. Reaching
 * FlowComplete while moving forward opens a yes/no confirmation on a simulator task. The friend
 * step loads friends in pages of fifteen through callbacks that rebuild a fixed set of buttons and
 * the paging controls from mCurrentPage, mNumFriends and mNumPages, with mCurrentFriendId of -1
 * meaning all friends.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace.VideoRecording;
using Sims3.SimIFace.SocialFeatures;

namespace Sims3.UI
{
	public class PassportWizardController : ModalDialog
	{
		#region ENUM

		/// <summary>
		/// Number of pages the multi-page back and forward buttons jump. UpdateNavigationButtons
		/// uses the same value to decide whether those buttons are enabled.
		/// </summary>
		internal static int kNumPagesToSkip = 10;

		/// <summary>
		/// The numeric values 0 to 3 index mFlowWindows directly, so the order here must match the
		/// order in which the constructor fills that array. FlowComplete has no window; moving
		/// forward into it opens the confirmation dialog instead.
		/// </summary>
		public enum PassportWizardState
		{
			PickAVenue,
			PickASim,
			PickAChallenge,
			PickAFriend,
			FlowComplete
		}

		#endregion

		#region STRUCT

		public struct s_FriendObject
		{
			public string friendName;
			public string friendBio;
			public long friendID;
			public ResourceKey friendImage;
			public CRFRIENDSTATUS friendStatus;
		}

		#endregion

		#region ID STUFF

		/// <summary>
		/// Layout control ids. Loops depend on four runs of consecutive values: the five venue
		/// buttons, the eight Sim buttons, the fifteen challenge buttons, and SelectedSim,
		/// SelectedChallenge and SelectedFriend, which the breadcrumb icon loop in SetWindowState
		/// reaches by offset.
		/// </summary>
		private enum ControlID : int
		{
			AcceptButton = 207229648,
			CancelButton = 207229649,
			BackButton = 207229650,
			CurrentStepTitle = 207229653,
			PickVenueWindow = 207229654,
			PickSimWindow = 207229655,
			PickChallengeWindow = 207229656,
			PickFriendWindow = 207229657,
			SelectedSim = 211411040,
			SelectedChallenge = 211411041,
			SelectedFriend = 211411042,
			PaVParkButton = 207244240,
			PaVHangoutButton = 207244241,
			PaVBistroButton = 207244242,
			PaVPrivateButton = 207244243,
			PaVBigShowButton = 207244244,
			PaSSimButton1 = 207673936,	// start of run of 8 ids, 0..7, for sims
			PaSSimButton2 = 207673937,
			PaSSimButton3 = 207673938,
			PaSSimButton4 = 207673939,
			PaSSimButton5 = 207673940,
			PaSSimButton6 = 207673941,
			PaSSimButton7 = 207673942,
			PaSSimButton8 = 207673943,
			PaCButton1 = 207246768,	// start of run of 15 ids, 0..14, for challenges
			PaCButton2 = 207246769,
			PaCButton3 = 207246770,
			PaCButton4 = 207246771,
			PaCButton5 = 207246772,
			PaCButton6 = 207246773,
			PaCButton7 = 207246774,
			PaCButton8 = 207246775,
			PaCButton9 = 207246776,
			PaCButton10 = 207246777,
			PaCButton11 = 207246778,
			PaCButton12 = 207246779,
			PaCButton13 = 207246780,
			PaCButton14 = 207246781,
			PaCButton15 = 207246782,
			PaFSearchField = 214319488,
			PaFAllFriendsButton = 214319489,
			PaFFriendContainer = 214319490,
			PaFSearchButton = 214331440,
			PaFClearSearchButton = 217432256,
			PaFSearchContainerWindow = 217432257,
			PaFToFrontButton = 208451856,
			PaFBackMultiPageButton = 208451857,
			PaFBackOnePageButton = 208451858,
			PaFForwardOnePageButton = 208451859,
			PaFForwardMultiPageButton = 208451860,
			PaFToEndButton = 208451861,
			FriendLoadingIcon = 150559746,
			FriendPageText = 150559778,
			SimVenueBreadcrumbText = 216375584,
			ChallengeBreadCrumbText = 216375585,
			FriendBreadcrumbText = 216375586
		}

		#endregion

		/// <summary>
		/// Owns the wizard's state and transitions. Every step change goes through it, and Dispose
		/// ends its flow.
		/// </summary>
		private IPassportWizardModel mWizardModel = null;
		private static string kLayoutName = "ConnectedWizardDialog";
		private static int kExportID = 0x00000001;
		/// <summary>
		/// Friend chosen on the friend step, read back from a friend button's Tag. The value -1
		/// means all friends, which makes every visible friend button show as selected.
		/// </summary>
		private long mCurrentFriendId = 0;

		public PassportWizardController() :
			base(kLayoutName, kExportID, true, PauseMode.PauseTask, null)
		{
			// Any video recording in progress is stopped before the dialog is built.
			if (VideoRecorder.Status == Status.Recording) UIUtils.StopVideoRecorder();

			mWizardModel = Responder.Instance.PassportWizard;
			// The exit state is static, so it is reset for each new dialog. It changes to
			// CompleteAndPause only when the player confirms in VerifyDecision.
			mExitState = ExitState.Invalid;
			// Account id used as the owner id in every paged friends-list request.
			mNucleusId = Sims3.SimIFace.SocialFeatures.Accounts.GetID();

			// Slot order must follow PassportWizardState, because SetWindowState shows
			// mFlowWindows[(int)state].
			mFlowWindows[0] = mModalDialogWindow.GetChildByID((uint)ControlID.PickVenueWindow, true) as Window;
			mFlowWindows[1] = mModalDialogWindow.GetChildByID((uint)ControlID.PickSimWindow, true) as Window;
			mFlowWindows[2] = mModalDialogWindow.GetChildByID((uint)ControlID.PickChallengeWindow, true) as Window;
			mFlowWindows[3] = mModalDialogWindow.GetChildByID((uint)ControlID.PickFriendWindow, true) as Window;

			Window sWindow = mModalDialogWindow.GetChildByID((uint)ControlID.SelectedFriend, true) as Window;
			sWindow.Tag = 100u;

			// Must be set before SetupControls runs, because its friend-button loop marks every
			// button selected while the id is -1.
			mCurrentFriendId = -1;

			SetupControls();

			CancelID = (uint)ControlID.CancelButton;			
		}

		private void SetupControls()
		{
			// regular main flow buttons
			Button btn = mModalDialogWindow.GetChildByID((uint)ControlID.AcceptButton, true) as Button;
			// The Back button fetched just below is not wired yet; its Click handler is attached
			// further down after the friend controls.
			btn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAcceptClicked);

			btn = mModalDialogWindow.GetChildByID((uint)ControlID.CancelButton, true) as Button;
			btn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCancelClicked);

			btn = mModalDialogWindow.GetChildByID((uint)ControlID.BackButton, true) as Button;

			// search controls
			btn = mModalDialogWindow.GetChildByID((uint)ControlID.PaFAllFriendsButton, true) as Button;
			btn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAllFriendsClicked);

			btn = mModalDialogWindow.GetChildByID((uint)ControlID.PaFClearSearchButton, true) as Button;
			btn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnClearSearchResults);

			// friends flow container
			Window wind = mModalDialogWindow.GetChildByID((uint)ControlID.PaFFriendContainer, true) as Window;

			// Assumes the friend container has at least MAX_FRIENDS_PER_PAGE children, indexed
			// from 0, each a Button. Every per-page loop in this class walks children by index in
			// the same way.
			for (uint i = 0; i < MAX_FRIENDS_PER_PAGE; i++)
			{
				btn = wind.GetChildByIndex(i) as Button;
				btn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnFriendClicked);
				if (mCurrentFriendId == -1)
				{
					btn.Selected = true;
				}
			}

			// next/previous page buttons
			btn = mModalDialogWindow.GetChildByID((uint)ControlID.PaFForwardOnePageButton, true) as Button;
			// This button and the one-page back button get a second Click handler further down
			// (PageForwardSingleClick and PageBackSingleClick), so one click runs both handlers.
			btn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnChangeFriendPage);

			btn = mModalDialogWindow.GetChildByID((uint)ControlID.PaFBackOnePageButton, true) as Button;
			btn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnChangeFriendPage);

			btn = mModalDialogWindow.GetChildByID((uint)ControlID.BackButton, true) as Button;
			btn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnBackButtonClicked);

			btn = mModalDialogWindow.GetChildByID((uint)ControlID.PaFSearchButton, true) as Button;			
			btn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSearchButtonClicked);
			// Search stays disabled until OnSearchTextChanged sees at least four characters in an
			// enabled search field.
			btn.Enabled = false;

			TextEdit te = (TextEdit)mModalDialogWindow.GetChildByID((uint)ControlID.PaFSearchField, true);
			te.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnTextEditPaFSearchMouseDown);
			// The localized "Search" text plus an ellipsis acts as placeholder text.
			// OnTextEditPaFSearchMouseDown clears it on the first click.
			te.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/SocialFeatures/Friends:Search", new object[0]) + Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Ellipsis", new object[0]);
			te.TextChange += new UIEventHandler<UITextChangeEventArgs>(OnSearchTextChanged);

			// for displaying currently-selected picks
			mSelectedFriendWindow = mModalDialogWindow.GetChildByID((uint)ControlID.SelectedFriend, true) as Window;
			mSelectedSimVenueWindow = mModalDialogWindow.GetChildByID((uint)ControlID.SelectedSim, true) as Window;
			mSelectedChallengeWindow = mModalDialogWindow.GetChildByID((uint)ControlID.SelectedChallenge, true) as Window;

			// add icon and text for breadcrumbs
			Text breadText = mModalDialogWindow.GetChildByID((uint)ControlID.SimVenueBreadcrumbText, true) as Text;
			// Breadcrumb captions for steps 1 to 3 start with the model's default text. The pick
			// handlers replace them as choices are made, and OnBackButtonClicked restores the
			// challenge and friend defaults.
			breadText.Caption = mWizardModel.GetBreadcrumbText(1);
			breadText = mModalDialogWindow.GetChildByID((uint)ControlID.ChallengeBreadCrumbText, true) as Text;
			breadText.Caption = mWizardModel.GetBreadcrumbText(2);
			breadText = mModalDialogWindow.GetChildByID((uint)ControlID.FriendBreadcrumbText, true) as Text;
			breadText.Caption = mWizardModel.GetBreadcrumbText(3);

			// get refrences to the correct buttons to disable/enable when appropriate
			mPageBackSingle = mModalDialogWindow.GetChildByID((uint)ControlID.PaFBackOnePageButton, true) as Button;
			mPageBackSingle.Click += new UIEventHandler<UIButtonClickEventArgs>(PageBackSingleClick);
			mPageBackTunable = mModalDialogWindow.GetChildByID((uint)ControlID.PaFBackMultiPageButton, true) as Button;
			mPageBackTunable.Click += new UIEventHandler<UIButtonClickEventArgs>(PageBackTunableClick);
			mPageBackBeginning = mModalDialogWindow.GetChildByID((uint)ControlID.PaFToFrontButton, true) as Button;
			mPageBackBeginning.Click += new UIEventHandler<UIButtonClickEventArgs>(PageBackBeginningClick);
			mPageForwardSingle = mModalDialogWindow.GetChildByID((uint)ControlID.PaFForwardOnePageButton, true) as Button;
			mPageForwardSingle.Click += new UIEventHandler<UIButtonClickEventArgs>(PageForwardSingleClick);
			mPageForwardTunable = mModalDialogWindow.GetChildByID((uint)ControlID.PaFForwardMultiPageButton, true) as Button;
			mPageForwardTunable.Click += new UIEventHandler<UIButtonClickEventArgs>(PageForwardTunableClick);
			mPageForwardEnd = mModalDialogWindow.GetChildByID((uint)ControlID.PaFToEndButton, true) as Button;
			mPageForwardEnd.Click += new UIEventHandler<UIButtonClickEventArgs>(PageForwardEndClick);

			// step one stuff
			for (uint i = (uint)ControlID.PaVParkButton; i <= (uint)ControlID.PaVBigShowButton; i++)
			{
				btn = mModalDialogWindow.GetChildByID(i, true) as Button;
				btn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnVenueClicked);
			}

			// Sim selection stuff
			for (uint i = 0; i < (uint)ControlID.PaSSimButton8 - (uint)ControlID.PaSSimButton1 + 1; i++)
			{
				btn = mFlowWindows[1].GetChildByID((uint)ControlID.PaSSimButton1 + i, true) as Button;
				btn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSimClicked);
			}

			// Challenge/activity type selection stuff
			for (uint i = 0; i < (uint)ControlID.PaCButton15 - (uint)ControlID.PaCButton1 + 1; i++)
			{
				btn = mFlowWindows[2].GetChildByID((uint)ControlID.PaCButton1 + i, true) as Button;
				btn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnChallengeClicked);
			}
		}

		/// <summary>
		/// Enables the search button only when the field is enabled, so the placeholder text never
		/// counts, and the text has at least 4 characters. For example, "abc" leaves the button
		/// disabled and "abcd" enables it.
		/// </summary>
		private void OnSearchTextChanged(WindowBase sender, UITextChangeEventArgs eventArgs)
		{
			Button searchButton = mModalDialogWindow.GetChildByID((uint)ControlID.PaFSearchButton, true) as Button;
			TextEdit te = mModalDialogWindow.GetChildByID((uint)ControlID.PaFSearchField, true) as TextEdit;
			if (te.Enabled && !String.IsNullOrEmpty(te.Caption) && te.Caption.Length >= 4)
			{
				searchButton.Enabled = true;
				return;
			}
			searchButton.Enabled = false;
		}


		public const int MAX_FRIENDS_PER_PAGE = 15;

		#region STATIC const

		public static ExitState mExitState = ExitState.Invalid;

		#endregion

		private Window[] mFlowWindows = new Window[4];
		private Window mSelectedFriendWindow = null;
		private Window mSelectedSimVenueWindow = null;
		private Window mSelectedChallengeWindow = null;
		private Button mPageBackSingle = null;
		private Button mPageBackTunable = null;
		private Button mPageBackBeginning = null;
		private Button mPageForwardSingle = null;
		private Button mPageForwardTunable = null;
		private Button mPageForwardEnd = null;

		private int mNumPages = 0;
		private int mNumFriends = 0;
		private long mNucleusId = 0;
		private bool mFriendSearch = false;
		private string mFindFriendString;
		private int mCurrentPage = 0;

		/// <summary>
		/// Used by StartHostWizard to show the window for the model's current step before the
		/// dialog goes modal.
		/// </summary>
		private void InitHostWizard()
		{
			SetWindowState(mWizardModel.CurrentState, true);
		}

		/// <summary>
		/// OnEnd decides whether the dialog may close. Only when it returns true is the modal loop
		/// stopped and the controller disposed, which also ends the model's flow.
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
		/// Runs on a simulator task queued by SetWindowState rather than inside the Accept click.
		/// The "Yes" label is passed as the first button to TwoButtonDialog.Show, so a true result
		/// is the save path: the model saves, the exit state is recorded and the dialog closes with
		/// OkayID. Any other answer backs the model up one step.
		/// </summary>
		private void VerifyDecision()
		{
			// might add an ok button to the verify dialog if needed, but it seems to be unconventional
			// to hijack buttons in already-standard dialogs
			string question = mWizardModel.GetVerifyString();
			string firstOption = mWizardModel.GetLocalizedString("Ui/Caption/SocialFeatures:No");
			string secondOption = mWizardModel.GetLocalizedString("Ui/Caption/SocialFeatures:Yes");
			bool result = TwoButtonDialog.Show(question, secondOption, firstOption);
			if (result)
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

		/// <summary>
		/// Brings the dialog in line with step p. It hides every step window, refreshes the
		/// breadcrumb icons, shows the step's window and title, refills that step's controls, and
		/// enables Back according to the model. bForward tells the challenge step whether to reset
		/// its selection to the first challenge.
		/// </summary>
		private void SetWindowState(PassportWizardState p, bool bForward)
		{
			// confirmation step if done with the flow
			if (p == PassportWizardState.FlowComplete && bForward)
			{
				// Returns before any window is hidden, so the friend step stays on screen behind
				// the confirmation dialog.
				Simulator.AddObject(new OneShotFunctionTask(VerifyDecision));
				return;
			}

			// Hide all others!
			foreach (Window window in mFlowWindows)
			{
				window.Visible = false;
			}

			// set up the crumb trail icons
			List<UIImage> icons = mWizardModel.GetImageNameForSteps();
			// Icon i goes to the control SelectedSim + i, so icons 0, 1 and 2 land on the
			// Sim/venue, challenge and friend crumb windows. An id past that run that matches no
			// control is skipped by the null check.
			for(uint i=0; i<icons.Count; i++)
			{
				Window win = mModalDialogWindow.GetChildByID((uint)ControlID.SelectedSim + i, true) as Window;
				if (win != null)
				{
					StdDrawable drawy = win.Drawable as StdDrawable;
					drawy[DrawableBase.ControlStates.kNormal] = icons[(int)i];
					win.Invalidate();
				}
			}
			
			// Relies on p being 0 to 3 at this point, matching the slots of mFlowWindows.
			mFlowWindows[(int)p].Visible = true;

			Text pageTitle = mModalDialogWindow.GetChildByID((uint)ControlID.CurrentStepTitle, true) as Text;

			switch (p)
			{
				case PassportWizardState.PickAVenue:
					pageTitle.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport/Wizard:VenueStep");
					UpdateVenueSet();
					break;

				case PassportWizardState.PickASim:
					pageTitle.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport/Wizard:SimStep");
					UpdateSimList();
					break;

				case PassportWizardState.PickAChallenge:
					pageTitle.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport/Wizard:ChallengeStep");
					// automatically select first one if you came forward
					UpdateChallengeList(bForward);
					break;

				case PassportWizardState.PickAFriend:
					pageTitle.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport/Wizard:FriendStep");
					UpdateFriendSet();
					break;
			}

			Button back = mModalDialogWindow.GetChildByID((uint)ControlID.BackButton, true) as Button;
			// Whether Back is allowed is decided entirely by the model.
			if (mWizardModel.IsBackUpEnabled())
			{
				back.Enabled = true;
			}
			else
			{
				back.Enabled = false;
			}
		}

		/// <summary>
		/// Copies the caption and normal-state image of the first selected venue button into the
		/// shared Sim/venue breadcrumb. The break stops at the first selected button found, so only
		/// that one is shown.
		/// </summary>
		private void UpdateVenueSet()
		{
			// loop through until you find the one that's selected being sure to check the set
			for (uint i = (uint)ControlID.PaVParkButton; i <= (uint)ControlID.PaVBigShowButton; i++)
			{
				Button btn = mModalDialogWindow.GetChildByID(i, true) as Button;
				if (btn.Selected)
				{
					Text selectedText = mModalDialogWindow.GetChildByID((uint)ControlID.SimVenueBreadcrumbText, true) as Text;
					selectedText.Caption = btn.Caption;
					StdDrawable drawy = mSelectedSimVenueWindow.Drawable as StdDrawable;

					StdDrawable drawy2 = (StdDrawable)((MultiDrawable)btn.Drawable)[0];
					drawy[DrawableBase.ControlStates.kNormal] = drawy2[DrawableBase.ControlStates.kNormal];
					mSelectedSimVenueWindow.Invalidate();
					break;
				}
			}
		}

		/// <summary>
		/// Fills the challenge buttons from the model's challenge ids in list order. Each button's
		/// Tag holds its challenge id as a uint, which OnAcceptClicked and OnChallengeClicked read
		/// back. With 4 challenges, buttons 0 to 3 are shown and tagged, and buttons 4 to 14 are
		/// hidden and deselected.
		/// </summary>
		private void UpdateChallengeList(bool bForward)
		{
			List<uint> count = mWizardModel.GetChallenges();

			uint i;
			for (i = 0; i < count.Count; i++)
			{
				Button btn = mFlowWindows[2].GetChildByID((uint)ControlID.PaCButton1 + i, true) as Button;
				btn.Visible = true;
				btn.Tag = count[(int)i];
				btn.TooltipText = Responder.Instance.PassportModel.ChallengeTooltip(count[(int)i]);

				// Moving forward always resets the selection to the first challenge. Moving back
				// keeps whatever the player picked before.
				if (bForward)
				{
					if (i == 0)
					{
						btn.Selected = true;
					}
					else
					{
						btn.Selected = false;
					}
				}

				StdDrawable drawy = ((MultiDrawable)btn.Drawable)[0] as StdDrawable;
				if (drawy != null)
				{
					drawy[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(Responder.Instance.PassportModel.GetChallengeImage(count[(int)i]));
				}

				// The breadcrumb shows the selected challenge. It is updated inside the loop, so
				// each selected button overwrites it in turn.
				if (btn.Selected)
				{
					Text selectedText = mModalDialogWindow.GetChildByID((uint)ControlID.ChallengeBreadCrumbText, true) as Text;
					selectedText.Caption = mWizardModel.GetCrumbStringForChallenge((uint)btn.Tag);
					StdDrawable drawy2 = mSelectedChallengeWindow.Drawable as StdDrawable;
					StdDrawable drawy3 = (StdDrawable)((MultiDrawable)btn.Drawable)[0];
					drawy2[DrawableBase.ControlStates.kNormal] = drawy3[DrawableBase.ControlStates.kNormal];
					mSelectedChallengeWindow.Invalidate();
				}
			}

			// clear out remaining challenges
			for (; i < ((uint)ControlID.PaCButton15 - (uint)ControlID.PaCButton1) + 1; i++)
			{
				Button btn = (Button)mFlowWindows[2].GetChildByID((uint)ControlID.PaCButton1 + i, true);
				btn.Visible = false;
				btn.Selected = false;
			}
		}

		/// <summary>
		/// Shows one button per eligible Sim, up to the eight in the layout, and hides the rest.
		/// Each button's Tag holds the Sim's display name as a string, which OnSimClicked and the
		/// breadcrumb read back. Its image is the Sim's small thumbnail.
		/// </summary>
		private void UpdateSimList()
		{
			List<SimInfo> simList = mWizardModel.GetEligibleSims();
			ResourceKey sim_item_layout_key = ResourceKey.CreateUILayoutKey("PassportSimEntry", 0);

			uint i = 0;
			for (; i < simList.Count; i++)
			{
				Button btn = mFlowWindows[1].GetChildByID((uint)ControlID.PaSSimButton1 + i, true) as Button;
				SimInfo si = simList[(int)i] as SimInfo;
				btn.Tag = Responder.Instance.PassportModel.GetSimName(si.mGuid);

				ThumbnailKey simThumb = Responder.Instance.HudModel.GetThumbnailForGameObject(si.mGuid, ThumbnailSize.Small, 1);

				MultiDrawable drawy = btn.Drawable as MultiDrawable;
				ImageDrawable imageControl = drawy[0] as ImageDrawable;
				imageControl.Image = UIManager.GetThumbnailImage(simThumb);
				btn.TooltipText = Responder.Instance.PassportModel.SimToolTip(si.mGuid);

				// Update crumb trail currently selected sim if already chosen
				if (btn.Selected)
				{
					Text selectedText = mModalDialogWindow.GetChildByID((uint)ControlID.SimVenueBreadcrumbText, true) as Text;
					selectedText.Caption = btn.Tag as string;
					StdDrawable drawy2 = mSelectedSimVenueWindow.Drawable as StdDrawable;
					drawy2[DrawableBase.ControlStates.kNormal] = ((ImageDrawable)((MultiDrawable)btn.Drawable)[0]).Image;
					mSelectedSimVenueWindow.Invalidate();
				}
			}

			for (; i < (uint)ControlID.PaSSimButton8 - (uint)ControlID.PaSSimButton1 + 1; i++)
			{
				Button btn = mFlowWindows[1].GetChildByID((uint)ControlID.PaSSimButton1 + i, true) as Button;
				btn.Visible = false;
			}
		}

		/// <summary>
		/// Swaps the friend list for the loading icon and asks the model for friends. ShowFriends
		/// reverses the swap when the data arrives. The page label is refreshed now from the
		/// current counts and again in ShowFriends. The friend breadcrumb shows either the
		/// all-friends image or the chosen friend's profile name and thumbnail.
		/// </summary>
		private void UpdateFriendSet()
		{
			Window wind = mModalDialogWindow.GetChildByID((uint)ControlID.PaFFriendContainer, true) as Window;
			wind.Visible = false;
			wind = mModalDialogWindow.GetChildByID((uint)ControlID.FriendLoadingIcon, true) as Window;
			wind.Visible = true;
			mWizardModel.RequestFriends(ShowFriends);
			UpdatePageNum();

			if (mCurrentFriendId == -1)
			{
				Text selectedText = mModalDialogWindow.GetChildByID((uint)ControlID.FriendBreadcrumbText, true) as Text;
				selectedText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:SortStringAllFriends");
				StdDrawable drawy2 = mSelectedFriendWindow.Drawable as StdDrawable;
				drawy2[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("AllFriendsSelected", 0));
				mSelectedFriendWindow.Invalidate();
			}
			else
			{
				Text selectedText = mModalDialogWindow.GetChildByID((uint)ControlID.FriendBreadcrumbText, true) as Text;

				selectedText.Caption = Sims3.SimIFace.SocialFeatures.Profile.GetProfileName(mCurrentFriendId);

				Sims3.SimIFace.ResourceKey friendResKey = Sims3.SimIFace.SocialFeatures.Profile.GetProfileImage(mCurrentFriendId);
				// Builds a new resource key that keeps the profile image's instance id, with the
				// type value given here and group 0. That key is what the medium thumbnail is
				// looked up by.
				Sims3.SimIFace.ResourceKey reKey = new Sims3.SimIFace.ResourceKey(friendResKey.InstanceId, 0xDC0FB990, 0);
				Sims3.SimIFace.ThumbnailKey friendThumbKey = new Sims3.SimIFace.ThumbnailKey(reKey, Sims3.SimIFace.ThumbnailSize.Medium);
				
				StdDrawable drawy2 = mSelectedFriendWindow.Drawable as StdDrawable;

				drawy2[DrawableBase.ControlStates.kNormal] = UIManager.GetThumbnailImage(friendThumbKey);
				mSelectedFriendWindow.Invalidate();
			}
		}

		/// <summary>
		/// Callback for friend requests. It recomputes the page count by rounding up, for example
		/// 37 friends / 15 gives 2 with remainder 7, so 3 pages. It then fills buttons for the
		/// slice of friends on mCurrentPage. On page 2 that slice is indices 30 to 36, so 7 buttons
		/// are shown and 8 are hidden. The result argument is not read; counts and entries come
		/// from the model and the social-feature queries.
		/// </summary>
		private void ShowFriends(object result)
		{
			mNumFriends = (int)mWizardModel.GetNumberOfFriends();
			mNumPages = mNumFriends / MAX_FRIENDS_PER_PAGE;
			if ((mNumFriends % MAX_FRIENDS_PER_PAGE) > 0)
			{
				mNumPages++;
			}

			Window wind = mModalDialogWindow.GetChildByID((uint)ControlID.FriendLoadingIcon, true) as Window;
			wind.Visible = false;
			wind = mModalDialogWindow.GetChildByID((uint)ControlID.PaFFriendContainer, true) as Window;
			wind.Visible = true;

			int startIndex = mCurrentPage * MAX_FRIENDS_PER_PAGE;
			int endIndex;
			// Caps the slice at one page. Otherwise it ends at the last friend, since startIndex
			// plus the remainder equals mNumFriends.
			if ((mNumFriends - startIndex) > MAX_FRIENDS_PER_PAGE)
			{
				endIndex = startIndex + MAX_FRIENDS_PER_PAGE;
			}
			else
			{
				endIndex = startIndex + (mNumFriends - startIndex);
			}

			int index = 0;

			while (startIndex < endIndex)
			{
				Button btn = wind.GetChildByIndex((uint)index) as Button;
				btn.Visible = true;
				// The Tag holds the friend's nucleus id as a long, looked up by absolute index
				// among accepted friends. OnFriendClicked and the selection test below read it
				// back.
				btn.Tag = Sims3.SimIFace.SocialFeatures.Friends.GetNucleusID(Sims3.SimIFace.SocialFeatures.Accounts.GetID(), (uint)startIndex, Sims3.SimIFace.CRFRIENDSTATUS.kAccepted);
				Window imageWindow = btn.GetChildByID(1, true) as Window;
				Text buttonText = btn.GetChildByID(2, true) as Text;
				imageWindow.TooltipText = Sims3.SimIFace.SocialFeatures.Friends.GetCrossroadsName(Sims3.SimIFace.SocialFeatures.Accounts.GetID(), (uint)startIndex, Sims3.SimIFace.CRFRIENDSTATUS.kAccepted);
				buttonText.Caption = Sims3.SimIFace.SocialFeatures.Friends.GetCrossroadsName(Sims3.SimIFace.SocialFeatures.Accounts.GetID(), (uint)startIndex, Sims3.SimIFace.CRFRIENDSTATUS.kAccepted);
				btn.TooltipText = buttonText.Caption;

				if (imageWindow != null)
				{
					Sims3.SimIFace.ResourceKey iconKey = Sims3.SimIFace.SocialFeatures.Friends.GetFriendImage(Sims3.SimIFace.SocialFeatures.Accounts.GetID(), (uint)startIndex, Sims3.SimIFace.CRFRIENDSTATUS.kAccepted);
					// The icon download is waited on before the thumbnail is applied to the image
					// child.
					Sims3.SimIFace.OnlineFeatures.WaitForDownload(iconKey.InstanceId);
					imageWindow.SetImageThumbnail(iconKey, Sims3.SimIFace.ThumbnailSize.Medium);
				}

				// With all friends chosen (-1), every shown button is selected. Otherwise only the
				// button whose id matches mCurrentFriendId is.
				if (mCurrentFriendId == (long)btn.Tag || mCurrentFriendId == -1)
				{
					btn.Selected = true;
				}
				else
				{
					btn.Selected = false;
				}

				startIndex++;
				index++;
			}

			for (; index < MAX_FRIENDS_PER_PAGE; index++)
			{
				Button btn = wind.GetChildByIndex((uint)index) as Button;
				btn.Visible = false;
			}

			UpdatePageNum();
			UpdateNavigationButtons();
		}

		/// <summary>
		/// Enables the paging buttons from the current slice. Back and to-front need startIndex
		/// &gt; 0. Forward and to-end need friends beyond endIndex. The multi-page buttons need
		/// kNumPagesToSkip pages of room. For example, on page 0 of 3 pages with 37 friends: start
		/// 0, end 15, so back is off and forward is on; 0 + 10 &lt; 3 is false, so multi-forward is
		/// off.
		/// </summary>
		private void UpdateNavigationButtons()
		{
			int startIndex = mCurrentPage * MAX_FRIENDS_PER_PAGE;
			int endIndex;
			if ((mNumFriends - startIndex) > MAX_FRIENDS_PER_PAGE)
			{
				endIndex = startIndex + MAX_FRIENDS_PER_PAGE;
			}
			else
			{
				endIndex = startIndex + (mNumFriends - startIndex);
			}

			if (startIndex > 0)
			{
				mPageBackBeginning.Enabled = true;
				mPageBackSingle.Enabled = true;
			}
			else
			{
				mPageBackBeginning.Enabled = false;
				mPageBackSingle.Enabled = false;
			}

			if (endIndex < mNumFriends)
			{
				mPageForwardEnd.Enabled = true;
				mPageForwardSingle.Enabled = true;
			}
			else
			{
				mPageForwardEnd.Enabled = false;
				mPageForwardSingle.Enabled = false;
			}

			// Multi-page back is enabled only from page 10 onward. PageBackTunableClick still
			// clamps to page 0.
			if ((mCurrentPage - kNumPagesToSkip) >= 0)
			{
				mPageBackTunable.Enabled = true;
			}
			else
			{
				mPageBackTunable.Enabled = false;
			}

			if ((mCurrentPage + kNumPagesToSkip) < mNumPages)
			{
				mPageForwardTunable.Enabled = true;
			}
			else
			{
				mPageForwardTunable.Enabled = false;
			}
		}

		private void OnCancelClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			EndDialog(CancelID);
			eventArgs.Handled = true;
		}

		/// <summary>
		/// Works out the value to hand to AcceptAndAdvance for the current step. If there is no
		/// internet connection, the model shows its error and the step does not change. If nothing
		/// is selected, the value stays 0.
		/// </summary>
		private void OnAcceptClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			long playerSelectionIndex = 0;
			if (!OnlineFeatures.IsConnectedToInternet())
			{
				mWizardModel.ShowConnectionError();
				return;
			}

			switch (mWizardModel.CurrentState)
			{
				case PassportWizardState.PickAVenue:
					for (uint i = (uint)ControlID.PaVParkButton; i <= (uint)ControlID.PaVBigShowButton; i++)
					{
						Button btn = mModalDialogWindow.GetChildByID(i, true) as Button;

						if (btn.Selected)
						{
							// Get the relative index
							playerSelectionIndex = (long)(i - (uint)ControlID.PaVParkButton);
							break;
						}
					}

					break;
				case PassportWizardState.PickASim:
					for (uint i = (uint)ControlID.PaSSimButton1; i <= (uint)ControlID.PaSSimButton8; i++)
					{
						Button btn = mModalDialogWindow.GetChildByID(i, true) as Button;

						if (btn.Selected)
						{
							// Get the relative index
							playerSelectionIndex = (long)(i - (uint)ControlID.PaSSimButton1);
							break;
						}
					}
					break;
				case PassportWizardState.PickAChallenge:
					for (uint i = (uint)ControlID.PaCButton1; i <= (uint)ControlID.PaCButton15; i++)
					{
						Button btn = mModalDialogWindow.GetChildByID(i, true) as Button;

						if (btn.Selected)
						{
							// For challenges the value is the challenge id stored in Tag, not the
							// button's position.
							playerSelectionIndex = (uint)btn.Tag;
							break;
						}
					}
					break;
				case PassportWizardState.PickAFriend:
					Window friendGotSelected = mModalDialogWindow.GetChildByID((uint)ControlID.SelectedFriend, true) as Window;
					// For friends the value is the chosen nucleus id, or -1 for all friends.
					playerSelectionIndex = mCurrentFriendId;
					break;
			}
			SetWindowState(mWizardModel.AcceptAndAdvance(playerSelectionIndex), true);
		}

		/// <summary>
		/// Mirrors the clicked venue's caption and normal-state image into the shared Sim/venue
		/// breadcrumb. It assumes the button's first drawable is a StdDrawable.
		/// </summary>
		private void OnVenueClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Text selectedText = mModalDialogWindow.GetChildByID((uint)ControlID.SimVenueBreadcrumbText, true) as Text;
			selectedText.Caption = sender.Caption;

			StdDrawable drawy = mSelectedSimVenueWindow.Drawable as StdDrawable;

			StdDrawable drawy2 = (StdDrawable)(((MultiDrawable)((Button)sender).Drawable)[0]);
			drawy[DrawableBase.ControlStates.kNormal] = drawy2[DrawableBase.ControlStates.kNormal];
			mSelectedSimVenueWindow.Invalidate();
		}

		/// <summary>
		/// Shows the clicked Sim's name, read from Tag as a string, and its thumbnail image in the
		/// shared Sim/venue breadcrumb.
		/// </summary>
		private void OnSimClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Text selectedText = mModalDialogWindow.GetChildByID((uint)ControlID.SimVenueBreadcrumbText, true) as Text;
			selectedText.Caption = (string)(sender.Tag);
			StdDrawable drawy = mSelectedSimVenueWindow.Drawable as StdDrawable;

			drawy[DrawableBase.ControlStates.kNormal] = ((ImageDrawable)((MultiDrawable)((Button)sender).Drawable)[0]).Image;
			mSelectedSimVenueWindow.Invalidate();
		}

		/// <summary>
		/// Shows the breadcrumb text the model gives for the clicked button's challenge id, and
		/// copies the button's image.
		/// </summary>
		private void OnChallengeClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Text selectedText = mModalDialogWindow.GetChildByID((uint)ControlID.ChallengeBreadCrumbText, true) as Text;
			selectedText.Caption = mWizardModel.GetCrumbStringForChallenge((uint)sender.Tag);
			StdDrawable drawy = mSelectedChallengeWindow.Drawable as StdDrawable;

			StdDrawable drawy2 = (StdDrawable)(((MultiDrawable)((Button)sender).Drawable)[0]);
			drawy[DrawableBase.ControlStates.kNormal] = drawy2[DrawableBase.ControlStates.kNormal];
			mSelectedChallengeWindow.Invalidate();
		}

		/// <summary>
		/// Makes the clicked friend the only selection: the id comes from Tag, all 15 buttons are
		/// cleared, and this one is selected. The breadcrumb then shows the friend's profile
		/// thumbnail and name.
		/// </summary>
		private void OnFriendClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			mCurrentFriendId = (long)sender.Tag;
			ClearFriendSelection();
			(sender as Button).Selected = true;

			mSelectedFriendWindow.SetImageThumbnail(Sims3.SimIFace.SocialFeatures.Profile.GetProfileImage(mCurrentFriendId), ThumbnailSize.Medium);

			Text selectedText = mModalDialogWindow.GetChildByID((uint)ControlID.FriendBreadcrumbText, true) as Text;
			selectedText.Caption = Sims3.SimIFace.SocialFeatures.Profile.GetProfileName(mCurrentFriendId);
		}

		/// <summary>
		/// Switches to the all-friends choice (-1) and sets the all-friends breadcrumb. Selecting
		/// all 15 buttons is deferred to a simulator task through SelectAllFriends.
		/// </summary>
		private void OnAllFriendsClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			mCurrentFriendId = -1;
			StdDrawable drawy2 = mSelectedFriendWindow.Drawable as StdDrawable;
			drawy2[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("AllFriendsSelected", 0));
			mSelectedFriendWindow.Invalidate();

			Text selectedText = mModalDialogWindow.GetChildByID((uint)ControlID.FriendBreadcrumbText, true) as Text;
			selectedText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport:SortStringAllFriends");

			Simulator.AddObject(new OneShotFunctionTask(SelectAllFriends));
		}

		/// <summary>
		/// Walks every child slot by index, including buttons hidden on a short last page.
		/// </summary>
		private void ClearFriendSelection()
		{
			Window wind = mModalDialogWindow.GetChildByID((uint)ControlID.PaFFriendContainer, true) as Window;

			for (uint i = 0; i < MAX_FRIENDS_PER_PAGE; i++)
			{
				Button btn = wind.GetChildByIndex(i) as Button;
				btn.Selected = false;
			}
		}

		private void SelectAllFriends()
		{
			Window wind = mModalDialogWindow.GetChildByID((uint)ControlID.PaFFriendContainer, true) as Window;
			for (uint i = 0; i < MAX_FRIENDS_PER_PAGE; i++)
			{
				Button btn = wind.GetChildByIndex(i) as Button;
				btn.Selected = true;
			}
		}

		/// <summary>
		/// Asks the model to move its friend page by one. Only on success is the friend list
		/// requested again through UpdateFriendSet. The page label is refreshed either way.
		/// mCurrentPage is not changed here.
		/// </summary>
		private void OnChangeFriendPage(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			bool successfulPageChange = false;

			switch ((ControlID)sender.ID)
			{
				case ControlID.PaFForwardOnePageButton:
					successfulPageChange = mWizardModel.FriendPageForwardOne();
					break;
				case ControlID.PaFBackOnePageButton:
					successfulPageChange = mWizardModel.FriendPageBackOne();
					break;
			}

			if (successfulPageChange)
			{
				UpdateFriendSet();
			}

			UpdatePageNum();
		}

		/// <summary>
		/// Writes a one-based page label from mCurrentPage and mNumPages. For example, mCurrentPage
		/// 1 of 3 pages shows "2 / 3". The label is looked up inside the friend step window and
		/// skipped if it is missing.
		/// </summary>
		private void UpdatePageNum()
		{
			int count = (int)mWizardModel.GetNumberOfFriends();
			Window wind = mModalDialogWindow.GetChildByID((uint)ControlID.PickFriendWindow, true) as Window;
			Text txt = wind.GetChildByID((uint)ControlID.FriendPageText, true) as Text;
			if (txt != null)
			{
				string totalNumLoc = (mCurrentPage + 1) + " / " + mNumPages;
				txt.Caption = totalNumLoc;
			}
		}

		/// <summary>
		/// Restores the breadcrumb text of the step being left. On the friend step it also puts the
		/// search controls back in their first-visit state before the model backs up a step.
		/// </summary>
		private void OnBackButtonClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			switch (mWizardModel.CurrentState)
			{
				case PassportWizardState.PickAChallenge:
					// Edit the breadcrumb for the challenge here
					Text challengeChosen = mModalDialogWindow.GetChildByID((uint)ControlID.ChallengeBreadCrumbText, true) as Text;
					challengeChosen.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport/Wizard:ChallengeCaption");

					break;
				case PassportWizardState.PickAFriend:
					Text friendOrPublic = mModalDialogWindow.GetChildByID((uint)ControlID.FriendBreadcrumbText, true) as Text;
					friendOrPublic.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Passport/Wizard:FriendCaption");

					// fix the search friends UI
					Button clearSearchButton = mModalDialogWindow.GetChildByID((uint)ControlID.PaFClearSearchButton, true) as Button;
					clearSearchButton.Visible = false;
					Button searchButton = mModalDialogWindow.GetChildByID((uint)ControlID.PaFSearchButton, true) as Button;
					searchButton.Enabled = false;
					Window searchWindow = mModalDialogWindow.GetChildByID((uint)ControlID.PaFSearchContainerWindow, true) as Window;
					searchWindow.Visible = true;
					TextEdit tf = mModalDialogWindow.GetChildByID((uint)ControlID.PaFSearchField, true) as TextEdit;
					// Removing the handler before adding it means it ends up attached exactly
					// once. Removing a delegate that is not attached does nothing, and the handler
					// may have removed itself after a first click.
					tf.MouseDown -= new UIEventHandler<UIMouseEventArgs>(OnTextEditPaFSearchMouseDown);
					tf.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnTextEditPaFSearchMouseDown);
					tf.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/SocialFeatures/Friends:Search") + Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Ellipsis");
					// A disabled field is how OnTextEditPaFSearchMouseDown recognises the next
					// click as a first click that should clear the placeholder.
					tf.Enabled = false;
					break;
			}

			SetWindowState(mWizardModel.BackUpStep(), false);
		}

		/// <summary>
		/// Runs only on the first click after the field is reset. It enables the field, clears the
		/// placeholder, applies the typing text style, gives the field keyboard focus, and then
		/// unhooks itself so later clicks leave typed text alone.
		/// </summary>
		private void OnTextEditPaFSearchMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			TextEdit searchTextEdit = sender as TextEdit;

			if (searchTextEdit != null)
			{
				// If it is not enabled, then it is the first click, so we should empty out the textedit window, then focus it
				if (!searchTextEdit.Enabled)
				{
					searchTextEdit.Enabled = true;

					searchTextEdit.Caption = string.Empty;
					searchTextEdit.TextStyle = 0x062EAE02;
					UIManager.SetFocus(InputContext.kICKeyboard, searchTextEdit);

					searchTextEdit.MouseDown -= new UIEventHandler<UIMouseEventArgs>(OnTextEditPaFSearchMouseDown);
				}
			}
		}

		/// <summary>
		/// Marks the request as a friend search and runs ShowSearchDialog on a simulator task. No
		/// shown code sets mFriendSearch back to false.
		/// </summary>
		private void OnSearchButtonClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			mFriendSearch = true;
			Simulator.AddObject(new OneShotFunctionTask(ShowSearchDialog));
		}

		/// <summary>
		/// Each paging handler moves mCurrentPage and requests one page of friends starting at
		/// mCurrentPage * 15 (page 3 gives offset 45), with ShowFriends as the callback. This one
		/// does nothing on page 0.
		/// </summary>
		private void PageBackSingleClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (mCurrentPage <= 0)
			{
				return;
			}

			mCurrentPage--;

			// Request the friends list from the current page
			Responder.Instance.ConnectedDialogModel.RequestFriendsList(mNucleusId, (uint)(mCurrentPage * MAX_FRIENDS_PER_PAGE), MAX_FRIENDS_PER_PAGE, CRFRIENDSTATUS_SEARCH.kALL, CRFRIENDSEARCH_SORT_FILTER.kMUTUAL, false, ShowFriends);
		}

		private void PageBackTunableClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Clamps to the first page. From page 12 this goes to page 2; from page 7 it goes to
			// page 0.
			if ((mCurrentPage - kNumPagesToSkip) <= 0)
			{
				mCurrentPage = 0;
			}
			else
			{
				mCurrentPage -= kNumPagesToSkip;
			}

			// Request the friends list from the current page
			Responder.Instance.ConnectedDialogModel.RequestFriendsList(mNucleusId, (uint)(mCurrentPage * MAX_FRIENDS_PER_PAGE), MAX_FRIENDS_PER_PAGE, CRFRIENDSTATUS_SEARCH.kALL, CRFRIENDSEARCH_SORT_FILTER.kMUTUAL, false, ShowFriends);
		}

		private void PageBackBeginningClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (mCurrentPage == 0)
			{
				return;
			}
			mCurrentPage = 0;

			Responder.Instance.ConnectedDialogModel.RequestFriendsList(mNucleusId, (uint)(mCurrentPage * MAX_FRIENDS_PER_PAGE), MAX_FRIENDS_PER_PAGE, CRFRIENDSTATUS_SEARCH.kALL, CRFRIENDSEARCH_SORT_FILTER.kMUTUAL, false, ShowFriends);
		}

		private void PageForwardSingleClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Already on the last page, so there is nothing to load.
			if (mCurrentPage >= (mNumPages - 1))
			{
				return;
			}

			mCurrentPage++;
			Responder.Instance.ConnectedDialogModel.RequestFriendsList(mNucleusId, (uint)(mCurrentPage * MAX_FRIENDS_PER_PAGE), MAX_FRIENDS_PER_PAGE, CRFRIENDSTATUS_SEARCH.kALL, CRFRIENDSEARCH_SORT_FILTER.kMUTUAL, false, ShowFriends);
		}

		private void PageForwardTunableClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Clamps to the last page. With 20 pages, page 2 goes to page 12 and page 15 goes to
			// page 19.
			if ((mCurrentPage + kNumPagesToSkip) >= mNumPages)
			{
				mCurrentPage = mNumPages - 1;
			}
			else
			{
				mCurrentPage += kNumPagesToSkip;
			}

			// Request the friends list from the current page
			Responder.Instance.ConnectedDialogModel.RequestFriendsList(mNucleusId, (uint)(mCurrentPage * MAX_FRIENDS_PER_PAGE), MAX_FRIENDS_PER_PAGE, CRFRIENDSTATUS_SEARCH.kALL, CRFRIENDSEARCH_SORT_FILTER.kMUTUAL, false, ShowFriends);
		}

		private void PageForwardEndClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (mCurrentPage >= (mNumPages - 1))
			{
				return;
			}
			mCurrentPage = mNumPages - 1;
			Responder.Instance.ConnectedDialogModel.RequestFriendsList(mNucleusId, (uint)(mCurrentPage * MAX_FRIENDS_PER_PAGE), MAX_FRIENDS_PER_PAGE, CRFRIENDSTATUS_SEARCH.kALL, CRFRIENDSEARCH_SORT_FILTER.kMUTUAL, false, ShowFriends);
		}

		/// <summary>
		/// Reloads the normal friend list, which also resets the friend breadcrumb, and swaps the
		/// clear button back to the search box. mCurrentPage keeps its value.
		/// </summary>
		private void OnClearSearchResults(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			UpdateFriendSet();

			Button btn = mModalDialogWindow.GetChildByID((uint)ControlID.PaFClearSearchButton, true) as Button;
			btn.Visible = false;
			Window wind = mModalDialogWindow.GetChildByID((uint)ControlID.PaFSearchContainerWindow, true) as Window;
			wind.Visible = true;
		}

		/// <summary>
		/// Ends the model's flow before the base dialog is torn down. This runs both from EndDialog
		/// and from the using blocks in Show and StartHostWizard.
		/// </summary>
		public override void Dispose()
		{
			mWizardModel.EndFlow();

			base.Dispose();
		}

		/// <summary>
		/// Handles the dialog's OK trigger. If the search field has keyboard focus and holds text,
		/// a search is started instead of accepting. If no text edit has focus, the current step is
		/// accepted. Unlike the search button, this path does not require four characters;
		/// ShowSearchDialog rejects one to three characters with a message.
		/// </summary>
		public override void OnTriggerOk()
		{
			// if we're editing a text box on the friend page, fire a search message
			TextEdit focused = UIManager.GetFocus(InputContext.kICKeyboard) as TextEdit;
			if(focused != null)
			{
				if (focused.Enabled && !String.IsNullOrEmpty(focused.Caption) && focused.Caption.Length != 0 && focused.ID == (uint)ControlID.PaFSearchField)
				{
					OnSearchButtonClicked(null, null);
					return;
				}
			}
			else
			{
				// just accept normally
				OnAcceptClicked(null, null);
			}
		}

		#region STATIC functions

		/// <summary>
		/// Does nothing while a screen grab is in progress. The using block disposes the controller
		/// once StartModal returns.
		/// </summary>
		public static void Show()
		{
			if (ScreenGrabController.InProgress) return;

			using (PassportWizardController controller = new PassportWizardController())
			{
				controller.StartModal();
			}
		}

		/// <summary>
		/// Same as Show, except that the window for the model's current step is shown before the
		/// dialog goes modal.
		/// </summary>
		public static void StartHostWizard()
		{
			if (ScreenGrabController.InProgress) return;

			using (PassportWizardController controller = new PassportWizardController())
			{
				controller.InitHostWizard();
				controller.StartModal();
			}
		}

		#endregion

		/// <summary>
		/// Runs on a simulator task. It reads the search text and, if it has 1 to 3 characters,
		/// shows an invalid-search message and returns. Otherwise it resets to page 0 and requests
		/// up to 15 matches, sorted alphabetically with the mutual filter, with
		/// FriendSearchResultsReady as the callback.
		/// </summary>
		private void ShowSearchDialog()
		{
			ILocalizationModel localModel = Responder.Instance.LocalizationModel;
			TextEdit friendNameTextEdit = (TextEdit)mModalDialogWindow.GetChildByID((uint)ControlID.PaFSearchField, true);
			mFindFriendString = friendNameTextEdit.Caption.ToString();

			if (mFindFriendString.Length < 4 && mFindFriendString.Length != 0)
			{
				SimpleMessageDialog.Show(localModel.LocalizeString("UI/Caption/SocialFeatures:FindFriendInvalidSearchTitle"), localModel.LocalizeString("UI/Caption/SocialFeatures:FindFriendInvalidSearchBody"), ModalDialog.PauseMode.PauseTask);
				return;
			}

			mCurrentPage = 0;

			CRFRIENDSEARCH_SORT_FILTER SortFilter = CRFRIENDSEARCH_SORT_FILTER.kMUTUAL;
			CRFRIENDSEARCH_SORT_TYPE SortType = CRFRIENDSEARCH_SORT_TYPE.kALPHABETICAL;

			Responder.Instance.ConnectedDialogModel.RequestSearchUsersList(Sims3.SimIFace.SocialFeatures.Accounts.GetID(), mFindFriendString, mFriendSearch, CRGAMES.kSIMCITY,
				(uint)mCurrentPage, MAX_FRIENDS_PER_PAGE , SortFilter, SortType, FriendSearchResultsReady);
		}

		/// <summary>
		/// Shows the results, then swaps the search box for the clear-search button, which
		/// OnClearSearchResults swaps back.
		/// </summary>
		private void FriendSearchResultsReady(object result)
		{
			ShowSearchedFriends(null);

			Button btn = mModalDialogWindow.GetChildByID((uint)ControlID.PaFClearSearchButton, true) as Button;                
			btn.Visible = true;
			Window wind = mModalDialogWindow.GetChildByID((uint)ControlID.PaFSearchContainerWindow, true) as Window;
			wind.Visible = false;
		}

		/// <summary>
		/// Same layout as ShowFriends, but counts, ids, names and icons come from the
		/// social-feature search results. The slice length is the total result count capped at 15.
		/// For example, 9 results fill buttons 0 to 8 and hide the other 6, and 40 results fill all
		/// 15.
		/// </summary>
		private void ShowSearchedFriends(object result)
		{
			uint numFriends = Sims3.SimIFace.SocialFeatures.Friends.GetNumberOfSearchResults();
			mNumFriends = (int)numFriends;

			mNumPages = mNumFriends / MAX_FRIENDS_PER_PAGE;
			if ((mNumFriends % MAX_FRIENDS_PER_PAGE) > 0)
			{
				mNumPages++;
			}

			// Runs before the buttons are filled, using the result-based counts just computed.
			UpdateNavigationButtons();
			Window wind = mModalDialogWindow.GetChildByID((uint)ControlID.FriendLoadingIcon, true) as Window;
			wind.Visible = false;
			wind = mModalDialogWindow.GetChildByID((uint)ControlID.PaFFriendContainer, true) as Window;
			wind.Visible = true;

			uint startIndex = (uint)mCurrentPage * MAX_FRIENDS_PER_PAGE;
			uint endIndex = startIndex + ((numFriends > MAX_FRIENDS_PER_PAGE) ? MAX_FRIENDS_PER_PAGE : numFriends);

			int index = 0;

			while (startIndex < endIndex)
			{
				Button btn = wind.GetChildByIndex((uint)index) as Button;
				btn.Visible = true;
				btn.Tag = Sims3.SimIFace.SocialFeatures.Friends.GetSearchResultNucleusID(startIndex);
				Window imageWindow = btn.GetChildByID(1, true) as Window;
				Text buttonText = btn.GetChildByID(2, true) as Text;
				buttonText.Caption = Sims3.SimIFace.SocialFeatures.Friends.GetSearchResultCrossroadsName(startIndex);
				btn.TooltipText = buttonText.Caption;

				if (imageWindow != null)
				{
					ResourceKey iconKey = Sims3.SimIFace.SocialFeatures.Friends.GetSearchResultImageKey(startIndex);
					OnlineFeatures.WaitForDownload(iconKey.InstanceId);
					imageWindow.SetImageThumbnail(iconKey, ThumbnailSize.Medium);
				}

				// Uses the same selection rule as ShowFriends: every button is selected while -1
				// (all friends) is in effect, otherwise only the button whose id matches the
				// chosen friend.
				if (mCurrentFriendId == (long)btn.Tag || mCurrentFriendId == -1)
				{
					btn.Selected = true;
				}
				else
				{
					btn.Selected = false;
				}

				startIndex++;
				index++;
			}

			for (; index < MAX_FRIENDS_PER_PAGE; index++)
			{
				Button btn = wind.GetChildByIndex((uint)index) as Button;
				btn.Visible = false;
			}

			UpdatePageNum();
		}

	}
}
