/*
 * Declares queries about dystopia, utopia and return-to-normal world states for a sim.
 * CanSimAlterFuture also hands back tooltip text through an out parameter.
 */
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.Dialogs
{
	public interface ICauseEffectUiData
	{
		bool IsDystopiaWorldActive();
		bool IsDystopiaWorldDiscovered();
		bool IsDystopiaWorldOppInProgress(ObjectGuid simId);
		bool IsUtopiaWorldActive();
		bool IsUtopiaWorldDiscovered();
		bool IsUtopiaWorldOppInProgress(ObjectGuid simId);
		bool IsReturnNormalOppInProgress(ObjectGuid simId);
		bool CanSimAlterFuture(ObjectGuid simId, CauseEffectWorldState state, out string tooltipText);
	}
}
