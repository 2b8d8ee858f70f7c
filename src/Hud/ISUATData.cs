/*
 * Persistable test-result record; ScholarshipVal is settable, while Scholarship and SubScore are
 * read-only.
 */
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    [Persistable]
    public interface ISUATData
    {
        string DegreeString { get; set; }
        uint SubScore { get; }
        int Scholarship { get; } 
        int ScholarshipVal { get; set; }
    }
}
