/*
 * Connects the build controller's sub-panels (mode puck, sell panel, catalog preview panel, middle
 * puck, pool and fountain tools) to the HUD and handles their show and hide transitions. The sell
 * panel and catalog preview controllers are set up by the public Init methods, which HUD events
 * call. After setup, each controller raises a ShowHide callback, and this class answers it by
 * swapping the visibility of its own windows. Sell panel mode saves the puck and tab visibilities
 * first and restores them on hide. The preview panel attaches its fade-finished handler only while
 * a hide is fading out. Dispose removes every subscription this class made on static, world, model
 * and scene-window events before the base window is disposed.
 */
using System;
using System.IO;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.UI.Store;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.UI;

namespace Sims3.UI
{
    public partial class BuildController : Window, ITooltippable
    {
        // Public entry point from HUD Event
        public void InitBuildPuck()
        {
            // Finish initializing our puck controller...
            mPuckController.Init(this, 2415915008u, true, true, true, false,
                kZoomIncrement, kPitchIncrement, kYawIncrement, kClickTime, kLerpTime);
            
            // The static mode-change event holds a reference to this controller until Dispose
            // removes the handler.
            PuckController.OnModeChangeCallback += new PuckController.ModeChangeHandler(OnModeChangeHandler);
            // On game entry, the return button is turned into a map-view return: its tooltip is
            // replaced and every control state gets map-view art.
            if (mBuildModel.FromGameEntry)
            {
                string localizedString = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/GameEntry/EditTown:ReturnTo", new object[0]);
                mPuckController.SetReturnButtonTooltip(localizedString);
                Button child = base.GetChildByID(2415917572u, true) as Button;
                StdDrawable drawable = child.Drawable as StdDrawable;
                // Per-state images can only be assigned through a StdDrawable, so any other
                // drawable keeps its default art.
                if (drawable != null)
                {
                    drawable[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_normal_r2", 0U));
                    drawable[DrawableBase.ControlStates.kDisabled] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_di_r2", 0U));
                    drawable[DrawableBase.ControlStates.kHighlighted] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_hi_r2", 0U));
                    drawable[DrawableBase.ControlStates.kActive] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_active_r2", 0U));
                    // The active state and all four checked states share the active image, so a
                    // checked button looks the same whether it is normal, disabled or highlighted.
                    drawable[DrawableBase.ControlStates.kCheckedActive] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_active_r2", 0U));
                    drawable[DrawableBase.ControlStates.kCheckedDisabled] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_active_r2", 0U));
                    drawable[DrawableBase.ControlStates.kCheckedNormal] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_active_r2", 0U));
                    drawable[DrawableBase.ControlStates.kCheckedHighlighted] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("puck_modes_mapview_active_r2", 0U));
                }
            }
        }
        
        // Public entry point from HUD Event
        public void InitSellPanel()
        {
            // The ShowHide handler is attached before RegisterEvents, so the panel is already
            // wired to this class when its events start arriving.
            mSellPanelController.Init(this, mBuildModel, 115382032u);
            mSellPanelController.ShowHide += new BBSellPanelController.ShowCallback(OnSellPanelShowHide);
            mSellPanelController.RegisterEvents();

            // Register for the Sell panel live dragging message...
            SceneMgrWindow sceneWindow = UIManager.GetSceneWindow() as SceneMgrWindow;
            // The handler added here is removed again in DisposeSellPanel.
            sceneWindow.LiveDragEnded += new VoidEventHandler(OnSellPanelLiveDragEnded);
        }

        /// <summary>
        /// The field is nulled at the end, so a second call, such as the one from Dispose, does
        /// nothing.
        /// </summary>
        public void DisposeSellPanel()
        {
            if (mSellPanelController != null)
            {
                mSellPanelController.UnregisterEvents();

                // The scene window may no longer exist at teardown, so the drag handler is removed
                // only when it is found.
                SceneMgrWindow sceneWindow = UIManager.GetSceneWindow() as SceneMgrWindow;
                if (sceneWindow != null)
                {
                    // Removing through a new delegate instance works because delegates compare
                    // equal when their target and method match.
                    sceneWindow.LiveDragEnded -= new VoidEventHandler(OnSellPanelLiveDragEnded);
                }
           
                mSellPanelController.ShowHide -= new BBSellPanelController.ShowCallback(OnSellPanelShowHide);
                mSellPanelController.Dispose();      
                mSellPanelController = null;
            }
        }

