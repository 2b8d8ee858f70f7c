/*
 * Builds the network and gameplay tabs of a modal options dialog and declares the setting keys and
 * control fields used by all of its tabs. Each Init method finds its tab window and controls by
 * numeric ID under mModalDialogWindow, attaches click handlers, and ends with a Setup call that
 * loads stored values into an old snapshot and copies it into a new snapshot. Handlers edit only
 * the new snapshot. An Apply method then compares new with old, writes the differences through
 * DeviceConfig, saves, and sets old to new. Logout and the in-game browser pages are queued as
 * one-shot simulator objects rather than run inside the click handler.
 */
using Sims3.SimIFace;
using SocialFeatures = Sims3.SimIFace.SocialFeatures;
using Sims3.SimIFace.Enums;
using Sims3.UI.Dialogs;
using System;
using System.Collections.Generic;

namespace Sims3.UI
{
	public partial class OptionsDialog : ModalDialog
	{
		/// <summary>
		/// Settings-store key for the receive-connected-messages toggle. SetupNetworkControls and
		/// ApplyNetworkChanges use the same text as a literal rather than this constant, so a
		/// rename must change all three places.
		/// </summary>
		public const string kReceiveConnectedMessages = "ReceiveConnectTNS";

		public const string kEdgeScrolling = "EdgeScrolling";

		public const string kEdgeScrollingWarning = "EdgeScrollingWarning";

		private const string kRunSimMinimized = "SimWhileMinimized";

		private const string kContentWarningKey = "CustomContentWarning";

		private const string kEnableTutorial = "EnableTutorial";

		private const string kEnableInGameStore = "EnableInGameStore";

		private const string kEnableInvertHorizontalCameraRotation = "InvertHorizontalRotation";

		private const string kEnableInvertVerticalCameraRotation = "InvertVerticalRotation";

		private const string kEnableTombResets = "EnableTombResets";

		private const string kEnableMemories = "EnableMemories";

		private const string kEnableInteractiveLoading = "EnableInteractiveLoading";

		private const string kVideoCaptureSizeKey = "VideoCaptureSize";

		private const string kVideoCaptureQualityKey = "VideoCaptureQuality";

		private const string kVideoCaptureSoundKey = "VideoCaptureSound";

		private const string kVideoCaptureTimeKey = "VideoCaptureTime";

		private const string kVideoCaptureHideUI = "VideoCaptureHideUI";

		private const string kEnableStoryProgression = "EnableStoryProgression";

		public const string kVampires = "Vampires";

		public const string kWerewolves = "Werewolves";

		public const string kPets = "Pets";

		public const string kCelebrities = "Celebrities";

		public const string kFairies = "Fairies";

		public const string kWitches = "Witches";

		public const string kHorses = "Horses";

		public const string kOptOutCeleb = "OptOutCeleb";

		private const string kLayoutName = "OptionsDialog";

		private const int kWinExportID = 4097;

		/// <summary>
		/// The minimum size is a 4:3 pair, since 1024 / 768 = 1.3333334, which equals kAspect4to3.
		/// </summary>
		private const int kMinWidth = 1024;

		private const int kMinHeight = 768;

		/// <summary>
		/// Each aspect constant is width divided by height as a float, for example 16 / 9 =
		/// 1.7777778 and 25 / 16 = 1.5625.
		/// </summary>
		private const float kAspect4to3 = 1.3333334f;

		private const float kAspect5to3 = 1.6666666f;

		private const float kAspect5to4 = 1.25f;

		private const float kAspect16to9 = 1.7777778f;

		private const float kAspect16to10 = 1.6f;

		private const float kAspect25to16 = 1.5625f;

		private const float kAspect85to48 = 1.7708334f;

		/// <summary>
		/// Tolerance of 0.001 for comparing float ratios. The closest pair of listed ratios is 16:9
		/// and 85:48, which differ by about 0.007, so the tolerance cannot match both.
		/// </summary>
		private const float kAspectRatioEpsilon = 0.001f;

		private const string kGraphicEffectsKey = "VisualEffects";

		private const string kSimDetailKey = "SimQuality";

		private const string kEdgeSmoothingKey = "EdgeSmoothing";

		private const string kTextureDetailKey = "TextureQuality";

		private const string kLightingDetailKey = "LightingQuality";

		private const string kObjectHidingKey = "ObjectHiding";

		private const string kAnimationSmoothingKey = "AnimationSmoothing";

		private const string kTreeDetailKey = "TreeQuality";

		private const string kHighDetailLotsKey = "MaxActiveLots";

		private const string kNumMaxActiveLotOptions = "NumMaxActiveLotOptions";

		private const string kAdvancedRenderingKey = "AdvancedRendering";

		private const string kDrawDistanceKey = "DrawDistance";

		private const string kGeneralReflectionsKey = "GeneralReflections";

