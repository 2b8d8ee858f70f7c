namespace Sims3.UI
{
	// Summary:
	//     Contains event data for the Event UIValueChanged event
	public class UIValueChangedEventArgs : UIHandledEventArgs
	{
		/// <summary>
		/// mArg1 holds the control ID, mArg2 the old value and mArg3 the new value.
		/// </summary>
		public uint ControlID
		{
			get
			{
				return (uint)mArg1;
			}
		}

		/// <summary>
		/// OldValue and NewValue stay signed; only the control ID is read as unsigned.
		/// </summary>
		public int OldValue
		{
			get
			{
				return mArg2;
			}
		}

		public int NewValue
		{
			get
			{
				return mArg3;
			}
		}

		public static UIEventArgs Create()
		{
			return new UIValueChangedEventArgs();
		}
	}

}
