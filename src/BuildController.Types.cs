/*
 * Declares the nested enums, a struct and a tooltip class used by BuildController: cursor IDs, UI
 * trigger codes, control IDs that are cast to uint for child lookups, tool and item states, and a
 * BuildItemTooltip that captions and sizes a money tooltip. Nearly every enum member has an
 * explicit value, so declaration order matters only where members are left implicit:
 * CustomCursorEnd and the members of ToolState, ItemState, WallToolState and FloorToolState.
 * Several ControlID members are aliases of others, so one number can be reached through two names.
 */
using Sims3;
using Sims3.SimIFace;
using System;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace.Enums;

namespace Sims3.UI
{
    public partial class BuildController : Window, ITooltippable
    {
        #region Enums

        /// <summary>
        /// CursorIDs has no explicit base type, so it is int; each value here is below int.MaxValue
        /// (0x7FFFFFFF). CustomCursorStart and DefaultCursor share 0x05AED100, so the first value
        /// of the range is itself a usable cursor.
        /// </summary>
        public enum CursorIDs
        {
            CustomCursorStart = 0x05AED100,
            DefaultCursor = 0x05AED100,
            MoveCursor = 0x05AED101,
            PlaceCursor = 0x05AED102,
            RotateCursor = 0x05AED103,
            SellCursor = 0x05AED104,
            SledgehammerCursor = 0x05AED105,
            DesignCursor = 0x05AED106,
            EyeDropperCursor = 0x05AED107,
            /// <summary>
            /// With no initializer, CustomCursorEnd takes the previous member plus one:
            /// EyeDropperCursor is 0x05AED107, so CustomCursorEnd is 0x05AED108. A value v is one
            /// of these cursors exactly when CustomCursorStart &lt;= v &lt; CustomCursorEnd. A new
            /// cursor declared just before CustomCursorEnd moves the end along with it, but one
            /// with an explicit value above 0x05AED107 must still sit before CustomCursorEnd for
            /// that test to hold.
            /// </summary>
            CustomCursorEnd,
        }

        /// <summary>
        /// Every UITrigger member has an explicit uint value, so members can be reordered or
        /// regrouped without changing any number; only editing a literal changes what a trigger
        /// compares equal to.
        /// </summary>
        public enum UITrigger : uint
        {
            GotoLiveMode            = 0x02440001,
            GotoInGameStore         = 0x02440005,

            OpenLotFloorUp          = 0x0449AF12,
            OpenLotFloorDown        = 0x0449AF24,

            /// <summary>
            /// The tool triggers are not in numeric order: Design is 0x0255000B, Sledge 0x0255000C,
            /// Eyedropper 0x02550016 and Hand 0x02550019.
            /// </summary>
            DesignTool              = 0x0255000B,
            EyedropperTool          = 0x02550016,
            HandTool                = 0x02550019,
            SledgeTool              = 0x0255000C,

            GridToggle              = 0x02551005,

            DayNightToggle          = 0x02551006,

            ToggleVideoRecorder     = 0x02551100,
            TakeSnapshot            = 0x02551101,
            TopDownCamToggle        = 0x02551102,
        };

        /// <summary>
        /// ControlID must stay uint-based because members such as WallsTrigger (0x8FFFFA07) exceed
        /// int.MaxValue (0x7FFFFFFF) and would not compile in an int enum. Members are cast to uint
        /// when passed to GetChildByID, as BuildItemTooltip does with its own ID enum.
        /// </summary>
        enum ControlID : uint
        {
            Unknown = 0,
            /// <summary>
            /// None is an alias of Unknown; both are 0. Enum.ToString on an aliased value may
            /// return either name, so compare values, never names.
            /// </summary>
            None = Unknown,
            ItemThumbnailWindow     = 0x20,
            ItemNameText            = 0x21,
            ItemPriceText           = 0x22,
            ContentIcon             = 0x23,
            //Misc
            FeaturedItemBorder      = 0x30,
            FeaturedItemDownloading = 0x31,
            FeaturedItemSaleIcon    = 0x32,
            GridOverlayBorder       = 0x40,
            //Pucks and Common window ID.
            ToolsPuckWin            = 0x2E0,
            MiddlePuckWin           = 0x6E770F8,
            ModePuckWin             = 0x6E77680,
            MiddlePuckBackButton    = 0x6E89130,

            // Number
            FundsText           = 0x20B,
            TotalValueText      = 0x400,
            UnfurnishedValueText= 0x401,

