// Stand-in for the host: a design preset of a build/buy product.
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.SimIFace.BuildBuy
{
	public class BuildBuyPreset
	{
		public BuildBuyProduct Product { get; set; }
		public uint ID { get; set; }
		public uint Subsort { get; set; }
		public ResourceKey KeyForThumbnail { get; set; }
		public ResourceKeyContentCategory ContentCategory { get; set; }

		public void Delete()
		{
		}
	}
}
