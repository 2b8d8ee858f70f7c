// Stand-in for the host: camera set-ups for thumbnails.
namespace Sims3.SimIFace
{
	public enum ThumbnailCamera
	{
		Default,
		Normal,
		Regular,
		Body,
		Bust,
		Portrait,
		Cas,
		Gameplay,
		kHeadshot
	}
}
