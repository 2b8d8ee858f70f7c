// Stand-in for the host: a skin tone, as a ramp and a position along it.
namespace Sims3.SimIFace
{
	public struct SkinTonePreset
	{
		public ResourceKey skinToneResourceKey;
		public float amount;
	}
}
