// Stand-in for the host: games and packs an online account has registered, as a bit mask.
using System;

namespace Sims3.SimIFace
{
	[Flags]
	public enum CRGAMES
	{
		NONE = 0,
		CRGAMES_NONE = 0,
		CRGAMES_BASEGAME = 0x1,
		CRGAMES_SERVER_DEVELOPER = 0x2,
		EP6 = 0x4,
		EP7 = 0x8,
		kSIMCITY = 0x10
	}
}
