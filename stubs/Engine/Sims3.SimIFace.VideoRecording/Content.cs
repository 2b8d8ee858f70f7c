// Stand-in for the host: what a video shows.
namespace Sims3.SimIFace.VideoRecording
{
	public enum Content
	{
		GameOnly,
		GameAndUI
	}
}
