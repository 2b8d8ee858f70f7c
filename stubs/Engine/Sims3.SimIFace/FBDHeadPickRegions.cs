// Stand-in for the host: pet head region under the cursor.
namespace Sims3.SimIFace
{
	public enum FBDHeadPickRegions
	{
		fbdHeadMesh = 1,
		fbdHeadOverlay,
		fbdEars,
		fbdNeckOverlay,
		fbdHighMuzzleOverlay,
		fbdLowerMuzzleLeft,
		fbdLowerLegLF
	}
}
