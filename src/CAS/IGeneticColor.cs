/*
 * Declares a read-only colour pair in which UseDyeColor selects between DyeColor and BaseColor.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
    public interface IGeneticColor
    {
        Color BaseColor
        {
            get;
        }

        Color DyeColor
        {
            get;
        }

        bool UseDyeColor
        {
            get;
        }
    }
}
