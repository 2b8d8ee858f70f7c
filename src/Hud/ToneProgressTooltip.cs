using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    /// <summary>
    /// This class shows a "progress bar" used as a custom tooltip.
    /// </summary>
    internal class ToneProgressTooltip : Tooltip
    {
        private const int kExportID = 1;

        // make sure this matches the .id declared in UIHUDToneProgressTooltip.layout
        static private readonly string kLayoutName = "HUDToneProgressTooltip";

        /// <summary>
        /// Full width of the fill clip window as laid out, read once before any resize, so each
        /// progress value scales from the original width rather than from the last clipped width.
        /// </summary>
        private float mClipWindowOrigWidth;
        private Window mFillClipWindow;

        /// <summary>
        /// Progress 0.5 on a 200-wide window gives a fill 100 wide.
        /// </summary>
        public ToneProgressTooltip(float progress) : base(kLayoutName, kExportID)
        {
            // The fill clip window must exist in the layout; a missing child leaves this null and
            // the next line throws.
            mFillClipWindow = mTooltipWindow.GetChildByID(112370176u, true) as Window;

            // save this to use during calculations
            mClipWindowOrigWidth = mFillClipWindow.Area.Width;

            // set the window to the proper size
            Update(progress);
        }

        /// <summary>
        /// Set the progress
        /// </summary>
        /// <param name="progress">0 to 1</param>
        public void Update(float progress)
        {
            // adjust the width of the clipping window
            mFillClipWindow.Area = new Rect(mFillClipWindow.Area.TopLeft, new Vector2(mFillClipWindow.Area.TopLeft.x + mClipWindowOrigWidth * progress, mFillClipWindow.Area.BottomRight.y));
        }
    }
}