            //Structures tool stuff.
            StructureToolsWindow        = 0x210,
            StructureCreateButton       = 0x211,
            StructureEditButton         = 0x212,
            StructurePaintButton        = 0x213,

            IndoorRailingsButton        = 0x235,

            //Tool Selection Puck Buttons
            ToolSelectionPuckFireplaceButton        = 0x1000,
            ToolSelectionPuckTreesButton            = 0x1001,
            ToolSelectionPuckWallsButton            = 0x1002,
            ToolSelectionPuckWallpaperButton        = 0x1003,
            ToolSelectionPuckFoundationsButton      = 0x1004,
            ToolSelectionPuckDoorsButton            = 0x1005,
            ToolSelectionPuckRabbitHolesButton      = 0x1006,
            ToolSelectionPuckColumnsButton          = 0x1007,
            ToolSelectionPuckStairsButton           = 0x1008,
            ToolSelectionPuckRoofsButton            = 0x1009,
            ToolSelectionPuckFlowersButton          = 0x100a,
            ToolSelectionPuckTerrainPaintButton     = 0x100b,
            ToolSelectionPuckShrubsButton           = 0x100c,
            ToolSelectionPuckPondsButton            = 0x100d,
            ToolSelectionPuckRocksButton            = 0x100e,
            ToolSelectionPuckFencesButton           = 0x100f,
            ToolSelectionPuckGatesButton            = 0x1010,
            ToolSelectionPuckTerrainSculptButton    = 0x1011,
            ToolSelectionPuckFloorsButton           = 0x1012,
            ToolSelectionPuckPoolsButton            = 0x1013,
            ToolSelectionPuckWindowsButton          = 0x1014,
            ToolSelectionPuckArchesButton           = 0x1015,
            ToolSelectionPuckBasementButton         = 0x1016,
            ToolSelectionPuckHalfWallsButton        = 0x1017,
            ToolSelectionPuckFountainButton         = 0x1018,

            // Catalog tool puck tabs: OnToolSelectionPuckButtonClick switches on these, and it is
            // wired to the puck buttons above (and to the collection button), so each tab is the
            // ID of its button. The last four have no button of their own.
            CatalogToolPuckFencesTab                = ToolSelectionPuckFencesButton,
            CatalogToolPuckGatesTab                 = ToolSelectionPuckGatesButton,
            CatalogToolPuckWallTab                  = ToolSelectionPuckWallsButton,
            CatalogToolPuckWallPaintTab             = ToolSelectionPuckWallpaperButton,
            CatalogToolPuckHalfWallTab              = ToolSelectionPuckHalfWallsButton,
            CatalogToolPuckFloorTab                 = ToolSelectionPuckFloorsButton,
            CatalogToolPuckFoundationTab            = ToolSelectionPuckFoundationsButton,
            CatalogToolPuckBasementTab              = ToolSelectionPuckBasementButton,
            CatalogToolPuckStairsTab                = ToolSelectionPuckStairsButton,
            CatalogToolPuckRoofTab                  = ToolSelectionPuckRoofsButton,
            CatalogToolPuckDoorsTab                 = ToolSelectionPuckDoorsButton,
            CatalogToolPuckWindowsTab               = ToolSelectionPuckWindowsButton,
            CatalogToolPuckColumnTab                = ToolSelectionPuckColumnsButton,
            CatalogToolPuckRabbitHoleTab            = ToolSelectionPuckRabbitHolesButton,
            CatalogToolPuckPoolTab                  = ToolSelectionPuckPoolsButton,
            /// <summary>
            /// The decks tab aliases the fountain button, so both names are 0x1018.
            /// </summary>
            CatalogToolPuckDecksTab                 = ToolSelectionPuckFountainButton,
            CatalogToolPuckGardeningTreesTab        = ToolSelectionPuckTreesButton,
            CatalogToolPuckGardeningFlowersTab      = ToolSelectionPuckFlowersButton,
            CatalogToolPuckGroundCover              = ToolSelectionPuckTerrainPaintButton,
            CatalogToolPuckTerrainTab               = ToolSelectionPuckPondsButton,
            /// <summary>
            /// The terrain tab aliases the ponds button and the terrain-terrain tab aliases the
            /// sculpt button, so these tab names map to buttons with different names; go by the
            /// value, not the name.
            /// </summary>
            CatalogToolPuckTerrainTabTerrainTab     = ToolSelectionPuckTerrainSculptButton,
            /// <summary>
            /// The enum may refer to CatalogPuckSelectCollectionButton even though it is declared
            /// further down, because C# lets enum members use later constants as long as there is
            /// no cycle. This tab therefore equals 0x2ea.
            /// </summary>
            CatalogCollectionTab                    = CatalogPuckSelectCollectionButton,
            /// <summary>
            /// These four tabs take fresh values 0x1019 to 0x101c, just past the last puck button
            /// (0x1018), so they collide with no button or alias above. A new puck button numbered
            /// 0x1019 would equal CatalogToolPuckConstructionTab.
            /// </summary>
            CatalogToolPuckConstructionTab          = 0x1019,
            CatalogToolPuckVehiclesTab              = 0x101a,
            CatalogToolPuckGardeningTab             = 0x101b,
            CatalogToolPuckGardeningPlantsTab       = 0x101c,

