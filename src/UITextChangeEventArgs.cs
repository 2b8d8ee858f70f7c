/*
 * Reads a text-change event: text from mText, the control's ID from mArg1 and the text length from
 * mArg2.
 */
namespace Sims3.UI
{
	public class UITextChangeEventArgs : UIHandledEventArgs
	{
		public string TextChange
		{
			get
			{
				return mText;
			}
		}

		public uint TextEditID
		{
			get
			{
				return (uint)mArg1;
			}
		}

		public uint TextLength
		{
			get
			{
				return (uint)mArg2;
			}
		}

		public static UIEventArgs Create()
		{
			return new UITextChangeEventArgs();
		}
	}

}
