using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
	// The occult side of a SimInfo: the occult type, which icons and overlays apply, the magic
	// motive, and the names and images of the motives, which some occult types rename.
	public interface IOccultInfo
	{
		OccultTypes OccultType { get; }

		bool ShowAgeIcon { get; }

		bool ShowGenderIcon { get; }

		bool ShowMotiveOverlays { get; }

		// From -100 to 100.
		float MagicMotiveValue { get; }

		string GetMotiveNameKey(MotiveID motiveID);

		string GetMotiveDescriptionKey(MotiveID motiveID);

		// Returns the big image key and gives the small one; either may be the invalid key.
		ResourceKey GetMotivePNGKeys(MotiveID motiveID, out ResourceKey smallImageKey);
	}
}
