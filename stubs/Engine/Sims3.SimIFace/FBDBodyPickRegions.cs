// Stand-in for the host: pet body region under the cursor.
namespace Sims3.SimIFace
{
	public enum FBDBodyPickRegions
	{
		fbdChestOverlay = 1,
		fbdHandLFPart,
		fbdCalfLFPart
	}
}
