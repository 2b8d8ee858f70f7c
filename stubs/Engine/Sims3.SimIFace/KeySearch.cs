// Stand-in for the host: a search of the installed resources of one type: the keys the start set under
// "KeySearch.0xTYPEID" (e.g. KeySearch.0xB52F5055), else none.
using System.Collections.Generic;

namespace Sims3.SimIFace
{
	public class KeySearch
	{
		private readonly uint mTypeId;

		public KeySearch(uint typeId)
		{
			mTypeId = typeId;
		}

		public IEnumerator<ResourceKey> GetEnumerator()
		{
			return UserToolUtils.CatalogAnswer("KeySearch.0x" + mTypeId.ToString("X8"), new List<ResourceKey>()).GetEnumerator();
		}
	}
}
