/*
 * Groups two 32-bit ids with a 64-bit post id for one passport ad.
 */
using System;

namespace Sims3.UI
{
    public struct PassportAdItem
    {
        public uint ChallengeID;
        public uint FriendId;
        public Int64 PostID;
    }
}
