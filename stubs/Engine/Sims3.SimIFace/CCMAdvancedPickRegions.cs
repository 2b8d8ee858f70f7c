// Stand-in for the host: pet coat region under the cursor.
namespace Sims3.SimIFace
{
	public enum CCMAdvancedPickRegions
	{
		None,
		Head,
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