            //Terrain Paint/Erase
            TerrainPaintToolsWindow     = 0x250,
            TerrainPaintButton          = 0x251,
            TerrainEraseButton          = 0x252,

            //Terrain Sculpting/Water
            TerrainSculptToolsWindow    = 0x260,
            TerrainRaiseButton          = 0x261,
            TerrainLowerButton          = 0x262,
            TerrainLevelButton          = 0x263,
            TerrainWaterButton          = 0x264,

            //Extra Terrain Brush Buttons
            TerrainSoftenTerrainButton = 0x27D,
            TerrainFlattenLotButton = 0x27E,

            //Structure - Create/Edit
            StructureCreateEditWindow       = 0x270,
            StructureCreateEditCreateButton = 0x271,
            StructureCreateEditButton       = 0x272,

            //Structure - Create
            StructureCreateWindow       = 0x278,
            StructureCreateCreateButton = 0x279,

            //Catalog Puck
            CatalogPuckWindow                   = 0x2e0,
            CatalogPuckUndoButton               = 0x2e2,
            CatalogPuckRedoButton               = 0x2e3,
            CatalogPuckHandButton               = 0x2e4,
            CatalogPuckSellButton               = 0x2e5,
            CatalogPuckDesignButton             = 0x2e6,
            CatalogPuckEyeDropperButton         = 0x2e7,
            CatalogPuckDayNightButton           = 0x2e8,
            CatalogPuckIndoorGridButton         = 0x2e9,
            CatalogPuckSelectCollectionButton   = 0x2ea,
            CatalogPuckSelectExitCollectionButton = 0x2ef,
            CatalogPuckCollectionTabsHolder     = 0x2f0,
            CatalogPuckBlueprintButton          = 0x2f1,
            CatalogPuckNormalBackgroundWin      = 0x6F4D818,
            CatalogPuckUndoRedoBackgroundWin    = 0x6F4D828,

            //Wall Create Panel
            WallCreateTypesWindow           = 0x300,
            WallCreateWallButton            = 0x301,
            WallCreateRoomButton            = 0x302,
            WallCreateWallWindow            = 0x303,
            WallCreateDiagonalRoomButton    = 0x304,
            WallCreateHalfWallButton        = 0x305,

            //Half Wall Create Panel
            HalfWallCatalogWindow            = 0xA49B993,
            HalfWallCatalogGrid              = 0xA49BA87,
            HalfWallCustomContentButton      = 0xA49BA90,
            HalfWallCreateWallButton         = 0xA49BE81,
            HalfWallCreateRoomButton         = 0xA49BE95,
            HalfWallCreateDiagonalRoomButton = 0xA49BEA4,
            HalfWallCreateHalfWallButton     = 0xA49BEB4,
            
            HalfWallCreateSelectWallButton   = 0xA4A9429,
            HalfWallCreateSelectPaintButton  = 0xA4A9443,

            //Wall Create-And-Paint Panel
            WallCreateAndPaintWindow        = 0x320,
            WallPaintTabContainer           = 0x322,
            WallPaintCatalogGrid            = 0x323,
            WallPaintPanelButton            = 0x324,
            WallPaintRoomButton             = 0x326,
            WallPaintCustomContentButton    = 0x329,

            // Wall Paint Tabs
            WallPaintMiscTab        = 0x320A,
            WallPaintMasonryTab     = 0x3205,
            WallPaintPaintTab       = 0x3204,
            WallPaintPanelingTab    = 0x3202,
            WallPaintRock_StoneTab  = 0x3206,
            WallPaintSidingTab      = 0x3207,
            WallPaintTileTab        = 0x3201,
            WallPaintWallpaperTab   = 0x3203,
            WallPaintAllTab         = 0x320B,
            WallPaintWallSetsTab    = 0x320C,

