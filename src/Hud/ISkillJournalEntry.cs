/*
 * Describes one skill for the skill journal. It gives the skill's identity and icons, its level
 * against its maximum, its progress, tracked stats, lifetime opportunities, and tab and header
 * data for an object picker.
 */
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public interface ISkillJournalEntry
    {
        int SkillGuid { get; }
        string Name { get; }
        string Description { get; }
        string AdditionalDescription { get; }
        ResourceKey IconKey { get; }
        ResourceKey SkillUIIconKey { get; }
        string HintText { get; }
        int SkillLevel { get; }
        int MaxSkillLevel { get; }
        float Progress { get; }
        void ChangeSkillProgress(float progress);
        List<ITrackedStat> TrackedStats { get; }
        List<ILifetimeOpportunity> LifetimeOpportunities { get; }
        List<ObjectPicker.TabInfo> SecondaryTabs { get; }
        /// <summary>
        /// Header data is requested one page number at a time.
        /// </summary>
        List<ObjectPicker.HeaderInfo> HeaderInfo(int page);
        bool IsVisibleInUI();
        bool IsRobotOverride();
    }
}