		private const string kAutonomyLevelKey = "AutonomyLevel";

		private const string kAgingIntervalKey = "AgingInterval";

		public const string kSuppressOpportunityDialogs = "SupressOpportunityDialogs";

		public const string kSuppressOpportunityDialogsWarningProducts = "SuppressOpportunityDialogsWarningProducts";

		private const string kEnableAgingKey = "EnableAging";

		/// <summary>
		/// Settings keys for the length of each life stage, one for each aging-stage slider
		/// declared below. They use the m prefix even though they are constants.
		/// </summary>
		private const string mAgingStageLengthBaby = "AgingStageLengthBaby";

		private const string mAgingStageLengthToddler = "AgingStageLengthToddler";

		private const string mAgingStageLengthChild = "AgingStageLengthChild";

		private const string mAgingStageLengthTeen = "AgingStageLengthTeen";

		private const string mAgingStageLengthYoungAdult = "AgingStageLengthYoungAdult";

		private const string mAgingStageLengthAdult = "AgingStageLengthAdult";

		private const string mAgingStageLengthElder = "AgingStageLengthElder";

		private const string kAudioQualityKey = "AudioQuality";

		private const string kVoiceLevelKey = "VoiceLevel";

		private const string kSoundFXLevelKey = "SoundFXLevel";

		private const string kMusicLevelKey = "MusicLevel";

		private const string kAmbientLevelKey = "AmbientLevel";

		private const string kVoiceMuteKey = "VoiceMute";

		private const string kSoundFXMuteKey = "SoundFXMute";

		private const string kMusicMuteKey = "MusicMute";

		private const string kAmbientMuteKey = "AmbientMute";

		private const string kFocusMuteKey = "FocusMute";

		private const string kAudioOutputModeKey = "AudioOutputMode";

		private Window mNetworkWindow;

		private Button mLogInButton;

		private Button mKeepLoggedInButton;

		private Button mPrivacyPolicyButton;

		private Button mTermsOfServiceButton;

		private Button mCrossroadsPrivacyPermissionsButton;

		private Button mFacebookSettingsButton;

		private Button mTwitterSettingsButton;

		private Text mUsernameCaptionText;

		private Text mUsernameText;

		private Window mAvatarWindow;

		private Window mAvatarEmptyWindow;

		private Button mReceiveTNSButton;

		/// <summary>
		/// Account id whose avatar and name are on screen. It is set to 0 while logged out, so the
		/// next logged-in refresh sees a different id and loads the profile again.
		/// </summary>
		private long mUserLoginId;

		/// <summary>
		/// Cached login state. RefreshNetworkTabScreen and OnLoginClick refresh it from
		/// SocialFeaturesUIManager, and UpdateAvatarNameAndImage reads it from a later simulator
		/// task.
		/// </summary>
		private bool mbIsLoggedIn;

		/// <summary>
		/// Working copy of the network settings that the click handlers edit. ApplyNetworkChanges
		/// compares it with mOldNetworkData to decide what to write.
		/// </summary>
		private OptionsDialog.NetworkData mNewNetworkData;

		private GamePlayData mNewGamePlayData;

		private Window mGamePlayWindow;

		private Button mEdgeScrollingButton;

		private Button mRunSimMinimizedButton;

		private Button mTwelveHourclockButton;

		private Button mContentWarningButton;

		private Button mEnableTutorialButton;

		private Button mEnableInGameStoreButton;

		private Button mEnableInvertHorizontalCameraRotationButton;

		private Button mEnableInvertVerticalCameraRotationButton;

		private Button mEnableTombResetsButton;

		private Button mEnableTelemetryButton;

		private ComboBox mMemoriesCombo;

		private Button mEnableInteractiveLoadingButton;

		private Button mResetTutorialButton;

		private Button mGameplayRestoreDefaultsButton;

		private ProductVersion mCurrentFilter;

		private OptionsDialog.VideoData mNewVideoData;

		private Window mVideoWindow;

		private Button mVideoCaptureSmallButton;

		private Button mVideoCaptureMediumButton;

		private Button mVideoCaptureLargeButton;

		private Button mVideoQualityLowButton;

		private Button mVideoQualityMediumButton;

		private Button mVideoQualityHighButton;

		private Button mVideoQualityUncompressedButton;

		private Button mVideoSoundEnabledButton;

		private Button mVideoSoundDisabledButton;

		private Button mVideoHideUIEnabledButton;

		private Button mVideoHideUIDisabledButton;

		private Button mVideoRestoreDefaultsButton;

		private TextEdit mVideoCaptureTimeEdit;

		private Spinner mVideoCaptureTimeSpinner;

		private int mMaxVideoRecordingTime;

		private Button mEnableStoryProgressionButton;

		private Button mVampiresButton;

		private Button mWerewolvesButton;

		private Button mPetsButton;

