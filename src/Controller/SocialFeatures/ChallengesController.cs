using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.SocialFeatures;

namespace Sims3.UI.Controller.SocialFeatures
{
    /// <summary>
    /// One instance owns one tab window, and its state is per instance apart from the static name
    /// table and the bit-field constants. Init expects every child ID it looks up to exist in that
    /// window, because it uses most lookups without checking for null.
    /// </summary>
    public class ChallengesController : WindowBase, ITooltippable
    {
        /// <summary>
        /// Plain record for one badge, filled by SetupBadgeData or, in the friend grid, straight
        /// from Profile. The placeholder defaults remain only in fields that a given path never
        /// sets.
        /// </summary>
        public class BadgeData
        {
            public BadgeData()
            {
            }

            /// <summary>
            /// The row controller substitutes a fixed PNG image when this equals
            /// kInvalidResourceKey.
            /// </summary>
            public Sims3.SimIFace.ResourceKey mBadgeIconKey;

            public string mBadgeName = "noname";

            /// <summary>
            /// SetupBadgeData overwrites this with the completion time, or with a different fixed
            /// value when the badge is not completed.
            /// </summary>
            public DateTime mCompletionTimestamp = new DateTime(1, 1, 1);

            /// <summary>
            /// Localized month/day/year text for completed badges and empty for incomplete ones.
            /// SetupToolTipText reads it.
            /// </summary>
            public string mCompletionDateTime = "no time";

            public Guid mBadgeID = Guid.Empty;

            public string mCategories = "no category";

            public string mDescription = "no description";

            /// <summary>
            /// Throughout the file, a non-empty value means the badge is completed. The row
            /// controller, SetupToolTipText and the icon weighting all test this field.
            /// </summary>
            public string mCompletersName = "no completer";

            /// <summary>
            /// Added one-for-one to the icon sort value, because the points modifier is 1.
            /// </summary>
            public uint mXRPoints;

            /// <summary>
            /// In SetIconValue, 1 is bronze, 2 silver, 3 gold and 4 platinum; any other value adds
            /// no medal weight.
            /// </summary>
            public int mMedalType;

            /// <summary>
            /// In the tooltips, 1 selects the household completer text, 2 leaves the completer
            /// clause out, and any other value selects the Sim text.
            /// </summary>
            public int mCompleterType;
        }

        /// <summary>
        /// Cell controller for the icon column. Its sort key, IconValue, is built by SetIconValue
        /// and also copied into SortValue by the row controller.
        /// </summary>
        public class ChallengeIconController : CellController
        {
            public ChallengeIconController(WindowBase window) : base(window)
            {
                // Kept so SetIcon can reach the cell window's drawable.
                mWindow = (window as Window);
            }

            /// <summary>
            /// Read-only view of the weight built by SetIconValue; it stays 0 until that method
            /// runs.
            /// </summary>
            public uint IconValue
            {
                get
                {
                    return this.mIconValue;
                }
            }

            /// <summary>
            /// Orders a larger IconValue before a smaller one and puts a zero value after anything
            /// else. The result is incomplete badges first, then bronze, silver, gold and platinum.
            /// Example: an incomplete bronze badge worth 50 points scores 1,010,050 and precedes a
            /// completed platinum badge worth 20 points, which scores 1,020. An object of any other
            /// type compares as equal.
            /// </summary>
            public override int CompareTo(object obj)
            {
                ChallengeIconController challengeIconController = obj as ChallengeIconController;
                if (challengeIconController != null)
                {
                    if (this.IconValue == 0u || this.IconValue < challengeIconController.IconValue)
                    {
                        return 1;
                    }
                    if (challengeIconController.IconValue == 0u || this.IconValue > challengeIconController.IconValue)
                    {
                        return -1;
                    }
                    if (this.IconValue == challengeIconController.IconValue)
                    {
                        return 0;
                    }
                }
                return 0;
            }

            /// <summary>
            /// Loads the image first and assigns it only when the cell's drawable is an
            /// ImageDrawable; otherwise the window is left unchanged.
            /// </summary>
            public void SetIcon(Sims3.SimIFace.ResourceKey key)
            {
                ImageDrawable imageDrawable = this.mWindow.Drawable as ImageDrawable;
                UIImage image = UIManager.LoadUIImage(key);
                if (imageDrawable != null)
                {
                    imageDrawable.Image = image;
                }
            }

            /// <summary>
            /// Builds the sort key by adding parts: 1,000,000 when incomplete, then a medal weight
            /// (bronze 10,000, silver 5,000, gold 2,500, platinum 1,000), then the XR points times
            /// 1.0, truncated. Example: a completed gold badge with 30 points gives 2,500 + 30 =
            /// 2,530, and the same badge incomplete gives 1,002,530.
            /// </summary>
            public void SetIconValue(bool isComplete, int medalType, uint XRPoints)
            {
                // Reset first so that calling this again replaces the key instead of adding to it.
                this.mIconValue = 0u;
                if (!isComplete)
                {
                    this.mIconValue += ChallengeIconController.kIncompleteWeight;
                }
                switch (medalType)
                {
                    case 1:
                        this.mIconValue += ChallengeIconController.kBronzeWeight;
                        break;
                    case 2:
                        this.mIconValue += ChallengeIconController.kSilverWeight;
                        break;
                    case 3:
                        this.mIconValue += ChallengeIconController.kGoldWeight;
                        break;
                    case 4:
                        this.mIconValue += ChallengeIconController.kPlatinumWeight;
                        break;
                }
                // The uint cast truncates the float product toward zero. With the modifier at 1,
                // the result equals XRPoints exactly for values up to 16,777,216, the largest
                // range of integers float holds without rounding.
                this.mIconValue += (uint)((float)XRPoints * ChallengeIconController.kCrossroadsPointModifier);
            }

            protected uint mIconValue;

            private Window mWindow;

            /// <summary>
            /// This is the largest weight, so the complete/incomplete split outweighs the medal and
            /// points terms. Lower medals carry larger weights, so among badges with the same
            /// completion state, bronze ranks above platinum in the descending order.
            /// </summary>
            private static uint kIncompleteWeight = 1000000u;

            private static uint kPlatinumWeight = 1000u;

            private static uint kGoldWeight = 2500u;

            private static uint kSilverWeight = 5000u;

            private static uint kBronzeWeight = 10000u;

            private static float kCrossroadsPointModifier = 1f;
        }

        /// <summary>
        /// Cell controller for the description column; it holds the name Text and description Text
        /// children of its cell window.
        /// </summary>
        public class ChallengeDescriptionPanelController : CellController
        {
            public ChallengeDescriptionPanelController(WindowBase window) : base(window)
            {
                // Child 1 of the cell window is the description text and child 2 is the name text.
                // The Color and TextStyle setters act on the description text only.
                this.mDescriptionText = (window.GetChildByID(1u, false) as Text);
                this.mNameText = (window.GetChildByID(2u, false) as Text);
            }

            public override float ForceAutosize(float newHeight)
            {
                return base.ForceAutosize(newHeight);
            }

            /// <summary>
            /// The setter writes to the name Text and forces a cell refresh only when the value
            /// changes. Because the field starts out null, the first non-null assignment always
            /// counts as a change.
            /// </summary>
            public virtual string ChallengeName
            {
                get
                {
                    return this.mChallengeName;
                }
                set
                {
                    if (this.mChallengeName != value)
                    {
                        this.mChallengeName = value;
                        this.mNameText.Caption = this.mChallengeName;
                        base.FireCellChanged(CellController.UpdateFlags.kForceUpdate);
                    }
                }
            }

            /// <summary>
            /// Follows the same change-only rule as ChallengeName, but applied to the description
            /// Text.
            /// </summary>
            public virtual string Entry
            {
                get
                {
                    return this.mChallengeDesc;
                }
                set
                {
                    if (this.mChallengeDesc != value)
                    {
                        this.mChallengeDesc = value;
                        this.mDescriptionText.Caption = this.mChallengeDesc;
                        base.FireCellChanged(CellController.UpdateFlags.kForceUpdate);
                    }
                }
            }

            /// <summary>
            /// Write-only; it is skipped when the description child was not found in the cell
            /// window.
            /// </summary>
            public Sims3.SimIFace.Color Color
            {
                set
                {
                    if (this.mDescriptionText != null)
                    {
                        this.mDescriptionText.TextColor = value;
                    }
                }
            }

            /// <summary>
            /// Write-only; like Color, it touches only the description text.
            /// </summary>
            public uint TextStyle
            {
                set
                {
                    if (this.mDescriptionText != null)
                    {
                        this.mDescriptionText.TextStyle = value;
                    }
                }
            }

            /// <summary>
            /// Empty names sort after non-empty ones; otherwise the order comes from
            /// string.CompareTo, which is culture-sensitive. Example: "Alpha" comes before "Beta",
            /// and "" comes after both. An object of any other type compares as equal.
            /// </summary>
            public override int CompareTo(object obj)
            {
                ChallengeDescriptionPanelController challengeDescriptionPanelController = obj as ChallengeDescriptionPanelController;
                if (challengeDescriptionPanelController != null)
                {
                    if (this.ChallengeName.Equals(""))
                    {
                        return 1;
                    }
                    if (challengeDescriptionPanelController.ChallengeName.Equals(""))
                    {
                        return -1;
                    }
                    return this.ChallengeName.CompareTo(challengeDescriptionPanelController.ChallengeName);
                }
                return 0;
            }

            protected string mChallengeName;

            protected string mChallengeDesc;

            protected Text mNameText;

            protected Text mDescriptionText;
        }

