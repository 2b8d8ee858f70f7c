/*
 * Drives the buy catalog's category, subcategory and room tabs and keeps the current filter fields
 * in step with what the player picks. Picking a category or catalog rebuilds the tab strip in
 * OnSelectCategory, and OnTabSelect turns the chosen tab into filter masks that it saves in
 * mBuyModel. Choosing a room tab hands control to the room-button panel, where
 * DisableEmptyCategories and a delayed OpenDefaultByRoomObject pick a usable button. Subcategory
 * bits are split across two 64-bit masks at BUY_SUBCATEGORY_HIGHEST_BIT, and every flag test here
 * uses that same split. Helpers map filters and products back to tabs and buttons, and the
 * inventory-drag helpers delete objects that were dragged out of the family inventory.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI.Hud;
using Sims3.SimIFace.BuildBuy;
using Sims3.UI;

namespace Sims3.UI
{
    public partial class BuyController : Window, ITooltippable
    {
        /// <summary>
        /// Resets the room filter and every subcategory filter, then rebuilds the tab strip for the
        /// chosen category. A subcategory gets no tab when both featured store items and owned
        /// products are empty under the new filters. Finally it restores the last tab used for this
        /// category and shows the grid.
        /// </summary>
        void OnSelectCategory(Category category)
		{
			mCurrRoomFilter = ROOM_CATEGORY_ALL;

			// A named category maps to one bit, so a category with mFlagBit 3 gives a filter of 8.
			mCurrCategoryFilter = (uint)((category.mName == "All") ? (int)BUY_CATEGORY_ALL : (1 << category.mFlagBit));

			if (mCurrCategoryFilter == 8192u) // Vehicles
				Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.Vehicles);

			// Saved under the current catalog button ID, which OnCatalogButtonClick records before
			// the category is chosen.
			mBuyModel.SetLastCategoryFilter(mBuyModel.GetBuildCurrCatalogButtonId(), mCurrCategoryFilter);

			// These resets come before the tab loop because the empty-subcategory queries below
			// read mCurrRoomSubCategoryFilter and the room filter set above.
			mCurrSubCategoryFilter = BUY_SUBCATEGORY_ALL;
			mCurrSubCategory2Filter = BUY_SUBCATEGORY_ALL;
			mCurrRoomSubCategoryFilter = BUY_ROOM_SUBCATEGORY_ALL;
			mCurrRoomSubCategoryFilterParts = null;

			// Tabs from the previous category are dropped, so the loop below builds the whole
			// strip again.
			mTabContainer.RemoveAllTabs();

			ulong tab = 0, tab2 = 0;
			// Read before any tab is added. The saved pair is used after Flush, once the new tabs
			// exist.
			bool bPrevFilterValid = mBuyModel.GetLastSubCategoryFilter(mCurrCategoryFilter, ref tab, ref tab2);

			ResourceKey tabControlKey = ResourceKey.kInvalidResourceKey;
			TabControl tabControl = null;

			foreach (SubCategory subCategory in category.mSubCategoryList)
			{
				ulong subCatTabValue = 0;
				ulong subCat2TabValue = 0;
				// Bits up to BUY_SUBCATEGORY_HIGHEST_BIT go in the first mask. Higher bits are
				// rebased into the second mask, so a bit two above the limit becomes 1 << 2 = 4
				// there.
				if (subCategory.mFlagBit <= BUY_SUBCATEGORY_HIGHEST_BIT)
				{
					subCatTabValue = (ulong)1 << subCategory.mFlagBit;
				}
				else
				{
					subCat2TabValue = (ulong)1 << (subCategory.mFlagBit - BUY_SUBCATEGORY_HIGHEST_BIT);
				}

				// Only subcategories in this fixed first-mask set are checked for emptiness. The
				// query uses the subcategory's own bit and leaves the second mask at ALL.
				if ((subCatTabValue & 0x1F80010010040102UL) != 0)
				{
					List<object> packages = Responder.Instance.StoreUI.GetBBFeaturedStoreItems(mCurrCategoryFilter,
			                                                                               BUILD_CATEGORY_ALL,
			                                                                               subCatTabValue,
			                                                                               BUY_SUBCATEGORY_ALL,
			                                                                               mCurrRoomSubCategoryFilter,
			                                                                               0,
			                                                                               mCurrRoomFilter,
			                                                                               mRoomCategoryFlagsToExclude,
			                                                                               0);
					// Store featured items and owned products are counted together, so a tab is
					// kept if either source has something.
					packages.AddRange(UserToolUtils.GetObjectProductListFiltered(mCurrCategoryFilter,
					                                                             BUILD_CATEGORY_ALL,
					                                                             subCatTabValue,
					                                                             BUY_SUBCATEGORY_ALL,
					                                                             mCurrRoomSubCategoryFilter,
					                                                             0,
					                                                             mCurrRoomFilter,
					                                                             mRoomCategoryFlagsToExclude,
					                                                             0));
					if (packages.Count == 0)
						continue;
				}
				else if ((subCat2TabValue & 8UL) != 0)
				{
					List<object> packages = Responder.Instance.StoreUI.GetBBFeaturedStoreItems(mCurrCategoryFilter,
			                                                                               BUILD_CATEGORY_ALL,
			                                                                               BUY_SUBCATEGORY_ALL,
			                                                                               subCat2TabValue,
			                                                                               mCurrRoomSubCategoryFilter,
			                                                                               0,
			                                                                               mCurrRoomFilter,
			                                                                               mRoomCategoryFlagsToExclude,
			                                                                               0);
					packages.AddRange(UserToolUtils.GetObjectProductListFiltered(mCurrCategoryFilter,
					                                                             BUILD_CATEGORY_ALL,
					                                                             BUY_SUBCATEGORY_ALL,
					                                                             subCat2TabValue,
					                                                             mCurrRoomSubCategoryFilter,
					                                                             0,
					                                                             mCurrRoomFilter,
					                                                             mRoomCategoryFlagsToExclude,
					                                                             0));
					if (packages.Count == 0)
						continue;
				}

				// When EP1 is missing, a subcategory with bit 16 in the first mask is also dropped
				// if it has no items. It is tested here even if the check above already passed.
				if (!GameUtils.IsInstalled(ProductVersion.EP1))
				{
					if ((subCatTabValue & 16UL) != 0)
					{
						List<object> packages = Responder.Instance.StoreUI.GetBBFeaturedStoreItems(mCurrCategoryFilter,
				                                                                               BUILD_CATEGORY_ALL,
				                                                                               subCatTabValue,
				                                                                               subCat2TabValue,
				                                                                               mCurrRoomSubCategoryFilter,
				                                                                               0,
				                                                                               mCurrRoomFilter,
				                                                                               mRoomCategoryFlagsToExclude,
				                                                                               0);
						packages.AddRange(UserToolUtils.GetObjectProductListFiltered(mCurrCategoryFilter,
						                                                             BUILD_CATEGORY_ALL,
						                                                             subCatTabValue,
						                                                             subCat2TabValue,
						                                                             mCurrRoomSubCategoryFilter,
						                                                             0,
						                                                             mCurrRoomFilter,
						                                                             mRoomCategoryFlagsToExclude,
						                                                             0));
						if (packages.Count == 0)
							continue;
					}
				}

				// When EP5 is missing, second-mask bits 16 and 64 get the same emptiness check.
				if (!GameUtils.IsInstalled(ProductVersion.EP5))
				{
					if (((subCat2TabValue & 16UL) != 0) || ((subCat2TabValue & 64UL) != 0))
					{
						List<object> packages = Responder.Instance.StoreUI.GetBBFeaturedStoreItems(mCurrCategoryFilter,
				                                                                               BUILD_CATEGORY_ALL,
				                                                                               BUY_SUBCATEGORY_ALL,
				                                                                               subCat2TabValue,
				                                                                               mCurrRoomSubCategoryFilter,
				                                                                               0,
				                                                                               mCurrRoomFilter,
				                                                                               mRoomCategoryFlagsToExclude,
				                                                                               0);
						packages.AddRange(UserToolUtils.GetObjectProductListFiltered(mCurrCategoryFilter,
						                                                             BUILD_CATEGORY_ALL,
						                                                             BUY_SUBCATEGORY_ALL,
						                                                             subCat2TabValue,
						                                                             mCurrRoomSubCategoryFilter,
						                                                             0,
						                                                             mCurrRoomFilter,
						                                                             mRoomCategoryFlagsToExclude,
						                                                             0));
						if (packages.Count == 0)
							continue;
					}
				}

				// A subcategory with bit 43 in the first mask never gets a tab, even if it has
				// items.
				if ((subCatTabValue & (1UL << 43)) == 0)
				{
					string tabControlName = "TabControlInstance";
					// Shop mode loads the "Store" variant of the tab layout. The same naming is
					// used for the All tab and for room tabs.
					if (mBuyModel.IsInShopMode())
						tabControlName = "Store" + tabControlName;
					tabControlKey = ResourceKey.CreateUILayoutKey(tabControlName, 0);
					tabControl = UIManager.LoadLayout(tabControlKey).GetWindowByExportID(1) as TabControl;
					// OnTabSelect reads the Tag to turn the tab back into a filter, and the
					// selection helpers match against it too.
					tabControl.Tag = subCategory;
					tabControl.TooltipText = subCategory.mLocalizedName;
					mTabContainer.AddTab(tabControl);
					if (subCategory.mImageKey.InstanceId != 0)
						tabControl.Icon = UIManager.LoadUIImage(subCategory.mImageKey);
				}
			}

			// The All tab is appended last for every category except one whose bit equals
			// 0x40000000.
			if ((uint)(1 << category.mFlagBit) != 0x40000000u)
			{
				string tabControlName = "TabControlInstance";
				if (mBuyModel.IsInShopMode())
					tabControlName = "Store" + tabControlName;
				tabControlKey = ResourceKey.CreateUILayoutKey(tabControlName, 0);
				tabControl = UIManager.LoadLayout(tabControlKey).GetWindowByExportID(1) as TabControl;

				// A null Tag marks the All tab, and OnTabSelect uses it to clear the subcategory
				// filters.
				tabControl.Tag = null;
				tabControl.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Buy/Catalog/All:All");

				mTabContainer.AddTab(tabControl);

				ResourceKey allIconKey = ResourceKey.CreatePNGKey("glb_i_all_r2", 0);
				if (allIconKey != ResourceKey.kInvalidResourceKey)
					tabControl.Icon = UIManager.LoadUIImage(allIconKey);
			}

			// Flush runs before selecting, so SelectTabMatchingFilter walks the tabs just added.
			mTabContainer.Flush();
			if (bPrevFilterValid)
				SelectTabMatchingFilter(tab, tab2); // select the tab that we had last time for this filter

			ShowCatalogGrid(true);
		}

		/// <summary>
		/// Selects the first tab whose bit is set in subCategoryFlags or subCategory2Flags. A filter can carry several
		/// bits, unlike SelectTabMatchingFilter, which needs an exact single-bit match.
		/// </summary>
		private bool SelectTab(ulong subCategoryFlags, ulong subCategory2Flags)
		{
			// Walks the container's children by index until GetChildByIndex returns null. Children
			// that are not TabControls are skipped.
			uint index = 0;
			WindowBase child = mTabContainer.GetChildByIndex(index);
			while (child != null)
			{
				TabControl tab = child as TabControl;
				if (tab != null)
				{
					if (tab.Tag is Room)
					{
						Room room = (Room)tab.Tag;

						// Room tabs are matched against the first flags argument. For example, a
						// room with mFlagBit 2 needs bit 4 set in subCategoryFlags.
						ulong shoppingRoomMask = (ulong)1 << room.mFlagBit;
						if ((shoppingRoomMask & subCategoryFlags) == shoppingRoomMask)
						{
							mTabContainer.SelectTab(tab);
							mTabContainer.Flush();
							return true;
						}
					}
					else if (tab.Tag is SubCategory)
					{
						SubCategory shoppingSubCategory = (SubCategory)tab.Tag;

						ulong shoppingSubCategoryMask = 0;
						if (shoppingSubCategory.mFlagBit <= BUY_SUBCATEGORY_HIGHEST_BIT)
						{
							shoppingSubCategoryMask = (ulong)1 << shoppingSubCategory.mFlagBit;
							// All bits of the tab's mask must be set, and a single-bit mask makes
							// this a plain membership test. Extra bits in the flags do not stop a
							// match, so the first tab in strip order wins.
							if ((shoppingSubCategoryMask & subCategoryFlags) == shoppingSubCategoryMask)
							{
								mTabContainer.SelectTab(tab);
								mTabContainer.Flush();
								return true;
							}
						}
						else
						{
							shoppingSubCategoryMask = (ulong)1 << (shoppingSubCategory.mFlagBit - BUY_SUBCATEGORY_HIGHEST_BIT);
							if ((shoppingSubCategoryMask & subCategory2Flags) == shoppingSubCategoryMask)
							{
								mTabContainer.SelectTab(tab);
								mTabContainer.Flush();
								return true;
							}
						}
					}
				}

				child = mTabContainer.GetChildByIndex(++index);
			}

			return false;
		}

		/// <summary>
		/// Switches the catalog to by-room browsing. It saves the room filter, clears the category
		/// filter to ALL and drops any selected room button. OnTabSelect calls this before
		/// DisableEmptyCategories, which reads these fields.
		/// </summary>
		void OnRoomTabSelected(Room room)
		{
			// A room with mFlagBit 3 gives a room filter of 8. OpenDefaultByRoomObject switches on
			// this single-bit value.
			mCurrRoomFilter = (uint)(1 << room.mFlagBit);
			mBuyModel.SetLastRoomFilter(mCurrRoomFilter);

			mCurrCategoryFilter = BUY_CATEGORY_ALL;

			mCurrRoomSubCategoryFilter = BUY_ROOM_SUBCATEGORY_ALL;
			mCurrRoomSubCategoryFilterParts = null;

			if (mCurrSelectedByRoomButton != null)
			{
				mCurrSelectedByRoomButton.Selected = false;
				mCurrSelectedByRoomButton = null;
			}

			mCurrSubCategoryFilter = BUY_SUBCATEGORY_ALL;
			mCurrSubCategory2Filter = BUY_SUBCATEGORY_ALL;
			mCurrRoomSubCategoryFilter = BUY_ROOM_SUBCATEGORY_ALL;
			mCurrRoomSubCategoryFilterParts = null;
		}

		/// <summary>
		/// Builds one room tab. Its Tag is the Room and its Panel is the child of
		/// mCatalogSubsetSelectionWin whose ID equals the room's flag bit.
		/// GetByRoomButtonMatchingProduct later finds a tab by comparing its Panel to a button's
		/// parent, so both places must keep that link.
		/// </summary>
		void AddTabControl(Room room)
		{
			string tabControlName = "TabControlInstance";
			if (mBuyModel.IsInShopMode())
				tabControlName = "Store" + tabControlName;
			ResourceKey tabControlKey = ResourceKey.CreateUILayoutKey(tabControlName, 0);
			TabControl tabControl = UIManager.LoadLayout(tabControlKey).GetWindowByExportID(1) as TabControl;
			tabControl.Tag = room;
			tabControl.TooltipText = room.mLocalizedName;
			mTabContainer.AddTab(tabControl);
			tabControl.SoundGroup = 4u;
			if (room.mImageKey.InstanceId != 0)
				tabControl.Icon = UIManager.LoadUIImage(room.mImageKey);
			// The panel is attached only if the selection window exists and has a child with that
			// ID. Otherwise the tab has no panel.
			if (mCatalogSubsetSelectionWin != null)
			{
				Window catalogSubsetPanel = mCatalogSubsetSelectionWin.GetChildByID((uint)room.mFlagBit, false) as Window;
				if (catalogSubsetPanel != null)
					tabControl.Panel = catalogSubsetPanel;
			}
		}

		/// <summary>
		/// Selects the tab whose single-bit mask exactly equals the saved filter, so a filter with
		/// two bits set matches nothing. Room and first-mask tabs compare against filter, and
		/// second-mask tabs compare against filter2.
		/// </summary>
		bool SelectTabMatchingFilter(ulong filter, ulong filter2)
		{
			// A zero first filter returns at once, even when filter2 alone could have matched a
			// second-mask tab.
			if (filter == 0)
				return false;
			// While the tutorial mask hides the Categories control, the saved filter is replaced
			// with 2.
			if (!TutorialControlMask.IsVisible(TutorialControlMask.ControlIds.Categories))
				filter = 2;

			uint index = 0;
			WindowBase child = mTabContainer.GetChildByIndex(index);
			while (child != null)
			{
				TabControl tab = child as TabControl;
				if (tab != null)
				{
					if (tab.Tag is Room)
					{
						Room room = (Room)tab.Tag;
						if (filter == (ulong)1 << room.mFlagBit)
						{
							mTabContainer.SelectTab(tab);
							return true;
						}
					}
					else if (tab.Tag is SubCategory)
					{
						SubCategory subCategory = (SubCategory)tab.Tag;
						if (subCategory.mFlagBit <= BUY_SUBCATEGORY_HIGHEST_BIT)
						{
							if (filter == ((ulong)1 << subCategory.mFlagBit))
							{
								mTabContainer.SelectTab(tab);
								return true;
							}
						}
						else
						{
							if (filter2 == ((ulong)1 << (subCategory.mFlagBit - BUY_SUBCATEGORY_HIGHEST_BIT)))
							{
								mTabContainer.SelectTab(tab);
								return true;
							}
						}
					}
				}

				child = mTabContainer.GetChildByIndex(++index);
			}

			return false;
		}
		
		/// <summary>
		/// Linear search of sCategoryList by exact name. If nothing matches, it returns a new
		/// default Category rather than null, so callers must check the name.
		/// </summary>
		Category GetCategoryFromName(string categoryName)
		{
			foreach (Category curCategory in sCategoryList)
			{
				if (curCategory.mName == categoryName)
					return curCategory;
			}

			Category defaultRetValue = new Category();		
			return defaultRetValue;
		}

		/// <summary>
		/// Finds which of three catalog buttons, IDs 0x05B17300 to 0x05B17302, lists a category
		/// whose bit is in flags. Button ID minus the base gives the index into sCatalogList, so
		/// 0x05B17301 reads entry 1. It returns 0 when no button matches.
		/// </summary>
		uint GetCategoryButtonMatchingFlags(uint flags, ulong subCategoryFlags, ulong subCategory2Flags)
		{
			for (uint buttonID = 0x05B17300u; buttonID <= 0x05B17302u; ++buttonID)
			{
				int catalogListIndex = (int)buttonID - 0x05B17300;
				// Fewer than three catalogs simply leave the higher button IDs unchecked.
				if (catalogListIndex < sCatalogList.Count)
				{
					Catalog catalog = sCatalogList[catalogListIndex];
					if (catalog.mCategoryList != null)
					{
						foreach (string categoryName in catalog.mCategoryList)
						{
							Category category = GetCategoryFromName(categoryName);
							// Categories whose name is empty are skipped.
							if (category.mName != string.Empty)
							{
								ulong catFlag = (ulong)1 << category.mFlagBit;
								if ((catFlag & flags) != 0)
								{
									// With no subcategory flags, the first catalog holding a
									// matching category wins.
									if ((subCategoryFlags == 0) && (subCategory2Flags == 0))
										return buttonID;

									foreach (SubCategory subCat in category.mSubCategoryList)
									{
										ulong subCatFlag = 0;
										ulong subCat2Flag = 0;
										if (subCat.mFlagBit <= BUY_SUBCATEGORY_HIGHEST_BIT)
										{
											subCatFlag = (ulong)1 << subCat.mFlagBit;
										}
										else
										{
											subCat2Flag = (ulong)1 << (subCat.mFlagBit - BUY_SUBCATEGORY_HIGHEST_BIT);
										}
										// Otherwise a single subcategory bit in either mask is
										// enough to pick this button.
										if ((subCatFlag & subCategoryFlags) != 0)
											return buttonID;
										if ((subCat2Flag & subCategory2Flags) != 0)
											return buttonID;
									}
								}
							}
						}
					}
				}
			}

			return 0;
		}

		/// <summary>
		/// Finds the by-room button and its tab for a product. The button's combined mask must
		/// share a bit with the product's room subcategory flags, and the product's room type flags
		/// must include the button's room bit. The first match in dictionary order wins, and both
		/// outputs are null when the method returns false.
		/// </summary>
		bool GetByRoomButtonMatchingProduct(BuildBuyProduct bbProduct, out TabControl tabOut, out Button buttonOut)
		{
			uint roomTypeFlags = bbProduct.RoomTypeFlags;
			ulong buyRoomSubCategoryFlags = bbProduct.BuyRoomSubCategoryFlags;

			if (mRoomCatalogButtonInfoDict != null)
			{
				foreach (KeyValuePair<uint, RoomCatalogButtonInfo> entry in mRoomCatalogButtonInfoDict)
				{
					RoomCatalogButtonInfo roomCatalogButtonInfo = entry.Value;
					if ((roomCatalogButtonInfo.mCombinedMask & buyRoomSubCategoryFlags) != 0)
					{
						uint roomFlag = (uint)(1 << roomCatalogButtonInfo.mRoom.mFlagBit);
						if ((roomFlag & roomTypeFlags) != 0)
						{
							// The key is a button ID, searched recursively under this window. The
							// tab is then found by matching its Panel to the button's parent
							// window.
							Button button = GetChildByID(entry.Key, true) as Button;
							if (button != null)
							{
								Window panel = button.Parent as Window;
								if (panel != null)
								{
									uint tabIndex = 0;
									WindowBase child = mTabContainer.GetChildByIndex(tabIndex);
									while (child != null)
									{
										TabControl tab = child as TabControl;
										if ((tab != null) && (tab.Panel == panel))
										{
											// Found button
											tabOut = tab;
											buttonOut = button;
											return true;
										}

										child = mTabContainer.GetChildByIndex(++tabIndex);
									}
								}
							}
						}
					}
				}
			}

			tabOut = null;
			buttonOut = null;
			return false;
		}

		/// <summary>
		/// Returns the category bit of the first subcategory that matches the given flags, but only
		/// if that subcategory has mbShowAllItems set. The search stops at that first match, so a
		/// later subcategory with the flag set is never reached and the result is 0.
		/// </summary>
		uint GetCatFlagForShowAllItemsSubCat(uint flags, ulong subCategoryFlags, ulong subCategory2Flags)
		{
			foreach (Category category in sCategoryList)
			{
				uint catFlag = (uint)(1 << category.mFlagBit);
				if ((catFlag & flags) != 0)
				{
					foreach (SubCategory subCat in category.mSubCategoryList)
					{
						ulong subCatFlag = 0;
						if (subCat.mFlagBit <= BUY_SUBCATEGORY_HIGHEST_BIT)
						{
							subCatFlag = (ulong)1 << subCat.mFlagBit;
							// First-mask subcategories that don't match are skipped. The
							// second-mask branch below does the same by not returning.
							if ((subCatFlag & subCategoryFlags) == 0)
								continue;
							return subCat.mbShowAllItems ? catFlag : 0;
						}
						else
						{
							subCatFlag = (ulong)1 << (subCat.mFlagBit - BUY_SUBCATEGORY_HIGHEST_BIT);
							if ((subCatFlag & subCategory2Flags) != 0)
								return subCat.mbShowAllItems ? catFlag : 0;
						}
					}
				}
			}

			return 0;
		}

		/// <summary>
		/// Returns the index of the lowest set bit. For 0x28 the lowest bit is 0x8, the tests shift
		/// by 2 and then add 1, and the result is 3. An input of 0 also returns 0, the same as when
		/// only bit 0 is set.
		/// </summary>
		byte GetRoomFlagBitMatchingProductRoomTypeFlags(uint roomTypeFlags)
		{
			// isolating the least significant bit.
			uint roomFlag = roomTypeFlags & (uint)(-(int)roomTypeFlags);

			// we now have 1 set bit, so need now need to find the index of that.
			byte roomFlagBit = 0;
			// Each test halves the search window. If the low half is empty, the bit is in the high
			// half, so the value is shifted down and the offset added.
			if (roomFlag != 0)
			{
				if ((roomFlag & 0xFFFF) == 0)
				{
					roomFlag >>= 16;
					roomFlagBit += 16;
				}

				if ((roomFlag & 0x000000FF) == 0)
				{
					roomFlag >>= 8;
					roomFlagBit += 8;
				}

				if ((roomFlag & 0x0000000F) == 0)
				{
					roomFlag >>= 4;
					roomFlagBit += 4;
				}

				if ((roomFlag & 0x00000003) == 0)
				{
					roomFlag >>= 2;
					roomFlagBit += 2;
				}

				if ((roomFlag & 0x00000001) == 0)
				{
					roomFlagBit += 1;
				}
			}

			return roomFlagBit;
		}

		/// <summary>
		/// Handles a click on a by-room object button. A null eventArgs counts as a selection.
		/// Selecting stores the button's combined mask and parts as the room subcategory filter.
		/// Deselecting clears the filter, saves -1 as the last choice and hides the grid.
		/// </summary>
		void OnByRoomObjectButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (eventArgs == null || eventArgs.ButtonSelected)
			{
				// Deselect Prev Button
				Button prevButton = mCurrSelectedByRoomButton;

				// Select Current Button
				mCurrSelectedByRoomButton = sender as Button;

				// Deselect Previous Button
				if ((prevButton != null) && (prevButton != mCurrSelectedByRoomButton))
					prevButton.Selected = false;

				// Room-button filtering replaces subcategory filtering, so both subcategory masks
				// go back to ALL.
				mCurrSubCategoryFilter = BUY_SUBCATEGORY_ALL;
				mCurrSubCategory2Filter = BUY_SUBCATEGORY_ALL;

				RoomCatalogButtonInfo roomCatalogButtonInfo;
				// If the button has no entry, mCurrRoomSubCategoryFilter keeps its previous value.
				if ((mRoomCatalogButtonInfoDict != null) && mRoomCatalogButtonInfoDict.TryGetValue(sender.ID, out roomCatalogButtonInfo))
				{
					mCurrRoomSubCategoryFilter = roomCatalogButtonInfo.mCombinedMask;
					mCurrRoomSubCategoryFilterParts = roomCatalogButtonInfo.mMaskParts;
				}

				if (mCurrRoomSubCategoryFilter == (1UL << 51)) // Vehicle
					Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.Vehicles);

				// The button ID is saved per room filter, and -1 marks no selection in the branch
				// below.
				mBuyModel.SetLastRoomSubCategoryFilter(mCurrRoomFilter, (int)sender.ID);

				ShowCatalogGrid(true);
			}
			else
			{
				mCurrSubCategoryFilter = BUY_SUBCATEGORY_ALL;
				mCurrSubCategory2Filter = BUY_SUBCATEGORY_ALL;

				mCurrRoomSubCategoryFilter = BUY_ROOM_SUBCATEGORY_ALL;
				mCurrRoomSubCategoryFilterParts = null;
				mCurrSelectedByRoomButton = null;
				
				mBuyModel.SetLastRoomSubCategoryFilter(mCurrRoomFilter, -1);

				ShowCatalogGrid(false);
			}

			// Both branches switch to the hand tool and reset it.
			SelectHandTool();
			ResetHandTool();
		}

		/// <summary>
		/// Picks a default object button for the current room when none is selected. It runs from a
		/// delayed task that OnTabSelect schedules after DisableEmptyCategories, so buttons that
		/// were disabled or hidden there are passed over.
		/// </summary>
		void OpenDefaultByRoomObject()
		{
			if (mCurrSelectedByRoomButton == null)
			{
				Button button = null;

				// Each single-bit room filter from 2 to 256 maps to one fixed button ID. Any other
				// value, such as ALL or a multi-bit filter, leaves button null, and only the
				// hand-tool reset below runs.
				switch (mCurrRoomFilter)
				{
					case 2:
						button = mCatalogSubsetSelectionWin.GetChildByID(0x0D7065C0u, true) as Button;
						break;
					case 4:
						button = mCatalogSubsetSelectionWin.GetChildByID(0x0D7065C1u, true) as Button;
						break;
					case 8:
						button = mCatalogSubsetSelectionWin.GetChildByID(0x0D7065C2u, true) as Button;
						break;
					case 16:
						button = mCatalogSubsetSelectionWin.GetChildByID(0x0D7065C3u, true) as Button;
						break;
					case 32:
						button = mCatalogSubsetSelectionWin.GetChildByID(0x0D7065C6u, true) as Button;
						break;
					case 64:
						button = mCatalogSubsetSelectionWin.GetChildByID(0x0D7065C4u, true) as Button;
						break;
					case 128:
						button = mCatalogSubsetSelectionWin.GetChildByID(0x0D7065C7u, true) as Button;
						break;
					case 256:
						button = mCatalogSubsetSelectionWin.GetChildByID(0x0D7065C5u, true) as Button;
						break;
				}
				if ((button != null) && (button.Enabled))
				{
					// Deselect Prev Button
					Button prevButton = mCurrSelectedByRoomButton;

					// Select Current button
					mCurrSelectedByRoomButton = button;

					// Deselect Prevous Button
					if ((prevButton != null) && (prevButton != mCurrSelectedByRoomButton))
						prevButton.Selected = false;

					// Selected is set in code here, unlike the click handler where the button is
					// already selected. The rest mirrors OnByRoomObjectButtonClick's select
					// branch.
					mCurrSelectedByRoomButton.Selected = true;

					mCurrSubCategoryFilter = BUY_SUBCATEGORY_ALL;
					mCurrSubCategory2Filter = BUY_SUBCATEGORY_ALL;

					RoomCatalogButtonInfo roomCatalogButtonInfo;
					if ((mRoomCatalogButtonInfoDict != null) && mRoomCatalogButtonInfoDict.TryGetValue(button.ID, out roomCatalogButtonInfo))
					{
						mCurrRoomSubCategoryFilter = roomCatalogButtonInfo.mCombinedMask;
						mCurrRoomSubCategoryFilterParts = roomCatalogButtonInfo.mMaskParts;
					}

					if (mCurrRoomSubCategoryFilter == (1UL << 51)) // Vehicle
						Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.Vehicles);

					mBuyModel.SetLastRoomSubCategoryFilter(mCurrRoomFilter, (int)button.ID);

					ShowCatalogGrid(true);
				}

				SelectHandTool();
				ResetHandTool();
			}
		}

		/// <summary>
		/// Runs the default-category step half a second later as a one-shot simulator task instead
		/// of running it now.
		/// </summary>
		void OpenDefaultByCategoryObject()
		{
			Simulator.AddObject((new OneShotFunctionTask(delegate()
			                                                 {
			                                                 	OpenDefaultByCategoryObjectDelayedTask();
			                                                 }, StopWatch.TickStyles.Seconds, 0.5f)));
		}

		/// <summary>
		/// Acts only when the category filter is ALL or 0. It then opens the third entry of
		/// sCategoryList and marks a fixed category button selected, which assumes that button
		/// exists under mCategorySelectionPanel.
		/// </summary>
		void OpenDefaultByCategoryObjectDelayedTask()
		{
			// If no CategoryFilter in place and All isn't selected
			if ((mCurrCategoryFilter == BUY_CATEGORY_ALL) || (mCurrCategoryFilter == 0))
			{
				// Open Object Sub Cat Filter
				OnSelectCategory(sCategoryList[2]);

				Button button = mCategorySelectionPanel.GetChildByID(0x06E8E6D0u, true) as Button;
				button.Selected = true;
			}
		}

		/// <summary>
		/// The sender's Tag must be a Catalog, or the cast throws. The button ID is saved first
		/// because OnSelectCategory, reached through SelectCatalog, keys the saved category filter
		/// on it.
		/// </summary>
		void OnCatalogButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Catalog catalog = (Catalog)sender.Tag;
			mBuyModel.SetBuildCurrCatalogButtonId(sender.ID);
			SelectCatalog(catalog);
		}

		void OnCatalogBackButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Show Category Buttons
			ShowCatalogGrid(false);
		}

		/// <summary>
		/// Senders without a Category tag are ignored.
		/// </summary>
		void OnCategoryButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (sender.Tag is Category)
			{
				Category category = (Category)sender.Tag;
				OnSelectCategory(category);

				SelectHandTool();
				ResetHandTool();
			}
		}

		/// <summary>
		/// Turns a newly selected tab into filter state. The All tab clears the subcategory and
		/// room-subcategory filters. A subcategory tab sets exactly one of the two masks. Both
		/// cases save the choice per category filter and refresh the grid, and a room tab switches
		/// to by-room browsing.
		/// </summary>
		void OnTabSelect(TabControl oldTab, TabControl newTab)
		{
			// When changingShopMode is set, one tab selection is ignored and the flag is cleared,
			// so only the next selection is skipped.
			if (changingShopMode)
			{
				changingShopMode = false;
				return;
			}

			if (newTab.Tag == null)
			{
				// No Tag (Selected The "All" Tab)
				mCurrSubCategoryFilter = BUY_SUBCATEGORY_ALL;
				mCurrSubCategory2Filter = BUY_SUBCATEGORY_ALL;

				mCurrRoomSubCategoryFilter = BUY_ROOM_SUBCATEGORY_ALL;
				mCurrRoomSubCategoryFilterParts = null;

				// The last filter is saved under mCurrCategoryFilter, and OnSelectCategory reads
				// it back to choose this tab again.
				mBuyModel.SetLastSubCategoryFilter(mCurrCategoryFilter, mCurrSubCategoryFilter, mCurrSubCategory2Filter);

				// Refresh Grid
				RepopulateCatalogGrid();
			}
			else if (newTab.Tag is SubCategory) // They Selected A Sub Category Tab
			{
				SubCategory subCategory = (SubCategory)newTab.Tag;
				if (subCategory.mFlagBit <= BUY_SUBCATEGORY_HIGHEST_BIT)
				{
					// For example, mFlagBit 5 gives a first mask of 32 and leaves the second mask
					// at ALL.
					mCurrSubCategoryFilter = (ulong)1 << subCategory.mFlagBit;
					mCurrSubCategory2Filter = BUY_SUBCATEGORY_ALL;
				}
				else
				{
					mCurrSubCategoryFilter = BUY_SUBCATEGORY_ALL;
					mCurrSubCategory2Filter = (ulong)1 << (subCategory.mFlagBit - BUY_SUBCATEGORY_HIGHEST_BIT);
				}
				mCurrRoomSubCategoryFilter = BUY_ROOM_SUBCATEGORY_ALL;
				mCurrRoomSubCategoryFilterParts = null;

				mBuyModel.SetLastSubCategoryFilter(mCurrCategoryFilter, mCurrSubCategoryFilter, mCurrSubCategory2Filter);

				// Refresh Grid
				RepopulateCatalogGrid();
			}
			else if (newTab.Tag is Room) // They Have Selected A Room Tab
			{
				OnRoomTabSelected((Room)newTab.Tag);

				// Select hand tool tpo invalidate selected catalog object (which was erased)
				SelectHandTool();
				ResetHandTool();

				// Clear And Reset Grid
				ShowCatalogGrid(false);
				// Must run before the delayed OpenDefaultByRoomObject so it sees which buttons are
				// enabled. It uses the filters OnRoomTabSelected just set.
				DisableEmptyCategories((Room)newTab.Tag);
				
				// Select Default Build Sub Cat
				Simulator.AddObject((new OneShotFunctionTask(new Function(OpenDefaultByRoomObject),
				                                                 StopWatch.TickStyles.Seconds,
				                                                 0.5f)));
			}
		}

		/// <summary>
		/// Walks the object buttons on the room's panel, looked up by the room's flag bit as
		/// AddTabControl does. For each button, it counts store and owned items under the current
		/// filters plus the button's combined mask. The walk stops at the first child that is not a
		/// Button.
		/// </summary>
		void DisableEmptyCategories(Room room)
		{
			List<object> packages = null;
			WindowBase roomPanel = mCatalogSubsetSelectionWin.GetChildByID((uint)room.mFlagBit, false);
			uint buttonIndex = 0;
			Button button = roomPanel.GetChildByIndex(buttonIndex) as Button;
			while (button != null)
			{
				ulong byRoomCombinedMask = BUY_SUBCATEGORY_ALL;
				RoomCatalogButtonInfo roomCatalogButtonInfo;
				if ((mRoomCatalogButtonInfoDict != null) && mRoomCatalogButtonInfoDict.TryGetValue(button.ID, out roomCatalogButtonInfo))
				{
					byRoomCombinedMask = roomCatalogButtonInfo.mCombinedMask;
					packages = Responder.Instance.StoreUI.GetBBFeaturedStoreItems(mCurrCategoryFilter,
					                                                                                              BUILD_CATEGORY_ALL,
					                                                                                              mCurrSubCategoryFilter,
					                                                                                              mCurrSubCategory2Filter,
					                                                                                              byRoomCombinedMask,
					                                                                                              0,
					                                                                                              mCurrRoomFilter,
					                                                                                              mRoomCategoryFlagsToExclude,
					                                                                                              0);
					packages.AddRange(UserToolUtils.GetObjectProductListFiltered(mCurrCategoryFilter,
					                                                             BUILD_CATEGORY_ALL,
					                                                             mCurrSubCategoryFilter,
					                                                             mCurrSubCategory2Filter,
					                                                             byRoomCombinedMask,
					                                                             0,
					                                                             mCurrRoomFilter,
					                                                             mRoomCategoryFlagsToExclude,
					                                                             0));
					
					// A button whose mask is exactly bit 60 also counts collections whose
					// RoomTypeFlag includes every bit of the current room filter.
					if (byRoomCombinedMask == (1UL << 60))
					{
						List<IBBCollectionData> collectionData = Responder.Instance.BuyModel.CollectionInfo.CollectionData;
						foreach (IBBCollectionData collection in collectionData)
						{
							if ((collection.RoomTypeFlag & mCurrRoomFilter) == mCurrRoomFilter)
							{
								packages.Add(collection);
							}
						}
					}
					
					// With no items, a bit-58 button is only hidden, a bit-60 button is hidden and
					// disabled, and any other button is disabled with a not-available line added
					// to its tooltip.
					if (packages.Count < 1)
					{
						if ((byRoomCombinedMask & (1UL << 58)) != 0)
						{
							button.Visible = false;
						}
						else if ((byRoomCombinedMask & (1UL << 60)) != 0)
						{
							button.Visible = false;
							button.Enabled = false;
						}
						else
						{
							// The Enabled check keeps the tooltip line from being added again on
							// later passes while the button stays disabled.
							if (button.Enabled)
							{
								button.Enabled = false;
								button.TooltipText += "\n" + Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Buy:NotAvailableOnLotTooltip");
							}
						}
					}
					else
					{
						// When items exist, only bit-58 and bit-60 buttons are shown again, and
						// bit-60 buttons are also re-enabled.
						if ((byRoomCombinedMask & (1UL << 58)) != 0)
						{
							button.Visible = true;
						}
						else if ((byRoomCombinedMask & (1UL << 60)) != 0)
						{
							button.Visible = true;
							button.Enabled = true;
						}
					}
				}
				
				button = roomPanel.GetChildByIndex(++buttonIndex) as Button;
			}
		}

		private bool IsDraggingFromInventory()
		{
			// True only while a drag is in progress, inventory events are registered and the drag
			// started from a stack with at least one object. DeleteWhileDraggingFromInventory
			// relies on that stack being non-null.
			return mbDragging && mbInventoryEventsRegistered && mDragInfo != null && mDragInfo.mDragOriginStack != null && mDragInfo.mDragOriginStack.Count > 0;
		}

		private void ExitBuyMode()
		{
			mBuyModel.ExitBuyMode();
		}

		private void DeleteWhileDraggingFromInventory()
		{
			// Delete Objects If Need Be
			int numObjects;
			// Each pass forwards the trigger event, which should drop one dragged object. If the
			// count stays the same, the loop stops instead of spinning forever.
			while (mLiveDragHelper.DraggedObjectsCount > 0)
			{
				numObjects = mLiveDragHelper.DraggedObjectsCount;
				SetInventoryDragFlag();
                UserToolUtils.ForwardUserToolTriggerEvent((UserToolUtils.TriggerAction)0x5ECE0000, 0x02551004u);
                if (numObjects == mLiveDragHelper.DraggedObjectsCount)
					break; // hand tool may have changed ("Sculpt") or object cannot be moved
			}

			ObjectGuid ownerDragged;
			// For a whole-stack drag, every stack object is checked. Otherwise only the top object
			// is. An object is removed from the family inventory only when CheckDeleteObject
			// returns null.
			if (mDragInfo.mbDragOriginIsStack)
			{
				foreach (ObjectGuid objectGuid in mDragInfo.mDragOriginStack.StackObjects)
				{
					if (UserToolUtils.CheckDeleteObject(objectGuid) == null)
						mFamilyInventory.TryRemoveObjectFromInventory(objectGuid);
				}
			}
			else
			{
				ownerDragged = mDragInfo.mDragOriginStack.TopObject;
				if (UserToolUtils.CheckDeleteObject(ownerDragged) == null)
					mFamilyInventory.TryRemoveObjectFromInventory(ownerDragged);
			}
		}

		/// <summary>
		/// Opens the in-game browser with the store title caption key. It is static and reads no
		/// instance state.
		/// </summary>
		private static void InGameStoreTask()
		{
			InGameBrowser.Show("IGS/Ui/Caption/InGameStore:Title");
		}
    }
}
