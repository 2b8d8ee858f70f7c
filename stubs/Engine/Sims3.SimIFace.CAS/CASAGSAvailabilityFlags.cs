// Stand-in for the host: age and species availability bits.
using System;

namespace Sims3.SimIFace.CAS
{
	[Flags]
	public enum CASAGSAvailabilityFlags : uint
	{
		HumanBaby = 0x1,
		HumanToddler = 0x2,
		HumanChild = 0x4,
		HumanTeen = 0x8,
		HumanYoungAdult = 0x10,
		HumanAdult = 0x20,
		HumanElder = 0x40,
		HorseChild = 0x80,
		HorseAdult = 0x100,
		HorseElder = 0x200,
		CatChild = 0x400,
		CatAdult = 0x800,
		CatElder = 0x1000,
		DogChild = 0x2000,
		DogAdult = 0x4000,
		DogElder = 0x8000,
		LittleDogChild = 0x10000,
		LittleDogAdult = 0x20000,
		LittleDogElder = 0x40000,
		DeerAdult = 0x80000,
		RaccoonAdult = 0x100000
	}
}
