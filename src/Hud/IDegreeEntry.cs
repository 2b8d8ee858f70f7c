/*
 * Exposes one academic degree for display: identity, name, icon, GPA text, description key, a
 * completion flag, and earned versus required credits as integers, such as 12 of 30.
 */
using System;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;

namespace Sims3.UI.Hud
{
    public interface IDegreeEntry
    {
        uint DegreeGuid { get; }
        string DegreeName { get; }
        float Progress { get; }
        string DegreeIcon { get; }
        string CurrentGpaAsString { get; }
        string DegreeDescriptionKey { get; }
        bool IsDegreeCompleted { get; }
        int NumberOfCreditsTowardDegree { get; }
        int RequiredNumberOfCredit { get; }
    }
}
