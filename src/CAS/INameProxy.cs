/*
 * Declares read-only name parts and a female flag for a sim.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
    public interface INameProxy
    {
        string FirstName { get;}
        string LastName { get; }
        string FullName { get; }
        bool IsFemale { get; }
    }
}
