// Stand-in for the host: what a scene pick hit.
namespace Sims3.SimIFace
{
	public enum GameObjectHitType
	{
		// 0 is no hit.
		Object = 1,
		Terrain,
		Floor,
		Wall,
		PoolWall,
		Pool,
		Fountain,
		RoadPavement,
		RoadStreet,
		WaterPond,
		WaterSea,
		GameObjPick,
		PanelItem
	}
}
