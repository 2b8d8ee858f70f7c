/*
 * Shows the households in the export bin as a sortable, filterable grid of cells and reports the
 * chosen household to PlayFlowController. Load creates the single instance from its layout, Init
 * wires the controls and subscribes to export-bin updates, and Dispose removes that subscription.
 * Each bin change, sort click or filter change goes through RefreshGrid. RefreshGrid sorts the bin
 * list in place, rebuilds every cell, and then restores the previous selection or scroll position.
 * The selected cell's screen area, thumbnail and house-icon position are exposed so the controller
 * can line up its own visuals with the grid.
 */
using System;
using System.Collections.Generic;

using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.GameEntry
{
	///////////////////////////////////////////////////////////////////////////
	internal class PlayFlowBinPanel : Window
	{
		#region <Structures>
		/// <summary>
		/// Orders bin entries for the grid by one key at a time, and its direction flips when the
		/// same key is chosen again.
		/// </summary>
		private class GridComparer : IComparer<IExportBinContents>
		{
			public enum SortType
			{
				ModifiedTime,
				ExportTime,
				Name,
				Funds,
				Difficulty,
			}

			private SortType mSortType;

			/// <summary>
			/// Picking the current key again flips the direction, while a new key starts forwards.
			/// For example, clicking Name, Name, Funds gives Name forwards, then Name reversed,
			/// then Funds forwards.
			/// </summary>
			public SortType SortBy { set { if (mSortType == value) { mForwards = !mForwards; } else { mForwards = true; } mSortType = value; } }

			private bool mForwards = true;

			/// <summary>
			/// Reverse order is produced by swapping the two arguments, so every case below is
			/// written only in its forward sense.
			/// </summary>
			public int Compare(IExportBinContents binItem1, IExportBinContents binItem2)
			{
				IExportBinContents item1 = binItem1;
				IExportBinContents item2 = binItem2;
				if(!mForwards)
				{
					item2 = binItem1;
					item1 = binItem2;
				}

				switch (mSortType)
				{
					case SortType.Name:
						// A null household name compares as an empty string, so unnamed households
						// sort together at one end instead of failing the comparison.
						return EAText.Comparer.Compare(item1.HouseholdName == null ? "" : item1.HouseholdName, item2.HouseholdName == null ? "" : item2.HouseholdName);
					case SortType.Funds:
						// The operands are item2 minus item1, so forwards puts the richest
						// household first. For example, funds of 500 and 2000 give 2000 - 500 > 0,
						// which places the 2000 entry ahead.
						return (item2.HouseholdFunds - item1.HouseholdFunds);
					case SortType.Difficulty:
						// Difficulty runs in ascending order when sorting forwards, unlike funds
						// and the two times.
						return (item1.HouseholdDifficulty - item2.HouseholdDifficulty);
					case SortType.ExportTime:
						// Both time sorts pass item2 first, so forwards lists the most recent
						// entries first.
						return DateTime.Compare(item2.ExportDateTime, item1.ExportDateTime);
					case SortType.ModifiedTime:
						return DateTime.Compare(item2.ModifiedDateTime, item1.ModifiedDateTime);

					default:
						return 0;
				}
			}
		}
		private enum ControlIDs : uint
		{
			BinGridControl				= 0xAE001,
			SortTime					= 0xAE101,
			SortName					= 0xAE102,
			SortFunds					= 0xAE103,
			SortDifficulty				= 0xAE104,
			CustomContent				= 0xAE105,
			UnhideAllPackages			= 0xAE106,
			GridItemHouseholdThumb		= 0xB3300,
			CustomContentIcon			= 0xB3302,
			HasPropertyIcon				= 0xB3303,
		}

		#endregion

		#region <Member Variables and Constants>
		private static Layout				sPlayFlowBinPanelLayout;

		private ItemGrid					mBinGridControl;
		private Button						mSortTime;
		private Button						mSortName;
		private Button						mSortFunds;
		private Button						mSortDifficulty;
		private Button						mCustomContent;
		private Button						mUnhideAllPackagesButton;
		/// <summary>
		/// A single comparer lives for the panel's lifetime, so the chosen key and direction
		/// persist across refreshes.
		/// </summary>
		private GridComparer				mComparer = new GridComparer();
		private Sims3.SimIFace.ResourceKey	mItemLayoutKey = Sims3.SimIFace.ResourceKey.CreateUILayoutKey("PlayFlowBinGridItem", 0);
		/// <summary>
		/// When true, only entries whose download type passes UIUtils.IsCustomFiltered are added to
		/// the grid.
		/// </summary>
		private bool						mCustomContentOnly;
		/// <summary>
		/// This bitmask is ANDed with each entry's Type, and an entry is shown only if at least one
		/// bit matches. The controller can replace it through BinFilter.
		/// </summary>
		private uint						mBinFilter = 3;

		/// <summary>
		/// The list comes from BinModel.ExportBinContents and is sorted in place by RefreshGrid.
		/// </summary>
		private System.Collections.Generic.List<IExportBinContents> mExportBin;
		private IExportBinContents mCurrBinItem;
		#endregion

		#region <Constructor>
		/// <summary>
		/// Set only by Load and cleared by Unload, so Singleton is null outside that window.
		/// </summary>
		private static PlayFlowBinPanel gSingleton;

		public PlayFlowBinPanel(uint winHandle)
			: base(winHandle)
		{
			Visible = false;
		}
		#endregion

		#region <Window Overrides>
		/// <summary>
		/// Initializes the Scripting object
		/// </summary>
		public override void Init()
		{
			// The grid and the sort and custom-content buttons are dereferenced without a null
			// check, so the layout must contain them. Only the unhide-all button is treated as
			// optional.
			mBinGridControl = GetChildByID((uint)ControlIDs.BinGridControl, true) as ItemGrid;
			mSortTime = GetChildByID((uint)ControlIDs.SortTime, true) as Button;
			mSortName = GetChildByID((uint)ControlIDs.SortName, true) as Button;
			mSortFunds = GetChildByID((uint)ControlIDs.SortFunds, true) as Button;
			mSortDifficulty = GetChildByID((uint)ControlIDs.SortDifficulty, true) as Button;
			mCustomContent = GetChildByID((uint)ControlIDs.CustomContent, true) as Button;
			mUnhideAllPackagesButton = GetChildByID((uint)ControlIDs.UnhideAllPackages, true) as Button;

			mSortTime.Click += OnSortButtonClick;
			mSortName.Click += OnSortButtonClick;
			mSortFunds.Click += OnSortButtonClick;
			mSortDifficulty.Click += OnSortButtonClick;
			mCustomContent.Click += OnCustomContentClick;

			if (mUnhideAllPackagesButton != null)
			{
				mUnhideAllPackagesButton.Click += OnUnhideAllPackagesClick;
			}

			mBinGridControl.SelectionChanged += OnGridSelectionChange;
			mBinGridControl.ItemClicked += OnGridItemClick;
			mBinGridControl.ItemDoubleClicked += OnGridItemDoubleClick;

			// The handler stays subscribed until Dispose removes it, which keeps the grid rebuilt
			// whenever the bin model reports a change.
			Responder.Instance.BinModel.OnUpdateExportBin += OnExportBinChanged;
			mExportBin = BinModel.ExportBinContents;
		}

		public override void Dispose()
		{
			Responder.Instance.BinModel.OnUpdateExportBin -= OnExportBinChanged;
			mExportBin = null;
			base.Dispose();
		}
		#endregion

		#region <Static Methods>
		public static PlayFlowBinPanel Singleton { get { return gSingleton; } }

		/// <summary>
		/// The panel is the window with export ID 1 in its layout, and it starts hidden until Show
		/// is called.
		/// </summary>
		internal static PlayFlowBinPanel Load()
		{
			Sims3.SimIFace.ResourceKey key = Sims3.SimIFace.ResourceKey.CreateUILayoutKey("PlayFlowBinPanel", 0);
			sPlayFlowBinPanelLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.GameEntry);
			WindowBase window = sPlayFlowBinPanelLayout.GetWindowByExportID(1);
			gSingleton = window as PlayFlowBinPanel;
			gSingleton.Visible = false;
			return gSingleton;
		}

		/// <summary>
		/// Each step is null-guarded, so a second Unload or an Unload without a prior Load does
		/// nothing.
		/// </summary>
		internal static void Unload()
		{
			if (gSingleton != null)
			{
				gSingleton.Visible = false;
				gSingleton = null;
			}

			if (sPlayFlowBinPanelLayout != null)
			{
				sPlayFlowBinPanelLayout.Shutdown();
				sPlayFlowBinPanelLayout.Dispose();
				sPlayFlowBinPanelLayout = null;
			}
		}
		#endregion

		#region <Event Handlers>
		/// <summary>
		/// The incoming list is ignored, and the bin contents are re-read from the model before the
		/// grid is rebuilt.
		/// </summary>
		private void OnExportBinChanged(List<UIBinInfo> uiBinInfo)
		{
			mExportBin = BinModel.ExportBinContents;
			RefreshGrid();
		}

		private void OnGridSelectionChange(WindowBase sender, UISelectionChangeEventArgs eventArgs)
		{
			int selectedIndex = mBinGridControl.SelectedItem;
			// Calls from SelectMatchingHousehold can arrive with -1 when no household matched, and
			// this bounds check turns that into a no-op.
			if ((selectedIndex < 0) || (selectedIndex >= mBinGridControl.Items.Count))
			{
				return;
			}

			ItemGridCellItem item = mBinGridControl.Items[selectedIndex];
			IExportBinContents binItem = item.mTag as IExportBinContents;
			if (binItem != null)
			{
				GridSelection(binItem);
			}
		}

		private void OnGridItemClick(ItemGrid sender, ItemGridCellClickEvent itemClicked)
		{
			Audio.StartSound("ui_tertiary_button");

			IExportBinContents binItem = itemClicked.mTag as IExportBinContents;
			if (binItem != null)
			{
				GridSelection(binItem);
			}
		}

		/// <summary>
		/// A double-click does not select an item by itself, so the item clicked earlier is the one
		/// that moves forward to the next step.
		/// </summary>
		private void OnGridItemDoubleClick(ItemGrid sender, ItemGridCellClickEvent itemClicked)
		{
			Audio.StartSound("ui_tertiary_button");

			Controller.OnNavigation(PlayFlowController.NavigationType.Next);
		}

		/// <summary>
		/// A sender that is none of the four sort buttons leaves the key unchanged, but the grid is
		/// still rebuilt.
		/// </summary>
		private void OnSortButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if(sender == mSortTime)
			{
				mComparer.SortBy = GridComparer.SortType.ModifiedTime;
			}
			else if (sender == mSortName)
			{
				mComparer.SortBy = GridComparer.SortType.Name;
			}
			else if (sender == mSortFunds)
			{
				mComparer.SortBy = GridComparer.SortType.Funds;
			}
			else if (sender == mSortDifficulty)
			{
				mComparer.SortBy = GridComparer.SortType.Difficulty;
			}

			mBinGridControl.Clear();
			RefreshGrid();
		}

		private void OnCustomContentClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Button btn = sender as Button;
			if (btn != null)
			{
				// The toggle button's selected state becomes the filter mode.
				mCustomContentOnly = btn.Selected;
				mBinGridControl.Clear();	// clear grid so that selection doesn't get lost
				RefreshGrid();
			}
		}

		private void OnUnhideAllPackagesClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			PlayFlowController.Singleton.UnhideAllLibraryPackages();
			mBinGridControl.Clear();
			RefreshGrid();
		}
		#endregion

		#region <Public methods>
		/// <summary>
		/// The open or close sound plays only on a real change, so repeated calls with the same
		/// value stay silent.
		/// </summary>
		public void Show(bool show)
		{
			if (Visible != show)
			{
				if (show)
				{
					Audio.StartSound("ui_hardwindow_open");
				}
				else
				{
					Audio.StartSound("ui_hardwindow_close");
				}

				Visible = show;
			}
		}

		public void BinNeedsUpdate()
		{
			// Only the cached list reference is replaced, and the grid shows it at the next
			// RefreshGrid.
			mExportBin = BinModel.ExportBinContents;
		}

		public void Reset()
		{
			// Clearing the selection first means SortExportBin finds nothing to restore, so
			// RefreshGrid takes its fallback path, which only scrolls.
			if (mBinGridControl != null)
			{
				mBinGridControl.SelectedItem = -1;
				mCurrBinItem = null;

				// force the refresh now so that the controller carousel sync works
				RefreshGrid();
			}
		}

		public void SelectMatchingHousehold(ulong householdId)
		{
			// The chosen index is pushed straight to the controller by reusing the selection
			// handler.
			mBinGridControl.SelectedItem = FindMatchingHouseholdIndex(householdId);
			OnGridSelectionChange(null,null);
		}

		public uint BinFilter { set { mBinFilter = value; } }

		/// <summary>
		/// Rect.Empty is returned unless a cell is selected and currently scrolled into view. The
		/// cell's corners are converted through its parent because Area is relative to that parent.
		/// </summary>
		public Sims3.SimIFace.Rect SelectedItemArea
		{
			get
			{
				Sims3.SimIFace.Rect rect = Sims3.SimIFace.Rect.Empty;
				if ((mBinGridControl.SelectedItem != -1) && (mBinGridControl.InternalGrid.IsCellVisible(mBinGridControl.SelectedItem, 0) == true))
				{
					WindowBase item = mBinGridControl.Items[mBinGridControl.SelectedItem].mWin;
					WindowBase grid = item.Parent;
					
					rect = new Sims3.SimIFace.Rect(grid.WindowToScreen(item.Area.TopLeft), grid.WindowToScreen(item.Area.BottomRight));
				}

				return rect;
			}
		}

		public UIImage SelectedItemImage
		{
			get
			{
				// Null is returned when nothing is selected or when the cell's thumbnail has no
				// image drawable.
				UIImage image = null;
				if (mBinGridControl.SelectedItem != -1)
				{
					WindowBase item = mBinGridControl.Items[mBinGridControl.SelectedItem].mWin;
					Sims3.UI.Window thumb = item.GetChildByID((uint)ControlIDs.GridItemHouseholdThumb, true) as Sims3.UI.Window;
					if (thumb != null)
					{
						ImageDrawable drawable = thumb.Drawable as ImageDrawable;
						if (drawable != null)
						{
							image = drawable.Image;
						}
					}
				}

				return image;
			}
		}

		public Sims3.SimIFace.Vector2 SelectedItemHouseIconPosition
		{
			get
			{
				// OutOfWorld signals no usable position, for example when the selection is
				// scrolled out of view or the cell has no house icon.
				Sims3.SimIFace.Vector2 position = Sims3.SimIFace.Vector2.OutOfWorld;
				if ((mBinGridControl.SelectedItem != -1) && (mBinGridControl.InternalGrid.IsCellVisible(mBinGridControl.SelectedItem, 0) == true))
				{
					WindowBase item = mBinGridControl.Items[mBinGridControl.SelectedItem].mWin;
					if (item != null)
					{
						WindowBase houseIcon = item.GetChildByID((uint)ControlIDs.HasPropertyIcon, true);
						if(houseIcon != null)
						{
							position = houseIcon.Parent.WindowToScreen(houseIcon.Area.Center());
						}
					}
				}

				return position;
			}
		}

		public bool SelectMatchingGridItem(IExportBinContents binitem)
		{
			// The match uses the identical object, not matching household data, so an entry from a
			// re-read bin list may not be found.
			int index = FindMatchingGridItemIndex(binitem);
			if(index == -1)
			{
				return false;
			}

			mBinGridControl.SelectedItem = index;
			mBinGridControl.ShowSelectedItem(true);
			return true;
		}

		public IExportBinContents FindGridItemByContentId(ulong contentID)
		{
			// The search runs over the whole bin list, including entries the filters kept out of
			// the grid.
			foreach(IExportBinContents item in mExportBin)
			{
				if(item.ContentId == contentID)
				{
					return item;
				}
			}

			return null;
		}
		#endregion

		#region <Private methods>
		private void GridSelection(IExportBinContents binItem)
		{
			// The entry is remembered locally and forwarded to the controller in the same step.
			mCurrBinItem = binItem;
			Controller.BinSelection(binItem);
		}

		private void RefreshGrid()
		{
			if ((mBinGridControl != null) && (mExportBin != null))
			{
				// The selected entry is captured before the grid is cleared, because Clear and
				// rebuild would otherwise lose it.
				IExportBinContents currBinItem = SortExportBin(mExportBin);

				int currSelectedItem = 0;
				int unused = 0;
				bool hasNonBaseGameItems = false;
				mBinGridControl.InternalGrid.GetFirstVisibleCell(ref currSelectedItem, ref unused);
				// This is the last cell in the first visible row. For example, a first visible
				// cell of 8 with 4 visible columns gives 11, and this index anchors the scroll
				// position when the old selection can't be restored.
				currSelectedItem = currSelectedItem + ((int)mBinGridControl.VisibleColumns - 1);

				// * hide the grid while adding items so that scrolling can
				//   occur properly once the grid is visible.
				mBinGridControl.Visible = false;
				// The old count lets the fallback step back by one when entries have disappeared.
				int prevCount = mBinGridControl.Count;
				mBinGridControl.Clear();

				// add an item to the grid control window
				foreach (IExportBinContents item in mExportBin)
				{
					// Skip downloaded content for disabled categories
					if (UIUtils.IsContentTypeDisabled((ResourceKeyContentCategory)item.DownloadType))
					{
						continue;
					}

					// skip sims if the player doesn't have the expansion pack
					if (GameUtils.IsInstalled(ProductVersion.EP5) == false)
					{
						// Without ProductVersion.EP5, a household is skipped if any of its sims
						// has a species other than None or Human.
						bool hasSims = false;
						foreach (UISimInfo sim in item.HouseholdSims)
						{
							if ((sim.Species != CASAgeGenderFlags.None) && (sim.Species != CASAgeGenderFlags.Human))
							{
								hasSims = true;
								break;
							}
						}

						if (hasSims == true)
						{
							continue;
						}
					}

					// The custom-content availability flag counts only entries that pass the type
					// filter, whether or not custom-only mode is on.
					if (((uint)item.Type & mBinFilter) != 0)
					{
						if(UIUtils.IsCustomFiltered((ResourceKeyContentCategory)item.DownloadType))
						{
							hasNonBaseGameItems = true;
						}

						if ((!mCustomContentOnly) || (UIUtils.IsCustomFiltered((ResourceKeyContentCategory)item.DownloadType) == true))
						{
							AddGridItem(item);
						}
					}
				}

				// find the selected store item in our new content
				if (SelectMatchingGridItem(currBinItem) == false)
				{
					// Example: with 12 cells before and 11 after, an anchor of 11 drops to 10,
					// which is still within range and gets selected.
					if (mBinGridControl.Count < prevCount)
					{
						currSelectedItem--;
					}

					// no match found, select the previous index, at the end of the grid if we can't find it.
					mBinGridControl.SelectedItem = currSelectedItem < mBinGridControl.Count ? currSelectedItem : mBinGridControl.Count;
					// The grid is scrolled to the anchor and the selection is then cleared, so the
					// view keeps its place with nothing selected.
					mBinGridControl.ShowSelectedItem(true);
					mBinGridControl.SelectedItem = -1;
				}

				mBinGridControl.Visible = true;

				// The custom-content toggle is usable only when at least one filtered entry is
				// non-base-game content.
				mCustomContent.Enabled = hasNonBaseGameItems;

				// If custom-only mode leaves the grid empty, the mode and button are turned off so
				// the player is not stuck with an empty list.
				if((mCustomContentOnly) && (mBinGridControl.Count == 0))
				{
					mCustomContentOnly = false;
					mCustomContent.Selected = false;
				}

				if(mUnhideAllPackagesButton != null)
				{
					mUnhideAllPackagesButton.Enabled = Responder.Instance.EditTownModel.IsAnyExportBinPackageHidden();
				}
			}
		}

		private void AddGridItem(IExportBinContents binItem)
		{
			// Each cell loads its own copy of the item layout, so the cells do not share windows.
			Layout layout = UIManager.LoadLayout(mItemLayoutKey);
			Window item = layout.GetWindowByExportID(1) as Window;
			if (item != null)
			{
				item.CreateTooltipCallbackFunction = CreateItemTooltip;
				// The tooltip callback reads the bin entry back from this tag.
				item.Tag = binItem;

				Window icon = item.GetChildByID((uint)ControlIDs.HasPropertyIcon, true) as Window;
				if (icon != null)
				{
					// A LotId of ulong.MaxValue hides the house icon for that entry.
					icon.Visible = (binItem.LotId != ulong.MaxValue);
				}

				SetCustomContentIcon(item, binItem.DownloadType);
				RefreshGridThumbnail(item, binItem);

				// grid will send us the actual index... no need to specify it
				mBinGridControl.AddItem(new ItemGridCellItem(item, binItem));
			}
		}

		private void SetCustomContentIcon(WindowBase itemWindow, int binDownloadType)
		{
			CustomContentIcon icon = itemWindow.GetChildByID((uint)ControlIDs.CustomContentIcon, true) as CustomContentIcon;
			if (icon != null)
			{
				icon.ContentType = (ResourceKeyContentCategory)binDownloadType;
			}
		}

		private void RefreshGridThumbnail(WindowBase itemWindow, IExportBinContents binItem)
		{
			// An entry whose HouseholdId is ulong.MaxValue gets no thumbnail, and the layout's
			// default image stays in place.
			if (binItem.HouseholdId != ulong.MaxValue)
			{
				// fetch house thumbnail using group id
				Sims3.SimIFace.ResourceKey key = new Sims3.SimIFace.ResourceKey(binItem.HouseholdId, 0x0B3A415Eu, 0);
				Sims3.UI.Window thumb = itemWindow.GetChildByID((uint)ControlIDs.GridItemHouseholdThumb, true) as Sims3.UI.Window;
				if ((thumb != null) && (key != Sims3.SimIFace.ResourceKey.kInvalidResourceKey))
				{
					ImageDrawable drawable = thumb.Drawable as ImageDrawable;
					if (drawable != null)
					{
						Sims3.SimIFace.ThumbnailKey key2 = new Sims3.SimIFace.ThumbnailKey(key, Sims3.SimIFace.ThumbnailSize.Small);
						drawable.Image = UIManager.GetThumbnailImage(key2);
						thumb.Invalidate();
					}
				}
			}
		}

		/// @return The index of the matching item or -1 if not found.
		private int FindMatchingGridItemIndex(IExportBinContents binItem)
		{
			// Returns -1 for a null entry as well as for an entry with no match.
			int foundIndex = -1;

			if(binItem != null)
			{
				List<ItemGridCellItem> ItemList = mBinGridControl.Items;

				for (int index = 0; index < ItemList.Count; ++index)
				{
					ItemGridCellItem item = ItemList[index];
					if ((object)binItem == item.mTag)
					{
						foundIndex = index;
						break;
					}
				}
			}

			return foundIndex;
		}

		private int FindMatchingHouseholdIndex(ulong householdId)
		{
			int foundIndex = -1;

			// A HouseholdId of ulong.MaxValue is never searched and returns -1, and the first
			// matching cell wins.
			if(householdId != ulong.MaxValue)
			{
				List<ItemGridCellItem> ItemList = mBinGridControl.Items;

				for (int index = 0; index < ItemList.Count; ++index)
				{
					ItemGridCellItem item = ItemList[index];
					IExportBinContents binitem = item.mTag as IExportBinContents;

					if((binitem != null) && (householdId == binitem.HouseholdId))
					{
						foundIndex = index;
						break;
					}
				}
			}

			return foundIndex;
		}

		/// Model accessor
		private IPlayFlowModel Model
		{
			get { return Responder.Instance.PlayFlowModel; }
		}
		private IBinModel BinModel
		{
			get { return Responder.Instance.BinModel; }
		}

		private PlayFlowController Controller
		{
			get { return PlayFlowController.Singleton; }
		}

		/// @return the current ExportBinContents item
		private IExportBinContents SortExportBin(List<IExportBinContents> exportBin)
		{
			// The selection is read through the grid's current state, before the list is
			// reordered.
			IExportBinContents currBinItem = null;
			if(mBinGridControl.SelectedItem != -1)
			{
				currBinItem = mBinGridControl.SelectedTag as IExportBinContents;
			}

			if(mComparer != null)
			{
				exportBin.Sort(mComparer);
			}

			return currBinItem;
		}

		private Tooltip CreateItemTooltip(Sims3.SimIFace.Vector2 mousePosition, WindowBase parent, ref Sims3.SimIFace.Vector2 tooltipPosition)
		{
			Tooltip newTooltip = null;

			// A cell without a bin-entry tag gets no tooltip.
			IExportBinContents binItem = parent.Tag as IExportBinContents;
			if(binItem != null)
			{
				newTooltip = new PlayFlowBinTooltip(binItem);
			}

			return newTooltip;
		}
		#endregion
	}
	///////////////////////////////////////////////////////////////////////////
}
