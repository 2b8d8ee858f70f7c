/*
 * Holds the numeric IDs and small data records that the buy-mode controller works with: control
 * and child-window IDs for its layouts, cursor IDs, inventory drop kinds, UI trigger codes, and
 * the room and sub-category records behind the catalog buttons. Every type here is nested in the
 * partial BuyController class, so the private ones are visible only to the class's other parts.
 * Several enums give one value more than one name, which C# allows. Such names compare equal, but
 * Enum.ToString on that value may return either name, and a switch cannot list both as case
 * labels.
 */
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.UI
{
    public partial class BuyController : Window, ITooltippable
    {
        #region Control IDs

        private enum ControlID : uint
        {
            WindowSortByRoom = 8192,
            WindowSortByFunction = 8193,
            WindowFamilyInventory = 8194,
            WindowSortByRoomEmpty = 8195,
            WindowStoreNotable = 8196,
            ExpandableGridSortByRoom = 8449,
            ItemGridSortByFunction = 8450,
            ItemGridSortByFamily = 8451,
            ExpandableGridStoreNotable = 8452,
            ButtonFilterSortByRoom = 8705,
            ButtonFilterSortByFunction = 8706,
            TabContainerSortByRoom = 8961,
            TabContainerSortByFunction = 8962,
            SizeMarkerSortByRoom = 9216,
            SizeMarkerSortByFunction = 9217,
            RoomEmpty = 9218,
            CategoryEmpty = 9219,
            TabContainer = 95163649,
            CategoryText = 95163650,
            CatalogGrid = 95163652,
            BuyPanel = 95163653,
            CatalogDivider = 95163656,
            UndoButton = 95163661,
            RedoButton = 95163662,
            FilterAllButton = 95163663,
            ItemThumbnailWindow = 95163904,
            ItemNameText = 95163905,
            ItemPriceText = 95163906,
            MiddlePuckWin = 95163911,
            CategorySelectionPanel = 115818680,
            /// <summary>
            /// CatalogFirstButton and RoomSelectionButton share 95515392, and CatalogLastButton,
            /// CatalogInventoryButton and FamilyInventoryButton share 95515394, with
            /// CategorySelectionButton at 95515393 between them; changing one name of a shared
            /// value without the others makes those names stop referring to the same control.
            /// </summary>
            CatalogFirstButton = 95515392,
            CatalogLastButton = 95515394,
            CatalogInventoryButton = 95515394,
            ToolsPuckWin = 115496792,
            DesignButton = 95881056,
            HandButton = 95880768,
            SellButton = 95881000,
            CloneButton = 95880880,
            ToggleDayNightButton = 95880896,
            ToggleIndoorGridButton = 95880912,
            CollectionButton = 95880913,
            ToolsPuckNormalBackgroundWin = 117032920,
            ToolsPuckUndoRedoBackgroundWin = 117032968,
            ToolsPuckCAStyleBackgroundWin = 117032969,
            BlueprintButton = 117032970,
            CategorySelectionButton = 95515393,
            RoomSelectionButton = 95515392,
            FamilyInventoryButton = 95515394,
            CatalogBackButton = 115904816,
            CatalogSubsetSelectionWin = 115998872,
            FirstCategoryTypeButton = 115926736,
            LastCategoryTypeButton = 115926755,
            ComfortCategoryTypeButton = 115926740,
            DecorCategoryTypeButton = 115926742,
            PetsCategoryTypeButton = 115926747,
            PetsCategoryP2TypeButton = 115926751,
            ResortCategoryTypeButton = 115926753,
            ResortCategoryP2TypeButton = 115926754,
            StagePropsCategoryTypeButton = 115926748,
            StagePropsCategoryP2TypeButton = 115926752,
            ToggleCategoryTypeButton = 208529760,
            MiddlePuckDivider = 116175736,
            MiddlePuckControlsStartMarker = 116192432,
            FamilyInventoryInstructionText = 118440160,
            FamilyInventorySellAllButton = 118440161,
            FamilyInventorySellButton = 118440162,
            TotalValueText = 1024,
            UnfurnishedValueText = 1025,
            ContentIcon = 35,
            FeaturedItemBorder = 48,
            FeaturedItemDownloading = 49,
            FeaturedItemSaleIcon = 50,
            NewItem = 51,
            SaleParent = 52,
            SaleIndicator = 53,
            SaleIcon = 54,
            // Children of the catalog cells, as BuildController reads them from the same cell
            // layouts: 32 thumbnail, 33 name, 34 price, 35 content icon. The collection picker
            // entry has its icon as child 1.
            ThumbImage = 32,
            /// <summary>
            /// PatternImage repeats ThumbImage's 32, and CustomContentIndicator is defined through
            /// ContentIcon so those two cannot drift apart; a switch on ControlID can hold only one
            /// name of each pair.
            /// </summary>
            PatternImage = 32,
            ProductName1 = 33,
            CatalogPrice = 34,
            CustomContentIndicator = ContentIcon,
            Collection_Image = 1,
            ChangingPaintingBorder = 230209760,
            CollectionParentWindow = 1040,
            CollectionOnlyBG = 1041,
            CollectionGrid = 1042,
            CollectionsOrganizeButton = 1043,
            CollectionsDeleteButton = 1044,
            CollectionsEditButton = 1045,
            CollectionsCatalogWindow = 1056,
            CollectionsCatalogGrid = 1059,
            CollectionsFilterButton = 1062,
            CollectionsDeleteSelectedItemButton = 1063,
            CollectionsOrganizeContentButton = 1064,
            CollectionsNewButton = 1065,
            CollectionsNoCollectionTextWindow = 1066,
            CatalogProductFilter = 189723984,
            PetEssentialKidsCategory = 130097264,
            ShopModeToggleSortByRoom = 230226832,
            ShopModeToggleSortByFunction = 230226833,
            ShopModeToggleNotable = 231946624,
            ShopModeToggleEmpty = 231946864,
            ShopModeByRoomBorder = 230306240,
            ShopModeByFunctionBorder = 230307216,
            ShopModeEmptyBorder = 231946528,
            ShopModeNotableBorder = 231946192,
            NewAndNotableButton = 231935088,
            SimPointsBalanceText = 230381488,
            BuyMoreSimPointsButton = 230383648,
            SimPointsWindow = 230384576,
        }

        // Buttons looked up by the collection editing and the debug-items command: the
        // collections catalog button (ControlID.CollectionButton) and the first and last category
        // type buttons, the last being the debug category (ControlID.FirstCategoryTypeButton and
        // ControlID.LastCategoryTypeButton).
        private enum UI : uint
        {
            /// <summary>
            /// These three values are copies of ControlID numbers, not references to them, so a
            /// change to ControlID.CollectionButton, FirstCategoryTypeButton or
            /// LastCategoryTypeButton must be repeated here, or lookups through UI find a different
            /// window.
            /// </summary>
            CatalogButton = 95880913,
            Category1 = 115926736,
            ShowDebugItems = 115926755,
        }

        /// <summary>
        /// CustomCursorStart equals DefaultCursor and CustomCursorEnd is one past EyeDropperCursor,
        /// so End minus Start is 8, the count of cursors from DefaultCursor to EyeDropperCursor. A
        /// range test therefore includes Start and excludes End, and a cursor added after
        /// EyeDropperCursor needs End moved up to stay inside the range.
        /// </summary>
        public enum CursorIDs : int
        {
            CustomCursorStart = 95342848,
            DefaultCursor = 95342848,
            MoveCursor = 95342849,
            PlaceCursor = 95342850,
            RotateCursor = 95342851,
            SellCursor = 95342852,
            SledgehammerCursor = 95342853,
            DesignCursor = 95342854,
            EyeDropperCursor = 95342855,
            CustomCursorEnd = 95342856,
        }

        /// <summary>
        /// Numbering starts at 0, so default(DropInventoryObjectType), the value of an unset field
        /// of this type, is NotAnInventoryObject.
        /// </summary>
        private enum DropInventoryObjectType : int
        {
            NotAnInventoryObject = 0,
            Parent = 1,
            Child = 2,
            InventoryOrigin = 3,
            InventoryOriginStack = 4,
        }

        private enum InventoryDropTrigger : uint
        {
            /// <summary>
            /// DropObject has the same value as UITrigger.DeleteProductFromInventoryWhileDragging,
            /// so the two names denote one trigger code and must change together.
            /// </summary>
            DropObject = 39129092,
        }

        /// <summary>
        /// The base type has to be uint: Base and LiveButton lie above int.MaxValue (2147483647),
        /// so an int enum would not compile. LiveButton is 2564 above Base.
        /// </summary>
        private enum PuckControlIDs : uint
        {
            Base = 2413817856,
            LiveButton = 2413820420,
        }

        private enum SellPanelControlIDs : uint
        {
            Base = 115393648,
        }

        #endregion

        #region Rooms and Categories

        /// <summary>
        /// Room, RoomCatalogButtonInfo and SubCategory are value types, so assigning one copies its
        /// strings, keys and numbers; a default instance has null strings and zero numbers.
        /// </summary>
        private struct Room
        {
            public string mName;
            public string mLocalizedName;
            public byte mFlagBit;
            public ResourceKey mImageKey;
        }

        private struct RoomCatalogButtonInfo
        {
            public string mName;
            public string mLocalizedName;
            public string mLocalizedNameKey;
            public ulong mCombinedMask;
            /// <summary>
            /// The list is a reference inside a struct, so every copy of a RoomCatalogButtonInfo
            /// shares the same list object, and a default instance has it null until one is
            /// assigned.
            /// </summary>
            public List<ulong> mMaskParts;
            public uint mButtonId;
            /// <summary>
            /// mRoom is a nested struct, so the button info keeps its own copy of the Room; changes
            /// made later to the Room value it was copied from do not reach it.
            /// </summary>
            public Room mRoom;
        }

        /// <summary>
        /// FirstRoom and LastRoom alias LivingRoom and Outdoors, so a loop from FirstRoom to
        /// LastRoom inclusive visits all eight rooms. 0 is no member, so default(RoomType) is not a
        /// room.
        /// </summary>
        private enum RoomType : int
        {
            FirstRoom = 1,
            LivingRoom = 1,
            DiningRoom = 2,
            Kitchen = 3,
            KidsRoom = 4,
            Bathroom = 5,
            BedRoom = 6,
            Study = 7,
            Outdoors = 8,
            LastRoom = 8,
        }

        private struct SubCategory
        {
            public string mName;
            public string mLocalizedName;
            public byte mFlagBit;
            public ResourceKey mImageKey;
            public bool mbShowAllItems;
        }

        #endregion

        #region Triggers

        public enum UITrigger : uint
        {
            DesignTool = 39125003,
            EyedropperTool = 39125014,
            HandTool = 39125017,
            OpenLotFloorUp = 71937810,
            OpenLotFloorDown = 71937828,
            GotoLiveMode = 38010881,
            GotoBuildMode = 38010882,
            GotoInGameStore = 38010885,
            SledgeTool = 39125004,
            GridToggle = 39129093,
            DayNightToggle = 39129094,
            ToggleVideoRecorder = 39129344,
            TakeSnapshot = 39129345,
            TopDownCamToggle = 39129346,
            DeleteProductFromInventoryWhileDragging = 39129092,
            // BlueprintController sends this same cancel as 39129091u.
            CancelCurrentOperation = 39129091,
        }

        #endregion
    }
}
