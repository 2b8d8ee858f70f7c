// Stand-in for the host: makeup region under the cursor.
namespace Sims3.SimIFace.CAS
{
	public enum MakeupPickRegions
	{
		INVALID,
		EYESHADOW,
		EYELINER,
		BLUSH,
		LIPSTICK
	}
}
