/*
 * Telemetry events for the featured world purchase flow, numbered 1 through 9, so 0 matches no
 * named state.
 */
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.UI.GameEntry
{
	public enum FeaturedWorldTelemetryStates
	{
		kOnBuyFeaturedWorldClicked = 1,
		kOnBuyFeaturedWorldDialogCanceled,
		kOnBuyFeaturedWorldSuccess,
		kOnBuyFeaturedWorldNotEnoughSimPoints,
		kOnBuyFeaturedWorldAlreadyOwned,
		kOnBuyFeaturedWorldUnknownFailure,
		kOnFeaturedWorldViewed,
		kOnBuySimPointsOkClicked,
		kOnBuySimPointsCancelClicked
	}
}