        /// <summary>
        /// Builds the two cells of one challenge table row from a BadgeData.
        /// PopulateChallengeTableCallback installs it as the row's RowController.
        /// </summary>
        public class ChallengeDataRowController
        {
            public ChallengeDataRowController(TableRow row, TableContainer table, BadgeData data)
            {
                // Each LoadLayout call below produces its own instance of the InGameWallPieces
                // layout, so the icon cell (export 6) and the description cell (export 4) come
                // from separate window trees.
                Sims3.SimIFace.ResourceKey layoutKey = Sims3.SimIFace.ResourceKey.CreateUILayoutKey("InGameWallPieces", 0u);
                Window iconCellWindow = UIManager.LoadLayout(layoutKey).GetWindowByExportID(6) as Window;
                // Child 3 of the icon cell is the window that shows the badge image and carries
                // its tooltip.
                Window iconWindow = iconCellWindow.GetChildByID(3u, false) as Window;
                Window descriptionWindow = UIManager.LoadLayout(layoutKey).GetWindowByExportID(4) as Window;
                iconWindow.TooltipText = ChallengesController.SetupToolTipText(data);
                iconWindow.Visible = true;
                iconCellWindow.Visible = true;
                // Uses the badge icon as a medium thumbnail when a valid key exists; otherwise a
                // fixed PNG is shown instead.
                if (data.mBadgeIconKey != Sims3.SimIFace.ResourceKey.kInvalidResourceKey)
                {
                    iconWindow.SetImageThumbnail(data.mBadgeIconKey, ThumbnailSize.Medium);
                }
                else
                {
                    iconWindow.SetImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("Collect_All_PS_Platinum_64", 0u));
                }
                iconWindow.Invalidate();
                // Cell windows go in by column, 0 for the icon and 1 for the description. The Icon
                // and Description setters below read the controllers at the same indices.
                row.CellWindows[0] = iconCellWindow;
                row.CellWindows[1] = descriptionWindow;
                this.mRow = row;
                this.mTable = table;
                IList<CellController> cellControllers = this.mRow.CellControllers;
                IList<WindowBase> cellWindows = this.mRow.CellWindows;
                ChallengesController.ChallengeIconController challengeIconController = new ChallengeIconController(cellWindows[0]);
                // Completion is judged by a non-empty completer name, as everywhere else in the
                // file; an incomplete badge gets the 1,000,000 weight.
                challengeIconController.SetIconValue(data.mCompletersName != null && data.mCompletersName != string.Empty, data.mMedalType, data.mXRPoints);
                // Copies the icon weight into the base controller's SortValue. Any key up to
                // int.MaxValue survives the uint-to-int cast unchanged.
                challengeIconController.SortValue = (int)challengeIconController.IconValue;
                ChallengesController.ChallengeDescriptionPanelController challengeDescriptionPanelController = new ChallengeDescriptionPanelController(cellWindows[1]);
                // Both branches set the same description text; only the incomplete branch disables
                // the icon cell and its image window.
                if (data.mCompletersName != null && data.mCompletersName != string.Empty)
                {
                    challengeDescriptionPanelController.Entry = data.mDescription;
                }
                else
                {
                    challengeDescriptionPanelController.Entry = data.mDescription;
                    iconCellWindow.Enabled = false;
                    iconWindow.Enabled = false;
                }
                // Also puts the tooltip on the cell window itself, in addition to the image window
                // set above.
                cellWindows[0].TooltipText = ChallengesController.SetupToolTipText(data);
                challengeDescriptionPanelController.ChallengeName = data.mBadgeName;
                // The order of the Add calls matters: the icon controller must sit at index 0 and
                // the description controller at index 1 for the Icon and Description setters.
                cellControllers.Add(challengeIconController);
                cellControllers.Add(challengeDescriptionPanelController);
            }

            /// <summary>
            /// Reads completion data for the logged-in account (Accounts.GetID), not for a viewed
            /// profile. It formats a completed-challenge tooltip from the badge name, the
            /// description and a localized date, and appends a completer clause unless
            /// completerType is 2.
            /// </summary>
            private string CreateRecentlyCompletedTooltip(Guid id)
            {
                DateTime completionTime;
                uint completerType;
                string completerName;
                uint extraValue1;
                uint extraValue2;
                string description;
                string badgeName;
                long accountID = Accounts.GetID();
                Responder.Instance.ChallengesTabModel.GetCompletionData(accountID, id, out completionTime, out completerType, out completerName, out extraValue1, out extraValue2, out description, out badgeName);
                // MonthDayYear takes the month, the day and the year as a string, in that order.
                object[] dateArgs = new object[3];
                dateArgs[0] = completionTime.Month;
                dateArgs[1] = completionTime.Day;
                dateArgs[2] = completionTime.Year.ToString();
                string dateText = ChallengesController.LocalizeString("Ui/Caption/Global:MonthDayYear", dateArgs);
                // Type 2 gets no completer clause, type 1 the household wording, and any other
                // value the Sim wording.
                if (completerType != 2u)
                {
                    string completerKey;
                    if (completerType == 1u)
                    {
                        completerKey = "Ui/Tooltip/InGameWall/BadgeWindow:CompletedChallengeHousehold";
                    }
                    else
                    {
                        completerKey = "Ui/Tooltip/InGameWall/BadgeWindow:CompletedChallengeSim";
                    }
                    string completerText = ChallengesController.LocalizeString(completerKey, new object[]
                    {
                        completerName
                    });
                    // The completer clause follows the main text after a single space.
                    return ChallengesController.LocalizeString("Ui/Tooltip/InGameWall/BadgeWindow:CompletedChallenge", new object[]
                    {
                        badgeName,
                        description,
                        dateText
                    }) + " " + completerText;
                }
                return ChallengesController.LocalizeString("Ui/Tooltip/InGameWall/BadgeWindow:CompletedChallenge", new object[]
                {
                    badgeName,
                    description,
                    dateText
                });
            }

            /// <summary>
            /// Write-only. It reaches the icon controller at index 0 and does nothing when there is
            /// no controller or the controller has another type.
            /// </summary>
            public Sims3.SimIFace.ResourceKey Icon
            {
                set
                {
                    IList<CellController> cellControllers = this.mRow.CellControllers;
                    if (cellControllers.Count > 0)
                    {
                        ChallengesController.ChallengeIconController challengeIconController = cellControllers[0] as ChallengeIconController;
                        if (challengeIconController != null)
                        {
                            challengeIconController.SetIcon(value);
                        }
                    }
                }
            }

            /// <summary>
            /// Write-only. It updates only when the controller at index 1 is a TableTextController
            /// and otherwise does nothing.
            /// </summary>
            public string Description
            {
                set
                {
                    IList<CellController> cellControllers = this.mRow.CellControllers;
                    if (cellControllers.Count > 1)
                    {
                        TableTextController tableTextController = cellControllers[1] as TableTextController;
                        if (tableTextController != null)
                        {
                            tableTextController.Entry = value;
                        }
                    }
                }
            }

            /// <summary>
            /// Column positions; they match the cell indices 0 (icon) and 1 (description) used in
            /// the constructor.
            /// </summary>
            private enum ColumnIds : int
            {
                kIcon,
                kDescription,
                kXRPoints
            }

            private TableRow mRow;

            private TableContainer mTable;

            private string mEntryKey = string.Empty;
        }

        /// <summary>
        /// IDs of child windows. A member without a value continues from the one before it, so
        /// CrossroadsPointsNumPointsText is 209578818 and BadgeTotals_NumBronzeText is 209579187.
        /// The methods below use these numbers as literals, so changing a value here does not
        /// change those lookups.
        /// </summary>
        private enum ControlIDs : uint
        {
            AvatarIcon = 209578816u,
            CrossroadsPointsText,
            CrossroadsPointsNumPointsText,
            ProgressionMeters_LocalProgressionText = 209578176u,
            ProgressionMeters_LocalProgressionFill,
            ProgressionMeters_Button,
            NewChallenges_ChallengeIcon = 209578752u,
            NewChallenges_ChallengeText,
            NewChallenges_ScrollRight,
            NewChallenges_ScrollLeft,
            NewChallenges_ChallengeInfoWindow,
            NewChallenges_ChallengeNameText = 221221296u,
            RecentlyCompleted_MostRecent = 209579088u,
            BadgeTotals_NumPlatinumText = 209579184u,
            BadgeTotals_NumGoldText,
            BadgeTotals_NumSilverText,
            BadgeTotals_NumBronzeText,
            BadgeTotals_PlatinumBadgesButton = 209583808u,
            BadgeTotals_GoldBadgesButton,
            BadgeTotals_SilverBadgesButton,
            BadgeTotals_BronzeBadgesButton,
            BadgeCategories_CategoryPickerItemGrid = 209579408u,
            BadgeCategories_CategoryWindow,
            BadgeCategories_CategoryButtonTemplate,
            StandardView_Window = 209755344u,
            CategoryView_Window,
            FriendsBadgeView_Window,
            ProgressMeter_CategoryName = 210177024u,
            ProgressMeter_XYChallengesCompleted,
            ProgressMeter_Fill,
            ProgressMeter_FilterComboBox,
            CategoryView_BackButton = 210177568u,
            BadgeDisplay_SingleBadgeIcon = 210333728u,
            BadgeDisplay_BadgeTable = 210878608u,
            ChallengeDescriptionPanel_Description = 210880449u,
            ChallengeDescriptionPanel_DateInfo,
            PlayerRanking_text = 210964656u,
            PlayerRanking_Icon,
            FriendsBadges_ItemGrid = 210968752u,
            FriendsBadges_NextPageButton,
            FriendsBadges_PrevPageButton = 210968754u,
            AvatarButton = 215543360u,
            BadgeView_PrimaryCategoryComboBox = 215106352u
        }

        /// <summary>
        /// Positions match the entries of kFixedChallengeCategoryNames: index 5 is "Complete" and
        /// index 6 is "Incomplete".
        /// </summary>
        public enum FixedChallengeCategoryNames : int
        {
            CategoryName_All,
            CategoryName_PlatinumMedal,
            CategoryName_GoldMedal,
            CategoryName_SilverMedal,
            CategoryName_BronzeMedal,
            CategoryName_Complete,
            CategoryName_Incomplete
        }

        /// <summary>
        /// Each state pairs with exactly one visible view window: the standard, category or friend
        /// view.
        /// </summary>
        private enum TabState : byte
        {
            InStandardView,
            InCategoryView,
            InFriendView
        }

        /// <summary>
        /// These strings are passed to the model as category IDs and looked up in mCategoryIDs, so
        /// they must match the IDs the model returns. Entries are reached by the
        /// FixedChallengeCategoryNames order.
        /// </summary>
        public static string[] kFixedChallengeCategoryNames = new string[]
        {
            "All",
            "Platinum",
            "Gold",
            "Silver",
            "Bronze",
            "Complete",
            "Incomplete"
        };

