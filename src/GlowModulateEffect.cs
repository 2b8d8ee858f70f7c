/*
 * Wraps a native glow-modulate UI effect. One constructor binds an existing effect handle and the
 * other creates a new effect of the glow-modulate type. Color1 and Color2 read and write the
 * effect's two colours through UIManager by property ID on every access.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class GlowModulateEffect : EffectBase
	{
		protected enum PropertyID : uint
		{
			kGlowModulateEffectPropColor1 = 0xA03BE100,
			kGlowModulateEffectPropColor2 = 0xA03BE101,
		}

		internal const uint ClassId = 0xA03BE1DE;

		public GlowModulateEffect(uint effectHandle) : base(effectHandle) { }
		public GlowModulateEffect() 
			: base(EffectBase.EffectType.kEffectTypeGlowModulate)
		{
		}

		public Color Color1
		{
			get { return UIManager.GetColorProperty(EffectHandle, (uint)PropertyID.kGlowModulateEffectPropColor1); }
			set { UIManager.SetColorProperty(EffectHandle, (uint)PropertyID.kGlowModulateEffectPropColor1, value); }
		}

		public Color Color2
		{
			get { return UIManager.GetColorProperty(EffectHandle, (uint)PropertyID.kGlowModulateEffectPropColor2); }
			set { UIManager.SetColorProperty(EffectHandle, (uint)PropertyID.kGlowModulateEffectPropColor2, value); }
		}
	}
}
