/*
 * Relationship categories, each a single bit from 0x1 to 0x200, so several can be combined in one
 * uint mask.
 */
namespace Sims3.UI.Hud
{
    public enum RelationshipCategory : uint
    {
        kCoworker = 0x00000001,
        kFriend = 0x00000002,
        kRelative = 0x00000004,
        kJustKnown = 0x00000008,
        kVisitors = 0x00000010,
        kBoss = 0x00000020,
        kUnknownVisitor = 0x00000040,
        kHuntedByVampire = 0x00000080,
        kProfessor = 0x00000100,
        kConcern = 0x00000200,
        kAll = 0x000000FF
    }
}
