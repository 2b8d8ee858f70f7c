/*
 * Runs the eyebrow editing panel. It loads its own layout and keeps the panel window as a static
 * singleton. It fills one grid with eyebrow part presets and another with saved makeup color
 * presets tagged for eyebrows. Clicks become requests to the CAS model: add a part, commit a
 * preset, set the base hair color or use the hair color. Model callbacks for hair color set,
 * preset applied, and undo or redo then reselect the matching grid items, so the grids follow
 * model state. Init wires everything and defers grid filling to a simulator task. SetState hooks
 * undo and redo while the eyebrows state is active and otherwise unloads the layout, either at
 * once or after a fade-out.
 */
using System.Collections;
using System.Collections.Generic;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Metadata;
using Sims3.UI.Controller;

namespace Sims3.UI.CAS
{
    public class CASEyebrows : CASFacialBlendPanel, ICASUINode
    {
        #region Members

        /// <summary>
        /// Parent IDs find controls in this panel's layout. Child IDs are looked up inside each
        /// grid item's own loaded layout, so the same small values recur in every item.
        /// </summary>
        private enum ControlIDs : uint
        {
            // Parent window controls.
            EyebrowPanel            = 0x05DBB940,
            EyebrowPresetsGrid      = 0x05DBB941,
            EyebrowColorButton      = 0x05DBB944,
            EyebrowFilterButton     = 0x05DBB945,
            MatchHairButton         = 0x05DBB946,
            ColorPresetsGrid        = 0x05DBB950,
            ShareColorPresetButton  = 0x05DBB951,
            DeleteColorPresetButton = 0x05DBB952,
            EyelashSlider           = 0x05DB9715,
            // Child window controls.
            ItemNameText        = 0x00000002,
            ItemValueText       = 0x00000003,
            ItemSlider          = 0x00000004,
            ItemThumbnailWindow = 0x00000020,
            ItemTextWindow      = 0x00000021,
            ItemCustom          = 0x00000023,
            /// <summary>
            /// The four swatch IDs are consecutive, so AddColorGridItem reaches swatch i as
            /// ItemThumbnailColor1 + i.
            /// </summary>
            ItemThumbnailColor1 = 0x00000030,
            ItemThumbnailColor2 = 0x00000031,
            ItemThumbnailColor3 = 0x00000032,
            ItemThumbnailColor4 = 0x00000033,
        }

        /// <summary>
        /// Owns the window tree that contains this panel, so disposing it in Unload destroys this
        /// object.
        /// </summary>
        private static  Layout          sEyesLayout;
        private const   float           kPanelHeight        = 628.0f;

        /// <summary>
        /// Returned by GetWornPart when nothing is worn, so callers can read Key without a null
        /// check.
        /// </summary>
        private CASPart                 mInvalidCASPart = new CASPart();

        /// <summary>
        /// Bounds the swatch loop in AddColorGridItem; reads and writes of eyebrow color here use
        /// only kBaseIndex.
        /// </summary>
        private const int               kNumHairColors      = 4;
        private const int               kBaseIndex          = 0;
        private const int               kHighlightIndex     = 1;
        private const int               kRootIndex          = 2;
        private const int               kTipIndex           = 3;

        /// <summary>
        /// Resource type passed to ShareColorInfo when a selected color preset is shared.
        /// </summary>
        private const uint              kColorPresetResourceType = 0x3A65AF29;
        
        private ItemGrid                mEyebrowPresetsGrid;
        private Button                  mMatchHairColorButton;
        
        private CASPartPreset           mCurrentColorPreset;
        /// <summary>
        /// The eyebrow preset last clicked or matched, set by the grid click, PopulateEyebrowGrid
        /// and OnPresetAppliedToPart.
        /// </summary>
        private CASPartPreset           mCurrentEyebrowPreset;

        private Button                  mFilterButton;
        private Button                  mTrashButton;
        private Button                  mShareButton;

        private ItemGrid                mColorPresetsGrid;
        private string[]                kMaterialVariableNames  = { "Pattern A", "Pattern B", "Pattern C", "Pattern D" };

        private readonly Rect           kClipWhileScrolling = new Sims3.SimIFace.Rect(0.0f, -1.0f, 10.0f, 7.0f);
        private readonly Rect           kClipWhileGrowing   = new Sims3.SimIFace.Rect(0.0f, 10.0f, 10.0f, 20.0f);

        private FadeEffect              mFadeEffect;
        /// <summary>
        /// The fade's configured duration is kept so it can be restored after Activate zeroes it
        /// for a fast transition.
        /// </summary>
        private float                   mFadeTime;

