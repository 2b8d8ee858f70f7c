/*
 * Reads a button click's raw arguments as button ID, command ID and selected state.
 */
namespace Sims3.UI
{
	public class UIButtonClickEventArgs : UIHandledEventArgs
	{
		public uint ButtonID
		{
			get
			{
				return (uint)mArg1;
			}
		}

		public uint ButtonCommandID
		{
			get
			{
				return (uint)mArg2;
			}
		}

		public bool ButtonSelected
		{
			get
			{
				// Any nonzero mArg3, negative values included, means selected.
				if (mArg3 == 0)
					return false;
				else
					return true;
			}
		}

		public static UIEventArgs Create()
		{
			return new UIButtonClickEventArgs();
		}
	}
}
