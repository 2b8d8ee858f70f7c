/*
 * Wraps the engine's inflate effect. Its only property, Scale, is read and written as a float on
 * the effect handle, and the effect can be either adopted from a handle or newly created.
 */
namespace Sims3.UI
{
	public class InflateEffect : EffectBase
	{
		protected enum PropertyID : uint
		{
			kInflateEffectPropScale = 1328283648u
		}

		internal const uint ClassId = 1329442562u;

		public float Scale
		{
			get
			{
				// The literal is kInflateEffectPropScale.
				return UIManager.GetFloatProperty(base.EffectHandle, 1328283648u);
			}
			set
			{
				UIManager.SetFloatProperty(base.EffectHandle, 1328283648u, value);
			}
		}

		public InflateEffect(uint effectHandle)
			: base(effectHandle)
		{
		}

		public InflateEffect()
			: base(EffectType.kEffectTypeInflate)
		{
		}
	}
}