            // Walls create buttons
            WallCreateSelectWallButton      = 0x321A,
            WallCreateSelectPaintButton     = 0x321B,
            WallPaintSelectWallButton       = 0x321C,
            WallPaintSelectPaintButton      = 0x321D,

            //Floor Create Panel
            FloorEditTypesWindow    = 0x330,

            //Floor Paint Panel
            FloorPaintTypesWindow           = 0x340,
            FloorPaintTabContainer          = 0x342,
            FloorPaintCatalogGrid           = 0x343,
            FloorPaintTileButton            = 0x344,
            FloorPaintFillButton            = 0x345,
            FloorPaintCustomContentButton   = 0x348,

            // Floor Paint Tabs
            FloorPaintMiscTab       = 0x3408,
            FloorPaintCarpetTab     = 0x3401,
            FloorPaintLineoleumTab  = 0x3406,
            FloorPaintMasonryTab    = 0x3405,
            FloorPaintMetalTab      = 0x3407,
            FloorPaintRock_StoneTab = 0x3404,
            FloorPaintTileTab       = 0x3402,
            FloorPaintWoodTab       = 0x3403,
            FloorPaintCeilingTileTab= 0x340A,
            FloorPaintAllTab        = 0x3409,
            FloorPaintDefaultTab        = 0x340B,
            FloorPaintNaturalTab        = 0x340C,
            FloorPaintMarbleTab         = 0x340D,
            FloorPaintStoneBrickTab     = 0x340E,
            FloorPaintWallTilesTab      = 0x340F,
            FloorPaintFunAndGamesTab    = 0x3410,
            FloorPaintMedicalTab        = 0x3411,
            FloorPaintArabianNightsTab  = 0x3412,

            //Generic Building Catalog
            GenericCatalogWindow            = 0x350,
            GenericCatalogTabContainer      = 0x352,
            GenericCatalogGrid              = 0x353,
            GenericCustomContentButton      = 0x356,

            //Generic Building Catalog Tabs
            GenericBuildingsTab = 0x3501,
            GenericFacadesTab   = 0x3502,
            GenericMiscTab      = 0x3503,
            GenericAllTab       = 0x3504,
            GenericResortTab    = 0x3505,

            //Terrain Brushes Window
            TerrainBrushesWindow    = 0x370,
            /// <summary>
            /// The brush button, overlay and softness slider differ in one hex digit (0xA370,
            /// 0xB370, 0xC370), so each is a separate value. The two overlay members beside them
            /// continue the pattern at 0xD370 and 0xE370.
            /// </summary>
            TerrainBrushButton1     = 0xA370,
            TerrainButtonOverlay1   = 0xB370,
            TerrainSoftnessSlider1  = 0xC370,
            TerrainBrushesOverlayCycleColorButtons  = 0xD370,
            TerrainBrushesOverlayItemsOnly          = 0xE370,

            TerrainBrushesShowToolsBackground   = 0x37A,
            TerrainBrushesNoToolsBackground     = 0x37B,

            //Terrain Paint Panel
            TerrainPaintTypesWindow         = 0x380,
            TerrainPaintCatalogGrid         = 0x383,
            TerrainPaintBrushHolder         = 0x384,
            TerrainPaintCustomContentButton = 0x385,
            TerrainPaintEraseWindow         = 0x386,

            // Terrain Paint Tabs
            TerrainPaintTabController       = 0x387,
            /// <summary>
            /// The six tabs take consecutive values, so TerrainPaintTab1 + (n - 1) gives tab n for
            /// n from 1 to 6; for example, n = 4 gives 0x38D.
            /// </summary>
            TerrainPaintTab1                = 0x38A,
            TerrainPaintTab2                = 0x38B,
            TerrainPaintTab3                = 0x38C,
            TerrainPaintTab4                = 0x38D,
            TerrainPaintTab5                = 0x38E,
            TerrainPaintTab6                = 0x38F,

            //Construction Catalog
            ConstructionCatalogWindow       = 0x390,
            ConstructionCatalogTabContainer = 0x392,
            ConstructionCatalogGrid         = 0x393,
            ConstructionCustomContentButton = 0x397,

