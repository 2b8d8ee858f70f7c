/*
 * Holds two separately numbered groups, terrain operations and wall kinds, that share one value
 * range.
 */
namespace Sims3.UI
{
	internal enum ProductIndex : int
	{
		/// <summary>
		/// The groups overlap, so LowerTerrain equals AtticWall at 0 and RaiseTerrain equals
		/// FoundationWall at 2; a value alone doesn't tell which group it came from.
		/// </summary>
		LowerTerrain						= 0,
		RaiseTerrain						= 2,
		SmoothTerrain						= 4,
		AtticWall							= 0,
		DeckWall							= 1,
		FoundationWall						= 2,
		NormalWall							= 4,
		PoolWall							= 3,
		BasementWall						= 5,
		FriezeWall							= 6,
		PlatformWall						= 7,
		FoyerWall							= 8,
		HalfNomalWall						= 9,
		FountainWall						= 10,
		StiltedFoundationConcreteWall		= 11,
		StiltedFoundationSteelWall			= 12,
		StiltedFoundationWoodWall			= 13
	}
}
