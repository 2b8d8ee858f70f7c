/*
 * Exposes camera and photograph settings to the UI: the Update method pushes size, frame and
 * filter together, and the Next methods step through filter styles or sizes bounded by the given
 * minimum and maximum.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
    public interface IPhotographyModel
    {
        void UpdateCameraParameters(uint width, uint height, uint frameSize, PaintingStyle style);
        PaintingStyle GetNextPhotographFilterType(PaintingStyle currStyle);
        uint GetNextCameraSize(uint currSize, uint minSize, uint maxSize);
        string PhotographFilterTypeString { get; }
        string PhotographSizeString { get; }
        string PhotographCurrentSubjectString { get; }
        int PhotographShotsRemaining { get; }
        int PhotographPricePerShot { get; }
        Vector2 GetPhotographAspectRatioAndZoom(SimIFace.ObjectGuid guid);
        CameraQuality CameraQuality { get; }
        bool CameraCanZoom { get; }
    }
}