        /// <summary>
        /// The Visible guard stops a second show from overwriting the saved visibilities with the
        /// sell-mode values. HideSellPanel restores the values saved here.
        /// </summary>
        private void ShowSellPanel()
        {
            if (!mSellPanelController.Visible)
            {
                // Save the visibility of these controllers...
                mbSellPanelToolPuckVisibitySave = mToolsPuckWin.Visible; 
                mbSellPanelMiddlePuckVisibitySave = mMiddlePuckWin.Visible;
                mbSellPanelModePuckVisibitySave = mModePuckWin.Visible;
                mbSellPanelTabHolderVisibilitySave = mCollectionsTabHolder.Visible;
                
                // In sell mode only the tools puck stays up; the middle puck, mode puck and
                // collection tabs are hidden.
                mSellPanelController.Visible = true;
                mToolsPuckWin.Visible = true;
                mMiddlePuckWin.Visible = false;
                mModePuckWin.Visible = false;
                mCollectionsTabHolder.Visible = false;
            }
        }

        private void HideSellPanel()
        {
            // Restoring only while the panel is visible means the saved flags are applied once for
            // each ShowSellPanel snapshot.
            if (mSellPanelController.Visible)
            {
                mSellPanelController.Visible = false;
                mMiddlePuckWin.Visible = mbSellPanelMiddlePuckVisibitySave;
                mToolsPuckWin.Visible = mbSellPanelToolPuckVisibitySave;
                mModePuckWin.Visible = mbSellPanelModePuckVisibitySave;
                mCollectionsTabHolder.Visible = mbSellPanelTabHolderVisibilitySave;             
            }
        }

        /// <summary>
        /// Invoked by the sell panel controller's ShowHide event: true enters sell mode and false
        /// leaves it.
        /// </summary>
        public void OnSellPanelShowHide(bool b)
        {
            if (b)
            {
                ShowSellPanel();
            }
            else
            {
                HideSellPanel();
            }
        }

        private void OnSellPanelLiveDragEnded()
        {
            // After a live drag from the sell panel ends, a generic user-tool call is sent with
            // code 4 and a default resource key. Scene input is then routed back to the user
            // tools.
            UserToolUtils.UserToolGeneric(4u, new ResourceKey());

            UIManager.GetSceneWindow().StartForwardingEventsToUserTools();
        }

        private void OnAreaChange(WindowBase sender, UIAreaChangeEventArgs eventArgs)
        {
            // The resize flag is always set. The cleanup tick is queued only when a catalog grid
            // is currently on screen.
            mbForceResizeCatalogGrid = true;
            if ((mCurrentCatalogGrid != null) && (mCurrentCatalogGrid.Visible))
            {
                Tick += GridCleanupTick;
            }
        }

        // Public entry point from HUD Event
        public void InitCatalogPreview()
        {
            // Initialization comes first, then the ShowHide handler is attached so the preview
            // panel can drive OnCatalogPreviewPanelShowHide.
            mCatalogPreviewController.Init(this, mBuildModel, 115487584u);

            if (mCatalogPreviewController != null)
            {
                mCatalogPreviewController.ShowHide += new BBCatalogPreviewPanelController.ShowCallback(OnCatalogPreviewPanelShowHide);
            }
        }

        public void DisposeCatalogPreviewPanel()
        {
            if (mCatalogPreviewController != null)
            {
                mCatalogPreviewController.ShowHide -= new BBCatalogPreviewPanelController.ShowCallback(OnCatalogPreviewPanelShowHide);
                mCatalogPreviewController.Dispose();
                mCatalogPreviewController = null;
            }
        }

