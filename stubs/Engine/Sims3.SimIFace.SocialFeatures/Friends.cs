// Stand-in for the host: the online friend list. Offline: no friends, no search results; signed in, the
// number of friends and the K-th friend's name and id are what the online service holds (OnlineFeatures.Ask).
namespace Sims3.SimIFace.SocialFeatures
{
	public static class Friends
	{
		public static uint GetNumberOfFriends(long nucleusId, CRFRIENDSTATUS status)
		{
			return OnlineFeatures.Ask("Friends.GetNumberOfFriends", 0u);
		}

		public static string GetCrossroadsName(long nucleusId, uint index, CRFRIENDSTATUS status)
		{
			return OnlineFeatures.Ask("Friends.GetCrossroadsName." + (index + 1), string.Empty);
		}

		public static string GetCrossroadsDesc(long nucleusId, uint index, CRFRIENDSTATUS status)
		{
			return string.Empty;
		}

		public static ResourceKey GetFriendImage(long nucleusId, uint index, CRFRIENDSTATUS status)
		{
			return default(ResourceKey);
		}

		public static long GetNucleusID(long nucleusId, uint index, CRFRIENDSTATUS status)
		{
			return OnlineFeatures.Ask("Friends.GetNucleusID." + (index + 1), 0L);
		}

		public static CRFRIENDSTATUS GetFriendStatus(long nucleusId, uint index)
		{
			return CRFRIENDSTATUS.kRF_NOTFRIENDS;
		}

		public static CRFRIENDSTATUS GetFriendStatusID(long nucleusId)
		{
			return CRFRIENDSTATUS.kRF_NOTFRIENDS;
		}

		public static uint GetNumberOfSearchResults()
		{
			return 0;
		}

		public static string GetSearchResultCrossroadsName(uint index)
		{
			return string.Empty;
		}

		public static ResourceKey GetSearchResultImageKey(uint index)
		{
			return default(ResourceKey);
		}

		public static long GetSearchResultNucleusID(uint index)
		{
			return 0;
		}

		public static bool IsSubscribed(long nucleusId)
		{
			return false;
		}

		public static void SetFriendSubscription(long nucleusId, bool subscribe)
		{
		}

		public static void AcceptFriendInvite(long nucleusId)
		{
		}

		public static void RejectFriendInvite(long nucleusId)
		{
		}

		/// <summary>
		/// Accepting, rejecting and removing do nothing here: the friend count, names and ids still
		/// come from OnlineFeatures.Ask, so a removed friend stays listed.
		/// </summary>
		public static void RemoveFriend(long nucleusId)
		{
		}
	}
}