		private Button mCelebritiesButton;

		private Button mFairiesButton;

		private Button mWitchesButton;

		private Button mHorsesButton;

		private Button mOptOutCelebButton;

		private Button mDemographicsRestoreDefaultsButton;

		private OptionsDialog.DemographicsOptionsData mNewDemographicData;

		private Window mDemographicsWindow;

		private Window mOptOutCelebsWindow;

		private Window mPopulateWorldWindow;

		private OptionsDialog.SeasonData mNewSeasonData;

		private Window mSeasonWindow;

		private Text mYearLengthText;

		private Button mCelciusRadio;

		private Button mFahrenheitRadio;

		private Button mSeasonRestoreDefaultsButton;

		private Button mLunarCycleRadioBtn;

		private Slider mLunarCycleSldr;

		private Button mLunarPhaseRadioBtn;

		private ComboBox mLunarPhasesCbs;

		private static OptionsDialog sDialog;

		private IOptionsModel mOptionsModel;

		/// <summary>
		/// Set when an Apply method writes a changed option. In this file, ApplyNetworkChanges sets
		/// it only when the receive-messages choice differs from the stored one.
		/// </summary>
		private bool mOptionsDirty;

		private OptionsDialog.GraphicsData mNewGraphicsData;

		private Window mGraphicsWindow;

		private ComboBox mResolutionMenu;

		private ComboBox mRefreshMenu;

		private Button mFullScreenButton;

		private Text mFullScreenMacText;

		private Slider mGraphicEffectsSlider;

		private Slider mEdgeSmoothingSlider;

		private Slider mTextureDetailSlider;

		private Slider mLightingDetailSlider;

		private Slider mSimDetailSlider;

		private Slider mTreeDetailSlider;

		private Slider mDrawDistanceSlider;

		private Slider mHighDetailLotsSlider;

		private Slider mReflectionDetailSlider;

		private Text mGraphicEffectsText;

		private Text mEdgeSmoothingText;

		private Text mTextureDetailText;

		private Text mLightingDetailText;

		private Text mSimDetailText;

		private Text mTreeDetailText;

		private Text mDrawDistanceText;

		private Text mHighDetailLotsText;

		private Text mReflectionDetailText;

		private Button mEnableObjectHidingButton;

		private Button mAnimationSmoothingButton;

		private Button mAdvancedRenderingButton;

		private Button mGraphicsRestoreDefaultsButton;

		private Resolution[] mResolutionList;

		private Resolution mResolution;

		private int[] mResolutionMap;

		private string[] mResolutionStrings;

		private int[] mHighDetailLotsMap;

		private string[] mHighDetailLotsStrings;

		private bool mbShownAdvancedRenderingWarning;

		private bool mbShownSimDetailWarning;

		private bool mbShownLightingDetailWarning;

		private bool mbShownTextureDetailWarning;

		private bool mbShownDrawDistanceWarning;

		private bool mbShownTreeDetailWarning;

		private bool mbShownReflectionDetailWarning;

		private OptionsDialog.ExtendedGamePlayData mNewExtendedGamePlayData;

		private Window mExtendedGamePlayWindow;

		private Button mEnableAgingButton;

		private Button mSuppressOpportunitiesDialogsButton;

		private Slider mAutonomySlider;

		private Slider mAgingIntervalSlider;

		private Slider mAgingStageLengthBabySlider;

		private Slider mAgingStageLengthToddlerSlider;

		private Slider mAgingStageLengthChildSlider;

		private Slider mAgingStageLengthTeenSlider;

		private Slider mAgingStageLengthYoungAdultSlider;

		private Slider mAgingStageLengthAdultSlider;

		private Slider mAgingStageLengthElderMinimumSlider;

		private Window mHumanAgeSliderPanel;

		private Text mAutonomyText;

		private Text mAgingIntervalText;

		private Text mAgingIntervalDesc;

		private Text mAgingStageLengthBabyText;

		private Text mAgingStageLengthBabyDesc;

		private Text mAgingStageLengthToddlerText;

		private Text mAgingStageLengthToddlerDesc;

		private Text mAgingStageLengthChildText;

		private Text mAgingStageLengthChildDesc;

		private Text mAgingStageLengthTeenText;

		private Text mAgingStageLengthTeenDesc;

		private Text mAgingStageLengthYoungAdultText;

		private Text mAgingStageLengthYoungAdultDesc;

		private Text mAgingStageLengthAdultText;

		private Text mAgingStageLengthAdultDesc;

		private Text mAgingStageLengthElderMinimumText;

		private Text mAgingStageLengthElderMinimumDesc;

		private ComboBox mSpeciesComboBox;

		private Button mExtendedGameplayRestoreDefaultsButton;

		private Button mDisableAutonomyForSelectedSimButton;

		private WindowBase mCheckBoxHolder;

		private WindowBase mPetAutonomyHolder;

