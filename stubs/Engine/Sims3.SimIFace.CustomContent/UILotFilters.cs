// Stand-in for the host: the lot filter of a bin or world lot (UIBinInfo.LotTypeFilter).
namespace Sims3.SimIFace.CustomContent
{
	public enum UILotFilters : uint
	{
		// EditTownPlaceTool tests LotTypeFilter == 8 for the same diving lot and port lots.
		Port = 8
	}
}
