/*
 * Declares household event and funds callbacks, plus enums for flash level and carried item.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;

namespace Sims3.UI.Hud
{
    public enum HouseholdEvent
    {
        NewHousehold,
        SimAdded,
        SimRemoved,
    }

    public delegate void HouseholdChangedCallback(HouseholdEvent ev, ObjectGuid objectGuid);

    public delegate void HouseholdFundsChangedCallback(int oldValue, int newValue);
    public enum FlashLevel
    {
        Negative = 0,
        Neutral = 1,
        Positive = 2
    }
    public enum CarryingState
    {
        None = -1,

        SkillsJournal = 0,
        ToDoList = 1,

        Count,
        First = SkillsJournal
    }
}
