// Stand-in for the host: native window effect classes.
namespace Sims3.SimIFace
{
	public enum UIEffectType : uint
	{
		kFadeEffect,
		kInflateEffect,
		kModulateEffect,
		kGrowEffect,
		kGlideEffect,
		kGlowModulateEffect,
		kRotateEffect,
		kBiStateControllerEffect
	}
}
