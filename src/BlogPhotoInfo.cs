/*
 * Holds the data for one blog photo: image resource, orientation, like count, id and caption. It
 * is marked Persistable so it can be saved with game state.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	[Persistable]
	public class BlogPhotoInfo
	{
		public Sims3.SimIFace.ResourceKey ImageData;

		public bool IsLandscape;

		public uint FollowersLiked;

		public Sims3.SimIFace.ObjectGuid PhotoId;

		public string Caption;
	}
}
