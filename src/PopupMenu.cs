/*
 * Shows a modal list of text choices at a given position and returns the chosen index, or -1 when
 * the menu is dismissed or cannot open. Show builds the dialog, runs it and reads Result once
 * StartModal returns. It keeps the instance in the static sDialog so that CloseOptions and the
 * game-state handler can end it from outside. The constructor sizes the grid and its container to
 * the item count and the widest caption, and a static pre-add event can disable individual
 * entries. Clicking an enabled row stores that row's original index; background clicks, Cancel and
 * game-state changes end the menu with the default -1.
 */
using Sims3.SimIFace;
using Sims3.UI.Hud;

namespace Sims3.UI
{
	public class PopupMenu : ModalDialog
	{
		#region Main implementation

		const string kLayoutName = "PopupMenu";
		const int kWinExportID = 0x1001;
		/// <summary>
		/// Row height used to grow or shrink the grid when the item count differs from the layout's
		/// visible rows.
		/// </summary>
		const int kItemHeight = 33;

		/// <summary>
		/// Tracks one menu at a time; Show overwrites it and clears it after disposal.
		/// </summary>
		static PopupMenu sDialog;

		ItemGrid mMenuGrid;

		public static void CloseOptions()
		{
			if (sDialog != null)
				sDialog.StopModal();
		}

		public static int Show(string[] items, Vector2 position)
		{
			// No dialog is created while a game-state change is pending, so callers get -1 as if
			// the menu had been dismissed.
			if (Responder.Instance.IsGameStatePending)
				return -1;

			sDialog = new PopupMenu(items, position);
			sDialog.StartModal();
			int result = sDialog.Result;
			sDialog.Dispose();
			sDialog = null;
			return result;
		}

		enum ControlIDs : int
		{
			Container = 0x3960c000,
			Grid = 0x3960c001,
			Okay = 0x3960c003,
			Cancel = 0x3960c004,
		}

		/// <summary>
		/// Stays -1 unless OnMouseUp records a selection, so every other way of closing reports no
		/// choice.
		/// </summary>
		int mResult = -1;

		int Result
		{
			get { return mResult; }
		}

		// For OnOptionsMenuPreAddCallback, enable indicates whether or not this menu item can have the requested
		// action performed on this object.  If it's false, the value of disabledTooltipString will be used as the tooltip
		// value
		public delegate void OptionsMenuPreAdd(int index, ref bool enable, ref string disabledTooltipString);
		public static event OptionsMenuPreAdd OnOptionsMenuPreAddCallback;

		public PopupMenu(string[] items, Vector2 position)
			: base(kLayoutName, kWinExportID, true, ModalDialog.PauseMode.PauseSimulator, "optionsmenu")
		{
			mEnableBackgroundDarkening = false;

			if (mModalDialogWindow != null)
			{
				mModalDialogWindow.MouseDown += OnBGMouseDown;

				mMenuGrid = mModalDialogWindow.GetChildByID((uint)ControlIDs.Grid, true) as ItemGrid;
				mMenuGrid.InternalGrid.MouseUp += OnMouseUp;
				mMenuGrid.SelectedItem = -1;

				// Example: a layout with 3 visible rows and 5 items gives heightAdjustment (5 - 3)
				// * 33 = 66, so the grid's bottom edge moves down 66. With fewer items than
				// visible rows the value is negative and the grid shrinks.
				int visibleRows = (int)mMenuGrid.VisibleRows;
				int numItems = items.Length;
				int heightAdjustment = (numItems - visibleRows) * kItemHeight;
				mMenuGrid.VisibleRows = (uint)numItems;
				Rect rect = mMenuGrid.Area;
				rect.BottomRight = new Vector2(rect.BottomRight.x, rect.BottomRight.y + heightAdjustment);
				mMenuGrid.Area = rect;

				Window container = mModalDialogWindow.GetChildByID((uint)ControlIDs.Container, true) as Window;
				Rect containerRect = container.Area;
				// The container is moved to position and shifted up by the adjustment, then its
				// bottom edge is pushed back down by the same amount. Its bottom therefore ends at
				// the original bottom plus position.y, and all of the growth goes upward.
				containerRect = Rect.Offset(containerRect, position.x, position.y - heightAdjustment);
				containerRect.BottomRight = new Vector2(containerRect.BottomRight.x,
					containerRect.BottomRight.y + heightAdjustment);
				container.Area = containerRect;

				Button cancelButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.Cancel, true) as Button;
				cancelButton.Click += OnCancel;

				ResourceKey itemKey = ResourceKey.CreateUILayoutKey("PopupMenuItem", 0);
				int index = 0;
				// Each item keeps its position in items as its index, which the pre-add event
				// receives and OnMouseUp later returns.
				foreach (string item in items)
					AddMenuItem(item, itemKey, index++);

				// The first item's text child sets the baseline, and columnSize is the part of an
				// item's width not taken by its text. This reads Items[0], so at least one item
				// must have been added to the grid.
				Text dummy = mMenuGrid.Items[0].mWin.GetChildByID(2, false) as Text;
				float origColumnSize = dummy.Area.Width;
				float columnSize = mMenuGrid.Items[0].mWin.Area.Width - origColumnSize;
				float minWidth = 0;
				// Measure the text windows.
				foreach (ItemGridCellItem cell in mMenuGrid.Items)
				{
					if (cell.mWin != null)
					{
						Text textWindow = cell.mWin.GetChildByID(2, false) as Text;
						if (textWindow != null)
						{
							textWindow.AutoSize(false);
							if (textWindow.Area.Width > minWidth)
								minWidth = textWindow.Area.Width;
						}
					}
				}

				// Do logic so that we don't update if we don't need to
				if (minWidth > origColumnSize)
				{
					// Example: a text baseline of 100 in an item 120 wide gives columnSize 20. If
					// the widest caption autosizes to 150, every cell becomes 170 wide, and the
					// cell area, grid and container each widen by deltaSize 50.
					float adjustWidth = minWidth + columnSize;

					foreach (ItemGridCellItem cell in mMenuGrid.Items)
					{
						WindowBase win = cell.mWin;
						if (win != null)
							win.Area = new Rect(win.Area.TopLeft.x, win.Area.TopLeft.y,
								win.Area.TopLeft.x + adjustWidth, win.Area.BottomRight.y);
					}

					float deltaSize = minWidth - origColumnSize;
					mMenuGrid.CellArea = new Vector2(mMenuGrid.CellArea.x + deltaSize, mMenuGrid.CellArea.y);
					ExpandWindow(mMenuGrid, deltaSize);
					ExpandWindow(container, deltaSize);
				}

				// Subscribed only after the layout is set up; OnEnd and Dispose both remove it.
				Responder.Instance.GameStateChanging += OnGameStateChanging;

				mModalDialogWindow.Visible = true;
			}
		}

