/*
 * Brush categories; Undefined and All share 0, then Grass 1 through Misc 5.
 */
namespace Sims3.UI
{
	internal enum TerrainBrushSort : int
	{
		Undefined = 0,

		All = 0,
		Grass,
		Flowers,
		Stones_Pavers,
		Dirt_Sand,

		Misc
	}
}
