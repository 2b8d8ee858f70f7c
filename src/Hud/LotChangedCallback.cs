/*
 * Callback type that receives the id of the new lot as a ulong.
 */
namespace Sims3.UI.Hud
{
    public delegate void LotChangedCallback(ulong newLotId);
}
