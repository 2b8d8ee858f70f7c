// Stand-in for the host: the system's posts on an online wall. Offline: there are none.
namespace Sims3.SimIFace.SocialFeatures
{
	public static class SystemPostsWall
	{
		public static uint GetNumberOfSystemWallPosts(long nucleusId)
		{
			return 0;
		}

		public static long GetSystemWallPostXroadsID(long nucleusId, uint index)
		{
			return 0;
		}

		public static string GetSystemWallPostText(long nucleusId, long postId)
		{
			return string.Empty;
		}

		public static string GetSystemWallPostAuthor(long nucleusId, long postId)
		{
			return string.Empty;
		}

		public static ResourceKey GetSystemWallPostAuthorImage(long nucleusId, long postId)
		{
			return default(ResourceKey);
		}

		public static uint GetSystemWallPostTime(long nucleusId, long postId)
		{
			return 0;
		}

		public static bool GetSystemWallPostUserLiked(long nucleusId, long postId)
		{
			return false;
		}

		public static uint GetNumberOfSystemPostLikes(long nucleusId, long postId)
		{
			return 0;
		}
	}
}