        /// <summary>
        /// Layout of the packed earned date read by SetupFriendToolTipText: day in bits 11–15 (mask
        /// 0xF800, range 0–31), month in bits 16–19 (mask 0xF0000, range 0–15), year in bits 20–31
        /// (mask 0xFFF00000, range 0–4095). Bits 0–10 are ignored.
        /// </summary>
        private static int CRTIME_DAY_SHIFT = 11;

        private static uint CRTIME_DAY_MASK = 63488u;

        private static int CRTIME_MON_SHIFT = 16;

        private static uint CRTIME_MON_MASK = 983040u;

        private static int CRTIME_YEAR_SHIFT = 20;

        private static uint CRTIME_YEAR_MASK = 4293918720u;

        /// <summary>
        /// Page size of the friend badge grid. The RequestEarnedBadges calls pass a literal 25,
        /// which must stay equal to it.
        /// </summary>
        private static uint kNumFriendsBadgesPerPage = 25u;

        /// <summary>
        /// Both constructors start this at InStandardView. It keeps the Switch methods from redoing
        /// a view that is already showing.
        /// </summary>
        private ChallengesController.TabState mCurrentTabState;

        /// <summary>
        /// Category IDs behind the category grid; a grid button's CommandID is its index in this
        /// list.
        /// </summary>
        private List<string> mCategoryNames;

        private IChallengesTabModel mChallengeTabModel;

        private ItemGrid mBadgeCategoriesGrid;

        private ItemGrid mFriendsBadgeGrid;

        private Button mPlatinumButton;

        private Button mGoldButton;

        private Button mSilverButton;

        private Button mBronzeButton;

        private Button mScrollLeftButton;

        private Button mScrollRightButton;

        private Window mInfoPanel;

        private Window mInfoPanelIcon;

        private Text mInfoPanelText;

        private Text mInfoPanelTitleText;

        /// <summary>
        /// Built in Init. mCurrentNewChallengeIndex indexes it, and the scroll handlers keep that
        /// index in range.
        /// </summary>
        private List<BadgeData> mNewChallenges;

        private int mCurrentNewChallengeIndex;

        private Button mProgressionButton;

        private FillBarController mLocalFill;

        private Window mStandardViewWindow;

        private Window mCategoryViewWindow;

        private Window mFriendsBadgeViewWindow;

        /// <summary>
        /// The profile whose data is shown. It equals mLoggedInNucleusID except when the override
        /// constructor is used.
        /// </summary>
        private long mNucleusID;

        private long mLoggedInNucleusID;

        /// <summary>
        /// Kept in the same order as the value list of mMainCategories, so a combo index is also an
        /// index here.
        /// </summary>
        private List<string> mCategoryIDs;

        /// <summary>
        /// Rebuilt for each current category, in the same order as the value list of
        /// mCrossCategories.
        /// </summary>
        private List<string> mCrossCategoryIDs;

        private ComboBox mMainCategories;

        private ComboBox mCrossCategories;

        private Button mBackButton;

        /// <summary>
        /// The main category the table and the sub-filter are built for. It must be set before
        /// SetupSubCategoryFilterComboBox and PopulateFilteredList run, since both read it.
        /// </summary>
        private string mCurrentCategory;

        private TableContainer mChallengeTable;

        private Button mFriendsPrevBadgePageButton;

        private Button mFriendsNextBadgePageButton;

        /// <summary>
        /// Profile whose badges the friend grid shows; SwitchToFriendBadgeView sets it.
        /// </summary>
        private long mFriendNucleusID;

        /// <summary>
        /// Starts at -1 so that the first SetupFriendsView call for page 0 sees a page change and
        /// loads.
        /// </summary>
        private int mCurrentFriendsBadgePage = -1;

        private bool mIsFinishedSetup;

        /// <summary>
        /// When true, the first constructor requests the profile and badges and runs its callbacks
        /// on reply; when false, it calls them at once.
        /// </summary>
        private bool mDoRequests;

        private const string kCategoryKeyPrefix = "Gameplay/Challenges/Categories:";

        private Function mIGWCallbackForAvatarClicked;

        private Function mFinishedSetupCallback;

        private uint mTotalBadges;

        /// <summary>
        /// Source rows for the challenge table; PopulateFilteredList clears and refills it.
        /// </summary>
        private List<BadgeData> mFilteredList = new List<BadgeData>();

        public const string kChallengePrefixKey = "Gameplay/Challenges/";

        public const string kChallengeDescriptionPostfixKey = ":Description";

        public const string kChallengeNamePostfixKey = ":Name";

        /// <summary>
        /// Passes straight through to the localization model; parameters are formatting arguments
        /// for the text behind the key.
        /// </summary>
        public static string LocalizeString(string name, params object[] parameters)
        {
            return Responder.Instance.LocalizationModel.LocalizeString(name, parameters);
        }

        /// <summary>
        /// Shows the logged-in player's own challenges, so both profile IDs are the account ID.
        /// </summary>
        public ChallengesController(uint winHandle, Function callbackFunc, Function setupFinishedCallback) : base(winHandle)
        {
            // Setting false never calls the callback, so it does no harm that
            // mFinishedSetupCallback is assigned only further down. The later true in Init is then
            // a false-to-true change and fires it.
            this.IsFinishedSetup = false;
            this.mChallengeTabModel = Responder.Instance.ChallengesTabModel;
            // Runs before any other model read in this controller.
            this.mChallengeTabModel.ValidateCurrentData();
            this.mCurrentTabState = ChallengesController.TabState.InStandardView;
            ITutorialModel tutorialModel = Responder.Instance.TutorialModel;
            tutorialModel.TriggerTutorial(TutorialTriggers.DynamicChallenges);
            this.mNucleusID = (this.mLoggedInNucleusID = Accounts.GetID());
            this.mIGWCallbackForAvatarClicked = callbackFunc;
            this.mFinishedSetupCallback = setupFinishedCallback;
            // The request path waits for the replies: ProfileGet has no body, and BadgesGet runs
            // Init.
            if (this.mDoRequests)
            {
                Responder.Instance.ConnectedDialogModel.RequestProfile(this.mNucleusID, 25u, 10u, new Function(this.ProfileGet));
                Responder.Instance.ConnectedDialogModel.RequestBadges(0u, 25u, new Function(this.BadgesGet));
                return;
            }
            this.ProfileGet();
            this.BadgesGet();
        }

        /// <summary>
        /// Shows another player's earned badges. mNucleusID takes the override while
        /// mLoggedInNucleusID stays the account, which stops Init from setting IsFinishedSetup
        /// itself. Init runs only once RequestEarnedBadges replies into FriendBadgesGet.
        /// </summary>
        public ChallengesController(uint winHandle, Function callbackFunc, long overrideNucleusID, Function setupFinishedCallback) : base(winHandle)
        {
            this.IsFinishedSetup = false;
            this.mChallengeTabModel = Responder.Instance.ChallengesTabModel;
            this.mChallengeTabModel.ValidateCurrentData();
            this.mCurrentTabState = ChallengesController.TabState.InStandardView;
            ITutorialModel tutorialModel = Responder.Instance.TutorialModel;
            tutorialModel.TriggerTutorial(TutorialTriggers.DynamicChallenges);
            this.mNucleusID = overrideNucleusID;
            this.mLoggedInNucleusID = Accounts.GetID();
            this.mIGWCallbackForAvatarClicked = callbackFunc;
            this.mFinishedSetupCallback = setupFinishedCallback;
            Responder.Instance.ConnectedDialogModel.RequestEarnedBadges(this.mNucleusID, 0u, 25u, new FunctionWithParam(this.FriendBadgesGet));
        }

        public void ProfileGet()
        {
        }

