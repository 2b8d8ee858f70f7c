namespace Sims3.UI
{
	// Summary:
	//     Contains event data for the selection change event
	public class UISelectionChangeEventArgs : UIHandledEventArgs
	{
		public uint ComboBoxID
		{
			get
			{
				return (uint)mArg1;
			}
		}

		/// <summary>
		/// NewIndex reinterprets a signed slot, so -1 reads as 4294967295.
		/// </summary>
		public uint NewIndex
		{
			get
			{
				return (uint)mArg2;
			}
		}

		public static UIEventArgs Create()
		{
			return new UISelectionChangeEventArgs();
		}
	}
}
