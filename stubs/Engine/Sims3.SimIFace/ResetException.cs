// Stand-in for the host: thrown out of Simulator.Sleep when the sleeping task is destroyed.
using System;

namespace Sims3.SimIFace
{
	public class ResetException : Exception
	{
		public ResetException() : base("The task was destroyed while it slept.")
		{
		}
	}
}
