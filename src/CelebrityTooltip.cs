/*
 * Builds the hover tooltip for a Sim button. CreateTooltipWithOffset joins the Sim's name with any
 * reason it is not instantiated and places the tooltip just right of the parent window in screen
 * space. It returns a CelebrityTooltip when the celebrity level is above zero, and a plain
 * SimpleTextTooltip otherwise.
 */
using Sims3.UI.Hud;
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class CelebrityTooltip : SimpleTextTooltip
	{
		private const string kLayoutName = "SimpleTextTooltip";
		private const int kTooltipWinExportID = 2;

		private int mTooltipMinWidth = 100;

		public CelebrityTooltip(string tooltipText, uint level)
			: base(tooltipText, false, kLayoutName, kTooltipWinExportID)
		{
			// The child window whose ID equals the celebrity level is searched for in the whole
			// layout and made visible.
			WindowBase celeb = mTooltipWindow.GetChildByID(level, true);
			celeb.Visible = true;
		}

		protected override Vector2 ResizeTooltipWidth(int width)
		{
			Vector2 newSize = base.ResizeTooltipWidth(width);

			// When the base gives no size and the requested width is under 100, a fixed size is
			// used instead; for example, width 40 yields (100, 10).
			if ((newSize == Vector2.Invalid) && (width < mTooltipMinWidth))
			{
				newSize = new Vector2(mTooltipMinWidth, 10f);
			}

			return newSize;
		}

		public static Tooltip CreateTooltipWithOffset(WindowBase parent, ref Vector2 tooltipPosition, SimInfo info, float offsetX, float offsetY)
		{
			if (info == null)
			{
				return null;
			}

			WindowBase window = parent;

			string text = info.mName;
			
			if(!string.IsNullOrEmpty(info.ReasonForNotBeingInstantiated))
			{
				text += "\n" + info.ReasonForNotBeingInstantiated;
			}

			// Area is in the parent's coordinates, so the point is converted through the parent's
			// parent to reach the screen.
			tooltipPosition = new Vector2(window.Area.BottomRight.x + offsetX, offsetY);
			tooltipPosition = window.Parent.WindowToScreen(tooltipPosition);

			uint celeb = info.mCelebrityLevel;
			if(info != null && celeb > 0)
			{
				return new CelebrityTooltip(text, celeb);
			}
			else
			{
				return new SimpleTextTooltip(text);
			}
		}

	}
}
