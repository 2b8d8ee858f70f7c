/*
 * Reads a combo box open or close event: mArg1 holds the box's ID and any nonzero mArg2 means it
 * opened.
 */
namespace Sims3.UI
{
	public class UIComboBoxOpenedEventArgs : UIHandledEventArgs
	{
		public uint ComboBoxID
		{
			get
			{
				return (uint)mArg1;
			}
		}

		public bool ComboBoxOpened
		{
			get
			{
				return !(mArg2 == 0);
			}
		}

		public static UIEventArgs Create()
		{
			return new UIComboBoxOpenedEventArgs();
		}
	}
}
