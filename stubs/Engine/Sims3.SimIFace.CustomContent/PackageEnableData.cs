// Stand-in for the host: a package and whether it is to be enabled.
namespace Sims3.SimIFace.CustomContent
{
	public class PackageEnableData
	{
		public PackageId packageId;
		public bool enabled;
	}
}
