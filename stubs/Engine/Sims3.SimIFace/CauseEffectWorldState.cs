// Stand-in for the host: the states the future world can be changed to.
namespace Sims3.SimIFace
{
	public enum CauseEffectWorldState
	{
		Normal,
		Dystopia,
		Utopia
	}
}
