/*
 * Wraps an area-change event, rebuilding its new rectangle from the float fields mF1 through mF4.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class UIAreaChangeEventArgs : UIHandledEventArgs
	{
		public Rect NewArea
		{
			get
			{
				return new Rect(mF1, mF2, mF3, mF4);
			}
		}

		public static UIEventArgs Create()
		{
			return new UIAreaChangeEventArgs();
		}
	}
}
