// Stand-in for the host: game-wide queries; only the base game is installed, the installation check refuses, no world is loaded, no mods; saves are deleted from the search's folder.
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

		public static bool DeleteSaveFile(string saveFile)
		{
			string path = string.IsNullOrEmpty(WorldFileSearch.Folder) || !IsValidFilename(saveFile) ? null : Path.Combine(WorldFileSearch.Folder, saveFile);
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

		public static bool CopySaveFile(string saveFile, string newName)
		{
			return false;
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
