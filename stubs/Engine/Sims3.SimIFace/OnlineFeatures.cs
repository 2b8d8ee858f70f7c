// Stand-in for the host: online services and the launcher link. Offline: nothing connects, the launcher's
// pipe only keeps what is posted; signed in (the start's online form), connected and logged in, and nothing more.
using System;
using System.Collections.Generic;
using Sims3Launcher;

namespace Sims3.SimIFace
{
	public static class OnlineFeatures
	{
		// Online notices arrive on the same message channel as the store's messages, after their ids (0x00-0x26).
		public enum Callbacks
		{
			GAME_TO_FRONT = 0x27,
			AUTOLOGIN,
			NEW_LOGIN_CANCELLED,
			NEW_LOGIN_SUCCESSFUL,
			NEW_STANDALONE_LOGIN_CANCELLED,
			NEW_STANDALONE_LOGIN_SUCCESSFUL,
			NEW_REGION_CANCELLED,
			NEW_REGION_SUCCESSFUL
		}

		// Set by the start's online form: connected to the internet and logged in to the online account.
		public static bool SignedIn;

		// Signed in, what the online service holds for a query such as "Friends.GetCrossroadsName.2" (the
		// second friend's name); the start answers it with what was set under that name.
		public static Func<string, Type, object> Service;

		private static Dictionary<S3L_CookieKeys, string> sCookies = new Dictionary<S3L_CookieKeys, string>();

		// The service's answer to a query when signed in, else the offline answer.
		public static T Ask<T>(string query, T offline)
		{
			object answer = SignedIn && Service != null ? Service(query, typeof(T)) : null;
			return answer == null ? offline : (T)answer;
		}

		public static bool IsConnectedToInternet()
		{
			return SignedIn;
		}

		public static bool IsSims3ServiceUnreachable()
		{
			return false;
		}

		public static bool IsLoggedIn()
		{
			return SignedIn;
		}

		public static bool Login(ref bool noCredentials, ref bool cancelled, bool promptLogin, ref bool joinNow, ref bool forgotPassword, ref bool ignoredResult, ref bool originAccount, ref bool crossroadsAccount, ref bool invalidVersion, ref bool serversDown)
		{
			return SignedIn;
		}

		public static void HandlePromptForCredentialsResponse(bool loginResult, string username, string password, bool keepLoggedIn, bool rememberEmail, out string errorMessage)
		{
			errorMessage = string.Empty;
		}

		public static void HandlePromptForShareCredentialsResponse(bool result)
		{
		}

		public static string GetSims3ServiceUnreachableTitle()
		{
			return string.Empty;
		}

		public static string GetSims3ServiceUnreachableMsg()
		{
			return string.Empty;
		}

		public static string GetCookieValueByKey(S3L_CookieKeys key)
		{
			string value;
			if (sCookies.TryGetValue(key, out value))
			{
				return value;
			}
			return string.Empty;
		}

		public static void SetCookieValueByKey(S3L_CookieKeys key, string value)
		{
			sCookies[key] = value;
		}

		public static void RequestStatusUpdate()
		{
		}

		// Offline the status request ends at once, with nothing updated.
		public static bool IsStatusUpdateComplete()
		{
			return true;
		}

		public static uint GetNumberOfMemoriesShared()
		{
			return 0;
		}

		public static uint GetNumberOfCustomMemoriesShared()
		{
			return 0;
		}

		public static uint GetAvailableEntitlements(EntitlementSource source)
		{
			return 0;
		}

		public static bool IsPackInstalled(string packageId)
		{
			return false;
		}

		public static void GetStoreManifestFile()
		{
		}

		public static string FunctionProxy(S3L_FunctionProxyKey key)
		{
			return string.Empty;
		}

		public static void WaitForDownload(ulong instanceId)
		{
		}

		public static void OverrideInGameBrowserUrl(string url)
		{
		}

		public static void OverrideInGameBrowserUrlXroads(string url)
		{
		}

		public static void ShareHolidayGreetingCard(uint shareFlags, IGameShareableItem item)
		{
		}

		public static void StartLauncher(bool show)
		{
		}

		// What was posted to the launcher's pipe, one "SERVER MESSAGE text" a post; the launcher reads nothing here.
		public static List<string> PipeMessages = new List<string>();

		public static void PostPipeMessage(S3L_ServerName server, S3L_NamedPipeMessage message, string text)
		{
			lock (PipeMessages)
			{
				PipeMessages.Add(server + " " + message + " " + text);
			}
		}

		public static void LogTelemetryEvent(TelemetryModuleId module, TelemetryGroupId group, string text)
		{
		}
	}
}
