/*
 * Read-only view of one sim's occupation that HUD career panels query. It covers offer details for
 * a job listing, current level and schedule text, performance and perf factors, pay and pension
 * figures, job-tracker data and academic term state. OnCheatPerformance is the one void method;
 * every other member returns data. CanAcceptCareer can also hand a tooltip callback back through
 * its ref parameter.
 */
using System;
using System.Collections.Generic;
using Sims3.UI.CAS;
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public interface IOccupationEntry
    {
        UInt64 CareerGuid { get; }
        string CareerEntryTitle { get; }
        string CareerOfferInfo { get; }
        float CareerOfferPayPerHour { get; }
        string CareerOfferWorkHours { get; }
        string CareerOfferWorkDays { get; }
        /// <summary>
        /// The name text depends on the gender flag passed in, so a caller can pass IsOwnerFemale
        /// to match the occupation's owner.
        /// </summary>
        string GetLocalizedCareerName(bool bIsFemale);
        string CareerName { get; }
        string CareerIcon { get; }
        string CareerIconColored { get; }
        int CareerLevel { get; }
        float PayPerHourOrStipend { get; }
        string CarpoolTime { get; }
        string StartTimeText { get; }
        string FinishTimeText { get; }
        string DaysToWork { get; }
        string DaysToHighlight { get; }
        string DaysToWorkTootlipHeader { get; }
        string DaysToWorkTooltip { get; }
        string GetHoursTillWork { get; }
        string CurLevelBranchName { get; }
        string CurLevelDescription { get; }
        string PerformanceGrade { get; }
        ISimDescription CareerBoss { get; }
        bool MissingWork { get; }
        bool IsOwnerFemale { get; }
        bool ShowRockStarUI { get; }
        bool ShowRetiredCareerUI { get; }

        int PensionAmount();
        int PensionPayDaysInAWeek();

        string CurLevelJobTitle { get; }
        float Performance { get; }
        List<PerfFactor> PerfFactors { get; }
        bool IsActive { get; }
        bool IsPerformance { get; }
        bool IsSkillBased { get; }

        int TotalCareerMoneyEarned();
        int MoneyTargetToNextCareerLevel();

        List<string> ResponsibilitiesLocalizationKeys { get; }
        List<string> ResponsibilitiesLocalizationShortKeys { get; }
        List<string> ResponsibilitiesIcons { get; }

        int NumActiveJobs { get; }
        /// <summary>
        /// Tasks of the active job, keyed by a uint id; NumActiveJobs is exposed separately
        /// alongside it.
        /// </summary>
        Dictionary<uint, TaskInfo> ActiveJobTasks { get; }
        string ActiveJobTitle { get; }

        bool IsOvermax { get; }
        List<string> ActiveJobExtraInfo();

        bool ShouldShowJobTrackerTooltip { get; }
        Tooltip JobTrackerTooltip();

        /// <summary>
        /// Takes a performance value as a float; the interface sets no range for it.
        /// </summary>
        void OnCheatPerformance(float f);

        bool HasOpenHours { get; }

        bool UseGotoWorkButton { get; }
        ulong ActiveCareerLotID { get; }

        int AmountEarnedFromLastJob { get; }

        bool UsesJobTracker { get; }

        bool HasEmployer { get; }

        /// <summary>
        /// Reports whether the sim with the given guid can take this career; the ref parameter lets
        /// the implementation return a callback for a greyed-out tooltip.
        /// </summary>
        bool CanAcceptCareer(ObjectGuid simGuid, ref GreyedOutTooltipCallback greyedOutTooltipCallback);

        // Academic Careers Specific
        string StageName { get; }
        /// <summary>
        /// The members from StageName down are grouped as academic-career data, so check
        /// IsAcademicCareer before relying on them.
        /// </summary>
        bool IsAcademicCareer { get; }
        string DaysWithTests { get; }
        int DaysUntilFinals { get; }
        bool HasTermStarted { get; }
        string AcademicResponsibilitiesTooltip { get; }

        bool IsMotiveUnlocked { get; }
    }
}
