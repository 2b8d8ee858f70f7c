using Sims3.SimIFace;

namespace Sims3.UI
{
    /// <summary>
    /// The callback function used when populating an item grid where the actual items may
    /// not be loaded at the time the grid gets populated.
    /// </summary>
    /// <param name="grid">The grid being populated.</param>
    /// <param name="current">If not null, this is the object which needs to get fully
    /// created to populate the grid.</param>
    /// <param name="itemKey">The thumbnail for the item.</param>
    /// <param name="context">This object will be the same value as the context parameter
    /// for the call to PopulateGrid.</param>
    /// <returns>true to continue: false to stop</returns>
	public delegate bool ItemGridPopulateCallback(ItemGrid grid, object current, ResourceKey itemKey, object context);
}
