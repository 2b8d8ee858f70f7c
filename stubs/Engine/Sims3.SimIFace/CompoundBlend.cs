// Stand-in for the host: a preset that sets several morphs at once.
using Sims3.SimIFace.CAS;

namespace Sims3.SimIFace
{
	public class CompoundBlend : BaseBlend
	{
		public CompoundBlend(ResourceKey key)
			: base(key)
		{
		}
	}
}
