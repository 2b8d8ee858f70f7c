/*
 * A celebrity journal entry exposes only its list of tracked stats.
 */
using System.Collections.Generic;

namespace Sims3.UI.Hud
{
    public interface ICelebrityJournalEntry
    {
        List<ITrackedStat> TrackedStats { get; }
    }
}
