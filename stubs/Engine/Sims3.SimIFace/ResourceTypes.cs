// Stand-in for the host: resource type ids named by the UI (values where the code shows them).
namespace Sims3.SimIFace
{
	public enum ResourceTypes : uint
	{
		CasModel = 0,
		HairTransaction = 1,
		ColorData = 0x3A65AF29,
		Outfit = 0xDEA2951C
	}
}
