// Stand-in for the host: placement of simulated objects in the world.
using Sims3.SimIFace;

namespace Sims3.Metadata
{
	public static class Objects
	{
		public static void SetPosition(ObjectGuid objectId, Vector3 position)
		{
		}

		public static void SetForward(ObjectGuid objectId, Vector3 forward)
		{
		}
	}
}
