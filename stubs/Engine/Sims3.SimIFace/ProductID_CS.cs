// Stand-in for the host: product ids as typed in commands.
namespace Sims3.SimIFace
{
	public enum ProductID_CS : uint
	{
		// 0 is "no product given".
		BaseGame = 1
	}
}