		public override void Dispose()
		{
			if (mModalDialogWindow != null)
			{
				Responder.Instance.GameStateChanging -= OnGameStateChanging;
				mModalDialogWindow.MouseDown -= OnBGMouseDown;
				if (mMenuGrid != null)
					mMenuGrid.InternalGrid.MouseUp -= OnMouseUp;

				Button cancelButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.Cancel, true) as Button;
				if (cancelButton != null)
					cancelButton.Click -= OnCancel;
			}

			base.Dispose();
		}

		void ExpandWindow(Window window, float deltaWidth)
		{
			window.Area = new Rect(window.Area.TopLeft.x, window.Area.TopLeft.y,
				window.Area.BottomRight.x + deltaWidth, window.Area.BottomRight.y);
		}

		/// <summary>
		/// Subscribers to the static pre-add event run for every menu shown and may clear enable
		/// and set the tooltip; with several subscribers, each sees the values left by the previous
		/// one. Export 1 is loaded for enabled items and export 2 for disabled ones. An item whose
		/// window fails to load is skipped, while later items keep their own indexes.
		/// </summary>
		void AddMenuItem(string item, ResourceKey itemKey, int index)
		{
			bool enable = true;
			string disabledTooltipString = "";
			if (OnOptionsMenuPreAddCallback != null)
			{
				OnOptionsMenuPreAddCallback(index, ref enable, ref disabledTooltipString);
			}

			Window win = (UIManager.LoadLayout(itemKey)).GetWindowByExportID((int)(enable ? 1 : 2)) as Window;
			if (win != null)
			{
				Text itemWin = win.GetChildByID(2, false) as Text;
				if (itemWin != null)
				{
					itemWin.Caption = item;
					if (!enable)
					{
						win.TooltipText = disabledTooltipString;
						win.Enabled = false;
					}
				}
				// The MenuItem tag carries the original index, so a cell's grid position and the
				// index it returns need not match.
				mMenuGrid.AddItem(new ItemGridCellItem(win, new MenuItem(item, index)));
			}
		}

		protected override void StartModal()
		{
			Responder.Instance.OptionsModel.OptionsOpened();
			base.StartModal();
		}

		void OnMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			ItemGridCellItem cell = new ItemGridCellItem();
			// Hit-tests the release point. A release off any row, or on a disabled row, leaves the
			// menu open.
			if (mMenuGrid.GetItemAtPosition(eventArgs.MousePosition, ref cell))
			{
				if (cell.mWin.Enabled)
				{
					MenuItem item = (MenuItem)cell.mTag;
					if (item.mTitle != null)
					{
						Sims3.SimIFace.Audio.StartSound("ui_secondary_button");
						mResult = item.mIndex;
						StopModal();
						eventArgs.Handled = true;
					}
				}
			}
		}

		/// <summary>
		/// A mouse-down that reaches the dialog window ends the menu without setting a result, so
		/// Show returns -1.
		/// </summary>
		void OnBGMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			StopModal();
			eventArgs.Handled = true;
		}

		void OnCancel(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			StopModal();
		}

		protected override bool OnEnd(uint endID)
		{
			// Removing the handler here keeps a later game-state change from calling CloseOptions
			// for a menu that has already ended.
			Responder.Instance.GameStateChanging -= OnGameStateChanging;
			return base.OnEnd(endID);
		}

		/// <summary>
		/// Ends whichever menu sDialog currently holds, so a game-state change closes an open menu.
		/// </summary>
		void OnGameStateChanging(Responder.GameSubState previousState, Responder.GameSubState newState)
		{
			CloseOptions();
		}

		/// <summary>
		/// Stored as each grid cell's tag so OnMouseUp can recover the item; a null title keeps a
		/// click from selecting it.
		/// </summary>
		struct MenuItem
		{
			public string mTitle;
			public int mIndex;                // The index within the original item array

			public MenuItem(string title, int index)
			{
				mTitle = title;
				mIndex = index;
			}
		}
		#endregion
	}
}
