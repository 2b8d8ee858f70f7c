// Stand-in for the host: category of a face or body slider.
namespace Sims3.SimIFace.CAS
{
	public enum FacialBlendCategories
	{
		Head,
		Nose,
		Bridge,
		Tip,
		Prominence,
		Chin,
		Cheek,
		Cheekbones,
		JawLine,
		JawProfile,
		JawShape,
		Lips_Upper,
		Lips_Lower,
		Teeth,
		Physique,
		EarsSize,
		EarsPointiness,
		EarsMisc,
		AgeAlter,
		GlobalBlend,
		DogBlend,
		LittleDogBlend,
		CatBlend,
		HorseBlend,
		kAttributes,
		kEyebrow,
		kEyelid,
		kSculpt,
		kSumo
	}
}
