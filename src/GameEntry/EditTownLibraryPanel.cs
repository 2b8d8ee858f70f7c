/*
 * Shows the town's export bin (saved households, empty houses and community lots) as a grid of
 * thumbnail cells in the edit-town library panel, filtered by lot type and optionally by custom
 * content. Init finds the controls, hooks up button and model events and fills the grid.
 * PopulateGrid reads the bin list from the model, sorts it, keeps only items that pass ItemFilter
 * and builds one cell per item through AddGridItem and SetThumbnail. The bin-update event and the
 * filter and unhide buttons all rebuild the grid the same way. Clicking a cell makes that item the
 * model's current selection.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.GameEntry;

namespace Sims3.UI.GameEntry
{
	internal class EditTownLibraryPanel : Window
	{
		enum ControlIDs : uint
		{
			Base					= 0x43A1F900,
			Grid					= 0x43A1F901,
			ShowHouseholds			= 0x43A1F902,
			ShowEmptyHouses			= 0x43A1F903,
			ShowCommunityLots		= 0x43A1F904,
			ShowCustomContent		= 0x43A1F905,
			UnhideAllPackages		= 0x43A1F906,
			CASButton				= 0x53AFAD24,
			CASPButton				= 0x53AFAD25
		};

		/// <summary>
		/// The lot-type values 1, 2 and 3 are a two-bit code rather than separate flags (3 equals
		/// 1|2, hence the mask of 3), so only one lot type is active at a time; ShowCustomContent
		/// is an independent bit above them.
		/// </summary>
		enum FilterState : uint
		{
			ShowHouseholds				= 0x00000001,
			ShowEmptyHouses				= 0x00000002,
			ShowCommunityLots			= 0x00000003,
			ShowLotTypeMask				= 0x00000003,
			ShowCustomContent			= 0x00000004
		}

		private class GridComparer : System.Collections.Generic.IComparer<UIBinInfo>
		{
			#region IComparer<UIBinInfo> Members

			/// <summary>
			/// Sorting by a field is descending for ModifiedTime, ExportTime, Funds and Difficulty
			/// and ascending for Name; clearing mForwards reverses any of them.
			/// </summary>
			public enum SortType
			{
				ModifiedTime,
				ExportTime,
				Name,
				Funds,
				Difficulty
			};

			SortType mSortType;
			bool mForwards = true;
			/// <summary>
			/// Setting the same sort type twice in a row flips the direction; choosing a different
			/// type resets it to forwards.
			/// </summary>
			public SortType SortBy
			{
				set
				{
					if (mSortType == value)
					{
						mForwards = !mForwards;
					}
					else
					{
						mForwards = true;
					}
					mSortType = value;
				}
			}

			/// <summary>
			/// With mForwards false the two items are swapped, which reverses the order without
			/// changing each case. Example for Funds: item1 has 500 and item2 has 2000, so the
			/// result is 2000 - 500 = 1500, which is positive and puts the richer item first.
			/// </summary>
			public	int	Compare(UIBinInfo binItem1, UIBinInfo binItem2)
			{
				UIBinInfo	_binItem1 = binItem1;
				UIBinInfo	_binItem2 = binItem2;
				if (!mForwards)
				{
					_binItem1 = binItem2;
					_binItem2 = binItem1;
				}
				
				switch (mSortType)
				{
					case SortType.Name:
						return Sims3.SimIFace.EAText.Comparer.Compare(
							_binItem1.HouseholdName != null ? _binItem1.HouseholdName : "",
							_binItem2.HouseholdName != null ? _binItem2.HouseholdName : "");

					case SortType.Funds:
						return (_binItem2.HouseholdFunds - _binItem1.HouseholdFunds);

					case SortType.Difficulty:
						return (_binItem2.HouseholdDifficulty - _binItem1.HouseholdDifficulty);

					case SortType.ExportTime:
						return (DateTime.Compare(_binItem2.ExportDate, _binItem1.ExportDate));

					case SortType.ModifiedTime:
						return (DateTime.Compare(_binItem2.ModifiedDate, _binItem1.ModifiedDate));
					default:
						return 0;
				}
			}

			#endregion
		};

		/// <summary>
		/// The layout and the live panel are static, so only one panel exists at a time; Init sets
		/// sInstance, and Unload and Dispose clear it.
		/// </summary>
		static Layout				sLayout = null;
		static EditTownLibraryPanel	sInstance = null;

		IEditTownModel				mModel;
		Button						mCASButton;
		Button						mCustomButton;
		Button						mUnhideAllPackagesButton;


		ItemGrid					mGrid;

		/// <summary>
		/// Starts on the households view with custom-content filtering off.
		/// </summary>
		uint						mFilterState = (uint)FilterState.ShowHouseholds;

		internal static void Load()
		{
			// Load the panel
			ResourceKey key = ResourceKey.CreateUILayoutKey("EditTownLibraryPanel", 0);
			sLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.GameEntry);
		}
	
		internal static void Unload()
		{
			sInstance = null;

			if (sLayout != null)
			{
				sLayout.Shutdown();
				sLayout.Dispose();
				sLayout = null;
			}
		}

		internal static EditTownLibraryPanel Instance
		{
			get
			{
				return sInstance;
			}
		}

		/// <summary>
		/// The model is captured once here and used for the panel's whole life, including
		/// unsubscribing in Dispose.
		/// </summary>
		public EditTownLibraryPanel(uint winHandle) : base(winHandle)
		{
			mModel = Responder.Instance.EditTownModel;
		}

		public override void Init()
		{
			sInstance = this;

			// do default base class initialisation
			base.Init();
			mGrid = GetChildByID((uint)ControlIDs.Grid, true) as ItemGrid;			
			
			// setup grid event handling
			mGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnGridClick);

			// setup filter buttons
			Button filterButton = GetChildByID((uint)ControlIDs.ShowHouseholds, true) as Button;
			filterButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnFilterClick);
			// In edit-in-game-from-WB mode the households filter is unavailable, and the
			// empty-houses view becomes the starting filter below.
			if (World.IsEditInGameFromWBMode())
			{
				filterButton.Enabled = false;
				filterButton.Selected = false;
			}
			filterButton = GetChildByID((uint)ControlIDs.ShowEmptyHouses, true) as Button;
			filterButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnFilterClick);
			if (World.IsEditInGameFromWBMode())
			{
				filterButton.Selected = true;
				mFilterState = (uint)FilterState.ShowEmptyHouses;
			}
			filterButton = GetChildByID((uint)ControlIDs.ShowCommunityLots, true) as Button;
			filterButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnFilterClick);

			mCustomButton = GetChildByID((uint)ControlIDs.ShowCustomContent, true) as Button;
			mCustomButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnFilterClick);

			mUnhideAllPackagesButton = GetChildByID( (uint)ControlIDs.UnhideAllPackages, true ) as Button;
			if( mUnhideAllPackagesButton != null )
			{
				mUnhideAllPackagesButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnUnhideAllPackagesClick);
			}
	
			// Only one of the two CAS buttons is wired up, chosen by whether EP5 is installed; the
			// other keeps its layout defaults.
			if( Sims3.SimIFace.GameUtils.IsInstalled( ProductVersion.EP5 ) )
			{
				mCASButton = GetChildByID( (uint)ControlIDs.CASPButton, true ) as Button;
			}
            else
            {
                mCASButton = GetChildByID((uint)ControlIDs.CASButton, true) as Button;
            }

			if (World.IsEditInGameFromWBMode())
			{
				mCASButton.Enabled = false;
			}

			mCASButton.Visible = true;
			mCASButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCASClick);

			// populate the grid with current export bin items
			PopulateGrid();

			// Subscriptions are made after the first PopulateGrid, and Dispose removes them; a new
			// delegate over the same method and target compares equal, so the removal matches.
			Responder.Instance.BinModel.OnUpdateExportBin += new UpdateBinDelegate(OnExportBinChanged);

			// register for selection events
			mModel.ItemSelected += new EditTownItemSelection(OnItemSelected);
		}

		public override void Dispose()
		{
			sInstance = null;
			
			// unregister selection events
			mModel.ItemSelected -= new EditTownItemSelection(OnItemSelected);

			Responder.Instance.BinModel.OnUpdateExportBin -= new UpdateBinDelegate(OnExportBinChanged);

			// do Window base destruction
			base.Dispose();
		}

		/// <summary>
		/// Clicks in this grid report InfoSource.Library, so they keep their highlight, while a
		/// selection made anywhere else clears it.
		/// </summary>
		void OnItemSelected(UIBinInfo info, InfoSource source)
		{
			// deselect the item if the selection has changed and didn't come
			// from this panel
			if(source != InfoSource.Library)
			{
				mGrid.SelectedItem = -1;
			}
		}

		#region Library Management
		void OnExportBinChanged(List<UIBinInfo> uiBinInfo)
		{
			PopulateGrid();
		}

		#endregion

		void OnGridClick(ItemGrid sender, ItemGridCellClickEvent itemClicked)
		{
			// Each cell's tag is the UIBinInfo passed to AddGridItem; a cell without one is
			// ignored.
			UIBinInfo tag = itemClicked.mTag as UIBinInfo;
			
			if( tag != null )
			{
				Audio.StartSound("ui_tertiary_button");

				EditTownTool.CurrentTool = EditTownDefaultTool.Instance;

				mModel.SetCurrentSelection(tag, InfoSource.Library);
			}
		}

		void OnFilterClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// A lot-type button keeps only the custom-content bit and ORs in its own code,
			// replacing the previous lot type. Example: state 5 (households plus custom) and a
			// click on empty houses gives (5 & 4) | 2 = 6.
			switch((ControlIDs)sender.ID)
			{
				case ControlIDs.ShowHouseholds:
					mFilterState = (mFilterState & (uint)FilterState.ShowCustomContent) | (uint)FilterState.ShowHouseholds;
					break;
				case ControlIDs.ShowEmptyHouses:
					mFilterState = (mFilterState & (uint)FilterState.ShowCustomContent) | (uint)FilterState.ShowEmptyHouses;
					break;
				case ControlIDs.ShowCommunityLots:
					mFilterState = (mFilterState & (uint)FilterState.ShowCustomContent) | (uint)FilterState.ShowCommunityLots;
					break;
				case ControlIDs.ShowCustomContent:
					// The custom-content bit follows the toggle button's Selected state rather
					// than being flipped here.
					Button button = sender as Button;
					if(button.Selected)
					{
						mFilterState = mFilterState | (uint)FilterState.ShowCustomContent;
					}
					else
					{
						mFilterState = mFilterState & (uint)~FilterState.ShowCustomContent;
					}
					break;
			}

			mGrid.Clear();
			PopulateGrid();
		}


		void OnUnhideAllPackagesClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// PopulateGrid also re-evaluates whether the unhide button stays enabled, from the
			// model's hidden-package state.
			EditTownController.Instance.UnhideAllLibraryPackages();
			mGrid.Clear();
			PopulateGrid();
		}

		void OnCASClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// The transition runs later as a one-shot simulator task instead of inside the click
			// handler.
			Simulator.AddObject(new OneShotFunctionTask(this.GotoCASMode));
		}

		void GotoCASMode()
		{
			if (!EditTownPuck.Instance.ExitingGameEntry)
			{
				// Disable the back button - if we fail to transition the back 
				// button will be reenabled
				EditTownPuck.Instance.UpdateBackButton(true);

				if(!mModel.TransitionToCAS())
				{
					// Something isn't right - reenable back button
					EditTownPuck.Instance.UpdateBackButton(false);
				}
			}	
		}

		#region Grid Management
		void PopulateGrid()
		{
			int selectedItemCol=0;
			int selectedItemRow=0;
			// Keeps the scroll position across a rebuild: the index of the last visible column is
			// taken as an anchor, then reselected and scrolled into view. Example: first visible
			// column 4 with 5 visible columns gives 8; if the list shrank it becomes 7.
			mGrid.InternalGrid.GetFirstVisibleCell(ref selectedItemCol, ref selectedItemRow);
			selectedItemCol += (int)mGrid.VisibleColumns - 1;

			// get the current export
			List<UIBinInfo> exportBin = mModel.GetExportBinInfoList();

			SortExportBin(exportBin);

			int pastCount = mGrid.Count;

			mGrid.Clear();

			bool hasCustomContent = false;

			foreach(UIBinInfo info in exportBin)
			{
				if(ItemFilter(info))
				{
					AddGridItem(info, ref hasCustomContent);
				}
			}

			if (mGrid.Count < pastCount)
			{
				selectedItemCol--;
			}
			// The anchor is clamped to Count; the selection is then cleared so only the scroll
			// position survives, not a highlight.
			mGrid.SelectedItem = (selectedItemCol < mGrid.Count)?selectedItemCol:mGrid.Count;
			mGrid.ShowSelectedItem(true);
			mGrid.SelectedItem = -1;

			// The custom-content toggle is enabled only if at least one item added in this pass
			// has custom content, so it reflects the filtered list.
			mCustomButton.Enabled = hasCustomContent;

			if (mUnhideAllPackagesButton != null)
			{
				mUnhideAllPackagesButton.Enabled = mModel.IsAnyExportBinPackageHidden();
			}

			// reset filter if the filtered list is empty
			if((mFilterState & (uint)FilterState.ShowCustomContent) != 0 && mGrid.Count == 0)
			{
				mFilterState = mFilterState & (uint)~FilterState.ShowCustomContent;
				mCustomButton.Selected = false;
				PopulateGrid();
			}
		}

		/// <summary>
		/// Rejects, in order: items that are not custom content while that filter is on, disabled
		/// content types, and (without EP5, in the households view) households with any non-human
		/// sim. What remains must match the active lot-type code exactly.
		/// </summary>
		bool ItemFilter(UIBinInfo item)
		{
			if((mFilterState & (uint)FilterState.ShowCustomContent) != 0 && !UIUtils.IsCustomFiltered((ResourceKeyContentCategory)(item.DownloadType)))
			{
				return false;
			}

			if (UIUtils.IsContentTypeDisabled((ResourceKeyContentCategory)item.DownloadType))
			{
				return false;
			}

			uint maskedFilterState = mFilterState & ~((uint)FilterState.ShowCustomContent);
			if (!GameUtils.IsInstalled(ProductVersion.EP5) && maskedFilterState == (uint)FilterState.ShowHouseholds)
			{
				foreach (UISimInfo sim in item.HouseholdSims)
				{
					if (sim.Species != CASAgeGenderFlags.None &&
						sim.Species != CASAgeGenderFlags.Human)
					{
						return false;
					}
				}
			}

			// maskedFilterState has no custom bit here, so it is one of the lot-type codes;
			// anything else matches nothing.
			switch((FilterState)maskedFilterState)
			{
				case FilterState.ShowHouseholds:
					return item.LotTypeFilter == (int)Lot.FilterFlags.Households;

				case FilterState.ShowEmptyHouses:
					return item.LotTypeFilter == (int)Lot.FilterFlags.EmptyHousesCards;

				case FilterState.ShowCommunityLots:
					return item.LotTypeFilter == (int)Lot.FilterFlags.LotsCards;

				default:
					return false;
			}
		}

		void SortExportBin(List<UIBinInfo> exportBin)
		{
			// A fresh comparer has its default type, ModifiedTime, going forwards, so the bin is
			// always shown most recently modified first.
			GridComparer comparer = new GridComparer();

			exportBin.Sort(comparer);
		}

		void AddGridItem(UIBinInfo binItem, ref bool hasCustomContent)
		{
			ResourceKey layoutID = ResourceKey.CreateUILayoutKey("PlayFlowBinGridItem", 0);
			// Every cell gets its own instance of the item layout; if the layout yields no window,
			// the item is silently skipped.
			Window itemLayout = UIManager.LoadLayout(layoutID).GetWindowByExportID(1) as Window;

			if (itemLayout != null)
			{
				binItem.mWinHandle = itemLayout.WinHandle;

				switch(binItem.BinType)
				{
					case ExportBinType.Household:
					case ExportBinType.HouseholdLot:
						itemLayout.TooltipText = binItem.HouseholdName;
						break;
					case ExportBinType.Lot:
						// Lot tooltips fall back to the address when the name is empty; a non-zero
						// commercial subtype adds its localized name, on a new line when text is
						// already present.
						if (!String.IsNullOrEmpty(binItem.LotName))
						{
							itemLayout.TooltipText = binItem.LotName;
						}
						else
						{
							itemLayout.TooltipText = binItem.LotAddress;
						}

						if (binItem.CommercialLotSubType != ((CommercialLotSubType)0u))
						{
							string subTypeName = Responder.Instance.EditTownModel.CommercialSubTypeLocalizedName(binItem.CommercialLotSubType);
							if (!String.IsNullOrEmpty(itemLayout.TooltipText))
							{
								itemLayout.TooltipText += "\n";
							}
							itemLayout.TooltipText += subTypeName;
						}
						break;
				}

				// add to the grid
				mGrid.AddItem(new ItemGridCellItem(itemLayout, binItem));

				// look up sub windows
				Window thumbnail = itemLayout.GetChildByID((uint)ExportBinItemLayout.ControlIDs.Thumbnail, true) as Window;
				Window lotIcon = itemLayout.GetChildByID((uint)ExportBinItemLayout.ControlIDs.LotIcon, true) as Window;
				CustomContentIcon ccIcon = itemLayout.GetChildByID((uint)ExportBinItemLayout.ControlIDs.CustomContentIcon, true) as CustomContentIcon;

				// set thumbnail
				if (thumbnail != null && lotIcon != null && ccIcon != null)
				{
					SetThumbnail(thumbnail, lotIcon, ccIcon, binItem);
				}

				// The content type set in SetThumbnail determines IsCustomContent, so this check
				// comes after that call.
				if(ccIcon.IsCustomContent)
				{
					hasCustomContent = true;
				}
			}
		}



		void SetThumbnail(Window thumbnail, Window lotIcon, CustomContentIcon ccIcon, UIBinInfo info)
		{
			ImageDrawable imgDrawable = thumbnail.Drawable as ImageDrawable;
			if (imgDrawable != null)
			{
				// ulong.MaxValue marks a missing id. A household thumbnail takes priority; the lot
				// icon is shown only when that household also has a lot.
				if(info.HouseholdId != (ulong.MaxValue))
				{
					ResourceKey householdKey = new ResourceKey(info.HouseholdId, 0x0B3A415E, 0);
					ThumbnailKey householdThumbnail = new ThumbnailKey(householdKey, ThumbnailSize.Medium);

					imgDrawable.Image = UIManager.GetThumbnailImage(householdThumbnail);
					ccIcon.ContentType = (ResourceKeyContentCategory)info.DownloadType;
					lotIcon.Visible = (info.LotId != ulong.MaxValue);
				}
				else if(info.LotId != (ulong.MaxValue))
				{
					ResourceKey lotKey = new ResourceKey(info.LotId, 0x436FEE4C, 0);
					ThumbnailKey lotThumbnail = new ThumbnailKey(lotKey, ThumbnailSize.Medium);

					imgDrawable.Image = UIManager.GetThumbnailImage(lotThumbnail);
					ccIcon.ContentType = (ResourceKeyContentCategory)info.DownloadType;
					lotIcon.Visible = false;
				}
				else
				{
					// With neither id, the image is cleared and the custom-content icon keeps
					// whatever content type it already had.
					imgDrawable.Image = null;
				}

			}
		}

		#endregion

	}
}
