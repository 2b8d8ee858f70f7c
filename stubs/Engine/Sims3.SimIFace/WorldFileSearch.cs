// Stand-in for the host: a search of the world or save files on disk (none here).
using System.Collections.Generic;

namespace Sims3.SimIFace
{
	public class WorldFileSearch
	{
		public WorldFileSearch(uint fileType)
		{
		}

		public IEnumerator<string> GetEnumerator()
		{
			yield break;
		}
	}
}
