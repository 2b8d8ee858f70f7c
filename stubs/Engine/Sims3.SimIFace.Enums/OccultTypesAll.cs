// Stand-in for the host: every occult type, for names.
namespace Sims3.SimIFace.Enums
{
	public enum OccultTypesAll
	{
		None
	}
}
