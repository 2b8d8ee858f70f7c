// Stand-in for the host: age, gender and species bits of a sim or part.
using System;

namespace Sims3.SimIFace.CAS
{
	[Flags]
	public enum CASAgeGenderFlags : uint
	{
		None = 0x0,
		Baby = 0x1,
		Toddler = 0x2,
		Child = 0x4,
		Teen = 0x8,
		YoungAdult = 0x10,
		Adult = 0x20,
		Elder = 0x40,
		AgeMask = 0x7F,
		Human = 0x100,
		Horse = 0x200,
		Cat = 0x300,
		Dog = 0x400,
		LittleDog = 0x500,
		SpeciesMask = 0xCF00,
		Male = 0x1000,
		Female = 0x2000,
		GenderMask = 0x3000
	}
}
