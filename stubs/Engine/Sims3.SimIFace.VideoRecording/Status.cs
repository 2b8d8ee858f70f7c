// Stand-in for the host: state of the video recorder.
namespace Sims3.SimIFace.VideoRecording
{
	// 0 is not recording; the UI names recording in three ways.
	public enum Status
	{
		Started = 1,
		Recording,
		RECORDING = Recording,
		RecordingVideo = Recording,
		kVideoStatusError
	}
}
