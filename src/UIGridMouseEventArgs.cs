/*
 * Unpacks a grid mouse event into column, row and hit-test result from mArg1, mArg2 and mArg3.
 */
namespace Sims3.UI
{
	public class UIGridMouseEventArgs : UIHandledEventArgs
	{

		public int Column
		{
			get
			{
				return mArg1;
			}
		}

		public int Row
		{
			get
			{
				return mArg2;
			}
		}

		public Grid.CursorHitTestResult CursorHitTestResult
		{
			get
			{
				return (Grid.CursorHitTestResult)(uint)mArg3;
			}
		}

		public MouseKeys Button
		{
			get
			{
				// Button and modifiers travel in the float fields mF1 and mF2, converted to uint
				// before the enum casts.
				return (MouseKeys)(uint)mF1;
			}
		}

		public Modifiers Modifiers
		{
			get 
			{
				return (Modifiers)(uint)mF2;
			}
		}

		public static UIEventArgs Create()
		{
			return new UIGridMouseEventArgs();
		}
	}
}
