/*
 * Lets a drag handler read the mouse key, modifiers and button state, and write the drag action
 * into mArg2.
 */
using System;

namespace Sims3.UI
{
	public class UIQueryContinueDragEventArgs : UIEventArgs
	{
		public DragAction Action
		{
			get
			{
				return (DragAction)mArg2;
			}
			set
			{
				mArg2 = (int)value;
			}
		}

		public bool MouseDown
		{
			get
			{
				// Reuses mResult as the mouse-down flag.
				return mResult;
			}
		}

		public MouseKeys MouseKey
		{
			get
			{
				return (MouseKeys)(uint)mArg1;
			}
		}

		public Modifiers Modifiers
		{
			get
			{
				return (Modifiers)(uint)mArg3;
			}
		}

		public static UIEventArgs Create()
		{
			return new UIQueryContinueDragEventArgs();
		}
	}
}
