// Stand-in for the host: the kinds of protest a sim can announce.
namespace Sims3.SimIFace.Enums
{
	public enum ImprovedProtestSituationType
	{
		Peaceful,
		HungerStrike,
		Riot
	}
}
