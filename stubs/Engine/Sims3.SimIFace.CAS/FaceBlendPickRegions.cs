// Stand-in for the host: face region under the cursor.
namespace Sims3.SimIFace.CAS
{
	public enum FaceBlendPickRegions
	{
		INVALID,
		Face_Brow,
		Face_Cheeks,
		Face_Chin,
		Face_Mouth,
		Face_Nose,
		HEAD_SHAPE,
		EYE_SHAPE,
		EYE_COLOR,
		MOUTH_SHAPE = Face_Mouth,
		NOSE_SHAPE = Face_Nose
	}
}
