/*
 * Shows the active sim's inventory, one other inventory and the single objects of one stack, and
 * handles dragging, stacking, selling and inspecting them. Inventory change events set dirty bits,
 * which a self-removing Tick handler uses to rebuild the grids. A drag starts once a pressed cell
 * moves past the drag distance; the objects go onto the scene window's hand tool and an
 * InventoryDragInfo records where they came from. For drags begun in the panel, drop handlers only
 * record the destination, and the DragEnd handler of the grid that began the drag then moves the
 * objects. It also runs the phone, journal and almanac buttons and a resize handle.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI.CAS;

namespace Sims3.UI.Hud
{
	/// <summary>
	/// Only one live panel is expected: Init stores itself in sInstance, and Dispose and Unload
	/// clear it. The static sSavedWidth outlives each instance, so a panel created again after
	/// Unload and Load reopens at the width the player last dragged it to.
	/// </summary>
	internal class InventoryPanel : Panel
	{
		/// <summary>
		/// Loads the panel's layout and attaches it to the HUD category. The returned layout is
		/// kept in sLayout because Unload shuts it down and disposes it.
		/// </summary>
		internal static void Load()
		{
			ResourceKey key = ResourceKey.CreateUILayoutKey("HUDInventoryPanel", 0u);
			InventoryPanel.sLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.NewHUD);
		}

		/// <summary>
		/// Clears the Instance reference before tearing the layout down. A second call, or a call
		/// without Load, only clears sInstance, because sLayout is null then.
		/// </summary>
		internal static void Unload()
		{
			InventoryPanel.sInstance = null;
			if (InventoryPanel.sLayout != null)
			{
				InventoryPanel.sLayout.Shutdown();
				InventoryPanel.sLayout.Dispose();
				InventoryPanel.sLayout = null;
			}
		}

		/// <summary>
		/// In map mode the sell area stops taking mouse input. The hover handlers elsewhere check
		/// CameraController.IsMapViewModeEnabled themselves to choose their cursors.
		/// </summary>
		internal void SetMapMode(bool enabled)
		{
			this.mPrimaryDragToSellWin.IgnoreMouse = enabled;
		}

		/// <summary>
		/// Returns the panel registered by Init. It is null before Init and after Dispose or
		/// Unload.
		/// </summary>
		internal static InventoryPanel Instance
		{
			get
			{
				return InventoryPanel.sInstance;
			}
		}

		/// <summary>
		/// The getter tests the PrimaryDirty bit of mDirty. The setter hooks OnTick when the first
		/// bit is set while the panel is visible and unhooks it when the last bit clears, so
		/// several change events in one frame lead to a single rebuild on the next tick.
		/// </summary>
		private bool PrimaryInventoryDirty
		{
			get
			{
				return (this.mDirty & InventoryPanel.DirtyFlags.PrimaryDirty) == InventoryPanel.DirtyFlags.PrimaryDirty;
			}
			set
			{
				if (value)
				{
					// Subscribing only on the Clean-to-dirty transition keeps OnTick from being
					// added twice when both bits get set. While the panel is hidden nothing is
					// hooked; OnVisibilityChange runs OnTick directly when the panel is shown
					// again.
					if (this.mDirty == InventoryPanel.DirtyFlags.Clean && base.Visible)
					{
						base.Tick += this.OnTick;
					}
					this.mDirty |= InventoryPanel.DirtyFlags.PrimaryDirty;
					return;
				}
				// Clearing one bit leaves OnTick hooked while the other bit is still set.
				this.mDirty &= ~InventoryPanel.DirtyFlags.PrimaryDirty;
				if (this.mDirty == InventoryPanel.DirtyFlags.Clean)
				{
					base.Tick -= this.OnTick;
				}
			}
		}

		/// <summary>
		/// Same scheme as PrimaryInventoryDirty, on the SecondaryDirty bit. Both properties share
		/// mDirty and the one OnTick subscription.
		/// </summary>
		private bool SecondaryInventoryDirty
		{
			get
			{
				return (this.mDirty & InventoryPanel.DirtyFlags.SecondaryDirty) == InventoryPanel.DirtyFlags.SecondaryDirty;
			}
			set
			{
				if (value)
				{
					if (this.mDirty == InventoryPanel.DirtyFlags.Clean && base.Visible)
					{
						base.Tick += this.OnTick;
					}
					this.mDirty |= InventoryPanel.DirtyFlags.SecondaryDirty;
					return;
				}
				this.mDirty &= ~InventoryPanel.DirtyFlags.SecondaryDirty;
				if (this.mDirty == InventoryPanel.DirtyFlags.Clean)
				{
					base.Tick -= this.OnTick;
				}
			}
		}

		/// <summary>
		/// True from OnLiveDragStarted until a drop, a drag end, or OnLiveDragEnded with an empty
		/// hand. Hover highlighting and the focus-loss cleanup are skipped while it is set.
		/// </summary>
		public bool Dragging
		{
			get
			{
				return this.mbDragging;
			}
		}

		/// <summary>
		/// Caches the HUD model, so HudController.Instance must already exist when the panel is
		/// constructed.
		/// </summary>
		public InventoryPanel(uint winHandle) : base(winHandle)
		{
			this.mHudModel = HudController.Instance.Model;
		}

		/// <summary>
		/// Order matters here. Controls are looked up first, then handlers are wired, then the
		/// stored width is reapplied, and only then are the inventories loaded and the visibility
		/// and area hooks added.
		/// </summary>
		public override void Init()
		{
			InventoryPanel.sInstance = this;
			base.Init();
			// Each lookup uses a fixed child ID that also appears in ControlIDs. The layout must
			// contain every one of these controls, because they are used below without null
			// checks; only the time almanac button is checked.
			this.mPrimaryGridBG = (base.GetChildByID(4152361731u, true) as Window);
			this.mPrimaryItemGrid = (base.GetChildByID(4152361732u, true) as ItemGrid);
			this.mPrimaryDragToSellWin = (base.GetChildByID(4152361733u, true) as Window);
			this.mPrimarySellText = (base.GetChildByID(4152361734u, true) as Text);
			this.mSecondaryInventoryWin = (base.GetChildByID(4152361984u, true) as Window);
			this.mSecondaryTitleText = (base.GetChildByID(4152361985u, true) as Text);
			this.mSecondaryGridBG = (base.GetChildByID(4152361987u, true) as Window);
			this.mSecondaryItemGrid = (base.GetChildByID(4152361988u, true) as ItemGrid);
			this.mSecondaryCloseButton = (base.GetChildByID(4152361989u, true) as Button);
			this.mSecondaryInventoryIconWin = (base.GetChildByID(4152361991u, true) as Window);
			this.mSecondaryCapacityText = (base.GetChildByID(4152361992u, true) as Text);
			this.mTakeAllButton = (base.GetChildByID(4152361993u, true) as Button);
			this.mExpandedInventoryWin = (base.GetChildByID(4152362240u, true) as Window);
			this.mExpandedTitleText = (base.GetChildByID(4152362241u, true) as Text);
			this.mExpandedGridBG = (base.GetChildByID(4152362242u, true) as Window);
			this.mExpandedItemGrid = (base.GetChildByID(4152362243u, true) as ItemGrid);
			this.mExpandedCloseButton = (base.GetChildByID(4152362244u, true) as Button);
			this.mExpandedCapacityText = (base.GetChildByID(4152362248u, true) as Text);
			// The layout places the secondary window in the lower slot and the expanded window in
			// the upper one. Both positions are captured once here. ExpandStack later swaps the
			// windows between them depending on which inventory owns the expanded stack.
			this.mInventoryPositionBottom = this.mSecondaryInventoryWin.Position;
			this.mInventoryPositionTop = this.mExpandedInventoryWin.Position;
			// These DrawState, tooltip and shade values make up the sell area's idle look.
			// OnLiveDragEnded writes the same three back when a drag ends with an empty hand.
			this.mPrimaryDragToSellWin.DrawState = 1u;
			this.mPrimaryDragToSellWin.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/InventoryPanel:DragArea", new object[0]);
			this.mPrimaryDragToSellWin.ShadeColor = new Color(2164260863u);
			// The scene window acts as the live-drag helper. It owns the hand tool, reports the
			// dragged objects and raises the LiveDragStarted and LiveDragEnded events hooked
			// below.
			this.mLiveDragHelper = UIManager.GetSceneWindow();
			// The primary and secondary grids share one set of handlers. Each handler tells the
			// grids apart by comparing the sender with each grid's InternalGrid.
			this.mPrimaryItemGrid.InternalGrid.MouseDown += this.OnItemGridMouseDown;
			this.mPrimaryItemGrid.InternalGrid.MouseMove += this.OnItemGridMouseMove;
			this.mPrimaryItemGrid.InternalGrid.MouseUp += this.OnItemGridMouseUp;
			this.mPrimaryItemGrid.InternalGrid.DragEnter += this.OnItemGridDragEnter;
			this.mPrimaryItemGrid.InternalGrid.DragLeave += this.OnItemGridDragLeave;
			this.mPrimaryItemGrid.InternalGrid.DragOver += this.OnItemGridDragOver;
			this.mPrimaryItemGrid.InternalGrid.DragDrop += this.OnItemGridDragDrop;
			this.mPrimaryItemGrid.InternalGrid.DragEnd += this.OnItemGridDragEnd;
			this.mSecondaryItemGrid.InternalGrid.MouseDown += this.OnItemGridMouseDown;
			this.mSecondaryItemGrid.InternalGrid.MouseMove += this.OnItemGridMouseMove;
			this.mSecondaryItemGrid.InternalGrid.MouseUp += this.OnItemGridMouseUp;
			this.mSecondaryItemGrid.InternalGrid.DragEnter += this.OnItemGridDragEnter;
			this.mSecondaryItemGrid.InternalGrid.DragLeave += this.OnItemGridDragLeave;
			this.mSecondaryItemGrid.InternalGrid.DragOver += this.OnItemGridDragOver;
			this.mSecondaryItemGrid.InternalGrid.DragDrop += this.OnItemGridDragDrop;
			this.mSecondaryItemGrid.InternalGrid.DragEnd += this.OnItemGridDragEnd;
			// The expanded grid gets its own handlers because its cells are tagged with single
			// ObjectGuids rather than stacks. It has no DragOver handler, so no insertion position
			// is tracked there.
			this.mExpandedItemGrid.InternalGrid.MouseDown += this.OnExpandedItemGridMouseDown;
			this.mExpandedItemGrid.InternalGrid.MouseMove += this.OnExpandedItemGridMouseMove;
			this.mExpandedItemGrid.InternalGrid.MouseUp += this.OnExpandedItemGridMouseUp;
			this.mExpandedItemGrid.InternalGrid.DragEnter += this.OnExpandedItemGridDragEnter;
			this.mExpandedItemGrid.InternalGrid.DragLeave += this.OnExpandedItemGridDragLeave;
			this.mExpandedItemGrid.InternalGrid.DragDrop += this.OnExpandedItemGridDragDrop;
			this.mExpandedItemGrid.InternalGrid.DragEnd += this.OnExpandedItemGridDragEnd;
			this.mPrimaryItemGrid.InternalGrid.FocusLost += this.OnItemGridFocusLost;
			this.mSecondaryItemGrid.InternalGrid.FocusLost += this.OnItemGridFocusLost;
			this.mExpandedItemGrid.InternalGrid.FocusLost += this.OnItemGridFocusLost;
			this.mPrimaryDragToSellWin.DragEnter += this.OnDragToSellWinDragEnter;
			this.mPrimaryDragToSellWin.DragLeave += this.OnDragToSellWinDragLeave;
			this.mPrimaryDragToSellWin.DragDrop += this.OnDragToSellWinDragDrop;
			// All three grids use the same rule for deciding when a drag drops.
			this.mPrimaryItemGrid.InternalGrid.DragQueryContinue += this.OnDragQueryContinue;
			this.mSecondaryItemGrid.InternalGrid.DragQueryContinue += this.OnDragQueryContinue;
			this.mExpandedItemGrid.InternalGrid.DragQueryContinue += this.OnDragQueryContinue;
			this.mSecondaryCloseButton.Click += this.OnSecondaryCloseButtonClick;
			this.mTakeAllButton.Click += this.OnTakeAllButtonClick;
			this.mExpandedCloseButton.Click += this.OnExpandedCloseButtonClick;
			this.mHudModel.CurrentSimInventoryOwnerChanged += this.OnCurrentSimInventoryOwnerChanged;
			this.mHudModel.SecondaryInventoryOwnerChanged += this.OnSecondaryInventoryOwnerChanged;
			Responder.Instance.GameStateChanging += this.OnGameStateChanging;
			// The value (-1,-1) in mMouseClickPos means no press is waiting to turn into a drag.
			// ClearClickEvent puts the same sentinel back.
			this.mMouseClickPos = this.kInvalidMousePos;
			// OnTick is hooked once here. On its first run it clears mDirty and unhooks itself;
			// after that the dirty setters manage the subscription.
			base.Tick += this.OnTick;
			this.mLiveDragHelper.LiveDragStarted += this.OnLiveDragStarted;
			this.mLiveDragHelper.LiveDragEnded += this.OnLiveDragEnded;
			HudController.Instance.InfoStateChange += this.OnCarryingStateChanged;
			this.mHudModel.SimChanged += this.OnSimChanged;
			this.mHudModel.SimAgeChanged += this.OnSimAgeChanged;
			this.mOppsModel = Responder.Instance.OpportunityTrackerModel;
			// The basic phone icon is shown until the model raises UpdatePhoneIcon with the sim's
			// actual phone.
			this.RefreshPhoneIcon(PhoneType.Cell, InventoryPanel.SmartPhoneColor.Color1, false);
			this.mHudModel.UpdatePhoneIcon += this.OnUpdatePhoneIcon;
			OpportunityTask.OpportunityReceived += this.OnPendingOpportunityReceived;
			OpportunityTask.OpportunityRemoved += this.OnPendingOpportunityRemoved;
			this.mCollectionJournalButton = (base.GetChildByID(228317824u, true) as Button);
			this.mCollectionJournalButton.Click += this.OnCollectionJournalClicked;
			this.UpdateCollectionJournalVisibility();
			this.mTimeAlmanacButton = (base.GetChildByID(260727376u, true) as Button);
			this.mHudModel.UpdateTimeAlmanac += this.ShowTimeAlmanacButton;
			// The time almanac button is optional in the layout, so its click handler and
			// visibility are set up only when the lookup found it.
			if (this.mTimeAlmanacButton != null)
			{
				this.mTimeAlmanacButton.Click += this.OnClickTimeAlmanac;
				this.UpdateTimeAlmanacVisibility();
			}
			this.mbResizing = false;
			this.mResizingWindowIcon = (base.GetChildByID(4152362246u, true) as Window);
			this.mResizingWindowIcon.MouseDown += this.OnCapturedMouseButtonEvent;
			this.mResizingWindowIcon.FocusAcquired += this.OnDragWindowFocusAcquired;
			this.mResizingWindowIcon.FocusLost += this.OnDragIconWindowFocusLost;
			this.mResizingWindow = (base.GetChildByID(4152362245u, true) as Window);
			this.mInitialWidth = this.mResizingWindow.Area.Width;
			// sSavedWidth is static and starts at 0, so the first Init stores the layout width. A
			// later Init resizes by the saved difference: with a layout width of 300 and a saved
			// width of 420, UpdateWidth receives 120.
			if (InventoryPanel.sSavedWidth == 0f)
			{
				InventoryPanel.sSavedWidth = this.mInitialWidth;
			}
			else
			{
				this.UpdateWidth(InventoryPanel.sSavedWidth - this.mInitialWidth);
			}
			// Called last, after every control and handler exists, because the owner-changed
			// handlers touch the grids, the secondary window and the expanded view.
			this.InitInventories();
			base.VisibilityChange += this.OnVisibilityChange;
			base.AreaChange += this.OnAreaChanged;
		}

		/// <summary>
		/// Drops the Instance reference and detaches this panel from the HUD model, the controller,
		/// the opportunity events, the two watched inventories and the scene window before base
		/// disposal.
		/// </summary>
		public override void Dispose()
		{
			InventoryPanel.sInstance = null;
			this.mPrimaryItemGrid.Clear(true);
			this.mResizingWindowIcon.MouseDown -= this.OnCapturedMouseButtonEvent;
			this.mResizingWindowIcon.FocusAcquired -= this.OnDragWindowFocusAcquired;
			this.mResizingWindowIcon.FocusLost -= this.OnDragIconWindowFocusLost;
			HudController.Instance.InfoStateChange -= this.OnCarryingStateChanged;
			this.mHudModel.CurrentSimInventoryOwnerChanged -= this.OnCurrentSimInventoryOwnerChanged;
			this.mHudModel.SecondaryInventoryOwnerChanged -= this.OnSecondaryInventoryOwnerChanged;
			Responder.Instance.GameStateChanging -= this.OnGameStateChanging;
			this.mHudModel.SimChanged -= this.OnSimChanged;
			this.mHudModel.SimAgeChanged -= this.OnSimAgeChanged;
			this.mHudModel.UpdatePhoneIcon -= this.OnUpdatePhoneIcon;
			OpportunityTask.OpportunityReceived -= this.OnPendingOpportunityReceived;
			OpportunityTask.OpportunityRemoved -= this.OnPendingOpportunityRemoved;
			this.mHudModel.UpdateTimeAlmanac -= this.ShowTimeAlmanacButton;
			if (this.mCurrentSimInventory != null)
			{
				this.mCurrentSimInventory.InventoryChanged -= this.OnCurrentSimInventoryChanged;
				this.mCurrentSimInventory = null;
			}
			if (this.mSecondaryInventory != null)
			{
				this.mSecondaryInventory.InventoryChanged -= this.OnSecondaryInventoryChanged;
				this.mSecondaryInventory = null;
			}
			if (this.mLiveDragHelper != null)
			{
				this.mLiveDragHelper.LiveDragStarted -= this.OnLiveDragStarted;
				this.mLiveDragHelper.LiveDragEnded -= this.OnLiveDragEnded;
			}
			this.mLiveDragHelper = null;
			base.Dispose();
		}

		/// <summary>
		/// Feeds the model's current inventories through the same owner-changed handlers used for
		/// live changes, so startup and later switches share one path.
		/// </summary>
		private void InitInventories()
		{
			this.OnCurrentSimInventoryOwnerChanged(this.mHudModel.CurrentSimInventory);
			this.OnSecondaryInventoryOwnerChanged(this.mHudModel.SecondaryInventory);
		}

		/// <summary>
		/// Rebuilds the grid for the given inventory. The active sim's inventory goes to the
		/// primary grid, whose cells are kept on detach. Every other inventory goes to the
		/// secondary grid, whose cells are disposed on detach. A null inventory is ignored.
		/// </summary>
		private void RepopulateInventory(IInventory inventory)
		{
			if (inventory == null)
			{
				return;
			}
			bool dispose = true;
			ItemGrid itemGrid;
			if (inventory == this.mCurrentSimInventory)
			{
				itemGrid = this.mPrimaryItemGrid;
				dispose = false;
			}
			else
			{
				itemGrid = this.mSecondaryItemGrid;
				if (inventory == this.mSecondaryInventory)
				{
					// Capacity is shown as count over capacity, for example 3/10. An inventory
					// whose capacity is 0 or less shows no text.
					if (this.mSecondaryInventory.Capacity > 0)
					{
						this.mSecondaryCapacityText.Caption = this.mSecondaryInventory.Count.ToString() + "/" + this.mSecondaryInventory.Capacity.ToString();
					}
					else
					{
						this.mSecondaryCapacityText.Caption = "";
					}
				}
			}
			// The first visible item is read before the grid is cleared, so the scroll position
			// can be restored after the rebuild.
			int scrollIndex = itemGrid.GetFirstVisibleItem();
			// The argument is always the opposite of the DisposeOnDetach value given to the new
			// cells below.
			itemGrid.Clear(!dispose);
			if (itemGrid == this.mSecondaryItemGrid)
			{
				// Take All stays disabled while the grid is rebuilt and is enabled again at the
				// end only if some cell was added.
				this.mTakeAllButton.Enabled = false;
			}
			List<IInventoryItemStack> inventoryItems = inventory.InventoryItems;
			int cellIndex = 0;
			InventoryItemWin pulsedItemWin = null;
			foreach (IInventoryItemStack inventoryItemStack in inventoryItems)
			{
				int count = inventoryItemStack.Count;
				// Stacks with a count of zero get no cell and do not advance cellIndex, so cellIndex matches
				// the index of the cell in the grid.
				if (count > 0)
				{
					ObjectGuid topObject = inventoryItemStack.TopObject;
					if (topObject != ObjectGuid.InvalidObjectGuid)
					{
						InventoryItemWin itemWin = InventoryItemWin.MakeEmptySlot();
						itemWin.Thumbnail = topObject;
						itemWin.StackItemCount = count;
						itemWin.InUse = inventoryItemStack.InUse;
						itemWin.ObjectToCheckForInteractions = topObject;
						itemWin.DisposeOnDetach = dispose;
						itemWin.Shareable = Responder.Instance.HudModel.GetIsShareableFromObjectGuid(topObject);
						// Only stacks of more than one object get grab-all handle events; those
						// handles start whole-stack drags and open the expanded view.
						if (itemWin.StackItemCount > 1)
						{
							this.AttachGrabAllHandleEvents(itemWin);
						}
						// The stack is stored both as the window's Tag and as the cell's tag.
						// Hover and drag-start handlers read it from the window, while click and
						// pulse handlers read it from the cell.
						itemWin.Tag = inventoryItemStack;
						itemGrid.AddItem(new ItemGridCellItem(itemWin, inventoryItemStack));
						if (this.mItemToPulse != ObjectGuid.InvalidObjectGuid && inventoryItemStack.StackObjects.Contains(this.mItemToPulse))
						{
							// Example: with 5 columns and the item at index 12, scrollIndex becomes 7.
							// Adding 5 later gives 12, which is then made visible. Values below
							// zero are clamped to 0.
							scrollIndex = cellIndex - itemGrid.InternalGrid.ColumnCount;
							if (scrollIndex < 0)
							{
								scrollIndex = 0;
							}
							// The pulse request is consumed at the first matching stack, so later
							// stacks holding the same object are not flashed.
							this.mItemToPulse = ObjectGuid.InvalidObjectGuid;
							pulsedItemWin = itemWin;
						}
					}
					cellIndex++;
				}
			}
			// An open expanded view of this inventory is rebuilt too. ExpandStack closes it
			// instead when the stack has left the inventory or is down to one object.
			if (inventory == this.mCurrentExpandedStackOwnerInventory)
			{
				this.ExpandStack(this.mCurrentExpandedStack, this.mCurrentExpandedStackOwnerInventory);
			}
			// scrollIndex is shifted forward by one row because MakeItemVisible brings the target into
			// view. Aiming one row past the old first visible item keeps the old top row on
			// screen. Indices past the end are clamped to the last item.
			if (!this.mbInventoryOwnerChanged && scrollIndex >= 0)
			{
				// Restoring is skipped after an owner change, because the saved index would refer
				// to the previous inventory's layout.
				scrollIndex += itemGrid.InternalGrid.ColumnCount;
				if (scrollIndex < itemGrid.Count)
				{
					itemGrid.MakeItemVisible(scrollIndex);
				}
				else
				{
					itemGrid.MakeItemVisible(itemGrid.Count - 1);
				}
			}
			// The scroll above targets the pulsed cell when one was found. Here that cell is made
			// visible and flashed.
			if (pulsedItemWin != null)
			{
				pulsedItemWin.Visible = true;
				pulsedItemWin.FlashIt();
			}
			if (itemGrid.Count > 0 && itemGrid == this.mSecondaryItemGrid)
			{
				this.mTakeAllButton.Enabled = true;
			}
			// Reset here so that only the first rebuild after an owner change skips restoring the
			// scroll position.
			this.mbInventoryOwnerChanged = false;
		}

		/// <summary>
		/// Each handler is removed before it is added. Calling this again for a cell that already
		/// has the handlers, as the area-change and resize-release handlers do, therefore leaves
		/// exactly one subscription per event.
		/// </summary>
		private void AttachGrabAllHandleEvents(InventoryItemWin item)
		{
			item.GrabAllHandleWin.MouseDown -= this.OnGrabAllHandleWinMouseDown;
			item.GrabAllHandleWin.MouseMove -= this.OnGrabAllHandleWinMouseMove;
			item.GrabAllHandleWin.MouseUp -= this.OnGrabAllHandleWinMouseUp;
			item.GrabAllHandleWin.DragEnter -= this.OnItemGridDragEnter;
			item.GrabAllHandleWin.DragLeave -= this.OnItemGridDragLeave;
			item.GrabAllHandleWin.DragDrop -= this.OnItemGridDragDrop;
			item.GrabAllHandleWin.DragOver -= this.OnItemGridDragOver;
			item.GrabAllHandleWin.FocusAcquired -= this.OnGrabAllHandleFocusAcquired;
			item.GrabAllHandleWin.FocusLost -= this.OnGrabAllHandleFocusLost;
			item.GrabAllHandleWin.MouseDown += this.OnGrabAllHandleWinMouseDown;
			item.GrabAllHandleWin.MouseMove += this.OnGrabAllHandleWinMouseMove;
			item.GrabAllHandleWin.MouseUp += this.OnGrabAllHandleWinMouseUp;
			item.GrabAllHandleWin.DragEnter += this.OnItemGridDragEnter;
			item.GrabAllHandleWin.DragLeave += this.OnItemGridDragLeave;
			item.GrabAllHandleWin.DragDrop += this.OnItemGridDragDrop;
			item.GrabAllHandleWin.DragOver += this.OnItemGridDragOver;
			item.GrabAllHandleWin.FocusAcquired += this.OnGrabAllHandleFocusAcquired;
			item.GrabAllHandleWin.FocusLost += this.OnGrabAllHandleFocusLost;
		}

		/// <summary>
		/// Stores the object to flash on the next rebuild, and also flashes it at once if a primary
		/// cell already holds it. FindIndex stops at the first matching stack, which is then
		/// scrolled into view. With no match the index is -1 and only the pending request remains.
		/// </summary>
		public void PulseItem(ObjectGuid guid)
		{
			this.mItemToPulse = guid;
			int index = this.mPrimaryItemGrid.Items.FindIndex((ItemGridCellItem item) => {
				IInventoryItemStack inventoryItemStack = item.mTag as IInventoryItemStack;
				if (inventoryItemStack != null && inventoryItemStack.StackObjects.Contains(this.mItemToPulse))
				{
					InventoryItemWin inventoryItemWin = item.mWin as InventoryItemWin;
					if (inventoryItemWin != null)
					{
						inventoryItemWin.FlashIt();
					}
					return true;
				}
				return false;
			});
			if (index >= 0)
			{
				this.mPrimaryItemGrid.MakeItemVisible(index);
			}
		}

		/// <summary>
		/// Rebuilds primary before secondary, then resets mDirty directly rather than through the
		/// setters, and unhooks itself. OnVisibilityChange also calls it with null arguments, which
		/// it does not read.
		/// </summary>
		private void OnTick(WindowBase sender, UIEventArgs eventArgs)
		{
			if (this.PrimaryInventoryDirty)
			{
				this.RepopulateInventory(this.mCurrentSimInventory);
			}
			if (this.SecondaryInventoryDirty)
			{
				this.RepopulateInventory(this.mSecondaryInventory);
			}
			this.mDirty = InventoryPanel.DirtyFlags.Clean;
			base.Tick -= this.OnTick;
		}

		/// <summary>
		/// Flashes the HUD's inventory indicator on every change to the active sim's inventory, not
		/// only while the grid is visible.
		/// </summary>
		private void OnCurrentSimInventoryChanged()
		{
			this.PrimaryInventoryDirty = true;
			HudController.FlashInfoState(InfoState.Inventory, FlashLevel.Neutral);
		}

		private void OnSecondaryInventoryChanged()
		{
			this.SecondaryInventoryDirty = true;
		}

		/// <summary>
		/// Moves the change subscription from the old inventory to the new one (either may be
		/// null). It then marks the grid for a rebuild without scroll restoring and cleans up state
		/// tied to the old inventory.
		/// </summary>
		private void OnCurrentSimInventoryOwnerChanged(IInventory newInventory)
		{
			if (this.mCurrentSimInventory != null)
			{
				this.mCurrentSimInventory.InventoryChanged -= this.OnCurrentSimInventoryChanged;
			}
			this.mCurrentSimInventory = newInventory;
			if (this.mCurrentSimInventory != null)
			{
				this.mCurrentSimInventory.InventoryChanged += this.OnCurrentSimInventoryChanged;
			}
			this.mbInventoryOwnerChanged = true;
			this.PrimaryInventoryDirty = true;
			// An open expanded view that does not belong to the secondary inventory belongs to the
			// previous sim inventory, so it is closed.
			if (this.mCurrentExpandedStackOwnerInventory != null && this.mCurrentExpandedStackOwnerInventory != this.mSecondaryInventory)
			{
				this.ExpandStack(null, null);
			}
			// A grab-all handle may still hold mouse capture from a press. The capture is released
			// and the pending click forgotten, so no press carries over to the new inventory.
			if (this.mExpandButtonHeld != null)
			{
				UIManager.ReleaseCapture(InputContext.kICMouse, this.mExpandButtonHeld);
				this.ClearClickEvent();
			}
			// A secondary inventory marked HeldBySim is closed whenever the active sim's inventory
			// changes.
			if (this.mSecondaryInventory != null && this.mSecondaryInventory.HeldBySim)
			{
				this.mHudModel.CloseSecondaryInventory();
			}
		}

		/// <summary>
		/// Moves the change subscription as the sim version does, then fills in the title, owner
		/// icon and capacity and shows the window; a null inventory hides it. The call to
		/// OnSecondaryInventoryChanged marks the grid for rebuild.
		/// </summary>
		private void OnSecondaryInventoryOwnerChanged(IInventory newInventory)
		{
			if (this.mSecondaryInventory != null)
			{
				this.mSecondaryInventory.InventoryChanged -= this.OnSecondaryInventoryChanged;
			}
			this.mSecondaryInventory = newInventory;
			if (this.mSecondaryInventory != null)
			{
				this.mSecondaryInventory.InventoryChanged += this.OnSecondaryInventoryChanged;
				this.mSecondaryTitleText.Caption = this.mSecondaryInventory.OwnerName;
				(this.mSecondaryInventoryIconWin.Drawable as ImageDrawable).Image = UIManager.GetThumbnailImage(this.mSecondaryInventory.OwnerThumb);
				if (this.mSecondaryInventory.Capacity > 0)
				{
					this.mSecondaryCapacityText.Caption = this.mSecondaryInventory.Count.ToString() + "/" + this.mSecondaryInventory.Capacity.ToString();
				}
				else
				{
					this.mSecondaryCapacityText.Caption = "";
				}
				this.mSecondaryInventoryIconWin.Invalidate();
				// Set before the dirty mark, so the rebuild starts at the top instead of restoring
				// the old scroll position.
				this.mbInventoryOwnerChanged = true;
				this.OnSecondaryInventoryChanged();
				// Opening a secondary inventory puts the HUD into the Inventory state.
				// OnCarryingStateChanged closes the secondary inventory again whenever that state
				// is left.
				if (HudController.InfoState != InfoState.Inventory)
				{
					HudController.SetInfoState(InfoState.Inventory);
				}
				this.mSecondaryInventoryWin.Visible = true;
			}
			else
			{
				this.mSecondaryInventoryWin.Visible = false;
			}
			// An expanded view from the previous secondary inventory is closed. Otherwise the
			// expanded window is reset to the lower slot.
			if (this.mCurrentExpandedStackOwnerInventory != null && this.mCurrentExpandedStackOwnerInventory != this.mCurrentSimInventory)
			{
				this.ExpandStack(null, null);
			}
			else
			{
				this.mExpandedInventoryWin.Position = this.mInventoryPositionBottom;
			}
			if (this.mExpandButtonHeld != null)
			{
				UIManager.ReleaseCapture(InputContext.kICMouse, this.mExpandButtonHeld);
				this.ClearClickEvent();
			}
		}

		private void OnSecondaryCloseButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			this.mHudModel.CloseSecondaryInventory();
		}

		/// <summary>
		/// Moves every container stack into the sim's inventory. The object list is copied first
		/// because removing the stack may change its StackObjects. Stacks that cannot be removed
		/// stay put. If adding to the sim fails after a removal, the objects go back to the container.
		/// </summary>
		private void OnTakeAllButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			foreach (IInventoryItemStack inventoryItemStack in this.mSecondaryInventory.InventoryItems)
			{
				List<ObjectGuid> stackObjects = new List<ObjectGuid>(inventoryItemStack.StackObjects);
				if (this.mSecondaryInventory.TryRemoveStackFromInventory(inventoryItemStack))
				{
					if (!this.mCurrentSimInventory.TryAddNewStackToInventory(stackObjects))
					{
						this.mSecondaryInventory.TryAddNewStackToInventory(stackObjects);
					}
				}
			}
		}

		/// <summary>
		/// Any game sub-state change closes the secondary inventory and the expanded view, whatever
		/// the old and new states are.
		/// </summary>
		private void OnGameStateChanging(Responder.GameSubState previousState, Responder.GameSubState newState)
		{
			this.mHudModel.CloseSecondaryInventory();
			this.ExpandStack(null, null);
		}

		/// <summary>
		/// Only live drags whose objects the model says can be sold light up the sell area. For
		/// those, the price goes into the label and tooltip, the value-2 DrawState bit is set and
		/// the enter is accepted. For other drags Result is left as it was.
		/// </summary>
		private void OnDragToSellWinDragEnter(WindowBase sender, UIDragEventArgs eventArgs)
		{
			if (eventArgs.Data is LiveDragData)
			{
				List<ObjectGuid> draggedObjects = this.mLiveDragHelper.DraggedObjects;
				int sellValue;
				if (draggedObjects.Count > 0 && this.mHudModel.CanSellObjs(draggedObjects, out sellValue))
				{
					this.mPrimarySellText.Caption = UIUtils.FormatMoney(sellValue);
					this.mPrimaryDragToSellWin.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/InventoryPanel:DragAreaActive", new object[]
					{
						UIUtils.FormatMoney(sellValue)
					});
					this.mPrimaryDragToSellWin.DrawState |= 2u;
					eventArgs.Result = true;
				}
			}
		}

		/// <summary>
		/// Clears the value-2 DrawState bit set on enter; the mask keeps every other bit. The price
		/// text is refreshed as well.
		/// </summary>
		private void OnDragToSellWinDragLeave(WindowBase sender, UIDragEventArgs eventArgs)
		{
			if (eventArgs.Data is LiveDragData)
			{
				List<ObjectGuid> draggedObjects = this.mLiveDragHelper.DraggedObjects;
				int sellValue;
				if (draggedObjects.Count > 0 && this.mHudModel.CanSellObjs(draggedObjects, out sellValue))
				{
					this.mPrimarySellText.Caption = UIUtils.FormatMoney(sellValue);
					this.mPrimaryDragToSellWin.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/InventoryPanel:DragAreaActive", new object[]
					{
						UIUtils.FormatMoney(sellValue)
					});
					this.mPrimaryDragToSellWin.DrawState &= 4294967293u;
				}
			}
		}

		/// <summary>
		/// While the confirmation dialog is open, the originating inventory's change event is
		/// unhooked and the override cursor is cleared. Both are restored afterwards, whatever the
		/// answer.
		/// </summary>
		private void OnDragToSellWinDragDrop(WindowBase sender, UIDragEventArgs eventArgs)
		{
			if (eventArgs.Data is LiveDragData)
			{
				IInventory inventory = (this.mDragInfo != null && this.mDragInfo.mDragOriginatingInventory != null) ? this.mDragInfo.mDragOriginatingInventory : null;
				if (inventory != null)
				{
					this.UnregisterInventoryEvents(inventory);
				}
				// After the dialog this fixed cursor ID is set, whatever cursor was active before
				// it.
				uint id = 108125440u;
				UIManager.SetOverrideCursor(0u);
				Audio.StartSound("ui_object_plop");
				if (AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/InventoryPanel:SellConfirmation", null)))
				{
					Audio.StartSound("ui_object_sell");
					// On confirm, the in-use mark is cleared first. Then the origin loses either
					// the whole stack or just the top object, and finally the hand-tool objects
					// are sold; Result carries the outcome of the sale.
					this.SetInventoryInUseForLiveDraggedObjects(false);
					if (this.mDragInfo != null)
					{
						if (this.mDragInfo.mbDragOriginIsStack)
						{
							this.mDragInfo.mDragOriginatingInventory.TryRemoveStackFromInventory(this.mDragInfo.mDragOriginStack);
						}
						else
						{
							this.mDragInfo.mDragOriginatingInventory.TryRemoveObjectFromInventory(this.mDragInfo.mDragOriginTopObject, false);
						}
					}
					eventArgs.Result = this.mLiveDragHelper.SellItemsOnHandTool();
				}
				else
				{
					eventArgs.Result = false;
				}
				UIManager.SetOverrideCursor(id);
				if (inventory != null)
				{
					this.RegisterInventoryEvents(inventory);
					// After a sale mDragInfo is dropped. The originating grid's DragEnd then finds
					// no drag info and does not remove anything a second time.
					if (eventArgs.Result)
					{
						this.mDragInfo = null;
					}
				}
			}
		}

		/// <summary>
		/// Releasing the left button drops. Any other state, including other buttons, keeps the
		/// drag going, so this handler never cancels a drag.
		/// </summary>
		private void OnDragQueryContinue(WindowBase sender, UIQueryContinueDragEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft && !eventArgs.MouseDown)
			{
				eventArgs.Action = DragAction.Drop;
				return;
			}
			eventArgs.Action = DragAction.Continue;
		}

		/// <summary>
		/// The sender is either a grid's InternalGrid or a grab-all handle whose third ancestor is
		/// that grid. Anything not in the primary grid is treated as the secondary grid; the same
		/// test recurs in the other shared drag handlers.
		/// </summary>
		private void OnItemGridDragEnter(WindowBase sender, UIDragEventArgs eventArgs)
		{
			if (eventArgs.Data is LiveDragData)
			{
				IInventory inventory = (sender == this.mPrimaryItemGrid.InternalGrid || sender.Parent.Parent.Parent == this.mPrimaryItemGrid.InternalGrid) ? this.mCurrentSimInventory : this.mSecondaryInventory;
				if (inventory != null)
				{
					// Drags begun in the panel are checked against the origin stack: a whole-stack
					// drag needs room for that stack, a single drag only for its top object. Drags
					// from outside the panel are checked with the hand tool's top object.
					if (this.mDragInfo != null && this.mDragInfo.mDragOriginStack != null && this.mDragInfo.mDragOriginStack.Count > 0)
					{
						if (this.mDragInfo.mbDragOriginIsStack)
						{
							eventArgs.Result = inventory.CanAddStackToInventory(this.mDragInfo.mDragOriginStack);
						}
						else
						{
							eventArgs.Result = inventory.CanAddObjectToInventory(this.mDragInfo.mDragOriginStack.TopObject);
						}
					}
					else
					{
						eventArgs.Result = inventory.CanAddObjectToInventory(this.mLiveDragHelper.TopDraggedObject);
					}
				}
			}
		}

		/// <summary>
		/// Works out, on every move, where a drop would go: Before, After or Stack relative to the
		/// cell under the pointer, or None. None means the drop adds to the inventory without a
		/// position, and the whole grid background is highlighted to show this.
		/// </summary>
		private void OnItemGridDragOver(WindowBase sender, UIDragEventArgs eventArgs)
		{
			if (eventArgs.Data is LiveDragData)
			{
				ItemGrid itemGrid = (sender == this.mPrimaryItemGrid.InternalGrid || sender.Parent.Parent.Parent == this.mPrimaryItemGrid.InternalGrid) ? this.mPrimaryItemGrid : this.mSecondaryItemGrid;
				ItemGridCellItem itemGridCellItem = default(ItemGridCellItem);
				if (this.mLastDragHighlightedWin != null)
				{
					// The cell highlighted on the previous move is refreshed first, so
					// mInsertionType follows the pointer inside that cell even when the cell under
					// the pointer does not change.
					this.mInsertionType = this.mLastDragHighlightedWin.UpdateHighlight(this.mLastDragHighlightedWin.ScreenToWindow(sender.WindowToScreen(eventArgs.MousePosition)), this.mbLastDragCanStack);
				}
				if (itemGrid.GetItemAtPosition(itemGrid.ScreenToWindow(sender.WindowToScreen(eventArgs.MousePosition)), ref itemGridCellItem))
				{
					InventoryItemWin inventoryItemWin = itemGridCellItem.mWin as InventoryItemWin;
					// A new cell is adopted only if it differs from the current one, is not in use
					// and is not the cell the drag started from. Over an in-use or origin cell,
					// the previous insertion type is kept.
					if (this.mLastDragHighlightedWin != inventoryItemWin && (inventoryItemWin == null || !inventoryItemWin.InUse) && (this.mDragInfo == null || this.mDragInfo.mDragOriginWin == null || this.mDragInfo.mDragOriginWin != inventoryItemWin))
					{
						this.mLastDragHighlightedWin = inventoryItemWin;
						if (this.mLastDragHighlightedWin != null)
						{
							IInventory inventory = (sender == this.mPrimaryItemGrid.InternalGrid || sender.Parent.Parent.Parent == this.mPrimaryItemGrid.InternalGrid) ? this.mCurrentSimInventory : this.mSecondaryInventory;
							IInventoryItemStack inventoryItemStack = itemGridCellItem.mTag as IInventoryItemStack;
							// Stacking is offered only when the hand tool holds objects and the
							// inventory accepts its top object into this cell's stack.
							this.mbLastDragCanStack = (this.mLiveDragHelper.DraggedObjectsCount > 0 && inventory.CanAddObjectToStack(this.mLiveDragHelper.TopDraggedObject, inventoryItemStack));
							this.mInsertionType = this.mLastDragHighlightedWin.UpdateHighlight(this.mLastDragHighlightedWin.ScreenToWindow(sender.WindowToScreen(eventArgs.MousePosition)), this.mbLastDragCanStack);
						}
					}
					else if (inventoryItemWin == null)
					{
						this.mInsertionType = InventoryItemWin.InsertionType.None;
					}
				}
				else
				{
					this.mInsertionType = InventoryItemWin.InsertionType.None;
				}
				Window gridBG = (sender == this.mPrimaryItemGrid.InternalGrid || sender.Parent.Parent.Parent == this.mPrimaryItemGrid.InternalGrid) ? this.mPrimaryGridBG : this.mSecondaryGridBG;
				if (this.mInsertionType == InventoryItemWin.InsertionType.None)
				{
					gridBG.DrawState |= 2u;
					return;
				}
				gridBG.DrawState &= 4294967293u;
			}
		}

		/// <summary>
		/// Leaving onto nothing, onto the window with the fixed ID checked here, or onto either
		/// InternalGrid is ignored. Moving between a cell's grab-all handle and its grid therefore
		/// does not clear the highlight.
		/// </summary>
		private void OnItemGridDragLeave(WindowBase sender, UIDragEventArgs eventArgs)
		{
			if (eventArgs.Data is LiveDragData)
			{
				WindowBase windowFromPoint = UIManager.GetWindowFromPoint(sender.WindowToScreen(eventArgs.MousePosition));
				if (windowFromPoint == null || windowFromPoint.ID == 107707907u || windowFromPoint == this.mPrimaryItemGrid.InternalGrid || windowFromPoint == this.mSecondaryItemGrid.InternalGrid)
				{
					return;
				}
				// On a real leave, the grid background highlight is cleared and the last
				// highlighted cell gets one final update before it is forgotten.
				Window gridBG = (sender == this.mPrimaryItemGrid.InternalGrid || sender.Parent.Parent.Parent == this.mPrimaryItemGrid.InternalGrid) ? this.mPrimaryGridBG : this.mSecondaryGridBG;
				gridBG.DrawState &= 4294967293u;
				if (this.mLastDragHighlightedWin != null)
				{
					this.mInsertionType = this.mLastDragHighlightedWin.UpdateHighlight(this.mLastDragHighlightedWin.ScreenToWindow(sender.WindowToScreen(eventArgs.MousePosition)), this.mbLastDragCanStack);
					this.mLastDragHighlightedWin = null;
				}
			}
		}

		/// <summary>
		/// Turns the pointer position and mInsertionType into a destination index. For a drag begun
		/// in the panel, it only records the destination in mDragInfo and leaves the move to the
		/// origin grid's DragEnd. For a drag from outside, it adds the hand-tool objects here and
		/// rebuilds.
		/// </summary>
		private void OnItemGridDragDrop(WindowBase sender, UIDragEventArgs eventArgs)
		{
			if (eventArgs.Data is LiveDragData)
			{
				this.mbDragging = false;
				IInventory inventory = (sender == this.mPrimaryItemGrid.InternalGrid || sender.Parent.Parent.Parent == this.mPrimaryItemGrid.InternalGrid) ? this.mCurrentSimInventory : this.mSecondaryInventory;
				bool handled = false;
				ItemGrid itemGrid = (sender == this.mPrimaryItemGrid.InternalGrid || sender.Parent.Parent.Parent == this.mPrimaryItemGrid.InternalGrid) ? this.mPrimaryItemGrid : this.mSecondaryItemGrid;
				int dropIndex = itemGrid.GetItemIndexAtPosition(itemGrid.ScreenToWindow(sender.WindowToScreen(eventArgs.MousePosition)));
				// After means the slot past the cell, so dropping after cell 4 gives index 5.
				if (this.mInsertionType == InventoryItemWin.InsertionType.After)
				{
					dropIndex++;
				}
				bool mbDragDestinationInsert = this.mInsertionType != InventoryItemWin.InsertionType.None;
				if (this.mDragInfo != null && this.mDragInfo.mDragOriginatingInventory != null)
				{
					this.mDragInfo.mDragDestinationInventory = inventory;
					// Dropping a stack, or the only object of a one-object stack, onto its own
					// cell with Stack would merge it into itself. That case is turned into Before,
					// which re-inserts it at its own index.
					if (this.mDragInfo.mDragOriginatingInventory == this.mDragInfo.mDragDestinationInventory && (this.mDragInfo.mbDragOriginIsStack || this.mDragInfo.mDragOriginStack.Count == 1))
					{
						int originIndex = this.mDragInfo.mDragOriginatingInventory.InventoryItems.IndexOf(this.mDragInfo.mDragOriginStack);
						if (originIndex == dropIndex && this.mInsertionType == InventoryItemWin.InsertionType.Stack)
						{
							this.mInsertionType = InventoryItemWin.InsertionType.Before;
						}
					}
					this.mDragInfo.mDragDestinationIndex = dropIndex;
					this.mDragInfo.mbDragDestinationInsert = mbDragDestinationInsert;
					handled = true;
				}
				else
				{
					// The destination's change event is unhooked during the add, so the explicit
					// rebuild below is the one that shows the result.
					this.UnregisterInventoryEvents(inventory);
					if (mbDragDestinationInsert)
					{
						eventArgs.Result = inventory.TryInsertNewStackAt(this.mLiveDragHelper.DraggedObjects, dropIndex, this.mInsertionType == InventoryItemWin.InsertionType.Stack);
						this.mLiveDragHelper.PurgeHandToolObjects();
						if (eventArgs.Result)
						{
							Audio.StartSound("ui_object_plop");
						}
					}
					else
					{
						eventArgs.Result = this.mLiveDragHelper.TryAddHandToolObjectsToInventory(inventory);
					}
					this.RegisterInventoryEvents(inventory);
					this.RepopulateInventory(inventory);
					handled = true;
				}
				// Both branches set handled, so Result reports true to the drag source whenever a
				// live drag is dropped here.
				eventArgs.Result = handled;
			}
		}

		/// <summary>
		/// Removes the object recorded as the top of the drag from its origin. If the hand tool is
		/// then empty, the drag info is dropped. Otherwise the first remaining dragged object
		/// becomes the next one to remove, so repeated calls take the dragged objects out one by
		/// one.
		/// </summary>
		public void RemoveTopDraggedObjectFromOriginatingInventory()
		{
			if (this.mDragInfo != null && this.mDragInfo.mDragOriginStack != null && this.mDragInfo.mDragOriginatingInventory != null)
			{
				this.mDragInfo.mDragOriginatingInventory.TryRemoveObjectFromInventory(this.mDragInfo.mDragOriginTopObject);
				if (this.mLiveDragHelper.DraggedObjectsCount == 0)
				{
					this.mDragInfo = null;
					return;
				}
				this.mDragInfo.mDragOriginTopObject = this.mLiveDragHelper.DraggedObjects[0];
			}
		}

		/// <summary>
		/// Moves the first count dragged objects from the origin to the destination recorded in
		/// mDragInfo. Objects are removed one at a time, stopping at the first failure. For count 2
		/// from a stack of 5, dragged objects 0 and 1 are removed and three stay in the origin.
		/// </summary>
		private void DoPartialDrop(int count, IInventory inventory, ItemGrid grid)
		{
			int objectIndex = 0;
			bool succeeded = true;
			List<ObjectGuid> movedObjects = new List<ObjectGuid>();
			while (objectIndex < count && succeeded)
			{
				succeeded &= this.mDragInfo.mDragOriginatingInventory.TryRemoveObjectFromInventory(this.mLiveDragHelper.DraggedObjects[objectIndex]);
				if (succeeded)
				{
					movedObjects.Add(this.mLiveDragHelper.DraggedObjects[objectIndex]);
				}
				objectIndex++;
			}
			if (succeeded)
			{
				// Insert mode makes one new stack of the moved objects at the destination index,
				// or merges them into the stack there when mInsertionType is Stack.
				if (this.mDragInfo.mbDragDestinationInsert)
				{
					if (movedObjects.Count > 0)
					{
						succeeded &= this.mDragInfo.mDragDestinationInventory.TryInsertNewStackAt(movedObjects, this.mDragInfo.mDragDestinationIndex, this.mInsertionType == InventoryItemWin.InsertionType.Stack);
						if (succeeded)
						{
							Audio.StartSound("ui_object_plop");
						}
					}
				}
				else
				{
					// Add mode drops from the list any object already in the destination, with one
					// hand-tool detach for each. At the first object not yet there, the whole
					// remaining list is added as a new stack if it fits; otherwise the move fails.
					while (movedObjects.Count > 0 && succeeded)
					{
						if (this.mDragInfo.mDragDestinationInventory.Contains(movedObjects[0]))
						{
							movedObjects.RemoveAt(0);
							World.HandToolDetach();
						}
						else
						{
							if (this.mDragInfo.mDragDestinationInventory.CanAddNewStackToInventory(movedObjects))
							{
								Audio.StartSound("ui_object_plop");
								this.mDragInfo.mDragDestinationInventory.TryAddNewStackToInventory(movedObjects);
								break;
							}
							succeeded = false;
						}
					}
				}
				this.mLiveDragHelper.PurgeHandToolObjects();
			}
			// The caller unhooked this inventory's change event before branching here. It is
			// therefore hooked back on every path, followed by a rebuild and the end of the drag.
			this.RegisterInventoryEvents(inventory);
			if (succeeded && this.mDragInfo != null && this.mDragInfo.mDragOriginWin != null)
			{
				grid.Items.FindIndex((ItemGridCellItem item) => item.mWin == this.mDragInfo.mDragOriginWin);
			}
			this.RepopulateInventory(inventory);
			this.mDragInfo = null;
		}

		/// <summary>
		/// Runs as a simulator one-shot after a shift-drop of a whole stack, with the origin grid
		/// as its argument. It asks how many objects to move, then moves the whole stack or calls
		/// DoPartialDrop. OnItemGridDragEnd left the origin inventory's change event unhooked, so
		/// every path here hooks it back.
		/// </summary>
		private void ShiftDragHelper(object InObject)
		{
			WindowBase windowBase = InObject as WindowBase;
			if (windowBase != null)
			{
				string countText = StringInputDialog.Show("", Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/InventoryPanel/Drag:HowMany", new object[0]), "0", true);
				int requestedCount = 0;
				IInventory inventory = (windowBase == this.mPrimaryItemGrid.InternalGrid) ? this.mCurrentSimInventory : this.mSecondaryInventory;
				ItemGrid itemGrid = (windowBase == this.mPrimaryItemGrid.InternalGrid) ? this.mPrimaryItemGrid : this.mSecondaryItemGrid;
				int maxInsertCount = this.mDragInfo.mDragDestinationInventory.MaxInsertNewStackAt(this.mLiveDragHelper.DraggedObjects, this.mDragInfo.mDragDestinationIndex, this.mInsertionType == InventoryItemWin.InsertionType.Stack);
				// An empty or non-numeric answer, an answer of 0, or a destination that takes
				// nothing ends the drag. The hand tool is emptied and the origin rebuilt, so
				// nothing moves.
				if (string.IsNullOrEmpty(countText) || !int.TryParse(countText, out requestedCount) || maxInsertCount == 0 || requestedCount == 0)
				{
					this.mLiveDragHelper.PurgeHandToolObjects();
					this.RegisterInventoryEvents(inventory);
					this.RepopulateInventory(inventory);
					this.mDragInfo = null;
					this.mLiveDragHelper.ShiftedDrop = false;
					return;
				}
				// The request is capped by what the destination can take: asking for 8 with a
				// maximum of 5 moves 5. A negative maximum leaves the request as entered.
				if (maxInsertCount >= 0 && maxInsertCount < requestedCount)
				{
					requestedCount = maxInsertCount;
				}
				int originIndex = this.mDragInfo.mDragOriginatingInventory.InventoryItems.IndexOf(this.mDragInfo.mDragOriginStack);
				int count = this.mDragInfo.mDragOriginatingInventory.InventoryItems.Count;
				bool succeeded = true;
				// A request for the whole stack or more takes the same path as a plain stack drop.
				if (requestedCount >= this.mDragInfo.mDragOriginStack.Count)
				{
					succeeded &= this.mDragInfo.mDragOriginatingInventory.TryRemoveStackFromInventory(this.mDragInfo.mDragOriginStack);
					// Removing a row before the destination in the same inventory shifts later
					// rows up, so the destination index drops by the number of rows that vanished.
					// With origin 2, destination 6 and ten rows becoming nine, the destination
					// becomes 5.
					if (succeeded && this.mDragInfo.mDragDestinationInventory == this.mDragInfo.mDragOriginatingInventory && this.mDragInfo.mbDragDestinationInsert && originIndex < this.mDragInfo.mDragDestinationIndex)
					{
						this.mDragInfo.mDragDestinationIndex -= count - this.mDragInfo.mDragOriginatingInventory.InventoryItems.Count;
					}
					if (this.mDragInfo.mbDragDestinationInsert)
					{
						succeeded &= this.mDragInfo.mDragDestinationInventory.TryInsertNewStackAt(this.mLiveDragHelper.DraggedObjects, this.mDragInfo.mDragDestinationIndex, this.mInsertionType == InventoryItemWin.InsertionType.Stack);
						this.mLiveDragHelper.PurgeHandToolObjects();
						if (succeeded)
						{
							Audio.StartSound("ui_object_plop");
						}
					}
					else
					{
						succeeded &= this.mLiveDragHelper.TryAddHandToolObjectsToInventory(this.mDragInfo.mDragDestinationInventory);
					}
					this.RegisterInventoryEvents(inventory);
					if (succeeded && this.mDragInfo != null && this.mDragInfo.mDragOriginWin != null)
					{
						itemGrid.Items.FindIndex((ItemGridCellItem item) => item.mWin == this.mDragInfo.mDragOriginWin);
					}
					this.RepopulateInventory(inventory);
					this.mDragInfo = null;
				}
				else
				{
					this.DoPartialDrop(requestedCount, inventory, itemGrid);
				}
				// ShiftedDrop was set when the shift-drop was deferred. It is cleared here once
				// the move is finished.
				this.mLiveDragHelper.ShiftedDrop = false;
			}
		}

		/// <summary>
		/// Runs on the grid where the drag started, which is always an InternalGrid: item drags
		/// start on the sender grid, and grab-all drags start on the cell's grandparent, which is
		/// checked to be a grid. For an accepted drop it performs the recorded move; for a rejected
		/// one it returns the objects and animates them back.
		/// </summary>
		private void OnItemGridDragEnd(WindowBase sender, UIDragEventArgs eventArgs)
		{
			if (eventArgs.Data is LiveDragData)
			{
				this.mbDragging = false;
				IInventory inventory;
				ItemGrid itemGrid;
				if (sender == this.mPrimaryItemGrid.InternalGrid)
				{
					inventory = this.mCurrentSimInventory;
					itemGrid = this.mPrimaryItemGrid;
				}
				else
				{
					inventory = this.mSecondaryInventory;
					itemGrid = this.mSecondaryItemGrid;
				}
				int originCellIndex = -1;
				bool succeeded = true;
				// The origin's change event stays unhooked through both the removal and the
				// insertion, so the single rebuild at the end reflects both.
				if (eventArgs.Result)
				{
					this.UnregisterInventoryEvents(inventory);
					this.SetInventoryInUseForLiveDraggedObjects(false);
					if (this.mDragInfo != null)
					{
						if (this.mDragInfo.mDragOriginStack != null && this.mDragInfo.mDragOriginatingInventory != null)
						{
							int originIndex = this.mDragInfo.mDragOriginatingInventory.InventoryItems.IndexOf(this.mDragInfo.mDragOriginStack);
							int count = this.mDragInfo.mDragOriginatingInventory.InventoryItems.Count;
							if (this.mDragInfo.mbDragOriginIsStack && this.mDragInfo.mDragDestinationInventory != null)
							{
								// Shift on a stack drop defers to ShiftDragHelper on the
								// simulator, which prompts for a count. Returning here leaves the
								// change event unhooked for that helper to restore.
								if ((eventArgs.Modifiers & Modifiers.kModifierMaskShift) == Modifiers.kModifierMaskShift)
								{
									this.mLiveDragHelper.ShiftedDrop = true;
									World.HandToolDetach();
									Simulator.AddObject(new OneShotFunctionWithParams(new FunctionWithParam(this.ShiftDragHelper), sender));
									return;
								}
								// When the destination can take only part of the stack, for
								// example 3 of 5, just that many objects move and the rest stay.
								int maxInsertCount = this.mDragInfo.mDragDestinationInventory.MaxInsertNewStackAt(this.mLiveDragHelper.DraggedObjects, this.mDragInfo.mDragDestinationIndex, this.mInsertionType == InventoryItemWin.InsertionType.Stack);
								if (maxInsertCount > 0 && maxInsertCount < this.mDragInfo.mDragOriginStack.Count)
								{
									this.DoPartialDrop(maxInsertCount, inventory, itemGrid);
									return;
								}
								succeeded &= this.mDragInfo.mDragOriginatingInventory.TryRemoveStackFromInventory(this.mDragInfo.mDragOriginStack);
							}
							else
							{
								// A single-object drag removes the recorded top object. With no
								// destination and objects still in hand, the next dragged object
								// becomes the one to remove later.
								succeeded &= this.mDragInfo.mDragOriginatingInventory.TryRemoveObjectFromInventory(this.mDragInfo.mDragOriginTopObject);
								if (succeeded && this.mLiveDragHelper.DraggedObjects.Count > 0 && this.mDragInfo.mDragDestinationInventory == null)
								{
									this.mDragInfo.mDragOriginTopObject = this.mLiveDragHelper.DraggedObjects[0];
								}
							}
							// Same index correction as in ShiftDragHelper, for a move to a later
							// row in the same inventory.
							if (succeeded && this.mDragInfo.mDragDestinationInventory == this.mDragInfo.mDragOriginatingInventory && this.mDragInfo.mbDragDestinationInsert && originIndex < this.mDragInfo.mDragDestinationIndex)
							{
								this.mDragInfo.mDragDestinationIndex -= count - this.mDragInfo.mDragOriginatingInventory.InventoryItems.Count;
							}
						}
						// A null destination means the drop was not on a grid of this panel, for
						// example on the sell area, so nothing is inserted here.
						if (this.mDragInfo != null && this.mDragInfo.mDragDestinationInventory != null)
						{
							if (this.mDragInfo.mbDragDestinationInsert)
							{
								succeeded &= this.mDragInfo.mDragDestinationInventory.TryInsertNewStackAt(this.mLiveDragHelper.DraggedObjects, this.mDragInfo.mDragDestinationIndex, this.mInsertionType == InventoryItemWin.InsertionType.Stack);
								this.mLiveDragHelper.PurgeHandToolObjects();
								if (succeeded)
								{
									Audio.StartSound("ui_object_plop");
								}
							}
							else
							{
								succeeded &= this.mLiveDragHelper.TryAddHandToolObjectsToInventory(this.mDragInfo.mDragDestinationInventory);
							}
						}
					}
					this.RegisterInventoryEvents(inventory);
					if (succeeded)
					{
						if (this.mDragInfo != null && this.mDragInfo.mDragOriginWin != null)
						{
							// The origin cell's index is taken from the grid before the rebuild.
							// After the rebuild, the cell at that index is restyled as the drag
							// origin further down.
							originCellIndex = itemGrid.Items.FindIndex((ItemGridCellItem item) => item.mWin == this.mDragInfo.mDragOriginWin);
						}
						this.RepopulateInventory(inventory);
					}
				}
				else
				{
					// A rejected drop clears the in-use mark and empties the hand tool. When the
					// origin stack still has objects, it plays the return animation from the drop
					// point to the origin cell, or to the recorded screen position if the cell has
					// no parent.
					this.UnregisterInventoryEvents(inventory);
					this.SetInventoryInUseForLiveDraggedObjects(false);
					this.RegisterInventoryEvents(inventory);
					this.mLiveDragHelper.PurgeHandToolObjects();
					if (this.mDragInfo != null && this.mDragInfo.mDragOriginWin != null)
					{
						originCellIndex = itemGrid.Items.FindIndex((ItemGridCellItem item) => item.mWin == this.mDragInfo.mDragOriginWin);
						if (this.mDragInfo.mDragOriginStack.Count > 0)
						{
							WindowBase parent = this.mDragInfo.mDragOriginWin.Parent;
							if (parent != null)
							{
								this.ZoopBack(this.mDragInfo.mDragOriginStack.TopObject, sender.WindowToScreen(eventArgs.MousePosition), parent.WindowToScreen(this.mDragInfo.mDragOriginWin.Position), inventory);
							}
							else
							{
								this.ZoopBack(this.mDragInfo.mDragOriginStack.TopObject, sender.WindowToScreen(eventArgs.MousePosition), this.mDragInfo.mDragOriginPosition, inventory);
							}
						}
					}
				}
				// An empty hand ends the drag. Otherwise the origin cell keeps its dragged look
				// and shows what stays behind: a stack of 5 with 2 objects in hand previews 3.
				if (this.mLiveDragHelper.DraggedObjectsCount == 0)
				{
					this.mDragInfo = null;
					return;
				}
				if (this.mDragInfo != null && this.mDragInfo.mDragOriginWin != null && originCellIndex != -1)
				{
					InventoryItemWin inventoryItemWin = itemGrid.Items[originCellIndex].mWin as InventoryItemWin;
					if (inventoryItemWin != null)
					{
						this.mDragInfo.mDragOriginWin = inventoryItemWin;
						this.mDragInfo.mDragOriginWin.ItemDrawState = 1u;
						this.mDragInfo.mDragOriginWin.GrabAllHandleWin.DrawState = 1u;
						this.mDragInfo.mDragOriginWin.PreviewStackItemCount = this.mDragInfo.mDragOriginStack.Count - this.mLiveDragHelper.DraggedObjectsCount;
					}
				}
			}
		}

		/// <summary>
		/// Records a press on a free cell, setting the value-1 and value-2 ItemDrawState bits, and
		/// stores its screen position. The sound and the mouse capture happen even on empty space,
		/// so the later move and release reach this grid.
		/// </summary>
		private void OnItemGridMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
			{
				ItemGrid itemGrid = (sender == this.mPrimaryItemGrid.InternalGrid) ? this.mPrimaryItemGrid : this.mSecondaryItemGrid;
				ItemGridCellItem itemGridCellItem = default(ItemGridCellItem);
				if (itemGrid.GetItemAtPosition(eventArgs.MousePosition, ref itemGridCellItem))
				{
					this.mClickedItemWin = (itemGridCellItem.mWin as InventoryItemWin);
					if (this.mClickedItemWin != null && !this.mClickedItemWin.InUse)
					{
						this.mClickedItemWin.ItemDrawState |= 3u;
						this.mMouseClickPos = sender.WindowToScreen(eventArgs.MousePosition);
					}
				}
				Audio.StartSound("ui_tertiary_button");
				UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
			}
		}

		/// <summary>
		/// Does two jobs: hover feedback while no press or drag is active, and turning a press into
		/// a single-object drag once the pointer has moved far enough.
		/// </summary>
		private void OnItemGridMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (this.mClickedItemWin == null && !this.mbDragging)
			{
				ItemGrid itemGrid = (sender == this.mPrimaryItemGrid.InternalGrid) ? this.mPrimaryItemGrid : this.mSecondaryItemGrid;
				ItemGridCellItem itemGridCellItem = default(ItemGridCellItem);
				if (itemGrid.GetItemAtPosition(eventArgs.MousePosition, ref itemGridCellItem))
				{
					InventoryItemWin inventoryItemWin = itemGridCellItem.mWin as InventoryItemWin;
					if (inventoryItemWin != this.mLastHighlightedItemWin)
					{
						if (this.mLastHighlightedItemWin != null)
						{
							UIManager.SetOverrideCursor(0u);
							this.mLastHighlightedItemWin.ItemDrawState &= 4294967293u;
						}
						this.mLastHighlightedItemWin = inventoryItemWin;
						if (this.mLastHighlightedItemWin != null)
						{
							IInventoryItemStack inventoryItemStack = this.mLastHighlightedItemWin.Tag as IInventoryItemStack;
							if (inventoryItemStack != null)
							{
								ObjectGuid topObject = inventoryItemStack.TopObject;
								if (topObject != ObjectGuid.InvalidObjectGuid)
								{
									// The cursor reflects whether the top object can be picked up
									// (it must not be in use and map view must be off) and whether
									// it has interactions. With neither, no new cursor is set.
									bool canPickUp = Responder.Instance.LiveDragHelperModel.HandToolCanPickupObject(topObject, false) && !this.mLastHighlightedItemWin.InUse && !CameraController.IsMapViewModeEnabled();
									bool hasInteractions = this.mLastHighlightedItemWin.HasInteractions(inventoryItemStack.Count > 1);
									if (canPickUp && hasInteractions)
									{
										UIManager.SetOverrideCursor(106160389u);
									}
									else if (canPickUp)
									{
										UIManager.SetOverrideCursor(95342849u);
									}
									else if (hasInteractions)
									{
										UIManager.SetOverrideCursor(106160384u);
									}
								}
							}
							this.mLastHighlightedItemWin.ItemDrawState |= 2u;
						}
					}
				}
				else if (this.mLastHighlightedItemWin != null)
				{
					UIManager.SetOverrideCursor(0u);
					this.mLastHighlightedItemWin.ItemDrawState &= 4294967293u;
					this.mLastHighlightedItemWin = null;
				}
			}
			// A drag starts once the squared distance from the press exceeds
			// UIManager.kMouseDragDistanceSquared, and only while nothing is already in the hand.
			if (this.mMouseClickPos != this.kInvalidMousePos && this.mClickedItemWin != null && this.mLiveDragHelper.DraggedObjectsCount == 0 && (sender.WindowToScreen(eventArgs.MousePosition) - this.mMouseClickPos).LengthSqr() > UIManager.kMouseDragDistanceSquared)
			{
				IInventory inventory = null;
				if (sender == this.mPrimaryItemGrid.InternalGrid)
				{
					inventory = this.mCurrentSimInventory;
				}
				else if (sender == this.mSecondaryItemGrid.InternalGrid)
				{
					inventory = this.mSecondaryInventory;
				}
				if (inventory == null)
				{
					return;
				}
				// Only the stack's top object is attached, so this path always makes a
				// single-object drag with mbDragOriginIsStack false.
				IInventoryItemStack clickedStack = this.mClickedItemWin.Tag as IInventoryItemStack;
				if (clickedStack != null)
				{
					UserToolUtils.OnClose();
					ObjectGuid clickedTopObject = clickedStack.TopObject;
					if (!this.mClickedItemWin.InUse && inventory.Contains(clickedTopObject) && this.mLiveDragHelper.TryAttachToHandTool(clickedTopObject, false))
					{
						this.mDragInfo = new InventoryPanel.InventoryDragInfo();
						this.mDragInfo.mDragOriginatingInventory = inventory;
						this.mDragInfo.mbDragOriginIsStack = false;
						this.mDragInfo.mDragOriginTopObject = clickedTopObject;
						this.mDragInfo.mDragOriginStack = clickedStack;
						this.mDragInfo.mDragOriginWin = this.mClickedItemWin;
						this.mDragInfo.mDragOriginPosition = this.mClickedItemWin.Parent.WindowToScreen(this.mClickedItemWin.Position);
						UIManager.ReleaseCapture(InputContext.kICMouse, sender);
						if (this.mLastHighlightedItemWin != null)
						{
							this.mLastHighlightedItemWin.ItemDrawState = 0u;
							this.mLastHighlightedItemWin = null;
						}
						this.mClickedItemWin.ItemDrawState = 1u;
						this.mClickedItemWin.GrabAllHandleWin.DrawState = 1u;
						this.mClickedItemWin.PreviewStackItemCount -= this.mLiveDragHelper.DraggedObjectsCount;
						this.ClearClickEvent();
						// The in-use mark is set while the change event is unhooked, so any change
						// it raises does not schedule a rebuild that would replace the cells
						// during the drag.
						this.UnregisterInventoryEvents(inventory);
						this.SetInventoryInUseForLiveDraggedObjects(true);
						this.RegisterInventoryEvents(inventory);
						this.mLiveDragHelper.StartLiveDrag(sender, new LiveDragData(this.mDragInfo));
					}
				}
			}
		}

		/// <summary>
		/// A left release without a drag opens the object's interactions through
		/// PickObjectFromInventory. This happens when the cell has interactions, or for any free
		/// cell in the secondary grid. The mask 4294967292 clears the two bits set on press.
		/// </summary>
		private void OnItemGridMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			PieMenu.Hide();
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
			{
				if (this.mClickedItemWin != null && !this.mClickedItemWin.InUse)
				{
					this.mClickedItemWin.ItemDrawState &= 4294967292u;
				}
				if (this.mLiveDragHelper.DraggedObjectsCount == 0)
				{
					ItemGrid itemGrid = (sender == this.mPrimaryItemGrid.InternalGrid) ? this.mPrimaryItemGrid : this.mSecondaryItemGrid;
					ItemGridCellItem itemGridCellItem = default(ItemGridCellItem);
					if (itemGrid.GetItemAtPosition(eventArgs.MousePosition, ref itemGridCellItem))
					{
						IInventoryItemStack inventoryItemStack = itemGridCellItem.mTag as IInventoryItemStack;
						InventoryItemWin inventoryItemWin = itemGridCellItem.mWin as InventoryItemWin;
						if (inventoryItemStack != null && inventoryItemWin != null)
						{
							ObjectGuid topObject = inventoryItemStack.TopObject;
							if (topObject != ObjectGuid.InvalidObjectGuid && (inventoryItemWin.HasInteractions(inventoryItemStack.Count > 1) || (sender == this.mSecondaryItemGrid.InternalGrid && !inventoryItemWin.InUse)))
							{
								this.mHudModel.PickObjectFromInventory(eventArgs, topObject, inventoryItemStack.Count > 1);
								eventArgs.Handled = true;
							}
						}
					}
				}
				UIManager.ReleaseCapture(InputContext.kICMouse, sender);
				this.ClearClickEvent();
			}
		}

		/// <summary>
		/// Losing focus outside a drag removes the hover highlight and resets the cursor.
		/// </summary>
		private void OnItemGridFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			if (!this.mbDragging && this.mLastHighlightedItemWin != null)
			{
				UIManager.SetOverrideCursor(0u);
				this.mLastHighlightedItemWin.ItemDrawState &= 4294967293u;
				this.mLastHighlightedItemWin = null;
			}
		}

		/// <summary>
		/// A press on a grab-all handle records the handle as mExpandButtonHeld and its cell as
		/// mClickedItemWin. The owner-changed handlers use mExpandButtonHeld to release the
		/// capture.
		/// </summary>
		private void OnGrabAllHandleWinMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
			{
				sender.DrawState |= 3u;
				this.mMouseClickPos = sender.WindowToScreen(eventArgs.MousePosition);
				this.mClickedItemWin = (sender.Parent as InventoryItemWin);
				this.mExpandButtonHeld = sender;
				Audio.StartSound("ui_tertiary_button");
				UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
			}
		}

		/// <summary>
		/// Once past the drag distance, the whole stack is attached to the hand tool and a stack
		/// drag starts from the cell's grid, with mbDragOriginIsStack true. If attaching fails, the
		/// press is cancelled.
		/// </summary>
		private void OnGrabAllHandleWinMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (this.mMouseClickPos != this.kInvalidMousePos && this.mClickedItemWin != null && this.mLiveDragHelper.DraggedObjectsCount == 0 && (sender.WindowToScreen(eventArgs.MousePosition) - this.mMouseClickPos).LengthSqr() > UIManager.kMouseDragDistanceSquared)
			{
				IInventory inventory = null;
				if (this.mClickedItemWin.Parent.Parent == this.mPrimaryItemGrid.InternalGrid)
				{
					inventory = this.mCurrentSimInventory;
				}
				else if (this.mClickedItemWin.Parent.Parent == this.mSecondaryItemGrid.InternalGrid)
				{
					inventory = this.mSecondaryInventory;
				}
				if (inventory == null)
				{
					return;
				}
				IInventoryItemStack inventoryItemStack = this.mClickedItemWin.Tag as IInventoryItemStack;
				if (inventoryItemStack != null)
				{
					UserToolUtils.OnClose();
					ObjectGuid topObject = inventoryItemStack.TopObject;
					if (!this.mClickedItemWin.InUse && inventory.Contains(topObject) && this.mLiveDragHelper.TryAttachToHandTool(inventoryItemStack.StackObjects))
					{
						this.mDragInfo = new InventoryPanel.InventoryDragInfo();
						this.mDragInfo.mDragOriginatingInventory = inventory;
						this.mDragInfo.mDragOriginTopObject = topObject;
						this.mDragInfo.mbDragOriginIsStack = true;
						this.mDragInfo.mDragOriginStack = inventoryItemStack;
						this.mDragInfo.mDragOriginWin = this.mClickedItemWin;
						this.mDragInfo.mDragOriginPosition = this.mClickedItemWin.Parent.WindowToScreen(this.mClickedItemWin.Position);
						if (this.mLastHighlightedItemWin != null)
						{
							this.mLastHighlightedItemWin.ItemDrawState = 0u;
							this.mLastHighlightedItemWin = null;
						}
						this.mClickedItemWin.ItemDrawState = 1u;
						this.mClickedItemWin.GrabAllHandleWin.DrawState = 1u;
						this.mClickedItemWin.PreviewStackItemCount -= this.mLiveDragHelper.DraggedObjectsCount;
						UIManager.ReleaseCapture(InputContext.kICMouse, sender);
						this.mLiveDragHelper.StartLiveDrag(this.mClickedItemWin.Parent.Parent, new LiveDragData(this.mDragInfo));
						this.ClearClickEvent();
						return;
					}
					sender.DrawState &= 4294967292u;
					UIManager.ReleaseCapture(InputContext.kICMouse, sender);
					this.ClearClickEvent();
				}
			}
		}

		/// <summary>
		/// A release without a drag, on a stack of two or more, opens that stack in the expanded
		/// view. The handle's look and the capture are reset either way, unless the cell is in
		/// neither grid.
		/// </summary>
		private void OnGrabAllHandleWinMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
			{
				IInventoryItemStack inventoryItemStack = this.mClickedItemWin.Tag as IInventoryItemStack;
				if (inventoryItemStack != null && inventoryItemStack.Count > 1)
				{
					IInventory inventory = null;
					if (this.mClickedItemWin.Parent.Parent == this.mPrimaryItemGrid.InternalGrid)
					{
						inventory = this.mCurrentSimInventory;
					}
					else if (this.mClickedItemWin.Parent.Parent == this.mSecondaryItemGrid.InternalGrid)
					{
						inventory = this.mSecondaryInventory;
					}
					if (inventory == null)
					{
						return;
					}
					this.ExpandStack(inventoryItemStack, inventory);
				}
				sender.DrawState &= 4294967292u;
				UIManager.ReleaseCapture(InputContext.kICMouse, sender);
				this.ClearClickEvent();
			}
		}

		/// <summary>
		/// Hovering a handle outside a drag sets its hover bit. For a non-empty stack it also sets
		/// a cursor that depends on map view mode.
		/// </summary>
		private void OnGrabAllHandleFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			if (!this.mbDragging)
			{
				IInventoryItemStack inventoryItemStack = sender.Parent.Tag as IInventoryItemStack;
				if (inventoryItemStack != null && inventoryItemStack.Count > 0)
				{
					if (!CameraController.IsMapViewModeEnabled())
					{
						UIManager.SetOverrideCursor(106160389u);
					}
					else
					{
						UIManager.SetOverrideCursor(106160384u);
					}
				}
				sender.DrawState |= 2u;
			}
		}

		private void OnGrabAllHandleFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			if (!this.mbDragging)
			{
				UIManager.SetOverrideCursor(0u);
				sender.DrawState &= 4294967293u;
			}
		}

		/// <summary>
		/// Fires for every live drag, including ones started outside this panel. If the dragged
		/// objects can be sold, the sell area shows the price and clears the value-1 bit of its
		/// idle look. mbDragging is set in all cases.
		/// </summary>
		private void OnLiveDragStarted()
		{
			List<ObjectGuid> draggedObjects = this.mLiveDragHelper.DraggedObjects;
			int sellValue;
			if (draggedObjects.Count > 0 && this.mHudModel.CanSellObjs(draggedObjects, out sellValue))
			{
				this.mPrimarySellText.Caption = UIUtils.FormatMoney(sellValue);
				this.mPrimaryDragToSellWin.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/InventoryPanel:DragAreaActive", new object[]
				{
					UIUtils.FormatMoney(sellValue)
				});
				this.mPrimaryDragToSellWin.DrawState &= 4294967294u;
				this.mPrimaryDragToSellWin.ShadeColor = new Color(4294967295u);
			}
			this.mbDragging = true;
		}

		/// <summary>
		/// With objects still in hand, only the price is refreshed. With an empty hand, the sell
		/// area returns to its idle look, every grid background highlight is cleared, the last drag
		/// highlight gets a final update and mbDragging is reset.
		/// </summary>
		private void OnLiveDragEnded()
		{
			if (this.mLiveDragHelper.DraggedObjectsCount > 0)
			{
				List<ObjectGuid> draggedObjects = this.mLiveDragHelper.DraggedObjects;
				int sellValue;
				if (draggedObjects.Count > 0 && this.mHudModel.CanSellObjs(draggedObjects, out sellValue))
				{
					this.mPrimarySellText.Caption = UIUtils.FormatMoney(sellValue);
					this.mPrimaryDragToSellWin.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/InventoryPanel:DragAreaActive", new object[]
					{
						UIUtils.FormatMoney(sellValue)
					});
					return;
				}
			}
			else
			{
				this.mPrimarySellText.Caption = string.Empty;
				this.mPrimaryDragToSellWin.DrawState = 1u;
				this.mPrimaryDragToSellWin.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/InventoryPanel:DragArea", null);
				this.mPrimaryDragToSellWin.ShadeColor = new Color(2164260863u);
				this.mPrimaryGridBG.DrawState &= 4294967293u;
				this.mSecondaryGridBG.DrawState &= 4294967293u;
				this.mExpandedGridBG.DrawState &= 4294967293u;
				if (this.mLastDragHighlightedWin != null)
				{
					if (this.mLastDragHighlightedWin.Parent != null)
					{
						this.mLastDragHighlightedWin.UpdateHighlight(this.mLastDragHighlightedWin.ScreenToWindow(Vector2.Zero), this.mbLastDragCanStack);
					}
					this.mLastDragHighlightedWin = null;
				}
				this.mbDragging = false;
			}
		}

		/// <summary>
		/// mDragOriginObject is set only by expanded-grid drags, which mark just that object. Drags
		/// from the primary and secondary grids mark the whole origin stack by StackId, even when a
		/// single object is dragged.
		/// </summary>
		internal void SetInventoryInUseForLiveDraggedObjects(bool inUse)
		{
			if (this.mDragInfo != null && this.mDragInfo.mDragOriginatingInventory != null)
			{
				if (this.mDragInfo.mDragOriginObject != ObjectGuid.InvalidObjectGuid)
				{
					this.mDragInfo.mDragOriginatingInventory.SetItemInUse(this.mDragInfo.mDragOriginObject, inUse);
					return;
				}
				this.mDragInfo.mDragOriginatingInventory.SetStackInUse(this.mDragInfo.mDragOriginStack.StackId, inUse);
			}
		}

		/// <summary>
		/// Leaving the Inventory info state closes the secondary inventory.
		/// </summary>
		private void OnCarryingStateChanged(InfoState state)
		{
			if (state != InfoState.Inventory)
			{
				this.mHudModel.CloseSecondaryInventory();
			}
		}

		/// <summary>
		/// Becoming visible runs OnTick at once, because the dirty setters do not hook Tick while
		/// the panel is hidden. It then refreshes the visibility of the three buttons.
		/// </summary>
		private void OnVisibilityChange(WindowBase sender, UIVisibilityChangeEventArgs eventArgs)
		{
			if (eventArgs.Visible)
			{
				this.OnTick(null, null);
				this.UpdateCellPhoneButtonVisibility();
				this.UpdateCollectionJournalVisibility();
				this.UpdateTimeAlmanacVisibility();
			}
		}

		/// <summary>
		/// Age changes of sims other than the current one are ignored.
		/// </summary>
		private void OnSimAgeChanged(ObjectGuid objGuid)
		{
			SimInfo currentSimInfo = this.mHudModel.GetCurrentSimInfo();
			if (currentSimInfo != null && currentSimInfo.mGuid == objGuid)
			{
				this.UpdateCellPhoneButtonVisibility();
				this.UpdateCollectionJournalVisibility();
				this.UpdateTimeAlmanacVisibility();
			}
		}

		/// <summary>
		/// Populate callback for the expanded grid, called with one ExpandedStackItem at a time. It
		/// adds a one-object cell whose Tag is the object's ObjectGuid, which the expanded-grid
		/// handlers cast back. It returns false for a null entry or an invalid guid. It adds to
		/// mExpandedItemGrid itself rather than using the grid argument.
		/// </summary>
		private bool PopulateStack(ItemGrid grid, object current, ResourceKey itemKey, object context)
		{
			if (current == null)
			{
				return false;
			}
			ExpandedStackItem expandedStackItem = (ExpandedStackItem)current;
			if (expandedStackItem.Guid != ObjectGuid.InvalidObjectGuid)
			{
				InventoryItemWin inventoryItemWin = InventoryItemWin.MakeEmptySlot();
				inventoryItemWin.Thumbnail = expandedStackItem.Guid;
				inventoryItemWin.StackItemCount = 1;
				inventoryItemWin.Tag = expandedStackItem.Guid;
				inventoryItemWin.InUse = expandedStackItem.InUse;
				inventoryItemWin.ObjectToCheckForInteractions = expandedStackItem.Guid;
				this.mExpandedItemGrid.AddItem(new ItemGridCellItem(inventoryItemWin, expandedStackItem.Guid));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Opens the expanded view for a stack that is still in owner and holds more than one
		/// object. Any other call, including ExpandStack(null, null), closes the view. Re-expanding
		/// the same stack keeps its first visible object selected.
		/// </summary>
		private void ExpandStack(IInventoryItemStack stack, IInventory owner)
		{
			if (stack != null && owner != null && owner.InventoryItems.Contains(stack) && stack.Count > 1)
			{
				int index = -1;
				if (this.mCurrentExpandedStack == stack && this.mCurrentExpandedStackOwnerInventory == owner)
				{
					index = this.mExpandedItemGrid.GetFirstVisibleItem();
				}
				this.mCurrentExpandedStack = stack;
				this.mCurrentExpandedStackOwnerInventory = owner;
				if (this.mCurrentExpandedStack.Capacity > 0)
				{
					this.mExpandedCapacityText.Caption = this.mCurrentExpandedStack.Count.ToString() + "/" + this.mCurrentExpandedStack.Capacity.ToString();
				}
				else
				{
					this.mExpandedCapacityText.Caption = "";
				}
				this.mExpandedItemGrid.Clear();
				List<ExpandedStackItem> stackItems;
				stack.GetExpandedStackInfo(out stackItems);
				this.mExpandedItemGrid.BeginPopulating(new ItemGridPopulateCallback(this.PopulateStack), stackItems, 10, ResourceKey.kInvalidResourceKey, null);
				if (index >= 0)
				{
					this.mExpandedItemGrid.SelectByComparableTag(stackItems[index].Guid, false);
				}
				// A stack from the active sim's inventory puts the expanded window in the lower
				// slot and moves the secondary window up; any other owner does the opposite.
				bool ownedBySim = owner == this.mCurrentSimInventory;
				this.mExpandedInventoryWin.Position = (ownedBySim ? this.mInventoryPositionBottom : this.mInventoryPositionTop);
				this.mSecondaryInventoryWin.Position = (ownedBySim ? this.mInventoryPositionTop : this.mInventoryPositionBottom);
				this.mExpandedInventoryWin.Visible = true;
				return;
			}
			// Closing always returns the secondary window to the lower slot.
			this.mCurrentExpandedStack = null;
			this.mCurrentExpandedStackOwnerInventory = null;
			this.mExpandedItemGrid.Clear();
			this.mExpandedInventoryWin.Visible = false;
			this.mSecondaryInventoryWin.Position = this.mInventoryPositionBottom;
		}

		private void OnExpandedCloseButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			this.ExpandStack(null, null);
		}

		/// <summary>
		/// Records a press in the same way as the main grids do.
		/// </summary>
		private void OnExpandedItemGridMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
			{
				ItemGridCellItem itemGridCellItem = default(ItemGridCellItem);
				if (this.mExpandedItemGrid.GetItemAtPosition(eventArgs.MousePosition, ref itemGridCellItem))
				{
					this.mClickedItemWin = (itemGridCellItem.mWin as InventoryItemWin);
					if (this.mClickedItemWin != null && !this.mClickedItemWin.InUse)
					{
						this.mClickedItemWin.ItemDrawState |= 3u;
						this.mMouseClickPos = sender.WindowToScreen(eventArgs.MousePosition);
					}
				}
				Audio.StartSound("ui_tertiary_button");
				UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
			}
		}

		/// <summary>
		/// Hover and drag start for the expanded grid. Its cells carry an ObjectGuid Tag, so every
		/// drag from here moves exactly one object out of the expanded stack.
		/// </summary>
		private void OnExpandedItemGridMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (this.mClickedItemWin == null && !this.mbDragging)
			{
				ItemGridCellItem itemGridCellItem = default(ItemGridCellItem);
				if (this.mExpandedItemGrid.GetItemAtPosition(eventArgs.MousePosition, ref itemGridCellItem))
				{
					InventoryItemWin inventoryItemWin = itemGridCellItem.mWin as InventoryItemWin;
					if (inventoryItemWin != this.mLastHighlightedItemWin)
					{
						if (this.mLastHighlightedItemWin != null)
						{
							UIManager.SetOverrideCursor(0u);
							this.mLastHighlightedItemWin.ItemDrawState &= 4294967293u;
						}
						this.mLastHighlightedItemWin = inventoryItemWin;
						if (this.mLastHighlightedItemWin != null)
						{
							ObjectGuid objectGuid = (ObjectGuid)this.mLastHighlightedItemWin.Tag;
							if (objectGuid != ObjectGuid.InvalidObjectGuid)
							{
								bool canPickUp = Responder.Instance.LiveDragHelperModel.HandToolCanPickupObject(objectGuid, false) && !this.mLastHighlightedItemWin.InUse && !CameraController.IsMapViewModeEnabled();
								bool hasInteractions = this.mLastHighlightedItemWin.HasInteractions(false);
								if (canPickUp && hasInteractions)
								{
									UIManager.SetOverrideCursor(106160389u);
								}
								else if (canPickUp)
								{
									UIManager.SetOverrideCursor(95342849u);
								}
								else if (hasInteractions)
								{
									UIManager.SetOverrideCursor(106160384u);
								}
							}
							this.mLastHighlightedItemWin.ItemDrawState |= 2u;
						}
					}
				}
			}
			if (this.mMouseClickPos != this.kInvalidMousePos && this.mClickedItemWin != null && this.mLiveDragHelper.DraggedObjectsCount == 0 && (sender.WindowToScreen(eventArgs.MousePosition) - this.mMouseClickPos).LengthSqr() > UIManager.kMouseDragDistanceSquared && this.mClickedItemWin.Tag is ObjectGuid)
			{
				ObjectGuid clickedObject = (ObjectGuid)this.mClickedItemWin.Tag;
				if (clickedObject != ObjectGuid.InvalidObjectGuid)
				{
					UserToolUtils.OnClose();
					if (!this.mClickedItemWin.InUse && this.mLiveDragHelper.TryAttachToHandTool(clickedObject, false))
					{
						// mDragOriginObject is set here, so SetInventoryInUseForLiveDraggedObjects
						// marks only this object rather than the whole stack.
						this.mDragInfo = new InventoryPanel.InventoryDragInfo();
						this.mDragInfo.mDragOriginatingInventory = this.mCurrentExpandedStackOwnerInventory;
						this.mDragInfo.mDragOriginTopObject = clickedObject;
						this.mDragInfo.mbDragOriginIsStack = false;
						this.mDragInfo.mDragOriginStack = this.mCurrentExpandedStack;
						this.mDragInfo.mDragOriginWin = this.mClickedItemWin;
						this.mDragInfo.mDragOriginObject = clickedObject;
						UIManager.ReleaseCapture(InputContext.kICMouse, sender);
						if (this.mLastHighlightedItemWin != null)
						{
							this.mLastHighlightedItemWin.ItemDrawState = 0u;
							this.mLastHighlightedItemWin = null;
						}
						this.mClickedItemWin.ItemDrawState = 1u;
						this.mClickedItemWin.GrabAllHandleWin.DrawState = 1u;
						this.mClickedItemWin.PreviewStackItemCount -= this.mLiveDragHelper.DraggedObjectsCount;
						this.ClearClickEvent();
						this.UnregisterInventoryEvents(this.mCurrentExpandedStackOwnerInventory);
						this.SetInventoryInUseForLiveDraggedObjects(true);
						this.RegisterInventoryEvents(this.mCurrentExpandedStackOwnerInventory);
						// The drag starts on the expanded grid, so OnExpandedItemGridDragEnd
						// finishes it.
						this.mLiveDragHelper.StartLiveDrag(this.mExpandedItemGrid.InternalGrid, new LiveDragData(this.mDragInfo));
					}
				}
			}
		}

		/// <summary>
		/// A click without a drag opens the single object's interactions when it has any.
		/// </summary>
		private void OnExpandedItemGridMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			PieMenu.Hide();
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
			{
				if (this.mClickedItemWin != null && !this.mClickedItemWin.InUse)
				{
					this.mClickedItemWin.ItemDrawState &= 4294967292u;
				}
				if (this.mLiveDragHelper.DraggedObjectsCount == 0)
				{
					ItemGridCellItem itemGridCellItem = default(ItemGridCellItem);
					if (this.mExpandedItemGrid.GetItemAtPosition(eventArgs.MousePosition, ref itemGridCellItem) && itemGridCellItem.mTag is ObjectGuid)
					{
						InventoryItemWin inventoryItemWin = itemGridCellItem.mWin as InventoryItemWin;
						ObjectGuid objectGuid = (ObjectGuid)itemGridCellItem.mTag;
						if (objectGuid != ObjectGuid.InvalidObjectGuid && inventoryItemWin != null && inventoryItemWin.HasInteractions(false))
						{
							this.mHudModel.PickObjectFromInventory(eventArgs, objectGuid, false);
							eventArgs.Handled = true;
						}
					}
				}
				UIManager.ReleaseCapture(InputContext.kICMouse, sender);
				this.ClearClickEvent();
			}
		}

		/// <summary>
		/// Accepts a drag only while a stack is expanded and its owner can take the dragged objects
		/// into that stack. The grid background's value-2 bit shows the result.
		/// </summary>
		private void OnExpandedItemGridDragEnter(WindowBase sender, UIDragEventArgs eventArgs)
		{
			if (eventArgs.Data is LiveDragData)
			{
				if (this.mCurrentExpandedStack != null && this.mCurrentExpandedStackOwnerInventory != null)
				{
					if (this.mDragInfo != null && this.mDragInfo.mDragOriginStack != null && this.mDragInfo.mDragOriginStack.Count > 0)
					{
						if (this.mDragInfo.mbDragOriginIsStack)
						{
							eventArgs.Result = this.mCurrentExpandedStackOwnerInventory.CanAddObjectsToStack(this.mDragInfo.mDragOriginStack.StackObjects, this.mCurrentExpandedStack);
						}
						else
						{
							eventArgs.Result = this.mCurrentExpandedStackOwnerInventory.CanAddObjectToStack(this.mDragInfo.mDragOriginStack.TopObject, this.mCurrentExpandedStack);
						}
					}
					else
					{
						eventArgs.Result = this.mCurrentExpandedStackOwnerInventory.CanAddObjectToStack(this.mLiveDragHelper.TopDraggedObject, this.mCurrentExpandedStack);
					}
				}
				if (eventArgs.Result)
				{
					this.mExpandedGridBG.DrawState |= 2u;
					return;
				}
				this.mExpandedGridBG.DrawState &= 4294967293u;
			}
		}

		private void OnExpandedItemGridDragLeave(WindowBase sender, UIDragEventArgs eventArgs)
		{
			if (eventArgs.Data is LiveDragData)
			{
				this.mExpandedGridBG.DrawState &= 4294967293u;
			}
		}

		/// <summary>
		/// A drag from another stack is recorded as a Stack insertion at the expanded stack's row,
		/// so the origin's DragEnd merges it in. A drag from the expanded stack itself is not
		/// handled. A drag from outside the panel is added to the stack here.
		/// </summary>
		private void OnExpandedItemGridDragDrop(WindowBase sender, UIDragEventArgs eventArgs)
		{
			if (eventArgs.Data is LiveDragData)
			{
				this.mbDragging = false;
				bool handled = false;
				if (this.mDragInfo != null && this.mDragInfo.mDragOriginatingInventory != null)
				{
					if (this.mDragInfo.mDragOriginStack != this.mCurrentExpandedStack)
					{
						this.mDragInfo.mDragDestinationInventory = this.mCurrentExpandedStackOwnerInventory;
						this.mDragInfo.mbDragDestinationInsert = true;
						this.mDragInfo.mDragDestinationIndex = this.mCurrentExpandedStackOwnerInventory.InventoryItems.IndexOf(this.mCurrentExpandedStack);
						this.mInsertionType = InventoryItemWin.InsertionType.Stack;
						handled = true;
					}
				}
				else
				{
					this.UnregisterInventoryEvents(this.mCurrentExpandedStackOwnerInventory);
					eventArgs.Result = this.mCurrentExpandedStackOwnerInventory.TryAddObjectsToStack(this.mLiveDragHelper.DraggedObjects, this.mCurrentExpandedStack);
					this.mLiveDragHelper.PurgeHandToolObjects();
					this.RegisterInventoryEvents(this.mCurrentExpandedStackOwnerInventory);
					this.RepopulateInventory(this.mCurrentExpandedStackOwnerInventory);
					handled = true;
				}
				if (handled)
				{
					Audio.StartSound("ui_object_plop");
				}
				eventArgs.Result = handled;
			}
		}

		/// <summary>
		/// Finishes drags that began in the expanded grid: the origin object is removed from the
		/// owner, then inserted or added at the recorded destination. Rebuilding the owner also
		/// refreshes the expanded view through RepopulateInventory. The drag info is cleared on
		/// every path.
		/// </summary>
		private void OnExpandedItemGridDragEnd(WindowBase sender, UIDragEventArgs eventArgs)
		{
			if (eventArgs.Data is LiveDragData)
			{
				this.mbDragging = false;
				bool succeeded = true;
				if (eventArgs.Result)
				{
					this.UnregisterInventoryEvents(this.mCurrentExpandedStackOwnerInventory);
					this.SetInventoryInUseForLiveDraggedObjects(false);
					if (this.mDragInfo != null)
					{
						if (this.mCurrentExpandedStack != null && this.mCurrentExpandedStackOwnerInventory != null && this.mDragInfo.mDragOriginObject != ObjectGuid.InvalidObjectGuid)
						{
							succeeded &= this.mCurrentExpandedStackOwnerInventory.TryRemoveObjectFromInventory(this.mDragInfo.mDragOriginObject);
						}
						if (this.mDragInfo.mDragDestinationInventory != null)
						{
							if (this.mDragInfo.mbDragDestinationInsert)
							{
								succeeded &= this.mDragInfo.mDragDestinationInventory.TryInsertNewStackAt(this.mLiveDragHelper.DraggedObjects, this.mDragInfo.mDragDestinationIndex, this.mInsertionType == InventoryItemWin.InsertionType.Stack);
								this.mLiveDragHelper.PurgeHandToolObjects();
							}
							else
							{
								succeeded &= this.mLiveDragHelper.TryAddHandToolObjectsToInventory(this.mDragInfo.mDragDestinationInventory);
							}
						}
					}
					this.RegisterInventoryEvents(this.mCurrentExpandedStackOwnerInventory);
					if (succeeded)
					{
						this.RepopulateInventory(this.mCurrentExpandedStackOwnerInventory);
					}
				}
				else
				{
					this.UnregisterInventoryEvents(this.mCurrentExpandedStackOwnerInventory);
					this.SetInventoryInUseForLiveDraggedObjects(false);
					this.RegisterInventoryEvents(this.mCurrentExpandedStackOwnerInventory);
					this.mLiveDragHelper.PurgeHandToolObjects();
					// A rejected drop animates the stack's top object back to the cell it came
					// from.
					if (this.mDragInfo != null && this.mDragInfo.mDragOriginWin != null && this.mDragInfo.mDragOriginWin.Parent != null)
					{
						ObjectGuid topObject = this.mDragInfo.mDragOriginStack.TopObject;
						if (topObject != ObjectGuid.InvalidObjectGuid)
						{
							WindowBase parent = this.mDragInfo.mDragOriginWin.Parent;
							if (parent != null)
							{
								this.ZoopBack(topObject, sender.WindowToScreen(eventArgs.MousePosition), parent.WindowToScreen(this.mDragInfo.mDragOriginWin.Position), this.mCurrentExpandedStackOwnerInventory);
							}
							else
							{
								this.ZoopBack(topObject, sender.WindowToScreen(eventArgs.MousePosition), this.mDragInfo.mDragOriginPosition, this.mCurrentExpandedStackOwnerInventory);
							}
						}
					}
				}
				this.mDragInfo = null;
			}
		}

		/// <summary>
		/// Acts only on the two watched inventories, checking the primary first; any other
		/// inventory, including null, is ignored. Each call is paired with RegisterInventoryEvents
		/// around an edit, so the event ends up hooked exactly once.
		/// </summary>
		private void UnregisterInventoryEvents(IInventory inventory)
		{
			if (this.mCurrentSimInventory != null && inventory == this.mCurrentSimInventory)
			{
				this.mCurrentSimInventory.InventoryChanged -= this.OnCurrentSimInventoryChanged;
				return;
			}
			if (this.mSecondaryInventory != null && inventory == this.mSecondaryInventory)
			{
				this.mSecondaryInventory.InventoryChanged -= this.OnSecondaryInventoryChanged;
			}
		}

		private void RegisterInventoryEvents(IInventory inventory)
		{
			if (this.mCurrentSimInventory != null && inventory == this.mCurrentSimInventory)
			{
				this.mCurrentSimInventory.InventoryChanged += this.OnCurrentSimInventoryChanged;
				return;
			}
			if (this.mSecondaryInventory != null && inventory == this.mSecondaryInventory)
			{
				this.mSecondaryInventory.InventoryChanged += this.OnSecondaryInventoryChanged;
			}
		}

		/// <summary>
		/// Shows one returning thumbnail at a time; while one is on screen, further calls do
		/// nothing. The glide lasts 0.2 seconds and moves by end minus start, so going from
		/// (500,300) to (420,280) gives an offset of (-80,-20).
		/// </summary>
		private void ZoopBack(ObjectGuid objectGuid, Vector2 startPosition, Vector2 endPosition, IInventory inventory)
		{
			if (this.mZoopWindow == null)
			{
				Layout layout = UIManager.LoadLayout(ResourceKey.CreateUILayoutKey("HudInventoryItemWin", 0u));
				this.mZoopWindow = (layout.GetWindowByExportID(1) as InventoryItemWin);
				this.mZoopWindow.BackgroundWin.Visible = false;
				this.mZoopWindow.Thumbnail = objectGuid;
				this.mZoopWindow.Position = startPosition;
				GlideEffect glideEffect = new GlideEffect();
				glideEffect.TriggerType = EffectBase.TriggerTypes.Manual;
				glideEffect.Duration = 0.2f;
				glideEffect.InterpolationType = EffectBase.InterpolationTypes.EaseInOut;
				glideEffect.EaseTimes = new Vector2(0.2f, 0f);
				glideEffect.Offset = endPosition - startPosition;
				this.mZoopWindow.EffectList.Add(glideEffect);
				UIManager.GetUITopWindow().AddChild(this.mZoopWindow);
				glideEffect.TriggerEffect(false);
				// KillZoop is scheduled after the same 0.2 seconds to remove the window and
				// rebuild the inventory.
				Simulator.AddObject(new OneShotFunctionWithParams(new FunctionWithParam(this.KillZoop), inventory, StopWatch.TickStyles.Seconds, 0.2f));
			}
		}

		/// <summary>
		/// Removes the animation window and rebuilds the inventory passed through the simulator, so
		/// the origin cell shows its real state once the thumbnail has arrived.
		/// </summary>
		private void KillZoop(object invObj)
		{
			if (this.mZoopWindow != null)
			{
				this.mZoopWindow.Parent.DestroyChild(this.mZoopWindow);
				this.mZoopWindow = null;
			}
			IInventory inventory = invObj as IInventory;
			if (inventory != null)
			{
				this.RepopulateInventory(inventory);
			}
		}

		/// <summary>
		/// Resets the press state shared by all grids and grab-all handles.
		/// </summary>
		private void ClearClickEvent()
		{
			this.mMouseClickPos = this.kInvalidMousePos;
			this.mClickedItemWin = null;
			this.mExpandButtonHeld = null;
		}

		/// <summary>
		/// The model's colour number is cast straight to SmartPhoneColor. Values outside 0 to 15
		/// reach the default branches and use button 01.
		/// </summary>
		public void OnUpdatePhoneIcon(PhoneType phoneType, int colorNum, bool isBroken)
		{
			this.RefreshPhoneIcon(phoneType, (InventoryPanel.SmartPhoneColor)colorNum, isBroken);
		}

		/// <summary>
		/// Picks the button for the phone type and colour, hides the previous button and shows the
		/// new one subject to the sim checks. Phone types other than Smart and Future keep
		/// CellPhoneButton.
		/// </summary>
		public void RefreshPhoneIcon(PhoneType phoneType, InventoryPanel.SmartPhoneColor smartPhoneColor, bool isBroken)
		{
			InventoryPanel.ControlIDs controlIDs = InventoryPanel.ControlIDs.CellPhoneButton;
			switch (phoneType)
			{
			case PhoneType.Cell:
				controlIDs = InventoryPanel.ControlIDs.CellPhoneButton;
				break;
			case PhoneType.Smart:
				switch (smartPhoneColor)
				{
				case InventoryPanel.SmartPhoneColor.Color1:
					controlIDs = InventoryPanel.ControlIDs.SmartPhoneButton01;
					break;
				case InventoryPanel.SmartPhoneColor.Color2:
					controlIDs = InventoryPanel.ControlIDs.SmartPhoneButton02;
					break;
				case InventoryPanel.SmartPhoneColor.Color3:
					controlIDs = InventoryPanel.ControlIDs.SmartPhoneButton03;
					break;
				case InventoryPanel.SmartPhoneColor.Color4:
					controlIDs = InventoryPanel.ControlIDs.SmartPhoneButton04;
					break;
				case InventoryPanel.SmartPhoneColor.Color5:
					controlIDs = InventoryPanel.ControlIDs.SmartPhoneButton05;
					break;
				case InventoryPanel.SmartPhoneColor.Color6:
					controlIDs = InventoryPanel.ControlIDs.SmartPhoneButton06;
					break;
				case InventoryPanel.SmartPhoneColor.Color7:
					controlIDs = InventoryPanel.ControlIDs.SmartPhoneButton07;
					break;
				case InventoryPanel.SmartPhoneColor.Color8:
					controlIDs = InventoryPanel.ControlIDs.SmartPhoneButton08;
					break;
				case InventoryPanel.SmartPhoneColor.Color9:
					controlIDs = InventoryPanel.ControlIDs.SmartPhoneButton09;
					break;
				case InventoryPanel.SmartPhoneColor.Color10:
					controlIDs = InventoryPanel.ControlIDs.SmartPhoneButton10;
					break;
				case InventoryPanel.SmartPhoneColor.Color11:
					controlIDs = InventoryPanel.ControlIDs.SmartPhoneButton11;
					break;
				case InventoryPanel.SmartPhoneColor.Color12:
					controlIDs = InventoryPanel.ControlIDs.SmartPhoneButton12;
					break;
				case InventoryPanel.SmartPhoneColor.Color13:
					controlIDs = InventoryPanel.ControlIDs.SmartPhoneButton13;
					break;
				case InventoryPanel.SmartPhoneColor.Color14:
					controlIDs = InventoryPanel.ControlIDs.SmartPhoneButton14;
					break;
				case InventoryPanel.SmartPhoneColor.Color15:
					controlIDs = InventoryPanel.ControlIDs.SmartPhoneButton15;
					break;
				case InventoryPanel.SmartPhoneColor.Color16:
					controlIDs = InventoryPanel.ControlIDs.SmartPhoneButton16;
					break;
				default:
					controlIDs = InventoryPanel.ControlIDs.SmartPhoneButton01;
					break;
				}
				break;
			case PhoneType.Future:
				switch (smartPhoneColor)
				{
				case InventoryPanel.SmartPhoneColor.Color1:
					controlIDs = InventoryPanel.ControlIDs.FuturePhoneButton01;
					break;
				case InventoryPanel.SmartPhoneColor.Color2:
					controlIDs = InventoryPanel.ControlIDs.FuturePhoneButton02;
					break;
				case InventoryPanel.SmartPhoneColor.Color3:
					controlIDs = InventoryPanel.ControlIDs.FuturePhoneButton03;
					break;
				case InventoryPanel.SmartPhoneColor.Color4:
					controlIDs = InventoryPanel.ControlIDs.FuturePhoneButton04;
					break;
				case InventoryPanel.SmartPhoneColor.Color5:
					controlIDs = InventoryPanel.ControlIDs.FuturePhoneButton05;
					break;
				case InventoryPanel.SmartPhoneColor.Color6:
					controlIDs = InventoryPanel.ControlIDs.FuturePhoneButton06;
					break;
				case InventoryPanel.SmartPhoneColor.Color7:
					controlIDs = InventoryPanel.ControlIDs.FuturePhoneButton07;
					break;
				case InventoryPanel.SmartPhoneColor.Color8:
					controlIDs = InventoryPanel.ControlIDs.FuturePhoneButton08;
					break;
				case InventoryPanel.SmartPhoneColor.Color9:
					controlIDs = InventoryPanel.ControlIDs.FuturePhoneButton09;
					break;
				case InventoryPanel.SmartPhoneColor.Color10:
					controlIDs = InventoryPanel.ControlIDs.FuturePhoneButton10;
					break;
				case InventoryPanel.SmartPhoneColor.Color11:
					controlIDs = InventoryPanel.ControlIDs.FuturePhoneButton11;
					break;
				case InventoryPanel.SmartPhoneColor.Color12:
					controlIDs = InventoryPanel.ControlIDs.FuturePhoneButton12;
					break;
				case InventoryPanel.SmartPhoneColor.Color13:
					controlIDs = InventoryPanel.ControlIDs.FuturePhoneButton13;
					break;
				case InventoryPanel.SmartPhoneColor.Color14:
					controlIDs = InventoryPanel.ControlIDs.FuturePhoneButton14;
					break;
				case InventoryPanel.SmartPhoneColor.Color15:
					controlIDs = InventoryPanel.ControlIDs.FuturePhoneButton15;
					break;
				case InventoryPanel.SmartPhoneColor.Color16:
					controlIDs = InventoryPanel.ControlIDs.FuturePhoneButton16;
					break;
				default:
					controlIDs = InventoryPanel.ControlIDs.FuturePhoneButton01;
					break;
				}
				break;
			}
			if (this.mCellPhoneButton != null)
			{
				this.mCellPhoneButton.Visible = false;
			}
			// The click handler is removed before it is added, so choosing the same button again
			// leaves one subscription.
			this.mCellPhoneButton = (base.GetChildByID((uint)controlIDs, true) as Button);
			this.mCellPhoneButton.Click -= this.OnCellPhoneClick;
			this.mCellPhoneButton.Click += this.OnCellPhoneClick;
			this.UpdateCellPhoneButtonVisibility();
			Window brokenPhoneWin = base.GetChildByID(239888544u, true) as Window;
			// The broken overlay appears only for a smart or future phone that is broken and whose
			// button is visible.
			if (isBroken && controlIDs != InventoryPanel.ControlIDs.CellPhoneButton && this.mCellPhoneButton.Visible)
			{
				brokenPhoneWin.Visible = true;
			}
			else
			{
				brokenPhoneWin.Visible = false;
			}
			// The button's first effect must be a GlideEffect. Its current offset is saved so
			// RingCellPhone can restore it after setting it to zero.
			GlideEffect glideEffect = this.mCellPhoneButton.EffectList[0] as GlideEffect;
			this.mCellPhoneOffset = glideEffect.Offset;
		}

		private void OnSimChanged(ObjectGuid objectGuid)
		{
			this.UpdateCellPhoneButtonVisibility();
			this.UpdateCollectionJournalVisibility();
			this.UpdateTimeAlmanacVisibility();
			SimInfo currentSimInfo = this.mHudModel.GetCurrentSimInfo();
			if (currentSimInfo != null && objectGuid != ObjectGuid.InvalidObjectGuid)
			{
				this.mOppsTask = OpportunityTask.FindLatest(objectGuid);
				this.RingCellPhone(this.mOppsTask != null);
				return;
			}
			this.RingCellPhone(false);
		}

		private void UpdateCellPhoneButtonVisibility()
		{
			ISimDescription simDescription = this.mHudModel.GetSimDescription();
			if (simDescription != null)
			{
				this.mCellPhoneButton.Visible = (simDescription.ChildOrAbove && simDescription.IsHuman);
				return;
			}
			this.mCellPhoneButton.Visible = false;
		}

		private void UpdateCollectionJournalVisibility()
		{
			ISimDescription simDescription = this.mHudModel.GetSimDescription();
			if (simDescription != null)
			{
				this.mCollectionJournalButton.Visible = (simDescription.ChildOrAbove && simDescription.IsHuman);
				return;
			}
			this.mCollectionJournalButton.Visible = false;
		}

		private void UpdateTimeAlmanacVisibility()
		{
			if (this.mTimeAlmanacButton != null)
			{
				this.mTimeAlmanacButton.Visible = this.mHudModel.ShouldShowTimeAlmanacButton();
			}
		}

		/// <summary>
		/// Ringing restores the saved offset and triggers the glide. Stopping sets the offset to
		/// zero, so a later trigger does not move the button. The glow effect in slot 1 is
		/// triggered with the opposite flag.
		/// </summary>
		private void RingCellPhone(bool ring)
		{
			GlideEffect glideEffect = this.mCellPhoneButton.EffectList[0] as GlideEffect;
			if (glideEffect != null)
			{
				if (ring)
				{
					glideEffect.Offset = this.mCellPhoneOffset;
					glideEffect.TriggerEffect(false);
				}
				else
				{
					glideEffect.Offset = Vector2.Zero;
				}
			}
			GlowModulateEffect glowModulateEffect = this.mCellPhoneButton.EffectList[1] as GlowModulateEffect;
			if (glowModulateEffect != null)
			{
				glowModulateEffect.TriggerEffect(!ring);
			}
		}

		/// <summary>
		/// Runs as a simulator task. It shows the opportunity dialog for the current sim and
		/// finishes the task with the player's answer.
		/// </summary>
		private void OpportunityConfirmation()
		{
			OpportunityTask oppsTask = this.mOppsTask;
			if (this.mOppsTask != null)
			{
				SimInfo currentSimInfo = this.mHudModel.GetCurrentSimInfo();
				if (currentSimInfo != null)
				{
					bool accept = OpportunityDialog.Show(oppsTask.ThumbKey, currentSimInfo.mGuid, oppsTask.SourceSimID, currentSimInfo.mName, oppsTask.OppType, oppsTask.Name, oppsTask.Description, oppsTask.ObjectiveText, oppsTask.RewardText, oppsTask.MapTagObject, oppsTask.Prompt, oppsTask.BackgroundType);
					OpportunityTask.Finish(oppsTask, accept);
				}
			}
		}

		/// <summary>
		/// With an opportunity pending, the click opens its dialog on the simulator. Otherwise it
		/// builds a mouse event at the button's top-left screen point and shows the phone's
		/// interactions there.
		/// </summary>
		private void OnCellPhoneClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			this.RingCellPhone(false);
			if (this.mOppsTask != null)
			{
				Simulator.AddObject(new OneShotFunctionTask(new Function(this.OpportunityConfirmation)));
				return;
			}
			UIMouseEventArgs uimouseEventArgs = new UIMouseEventArgs();
			Vector2 vector = this.mCellPhoneButton.WindowToScreen(new Vector2(0f, 0f));
			uimouseEventArgs.Init(6u, null, null, 0, 0, 0, vector.x, vector.y, 0f, 0f, false, null);
			this.mHudModel.ShowCellPhoneInteractions(uimouseEventArgs);
		}

		private void OnCollectionJournalClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionTask(new Function(CollectionJournalDialog.Show)));
		}

		/// <summary>
		/// Only ever shows the button; UpdateTimeAlmanacVisibility is the path that can hide it.
		/// </summary>
		public void ShowTimeAlmanacButton()
		{
			IHudModel hudModel = Responder.Instance.HudModel;
			if (this.mTimeAlmanacButton != null && hudModel.ShouldShowTimeAlmanacButton())
			{
				this.mTimeAlmanacButton.Visible = true;
			}
		}

		/// <summary>
		/// The dialog is opened from a simulator task, and the click is marked handled.
		/// </summary>
		private void OnClickTimeAlmanac(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionTask(new Function(this.ShowTimeAlmanacDialog)));
			eventArgs.Handled = true;
		}

		private void ShowTimeAlmanacDialog()
		{
			if (!Responder.Instance.IsGameStatePending || !Responder.Instance.IsGameStateShuttingDown)
			{
				IHudModel hudModel = Responder.Instance.HudModel;
				hudModel.ShowTimeAlmanacDialog();
			}
		}

		/// <summary>
		/// The latest received opportunity replaces any earlier one and starts the ringing.
		/// </summary>
		internal void OnPendingOpportunityReceived(OpportunityTask oppTask, bool accept)
		{
			this.mOppsTask = oppTask;
			this.mPendingOppID = oppTask.OpportunityID;
			this.RingCellPhone(true);
		}

		/// <summary>
		/// Removing the tracked task stops the ringing. A task that was not accepted also zeroes
		/// the pending ID's guid.
		/// </summary>
		internal void OnPendingOpportunityRemoved(OpportunityTask task, bool accept)
		{
			if (this.mOppsTask == task)
			{
				this.mOppsTask = null;
				this.RingCellPhone(false);
			}
			if (!accept)
			{
				this.mPendingOppID.mGuid = 0UL;
			}
		}

		/// <summary>
		/// If the frame's right edge has moved past the screen's, the panel snaps back to its
		/// layout width. With an initial width of 300 and a current width of 420, widthDelta is
		/// -120, and both the grid and the frame shrink by 120.
		/// </summary>
		private void OnAreaChanged(WindowBase sender, UIAreaChangeEventArgs eventArgs)
		{
			Rect physicalArea = UIManager.GetUITopWindow().PhysicalArea;
			Vector2 bottomRight = physicalArea.BottomRight;
			Rect area = this.mResizingWindow.Area;
			float x = this.mResizingWindow.Parent.WindowToScreen(area.BottomRight).x;
			if (x > bottomRight.x)
			{
				float widthDelta = this.mInitialWidth - area.Width;
				Rect gridArea = this.mPrimaryItemGrid.Area;
				gridArea.Width += widthDelta;
				this.mPrimaryItemGrid.Area = gridArea;
				// The column count is the grid width divided by the cell width plus padding,
				// rounded down.
				this.mPrimaryItemGrid.VisibleColumns = (uint)Math.Floor((double)(gridArea.Width / (this.mPrimaryItemGrid.CellArea.x + this.mPrimaryItemGrid.CellPadding.Width)));
				List<ItemGridCellItem> items = this.mPrimaryItemGrid.Items;
				foreach (ItemGridCellItem itemGridCellItem in items)
				{
					InventoryItemWin inventoryItemWin = itemGridCellItem.mWin as InventoryItemWin;
					// Cells with a visible grab-all handle get their handle events re-attached
					// after the width change.
					if (inventoryItemWin != null && inventoryItemWin.GrabAllHandleWin.Visible)
					{
						this.AttachGrabAllHandleEvents(inventoryItemWin);
					}
				}
				area.Width += widthDelta;
				this.mResizingWindow.Area = area;
			}
		}

		/// <summary>
		/// Resizing is allowed only on screens wider than kMinScreenWidthForDrag. On narrower
		/// screens a press on the icon does nothing.
		/// </summary>
		private void OnDragWindowFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			if (UIManager.ScreenArea.Width > kMinScreenWidthForDrag)
			{
				this.mbAllowResizing = true;
				UIManager.SetOverrideCursor(95342849u);
				return;
			}
			this.mbAllowResizing = false;
		}

		/// <summary>
		/// Leaving the icon sets mbAllowResizing back to true; the next hover checks the screen
		/// width again.
		/// </summary>
		private void OnDragIconWindowFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			this.mbAllowResizing = true;
			UIManager.SetOverrideCursor(0u);
		}

		/// <summary>
		/// Starts a resize: the icon gets move and release handlers and holds mouse capture until
		/// the left button goes up. mbResizing blocks a second start.
		/// </summary>
		private void OnCapturedMouseButtonEvent(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft && this.mbAllowResizing && !this.mbResizing)
			{
				UIManager.SetOverrideCursor(95342850u);
				sender.MouseUp += this.OnReleaseMouseButtonEvent;
				sender.MouseMove += this.OnMouseMoveEvent;
				UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
				this.mAnchor = sender.WindowToScreen(eventArgs.MousePosition).x;
				this.mbResizing = true;
				eventArgs.Handled = true;
			}
		}

		/// <summary>
		/// Ends the resize by undoing what the press hooked up, then re-attaches grab-all handle
		/// events on the primary cells.
		/// </summary>
		private void OnReleaseMouseButtonEvent(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft && this.mbResizing)
			{
				UIManager.SetOverrideCursor(0u);
				sender.MouseUp -= this.OnReleaseMouseButtonEvent;
				sender.MouseMove -= this.OnMouseMoveEvent;
				UIManager.ReleaseCapture(InputContext.kICMouse, sender);
				this.mbResizing = false;
				eventArgs.Handled = true;
				List<ItemGridCellItem> items = this.mPrimaryItemGrid.Items;
				foreach (ItemGridCellItem itemGridCellItem in items)
				{
					InventoryItemWin inventoryItemWin = itemGridCellItem.mWin as InventoryItemWin;
					if (inventoryItemWin != null && inventoryItemWin.GrabAllHandleWin.Visible)
					{
						this.AttachGrabAllHandleEvents(inventoryItemWin);
					}
				}
			}
		}

		/// <summary>
		/// Grows or shrinks the panel one column at a time. widthDelta is the pointer's distance
		/// from the frame's right edge. Nothing happens while the requested width would fall below
		/// mInitialWidth or the pointer is past the screen's right edge.
		/// </summary>
		private void OnMouseMoveEvent(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (this.mbResizing)
			{
				Rect area = this.mResizingWindow.Area;
				float x = sender.WindowToScreen(eventArgs.MousePosition).x;
				float widthDelta = x - this.mResizingWindow.Parent.WindowToScreen(area.BottomRight).x;
				Rect area2 = this.mResizingWindow.Area;
				float requestedWidth = area2.Width + widthDelta;
				Vector2 bottomRight = UIManager.GetUITopWindow().PhysicalArea.BottomRight;
				if (requestedWidth >= this.mInitialWidth && x < bottomRight.x)
				{
					Rect gridArea = this.mPrimaryItemGrid.Area;
					gridArea.Width += widthDelta;
					float cellStep = this.mPrimaryItemGrid.CellArea.x + this.mPrimaryItemGrid.CellPadding.BottomRight.x;
					// Columns are counted as grid width plus grid padding, divided by cellStep and
					// rounded down: with cellStep 60 and a total of 310, that gives 5. If the
					// count is unchanged, the pointer has not yet crossed a column boundary.
					uint columnCount = (uint)Math.Floor((double)((gridArea.Width + this.mPrimaryItemGrid.GridPadding.Width) / cellStep));
					if (columnCount == this.mPrimaryItemGrid.VisibleColumns)
					{
						return;
					}
					// The raw pointer delta is replaced by one full cell step in the direction of
					// travel. Every resize therefore moves by exactly cellStep, which is the cell
					// width plus its right padding.
					widthDelta = ((widthDelta > 0f) ? cellStep : (-cellStep));
					// When growing, the stepped width is rejected if it is too far from the
					// requested width, or if the frame would then cross the screen's right edge.
					// For width 400, cellStep 60 and a request of 430, the stepped width is 460;
					// the gap of 30 is below 430, so the step goes ahead.
					if (columnCount > this.mPrimaryItemGrid.VisibleColumns)
					{
						Rect area4 = this.mResizingWindow.Area;
						float steppedWidth = area4.Width + widthDelta;
						float widthGap = Math.Abs(requestedWidth - steppedWidth);
						if (widthGap > steppedWidth - cellStep / 2f)
						{
							return;
						}
						area.Width += widthDelta;
						if (this.mResizingWindow.Parent.WindowToScreen(area.BottomRight).x > bottomRight.x)
						{
							return;
						}
					}
					else
					{
						requestedWidth = area.Width + widthDelta;
						// When shrinking, the step is cut short so the frame never ends up
						// narrower than mInitialWidth. For example, with mInitialWidth 300, a
						// width of 320 and a step of -50, widthDelta becomes -50 + (270 - 300) = -20,
						// which lands exactly on 300.
						if (requestedWidth < this.mInitialWidth)
						{
							widthDelta += requestedWidth - this.mInitialWidth;
						}
					}
					// The new width is saved in the static before it is applied, so the next Init
					// reopens at that width.
					InventoryPanel.sSavedWidth = this.mResizingWindow.Area.Width + widthDelta;
					this.UpdateWidth(widthDelta);
				}
			}
		}

		/// <summary>
		/// Adds the same delta to the grid and the frame and recomputes the visible columns with
		/// the same formula used while resizing. Init calls it with the saved width minus the
		/// layout width.
		/// </summary>
		private void UpdateWidth(float diffBetweenPoints)
		{
			Rect area = this.mPrimaryItemGrid.Area;
			float cellStep = this.mPrimaryItemGrid.CellArea.x + this.mPrimaryItemGrid.CellPadding.BottomRight.x;
			area.Width += diffBetweenPoints;
			this.mPrimaryItemGrid.Area = area;
			this.mPrimaryItemGrid.VisibleColumns = (uint)Math.Floor((double)((area.Width + this.mPrimaryItemGrid.GridPadding.Width) / cellStep));
			Rect frameArea = this.mResizingWindow.Area;
			frameArea.Width += diffBetweenPoints;
			this.mResizingWindow.Area = frameArea;
		}

		/// <summary>
		/// Screen width that must be exceeded before the resize icon responds.
		/// </summary>
		private const float kMinScreenWidthForDrag = 1024f;

		/// <summary>
		/// Glide offset read from the phone button's first effect in RefreshPhoneIcon.
		/// RingCellPhone writes it back to start the ring motion.
		/// </summary>
		private Vector2 mCellPhoneOffset = Vector2.Zero;

		/// <summary>
		/// Set from each received opportunity; its guid is zeroed when a removed opportunity was
		/// not accepted.
		/// </summary>
		private OpportunityID mPendingOppID = default(OpportunityID);

		/// <summary>
		/// Sentinel for mMouseClickPos meaning that no press is waiting to become a drag.
		/// </summary>
		private readonly Vector2 kInvalidMousePos = new Vector2(-1f, -1f);

		/// <summary>
		/// Layout loaded by Load and released by Unload.
		/// </summary>
		private static Layout sLayout;

		private static InventoryPanel sInstance;

		/// <summary>
		/// Set by the icon's focus handlers. OnCapturedMouseButtonEvent starts a resize only while
		/// it is true.
		/// </summary>
		private bool mbAllowResizing = true;

		private Window mPrimaryGridBG;

		private ItemGrid mPrimaryItemGrid;

		private Window mPrimaryDragToSellWin;

		private Text mPrimarySellText;

		private Window mSecondaryInventoryWin;

		private Text mSecondaryTitleText;

		private Window mSecondaryGridBG;

		private ItemGrid mSecondaryItemGrid;

		private Button mSecondaryCloseButton;

		private Window mSecondaryInventoryIconWin;

		private Text mSecondaryCapacityText;

		private Button mTakeAllButton;

		private Window mExpandedInventoryWin;

		private Text mExpandedTitleText;

		private Window mExpandedGridBG;

		private ItemGrid mExpandedItemGrid;

		private Button mExpandedCloseButton;

		private Text mExpandedCapacityText;

		/// <summary>
		/// Inventory shown in the primary grid. Its InventoryChanged event is hooked, except while
		/// this panel makes its own edits.
		/// </summary>
		private IInventory mCurrentSimInventory;

		/// <summary>
		/// Inventory shown in the secondary grid, or null while that window is hidden; it is hooked
		/// in the same way as the primary inventory.
		/// </summary>
		private IInventory mSecondaryInventory;

		/// <summary>
		/// Stack shown in the expanded grid. This field and the owner below are both null while the
		/// view is closed, and ExpandStack sets or clears them together.
		/// </summary>
		private IInventoryItemStack mCurrentExpandedStack;

		private IInventory mCurrentExpandedStackOwnerInventory;

		/// <summary>
		/// Lower and upper window slots, captured from the layout in Init.
		/// </summary>
		private Vector2 mInventoryPositionBottom;

		private Vector2 mInventoryPositionTop;

		/// <summary>
		/// Scene window acting as the live-drag helper; set to null in Dispose.
		/// </summary>
		private SceneMgrWindow mLiveDragHelper;

		private Vector2 mMouseClickPos;

		/// <summary>
		/// Cell pressed on one of the grids or on a grab-all handle; cleared by ClearClickEvent.
		/// </summary>
		private InventoryItemWin mClickedItemWin;

		/// <summary>
		/// Grab-all handle holding mouse capture from a press; it is released if an inventory owner
		/// changes.
		/// </summary>
		private WindowBase mExpandButtonHeld;

		private Button mCellPhoneButton;

		private Button mCollectionJournalButton;

		private Button mTimeAlmanacButton;

		/// <summary>
		/// Opportunity the phone rings for; clicking the phone opens its dialog.
		/// </summary>
		private OpportunityTask mOppsTask;

		private IOpportunityTrackerModel mOppsModel;

		/// <summary>
		/// Set on owner changes so the next rebuild skips scroll restoring; RepopulateInventory
		/// clears it.
		/// </summary>
		private bool mbInventoryOwnerChanged;

		/// <summary>
		/// Object to flash on the next rebuild that contains it. PulseItem sets it and
		/// RepopulateInventory consumes it.
		/// </summary>
		private ObjectGuid mItemToPulse;

		/// <summary>
		/// DirtyFlags bits for grids waiting for OnTick.
		/// </summary>
		private InventoryPanel.DirtyFlags mDirty;

		/// <summary>
		/// Cell under the pointer, used for hover feedback. It is separate from
		/// mLastDragHighlightedWin, which tracks the drop target during a drag.
		/// </summary>
		private InventoryItemWin mLastHighlightedItemWin;

		private InventoryItemWin mLastDragHighlightedWin;

		/// <summary>
		/// Whether the dragged objects can join the stack of mLastDragHighlightedWin.
		/// </summary>
		private bool mbLastDragCanStack;

		/// <summary>
		/// Drop position relative to the highlighted cell, set in DragOver. The drop handlers,
		/// DoPartialDrop and ShiftDragHelper read it, and the expanded grid's drop overwrites it.
		/// </summary>
		private InventoryItemWin.InsertionType mInsertionType;

		private bool mbDragging;

		/// <summary>
		/// Thumbnail window of the return animation; it is non-null while one is showing.
		/// </summary>
		private InventoryItemWin mZoopWindow;

		/// <summary>
		/// Record of the drag in progress. It is created when a drag starts in one of the grids and
		/// cleared when that drag finishes.
		/// </summary>
		private InventoryPanel.InventoryDragInfo mDragInfo;

		private IHudModel mHudModel;

		private Window mResizingWindow;

		private Window mResizingWindowIcon;

		private bool mbResizing;

		/// <summary>
		/// Frame width taken from the layout, and the lower limit for resizing.
		/// </summary>
		private float mInitialWidth;

		/// <summary>
		/// Last width chosen by resizing. It is static so it persists across panel instances, and
		/// it stays 0 until the first Init.
		/// </summary>
		private static float sSavedWidth;

		private float mAnchor;

		/// <summary>
		/// Shared between the start, drop and end handlers of one drag. The origin fields are set
		/// when the drag starts. The destination fields are filled by the drop handler of a grid in
		/// this panel and stay unset for drops elsewhere.
		/// </summary>
		internal class InventoryDragInfo
		{
			public InventoryDragInfo()
			{
			}

			public IInventory mDragOriginatingInventory;

			/// <summary>
			/// Object removed from the origin for single drags; it advances to the next dragged
			/// object as objects are taken.
			/// </summary>
			public ObjectGuid mDragOriginTopObject;

			public IInventoryItemStack mDragOriginStack;

			/// <summary>
			/// Cell the drag started from. It is restyled while objects remain in hand and is the
			/// target of the return animation.
			/// </summary>
			public InventoryItemWin mDragOriginWin;

			public bool mbDragOriginIsStack;

			/// <summary>
			/// Set only for drags from the expanded grid; for other drags it stays unset.
			/// </summary>
			public ObjectGuid mDragOriginObject;

			/// <summary>
			/// Screen position of the origin cell at drag start, used by the return animation when
			/// the cell has no parent.
			/// </summary>
			public Vector2 mDragOriginPosition;

			public IInventory mDragDestinationInventory;

			/// <summary>
			/// Row index in the destination; it is lowered when rows before it are removed from the
			/// same inventory.
			/// </summary>
			public int mDragDestinationIndex;

			/// <summary>
			/// True for an insert at a position, false to simply add to the inventory.
			/// </summary>
			public bool mbDragDestinationInsert;
		}

		/// <summary>
		/// Members without a value take the previous value plus one, so PrimaryItemGrid equals
		/// PrimaryGridBG plus one. The values match the literal IDs passed to GetChildByID in Init,
		/// and RefreshPhoneIcon uses the phone members directly.
		/// </summary>
		private enum ControlIDs : uint
		{
			Base = 4152361728u,
			PrimaryCloseButton,
			PrimaryGridBG = 4152361731u,
			PrimaryItemGrid,
			PrimaryDragToSellWin,
			PrimarySellText,
			SecondaryInventoryWin = 4152361984u,
			SecondaryTitleText,
			SecondaryGridBG = 4152361987u,
			SecondaryItemGrid,
			SecondaryCloseButton,
			SecondaryInventoryIconWin = 4152361991u,
			SecondaryCapacityText,
			SecondaryTakeAllButton,
			ExpandedInventoryWin = 4152362240u,
			ExpandedTitleText,
			ExpandedGridBG,
			ExpandedItemGrid,
			ExpandedCloseButton,
			ExpandedCapacityText = 4152362248u,
			CellPhoneButton = 116351424u,
			CollectionJournalButton = 228317824u,
			ResizingWindow = 4152362245u,
			ResizingWindowIcon,
			SmartPhoneButton01 = 239888912u,
			SmartPhoneButton02 = 239888928u,
			SmartPhoneButton03 = 239888944u,
			SmartPhoneButton04 = 239888960u,
			SmartPhoneButton05 = 239888976u,
			SmartPhoneButton06 = 239888992u,
			SmartPhoneButton07 = 239889008u,
			SmartPhoneButton08 = 239889024u,
			SmartPhoneButton09 = 239889040u,
			SmartPhoneButton10 = 239888896u,
			SmartPhoneButton11 = 239889056u,
			SmartPhoneButton12 = 239889072u,
			SmartPhoneButton13 = 239889088u,
			SmartPhoneButton14 = 239889104u,
			SmartPhoneButton15 = 239889120u,
			SmartPhoneButton16 = 248526384u,
			FuturePhoneButton01 = 257353744u,
			FuturePhoneButton02 = 257353760u,
			FuturePhoneButton03 = 257353776u,
			FuturePhoneButton04 = 257353792u,
			FuturePhoneButton05 = 257353808u,
			FuturePhoneButton06 = 257353824u,
			FuturePhoneButton07 = 257353840u,
			FuturePhoneButton08 = 257353856u,
			FuturePhoneButton09 = 257353872u,
			FuturePhoneButton10 = 257353728u,
			FuturePhoneButton11 = 257353888u,
			FuturePhoneButton12 = 257353904u,
			FuturePhoneButton13 = 257353920u,
			FuturePhoneButton14 = 257353936u,
			FuturePhoneButton15 = 257353952u,
			FuturePhoneButton16 = 257354016u,
			SmartPhoneCracks = 239888544u,
			ButtonTimeAlmanac = 260727376u
		}

		/// <summary>
		/// Values 0, 1 and 2 let the two dirty members combine as bits in mDirty. With both set the
		/// value is 3, which has no name.
		/// </summary>
		private enum DirtyFlags
		{
			Clean,
			PrimaryDirty,
			SecondaryDirty
		}

		/// <summary>
		/// Sixteen colours numbered 0 to 15, matching the int the model passes to
		/// OnUpdatePhoneIcon.
		/// </summary>
		public enum SmartPhoneColor
		{
			Color1,
			Color2,
			Color3,
			Color4,
			Color5,
			Color6,
			Color7,
			Color8,
			Color9,
			Color10,
			Color11,
			Color12,
			Color13,
			Color14,
			Color15,
			Color16
		}
	}
}
