// Stand-in for the host: hidden-state flags of a new object.
namespace Sims3.SimIFace
{
	public enum HiddenFlags : uint
	{
	}
}
