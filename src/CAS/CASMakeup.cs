/*
 * Runs the makeup panel. Four makeup tabs (eyeshadow, eyeliner, blush, lipstick) share one window,
 * which holds a grid of parts, a grid of color presets and an opacity slider. The accessory tab
 * shows a grid of clothing rows, and this class acts as their row controller. Init wires the
 * controls and the model events, then SetCategory runs HideUnusedIcons, PopulatePartsGrid and
 * PopulatePresetsGrid. Colors and opacity are read from and written into the worn part's pattern
 * complates, then committed through the CAS model. The static sCategory holds the active tab for
 * every handler, and Load/Unload manage the static layout and gSingleton.
 */
using System;
using System.Runtime.CompilerServices;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using System.Collections;
using System.Collections.Generic;

namespace Sims3.UI.CAS
{
    /// <summary>
    /// Serves as a UI node, driven through SetState and Activate, and as the row controller for
    /// costume rows. Those rows call back into SelectItem, RemoveItem and OnRowInItemSelected, and
    /// read or write the focused-row and preset properties.
    /// </summary>
    public class CASMakeup : CASFacialBlendPanel, ICASUINode, ICASRowController
	{
		/// <summary>
		/// Makeup window height used when the preset grid holds more items than its visible rows
		/// times visible columns; PopulatePresetsGrid makes this choice.
		/// </summary>
		private const float kPanelHeightWithScrollbars = 521f;
        /// <summary>
        /// Makeup window height used when every preset fits in the visible cells.
        /// </summary>
        private const float kPanelHeightWithNoScrollbars = 500f;
		/// <summary>
		/// Short-panel height given to the center panel when the accessory tab is shown.
		/// </summary>
		private const float kPanelHeightCostume = 570f;
		/// <summary>
		/// Limit on the squared distance between two color vectors in Vector3ColorCompare. For
		/// example, a difference of (0.005, 0.005, 0) gives 2.5e-5 + 2.5e-5 = 5e-05, which is not
		/// below the limit, so the colors count as different.
		/// </summary>
		private const double kMakeupColorEpsilon = 5e-05;

		/// <summary>
		/// Child window IDs looked up with GetChildByID. OnButtonTabClick casts sender.ID back to
		/// this enum to pick a tab.
		/// </summary>
		private enum ControlIDs : uint
		{
			ItemThumbnailWindow = 0x20,
			ItemCustom = 0x23,
			ItemWardrobe = 0x29,
			/// <summary>
			/// The four thumbnail color IDs must stay consecutive, because AddMakeupColorGridItem
			/// finds each one by adding a loop index to ItemThumbnailColor1.
			/// </summary>
			ItemThumbnailColor1 = 0x30,
			ItemThumbnailColor2 = 0x31,
			ItemThumbnailColor3 = 0x32,
			ItemThumbnailColor4 = 0x33,

	 
			ButtonEyeshadow = 0x100,
			ButtonEyeliner = 0x101,
			ButtonBlush = 0x102,
			ButtonLipstick = 0x103,
			ButtonCostume = 0x104,

			WindowMakeup = 0x1000,
			GridMakeupParts = 0x1001,
			GridMakeupPresets = 0x1002,
			ButtonDeleteCustom = 0x1003,
			ButtonShareCustom = 0x1004,
			ButtonColor = 0x1005,
			ButtonFilter = 0x1006,

			WindowCostume = 0x2000,
			GridCostumeParts = 0x2001,
			ButtonDeleteCostume = 0x2003,
			ButtonShareCostume = 0x2004,
			ButtonDesignCostume = 0x2005,
			ButtonCostumeFilter = 0x2006,
			ContentTypeFilterPositionHolder = 0x2007,

			LockCategoryButton = 0xCD2B5A0,
			SliderOpacity = 0x9691C70,
		}

		/// <summary>
		/// Active tab, shared by every handler to route colors, opacity and presets to the worn
		/// part of this body type; Accessory means the costume tab. Init resets it to EyeShadow.
		/// </summary>
		public static Sims3.SimIFace.CAS.BodyTypes sCategory = Sims3.SimIFace.CAS.BodyTypes.EyeShadow;

		private Window mWindowMakeup;
		private ItemGrid mGridMakeupParts;
		private ItemGrid mGridMakeupPresets;
		private Button mButtonColor;
		private Button mButtonShare;
		private Button mButtonDelete;
		private Button mButtonFilter;

		private Window mWindowCostume;
		private ItemGrid mGridCostumeParts;
		private Button mButtonCostumeFilter;
		private Button mButtonDesignCostume;
		private Button mButtonShareCostume;
		private Button mButtonDeleteCostume;

		private Slider mOpacitySlider;

		/// <summary>
		/// Sentinel meaning "no part". GetVisibleParts puts it at index 0 as the "none" cell, and
		/// GetWornPart returns it when nothing is worn. Most methods test a part by comparing its
		/// Key with this one's Key.
		/// </summary>
		private readonly CASPart kInvalidCASPart = default(CASPart);
		/// <summary>
		/// Tint variable names are read in this order. Each one is gated by a matching
		/// "&lt;name&gt; Enabled" variable, and reading stops at the first disabled one, so enabled
		/// channels are treated as a run starting at A.
		/// </summary>
		private readonly string[] kMultiTintableVarnames = new string[] { "Tint Color A", "Tint Color B", "Tint Color C", "Tint Color D" };
		/// <summary>
		/// Content filter used on the costume tab to narrow the clothing rows. Its FiltersChanged
		/// event rebuilds the parts grid.
		/// </summary>
		private CatalogProductFilter mContentTypeFilter = null;

		/// <summary>
		/// The focused rows are advanced each frame by OnTick. PopulatePartsGrid clears all three
		/// fields whenever it rebuilds the costume rows.
		/// </summary>
		private CASClothingRow mCurrentFocusedRow = null;
		private CASClothingRow mTempFocusedRow = null;
		/// <summary>
		/// Preset of the selected costume row. It decides whether costume delete and share are
		/// enabled, and which design OnButtonDeleteClick removes.
		/// </summary>
		private CASPartPreset mCurrentPreset = new CASPartPreset();

		/// <summary>
		/// First FadeEffect found in Init. mFadeTime keeps its configured duration so it can be
		/// restored after Activate zeroes it for a fast transition.
		/// </summary>
		private FadeEffect mFadeEffect;
		private float mFadeTime;


        public CASMakeup(uint winHandle)
            : base(winHandle)
        {
        }

		/// <summary>
		/// Takes the first FadeEffect from the effect list before base.Init runs. It then wires the
		/// tabs, grids, buttons and model events, and calls SetCategory last, because SetCategory
		/// needs every control field set.
		/// </summary>
		public override void Init()
		{
			foreach (EffectBase current in this.EffectList)
			{
				mFadeEffect = (current as FadeEffect);
				if (mFadeEffect != null)
				{
					mFadeTime = mFadeEffect.Duration;
					break;
				}
			}
			// When a fade ends, OnFadeFinished either finishes showing the panel or schedules
			// Unload, depending on Visible.
			this.FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(this.OnFadeFinished);

            base.Init();
            

			// Reset on every Init, so the panel always opens on eyeshadow whatever value an
			// earlier instance left in the static field.
			sCategory = BodyTypes.EyeShadow;

			Button button = GetChildByID((uint)ControlIDs.ButtonEyeshadow, true) as Button;
			// Each Selected test runs against the value just set, so at this point only the
			// eyeshadow button starts selected.
			button.Selected = (sCategory == BodyTypes.EyeShadow);
			button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonTabClick);

			button = GetChildByID((uint)ControlIDs.ButtonEyeliner, true) as Button;
			button.Selected = (sCategory == BodyTypes.Eyeline);
			button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonTabClick);
			
