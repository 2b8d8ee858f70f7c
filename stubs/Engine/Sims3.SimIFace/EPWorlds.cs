// Stand-in for the host: worlds that come with expansion packs, numbered as WorldName numbers them.
namespace Sims3.SimIFace
{
	public enum EPWorlds : uint
	{
		kWorldEgypt = 0x0859DB48,
		kWorldChina = 0x0859DB4C,
		kWorldFrance = 0x0859DB50
	}
}