            //Construction Catalog Tabs
            ConstructionWindowsTab      = 0x3901,
            ConstructionDoorsTab        = 0x3902,
            ConstructionColumnsTab      = 0x3903,
            ConstructionArchesTab       = 0x3904,
            ConstructionFireplacesTab   = 0x3905,

            //Construction Catalog Column Size Panel
            ConstructionCatalogColumnSizePanel      = 0x39A0,
            ConstructionCatalogColumnSizeSlider     = 0x39A1,
            ConstructionCatalogColumnSizeNumberText = 0x39A2,

            //Gardening Catalog
            GardeningCatalogWindow          = 0x3a0,
            GardeningCatalogTabContainer    = 0x3a2,
            GardeningCatalogGrid            = 0x3a3,
            GardeningCustomContentButton    = 0x3a6,

            //Gardening Catalog Tabs
            GardeningFlowersTab = 0x3A01,
            GardeningShrubsTab  = 0x3A02,
            GardeningTreesTab   = 0x3A03,
            GardeningRocksTab   = 0x3A04,

            //Collections Panel
            CollectionParentWindow  = 0x410,
            CollectionOnlyBG        = 0x411,
            CollectionGrid          = 0x412,
            CollectionsOrganizeButton = 0x413,
            CollectionsDeleteButton   = 0x414,
            CollectionsEditButton     = 0x415,            
            CollectionsCatalogWindow        = 0x420,
            CollectionsCatalogGrid          = 0x423,
            CollectionsFilterButton         = 0x426,
            /// <summary>
            /// The uppercase 0X prefix is the same hexadecimal literal as 0x, so the value is
            /// 0x427, between CollectionsFilterButton (0x426) and CollectionsOrganizeContentButton
            /// (0x428).
            /// </summary>
            CollectionsDeleteSelectedItemButton = 0X427,
            CollectionsOrganizeContentButton    = 0x428,
            CollectionsNewButton                = 0x429,
            CollectionsNoCollectionTextWindow   = 0x42a,

            //Swimming Pools Design Panel
            PoolsCatalogWindow              = 0x6EE34E8,
            PoolsCatalogToolButton          = 0x6EE34A0,
            CurvedPoolToolButton            = 0x6EE34A5,
            PoolsSelectObjects              = 0x6EE34A2,
            PoolsMiddleWindow               = 0x6EE34A7,
            PoolsGridBackground             = 0x6EE34A8,
            PoolsCatalogIconButton          = 0x6EE34AF,
            PoolsLeftMiddleWindow           = 0x6EE34A9,
            PoolsLeftMiddleContracted       = 0x6EE34B9,
            PoolsRightMiddle                = 0x6EE34BE,
            PoolsRightMiddleExpanded        = 0x6EE34BF,
            PoolCatalogPoolButton           = 0x6EE34A3,

            //Fountain Design Panel
            FountainCatalogToolButton                   = 0x6EE34D0,
            FountainSelectObjects                       = 0x6EE34D2,
            CurvedFountainToolButton                    = 0x6EE34D5,
            CurvedAdjustableFountainButton              = 0x6EE34D6,
            FountainCatalogIconButton                   = 0x6EE34DF,
            PoolCatalogFountainButton                   = 0x6EE34D3,

            //Curved Pool Adjustable Panel
            CurvedPoolAdjustableToolButton              = 0xA67D7F0,
            CurvedPoolsAdjustableWindow                 = 0xA67DB20,
            CurvedPoolsAdjustableConvexButton           = 0xA67DAA0,
            CurvedPoolsAdjustableConcaveButton          = 0xA681690,
            CurvedPoolsAdjustableWidthSlider            = 0xA67DAC0,
            CurvedPoolsAdjustableHeightSlider           = 0xA67DAD0,
            CurvedPoolsAdjustableWidthText              = 0xA690730,
            CurvedPoolsAdjustableHeightText             = 0xA690780,

            //Pool Objects catalog
            PoolObjectsCatalogWindow    = 0x6EE35E8,
            PoolObjectsCatalogGrid      = 0x6EE35C8,
            PoolObjectsCustomContentButton = 0x6EE35D8,
            PoolObjectsSelectPoolButton = 0x6EE34A1,
            PoolObjectsCatalogPoolObjectsButton = 0x6EE34AB,

            //Fountain Objects catalog
            FountainObjectsSelectFountainButton = 0x6EE34EF,
            FountainObjectsCatalogIconButton    = 0x6EE34EE,

