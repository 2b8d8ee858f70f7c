/*
 * Progress entry for a challenge: its name, a settable stamp count, stamp images and flags.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public interface IChallegeProgressItem
	{
		string ChallengeName
		{
			get;
		}

		int NumStamps
		{
			get;
			set;
		}

		ResourceKey[] StampImages
		{
			get;
		}

		uint StampFlags
		{
			get;
		}
	}
}
