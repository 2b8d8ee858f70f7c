/*
 * Map tag naming an opportunity's target and whether that target is a sim.
 */
namespace Sims3.UI
{
	public interface IOpportunityMapTag : IMapTag
	{
		string OpportunityTarget
		{
			get;
		}

		bool IsOpportunityTargetSim
		{
			get;
		}
	}
}
