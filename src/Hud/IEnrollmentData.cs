/*
 * An enrollment holds the sim, its degree as a ulong, and the course load.
 */
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.UI;

namespace Sims3.UI.Hud
{
    public interface IEnrollmentData
    {
        ISimDescription EnrollingSimDesc { get; }
        ulong AcademicDegreeName { get; }
        uint CourseLoad { get; }
    }
}
