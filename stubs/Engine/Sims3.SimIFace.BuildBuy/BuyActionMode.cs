// Stand-in for the host: the buy action a catalogue product is shown for.
namespace Sims3.SimIFace.BuildBuy
{
	public enum BuyActionMode : uint
	{
		BuyActionMergedObject
	}
}
