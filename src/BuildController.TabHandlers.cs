using System;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.UI
{
    public partial class BuildController : Window, ITooltippable
    {
        #region UI Handlers

        //handlers for the day/night toggle
        void OnDayNightToggleClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The hud model is fetched lazily on first use; if HudController has none yet, the
            // sound still plays and the mode simply stays unchanged.
            if (mHudModel == null)
            {
                mHudModel = Sims3.UI.Hud.HudController.Instance.Model;
            }

            // Selected has already flipped when the click arrives, so selected means the view is
            // being switched to Flipped.
            if (mCatalogDayNightButton.Selected)
            {
                Sims3.SimIFace.Audio.StartSound("ui_build_daynight");
                if (mHudModel != null)
                {
                    mHudModel.BuildBuyDayNightMode = Sims3.UI.Hud.BuildBuyDayNightMode.Flipped;
                }
            }
            else
            {
                Sims3.SimIFace.Audio.StartSound("ui_build_daynight");
                if (mHudModel != null)
                {
                    mHudModel.BuildBuyDayNightMode = Sims3.UI.Hud.BuildBuyDayNightMode.Normal;
                }
            }
        }
        
        //handlers for catalog and hud buttons
        void OnIndoorGridToggleClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Toggle the indoor grid.
            if (mHudModel == null)
            {
                mHudModel = Sims3.UI.Hud.HudController.Instance.Model;
            }

            // Selected is read after the click toggled it, so it gives the new grid state; on and
            // off have different sounds.
            if (mCatalogIndoorGridButton.Selected)
            {
                Sims3.SimIFace.Audio.StartSound("ui_build_grid_on");
                if (mHudModel != null)
                {
                    mHudModel.FloorGridMode = Sims3.UI.Hud.FloorGridMode.Inside;
                }
            }
            else 
            {
                Sims3.SimIFace.Audio.StartSound("ui_build_grid_off");
                if (mHudModel != null)
                {
                    mHudModel.FloorGridMode = Sims3.UI.Hud.FloorGridMode.Normal;
                }
            }
        }

        void OnBlueprintToggleClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The false flag is passed through unchanged; its meaning lies in
            // TransitionToBlueprintMode.
            mBuildModel.TransitionToBlueprintMode(sLotId, false);

        }

        void OnTerrainPaintTabSelect(TabControl oldTab, TabControl newTab)
        {
            // don't do anything if the window is loading
            if (!mTerrainPaintTypesWindow.Visible)
            {
                return;
            }

            // An ID matching none of the cases leaves the previous filter in place, but the tool
            // state is still reset below.
            switch ((ControlID)newTab.ID)
            {
                case ControlID.TerrainPaintTab1: mTerrainTypeFilter = TerrainBrushSort.Grass; break;
                case ControlID.TerrainPaintTab2: mTerrainTypeFilter = TerrainBrushSort.Flowers; break;
                case ControlID.TerrainPaintTab3: mTerrainTypeFilter = TerrainBrushSort.Stones_Pavers; break;
                case ControlID.TerrainPaintTab4: mTerrainTypeFilter = TerrainBrushSort.Dirt_Sand; break;
                case ControlID.TerrainPaintTab5: mTerrainTypeFilter = TerrainBrushSort.Misc; break;
                case ControlID.TerrainPaintTab6: mTerrainTypeFilter = TerrainBrushSort.Undefined; break;
            }
            // Update the tool mode.
            ToolState lastState = mToolState;
            // A state that is not generic cannot survive a tab change, so it falls back to Paint;
            // generic states are kept so the user stays in the same sub mode after switching brush
            // sort.
            if (!IsGenericToolState(mToolState))
            {
                lastState = ToolState.Paint;
            }
            // Reset must run before SetToolState; it tears down whatever was being built under the
            // old filter, and SetToolState then rebuilds the sub mode with the new filter already
            // in mTerrainTypeFilter.
            ResetToolState(ToolState.Paint);                 // Resets the building on the old sub mode
            SetToolState(lastState);                        // Initialize the sub mode
            if (mCurrCatalogGrid != null)
            {
                mCurrCatalogGrid.SelectedItem = -1;
            }             // Disables any currently selected items in the panel
        }

        /// <summary>
        /// Selects a terrain tab from code rather than from a click. bResetToolState false only
        /// moves the tab and filter, leaving the current tool untouched.
        /// </summary>
        void SelectTerrainPaintTabSelect(TerrainBrushSort type, bool bResetToolState)
        {
            // don't do anything if the window is loading
            if (mTerrainPaintTabContainer == null)
            {
                return;
            }

            uint controlId = 0;
            switch (type)
            {
                case TerrainBrushSort.Grass: controlId = (uint)ControlID.TerrainPaintTab1; break;
                case TerrainBrushSort.Flowers: controlId = (uint)ControlID.TerrainPaintTab2; break;
                case TerrainBrushSort.Stones_Pavers: controlId = (uint)ControlID.TerrainPaintTab3; break;
                case TerrainBrushSort.Dirt_Sand: controlId = (uint)ControlID.TerrainPaintTab4; break;
                case TerrainBrushSort.Misc: controlId = (uint)ControlID.TerrainPaintTab5; break;
                case TerrainBrushSort.Undefined: controlId = (uint)ControlID.TerrainPaintTab6; break;
            }

            // Zero means the sort has no tab, so nothing changes, not even the filter.
            if (controlId > 0)
            {
                TabControl newTab = GetTabByID(mTerrainPaintTabContainer, controlId);
                // The filter is only stored once the tab is found, so the filter and the visible
                // tab never disagree.
                if (newTab != null)
                {
                    mTerrainTypeFilter = type;
                    // SelectTab may raise OnTerrainPaintTabSelect, which sets the same filter
                    // again and, when the window is visible, resets the tool as well.
                    mTerrainPaintTabContainer.SelectTab(newTab);
                    if (bResetToolState)
                    {
                        // Update the tool mode.
                        ToolState lastState = mToolState;
                        if (!IsGenericToolState(mToolState))
                        {
                            lastState = ToolState.Paint;
                        }
                        ResetToolState(ToolState.Paint);                // Resets the building on the old sub mode
                        SetToolState(lastState);                        // Initialize the sub mode
                        if (mCurrCatalogGrid != null)
                        {
                            mCurrCatalogGrid.SelectedItem = -1;
                        }             // Disables any currently selected items in the panel
                    }
                }
            }
        }

        void OnConstructionTabSelect(TabControl oldTab, TabControl newTab)
        {
            // don't do anything if the window is loading
            if (!mConstructionCatalogWindow.Visible)
            {
                return;
            }

            switch ((ControlID)newTab.ID)
            {
                case ControlID.ConstructionWindowsTab: mConstructionFilter = BuildBuyProduct.eBuildCategory.BLD_WINDOW; break;
                case ControlID.ConstructionDoorsTab: mConstructionFilter = BuildBuyProduct.eBuildCategory.BLD_DOOR; break;
                case ControlID.ConstructionColumnsTab: mConstructionFilter = BuildBuyProduct.eBuildCategory.BLD_COLUMN; break;
                case ControlID.ConstructionArchesTab: mConstructionFilter = BuildBuyProduct.eBuildCategory.BLD_ARCH; break;
                case ControlID.ConstructionFireplacesTab: mConstructionFilter = BuildBuyProduct.eBuildCategory.BLD_FIREPLACE; break;
            }

            // if the user switches to the column tab, we need to update the panel to show a column size slider
            // and adjust all the other items to the proper positions.
            UpdateConstructionPanelLayout();

            // Update the tool mode.
            ToolState lastState = mToolState;
            // Construction, gardening and community tabs fall back to Hand rather than Paint, and
            // reset through the Object state.
            if (!IsGenericToolState(mToolState))
            {
                lastState = ToolState.Hand;
            }
            ResetToolState(ToolState.Object);               // Resets the building on the old sub mode
            SetToolState(lastState);                        // Initialize the sub mode
            if (mCurrCatalogGrid != null)
            {
                mCurrCatalogGrid.SelectedItem = -1;
            }         // Disables any currently selected items in the panel
        }

        /// <summary>
        /// Shows the column size panel only for the column filter and moves the grid's left edge to
        /// sit right of it; other filters restore the saved left edge. The bottom right corner is
        /// never moved, so the grid only widens or narrows. For example, if the panel's bottom
        /// right x is 180 and the grid spans x 20 to 600, the grid becomes 180 to 600.
        /// </summary>
        void UpdateConstructionPanelLayout()
        {
            // Without the column size panel the grid keeps whatever area it has.
            if (mConstructionCatalogColumnSizePanel != null)
            {
                if (mConstructionFilter == BuildBuyProduct.eBuildCategory.BLD_COLUMN)
                {
                    // column tab; enable the column panel and shift the grid areas appropriately
                    mConstructionCatalogColumnSizePanel.Visible = true;

                    // get the top left and bottom right corners of the area we should stretch the catalog grid to fit
                    Vector2 newTopLeft = mConstructionCatalogColumnSizePanel.Area.BottomRight;
                    // Only the x of the top left is replaced; the grid's own top y is kept, not
                    // the panel's.
                    Rect gridArea = mConstructionCatalogGrid.Area;

                    // shift the x pos of the left edge
                    Vector2 newGridTopLeft = gridArea.TopLeft;
                    newGridTopLeft.x = newTopLeft.x;

                    // set the new grid area for the catalog grid
                    mConstructionCatalogGrid.Area = new Rect(newGridTopLeft, gridArea.BottomRight);
                }
                else
                {
                    // not a column tab; disable the column size panel and reset the catalog grid area
                    mConstructionCatalogColumnSizePanel.Visible = false;
                    Rect gridArea = mConstructionCatalogGrid.Area;
                    // mConstructionCatalogGridInitialTopLeft must already hold the grid's starting
                    // corner, or the grid would jump to that stored point.
                    mConstructionCatalogGrid.Area = new Rect(mConstructionCatalogGridInitialTopLeft, gridArea.BottomRight);
                }
            }
        }

        void SelectConstructionTabSelect(BuildBuyProduct.eBuildCategory type, bool bResetToolState)
        {
            // don't do anything if the window is loading
            if (mConstructionCatalogTabContainer == null)
            {
                return;
            }

            uint controlId = 0;
            switch (type)
            {
                case BuildBuyProduct.eBuildCategory.BLD_DOOR: controlId = (uint)ControlID.ConstructionDoorsTab; break;
                case BuildBuyProduct.eBuildCategory.BLD_WINDOW: controlId = (uint)ControlID.ConstructionWindowsTab; break;
                case BuildBuyProduct.eBuildCategory.BLD_COLUMN: controlId = (uint)ControlID.ConstructionColumnsTab; break;
                case BuildBuyProduct.eBuildCategory.BLD_FIREPLACE: controlId = (uint)ControlID.ConstructionFireplacesTab; break;
                case BuildBuyProduct.eBuildCategory.BLD_ARCH: controlId = (uint)ControlID.ConstructionArchesTab; break;
            }

            if (controlId > 0)
            {
                TabControl newTab = GetTabByID(mConstructionCatalogTabContainer, controlId);
                if (newTab != null)
                {
                    mConstructionFilter = type;
                    mConstructionCatalogTabContainer.SelectTab(newTab);
                    if (bResetToolState)
                    {
                        // Update the tool mode.
                        ToolState lastState = mToolState;
                        if (!IsGenericToolState(mToolState))
                        {
                            lastState = ToolState.Hand;
                        }
                        ResetToolState(ToolState.Object);               // Resets the building on the old sub mode
                        SetToolState(lastState);                        // Initialize the sub mode
                        if (mCurrCatalogGrid != null)
                        {
                            mCurrCatalogGrid.SelectedItem = -1;
                        }             // Disables any currently selected items in the panel
                    }
                }
            }

            // if the user switches to the column tab, we need to update the panel to show a column size slider
            // and adjust all the other items to the proper positions.
            UpdateConstructionPanelLayout();
        }

        void OnGardeningTabSelect(TabControl oldTab, TabControl newTab)
        {
            // don't do anything if the window is loading
            if (!mGardeningCatalogWindow.Visible)
            {
                return;
            }

            switch ((ControlID)newTab.ID)
            {
                case ControlID.GardeningFlowersTab: mGardeningFilter = BuildBuyProduct.eBuildCategory.GRD_FLOWER; break;
                case ControlID.GardeningShrubsTab: mGardeningFilter = BuildBuyProduct.eBuildCategory.GRD_SHRUB; break;
                case ControlID.GardeningTreesTab: mGardeningFilter = BuildBuyProduct.eBuildCategory.GRD_TREE; break;
                case ControlID.GardeningRocksTab: mGardeningFilter = BuildBuyProduct.eBuildCategory.GRD_ROCKS; break;
            }

            // Update the tool mode.
            ToolState lastState = mToolState;
            if (!IsGenericToolState(mToolState))
            {
                lastState = ToolState.Hand;
            }
            ResetToolState(ToolState.Object);               // Resets the building on the old sub mode
            SetToolState(lastState);                        // Initialize the sub mode
            if (mCurrCatalogGrid != null)
            {
                mCurrCatalogGrid.SelectedItem = -1;
            }         // Disables any currently selected items in the panel
        }

        void SelectGardeningTab(BuildBuyProduct.eBuildCategory type, bool bResetToolState)
        {
            // don't do anything if the window is loading
            if (mGardeningCatalogTabContainer == null)
            {
                return;
            }

            uint controlId = 0;
            switch (type)
            {
                case BuildBuyProduct.eBuildCategory.GRD_FLOWER: controlId = (uint)ControlID.GardeningFlowersTab; break;
                case BuildBuyProduct.eBuildCategory.GRD_SHRUB: controlId = (uint)ControlID.GardeningShrubsTab; break;
                case BuildBuyProduct.eBuildCategory.GRD_TREE: controlId = (uint)ControlID.GardeningTreesTab; break;
                case BuildBuyProduct.eBuildCategory.GRD_ROCKS: controlId = (uint)ControlID.GardeningRocksTab; break;
            }

            if (controlId > 0)
            {
                TabControl newTab = GetTabByID(mGardeningCatalogTabContainer, controlId);
                if (newTab != null)
                {
                    mGardeningFilter = type;
                    mGardeningCatalogTabContainer.SelectTab(newTab);
                    if (bResetToolState)
                    {
                        // Update the tool mode.
                        ToolState lastState = mToolState;
                        if (!IsGenericToolState(mToolState))
                        {
                            lastState = ToolState.Hand;
                        }
                        ResetToolState(ToolState.Object);               // Resets the building on the old sub mode
                        SetToolState(lastState);                        // Initialize the sub mode
                        if (mCurrCatalogGrid != null)
                        {
                            mCurrCatalogGrid.SelectedItem = -1;
                        }             // Disables any currently selected items in the panel
                    }
                }
            }
        }

        void OnGenericTabSelect(TabControl oldTab, TabControl newTab)
        {
            // don't do anything if the window is loading
            if (!mGenericCatalogWindow.Visible)
            {
                return;
            }

            switch ((ControlID)newTab.ID)
            {
                case ControlID.GenericBuildingsTab: mCommunityFilter = BuildBuyProduct.eBuildCategory.COM_BUILDING; break;
                case ControlID.GenericFacadesTab: mCommunityFilter = BuildBuyProduct.eBuildCategory.COM_FACADE; break;
                case ControlID.GenericMiscTab: mCommunityFilter = BuildBuyProduct.eBuildCategory.COM_MISC; break;
                case ControlID.GenericResortTab: mCommunityFilter = BuildBuyProduct.eBuildCategory.RES_RESORT; break;
                // The All tab maps to a different category depending on whether the lot is a
                // resort, so resort items show only on resort lots.
                case ControlID.GenericAllTab:
                    {
                        if (mBuildModel.IsResort(sLotId))
                        {
                            mCommunityFilter = BuildBuyProduct.eBuildCategory.COM_ALL_BUILD;
                        }
                        else
                        {
                            mCommunityFilter = BuildBuyProduct.eBuildCategory.COM_ALL_NONRESORT;
                        }
                    }
                    break;
            }
            // Update the tool mode.
            ToolState lastState = mToolState;
            if (!IsGenericToolState(mToolState))
            {
                lastState = ToolState.Hand;
            }
            ResetToolState(ToolState.Object); // Resets the building on the old sub mode
            SetToolState(lastState); // Initialize the sub mode
            if (mCurrCatalogGrid != null) { mCurrCatalogGrid.SelectedItem = -1; } // Disables any currently selected items in the panel
        }

        void SelectGenericTabSelect(BuildBuyProduct.eBuildCategory type, bool bResetToolState)
        {
            // don't do anything if the window is loading
            if (mGenericCatalogTabContainer == null)
            {
                return;
            }

            uint controlId = 0;
            switch (type)
            {
                // Both "all" categories share one tab, and the given category is stored unchanged
                // as the filter.
                case BuildBuyProduct.eBuildCategory.COM_ALL_BUILD:
                case BuildBuyProduct.eBuildCategory.COM_ALL_NONRESORT:
                    controlId = (uint)ControlID.GenericAllTab;
                    break;
                case BuildBuyProduct.eBuildCategory.COM_MISC: controlId = (uint)ControlID.GenericMiscTab; break;
                case BuildBuyProduct.eBuildCategory.COM_BUILDING: controlId = (uint)ControlID.GenericBuildingsTab; break;
                case BuildBuyProduct.eBuildCategory.COM_FACADE: controlId = (uint)ControlID.GenericFacadesTab; break;
                case BuildBuyProduct.eBuildCategory.RES_RESORT: controlId = (uint)ControlID.GenericResortTab; break;
            }

            if (controlId > 0)
            {
                TabControl newTab = GetTabByID(mGenericCatalogTabContainer, controlId);
                if (newTab != null)
                {
                    mCommunityFilter = type;
                    mGenericCatalogTabContainer.SelectTab(newTab);
                    if (bResetToolState)
                    {
                        // Update the tool mode.
                        ToolState lastState = mToolState;
                        if (!IsGenericToolState(mToolState))
                        {
                            lastState = ToolState.Hand;
                        }
                        ResetToolState(ToolState.Object); // Resets the building on the old sub mode
                        SetToolState(lastState); // Initialize the sub mode
                        if (mCurrCatalogGrid != null)
                        {
                            mCurrCatalogGrid.SelectedItem = -1;
                        } // Disables any currently selected items in the panel
                    }
                }
            }
        }

        /// <summary>
        /// In design mode the undo and redo buttons follow the CAS compositor's own history, not
        /// the world's lists, and the lot values are not refreshed.
        /// </summary>
        void OnUndoRedoStateChange(object sender, EventArgs eventArgs)
        {
            // A null cast here is not an error; the buttons simply keep their state, while the lot
            // values are still refreshed.
            World.UndoRedoStateChangeEventArgs undoRedoStateArgs = eventArgs as World.UndoRedoStateChangeEventArgs;

            //Responses for undo/redo response come in asynchronously, so it is okay for there to be a delay between pressing the undo/redo button and the updating of the total value button
            if (Sims3.UI.CAS.CASCompositorController.Instance.DesignModeToolActive)
            {
                mCatalogPuckUndoButton.Enabled = Sims3.UI.CAS.CASCompositorController.Instance.Undoable;
                mCatalogPuckRedoButton.Enabled = Sims3.UI.CAS.CASCompositorController.Instance.Redoable;
            }
            else
            {
                if (undoRedoStateArgs != null)
                {
                    // A button is enabled only while its list has at least one entry.
                    mCatalogPuckUndoButton.Enabled = (undoRedoStateArgs.UndoListLen > 0);
					mCatalogPuckRedoButton.Enabled = undoRedoStateArgs.RedoListLen > 0;
                }

                mTotalValueText.Caption = UIUtils.FormatMoney(World.GetLotWorth(sLotId));
                mUnfurnishedValueText.Caption = UIUtils.FormatMoney(World.GetUnfurnishedLotWorth(sLotId));
            }

            // Runs on every undo or redo state change, whichever branch was taken.
            UpdatePagodaSlider();
        }
        
        void OnLotEditZonesChanged(object sender, World.OnLotEditZonesChangedEventArgs args)
        {
            World.OnLotEditZonesChangedEventArgs lotEditArgs = args;
            // Edit zone changes on other lots are ignored, because the captions show only sLotId.
            if (lotEditArgs != null && sLotId == lotEditArgs.LotId)
            {
                mTotalValueText.Caption = UIUtils.FormatMoney(World.GetLotWorth(sLotId));
                mUnfurnishedValueText.Caption = UIUtils.FormatMoney(World.GetUnfurnishedLotWorth(sLotId));

                //If we enter a ToolState where the roof overlay is visible/disabled and Sim go outside and back 
                //inside, the overlay returns to normal, this function makes it accurate
                UpdateRoofUI();
            }
        }

        void OnStoreFeaturedItemPurchaseResult(object sender, EventArgs args)
        {
            // Events of any other type are dropped without notice.
            World.StoreFeaturedItemPurchaseResultEventArgs itemPurchaseArgs = args as World.StoreFeaturedItemPurchaseResultEventArgs;

            if (itemPurchaseArgs != null)
            {
                Responder.Instance.StoreUI.PurchaseResult(itemPurchaseArgs.ItemId,
                    itemPurchaseArgs.Type, itemPurchaseArgs.FeedbackString);
            }
        }

        #endregion
    }
}
