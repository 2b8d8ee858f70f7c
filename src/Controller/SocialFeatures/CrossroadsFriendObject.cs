/*
 * Holds one friend's name, bio, numeric id, image key and status for social feature lists.
 */
using Sims3.SimIFace;

namespace Sims3.UI.Controller.SocialFeatures
{
    public struct CrossroadsFriendObject
    {
        public string FriendName;
        public string FriendBio;
        public long FriendID;
        public ResourceKey FriendImage;
        public CRFRIENDSTATUS FriendStatus;
    }    
}
