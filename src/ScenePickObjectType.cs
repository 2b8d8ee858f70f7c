using System.Runtime.InteropServices;
namespace Sims3.UI
{
	#region ScenePickObjectType
	/// <summary>
	/// Enumeration of different object types which have been picked.
	/// </summary>
    [ComVisible(false)]
	public enum ScenePickObjectType : uint
	{
		/// <summary>
		/// None is explicitly zero; the rest follow in order, so append new types at the end.
		/// </summary>
		None = 0,
		Other,
		Object,
		Wall,
		PoolWall,
		Floor,
		Terrain,
		RoadStreet,
		RoadSidewalk,
		Sim,
		WaterPond,
		WaterSea,
		WaterPool,
		Fence,
		ModularStairs,
		ModularRailings,
		FloorEdge,
		Ceiling,
		HalfWallTop,
		HalfWallBottom,
		WaterFountain,
        /// <summary>
        /// Last member; types added after it leave existing values unchanged.
        /// </summary>
        StiltedFoundation,
		Invalid
	}
	#endregion
}
