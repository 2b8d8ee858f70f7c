/*
 * Reports a capture change: the event's source window is the new capture window, and mArg1 gives
 * the input context.
 */
namespace Sims3.UI
{
	public class UICaptureChangeEventArgs : UIHandledEventArgs
	{
		public WindowBase NewCaptureWindow
		{
			get
			{
				return mSourceWindow;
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
			return new UICaptureChangeEventArgs();
		}
	}
}
