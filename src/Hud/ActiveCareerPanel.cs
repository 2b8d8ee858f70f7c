/*
 * Shows the active Sim's current occupation in a HUD panel. The panel covers the title, icon,
 * hours, pay, workdays, responsibilities and one of two progress displays: an experience bar that
 * fills up, or, for academic careers, a vertical performance bar with fading trend arrows. Init
 * looks up every child control by ID, wires the button, fade, cheat-drag and visibility handlers,
 * lays out the grade markers, and then calls FillInInfo. While the panel is visible, FillInInfo
 * refills everything from IHudModel.CurrentOccupation and subscribes Update to MinuteChanged, so
 * the countdown text and the day arrow refresh every game minute. Experience gains animate through
 * a simulator task running IncrementPointsOverTimeToTarget, coordinated through mTaskID.
 * CreateTooltip and ShouldShowTooltip both switch on the hovered control's ID.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using System;
using System.Collections.Generic;

namespace Sims3.UI.Hud
{
    /// <summary>
    /// A HUD panel that also supplies its own tooltips through ITooltippable, using the hovered
    /// child window's ID to pick the content.
    /// </summary>
    class ActiveCareerPanel : Panel, ITooltippable
    {
        // Fields
        public const float cMaxPerformance = 100f;
        /// <summary>
        /// Occupation performance is treated as lying in cMinPerformance..cMaxPerformance. The
        /// academic code maps it onto 0..100 with (p + cMaxPerformance) / 2, so -100 becomes 0, 0
        /// becomes 50 and 100 becomes 100.
        /// </summary>
        public const float cMinPerformance = -100f;
        /// <summary>
        /// UpdatePerformance compares the gap between the experience bar and its target with this
        /// value. Smaller gaps are only added up in mPendingExpLevel and start no fill animation.
        /// The bar runs 0..1, so 0.035 is 3.5% of its length.
        /// </summary>
        [Tunable, TunableComment("Min XP gain for XP Bar refresh.")]
        private static float kMinXPGainForRefresh = 0.035f;
        /// <summary>
        /// Colours for the time-till-work text that Update chooses between, depending on whether
        /// the occupation reports missing work.
        /// </summary>
        private static readonly Color kTextRegularColor = new Color(0xff0a2366);
        private static readonly Color kTextMissingWorkColor = new Color(0xffb50744);
        /// <summary>
        /// Fill colours for the academic performance bar. UpdatePerformance uses the first below
        /// the model's grade C percentage and the second at or above it.
        /// </summary>
        private static readonly Color kLessThanCGradeColor = new Color(0xffff644f);
        private static readonly Color kCGradeOrBetterColor = new Color(0xff8cff5c);
        private IHudModel mHudModel;
        private Text mTitleText;
        private Text mWorkHoursText;
        private Text mStipendText;
        private Text mWeeklyStipendText;
        private Text mTimeTillWorkText;
        private Text mSkillBasedCareerTotalText;
        private Text mSkillBasedCareerTargetText;
        private FillBarController mExperienceBarController;
        private Window mPerformaceBarController;
        /// <summary>
        /// Four marker windows for the A, B, C and D thresholds, filled from consecutive IDs in
        /// Init.
        /// </summary>
        private Window[] mGradeIndicatorBars = new Window[4];
        /// <summary>
        /// Five tooltip regions, for A, B, C, D and F, stacked between the markers by Init.
        /// </summary>
        private Window[] mGradeTooltipWindows = new Window[5];
        private FillBarController mProgressFillUp;
        private Window mProgressUpArrow;
        private Window mProgressUpArrow2;
        private Window mProgressDownArrow;
        private Window mProgressDownArrow2;
        /// <summary>
        /// Simulator object ID of the running fill-animation task, or InvalidObjectGuid when none
        /// is running. UpdatePerformance starts a task only while this is invalid, and resetting it
        /// makes a running task return at its next step.
        /// </summary>
        private ObjectGuid mTaskID = ObjectGuid.InvalidObjectGuid;
        private FadeEffect mProgressUpArrowFadeEffect;
        private FadeEffect mProgressUpArrow2FadeEffect;
        private FadeEffect mProgressDownArrowFadeEffect;
        private FadeEffect mProgressDownArrow2FadeEffect;
        /// <summary>
        /// Replaced in Init by the authored duration of the first up arrow's fade effect.
        /// ResetArrows sets the effect durations to 0, so the code that shows an arrow copies this
        /// value back first.
        /// </summary>
        private float mArrowFadeDuration = 1f;
        private Text mExperienceText;
        private Text mResponsibilitiesText;
        private Button mGoToJobButton;
        private Button mGigScheduleButton;
        /// <summary>
        /// Mirrors the panel's visibility, set in Init and by OnVisibilityChange. FillInInfo does
        /// nothing while it is false.
        /// </summary>
        private bool mUpdateControls;
        private Window[] mResponsibilityWindows;
        /// <summary>
        /// Target value the experience bar animates towards. It is set from entry.Performance and
        /// read by the animation loop on every step.
        /// </summary>
        private float mCurrentExpLevel;
        /// <summary>
        /// Sum of small experience changes that stayed under kMinXPGainForRefresh. It is reset to 0
        /// when an animation starts.
        /// </summary>
        private float mPendingExpLevel;
        /// <summary>
        /// Initialized to true and not changed anywhere in this class. It gates whether a trend
        /// arrow starts at all.
        /// </summary>
        private bool mbShowArrowAnimation = true;
        /// <summary>
        /// Occupation last passed to UpdatePerformance. A different entry makes the experience bar
        /// jump straight to its value instead of animating.
        /// </summary>
        private IOccupationEntry mLastUpdated;
        private WindowBase mSkillBasedCareerWinBase;
        private Window mPerformanceEffectWindow;
        /// <summary>
        /// Width of the Sunday holiday indicator minus the width of the Sunday text. It is computed
        /// at the end of Init and passed to CareerPanel.UpdateHolidays.
        /// </summary>
        private float mWidthDelta;
        /// <summary>
        /// True from the moment a trend-arrow chain starts until OnArrowFade finishes it or
        /// ResetArrows clears it. While it is true, UpdatePerformance starts no new arrow.
        /// </summary>
        private bool mbArrowAnimationStarted;
        /// <summary>
        /// Last academic performance after mapping onto 0..100, starting at 50 from Init.
        /// UpdatePerformance compares the new value with it to choose the up or down arrow.
        /// </summary>
        private float mPreviousPerformanceValue;
        /// <summary>
        /// Vertical offset currently applied to the days-of-week window: 0 when it is in its
        /// authored place, AcademicCareerWeekdaysOffset when shifted for an academic career.
        /// Tracking it keeps the shift from being applied twice.
        /// </summary>
        private float mWeekdaysOffset;
        private const float AcademicCareerWeekdaysOffset = -35;

        /// <summary>
        /// Child window IDs from the panel layout. Code steps through several runs of these IDs by
        /// adding to or subtracting from them: the day texts Sunday..Saturday,
        /// ArrowDaysStart..ArrowDaysEnd, Responsibility1..4, the grade indicators A..D, the grade
        /// tooltip windows A..F and the holiday indicators. The values in each run must stay
        /// consecutive.
        /// </summary>
        private enum ControlIDs : uint
        {
            Base = 152636177u,
            ExperienceBarWindow = 152636178u,
            ExperienceBar = 152636179u,
            PerformaceBar = 241788512u,
            LevelUpFillControl = 244571136u,
            LevelUpArrow = 106061590u,
            LevelDownArrow = 106061591u,
            LevelUpArrow2 = 106061594u,
            LevelDownArrow2 = 106061595u,
            ExperienceBarCheatWindow = 1031173u,
            TitleText = 152636180u,
            CareerIconWindow = 152636181u,
            DaysOfTheWeekWindow = 152636184u,
            ExperienceText = 241900112u,
            DaysOfTheWeekMask = 152636192u,
            SundayText = 152636193u,
            MondayText = 152636194u,
            TuesdayText = 152636195u,
            WednesdayText = 152636196u,
            ThursdayText = 152636197u,
            FridayText = 152636198u,
            SaturdayText = 152636199u,
            /// <summary>
            /// Seven consecutive arrow IDs. UpdateCurrentDayofWeek shows ArrowDaysStart +
            /// currentDay, so a day index of 0 selects this ID and 6 selects ArrowDaysEnd.
            /// </summary>
            ArrowDaysStart = 152636209u,
            ArrowDaysEnd = 152636215u,
            GoToJobButton = 152636224u,
            GigScheduleButton = 219776928u,
            WorkHoursText = 152636225u,
            StipendText = 152636226u,
            WeeklyStipendText = 266672320u,
            TimeTillWorkText = 152636227u,
            SkillBasedCareerFundsWindow = 163077728u,
            SkillBasedCareerTargetFunds = 163077360u,
            SkillBasedCareerTotalFunds = 163077376u,
            ResponsibilitiesText = 243017360u,
            /// <summary>
            /// Same value as Responsibility1. CreateTooltip subtracts it to turn a responsibility
            /// window ID into a list index, and Init adds to it to find the four slots.
            /// </summary>
            ResponsibilitiesStartIndex = 152636240u,
            Responsibility1 = 152636240u,
            Responsibility2 = 152636241u,
            Responsibility3 = 152636242u,
            Responsibility4 = 152636243u,
            ResponsibilitiesEndIndex = 152636243u,
            GradeindicatorA = 244227088u,
            GradeindicatorB = 244227089u,
            GradeindicatorC = 244227090u,
            GradeindicatorD = 244227091u,
            GradeTooltipWindowA = 244308320u,
            GradeTooltipWindowB = 244308321u,
            GradeTooltipWindowC = 244308322u,
            GradeTooltipWindowD = 244308323u,
            GradeTooltipWindowF = 244308324u,
            /// <summary>
            /// The Sunday..Saturday holiday indicator IDs follow at +1..+7. CreateTooltip measures
            /// a day offset from SundayHolidayIndicator.
            /// </summary>
            HolidayIndicatorBase = 152636288u,
            SundayHolidayIndicator = 152636289u,
            MondayHolidayIndicator = 152636290u,
            TuesdayHolidayIndicator = 152636291u,
            WednesdayHolidayIndicator = 152636292u,
            ThursdayHolidayIndicator = 152636293u,
            FridayHolidayIndicator = 152636294u,
            SaturdayHolidayIndicator = 152636295u,
            PerformanceEffectWindow = 163086059u
        }

        // Methods
        public ActiveCareerPanel(uint winHandle) : base(winHandle)
        {
            // Only the HUD model is captured here. Child controls are not looked up until Init, so
            // no other member may be used before Init runs.
            this.mbArrowAnimationStarted = false;
            this.mHudModel = HudController.Instance.Model;
        }

        /// <summary>
        /// Chooses a tooltip from the hovered control's ID. Unmatched IDs fall through to the
        /// holiday-indicator check and otherwise return null. The switch cases read
        /// CurrentOccupation without a null check; ShouldShowTooltip returns a nonzero key for
        /// these IDs only when an occupation exists.
        /// </summary>
        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            string eventArgs = string.Empty;
            string occupationEntry = string.Empty;
            IOccupationEntry currentOccupation = this.mHudModel.CurrentOccupation;
            ControlIDs controlIDs = (ControlIDs)mousedOverWindow.ID;

            switch (controlIDs)
            {
                case ControlIDs.ExperienceBarCheatWindow:
                case ControlIDs.ExperienceBarWindow:
                    eventArgs = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/ActiveCareer:ExperienceBarTitle", new object[0]);
                    occupationEntry = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/ActiveCareer:ExperienceBarDescription", new object[] { });
                    return new TitleDescriptionTooltip(eventArgs, occupationEntry, 300);

                case ControlIDs.StipendText:
                    {
                        // Occupations with an employer use the Salary keys, the rest the Stipend
                        // keys. FillInInfo makes the same split when it sets the pay caption.
                        string titleKey = currentOccupation.HasEmployer ? "SalaryTitle" : "StipendTitle";
                        eventArgs = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/ActiveCareer:" + titleKey, new object[0x0]);
                        string descriptionKey = currentOccupation.HasEmployer ? "SalaryDescription" : "StipendDescription";
                        occupationEntry = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/ActiveCareer:" + descriptionKey, new object[0x0]);
                        return new TitleDescriptionTooltip(eventArgs, occupationEntry, 300);
                    }
                case ControlIDs.TimeTillWorkText:
                    eventArgs = currentOccupation.DaysToWorkTootlipHeader;
                    occupationEntry = currentOccupation.DaysToWorkTooltip;
                    return new TitleDescriptionTooltip(eventArgs, occupationEntry, 300);

                // The first three responsibility windows index ResponsibilitiesLocalizationKeys by
                // their offset from the start ID. Responsibility3 gives 152636242 - 152636240 = 2,
                // the third key.
                case ControlIDs.Responsibility1:
                case ControlIDs.Responsibility2:
                case ControlIDs.Responsibility3:
                    return new SimpleTextTooltip(Responder.Instance.LocalizationModel.LocalizeString(currentOccupation.ResponsibilitiesLocalizationKeys[(int)(controlIDs - ControlIDs.ResponsibilitiesStartIndex)], new object[0x0]));

                // The fourth slot does not use the key list; it shows the occupation's academic
                // responsibilities tooltip text directly.
                case ControlIDs.Responsibility4:
                    return new SimpleTextTooltip(currentOccupation.AcademicResponsibilitiesTooltip);

                case ControlIDs.TitleText:
                    eventArgs = mousedOverWindow.Caption;
                    // The description is localized with the owner's gender flag and gets the Sim
                    // description from the HUD model as its one argument.
                    occupationEntry = Responder.Instance.LocalizationModel.LocalizeString(currentOccupation.IsOwnerFemale, currentOccupation.CurLevelDescription, new object[] { Responder.Instance.HudModel.GetSimDescription() });
                    return new TitleDescriptionTooltip(eventArgs, occupationEntry, 300);
            }

            // Holiday indicators are recognised by a Season stored in their Tag rather than by a
            // case above. The day count is the indicator's weekday index minus the current day,
            // wrapped into 0..6. For example, the Wednesday indicator (offset 3) with CurrentDay 5
            // gives -2, and adding 7 gives 5.
            if (GameUtils.IsInstalled(ProductVersion.EP8) && (mousedOverWindow.Tag is Season))
            {
                Season season = (Season)mousedOverWindow.Tag;
                int daysUntilHoliday = ((((int)controlIDs) - ((int)ControlIDs.SundayHolidayIndicator)) - this.mHudModel.CurrentDay);
                // Both indices are 0..6, so the difference is never below -6 and a single +7 is
                // enough.
                if (daysUntilHoliday < 0)
                {
                    daysUntilHoliday += 7;
                }
                ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
                // The holiday name key is built from the season's enum name followed by "Holiday".
                // The result is then put into the festival string together with the day count.
                string holidayName = localizationModel.LocalizeString(("Ui/Tooltips/CareerPanel:" + season.ToString()) + "Holiday", new object[0x0]);
                return new SimpleTextTooltip(localizationModel.LocalizeString("Ui/Tooltips/CareerPanel:FestivalString", new object[] { daysUntilHoliday, holidayName }));
            }
            return null;
        }

        /// <summary>
        /// Passes the dragged cheat value to the occupation stored in CheatTag. OnVisibilityChange
        /// clears the tag when the panel hides, and then a drag does nothing.
        /// </summary>
        private void mExperienceBarController_CheatBarDragged(WindowBase sender, float value)
        {
            IOccupationEntry cheatTag = this.mExperienceBarController.CheatTag as IOccupationEntry;
            if (cheatTag != null)
            {
                cheatTag.OnCheatPerformance(value);
            }
        }

        /// <summary>
        /// Refills every control from the current occupation. It runs only while the panel is
        /// visible, meaning mUpdateControls is true. With no occupation it only unsubscribes the
        /// per-minute Update. Init calls it once all controls are looked up, so any other caller
        /// must come after Init.
        /// </summary>
        public void FillInInfo()
        {
            if (this.mUpdateControls)
            {
                IOccupationEntry currentOccupation = this.mHudModel.CurrentOccupation;
                if (currentOccupation != null)
                {
                    Window icon = (Window)base.GetChildByID((uint)ControlIDs.CareerIconWindow, true);
                    ImageDrawable drawable = icon.Drawable as ImageDrawable;
                    // The icon image is replaced only when the occupation supplies an icon name,
                    // so a null name keeps the previous image.
                    if (currentOccupation.CareerIcon != null)
                    {
                        ResourceKey imageKey = ResourceKey.CreatePNGKey(currentOccupation.CareerIcon, 0);
                        drawable.Image = UIManager.LoadUIImage(imageKey);
                    }
                    icon.Invalidate();
                    // The icon tooltip shows the level description for academic careers, and
                    // "CareerName (level)" for every other career.
                    if (currentOccupation.IsAcademicCareer)
                    {
                        icon.TooltipText = Responder.Instance.LocalizationModel.LocalizeString(currentOccupation.IsOwnerFemale, currentOccupation.CurLevelDescription, new object[] { Responder.Instance.HudModel.GetSimDescription() });
                    }
                    else
                    {
                        icon.TooltipText = currentOccupation.CareerName + " (" + currentOccupation.CareerLevel.ToString() + ")";
                    }
                    if (currentOccupation.IsAcademicCareer)
                    {
                        // Setting the previous value to the current mapped performance before
                        // UpdatePerformance makes its comparison find no change, so refilling the
                        // panel plays no trend arrow. For example, a Performance of -20 maps to
                        // (-20 + 100) / 2 = 40 for both values.
                        float performance = (currentOccupation.Performance + cMaxPerformance) / 2;
                        this.mPreviousPerformanceValue = performance;
                        this.mProgressDownArrow.Visible = false;
                        this.mProgressUpArrow.Visible = false;
                    }
                    this.UpdatePerformance(currentOccupation);
                    this.mExperienceBarController.RefreshBar();
                    // The cheat window is re-enabled and its tag pointed at the current
                    // occupation, so drags on the experience bar reach this entry.
                    this.mExperienceBarController.EnableCheatWindow(null);
                    this.mExperienceBarController.CheatTag = currentOccupation;
                    // A non-null stage name is added on a new line after "\r". When it is null,
                    // the conditional gives null, and adding null to a string adds nothing.
                    this.mTitleText.Caption = (currentOccupation.CurLevelJobTitle + ((currentOccupation.StageName != null) ? ("\r" + currentOccupation.StageName) : null));
                    // The hours range is hidden when there is no start time or the occupation has
                    // open hours.
                    if (string.IsNullOrEmpty(currentOccupation.StartTimeText) || currentOccupation.HasOpenHours)
                    {
                        this.mWorkHoursText.Visible = false;
                    }
                    else
                    {
                        this.mWorkHoursText.Visible = true;
                        this.mWorkHoursText.Caption = currentOccupation.StartTimeText + " - " + currentOccupation.FinishTimeText;
                    }
                    this.mExperienceText.Visible = !currentOccupation.IsAcademicCareer;
                    // The schedule button appears for performance and academic careers only, with
                    // a class or gig caption. OnGigScheduleButtonClick uses the same academic test
                    // to choose which window to open.
                    if (currentOccupation.IsPerformance || currentOccupation.IsAcademicCareer)
                    {
                        this.mGigScheduleButton.Visible = true;
                        if (currentOccupation.IsAcademicCareer)
                        {
                            this.mGigScheduleButton.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD:ClassSchedule", new object[0]);
                        }
                        else
                        {
                            this.mGigScheduleButton.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD:GigSchedule", new object[0]);
                        }
                    }
                    else
                    {
                        this.mGigScheduleButton.Visible = false;
                    }
                    // Pay text appears only for a positive amount. One specific career GUID shows
                    // the weekly-stipend text; all others show the ordinary text with a salary or
                    // stipend key.
                    if (currentOccupation.PayPerHourOrStipend > 0)
                    {
                        if (currentOccupation.CareerGuid == 329889992742084212ul)
                        {
                            this.mStipendText.Visible = false;
                            this.mWeeklyStipendText.Visible = true;
                            string eventArgs = "Ui/Tooltip/HUD/ActiveCareer:Stipend";
                            this.mWeeklyStipendText.Caption = Responder.Instance.LocalizationModel.LocalizeString(eventArgs, new object[] { currentOccupation.PayPerHourOrStipend });
                        }
                        else
                        {
                            this.mStipendText.Visible = true;
                            this.mWeeklyStipendText.Visible = false;
                            string args;
                            if (currentOccupation.HasEmployer)
                            {
                                args = "Ui/Tooltip/HUD/ActiveCareer:Salary";
                            }
                            else
                            {
                                args = "Ui/Tooltip/HUD/ActiveCareer:Stipend";
                            }
                            this.mStipendText.Caption = Responder.Instance.LocalizationModel.LocalizeString(args, new object[] { currentOccupation.PayPerHourOrStipend });
                        }

                    }
                    else
                    {
                        this.mStipendText.Visible = false;
                        this.mWeeklyStipendText.Visible = false;
                    }
                    // The go-to-job button's tooltip says "go to class" for academic careers and
                    // "go to work" for all others.
                    this.mGoToJobButton.Visible = currentOccupation.UseGotoWorkButton;
                    if (currentOccupation.IsAcademicCareer)
                    {
                        this.mGoToJobButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/AcademicCareer:GoToClass", new object[] { });
                    }
                    else
                    {
                        this.mGoToJobButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/Skewer:GoWork", new object[] { });
                    }
                    // Lays out and colours the weekday texts before the current-day arrow and the
                    // holiday indicators are placed over them.
                    this.UpdateDaysofWeek();
                    // Skill-based careers show the funds window in place of the time-till-work
                    // text.
                    if (currentOccupation.IsSkillBased)
                    {
                        this.mSkillBasedCareerWinBase.Visible = true;
                        this.mSkillBasedCareerTotalText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/SkillBasedCareer:TotalFunds", new object[] { currentOccupation.TotalCareerMoneyEarned() });
                        this.mSkillBasedCareerTargetText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/SkillBasedCareer:TargetFunds", new object[] { currentOccupation.MoneyTargetToNextCareerLevel() });
                        this.mSkillBasedCareerTotalText.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/SkillBasedCareer:TotalFundsToolTip", new object[0]);
                        this.mSkillBasedCareerTargetText.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/SkillBasedCareer:TargetFundsToolTip", new object[0]);
                        this.mTimeTillWorkText.Visible = false;
                    }
                    else
                    {
                        this.mSkillBasedCareerWinBase.Visible = false;
                        this.UpdateCurrentDayofWeek(this.mHudModel.CurrentDay);
                        this.mTimeTillWorkText.Visible = true;

                    }
                    // Update runs once here so the countdown and the day arrow are current at
                    // once, and is then subscribed so it repeats each game minute.
                    this.UpdateResponsibilities();
                    this.Update();

                    this.mHudModel.MinuteChanged += new MinuteChangedCallback(this.Update);

                }
                else
                {
                    // With no occupation the per-minute refresh is dropped, so Update stops
                    // running for this panel.
                    this.mHudModel.MinuteChanged -= new MinuteChangedCallback(this.Update);
                }
            }
        }

        /// <summary>
        /// Body of the one-shot simulator task that UpdatePerformance starts. Each pass adds
        /// valueIncrementPerSecond times (stopwatch reading - valueBefore) to the bar value, capped
        /// at mCurrentExpLevel, and then calls Simulator.Sleep(0) to yield to the simulator.
        /// Because the loop re-reads mCurrentExpLevel, it follows targets raised during the
        /// animation.
        /// </summary>
        private void IncrementPointsOverTimeToTarget()
        {
            const float valueIncrementPerSecond = 0.2f;
            float valueBefore = 0.0f;
            StopWatch st = StopWatch.Create(StopWatch.TickStyles.Ticks | StopWatch.TickStyles.Milliseconds);
            st.Start();
            while (this.mExperienceBarController.Value < mCurrentExpLevel)
            {
                float val = st.GetElapsedTimeFloat();
                float difference = val - valueBefore;
                float newValue = mExperienceBarController.Value + valueIncrementPerSecond * difference;
                mExperienceBarController.Value = Math.Min(mCurrentExpLevel, newValue);
                // If UpdatePerformance reset mTaskID while the loop was running (for example after
                // switching occupation), the task returns at once. It then skips the final snap
                // and leaves the bar at whatever value UpdatePerformance set.
                if (this.mTaskID != ObjectGuid.InvalidObjectGuid)
                {
                    Simulator.Sleep(0);
                }
                else
                {
                    return;
                }
            }
            // On normal completion the bar lands exactly on the target. Clearing mTaskID lets the
            // next large gain start a new task. If the bar already started at or above the target,
            // the loop body never runs and only these two lines take effect.
            mExperienceBarController.Value = mCurrentExpLevel;
            this.mTaskID = ObjectGuid.InvalidObjectGuid;
        }

        /// <summary>
        /// All four arrows share this fade-finished handler, and windows that are already hidden
        /// are ignored. A finished first up arrow hides itself and shows the second up arrow with
        /// the saved fade duration, and the down arrows chain the same way. A finished second arrow
        /// ends the chain, clears mbArrowAnimationStarted and marks the event handled.
        /// </summary>
        private void OnArrowFade(WindowBase sender, UIHandledEventArgs eventArgs)
        {
            if (sender.Visible)
            {
                sender.Visible = false;
                if (sender.ID == (uint)ControlIDs.LevelUpArrow)
                {
                    this.mProgressUpArrow2FadeEffect.Duration = this.mArrowFadeDuration;
                    this.mProgressUpArrow2.Visible = true;
                }
                else if (sender.ID == (uint)ControlIDs.LevelDownArrow)
                {
                    this.mProgressDownArrow2FadeEffect.Duration = this.mArrowFadeDuration;
                    this.mProgressDownArrow2.Visible = true;
                }
                else
                {
                    this.mbArrowAnimationStarted = false;
                    eventArgs.Handled = true;
                }
            }
        }

        /// <summary>
        /// Unsubscribes itself after one effect run and hides the effect window. UpdatePerformance
        /// subscribes it again before showing the window the next time.
        /// </summary>
        private void OnExpBarEffectFinished(WindowBase sender, UIHandledEventArgs eventArgs)
        {
            this.mPerformanceEffectWindow.EffectFinished -= new UIEventHandler<UIHandledEventArgs>(this.OnExpBarEffectFinished);
            this.mPerformanceEffectWindow.Visible = false;
        }

        /// <summary>
        /// The schedule window is opened from a one-shot simulator task instead of directly in the
        /// click handler. The academic test chooses the class schedule over the gig schedule.
        /// </summary>
        private void OnGigScheduleButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (!this.mHudModel.CurrentOccupation.IsAcademicCareer)
            {
                Simulator.AddObject(new OneShotFunctionTask(this.mHudModel.ShowGigScheduleButtonWindow));
            }
            else
            {
                Simulator.AddObject(new OneShotFunctionTask(this.mHudModel.ShowClassScheduleWindow));
            }
        }

        private void OnGoJob(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            this.mGoToJobButton.WindowToScreen(new Vector2(0f, 0f));
            // The panel's own Position is passed with the go-to-job request.
            this.mHudModel.PushGoToActiveJob(this.Position);
        }

        /// <summary>
        /// Keeps mUpdateControls equal to the panel's visibility. Hiding the panel also clears the
        /// cheat target and stops the per-minute Update. Showing it only sets the flag; the
        /// controls are refilled the next time FillInInfo is called.
        /// </summary>
        private void OnVisibilityChange(WindowBase sender, UIVisibilityChangeEventArgs eventArgs)
        {
            this.mUpdateControls = eventArgs.Visible;
            if (!eventArgs.Visible)
            {
                this.mExperienceBarController.CheatTag = null;
                this.mHudModel.MinuteChanged -= new MinuteChangedCallback(this.Update);
            }
        }

        /// <summary>
        /// Stops any trend-arrow chain. All four arrows are hidden, their fade durations are set to
        /// 0 and mbArrowAnimationStarted is cleared, so the next performance change in
        /// UpdatePerformance can start a new arrow.
        /// </summary>
        public void ResetArrows()
        {
            this.mbArrowAnimationStarted = false;
            this.mProgressUpArrowFadeEffect.Duration = 0f;
            this.mProgressUpArrow2FadeEffect.Duration = 0f;
            this.mProgressDownArrowFadeEffect.Duration = 0f;
            this.mProgressDownArrow2FadeEffect.Duration = 0f;
            this.mProgressUpArrow.Visible = false;
            this.mProgressDownArrow.Visible = false;
            this.mProgressUpArrow2.Visible = false;
            this.mProgressDownArrow2.Visible = false;
        }

        /// <summary>
        /// Callback for each game minute. It refreshes the time-till-work caption and its
        /// missing-work colour, and for academic careers shows the performance bar only while
        /// IsMotiveUnlocked. The day arrow is moved even when there is no occupation.
        /// </summary>
        private void Update()
        {
            IOccupationEntry currentOccupation = this.mHudModel.CurrentOccupation;
            if (currentOccupation != null)
            {
                this.mTimeTillWorkText.Caption = currentOccupation.GetHoursTillWork;
                this.mTimeTillWorkText.TextColor = currentOccupation.MissingWork ? kTextMissingWorkColor : kTextRegularColor;
                if (currentOccupation.IsAcademicCareer)
                {
                    this.mPerformaceBarController.Visible = currentOccupation.IsMotiveUnlocked;
                }
            }
            this.UpdateCurrentDayofWeek(this.mHudModel.CurrentDay);
        }

        /// <summary>
        /// Hides all seven day arrows and then shows the one at ArrowDaysStart + currentDay; for
        /// example, currentDay 2 shows ID 152636211. The day index must be 0..6 for the lookup to
        /// land inside the arrow run. Afterwards the holiday indicators are updated through
        /// CareerPanel using mWidthDelta.
        /// </summary>
        private void UpdateCurrentDayofWeek(int currentDay)
        {

            // This first lookup is replaced inside the loop; only the later assignments are used.
            Window DaysOfWeekWindow = (Window)base.GetChildByID((uint)ControlIDs.ArrowDaysStart, true);

            for (uint i = (uint)ControlIDs.ArrowDaysStart; i <= (uint)ControlIDs.ArrowDaysEnd; i++)
            {
                DaysOfWeekWindow = (Window)base.GetChildByID(i, true);
                DaysOfWeekWindow.Visible = false;
            }

            uint arrowID = (uint)((uint)ControlIDs.ArrowDaysStart + currentDay);
            DaysOfWeekWindow = (Window)base.GetChildByID(arrowID, true);
            DaysOfWeekWindow.Visible = true;

            CareerPanel.UpdateHolidays((uint)ControlIDs.HolidayIndicatorBase, (uint)ControlIDs.HolidayIndicatorBase, this, (uint)ControlIDs.DaysOfTheWeekMask, this.mWidthDelta);

        }

        /// <summary>
        /// Sets up the weekday strip. For academic careers the strip moves up 35 units once, and
        /// the move is undone for other careers, with mWeekdaysOffset keeping repeated calls from
        /// adding up. It is hidden when there are no workdays or the occupation has open hours.
        /// Otherwise all seven day texts are reset to the regular colour and then recoloured in
        /// three passes: work days, DaysToHighlight and DaysWithTests. Later passes overwrite
        /// earlier ones, so a test day shows the test colour even if it is also a work day.
        /// </summary>
        private void UpdateDaysofWeek()
        {
            IOccupationEntry currentOccupation = this.mHudModel.CurrentOccupation;
            if (currentOccupation != null)
            {
                Window DaysOfWeekWindow = (Window)base.GetChildByID((uint)ControlIDs.DaysOfTheWeekWindow, true);

                if (currentOccupation.IsAcademicCareer)
                {
                    // The shift is applied only when the offset is still 0, so calling this again
                    // for the same academic career does not move the window further.
                    if (this.mWeekdaysOffset == 0)
                    {
                        this.mWeekdaysOffset = AcademicCareerWeekdaysOffset;
                        DaysOfWeekWindow.Position = new Vector2(DaysOfWeekWindow.Position.x, DaysOfWeekWindow.Position.y + mWeekdaysOffset);
                    }
                }
                else
                {
                    // Moves the window back by the stored offset and resets it to 0, which puts it
                    // in its authored place again.
                    if (this.mWeekdaysOffset != 0)
                    {

                        DaysOfWeekWindow.Position = new Vector2(DaysOfWeekWindow.Position.x, DaysOfWeekWindow.Position.y - mWeekdaysOffset);
                        this.mWeekdaysOffset = 0;
                    }
                }

                string daysToWork = currentOccupation.DaysToWork;
                if (string.IsNullOrEmpty(daysToWork) || currentOccupation.HasOpenHours)
                {
                    DaysOfWeekWindow.Visible = false;
                    return;
                }
                else
                {
                    // A non-negative DaysUntilFinals puts a finals countdown in the strip's
                    // tooltip; a negative value clears it.
                    if (currentOccupation.DaysUntilFinals >= 0)
                    {
                        DaysOfWeekWindow.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/AcademicCareer:DaysuntilFinals", new object[] { currentOccupation.DaysUntilFinals });
                    }
                    else
                    {
                        DaysOfWeekWindow.TooltipText = "";
                    }
                }
                DaysOfWeekWindow.Visible = true;
                string daysToHighlight = currentOccupation.DaysToHighlight;
                ControlIDs id = ControlIDs.SundayText;

                // Works only because the Sunday..Saturday text IDs are consecutive. Auto-sizing is
                // turned off and each text is made visible before recolouring.
                while (id <= ControlIDs.SaturdayText)
                {
                    Text text = (Text)base.GetChildByID((uint)id, true);
                    text.TextColor = CareerPanel.kTextRegularColor;
                    text.AutoSize(false);
                    text.Visible = true;
                    id++;
                }
                // Day letters are U, M, T, W, R, F and S, for Sunday through Saturday, with R for
                // Thursday and U for Sunday. "MWF" colours the Monday, Wednesday and Friday texts.
                // Any other character leaves the ID at 0 and is skipped.
                foreach (char character in daysToWork.ToCharArray())
                {
                    // 0 is the "no day matched" value; every real text ID is greater than zero,
                    // which the windowID > 0 test relies on.
                    ControlIDs windowID = 0;
                    switch (character)
                    {
                        case 'U':
                            windowID = ControlIDs.SundayText;
                            break;

                        case 'M':
                            windowID = ControlIDs.MondayText;
                            break;

                        case 'T':
                            windowID = ControlIDs.TuesdayText;
                            break;

                        case 'W':
                            windowID = ControlIDs.WednesdayText;
                            break;

                        case 'R':
                            windowID = ControlIDs.ThursdayText;
                            break;

                        case 'F':
                            windowID = ControlIDs.FridayText;
                            break;

                        case 'S':
                            windowID = ControlIDs.SaturdayText;
                            break;
                    }

                    if (windowID > 0)
                    {
                        Text dayText = (Text)base.GetChildByID((uint)windowID, true);
                        if (dayText != null)
                        {
                            dayText.TextColor = CareerPanel.kTextHighLightColor;
                        }
                    }
                }
                // Same letter mapping as the work-day pass. Days listed here override the work-day
                // colour with the special colour.
                foreach (char highlightCharacter in daysToHighlight.ToCharArray())
                {
                    ControlIDs highlightID = 0;
                    switch (highlightCharacter)
                    {
                        case 'U':
                            highlightID = ControlIDs.SundayText;
                            break;

                        case 'M':
                            highlightID = ControlIDs.MondayText;
                            break;

                        case 'T':
                            highlightID = ControlIDs.TuesdayText;
                            break;

                        case 'W':
                            highlightID = ControlIDs.WednesdayText;
                            break;

                        case 'R':
                            highlightID = ControlIDs.ThursdayText;
                            break;

                        case 'F':
                            highlightID = ControlIDs.FridayText;
                            break;

                        case 'S':
                            highlightID = ControlIDs.SaturdayText;
                            break;
                    }

                    if (highlightID > 0)
                    {
                        Text highlightText = (Text)base.GetChildByID((uint)highlightID, true);
                        if (highlightText != null)
                        {
                            highlightText.TextColor = CareerPanel.kTextSpecialColor;
                        }
                    }
                }
                // Last pass, so days with tests always end up in the test colour, whatever the two
                // earlier passes did.
                foreach (char testCharacter in currentOccupation.DaysWithTests.ToCharArray())
                {
                    ControlIDs testID = 0;
                    switch (testCharacter)
                    {
                        case 'U':
                            testID = ControlIDs.SundayText;
                            break;

                        case 'M':
                            testID = ControlIDs.MondayText;
                            break;

                        case 'T':
                            testID = ControlIDs.TuesdayText;
                            break;

                        case 'W':
                            testID = ControlIDs.WednesdayText;
                            break;

                        case 'R':
                            testID = ControlIDs.ThursdayText;
                            break;

                        case 'F':
                            testID = ControlIDs.FridayText;
                            break;

                        case 'S':
                            testID = ControlIDs.SaturdayText;
                            break;
                    }

                    if (testID > 0)
                    {
                        Text testText = (Text)base.GetChildByID((uint)testID, true);
                        if (testText != null)
                        {
                            testText.TextColor = CareerPanel.kTextTestDayColor;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears all four responsibility slots (hidden, empty captions), then fills one slot per
        /// short key. Child ID 1 of a slot is its icon and child ID 2 its text. The icon list is
        /// read at the same index as the keys, so it must be at least as long. Only four slots
        /// exist, so more than four keys would index past the slot array.
        /// </summary>
        private void UpdateResponsibilities()
        {
            IOccupationEntry currentOccupation = this.mHudModel.CurrentOccupation;
            if (currentOccupation != null)
            {
                this.mResponsibilitiesText.Visible = true;
                for (int i = 0; i < this.mResponsibilityWindows.Length; i++)
                {
                    this.mResponsibilityWindows[i].Visible = false;
                    Text text = (Text)this.mResponsibilityWindows[i].GetChildByID(2, false);
                    if (text != null)
                    {
                        text.Caption = string.Empty;
                    }
                }
                List<string> responsibilitiesLocalizationShortKeys = currentOccupation.ResponsibilitiesLocalizationShortKeys;
                List<string> responsibilitiesIcons = currentOccupation.ResponsibilitiesIcons;
                for (int j = 0; j < responsibilitiesLocalizationShortKeys.Count; j++)
                {
                    this.mResponsibilityWindows[j].Visible = true;
                    Window child = (Window)this.mResponsibilityWindows[j].GetChildByID(1, false);
                    if (child != null)
                    {
                        ImageDrawable drawable = (ImageDrawable)child.Drawable;
                        if (drawable != null)
                        {
                            drawable.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(responsibilitiesIcons[j], 0));
                            this.mResponsibilityWindows[j].Invalidate();
                        }
                        Text shortText = (Text)this.mResponsibilityWindows[j].GetChildByID(2, false);
                        if (shortText != null)
                        {
                            shortText.Caption = Responder.Instance.LocalizationModel.LocalizeString(responsibilitiesLocalizationShortKeys[j], new object[0]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the progress display for an entry. Academic careers map performance onto the
        /// 0..100 vertical bar, colour it against the grade C percentage and may start a trend
        /// arrow. Other careers drive the 0..1 experience bar, either jumping to the value for a
        /// new entry or animating gains through a simulator task.
        /// </summary>
        public void UpdatePerformance(IOccupationEntry entry)
        {
            if (entry.IsAcademicCareer)
            {
                this.mExperienceBarController.Visible = false;
                this.mPerformaceBarController.Visible = entry.IsMotiveUnlocked;
                // For example, if the previous value was 50 and Performance is 10, the mapped
                // value is 55 and the up arrow is chosen. An equal value chooses no arrow.
                float performance = (entry.Performance + cMaxPerformance) / 2;
                if (!this.mbArrowAnimationStarted)
                {
                    uint controlToAnimation = 0;
                    if (performance > this.mPreviousPerformanceValue)
                    {
                        controlToAnimation = (uint)ControlIDs.LevelUpArrow;
                    }
                    else if (performance < this.mPreviousPerformanceValue)
                    {
                        controlToAnimation = (uint)ControlIDs.LevelDownArrow;
                    }
                    if ((controlToAnimation != 0) && this.mbShowArrowAnimation)
                    {
                        if (controlToAnimation == (uint)ControlIDs.LevelUpArrow)
                        {
                            this.mProgressUpArrowFadeEffect.Duration = this.mArrowFadeDuration;
                            this.mProgressUpArrow.Visible = true;
                        }
                        else
                        {
                            this.mProgressDownArrowFadeEffect.Duration = this.mArrowFadeDuration;
                            this.mProgressDownArrow.Visible = true;
                        }
                        // Set only when an arrow actually starts. OnArrowFade or ResetArrows
                        // clears it, and until then further changes only move the bar.
                        this.mbArrowAnimationStarted = true;
                    }
                }
                // Compared with the model's grade C percentage on the same 0..100 scale. If that
                // returned 70, a mapped value of 55 would use the below-C colour.
                this.mProgressFillUp.MainColor = performance < this.mHudModel.GradeCPercent() ? kLessThanCGradeColor : kCGradeOrBetterColor;
                this.mProgressFillUp.Value = performance;
                // Recording the value here means the next call compares against this one, even
                // when an arrow was suppressed because a chain was already running.
                this.mPreviousPerformanceValue = performance;
            }
            else
            {
                this.mExperienceBarController.Visible = true;
                this.mPerformaceBarController.Visible = false;
                // A new entry jumps the bar straight to its performance and clears mTaskID, so any
                // running animation task returns at its next step. It also hides the effect
                // window. No animation plays for the first value of an entry.
                if (entry != this.mLastUpdated)
                {
                    this.mExperienceBarController.Value = entry.Performance;
                    this.mCurrentExpLevel = entry.Performance;
                    this.mLastUpdated = entry;
                    this.mTaskID = ObjectGuid.InvalidObjectGuid;
                    this.mPerformanceEffectWindow.Visible = false;
                }
                else
                {
                    // A target below the last one, as when experience falls back, resets the bar
                    // to 0 so the animation fills up from the bottom to the new value.
                    if (this.mCurrentExpLevel > entry.Performance)
                    {
                        this.mExperienceBarController.Value = 0;
                    }
                    this.mCurrentExpLevel = entry.Performance;
                    this.UpdateSkillBasedWindow(entry);
                    // pending + delta is simply target minus bar value. For example, with the bar
                    // at 0.40, a target of 0.42 and pending 0, the delta is 0.02, under 0.035, so
                    // it is only stored. If the target then becomes 0.45, the delta is 0.45 -
                    // (0.02 + 0.40) = 0.03, and 0.02 + 0.03 = 0.05 reaches the threshold.
                    float delta = this.mCurrentExpLevel - (this.mPendingExpLevel + this.mExperienceBarController.Value);
                    if ((this.mPendingExpLevel + delta) < kMinXPGainForRefresh)
                    {
                        this.mPendingExpLevel += delta;
                    }
                    else if (this.mTaskID == ObjectGuid.InvalidObjectGuid)
                    {
                        foreach (EffectBase effect in this.mPerformanceEffectWindow.EffectList)
                        {
                            // Switching the effects to the Visible trigger makes them play when
                            // the window is shown below.
                            effect.TriggerType = EffectBase.TriggerTypes.Visible;
                        }
                        // Removing the handler before adding it leaves exactly one subscription,
                        // even if an earlier effect never finished and so never unsubscribed.
                        this.mPerformanceEffectWindow.EffectFinished -= new UIEventHandler<UIHandledEventArgs>(this.OnExpBarEffectFinished);
                        this.mPerformanceEffectWindow.EffectFinished += new UIEventHandler<UIHandledEventArgs>(this.OnExpBarEffectFinished);
                        this.mPerformanceEffectWindow.Visible = true;
                        this.mPendingExpLevel = 0;
                        this.mTaskID = Simulator.AddObject(new OneShotFunctionTask(this.IncrementPointsOverTimeToTarget));
                    }
                }
                // Overmax entries use a separate bar colour from normal ones.
                if (entry.IsOvermax)
                {
                    this.mExperienceBarController.MainColor = new Color(0xfff7df00);
                }
                else
                {
                    this.mExperienceBarController.MainColor = new Color(0xff74e837);
                }
            }
        }

        /// <summary>
        /// Refreshes the funds captions and their tooltips, but only for skill-based entries whose
        /// funds window FillInInfo has made visible.
        /// </summary>
        private void UpdateSkillBasedWindow(IOccupationEntry entry)
        {
            if (entry.IsSkillBased && this.mSkillBasedCareerWinBase.Visible)
            {
                this.mSkillBasedCareerTotalText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/SkillBasedCareer:TotalFunds", new object[] { entry.TotalCareerMoneyEarned() });
                this.mSkillBasedCareerTargetText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/SkillBasedCareer:TargetFunds", new object[] { entry.MoneyTargetToNextCareerLevel() });
                this.mSkillBasedCareerTotalText.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/SkillBasedCareer:TotalFundsToolTip", new object[0]);
                this.mSkillBasedCareerTargetText.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/SkillBasedCareer:TargetFundsToolTip", new object[0]);
            }
        }



        /// <summary>
        /// Drops the cached occupation and the effect-window subscription before the base class
        /// disposes the window.
        /// </summary>
        public override void Dispose()
        {
            this.mLastUpdated = null;
            this.mPerformanceEffectWindow.EffectFinished -= new UIEventHandler<UIHandledEventArgs>(this.OnExpBarEffectFinished);
            base.Dispose();
        }

        /// <summary>
        /// Looks up every child control and wires the handlers before FillInInfo runs, because
        /// FillInInfo and the methods it calls use these fields without null checks. The experience
        /// bar runs 0..1 starting at 0. The performance fill runs vertically 0..100 starting at 50,
        /// which matches the starting mPreviousPerformanceValue.
        /// </summary>
        public override void Init()
        {
            base.Init();
            this.mTitleText = (Text)base.GetChildByID((uint)ControlIDs.TitleText, true);
            this.mWorkHoursText = (Text)base.GetChildByID((uint)ControlIDs.WorkHoursText, true);
            this.mExperienceBarController = (FillBarController)base.GetChildByID((uint)ControlIDs.ExperienceBar, true);
            this.mExperienceBarController.Initialize(0f, 1f, 0f);
            this.mExperienceBarController.CheatBarDragged += new FillBarController.CheatFillBarDragHandler(this.mExperienceBarController_CheatBarDragged);
            this.mExperienceBarController.EnableCheatWindow(null);
            this.mPerformaceBarController = (Window)base.GetChildByID((uint)ControlIDs.PerformaceBar, true);
            this.mPerformaceBarController.Visible = false;
            this.mExperienceBarController.Visible = false;
            this.mProgressFillUp = (FillBarController)base.GetChildByID((uint)ControlIDs.LevelUpFillControl, true);
            this.mProgressFillUp.VerticalFill = true;
            this.mProgressFillUp.Initialize(0f, cMaxPerformance, 50f);
            this.mPreviousPerformanceValue = 50;
            this.mProgressUpArrow = (Window)base.GetChildByID((uint)ControlIDs.LevelUpArrow, true);
            this.mProgressUpArrow.FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(this.OnArrowFade);
            // Each arrow's first effect is taken as its fade effect. The up arrow's authored
            // duration becomes the one restored whenever any arrow is shown.
            this.mProgressUpArrowFadeEffect = this.mProgressUpArrow.EffectList[0] as FadeEffect;
            this.mArrowFadeDuration = this.mProgressUpArrowFadeEffect.Duration;
            this.mProgressUpArrow2 = (Window)base.GetChildByID((uint)ControlIDs.LevelUpArrow2, true);
            this.mProgressUpArrow2.FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(this.OnArrowFade);
            this.mProgressUpArrow2FadeEffect = this.mProgressUpArrow2.EffectList[0] as FadeEffect;
            this.mProgressDownArrow = (Window)base.GetChildByID((uint)ControlIDs.LevelDownArrow, true);
            this.mProgressDownArrow.FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(this.OnArrowFade);
            this.mProgressDownArrowFadeEffect = this.mProgressDownArrow.EffectList[0] as FadeEffect;
            this.mProgressDownArrow2 = (Window)base.GetChildByID((uint)ControlIDs.LevelDownArrow2, true);
            this.mProgressDownArrow2.FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(this.OnArrowFade);
            this.mProgressDownArrow2FadeEffect = this.mProgressDownArrow2.EffectList[0] as FadeEffect;
            this.mExperienceText = (Text)base.GetChildByID((uint)ControlIDs.ExperienceText, true);
            this.mStipendText = (Text)base.GetChildByID((uint)ControlIDs.StipendText, true);
            this.mWeeklyStipendText = (Text)base.GetChildByID((uint)ControlIDs.WeeklyStipendText, true);
            this.mTimeTillWorkText = (Text)base.GetChildByID((uint)ControlIDs.TimeTillWorkText, true);
            this.mSkillBasedCareerTotalText = (Text)base.GetChildByID((uint)ControlIDs.SkillBasedCareerTotalFunds, true);
            this.mSkillBasedCareerTargetText = (Text)base.GetChildByID((uint)ControlIDs.SkillBasedCareerTargetFunds, true);
            this.mGoToJobButton = (Button)base.GetChildByID((uint)ControlIDs.GoToJobButton, true);
            this.mGoToJobButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnGoJob);
            this.mGigScheduleButton = (Button)base.GetChildByID((uint)ControlIDs.GigScheduleButton, true);
            this.mGigScheduleButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnGigScheduleButtonClick);
            // Starts the update flag from the current visibility, since VisibilityChange reports
            // only later changes.
            this.mUpdateControls = base.Visible;
            base.VisibilityChange += new UIEventHandler<UIVisibilityChangeEventArgs>(this.OnVisibilityChange);
            this.mResponsibilitiesText = (Text)base.GetChildByID((uint)ControlIDs.ResponsibilitiesText, true);
            this.mResponsibilityWindows = new Window[4];
            for (uint i = 0; i < this.mResponsibilityWindows.Length; i++)
            {
                // The four responsibility slots come from the consecutive IDs starting at
                // ResponsibilitiesStartIndex.
                this.mResponsibilityWindows[i] = (Window)base.GetChildByID(i + (uint)ControlIDs.ResponsibilitiesStartIndex, true);
            }
            this.mPerformanceEffectWindow = (Window)base.GetChildByID((uint)ControlIDs.PerformanceEffectWindow, true);
            this.mSkillBasedCareerWinBase = base.GetChildByID((uint)ControlIDs.SkillBasedCareerFundsWindow, true);
            int index = 0;
            for (uint i = (uint)ControlIDs.GradeindicatorA; i <= ((uint)ControlIDs.GradeindicatorD); i++)
            {
                this.mGradeIndicatorBars[index] = (Window)base.GetChildByID(i, true);
                index++;
            }
            index = 0;
            // Five tooltip windows, A..F, from consecutive IDs.
            for (uint i = (uint)ControlIDs.GradeTooltipWindowA; i <= ((uint)ControlIDs.GradeTooltipWindowF); i++)
            {
                this.mGradeTooltipWindows[index] = (Window)base.GetChildByID(i, true);
                index++;
            }
            // The authored positions of the A and D markers set the bar's vertical span. Each
            // marker moves to y = top + h - (percent / 100) * h, so 100% sits at the top and 0% at
            // the bottom. For example, top 10 and bottom 110 give h = 100, and a grade A
            // percentage of 90 places A at y = 20.
            float oldTop = this.mGradeIndicatorBars[0].Position.y;
            float oldBottom = this.mGradeIndicatorBars[3].Position.y;
            float realHeight = oldBottom - oldTop;

            this.mGradeIndicatorBars[0].Position = new Vector2(this.mGradeIndicatorBars[0].Position.x, oldTop + realHeight - ((this.mHudModel.GradeAPercent() / cMaxPerformance) * realHeight));
            this.mGradeIndicatorBars[1].Position = new Vector2(this.mGradeIndicatorBars[1].Position.x, oldTop + realHeight - ((this.mHudModel.GradeBPercent() / cMaxPerformance) * realHeight));
            this.mGradeIndicatorBars[2].Position = new Vector2(this.mGradeIndicatorBars[2].Position.x, oldTop + realHeight - ((this.mHudModel.GradeCPercent() / cMaxPerformance) * realHeight));
            this.mGradeIndicatorBars[3].Position = new Vector2(this.mGradeIndicatorBars[3].Position.x, oldTop + realHeight - ((this.mHudModel.GradeDPercent() / cMaxPerformance) * realHeight));

            // The tooltip windows are stacked between the repositioned markers: A from the top to
            // the A marker, B through D between neighbouring markers, and F from the D marker to
            // the bottom. Each keeps its own x position and width.
            this.mGradeTooltipWindows[0].Area = new Rect(this.mGradeTooltipWindows[0].Position.x, oldTop, this.mGradeTooltipWindows[0].Position.x + this.mGradeTooltipWindows[0].Area.Width, this.mGradeIndicatorBars[0].Position.y);
            this.mGradeTooltipWindows[1].Area = new Rect(this.mGradeTooltipWindows[1].Position.x, this.mGradeIndicatorBars[0].Position.y, this.mGradeTooltipWindows[1].Position.x + this.mGradeTooltipWindows[1].Area.Width, this.mGradeIndicatorBars[1].Position.y);
            this.mGradeTooltipWindows[2].Area = new Rect(this.mGradeTooltipWindows[2].Position.x, this.mGradeIndicatorBars[1].Position.y, this.mGradeTooltipWindows[2].Position.x + this.mGradeTooltipWindows[2].Area.Width, this.mGradeIndicatorBars[2].Position.y);
            this.mGradeTooltipWindows[3].Area = new Rect(this.mGradeTooltipWindows[3].Position.x, this.mGradeIndicatorBars[2].Position.y, this.mGradeTooltipWindows[3].Position.x + this.mGradeTooltipWindows[3].Area.Width, this.mGradeIndicatorBars[3].Position.y);
            this.mGradeTooltipWindows[4].Area = new Rect(this.mGradeTooltipWindows[4].Position.x, this.mGradeIndicatorBars[3].Position.y, this.mGradeTooltipWindows[4].Position.x + this.mGradeTooltipWindows[4].Area.Width, oldBottom);

            // All markers and tooltip regions are hidden once laid out.
            foreach (Window window in this.mGradeIndicatorBars)
            {
                window.Visible = false;
            }
            foreach (Window tooltipWindow in this.mGradeTooltipWindows)
            {
                tooltipWindow.Visible = false;
            }
            this.mResponsibilitiesText.Visible = true;
            // The responsibilities header is localized once here; UpdateResponsibilities only sets
            // it visible.
            this.mResponsibilitiesText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/ActiveCareer:ResponsibilitiesHeader", new object[0]);
            this.FillInInfo();

            WindowBase sundayText = base.GetChildByID((uint)ControlIDs.SundayText, true);
            WindowBase sundayHolidayIndicator = base.GetChildByID((uint)ControlIDs.SundayHolidayIndicator, true);
            // Measured from the Sunday pair of windows after FillInInfo, then stored for the
            // holiday layout in UpdateCurrentDayofWeek.
            this.mWidthDelta = sundayHolidayIndicator.Area.Width - sundayText.Area.Width;
        }

        /// <summary>
        /// Returns a key for the tooltip content of the hovered control, or 0 when nothing matches.
        /// The title key is the career GUID plus the level, so it changes on promotion. The
        /// experience bar and time-till-work keys come from the hash of DaysToWorkTooltip, or 0
        /// when it is empty. Stipend and responsibility windows return their own ID. Season-tagged
        /// holiday indicators return the hash of the season's name.
        /// </summary>
        public override ulong ShouldShowTooltip(Vector2 mousePosition, WindowBase mousedOverWindow)
        {
            IOccupationEntry currentOccupation = this.mHudModel.CurrentOccupation;
            if (currentOccupation != null)
            {
                switch ((ControlIDs)mousedOverWindow.ID)
                {
                    case ControlIDs.TitleText:
                        return (currentOccupation.CareerGuid + ((ulong)currentOccupation.CareerLevel));

                    case ControlIDs.ExperienceBarCheatWindow:
                    case ControlIDs.ExperienceBarWindow:
                    case ControlIDs.TimeTillWorkText:
                        {
                            string daysToWorkTooltip = currentOccupation.DaysToWorkTooltip;
                            if (!string.IsNullOrEmpty(daysToWorkTooltip))
                            {
                                return (ulong)daysToWorkTooltip.GetHashCode();
                            }
                            return 0UL;
                        }
                    case ControlIDs.StipendText:
                    case ControlIDs.Responsibility1:
                    case ControlIDs.Responsibility2:
                    case ControlIDs.Responsibility3:
                    case ControlIDs.Responsibility4:
                        return mousedOverWindow.ID;
                }
            }
            if (GameUtils.IsInstalled(ProductVersion.EP8) && (mousedOverWindow.Tag is Season))
            {
                return (ulong)((Season)mousedOverWindow.Tag).ToString().GetHashCode();
            }
            return 0UL;
        }

    }
}
