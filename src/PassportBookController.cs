/*
 * Drives the modal passport book dialog: a home page, an outbound page of career challenges for
 * sending a Sim away, and an inbound page of venue challenges for hosting one. A constructor looks
 * up the layout's pages and controls and wires their click handlers; the page-update methods then
 * fill challenge slots, tooltips, backgrounds and reward progress for whichever page button was
 * clicked. The home page lists away Sims, a host invite and wall-post ads, and is rebuilt on
 * passport model callbacks and after wizards. Clicks are queued as one-shot simulator tasks that
 * launch the send or host wizard and close or refresh the dialog from the wizard's exit state.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.Gameflow;
using Sims3.SimIFace.VideoRecording;
using Sims3.UI.CAS;
using Sims3.UI.Hud;

namespace Sims3.UI
{

	/// <summary>
	/// Modal dialog that pauses the simulator while open. Build it through Show or
	/// ShowByChallengeId so the tutorial and screen-grab guards run and Dispose unregisters the
	/// passport model callback.
	/// </summary>
	public class PassportBookController : ModalDialog
	{
		/// <summary>
		/// Control IDs of the passport layout. Members without a value take the previous member
		/// plus one, so StampHolderWindow is 213462052 and ChallengePageChallengeStart is
		/// 205844913. Several names share a value on purpose, and the methods below often use the
		/// raw numbers rather than these names.
		/// </summary>
		private enum ControlIDs : uint
		{
			HomeTabButton = 210358336u,
			CloseButton = 205602048u,
			HomePageWindow = 205591824u,
			OutboundPageWindow = 205592240u,
			InboundPageWindow = 205592256u,
			RubberStampWindow = 213462051u,
			/// <summary>
			/// Value 213462052; the constructors store this window in mStampWindow, while the
			/// RubberStampWindow child inside it is the part that gets moved.
			/// </summary>
			StampHolderWindow,
			ChallengePageTitle = 205844912u,
			/// <summary>
			/// Value 205844913, the first challenge slot window; slot i has ID 205844913 + i on
			/// both the outbound and inbound challenge pages.
			/// </summary>
			ChallengePageChallengeStart,
			ChallengePageButton = 206720288u,
			/// <summary>
			/// Value 206720289, the image window inside each challenge slot, next to the slot's
			/// ChallengePageButton (206720288).
			/// </summary>
			ChallengeButtonImage,
			PostDateText = 217091328u,
			OutboundHomeButton = 205839664u,
			OutboundMagicianButton = 205839666u,
			/// <summary>
			/// Values 205839667 and 205839668 for the performer and singer tab buttons.
			/// </summary>
			OutboundPerformerButton,
			OutboundSingerButton,
			OutboundHomeSimList = 205856144u,
			OutboundSectionButtonsStart = 214007136u,
			/// <summary>
			/// Loops over the section buttons stop before this value, so only the three outbound
			/// section buttons (214007136 to 214007138) are visited.
			/// </summary>
			OutboundSectionButtonsEnd = 214007139u,
			/// <summary>
			/// Same value as OutboundSectionButtonsStart, so a switch case on the start name
			/// matches the singer section button.
			/// </summary>
			SingerSectionButton = 214007136u,
			MagicianSectionButton,
			PerformerSectionButton,
			InboundHomeButton = 206121152u,
			InboundParkButton,
			InboundHangoutButton,
			InboundBistroButton,
			InboundPrivateButton,
			InboundBigShowButton,
			InboundSectionButtonsStart = 213994064u,
			/// <summary>
			/// Exclusive loop bound: the five inbound section buttons run from 213994064 (park) to
			/// 213994068 (big show).
			/// </summary>
			InboundSectionButtonsEnd = 213994069u,
			/// <summary>
			/// Same value as InboundSectionButtonsStart, so a case on the start name also matches
			/// the park section button.
			/// </summary>
			ParkSectionButton = 213994064u,
			HangoutSectionButton,
			BistroSectionButton,
			PrivateSectionButton,
			BigShowSectionButton,
			OutboundChallengeHomePage = 205840096u,
			/// <summary>
			/// Value 205840097; the outbound challenge page follows the outbound home page
			/// (205840096), and the inbound home and venue pages follow as 205840098 and 205840099.
			/// </summary>
			OutboundCareerChallengePage,
			InboundChallengeHomePage,
			InboundVenueChallengePage,
			HostSimButton = 206641408u,
			/// <summary>
			/// Value 206641409, the send-Sim button refreshed by UpdateSendSim; HostSimButton is
			/// 206641408.
			/// </summary>
			SendSimButton,
			RecentChallenge1,
			RecentChallenge2,
			RecentChallenge3,
			HomePageSimList = 206706576u,
			/// <summary>
			/// Value 206706577, the scroll window whose wheel events go to OnHWAMouseWheel.
			/// </summary>
			HomePageScrollWindow,
			NoAdsText = 218112032u,
			ScrollingWindow = 219332304u,
			AwaySimsSectionWindow = 219338448u,
			HostInviteSection = 219428224u,
			/// <summary>
			/// These small IDs (HostVenue 5, HostFriend 2, VenueName 3, HostFriendName 4) are the
			/// host-invite image and text children that the constructor hides and
			/// UpdateHostInviteSection fills.
			/// </summary>
			HostVenue = 5u,
			HostFriend = 2u,
			VenueName,
			HostFriendName,
			UnlockableImage = 215867888u,
			/// <summary>
			/// Values 215867889 and 215867890 for the reward progression text and reward
			/// description.
			/// </summary>
			UnlockableProgressionText,
			UnlockableDescText
		}
		/// <summary>
		/// Low bit of a challenge ID; StartStampAnimation reads a set bit as a career (outbound)
		/// challenge and a clear bit as a venue (inbound) one.
		/// </summary>
		private const uint IS_OUTBOUND_CHALLENGE_FLAG = 1u;
		/// <summary>
		/// Static, so the last tab chosen through OnTabButtonSelect stays stored across dialog
		/// instances.
		/// </summary>
		private static ControlIDs mSelectedTab = ControlIDs.HomeTabButton;
		private Window mHomePageWindow = null;
		private Window mOutboundWindow = null;
		private Window mInboundWindow = null;
		private Window mOutboundChallengePage = null;
		private Window mOutboundHomePage = null;
		private Window mInboundChallengePage = null;
		private Window mInboundHomePage = null;
		private Window mStampWindow = null;
		private BiStateControllerEffect mStampInEffect = null;
		private Window mPageRewardImage = null;
		private Text mPageRewardProgressionText = null;
		private Text mPageRewardDesc = null;
		/// <summary>
		/// Passport model taken from Responder in the constructors; every challenge list, image,
		/// tooltip and progression lookup goes through it.
		/// </summary>
		private IPassportModel mCurrentPassport = null;
		/// <summary>
		/// Layout used for each wall-post ad that UpdateHWA adds to the home page.
		/// </summary>
		private static string kThreadLayoutName = "HelpWantedAd";
		private static string kLayoutName = "PassportDialog";
		private static int kExportID = 1;
		/// <summary>
		/// Static so SetSpeedToPrePassportSpeed can restore it without an instance; each
		/// constructor overwrites it with the speed current at opening.
		/// </summary>
		private static GameSpeed mSpeedWhenPassportWasOpened;
		/// <summary>
		/// Venue job IDs compared with OptionsModel.GetJobIdFromChallengeId and passed as the venue
		/// ID to GetChallengeIdListForVenue; members after GigPark follow by one (bistro 202913439
		/// through big show 202913442).
		/// </summary>
		private enum PassportGigTypes : int
		{
			GigPark = 202913438,
			GigBistro,
			GigHangout,
			GigPrivate,
			GigBigShow
		}
		/// <summary>
		/// Career IDs compared with OptionsModel.GetCareerFromChallengeId and passed to
		/// GetChallengeIdListForCareer. DjCareer has no case in the switches below, so a DJ
		/// challenge falls to the Magician default.
		/// </summary>
		private enum PassportCareerTypes : ulong
		{
			MagicianCareer = 18577542249709120ul,
			SingerCareer = 18577542249709136ul,
			PerformanceArtistCareer = 18577542249709152ul,
			DjCareer = 8593712788076236464ul
		}
		/// <summary>
		/// Key of the KeyValuePair stored in a button's Tag. The value is a boxed 0 for the two
		/// plain buttons, a uint challenge ID for the challenge keys, an ObjectGuid for
		/// SendSimClicked, and a PassportAdItem for the ad keys.
		/// </summary>
		private enum WizardActionType : int {
			HostButtonClicked = 0,
			SendButtonClicked,
			SendChallengeClicked,
			SendSimClicked,
			SendAdClicked,
			HostChallengeClicked,
			HostAdClicked
		}
		/// <summary>
		/// Opens the book on the home page. The base call loads export 1 of the PassportDialog
		/// layout and pauses the simulator while the dialog is up.
		/// </summary>
		public PassportBookController ()
			: base (kLayoutName, kExportID, true, ModalDialog.PauseMode.PauseSimulator, (string)null)
		{
			mSpeedWhenPassportWasOpened = Responder.Instance.ClockSpeedModel.CurrentGameSpeed;
			mCurrentPassport = Responder.Instance.PassportModel;
			// Closes the pending help-wanted-ad offline message before the book appears.
			ConnectedOfflineMsg.CloseStatic(ConnectedOfflineMsg.MsgTypes.PendingHWAs);
			if (Sims3.SimIFace.VideoRecording.VideoRecorder.Status
				== Sims3.SimIFace.VideoRecording.Status.Recording) {
				// Stop video recorder before opening passport book
				UIUtils.StopVideoRecorder();
			}
			// Every control lookup sits inside the try; any exception while wiring the layout ends
			// the dialog instead of leaving it half built.
			if (mModalDialogWindow != null) {
				try {
					// IDs 5, 2, 3 and 4 are HostVenue, HostFriend, VenueName and HostFriendName.
					// They and the host-invite section start hidden until UpdateHostInviteSection
					// finds an invite.
					Window defaultTaskKey = mModalDialogWindow.GetChildByID(5u, true) as Window;
					defaultTaskKey.Visible = false;
					Window hostInviteFriend = mModalDialogWindow.GetChildByID(2u, true) as Window;
					hostInviteFriend.Visible = false;
					Text txtAdTitle = mModalDialogWindow.GetChildByID(3u, true) as Text;
					txtAdTitle.Visible = false;
					Text txtAuthor = mModalDialogWindow.GetChildByID(4u, true) as Text;
					txtAuthor.Visible = false;
					Window hostInviteSection = mModalDialogWindow.GetChildByID(219428224u, true) as Window;
					hostInviteSection.Visible = false;
					mHomePageWindow = (mModalDialogWindow.GetChildByID (205591824u, true) as Window);
					mOutboundWindow = (mModalDialogWindow.GetChildByID (205592240u, true) as Window);
					mInboundWindow = (mModalDialogWindow.GetChildByID (205592256u, true) as Window);
					mOutboundChallengePage = (mModalDialogWindow.GetChildByID (205840097u, true) as Window);
					mOutboundHomePage = (mModalDialogWindow.GetChildByID (205840096u, true) as Window);
					mInboundChallengePage = (mModalDialogWindow.GetChildByID (205840099u, true) as Window);
					mInboundHomePage = (mModalDialogWindow.GetChildByID (205840098u, true) as Window);
					mStampWindow = (mModalDialogWindow.GetChildByID (213462052u, true) as Window);
					// The first effect on the stamp holder plays the stamp in and out;
					// StartStampAnimation and OnInTransitionFinished trigger it.
					mStampInEffect = (mStampWindow.EffectList[0] as BiStateControllerEffect);
					Button button = mModalDialogWindow.GetChildByID (205602048u, true) as Button;
					button.Click += new UIEventHandler<UIButtonClickEventArgs> (OnCloseButtonClick);
					button = mModalDialogWindow.GetChildByID (210358336u, true) as Button;
					button.Click += new UIEventHandler<UIButtonClickEventArgs> (OnTabButtonSelect);
					mPageRewardImage = (mModalDialogWindow.GetChildByID (215867888u, true) as Window);
					mPageRewardProgressionText = (mModalDialogWindow.GetChildByID (215867889u, true) as Text);
					mPageRewardDesc = (mModalDialogWindow.GetChildByID (215867890u, true) as Text);
					int current;
					int max;
					// The reward panel starts on the overall "Uber" progression, shown as
					// current/max, e.g. 4 of 20 gives "4/20".
					mCurrentPassport.GetPageProgression ("Uber", out current, out max);
					mPageRewardProgressionText.Caption = current + "/" + max;
					mPageRewardDesc.Caption = Responder.Instance.LocalizationModel.LocalizeString ("Ui/Caption/Passport/Unlocks:UberChallengeDesc", new object[0]);
					ScrollWindow swScroller = mModalDialogWindow.GetChildByID (206706577u, true) as ScrollWindow;
					// ArrowDelta is also the step OnHWAMouseWheel multiplies by, so 75 pixels per
					// wheel notch.
					swScroller.VerticalScrollBar.ArrowDelta = 75; // Bring the scroll bar faster
					swScroller.MouseWheel += new UIEventHandler<UIMouseEventArgs>(OnHWAMouseWheel);
					// Fills the outbound home Sim list and sets the outbound background before the
					// controls are wired.
					UpdateOutboundPage(205839664u);
					SetupOutboundControls();
					SetupInboundControls();
					SetupHomePageControls();
					// UpdateHomePage runs later as a one-shot simulator task rather than inline;
					// it waits on portrait downloads and requests the ad list.
					Simulator.AddObject(new OneShotFunctionTask(UpdateHomePage));
				}
				catch (Exception) {
					// If there was a bad layout exception, just exit the dialog
					EndDialog(CancelID);
				}
			}
			// Set after the layout block, so OnCloseButtonClick ends the dialog with the close
			// button's ID.
			CancelID = (uint)ControlIDs.CloseButton;
		}

		/// <summary>
		/// Scrolls the ad list by moving the ScrollingWindow child inside the scroll window, then
		/// lets the scroll window update. Nothing moves when the vertical scroll bar is hidden.
		/// </summary>
		void OnHWAMouseWheel (WindowBase sender, UIMouseEventArgs eventArgs)
		{
			ScrollWindow swScroller = sender as ScrollWindow;
			WindowBase awaySimsSection = sender.GetChildByID ((uint)ControlIDs.ScrollingWindow, true);
			if (swScroller.VerticalScrollBar.Visible) {
				// One notch per 100 delta units, negated so a positive (upward) delta gives a
				// negative step; a delta of 240 gives -2.
				int amountOfScrolling = -(eventArgs.MouseWheelDelta / 100);
				if (amountOfScrolling == 0) {
					// Small deltas such as 40 divide to 0, so the step becomes one notch in the
					// delta's direction.
					amountOfScrolling = eventArgs.MouseWheelDelta < 0 ? 1 : -1;
				}
				// Scrolling only goes ahead when the bar is not already at the end it would move
				// toward.
				if ((amountOfScrolling < 0 && (!swScroller.VerticalScrollBar.AtTop ())) ||
				    (amountOfScrolling > 0 && (!swScroller.VerticalScrollBar.AtBottom ()))) {
					int scrollAmount = amountOfScrolling * swScroller.VerticalScrollBar.ArrowDelta;
					// Clamps so Value never drops below MinValue. Example: Value 30, MinValue 0,
					// one notch up gives -75, and 30 - 75 is below 0, so the step becomes -30.
					scrollAmount = (swScroller.VerticalScrollBar.Value + scrollAmount) < swScroller.VerticalScrollBar.MinValue ? swScroller.VerticalScrollBar.MinValue - swScroller.VerticalScrollBar.Value : scrollAmount;
					// Clamps so Value + step never passes UpperBoundValue - VisibleRange. Example:
					// Value 500, upper bound 800, visible range 250 gives a 550 limit, so a +75
					// step becomes +50.
					scrollAmount = (swScroller.VerticalScrollBar.Value + scrollAmount) > (swScroller.VerticalScrollBar.UpperBoundValue - swScroller.VerticalScrollBar.VisibleRange) ? swScroller.VerticalScrollBar.UpperBoundValue - swScroller.VerticalScrollBar.VisibleRange - swScroller.VerticalScrollBar.Value : scrollAmount;

					// Content moves opposite to the step: a -30 step pushes the section 30 pixels
					// down and shows more of its top.
					awaySimsSection.Position = new Vector2 (awaySimsSection.Position.x, awaySimsSection.Position.y - scrollAmount);
					swScroller.Update ();
				}
			}
		}

		/// <summary>
		/// Opens the book on the page holding challengeID and plays the stamp animation on that
		/// challenge's slot. The controls are wired as in the parameterless constructor, but
		/// outside a try block.
		/// </summary>
		public PassportBookController (uint challengeID)
			: base (kLayoutName, kExportID, true, ModalDialog.PauseMode.PauseSimulator, (string) null)
		{
			mSpeedWhenPassportWasOpened = Responder.Instance.ClockSpeedModel.CurrentGameSpeed;
			mCurrentPassport = Responder.Instance.PassportModel;
			if (Sims3.SimIFace.VideoRecording.VideoRecorder.Status
				== Sims3.SimIFace.VideoRecording.Status.Recording) {
				// Stop video recorder before opening passport book
				UIUtils.StopVideoRecorder();
			}
			if (mModalDialogWindow != null) {
				mHomePageWindow = (mModalDialogWindow.GetChildByID (205591824u, true) as Window);
				mOutboundWindow = (mModalDialogWindow.GetChildByID (205592240u, true) as Window);
				mInboundWindow = (mModalDialogWindow.GetChildByID (205592256u, true) as Window);
				mOutboundChallengePage = (mModalDialogWindow.GetChildByID (205840097u, true) as Window);
				mOutboundHomePage = (mModalDialogWindow.GetChildByID (205840096u, true) as Window);
				mInboundChallengePage = (mModalDialogWindow.GetChildByID (205840099u, true) as Window);
				mInboundHomePage = (mModalDialogWindow.GetChildByID (205840098u, true) as Window);
				mStampWindow = (mModalDialogWindow.GetChildByID (213462052u, true) as Window);
				mStampInEffect = (mStampWindow.EffectList[0] as BiStateControllerEffect);
				Button button = mModalDialogWindow.GetChildByID (205602048u, true) as Button;
				button.Click += new UIEventHandler<UIButtonClickEventArgs> (OnCloseButtonClick);
				button = mModalDialogWindow.GetChildByID (210358336u, true) as Button;
				button.Click += new UIEventHandler<UIButtonClickEventArgs> (OnTabButtonSelect);
				mPageRewardImage = (mModalDialogWindow.GetChildByID (215867888u, true) as Window);
				mPageRewardProgressionText = (mModalDialogWindow.GetChildByID (215867889u, true) as Text);
				mPageRewardDesc = (mModalDialogWindow.GetChildByID (215867890u, true) as Text);
				UpdateOutboundPage (205839664u);
				SetupOutboundControls();
				SetupInboundControls();
				SetupHomePageControls();
				Simulator.AddObject(new OneShotFunctionTask(UpdateHomePage));

				ControlIDs pageID;
				// The options model decides the direction; the outbound branch picks the career
				// tab and the inbound branch the venue tab.
				if (Responder.Instance.OptionsModel.IsOutboundChallenge (challengeID)) {
					mHomePageWindow.Visible = false;
					mOutboundWindow.Visible = true;
					mInboundWindow.Visible = false;
					mOutboundChallengePage.Visible = true;
					mOutboundHomePage.Visible = false;
					// The career ID returned for the challenge is cast to PassportCareerTypes; an
					// unlisted career, DJ included, opens the Magician page.
					switch ((PassportBookController.PassportCareerTypes)Responder.Instance.OptionsModel.GetCareerFromChallengeId (challengeID)) {
					case PassportBookController.PassportCareerTypes.MagicianCareer:
						pageID = ControlIDs.OutboundMagicianButton;
						break;
					case PassportBookController.PassportCareerTypes.SingerCareer:
						pageID = ControlIDs.OutboundSingerButton;
						break;
					case PassportBookController.PassportCareerTypes.PerformanceArtistCareer:
						pageID = ControlIDs.OutboundPerformerButton;
						break;
					default:
						pageID = ControlIDs.OutboundMagicianButton;
						break;
					}
					// Fills the chosen career page, overriding the home setup done by
					// UpdateOutboundPage(205839664u) above.
					UpdateOutboundPage ((uint)pageID);
				}
				else {
					mHomePageWindow.Visible = false;
					mOutboundWindow.Visible = false;
					mInboundWindow.Visible = true;
					mInboundChallengePage.Visible = true;
					mInboundHomePage.Visible = false;

					// The job ID is matched against the gig venue values; an unmatched ID opens
					// the Big Show page.
					switch ((PassportBookController.PassportGigTypes)Responder.Instance.OptionsModel.GetJobIdFromChallengeId (challengeID)) {
					case PassportBookController.PassportGigTypes.GigBigShow:
						pageID = ControlIDs.InboundBigShowButton;
						break;
					case PassportBookController.PassportGigTypes.GigPrivate:
						pageID = ControlIDs.InboundPrivateButton;
						break;
					case PassportBookController.PassportGigTypes.GigPark:
						pageID = ControlIDs.InboundParkButton;
						break;
					case PassportBookController.PassportGigTypes.GigBistro:
						pageID = ControlIDs.InboundBistroButton;
						break;
					case PassportBookController.PassportGigTypes.GigHangout:
						pageID = ControlIDs.InboundHangoutButton;
						break;
					default:
						pageID = ControlIDs.InboundBigShowButton;
						break;
					}
					UpdateInboundPage ((uint)pageID);
				}
				// Runs after the page is filled so the stamp lands on the slot just drawn.
				StartStampAnimation (challengeID);
			}
		}

		/// <summary>
		/// Handles the end of the stamp's in-effect: swaps itself for the out handler so the next
		/// EffectFinished hides the stamp, then plays the effect in reverse.
		/// </summary>
		private void OnInTransitionFinished (WindowBase sender, UIHandledEventArgs args)
		{
			sender.EffectFinished -= OnInTransitionFinished;
			sender.EffectFinished += OnOutTransitionFinished;
			mStampInEffect.TriggerEffect (true); // Trigger push out animation cause first transition is finished
		}

		/// <summary>
		/// Removes itself so later effects on the holder don't hide it again, then hides the stamp
		/// holder.
		/// </summary>
		private void OnOutTransitionFinished (WindowBase sender, UIHandledEventArgs args)
		{
			sender.EffectFinished -= OnOutTransitionFinished;
			// push out animation is finished hide it
			mStampWindow.Visible = false;
		}

		/// <summary>
		/// Wires the outbound tab buttons, the fifteen outbound challenge slots and the three
		/// career section buttons. Each handler is attached once here, so the page methods that run
		/// later on each click only change tags, images and enabled state.
		/// </summary>
		private void SetupOutboundControls ()
		{
			// Home, magician, performer and singer tab buttons (205839664, 205839666, 205839667,
			// 205839668) all go to OnOutboundPageSelectClick, which switches on the sender ID.
			Button oButton = mModalDialogWindow.GetChildByID (205839664u, true) as Button;
			oButton.Click += new UIEventHandler<UIButtonClickEventArgs> (OnOutboundPageSelectClick);
			oButton = mModalDialogWindow.GetChildByID (205839666u, true) as Button;
			oButton.Click += new UIEventHandler<UIButtonClickEventArgs> (OnOutboundPageSelectClick);
			oButton = mModalDialogWindow.GetChildByID (205839667u, true) as Button;
			oButton.Click += new UIEventHandler<UIButtonClickEventArgs> (OnOutboundPageSelectClick);
			oButton = mModalDialogWindow.GetChildByID (205839668u, true) as Button;
			oButton.Click += new UIEventHandler<UIButtonClickEventArgs> (OnOutboundPageSelectClick);
			// Slot i is the window 205844913 + i; its ChallengePageButton sends the tag set by
			// SetupOutboundChallengePage to OnOutboundItemClicked.
			for (uint i = 0; i < 15; i++) {
				Window window = mOutboundChallengePage.GetChildByID (205844913u + i, true) as Window;
				window.Visible = true;
				oButton = (window.GetChildByID (206720288u, true) as Button);
				oButton.Click += new UIEventHandler<UIButtonClickEventArgs> (OnOutboundItemClicked);
			}
			// Section buttons run from 214007136 up to but not including 214007139; a missing one
			// is skipped.
			for (uint j = 214007136u; j < 214007139u; j += 1u) {
				oButton = (mModalDialogWindow.GetChildByID (j, true) as Button);
				if (!(oButton == null)) {
					oButton.Click += new UIEventHandler<UIButtonClickEventArgs> (OnOutboundPageSelectClick);
					for (uint k = 0; k < 15; k++) {
						// Each section button's first fifteen children that are buttons carry
						// challenge IDs as their own control IDs, which the model uses for their
						// tooltip and normal-state image.
						Button challengeButton = (oButton.GetChildByIndex (k) as Button);
						if (!(challengeButton == null)) {
							challengeButton.TooltipText = mCurrentPassport.ChallengeTooltip (challengeButton.ID);
							UIImage challengeImage = UIManager.LoadUIImage (mCurrentPassport.GetChallengeImage (challengeButton.ID));
							StdDrawable drawable = (challengeButton.Drawable as StdDrawable);
							if (drawable != null) {
								drawable [DrawableBase.ControlStates.kNormal] = challengeImage;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Fills the outbound challenge slots with one career's challenges in list order and hides
		/// the rest. Each button gets a SendChallengeClicked tag with its challenge ID, a tooltip
		/// and the challenge image.
		/// </summary>
		private void SetupOutboundChallengePage (PassportBookController.PassportCareerTypes careerType)
		{
			List<uint> challengeIDs = mCurrentPassport.GetChallengeIdListForCareer ((ulong)careerType);
			KeyValuePair<WizardActionType, object> arg;

			uint i = 0;
			// The layout must hold a slot for every listed challenge; a slot lookup that returns
			// null makes the Visible assignment throw.
			for (; i < challengeIDs.Count; i++)
			{
				Window window = mOutboundChallengePage.GetChildByID (205844913u + i, true) as Window;
				window.Visible = true;
				Button oButton = (window.GetChildByID (206720288u, true) as Button);
				arg = new KeyValuePair<WizardActionType, object> (WizardActionType.SendChallengeClicked, challengeIDs [(int)((uint)i)]);
				oButton.Tag = arg;
				oButton.TooltipText = mCurrentPassport.ChallengeTooltip (challengeIDs [(int)((uint)i)]);

				// A non-empty reason from GetOutboundDisabledText disables the button and goes
				// above the challenge tooltip, separated by a blank line.
				string disableText = GetOutboundDisabledText(challengeIDs[(int)(uint)i]);
				if (!String.IsNullOrEmpty(disableText))
				{
					oButton.Enabled = false;
					String tooltipText = oButton.TooltipText;
					oButton.TooltipText = disableText + "\n\n" + tooltipText;
				} else {
					// Re-enables a slot that an earlier career page had disabled, since the same
					// slot windows are reused for every career.
					oButton.Enabled = true;
				}
				Window iWindow = (window.GetChildByID (206720289u, true) as Window);
				UIImage challengeImage = UIManager.LoadUIImage (mCurrentPassport.GetChallengeImage (challengeIDs [(int)((uint)i)]));
				ImageDrawable image = (iWindow.Drawable as ImageDrawable);
				if (image != null) {
					image.Image = challengeImage;
					iWindow.Invalidate ();
				}
			}

			// Hides the unused slots up to slot 9; with 6 challenges, slots 6 to 9 are hidden, and
			// with 10 or more none are.
			while (i < 10)
			{
				Window window = mOutboundChallengePage.GetChildByID(205844913u + i, true) as Window;
				window.Visible = false;
				i++;
			}

		}

		/// <summary>
		/// Wires the six inbound tab buttons (206121152 home, then park, hangout, bistro, private
		/// and big show), the ten inbound challenge slots and the five venue section buttons, each
		/// to the inbound handlers.
		/// </summary>
		private void SetupInboundControls ()
		{
			Button hButton = mModalDialogWindow.GetChildByID (206121152u, true) as Button;
			hButton.Click += new UIEventHandler<UIButtonClickEventArgs> (OnInboundPageSelectClick);
			hButton = (mModalDialogWindow.GetChildByID (206121153u, true) as Button);
			hButton.Click += new UIEventHandler<UIButtonClickEventArgs> (OnInboundPageSelectClick);
			hButton = (mModalDialogWindow.GetChildByID (206121154u, true) as Button);
			hButton.Click += new UIEventHandler<UIButtonClickEventArgs> (OnInboundPageSelectClick);
			hButton = (mModalDialogWindow.GetChildByID (206121155u, true) as Button);
			hButton.Click += new UIEventHandler<UIButtonClickEventArgs> (OnInboundPageSelectClick);
			hButton = (mModalDialogWindow.GetChildByID (206121156u, true) as Button);
			hButton.Click += new UIEventHandler<UIButtonClickEventArgs> (OnInboundPageSelectClick);
			hButton = (mModalDialogWindow.GetChildByID (206121157u, true) as Button);
			hButton.Click += new UIEventHandler<UIButtonClickEventArgs> (OnInboundPageSelectClick);
			for (uint i = 0u; i < 10u; i += 1u) {
				Window window = (mInboundChallengePage.GetChildByID (205844913u + i, true) as Window);
				window.Visible = true;
				hButton = (window.GetChildByID (206720288u, true) as Button);
				hButton.Click += new UIEventHandler<UIButtonClickEventArgs> (OnInboundItemClicked);
			}
			for (uint j = 213994064u; j < 213994069u; j += 1u) {
				hButton = (mModalDialogWindow.GetChildByID (j, true) as Button);
				if (!(hButton == null)) {
					hButton.Click += new UIEventHandler<UIButtonClickEventArgs> (OnInboundPageSelectClick);
					// Inbound section buttons set up only their first nine children, each child's
					// control ID being a challenge ID.
					for (uint k = 0; k < 9u; k++) {
						Button challengeButton = (hButton.GetChildByIndex (k) as Button);
						if (!(challengeButton == null)) {
							challengeButton.TooltipText = mCurrentPassport.ChallengeTooltip (challengeButton.ID);
							UIImage challengeImage = UIManager.LoadUIImage (mCurrentPassport.GetChallengeImage (challengeButton.ID));
							StdDrawable drawable = (challengeButton.Drawable as StdDrawable);
							if (drawable != null) {
								drawable [DrawableBase.ControlStates.kNormal] = challengeImage;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Fills the inbound slots with one venue's challenges, tagged HostChallengeClicked with
		/// the challenge ID. Slots beyond the list, up to slot 9, are hidden.
		/// </summary>
		private void SetupInboundChallengePage (PassportBookController.PassportGigTypes gigType)
		{
			List<uint> challengeIDs = mCurrentPassport.GetChallengeIdListForVenue ((uint)gigType);
			KeyValuePair<WizardActionType, object> arg;
			bool hosting = Responder.Instance.PassportModel.GetIsHostingSim ();
			bool isTravelWorld = Sims3.SimIFace.GameUtils.IsAnyTravelBasedWorld ();
			uint i = 0;
			for (; i < challengeIDs.Count; i++)
			{
				Window window = mInboundChallengePage.GetChildByID (205844913u + i, true) as Window;
				window.Visible = true;
				Button oButton = (window.GetChildByID (206720288u, true) as Button);
				arg = new KeyValuePair<WizardActionType, object>(WizardActionType.HostChallengeClicked, challengeIDs [(int)((uint)i)]);
				oButton.Tag = arg;
				oButton.TooltipText = mCurrentPassport.ChallengeTooltip (challengeIDs [(int)((uint)i)]);
				// Hosting a Sim or being in a travel world disables every slot on the page, with
				// GetInboundDisabledText placed above the challenge tooltip.
				if (hosting || isTravelWorld) {
					oButton.Enabled = false;
					String tooltipText = oButton.TooltipText;
					oButton.TooltipText = GetInboundDisabledText() + "\n\n" + tooltipText;
				}

				Window iWindow = (window.GetChildByID (206720289u, true) as Window);
				UIImage challengeImage = UIManager.LoadUIImage (mCurrentPassport.GetChallengeImage (challengeIDs [(int)((uint)i)]));
				ImageDrawable image = (iWindow.Drawable as ImageDrawable);
				if (image != null) {
					image.Image = challengeImage;
					iWindow.Invalidate ();
				}
			}

			while (i < 10)
			{
				Window window = mInboundChallengePage.GetChildByID(205844913u + i, true) as Window;
				window.Visible = false;
				i++;
			}
		}

		/// <summary>
		/// Sets up the home page: fires the SimPort tutorial trigger, registers UpdateHomePage as
		/// the passport model's update callback (Dispose unregisters it), and configures the send
		/// and host buttons.
		/// </summary>
		private void SetupHomePageControls()
		{
			Responder.Instance.TutorialModel.TriggerTutorial (TutorialTriggers.SimPort);
			mCurrentPassport.RegisterUpdateCallback(new Function(UpdateHomePage));
			// init is true only here, so the send button's click handler is attached once even
			// though UpdateHomePage calls UpdateSendSim again on every refresh.
			UpdateSendSim(true);
			Button oButton = mModalDialogWindow.GetChildByID(206641408u, true) as Button;
			oButton.Click += new UIEventHandler<UIButtonClickEventArgs> (OnInboundItemClicked);
			// The host button's value is a boxed 0; StartHostWizard ignores it for
			// HostButtonClicked.
			KeyValuePair<WizardActionType, object> arg = new KeyValuePair<WizardActionType,object>(WizardActionType.HostButtonClicked, 0);
			oButton.Tag = arg;
			bool hosting = Responder.Instance.PassportModel.GetIsHostingSim();
			bool isTravelWorld = Sims3.SimIFace.GameUtils.IsAnyTravelBasedWorld();
			string disabledPrompt;
			bool saveDisabled = mCurrentPassport.IsSaveDisabled(out disabledPrompt);
			oButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString ("Ui/Tooltip/Passport:HostSimButton", new object[0]);
			// Any of hosting, travel world or save disabled greys the host button; the default
			// tooltip stays when GetInboundDisabledText returns empty.
			if (hosting || isTravelWorld || saveDisabled)
			{
				oButton.Enabled = false;
				String tooltipText = GetInboundDisabledText();
				if (!String.IsNullOrEmpty(tooltipText)) {
					oButton.TooltipText = tooltipText;
				}
			}
		}

		/// <summary>
		/// Refreshes the send-Sim button's tag, enabled state and tooltip from the current
		/// household and passport state; init also attaches its click handler.
		/// </summary>
		private void UpdateSendSim(bool init)
		{
			KeyValuePair<WizardActionType, object> arg;
			Button oButton = (mModalDialogWindow.GetChildByID(206641409u, true) as Button);
			if (init)
			{
				oButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOutboundItemClicked);
			}

			arg = new KeyValuePair<WizardActionType, object>(WizardActionType.SendButtonClicked, 0);
			oButton.Tag = arg;
			// The available travel slot value, read as uint, must be below 6; a negative value
			// wraps to a large uint and fails the test.
			bool canHouseholdSendASim = (6u > (uint)(int)Sims3.SimIFace.SocialFeatures.Passport.GetAvailableTravelSlot());
			int travelableSimCount = mCurrentPassport.GetAllPassportEligibleSims().Count;
			bool isTravelWorld = Sims3.SimIFace.GameUtils.IsAnyTravelBasedWorld();
			bool travelingSims = mCurrentPassport.HouseholdHasTravelingSims();
			bool ensorcelledSim = mCurrentPassport.IsEnsorcelledSimInHousehold ();
			bool enoughTravelableSims = mCurrentPassport.CanHouseholdSendASim();
			bool hosting = Responder.Instance.PassportModel.GetIsHostingSim();
			string disabledPrompt;
			bool saveDisabled = mCurrentPassport.IsSaveDisabled(out disabledPrompt);

			// Every condition must hold: free slot, at least one eligible Sim, enough travelable
			// Sims, not in a travel world, nobody already travelling, no ensorcelled Sim, saving
			// allowed, and not hosting.
			oButton.Enabled = canHouseholdSendASim && (travelableSimCount > 0) && enoughTravelableSims && !isTravelWorld && !travelingSims && !ensorcelledSim && !saveDisabled && !hosting;
			oButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString ("Ui/Tooltip/Passport:SendSimButton", new object[0]);
			// Passing 0 skips the per-challenge eligibility check, so only household-level reasons
			// can replace the default tooltip.
			String tooltipText = GetOutboundDisabledText(0u);
			if (!String.IsNullOrEmpty(tooltipText)) {
				oButton.TooltipText = tooltipText;
			}
		}

		/// <summary>
		/// Maps a challenge's index in its list to the stamp's top-left on a three-column grid:
		/// column index % 3 picks x 670, 790 or 910, and row index / 3 adds 110 per row to y 790.
		/// Index 4 gives row 1, column 1, so (790, 900); a negative index falls through to (0, 0).
		/// </summary>
		private Vector2 GetStampStartPos (int challengeNumber)
		{
			int remainder = (int)(challengeNumber / 3); // This will tell us if we need to start on the first/second/third row
			int index = (int)(challengeNumber % 3); // this will tell us how many to move over
			switch (index) {
				case 0: // Left
					return (new Vector2 (670.0f, 790.0f + (110.0f * remainder)));
				case 1: // Middle
					return (new Vector2 (790.0f, 790.0f + (110.0f * remainder)));
				case 2: // Right
					return (new Vector2 (910.0f, 790.0f + (110.0f * remainder)));
			}
			return new Vector2 (0.0f, 0.0f);
		}
		/// <summary>
		/// Finds the challenge's position in its career or venue list and plays the stamp at that
		/// slot; when the ID is not in the list no stamp is shown.
		/// </summary>
		void StartStampAnimation (uint challengeId)
		{
			//calculate challenge number
			List<uint> challengeIds;
			// The flag bit chooses the list: set looks up the challenge's career list, clear its
			// venue list.
			if ((challengeId & IS_OUTBOUND_CHALLENGE_FLAG) != 0) {
				challengeIds = mCurrentPassport.GetChallengeIdListForCareer (
					Responder.Instance.OptionsModel.GetCareerFromChallengeId (challengeId));
			}
			else {
				challengeIds = mCurrentPassport.GetChallengeIdListForVenue (Responder.Instance.OptionsModel.GetJobIdFromChallengeId (challengeId));
			}
			int index = 0;
			while (index < challengeIds.Count) {
				if (challengeIds [index] == challengeId) {
					break;
				}
				index++;
			}
			if (index < challengeIds.Count)
			{
				Vector2 startPos = GetStampStartPos (index);
				Window stamp = (mStampWindow.GetChildByID (213462051u, true) as Window);
				// The rect is rebuilt from the new top-left plus the old width and height, so the
				// stamp moves without resizing.
				Rect area = stamp.Area; // Keep height, width
				area = new Rect(startPos.x, startPos.y,
				                startPos.x + area.Width, startPos.y + area.Height);
				stamp.Area = area;
				mStampWindow.Visible = true;
				// The in handler must be attached before the effect starts so its end is caught;
				// that handler chains the out animation.
				mStampWindow.EffectFinished += new UIEventHandler<UIHandledEventArgs>(OnInTransitionFinished);
				mStampInEffect.TriggerEffect(false);
				Audio.StartSound("sting_passport");
			}
		}

		/// <summary>
		/// Returns the reason hosting is blocked, checked in order: already hosting, in a travel
		/// world, then saving disabled; empty when hosting is allowed. Static, so ad buttons and
		/// slot buttons share one wording.
		/// </summary>
		public static string GetInboundDisabledText()
		{
			bool hosting = Responder.Instance.PassportModel.GetIsHostingSim();
			bool isTravelWorld = Sims3.SimIFace.GameUtils.IsAnyTravelBasedWorld();
			String disabledPrompt;
			bool saveDisabled = Responder.Instance.PassportModel.IsSaveDisabled(out disabledPrompt);

			if (hosting)
				return Responder.Instance.LocalizationModel.LocalizeString ("Ui/Tooltip/Passport:CurrentlyHostingASim", new object[0]);
			if (isTravelWorld)
				return Responder.Instance.LocalizationModel.LocalizeString ("Ui/Tooltip/Passport:OnVacationHost", new object[0]);
			// The prompt from IsSaveDisabled is a localization key and is localized here.
			if (saveDisabled)
				return Responder.Instance.LocalizationModel.LocalizeString (disabledPrompt, new object[0]);
			return String.Empty;
		}

		/// <summary>
		/// Returns the first reason a Sim cannot be sent, or empty if none applies. A challengeId
		/// of 0 skips the per-challenge eligibility check; otherwise at least one Sim must be
		/// eligible for that challenge.
		/// </summary>
		public static string GetOutboundDisabledText(uint challengeId)
		{
			bool eligibleSims = true;
			if (challengeId != 0)
				eligibleSims = (Responder.Instance.PassportWizard.GetSimsEligibleForChallenge(challengeId).Count > 0);
			bool canHouseholdSendASim = (6u > (uint)(int)Sims3.SimIFace.SocialFeatures.Passport.GetAvailableTravelSlot());
			bool anyEligible = (Responder.Instance.PassportModel.GetAllPassportEligibleSims().Count > 0);
			bool isTravelWorld = Sims3.SimIFace.GameUtils.IsAnyTravelBasedWorld();
			bool travelingSims = Responder.Instance.PassportModel.HouseholdHasTravelingSims();
			bool ensorcelledSim = Responder.Instance.PassportModel.IsEnsorcelledSimInHousehold ();
			bool enoughTravelableSims = Responder.Instance.PassportModel.CanHouseholdSendASim();
			bool hosting = Responder.Instance.PassportModel.GetIsHostingSim();
			String disabledPrompt;
			bool saveDisabled = Responder.Instance.PassportModel.IsSaveDisabled(out disabledPrompt);
			// enabled leaves out the per-challenge eligibility, so it reflects household-level
			// conditions only and drives the buff message below.
			bool enabled = canHouseholdSendASim && anyEligible && enoughTravelableSims && !isTravelWorld && !travelingSims && !ensorcelledSim && !saveDisabled && !hosting;

			// Reasons are checked in fixed order: travel world, hosting, traveling Sims and
			// ensorcelled Sim come first whatever else holds.
			if (isTravelWorld) {
				return Responder.Instance.LocalizationModel.LocalizeString ("Ui/Tooltip/Passport:OnVacation", new object[0]);
			}

			if (hosting)
				return Responder.Instance.LocalizationModel.LocalizeString ("Ui/Tooltip/Passport:CurrentlyHostingASim", new object[0]);
			if (travelingSims)
				return Responder.Instance.LocalizationModel.LocalizeString ("Ui/Tooltip/Passport:HasTravelingSim", new object[0]);
			if (ensorcelledSim)
				return Responder.Instance.LocalizationModel.LocalizeString ("Gameplay/Excel/buffs/BuffList:Ensorcelled", new object[0]);

			// The buff message is shown only when a household condition has already failed and a
			// Sim has the buff, and it takes precedence over the slot, eligibility, too-few and
			// save reasons.
			if (!enabled && Responder.Instance.PassportModel.DoesSimHaveBigDealBuff()) {
				return Responder.Instance.LocalizationModel.LocalizeString ("Ui/Tooltip/Passport:SimHasBuff", new object[0]);
			}

			if (!canHouseholdSendASim) {
				return Responder.Instance.LocalizationModel.LocalizeString ("Ui/Tooltip/Passport:NoFreeSlots", new object[0]);
			}
			// Also covers the per-challenge case: Sims may be eligible in general but none for
			// this challenge.
			if (!anyEligible || !eligibleSims) {
				return Responder.Instance.LocalizationModel.LocalizeString ("Ui/Tooltip/Passport:NoEligibleSims", new object[0]);
			}
			if (!enoughTravelableSims) {
				return Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Passport:TooFewSims", new object[0]);
			}
			if (saveDisabled) {
				return Responder.Instance.LocalizationModel.LocalizeString (disabledPrompt, new object[0]);
			}
			return String.Empty;
		}

		/// <summary>
		/// Shows the outbound page for the clicked control ID p. Tab and section buttons share
		/// cases, so both lead to the same career page. Each career case sets the caption, fills
		/// the slots, chooses the background and loads the reward image, description and
		/// current/max progression.
		/// </summary>
		private void UpdateOutboundPage (uint p)
		{
			Text caption = (mOutboundChallengePage.GetChildByID (205844912u, true) as Text);
			ILocalizationModel localize = Responder.Instance.LocalizationModel;
			StdDrawable tintColors = (mOutboundWindow.Drawable as StdDrawable);
			string handName = "passport_background_";
			int current = 0;
			int max = 0;

			switch (p)
			{
			// The home case rebuilds the eligible Sim grid from scratch, so repeated calls never
			// duplicate entries.
			case (uint)ControlIDs.OutboundHomeButton:
				{
					List<SimInfo> sents = mCurrentPassport.GetAllPassportEligibleSims();
					ResourceKey passportSimEntryKey = ResourceKey.CreateUILayoutKey ("PassportSimEntry", 0u);
					ItemGrid itemGrid = (mModalDialogWindow.GetChildByID (205856144u, true) as ItemGrid);
					itemGrid.Clear ();
					foreach (SimInfo eligibleSim in sents)
					{
						WindowBase window = UIManager.LoadLayout (passportSimEntryKey).GetWindowByExportID (1);
						Button button = (window.GetChildByID (1u, true) as Button);
						button.Click += new UIEventHandler<UIButtonClickEventArgs> (OnOutboundItemClicked);
						// The Sim's guid goes in the tag so StartSendWizard can open the send
						// wizard with that Sim preselected.
						KeyValuePair<WizardActionType, object> arg = new KeyValuePair<WizardActionType, object> (WizardActionType.SendSimClicked, eligibleSim.mGuid);
						button.Tag = arg;
						ThumbnailKey thumbKey = Responder.Instance.HudModel.GetThumbnailForGameObject (
							eligibleSim.mGuid, ThumbnailSize.Small, (int)eligibleSim.mMood);
						MultiDrawable mDrawable = (button.Drawable as MultiDrawable);
						ImageDrawable iDrawable = (mDrawable [0u] as ImageDrawable);
						// The placeholder shows until the Sim's thumbnail is ready.
						UIImage placeholder = HudController.Instance.Model.SimImageCache().GetPlaceholderImageForSimSkewer (eligibleSim.mGuid);
						iDrawable.Image = UIManager.GetThumbnailImage (thumbKey, placeholder);
						button.TooltipText = mCurrentPassport.SimToolTip (eligibleSim.mGuid);
						itemGrid.AddItem (new ItemGridCellItem (window, eligibleSim.mGuid));
					}
					// Home shows the overall "Uber" progression but leaves the reward image and
					// description from the last page shown.
					mCurrentPassport.GetPageProgression ("Uber", out current, out max);
					handName = "outboundhome_background";
					break;
				}
			case (uint)ControlIDs.OutboundMagicianButton:
			case (uint)ControlIDs.MagicianSectionButton:
				caption.Caption = localize.LocalizeString ("Ui/Caption/Passport:MagicianChallenges", new object[0]);
				SetupOutboundChallengePage (PassportBookController.PassportCareerTypes.MagicianCareer);
				// The background key is the prefix plus a career suffix, e.g.
				// "passport_background_magician".
				handName += "magician";
				(mPageRewardImage.Drawable as ImageDrawable).Image = UIManager.LoadUIImage (ResourceKey.CreatePNGKey (mCurrentPassport.GetPageRewardImage ("Magician"), 0u));
				mCurrentPassport.GetPageProgression ("Magician", out current, out max);
				mPageRewardDesc.Caption = Responder.Instance.LocalizationModel.LocalizeString ("Ui/Caption/Passport/Unlocks:MagicianChallengeDesc", new object[0]);
				break;
			case (uint)ControlIDs.OutboundPerformerButton:
			case (uint)ControlIDs.PerformerSectionButton:
				caption.Caption = localize.LocalizeString("Ui/Caption/Passport:PerformerChallenges", new object[0]);
				SetupOutboundChallengePage(PassportBookController.PassportCareerTypes.PerformanceArtistCareer);
				handName += "performer";
				(mPageRewardImage.Drawable as ImageDrawable).Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(mCurrentPassport.GetPageRewardImage("Performer"), 0u));
				mCurrentPassport.GetPageProgression ("Performer", out current, out max);
				mPageRewardDesc.Caption = Responder.Instance.LocalizationModel.LocalizeString ("Ui/Caption/Passport/Unlocks:PerformerChallengeDesc", new object[0]);
				break;
			case (uint)ControlIDs.OutboundSingerButton:
			// Same value as SingerSectionButton, so this label handles the singer section button.
			case (uint)ControlIDs.OutboundSectionButtonsStart:
				caption.Caption = localize.LocalizeString ("Ui/Caption/Passport:SingerChallenges", new object[0]);
				SetupOutboundChallengePage (PassportBookController.PassportCareerTypes.SingerCareer);
				handName += "singer";
				(mPageRewardImage.Drawable as ImageDrawable).Image = UIManager.LoadUIImage (ResourceKey.CreatePNGKey (mCurrentPassport.GetPageRewardImage ("Singer"), 0u));
				mCurrentPassport.GetPageProgression ("Singer", out current, out max);
				mPageRewardDesc.Caption = Responder.Instance.LocalizationModel.LocalizeString ("Ui/Caption/Passport/Unlocks:SingerChallengeDesc", new object[0]);
				break;
			// Any other ID shows the home background with current and max left at 0, so the
			// progression text reads "0/0".
			default:
				handName = "outboundhome_background";
				break;
			}
			// Replaces the outbound window's normal-state image with the chosen background; the
			// invalidates redraw it and the reward image.
			tintColors [DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage (ResourceKey.CreatePNGKey (handName, 0u));
			mOutboundWindow.Invalidate ();
			mPageRewardImage.Invalidate ();
			mPageRewardProgressionText.Caption = "" + current + "/" + max;

		}

		/// <summary>
		/// Inbound counterpart of UpdateOutboundPage: p selects a venue page by tab or section
		/// button ID, filling slots through SetupInboundChallengePage. The home case only swaps the
		/// background, so progression shows "0/0" there.
		/// </summary>
		private void UpdateInboundPage (uint p)
		{
			Text caption = (mInboundChallengePage.GetChildByID (205844912u, true) as Text);
			StdDrawable tintColors = (mInboundWindow.Drawable as StdDrawable);
			ILocalizationModel localize = Responder.Instance.LocalizationModel;
			string handName = "passport_background_";
			int current = 0;
			int max = 0;

			switch (p)
			{
			case (uint)ControlIDs.InboundHomeButton:
				{
					handName = "inboundhome_background";
					break;
				}
			case (uint)ControlIDs.InboundParkButton:
			// Same value as ParkSectionButton, so this label handles the park section button.
			case (uint)ControlIDs.InboundSectionButtonsStart:
				caption.Caption = localize.LocalizeString("Ui/Caption/Passport:ParkChallenges", new object[0]);
				handName += "park";
				SetupInboundChallengePage(PassportBookController.PassportGigTypes.GigPark);
				(mPageRewardImage.Drawable as ImageDrawable).Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(mCurrentPassport.GetPageRewardImage("Park"), 0u));
				mCurrentPassport.GetPageProgression ("Park", out current, out max);
				mPageRewardDesc.Caption = Responder.Instance.LocalizationModel.LocalizeString ("Ui/Caption/Passport/Unlocks:ParkChallengeDesc", new object[0]);
				break;
			case (uint)ControlIDs.InboundHangoutButton:
			case (uint)ControlIDs.HangoutSectionButton:
				caption.Caption = localize.LocalizeString("Ui/Caption/Passport:HangoutChallenges", new object[0]);
				handName += "hangout";
				SetupInboundChallengePage(PassportBookController.PassportGigTypes.GigHangout);
				(mPageRewardImage.Drawable as ImageDrawable).Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(mCurrentPassport.GetPageRewardImage("Hangout"), 0u));
				mCurrentPassport.GetPageProgression ("Hangout", out current, out max);
				mPageRewardDesc.Caption = Responder.Instance.LocalizationModel.LocalizeString ("Ui/Caption/Passport/Unlocks:HangoutChallengeDesc", new object[0]);
				break;
			case (uint)ControlIDs.InboundBistroButton:
			case (uint)ControlIDs.BistroSectionButton:
				caption.Caption = localize.LocalizeString("Ui/Caption/Passport:BistroChallenges", new object[0]);
				handName += "bistro";
				SetupInboundChallengePage(PassportBookController.PassportGigTypes.GigBistro);
				(mPageRewardImage.Drawable as ImageDrawable).Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(mCurrentPassport.GetPageRewardImage("Bistro"), 0u));
				mCurrentPassport.GetPageProgression ("Bistro", out current, out max);
				mPageRewardDesc.Caption = Responder.Instance.LocalizationModel.LocalizeString ("Ui/Caption/Passport/Unlocks:BistroChallengeDesc", new object[0]);
				break;
			case (uint)ControlIDs.InboundPrivateButton:
			case (uint)ControlIDs.PrivateSectionButton:
				caption.Caption = localize.LocalizeString("Ui/Caption/Passport:PrivateChallenges", new object[0]);
				// The private venue's background suffix is "privateclub" while its reward and
				// progression key is "Private".
				handName += "privateclub";
				SetupInboundChallengePage(PassportBookController.PassportGigTypes.GigPrivate);
				(mPageRewardImage.Drawable as ImageDrawable).Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(mCurrentPassport.GetPageRewardImage("Private"), 0u));
				mCurrentPassport.GetPageProgression ("Private", out current, out max);
				mPageRewardDesc.Caption = Responder.Instance.LocalizationModel.LocalizeString ("Ui/Caption/Passport/Unlocks:PrivateChallengeDesc", new object[0]);
				break;
			case (uint)ControlIDs.InboundBigShowButton:
			case (uint)ControlIDs.BigShowSectionButton:
				caption.Caption = localize.LocalizeString("Ui/Caption/Passport:BigShowChallenges", new object[0]);
				handName += "bigshow";
				SetupInboundChallengePage(PassportBookController.PassportGigTypes.GigBigShow);
				(mPageRewardImage.Drawable as ImageDrawable).Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(mCurrentPassport.GetPageRewardImage("BigShow"), 0u));
				mCurrentPassport.GetPageProgression ("BigShow", out current, out max);
				mPageRewardDesc.Caption = Responder.Instance.LocalizationModel.LocalizeString ("Ui/Caption/Passport/Unlocks:BigShowChallengeDesc", new object[0]);
				break;
			default:
				handName = "inboundhome_background";
				break;
			}
			tintColors [DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage (ResourceKey.CreatePNGKey (handName, 0u));
			mInboundWindow.Invalidate ();
			mPageRewardImage.Invalidate ();
			// current and max stay 0 for the home and default cases, giving "0/0".
			mPageRewardProgressionText.Caption = "" + current + "/" + max;
		}

		/// <summary>
		/// Rebuilds the home page: the away Sim grid with recall buttons, the host-invite section,
		/// the wall-post ads and the send-Sim button. Runs as the model's update callback, from the
		/// constructor task, and after a wizard that does not close the book.
		/// </summary>
		private void UpdateHomePage()
		{
			List<SimInfo> awaySimInfos = mCurrentPassport.GetAwaySims();
			ResourceKey passportSimEntryKey = ResourceKey.CreateUILayoutKey("PassportSimEntry", 0u);
			ItemGrid itemGrid = (mModalDialogWindow.GetChildByID (206706576u, true) as ItemGrid);
			itemGrid.Clear ();
			Window separator = (mModalDialogWindow.GetChildByID (219338448u, true) as Window);
			// The away-Sims separator shows only when at least one Sim is away.
			if (awaySimInfos.Count == 0) {
				separator.Visible = false;
			} else {
				separator.Visible = true;
			}
			foreach (SimInfo awaySimInfo in awaySimInfos) {
				WindowBase window = UIManager.LoadLayout (passportSimEntryKey).GetWindowByExportID (1);
				Button button = (window.GetChildByID (1u, true) as Button);
				button.Click += new UIEventHandler<UIButtonClickEventArgs> (OnRecallSimClicked);
				// The SimInfo itself is the tag; OnRecallSimClicked casts it back to read the
				// slot.
				button.Tag = awaySimInfo;

				// The uninstantiated description ID is treated as the Sim's passport slot when
				// fetching the portrait key.
				ResourceKey skewerKey = Sims3.SimIFace.SocialFeatures.Passport.GetPassportSimImage ((PASSPORTSLOT)(uint)awaySimInfo.UninstantiatedSimDescriptionId);
				// Wait for the portrait to finish downloading so the proper portrait is shown
				OnlineFeatures.WaitForDownload(skewerKey.InstanceId);
				
				//skewer key
				ResourceKey smallPassportKey = new ResourceKey(skewerKey.InstanceId, 3692018064u, 0u);
				ThumbnailKey thumbKey = new ThumbnailKey(smallPassportKey, ThumbnailSize.Medium);
				MultiDrawable mDrawable = (button.Drawable as MultiDrawable);
				ImageDrawable iDrawable = (mDrawable [0] as ImageDrawable);
				iDrawable.Image = UIUtils.GetUIImageFromThumbnailKey (thumbKey);
				button.Invalidate ();
				// While any household Sim is traveling, every recall button is disabled with that
				// reason; otherwise the tooltip explains why the Sim is not in the world.
				if (Responder.Instance.PassportModel.HouseholdHasTravelingSims ())
				{
					button.Enabled = false;
					button.TooltipText = Responder.Instance.LocalizationModel.LocalizeString ("Ui/Tooltip/Passport:HasTravelingSim", new object[0]);
				}
				else
				{
					button.TooltipText = awaySimInfo.ReasonForNotBeingInstantiated;
				}
				itemGrid.AddItem (new ItemGridCellItem (window, awaySimInfo.mGuid));
			}
			Window hostInviteSection = (mModalDialogWindow.GetChildByID (219428224u, true) as Window);
			// Hidden before the refresh is queued, so an invite that has gone away does not stay
			// on screen.
			hostInviteSection.Visible = false;
			Simulator.AddObject(new OneShotFunctionTask(UpdateHostInviteSection));
			// The ad list comes back through UpdateHWA once the model has the posts.
			mCurrentPassport.RequestPassportHWA(new FunctionWithParam(UpdateHWA));
			// Refreshes the send button after the lists change; init false avoids attaching a
			// second click handler.
			UpdateSendSim(false);
		}

		/// <summary>
		/// Shows the host-invite section only when the model returns a non-empty venue name,
		/// filling venue image, friend image, venue name and friend name. Otherwise the section
		/// stays hidden as UpdateHomePage left it.
		/// </summary>
		private void UpdateHostInviteSection()
		{
			Window hostInviteSection = (mModalDialogWindow.GetChildByID (219428224u, true) as Window);
			ResourceKey venueKey;
			string venueName;
			mCurrentPassport.GetHostInviteChallenge (out venueKey, out venueName);
			if (!string.IsNullOrEmpty (venueName)) {
				ResourceKey friendKey;
				string friendName;
				mCurrentPassport.GetHostInviteFriend (out friendKey, out friendName);
				hostInviteSection.Visible = true;
				Window defaultTaskKey = (mModalDialogWindow.GetChildByID (5u, true) as Window);
				defaultTaskKey.SetImage (venueKey);
				defaultTaskKey.Visible = true;
				Window hostInviteFriend = (mModalDialogWindow.GetChildByID (2u, true) as Window);
				// A host value of -1 for passport slot 1 shows the friend key as a plain image;
				// any other value shows it as a medium thumbnail.
				if (Sims3.SimIFace.SocialFeatures.Passport.GetPassportHost ((PASSPORTSLOT)1) == -1L) {
					hostInviteFriend.SetImage (friendKey);
				}
				else {
					hostInviteFriend.SetImageThumbnail (friendKey, ThumbnailSize.Medium);
				}
				hostInviteFriend.Visible = true;
				Text txtAdTitle = (mModalDialogWindow.GetChildByID (3u, true) as Text);
				txtAdTitle.Caption = venueName;
				txtAdTitle.Visible = true;
				Text txtAuthor = (mModalDialogWindow.GetChildByID (4u, true) as Text);
				txtAuthor.Caption = friendName;
				txtAuthor.Visible = true;
			}
		}
		/// <summary>
		/// Rebuilds the home page's help-wanted ads from the account's wall posts, stacking them
		/// vertically inside the scrolling section, and shows the "no ads" text when none qualify.
		/// The parameter is not read.
		/// </summary>
		private void UpdateHWA(object param)
		{
			uint numberOfPosts = 0;
			ResourceKey hwaEntryKey = ResourceKey.CreateUILayoutKey(kThreadLayoutName, 0u);
			ScrollWindow swScroller = mModalDialogWindow.GetChildByID (206706577u, true) as ScrollWindow;
			Window awaySimsSection = mModalDialogWindow.GetChildByID (219332304u, true) as Window;
			uint currentWallTime = Sims3.SimIFace.SocialFeatures.Accounts.GetCrossroadsTime ();

			Window hwa;
			// Removes old ads first: each pass finds a window with ID 203528848 and destroys its
			// parent, until none remain, so ads never pile up across refreshes.
			while ((awaySimsSection != null) && ((hwa = awaySimsSection.GetChildByID (203528848u, true) as Window) != null)) {
				awaySimsSection.DestroyChild (hwa.Parent);
			}
			if (awaySimsSection != null) {
				long accountId = Sims3.SimIFace.SocialFeatures.Accounts.GetID ();

				uint wallPostCount = Sims3.SimIFace.SocialFeatures.Wall.GetNumberOfWallPosts (accountId);
				float height = 0;
				for (uint i = 0u; i < wallPostCount; i += 1u) {
					long xRoadsId = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostXroadsID (accountId, (long)((ulong)i));
					CROSSROADSWALLPOSTTYPE wallPostType = (CROSSROADSWALLPOSTTYPE)Sims3.SimIFace.SocialFeatures.Wall.GetWallPostType (accountId, xRoadsId);
					// Only host invites, crossroads challenges and plain invitations become ads.
					bool invitation = wallPostType == CROSSROADSWALLPOSTTYPE.PASSPORT_HOST_INVITE ||
														wallPostType == CROSSROADSWALLPOSTTYPE.PASSPORT_CHALLENGE_XROADS_CHALLENGE ||
														(wallPostType == CROSSROADSWALLPOSTTYPE.INVITATION);
					// Posts written by the player's own account are skipped.
					if (invitation && Sims3.SimIFace.SocialFeatures.Wall.GetWallPostNucleusID (accountId, xRoadsId) != accountId) {
						Window jobAd = (UIManager.LoadLayout (hwaEntryKey).GetWindowByExportID (1) as Window);
						awaySimsSection.AddChild (jobAd);
						numberOfPosts += 1u;
						UIImage adImage = UIManager.LoadUIImage(mCurrentPassport.GetHWABackgroundImage (xRoadsId, wallPostType));
						StdDrawable drawable = (jobAd.Drawable as StdDrawable);
						if (drawable != null) {
							drawable [DrawableBase.ControlStates.kNormal] = adImage;
						}
						Text txtAdTitle = jobAd.GetChildByID (203527027u, true) as Text;
						txtAdTitle.Caption = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostText (accountId, xRoadsId);

						Text txtAuthor = jobAd.GetChildByID (203527026u, true) as Text;
						txtAuthor.Caption = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostAuthor (accountId, xRoadsId);

						Text txtDate = (jobAd.GetChildByID (217091328u, true) as Text);
						uint time = (uint)Sims3.SimIFace.SocialFeatures.Wall.GetWallPostTime (accountId, xRoadsId);
						// The post time is shown relative to the current crossroads time read once
						// above, so every ad uses the same reference.
						txtDate.Caption = InGameWallController.GetTimeString (currentWallTime, time);

						Window auraImageWindow = (jobAd.GetChildByID (203527024u, true) as Window);
						if (auraImageWindow != null) {
							ResourceKey imageKey = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostAuthorImage (accountId, xRoadsId);
							auraImageWindow.SetImageThumbnail (imageKey, ThumbnailSize.Medium);
						}
						// Autosizing runs before the ad's area is read for stacking, so its height
						// reflects the filled text.
						AutosizeBaseController autoSizeController = jobAd.GetChildByID(203766400u, true) as AutosizeBaseController;
						autoSizeController.AutosizeFields();
						Button bAccept = (jobAd.GetChildByID(210097312u, true) as Button);
						bAccept.Click += OnAcceptJobClicked;
						// The post's crossroads ID is the tag; OnAcceptJobClicked and
						// VerifyDecline read it back as a long.
						bAccept.Tag = xRoadsId; 
						// Only invitation posts get this far, so both buttons are always visible
						// here.
						bAccept.Visible = invitation;
						if (wallPostType == CROSSROADSWALLPOSTTYPE.PASSPORT_CHALLENGE_XROADS_CHALLENGE) {
							// For challenge posts the passport ID taken from the post serves as
							// the challenge ID, so the per-challenge eligibility check applies.
							string disableText = GetOutboundDisabledText ((uint)Sims3.SimIFace.SocialFeatures.Passport.GetPassportIdFromPost (xRoadsId));
							if (!String.IsNullOrEmpty (disableText)) {
								bAccept.Enabled = false;
								bAccept.TooltipText = disableText;
							}
						} else {
							string disableText2 = GetInboundDisabledText ();
							if (!String.IsNullOrEmpty (disableText2)) {
								bAccept.Enabled = false;
								bAccept.TooltipText = disableText2;
							}
						}
						bAccept = (jobAd.GetChildByID(210097313u, true) as Button);
						bAccept.Click += OnDeclineJobClicked;
						bAccept.Tag = xRoadsId; 
						bAccept.Visible = invitation;
						// Each ad starts where the previous one ended: with ad heights of 120 and
						// 90, the second starts at 120 and the container grows to 210.
						jobAd.Position = new Vector2 (0.0f, height);
						height = jobAd.Area.BottomRight.y;
					}
				}
				// The container height is set to the stacked total so the scroll bar range matches
				// the content.
				UpdateWindowHeight (awaySimsSection, height);
			}
			swScroller.Update ();
			Text noHwaText = (mModalDialogWindow.GetChildByID (218112032u, true) as Text);
			// With zero qualifying posts the "no ads" text is shown.
			if (numberOfPosts == 0u) {
				noHwaText.Visible = true;
			} else {
				noHwaText.Visible = false;
			}
		}

		/// <summary>
		/// Sets only the height of a window's area, keeping its position and width, by writing the
		/// changed rect back through Area.
		/// </summary>
		private void UpdateWindowHeight (WindowBase window, float newHeight)
		{
			Rect area = window.Area;
			area.Height = newHeight;
			window.Area = area;
		}
		/// <summary>
		/// Unlocks game speed and restores the speed saved by the last constructor; static because
		/// no dialog instance is needed.
		/// </summary>
		public static void SetSpeedToPrePassportSpeed ()
		{
			Responder.Instance.ClockSpeedModel.JustUnlockGameSpeed ();
			Responder.Instance.ClockSpeedModel.CurrentGameSpeed = mSpeedWhenPassportWasOpened;
		}
		/// <summary>
		/// Opens the book on its home page unless a screen grab is running or a tutorial is running
		/// and not being exited. The using block disposes the dialog once StartModal returns, which
		/// unregisters the model callback.
		/// </summary>
		public static void Show ()
		{
			if( ScreenGrabController.InProgress )
			   return;

			if( Responder.Instance.TutorialModel.IsTutorialRunning() &&
			    !Responder.Instance.TutorialModel.AreYouExitingTutorial() )
			   return;

			using (PassportBookController passportController = new PassportBookController()) {
				passportController.StartModal ();
			}
		}

		/// <summary>
		/// Same guards as Show, but opens the book on the given challenge's page with the stamp
		/// animation.
		/// </summary>
		public static void ShowByChallengeId(uint challengeID)
		{
			if( ScreenGrabController.InProgress )
			   return;

			if( Responder.Instance.TutorialModel.IsTutorialRunning() &&
			    !Responder.Instance.TutorialModel.AreYouExitingTutorial() )
			   return;

			using (PassportBookController passportController = new PassportBookController(challengeID)) {
				passportController.StartModal ();
			}
		}

		/// <summary>
		/// Records the clicked tab in the static mSelectedTab; only the home tab is handled, hiding
		/// both other pages and restoring the "Uber" reward image, progression and description.
		/// </summary>
		private void OnTabButtonSelect (WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			mSelectedTab = (ControlIDs)sender.ID;
			switch (mSelectedTab)
			{
			case ControlIDs.HomeTabButton:
				{
					mHomePageWindow.Visible = true;
					mOutboundWindow.Visible = false;
					mInboundWindow.Visible = false;
					(mPageRewardImage.Drawable as ImageDrawable).Image = UIManager.LoadUIImage (ResourceKey.CreatePNGKey (mCurrentPassport.GetPageRewardImage ("Uber"), 0u));
					mPageRewardImage.Invalidate ();
					int current;
					int max;
					mCurrentPassport.GetPageProgression ("Uber", out current, out max);
					mPageRewardProgressionText.Caption = "" + current + "/" + max;
					mPageRewardDesc.Caption = Responder.Instance.LocalizationModel.LocalizeString ("Ui/Caption/Passport/Unlocks:UberChallengeDesc", new object[0]);
					break;
				}
			}
		}

		/// <summary>
		/// Marks the click handled after ending the dialog with the ID set as CancelID.
		/// </summary>
		private void OnCloseButtonClick (WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			EndDialog (CancelID);
			eventArgs.Handled = true;
		}

		/// <summary>
		/// Shows the outbound page for an outbound tab or section button: the home button shows the
		/// Sim list page, any other shows the challenge page, and UpdateOutboundPage fills it from
		/// the sender ID.
		/// </summary>
		private void OnOutboundPageSelectClick (WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			bool isHome = (sender.ID == (uint)ControlIDs.OutboundHomeButton);
			mHomePageWindow.Visible = false;
			mOutboundWindow.Visible = true;
			mInboundWindow.Visible = false;
			
			if (isHome) {
				mOutboundChallengePage.Visible = false;
				mOutboundHomePage.Visible = true;
			} else {
				mOutboundChallengePage.Visible = true;
				mOutboundHomePage.Visible = false;
			}
			UpdateOutboundPage (sender.ID);
		}

		/// <summary>
		/// Inbound counterpart: the home button shows the inbound home page, any other the
		/// challenge page filled by UpdateInboundPage.
		/// </summary>
		private void OnInboundPageSelectClick (WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			bool isHome = (sender.ID == (uint)ControlIDs.InboundHomeButton);
			mHomePageWindow.Visible = false;
			mOutboundWindow.Visible = false;
			mInboundWindow.Visible = true;
			if (isHome) {
				mInboundChallengePage.Visible = false;
				mInboundHomePage.Visible = true;
			} else {
				mInboundChallengePage.Visible = true;
				mInboundHomePage.Visible = false;
			}
			UpdateInboundPage (sender.ID);
		}

		/// <summary>
		/// Passes the button's tag to StartHostWizard through a one-shot simulator task rather than
		/// launching the wizard inside the click handler.
		/// </summary>
		private void OnInboundItemClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionWithParams(StartHostWizard, sender.Tag));
		}

		/// <summary>
		/// Unboxes the tag, launches the host wizard variant for its key, and after the wizard
		/// finishes reads PassportWizardController.mExitState to pick the outcome. Complete closes
		/// with OkayID, GoToWall closes and queues the wall's friends list, and anything else
		/// refreshes the home page.
		/// </summary>
		private void StartHostWizard(object obj)
		{
			
			KeyValuePair<WizardActionType, object> data = (KeyValuePair<WizardActionType, object>)obj;
			switch (data.Key) {
				case WizardActionType.HostButtonClicked:
					Responder.Instance.PassportWizard.LaunchHostWizard ();
					break;
				case WizardActionType.HostChallengeClicked:
					// Convert.ToUInt32 reads the boxed uint challenge ID set by
					// SetupInboundChallengePage.
					uint id = Convert.ToUInt32(data.Value);
					Responder.Instance.PassportWizard.LaunchHostWizard (id);
					break;
				case WizardActionType.HostAdClicked:
					PassportAdItem passportAdItem = (PassportAdItem) data.Value;
					Responder.Instance.PassportWizard.LaunchHostWizard (passportAdItem.ChallengeID, Convert.ToInt64(passportAdItem.FriendId));
					break;
			}
			if (PassportWizardController.mExitState == ExitState.Complete) {
				EndDialog (OkayID);
			} else if (PassportWizardController.mExitState == ExitState.GoToWall) {
				EndDialog (CancelID);
				// The wall is opened in its own task after the book ends, so the two dialogs are
				// not shown together.
				Simulator.AddObject(new OneShotFunctionTask(delegate {
					InGameWallController.Show(InGameWallController.InGameWallState.FriendsList);
				}));
			} else {
				Simulator.AddObject(new OneShotFunctionTask(UpdateHomePage));
			}
		}
		/// <summary>
		/// Hands the Sim, its passport slot and whether the game was paused before this modal
		/// opened to the HUD model's recall check.
		/// </summary>
		private void OnRecallSimClicked (WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			SimInfo simInfo = (SimInfo)sender.Tag;
			Responder.Instance.HudModel.CheckPassportForRecallFromBook (simInfo, (PASSPORTSLOT)(uint)simInfo.UninstantiatedSimDescriptionId, mWasGamePausedPriorToOpeningModal);
		}
		/// <summary>
		/// Queues StartSendWizard with the button's tag as a one-shot simulator task.
		/// </summary>
		private void OnOutboundItemClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionWithParams(StartSendWizard, sender.Tag));
		}

		/// <summary>
		/// Send counterpart of StartHostWizard: launches the send wizard variant for the tag's key,
		/// then acts on the exit state. CompleteAndPause also sets the game speed to Pause after
		/// closing the dialog.
		/// </summary>
		private void StartSendWizard(object obj)
		{
			KeyValuePair<WizardActionType, object> data = (KeyValuePair<WizardActionType, object>)obj;
			switch (data.Key) {
				case WizardActionType.SendButtonClicked:
					Responder.Instance.PassportWizard.LaunchSendWizard ();
					break;
				case WizardActionType.SendChallengeClicked:
					uint id = Convert.ToUInt32(data.Value);
					Responder.Instance.PassportWizard.LaunchSendWizard (id);
					break;
				case WizardActionType.SendSimClicked:
					// Unboxes the ObjectGuid stored by the outbound home Sim grid.
					ObjectGuid guid = (ObjectGuid)data.Value;
					Responder.Instance.PassportWizard.LaunchSendWizard (guid);
					break;
				case WizardActionType.SendAdClicked:
					PassportAdItem passportAdItem = (PassportAdItem) data.Value;
					Responder.Instance.PassportWizard.LaunchSendWizard (passportAdItem.ChallengeID, (long)passportAdItem.FriendId, passportAdItem.PostID);
					break;
			}
			if (PassportWizardController.mExitState == ExitState.Complete) {
				EndDialog (OkayID);
			} else if (PassportWizardController.mExitState == ExitState.CompleteAndPause) {
				EndDialog (OkayID);
				Responder.Instance.ClockSpeedModel.CurrentGameSpeed = GameSpeed.Pause;
			} else if (PassportWizardController.mExitState == ExitState.GoToWall) {
				EndDialog (CancelID);
				Simulator.AddObject(new OneShotFunctionTask(delegate {
					InGameWallController.Show(InGameWallController.InGameWallState.FriendsList);
				}));
			} else {
				Simulator.AddObject(new OneShotFunctionTask(UpdateHomePage));
			}
		}

		/// <summary>
		/// Reads the post ID from the accept button's tag, looks up the post type again, and queues
		/// VerifySend for crossroads challenges or VerifyHost for invitations; other types do
		/// nothing.
		/// </summary>
		private void OnAcceptJobClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			long aid = Sims3.SimIFace.SocialFeatures.Accounts.GetID ();
			CROSSROADSWALLPOSTTYPE wallPostType = (CROSSROADSWALLPOSTTYPE)Sims3.SimIFace.SocialFeatures.Wall.GetWallPostType (aid, (long)sender.Tag);

			switch (wallPostType) {
				case CROSSROADSWALLPOSTTYPE.PASSPORT_CHALLENGE_XROADS_CHALLENGE:
					Simulator.AddObject(new OneShotFunctionWithParams(VerifySend, sender.Tag));
					break;
				case CROSSROADSWALLPOSTTYPE.INVITATION:
				case CROSSROADSWALLPOSTTYPE.PASSPORT_HOST_INVITE:
					Simulator.AddObject(new OneShotFunctionWithParams(VerifyHost, sender.Tag));
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Checks, in order, that the post is not from the same save, that the user is in their own
		/// world, that the user has the required lot type and that no Sim is already hosted; any
		/// failure returns and leaves the book open. The book closes with result 0 only when the
		/// host popup is accepted.
		/// </summary>
		private void VerifyHost(object param) {
			// Verify save is loaded if its a local world
			if (!Responder.Instance.PassportModel.VerifyNotSameSave (Convert.ToInt64(param))) {
				return;
			}
			// Verify user is in own world
			if (!Responder.Instance.PassportModel.VerifyUserIsInOwnWorld ()) {
				return;
			}
			// Verify that we accepted from a valid lot
			if (!Responder.Instance.PassportModel.VerifyUserHasLotType(Convert.ToInt64(param))) {
				return;
			}
			if (Responder.Instance.PassportModel.WorldIsCurrentlyHostingASimViaPassport ()) {
				return;
			}
			if (Responder.Instance.PassportModel.AcceptHostSimYesNoPopup(Convert.ToInt64(param))) {
				EndDialog (0);
			}
		}

		/// <summary>
		/// Requires a free send slot, then looks up the post's author account and closes the book
		/// with result 0 if the send popup is accepted.
		/// </summary>
		private void VerifySend(object param) {
			// Verify user has the travel slot available
			if (!Responder.Instance.PassportModel.VerifyUserHasOpenSendSlot ()) {
				return;
			}
			long accountID = Sims3.SimIFace.SocialFeatures.Accounts.GetID ();
			long userID = Sims3.SimIFace.SocialFeatures.Wall.GetWallPostNucleusID (accountID, Convert.ToInt64(param));
			if (Responder.Instance.PassportModel.AcceptSendSimYesNoPopup(Convert.ToInt64(param), userID))
			{
				EndDialog (0);
			}
		}

		/// <summary>
		/// Passes the decline button itself rather than its tag, so VerifyDecline can disable it
		/// and find the sibling accept button.
		/// </summary>
		private void OnDeclineJobClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionWithParams(VerifyDecline, sender));
		}

		/// <summary>
		/// Asks for confirmation and, on yes, rejects the invite by the post ID in the button's
		/// tag, then disables both the decline and accept buttons of that ad. On no nothing
		/// changes.
		/// </summary>
		private void VerifyDecline(object sender)
		{
			WindowBase wb = sender as WindowBase;
			string msg = Responder.Instance.LocalizationModel.LocalizeString(
				"Ui/Caption/Passport:ConfirmDecline", new object[0]);
			string yesText = Responder.Instance.LocalizationModel.LocalizeString(
				"Ui/Caption/Passport:Yes", new object[0]);
			string noText = Responder.Instance.LocalizationModel.LocalizeString(
				"Ui/Caption/Passport:no", new object[0]);
			if (TwoButtonDialog.Show(msg, yesText, noText)) {
				Sims3.SimIFace.SocialFeatures.Passport.RejectPassportInvite (Convert.ToInt64(wb.Tag));
				wb.Enabled = false;
				// The accept button (210097312) is found under the decline button's parent, which
				// is the same ad entry.
				Button acceptButton = wb.Parent.GetChildByID (210097312u, true) as Button;
				acceptButton.Enabled = false;
			}
		}

		/// <summary>
		/// Overridden with an empty body that does not call the base, so an OK trigger does nothing
		/// here; the dialog closes only through EndDialog calls.
		/// </summary>
		public override void OnTriggerOk ()
		{
		}

		/// <summary>
		/// Unregisters the callback registered in SetupHomePageControls before the base disposal,
		/// so the model stops calling UpdateHomePage on this dialog.
		/// </summary>
		public override void Dispose ()
		{
			mCurrentPassport.UnregisterCallback();
			base.Dispose ();
		}
	}
}
