// Stand-in for the host: star sign of a sim.
namespace Sims3.SimIFace
{
	public enum Zodiac
	{
		Aries,
		Taurus,
		Gemini,
		Cancer,
		Leo,
		Virgo,
		Libra,
		Scorpio,
		Sagittarius,
		Capricorn,
		Aquarius,
		Pisces,
		Unknown
	}
}