		private Slider mPetAutonomySlider;

		private Text mPetAutonomyText;

		private Window mPetAgeSliderPanel;

		private OptionsDialog.SoundData mNewSoundData;

		private Window mSoundWindow;

		private Slider mVoiceSlider;

		private Slider mSoundEffectsSlider;

		private Slider mMusicSlider;

		private Slider mAmbientSlider;

		private Slider mAudioQualitySlider;

		private Button mVoiceMuteButton;

		private Button mSoundEffectsMuteButton;

		private Button mMusicMuteButton;

		private Button mAmbientMuteButton;

		private Text mAudioQualityText;

		private Button mFocusMuteButton;

		private Button mAudioRestoreDefaultsButton;

		private ComboBox mAudioOutputModeMenu;

		private Window mMusicWindow;

		private Window mButtonHolderWindow;

		private ItemGrid mItemGridGenreButtons;

		private TableContainer mSongTable;

		private Button mPreviewButton;

		private int mCurrentMusicMode;

		private OptionsDialog.MusicTypeIndex mCurrentFilterIndex;

		private uint mSongPlaying;

		private string mCurrentGenre;

		private List<Dictionary<string, List<OptionsDialog.SongData>>> mMusicData;

		/// <summary>
		/// Has to run once mModalDialogWindow exists, because every control is found beneath it.
		/// Handlers are attached first. Then SetupNetworkControls loads the stored values, and
		/// RefreshNetworkTabScreen sets captions and queues the avatar load. The login flag set at
		/// the top is overwritten by that refresh with the real login state.
		/// </summary>
		private void InitNetworkOptions()
		{
			mbIsLoggedIn = true;
			mNetworkWindow = (mModalDialogWindow.GetChildByID(210185600u, true) as Window);
			mLogInButton = (mNetworkWindow.GetChildByID(210262704u, true) as Button);
			mLogInButton.Click += OnLoginClick;
			// Logging in or out is blocked while the passport model reports that this world is
			// hosting a Sim. RefreshNetworkTabScreen repeats the check whenever the tab is
			// refreshed.
			mLogInButton.Enabled = !Responder.Instance.PassportModel.WorldIsCurrentlyHostingASimViaPassport();
			mKeepLoggedInButton = (mNetworkWindow.GetChildByID(211917360u, true) as Button);
			mKeepLoggedInButton.Click += OnKeepLoggedInClick;
			mKeepLoggedInButton.Selected = SocialFeaturesUIManager.IsAutoLoginSelected();
			mPrivacyPolicyButton = (mNetworkWindow.GetChildByID(211995664u, true) as Button);
			mPrivacyPolicyButton.Click += OnPrivacyPolicyClick;
			mTermsOfServiceButton = (mNetworkWindow.GetChildByID(211995808u, true) as Button);
			mTermsOfServiceButton.Click += OnTermsOfServiceClick;
			mCrossroadsPrivacyPermissionsButton = (mNetworkWindow.GetChildByID(211999152u, true) as Button);
			mCrossroadsPrivacyPermissionsButton.Click += OnCrossroadsPrivacyPermissionsClick;
			mFacebookSettingsButton = (mNetworkWindow.GetChildByID(212519056u, true) as Button);
			mFacebookSettingsButton.Click += OnFacebookSettingsButtonClick;
			mTwitterSettingsButton = (mNetworkWindow.GetChildByID(212519072u, true) as Button);
			mTwitterSettingsButton.Click += OnTwitterSettingsButtonClick;
			mUsernameCaptionText = (mNetworkWindow.GetChildByID(212516512u, true) as Text);
			mUsernameText = (mNetworkWindow.GetChildByID(212516496u, true) as Text);
			mAvatarWindow = (mNetworkWindow.GetChildByID(212516480u, true) as Window);
			mAvatarEmptyWindow = (mNetworkWindow.GetChildByID(212519040u, true) as Window);
			mReceiveTNSButton = (mNetworkWindow.GetChildByID(218052448u, true) as Button);
			mReceiveTNSButton.Click += OnReceiveTNSClicked;
			// With fromDefault false, the stored values are read into mOldNetworkData and then
			// copied into mNewNetworkData. Both snapshots start equal, so ApplyNetworkChanges
			// finds no receive-messages change until a handler edits the new one.
			SetupNetworkControls(false, ref mOldNetworkData);
			RefreshNetworkTabScreen();
		}

