using Sims3.SimIFace;

namespace Sims3.UI
{
    /// <summary>
    /// An interface for shopping UI items that display tooltips.
    /// </summary>
    public interface ITooltipShopUIItem
    {
        /// <summary>
        /// The callback function that creates a <see cref="Tooltip"/> for the shopping UI item.
        /// </summary>
        WindowBase.CreateTooltipCallback CreateTooltipCallbackFunction { get; }
    }
}
