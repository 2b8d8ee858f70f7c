/*
 * Reads a dialog-finished event, taking the dialog ID from mArg1 and the closing button's ID from
 * mArg2.
 */
namespace Sims3.UI
{
	public class UIDialogFinishedEventArgs : UIHandledEventArgs
	{
		public uint DialogID
		{
			get
			{
				return (uint)mArg1;
			}
		}

		public uint CloseButtonID
		{
			get
			{
				return (uint)mArg2;
			}
		}

		public static UIEventArgs Create()
		{
			return new UIDialogFinishedEventArgs();
		}
	}
}
