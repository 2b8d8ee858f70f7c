/*
 * Pairs an object guid with an in-use flag, and orders items by guid alone.
 */
using Sims3.SimIFace;
using Sims3.UI;
using System;

namespace Sims3.UI.Hud
{
	public struct ExpandedStackItem : IComparable
	{
		public ObjectGuid Guid;

		public bool InUse;

		int IComparable.CompareTo(object obj)
		{
			// A bare ObjectGuid is accepted too, so an item can be compared straight against a
			// guid.
			if (obj is ObjectGuid)
			{
				return Guid.CompareTo(obj);
			}
			ExpandedStackItem expandedStackItem = (ExpandedStackItem)obj;
			return Guid.CompareTo(expandedStackItem.Guid);
		}
	}
}