        /// <summary>
        /// Runs Init and discards any exception. IsFinishedSetup is set only at the end of Init, so
        /// when Init fails the finished callback is not fired.
        /// </summary>
        public void BadgesGet()
        {
            try
            {
                this.Init();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The parameter is ignored. After Init, switches to the friend view for mNucleusID;
        /// SetupFriendsView there moves IsFinishedSetup from false to true, which fires the
        /// finished callback.
        /// </summary>
        public void FriendBadgesGet(object unused)
        {
            try
            {
                this.Init();
                this.SwitchToFriendBadgeView(this.mNucleusID);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Looks up child windows by ID, wires handlers, fills the standard view, and prepares the
        /// category table and the friend-grid controls. Order matters: mCurrentCategory is set
        /// before the sub-filter is built, SetupCategoryFilterComboBox fills mCategoryIDs before
        /// IndexOf reads it, and the table is fetched before PopulateChallengeTable. Handlers are
        /// attached with +=, so each Init call adds another subscription.
        /// </summary>
        public override void Init()
        {
            base.Init();
            // The avatar, rank text and rank icon are filled only for a nonzero profile ID. The
            // rank controls are looked up inside the avatar block, so they stay untouched when the
            // avatar window is missing.
            if (this.mNucleusID != 0L)
            {
                Window avatarWindow = base.GetChildByID(209578816u, true) as Window;
                if (avatarWindow != null)
                {
                    // MouseDown has an effect only in the friend view (see OnAvatarButtonClicked).
                    avatarWindow.MouseDown += new UIEventHandler<UIMouseEventArgs>(this.OnAvatarButtonClicked);
                    ImageDrawable imageDrawable = avatarWindow.Drawable as ImageDrawable;
                    if (imageDrawable != null)
                    {
                        Sims3.SimIFace.ResourceKey profileImage = Profile.GetProfileImage(this.mNucleusID);
                        // Builds a new key from the profile image's instance ID with a fixed type
                        // and group 0, then asks for its medium thumbnail. UpdateAvatarIcon does
                        // the same.
                        Sims3.SimIFace.ResourceKey imageKey = new Sims3.SimIFace.ResourceKey(profileImage.InstanceId, 3692018064u, 0u);
                        Sims3.SimIFace.ThumbnailKey thumbnailKey = new Sims3.SimIFace.ThumbnailKey(imageKey, ThumbnailSize.Medium);
                        imageDrawable.Image = UIManager.GetThumbnailImage(thumbnailKey);
                    }
                    Text rankText = base.GetChildByID(210964656u, true) as Text;
                    rankText.Caption = Profile.GetRankDescription(this.mNucleusID);
                    Window rankIconWindow = base.GetChildByID(210964657u, true) as Window;
                    ImageDrawable rankDrawable = rankIconWindow.Drawable as ImageDrawable;
                    if (rankDrawable != null)
                    {
                        Sims3.SimIFace.ResourceKey rankImageKey = Profile.GetRankImageKey(this.mNucleusID);
                        Sims3.SimIFace.ResourceKey rankKey = new Sims3.SimIFace.ResourceKey(rankImageKey.InstanceId, 3692018064u, 0u);
                        Sims3.SimIFace.ThumbnailKey rankThumbnailKey = new Sims3.SimIFace.ThumbnailKey(rankKey, ThumbnailSize.Medium);
                        rankDrawable.Image = UIManager.GetThumbnailImage(rankThumbnailKey);
                    }
                }
            }
            this.mStandardViewWindow = (base.GetChildByID(209755344u, true) as Window);
            this.mCategoryViewWindow = (base.GetChildByID(209755345u, true) as Window);
            this.mFriendsBadgeViewWindow = (base.GetChildByID(209755346u, true) as Window);
            // The standard view keeps its layout visibility, while the category and friend views
            // start hidden, matching the initial InStandardView state.
            this.mCategoryViewWindow.Visible = false;
            this.mFriendsBadgeViewWindow.Visible = false;
            this.mBadgeCategoriesGrid = (base.GetChildByID(209579408u, true) as ItemGrid);
            // The grid is emptied before the category buttons are added.
            this.mBadgeCategoriesGrid.Init();
            this.mBadgeCategoriesGrid.Clear();
            this.mCategoryNames = this.mChallengeTabModel.GetCategoryList();
            uint commandID = 0u;
            Sims3.SimIFace.ResourceKey layoutKey = Sims3.SimIFace.ResourceKey.CreateUILayoutKey("InGameWallPieces", 0u);
            // Adds one button per model category. commandID counts up, so button i carries index i
            // into mCategoryNames; for example, the third category gets CommandID 2.
            foreach (string categoryName in this.mCategoryNames)
            {
                Window categoryWindow = UIManager.LoadLayout(layoutKey).GetWindowByExportID(2) as Window;
                Button button = categoryWindow.GetChildByID(210099168u, true) as Button;
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnItemGridCategoryClicked);
                button.Visible = true;
                button.Caption = categoryName;
                button.CommandID = commandID;
                this.mBadgeCategoriesGrid.AddItem(new ItemGridCellItem(categoryWindow, categoryName));
                commandID += 1u;
            }
            this.mBadgeCategoriesGrid.Invalidate();
            Window templateWindow = UIManager.LoadLayout(layoutKey).GetWindowByExportID(2) as Window;
            Button templateButton = templateWindow.GetChildByID(210099168u, true) as Button;
            templateButton.Visible = false;
            this.mProgressionButton = (base.GetChildByID(209578178u, true) as Button);
            this.mLocalFill = (base.GetChildByID(209578177u, true) as FillBarController);
            float numChallenges = (float)this.mChallengeTabModel.GetNumChallenges();
            float numCompleted = (float)this.mChallengeTabModel.GetNumCompleted();
            // Percentage of challenges completed, truncated: 37 of 120 gives 30.83, which becomes
            // 30. The fill bar's range is 0–100.
            int fillValue = (int)(numCompleted / numChallenges * 100f);
            this.mLocalFill.Invalidate();
            this.mLocalFill.Initialize(0f, 100f, fillValue);
            Text captionText = base.GetChildByID(209578176u, true) as Text;
            // The completed and total counts are passed as float values.
            captionText.Caption = ChallengesController.LocalizeString("Ui/Caption/InGameWall/BadgeWindow:XYChallengesCompleted", new object[]
            {
                numCompleted,
                numChallenges
            });
            captionText = (base.GetChildByID(209578818u, true) as Text);
            // Child 209578818 is CrossroadsPointsNumPointsText.
            captionText.Caption = this.mChallengeTabModel.GetTotalCrossroadsPointsEarned().ToString();
            this.mScrollLeftButton = (base.GetChildByID(209578755u, true) as Button);
            this.mScrollLeftButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnScrollLeftButtonClick);
            this.mScrollRightButton = (base.GetChildByID(209578754u, true) as Button);
            this.mScrollRightButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnScrollRightButtonClick);
            this.mPlatinumButton = (base.GetChildByID(209583808u, true) as Button);
            this.mPlatinumButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnMedalButtonClick);
            this.mGoldButton = (base.GetChildByID(209583809u, true) as Button);
            this.mGoldButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnMedalButtonClick);
            this.mSilverButton = (base.GetChildByID(209583810u, true) as Button);
            this.mSilverButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnMedalButtonClick);
            this.mBronzeButton = (base.GetChildByID(209583811u, true) as Button);
            this.mBronzeButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnMedalButtonClick);
            // Each medal caption reads completed over total, for example "4/12".
            uint numPlatinumTotal = this.mChallengeTabModel.GetNumPlatinumTotal();
            uint numPlatinumCompleted = this.mChallengeTabModel.GetNumPlatinumCompleted();
            uint numGoldTotal = this.mChallengeTabModel.GetNumGoldTotal();
            uint numGoldCompleted = this.mChallengeTabModel.GetNumGoldCompleted();
            uint numSilverTotal = this.mChallengeTabModel.GetNumSilverTotal();
            uint numSilverCompleted = this.mChallengeTabModel.GetNumSilverCompleted();
            uint numBronzeTotal = this.mChallengeTabModel.GetNumBronzeTotal();
            uint numBronzeCompleted = this.mChallengeTabModel.GetNumBronzeCompleted();
            captionText = (base.GetChildByID(209579184u, true) as Text);
            captionText.Caption = numPlatinumCompleted + "/" + numPlatinumTotal;
            captionText = (base.GetChildByID(209579185u, true) as Text);
            captionText.Caption = numGoldCompleted + "/" + numGoldTotal;
            captionText = (base.GetChildByID(209579186u, true) as Text);
            captionText.Caption = numSilverCompleted + "/" + numSilverTotal;
            captionText = (base.GetChildByID(209579187u, true) as Text);
            captionText.Caption = numBronzeCompleted + "/" + numBronzeTotal;
            List<Guid> newChallenges = this.mChallengeTabModel.GetNewChallenges();
            this.mNewChallenges = new List<BadgeData>();
            // SetupBadgeData always returns true, so every new-challenge ID produces an entry.
            // Passing true forces the completed icon for each.
            for (int i = 0; i < newChallenges.Count; i++)
            {
                BadgeData item;
                if (this.SetupBadgeData(newChallenges[i], out item, true))
                {
                    this.mNewChallenges.Add(item);
                }
            }
            this.mInfoPanel = (base.GetChildByID(209578756u, true) as Window);
            this.mInfoPanelIcon = (base.GetChildByID(209578752u, true) as Window);
            this.mInfoPanelText = (base.GetChildByID(209578753u, true) as Text);
            this.mInfoPanelTitleText = (base.GetChildByID(221221296u, true) as Text);
            // With no new challenges, the icon and both scroll buttons are hidden and a localized
            // message is shown; the scroll handlers also check Count before moving.
            if (this.mNewChallenges.Count > 0)
            {
                // mCurrentNewChallengeIndex is still 0 at this point, matching this first entry.
                this.mInfoPanelIcon.SetImageThumbnail(this.mChallengeTabModel.GetCompleteIcon(this.mNewChallenges[0].mBadgeID), ThumbnailSize.Medium);
                this.mInfoPanelTitleText.Caption = this.mNewChallenges[0].mBadgeName;
                this.mInfoPanelText.Caption = this.mNewChallenges[0].mDescription;
            }
            else
            {
                this.mInfoPanelIcon.Visible = false;
                this.mInfoPanelTitleText.Caption = string.Empty;
                this.mInfoPanelText.Caption = ChallengesController.LocalizeString("Ui/Caption/InGameWall/BadgeWindow:NoNewChallenges", new object[0]);
                this.mScrollLeftButton.Visible = false;
                this.mScrollRightButton.Visible = false;
            }
            // Ten slots with consecutive IDs from RecentlyCompleted_MostRecent (209579088 to
            // 209579097), where slot j shows array element j. A slot whose element is missing or
            // Guid.Empty keeps the visibility it has in the layout.
            Guid[] recentlyCompletedChallenges = this.mChallengeTabModel.GetRecentlyCompletedChallenges();
            uint slotCount = 0u;
            if (recentlyCompletedChallenges != null)
            {
                slotCount = 0u;
                for (int j = 9; j >= 0; j--)
                {
                    Window recentWindow = base.GetChildByID(209579088u + (uint)j, true) as Window;
                    if (recentWindow != null && recentlyCompletedChallenges.Length > j && recentlyCompletedChallenges[j] != Guid.Empty)
                    {
                        recentWindow.Visible = true;
                        BadgeData badgeData;
                        // The return value is ignored, since SetupBadgeData always returns true.
                        this.SetupBadgeData(recentlyCompletedChallenges[j], out badgeData, true);
                        recentWindow.TooltipText = ChallengesController.SetupToolTipText(badgeData);
                        recentWindow.SetImageThumbnail(badgeData.mBadgeIconKey, ThumbnailSize.Medium);
                        // Replaces the tooltip set two lines up with the
                        // CreateRecentlyCompletedTooltip text, which reads completion data for the
                        // logged-in account.
                        recentWindow.TooltipText = this.CreateRecentlyCompletedTooltip(recentlyCompletedChallenges[j]);
                    }
                    slotCount += 1u;
                }
            }
            this.mBackButton = (base.GetChildByID(210177568u, true) as Button);
            this.mBackButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnBackButtonClick);
            this.mChallengeTable = (base.GetChildByID(210878608u, true) as TableContainer);
            if (this.mChallengeTable != null)
            {
                // Column clicks go to TableSortDelegate.
                this.mChallengeTable.Sortable = true;
                this.mChallengeTable.mSortDelegate = new TableContainer.SortDelegate(this.TableSortDelegate);
            }
            // Must be set before SetupSubCategoryFilterComboBox, which lists the cross categories
            // of mCurrentCategory.
            this.mCurrentCategory = ChallengesController.kFixedChallengeCategoryNames[0];
            this.mMainCategories = (base.GetChildByID(215106352u, true) as ComboBox);
            this.mMainCategories.SelectionChange += new UIEventHandler<UISelectionChangeEventArgs>(this.OnMainFilterTypeChanged);
            this.mCrossCategories = (base.GetChildByID(210177027u, true) as ComboBox);
            this.mCrossCategories.SelectionChange += new UIEventHandler<UISelectionChangeEventArgs>(this.OnSubFilterTypeChanged);
            this.SetupCategoryFilterComboBox();
            this.SetupSubCategoryFilterComboBox(false);
            // The table starts out showing category "All" crossed with "All".
            this.PopulateFilteredList(ChallengesController.kFixedChallengeCategoryNames[0]);
            this.PopulateChallengeTable();
            // The combo index equals the position of "All" in mCategoryIDs because the value list
            // was filled in that order.
            this.mMainCategories.CurrentSelection = (uint)this.mCategoryIDs.IndexOf(ChallengesController.kFixedChallengeCategoryNames[0]);
            this.mFriendsBadgeGrid = (base.GetChildByID(210968752u, true) as ItemGrid);
            this.mFriendsPrevBadgePageButton = (base.GetChildByID(210968754u, true) as Button);
            this.mFriendsNextBadgePageButton = (base.GetChildByID(210968753u, true) as Button);
            this.mFriendsPrevBadgePageButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnNavigationButtonClicked);
            this.mFriendsNextBadgePageButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnNavigationButtonClicked);
            // Only the own-profile path finishes setup here; the friend path finishes through
            // SwitchToFriendBadgeView.
            if (this.mNucleusID == this.mLoggedInNucleusID)
            {
                this.IsFinishedSetup = true;
            }
        }

        /// <summary>
        /// Tooltip for a recently completed slot. Completion data is fetched for the logged-in
        /// account and formatted as name, description and localized date. A household clause (type
        /// 1) or Sim clause (any other type except 2) follows after a space.
        /// </summary>
        private string CreateRecentlyCompletedTooltip(Guid id)
        {
            DateTime completionTime;
            uint completerType;
            string completerName;
            uint extraValue1;
            uint extraValue2;
            string description;
            string badgeName;
            long accountID = Accounts.GetID();
            Responder.Instance.ChallengesTabModel.GetCompletionData(accountID, id, out completionTime, out completerType, out completerName, out extraValue1, out extraValue2, out description, out badgeName);
            object[] dateArgs = new object[]
            {
                completionTime.Month,
                completionTime.Day,
                completionTime.Year.ToString()
            };
            string dateText = ChallengesController.LocalizeString("Ui/Caption/Global:MonthDayYear", dateArgs);
            if (completerType != 2u)
            {
                string completerKey;
                if (completerType == 1u)
                {
                    completerKey = "Ui/Tooltip/InGameWall/BadgeWindow:CompletedChallengeHousehold";
                }
                else
                {
                    completerKey = "Ui/Tooltip/InGameWall/BadgeWindow:CompletedChallengeSim";
                }
                string completerText = ChallengesController.LocalizeString(completerKey, new object[]
                {
                    completerName
                });
                return ChallengesController.LocalizeString("Ui/Tooltip/InGameWall/BadgeWindow:CompletedChallenge", new object[]
                {
                    badgeName,
                    description,
                    dateText
                }) + " " + completerText;
            }
            return ChallengesController.LocalizeString("Ui/Tooltip/InGameWall/BadgeWindow:CompletedChallenge", new object[]
            {
                badgeName,
                description,
                dateText
            });
        }

        /// <summary>
        /// Turns a string into hyphenated GUID form. It drops the first two characters, then
        /// inserts hyphens at 20, 16, 12 and 8, in descending order so each insert leaves the
        /// earlier positions unshifted. Example: "xx" followed by 0123456789abcdef0123456789abcdef
        /// becomes 01234567-89ab-cdef-0123-456789abcdef. An input shorter than 22 characters makes
        /// the first Insert throw.
        /// </summary>
        private string CreateValidStringGUID(string input)
        {
            string guid = input.Substring(2);
            guid = guid.Insert(20, "-");
            guid = guid.Insert(16, "-");
            guid = guid.Insert(12, "-");
            return guid.Insert(8, "-");
        }

        /// <summary>
        /// Builds a BadgeData for one ID from the model, judging completion for mNucleusID. It
        /// always returns true. Any exception from the model is swallowed, which leaves the fields
        /// set so far and the defaults for the rest.
        /// </summary>
        private bool SetupBadgeData(Guid badgeID, out BadgeData data, bool forceCompletedIcon)
        {
            data = new BadgeData();
            data.mBadgeID = badgeID;
            try
            {
                data.mCategories = this.mChallengeTabModel.GetCategoriesForID(badgeID);
                data.mBadgeName = this.mChallengeTabModel.GetBadgeNameForID(badgeID);
                data.mDescription = this.mChallengeTabModel.GetBadgeDescriptionForID(badgeID);
                data.mXRPoints = this.mChallengeTabModel.GetXRPointsForID(badgeID);
                data.mMedalType = this.mChallengeTabModel.GetMedalTypeForID(badgeID);
                DateTime completionTime;
                uint completerType;
                string completerName;
                uint extraValue1;
                uint extraValue2;
                string description;
                string badgeName;
                this.mChallengeTabModel.GetCompletionData(this.mNucleusID, badgeID, out completionTime, out completerType, out completerName, out extraValue1, out extraValue2, out description, out badgeName);
                // A returned completer name means completed: the date text, completer and
                // completed icon are filled in. Otherwise those fields are cleared and the
                // incomplete icon is used.
                if (completerName != string.Empty)
                {
                    data.mCompletionTimestamp = completionTime;
                    data.mCompletionDateTime = ChallengesController.LocalizeString("Ui/Caption/Global:MonthDayYear", new object[]
                    {
                        completionTime.Month,
                        completionTime.Day,
                        completionTime.Year.ToString()
                    });
                    data.mCompletersName = completerName;
                    data.mCompleterType = (int)completerType;
                    data.mBadgeIconKey = this.mChallengeTabModel.GetCompleteIcon(badgeID);
                }
                else
                {
                    // Timestamp for incomplete badges, distinct from the field's initial value so
                    // the two cases can be told apart.
                    data.mCompletionTimestamp = new DateTime(2, 2, 2);
                    data.mCompletionDateTime = string.Empty;
                    data.mCompletersName = string.Empty;
                    data.mCompleterType = 0;
                    data.mBadgeIconKey = this.mChallengeTabModel.GetIncompleteIcon(badgeID);
                }
                // Overrides the icon choice made above. Init uses this for new and recently
                // completed challenges.
                if (forceCompletedIcon)
                {
                    data.mBadgeIconKey = this.mChallengeTabModel.GetCompleteIcon(badgeID);
                }
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the main filter from the model's category list, in list order, so a combo index
        /// equals an index in mCategoryIDs. Entries other than "All" read name(completed/total)
        /// with the localized name trimmed; "All" reads name(total). Examples: "(3/10)" versus
        /// "(120)".
        /// </summary>
        private void SetupCategoryFilterComboBox()
        {
            string allCategory = ChallengesController.kFixedChallengeCategoryNames[0];
            this.mCategoryIDs = this.mChallengeTabModel.GetCategoryList();
            this.mMainCategories.ValueList.Clear();
            int numCompleted;
            int numTotal;
            foreach (string categoryID in this.mCategoryIDs)
            {
                if (categoryID != allCategory)
                {
                    this.mChallengeTabModel.GetCategoryCompleteTotal(categoryID, out numCompleted, out numTotal);
                    string caption = ChallengesController.LocalizeString("Gameplay/Challenges/Categories:" + categoryID, new object[0]).Trim() + "(" + numCompleted.ToString() + "/" + numTotal.ToString() + ")";
                    this.mMainCategories.ValueList.Add(caption, categoryID);
                }
                else
                {
                    this.mChallengeTabModel.GetCategoryCompleteTotal(categoryID, out numCompleted, out numTotal);
                    string allCaption = ChallengesController.LocalizeString("Gameplay/Challenges/Categories:" + categoryID, new object[0]) + "(" + numTotal.ToString() + ")";
                    this.mMainCategories.ValueList.Add(allCaption, categoryID);
                }
            }
        }

        /// <summary>
        /// Rebuilds the cross-category filter for mCurrentCategory, in mCrossCategoryIDs order.
        /// Other categories show cross counts from GetCrossCategoryNumbers, the entry equal to the
        /// current category shows that category's own counts, and any "All" entry shows only the
        /// total. The selection index comes from mCategoryIDs: "Complete" when isCompleteView is
        /// true, "All" otherwise.
        /// </summary>
        private void SetupSubCategoryFilterComboBox(bool isCompleteView)
        {
            string allCategory = ChallengesController.kFixedChallengeCategoryNames[0];
            this.mCrossCategoryIDs = this.mChallengeTabModel.GetCrossCategoryList(this.mCurrentCategory);
            this.mCrossCategories.ValueList.Clear();
            int numCompleted;
            int numTotal;
            foreach (string categoryID in this.mCrossCategoryIDs)
            {
                if (this.mCurrentCategory != categoryID)
                {
                    if (categoryID != allCategory)
                    {
                        this.mChallengeTabModel.GetCrossCategoryNumbers(this.mCurrentCategory, categoryID, out numCompleted, out numTotal);
                        string caption = ChallengesController.LocalizeString("Gameplay/Challenges/Categories:" + categoryID, new object[0]) + "(" + numCompleted.ToString() + "/" + numTotal.ToString() + ")";
                        this.mCrossCategories.ValueList.Add(caption, categoryID);
                    }
                    else
                    {
                        this.mChallengeTabModel.GetCrossCategoryNumbers(this.mCurrentCategory, categoryID, out numCompleted, out numTotal);
                        string allCaption = ChallengesController.LocalizeString("Gameplay/Challenges/Categories:" + categoryID, new object[0]) + "(" + numTotal.ToString() + ")";
                        this.mCrossCategories.ValueList.Add(allCaption, categoryID);
                    }
                }
                else if (categoryID != allCategory)
                {
                    this.mChallengeTabModel.GetCategoryCompleteTotal(categoryID, out numCompleted, out numTotal);
                    string ownCaption = ChallengesController.LocalizeString("Gameplay/Challenges/Categories:" + categoryID, new object[0]) + "(" + numCompleted.ToString() + "/" + numTotal.ToString() + ")";
                    this.mCrossCategories.ValueList.Add(ownCaption, categoryID);
                }
                else
                {
                    this.mChallengeTabModel.GetCategoryCompleteTotal(categoryID, out numCompleted, out numTotal);
                    string ownAllCaption = ChallengesController.LocalizeString("Gameplay/Challenges/Categories:" + categoryID, new object[0]) + "(" + numTotal.ToString() + ")";
                    this.mCrossCategories.ValueList.Add(ownAllCaption, categoryID);
                }
            }
            if (isCompleteView)
            {
                this.mCrossCategories.CurrentSelection = (uint)this.mCategoryIDs.IndexOf(ChallengesController.kFixedChallengeCategoryNames[5]);
                return;
            }
            this.mCrossCategories.CurrentSelection = (uint)this.mCategoryIDs.IndexOf(ChallengesController.kFixedChallengeCategoryNames[0]);
        }

        /// <summary>
        /// The setter fires mFinishedSetupCallback only on a change from false to true. Setting
        /// true while already true, or setting false, never calls it. Each false-then-true pair, as
        /// in SetupFriendsView, fires it once more.
        /// </summary>
        public bool IsFinishedSetup
        {
            get
            {
                return this.mIsFinishedSetup;
            }
            set
            {
                if (!this.mIsFinishedSetup)
                {
                    if (value)
                    {
                        this.mFinishedSetupCallback();
                    }
                }
                this.mIsFinishedSetup = value;
            }
        }

        /// <summary>
        /// Enters the category view for "Complete", with the table listing Complete crossed with
        /// All. When already in the category view, it only refreshes the avatar.
        /// </summary>
        public void ShowCategoryViewComplete()
        {
            this.UpdateAvatarIcon();
            if (this.mCurrentTabState != ChallengesController.TabState.InCategoryView)
            {
                try
                {
                    this.mCurrentTabState = ChallengesController.TabState.InCategoryView;
                    this.mCurrentCategory = ChallengesController.kFixedChallengeCategoryNames[5];
                    this.mCategoryViewWindow.Visible = true;
                    this.mStandardViewWindow.Visible = false;
                    this.mFriendsBadgeViewWindow.Visible = false;
                    this.SetupTextLabels();
                    this.SetupSubCategoryFilterComboBox(false);
                    this.PopulateFilteredList(ChallengesController.kFixedChallengeCategoryNames[0]);
                    this.PopulateChallengeTable();
                    // Makes the main combo show "Complete"; its combo index equals its position in
                    // mCategoryIDs.
                    this.mMainCategories.CurrentSelection = (uint)this.mCategoryIDs.IndexOf(ChallengesController.kFixedChallengeCategoryNames[5]);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Same as SwitchToCategoryView, which refreshes the avatar a second time.
        /// </summary>
        public void ShowCategoryView(string categoryToDisplay)
        {
            this.UpdateAvatarIcon();
            this.SwitchToCategoryView(categoryToDisplay);
        }

        /// <summary>
        /// Shows the standard view unless it is already showing; the avatar is refreshed either
        /// way.
        /// </summary>
        public void SwitchToStandardView()
        {
            this.UpdateAvatarIcon();
            if (this.mCurrentTabState != ChallengesController.TabState.InStandardView)
            {
                try
                {
                    this.mCurrentTabState = ChallengesController.TabState.InStandardView;
                    this.mStandardViewWindow.Visible = true;
                    this.mCategoryViewWindow.Visible = false;
                    this.mFriendsBadgeViewWindow.Visible = false;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Records the friend and shows the friend view if it is not already showing. It then sets
        /// the avatar to the friend's image, fills the recent badge slots and loads page 0 of the
        /// friend grid.
        /// </summary>
        public void SwitchToFriendBadgeView(long friendNucleusID)
        {
            this.UpdateAvatarIcon();
            this.mFriendNucleusID = friendNucleusID;
            if (this.mCurrentTabState != ChallengesController.TabState.InFriendView)
            {
                try
                {
                    this.mCurrentTabState = ChallengesController.TabState.InFriendView;
                    this.mStandardViewWindow.Visible = false;
                    this.mCategoryViewWindow.Visible = false;
                    this.mFriendsBadgeViewWindow.Visible = true;
                }
                catch (Exception)
                {
                }
            }
            // Replaces the avatar image UpdateAvatarIcon just set; the friend's image key is
            // passed straight to SetImageThumbnail.
            Window avatarWindow = base.GetChildByID(209578816u, true) as Window;
            if (avatarWindow != null)
            {
                Sims3.SimIFace.ResourceKey profileImage = Profile.GetProfileImage(this.mFriendNucleusID);
                avatarWindow.SetImageThumbnail(profileImage, ThumbnailSize.Medium);
            }
            // The recent-badge slots are taken as children of this window, by index rather than by
            // ID.
            Window recentParent = base.GetChildByID(209579088u, true) as Window;
            uint childIndex = 0u;
            // Earned badge indices 0–9 of the friend; each ID string has to parse as a Guid.
            Guid[] earnedBadgeIDs = new Guid[10];
            for (uint badgeIndex = 0u; badgeIndex < 10u; badgeIndex += 1u)
            {
                earnedBadgeIDs[badgeIndex] = new Guid(Profile.GetEarnedBadgeID(this.mFriendNucleusID, badgeIndex));
            }
            if (earnedBadgeIDs != null)
            {
                childIndex = 0u;
                // Walks badges from 9 down to 0 while the child index counts up, so child 0 shows
                // badge 9 and child 9 shows badge 0. It stops at the first missing child.
                for (int i = 9; i >= 0; i--)
                {
                    Window badgeWindow = recentParent.GetChildByIndex(childIndex) as Window;
                    if (badgeWindow == null)
                    {
                        break;
                    }
                    if (badgeWindow != null && earnedBadgeIDs.Length > i && earnedBadgeIDs[i] != Guid.Empty)
                    {
                        badgeWindow.Visible = true;
                        BadgeData badgeData;
                        // The icon is not forced here, and completion is looked up for mNucleusID
                        // rather than the friend.
                        this.SetupBadgeData(earnedBadgeIDs[i], out badgeData, false);
                        badgeWindow.TooltipText = ChallengesController.SetupToolTipText(badgeData);
                        badgeWindow.SetImageThumbnail(badgeData.mBadgeIconKey, ThumbnailSize.Medium);
                    }
                    childIndex += 1u;
                }
            }
            // Loads target page 0. Because mCurrentFriendsBadgePage starts at -1, the first call
            // loads; a later call with page 0 skips the reload.
            this.SetupFriendsView(0, friendNucleusID);
        }

        /// <summary>
        /// Resets the avatar image from mNucleusID, the shown profile; every view switch calls it.
        /// </summary>
        public void UpdateAvatarIcon()
        {
            Window avatarWindow = base.GetChildByID(209578816u, true) as Window;
            if (avatarWindow != null)
            {
                ImageDrawable imageDrawable = avatarWindow.Drawable as ImageDrawable;
                if (imageDrawable != null)
                {
                    Sims3.SimIFace.ResourceKey profileImage = Profile.GetProfileImage(this.mNucleusID);
                    Sims3.SimIFace.ResourceKey imageKey = new Sims3.SimIFace.ResourceKey(profileImage.InstanceId, 3692018064u, 0u);
                    Sims3.SimIFace.ThumbnailKey thumbnailKey = new Sims3.SimIFace.ThumbnailKey(imageKey, ThumbnailSize.Medium);
                    imageDrawable.Image = UIManager.GetThumbnailImage(thumbnailKey);
                }
            }
        }

        /// <summary>
        /// True when the shown profile is not the logged-in account, as with the override
        /// constructor.
        /// </summary>
        private bool IsShowingFriend()
        {
            return this.mNucleusID != this.mLoggedInNucleusID;
        }

        /// <summary>
        /// Refills mFilteredList with one BadgeData for each ID the model returns for
        /// mCurrentCategory paired with crossCategory. A null ID list leaves it empty.
        /// </summary>
        private void PopulateFilteredList(string crossCategory)
        {
            this.mFilteredList.Clear();
            List<Guid> idCrossList = this.mChallengeTabModel.GetIDCrossList(this.mCurrentCategory, crossCategory);
            if (idCrossList != null)
            {
                foreach (Guid badgeID in idCrossList)
                {
                    BadgeData item;
                    if (this.SetupBadgeData(badgeID, out item, false))
                    {
                        this.mFilteredList.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Empties the table and starts filling it from mFilteredList; each item reaches
        /// PopulateChallengeTableCallback as its context.
        /// </summary>
        private void PopulateChallengeTable()
        {
            this.mChallengeTable.Clear();
            this.mChallengeTable.Flush();
            if (this.mFilteredList != null)
            {
                TableContainer.TablePopulateCallback callback = new TableContainer.TablePopulateCallback(this.PopulateChallengeTableCallback);
                this.mChallengeTable.BeginPopulating(callback, this.mFilteredList, 100);
            }
        }

        /// <summary>
        /// Switches to the category view for one category and rebuilds the heading, the sub-filter
        /// and the table (crossed with "All"). While already in the category view it only refreshes
        /// the avatar, so another category has to be chosen through the combo handlers.
        /// </summary>
        private void SwitchToCategoryView(string category)
        {
            this.UpdateAvatarIcon();
            if (this.mCurrentTabState != ChallengesController.TabState.InCategoryView)
            {
                try
                {
                    this.mCurrentTabState = ChallengesController.TabState.InCategoryView;
                    this.mCurrentCategory = category;
                    this.mCategoryViewWindow.Visible = true;
                    this.mStandardViewWindow.Visible = false;
                    this.mFriendsBadgeViewWindow.Visible = false;
                    this.SetupTextLabels();
                    this.SetupSubCategoryFilterComboBox(false);
                    this.PopulateFilteredList(ChallengesController.kFixedChallengeCategoryNames[0]);
                    this.PopulateChallengeTable();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns false only when the context is not a BadgeData. When the row controller throws,
        /// the row is not added, yet true is still returned.
        /// </summary>
        private bool PopulateChallengeTableCallback(TableContainer table, TableRow newRow, object context)
        {
            BadgeData challengeData = context as BadgeData;
            if (challengeData != null)
            {
                try
                {
                    newRow.RowController = new ChallengesController.ChallengeDataRowController(newRow, this.mChallengeTable, challengeData);
                    table.AddRow(newRow);
                }
                catch (Exception)
                {
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// For each badge, loads item piece export 3 from itemKey and tags the grid item with the
        /// BadgeData, which ChangePageForFriendsBadgeView reads back through mTag. Null items add
        /// nothing but still return true.
        /// </summary>
        private bool PopulateFriendItemGridCallback(ItemGrid grid, object current, Sims3.SimIFace.ResourceKey itemKey, object context)
        {
            if (current != null)
            {
                BadgeData badgeData = current as BadgeData;
                Window window = UIManager.LoadLayout(itemKey).GetWindowByExportID(3) as Window;
                window.SetImageThumbnail(badgeData.mBadgeIconKey, ThumbnailSize.Medium);
                window.TooltipText = ChallengesController.SetupFriendToolTipText(badgeData, this.mFriendNucleusID);
                window.Visible = true;
                ItemGridCellItem value = new ItemGridCellItem(window, badgeData);
                grid.AddItem(value);
                window.Invalidate();
            }
            return true;
        }

        private void ResetupFriendsView()
        {
            this.SetupFriendsView(0, this.mFriendNucleusID);
        }

        /// <summary>
        /// Reloads the friend's progress and requests the badge data, but only in the friend view
        /// and only when targetPage differs from the current page. The navigation buttons are
        /// disabled here and re-enabled in FillInFriendBadgeGrid. Because IsFinishedSetup goes
        /// false and then true, the finished callback fires on every call.
        /// </summary>
        private bool SetupFriendsView(int targetPage, long friendNucleusID)
        {
            this.IsFinishedSetup = false;
            this.mFriendsPrevBadgePageButton.Enabled = false;
            this.mFriendsNextBadgePageButton.Enabled = false;
            if (this.mCurrentTabState == ChallengesController.TabState.InFriendView && this.mCurrentFriendsBadgePage != targetPage)
            {
                this.mFriendNucleusID = friendNucleusID;
                this.mTotalBadges = Profile.GetTotalNumberOfEarnedBadges(this.mFriendNucleusID);
                this.mCurrentFriendsBadgePage = targetPage;
                // Example: page 1 spans badge 25 up to 50, clamped to the total, so with 40 earned
                // it spans 25 to 40.
                uint firstBadge = ChallengesController.kNumFriendsBadgesPerPage * (uint)targetPage;
                uint lastBadge = firstBadge + ChallengesController.kNumFriendsBadgesPerPage;
                if (lastBadge > this.mTotalBadges)
                {
                    lastBadge = this.mTotalBadges;
                }
                this.mLocalFill = (base.GetChildByID(209578177u, true) as FillBarController);
                float numChallenges = (float)this.mChallengeTabModel.GetNumChallenges();
                // The friend's earned count over all challenges as a truncated percentage: 30 of
                // 120 gives 25.
                int fillValue = (int)((float)this.mTotalBadges / numChallenges * 100f);
                this.mLocalFill.Invalidate();
                this.mLocalFill.Initialize(0f, 100f, fillValue);
                Text progressText = base.GetChildByID(209578176u, true) as Text;
                progressText.Caption = ChallengesController.LocalizeString("Ui/Caption/InGameWall/BadgeWindow:XYChallengesCompleted", new object[]
                {
                    this.mTotalBadges,
                    (int)numChallenges
                });
                // Requests 25 earned badges from offset 0 for mNucleusID; the reply arrives in
                // FillInFriendBadgeGrid.
                Responder.Instance.ConnectedDialogModel.RequestEarnedBadges(this.mNucleusID, 0u, 25u, new FunctionWithParam(this.FillInFriendBadgeGrid));
            }
            this.IsFinishedSetup = true;
            return true;
        }

        /// <summary>
        /// Rebuilds the friend grid from the earned badges Profile reports for mFriendNucleusID.
        /// Each icon key passes through WaitForDownload before the ID, name and description are
        /// read. The navigation buttons are then enabled according to the page.
        /// </summary>
        private void FillInFriendBadgeGrid(object param)
        {
            Sims3.SimIFace.ResourceKey layoutKey = Sims3.SimIFace.ResourceKey.CreateUILayoutKey("InGameWallPieces", 0u);
            this.mFriendsBadgeGrid.Clear();
            List<BadgeData> badges = new List<BadgeData>();
            for (uint badgeIndex = 0u, badgeCount = Profile.GetNumberOfEarnedBadges(this.mFriendNucleusID); badgeIndex < badgeCount; badgeIndex += 1u)
            {
                BadgeData badgeData = new BadgeData();
                badgeData.mBadgeIconKey = Profile.GetEarnedBadgeImageKey(this.mFriendNucleusID, badgeIndex);
                OnlineFeatures.WaitForDownload(badgeData.mBadgeIconKey.InstanceId);
                string earnedBadgeID = Profile.GetEarnedBadgeID(this.mFriendNucleusID, badgeIndex);
                badgeData.mBadgeID = new Guid(earnedBadgeID);
                badgeData.mBadgeName = Accounts.GetBadgeName(earnedBadgeID);
                badgeData.mDescription = Profile.GetEarnedBadgeDescription(this.mFriendNucleusID, badgeIndex, badgeData.mBadgeID);
                badges.Add(badgeData);
            }
            this.mFriendsBadgeGrid.BeginPopulating(new ItemGridPopulateCallback(this.PopulateFriendItemGridCallback), badges, -1, layoutKey, null);
            this.mFriendsBadgeGrid.Invalidate();
            this.mFriendsPrevBadgePageButton.Enabled = true;
            this.mFriendsNextBadgePageButton.Enabled = true;
            // Prev is disabled on page 0, and next is disabled when the total is at most
            // (page+1)×25. Example with 60 badges: on page 1, 60 ≤ 50 is false, so next stays on;
            // on page 2, 60 ≤ 75, so next goes off.
            if (this.mCurrentFriendsBadgePage == 0)
            {
                this.mFriendsPrevBadgePageButton.Enabled = false;
            }
            if ((long)this.mTotalBadges <= (this.mCurrentFriendsBadgePage + 1) * (long)ChallengesController.kNumFriendsBadgesPerPage)
            {
                this.mFriendsNextBadgePageButton.Enabled = false;
            }
        }

        /// <summary>
        /// Refills the existing grid cells in place for targetPage without a new request. Cell k
        /// shows badge page×25+k, and cells past the earned count are hidden with their data
        /// blanked. The grid must already hold at least 25 items.
        /// </summary>
        private void ChangePageForFriendsBadgeView(int targetPage, long friendNucleusID)
        {
            uint badgeCount = Profile.GetNumberOfEarnedBadges(this.mFriendNucleusID);
            if (this.mCurrentTabState == ChallengesController.TabState.InFriendView && this.mCurrentFriendsBadgePage != targetPage)
            {
                this.mCurrentFriendsBadgePage = targetPage;
                uint badgeIndex = ChallengesController.kNumFriendsBadgesPerPage * (uint)targetPage;
                uint endIndex = badgeIndex + ChallengesController.kNumFriendsBadgesPerPage;
                while (badgeIndex < endIndex)
                {
                    // Relative index, badgeIndex − 25×page, which always falls in 0–24.
                    ItemGridCellItem itemGridCellItem = this.mFriendsBadgeGrid.Items[(int)((long)badgeIndex - (long)ChallengesController.kNumFriendsBadgesPerPage * targetPage)];
                    if (badgeIndex < badgeCount)
                    {
                        BadgeData badgeData = itemGridCellItem.mTag as BadgeData;
                        badgeData.mBadgeIconKey = Profile.GetEarnedBadgeImageKey(this.mFriendNucleusID, badgeIndex);
                        string earnedBadgeID = Profile.GetEarnedBadgeID(this.mFriendNucleusID, badgeIndex);
                        badgeData.mBadgeName = Accounts.GetBadgeName(earnedBadgeID);
                        badgeData.mDescription = Profile.GetEarnedBadgeDescription(this.mFriendNucleusID, badgeIndex, badgeData.mBadgeID);
                        Window badgeWindow = itemGridCellItem.mWin as Window;
                        badgeWindow.SetImageThumbnail(badgeData.mBadgeIconKey, ThumbnailSize.Medium);
                        badgeWindow.TooltipText = ChallengesController.SetupFriendToolTipText(badgeData, friendNucleusID);
                        badgeWindow.Invalidate();
                        badgeWindow.Visible = true;
                        itemGridCellItem.mTag = badgeData;
                    }
                    else
                    {
                        BadgeData badgeData = itemGridCellItem.mTag as BadgeData;
                        badgeData.mBadgeIconKey = Sims3.SimIFace.ResourceKey.kInvalidResourceKey;
                        badgeData.mBadgeName = string.Empty;
                        badgeData.mDescription = string.Empty;
                        itemGridCellItem.mTag = badgeData;
                        itemGridCellItem.mWin.Visible = false;
                    }
                    badgeIndex += 1u;
                }
                this.mFriendsPrevBadgePageButton.Enabled = true;
                this.mFriendsNextBadgePageButton.Enabled = true;
                if (this.mCurrentFriendsBadgePage == 0)
                {
                    this.mFriendsPrevBadgePageButton.Enabled = false;
                }
                // Example: with 60 badges, page 2 spans 50–74, so cells 0–9 are filled and 10–24
                // hidden, and since 60 ≤ 75, next is disabled.
                if (badgeCount <= endIndex)
                {
                    this.mFriendsNextBadgePageButton.Enabled = false;
                }
            }
            this.mFriendsBadgeGrid.Invalidate();
        }

        /// <summary>
        /// Calls the avatar callback only while the friend view is showing.
        /// </summary>
        private void OnAvatarButtonClicked(WindowBase sender, UIMouseEventArgs evertArgs)
        {
            if (this.mCurrentTabState == ChallengesController.TabState.InFriendView)
            {
                this.mIGWCallbackForAvatarClicked();
            }
        }

        private void OnBackButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            this.SwitchToStandardView();
        }

        /// <summary>
        /// CommandID is the button's index into mCategoryNames, set in Init.
        /// </summary>
        private void OnItemGridCategoryClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            this.SwitchToCategoryView(this.mCategoryNames[(int)eventArgs.ButtonCommandID]);
        }

        /// <summary>
        /// The Prev button (210968754) decrements the page and any other sender increments it. The
        /// page changes before the request, so FillInFriendBadgeGrid sets the buttons for the new
        /// page. The offset is page×25, so page 2 requests from 50.
        /// </summary>
        private void OnNavigationButtonClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Profile.GetNumberOfEarnedBadges(this.mFriendNucleusID);
            if (sender.ID == 210968754u)
            {
                this.mCurrentFriendsBadgePage--;
            }
            else
            {
                this.mCurrentFriendsBadgePage++;
            }
            Responder.Instance.ConnectedDialogModel.RequestEarnedBadges(this.mNucleusID, (uint)this.mCurrentFriendsBadgePage * ChallengesController.kNumFriendsBadgesPerPage, 25u, new FunctionWithParam(this.FillInFriendBadgeGrid));
        }

        /// <summary>
        /// The medal buttons map to the fixed category names Platinum, Gold, Silver and Bronze
        /// (indices 1–4).
        /// </summary>
        private void OnMedalButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (eventArgs.ButtonID == 209583808u)
            {
                this.SwitchToCategoryView(ChallengesController.kFixedChallengeCategoryNames[1]);
                return;
            }
            if (eventArgs.ButtonID == 209583809u)
            {
                this.SwitchToCategoryView(ChallengesController.kFixedChallengeCategoryNames[2]);
                return;
            }
            if (eventArgs.ButtonID == 209583810u)
            {
                this.SwitchToCategoryView(ChallengesController.kFixedChallengeCategoryNames[3]);
                return;
            }
            if (eventArgs.ButtonID == 209583811u)
            {
                this.SwitchToCategoryView(ChallengesController.kFixedChallengeCategoryNames[4]);
            }
        }

        /// <summary>
        /// Goes to the "All" category unless the category view is already showing.
        /// </summary>
        private void OnProgressionClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (this.mCurrentTabState != ChallengesController.TabState.InCategoryView)
            {
                this.SwitchToCategoryView(ChallengesController.kFixedChallengeCategoryNames[0]);
            }
        }

        /// <summary>
        /// Wraps around: with 3 entries, index 0 moves to 2.
        /// </summary>
        private void OnScrollLeftButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (this.mNewChallenges.Count > 0)
            {
                this.mCurrentNewChallengeIndex--;
                if (this.mCurrentNewChallengeIndex < 0)
                {
                    this.mCurrentNewChallengeIndex = this.mNewChallenges.Count - 1;
                }
                this.SetupNewChallengeInfoPanel();
            }
        }

        /// <summary>
        /// Wraps around: with 3 entries, index 2 moves to 0.
        /// </summary>
        private void OnScrollRightButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (this.mNewChallenges.Count > 0)
            {
                this.mCurrentNewChallengeIndex++;
                if (this.mCurrentNewChallengeIndex > this.mNewChallenges.Count - 1)
                {
                    this.mCurrentNewChallengeIndex = 0;
                }
                this.SetupNewChallengeInfoPanel();
            }
        }

        /// <summary>
        /// NewIndex is a position in mCategoryIDs, valid because the value list was filled in that
        /// order. The sub-filter is rebuilt for the new category and the table is reset to cross
        /// category "All".
        /// </summary>
        private void OnMainFilterTypeChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            int index = (int)eventArgs.NewIndex;
            this.mCurrentCategory = this.mCategoryIDs[index];
            this.SetupSubCategoryFilterComboBox(false);
            this.mFilteredList.Clear();
            this.PopulateFilteredList(ChallengesController.kFixedChallengeCategoryNames[0]);
            this.PopulateChallengeTable();
        }

        private void OnSubFilterTypeChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            int index = (int)eventArgs.NewIndex;
            // NewIndex indexes mCrossCategoryIDs, which was filled in the same order as the
            // sub-filter's values.
            string crossCategory = this.mCrossCategoryIDs[index];
            this.mFilteredList.Clear();
            this.PopulateFilteredList(crossCategory);
            this.PopulateChallengeTable();
        }

        /// <summary>
        /// Column 0 holds the icon cells and column 1 the description cells, and each cell
        /// controller has its own CompareTo.
        /// </summary>
        private void TableSortDelegate(int column)
        {
            this.mChallengeTable.Sort(column);
        }

        /// <summary>
        /// A completed badge (non-empty completer name) gets the completed text with name,
        /// description and stored date, plus a household or Sim clause unless the type is 2. Any
        /// other badge gets the to-complete text with name and description only.
        /// </summary>
        public static string SetupToolTipText(BadgeData data)
        {
            if (data.mCompletersName != null && data.mCompletersName != string.Empty)
            {
                if (data.mCompleterType != 2)
                {
                    string key;
                    if (data.mCompleterType == 1)
                    {
                        key = "Ui/Tooltip/InGameWall/BadgeWindow:CompletedChallengeHousehold";
                    }
                    else
                    {
                        key = "Ui/Tooltip/InGameWall/BadgeWindow:CompletedChallengeSim";
                    }
                    string completerClause = ChallengesController.LocalizeString(key, new object[]
                    {
                        data.mCompletersName
                    });
                    // Adding the char ' ' puts a single space between the main text and the
                    // completer clause.
                    return ChallengesController.LocalizeString("Ui/Tooltip/InGameWall/BadgeWindow:CompletedChallenge", new object[]
                    {
                        data.mBadgeName,
                        data.mDescription,
                        data.mCompletionDateTime
                    }) + ' ' + completerClause;
                }
                return ChallengesController.LocalizeString("Ui/Tooltip/InGameWall/BadgeWindow:CompletedChallenge", new object[]
                {
                    data.mBadgeName,
                    data.mDescription,
                    data.mCompletionDateTime
                });
            }
            return ChallengesController.LocalizeString("Ui/Tooltip/InGameWall/BadgeWindow:ToCompleteChallenge", new object[]
            {
                data.mBadgeName,
                data.mDescription
            });
        }

        /// <summary>
        /// Finds the badge's position among the friend's earned badges by Guid to read its packed
        /// earned date; when the badge is not found the date text is empty. The badge name and
        /// description are passed through LocalizeString as keys, and no completer clause is added.
        /// </summary>
        public static string SetupFriendToolTipText(BadgeData data, long friendNucleusID)
        {
            string key = "Ui/Tooltip/InGameWall/BadgeWindow:CompletedChallenge";
            uint numberOfEarnedBadges = Profile.GetNumberOfEarnedBadges(friendNucleusID);
            Guid guid = Guid.Empty;
            uint badgeIndex;
            bool found = false;
            for (badgeIndex = 0u; badgeIndex < numberOfEarnedBadges; badgeIndex += 1u)
            {
                guid = new Guid(Profile.GetEarnedBadgeID(friendNucleusID, badgeIndex));
                if (guid == data.mBadgeID)
                {
                    found = true;
                    break;
                }
            }
            string dateText = string.Empty;
            if (found)
            {
                // badgeIndex still holds the position where the search loop stopped.
                uint earnedBadgeEarnedDate = Profile.GetEarnedBadgeEarnedDate(friendNucleusID, badgeIndex);
                // Example: packed 0x576000 gives day (0x6000 >> 11) = 12, month (0x70000 >> 16) =
                // 7 and year (0x500000 >> 20) = 5.
                uint day = (earnedBadgeEarnedDate & ChallengesController.CRTIME_DAY_MASK) >> ChallengesController.CRTIME_DAY_SHIFT;
                uint month = (earnedBadgeEarnedDate & ChallengesController.CRTIME_MON_MASK) >> ChallengesController.CRTIME_MON_SHIFT;
                uint year = (earnedBadgeEarnedDate & ChallengesController.CRTIME_YEAR_MASK) >> ChallengesController.CRTIME_YEAR_SHIFT;
                dateText = ChallengesController.LocalizeString("Ui/Caption/Global:MonthDayYear", new object[]
                {
                    month,
                    day,
                    year.ToString()
                });
            }
            Profile.GetProfileName(friendNucleusID);
            string badgeName = ChallengesController.LocalizeString(data.mBadgeName, new object[0]);
            string description = ChallengesController.LocalizeString(data.mDescription, new object[0]);
            return ChallengesController.LocalizeString(key, new object[]
            {
                badgeName,
                description,
                dateText
            });
        }

        /// <summary>
        /// Maps a medal value to a localized heading key: 0 and 1 give bronze, 2 silver, 3 gold and
        /// 4 platinum. Any other value leaves the key empty.
        /// </summary>
        private static string GetMedalStringFromValue(int medalValue)
        {
            string key = string.Empty;
            switch (medalValue)
            {
                case 0:
                case 1:
                    key = "Ui/Caption/InGameWall/BadgeWindow:BronzeBadges";
                    break;
                case 2:
                    key = "Ui/Caption/InGameWall/BadgeWindow:SilverBadges";
                    break;
                case 3:
                    key = "Ui/Caption/InGameWall/BadgeWindow:GoldBadges";
                    break;
                case 4:
                    key = "Ui/Caption/InGameWall/BadgeWindow:PlatinumBadges";
                    break;
            }
            return ChallengesController.LocalizeString(key, new object[0]);
        }

        /// <summary>
        /// Shows entry mCurrentNewChallengeIndex of mNewChallenges. Callers keep the index in range
        /// and call this only when the list is non-empty. The icon is updated only when its
        /// drawable is an ImageDrawable.
        /// </summary>
        private void SetupNewChallengeInfoPanel()
        {
            ImageDrawable imageDrawable = this.mInfoPanelIcon.Drawable as ImageDrawable;
            if (imageDrawable != null)
            {
                this.mInfoPanelIcon.SetImageThumbnail(this.mNewChallenges[this.mCurrentNewChallengeIndex].mBadgeIconKey, ThumbnailSize.Medium);
                this.mInfoPanelIcon.Invalidate();
            }
            this.mInfoPanelTitleText.Caption = this.mNewChallenges[this.mCurrentNewChallengeIndex].mBadgeName;
            this.mInfoPanelText.Caption = this.mNewChallenges[this.mCurrentNewChallengeIndex].mDescription;
        }

        /// <summary>
        /// Sets the category heading (ProgressMeter_CategoryName) to the localized name of
        /// mCurrentCategory.
        /// </summary>
        private void SetupTextLabels()
        {
            Text categoryHeading = base.GetChildByID(210177024u, true) as Text;
            categoryHeading.Caption = ChallengesController.LocalizeString("Gameplay/Challenges/Categories:" + this.mCurrentCategory.ToString(), new object[0]);
        }
    }
}
