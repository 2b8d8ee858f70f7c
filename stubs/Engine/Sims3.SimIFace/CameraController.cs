// Stand-in for the host: the game camera; there is no camera here, so it answers the plain default and raises no events but
// map view's, which it enters and leaves as the game asks.
using System;

namespace Sims3.SimIFace
{
	public static class CameraController
	{
		public delegate void CameraControllerSwitchHandler(CameraControllerType type);
		public delegate void CameraMapViewEnabledHandler(bool enabled);

		public static event CameraControllerSwitchHandler OnCameraControllerSwitchCallback;
		public static event CameraMapViewEnabledHandler OnCameraMapViewEnabledCallback;
		public static event Action<bool> OnCameraAtMaxZoomCallback;

		public static CameraControllerType GetControllerType()
		{
			return CameraControllerType.kUnInitialized;
		}

		public static float GetZoom()
		{
			return 0f;
		}

		public static float GetPitchDegrees()
		{
			return 0f;
		}

		public static float GetYawDegrees()
		{
			return 0f;
		}

		public static Vector3 GetPosition()
		{
			return default(Vector3);
		}

		public static Vector3 GetTarget()
		{
			return default(Vector3);
		}

		private static bool sMapViewMode;

		public static bool IsMapViewModeEnabled()
		{
			return sMapViewMode;
		}

		public static void EnableMapViewMode()
		{
			SetMapViewMode(true);
		}

		// The game leaves map view (as the UI asks it through CameraModel.ToggleMapView).
		public static void DisableMapViewMode()
		{
			SetMapViewMode(false);
		}

		private static void SetMapViewMode(bool enabled)
		{
			if (sMapViewMode != enabled)
			{
				sMapViewMode = enabled;
				OnCameraMapViewEnabledCallback?.Invoke(enabled);
			}
		}

		public static bool IsHorizontalRotationInverted()
		{
			return false;
		}

		public static bool IsVerticalRotationInverted()
		{
			return false;
		}

		public static void RequestLerpToTarget(Vector3 target, float lerpTime, bool restore)
		{
		}

		public static void RequestLerpToZoomAndRotation(float zoom, float pitch, float yaw, float lerpTime)
		{
		}

		public static void FocusOnLot(ulong lotId, float pitch, float yaw, float lerpTime)
		{
		}

		public static void TetherToLot(ulong lotId)
		{
		}

		public static void TetherToLot(ulong lotId, bool snap)
		{
		}

		public static void Untether()
		{
		}

		public static void Lock(ObjectGuid objectId, Vector3 offset, float zoom, float pitch, float yaw, float lerpTime)
		{
		}

		public static void Unlock()
		{
		}
	}
}
