// Stand-in for the host: user tool messages sent through UserToolUtils.UserToolGeneric.
namespace Sims3.SimIFace.CustomContent
{
	public enum UserToolMessage : uint
	{
		// The undo and redo messages the buy and blueprint panels send as 100 and 101.
		UndoRequest = 100,
		RedoRequest = 101
	}
}
