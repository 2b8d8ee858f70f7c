/*
 * Parameterless delegate whose subscribers are notified of a close-down.
 */
namespace Sims3.UI.CAS
{
	public delegate void ClosingDownDelegate();
}
