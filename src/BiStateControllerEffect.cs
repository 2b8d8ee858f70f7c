/*
 * Wraps the engine's bi-state controller effect: one constructor adopts an existing effect handle,
 * the other creates a new effect of that type.
 */
namespace Sims3.UI
{
	public class BiStateControllerEffect : EffectBase
	{
		internal const uint ClassId = 136551502u;

		public BiStateControllerEffect(uint effectHandle)
			: base(effectHandle)
		{
		}

		public BiStateControllerEffect()
			: base(EffectType.kEffectTypeBiStateController)
		{
		}
	}
}
