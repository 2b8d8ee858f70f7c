/*
 * Delegate that hands the CASPart just removed to each subscriber.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
	public delegate void CASPartRemoved(CASPart part);
}
