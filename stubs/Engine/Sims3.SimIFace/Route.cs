// Stand-in for the host: a route for a sim; there is no world here, so no point is routable.
namespace Sims3.SimIFace
{
	public class Route
	{
		public bool IsPointRoutable(Vector3 point)
		{
			return false;
		}
	}
}
