/*
 * SetToolState switches the build controller to another tool and rebuilds the catalog UI around
 * it, and does nothing when the requested tool is already active. It turns the compositor on for
 * Design only and hides the open catalog window when leaving generic tools. It then sets the
 * Selected flag of each tool button and picks a tool message from the tool alone. A switch on
 * mItemState, with nested switches on mToolState, then chooses the catalog window, tab container,
 * grid, highlighted control, product type, tool message and input mode. Those choices are applied
 * together at the end and passed to SelectTool. ResetToolState clears the stored tool and grid
 * first, so the full switch runs again even when the same tool is asked for again.
 */
#region Using Statements
using System;
using Sims3.UI.GameEntry;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
#endregion

namespace Sims3.UI
{
	public partial class BuildController : Window, Sims3.UI.ITooltippable
	{
    /// <summary>
    /// Reads several fields besides the argument: mItemState, mWallToolState, mFenceCreateType,
    /// mbEnteredThroughFountain, mSquareBrush and mTerrainBrushRadius. Callers must set these
    /// before calling, because every choice below is derived from them at this moment.
    /// </summary>
    void SetToolState(ToolState state)
    {
      // With an equal state nothing runs, not even the button refresh. That is why ResetToolState
      // sets Unknown first when it needs the UI rebuilt.
      if (mToolState != state)
      {
        // The compositor is set before any other step. It is enabled only for Design, and every
        // other tool, generic or not, turns it off.
        if (state == ToolState.Design)
        {
          BBCompositorManager.Instance.CompositorEnabled = true;
        }
        else
        {
          BBCompositorManager.Instance.CompositorEnabled = false;
        }
        // Remember the last generic tool used on each item.
        if (IsGenericToolState(state) && mItemState != ItemState.Unknown && mToolState != ToolState.Unknown && IsGenericToolState(mToolState) == false)
          mItemToolStates[(int) mItemState] = mToolState;
        // These locals collect the item switch's choices and are handed to SelectTool together at
        // the end. Any case that does not set one passes its default.
        ItemGrid itemGrid = null;
        ExpandableCatalogGrid customGrid = null;
        // Casting -1 gives the product type used when no case sets one. For example,
        // ItemState.Land with Level or Flatten sets none and passes this value.
        Sims3.SimIFace.UserToolUtils.BuildBuyProductType productType = unchecked((Sims3.SimIFace.UserToolUtils.BuildBuyProductType)(-1));
        // Object is the fallback message. The tool switch below may replace it, and the item
        // switch may replace it again.
        ToolMessageID toolMessage = ToolMessageID.Object;
        // Stays 0 except for the Wall item and the Raise and Smoothen terrain brushes, and the
        // square Lower and Water brushes.
        int inputMode = 0;

        // Only a move to a non-generic tool closes the catalog. Between generic tools the
        // reference is kept, and the item switch may reassign it.
        if (IsGenericToolState(state) == false)
        {
          // If we are not in a generic tool state, close out the catalog window.
          if (mCurrentCatalogWindow != null)
          {
            // The window is hidden before the reference is dropped, because after nulling there is
            // no handle left to hide it with.
            mCurrentCatalogWindow.Visible = false;
            mCurrentCatalogWindow = null;
            mCurrentCatalogTabContainer = null;
          }
        }

        // The new state is stored before the button updates and both switches, because they all
        // read mToolState rather than the argument.
        mToolState = state;

        // The brush tool state follows every real change and is skipped when the state is
        // unchanged.
        this.SetBrushToolState(state);

        // The selection is cleared so that only the item switch decides which control gets
        // highlighted. Items that set none, such as Construction or Gardening, end with no control
        // selected by id.
        mControlSelection = ControlID.Unknown;

        // Each flag is recomputed from the new state, so the previous tool's button is switched
        // off in the same pass as the new one is switched on.
        mCatalogHandToolButton.Selected = (mToolState == ToolState.Hand);
        mCatalogEyeDropperToolButton.Selected = (mToolState == ToolState.Eyedropper);
        mCatalogDesignToolButton.Selected = (mToolState == ToolState.Design);
        mCatalogPuckSellButton.Selected = (mToolState == ToolState.SledgeHammer);

        // These buttons are null-checked before use, while the four catalog buttons above are used
        // directly.
        if (this.mRoofPitchButton != null)
          this.mRoofPitchButton.Selected = (mToolState == ToolState.RoofPitchTool);

        // The wall button counts WallToolState.None as plain wall mode. Room and Diagonal each
        // light only their own button.
        if (this.mWallCreateWallButton != null)
          this.mWallCreateWallButton.Selected = (mToolState == ToolState.WallTool && (mWallToolState == WallToolState.None || mWallToolState == WallToolState.Wall));
        if (this.mWallCreateRoomButton != null)
          this.mWallCreateRoomButton.Selected = (mToolState == ToolState.WallTool && mWallToolState == WallToolState.Room);
        // This flag follows the item state rather than the tool state, so it stays set for any
        // tool while the half-wall item is chosen.
        if (this.mHalfWallCreateHalfWallButton != null)
          this.mHalfWallCreateHalfWallButton.Selected = (mItemState == ItemState.HalfWall);
        if (this.mWallCreateDiagonalRoomButton != null)
          this.mWallCreateDiagonalRoomButton.Selected = (mToolState == ToolState.WallTool && mWallToolState == WallToolState.Diagonal);

        if (this.mTerrainFlattenLotButton != null)
          this.mTerrainFlattenLotButton.Selected = (mToolState == ToolState.Flatten);
        if (this.mTerrainLevelButton != null)
          this.mTerrainLevelButton.Selected = (mToolState == ToolState.Level);

        // The fountain and pool buttons both track ItemState.Pool, so they are lit or cleared
        // together. The two curved adjustable buttons below do the same.
        if (this.mFountainCatalogToolButton != null)
          this.mFountainCatalogToolButton.Selected = (mItemState == ItemState.Pool);

        if (this.mPoolsCatalogToolButton != null)
          this.mPoolsCatalogToolButton.Selected = (mItemState == ItemState.Pool);
        if (this.mCurvedAdjustableFountainButton != null)
          this.mCurvedAdjustableFountainButton.Selected = (mItemState == ItemState.CurvedPoolAdjustable);
        if (this.mPoolsCurvedAdjustableButton != null)
          this.mPoolsCurvedAdjustableButton.Selected = (mItemState == ItemState.CurvedPoolAdjustable);

        // The message picked here depends on the tool alone. For example, WallTool gives Wall, but
        // if mItemState is Wall and the tool is Paint, the item switch later changes it to
        // Wallpaper.
        switch (mToolState)
        {
          case ToolState.Design:
            toolMessage = ToolMessageID.ObjDesignMode;
            break;
          case ToolState.SledgeHammer:
            toolMessage = ToolMessageID.Sledgehammer;
            break;
          case ToolState.Eyedropper:
            toolMessage = ToolMessageID.EyeDropper;
            break;
          case ToolState.PoolTool:
            toolMessage = ToolMessageID.DeckFoundation;
            break;
          case ToolState.WallTool:
            toolMessage = ToolMessageID.Wall;
            break;
          case ToolState.Flatten:
            toolMessage = ToolMessageID.FlattenLot;
            break;
          case ToolState.Level:
            toolMessage = ToolMessageID.LevelRect;
            break;
          case ToolState.RoofPitchTool:
            toolMessage = ToolMessageID.RoofPitch;
            break;
          case ToolState.CurvedPool:
            toolMessage = ToolMessageID.CurvedPool;
            break;
        }

        // Each case names the catalog window and grid for the current item. Nested switches on the
        // tool then refine the message and product type. Items with no case keep every default and
        // leave mCurrentCatalogWindow as it was.
        switch (mItemState)
        {
          // Walls have no item grid, so customGrid and itemGrid stay null. inputMode 4 is passed
          // through to SelectTool.
          case ItemState.Wall:
            mCurrentCatalogWindow = mWallCreateTypesWindow;
            mCurrentCatalogTabContainer = null;
            mControlSelection = ControlID.ToolSelectionPuckWallsButton;
            productType = Sims3.SimIFace.UserToolUtils.BuildBuyProductType.Wall;

            itemGrid = null;
            customGrid = null;

            inputMode = 4;

            switch (mToolState)
            {
              case ToolState.Edit:
                toolMessage = ToolMessageID.ObjDesignMode;
                break;
              case ToolState.Paint:
                toolMessage = ToolMessageID.Wallpaper;
                break;
            }
            // Runs after mControlSelection is set and before the final selection step below.
            UpdateWallCreateButtonState();
            mCatalogPreviewController.CloseCalatogPreviewAndStopDesigning();
            break;

          case ItemState.WallPaint:
            mCurrentCatalogWindow = mWallCreateAndPaintWindow;
            mCurrentCatalogTabContainer = mWallPaintTabContainer;
            mControlSelection = ControlID.ToolSelectionPuckWallsButton;
            productType = Sims3.SimIFace.UserToolUtils.BuildBuyProductType.WallPattern;
            
            // The grid's Tag is set to the item's custom content button, so the button is attached
            // to whichever grid becomes current. The same pattern repeats in the other grid cases.
            customGrid = mWallPaintCatalogGrid;
            itemGrid = mWallPaintCatalogGrid.Grid;
            itemGrid.Tag = mWallPaintCustomContentButton;

            switch (mToolState)
            {
              case ToolState.Edit:
                toolMessage = ToolMessageID.ObjDesignMode;
                break;
              case ToolState.Paint:
                toolMessage = ToolMessageID.Wallpaper;
                break;
            }
            UpdateWallCreateButtonState();
            mCatalogPreviewController.CloseCalatogPreviewAndStopDesigning();
            break;

          // Create and Paint both map to the floor pattern message. Any other tool keeps the
          // earlier message with the FloorPattern product type.
          case ItemState.Floor:
            mCurrentCatalogWindow = mFloorPaintTypesWindow;
            mCurrentCatalogTabContainer = mFloorPaintTabContainer;
            mControlSelection = ControlID.ToolSelectionPuckFloorsButton;
            
            customGrid = mFloorPaintCatalogGrid;
            itemGrid = mFloorPaintCatalogGrid.Grid;
            itemGrid.Tag = mFloorPaintCustomContentButton;
            productType = Sims3.SimIFace.UserToolUtils.BuildBuyProductType.FloorPattern;

            switch (mToolState)
            {
              case ToolState.Create:
              case ToolState.Paint:
                toolMessage = ToolMessageID.FloorPattern;
                break;
            }
            mCatalogPreviewController.CloseCalatogPreviewAndStopDesigning();
            break;

          // Unlike most structural items, this case and Deck do not close the catalog preview.
          case ItemState.Foundation:
            mCurrentCatalogWindow = mFoundationCatalogWindow;
            mCurrentCatalogTabContainer = null;
            mControlSelection = ControlID.ToolSelectionPuckFoundationsButton;

            customGrid = mFoundationCatalogGrid;
            itemGrid = mFoundationCatalogGrid.Grid;
            itemGrid.Tag = mFoundationCustomContentButton;
            productType = Sims3.SimIFace.UserToolUtils.BuildBuyProductType.Foundation;

            switch (mToolState)
            {
              case ToolState.Create:
              case ToolState.Paint:
                toolMessage = ToolMessageID.DeckFoundation;
                break;
            }
            break;

          // Basement has no grid. customGrid keeps its null default, so SelectTool receives null
          // for both grids.
          case ItemState.Basement:
            mCurrentCatalogWindow = mBasementCatalogWindow;
            mCurrentCatalogTabContainer = null;
            mControlSelection = ControlID.ToolSelectionPuckBasementButton;
            productType = Sims3.SimIFace.UserToolUtils.BuildBuyProductType.Basement;
            itemGrid = null;
            switch (mToolState)
            {
              case ToolState.Create:
                toolMessage = ToolMessageID.Basement;
                break;
            }
            break;

          case ItemState.Stairs:
            mCurrentCatalogWindow = mStairsCatalogWindow;
            mCurrentCatalogTabContainer = null;
            mControlSelection = ControlID.StairsCatalogStairsButton;

            customGrid = mStairsCatalogGrid;
            itemGrid = mStairsCatalogGrid.Grid;
            itemGrid.Tag = mStairsCustomContentButton;
            switch (mToolState)
            {
              case ToolState.Create:
                toolMessage = ToolMessageID.ModularStairs;
                break;
            }
            productType = Sims3.SimIFace.UserToolUtils.BuildBuyProductType.Stairs;

            mCatalogPreviewController.CloseCalatogPreviewAndStopDesigning();
            break;

          // Shares the stairs window, grid, button and custom content button with straight stairs.
          // It differs only in product type and message.
          case ItemState.SpiralStairscase:
            mCurrentCatalogWindow = mStairsCatalogWindow;
            mCurrentCatalogTabContainer = null;
            mControlSelection = ControlID.StairsCatalogStairsButton;

            customGrid = mStairsCatalogGrid;
            itemGrid = mStairsCatalogGrid.Grid;
            itemGrid.Tag = mStairsCustomContentButton;

            productType = (Sims3.SimIFace.UserToolUtils.BuildBuyProductType)4;
            switch (mToolState)
            {
              case ToolState.Object:
                toolMessage = ToolMessageID.Object;
                break;
            }

            mCatalogPreviewController.CloseCalatogPreviewAndStopDesigning();
            break;

          case ItemState.Railing:
            mCurrentCatalogWindow = mRailingsCatalogWindow;
            mCurrentCatalogTabContainer = null;
            mControlSelection = ControlID.RailingsCatalogRailingsButton;
            productType = Sims3.SimIFace.UserToolUtils.BuildBuyProductType.Railing;

            customGrid = mRailingsCatalogGrid;
            itemGrid = mRailingsCatalogGrid.Grid;
            itemGrid.Tag = mRailingsCustomContentButton;

            switch (mToolState)
            {
              case ToolState.Create:
                toolMessage = ToolMessageID.ModularRailings;
                break;
            }
            mCatalogPreviewController.CloseCalatogPreviewAndStopDesigning();
            break;

          // The window and product depend on mFenceCreateType. If it is neither Fences nor Gates,
          // mCurrentCatalogWindow keeps whatever value it already had and productType stays at -1.
          case ItemState.Fence:
            mCurrentCatalogTabContainer = null;
            mControlSelection = ControlID.ToolSelectionPuckFencesButton;

            if (mFenceCreateType == FenceCreateType.Fences)
            {
              mCurrentCatalogWindow = mFenceCatalogWindow;

              customGrid = mFenceCatalogGrid;
              itemGrid = mFenceCatalogGrid.Grid;
              itemGrid.Tag = mFenceCustomContentButton;
              productType = Sims3.SimIFace.UserToolUtils.BuildBuyProductType.Fence;

              switch (mToolState)
              {
                case ToolState.Create:
                  toolMessage = ToolMessageID.Fence;
                  break;
              }

              mCatalogPreviewController.CloseCalatogPreviewAndStopDesigning();
            }
            else if (mFenceCreateType == FenceCreateType.Gates)
            {
              // The gates branch does not close the catalog preview, while the fences branch does.
              mCurrentCatalogWindow = mGatesCatalogWindow;

              customGrid = mGatesCatalogGrid;
              itemGrid = mGatesCatalogGrid.Grid;
              itemGrid.Tag = mGatesCustomContentButton;

              productType = (Sims3.SimIFace.UserToolUtils.BuildBuyProductType)4;

              switch (mToolState)
              {
                case ToolState.Object:
                  toolMessage = ToolMessageID.Object;
                  break;
              }
            }

            break;

          // Decks use the generic catalog window but highlight the foundations button and pass the
          // Foundation product type.
          case ItemState.Deck:
            mCurrentCatalogWindow = mGenericCatalogWindow;
            mCurrentCatalogTabContainer = null;
            mControlSelection = ControlID.ToolSelectionPuckFoundationsButton;

            customGrid = mGenericCatalogGrid;
            itemGrid = mGenericCatalogGrid.Grid;
            itemGrid.Tag = mGenericCustomContentButton;
            productType = Sims3.SimIFace.UserToolUtils.BuildBuyProductType.Foundation;

            switch (mToolState)
            {
              case ToolState.Create:
              case ToolState.Paint:
                toolMessage = ToolMessageID.DeckFoundation;
                break;
            }
            break;

          // mbEnteredThroughFountain picks which catalog button is highlighted. Edit below
          // overrides this with the structure edit button.
          case ItemState.Pool:
            mCurrentCatalogWindow = mPoolsCatalogWindow;
            mCurrentCatalogTabContainer = null;
            mControlSelection = (mbEnteredThroughFountain ? ControlID.PoolCatalogFountainButton : ControlID.PoolCatalogPoolButton);
            itemGrid = null;

            // This is the contracted layout: the middle and curved panels are hidden and the
            // contracted side panels are shown. CurvedPoolAdjustable below applies the opposite
            // set.
            this.mPoolsMiddleWindow.Visible = false;
            this.mPoolsCurvedAdjustableWindow.Visible = false;

            this.mPoolsRightMiddleExpanded.Visible = false;
            this.mPoolsLeftMiddleWindow.Visible = false;

            this.mPoolsRightMiddle.Visible = true;
            this.mPoolsLeftMiddleContracted.Visible = true;

            // The flag is negated, so entering through the fountain passes false to the toggle.
            TogglePoolFountainButtonVisibility(!mbEnteredThroughFountain);
            // Only the right edge changes, which sets the width to seven button widths. For
            // example, with a left edge of 100 and a button width of 50, the right edge becomes
            // 450.
            mPoolsCatalogWindow.Area = new Sims3.SimIFace.Rect(mPoolsCatalogWindow.Area.TopLeft.x, mPoolsCatalogWindow.Area.TopLeft.y,
              mPoolsCatalogWindow.Area.TopLeft.x + CATALOG_POOL_BUTTON_WIDTH * 7, mPoolsCatalogWindow.Area.BottomRight.y);

            productType = (Sims3.SimIFace.UserToolUtils.BuildBuyProductType)4;

            switch (mToolState)
            {
              case ToolState.Create:
                toolMessage = ToolMessageID.Object;
                break;
              case ToolState.Edit:
                mControlSelection = ControlID.StructureEditButton;
                toolMessage = ToolMessageID.ObjDesignMode;
                break;
            }
            break;

          case ItemState.PoolObjects:
            mCurrentCatalogWindow = mPoolObjectsCatalogWindow;
            mCurrentCatalogTabContainer = null;
            mControlSelection = (mbEnteredThroughFountain ? ControlID.PoolCatalogFountainButton : ControlID.PoolCatalogPoolButton);
            
            customGrid = mPoolObjectsCatalogGrid;
            itemGrid = mPoolObjectsCatalogGrid.Grid;
            itemGrid.Tag = mPoolObjectsCustomContentButton;
            productType = (Sims3.SimIFace.UserToolUtils.BuildBuyProductType)4;

            switch (mToolState)
            {
              case ToolState.Create:
                toolMessage = ToolMessageID.Object;
                break;
            }
            break;

          // Shares mPoolsCatalogWindow with Pool but switches it to the expanded layout. It always
          // highlights the pools puck button, whichever way the catalog was entered.
          case ItemState.CurvedPoolAdjustable:
            mCurrentCatalogWindow = mPoolsCatalogWindow;
            mCurrentCatalogTabContainer = null;
            mControlSelection = ControlID.ToolSelectionPuckPoolsButton;
            itemGrid = null;

            this.mPoolsMiddleWindow.Visible = true;
            this.mPoolsCurvedAdjustableWindow.Visible = true;

            this.mPoolsRightMiddleExpanded.Visible = true;
            this.mPoolsLeftMiddleWindow.Visible = true;

            this.mPoolsRightMiddle.Visible = false;
            this.mPoolsLeftMiddleContracted.Visible = false;

            // The width is 5.5 button widths plus the curved panel's width. For example, with a
            // left edge of 100, a button width of 50 and a panel 200 wide, the right edge becomes
            // 100 + 275 + 200 = 575.
            mPoolsCatalogWindow.Area = new Sims3.SimIFace.Rect(mPoolsCatalogWindow.Area.TopLeft.x, mPoolsCatalogWindow.Area.TopLeft.y,
              mPoolsCatalogWindow.Area.TopLeft.x + CATALOG_POOL_BUTTON_WIDTH * 5.5f + mPoolsCurvedAdjustableWindow.Area.Width,
              mPoolsCatalogWindow.Area.BottomRight.y);

            switch (mToolState)
            {
              case ToolState.Create:
              case ToolState.CurvedPool:
                // The same Create or CurvedPool tool yields either the fountain or the pool
                // product, depending on how the catalog was entered.
                productType = (mbEnteredThroughFountain ? Sims3.SimIFace.UserToolUtils.BuildBuyProductType.CurvedFountainsAdjustable : Sims3.SimIFace.UserToolUtils.BuildBuyProductType.CurvedPoolsAdjustable);
                toolMessage = ToolMessageID.CurvedPool;
                break;
              default:
                // Any other tool explicitly resets the product to the -1 default, so no curved
                // product is passed on.
                productType = unchecked((Sims3.SimIFace.UserToolUtils.BuildBuyProductType)(-1));
                break;
            }
            break;

          case ItemState.Roof:
            mCurrentCatalogWindow = mRoofCatalogWindow;
            mCurrentCatalogTabContainer = mRoofCatalogTabContainer;
            mControlSelection = ControlID.ToolSelectionPuckRoofsButton;

            customGrid = mRoofCatalogGrid;
            itemGrid = mRoofCatalogGrid.Grid;
            itemGrid.Tag = mRoofCustomContentButton;

            switch (mToolState)
            {
              case ToolState.Create:
                productType = Sims3.SimIFace.UserToolUtils.BuildBuyProductType.SlopedRoof;
                // The auto roof message needs both the mbAutoRoofEnabled flag and an enabled auto
                // roof button. If either is false, Create falls back to the plain Roof message.
                toolMessage = ((mbAutoRoofEnabled && mAutoRoofOnButton.Enabled) ? ToolMessageID.AutoRoof : ToolMessageID.Roof);
                break;
              case ToolState.Edit:
                mControlSelection = ControlID.StructureEditButton;
                toolMessage = ToolMessageID.ObjDesignMode;
                break;
              case ToolState.Paint:
                productType = Sims3.SimIFace.UserToolUtils.BuildBuyProductType.RoofPattern;
                toolMessage = ToolMessageID.RoofPattern;
                break;
            }
            mCatalogPreviewController.CloseCalatogPreviewAndStopDesigning();
            break;

          // The terrain panel is updated for the new tool before the brush settings are sent for
          // it.
          case ItemState.Land:
            mCurrentCatalogWindow = mTerrainBrushesWindow;
            mCurrentCatalogTabContainer = null;
            itemGrid = null;

            UpdateTerrainToolsPanel(mToolState);

            switch (mToolState)
            {
              case ToolState.Raise:
                // The brush radius is sent to the tool before SelectTool runs, and only for the
                // four brush tools. Level and Flatten skip it.
                Sims3.SimIFace.UserToolUtils.ToolInputGeneric((Sims3.SimIFace.UserToolUtils.ToolInputID)UserToolEvent.ID.SET_BRUSH_RADIUS, mTerrainBrushRadius, 0, 0, 0);
                mControlSelection = ControlID.TerrainRaiseButton;
                toolMessage = ToolMessageID.SculptBrush;
                productType = Sims3.SimIFace.UserToolUtils.BuildBuyProductType.TerrainBrush;
                // A square brush adds 1 to the base mode. Raise gives 2 or 3, Lower and Water give
                // 0 or 1, and Smoothen gives 4 or 5; for example, a square Smoothen brush yields
                // 5.
                inputMode = 2 + (mSquareBrush ? 1 : 0);
                break;
              case ToolState.Lower:
                Sims3.SimIFace.UserToolUtils.ToolInputGeneric((Sims3.SimIFace.UserToolUtils.ToolInputID)UserToolEvent.ID.SET_BRUSH_RADIUS, mTerrainBrushRadius, 0, 0, 0);
                mControlSelection = ControlID.TerrainLowerButton;
                toolMessage = ToolMessageID.SculptBrush;
                productType = Sims3.SimIFace.UserToolUtils.BuildBuyProductType.TerrainBrush;
                inputMode = (mSquareBrush ? 1 : 0);
                break;
              case ToolState.Water:
                Sims3.SimIFace.UserToolUtils.ToolInputGeneric((Sims3.SimIFace.UserToolUtils.ToolInputID)UserToolEvent.ID.SET_BRUSH_RADIUS, mTerrainBrushRadius, 0, 0, 0);
                mControlSelection = ControlID.TerrainWaterButton;
                toolMessage = ToolMessageID.WaterBrush;
                productType = Sims3.SimIFace.UserToolUtils.BuildBuyProductType.WaterBrush;
                inputMode = (mSquareBrush ? 1 : 0);
                break;
              case ToolState.Smoothen:
                Sims3.SimIFace.UserToolUtils.ToolInputGeneric((Sims3.SimIFace.UserToolUtils.ToolInputID)UserToolEvent.ID.SET_BRUSH_RADIUS, mTerrainBrushRadius, 0, 0, 0);
                mControlSelection = ControlID.TerrainSoftenTerrainButton;
                toolMessage = ToolMessageID.SculptBrush;
                productType = Sims3.SimIFace.UserToolUtils.BuildBuyProductType.TerrainBrush;
                inputMode = 4 + (mSquareBrush ? 1 : 0);
                break;
              // Level and Flatten set no product type, so SelectTool receives the -1 product and
              // inputMode 0.
              case ToolState.Level:
                mControlSelection = ControlID.TerrainLevelButton;
                toolMessage = ToolMessageID.LevelRect;
                break;
              case ToolState.Flatten:
                mControlSelection = ControlID.TerrainFlattenLotButton;
                toolMessage = ToolMessageID.FlattenLot;
                break;
            }
            break;

          // GroundCover never sets mControlSelection for Paint or Erase except in the branches
          // below. Any other tool keeps the paint grid and the default message.
          case ItemState.GroundCover:
            customGrid = mTerrainPaintCatalogGrid;
            itemGrid = mTerrainPaintCatalogGrid.Grid;
            itemGrid.Tag = mTerrainPaintCustomContentButton;

            mCurrentCatalogWindow = mTerrainPaintTypesWindow;
            mCurrentCatalogTabContainer = null;

            productType = Sims3.SimIFace.UserToolUtils.BuildBuyProductType.GroundCover;

            switch (mToolState)
            {
              case ToolState.Paint:
                mCurrentCatalogTabContainer = mTerrainPaintTabContainer;
                customGrid = mTerrainPaintCatalogGrid;
                itemGrid = mTerrainPaintCatalogGrid.Grid;

                // mbChangeBrush acts as a one-shot flag. When it is set, it is cleared and no
                // refresh is requested; otherwise the catalog is flagged for a refresh.
                if (mbChangeBrush == true)
                {
                  mbChangeBrush = false;
                }
                else
                {
                  mCatalogNeedsARefresh = true;
                }

                mControlSelection = ControlID.TerrainPaintButton;
                toolMessage = ToolMessageID.PaintBrush;

                // Paint shows the brush holder and hides the erase panel. Erase below does the
                // reverse.
                mTerrainPaintBrushHolder.Visible = true;
                mTerrainPaintEraseWindow.Visible = false;
                break;

              case ToolState.Erase:
                // Erase drops itemGrid but still passes the terrain paint grid as customGrid.
                // Because itemGrid is null, the current grid is cleared at the end.
                itemGrid = null;
                mControlSelection = ControlID.TerrainEraseButton;
                toolMessage = ToolMessageID.PaintBrush;

                mTerrainPaintBrushHolder.Visible = false;
                mTerrainPaintEraseWindow.Visible = true;

                // Area is read into a local, its width is set to the erase panel's width, and the
                // result is assigned back so the window narrows to fit that panel.
                Sims3.SimIFace.Rect winArea = mTerrainPaintTypesWindow.Area;
                winArea.Width = mTerrainPaintEraseWindow.Area.Width;
                mTerrainPaintTypesWindow.Area = winArea;
                break;
            }
            break;

          // Construction, Gardening, RabbitHole and Collections set no control selection. With any
          // tool other than Create, Hand or Object, they keep the -1 product type.
          case ItemState.Construction:
            mCurrentCatalogWindow = mConstructionCatalogWindow;
            mCurrentCatalogTabContainer = mConstructionCatalogTabContainer;
            
            customGrid = mConstructionCatalogGrid;
            itemGrid = mConstructionCatalogGrid.Grid;
            itemGrid.Tag = mConstructionCustomContentButton;
            switch (mToolState)
            {
              case ToolState.Create:
              case ToolState.Hand:
              case ToolState.Object:
                toolMessage = ToolMessageID.Object;
                productType = (Sims3.SimIFace.UserToolUtils.BuildBuyProductType)4;
                break;
            }
            break;

          case ItemState.Gardening:
            mCurrentCatalogWindow = mGardeningCatalogWindow;
            mCurrentCatalogTabContainer = mGardeningCatalogTabContainer;
            
            customGrid = mGardeningCatalogGrid;
            itemGrid = mGardeningCatalogGrid.Grid;
            itemGrid.Tag = mGardeningCustomContentButton;

            switch (mToolState)
            {
              case ToolState.Create:
              case ToolState.Hand:
              case ToolState.Object:
                toolMessage = ToolMessageID.Object;
                productType = (Sims3.SimIFace.UserToolUtils.BuildBuyProductType)4;
                break;
            }
            break;

          case ItemState.RabbitHole:
            mCurrentCatalogWindow = mGenericCatalogWindow;
            mCurrentCatalogTabContainer = mGenericCatalogTabContainer;
            
            customGrid = mGenericCatalogGrid;
            itemGrid = mGenericCatalogGrid.Grid;
            itemGrid.Tag = mGenericCustomContentButton;

            switch (mToolState)
            {
              case ToolState.Create:
              case ToolState.Hand:
              case ToolState.Object:
                toolMessage = ToolMessageID.Object;
                productType = (Sims3.SimIFace.UserToolUtils.BuildBuyProductType)4;
                break;
            }
            break;

          // Collections uses its own window but the generic tab container. Its grid is tagged with
          // a filter button rather than a custom content button.
          case ItemState.Collections:
            mCurrentCatalogWindow = mCollectionWindow;
            mCurrentCatalogTabContainer = mGenericCatalogTabContainer;

            customGrid = mGridCollection;
            itemGrid = mGridCollection.Grid;
            itemGrid.Tag = mButtonFilterCollection;

            switch (mToolState)
            {
              case ToolState.Create:
              case ToolState.Hand:
              case ToolState.Object:
                toolMessage = ToolMessageID.Collections;
                productType = Sims3.SimIFace.UserToolUtils.BuildBuyProductType.Collections;
                break;
            }
            break;

          case ItemState.Elevators:
            mCurrentCatalogWindow = mElevatorsCatalogWindow;
            mCurrentCatalogTabContainer = null;
            mControlSelection = ControlID.ElevatorsCatalogElevatorsButton;

            customGrid = mElevatorsCatalogGrid;
            itemGrid = mElevatorsCatalogGrid.Grid;
            itemGrid.Tag = mElevatorsCustomContentButton;
            switch (mToolState)
            {
              case ToolState.Create:
              case ToolState.Hand:
              case ToolState.Object:
                toolMessage = ToolMessageID.Object;
                productType = (Sims3.SimIFace.UserToolUtils.BuildBuyProductType)4;
                break;
            }

            mCatalogPreviewController.CloseCalatogPreviewAndStopDesigning();
            break;
          case ItemState.HalfWall:
            mCurrentCatalogWindow = mHalfWallCatalogWindow;
            mCurrentCatalogTabContainer = null;
            mControlSelection = ControlID.ToolSelectionPuckHalfWallsButton;

            customGrid = mHalfWallCatalogGrid;
            itemGrid = mHalfWallCatalogGrid.Grid;
            itemGrid.Tag = mHalfWallCustomContentButton;
            productType = Sims3.SimIFace.UserToolUtils.BuildBuyProductType.HalfWall;

            switch (mToolState)
            {
              case ToolState.Create:
                toolMessage = ToolMessageID.HalfWall;
                break;
            }
            break;
        }


        // The button is looked up by id among all descendants and only selected if it is actually
        // a Button. A missing id or a control of another type is skipped silently.
        if (mControlSelection != 0)
        {
          Button batwoSelect = this.GetChildByID((uint) mControlSelection, true) as Button;
          if (batwoSelect != null)
            batwoSelect.Selected = true;
        }

        // Shows the chosen window. When the state left the catalog closed and the item switch
        // assigned no window, nothing is shown.
        if (mCurrentCatalogWindow != null)
          mCurrentCatalogWindow.Visible = true;

        // The outgoing grid is cleared only when a different grid, or none, takes its place.
        // Keeping the same grid leaves its contents intact.
        if (itemGrid != mCurrentCatalogGrid)
        {
          if (mCurrentCatalogGrid != null)
            mCurrentCatalogGrid.Clear();
          mCurrentCatalogGrid = itemGrid;
        }

        // All the earlier choices reach the tool here in one call, after the UI has been updated.
        SelectTool(toolMessage, customGrid, itemGrid, productType, inputMode);
      }
    }

    /// <summary>
    /// Forces a full rebuild for the given state, even if it is already active. Passing Unknown
    /// does nothing, because the guard in SetToolState then sees equal states.
    /// </summary>
    void ResetToolState(ToolState state)
    {
      mToolState = BuildController.ToolState.Unknown;
      // Nulling the grid means the old grid is not cleared by SetToolState, and whichever grid the
      // item selects is adopted as new.
      mCurrentCatalogGrid = null;
      SetToolState(state);
    }
	}
}
