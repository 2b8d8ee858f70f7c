/*
 * Describes a focus change for the event's source window, with mArg1 read as the input context.
 */
namespace Sims3.UI
{
	public class UIFocusChangeEventArgs : UIHandledEventArgs
	{
		public WindowBase FocusChangeWindow
		{
			get
			{
				return mSourceWindow;
			}
		}

		public bool FocusAcquired
		{
			get
			{
				// Any event type other than focus-acquired yields false.
				return mType == (uint)UIEvents.kEventFocusAcquired;
			}
		}

		public InputContext InputContext
		{
			get
			{
				return (InputContext)(uint)mArg1;
			}
		}

		public static UIEventArgs Create()
		{
			return new UIFocusChangeEventArgs();
		}
	}
}
