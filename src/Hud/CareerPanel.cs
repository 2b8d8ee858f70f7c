/*
 * Drives the HUD career panel, which shows a sim's job or school details, performance bars and
 * factors, an afterschool activity, past careers and degree progress, with one tab for each of
 * these. The static Load builds the layout, and Init finds the child controls, wires the tab
 * buttons and subscribes to the HUD model's events. Model events and tab clicks call SetupButtons
 * to choose which tabs show and which category is active, then UpdateFromPanelCategory to hand off
 * to one of the Fill methods. While a regular job or school view is open, Update runs on every
 * game minute. ShouldShowTooltip and CreateTooltip build hover text from the same occupation data.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI.CAS;
using Sims3.UI;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
namespace Sims3.UI.Hud
{
    /// <summary>
    /// Only one panel is live at a time: Init stores it in sInstance, and Dispose and Unload clear
    /// it.
    /// </summary>
    internal class CareerPanel : Panel, ITooltippable
    {
         public const int kHighestBranchVal = 10;

         /// <summary>
         /// Upper end of the performance scale. The up fill bar is initialised with the range 0 to
         /// this value.
         /// </summary>
         public const float cMaxPerformance = 100f;

         /// <summary>
         /// Lower end of the performance scale. The down fill bar uses its absolute value, so it
         /// also runs from 0 to 100.
         /// </summary>
         public const float cMinPerformance = -100f;

         public const int kNumMinutesBeforeRefresh = 5;

         /// <summary>
         /// The loaded layout that holds the panel. Load creates it and Unload shuts it down and
         /// disposes it.
         /// </summary>
         private static Layout sLayout = null;

         private static CareerPanel sInstance = null;

         /// <summary>
         /// Colour given by UpdateDaysofWeek to the day letters in the workDays string. The other
         /// day letters are reset to kTextRegularColor.
         /// </summary>
         public static readonly SimIFace.Color kTextHighLightColor = new SimIFace.Color(4278854502u);

         public static readonly SimIFace.Color kTextRegularColor = new SimIFace.Color(4287934443u);

         /// <summary>
         /// Colour for the days in DaysToHighlight. It is applied after the work-day colour, so it
         /// wins on any day that is in both lists.
         /// </summary>
         public static readonly SimIFace.Color kTextSpecialColor = new SimIFace.Color(4284420710u);

         public static readonly SimIFace.Color kTextTestDayColor = new SimIFace.Color(4294901760u);

         /// <summary>
         /// The kFinishedDegree colours restyle a degree history entry once IsDegreeCompleted is
         /// true: its background, fill bar, header and one more child window.
         /// </summary>
         public static readonly SimIFace.Color kFinishedDegreeBackgroundColor = new SimIFace.Color(4294959962u);

         public static readonly SimIFace.Color kFinishedDegreeProgressBarColor = new SimIFace.Color(4294956288u);

         public static readonly SimIFace.Color kFinishedDegreeForgroundColor = new SimIFace.Color(4293969920u);

         public static readonly SimIFace.Color kFinishedDegreeHeaderColor = new SimIFace.Color(4294964411u);

         /// <summary>
         /// The root window of the job and school view. It is shown for job, school and afterschool
         /// content and hidden for the two history views and for active careers.
         /// </summary>
         private Window mJobInfoWindow;

         private Window mHistoryInfoWindow;

         private Window mDegreeHistoryWindow;

         private Window mCareerInfoWindow;

         private Window mCareerProgressWindow;

         private ItemGrid mFactorsItemGrid;

         private ItemGrid mHistoryItemGrid;

         private ItemGrid mDegreeItemGrid;

         private Button mButtonSchoolInfo;

         private Button mButtonCareerInfo;

         private Button mButtonCareerHistoryInfo;

         private Button mButtonAfterschoolActivityInfo;

         private Button mButtonGoToWork;

         private Button mButtonDegreeHistory;

         /// <summary>
         /// Two vertical bars share the performance display: the up bar shows positive values and
         /// the down bar shows the size of negative ones, so at most one of them is non-zero.
         /// </summary>
         private FillBarController mProgressFillUp;

         private FillBarController mProgressFillDown;

         /// <summary>
         /// Each direction has two arrows that fade one after the other. OnArrowFade shows the
         /// second arrow when the first one finishes.
         /// </summary>
         private Window mProgressUpArrow;

         private Window mProgressUpArrow2;

         private Window mProgressDownArrow;

         private Window mProgressDownArrow2;

         private Text mCurrentJobText;

         private Text mHourWagesText;

         private Text mWorkHoursText;

         private Text mUnemployedText;

         private Text mToddlerNoCareerText;

         private WindowBase mNoSchoolAvailable;

         private WindowBase mInBoardingSchool;

         private WindowBase mBabyNoCareerText;

         private WindowBase mPerformanceTitle;

         private WindowBase mGradeTitle;

         /// <summary>
         /// Container of the day-of-week letters and holiday icons. Hovering it gives the
         /// days-to-work tooltip, and UpdateHolidays places the icons inside it.
         /// </summary>
         private WindowBase mDaysOfTheWeekTooltipMask;

         private FadeEffect mProgressUpArrowFadeEffect;

         private FadeEffect mProgressUpArrow2FadeEffect;

         private FadeEffect mProgressDownArrowFadeEffect;

         private FadeEffect mProgressDownArrow2FadeEffect;

         /// <summary>
         /// Separate sub-panel used instead of the job info window when the occupation reports
         /// IsActive. It receives performance updates directly.
         /// </summary>
         private ActiveCareerPanel mActiveCareerPanel;

         private Window mRockStarCareerProgressWindow;

         private WindowBase mRockStarCareerProgressText;

         private IHudModel mHudModel;

         /// <summary>
         /// The tab now shown. It is set from a button's Tag when a tab is clicked, or from the
         /// return value of SetupButtons, and it picks the Fill method and the tooltip wording.
         /// </summary>
         private CareerPanelCategory mPanelCategory;

         /// <summary>
         /// The last performance value shown. The next OnPerformanceChanged compares against it to
         /// pick an up or down arrow, and an equal value gives no arrow.
         /// </summary>
         private float mPreviousPerformancValue;

         /// <summary>
         /// True from the moment a first arrow is shown until its second arrow finishes fading, or
         /// until ResetArrows runs. It stops a new arrow from starting in the middle of a sequence.
         /// </summary>
         private bool mbArrowAnimationStarted;

         /// <summary>
         /// Set to false around full refreshes, so that re-seeding the bars with the current
         /// performance does not count as a change and animate an arrow.
         /// </summary>
         private bool mbShowArrowAnimation = true;

         /// <summary>
         /// The fade length of the arrows, read once in Init. ResetArrows sets the live durations
         /// to 0, and this value restores them before the next arrow is shown.
         /// </summary>
         private float mArrowFadeDuration = 1f;

         /// <summary>
         /// Captured in Init from the wage text and the time-till-work text in the layout.
         /// FillStartTimeString swaps between the two depending on whether work is being missed.
         /// </summary>
         private SimIFace.Color mStartTimeRegularColor;

         private SimIFace.Color mStartTimeAlertColor;

         /// <summary>
         /// Count of minute ticks since performance factors were last refreshed. Update refreshes
         /// them and resets the count once it reaches 5.
         /// </summary>
         private int mNumMinutesPassed;

         /// <summary>
         /// Seven factor icons, indexed by performance value plus 3, so values -3 to 3 map to slots
         /// 0 to 6.
         /// </summary>
         private UIImage[] mFactorImages;

         /// <summary>
         /// How far the career and history tabs are moved up to fill the slot of a hidden tab. Zero
         /// means they are at their layout positions. SetupButtons shifts them only when this is
         /// zero, and shifts them back only when it is positive.
         /// </summary>
         private float mTabHeightChange;

         /// <summary>
         /// The tooltip built by CreateTooltip. It is kept until NotifyTooltipHidden, so
         /// FillPerformanceMetric can update a factor tooltip while it is open.
         /// </summary>
         private Tooltip mTooltip;

         private Button mJobTrackerButton;

         private WindowBase mJobTrackerPulseButton;

         /// <summary>
         /// Width of the Sunday holiday image minus the width of the Sunday day text, measured in
         /// Init. UpdateHolidays adds it to each day text's width to size that day's icon.
         /// </summary>
         private float mWidthDelta;

         /// <summary>
         /// Mirrors the panel's visibility. Model events change the controls only while it is true,
         /// so a hidden panel skips the layout work.
         /// </summary>
         private bool mUpdateControls;

        /// <summary>
        /// Control IDs in the panel layout and its entry sub-layouts. A member with no explicit
        /// value continues one past the member before it, so TextDaySunday through TextDaySaturday
        /// follow DaysToWorkTooltipMask in order.
        /// </summary>
        private enum ControlIDs : uint
        {
            Base = 106061568u,
            CareerInfoWin = 106061569u,
            CareerIconWin,
            TextCurrentJobTitle,
            TextHourWages,
            TextWorkHours,
            TextTimeTillWork,
            TextUnemployed,
            TextUnemployedDescription,
            TextToddlerNoCareer,
            TextBabyNoCareer,
            TextNoSchoolAvail,
            TextInBoardingSchool = 106061580u,
            DaysToWorkTooltipMask = 106061632u,
            TextDaySunday,
            TextDayMonday,
            TextDayTuesday,
            TextDayWednesday,
            TextDayThursday,
            TextDayFriday,
            TextDaySaturday,
            ArrowDaysStart = 106061649u,
            ArrowDaysEnd = 106061655u,
            PerformanceInfoWindow = 106061585u,
            LevelUpFillControl = 106061586u,
            LevelDownFillControl = 106061588u,
            LevelUpArrow = 106061590u,
            LevelDownArrow = 106061591u,
            FactorsItemGrid = 106061592u,
            PerformanceTooltipMask = 106061593u,
            LevelUpArrow2 = 106061594u,
            LevelDownArrow2 = 106061595u,
            PerformanceTitle = 106061596u,
            SchoolPerformanceTitle = 106061597u,
            PerfFactTooltipMask = 106061598u,
            ButtonShowMainInfo = 106061600u,
            ButtonDisplayInfo01 = 106061601u,
            ButtonDisplayInfo02 = 106061602u,
            ButtonDegreeHistory = 241704816u,
            ButtonGoToWork = 106061603u,
            ButtonJobTracker = 106061604u,
            ButtonAfterschoolActivity = 106061605u,
            CareerHistoryMainWin = 106061664u,
            CareerHistoryItemGrid = 106061665u,
            DegreeHistoryMainWin = 241890896u,
            DegreeEntryBackground = 242308608u,
            DegreeEntryHeader = 242308832u,
            HolidayImageStart = 106061680u,
            SundayHolidayImage = 106061681u,
            MondayHolidayImage = 106061682u,
            TuesdayHolidayImage = 106061683u,
            WednesdayHolidayImage = 106061684u,
            ThursdayHolidayImage = 106061685u,
            FridayHolidayImage = 106061686u,
            SaturdayHolidayImage = 106061687u,
            /// <summary>
            /// The small values from here on are child IDs inside the entry layouts loaded at run
            /// time, not in the panel itself, so they can repeat across layouts.
            /// </summary>
            FactorEntryWindow = 1u,
            FactorNameText,
            FactorImageWin,
            HistoryEntryIconWin = 2u,
            HistoryEntryTitleText,
            HistoryEntryWageText,
            HistoryEntryBranchName,
            HistoryHighestLevel,
            HistoryEntryBackWin,
            DegreeProgressBar = 152636179u,
            /// <summary>
            /// Range of child IDs in the factor tooltip layout that LoadFactorImages reads its
            /// seven images from.
            /// </summary>
            FactorTooltipImageStart = 2u,
            FactorTooltipImageEnd = 8u,
            ActiveCareerPanel = 152636177u,
            RockStarPerformanceInfoWindow = 186581168u,
            RockStarPerformanceInfoText = 186585104u
        }

        /// <summary>
        /// Builds the panel layout into the HUD. The panel's Init then runs through the layout
        /// system and registers the instance.
        /// </summary>
        internal static void Load()
        {
            ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("HUDCareerPanel", 0u);
            sLayout = UIManager.LoadLayoutAndAddToWindow(resourceKey, UICategory.NewHUD);
        }

        /// <summary>
        /// Tears down the static layout and drops the instance reference. It is safe to call twice,
        /// because the layout is nulled after disposal.
        /// </summary>
        internal static void Unload()
        {
            if (sLayout != null)
            {
                sLayout.Shutdown();
                sLayout.Dispose();
                sLayout = null;
            }
            sInstance = null;
        }

        internal static CareerPanel Instance
        {
            get
            {
                return sInstance;
            }
        }

        /// <summary>
        /// Takes the HUD model from the HUD controller. The arrow flag starts false, so the first
        /// performance change can animate.
        /// </summary>
        public CareerPanel(uint winHandle)
            : base(winHandle)
        {
             mHudModel = HudController.Instance.Model;
             mbArrowAnimationStarted = false;
        }

        /// <summary>
        /// sInstance is set first, so the instance is reachable while the base Init and control
        /// lookups run. The steps that follow depend on order: the arrow fade duration is read
        /// before anything can zero it, and the factor images and width delta are ready before any
        /// Fill method uses them. Event subscriptions come last, after every control field is
        /// assigned.
        /// </summary>
        public override void Init()
        {
             sInstance = this;
             base.Init();
             mJobInfoWindow = GetChildByID((uint)ControlIDs.Base, true) as Window;
             mHistoryInfoWindow = GetChildByID((uint)ControlIDs.CareerHistoryMainWin, true) as Window;
             mCareerInfoWindow = GetChildByID((uint)ControlIDs.CareerInfoWin, true) as Window;
             mCareerProgressWindow = GetChildByID((uint)ControlIDs.PerformanceInfoWindow, true) as Window;
             mFactorsItemGrid = mCareerProgressWindow.GetChildByID((uint)ControlIDs.FactorsItemGrid, true) as ItemGrid;
             mHistoryItemGrid = mHistoryInfoWindow.GetChildByID((uint)ControlIDs.CareerHistoryItemGrid, true) as ItemGrid;
             mButtonSchoolInfo = GetChildByID((uint)ControlIDs.ButtonDisplayInfo02, true) as Button;
             // Every tab button shares one click handler, and the CareerPanelCategory in each Tag
             // tells OnPanelCategoryChanged which view to open.
             mButtonSchoolInfo.Click += OnPanelCategoryChanged;
             mButtonSchoolInfo.Tag = CareerPanelCategory.kSchool;
             mButtonCareerInfo = GetChildByID((uint)ControlIDs.ButtonShowMainInfo, true) as Button;
             mButtonCareerInfo.Click += OnPanelCategoryChanged;
             mButtonCareerInfo.Tag = CareerPanelCategory.kJob;
             mButtonCareerHistoryInfo = GetChildByID((uint)ControlIDs.ButtonDisplayInfo01, true) as Button;
             mButtonCareerHistoryInfo.Click += OnPanelCategoryChanged;
             mButtonCareerHistoryInfo.Tag = CareerPanelCategory.kCareerHistory;
             mButtonAfterschoolActivityInfo = GetChildByID((uint)ControlIDs.ButtonAfterschoolActivity, true) as Button;
             mButtonAfterschoolActivityInfo.Click += OnPanelCategoryChanged;
             mButtonAfterschoolActivityInfo.Tag = CareerPanelCategory.kAfterschoolActivity;
             mButtonDegreeHistory = GetChildByID((uint)ControlIDs.ButtonDegreeHistory, true) as Button;
             mButtonDegreeHistory.Click += OnPanelCategoryChanged;
             mButtonDegreeHistory.Tag = CareerPanelCategory.kDegreeHistory;
             mDegreeHistoryWindow = GetChildByID((uint)ControlIDs.DegreeHistoryMainWin, true) as Window;
             mDegreeHistoryWindow.Visible = false;
             mDegreeItemGrid = mDegreeHistoryWindow.GetChildByID((uint)ControlIDs.CareerHistoryItemGrid, true) as ItemGrid;
             mButtonGoToWork = mCareerInfoWindow.GetChildByID((uint)ControlIDs.ButtonGoToWork, true) as Button;
             mButtonGoToWork.Click += OnGoWork;
             mProgressUpArrow = GetChildByID((uint)ControlIDs.LevelUpArrow, true) as Window;
             mProgressUpArrow.FadeTransitionFinished += OnArrowFade;
             // The first effect on each arrow is taken to be its fade. Its Duration is the value
             // that ResetArrows zeroes and the show paths restore.
             mProgressUpArrowFadeEffect = mProgressUpArrow.EffectList[0] as FadeEffect;
             mArrowFadeDuration = mProgressUpArrowFadeEffect.Duration;
             mProgressUpArrow2 = GetChildByID((uint)ControlIDs.LevelUpArrow2, true) as Window;
             mProgressUpArrow2.FadeTransitionFinished += OnArrowFade;
             mProgressUpArrow2FadeEffect = mProgressUpArrow2.EffectList[0] as FadeEffect;
             mProgressDownArrow = GetChildByID((uint)ControlIDs.LevelDownArrow, true) as Window;
             mProgressDownArrow.FadeTransitionFinished += OnArrowFade;
             mProgressDownArrowFadeEffect = mProgressDownArrow.EffectList[0] as FadeEffect;
             mProgressDownArrow2 = GetChildByID((uint)ControlIDs.LevelDownArrow2, true) as Window;
             mProgressDownArrow2.FadeTransitionFinished += OnArrowFade;
             mProgressDownArrow2FadeEffect = mProgressDownArrow2.EffectList[0] as FadeEffect;
             mProgressFillUp = GetChildByID((uint)ControlIDs.LevelUpFillControl, true) as FillBarController;
             mProgressFillUp.VerticalFill = true;
             // Both bars start at 0. The down bar's range is the absolute value of
             // cMinPerformance, because it shows the size of negative performance.
             mProgressFillUp.Initialize(0f, CareerPanel.cMaxPerformance, 0f);
             mProgressFillDown = GetChildByID((uint)ControlIDs.LevelDownFillControl, true) as FillBarController;
             mProgressFillDown.VerticalFill = true;
             mProgressFillDown.Initialize(0f, Math.Abs(CareerPanel.cMinPerformance), 0f);
             mCurrentJobText = mCareerInfoWindow.GetChildByID((uint)ControlIDs.TextCurrentJobTitle, true) as Text;
             mHourWagesText = mCareerInfoWindow.GetChildByID((uint)ControlIDs.TextHourWages, true) as Text;
             mWorkHoursText = mCareerInfoWindow.GetChildByID((uint)ControlIDs.TextWorkHours, true) as Text;
             mUnemployedText = GetChildByID((uint)ControlIDs.TextUnemployed, true) as Text;
             mToddlerNoCareerText = GetChildByID((uint)ControlIDs.TextToddlerNoCareer, true) as Text;
             mNoSchoolAvailable = GetChildByID((uint)ControlIDs.TextNoSchoolAvail, true);
             mInBoardingSchool = GetChildByID((uint)ControlIDs.TextInBoardingSchool, true);
             mBabyNoCareerText = GetChildByID((uint)ControlIDs.TextBabyNoCareer, true);
             mGradeTitle = mCareerProgressWindow.GetChildByID((uint)ControlIDs.SchoolPerformanceTitle, true);
             mPerformanceTitle = mCareerProgressWindow.GetChildByID((uint)ControlIDs.PerformanceTitle, true);
             mStartTimeRegularColor = mHourWagesText.TextColor;
             Text timeTillWorkText = mCareerInfoWindow.GetChildByID((uint)ControlIDs.TextTimeTillWork, true) as Text;
             mStartTimeAlertColor = timeTillWorkText.TextColor;
             mDaysOfTheWeekTooltipMask = mCareerInfoWindow.GetChildByID((uint)ControlIDs.DaysToWorkTooltipMask, true);
             // The false argument limits this lookup to direct children, unlike the other lookups
             // here.
             mActiveCareerPanel = GetChildByID((uint)ControlIDs.ActiveCareerPanel, false) as ActiveCareerPanel;
             mJobTrackerButton = GetChildByID((uint)ControlIDs.ButtonJobTracker, true) as Button;
             mJobTrackerButton.Click += OnJobTrackerClick;
             // The pulse highlight is the tracker button's first child. UpdateTrackerButton shows
             // it when the tracker text changes and OnJobTrackerClick hides it.
             mJobTrackerPulseButton = mJobTrackerButton.GetChildByIndex(0u);
             mRockStarCareerProgressWindow = GetChildByID((uint)ControlIDs.RockStarPerformanceInfoWindow, true) as Window;
             mRockStarCareerProgressText = mRockStarCareerProgressWindow.GetChildByID((uint)ControlIDs.RockStarPerformanceInfoText, true);
             WindowBase childByID = mDaysOfTheWeekTooltipMask.GetChildByID((uint)ControlIDs.TextDaySunday, true);
             WindowBase childByID2 = mDaysOfTheWeekTooltipMask.GetChildByID((uint)ControlIDs.SundayHolidayImage, true);
             // For example, a 30-wide holiday image over a 20-wide day text gives 10, which
             // UpdateHolidays adds to each day's text width.
             mWidthDelta = childByID2.Area.Width - childByID.Area.Width;
             LoadFactorImages();
             mPanelCategory = CareerPanelCategory.kJob;
             // The panel may already be visible when Init runs. Starting from Visible means later
             // model events act at once, without waiting for a visibility change.
             mUpdateControls = Visible;
             mHudModel.SimChanged += OnSimChanged;
             mHudModel.SimAgeChanged += OnSimAgeChanged;
             mHudModel.CareerUpdated += OnCareerUpdated;
             mHudModel.CareerPerformanceChanged += OnPerformanceChanged;
             mHudModel.TwelveHourClockSettingChanged += OnTwelveHourClockSettingChanged;
             mHudModel.JobTrackingUpdated += UpdateTrackerButton;
             VisibilityChange += OnVisibilityChange;
        }

        /// <summary>
        /// Clears the tooltip callbacks on the text and mask controls, then unhooks the model and
        /// fade events, so neither the model nor the arrows call into a disposed panel.
        /// </summary>
        public override void Dispose()
        {
            if (mCurrentJobText != null)
            {
                mCurrentJobText.CreateTooltipCallbackFunction = null;
            }
            if (mHourWagesText != null)
            {
                mHourWagesText.CreateTooltipCallbackFunction = null;
            }
            if (mWorkHoursText != null)
            {
                mWorkHoursText.CreateTooltipCallbackFunction = null;
            }
            Window window = GetChildByID((uint)ControlIDs.PerformanceTooltipMask, true) as Window;
            if (window != null)
            {
                window.CreateTooltipCallbackFunction = null;
            }
            sInstance.mHudModel.SimChanged -= sInstance.OnSimChanged;
            sInstance.mHudModel.SimAgeChanged -= OnSimAgeChanged;
            sInstance.mHudModel.CareerUpdated -= sInstance.OnCareerUpdated;
            sInstance.mHudModel.CareerPerformanceChanged -= sInstance.OnPerformanceChanged;
            sInstance.mHudModel.TwelveHourClockSettingChanged -= OnTwelveHourClockSettingChanged;
            sInstance.mHudModel.JobTrackingUpdated -= UpdateTrackerButton;
            mProgressUpArrow.FadeTransitionFinished -= OnArrowFade;
            mProgressDownArrow.FadeTransitionFinished -= OnArrowFade;
            mProgressUpArrow2.FadeTransitionFinished -= OnArrowFade;
            mProgressDownArrow2.FadeTransitionFinished -= OnArrowFade;
            sInstance = null;
            base.Dispose();
        }

        /// <summary>
        /// Reads the seven factor icons from a separate tooltip layout, and only the images are
        /// kept. If the export window is missing, every slot stays null. The layout is shut down
        /// whether or not the images were found.
        /// </summary>
        public void LoadFactorImages()
        {
            mFactorImages = new UIImage[7];
            ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("HUDCareerPanelFactorTooltip", 0u);
            Layout layout = UIManager.LoadLayout(resourceKey);
            Window window = layout.GetWindowByExportID(1) as Window;
            if (window != null)
            {
                for (uint factorIndex = 0u; factorIndex < 7u; factorIndex++)
                {
                    // The child IDs run from 2 to 8, so the loop index plus 2 selects them, and
                    // slot 0 gets the image for value -3.
                    Window factorWindow = window.GetChildByID(2u + factorIndex, true) as Window;
                    ImageDrawable imageDrawable = factorWindow.Drawable as ImageDrawable;
                    mFactorImages[factorIndex] = imageDrawable.Image;
                }
            }
            layout.Shutdown();
            layout.Dispose();
        }

        /// <summary>
        /// The time and hours strings depend on the clock format, so the panel is rebuilt the same
        /// way as for a career update.
        /// </summary>
        private void OnTwelveHourClockSettingChanged()
        {
            OnCareerUpdated();
        }

        /// <summary>
        /// Plays the two-step arrow sequence. Only a fade that ends while the arrow is visible is
        /// acted on, and the arrow is hidden at once. A first arrow passes on to its second arrow
        /// with the saved duration. Any other sender is a second arrow, whose end closes the
        /// sequence and marks the event handled.
        /// </summary>
        private void OnArrowFade(WindowBase sender, UIHandledEventArgs eventArgs)
        {
            if (sender.Visible)
            {
                sender.Visible = false;
                if (sender.ID == (uint)ControlIDs.LevelUpArrow)
                {
                    mProgressUpArrow2FadeEffect.Duration = mArrowFadeDuration;
                    mProgressUpArrow2.Visible = true;
                    return;
                }
                if (sender.ID == (uint)ControlIDs.LevelDownArrow)
                {
                    mProgressDownArrow2FadeEffect.Duration = mArrowFadeDuration;
                    mProgressDownArrow2.Visible = true;
                    return;
                }
                mbArrowAnimationStarted = false;
                eventArgs.Handled = true;
            }
        }

        /// <summary>
        /// Runs on every HUD minute tick while a regular job or school view is open; FillCareerInfo
        /// subscribes it. The start-time text and the current-day arrow update each minute, except
        /// under the rock star UI. The factor list and the grade caption refresh on every sixth
        /// tick.
        /// </summary>
        private void Update()
        {
            // Career history has no live data. Every category other than job reads the school
            // entry.
            if (mPanelCategory != CareerPanelCategory.kCareerHistory)
            {
                IOccupationEntry occupationEntry = null;
                if (mPanelCategory == CareerPanelCategory.kJob)
                {
                    occupationEntry = mHudModel.CurrentOccupation;
                }
                else
                {
                    occupationEntry = mHudModel.CurrentSchool;
                }
                if (occupationEntry != null)
                {
                    if (!occupationEntry.ShowRockStarUI)
                    {
                        FillStartTimeString(occupationEntry.GetHoursTillWork, occupationEntry.MissingWork);
                        UpdateCurrentDayofWeek(mHudModel.CurrentDay);
                    }
                    // The counter starts at 0 and rises once per tick, so the refresh runs on the
                    // tick where it has reached 5, which is the sixth call. It then resets to 0.
                    if (mNumMinutesPassed >= 5)
                    {
                        FillPerformanceMetric(occupationEntry.PerfFactors);
                        if (mPanelCategory == CareerPanelCategory.kSchool && !string.IsNullOrEmpty(occupationEntry.PerformanceGrade))
                        {
                            mGradeTitle.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/School:GradeTitle", new object[]
					{
						occupationEntry.PerformanceGrade
					});
                        }
                        mNumMinutesPassed = 0;
                        return;
                    }
                    mNumMinutesPassed++;
                }
            }
        }

        /// <summary>
        /// A sim switch prefers the school tab when one is visible, because bDefaultToSchool is
        /// true. With no arrows or arrow animation, the new sim's values simply replace the old
        /// ones.
        /// </summary>
        private void OnSimChanged(ObjectGuid objectGuid)
        {
            mPanelCategory = SetupButtons(true);
            UpdateTrackerButton(false);
            if (mUpdateControls)
            {
                ResetArrows();
                mbShowArrowAnimation = false;
                UpdateFromPanelCategory();
                mbShowArrowAnimation = true;
            }
        }

        /// <summary>
        /// Age changes are handled only for the sim now shown, and only while visible, by treating
        /// them as a career update.
        /// </summary>
        private void OnSimAgeChanged(ObjectGuid objectGuid)
        {
            if (mUpdateControls)
            {
                SimInfo currentSimInfo = mHudModel.GetCurrentSimInfo();
                if (currentSimInfo != null && currentSimInfo.mGuid == objectGuid)
                {
                    OnCareerUpdated();
                }
            }
        }

        /// <summary>
        /// Refreshes the tracker button with flashing allowed, then rebuilds the active view. It
        /// flashes the career info state even when the panel is hidden.
        /// </summary>
        private void OnCareerUpdated()
        {
            UpdateTrackerButton(true);
            if (mUpdateControls)
            {
                mPanelCategory = SetupButtons(false);
                UpdateFromPanelCategory();
            }
            HudController.FlashInfoState(InfoState.Career, FlashLevel.Neutral);
        }

        /// <summary>
        /// Updates the performance bars and arrows for a career. The guard drops updates while
        /// hidden and updates for a different occupation than the tab shows. The school tab accepts
        /// the school, or an academic career that is the current occupation. The job tab accepts
        /// only the current occupation, and other categories are not checked. FillCareerInfo also
        /// calls this method to seed the bars.
        /// </summary>
        private void OnPerformanceChanged(IOccupationEntry career, float performanceValue, float metricAve)
        {
            if (!mUpdateControls || (mPanelCategory == CareerPanelCategory.kSchool && career != mHudModel.CurrentSchool && (!career.IsAcademicCareer || career != mHudModel.CurrentOccupation)) || (mPanelCategory == CareerPanelCategory.kJob && career != mHudModel.CurrentOccupation))
            {
                return;
            }
            // Active careers have their own display, so the bars and arrows here are left as they
            // are.
            if (career.IsActive)
            {
                mActiveCareerPanel.UpdatePerformance(career);
                return;
            }
            // Rising performance gives the up arrow, falling gives the down arrow, and an equal
            // value gives none. No new arrow starts during a running sequence or while
            // mbShowArrowAnimation is off.
            if (!mbArrowAnimationStarted)
            {
                uint arrowId = 0u;
                if (performanceValue > mPreviousPerformancValue)
                {
                    arrowId = (uint)ControlIDs.LevelUpArrow;
                }
                else if (performanceValue < mPreviousPerformancValue)
                {
                    arrowId = (uint)ControlIDs.LevelDownArrow;
                }
                if (arrowId != 0u && mbShowArrowAnimation)
                {
                    if (arrowId == (uint)ControlIDs.LevelUpArrow)
                    {
                        mProgressUpArrowFadeEffect.Duration = mArrowFadeDuration;
                        mProgressUpArrow.Visible = true;
                    }
                    else
                    {
                        mProgressDownArrowFadeEffect.Duration = mArrowFadeDuration;
                        mProgressDownArrow.Visible = true;
                    }
                    mbArrowAnimationStarted = true;
                }
            }
            // Splits the signed value across the two bars. For example, -35 gives the up bar 0 and
            // the down bar 35, and 60 gives up 60 and down 0.
            if (performanceValue > 0f)
            {
                mProgressFillUp.Value = performanceValue;
                mProgressFillDown.Value = 0f;
            }
            else if (performanceValue < 0f)
            {
                mProgressFillUp.Value = 0f;
                mProgressFillDown.Value = Math.Abs(performanceValue);
            }
            else
            {
                mProgressFillUp.Value = 0f;
                mProgressFillDown.Value = 0f;
            }
            // Stored on every accepted call, even when no arrow played, so the next comparison
            // uses the value now shown.
            mPreviousPerformancValue = performanceValue;
        }

        /// <summary>
        /// The clicked button's Tag holds its category. Arrows are cleared and arrow animation is
        /// held off during the rebuild, so switching tabs never plays an arrow.
        /// </summary>
        private void OnPanelCategoryChanged(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mPanelCategory = (CareerPanelCategory)sender.Tag;
            mbShowArrowAnimation = false;
            ResetArrows();
            UpdateTrackerButton(false);
            UpdateFromPanelCategory();
            mbShowArrowAnimation = true;
            eventArgs.Handled = true;
        }

        /// <summary>
        /// Maps the category to its Fill method. Job and school share FillCareerInfo, which reads
        /// mPanelCategory itself to choose between them.
        /// </summary>
        private void UpdateFromPanelCategory()
        {
            switch (mPanelCategory)
            {
                case CareerPanelCategory.kJob:
                case CareerPanelCategory.kSchool:
                    FillCareerInfo();
                    break;
                case CareerPanelCategory.kAfterschoolActivity:
                    FillAfterschoolActivityInfo();
                    break;
                case CareerPanelCategory.kCareerHistory:
                    FillCareerHistory();
                    break;
                case CareerPanelCategory.kDegreeHistory:
                    FillDegreeHistory();
                    break;
            }
        }

        /// <summary>
        /// Showing the panel re-chooses the tab and rebuilds it without arrows. Hiding it hides the
        /// active sub-panel and the first arrows and stops the minute updates. Either way the
        /// tracker button is refreshed without a pulse.
        /// </summary>
        private void OnVisibilityChange(WindowBase sender, UIVisibilityChangeEventArgs eventArgs)
        {
            mUpdateControls = eventArgs.Visible;
            ResetArrows();
            UpdateTrackerButton(false);
            if (mUpdateControls)
            {
                mPanelCategory = SetupButtons(false);
                mbShowArrowAnimation = false;
                UpdateFromPanelCategory();
                mbShowArrowAnimation = true;
                return;
            }
            mActiveCareerPanel.Visible = false;
            mProgressUpArrow.Visible = false;
            mProgressDownArrow.Visible = false;
            mHudModel.MinuteChanged -= Update;
        }

        /// <summary>
        /// The button's top-left corner in screen space goes with the request. Only the job tab
        /// pushes a work request, and every other tab pushes a school request.
        /// </summary>
        private void OnGoWork(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SimIFace.Vector2 screenPos = mButtonGoToWork.WindowToScreen(new SimIFace.Vector2(0f, 0f));
            if (mPanelCategory == CareerPanelCategory.kJob)
            {
                mHudModel.PushGoWork(screenPos);
                return;
            }
            mHudModel.PushGoSchool(screenPos);
        }

        /// <summary>
        /// Toggles the job tracker only when the occupation uses it and has tasks. Otherwise it
        /// opens the map view with the opportunities and jobs filter, unless the map view is
        /// already open.
        /// </summary>
        private void OnJobTrackerClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mJobTrackerPulseButton.Visible = false;
            IOccupationEntry currentOccupation = mHudModel.CurrentOccupation;
            if (currentOccupation != null && currentOccupation.UsesJobTracker && currentOccupation.ActiveJobTasks.Count > 0)
            {
                SimDisplay.JobTrackerVisibility = !SimDisplay.JobTrackerVisibility;
                return;
            }
            if (!CameraController.IsMapViewModeEnabled())
            {
                MapViewController.sLastFilterType = MapTagFilterType.OpportunitiesAndJobs;
                Responder.Instance.CameraModel.ToggleMapView();
            }
        }

        /// <summary>
        /// Chooses the visible tabs, the HUD tooltip and the HUD icon for the current sim, then
        /// returns the category to show. If the current tab is unusable it falls back to school
        /// when the school tab is visible, else to job. The return value is not stored here, so
        /// callers assign it to mPanelCategory.
        /// </summary>
        private CareerPanelCategory SetupButtons(bool bDefaultToSchool)
        {
            // A graduation counts as one history entry. A sim with no past careers but a
            // graduation still gets an enabled history tab.
            int historyEntryCount = mHudModel.CareerHistoryEntries.Count + (GraduationTypeUtils.IsTypeGraduated(mHudModel.GraduationType) ? 1 : 0);
            ISimDescription simDescription = mHudModel.GetSimDescription();
            // School mode: the sim has a school, or is a child or teen.
            if (mHudModel.CurrentSchool != null || (simDescription != null && (simDescription.Child || simDescription.Teen)))
            {
                HudController.Instance.UpdatePanelTooltip(InfoState.Career, Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/CareerPanel:School", new object[0]));
                HudController.Instance.UpdatePanelIcon(InfoState.Career, ResourceKey.CreatePNGKey("hud_icon_career_r2", 0u), ThumbnailSize.Medium);
                mButtonSchoolInfo.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/CareerPanel:School", new object[0]);
                mButtonSchoolInfo.Visible = true;
                mButtonDegreeHistory.Visible = false;
                if (mHudModel.CurrentOccupation != null)
                {
                    mButtonCareerInfo.Visible = true;
                    // The career tab comes back under the school tab, so the shifted tabs return
                    // down by the stored amount once, and the offset is cleared.
                    if (mTabHeightChange > 0f)
                    {
                        mButtonCareerInfo.Position = new SimIFace.Vector2(mButtonCareerInfo.Position.x, mButtonCareerInfo.Position.y + mTabHeightChange);
                        mButtonCareerHistoryInfo.Position = new SimIFace.Vector2(mButtonCareerHistoryInfo.Position.x, mButtonCareerHistoryInfo.Position.y + mTabHeightChange);
                        mTabHeightChange = 0f;
                    }
                }
                else
                {
                    mButtonCareerInfo.Visible = false;
                    if (mTabHeightChange == 0f)
                    {
                        // For example, a school tab at y 10 and a career tab at y 40 give 30, and
                        // both lower tabs move up by 30 into the gap.
                        mTabHeightChange = mButtonCareerInfo.Position.y - mButtonSchoolInfo.Position.y;
                        mButtonCareerInfo.Position = new SimIFace.Vector2(mButtonCareerInfo.Position.x, mButtonCareerInfo.Position.y - mTabHeightChange);
                        mButtonCareerHistoryInfo.Position = new SimIFace.Vector2(mButtonCareerHistoryInfo.Position.x, mButtonCareerHistoryInfo.Position.y - mTabHeightChange);
                    }
                }
                if (simDescription.HasAfterschoolActivity)
                {
                    mButtonAfterschoolActivityInfo.Enabled = true;
                    mButtonAfterschoolActivityInfo.Visible = true;
                }
                else
                {
                    mButtonAfterschoolActivityInfo.Enabled = false;
                    mButtonAfterschoolActivityInfo.Visible = false;
                }
            }
            else if (mHudModel.CurrentOccupation != null && mHudModel.CurrentOccupation.IsAcademicCareer)
            {
                HudController.Instance.UpdatePanelTooltip(InfoState.Career, Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/CareerPanel:CareerAcademic", new object[0]));
                HudController.Instance.UpdatePanelIcon(InfoState.Career, ResourceKey.CreatePNGKey("hud_icon_career_academic_r2", 0u), ThumbnailSize.Medium);
                mButtonCareerInfo.Visible = false;
                mButtonAfterschoolActivityInfo.Visible = false;
                mButtonSchoolInfo.Visible = true;
                mButtonSchoolInfo.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/CareerPanel:CareerAcademic", new object[0]);
                mButtonDegreeHistory.Visible = true;
                if (mTabHeightChange == 0f)
                {
                    mTabHeightChange = mButtonCareerInfo.Position.y - mButtonSchoolInfo.Position.y;
                    mButtonCareerInfo.Position = new SimIFace.Vector2(mButtonCareerInfo.Position.x, mButtonCareerInfo.Position.y - mTabHeightChange);
                    mButtonCareerHistoryInfo.Position = new SimIFace.Vector2(mButtonCareerHistoryInfo.Position.x, mButtonCareerHistoryInfo.Position.y - mTabHeightChange);
                }
            }
            else
            {
                // Career mode. The tooltip explains the career state for robots whose careers are
                // turned off, for humans or an unknown sim, and for all other sims.
                if (simDescription != null && simDescription.IsEP11Bot && !mHudModel.RobotCareerEnabled)
                {
                    HudController.Instance.UpdatePanelTooltip(InfoState.Career, Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/Navigation:RobotCareerDisallowed", new object[0]));
                }
                else if (simDescription == null || simDescription.IsHuman)
                {
                    HudController.Instance.UpdatePanelTooltip(InfoState.Career, Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/CareerPanel:Career", new object[0]));
                }
                else
                {
                    HudController.Instance.UpdatePanelTooltip(InfoState.Career, Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/Navigation:PetCareerDisallowed", new object[0]));
                }
                HudController.Instance.UpdatePanelIcon(InfoState.Career, ResourceKey.CreatePNGKey("hud_icon_career_r2", 0u), ThumbnailSize.Medium);
                mButtonSchoolInfo.Visible = false;
                mButtonAfterschoolActivityInfo.Enabled = false;
                mButtonAfterschoolActivityInfo.Visible = false;
                mButtonCareerInfo.Visible = true;
                mButtonDegreeHistory.Visible = GameUtils.IsInstalled(ProductVersion.EP9);
                if (mTabHeightChange == 0f)
                {
                    mTabHeightChange = mButtonCareerInfo.Position.y - mButtonSchoolInfo.Position.y;
                    mButtonCareerInfo.Position = new SimIFace.Vector2(mButtonCareerInfo.Position.x, mButtonCareerInfo.Position.y - mTabHeightChange);
                    mButtonCareerHistoryInfo.Position = new SimIFace.Vector2(mButtonCareerHistoryInfo.Position.x, mButtonCareerHistoryInfo.Position.y - mTabHeightChange);
                }
            }
            // Degree history can be clicked only when EP9 is installed and at least one degree
            // entry exists.
            mButtonDegreeHistory.Enabled = (GameUtils.IsInstalled(ProductVersion.EP9) ? (mHudModel.DegreeHistoryEntries.Count != 0) : false);
            if (historyEntryCount > 0)
            {
                mButtonCareerHistoryInfo.Enabled = true;
            }
            else
            {
                mButtonCareerHistoryInfo.Enabled = false;
            }
            CareerPanelCategory result = mPanelCategory;
            // Each block below replaces a category whose tab has just been hidden or disabled, and
            // switches the button selection to match.
            if (mPanelCategory == CareerPanelCategory.kCareerHistory && !mButtonCareerHistoryInfo.Enabled)
            {
                mButtonCareerHistoryInfo.Selected = false;
                if (mButtonSchoolInfo.Visible)
                {
                    mButtonSchoolInfo.Selected = true;
                    result = CareerPanelCategory.kSchool;
                }
                else
                {
                    mButtonCareerInfo.Selected = true;
                    result = CareerPanelCategory.kJob;
                }
            }
            if (mPanelCategory == CareerPanelCategory.kDegreeHistory)
            {
                if (!mButtonDegreeHistory.Enabled)
                {
                    mButtonDegreeHistory.Selected = false;
                    if (mButtonSchoolInfo.Visible)
                    {
                        mButtonSchoolInfo.Selected = true;
                        result = CareerPanelCategory.kSchool;
                    }
                    else
                    {
                        mButtonCareerInfo.Selected = true;
                        result = CareerPanelCategory.kJob;
                    }
                }
            }
            else if (mPanelCategory == CareerPanelCategory.kSchool)
            {
                if (!mButtonSchoolInfo.Visible)
                {
                    mButtonSchoolInfo.Selected = false;
                    mButtonCareerInfo.Selected = true;
                    result = CareerPanelCategory.kJob;
                }
            }
            else if (mPanelCategory == CareerPanelCategory.kAfterschoolActivity)
            {
                if (!mButtonAfterschoolActivityInfo.Visible)
                {
                    mButtonAfterschoolActivityInfo.Selected = false;
                    if (mButtonSchoolInfo.Visible)
                    {
                        mButtonSchoolInfo.Selected = true;
                        result = CareerPanelCategory.kSchool;
                    }
                    else
                    {
                        mButtonCareerInfo.Selected = true;
                        result = CareerPanelCategory.kJob;
                    }
                }
            }
            else if (!mButtonCareerInfo.Visible || (bDefaultToSchool && mButtonSchoolInfo.Visible))
            {
                mButtonCareerInfo.Selected = false;
                mButtonSchoolInfo.Selected = true;
                result = CareerPanelCategory.kSchool;
            }
            return result;
        }

        /// <summary>
        /// Builds the job or school view. An active career that is not retired goes to the active
        /// sub-panel, unless the school tab is showing a non-academic job. Otherwise the school tab
        /// reads the school entry and the text is filled in one of three modes: retired, rock star
        /// or regular. Regular mode then seeds the performance display and subscribes Update. With
        /// no entry, an age-based message is shown in place of the details.
        /// </summary>
        private void FillCareerInfo()
        {
            IOccupationEntry occupationEntry = mHudModel.CurrentOccupation;
            mHistoryInfoWindow.Visible = false;
            mDegreeHistoryWindow.Visible = false;
            if (occupationEntry != null && occupationEntry.IsActive && !occupationEntry.ShowRetiredCareerUI && (mPanelCategory != CareerPanelCategory.kSchool || occupationEntry.IsAcademicCareer))
            {
                mJobInfoWindow.Visible = false;
                mActiveCareerPanel.Visible = true;
                mActiveCareerPanel.FillInInfo();
                return;
            }
            mJobInfoWindow.Visible = true;
            mActiveCareerPanel.Visible = false;
            // Removed here and added back only at the end of the regular path, so repeated
            // refreshes do not stack the minute handler.
            mHudModel.MinuteChanged -= Update;
            mButtonGoToWork.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/Skewer:GoWork", new object[0]);
            if (mPanelCategory == CareerPanelCategory.kSchool)
            {
                occupationEntry = mHudModel.CurrentSchool;
                mButtonGoToWork.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/School:GoToSchool", new object[0]);
                mPerformanceTitle.Visible = false;
                mGradeTitle.Visible = true;
            }
            else
            {
                mPerformanceTitle.Visible = true;
                mGradeTitle.Visible = false;
            }
            if (occupationEntry != null)
            {
                bool showRetiredCareerUI = occupationEntry.ShowRetiredCareerUI;
                mCareerInfoWindow.Visible = true;
                mCareerProgressWindow.Visible = !showRetiredCareerUI;
                mRockStarCareerProgressWindow.Visible = (!showRetiredCareerUI && occupationEntry.ShowRockStarUI);
                mUnemployedText.Visible = false;
                mNoSchoolAvailable.Visible = false;
                mInBoardingSchool.Visible = false;
                mToddlerNoCareerText.Visible = false;
                mBabyNoCareerText.Visible = false;
                Window window = mCareerInfoWindow.GetChildByID((uint)ControlIDs.CareerIconWin, true) as Window;
                ImageDrawable imageDrawable = window.Drawable as ImageDrawable;
                ResourceKey resourceKey = ResourceKey.CreatePNGKey(occupationEntry.CareerIcon, 0u);
                imageDrawable.Image = UIManager.LoadUIImage(resourceKey);
                window.Invalidate();
                // The icon tooltip joins the career name and level, for example a career name then
                // "(4)".
                window.TooltipText = occupationEntry.CareerName + " (" + occupationEntry.CareerLevel.ToString() + ")";
                mCurrentJobText.Caption = occupationEntry.CurLevelJobTitle;
                mCurrentJobText.TooltipText = string.Empty;
                if (showRetiredCareerUI)
                {
                    mHourWagesText.Visible = true;
                    // When the pension pays every day it is shown as a daily amount. Otherwise it
                    // is multiplied into a weekly total, so 50 on 2 pay days shows as 100 weekly.
                    int pension = occupationEntry.PensionAmount();
                    int payDaysPerWeek = occupationEntry.PensionPayDaysInAWeek();
                    if (payDaysPerWeek == 7)
                    {
                        mHourWagesText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Services/Price:Recurring", new object[]
					{
						pension
					});
                    }
                    else
                    {
                        pension *= payDaysPerWeek;
                        mHourWagesText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Services/Price:WeeklyRecurring", new object[]
					{
						pension
					});
                    }
                    mButtonGoToWork.Visible = false;
                    mWorkHoursText.Visible = true;
                    mWorkHoursText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/Career:Retired", new object[0]);
                    EmptyDaysOfWeek();
                    FillStartTimeString(string.Empty, false);
                }
                else if (occupationEntry.ShowRockStarUI)
                {
                    mHourWagesText.Visible = false;
                    mButtonGoToWork.Visible = false;
                    mWorkHoursText.Visible = false;
                    EmptyDaysOfWeek();
                    Text timeTillWorkText = mCareerInfoWindow.GetChildByID((uint)ControlIDs.TextTimeTillWork, true) as Text;
                    if (timeTillWorkText != null)
                    {
                        timeTillWorkText.Visible = false;
                    }
                }
                else
                {
                    if (mPanelCategory == CareerPanelCategory.kJob)
                    {
                        mHourWagesText.Visible = true;
                        mHourWagesText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CareerSelection:Pay", new object[]
					{
						occupationEntry.PayPerHourOrStipend
					});
                    }
                    else
                    {
                        mHourWagesText.Visible = false;
                        if (!string.IsNullOrEmpty(occupationEntry.PerformanceGrade))
                        {
                            mGradeTitle.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/School:GradeTitle", new object[]
						{
							occupationEntry.PerformanceGrade
						});
                        }
                    }
                    mButtonGoToWork.Visible = true;
                    UpdateDaysofWeek(occupationEntry.DaysToWork, occupationEntry.DaysToHighlight);
                    mWorkHoursText.Visible = true;
                    mWorkHoursText.Caption = occupationEntry.StartTimeText + " - " + occupationEntry.FinishTimeText;
                    FillStartTimeString(occupationEntry.GetHoursTillWork, occupationEntry.MissingWork);
                    UpdateCurrentDayofWeek(mHudModel.CurrentDay);
                }
                // The progress area differs by mode. Rock star shows its own text, regular shows
                // the bars and factors, and retired shows neither.
                if (!showRetiredCareerUI)
                {
                    if (occupationEntry.ShowRockStarUI)
                    {
                        mCareerProgressWindow.Visible = false;
                        mRockStarCareerProgressWindow.Visible = true;
                        mRockStarCareerProgressText.Visible = true;
                        return;
                    }
                    mCareerProgressWindow.Visible = true;
                    mRockStarCareerProgressWindow.Visible = false;
                    mRockStarCareerProgressText.Visible = false;
                    // Passing the current performance seeds the bars and the previous value. The
                    // callers turn arrow animation off around this call, so it shows no arrow.
                    OnPerformanceChanged(occupationEntry, occupationEntry.Performance, 0f);
                    FillPerformanceMetric(occupationEntry.PerfFactors);
                    mHudModel.MinuteChanged += Update;
                    return;
                }
            }
            else
            {
                mCareerInfoWindow.Visible = false;
                mCareerProgressWindow.Visible = false;
                mRockStarCareerProgressWindow.Visible = false;
                mActiveCareerPanel.Visible = false;
                ISimDescription simDescription = mHudModel.GetSimDescription();
                mUnemployedText.Visible = false;
                mNoSchoolAvailable.Visible = false;
                mInBoardingSchool.Visible = false;
                mToddlerNoCareerText.Visible = false;
                mBabyNoCareerText.Visible = false;
                // The unemployed caption is set for every sim. It is shown only for young adults
                // and older, while younger ages get their own message.
                if (simDescription != null)
                {
                    if (GameUtils.IsUniversityWorld())
                    {
                        mUnemployedText.Caption = Responder.Instance.LocalizationModel.LocalizeString(simDescription.IsFemale, "Ui/Caption/HUD/CareerPanel:TermOverAcademicCareer", new object[0]);
                        Text descriptionText = mUnemployedText.GetChildByID((uint)ControlIDs.TextUnemployedDescription, true) as Text;
                        if (descriptionText != null)
                        {
                            descriptionText.Caption = Responder.Instance.LocalizationModel.LocalizeString(simDescription.IsFemale, "Ui/Caption/HUD/CareerPanel:TermOverDescription", new object[0]);
                        }
                    }
                    else
                    {
                        mUnemployedText.Caption = Responder.Instance.LocalizationModel.LocalizeString(simDescription.IsFemale, "Ui/Caption/HUD/CareerPanel:Unemployed", new object[0]);
                        Text descriptionText = mUnemployedText.GetChildByID((uint)ControlIDs.TextUnemployedDescription, true) as Text;
                        if (descriptionText != null)
                        {
                            if (GameUtils.IsFutureWorld())
                            {
                                descriptionText.Caption = Responder.Instance.LocalizationModel.LocalizeString(simDescription.IsFemale, "Ui/Caption/HUD/CareerPanel:UnemployedDescription_Future", new object[0]);
                            }
                            else
                            {
                                descriptionText.Caption = Responder.Instance.LocalizationModel.LocalizeString(simDescription.IsFemale, "Ui/Caption/HUD/CareerPanel:UnemployedDescription", new object[0]);
                            }
                        }
                    }
                    if (simDescription.Toddler)
                    {
                        mToddlerNoCareerText.Visible = true;
                        return;
                    }
                    if (simDescription.Baby)
                    {
                        mBabyNoCareerText.Visible = true;
                        return;
                    }
                    if (!simDescription.YoungAdultOrAbove)
                    {
                        if (simDescription.IsEnrolledInBoardingSchool())
                        {
                            mInBoardingSchool.Visible = true;
                            return;
                        }
                        mNoSchoolAvailable.Visible = true;
                        return;
                    }
                    else
                    {
                        mUnemployedText.Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the first afterschool activity of the sim, in the job info layout with a school
        /// icon, its days, hours and header text. Performance and wages are hidden, and minute
        /// updates stop. With no activity, the same age-based empty messages as the career view are
        /// used, except that no boarding school message appears.
        /// </summary>
        private void FillAfterschoolActivityInfo()
        {
            ISimDescription simDescription = mHudModel.GetSimDescription();
            List<IAfterschoolActivity> afterschoolActivities = simDescription.GetAfterschoolActivities;
            mJobInfoWindow.Visible = true;
            mHistoryInfoWindow.Visible = false;
            mActiveCareerPanel.Visible = false;
            mPerformanceTitle.Visible = false;
            mGradeTitle.Visible = false;
            mDegreeHistoryWindow.Visible = false;
            if (afterschoolActivities != null && afterschoolActivities.Count > 0)
            {
                IAfterschoolActivity afterschoolActivity = afterschoolActivities[0];
                mCareerInfoWindow.Visible = true;
                mHudModel.MinuteChanged -= Update;
                mCareerProgressWindow.Visible = false;
                mUnemployedText.Visible = false;
                mNoSchoolAvailable.Visible = false;
                mInBoardingSchool.Visible = false;
                mToddlerNoCareerText.Visible = false;
                mBabyNoCareerText.Visible = false;
                mHourWagesText.Visible = false;
                mGradeTitle.Visible = false;
                Window window = mCareerInfoWindow.GetChildByID((uint)ControlIDs.CareerIconWin, true) as Window;
                ImageDrawable imageDrawable = window.Drawable as ImageDrawable;
                ResourceKey resourceKey = ResourceKey.CreatePNGKey("w_simple_school_career_s", 0u);
                imageDrawable.Image = UIManager.LoadUIImage(resourceKey);
                window.Invalidate();
                window.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/School:AfterschoolActivityIconTooltip", new object[0]);
                mCurrentJobText.Caption = afterschoolActivity.GetHeaderText(simDescription);
                mCurrentJobText.TooltipText = afterschoolActivity.GetHeaderTooltipText(simDescription);
                mButtonGoToWork.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/School:GoToAfterschoolActivity", new object[0]);
                mButtonGoToWork.Visible = true;
                // Activity days come back in the same letter format that UpdateDaysofWeek reads.
                // Nothing is highlighted in the special colour.
                UpdateDaysofWeek(afterschoolActivity.GetActivityDaysAsString(simDescription), string.Empty);
                mWorkHoursText.Visible = true;
                mWorkHoursText.Caption = afterschoolActivity.GetWorkHoursText(simDescription);
                FillStartTimeString(string.Empty, false);
                UpdateCurrentDayofWeek(mHudModel.CurrentDay);
                return;
            }
            mCareerInfoWindow.Visible = false;
            mCareerProgressWindow.Visible = false;
            mActiveCareerPanel.Visible = false;
            mUnemployedText.Visible = false;
            mNoSchoolAvailable.Visible = false;
            mInBoardingSchool.Visible = false;
            mToddlerNoCareerText.Visible = false;
            mBabyNoCareerText.Visible = false;
            if (simDescription != null)
            {
                mUnemployedText.Caption = Responder.Instance.LocalizationModel.LocalizeString(simDescription.IsFemale, "Ui/Caption/HUD/CareerPanel:Unemployed", new object[0]);
                if (simDescription.Toddler)
                {
                    mToddlerNoCareerText.Visible = true;
                    return;
                }
                if (simDescription.Baby)
                {
                    mBabyNoCareerText.Visible = true;
                    return;
                }
                if (!simDescription.YoungAdultOrAbove)
                {
                    mNoSchoolAvailable.Visible = true;
                    return;
                }
                else
                {
                    mUnemployedText.Visible = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the degree list from scratch, with one entry layout per degree. Degrees with
        /// zero progress are left out. Each entry's window Tag holds its degree, which
        /// CreateDegreeTooltip reads back on hover.
        /// </summary>
        private void FillDegreeHistory()
        {
            mJobInfoWindow.Visible = false;
            mActiveCareerPanel.Visible = false;
            mHistoryInfoWindow.Visible = false;
            mUnemployedText.Visible = false;
            mToddlerNoCareerText.Visible = false;
            mDegreeHistoryWindow.Visible = true;
            mDegreeItemGrid.Clear();
            if (mHudModel.DegreeHistoryEntries.Count > 0)
            {
                foreach (IDegreeEntry current in mHudModel.DegreeHistoryEntries)
                {
                    if (current.Progress != 0f)
                    {
                        ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("HUDDegreeHistoryEntry", 0u);
                        Layout layout = UIManager.LoadLayout(resourceKey);
                        Window window = layout.GetWindowByExportID(1) as Window;
                        if (window != null)
                        {
                            mDegreeItemGrid.AddItem(new ItemGridCellItem(window, null));
                            Window iconWindow = window.GetChildByID(2u, true) as Window;
                            ImageDrawable imageDrawable = iconWindow.Drawable as ImageDrawable;
                            ResourceKey resourceKey2 = ResourceKey.CreatePNGKey(current.DegreeIcon, 0u);
                            imageDrawable.Image = UIManager.LoadUIImage(resourceKey2);
                            iconWindow.Invalidate();
                            Text captionText = window.GetChildByID(3u, true) as Text;
                            captionText.Caption = current.DegreeName;
                            FillBarController fillBarController = window.GetChildByID(152636179u, true) as FillBarController;
                            // The bar runs from 0 to 1, so Progress is a fraction: 0.25 fills a
                            // quarter.
                            fillBarController.Initialize(0f, 1f, 0f);
                            float progress = current.Progress;
                            if (current.IsDegreeCompleted)
                            {
                                fillBarController.MainColor = kFinishedDegreeProgressBarColor;
                                Window shadedWindow = window.GetChildByID(242308608u, true) as Window;
                                shadedWindow.ShadeColor = kFinishedDegreeBackgroundColor;
                                shadedWindow = (window.GetChildByID(242308832u, true) as Window);
                                shadedWindow.ShadeColor = kFinishedDegreeHeaderColor;
                                shadedWindow = (window.GetChildByID(7u, true) as Window);
                                shadedWindow.ShadeColor = kFinishedDegreeForgroundColor;
                            }
                            fillBarController.Value = progress;
                            WindowBase childByID = fillBarController.GetChildByID(245939296u, true);
                            if (childByID != null)
                            {
                                // Credits beyond the requirement are capped, and both numbers are
                                // scaled by 6. With 10 credits of 8 required, both arguments are
                                // 48; with 5 of 8 they are 30 and 48.
                                if (current.NumberOfCreditsTowardDegree > current.RequiredNumberOfCredit)
                                {
                                    childByID.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Academics/AcademicCareer:CourseCompletion", new object[]
								{
									current.RequiredNumberOfCredit * 6,
									current.RequiredNumberOfCredit * 6
								});
                                }
                                else
                                {
                                    childByID.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Academics/AcademicCareer:CourseCompletion", new object[]
								{
									current.NumberOfCreditsTowardDegree * 6,
									current.RequiredNumberOfCredit * 6
								});
                                }
                            }
                            captionText = (window.GetChildByID(4u, true) as Text);
                            // The grade text key is built by appending CurrentGpaAsString to a
                            // fixed prefix.
                            captionText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/School:Grade" + current.CurrentGpaAsString, new object[0]);
                            window.CreateTooltipCallbackFunction = CreateDegreeTooltip;
                            window.Tag = current;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the career history list. When EP4 is installed and the sim graduated, a
        /// graduation entry comes first, then one entry for each past career. Any entry that
        /// matches the current occupation's guid is left out, because it appears on the job tab.
        /// </summary>
        private void FillCareerHistory()
        {
            mJobInfoWindow.Visible = false;
            mActiveCareerPanel.Visible = false;
            mUnemployedText.Visible = false;
            mToddlerNoCareerText.Visible = false;
            mDegreeHistoryWindow.Visible = false;
            mHistoryInfoWindow.Visible = true;
            mHistoryItemGrid.Clear();
            if (GameUtils.IsInstalled(ProductVersion.EP4))
            {
                GraduationType graduationType = mHudModel.GraduationType;
                if (GraduationTypeUtils.IsTypeGraduated(graduationType))
                {
                    ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("HUDCareerPanelHistoryEntry", 0u);
                    Layout layout = UIManager.LoadLayout(resourceKey);
                    Window window = layout.GetWindowByExportID(1) as Window;
                    if (window != null)
                    {
                        ISimDescription simDescription = mHudModel.GetSimDescription();
                        string careerPanelIconName;
                        string historyCaption;
                        // A boarding school graduation supplies its own icon and text. Otherwise
                        // the alma mater name sits above a caption looked up by the graduation
                        // type's name.
                        if (simDescription.HasGraduatedBoardingSchool)
                        {
                            careerPanelIconName = simDescription.BoardingSchoolCareerPanelIconName;
                            historyCaption = simDescription.BoardingSchoolCareerPanelText;
                        }
                        else
                        {
                            careerPanelIconName = "w_simple_school_career_s";
                            historyCaption = simDescription.AlmaMaterName + "\n" + Responder.Instance.LocalizationModel.LocalizeString(simDescription.IsFemale, "Ui/Caption/HudCareer/CareerHistory:" + graduationType.ToString(), new object[0]);
                        }
                        Window iconWindow = window.GetChildByID(2u, true) as Window;
                        ImageDrawable imageDrawable = iconWindow.Drawable as ImageDrawable;
                        ResourceKey resourceKey2 = ResourceKey.CreatePNGKey(careerPanelIconName, 0u);
                        imageDrawable.Image = UIManager.LoadUIImage(resourceKey2);
                        iconWindow.Invalidate();
                        Text captionText = window.GetChildByID(3u, true) as Text;
                        captionText.Caption = historyCaption;
                        iconWindow = (window.GetChildByID(7u, true) as Window);
                        iconWindow.Visible = false;
                        mHistoryItemGrid.AddItem(new ItemGridCellItem(window, null));
                    }
                }
            }
            if (mHudModel.CareerHistoryEntries.Count > 0)
            {
                foreach (IOccupationEntry current in mHudModel.CareerHistoryEntries)
                {
                    if (mHudModel.CurrentOccupation == null || current.CareerGuid != mHudModel.CurrentOccupation.CareerGuid)
                    {
                        ResourceKey resourceKey3 = ResourceKey.CreateUILayoutKey("HUDCareerPanelHistoryEntry", 0u);
                        Layout layout = UIManager.LoadLayout(resourceKey3);
                        Window window = layout.GetWindowByExportID(1) as Window;
                        if (window != null)
                        {
                            Window iconWindow = window.GetChildByID(2u, true) as Window;
                            ImageDrawable imageDrawable2 = iconWindow.Drawable as ImageDrawable;
                            ResourceKey resourceKey4 = ResourceKey.CreatePNGKey(current.CareerIcon, 0u);
                            imageDrawable2.Image = UIManager.LoadUIImage(resourceKey4);
                            iconWindow.Invalidate();
                            Text fieldText = window.GetChildByID(3u, true) as Text;
                            fieldText.Caption = current.CurLevelJobTitle;
                            fieldText = (window.GetChildByID(4u, true) as Text);
                            string localizeKey = "Ui/Caption/CareerSelection:Pay";
                            // Active careers show a stipend line only when the stipend is
                            // positive. Otherwise the key is emptied and the wage text keeps its
                            // layout default.
                            if (current.IsActive)
                            {
                                localizeKey = ((current.PayPerHourOrStipend > 0f) ? "Ui/Tooltip/HUD/ActiveCareer:Stipend" : string.Empty);
                            }
                            if (!string.IsNullOrEmpty(localizeKey))
                            {
                                fieldText.Caption = Responder.Instance.LocalizationModel.LocalizeString(localizeKey, new object[]
						{
							current.PayPerHourOrStipend
						});
                            }
                            fieldText = (window.GetChildByID(6u, true) as Text);
                            fieldText.Caption = current.CareerLevel.ToString();
                            fieldText = (window.GetChildByID(5u, true) as Text);
                            // A branch named "Base", or no branch, has no branch caption, so child
                            // window 7 is hidden.
                            if (current.CurLevelBranchName != null && !current.CurLevelBranchName.Equals("Base"))
                            {
                                fieldText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Excel/Careers/CareerList:" + current.CurLevelBranchName, new object[0]);
                            }
                            else
                            {
                                iconWindow = (window.GetChildByID(7u, true) as Window);
                                iconWindow.Visible = false;
                            }
                            mHistoryItemGrid.AddItem(new ItemGridCellItem(window, null));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the factor rows, loading one entry layout for each factor. The factor text's
        /// Tag holds the integer value, which the tooltip code checks with "is int". The value also
        /// picks the icon. An open factor tooltip is handed each factor's name, description and
        /// value through UpdateTip.
        /// </summary>
        private void FillPerformanceMetric(List<PerfFactor> factors)
        {
            mFactorsItemGrid.Clear();
            if (factors != null && factors.Count > 0)
            {
                for (int i = 0; i < factors.Count; i++)
                {
                    ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("HUDCareerPanelFactorsEntry", 0u);
                    Layout layout = UIManager.LoadLayout(resourceKey);
                    Window window = layout.GetWindowByExportID(1) as Window;
                    if (window != null)
                    {
                        Text factorText = window.GetChildByID(2u, true) as Text;
                        if (factorText != null)
                        {
                            factorText.TooltipText = factors[i].PerformanceDescription;
                            factorText.Caption = factors[i].PerformanceName;
                            factorText.Tag = factors[i].PerformanceValue;
                        }
                        Window factorImageWindow = window.GetChildByID(3u, true) as Window;
                        factorText.Tag = factors[i].PerformanceValue;
                        ImageDrawable imageDrawable = factorImageWindow.Drawable as ImageDrawable;
                        // The value is shifted by 3 into the seven-slot array: -3 uses slot 0, 0
                        // uses slot 3 and 3 uses slot 6.
                        imageDrawable.Image = mFactorImages[factors[i].PerformanceValue + 3];
                        mFactorsItemGrid.AddItem(new ItemGridCellItem(window, null));
                        if (mTooltip != null && mTooltip is CareerFactorTooltip)
                        {
                            CareerFactorTooltip careerFactorTooltip = mTooltip as CareerFactorTooltip;
                            careerFactorTooltip.UpdateTip(factors[i].PerformanceName, factors[i].PerformanceDescription, factors[i].PerformanceValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overload for the model's JobTrackingUpdated event, which always allows flashing.
        /// </summary>
        private void UpdateTrackerButton()
        {
            UpdateTrackerButton(true);
        }

        /// <summary>
        /// Shows the tracker button only for occupations that use it. Its tooltip depends on
        /// whether tasks exist, jobs are available, or neither, and with neither the button is
        /// disabled and its pulse is hidden. A changed tooltip marks news: with flashable set, the
        /// button pulses when the panel is visible, and the HUD career state flashes when it is
        /// not.
        /// </summary>
        private void UpdateTrackerButton(bool flashable)
        {
            IOccupationEntry currentOccupation = mHudModel.CurrentOccupation;
            if (currentOccupation != null && currentOccupation.UsesJobTracker)
            {
                mJobTrackerButton.Visible = true;
                string tooltipText = mJobTrackerButton.TooltipText;
                mJobTrackerButton.Enabled = true;
                if (currentOccupation.ActiveJobTasks.Count > 0)
                {
                    mJobTrackerButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/JobTracker:ToggleOnOff", new object[0]);
                }
                else if (currentOccupation.NumActiveJobs > 0)
                {
                    mJobTrackerButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/ActiveCareer/TaskTracking:ActiveJobsAvailable", new object[]
				{
					currentOccupation.NumActiveJobs
				});
                }
                else
                {
                    mJobTrackerPulseButton.Visible = false;
                    mJobTrackerButton.Enabled = false;
                    mJobTrackerButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/Career:NoJobsAvailable", new object[0]);
                    return;
                }
                if (tooltipText != mJobTrackerButton.TooltipText && flashable)
                {
                    if (mUpdateControls)
                    {
                        mJobTrackerPulseButton.Visible = true;
                        return;
                    }
                    HudController.FlashInfoState(InfoState.Career, FlashLevel.Neutral);
                    return;
                }
            }
            else
            {
                mJobTrackerButton.Visible = false;
            }
        }

        /// <summary>
        /// Hides every day letter and every holiday icon. The first range runs from TextDaySunday
        /// to TextDaySaturday, and the second from SundayHolidayImage to SaturdayHolidayImage.
        /// </summary>
        private void EmptyDaysOfWeek()
        {
            for (uint dayTextId = 106061633u; dayTextId <= 106061639u; dayTextId += 1u)
            {
                Text dayText = mCareerInfoWindow.GetChildByID(dayTextId, true) as Text;
                dayText.Visible = false;
            }
            for (uint holidayImageId = 106061681u; holidayImageId <= 106061687u; holidayImageId += 1u)
            {
                WindowBase childByID = mCareerInfoWindow.GetChildByID(holidayImageId, true);
                childByID.Visible = false;
            }
        }

        /// <summary>
        /// Shows all seven day letters in the regular colour, then recolours the days named in each
        /// string. U is Sunday, M Monday, T Tuesday, W Wednesday, R Thursday, F Friday and S
        /// Saturday. Other letters are ignored. For example, workDays "MWF" with highlightDays "F"
        /// shows Monday and Wednesday in the highlight colour and Friday in the special colour.
        /// </summary>
        private void UpdateDaysofWeek(string workDays, string highlightDays)
        {
            for (uint dayTextId = 106061633u; dayTextId <= 106061639u; dayTextId += 1u)
            {
                Text dayText = mCareerInfoWindow.GetChildByID(dayTextId, true) as Text;
                dayText.TextColor = kTextRegularColor;
                dayText.AutoSize(false);
                dayText.Visible = true;
            }
            char[] days = workDays.ToCharArray();
            for (int i = 0; i < days.Length; i++)
            {
                char c = days[i];
                uint workDayTextId = 0u;
                char c2 = c;
                switch (c2)
                {
                    case 'U':
                        workDayTextId = 106061633u;
                        break;
                    case 'M':
                        workDayTextId = 106061634u;
                        break;
                    case 'N':
                    case 'O':
                    case 'P':
                    case 'Q':
                    case 'V':
                        break;
                    case 'R':
                        workDayTextId = 106061637u;
                        break;
                    case 'S':
                        workDayTextId = 106061639u;
                        break;
                    case 'T':
                        workDayTextId = 106061635u;
                        break;
                    case 'W':
                        workDayTextId = 106061636u;
                        break;
                    case 'F':
                        workDayTextId = 106061638u;
                        break;
                }
                if (workDayTextId > 0u)
                {
                    Text dayText = mCareerInfoWindow.GetChildByID(workDayTextId, true) as Text;
                    if (dayText != null)
                    {
                        dayText.TextColor = kTextHighLightColor;
                    }
                }
            }
            days = highlightDays.ToCharArray();
            for (int j = 0; j < days.Length; j++)
            {
                char c = days[j];
                uint highlightDayTextId = 0u;
                char c3 = c;
                switch (c3)
                {
                    case 'U':
                        highlightDayTextId = 106061633u;
                        break;
                    case 'M':
                        highlightDayTextId = 106061634u;
                        break;
                    case 'N':
                    case 'O':
                    case 'P':
                    case 'Q':
                    case 'V':
                        break;
                    case 'R':
                        highlightDayTextId = 106061637u;
                        break;
                    case 'S':
                        highlightDayTextId = 106061639u;
                        break;
                    case 'T':
                        highlightDayTextId = 106061635u;
                        break;
                    case 'W':
                        highlightDayTextId = 106061636u;
                        break;
                    case 'F':
                        highlightDayTextId = 106061638u;
                        break;
                }
                if (highlightDayTextId > 0u)
                {
                    Text dayText = mCareerInfoWindow.GetChildByID(highlightDayTextId, true) as Text;
                    if (dayText != null)
                    {
                        dayText.TextColor = kTextSpecialColor;
                    }
                }
            }
        }

        /// <summary>
        /// currentDay is an offset from Sunday, so 0 shows the arrow at ArrowDaysStart and 6 shows
        /// it at ArrowDaysEnd. All seven arrows are hidden first, so exactly one stays visible.
        /// Holiday icons are then laid out over the day letters.
        /// </summary>
        private void UpdateCurrentDayofWeek(int currentDay)
        {
            Window arrowWindow = mCareerInfoWindow.GetChildByID(106061649u, true) as Window;
            for (uint arrowId = 106061649u; arrowId <= 106061655u; arrowId += 1u)
            {
                arrowWindow = (mCareerInfoWindow.GetChildByID(arrowId, true) as Window);
                arrowWindow.Visible = false;
            }
            uint currentDayArrowId = (uint)(106061649 + currentDay);
            arrowWindow = (mCareerInfoWindow.GetChildByID(currentDayArrowId, true) as Window);
            arrowWindow.Visible = true;
            UpdateHolidays(106061680u, 106061632u, mDaysOfTheWeekTooltipMask, 106061632u, mWidthDelta);
        }

        /// <summary>
        /// Places and fills the seven holiday icons for this week. Each day d from 1 to 7 uses the
        /// image at baseHolidayID plus d and the day text at baseWeekText plus d. Holidays come
        /// from a dictionary keyed by that same d. A day with a holiday shows the season's image
        /// and puts the Season in the tooltip source's Tag, which the tooltip code looks for, and a
        /// day without one clears the Tag.
        /// </summary>
        internal static void UpdateHolidays(uint baseHolidayID, uint baseWeekTooltipSource, WindowBase parentWindow, uint baseWeekText, float widthDelta)
        {
            Dictionary<int, Season> thisWeeksHolidays = Responder.Instance.HudModel.ThisWeeksHolidays;
            for (uint day = 1u; day <= 7u; day += 1u)
            {
                Window holidayImage = parentWindow.GetChildByID(baseHolidayID + day, true) as Window;
                WindowBase childByID = parentWindow.GetChildByID(baseWeekTooltipSource + day, true);
                WindowBase childByID2 = parentWindow.GetChildByID(baseWeekText + day, true);
                // The icon is the day text's width plus widthDelta. It is at least 22 square, and
                // it is lifted by half its size so it sits above the letter.
                float iconSize = childByID2.Area.Width + widthDelta;
                SimIFace.Vector2 dayTextPosition = holidayImage.Parent.ScreenToWindow(childByID2.WindowToScreen(new SimIFace.Vector2(0f, 0f)));
                SimIFace.Rect area = default(SimIFace.Rect);
                if (iconSize < 22f)
                {
                    // A small icon is widened to 22 and centred on the letter. For example, a
                    // width of 18 moves its left edge 2 units left of the text, and the top
                    // becomes -11.
                    float iconLeft = dayTextPosition.x + (iconSize - 22f) / 2f;
                    iconSize = 22f;
                    area.SetPosition(iconLeft, (float)(-(float)Math.Floor((double)(iconSize / 2f))));
                }
                else
                {
                    area.SetPosition(dayTextPosition.x, (float)(-(float)Math.Floor((double)(iconSize / 2f))));
                }
                area.Width = iconSize;
                area.Height = iconSize;
                holidayImage.Area = area;
                Season season;
                if (thisWeeksHolidays.TryGetValue((int)day, out season))
                {
                    childByID.Tag = season;
                    holidayImage.SetImage("glb_i_" + season.ToString() + "Holiday", ProductVersion.EP8);
                    holidayImage.Visible = true;
                }
                else
                {
                    childByID.Tag = null;
                    holidayImage.Visible = false;
                }
            }
        }

        /// <summary>
        /// Always shows the time-till-work text. A missed-work state uses the alert colour read
        /// from the layout. An empty string clears it, as in the retired and afterschool views.
        /// </summary>
        private void FillStartTimeString(string startTime, bool bHighlighted)
        {
            Text timeTillWorkText = mCareerInfoWindow.GetChildByID((uint)ControlIDs.TextTimeTillWork, true) as Text;
            if (timeTillWorkText != null)
            {
                timeTillWorkText.Caption = startTime;
                timeTillWorkText.TextColor = (bHighlighted ? mStartTimeAlertColor : mStartTimeRegularColor);
                timeTillWorkText.Visible = true;
            }
        }

        /// <summary>
        /// Stops any arrow sequence at once. With the fade durations at 0 the arrows vanish without
        /// fading, and the show paths restore the saved duration before the next arrow. The active
        /// sub-panel's arrows are reset as well.
        /// </summary>
        private void ResetArrows()
        {
            mbArrowAnimationStarted = false;
            mProgressUpArrowFadeEffect.Duration = 0f;
            mProgressUpArrow2FadeEffect.Duration = 0f;
            mProgressDownArrowFadeEffect.Duration = 0f;
            mProgressDownArrow2FadeEffect.Duration = 0f;
            mProgressUpArrow.Visible = false;
            mProgressDownArrow.Visible = false;
            mProgressUpArrow2.Visible = false;
            mProgressDownArrow2.Visible = false;
            if (mActiveCareerPanel != null)
            {
                mActiveCareerPanel.ResetArrows();
            }
        }

        /// <summary>
        /// Returns a non-zero value made from what the hovered control's tooltip would show, or 0
        /// for no tooltip. Job title, hours and performance return the career guid plus its level,
        /// so a guid G at level 3 gives G+3. Retired careers return no hours or performance
        /// tooltip. Holiday days and afterschool day letters are checked after the
        /// occupation-specific controls.
        /// </summary>
        public override ulong ShouldShowTooltip(SimIFace.Vector2 mousePosition, WindowBase mousedOverWindow)
        {
            IOccupationEntry occupationEntry = mHudModel.CurrentOccupation;
            // The school tab reads the school, and every other tab reads the current occupation.
            // The same rule appears in CreateTooltip.
            if (mHudModel.CurrentSchool != null && mPanelCategory == CareerPanelCategory.kSchool)
            {
                occupationEntry = mHudModel.CurrentSchool;
            }
            if (occupationEntry != null)
            {
                switch (mousedOverWindow.ID)
                {
                    case (uint)ControlIDs.TextCurrentJobTitle:
                        return occupationEntry.CareerGuid + (ulong)occupationEntry.CareerLevel;
                    case (uint)ControlIDs.TextWorkHours:
                    case (uint)ControlIDs.PerformanceTooltipMask:
                        if (occupationEntry.ShowRetiredCareerUI)
                        {
                            return 0ul;
                        }
                        return occupationEntry.CareerGuid + (ulong)occupationEntry.CareerLevel;
                    case (uint)ControlIDs.DaysToWorkTooltipMask:
                        if (!string.IsNullOrEmpty(occupationEntry.DaysToWorkTooltip))
                        {
                            return (ulong)occupationEntry.DaysToWorkTootlipHeader.GetHashCode();
                        }
                        return 0ul;
                    case (uint)ControlIDs.TextHourWages:
                        return mousedOverWindow.ID;
                    case (uint)ControlIDs.PerfFactTooltipMask:
                        {
                            ItemGridCellItem itemGridCellItem = default(ItemGridCellItem);
                            // The mouse position is converted from the parent's space into the
                            // factor grid's space to find the row under the cursor.
                            if (mFactorsItemGrid.GetItemAtPosition(mFactorsItemGrid.ScreenToWindow(Parent.WindowToScreen(mousePosition)), ref itemGridCellItem))
                            {
                                Text factorText = itemGridCellItem.mWin.GetChildByID(2u, true) as Text;
                                if (factorText != null && factorText.Tag is int)
                                {
                                    return (ulong)factorText.Caption.GetHashCode();
                                }
                            }
                            return 0ul;
                        }
                }
            }
            if (GameUtils.IsInstalled(ProductVersion.EP8) && mousedOverWindow.Tag is Season)
            {
                return (ulong)((Season)mousedOverWindow.Tag).ToString().GetHashCode();
            }
            if (mPanelCategory == CareerPanelCategory.kAfterschoolActivity)
            {
                ISimDescription simDescription = mHudModel.GetSimDescription();
                List<IAfterschoolActivity> afterschoolActivities = simDescription.GetAfterschoolActivities;
                if (afterschoolActivities != null && afterschoolActivities.Count > 0)
                {
                    // Activity names are listed Monday first, so Sunday is index 6, not 0.
                    List<string> activityNamesByDay = afterschoolActivities[0].GetActivityNamesByDay(simDescription);
                    string activityName = string.Empty;
                    switch (mousedOverWindow.ID)
                    {
                        case (uint)ControlIDs.TextWorkHours:
                            return (ulong)simDescription.SimDescriptionId.ToString().GetHashCode();
                        case (uint)ControlIDs.TextDayMonday:
                            activityName = activityNamesByDay[0];
                            break;
                        case (uint)ControlIDs.TextDayTuesday:
                            activityName = activityNamesByDay[1];
                            break;
                        case (uint)ControlIDs.TextDayWednesday:
                            activityName = activityNamesByDay[2];
                            break;
                        case (uint)ControlIDs.TextDayThursday:
                            activityName = activityNamesByDay[3];
                            break;
                        case (uint)ControlIDs.TextDayFriday:
                            activityName = activityNamesByDay[4];
                            break;
                        case (uint)ControlIDs.TextDaySaturday:
                            activityName = activityNamesByDay[5];
                            break;
                        case (uint)ControlIDs.TextDaySunday:
                            activityName = activityNamesByDay[6];
                            break;
                    }
                    if (activityName != string.Empty)
                    {
                        return (ulong)activityName.GetHashCode();
                    }
                }
            }
            return 0ul;
        }

        /// <summary>
        /// Hover callback for degree entries, set in FillDegreeHistory. It finds the grid cell
        /// under the mouse and shows the localized description of the degree stored in that cell's
        /// Tag, or no tooltip when nothing matches.
        /// </summary>
        private Tooltip CreateDegreeTooltip(SimIFace.Vector2 mousePosition, WindowBase mousedOverWindow, ref SimIFace.Vector2 tooltipPosition)
        {
            ItemGridCellItem itemGridCellItem = default(ItemGridCellItem);
            if (mDegreeItemGrid.GetItemAtPosition(mDegreeItemGrid.ScreenToWindow(mDegreeHistoryWindow.WindowToScreen(mousePosition)), ref itemGridCellItem) && itemGridCellItem.mWin != null)
            {
                IDegreeEntry degreeEntry = itemGridCellItem.mWin.Tag as IDegreeEntry;
                if (degreeEntry != null)
                {
                    return new SimpleTextTooltip(Responder.Instance.LocalizationModel.LocalizeString(degreeEntry.DegreeDescriptionKey, new object[0]));
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the tooltip for the hovered control, reading the same occupation as
        /// ShouldShowTooltip and storing the result in mTooltip. The holiday text and the
        /// afterschool activity text are built only when no control-specific tooltip was made. When
        /// both apply, they are joined with a blank line.
        /// </summary>
        public override Tooltip CreateTooltip(SimIFace.Vector2 mousePosition, WindowBase mousedOverWindow, ref SimIFace.Vector2 tooltipPosition)
        {
            string title = string.Empty;
            string description = string.Empty;
            IOccupationEntry occupationEntry = mHudModel.CurrentOccupation;
            if (mHudModel.CurrentSchool != null && mPanelCategory == CareerPanelCategory.kSchool)
            {
                occupationEntry = mHudModel.CurrentSchool;
            }
            uint id = mousedOverWindow.ID;
            switch (id)
            {
                case (uint)ControlIDs.TextCurrentJobTitle:
                    {
                        title = mousedOverWindow.Caption;
                        ISimDescription simDescription = Responder.Instance.HudModel.GetSimDescription();
                        description = Responder.Instance.LocalizationModel.LocalizeString(occupationEntry.IsOwnerFemale, occupationEntry.CurLevelDescription, new object[]
					{
						simDescription
					});
                        mTooltip = new TitleDescriptionTooltip(title, description, 300);
                        break;
                    }
                // Retired sims get pension wording, daily or weekly to match the pension caption.
                // Everyone else gets the hourly wage wording.
                case (uint)ControlIDs.TextHourWages:
                    if (occupationEntry.ShowRetiredCareerUI)
                    {
                        title = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/Career:RetiredWageTitle", new object[0]);
                        int payDays = occupationEntry.PensionPayDaysInAWeek();
                        if (payDays == 7)
                        {
                            description = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/Career:RetiredWageDescription", new object[0]);
                        }
                        else
                        {
                            description = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/Career:WeeklyRetiredWageDescription", new object[0]);
                        }
                    }
                    else
                    {
                        title = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/Career:HourWageTitle", new object[0]);
                        description = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/Career:HourWageDescription", new object[0]);
                    }
                    mTooltip = new TitleDescriptionTooltip(title, description, 300);
                    break;
                // The schedule tooltip repeats the hours caption, then adds the carpool or school
                // bus time. Afterschool activities have no pickup line.
                case (uint)ControlIDs.TextWorkHours:
                    if (mPanelCategory == CareerPanelCategory.kJob)
                    {
                        title = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/Career:ScheduleTitle", new object[0]);
                        description = mousedOverWindow.Caption + "\n" + Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Hud/Career:CarpoolArrives", new object[]
					{
						occupationEntry.CarpoolTime
					});
                    }
                    else if (mPanelCategory == CareerPanelCategory.kAfterschoolActivity)
                    {
                        title = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/CareerPanel:AfterschoolActivitiesHoursCaption", new object[0]);
                        description = mousedOverWindow.Caption + "\n" + Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/CareerPanel:AfterschoolActivitiesHoursDescription", new object[0]);
                    }
                    else
                    {
                        title = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/School:ScheduleTitle", new object[0]);
                        description = mousedOverWindow.Caption + "\n" + Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Hud/School:SchoolBusArrives", new object[]
					{
						occupationEntry.CarpoolTime
					});
                    }
                    mTooltip = new TitleDescriptionTooltip(title, description, 300);
                    break;
                // Only the job tab gives a days-to-work tooltip. On other tabs no tooltip is made
                // here.
                case (uint)ControlIDs.DaysToWorkTooltipMask:
                    if (mPanelCategory == CareerPanelCategory.kJob)
                    {
                        title = occupationEntry.DaysToWorkTootlipHeader;
                        description = occupationEntry.DaysToWorkTooltip;
                        mTooltip = new TitleDescriptionTooltip(title, description, 300);
                    }
                    break;
                case (uint)ControlIDs.PerformanceTooltipMask:
                    title = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/Career:PerformanceTitle", new object[0]);
                    if (mPanelCategory == CareerPanelCategory.kJob)
                    {
                        description = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/Career:PerformanceDescription", new object[0]);
                    }
                    else
                    {
                        description = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/School:PerformanceDescription", new object[0]);
                    }
                    mTooltip = new TitleDescriptionTooltip(title, description, 300);
                    break;
                case (uint)ControlIDs.PerfFactTooltipMask:
                    {
                        ItemGridCellItem itemGridCellItem = default(ItemGridCellItem);
                        if (mFactorsItemGrid.GetItemAtPosition(mFactorsItemGrid.ScreenToWindow(Parent.WindowToScreen(mousePosition)), ref itemGridCellItem))
                        {
                            Text factorText = itemGridCellItem.mWin.GetChildByID(2u, true) as Text;
                            if (factorText != null && factorText.Tag is int)
                            {
                                mTooltip = new CareerFactorTooltip(factorText.Caption, factorText.TooltipText, (int)factorText.Tag);
                            }
                        }
                        break;
                    }
            }
            string simpleText = string.Empty;
            if (mTooltip == null && GameUtils.IsInstalled(ProductVersion.EP8) && mousedOverWindow.Tag is Season)
            {
                // The hovered window is a day text, so its ID minus the Sunday text ID is the
                // weekday from 0 to 6. Subtracting the current day and wrapping gives days until
                // the holiday: Tuesday (2) seen on day 5 gives -3, then 4.
                int daysAway = (int)id - 106061633 - mHudModel.CurrentDay;
                if (daysAway < 0)
                {
                    daysAway += 7;
                }
                ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
                string arg = localizationModel.LocalizeString("Ui/Tooltips/CareerPanel:" + ((Season)mousedOverWindow.Tag).ToString() + "Holiday", new object[0]);
                if (daysAway == 0)
                {
                    simpleText = localizationModel.LocalizeString("Ui/Tooltips/CareerPanel:FestivalTodayString", new object[]
				{
					arg
				});
                }
                else
                {
                    simpleText = localizationModel.LocalizeString("Ui/Tooltips/CareerPanel:FestivalString", new object[]
				{
					daysAway,
					arg
				});
                }
            }
            if (mTooltip == null && mPanelCategory == CareerPanelCategory.kAfterschoolActivity)
            {
                ISimDescription simDescription2 = mHudModel.GetSimDescription();
                List<IAfterschoolActivity> afterschoolActivities = simDescription2.GetAfterschoolActivities;
                if (afterschoolActivities != null && afterschoolActivities.Count > 0)
                {
                    List<string> activityNamesByDay = afterschoolActivities[0].GetActivityNamesByDay(simDescription2);
                    string activityName = string.Empty;
                    switch (id)
                    {
                        case (uint)ControlIDs.TextDayMonday:
                            activityName = activityNamesByDay[0];
                            break;
                        case (uint)ControlIDs.TextDayTuesday:
                            activityName = activityNamesByDay[1];
                            break;
                        case (uint)ControlIDs.TextDayWednesday:
                            activityName = activityNamesByDay[2];
                            break;
                        case (uint)ControlIDs.TextDayThursday:
                            activityName = activityNamesByDay[3];
                            break;
                        case (uint)ControlIDs.TextDayFriday:
                            activityName = activityNamesByDay[4];
                            break;
                        case (uint)ControlIDs.TextDaySaturday:
                            activityName = activityNamesByDay[5];
                            break;
                        case (uint)ControlIDs.TextDaySunday:
                            activityName = activityNamesByDay[6];
                            break;
                    }
                    if (!string.IsNullOrEmpty(simpleText))
                    {
                        simpleText += "\n\n";
                    }
                    simpleText += activityName;
                }
            }
            if (!string.IsNullOrEmpty(simpleText))
            {
                mTooltip = new SimpleTextTooltip(simpleText);
            }
            return mTooltip;
        }

        /// <summary>
        /// Dropping the stored tooltip means FillPerformanceMetric stops updating it, and the next
        /// CreateTooltip starts from null.
        /// </summary>
        public override void NotifyTooltipHidden()
        {
            mTooltip = null;
        }
    }
}
