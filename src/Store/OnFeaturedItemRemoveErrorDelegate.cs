/*
 * Callback type that receives the InstanceID of an item whose removal failed.
 */
namespace Sims3.UI.Store
{
    public delegate void OnFeaturedItemRemoveErrorDelegate(ulong InstanceID);
}
