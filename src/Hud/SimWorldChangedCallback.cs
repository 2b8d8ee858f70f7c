/*
 * Callback type given whether the change is to the current world, and the sim's description.
 */
using Sims3.UI.CAS;

namespace Sims3.UI.Hud
{
    public delegate void SimWorldChangedCallback(bool toCurrentWorld, IMiniSimDescription simDesc);
}
