/*
 * Numbers build-mode UI messages in blocks of hundreds: tools below 100, undo, redo and save at
 * 100, mode switches at 200, wall views at 300, floor grid at 400, day/night at 500 and entry
 * source at 600.
 */
namespace Sims3.UI
{
    public enum eUIMessageID : uint
    {
        /// <summary>
        /// Each tool value equals the ToolMessageID entry for the same tool, with kToolIDDebug
        /// matching BuildBuyDebugTool at 24. The value 102 differs: it is kButtonIDSave here but
        /// ButtonIDClearRedo there.
        /// </summary>
        kToolIDWall = 0,
        kToolIDWallpaper = 1,
        kToolIDFloorPattern = 2,
        kToolIDDeckFoundation = 3,
        kToolIDObject = 4,
        kToolIDRoof = 6,
        kToolIDRoofPattern = 7,
        kToolIDFence = 8,
        kToolIDHousehold = 9,
        kToolIDObjDesignMode = 11,
        kToolIDSledgehammer = 12,
        kToolIDLevelRect = 13,
        kToolIDFlattenLot = 14,
        kToolIDSculptBrush = 15,
        kToolIDModularStairs = 16,
        kToolIDModularRailings = 17,
        kToolIDPaintBrush = 18,
        kToolIDFireplace = 19,
        kToolIDColumn = 20,
        kToolIDAutoRoof = 21,
        kToolIDDebug = 24,
        kToolIDWorldObject = 28,
        kToolIDWorldLotOps = 29,
        kToolIDCurvedPool = 31,
        kToolIDCollections = 51,

        kButtonIDUndo = 100,
        kButtonIDRedo = 101,
        kButtonIDSave = 102,

        kIDLiveMode = 200,
        kIDBuildMode = 201,
        kIDBuyMode = 202,
        kIDAddSimMode = 203,
        kIDBlueprintMode = 204,

        kWallViewModeWallUp = 300,
        kWallViewModeWallDown = 301,
        kWallViewModeWallCutaway = 302,

        kFloorGridDisplayModeNormal = 400,
        kFloorGridDisplayModeInside = 401,

        kBuildBuyDayNightModeNormal = 500,
        kBuildBuyDayNightModeFlipped = 501,

        /// <summary>
        /// kBuildBuyUndoRedoStateRefresh follows the day/night pair at 502 rather than starting a
        /// block of its own.
        /// </summary>
        kBuildBuyUndoRedoStateRefresh = 502,

        kEntryFromLiveMode = 600,
        kEntryFromEditTown = 601
    }
}
