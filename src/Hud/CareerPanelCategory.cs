/*
 * Career panel categories with explicit uint values 0 to 4, so casts from stored numbers stay
 * stable.
 */
using Sims3.UI.CAS;

namespace Sims3.UI.Hud
{
    public enum CareerPanelCategory : uint
    {
        kJob = 0,
        kSchool = 1u,
        kCareerHistory = 2u,
        kAfterschoolActivity = 3u,
        kDegreeHistory = 4u
    }
}
