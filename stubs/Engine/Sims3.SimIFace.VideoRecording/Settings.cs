// Stand-in for the host: settings of the video recorder.
namespace Sims3.SimIFace.VideoRecording
{
	public class Settings
	{
		public Quality Quality { get; set; }

		public FrameSize FrameSize { get; set; }

		public bool AudioEnabled { get; set; }

		public Content Content { get; set; }

		public int TimeLimitSeconds { get; set; }

		public ContainerFormat ContainerFormat { get; set; }

		public bool VirtualTimingEnabled { get; set; }
	}
}
