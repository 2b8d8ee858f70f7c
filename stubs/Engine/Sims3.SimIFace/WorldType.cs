// Stand-in for the host: the kinds of world.
namespace Sims3.SimIFace
{
	public enum WorldType
	{
		Undefined,
		Unknown,
		CAS,
		Vacation,
		Apartment,
		Downtown,
		FutureWorld
	}
}
