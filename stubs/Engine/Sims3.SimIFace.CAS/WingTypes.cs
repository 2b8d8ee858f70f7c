// Stand-in for the host: fairy wing shape.
namespace Sims3.SimIFace.CAS
{
	public enum WingTypes
	{
		None
	}
}
