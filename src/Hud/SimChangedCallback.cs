/*
 * Callback types for a sim change, a lot change with a home flag, and a relationships change.
 */
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public delegate void SimChangedCallback(ObjectGuid objectGuid);
    public delegate void SimLotChangedCallback(ulong lotID, bool isHome);
    public delegate void SimRelationshipsChangedCallback();
}
