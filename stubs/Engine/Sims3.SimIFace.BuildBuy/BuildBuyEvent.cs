// Stand-in for the host: codes of the generic build and buy tool events.
namespace Sims3.SimIFace.BuildBuy
{
	public static class BuildBuyEvent
	{
		public enum EventCodes : uint
		{
			RefreshIt,
			EnableRailingAutoSet,
			AdjustStairWidth
		}
	}
}
