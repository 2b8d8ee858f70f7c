/*
 * Runs the family inventory side of buy mode and its price tooltips, and keeps the panel in step
 * with the world. Inventory stacks are rebuilt into catalog grid cells by RepopulateInventory.
 * Drags start either from a cell's grab-all handle or from a world pickup through the hand tool,
 * and OnLiveDragStarted and OnLiveDragEnded swap the sell and sell-all buttons around them.
 * OnGridDragEnd moves the dragged objects between inventories, or plays a "zoop" animation back to
 * the origin cell. The drag handlers share mDragInfo, mLiveDragHelper and mbDragging, so a drag's
 * origin and dragged objects stay known from start to drop.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;

namespace Sims3.UI
{
    public partial class BuyController : Window, ITooltippable
    {
        /// <summary>
        /// Builds the buy-mode item tooltip from one of two layouts. The three-argument constructor
        /// fills title, description and price and sets the height by hand. The money-only
        /// constructor shows a large price whose colour depends on affordability and lets the
        /// layout's autosizer do the sizing.
        /// </summary>
        public class BuyItemTooltip : Tooltip
        {
            /// <summary>
            /// Child window IDs passed to GetChildByID on the loaded tooltip layout. ItemNameText
            /// is read by both constructors, so both layouts must contain it.
            /// </summary>
            private enum TooltipControlIDs : uint
            {
                ItemNameText = 0x5EE0400,
                ItemDescriptionText = 0x5EE0401,
                PriceText = 0x5EE0406,
                BigPriceText = 0x6FB8908,
                AutoSizer = 0x5EE0407,
            }

            private const string kLayoutName = "BuyItemTooltip";
            private const int kTooltipWinExportID = 1;

            private const string kLayoutNameMoneyOnly = "BuildBuyMoneyTooltip";

            /// <summary>
            /// Pixels of padding left below the description's bottom edge when the first
            /// constructor sets the tooltip height.
            /// </summary>
            private const int BOTTOM_GUTTER = 15;
            private const int SIDE_BOTTOM_GUTTER = 30;

            public BuyItemTooltip(string titleText, string descriptionText, float price)
                : base(kLayoutName, kTooltipWinExportID)
            {
                // The layout must contain each control looked up here, because the result of the
                // "as" cast is used without a null check.
                Text tooltipTitle = mTooltipWindow.GetChildByID((uint)TooltipControlIDs.ItemNameText, true) as Text;
                tooltipTitle.Caption = titleText;

                Text tooltipDescription = mTooltipWindow.GetChildByID((uint)TooltipControlIDs.ItemDescriptionText, true) as Text;
                tooltipDescription.Caption = descriptionText;

                Text priceText = mTooltipWindow.GetChildByID((uint)TooltipControlIDs.PriceText, true) as Text;
                // The float price is truncated toward zero before formatting, so 199.99 is shown
                // as 199.
                priceText.Caption = EAText.GetMoneyString((long)price);

                //Resize the tooltip
                tooltipTitle.AutoSize(true);
                // Both texts are auto-sized before anything is measured, so the description's Area
                // already reflects its wrapped text when the bottom edge is computed below.
                tooltipDescription.AutoSize(true);

                Rect area = mTooltipWindow.Area;

                // Only the bottom edge changes. The description's bottom-right is taken from its
                // parent's space to screen space and then into the tooltip's parent space, so the
                // tooltip ends BOTTOM_GUTTER pixels below the description and keeps its top-left
                // corner and width.
                area.BottomRight = new Vector2(area.BottomRight.x, mTooltipWindow.Parent.ScreenToWindow(tooltipDescription.Parent.WindowToScreen(tooltipDescription.Area.BottomRight)).y + BOTTOM_GUTTER);

                // Writing Area back is what applies the new bottom edge to the window.
                mTooltipWindow.Area = area;
            }

            public BuyItemTooltip(string titleText, float price, bool bCanAfford)
                : base(kLayoutNameMoneyOnly, kTooltipWinExportID)
            {
                Text tooltipTitle = mTooltipWindow.GetChildByID((uint)TooltipControlIDs.ItemNameText, true) as Text;
                tooltipTitle.Caption = titleText;

                // This layout uses BigPriceText rather than PriceText and must make it visible
                // before it shows.
                Text priceText = mTooltipWindow.GetChildByID((uint)TooltipControlIDs.BigPriceText, true) as Text;
                priceText.Visible = true;
                priceText.Caption = EAText.GetMoneyString((long)price);
                // bCanAfford only chooses between two fixed text colours. The price value itself
                // is formatted the same way in both cases.
                priceText.TextColor = new Color((uint)(bCanAfford ? 0xFF00A00A : 0xFFBF0090));

                AutosizeBaseController autosizer = mTooltipWindow.GetChildByID((uint)TooltipControlIDs.AutoSizer, true) as AutosizeBaseController;
                // The autosizer runs last so it measures the captions and colour set above.
                autosizer.AutosizeFields();
            }
        }

        /// <summary>
        /// Holds the collection and layout key for a grid population job, along with the handle of
        /// the simulator task doing it. Reset destroys that task.
        /// </summary>
        private class PopulateGridTaskHelper
        {
            public System.Collections.IEnumerable Collection;
            /// <summary>
            /// Starts invalid. Reset checks validity, so calling it when no task was ever started
            /// does nothing.
            /// </summary>
            public ObjectGuid PopulateGridTaskHandle = ObjectGuid.InvalidObjectGuid;
            public ResourceKey LayoutKey = ResourceKey.kInvalidResourceKey;

            public PopulateGridTaskHelper()
            {
            }

            public PopulateGridTaskHelper(System.Collections.IEnumerable collection, ResourceKey layoutKey)
            {
                Collection = collection;
                LayoutKey = layoutKey;
            }

            /// <summary>
            /// Destroys the running task and invalidates the handle, so a second call is a no-op
            /// and the helper can be given a new task.
            /// </summary>
            public void Reset()
            {
                if (PopulateGridTaskHandle.IsValid)
                {
                    Simulator.DestroyObject(PopulateGridTaskHandle);
                    PopulateGridTaskHandle = ObjectGuid.InvalidObjectGuid;
                }
            }
        }

        private enum CatalogPageState
        {
            None = 0,
            PageOne,
            PageTwo,
        };

        /// <summary>
        /// Describes one catalog entry: its type, internal and localized names, image, and the
        /// category and room lists it offers.
        /// </summary>
        private struct Catalog
        {
            public CatalogType mCatalogType;
            public string mName;
            public string mLocalizedName;
            public ResourceKey mImageKey;
            public List<string> mCategoryList;
            public List<Room> mRoomList;
        }

        private enum CatalogType
        {
            None = 0,
            ByCategory,
            ByRoom,
            Inventory,
            Collections,
            StoreNotable
        };

        /// <summary>
        /// Describes one catalog category. Alongside its names and image it holds a single flag
        /// byte and its subcategories.
        /// </summary>
        private struct Category
        {
            public string mName;
            public string mLocalizedName;
            public byte mFlagBit;
            public ResourceKey mImageKey;
            public List<SubCategory> mSubCategoryList;
        };


        private enum CollectionGridControlIDs
        {
            ICON_ID = 1,
            TEXT_ID = 2
        }

        private enum CatalogPreviewPanelControlIDs : uint
        {
            Base = 0x6E23360,
            ReshowWin = 0x8B7A350
        }

        /// <summary>
        /// Finishes a live drag that ends over the inventory grid. Only LiveDragData drags are
        /// handled. An accepted drop moves the dragged objects from the origin stack into the
        /// destination inventory. A rejected drop sends the objects back and animates them toward
        /// their cell. Either way the origin cell is then updated for any objects still held.
        /// </summary>
        private void OnGridDragEnd(WindowBase sender, UIDragEventArgs eventArgs)
        {
            if (eventArgs.Data is LiveDragData)
            {
                // Cleared first so the grab-handle focus handlers resume changing the hover bit.
                mbDragging = false;

                int itemIndex = -1;
                bool bDragSuccess = true;
                // Ending the drag restores the sell-all button and hides the per-drag sell button
                // that OnLiveDragStarted showed.
                mFamilyInventorySellAllButton.Visible = true;
                mFamilyInventorySellButton.Visible = false;

                if (eventArgs.Result == true)
                {
                    // Both handlers stay detached while the inventories are edited below. This way
                    // the intermediate changes neither rebuild the grid mid-move nor start a new
                    // drag from the hand tool. Both are re-attached after the move whatever its
                    // outcome.
                    mFamilyInventory.InventoryChanged -= OnInventoryChanged;
                    World.OnHandToolRotateToMoveCallback -= HandToolPickupHandler;

                    if (mDragInfo != null)
                    {
                        if (null != mDragInfo.mDragOriginStack && null != mDragInfo.mDragOriginatingInventory)
                        {
                            // The origin index and item count are taken before removal, so the
                            // destination index can be corrected once the origin shrinks.
                            int itemIndex2 = mDragInfo.mDragOriginatingInventory.InventoryItems.IndexOf(mDragInfo.mDragOriginStack);
                            int itemCount = mDragInfo.mDragOriginatingInventory.InventoryItems.Count;

                            // A whole-stack drag that has a destination removes the entire stack.
                            // Any other case removes only the stack's top object.
                            if (mDragInfo.mbDragOriginIsStack && mDragInfo.mDragDestinationInventory != null)
                            {
                                bDragSuccess &= mDragInfo.mDragOriginatingInventory.TryRemoveStackFromInventory(mDragInfo.mDragOriginStack);
                            }
                            else
                            {
                                bDragSuccess &= mDragInfo.mDragOriginatingInventory.TryRemoveTopObjectFromStack(mDragInfo.mDragOriginStack);
                            }

                            // Removing a stack ahead of the drop point shifts later slots down by
                            // however many stacks disappeared. With origin 2, destination 5 and
                            // the count going from 6 to 5, the destination becomes 4. If only a
                            // top object was taken and the stack remains, the count is unchanged
                            // and nothing shifts.
                            if (bDragSuccess && (mDragInfo.mDragDestinationInventory == mDragInfo.mDragOriginatingInventory && mDragInfo.mbDragDestinationInsert 
                                && itemIndex2 < mDragInfo.mDragDestinationIndex))
                            {
                                mDragInfo.mDragDestinationIndex -= (itemCount - mDragInfo.mDragOriginatingInventory.InventoryItems.Count);
                            }
                        }

                        if (mDragInfo.mDragDestinationInventory != null)
                        {
                            if (mDragInfo.mbDragDestinationInsert)
                            {
                                // The last argument is true only when the insertion type is Stack.
                                // Once inserted, the objects no longer belong to the hand tool, so
                                // they are purged from it.
                                bDragSuccess &= mDragInfo.mDragDestinationInventory.TryInsertNewStackAt(mLiveDragHelper.DraggedObjects, mDragInfo.mDragDestinationIndex, mInsertionType == Sims3.UI.Hud.InventoryItemWin.InsertionType.Stack);
                                mLiveDragHelper.PurgeHandToolObjects();
                            }
                            else
                            {
                                // A drop onto an existing cell rather than an insert point adds
                                // the held objects to the destination inventory directly.
                                bDragSuccess &= mLiveDragHelper.TryAddHandToolObjectsToInventory(mDragInfo.mDragDestinationInventory);
                            }
                        }
                    }

                    mFamilyInventory.InventoryChanged += OnInventoryChanged;
                    World.OnHandToolRotateToMoveCallback += HandToolPickupHandler;

                    if (bDragSuccess)
                    {
                        // The origin cell's grid index is found before RepopulateInventory
                        // rebuilds every cell. It is used below to find the new window in the same
                        // slot.
                        if (mDragInfo != null && (WindowBase)mDragInfo.mDragOriginWin != (WindowBase)null)
                        {
                            itemIndex = mCatalogGrid.Items.FindIndex((ItemGridCellItem item) => { return (item.mWin == mDragInfo.mDragOriginWin); });
                        }

                        RepopulateInventory();
                    }
                }
                else
                {
                    // On a rejected drop the held objects are purged without the pickup handler
                    // running. They then zoop back from the drop point, but only if the origin
                    // cell is still in the grid.
                    World.OnHandToolRotateToMoveCallback -= HandToolPickupHandler;
                    mLiveDragHelper.PurgeHandToolObjects();

                    if (mDragInfo != null && (WindowBase)mDragInfo.mDragOriginWin != (WindowBase)null)
                    {
                        itemIndex = mCatalogGrid.Items.FindIndex((ItemGridCellItem item) => { return (item.mWin == mDragInfo.mDragOriginWin); });

                        if (itemIndex >= 0)
                        {
                            // Both ends are converted to screen space: the mouse point from the
                            // grid and the origin window's position from its parent.
                            ZoopBack(mDragInfo.mDragOriginStack.TopObject, sender.WindowToScreen(eventArgs.MousePosition), mDragInfo.mDragOriginWin.Parent.WindowToScreen(mDragInfo.mDragOriginWin.Position));
                        }
                    }

                    World.OnHandToolRotateToMoveCallback += HandToolPickupHandler;
                }

                // When nothing is left in the hand, the drag record is cleared. Otherwise part of
                // a stack is still held, so the rebuilt cell at the same index becomes the origin
                // and shows what remains. For example, a stack of 5 with 2 still dragged previews
                // 3.
                if (mLiveDragHelper.DraggedObjectsCount == 0)
                {
                    mDragInfo = null;
                }
                else if (mDragInfo != null && mDragInfo.mDragOriginWin != null && itemIndex != -1)
                {
                    Sims3.UI.Hud.InventoryItemWin itemWin = mCatalogGrid.Items[itemIndex].mWin as Sims3.UI.Hud.InventoryItemWin;

                    if (itemWin != null)
                    {
                        mDragInfo.mDragOriginWin = itemWin;
                        mDragInfo.mDragOriginWin.ItemDrawState = 1;
                        mDragInfo.mDragOriginWin.GrabAllHandleWin.DrawState = 1;
                        mDragInfo.mDragOriginWin.PreviewStackItemCount = mDragInfo.mDragOriginStack.Count - mLiveDragHelper.DraggedObjectsCount;
                    }
                }
            }
        }

        /// <summary>
        /// Sets draw bits 1 and 2 on the handle, remembers the cell it belongs to, and captures the
        /// mouse so the matching MouseUp reaches this handle even if the pointer leaves it.
        /// </summary>
        private void OnGrabAllHandleWinMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                sender.DrawState |= 1 | 2;
                mClickedItemWin = sender.Parent as Sims3.UI.Hud.InventoryItemWin;

                UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
            }
        }

        /// <summary>
        /// Releasing the grab-all handle starts a whole-stack drag. The stack is read from the
        /// cell's Tag, which RepopulateInventory sets. Cells marked InUse, or whose objects cannot
        /// be attached to the hand tool, start no drag.
        /// </summary>
        private void OnGrabAllHandleWinMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                // Clears the same two bits that the mouse-down handler set.
                sender.DrawState &= ~(1u | 2u);

                Sims3.UI.Hud.IInventoryItemStack itemStack = mClickedItemWin != null ? mClickedItemWin.Tag as Sims3.UI.Hud.IInventoryItemStack : null;

                if (itemStack != null)
                {
                    // The pickup handler is detached around the attach, so attaching objects here
                    // does not also reach HandToolPickupHandler. It is re-attached afterwards on
                    // every path through this block.
                    World.OnHandToolRotateToMoveCallback -= HandToolPickupHandler;

                    if (mClickedItemWin != null && !mClickedItemWin.InUse && mLiveDragHelper.TryAttachToHandTool(itemStack.StackObjects))
                    {
                        mDragInfo = new Sims3.UI.Hud.InventoryPanel.InventoryDragInfo();
                        mDragInfo.mDragOriginatingInventory = mFamilyInventory;
                        mDragInfo.mbDragOriginIsStack = true;
                        mDragInfo.mDragOriginStack = itemStack;
                        mDragInfo.mDragOriginWin = mClickedItemWin;

                        if (mLastHighlightedItemWin != null)
                        {
                            mLastHighlightedItemWin.ItemDrawState = 0;
                            mLastHighlightedItemWin = null;
                        }

                        mClickedItemWin.ItemDrawState = 1;
                        mClickedItemWin.GrabAllHandleWin.DrawState = 1;
                        // The preview drops by the number of attached objects. A 4-object stack
                        // with all 4 attached previews 0.
                        mClickedItemWin.PreviewStackItemCount = mClickedItemWin.PreviewStackItemCount - mLiveDragHelper.DraggedObjectsCount;

                        mLiveDragHelper.StartBuyModeDrag(mCatalogGrid.InternalGrid, new LiveDragData(mDragInfo), false);
                    }

                    World.OnHandToolRotateToMoveCallback += HandToolPickupHandler;
                }

                // Capture and the remembered cell are released even when no drag started, so the
                // next mouse-down starts clean.
                UIManager.ReleaseCapture(InputContext.kICMouse, sender);
                mClickedItemWin = null;
            }
        }

        /// <summary>
        /// Focus toggles only bit 2, and only outside a drag, so hover does not change a handle's
        /// look mid-drag.
        /// </summary>
        private void OnGrabAllHandleFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (!mbDragging)
            {
                sender.DrawState |= 2;
            }
        }

        private void OnGrabAllHandleFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (!mbDragging)
            {
                sender.DrawState &= ~(2u);
            }
        }

        /// <summary>
        /// While the design-mode tool is active, the undo and redo buttons follow the compositor's
        /// own state. Otherwise they follow the event's list lengths, and the lot value texts are
        /// refreshed. If the args are not UndoRedoStateChangeEventArgs, the buttons keep their
        /// state but the values still refresh.
        /// </summary>
        private void OnUndoRedoStateChange(object sender, System.EventArgs eventArgs)
        {
            Sims3.SimIFace.World.UndoRedoStateChangeEventArgs undoRedoArgs = eventArgs as Sims3.SimIFace.World.UndoRedoStateChangeEventArgs;

            if (CASCompositorController.Instance.DesignModeToolActive)
            {
                mUndoButton.Enabled = CASCompositorController.Instance.Undoable;
                mRedoButton.Enabled = CASCompositorController.Instance.Redoable;
            }
            else
            {
                if (undoRedoArgs != null)
                {
                    mUndoButton.Enabled = undoRedoArgs.UndoListLen > 0;
                    mRedoButton.Enabled = undoRedoArgs.RedoListLen > 0;
                }

                mTotalValueText.Caption = EAText.GetMoneyString((long)World.GetLotWorth(mLotId));
                mUnfurnishedValueText.Caption = EAText.GetMoneyString((long)World.GetUnfurnishedLotWorth(mLotId));
            }
        }

        private void OnLotEditZonesChanged(object sender, World.OnLotEditZonesChangedEventArgs args)
        {
            World.OnLotEditZonesChangedEventArgs value = args;

            // Zone edits on other lots are ignored; only this panel's lot refreshes its totals.
            if (value != null && mLotId == value.LotId)
            {
                mTotalValueText.Caption = UIUtils.FormatMoney(World.GetLotWorth(mLotId));
                mUnfurnishedValueText.Caption = UIUtils.FormatMoney(World.GetUnfurnishedLotWorth(mLotId));
            }
        }

        private void OnStoreFeaturedItemPurchaseResult(object sender, System.EventArgs args)
        {
            World.StoreFeaturedItemPurchaseResultEventArgs realArgs = args as World.StoreFeaturedItemPurchaseResultEventArgs;

            // Non-matching argument types are dropped silently.
            if (realArgs != null)
            {
                Responder.Instance.StoreUI.PurchaseResult(realArgs.ItemId, realArgs.Type, realArgs.FeedbackString);
            }
        }

        /// <summary>
        /// Handles an eyedropper pick. Tool 4 with a buy-mode product selects that product's
        /// catalog cell, switching catalog, category and tabs if needed, and then activates the
        /// picked tool. Every other pick is passed to build mode.
        /// </summary>
        private void OnEyedropperPick(object sender, System.EventArgs eventArgs)
        {
            if (eventArgs != null)
            {
                World.EyedropperPickpEventArgs realArgs = eventArgs as World.EyedropperPickpEventArgs;

                if (realArgs != null)
                {
                    if (realArgs.ToolID == 4)
                    {
                        ResourceKey resourceKey = realArgs.Arg1;
                        UserToolUtils.BuildBuyProductType xType = UserToolUtils.BuildBuyProductType.Object;
                        SimIFace.BuildBuy.BuildBuyProduct product = UserToolUtils.GetProduct(xType, resourceKey);

                        if (product != null)
                        {
                            uint buyCategoryFlags = product.BuyCategoryFlags;
                            // The comparisons are exact, so flags of exactly 0x80000000 go to
                            // build mode, while 0x80000000 combined with any other bit stays in
                            // buy mode.
                            if (((buyCategoryFlags == 0) || (buyCategoryFlags == 0x80000000)) || (product.RoomTypeFlags == ((uint)0x200)))
                            {
                                mBuyModel.TransitionToBuildMode(mLotId, eventArgs);
                                return;
                            }
                        }

                        // Hand-tool resets are suppressed while the catalog is switched below,
                        // then re-enabled once the tool is set. The early return above happens
                        // before this line, so the flag is never left false.
                        mbHandtoolResetEnabled = false;

                        if (mCatalogGrid != null && product != null)
                        {
                            // Masking keeps the low 30 bits. A product whose only category bit is
                            // 0x40000000 masks to zero, so without sBuyDebug the grid is not
                            // touched, though the tool is still set.
                            if ((product.BuyCategoryFlags & 0x3FFFFFFF) != 0 || sBuyDebug)
                            {
                                if (!SelectCatalogGridItem(product, true))
                                {
                                    if (mCatalogCategoryModeButton != null)
                                    {
                                        if (mCurrCatalogType != CatalogType.ByCategory)
                                        {
                                            // Clicking the category-mode button can change
                                            // mCurrCatalogType, which is why the type is checked
                                            // again on the next test.
                                            OnCatalogButtonClick(mCatalogCategoryModeButton, null);
                                        }

                                        if (mCurrCatalogType == CatalogType.ByCategory)
                                        {
                                            uint catId = GetCategoryButtonMatchingFlags(product.BuyCategoryFlags, product.BuySubCategoryFlags, product.BuySubCategory2Flags);
                                            if (catId != 0)
                                            {
                                                uint currCatalogButtonId = mBuyModel.GetBuildCurrCatalogButtonId();

                                                // The category button is clicked only when it
                                                // differs from the current one, so an already open
                                                // category is not rebuilt.
                                                if (catId != currCatalogButtonId)
                                                {
                                                    Button categoryButton = GetChildByID(catId, true) as Sims3.UI.Button;
                                                    if (categoryButton != null)
                                                    {
                                                        categoryButton.Selected = true;
                                                        OnCatalogButtonClick(categoryButton, null);
                                                    }
                                                }
                                            }

                                            // Both tabs must be selected before the product is
                                            // looked up again. The && means SelectTab is skipped
                                            // if the skewer tab cannot be selected.
                                            if (SelectSkewerTab(product.BuyCategoryFlags) && SelectTab(product.BuySubCategoryFlags, product.BuySubCategory2Flags))
                                            {
                                                SelectCatalogGridItem(product, true);
                                                mClearGridSelectionOnDelete = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The picked tool is set whether or not a grid cell was found.
                        UserToolUtils.SetCurrentUserTool(realArgs.ToolID, realArgs.Arg1, realArgs.Arg2, realArgs.Arg3, realArgs.Arg4, 1);

                        mbHandtoolResetEnabled = true;
                    }
                    else
                    {
                        mBuyModel.TransitionToBuildMode(mLotId, eventArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Starts a buy-mode drag when the hand tool picks up a world object. It fires only if the
        /// held object is the one in the event and no objects are already being dragged. The drag
        /// carries an empty LiveDragData, so OnLiveDragStarted treats it as a world pickup.
        /// </summary>
        private void HandToolPickupHandler(object sender, World.HandToolEventArgs eventArgs)
        {
            if (eventArgs.ObjectId != ObjectGuid.InvalidObjectGuid)
            {
                ObjectGuid objectGuidHeld = World.HandToolGetObjectHeld();

                if (objectGuidHeld == eventArgs.ObjectId && mLiveDragHelper.DraggedObjectsCount == 0)
                {
                    mLiveDragHelper.StartBuyModeDrag(mLiveDragHelper, new LiveDragData(), true);
                }
            }
        }

        /// <summary>
        /// Reports every query as being in live drag mode.
        /// </summary>
        private bool IsInLiveDragModeHandler(object sender, System.EventArgs eventArgs)
        {
            return true;
        }

        /// <summary>
        /// Tells the placement tool whether the inventory drag holds one object or several. Any
        /// count other than 1, including 0, takes the multiple-object branch.
        /// </summary>
        private void SetInventoryDragFlag()
        {
            if (mLiveDragHelper.DraggedObjectsCount == 1)
            {
                UserToolUtils.ToolInputGeneric(UserToolUtils.ToolInputID.kObjectPlacementIsFromInventoryId, 0f, 0f, (int)UserToolUtils.LiveDragCallbacks.IsFromInventorySingleObj, 0);
            }
            else
            {
                UserToolUtils.ToolInputGeneric(UserToolUtils.ToolInputID.kObjectPlacementIsFromInventoryId, 0f, 0f, (int)UserToolUtils.LiveDragCallbacks.IsFromInventoryMultipleObjs, 0);
            }
        }

        /// <summary>
        /// Marks the drag as running. An inventory drag flags the placement tool and puts its
        /// hidden objects back into the world. The sell button shows the sale price of the dragged
        /// objects, or of the held object for a world pickup, and shows an empty caption when they
        /// cannot be sold. The sell button then replaces sell-all.
        /// </summary>
        private void OnLiveDragStarted()
        {
            mbDragging = true;

            if (IsDraggingFromInventory())
            {
                SetInventoryDragFlag();

                foreach (ObjectGuid objectId in mLiveDragHelper.DraggedObjects)
                {
                    sController.mBuyModel.UnhideAndAddToWorld(objectId);
                }
            }

            if (mDragInfo != null)
            {
                // An inventory drag prices every dragged object. An empty list leaves the caption
                // blank without asking the model.
                List<ObjectGuid> draggedObjects = mLiveDragHelper.DraggedObjects;
                int sellPrice;

                if (draggedObjects.Count > 0 && mHudModel.CanSellObjs(draggedObjects, out sellPrice))
                {
                    mFamilyInventorySellButton.Caption = UIUtils.FormatMoney(sellPrice);
                }
                else
                {
                    mFamilyInventorySellButton.Caption = "";
                }
            }
            else
            {
                // Without drag info the drag came from a world pickup, so the single object in the
                // hand tool is priced.
                List<ObjectGuid> dragObjects = new List<ObjectGuid>();
                dragObjects.Add(World.HandToolGetObjectHeld());

                int sellPrice;
                if (mHudModel.CanSellObjs(dragObjects, out sellPrice))
                {
                    mFamilyInventorySellButton.Caption = UIUtils.FormatMoney(sellPrice);
                }
                else
                {
                    mFamilyInventorySellButton.Caption = "";
                }
            }

            mFamilyInventorySellButton.Visible = true;
            mFamilyInventorySellAllButton.Visible = false;
        }

        /// <summary>
        /// Completes the drag only when one was running and the hand is now empty. It clears the
        /// middle puck's bit 2, refreshes the last highlighted cell if it is still attached, and
        /// resets the hand tool. The button swap back to sell-all happens on every call.
        /// </summary>
        private void OnLiveDragEnded()
        {
            if (mbDragging && mLiveDragHelper.DraggedObjectsCount == 0)
            {
                mMiddlePuckWin.DrawState &= ~(2u);

                if (mLastDragHighlightedWin != null)
                {
                    if (mLastDragHighlightedWin.Parent != null)
                    {
                        // The screen origin is converted into the cell's own space before being
                        // passed, and the last stacking flag is reused.
                        mLastDragHighlightedWin.UpdateHighlight(mLastDragHighlightedWin.ScreenToWindow(Vector2.Zero), mbLastDragCanStack);
                    }
                    mLastDragHighlightedWin = null;
                }

                SelectHandTool();
                ResetHandTool();

                mbDragging = false;
            }

            mFamilyInventorySellAllButton.Visible = true;
            mFamilyInventorySellButton.Visible = false;
        }

        private void OnInventoryChanged()
        {
            RepopulateInventory();
        }

        /// <summary>
        /// Rebuilds the inventory grid from the family inventory while keeping the scroll position
        /// roughly in place. Each non-empty stack gets one cell, the instruction text and sell-all
        /// button follow whether any cell exists, and the grid is then resized.
        /// </summary>
        private void RepopulateInventory()
        {
            //If the grid was being repopulated when the buy mode was changed, the coroutine may still be running.
            StopGridPopulation();

            // Without an inventory there is nothing to sell, and the method returns before
            // touching the grid.
            if (mFamilyInventory == null)
            {
                mFamilyInventorySellAllButton.Enabled = false;
                return;
            }

            // Read before Clear, because clearing discards the cells it refers to. A negative
            // result skips the scroll restore below.
            int selectedItem = mCatalogGrid.GetFirstVisibleItem();

            mCatalogGrid.Clear();

            List<Sims3.UI.Hud.IInventoryItemStack> inventoryStacks = mFamilyInventory.InventoryItems;
            foreach (Sims3.UI.Hud.IInventoryItemStack itemStack in inventoryStacks)
            {
                int itemCount = itemStack.Count;
                if (itemCount > 0)
                {
                    Sims3.UI.Hud.InventoryItemWin itemWin = Sims3.UI.Hud.InventoryItemWin.MakeEmptySlot();
                    itemWin.Thumbnail = itemStack.TopObject;
                    itemWin.StackItemCount = itemCount;
                    itemWin.InUse = itemStack.InUse;

                    // Only multi-object stacks have their grab-all handle wired for mouse, drag
                    // and focus events. Single-object cells get none of these handlers.
                    if (itemWin.StackItemCount > 1)
                    {
                        //the grab handle
                        itemWin.GrabAllHandleWin.MouseDown += OnGrabAllHandleWinMouseDown;
                        itemWin.GrabAllHandleWin.MouseUp += OnGrabAllHandleWinMouseUp;
                        itemWin.GrabAllHandleWin.DragEnter += OnGridDragEnter;
                        itemWin.GrabAllHandleWin.DragLeave += OnGridDragLeave;
                        itemWin.GrabAllHandleWin.DragDrop += OnGridDragDrop;
                        itemWin.GrabAllHandleWin.DragOver += OnGridDragOver;
                        itemWin.GrabAllHandleWin.FocusAcquired += OnGrabAllHandleFocusAcquired;
                        itemWin.GrabAllHandleWin.FocusLost += OnGrabAllHandleFocusLost;
                    }

                    // The stack is stored in Tag because OnGrabAllHandleWinMouseUp reads it back
                    // from the parent cell.
                    itemWin.Tag = itemStack;
                    mCatalogGrid.AddItem(new ItemGridCellItem(itemWin, itemStack));
                }
            }

            if (mCatalogGrid.Count > 0)
            {
                mFamilyInventoryInstructionText.Visible = false;
                mFamilyInventorySellAllButton.Enabled = true;
            }
            else
            {
                mFamilyInventoryInstructionText.Visible = true;
                mFamilyInventorySellAllButton.Enabled = false;
            }

            if (selectedItem >= 0)
            {
                // Moves one row further than the old first visible cell, clamped to the last cell.
                // For example, first visible 8, 4 columns and 10 cells gives 12, which clamps to
                // 9.
                selectedItem += mCatalogGrid.InternalGrid.ColumnCount;

                if (selectedItem >= mCatalogGrid.Count)
                {
                    selectedItem = mCatalogGrid.Count - 1;
                }

                mCatalogGrid.MakeItemVisible(selectedItem);
            }

            //this makes the grid resize itself or the number of columns, etc
            ResizeCatalogGrid(mWindowFamilyInventory, mGridInventory, mDefaultInventoryWidth, mDefaultInventoryGridColumns, 0x7FFFFFFE, false);
        }

        #region Sell buttons

        /// <summary>
        /// Accepts a drag over the sell button only if the object can be deleted, which is when
        /// CheckDeleteObject returns null. With drag info and a non-empty origin stack, its top
        /// object is checked. Otherwise, including when the stack is empty, the hand tool's held
        /// object is checked.
        /// </summary>
        private void OnInventorySellButtonDragEnter(WindowBase sender, UIDragEventArgs eventArgs)
        {
            eventArgs.Result = false;

            if (eventArgs.Data is LiveDragData)
            {
                if (mDragInfo != null && mDragInfo.mDragOriginStack != null && mDragInfo.mDragOriginStack.Count > 0)
                {
                    if (Sims3.SimIFace.UserToolUtils.CheckDeleteObject(mDragInfo.mDragOriginStack.TopObject) == null)
                    {
                        eventArgs.Result = true;
                    }
                }
                else
                {
                    eventArgs.Result = (Sims3.SimIFace.UserToolUtils.CheckDeleteObject(World.HandToolGetObjectHeld()) == null);
                }
            }
        }

        /// <summary>
        /// Selling an object dragged from an inventory deletes it during the drag and reports the
        /// drop as not accepted. A world pickup is instead handed to the tool as a
        /// pickup-or-transfer input.
        /// </summary>
        private void OnInventorySellButtonDragDrop(WindowBase sender, UIDragEventArgs args)
        {
            if (args.Data is LiveDragData)
            {
                if (mDragInfo != null && mDragInfo.mDragOriginatingInventory != null)
                {
                    DeleteWhileDraggingFromInventory();
                    args.Result = false;
                }
                else
                {
                    UserToolUtils.ToolInputGeneric(UserToolUtils.ToolInputID.kObjectPickupOrTransferId, 0, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// SellAllTask waits on a dialog and calls Simulator.Sleep, so it runs as its own one-shot
        /// simulator task rather than inside the click handler.
        /// </summary>
        private void OnSellAllButtonClicked(WindowBase sender, UIButtonClickEventArgs args)
        {
            Simulator.AddObject(new OneShotFunctionTask(SellAllTask));
        }

        /// <summary>
        /// Asks for confirmation, then takes every stack out of the family inventory behind a
        /// progress dialog. It sells the removed objects in one call and disables undo afterwards.
        /// </summary>
        private void SellAllTask()
        {
            ILocalizationModel loc = Responder.Instance.LocalizationModel;

            string question = loc.LocalizeString("Ui/Caption/Buy/FamilyInventory:SellAllPrompt", new object[0]);
            string younotsure = loc.LocalizeString("Ui/Caption/Buy/FamilyInventory:SellAllYes", new object[0]);
            string no = loc.LocalizeString("Ui/Caption/Buy/FamilyInventory:DontSellAll", new object[0]);

            if (TwoButtonDialog.Show(question, younotsure, no))
            {
                string progressDialog = loc.LocalizeString("Ui/Caption/Global:Processing", new object[0]);
                ProgressDialog.Show(progressDialog);

                List<ObjectGuid> allstacks = new List<ObjectGuid>();

                foreach (Sims3.UI.Hud.IInventoryItemStack iinv in mFamilyInventory.InventoryItems)
                {
                    // The object list is copied before removal, so the GUIDs are still available
                    // once the stack has left the inventory.
                    List<ObjectGuid> stack = new List<ObjectGuid>(iinv.StackObjects);

                    // Only stacks that are actually removed are added to the sale.
                    if (mFamilyInventory.TryRemoveStackFromInventory(iinv))
                    {
                        foreach (ObjectGuid guid in stack)
                        {
                            allstacks.Add(guid);
                        }
                    }

                    // Yields once per stack so the game keeps running while a large inventory is
                    // emptied.
                    Simulator.Sleep(0);
                }

                mBuyModel.SellAllItems(allstacks);

                mUndoButton.Enabled = false;

                ProgressDialog.Close();
            }
        }

        #endregion

        /// <summary>
        /// Mirrors world inventory events into the controller's family inventory. Added, cha-ching
        /// and used events add the object; removed, destroyed and deleted events remove it. Added
        /// objects get every hidden flag set, and removal clears them. Removed and destroyed pass
        /// true to the removal call, while deleted uses the single-argument form. Other operations
        /// and calls with no controller are ignored.
        /// </summary>
        public static void OnPlaceObjectIntoInventory(object sender, Sims3.SimIFace.World.InventoryEventArgs args)
        {
            if ((WindowBase)sController == (WindowBase)null)
                return;

            switch ((Sims3.SimIFace.World.InventoryOperation)args.ChangeDir)
            {
                case Sims3.SimIFace.World.InventoryOperation.kInventoryOpAdded:
                    sController.mFamilyInventory.TryAddObjectToInventory(args.ObjectId);
                    Sims3.SimIFace.World.ObjectSetHiddenFlags(args.ObjectId, uint.MaxValue);
                    break;

                case Sims3.SimIFace.World.InventoryOperation.kInventoryOpRemoved:
                    sController.mFamilyInventory.TryRemoveObjectFromInventory(args.ObjectId, true);
                    Sims3.SimIFace.World.ObjectSetHiddenFlags(args.ObjectId, 0u);
                    break;

                case Sims3.SimIFace.World.InventoryOperation.kInventoryOpDestroyed:
                    sController.mFamilyInventory.TryRemoveObjectFromInventory(args.ObjectId, true);
                    Sims3.SimIFace.World.ObjectSetHiddenFlags(args.ObjectId, 0u);
                    break;

                case Sims3.SimIFace.World.InventoryOperation.kInventoryOpChaChing:
                    sController.mFamilyInventory.TryAddObjectToInventory(args.ObjectId);
                    break;

                case Sims3.SimIFace.World.InventoryOperation.kInventoryOpWasDeleted:
                    sController.mFamilyInventory.TryRemoveObjectFromInventory(args.ObjectId);
                    Sims3.SimIFace.World.ObjectSetHiddenFlags(args.ObjectId, 0u);
                    break;

                case Sims3.SimIFace.World.InventoryOperation.kInventoryOpUsed:
                    sController.mFamilyInventory.TryAddObjectToInventory(args.ObjectId);
                    break;
            }
        }

        /// <summary>
        /// Animates a thumbnail gliding from the drop point back to a cell. Only one zoop runs at a
        /// time, so a call made while mZoopWindow exists does nothing. KillZoop is scheduled for
        /// when the glide ends.
        /// </summary>
        private void ZoopBack(ObjectGuid objectGuid, Vector2 startPosition, Vector2 endPosition)
        {
            if (mZoopWindow == null)
            {
                Layout hudInventoryItemWin = UIManager.LoadLayout(ResourceKey.CreateUILayoutKey("HudInventoryItemWin", 0u));
                mZoopWindow = hudInventoryItemWin.GetWindowByExportID(1) as Sims3.UI.Hud.InventoryItemWin;
                mZoopWindow.BackgroundWin.Visible = false;
                mZoopWindow.Thumbnail = objectGuid;
                mZoopWindow.Position = startPosition;

                GlideEffect glide = new GlideEffect();
                glide.TriggerType = EffectBase.TriggerTypes.Manual;
                glide.Duration = kZoopDuration;
                glide.InterpolationType = EffectBase.InterpolationTypes.EaseInOut;
                glide.EaseTimes = new Vector2(kZoopDuration, 0.0f);
                // The glide moves by the difference of the two points. A start of (100,400) and an
                // end of (20,300) give an offset of (-80,-100).
                glide.Offset = endPosition - startPosition;

                mZoopWindow.EffectList.Add(glide);

                // Parented to the UI top window so the glide draws above the buy panel.
                UIManager.GetUITopWindow().AddChild(mZoopWindow);

                glide.TriggerEffect(false);

                // Cleanup is timed in seconds to match the glide's duration, so the window is
                // removed as the glide finishes.
                Simulator.AddObject(new OneShotFunctionTask(KillZoop, StopWatch.TickStyles.Seconds, kZoopDuration));
            }
        }

        /// <summary>
        /// Destroys the zoop window and clears the field so the next ZoopBack can run. It then
        /// rebuilds the grid to show the returned objects.
        /// </summary>
        private void KillZoop()
        {
            if (mZoopWindow != null)
            {
                mZoopWindow.Parent.DestroyChild(mZoopWindow);
                mZoopWindow = null;
            }

            RepopulateInventory();
        }

        /// <summary>
        /// Hides the panel while the camera controller is uninitialized and shows it for any other
        /// controller. The Visible checks avoid repeated Hide or Show calls.
        /// </summary>
        private void OnCameraControllerSwitch(CameraControllerType type)
        {
            if (type == CameraControllerType.kUnInitialized)
            {
                if (Visible)
                {
                    Hide();
                }
            }
            else
            {
                if (!Visible)
                {
                    Show();
                }
            }
        }

        /// <summary>
        /// A snapshot of one tab's tag, tooltip, sound group, icon, panel and selection state,
        /// copied from a TabControl.
        /// </summary>
        private struct StoreModeTabData
        {
            public StoreModeTabData(TabControl tab)
            {
                Tag = tab.Tag;
                TooltipText = tab.TooltipText;
                SoundGroup = tab.SoundGroup;
                Icon = tab.Icon;
                Panel = tab.Panel;
                Selected = tab.Selected;
            }

            public Object Tag;
            public string TooltipText;
            public uint SoundGroup;
            public UIImage Icon;
            public Window Panel;
            public bool Selected;
        }
    }
}
