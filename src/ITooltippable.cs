using Sims3.SimIFace;
using Sims3.UI;
using System;
namespace Sims3.UI
{
    /// <summary>
    /// An interface for UI elements that display tooltips.
    /// </summary>
    public interface ITooltippable
    {
        /// <summary>
        /// Called to check if a tooltip needs to be displayed.
        /// </summary>
        /// <param name="mousePosition">Current mouse position in local coordinates.</param>
        /// <param name="mousedOverWindow">The window the mouse is currently over or null.</param>
        /// <returns>A value of type ulong. Any non-zero value will be treated as if a tooltip needs to be displayed.</returns>
        /// <remarks>Called once per application update before additional calls to <see cref="WindowBase.CreateTooltipCallback">tooltip creation functions</see>.</remarks>
        ulong ShouldShowTooltip(Vector2 mousePosition, WindowBase mousedOverWindow);

        /// <summary>
        /// Called to create a <see cref="Tooltip"/> to display.
        /// </summary>
        /// <param name="mousePosition">Current mouse position in local coordinates.</param>
        /// <param name="mousedOverWindow">The window the mouse is currently over or null.</param>
        /// <param name="tooltipPosition">A <see cref="Vector2"/>. The tooltip position in local coordinates.</param>
        /// <returns>One of the following.
        /// <list type="bullet">
        /// <item><description>A <see cref="Tooltip"/> object.</description></item>
        /// <item><description>A one-dimensional <see cref="ResourceKey"/> [] with one object reference for each element in the tooltip.</description></item>
        /// <item><description>A one-dimensional <see cref="String"/> [] with one object reference for each element in the tooltip.</description></item>
        /// </list>
        /// </returns>
        Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition);

        /// <summary>
        /// Called when a tooltip begins hiding.
        /// </summary>
        void NotifyTooltipHidden();

        /// <summary>
        /// Called to override the default tooltip timings.
        /// </summary>
        /// <param name="startTime">The time (in seconds) from the start of the hover until the tooltip is shown.</param>
        /// <param name="timeoutTime">The time (in seconds) from tooltip showing until the tooltip is hidden. 0 == no timeout.</param>
        /// <param name="transitionTime">The time (in seconds) for showing/hiding animations.</param>
        /// <returns><c>True</c> to use the <paramref name="startTime"/>, <paramref name="timeoutTime"/>, and <paramref name="transitionTime"/> specified. <c>False</c> to use the defaults.</returns>
        bool UseDefaultTiming(ref float startTime, ref float timeoutTime, ref float transitionTime);

    }
}
