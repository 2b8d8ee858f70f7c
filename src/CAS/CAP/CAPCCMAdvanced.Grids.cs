/*
 * Drives the pelt-layer editing grids of a pet coat designer. A bin grid lists the pelt-layer
 * parts that can be applied, each with its default preset, and a layer grid lists the worn layers
 * plus one base layer. Clicking a bin item edits that preset's variables, then either adds a new
 * layer above the top one or replaces the part on the selected layer, sending each change to the
 * CAS model. The layer grid is rebuilt by a one-shot simulator task that reuses row windows
 * through mLayerWindowCache, the cache GetLayerWindow draws from, and then sorts, resizes and
 * rewires the rows. InitLayer must run before the other methods, since it looks up every panel,
 * grid, slider and button they use and attaches their handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;

namespace Sims3.UI.CAS.CAP
{
	public partial class CAPCCMAdvanced : Window, ICASUINode
	{
		/// <summary>
		/// Applies the clicked bin preset to the row selected in mLayerGrid. That index is used
		/// directly, so a layer row must be selected when this runs.
		/// </summary>
		private void OnBinGridItemClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
		{
			// A click that hits no cell window clears the bin selection and returns before the
			// click sound plays.
			if (itemClicked.mWin == null)
			{
				sender.SelectedItem = -1;
				return;
			}
			CASPartPreset cASPartPreset = itemClicked.mTag as CASPartPreset;
			// Presets without a preset string do nothing here except play the sound at the end.
			if (cASPartPreset != null && cASPartPreset.mPresetString != null)
			{
				List<ItemGridCellItem> items = this.mLayerGrid.Items;
				ItemGridCellItem itemGridCellItem = items[this.mLayerGrid.SelectedItem];
				CAPCCMAdvanced.ComparableCASPart comparableCASPart = itemGridCellItem.mTag as CAPCCMAdvanced.ComparableCASPart;
				// The base pelt layer cannot take a bin preset. A greyed-out tooltip is shown at
				// the clicked cell's top-left corner in screen coordinates, and the method returns
				// without sound.
				if (comparableCASPart.CASPart.BodyType == BodyTypes.BasePeltLayer)
				{
					Responder.Instance.HudModel.ShowGreyedOutTooltip("Ui/Tooltip/CAS/CAP/CAPCCMAdvanced:BaseLayerEditError", itemClicked.mWin.WindowToScreen(new Vector2(0f, 0f)));
					return;
				}
				string presetString = cASPartPreset.mPresetString;
				object presetEntryFromPresetString = SimBuilder.GetPresetEntryFromPresetString(presetString);
				KeyValuePair<string, Dictionary<string, Complate>> keyValuePair = new KeyValuePair<string, Dictionary<string, Complate>>(null, null);
				// Variables are edited only when the preset parses to a pair of a pattern key and
				// a dictionary of Complates. Otherwise keyValuePair stays (null, null) and the raw
				// preset string is sent unchanged.
				if (presetEntryFromPresetString is KeyValuePair<string, Dictionary<string, Complate>>)
				{
					keyValuePair = (KeyValuePair<string, Dictionary<string, Complate>>)presetEntryFromPresetString;
					Complate presetCopy = null;
					// The edited Complate is the one stored under the pair's own key. The edits
					// reach presetString only by serializing the whole pair again with
					// GetPresetString.
					if (keyValuePair.Value != null && keyValuePair.Value.TryGetValue(keyValuePair.Key, out presetCopy))
					{
						// A preset that has a "BorderKiller" variable gets a species-specific
						// texture key in the EP5 group.
						Complate.Variable variable = presetCopy.FindVariable("BorderKiller");
						if (variable != null)
						{
							string speciesLetter = "";
							CASAgeGenderFlags species = Responder.Instance.CASModel.Species;
							// Cat gives "c", Horse gives "h", and Dog or LittleDog gives "d". Any
							// other species leaves the letter empty. For example, a Dog builds
							// "adAlpha_borderKiller", while an unmatched species builds
							// "aAlpha_borderKiller".
							if (species <= CASAgeGenderFlags.Cat)
							{
								if (species != CASAgeGenderFlags.Horse)
								{
									if (species == CASAgeGenderFlags.Cat)
									{
										speciesLetter = "c";
									}
								}
								else
								{
									speciesLetter = "h";
								}
							}
							else if (species != CASAgeGenderFlags.LittleDog)
							{
								if (species == CASAgeGenderFlags.Dog)
								{
									speciesLetter = "d";
								}
							}
							else
							{
								speciesLetter = "d";
							}
							string borderTextureName = "a" + speciesLetter + "Alpha_borderKiller";
							ResourceKey resourceKey = ResourceKey.CreateTextureKey(borderTextureName, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
							variable.Value = "key:" + resourceKey.ToString();
							// Process applies the changed variable before the pair is serialized
							// again.
							presetCopy.Process();
							presetString = CompositorUtil.GetPresetString(keyValuePair);
						}
						// complate stays null when the selected layer is blank, or when its
						// patterns have no entry under the new preset's key. In that case
						// SetDefaultVar is passed null.
						Complate complate = null;
						if (!comparableCASPart.Blank)
						{
							KeyValuePair<string, Dictionary<string, Complate>> patternsFromCASPart = CompositorUtil.GetPatternsFromCASPart(comparableCASPart.CASPart);
							if (patternsFromCASPart.Value != null && patternsFromCASPart.Value.TryGetValue(keyValuePair.Key, out complate))
							{
								// When the selected layer already has a pattern under the same
								// key, its coat colours are extracted and injected into the new
								// pair, so the replacement keeps the layer's existing colours.
								keyValuePair = CAPCCMAdvanced.InjectCoatColors(CAPCCMAdvanced.ExtractCoatColors(patternsFromCASPart, false), keyValuePair);
							}
						}
						variable = presetCopy.FindVariable("ScaleX");
						// When SetDefaultVar returns false for ScaleX or ScaleY, the scale falls
						// back to kInitialMarkingScale. The results for Opacity and Translation
						// are ignored.
						if (variable != null && !this.SetDefaultVar(variable, complate, "ScaleX"))
						{
							variable.Value = CAPCCMAdvanced.kInitialMarkingScale.ToString();
						}
						variable = presetCopy.FindVariable("ScaleY");
						if (variable != null && !this.SetDefaultVar(variable, complate, "ScaleY"))
						{
							variable.Value = CAPCCMAdvanced.kInitialMarkingScale.ToString();
						}
						variable = presetCopy.FindVariable("Opacity");
						if (variable != null)
						{
							this.SetDefaultVar(variable, complate, "Opacity");
						}
						variable = presetCopy.FindVariable("Translation");
						if (variable != null)
						{
							this.SetDefaultVar(variable, complate, "Translation");
						}
						variable = presetCopy.FindVariable("Rotation");
						// Only when SetDefaultVar returns false and mRotateRug is set is the
						// preset's rotation turned by 90 degrees and wrapped below 360. For
						// example, 300 becomes 390 and then 30. The stored value must parse as a
						// float, or float.Parse throws.
						if (variable != null && !this.SetDefaultVar(variable, complate, "Rotation") && this.mRotateRug)
						{
							float rotation = float.Parse(variable.Value);
							rotation += 90f;
							if (rotation >= 360f)
							{
								rotation -= 360f;
							}
							variable.Value = rotation.ToString();
						}
						// This final Process and serialization make presetString carry every
						// variable edit above; this string is what the CAS model receives.
						presetCopy.Process();
						presetString = CompositorUtil.GetPresetString(keyValuePair);
					}
				}
				// A selected row whose part has the key of kInvalidCASPart is treated as a request
				// to add a new layer rather than to change an existing one.
				if (comparableCASPart.CASPart.Key == CAPCCMAdvanced.kInvalidCASPart.Key)
				{
					uint layer = 0u;
					// The layer number comes from the second row when the grid has more than one
					// row, and otherwise from the selected row itself.
					if (items.Count > 1)
					{
						comparableCASPart = (items[1].mTag as CAPCCMAdvanced.ComparableCASPart);
					}
					layer = CAPCCMAdvanced.GetCASPartLayer(comparableCASPart.CASPart);
					CASPart cASPart = cASPartPreset.mPart;
					// The new layer goes one above the layer read above, so it is drawn on top.
					// layer is incremented before it is passed.
					CAPCCMAdvanced.SetCASPartLayer(ref cASPart, layer += 1u);
					Responder.Instance.CASModel.RequestAddPeltLayer(cASPart, presetString);
					WindowBase draggableCopy;
					// The row window may come from the cache or from a new layout; the return
					// value that tells which is not needed here.
					this.GetLayerWindow(out draggableCopy);
					CAPCCMAdvanced.ComparableCASPart comparableCASPart2 = new CAPCCMAdvanced.ComparableCASPart(cASPart);
					this.PopulateLayerWindow(draggableCopy, comparableCASPart2, keyValuePair, false);
					this.mLayerGrid.AddItem(new ItemGridCellItem(draggableCopy, comparableCASPart2));
					// Selection is cleared before sorting, because SortGrid reorders the rows. The
					// new part is then reselected by its comparable tag, not by its index.
					this.mLayerGrid.SelectedItem = -1;
					this.SortGrid();
					this.mLayerGrid.SelectByComparableTag(comparableCASPart2, false);
					this.UpdateFromPart(comparableCASPart2, keyValuePair);
				}
				else if (comparableCASPart.CASPart.BodyType == BodyTypes.PeltLayer)
				{
					// Replacing the part of an existing pelt layer keeps its layer number, so its
					// place in the stack does not change.
					uint layer = CAPCCMAdvanced.GetCASPartLayer(comparableCASPart.CASPart);
					CASPart cASPart2 = cASPartPreset.mPart;
					CAPCCMAdvanced.SetCASPartLayer(ref cASPart2, layer);
					Responder.Instance.CASModel.RequestChangePeltLayerPart(cASPart2, comparableCASPart.CASPart, presetString);
					// The row's tag object is updated in place, so the grid row now refers to the
					// new part and is no longer marked blank.
					comparableCASPart.CASPart = cASPart2;
					comparableCASPart.Blank = false;
					// keyValuePair is (null, null) unless the preset parsed to a pair, so the
					// panel is refreshed from it only in that case.
					if (presetEntryFromPresetString is KeyValuePair<string, Dictionary<string, Complate>>)
					{
						this.UpdateFromPart(comparableCASPart, keyValuePair);
					}
					this.PopulateLayerWindow(itemGridCellItem.mWin, comparableCASPart, keyValuePair, false);
				}
				// AddTempItem runs after either branch, and also when the selected part is neither
				// the invalid part nor a pelt layer.
				this.AddTempItem();
			}
			Audio.StartSound("ui_tertiary_button");
		}

		/// <summary>
		/// Returns the name stored in the part data, or an empty string when the part key is
		/// kInvalidResourceKey.
		/// </summary>
		private string GetPartName(CASPart part)
		{
			if (!(part.Key != ResourceKey.kInvalidResourceKey))
			{
				return "";
			}
			return CASUtils.PartDataGetName(part.Key);
		}

		/// <summary>
		/// Rebuilds the bin grid from scratch, using the visible pelt-layer parts that match the
		/// current mode.
		/// </summary>
		private void PopulateBinGrid()
		{
			this.mBinGrid.SelectedItem = -1;
			this.mBinGrid.Clear();
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("GenericCasItem", 0u);
			ArrayList visibleCASParts = Responder.Instance.CASModel.GetVisibleCASParts(BodyTypes.PeltLayer);
			foreach (object part in visibleCASParts)
			{
				CASPart cASPart = (CASPart)part;
				bool isWardrobePart = Responder.Instance.CASModel.ActiveWardrobeContains(cASPart);
				uint presetCount = CASUtils.PartDataNumPresets(cASPart.Key);
				ResourceKeyContentCategory customContentType = UIUtils.GetCustomContentType(cASPart.Key);
				// In marking mode (sIsMarking), only parts with no pelt region are listed.
				// Otherwise, only parts whose region equals sRegion are listed. Parts whose
				// custom-content type is disabled are skipped in both modes.
				if ((sIsMarking ? cASPart.PeltRegion == eCASPeltLayerRegionFlags.NONE : sRegion == cASPart.PeltRegion) && !UIUtils.IsContentTypeDisabled(customContentType))
				{
					// The part is set on ObjectDesigner first, because the following calls take no
					// part argument and read the designer's current part to find its default
					// design preset.
					ObjectDesigner.SetCASPart(cASPart.Key);
					uint defaultPresetId = ObjectDesigner.DefaultPresetId;
					uint designPresetIndexFromId = ObjectDesigner.GetDesignPresetIndexFromId(defaultPresetId);
					string presetXml = ObjectDesigner.GetDesignPreset(designPresetIndexFromId);
					// With no design preset, the XML is loaded from a resource that shares the
					// part's instance and group ids but has a fixed type id.
					if (string.IsNullOrEmpty(presetXml))
					{
						ResourceKey key = new ResourceKey(cASPart.Key.InstanceId, 53690476u, cASPart.Key.GroupId);
						presetXml = Simulator.LoadXMLString(key);
					}
					CASPartPreset item = new CASPartPreset(cASPart, presetXml);
					// While mBlankPartPreset is still null, the first player-created part reached
					// is handed to CreateBlankPreset.
					if (this.mBlankPartPreset == null && UIUtils.ExtractCustomContentType(customContentType) == ResourceKeyContentCategory.PlayerCreated)
					{
						this.CreateBlankPreset(item);
					}
					// Presets that are not Valid are left out of the grid.
					if (item.Valid)
					{
						this.AddLayerTypeGridItem(this.mBinGrid, layoutKey, item, isWardrobePart);
					}
				}
			}
		}

		/// <summary>
		/// Builds one bin cell from a newly loaded GenericCasItem layout and adds it with the
		/// preset as its tag. Returns false, and adds nothing, when the layout has no window with
		/// export id 1. The custom-content icon child is used without a null check, so the layout
		/// must contain it.
		/// </summary>
		private bool AddLayerTypeGridItem(ItemGrid catalog, ResourceKey layoutKey, CASPartPreset preset, bool isWardrobePart)
		{
			ResourceKeyContentCategory contentType = UIUtils.GetCustomContentType(preset.mPart.Key, preset.mPresetId);
			Layout window = UIManager.LoadLayout(layoutKey);
			WindowBase windowByExportID = window.GetWindowByExportID(1);
			if (windowByExportID != null)
			{
				CustomContentIcon customContentIcon = windowByExportID.GetChildByID(35u, true) as CustomContentIcon;
				customContentIcon.Ep5AsBase = true;
				customContentIcon.ContentType = contentType;
				Window childWindow = windowByExportID.GetChildByID(32u, true) as Window;
				if (childWindow != null)
				{
					ImageDrawable imageDrawable = childWindow.Drawable as ImageDrawable;
					if (imageDrawable != null)
					{
						imageDrawable.Image = this.GetThumbnailImage(preset.mPart);
						childWindow.Invalidate();
					}
				}
				// The wardrobe marker is only switched on here. Each cell comes from a newly
				// loaded layout, so otherwise the marker keeps its layout default.
				if (isWardrobePart)
				{
					childWindow = (windowByExportID.GetChildByID(41u, true) as Window);
					if (childWindow != null)
					{
						childWindow.Visible = true;
					}
				}
				windowByExportID.TooltipText = this.GetPartName(preset.mPart);
				catalog.AddItem(new ItemGridCellItem(windowByExportID, preset));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Looks up and wires every window used by the layer editor. Later methods assume these
		/// fields are set.
		/// </summary>
		private void InitLayer()
		{
			this.mLayersSubPanel = this.GetChildByID(0xBDFA112u, true);
			this.mBlendsSubPanel = this.GetChildByID(0xBDFA113u, true);
			this.mCoatsSubPanel = this.GetChildByID(0xBDFA116u, true);
			WindowBase childByID = this.GetChildByID(0xBDFA01Bu, true);
			this.mSpeciesLayerButtons.Add(CASAgeGenderFlags.Dog, childByID);
			childByID = this.GetChildByID(0xBDFA019u, true);
			this.mSpeciesLayerButtons.Add(CASAgeGenderFlags.Cat, childByID);
			childByID = this.GetChildByID(0xBDFA01Au, true);
			this.mSpeciesLayerButtons.Add(CASAgeGenderFlags.Horse, childByID);
			// Each species has its own copy of the three category buttons. All copies share
			// OnLayerCategoryClick and are collected per category, so the Set*ButtonSelected
			// methods can toggle every copy together.
			foreach (WindowBase current in this.mSpeciesLayerButtons.Values)
			{
				Button button = current.GetChildByID(0xBDFA012u, true) as Button;
				if (button != null)
				{
					button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnLayerCategoryClick);
					this.mCoatsButtons.Add(button);
				}
				button = (current.GetChildByID(0xBDFA013u, true) as Button);
				if (button != null)
				{
					button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnLayerCategoryClick);
					this.mBlendsButtons.Add(button);
				}
				button = (current.GetChildByID(0xBDFA014u, true) as Button);
				if (button != null)
				{
					button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnLayerCategoryClick);
					this.mLayersButtons.Add(button);
				}
			}
			this.mLayerGrid = (this.GetChildByID(0xBDFA101u, true) as ItemGrid);
			// DragEnter and DragOver share one handler, so entering the grid is treated the same
			// as moving over it.
			this.mLayerGrid.SelectionChanged += new UIEventHandler<UISelectionChangeEventArgs>(this.OnLayerSelectionChanged);
			this.mLayerGrid.InternalGrid.MouseDown += new UIEventHandler<UIMouseEventArgs>(this.OnLayerGridMouseDown);
			this.mLayerGrid.InternalGrid.MouseMove += new UIEventHandler<UIMouseEventArgs>(this.OnLayerGridMouseMove);
			this.mLayerGrid.InternalGrid.MouseUp += new UIEventHandler<UIMouseEventArgs>(this.OnLayerGridMouseUp);
			this.mLayerGrid.InternalGrid.DragOver += new UIEventHandler<UIDragEventArgs>(this.OnLayerGridDragOver);
			this.mLayerGrid.InternalGrid.DragEnter += new UIEventHandler<UIDragEventArgs>(this.OnLayerGridDragOver);
			this.mLayerGrid.InternalGrid.DragDrop += new UIEventHandler<UIDragEventArgs>(this.OnLayerGridDragDrop);
			this.mLayerGridHolder = this.GetChildByID(0xBDFA10Au, true);
			this.mDefaultGridHolderArea = this.mLayerGridHolder.Area;
			this.mLayerDragWindowHolder = this.GetChildByID(0xBDFA120u, true);
			this.mColorPartDragWindowHolder = this.GetChildByID(0xBDFA121u, true);
			this.DragEnd += new UIEventHandler<UIDragEventArgs>(this.OnDragEnd);
			// Both drag holders have two children that drive drag scrolling on focus changes. The
			// first child of the layer drag holder also acts as an insertion mark and accepts
			// drops.
			WindowBase childByID2 = this.mLayerDragWindowHolder.GetChildByID(0x6000000u, true);
			childByID2.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(this.OnDragScrollFocusAcquire);
			childByID2.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(this.OnDragScrollFocusLost);
			childByID2.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(this.OnLayerDragInsertionMarkFocusAcquired);
			childByID2.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(this.OnLayerDragInsertionMarkFocusLost);
			childByID2.DragOver += new UIEventHandler<UIDragEventArgs>(this.OnLayerDragInsertionMarkDragOver);
			childByID2.DragEnter += new UIEventHandler<UIDragEventArgs>(this.OnLayerDragInsertionMarkDragOver);
			childByID2.DragDrop += new UIEventHandler<UIDragEventArgs>(this.OnLayerDragInsertionMarkDragDrop);
			childByID2 = this.mLayerDragWindowHolder.GetChildByID(0x6000001u, true);
			childByID2.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(this.OnDragScrollFocusAcquire);
			childByID2.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(this.OnDragScrollFocusLost);
			childByID2 = this.mColorPartDragWindowHolder.GetChildByID(0x6000000u, true);
			childByID2.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(this.OnDragScrollFocusAcquire);
			childByID2.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(this.OnDragScrollFocusLost);
			childByID2 = this.mColorPartDragWindowHolder.GetChildByID(0x6000001u, true);
			childByID2.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(this.OnDragScrollFocusAcquire);
			childByID2.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(this.OnDragScrollFocusLost);
			// Four insertion bracket windows are read from consecutive child ids.
			// mLayerDragInsertionBrackets must have at least four slots, and each bracket gets the
			// same handlers as the insertion mark.
			for (uint bracketIndex = 0u; bracketIndex < 4u; bracketIndex += 1u)
			{
				this.mLayerDragInsertionBrackets[bracketIndex] = (this.GetChildByID(0xBDFA123u + bracketIndex, true) as Window);
				this.mLayerDragInsertionBrackets[bracketIndex].FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(this.OnLayerDragInsertionMarkFocusAcquired);
				this.mLayerDragInsertionBrackets[bracketIndex].FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(this.OnLayerDragInsertionMarkFocusLost);
				this.mLayerDragInsertionBrackets[bracketIndex].DragOver += new UIEventHandler<UIDragEventArgs>(this.OnLayerDragInsertionMarkDragOver);
				this.mLayerDragInsertionBrackets[bracketIndex].DragEnter += new UIEventHandler<UIDragEventArgs>(this.OnLayerDragInsertionMarkDragOver);
				this.mLayerDragInsertionBrackets[bracketIndex].DragDrop += new UIEventHandler<UIDragEventArgs>(this.OnLayerDragInsertionMarkDragDrop);
			}
			this.mCopyLayerButton = (this.GetChildByID(0xBDFA102u, true) as Button);
			this.mCopyLayerButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnLayerCopy);
			this.mEraseLayerButton = (this.GetChildByID(0xBDFA103u, true) as Button);
			this.mEraseLayerButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnLayerErase);
			// The erase button and the colour delete button are both drop targets that share the
			// trash drag handlers.
			this.mEraseLayerButton.DragOver += new UIEventHandler<UIDragEventArgs>(this.OnLayerDragTrashDragOver);
			this.mEraseLayerButton.DragEnter += new UIEventHandler<UIDragEventArgs>(this.OnLayerDragTrashDragOver);
			this.mEraseLayerButton.DragDrop += new UIEventHandler<UIDragEventArgs>(this.OnLayerDragTrashDragDrop);
			this.mAddLayerButton = (this.GetChildByID(0xBDFA10Fu, true) as Button);
			this.mAddLayerButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnLayerAdd);
			this.mColorDeleteButton = (this.GetChildByID(0xBDFA107u, true) as Button);
			this.mColorDeleteButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTrashColorInfoButtonClick);
			this.mColorDeleteButton.DragOver += new UIEventHandler<UIDragEventArgs>(this.OnLayerDragTrashDragOver);
			this.mColorDeleteButton.DragEnter += new UIEventHandler<UIDragEventArgs>(this.OnLayerDragTrashDragOver);
			this.mColorDeleteButton.DragDrop += new UIEventHandler<UIDragEventArgs>(this.OnLayerDragTrashDragDrop);
			this.mColorPickerButton = (this.GetChildByID(0xBDFA106u, true) as Button);
			this.mColorPickerButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnColorPickerClick);
			this.mColorPanel = (this.GetChildByID(0xBDFA104u, true) as Window);
			this.mColorsGrid = (this.GetChildByID(0xBDFA105u, true) as ItemGrid);
			this.mColorsGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnColorGridClicked);
			this.mOpacitySlider = (this.GetChildByID(0xBDFA108u, true) as Slider);
			this.mOpacitySlider.MouseUp += new UIEventHandler<UIMouseEventArgs>(this.OnOpacitySliderMouseUp);
			this.mOpacitySlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.OnOpacitySliderChange);
			this.mRotationSlider = (this.GetChildByID(0xBDFA109u, true) as Slider);
			this.mRotationSlider.MouseUp += new UIEventHandler<UIMouseEventArgs>(this.OnRotationSliderMouseUp);
			this.mRotationSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.OnRotationSliderChange);
			this.mCurlSizeSlider = (this.GetChildByID(0xBDFA10Du, true) as Slider);
			this.mCurlSizeSlider.MouseUp += new UIEventHandler<UIMouseEventArgs>(this.OnCurlSizeSliderMouseUp);
			this.mCurlSizeSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.OnCurlSizeSliderChange);
			this.mNumCurlsSlider = (this.GetChildByID(0xBDFA10Eu, true) as Slider);
			this.mNumCurlsSlider.MouseUp += new UIEventHandler<UIMouseEventArgs>(this.OnNumCurlsSliderMouseUp);
			this.mNumCurlsSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.OnNumCurlsSliderChange);
			this.mFurMapSlider = (this.GetChildByID(0xBDFA118u, true) as Slider);
			this.mFurMapSlider.MouseUp += new UIEventHandler<UIMouseEventArgs>(this.OnFurMapSliderMouseUp);
			this.mFurMapSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.OnFurMapSliderChange);
			this.mBaseSlidersPanel = this.GetChildByID(0xBDFA111u, true);
			this.mLayerNameTextEdit = (this.GetChildByID(0xBDFA10Cu, true) as TextEdit);
			this.mLayerNameTextEdit.TextAccept += new UIEventHandler<UITextEditAcceptEventArgs>(this.OnLayerNameAccept);
			this.mLayerNameHolder = this.GetChildByID(0xBDFA10Bu, true);
			// Five fur map texture keys in the EP5 group fill mFurMaps, from "fine" to "coarse",
			// so the array needs at least five slots.
			uint productGroup = ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5);
			this.mFurMaps[0] = ResourceKey.CreateTextureKey("adBody_fur_fine", productGroup);
			this.mFurMaps[1] = ResourceKey.CreateTextureKey("adBody_fur_medFine", productGroup);
			this.mFurMaps[2] = ResourceKey.CreateTextureKey("adBody_fur_med", productGroup);
			this.mFurMaps[3] = ResourceKey.CreateTextureKey("adBody_fur_medCoarse", productGroup);
			this.mFurMaps[4] = ResourceKey.CreateTextureKey("adBody_fur_coarse", productGroup);
			// Colours and cursors are set up last, after every child window has been found.
			this.PopulateColors();
			this.InitCursors();
		}

		private void SetSaveCoatButtonsEnabled(bool enabled)
		{
			using (List<Button>.Enumerator enumerator = this.mCoatSaveButtons.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.Enabled = enabled;
				}
			}
		}

		/// <summary>
		/// The three Set*ButtonSelected methods keep the blends, layers and coats panels mutually
		/// exclusive. Selecting one deselects the other two. Deselecting makes no further calls,
		/// which ends the chain: SetBlendButtonSelected(true) calls SetLayersButtonSelected(false),
		/// and that call does not call back.
		/// </summary>
		private void SetBlendButtonSelected(bool selected)
		{
			this.mBlendsSubPanel.Visible = selected;
			if (selected)
			{
				this.SetCoatsButtonSelected(false);
				this.SetLayersButtonSelected(false);
			}
			using (List<Button>.Enumerator enumerator = this.mBlendsButtons.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.Selected = selected;
				}
			}
		}

		private void SetLayersButtonSelected(bool selected)
		{
			this.mLayersSubPanel.Visible = selected;
			// The map panel follows the layers panel. The hide button shows as selected when the
			// map is hidden, and its tooltip offers to minimize or maximize the map to match.
			this.mMapPanel.Visible = selected;
			this.mMapHideButton.Selected = !this.mMapPanel.Visible;
			if (this.mMapPanel.Visible)
			{
				this.mMapHideButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/CAP/FBDAdvanced:Minimize", new object[0]);
			}
			else
			{
				this.mMapHideButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/CAP/FBDAdvanced:Maximize", new object[0]);
			}
			if (selected)
			{
				this.SetCoatsButtonSelected(false);
				this.SetBlendButtonSelected(false);
			}
			using (List<Button>.Enumerator enumerator = this.mLayersButtons.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.Selected = selected;
				}
			}
		}

		private void SetCoatsButtonSelected(bool selected)
		{
			this.mCoatsSubPanel.Visible = selected;
			if (selected)
			{
				this.SetLayersButtonSelected(false);
				this.SetBlendButtonSelected(false);
			}
			using (List<Button>.Enumerator enumerator = this.mCoatsButtons.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.Selected = selected;
				}
			}
		}

		/// <summary>
		/// Any pending population task is destroyed before a new one is queued, so only one rebuild
		/// task runs at a time.
		/// </summary>
		private void PopulateLayerGrid()
		{
			this.StopLayerPopulation();
			this.mPopulateLayerTaskHandle = Simulator.AddObject(new OneShotFunctionTask(new Function(this.PopulateLayerGridTask)));
		}

		private void StopLayerPopulation()
		{
			if (this.mPopulateLayerTaskHandle.IsValid)
			{
				Simulator.DestroyObject(this.mPopulateLayerTaskHandle);
				// The handle is reset so that a later IsValid check sees no task.
				this.mPopulateLayerTaskHandle = ObjectGuid.InvalidObjectGuid;
			}
		}

		/// <summary>
		/// This parameterless overload fits the Function delegate that OneShotFunctionTask needs,
		/// and runs the rebuild in task mode.
		/// </summary>
		private void PopulateLayerGridTask()
		{
			this.PopulateLayerGridTask(true);
		}

		/// <summary>
		/// Rebuilds the layer grid from the worn pelt-layer and base-layer parts. When isTask is
		/// true, it yields to the simulator during long rebuilds and restores the previous
		/// selection afterwards.
		/// </summary>
		private void PopulateLayerGridTask(bool isTask)
		{
			ICASModel cASModel = Responder.Instance.CASModel;
			// Before clearing, the windows of all rows except the base layer move into
			// mLayerWindowCache, where GetLayerWindow can reuse them.
			foreach (ItemGridCellItem current in this.mLayerGrid.Items)
			{
				CAPCCMAdvanced.ComparableCASPart comparableCASPart = current.mTag as CAPCCMAdvanced.ComparableCASPart;
				if (comparableCASPart.CASPart.BodyType != BodyTypes.BasePeltLayer)
				{
					this.mLayerWindowCache.Add(current.mWin);
				}
			}
			this.mLayerGrid.Visible = false;
			// The selected tag and index are saved before Clear removes them, so the selection can
			// be restored after sorting.
			CAPCCMAdvanced.ComparableCASPart comparableCASPart2 = this.mLayerGrid.SelectedTag as CAPCCMAdvanced.ComparableCASPart;
			int selectedItem = this.mLayerGrid.SelectedItem;
			this.mLayerGrid.SelectedItem = -1;
			this.mLayerGrid.Clear();
			this.mLinkedCompParts.Clear();
			WindowBase window;
			// newWindowCount counts only windows loaded from a layout, not windows taken from the
			// cache.
			int newWindowCount = 0;
			if (this.GetLayerWindow(out window))
			{
				newWindowCount++;
			}
			List<CASPart> wornParts = cASModel.GetWornParts(BodyTypes.PeltLayer);
			foreach (CASPart cASPart in wornParts)
			{
				// mRemovedCasPart is skipped. Parts with that category flag bit set are kept only
				// when the active wardrobe holds the base part derived from their key.
				if (!(cASPart.Key == this.mRemovedCasPart.Key))
				{
					if ((cASPart.CategoryFlags & 16777216u) == 0u || cASModel.ActiveWardrobeContains(new CASPart(CAPCCMAdvanced.BaseKeyFromResourceKey(cASPart.Key))))
					{
						if (this.GetLayerWindow(out window))
						{
							newWindowCount++;
						}
						CAPCCMAdvanced.ComparableCASPart comparableCASPart3 = new CAPCCMAdvanced.ComparableCASPart(cASPart);
						KeyValuePair<string, Dictionary<string, Complate>> patternsFromCASPart = CompositorUtil.GetPatternsFromCASPart(cASPart);
						this.PopulateLayerWindow(window, comparableCASPart3, patternsFromCASPart, false);
						this.mLayerGrid.AddItem(new ItemGridCellItem(window, comparableCASPart3));
						// After more than 10 newly loaded windows, Sleep(0) yields to the
						// simulator and the count restarts. For example, with 12 new windows the
						// yield happens on the eleventh. Reused windows never trigger a yield.
						if (newWindowCount > 10 && isTask)
						{
							newWindowCount = 0;
							Simulator.Sleep(0u);
						}
					}
				}
			}
			wornParts = cASModel.GetWornParts(BodyTypes.BasePeltLayer);
			// With no base layer worn, the first visible base part is added to the sim, using the
			// same default-preset lookup as the bin grid. With no visible base parts, no base row
			// is added.
			if (wornParts.Count == 0)
			{
				ArrayList visibleCASParts = cASModel.GetVisibleCASParts(BodyTypes.BasePeltLayer);
				if (visibleCASParts.Count > 0)
				{
					CASPart cASPart2 = (CASPart)visibleCASParts[0];
					cASModel.RequestAddCASPart(cASPart2, false);
					ObjectDesigner.SetCASPart(cASPart2.Key);
					uint defaultPresetId = ObjectDesigner.DefaultPresetId;
					uint designPresetIndexFromId = ObjectDesigner.GetDesignPresetIndexFromId(defaultPresetId);
					string presetXml = ObjectDesigner.GetDesignPreset(designPresetIndexFromId);
					if (string.IsNullOrEmpty(presetXml))
					{
						ResourceKey key = new ResourceKey(cASPart2.Key.InstanceId, 53690476u, cASPart2.Key.GroupId);
						presetXml = Simulator.LoadXMLString(key);
					}
					object presetEntryFromPresetString = SimBuilder.GetPresetEntryFromPresetString(presetXml);
					KeyValuePair<string, Dictionary<string, Complate>> item = new KeyValuePair<string, Dictionary<string, Complate>>(null, null);
					if (presetEntryFromPresetString is KeyValuePair<string, Dictionary<string, Complate>>)
					{
						item = (KeyValuePair<string, Dictionary<string, Complate>>)presetEntryFromPresetString;
					}
					this.AddBasePart(new CAPCCMAdvanced.ComparableCASPart(cASPart2), item);
				}
			}
			else
			{
				// Otherwise, the first worn base part is added with its current patterns.
				KeyValuePair<string, Dictionary<string, Complate>> patternsFromCASPart2 = CompositorUtil.GetPatternsFromCASPart(wornParts[0]);
				this.AddBasePart(new CAPCCMAdvanced.ComparableCASPart(wornParts[0]), patternsFromCASPart2);
			}
			this.SortGrid();
			if (isTask)
			{
				// The previous part is reselected by its tag when it still exists. Failing that,
				// the previous index is used, or row 0 when nothing was selected.
				// OnLayerSelectionChanged is then called with null arguments to refresh the
				// panels.
				if (comparableCASPart2 == null || !this.mLayerGrid.SelectByComparableTag(comparableCASPart2, true))
				{
					this.mLayerGrid.SelectedItem = 0;
					if (selectedItem != -1)
					{
						this.mLayerGrid.SelectedItem = selectedItem;
					}
					this.mLayerGrid.ShowSelectedItem(true);
				}
				this.OnLayerSelectionChanged(null, null);
			}
			// The grid stays hidden from the start of the rebuild until this point.
			this.mLayerGrid.Visible = true;
		}

		/// <summary>
		/// Starts from the default holder area. When the grid has fewer item rows than visible
		/// rows, the holder is shortened by the height of the empty rows and moved down by the same
		/// amount, so the rows sit at the bottom. For example, 5 visible rows, 3 items, 40-pixel
		/// cells and 4 pixels of padding give an 88-pixel shift. The subtraction runs only when
		/// visible rows exceed item rows, so it cannot go below zero.
		/// </summary>
		private void ResizeGrid()
		{
			Rect rect = this.mDefaultGridHolderArea;
			this.mLayerGridHolder.Area = rect;
			if (this.mLayerGrid.ItemRows < this.mLayerGrid.VisibleRows)
			{
				uint emptyRows = this.mLayerGrid.VisibleRows - this.mLayerGrid.ItemRows;
				float heightDelta = (float)emptyRows * (this.mLayerGrid.CellArea.y + this.mLayerGrid.CellPadding.Height);
				rect.Height -= heightDelta;
				this.mLayerGridHolder.Area = rect;
				this.mLayerGridHolder.Position = rect.TopLeft + new Vector2(0f, heightDelta);
			}
		}

		private void SortGrid()
		{
			this.mLayerGrid.Sort(true, null, true);
			this.ResizeGrid();
			// Sorting moves rows, so events are attached again and each window's Tag is set to its
			// cell item after every sort.
			foreach (ItemGridCellItem current in this.mLayerGrid.Items)
			{
				this.AddEvents(current.mWin);
				current.mWin.Tag = current;
			}
			ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
			// Count includes the base layer row. When it reaches kMaxLayers, the add and copy
			// buttons are disabled and show a warning tooltip.
			if (this.mLayerGrid.Count >= CAPCCMAdvanced.kMaxLayers)
			{
				this.mAddLayerButton.Enabled = false;
				this.mAddLayerButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip/CAS/CAP/CAPCCMAdvanced:MaxLayerWarning", new object[0]);
				this.mCopyLayerButton.Enabled = false;
				this.mCopyLayerButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip/CAS/CAP/CAPCCMAdvanced:MaxLayerWarning", new object[0]);
			}
			else
			{
				this.mAddLayerButton.Enabled = true;
				this.mAddLayerButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip/CAS/CAP/CAPCCMAdvanced:NewLayer", new object[0]);
				this.mCopyLayerButton.Enabled = true;
				this.mCopyLayerButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip/CAS/CAP/CAPCCMAdvanced:CopyLayer", new object[0]);
			}
		}

		/// <summary>
		/// Returns false when a cached window is reused, which removes it from the cache, and true
		/// when a new CAPPeltLayerItem layout is loaded.
		/// </summary>
		private bool GetLayerWindow(out WindowBase win)
		{
			if (this.mLayerWindowCache.Count > 0)
			{
				win = this.mLayerWindowCache[0];
				this.mLayerWindowCache.Remove(win);
				return false;
			}
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CAPPeltLayerItem", 0u);
			Layout window = UIManager.LoadLayout(layoutKey);
			win = window.GetWindowByExportID(1);
			return true;
		}
	}
}
