// Stand-in for the host: status of an online friend.
namespace Sims3.SimIFace
{
	public enum CRFRIENDSTATUS
	{
		CRFRIENDSTATUS_NOTSET,
		// The callers name "not friends" and "friends" under several names; each group is one status.
		kRF_NOTFRIENDS,
		kCRFriendStatusNoFriend = kRF_NOTFRIENDS,
		CRFRIENDSTATUS_FRIENDS,
		kCRFriendStatusIsFriend = CRFRIENDSTATUS_FRIENDS,
		kAccepted = CRFRIENDSTATUS_FRIENDS,
		CRFRIENDSTATUS_INVITED,
		CRFRIENDSTATUS_OUTGOING_PENDING_APPROVAL,
		kCRFriendStatusSentVerification,
		kCRFriendStatusReceivedVerification,
		kCRFriendStatusReceivedReVerify,
		kCRFriendStatusBlocker,
		CRFRIENDSTATUS_MUTUALFRIEND,
		CRFRIENDSTATUS_ADMIREE,
		CRFRIENDSTATUS_ADMIRER,
		CRFRIENDSTATUS_ADOPTED,
		CRFRIENDSTATUS_LIKED,
		CRFRIENDSTATUS_ONLINE,
		CRFRIENDSTATUS_BOTH
	}
}
