// Stand-in for the host: body shape bits used to filter saved sims.
using System;

namespace Sims3.SimIFace
{
	[Flags]
	public enum BodyshapeType : uint
	{
		Thin = 0x1,
		Average = 0x2,
		Fat = 0x4,
		All = Thin | Average | Fat
	}
}
