/*
 * Callback type that receives the featured store item that was selected.
 */
namespace Sims3.UI.Store
{
    public delegate void StoreTNSItemSelected(IFeaturedStoreItem item);
}
