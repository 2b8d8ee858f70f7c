// Stand-in for the host: the engine's video recorder and snapshot taker. It records nothing, but keeps whether it
// was started or stopped and reports each change; a snapshot renders no image, but leaves its path (the snapshot's
// file name, numbered, in the folder "Screenshots") as the last one to show.
using System.IO;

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

		private const string kSnapshotFolder = "Screenshots";
		private static string sLastSnapshotPath = string.Empty;
		private static int sSnapshots;

		public static string LastSnapshotPath
		{
			get
			{
				return sLastSnapshotPath;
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
			sLastSnapshotPath = Path.Combine(kSnapshotFolder, SnapshotFileName + "_" + ++sSnapshots + ".png");
			ShowLastSnapshotPath = true;
		}
	}
}
