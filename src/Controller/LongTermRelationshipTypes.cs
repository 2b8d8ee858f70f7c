/*
 * Lists relationship levels from Undefined = 0 to All = 19, stored as a short; Default and All
 * come after every named relationship.
 */
using Sims3.UI;
using Sims3.SimIFace;

namespace Sims3.UI.Controller
{
    public enum LongTermRelationshipTypes : short
    {
        Undefined,
        Stranger,
        Acquaintance,
        Disliked,
        DistantFriend,
        Friend,
        GoodFriend,
        BestFriend,
        OldFriend,
        BestFriendsForever,
        RomanticInterest,
        ExSpouse,
        Ex,
        Enemy,
        OldEnemies,
        Partner,
        Fiancee,
        Spouse,
        Default,
        All,
    };
}
