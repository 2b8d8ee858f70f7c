using Sims3.SimIFace.CustomContent;

namespace Sims3.UI
{
	/// <summary>
	/// Adds Enter and Exit to IContentManager. Enter reports through its bool whether entering
	/// worked.
	/// </summary>
	public interface IContentManagerModel : IContentManager
	{
		bool Enter();
		void Exit();

		// Init before any other call, Shutdown when done.
		void Init();
		void Shutdown();

		// Each list is walked with GetFirst, then GetNext until it returns null (file names) or
		// false (the ref forms, which fill in the entry).
		string GetFirstFilename();
		string GetNextFilename();
		bool GetFirstPackageEnableData(ref PackageEnableData data);
		bool GetNextPackageEnableData(ref PackageEnableData data);
		bool GetFirstPackageId(ref PackageId packageId);
		bool GetNextPackageId(ref PackageId packageId);

		// Both return a result code, which BaseContentModify.GetResName turns into a caption.
		uint InstallContent(string filename);
		uint UnInstallContent(PackageId packageId);
	}
}
