// Stand-in for the host: the engine's video recorder and snapshot taker. It records nothing, but keeps whether it
// was started or stopped and reports each change.
namespace Sims3.SimIFace.VideoRecording
{
	public static class VideoRecorder
	{
		public static event VoidEventHandler StatusChanged;

		private static Status sStatus;

		public static Status Status
		{
			get
			{
				return sStatus;
			}
		}

		public static Settings Settings { get; set; }

		public static string SnapshotFileName { get; set; }

		public static string LastPath
		{
			get
			{
				return string.Empty;
			}
		}

		public static string LastSnapshotPath
		{
			get
			{
				return string.Empty;
			}
		}

		public static bool ShowLastVideoPath { get; set; }

		public static bool ShowLastSnapshotPath { get; set; }

		public static void Start()
		{
			sStatus = Status.Recording;
			StatusChanged?.Invoke();
		}

		public static void Stop()
		{
			sStatus = default(Status);
			StatusChanged?.Invoke();
		}

		public static void TakeSnapshot()
		{
		}
	}
}
