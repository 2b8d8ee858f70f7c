// Stand-in for the host: the kinds of camera controller.
namespace Sims3.SimIFace
{
	public enum CameraControllerType
	{
		kUnInitialized,
		kInactive,
		kFreezeFrame,
		CAS,
		Arcball,
		// Buy mode tests (CameraControllerType)5 where blueprint mode tests Map.
		Map = 5,
		Walkby,
		TopdownCam,
		Deferred,
		Gallery,
		ecctCinematic
	}
}