        /// <summary>
        /// Removing the fade-finished handler first drops any handler left by an earlier hide, so
        /// it cannot fire after the panel is shown again.
        /// </summary>
        private void ShowCatalogPreviwPanel()
        {
            if (mCatalogPreviewController != null)
            {
                if (!mCatalogPreviewController.Visible)
                {
                    mCatalogPreviewController.CatalogPreviewWindow.EffectFinished -= new UIEventHandler<UIHandledEventArgs>(OnCatalogPreviewWindowFadeTransitionFinished);
                    Audio.StartSound("ui_softwindow_open");
                    mCatalogPreviewPanelReshowWin.Visible = false;
                    // The fade time is set before Visible changes, so this transition uses the
                    // show duration.
                    mCatalogPreviewController.FadeTime = PREVIEW_PANEL_SHOW_TIME;
                    mCatalogPreviewController.Visible = true;
                }
            }
        }

        /// <summary>
        /// Moves the preview panel and its reshow button up by the expandable grid's extra height.
        /// For example, extraHeight 40 with an original area of (10,500)-(60,530) gives an offset
        /// of (0,-40) and an area of (10,460)-(60,490). Each call starts from the saved original
        /// area, so repeated calls do not add up.
        /// </summary>
        public void UpdateCatalogPreviewHeight()
        {
            if (mCatalogPreviewController != null)
            {
                float extraHeight = 0.0f;
                if (mCurrExpandableCatalogGrid != null)
                {
                    extraHeight = mCurrExpandableCatalogGrid.ExtraHeight;
                }

                mCatalogPreviewController.Offset = new Vector2(0.0f, -extraHeight);
                Rect originalArea = mOriginalCatalogPreviewPanelReshowWinArea;
                mCatalogPreviewPanelReshowWin.Area = new Rect(originalArea.TopLeft.x, originalArea.TopLeft.y - extraHeight, originalArea.BottomRight.x, originalArea.BottomRight.y - extraHeight);
            }
        }

        /// <summary>
        /// Hiding may show the reshow button at once, then starts a fade that uses the hide
        /// duration.
        /// </summary>
        private void HideCatalogPreviwPanel()
        {
            if (mCatalogPreviewController != null)
            {
                if (mCatalogPreviewController.Visible)
                {
                    // Remove-then-add keeps exactly one fade-finished subscription even if hide is
                    // called again while a fade is still running.
                    mCatalogPreviewController.CatalogPreviewWindow.EffectFinished -= new UIEventHandler<UIHandledEventArgs>(OnCatalogPreviewWindowFadeTransitionFinished);
                    Audio.StartSound("ui_softwindow_close");
                    if (mCatalogPreviewController.ShouldShowReshowWin)
                    {
                        mCatalogPreviewPanelReshowWin.Visible = true;
                    }
                    mCatalogPreviewController.FadeTime = PREVIEW_PANEL_HIDE_TIME;
                    // The handler is attached before Visible is cleared, so the completion of this
                    // fade is caught.
                    mCatalogPreviewController.CatalogPreviewWindow.EffectFinished += new UIEventHandler<UIHandledEventArgs>(OnCatalogPreviewWindowFadeTransitionFinished);
                    mCatalogPreviewController.Visible = false;
                }
            }
        }

        /// <summary>
        /// Expanding or collapsing the catalog changes ExtraHeight, so the preview panel is
        /// repositioned to follow it.
        /// </summary>
        private void OnCatalogExpandChanged()
        {
            UpdateCatalogPreviewHeight();
        }

        /// <summary>
        /// Effect events from other windows are ignored. On the preview window's own fade, the
        /// handler detaches itself, so it runs once per hide, and it sets the reshow window
        /// invisible.
        /// </summary>
        private void OnCatalogPreviewWindowFadeTransitionFinished(WindowBase sender, UIHandledEventArgs eventArgs)
        {
            if (eventArgs.SourceWindow == mCatalogPreviewController.CatalogPreviewWindow)
            {
                mCatalogPreviewController.CatalogPreviewWindow.EffectFinished -= new UIEventHandler<UIHandledEventArgs>(OnCatalogPreviewWindowFadeTransitionFinished);
                mCatalogPreviewPanelReshowWin.Visible = false;
            }
        }