		/// <summary>
		/// Keep-logged-in is always read from SocialFeaturesUIManager, whatever fromDefault is.
		/// Only the receive-messages flag goes through GetSettingValue with fromDefault. Any
		/// non-zero stored value counts as on, so a stored 1 selects the button. With fromDefault
		/// true, only the passed snapshot and the two buttons change, and mNewNetworkData is left
		/// as it was.
		/// </summary>
		private void SetupNetworkControls(bool fromDefault, ref OptionsDialog.NetworkData networkDataToChange)
		{
			networkDataToChange.mKeepLoggedIn = SocialFeaturesUIManager.IsAutoLoginSelected();
			mKeepLoggedInButton.Selected = networkDataToChange.mKeepLoggedIn;
			uint data = 0u;
			GetSettingValue("ReceiveConnectTNS", out data, fromDefault);
			networkDataToChange.mReceiveMessages = (data != 0);
			mReceiveTNSButton.Selected = networkDataToChange.mReceiveMessages;
			if (!fromDefault)
			{
				mNewNetworkData = mOldNetworkData;
			}
		}

		/// <summary>
		/// Each of these five page handlers queues its page function as a one-shot simulator object
		/// instead of calling it directly. The sender is passed through as the object argument, but
		/// the page functions never read it.
		/// </summary>
		private void OnPrivacyPolicyClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionWithParams(ShowPrivacyPolicy, sender));
		}

		private void OnTermsOfServiceClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionWithParams(TermsOfService, sender));
		}

		private void OnCrossroadsPrivacyPermissionsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionWithParams(PrivacySettings, sender));
		}

		private void OnFacebookSettingsButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionWithParams(FacebookSettings, sender));
		}

		private void OnTwitterSettingsButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionWithParams(TwitterSettings, sender));
		}

		/// <summary>
		/// Applies auto-login at once as well as recording it, so the choice takes effect before
		/// ApplyNetworkChanges runs, which writes it again. A sender that is not a Button is
		/// ignored.
		/// </summary>
		private void OnKeepLoggedInClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Button button = sender as Button;
			if (button != null)
			{
				mNewNetworkData.mKeepLoggedIn = button.Selected;
				SocialFeaturesUIManager.SetAutoLogin(mNewNetworkData.mKeepLoggedIn);
			}
		}

		/// <summary>
		/// Reads the login state when the click happens instead of using the cached flag. When
		/// logged out it shows the login dialog and passes RefreshNetworkTabScreen as the success
		/// callback. When logged in it queues PerformLogoutTask, which logs out and then refreshes
		/// the tab.
		/// </summary>
		private void OnLoginClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			mbIsLoggedIn = ((SocialFeaturesUIManager.IsLoggedIn() ? true : false));
			if (!mbIsLoggedIn)
			{
				LoginDialog.PromptIfSuccessCall(RefreshNetworkTabScreen);
			}
			else
			{
				Simulator.AddObject(new OneShotFunctionWithParams(PerformLogoutTask, sender));
			}
		}

		/// <summary>
		/// Only records the choice. Nothing is stored, and no notification is created or cleared,
		/// until ApplyNetworkChanges runs.
		/// </summary>
		private void OnReceiveTNSClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Button button = sender as Button;
			if (button != null)
			{
				mNewNetworkData.mReceiveMessages = button.Selected;
			}
		}

		/// <summary>
		/// Runs as a one-shot task queued by RefreshNetworkTabScreen. It waits for the profile
		/// image download to finish before setting the thumbnail, and then swaps the empty avatar
		/// placeholder for the image.
		/// </summary>
		private void UpdateAvatarNameAndImage()
		{
			long id = SocialFeatures.Accounts.GetID();
			// The profile is reloaded only when the account id changes, so repeated refreshes do
			// not download the image again. A logout clears the stored id, so a login to the same id
			// loads them again. Nothing is loaded while logged out.
			if (mbIsLoggedIn && id != mUserLoginId)
			{
				mUserLoginId = id;
				ResourceKey profileImage = SocialFeatures.Profile.GetProfileImage(mUserLoginId);
				OnlineFeatures.WaitForDownload(profileImage.InstanceId);
				mAvatarWindow.SetImageThumbnail(profileImage, ThumbnailSize.Medium);
				mAvatarWindow.Visible = true;
				mAvatarEmptyWindow.Visible = false;
				string profileName = SocialFeatures.Profile.GetProfileName(mUserLoginId);
				// If the profile name is null, the username text keeps its previous caption. Word
				// wrap is turned off so a long name stays on one line.
				if (profileName != null)
				{
					mUsernameText.Caption = profileName;
					mUsernameText.WordWrap = Text.TextWrapModes.kTWNone;
				}
			}
		}

		/// <summary>
		/// Public so that it can serve as the login dialog's success callback and can run after a
		/// logout. It rebuilds the button captions and visibility from the live login state, then
		/// queues UpdateAvatarNameAndImage, which waits on a download and so is not run inline.
		/// </summary>
		public void RefreshNetworkTabScreen()
		{
			mbIsLoggedIn = ((SocialFeaturesUIManager.IsLoggedIn() ? true : false));
			mLogInButton.Enabled = !Responder.Instance.PassportModel.WorldIsCurrentlyHostingASimViaPassport();
			mKeepLoggedInButton.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:KeepLoggedIn", new object[0]);
			mKeepLoggedInButton.Selected = SocialFeaturesUIManager.IsAutoLoginSelected();
			// Starts empty so that a tooltip left over from an earlier state is cleared when the
			// caption changes to log in. It is replaced only when logout is blocked.
			string logInTooltip = "";
			if (!mbIsLoggedIn)
			{
				mLogInButton.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:LogIn", new object[0]);
				mAvatarEmptyWindow.Visible = true;
				mAvatarWindow.Visible = false;
				mUsernameText.Visible = false;
				// Resetting the stored id to 0 makes the id check in UpdateAvatarNameAndImage
				// reload the profile on the next login, even for the same account.
				mUserLoginId = 0L;
			}
			else
			{
				mUsernameText.Visible = true;
				bool canSaveGame = Responder.Instance.OptionsModel.CanSaveGame();
				bool inSaveGameState = Responder.Instance.OptionsModel.IsInSaveGameState();
				mLogInButton.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SocialFeatures:LogOut", new object[0]);
				// Logout is blocked whenever the options model says the game cannot be saved. The
				// tooltip depends on IsInSaveGameState: false gives the only-in-live-mode message,
				// and true gives the only-when-not-busy message. This line can only disable the
				// button, which was enabled or disabled earlier from the passport check alone.
				if (!canSaveGame)
				{
					mLogInButton.Enabled = false;
					if (!inSaveGameState)
					{
						logInTooltip = Responder.Instance.LocalizationModel.LocalizeString("Ui/ToolTip/SocialFeatures:OnlyLogOutInLiveMode", new object[0]);
					}
					else
					{
						logInTooltip = Responder.Instance.LocalizationModel.LocalizeString("Ui/ToolTip/SocialFeatures:OnlyLogOutWhenNotBusy", new object[0]);
					}
				}
			}
			mLogInButton.TooltipText = logInTooltip;
			Simulator.AddObject(new OneShotFunctionTask(UpdateAvatarNameAndImage));
		}

		/// <summary>
		/// Auto-login is written every time, but the receive-messages option is written only when
		/// it differs from the old snapshot. For example, if old is off, new is on and
		/// CanShowConnectedTNS is true, the option is set to 1, the dirty flag is raised, and a
		/// connect-home notification is created. Turning it off, or turning it on when
		/// CanShowConnectedTNS is false, clears every notification in the Connected category if the
		/// manager exists.
		/// </summary>
		private void ApplyNetworkChanges()
		{
			SocialFeaturesUIManager.SetAutoLogin(mNewNetworkData.mKeepLoggedIn);
			if (mNewNetworkData.mReceiveMessages != mOldNetworkData.mReceiveMessages)
			{
				DeviceConfig.SetOption("ReceiveConnectTNS", mNewNetworkData.mReceiveMessages ? 1u : 0u);
				mOptionsDirty = true;
				if (mNewNetworkData.mReceiveMessages && mOptionsModel.CanShowConnectedTNS())
				{
					ConnectHomeNotification.Create();
				}
				else
				{
					NotificationManager instance = NotificationManager.Instance;
					if (instance != null)
					{
						instance.ClearAllInCategory(NotificationManager.TNSCategory.Connected);
					}
				}
			}
			// Options are saved even when nothing changed. Setting old to new afterwards means a
			// second apply with no edits writes no receive-messages change.
			DeviceConfig.SaveOptions();
			mOldNetworkData = mNewNetworkData;
		}

		/// <summary>
		/// Queued from OnLoginClick. The refresh afterwards turns the button back to a login
		/// caption and hides the avatar.
		/// </summary>
		private void PerformLogoutTask(object obj)
		{
			SocialFeaturesUIManager.Logout();
			RefreshNetworkTabScreen();
		}

		/// <summary>
		/// Builds the page segment from the locale split on '-'. For the pt and es languages it
		/// uses the second part, and for every other language it uses the first. For example,
		/// "pt-BR" gives "BR" and "fr-FR" gives "fr". It then points the in-game browser at the
		/// privacy page and opens it without navigation buttons.
		/// </summary>
		private void ShowPrivacyPolicy(object obj)
		{
			string locale = StringTable.GetLocale();
			string[] localeParts = locale.Split('-');
			bool usesRegion = string.Compare(localeParts[0], "pt") == 0 || 0 == string.Compare(localeParts[0], "es");
			string pagePart;
			if (usesRegion)
			{
				pagePart = localeParts[1];
			}
			else
			{
				pagePart = localeParts[0];
			}
			string url = "http://legal.example/legalapp/WEBPRIVACY/US/" + pagePart + "/" + "PC" + "/";
			OnlineFeatures.OverrideInGameBrowserUrl(url);
			InGameBrowser.ShowWithoutNavigationButtons("SocialFeatures:PrivacyPolicy");
		}

		/// <summary>
		/// Chooses the locale segment the same way as ShowPrivacyPolicy, so the two must be changed
		/// together. Only the page path and the browser title key differ.
		/// </summary>
		private void TermsOfService(object obj)
		{
			string locale = StringTable.GetLocale();
			string[] localeParts = locale.Split('-');
			bool usesRegion = string.Compare(localeParts[0], "pt") == 0 || 0 == string.Compare(localeParts[0], "es");
			string pagePart;
			if (usesRegion)
			{
				pagePart = localeParts[1];
			}
			else
			{
				pagePart = localeParts[0];
			}
			string url = "http://legal.example/legalapp/WEBTERMS/US/" + pagePart + "/" + "PC" + "/";
			OnlineFeatures.OverrideInGameBrowserUrl(url);
			InGameBrowser.ShowWithoutNavigationButtons("SocialFeatures:TermsOfService");
		}

		/// <summary>
		/// Works only while logged in. The locale becomes language, underscore, then the uppercased
		/// second part, so "en-us" becomes "en_US". That locale and the account's login token go
		/// into the query of a relative page name, which is opened through the Xroads URL override.
		/// When logged out, a message with an empty title asks the user to log in.
		/// </summary>
		private void PrivacySettings(object obj)
		{
			if (SocialFeatures.Accounts.IsLoggedIn())
			{
				string loginToken = SocialFeatures.Accounts.GetLoginToken();
				string locale = StringTable.GetLocale();
				string[] array = locale.Split('-');
				locale = array[0] + "_" + array[1].ToUpper();
				string url = "igPrivacySettings.html?locale=" + locale + "&encryptedLoginToken=" + loginToken;
				OnlineFeatures.OverrideInGameBrowserUrlXroads(url);
				InGameBrowser.ShowWithoutNavigationButtons("SocialFeatures:PrivacySettings");
			}
			else
			{
				SimpleMessageDialog.Show(string.Empty, Localize("Ui/Caption/SocialFeatures:LogInToUseThisFeature"));
			}
		}

		/// <summary>
		/// Same flow and locale conversion as PrivacySettings, with only the page name and the
		/// browser title key changed.
		/// </summary>
		private void FacebookSettings(object obj)
		{
			if (SocialFeatures.Accounts.IsLoggedIn())
			{
				string loginToken = SocialFeatures.Accounts.GetLoginToken();
				string locale = StringTable.GetLocale();
				string[] array = locale.Split('-');
				locale = array[0] + "_" + array[1].ToUpper();
				string url = "igFacebookLogin.html?locale=" + locale + "&encryptedLoginToken=" + loginToken;
				OnlineFeatures.OverrideInGameBrowserUrlXroads(url);
				InGameBrowser.ShowWithoutNavigationButtons("SocialFeatures:FacebookSettings");
			}
			else
			{
				SimpleMessageDialog.Show(string.Empty, Localize("Ui/Caption/SocialFeatures:LogInToUseThisFeature"));
			}
		}

		/// <summary>
		/// Same flow and locale conversion as PrivacySettings, with only the page name and the
		/// browser title key changed.
		/// </summary>
		private void TwitterSettings(object obj)
		{
			if (SocialFeatures.Accounts.IsLoggedIn())
			{
				string loginToken = SocialFeatures.Accounts.GetLoginToken();
				string locale = StringTable.GetLocale();
				string[] array = locale.Split('-');
				locale = array[0] + "_" + array[1].ToUpper();
				string url = "igTwitterLogin.html?locale=" + locale + "&encryptedLoginToken=" + loginToken;
				OnlineFeatures.OverrideInGameBrowserUrlXroads(url);
				InGameBrowser.ShowWithoutNavigationButtons("SocialFeatures:TwitterSettings");
			}
			else
			{
				SimpleMessageDialog.Show(string.Empty, Localize("Ui/Caption/SocialFeatures:LogInToUseThisFeature"));
			}
		}

		/// <summary>
		/// Finds the gameplay controls and attaches their handlers, fills the tutorial and memories
		/// combo boxes, and ends with SetupGamePlayControls loading stored values into
		/// mOldGamePlayData once every control exists. The run-while-minimized button gets a
		/// handler but is hidden straight away.
		/// </summary>
		private void InitGamePlayOptions()
		{
			mGamePlayWindow = (mModalDialogWindow.GetChildByID(2822726224u, true) as Window);
			mEdgeScrollingButton = (mGamePlayWindow.GetChildByID(2822726225u, true) as Button);
			mEdgeScrollingButton.Click += OnEdgeScrollingClick;
			mRunSimMinimizedButton = (mGamePlayWindow.GetChildByID(2822726226u, true) as Button);
			mRunSimMinimizedButton.Click += OnRunSimMinimizedClick;
			mRunSimMinimizedButton.Visible = false;
			mTwelveHourclockButton = (mGamePlayWindow.GetChildByID(2822726227u, true) as Button);
			mTwelveHourclockButton.Click += OnTwelveHourclockClick;
			mContentWarningButton = (mGamePlayWindow.GetChildByID(2822726228u, true) as Button);
			mContentWarningButton.Click += OnContentWarningClick;
			mEnableTutorialButton = (mGamePlayWindow.GetChildByID(2822726232u, true) as Button);
			mEnableTutorialButton.Click += OnEnableTutorialClick;
			mEnableInGameStoreButton = (mGamePlayWindow.GetChildByID(2822726244u, true) as Button);
			mEnableInGameStoreButton.Click += OnEnableInGameStoreClick;
			mEnableTelemetryButton = (mGamePlayWindow.GetChildByID(2822726245u, true) as Button);
			mEnableTelemetryButton.Click += OnEnableTelemetryButtonClick;
			mEnableInteractiveLoadingButton = (mGamePlayWindow.GetChildByID(266086448u, true) as Button);
			mEnableInteractiveLoadingButton.Click += OnEnableInteractiveLoadingClick;
			mEnableInvertHorizontalCameraRotationButton = (mGamePlayWindow.GetChildByID(2822726239u, true) as Button);
			mEnableInvertHorizontalCameraRotationButton.Click += OnInvertHorizontalCameraButton;
			mEnableInvertVerticalCameraRotationButton = (mGamePlayWindow.GetChildByID(2822726240u, true) as Button);
			mEnableInvertVerticalCameraRotationButton.Click += OnInvertVerticalCameraButton;
			mResetTutorialButton = (mGamePlayWindow.GetChildByID(2822726241u, true) as Button);
			mResetTutorialButton.Click += OnResetTutorialClick;
			ComboBox tutorialCombo = mGamePlayWindow.GetChildByID(2822726243u, true) as ComboBox;
			// The first entry is "All", whose value is the default ProductVersion. Entries added
			// after it are real products.
			tutorialCombo.ValueList.Add(LocalizeTutorialCategories("All"), default(ProductVersion));
			// The foreach unboxes each enum value as uint, which works only because
			// ProductVersion's underlying type is uint. Only installed products whose enum name
			// contains "EP" or "Base" are listed.
			foreach (uint value in Enum.GetValues(typeof(ProductVersion)))
			{
				ProductVersion version = (ProductVersion)value;
				if (GameUtils.IsInstalled(version))
				{
					string name = Enum.GetName(typeof(ProductVersion), value);
					if (name.Contains("EP") || name.Contains("Base"))
					{
						tutorialCombo.ValueList.Add(LocalizeTutorialCategories(name), version);
					}
				}
			}
			// The combo is disabled when it holds at most "All" and one product, because there is
			// nothing to choose between. For example, with only the base game installed there are
			// 2 entries, so it is disabled.
			if (tutorialCombo.ValueList.Count <= 2)
			{
				tutorialCombo.Enabled = false;
			}
			tutorialCombo.SelectionChange += OnTutorialToResetComboChange;
			mMemoriesCombo = (mGamePlayWindow.GetChildByID(187709824u, true) as ComboBox);
			// The three memories modes are added in the order Enabled, NotificationsDisabled,
			// Disabled. Each entry's value is the MemoriesMode it stands for.
			mMemoriesCombo.ValueList.Add(LocalizeMemoriesCategories("EnableMemories"), MemoriesMode.Enabled);
			mMemoriesCombo.ValueList.Add(LocalizeMemoriesCategories("DisableNotifications"), MemoriesMode.NotificationsDisabled);
			mMemoriesCombo.ValueList.Add(LocalizeMemoriesCategories("DisableMemories"), MemoriesMode.Disabled);
			mMemoriesCombo.SelectionChange += OnMemoriesComboChange;
			mEnableTombResetsButton = (mGamePlayWindow.GetChildByID(2822726242u, true) as Button);
			// The tomb-reset button gets its tooltip, its enabled state and its click handler only
			// when EP1 is installed. Otherwise it stays as the layout left it, with no handler
			// attached.
			if (GameUtils.IsInstalled(ProductVersion.EP1))
			{
				mEnableTombResetsButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Options/Gameplay:EnableTombResets", new object[0]);
				mEnableTombResetsButton.Enabled = true;
				mEnableTombResetsButton.Click += OnEnableTombResetClick;
			}
			mGameplayRestoreDefaultsButton = (mGamePlayWindow.GetChildByID(2822726233u, true) as Button);
			mGameplayRestoreDefaultsButton.Click += OnGameplayRestoreDefaultsButtonClick;
			// Called last so that every control found above exists before stored values are loaded
			// into them.
			SetupGamePlayControls(false, ref mOldGamePlayData);
		}
	}
}
