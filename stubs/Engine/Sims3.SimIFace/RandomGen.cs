// Stand-in for the host: the shared random number source.
using System;

namespace Sims3.SimIFace
{
	public static class RandomGen
	{
		private static readonly Random sRandom = new Random();

		public static double NextDouble()
		{
			lock (sRandom)
			{
				return sRandom.NextDouble();
			}
		}
	}
}
