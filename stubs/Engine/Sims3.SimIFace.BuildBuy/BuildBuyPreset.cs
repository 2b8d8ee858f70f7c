// Stand-in for the host: a design preset of a build/buy product.
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.SimIFace.BuildBuy
{
	public class BuildBuyPreset
	{
		public BuildBuyProduct Product { get; }
		public uint ID { get; }
		public uint Subsort { get; }
		public ResourceKey KeyForThumbnail { get; }
		public ResourceKeyContentCategory ContentCategory { get; }

		public void Delete()
		{
		}
	}
}
