// Stand-in for the host: favourite food of a sim.
namespace Sims3.SimIFace.CAS
{
	public enum FavoriteFoodType
	{
		kInvalidFavoriteFood,
		MexicanVeg,
		MexicanVegFries,
		Taffle
	}
}
