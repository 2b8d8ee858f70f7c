// Stand-in for the host: answer of an online privacy-setting query.
namespace Sims3.SimIFace
{
	// 0 is no answer (not valid).
	public enum CR_PRIVACY_STATUS
	{
		CR_PRIVACY_STATUS_TRUE = 1,
		Valid
	}
}
