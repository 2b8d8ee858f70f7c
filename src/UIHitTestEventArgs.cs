/*
 * Carries a hit test's point from mF1 and mF2, with a writable result that a handler sets to
 * answer the test.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	// Summary:
	//     Contains event data for the UIHitTests Event.
	public class UIHitTestEventArgs : UIHandledEventArgs
	{
		public bool HitTestResult
		{
			get
			{
				return mResult;
			}
            set
            {
                mResult = value;
            }
		}

		public Vector2 HitTestPosition
		{
			get
			{
				return new Vector2(mF1, mF2);
			}
		}

		public static UIEventArgs Create()
		{
			return new UIHitTestEventArgs();
		}
	}
}
