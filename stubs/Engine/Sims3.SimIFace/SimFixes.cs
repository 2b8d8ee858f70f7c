// Stand-in for the host: the repairs a sim fix command can run.
using System;

namespace Sims3.SimIFace
{
	[Flags]
	public enum SimFixes : uint
	{
		All = 0xFFFFFFFF
	}
}
