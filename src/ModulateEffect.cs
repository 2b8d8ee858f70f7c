/*
 * Wraps a native UI modulate effect, either existing by handle or newly created by type, and reads
 * and writes its two colors through `UIManager` by property id.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class ModulateEffect : EffectBase
    {
        /// <summary>
        /// Wraps an effect that already exists under the given handle.
        /// </summary>
        public ModulateEffect(uint effectHandle)
            : base(effectHandle)
        {
        }

        /// <summary>
        /// Creates a new effect of the modulate type.
        /// </summary>
        public ModulateEffect()
            : base(EffectBase.EffectType.kEffectTypeModulate)
        {
        }

        public Color Color1
        {
            set
            {
                UIManager.SetColorProperty(base.EffectHandle, 0x4F2C0000, value);
            }
            get
            {
                return UIManager.GetColorProperty(base.EffectHandle, 0x4F2C0000);
            }
        }

        public Color Color2
        {
            set
            {
                UIManager.SetColorProperty(base.EffectHandle, 0x4F2C0001, value);
            }
            get
            {
                return UIManager.GetColorProperty(base.EffectHandle, 0x4F2C0001);
            }
        }

        internal const uint ClassId = 0x2F8BBB4D;
        /// <summary>
        /// These values are the same property ids that the `Color1` and `Color2` accessors pass to
        /// `UIManager`.
        /// </summary>
        protected enum PropertyID : uint
        {
            kModulateEffectPropColor1 = 0x4F2C0000,
            kModulateEffectPropColor2 = 0x4F2C0001
        }
    }
}
