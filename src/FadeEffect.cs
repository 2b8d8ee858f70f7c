/*
 * Fade effect that wraps an existing effect handle or creates a new fade-type effect.
 */
namespace Sims3.UI
{
    public class FadeEffect : EffectBase
    {
        internal const uint ClassId = 0x6F2B6D2C;

        public FadeEffect(uint effectHandle) : base(effectHandle)
        {
        }

        public FadeEffect() : base(EffectType.kEffectTypeFade)
        {
        }
    }
}
