/*
 * Handles the build-mode panel's buttons, tabs, sliders and keyboard triggers. Each handler
 * updates a piece of controller state, such as the floor, fence, stair, roof, brush or filter
 * settings, and then hands off to SetToolState, ResetToolState or SetItemState so the change takes
 * effect. Several handlers share one pattern: remember the current tool state, replace it with
 * Hand if IsGenericToolState rejects it, reset to the category's tool, restore the remembered
 * state and clear the grid selection. Catalog filtering works through two shared pieces of state,
 * the product filter overlay tied to each grid's filter button and the mbFilter custom content
 * flag; both end in RebuildCatalog. Terrain brush size and softness are kept on fields, pushed to
 * the engine through UserToolUtils, and mirrored on the brush overlay buttons.
 */
using System;
using System.IO;
using System.Xml.Schema;
using Sims3.SimIFace;
using VideoRecording = Sims3.SimIFace.VideoRecording;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.BuildBuy;
using Sims3.Gameplay;
using Sims3.UI.Controller;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.UI.Store;

namespace Sims3.UI
{
    public partial class BuildController : Window, ITooltippable
    {

        /// <summary>
        /// Maps a floor pattern subsort to its tab and selects that tab. A subsort not listed in
        /// the switch leaves tabId at 0 and the method returns with nothing changed.
        /// mFloorPatternType is written only after the tab is found, so the field and the visible
        /// tab stay matched.
        /// </summary>
        private void SelectFloorCreateTab(Sims3.SimIFace.BuildBuy.BuildBuyProduct.eFloorPatternSubsort type, bool bResetToolState)
        {
            if (mFloorPaintTabContainer == null)
                return;

            // 0 serves as the "no tab" marker checked after the switch.
            uint tabId = 0;

            switch (type)
            {
                case BuildBuyProduct.eFloorPatternSubsort.WallFloor_Default:
                    tabId = (uint)ControlID.FloorPaintDefaultTab;
                    break;

                case BuildBuyProduct.eFloorPatternSubsort.WallFloor_Grass:
                    tabId = (uint)ControlID.FloorPaintNaturalTab;
                    break;

                case BuildBuyProduct.eFloorPatternSubsort.WallFloor_Wood:
                    tabId = (uint)ControlID.FloorPaintWoodTab;
                    break;

                case BuildBuyProduct.eFloorPatternSubsort.WallFloor_Marble:
                    tabId = (uint)ControlID.FloorPaintMarbleTab;
                    break;

                case BuildBuyProduct.eFloorPatternSubsort.WallFloor_Brick:
                    tabId = (uint)ControlID.FloorPaintStoneBrickTab;
                    break;

                case BuildBuyProduct.eFloorPatternSubsort.WallFloor_Ceramic:
                    tabId = (uint)ControlID.FloorPaintWallTilesTab;
                    break;

                case BuildBuyProduct.eFloorPatternSubsort.WallFloor_Abstract:
                    tabId = (uint)ControlID.FloorPaintFunAndGamesTab;
                    break;

                case BuildBuyProduct.eFloorPatternSubsort.WallFloor_Hospital:
                    tabId = (uint)ControlID.FloorPaintMedicalTab;
                    break;

                case BuildBuyProduct.eFloorPatternSubsort.WallFloor_ArabianNights:
                    tabId = (uint)ControlID.FloorPaintArabianNightsTab;
                    break;

                case BuildBuyProduct.eFloorPatternSubsort.WallFloor_Unknown:
                    tabId = (uint)ControlID.FloorPaintMiscTab;
                    break;
            }

            if (tabId == 0)
                return;

            // A null result means the container lacks this tab; the method then leaves both the
            // pattern type and the selection untouched.
            TabControl theTab = this.GetTabByID(mFloorPaintTabContainer, tabId);

            if (theTab == null)
                return;

            mFloorPatternType = type;

            this.mFloorPaintTabContainer.SelectTab(theTab);

            // The tool is reset through Paint and then put back, so the new tab's catalog applies
            // without dropping the user's tool. A non-generic state such as a category-specific
            // tool is not restored; Hand takes its place.
            if (bResetToolState)
            {
                ToolState oldState = mToolState;

                if (!IsGenericToolState(oldState))
                    oldState = ToolState.Hand;

                ResetToolState(ToolState.Paint);
                SetToolState(oldState);

                // -1 clears the grid selection so no item from the previous tab stays highlighted.
                if (mCurrCatalogGrid != null)
                    mCurrCatalogGrid.SelectedItem = -1;
            }
        }

        /// <summary>
        /// Re-applying the current tool state makes the new Tile mode take effect at once;
        /// OnFloorPaintFillClick does the same for Fill.
        /// </summary>
        private void OnFloorPaintTileClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mFloorToolState = FloorToolState.Tile;
            ResetToolState(mToolState);
        }

