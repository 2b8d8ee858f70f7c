/*
 * Decodes mouse events, where the event type decides how mArg1 and mArg2 are read.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class UIMouseEventArgs : UIHandledEventArgs
	{
		public Vector2 MousePosition
		{
			get
			{
				return new Vector2(mF1, mF2);
			}
		}

		public MouseKeys MouseKey
		{
			get
			{
				// Wheel events report kMouseWheel and enter events report kNone instead of reading
				// mArg1.
				if (mType == (uint)UIEvents.kEventMouseWheel) 
				{
					return MouseKeys.kMouseWheel;
				}

				if (mType == (uint)UIEvents.kEventMouseEnter) 
				{
					return MouseKeys.kNone;
				}
				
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

		public int MouseWheelDelta
		{
            get
            {
                // Only wheel events carry a delta in mArg2; any other event type yields 0.
                if (mType == (uint)UIEvents.kEventMouseWheel) 
                {
                    return mArg2;                    
                }
                return 0;
            }
		}

		public static UIEventArgs Create()
		{
			return new UIMouseEventArgs();
		}
	}
}
