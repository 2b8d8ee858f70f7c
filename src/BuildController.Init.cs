/*
 * Sets up the build-mode controller window by looking up its child controls by numeric ID, caching
 * them in fields, and attaching the click, slider, tab and grid handlers that drive the build
 * tools. Init also subscribes the controller to world, camera, HUD, compositor, store and
 * user-tool events, and fills the index tables that map item and tool indices to tool states and
 * localization keys. It seeds several controls from current world and model state, such as lot
 * worth, roof pitch, pagoda curve, auto-roof settings and day/night mode. All lookups and handler
 * wiring happen before the build model is told to enter build mode for sLotId. Near the end the
 * hand tool is selected, and a collection mode carried in the static flag is reopened.
 */
using Sims3.SimIFace;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.UI.Store;
using System;

namespace Sims3.UI
{
    public partial class BuildController : Window, ITooltippable
    {
        /// <summary>
        /// Builds the whole controller state in one pass, and the order of the steps matters:
        /// fields used by later helper calls, such as mBuildModel and the floor paint controls, are
        /// assigned before those helpers run. Many fields are fetched with an as-cast and a null
        /// check before handlers are attached. Others are dereferenced directly, and for those Init
        /// throws a NullReferenceException if the layout does not supply the control. The lot being
        /// edited comes from the static sLotId, which must already be set when Init runs.
        /// </summary>
        public override void Init()
        {
            // The compositor manager is loaded first, before any handlers are subscribed to the
            // CAS compositor's full-edit-mode events below.
            BBCompositorManager.Load();
            // The enter and exit handlers are attached as a pair so the controller sees both
            // transitions of full edit mode; mbCompositorActive, cleared below, starts out false
            // to match.
            CASCompositorController.Instance.EnterFullEditMode += new CASCompositorController.EnterFullEditModeHandler(this.OnEnterFullEditMode);
            CASCompositorController.Instance.ExitFullEditMode += new CASCompositorController.ExitFullEditModeHandler(this.OnExitFullEditMode);
            // Lot changes reported by the HUD model and area changes of this window are both
            // routed to controller handlers for as long as the subscription lasts.
            this.mHudModel.LotChanged += new LotChangedCallback(this.OnLotChanged);
            this.AreaChange += new UIEventHandler<UIAreaChangeEventArgs>(this.OnAreaChange);
            // Camera controller switches and objects placed into inventory arrive as static
            // events, so these handlers stay attached to the class-level events rather than to
            // this window.
            CameraController.OnCameraControllerSwitchCallback += new CameraController.CameraControllerSwitchHandler(this.OnCameraControllerSwitch);
            World.OnPlaceObjectIntoInventoryCallback += new World.InventoryEventHandler(this.OnPlaceObjectIntoInventory);
            // mBuildModel must be assigned here, ahead of its first use in the community-lot check
            // and in the model subscriptions further down.
            this.mBuildModel = Responder.Instance.BuildModel;
            this.mbCompositorActive = false;
            this.mbCompositorSaveModePuckVisibility = true;
            // The middle puck is remembered as visible only when the back button is not in use,
            // which matches the later step that hides mMiddlePuckWin when mbUseBackButton is set.
            this.mbCompositorSaveMiddlePuckVisibility = !this.mbUseBackButton;
            this.mCreateEditPaintToolsWindow = this.GetChildByID(0x210, true) as Window;
            this.mCreateEditToolsWindow = this.GetChildByID(0x270, true) as Window;
            this.mCreateToolsWindow = this.GetChildByID(0x278, true) as Window;
            this.mTotalValueText = this.GetChildByID(0x400, true) as Text;
            this.mUnfurnishedValueText = this.GetChildByID(0x401, true) as Text;
            // Both worth captions are formatted as money from the world's values for sLotId when
            // Init runs; the total worth and the unfurnished worth are read through separate world
            // calls.
            this.mTotalValueText.Caption = UIUtils.FormatMoney(World.GetLotWorth(sLotId));
            this.mUnfurnishedValueText.Caption = UIUtils.FormatMoney(World.GetUnfurnishedLotWorth(sLotId));
            this.mWallCreateAndPaintWindow = this.GetChildByID(0x320, true) as Window;
            // The wall create-and-paint lookups sit under a null check, so when that window is
            // missing all five of its fields stay null.
            if (this.mWallCreateAndPaintWindow != null)
            {
                this.mWallPaintPanelButton = this.mWallCreateAndPaintWindow.GetChildByID(0x324, true) as Button;
                this.mWallPaintRoomButton = this.mWallCreateAndPaintWindow.GetChildByID(0x326, true) as Button;
                this.mWallPaintCustomContentButton = this.mWallCreateAndPaintWindow.GetChildByID(0x329, true) as Button;
                this.mWallPaintTabContainer = this.mWallCreateAndPaintWindow.GetChildByID(0x322, true) as TabContainer;
                this.mWallPaintCatalogGrid = this.mWallCreateAndPaintWindow.GetChildByID(0x323, true) as ExpandableCatalogGrid;
                // Each wall paint mode button is marked selected only when mWallPaintToolState
                // equals its mode. For example, state Panel selects the panel button and deselects
                // the room button, and a state that is neither Panel nor Room leaves both
                // deselected.
                if (this.mWallPaintPanelButton != null)
                {
                    this.mWallPaintPanelButton.Selected = this.mWallPaintToolState == WallToolState.Panel;
                }
                if (this.mWallPaintRoomButton != null)
                {
                    this.mWallPaintRoomButton.Selected = this.mWallPaintToolState == WallToolState.Room;
                }
            }
            this.mWallCreateTypesWindow = this.GetChildByID(0x300, true) as Window;
            // The wall type buttons are searched inside mWallCreateTypesWindow rather than the
            // whole controller, so they are found only when that window exists.
            if (this.mWallCreateTypesWindow != null)
            {
                this.mWallCreateWallButton = this.mWallCreateTypesWindow.GetChildByID(0x301, true) as Button;
                this.mWallCreateRoomButton = this.mWallCreateTypesWindow.GetChildByID(770, true) as Button;
                this.mWallCreateDiagonalRoomButton = this.mWallCreateTypesWindow.GetChildByID(0x304, true) as Button;
                this.mWallCreateHalfWallButton = this.mWallCreateTypesWindow.GetChildByID(0x305, true) as Button;
            }
            this.mHalfWallCatalogWindow = this.GetChildByID(0xa49b993, true) as Window;
            // Every half-wall control is looked up only when the half-wall catalog window is
            // present; its handlers are later attached under the same null check.
            if (this.mHalfWallCatalogWindow != null)
            {
                this.mHalfWallCreateWallButton = this.mHalfWallCatalogWindow.GetChildByID(0xa49be81, true) as Button;
                this.mHalfWallCreateRoomButton = this.mHalfWallCatalogWindow.GetChildByID(0xa49be95, true) as Button;
                this.mHalfWallCreateDiagonalRoomButton = this.mHalfWallCatalogWindow.GetChildByID(0xa49bea4, true) as Button;
                this.mHalfWallCreateHalfWallButton = this.mHalfWallCatalogWindow.GetChildByID(0xa49beb4, true) as Button;
                this.mHalfWallCatalogGrid = this.mHalfWallCatalogWindow.GetChildByID(0xa49ba87, true) as ExpandableCatalogGrid;
                this.mHalfWallCustomContentButton = this.mHalfWallCatalogWindow.GetChildByID(0xa49ba90, true) as Button;
                this.mHalfWallCreateSelectPaintButton = this.mHalfWallCatalogWindow.GetChildByID(0xa4a9443, true) as Button;
                this.mHalfWallCreateSelectWallButton = this.mHalfWallCatalogWindow.GetChildByID(0xa4a9429, true) as Button;
            }
            // Fence and gate controls are fetched from their own windows without a null check on
            // the window, so mFenceCatalogWindow and mGatesCatalogWindow must exist in the layout.
            this.mFenceCatalogWindow = this.GetChildByID(960, true) as Window;
            this.mFenceCatalogGrid = this.mFenceCatalogWindow.GetChildByID(0x3c3, true) as ExpandableCatalogGrid;
            this.mFenceCatalogCreateWallButton = this.mFenceCatalogWindow.GetChildByID(0x3c4, true) as Button;
            this.mFenceCatalogCreateRoomButton = this.mFenceCatalogWindow.GetChildByID(0x3c5, true) as Button;
            this.mFenceCustomContentButton = this.mFenceCatalogWindow.GetChildByID(0x3cc, true) as Button;
            // The fence/gate toggle buttons pass false as the second lookup argument, unlike most
            // lookups in this method.
            this.mFenceCreateFenceButton = this.mFenceCatalogWindow.GetChildByID(0x3c6, false) as Button;
            this.mFenceCreateGateButton = this.mFenceCatalogWindow.GetChildByID(0x3c7, false) as Button;
            this.mGatesCatalogWindow = this.GetChildByID(0x3d0, true) as Window;
            // The gates window reuses the same child IDs as the fence window for its grid, filter
            // and fence/gate toggle buttons, so each lookup must be scoped to mGatesCatalogWindow
            // to get the gates copy rather than the fence copy.
            this.mGatesCatalogGrid = this.mGatesCatalogWindow.GetChildByID(0x3c3, false) as ExpandableCatalogGrid;
            this.mGatesCustomContentButton = this.mGatesCatalogWindow.GetChildByID(0x3cc, false) as Button;
            this.mGatesCreateFenceButton = this.mGatesCatalogWindow.GetChildByID(0x3c6, false) as Button;
            this.mGatesCreateGateButton = this.mGatesCatalogWindow.GetChildByID(0x3c7, false) as Button;
            this.mFloorEditTypesWindow = this.GetChildByID(0x330, true) as Window;
            this.mFloorPaintTypesWindow = this.GetChildByID(0x340, true) as Window;
            // The floor paint tab container and grid are read from mFloorPaintTypesWindow, so that
            // window is required; the tile, fill and filter buttons just below are searched from
            // the controller root instead.
            this.mFloorPaintTabContainer = this.mFloorPaintTypesWindow.GetChildByID(0x342, true) as TabContainer;
            this.mFloorPaintCatalogGrid = this.mFloorPaintTypesWindow.GetChildByID(0x343, true) as ExpandableCatalogGrid;
            this.mFloorPaintTileButton = this.GetChildByID(0x344, true) as Button;
            this.mFloorPaintFillButton = this.GetChildByID(0x345, true) as Button;
            this.mFloorPaintCustomContentButton = this.GetChildByID(840, true) as Button;
            // UpdateFloorPaintCatalog runs only after all floor paint fields have been assigned,
            // so it sees the tab container, grid and buttons fetched just above.
            this.UpdateFloorPaintCatalog();
            this.mGenericCatalogWindow = this.GetChildByID(0x350, true) as Window;
            this.mGenericCatalogGrid = this.mGenericCatalogWindow.GetChildByID(0x353, true) as ExpandableCatalogGrid;
            this.mGenericCustomContentButton = this.GetChildByID(0x356, true) as Button;
            this.mGenericCatalogTabContainer = this.GetChildByID(850, true) as TabContainer;
            this.mTerrainPaintToolsWindow = this.GetChildByID(0x250, true) as Window;
            this.mTerrainSculptToolsWindow = this.GetChildByID(0x260, true) as Window;
            this.mTerrainBrushesWindow = this.GetChildByID(0x370, true) as Window;
            this.mTerrainPaintTypesWindow = this.GetChildByID(0x380, true) as Window;
            // The terrain paint grid, brush holder and erase window are children of
            // mTerrainPaintTypesWindow, which must exist for these three lookups.
            this.mTerrainPaintCatalogGrid = this.mTerrainPaintTypesWindow.GetChildByID(0x383, true) as ExpandableCatalogGrid;
            this.mTerrainPaintBrushHolder = this.mTerrainPaintTypesWindow.GetChildByID(900, true) as Window;
            this.mTerrainPaintEraseWindow = this.mTerrainPaintTypesWindow.GetChildByID(0x386, true) as Window;
            this.mTerrainPaintCustomContentButton = this.GetChildByID(0x385, true) as Button;
            this.mTerrainPaintTabContainer = this.GetChildByID(0x387, true) as TabContainer;
            this.mConstructionCatalogWindow = this.GetChildByID(0x390, true) as Window;
            this.mConstructionCatalogGrid = this.GetChildByID(0x393, true) as ExpandableCatalogGrid;
            // The construction grid's starting top-left corner is recorded here, before any later
            // step can move the grid, so it can serve as the reference position.
            this.mConstructionCatalogGridInitialTopLeft = this.mConstructionCatalogGrid.Area.TopLeft;
            this.mConstructionCustomContentButton = this.GetChildByID(0x397, true) as Button;
            this.mConstructionCatalogTabContainer = this.GetChildByID(0x392, true) as TabContainer;
            this.mConstructionCatalogColumnSizePanel = this.GetChildByID(0x39a0, true) as Window;
            this.mColumnSizeSlider = this.GetChildByID(0x39a1, true) as Slider;
            // The column size slider starts at 1, and SetColumnSizeText(1) below writes the
            // matching caption, so both must be updated together if the start value changes.
            if (this.mColumnSizeSlider != null)
            {
                this.mColumnSizeSlider.Value = 1;
                this.mColumnSizeSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.OnColumnSizeSliderChanged);
            }
            this.mColumnSizeText = this.GetChildByID(0x39a2, true) as Text;
            // The column size text is set even when the slider was not found, because
            // SetColumnSizeText is called outside the slider's null check.
            this.SetColumnSizeText(1);
            this.mGardeningCatalogWindow = this.GetChildByID(0x3a0, true) as Window;
            this.mGardeningCatalogGrid = this.GetChildByID(0x3a3, true) as ExpandableCatalogGrid;
            this.mGardeningCustomContentButton = this.GetChildByID(0x3a6, true) as Button;
            this.mGardeningCatalogTabContainer = this.GetChildByID(930, true) as TabContainer;
            this.mPoolsCatalogWindow = this.GetChildByID(0x6ee34e8, true) as Window;
            this.mPoolsCatalogToolButton = this.GetChildByID(0x6ee34a0, true) as Button;
            // The pool and fountain tool buttons share OnPoolCatalogToolButtonClick, so that
            // handler has to tell the two apart from its sender.
            if (this.mPoolsCatalogToolButton != null)
            {
                this.mPoolsCatalogToolButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnPoolCatalogToolButtonClick);
            }
            this.mFountainCatalogToolButton = this.GetChildByID(0x6ee34d0, true) as Button;
            if (this.mFountainCatalogToolButton != null)
            {
                this.mFountainCatalogToolButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnPoolCatalogToolButtonClick);
            }
            // These four pool-window buttons are fetched with the non-default lookup flag and then
            // used without a null check where their handlers are attached.
            this.mPoolSelectObjectsButton = this.mPoolsCatalogWindow.GetChildByID(0x6ee34a2, false) as Button;
            this.mFountainSelectObjects = this.mPoolsCatalogWindow.GetChildByID(0x6ee34d2, false) as Button;
            this.mPoolCatalogIconButton = this.mPoolsCatalogWindow.GetChildByID(0x6ee34af, false) as Button;
            this.mFountainCatalogIconButton = this.mPoolsCatalogWindow.GetChildByID(0x6ee34df, false) as Button;
            this.mPoolsCurvedAdjustableButton = this.GetChildByID(0xa67d7f0, true) as Button;
            // The curved adjustable pool button is searched from the controller root, while the
            // fountain version is searched inside mPoolsCatalogWindow; both feed the same handler.
            if (this.mPoolsCurvedAdjustableButton != null)
            {
                this.mPoolsCurvedAdjustableButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnCurvedPoolAdjustableCatalogToolButtonClick);
            }
            this.mCurvedAdjustableFountainButton = this.mPoolsCatalogWindow.GetChildByID(0x6ee34d6, true) as Button;
            if (this.mCurvedAdjustableFountainButton != null)
            {
                this.mCurvedAdjustableFountainButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnCurvedPoolAdjustableCatalogToolButtonClick);
            }
            this.mPoolsCurvedAdjustableWindow = this.GetChildByID(0xa67db20, true) as Window;
            this.mPoolsCurvedAdjustableConvexButton = this.GetChildByID(0xa67daa0, true) as Button;
            // Convex and concave buttons share OnCurvedPoolAdjustableTypeButtonClick, which
            // receives the clicked button as sender.
            if (this.mPoolsCurvedAdjustableConvexButton != null)
            {
                this.mPoolsCurvedAdjustableConvexButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnCurvedPoolAdjustableTypeButtonClick);
            }
            this.mPoolsCurvedAdjustableConcaveButton = this.GetChildByID(0xa681690, true) as Button;
            if (this.mPoolsCurvedAdjustableConcaveButton != null)
            {
                this.mPoolsCurvedAdjustableConcaveButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnCurvedPoolAdjustableTypeButtonClick);
            }
            this.mPoolsCurvedAdjustableWidthSlider = this.GetChildByID(0xa67dac0, true) as Slider;
            // The width and height sliders share one change handler, and their Tag values 0 and 1
            // give the two sliders distinct markers that the shared handler can read.
            if (this.mPoolsCurvedAdjustableWidthSlider != null)
            {
                this.mPoolsCurvedAdjustableWidthSlider.Tag = 0;
                this.mPoolsCurvedAdjustableWidthSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.OnCurvedPoolAdjustableSliderChange);
            }
            this.mPoolsCurvedAdjustableHeightSlider = this.GetChildByID(0xa67dad0, true) as Slider;
            if (this.mPoolsCurvedAdjustableHeightSlider != null)
            {
                this.mPoolsCurvedAdjustableHeightSlider.Tag = 1;
                this.mPoolsCurvedAdjustableHeightSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.OnCurvedPoolAdjustableSliderChange);
            }
            this.mPoolsCurvedAdjustableWidthText = this.GetChildByID(0xa690730, true) as Text;
            this.mPoolsCurvedAdjustableHeightText = this.GetChildByID(0xa690780, true) as Text;
            // The middle, left-middle and right-middle pool windows are cached without attaching
            // any handlers here.
            this.mPoolsMiddleWindow = this.GetChildByID(0x6ee34a7, true) as Window;
            this.mPoolsLeftMiddleWindow = this.GetChildByID(0x6ee34a9, true) as Window;
            this.mPoolsLeftMiddleContracted = this.GetChildByID(0x6ee34b9, true) as Window;
            this.mPoolsRightMiddle = this.GetChildByID(0x6ee34be, true) as Window;
            this.mPoolsRightMiddleExpanded = this.GetChildByID(0x6ee34bf, true) as Window;
            this.mPoolObjectsCatalogWindow = this.GetChildByID(0x6ee35e8, true) as Window;
            // The pool objects grid, filter button and select buttons are children of
            // mPoolObjectsCatalogWindow, so that window must exist; several of these fields are
            // dereferenced later without checks.
            this.mPoolObjectsCatalogGrid = this.mPoolObjectsCatalogWindow.GetChildByID(0x6ee35c8, true) as ExpandableCatalogGrid;
            this.mPoolObjectsCustomContentButton = this.mPoolObjectsCatalogWindow.GetChildByID(0x6ee35d8, true) as Button;
            this.mPoolObjectsSelectPoolButton = this.mPoolObjectsCatalogWindow.GetChildByID(0x6ee34a1, true) as Button;
            this.mFountainObjectsSelectFountainButton = this.mPoolObjectsCatalogWindow.GetChildByID(0x6ee34ef, true) as Button;
            this.mPoolObjectsCatalogPoolObjectsButton = this.mPoolObjectsCatalogWindow.GetChildByID(0x6ee34ab, true) as Button;
            this.mFountainObjectsCatalogIconButton = this.mPoolObjectsCatalogWindow.GetChildByID(0x6ee34ee, true) as Button;
            // Roof catalog controls are taken from the controller root; the roof grid, tab
            // container and pitch and pagoda sliders are all dereferenced later in Init.
            this.mRoofCatalogWindow = this.GetChildByID(0x3b0, true) as Window;
            this.mRoofCatalogSkewerWindow = this.GetChildByID(0x3b8, true) as Window;
            this.mRoofCatalogTabContainer = this.GetChildByID(0x3b2, true) as TabContainer;
            this.mRoofCatalogGrid = this.GetChildByID(0x3b3, true) as ExpandableCatalogGrid;
            this.mRoofCustomContentButton = this.GetChildByID(0x3b8, true) as Button;
            this.mRoofPitchSlider = this.GetChildByID(0x3b9, true) as Slider;
            this.mRoofPagodaCurveSlider = this.GetChildByID(0x3ba, true) as Slider;
            // Foundation square and diagonal buttons are both routed later to
            // OnFoundationCatalogButtonClick, so that handler tells them apart from its sender.
            this.mFoundationCatalogWindow = this.GetChildByID(0xaa300, true) as Window;
            this.mFoundationCatalogSquareButton = this.GetChildByID(0xaa305, true) as Button;
            this.mFoundationCatalogDiagonalButton = this.GetChildByID(0xaa306, true) as Button;
            this.mFoundationCatalogGrid = this.GetChildByID(0xaa302, true) as ExpandableCatalogGrid;
            this.mFoundationCustomContentButton = this.GetChildByID(0xaa307, true) as Button;
            // Stairs and railings each have their own catalog window, grid and filter button, and
            // each window carries its own copy of the stairs and railings switch buttons.
            this.mStairsCatalogWindow = this.GetChildByID(0x3e0, true) as Window;
            this.mRailingsCatalogWindow = this.GetChildByID(0x3e1, true) as Window;
            this.mStairsCatalogGrid = this.GetChildByID(0x3e2, true) as ExpandableCatalogGrid;
            this.mRailingsCatalogGrid = this.GetChildByID(0x3e3, true) as ExpandableCatalogGrid;
            this.mStairsCatalogStairsButton = this.GetChildByID(0x3e4, true) as Button;
            this.mRailingsCatalogStairsButton = this.GetChildByID(0x3e5, true) as Button;
            this.mStairsCatalogRailingsButton = this.GetChildByID(0x3e6, true) as Button;
            this.mRailingsCatalogRailingsButton = this.GetChildByID(0x3e7, true) as Button;
            this.mAutoRailingsOnRadioButton = this.GetChildByID(0x3e9, true) as Button;
            this.mAutoRailingsOffRadioButton = this.GetChildByID(0x3ea, true) as Button;
            this.mStairWidthSlider = this.GetChildByID(0x3e8, true) as Slider;
            this.mStairsCustomContentButton = this.GetChildByID(0x3ef, true) as Button;
            this.mRailingsCustomContentButton = this.GetChildByID(0x3f0, true) as Button;
            // The stair width numeric caption is filled later from the slider's current value, so
            // the two start out in agreement.
            this.mStairWidthNumeric = this.GetChildByID(0x3f1, true) as Text;
            this.mStairWidthText = this.GetChildByID(0x3f3, true) as Text;
            this.mAutoRailingText = this.GetChildByID(0x3f4, true) as Text;
            this.mAutoRailingOnText = this.GetChildByID(0x3f5, true) as Text;
            this.mAutoRailingOffText = this.GetChildByID(0x3f6, true) as Text;
            // Elevator switch buttons are fetched before UpdateElevatorButtonVisibility, which
            // runs immediately after, so that call sees both fields assigned.
            this.mStairsCatalogElevatorsButton = this.GetChildByID(0xa14e850, true) as Button;
            this.mRailingsCatalogElevatorsButton = this.GetChildByID(0xa150aa0, true) as Button;
            this.UpdateElevatorButtonVisibility();
            // The elevators window keeps its own set of stairs, railings and elevators switch
            // buttons, wired later to the same handlers as the stairs and railings windows.
            this.mElevatorsCatalogWindow = this.GetChildByID(0xa14f870, true) as Window;
            this.mElevatorsCatalogGrid = this.GetChildByID(0xa14f630, true) as ExpandableCatalogGrid;
            this.mElevatorsCatalogStairsButton = this.GetChildByID(0xa150cb0, true) as Button;
            this.mElevatorsCatalogRailingsButton = this.GetChildByID(0xa150ce0, true) as Button;
            this.mElevatorsCatalogElevatorsButton = this.GetChildByID(0xa151a90, true) as Button;
            this.mElevatorsCustomContentButton = this.GetChildByID(0xa151940, true) as Button;
            // Basement square and diagonal buttons both go to OnBasementCatalogButtonClick later,
            // with no null check.
            this.mBasementCatalogWindow = this.GetChildByID(0x500, true) as Window;
            this.mBasementCatalogSquareButton = this.GetChildByID(0x501, true) as Button;
            this.mBasementCatalogDiagonalButton = this.GetChildByID(0x502, true) as Button;
            // mCatalogPuckWindow and mToolsPuckWin are looked up with the same ID, so both fields
            // end up holding the same window when it is found.
            this.mCatalogPuckWindow = this.GetChildByID(0x2e0, true) as Window;
            this.mToolsPuckWin = this.GetChildByID(0x2e0, true) as Window;
            this.mMiddlePuckWin = this.GetChildByID(0x6e770f8, true) as Window;
            this.mModePuckWin = this.GetChildByID(0x6e77680, true) as Window;
            // The middle puck back button and the collection exit button below share
            // OnCatalogBackButtonClick.
            this.mMiddlePuckBackButton = this.GetChildByID(0x6e89130, true) as Button;
            if (this.mMiddlePuckBackButton != null)
            {
                this.mMiddlePuckBackButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnCatalogBackButtonClick);
            }
            this.mToolsPuckCAStyleBackgroundWin = this.GetChildByID(0x4a0, true) as Window;
            this.mCollectionWindow = this.GetChildByID(0x410, true) as Window;
            // The collection grid is used without a null check, so the collection panel must exist
            // in the layout; its item clicks go to OnCollectionGridItemClick.
            this.mCollectionGrid = this.GetChildByID(0x412, true) as ItemGrid;
            this.mCollectionGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnCollectionGridItemClick);
            this.mNoCollectionWindow = this.GetChildByID(0x42a, true);
            this.mCollectionBackgroundWindow = this.GetChildByID(0x411, true) as Window;
            this.mOrganizeCollectionsButton = this.GetChildByID(0x413, true) as Button;
            this.mOrganizeCollectionsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnOrganizeCollectionsClick);
            this.mDeleteCollectionButton = this.GetChildByID(0x414, true) as Button;
            this.mDeleteCollectionButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnDeleteCollectionClick);
            this.mEditCollectionButton = this.GetChildByID(0x415, true) as Button;
            this.mEditCollectionButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnEditCollectionClick);
            // The new-collection button is kept only in a local variable, so after its handler is
            // attached no field refers to it; the local is then reused for later lookups.
            Button button = this.GetChildByID(0x429, true) as Button;
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnNewCollectionClick);
            this.mCollectionCatalogWindow = this.GetChildByID(0x420, true) as Window;
            // Collection catalog items use the same OnCatalogGridSelect handler as every build
            // catalog grid, so that handler receives clicks from many grids.
            this.mGridCollection = this.GetChildByID(0x423, true) as ExpandableCatalogGrid;
            if (this.mGridCollection != null)
            {
                this.mGridCollection.Grid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnCatalogGridSelect);
            }
            this.mDeleteItemFromCollectionButton = this.GetChildByID(0x427, true) as Button;
            this.mDeleteItemFromCollectionButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnDeleteSelectedItemClick);
            this.mOrganizeCollectionItemsButton = this.GetChildByID(0x428, true) as Button;
            this.mOrganizeCollectionItemsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnOrganizeCollectionItemsClick);
            // Collection changes are observed through a static UserToolUtils event, independent of
            // which collection controls are currently visible.
            UserToolUtils.OnCollectionChanged += new UserToolUtils.CollectionChangedDelegate(this.UserToolUtils_OnCollectionChanged);
            this.mButtonFilterCollection = this.GetChildByID(0x426, true) as Button;
            this.mButtonFilterCollection.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterClick);
            // The community-lot result is kept in b because it is read twice: here to pick which
            // room category flags to exclude, and later to decide whether button 0x1006 is shown.
            bool b = this.mBuildModel.IsCommunityLot(sLotId);
            if (b)
            {
                // Community lots exclude flag value 0x400 and all other lots exclude 0x200;
                // exactly one of the two is stored in mRoomCategoryFlagsToExclude.
                this.mRoomCategoryFlagsToExclude = 0x400;
            }
            else
            {
                this.mRoomCategoryFlagsToExclude = 0x200;
            }
            // Each item index is given the tool state it uses. Index 0 gets WallTool, index 7 gets
            // PoolTool, 10 gets Raise, 11 and 14 get Paint, 0x15 gets Object, and the other listed
            // indices get Create. Indices 0x13, 0x14 and 0x16 are not assigned here and keep
            // whatever value the array already holds.
            this.mItemToolStates[0] = ToolState.WallTool;
            this.mItemToolStates[1] = ToolState.Create;
            this.mItemToolStates[2] = ToolState.Create;
            this.mItemToolStates[3] = ToolState.Create;
            this.mItemToolStates[4] = ToolState.Create;
            this.mItemToolStates[5] = ToolState.Create;
            this.mItemToolStates[6] = ToolState.Create;
            this.mItemToolStates[7] = ToolState.PoolTool;
            this.mItemToolStates[8] = ToolState.Create;
            this.mItemToolStates[9] = ToolState.Create;
            this.mItemToolStates[10] = ToolState.Raise;
            this.mItemToolStates[11] = ToolState.Paint;
            this.mItemToolStates[12] = ToolState.Create;
            this.mItemToolStates[13] = ToolState.Create;
            this.mItemToolStates[14] = ToolState.Paint;
            this.mItemToolStates[15] = ToolState.Create;
            this.mItemToolStates[0x10] = ToolState.Create;
            this.mItemToolStates[0x11] = ToolState.Create;
            this.mItemToolStates[0x12] = ToolState.Create;
            this.mItemToolStates[0x15] = ToolState.Object;
            this.mItemToolStates[0x17] = ToolState.Create;
            // Item-state keys are built by appending a name to a shared prefix. For example, index
            // 3 becomes "Ui/Caption/Build/ItemState:Stairs". Indices 8, 14, 0x13, 0x14, 0x16 and
            // 0x17 get no key here, even where mItemToolStates has an entry, such as 8 and 0x17.
            string prefix = "Ui/Caption/Build/ItemState:";
            this.mItemStateStringIds[0] = prefix + "Wall";
            this.mItemStateStringIds[1] = prefix + "Floor";
            this.mItemStateStringIds[2] = prefix + "Foundation";
            this.mItemStateStringIds[3] = prefix + "Stairs";
            this.mItemStateStringIds[4] = prefix + "Railing";
            this.mItemStateStringIds[5] = prefix + "Fence";
            this.mItemStateStringIds[6] = prefix + "Deck";
            this.mItemStateStringIds[7] = prefix + "Pool";
            this.mItemStateStringIds[9] = prefix + "Roof";
            this.mItemStateStringIds[10] = prefix + "Land";
            this.mItemStateStringIds[11] = prefix + "GroundCover";
            this.mItemStateStringIds[12] = prefix + "Construction";
            this.mItemStateStringIds[13] = prefix + "Gardening";
            this.mItemStateStringIds[15] = prefix + "RabbitHole";
            this.mItemStateStringIds[0x10] = prefix + "Basement";
            this.mItemStateStringIds[0x11] = prefix + "Elevators";
            this.mItemStateStringIds[0x12] = prefix + "HalfWall";
            this.mItemStateStringIds[0x15] = prefix + "SpiralStairscase";
            // The prefix variable is reassigned so the same pattern builds the tool-state keys.
            // For example, index 10 becomes "Ui/Caption/Build/ToolState:Sledgehammer". Indices 12
            // and 13 are left unset, and index 7 is written before index 6, which does not change
            // the result.
            prefix = "Ui/Caption/Build/ToolState:";
            this.mToolStateStringIds[0] = prefix + "Create";
            this.mToolStateStringIds[1] = prefix + "Edit";
            this.mToolStateStringIds[2] = prefix + "Paint";
            this.mToolStateStringIds[3] = prefix + "Erase";
            this.mToolStateStringIds[4] = prefix + "Raise";
            this.mToolStateStringIds[5] = prefix + "Lower";
            this.mToolStateStringIds[7] = prefix + "Water";
            this.mToolStateStringIds[6] = prefix + "Level";
            this.mToolStateStringIds[8] = prefix + "Soften";
            this.mToolStateStringIds[9] = prefix + "Flatten";
            this.mToolStateStringIds[10] = prefix + "Sledgehammer";
            this.mToolStateStringIds[11] = prefix + "Hand";
            this.mToolStateStringIds[14] = prefix + "Design";
            // Product-type keys follow the same prefix pattern, with gaps at 5, 9 to 14 and 0x15
            // to 0x19. For example, index 0x1a becomes "Ui/Caption/Build/ProductType:HalfWall".
            prefix = "Ui/Caption/Build/ProductType:";
            this.mProductTypeStringIds[0] = prefix + "Wall";
            this.mProductTypeStringIds[1] = prefix + "WallPattern";
            this.mProductTypeStringIds[2] = prefix + "FloorPattern";
            this.mProductTypeStringIds[3] = prefix + "Deck";
            this.mProductTypeStringIds[4] = prefix + "Object";
            this.mProductTypeStringIds[6] = prefix + "Roof";
            this.mProductTypeStringIds[7] = prefix + "RoofPattern";
            this.mProductTypeStringIds[8] = prefix + "Fence";
            this.mProductTypeStringIds[15] = prefix + "SculptBrush";
            this.mProductTypeStringIds[0x10] = prefix + "ModularStairs";
            this.mProductTypeStringIds[0x11] = prefix + "ModularRailings";
            this.mProductTypeStringIds[0x12] = prefix + "PaintBrush";
            this.mProductTypeStringIds[0x13] = prefix + "Fireplace";
            this.mProductTypeStringIds[0x14] = prefix + "Column";
            this.mProductTypeStringIds[0x1a] = prefix + "HalfWall";
            // The roof pitch slider is seeded from the world's roof slope angle, and the int cast
            // drops the fraction, so an angle of 37.8 shows as 37. Its focus handler is attached
            // here, while its value-change handler is attached later.
            this.mRoofPitchSlider.Value = (int)World.GetRoofSlopeAngle();
            this.mRoofPitchSlider.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(this.OnRoofPitchSliderFocusAcquired);
            // The pagoda curve slider starts at the world's current curve choice, and
            // UpdatePagodaSlider runs right after so it sees that value.
            this.mRoofPagodaCurveSlider.Value = (int)World.GetPagodaRoofCurveChoice();
            this.UpdatePagodaSlider();
            // The wall and paint select buttons in both panels route to OnWallTypeSelectClick, as
            // do the half-wall pair, so that handler tells them apart from its sender.
            this.mWallPaintSelectPaintButton = this.GetChildByID(0x321d, true) as Button;
            this.mWallCreateSelectWallButton = this.GetChildByID(0x321a, true) as Button;
            this.mWallCreateSelectPaintButton = this.GetChildByID(0x321b, true) as Button;
            if (this.mWallCreateSelectPaintButton != null)
            {
                this.mWallCreateSelectPaintButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnWallTypeSelectClick);
            }
            this.mWallPaintSelectWallButton = this.GetChildByID(0x321c, true) as Button;
            if (this.mWallPaintSelectWallButton != null)
            {
                this.mWallPaintSelectWallButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnWallTypeSelectClick);
            }
            // From here the local button is reused for each structure, floor and terrain mode
            // button, and each handler is attached only when the lookup finds a button.
            button = this.GetChildByID(0x211, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnStructureCreateClick);
            }
            button = this.GetChildByID(0x212, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnStructureEditClick);
            }
            button = this.GetChildByID(0x213, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnStructurePaintClick);
            }
            button = this.GetChildByID(0x271, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFloorCreateClick);
            }
            button = this.GetChildByID(0x272, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFloorEditClick);
            }
            button = this.GetChildByID(0x251, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTerrainPaintClick);
            }
            button = this.GetChildByID(0x252, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTerrainEraseClick);
            }
            // The terrain sculpt buttons are kept in fields, unlike the paint and erase buttons
            // above, and each has its own click handler.
            this.mTerrainRaiseButton = this.GetChildByID(0x261, true) as Button;
            if (this.mTerrainRaiseButton != null)
            {
                this.mTerrainRaiseButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTerrainRaiseClick);
            }
            this.mTerrainLowerButton = this.GetChildByID(0x262, true) as Button;
            if (this.mTerrainLowerButton != null)
            {
                this.mTerrainLowerButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTerrainLowerClick);
            }
            this.mTerrainLevelButton = this.GetChildByID(0x263, true) as Button;
            if (this.mTerrainLevelButton != null)
            {
                this.mTerrainLevelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTerrainLevelClick);
            }
            this.mTerrainWaterButton = this.GetChildByID(0x264, true) as Button;
            if (this.mTerrainWaterButton != null)
            {
                this.mTerrainWaterButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTerrainWaterClick);
            }
            this.mTerrainSoftenTerrainButton = this.GetChildByID(0x27d, true) as Button;
            if (this.mTerrainSoftenTerrainButton != null)
            {
                this.mTerrainSoftenTerrainButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTerrainSoftenTerrainClick);
            }
            this.mTerrainFlattenLotButton = this.GetChildByID(0x27e, true) as Button;
            if (this.mTerrainFlattenLotButton != null)
            {
                this.mTerrainFlattenLotButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTerrainFlattenLotClick);
            }
            // Tool selection puck buttons with IDs 0x1000 to 0x1018 all share
            // OnToolSelectionPuckButtonClick, so that handler works out which tool was chosen from
            // the sender.
            button = this.GetChildByID(0x1000, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            button = this.GetChildByID(0x1001, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            button = this.GetChildByID(0x1002, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            button = this.GetChildByID(0x1003, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            button = this.GetChildByID(0x1004, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            button = this.GetChildByID(0x1005, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            button = this.GetChildByID(0x1006, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
                // Visibility of button 0x1006 depends on the community-lot flag b. A community lot
                // entered from the game makes it visible, and any non-community lot hides it. A
                // community lot not entered from the game leaves its visibility as the layout set
                // it.
                if ((this.mBuildModel.FromGameEntry) && (b != false))
                {
                    button.Visible = true;
                }
                else if (!b)
                {
                    button.Visible = false;
                }
            }
            button = this.GetChildByID(0x1007, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            button = this.GetChildByID(0x1008, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
                // When ProductVersion.EP3 is installed, button 0x1008 gets a localized tooltip
                // naming stairs and elevators; otherwise its tooltip is left as the layout set it.
                if (GameUtils.IsInstalled(ProductVersion.EP3))
                {
                    button.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Build/IndoorStructures:StairsAndElevators", new object[0]);
                }
            }
            button = this.GetChildByID(0x1009, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            button = this.GetChildByID(0x100a, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            button = this.GetChildByID(0x100b, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            button = this.GetChildByID(0x100c, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            button = this.GetChildByID(0x100d, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            button = this.GetChildByID(0x100e, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            button = this.GetChildByID(0x100f, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            button = this.GetChildByID(0x1010, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            button = this.GetChildByID(0x1011, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            button = this.GetChildByID(0x1012, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            // The pools and fountains puck buttons are kept in fields, unlike the other puck
            // buttons, and use the same shared handler.
            this.mToolSelectionPuckPoolsButton = this.GetChildByID(0x1013, true) as Button;
            if (this.mToolSelectionPuckPoolsButton != null)
            {
                this.mToolSelectionPuckPoolsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            this.mToolSelectionPuckFountainsButton = this.GetChildByID(0x1018, true) as Button;
            if (this.mToolSelectionPuckFountainsButton != null)
            {
                this.mToolSelectionPuckFountainsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            button = this.GetChildByID(0x1014, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            button = this.GetChildByID(0x1015, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            button = this.GetChildByID(0x1016, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            button = this.GetChildByID(0x1017, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnToolSelectionPuckButtonClick);
            }
            // From here the cached wall, floor, fence, gate, roof, foundation and pool fields are
            // dereferenced directly, so each must have been found above or Init throws at this
            // point.
            this.mWallPaintTabContainer.TabSelect += new TabContainer.TabSelectHandler(this.OnWallCreateTabSelect);
            this.mWallCreateWallButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnWallCreateWallClick);
            this.mWallCreateRoomButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnWallCreateRoomClick);
            this.mWallCreateDiagonalRoomButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnWallCreateDiagonalRoomClick);
            this.mWallCreateHalfWallButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnWallCreateHalfWallClick);
            this.mWallPaintPanelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnWallPaintPanelClick);
            this.mWallPaintRoomButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnWallPaintRoomClick);
            // Every custom content button in the catalogs is wired to the same OnFilterClick
            // handler.
            this.mWallPaintCustomContentButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterClick);
            // The half-wall create buttons reuse the full-wall create handlers, so the same code
            // serves both catalogs.
            if (this.mHalfWallCatalogWindow != null)
            {
                this.mHalfWallCreateWallButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnWallCreateWallClick);
                this.mHalfWallCreateRoomButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnWallCreateRoomClick);
                this.mHalfWallCreateDiagonalRoomButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnWallCreateDiagonalRoomClick);
                this.mHalfWallCreateSelectPaintButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnWallTypeSelectClick);
                this.mHalfWallCreateSelectWallButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnWallTypeSelectClick);
                this.mHalfWallCustomContentButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterClick);
                this.mHalfWallCatalogGrid.Grid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnCatalogGridSelect);
            }
            this.mFloorPaintTabContainer.TabSelect += new TabContainer.TabSelectHandler(this.OnFloorCreateTabSelect);
            this.mFloorPaintTileButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFloorPaintTileClick);
            this.mFloorPaintFillButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFloorPaintFillClick);
            this.mFloorPaintCustomContentButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterClick);
            // Fence and gate toggle buttons in both catalogs share OnFenceCreateSelectClick, which
            // must tell them apart from its sender.
            this.mFenceCreateFenceButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFenceCreateSelectClick);
            this.mFenceCreateGateButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFenceCreateSelectClick);
            this.mFenceCatalogCreateWallButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFenceCreateWallClick);
            this.mFenceCatalogCreateRoomButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFenceCreateRoomClick);
            this.mFenceCustomContentButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterClick);
            this.mGatesCreateFenceButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFenceCreateSelectClick);
            this.mGatesCreateGateButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFenceCreateSelectClick);
            this.mGatesCustomContentButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterClick);
            this.mGenericCustomContentButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterClick);
            this.mRoofCatalogTabContainer.TabSelect += new TabContainer.TabSelectHandler(this.OnRoofCatalogTabSelect);
            this.mRoofCustomContentButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterClick);
            // The roof slider change handlers are attached after the sliders were seeded from
            // world values above, so that seeding happens before the handlers are in place.
            this.mRoofPitchSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.OnRoofPitchSliderChanged);
            this.mRoofPagodaCurveSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.OnRoofPagodaCurveChanged);
            this.mFoundationCatalogSquareButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFoundationCatalogButtonClick);
            this.mFoundationCatalogDiagonalButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFoundationCatalogButtonClick);
            this.mFoundationCustomContentButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterClick);
            this.mPoolObjectsCustomContentButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterClick);
            // Pool and fountain select buttons in both the pool catalog and the pool objects
            // catalog share OnPoolSelectButtonClick.
            this.mPoolSelectObjectsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnPoolSelectButtonClick);
            this.mFountainSelectObjects.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnPoolSelectButtonClick);
            this.mPoolObjectsSelectPoolButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnPoolSelectButtonClick);
            this.mFountainObjectsSelectFountainButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnPoolSelectButtonClick);
            button = this.GetChildByID(0x235, true) as Button;
            if (button != null)
            {
                button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnIndoorRailingsClick);
            }
            uint i;
            Slider slider;
            // The brush slider IDs are 0xc370 plus 0 and 1, so exactly two sliders are looked up,
            // and missing ones are skipped.
            for (i = 0; i < 2; i++)
            {
                slider = this.GetChildByID(0xc370 + i, true) as Slider;
                if (slider != null)
                {
                    slider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.OnBrushSliderChanged);
                }
            }
            // Each terrain brush index pairs a primary button at 0xa370 plus i with a secondary
            // button at 0xb370 plus i. Handlers are attached only when both are found, and the
            // secondary's Tag holds the primary button.
            for (i = 0; i < numTerrainBrushes; i++)
            {
                button = this.GetChildByID(0xa370 + i, true) as Button;
                Button button2 = this.GetChildByID(0xb370 + i, true) as Button;
                if ((button != null) && (button2 != null))
                {
                    button2.Tag = button;
                    // The brush type repeats every six indices because of the remainder, so i = 7
                    // gives remainder 1 and gets the same handler as i = 1. Five cases attach
                    // their handler and continue; LargeSquare breaks out so its handler is
                    // attached after the switch. Any other remainder attaches nothing.
                    switch ((TerrainBrushType)(i % 6))
                    {
                        case TerrainBrushType.SmallCircle:
                            button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTerrainSmallCircleClick);
                            button2.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTerrainSmallCircleClick);
                            continue;

                        case TerrainBrushType.MediumCircle:
                            button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTerrainMediumCircleClick);
                            button2.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTerrainMediumCircleClick);
                            continue;

                        case TerrainBrushType.LargeCircle:
                            button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTerrainLargeCircleClick);
                            button2.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTerrainLargeCircleClick);
                            continue;

                        case TerrainBrushType.SmallSquare:
                            button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTerrainSmallSquareClick);
                            button2.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTerrainSmallSquareClick);
                            continue;

                        case TerrainBrushType.MediumSquare:
                            button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTerrainMediumSquareClick);
                            button2.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTerrainMediumSquareClick);
                            continue;

                        case TerrainBrushType.LargeSquare:
                            break;

                        default:
                            continue;
                    }
                    button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTerrainLargeSquareClick);
                    button2.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTerrainLargeSquareClick);
                }
            }
            // The tab containers below are checked for null before their TabSelect handlers are
            // attached, while the filter buttons between them are used without checks.
            this.mTerrainPaintCustomContentButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterClick);
            if (this.mTerrainPaintTabContainer != null)
            {
                this.mTerrainPaintTabContainer.TabSelect += new TabContainer.TabSelectHandler(this.OnTerrainPaintTabSelect);
            }
            if (this.mConstructionCatalogTabContainer != null)
            {
                this.mConstructionCatalogTabContainer.TabSelect += new TabContainer.TabSelectHandler(this.OnConstructionTabSelect);
            }
            this.mConstructionCustomContentButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterClick);
            if (this.mGardeningCatalogTabContainer != null)
            {
                this.mGardeningCatalogTabContainer.TabSelect += new TabContainer.TabSelectHandler(this.OnGardeningTabSelect);
            }
            this.mGardeningCustomContentButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterClick);
            if (this.mGenericCatalogTabContainer != null)
            {
                this.mGenericCatalogTabContainer.TabSelect += new TabContainer.TabSelectHandler(this.OnGenericTabSelect);
            }
            // Every catalog grid feeds item clicks to OnCatalogGridSelect, so selection logic is
            // shared across wall, floor, generic, fence, gates, terrain, pool objects, roof,
            // construction, gardening, foundation, stairs, railings and elevators grids.
            this.mWallPaintCatalogGrid.Grid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnCatalogGridSelect);
            this.mFloorPaintCatalogGrid.Grid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnCatalogGridSelect);
            this.mGenericCatalogGrid.Grid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnCatalogGridSelect);
            this.mFenceCatalogGrid.Grid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnCatalogGridSelect);
            this.mGatesCatalogGrid.Grid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnCatalogGridSelect);
            this.mTerrainPaintCatalogGrid.Grid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnCatalogGridSelect);
            this.mPoolObjectsCatalogGrid.Grid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnCatalogGridSelect);
            this.mRoofCatalogGrid.Grid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnCatalogGridSelect);
            this.mConstructionCatalogGrid.Grid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnCatalogGridSelect);
            this.mGardeningCatalogGrid.Grid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnCatalogGridSelect);
            this.mFoundationCatalogGrid.Grid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnCatalogGridSelect);
            this.mStairsCatalogGrid.Grid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnCatalogGridSelect);
            // The stairs tab container is searched inside the stairs window only when that window
            // exists, and its handler is attached only when the search finds it.
            if (this.mStairsCatalogWindow != null)
            {
                this.mStairsTabContainer = this.mStairsCatalogWindow.GetChildByID(0x3f2, true) as TabContainer;
            }
            if (this.mStairsTabContainer != null)
            {
                this.mStairsTabContainer.TabSelect += new TabContainer.TabSelectHandler(this.OnStairsTabSelect);
            }
            this.mRailingsCatalogGrid.Grid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnCatalogGridSelect);
            this.mStairWidthSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.OnStairWidthSliderChanged);
            // The numeric caption is set to the slider's current value as text, so a slider value
            // of 3 shows as "3".
            if (this.mStairWidthNumeric != null)
            {
                this.mStairWidthNumeric.Caption = this.mStairWidthSlider.Value.ToString();
            }
            if (this.mStairsCatalogStairsButton != null)
            {
                this.mStairsCatalogStairsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnCatalogStairsClick);
            }
            if (this.mRailingsCatalogStairsButton != null)
            {
                this.mRailingsCatalogStairsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnCatalogStairsClick);
            }
            if (this.mStairsCatalogRailingsButton != null)
            {
                this.mStairsCatalogRailingsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnCatalogRailingsClick);
            }
            if (this.mRailingsCatalogRailingsButton != null)
            {
                this.mRailingsCatalogRailingsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnCatalogRailingsClick);
            }
            // Both auto railing radio buttons share OnAutoRailingsClick, and the On button is then
            // marked selected as the starting choice.
            if (this.mAutoRailingsOnRadioButton != null)
            {
                this.mAutoRailingsOnRadioButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnAutoRailingsClick);
            }
            if (this.mAutoRailingsOffRadioButton != null)
            {
                this.mAutoRailingsOffRadioButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnAutoRailingsClick);
            }
            this.mAutoRailingsOnRadioButton.Selected = true;
            if (this.mStairsCustomContentButton != null)
            {
                this.mStairsCustomContentButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterClick);
            }
            if (this.mRailingsCustomContentButton != null)
            {
                this.mRailingsCustomContentButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterClick);
            }
            this.mBasementCatalogSquareButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnBasementCatalogButtonClick);
            this.mBasementCatalogDiagonalButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnBasementCatalogButtonClick);
            // The elevator switch buttons in the stairs, railings and elevators windows all go to
            // OnCatalogElevatorsClick.
            if (this.mStairsCatalogElevatorsButton != null)
            {
                this.mStairsCatalogElevatorsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnCatalogElevatorsClick);
            }
            if (this.mRailingsCatalogElevatorsButton != null)
            {
                this.mRailingsCatalogElevatorsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnCatalogElevatorsClick);
            }
            this.mElevatorsCatalogGrid.Grid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnCatalogGridSelect);
            if (this.mElevatorsCatalogStairsButton != null)
            {
                this.mElevatorsCatalogStairsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnCatalogStairsClick);
            }
            if (this.mElevatorsCatalogRailingsButton != null)
            {
                this.mElevatorsCatalogRailingsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnCatalogRailingsClick);
            }
            if (this.mElevatorsCatalogElevatorsButton != null)
            {
                this.mElevatorsCatalogElevatorsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnCatalogElevatorsClick);
            }
            if (this.mElevatorsCustomContentButton != null)
            {
                this.mElevatorsCustomContentButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterClick);
            }
            // Every catalog puck child is searched inside mCatalogPuckWindow, so if that window is
            // absent none of these fields are assigned and no puck handlers are attached.
            if (this.mCatalogPuckWindow != null)
            {
                this.mCatalogPuckNormalBackgroundWin = this.mCatalogPuckWindow.GetChildByID(0x6f4d818, true) as Window;
                this.mCatalogPuckUndoRedoBackgroundWin = this.mCatalogPuckWindow.GetChildByID(0x6f4d828, true) as Window;
                this.mCatalogPuckUndoButton = this.mCatalogPuckWindow.GetChildByID(0x2e2, true) as Button;
                if (this.mCatalogPuckUndoButton != null)
                {
                    this.mCatalogPuckUndoButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnUndoClick);
                }
                this.mCatalogPuckRedoButton = this.mCatalogPuckWindow.GetChildByID(0x2e3, true) as Button;
                if (this.mCatalogPuckRedoButton != null)
                {
                    this.mCatalogPuckRedoButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnRedoClick);
                }
                this.mCatalogHandToolButton = this.mCatalogPuckWindow.GetChildByID(0x2e4, true) as Button;
                if (this.mCatalogHandToolButton != null)
                {
                    this.mCatalogHandToolButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnHandClick);
                }
                this.mCatalogPuckSellButton = this.mCatalogPuckWindow.GetChildByID(0x2e5, true) as Button;
                if (this.mCatalogPuckSellButton != null)
                {
                    this.mCatalogPuckSellButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnSellClick);
                }
                this.mCatalogDesignToolButton = this.mCatalogPuckWindow.GetChildByID(0x2e6, true) as Button;
                if (this.mCatalogDesignToolButton != null)
                {
                    this.mCatalogDesignToolButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnDesignClick);
                }
                this.mCatalogEyeDropperToolButton = this.mCatalogPuckWindow.GetChildByID(0x2e7, true) as Button;
                if (this.mCatalogEyeDropperToolButton != null)
                {
                    this.mCatalogEyeDropperToolButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnEyeDropperClick);
                }
                this.mCatalogDayNightButton = this.mCatalogPuckWindow.GetChildByID(0x2e8, true) as Button;
                if (this.mCatalogDayNightButton != null)
                {
                    // The day/night button starts selected only when the HUD's build/buy day-night
                    // mode is Flipped.
                    this.mCatalogDayNightButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnDayNightToggleClick);
                    this.mCatalogDayNightButton.Selected = this.mHudModel.BuildBuyDayNightMode == BuildBuyDayNightMode.Flipped;
                }
                this.mCatalogIndoorGridButton = this.mCatalogPuckWindow.GetChildByID(0x2e9, true) as Button;
                if (this.mCatalogIndoorGridButton != null)
                {
                    // The indoor grid button starts selected for any floor grid mode other than
                    // Normal.
                    this.mCatalogIndoorGridButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnIndoorGridToggleClick);
                    this.mCatalogIndoorGridButton.Selected = this.mHudModel.FloorGridMode != FloorGridMode.Normal;
                }
                button = this.mCatalogPuckWindow.GetChildByID(0x2f1, true) as Button;
                if (button != null)
                {
                    // The blueprint toggle is disabled whenever an interior designer model exists,
                    // but its click handler is attached in either case.
                    if (Responder.Instance.BuildModel.InteriorDesignerModel != null)
                    {
                        button.Enabled = false;
                    }
                    button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnBlueprintToggleClick);
                }
                this.mCatalogCollectionButton = this.mCatalogPuckWindow.GetChildByID(0x2ea, true) as Button;
                if (this.mCatalogCollectionButton != null)
                {
                    // The collection button and the exit-collection button start with opposite
                    // selection states, both taken from the static sCollectionMode.
                    this.mCatalogCollectionButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnCollectionClick);
                    this.mCatalogCollectionButton.Selected = sCollectionMode;
                }
                this.mExitCatalogCollectionButton = this.mCatalogPuckWindow.GetChildByID(0x2ef, true) as Button;
                if (this.mExitCatalogCollectionButton != null)
                {
                    this.mExitCatalogCollectionButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnCatalogBackButtonClick);
                    this.mExitCatalogCollectionButton.Selected = !sCollectionMode;
                }
                this.mCollectionsTabHolder = this.mCatalogPuckWindow.GetChildByID(0x2f0, true);
            }
            // These world callbacks tie eyedropper picks, hand tool pickup and edit, undo/redo
            // state, lot edit zones and featured item purchases to controller handlers.
            World.OnEyedropperPickCallback += new EventHandler(this.OnEyedropperPick);
            World.OnHandToolPickupCallback += new World.HandToolEventHandler(this.OnHandToolPickup);
            World.OnHandToolEditCallback += new World.HandToolEventHandler(this.OnHandToolEdit);
            World.OnUndoRedoStateChangeCallback += new EventHandler(this.OnUndoRedoStateChange);
            World.OnLotEditZonesChangedCallback += new World.OnLotEditZonesChangedEventHandler(this.OnLotEditZonesChanged);
            World.StoreFeaturedItemPurchaseResultCallback += new EventHandler(this.OnStoreFeaturedItemPurchaseResult);
            // Funds changes and store item selections come from the build model, and generic
            // build/buy events come from the static UserToolUtils event.
            this.mBuildModel.FundsChanged += new FundsChangedDelegate(this.OnFundsChanged);
            this.mBuildModel.StoreTNSItemSelected += new StoreTNSItemSelected(this.OnStoreTNSItemSelected);
            UserToolUtils.BuildBuyGenericEvent += new UserToolUtils.BuildBuyGenericEventHandler(this.OnBuildBuyGenericEvent);
            // The generic user tool call is made after OnBuildBuyGenericEvent is subscribed, so
            // any such event raised during the call can reach the controller.
            UserToolUtils.UserToolGeneric(0x1f6, new ResourceKey(0L, 0, 0));
            if (this.mBuildModel != null)
            {
                // Entering build mode for sLotId comes after all lookups and subscriptions, so
                // events raised as the lot enters build mode can reach the handlers.
                this.mBuildModel.EnterBuildMode(sLotId);
            }
            this.Visible = true;
            // Simless build mode is detected as the HUD having no current sim info, and in that
            // mode building is always free, because mbNoCharge is also true whenever the model
            // reports no charge.
            this.mbInSimlessBuildMode = Responder.Instance.HudModel.GetCurrentSimInfo() == null;
            this.mbNoCharge = this.mBuildModel.NoCharge() || this.mbInSimlessBuildMode;
            SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
            // Trigger, focus-lost and mouse-up events of the scene window are routed to the
            // controller. mbTriggersCallbackConnected is set only when a scene window exists,
            // otherwise it keeps its earlier value.
            if (sceneWindow != null)
            {
                sceneWindow.TriggerDown += new UIEventHandler<UITriggerEventArgs>(this.OnTriggerDown);
                sceneWindow.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(this.OnSceneWindowFocusChange);
                sceneWindow.MouseUp += new UIEventHandler<UIMouseEventArgs>(this.OnMouseUp);
                this.mbTriggersCallbackConnected = true;
            }
            // Auto-roof product, enabled, active and changes-allowed values are read once from the
            // build model, and the roof controls below are configured from these copies.
            this.mAutoRoofProduct = this.mBuildModel.GetAutoRoofProduct();
            this.mbAutoRoofEnabled = this.mBuildModel.IsAutoRoofEnabled();
            this.mbAutoRoofActive = this.mBuildModel.IsAutoRoofActive();
            this.mbRoofChangesAllowed = this.mBuildModel.AreRoofChangesAllowed();
            this.mAutoRoofOnButton = this.GetChildByID(0x3b4, true) as Button;
            this.mAutoRoofOffButton = this.GetChildByID(0x3b5, true) as Button;
            // The auto-roof buttons are enabled only when the roof is not a pagoda roof, auto-roof
            // is enabled and roof changes are allowed. For example, a pagoda auto-roof product
            // disables both buttons whatever the other flags are. The On button copies the Off
            // button's enabled state.
            this.mAutoRoofOffButton.Enabled = !this.mAutoRoofProduct.IsPagodaRoof && (this.mbAutoRoofEnabled && this.mbRoofChangesAllowed);
            this.mAutoRoofOnButton.Enabled = this.mAutoRoofOffButton.Enabled;
            this.UpdateAutoRoofButtons();
            this.mRoofPitchButton = this.GetChildByID(0x3b7, true) as Button;
            this.mRemoveAllRoofsButton = this.GetChildByID(0x3b6, true) as Button;
            // When roof changes are not allowed, grid picking is turned off and the roof tabs,
            // remove-all button, pitch button and pitch slider are disabled together.
            this.mRoofCatalogGrid.Grid.PickingDisabled = !this.mbRoofChangesAllowed;
            this.mRoofCatalogTabContainer.Enabled = this.mbRoofChangesAllowed;
            this.mRemoveAllRoofsButton.Enabled = this.mbRoofChangesAllowed;
            this.mRoofPitchButton.Enabled = this.mbRoofChangesAllowed;
            this.mRoofPitchSlider.Enabled = this.mbRoofChangesAllowed;
            this.mRemoveAllRoofsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnRoofRemoveRoofsClick);
            this.mAutoRoofOnButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnRoofAutoroofClick);
            this.mAutoRoofOffButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnRoofAutoroofClick);
            // The two auto-roof buttons start with opposite selection, On when auto-roof is
            // active.
            this.mAutoRoofOnButton.Selected = this.mbAutoRoofActive;
            this.mAutoRoofOffButton.Selected = !this.mbAutoRoofActive;
            this.mRoofPitchButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnRoofPitchClick);
            // Collection info is loaded here, before PopulateCollectionGrid runs further down.
            this.mBuildModel.CollectionInfo.LoadCollectionsInfo();
            // The build puck, sell panel and catalog preview are set up in that order, after the
            // catalog fields they may use have been assigned.
            this.InitBuildPuck();
            this.InitSellPanel();
            this.InitCatalogPreview();
            // The reshow window is fetched after InitCatalogPreview, and its starting area is
            // saved so the original size and position remain available.
            this.mCatalogPreviewPanelReshowWin = this.GetChildByID(0x8b7a350, true);
            this.mCatalogPreviewPanelReshowWin.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(this.OnCatalogPreviewPanelReshowWinFocusAcquired);
            this.mOriginalCatalogPreviewPanelReshowWinArea = this.mCatalogPreviewPanelReshowWin.Area;
            // The product filter control lives under the floor paint custom content button, and
            // its FiltersChanged event is routed to CatalogProductFilterChanged.
            this.mCatalogProductFilter = this.mFloorPaintCustomContentButton.GetChildByID(0xb4ef550, true) as CatalogProductFilter;
            this.mCatalogProductFilter.FiltersChanged += new VoidEventHandler(this.CatalogProductFilterChanged);
            if (this.mModePuckWin != null)
            {
                this.mModePuckWin.Visible = true;
            }
            // When the back button is in use the middle puck is hidden, which agrees with the
            // saved middle puck visibility set near the top of Init.
            if ((this.mbUseBackButton && (this.mMiddlePuckWin != null)))
            {
                this.mMiddlePuckWin.Visible = false;
            }
            // Brush softness, catalog tab flushing and collection grid population run after all
            // grids and tab containers have handlers attached.
            this.SetupBrushSoftness();
            this.FlushAllCatalogTabs();
            this.PopulateCollectionGrid();
            this.mBuildModel.LoadMoodletXML();
            // An empty lot turns auto-roof on, either when not entered from the game or when the
            // lot has no objects. The click handler is called directly with null event args, so
            // OnRoofAutoroofClick must accept a null argument.
            if (World.LotIsEmpty(sLotId))
            {
                if (!this.mBuildModel.FromGameEntry || this.mBuildModel.IsLotEmptyOfObjects(sLotId))
                {
                    this.mAutoRoofOnButton.Selected = true;
                    this.OnRoofAutoroofClick(this.mAutoRoofOnButton, null);
                }
            }
            // Newly installed content and featured item removal errors are routed to controller
            // handlers.
            UIManager.NewContentInstalled += new UIManager.NewContentInstalledCallback(this.OnNewContentInstalled);
            Responder.Instance.StoreUI.OnFeaturedItemRemoveError += new OnFeaturedItemRemoveErrorDelegate(this.OnFeaturedItemRemoveErrorHandler);
            // The command handler is stored in a field before it is registered as the
            // "objectassetnames" console command, so the controller keeps a reference to that
            // exact delegate.
            this.mShowAssetNamesHandler = new CommandHandler(this.OnShowAssetNames);
            CommandSystem.RegisterCommand("objectassetnames", "Shows a special tooltip on object assets in buy/build modes with their asset name", this.mShowAssetNamesHandler, true);
            // The hand tool is the starting tool state, set after every control and handler is in
            // place.
            this.SetToolState(ToolState.Hand);
            // When the static collection mode flag is set, the puck click handler is called with
            // the collection button to reopen collection mode, with null event args.
            if (sCollectionMode)
            {
                sController.OnToolSelectionPuckButtonClick(this.mCatalogCollectionButton, null);
            }
            // RefreshRoofPitchButtonVisibility is called once directly with null sender and args
            // to set the starting state, and is then subscribed to the world callback for later
            // refreshes.
            this.UpdatePoolEnabled();
            this.RefreshRoofPitchButtonVisibility(null, null);
            World.RefreshRoofPitchButtonVisibilityCallback += new EventHandler(this.RefreshRoofPitchButtonVisibility);
            UIManager.SetOverrideCursor(0);
        }
    }
}