        // shutdown callback
        private UINodeShutdownCallback  mShutdownCallback;

        #endregion

        #region Initialization

        /// <summary>
        /// Set by Load and cleared by Unload; null whenever the layout is not loaded.
        /// </summary>
        internal static CASEyebrows gSingleton;

        /// <summary>
        /// Loads the layout into the CAS category and takes the window with export ID 1 as the
        /// panel; the as-cast leaves gSingleton null if that window is not a CASEyebrows.
        /// </summary>
        internal static void Load()
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CASEyebrows");
            sEyesLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);
            gSingleton = sEyesLayout.GetWindowByExportID(1) as CASEyebrows;
        }

        /// <summary>
        /// The singleton is cleared before the layout is disposed because disposing the layout
        /// deletes this object. Called directly from SetState, or from a simulator task once a
        /// fade-out finishes.
        /// </summary>
        private static void Unload()
        {
            if (gSingleton != null)
            {
                gSingleton = null;
            }

            if (sEyesLayout != null)
            {
                sEyesLayout.Shutdown();
                sEyesLayout.Dispose();
                sEyesLayout = null;                     // will delete this object!!
            }
        }

        public CASEyebrows(uint winHandle) : base(winHandle) { }

        public override void Init()
        {
            // Retrieve fade effect
            foreach (EffectBase effect in EffectList)
            {
                // Only the first FadeEffect is kept. If there is none, the last cast leaves
                // mFadeEffect null, so Activate skips the duration and SetState always unloads
                // immediately.
                mFadeEffect = effect as FadeEffect;

                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }

            // Add delegates for FadeEffect
            FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(OnFadeFinished);

            mCurrentEyebrowPreset       = new CASPartPreset();
            mCurrentColorPreset         = new CASPartPreset();

            // The preset fields are created before base.Init runs.
            base.Init();

            // Preset color and filter buttons...
            Button starsignButton = GetChildByID((uint)ControlIDs.EyebrowColorButton, true) as Button;
            starsignButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnEyebrowColorClick);

            mFilterButton = GetChildByID((uint)ControlIDs.EyebrowFilterButton, true) as Button;
            mFilterButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnEyebrowFilterClick);

            mMatchHairColorButton = GetChildByID((uint)ControlIDs.MatchHairButton, true) as Button;
            mMatchHairColorButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnMatchHairColorButtonClick);
            // The toggle starts in the model's current eyebrows-use-hair-color state.
            mMatchHairColorButton.Selected = Responder.Instance.CASModel.EyebrowsUseHairColor;

            mColorPresetsGrid = GetChildByID((uint)ControlIDs.ColorPresetsGrid, true) as ItemGrid;
            mColorPresetsGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnColorPresetsGridClicked);

            mTrashButton    = GetChildByID((uint)ControlIDs.DeleteColorPresetButton, true) as Button;
            mShareButton    = GetChildByID((uint)ControlIDs.ShareColorPresetButton, true) as Button;
            mShareButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnShareButtonClick);
            mTrashButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnTrashButtonClick);

            mEyebrowPresetsGrid = GetChildByID((uint)ControlIDs.EyebrowPresetsGrid, true) as ItemGrid;
            mEyebrowPresetsGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnEyebrowGridItemClicked);
            // A double click is handled exactly like a single click.
            mEyebrowPresetsGrid.ItemDoubleClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnEyebrowGridItemClicked);

            mEyebrowPresetsGrid.ForceCellTooltips = CASController.Singleton.DebugTooltips;
            Slider facialSlider = GetChildByID((uint)ControlIDs.EyelashSlider, true) as Slider;
            // Setup the eyelash length slider's initial conditions.
            List<BlendUnit> blendUnits = new List<BlendUnit>(CASController.Singleton.BlendUnits);
            foreach (BlendUnit blendUnit in blendUnits)
            {
                // Only the first blend unit for eyelashes in the AgeAlter category drives the
                // slider; with none, the slider keeps its layout defaults.
                if (blendUnit.Region == FacialBlendRegions.Eyelashes &&
                    blendUnit.Category == FacialBlendCategories.AgeAlter)
                {
                    SetSliderFromBlendUnit(facialSlider, blendUnit);
                    break;
                }
            }
            facialSlider.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/CAS/FacialBlendSlider:EyeLashLength", new string[0]);

            // Switches the physical panel to its short form; PopulateColorPresets later sets the
            // short panel height from the color grid size.
            CASPhysical.gSingleton.SetLongPanel(false);

            // Filling is deferred to a simulator task because PopulateOneShot sleeps while it
            // waits for the model.
            Simulator.AddObject(new OneShotFunctionTask(PopulateOneShot));

            // The color picker events are static, so these handlers outlive the panel unless
            // Dispose removes them; the two lists must stay paired.
            CASSingleColorPickerDialog.OnColorChanged += new CASSingleColorPickerDialog.ColorChanged(OnColorChanged);
            CASSingleColorPickerDialog.OnDialogClosed += new CASSingleColorPickerDialog.DialogClosed(OnDialogClosed);
            CASSingleColorPickerDialog.OnColorSaved   += new CASSingleColorPickerDialog.ColorSaved(OnColorSaved);

            ICASModel casModel = Responder.Instance.CASModel;
            casModel.OnSetHairColor += new SetHairColorDelegate(OnSetHairColor);
            casModel.OnPresetAppliedToPart += new PresetAppliedToPart(OnPresetAppliedToPart);
        }

        /// <summary>
        /// Removing with new delegate instances works because delegates compare equal by target and
        /// method.
        /// </summary>
        public override void Dispose()
        {
            ICASModel casModel = Responder.Instance.CASModel;
            casModel.OnSetHairColor -= new SetHairColorDelegate(OnSetHairColor);
            casModel.OnPresetAppliedToPart -= new PresetAppliedToPart(OnPresetAppliedToPart);
            
            CASSingleColorPickerDialog.OnColorChanged -= new CASSingleColorPickerDialog.ColorChanged(OnColorChanged);
            CASSingleColorPickerDialog.OnDialogClosed -= new CASSingleColorPickerDialog.DialogClosed(OnDialogClosed);
            CASSingleColorPickerDialog.OnColorSaved   -= new CASSingleColorPickerDialog.ColorSaved(OnColorSaved);

            base.Dispose();
        }

        /// <summary>
        /// Polls with Sleep(0) until the model is idle and an eyebrow part is worn, with no limit
        /// on how long it waits. The color grid then honors the current filter toggle.
        /// </summary>
        private void PopulateOneShot()
        {
            List<CASPart> parts = Responder.Instance.CASModel.GetWornParts(BodyTypes.Eyebrows);
            while (Responder.Instance.CASModel.IsProcessing() || parts.Count == 0)
            {
                Simulator.Sleep(0);
                parts = Responder.Instance.CASModel.GetWornParts(BodyTypes.Eyebrows);
            }
            PopulateEyebrowGrid();
            PopulateColorPresets(mFilterButton.Selected);
        }
        #endregion

        #region Eyebrow Presets

        /// <summary>
        /// Each visible eyebrow part gets one item per stored preset, passed idx 1 + i, or a single
        /// item from its current design preset if it has none and that preset is valid. For
        /// example, part A with two presets and part B with none give A1, A2 and B, with index
        /// stepping 0, 1, 2.
        /// </summary>
        private void PopulateEyebrowGrid()
        {
            mEyebrowPresetsGrid.Clear();

            CASPart WornEyebrowPart = GetWornPart(BodyTypes.Eyebrows);

            string physicalPreset = Responder.Instance.CASModel.GetDesignPreset(WornEyebrowPart);

            ResourceKey GenericCASItemLayout = ResourceKey.CreateUILayoutKey("GenericCasItem");

            int index = 0;

            ArrayList visParts = Responder.Instance.CASModel.GetVisibleCASParts(BodyTypes.Eyebrows);
            foreach (CASPart part in visParts)
            {
                ObjectDesigner.SetCASPart(part.Key);

                CASPartPreset thePreset = null;

                uint numPresets = CASUtils.PartDataNumPresets(part.Key);
                for (uint i = 0; i < numPresets; i++)
                {
                    thePreset = new CASPartPreset(part, CASUtils.PartDataGetPresetId(part.Key, i), CASUtils.PartDataGetPreset(part.Key, i));
                    AddPresetGridItem(mEyebrowPresetsGrid, GenericCASItemLayout, thePreset, part, 1 + i);

                    // A preset of the worn part is selected only when its preset string also
                    // matches the worn design.
                    if (WornEyebrowPart.Key == part.Key && physicalPreset == thePreset.mPresetString)
                    {
                        mCurrentEyebrowPreset = thePreset;
                        mEyebrowPresetsGrid.SelectedItem = index;
                    }
                    index++;
                }

                if (numPresets == 0)
                {
                    thePreset = new CASPartPreset(part, Responder.Instance.CASModel.GetDesignPreset(part));

                    if (thePreset.Valid)
                    {
                        AddPresetGridItem(mEyebrowPresetsGrid, GenericCASItemLayout, thePreset, part, 0);

                        // A part without stored presets has only one item, so a key match alone
                        // selects it.
                        if (WornEyebrowPart.Key == part.Key)
                        {
                            mCurrentEyebrowPreset = thePreset;
                            mEyebrowPresetsGrid.SelectedItem = index;
                        }
                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// Only sets the toggle, whereas UpdatedUseHairColor also invalidates it.
        /// </summary>
        private void UpdateMatchHairColor(bool enable)
        {
            mMatchHairColorButton.Selected = enable;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// A different part is requested as an add. The worn part only gets a commit when the
        /// preset string differs. Clicking the already-worn preset requests nothing and only plays
        /// the sound.
        /// </summary>
        private void OnEyebrowGridItemClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            // The tag is set to a CASPartPreset by AddPresetGridItem, so the cast holds for every
            // item.
            CASPartPreset thePreset = itemClicked.mTag as CASPartPreset;
            mCurrentEyebrowPreset = thePreset;

            CASPart part = GetWornPart(BodyTypes.Eyebrows);
            // A different eyebrow part is added; for the worn part only a different preset is
            // committed.
            if (thePreset.mPart.Key != part.Key)
            {
                Responder.Instance.CASModel.RequestAddCASPart(thePreset.mPart, false);
            }
            else if (thePreset.mPresetString != Responder.Instance.CASModel.GetDesignPreset(part))
            {
                Responder.Instance.CASModel.RequestCommitPresetToPart(thePreset.mPart, thePreset.mPresetString);
            }
            Audio.StartSound("ui_tertiary_button");
        }

        private void OnEyebrowColorClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            // The color dialog runs in a task because AdvancedDialogTask waits for its result
            // before re-enabling the Done button.
            Simulator.AddObject(new OneShotFunctionTask(AdvancedDialogTask));
        }

        private void OnEyebrowFilterClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            // The toggle has already flipped when Click fires, so this reads the new filter state.
            bool filter = mFilterButton.Selected;
            PopulateColorPresets(filter);
        }

        private void OnMatchHairColorButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            ICASModel casModel = Responder.Instance.CASModel;
            // ButtonSelected carries the new toggle state; the model request alone records it, and
            // undo or redo re-syncs the button from the model.
            bool useHair = args.ButtonSelected;
            casModel.RequestEyebrowsUseHairColor(useHair);
        }

        #endregion

        #region ICASModelDelegate implementation

        public void OnSetHairColor(BodyTypes bodyType)
        {
            // Hair color changes for other body types are ignored.
            if (bodyType == BodyTypes.Eyebrows) ReselectCurrentColorPreset();
        }

        #endregion

        /// <summary>
        /// OnUndo and OnRedo are subscribed only while the eyebrows state is active (see SetState),
        /// and both do the same resync.
        /// </summary>
        private void OnUndo()
        {
            OnUndoRedo();
        }

        private void OnRedo()
        {
            OnUndoRedo();
        }

        private void OnUndoRedo()
        {
            // Undo or redo can change both the match-hair flag and the color, so both UI pieces
            // are refreshed from the model.
            UpdatedUseHairColor(Responder.Instance.CASModel.EyebrowsUseHairColor);
            ReselectCurrentColorPreset();
        }

        private void OnPresetAppliedToPart(CASPart part, string preset)
        {
            if (part.BodyType == BodyTypes.Eyebrows)
            {
                CASPart currentPart = GetWornPart(BodyTypes.Eyebrows);
                int index = 0;
                // Stops at the first item whose part is the worn part or whose preset string
                // equals the applied one; the tag cast relies on every item holding a
                // CASPartPreset.
                foreach (ItemGridCellItem mItem in mEyebrowPresetsGrid.Items)
                {
                    CASPartPreset thePreset = (CASPartPreset)mItem.mTag;
                    if (currentPart.Key == thePreset.mPart.Key || preset == thePreset.mPresetString)
                    {
                        mEyebrowPresetsGrid.SelectedItem = index;
                        mCurrentEyebrowPreset = thePreset;
                        break;
                    }
                    index++;
                }
            }
        }
        private void UpdatedUseHairColor(bool enable)
        {
            mMatchHairColorButton.Selected = enable;
            mMatchHairColorButton.Invalidate();
        }

        /// <summary>
        /// Clicks with no cell window do nothing but play the sound.
        /// </summary>
        private void OnColorPresetsGridClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            if (itemClicked.mWin != null)
            {
                if (mMatchHairColorButton.Selected)
                {
                    // Only the toggle is cleared here; setting the color is the request sent to
                    // the model.
                    UpdatedUseHairColor(false);
                }

                // Get the color preset for the selected color and apply it.
                ResourceKey preset = (ResourceKey)itemClicked.mTag;
                if (preset != ResourceKey.kInvalidResourceKey)
                {
                    ColorInfo ci = ColorInfo.FromResourceKey(preset);
                    Color c = ci.Colors[kBaseIndex];
                    // Only the preset's base color is applied. It is passed with true, as when the
                    // picker is accepted, whereas live picker changes pass false.
                    Responder.Instance.CASModel.RequestSetHairColor(BodyTypes.Eyebrows, kBaseIndex, c, true);
                }
                UpdateCustomContentButtons();
            }
            Audio.StartSound("ui_tertiary_button");
        }

        /// <summary>
        /// Event triggered when the trash button in the color preset grid is clicked. updates the color preset grid.
        /// </summary>
        private void OnTrashButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // if an item is selected
            if (mColorPresetsGrid.SelectedItem != -1)
            {
                // Only custom-content presets are deleted; other selections are ignored, and a
                // deletion rebuilds the grid.
                ResourceKey preset = (ResourceKey)mColorPresetsGrid.SelectedTag;
                bool customColor = IsCustomColor(preset);

                if (customColor)
                {
                    Audio.StartSound("ui_style_delete");
                    ColorInfo.DeletePreset(preset);
                    PopulateColorPresets(mFilterButton.Selected);
                }
            }
        }

        /// <summary>
        /// event triggered when the share button in the color preset grid is clicked. starts the share dialog.
        /// </summary>
        private void OnShareButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Runs as a task because ShareDialogTask waits on the share dialog's response.
            Simulator.AddObject(new OneShotFunctionTask(ShareDialogTask));
        }

        private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            // Hidden means SetState started a fade-out, so unloading is deferred to a simulator
            // task instead of running inside this object's own event handler.
            if (Visible == false)
            {
                Simulator.AddObject(new OneShotFunctionTask(Unload));
            }
            else
            {
                // After a fade-in, restores the duration that a fast Activate may have set to
                // zero.
                mFadeEffect.Duration = mFadeTime;
            }
        }

        private void OnColorChanged(Color color)
        {
            // Live picker updates pass false; the accepted close in OnDialogClosed sends the final
            // color with true.
            Responder.Instance.CASModel.RequestSetHairColor(BodyTypes.Eyebrows, kBaseIndex, color, false);
        }

        private void OnDialogClosed(bool accept, bool colorChanged, Color color)
        {
            // return if there's no change of color
            if (!colorChanged)
            {
                return;
            }

            ICASModel casModel = Responder.Instance.CASModel;

            if (accept)
            {
                // On accept the final color is sent with true.
                casModel.RequestSetHairColor(BodyTypes.Eyebrows, kBaseIndex, color, true);
            }
            else
            {
                // clear redo operations
                casModel.RequestUndo();
                // On cancel after a change, an undo is requested and the redo list is cleared.
                casModel.RequestClearRedoOperations();
            }
        }

        private void OnColorSaved(Color color)
        {
            // Saves a one-color makeup preset under the Eyebrows subcategory. The grid is rebuilt
            // before the result message, whether or not the save succeeded.
            ColorInfo ci = new ColorInfo();

            ci.Usage = ColorInfo.PreferredUse.Makeup;
            ci.Colors = new Color[] { color };

            ResourceKey colorPresetKey = ci.SaveMakeupPreset(ColorInfo.eUsageSubCategory.Eyebrows);

            PopulateColorPresets(mFilterButton.Selected);
            if (colorPresetKey != ResourceKey.kInvalidResourceKey)
            {
                CASController.Singleton.ErrorMsg(CASErrorCode.SaveSuccess);
            }
            else
            {
                CASController.Singleton.ErrorMsg(CASErrorCode.SaveFailed);
            }
        }

        #region Model Wrapper Methods

        private CASPart GetWornPart(BodyTypes bodyType)
        {
            List<CASPart> parts = Responder.Instance.CASModel.GetWornParts(bodyType);
            // Takes the first worn part; with none it returns the shared placeholder part.
            return (parts.Count > 0) ? parts[0] : mInvalidCASPart;
        }

        #endregion

        #region Util Methods

        /// <summary>
        /// Only presets in the Eyebrows subcategory are shown. With the filter on, only those for
        /// which IsCustomFiltered is true are added; with it off, all are added.
        /// </summary>
        private void PopulateColorPresets(bool filter)
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("HairColorPresetGridItem");

            mColorPresetsGrid.Clear();

            List<ResourceKey> presetList = Responder.Instance.CASModel.GetMakeupColorPresets();

            int numFilteredOut = 0;

            foreach (ResourceKey preset in presetList)
            {
                ColorInfo colorInfo = ColorInfo.FromResourceKey(preset);

                if (colorInfo.UsageSubCategory == ColorInfo.eUsageSubCategory.Eyebrows)
                {
                    SimIFace.CustomContent.ResourceKeyContentCategory resourceKeyContenCategory = UIUtils.GetCustomContentType(preset);

                    if (UIUtils.IsCustomFiltered(resourceKeyContenCategory))
                    {
                        // Counts the presets the filter would keep; this count decides below
                        // whether the filter button stays enabled.
                        numFilteredOut++;
                    }

                    if (!filter || UIUtils.IsCustomFiltered(resourceKeyContenCategory))
                    {
                        AddColorGridItem(mColorPresetsGrid, layoutKey, preset, resourceKeyContenCategory);
                    }
                }
            }

            // If filtering leaves nothing, the filter is turned off and the grid rebuilt once
            // unfiltered. That call cannot recurse again because the button is now unselected.
            if ((mColorPresetsGrid.Count == 0) && (mFilterButton.Selected))
            {
                mFilterButton.Selected = false;
                PopulateColorPresets(false);
                return;
            }

            // Clear drops the selection, so the current color is matched again after rebuilding.
            ReselectCurrentColorPreset();

            mFilterButton.Enabled = (mFilterButton.Selected || (numFilteredOut > 0));

            // The grid needs scroll bars when items exceed the visible cells. For example, 30
            // items in 4 rows by 6 columns (24 cells) gives a height of 628 + 17 = 645.
            bool needsScrollBars = (mColorPresetsGrid.Count > (mColorPresetsGrid.VisibleRows * mColorPresetsGrid.VisibleColumns));
            float scrollBarOffset = 0.0f;

            if (needsScrollBars)
            {
                scrollBarOffset = 17.0f; // firm height of scroll bar
            }

            Rect area = Area;
            area.Height = kPanelHeight + scrollBarOffset;
            Area = area;

            // The new height is pushed to the physical panel so its short-panel layout matches.
            CASPhysical.gSingleton.SetShortPanelHeight(area.Height);
        }

        /// <summary>
        /// Adds the items to the color preset grid.
        /// </summary>
        /// <param name="grid">The target grid.</param>
        /// <param name="layoutKey">The ResourceKey of the layout in the layout system.</param>
        /// <param name="preset">The ResourceKey of the preset.</param>
        private void AddColorGridItem(ItemGrid grid, ResourceKey layoutKey, ResourceKey preset, SimIFace.CustomContent.ResourceKeyContentCategory contentType)
        {
            // load the color preset item layout
            Layout itemLayout = UIManager.LoadLayout(layoutKey);
            // Each item loads its own layout instance; if the export window is missing, nothing is
            // added.
            WindowBase item = itemLayout.GetWindowByExportID(1);

            if (item != null)
            {
                // set color values
                WindowBase itemColor = item.GetChildByID((uint)ControlIDs.ItemThumbnailWindow, true);

                ColorInfo ci = ColorInfo.FromResourceKey(preset);

                // Shows one swatch per preset color up to four and hides the rest. A one-color
                // eyebrow preset shows swatch 0 and hides swatches 1 to 3; colors past the fourth
                // are ignored.
                for (int i = 0; i < kNumHairColors; i++)
                {
                    WindowBase colorWin = itemColor.GetChildByID((uint)ControlIDs.ItemThumbnailColor1 + (uint)i, false);
                    if (i < ci.Colors.Length)
                    {
                        colorWin.Visible = true;
                        colorWin.ShadeColor = ci.Colors[i];
                    }
                    else
                    {
                        colorWin.Visible = false;
                    }
                }

                // update custom icon
                CustomContentIcon customContentIcon = item.GetChildByID((uint)ControlIDs.ItemCustom, true) as CustomContentIcon;
                // The icon shows the item's content category, which is computed by the caller.
                customContentIcon.ContentType = contentType;

                // add item to grid
                grid.AddItem(new ItemGridCellItem(item, preset));
            }
        }

        // find which preset currently matches
        private int FindCurrentColorPresetIndex()
        {
            // Compares the model's eyebrow base color with each preset's base color using
            // IsSimilarTo and returns the first match, or -1. The index counts only ResourceKey
            // tags, and AddColorGridItem adds every item with one, so it matches grid positions.
            Color color = Responder.Instance.CASModel.GetHairColor(BodyTypes.Eyebrows, kBaseIndex);

            Vector3 vColor = CompositorUtil.ColorToVector3(color);

            int index = 0;
            foreach (ItemGridCellItem mItem in mColorPresetsGrid.Items)
            {
                if (mItem.mTag is ResourceKey)
                {
                    ResourceKey preset = (ResourceKey)mItem.mTag;
                    ColorInfo colorInfo = ColorInfo.FromResourceKey(preset);

                    Vector3 vPreset = CompositorUtil.ColorToVector3(colorInfo.Colors[kBaseIndex]);

                    if (vPreset.IsSimilarTo(vColor))
                    {
                        return index;
                    }
                    index++;
                }
            }
            return -1;
        }

        /// <summary>
        /// Select the current preset, or -1 if none found.
        /// Called as a result of undo, redo, and selecting new parts
        /// </summary>
        private void ReselectCurrentColorPreset()
        {
            int index = FindCurrentColorPresetIndex();
            if (Responder.Instance.CASModel.EyebrowsUseHairColor)
            {
                // While eyebrows follow hair color, no color preset is shown as selected even if
                // one matches.
                index = -1; // way of turning off any color preset selection
            }
            mColorPresetsGrid.SelectedItem = index;
            UpdateCustomContentButtons();
        }

        private void UpdateCustomContentButtons()
        {
            bool customColor = false;
            // Share and delete are enabled together, and only when the selected item has a
            // custom-content key.
            if ((mColorPresetsGrid.SelectedItem != -1) && (mColorPresetsGrid.SelectedTag != null))
            {
                ResourceKey preset = (ResourceKey)mColorPresetsGrid.SelectedTag;
                customColor = IsCustomColor(preset);
            }

            // if the index is -1, nothing is selected so disable the buttons
            if (mColorPresetsGrid.SelectedItem == -1)
            {
                mShareButton.Enabled = false;
                mTrashButton.Enabled = false;
            }
            else if (customColor)
            {// else if it's a custom color, enable both buttons
                mShareButton.Enabled = true;
                mTrashButton.Enabled = true;
            }
            else
            {// else if it's not, disable both buttons
                mShareButton.Enabled = false;
                mTrashButton.Enabled = false;
            }
        }

        private bool IsCustomColor(ResourceKey colorPreset)
        {
            return SimIFace.CustomContent.DownloadContent.IsCustomContent(colorPreset);
        }

        /// <summary>
        /// method to handle sharing a color preset on disk.
        /// </summary>
        private void ShareDialogTask()
        {
            // A null response ends the task with nothing done. metadata[0] and metadata[1] are
            // passed to ShareColorInfo, and the selected preset is shared. The share button is
            // enabled only when a custom preset is selected.
            List<string> metadata = CASController.ShareDialogResponse("Eyebrow Color");

            if (metadata != null)
            {
                ColorInfo ci = ColorInfo.FromResourceKey((ResourceKey)mColorPresetsGrid.SelectedTag);

                ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
                string loadText = localizationModel.LocalizeString("Ui/Caption/Global:Sharing", new string[0]);
                ProgressDialog.Show(loadText);

                // The preset's thumbnail is produced before it is shared.
                CASHair.GetHairColorInfoThumbnail(ci);
                if (ci.ShareColorInfo(metadata[0], metadata[1], (ResourceTypes)kColorPresetResourceType))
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
        /// method to handle the custom color selection from CAS Color Picker tool.
        /// </summary>
        private void AdvancedDialogTask()
        {
            // Done stays disabled while the picker is open and is re-enabled whatever the result.
            CASPhysical.gSingleton.DoneButton.Enabled = false;
            Color color = Responder.Instance.CASModel.GetHairColor(BodyTypes.Eyebrows, kBaseIndex);
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            string title = localizationModel.LocalizeString("Ui/Caption/CAS/Physical:EyebrowColor", new string[0]);
            if (CASSingleColorPickerDialog.Show(color, title, true, "dm_swatch_basics_natural"))
            {
                // the color is already set at this point
                UpdateMatchHairColor(false);
            }
            CASPhysical.gSingleton.DoneButton.Enabled = true;
        }

        private void AddPresetGridItem(ItemGrid catalog, ResourceKey layoutKey, CASPartPreset preset, CASPart part, uint idx)
        {
            Layout itemLayout = UIManager.LoadLayout(layoutKey);
            // Each item loads its own layout instance. If the content type is disabled, the method
            // returns and nothing is added.
            WindowBase item = itemLayout.GetWindowByExportID(1);

            if (item != null)
            {
                // status is used for disabling content types like store and custom content
                SimIFace.CustomContent.ResourceKeyContentCategory contentType = UIUtils.GetCustomContentType(part.Key, preset.mPresetId);
                if (UIUtils.IsContentTypeDisabled(contentType))
                {
                    return; //return if content type disabled
                }

                item.TooltipText = CASUtils.PartDataGetName(preset.mPart.Key);
                Window iconWindow = item.GetChildByID((uint)ControlIDs.ItemThumbnailWindow, true) as Window;

                // set thumbnail
                if (iconWindow != null)
                {
                    ImageDrawable imageDrawable = iconWindow.Drawable as ImageDrawable;

                    if (imageDrawable != null)
                    {
                        // A preset ID of uint.MaxValue is passed as -1 in the thumbnail key; other
                        // IDs are cast to int.
                        ThumbnailKey key = new ThumbnailKey(preset.mPart.Key, preset.mPresetId != uint.MaxValue ? (int)preset.mPresetId : -1, (uint)preset.mPart.BodyType, (uint)preset.mPart.AgeGenderSpecies, ThumbnailSize.Medium);
                        imageDrawable.Image = UIManager.GetCASThumbnailImage(key);
                        iconWindow.Visible = true;
                        iconWindow.Invalidate();
                    }
                }
                
                // update custom icon
                CustomContentIcon customContentIcon = item.GetChildByID((uint)ControlIDs.ItemCustom, true) as CustomContentIcon;
                customContentIcon.ContentType = contentType;

                // The preset is stored as the tag, which the click and preset-applied handlers
                // cast back.
                catalog.AddItem(new ItemGridCellItem(item, preset));
            }
        }
        #endregion

        #region ICASUINode Implementation

        public void SetState(Sims3.UI.CAS.CASState state)
        {
            CASPhysicalState physicalState = state.mPhysicalState;
            // On entering, handlers are removed before being added, so repeated calls leave a
            // single subscription each.
            if (physicalState == CASPhysicalState.Eyebrows)
            {
                CASController.Singleton.mCurrUINode = this;
                Responder.Instance.CASModel.UndoSelected -= OnUndo;
                Responder.Instance.CASModel.RedoSelected -= OnRedo;

                Responder.Instance.CASModel.UndoSelected += new UndoRedoSelected(OnUndo);
                Responder.Instance.CASModel.RedoSelected += new UndoRedoSelected(OnRedo);
            }
            else
            {
                Responder.Instance.CASModel.UndoSelected -= OnUndo;
                Responder.Instance.CASModel.RedoSelected -= OnRedo;

                if (mShutdownCallback != null)
                {
                    // Subscribers are notified with the new state before this panel unloads or
                    // hides.
                    mShutdownCallback(state);
                }

                bool activeRelatedState = true;
                switch (state.mPhysicalState)
                {
                    case CASPhysicalState.Hair:
                    case CASPhysicalState.Eyebrows:
                    case CASPhysicalState.Beard:
                    case CASPhysicalState.BodyHair:
                        activeRelatedState = false;
                        break;
                    case CASPhysicalState.Eyes:
                    case CASPhysicalState.Tattoos:
                    default:
                        break;
                }

                // Moving to Hair, Eyebrows, Beard or BodyHair, having no fade, or being already
                // hidden unloads at once. Otherwise hiding starts the fade, and OnFadeFinished
                // unloads when it ends.
                if ((mFadeEffect == null) || (activeRelatedState == false) || (Visible == false))
                {
                    Unload();
                }
                else
                {
                    Visible = false;
                }
            }
        }

        public void Activate(bool fastTransition)
        {
            if (mFadeEffect != null)
            {
                if (fastTransition)
                {
                    // A fast transition fades with zero duration; OnFadeFinished restores
                    // mFadeTime after the fade-in.
                    mFadeEffect.Duration = 0.0f;
                }
                else
                {
                    mFadeEffect.Duration = mFadeTime;
                }
            }
            Visible = true;
        }

        public event UINodeShutdownCallback UINodeShutdown{ 
            // Adding and removing lock on this so concurrent subscribers do not lose updates to
            // the delegate.
            add{ lock(this) mShutdownCallback += value;}
            remove{ lock (this) mShutdownCallback -= value;}
        }
        #endregion
    }
}
