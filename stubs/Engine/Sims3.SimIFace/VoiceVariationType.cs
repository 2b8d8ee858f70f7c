// Stand-in for the host: voice of a sim.
namespace Sims3.SimIFace
{
	public enum VoiceVariationType
	{
		A,
		B,
		C,
		Distorted = A,
		Normal = B,
		High = C
	}
}
