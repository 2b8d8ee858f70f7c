/*
 * Runs the main menu window: Init looks up each control by numeric ID, attaches handlers, and
 * fills a world list and a save list that feed the town and save item grids. There are two
 * layouts, one used when saves exist and one when none do, and most methods pick their controls
 * from mbHasSavedGames. RefreshInfoPane rebuilds the visible pane from shared state
 * (mbSavedGameMode, mWorldFile, mSaveItem, mFsiWorlds), and most handlers end by calling it. Work
 * that opens modal dialogs, loads a world or waits on downloads is queued as one-shot simulator
 * tasks rather than run inside the UI event. Static members keep the last featured-content notice
 * and queued notice texts across menu instances.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Sims3.SimIFace;
using SocialFeatures = Sims3.SimIFace.SocialFeatures;
using Sims3.UI.Dialogs;
using Sims3.UI;
using Sims3.UI.Store;
using Sims3Launcher;

namespace Sims3.UI.GameEntry
{
    /// <summary>
    /// Main menu window. Init must run before any handler fires, because every control field is
    /// looked up there. Dispose detaches the handlers Init added to shared event sources.
    /// </summary>
    public class MainMenu : Window
    {
        /// <summary>
        /// DeviceConfig option key. When it is nonzero, the not-logged-in dialog before loading is
        /// skipped. SavedGameTask and ShowNotLoggedInWindowTask write 1 to it when the dialog
        /// reports its second flag bit.
        /// </summary>
        private const string kDoNotShowLoginPrompt = "RequireLoginBeforeLoad";
        /// <summary>
        /// Row cap for the town drop-down list. PopulateWorldFileComboBox clamps both the
        /// background height and VisibleRows to it, and narrows the cells once more worlds than
        /// this are listed.
        /// </summary>
        private const int kMaxWorldFileRows = 15;
        private const float kWorldDescriptionHeightChange = 40f;
        private const float kWorldDescriptionBorderHeightChange = 40f;

        /// <summary>
        /// Window IDs passed to GetChildByID to find controls in the loaded layouts. Most are
        /// offsets from Base and the rest are absolute values. The two logo IDs sit just below
        /// Base, so their declaration order does not match their numeric order.
        /// </summary>
        private enum ControlIDs : uint
        {
            LocalizedLogoNewGame = Base - 2,
            LocalizedLogoSaveGame = Base - 1,
            Base = 0xD6DA8D00,
            PopUpMenuButton = Base + 1,
            PopUpMenuButton2 = Base + 2,
            NewGameButton = Base + 4,
            SaveGrid = Base + 5,
            NewGameOnlyBGWin = Base + 0x100,
            NewGameOnlyPlayButton = Base + 0x101,
            NewGameOnlyThumb = Base + 0x102,
            NewGameOnlyTownDescription = Base + 0x104,
            NewGameOnlyNewGameTownButton = Base + 0x105,
            NewGameOnlyNewGameTownBackground = Base + 0x106,
            NewGameOnlyNewGameTownGrid = Base + 0x107,
            SavedGamesBGWin = Base + 0x200,
            SavedGamesPlayButton = Base + 0x201,
            SavedGamesSavedGameInfoWin = Base + 0x210,
            SavedGamesSavedGameThumb = Base + 0x211,
            SavedGamesSavedGameDateStamp = Base + 0x212,
            SavedGamesSavedGameTimeStamp = Base + 0x213,
            SavedGamesSavedGameNameText = Base + 0x214,
            SavedGamesSavedGameHouseholdName = Base + 0x215,
            SavedGamesSavedGameHouseholdDescription = Base + 0x216,
            SavedGamesNewGameInfoWin = Base + 0x220,
            SavedGamesNewGameThumb = Base + 0x221,
            SavedGamesNewGameTownDescription = Base + 0x223,
            SavedGamesNewGameTownButton = Base + 0x224,
            SavedGamesNewGameTownBackground = Base + 0x225,
            SavedGamesNewGameTownGrid = Base + 0x226,
            DeleteTownButton = Base + 0x18,
            CopyTownButton = Base + 0x1C,
            VersionBGWin = Base + 0x30,
            VersionCaption = Base + 0x31,
            VersionHeadings = Base + 0x32,
            VersionData = Base + 0x33,
            SavedGameItemThumb = Base + 0x41,
            SavedGameItemSaveNameText = Base + 0x42,
            SavedGameItemDisableOverlay = Base + 0x43,

            /// <summary>
            /// Per-type icon IDs are formed by OR-ing a WorldType value into this base, so an entry
            /// shows an icon only if its layout has a child with that combined ID. Every lookup
            /// checks for null, so a missing icon is simply not shown.
            /// </summary>
            WorldTypeIconBase = 0xA00DF40,

            /// <summary>
            /// Single icon ID used for featured store worlds in place of any per-type icon.
            /// </summary>
            WorldTypeIconFsi = 0xDFAB2D0,

            LoadAnimWindowID = 0x8F95C00,
            LoadAnimWindow2ID = 0x8F95C02,
            SaveGamesNewGameDescriptionBorderWindow = 0xDF02690,
            NewGameOnlyTownDescriptionBorderWindow = 0xDF081A0,
            OnlineFeaturesWindow = 0xDDDEB30,
            UserProfileWindow = 0xDDDE900,
            UserImage = 0xC3FA520,
            UserLoginButton = 0xC3FA710,
            UserName = 0xC3FA6A0,
            RegisterGameButton = 0xD06F420,
            SimPointsAvailable = 0xDDCC590,
            SimPointsBuyButton = 0xDDDE970,
            OnlineFeaturesMessage = 0xDDDE8A0,
            FsiWorldWindow = 0xDDDE930,
            FsiWorldBanner = 0xDDDE8D0,
            FsiWorldButton = 0xDDDE8E0,
            FsiWorldPurchaseButton = 0xDEF2E10,
            FsiWorldThumbnailBorder = 0xE018CD0,
            BuySims4Button = 0xFEA72E0
        }

        /// <summary>
        /// Stages of a featured download that are passed to FsiWorldNotification. None maps to no
        /// message key, so a notice with this status is recorded as the last one seen but shows
        /// nothing.
        /// </summary>
        public enum FsiWorldStatus : short
        {
            None,
            DownloadStarted,
            DownloadDone,
            Installed
        }

        /// <summary>
        /// The order of these values defines the popup menu. OptionsMenuTask casts the index
        /// returned by PopupMenu.Show straight back to this enum, so the title arrays are filled at
        /// these same positions. DownloadDashboard comes just before Count, so the shorter title
        /// array (Count - 1 entries) drops only that entry and shifts nothing else.
        /// </summary>
        private enum OptionsMenuItems
        {
            Tutorials,
            Options,
            Credits,
            Quit,
            ResetTutorial,
            OpenLauncher,
            DownloadDashboard,
            Count
        }

        /// <summary>
        /// Model that loads worlds and saves, fills metadata, and records telemetry. It is taken
        /// from Responder in the constructor and used throughout.
        /// </summary>
        private IMainMenuModel mMainMenuModel;

        /// <summary>
        /// World chosen for a new game. UpdateActiveWorld sets it, and the play handlers, the
        /// purchase task, the focus handlers and RefreshInfoPane read it. It stays null until some
        /// world is made active.
        /// </summary>
        private WorldFileMetadata mWorldFile;
        /// <summary>
        /// Save chosen in the grid. UpdateForDeletion sets it to null after a deletion and then
        /// sets it from the new selection if any saves remain.
        /// </summary>
        private SaveGameMetadata mSaveItem;
        /// <summary>
        /// Listed saves, sorted newest first by SaveGameMetadataComparison. Grid positions follow
        /// this list's order because PopulateSaveGrid adds the entries in sequence.
        /// </summary>
        private List<SaveGameMetadata> mSaveGameList = new List<SaveGameMetadata>();
        /// <summary>
        /// Saves whose error flags include bit 4. InitSaveGameMetadata appends to it, and
        /// PromptForCorruptedSaves walks it and then clears it.
        /// </summary>
        private List<SaveGameMetadata> mCorruptedSaveGameList = new List<SaveGameMetadata>();
        private ItemGrid mSaveGrid;
        /// <summary>
        /// Grid index of the newest save that has no error flags, set by PopulateSaveGrid. Init
        /// selects it only when it is at least 0 and falls inside mSaveGameList.
        /// </summary>
        private int mInitialSaveSelection = -1;

        private Button mPopUpMenuButton;
        private Button mPopUpMenuButton2;
        private Button mNewGameButton;

        private Window mNewGameOnlyBGWin;
        private Button mNewGameOnlyPlayButton;
        private Window mNewGameOnlyThumb;
        private TextEdit mNewGameOnlyTownDescription;
        private Button mNewGameOnlyNewGameTownButton;
        private WindowBase mNewGameOnlyNewGameTownBackground;
        private ItemGrid mNewGameOnlyNewGameTownGrid;

        private Window mSavedGamesBGWin;
        private Button mSavedGamesPlayButton;
        private Window mSavedGamesSavedGameInfoWin;
        private Window mSavedGamesSavedGameThumb;
        private Text mSavedGamesSavedGameTimeStamp;
        private Text mSavedGamesSavedGameDateStamp;
        private Text mSavedGamesSavedGameNameText;
        private Text mSavedGamesSavedGameHouseholdName;
        private TextEdit mSavedGamesSavedGameHouseholdDescription;
        private Window mSavedGamesNewGameInfoWin;
        private Window mSavedGamesNewGameThumb;
        private TextEdit mSavedGamesNewGameTownDescription;
        private Button mSavedGamesNewGameTownButton;
        private WindowBase mSavedGamesNewGameTownBackground;
        private ItemGrid mSavedGamesNewGameTownGrid;

        private Button mDeleteTownButton;
        private Button mCopyTownButton;

        private Window mVersionBGWin;
        /// <summary>
        /// Popup titles indexed by OptionsMenuItems. The NoDownloadDashboard copy is used when the
        /// dashboard is disabled.
        /// </summary>
        private string[] mOptionsMenuTitles;
        private string[] mOptionsMenuTitlesNoDownloadDashboard;
        private Window mLoadAnimWindow;
        private Window mLoadAnimWindow2;

        /* Social Features*/
        private Window mOnlineFeaturesWindow;
        private Window mUserImage;
        private Text mOnlineFeaturesMessage;
        private Text mUserName;
        private Text mUserSimPoints;
        private Button mUserLogin;
        private Button mRegisterGameButton;
        private Button mBuySimPointsButton;
        private Window mUserProfileWindow;
        private long mUserLoginId = 0;
        private bool mSkipUserProfileUiElementsRefresh = false;

        private Button mFsiWorldLearnMoreButton;
        private Window mFsiWorldWindow;
        private Window mFsiWorldBanner;
        private Button mFsiWorldPurchaseButton;
        /// <summary>
        /// Whether the purchase button should be shown for the current world. UpdateActiveWorld and
        /// RefreshInfoPane set it, and UpdateFsiWorldPurchaseVisibility applies it.
        /// </summary>
        private bool mbShowFsiWorldPurchaseButton;
        private Window mFsiWorldThumbnailBorder;

        /// <summary>
        /// When true, the next RefreshInfoPane rebuilds the world list and town grid and then
        /// clears the flag. Login, logout, options changes, installs and purchase results set it.
        /// </summary>
        private bool mRefreshWorldList;

        /// <summary>
        /// Featured store items from the last world-list rebuild. It is null when the in-game
        /// browser is disabled. Learn More, the banner and the main menu set page use only entry 0.
        /// </summary>
        private List<IFeaturedStoreItem> mFsiWorlds = null;

        private Window mNewGameOnlyBorderWindow;
        private Window mSavedGamesNewGameBorderWindow;

        /// <summary>
        /// Last value given to PanelVisible. OnTick compares the static mVisible against it every
        /// frame.
        /// </summary>
        private bool mPanelVisible = true;

        /// <summary>
        /// On hide, records which of the two background panels were visible and hides both. On
        /// show, restores exactly those recorded states. Both records start false, so showing
        /// before any hide leaves both panels hidden.
        /// </summary>
        public bool PanelVisible
        {
            get { return mPanelVisible; }
            set
            {
                if (value == false)
                {
                    mNewGamePanelVisible = mNewGameOnlyBGWin.Visible;
                    mSavedGamePanelVisible = mSavedGamesBGWin.Visible;

                    mNewGameOnlyBGWin.Visible = false;
                    mSavedGamesBGWin.Visible = false;
                }
                else
                {
                    mNewGameOnlyBGWin.Visible = mNewGamePanelVisible;
                    mSavedGamesBGWin.Visible = mSavedGamePanelVisible;
                }
                mPanelVisible = value;
            }
        }

        // TNS notification when FSI avaialble help.
        static FsiNotificationHelper mLastFsiStatusFromLauncher = new FsiNotificationHelper(FsiWorldStatus.None, null, S3L_ContentType.CD_INVALID);
        /// <summary>
        /// Bundles a status, display text and content type so they can go through the simulator
        /// queue as one boxed parameter. FsiWorldNotification compares all three fields to drop
        /// repeated notices.
        /// </summary>
        public struct FsiNotificationHelper
        {
            public FsiWorldStatus Status;
            public string Text;
            public S3L_ContentType ContentType;
            public FsiNotificationHelper(FsiWorldStatus status, string name, S3L_ContentType type) { Status = status; Text = name; ContentType = type; }
        }

        /// <summary>
        /// Sorts by mTime in descending order: the second argument's time is compared with the
        /// first's, so larger times come first. mTime also packs the hour and minute that
        /// RefreshInfoPane extracts.
        /// </summary>
        private static Comparison<SaveGameMetadata> SaveGameMetadataComparison = (sgm1, sgm2) => sgm2.mTime.CompareTo(sgm1.mTime);

        /// <summary>
        /// Original text and border areas saved before they are shrunk for the purchase button.
        /// Rect.Empty means nothing is shrunk. UpdateFsiWorldPurchaseVisibility restores the areas
        /// and resets these fields.
        /// </summary>
        Rect mDescriptionBoundaryWindowArea = Rect.Empty;
        Rect mTownDescriptionTextEditArea = Rect.Empty;

        /// <summary>
        /// Original positions saved before the profile and buy windows are centred when there are
        /// no featured items. Vector2.Invalid means no position is saved.
        /// </summary>
        Vector2 mUserProfileWindowPosition = Vector2.Invalid;
        Vector2 mBuySims4WindowPosition = Vector2.Invalid;
        Window mBuySims4Window;
        Button mBuySims4Button;
        /// <summary>
        /// Worlds offered for a new game. It holds installed worlds that pass the type filter plus
        /// featured store worlds, sorted, and is rebuilt by PopulateWorldFileList.
        /// </summary>
        List<WorldFileMetadata> mWorldFileList;

        /// <summary>
        /// Static, so the disc check, the corrupted-save prompt, the mod check and the auto-login
        /// in Init run only for the first menu created in the process.
        /// </summary>
        static bool mbFirstMainMenuRun = true;

        /// <summary>
        /// True when the save grid received at least one item. It selects which layout, and which
        /// control copies, every method uses. It is set once in Init and cleared only by
        /// UpdateForDeletion.
        /// </summary>
        bool mbHasSavedGames;
        /// <summary>
        /// True when a save, rather than a new world, is the current choice. It decides which info
        /// pane RefreshInfoPane shows and what the play paths load.
        /// </summary>
        bool mbSavedGameMode;

        /// <summary>
        /// Handle from AddTriggerHook. Dispose removes the hook and sets the handle back to 0.
        /// </summary>
        uint mTriggerHandle;
        /// <summary>
        /// Stops a second options popup from being queued while one is open. OptionsMenuTask clears
        /// it after the menu closes.
        /// </summary>
        bool mPopUpMenuInProgress = false;

        /// <summary>
        /// Disc result from Init, replaced on each retry inside DoAuthentication.
        /// </summary>
        DiscAuthResult mDiscAuthResult = DiscAuthResult.AUTHENTICATE_NO_PROBLEM;
        /// <summary>
        /// True while DoAuthentication's disc loop runs. The play handlers ignore clicks while it
        /// is set.
        /// </summary>
        bool mDiskChecking = false;

        /// <summary>
        /// Panel visibility recorded by PanelVisible when hiding, so it can be restored when
        /// showing.
        /// </summary>
        bool mNewGamePanelVisible = false;
        bool mSavedGamePanelVisible = false;

        /// <summary>
        /// Set when the saved-games Play button queues SavedGameTask. It blocks further queuing
        /// until the task clears it on each of its exits.
        /// </summary>
        bool mPopupNotLoggedIn = false;

        /// <summary>
        /// Instance ID of the main menu set whose page Learn More opened. OnNewContentInstalled
        /// passes it on once a set install arrives and then sets it back to 0.
        /// </summary>
        ulong mWEBSetInstanceID = 0;

        /// <summary>
        /// Only takes the model and sizes the title arrays. All controls are found later, in Init.
        /// The dashboard-less array is one slot shorter, dropping the last menu entry.
        /// </summary>
        public MainMenu(uint winHandle)
            : base(winHandle)
        {
            mMainMenuModel = Responder.Instance.MainMenuModel;

            mOptionsMenuTitles = new string[(int)OptionsMenuItems.Count];
            mOptionsMenuTitlesNoDownloadDashboard = new string[(int)OptionsMenuItems.Count - 1];
        }

        /// <summary>
        /// Builds the whole menu. Control lookups come first, so the data and refresh calls further
        /// down can use them.
        /// </summary>
        public override void Init()
        {
            base.Init();

            // Resetting the stored login code to 0 lets SetupSocialFeaturesButtons treat any
            // logged-in account as not yet shown, so it fills the profile widgets once.
            SocialFeaturesUIManager.SetLastLoginCode(0);

            UIManager.LocaleChanged += new UIManager.LocaleChangedCallback(OnLocaleChanged);
            // Called once directly, so the localized logos are set without waiting for a locale
            // change event.
            OnLocaleChanged();

            // An install notice triggers a world-list rebuild and can raise a featured-content
            // notice.
            UIManager.NewContentInstalled += new UIManager.NewContentInstalledCallback(OnNewContentInstalled);

            DownloadDashboard.DashboardStateUpdate += new DownloadDashboard.IGSDashboardUpdated(OnDashboardStateUpdated);

            World.StoreFeaturedItemPurchaseResultCallback += new EventHandler(OnStoreFeaturedItemPurchaseResult);

            mMainMenuModel.UpdateSimPoints += new UpdateSimPointsCallback(RequestUpdateSimPoints);

            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;

            // Descendants are searched. Each result is cast with as and used immediately, so the
            // layout must contain a control of that type with this ID.
            mPopUpMenuButton = GetChildByID((uint)ControlIDs.PopUpMenuButton, true) as Button;
            mPopUpMenuButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPopUpMenuButtonClick);
            mPopUpMenuButton.TooltipText = localizationModel.LocalizeString("UI/Tooltip/HUD/Puck:Options");

            // Each layout has its own options button, and both share one click handler.
            mPopUpMenuButton2 = GetChildByID((uint)ControlIDs.PopUpMenuButton2, true) as Button;
            mPopUpMenuButton2.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPopUpMenuButtonClick);
            mPopUpMenuButton2.TooltipText = localizationModel.LocalizeString("UI/Tooltip/HUD/Puck:Options");

            mCopyTownButton = GetChildByID((uint)ControlIDs.CopyTownButton, true) as Button;
            mCopyTownButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCopyTownButtonClick);
            mCopyTownButton.TooltipText = localizationModel.LocalizeString("UI/Caption/GameEntry/MainMenu:CopyTown");

            mNewGameButton = GetChildByID((uint)ControlIDs.NewGameButton, true) as Button;
            mNewGameButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnNewGameButtonClick);
            mNewGameButton.TooltipText = localizationModel.LocalizeString("UI/Tooltip/GameEntry/MainMenu:NewTown");

            mDeleteTownButton = GetChildByID((uint)ControlIDs.DeleteTownButton, true) as Button;
            mDeleteTownButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDeleteTownButtonClick);
            mDeleteTownButton.TooltipText = localizationModel.LocalizeString("UI/Caption/GameEntry/MainMenu:DeleteTown");

            mNewGameOnlyBGWin = GetChildByID((uint)ControlIDs.NewGameOnlyBGWin, true) as Window;
            mNewGameOnlyPlayButton = GetChildByID((uint)ControlIDs.NewGameOnlyPlayButton, true) as Button;
            mNewGameOnlyPlayButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnNewGameOnlyPlayButtonClick);
            mNewGameOnlyThumb = GetChildByID((uint)ControlIDs.NewGameOnlyThumb, true) as Window;
            mNewGameOnlyNewGameTownButton = GetChildByID((uint)ControlIDs.NewGameOnlyNewGameTownButton, true) as Button;
            mNewGameOnlyNewGameTownButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnNewGameOnlyNewGameTownButtonClick);
            mNewGameOnlyNewGameTownBackground = GetChildByID((uint)ControlIDs.NewGameOnlyNewGameTownBackground, true);
            mNewGameOnlyNewGameTownBackground.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnNewGameOnlyNewGameTownBackgroundFocusLost);
            mNewGameOnlyNewGameTownGrid = GetChildByID((uint)ControlIDs.NewGameOnlyNewGameTownGrid, true) as ItemGrid;
            mNewGameOnlyNewGameTownGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnNewGameOnlyNewGameTownGridClick);

            mNewGameOnlyTownDescription = GetChildByID((uint)ControlIDs.NewGameOnlyTownDescription, true) as TextEdit;

            mSavedGamesBGWin = GetChildByID((uint)ControlIDs.SavedGamesBGWin, true) as Window;
            mSavedGamesPlayButton = GetChildByID((uint)ControlIDs.SavedGamesPlayButton, true) as Button;
            mSavedGamesPlayButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSavedGamesPlayButtonClick);
            mSavedGamesSavedGameInfoWin = GetChildByID((uint)ControlIDs.SavedGamesSavedGameInfoWin, true) as Window;
            mSavedGamesSavedGameThumb = GetChildByID((uint)ControlIDs.SavedGamesSavedGameThumb, true) as Window;
            mSavedGamesSavedGameTimeStamp = GetChildByID((uint)ControlIDs.SavedGamesSavedGameTimeStamp, true) as Text;
            mSavedGamesSavedGameDateStamp = GetChildByID((uint)ControlIDs.SavedGamesSavedGameDateStamp, true) as Text;
            mSavedGamesSavedGameNameText = GetChildByID((uint)ControlIDs.SavedGamesSavedGameNameText, true) as Text;
            mSavedGamesSavedGameHouseholdName = GetChildByID((uint)ControlIDs.SavedGamesSavedGameHouseholdName, true) as Text;
            mSavedGamesSavedGameHouseholdDescription = GetChildByID((uint)ControlIDs.SavedGamesSavedGameHouseholdDescription, true) as TextEdit;
            mSavedGamesNewGameInfoWin = GetChildByID((uint)ControlIDs.SavedGamesNewGameInfoWin, true) as Window;
            mSavedGamesNewGameThumb = GetChildByID((uint)ControlIDs.SavedGamesNewGameThumb, true) as Window;
            mSavedGamesNewGameTownDescription = GetChildByID((uint)ControlIDs.SavedGamesNewGameTownDescription, true) as TextEdit;
            mSavedGamesNewGameTownButton = GetChildByID((uint)ControlIDs.SavedGamesNewGameTownButton, true) as Button;
            mSavedGamesNewGameTownButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSavedGamesNewGameTownButtonClick);
            mSavedGamesNewGameTownBackground = GetChildByID((uint)ControlIDs.SavedGamesNewGameTownBackground, true);
            mSavedGamesNewGameTownBackground.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnSavedGamesNewGameTownBackgroundFocusLost);
            mSavedGamesNewGameTownGrid = GetChildByID((uint)ControlIDs.SavedGamesNewGameTownGrid, true) as ItemGrid;
            mSavedGamesNewGameTownGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnSavedGamesNewGameTownGridClick);

            mLoadAnimWindow = GetChildByID((uint)ControlIDs.LoadAnimWindowID, true) as Window;
            mLoadAnimWindow2 = GetChildByID((uint)ControlIDs.LoadAnimWindow2ID, true) as Window;

            mVersionBGWin = GetChildByID((uint)ControlIDs.VersionBGWin, true) as Window;

            // The version texts are optional and are filled only when found. Their parent box
            // starts hidden and is toggled by a trigger in OnTriggerDown.
            Text versionCaption = GetChildByID((uint)ControlIDs.VersionCaption, true) as Text;
            if (versionCaption != null)
            {
                versionCaption.Caption = GameUtils.GetGenericString(GenericStringID.kMainMenuVersionBoxCaption);
            }

            TextEdit versionTextHeadings = GetChildByID((uint)ControlIDs.VersionHeadings, true) as TextEdit;
            if (versionTextHeadings != null)
            {
                versionTextHeadings.Caption = GameUtils.GetGenericString(GenericStringID.kMainMenuVersionBoxHeadings);
            }

            TextEdit versionText = GetChildByID((uint)ControlIDs.VersionData, true) as TextEdit;
            if (versionText != null)
            {
                versionText.Caption = GameUtils.GetGenericString(GenericStringID.kMainMenuVersionBoxData);
            }

            // Must run before InitSaveGameMetadata, which matches save world names against
            // mWorldFileList to fill unknown world types.
            PopulateWorldFileList();
            InitSaveGameMetadata();

            mSaveGrid = GetChildByID((uint)ControlIDs.SaveGrid, true) as ItemGrid;
            if (mSaveGrid != null)
            {
                mSaveGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnSaveItemSelect);
                mSaveGrid.ItemDoubleClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnSaveSelectAndPlay);
                mSaveGrid.SelectionChanged += new UIEventHandler<UISelectionChangeEventArgs>(OnSaveItemSelectionChange);

                // Filling the grid also computes mInitialSaveSelection, which is used further down
                // in Init.
                PopulateSaveGrid();

                // This is the only place mbHasSavedGames becomes true. Every later layout choice
                // depends on it.
                if (mSaveGrid.Items.Count > 0)
                {
                    mbHasSavedGames = true;
                }
            }

            TriggerDown += new UIEventHandler<UITriggerEventArgs>(OnTriggerDown);
            // Registers the mainmenu trigger set permanently. OnTriggerDown receives its codes,
            // and Dispose removes the hook using the stored handle.
            mTriggerHandle = UIManager.AddTriggerHook(this, "mainmenu", TriggerActivationMode.kPermanent, 0, false);

            // OnTick runs every frame. It syncs panel visibility and detects login and logout.
            Tick += new UIEventHandler<UIEventArgs>(OnTick);

            // Reads mbHasSavedGames to choose its grid, so it must follow the save grid setup
            // above. It can also make the default world active.
            PopulateWorldFileComboBox();

            // The version box starts hidden, and a trigger code toggles it.
            mVersionBGWin.Visible = false;

            // Both title arrays get the same text at each shared index.
            mOptionsMenuTitles[(int)OptionsMenuItems.Tutorials] = localizationModel.LocalizeString("Ui/Caption/Options:Tutorialette");
            mOptionsMenuTitlesNoDownloadDashboard[(int)OptionsMenuItems.Tutorials] = localizationModel.LocalizeString("Ui/Caption/Options:Tutorialette");

            mOptionsMenuTitles[(int)OptionsMenuItems.Options] = localizationModel.LocalizeString("Ui/Caption/MainMenu:Options");
            mOptionsMenuTitlesNoDownloadDashboard[(int)OptionsMenuItems.Options] = localizationModel.LocalizeString("Ui/Caption/MainMenu:Options");

            mOptionsMenuTitles[(int)OptionsMenuItems.Credits] = localizationModel.LocalizeString("Ui/Caption/MainMenu:Credits");
            mOptionsMenuTitlesNoDownloadDashboard[(int)OptionsMenuItems.Credits] = localizationModel.LocalizeString("Ui/Caption/MainMenu:Credits");

            mOptionsMenuTitles[(int)OptionsMenuItems.Quit] = localizationModel.LocalizeString("Ui/Caption/MainMenu:Quit");
            mOptionsMenuTitlesNoDownloadDashboard[(int)OptionsMenuItems.Quit] = localizationModel.LocalizeString("Ui/Caption/MainMenu:Quit");

            mOptionsMenuTitles[(int)OptionsMenuItems.ResetTutorial] = localizationModel.LocalizeString("Ui/Caption/MainMenu:ResetTutorial");
            mOptionsMenuTitlesNoDownloadDashboard[(int)OptionsMenuItems.ResetTutorial] = localizationModel.LocalizeString("Ui/Caption/MainMenu:ResetTutorial");

            mOptionsMenuTitles[(int)OptionsMenuItems.OpenLauncher] = localizationModel.LocalizeString("Ui/Caption/MainMenu:OpenLauncher");
            mOptionsMenuTitlesNoDownloadDashboard[(int)OptionsMenuItems.OpenLauncher] = localizationModel.LocalizeString("Ui/Caption/MainMenu:OpenLauncher");


            // Only the full array has a slot for the dashboard entry, which is its last.
            mOptionsMenuTitles[(int)OptionsMenuItems.DownloadDashboard] = localizationModel.LocalizeString("IGS/Ui/Caption/MainMenu:DownloadDashboard");

            // Options changes set the rebuild flag and refresh the pane.
            Responder.Instance.OptionsModel.OptionsChanged += new OptionsChangedHandler(OnOptionsChanged);

            // Starts in saved-game mode with the newest error-free save chosen, when there is one.
            // Otherwise the menu stays in new-game mode with whatever world was made active.
            if (mbHasSavedGames && mInitialSaveSelection >= 0 && mInitialSaveSelection < mSaveGameList.Count)
            {
                mSaveGrid.SelectedItem = mInitialSaveSelection;
                mSaveItem = mSaveGameList[mInitialSaveSelection];
                mbSavedGameMode = true;
            }

            // Borders that UpdateFsiWorldPurchaseVisibility resizes together with the matching
            // description text.
            mSavedGamesNewGameBorderWindow = GetChildByID((uint)ControlIDs.SaveGamesNewGameDescriptionBorderWindow, true) as Window;
            mNewGameOnlyBorderWindow = GetChildByID((uint)ControlIDs.NewGameOnlyTownDescriptionBorderWindow, true) as Window;

            // Social and featured buttons exist in both layouts, so each copy gets the handler.
            // The member fields that other methods read are bound to the visible copy in
            // ResetSocialFeaturesButtons.
            Button loginBtn = mSavedGamesBGWin.GetChildByID((uint)ControlIDs.UserLoginButton, true) as Button;
            loginBtn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnUserLoginClicked);
            loginBtn = mNewGameOnlyBGWin.GetChildByID((uint)ControlIDs.UserLoginButton, true) as Button;
            loginBtn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnUserLoginClicked);

            Button registerBtn = mSavedGamesBGWin.GetChildByID((uint)ControlIDs.RegisterGameButton, true) as Button;
            registerBtn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnRegisterGameClicked);
            registerBtn = mNewGameOnlyBGWin.GetChildByID((uint)ControlIDs.RegisterGameButton, true) as Button;
            registerBtn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnRegisterGameClicked);

            Button spBtn = mSavedGamesBGWin.GetChildByID((uint)ControlIDs.SimPointsBuyButton, true) as Button;
            spBtn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnBuySimPointsClicked);
            spBtn = mNewGameOnlyBGWin.GetChildByID((uint)ControlIDs.SimPointsBuyButton, true) as Button;
            spBtn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnBuySimPointsClicked);

            Button fsiBtn = mSavedGamesBGWin.GetChildByID((uint)ControlIDs.FsiWorldButton, true) as Button;
            fsiBtn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnFsiWorldLearnMoreButtonClicked);
            fsiBtn = mNewGameOnlyBGWin.GetChildByID((uint)ControlIDs.FsiWorldButton, true) as Button;
            fsiBtn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnFsiWorldLearnMoreButtonClicked);

            // The purchase button's focus events swap its price caption for its first child, a
            // spinner, and swap back when focus leaves.
            fsiBtn = mSavedGamesBGWin.GetChildByID((uint)ControlIDs.FsiWorldPurchaseButton, true) as Button;
            fsiBtn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnFsiWorldPurchaseButtonClicked);
            fsiBtn.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnFsiWorldPurchaseButtonFocusAcquired);
            fsiBtn.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnFsiWorldPurchaseButtonFocusLost);

            fsiBtn = mNewGameOnlyBGWin.GetChildByID((uint)ControlIDs.FsiWorldPurchaseButton, true) as Button;
            fsiBtn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnFsiWorldPurchaseButtonClicked);
            fsiBtn.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnFsiWorldPurchaseButtonFocusAcquired);
            fsiBtn.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnFsiWorldPurchaseButtonFocusLost);

            Button buySimsBtn = mSavedGamesBGWin.GetChildByID((uint)ControlIDs.BuySims4Button, true) as Button;
            buySimsBtn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnBuySims4Clicked);
            buySimsBtn = mNewGameOnlyBGWin.GetChildByID((uint)ControlIDs.BuySims4Button, true) as Button;
            buySimsBtn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnBuySims4Clicked);

            // The first refresh binds the social and featured-world fields through
            // ResetSocialFeaturesButtons and shows the right layout.
            RefreshInfoPane();

            // Queued as tasks, so any dialog they open runs on the simulator instead of inside
            // Init.
            Simulator.AddObject(new OneShotFunctionTask(CheckForSecurityFailure));
            if (mbFirstMainMenuRun)
            {
                // The disc result is read here but handled in DoAuthentication, which can retry
                // it.
                mDiscAuthResult = DeviceConfig.AuthenticateDisc();

                Simulator.AddObject(new OneShotFunctionTask(DoAuthentication));

                if (mCorruptedSaveGameList.Count > 0)
                {
                    // Queued only when some save was flagged while reading metadata.
                    Simulator.AddObject(new OneShotFunctionTask(PromptForCorruptedSaves));
                }

                Simulator.AddObject(new OneShotFunctionTask(DoModContentCheck));

                // Opens the login dialog and runs LoginTask only when the login succeeds.
                if (SocialFeaturesUIManager.ShouldPerformAutoLogin())
                {
                    LoginDialog.PromptIfSuccessCall(new Function(LoginTask));
                }
            }

            // Cleared after the first run, so later menus skip the block above.
            mbFirstMainMenuRun = false;
        }

        /// <summary>
        /// The page is opened from a queued one-shot task rather than from inside the click
        /// handler. The same pattern is used for registration and points.
        /// </summary>
        private void OnBuySims4Clicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(InGameBrowser.ShowBuySims4Page));
        }

        private void OnRegisterGameClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(InGameBrowser.ShowRegisterGamePage));
        }

        private void OnBuySimPointsClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(InGameBrowser.ShowBuySimPointsPage));
        }

        /// <summary>
        /// Acts only on the first featured item. For a main menu set, it remembers the set ID and
        /// opens its page after a successful login. For a world, it switches to new-game mode and
        /// selects that world in the town list.
        /// </summary>
        private void OnFsiWorldLearnMoreButtonClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mFsiWorlds == null || mFsiWorlds.Count == 0)
                return;

            if (mFsiWorlds[0].IsMainMenuSetItem())
            {
                mWEBSetInstanceID = mFsiWorlds[0].InstanceID;
                LoginDialog.PromptIfSuccessCall(new Function(ShowDownloadMainMenuSetTask));
            }
            else 
            {
                mWEBSetInstanceID = 0;
                // This world is already the new-game choice, so there is nothing to change.
                if (!mbSavedGameMode && mWorldFile.mWorldFile == mFsiWorlds[0].WorldFileName)
                    return;

                mbSavedGameMode = false;
                mNewGameButton.Enabled = true;
                // UpdateActiveWorld, reached through SelectWorldInComboBox, sets this again from
                // the chosen world.
                mFsiWorldLearnMoreButton.Enabled = false;
                SelectWorldInComboBox(mFsiWorlds[0].WorldFileName);
            }

            // Stops ResetSocialFeaturesButtons from hiding the profile widgets during this one
            // refresh. The flag is cleared there.
            mSkipUserProfileUiElementsRefresh = true;
            RefreshInfoPane();
        }

        /// <summary>
        /// Looks the world up by file name in mWorldFileList and selects the same position in the
        /// active layout's town grid, then makes it active. An empty or unknown name changes
        /// nothing.
        /// </summary>
        private void SelectWorldInComboBox(string worldName)
        {
            if (string.IsNullOrEmpty(worldName))
                return;

            ItemGrid itemGrd = null;
            Button button = null;
            if (mbHasSavedGames)
            {
                itemGrd = mSavedGamesNewGameTownGrid;
                button = mSavedGamesNewGameTownButton;
            }
            else
            {
                itemGrd = mNewGameOnlyNewGameTownGrid;
                button = mNewGameOnlyNewGameTownButton;
            }

            int i = 0;
            foreach (WorldFileMetadata world in mWorldFileList)
            {
                if (world.mWorldFile == worldName)
                {
                    // Uses the position in mWorldFileList as the grid index.
                    itemGrd.SelectedItem = i;
                    itemGrd.ShowSelectedItem(true);
                    UpdateActiveWorld(world, button);
                    break;
                }

                ++i;
            }
        }

        /// <summary>
        /// Makes the world the new-game choice and shows its caption on the drop-down button. For a
        /// featured world it marks the purchase button for showing with the store price, queues a
        /// viewed event, and enables Learn More unless this is the first featured world. Other
        /// worlds re-enable Learn More.
        /// </summary>
        private void UpdateActiveWorld(WorldFileMetadata world, Button button)
        {
            mWorldFile = world;

            button.Caption = world.mCaption;

            if (world.HasFlag(WorldFileMetadataFlags.Fsi) == true)
            {
                mbShowFsiWorldPurchaseButton = true;
                mFsiWorldPurchaseButton.Caption = world.StorePrice;
                // Telemetry runs on a queued task, so this call returns at once.
                TriggerFsiWorldViewedEvent();

                if (mFsiWorlds != null && mFsiWorlds.Count > 0)
                    mFsiWorldLearnMoreButton.Enabled = world.mWorldFile != mFsiWorlds[0].WorldFileName;
            }
            else
            {
                mbShowFsiWorldPurchaseButton = false;

                if (mFsiWorldLearnMoreButton != null)
                    mFsiWorldLearnMoreButton.Enabled = true;
            }
        }

        /// <summary>
        /// Shows or hides the purchase button and shrinks or restores the description text and its
        /// border by 40 units to make room. The saved areas make the shrink happen only once. For
        /// example, a 200-high text area is stored, set to 160, and later restored to exactly 200.
        /// </summary>
        private void UpdateFsiWorldPurchaseVisibility()
        {
            if (mFsiWorldPurchaseButton == null)
                return;

            // True only when the button is still visible but should now be hidden.
            bool bShouldResize = mFsiWorldPurchaseButton.Visible == true && mbShowFsiWorldPurchaseButton == false ? true : false;
            // In saved-game mode only the hide-and-restore case continues, so a pane shrunk in
            // new-game mode is still restored after switching to a save.
            if (bShouldResize == false && mbSavedGameMode == true)
                return;

            TextEdit currentTextEdit;
            Window currentBorder;
            if (mbHasSavedGames)
            {
                currentTextEdit = mSavedGamesNewGameTownDescription;
                currentBorder = mSavedGamesNewGameBorderWindow;
            }
            else
            {
                currentTextEdit = mNewGameOnlyTownDescription;
                currentBorder = mNewGameOnlyBorderWindow;
            }

            Rect textArea = currentTextEdit.Area;
            Rect borderArea = currentBorder.Area;

            if (mbShowFsiWorldPurchaseButton)
            {
                // Only the first shrink stores the original area. Later calls while the button
                // shows write back the already-shrunk area unchanged.
                if (mTownDescriptionTextEditArea == Rect.Empty)
                {
                    mTownDescriptionTextEditArea = textArea;
                    textArea.Height -= 40f;
                }

                if (mDescriptionBoundaryWindowArea == Rect.Empty)
                {
                    mDescriptionBoundaryWindowArea = borderArea;
                    borderArea.Height -= 40f;
                }
            }
            else
            {
                // Restores the stored area and marks it as not shrunk.
                if (mTownDescriptionTextEditArea != Rect.Empty)
                {
                    textArea = mTownDescriptionTextEditArea;
                    mTownDescriptionTextEditArea = Rect.Empty;
                }

                if (mDescriptionBoundaryWindowArea != Rect.Empty)
                {
                    borderArea = mDescriptionBoundaryWindowArea;
                    mDescriptionBoundaryWindowArea = Rect.Empty;
                }
            }

            // Both areas are written on every path, including when nothing changed.
            currentTextEdit.Area = textArea;
            currentBorder.Area = borderArea;

            mFsiWorldPurchaseButton.Visible = mbShowFsiWorldPurchaseButton;
        }

        private void OnFsiWorldPurchaseButtonClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            TriggerPurchaseFsiWorld();
        }

        private void TriggerPurchaseFsiWorld()
        {
            Simulator.AddObject(new OneShotFunctionTask(PurchaseFsiWorldTask));
        }

        /// <summary>
        /// Finds the featured item whose world file matches the chosen world and starts its
        /// purchase. When no item matches, nothing happens.
        /// </summary>
        private void PurchaseFsiWorldTask()
        {
            foreach (IFeaturedStoreItem fsi in mFsiWorlds)
            {
                if (fsi.WorldFileName == mWorldFile.mWorldFile)
                {
                    Responder.Instance.StoreUI.PurchaseFeaturedStoreItem(fsi, null, null, OnFeatureItemPurchaseResult);
                    break;
                }
            }
        }

        private void TriggerFsiWorldViewedEvent()
        {
            Simulator.AddObject(new OneShotFunctionTask(FsiWorldViewedEvent));
        }

        /// <summary>
        /// Telemetry is recorded only when a world is chosen.
        /// </summary>
        private void FsiWorldViewedEvent()
        {
            if (mWorldFile != null)
            {
                mMainMenuModel.SetFeaturedWorldTelemetryData(FeaturedWorldTelemetryStates.kOnFeaturedWorldViewed, mWorldFile.mWorldFile);
            }
        }

        /// <summary>
        /// The result is not inspected. Either outcome rebuilds the world list and refreshes the
        /// pane.
        /// </summary>
        private void OnFeatureItemPurchaseResult(ulong instanceID, bool success)
        {
           mRefreshWorldList = true;
           RefreshInfoPane();
        } 

        /// <summary>
        /// Acts only when the button itself gains focus and is enabled. Its first child is shown in
        /// place of the cleared caption.
        /// </summary>
        private void OnFsiWorldPurchaseButtonFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.FocusChangeWindow == sender && sender.Enabled)
            {
                sender.Caption = string.Empty;
                WindowBase spinner = sender.GetChildByIndex(0);
                spinner.Visible = true;
            }
        }

        /// <summary>
        /// Puts back the price of mWorldFile, the world chosen at the moment focus leaves.
        /// </summary>
        private void OnFsiWorldPurchaseButtonFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.FocusChangeWindow == sender)
            {
                WindowBase spinner = sender.GetChildByIndex(0);
                spinner.Visible = false;
                sender.Caption = mWorldFile.StorePrice;
            }
        }

        /// <summary>
        /// Ignores events with other argument types and passes the item ID, type and feedback text
        /// to the store UI.
        /// </summary>
        private void OnStoreFeaturedItemPurchaseResult(object sender, EventArgs args)
        {
            World.StoreFeaturedItemPurchaseResultEventArgs result = args as World.StoreFeaturedItemPurchaseResultEventArgs;
            if (result == null)
                return;

            Responder.Instance.StoreUI.PurchaseResult(result.ItemId, result.Type, result.FeedbackString);
        }

        /// <summary>
        /// Records telemetry, then detaches the handlers Init added to UIManager,
        /// DownloadDashboard, World, the model and the options model. Removing a newly built
        /// delegate works because delegate equality compares the target and the method.
        /// </summary>
        public override void Dispose()
        {
            if (mMainMenuModel != null)
            {
                mMainMenuModel.ReportTelemetryData();
            }
            UIManager.LocaleChanged -= new UIManager.LocaleChangedCallback(OnLocaleChanged);
            UIManager.NewContentInstalled -= new UIManager.NewContentInstalledCallback(OnNewContentInstalled);

            DownloadDashboard.DashboardStateUpdate -= new DownloadDashboard.IGSDashboardUpdated(OnDashboardStateUpdated);

            World.StoreFeaturedItemPurchaseResultCallback -= new EventHandler(OnStoreFeaturedItemPurchaseResult);

            mMainMenuModel.UpdateSimPoints -= new UpdateSimPointsCallback(RequestUpdateSimPoints);

            // Resetting the handle stops a second Dispose from removing the hook again.
            if (mTriggerHandle != 0)
            {
                UIManager.RemoveTriggerHook(mTriggerHandle);
                mTriggerHandle = 0;
            }

            Responder.Instance.OptionsModel.OptionsChanged -= new OptionsChangedHandler(OnOptionsChanged);

            base.Dispose();
        }

        /// <summary>
        /// Asks about each flagged save in turn. On yes, it repairs the file, reads fresh details
        /// and swaps the new metadata into mSaveGameList. Declined saves keep their old metadata.
        /// The grid is rebuilt once after the loop.
        /// </summary>
        private void PromptForCorruptedSaves()
        {
            foreach (SaveGameMetadata metadata in mCorruptedSaveGameList)
            {
                string msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:RepairCorruptedSave", metadata.mCaption);
                string yesBtn = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Yes");
                string noBtn = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:No");
                if (TwoButtonDialog.Show(msg, yesBtn, noBtn))
                {
                    GameUtils.FixSaveGameCorruptedByEP1(metadata.mSaveFile);

                    SaveGameMetadata newMetadata = new SaveGameMetadata();
                    // Only the file name carries over. GetSaveFileDetails fills in everything
                    // else.
                    newMetadata.mSaveFile = metadata.mSaveFile;

                    mMainMenuModel.GetSaveFileDetails(ref newMetadata);

                    // update list for sorting
                    mSaveGameList.Remove(metadata);
                    // The replacement is appended, so its grid position follows list order.
                    mSaveGameList.Add(newMetadata);
                }
            }
            // gone through the list, clear the contents
            mCorruptedSaveGameList.Clear();

            PopulateSaveGrid();
        }
        /// <summary>
        /// Quits at once when the installation check fails. Otherwise it loops on the disc result:
        /// a failure shows a message and quits, no disc offers Retry or Quit, and any other result
        /// leaves the loop. After the loop it records a device config parse error, with a dialog
        /// only for a new configuration, and warns about an old driver.
        /// </summary>
        private void DoAuthentication()
        {
            if (!GameUtils.IsValidInstallation())
            {
                // Bad .package files
                string caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/InstallationVerificationFailure:Title");
                string msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/InstallationVerificationFailure:Description");
                SimpleMessageDialog.Show(caption, msg);
                Responder.Instance.OptionsModel.QuitToWindowsNoCheck();
            }
            else
            {
                // did not fail due to bad packages

                mDiskChecking = true;

                // Exits only through break, on any result other than failed or no disc, or through
                // return after quitting.
                while (true)
                {
                    if (mDiscAuthResult == DiscAuthResult.AUTHENTICATE_FAILED)
                    {
                        // failed authentication
                        string caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationFailure:Title");
                        string msg;

                        // The first installed version in this chain picks the message, so the
                        // order of the checks sets priority. When none is installed, the generic
                        // key is used.
                        if (GameUtils.IsInstalled(ProductVersion.EP11))
                        {
                            msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationFailure/EP11:Description");
                        }
                        else if (GameUtils.IsInstalled(ProductVersion.SP9))
                        {
                            msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationFailure/SP09:Description");
                        }
                        else if (GameUtils.IsInstalled(ProductVersion.EP10))
                        {
                            msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationFailure/EP10:Description");
                        }
                        else if (GameUtils.IsInstalled(ProductVersion.EP9))
                        {
                            msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationFailure/EP09:Description");
                        }
                        else if (GameUtils.IsInstalled(ProductVersion.SP8))
                        {
                            msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationFailure/SP08:Description");
                        }
                        else if (GameUtils.IsInstalled(ProductVersion.EP8))
                        {
                            msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationFailure/EP08:Description");
                        }
                        else if (GameUtils.IsInstalled(ProductVersion.EP7))
                        {
                            msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationFailure/EP07:Description");
                        }
                        else if (GameUtils.IsInstalled(ProductVersion.SP7))
                        {
                            msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationFailure/SP07:Description");
                        }
                        else if (GameUtils.IsInstalled(ProductVersion.SP6))
                        {
                            msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationFailure/SP06:Description");
                        }
                        else if (GameUtils.IsInstalled(ProductVersion.EP6))
                        {
                            msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationFailure/EP06:Description");
                        }
                        else if (GameUtils.IsInstalled(ProductVersion.SP5))
                        {
                            msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationFailure/SP05:Description");
                        }
                        else if (GameUtils.IsInstalled(ProductVersion.EP5))
                        {
                            msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationFailure/EP05:Description");
                        }
                        else if (GameUtils.IsInstalled(ProductVersion.SP4))
                        {
                            msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationFailure/SP04:Description");
                        }
                        else if (GameUtils.IsInstalled(ProductVersion.EP4))
                        {
                            msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationFailure/EP04:Description");
                        }
                        else if (GameUtils.IsInstalled(ProductVersion.SP3))
                        {
                            msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationFailure/SP03:Description");
                        }
                        else if (GameUtils.IsInstalled(ProductVersion.EP3))
                        {
                            msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationFailure/EP03:Description");
                        }
                        else if (GameUtils.IsInstalled(ProductVersion.SP2))
                        {
                            msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationFailure/SP02:Description");
                        }
                        else if (GameUtils.IsInstalled(ProductVersion.EP2))
                        {
                            msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationFailure/EP02:Description");
                        }
                        else if (GameUtils.IsInstalled(ProductVersion.SP1))
                        {
                            msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationFailure/SP01:Description");
                        }
                        else if (GameUtils.IsInstalled(ProductVersion.EP1))
                        {
                            msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/EP01/GameEntry/MainMenu/DiscAuthenticationFailure:Description");
                        }
                        else
                        {
                            msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationFailure:Description");
                        }
                        SimpleMessageDialog.Show(caption, msg);
                        Responder.Instance.OptionsModel.QuitToWindowsNoCheck();
                        // Cleared before returning so the play handlers stop blocking.
                        mDiskChecking = false;
                        return;
                    }

                    // Any result other than no disc counts as passing.
                    if (mDiscAuthResult != DiscAuthResult.AUTHENTICATE_NO_DISC)
                    {
                        break;
                    }

                    // no disc in drive
                    string noDiscMsg;
                    if (GameUtils.IsInstalled(ProductVersion.EP11))
                    {
                        noDiscMsg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationNoDisc/EP11:Description");
                    }
                    else if (GameUtils.IsInstalled(ProductVersion.SP9))
                    {
                        noDiscMsg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationNoDisc/SP09:Description");
                    }
                    else if (GameUtils.IsInstalled(ProductVersion.EP10))
                    {
                        noDiscMsg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationNoDisc/EP10:Description");
                    }
                    else if (GameUtils.IsInstalled(ProductVersion.EP9))
                    {
                        noDiscMsg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationNoDisc/EP09:Description");
                    }
                    else if (GameUtils.IsInstalled(ProductVersion.SP8))
                    {
                        noDiscMsg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationNoDisc/SP08:Description");
                    }
                    else if (GameUtils.IsInstalled(ProductVersion.EP8))
                    {
                        noDiscMsg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationNoDisc/EP08:Description");
                    }
                    else if (GameUtils.IsInstalled(ProductVersion.EP7))
                    {
                        noDiscMsg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationNoDisc/EP07:Description");
                    }
                    else if (GameUtils.IsInstalled(ProductVersion.SP7))
                    {
                        noDiscMsg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationNoDisc/SP07:Description");
                    }
                    else if (GameUtils.IsInstalled(ProductVersion.SP6))
                    {
                        noDiscMsg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationNoDisc/SP06:Description");
                    }
                    else if (GameUtils.IsInstalled(ProductVersion.EP6))
                    {
                        noDiscMsg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationNoDisc/EP06:Description");
                    }
                    else if (GameUtils.IsInstalled(ProductVersion.SP5))
                    {
                        noDiscMsg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationNoDisc/SP05:Description");
                    }
                    else if (GameUtils.IsInstalled(ProductVersion.EP5))
                    {
                        noDiscMsg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationNoDisc/EP05:Description");
                    }
                    else if (GameUtils.IsInstalled(ProductVersion.SP4))
                    {
                        noDiscMsg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationNoDisc/SP04:Description");
                    }
                    else if (GameUtils.IsInstalled(ProductVersion.EP4))
                    {
                        noDiscMsg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationNoDisc/EP04:Description");
                    }
                    else if (GameUtils.IsInstalled(ProductVersion.SP3))
                    {
                        noDiscMsg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationNoDisc/SP03:Description");
                    }
                    else if (GameUtils.IsInstalled(ProductVersion.EP3))
                    {
                        noDiscMsg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationNoDisc/EP03:Description");
                    }
                    else if (GameUtils.IsInstalled(ProductVersion.SP2))
                    {
                        noDiscMsg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationNoDisc/SP02:Description");
                    }
                    else if (GameUtils.IsInstalled(ProductVersion.EP2))
                    {
                        noDiscMsg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationNoDisc/EP02:Description");
                    }
                    else if (GameUtils.IsInstalled(ProductVersion.SP1))
                    {
                        noDiscMsg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationNoDisc/SP01:Description");
                    }
                    else if (GameUtils.IsInstalled(ProductVersion.EP1))
                    {
                        noDiscMsg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationNoDisc/EP01:Description");
                    }
                    else
                    {
                        noDiscMsg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationNoDisc:Description");
                    }
                    string retryBtn = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu/DiscAuthenticationNoDisc:Retry");
                    string noBtn = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/MainMenu:Quit");
                    // The code treats a true result as Retry, and false leads to quitting.
                    if (!TwoButtonDialog.Show(noDiscMsg, retryBtn, noBtn))
                    {
                        Responder.Instance.OptionsModel.QuitToWindowsNoCheck();
                        mDiskChecking = false;
                        return;
                    }

                    // Checks the disc again for the next pass of the loop.
                    mDiscAuthResult = DeviceConfig.AuthenticateDisc();
                }

                mDiskChecking = false;

                // The error line goes to telemetry in every case. The dialog appears only when the
                // configuration is new.
                if (DeviceConfig.GetErrorCode() == DeviceConfigError.kSgrParsingError)
                {
                    OnlineFeatures.LogTelemetryEvent(TelemetryModuleId.kModuleGame, TelemetryGroupId.kGroupDeviceConfig, "E: " + DeviceConfig.GetErrorLine());
                    if (DeviceConfig.IsNewConfiguration())
                    {
                        string caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Options/SgrParsingErrorDialog:Title");
                        string msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Options/SgrParsingErrorDialog:Description");
                        SimpleMessageDialog.Show(caption, msg);
                    }
                }
                // Shown after the disc loop has finished.
                if (DeviceConfig.IsDriverOld())
                {
                    string msg = Responder.Instance.LocalizationModel.LocalizeString("Engine:EN_US_WARNING_OLD_DRIVER");
                    SimpleMessageDialog.Show(string.Empty, msg);
                }
            }

        }

        // check content that overrides base game content
        private void DoModContentCheck()
        {
            // Collects the non-empty names reported for indices 0 to count - 1 and shows one
            // dialog listing all of them. Nothing is shown when the list is empty.
            List<string> modStrings = new List<string>();
            uint modCount = GameUtils.GetModFilesCount();
            for (uint i = 0; i < modCount; ++i)
            {
                string modName = GameUtils.GetModFilesName(i);
                if (!string.IsNullOrEmpty(modName))
                {
                    modStrings.Add(modName);
                }
            }

            if (modStrings.Count > 0)
            {
                ModInfoDialog.Show(modStrings.ToArray());
            }
        }

        /// <summary>
        /// Shows a message only when the simulator reports that its security system failed.
        /// </summary>
        private void CheckForSecurityFailure()
        {
            if (Simulator.DidSecuritySystemFail() == true)
            {
                SimpleMessageDialog.Show(string.Empty, Responder.Instance.LocalizationModel.LocalizeString("Engine:EN_US_ERROR_CRYPTOAPI"));
            }
        }

        /// <summary>
        /// Rebuilds mSaveGameList from a file search (1u here, 0u for worlds). Each entry's details
        /// come from the model. Reading stops after 101 files, because the counter is checked after
        /// each add and breaks once it passes 100. The list is then sorted newest first.
        /// </summary>
        private void InitSaveGameMetadata()
        {
            mSaveGameList.Clear();

            int listCount = 0;
            WorldFileSearch search = new WorldFileSearch(1u);
            foreach (string filename in search)
            {
                SaveGameMetadata newMetadata = new SaveGameMetadata();
                newMetadata.mSaveFile = filename;

                // Preset to Unknown so the fallback below can tell whether the model supplied a
                // type.
                newMetadata.mWorldType = WorldType.Unknown;

                mMainMenuModel.GetSaveFileDetails(ref newMetadata);

                // Backwards compatible support.
                if (newMetadata.mWorldType == WorldType.Unknown)
                {
                    string worldFile = newMetadata.mWorldFile;
                    // The home world name is preferred over the world name when present.
                    if (!string.IsNullOrEmpty(newMetadata.mHomeworldFile))
                    {
                        worldFile = newMetadata.mHomeworldFile;
                    }

                    // World list entries carry the extension, so it is appended before comparing.
                    worldFile += ".world";
                    foreach (WorldFileMetadata worldMetadata in mWorldFileList)
                    {
                        if (worldMetadata.mWorldFile == worldFile)
                        {
                            newMetadata.mWorldType = worldMetadata.mWorldType;
                        }
                    }
                }

                // add to list
                mSaveGameList.Add(newMetadata);

                // check for corruption from EP1
                if ((newMetadata.mErrorFlags & 4u) != 0)
                {
                    // Flagged saves stay in the main list as well, so they still appear in the
                    // grid.
                    mCorruptedSaveGameList.Add(newMetadata);
                }

                // Pre-increment makes the 101st add the last one.
                if (++listCount > 100)
                    break;
            }

            // Sorts with the descending-time comparison.
            mSaveGameList.Sort(SaveGameMetadataComparison);
        }

        /// <summary>
        /// Adds all the mSaveGameList thumbnails to the grid
        /// </summary>
        private void PopulateSaveGrid()
        {
            // Loads a fresh item layout per save and tags each cell with its metadata. Because the
            // list is sorted newest first, the tracked index is usually the first error-free
            // entry. For example, times 900 (flagged), 700 and 500 give index 1.
            mSaveGrid.Clear();
            ResourceKey saveItemLayoutKey = ResourceKey.CreateUILayoutKey("GameEntryLoadItem", 0);

            ulong lastPlayTime = 0;
            int i = 0;
            foreach (SaveGameMetadata s in mSaveGameList)
            {
                // A layout whose exported window is not a Window is skipped, and i only advances
                // for added items.
                Window saveItem = UIManager.LoadLayout(saveItemLayoutKey).GetWindowByExportID(1) as Window;
                if (saveItem != null)
                {
                    SetupSaveItem(saveItem, s);
                    mSaveGrid.AddItem(new ItemGridCellItem(saveItem, s));

                    // Only strictly newer, unflagged saves replace the candidate.
                    if (s.mTime > lastPlayTime && s.mErrorFlags == 0)
                    {
                        mInitialSaveSelection = i;
                        lastPlayTime = s.mTime;
                    }

                    i++;
                }
            }
        }

        /// <summary>
        /// Rebuilds mWorldFileList from the world file search, flagging the default world and
        /// keeping only worlds whose details load. When the in-game browser is enabled, featured
        /// store items are appended as Fsi worlds built from store data. The whole list is then
        /// sorted by WorldFileMetadata's own ordering.
        /// </summary>
        private void PopulateWorldFileList()
        {
            WorldFileSearch search = new WorldFileSearch(0u);

            mWorldFileList = new List<WorldFileMetadata>();

            // Any value of the switch counts, because only its presence is tested.
            bool bShowVacationWorlds = CommandLine.FindSwitch("showVacationWorlds") != null;

            // The default world is flagged before details are read.
            string defaultWorld = GetDefaultWorld();

            foreach (string filename in search)
            {
                WorldFileMetadata newMetadata = new WorldFileMetadata();
                newMetadata.mWorldFile = filename;

                if (newMetadata.mWorldFile == defaultWorld)
                {
                    newMetadata.AddFlag(WorldFileMetadataFlags.EpDefault);
                }

                if (mMainMenuModel.GetWorldFileDetails(ref newMetadata))
                {
                    // && binds tighter than ||, so the switch overrides all three type exclusions.
                    if (newMetadata.mWorldType != WorldType.Apartment &&
                        newMetadata.mWorldType != WorldType.Vacation &&
                        newMetadata.mWorldType != WorldType.Downtown ||
                        bShowVacationWorlds)
                    {
                        mWorldFileList.Add(newMetadata);
                    }
                }
            }

            // Reset before querying, so a rebuild without the browser leaves no featured items and
            // no purchase button.
            mFsiWorlds = null;
            mbShowFsiWorldPurchaseButton = false;

            if (InGameBrowser.Enable)
            {
                // query for featured store items
                mFsiWorlds = Responder.Instance.StoreUI.GetMainMenuFeaturedStoreItems();
                // Featured entries get their caption, description, thumbnail, lot count and price
                // from the store item, not from a world file.
                for (int i = 0; i < mFsiWorlds.Count; ++i)
                {
                    WorldFileMetadata newMetadata = new WorldFileMetadata();
                    newMetadata.AddFlag(WorldFileMetadataFlags.Fsi);
                    // Only the first item is marked preferred and gets the purchase button and
                    // banner.
                    if (i == 0)
                    {
                        mbShowFsiWorldPurchaseButton = true;
                        Simulator.AddObject(new OneShotFunctionTask(CreateFsiWorldBannerImage));
                        newMetadata.AddFlag(WorldFileMetadataFlags.PreferredFsi);
                    }

                    IFeaturedStoreItem fsi = mFsiWorlds[i];

                    newMetadata.mWorldFile = fsi.WorldFileName;
                    newMetadata.mMainMenuSetURL = fsi.MainMenuSetURLPathName;
                    newMetadata.mCaption = fsi.Name;
                    newMetadata.mDescription = fsi.Description;
                    newMetadata.mWorldThumb = UIUtils.GetUIImageFromThumbnailKey(fsi.ThumbKey);
                    newMetadata.mWorldType = (WorldType)(0);
                    newMetadata.mLotCount = fsi.NumberOfLots;
                    newMetadata.StorePrice = fsi.PriceString;

                    mWorldFileList.Add(newMetadata);
                }
            }

            // Sorted after appending, so featured entries can end up anywhere in the list.
            mWorldFileList.Sort();
        }

        /// <summary>
        /// Refills the town grid of the active layout from mWorldFileList, skipping main menu sets,
        /// and makes the default world active if it appears. Afterwards it resizes the drop-down
        /// background and sets the visible row count and cell width from the number of entries
        /// added.
        /// </summary>
        private void PopulateWorldFileComboBox()
        {
            string defaultWorld = GetDefaultWorld();

            int i = 0;
            ItemGrid itemGrid = null;
            WindowBase town_bg = null;
            Button town_btn = null;

            if (mbHasSavedGames)
            {
                itemGrid = mSavedGamesNewGameTownGrid;
                town_bg = mSavedGamesNewGameTownBackground;
                town_btn = mSavedGamesNewGameTownButton;
            }
            else
            {
                itemGrid = mNewGameOnlyNewGameTownGrid;
                town_bg = mNewGameOnlyNewGameTownBackground;
                town_btn = mNewGameOnlyNewGameTownButton;
            }

            // The selection is cleared before the items so no old index carries over.
            itemGrid.SelectedItem = -1;
            itemGrid.Clear();

            ResourceKey saveItemLayoutKey = ResourceKey.CreateUILayoutKey("GameEntryTownSelectEntry", 0);

            foreach (WorldFileMetadata wfm in mWorldFileList)
            {
                // A layout is loaded for every entry, including those that are skipped.
                Button worldItem = UIManager.LoadLayout(saveItemLayoutKey).GetWindowByExportID(1) as Button;
                if (worldItem != null && !wfm.IsMainMenuSet())
                {
                    uint worldTypeIconID = 0;
                    // Featured worlds use the single store icon. Other worlds use the base ID
                    // OR'ed with their type.
                    if(wfm.HasFlag(WorldFileMetadataFlags.Fsi))
                        worldTypeIconID = (uint)ControlIDs.WorldTypeIconFsi;
                    else
                        worldTypeIconID = (uint)ControlIDs.WorldTypeIconBase | (uint)wfm.mWorldType;
                    WindowBase worldTypeIcon = worldItem.GetChildByID(worldTypeIconID, true);
                    if (worldTypeIcon != null)
                    {
                        worldTypeIcon.Visible = true;
                    }

                    worldItem.Caption = wfm.mCaption;
                    itemGrid.AddItem(new ItemGridCellItem(worldItem, wfm));

                    // The default world becomes active and selected. If it is absent, mWorldFile
                    // keeps its previous value.
                    if (wfm.mWorldFile == defaultWorld)
                    {
                        UpdateActiveWorld(wfm, town_btn);
                        itemGrid.SelectedItem = i;
                    }

                    worldItem.CreateTooltipCallbackFunction = TownEntryTooltip;

                    ++i;
                }
            }

            Rect area = town_bg.Area;
            // Adds one cell height per entry beyond the current visible rows, or subtracts when
            // there are fewer. For example, 5 visible rows, 8 entries and a 30-unit cell height
            // add 90.
            area.Height += (i - (uint)itemGrid.VisibleRows) * itemGrid.CellArea.y;

            // Caps the height at 15 rows plus 27 units, for example 30 * 15 + 27 = 477.
            if (area.Height > (itemGrid.CellArea.y * (int)kMaxWorldFileRows + 27))
            {
                area.Height = (itemGrid.CellArea.y * (int)kMaxWorldFileRows + 27);
            }

            town_bg.Area = area;
            itemGrid.VisibleRows = (uint)(i <= kMaxWorldFileRows ? i : kMaxWorldFileRows);

            Vector2 cellArea = itemGrid.CellArea;
            // Cells are narrower when the entries exceed the row cap.
            if (i > kMaxWorldFileRows)
            {
                cellArea.x = 205f;
            }
            else
            {
                cellArea.x = 227f;
            }
            itemGrid.CellArea = cellArea;
            itemGrid.ShowSelectedItem(true);
        }

        /// <summary>
        /// Picks a default world file from the first installed version in the chain. A defaultWorld
        /// command-line switch overrides it with its quotes stripped. When neither supplies a name,
        /// a fixed base world file is used.
        /// </summary>
        private static string GetDefaultWorld()
        {
            string defaultWorld = string.Empty;

            if (GameUtils.IsInstalled(ProductVersion.EP10))
            {
                defaultWorld = "IslaParadiso.world";
            }
            else if (GameUtils.IsInstalled(ProductVersion.EP7))
            {
                defaultWorld = "Moonlight Falls.world";
            }
            else if (GameUtils.IsInstalled(ProductVersion.EP6))
            {
                defaultWorld = "Starlight Shores.world";
            }
            else if (GameUtils.IsInstalled(ProductVersion.EP5))
            {
                defaultWorld = "AppaloosaPlains.world";
            }
            else if (GameUtils.IsInstalled(ProductVersion.EP3))
            {
                defaultWorld = "Bridgeport.world";
            }
            else if (GameUtils.IsInstalled(ProductVersion.EP2))
            {
                defaultWorld = "Twinbrook.world";
            }

            // The switch takes priority over any version choice made above.
            string defaultWorldSwitch = CommandLine.FindSwitch("defaultWorld");
            if (!string.IsNullOrEmpty(defaultWorldSwitch))
            {
                defaultWorldSwitch = defaultWorldSwitch.Replace("\"", "");
                defaultWorld = defaultWorldSwitch;
            }

            // Reached only when no version matched and no switch was given.
            if (defaultWorld == string.Empty)
            {
                defaultWorld = "Sunset Valley.world";
            }

            return (defaultWorld);
        }

        /// <summary>
        /// Fills one save grid cell: lot thumbnail, world type icon, a cleared name text, and a
        /// tooltip with the caption. Any nonzero error flag disables the cell and shows its
        /// overlay.
        /// </summary>
        private void SetupSaveItem(WindowBase itemWindow, SaveGameMetadata metadata)
        {
            Window lotThumb = itemWindow.GetChildByID((uint)ControlIDs.SavedGameItemThumb, true) as Window;
            if (lotThumb != null)
            {
                ImageDrawable sid = lotThumb.Drawable as ImageDrawable;
                if (sid != null)
                {
                    sid.Image = metadata.mLotThumbnail;
                }
                lotThumb.Invalidate();
            }

            WindowBase worldTypeIcon = itemWindow.GetChildByID(
                (uint)ControlIDs.WorldTypeIconBase | (uint)metadata.mWorldType, true);

            if (worldTypeIcon != null)
            {
                worldTypeIcon.Visible = true;
            }

            Text saveText = itemWindow.GetChildByID((uint)ControlIDs.SavedGameItemSaveNameText, true) as Text;
            if (saveText != null)
            {
                // The cell shows no name text, so the caption appears only in the tooltip.
                saveText.Caption = "";
            }

            // A disabled cell also disables Play through RefreshInfoPane and blocks double-click
            // loading.
            if (metadata.mErrorFlags != 0)
            {
                itemWindow.Enabled = false;
                string errorText = string.Empty;
                // Bit 2 is checked before bit 1, so flags 3 show only the first reason. Bit 4
                // alone adds no reason line.
                if ((metadata.mErrorFlags & 2u) != 0)
                {
                    errorText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/GameEntry/MainMenu:SaveGameIncompatible");
                }
                else if ((metadata.mErrorFlags & 1u) != 0)
                {
                    errorText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/GameEntry/MainMenu:SaveGameBadVersion");
                }

                itemWindow.TooltipText = metadata.mCaption;

                if (errorText != string.Empty)
                {
                    itemWindow.TooltipText += "\n" + errorText;
                }

                Window lock_symbol = itemWindow.GetChildByID((uint)ControlIDs.SavedGameItemDisableOverlay, true) as Window;
                if (lock_symbol != null)
                {
                    lock_symbol.Visible = true;
                }
            }
            else
            {
                itemWindow.TooltipText = metadata.mCaption;
            }
        }

        /// <summary>
        /// Redraws the pane after a state change. It first rebuilds world data when flagged, then
        /// shows the layout for mbHasSavedGames. With saves it shows either the save's details or
        /// the chosen world's; without saves it shows the world in the new-game-only layout. It
        /// ends by rebinding and updating the social and featured widgets.
        /// </summary>
        private void RefreshInfoPane()
        {
            // The flag is cleared before rebuilding.
            if (mRefreshWorldList)
            {
                mRefreshWorldList = false;
                UpdateWorldFiles();
            }

            if (mbHasSavedGames)
            {
                mNewGameOnlyBGWin.Visible = false;
                mSavedGamesBGWin.Visible = true;

                mSavedGamesPlayButton.TooltipText = string.Empty;

                if (mbSavedGameMode)
                {
                    mSavedGamesNewGameInfoWin.Visible = false;
                    mSavedGamesSavedGameInfoWin.Visible = true;

                    mNewGameButton.Selected = false;
                    // Saved-game mode never shows the purchase button.
                    mbShowFsiWorldPurchaseButton = false;

                    // Play follows the selected cell's enabled state, so an error-flagged save
                    // cannot be played from here. It indexes by SelectedItem, so a selection is
                    // needed in this mode.
                    mSavedGamesPlayButton.Enabled = mSaveGrid.Items[mSaveGrid.SelectedItem].mWin.Enabled;

                    if (mSaveItem != null)
                    {
                        mSavedGamesSavedGameNameText.Caption = mSaveItem.mCaption;
                        mSavedGamesSavedGameNameText.AutoSize(false);

                        mSavedGamesSavedGameHouseholdName.Caption = mSaveItem.mHouseholdName;

                        UIUtils.TooltipEllipsisTextIfNecessary(mSavedGamesSavedGameHouseholdName);

                        mSavedGamesSavedGameHouseholdDescription.Caption = mSaveItem.mHouseholdBio;
                        mSavedGamesSavedGameHouseholdDescription.AnchorIndex = 0;
                        mSavedGamesSavedGameHouseholdDescription.CursorIndex = 0;

                        mSavedGamesSavedGameDateStamp.Caption = mSaveItem.mDateStamp;

                        // mTime packs the hour in bits 16 to 23 and the minute in bits 8 to 15.
                        // For example, 0x0E1E00 gives hour 14 and minute 30.
                        int hour = (int)((mSaveItem.mTime >> 16) & 0xFF);
                        int minute = (int)((mSaveItem.mTime >> 8) & 0xFF);

                        string timeString = Responder.Instance.LocalizationModel.GetLocalizedTimeText(hour, minute);

                        mSavedGamesSavedGameTimeStamp.Caption = timeString;

                        ImageDrawable sid = mSavedGamesSavedGameThumb.Drawable as ImageDrawable;
                        if (sid != null)
                        {
                            sid.Image = mSaveItem.mHouseholdThumbnail;
                        }
                        mSavedGamesSavedGameThumb.Invalidate();

                        SetTownTypeIcon(mSavedGamesSavedGameThumb, mSaveItem.mWorldType, false);
                    }
                }
                else
                {
                    mSavedGamesNewGameInfoWin.Visible = true;
                    mSavedGamesSavedGameInfoWin.Visible = false;

                    mNewGameButton.Selected = true;

                    // Clears the save cell highlight while a new world is shown.
                    mSaveGrid.SelectedItem = -1;

                    mSavedGamesPlayButton.Enabled = true;

                    if (mWorldFile != null)
                    {
                        (mSavedGamesNewGameThumb.Drawable as ImageDrawable).Image = mWorldFile.mWorldThumb;
                        mSavedGamesNewGameThumb.Invalidate();

                        mSavedGamesNewGameTownDescription.Caption = mWorldFile.mDescription;
                        mSavedGamesNewGameTownDescription.AnchorIndex = 0;
                        mSavedGamesNewGameTownDescription.CursorIndex = 0;

                        bool bIsFsiWorld = mWorldFile.HasFlag(WorldFileMetadataFlags.Fsi);
                        SetTownTypeIcon(mSavedGamesNewGameThumb, mWorldFile.mWorldType, bIsFsiWorld);

                        if (bIsFsiWorld)
                        {
                            // Featured worlds cannot be played until bought. The play handlers
                            // also ignore clicks on them.
                            mSavedGamesPlayButton.Enabled = false;
                            mSavedGamesPlayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:FsiWorldBuyWorldTooltip");
                        }
                    }
                }
            }
            else
            {
                mSavedGamesBGWin.Visible = false;
                mNewGameOnlyBGWin.Visible = true;

                mNewGameButton.Selected = true;

                mSaveGrid.SelectedItem = -1;

                mNewGameOnlyPlayButton.Enabled = true;

                mNewGameOnlyPlayButton.TooltipText = string.Empty;

                // Reset here and set again below only for a featured world.
                mbShowFsiWorldPurchaseButton = false;

                if (mWorldFile != null)
                {
                    (mNewGameOnlyThumb.Drawable as ImageDrawable).Image = mWorldFile.mWorldThumb;
                    mNewGameOnlyThumb.Invalidate();

                    mNewGameOnlyTownDescription.Caption = mWorldFile.mDescription;
                    mNewGameOnlyTownDescription.AnchorIndex = 0;
                    mNewGameOnlyTownDescription.CursorIndex = 0;

                    bool bIsFsiWorld = mWorldFile.HasFlag(WorldFileMetadataFlags.Fsi);
                    SetTownTypeIcon(mNewGameOnlyThumb, mWorldFile.mWorldType, bIsFsiWorld);

                    if (bIsFsiWorld)
                    {
                        mbShowFsiWorldPurchaseButton = true;
                        mNewGameOnlyPlayButton.Enabled = false;
                        mNewGameOnlyPlayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:FsiWorldBuyWorldTooltip");
                    }
                }
            }

            // Must come first, because it binds mFsiWorldPurchaseButton and the other fields to
            // the layout just shown, and the next calls use them.
            ResetSocialFeaturesButtons();
            UpdateFsiWorldPurchaseVisibility();
            // Queued, so the profile image download and the name lookup run outside this refresh.
            Simulator.AddObject(new OneShotFunctionTask(SetupSocialFeaturesButtons));

            if(mFsiWorldLearnMoreButton != null && mFsiWorlds != null && mFsiWorlds.Count > 0)
            {
                if(mFsiWorlds[0].IsMainMenuSetItem())
                {
                    mFsiWorldLearnMoreButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Options:MainMenuLearnMoreAboutSets");
                }
                else
                {
                    mFsiWorldLearnMoreButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Options:MainMenuLearnMore");
                }
            }
        }

        /// <summary>
        /// When no one is logged in and the skip flag is clear, hides the profile widgets of the
        /// previously bound layout. It then binds every social and featured-world field to the
        /// children of whichever background matches mbHasSavedGames.
        /// </summary>
        private void ResetSocialFeaturesButtons()
        {
            if (mUserLoginId == 0 && mSkipUserProfileUiElementsRefresh == false)
            {
                if (mUserImage != null)
                    mUserImage.Visible = false;

                if (mUserName != null)
                    mUserName.Visible = false;

                if (mUserLogin != null)
                    mUserLogin.Visible = false;

                if (mRegisterGameButton != null)
                    mRegisterGameButton.Visible = false;

                if (mUserSimPoints != null)
                    mUserSimPoints.Visible = false;

                if (mBuySimPointsButton != null)
                    mBuySimPointsButton.Visible = false;

                if (mOnlineFeaturesMessage != null)
                    mOnlineFeaturesMessage.Visible = false;
            }

            // Cleared on every call, so the skip affects only one refresh.
            mSkipUserProfileUiElementsRefresh = false;

            // The buy button's parent, read below, is the window that SetupSocialFeaturesButtons
            // repositions.
            Window currentWindow = mbHasSavedGames ? mSavedGamesBGWin : mNewGameOnlyBGWin;

            mOnlineFeaturesWindow = currentWindow.GetChildByID((uint)ControlIDs.OnlineFeaturesWindow, true) as Window;
            mUserProfileWindow = currentWindow.GetChildByID((uint)ControlIDs.UserProfileWindow, true) as Window;
            mFsiWorldWindow = currentWindow.GetChildByID((uint)ControlIDs.FsiWorldWindow, true) as Window;
            mFsiWorldBanner = currentWindow.GetChildByID((uint)ControlIDs.FsiWorldBanner, true) as Window;
            mFsiWorldThumbnailBorder = currentWindow.GetChildByID((uint)ControlIDs.FsiWorldThumbnailBorder, true) as Window;

            mBuySims4Button = currentWindow.GetChildByID((uint)ControlIDs.BuySims4Button, true) as Button;
            // The buy button's parent window is the one that gets moved.
            mBuySims4Window = mBuySims4Button.Parent as Window;

            mUserImage = currentWindow.GetChildByID((uint)ControlIDs.UserImage, true) as Window;
            mUserName = currentWindow.GetChildByID((uint)ControlIDs.UserName, true) as Text;
            mUserLogin = currentWindow.GetChildByID((uint)ControlIDs.UserLoginButton, true) as Button;
            mRegisterGameButton = currentWindow.GetChildByID((uint)ControlIDs.RegisterGameButton, true) as Button;
            mUserSimPoints = currentWindow.GetChildByID((uint)ControlIDs.SimPointsAvailable, true) as Text;
            mOnlineFeaturesMessage = currentWindow.GetChildByID((uint)ControlIDs.OnlineFeaturesMessage, true) as Text;
            mBuySimPointsButton = currentWindow.GetChildByID((uint)ControlIDs.SimPointsBuyButton, true) as Button;
            mFsiWorldLearnMoreButton = currentWindow.GetChildByID((uint)ControlIDs.FsiWorldButton, true) as Button;
            mFsiWorldPurchaseButton = currentWindow.GetChildByID((uint)ControlIDs.FsiWorldPurchaseButton, true) as Button;
        }

        /// <summary>
        /// Runs as a queued task. It shows the logged-in or logged-out state, sets the buy button
        /// caption, and moves the profile and buy windows depending on whether featured items
        /// exist.
        /// </summary>
        private void SetupSocialFeaturesButtons()
        {
            // The profile widgets are filled only for a logged-in account whose ID differs from
            // the stored code. The code is updated at the end of this block, so later refreshes
            // skip it.
            if (mUserLoginId != 0 && mUserLoginId != SocialFeaturesUIManager.GetLastLoginCode())
            {
                mUserLogin.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:Logout");
                mUserLogin.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Options:MainMenuLogOut");
                mOnlineFeaturesMessage.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:OnlineMessageUserLoggedIn");

                mUserImage.Visible = true;
                mUserName.Visible = true;
                mUserLogin.Visible = true;
                mRegisterGameButton.Visible = true;
                mUserSimPoints.Visible = true;
                mOnlineFeaturesMessage.Visible = true;
                mBuySimPointsButton.Visible = true;

                ResourceKey image = SocialFeatures.Profile.GetProfileImage(mUserLoginId);

                OnlineFeatures.WaitForDownload(image.InstanceId);

                mUserImage.SetImageThumbnail(image, ThumbnailSize.kThumbnailSmall);
                mUserImage.Visible = true;
                string name = SocialFeatures.Profile.GetProfileName(mUserLoginId);
                if (name != null)
                {
                    mUserName.Caption = name;
                    mUserName.WordWrap = Text.TextWrapModes.kTWNone;
                    RequestUpdateSimPoints();
                }

                // Stores the current account ID so this block does not run again for the same
                // login.
                SocialFeaturesUIManager.SetLastLoginCode(SocialFeatures.Accounts.GetID());
            }
            else if (mUserLoginId == 0)
            {
                mUserLogin.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:Login");
                mUserLogin.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Options:MainMenuLogIn");
                mUserLogin.Visible = true;
                mOnlineFeaturesMessage.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:OnlineMessageUserLoggedOff");
                mOnlineFeaturesMessage.Visible = true;
                mUserImage.Visible = false;
                mUserName.Visible = false;
                mRegisterGameButton.Visible = false;
                mUserSimPoints.Visible = false;
                mBuySimPointsButton.Visible = false;
            }

            // The caption depends on a state the store UI reports.
            if (Responder.Instance.StoreUI.IsSims4Launched())
            {
                mBuySims4Button.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/MainMenu:BuySimsNow");
            }
            else
            {
                mBuySims4Button.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/MainMenu:PreOrderSims");
            }

            bool bNoFsiWorlds = true;
            if (mFsiWorlds != null && mFsiWorlds.Count > 0)
            {
                bNoFsiWorlds = false;
                mFsiWorldWindow.Visible = true;
            }

            // With no featured items, the saved positions are stored once and both windows are
            // centred in their parents. When items appear again, the stored positions are restored
            // and cleared.
            if (bNoFsiWorlds)
            {
                mFsiWorldWindow.Visible = false;

                // Stored only once, so repeated centring keeps the first position.
                if (mUserProfileWindowPosition == Vector2.Invalid)
                {
                    mUserProfileWindowPosition = mUserProfileWindow.Position;
                }

                if (mBuySims4WindowPosition == Vector2.Invalid)
                {
                    mBuySims4WindowPosition = mBuySims4Window.Position;
                }

                if (mBuySims4Window.Parent != null)
                {
                    mBuySims4Window.CenterInParent(true, false);
                }

                if (mUserProfileWindow.Parent != null)
                {
                    mUserProfileWindow.CenterInParent(true, false);
                }
            }
            else
            {
                // Restored once, then marked as unsaved.
                if (mUserProfileWindowPosition != Vector2.Invalid)
                {
                    mUserProfileWindow.Position = mUserProfileWindowPosition;
                    mUserProfileWindowPosition = Vector2.Invalid;
                }

                if (mBuySims4WindowPosition != Vector2.Invalid)
                {
                    mBuySims4Window.Position = mBuySims4WindowPosition;
                    mBuySims4WindowPosition = Vector2.Invalid;
                }
            }
        }

        /// <summary>
        /// Public and hooked to the model's UpdateSimPoints event. The balance lookup runs in a
        /// queued task.
        /// </summary>
        public void RequestUpdateSimPoints()
        {
            Simulator.AddObject(new OneShotFunctionTask(UpdateUserSimPoints));
        }

        /// <summary>
        /// Formats the points balance into the localized caption.
        /// </summary>
        private void UpdateUserSimPoints()
        {
            mUserSimPoints.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:UserSimPointsAvailable", UserToolUtils.GetSimPointBalance());
        }

        /// <summary>
        /// Hides every child of the thumbnail window. Unless the type is Unknown, it then shows
        /// either the store icon or the type's icon.
        /// </summary>
        private void SetTownTypeIcon(Window parentWindow, WorldType type, bool isFsi)
        {
            uint idx = 0;
            WindowBase child = parentWindow.GetChildByIndex(idx);
            while (child != null)
            {
                child.Visible = false;

                child = parentWindow.GetChildByIndex(++idx);
            }

            // For Unknown, every icon stays hidden and the border is left as it was.
            if (type != WorldType.Unknown)
            {
                uint townIconID = 0;
                bool bEnableFsiLockIcon = false;
                if (isFsi == true)
                {
                    townIconID = (uint)ControlIDs.WorldTypeIconFsi;
                    bEnableFsiLockIcon = true;
                }
                else
                {
                    townIconID = (uint)ControlIDs.WorldTypeIconBase | (uint)type;
                }

                child = parentWindow.GetChildByID(townIconID, true);
                if (child != null)
                {
                    child.Visible = true;
                }
                
                // The border is shown only for featured worlds. It is shared by both panes of the
                // bound layout.
                if (mFsiWorldThumbnailBorder != null)
                {
                    mFsiWorldThumbnailBorder.Visible = bEnableFsiLockIcon;
                }
            }
        }

        /// <summary>
        /// Uses the tooltip of the last visible child under the mouse, falling back to the entry's
        /// own tooltip. Returns null when the chosen text is empty.
        /// </summary>
        private Tooltip TownEntryTooltip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
        {
            string text = parent.TooltipText;

            // Converts the mouse position from the parent's space to screen space and then into
            // the entry's own coordinates.
            Vector2 relativeMousePos = parent.ScreenToWindow(parent.Parent.WindowToScreen(mousePosition));

            uint idx = 0;
            WindowBase child = parent.GetChildByIndex(idx);
            while (child != null)
            {
                if (child.Visible == true)
                {
                    if (child.PhysicalArea.Contains(relativeMousePos))
                    {
                        text = child.TooltipText;
                    }
                }

                child = parent.GetChildByIndex(++idx);
            }

            if (!string.IsNullOrEmpty(text))
            {
                return new SimpleTextTooltip(text);
            }

            return null;
        }

        /// <summary>
        /// Runs every frame. It mirrors the static mVisible into PanelVisible and detects login or
        /// logout by comparing the social manager's state with mUserLoginId, refreshing once per
        /// change.
        /// </summary>
        private void OnTick(WindowBase sender, UIEventArgs args)
        {
            // InGameStoreTask sets mVisible to false while the store is open, and the change
            // reaches the panels here.
            if (PanelVisible != mVisible)
            {
                PanelVisible = mVisible;
            }

            // Each transition changes mUserLoginId, so the refresh runs only once per login or
            // logout.
            if (!SocialFeaturesUIManager.IsLoggedIn())
            {
                if (mUserLoginId != 0)
                {
                    mUserLoginId = 0;
                    RefreshInfoPane();
                }
            }
            else if (mUserLoginId == 0)
            {
                mUserLoginId = SocialFeatures.Accounts.GetID();
                RefreshInfoPane();
            }
        }

        /// <summary>
        /// Handles three trigger codes: one toggles the version box, one opens the options menu,
        /// and one opens the store when the browser is enabled.
        /// </summary>
        private void OnTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
        {
            if (eventArgs.TriggerCode == 0x6AAD120u)
            {
                mVersionBGWin.Visible = !mVersionBGWin.Visible;
            }
            else if (eventArgs.TriggerCode == 0x2440004u)
            {
                // Uses the options button of the layout that is showing.
                Button button = mbHasSavedGames ? mPopUpMenuButton2 : mPopUpMenuButton;
                OnPopUpMenuButtonClick(button, null);
            }
            else if (eventArgs.TriggerCode == 0x2440005u && InGameBrowser.Enable == true)
            {
                Simulator.AddObject(new OneShotFunctionTask(InGameStoreTask));
            }
        }

        /// <summary>
        /// A single button toggles between login and logout, depending on the current login state.
        /// </summary>
        private void OnUserLoginClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (!SocialFeaturesUIManager.IsLoggedIn())
            {
                LoginDialog.PromptIfSuccessCall(new Function(LoginTask));
            }
            else
            {
                Simulator.AddObject(new OneShotFunctionTask(LogoutTask));
            }
        }

        /// <summary>
        /// Queued from the saved-games Play button. Unless the service is unreachable or the stored
        /// option is set, a logged-out user sees a two-button dialog. It then loads the chosen
        /// world or save, and mPopupNotLoggedIn is cleared on each exit so Play works again.
        /// </summary>
        private void SavedGameTask(object obj)
        {
            uint popup;
            // An unreachable service also skips the dialog.
            bool show_popup = OnlineFeatures.IsSims3ServiceUnreachable();
            if (DeviceConfig.GetOption(kDoNotShowLoginPrompt, out popup) && popup != 0)
            {
                show_popup = true;
            }
            if (!SocialFeaturesUIManager.IsLoggedIn() && !show_popup)
            {
                string title = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:NotLoggedIn");
                string btn1Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:ReturnToMenu");
                string btn2Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:ContinueWithoutLoggingIn");
                uint pressedButton = TwoButtonDialogNoShowAgain.Show(title, btn1Caption, btn2Caption);

                // Bit 2 saves the skip option persistently, and bit 1 returns to the menu.
                if ((pressedButton & 2u) == 2u)
                {
                    DeviceConfig.SetOption(kDoNotShowLoginPrompt, 1);
                    DeviceConfig.SaveOptions();
                }

                if ((pressedButton & 1u) == 1u)
                {
                    mPopupNotLoggedIn = false;
                    return;
                }
            }

            if (!mbSavedGameMode)
            {
                if (mWorldFile != null)
                {
                    // A null SaveName goes with a new-world load. A save load sets the file name
                    // instead.
                    Responder.Instance.OptionsModel.SaveName = null;
                    mMainMenuModel.LoadAndTransitionToWorld(mWorldFile.mWorldFile, null, mWorldFile);
                }
            }
            else
            {
                if (mSaveItem != null)
                {
                    Responder.Instance.OptionsModel.SaveName = mSaveItem.mSaveFile;

                    // When the load reports failure, saves and the grid are read again.
                    if (!mMainMenuModel.LoadAndTransitionToSaveGame(mSaveItem.mSaveFile, mSaveItem))
                    {
                        //problem when trying to read the save, probably a header error
                        //refresh in game list
                        InitSaveGameMetadata();
                        PopulateSaveGrid();
                    }
                }
            }
            mPopupNotLoggedIn = false;
        }

        /// <summary>
        /// Ignores clicks while the disc loop runs, and ignores featured worlds in new-game mode.
        /// Otherwise it queues SavedGameTask only while none is pending.
        /// </summary>
        private void OnSavedGamesPlayButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mDiskChecking)
            {
                eventArgs.Handled = true;
                return;
            }

            if (mbSavedGameMode == false && mWorldFile != null && mWorldFile.HasFlag(WorldFileMetadataFlags.Fsi) == true)
            {
                //fsi world file, just ignore the click
                return;
            }

            // Only one task can be pending at a time.
            if (!mPopupNotLoggedIn)
            {
                mPopupNotLoggedIn = true;
                Simulator.AddObject(new OneShotFunctionWithParams(SavedGameTask, sender));
            }
        }

        /// <summary>
        /// The button's Selected state opens or closes the list, and keyboard focus moves to its
        /// grid.
        /// </summary>
        private void OnSavedGamesNewGameTownButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mSavedGamesNewGameTownBackground.Visible = (sender as Button).Selected;
            UIManager.SetFocus(InputContext.kICKeyboard, mSavedGamesNewGameTownGrid.InternalGrid);
        }

        /// <summary>
        /// Makes the clicked world active and refreshes the pane. The list closes even when the tag
        /// is not world metadata.
        /// </summary>
        private void OnSavedGamesNewGameTownGridClick(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            WorldFileMetadata metadata = itemClicked.mTag as WorldFileMetadata;
            if (metadata != null)
            {
                UpdateActiveWorld(metadata, mSavedGamesNewGameTownButton);
                RefreshInfoPane();
            }

            // Closing here also unselects the toggle button.
            mSavedGamesNewGameTownBackground.Visible = false;
            mSavedGamesNewGameTownButton.Selected = false;
        }

        /// <summary>
        /// Queued from PopulateWorldFileList for the first featured item. It calls WaitForDownload
        /// with the banner key's instance ID, then loads the image into the normal state of the
        /// bound banner window.
        /// </summary>
        private void CreateFsiWorldBannerImage()
        {
            ResourceKey imageKey = mFsiWorlds[0].WorldBannerKey.mDescKey;

            OnlineFeatures.WaitForDownload(imageKey.InstanceId);

            StdDrawable stdDraw = mFsiWorldBanner.Drawable as StdDrawable;
            if (stdDraw != null)
            {
                stdDraw[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(imageKey);
                mFsiWorldBanner.Invalidate();
            }
        }

        /// <summary>
        /// Acts only on mouse focus changes.
        /// </summary>
        private void OnSavedGamesNewGameTownBackgroundFocusLost(WindowBase sender, UIFocusChangeEventArgs args)
        {
            if (args.InputContext == InputContext.kICMouse)
            {
                // see if the focus is on the town back or a child and if so don't hide it.
                for (WindowBase focus = UIManager.GetFocus(InputContext.kICMouse); focus != null; focus = focus.Parent)
                {
                    if (focus == mSavedGamesNewGameTownBackground)
                    {
                        return;
                    }
                }

                // While the pointer highlights the toggle button, the list stays open so the
                // button's own click decides.
                if (!mSavedGamesNewGameTownButton.Highlighted)
                {
                    mSavedGamesNewGameTownBackground.Visible = false;
                    mSavedGamesNewGameTownButton.Selected = false;
                }
            }
        }

        /// <summary>
        /// Same toggle as the saved-games layout, applied to the new-game-only controls.
        /// </summary>
        private void OnNewGameOnlyNewGameTownButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mNewGameOnlyNewGameTownBackground.Visible = (sender as Button).Selected;
            UIManager.SetFocus(InputContext.kICKeyboard, mNewGameOnlyNewGameTownGrid.InternalGrid);
        }

        /// <summary>
        /// Same as the saved-games grid click, applied to the new-game-only controls.
        /// </summary>
        private void OnNewGameOnlyNewGameTownGridClick(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            WorldFileMetadata metadata = itemClicked.mTag as WorldFileMetadata;
            if (metadata != null)
            {
                UpdateActiveWorld(metadata, mNewGameOnlyNewGameTownButton);
                RefreshInfoPane();
            }

            mNewGameOnlyNewGameTownBackground.Visible = false;
            mNewGameOnlyNewGameTownButton.Selected = false;
        }

        /// <summary>
        /// Same rule as the saved-games list: it closes only when mouse focus lands outside the
        /// list and the button is not highlighted.
        /// </summary>
        private void OnNewGameOnlyNewGameTownBackgroundFocusLost(WindowBase sender, UIFocusChangeEventArgs args)
        {
            if (args.InputContext == InputContext.kICMouse)
            {
                // see if the focus is on the town back or a child and if so don't hide it.
                for (WindowBase focus = UIManager.GetFocus(InputContext.kICMouse); focus != null; focus = focus.Parent)
                {
                    if (focus == mNewGameOnlyNewGameTownBackground)
                    {
                        return;
                    }
                }

                if (!mNewGameOnlyNewGameTownButton.Highlighted)
                {
                    mNewGameOnlyNewGameTownBackground.Visible = false;
                    mNewGameOnlyNewGameTownButton.Selected = false;
                }
            }
        }

        /// <summary>
        /// New-game-only Play. It ignores clicks during the disc loop and for featured worlds,
        /// shows the login dialog task for a logged-out user unless the stored option skips it, and
        /// otherwise loads mWorldFile directly.
        /// </summary>
        private void OnNewGameOnlyPlayButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mDiskChecking)
            {
                eventArgs.Handled = true;
                return;
            }

            if (mWorldFile.HasFlag(WorldFileMetadataFlags.Fsi) == true)
            {
                //fsi world file, just ignore the click
                return;
            }

            uint popup;
            bool show_popup = false;
            if (DeviceConfig.GetOption(kDoNotShowLoginPrompt, out popup) && popup != 0)
            {
                show_popup = true;
            }
            // true tells ShowNotLoggedInWindowTask to start a new game.
            if (!SocialFeaturesUIManager.IsLoggedIn() && !show_popup)
            {
                Simulator.AddObject(new OneShotFunctionWithParams(ShowNotLoggedInWindowTask, true));
                return;
            }

            if (mWorldFile != null)
            {
                Responder.Instance.OptionsModel.SaveName = null;
                mMainMenuModel.LoadAndTransitionToWorld(mWorldFile.mWorldFile, null, mWorldFile);
            }
        }

        /// <summary>
        /// Queues the popup only when none is open. The clicked button is passed on to position the
        /// menu.
        /// </summary>
        private void OnPopUpMenuButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (!mPopUpMenuInProgress)
            {
                mPopUpMenuInProgress = true;
                Simulator.AddObject(new OneShotFunctionWithParams(OptionsMenuTask, sender));
            }
        }

        /// <summary>
        /// Runs the chosen menu action.
        /// </summary>
        private void OnOptionsMenuSelect(OptionsMenuItems item)
        {
            switch (item)
            {
                case OptionsMenuItems.Tutorials:
                    TutorialetteDialog.Show();
                    break;

                case OptionsMenuItems.Options:
                    OptionsDialog.Show();
                    break;

                case OptionsMenuItems.Credits:
                    GameEntryCredits.Load();
                    break;

                case OptionsMenuItems.OpenLauncher:
                    GameUtils.StartLauncher();
                    break;

                case OptionsMenuItems.Quit:
                    mMainMenuModel.TransitionToQuit();
                    break;

                case OptionsMenuItems.ResetTutorial:
                    Responder.Instance.TutorialModel.ResetTutorial();
                    SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Tutorial:ResetTutorialTitle"),
                        Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Tutorial:ResetTutorialMessage"), ModalDialog.PauseMode.PauseTask);
                    break;

                // The dashboard opens only after a successful login.
                case OptionsMenuItems.DownloadDashboard:
                    LoginDialog.PromptIfSuccessCall(new Function(ShowDownloadDashboardTask));
                    break;
            }
        }

        private void ShowDownloadDashboardTask()
        {
            DownloadDashboard.Show();
        }

        /// <summary>
        /// Points the browser at the first featured item's set page before showing it.
        /// </summary>
        private void ShowDownloadMainMenuSetTask()
        {
            if (mFsiWorlds.Count > 0)
            {
                OnlineFeatures.OverrideInGameBrowserUrl(mFsiWorlds[0].MainMenuSetURLPathName);
                InGameBrowser.Show("IGS/Ui/Caption/InGameStore:Title");
            }
        }

        /// <summary>
        /// Sets the rebuild flag so the refresh reloads worlds.
        /// </summary>
        private void OnOptionsChanged()
        {
            mRefreshWorldList = true;
            RefreshInfoPane();
        }

        /// <summary>
        /// Updates each options button together with its own load animation window.
        /// </summary>
        private void OnDashboardStateUpdated()
        {
            DownloadDashboard.UpdateOptionsButtonDisplay(mPopUpMenuButton, mLoadAnimWindow);
            DownloadDashboard.UpdateOptionsButtonDisplay(mPopUpMenuButton2, mLoadAnimWindow2);
        }

        /// <summary>
        /// Static flag that the static InGameStoreTask turns off while the store shows. OnTick
        /// copies it into PanelVisible.
        /// </summary>
        private static bool mVisible = true;

        /// <summary>
        /// Switches to new-game mode, clears the save selection and reselects the default world.
        /// </summary>
        private void OnNewGameButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Disabled while in new-game mode. Selecting a save enables it again.
            mNewGameButton.Enabled = false;
            mbSavedGameMode = false;
            mbShowFsiWorldPurchaseButton = false;
            mFsiWorldLearnMoreButton.Enabled = true;
            mSaveGrid.SelectedItem = -1;

            // Selects by file name in the current layout's grid and makes the world active.
            SelectWorldInComboBox(GetDefaultWorld());

            mSkipUserProfileUiElementsRefresh = true;

            RefreshInfoPane();
        }

        /// <summary>
        /// The confirmation runs as a task, and only when a save is chosen.
        /// </summary>
        private void OnDeleteTownButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mSaveItem != null)
            {
                Simulator.AddObject(new OneShotFunctionTask(AreYouSureYouWantToDeleteTask));
            }
        }

        /// <summary>
        /// The copy dialog runs as a task.
        /// </summary>
        private void OnCopyTownButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(ShowCopyDialog));
        }

        /// <summary>
        /// Switches to saved-game mode and re-enables New Game and Learn More. The pane refreshes
        /// only when the grid has a selection.
        /// </summary>
        private void OnSaveItemSelect(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            Audio.StartSound("ui_secondary_button");
            mNewGameButton.Enabled = true;
            mFsiWorldLearnMoreButton.Enabled = true;
            mbSavedGameMode = true;

            if (sender.SelectedItem >= 0)
            {
                mSaveItem = itemClicked.mTag as SaveGameMetadata;
                mSkipUserProfileUiElementsRefresh = true;

                RefreshInfoPane();
            }
        }

        /// <summary>
        /// Shows the not-logged-in dialog. Bit 2 sets the skip option and bit 1 returns to the
        /// menu. The parameter is a boxed bool: true loads mWorldFile as a new game, and false
        /// loads mSaveItem.
        /// </summary>
        private void ShowNotLoggedInWindowTask(object isNewGame)
        {
            string title = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:NotLoggedIn");
            string btn1Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:ReturnToMenu");
            string btn2Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:ContinueWithoutLoggingIn");
            uint pressedButton = TwoButtonDialogNoShowAgain.Show(title, btn1Caption, btn2Caption);

            if ((pressedButton & 2u) == 2u)
            {
                DeviceConfig.SetOption(kDoNotShowLoginPrompt, 1);
            }

            if ((pressedButton & 1u) == 1u)
            {
                mPopupNotLoggedIn = false;
                return;
            }

            // Unboxes the flag passed through the task queue.
            bool newGame = (bool)isNewGame;
            if (newGame)
            {
                if (mWorldFile != null)
                {
                    Responder.Instance.OptionsModel.SaveName = null;
                    mMainMenuModel.LoadAndTransitionToWorld(mWorldFile.mWorldFile, null, mWorldFile);
                }
            }
            else
            {
                if (mSaveItem != null)
                {
                    Responder.Instance.OptionsModel.SaveName = mSaveItem.mSaveFile;

                    if (!mMainMenuModel.LoadAndTransitionToSaveGame(mSaveItem.mSaveFile, mSaveItem))
                    {
                        InitSaveGameMetadata();
                        PopulateSaveGrid();
                    }
                }
            }
        }

        /// <summary>
        /// A double-click loads the save right away. It is blocked for disabled cells and during
        /// the disc loop, and a logged-out user gets the dialog task unless the stored option skips
        /// it.
        /// </summary>
        private void OnSaveSelectAndPlay(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            if (!itemClicked.mWin.Enabled)
            {
                return;
            }

            if (mDiskChecking)
            {
                return;
            }

            if (sender.SelectedItem >= 0)
            {
                uint popup;
                bool show_popup = false;
                if (DeviceConfig.GetOption(kDoNotShowLoginPrompt, out popup) && popup != 0)
                {
                    show_popup = true;
                }
                if (!SocialFeaturesUIManager.IsLoggedIn() && !show_popup)
                {
                    Simulator.AddObject(new OneShotFunctionWithParams(ShowNotLoggedInWindowTask, false));
                    return;
                }

                // Set from the cell's tag before refreshing and loading.
                mSaveItem = itemClicked.mTag as SaveGameMetadata;

                RefreshInfoPane();

                Responder.Instance.OptionsModel.SaveName = mSaveItem.mSaveFile;

                if(!mMainMenuModel.LoadAndTransitionToSaveGame(mSaveItem.mSaveFile, mSaveItem))
                {
                    //problem when trying to read the save, probably a header error
                    //refresh in game list
                    InitSaveGameMetadata();
                    PopulateSaveGrid();
                }
            }
        }

        /// <summary>
        /// Keeps the grid's selection on mSaveItem: a cleared or out-of-range index is reset to its
        /// list position, which is -1 when mSaveItem is not in the list.
        /// </summary>
        private void OnSaveItemSelectionChange(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            if(mSaveGrid.SelectedItem < 0)
            {
                // handle deselection.
                mSaveGrid.SelectedItem = mSaveGameList.IndexOf(mSaveItem);
            }
            else if(mSaveGrid.SelectedItem >= mSaveGameList.Count)
            {
                // index may be out of range after deletion or corruption.
                mSaveGrid.SelectedItem = mSaveGameList.IndexOf(mSaveItem);
            }

        }

        /// <summary>
        /// Static. It hides the panels through mVisible while the browser shows and turns them back
        /// on after Show returns.
        /// </summary>
        private static void InGameStoreTask()
        {
            mVisible = false;
            
            InGameBrowser.Show("IGS/Ui/Caption/InGameStore:Title");

            mVisible = true;
        }

        private void OnInGameStoreClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(InGameStoreTask));
        }

        /// <summary>
        /// Builds one image key from the locale's logo suffix and puts that image into the logo
        /// windows of both layouts.
        /// </summary>
        private void OnLocaleChanged()
        {
            Window localizedTitleGraphic = GetChildByID((uint)ControlIDs.LocalizedLogoNewGame, true) as Window;
            ImageDrawable imageDrawable = localizedTitleGraphic.Drawable as ImageDrawable;
            // The suffix comes from the string table for the current locale.
            string key = "logo_small_" + StringTable.GetLocalizedLogoSuffix();
            ResourceKey resKey = ResourceKey.CreatePNGKey(key, 0);
            imageDrawable.Image = UIManager.LoadUIImage(resKey);
            localizedTitleGraphic.Invalidate();

            localizedTitleGraphic = GetChildByID((uint)ControlIDs.LocalizedLogoSaveGame, true) as Window;
            imageDrawable = localizedTitleGraphic.Drawable as ImageDrawable;
            imageDrawable.Image = UIManager.LoadUIImage(resKey);
            localizedTitleGraphic.Invalidate();
        }

        /// <summary>
        /// The message is a ';'-separated list of hex content types. For example, '0x1A;2B' parses
        /// as 26 and 43. A set type passes the remembered set ID on, and a world or set type posts
        /// one Installed notice and stops scanning.
        /// </summary>
        void OnNewContentInstalled(string message)
        {
            //there may be cases when more than one FSI world was updated, make sure you check all the entries in the string
            if (!string.IsNullOrEmpty(message))
            {
                string[] modStrings = message.Split(';');
                foreach (string mod in modStrings)
                {
                    // Removes every 0x in the entry, so plain hex digits remain.
                    string ms = mod.Replace("0x", "");
                    int contentType = 0;
                    // Entries that do not parse are skipped.
                    if (Int32.TryParse(ms, NumberStyles.HexNumber, null, out contentType) == true)
                    {
                        if (contentType == (int)S3L_ContentType.CD_MAIN_MENU_SET && mWEBSetInstanceID != 0)
                        {
                            UserToolUtils.MainMenuFeaturedSetUpdate(mWEBSetInstanceID);
                            mWEBSetInstanceID = 0;
                            RequestUpdateSimPoints();
                        }

                        if (contentType == (int)S3L_ContentType.CD_FEATURED_WORLD || contentType == (int)S3L_ContentType.CD_MAIN_MENU_SET)
                        {
                            FsiNotificationHelper nameStatus = new FsiNotificationHelper(FsiWorldStatus.Installed, string.Empty, (S3L_ContentType)contentType);
                            TriggerFsiWorldNotification(nameStatus);
                            // Only the first matching entry produces a notice.
                            break;
                        }
                    }
                }
            }

            // Every call, even one with an empty message, rebuilds the world list.
            mRefreshWorldList = true;
            RefreshInfoPane();
        }

        /// <summary>
        /// Public and static, so code outside the menu can post a status. The notice is queued as a
        /// task.
        /// </summary>
        static public void TriggerFsiWorldNotification(FsiNotificationHelper helper)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(FsiWorldNotification, helper));
        }

        /// <summary>
        /// Drops a notice whose status, text and type all match the last one, then records it. The
        /// message depends on whether a dialog can open: otherwise it becomes a styled
        /// notification, or is queued when no notification manager exists.
        /// </summary>
        static private void FsiWorldNotification(object param)
        {
            FsiNotificationHelper helper = (FsiNotificationHelper)param;
            if (mLastFsiStatusFromLauncher.Text == helper.Text && mLastFsiStatusFromLauncher.Status == helper.Status && mLastFsiStatusFromLauncher.ContentType == helper.ContentType)
                return;

            // mLastFsiStatusFromLauncher is a static field, so assigning its fields updates the
            // stored struct directly.
            mLastFsiStatusFromLauncher.Status = helper.Status;
            mLastFsiStatusFromLauncher.Text = helper.Text;
            mLastFsiStatusFromLauncher.ContentType = helper.ContentType;

            string messageKey = null;
            switch (helper.Status)
            {
                case FsiWorldStatus.DownloadStarted:
                    messageKey = helper.ContentType == S3L_ContentType.CD_FEATURED_WORLD ? "Ui/Caption/GameEntry/MainMenu:FsiWorldDownloadStarted" : "Ui/Caption/GameEntry/MainMenu:FsiSetDownloadStarted";
                    break;
                case FsiWorldStatus.DownloadDone:
                    messageKey = helper.ContentType == S3L_ContentType.CD_FEATURED_WORLD ? "Ui/Caption/GameEntry/MainMenu:FsiWorldDownloadFinished" : "Ui/Caption/GameEntry/MainMenu:FsiSetDownloadFinished";
                    break;
                case FsiWorldStatus.Installed:
                    messageKey = helper.ContentType == S3L_ContentType.CD_FEATURED_WORLD ? "Ui/Caption/GameEntry/MainMenu:FsiWorldInstalled" : "Ui/Caption/GameEntry/MainMenu:FsiSetInstalled";
                    break;
            }

            // None, or any status without a key, is recorded above but shows nothing.
            if (messageKey == null)
                return;

            string title = helper.ContentType == S3L_ContentType.CD_FEATURED_WORLD ? Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:FsiWorldDialogTitle") : Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:FsiSetDialogTitle");
            string message = Responder.Instance.LocalizationModel.LocalizeString(messageKey, helper.Text);

            // A dialog is used only in the main menu and when a modal dialog may start.
            if (Responder.Instance.IsInMainMenuState && UIUtils.IsOkayToStartModalDialog(true))
            {
                SimpleMessageDialogCustom.ShowDialog(title, message, ModalDialog.PauseMode.NoPause);
            }
            else
            {
                if (NotificationManager.Instance != null)
                {
                    TriggerFsiTns(message);
                }
                else
                {
                    // Queued texts wait here until TriggerPendingFsiWorldNotifications is called.
                    if(mPendingFsiNotifications == null)
                    {
                        mPendingFsiNotifications = new List<string>();
                    }
                    mPendingFsiNotifications.Add(message);
                }
            }
        }

        /// <summary>
        /// Texts waiting for a notification manager. It is null when there is nothing pending.
        /// </summary>
        static List<string> mPendingFsiNotifications;
        /// <summary>
        /// Empty or null text shows nothing.
        /// </summary>
        static private void TriggerFsiTns(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                StyledNotification.Format format = new StyledNotification.Format(text, StyledNotification.NotificationStyle.kGameMessagePositive);
                StyledNotification.Show(format);
            }
        }

        /// <summary>
        /// The list must be rebuilt before the grid that reads it.
        /// </summary>
        private void UpdateWorldFiles()
        {
            PopulateWorldFileList();
            PopulateWorldFileComboBox();
        }

        /// <summary>
        /// Shows every queued text as a notification and then drops the list, so each text shows
        /// once.
        /// </summary>
        static public void TriggerPendingFsiWorldNotifications()
        {
            if(mPendingFsiNotifications == null)
            {
                return;
            }

            foreach(string text in mPendingFsiNotifications)
            {
                TriggerFsiTns(text);
            }

            mPendingFsiNotifications = null;
        }

        /// <summary>
        /// Runs after a successful login dialog. It stores the account ID, which also stops OnTick
        /// from refreshing again for this login.
        /// </summary>
        void LoginTask()
        {
            mUserLoginId = SocialFeatures.Accounts.GetID();
            mRefreshWorldList = true;
            RefreshInfoPane();
        }

        /// <summary>
        /// OnTick sets mUserLoginId to 0 on a later frame once the social manager reports the
        /// logout.
        /// </summary>
        void LogoutTask()
        {
            SocialFeaturesUIManager.Logout();
            mRefreshWorldList = true;
            RefreshInfoPane();
        }

        /// <summary>
        /// Opens the popup at the centre of the clicked button, with or without the dashboard
        /// entry. For example, a 60 by 40 button gives offset (30, 20) before conversion to screen
        /// space.
        /// </summary>
        void OptionsMenuTask(object obj)
        {
            WindowBase sender = obj as WindowBase;
            Vector2 offset;
            int selection;
            Rect r = sender.Area;
            offset = new Vector2((float)Math.Floor(r.Width * 0.5F), (float)Math.Floor(sender.Area.Height * 0.5F));
            
            if (DownloadDashboard.Enable)
            {
                selection = PopupMenu.Show(mOptionsMenuTitles, sender.WindowToScreen(offset));
            }
            else
            {
                selection = PopupMenu.Show(mOptionsMenuTitlesNoDownloadDashboard, sender.WindowToScreen(offset));
            }

            // A negative result means nothing was chosen. Otherwise the index is cast to
            // OptionsMenuItems, which stays valid for the shorter array.
            if (selection >= 0)
            {
                OnOptionsMenuSelect((OptionsMenuItems)selection);
            }

            // Cleared only after the menu and the chosen action return.
            mPopUpMenuInProgress = false;
        }

        /// <summary>
        /// Deletes the chosen save only after the user confirms and the file deletion succeeds.
        /// </summary>
        void AreYouSureYouWantToDeleteTask()
        {
            if (mSaveItem != null)
            {
                ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;

                string caption = localizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:DeleteTownPrompt");

                // The list is updated only when the delete call reports success.
                if (AcceptCancelDialog.Show(caption) == true)
                {
                    // only delete save if Okay is clicked
                    if (GameUtils.DeleteSaveFile(mSaveItem.mSaveFile))
                    {
                        UpdateForDeletion();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the deleted save and rebuilds the grid. With no saves left it switches to the
        /// new-game-only layout. Otherwise it selects the save now at the old index, clamped to the
        /// list: deleting index 4 of 5 leaves 4 saves and selects index 3.
        /// </summary>
        private void UpdateForDeletion()
        {
            int idx = mSaveGameList.IndexOf(mSaveItem);
            mSaveGameList.Remove(mSaveItem);
            // Re-sorted before the grid is rebuilt from the list.
            mSaveGameList.Sort(SaveGameMetadataComparison);
            mSaveItem = null;
            PopulateSaveGrid();
            if (mSaveGameList.Count == 0)
            {
                // Resetting the stored login code lets the next SetupSocialFeaturesButtons fill
                // the profile widgets of the other layout.
                SocialFeaturesUIManager.SetLastLoginCode(0);
                mbHasSavedGames = false;
                UpdateWorldFiles();
            }
            else
            {
                if (idx < 0)
                {
                    idx = 0;
                }
                // Clamps to the last item when the deleted save was at the end.
                if (idx >= mSaveGameList.Count)
                {
                    idx = mSaveGameList.Count - 1;
                }
                mSaveGrid.SelectedItem = idx;
                mSaveGrid.ShowSelectedItem(true);
                mSaveItem = mSaveGrid.SelectedTag as SaveGameMetadata;
            }
            RefreshInfoPane();
        }

        /// <summary>
        /// Linear search by exact file name. Returns null when no save matches.
        /// </summary>
        private SaveGameMetadata FindSaveGameMetadata(string saveFile)
        {
            foreach (SaveGameMetadata metadata in mSaveGameList)
            {
                if (metadata.mSaveFile == saveFile)
                {
                    return metadata;
                }
            }
            return null;
        }

        /// <summary>
        /// Suggests a name from CreateSafeCopyName and rejects any name equal to an existing
        /// caption when case is ignored. It copies the save under a progress dialog. On success the
        /// copy is inserted after the original and selected; on failure a warning is queued.
        /// </summary>
        void ShowCopyDialog()
        {
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;

            string currentName = CreateSafeCopyName();

            string caption = localizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:CopyPrompt");
            string title = localizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:CopyTown");

            string newCopy = StringInputDialog.Show(title, caption, currentName, StringInputDialog.Validation.SaveGameName);

            // A null or empty result means the dialog was dismissed.
            if (newCopy != null && newCopy.Length > 0)
            {
                bool found = false;
                foreach (SaveGameMetadata metadata in mSaveGameList)
                {
                    // The comparison ignores case, for example 'Town2' and 'town2' clash.
                    found |= (newCopy.ToLower() == metadata.mCaption.ToLower());
                }

                if (found)
                {
                    Simulator.AddObject(new OneShotFunctionWithParams(ShowSameNameWarning, newCopy));
                }
                else
                {
                    ProgressDialog.Show(localizationModel.LocalizeString("Ui/Caption/Global:Processing"));

                    if (GameUtils.CopySaveFile(mSaveItem.mSaveFile, newCopy))
                    {
                        // The copy is placed directly after the original in the list.
                        int idx = mSaveGameList.IndexOf(mSaveItem) + 1;

                        SaveGameMetadata newMetadata = new SaveGameMetadata();
                        newMetadata.mCaption = newCopy;
                        // The extension is added unless already present, ignoring case.
                        if (!newCopy.ToLower().EndsWith(".sims3"))
                        {
                            newMetadata.mSaveFile = newCopy + ".sims3";
                        }
                        else
                        {
                            newMetadata.mSaveFile = newCopy;
                        }
                        newMetadata.mWorldType = mSaveItem.mWorldType;

                        // Inserted first, then its details are filled from the model.
                        mSaveGameList.Insert(idx, newMetadata);

                        mMainMenuModel.GetSaveFileDetails(ref newMetadata);
                        mSaveItem = newMetadata;
                        PopulateSaveGrid();
                        mSaveGrid.SelectedItem = idx;
                        mSaveGrid.ShowSelectedItem(true);

                        RefreshInfoPane();

                        ProgressDialog.Close();
                    }
                    else
                    {
                        ProgressDialog.Close();
                        Simulator.AddObject(new OneShotFunctionWithParams(ShowCopyFailedWarning, newCopy));
                    }
                }
            }
        }

        /// <summary>
        /// Reports that the chosen copy name is already in use.
        /// </summary>
        void ShowSameNameWarning(object param)
        {
            string newSaveName = param as string;
            if (newSaveName != null)
            {
                ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
                string caption = localizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:DifferentName", newSaveName);
                string title = localizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:CopyError");
                SimpleMessageDialog.Show(title, caption, ModalDialog.PauseMode.PauseTask, new Vector2(-1, -1), "ui_error", "ui_hardwindow_close");
            }
        }

        /// <summary>
        /// Reports that the copy operation failed for the given name.
        /// </summary>
        void ShowCopyFailedWarning(object param)
        {
            string newSaveName = param as string;
            if (newSaveName != null)
            {
                ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
                string caption = localizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:CopyFailed", newSaveName);
                string title = localizationModel.LocalizeString("Ui/Caption/GameEntry/MainMenu:CopyError");
                SimpleMessageDialog.Show(title, caption, ModalDialog.PauseMode.PauseTask, new Vector2(-1, -1), "ui_error", "ui_hardwindow_close");
            }
        }

        /// <summary>
        /// Reads the trailing digits of the chosen save's caption as a number and raises it until
        /// no caption matches. For example, 'Town9' tries 'Town9', finds that it exists, and
        /// returns 'Town10'. Without trailing digits it starts at 2, and a one-character caption
        /// starts at 0.
        /// </summary>
        string CreateSafeCopyName()
        {
            int currentNumber = 0;
            bool hasNumber = false;
            char[] chars = mSaveItem.mCaption.ToCharArray();
            int counter = 1;
            if (chars.Length > counter)
            {
                char end = chars[chars.Length - counter];
                int charValue;
                // Scans right to left, adding each digit times 10 to the power of its position.
                // For example, '12' gives 2 + 10 = 12.
                while (Int32.TryParse(end.ToString(), out charValue))
                {
                    currentNumber += (int)(charValue * Math.Pow(10, counter - 1));
                    counter++;
                    hasNumber = true;
                    if (chars.Length < counter)
                    {
                        break;
                    }
                    end = chars[chars.Length - counter];
                }
                // Leaves counter equal to the number of trailing digits, which is the length cut
                // from the caption below.
                counter--;
                if (hasNumber == false)
                {
                    currentNumber = 2;
                }
            }

            bool existDuplicate = false;
            string newCopyName = null;
            do
            {
                // Stem plus number. When there are no digits, the number is appended to the whole
                // caption.
                string newName = hasNumber ? mSaveItem.mCaption.Substring(0, mSaveItem.mCaption.Length - counter) + currentNumber.ToString() : mSaveItem.mCaption + currentNumber.ToString();
                string checkName = newName.ToLower();
                existDuplicate = false;
                // A name that fails the filename check gets an underscore before the number.
                if (!GameUtils.IsValidFilename(checkName))
                {
                    newName = hasNumber ? mSaveItem.mCaption.Substring(0, mSaveItem.mCaption.Length - counter) + "_" + currentNumber.ToString() : mSaveItem.mCaption + "_" + currentNumber.ToString();
                }

                // Any caption matching ignoring case bumps the number and repeats the loop.
                foreach (SaveGameMetadata metadata in mSaveGameList)
                {
                    if (metadata.mCaption.ToLower() == checkName)
                    {
                        existDuplicate = true;
                        ++currentNumber;
                        break;
                    }
                }
                if (!existDuplicate)
                {
                    newCopyName = newName;
                }
            } while (existDuplicate);
            return newCopyName;
        }
    }
}
