/*
 * Offline is -1, which shifts the levels down by one: Level1 is 0 and Level3 is 2.
 */
namespace Sims3.UI
{
	public enum RealEstateVenueLevels
	{
		Offline = -1,
		Level1  = 0,
		Level2  = 1,
		Level3  = 2
	}
}
