// Stand-in for the host: sort order of an online friend search.
namespace Sims3.SimIFace
{
	public enum CRFRIENDSEARCH_SORT_TYPE
	{
		ASCENDING,
		CRFRIENDSEARCH_SORT_ALPHA_ASC,
		CRFRIENDSEARCH_SORT_BY_NAME,
		kALPHABETICAL
	}
}
