// Stand-in for the host: results of the disc authentication.
namespace Sims3.SimIFace
{
	public enum DiscAuthResult
	{
		AUTHENTICATE_NO_PROBLEM,
		AUTHENTICATE_FAILED,
		AUTHENTICATE_NO_DISC
	}
}