            // OnPoolSelectButtonClick returns to the pool state for the two buttons of the
            // objects catalog that lead back (pool and fountain).
            PoolButtonPoolObjects           = PoolObjectsSelectPoolButton,
            PoolButtonPoolObjectsOverlay    = FountainObjectsSelectFountainButton,

            //Roof Create Panel.
            RoofCatalogWindow               = 0x3B0,
            RoofCatalogSkewerWindow         = 0x3B8,
            RoofAutoroofButton              = 0x3B1,
            RoofAutoroofOnButton            = 0x3B4,
            RoofAutoroofOffButton           = 0x3B5,
            RoofRemoveAllRoofsButton        = 0x3B6,
            RoofPitchButton                 = 0x3B7,
            RoofCatalogTabContainer         = 0x3B2,
            RoofCatalogGrid                 = 0x3B3,
            RoofCustomContentButton         = 0x3B8,

            RoofCatalogTexturesTab          = 0x3B01,
            RoofCatalogTypesTab             = 0x3B02,
            RoofCatalogDiagonalTab          = 0x3B03,

            RoofCatalogRoofPitchSlider      = 0x3B9,
            RoofCatalogRoofPagodaSlider     = 0x3BA,

            //Foundation Create Panel
            FoundationCatalogWindow         = 0xAA300,
            FoundationCatalogTabContainer   = 0xAA301,
            FoundationCatalogGrid           = 0xAA302,
            FoundationCustomContentButton   = 0xAA307,

            FoundationCatalogNormalTab      = 0xAA305,
            FoundationCatalogDiagonalTab    = 0xAA306,

            //Fence Create Panel
            FenceCatalogWindow              = 0x3C0,
            FenceCatalogGrid                = 0x3C3,
            FenceCreateWallButton           = 0x3C4,
            FenceCreateRoomButton           = 0x3C5,
            FenceCreateFencesTab            = 0x3C6,
            FenceCreateGatesTab             = 0x3C7,
            FenceCustomContentButton        = 0x3CC,

            //Gate Create Panel
            GatesCatalogWindow              = 0x3D0,

            //Stairway Create Panel
            StairsCatalogWindow             = 0x3E0,
            RailingsCatalogWindow           = 0x3E1,

            StairsCatalogGrid               = 0x3E2,
            RailingsCatalogGrid             = 0x3E3,

            // Stairs tab buttons
            StairsCatalogStairsButton       = 0x3E4,
            RailingsCatalogStairsButton     = 0x3E5,

            // Railings tab buttons
            StairsCatalogRailingsButton     = 0x3E6,
            RailingsCatalogRailingsButton   = 0x3E7,

            // Settable values
            StairWidthSlider = 0x3E8,
            AutoRailingsOnRadioButton = 0x3E9,
            AutoRailingsOffRadioButton = 0x3EA,

            // Custom content buttons
            StairsCustomContentButton = 0x3EF,
            RailingsCustomContentButton = 0x3F0,

            /// <summary>
            /// The stair tab IDs 0x3F21 and 0x3F22 have four hex digits, so they cannot equal
            /// three-digit IDs such as StairsTabContainer (0x3F2), even though their digits begin
            /// the same way.
            /// </summary>
            StairWidthNumeric = 0x3F1,
            StairsTabContainer = 0x3F2,
            StairsTab = 0x3F21,
            StairsSpiralTab = 0x3F22,

            StairWidthText = 0x3F3,
            AutoRailingText = 0x3F4,
            AutoRailingOnText = 0x3F5,
            AutoRailingOffText = 0x3F6,

            // Elevator Create Panel
            StairsCatalogElevatorsButton = 0xA14E850,
            RailingsCatalogElevatorsButton = 0xA150AA0,
            ElevatorsCatalogWindow = 0xA14F870,
            ElevatorsCatalogGrid = 0xA14F630,
            ElevatorsCatalogStairsButton = 0xA150CB0,
            ElevatorsCatalogRailingsButton = 0xA150CE0,
            ElevatorsCatalogElevatorsButton = 0xA151A90,
            ElevatorsCustomContentButton = 0xA151940,

            //Basement create panel
            BasementCatalogWindow           = 0x500,
            BasementCatalogNormalTab        = 0x501,
            BasementCatalogDiagonalTab      = 0x502,

            CatalogProductFilter            = 0xB4EF550,

