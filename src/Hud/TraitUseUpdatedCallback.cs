/*
 * Callback type that receives the ulong traitName of the updated trait.
 */
namespace Sims3.UI.Hud
{
    public delegate void TraitUseUpdatedCallback(ulong traitName);
}
