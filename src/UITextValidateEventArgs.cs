/*
 * Passes text to validate, with its length in mArg1; a handler answers by setting TextValidated,
 * which is stored in mResult.
 */
namespace Sims3.UI
{
	public class UITextValidateEventArgs : UIHandledEventArgs
	{
		public string TextChange
		{
			get
			{
				return mText;
			}
		}

		public uint TextLength
		{
			get
			{
				return (uint)mArg1;
			}
		}

		public bool TextValidated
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

		public static UIEventArgs Create()
		{
			return new UITextValidateEventArgs();
		}
	}
}
