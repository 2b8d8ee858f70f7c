/*
 * Routes the Build mode tool-selection puck clicks and handles the collection, wall, wall-paint,
 * roof, foundation, basement and floor-paint catalog tabs of BuildController. A puck click usually
 * writes a filter or sub-mode field (mConstructionFilter, mGardeningFilter, mWallToolState,
 * mFenceCreateType, mbEnteredThroughFountain) and then calls SetItemState, followed by
 * ShowMiddlePuck. The collection handlers read the selected IBBCollectionData from the tags of
 * mCollectionGrid items and open edit, organize or delete-confirm dialogs. Their callbacks refresh
 * the view through PopulateCollectionGrid or RebuildCatalog. The tab handlers map a tab control ID
 * to an enum field and then reset or set the tool state so the active tool reflects the new
 * choice.
 */
using System;
using System.Collections.Generic;
using Sims3.UI.Hud;
using Sims3.UI.Controller;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.BuildBuy;

namespace Sims3.UI
{
    public partial class BuildController : Window, ITooltippable
    {
        /// <summary>
        /// Picks the item state for the clicked puck by its control ID. Several tabs share one item
        /// state and differ only in a filter field: Construction serves rooms, vehicles, columns,
        /// windows and doors, and Gardening serves add-ons, trees, flowers and plants. Those cases
        /// clear update, so the block after the switch clears the grid selection, disables the
        /// remove-from-collection button and restores the tool state captured before the click. For
        /// an ID that matches no case, only mbUseBackButton is changed.
        /// </summary>
        private void OnToolSelectionPuckButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Left true for tabs that open their own item state. Filter-only tabs set it false so
            // the cleanup after the switch runs.
            bool update = true;
            // Captured before any SetItemState or SetToolState call so the filter-only cases can
            // put it back at the end.
            ToolState previousToolState = mToolState;
            // Set true on every click. Only the collection case turns it off again below.
            mbUseBackButton = true;
            switch(sender.ID)
            {
                case (uint)ControlID.CatalogToolPuckConstructionTab:
                    // The filter is assigned before SetItemState, so the Construction state
                    // already sees ROOM when it is entered.
                    mConstructionFilter = BuildBuyProduct.eBuildCategory.ROOM;
                    SetItemState(ItemState.Construction);
                    ShowMiddlePuck(true);
                    update = false;
                    break;
                case (uint)ControlID.CatalogToolPuckGardeningTab:
                    // The gardening tabs all enter ItemState.Gardening. Only the category written
                    // to mGardeningFilter beforehand tells them apart.
                    mGardeningFilter = BuildBuyProduct.eBuildCategory.ADD_ON_FLOOR;
                    SetItemState(ItemState.Gardening);
                    ShowMiddlePuck(true);
                    update = false;
                    break;
                case (uint)ControlID.CatalogToolPuckWallTab:
                    // The wall tool mode is reset to plain Wall before the state change, so the
                    // wall tab always reopens in Wall mode rather than a leftover Room or Diagonal
                    // mode.
                    mWallToolState = WallToolState.Wall;
                    SetItemState(ItemState.Wall);
                    ShowMiddlePuck(true);
                    break;
                case (uint)ControlID.CatalogToolPuckWallPaintTab:
                    // Syncs the panel and room toggle buttons with the remembered paint mode so
                    // the panel shows the last choice. Either button may be null and is then
                    // skipped.
                    if (mWallPaintPanelButton != null)
                    {
                        mWallPaintPanelButton.Selected = mWallPaintToolState == WallToolState.Panel;
                    }
                    if (mWallPaintRoomButton != null)
                    {
                        mWallPaintRoomButton.Selected = mWallPaintToolState == WallToolState.Room;
                    }
                    // Uses the no-update variant of the item state change and then sets the Paint
                    // tool explicitly. The roof pattern case below uses the same pairing.
                    SetItemStateNoUpdateTools(ItemState.WallPaint);
                    SetToolState(ToolState.Paint);
                    ShowMiddlePuck(true);
                    break;
                case (uint)ControlID.CatalogToolPuckFoundationTab:
                    SetItemState(ItemState.Foundation);
                    ShowMiddlePuck(true);
                    break;
                case (uint)ControlID.CatalogToolPuckBasementTab:
                    SetItemState(ItemState.Basement);
                    ShowMiddlePuck(true);
                    break;
                case (uint)ControlID.CatalogToolPuckVehiclesTab:
                    // Vehicles reuse the Construction item state. The only difference from the
                    // construction tab is the VEHICLE filter written first.
                    mConstructionFilter = BuildBuyProduct.eBuildCategory.VEHICLE;
                    SetItemState(ItemState.Construction);
                    ShowMiddlePuck(true);
                    update = false;
                    break;
                case (uint)ControlID.CatalogToolPuckRabbitHoleTab:
                    // On a resort lot, tab 0x3505 is shown and 0x3501 hidden. Otherwise the
                    // reverse applies.
                    if (mBuildModel.IsResort(sLotId))
                    {
                        mGenericCatalogTabContainer.ShowTabByID(0x3505);
                        mGenericCatalogTabContainer.HideTabByID(0x3501);
                    }
                    else
                    {
                        // A RESORT filter left over from a resort lot would point at the tab
                        // hidden just below, so it falls back to COMMUNITY.
                        if (mCommunityFilter == BuildBuyProduct.eBuildCategory.RESORT)
                        {
                            mCommunityFilter = BuildBuyProduct.eBuildCategory.COMMUNITY;
                        }
                        mGenericCatalogTabContainer.HideTabByID(0x3505);
                        mGenericCatalogTabContainer.ShowTabByID(0x3501);
                    }
                    // The generic tab container is made visible here. The collection case hides it
                    // again.
                    mGenericCatalogTabContainer.Visible = true;
                    SetItemState(ItemState.RabbitHole);
                    ShowMiddlePuck(true);
                    update = false;
                    break;
                case (uint)ControlID.CatalogToolPuckColumnTab:
                    Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.Columns);
                    mConstructionFilter = BuildBuyProduct.eBuildCategory.COLUMNS;
                    SetItemState(ItemState.Construction);
                    // After the Construction state is entered with the COLUMNS filter, the panel
                    // layout is refreshed. Because update is false, the Hand tool chosen below is
                    // followed by the restore of previousToolState after the switch.
                    UpdateConstructionPanelLayout();
                    ShowMiddlePuck(true);
                    SetToolState(ToolState.Hand);
                    update = false;
                    break;
                case (uint)ControlID.CatalogToolPuckStairsTab:
                    // The stairs tab container is made visible only if it exists and is hidden.
                    if ((mStairsTabContainer != null) && !mStairsTabContainer.Visible)
                    {
                        mStairsTabContainer.Visible = true;
                    }
                    // Reopens whichever of stairs or spiral stairs was last chosen.
                    SetItemState(mStairType == StairType.Stair ? ItemState.Stairs : ItemState.SpiralStairscase);
                    ShowMiddlePuck(true);
                    break;
                case (uint)ControlID.CatalogToolPuckRoofTab:
                    Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.RoofToolChosen);
                    // A roof left on the Pattern type reopens with the Paint tool, mirroring the
                    // wall-paint case. Other roof types take the plain SetItemState path.
                    if (mRoofType == RoofType.Pattern)
                    {
                        SetItemStateNoUpdateTools(ItemState.Roof);
                        SetToolState(ToolState.Paint);
                    }
                    else
                    {
                        SetItemState(ItemState.Roof);
                    }
                    ShowMiddlePuck(true);
                    break;
                case (uint)ControlID.CatalogToolPuckGardeningTreesTab:
                    mGardeningFilter = BuildBuyProduct.eBuildCategory.TERRAIN_TREE;
                    SetItemState(ItemState.Gardening);
                    ShowMiddlePuck(true);
                    update = false;
                    break;
                case (uint)ControlID.CatalogToolPuckGroundCover:
                    Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.TerrainPanelChosen);
                    // Resets the ground cover selection index to 0 each time this tab is entered,
                    // before the item state change reads it.
                    mLastGroundCoverProductIndex = 0;
                    SetItemState(ItemState.GroundCover);
                    ShowMiddlePuck(true);
                    break;
                case (uint)ControlID.CatalogToolPuckGardeningFlowersTab:
                    mGardeningFilter = BuildBuyProduct.eBuildCategory.TERRAIN_FLOWER;
                    SetItemState(ItemState.Gardening);
                    ShowMiddlePuck(true);
                    update = false;
                    break;
                case (uint)ControlID.CatalogToolPuckTerrainTab:
                    Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.TerrainPanelChosen);
                    SetItemState(ItemState.Land);
                    ShowMiddlePuck(true);
                    // Clears the terrain edit buttons and then calls the water handler directly
                    // with null event args. It also marks the water button selected, so the panel
                    // opens with water active when that button exists.
                    DeselectAllTerrainEditButtons();
                    GetChildByID(612, true);
                    if (mTerrainWaterButton != null)
                    {
                        OnTerrainWaterClick(mTerrainWaterButton, null);
                        mTerrainWaterButton.Selected = true;
                    }
                    break;
                case (uint)ControlID.CatalogToolPuckGardeningPlantsTab:
                    mGardeningFilter = BuildBuyProduct.eBuildCategory.TERRAIN;
                    SetItemState(ItemState.Gardening);
                    ShowMiddlePuck(true);
                    update = false;
                    break;
                case (uint)ControlID.CatalogToolPuckFencesTab:
                    // Fences and gates both enter ItemState.Fence. Gates also set the GATE
                    // construction filter and clear update, so only gates get the cleanup after
                    // the switch.
                    mFenceCreateType = FenceCreateType.Fences;
                    SetItemState(ItemState.Fence);
                    ShowMiddlePuck(true);
                    break;
                case (uint)ControlID.CatalogToolPuckGatesTab:
                    mFenceCreateType = FenceCreateType.Gates;
                    mConstructionFilter = BuildBuyProduct.eBuildCategory.GATE;
                    SetItemState(ItemState.Fence);
                    ShowMiddlePuck(true);
                    update = false;
                    break;
                case (uint)ControlID.CatalogToolPuckTerrainTabTerrainTab:
                    Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.TerrainPanelChosen);
                    SetItemState(ItemState.Land);
                    ShowMiddlePuck(true);
                    // Same entry as the terrain tab above, except the raise handler is invoked and
                    // selected instead of the water handler.
                    DeselectAllTerrainEditButtons();
                    if (mTerrainRaiseButton != null)
                    {
                        OnTerrainRaiseClick(mTerrainRaiseButton, null);
                        mTerrainRaiseButton.Selected = true;
                    }
                    break;
                case (uint)ControlID.CatalogToolPuckFloorTab:
                    SetItemState(ItemState.Floor);
                    ShowMiddlePuck(true);
                    break;
                case (uint)ControlID.CatalogToolPuckDecksTab:
                    // Decks and pools share ItemState.Pool. This flag, set before the state
                    // change, is the only thing that distinguishes them.
                    mbEnteredThroughFountain = true;
                    SetItemState(ItemState.Pool);
                    ShowMiddlePuck(true);
                    break;
                case (uint)ControlID.CatalogToolPuckPoolTab:
                    mbEnteredThroughFountain = false;
                    SetItemState(ItemState.Pool);
                    ShowMiddlePuck(true);
                    break;
                case (uint)ControlID.CatalogToolPuckWindowsTab:
                    mConstructionFilter = BuildBuyProduct.eBuildCategory.WINDOWS;
                    SetItemState(ItemState.Construction);
                    ShowMiddlePuck(true);
                    update = false;
                    break;
                case (uint)ControlID.CatalogToolPuckDoorsTab:
                    mConstructionFilter = BuildBuyProduct.eBuildCategory.DOORS;
                    SetItemState(ItemState.Construction);
                    ShowMiddlePuck(true);
                    update = false;
                    break;
                case (uint)ControlID.CatalogToolPuckHalfWallTab:
                    // Unlike the wall tab, mWallToolState is assigned after SetItemState here, so
                    // the state change still sees the previous wall tool mode.
                    SetItemState(ItemState.HalfWall);
                    mWallToolState = WallToolState.HalfWall;
                    ShowMiddlePuck(true);
                    break;
                case (uint)ControlID.CatalogCollectionTab:
                    // Tab 0x3505 follows the resort check as in the rabbit-hole case, but tab
                    // 0x3501 is left untouched. The generic container is then hidden, and this is
                    // the one case that disables the back button.
                    if (mBuildModel.IsResort(sLotId))
                    {
                        mGenericCatalogTabContainer.ShowTabByID(0x3505);
                    }
                    else
                    {
                        mGenericCatalogTabContainer.HideTabByID(0x3505);
                    }
                    mGenericCatalogTabContainer.Visible = false;
                    mbUseBackButton = false;
                    SetItemState(ItemState.Collections);
                    ShowMiddlePuck(true);
                    update = false;
                    break;
            }

            if (!update)
            {
                // Cleanup for filter-only tabs: the grid selection is cleared with -1 and the
                // remove-from-collection button is disabled. The tool state captured at entry is
                // restored, undoing any tool change made during the switch.
                mCurrCatalogGrid.SelectedItem = -1;
                mDeleteItemFromCollectionButton.Enabled = false;
                SetToolState(previousToolState);
            }
        }

        /// <summary>
        /// Stores the id on the static controller and then looks up its position in the collection
        /// list. The lookup uses MatchCollectionId, which reads that stored id. If the id is found,
        /// the collection tab is re-entered through the puck handler with null event args. If no
        /// entry matches, CollectionIndex is left at -1 and the tab is not re-entered.
        /// </summary>
        public void EditCollectionEnded(ulong collectionId)
        {
            sController.CollectionId = collectionId;
            // Must follow the CollectionId assignment, because the predicate compares against
            // sController.CollectionId. FindIndex returns the first matching position, or -1 when
            // none matches. For example, with ids [5, 9, 9] and CollectionId 9 the result is 1.
            sController.CollectionIndex = sController.mBuildModel.CollectionInfo.CollectionData.FindIndex(new Predicate<IBBCollectionData>(MatchCollectionId));
            // The button lookup searches child windows recursively. The puck handler only reads
            // its ID.
            Button puckOptionsShapes = GetChildByID((uint)ControlID.CatalogCollectionTab, true) as Button;
            if (sController.CollectionIndex != -1)
            {
                sController.OnToolSelectionPuckButtonClick(puckOptionsShapes, null);
            }
        }

        /// <summary>
        /// Static predicate for FindIndex. It takes no captured state and compares each entry
        /// against sController.CollectionId.
        /// </summary>
        private static bool MatchCollectionId(IBBCollectionData collData)
        {
            return collData.CollectionId == sController.CollectionId;
        }

        private void OnCollectionClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button puckOptionsShapes = GetChildByID((uint)ControlID.CatalogCollectionTab, true) as Button;
            // The collection mode flag is set before dispatching so the collection tab is entered
            // with it already on.
            sCollectionMode = true;
            sController.OnToolSelectionPuckButtonClick(puckOptionsShapes, null);
        }

        public void UserToolUtils_OnCollectionChanged()
        {
            // Any collection change reported from outside rebuilds the collection grid from
            // scratch.
            PopulateCollectionGrid();
        }

        private void OnEditSingleCollectionAccepted(ulong collectionId)
        {
            // Used as the accept callback of both dialogs. The collection id is ignored, and the
            // whole grid is repopulated.
            PopulateCollectionGrid();
        }

        private void OnCollectionGridItemClick(WindowBase sender, ItemGridCellClickEvent itemClicked)
        {
            // Acts only on a left click with a selection inside the item range. SelectedItem is -1
            // when nothing is selected, which fails the lower bound.
            if (itemClicked.mButton == MouseKeys.kMouseLeft && (mCollectionGrid.SelectedItem >= 0 && mCollectionGrid.SelectedItem < mCollectionGrid.Items.Count))
            {
                ItemGridCellItem item = mCollectionGrid.Items[mCollectionGrid.SelectedItem];
                // Grid items carry their IBBCollectionData in mTag, and the edit, delete and
                // organize handlers read it the same way.
                IBBCollectionData collectionData = item.mTag as IBBCollectionData;
                // Re-enters the collection tab for the clicked collection. The view then swaps
                // from the background window to the catalog window and enables delete and edit,
                // which need a selection.
                EditCollectionEnded(collectionData.CollectionId);
                mCollectionBackgroundWindow.Visible = false;
                mCollectionCatalogWindow.Visible = true;
                mDeleteCollectionButton.Enabled = true;
                mEditCollectionButton.Enabled = true;
            }
        }

        private void OnOrganizeCollectionsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Passes 0 as the collection id. OnOrganizeCollectionItemsClick passes the selected
            // collection's id instead. Accepting this dialog only repopulates the grid.
            OrganizeCollectionsDialog.Show(new OrganizeCollectionsDialog.EditCallback(OnEditSingleCollectionAccepted), 0uL, true);
        }

        private void OnDeleteCollectionClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Same selection bounds check as the grid click, so the button does nothing without a
            // valid selection.
            if (mCollectionGrid.SelectedItem >= 0 && mCollectionGrid.SelectedItem < mCollectionGrid.Items.Count)
            {
                ItemGridCellItem item = mCollectionGrid.Items[mCollectionGrid.SelectedItem];
                IBBCollectionData collectionData = item.mTag as IBBCollectionData;
                // The confirmation does not run inside the click handler. It is queued as a
                // one-shot simulator object that calls DeleteConfirmTask with the collection data
                // as its parameter.
                Simulator.AddObject(new OneShotFunctionWithParams(new FunctionWithParam(DeleteConfirmTask), collectionData));
            }
        }

        private void DeleteConfirmTask(object arg)
        {
            // The parameter arrives as object. A non-IBBCollectionData argument, or null, makes
            // the task do nothing.
            IBBCollectionData data = arg as IBBCollectionData;
            if (data != null)
            {
                // The dialog title is localized with the collection name as its format argument.
                string localizedText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/BuildBuy/DeleteCollectionDialog:Title", new object[] { data.CollectionName });
                string yes = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Yes", new object[0]);
                string no = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:No", new object[0]);
                // TwoButtonDialog.Show returns the user's choice as a bool. Only a yes leads to
                // the delete.
                if (TwoButtonDialog.Show(localizedText, yes, no))
                {
                    UserToolUtils.DeleteCollection(data.CollectionId, true);
                    // After the delete, no collection is selected. Delete and edit are disabled
                    // and the windows swap back, the reverse of OnCollectionGridItemClick.
                    PopulateCollectionGrid();
                    mDeleteCollectionButton.Enabled = false;
                    mEditCollectionButton.Enabled = false;
                    mCollectionBackgroundWindow.Visible = true;
                    mCollectionCatalogWindow.Visible = false;
                }
            }
        }

        private void OnEditCollectionClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The event is marked handled before the selection check, so a click is consumed even
            // when nothing is selected.
            eventArgs.Handled = true;
            if (mCollectionGrid.SelectedItem >= 0 && mCollectionGrid.SelectedItem < mCollectionGrid.Items.Count)
            {
                ItemGridCellItem item = mCollectionGrid.Items[mCollectionGrid.SelectedItem];
                IBBCollectionData collectionData = item.mTag as IBBCollectionData;
                // Only an accept callback is given. The cancel callback is null, unlike the
                // new-collection path.
                EditCollectionDialog.Show(collectionData.CollectionId, new EditCollectionDialog.EditCallback(OnEditSingleCollectionAccepted), null);
            }
        }

        private void OnNewCollectionClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            // Opens the editor with id 0. On accept the grid is repopulated. On cancel,
            // OnNewSingleCollectionCanceled deletes the collection whose id the dialog passes
            // back.
            EditCollectionDialog.Show(0uL, new EditCollectionDialog.EditCallback(OnEditSingleCollectionAccepted), new EditCollectionDialog.EditCallback(OnNewSingleCollectionCanceled));
        }

        private void OnNewSingleCollectionCanceled(ulong collectionId)
        {
            // Deletes with false as the second argument, whereas DeleteConfirmTask passes true.
            // The grid is repopulated afterwards.
            UserToolUtils.DeleteCollection(collectionId, false);
            PopulateCollectionGrid();
        }

        private void OnOrganizeCollectionItemsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mCollectionGrid.SelectedItem >= 0 && mCollectionGrid.SelectedItem < mCollectionGrid.Items.Count)
            {
                ItemGridCellItem item = mCollectionGrid.Items[mCollectionGrid.SelectedItem];
                IBBCollectionData collectionData = item.mTag as IBBCollectionData;
                // Opens the organizer scoped to the selected collection's id. Its accept callback
                // rebuilds the catalog rather than the collection grid.
                OrganizeCollectionsDialog.Show(new OrganizeCollectionsDialog.EditCallback(OnOrganizeCollectionItemsAccepted), collectionData.CollectionId, true);
            }
        }

        private void OnOrganizeCollectionItemsAccepted(ulong collection)
        {
            // The refresh flag is raised before RebuildCatalog so the rebuild runs with it set.
            mCatalogNeedsARefresh = true;
            RebuildCatalog();
        }

        /// <summary>
        /// Ignored unless the wall create/paint window is visible. A tab ID not listed below leaves
        /// mWallPatternType unchanged, but the tool reset after the switch still runs.
        /// </summary>
        private void OnWallCreateTabSelect(TabControl oldTab, TabControl newTab)
        {
            if (mWallCreateAndPaintWindow.Visible)
            {
                switch ((ControlID)newTab.ID)
                {
                    case ControlID.WallPaintMiscTab:
                        mWallPatternType = BuildBuyProduct.eWallPatternSubsort.Misc;
                        break;
                    case ControlID.WallPaintMasonryTab:
                        mWallPatternType = BuildBuyProduct.eWallPatternSubsort.Masonry;
                        break;
                    case ControlID.WallPaintPaintTab:
                        mWallPatternType = BuildBuyProduct.eWallPatternSubsort.Paint;
                        break;
                    case ControlID.WallPaintPanelingTab:
                        mWallPatternType = BuildBuyProduct.eWallPatternSubsort.Paneling;
                        break;
                    case ControlID.WallPaintRock_StoneTab:
                        mWallPatternType = BuildBuyProduct.eWallPatternSubsort.Rock_Stone;
                        break;
                    case ControlID.WallPaintSidingTab:
                        mWallPatternType = BuildBuyProduct.eWallPatternSubsort.Siding;
                        break;
                    case ControlID.WallPaintTileTab:
                        mWallPatternType = BuildBuyProduct.eWallPatternSubsort.Tile;
                        break;
                    case ControlID.WallPaintWallpaperTab:
                        mWallPatternType = BuildBuyProduct.eWallPatternSubsort.Wallpaper;
                        break;
                    case ControlID.WallPaintAllTab:
                        mWallPatternType = BuildBuyProduct.eWallPatternSubsort.All;
                        break;
                    case ControlID.WallPaintWallSetsTab:
                        mWallPatternType = BuildBuyProduct.eWallPatternSubsort.WallSets;
                        break;
                }
                // Captures the current tool, using Hand when IsGenericToolState rejects it. The
                // tool is then reset to Paint and set back to the captured state, which re-runs
                // the paint tool with the new subsort. The grid selection is then cleared with -1.
                ToolState prevState = mToolState;
                if (!IsGenericToolState(prevState))
                {
                    prevState = ToolState.Hand;
                }
                ResetToolState(ToolState.Paint);
                SetToolState(prevState);
                if (mCurrCatalogGrid != null)
                {
                    mCurrCatalogGrid.SelectedItem = -1;
                }
            }
        }

        /// <summary>
        /// Selects a wall paint tab from code using the reverse of the tab-to-subsort mapping in
        /// OnWallCreateTabSelect. It returns early when the window is missing. The tool reset is
        /// optional through bResetToolState and matches the one in the tab handler.
        /// </summary>
        private void SelectWallCreateTab(BuildBuyProduct.eWallPatternSubsort type, bool bResetToolState)
        {
            if (mWallCreateAndPaintWindow == null)
            {
                return;
            }
            // 0 means no tab for this subsort. The check after the switch skips all work in that
            // case.
            uint controlID = 0;
            TabControl newTab;
            ToolState prevState;
            switch (type)
            {
                case BuildBuyProduct.eWallPatternSubsort.Misc:
                    controlID = 12810u;
                    break;
                case BuildBuyProduct.eWallPatternSubsort.Masonry:
                    controlID = 12805u;
                    break;
                case BuildBuyProduct.eWallPatternSubsort.Paint:
                    controlID = 12804u;
                    break;
                case BuildBuyProduct.eWallPatternSubsort.Paneling:
                    controlID = 12802u;
                    break;
                case BuildBuyProduct.eWallPatternSubsort.Rock_Stone:
                    controlID = 12806u;
                    break;
                case BuildBuyProduct.eWallPatternSubsort.Siding:
                    controlID = 12807u;
                    break;
                case BuildBuyProduct.eWallPatternSubsort.Tile:
                    controlID = 12801u;
                    break;
                case BuildBuyProduct.eWallPatternSubsort.Wallpaper:
                    controlID = 12803u;
                    break;
                case BuildBuyProduct.eWallPatternSubsort.All:
                    controlID = 12811u;
                    break;
                case BuildBuyProduct.eWallPatternSubsort.WallSets:
                    controlID = 12812u;
                    break;
            }
            if (controlID != 0u)
            {
                newTab = GetTabByID(mWallPaintTabContainer, controlID);
                if (newTab != null)
                {
                    // mWallPatternType changes only once the tab is found, so a missing tab leaves
                    // both the tab and the pattern type as they were.
                    mWallPatternType = type;
                    mWallPaintTabContainer.SelectTab(newTab);
                    // When true, the same Paint-then-restore tool cycle as OnWallCreateTabSelect
                    // runs, with Hand substituted for a non-generic tool.
                    if (bResetToolState)
                    {
                        prevState = mToolState;
                        if (!IsGenericToolState(prevState))
                        {
                            prevState = ToolState.Hand;
                        }
                        ResetToolState(ToolState.Paint);
                        SetToolState(prevState);
                        if (mCurrCatalogGrid != null)
                        {
                            mCurrCatalogGrid.SelectedItem = -1;
                        }
                    }
                }
            }
        }

        private void OnWallTypeSelectClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The wall-select case is reached from the paint panel's button, and the paint cases
            // from the wall and half-wall panels' buttons. Other IDs are ignored.
            switch ((ControlID)sender.ID)
            {
                case ControlID.WallPaintSelectWallButton:
                    // Marks the matching button selected on all three panels so they agree
                    // whichever panel appears next.
                    mWallCreateSelectWallButton.Selected = true;
                    mWallPaintSelectWallButton.Selected = true;
                    mHalfWallCreateSelectWallButton.Selected = true;
                    // Returns to the half-wall or full-wall state depending on the last wall tool
                    // mode.
                    if (mWallToolState == WallToolState.HalfWall)
                    {
                        SetItemState(ItemState.HalfWall);
                    }
                    else
                    {
                        SetItemState(ItemState.Wall);
                    }
                    break;

                case ControlID.WallCreateSelectPaintButton:
                case ControlID.HalfWallCreateSelectPaintButton:
                    mWallCreateSelectPaintButton.Selected = true;
                    mWallPaintSelectPaintButton.Selected = true;
                    mHalfWallCreateSelectPaintButton.Selected = true;
                    SetItemState(ItemState.WallPaint);
                    break;
            }
        }

        /// <summary>
        /// Syncs the wall and paint select buttons of the wall and paint panels with mItemState.
        /// Item states other than the three listed leave the buttons untouched.
        /// </summary>
        private void UpdateWallCreateButtonState()
        {
            switch (mItemState)
            {
                case ItemState.Wall:
                case ItemState.HalfWall:
                    mWallCreateSelectWallButton.Selected = true;
                    mWallPaintSelectWallButton.Selected = true;
                    break;

                case ItemState.WallPaint:
                    mWallCreateSelectPaintButton.Selected = true;
                    mWallPaintSelectPaintButton.Selected = true;
                    break;
            }
        }

        /// <summary>
        /// SetItemState runs only when the state is not already Wall, so repeat clicks skip the
        /// state change. The mode is then set to Wall and the WallTool reset picks it up. The Room
        /// and Diagonal handlers below follow the same pattern.
        /// </summary>
        private void OnWallCreateWallClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mWallCreateWallButton.Selected = true;
            if (mItemState != ItemState.Wall)
            {
                SetItemState(ItemState.Wall);
            }
            mWallToolState = WallToolState.Wall;
            ResetToolState(ToolState.WallTool);
        }

        private void OnWallCreateRoomClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mWallCreateRoomButton.Selected = true;
            if (mItemState != ItemState.Wall)
            {
                SetItemState(ItemState.Wall);
            }
            // Same flow as the wall button, with Room written to mWallToolState before the
            // WallTool reset.
            mWallToolState = WallToolState.Room;
            ResetToolState(ToolState.WallTool);
        }

        private void OnWallCreateDiagonalRoomClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mWallCreateDiagonalRoomButton.Selected = true;
            if (mItemState != ItemState.Wall)
            {
                SetItemState(ItemState.Wall);
            }
            // Same flow again, with Diagonal as the wall tool mode.
            mWallToolState = WallToolState.Diagonal;
            ResetToolState(ToolState.WallTool);
        }

        /// <summary>
        /// The half-wall button enters ItemState.HalfWall and resets to the Create tool instead of
        /// WallTool.
        /// </summary>
        private void OnWallCreateHalfWallClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mItemState != ItemState.HalfWall)
            {
                SetItemState(ItemState.HalfWall);
            }
            mWallToolState = WallToolState.HalfWall;
            ResetToolState(ToolState.Create);
        }

        /// <summary>
        /// Changes only the paint mode. Resetting to the current tool state makes that tool pick up
        /// Panel without switching tools. OnWallPaintRoomClick does the same for Room.
        /// </summary>
        private void OnWallPaintPanelClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mWallPaintToolState = WallToolState.Panel;
            ResetToolState(mToolState);
        }

        private void OnWallPaintRoomClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mWallPaintToolState = WallToolState.Room;
            ResetToolState(mToolState);
        }

        /// <summary>
        /// Ignored unless the roof catalog is visible. Normal and Diagonal reset the Create tool
        /// after setting mRoofType. Textures sets the Paint tool with SetToolState rather than a
        /// reset.
        /// </summary>
        private void OnRoofCatalogTabSelect(TabControl oldTab, TabControl newTab)
        {
            if (mRoofCatalogWindow.Visible)
            {
                switch ((ControlID)newTab.ID)
                {
                    case ControlID.RoofCatalogTypesTab:
                        mRoofType = RoofType.Normal;
                        ResetToolState(ToolState.Create);
                        break;

                    case ControlID.RoofCatalogDiagonalTab:
                        mRoofType = RoofType.Diagonal;
                        ResetToolState(ToolState.Create);
                        break;

                    case ControlID.RoofCatalogTexturesTab:
                        mRoofType = RoofType.Pattern;
                        SetToolState(ToolState.Paint);
                        break;
                }
            }
        }

        /// <summary>
        /// Selects a roof tab from code and updates mRoofType to match. The tool change happens
        /// only when bResetToolState is true. None, a missing container or a tab that cannot be
        /// found leaves everything unchanged.
        /// </summary>
        private void SelectRoofTab(ControlID controlID, bool bResetToolState)
        {
            if (mRoofCatalogTabContainer != null)
            {
                TabControl selTab;
                // ControlID.None is the no-tab value. It skips the lookup entirely.
                if (controlID != ControlID.None)
                {
                    selTab = GetTabByID(mRoofCatalogTabContainer, (uint)controlID);
                    if (selTab != null)
                    {
                        mRoofCatalogTabContainer.SelectTab(selTab);
                        switch (controlID)
                        {
                            case ControlID.RoofCatalogTypesTab:
                                mRoofType = RoofType.Normal;
                                if (bResetToolState)
                                {
                                    ResetToolState(ToolState.Create);
                                }
                                break;

                            case ControlID.RoofCatalogDiagonalTab:
                                mRoofType = RoofType.Diagonal;
                                if (bResetToolState)
                                {
                                    ResetToolState(ToolState.Create);
                                }
                                break;

                            case ControlID.RoofCatalogTexturesTab:
                                mRoofType = RoofType.Pattern;
                                if (bResetToolState)
                                {
                                    SetToolState(ToolState.Paint);
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ignored unless the foundation catalog is visible. The Normal tab maps to
        /// DeckType.Foundation and the Diagonal tab to DiagonalFoundation. Both reset the Create
        /// tool so it uses the new shape.
        /// </summary>
        private void OnFoundationCatalogButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            if (mFoundationCatalogWindow.Visible)
            {
                switch ((ControlID)sender.ID)
                {
                    case ControlID.FoundationCatalogNormalTab:
                        mDeckType = DeckType.Foundation;
                        ResetToolState(ToolState.Create);
                        break;

                    case ControlID.FoundationCatalogDiagonalTab:
                        mDeckType = DeckType.DiagonalFoundation;
                        ResetToolState(ToolState.Create);
                        break;
                }
            }
        }

        /// <summary>
        /// Same pattern as foundations. Normal maps to ShapeRectangle and Diagonal to ShapeDiamond,
        /// each followed by a Create reset. Other IDs change nothing.
        /// </summary>
        private void OnBasementCatalogButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            if (mBasementCatalogWindow.Visible)
            {
                switch ((ControlID)sender.ID)
                {
                    case ControlID.BasementCatalogNormalTab:
                        mBasementType = BasementType.ShapeRectangle;
                        ResetToolState(ToolState.Create);
                        break;

                    case ControlID.BasementCatalogDiagonalTab:
                        mBasementType = BasementType.ShapeDiamond;
                        ResetToolState(ToolState.Create);
                        break;
                }
            }
        }

        /// <summary>
        /// Shows tab 0x340A only if at least one preset of type 0x200 would appear in the catalog.
        /// A preset counts when it has a product that GetShowBuildProduct accepts under
        /// mCatalogProductionFilters and its content category is not disabled. The loop stops at
        /// the first such preset. An empty list, or presets whose casts or products are null, leave
        /// empty true and hide the tab. For example, with three presets where only the third passes
        /// both checks, the tab is shown after three iterations.
        /// </summary>
        private void UpdateFloorPaintCatalog()
        {
            if (mFloorPaintTabContainer != null)
            {
                TabControl miscTab = mFloorPaintTabContainer.GetChildByID(0x340A, false) as TabControl;
                if (miscTab != null)
                {
                    bool empty = true;
                    uint floorMiscType = 0x200;
                    List<object> miscPresetList = UserToolUtils.GetFloorPatternPresetListByType(floorMiscType);
                    foreach (object bbPreset in miscPresetList)
                    {
                        BuildBuyPreset bbFloorPreset = bbPreset as BuildBuyPreset;
                        if (bbFloorPreset != null)
                        {
                            Sims3.SimIFace.BuildBuy.BuildBuyProduct product = bbFloorPreset.Product;
                            if (product != null)
                            {
                                if (mBuildModel.GetShowBuildProduct(product, mCatalogProductionFilters) && !UIUtils.IsContentTypeDisabled(bbFloorPreset.ContentCategory))
                                {
                                    empty = false;
                                    break;
                                }
                            }
                        }
                    }
                    if (empty)
                    {
                        mFloorPaintTabContainer.HideTabByID(0x340A);
                    }
                    else
                    {
                        mFloorPaintTabContainer.ShowTabByID(0x340A);
                    }
                }
            }
        }

        /// <summary>
        /// Ignored unless the floor paint window is visible. The tab ID is mapped to a floor
        /// pattern subsort, and any unlisted tab leaves mFloorPatternType unchanged.
        /// </summary>
        private void OnFloorCreateTabSelect(TabControl oldTab, TabControl newTab)
        {
            if (mFloorPaintTypesWindow.Visible)
            {
                switch ((ControlID)newTab.ID)
                {
                    case ControlID.FloorPaintMiscTab:
                        mFloorPatternType = Sims3.SimIFace.BuildBuy.BuildBuyProduct.eFloorPatternSubsort.Misc;
                        break;
                    case ControlID.FloorPaintCarpetTab:
                        mFloorPatternType = Sims3.SimIFace.BuildBuy.BuildBuyProduct.eFloorPatternSubsort.Carpet;
                        break;
                    case ControlID.FloorPaintLineoleumTab:
                        mFloorPatternType = Sims3.SimIFace.BuildBuy.BuildBuyProduct.eFloorPatternSubsort.Lineoleum;
                        break;
                    case ControlID.FloorPaintMasonryTab:
                        mFloorPatternType = Sims3.SimIFace.BuildBuy.BuildBuyProduct.eFloorPatternSubsort.Masonry;
                        break;
                    case ControlID.FloorPaintMetalTab:
                        mFloorPatternType = Sims3.SimIFace.BuildBuy.BuildBuyProduct.eFloorPatternSubsort.Metal;
                        break;
                    case ControlID.FloorPaintRock_StoneTab:
                        mFloorPatternType = Sims3.SimIFace.BuildBuy.BuildBuyProduct.eFloorPatternSubsort.Rock_Stone;
                        break;
                    case ControlID.FloorPaintTileTab:
                        mFloorPatternType = Sims3.SimIFace.BuildBuy.BuildBuyProduct.eFloorPatternSubsort.Tile;
                        break;
                    case ControlID.FloorPaintWoodTab:
                        mFloorPatternType = Sims3.SimIFace.BuildBuy.BuildBuyProduct.eFloorPatternSubsort.Wood;
                        break;
                    case ControlID.FloorPaintCeilingTileTab:
                        mFloorPatternType = Sims3.SimIFace.BuildBuy.BuildBuyProduct.eFloorPatternSubsort.CeilingTile;
                        break;
                    case ControlID.FloorPaintAllTab:
                        mFloorPatternType = Sims3.SimIFace.BuildBuy.BuildBuyProduct.eFloorPatternSubsort.All;
                        break;
                }
                // Runs for every tab while the window is visible, even an unlisted one, so the
                // Create tool is always reset to the current floor pattern subsort.
                ResetToolState(ToolState.Create);
            }
        }
    }
}
