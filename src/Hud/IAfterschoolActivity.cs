/*
 * Exposes an afterschool activity's schedule and display text. Every query except the numeric day
 * and the type string takes the sim whose view is wanted, so results can differ per sim.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.UI;

namespace Sims3.UI.Hud
{
    [Persistable]
    public interface IAfterschoolActivity
    {
        uint DayForActivityAsInt { get; }

        string GetActivityDaysAsString(ISimDescription simDesc);
        string GetWorkHoursText(ISimDescription simDesc);
        List<string> GetActivityNamesByDay(ISimDescription simDesc);
        string ActivityTypeAsString { get; }
        bool IsDuringActivityTime(ISimDescription simDesc);
        string GetHeaderText(ISimDescription simDesc);
        string GetHeaderTooltipText(ISimDescription simDesc);
    }
}
