// Stand-in for the host: thumbnail sizes.
namespace Sims3.SimIFace
{
	public enum ThumbnailSize
	{
		Small,
		Medium,
		Large,
		ExtraLarge,
		ExtraSmall,
		Normal,
		Custom,
		Unscaled,
		Thumb64,
		kThumbnailSmall,
		// The same sizes spelt another way by some callers.
		kSmall = Small,
		kMedium = Medium,
		kLarge = Large,
		kExtraLarge = ExtraLarge
	}
}