            //Common Wall Mode Controls for pucks
            ToolsPuckCAStyleBackgroundWin       = 0x4A0,
            /// <summary>
            /// WallsTrigger through LevelText are consecutive, from 0x8FFFFA07 to 0x8FFFFA15, and
            /// the camera members continue at 0x8FFFFB00 to 0x8FFFFB05. A new member here needs a
            /// value outside both runs to avoid becoming an alias.
            /// </summary>
            WallsTrigger                        = 0x8FFFFA07,
            LevelGroup                          = 0x8FFFFA08,
            WallModeGroup                       = 0x8FFFFA09,
            Unused1                             = 0x8FFFFA0A,
            WallModeAll                         = 0x8FFFFA0B,
            WallModeUp                          = 0x8FFFFA0C,
            WallModeCutaway                     = 0x8FFFFA0D,
            WallModeDown                        = 0x8FFFFA0E,
            LevelUp                             = 0x8FFFFA0F,
            LevelDown                           = 0x8FFFFA10,
            RoofsUpTrigger                      = 0x8FFFFA11,
            WallssUpTrigger                     = 0x8FFFFA12,
            WallsCutawayTrigger                 = 0x8FFFFA13,
            WallsDownTrigger                    = 0x8FFFFA14,
            LevelText                           = 0x8FFFFA15,

            //Camera Tool
            CameraRotateLeft                    = 0x8FFFFB00,
            CameraRotateRight                   = 0x8FFFFB01,
            CameraZoomOut                       = 0x8FFFFB02,
            CameraZoomIn                        = 0x8FFFFB03,
            CameraPitchUp                       = 0x8FFFFB04,
            CameraPitchDown                     = 0x8FFFFB05,
        }

        /// <summary>
        /// Both values exceed int.MaxValue, so this enum also needs uint. LiveButton (0x8FFFFA04)
        /// is in the same 0x8FFFFAxx run as ControlID's wall-mode members but lies below
        /// WallsTrigger, so the two enums share no number there.
        /// </summary>
        enum PuckControlIDs : uint
        {
            Base            = 0x8FFFF000,
            LiveButton      = 0x8FFFFA04,
        }

        enum CatalogPreviewPanelControlIDs : uint
        {
            Base            = 0x6E23360,
            ReshowWin       = 0x8B7A350,
        }

        enum CollectionGridControlIDs
        {
            ICON_ID = 1,
            TEXT_ID = 2,
        }

        //Tool states for sending to game-side.
        private enum ToolState
        {
            /// <summary>
            /// Unknown is -1 and Create implicitly takes 0, so the real states run from 0 to 20 and
            /// Count is 21, the number of real states. default(ToolState) is Create, not Unknown.
            /// Inserting a member anywhere before Count renumbers every later member and Count
            /// itself, so existing numbers stay fixed only if new members go just before Count.
            /// </summary>
            Unknown = -1,
            Create,
            Edit,
            Paint,
            Erase,
            Raise,
            Lower,
            Level,
            Water,
            Smoothen,
            Flatten,
            SledgeHammer,
            Hand,
            Object,
            Sell,
            Design,
            Eyedropper,
            PoolTool,
            WallTool,
            RoofPitchTool,
            CurvedPool,
            Dezone,
            Count,
        }

        //Item State for displaying tool ui.
        public enum ItemState
        {
            /// <summary>
            /// Wall is set to 0 explicitly and the rest follow, so Collections is 23 and Count is
            /// 24. An array sized by (int)ItemState.Count has one slot per real state. Unknown (-1)
            /// must be checked before a state is used as an index, where it would throw
            /// IndexOutOfRangeException. default(ItemState) is Wall.
            /// </summary>
            Unknown = -1,
            Wall = 0x0,
            Floor,
            Foundation,
            Stairs,
            Railing,
            Fence,
            Deck,
            Pool,
            PoolObjects,
            Roof,
            Land,
            GroundCover,
            Construction,
            Gardening,
            WallPaint,
            RabbitHole,
            Basement,
            Elevators,
            HalfWall,
            CurvedPool,
            CurvedPoolAdjustable,
            SpiralStairscase,
            TubeElevator,
            Collections,

            Count,
        }



        /// <summary>
        /// WallToolState has no negative sentinel: Panel is 0 and None is the last value, 5, so an
        /// unassigned WallToolState field reads as Panel, not None.
        /// </summary>
        private enum WallToolState
        {
            Panel,
            Wall,
            Room,
            Diagonal,
            HalfWall,
            None,
        };