			button = GetChildByID((uint)ControlIDs.ButtonBlush, true) as Button;
			button.Selected = (sCategory == BodyTypes.Blush);
			button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonTabClick);

			button= GetChildByID((uint)ControlIDs.ButtonLipstick, true) as Button;
			button.Selected = (sCategory == BodyTypes.Lipstick);
			button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonTabClick);

			button = GetChildByID((uint)ControlIDs.ButtonCostume, true) as Button;
			button.Selected = (sCategory == BodyTypes.Accessory);
			button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonTabClick);

			// The lock button mirrors the model's PropagateMakeUpStyles flag, and its tooltip
			// names the active mode. OnLockCategoryButtonClick keeps the flag and the tooltip in
			// step afterward.
			button = GetChildByID((uint)ControlIDs.LockCategoryButton, true) as Button;
			button.Selected = Responder.Instance.CASModel.PropagateMakeUpStyles;
			Responder.Instance.CASModel.PropagateMakeUpStyles = button.Selected;

			if (button.Selected)
			{
				button.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS:ApplyToAllMakeup");
			}
			else
			{
				button.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS:PerCategoryMakeup");
			}

			button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnLockCategoryButtonClick);

			#region Makeup
			mWindowMakeup = GetChildByID((uint)ControlIDs.WindowMakeup, true) as Window;

			// Makeup controls are searched inside mWindowMakeup, and costume controls inside
			// mWindowCostume.
			mGridMakeupParts = mWindowMakeup.GetChildByID((uint)ControlIDs.GridMakeupParts, true) as ItemGrid;
			mGridMakeupPresets = mWindowMakeup.GetChildByID((uint)ControlIDs.GridMakeupPresets, true) as ItemGrid;
			mButtonFilter = mWindowMakeup.GetChildByID((uint)ControlIDs.ButtonFilter, true) as Button;
			mButtonFilter.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonFilterClick);
			#endregion

			#region Costume
			mWindowCostume = GetChildByID((uint)ControlIDs.WindowCostume, true) as Window;
			mGridCostumeParts = mWindowCostume.GetChildByID((uint)ControlIDs.GridCostumeParts, true) as ItemGrid;
			mButtonCostumeFilter = mWindowCostume.GetChildByID((uint)ControlIDs.ButtonCostumeFilter, true) as Button;
			mButtonCostumeFilter.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonCostumeFilterClick);
			#endregion

			// Value changes send unfinalized commits while the slider is dragged; mouse-up sends
			// the finalized commit.
			mOpacitySlider = GetChildByID((uint)ControlIDs.SliderOpacity, true) as Slider;
			mOpacitySlider.MouseUp += new UIEventHandler<UIMouseEventArgs>(this.OnOpacitySliderMouseUp);
			mOpacitySlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.OnOpacitySliderChange);

			mGridMakeupParts.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnGridPartsClick);
			mGridMakeupPresets.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnGridPresetsClick);


			#region Buttons

			// Only when a filter is returned is it tagged with the costume filter button, placed
			// at the position holder and hooked to rebuild the parts grid.
			mContentTypeFilter = CASPuck.GetContentTypeFilter();

			if (mContentTypeFilter != null)
			{
				mContentTypeFilter.Tag = mButtonCostumeFilter;
				WindowBase windowById = GetChildByID((uint)ControlIDs.ContentTypeFilterPositionHolder, true);
				CASPuck.SetContentFilterPosition(windowById);

				mContentTypeFilter.FiltersChanged += new VoidEventHandler(OnFilterChanged);
			}

			mButtonColor = mWindowMakeup.GetChildByID((uint)ControlIDs.ButtonColor, true) as Button;
			mButtonColor.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonDesignClick);

			mButtonShare = mWindowMakeup.GetChildByID((uint)ControlIDs.ButtonShareCustom, true) as Button;
			mButtonShare.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonShareClick);

			mButtonDelete = mWindowMakeup.GetChildByID((uint)ControlIDs.ButtonDeleteCustom, true) as Button;
			mButtonDelete.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonDeleteClick);


			// Both tabs share the same delete, share and design handlers, which branch on
			// sCategory.
			mButtonDeleteCostume = GetChildByID((uint)ControlIDs.ButtonDeleteCostume, true) as Button;
			mButtonDeleteCostume.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonDeleteClick);

			mButtonShareCostume = GetChildByID((uint)ControlIDs.ButtonShareCostume, true) as Button;
			mButtonShareCostume.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonShareClick);

			mButtonDesignCostume = GetChildByID((uint)ControlIDs.ButtonDesignCostume, true) as Button;
			mButtonDesignCostume.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonDesignClick);



			// Dispose removes these four handlers using equal delegates.
			ICASModel model = Responder.Instance.CASModel;
			model.OnCASPartAdded += new CASPartAdded(this.OnPartAdded);
			model.OnCASPartRemoved += new CASPartRemoved(this.OnPartRemoved);
			model.UndoSelected += new UndoRedoSelected(this.OnUndoRedo);
			model.RedoSelected += new UndoRedoSelected(this.OnUndoRedo);

			#endregion
            this.SetCategory(sCategory);
        }

		/// <summary>
		/// Removes the model, filter and tick handlers added by Init and SetCategory before the
		/// base class disposes. Tick is removed whatever the tab, because only the accessory tab
		/// adds it.
		/// </summary>
		public override void Dispose()
		{
			ICASModel model = Responder.Instance.CASModel;
			model.OnCASPartAdded -= new CASPartAdded(this.OnPartAdded);
			model.OnCASPartRemoved -= new CASPartRemoved(this.OnPartRemoved);
			model.UndoSelected -= new UndoRedoSelected(this.OnUndoRedo);
			model.RedoSelected -= new UndoRedoSelected(this.OnUndoRedo);

		    mContentTypeFilter.FiltersChanged -= new VoidEventHandler(OnFilterChanged);

			Tick -= new UIEventHandler<UIEventArgs>(this.OnTick);

           base.Dispose();
		}

		/// <summary>
		/// Rebuilds the part list for a category. For makeup, one cell per visible part is added to
		/// the simple grid, with the "none" cell first. For Accessory, one clothing row per
		/// filtered part is added to the costume grid.
		/// </summary>
		private void PopulatePartsGrid(Sims3.SimIFace.CAS.BodyTypes category)
		{
            if (category != BodyTypes.Accessory)
			{
				ItemGrid catalog = mGridMakeupParts;
				catalog.Clear();

				// When nothing is worn, the sentinel's key matches the "none" cell, so index 0
				// ends up selected.
				CASPart wornPart = GetWornPart(category);
				List<object> visibleParts = GetVisibleParts(category);

				ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("GenericCasItem", 0u);
				foreach (object current in visibleParts)
				{
					CASPart part = (CASPart)current;
					AddPartsGridItem(catalog, layoutKey, part);

					// For example, with visible parts [none, A, B] and B worn, Count is 3 right
					// after B is added, so SelectedItem becomes 2.
					if (part.Key == wornPart.Key)
					{
						catalog.SelectedItem = catalog.Count - 1;
					}
				}

				// Color editing and delete are only possible for a real selected part: index 0 is
				// the "none" cell and -1 means no selection.
				mButtonColor.Enabled = (catalog.SelectedItem != -1 && catalog.SelectedItem != 0);
				mButtonDelete.Enabled = mButtonColor.Enabled;
			}
			else
			{
				// Rebuilding drops every row, so the focused rows and the current preset are
				// cleared. They are then set again from whichever new row has a selection.
				ItemGrid parentGrid = mGridCostumeParts;
				parentGrid.Clear();

				mCurrentPreset = null;
				mCurrentFocusedRow = null;
				mTempFocusedRow = null;

				List<object> visibleParts = GetVisibleParts(category);

				// The filtering needs to happen before the layouts are loaded for performance
				bool hasFilterableContent = false;
                CASPart wornPart = GetWornPart(category);
				mContentTypeFilter.FilterObjects(visibleParts, out hasFilterableContent, wornPart);
				// The button starts disabled, and its Tag carries whether any filterable content
				// exists. Both are set before UpdateFilterButtonState runs at the end.
				mButtonCostumeFilter.Enabled = false;
				mButtonCostumeFilter.Tag = hasFilterableContent;

				ResourceKey layoutKey;
				Layout clothingRowLayout;
				CASClothingRow clothingRowWindow;
				ArrayList presets;

				foreach (CASPart current in visibleParts)
				{
					// The sentinel is skipped, so the costume grid has no "none" row.
					if (current.Key != kInvalidCASPart.Key)
					{
						layoutKey = ResourceKey.CreateUILayoutKey("CASClothingRow", 0u);
						clothingRowLayout = UIManager.LoadLayout(layoutKey);

						// Get the clothing row window
						clothingRowWindow = clothingRowLayout.GetWindowByExportID(1) as CASClothingRow;
						clothingRowWindow.CASPart = current;
						// With the row controller set to this panel, row clicks come back through
						// SelectItem, RemoveItem and OnRowInItemSelected.
						clothingRowWindow.RowController = this;

						presets = clothingRowWindow.CreateGridItems(true);

						// The old row must have passed the filter if there are items in the grid
						if (presets.Count > 0)
						{
							parentGrid.AddItem(new ItemGridCellItem(clothingRowWindow, null));
							if (clothingRowWindow.SelectedItem != -1)
							{
								// If several rows report a selection, the last one added sets
								// mCurrentPreset.
								mCurrentPreset = clothingRowWindow.Selection as CASPartPreset;
							}
						}
					}
				}

				mContentTypeFilter.UpdateFilterButtonState();
			}
        }

		/// <summary>
		/// Maps a color preset's subcategory to the makeup body type it belongs to. Any other
		/// subcategory never matches, so such presets never appear in the grid.
		/// </summary>
		private bool IsSameMakeupCategory(ColorInfo.eUsageSubCategory makeupColorInfoCategory
			, BodyTypes bodyTypesCategory)
		{
			switch (makeupColorInfoCategory)
			{
				case ColorInfo.eUsageSubCategory.Blush:
					return bodyTypesCategory == BodyTypes.Blush;
				case ColorInfo.eUsageSubCategory.Eyeliner:
					return bodyTypesCategory == BodyTypes.Eyeline;
				case ColorInfo.eUsageSubCategory.Eyeshadow:
					return bodyTypesCategory == BodyTypes.EyeShadow;
				case ColorInfo.eUsageSubCategory.Lipstick:
					return bodyTypesCategory == BodyTypes.Lipstick;
				default:
					return false;
			}
		}

        /// <summary>
        /// Rebuilds the color preset grid for a makeup category and does nothing for Accessory. It
        /// sets the opacity slider from the worn part, adds matching presets, restores the
        /// selection in a deferred task, and resizes the makeup window to fit the grid.
        /// </summary>
        private void PopulatePresetsGrid(Sims3.SimIFace.CAS.BodyTypes category, CASPart wornPart, bool filter)
        {
            if (category != BodyTypes.Accessory)
            {
                ItemGrid grid = mGridMakeupPresets;
                grid.Clear();

                // For example, an opacity of 0.5 with a slider MaxValue of 100 sets the slider to
                // 50.
                mOpacitySlider.Value = (int)(GetMakeupOpacity(wornPart) * mOpacitySlider.MaxValue);

                bool enableFilter = false;

                // With no worn part, the grid stays empty and the filter button ends up disabled.
                if (wornPart.Key != kInvalidCASPart.Key)
                {
                    Vector3[] partColors = GetMakeupVectorColors(wornPart);
                    // A part without tint patterns needs 0 colors, so only the cheat can show
                    // presets for it.
                    int numRequiredColors = partColors != null ? partColors.Length : 0;

                    bool showAllMakeupPresetsCheat = CASController.Singleton.ShowAllMakeupPresetsCheat;

                    List<ResourceKey> presets = Responder.Instance.CASModel.GetMakeupColorPresets();

                    foreach (ResourceKey preset in presets)
                    {
                        ColorInfo colorInfo = ColorInfo.FromResourceKey(preset);

                        if (IsSameMakeupCategory(colorInfo.UsageSubCategory, category))
                        {
                            ResourceKeyContentCategory contentType = UIUtils.GetCustomContentType(preset);

                            // Presets of a disabled content type are skipped. A custom-filtered
                            // type turns the filter button on. While filtering is on, every preset
                            // whose type is not custom-filtered is skipped.
                            if (!UIUtils.IsContentTypeDisabled(contentType))
                            {
                                if (UIUtils.IsCustomFiltered(contentType))
                                {
                                    enableFilter = true;
                                }
                                else if (filter)
                                {
                                    continue;
                                }

                                // Unless the cheat is on, the preset must have exactly as many
                                // colors as the part has enabled tints. For example, a part with
                                // three enabled tints lists only three-color presets.
                                if (showAllMakeupPresetsCheat || numRequiredColors == colorInfo.Colors.Length)
                                {
                                    AddMakeupColorGridItem(grid, preset, colorInfo, contentType);
                                }
                            }
                        }
                    }

                    // Button state is set now for the fresh grid, and set again after the deferred
                    // task picks the selection.
                    UpdatePresetState();

                    // The deferred task yields with Sleep(0) until the model stops processing, so
                    // it reads the part's colors only after pending commits have landed.
                    Simulator.AddObject(new OneShotFunctionTask(() =>
                    {
                        while (Responder.Instance.CASModel.IsProcessing())
                        {
                            Simulator.Sleep(0u);
                        }

                        partColors = GetMakeupVectorColors(wornPart);		// Use new colors from models

                        // Set the grid selection
                        int index = 0;

                        // Selects the first preset whose colors match within the epsilon.
                        // CompareColors is strict on length here, so a preset with a different
                        // color count never matches. If nothing matches, the selection is left as
                        // it is.
                        foreach (ItemGridCellItem itemGridCellItem in grid.Items)
                        {
                            ResourceKey presetKey = (ResourceKey)itemGridCellItem.mTag;
                            ColorInfo chosenColorInfo = ColorInfo.FromResourceKey(presetKey);
                            if (CompareColors(partColors, chosenColorInfo))
                            {
                                grid.SelectedItem = index;
                                break;
                            }
                            else
                            {
                                ++index;
                            }
                        }

                        UpdatePresetState();

                    }));
                }


                mButtonFilter.Enabled = enableFilter;

                // For example, 30 presets in a grid with 5 visible rows and 5 visible columns
                // gives 30 > 25, so the panel gets the scrollbar height.
                bool longPanel = grid.Count > (grid.VisibleRows * grid.VisibleColumns);

                CASFacialDetails.gSingleton.SetLongPanelHeight(longPanel, 40f);
                Window makeupWindow = mWindowMakeup;
                Rect area = makeupWindow.Area;
                area.Height = longPanel ? CASMakeup.kPanelHeightWithScrollbars : CASMakeup.kPanelHeightWithNoScrollbars;
                makeupWindow.Area = area;
            }
        }

		/// <summary>
		/// Builds one swatch cell from the color grid item layout. The cell's tag is the preset
		/// key, which clicks, selection matching and delete all read back.
		/// </summary>
		private void AddMakeupColorGridItem(ItemGrid grid, ResourceKey preset, ColorInfo colorInfo, ResourceKeyContentCategory contentType)
		{
			ResourceKey layout_key = ResourceKey.CreateUILayoutKey("CASMakeupColorGridItem", 0);
			Layout layout = UIManager.LoadLayout(layout_key);
			WindowBase control = layout.GetWindowByExportID(1);

			if (control != null)
			{
				WindowBase color = control.GetChildByID((uint)ControlIDs.ItemThumbnailWindow, true);

				// If there are 3 colors in colorInfo (for example)
				// Only hide control of 4th color in Thumbnail
				int numColorControls = colorInfo.Colors.Length;
				ControlIDs controlBase = ControlIDs.ItemThumbnailColor1;
                // There are always four swatch controls. Each is shown and tinted only when the
                // preset has a color at that index.
                for (int i = 0; i < 4; ++i)
				{
					WindowBase colorWindow = color.GetChildByID((uint)controlBase + (uint)i, false);

					if (i < numColorControls)
					{
						colorWindow.Visible = true;
						Color col = colorInfo.Colors[i];
						// Alpha is forced to 255, so the swatch is drawn opaque whatever alpha the
						// preset stores.
						col.Alpha = 255;
						colorWindow.ShadeColor = col;
					}
					else
					{
						colorWindow.Visible = false;
					}
				}

				CustomContentIcon thumb = control.GetChildByID((uint)ControlIDs.ItemCustom, true) as CustomContentIcon;
				thumb.ContentType = contentType;

				ItemGridCellItem item = new ItemGridCellItem(control, preset);
				grid.AddItem(item);
			}
		}

		/// <summary>
		/// Gives the tooltip text for a part cell: empty for an invalid key, otherwise the part's
		/// name.
		/// </summary>
		private string GetPartName(CASPart part)
		{
			if (part.Key == ResourceKey.kInvalidResourceKey)
			{
				return "";
			}
			return CASUtils.PartDataGetName(part.Key);
		}

		/// <summary>
		/// Adds one cell to the parts grid. The "none" sentinel gets only the bare layout. A real
		/// part also gets its large thumbnail, a custom content icon, a name tooltip and a wardrobe
		/// marker when the active wardrobe holds it.
		/// </summary>
		private void AddPartsGridItem(ItemGrid catalog, ResourceKey layoutKey, CASPart part)
		{
			Layout layout = UIManager.LoadLayout(layoutKey);
			WindowBase control = layout.GetWindowByExportID(1);

			if (control != null)
			{
				if (part.Key != kInvalidCASPart.Key)
				{
					Window win = control.GetChildByID((uint)ControlIDs.ItemThumbnailWindow, true) as Window;
					if (win != null)
					{
						ImageDrawable drawable = win.Drawable as ImageDrawable;
						if (drawable != null)
						{
							ThumbnailKey key = new ThumbnailKey(part.Key, (uint)part.BodyType, (uint)part.AgeGenderSpecies, ThumbnailSize.Large);
							drawable.Image = UIManager.GetCASThumbnailImage(key);

							// Invalidate makes the window redraw with the newly assigned image.
							win.Invalidate();
						}
					}

					// Determine if custom and flag as such
					CustomContentIcon custom = control.GetChildByID((uint)ControlIDs.ItemCustom, true) as CustomContentIcon;
					custom.ContentType = UIUtils.GetCustomContentType(part.Key);

					control.TooltipText = GetPartName(part);

					// Check if in users wardrobe
					if (Responder.Instance.CASModel.ActiveWardrobeContains(part))
					{
						WindowBase wardrobe = control.GetChildByID((uint)ControlIDs.ItemWardrobe, true);

						if (wardrobe != null)
						{
							wardrobe.Visible = true;
						}
					}
				}

				// The CASPart is the cell tag, so OnGridPartsClick and OnUndoRedo can recover the
				// part from the grid.
				ItemGridCellItem item = new ItemGridCellItem(control, part);
				catalog.AddItem(item);
			}
		}

		/// <summary>
		/// Returns the first worn part of the body type, or the sentinel when none is worn. Callers
		/// test for that by comparing keys.
		/// </summary>
		private CASPart GetWornPart(Sims3.SimIFace.CAS.BodyTypes bodyType)
		{
			List<CASPart> parts = Responder.Instance.CASModel.GetWornParts(bodyType);

			if (parts.Count > 0)
			{
				return parts[0];
			}
			else
			{
				return kInvalidCASPart;
			}
		}

		/// <summary>
		/// Puts the sentinel at index 0, so grid index 0 is always the "none" choice. The list is
		/// copied into a List&lt;object&gt;, the form passed to FilterObjects.
		/// </summary>
		private List<object> GetVisibleParts(Sims3.SimIFace.CAS.BodyTypes bodyType)
		{
			ArrayList parts = Responder.Instance.CASModel.GetVisibleCASParts(bodyType);
			parts.Insert(0, kInvalidCASPart);
			List<object> partsList = new List<object>(parts.ToArray());
			return partsList;
		}

		/// <summary>
		/// Switches tabs. It hides both windows, shows the one for the category and sizes the
		/// center panel. OnTick runs only while the accessory tab is active. The category is stored
		/// before HideUnusedIcons, which reads it, and then both grids are rebuilt.
		/// </summary>
		private void SetCategory(Sims3.SimIFace.CAS.BodyTypes category)
		{
            CASFacialDetails centerPanel = CASFacialDetails.gSingleton;
			mWindowCostume.Visible = false;
			mWindowMakeup.Visible = false;

			switch (category)
			{
				case Sims3.SimIFace.CAS.BodyTypes.Lipstick:
				case Sims3.SimIFace.CAS.BodyTypes.EyeShadow:
				case Sims3.SimIFace.CAS.BodyTypes.Eyeline:
				case Sims3.SimIFace.CAS.BodyTypes.Blush:
					mWindowMakeup.Visible = true;
					centerPanel.SetLongPanel(true);

					// Leaving the accessory tab stops row animation and hides the content filter.
					Tick -= new UIEventHandler<UIEventArgs>(this.OnTick);

					mButtonCostumeFilter.Selected = false;

					mContentTypeFilter.Visible = false;
					break;

				case Sims3.SimIFace.CAS.BodyTypes.Accessory:
					mWindowCostume.Visible = true;

					centerPanel.SetLongPanel(false);
					centerPanel.SetShortPanelHeight(CASMakeup.kPanelHeightCostume);
					CASPart wornPart = GetWornPart(category);
					if (wornPart.Key != kInvalidCASPart.Key)
					{
						mButtonDesignCostume.Enabled = true;
					}
					else
					{
						mButtonDesignCostume.Enabled = false;
					}
					UpdateCostumePresetState();

					// Removing before adding keeps a single Tick subscription when the accessory
					// tab is chosen twice in a row.
					Tick -= new UIEventHandler<UIEventArgs>(this.OnTick);
					Tick += new UIEventHandler<UIEventArgs>(this.OnTick);
					break;
			}

			sCategory = category;

			// HideUnusedIcons may call SetCategory(Accessory) itself when the chosen tab has no
			// parts. sCategory is then Accessory when this call resumes, so the grids below are
			// built for the costume tab.
			HideUnusedIcons();

            PopulatePartsGrid(sCategory);

            CASPart part = GetWornPart(sCategory);

			// For Accessory, PopulatePresetsGrid changes nothing.
			PopulatePresetsGrid(sCategory, part, mButtonFilter.Selected);
		}

       

        /// <summary>
        /// Shows a tab button only when the model has visible parts for its type, then spaces the
        /// visible buttons 39 apart around x = 110. If a hidden button was selected, it switches to
        /// the accessory tab and returns before repositioning.
        /// </summary>
        private void HideUnusedIcons()
		{
			BodyTypes[] types = new BodyTypes[]
			{
				BodyTypes.EyeShadow,
				BodyTypes.Eyeline,
				BodyTypes.Blush,
				BodyTypes.Lipstick,
				BodyTypes.Accessory
			};

			List<Button> visibleButtons = new List<Button>();

			ICASModel model = Responder.Instance.CASModel;

			foreach (BodyTypes type in types)
			{
				ArrayList visibleParts = model.GetVisibleCASParts(type);

				// Accessory has no case below, so it keeps this default ID.
				ControlIDs controlId = ControlIDs.ButtonCostume;
				switch (type)
				{
					case BodyTypes.EyeShadow:
						controlId = ControlIDs.ButtonEyeshadow;
						break;
					case BodyTypes.Eyeline:
						controlId = ControlIDs.ButtonEyeliner;
						break;
					case BodyTypes.Blush:
						controlId = ControlIDs.ButtonBlush;
						break;
					case BodyTypes.Lipstick:
						controlId = ControlIDs.ButtonLipstick;
						break;
				}

				Button button = GetChildByID((uint)controlId, true) as Button;

				if (visibleParts.Count > 0)
				{
					button.Visible = true;
					visibleButtons.Add(button);
				}
				else
				{
					button.Visible = false;
					if (button.Selected)
					{
						button.Selected = false;
						Button accessoryButton = GetChildByID((uint)ControlIDs.ButtonCostume, true) as Button;
                        accessoryButton.Selected = true;
                        // The category check avoids re-entering SetCategory for the tab that is
                        // already being set up.
                        if(sCategory != BodyTypes.Accessory)
						    SetCategory(Sims3.SimIFace.CAS.BodyTypes.Accessory);
						return;
					}
				}
			}

			float buttonCount = (float)visibleButtons.Count;
			float width = 42f;
			// Start is 110 minus half the group width, where the group width is n buttons of 42
			// overlapping by 3. For example, n = 5 gives 110 - 105 + 6 = 11. The lefts are then
			// 11, 50, 89, 128 and 167, and (11 + 167 + 42) / 2 = 110.
			float leftMostPositionStandard = 110f - buttonCount * 0.5f * width - (buttonCount - 1f) * 0.5f * -3f;
			float absoluteDistanceFromSliderStandard = 39f;
			float currentX = leftMostPositionStandard;
			foreach (Button visibleButton in visibleButtons)
			{
				visibleButton.Position = new Vector2(currentX, visibleButton.Position.y);
				currentX += absoluteDistanceFromSliderStandard;
			}
		}

		/// <summary>
		/// Delete and share apply only to user-created color presets. With no selection, or a
		/// selection past the end of the grid, both are disabled.
		/// </summary>
		private void UpdatePresetState()
		{
			if (mGridMakeupPresets.SelectedItem < 0 || mGridMakeupPresets.Count <= mGridMakeupPresets.SelectedItem)
			{
				mButtonDelete.Enabled = false;
				mButtonShare.Enabled = false;
				return;
			}

			ResourceKey presetKey = (ResourceKey)mGridMakeupPresets.SelectedTag;
			if (ObjectDesigner.IsUserColorInfoPreset(presetKey))
			{
				mButtonDelete.Enabled = true;
				mButtonShare.Enabled = true;
			}
			else
			{
				mButtonDelete.Enabled = false;
				mButtonShare.Enabled = false;
			}
		}

		/// <summary>
		/// Enables costume delete and share only for a valid current preset whose design is a user
		/// preset. SetCASPart must run first, because the index lookup and user check work on the
		/// designer's current part. uint.MaxValue means the preset id was not found.
		/// </summary>
		private void UpdateCostumePresetState()
		{
			if (mCurrentPreset != null && mCurrentPreset.Valid)
			{
				// Set the designer to this wornPart's key, required to check if design is user.

				ObjectDesigner.SetCASPart(mCurrentPreset.mPart.Key);

				uint designIndex = ObjectDesigner.GetDesignPresetIndexFromId(mCurrentPreset.mPresetId);

				if (designIndex != uint.MaxValue && ObjectDesigner.IsUserDesignPreset((uint)designIndex))
				{
					mButtonDeleteCostume.Enabled = true;
					mButtonShareCostume.Enabled = true;
				}
				else
				{
					mButtonDeleteCostume.Enabled = false;
					mButtonShareCostume.Enabled = false;
				}
			}
			else
			{
				mButtonDeleteCostume.Enabled = false;
				mButtonShareCostume.Enabled = false;
			}
		}

        /// <summary>
        /// Reads tint colors from a preset entry. Each color is text whose first three
        /// comma-separated parts become x, y and z, so "0.5,0.2,0.1,1" gives (0.5, 0.2, 0.1). It
        /// returns null for a missing dictionary or when neither tint complate is present.
        /// </summary>
        private Vector3[] GetMakeupVectorColors(KeyValuePair<string, Dictionary<string, Complate>> presetEntry)
		{
			if (presetEntry.Value == null)
			{
				return null;
			}

			if (presetEntry.Value.ContainsKey("CasOverlayMultiTintable"))
			{
				List<Vector3> vecColors = new List<Vector3>();

				Complate combinedSkinOverlayMultiTintable = presetEntry.Value["CasOverlayMultiTintable"];

				Complate.Variable tintEnabledVar;
				string[] components;
				Vector3 colorVec;

				foreach (string tintVarngame in kMultiTintableVarnames)
				{
					// The loop ends at the first tint whose Enabled text is not "true", ignoring
					// case, so up to four colors come back in A-to-D order.
					tintEnabledVar = combinedSkinOverlayMultiTintable.FindVariable(tintVarngame + " Enabled");

					//(behaves as bool)
					if (tintEnabledVar.Value.ToLower() != "true")
						break;

					tintEnabledVar = combinedSkinOverlayMultiTintable.FindVariable(tintVarngame);
					components = tintEnabledVar.Value.Split(new char[] { ',' });
					colorVec = new Vector3(float.Parse(components[0]), float.Parse(components[1]), float.Parse(components[2]));
					vecColors.Add(colorVec);
				}

				return vecColors.ToArray();
			}
			else
			{
               
				// The single-tint complate always gives a one-element array.
				if (presetEntry.Value.ContainsKey("CasSkinOverlayTintable"))
				{
					Complate skinOverlayTintable = presetEntry.Value["CasSkinOverlayTintable"];

					Complate.Variable tintColorVar = skinOverlayTintable.FindVariable("Tint Color");
					string[] components = tintColorVar.Value.Split(new char[] { ',' });
					Vector3 colorVec = new Vector3(float.Parse(components[0]), float.Parse(components[1]), float.Parse(components[2]));
					return new Vector3[] { colorVec };
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Looks up the part's pattern entry and reads its colors; the sentinel gives null.
		/// </summary>
		private Vector3[] GetMakeupVectorColors(CASPart part)
		{
			if (part.Key != kInvalidCASPart.Key)
			{
				KeyValuePair<string, Dictionary<string, Complate>> presetEntry
					= CompositorUtil.GetPatternsFromCASPart(part);

				 return GetMakeupVectorColors(presetEntry);
			}
			else
			{
				return null;
			}
		}

		private Vector3[] GetMakeupVectorColors(BodyTypes type)
		{
			return GetMakeupVectorColors(GetWornPart(type));
		}

		/// <summary>
		/// Converts the worn part's tint vectors to colors for the picker. With the cheat on, the
		/// array is widened to four entries. For example, two tints give four colors, the last two
		/// filled as set below. It returns null when there is no part or no tint pattern.
		/// </summary>
		private Color[] GetMakeupColors(BodyTypes type)
		{
			Vector3[] vecColors = GetMakeupVectorColors(type);

			if (vecColors != null)
			{
				int numElements = vecColors.Length;

				if (CASController.Singleton.ShowAllMakeupPresetsCheat)
				{
					numElements = 4;
				}

				Color[] colors = new Color[numElements];

				for (int i = 0; i < vecColors.Length; ++i)
				{
					colors[i] = CompositorUtil.Vector3ToColor(vecColors[i]);
				}

				// Set unknown remaining colors to unsaturated
				for (int i = vecColors.Length; i < numElements; ++i)
				{
					colors[i] = unchecked((Color)(Color.Preset)(-1)); // 0xFFFFFFFF
				}

				return colors;
			}
			else
			{
				// Part doesn’t exist or has no patterns
				return null;
			}
		}

		/// <summary>
		/// Applies colors to the worn part of the given type as a commit only, never adding a part.
		/// </summary>
		private void SetMakeupColors(BodyTypes type, Color[] colors, bool finalize)
		{
			SetMakeupColors(GetWornPart(type), colors, finalize, false);
		}

		/// <summary>
		/// Writes colors into the part's tint complate and reprocesses it. It then commits the
		/// entry to the worn part, or, with addPart, adds the part and commits in one request. If
		/// neither complate is found, the unchanged entry is still committed.
		/// </summary>
		private void SetMakeupColors(CASPart part, Color[] colors, bool finalize, bool addPart)
		{
			if (part.Key != kInvalidCASPart.Key)
			{
				KeyValuePair<string, Dictionary<string, Complate>> presetEntry
					= CompositorUtil.GetPatternsFromCASPart(part);

				if (presetEntry.Value.ContainsKey("CasOverlayMultiTintable"))
				{
					int index = 0;

					Complate combinedSkinOverlayMultiTintable = presetEntry.Value["CasOverlayMultiTintable"];

					Complate.Variable tintEnabledVar;

					foreach (string tintVarngame in kMultiTintableVarnames)
					{
						// Writing stops at the first disabled tint or when the colors run out. For
						// example, four enabled tints with two colors update only A and B.
						tintEnabledVar = combinedSkinOverlayMultiTintable.FindVariable(tintVarngame + " Enabled");

						//(behaves as bool)
						if (tintEnabledVar.Value.ToLower() != "true" || index >= colors.Length)
							break;

						tintEnabledVar = combinedSkinOverlayMultiTintable.FindVariable(tintVarngame);
						Vector3 colorVec = CompositorUtil.ColorToVector3(colors[index]);

						// Color text is "x,y,z,1", so (0.5, 0.25, 1) is written as "0.5,0.25,1,1".
						string colorText = colorVec.x + "," + colorVec.y + "," + colorVec.z + ",1";
						tintEnabledVar.Value = colorText;

						++index;
					}
					combinedSkinOverlayMultiTintable.Process();
				}
				else if (presetEntry.Value.ContainsKey("CasSkinOverlayTintable"))
				{
					Complate skinTorsoTintable = presetEntry.Value["CasSkinOverlayTintable"];

					Complate.Variable tintColorVar = skinTorsoTintable.FindVariable("Tint Color");

					Vector3 colorVec = CompositorUtil.ColorToVector3(colors[0]);

					string colorText = colorVec.x + "," + colorVec.y + "," + colorVec.z + ",1";
					tintColorVar.Value = colorText;
					// Both branches call Process after writing, before the commit.
					skinTorsoTintable.Process();
				}

                // OnGridPartsClick passes addPart when swapping to a new part, so the new part
                // arrives already carrying the old part's colors.
                if (!addPart)
                {
                    Responder.Instance.CASModel.RequestCommitPresetToPart(part, presetEntry, finalize);
                }
                else
                {
                    Responder.Instance.CASModel.RequestAddPartAndCommitPreset(part, presetEntry);
                }
			}
		}

		/// <summary>
		/// Reads opacity from the multi-tint complate if present, otherwise from the single-tint
		/// one. The first complate found decides the result. A missing Opacity variable, a missing
		/// complate or the sentinel part all give 1.
		/// </summary>
		private float GetMakeupOpacity(CASPart part)
		{
			if (part.Key != kInvalidCASPart.Key)
			{
				KeyValuePair<string, Dictionary<string, Complate>> presetEntry
					= CompositorUtil.GetPatternsFromCASPart(part);

				string[] overlayNames = new string[] { "CasOverlayMultiTintable", "CasSkinOverlayTintable" };
				foreach( string name in overlayNames )
				{
					if (presetEntry.Value.ContainsKey(name))
					{ 
						Complate combinedSkinOverlayMultiTintable = presetEntry.Value[name];

						Complate.Variable opacityVar = combinedSkinOverlayMultiTintable.FindVariable("Opacity");

						if (opacityVar == null)
						{
							return 1;
						}
		
						return float.Parse(opacityVar.Value);
					}
				}
			}

			return 1;
		}

		/// <summary>
		/// Writes the opacity text into each tint complate present, reprocessing and committing
		/// after each one, so an entry with both complates is committed twice. A complate without
		/// an Opacity variable ends the loop before the next one is tried.
		/// </summary>
		private void SetMakeupOpacity(CASPart part, float opacity, bool finalize)
		{
			if (part.Key != kInvalidCASPart.Key)
			{
				KeyValuePair<string, Dictionary<string, Complate>> presetEntry = CompositorUtil.GetPatternsFromCASPart(part);

				string[] overlayNames = new string[] { "CasOverlayMultiTintable", "CasSkinOverlayTintable" };
				foreach (string name in overlayNames)
				{
					if (presetEntry.Value.ContainsKey(name))
					{ 
						Complate complate = presetEntry.Value[name];

						Complate.Variable opacityVar = complate.FindVariable("Opacity");
						if (opacityVar == null)
						{
							break;
						}
			
						opacityVar.Value = opacity.ToString();
						complate.Process();

						Responder.Instance.CASModel.RequestCommitPresetToPart(part, presetEntry, finalize);
					}
				}
			}
		}

		/// <summary>
		/// Strict form: the vector count must equal the preset's color count, capped at 4.
		/// </summary>
		internal static bool CompareColors(Vector3[] vecColors, ColorInfo colorInfo)
		{
			return CompareColors(vecColors, colorInfo, false);
		}

		/// <summary>
		/// With allowShorterColorInfo, only the overlapping prefix is compared. For example, two
		/// vectors against a three-color preset fail the strict form but compare two pairs here.
		/// </summary>
		internal static bool CompareColors(Vector3[] vecColors, ColorInfo colorInfo, bool allowShorterColorInfo)
		{
			int numToCompare = Math.Min(colorInfo.Colors.Length, 4);

			if (!allowShorterColorInfo && vecColors.Length != numToCompare)
			{
				return false;
			}

			numToCompare = Math.Min(numToCompare, vecColors.Length);

			for (int i = 0; i < numToCompare; ++i)
			{
				if (!Vector3ColorCompare(vecColors[i], CompositorUtil.ColorToVector3(colorInfo.Colors[i])))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Colors count as equal when the squared length of their difference is below
		/// kMakeupColorEpsilon.
		/// </summary>
		private static bool Vector3ColorCompare(Vector3 v1, Vector3 v2)
		{
			Vector3 o = v1 - v2;
			return (o.LengthSqr() < kMakeupColorEpsilon);
		}

		/// <summary>
		/// Counts the enabled tints up to the first disabled one for a multi-tint part, gives 1 for
		/// a single-tint part, and 0 for the sentinel or a part with neither complate.
		/// </summary>
		private int GetNumColorChannels(CASPart part)
		{
			if (part.Key != kInvalidCASPart.Key)
			{
				KeyValuePair<string, Dictionary<string, Complate>> presetEntry
					= CompositorUtil.GetPatternsFromCASPart(part);

				if (presetEntry.Value.ContainsKey("CasOverlayMultiTintable"))
				{
					int index = 0;

					Complate combinedSkinOverlayMultiTintable = presetEntry.Value["CasOverlayMultiTintable"];

					Complate.Variable enabled;

					foreach (string tintVarngame in kMultiTintableVarnames)
					{
						enabled = combinedSkinOverlayMultiTintable.FindVariable(tintVarngame + " Enabled");

						//(behaves as bool)
						if (enabled.Value.ToLower() != "true")
							break;

						++index;
					}

					return index;
				}
				else if (presetEntry.Value.ContainsKey("CasSkinOverlayTintable"))
				{
					return 1;
				}
			}

			return 0;
		}

		/// <summary>
		/// Runs as a one-shot task started by OnButtonDesignClick. The dialog handlers are
		/// subscribed only around the Show call and removed after it returns. Row ticking is paused
		/// meanwhile on the accessory tab. If the worn part has no colors, the dialog is not shown.
		/// </summary>
		private void ShowColorPickerTask()
		{
			CASMultiColorPickerDialog.OnColorsChanged += new CASMultiColorPickerDialog.ColorsChanged(this.OnColorsChanged);
			CASMultiColorPickerDialog.OnColorsSaved += new CASMultiColorPickerDialog.ColorsSaved(this.OnColorsSaved);
			CASMultiColorPickerDialog.OnDialogClosed += new CASMultiColorPickerDialog.DialogClosed(this.OnDialogClosed);

			if (sCategory == BodyTypes.Accessory)
			{
				Tick -= new UIEventHandler<UIEventArgs>(this.OnTick);
			}

            bool showCantChangeEyecolorText = true;

			Color[] colors = GetMakeupColors(sCategory);
			if (colors != null)
			{
				CASMultiColorPickerDialog.Show(colors, colors.Length, showCantChangeEyecolorText, null);
			}

			if (sCategory == BodyTypes.Accessory)
			{
				Tick += new UIEventHandler<UIEventArgs>(this.OnTick);
			}

			CASMultiColorPickerDialog.OnColorsChanged -= new CASMultiColorPickerDialog.ColorsChanged(this.OnColorsChanged);
			CASMultiColorPickerDialog.OnColorsSaved -= new CASMultiColorPickerDialog.ColorsSaved(this.OnColorsSaved);
			CASMultiColorPickerDialog.OnDialogClosed -= new CASMultiColorPickerDialog.DialogClosed(this.OnDialogClosed);
		}

		/// <summary>
		/// Live preview while colors are edited: the commit is not finalized, so OnDialogClosed can
		/// still finalize or undo it.
		/// </summary>
		private void OnColorsChanged(Color[] colors)
		{
			SetMakeupColors(sCategory, colors, false);
		}

		/// <summary>
		/// Saves the edited colors as a new preset unless an equal one already exists. Accessory
		/// saves a design preset on the worn part; makeup saves a color preset for the tab's
		/// subcategory. It reports success, then duplicate, else failure.
		/// </summary>
		private void OnColorsSaved(Color[] colors)
		{
			bool success = false;
			bool presetAlreadyExists = false;

			if (sCategory == BodyTypes.Accessory)
			{
				CASPart wornPart = GetWornPart(BodyTypes.Accessory);
				ObjectDesigner.SetCASPart(wornPart.Key);

				// Check for duplicates!
				Vector3[] colorVecs = GetMakeupVectorColors(wornPart);
				// Each existing preset of the worn part is parsed back into a pattern entry so its
				// tint vectors can be compared with the part's current ones.
				uint presetCount = CASUtils.PartDataNumPresets(wornPart.Key);

				for (uint presetIndex = 0; presetIndex < presetCount; presetIndex++)
				{
					string presetString = CASUtils.PartDataGetPreset(wornPart.Key, presetIndex);

					KeyValuePair<string, Dictionary<string, Complate>> presetEntry
						= (KeyValuePair<string, Dictionary<string, Complate>>)
						SimBuilder.GetPresetEntryFromPresetString(presetString);

					Vector3[] presetColorVecs = GetMakeupVectorColors(presetEntry);
					// Assumed a duplicate until a channel differs. Only the stored preset's
					// channel count is compared, so an equal prefix counts as a match. With no
					// presets the flag stays false.
					presetAlreadyExists = true;

					for (uint channelIndex = 0; channelIndex < presetColorVecs.Length; channelIndex++)
					{
						if (!colorVecs[channelIndex].IsSimilarTo(presetColorVecs[channelIndex]))
						{
							presetAlreadyExists = false;
							break;
						}
					}

					if (presetAlreadyExists)
					{
 						break;
					}
				}

				if (!presetAlreadyExists)
				{
					string presetString = Responder.Instance.CASModel.GetDesignPreset(wornPart);
					uint presetIndex = ObjectDesigner.AddDesignPreset(presetString);
					success = (presetIndex != uint.MaxValue);

					// The row showing this part rebuilds its preset cells so the new design
					// appears.
					CASClothingRow clothingRow = this.FindRow(wornPart);
					if (clothingRow != null)
					{
						clothingRow.CreateGridItems(true);
						clothingRow.PopulateGrid(true);
					}

					// Enable filter button
					mButtonCostumeFilter.Tag = true;
					mContentTypeFilter.UpdateFilterButtonState();

					// The thumbnail of the new preset is invalidated so it is redrawn with the
					// saved colors.
					ThumbnailKey thumbKey = new ThumbnailKey(wornPart.Key, (int)CASUtils.PartDataGetPresetId(wornPart.Key, presetIndex),
						(uint)wornPart.BodyType, (uint)wornPart.AgeGenderSpecies, ThumbnailSize.Large);

					ThumbnailManager.InvalidateThumbnail(thumbKey);
				}
			}
			else
			{
				foreach (ItemGridCellItem item in mGridMakeupPresets.Items)
				{
					// Same rule against the grid's presets: each channel of a preset must be
					// similar to the matching dialog color. An empty grid leaves the flag false,
					// so the colors get saved.
					presetAlreadyExists = true;
					ResourceKey presetKey = (ResourceKey)item.mTag;

					ColorInfo colorInfo = ColorInfo.FromResourceKey(presetKey);
					for (int i = 0; i < colorInfo.Colors.Length; ++i)
					{
						Vector3 thisColorVec = CompositorUtil.ColorToVector3(colors[i]);
						Vector3 presetColorVec = CompositorUtil.ColorToVector3(colorInfo.Colors[i]);

						if (!thisColorVec.IsSimilarTo(presetColorVec))
						{
							presetAlreadyExists = false;
							break;
						}
					}

					if (presetAlreadyExists)
					{
						break;
					}
				}

				if (!presetAlreadyExists)
				{
					ColorInfo colorInfo = new ColorInfo();

					colorInfo.Usage = ColorInfo.PreferredUse.CAS;

					switch (sCategory)
					{
						case BodyTypes.Blush:
							colorInfo.UsageSubCategory = ColorInfo.eUsageSubCategory.Blush;
							break;
						case BodyTypes.EyeShadow:
							colorInfo.UsageSubCategory = ColorInfo.eUsageSubCategory.Eyeshadow;
							break;
						case BodyTypes.Eyeline:
							colorInfo.UsageSubCategory = ColorInfo.eUsageSubCategory.Eyeliner;
							break;
						case BodyTypes.Lipstick:
							colorInfo.UsageSubCategory = ColorInfo.eUsageSubCategory.Lipstick;
							break;
					}

					colorInfo.Colors = colors;
					ResourceKey presetKey = colorInfo.SaveMakeupPreset(colorInfo.UsageSubCategory);
					success = (presetKey != ResourceKey.kInvalidResourceKey);

					// Rebuilding the grid lists the newly saved preset.
					PopulatePresetsGrid(sCategory, GetWornPart(sCategory), mButtonFilter.Selected);
				}
			}

			if (success)
			{
				CASController.Singleton.ErrorMsg(CASErrorCode.SaveSuccess);
				return;
			}
			else if (presetAlreadyExists)
			{
				// The duplicate message is shown from a one-shot task, apart from this handler.
				Simulator.AddObject(new OneShotFunctionTask(() =>
				{
                    string msg = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Hair:SaveDuplicate");
                    SimpleMessageDialog.Show(null, msg, ModalDialog.PauseMode.PauseTask, new Vector2(-1, -1), "ui_error", "ui_hardwindow_close");

				}));
				return;
			}
			CASController.Singleton.ErrorMsg(CASErrorCode.SaveFailed);
		}

		/// <summary>
		/// On accept, the colors are committed finalized and the selection is resynced: costume
		/// rows and focus are refreshed, or makeup selects the matching preset. On cancel after
		/// live changes, one undo reverts the preview and the redo list is cleared.
		/// </summary>
		private void OnDialogClosed(bool accept, bool colorChanged, Color[] colors)
		{
			// Undo changes if we did a prepopulate and clicked cancel
			if (sCategory == BodyTypes.Accessory)
			{
				if (accept)
				{
					SetMakeupColors(sCategory, colors, true);

					List<ItemGridCellItem> items = mGridCostumeParts.Items;
					int count = 0;

					foreach (ItemGridCellItem item in items)
					{
						CASClothingRow clothingRow = item.mWin as CASClothingRow;
						if (clothingRow != null)
						{
							// Each row refreshes and the row with a selection takes focus. Its
							// preset then drives the costume button state, and count tracks that
							// row's index in the grid.
							clothingRow.ShowSelectedItem(false);
							if (clothingRow.SelectedItem != -1)
							{
								clothingRow.CreateGridItems(true);
								clothingRow.PopulateGrid(true);

								mGridCostumeParts.SelectedItem = count;
								mCurrentFocusedRow = clothingRow;
								mCurrentFocusedRow.SetArrowGlow(true);
								mCurrentPreset = mCurrentFocusedRow.Selection as CASPartPreset;
								UpdateCostumePresetState();
							}
							++count;
						}
					}
				}
				else if (colorChanged)
				{
					Responder.Instance.CASModel.RequestUndo();
					Responder.Instance.CASModel.RequestClearRedoOperations();
				}
			}
			else
			{
				if (accept)
				{
					SetMakeupColors(sCategory, colors, true);

					// Cleared first, so colors that match no preset leave nothing selected.
					mGridMakeupPresets.SelectedItem = -1;

					int count = 0;
					List<ItemGridCellItem> items = mGridMakeupPresets.Items;

					Vector3[] thisColorVecs = new Vector3[colors.Length];
					foreach( Color col in colors )
					{ 
						thisColorVecs[count++] = CompositorUtil.ColorToVector3(col);
					}

					count = 0;

					foreach (ItemGridCellItem item in items)
					{
						ResourceKey presetKey = (ResourceKey)item.mTag;
						ColorInfo colorInfo = ColorInfo.FromResourceKey(presetKey);
						if (CASMakeup.CompareColors(thisColorVecs, colorInfo))
						{
							mGridMakeupPresets.SelectedItem = count;
							break;
						}

						++count;
					}

					UpdatePresetState();
					return;
				}
				else if (colorChanged)
				{
					Responder.Instance.CASModel.RequestUndo();
					Responder.Instance.CASModel.RequestClearRedoOperations();
				}
			}
		}

		#region ICASRowController Interface
		/// <summary>
		/// Grid that holds the costume rows.
		/// </summary>
		public ItemGrid ContainerGrid
		{
			get
			{
				return mGridCostumeParts;
			}
		}

		public CASClothingRow CurrentFocusedRow
		{
			get
			{
				return mCurrentFocusedRow; 
			}
			set
			{
				mCurrentFocusedRow = value;
			}
		}

		public CASClothingRow TempFocusedRow
		{
			get
			{
				return mTempFocusedRow; 
			}
			set
			{
				mTempFocusedRow = value;
			}
		}

		public CASPartPreset CurrentPreset
		{
			get
			{
				return mCurrentPreset; 
			}
			set
			{
				mCurrentPreset = value;
			}
		}

		/// <summary>
		/// Always null here.
		/// </summary>
		public ArrayList PartPresetsList
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Proportional stopwatch timing the gap between ticks for row animation.
		/// </summary>
		private StopWatch mStopWatch = StopWatch.Create(StopWatch.TickStyles.Proportional);

		/// <summary>
		/// Advances both focused rows by the time since the last tick. While a modal dialog is up,
		/// the stopwatch is reset so the wait is not passed on as one large step. Each step is
		/// capped at 0.2, so a 1.5 gap advances by 0.2.
		/// </summary>
		private void OnTick(WindowBase sender, UIEventArgs args)
		{
			if (UIManager.IsModal())
			{
				mStopWatch.Reset();
				return;
			}

			float elapsed = mStopWatch.GetElapsedTimeFloat();
			mStopWatch.Restart();
			elapsed = Math.Min(elapsed, 0.2f);

			if (mCurrentFocusedRow != null)
			{
				mCurrentFocusedRow.Update(elapsed);
			}

			if (mTempFocusedRow != null)
			{
				mTempFocusedRow.Update(elapsed);
			}
		}

		/// <summary>
		/// Row callback for a chosen part and preset. The sentinel removes every worn part of its
		/// body type. A part not yet worn is added, with the preset string if there is one. A part
		/// already worn gets the preset committed to it.
		/// </summary>
		public void SelectItem(CASPart part, CASPartPreset preset)
		{
			ICASModel model = Responder.Instance.CASModel;

			List<CASPart> wornParts = model.GetWornParts(part.BodyType);

			bool foundOne = false;

			if (part.Key == kInvalidCASPart.Key)
			{
				foreach (CASPart wornPart in wornParts)
				{
					model.RequestRemoveCASPart(wornPart);
				}
			}
			else if (!wornParts.Contains(part))
			{
                // Here the flag means the part still has to be added.
                foundOne = true;
			}

			if (preset != null)
			{
				mCurrentPreset = preset;

				if (preset.mPresetString != null)
				{
					if (foundOne) // add with preset
					{
						model.RequestAddCASPart(part, preset.mPresetString);
					}
					else
					{
					model.RequestCommitPresetToPart(part, preset.mPresetString);
					}
				}
			}
			else if(foundOne) // add a part without preset
			{
				model.RequestAddCASPart(part, false);
			}

			UpdateCostumePresetState();

			Audio.StartSound("ui_tertiary_button");
		}

		/// <summary>
		/// Removes every worn part of the type and clears the current preset, which disables
		/// costume delete and share.
		/// </summary>
		public void RemoveItem(BodyTypes partType)
		{
			ICASModel model = Responder.Instance.CASModel;

			List<CASPart> wornParts = model.GetWornParts(partType);

			foreach (CASPart part in wornParts)
			{
				model.RequestRemoveCASPart(part);
			}

			mCurrentPreset = null;
			UpdateCostumePresetState();

			Audio.StartSound("ui_tertiary_button");
		}

		// Clears the selection of other rows if they are in the same category.
		public void OnRowInItemSelected(CASClothingRow row, BodyTypes bodyType)
		{
			ItemGrid parentGrid = mGridCostumeParts;
			List<ItemGridCellItem> items = parentGrid.Items;

			foreach (ItemGridCellItem item in items)
			{
				CASClothingRow clothingRow = item.mWin as CASClothingRow;
				// Every other row of the same body type loses its selection (-1), so only one row
				// shows a choice per type.
				if (clothingRow != row && clothingRow.CASPart.BodyType == bodyType)
				{
					clothingRow.SelectedItem = -1;
				}
			}
		}

		public bool IsAccessoryType(BodyTypes type)
		{
			return type == BodyTypes.Accessory;
		}

		#endregion

		/// <summary>
		/// Returns the first costume row whose part key matches, or null when no row shows that
		/// part.
		/// </summary>
		internal CASClothingRow FindRow(CASPart part)
		{
			ItemGrid parentGrid = mGridCostumeParts;
			List<ItemGridCellItem> items = parentGrid.Items;
			foreach (ItemGridCellItem item in items)
			{
				CASClothingRow row = item.mWin as CASClothingRow;
				if (row.CASPart.Key == part.Key)
				{
					return row;
				}
			}

			return null;
		}

		#region Event Handlers

		/// <summary>
		/// Model callback. An added accessory enables the design button; an added part of the
		/// active makeup type rebuilds the presets and enables the color button.
		/// </summary>
		private void OnPartAdded(CASPart part)
		{
			if (part.BodyType == BodyTypes.Accessory)
			{
				mButtonDesignCostume.Enabled = true;
			}
			else if (part.BodyType == sCategory)
			{
				PopulatePresetsGrid(sCategory, part, mButtonFilter.Selected);
				mButtonColor.Enabled = true;
			}
		}

		/// <summary>
		/// Resyncs the grid selections with the model after an undo or redo. Makeup reselects the
		/// worn part and the preset matching its colors; costume refreshes the rows as
		/// OnDialogClosed does on accept.
		/// </summary>
		private void OnUndoRedo()
		{
			if (sCategory != BodyTypes.Accessory)
			{
				CASPart wornPart = GetWornPart(sCategory);
				if (wornPart.Key == kInvalidCASPart.Key)
				{
					// With nothing worn, the "none" cell is selected and no preset is.
					mGridMakeupParts.SelectedItem = 0;
					mGridMakeupPresets.SelectedItem = -1;
					mButtonFilter.Enabled = false;
				}
				else
				{
					// Set the selected item in the grid of parts
					int index = 0;

					foreach (ItemGridCellItem itemWindowObject in mGridMakeupParts.Items)
					{
						// The count covers every cell, including "none", so index matches the grid
						// position. For example, a worn part in the third real cell gives index 3.
						if (itemWindowObject.mTag is CASPart)
						{
							CASPart partInfo = (CASPart)itemWindowObject.mTag;
							if (wornPart.Key == partInfo.Key)
							{
								mGridMakeupParts.SelectedItem = index;
								break;
							}
						}
						++index;
					}

					// Set the color parameters for this part
					index = 0;
					Vector3[] colorVecs = GetMakeupVectorColors(wornPart);
					int numRequiredColors = colorVecs != null ? colorVecs.Length : 0;

					// A part without tint colors leaves the preset selection as it is.
					if (numRequiredColors > 0)
					{
						bool foundMatch = false;

						foreach (ItemGridCellItem item in mGridMakeupPresets.Items)
						{
							if (item.mTag is ResourceKey)
							{
								ResourceKey presetKey = (ResourceKey)item.mTag;
								ColorInfo colorInfo = ColorInfo.FromResourceKey(presetKey);

								if (CASMakeup.CompareColors(colorVecs, colorInfo))
								{
									foundMatch = true;
									break;
								}
							}

							++index;
						}

						// After a full pass without a match, index equals the item count, so -1 is
						// used instead.
						mGridMakeupPresets.SelectedItem = (foundMatch ? index : -1);
					}
				}
				UpdatePresetState();
			}
			else
			{
				int count = 0;

				List<ItemGridCellItem> items = mGridCostumeParts.Items;

				foreach (ItemGridCellItem item in items)
				{
					CASClothingRow clothingRow = item.mWin as CASClothingRow;
					if (clothingRow != null)
					{
						clothingRow.ShowSelectedItem(false);
						if (clothingRow.SelectedItem != -1)
						{
							clothingRow.CreateGridItems(true);
							clothingRow.PopulateGrid(true);

							mGridCostumeParts.SelectedItem = count;
							mCurrentFocusedRow = clothingRow;
							mCurrentFocusedRow.SetArrowGlow(true);
							mCurrentPreset = mCurrentFocusedRow.Selection as CASPartPreset;
							UpdateCostumePresetState();
						}
						++count;
					}
				}
			}
		}

		/// <summary>
		/// Model callback. Removing the accessory disables design; removing the active makeup
		/// type's part empties the presets and disables filter and color.
		/// </summary>
		private void OnPartRemoved(CASPart part)
		{
			if (part.BodyType == BodyTypes.Accessory)
			{
				mButtonDesignCostume.Enabled = false;
			}
			else if(part.BodyType == sCategory)
			{
				mGridMakeupPresets.Clear();
				mButtonFilter.Enabled = false;
				mButtonColor.Enabled = false;
			}
		}

		/// <summary>
		/// Maps the clicked tab button's ID to its category.
		/// </summary>
		private void OnButtonTabClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			switch ((ControlIDs)sender.ID)
			{
				case ControlIDs.ButtonEyeshadow:
					SetCategory(BodyTypes.EyeShadow);
					break;
				case ControlIDs.ButtonEyeliner:
					SetCategory(BodyTypes.Eyeline);
					break;
				case ControlIDs.ButtonBlush:
					SetCategory(BodyTypes.Blush);
					break;
				case ControlIDs.ButtonLipstick:
					SetCategory(BodyTypes.Lipstick);
					break;
				case ControlIDs.ButtonCostume:
					SetCategory(BodyTypes.Accessory);
					break;
			}
		}
		
		/// <summary>
		/// Stores the lock button's new state in the model and updates the tooltip to name the
		/// active mode.
		/// </summary>
		private void OnLockCategoryButtonClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			bool propagate = (sender as Button).Selected;
			Responder.Instance.CASModel.PropagateMakeUpStyles = propagate;

			if (propagate)
			{
				sender.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS:ApplyToAllMakeup");
			}
			else
			{
				sender.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS:PerCategoryMakeup");
			}
            
		}

		/// <summary>
		/// Reacts to a part cell click. "None" removes the worn part; choosing a part while another
		/// is worn adds it carrying the current colors; choosing with nothing worn adds it plainly.
		/// </summary>
		private void OnGridPartsClick(ItemGrid sender, ItemGridCellClickEvent args)
		{
			if (args.mTag is CASPart)
			{
				CASPart wornPart = GetWornPart(sCategory);
				CASPart part = (CASPart)args.mTag;

                if (part.Key == kInvalidCASPart.Key)
                {
                    if (wornPart.Key != kInvalidCASPart.Key)
                    {
                        Responder.Instance.CASModel.RequestRemoveCASPart(wornPart);
                    }
                }
                else if (wornPart.Key != kInvalidCASPart.Key)
                {
                       Color[] colors = GetMakeupColors(sCategory);
                       SetMakeupColors(part, colors, false, true);
                }
                else
                {
				    Responder.Instance.CASModel.RequestAddCASPart(part, false);
                }

				Audio.StartSound("ui_tertiary_button");
			}
		}

		/// <summary>
		/// Buttons are updated for the newly clicked preset before its colors are applied to the
		/// worn part, and that commit is finalized.
		/// </summary>
		private void OnGridPresetsClick(ItemGrid sender, ItemGridCellClickEvent itemClicked)
		{
			UpdatePresetState();

			if (itemClicked.mTag is ResourceKey)
			{
				ResourceKey presetKey = (ResourceKey)itemClicked.mTag;
				ColorInfo colorInfo = ColorInfo.FromResourceKey(presetKey);

				SetMakeupColors(sCategory, colorInfo.Colors, true);
				Audio.StartSound("ui_tertiary_button");
			}
		}
        

		/// <summary>
		/// Makeup deletes the selected user color preset and rebuilds the grid. Accessory removes
		/// the current design from its part, refreshes that row and recomputes whether any row
		/// still has filterable content.
		/// </summary>
		private void OnButtonDeleteClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (sCategory != BodyTypes.Accessory)
			{
				ResourceKey presetKey = (ResourceKey)mGridMakeupPresets.SelectedTag;

				if (ObjectDesigner.IsUserColorInfoPreset(presetKey))
				{
					Audio.StartSound("ui_style_delete");
					ColorInfo.DeletePreset(presetKey);

					PopulatePresetsGrid(sCategory, GetWornPart(sCategory), mButtonFilter.Selected);
				}
			}
			else
			{
				if (mCurrentPreset != null && mCurrentPreset.Valid)
				{
					Audio.StartSound("ui_style_delete");

					// Set the designer to this wornPart's key, required to delete design.
					ObjectDesigner.SetCASPart(mCurrentPreset.mPart.Key);
					ObjectDesigner.RemoveDesignPresetById(mCurrentPreset.mPresetId);

					CASClothingRow clothingRow = this.FindRow(mCurrentPreset.mPart);
					if (clothingRow != null)
					{
						clothingRow.CreateGridItems(true);
						clothingRow.PopulateGrid(true);
					}

					UpdateCostumePresetState();
					bool hasFilterableContent = false;
					ItemGrid parentGrid = mGridCostumeParts;
					List<ItemGridCellItem> items = parentGrid.Items;
					foreach (ItemGridCellItem item in items)
					{
						CASClothingRow row = item.mWin as CASClothingRow;

						if (row.HasFilterableContent)
						{
							hasFilterableContent = true;
							break;
						}
					}

					mButtonCostumeFilter.Tag = hasFilterableContent;
					mContentTypeFilter.UpdateFilterButtonState();
				}
			}
		}

		/// <summary>
		/// The button's new selected state becomes the filter flag for the rebuilt preset grid.
		/// </summary>
		private void OnButtonFilterClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			PopulatePresetsGrid(sCategory, GetWornPart(sCategory), args.ButtonSelected);
		}

		/// <summary>
		/// This button only shows or hides the content filter; filtering itself happens when its
		/// filters change.
		/// </summary>
		private void OnButtonCostumeFilterClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			mContentTypeFilter.Visible = args.ButtonSelected;
		}

		/// <summary>
		/// Filter changes rebuild the active tab's parts grid, which applies the new filter to the
		/// costume rows.
		/// </summary>
		private void OnFilterChanged()
		{
			PopulatePartsGrid(sCategory);
		}

		/// <summary>
		/// The picker runs in a one-shot task, apart from this click handler.
		/// </summary>
		private void OnButtonDesignClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			Simulator.AddObject(new OneShotFunctionTask(ShowColorPickerTask));
		}

		private void OnButtonShareClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionTask(ShareDialogTask));
		}

		/// <summary>
		/// Prompts for share details and shares the worn costume's design or the selected color
		/// preset, showing a progress dialog meanwhile. In the costume branch the progress dialog
		/// is closed here only when sharing fails; the color branch closes it on both results.
		/// </summary>
		private void ShareDialogTask()
		{
			if (sCategory == BodyTypes.Accessory)
			{
				CASPart wornPart = GetWornPart(BodyTypes.Accessory);
				ObjectDesigner.SetCASPart(wornPart.Key);
				string presetString = Responder.Instance.CASModel.GetDesignPreset(wornPart);

				string defaultLabel = Responder.Instance.LocalizationModel.LocalizeString(
					"Ui/Caption/CAS/Physical/Makeup:ExportCostume");

				List<string> userResponse = CASController.ShareDialogResponse(defaultLabel);

				if (userResponse != null)
				{
					ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Sharing"));

                    if (!ObjectDesigner.ShareDesignPreset(userResponse[0], presetString, userResponse[1], mCurrentPreset.mPresetId))
                    {
                        ProgressDialog.Close();
                        CASController.Singleton.ErrorMsg(CASErrorCode.ExportFailed);  
                    }
				}
			}
			else
			{
				string defaultLabel = Responder.Instance.LocalizationModel.LocalizeString(
					"Ui/Caption/CAS/Physical/Makeup:ExportPreset");

				List<string> userResponse = CASController.ShareDialogResponse(defaultLabel);

				if (userResponse != null)
				{
					// Find current color info and rexport with new name and description.
					ResourceKey presetKey = (ResourceKey)mGridMakeupPresets.SelectedTag;
					ColorInfo colorInfo = ColorInfo.FromResourceKey(presetKey);

					ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Sharing"));

					if (colorInfo.ShareColorInfo(userResponse[0], userResponse[1], Sims3.SimIFace.ResourceUtils.ProductVersionToResourceType(Sims3.SimIFace.ProductVersion.EP2)))
					{
						ProgressDialog.Close();
						CASController.Singleton.ErrorMsg(CASErrorCode.ExportSuccess);
					}
					else
					{
						ProgressDialog.Close();
						CASController.Singleton.ErrorMsg(CASErrorCode.ExportFailed);
					}
				}
			}
		}

		/// <summary>
		/// When a fade ends while visible, the duration is restored in case Activate zeroed it, and
		/// the randomize face button is shown. When it ends hidden, the panel is unloaded in a
		/// one-shot task.
		/// </summary>
		private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
		{
			if (Visible)
			{
				mFadeEffect.Duration = mFadeTime;

				// Checks CASCharacterSheet.gSingleton before using it.
				if (CASCharacterSheet.gSingleton != null)
				{
					Button button = CASCharacterSheet.gSingleton.RandomizeFaceButton;
					button.Visible = true;
				}
			}
			else
			{
				Simulator.AddObject(new OneShotFunctionTask(Unload));
			}
		}

        private void OnOpacitySliderChange(WindowBase sender, UIValueChangedEventArgs args)
        {
            Slider slider = sender as Slider;

            if (slider == null)
            {
                return;
            }

            // Unfinalized commit on every value change; the mouse-up handler below sends a commit
            // that is finalized.
            SetMakeupOpacity(GetWornPart(sCategory), (float)slider.Value / (float)slider.MaxValue, false);
        }

		void OnOpacitySliderMouseUp(WindowBase sender, UIMouseEventArgs args)
		{
			Slider slider = sender as Slider;

			if (slider == null)
			{
				return;
			}

			// For example, a value of 75 with MaxValue 100 commits an opacity of 0.75, finalized.
			SetMakeupOpacity(GetWornPart(sCategory), (float)slider.Value / (float)slider.MaxValue, true);
		}

		#endregion

		#region ICASUINode Interface

		/// <summary>
		/// Raised by SetState when the state moves away from makeup.
		/// </summary>
		public event UINodeShutdownCallback UINodeShutdown;
		/// <summary>
		/// Set by Load from the loaded layout and cleared by Unload.
		/// </summary>
		internal static CASMakeup gSingleton = null;

		private static Layout sMakeupLayout = null;
		/// <summary>
		/// Loads the layout into the CAS window category and takes the window with export ID 1 as
		/// the singleton.
		/// </summary>
		internal static void Load()
		{
			ResourceKey makeupLayoutKey = ResourceKey.CreateUILayoutKey("CASMakeup", 0u);
			sMakeupLayout = UIManager.LoadLayoutAndAddToWindow(makeupLayoutKey, UICategory.CAS);

			gSingleton = (sMakeupLayout.GetWindowByExportID(1u) as CASMakeup);
		}

		/// <summary>
		/// Clears the singleton, then shuts down and disposes the layout.
		/// </summary>
		private static void Unload()
		{
			if (gSingleton != null)
			{
				gSingleton = null;
			}
			if (sMakeupLayout != null)
			{
				sMakeupLayout.Shutdown();
				sMakeupLayout.Dispose();
				sMakeupLayout = null;
			}
		}

		/// <summary>
		/// The makeup state makes this the current UI node. Any other state raises UINodeShutdown
		/// and hides the costume filter. The panel unloads at once when there is no fade, when the
		/// target is one of the listed face states, or when it is already hidden; otherwise it
		/// fades out and OnFadeFinished unloads it.
		/// </summary>
		public void SetState(CASState state)
		{
			if (state.mPhysicalState == CASPhysicalState.Makeup)
			{
				CASController.Singleton.mCurrUINode = this;
				return;
			}

			if( UINodeShutdown != null )
				UINodeShutdown(state);

			bool unload = true;

			switch (state.mPhysicalState)
			{
				case CASPhysicalState.HeadAndEars:
				case CASPhysicalState.Eyes:
				case CASPhysicalState.Mouth:
				case CASPhysicalState.Nose:
				case CASPhysicalState.Jaw:
				case CASPhysicalState.Moles:
				case CASPhysicalState.Makeup:
					unload = false;
					break;
			}

			mButtonCostumeFilter.Selected = false;
			mContentTypeFilter.Visible = false;

			if ((this.mFadeEffect == null) || (!unload) || (!Visible))
			{
				Unload();
			}
			else
			{
				Visible = false;
			}
		}

		/// <summary>
		/// A fast transition zeroes the fade duration; otherwise the stored duration is restored
		/// before the panel is shown.
		/// </summary>
		public void Activate(bool fastTransition)
		{
			if (this.mFadeEffect != null)
			{
				if (fastTransition)
				{
					this.mFadeEffect.Duration = 0.0f;
				}
				else
				{
					this.mFadeEffect.Duration = this.mFadeTime;
				}
			}

			Visible = true;
            
		}

		#endregion
    }
}
