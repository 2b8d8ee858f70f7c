// Stand-in for the host: the content manager that installs, uninstalls and enables packages.
namespace Sims3.SimIFace.CustomContent
{
	public interface IContentManager
	{
		void Init();
		void Shutdown();
		string GetFirstFilename();
		string GetNextFilename();
		bool GetFirstPackageId(ref PackageId packageId);
		bool GetNextPackageId(ref PackageId packageId);
		bool GetFirstPackageEnableData(ref PackageEnableData data);
		bool GetNextPackageEnableData(ref PackageEnableData data);
		uint InstallContent(string file);
		uint UnInstallContent(PackageId packageId);
	}
}
