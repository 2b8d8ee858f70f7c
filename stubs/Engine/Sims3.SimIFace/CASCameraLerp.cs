// Stand-in for the host: how the Create-a-Sim camera moves to a new pose.
namespace Sims3.SimIFace
{
	public enum CASCameraLerp
	{
		LERP_IMMEDIATE,
		LERP_FAST,
		LERP_DELAYED,
		Fast = LERP_FAST,
		kCASCameraFastLerpTime = LERP_FAST
	}
}
