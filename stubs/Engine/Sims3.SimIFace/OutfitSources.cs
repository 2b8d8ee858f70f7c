// Stand-in for the host: where outfits come from when sims are checked.
using System;

namespace Sims3.SimIFace
{
	[Flags]
	public enum OutfitSources : uint
	{
		All = 0xFFFFFFFF
	}
}
