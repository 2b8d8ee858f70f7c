/*
 * Describes a buff as the HUD reads it: identity, texts, timeout, effect value, thumbnail and a
 * polarity.
 */
using Sims3.UI.Hud;

namespace Sims3.UI.Hud
{
    public interface IBuff
    {
        ulong BuffGuid { get; }
        string BuffName { get; }
        string Description { get; }
        string HelpText { get; }
        bool PermaMoodlet { get; }
        float UITimeoutCount { get; }
        int EffectValue { get; }
        Sims3.SimIFace.ResourceKey ThumbKey { get; }

        BuffPolarity UIBuffPolarity { get; }
    }
    /// <summary>
    /// The values are implicit: Positive 0, Negative 1, Neutral 2. This order differs from
    /// FlashLevel, so a cast from Negative gives FlashLevel.Neutral.
    /// </summary>
    public enum BuffPolarity
    {
        Positive,
        Negative,
        Neutral
    }
}
