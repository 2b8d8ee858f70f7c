/*
 * Builds the map view's drop-down list of map tag filters and applies the chosen filter through
 * MapTagController. Load creates the layout once and Unload tears it down. Init fills the grid
 * through AddSort, resizes the grid and its background to fit the row count, and wires the
 * handlers. Hovering over a row applies its filter only as a preview; leaving the grid or losing
 * mouse focus restores sLastFilterType. Clicking a row stores its filter in that static field,
 * which outlives the instance and is selected again by the next Init.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.Hud
{
	internal class MapViewController : Window
	{
		/// <summary>
		/// Only PuckBase has an explicit value; each later member is one higher, so SortGrid is
		/// PuckBase + 2. Reordering members changes the IDs passed to GetChildByID.
		/// </summary>
		private enum ControlIDs : int
		{
			PuckBase = 113057792,
			OpenSortButton,
			SortGrid,
			SortName,
			SortGridBackground,
		}

		// Singleton.
		internal static void Load()
		{
			// Repeated Load calls reuse the existing layout until Unload clears sLayout.
			if (sLayout == null)
			{
				Sims3.SimIFace.ResourceKey key = Sims3.SimIFace.ResourceKey.CreateUILayoutKey("HUDMapViewSort", 0u);

				sLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.NewHUD);
			}
			
		}

		// Singleton.
		internal static void Unload()
		{
			// Instance is cleared first, so Instance returns null while the layout shuts down.
			sInstance = null;
			if (sLayout != null)
			{
				sLayout.Shutdown();
				sLayout.Dispose();
				sLayout = null;
			}
		}

		/// <summary>
		/// Set in Init, not the constructor, so this is null before Init and after Unload or
		/// Dispose.
		/// </summary>
		internal static MapViewController Instance { get { return sInstance; } }

		public MapViewController(uint winHandle)
			: base(winHandle)
		{
			// Requires HudController.Instance to exist when the window is constructed.
			mHudModel = HudController.Instance.Model;
		}

		public override void  Init()
		 {
			ILocalizationModel loc = Responder.Instance.LocalizationModel;
			sInstance = this;

			// Add names to the sort grid
			mSortGrid = (this.GetChildByID((uint)ControlIDs.SortGrid, true) as ItemGrid);
			mSortGridBackground = this.GetChildByID((uint)ControlIDs.SortGridBackground, true);

			mSortName = (this.GetChildByID((uint)ControlIDs.SortName, true) as Text);
			// Counts the five rows that are always added: All, HouseholdAndWork, FriendsHomes,
			// PublicSpacesAndActivities and None. For example, off vacation with EP3 installed: 5
			// + 1 + 2 + 2 = 10 rows.
			uint numVisibleRows = 5;

			// Vacation never adds a Work or RealEstate entry, so a remembered choice of either would
			// match no row and leave nothing selected; fall back to All first.
			if (Sims3.SimIFace.GameUtils.IsOnVacation() && (sLastFilterType == MapTagFilterType.Work || sLastFilterType == MapTagFilterType.RealEstate))
			{
				sLastFilterType = MapTagFilterType.All;
			}

			AddSort(loc.LocalizeString(11920693074533536663ul), MapTagFilterType.All);
			AddSort(loc.LocalizeString(16967628283016774991ul), MapTagFilterType.HouseholdAndWork);
			AddSort(loc.LocalizeString(2859540664055699868ul), MapTagFilterType.FriendsHomes);
			AddSort(loc.LocalizeString(17596890173930856818ul), MapTagFilterType.PublicSpacesAndActivities);

			// Both branches add the same filter and one row; only the caption differs.
			if (mHudModel.ActiveCareerInstalled)
			{
				AddSort(loc.LocalizeString("Ui/Caption/Hud/Mapview:OpportunitiesAndJobs", new object[0]), MapTagFilterType.OpportunitiesAndJobs);
				numVisibleRows++;
			}
			else
			{
				AddSort(loc.LocalizeString("Ui/Caption/Hud/Mapview:Opportunities", new object[0]), MapTagFilterType.OpportunitiesAndJobs);
				numVisibleRows++;
			}

			if (Sims3.SimIFace.GameUtils.IsOnVacation() == false)
			{
				AddSort(loc.LocalizeString(7509108683761921616ul), MapTagFilterType.Work);
				AddSort(loc.LocalizeString("Ui/Caption/Hud/Mapview:RealEstate", new object[0]), MapTagFilterType.RealEstate);
				numVisibleRows += 2;
			}

			if (Sims3.SimIFace.GameUtils.IsInstalled(Sims3.SimIFace.ProductVersion.EP3) == true)
			{
				AddSort(loc.LocalizeString("Ui/Caption/Hud/Mapview:Nightlife", new object[0]), MapTagFilterType.Nightlife);
				AddSort(loc.LocalizeString("Ui/Caption/Hud/Mapview:Subways", new object[0]), MapTagFilterType.Subways);
				numVisibleRows += 2;
			}

			AddSort(loc.LocalizeString("Ui/Caption/Hud/Mapview:None", new object[0]), MapTagFilterType.None);

			// The layout's row count is replaced by the real count, and the background's top edge
			// moves by the same number of cells while its bottom stays fixed. Example: 10 layout
			// rows, 6 needed, cell height h: the offset is 4, the background top drops by 4h, and
			// the grid shrinks by 4h. A negative offset grows both upward.
			if (mSortGrid.VisibleRows != numVisibleRows)
			{
				int numOffsetRows = (int)(mSortGrid.VisibleRows - numVisibleRows);
				mSortGrid.VisibleRows = numVisibleRows;
				var bg = mSortGridBackground.Area;
				var grd = mSortGrid.Area;
				bg = new Sims3.SimIFace.Rect(new Vector2(bg.TopLeft.x, bg.TopLeft.y + (numOffsetRows * mSortGrid.CellArea.y)), bg.BottomRight);
				grd.Height -= (numOffsetRows * mSortGrid.CellArea.y);
				mSortGridBackground.Area = bg;
				mSortGrid.Area = grd;
			}

			mSortGrid.InternalGrid.MouseMove += OnNameGridMouseMove;
			mSortGridBackground.FocusLost += OnNameGridFocusLost;

			mOpenSortButton = this.GetChildByID((uint)ControlIDs.OpenSortButton, true) as Button;
			mOpenSortButton.Click += this.OnOpenClick;
			mOpenSortButton.MouseDown += this.OnOpenMouseDown;
			mOpenSortButton.Enabled = true;
			mSortGrid.ItemClicked += OnNameClicked;
			mSortGrid.InternalGrid.MouseUp += OnGridMouseUp;

			base.Init();
		}

		public override void Dispose()
		{
			sInstance = null;
			// Only the live map filter returns to All; sLastFilterType is kept, so the next Init
			// selects the remembered row again.
			MapTagController.Instance.MapTagFilter = MapTagFilterType.All;

			base.Dispose();
		}

		public static void ResetFilterOnShutdown()
		{
			// Clears the remembered choice, which Dispose deliberately leaves alone.
			sLastFilterType = MapTagFilterType.All;
		}

		private void OnOpenClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// The list's visibility follows the button's toggled Selected state.
			mSortGridBackground.Visible = ((sender as Button).Selected);

			// Reapplies the committed filter, discarding any hover preview.
			SelectFilter(sLastFilterType, mLastSelectedNameButton.Caption);

			// Keyboard focus on the grid is what lets OnNameGridFocusLost close the list when
			// focus moves elsewhere.
			UIManager.SetFocus(InputContext.kICKeyboard, mSortGrid.InternalGrid);
			eventArgs.Handled = true;
		}

		private void OnOpenMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			// Keeps keyboard focus on the open grid when the button is pressed.
			if (mSortGridBackground.Visible == true)
			{
				UIManager.SetFocus(InputContext.kICKeyboard, mSortGrid.InternalGrid);
			}
		}

		private void OnNameGridMouseMove(WindowBase sender, UIMouseEventArgs args)
		{
			// The handler is attached to the internal grid, but the ItemGrid is two parents above
			// the sender.
			ItemGrid grid = sender.Parent.Parent as ItemGrid;

			if (grid != null)
			{
				ItemGridCellItem hoverItem = new ItemGridCellItem();

				if (grid.GetItemAtPosition(args.MousePosition, ref hoverItem))
				{
					if (hoverItem.mTag is MapTagFilterType)
					{
						if (mLastHighlightedNameButton != null)
						{
							mLastHighlightedNameButton.Highlighted = false;
						}

						mLastHighlightedNameButton = hoverItem.mWin as Button;

						if (mLastHighlightedNameButton != null)
						{
							mLastHighlightedNameButton.Highlighted = true;
						}

						// Previews the hovered filter without changing sLastFilterType.
						SelectFilter((MapTagFilterType)hoverItem.mTag, mLastHighlightedNameButton.Caption);
					}
				}
				else
				{
					// The pointer is over no row, so the committed filter and caption are
					// restored.
					SelectFilter(sLastFilterType, mLastSelectedNameButton.Caption);

					if (mLastHighlightedNameButton != null)
					{
						mLastHighlightedNameButton.Highlighted = false;
						mLastHighlightedNameButton = null;
					}
				}
			}
		}

		private void OnNameGridFocusLost(WindowBase sender, UIFocusChangeEventArgs args)
		{
			if (args.InputContext == InputContext.kICKeyboard)
			{
				WindowBase focus = UIManager.GetFocus(InputContext.kICMouse);

				// Walks up from the window with mouse focus; if the background is an ancestor, the
				// list stays open.
				while (focus != null)
				{
					if (focus == mSortGridBackground)
					{
						return;
					}
					focus = focus.Parent;
				}

				// When the open button is under the mouse, it is left to its own click to toggle
				// the list rather than hiding it here.
				if (mOpenSortButton.Highlighted == false)
				{
					mSortGridBackground.Visible = false;
					mOpenSortButton.Selected = false;
				}
			}
			
			// Losing mouse focus ends any hover preview.
			if (args.InputContext == InputContext.kICMouse)
			{
				SelectFilter(sLastFilterType, mLastSelectedNameButton.Caption);

				if (mLastHighlightedNameButton != null)
				{
					mLastHighlightedNameButton.Highlighted = false;

					mLastHighlightedNameButton = null;
				}
			}
		}

		private void OnGridMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			// Closes the list after the click, which OnNameClicked routes here by capturing the
			// mouse.
			mSortGridBackground.Visible = false;
			mOpenSortButton.Selected = false;

			UIManager.ReleaseCapture(InputContext.kICMouse, mSortGrid.InternalGrid);
		}

		private void OnNameClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
		{
			if (mLastSelectedNameButton != null)
			{
				mLastSelectedNameButton.Selected = false;
			}

			mLastSelectedNameButton = itemClicked.mWin as Button;

			if (mLastSelectedNameButton != null)
			{
				mLastSelectedNameButton.Selected = true;
			}

			if (itemClicked.mTag is MapTagFilterType)
			{
				// Only a click commits a filter; hovering never writes this field.
				sLastFilterType = (MapTagFilterType)itemClicked.mTag;
				SelectFilter((MapTagFilterType)itemClicked.mTag, mLastSelectedNameButton.Caption);
			}

			// Capturing the mouse makes sure the matching mouse-up reaches OnGridMouseUp.
			UIManager.SetCaptureTarget(InputContext.kICMouse, mSortGrid.InternalGrid);
		}

		private void AddSort(string name, MapTagFilterType type)
		{
			// Each row loads its own copy of the entry layout, and its button is the window
			// exported as ID 1.
			var pressedEntryKey = Sims3.SimIFace.ResourceKey.CreateUILayoutKey("HUDMapviewSortEntry", 0u);
			Button nameButton = UIManager.LoadLayout(pressedEntryKey).GetWindowByExportID(1) as Button;
			nameButton.Caption = name;
			// The filter type is stored as the cell tag, which the hover and click handlers read
			// back.
			mSortGrid.AddItem(new ItemGridCellItem(nameButton, type));

			if (sLastFilterType == type)
			{
				nameButton.Selected = true;

				mLastSelectedNameButton = nameButton;
				// The new row was just appended, so its index is Count - 1.
				mSortGrid.SelectedItem = mSortGrid.Count - 1;

				// Applies the remembered filter as soon as its row exists.
				SelectFilter(sLastFilterType, name);
			}
		}

		private void SelectFilter(MapTagFilterType type, string caption)
		{
			// Sets both the map filter and the caption together; the committed choice in
			// sLastFilterType is left unchanged.
			MapTagController.Instance.MapTagFilter = type;
			mSortName.Caption = caption;
		}

		private static Layout sLayout = null;
		private static MapViewController sInstance = null;

		private IHudModel mHudModel;
		private Button mOpenSortButton;
		private ItemGrid mSortGrid;
		private WindowBase mSortGridBackground;
		private Text mSortName;
		private Button mLastHighlightedNameButton;
		private Button mLastSelectedNameButton;
		/// <summary>
		/// Static, so the choice survives between instances until ResetFilterOnShutdown.
		/// </summary>
		public static MapTagFilterType sLastFilterType = MapTagFilterType.All;

		[Sims3.SimIFace.Tunable, TunableComment("Zoom Tick amount.")]
		internal static int kZoomIncrement = 10;
		[Sims3.SimIFace.Tunable, TunableComment("Pitch Tick amount.")]
		internal static int kPitchIncrement = 10;
		[Sims3.SimIFace.Tunable, TunableComment("Yaw Tick amount.")]
		internal static int kYawIncrement = 45;
		[Sims3.SimIFace.Tunable, TunableComment("Time to determine a click (in seconds).")]
		internal static float kClickTime = 0.3f;
		[Sims3.SimIFace.Tunable, TunableComment("Camera Lerp time on click (in seconds)")]
		internal static float kLerpTime = 0.5f;

	}
}
