/*
 * Stair kinds numbered explicitly: Stair 0, SpiralStair 1.
 */
namespace Sims3.UI
{
	internal enum StairType	: uint
	{
		Stair		= 0x00000000,
		SpiralStair	= 0x00000001
	}
}
