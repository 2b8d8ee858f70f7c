// Stand-in for the host: marks a type as saved (or not) with the game state.
using System;

namespace Sims3.SimIFace
{
	public class Persistable : Attribute
	{
		public readonly bool Persist;

		public Persistable() : this(true)
		{
		}

		public Persistable(bool persist)
		{
			Persist = persist;
		}
	}
}