        private void OnFloorPaintFillClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mFloorToolState = FloorToolState.Fill;
            ResetToolState(mToolState);
        }

        /// <summary>
        /// Switches the fence catalog between fences and gates. A click on the page that is already
        /// active returns early, which avoids a needless tool reset. The two branches differ:
        /// fences close the catalog preview and stay in Create, while gates set the construction
        /// filter and restore the earlier generic tool.
        /// </summary>
        private void OnFenceCreateSelectClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            switch ((ControlID)sender.ID)
            {
                case ControlID.FenceCreateFencesTab:
                    {
                        if (mFenceCreateType == FenceCreateType.Fences)
                            return;

                        mCatalogPreviewController.CloseCalatogPreviewAndStopDesigning();

                        // There are two copies of the fence/gate selector, one on the fence page
                        // and one on the gates page, and both are set so they agree whichever page
                        // is visible.
                        mFenceCreateFenceButton.Selected = true;
                        mGatesCreateFenceButton.Selected = true;

                        mFenceCreateType = FenceCreateType.Fences;

                        ResetToolState(ToolState.Create);

                        break;
                    }
                case ControlID.FenceCreateGatesTab:
                    {

                        if (mFenceCreateType == FenceCreateType.Gates)
                            return;

                        mFenceCreateGateButton.Selected = true;
                        mGatesCreateGateButton.Selected = true;

                        // The gates page still filters by the Fences build category.
                        this.mConstructionFilter = BuildBuyProduct.eBuildCategory.Fences;

                        mFenceCreateType = FenceCreateType.Gates;

                        // Same reset-and-restore pattern as SelectFloorCreateTab: a non-generic
                        // prior state falls back to Hand after the Create reset.
                        ToolState oldState = mToolState;

                        if (!IsGenericToolState(oldState))
                            oldState = ToolState.Hand;

                        ResetToolState(ToolState.Create);
                        SetToolState(oldState);

                        if (mCurrCatalogGrid != null)
                            mCurrCatalogGrid.SelectedItem = -1;

                        break;
                    }
            }
        }

        /// <summary>
        /// Re-syncs both selector pairs from mFenceCreateType. Any value other than Fences or Gates
        /// selects nothing.
        /// </summary>
        private void UpdateFenceCreateButtonState()
        {
            if (mFenceCreateType == FenceCreateType.Fences)
            {
                this.mFenceCreateFenceButton.Selected = true;
                this.mGatesCreateFenceButton.Selected = true;
            }
            else if (mFenceCreateType == FenceCreateType.Gates)
            {
                this.mFenceCreateGateButton.Selected = true;
                this.mGatesCreateGateButton.Selected = true;
            }
        }

        /// <summary>
        /// The fence tool draws either single segments (Wall) or enclosed rectangles (Room), and
        /// the reset to Create applies the new mode. OnFenceCreateRoomClick sets the other mode the
        /// same way.
        /// </summary>
        private void OnFenceCreateWallClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mFenceToolState = WallToolState.Wall;
            ResetToolState(ToolState.Create);
        }

        private void OnFenceCreateRoomClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mFenceToolState = WallToolState.Room;
            ResetToolState(ToolState.Create);
        }

        /// <summary>
        /// Closes the product filter overlay when a mouse-up lands outside its area. The current
        /// grid's Tag holds its filter button, and that button is deselected too so button and
        /// overlay agree.
        /// </summary>
        private void OnMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // Check if we're currently showing catalog filters first.
            if (mCurrentCatalogGrid != null)
            {
                Button tag = mCurrentCatalogGrid.Tag as Button;
                if (tag != null && mCatalogProductFilter.Visible)
                {
                    Rect area = mCatalogProductFilter.Area;
                    if (!area.Contains(eventArgs.MousePosition))
                    {
                        tag.Selected = false;
                        mCatalogProductFilter.Visible = false;
                    }
                }
            }
        }

        // Custom Content in Collections

        private void OnDeleteSelectedItemClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // A CollectionIndex of -1 means no collection is active, so there is nothing to delete
            // from.
            if (mCurrentCatalogGrid == null || CollectionIndex == -1)
                return;

            // If we're deleting an item from a catalog, send it to the sim ui code to refresh.
            Object selTag = mCurrentCatalogGrid.SelectedTag;
            // grab collection ID
            ulong nCollectionID = mBuildModel.CollectionInfo.CollectionData[CollectionIndex].CollectionId;

            // Only BuildBuyPreset tags can be removed; any other selection is ignored.
            BuildBuyPreset preset = selTag as BuildBuyPreset;
            if (preset != null)
            {
                int nRow = mCurrentCatalogGrid.SelectedItem;
                 
                // remove from the collection
                UserToolUtils.UpdateItemInCollection(false, nCollectionID, preset.Product.ProductResourceKey, preset.ID);

                // The catalog is rebuilt before the RefreshIt event is sent, so the removed item
                // is gone from the grid before the rest of the UI refreshes.
                mCatalogNeedsARefresh = true;
                RebuildCatalog();

                sController.OnBuildBuyGenericEvent(null, new UserToolUtils.BuildBuyGenericEventArgs((uint)BuildBuyEvent.EventCodes.RefreshIt, 0U, 0U));
            }
        }

        /// <summary>
        /// Shows or hides the product filter overlay to match the current grid's filter button. A
        /// grid with no filter button in its Tag always hides the overlay.
        /// </summary>
        private void OnFilterClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mCurrentCatalogGrid != null)
            {
                Button button = mCurrentCatalogGrid.Tag as Button;
                if (button == null)
                {
                    mCatalogProductFilter.Visible = false;
                    return;
                }

                if (button.Selected)
                {
                    // Reparent the overlay to the filter button of the current grid.
                    UIManager.Reparent(mCatalogProductFilter, button, true);
                    mCatalogProductFilter.Visible = true;

                    // force the catalog preview to close
                    this.HideCatalogPreviwPanel();
                }
                else
                {
                    mCatalogProductFilter.Visible = false;
                }
            }
            return;
        }

        /// <summary>
        /// Rebuilds the catalog for the new filter, then swaps the filter button's icon to show
        /// whether a filter is active.
        /// </summary>
        private void CatalogProductFilterChanged()
        {
            mCatalogNeedsARefresh = true;
            RebuildCatalog();

            if (mCurrentCatalogGrid != null)
            {
                Button button = mCurrentCatalogGrid.Tag as Button;
                if (button == null)
                    return;

                // With Filtered true the name becomes "glb_i_cc_product_filter_ac"; otherwise it
                // stays "glb_i_cc_product_filter".
                String resName = "glb_i_cc_" + "product_filter";
                if (mCatalogProductFilter.Filtered)
                    resName += "_ac";

                ResourceKey normalIconKey = ResourceKey.CreatePNGKey(resName, 0);
                
                // Element 1 of the button's MultiDrawable is taken as the icon layer that gets the
                // new image.
                UIImage image = UIManager.LoadUIImage(normalIconKey);
                ((button.Drawable as MultiDrawable)[1] as IconDrawable).Image = image;
            }
        }

        /// <summary>
        /// Sets the shared custom content flag that decides what the grid shows. All fourteen
        /// category buttons mirror it, so switching categories keeps the same filter state, and the
        /// catalog is rebuilt at once.
        /// </summary>
        private void SetCustomContentFilter(bool filter, WindowBase sender)
        {
            // Filter all the buttons at the left. defines what we show on grid
            mbFilter = filter;

            mWallPaintCustomContentButton.Selected = mbFilter;
            mFloorPaintCustomContentButton.Selected = mbFilter;
            mFenceCustomContentButton.Selected = mbFilter;
            mGatesCustomContentButton.Selected = mbFilter;
            mGenericCustomContentButton.Selected = mbFilter;
            mRoofCustomContentButton.Selected = mbFilter;
            mFoundationCustomContentButton.Selected = mbFilter;
            mConstructionCustomContentButton.Selected = mbFilter;
            mGardeningCustomContentButton.Selected = mbFilter;
            mStairsCustomContentButton.Selected = mbFilter;
            mRailingsCustomContentButton.Selected = mbFilter;
            mTerrainPaintCustomContentButton.Selected = mbFilter;
            mPoolObjectsCustomContentButton.Selected = mbFilter;
            mElevatorsCustomContentButton.Selected = mbFilter;

            // refresh
            mCatalogNeedsARefresh = true;
            RebuildCatalog();
        }

        /// <summary>
        /// Railings from the indoor button use the same item state as the catalog railings button.
        /// </summary>
        private void OnIndoorRailingsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetItemState(ItemState.Railing);
        }

        /// <summary>
        /// The stairs page shows the stair/spiral tabs, and the item state follows mStairType, so
        /// returning to the page brings back the last chosen stair kind.
        /// </summary>
        private void OnCatalogStairsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mStairsTabContainer != null)
            {
                if (!mStairsTabContainer.Visible)
                    mStairsTabContainer.Visible = true;
            }

            SetItemState(mStairType == StairType.Stair ? ItemState.Stairs : ItemState.SpiralStairscase);
        }

        /// <summary>
        /// Tab changes are ignored while the stairs catalog window is hidden. Straight stairs use
        /// the Create tool and spiral stairs the Object tool, so each tab resets and then sets its
        /// own state before the grid selection is cleared.
        /// </summary>
        private void OnStairsTabSelect(TabControl oldTab, TabControl newTab)
        {
            if (mStairsCatalogWindow == null || !mStairsCatalogWindow.Visible)
                return;

            switch ((ControlID)newTab.ID)
            {
                case ControlID.StairsTab:
                    mStairType = StairType.Stair;
                    SetItemState(ItemState.Stairs);
                    ResetToolState(ToolState.Create);
                    SetToolState(ToolState.Create);
                    break;
                case ControlID.StairsSpiralTab:
                    mStairType = StairType.SpiralStair;
                    SetItemState(ItemState.SpiralStairscase);
                    ResetToolState(ToolState.Object);
                    SetToolState(ToolState.Object);
                    break;
            }

            if (mCurrCatalogGrid != null)
                mCurrCatalogGrid.SelectedItem = -1;
        }

        /// <summary>
        /// Selects the tab for a stair type without touching the tool state. mStairType changes
        /// only when the matching tab exists; an unlisted type leaves tabId at 0 and returns.
        /// </summary>
        private void SelectStairCreateTab(StairType type)
        {
            if (mStairsCatalogWindow == null)
                return;

            uint tabId = 0;

            switch (type)
            {
                case StairType.Stair:
                    tabId = (uint)ControlID.StairsTab;
                    break;

                case StairType.SpiralStair:
                    tabId = (uint)ControlID.StairsSpiralTab;
                    break;
            }

            if (tabId == 0)
                return;

            TabControl theTab = this.GetTabByID(mStairsTabContainer, tabId);

            if (theTab == null)
                return;

            mStairType = type;

            this.mStairsTabContainer.SelectTab(theTab);
        }

        /// <summary>
        /// Railings and elevators have no stair kinds, so the stair/spiral tabs are hidden;
        /// OnCatalogElevatorsClick does the same.
        /// </summary>
        private void OnCatalogRailingsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mStairsTabContainer != null)
            {
                if (mStairsTabContainer.Visible)
                    mStairsTabContainer.Visible = false;
            }

            SetItemState(ItemState.Railing);
        }

        private void OnCatalogElevatorsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mStairsTabContainer != null)
            {
                if (mStairsTabContainer.Visible)
                    mStairsTabContainer.Visible = false;
            }

            SetItemState(ItemState.Elevators);
        }
        /// <summary>
        /// The On radio button sends 1 and any other sender sends 0. The build event code is cast
        /// to a tool input ID for the engine.
        /// </summary>
        private void OnAutoRailingsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button button = sender as Button;
            if (button == null)
                return;

            // toggle railing auto state
            UserToolUtils.ToolInputGeneric((UserToolUtils.ToolInputID)(BuildBuyEvent.EventCodes.EnableRailingAutoSet),
                0.0f,
                0.0f,
                (button.ID == (uint)ControlID.AutoRailingsOnRadioButton ? 1 : 0),
                0);
            
        }

        /// <summary>
        /// The numeric caption mirrors the slider before the width is sent to the engine as a
        /// float.
        /// </summary>
        private void OnStairWidthSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
        {
            Slider slider = sender as Slider;
            if (slider == null)
                return;

            if (mStairWidthNumeric != null)
                mStairWidthNumeric.Caption = slider.Value.ToString();

            UserToolUtils.ToolInputGeneric(
                (UserToolUtils.ToolInputID)BuildBuyEvent.EventCodes.AdjustStairWidth,
                (float)slider.Value,
                0.0f,
                0,
                0);

        }

        private void OnRoofPitchSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
        {
            Slider slider = sender as Slider;
            if (slider == null)
                return;

            // The slider value is converted to uint for the world's roof slope angle.
            World.SetRoofSlopeAngle((uint)slider.Value);
        }

        /// <summary>
        /// The pagoda curve slider is enabled in two cases: the auto-roof product is a pagoda roof
        /// while roof changes are allowed, or the world already holds pagoda roofs. The second case
        /// keeps the curve editable for existing roofs.
        /// </summary>
        private void UpdatePagodaSlider()
        {
            bool bEnablePagodaSlider = false;

            if (this.mAutoRoofProduct != null && this.mAutoRoofProduct.IsPagodaRoof && mbRoofChangesAllowed)
            {
                bEnablePagodaSlider = true;
            }
            if (bEnablePagodaSlider == false && World.HasPagodaRoofs())
            {
                bEnablePagodaSlider = true;
            }

            this.mRoofPagodaCurveSlider.Enabled = bEnablePagodaSlider;
        }

        private void OnRoofPagodaCurveChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
        {
            Slider slider = sender as Slider;
            if (slider == null)
                return;

            // The slider value is passed as an unsigned curve choice index.
            World.SetPagodaRoofCurveChoice((uint)slider.Value);
        }

        /// <summary>
        /// The tooltip is chosen when focus arrives, so it reflects whether any roof currently in
        /// the world cannot have its slope changed.
        /// </summary>
        private void OnRoofPitchSliderFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.FocusAcquired)
            {
                if (World.HasRoofsWhoseSlopesCannotBeChanged() == true)
                    sender.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Build/Roof:RoofCannotBeScaled", new object[0]);
                else
                    sender.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Build/Roof:RoofPitchSlider", new object[0]);
            }
        }

        private void OnRoofRemoveRoofsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // With every roof on the lot removed the pitch tool has nothing to act on, so its
            // button is disabled and an active pitch tool falls back to Hand.
            World.RemoveAllRoofs(sLotId);
            mRoofPitchButton.Enabled = false;
            if (mToolState == ToolState.RoofPitchTool)
                SetToolState(ToolState.Hand);
        }

        /// <summary>
        /// The On and Off buttons set the flag; any other sender keeps the current value but still
        /// pushes it to the build model.
        /// </summary>
        private void OnRoofAutoroofClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (sender == mAutoRoofOnButton)
                mbAutoRoofActive = true;
            else if (sender == mAutoRoofOffButton)
                mbAutoRoofActive = false;

            mBuildModel.SetAutoroofActive(mbAutoRoofActive, mAutoRoofProduct);

            // The catalog's tool is switched between AutoRoof and Roof only when it is already one
            // of them; other tools are left alone.
            if ((mToolAssociatedWithCatalog == ToolMessageID.AutoRoof) || (mToolAssociatedWithCatalog == ToolMessageID.Roof))
            {
                if (mbAutoRoofActive == true)
                    mToolAssociatedWithCatalog = ToolMessageID.AutoRoof;
                else
                    mToolAssociatedWithCatalog = ToolMessageID.Roof;
            }

            // update the roof pitch/autoroof functionality
            this.UpdatePagodaRoofsCatalog();
        }

        private void OnRoofPitchClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetToolState(ToolState.RoofPitchTool);
        }

        private void OnTerrainRaiseClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetToolState(ToolState.Raise);
        }

        private void OnTerrainLowerClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetToolState(ToolState.Lower);
        }

        private void OnTerrainWaterClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetToolState(ToolState.Water);
        }

        private void OnTerrainSoftenTerrainClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetToolState(ToolState.Smoothen);
        }

        /// <summary>
        /// Flatten is entered and left at once, so the previous tool stays active afterward; any
        /// effect of Flatten comes from the SetToolState transition itself.
        /// </summary>
        private void OnTerrainFlattenLotClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            ToolState prevState = mToolState;
            SetToolState(ToolState.Flatten);
            SetToolState(prevState);
        }

        private void OnTerrainLevelClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetToolState(ToolState.Level);
        }

        private void OnTerrainPaintClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Terrain paint goes through ResetToolState, as the other paint paths here do, rather
            // than SetToolState.
            ResetToolState(ToolState.Paint);
        }

        private void OnTerrainEraseClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetToolState(ToolState.Erase);
        }

        /// <summary>
        /// Level shows the background without brush tools and every other state shows the one with
        /// tools. The brushes window is then resized to the shown panel's width while keeping its
        /// position and height.
        /// </summary>
        private void UpdateTerrainToolsPanel(ToolState toolState)
        {
            ControlID idToShow = ControlID.TerrainBrushesShowToolsBackground;
            ControlID idToHide = ControlID.TerrainBrushesNoToolsBackground;

            if (toolState == ToolState.Level)
            {
                idToShow = ControlID.TerrainBrushesNoToolsBackground;
                idToHide = ControlID.TerrainBrushesShowToolsBackground;
            }

            WindowBase panelToShow = this.mTerrainBrushesWindow.GetChildByID((uint)idToShow, false);
            WindowBase panelToHide = this.mTerrainBrushesWindow.GetChildByID((uint)idToHide, false);

            panelToShow.Visible = true;
            panelToHide.Visible = false;

            Rect pos = this.mTerrainBrushesWindow.Area;
            pos.Width = panelToShow.Area.Width;
            this.mTerrainBrushesWindow.Area = pos;
        }

        private void OnPoolSelectButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The two PoolObjects button IDs select ItemState.Pool. Every other sender selects
            // ItemState.PoolObjects, using the same keep-generic-tool pattern as the gates page.
            if ((sender.ID == (uint)ControlID.PoolButtonPoolObjects) ||
                (sender.ID == (uint)ControlID.PoolButtonPoolObjectsOverlay))
            {
                SetItemState(ItemState.Pool);
            }
            else
            {
                ToolState oldState = mToolState;

                if (!IsGenericToolState(oldState))
                    oldState = ToolState.Hand;

                SetItemState(ItemState.PoolObjects);
                SetToolState(oldState);

                if (mCurrCatalogGrid != null)
                    mCurrCatalogGrid.SelectedItem = -1;
            }
        }

        /// <summary>
        /// Run as a simulator task from OnTriggerDown rather than opened directly in the input
        /// handler.
        /// </summary>
        private static void InGameStoreTask()
        {
            InGameBrowser.Show("IGS/Ui/Caption/InGameStore:Title");
        }

        /// <summary>
        /// Routes keyboard triggers. The first switch runs only while design mode is neither
        /// starting nor active, so live mode, the store and the tool shortcuts are blocked there.
        /// The second switch handles grid, day/night, recording and snapshot triggers in every
        /// case. Each tool shortcut plays the button sound and calls the same click handler a mouse
        /// click would.
        /// </summary>
        private void OnTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
        {
            UITrigger t = (UITrigger)eventArgs.TriggerCode;

            if (!BBCompositorManager.DesignModeStarting && !BBCompositorManager.DesignModeActive)
            {
                switch (t)
                {

                    case UITrigger.GotoLiveMode:
                        {
                            // From game entry with the top-down camera active, the live-mode
                            // trigger is ignored and build mode stays open.
                            if (mBuildModel.FromGameEntry)
                            {
                                CameraControllerType currController = CameraController.GetControllerType();

                                if (currController == CameraControllerType.TopdownCam)
                                    break;
                            }

                            mBuildModel.ExitBuildMode();
                            break;
                        }
                    case UITrigger.GotoInGameStore:
                        // With the in-game browser disabled the store trigger does nothing.
                        if (!InGameBrowser.Enable)
                            break;

                        Simulator.AddObject(new OneShotFunctionTask(InGameStoreTask));
                        break;
                    case UITrigger.DesignTool:
                        Audio.StartSound("ui_primary_button");
                        OnDesignClick(sender, new UIButtonClickEventArgs());
                        break;
                    case UITrigger.EyedropperTool:
                        Audio.StartSound("ui_primary_button");
                        OnEyeDropperClick(sender, new UIButtonClickEventArgs());
                        break;
                    case UITrigger.HandTool:
                        Audio.StartSound("ui_primary_button");
                        OnHandClick(sender, new UIButtonClickEventArgs());
                        break;
                    case UITrigger.SledgeTool:
                        Audio.StartSound("ui_primary_button");
                        OnSellClick(sender, new UIButtonClickEventArgs());
                        break;
                }
            }

            switch (t)
            {
                case UITrigger.GridToggle:
                    // No real click reached the button, so its Selected flag is flipped here
                    // before the handler runs; OnDayNightToggleClick is driven the same way.
                    mCatalogIndoorGridButton.Selected = !mCatalogIndoorGridButton.Selected;
                    OnIndoorGridToggleClick(sender, new UIButtonClickEventArgs());
                    break;
                case UITrigger.DayNightToggle:
                    mCatalogDayNightButton.Selected = !mCatalogDayNightButton.Selected;
                    OnDayNightToggleClick(sender, new UIButtonClickEventArgs());
                    break;
                case UITrigger.ToggleVideoRecorder:
                    Audio.StartSound("ui_primary_button");
                    // The trigger toggles recording: it stops while recording and starts in any
                    // other status.
                    VideoRecording.Status currentStatus = VideoRecording.VideoRecorder.Status;
                    if (currentStatus == VideoRecording.Status.Recording)
                        UIUtils.StopVideoRecorder();
                    else
                        UIUtils.StartVideoRecorder();
                    break;
                case UITrigger.TakeSnapshot:
                    Audio.StartSound("ui_camera_photo");
                    // The file name is set before the flash and capture.
                    VideoRecording.VideoRecorder.SnapshotFileName = "Screenshot";
                    CameraFlash.Flash();
                    VideoRecording.VideoRecorder.TakeSnapshot();
                    break;

                // This trigger is taken with no action in build mode.
                case UITrigger.TopDownCamToggle:
                    break;
            }
        }

        /// <summary>
        /// If the scene window loses focus while a terrain sculpt or paint tool is active, mouse
        /// capture and focus are taken back so a drag that leaves the window keeps working. A
        /// mouse-up handler is attached to release the capture later.
        /// </summary>
        private void OnSceneWindowFocusChange(WindowBase sender, UIFocusChangeEventArgs args)
        {
            if (!args.FocusAcquired)
            {
                if (UserToolUtils.TerrainSculptToolActive() || UserToolUtils.TerrainPaintToolActive())
                {
                    SceneMgrWindow sceneWin = UIManager.GetSceneWindow();

                    UIManager.SetCaptureTarget(InputContext.kICMouse, sceneWin);
                    UIManager.SetFocus(InputContext.kICMouse, sceneWin);

                    sceneWin.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnSceneWindowTerrainToolMouseUp);
                }
            }
        }

        /// <summary>
        /// Only a left-button release ends the drag; other buttons leave the capture in place.
        /// Removing a newly created delegate works because C# delegate equality compares the target
        /// and the method.
        /// </summary>
        private void OnSceneWindowTerrainToolMouseUp(WindowBase sender, UIMouseEventArgs args)
        {
            if (args.MouseKey == MouseKeys.kMouseLeft)
            {
                SceneMgrWindow sceneWin = UIManager.GetSceneWindow();
                UIManager.ReleaseCapture(InputContext.kICMouse, sceneWin);
                sceneWin.MouseUp -= new UIEventHandler<UIMouseEventArgs>(OnSceneWindowTerrainToolMouseUp);
            }
        }

        /// <summary>
        /// Undo has three cases. With a design tool active, the compositor undoes. With an object
        /// held in the hand tool, the tool is cancelled instead of undoing. Otherwise an
        /// UndoRequest goes to the user tool with an empty resource key. The event is marked
        /// handled in all cases; OnRedoClick mirrors this with Redo.
        /// </summary>
        private void OnUndoClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (Sims3.UI.CAS.CASCompositorController.Instance.DesignModeToolActive)
                Sims3.UI.CAS.CASCompositorController.Instance.Undo();
            else if (World.HandToolGetObjectHeld() != ObjectGuid.InvalidObjectGuid)
            {
                CancelCurrentTool();
            }
            else
                UserToolUtils.UserToolGeneric((uint)UserToolMessage.UndoRequest, new ResourceKey(0, 0, 0));

            eventArgs.Handled = true;
        }

        private void OnRedoClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (Sims3.UI.CAS.CASCompositorController.Instance.DesignModeToolActive)
                Sims3.UI.CAS.CASCompositorController.Instance.Redo();
            else if (World.HandToolGetObjectHeld() != ObjectGuid.InvalidObjectGuid)
            {
                CancelCurrentTool();
            }
            else
                UserToolUtils.UserToolGeneric((uint)UserToolMessage.RedoRequest, new ResourceKey(0, 0, 0));

            eventArgs.Handled = true;
        }

        private void OnHandClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Once nothing is selected there is nothing to delete, so the delete-from-collection
            // button is disabled along with clearing the selection.
            if (mCurrCatalogGrid != null) { mCurrCatalogGrid.SelectedItem = -1; mDeleteItemFromCollectionButton.Enabled = false; }

            SetToolState(BuildController.ToolState.Hand);
        }

        private void OnSellClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetToolState(BuildController.ToolState.SledgeHammer);
        }

        /// <summary>
        /// The tutorial trigger and the build model's notice come before the tool state changes to
        /// Design.
        /// </summary>
        private void OnDesignClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.ClickingOnTextureCompositor);
            Responder.Instance.BuildModel.OnEnteredDesignMode();
            SetToolState(BuildController.ToolState.Design);
        }

        private void OnEyeDropperClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetToolState(BuildController.ToolState.Eyedropper);
        }

        /// <summary>
        /// Each overlay button keeps a hidden radio button in its Tag, and selecting that radio
        /// button keeps the radio group's choice in step with the overlay. Senders without a Tag
        /// are ignored.
        /// </summary>
        private void SetOverlayToRadioState(WindowBase sender)
        {
            // Check the selected state on the hidden radio button
            Button senderButton = sender as Button;
            if (senderButton != null && senderButton.Tag != null)
            {
                Button tagButton = senderButton.Tag as Button;
                tagButton.Selected = true;
            }
        }

        /// <summary>
        /// Circle brushes use radii 1.0, 2.5 and 5.0 and square brushes 1.0, 2.0 and 3.0.
        /// mbChangeBrush is raised only while painting, and re-applying mBrushSizeSelectorState
        /// lets the active tool pick up the new size; the other five brush handlers follow the same
        /// steps.
        /// </summary>
        private void OnTerrainSmallCircleClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetOverlayToRadioState(sender);
            mTerrainBrushRadius = 1.0f;
            mSquareBrush = false;
            if (mToolState == ToolState.Paint)
                mbChangeBrush = true;
            ResetToolState(mBrushSizeSelectorState);
        }

        private void OnTerrainMediumCircleClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetOverlayToRadioState(sender);
            mTerrainBrushRadius = 2.5f;
            mSquareBrush = false;
            if (mToolState == ToolState.Paint)
                mbChangeBrush = true;
            ResetToolState(mBrushSizeSelectorState);
        }

        private void OnTerrainLargeCircleClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetOverlayToRadioState(sender);
            mTerrainBrushRadius = 5.0f;
            mSquareBrush = false;
            if (mToolState == ToolState.Paint)
                mbChangeBrush = true;
            ResetToolState(mBrushSizeSelectorState);
        }

        private void OnTerrainSmallSquareClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetOverlayToRadioState(sender);
            mTerrainBrushRadius = 1.0f;
            mSquareBrush = true;
            if (mToolState == ToolState.Paint)
                mbChangeBrush = true;
            ResetToolState(mBrushSizeSelectorState);
        }

        private void OnTerrainMediumSquareClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetOverlayToRadioState(sender);
            mTerrainBrushRadius = 2.0f;
            mSquareBrush = true;
            if (mToolState == ToolState.Paint)
                mbChangeBrush = true;
            ResetToolState(mBrushSizeSelectorState);
        }

        private void OnTerrainLargeSquareClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetOverlayToRadioState(sender);
            mTerrainBrushRadius = 3.0f;
            mSquareBrush = true;
            if (mToolState == ToolState.Paint)
                mbChangeBrush = true;
            ResetToolState(mBrushSizeSelectorState);
        }

        /// <summary>
        /// The slider's 0 to 100 range becomes a 0 to 1 fraction of kMaxBrushSoftness; a value of
        /// 50 gives half the maximum. The result is stored, sent to the engine, and copied to the
        /// other softness slider.
        /// </summary>
        private void OnBrushSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
        {
            Slider s = (sender as Slider);
            if (s == null)
                return;

            float state = s.Value / 100.0f;

            float softValue = kMaxBrushSoftness * state;

            mTerrainBrushSoftness = softValue;

            UserToolUtils.ToolInputGeneric(UserToolUtils.ToolInputID.SetSoftness, softValue, 0f, 0, 0);

            // Propagate to other sliders
            for (uint id = 0; id < 2; id++)
            {
                Slider otherSlider = GetChildByID(50032u + id, true) as Slider;
                if (otherSlider != null && otherSlider != s)
                    otherSlider.Value = s.Value;
            }

            SetupBrushSoftness();
        }

        /// <summary>
        /// Reflects the softness on the brush overlay buttons using the first softness slider. The
        /// inner buttons get more opaque and the outer hit area shrinks as softness rises. If the
        /// slider is missing, nothing is updated.
        /// </summary>
        private void SetupBrushSoftness()
        {
            Slider s = GetChildByID(50032u, true) as Slider;

            if (s == null)
                return;

            float state = s.Value / 100.0f;
            // Alpha runs from 63 at state 0 to 255 at state 1; state 0.5 gives 159. The low 24
            // bits are all set and alpha is shifted above them by CATALOG_POOL_BUTTON_WIDTH.
            uint alpha = (uint)(63f + 192f * state);
            Color innerBrushColor = new Color(alpha << CATALOG_POOL_BUTTON_WIDTH | 0x00FFFFFFu);

            for (uint i = 0; i < numTerrainBrushes; i++)
            {
                // Set inner shading for soft brush overlay
                BuildController.ControlID innerID = (BuildController.ControlID)(BuildController.ControlID.TerrainBrushesOverlayCycleColorButtons + i);
                Button innerButton = GetChildByID((uint)innerID, true) as Button;
                if (innerButton != null)
                {
                    innerButton.ShadeColor = innerBrushColor;
                }

                // Shrink the judgement area of the outer rim for soft brush overlay
                BuildController.ControlID judgementID = (BuildController.ControlID)(BuildController.ControlID.TerrainBrushesOverlayItemsOnly + i);
                Button judgementButton = GetChildByID((uint)judgementID, true) as Button;
                if (judgementButton != null)
                {
                    // For width w the edge is 0.1w + 0.8w(1 - state) and the inset is half of what
                    // remains. At w 40 and state 0 the edge is 36 and the inset 2; at state 0.5
                    // the edge is 20 and the inset 10.
                    float width = innerButton.Area.Width;
                    float displacement = width * 0.1f;

                    float edgeSize = displacement + width * 0.8f * (1 - state);
                    float inset = (width - edgeSize) / 2;

                    Vector2 outerInset = new Vector2(inset, inset);

                    judgementButton.Area = new Rect(innerButton.Area.TopLeft + outerInset, innerButton.Area.BottomRight - outerInset);
                }
            }
        }

        private void OnSledgeHammerClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The sledgehammer button resets the tool state, while OnSellClick and the sledge
            // trigger only set it.
            ResetToolState(ToolState.SledgeHammer);
        }
    }
}
