// Stand-in for the host: pet coat region under the cursor.
namespace Sims3.SimIFace
{
	public enum CCMAdvancedPickRegions
	{
		Head = 1,
		Chest,
		Back,
		UnderBelly,
		HandL,
		HandR,
		FootL,
		FootR,
		TailBase,
		TailTip
	}
}
