// Stand-in for the host: a search of the installed resources of one type (none installed here).
using System.Collections.Generic;

namespace Sims3.SimIFace
{
	public class KeySearch
	{
		public KeySearch(uint typeId)
		{
		}

		public IEnumerator<ResourceKey> GetEnumerator()
		{
			yield break;
		}
	}
}
