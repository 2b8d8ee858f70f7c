// Stand-in for the host: a profiler tag on a method.
using System;

namespace Sims3.SimIFace
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class TagAttribute : Attribute
	{
		public TagAttribute(string name)
		{
		}
	}
}
