/*
 * Camera control contract: focusing on positions, objects and rabbit holes, switching views and
 * map view, setting motion flags and rotation, plus a map-view hit mode whose data can be read and
 * replaced.
 */
using Sims3.SimIFace;
using Sims3.UI.Hud;

namespace Sims3.UI
{
	public interface ICameraModel
	{
		Vector3 GetObjectWorldPosition(ObjectGuid objectGuid);

		void FocusOnGivenPosition(Vector3 pos, float lerpTime);
		/// <summary>
		/// The longer overload adds a zoom, a pitch in degrees and a flag that allows zooming in.
		/// </summary>
		void FocusOnGivenPosition(Vector3 pos, float zoom, float pitchDegrees, float lerpTime, bool allowZoomIn);

		void FocusOnRabbithole(ObjectGuid rabbitHoleObjectGuid);

		void ToggleMapView();

		float GetViewZoom(CameraView view);

		void SetCameraView(CameraView view, bool alsoFocusOnSelectedSim);

		void SetMotion(MotionFlags flags, bool bSet);

		void SetCameraRotating(bool bSet);

		bool SuppressZoomIn
		{
			get;
			set;
		}

		bool IsGetHitFromMapViewModeEnabled
		{
			get;
		}

		IGetHitFromMapViewData GetHitFromMapViewModeData
		{
			get;
			set;
		}

		bool IsMaptagObjectHouseboatLot(ObjectGuid lotObjectGuid, ulong lotId, out ObjectGuid houseboatObjectGuid);
	}
}
