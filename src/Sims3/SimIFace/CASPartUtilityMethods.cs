/*
 * Declares shared enums and delegate types used across the UI code, plus one delegate in the
 * SimIFace namespace that returns greyed-out tooltip text. None of them carry logic; their numeric
 * values are what other code stores, compares or passes on.
 */
using Sims3.SimIFace;
using Gameflow = Sims3.SimIFace.Gameflow;

namespace Sims3.SimIFace
{
    public delegate string GreyedOutTooltipCallback();
}

namespace Sims3.UI
{
    /// <summary>
    /// ShapeUninitialized is -1 so that the real shapes start at 0.
    /// </summary>
    internal enum BasementType
    {
        ShapeUninitialized = -1,
        ShapeRectangle,
        ShapeDiamond,
    }
    internal enum FoundationShape
    {
        ShapeUninitialized = -1,
        ShapeRectangle,
        ShapeDiamond,
    }
    internal enum BuildBuyGenericCallbackFuncID
    {
        kCallbackFuncIDCatalogLoaded,
        kCallbackFuncIDToolCancelled,
        kCallbackFuncIDSelectTool,
        kCallbackFuncIDUpdateAutoRoofUI,
        kCallbackFuncIDActiveLotChanged,
        kCallbackFuncIDCollectionsChanged,
    }
    internal enum BuildBuyCancelToolData
    {
        kCancelTool,
        kCancelFromShutdown,
    }
    /// <summary>
    /// Backed by uint, so its values travel as unsigned integers.
    /// </summary>
    public enum CameraView : uint
    {
        CurrentView,
        SimView,
        LotView,
        HouseView,
        MapView,
        NHoodPlopView,
    }
    public enum CameraQuality : uint
    {
        Cheap,
        Medium,
        Expensive,
        /// <summary>
        /// Count follows the real levels, so it equals 3, the number of levels before it.
        /// </summary>
        Count,
    }
    public enum BuyResult : uint
    {
        Successfull,
        InsufficientFunds,
        StoreHasNoItemList,
        NullItemAtGivenIndex,
        IndexOutOfRange,
        Pending,
    }
    /// <summary>
    /// Backed by uint so that 32-bit values with the top bit set fit.
    /// </summary>
    internal enum BBGridItemTintColors : uint
    {
        Normal = 0xFFFFFFFF,
        Disabled = 0xFF999999,
        TooExpensive = 0xFFFF7777
    }
    internal enum BBTextTintColor : uint
    {
        Normal = 0xFF0A2366,
        Disabled = 0xFF999999
    }
    public enum CareerSelectionStates
    {
        kSeeSim,
        kSeeLocation,
        kSelectingCareer
    }
    public enum FillBarDirection : uint
    {
        Left,
        Center,
        Right
    }
    internal enum FenceCreateType : uint
    {
        Fences,
        Gates,
    }
    public enum DragAction
    {
        Cancel,
        Continue,
        Drop,
    }
    public delegate void Function();
    public delegate void FunctionWithParam(object param);
    public delegate bool BoolFuncWithParam(object param);
    public delegate void FundsChangedDelegate(int total);
    internal enum DeckType : uint
    {
        All,
        Deck,
        Foundation,
        Pool,
        DiagonalFoundation,
        Platform,
        Fountain,
        StiltedFoundationConcrete,
        StiltedFoundationSteel,
        StiltedFoundationWood
    }
    /// <summary>
    /// Uses the Gameflow alias declared at the top of the file.
    /// </summary>
    public delegate void GameSpeedChangedCallback(Gameflow.GameSpeed newSpeed, bool locked);
    public enum ExitState
    {
        Invalid,
        Cancel,
        Complete,
        CompleteAndPause,
        GoToWall
    }
    public delegate void GameStateChangingDelegate(Responder.GameSubState previousState, Responder.GameSubState newState);
    internal enum FloorToolMode : uint
    {
        PlaceRect,
        EraseRect,
        ReplaceFlood,
        EraseFlood
    }
    /// <summary>
    /// kSerTypeMask covers the low 12 bits and kSerTypeArray is a bit above them. Example: 0x8005
    /// AND 0xFFF gives 0x5, which is kSerTypeInt32, while 0x8005 AND 0x8000 is non-zero.
    /// </summary>
    internal enum CustomControlPropertyType : ushort
    {
        kSerTypeMask = 0xFFF,
        kSerTypeNone = 0,
        kSerTypeBase = 0x1,
        kSerTypeBool = 0x2,
        kSerTypeInt8 = 0x3,
        kSerTypeInt16 = 0x4,
        kSerTypeInt32 = 0x5,
        kSerTypeInt64 = 0x6,
        kSerTypeUint8 = 0x7,
        kSerTypeUint16 = 0x8,
        kSerTypeUint32 = 0x9,
        kSerTypeUint64 = 0xA,
        kSerTypeFloat = 0xB,
        kSerTypeDouble = 0xC,
        kSerTypeTransform = 0xD,
        kSerTypeRectInt32 = 0xE,
        kSerTypePointInt32 = 0xF,
        kSerTypeRectFloat = 0x10,
        kSerTypePointFloat = 0x11,
        kSerTypeString16 = 0x12,
        kSerTypeObject = 0x13,
        kSerTypeStruct = 0x14,
        /// <summary>
        /// One past the last type value, 0x14, so it equals the number of values from kSerTypeNone
        /// upward.
        /// </summary>
        kSerTypeCount = 0x15,
        kSerTypeArray = 0x8000,
        kSerTypeMax = 0xFFFF,
    }
}
