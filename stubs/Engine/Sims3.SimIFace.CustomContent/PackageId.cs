// Stand-in for the host: the id of an installed content package.
namespace Sims3.SimIFace.CustomContent
{
	public struct PackageId
	{
	}
}
