// Stand-in for the host: marks a static field as a tuning value of the game.
using System;

namespace Sims3.SimIFace
{
	public class Tunable : Attribute
	{
	}
}
