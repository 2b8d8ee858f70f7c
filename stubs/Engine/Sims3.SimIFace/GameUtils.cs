// Stand-in for the host: game-wide queries; only the base game is installed, the installation check refuses, no world is loaded, no mods; saves are deleted and copied in the search's folder.
using System.IO;

namespace Sims3.SimIFace
{
	public static class GameUtils
	{
		private static readonly char[] kInvalidFilenameChars = new char[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

		public static bool IsInstalled(ProductVersion version)
		{
			return version == ProductVersion.BaseGame;
		}

		public static bool IsValidInstallation()
		{
			return false;
		}

		public static uint GetModFilesCount()
		{
			return 0;
		}

		public static string GetModFilesName(uint index)
		{
			return string.Empty;
		}

		public static string GetInstalledProductNameFromVersion(ProductVersion version)
		{
			return string.Empty;
		}

		public static ResourceKey GetInstalledProductImageFromVersion(ProductVersion version)
		{
			return ResourceKey.kInvalidResourceKey;
		}

		public static string GetGenericString(GenericStringID id)
		{
			return string.Empty;
		}

		public static bool GetConfigValue(string name, ref string value)
		{
			return false;
		}

		public static WorldName GetCurrentWorld()
		{
			return WorldName.Undefined;
		}

		public static WorldType GetCurrentWorldType()
		{
			return WorldType.Undefined;
		}

		public static bool IsOnVacation()
		{
			return false;
		}

		public static bool IsAnyTravelBasedWorld()
		{
			return false;
		}

		public static bool IsFutureWorld()
		{
			return false;
		}

		public static bool IsUniversityWorld()
		{
			return false;
		}

		public static bool IsValidFilename(string name)
		{
			return !string.IsNullOrEmpty(name) && name.IndexOfAny(kInvalidFilenameChars) < 0;
		}

		// The save's path in the search's folder; null without a folder or for a name that is no file name.
		private static string SavePath(string saveFile)
		{
			return string.IsNullOrEmpty(WorldFileSearch.Folder) || !IsValidFilename(saveFile) ? null : Path.Combine(WorldFileSearch.Folder, saveFile);
		}

		public static bool DeleteSaveFile(string saveFile)
		{
			string path = SavePath(saveFile);
			if (Directory.Exists(path))
			{
				Directory.Delete(path, true);
				return true;
			}
			if (File.Exists(path))
			{
				File.Delete(path);
				return true;
			}
			return false;
		}

		// Copies the save (a file or a folder) beside it under the new name, ".sims3" added unless given; false
		// if the save is not there or a save of that name is.
		public static bool CopySaveFile(string saveFile, string newName)
		{
			string from = SavePath(saveFile);
			string to = SavePath(newName != null && newName.EndsWith(".sims3", System.StringComparison.OrdinalIgnoreCase) ? newName : newName + ".sims3");
			if (to == null || File.Exists(to) || Directory.Exists(to))
			{
				return false;
			}
			if (File.Exists(from))
			{
				File.Copy(from, to);
				return true;
			}
			if (Directory.Exists(from))
			{
				CopyFolder(from, to);
				return true;
			}
			return false;
		}

		private static void CopyFolder(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
			{
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			}
			foreach (string folder in Directory.GetDirectories(from))
			{
				CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
			}
		}

		public static void FixSaveGameCorruptedByEP1(string saveFile)
		{
		}

		public static string GetNativePath(string path)
		{
			return path;
		}

		public static void SwapLoadScreen(System.Delegate callback)
		{
		}

		public static void EnableSceneDraw(bool enable)
		{
		}

		public static void Pause()
		{
		}

		public static void Unpause()
		{
		}

		public static void StartLauncher()
		{
		}
	}
}
