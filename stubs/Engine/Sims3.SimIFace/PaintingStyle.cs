// Stand-in for the host: the painting filter of a photograph or painting capture.
namespace Sims3.SimIFace
{
	public enum PaintingStyle : uint
	{
		kPaintingStyleDefault
	}
}
