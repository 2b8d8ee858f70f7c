// Stand-in for the host: outfit category bits.
using System;

namespace Sims3.SimIFace.CAS
{
	[Flags]
	public enum OutfitCategories : uint
	{
		None = 0x0,
		Everyday = 0x1,
		Formalwear = 0x2,
		Sleepwear = 0x4,
		Athletic = 0x8,
		Swimwear = 0x10,
		Career = 0x20,
		Outerwear = 0x40,
		Naked = 0x80,
		Supernatural = 0x100,
		Bridle = 0x200,
		Racing = 0x400,
		Jumping = 0x800,
		Formal = Formalwear,
		Dressage = Bridle,
		EVERYDAY = Everyday,
		FORMAL = Formalwear,
		SLEEP = Sleepwear,
		EXERCISE = Athletic,
		SWIMWEAR = Swimwear,
		NAKED = Naked
	}
}
