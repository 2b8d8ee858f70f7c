/*
 * Parameterless delegate whose subscribers are notified that a facial blend was applied.
 */
namespace Sims3.UI.CAS
{
	public delegate void FacialBlendApplied();
}
