/*
 * Flag reasons a reward is disabled; VisaLevel and CoinCount can both be set at once.
 */
using System;

namespace Sims3.UI.Hud
{
    [Flags]
    public enum RewardDisableType : uint
    {
        None = 0x0,
        VisaLevel = 0x1,
        CoinCount = 0x2
    }
}
