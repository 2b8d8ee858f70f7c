// Stand-in for the host: video frame size, as the options store it.
namespace Sims3.SimIFace.VideoRecording
{
	public enum FrameSize
	{
	}
}
