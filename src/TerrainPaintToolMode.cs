/*
 * Two terrain paint modes: Paint at 0 and Erase at 1.
 */
namespace Sims3.UI
{ 
	internal enum TerrainPaintToolMode : int
	{
		Paint,
		Erase
	}
}
