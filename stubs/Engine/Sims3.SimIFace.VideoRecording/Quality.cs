// Stand-in for the host: video quality; the options store it as 0 low, 1 medium, 2 high, 3 uncompressed.
namespace Sims3.SimIFace.VideoRecording
{
	public enum Quality
	{
		Uncompressed = 3
	}
}
