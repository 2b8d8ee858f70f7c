// Stand-in for the host: the thumbnail cache; it holds no thumbnails.
namespace Sims3.SimIFace
{
	public static class ThumbnailManager
	{
		public static void InvalidateThumbnail(ThumbnailKey key)
		{
		}

		public static bool KeyExistsInDB(ThumbnailKey key)
		{
			return false;
		}

		public static bool LookupBBPreviewBound(ObjectGuid objectId, out Vector3 minCorner, out Vector3 maxCorner)
		{
			minCorner = default(Vector3);
			maxCorner = default(Vector3);
			return false;
		}
	}
}
