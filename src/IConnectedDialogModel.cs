/*
 * Contract for online social requests: wall and system posts, comments and likes, friends lists
 * and user searches, profiles, badges, entitlements, sim downloads and sharing to social networks.
 * Most requests return void and take a Function or FunctionWithParam callback, so any result
 * reaches the caller through that callback rather than a return value. Local passport data is
 * loaded and saved by profile name as an XML string. A few getters return their answer directly.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public interface IConnectedDialogModel
	{
        /// <summary>
        /// The filter selects which wall posts are requested, and the reply arrives through the
        /// callback.
        /// </summary>
        void RequestWallPosts(long nucleusID, CROSSROADSWALLFILTERTYPE filter, FunctionWithParam callback);

        void SetGetWallAfterFilterChangeCallback(FunctionWithParam ballback);

        void RequestSystemPosts(long nucleusID, FunctionWithParam callback);

        void SendWallPost(long nucleusID, string postText, Function callback);

        void SendComment(long nucleusID, long postId, string commentText, Function callback);

        void LikeComment(long nucleusId, long postId, long commentId, Function callback);

        void LikePost(long nucleusId, long postId, Function callback);

        void LikeSystemPost(long nucleusId, long postId, Function callback);

        /// <summary>
        /// Paged by startIndex and maxResults; the caller chooses the search type, the sort field
        /// and whether the order is ascending.
        /// </summary>
        void RequestFriendsList(long nucleusID, uint startIndex, uint maxResults, CRFRIENDSTATUS_SEARCH searchType, CRFRIENDSEARCH_SORT_FILTER sortType, bool isAscending, FunctionWithParam callback);

        /// <summary>
        /// Unlike RequestFriendsList, this call pages by pageNumber and a total count rather than
        /// by a start index, and isFriendSearch and the game value narrow the search.
        /// </summary>
        void RequestSearchUsersList(long nucleusID, string searchParams, bool isFriendSearch, CRGAMES ep, uint pageNumber, uint totalUsersToFind, CRFRIENDSEARCH_SORT_FILTER sortFilter, CRFRIENDSEARCH_SORT_TYPE sortType, FunctionWithParam callback);

        void RequestTotalNumFriends(long nucleusID, CRFRIENDSTATUS_SEARCH searchFlag, FunctionWithParam callback);

        void GetIndividualPost(long nucleusId, long postId, CROSSROADSWALLFILTERTYPE filter, FunctionWithParam callback);

        void RequestEntitlements(long nucleusID, FunctionWithParam callback);

        void RequestDownloadSim(long nucleusID, long postID, FunctionWithParam callback);

        void SetCrossroadsDesc(long nucleusID, string bioText, Function callback);

        void RequestProfile(long nucleusID, uint numBadges, uint numRegGames, Function callback);

        void RequestStatus(long nucleusID, FunctionWithParam callback);

		void BlockFriend(long idOfFriend, Function callback);

		void UnblockFriend(long idOfFriend, Function callback);

		/// <summary>
		/// Takes no nucleus id, unlike RequestEarnedBadges, which pages with the same start index
		/// and count for a given user.
		/// </summary>
		void RequestBadges(uint startIndex, uint numBadges, Function callback);

		void RequestEarnedBadges(long nucleusId, uint startIndex, uint numBadges, FunctionWithParam callback);

		void ClearSFEventQueue();

		void AcceptFriendRequest(long friendID, Function callback);

		void RejectFriendRequest(long friendID, Function callback);

		void RequestInitialHWAs(long nucleusId, FunctionWithParam callback);

		string LoadLocalPassportData(string profileNameToLoadFrom);

		void SaveLocalPassportData(string profileNameToSaveTo, string compiledXMLToSave);

		void DeleteComment(long nucleusId, long postId, long commentId, Function callback);

		void DeletePost(long nucleusId, long postId, Function callback);

        /// <summary>
        /// The target network is chosen by a CRSOCIALNETWORKS value; SharePostToBothNetworks takes
        /// no network argument.
        /// </summary>
        void SharePostToSingleNetwork(long postID, CRSOCIALNETWORKS network, FunctionWithParam callback);

        void SharePostToBothNetworks(long postID, FunctionWithParam callback);

        void InviteToBeFriend(long friendNucleusId, Function callback);

		bool IsSimAwayInPassport();

		ResourceKey GetHWAPostBackgroundImage(long postId, CROSSROADSWALLPOSTTYPE postType);

		UIImage GetGiftPostBackgroundImage(long postId);
	}
}
