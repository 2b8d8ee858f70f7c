// Stand-in for the host: the device configuration; options and properties are kept in memory, two display modes, and the disc authentication fails.
using System.Collections.Generic;

namespace Sims3.SimIFace
{
	public static class DeviceConfig
	{
		private static Dictionary<string, uint> sOptions = new Dictionary<string, uint>();
		// What the machine allows where an option's range depends on it: one choice of high-detail lots.
		private static Dictionary<string, uint> sDefaults = new Dictionary<string, uint> { { "NumMaxActiveLotOptions", 1 } };
		private static Dictionary<string, int> sProperties = new Dictionary<string, int>();
		private static bool sRegistryTelemetryEnabled;

		public static bool GetOption(string name, out uint value)
		{
			return sOptions.TryGetValue(name, out value);
		}

		public static void SetOption(string name, uint value)
		{
			sOptions[name] = value;
		}

		public static bool GetOptionDefault(string name, out uint value)
		{
			return sDefaults.TryGetValue(name, out value);
		}

		public static int GetProperty(string name, int defaultValue)
		{
			int value;
			if (sProperties.TryGetValue(name, out value))
			{
				return value;
			}
			return defaultValue;
		}

		public static void SetProperty(string name, int value)
		{
			sProperties[name] = value;
		}

		public static void SaveOptions()
		{
		}

		public static void ApplyOptions()
		{
		}

		public static bool IsRegistryTelemetryEnabled()
		{
			return sRegistryTelemetryEnabled;
		}

		public static void EnableRegistryTelemetry(bool enable)
		{
			sRegistryTelemetryEnabled = enable;
		}

		// The display's two modes; the first is the one in use until the UI changes it.
		private static Resolution[] sModes = { Mode(1024, 768), Mode(1280, 1024) };
		private static Resolution sCurrent = sModes[0];
		private static bool sFullScreen;

		public static Resolution[] GetResolutionList()
		{
			return (Resolution[])sModes.Clone();
		}

		public static Resolution GetCurrentResolution(out bool fullScreen)
		{
			fullScreen = sFullScreen;
			return sCurrent;
		}

		// The display changes mode (the native UI manager's SetResolution).
		public static void SetCurrentResolution(Resolution resolution, bool fullScreen)
		{
			sCurrent = resolution;
			sFullScreen = fullScreen;
		}

		private static Resolution Mode(uint width, uint height)
		{
			Resolution resolution = new Resolution();
			resolution.mWidth = width;
			resolution.mHeight = height;
			resolution.mRefresh = 60;
			return resolution;
		}

		public static DiscAuthResult AuthenticateDisc()
		{
			return DiscAuthResult.AUTHENTICATE_FAILED;
		}

		public static DeviceConfigError GetErrorCode()
		{
			return default(DeviceConfigError);
		}

		public static string GetErrorLine()
		{
			return string.Empty;
		}

		public static bool IsNewConfiguration()
		{
			return false;
		}

		public static bool IsDriverOld()
		{
			return false;
		}

		public static bool IsMac()
		{
			return false;
		}

		public static bool IsAASupported()
		{
			return false;
		}
	}
}
