// Stand-in for the host: world names; the numbers are those the UI gives.
namespace Sims3.SimIFace
{
	public enum WorldName : uint
	{
		Undefined,
		Beijing,
		Cairo,
		Paris,
		kworld_ep02_worldplaceholder9,
		kworld_ep05_worldplaceholder5,
		kworld_ep05_worldplaceholder9,
		Egypt = 0x0859DB48,
		China = 0x0859DB4C,
		France = 0x0859DB50,
		ChinaExpansion_0x08450004 = 0x08450004,
		EgyptExpansion_0x08450008 = 0x08450008,
		FranceExpansion_0x0845000C = 0x0845000C,
		University_Corsino_0x0DF96F2C = 0x0DF96F2C,
		DesertLuxe_SimState01_0x0F46882A = 0x0F46882A
	}
}
