// Stand-in for the host: the kinds of weather that the options can turn on or off.
namespace Sims3.SimIFace.Enums
{
	public enum Weather
	{
		Hail,
		Rain,
		Snow,
		Fog
	}
}
