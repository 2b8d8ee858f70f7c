// Stand-in for the host: a search of the town (0) or save (1) files, in the folder that the setting
// UI_SAVES names (towns "*.world", saves "*.sims3"); none without it.
using System;
using System.Collections.Generic;
using System.IO;

namespace Sims3.SimIFace
{
	public class WorldFileSearch
	{
		public const string kFolderSetting = "UI_SAVES";
		private readonly uint mFileType;

		public WorldFileSearch(uint fileType)
		{
			mFileType = fileType;
		}

		public static string Folder
		{
			get
			{
				return System.Environment.GetEnvironmentVariable(kFolderSetting);
			}
		}

		public IEnumerator<string> GetEnumerator()
		{
			if (string.IsNullOrEmpty(Folder) || !Directory.Exists(Folder))
			{
				yield break;
			}
			List<string> names = new List<string>();
			foreach (string path in Directory.GetFileSystemEntries(Folder, mFileType == 0 ? "*.world" : "*.sims3"))
			{
				names.Add(Path.GetFileName(path));
			}
			names.Sort(StringComparer.Ordinal);
			foreach (string name in names)
			{
				yield return name;
			}
		}
	}
}
