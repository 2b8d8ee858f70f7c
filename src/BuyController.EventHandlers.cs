using System;
using System.Runtime.CompilerServices;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.VideoRecording;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using Sims3.UI.Store;
using CameraController = Sims3.SimIFace.CameraController;
using CommandSystem = Sims3.SimIFace.CommandSystem;
using Object = System.Object;
using ResourceKey = Sims3.SimIFace.ResourceKey;
using Simulator = Sims3.SimIFace.Simulator;
using UIUtils = Sims3.UI.UIUtils;
using World = Sims3.SimIFace.World;

namespace Sims3.UI
{
    public partial class BuyController : Window, ITooltippable
    {

        /// <summary>
        /// Static event raised from OnEnterFullEditMode only when the compositor goes from inactive
        /// to active; accessors are synchronized so subscribers may attach from other threads.
        /// </summary>
        public static event VoidEventHandler EnterDesignMode
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                ko += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                ko -= value;
            }
        }

        /// <summary>
        /// Static event raised from OnExitFullEditMode only when the compositor goes from active to
        /// inactive, so each exit pairs with exactly one earlier enter.
        /// </summary>
        public static event VoidEventHandler ExitDesignMode
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                kp += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                kp -= value;
            }
        }

        private static VoidEventHandler ko;

        private static VoidEventHandler kp;

        #region UI Trigger Codes
        /// <summary>
        /// Handles shortcut triggers. While a tutorial runs only the live-mode and
        /// delete-while-dragging triggers are honoured, and nothing after the tutorial block runs.
        /// </summary>
        private void OnTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
        {
            if( Responder.Instance.TutorialModel.IsTutorialRunning() )
            {
                if( eventArgs.TriggerCode == (uint)UITrigger.GotoLiveMode )
                {
                    // The live-mode shortcut is ignored until the tutorial has revealed the live
                    // button, so the player cannot skip ahead.
                    if( TutorialControlMask.IsVisible( TutorialControlMask.ControlIds.LiveButton ) )
                    {
                        // A drag from inventory must be cancelled first; exiting is deferred by
                        // kZoopDurationPlusDelta seconds so the cancel can finish before buy mode
                        // closes.
                        if( IsDraggingFromInventory() && (WindowBase)sController != (WindowBase)null )
                        {
                            sController.OnBuildBuyGenericEvent( null, new UserToolUtils.BuildBuyGenericEventArgs( 1U, 0U, 0U ) );
                            Simulator.AddObject( new OneShotFunctionTask( ExitBuyMode, StopWatch.TickStyles.Seconds, kZoopDurationPlusDelta ) );
                        }
                        else
                        {
                            mBuyModel.ExitBuyMode();
                        }
                    }
                }
                else if( eventArgs.TriggerCode == (uint)UITrigger.DeleteProductFromInventoryWhileDragging && IsDraggingFromInventory() )
                {
                    DeleteWhileDraggingFromInventory();
                }
                return;
            }

            // Tool and mode shortcuts are suppressed while design mode is starting or active,
            // because those tools would fight the compositor for input.
            if( !BBCompositorManager.DesignModeStarting && !BBCompositorManager.DesignModeActive )
            {
                switch( eventArgs.TriggerCode )
                {
                    case ((int)UITrigger.GotoLiveMode):
                        // With the game-entry flag set and camera controller type 5, the live-mode
                        // shortcut is swallowed and buy mode stays open.
                        if( mBuyModel.FromGameEntry && CameraController.GetControllerType() == (CameraControllerType)5 )
                        {
                            break;
                        }
                        if( IsDraggingFromInventory() && (WindowBase)sController != (WindowBase)null )
                        {
                            sController.OnBuildBuyGenericEvent( null, new UserToolUtils.BuildBuyGenericEventArgs( 1U, 0U, 0U ) );
                            Simulator.AddObject( new OneShotFunctionTask( ExitBuyMode, StopWatch.TickStyles.Seconds, kZoopDurationPlusDelta ) );
                        }
                        else
                        {
                            mBuyModel.ExitBuyMode();
                        }
                        break;

                    case ((int)UITrigger.DesignTool):
                        Audio.StartSound( "ui_primary_button" );
                        OnDesignTool( sender, new UIButtonClickEventArgs() );
                        break;

                    case ((int)UITrigger.SledgeTool):
                        Audio.StartSound( "ui_primary_button" );
                        OnSellTool( sender, new UIButtonClickEventArgs() );
                        break;

                    case ((int)UITrigger.EyedropperTool):
                        Audio.StartSound( "ui_primary_button" );
                        OnCloneTool( sender, new UIButtonClickEventArgs() );
                        break;

                    case ((int)UITrigger.HandTool):
                        Audio.StartSound( "ui_primary_button" );
                        OnHandTool( sender, new UIButtonClickEventArgs() );
                        break;

                    case ((int)UITrigger.DeleteProductFromInventoryWhileDragging):
                        if( IsDraggingFromInventory() )
                        {
                            DeleteWhileDraggingFromInventory();
                        }
                        break;
                }
            }
            // These triggers apply in every mode, including design mode, so they are handled after
            // the mode-restricted switch and not inside it.
            switch( (UITrigger)eventArgs.TriggerCode )
            {
                case UITrigger.GotoBuildMode:
                    // Leaving for build mode while an inventory drag is in progress would leave a
                    // dangling drag, so it is cancelled at once.
                    if( IsDraggingFromInventory() )
                    {
                        UIManager.CancelAnyDragDropNow();
                    }
                    break;
                case UITrigger.GotoInGameStore:
                    if( InGameBrowser.Enable )
                    {
                        Simulator.AddObject( new OneShotFunctionTask( InGameStoreTask ) );
                    }
                    break;
                case UITrigger.GridToggle:
                    // The shortcut flips the button state first because the click handler reads
                    // Selected to decide which mode to apply.
                    mIndoorGridToggleButton.Selected = !mIndoorGridToggleButton.Selected;
                    OnIndoorGridToggleClick( sender, new UIButtonClickEventArgs() );
                    break;
                case UITrigger.DayNightToggle:
                    // Same ordering as the grid toggle: the handler reads the new Selected value.
                    mDayNightToggleButton.Selected = !mDayNightToggleButton.Selected;
                    OnDayNightToggleClick( sender, new UIButtonClickEventArgs() );
                    break;
                case UITrigger.ToggleVideoRecorder:
                    Audio.StartSound( "ui_primary_button" );
                    Sims3.SimIFace.VideoRecording.Status videoRecStatus = VideoRecorder.Status;
                    if( videoRecStatus == Sims3.SimIFace.VideoRecording.Status.RecordingVideo )
                    {
                        UIUtils.StopVideoRecorder();
                    }
                    else
                    {
                        UIUtils.StartVideoRecorder();
                    }
                    break;
                case UITrigger.TakeSnapshot:
                    Audio.StartSound( "ui_camera_photo" );
                    // Sets the base file name before the flash and capture, so the snapshot is
                    // written under that name.
                    VideoRecorder.SnapshotFileName = "Screenshot";
                    Sims3.UI.Hud.CameraFlash.Flash();
                    VideoRecorder.TakeSnapshot();
                    break;
            }
        }
        #endregion

        #region Catalog Category
        private void OnAllButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            ShowAllItems(BUY_CATEGORY_ALL, sender.ID);
            eventArgs.Handled = true;
        }
        #endregion

        #region Edit Events
        /// <summary>
        /// Returns true and consumes the click when an object is held in the hand; the held
        /// operation is cancelled in place of an undo or redo, which would otherwise act on state
        /// under the hand.
        /// </summary>
        private bool UndoRedoCanceledBecauseObjectIsHeld(UIButtonClickEventArgs eventArgs)
        {
            if( World.HandToolGetObjectHeld() != ObjectGuid.InvalidObjectGuid )  // If there is an object in the hand, we should cancel undo/redo
            {
                UserToolUtils.ForwardUserToolTriggerEvent(UserToolUtils.TriggerAction.kBeginMouseOver, (uint)UITrigger.CancelCurrentOperation);  // Cancel current operation
                eventArgs.Handled = true;
                return true;
            }

            return false;
        }

        private void OnUndoButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if( UndoRedoCanceledBecauseObjectIsHeld( eventArgs ) )
                return;


            // If the active tool is the compositor - tell it to do the undo and skip telling the user tool.
            if( CASCompositorController.Instance.DesignModeToolActive )
            {
                CASCompositorController.Instance.Undo();
            }
            else
            {
                // User tool command 100 is paired with 101 in OnRedoButtonClick for the
                // non-compositor path.
                UserToolUtils.UserToolGeneric(100, ResourceKey.kInvalidResourceKey);
            }

            eventArgs.Handled = true;
        }

        private void OnRedoButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if( UndoRedoCanceledBecauseObjectIsHeld( eventArgs ) )
                return;

            // If the active tool is the compositor - tell it to do the redo and skip telling the user tool.
            if( CASCompositorController.Instance.DesignModeToolActive )
            {
                CASCompositorController.Instance.Redo();
            }
            else
            {
                UserToolUtils.UserToolGeneric(101, ResourceKey.kInvalidResourceKey);
            }

            eventArgs.Handled = true;
        }
        #endregion

        #region Catalog Grid Events
        /// <summary>
        /// Selecting a catalog cell. Inventory selection only marks items for deletion. Disabled
        /// cells only explain why they are greyed out. Enabled cells start placement or preview for
        /// products, presets, store offers or collections.
        /// </summary>
        private void OnCatalogGridSelect(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            if( mCurrCatalogType == CatalogType.Inventory )
            {
                // The inventory catalog shows selection to allow deleting individual objects from the
                // inventory.  You cannot select displayed objects to put a ghost in the world.
                return;
            }

            if( !itemClicked.mWin.Enabled )
            {
                BuildBuyProduct product = itemClicked.mTag as BuildBuyProduct;
                BuildBuyPreset preset = itemClicked.mTag as BuildBuyPreset;
                {
                    if( preset != null )
                    {
                        product = preset.Product;
                    }
                }

                // Only a room-type exclusion gets a popup; a cell disabled for other reasons shows
                // nothing.
                if( product != null && ( product.RoomTypeFlags & mRoomCategoryFlagsToExclude ) != 0 )
                {
                    const string POPUP_WARNING_MUST_BE_IN_COMMERCIAL_EXP_KEY = "Ui/Caption/BuildBuy:CommercialInResidentialWarning";
                    // Must be in a commercial lot.
                    Responder.Instance.HudModel.ShowGreyedOutTooltip( POPUP_WARNING_MUST_BE_IN_COMMERCIAL_EXP_KEY,
                        itemClicked.mWin.WindowToScreen( new Vector2( 0f, 0f ) ) );
                }
            }
            else
            {
                BuildBuyProduct product = itemClicked.mTag as BuildBuyProduct;
                BuildBuyPreset preset = itemClicked.mTag as BuildBuyPreset;
                IFeaturedStoreItem featuredItem = itemClicked.mTag as IFeaturedStoreItem;
                IBBCollectionData collectionData = itemClicked.mTag as IBBCollectionData;
                {
                    if( mCatalogPreviewController != null )
                    {
                        mCatalogPreviewController.LastSetSelected = null;
                    }
                    if( product != null )
                    {
                        // With mbNoCharge set every item counts as affordable; otherwise a price
                        // equal to the funds is still affordable, e.g. price 500 with 500 funds.
                        bool booState = true;
                        if( !mbNoCharge )
                        {
                            int currFunds = Responder.Instance.BuyModel.AvailableFunds;
                            booState = (product.Price <= currFunds);
                        }

                        // Set the change-in-progress flag so the preview controller doesn't flicker.
                        if( mCatalogPreviewController != null )
                        {
                            mCatalogPreviewController.ProductChangeInProgress = true;
                        }

                        // We deselected the pickup from the hand: make sure we don't clear the grid selection when the object goes
                        // away.  E.g.  The order of appeance should be:
                        // 1) Catalog grid product selection
                        // 2) Product pickup in the hand: catalog grid selection should remain
                        // 3) Click to put the object down.  Object heave placed in world with grid selection remaining.
                        // 4) Hit delete: product remains in the catalog grid, but will get deselected because the object was destroyed
                        //                and the grid SelectedItem is processed when the object is removed.
                        // 5) Change grid selection or select a different product in the world: Catalog selection will not be updated until
                        //                the user picks up the object.
                        if( World.HandToolGetObjectHeld() != ObjectGuid.InvalidObjectGuid )
                        {
                            mClearGridSelectionOnDelete = false;
                        }

                        // Play the click sound a little early so it is quicker than the corresponding HandTool 
                        // pickup sound.  They are likely to overlap otherwise, causing one to be skipped.
                        Audio.StartSound( "ui_tertiary_button" );

                        // The unaffordable flag is passed so the model can pick up the product in
                        // its unaffordable state without refusing the selection.
                        mBuyModel.SelectBuyProduct( product, !booState );
                        if( mCatalogPreviewController != null )
                        {
                            mCatalogPreviewController.ProductChangeInProgress = false;
                            // ObjectCost is set after ProductChangeInProgress is cleared, once the
                            // model holds the new selection.
                            mCatalogPreviewController.ObjectCost = (int)product.Price;
                        }
                    }
                    else if( preset != null )
                    {
                        product = preset.Product;
                        bool booState = true;
                        // A preset with no product is always treated as affordable and gets no
                        // cost shown.
                        if( product != null && !mbNoCharge )
                        {
                            int currFunds = Responder.Instance.BuyModel.AvailableFunds;
                            booState = (product.Price <= currFunds);
                        }

                        // Set the change-in-progress flag so the preview controller doesn't flicker.
                        if( mCatalogPreviewController != null )
                        {
                            mCatalogPreviewController.ProductChangeInProgress = true;
                        }

                        // We deselected the pickup from the hand: make sure we don't clear the grid selection when the object goes
                        // away.  See above for the explanation why.
                        if( World.HandToolGetObjectHeld() != ObjectGuid.InvalidObjectGuid )
                        {
                            mClearGridSelectionOnDelete = false;
                        }

                        // Play the click sound a little early so it is quicker than the corresponding HandTool 
                        // pickup sound.  They are likely to overlap otherwise, causing one to be skipped.
                        Audio.StartSound( "ui_tertiary_button" );

                        mBuyModel.SelectBuyPreset( preset, !booState );
                        if( mCatalogPreviewController != null )
                        {
                            // Presets whose product is not of resource type 0x319E4F1D are
                            // previewed as non-object catalog items; those of that type are loaded
                            // as a preset instead.
                            if( product != null && product.ProductResourceKey.TypeId != 0x319E4F1Du )
                            {
                                mCatalogPreviewController.ClearTargetPreset();

                                // Grab our TargetPreset
                                mCatalogPreviewController.OnNonObjectCatalogItemSelected( preset, BuildController.ItemState.Collections );
                            }
                            else
                            {
                                mCatalogPreviewController.SetPresetToLoad( preset );
                            }
                            mCatalogPreviewController.ProductChangeInProgress = false;
                            if( product != null )
                            {
                                mCatalogPreviewController.ObjectCost = (int)product.Price;
                            }
                        }
                    }
                    else if( featuredItem != null )
                    {
                        if( mCatalogPreviewController != null )
                        {
                            mCatalogPreviewController.ProductChangeInProgress = true;
                        }

                        // We deselected the pickup from the hand: make sure we don't clear the grid selection when the object goes
                        // away.  See above for the explanation why.
                        if( World.HandToolGetObjectHeld() != ObjectGuid.InvalidObjectGuid )
                        {
                            mClearGridSelectionOnDelete = false;
                        }

                        // Play the click sound a little early so it is quicker than the corresponding HandTool 
                        // pickup sound.  They are likely to overlap otherwise, causing one to be skipped.
                        Audio.StartSound( "ui_tertiary_button" );

                        // Store offers and collections cannot be placed directly, so the product
                        // selection is cleared and the hand tool re-armed; the early return skips
                        // the generic tool reset below.
                        mBuyModel.SelectBuyPreset( null, false );
                        ClearTools();
                        mHandButton.Selected = true;
                        UserToolUtils.UserToolGeneric(4, ResourceKey.kInvalidResourceKey);
                        UIManager.GetSceneWindow().StartForwardingEventsToUserTools();

                        if( mCatalogPreviewController != null )
                        {
                            mCatalogPreviewController.ClearTargetPreset();

                            mCatalogPreviewController.OnSetStoreItem( featuredItem, itemClicked.mWin );
                            mCatalogPreviewController.ProductChangeInProgress = false;
                        }

                        return;
                    }
                    else if( collectionData != null )
                    {
                        if( mCatalogPreviewController != null )
                        {
                            mCatalogPreviewController.ProductChangeInProgress = true;
                        }

                        // We deselected the pickup from the hand: make sure we don't clear the grid selection when the object goes
                        // away.  See above for the explanation why.
                        if( World.HandToolGetObjectHeld() != ObjectGuid.InvalidObjectGuid )
                        {
                            mClearGridSelectionOnDelete = false;
                        }

                        // Play the click sound a little early so it is quicker than the corresponding HandTool 
                        // pickup sound.  They are likely to overlap otherwise, causing one to be skipped.
                        Audio.StartSound( "ui_tertiary_button" );

                        mBuyModel.SelectBuyPreset( null, false );

                        ClearTools();
                        mHandButton.Selected = true;
                        // This line records the collection on mCatalogPreviewController when one
                        // exists.
                        if( mCatalogPreviewController != null )
                        {
                            mCatalogPreviewController.LastSetSelected = collectionData;
                        }
                        UserToolUtils.UserToolGeneric(4, ResourceKey.kInvalidResourceKey);
                        UIManager.GetSceneWindow().StartForwardingEventsToUserTools();

                        if( mCatalogPreviewController != null )
                        {
                            mCatalogPreviewController.ClearTargetPreset();

                            mCatalogPreviewController.OnCollectionSetItem( collectionData, itemClicked.mWin );
                            mCatalogPreviewController.ProductChangeInProgress = false;
                        }

                        return;
                    }
                }

                // Do not deselect when an object is being manipulated in the world.
                ClearTools();
                mDeleteItemFromCollectionButton.Enabled = true;
                mHandButton.Selected = false;

                // show the catalog tooltips if they haven't been completed yet
                TutorialControlMask.ShowControl(TutorialControlMask.ControlIds.Categories, false);
                TutorialControlMask.ShowControl(TutorialControlMask.ControlIds.Catalog, false);
            }
        }
        #endregion

        #region Tool Selections
        /// <summary>
        /// Enters the pattern/design tool (user tool 11) and enables the compositor; also called
        /// with null arguments from OnExitFullEditMode, which both arguments tolerate.
        /// </summary>
        private void OnDesignTool(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.ClickingOnTextureCompositor);

            Responder.Instance.BuyModel.OnEnteredDesignMode();
            ClearTools();
            mDesignButton.Selected = true;
            // -1 means no selection in the catalog grid.
            mCatalogGrid.SelectedItem = -1;  // Tell Catalog grid to de-select
            UserToolUtils.UserToolGeneric(11, ResourceKey.kInvalidResourceKey);
            UIManager.GetSceneWindow().StartForwardingEventsToUserTools();
            BBCompositorManager.Instance.CompositorEnabled = true;
        }

        private void OnHandTool(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            ClearTools();
            mHandButton.Selected = true;
            mCatalogGrid.SelectedItem = -1;  // Tell Catalog grid to de-select
            UserToolUtils.UserToolGeneric(4, ResourceKey.kInvalidResourceKey);
            UIManager.GetSceneWindow().StartForwardingEventsToUserTools();
            BBCompositorManager.Instance.CompositorEnabled = false;
        }

        private void OnSellTool(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Sell and clone are unavailable while mIsEp6RestrictionEnabled is set; the shortcut
            // then does nothing.
            if( mIsEp6RestrictionEnabled ) return;
            ClearTools();
            mSellButton.Selected = true;
            mCatalogGrid.SelectedItem = -1;  // Tell Catalog grid to de-select
            UserToolUtils.UserToolGeneric(12, ResourceKey.kInvalidResourceKey);
            UIManager.GetSceneWindow().StartForwardingEventsToUserTools();
            BBCompositorManager.Instance.CompositorEnabled = false;
        }

        private void OnCloneTool(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if( mIsEp6RestrictionEnabled ) return;
            ClearTools();
            mCloneButton.Selected = true;
            mCatalogGrid.SelectedItem = -1;  // Tell Catalog grid to de-select
            UserToolUtils.UserToolGeneric(22, ResourceKey.kInvalidResourceKey);
            UIManager.GetSceneWindow().StartForwardingEventsToUserTools();
            BBCompositorManager.Instance.CompositorEnabled = false;
        }

        private void OnDayNightToggleClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The HUD model is fetched lazily and may still be null, so each write below is
            // guarded.
            if (null == mHudModel)
                mHudModel = HudController.Instance.Model;
            if (mDayNightToggleButton.Selected)
            {
                Sims3.SimIFace.Audio.StartSound("ui_build_daynight");
                if (null != mHudModel)
                {
                    mHudModel.BuildBuyDayNightMode = BuildBuyDayNightMode.Flipped;
                }
            }
            else
            {
                Sims3.SimIFace.Audio.StartSound("ui_build_daynight");
                if (null != mHudModel)
                {
                    mHudModel.BuildBuyDayNightMode = BuildBuyDayNightMode.Normal;
                }
            }
        }

        private void OnIndoorGridToggleClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (null == mHudModel)
                mHudModel = HudController.Instance.Model;
            if (mIndoorGridToggleButton.Selected)
            {
                Sims3.SimIFace.Audio.StartSound("ui_build_grid_on");
                if (null != mHudModel)
                {
                    mHudModel.FloorGridMode = FloorGridMode.Inside;
                }
            }
            else
            {
                Sims3.SimIFace.Audio.StartSound("ui_build_grid_off");
                if (null != mHudModel)
                {
                    mHudModel.FloorGridMode = FloorGridMode.Normal;
                }
            }
        }

        private void OnBlueprintToggleClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Passes the current lot id; the effect of the true flag is up to the buy model.
            mBuyModel.TransitionToBlueprintMode(mLotId, true);
        }
        #endregion

        #region Static Functions
        /// <summary>
        /// Called after a collection is edited or deleted. The index is looked up by id because the
        /// list may have been reordered or shortened.
        /// </summary>
        public void EditCollectionEnded(ulong collectionId)
        {
            /* Use a known value and id to update the selected collection for the controller */
            sController.CollectionId = collectionId;
            sController.CollectionIndex = sController.mBuyModel.CollectionInfo.CollectionData.FindIndex( MatchCollectionId );

            /* Select the catalog button so that the collections will be shown if the user edited one */
            Button catalogButton = this.GetChildByID((uint)UI.CatalogButton, true) as Button;
            // This is to prevent invalid indexing into the buildbuyproxy.collectiondatalist when the user deletes
            // the currently selected collection and the CollectionIndex is -1, unable to update the main selection.
            if( sController.CollectionIndex != -1 )
            {
                sController.OnCatalogButtonClick( catalogButton, null );
            }
        }

        /// <summary>
        /// Predicate for FindIndex; it reads the static controller's CollectionId because
        /// List.FindIndex takes no extra argument.
        /// </summary>
        private static bool MatchCollectionId(IBBCollectionData collData)
        {
            return ( collData.CollectionId == sController.CollectionId );
        }

        /// <summary>
        /// Deselects every tool button and disables collection deletion; callers select the one
        /// tool they want afterwards.
        /// </summary>
        private void ClearTools()
        {
            mDesignButton.Selected = false;
            mHandButton.Selected = false;
            mSellButton.Selected = false;
            mCloneButton.Selected = false;
            mDeleteItemFromCollectionButton.Enabled = false;
        }

        private void SelectHandTool()
        {
            mHandButton.Selected = true;
        }

        private void UnselectHandTool()
        {
            mHandButton.Selected = false;
        }

        /// <summary>
        /// Returns to the hand tool and clears the catalog selection. It does nothing unless
        /// mbHandtoolResetEnabled is set.
        /// </summary>
        private void ResetHandTool()
        {
            if( mbHandtoolResetEnabled == true )
            {
                // If the Hand Tool has something in it, the user tool is still active in the hand - 
                // don't want to switch it back to the hand tool just because the catalog selection was cleared.
                if( World.HandToolGetObjectHeld() != ObjectGuid.InvalidObjectGuid )
                {
                    mCatalogGrid.SelectedItem = -1;
                    mDeleteItemFromCollectionButton.Enabled = false;
                    // Only the catalog side is cleared here; the user tool stays as is so the held
                    // object is not dropped.
                    mBuyModel.SelectBuyProduct( null, false );

                    BBCompositorManager.Instance.CompositorEnabled = false;
                    return;
                }

                ClearTools();
                mHandButton.Selected = true;
                mCatalogGrid.SelectedItem = -1;  // Tell Catalog grid to de-select
                mDeleteItemFromCollectionButton.Enabled = false;
                UserToolUtils.UserToolGeneric(4, ResourceKey.kInvalidResourceKey);
                UIManager.GetSceneWindow().StartForwardingEventsToUserTools();
                BBCompositorManager.Instance.CompositorEnabled = false;
            }
        }
        #endregion

        #region World Events
        // You can get the pickup until you get the place, or vice-versa, but never
        // both when going from the catalog panel.  The HandTool "remembers" what product
        // you have picked up.
        private void OnHandToolPickup(Object sender, World.HandToolEventArgs eventArgs)
        {
            if( eventArgs.ObjectId != ObjectGuid.InvalidObjectGuid )
            {
                World.HandToolPickupEventArgs htea = eventArgs as World.HandToolPickupEventArgs;
                // The cast is only checked through PickupType; a non-pickup argument would throw
                // here.
                if( htea.PickupType == ePickupTypeHandTool.PutBack )
                {
                    // Attempt to moving into inventory: once the object is physically put back, it 
                    // will appear in the bin, and will remain selected. Calling Wake() will 
                    // end the task early, and will clear the selection.
                    if( mManualPlaceTask.IsValid )
                    {
                        Simulator.Wake( mManualPlaceTask );
                    }

                    return;  // Do not deselect.  (Object will remain in Inventory)
                }

                // Do not attempt to clear the selection if it has already been cleared: this will
                // only be the case if the selection matches the last selected index before we placed it.
                if( mLastItemPlaced >= 0 && mCatalogGrid.SelectedItem < 0 )
                {
                    // Grab the last placed buys item so we can preselect it after
                    {
                        // The grid may have been repopulated and shrunk since placement, so the
                        // index is range-checked.
                        if( mLastItemPlaced < mCatalogGrid.Items.Count )
                        {
                            BuildBuyProduct bbProd = mCatalogGrid.Items[mLastItemPlaced].mTag as BuildBuyProduct;
                            if( bbProd == null )
                            {
                                BuildBuyPreset bbPreset = mCatalogGrid.Items[mLastItemPlaced].mTag as BuildBuyPreset;
                                if( bbPreset != null )
                                {
                                    bbProd = bbPreset.Product;
                                }
                            }

                            // The cell is re-selected only if it still holds the product being
                            // picked up, because the same index may now hold a different item.
                            if( bbProd != null && bbProd.ProductResourceKey == htea.ProductKey )
                            {
                                mCatalogGrid.SelectedItem = mLastItemPlaced;  // Tell Catalog grid to select
                                mDeleteItemFromCollectionButton.Enabled = true;
                            }
                        }
                    }
                }
                // Reset on every pickup so a stale index cannot re-select a cell later.
                mLastItemPlaced = -1;
            }
        }

        /// <summary>
        /// Tracks place and delete edits to keep the catalog selection in step with the world.
        /// </summary>
        private void OnHandToolEdit(Object sender, World.HandToolEventArgs eventArgs)
        {
            if( eventArgs.ObjectId != ObjectGuid.InvalidObjectGuid )
            {
                World.HandToolEditEventArgs htea = eventArgs as World.HandToolEditEventArgs;
                if( htea.EditType == Sims3.SimIFace.World.eEditTypeHandTool.kEditType_Place )
                {
                    // When placing an object, clear the grid catalog selection, but remember the item placed to allow
                    // the pickup event (that comes later) to re-select the product in the catalog grid.
                    mLastItemPlaced = mCatalogGrid.SelectedItem;

                    mCatalogGrid.SelectedItem = -1;  // Tell Catalog grid to de-select
                    mDeleteItemFromCollectionButton.Enabled = false;

                    // If attempted placement was obstructed successfully by pending task, we need to wake task
                    // to complete & remove it.
                    if( mManualPlaceTask.IsValid )
                    {
                        Simulator.Wake( mManualPlaceTask );
                    }
                }
                else if( htea.EditType == Sims3.SimIFace.World.eEditTypeHandTool.kEditType_Delete )
                {
                    // A held object selected from the grid turns this off once, so its deletion
                    // keeps the selection; the flag is then rearmed for the next delete.
                    if( mClearGridSelectionOnDelete )
                    {
                        mCatalogGrid.SelectedItem = -1;  // Tell Catalog grid to de-select
                        mDeleteItemFromCollectionButton.Enabled = false;
                    }
                    mClearGridSelectionOnDelete = true;
                }
            }
        }

        private void OnBuildBuyGenericEvent(Object sender, UserToolUtils.BuildBuyGenericEventArgs eventArgs)
        {
            switch( (BuildBuyGenericCallbackFuncID)eventArgs.FuncID )
            {
                case BuildBuyGenericCallbackFuncID.kCallbackFuncIDToolCancelled:
                    if( CASCompositorController.Instance.DesignModeToolActive )
                    {
                        // Switch back to the Pattern/Swatch/Logo mode (Design Mode).
                        UserToolUtils.UserToolGeneric(11, ResourceKey.kInvalidResourceKey);
                    }
                    else
                    {
                        BBCompositorManager.Instance.CompositorEnabled = false;

                        // If the user pushes escape while placing an object (from any other mode),
                        // go back to HandTool mode and reset the catalog selection.
                        ClearTools();

                        // Any tool other than id 1 falls back to the hand tool; for tool 1 all
                        // tool buttons stay cleared.
                        if( eventArgs.ToolID != 1u )
                        {
                            SelectHandTool();
                            ResetHandTool();
                        }
                    }
                    break;

                case BuildBuyGenericCallbackFuncID.kCallbackFuncIDCollectionsChanged:
                    PopulateCollectionGrid();
                    break;
            }
        }

        /// <summary>
        /// Re-tints the grid on each funds change; with mbNoCharge set everything stays affordable,
        /// so tinting is skipped.
        /// </summary>
        private void OnFundsChanged( int funds )
        {
            if( !mbNoCharge )
            {
                // Update for graying out unaffordable items.
                UpdateGridItemTint( funds );
            }
        }

        /// <summary>
        /// Categories are reloaded before repopulating so the grid uses the new locale's strings.
        /// </summary>
        private void OnLocaleChange()
        {
            LoadCategoryXML(); // Reload categories, room type descriptions, etc.
            RepopulateCatalogGrid();
        }
        #endregion

        #region TNS events and callbacks

        /// <summary>
        /// Store-notification selection. It mirrors the featured-item branch of OnCatalogGridSelect
        /// but passes no source window to the preview.
        /// </summary>
        private void OnStoreTNSItemSelected (IFeaturedStoreItem item)
        {
            IFeaturedStoreItem featuredItem = item;
            if( mCatalogPreviewController != null )
            {
                mCatalogPreviewController.LastSetSelected = null;
            }
            if( featuredItem != null )
            {
                if( mCatalogPreviewController != null )
                {
                    mCatalogPreviewController.ProductChangeInProgress = true;
                }

                // We deselected the pickup from the hand: make sure we don't clear the grid selection when the object goes
                // away.  See above for the explanation why.
                if( World.HandToolGetObjectHeld() != ObjectGuid.InvalidObjectGuid )
                {
                    mClearGridSelectionOnDelete = false;
                }

                // Play the click sound a little early so it is quicker than the corresponding HandTool 
                // pickup sound.  They are likely to overlap otherwise, causing one to be skipped.
                Audio.StartSound( "ui_tertiary_button" );

                mBuyModel.SelectBuyPreset( null, false );
                ClearTools();
                mHandButton.Selected = true;
                UserToolUtils.UserToolGeneric( 4, ResourceKey.kInvalidResourceKey );
                UIManager.GetSceneWindow().StartForwardingEventsToUserTools();

                if( mCatalogPreviewController != null )
                {
                    mCatalogPreviewController.ClearTargetPreset();

                    mCatalogPreviewController.OnSetStoreItem( featuredItem, null );
                    mCatalogPreviewController.ProductChangeInProgress = false;
                }
            }
            else
            {
                // Do not deselect when an object is being manipulated in the world.
                ClearTools();
                mDeleteItemFromCollectionButton.Enabled = true;
                mHandButton.Selected = false;
            }
        }

        #endregion

        #region Design Mode
        /// <summary>
        /// The zoom is saved on every call, even when already active, so a repeated enter
        /// overwrites it with the current zoom.
        /// </summary>
        private void OnEnterFullEditMode()
        {
            mPreDesignZoom = CameraController.GetZoom();

            if( !mbCompositorActive )
            {
                mbCompositorActive = true;

                if( (WindowBase)mToolsPuckWin != (WindowBase)null )
                {
                    mToolsPuckWin.Visible = false;
                }

                if( (WindowBase)mToolsPuckCAStyleBackgroundWin != (WindowBase)null )
                {
                    mToolsPuckCAStyleBackgroundWin.Visible = true;
                }

                if( (WindowBase)mMiddlePuckWin != (WindowBase)null )
                {
                    // Middle puck visibility is saved so that exit restores it and does not force
                    // it visible.
                    mbCompositorSaveMiddlePuckVisibility = mMiddlePuckWin.Visible;
                    mMiddlePuckWin.Visible = false;
                }

                mUndoButton.Enabled = false;
                mRedoButton.Enabled = false;

                UserToolUtils.SetCurrentUserTool( 11, ResourceKey.kInvalidResourceKey,
                    ResourceKey.kInvalidResourceKey, ResourceKey.kInvalidResourceKey, "", 1 );

                // Mode switching is locked while designing so the compositor state cannot be left
                // half-applied.
                mPuckController.BuildModeEnabled = false;
                mPuckController.BuyModeEnabled = false;
                mPuckController.LiveModeEnabled = false;

                BorderTreatmentsController.SetButtonEnabled( false );

                if( ko != null )
                    ko();
            }
        }

        /// <summary>
        /// The restore steps run only on a real active-to-inactive transition; the camera and tool
        /// reset below run on every call.
        /// </summary>
        private void OnExitFullEditMode()
        {
            if( mbCompositorActive )
            {
                mbCompositorActive = false;
                if( (WindowBase)mToolsPuckWin != (WindowBase)null )
                {
                    mToolsPuckWin.Visible = true;
                }

                if( (WindowBase)mToolsPuckCAStyleBackgroundWin != (WindowBase)null )
                {
                    mToolsPuckCAStyleBackgroundWin.Visible = false;
                }

                if( (WindowBase)mMiddlePuckWin != (WindowBase)null )
                {
                    mMiddlePuckWin.Visible = mbCompositorSaveMiddlePuckVisibility;
                }

                UserToolUtils.UserToolGeneric( 502, ResourceKey.kInvalidResourceKey );

                // Buy mode shares the build permission, and live mode is always re-enabled.
                mPuckController.BuildModeEnabled = mIsBuildModeAllowed;
                mPuckController.BuyModeEnabled = mIsBuildModeAllowed;
                mPuckController.LiveModeEnabled = true;

                BorderTreatmentsController.SetButtonEnabled( true );

                if( kp != null )
                    kp();
            }

            CameraController.RequestLerpToZoomAndRotation( mPreDesignZoom, CameraController.GetPitchDegrees(), CameraController.GetYawDegrees(), 1.0f );

            BBCompositorManager.Instance.CompositorEnabled = false;
            ClearTools();
            ResetHandTool();
            // Ends in the design tool after the compositor is disabled, so the player returns to
            // the pattern tool outside full edit mode.
            OnDesignTool( null, null );

            // The inventory grid is left untouched; other catalogs are rebuilt to show design
            // changes.
            if( mCurrCatalogType != CatalogType.Inventory )
            {
                RepopulateCatalogGrid();
            }
        }
        #endregion

        #region Debug Commands
        private void RegisterDebugCommand()
        {
            mShowAssetNamesHandler = new CommandHandler( OnShowAssetNames );
            CommandSystem.RegisterCommand( "objectassetnames", "Shows a special tooltip on object assets in buy/build modes with their asset name",
                                            mShowAssetNamesHandler, true );
        }

        private void UnregisterDebugCommand()
        {
            CommandSystem.UnregisterCommand( "objectassetnames" );
        }

        /// <summary>
        /// Shows or hides the debug category. Hiding it while it is the selected category falls
        /// back to Category1 so no hidden category stays active.
        /// </summary>
        private int ShowDebugItems(bool bShow)
        {
            Button debugButton = mCategorySelectionPanel.GetChildByID((uint)UI.ShowDebugItems, true) as Button;
            bool currState = debugButton.Selected;

            debugButton.Visible = bShow;

            if( bShow )
            {
                // Switch to catalog category mode.
                mCatalogRoomModeButton.Selected = false;
                mCatalogInventoryModeButton.Selected = false;
                mCatalogCategoryModeButton.Selected = true;

                // The tag is cast unchecked, so the catalog-mode button must carry a Catalog tag.
                Catalog catalogMode = (Catalog)(mCatalogCategoryModeButton.Tag);

                mBuyModel.SetBuildCurrCatalogButtonId( mCatalogCategoryModeButton.ID );
                SelectCatalog( catalogMode );

                Category debugCategory = (Category)debugButton.Tag;

                debugButton.Selected = true;
                OnSelectCategory( debugCategory );
            }
            else
            {
                // If the debug button is hiding, and we are on the debug category, switch back
                // to the first category.
                if( mCatalogCategoryModeButton.Selected )
                {
                    if( currState == true )
                    {
                        Button category1Button = mCategorySelectionPanel.GetChildByID( (uint)UI.Category1, true ) as Button;

                        debugButton.Selected = false;
                        category1Button.Selected = true;

                        Category category1 = (Category)(category1Button.Tag);

                        OnSelectCategory( category1 );
                    }
                }
            }

            // Unselect all grid products
            SelectHandTool();
            ResetHandTool();
            return 0;
        }

        /// <summary>
        /// The first argument, if it is a string, names the processing type; otherwise null is
        /// passed. The work runs as a one-shot simulator task, not on the command call.
        /// </summary>
        private int OnPlaceObjectsCommand(object[] param)
        {
            string procType = null;
            if( param.Length > 0 )
            {
                procType = param[0] as String;
            }

            Simulator.AddObject( new OneShotFunctionWithParams( PlaceObjectsTask, procType ) );
            return 1;
        }
        #endregion
    }
}
