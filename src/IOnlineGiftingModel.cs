/*
 * Accepts or declines gifts by post id, and reads a gift's product text and post thumbnail.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public interface IOnlineGiftingModel
	{
		void AcceptGift(long postID);

		void DeclineGift(long postID);

		string GetGiftEPString(ProductVersion version);

		ThumbnailKey GetThumbnailKeyFromPost(long postID);
	}
}
