// Stand-in for the host: a table of resource keys (the saved sim descriptions).
using System.Collections.Generic;

namespace Sims3.SimIFace.CustomContent
{
	public class ResKeyTable : List<ResourceKey>
	{
	}
}
