/*
 * Runs the facial-hair panel: one grid of beard parts headed by a "no beard" entry, and one grid
 * of hair colour presets applied to facial hair. Init binds controls, buttons and model events,
 * then loads the visible parts, fills both grids and selects the worn part and the current preset.
 * Clicks are sent to the CAS model as requests. Model events call ReselectCurrentHairPresetItem to
 * sync the preset selection and the Share/Trash buttons. SetState and the fade-finished handler
 * decide when Unload tears down the static layout and gSingleton.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sims3.Metadata;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;

namespace Sims3.UI.CAS
{
public class CASBeard : Window, ICASUINode
{
	/// <summary>
	/// Child IDs looked up with GetChildByID. The small values are children inside each grid-item
	/// layout and match the literals 0x20, 0x23 and 0x30 + i used by the two Add...GridItem
	/// methods.
	/// </summary>
	private enum ControlIDs : uint
	{
		UseHairColorButton = 0x5DBB901U,
		TrashButton        = 0x5DBB903U,
		SortButton         = 0x5DBB90FU,
		ShareButton        = 0x5DBB90EU,
		AdvancedButton     = 0x5DBB950U,
		BeardTypesGrid     = 0x5DBCF21U,
		BeardStylesGrid    = 0x5DBCF22U,
		BeardTypesText     = 0x5DBCF25U,
		BeardColorPanel    = 0x5DBCF20U,
		BeardStylePanel    = 0x5DBCF1FU,

		ItemThumbnailWindow = 32,
		ItemThumbnailColor1 = 48,
		ItemThumbnailColor2 = 49,
		ItemThumbnailColor3 = 50,
		ItemThumbnailColor4 = 51,
		ItemCustom  = 35
	};

	// Fields
    private const int kNumHairColors = 4;
    /// <summary>
    /// Positions 0 to 3 within a four-colour hair set. CurrColorInfo and AdvancedDialogTask call
    /// GetHairColor over this same range.
    /// </summary>
    private const int kBaseIndex = 0;
    private const int kHighlightIndex = 1;
    private const int kRootIndex = 2;
    private const int kTipIndex = 3;
    private Button mUseHairColorButton;
    private Button mTrashButton;
    private Button mAdvancedButton;
    private Button mSortButton;
    private Button mShareButton;
    private Window mBeardColorPanel;
    private ItemGrid mBeardTypesGrid;
    private ItemGrid mBeardStylesGrid;
    private Text mBeardTypesText;
    /// <summary>
    /// Facial-hair parts shown in the types grid. LoadParts replaces the list wholesale, so the
    /// empty list created in Init is overwritten before it is read.
    /// </summary>
    private ArrayList mPartsList;
    /// <summary>
    /// PopulateBeardPresets uses the taller colour-panel height when the presets exceed the visible
    /// cells. It adds the window height to get the CASPhysical short-panel height, using the
    /// literals 182, 165 and 447 that match these constants.
    /// </summary>
    private const float kPresetsPanelHeightWithScrollbars = 182f;
    private const float kPresetsPanelHeightWithNoScrollbars = 165f;
    private const float kWindowHeight = 447f;
    /// <summary>
    /// Combined gender, age and species flags of the model, captured once in Init.
    /// </summary>
    private CASAgeGenderFlags mAgeGenderSpecies;
    /// <summary>
    /// The first FadeEffect in the window's effect list and its authored duration. Activate can
    /// zero Duration for fast transitions, and mFadeTime restores it. When the list has no fade,
    /// mFadeEffect stays null and SetState unloads without fading.
    /// </summary>
    private FadeEffect mFadeEffect;
    private float mFadeTime;
    /// <summary>
    /// Load sets the layout and the panel instance exported from it. Unload clears both, so
    /// gSingleton is null whenever the panel is not loaded.
    /// </summary>
    private static Layout sBeardLayout;
    internal static CASBeard gSingleton;
    /// <summary>
    /// Holds the delegates added through UINodeShutdown. SetState invokes it when leaving for any
    /// state other than Beard.
    /// </summary>
    private UINodeShutdownCallback mShutdownCallback;
    /// <summary>
    /// A default-constructed part used as the "no beard" sentinel. It is cell 0 of the types grid,
    /// and GetWornPart returns it when nothing is worn. Every comparison against it uses Key, never
    /// identity.
    /// </summary>
    private CASPart mInvalidCASPart = new CASPart();
    /// <summary>
    /// When true, OnSetHairColor also asks the puck to refresh the current sim's thumbnail.
    /// </summary>
    private bool mUpdateThumbnail = true;
    private readonly Rect kClipWhileScrolling = new Rect(0, -1, 10, 7);
	private readonly Rect kClipWhileGrowing = new Rect(0, 10, 10, 20);

	// Methods
    public CASBeard(uint winHandle) : base(winHandle)
    {
    }

    /// <summary>
    /// Controls and handlers are bound first because PopulateTypesGrid and PopulateBeardPresets
    /// write to the grids and buttons. ReselectCurrentHairPresetItem runs last so that it selects
    /// within the freshly filled presets grid.
    /// </summary>
    public override void Init()
    {
        // Only the first FadeEffect found is kept; the loop breaks on it.
        IEnumerator effectEnumerator = this.EffectList.GetEnumerator();
        while (effectEnumerator.MoveNext())
        {
            EffectBase base2 = effectEnumerator.Current as EffectBase;
            if (base2 is FadeEffect)
            {
                this.mFadeEffect = base2 as FadeEffect;
                this.mFadeTime = this.mFadeEffect.Duration;
                break;
            }
        }
        this.FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(this.OnFadeFinished);
        this.mUseHairColorButton = base.GetChildByID((uint) ControlIDs.UseHairColorButton, true) as Button;
        this.mSortButton = base.GetChildByID((uint) ControlIDs.SortButton, true) as Button;
        this.mTrashButton = base.GetChildByID((uint) ControlIDs.TrashButton, true) as Button;
        this.mAdvancedButton = base.GetChildByID((uint) ControlIDs.AdvancedButton, true) as Button;
        this.mShareButton = base.GetChildByID((uint) ControlIDs.ShareButton, true) as Button;
        this.mBeardColorPanel = base.GetChildByID((uint) ControlIDs.BeardColorPanel, true) as Window;
        this.mBeardTypesGrid = base.GetChildByID((uint) ControlIDs.BeardTypesGrid, true) as ItemGrid;
        this.mBeardTypesGrid.ForceCellTooltips = CASController.Singleton.DebugTooltips;
        this.mBeardStylesGrid = base.GetChildByID((uint) ControlIDs.BeardStylesGrid, true) as ItemGrid;
        this.mBeardTypesText = base.GetChildByID((uint) ControlIDs.BeardTypesText, true) as Text;
        this.mBeardTypesGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnTypesGridItemClicked);
        // mBeardStylesGrid holds hair colour presets, filled by PopulateBeardPresets, so its
        // clicks go to the preset handler.
        this.mBeardStylesGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnColorPresetsGridClicked);
        this.mAgeGenderSpecies = ((Responder.Instance.CASModel.Gender | Responder.Instance.CASModel.Age) | Responder.Instance.CASModel.Species);
        this.mPartsList = new ArrayList();
        this.mUseHairColorButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnUseHairColorButtonClick);
        this.mShareButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnShareButtonClick);
        this.mSortButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnSortButtonClick);
        this.mAdvancedButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnAdvancedButtonClick);
        this.mTrashButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTrashButtonClick);
        ICASModel model = Responder.Instance.CASModel;
        // Dispose removes these five subscriptions. Undo/redo handlers are managed separately in
        // SetState.
        model.OnHairPresetApplied += new HairPresetAppliedDelegate(this.OnHairPresetApplied);
        model.OnSetHairColor += new SetHairColorDelegate(this.OnSetHairColor);
        model.OnSimPreviewChange += new SimPreviewChangeDelegate(this.OnSimPreviewChange);
        model.OnSimAddedToHousehold += new SimAddedToHouseholdDelegate(this.OnSimAddedToHousehold);
        model.OnSimLoaded += new SimLoadedDelegate(this.OnSimLoaded);
        // The toggle mirrors the model's current setting before any grid is filled.
        bool beardUsesHairColor = Responder.Instance.CASModel.BeardUsesHairColor;
        this.mUseHairColorButton.Selected = beardUsesHairColor;
        this.LoadParts();
        this.PopulateTypesGrid();
        this.PopulateBeardPresets(false);
        this.ReselectCurrentHairPresetItem();
        // This panel uses the short layout; PopulateBeardPresets later sets the short panel's
        // height.
        CASPhysical.gSingleton.SetLongPanel(false);
    }

    public override void Dispose()
    {
        ICASModel model = Responder.Instance.CASModel;
        model.OnHairPresetApplied -= new HairPresetAppliedDelegate(this.OnHairPresetApplied);
        model.OnSetHairColor -= new SetHairColorDelegate(this.OnSetHairColor);
        model.OnSimPreviewChange -= new SimPreviewChangeDelegate(this.OnSimPreviewChange);
        model.OnSimAddedToHousehold -= new SimAddedToHouseholdDelegate(this.OnSimAddedToHousehold);
        model.OnSimLoaded -= new SimLoadedDelegate(this.OnSimLoaded);
    }

    /// <summary>
    /// The layout is loaded into the CAS UI category, and window export 1 becomes the singleton.
    /// gSingleton ends up null if that window is not a CASBeard.
    /// </summary>
    internal static void Load()
    {
        ResourceKey key = ResourceKey.CreateUILayoutKey("CASBeard", 0);
        sBeardLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.CAS);
        gSingleton = sBeardLayout.GetWindowByExportID(1) as CASBeard;
    }

    /// <summary>
    /// Runs after undo or redo while the Beard state is active. It resyncs the toggle with the
    /// model, enables Advanced only when a real part is worn, and selects the types cell whose key
    /// matches the worn part. With no beard worn, cell 0 (the sentinel) matches. If nothing
    /// matches, the old selection stays. The presets grid is not reselected here.
    /// </summary>
    private void OnUndoRedo()
    {
        this.UpdatedUseHairColor(Responder.Instance.CASModel.BeardUsesHairColor);
        CASPart worn = this.GetWornPart();
        if (worn.Key != this.mInvalidCASPart.Key)
        {
            this.EnableColorPresets(true);
        }
        else
        {
            this.EnableColorPresets(false);
        }
        int index = 0;
        foreach (ItemGridCellItem item in this.mBeardTypesGrid.Items)
        {
            CASPart mTag = (CASPart) item.mTag;
            if (mTag.Key == worn.Key)
            {
                this.mBeardTypesGrid.SelectedItem = index;
                break;
            }
            index++;
        }
    }

    private void OnUseHairColorButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
    {
        ICASModel model = Responder.Instance.CASModel;
        bool buttonSelected = eventArgs.ButtonSelected;
        // The button's new state goes to the model as a request. Only the model's response changes
        // what the beard wears.
        model.RequestBeardUsesHairColor(buttonSelected);
    }

    private void OnSortButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
    {
        // When selected, sort mode makes the presets grid list only custom presets; see
        // PopulateBeardPresets.
        bool sortMode = this.mSortButton.Selected;
        this.PopulateBeardPresets(sortMode);
    }

    /// <summary>
    /// Only presets that IsCustomHairColor reports as custom are deleted. With no selection, or a
    /// built-in preset selected, the click does nothing. After a delete, the grid is rebuilt with
    /// the current filter.
    /// </summary>
    private void OnTrashButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
    {
        if (this.mBeardStylesGrid.SelectedItem != -1)
        {
            ResourceKey presetKey = (ResourceKey) this.mBeardStylesGrid.SelectedTag;
            if (this.IsCustomHairColor(presetKey))
            {
                Audio.StartSound("ui_style_delete");
                ColorInfo.DeletePreset(presetKey);
                this.PopulateBeardPresets(this.mSortButton.Selected);
            }
        }
    }

    private void OnShareButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
    {
        // The dialog work is queued as a one-shot simulator task. ShareDialogTask reads the
        // presets grid selection when it runs, not at click time.
        Simulator.AddObject(new OneShotFunctionTask(ShareDialogTask));
    }

    private void OnAdvancedButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
    {
        Simulator.AddObject(new OneShotFunctionTask(AdvancedDialogTask));
    }

    /// <summary>
    /// A click with no cell window clears the selection. The sentinel cell removes every worn
    /// facial-hair part and disables Advanced. Any other part is requested only if its key differs
    /// from the worn part's; the preset selection is then cleared and Advanced enabled. The sound
    /// plays for any real cell, even when the worn part is clicked again.
    /// </summary>
    private void OnTypesGridItemClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
    {
        if (itemClicked.mWin == null)
        {
            sender.SelectedItem = -1;
        }
        else
        {
            CASPart mTag = (CASPart) itemClicked.mTag;
            if (mTag.Key == this.mInvalidCASPart.Key)
            {
                List<CASPart> wornParts = Responder.Instance.CASModel.GetWornParts(BodyTypes.FacialHair);
                foreach (CASPart part in wornParts)
                {
                    Responder.Instance.CASModel.RequestRemoveCASPart(part);
                }
                this.EnableColorPresets(false);
            }
            else if (mTag.Key != this.GetWornPart().Key)
            {
                Responder.Instance.CASModel.RequestAddCASPart(mTag, false);
                this.mBeardStylesGrid.SelectedItem = -1;
                this.EnableColorPresets(true);
            }
            Audio.StartSound("ui_tertiary_button");
        }
    }

    /// <summary>
    /// Picking a preset first turns the toggle off visually through UpdatedUseHairColor, which does
    /// not tell the model. It then requests the preset. Cells tagged with the invalid key request
    /// nothing but still play the sound.
    /// </summary>
    private void OnColorPresetsGridClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
    {
        if (itemClicked.mWin != null)
        {
            if (this.mUseHairColorButton.Selected)
            {
                this.UpdatedUseHairColor(false);
            }
            ResourceKey mTag = (ResourceKey) itemClicked.mTag;
            if (mTag != ResourceKey.kInvalidResourceKey)
            {
                Responder.Instance.CASModel.RequestSetHairColorPreset(BodyTypes.FacialHair, mTag);
            }
            Audio.StartSound("ui_tertiary_button");
        }
    }

    public void OnHairPresetApplied(BodyTypes bodyType, ColorInfo hairColors)
    {
    }

    /// <summary>
    /// Only facial-hair colour changes are handled. The preset selection and Share/Trash states are
    /// resynced, then the sim thumbnail is refreshed when mUpdateThumbnail is set.
    /// </summary>
    public void OnSetHairColor(BodyTypes bodyType)
    {
        if (bodyType == BodyTypes.FacialHair)
        {
            this.ReselectCurrentHairPresetItem();
            if (this.mUpdateThumbnail)
            {
                CASPuck.Instance.OnDynamicUpdateCurrentSimThumbnail();
            }
        }
    }

    private void OnSimPreviewChange(int simIndex)
    {
        this.ReselectCurrentHairPresetItem();
    }

    private void OnSimAddedToHousehold(int simIndex)
    {
        this.ReselectCurrentHairPresetItem();
    }

    private void OnSimLoaded(ResourceKey key)
    {
        this.ReselectCurrentHairPresetItem();
    }

    /// <summary>
    /// A fade that ends with the window visible restores the normal duration, which Activate may
    /// have set to 0. A fade that ends hidden, as after SetState sets Visible false, queues Unload
    /// as a task.
    /// </summary>
    private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
    {
        if (this.Visible)
        {
            this.mFadeEffect.Duration = this.mFadeTime;
        }
        else
        {
            Simulator.AddObject(new OneShotFunctionTask(Unload));
        }
    }

    /// <summary>
    /// Rebuilds the presets grid, keeping the current sort/filter state.
    /// </summary>
    public void PopulateBeardPresets()
    {
        this.PopulateBeardPresets(this.mSortButton.Selected);
    }

    /// <summary>
    /// Changes only the button's visual state; the model's flag is left as it is.
    /// </summary>
    private void UpdatedUseHairColor(bool enable)
    {
        this.mUseHairColorButton.Selected = enable;
        this.mUseHairColorButton.Invalidate();
    }

    /// <summary>
    /// Only the Advanced button's enabled state changes; the presets grid itself stays usable.
    /// </summary>
    private void EnableColorPresets(bool enable)
    {
        this.mAdvancedButton.Enabled = enable;
    }

    private void LoadParts()
    {
        this.mPartsList = Responder.Instance.CASModel.GetVisibleCASParts(BodyTypes.FacialHair);
    }

    /// <summary>
    /// Returns the first worn facial-hair part, or the sentinel when none is worn. Callers compare
    /// the result by Key.
    /// </summary>
    private CASPart GetWornPart()
    {
        List<CASPart> wornParts = Responder.Instance.CASModel.GetWornParts(BodyTypes.FacialHair);
        if (wornParts.Count > 0)
        {
            return wornParts[0];
        }
        return this.mInvalidCASPart;
    }

    /// <summary>
    /// Cell 0 is always the sentinel, so part i of mPartsList lands at cell i + 1. For example,
    /// parts [A, B, C] with B worn give cells [none, A, B, C] and select 2. If the worn part is not
    /// in the list, this method selects no cell. Advanced is enabled only while a real part is
    /// worn.
    /// </summary>
    private void PopulateTypesGrid()
    {
        this.mBeardTypesGrid.Clear();
        CASPart worn = this.GetWornPart();
        ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("GenericCasItem", 0);
        int index = 0;
        this.AddBeardTypeGridItem(this.mBeardTypesGrid, layoutKey, this.mInvalidCASPart);
        if (worn.Key == this.mInvalidCASPart.Key)
        {
            this.mBeardTypesGrid.SelectedItem = index;
        }
        index++;
        foreach (CASPart part in this.mPartsList)
        {
            this.AddBeardTypeGridItem(this.mBeardTypesGrid, layoutKey, part);
            if (part.Key == worn.Key)
            {
                this.mBeardTypesGrid.SelectedItem = index;
            }
            index++;
        }
        this.mAdvancedButton.Enabled = worn.Key != this.mInvalidCASPart.Key;
    }

    private string GetPartName(CASPart part)
    {
        // Parts with an invalid key skip the name lookup.
        if (part.Key == ResourceKey.kInvalidResourceKey)
        {
            return "";
        }
        return CASUtils.PartDataGetName(part.Key);
    }

    /// <summary>
    /// Each cell loads its own copy of the GenericCasItem layout. If export 1 is missing, the part
    /// gets no cell. Otherwise the custom-content badge, thumbnail and tooltip are set, and the
    /// cell is tagged with the CASPart so the click handlers can cast mTag back.
    /// </summary>
    private void AddBeardTypeGridItem(ItemGrid catalog, ResourceKey layoutKey, CASPart part)
    {
        WindowBase win = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1);
        if (win != null)
        {
            // Preset 0 of the part decides which content badge the cell shows.
            uint presetId = CASUtils.PartDataGetPresetId(part.Key, 0);
            CustomContentIcon child = win.GetChildByID(0x23U, true) as CustomContentIcon;
            child.ContentType = UIUtils.GetCASCustomContentType(part.Key, presetId);
            Window thumbWindow = win.GetChildByID(0x20U, true) as Window;
            if (thumbWindow != null)
            {
                ImageDrawable drawable = thumbWindow.Drawable as ImageDrawable;
                if (drawable != null)
                {
                    // The sentinel has no thumbnail to fetch, so it keeps the image from the
                    // layout.
                    if (part.Key != this.mInvalidCASPart.Key)
                    {
                        ThumbnailKey key2 = new ThumbnailKey(part.Key, (uint) part.BodyType, (uint) ((int) part.AgeGenderSpecies), ThumbnailSize.Medium);
                        drawable.Image = UIManager.GetCASThumbnailImage(key2);
                    }
                    thumbWindow.Invalidate();
                }
            }
            win.TooltipText = this.GetPartName(part);
            catalog.AddItem(new ItemGridCellItem(win, part));
        }
    }

    /// <summary>
    /// With filter true, only presets whose content type counts as custom are listed. Disabled
    /// content types are always skipped. customCount counts the custom presets either way and decides
    /// whether sorting is offered.
    /// </summary>
    private void PopulateBeardPresets(bool filter)
    {
        ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("HairColorPresetGridItem", 0);
        this.mBeardStylesGrid.Clear();
        List<object> hairColorPresets = Responder.Instance.CASModel.GetHairColorPresets();
        int customCount = 0;
        foreach (object o in hairColorPresets)
        {
            ResourceKey key = (ResourceKey)o;
            ResourceKeyContentCategory customContentType = UIUtils.GetCustomContentType(key);
            if (!UIUtils.IsContentTypeDisabled(customContentType))
            {
                if (UIUtils.IsCustomFiltered(customContentType))
                {
                    customCount++;
                }
                if (!filter || UIUtils.IsCustomFiltered(customContentType))
                {
                    this.AddBeardColorGridItem(this.mBeardStylesGrid, layoutKey, key, customContentType);
                }
            }                
        }
        // If the filtered list is empty, sort is switched off and the grid is rebuilt unfiltered.
        // The recursion ends because the second call sees Selected as false. For example, sort on
        // with no custom presets gives an empty grid, then one more pass with filter false.
        if (this.mBeardStylesGrid.Count == 0 && this.mSortButton.Selected)
        {
            this.mSortButton.Selected = false;
            this.PopulateBeardPresets(false);
        }
        else
        {
            this.ReselectCurrentHairPresetItem();
            // Sort stays enabled while it is selected so it can be turned off. Otherwise it needs
            // at least one custom preset.
            this.mSortButton.Enabled = (this.mSortButton.Selected || customCount > 0);
            // Scrollbars are needed when presets outnumber the visible cells. With 3 rows of 4
            // columns (12 cells), 13 presets give 182 + 447 = 629 for the short panel, and 12
            // presets give 165 + 447 = 612.
            bool needsScrollbars = ((long) this.mBeardStylesGrid.Count) > (this.mBeardStylesGrid.VisibleRows * this.mBeardStylesGrid.VisibleColumns);
            Rect area = this.mBeardColorPanel.Area;
            area.Height = needsScrollbars ? 182f : 165f;
            this.mBeardColorPanel.Area = area;
            CASPhysical.gSingleton.SetShortPanelHeight(area.Height + 447f);
        }
    }

    private bool IsCustomHairColor(ResourceKey hairColorPreset)
    {
        bool isCustom = DownloadContent.IsCustomContent(hairColorPreset);
        return (isCustom);
    }

    /// <summary>
    /// Up to four swatches get the preset's colours and the rest are hidden. A preset with 2
    /// colours shows swatches 0 and 1, and colours beyond the fourth are not shown. The cell tag is
    /// the preset key, which the click, trash, share and reselect code cast back to ResourceKey.
    /// </summary>
    private void AddBeardColorGridItem(ItemGrid grid, ResourceKey layoutKey, ResourceKey preset, ResourceKeyContentCategory contentType)
    {
        WindowBase win = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1);
        if (win != null)
        {
            WindowBase swatchWindow = win.GetChildByID(0x20U, true);
            ColorInfo info = ColorInfo.FromResourceKey(preset);
            for (int i = 0; i < 4; i++)
            {
                WindowBase base3 = swatchWindow.GetChildByID((uint) (0x30 + i), false);
                if (i < info.Colors.Length)
                {
                    base3.Visible = true;
                    base3.ShadeColor = info.Colors[i];
                }
                else
                {
                    base3.Visible = false;
                }
            }
            CustomContentIcon child = win.GetChildByID(0x23U, true) as CustomContentIcon;
            child.ContentType = contentType;
            grid.AddItem(new ItemGridCellItem(win, preset));
        }
    }

    /// <summary>
    /// The model returns the current facial-hair preset's index within its list for the given sort
    /// mode, and that index is used directly as the grid cell. Share and Trash are enabled only
    /// when a preset is selected and it is custom. An index of -1 disables both.
    /// </summary>
    private void ReselectCurrentHairPresetItem()
    {
        bool sortMode = this.mSortButton.Selected;
        int tDestIndex = Responder.Instance.CASModel.FindCurrentHairColorPresetIndex(BodyTypes.FacialHair, sortMode);
        this.mBeardStylesGrid.SelectedItem = tDestIndex;
        bool is_custom = false;
        if ((tDestIndex != -1) && (this.mBeardStylesGrid.SelectedTag != null))
        {
            ResourceKey hairColorPreset = (ResourceKey) this.mBeardStylesGrid.SelectedTag;
            is_custom = this.IsCustomHairColor(hairColorPreset);
        }
        if (tDestIndex == -1)
        {
           this. mShareButton.Enabled = false;
           this.mTrashButton.Enabled = false;
        }
        else if (is_custom)
        {
            this.mShareButton.Enabled = true;
            this.mTrashButton.Enabled = true;
        }
        else
        {
            this.mShareButton.Enabled = false;
            this.mTrashButton.Enabled = false;
        }
    }

    /// <summary>
    /// Builds a hair-only ColorInfo from the four current facial-hair colours with alpha forced to
    /// opaque. Only ARGB is copied into the fresh Color entries.
    /// </summary>
    private ColorInfo CurrColorInfo
    {
        get
        {
            ColorInfo info = new ColorInfo();
            info.Usage = ColorInfo.PreferredUse.HairOnly;
            info.Colors = new Color[] { new Color(), new Color(), new Color(), new Color() };
            Color color = (Color) Color.Preset.Base;
            for (uint i = 0; i < 4; i++)
            {
                color = Responder.Instance.CASModel.GetHairColor(BodyTypes.FacialHair, (int) i);
                color.Alpha = 0xff;
                info.Colors[(int) i].ARGB = color.ARGB;
            }
            return info;
        }
    }

    /// <summary>
    /// None switches to the full-body camera, drops the undo/redo handlers, notifies shutdown and
    /// unloads at once. Beard switches to the face camera, becomes the current node and subscribes
    /// undo/redo. Removing before adding keeps a single subscription when Beard is entered
    /// repeatedly. Every other state falls through below.
    /// </summary>
    public void SetState(CASState state)
    {
        switch (state.mPhysicalState)
        {
            case CASPhysicalState.None:
                CASController.Singleton.SetFullbodyCam(true);
                Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(this.OnUndoRedo);
                Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(this.OnUndoRedo);
                if (this.mShutdownCallback != null)
                {
                    this.mShutdownCallback(state);
                }
                Unload();
                return;

            case CASPhysicalState.Beard:
                CASController.Singleton.SetFaceCam(true);
                CASController.Singleton.mCurrUINode = this;
                Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(this.OnUndoRedo);
                Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(this.OnUndoRedo);
                Responder.Instance.CASModel.UndoSelected += new UndoRedoSelected(this.OnUndoRedo);
                Responder.Instance.CASModel.RedoSelected += new UndoRedoSelected(this.OnUndoRedo);
                return;
        }
        Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(this.OnUndoRedo);
        Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(this.OnUndoRedo);
        if (this.mShutdownCallback != null)
        {
            this.mShutdownCallback(state);
        }
        // Moving to another hair-type panel unloads without a fade. Otherwise the panel fades out
        // and OnFadeFinished queues the unload.
        bool fadeOut = true;
        switch (state.mPhysicalState)
        {
            case CASPhysicalState.Hair:
            case CASPhysicalState.Eyebrows:
            case CASPhysicalState.Beard:
            case CASPhysicalState.BodyHair:
                fadeOut = false;
                break;
        }
        // Without a fade effect, or with the window already hidden, there is no fade to wait for,
        // so unload now.
        if ((this.mFadeEffect == null) || (!fadeOut || !this.Visible))
        {
            Unload();
        }
        else
        {
            this.Visible = false;
        }
    }

    /// <summary>
    /// A fast transition sets the fade duration to 0 so the panel appears at once. Otherwise the
    /// stored mFadeTime is used, and OnFadeFinished restores it after the fade as well.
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

    /// <summary>
    /// Custom accessors keep the handlers in mShutdownCallback so that SetState can invoke them.
    /// Synchronized locks on this instance while combining or removing.
    /// </summary>
    public event UINodeShutdownCallback UINodeShutdown
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add
        {
            mShutdownCallback = (UINodeShutdownCallback) Delegate.Combine(mShutdownCallback, value);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            mShutdownCallback = (UINodeShutdownCallback) Delegate.Remove(mShutdownCallback, value);
        }
    }

    /// <summary>
    /// Shuts down and disposes the static layout and clears both statics. Repeat calls do nothing
    /// because of the null checks. It is reached directly from SetState or queued from
    /// OnFadeFinished.
    /// </summary>
    private static void Unload()
    {
        if (CASBeard.gSingleton != null)
        {
            CASBeard.gSingleton = null;
        }
        if (sBeardLayout != null)
        {
            sBeardLayout.Shutdown();
            sBeardLayout.Dispose();
            sBeardLayout = null;
        }
    }

    /// <summary>
    /// Runs as a simulator task. A null response from the share dialog ends it. Otherwise the
    /// preset selected at that moment is shared as a hair transaction using the first two response
    /// strings. The progress dialog is closed on both outcomes before the success or failure
    /// message.
    /// </summary>
    private void ShareDialogTask()
    {
        List<string> contentInfo = CASController.ShareDialogResponse("Beard Color");
        if ((contentInfo != null) && (this.mBeardStylesGrid.SelectedItem != -1))
        {
            ResourceKey presetKey = (ResourceKey) this.mBeardStylesGrid.SelectedTag;
            this.IsCustomHairColor(presetKey);
            ColorInfo info2 = ColorInfo.FromResourceKey(presetKey);
            ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Sharing", new object[0]));
            CASHair.GetHairColorInfoThumbnail(info2);
            if (ColorInfo.ShareColorInfo(contentInfo[0], contentInfo[1], presetKey, ResourceTypes.HairTransaction))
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

    /// <summary>
    /// Reads the four current facial-hair colours with opaque alpha and opens the advanced dialog.
    /// Done is disabled while the dialog is open. If Show returns true while the toggle is on, the
    /// toggle is turned off visually. Done is re-enabled afterwards in every case.
    /// </summary>
    private void AdvancedDialogTask()
    {
        List<Color> item = new List<Color>(5);
        Color color = (Color) Color.Preset.Base;
        for (uint i = 0; i < 4; i++)
        {
            color = Responder.Instance.CASModel.GetHairColor(BodyTypes.FacialHair, (int) i);
            color.Alpha = 0xff;
            item.Add(color);
        }
        CASPhysical.gSingleton.DoneButton.Enabled = false;
        string title = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Hair:FacialHairColor", new object[0]);
        if (CASHairAdvancedDialog.Show(BodyTypes.FacialHair, item, title) && this.mUseHairColorButton.Selected)
        {
            this.UpdatedUseHairColor(false);
        }
        CASPhysical.gSingleton.DoneButton.Enabled = true;
    }
}
}
