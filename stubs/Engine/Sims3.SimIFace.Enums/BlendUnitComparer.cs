// Stand-in for the host: orders blend units by their sort index.
using System.Collections.Generic;

namespace Sims3.SimIFace.Enums
{
	public class BlendUnitComparer : IComparer<BlendUnit>
	{
		public int Compare(BlendUnit x, BlendUnit y)
		{
			return x.SortIndex.CompareTo(y.SortIndex);
		}
	}
}
