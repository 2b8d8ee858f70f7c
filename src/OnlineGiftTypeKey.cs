/*
 * Gift keys run 1 through 5; no member has value 0.
 */
namespace Sims3.UI
{
    public enum OnlineGiftTypeKey
    {
        OnlineGiftKey_Potion = 1,
        OnlineGiftKey_MysteryBox = 2,
        OnlineGiftKey_Carepackage = 3,
        OnlineGiftKey_DreamPodProgram = 4,
        OnlineGiftKey_VideoWallProgram = 5
    }
}
