// Stand-in for the host: which posts a request for an online wall asks for.
namespace Sims3.SimIFace
{
	public enum CROSSROADSWALLFILTERTYPE
	{
		WALLFILTER_ALL,
		kCROSSROADSWALLFILTER_EVERYTHING,
		kFilterOwn
	}
}