        /// <summary>
        /// Showing the preview also hides the product filter. It clears the selection on the button
        /// that opened the current grid.
        /// </summary>
        public void OnCatalogPreviewPanelShowHide(bool b)
        {
            if (b)
            {
                ShowCatalogPreviwPanel();
                mCatalogProductFilter.Visible = false;

                if (mCurrentCatalogGrid != null)
                {
                    // The current grid's Tag holds the button that opened it; any other Tag type
                    // is skipped.
                    Button parent = mCurrentCatalogGrid.Tag as Button;
                    if (parent != null)
                    {
                        parent.Selected = false;
                    }
                }
            }
            else
            {
                HideCatalogPreviwPanel();
            }
        }

        /// <summary>
        /// The panel reopens only when focus comes from the mouse. Focus from other input contexts
        /// leaves it closed.
        /// </summary>
        private void OnCatalogPreviewPanelReshowWinFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.InputContext == InputContext.kICMouse)
            {
                ShowCatalogPreviwPanel();
            }
        }

        /// <summary>
        /// Static access to the live controller's catalog window; returns null when no controller
        /// exists.
        /// </summary>
        public static WindowBase GetCurrentCatalogWindow()
        {
            if (sController != null)
            {
                return sController.mCurrentCatalogWindow;
            }
            return null;
        }

        /// <summary>
        /// true swaps the mode puck for the middle puck and shows either the back button or the
        /// collection tabs, depending on mbUseBackButton. false restores the mode puck and always
        /// shows the tabs.
        /// </summary>
        private void ShowMiddlePuck(bool bShow)
        {
            if (bShow)
            {
                if (mbUseBackButton)
                {
                    mMiddlePuckBackButton.Visible = true;
                    mCollectionsTabHolder.Visible = false;
                }
                else
                {
                    mMiddlePuckBackButton.Visible = false;
                    mCollectionsTabHolder.Visible = true;
                }

                mModePuckWin.Visible = false;
                mMiddlePuckWin.Visible = true;
            }
            else
            {
                mMiddlePuckWin.Visible = false;
                mModePuckWin.Visible = true;
                mCollectionsTabHolder.Visible = true;
            }
        }
        
        /// <summary>
        /// The pool and fountain button sets are mutually exclusive. The shared convex and concave
        /// buttons are retagged with a curved-adjustable product of the matching kind (pool or
        /// fountain).
        /// </summary>
        private void TogglePoolFountainButtonVisibility(bool bPool)
        {
            if (bPool)
            {
                mPoolsCatalogToolButton.Visible = true;
                mPoolSelectObjectsButton.Visible = true;
                mPoolObjectsSelectPoolButton.Visible = true;
                mPoolCatalogIconButton.Visible = true;
                mPoolObjectsCatalogPoolObjectsButton.Visible = true;
                mPoolsCurvedAdjustableButton.Visible = true;

                // Each product is looked up from a fixed resource key built from an instance
                // value, a type value and group 0.
                ResourceKey convexKey = new ResourceKey(3536889157311529476ul, 171372666u, 0u);
                mPoolsCurvedAdjustableConvexButton.Tag = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.BUILDBUY_PRODUCT_POOL_CURVEDADJUSTABLE, convexKey);
                ResourceKey concaveKey = new ResourceKey(2889875434113857968ul, 171372666u, 0u);
                mPoolsCurvedAdjustableConcaveButton.Tag = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.BUILDBUY_PRODUCT_POOL_CURVEDADJUSTABLE, concaveKey);

                mFountainCatalogToolButton.Visible = false;
                mFountainSelectObjects.Visible = false;
                mCurvedAdjustableFountainButton.Visible = false;
                mFountainCatalogIconButton.Visible = false;
                mFountainObjectsSelectFountainButton.Visible = false;
                mFountainObjectsCatalogIconButton.Visible = false;

            }
            else
            {
                mPoolsCatalogToolButton.Visible = false;
                mPoolSelectObjectsButton.Visible = false;
                mPoolObjectsSelectPoolButton.Visible = false;
                mPoolCatalogIconButton.Visible = false;
                mPoolObjectsCatalogPoolObjectsButton.Visible = false;
                mPoolsCurvedAdjustableButton.Visible = false;

                mFountainCatalogToolButton.Visible = true;
                mFountainSelectObjects.Visible = true;
                mCurvedAdjustableFountainButton.Visible = true;
                mFountainCatalogIconButton.Visible = true;
                mFountainObjectsSelectFountainButton.Visible = true;
                mFountainObjectsCatalogIconButton.Visible = true;

                ResourceKey convexKey = new ResourceKey(12539145557391786480ul, 171372666u, 0u);
                mPoolsCurvedAdjustableConvexButton.Tag = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.BUILDBUY_PRODUCT_FOUNTAIN_CURVEDADJUSTABLE, convexKey);
                ResourceKey concaveKey = new ResourceKey(16227356634826235052ul, 171372666u, 0u);
                mPoolsCurvedAdjustableConcaveButton.Tag = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.BUILDBUY_PRODUCT_FOUNTAIN_CURVEDADJUSTABLE, concaveKey);
            }

            // The active product follows whichever of convex or concave is selected, so switching
            // between pool and fountain keeps the same shape. It is null if the chosen Tag is not
            // a BuildBuyProduct.
            mActivePoolCurvedAdjustableProduct = ((mPoolsCurvedAdjustableConvexButton.Selected) ? mPoolsCurvedAdjustableConvexButton.Tag : mPoolsCurvedAdjustableConcaveButton.Tag) as BuildBuyProduct;
        }

        /// <summary>
        /// Each catalog tab container is flushed only if it has been created.
        /// </summary>
        private void FlushAllCatalogTabs()
        {
            if (mWallPaintTabContainer != null)
            {
                mWallPaintTabContainer.Flush();
            }
            if (mFloorPaintTabContainer != null)
            {
                mFloorPaintTabContainer.Flush();
            }
            if (mTerrainPaintTabContainer != null)
            {
                mTerrainPaintTabContainer.Flush();
            }
            if (mConstructionCatalogTabContainer != null)
            {
                mConstructionCatalogTabContainer.Flush();
            }
            if (mGardeningCatalogTabContainer != null)
            {
                mGardeningCatalogTabContainer.Flush();
            }
            if (mGenericCatalogTabContainer != null)
            {
                mGenericCatalogTabContainer.Flush();
            }
            if (mRoofCatalogTabContainer != null)
            {
                mRoofCatalogTabContainer.Flush();
            }
        }

        /// <summary>
        /// Walks the children by increasing index until GetChildByIndex returns null. It returns
        /// the first TabControl whose ID matches, skips children that are not tabs, and returns
        /// null when nothing matches or the container is null.
        /// </summary>
        private TabControl GetTabByID(TabContainer tabContainer, uint tabID)
        {
            if (tabContainer != null)
            {
                uint index = 0;
                for (WindowBase tab = tabContainer.GetChildByIndex(index); tab != null; tab = tabContainer.GetChildByIndex(++index))
                {
                    TabControl tabControl = tab as TabControl;
                    if ((tabControl != null) && (tabControl.ID == tabID))
                    {
                        return tabControl;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Each terrain button is checked for null separately, so a layout that lacks some of them
        /// still clears the others.
        /// </summary>
        private void DeselectAllTerrainEditButtons()
        {
            if (mTerrainRaiseButton != null)
            {
                mTerrainRaiseButton.Selected = false;
            }
            if (mTerrainLowerButton != null)
            {
                mTerrainLowerButton.Selected = false;
            }
            if (mTerrainLevelButton != null)
            {
                mTerrainLevelButton.Selected = false;
            }
            if (mTerrainWaterButton != null)
            {
                mTerrainWaterButton.Selected = false;
            }
            if (mTerrainSoftenTerrainButton != null)
            {
                mTerrainSoftenTerrainButton.Selected = false;
            }
            if (mTerrainFlattenLotButton != null)
            {
                mTerrainFlattenLotButton.Selected = false;
            }
        }

        /// <summary>
        /// Teardown order: the puck controller and the two panels go first, then every external
        /// subscription is removed, then the compositor is unloaded and the console command
        /// unregistered, and base.Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            mPuckController.Dispose();
            mPuckController = null;

            // Dispose of The Sell Panel...
            DisposeSellPanel();

            UserToolUtils.OnCollectionChanged -= new UserToolUtils.CollectionChangedDelegate(UserToolUtils_OnCollectionChanged);

            mCatalogPreviewPanelReshowWin.FocusAcquired -= new UIEventHandler<UIFocusChangeEventArgs>(OnCatalogPreviewPanelReshowWinFocusAcquired);
            DisposeCatalogPreviewPanel();
            CameraController.OnCameraControllerSwitchCallback -= new CameraController.CameraControllerSwitchHandler(OnCameraControllerSwitch);
            mHudModel.LotChanged -= new LotChangedCallback(OnLotChanged);

            // mHudModel is cleared only after its LotChanged handler has been removed through it.
            mHudModel = null;
            // The scene-window handlers are removed only if the flag says they were connected. The
            // flag is then reset so a repeat pass skips this block.
            if (mbTriggersCallbackConnected)
            {
                SceneMgrWindow sceneWindow = UIManager.GetSceneWindow() as SceneMgrWindow;
                if (sceneWindow != null)
                {
                    sceneWindow.TriggerDown -= new UIEventHandler<UITriggerEventArgs>(OnTriggerDown);
                    sceneWindow.FocusLost -= new UIEventHandler<UIFocusChangeEventArgs>(OnSceneWindowFocusChange);
                    sceneWindow.MouseUp -= new UIEventHandler<UIMouseEventArgs>(OnMouseUp);
                }
                mbTriggersCallbackConnected = false;
            }

            PuckController.OnModeChangeCallback -= new PuckController.ModeChangeHandler(OnModeChangeHandler);
            World.OnEyedropperPickCallback -= new EventHandler(OnEyedropperPick);
            World.OnHandToolPickupCallback -= new World.HandToolEventHandler(OnHandToolPickup);
            World.OnHandToolEditCallback -= new World.HandToolEventHandler(OnHandToolEdit);
            World.OnUndoRedoStateChangeCallback -= new EventHandler(OnUndoRedoStateChange);
            World.OnLotEditZonesChangedCallback -= new World.OnLotEditZonesChangedEventHandler(OnLotEditZonesChanged);
            UserToolUtils.BuildBuyGenericEvent -= new UserToolUtils.BuildBuyGenericEventHandler(OnBuildBuyGenericEvent);
            World.StoreFeaturedItemPurchaseResultCallback -= new EventHandler(OnStoreFeaturedItemPurchaseResult);
            mBuildModel.FundsChanged -= new FundsChangedDelegate(OnFundsChanged);
            mBuildModel.StoreTNSItemSelected -= new StoreTNSItemSelected(OnStoreTNSItemSelected);
            World.OnPlaceObjectIntoInventoryCallback -= new World.InventoryEventHandler(OnPlaceObjectIntoInventory);
            World.RefreshRoofPitchButtonVisibilityCallback -= new EventHandler(RefreshRoofPitchButtonVisibility);
            UIManager.NewContentInstalled -= new UIManager.NewContentInstalledCallback(OnNewContentInstalled);
            Responder.Instance.StoreUI.OnFeaturedItemRemoveError -= new OnFeaturedItemRemoveErrorDelegate(OnFeaturedItemRemoveErrorHandler);
            CASCompositorController.Instance.EnterFullEditMode -= new CASCompositorController.EnterFullEditModeHandler(OnEnterFullEditMode);
            CASCompositorController.Instance.ExitFullEditMode -= new CASCompositorController.ExitFullEditModeHandler(OnExitFullEditMode);
          
            // Shutdown compositor here.
            BBCompositorManager.Unload();

            CommandSystem.UnregisterCommand("objectassetnames");
            base.Dispose();
        }

        /// <summary>
        /// The message is not used. Any install marks the catalog stale and rebuilds it right away.
        /// </summary>
        public void OnNewContentInstalled(string message)
        {
            mCatalogNeedsARefresh = true;
            RebuildCatalog();
        }

        /// <summary>
        /// Scans the current grid for the featured item whose removal failed. On a match it
        /// rebuilds the catalog through the new-content path. The scan stops at the first cell
        /// whose tag is not a featured store item.
        /// </summary>
        private void OnFeaturedItemRemoveErrorHandler(ulong instanceID)
        {
            if (mCurrentCatalogGrid != null)
            {
                foreach (ItemGridCellItem cell in mCurrentCatalogGrid.Items)
                {
                    IFeaturedStoreItem item = cell.mTag as IFeaturedStoreItem;
                    if (item == null)
                    {
                        break;
                    }
                    else if (item.InstanceID == instanceID)
                    {
                        OnNewContentInstalled(null);
                        break;
                    }
                }
            }
        }

        private void RefreshRoofPitchButtonVisibility(object sender, EventArgs args)
        {
            // The pitch button is enabled only if the lot has a roof with adjustable slope and
            // roof changes are allowed.
            mRoofPitchButton.Enabled = World.HasAnyRoofWithAdjustableSlope(sLotId) && mbRoofChangesAllowed;
        }

        /// <summary>
        /// Nothing is done when no controller exists or when build mode was entered from game
        /// entry.
        /// </summary>
        public void OnPlaceObjectIntoInventory(object sender, World.InventoryEventArgs args)
        {
            if (sController == null)
            {
                return;
            }

            if (mBuildModel.FromGameEntry)
            {
                return;
            }

            IInventory inventory = Responder.Instance.HudModel.FamilyInventory;
            // Reserved buys, sells and sells from the inventory panel add the object to the family
            // inventory. Buys, buys in catalog and reserved sells remove it and set its hidden
            // flags to 0.
            switch (args.ChangeDir)
            {
                case World.InventoryOperation.kBuyModeReserved:
                    inventory.TryAddObjectToInventory(args.ObjectId);
                    break;
                case World.InventoryOperation.kBuy:
                    inventory.TryRemoveObjectFromInventory(args.ObjectId);
                    World.ObjectSetHiddenFlags(args.ObjectId, 0u);
                    break;
                case World.InventoryOperation.kBuyInCatalog:
                    inventory.TryRemoveObjectFromInventory(args.ObjectId);
                    World.ObjectSetHiddenFlags(args.ObjectId, 0u);
                    break;
                case World.InventoryOperation.kSell:
                    inventory.TryAddObjectToInventory(args.ObjectId);
                    break;
                case World.InventoryOperation.kSellReserved:
                    inventory.TryRemoveObjectFromInventory(args.ObjectId);
                    World.ObjectSetHiddenFlags(args.ObjectId, 0u);
                    break;
                case World.InventoryOperation.kSellInInventoryPanel:
                    inventory.TryAddObjectToInventory(args.ObjectId);
                    break;
            }
        }

        /// <summary>
        /// Buy hands the current lot to buy mode, Build is a no-op because this is already build
        /// mode, and any other mode exits build mode.
        /// </summary>
        private void OnModeChangeHandler(PuckController.Mode newMode)
        {
            switch (newMode)
            {
                case PuckController.Mode.Buy:
                    mBuildModel.TransitionToBuyMode(sLotId, null);
                    break;
                case PuckController.Mode.Build:
                    break;
                default:
                    mBuildModel.ExitBuildMode();
                    break;
            }
        }

        /// <summary>
        /// Going back leaves collection mode, restores the mode puck and cancels the active tool.
        /// </summary>
        private void OnCatalogBackButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            sCollectionMode = false;
            ShowMiddlePuck(false);
            CancelCurrentTool();
        }

        /// <summary>
        /// The slider value is the column size. If the hand tool holds an object, the held column
        /// is swapped for the column of that size from its product set. If no such product exists,
        /// the tool is cancelled. A grid cleanup tick is queued either way.
        /// </summary>
        private void OnColumnSizeSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
        {
            Slider slider = sender as Slider;
            if (slider == null)
            {
                return;
            }

            int value = slider.Value;

            SetColumnSizeText(value);

            ObjectGuid objectGuidBeingHeld = World.HandToolGetObjectHeld();
            if (objectGuidBeingHeld != ObjectGuid.InvalidObjectGuid)
            {
                ResourceKey productResourceKey = World.ObjectGetProductKey(objectGuidBeingHeld);
                BuildBuyProduct currentProduct = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.BUILDBUY_PRODUCT_COLUMN, productResourceKey);
                // For example, a slider value of 3 asks the held column's product set for its
                // size-3 member.
                BuildBuyProduct targetProduct = GetColummOfSizeFromProductSet(currentProduct, (uint)value);
                if (targetProduct != null)
                {
                    SelectBuildProduct((uint)mToolAssociatedWithCatalog, targetProduct);
                }
                else
                {
                    CancelCurrentTool();
                }
            }

            Tick += GridCleanupTick;
        }        

        private void OnPoolCatalogToolButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetItemState(ItemState.Pool);
            SetToolState(ToolState.PoolTool);
        }

        private void OnCurvedPoolAdjustableCatalogToolButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetItemState(ItemState.CurvedPoolAdjustable);
            SetToolState(ToolState.CurvedPool);
        }

        /// <summary>
        /// The tool state is set to CurvedPool first if needed, then the product the button carries
        /// in its Tag is selected. The current dimensions are pushed to the new tool.
        /// </summary>
        private void OnCurvedPoolAdjustableTypeButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mToolState != ToolState.CurvedPool)
            {
                SetToolState(ToolState.CurvedPool);
            }

            // The Tag was set by TogglePoolFountainButtonVisibility, so it holds a pool or a
            // fountain product depending on the last toggle.
            mActivePoolCurvedAdjustableProduct = sender.Tag as BuildBuyProduct;
            SelectBuildProduct((uint)UserToolUtils.BuildBuyProductType.BUILDBUY_PRODUCT_POOL_CURVEDADJUSTABLE, mActivePoolCurvedAdjustableProduct);

            UpdateCurvedPoolDimensions();
        }

        private void OnCurvedPoolAdjustableSliderChange(WindowBase sender, UIValueChangedEventArgs eventArgs)
        {
            // The slider's Tag is a boxed int index: 0 is width and 1 is height in
            // mCurvedPoolAdjustableDims.
            mCurvedPoolAdjustableDims[(int)sender.Tag] = eventArgs.NewValue;

            UpdateCurvedPoolDimensions();
        }

        /// <summary>
        /// Both dimensions are sent to the tool with two leading zero arguments and then shown in
        /// the captions. For example, dims {4, 6} show "4" and "6".
        /// </summary>
        private void UpdateCurvedPoolDimensions()
        {
            UserToolUtils.ToolInputGeneric(UserToolUtils.ToolInputID.POOL_ARCRAD_ALL, 0.0f, 0.0f, mCurvedPoolAdjustableDims[0], mCurvedPoolAdjustableDims[1]);
            mPoolsCurvedAdjustableWidthText.Caption = mCurvedPoolAdjustableDims[0].ToString();
            mPoolsCurvedAdjustableHeightText.Caption = mCurvedPoolAdjustableDims[1].ToString();
        }

        /// <summary>
        /// The structure buttons only switch the tool state (create, edit or paint); SetToolState
        /// does the rest.
        /// </summary>
        private void OnStructureCreateClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetToolState(ToolState.Create);
        }

        private void OnStructureEditClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetToolState(ToolState.Edit);
        }

        private void OnStructurePaintClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetToolState(ToolState.Paint);
        }

        /// <summary>
        /// The floor create and edit buttons map to the same tool states as the structure ones.
        /// </summary>
        private void OnFloorCreateClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetToolState(ToolState.Create);
        }

        private void OnFloorEditClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            SetToolState(ToolState.Edit);
        }
    }
}
