// Stand-in for the host: what a profile request asks for, passed where the request takes counts.
namespace Sims3.SimIFace
{
	public static class CRREQTYPE
	{
		// The share flow passes 10, 10 in one controller where the other passes kRequestTypeBasic twice.
		public const uint kRequestTypeBasic = 10;
		public const uint kRequestTypeProfileBasics = 11;
		public const uint kRequestTypeProfileMemories = 12;
	}
}
