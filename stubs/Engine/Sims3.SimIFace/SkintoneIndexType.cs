// Stand-in for the host: which skin tone family a sim has.
namespace Sims3.SimIFace
{
	public enum SkintoneIndexType
	{
	}
}
