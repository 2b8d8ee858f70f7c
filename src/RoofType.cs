/*
 * Roof kinds numbered explicitly: Normal 0, Diagonal 1, Pattern 2.
 */
using Sims3.UI;

namespace Sims3.UI
{
	internal enum RoofType	: uint
	{
		Normal  = 0x00000000,
		Diagonal= 0x00000001,
		Pattern = 0x00000002
	}
}
