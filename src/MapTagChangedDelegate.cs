using System;

namespace Sims3.UI
{
    /// <summary>
    /// Delegate of an event that occurs when a <see cref="IMapTag"/> has changed.
    /// </summary>
    /// <param name="tag"></param>
    public delegate void MapTagChangedDelegate(IMapTag tag);
}
