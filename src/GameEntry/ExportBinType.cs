/*
 * Export bin kinds, each a separate power-of-two uint value from 0x01 to 0x20.
 */
namespace Sims3.UI.GameEntry
{
	public enum ExportBinType : uint
	{
		Invalid = 0x00,
		Household = 0x01,
		HouseholdLot = 0x02,
		Lot = 0x04,
		All = 0x08,

		InWorldHousehold = 0x10,
		InWorldLot = 0x20,
	}
}
