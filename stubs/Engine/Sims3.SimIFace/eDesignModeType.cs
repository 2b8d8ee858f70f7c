// Stand-in for the host: kind of thing the design tool recolours.
namespace Sims3.SimIFace
{
	public enum eDesignModeType
	{
		None,
		Object,
		Wall,
		Floor,
		FloorEdge,
		Ceiling,
		Fence,
		Stairs,
		ModularRailing,
		StiltedFoundation,
		Landscape,
		BuildLine,
		kRotate,
		Invalid = None,
		kNoDesignMode = None,
		ModularFence = Fence,
		kDesignModeFence = Fence,
		ModularStairs = Stairs,
		ModularStair = Stairs,
		kDesignModeStairs = Stairs,
		ModularRailings = ModularRailing,
		kDesignModeRailing = ModularRailing,
		ModularStiltedFoundation = StiltedFoundation,
		TerrainStiltedFoundation = StiltedFoundation,
		kDesignModeDeckFoundation = StiltedFoundation
	}
}
