// Stand-in for the host: region of a face or body slider.
namespace Sims3.SimIFace
{
	public enum FacialBlendRegions
	{
		kBlendNone,
		HeadEars,
		Jaw,
		Mouth,
		Nose,
		Eyelashes,
		FBDFace,
		FBDEars,
		FBDLightLoEar,
		FBDEyes,
		FBDNose,
		FBDHead,
		FBDMouth,
		FBDTorsoDetail,
		FBDLowerLegDetail
	}
}
