/*
 * Exposes only an icon resource key; it does not extend IMapTag.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public interface IIconOverrideMapTag
	{
		ResourceKey IconKey
		{
			get;
		}
	}
}
