// Stand-in for the host: the designer's note on a tuning value.
using System;

namespace Sims3.SimIFace
{
	public class TunableComment : Attribute
	{
		public readonly string Comment;

		public TunableComment(string comment)
		{
			Comment = comment;
		}
	}
}