        /// <summary>
        /// All three values are below int.MaxValue, so the implicit int base type holds them.
        /// </summary>
        enum ResourceType
        {
            TerrainSculptBrush = 0x04B30669,
            TerrainPaintBrush = 0x04ED4BB2,
            TerrainWaterBrush = 0x060B390C,
        }

        enum SellPanelControlIDs : uint
        {
            Base            = 0x6E09710,
        }

        /// <summary>
        /// Tile is 0 and Fill is 1, so an unassigned FloorToolState field reads as Tile.
        /// </summary>
        enum FloorToolState
        {
            Tile,
            Fill,
        }

        #endregion

        #region Structs


        /// <summary>
        /// Because CatalogGridContext is a struct, assigning or passing it copies both fields. A
        /// default instance has mCategory 0 and mType at the product type enum's zero value.
        /// </summary>
        private struct CatalogGridContext
        {
            public UserToolUtils.BuildBuyProductType mType;
            public uint mCategory;
        }

        public partial class BuildItemTooltip : Tooltip
        {
            /// <summary>
            /// Captions the tooltip created from the base name BuildBuyMoneyTooltip with the item
            /// name and a visible price, whose text colour bCanAfford chooses between two fixed
            /// ARGB values. Each GetChildByID result is cast with as, so if the tooltip window
            /// lacks a control with the expected ID or type, the variable is null and the next
            /// member access throws NullReferenceException.
            /// </summary>
            public BuildItemTooltip(string itemName, float price, bool bCanAfford)
                : base("BuildBuyMoneyTooltip", 1)
            {
                // Caption the common stuff.
                Text tooltipItemName = mTooltipWindow.GetChildByID((uint)BuildItemTooltip.TooltipControlIDs.BuyItemNameText, true) as Text;
                tooltipItemName.Caption = itemName;

                // Translate the value to a currency string.
                Text value = mTooltipWindow.GetChildByID((uint)BuildItemTooltip.TooltipControlIDs.BigPriceText, true) as Text;
                value.Visible = true;
                // Casting the float price to long truncates toward zero: 19.99f formats as 19, and
                // 0.75f formats as 0.
                value.Caption = EAText.GetMoneyString((long)price);
                value.TextColor = new Sims3.SimIFace.Color(bCanAfford ? 0xFF00A00A : 0xFFBF0090);

                // AutoSize it correctly.
                AutosizeBaseController tooltipAutoSizer = mTooltipWindow.GetChildByID((uint)BuildItemTooltip.TooltipControlIDs.AutoSizer, true) as AutosizeBaseController;
                // AutosizeFields runs last so it measures the name caption, price caption and
                // price visibility that were just set.
                tooltipAutoSizer.AutosizeFields();
            }

            //No Money Value
            public BuildItemTooltip(string itemName)
                : base("BuildBuyMoneyTooltip", 1)
            {
                // Caption the common stuff.
                Text tooltipItemName = mTooltipWindow.GetChildByID((uint)BuildItemTooltip.TooltipControlIDs.BuyItemNameText, true) as Text;
                tooltipItemName.Caption = itemName;

                // set the "unable to sell" cost to not visible
                Text value = mTooltipWindow.GetChildByID((uint)BuildItemTooltip.TooltipControlIDs.BigPriceText, true) as Text;
                value.Visible = false;

                // AutoSize it correctly.
                AutosizeBaseController tooltipAutoSizer = mTooltipWindow.GetChildByID((uint)BuildItemTooltip.TooltipControlIDs.AutoSizer, true) as AutosizeBaseController;
                // Autosizing again follows every change, so the sizes reflect the hidden price
                // field.
                tooltipAutoSizer.AutosizeFields();
            }

            /// <summary>
            /// The two constructors look up only BuyItemNameText, BigPriceText and AutoSizer.
            /// Because the enum is private, these IDs can be used only inside BuildItemTooltip.
            /// </summary>
            private enum TooltipControlIDs : uint
            {
                //Used for SellItem
                ItemNameText = 0x05EE3A00,
                ItemDescriptionText = 0x05EE3A01,
                PriceText = 0x05EE3A02,
                BigPriceText = 0x06FB8908,
                ItemThumbnailWindow = 0x07454AE0,
                ItemThumbnailImage = 0x07455880,
                CustomContentIcon = 0x074553D8,

                // Used for BuyItem
                BuyItemNameText = 0x05EE0400,
                AutoSizer = 0x05EE0407,
            }
        }

        #endregion
    }
}
