// Stand-in for the host: a visual effect in the world; it shows nothing here.
namespace Sims3.SimIFace
{
	public class VisualEffect
	{
		public enum TransitionType
		{
			Play
		}

		public static VisualEffect Create(string effectName)
		{
			return new VisualEffect();
		}

		public void SetEffectHeadlineTextureOverride(string text)
		{
		}

		public void SetFloatParams(uint index, float[] values)
		{
		}

		public void SetNeverHide(bool neverHide)
		{
		}

		public void SubmitOneShotEffect(TransitionType transition)
		{
		}
	}
}
