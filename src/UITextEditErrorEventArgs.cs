namespace Sims3.UI
{
	// Summary:
	//     Contains event data for the Event UITextEditError event
	public class UITextEditErrorEventArgs : UIHandledEventArgs
	{
		/// <summary>
		/// mArg1 holds the control ID and mArg2 holds the error code from TextEditErrors.
		/// </summary>
		public uint TextEditID
		{
			get
			{
				return (uint)mArg1;
			}
		}

		public TextEdit.TextEditErrors TextEditError
		{
			get
			{
				// A value outside the enum still casts without error and reaches handlers
				// unchanged.
				return (TextEdit.TextEditErrors)(uint)mArg2;
			}
		}

		public static UIEventArgs Create()
		{
			return new UITextEditErrorEventArgs();
		}
	}
}
