// Stand-in for the host: a build/buy catalog product as the engine describes it.
using Sims3.SimIFace;

namespace Sims3.SimIFace.BuildBuy
{
	public class BuildBuyProduct
	{
		// Build category bits, as the pick code in BuildController tests them (2 doors, 4 windows,
		// 8 gates, 0x10 columns, ...). The two community masks are the ones the pick code writes.
		public enum eBuildCategory
		{
			ROOM = 0x1,
			BLD_DOOR = 0x2,
			DOORS = BLD_DOOR,
			BLD_WINDOW = 0x4,
			WINDOWS = BLD_WINDOW,
			Window = BLD_WINDOW,
			GATE = 0x8,
			Fences = GATE,
			BLD_COLUMN = 0x10,
			COLUMNS = BLD_COLUMN,
			Columns = BLD_COLUMN,
			ColumnsCategory = BLD_COLUMN,
			PhotoStudio = 0x20,
			BLD_FIREPLACE = 0x40,
			Fireplaces = BLD_FIREPLACE,
			ADD_ON_FLOOR = 0x80,
			BLD_ARCH = 0x100,
			GRD_FLOWER = 0x200,
			TERRAIN_FLOWER = GRD_FLOWER,
			Flower = GRD_FLOWER,
			GRD_SHRUB = 0x400,
			GRD_TREE = 0x800,
			TERRAIN_TREE = GRD_TREE,
			TERRAIN = 0x1000,
			GRD_ROCKS = 0x2000,
			CareerRewardsCollection = 0x4000,
			CarCollection = 0x8000,
			DancePartnerCollection = 0x10000,
			VampireCollection = 0x20000,
			SuperPartyCollection = 0x40000,
			VEHICLE = 0x80000,
			COM_BUILDING = 0x100000,
			COM_FACADE = 0x200000,
			COM_MISC = 0x400000,
			Misc = COM_MISC,
			RES_RESORT = 0x20000000,
			RESORT = RES_RESORT,
			COMMUNITY = unchecked((int)0x80000000),
			COM_ALL_BUILD = unchecked((int)0xEFFFFFDF),
			COM_ALL_NONRESORT = unchecked((int)0xCFFFFFFF)
		}

		// Single-bit subsorts, as BuildController's catalog names read them.
		public enum eWallPatternSubsort : uint
		{
			Misc = 0x2,
			Masonry = 0x4,
			Paint = 0x8,
			Paneling = 0x10,
			Rock_Stone = 0x20,
			Siding = 0x40,
			Tile = 0x80,
			Wallpaper = 0x100,
			WallSets = 0x200,
			All = 0xFFFFFFFF
		}

		public enum eFloorPatternSubsort : uint
		{
			Misc = 0x2,
			Carpet = 0x4,
			Lineoleum = 0x8,
			Masonry = 0x10,
			Metal = 0x20,
			Rock_Stone = 0x40,
			Tile = 0x80,
			Wood = 0x100,
			CeilingTile = 0x200,
			WallFloor_Default = 0x400,
			WallFloor_Grass = 0x800,
			WallFloor_Wood = 0x1000,
			WallFloor_Marble = 0x2000,
			WallFloor_Brick = 0x4000,
			WallFloor_Ceramic = 0x8000,
			WallFloor_Abstract = 0x10000,
			WallFloor_Hospital = 0x20000,
			WallFloor_ArabianNights = 0x40000,
			WallFloor_Unknown = 0x80000,
			All = 0xFFFFFFFF
		}

		public enum ePatternType
		{
			Fixed
		}

		public uint BuildCategoryFlags { get; set; }
		public uint BuyCategoryFlags { get; set; }
		public ulong BuySubCategoryFlags { get; set; }
		public ulong BuySubCategory2Flags { get; set; }
		public ulong BuyRoomSubCategoryFlags { get; set; }
		public uint RoomTypeFlags { get; set; }
		public string CatalogName { get; set; }
		public string Description { get; set; }
		public string ObjectInstanceName { get; set; }
		public int Price { get; set; }
		public ResourceKey ProductResourceKey { get; set; }
		public uint ProductSetID { get; set; }
		public uint NumLevels { get; set; }
		public uint NumPresets { get; set; }
		public ePatternType PatternType { get; set; }
		public bool HasUserPreset { get; set; }
		public bool IsAColumn { get; set; }
		public bool IsBlueprint { get; set; }
		public bool IsBuildableShell { get; set; }
		public bool IsPagodaRoof { get; set; }
		public bool IsVisibleInWorldBuilder { get; set; }
		public bool ShowInCatalog { get; set; }

		// A product shows as its catalog name.
		public override string ToString()
		{
			return CatalogName;
		}

		public uint GetProductCategory(UserToolUtils.BuildBuyProductType type)
		{
			return 0;
		}

		public BuildBuyPreset PresetAtIndex(uint index)
		{
			return null;
		}

		public BuildBuyPreset PresetMatchingString(string presetString, bool matchSubsort)
		{
			return null;
		}
	}
}
