// Stand-in for the host: the engine's video recorder and snapshot taker. It records nothing.
namespace Sims3.SimIFace.VideoRecording
{
	public static class VideoRecorder
	{
		public static event VoidEventHandler StatusChanged;

		public static Status Status
		{
			get
			{
				return default(Status);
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
		}

		public static void Stop()
		{
		}

		public static void TakeSnapshot()
		{
		}
	}
}
