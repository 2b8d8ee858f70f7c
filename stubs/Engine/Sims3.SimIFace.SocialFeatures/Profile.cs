// Stand-in for the host: online profiles. Offline: nothing is known about any profile; signed in, a profile's
// name, entitlements and whether it may be viewed are what the online service holds (OnlineFeatures.Ask).
using System;

namespace Sims3.SimIFace.SocialFeatures
{
	public static class Profile
	{
		public static void RefreshProfile(long nucleusId, uint numBadges, uint numRegGames)
		{
		}

		public static string GetProfileName(long nucleusId)
		{
			return OnlineFeatures.Ask("Profile.GetProfileName." + nucleusId, string.Empty);
		}

		public static string GetProfilePersona(long nucleusId)
		{
			return string.Empty;
		}

		public static string GetProfileCrossroadsDesc(long nucleusId)
		{
			return string.Empty;
		}

		public static ResourceKey GetProfileImage(long nucleusId)
		{
			return default(ResourceKey);
		}

		public static uint GetProfileEntitlements(long nucleusId)
		{
			return OnlineFeatures.Ask("Profile.GetProfileEntitlements." + nucleusId, 0u);
		}

		public static bool HasRegisteredProduct(long nucleusId)
		{
			return false;
		}

		public static string GetRankDescription(long nucleusId)
		{
			return string.Empty;
		}

		public static ResourceKey GetRankImageKey(long nucleusId)
		{
			return default(ResourceKey);
		}

		public static uint GetNumberOfEarnedBadges(long nucleusId)
		{
			return 0;
		}

		public static uint GetTotalNumberOfEarnedBadges(long nucleusId)
		{
			return 0;
		}

		public static string GetEarnedBadgeID(long nucleusId, uint index)
		{
			return Guid.Empty.ToString();
		}

		public static ResourceKey GetEarnedBadgeImageKey(long nucleusId, uint index)
		{
			return default(ResourceKey);
		}

		public static string GetEarnedBadgeDescription(long nucleusId, uint index, Guid badgeId)
		{
			return string.Empty;
		}

		public static uint GetEarnedBadgeEarnedDate(long nucleusId, uint index)
		{
			return 0;
		}

		public static bool GetPrivacySettingsIsProfileViewable(long nucleusId)
		{
			return OnlineFeatures.Ask("Profile.GetPrivacySettingsIsProfileViewable." + nucleusId, false);
		}

		public static bool GetPrivacySettingsIsFriendsListViewable(long nucleusId)
		{
			return false;
		}

		public static bool GetPrivacySettingsIsWallActivityViewable(long nucleusId)
		{
			return false;
		}

		public static bool GetPrivacySettingsIsPostAllowed(long nucleusId)
		{
			return false;
		}

		public static CR_PRIVACY_STATUS GetPrivacySettingsIsFbTokenValid(long nucleusId)
		{
			return default(CR_PRIVACY_STATUS);
		}

		public static CR_PRIVACY_STATUS GetPrivacySettingsIsTwitterTokenValid(long nucleusId)
		{
			return default(CR_PRIVACY_STATUS);
		}
	}
}
