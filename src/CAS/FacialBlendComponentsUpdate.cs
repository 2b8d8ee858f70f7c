/*
 * Parameterless delegate whose subscribers are notified of facial blend component changes.
 */
namespace Sims3.UI.CAS
{
	public delegate void FacialBlendComponentsUpdateDelegate();
}
