namespace Sims3.UI
{
	// Summary:
	//     Contains event data for the UITextEditAccept Event.
	public class UITextEditAcceptEventArgs : UIHandledEventArgs
	{
		public static UIEventArgs Create()
		{
			return new UITextEditAcceptEventArgs();
		}
	}
}
