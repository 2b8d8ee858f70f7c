/*
 * Wraps a UI grow effect, reading and writing its bound-change rectangle through UIManager by
 * effect handle.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class GrowEffect : EffectBase
    {
        internal const uint ClassId = 0x3EC1BF4;
		/// <summary>
		/// Wraps an existing effect handle, while the parameterless constructor creates a new
		/// grow-type effect.
		/// </summary>
		public GrowEffect(uint effectHandle)
			: base(effectHandle)
		{
		}

        public GrowEffect()
            : base(EffectType.kEffectTypeGrow)
        {
        }

        protected enum PropertyID : uint
        {
            kGrowEffectPropBoundChangeRect = 0x2A6D0000
        }

        public Rect BoundChangeRect
        {
            get
            {
                return UIManager.GetRectProperty(EffectHandle, (uint)PropertyID.kGrowEffectPropBoundChangeRect);
            }
            set
            {
                UIManager.SetRectProperty(EffectHandle, (uint)PropertyID.kGrowEffectPropBoundChangeRect, value);
            }
        }

    }
}
