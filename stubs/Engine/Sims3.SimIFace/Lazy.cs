// Stand-in for the host: helpers that create a collection on its first use.
using System.Collections.Generic;

namespace Sims3.SimIFace
{
	public static class Lazy
	{
		public static void Add<TList, T>(ref TList list, T item) where TList : class, ICollection<T>, new()
		{
			if (list == null)
			{
				list = new TList();
			}
			list.Add(item);
		}
	}
}
