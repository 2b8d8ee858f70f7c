// Stand-in for the host: one face or body morph, named by its resource key.
using System;
using Sims3.SimIFace.CAS;

namespace Sims3.SimIFace
{
	public class FacialBlend : BaseBlend
	{
		[Flags]
		public enum PresetFacialRegions : uint
		{
			HeadAndEars = 0x1,
			Jaw = 0x2,
			Mouth = 0x4,
			Nose = 0x8,
			Eyes = 0x10,
			EYE_COLOR = 0x20,
			kpfrEyes = Eyes,
			HEAD = HeadAndEars,
			MOUTH = Mouth,
			NOSE = Nose,
			EYES = Eyes
		}

		public FacialBlend(ResourceKey key)
			: base(key)
		{
		}
	}
}
