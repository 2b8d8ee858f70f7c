using Sims3.SimIFace;

namespace Sims3.UI
{
	// Background task started with the tooltip manager when the UI hierarchy is built. Nothing
	// in this UI posts a feedback balloon, so it waits until the simulator resets it.
	public class FeedbackBalloonManager : Task
	{
		public override void Simulate()
		{
			try
			{
				Simulator.Sleep(uint.MaxValue);
			}
			catch (ResetException)
			{
			}
		}
	}
}
