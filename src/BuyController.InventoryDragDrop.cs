/*
 * Creates catalog objects on the lot, optionally limited to one product pack, and lets the user
 * place any that fail by hand. It also runs drag and drop between the family inventory grid and
 * the world's hand tool. PlaceObjectsTask fills mFailedAutoPlaceProducts, and the notification
 * button later runs PlaceObjectsCallbackTask over that same list. SetInventoryMode attaches or
 * detaches the grid, drop-window, hand-tool and live-drag handlers as one set. A grid drag starts
 * on mouse-up through mLiveDragHelper. DragOver keeps mInsertionType and the highlighted cell
 * current, and DragDrop reads mInsertionType to decide where the dragged objects go.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Audio = Sims3.SimIFace.Audio;
using Sims3.Metadata;
using Sims3.UI.InteriorDesigner;

namespace Sims3.UI
{
    public partial class BuyController : Window, ITooltippable
    {
        /// <summary>
        /// Runs as a simulator task. arg may be null, a non-string or a product name. Only a string
        /// is parsed; otherwise productId stays 0, which lets every product through the filter
        /// below.
        /// </summary>
        private void PlaceObjectsTask(object arg)
        {
            ProductID_CS productId = 0;
            if (arg != null)
            {
                string productIdText = arg as string;
                if (productIdText != null)
                {
                    // The text is lowercased before the lookup, so "EP01" and "ep01" parse the
                    // same way.
                    productIdText = productIdText.ToLower();
                    if (!ResourceUtils.TryConvertStringToProductId(productIdText, out productId))
                    {
                        SimpleMessageDialog.Show(null, "Invalid argument: " + (arg as string) + "\nShould be BaseGame, EP01, SP01, etc. or Blank to try (and probably fail) to place all installed");
                        return;
                    }
                }
            }
            ProgressDialog.Show("Adding objects");
            // A fresh list is made on every run, so failures from an earlier run are dropped
            // before this run adds its own.
            mFailedAutoPlaceProducts = new List<object>();
            try
            {
                foreach (BuildBuyProduct objProduct in UserToolUtils.GetObjectProductListFiltered(BUY_CATEGORY_ALL, BUILD_CATEGORY_ALL, BUY_SUBCATEGORY_ALL, BUY_SUBCATEGORY2_ALL, BUY_SUBCATEGORY_ALL, 0L, ROOM_CATEGORY_ALL, mRoomCategoryFlagsToExclude, 0U))
                {
                    // Skips products hidden from the catalog, products whose build category flags
                    // have the 32U bit set, and buildable shells.
                    if (!objProduct.ShowInCatalog || (objProduct.BuildCategoryFlags & 32U) == 32U || objProduct.IsBuildableShell)
                    {
                        continue;
                    }
                    // The pack number from the resource group is shifted by one before it is
                    // compared with the parsed id. For example, a group that maps to 0 matches
                    // only a parsed id of 1.
                    uint productIdUint = ContentCategoryHandler.ProductID(objProduct.ProductResourceKey.GroupId) + (uint)1;
                    Vector3 lotPosition = this.mBuyModel.GetLotPosition(mLotId);
                    Vector3 forward = new Vector3(1f, 0f, 0f);
                    // A productId of 0 means no filter. Any other value keeps only products whose
                    // shifted pack number equals it.
                    if (!(productId == 0 || (uint)productId == productIdUint))
                    {
                        continue;
                    }
                    // Each object is created at the lot position, facing +X, before a free spot is
                    // searched for.
                    Simulator.ObjectInitParameters initParams = new Simulator.ObjectInitParameters(0UL, lotPosition, 0, forward, (Sims3.SimIFace.HiddenFlags)0);
                    initParams.SafeToRefresh = true;
                    ObjectGuid result = Simulator.CreateObject(objProduct.ProductResourceKey, null, initParams);
                    // If creation fails, the product is skipped silently. It is not added to the
                    // failure list, so it is never offered for manual placement.
                    if (result == ObjectGuid.InvalidObjectGuid)
                    {
                        continue;
                    }
                    World.FindGoodLocationParams location = new World.FindGoodLocationParams(lotPosition);
                    Vector3 position = lotPosition;
                    Vector3 rotation = forward;
                    // The task yields twice between creating the object and asking the world for a
                    // location.
                    Simulator.Sleep(0U);
                    Simulator.Sleep(0U);
                    // FindGoodLocation decides the final spot. Position and rotation are
                    // overwritten only when it succeeds.
                    if (World.FindGoodLocation(result, location, out position, out rotation))
                    {
                        Objects.SetPosition(result, position);
                        Objects.SetForward(result, rotation);
                    }
                    else
                    {
                        // On failure the object is taken out of the object manager before it is
                        // destroyed, and only its product is kept for the manual pass.
                        World.RemoveObjectFromObjectManager(result);
                        Simulator.DestroyObject(result);
                        mFailedAutoPlaceProducts.Add(objProduct);
                    }
                    Simulator.Sleep(0U);
                }
            }
            finally
            {
                // Runs even if an exception escapes the loop, so the progress dialog is always
                // closed and any failures gathered so far are still reported.
                ProgressDialog.Close();
                if (mFailedAutoPlaceProducts.Count > 0)
                {
                    string failedNames = string.Empty;
                    // Builds a comma-separated list, such as "A, B, C". The separator is added
                    // only once failedNames is non-empty, so there is no leading comma.
                    foreach (BuildBuyProduct failedProduct in mFailedAutoPlaceProducts)
                    {
                        if (!string.IsNullOrEmpty(failedNames))
                        {
                            failedNames += ", ";
                        }
                        failedNames += Responder.Instance.LocalizationModel.FillInTokens(false, failedProduct.CatalogName, new object[0]);
                    }
                    string message = "The following objects failed to place:\n" + failedNames;
                    StyledNotification.Format format = new StyledNotification.Format(message, StyledNotification.NotificationStyle.kDebugAlert);
                    StyledNotification.Show(format);
                    // The second notification carries the button that starts manual placement
                    // through PlaceObjectsCallback.
                    format = new StyledNotification.Format("Do you want to place manually?", "Place Objects", new StyledNotification.ButtonPressed(PlaceObjectsCallback), StyledNotification.NotificationStyle.kDebugAlert);
                    mManualAutoPlaceNotification = StyledNotification.Show(format);
                    // Clears the stored notification when it closes, so
                    // mManualAutoPlaceNotification refers only to an open notification.
                    mManualAutoPlaceNotification.Closed += new Notification.NotificationClosedEventHandler(OnNotificationClosed);
                }
            }
        }
        private void OnNotificationClosed()
        {
            mManualAutoPlaceNotification = null;
        }

        /// <summary>
        /// Starts manual placement only while build/buy mode is active. The work runs as a one-shot
        /// simulator task because it sleeps between products.
        /// </summary>
        private void PlaceObjectsCallback()
        {            
            if (Responder.Instance.HudModel.IsBuildBuyMode())
            {
                mManualAutoPlaceTask = Simulator.AddObject(new OneShotFunctionTask(PlaceObjectsCallbackTask));
            }
        }

        /// <summary>
        /// Walks the failures from the last PlaceObjectsTask run one at a time. Each product is
        /// selected in the buy model as if picked from the catalog, and then this task sleeps.
        /// </summary>
        private void PlaceObjectsCallbackTask()
        {
            foreach (BuildBuyProduct objProduct in mFailedAutoPlaceProducts)
            {
                // ProductChangeInProgress is raised only around SelectBuyProduct, and only when a
                // preview controller exists.
                if (mCatalogPreviewController != null) mCatalogPreviewController.ProductChangeInProgress = true;
                mBuyModel.SelectBuyProduct(objProduct, false);
                if (mCatalogPreviewController != null) mCatalogPreviewController.ProductChangeInProgress = false;
                if (mCatalogPreviewController != null) mCatalogPreviewController.ObjectCost = (int)objProduct.Price;
                // Tools are cleared after selection and before the task sleeps.
                this.ClearTools();
                // Keeps this task's guid in mManualPlaceTask only while it waits on the current
                // product. The guid is reset to invalid after each product.
                mManualPlaceTask = Simulator.CurrentTask;
                if (mManualPlaceTask.IsValid)
                {
                    Simulator.Sleep(uint.MaxValue);
                    // We wait here till the current task finishes, then we procceed
                }
                mManualPlaceTask = ObjectGuid.InvalidObjectGuid;
            }
            
        }

        /// <summary>
        /// Console-style handler that shows every buy category and returns 0.
        /// </summary>
        private int OnShowAllItems(object[] param)
        {
            ShowAllItems(BUY_CATEGORY_ALL, 0u);
            return 0;
        }
        /// <summary>
        /// Sets the asset-name flag only when the first argument is a bool. An empty argument
        /// array, or a non-bool first argument, leaves the flag unchanged. It returns 1 either way.
        /// </summary>
        private int OnShowAssetNames(object[] param)
        {
            if (param.Length > 0)
            {
                if (param[0] is bool)
                {
                    sbShowDebugAssetNames = (bool)param[0];
                }
            }
            return 1;
        }

        /// <summary>
        /// Turning the mode on registers handlers only once, because mbInventoryEventsRegistered
        /// guards it. A call to turn it off, or a call to turn it on while mFamilyInventory is
        /// null, removes the handlers only if they were registered. Removal uses new delegate
        /// instances; this works because C# delegates compare equal when their target and method
        /// match.
        /// </summary>
        private void SetInventoryMode(bool bTurnOn)
        {
            ItemGrid catalogGridView = mGridInventory.Grid;
            if (bTurnOn && mFamilyInventory != null)
            {
                if (!mbInventoryEventsRegistered)
                {
                    if (mFamilyInventory != null)
                    {
                        mFamilyInventory.InventoryChanged += new InventoryChangedCallback(OnInventoryChanged);
                    }
                    catalogGridView.InternalGrid.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnGridMouseDown);
                    catalogGridView.InternalGrid.MouseMove += new UIEventHandler<UIMouseEventArgs>(OnGridMouseMove);
                    catalogGridView.InternalGrid.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnGridMouseUp);
                    catalogGridView.InternalGrid.DragEnter += new UIEventHandler<UIDragEventArgs>(OnGridDragEnter);
                    catalogGridView.InternalGrid.DragLeave += new UIEventHandler<UIDragEventArgs>(OnGridDragLeave);
                    catalogGridView.InternalGrid.DragOver += new UIEventHandler<UIDragEventArgs>(OnGridDragOver);
                    catalogGridView.InternalGrid.DragQueryContinue += new UIEventHandler<UIQueryContinueDragEventArgs>(OnGridDragQueryContinue);
                    catalogGridView.InternalGrid.DragDrop += new UIEventHandler<UIDragEventArgs>(OnGridDragDrop);
                    catalogGridView.InternalGrid.DragEnd += new UIEventHandler<UIDragEventArgs>(OnGridDragEnd);
                    catalogGridView.InternalGrid.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnGridFocusLost);
                    mFamilyInventoryDragDropWindow.DragEnter += new UIEventHandler<UIDragEventArgs>(OnGridDragEnter);
                    mFamilyInventoryDragDropWindow.DragLeave += new UIEventHandler<UIDragEventArgs>(OnGridDragLeave);
                    mFamilyInventoryDragDropWindow.DragOver += new UIEventHandler<UIDragEventArgs>(OnGridDragOver);
                    mFamilyInventoryDragDropWindow.DragDrop += new UIEventHandler<UIDragEventArgs>(OnGridDragDrop);

                    // The hand tool's rotate-to-move callback and the live-drag callbacks are tied
                    // to the same on/off switch as the grid handlers.
                    World.OnHandToolRotateToMoveCallback += new Sims3.SimIFace.World.HandToolEventHandler(HandToolPickupHandler);

                    World.IsInLiveDragModeCallback += new World.IsInLiveDragModeEventHandler(IsInLiveDragModeHandler);
                    mLiveDragHelper.LiveDragStarted += new VoidEventHandler(OnLiveDragStarted);
                    mLiveDragHelper.LiveDragEnded += new VoidEventHandler(OnLiveDragEnded);
                    

                    mbInventoryEventsRegistered = true;
                }
            }
            else if (mbInventoryEventsRegistered)
            {
                if (mFamilyInventory != null)
                {
                    mFamilyInventory.InventoryChanged -= new InventoryChangedCallback(OnInventoryChanged);
                }
                catalogGridView.InternalGrid.MouseDown -= new UIEventHandler<UIMouseEventArgs>(OnGridMouseDown);
                catalogGridView.InternalGrid.MouseMove -= new UIEventHandler<UIMouseEventArgs>(OnGridMouseMove);
                catalogGridView.InternalGrid.MouseUp -= new UIEventHandler<UIMouseEventArgs>(OnGridMouseUp);
                catalogGridView.InternalGrid.DragEnter -= new UIEventHandler<UIDragEventArgs>(OnGridDragEnter);
                catalogGridView.InternalGrid.DragLeave -= new UIEventHandler<UIDragEventArgs>(OnGridDragLeave);
                catalogGridView.InternalGrid.DragOver -= new UIEventHandler<UIDragEventArgs>(OnGridDragOver);
                catalogGridView.InternalGrid.DragQueryContinue -= new UIEventHandler<UIQueryContinueDragEventArgs>(OnGridDragQueryContinue);
                catalogGridView.InternalGrid.DragDrop -= new UIEventHandler<UIDragEventArgs>(OnGridDragDrop);
                catalogGridView.InternalGrid.DragEnd -= new UIEventHandler<UIDragEventArgs>(OnGridDragEnd);
                mFamilyInventoryDragDropWindow.DragEnter -= new UIEventHandler<UIDragEventArgs>(OnGridDragEnter);
                mFamilyInventoryDragDropWindow.DragLeave -= new UIEventHandler<UIDragEventArgs>(OnGridDragLeave);
                mFamilyInventoryDragDropWindow.DragOver -= new UIEventHandler<UIDragEventArgs>(OnGridDragOver);
                mFamilyInventoryDragDropWindow.DragDrop -= new UIEventHandler<UIDragEventArgs>(OnGridDragDrop);

                World.OnHandToolRotateToMoveCallback -= new Sims3.SimIFace.World.HandToolEventHandler(HandToolPickupHandler);

                World.IsInLiveDragModeCallback -= new World.IsInLiveDragModeEventHandler(IsInLiveDragModeHandler);
                mLiveDragHelper.LiveDragStarted -= new VoidEventHandler(OnLiveDragStarted);
                mLiveDragHelper.LiveDragEnded -= new VoidEventHandler(OnLiveDragEnded);

                mbInventoryEventsRegistered = false; // aka off.
            }
        }

        #region Inventory Drag and Drop

        /// <summary>
        /// A left press marks the clicked item as selected and dragging, unless it is in use. The
        /// press does not start a drag; that happens in OnGridMouseUp.
        /// </summary>
        private void OnGridMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                ItemGridCellItem clickedCell = new ItemGridCellItem();
                if (mCatalogGrid.GetItemAtPosition(eventArgs.MousePosition, ref clickedCell))
                {
                    mClickedItemWin = clickedCell.mWin as Sims3.UI.Hud.InventoryItemWin;
                    if (mClickedItemWin != null && !mClickedItemWin.InUse)
                    {
                        mClickedItemWin.ItemDrawState |= (uint)(InventoryItemWin.ItemDrawStateFlags.kDrawStateSelected | InventoryItemWin.ItemDrawStateFlags.kDrawStateDragging);
                    }
                }

                // Captures the mouse to the grid even when no item was hit, so the matching
                // MouseUp comes back here and releases the capture.
                UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
            }

        }

        /// <summary>
        /// Hover highlighting runs only while no item is pressed and no drag is active. It moves
        /// the highlight flag from the previously hovered item to the current one.
        /// </summary>
        private void OnGridMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (mClickedItemWin == null && !mbDragging)
            {
                ItemGridCellItem hoveredCell = new ItemGridCellItem();
                if (mCatalogGrid.GetItemAtPosition(eventArgs.MousePosition, ref hoveredCell))
                {
                    Sims3.UI.Hud.InventoryItemWin hoveredItemWin = hoveredCell.mWin as Sims3.UI.Hud.InventoryItemWin;
                    // Comparing with the last item avoids rewriting draw state on every move over
                    // the same cell.
                    if (hoveredItemWin != mLastHighlightedItemWin)
                    {
                        if (mLastHighlightedItemWin != null)
                        {
                            mLastHighlightedItemWin.ItemDrawState &= ~(uint)InventoryItemWin.ItemDrawStateFlags.kDrawStateHighlight;
                        }

                        mLastHighlightedItemWin = hoveredItemWin;
                        if (mLastHighlightedItemWin != null && !mLastHighlightedItemWin.InUse)
                        {
                            mLastHighlightedItemWin.ItemDrawState |= (uint)InventoryItemWin.ItemDrawStateFlags.kDrawStateHighlight;
                        }
                    }
                }
                else if (mLastHighlightedItemWin != null)
                {
                    mLastHighlightedItemWin.ItemDrawState &= ~(uint)InventoryItemWin.ItemDrawStateFlags.kDrawStateHighlight;
                    mLastHighlightedItemWin = null;
                }
            }
        }

        /// <summary>
        /// A left release clears the press flags and releases the capture. If the pressed item
        /// holds a stack, the release then tries to attach the stack's top object to the hand tool
        /// and start a live drag.
        /// </summary>
        private void OnGridMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                // Deselect the item
                if (mClickedItemWin != null && !mClickedItemWin.InUse)
                {
                    mClickedItemWin.ItemDrawState &= ~(uint)(InventoryItemWin.ItemDrawStateFlags.kDrawStateSelected | InventoryItemWin.ItemDrawStateFlags.kDrawStateDragging);
                }

                UIManager.ReleaseCapture(InputContext.kICMouse, sender);

                // Perform drag and drop if we moused up on the item and it's not in use
                if (mClickedItemWin != null)
                {
                    IInventoryItemStack clickedItemStack = mClickedItemWin.Tag as IInventoryItemStack;
                    if (clickedItemStack != null)
                    {
                        // The rotate-to-move handler is detached around the attach and drag start,
                        // so no rotate-to-move event raised in between reaches
                        // HandToolPickupHandler. It is reattached afterwards whether or not the
                        // attach succeeded.
                        World.OnHandToolRotateToMoveCallback -= new Sims3.SimIFace.World.HandToolEventHandler(HandToolPickupHandler);
                        if ((mClickedItemWin != null) && (!mClickedItemWin.InUse) && mLiveDragHelper.TryAttachToHandTool(clickedItemStack.TopObject, false))
                        {
                            mDragInfo = new InventoryPanel.InventoryDragInfo();
                            mDragInfo.mDragOriginatingInventory = mFamilyInventory;
                            // A grid-started drag moves one object, never the whole stack, so the
                            // origin is marked as a single item.
                            mDragInfo.mbDragOriginIsStack = false;
                            mDragInfo.mDragOriginStack = clickedItemStack;
                            mDragInfo.mDragOriginWin = mClickedItemWin;

                            if (mLastHighlightedItemWin != null)
                            {
                                // Assigning a state here replaces all flags rather than adding
                                // one. The hover item is reset to normal, and the origin is fully
                                // dimmed.
                                mLastHighlightedItemWin.ItemDrawState = (uint)InventoryItemWin.ItemDrawStateFlags.kDrawStateNormal;
                                mLastHighlightedItemWin = null;
                            }
                            mClickedItemWin.ItemDrawState = (uint)InventoryItemWin.ItemDrawStateFlags.kDrawStateDimmed;
                            mClickedItemWin.GrabAllHandleWin.DrawState = (uint)InventoryItemWin.GrabAllDrawStateFlags.kGrabAllDrawStateDimmed;

                            // The preview count drops by the number of dragged objects. For
                            // example, a stack of 5 with 1 object dragged shows 4.
                            mClickedItemWin.PreviewStackItemCount -= mLiveDragHelper.DraggedObjectsCount;

                            mLiveDragHelper.StartBuyModeDrag(sender, new LiveDragData(mDragInfo), false);
                        }
                        World.OnHandToolRotateToMoveCallback += new Sims3.SimIFace.World.HandToolEventHandler(HandToolPickupHandler);
                    }
                }

                // The pressed item is forgotten on every left release, so the next move can
                // hover-highlight again.
                mClickedItemWin = null;
            }
        }
        /// <summary>
        /// Clears any hover highlight on focus loss, but not during a drag, when highlight state
        /// belongs to the drag handlers.
        /// </summary>
        private void OnGridFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (!mbDragging)
            {
                if (mLastHighlightedItemWin != null)
                {
                    // Stop highlighing the item
                    mLastHighlightedItemWin.ItemDrawState &= ~(uint)InventoryItemWin.ItemDrawStateFlags.kDrawStateHighlight;
                    mLastHighlightedItemWin = null;
                }
            }
        }

        /// <summary>
        /// Sets Result to tell the drag system whether the family inventory will accept the drop. A
        /// drag that came from an inventory checks the whole stack or only its top object. A drag
        /// that came from the world checks the dragged objects and their children.
        /// </summary>
        private void OnGridDragEnter(WindowBase sender, UIDragEventArgs eventArgs)
        {
            if (eventArgs.Data is LiveDragData && mFamilyInventory != null)
            {
                if (mDragInfo != null && mDragInfo.mDragOriginStack != null && mDragInfo.mDragOriginStack.Count > 0)
                {
                    if (mDragInfo.mbDragOriginIsStack)
                    {
                        eventArgs.Result = mFamilyInventory.CanAddStackToInventory(mDragInfo.mDragOriginStack);
                    }
                    else
                    {
                        eventArgs.Result = mFamilyInventory.CanAddObjectToInventory(mDragInfo.mDragOriginStack.TopObject);
                    }
                }
                else
                {
                    eventArgs.Result = CanAddDraggedObjectsToFamilyInventory();
                }
            }
        }

        /// <summary>
        /// Mouse positions arrive in the sender's coordinates. They are converted to screen
        /// coordinates and then to the target window's coordinates before every hit test and
        /// highlight update.
        /// </summary>
        private void OnGridDragOver(WindowBase sender, UIDragEventArgs eventArgs)
        {
            if (eventArgs.Data is LiveDragData)
            {
                ItemGridCellItem dragCell = new ItemGridCellItem();

                // Update the last highlighted item win, if there is one, to reflect whether or not we can drop here and what the insertion type is
                if (mLastDragHighlightedWin != null)
                {
                    // Refreshes the current highlight first, so mInsertionType follows the cursor
                    // within the same cell.
                    mInsertionType = mLastDragHighlightedWin.UpdateHighlight(mLastDragHighlightedWin.ScreenToWindow(sender.WindowToScreen(eventArgs.MousePosition)), mbLastDragCanStack);
                }

                // Try to find a new item win to highlight
                if (mCatalogGrid.GetItemAtPosition(mCatalogGrid.ScreenToWindow(sender.WindowToScreen(eventArgs.MousePosition)), ref dragCell))
                {
                    Sims3.UI.Hud.InventoryItemWin dragItemWin = dragCell.mWin as Sims3.UI.Hud.InventoryItemWin;
                    bool highlightChanged = false;
                    if (mLastDragHighlightedWin != dragItemWin)
                    {
                        // A cell is not highlighted if its item is in use or is the window the
                        // drag started from, which keeps an item from being dropped onto itself.
                        if (dragItemWin == null || !dragItemWin.InUse)
                        {
                            if (mDragInfo == null || mDragInfo.mDragOriginWin == null || mDragInfo.mDragOriginWin != dragItemWin)
                            {
                                highlightChanged = true;
                                mLastDragHighlightedWin = dragItemWin;
                                if (mLastDragHighlightedWin != null)
                                {
                                    IInventoryItemStack dragItemStack = dragCell.mTag as IInventoryItemStack;
                                    // Stacking is allowed only when something is being dragged and
                                    // the inventory accepts the top dragged object onto the stack
                                    // in that cell.
                                    mbLastDragCanStack = mLiveDragHelper.DraggedObjectsCount > 0 && mFamilyInventory.CanAddObjectToStack(mLiveDragHelper.TopDraggedObject, dragItemStack);
                                    mInsertionType = mLastDragHighlightedWin.UpdateHighlight(mLastDragHighlightedWin.ScreenToWindow(sender.WindowToScreen(eventArgs.MousePosition)), mbLastDragCanStack);
                                }
                            }
                        }
                    }

                    // An empty cell with no new highlight means no insertion point, so the drop
                    // falls back to the no-insertion path.
                    if (!highlightChanged && dragItemWin == null)
                    {
                        mInsertionType = InventoryItemWin.InsertionType.None;
                    }
                }

                else
                {
                    mInsertionType = InventoryItemWin.InsertionType.None;
                }

                // Update the puck to reflect the drop location
                if (mInsertionType == InventoryItemWin.InsertionType.None)
                {
                    mMiddlePuckWin.DrawState |= (uint)InventoryItemWin.ItemDrawStateFlags.kDrawStateAcceptDrop;
                }
                else
                {
                    mMiddlePuckWin.DrawState &= ~(uint)InventoryItemWin.ItemDrawStateFlags.kDrawStateAcceptDrop;
                }
            }
        }

        /// <summary>
        /// Leaving for the window with ID 107707907u, or for the catalog grid itself, keeps the
        /// current puck and highlight state. Any other destination clears the puck and forgets the
        /// highlighted item.
        /// </summary>
        private void OnGridDragLeave(WindowBase sender, UIDragEventArgs eventArgs)
        {
            if (eventArgs.Data is LiveDragData)
            {
                WindowBase overWin = UIManager.GetWindowFromPoint(sender.WindowToScreen(eventArgs.MousePosition));
                if (overWin != null && overWin.ID == 107707907u || overWin == mCatalogGrid)
                {
                    return;
                }

                // Remove the puck
                mMiddlePuckWin.DrawState &= ~(uint)InventoryItemWin.ItemDrawStateFlags.kDrawStateAcceptDrop;

                // Remove the highlight
                if (mLastDragHighlightedWin != null)
                {
                    // Update the highlight one last time before forgetting about the highlighted item
                    mInsertionType = mLastDragHighlightedWin.UpdateHighlight(mLastDragHighlightedWin.ScreenToWindow(sender.WindowToScreen(eventArgs.MousePosition)), mbLastDragCanStack);
                    mLastDragHighlightedWin = null;
                }
            }
        }

        /// <summary>
        /// Polled during a drag. Releasing the left button over the live-drag helper either ends
        /// the buy-mode drag as a drop or keeps it running. Releasing it elsewhere always drops.
        /// While the button is held, the cursor is forwarded to the user tool so the dragged object
        /// follows it.
        /// </summary>
        private void OnGridDragQueryContinue(WindowBase sender, UIQueryContinueDragEventArgs eventArgs)
        {
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                if (!eventArgs.MouseDown)
                {
                    if (eventArgs.DestinationWindow == mLiveDragHelper)
                    {
                        // Clears the user tool data with argument 1 before asking whether the
                        // buy-mode drag should end.
                        UserToolUtils.ToolInputGeneric(UserToolUtils.ToolInputID.kTIDClearUserToolData, 0, 0, 1, 0);

                        World.OnHandToolRotateToMoveCallback -= new Sims3.SimIFace.World.HandToolEventHandler(HandToolPickupHandler);

                        if (mLiveDragHelper.ShouldEndBuyModeDrag())
                        {
                            eventArgs.Action = DragAction.Drop;

                            World.OnHandToolRotateToMoveCallback += new Sims3.SimIFace.World.HandToolEventHandler(HandToolPickupHandler);
                            return;
                        }
                        else
                        {
                            // if the drag is from inventory to inventory, then we need to update the UI to prevent the live drag objects from appearing in the original inventory until they are dropped in the new one
                            if (IsDraggingFromInventory())
                            {
                                if (mDragInfo.mbDragOriginIsStack && mDragInfo.mDragOriginatingInventory != null)
                                {
                                    // Trims the origin stack down to the dragged count by removing
                                    // top objects. For example, a stack of 5 with 3 dragged loses
                                    // 2. The loop stops early if a removal fails, so it cannot
                                    // spin forever.
                                    while (mDragInfo.mDragOriginStack.Count > mLiveDragHelper.DraggedObjectsCount)
                                    {
                                        if (!mDragInfo.mDragOriginatingInventory.TryRemoveTopObjectFromStack(mDragInfo.mDragOriginStack))
                                        {
                                            break;
                                        }
                                    }
                                }

                                // The inventory-drag flag is set whether or not the origin is a
                                // stack, as long as the drag started from an inventory.
                                SetInventoryDragFlag();
                            }
                            World.OnHandToolRotateToMoveCallback += new Sims3.SimIFace.World.HandToolEventHandler(HandToolPickupHandler);
                        }
                    }

                    else
                    {
                        eventArgs.Action = DragAction.Drop;
                        return;
                    }
                }
                else
                {
                    Vector2 hudPos = UIManager.GetCursorPosition();
                    UserToolUtils.ForwardUserToolMouseEvent(UserToolUtils.UserToolMouseEventType.kMouseMoveToPosition, hudPos.x, hudPos.y, 1000u, 0);
                }
            }
            // Reached whenever no branch above returned, including buttons other than the left
            // one.
            eventArgs.Action = DragAction.Continue;
        }

        /// <summary>
        /// t is forwarded as the clear-data argument. Callers pass 2 for child objects and 1 for
        /// the object being inserted, before the user tool trigger event fires.
        /// </summary>
        private void SubmitUndoableForInventoryDrop(int t)
        {
            UserToolUtils.ToolInputGeneric(UserToolUtils.ToolInputID.kTIDClearUserToolData, 0, 0, t, 0);

            UserToolUtils.ForwardUserToolTriggerEvent(UserToolUtils.TriggerAction.kPieMenuHorizontal, 0x2551004);
        }

        /// <summary>
        /// The order matters: tools are cleared before the hand tool is reselected and reset.
        /// </summary>
        private void ResetCurrentHandToolOperation()
        {
            ClearTools();
            SelectHandTool();
            ResetHandTool();
        }
        /// <summary>
        /// Decides whether the top dragged object and all of its children may go into the family
        /// inventory. When a renovation model exists, every object must pass its check first; any
        /// failure returns false straight away.
        /// </summary>
        private bool CanAddDraggedObjectsToFamilyInventory()
        {
            bool result = true;
            List<ObjectGuid> list = mFamilyInventory.GetChildrenAsList(mLiveDragHelper.TopDraggedObject);
            IRenovationModel renovationModel = Responder.Instance.BuyModel.InteriorDesignerModel;

            if (renovationModel != null)
            {
                result = renovationModel.CanAddObjectToFamilyInventory(mLiveDragHelper.TopDraggedObject);
                foreach (ObjectGuid current in list)
                {
                    result = (result && renovationModel.CanAddObjectToFamilyInventory(current));
                }
                if (!result)
                {
                    return false;
                }
            }

            // With children, the top object and each child must be addable, and each child must
            // pass CheckDeleteObject with a null result. Without children, the top object alone
            // must pass the delete check and then be addable.
            if (list.Count > 0)
            {
                result = mFamilyInventory.CanAddObjectToInventory(mLiveDragHelper.TopDraggedObject);
                foreach (ObjectGuid current in list)
                {
                    result = (result && mFamilyInventory.CanAddObjectToInventory(current) && UserToolUtils.CheckDeleteObject(current) == null);
                }
            }
            else
            {
                if (UserToolUtils.CheckDeleteObject(mLiveDragHelper.TopDraggedObject) != null)
                {
                    result = false;
                }
                else
                {
                    result = mFamilyInventory.CanAddObjectToInventory(mLiveDragHelper.TopDraggedObject);
                }
            }
            return result;
        }

        /// <summary>
        /// index is a grid position, or negative to append. It returns true when nothing is being
        /// dragged or when one object has been added. It returns false if the checks fail or no
        /// object could be added.
        /// </summary>
        private bool AddDraggedObjectsToFamilyInventory(int index)
        {
            if (mLiveDragHelper.DraggedObjects.Count == 0)
            {
                return true;
            }
            if (!CanAddDraggedObjectsToFamilyInventory())
            {
                return false;
            }

            // Copies the dragged objects into an array before looping, because
            // ConsumeDraggedObjectsTopObject changes the helper's collection during the loop.
            ObjectGuid[] draggedObjects = new ObjectGuid[mLiveDragHelper.DraggedObjects.Count];
            mLiveDragHelper.DraggedObjects.CopyTo(draggedObjects);

            foreach (ObjectGuid og in draggedObjects)
            {
                UserToolUtils.ToolInputGeneric(UserToolUtils.ToolInputID.kTIDClearUserToolData, 0, 0, 2, 0);

                ResetCurrentHandToolOperation();

                if (mFamilyInventory.CanAddObjectToInventory(og))
                {
                    // Each child is attached to the hand tool, placed in the scene and recorded
                    // with argument 2. It is then detached and moved into the inventory before its
                    // parent. If any child is not addable, the method returns false at once.
                    List<ObjectGuid> children = mFamilyInventory.GetChildrenAsList(og);
                    foreach (ObjectGuid child in children)
                    {
                        UserToolUtils.ToolInputGeneric(UserToolUtils.ToolInputID.kTIDClearUserToolData, 0, 0, 2, 0);

                        World.HandToolAttach(child, false);

                        if (mFamilyInventory.CanAddObjectToInventory(child))
                        {
                            World.AddObjectToScene(child);
                            SubmitUndoableForInventoryDrop(2);
                        }
                        else
                        {
                            return false;
                        }

                        World.HandToolDetach();
                        mFamilyInventory.TryUnparentAndAddObjectToInventory(child);
                    }

                    UserToolUtils.ToolInputGeneric(UserToolUtils.ToolInputID.kTIDClearUserToolData, 0, 0, 1, 0);
                    World.HandToolAttach(og, false);

                    bool result = false;
                    if (index >= 0)
                    {
                        // Inserts at index, stacking onto the target when the insertion type is
                        // Stack. A negative index appends instead.
                        result = mFamilyInventory.TryInsertObjectAt(og, index, (mInsertionType == InventoryItemWin.InsertionType.Stack));
                    }
                    else
                    {
                        result = mFamilyInventory.TryAddObjectToInventory(og);
                    }
                    if (result)
                    {
                        SubmitUndoableForInventoryDrop(1);
                        World.AddObjectToScene(og);
                        // Returns after the first object that is inserted or appended. Any later
                        // objects in the array are not handled in this call. A failed insert moves
                        // on to the next object.
                        mLiveDragHelper.ConsumeDraggedObjectsTopObject(true);

                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Completes a drop onto the grid. A drag that started from an inventory only has its
        /// destination recorded in mDragInfo. A drag from the world has its objects added to the
        /// family inventory here, followed by a rebuild of the grid.
        /// </summary>
        private void OnGridDragDrop(WindowBase sender, UIDragEventArgs eventArgs)
        {
            if (eventArgs.Data is LiveDragData)
            {
                mbDragging = false;
                bool result = false;

                // After shifts the index one past the target. For example, dropping after the item
                // at index 2 gives index 3. Before and Stack keep the target's own index.
                int index = mCatalogGrid.GetItemIndexAtPosition(mCatalogGrid.ScreenToWindow(sender.WindowToScreen(eventArgs.MousePosition)));
                if (mInsertionType == InventoryItemWin.InsertionType.After)
                {
                    index++;
                }
                bool doInsert = (mInsertionType != InventoryItemWin.InsertionType.None);

                if (mDragInfo != null && mDragInfo.mDragOriginatingInventory != null)
                {
                    mDragInfo.mDragDestinationInventory = mFamilyInventory;

                    // Within one inventory, a Stack drop onto the origin's own index is turned
                    // into Before, so an item is never stacked onto itself.
                    if (mDragInfo.mDragOriginatingInventory == mDragInfo.mDragDestinationInventory &&
                        (mDragInfo.mbDragOriginIsStack || mDragInfo.mDragOriginStack.Count == 1))
                    {
                        // If we are dragging a stack or an item within the same inventory, drag source and destination offset by one when inserting.  So if we want to insert before, make it insert
                        // after and vice versa.  But if we are doing a stack move, leave it so that it stacks correctly.  Weird.
                        int origIndex = mDragInfo.mDragOriginatingInventory.InventoryItems.IndexOf(mDragInfo.mDragOriginStack);
                        if (origIndex == index && mInsertionType == InventoryItemWin.InsertionType.Stack)
                        {
                            mInsertionType = InventoryItemWin.InsertionType.Before;
                        }
                    }

                    // The destination is only recorded here; the move itself is not performed in
                    // this handler.
                    mDragInfo.mDragDestinationIndex = index;
                    mDragInfo.mbDragDestinationInsert = doInsert;
                    result = true;
                }
                else
                {
                		result = true;
                		// InventoryChanged and the rotate-to-move handler are detached while
                		// objects are added, so OnInventoryChanged does not run for each added
                		// object. Both are reattached afterwards, and the grid is rebuilt once.
                		mFamilyInventory.InventoryChanged -= new InventoryChangedCallback(OnInventoryChanged);
                		World.OnHandToolRotateToMoveCallback -= new Sims3.SimIFace.World.HandToolEventHandler(HandToolPickupHandler);

                		if (doInsert)
                		{
                			result = AddDraggedObjectsToFamilyInventory(index);
                			if (result)
                			{
                			    // Hand-tool objects are purged only after a successful add, so a
                			    // failed add leaves the objects on the hand tool.
                			    mLiveDragHelper.PurgeHandToolObjects();
                			}
                		}
                    else
                    {
                        if (mLiveDragHelper.DragIsFromInventoryToInventory())
                        {
                            eventArgs.Result = mLiveDragHelper.TryAddHandToolObjectsToInventory(mFamilyInventory);
                        }
                        else
                        {
                            int invalidIndex = -1;
                            // A negative index makes AddDraggedObjectsToFamilyInventory append
                            // rather than insert.
                            result = AddDraggedObjectsToFamilyInventory(invalidIndex);
                            if (result)
                            {
                                mLiveDragHelper.PurgeHandToolObjects();
                            }
                        }
                    }

                    mFamilyInventory.InventoryChanged += new InventoryChangedCallback(OnInventoryChanged);
                    World.OnHandToolRotateToMoveCallback += new Sims3.SimIFace.World.HandToolEventHandler(HandToolPickupHandler);

                    RepopulateInventory();
                }

                eventArgs.Result = result;
            }
        }
    }
        #endregion
}
