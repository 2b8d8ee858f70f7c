using System;
using Sims3.SimIFace;

namespace Sims3.UI
{
    /// <summary>
    /// This Is the Simplest tooltip class, which merely displays text in a window.
    /// 
    /// It assumes that the layout has its text / window of interest at a particular export
    /// and that the window has a max settings that determine how large the text can
    /// be before it's wrapped.
    /// </summary>
    public class SimpleTextTooltip : Tooltip
	{
        /// <summary>
        /// Name of the layout for this tooltip class.
        /// </summary>
        private const String kLayoutName = "SimpleTextTooltip";

        /// <summary>
        /// This is, currently, a standard ID by convention (not assumed, just a convention)
        /// that all single-text tooltips use to point us to the text field.
        /// </summary>
        private const int kTooltipWinExportID = 1;

        /// <summary>
        /// The default maximum tooltip width is 180 pixels w/o resizing.
        /// If your tooltip comes in larger than that, please resize your tooltip layout
        /// instead passing a differing max resize value in the constructor.
        /// </summary>
        protected int mTooltipMaxWidth = 180; // see comment above, if you resize your tooltip layout, you should probably also change this max value in your tooltip file.

        public SimpleTextTooltip(string tooltipText)
            : this( tooltipText, false )
        {}

		public SimpleTextTooltip(string tooltipText, bool debug )
            : this( tooltipText, debug, kLayoutName, kTooltipWinExportID )
        { }

        /// <summary>
        /// The layout must load and its export window must be a Text, since UpdateTooltipText runs
        /// here without null checks.
        /// </summary>
        public SimpleTextTooltip(string tooltipText, bool debug, String layoutName, int exportID)
            : base( layoutName, exportID, debug )
        {
            UpdateTooltipText( tooltipText );
        }

        /// <summary>
        /// Create a custom text tooltip with a different maximum size. This is helpful if you resize-up your tooltip layout
        /// so that you can be wide than the usual 180 pixel max.
        /// </summary>
        /// <param name="tooltipText">String to display to the user</param>
        /// <param name="debug">True to enable debug</param>
        /// <param name="layoutName">Name of the LayoutFile</param>
        /// <param name="exportID">Export tag of the Window that houses the text we should display</param>
        /// <param name="maxTooltipWidth">Maximum width that the inner window will resize to before it activates &amp; resizes text itself.</param>
        public SimpleTextTooltip(string tooltipText, bool debug, String layoutName, int exportID, int maxTooltipWidth)
            : base( layoutName, exportID, debug )
        {
            // Set before UpdateTooltipText, so the initial text is fitted against this maximum.
            mTooltipMaxWidth = maxTooltipWidth;
            UpdateTooltipText( tooltipText );
        }

        public string TooltipText
        {
            get
            {
                if (mTooltipWindow != null)
                    return mTooltipWindow.Caption;
                return null;
            }

            set
            {
                // Setting text on a tooltip whose layout failed to load is ignored.
                if (mTooltipWindow != null)
                    UpdateTooltipText( value );
            }
        }

        /// <summary>
        /// Internal method for resizing our tooltip text (and by consequence
        /// also the tooltip background window), if we're going too wide.
        /// </summary>
        protected void UpdateTooltipText(string tooltipText)
        {
            mTooltipWindow.Caption = tooltipText;

            Text tooltipWindow = mTooltipWindow as Text;

            // Width is measured with auto-sizing off and compared against the maximum before
            // auto-sizing is turned back on.
            tooltipWindow.AutoSize(false);

            Rect origRect = mTooltipWindow.Area;
            Vector2 origTopLeft = origRect.TopLeft;
            int winWidth = (int)origRect.Width;

            Vector2 newBoxDims = ResizeTooltipWidth(winWidth);

            // Invalid means keep the layout's width. For example, a width of 250 with a 180
            // maximum becomes 180 wide and 10 high from the same top-left, while exactly 180 is
            // left alone.
            if (newBoxDims != Vector2.Invalid)
            {
                mTooltipWindow.Area = new Rect(origTopLeft, origTopLeft + newBoxDims);
            }

            tooltipWindow.AutoSize(true);

            Rect tooltipTxtWinRect = tooltipWindow.Area;

            // Don't fully know why, but this is a pretty standard thing we want
            // to do, so just do it once, here.
            tooltipTxtWinRect.Width += 1;

            // Applied after auto-sizing, so the final width is always one more than auto-sizing
            // produced.
            tooltipWindow.Area = tooltipTxtWinRect;
        }

        /// <summary>
        /// Overrides return Vector2.Invalid to keep the width, or new dimensions measured from the
        /// original top-left.
        /// </summary>
        protected virtual Vector2 ResizeTooltipWidth( int width )
        {
            Vector2 newDims = Vector2.Invalid;

            if (width > mTooltipMaxWidth)
            {
                newDims = new Vector2( mTooltipMaxWidth, 10 );
            }

            return newDims;
        }
    }
}
