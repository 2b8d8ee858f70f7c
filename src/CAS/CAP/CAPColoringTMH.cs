/*
 * Drives the horse mane, tail and hooves coloring panel in Create-a-Sim. It loads its layout as a
 * single shared window, fills one grid with parts wearable on the current body type and another
 * with styling color presets, and turns clicks into requests on the CAS model. SetState picks the
 * body type and calls SetBodyType, which reloads mPartsList through LoadParts, rebuilds the part
 * grid and reselects the color swatch that matches the worn colors. CAS model events such as color
 * changes, sim loads, randomizing, new content and undo or redo keep both grids in step with the
 * sim. Panel heights shrink by one scrollbar's height when every color swatch fits, and
 * CAPCCMBasic is told the new height. Leaving the panel either unloads the layout at once or hides
 * it, and the fade-finished handler unloads it once the fade ends.
 */
using Sims3.Gameplay.UI;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Sims3.UI.CAS.CAP
{
	public class CAPColoringTMH : Window, ICASUINode
	{
		/// <summary>
		/// Each value matches a literal ID passed to GetChildByID elsewhere in this class, for
		/// example ColorPanel and the color chips at 48 through 51.
		/// </summary>
		private enum ControlIDs : uint
		{
			ItemThumbnailWindow = 32u,
			ItemCustom = 35u,
			ItemWardrobe = 41u,
			ItemThumbnailColor1 = 48u,
			ItemThumbnailColor2 = 49u,
			ItemThumbnailColor3 = 50u,
			ItemThumbnailColor4 = 51u,
			ItemUnknownWindow = 36u,
			DisabledButtonOverlay = 12288u,
			Title = 98291457u,
			TrashColorButton = 98285827u,
			ShareColorButton = 98285828u,
			SortButton = 98285839u,
			ColorPickerButton = 98285904u,
			ColorPanel = 98291488u,
			CoatsGrid = 98291489u,
			ColorsGrid = 98291490u,
			PeltOutfitsButtons = 98291504u
		}

		/// <summary>
		/// Height of a horizontal scrollbar. PopulateColors subtracts the same amount, as the
		/// literal 21f, when the color grid needs no scrolling.
		/// </summary>
		private const float kScrollbarDelta = 21f;

		/// <summary>
		/// Number of color slots in a coat. The loops in this class use the literal 4 for the same
		/// count.
		/// </summary>
		private const int kNumCoatColors = 4;

		private const int kBaseIndex = 2;

		private const int kHighlightIndex = 3;

		private const int kRootIndex = 0;

		private const int kTipIndex = 1;

		/// <summary>
		/// These casts use the same values that SetState writes to SelectionIndex for each physical
		/// state: 50 for mane, 55 for hooves and 48 for tail.
		/// </summary>
		private const BodyTypes kManeBodyType = (BodyTypes)50u;

		private const BodyTypes kTailBodyType = (BodyTypes)48u;

		private const BodyTypes kHoovesBodyType = (BodyTypes)55u;

		/// <summary>
		/// Compositor variable names in slot order. SetCoatColors writes colors[0] into "Diffuse
		/// Color" and colors[3] into "Tip Color". PresetCompare skips these four names so that
		/// presets differing only in color still compare as equal.
		/// </summary>
		private readonly string[] kHairVarNames = new string[]
		{
			"Diffuse Color",
			"Highlight Color",
			"Root Color",
			"Tip Color"
		};

		private readonly Rect kClipWhileScrolling = new Rect(0f, -1f, 10f, 7f);

		private readonly Rect kClipWhileGrowing = new Rect(0f, 10f, 10f, 20f);

		/// <summary>
		/// A default CASPart that stands for "nothing worn". GetWornPart returns mInvalidCASPart,
		/// and callers compare keys against this field or that one; both are default values, so
		/// their keys are equal.
		/// </summary>
		private readonly CASPart kInvalidCASPart = default(CASPart);

		private Button mColorDeleteButton;

		private Button mColorShareButton;

		private Button mSortButton;

		private Window mColorPanel;

		private ItemGrid mCoatsGrid;

		private ItemGrid mColorsGrid;

		private Window mPeltOutfitsWindow;

		private Button mColorPickerButton;

		/// <summary>
		/// Parts offered for the current body type. LoadParts fills it and PopulateTypesGrid reads
		/// it, so LoadParts has to run first after the body type changes.
		/// </summary>
		private ArrayList mPartsList;

		private CASAgeGenderFlags mAgeGenderSpecies;

		/// <summary>
		/// The first FadeEffect on this window. Its original duration is kept in mFadeTime so it
		/// can be restored after Activate sets the duration to zero for a fast transition.
		/// </summary>
		private FadeEffect mFadeEffect;

		private float mFadeTime;

		private uint mSavedPresetId;

		/// <summary>
		/// Both heights are read once in Init, while the layout still has room for scrollbars.
		/// Every later height is derived from these two and never from the current area, so
		/// repeated resizing does not shrink the panel further each time.
		/// </summary>
		private float mPanelHeightWithScrollbars;

		private float mColorPanelHeightWithScrollbars;

		/// <summary>
		/// Layout created by Load and released by Unload. gSingleton is the window inside it.
		/// </summary>
		private static Layout sCoatLayout;

		private CASPart mInvalidCASPart = default(CASPart);

		/// <summary>
		/// Starts true. OnSetHairColor refreshes the puck's sim thumbnail only while it is set.
		/// </summary>
		private bool mUpdateThumbnail = true;

		/// <summary>
		/// Selects which body type GetWornPart, LoadParts and the hair color queries act on. It
		/// defaults to the mane until SetBodyType changes it.
		/// </summary>
		private BodyTypes mCurrentBodyType = kManeBodyType;

		internal static CAPColoringTMH gSingleton;

		/// <summary>
		/// Raised from SetState when the panel is left, before the layout is unloaded.
		/// </summary>
		private UINodeShutdownCallback mUINodeShutdown;

		public event UINodeShutdownCallback UINodeShutdown
		{
			add
			{
				this.mUINodeShutdown = (UINodeShutdownCallback)Delegate.Combine(this.mUINodeShutdown, value);
			}
			remove
			{
				this.mUINodeShutdown = (UINodeShutdownCallback)Delegate.Remove(this.mUINodeShutdown, value);
			}
		}

		/// <summary>
		/// Takes the window with export ID 1 from the loaded layout as the singleton. The as-cast
		/// leaves gSingleton null if that window is not of this type.
		/// </summary>
		internal static void Load()
		{
			ResourceKey groupKey = ResourceKey.CreateUILayoutKey("CAPColoringTMH", 0u);
			CAPColoringTMH.sCoatLayout = UIManager.LoadLayoutAndAddToWindow(groupKey, UICategory.CAS);
			CAPColoringTMH.gSingleton = (CAPColoringTMH.sCoatLayout.GetWindowByExportID(1) as CAPColoringTMH);
		}

		/// <summary>
		/// Clears the singleton, then shuts down and disposes the layout. SetState calls this
		/// directly, and OnFadeFinished queues it as a task once a fade-out ends.
		/// </summary>
		private static void Unload()
		{
			if (CAPColoringTMH.gSingleton != null)
			{
				CAPColoringTMH.gSingleton = null;
			}
			if (CAPColoringTMH.sCoatLayout != null)
			{
				CAPColoringTMH.sCoatLayout.Shutdown();
				CAPColoringTMH.sCoatLayout.Dispose();
				CAPColoringTMH.sCoatLayout = null;
			}
		}

		/// <summary>
		/// The loop assigns mFadeEffect on every pass and stops at the first fade. If the window
		/// has no fade, mFadeEffect ends null, and SetState then unloads at once instead of fading.
		/// </summary>
		public CAPColoringTMH(uint winHandle) : base(winHandle)
		{
			foreach (object effect in base.EffectList)
			{
				this.mFadeEffect = (effect as FadeEffect);
				if (this.mFadeEffect != null)
				{
					this.mFadeTime = this.mFadeEffect.Duration;
					break;
				}
			}
			base.FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(this.OnFadeFinished);
		}

		/// <summary>
		/// Removes exactly the CAS model handlers that Init adds, so a disposed panel receives no
		/// further model events.
		/// </summary>
		public override void Dispose()
		{
			ICASModel cASModel = Responder.Instance.CASModel;
			cASModel.OnHairPresetApplied -= new HairPresetAppliedDelegate(this.OnHairPresetApplied);
			cASModel.OnSetHairColor -= new SetHairColorDelegate(this.OnSetHairColor);
			cASModel.OnSimAddedToHousehold -= new SimAddedToHouseholdDelegate(this.OnSimAddedToHousehold);
			cASModel.OnSimLoaded -= new SimLoadedDelegate(this.OnSimLoaded);
			cASModel.OnSimRandomized -= new SimRandomizedDelegate(this.OnSimRandomized);
			Responder.Instance.CASModel.OnCASContentAdded -= new NewCASContentInstalled(this.OnNewCASPartAdded);
			base.Dispose();
		}

		/// <summary>
		/// Wires child controls and model events, then fills the color grid. Both grids' Tags are
		/// set to 0 before PopulateColors runs, because PopulateColors unboxes mCoatsGrid.Tag as an
		/// int and that would fail on a null Tag.
		/// </summary>
		public override void Init()
		{
			ICASModel cASModel = Responder.Instance.CASModel;
			CompositorUtil.InitHairCompositors();
			this.mSortButton = (base.GetChildByID(98285839u, true) as Button);
			this.mColorDeleteButton = (base.GetChildByID(98285827u, true) as Button);
			this.mColorShareButton = (base.GetChildByID(98285828u, true) as Button);
			this.mColorPickerButton = (base.GetChildByID(98285904u, true) as Button);
			this.mColorPanel = (base.GetChildByID(98291488u, true) as Window);
			// Captured before any resizing, so it holds the full height with scrollbar room.
			this.mColorPanelHeightWithScrollbars = this.mColorPanel.Area.Height;
			this.mCoatsGrid = (base.GetChildByID(98291489u, true) as ItemGrid);
			this.mCoatsGrid.Tag = 0;
			this.mColorsGrid = (base.GetChildByID(98291490u, true) as ItemGrid);
			this.mColorsGrid.Tag = 0;
			this.mCoatsGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnTypesGridItemClicked);
			this.mCoatsGrid.ForceCellTooltips = CASController.Singleton.DebugTooltips;
			this.mColorsGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnColorGridClicked);
			this.mSortButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnSortButtonClick);
			this.mColorDeleteButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTrashColorInfoButtonClick);
			this.mColorShareButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnShareColorInfoButtonClick);
			this.mColorPickerButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnColorPickerClick);
			this.mPeltOutfitsWindow = (base.GetChildByID(98291504u, true) as Window);
			this.mPanelHeightWithScrollbars = this.mPeltOutfitsWindow.Area.Height;
			// The sim's gender, age and species flags are ORed into one value.
			this.mAgeGenderSpecies = (Responder.Instance.CASModel.Gender | Responder.Instance.CASModel.Age | Responder.Instance.CASModel.Species);
			this.mPartsList = new ArrayList();
			cASModel.OnHairPresetApplied += new HairPresetAppliedDelegate(this.OnHairPresetApplied);
			cASModel.OnSetHairColor += new SetHairColorDelegate(this.OnSetHairColor);
			cASModel.OnSimAddedToHousehold += new SimAddedToHouseholdDelegate(this.OnSimAddedToHousehold);
			cASModel.OnSimLoaded += new SimLoadedDelegate(this.OnSimLoaded);
			cASModel.OnSimRandomized += new SimRandomizedDelegate(this.OnSimRandomized);
			Responder.Instance.CASModel.OnCASContentAdded += new NewCASContentInstalled(this.OnNewCASPartAdded);
			this.PopulateColors(false);
			// Only horses get the color presets panel. For other species the sort button and color
			// panel are hidden, and the outfits window loses the color panel's height, which is
			// also passed to CAPCCMBasic as the short panel height.
			if (cASModel.Species == CASAgeGenderFlags.Horse)
			{
				CAPCCMBasic.gSingleton.SetLongPanel(true);
			}
			else
			{
				this.mSortButton.Visible = false;
				this.mColorPanel.Visible = false;
				CAPCCMBasic.gSingleton.SetLongPanel(false);
				Rect area = this.mPeltOutfitsWindow.Area;
				area.Height = this.mPanelHeightWithScrollbars - this.mColorPanelHeightWithScrollbars;
				this.mPeltOutfitsWindow.Area = area;
				CAPCCMBasic.gSingleton.SetShortPanelHeight(area.Height);
			}
		}

		/// <summary>
		/// New content can add parts and presets, so the part list is reloaded before both grids
		/// are rebuilt.
		/// </summary>
		private void OnNewCASPartAdded()
		{
			this.LoadParts();
			this.RefreshCoatGrid();
		}

		private void OnSortButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			this.RefreshCoatGrid();
		}

		/// <summary>
		/// The sort button's selected state works as a filter toggle. While it is selected, the
		/// grids keep only custom-filtered content, and for parts also those that have presets.
		/// </summary>
		private void RefreshCoatGrid()
		{
			bool sortingEnabled = this.mSortButton.Selected;
			this.PopulateColors(sortingEnabled);
			this.PopulateTypesGrid();
		}

		/// <summary>
		/// Only a user-made preset (IsCustomColor) can be deleted. The grid is then rebuilt with
		/// the current filter, and the reselect inside PopulateColors updates the button states.
		/// </summary>
		private void OnTrashColorInfoButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (this.mColorsGrid.SelectedItem != -1)
			{
				ResourceKey key = (ResourceKey)this.mColorsGrid.SelectedTag;
				bool isCustom = this.IsCustomColor(key);
				if (isCustom)
				{
					Audio.StartSound("ui_style_delete");
					ColorInfo.DeletePreset(key);
					this.PopulateColors(this.mSortButton.Selected);
				}
			}
		}

		/// <summary>
		/// Runs the share dialog as a one-shot simulator task rather than inside the click handler.
		/// </summary>
		private void OnShareColorInfoButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionTask(new Function(this.ShareColorInfoDialogTask)));
		}

		/// <summary>
		/// A click on empty space clears the selection. A preset cell applies its part: it adds the
		/// part if another part is worn, and otherwise commits the preset to the worn part. The
		/// null-tag cell, the hooves "none" entry, removes whatever is worn and disables the color
		/// picker.
		/// </summary>
		private void OnTypesGridItemClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
		{
			if (itemClicked.mWin == null)
			{
				sender.SelectedItem = -1;
			}
			else
			{
				CASPartPreset cASPartPreset = itemClicked.mTag as CASPartPreset;
				if (cASPartPreset != null)
				{
					this.mSavedPresetId = cASPartPreset.mPresetId;
					if (cASPartPreset.mPresetString != null)
					{
						if (cASPartPreset.mPart.Key != this.GetWornPart().Key)
						{
							Responder.Instance.CASModel.RequestAddCASPart(cASPartPreset.mPart, cASPartPreset.mPresetString);
						}
						else
						{
							Responder.Instance.CASModel.RequestCommitPresetToPart(cASPartPreset.mPart, cASPartPreset.mPresetString);
						}
					}
					// The color selection is cleared here and rebuilt later by
					// ReselectCurrentHairPresetItem, once the model reports the new colors.
					this.mColorsGrid.SelectedItem = -1;
					this.mColorPickerButton.Enabled = true;
				}
				else
				{
					CASPart wornPart = this.GetWornPart();
					if (wornPart.Key != this.kInvalidCASPart.Key)
					{
						Responder.Instance.CASModel.RequestRemoveCASPart(wornPart);
					}
					this.mColorPickerButton.Enabled = false;
				}
				Audio.StartSound("ui_tertiary_button");
			}
		}

		/// <summary>
		/// Applies the preset's colors to the worn part and finalizes them. The click sound plays
		/// even when the click hits no cell.
		/// </summary>
		private void OnColorGridClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
		{
			if (itemClicked.mWin != null)
			{
				ResourceKey key = (ResourceKey)itemClicked.mTag;
				if (key != ResourceKey.kInvalidResourceKey)
				{
					this.SetCoatColors(key, true);
				}
			}
			Audio.StartSound("ui_tertiary_button");
		}

		/// <summary>
		/// Undo and redo can change the worn part, so the part list and grid are rebuilt from the
		/// model.
		/// </summary>
		private void OnUndo()
		{
			this.LoadParts();
			this.PopulateTypesGrid();
		}

		private void OnRedo()
		{
			this.LoadParts();
			this.PopulateTypesGrid();
		}

		/// <summary>
		/// Color changes for other body types are ignored, so a tail change does not reselect
		/// swatches while the mane is shown.
		/// </summary>
		public void OnSetHairColor(BodyTypes bodyType)
		{
			if (bodyType == this.mCurrentBodyType)
			{
				this.ReselectCurrentHairPresetItem();
				if (this.mUpdateThumbnail)
				{
					CASPuck.Instance.OnDynamicUpdateCurrentSimThumbnail();
				}
			}
		}

		public void OnHairPresetApplied(BodyTypes bodyType, ColorInfo hairColors)
		{
		}

		private void OnSimAddedToHousehold(int simIndex)
		{
			this.ReselectCurrentHairPresetItem();
		}

		private void OnSimLoaded(ResourceKey key)
		{
			this.ReselectCurrentHairPresetItem();
		}

		private void OnSimRandomized()
		{
			this.ReselectCurrentHairPresetItem();
		}

		private void OnColorPickerClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionTask(new Function(this.ShowColorPickerTask)));
		}

		/// <summary>
		/// A hidden window means the fade-out has ended, so the layout is unloaded in a queued task
		/// rather than inside this window's own event. A visible window means a fade-in ended, and
		/// the normal duration is restored in case Activate set it to zero.
		/// </summary>
		private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
		{
			if (!this.Visible)
			{
				Simulator.AddObject(new OneShotFunctionTask(new Function(CAPColoringTMH.Unload)));
			}
			else
			{
				this.mFadeEffect.Duration = this.mFadeTime;
			}
		}

		/// <summary>
		/// Public entry point that refills the color grid with the current filter.
		/// </summary>
		public void PopulateHairPresets()
		{
			this.PopulateColors(this.mSortButton.Selected);
		}

		/// <summary>
		/// Sets the camera, the sim's facing and the title for the body type. Mane and tail turn
		/// the sim, while hooves keep its facing; any other value takes the hooves branch. After
		/// that, it reloads parts before rebuilding the grid, which reads mPartsList, and then
		/// matches the color swatch.
		/// </summary>
		public void SetBodyType(BodyTypes type)
		{
			this.mCurrentBodyType = type;
			Text titleText = this.GetChildByID(98291457u, true) as Text;
			switch (type)
			{
				case kManeBodyType:
					CASController.Singleton.SetFaceCam(true);
					CASPuck.TryRotateSimTowards(-1.256637f);
					titleText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/CAP/Mane:Title", new object[0]);
					break;
				case kTailBodyType:
					CASController.Singleton.SetFullbodyCam(true);
					CASPuck.TryRotateSimTowards(3.14159274f);
					titleText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/CAP/Tail:Title", new object[0]);
					break;
				default:
					CASController.Singleton.SetLegsCam(true);
					titleText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/CAP/Hooves:Title", new object[0]);
					break;
			}
			this.LoadParts();
			this.PopulateTypesGrid();
			this.ReselectCurrentHairPresetItem();
		}

		/// <summary>
		/// Builds four swatch colors. Slot i takes Colors[i], replaced by Colors[i + 4] when that
		/// entry exists and has nonzero alpha; missing slots are opaque black. For example, with
		/// six colors, slots 0 and 1 may take overrides from entries 4 and 5, while slots 2 and 3
		/// keep their own. The key is the four ARGB values as 8 hex digits each, 32 characters in
		/// all. A null argument does nothing.
		/// </summary>
		public static void GetHairColorInfoThumbnail(ColorInfo hairColorInfo)
		{
			if (hairColorInfo != null)
			{
				string swatchKey = string.Empty;
				int colorCount = hairColorInfo.Colors.Length;
				Color[] swatchColors = new Color[4];
				for (int i = 0; i < 4; i++)
				{
					Color preset = new Color(0xFF000000u);
					if (colorCount > i)
					{
						preset = hairColorInfo.Colors[i];
						int overrideIndex = i + 4;
						if (colorCount > overrideIndex)
						{
							Color overrideColor = hairColorInfo.Colors[overrideIndex];
							if (overrideColor.Alpha > 0)
							{
								preset = overrideColor;
							}
						}
					}
					swatchColors[i] = preset;
					swatchKey += preset.ARGB.ToString("X8");
				}
				// The swatch colors are passed in the order 0, 2, 3, 1.
				ObjectDesigner.GetHairSwatchThumbnail(swatchKey, swatchColors[0], swatchColors[2], swatchColors[3], swatchColors[1]);
				// Yields to the simulator until the thumbnail is done, so the caller returns only
				// after rendering. The one caller here runs inside a one-shot simulator task.
				while (ObjectDesigner.IsProcessing)
				{
					Simulator.Sleep(0u);
				}
			}
		}

		/// <summary>
		/// A null response ends the task without sharing. Sharing also requires a selected swatch
		/// that is a user preset. The progress dialog closes on both outcomes before the success or
		/// failure message is shown.
		/// </summary>
		private void ShareColorInfoDialogTask()
		{
			List<string> shareInfo = CASController.ShareDialogResponse("Hair Color");
			if (shareInfo != null)
			{
				if (this.mColorsGrid.SelectedItem != -1)
				{
					ResourceKey key = (ResourceKey)this.mColorsGrid.SelectedTag;
					bool isCustom = this.IsCustomColor(key);
					if (isCustom)
					{
						ColorInfo hairColorInfo = ColorInfo.FromResourceKey(key);
						ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Sharing", new object[0]));
						CAPColoringTMH.GetHairColorInfoThumbnail(hairColorInfo);
						bool shared = ColorInfo.ShareColorInfo(shareInfo[0], shareInfo[1], key, (ResourceTypes)979742505u);
						if (shared)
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
		}

		/// <summary>
		/// Does nothing when no part is worn on the current body type. Otherwise it applies the
		/// preset's full color array to the worn part.
		/// </summary>
		private void SetCoatColors(ResourceKey key, bool finalize)
		{
			CASPart wornPart = this.GetWornPart();
			if (wornPart.Key != this.mInvalidCASPart.Key)
			{
				ColorInfo colorInfo = ColorInfo.FromResourceKey(key);
				this.SetCoatColors(wornPart, colorInfo.Colors, finalize);
			}
		}

		private void SetCoatColors(CASPart part, Color[] colors, bool finalize)
		{
			this.SetCoatColors(part, colors, finalize, false);
		}

		/// <summary>
		/// Without addPart, the colors go to the model as a single set-all request. With addPart,
		/// the colors are written into the part's "AnimalHair" pattern variables as "x,y,z,1"
		/// strings, at most four and no more than colors.Length. The part is added with its
		/// patterns even when that pattern is missing.
		/// </summary>
		private void SetCoatColors(CASPart part, Color[] colors, bool finalize, bool addPart)
		{
			if (!addPart)
			{
				Responder.Instance.CASModel.RequestSetAllHairColor(part.BodyType, new List<Color>(colors), false, new Color(0u), finalize);
			}
			else if (part.Key != this.kInvalidCASPart.Key)
			{
				KeyValuePair<string, Dictionary<string, Complate>> patternsFromCASPart = CompositorUtil.GetPatternsFromCASPart(part);
				Complate complate = null;
				if (patternsFromCASPart.Value.TryGetValue("AnimalHair", out complate))
				{
					for (int i = 0; i < 4; i++)
					{
						if (i >= colors.Length)
						{
							break;
						}
						string name = this.kHairVarNames[i];
						Complate.Variable variable = complate.FindVariable(name);
						if (variable != null)
						{
							Vector3 vector = CompositorUtil.ColorToVector3(colors[i]);
							string value = string.Concat(new object[]
							{
								vector.x,
								",",
								vector.y,
								",",
								vector.z,
								",1"
							});
							variable.Value = value;
						}
					}
					complate.Process();
				}
				Responder.Instance.CASModel.RequestAddPartAndCommitPreset(part, patternsFromCASPart);
			}
		}

		/// <summary>
		/// Returns the worn part's colors, taken from its current preset string. When nothing is
		/// worn, Colors keeps whatever a new ColorInfo holds.
		/// </summary>
		private ColorInfo CurrColorInfo
		{
			get
			{
				ColorInfo colorInfo = new ColorInfo();
				colorInfo.Usage = ColorInfo.PreferredUse.Makeup;
				if (this.GetWornPart().Key != this.mInvalidCASPart.Key)
				{
					KeyValuePair<string, Dictionary<string, Complate>> patternsFromCASPart = CompositorUtil.GetPatternsFromCASPart(this.GetWornPart());
					string presetString = CompositorUtil.GetPresetString(patternsFromCASPart);
					colorInfo.Colors = CASUtils.ExtractHairColor(presetString);
				}
				return colorInfo;
			}
		}

		/// <summary>
		/// Only the first worn part for the body type counts. An empty list yields the invalid
		/// sentinel.
		/// </summary>
		private CASPart GetWornPart()
		{
			List<CASPart> wornParts = Responder.Instance.CASModel.GetWornParts(this.mCurrentBodyType);
			CASPart result;
			if (wornParts.Count > 0)
			{
				result = wornParts[0];
			}
			else
			{
				result = this.mInvalidCASPart;
			}
			return result;
		}

		/// <summary>
		/// An invalid key gives an empty name instead of a lookup.
		/// </summary>
		private string GetPartName(CASPart part)
		{
			string result;
			if (part.Key != ResourceKey.kInvalidResourceKey)
			{
				result = CASUtils.PartDataGetName(part.Key);
			}
			else
			{
				result = "";
			}
			return result;
		}

		/// <summary>
		/// Rebuilds the list from scratch: first the visible parts, then unicorn-only parts when
		/// the sim is a unicorn, passing whether the sim is a child.
		/// </summary>
		private void LoadParts()
		{
			this.mPartsList.Clear();
			ArrayList visibleCASParts = Responder.Instance.CASModel.GetVisibleCASParts(this.mCurrentBodyType);
			foreach (CASPart cASPart in visibleCASParts)
			{
				this.mPartsList.Add(cASPart);
			}
			if (Responder.Instance.CASModel.IsUnicorn())
			{
				ArrayList unicornCASParts = Responder.Instance.CASModel.GetUnicornCASParts(this.mCurrentBodyType, Responder.Instance.CASModel.CurrentSimDescription.Child);
				if (unicornCASParts != null)
				{
					foreach (CASPart cASPart2 in unicornCASParts)
					{
						this.mPartsList.Add(cASPart2);
					}
				}
			}
		}

		/// <summary>
		/// Lists only Styling-subcategory presets. It counts custom presets whether or not the
		/// filter is on and stores the count in the grid's Tag, so the sort button can tell whether
		/// filtering would show anything.
		/// </summary>
		private void PopulateColors(bool filter)
		{
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("HairColorPresetGridItem", 0u);
			this.mColorsGrid.Clear();
			int customCount = 0;
			using (List<ResourceKey>.Enumerator enumerator = Responder.Instance.CASModel.GetMakeupColorPresets().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ResourceKey current = enumerator.Current;
					ColorInfo colorInfo = ColorInfo.FromResourceKey(current);
					if (colorInfo.UsageSubCategory == ColorInfo.eUsageSubCategory.Styling)
					{
						ResourceKeyContentCategory customContentType = UIUtils.GetCustomContentType(current);
						if (UIUtils.IsCustomFiltered(customContentType))
						{
							customCount++;
						}
						if (!filter || UIUtils.IsCustomFiltered(customContentType))
						{
							this.AddColorGridItem(this.mColorsGrid, layoutKey, current, colorInfo, customContentType);
						}
					}
				}
			}
			this.mColorsGrid.Tag = customCount;
			this.ReselectCurrentHairPresetItem();
			// The button stays enabled while it is selected, so the filter can still be turned off
			// when no custom content is left.
			this.mSortButton.Enabled = (this.mSortButton.Selected || (int)this.mCoatsGrid.Tag > 0 || (int)this.mColorsGrid.Tag > 0);
			// Scrollbars are needed only when the swatches exceed the visible cells. With 4 rows
			// by 5 columns, 21 presets keep the full heights, while 20 presets take 21 off both
			// the color panel and the outfits window.
			bool needsScrollbars = this.mColorsGrid.Count > (long)((ulong)this.mColorsGrid.VisibleRows * (ulong)this.mColorsGrid.VisibleColumns);
			Rect area = this.mColorPanel.Area;
			area.Height = (needsScrollbars ? this.mColorPanelHeightWithScrollbars : (this.mColorPanelHeightWithScrollbars - 21f));
			this.mColorPanel.Area = area;
			area = this.mPeltOutfitsWindow.Area;
			area.Height = (needsScrollbars ? this.mPanelHeightWithScrollbars : (this.mPanelHeightWithScrollbars - 21f));
			this.mPeltOutfitsWindow.Area = area;
			CAPCCMBasic.gSingleton.SetLongPanelHeight(this.mPeltOutfitsWindow.Area.Height);
		}

		private bool IsCustomColor(ResourceKey colorPreset)
		{
			return ObjectDesigner.IsUserColorInfoPreset(colorPreset);
		}

		/// <summary>
		/// Loads a fresh layout instance for each cell. Chips 48 to 51 inside the thumbnail show
		/// Colors[0] to Colors[3], and extra chips are hidden, so three colors leave chip 51
		/// hidden. The cell's tag is the preset key, which the click, trash, share and reselect
		/// code cast back to ResourceKey.
		/// </summary>
		private void AddColorGridItem(ItemGrid grid, ResourceKey layoutKey, ResourceKey preset, ColorInfo info, ResourceKeyContentCategory contentType)
		{
			WindowBase window = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1);
			if (window != null)
			{
				WindowBase childByID = window.GetChildByID(32u, true);
				for (int i = 0; i < 4; i++)
				{
					WindowBase childByID2 = childByID.GetChildByID((uint)(48 + i), false);
					if (i < info.Colors.Length)
					{
						childByID2.Visible = true;
						childByID2.ShadeColor = info.Colors[i];
					}
					else
					{
						childByID2.Visible = false;
					}
				}
				CustomContentIcon customContentIcon = window.GetChildByID(35u, true) as CustomContentIcon;
				customContentIcon.ContentType = contentType;
				customContentIcon.Ep5AsBase = true;
				grid.AddItem(new ItemGridCellItem(window, preset));
			}
		}

		/// <summary>
		/// Rebuilds the part grid from mPartsList and selects the worn part. The color picker is
		/// enabled only while something is worn, and the custom part count is stored in the grid's
		/// Tag for the sort button.
		/// </summary>
		private void PopulateTypesGrid()
		{
			Color[] hairColors = new Color[]
			{
				new Color(0u),
				new Color(0u),
				new Color(0u),
				new Color(0u)
			};
			this.mCoatsGrid.SelectedItem = -1;
			this.mCoatsGrid.Clear();
			CASPart wornPart = this.GetWornPart();
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey(this.mCoatsGrid.DefaultLayout, 0u);
			int cellIndex = 0;
			// Hooves can be bare. The first cell is an empty "none" entry with a null tag, and it
			// is selected when nothing is worn. cellIndex is the index of the next cell, so it advances
			// past that entry.
			if (this.mCurrentBodyType == kHoovesBodyType)
			{
				this.AddHairTypeGridItem(this.mCoatsGrid, layoutKey, null, false);
				if (wornPart.Key == this.kInvalidCASPart.Key)
				{
					this.mCoatsGrid.SelectedItem = 0;
				}
				cellIndex++;
			}
			int customCount = 0;
			IEnumerator enumerator = this.mPartsList.GetEnumerator();
			{
				while (enumerator.MoveNext())
				{
					object current = enumerator.Current;
					CASPart part = (CASPart)current;
					bool inWardrobe = Responder.Instance.CASModel.ActiveWardrobeContains(part);
					uint presetCount = CASUtils.PartDataNumPresets(part.Key);
					ResourceKeyContentCategory customContentType = UIUtils.GetCustomContentType(part.Key);
					// Disabled content types are always skipped. With the filter on, a part stays
					// only if it is custom-filtered or has presets.
					if (!UIUtils.IsContentTypeDisabled(customContentType))
					{
						if (!this.mSortButton.Selected || UIUtils.IsCustomFiltered(customContentType) || presetCount != 0u)
						{
							ObjectDesigner.SetCASPart(part.Key);
							uint defaultPresetId = ObjectDesigner.DefaultPresetId;
							uint designPresetIndexFromId = ObjectDesigner.GetDesignPresetIndexFromId(defaultPresetId);
							string presetXml = ObjectDesigner.GetDesignPreset(designPresetIndexFromId);
							// When the designer has no default preset, the preset XML is loaded
							// from a resource that shares the part's instance and group.
							if (string.IsNullOrEmpty(presetXml))
							{
								ResourceKey groupKey = new ResourceKey(part.Key.InstanceId, 53690476u, part.Key.GroupId);
								presetXml = Simulator.LoadXMLString(groupKey);
							}
							CASPartPreset cASPartPreset = new CASPartPreset(part, presetXml);
							string wornPreset = "";
							if (wornPart.Key == cASPartPreset.mPart.Key)
							{
								wornPreset = Responder.Instance.CASModel.GetDesignPreset(wornPart);
								CASUtils.ReplaceHairColors(wornPreset, hairColors);
							}
							if (cASPartPreset.Valid)
							{
								bool added = this.AddHairTypeGridItem(this.mCoatsGrid, layoutKey, cASPartPreset, inWardrobe);
								// Selection uses cellIndex before it is incremented, so it points at the
								// cell just added. It is set even when adding failed, and in that
								// case the index can land on a different cell.
								if (cASPartPreset.mPart.Key == wornPart.Key)
								{
									this.mCoatsGrid.SelectedItem = cellIndex;
								}
								if (added)
								{
									if (UIUtils.IsCustomFiltered(customContentType))
									{
										customCount++;
									}
									cellIndex++;
								}
							}
						}
					}
				}
			}
			this.mColorPickerButton.Enabled = (wornPart.Key != this.kInvalidCASPart.Key);
			this.mCoatsGrid.Tag = customCount;
			if (this.mColorsGrid.Tag == null)
			{
				this.mColorsGrid.Tag = 0;
			}
			this.mSortButton.Enabled = (this.mSortButton.Selected || (int)this.mCoatsGrid.Tag > 0 || (int)this.mColorsGrid.Tag > 0);
		}

		/// <summary>
		/// Compares two presets while ignoring the four color variables. An empty input, or a
		/// missing main pattern on either side, gives false. Every other variable in the first
		/// preset's main pattern must equal the same-named variable in the second. Then every
		/// pattern except "HairUniversal" must be Equal, and the second preset must hold each such
		/// key, because the dictionary indexer is used.
		/// </summary>
		private bool PresetCompare(string preset1, string preset2)
		{
			bool result;
			if (string.IsNullOrEmpty(preset1) || string.IsNullOrEmpty(preset2))
			{
				result = false;
			}
			else
			{
				KeyValuePair<string, Dictionary<string, Complate>> presetEntry = CompositorUtil.GetPresetEntry(preset1, 0u, false);
				KeyValuePair<string, Dictionary<string, Complate>> presetEntry2 = CompositorUtil.GetPresetEntry(preset2, 0u, false);
				Complate complate = null;
				Complate complate2 = null;
				if (!presetEntry.Value.TryGetValue(presetEntry.Key, out complate))
				{
					result = false;
				}
				else if (!presetEntry2.Value.TryGetValue(presetEntry2.Key, out complate2))
				{
					result = false;
				}
				else
				{
					foreach (Complate.Variable item in complate.Variables)
					{
						string name = item.Name;
						if (name == "Root Color" || name == "Tip Color" || name == "Diffuse Color" || name == "Highlight Color")
						{
							continue;
						}
						if (item.Value != complate2[item.Name])
						{
							result = false;
							return result;
						}
					}
					foreach (string patternKey in presetEntry.Value.Keys)
					{
						if (!(patternKey == "HairUniversal"))
						{
							Complate first = presetEntry.Value[patternKey];
							Complate second = presetEntry2.Value[patternKey];
							if (!first.Equals(second))
							{
								result = false;
								return result;
							}
						}
					}
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// A null preset gives a bare cell with no thumbnail, content type or tooltip; the hooves
		/// "none" entry uses this. A preset ID of uint.MaxValue becomes -1 in the thumbnail key.
		/// The method returns false only when the layout has no window with export ID 1.
		/// </summary>
		private bool AddHairTypeGridItem(ItemGrid catalog, ResourceKey layoutKey, CASPartPreset preset, bool isWardrobePart)
		{
			WindowBase window = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1);
			bool result;
			if (window != null)
			{
				CustomContentIcon customContentIcon = window.GetChildByID(35u, true) as CustomContentIcon;
				if (preset != null)
				{
					customContentIcon.ContentType = UIUtils.GetCustomContentType(preset.mPart.Key, preset.mPresetId);
				}
				customContentIcon.Ep5AsBase = true;
				if (preset != null)
				{
					Window childWindow = window.GetChildByID(32u, true) as Window;
					if (childWindow != null)
					{
						ImageDrawable imageDrawable = childWindow.Drawable as ImageDrawable;
						if (imageDrawable != null)
						{
							ThumbnailKey key = new ThumbnailKey(preset.mPart.Key, (preset.mPresetId != uint.MaxValue) ? ((int)preset.mPresetId) : -1, (uint)preset.mPart.BodyType, (uint)preset.mPart.AgeGenderSpecies, ThumbnailSize.Large);
							imageDrawable.Image = UIManager.GetCASThumbnailImage(key);
							childWindow.Invalidate();
						}
					}
					// Shows the wardrobe marker on parts that are already in the active wardrobe.
					if (isWardrobePart)
					{
						childWindow = (window.GetChildByID(41u, true) as Window);
						if (childWindow != null)
						{
							childWindow.Visible = true;
						}
					}
					window.TooltipText = this.GetPartName(preset.mPart);
				}
				catalog.AddItem(new ItemGridCellItem(window, preset));
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Adds a plain cell whose tag is the preset string.
		/// </summary>
		private void AddHairStyleGridItem(ItemGrid catalog, ResourceKey layoutKey, string preset)
		{
			WindowBase window = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1);
			if (window != null)
			{
				catalog.AddItem(new ItemGridCellItem(window, preset));
			}
		}

		/// <summary>
		/// Applies to horses only. It selects the first swatch whose colors match the worn body
		/// type's four hair colors, with alpha forced to 255. Delete and share are enabled only
		/// when the matched swatch is a user preset; they are disabled when nothing is worn or
		/// nothing matches.
		/// </summary>
		private void ReselectCurrentHairPresetItem()
		{
			if (Responder.Instance.CASModel.Species == CASAgeGenderFlags.Horse)
			{
				this.mColorsGrid.SelectedItem = -1;
				int index = 0;
				List<ItemGridCellItem> items = this.mColorsGrid.Items;
				CASPart wornPart = this.GetWornPart();
				if (wornPart.Key == this.kInvalidCASPart.Key)
				{
					this.mColorDeleteButton.Enabled = false;
					this.mColorShareButton.Enabled = false;
				}
				else
				{
					Color[] hairColors = new Color[4];
					Color col;
					for (uint colorIndex = 0u; colorIndex < 4u; colorIndex += 1u)
					{
						col = Responder.Instance.CASModel.GetHairColor(this.mCurrentBodyType, (int)colorIndex);
						col.Alpha = 255;
						hairColors[colorIndex] = col;
					}
					Vector3[] colorVectors = new Vector3[hairColors.Length];
					Color[] colors = hairColors;
					for (int i = 0; i < colors.Length; i++)
					{
						Color c = colors[i];
						colorVectors[index] = CompositorUtil.ColorToVector3(c);
						index++;
					}
					index = 0;
					bool isUserPreset = false;
					foreach (ItemGridCellItem current in items)
					{
						ResourceKey key = (ResourceKey)current.mTag;
						ColorInfo colorInfo = ColorInfo.FromResourceKey(key);
						if (CASMakeup.CompareColors(colorVectors, colorInfo))
						{
							this.mColorsGrid.SelectedItem = index;
							isUserPreset = ObjectDesigner.IsUserColorInfoPreset(key);
							break;
						}
						index++;
					}
					if (this.mColorsGrid.SelectedItem == -1)
					{
						this.mColorDeleteButton.Enabled = false;
						this.mColorShareButton.Enabled = false;
					}
					else if (isUserPreset)
					{
						this.mColorDeleteButton.Enabled = true;
						this.mColorShareButton.Enabled = true;
					}
					else
					{
						this.mColorDeleteButton.Enabled = false;
						this.mColorShareButton.Enabled = false;
					}
				}
			}
		}

		/// <summary>
		/// Scales each 0–255 channel to the 0–1 range, so 255 becomes 1.0 and 128 becomes about
		/// 0.502.
		/// </summary>
		private Vector3 ColorToVector3(Color c)
		{
			float byteToUnit = 0.00392156886f;
			return new Vector3((float)c.Red * byteToUnit, (float)c.Green * byteToUnit, (float)c.Blue * byteToUnit);
		}

		/// <summary>
		/// Rounds to the nearest byte by adding 0.5 before truncating, so 0.502 gives 128.5 and
		/// then 128.
		/// </summary>
		private Color Vector3ToColor(Vector3 v)
		{
			return new Color((int)(v.x * 255f + 0.5f), (int)(v.y * 255f + 0.5f), (int)(v.z * 255f + 0.5f));
		}

		/// <summary>
		/// Opens the advanced color dialog with the worn body type's four colors, alpha forced to
		/// 255. Nothing opens when no part is worn.
		/// </summary>
		private void ShowColorPickerTask()
		{
			CASPart wornPart = this.GetWornPart();
			if (wornPart.Key != this.mInvalidCASPart.Key)
			{
				List<Color> hairColors = new List<Color>(4);
				for (uint colorIndex = 0u; colorIndex < 4u; colorIndex += 1u)
				{
					Color hairColor = Responder.Instance.CASModel.GetHairColor(this.mCurrentBodyType, (int)colorIndex);
					hairColor.Alpha = 255;
					hairColors.Add(hairColor);
				}
				CASHairAdvancedDialog.Show(this.mCurrentBodyType, hairColors, Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Hair:HairColor", new object[0]));
			}
		}

		/// <summary>
		/// The None state resets the selection index unless the top state is the designer, notifies
		/// listeners and unloads at once. Mane, tail and hooves select the body type and register
		/// this panel as the current UI node. Any other state notifies listeners and then unloads
		/// or fades out.
		/// </summary>
		public void SetState(CASState state)
		{
			switch (state.mPhysicalState)
			{
				case CASPhysicalState.None:
					if (state.mTopState != CASTopState.Designer)
					{
						Responder.Instance.CASModel.SelectionIndex = 0u;
					}
					Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(this.OnUndo);
					Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(this.OnRedo);
					if (Responder.Instance.CASModel.CASMode == CASMode.Full)
					{
						CAPPetSheet.gSingleton.RandomizeCoatButton.Visible = false;
					}
					if (this.mUINodeShutdown != null)
					{
						this.mUINodeShutdown(state);
					}
					CAPColoringTMH.Unload();
					break;
				case CASPhysicalState.Mane:
				case CASPhysicalState.Tail:
				case CASPhysicalState.Hooves:
					// Undo and redo handlers are removed before being added again at the end of
					// this case, so re-entering this state leaves exactly one subscription.
					Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(this.OnUndo);
					Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(this.OnRedo);
					Responder.Instance.CASModel.HighlightIndex = 0u;
					if (Responder.Instance.CASModel.CASMode == CASMode.Full)
					{
						CAPPetSheet.gSingleton.RandomizeCoatButton.Visible = true;
					}
					switch (state.mPhysicalState)
					{
						case CASPhysicalState.Mane:
							Responder.Instance.CASModel.SelectionIndex = 50u;
							this.SetBodyType(kManeBodyType);
							break;
						case CASPhysicalState.Hooves:
							Responder.Instance.CASModel.SelectionIndex = 55u;
							this.SetBodyType(kHoovesBodyType);
							break;
						case CASPhysicalState.Tail:
							Responder.Instance.CASModel.SelectionIndex = 48u;
							this.SetBodyType(kTailBodyType);
							break;
					}
					CASController.Singleton.mCurrUINode = this;
					Responder.Instance.CASModel.UndoSelected += new UndoRedoSelected(this.OnUndo);
					Responder.Instance.CASModel.RedoSelected += new UndoRedoSelected(this.OnRedo);
					break;
				default:
					{
						if (Responder.Instance.CASModel.CASMode == CASMode.Full)
						{
							CAPPetSheet.gSingleton.RandomizeCoatButton.Visible = false;
						}
						Responder.Instance.CASModel.SelectionIndex = 0u;
						Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(this.OnUndo);
						Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(this.OnRedo);
						if (this.mUINodeShutdown != null)
						{
							this.mUINodeShutdown(state);
						}
						// Coat and FurShape switch without fading. A fade happens only when a fade
						// effect exists and the window is visible; hiding the window starts it,
						// and OnFadeFinished then unloads the layout.
						bool fadeOut = true;
						switch (state.mPhysicalState)
						{
							case CASPhysicalState.Coat:
							case CASPhysicalState.Mane:
							case CASPhysicalState.Tail:
							case CASPhysicalState.Hooves:
							case CASPhysicalState.FurShape:
								fadeOut = false;
								break;
						}
						if (this.mFadeEffect == null || !fadeOut || !this.Visible)
						{
							CAPColoringTMH.Unload();
						}
						else
						{
							this.Visible = false;
						}
						break;
					}
			}
		}

		/// <summary>
		/// A fast transition sets the fade duration to zero. OnFadeFinished puts mFadeTime back
		/// once that fade-in ends while the window is visible.
		/// </summary>
		public void Activate(bool fastTransition)
		{
			if (this.mFadeEffect != null)
			{
				if (fastTransition)
				{
					this.mFadeEffect.Duration = 0f;
				}
				else
				{
					this.mFadeEffect.Duration = this.mFadeTime;
				}
			}
			this.Visible = true;
		}
	}
}
