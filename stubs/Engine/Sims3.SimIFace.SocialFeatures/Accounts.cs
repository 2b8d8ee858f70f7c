// Stand-in for the host: the online account. Offline nobody is logged in; signed in (OnlineFeatures.SignedIn), the player is.
using Sims3.Gameplay.UI;

namespace Sims3.SimIFace.SocialFeatures
{
	public static class Accounts
	{
		public static bool IsLoggedIn()
		{
			return OnlineFeatures.SignedIn;
		}

		public static bool IsLoggedInFromLauncherOrWeb()
		{
			return OnlineFeatures.SignedIn;
		}

		/// <summary>
		/// Logging out changes nothing here, so IsLoggedIn and IsLoggedInFromLauncherOrWeb keep
		/// following OnlineFeatures.SignedIn, while the host's logout ends the session.
		/// </summary>
		public static void Logout(bool clearSession)
		{
		}

		public static long GetID()
		{
			return 0;
		}

		public static string GetLoginToken()
		{
			return string.Empty;
		}

		public static uint GetCrossroadsTime()
		{
			return 0;
		}

		public static string GetRegCode(ProductFlag_CS product)
		{
			return string.Empty;
		}

		public static ProductFlag_CS GetHighestRegCode()
		{
			return default(ProductFlag_CS);
		}

		public static string GetBadgeName(string badgeId)
		{
			return string.Empty;
		}

		public static string GetEntitlementName(CRGAMES game)
		{
			return string.Empty;
		}

		public static ResourceKey GetEntitlementImageKey(CRGAMES game)
		{
			return default(ResourceKey);
		}

		public static uint GetGiftTimeLimitElapseTimeMinutes()
		{
			return 0;
		}

		public static uint GetNumGiftsSentInTimeLimit()
		{
			return 0;
		}

		// 0 hides the share button.
		public static int GetShareToFB()
		{
			return 0;
		}

		public static int GetShareToTwitter()
		{
			return 0;
		}
	}
}
