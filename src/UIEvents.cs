namespace Sims3.UI
{
	// Native event IDs that the event argument classes test their event type against. The values
	// are the ones WindowBase.WindowBaseEvents registers for the same events.
	public enum UIEvents : uint
	{
		kEventMouseWheel = 0x0009,
		kEventMouseEnter,
		kEventFocusAcquired = 0x001A
	}
}
