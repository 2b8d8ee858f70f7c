// Stand-in for the host: the native Create-a-Sim scene service that the baby maker scene window calls.
namespace Sims3.SimIFace
{
	public interface ICASUtils
	{
		bool InitScene(uint winHandle);
		bool IsSceneLoaded(uint winHandle);
		void AddObjectToBabyMakerSceneWindow(uint winHandle, ObjectGuid objectId);
		void RemoveObjectFromBabyMakerSceneWindow(uint winHandle, ObjectGuid objectId);
		void AddPieMenuTweakEvalNodeToObject(ObjectGuid objectId);
		void FrameAll(uint winHandle);
		void FrameBound(uint winHandle, Vector3 min, Vector3 max);
		void FrameHead(uint winHandle);
		void SetupSimHeadScene(uint winHandle, float cursorDeltaX, float cursorDeltaY);
		void SetCameraOrientation(uint winHandle, float yaw, float pitch, float roll, float zoom);
	}
}
