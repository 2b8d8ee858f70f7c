// Stand-in for the host: a service a memory can be shared to.
namespace Sims3.SimIFace
{
	public enum SharingService
	{
		Facebook,
		Sims3Web,
		Twitter
	}
}
