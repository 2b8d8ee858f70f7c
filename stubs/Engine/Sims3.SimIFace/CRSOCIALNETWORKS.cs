// Stand-in for the host: social networks a post is shared to, as a bit mask.
using System;

namespace Sims3.SimIFace
{
	// Facebook 2 and Twitter 8, as the share masks in the UI use them.
	[Flags]
	public enum CRSOCIALNETWORKS
	{
		CRSOCIALNETWORKS_FACEBOOK = 0x2,
		CRSOCIALNETWORKS_TWITTER = 0x8,
		eCROSSROADSSOCIALNETWORK_FACEBOOK = CRSOCIALNETWORKS_FACEBOOK,
		eCROSSROADSSOCIALNETWORK_TWITTER = CRSOCIALNETWORKS_TWITTER,
		kFacebook = CRSOCIALNETWORKS_FACEBOOK,
		kTwitter = CRSOCIALNETWORKS_TWITTER
	}
}
