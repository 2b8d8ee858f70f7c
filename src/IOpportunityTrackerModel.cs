/*
 * Tracker that lists opportunities by index, optionally for a given sim, with cancel and trigger
 * calls and a change event.
 */
using Sims3.UI.Hud;

namespace Sims3.UI
{
	public interface IOpportunityTrackerModel
	{
		int OpportunityCount
		{
			get;
		}

		/// <summary>
		/// Both getters fill a caller-supplied OpportunityData by ref and return a bool.
		/// </summary>
		bool GetOpportunity(int n, ref OpportunityData opportunity);

		bool GetOpportunity(SimInfo info, int n, ref OpportunityData opportunity);

		bool CancelOpportunity(ulong guid);

		bool CancelOpportunity(ulong guid, bool canceledByPlayer);

		PushInteractionErrorCode TriggerInteraction(int n);

		event OpportunitiesChangedCallback OpportunitiesChanged;

		bool HasAnyOpportunity();
	}
}
