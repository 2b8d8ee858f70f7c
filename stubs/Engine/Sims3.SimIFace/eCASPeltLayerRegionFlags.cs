// Stand-in for the host: body region of a pet coat layer.
namespace Sims3.SimIFace
{
	public enum eCASPeltLayerRegionFlags : uint
	{
		None = 0x0,
		Head = 0x02000000,
		Chest = 0x04000000,
		UnderBelly = 0x06000000,
		Back = 0x08000000,
		Tail = 0x0A000000,
		LeftHand = 0x0C000000,
		RightHand = 0x0E000000,
		LeftFoot = 0x10000000,
		RightFoot = 0x12000000,
		kRegionFullBody = 0x14000000,
		Torso = 0x16000000,
		MovedLegs = 0x18000000,
		NonMovedLegs = 0x1A000000,
		MovedLegsVariant1 = 0x1C000000,
		NonMovedLegsVariant1 = 0x1E000000,
		BodyShape = 0x20000000,
		Variant2 = 0x22000000,
		NONE = None,
		TailBase = Tail,
		TailTip = Tail,
		WholeBody = kRegionFullBody
	}
}
