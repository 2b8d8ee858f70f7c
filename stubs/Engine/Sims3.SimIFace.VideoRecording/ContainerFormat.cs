// Stand-in for the host: file format of a video.
namespace Sims3.SimIFace.VideoRecording
{
	public enum ContainerFormat
	{
		Avi
	}
}
