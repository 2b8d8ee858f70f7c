// Stand-in for the host: favourite music of a sim.
namespace Sims3.SimIFace.CAS
{
	public enum FavoriteMusicType
	{
		kInvalidFavoriteMusic,
		Blues,
		Classical,
		Dance,
		Grunge,
		HipHop,
		Jazz,
		Metal,
		Pop,
		Rap,
		Rock,
		Techno,
		World,
		Bagpipes,
		Country = 25
	}
}
