// Stand-in for the host: the base game and its packs, one bit each.
using System;

namespace Sims3.SimIFace
{
	// One bit each, in the order of the main menu's newest-first list of packs read backwards;
	// the UI's own numbers (ProductVersion)512, 2048 and 131072 fall on EP5, EP6 and EP9.
	[Flags]
	public enum ProductVersion : uint
	{
		Undefined = 0,
		BaseGame = 1u << 0,
		EP1 = 1u << 1,
		SP1 = 1u << 2,
		EP2 = 1u << 3,
		SP2 = 1u << 4,
		EP3 = 1u << 5,
		SP3 = 1u << 6,
		EP4 = 1u << 7,
		SP4 = 1u << 8,
		EP5 = 1u << 9,
		SP5 = 1u << 10,
		EP6 = 1u << 11,
		SP6 = 1u << 12,
		SP7 = 1u << 13,
		EP7 = 1u << 14,
		EP8 = 1u << 15,
		SP8 = 1u << 16,
		EP9 = 1u << 17,
		EP10 = 1u << 18,
		SP9 = 1u << 19,
		EP11 = 1u << 20,
		DesktopUI = 1u << 21
	}
}
