/*
 * Prepares UIManager for the UTF designer: construction sets the static flag and forces
 * UIManager's static setup. The task then removes itself the first time the simulator runs it.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class InitUIManagerTask : Task
	{
		public static bool sIsRunningUTFDesigner;

		public InitUIManagerTask()
		{
			sIsRunningUTFDesigner = true;
			UIManager.ForceStaticConstructionForUTFDesigner();
		}

		public override void Simulate()
		{
			Simulator.DestroyObject(base.ObjectId);
		}
	}
}
