namespace Sims3.UI
{
    /// <summary>
    /// List of tools, but we are interested in building tools. Used to
    /// evoke unique compositors for each dialog.
    /// </summary>
    internal enum ToolMessageID : uint
    {
        /// <summary>
        /// Just to have a default value. If this enum shows up in code, something has failed.
        /// </summary>
        Unknown = 0xFFFFFFFF,
        /// <summary>
        /// Wall Tool.
        /// </summary>
        Wall = 0,
        /// <summary>
        /// Patterns for the wall. "wallpaper"
        /// </summary>
        Wallpaper = 1,
        /// <summary>
        /// Textures for the floor.
        /// </summary>
        FloorPattern = 2,
        /// <summary>
        /// Foundations (deck/basement)
        /// </summary>
        DeckFoundation = 3,
        /// <summary>
        /// Add and Recolor items.
        /// </summary>
        Object = 4,
        /// <summary>
        /// Painting the lot.
        /// </summary>
        LotPaint = 5,
        /// <summary>
        /// Roofs. e.g. Adding and removing.
        /// </summary>
        Roof = 6,
        /// <summary>
        /// Texture changing for roofs.
        /// </summary>
        RoofPattern = 7,
        /// <summary>
        /// Fence - working within a lot or separating lots.
        /// </summary>
        Fence = 8,
        /// <summary>
        /// Control over neighbors
        /// </summary>
        Household = 9,
        /// <summary>
        /// Object designing mode (in or out of)
        /// </summary>
        ObjDesignMode = 11,
        /// <summary>
        /// Destroy objects, walls.
        /// </summary>
        Sledgehammer = 12,
        /// <summary>
        /// Create room/foundation 
        /// </summary>
        LevelRect = 13,
        /// <summary>
        /// Reshape terrain to the base (flat) level.
        /// </summary>
        FlattenLot = 14,
        /// <summary>
        /// Raise or lower parts of the terrain.
        /// </summary>
        SculptBrush = 15,
        /// <summary>
        /// Stairs just for the ground, stairs with 0 height.
        /// </summary>
        ModularStairs = 16,
        /// <summary>
        /// Railings along the bottom of stairs.
        /// </summary>
        ModularRailings = 17,
        /// <summary>
        /// Paint the terrain.
        /// </summary>
        PaintBrush = 18,
        /// <summary>
        /// Fireplaces along walls and within rooms.
        /// </summary>
        Fireplace = 19,
        /// <summary>
        /// Pillars and railings for the home.
        /// </summary>
        Column = 20,
        /// <summary>
        /// Automatic roofs.
        /// </summary>
        AutoRoof = 21,
        /// <summary>
        /// Eye dropper tool, not currently implemented.
        /// </summary>
        EyeDropper = 22,
        /// <summary>
        /// Paint water of a lot.
        /// </summary>
        WaterBrush = 23,
        /// <summary>
        /// For debugging, lot grid, node location, etc.
        /// </summary>
        BuildBuyDebugTool = 24,
        /// <summary>
        /// Allows turning a wall on both sides.
        /// </summary>
        WallDrag = 25,
        /// <summary>
        /// Tool designed to add a basement.
        /// </summary>
        Basement = 26,
        /// <summary>
        /// Tool designed to change the angle of the pitch line.
        /// </summary>
        RoofPitch = 27,
        /// <summary>
        /// Values 28 and 29 match kToolIDWorldObject and kToolIDWorldLotOps.
        /// </summary>
        WorldObject = 28,
        WorldLotOps = 29,
        /// <summary>
        /// Create a half-wall along the edge of the terrain, i.e. the pond.
        /// </summary>
        HalfWall = 30,
        /// <summary>
        /// Create curved pool edges.
        /// </summary>
        CurvedPool = 31,
        /// <summary>
        /// Sell objects of the lot (bulldozer, imposter).
        /// </summary>
        Sell = 50,
        /// <summary>
        /// Objects that you can win and use once within the game.
        /// </summary>
        Collections = 51,
        /***************
         * Other Buttons
         **************/
        /// <summary>
        /// Desire to undo the last operation.
        /// </summary>
        ButtonIDUndo = 100,
        /// <summary>
        /// Desire to redo the last operation.
        /// </summary>
        ButtonIDRedo = 101,
        /// <summary>
        /// Extra button - currently not used in favor of ClearRedo.
        /// </summary>
        ButtonIDClearRedo = 102,
        /// <summary>
        /// Realize the blueprint. 
        /// </summary>
        RealizeBlueprint = 103,
        /// <summary>
        /// Preview the blueprint. 
        /// </summary>
        FinishBlueprintPreview = 104,

        /// <summary>
        /// Change to live mode.
        /// </summary>
        IDLiveMode = 200,
        /// <summary>
        /// Change to build mode.
        /// </summary>
        IDBuildMode = 201,
        /// <summary>
        /// Change to buy mode.
        /// </summary>
        IDBuyMode = 202,
        /// <summary>
        /// Change to add sim mode.
        /// </summary>
        IDAddSimMode = 203,

        /// <summary>
        /// Walls visible and active, basement walls visible.
        /// </summary>
        WallViewModeWallUp = 300,
        /// <summary>
        /// Walls not visible, basement walls visible.
        /// </summary>
        WallViewModeWallDown = 301,
        /// <summary>
        /// Like FootprintFloorOnly but also show foundations.
        /// </summary>
        WallViewModeWallCutaway = 302
    }
}
