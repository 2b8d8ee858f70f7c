/*
 * Party map tag that adds the host's guid and name, a celebrity level, a clothing style and start
 * time text.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public interface INpcPartyMapTag : IMapTag
	{
		ObjectGuid HostGuid
		{
			get;
		}

		string HostName
		{
			get;
		}

		uint CelebrityLevel
		{
			get;
		}

		string ClothingStyle
		{
			get;
		}

		string StartTime
		{
			get;
		}
	}
}
