// Stand-in for the host: downloaded content packages. Nothing is installed beyond the base game.
namespace Sims3.SimIFace.CustomContent
{
	public static class DownloadContent
	{
		public static bool IsCustomContentEnabled()
		{
			return false;
		}

		public static bool IsCustomContent(ResourceKey key)
		{
			return false;
		}

		public static bool IsDownloadContentCategory(ResourceKeyContentCategory category)
		{
			return false;
		}

		public static ResourceKeyContentCategory GetContentCategory(ResourceKey key)
		{
			return ResourceKeyContentCategory.kInvalid;
		}

		public static string GetPackageName(PackageId packageId)
		{
			return string.Empty;
		}

		// 0 is the failure code (BaseContentModify.ModifyResult.kFailed): no package to enable.
		public static uint SetPackageEnabled(PackageId packageId, bool enabled)
		{
			return 0;
		}
	}
}
