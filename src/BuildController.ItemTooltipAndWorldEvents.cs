/*
 * Fills in the hover tooltip for a build catalog item and reacts to world and tool events while
 * the build controller is open. The tooltip class loads a layout, writes name, description, price
 * and thumbnail into child windows found by id, then stretches its own height to fit the text. The
 * controller methods turn an eyedropper pick into a click on the matching tool puck button plus a
 * catalog selection, dispatch generic tool callbacks such as cancel and roof updates, and hide or
 * restore the pucks around full design edit mode. Entering and leaving that mode raise the static
 * EnterDesignMode and ExitDesignMode events, and sLotId is the lot passed to buy-mode transitions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;

namespace Sims3.UI
{
	public partial class BuildController : Window, ITooltippable
	{
		public partial class BuildItemTooltip : Tooltip
		{
			private const string kLayoutName = "BuildItemTooltip";

			private const string kLayoutNameMoneyOnly = "BuildBuyMoneyTooltip";

			private const int kTooltipWinExportID = 1;

			/// <summary>
			/// Space in pixels kept under the description text; the constructor adds the same 25 as
			/// a literal when it sets the window's bottom.
			/// </summary>
			private const int BOTTOM_GUTTER_BUILD_ITEM = 25;

			private const int BOTTOM_GUTTER = 15;

			private const int SIDE_BOTTOM_GUTTER = 30;

			/// <summary>
			/// Child windows are looked up by fixed ids, and the name, description and price texts
			/// are used without null checks, so the layout must contain them. bCanAfford only picks
			/// the price colour, thumbnailKey decides whether the thumbnail panel shows, and
			/// customContentType only feeds the content badge.
			/// </summary>
			public BuildItemTooltip(global::Sims3.SimIFace.BuildBuy.BuildBuyProduct product, bool bCanAfford, global::Sims3.SimIFace.ResourceKey thumbnailKey, global::Sims3.SimIFace.CustomContent.ResourceKeyContentCategory customContentType)
				: base("BuildItemTooltip", 1)
			{
				Text nameText = mTooltipWindow.GetChildByID(99498496u, true) as Text;
				// The catalog name goes through token fill-in with an empty argument list before
				// it is displayed.
				nameText.Caption = Responder.Instance.LocalizationModel.FillInTokens(false, product.CatalogName, new object[0]);
				Text descriptionText = mTooltipWindow.GetChildByID(99498497u, true) as Text;
				descriptionText.Caption = product.Description;
				// An empty description becomes a single space, so the text field has content when
				// it is measured and auto-sized below.
				if (descriptionText.Caption.Length == 0)
				{
					descriptionText.Caption = " ";
				}
				Text priceText = mTooltipWindow.GetChildByID(99498498u, true) as Text;
				priceText.Caption = EAText.GetMoneyString(product.Price);
				// Colour is built from a 32-bit value; the cast reinterprets the negative
				// literal's bits as uint, and bCanAfford picks which one.
				priceText.TextColor = new global::Sims3.SimIFace.Color((uint)(bCanAfford ? (-16736246) : (-4259696)));
				Window thumbnailWin = mTooltipWindow.GetChildByID(121981664u, true) as Window;
				if (thumbnailWin != null)
				{
					// The panel is shown only for a valid key; for an invalid key it is hidden and
					// the image and badge are left as they were.
					if (thumbnailKey != global::Sims3.SimIFace.ResourceKey.kInvalidResourceKey)
					{
						thumbnailWin.Visible = true;
						Window thumbnailImageWin = mTooltipWindow.GetChildByID(121985152u, true) as Window;
						if (thumbnailImageWin != null)
						{
							ImageDrawable imageDrawable = thumbnailImageWin.Drawable as ImageDrawable;
							if (imageDrawable != null)
							{
								imageDrawable.Image = UIManager.GetThumbnailImage(new global::Sims3.SimIFace.ThumbnailKey(thumbnailKey, global::Sims3.SimIFace.ThumbnailSize.kLarge));
								// Invalidating the window makes it redraw with the newly assigned
								// thumbnail.
								thumbnailImageWin.Invalidate();
							}
						}
						CustomContentIcon customContentIcon = mTooltipWindow.GetChildByID(121983960u, true) as CustomContentIcon;
						if (customContentIcon != null)
						{
							customContentIcon.ContentType = customContentType;
							// The badge stays visible only when the assigned content type counts
							// as custom content.
							customContentIcon.Visible = customContentIcon.IsCustomContent;
						}
					}
					else
					{
						thumbnailWin.Visible = false;
					}
				}
				// The name is auto-sized first because the description's top depends on the name's
				// bottom edge.
				nameText.AutoSize(true);
				// The description top is the larger of its layout position and the name bottom
				// plus the price height; for example a layout y of 40, a name bottom of 30 and a
				// price height of 18 give 48.
				float descriptionTop = Math.Max(descriptionText.Position.y, nameText.Area.BottomRight.y + priceText.Area.Height);
				descriptionText.Position = new global::Sims3.SimIFace.Vector2(descriptionText.Position.x, descriptionTop);
				descriptionText.AutoSize(true);
				global::Sims3.SimIFace.Rect area = mTooltipWindow.Area;
				// The description's bottom-right corner goes from its parent's space to screen
				// space and then into the tooltip parent's space, so it matches the space of
				// mTooltipWindow.Area; for example a bottom at 120 there gives a window bottom of
				// 145.
				float bottom = mTooltipWindow.Parent.ScreenToWindow(descriptionText.Parent.WindowToScreen(descriptionText.Area.BottomRight)).y + 25f;
				area.BottomRight = new global::Sims3.SimIFace.Vector2(area.BottomRight.x, bottom);
				mTooltipWindow.Area = area;
			}
		}

		[Tunable]
		[TunableComment("Zoom Tick amount.")]
		internal static int kZoomIncrement = 10;

		[TunableComment("Pitch Tick amount.")]
		[Tunable]
		internal static int kPitchIncrement = 10;

		[Tunable]
		[TunableComment("Yaw Tick amount.")]
		internal static int kYawIncrement = 45;

		[TunableComment("Time to determine a click (in seconds).")]
		[Tunable]
		internal static float kClickTime = 0.3f;

		[TunableComment("Camera Lerp time on click (in seconds)")]
		[Tunable]
		internal static float kLerpTime = 0.5f;

		/// <summary>
		/// Lot id passed to TransitionToBuyMode and the resort check; it starts at 0.
		/// </summary>
		private static ulong sLotId = 0uL;

		private static Layout sLayout = null;

		private static BuildController sController = null;

		/// <summary>
		/// Backing delegate for EnterDesignMode, invoked by OnEnterFullEditMode.
		/// </summary>
		private static VoidEventHandler kk;

		/// <summary>
		/// Backing delegate for ExitDesignMode, invoked by OnExitFullEditMode.
		/// </summary>
		private static VoidEventHandler kl;

		/// <summary>
		/// Synchronized on a static accessor locks on the type, so concurrent adds and removes are
		/// serialized; Delegate.Remove of a handler that is not present leaves kk unchanged.
		/// </summary>
		public static event VoidEventHandler EnterDesignMode
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				kk = (VoidEventHandler)Delegate.Combine(kk, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				kk = (VoidEventHandler)Delegate.Remove(kk, value);
			}
		}

		public static event VoidEventHandler ExitDesignMode
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				kl = (VoidEventHandler)Delegate.Combine(kl, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				kl = (VoidEventHandler)Delegate.Remove(kl, value);
			}
		}

		/// <summary>
		/// Events that are not eyedropper picks are ignored. Otherwise the tool id selects a branch
		/// that clicks a puck button and selects the picked product or preset. Every pick,
		/// including ids with no case, then becomes the current user tool with its four arguments.
		/// Wall and floor pattern picks also reset the tool state to its current value afterwards.
		/// </summary>
		private void OnEyedropperPick(object sender, EventArgs eventArgs)
		{
			global::Sims3.SimIFace.World.EyedropperPickpEventArgs toolMessage = eventArgs as global::Sims3.SimIFace.World.EyedropperPickpEventArgs;
			if (toolMessage == null)
			{
				return;
			}
			bool resetAfterPick = false;
			switch (toolMessage.ToolID)
			{
			case 0u:
			{
				if (GetChildByID(4098u, true) is Button button)
				{
					OnToolSelectionPuckButtonClick(button, null);
				}
				if (mWallCreateWallButton != null)
				{
					mWallCreateWallButton.Selected = true;
					OnWallCreateWallClick(mWallCreateWallButton, null);
				}
				break;
			}
			case 8u:
			{
				// The puck button is clicked before the selection, because SelectCatalogGridItem
				// targets whatever mCurrentCatalogGrid is after that click; a product that is not
				// found leaves only the puck change.
				if (GetChildByID(4111u, true) is Button button)
				{
					OnToolSelectionPuckButtonClick(button, null);
				}
				BuildBuyProduct product = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.FoundationProduct, toolMessage.Arg1);
				if (product != null)
				{
					SelectCatalogGridItem(mCurrentCatalogGrid, product, true);
				}
				break;
			}
			case 1u:
			{
				resetAfterPick = true;
				if (GetChildByID(4099u, true) is Button button)
				{
					OnToolSelectionPuckButtonClick(button, null);
				}
				BuildBuyProduct product = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.WallPatternProduct, toolMessage.Arg1);
				if (product != null)
				{
					// Arg4 is matched against the product's presets. A match first switches to the
					// wall tab for the preset's subsort and then selects the preset; with no match
					// nothing is selected.
					BuildBuyPreset preset = product.PresetMatchingString(toolMessage.Arg4, true);
					if (preset != null)
					{
						SelectWallCreateTab((BuildBuyProduct.eWallPatternSubsort)preset.Subsort, false);
						SelectCatalogGridItem(mCurrentCatalogGrid, preset, true);
					}
				}
				break;
			}
			case 2u:
			{
				resetAfterPick = true;
				if (GetChildByID(4114u, true) is Button button)
				{
					OnToolSelectionPuckButtonClick(button, null);
				}
				BuildBuyProduct product = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.FloorPatternProduct, toolMessage.Arg1);
				if (product != null)
				{
					BuildBuyPreset preset = product.PresetMatchingString(toolMessage.Arg4, true);
					if (preset != null)
					{
						SelectFloorCreateTab((BuildBuyProduct.eFloorPatternSubsort)preset.Subsort, false);
						SelectCatalogGridItem(mCurrentCatalogGrid, preset, true);
					}
				}
				break;
			}
			case 3u:
			{
				if (GetChildByID(4100u, true) is Button button)
				{
					OnToolSelectionPuckButtonClick(button, null);
				}
				BuildBuyProduct product = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.RoofPatternProduct, toolMessage.Arg1);
				if (product != null)
				{
					SelectCatalogGridItem(mCurrentCatalogGrid, product, true);
				}
				break;
			}
			case 26u:
			{
				if (GetChildByID(4118u, true) is Button button)
				{
					OnToolSelectionPuckButtonClick(button, null);
				}
				// This pick only switches the puck and resets to the Create state; no product is
				// looked up.
				ResetToolState(ToolState.Create);
				break;
			}
			case 4u:
			{
				BuildBuyProduct product = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.ObjectProduct, toolMessage.Arg1);
				if (product == null)
				{
					break;
				}
				uint buyCategoryFlags = product.BuyCategoryFlags;
				// Objects go to buy mode when room type bit 0x200 is clear and their buy flags are
				// non-zero and not exactly one of the two single high bits. In that case the pick
				// event is forwarded and nothing is selected here. For example, flags of exactly
				// 0x40000000 stay in build mode.
				if ((product.RoomTypeFlags & 0x200) == 0 && buyCategoryFlags != 0 && buyCategoryFlags != 0x40000000u && buyCategoryFlags != 0x80000000u)
				{
					SetToolState(ToolState.Unknown);
					mBuildModel.TransitionToBuyMode(sLotId, eventArgs);
					break;
				}
				bool pickedColumn = false;
				uint buildCategoryFlags = product.BuildCategoryFlags;
				// Build category bits are tested in this fixed order and only the first match
				// acts. For example, a product with both 0x2 and 0x10 takes the first branch and
				// is not treated as a column.
				if ((buildCategoryFlags & 2) != 0)
				{
					if (GetChildByID(4101u, true) is Button button)
					{
						OnToolSelectionPuckButtonClick(button, null);
					}
				}
				else if ((buildCategoryFlags & 4) != 0)
				{
					if (GetChildByID(4116u, true) is Button button)
					{
						OnToolSelectionPuckButtonClick(button, null);
					}
				}
				else if ((buildCategoryFlags & 8) != 0)
				{
					if (GetChildByID(4112u, true) is Button button)
					{
						OnToolSelectionPuckButtonClick(button, null);
					}
				}
				else if ((buildCategoryFlags & 0x10) != 0)
				{
					pickedColumn = true;
					if (GetChildByID(4103u, true) is Button button)
					{
						OnToolSelectionPuckButtonClick(button, null);
					}
				}
				else if ((buildCategoryFlags & 0x40) != 0)
				{
					if (GetChildByID(4096u, true) is Button button)
					{
						OnToolSelectionPuckButtonClick(button, null);
					}
				}
				else if ((buildCategoryFlags & 0x100) != 0)
				{
					if (GetChildByID(4117u, true) is Button button)
					{
						OnToolSelectionPuckButtonClick(button, null);
					}
				}
				else if ((buildCategoryFlags & 0x200) != 0)
				{
					if (GetChildByID(4106u, true) is Button button)
					{
						OnToolSelectionPuckButtonClick(button, null);
					}
				}
				else if ((buildCategoryFlags & 0x400) != 0)
				{
					if (GetChildByID(4108u, true) is Button button)
					{
						OnToolSelectionPuckButtonClick(button, null);
					}
				}
				else if ((buildCategoryFlags & 0x800) != 0)
				{
					if (GetChildByID(4097u, true) is Button button)
					{
						OnToolSelectionPuckButtonClick(button, null);
					}
				}
				else if ((buildCategoryFlags & 0x2000) != 0)
				{
					if (GetChildByID(4110u, true) is Button button)
					{
						OnToolSelectionPuckButtonClick(button, null);
					}
				}
				else if ((product.RoomTypeFlags & 0x800) != 0)
				{
					// Room type bits 0x800 and 0x1000 both open pool objects and show the middle
					// puck; they differ only in mbEnteredThroughFountain.
					mbEnteredThroughFountain = false;
					SetItemState(ItemState.PoolObjects);
					ShowMiddlePuck(true);
				}
				else if ((product.RoomTypeFlags & 0x1000) != 0)
				{
					mbEnteredThroughFountain = true;
					SetItemState(ItemState.PoolObjects);
					ShowMiddlePuck(true);
				}
				else if ((buildCategoryFlags & 0x20) != 0)
				{
					// mCommunityFilter is set even when the shared button is hidden; the puck
					// click happens only when the button is visible.
					mCommunityFilter = BuildBuyProduct.eBuildCategory.PhotoStudio;
					if (GetChildByID(4102u, true) is Button button)
					{
						if (button.Visible)
						{
							OnToolSelectionPuckButtonClick(button, null);
						}
					}
				}
				else if ((buildCategoryFlags & 0x8000) != 0)
				{
					mCommunityFilter = BuildBuyProduct.eBuildCategory.CarCollection;
					if (GetChildByID(4102u, true) is Button button)
					{
						if (button.Visible)
						{
							OnToolSelectionPuckButtonClick(button, null);
						}
					}
				}
				else if ((buildCategoryFlags & 0x4000) != 0)
				{
					mCommunityFilter = BuildBuyProduct.eBuildCategory.CareerRewardsCollection;
					if (GetChildByID(4102u, true) is Button button)
					{
						if (button.Visible)
						{
							OnToolSelectionPuckButtonClick(button, null);
						}
					}
				}
				else if ((buildCategoryFlags & 0x10000) != 0)
				{
					mCommunityFilter = BuildBuyProduct.eBuildCategory.DancePartnerCollection;
					if (GetChildByID(4104u, true) is Button button)
					{
						OnToolSelectionPuckButtonClick(button, null);
						// Collections reached through this puck also switch its catalog, to
						// elevators here and to spiral stairs in the vampire branch.
						OnCatalogElevatorsClick(mStairsCatalogElevatorsButton, null);
					}
				}
				else if ((buildCategoryFlags & 0x40000) != 0)
				{
					mCommunityFilter = BuildBuyProduct.eBuildCategory.SuperPartyCollection;
					if (GetChildByID(4104u, true) is Button button)
					{
						OnToolSelectionPuckButtonClick(button, null);
						OnCatalogElevatorsClick(mStairsCatalogElevatorsButton, null);
					}
				}
				else if ((buildCategoryFlags & 0x20000) != 0)
				{
					mCommunityFilter = BuildBuyProduct.eBuildCategory.VampireCollection;
					if (GetChildByID(4104u, true) is Button button)
					{
						OnToolSelectionPuckButtonClick(button, null);
						mStairType = StairType.SpiralStair;
						OnCatalogStairsClick(mStairsCatalogStairsButton, null);
					}
				}
				else if ((buildCategoryFlags & 0x80000000u) != 0)
				{
					// The filter is a combined category mask, and which mask is used depends on
					// whether the current lot is a resort.
					mCommunityFilter = ((!mBuildModel.IsResort(sLotId)) ? ((BuildBuyProduct.eBuildCategory)(-805306369)) : ((BuildBuyProduct.eBuildCategory)(-268435489)));
					if (GetChildByID(4102u, true) is Button button)
					{
						if (button.Visible)
						{
							OnToolSelectionPuckButtonClick(button, null);
						}
					}
				}
				// For columns, the slider and caption take the product's level count.
				// GridCleanupTick is hooked onto Tick only when the construction columns catalog
				// is the active one after the puck click.
				if (pickedColumn && mColumnSizeSlider != null)
				{
					int numLevels = (int)product.NumLevels;
					mColumnSizeSlider.Value = numLevels;
					SetColumnSizeText(numLevels);
					if (mItemState == ItemState.Construction && mConstructionFilter == BuildBuyProduct.eBuildCategory.ColumnsCategory)
					{
						Tick += GridCleanupTick;
					}
				}
				SelectCatalogGridItem(mCurrentCatalogGrid, product, true);
				break;
			}
			case 16u:
			{
				Button button = GetChildByID(4104u, true) as Button;
				// mStairType is set to Stair before the puck click, whether or not the button is
				// found.
				mStairType = StairType.Stair;
				if (button != null)
				{
					OnToolSelectionPuckButtonClick(button, null);
				}
				BuildBuyProduct product = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.StairwayProduct, toolMessage.Arg1);
				if (product != null)
				{
					SelectCatalogGridItem(mCurrentCatalogGrid, product, true);
				}
				break;
			}
			case 17u:
			{
				Button button = GetChildByID(4104u, true) as Button;
				if (button != null)
				{
					OnToolSelectionPuckButtonClick(button, null);
					OnCatalogRailingsClick(mStairsCatalogRailingsButton, null);
				}
				BuildBuyProduct product = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.RailingProduct, toolMessage.Arg1);
				if (product != null)
				{
					SelectCatalogGridItem(mCurrentCatalogGrid, product, true);
				}
				break;
			}
			case 19u:
			{
				if (GetChildByID(4096u, true) is Button button)
				{
					OnToolSelectionPuckButtonClick(button, null);
				}
				BuildBuyProduct product = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.RoofProduct, toolMessage.Arg1);
				if (product != null)
				{
					SelectCatalogGridItem(mCurrentCatalogGrid, product, true);
				}
				break;
			}
			case 30u:
			{
				if (GetChildByID(4119u, true) is Button button)
				{
					OnToolSelectionPuckButtonClick(button, null);
				}
				BuildBuyProduct product = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.PoolRequiredObject, toolMessage.Arg1);
				if (product != null)
				{
					SelectCatalogGridItem(mCurrentCatalogGrid, product, true);
				}
				break;
			}
			}
			// The final argument is 1 for every pick, whether or not a case handled it.
			UserToolUtils.SetCurrentUserTool(toolMessage.ToolID, toolMessage.Arg1, toolMessage.Arg2, toolMessage.Arg3, toolMessage.Arg4, 1u);
			if (resetAfterPick)
			{
				ResetToolState(mToolState);
			}
		}

		private int OnShowAssetNames(object[] param)
		{
			// Only a bool in the first slot changes the flag; other input leaves it untouched, and
			// 1 is returned either way.
			if (param.Length > 0 && param[0] is bool)
			{
				BuyController.sbShowDebugAssetNames = (bool)param[0];
			}
			return 1;
		}

		private void OnHandToolPickup(object sender, global::Sims3.SimIFace.World.HandToolEventArgs eventArgs)
		{
		}

		private void OnHandToolEdit(object sender, global::Sims3.SimIFace.World.HandToolEventArgs eventArgs)
		{
		}

		private void CancelCurrentTool()
		{
			// A plain cancel is not a shutdown, so the state resets to Dezone.
			CancelCurrentTool(false);
		}

		private void CancelCurrentTool(bool shutdown)
		{
			// While a design mode tool is active, only generic user tool 11 is sent, and the
			// compositor and tool state are left unchanged.
			if (CASCompositorController.Instance.DesignModeToolActive)
			{
				UserToolUtils.UserToolGeneric(11u, new ResourceKey(0uL, 0u, 0u));
				return;
			}
			BBCompositorManager.Instance.CompositorEnabled = false;
			// A shutdown resets to -1 cast to ToolState instead of Dezone.
			ResetToolState(shutdown ? ((ToolState)(-1)) : ToolState.Dezone);
		}

		private void OnBuildBuyGenericEvent(object sender, global::Sims3.SimIFace.UserToolUtils.BuildBuyGenericEventArgs eventArgs)
		{
			// Function ids other than these three are ignored; a cancel coming from tool id 1
			// counts as a shutdown.
			switch ((BuildBuyGenericCallbackFuncID)eventArgs.FuncID)
			{
			case BuildBuyGenericCallbackFuncID.kCallbackFuncIDToolCancelled:
				CancelCurrentTool(eventArgs.ToolID == 1u);
				break;
			case BuildBuyGenericCallbackFuncID.kCallbackFuncIDUpdateAutoRoofUI:
				UpdateRoofUI();
				break;
			case BuildBuyGenericCallbackFuncID.kCallbackFuncIDCollectionsChanged:
				PopulateCollectionGrid();
				break;
			}
		}

		private void UpdateRoofUI()
		{
			// The model is read first, and the buttons below derive from these cached flags.
			mAutoRoofProduct = mBuildModel.GetAutoRoofProduct();
			mbAutoRoofEnabled = mBuildModel.IsAutoRoofEnabled();
			mbAutoRoofActive = mBuildModel.IsAutoRoofActive();
			mbRoofChangesAllowed = mBuildModel.AreRoofChangesAllowed();
			// The on and off buttons share one enabled state: a product must exist, must not be a
			// pagoda roof, auto roof must be enabled and roof changes allowed. On and off
			// selection mirror whether auto roof is active.
			mAutoRoofOffButton.Enabled = mAutoRoofProduct != null && !mAutoRoofProduct.IsPagodaRoof && mbAutoRoofEnabled && mbRoofChangesAllowed;
			mAutoRoofOnButton.Enabled = mAutoRoofOffButton.Enabled;
			mAutoRoofOnButton.Selected = mbAutoRoofActive;
			mAutoRoofOffButton.Selected = !mbAutoRoofActive;
			mRoofCatalogGrid.Grid.PickingDisabled = !mbRoofChangesAllowed;
			mRemoveAllRoofsButton.Enabled = mbRoofChangesAllowed;
			mRoofPitchSlider.Enabled = mbRoofChangesAllowed;
			RefreshRoofPitchButtonVisibility(null, null);
			UpdatePagodaSlider();
			// This runs only when the catalog belongs to a roof tool. AutoRoof is picked only when
			// auto roof is both active and enable-able, and otherwise Roof is used.
			if (mToolAssociatedWithCatalog == ToolMessageID.AutoRoof || mToolAssociatedWithCatalog == ToolMessageID.Roof)
			{
				if (mbAutoRoofActive && mAutoRoofOnButton.Enabled)
				{
					mToolAssociatedWithCatalog = ToolMessageID.AutoRoof;
				}
				else
				{
					mToolAssociatedWithCatalog = ToolMessageID.Roof;
				}
				if (mAutoRoofProduct != null)
				{
					// The selection is cleared to -1 before the auto roof product is reselected,
					// and false is passed where eyedropper selections pass true.
					mCurrentCatalogGrid.SelectedItem = -1;
					SelectCatalogGridItem(mCurrentCatalogGrid, mAutoRoofProduct, false);
				}
			}
		}

		private void OnFundsChanged(int newFunds)
		{
			// Tints follow the new funds only when charging applies and the current grid is shown;
			// a hidden or missing grid keeps its old tint.
			if (!mbNoCharge && mCurrentCatalogGrid != null && mCurrentCatalogGrid.Visible)
			{
				UpdateGridItemTint(mCurrentCatalogGrid, newFunds);
			}
		}

		private void UpdatePoolEnabled()
		{
			// The pools button is enabled with its pool tooltip whatever the lot, which is why
			// OnLotChanged calls this without the new id.
			mToolSelectionPuckPoolsButton.Enabled = true;
			mToolSelectionPuckPoolsButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Tooltip/Build/OutdoorStructures:Pool");
		}

		private void UpdateAutoRoofButtons()
		{
			// Uses the same enable rule as UpdateRoofUI but reads mAutoRoofProduct without a null
			// check, so a product must be set.
			mAutoRoofOffButton.Enabled = !mAutoRoofProduct.IsPagodaRoof && mbAutoRoofEnabled && mbRoofChangesAllowed;
			mAutoRoofOnButton.Enabled = mAutoRoofOffButton.Enabled;
			if (mAutoRoofOnButton.Enabled)
			{
				mAutoRoofOffButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Build/Roof:AutoOff");
				mAutoRoofOnButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Build/Roof:AutoOn");
			}
			else if (!mbRoofChangesAllowed)
			{
				mAutoRoofOffButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Feedback/BuildBuy/Errors:ChangesToBuildingExteriorRestricted");
				mAutoRoofOnButton.TooltipText = mAutoRoofOffButton.TooltipText;
			}
			else
			{
				mAutoRoofOffButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Feedback/BuildBuy/Errors:NoAutoroofForPagodaRoofs");
				mAutoRoofOnButton.TooltipText = mAutoRoofOffButton.TooltipText;
			}
		}

		private void UpdateElevatorButtonVisibility()
		{
			// Object products are queried with category argument 65536 and the other arguments as
			// given. Both elevator buttons show only when at least one product matches.
			List<object> objectProductListFiltered = UserToolUtils.GetObjectProductListFiltered(uint.MaxValue, 65536u, ulong.MaxValue, ulong.MaxValue, ulong.MaxValue, 0uL, uint.MaxValue, 0u, 0u);
			if (mStairsCatalogElevatorsButton != null)
			{
				mStairsCatalogElevatorsButton.Visible = objectProductListFiltered.Count > 0;
			}
			if (mRailingsCatalogElevatorsButton != null)
			{
				mRailingsCatalogElevatorsButton.Visible = objectProductListFiltered.Count > 0;
			}
		}

		private void OnLotChanged(ulong newLotId)
		{
			UpdatePoolEnabled();
		}

		private void OnEnterFullEditMode()
		{
			// The zoom is saved on every call, even when the compositor is already active, so a
			// repeated call overwrites it.
			mPreDesignZoom = CameraController.GetZoom();
			// mbCompositorActive makes hiding the pucks and raising EnterDesignMode happen once
			// until the mode is exited.
			if (!mbCompositorActive)
			{
				mbCompositorActive = true;
				mCatalogPreviewController.ClearRandomPreset();
				if (mToolsPuckWin != null)
				{
					mToolsPuckWin.Visible = false;
				}
				if (mToolsPuckCAStyleBackgroundWin != null)
				{
					mToolsPuckCAStyleBackgroundWin.Visible = true;
				}
				if (mModePuckWin != null)
				{
					// Mode and middle puck visibility are saved before hiding, so
					// OnExitFullEditMode can restore them as they were.
					mbCompositorSaveModePuckVisibility = mModePuckWin.Visible;
					mModePuckWin.Visible = false;
				}
				if (mMiddlePuckWin != null)
				{
					mbCompositorSaveMiddlePuckVisibility = mMiddlePuckWin.Visible;
					mMiddlePuckWin.Visible = false;
				}
				mCatalogPuckUndoButton.Enabled = false;
				mCatalogPuckRedoButton.Enabled = false;
				mPuckController.LiveModeEnabled = false;
				mPuckController.BuildModeEnabled = false;
				mPuckController.BuyModeEnabled = false;
				BorderTreatmentsController.SetButtonEnabled(false);
				if (kk != null)
				{
					// Subscribers run synchronously, after the pucks and the mode buttons have
					// been disabled.
					kk();
				}
			}
		}

		private void OnExitFullEditMode()
		{
			// Restoring the pucks and raising ExitDesignMode happen only if the mode was active,
			// but the camera, compositor and tool steps after this block run on every call.
			if (mbCompositorActive)
			{
				mbCompositorActive = false;
				if (mToolsPuckWin != null)
				{
					mToolsPuckWin.Visible = true;
				}
				if (mToolsPuckCAStyleBackgroundWin != null)
				{
					mToolsPuckCAStyleBackgroundWin.Visible = false;
				}
				if (mModePuckWin != null)
				{
					mModePuckWin.Visible = mbCompositorSaveModePuckVisibility;
				}
				if (mMiddlePuckWin != null)
				{
					mMiddlePuckWin.Visible = mbCompositorSaveMiddlePuckVisibility;
				}
				mPuckController.LiveModeEnabled = true;
				mPuckController.BuildModeEnabled = true;
				mPuckController.BuyModeEnabled = true;
				UserToolUtils.UserToolGeneric(502u, new ResourceKey(0uL, 0u, 0u));
				RebuildCatalog();
				BorderTreatmentsController.SetButtonEnabled(true);
				if (kl != null)
				{
					kl();
				}
			}
			// The camera lerps back to the zoom saved on entering, keeping its current pitch and
			// yaw, with a final argument of 1.
			CameraController.RequestLerpToZoomAndRotation(mPreDesignZoom, CameraController.GetPitchDegrees(), CameraController.GetYawDegrees(), 1f);
			BBCompositorManager.Instance.CompositorEnabled = false;
			ResetToolState(ToolState.Design);
			UserToolUtils.UserToolGeneric(4u, new ResourceKey(0uL, 0u, 0u));
			OnDesignClick(null, null);
			UserToolUtils.UserToolGeneric(11u, new ResourceKey(0uL, 0u, 0u));
			// Scene events are forwarded to user tools again only after the state reset, the
			// generic tool calls and OnDesignClick.
			UIManager.GetSceneWindow().StartForwardingEventsToUserTools();
		}

		private void OnCameraControllerSwitch(CameraControllerType type)
		{
			// The controller hides for the walk-by camera and shows for any other type; the
			// Visible checks skip calls that would change nothing.
			if (type == CameraControllerType.Walkby)
			{
				if (Visible)
				{
					Hide();
				}
			}
			else if (!Visible)
			{
				Show();
			}
		}

		private void SetColumnSizeText(int columnSize)
		{
			// With no caption window set, nothing happens.
			if (mColumnSizeText != null)
			{
				string caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/BuildBuy/BuildCatalog:ColumnSize");
				caption += " ";
				// The caption is the localized label, a space and the formatted number; for
				// example a size of 3 gives the label followed by " 3".
				caption += EAText.GetNumberString((double)columnSize);
				mColumnSizeText.Caption = caption;
			}
		}

		private void OnStoreTNSItemSelected(Store.IFeaturedStoreItem item)
		{
			// Buy mode is entered for sLotId first, and the store item is then handled in a
			// one-shot simulator task, so that work runs later instead of inside this call.
			mBuildModel.TransitionToBuyMode(sLotId, null);
			Simulator.AddObject(new OneShotFunctionTask(delegate
			{
				Responder.Instance.BuildModel.OnStoreTNSItemSelected(item);
			}));
		}
	}
}
