using Sims3.SimIFace;

namespace Sims3.UI.CAS.CAP
{
	// IDs of the region buttons on the pet face and body minimap (CAPFBDAdvanced). A button's ID is
	// read back as the FacialBlendRegions value of its region, so each ID is that value.
	public enum CASFBDPart : uint
	{
		Head = (uint)FacialBlendRegions.FBDHead,
		Ears = (uint)FacialBlendRegions.FBDEars,
		Eyes = (uint)FacialBlendRegions.FBDEyes,
		Nose = (uint)FacialBlendRegions.FBDNose,
		Mouth = (uint)FacialBlendRegions.FBDMouth,
		Face = (uint)FacialBlendRegions.FBDFace,
		Torso = (uint)FacialBlendRegions.FBDTorsoDetail,
		LegsAndFeet = (uint)FacialBlendRegions.FBDLowerLegDetail
	}
}
