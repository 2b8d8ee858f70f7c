/*
 * Drives the CAS body hair panel: a grid of body hair part presets for the active body region and
 * a grid of hair color presets, both kept in step with the CAS model. Load places the layout and
 * takes exported window 1 as the static singleton; Init then finds the controls, subscribes to the
 * color picker dialog's static events and to model events, and fills both grids. Nav buttons set
 * mActiveBodyHairType, which the part, color and camera requests use, and rebuild the part grid.
 * Clicks mostly send requests to the model, and grid selections are recomputed when the model
 * reports a color change, an applied preset or an undo or redo. Leaving the state either unloads
 * at once or starts a fade whose end schedules Unload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.Controller.CAS;

namespace Sims3.UI.CAS
{
    /// <summary>
    /// Also acts as a CAS UI node: SetState decides whether the panel stays or closes, Activate
    /// sets the fade speed, and UINodeShutdown listeners learn the state being moved to.
    /// </summary>
    public class CASBodyHair : CASUnderwear, ICASUINode
    {
        #region constants
        // Size of the panel for the adjustable pane of color swatches when there
        // are enough custom color presets to need a scrollbar
        private const float kPanelHeight = 628f;

        // Number of hair colors
        private const Int32 kNumHairColors = 4;

        // Color indices
        private const Int32 kBaseIndex = 0;
        /// <summary>
        /// This panel reads only the base and highlight slots: preset colors are taken from the
        /// highlight entry and written to the base slot.
        /// </summary>
        private const Int32 kHighlightIndex = 1;
        private const Int32 kRootIndex = 2;
        private const Int32 kTipIndex = 3;

        // Clip rectangles for text while scrolling to give a smoother transition effect
        private readonly Rect kClipWhileScrolling = new Rect(0f, -1f, 10f, 7f);
        private readonly Rect kClipWhileGrowing = new Rect(0f, 10f, 10f, 20f);
        #endregion

        #region data
        // Keys for all the contols so that they can be obtained with a single
        // GetChildByID function.
        private enum ControlIDs : uint
        {
            /// <summary>
            /// Panel-level IDs, looked up from this window with GetChildByID.
            /// </summary>
            BodyHairPanel = 0x05DBB940,         //the main panel
            BodyHairPresetsGrid = 0x05DBB941,
            BodyHairColorButton = 0x05DBB944,
            BodyHairFilterButton = 0x05DBB945,
            MatchHairColorButton = 0x05DBB946,
            ColorPresetsGrid = 0x05DBB950,
            ShareColorPresetButton = 0x05DBB951,
            DeleteColorPresetButton = 0x05DBB952,

            /// <summary>
            /// Item-level IDs, looked up inside each loaded grid item window rather than the panel.
            /// </summary>
            ItemNameText = 2,
            ItemValueText = 3,
            ItemSlider = 4,
            ItemThumbnailWindow = 0x20,
            ItemTextWindow = 0x21,
            ItemCustom = 0x23,
            /// <summary>
            /// The four swatch IDs must stay consecutive, because AddColorGridItem reaches swatch i
            /// as ItemThumbnailColor1 + i, so i = 2 gives 0x32.
            /// </summary>
            ItemThumbnailColor1 = 0x30,
            ItemThumbnailColor2 = 0x31,
            ItemThumbnailColor3 = 0x32,
            ItemThumbnailColor4 = 0x33,

            /// <summary>
            /// Init walks every value from LegsGroupButton to LowerBackButton (0x092FA030 to
            /// 0x092FA03D, 14 values), so nav buttons must stay inside that range; values with no
            /// control, such as 0x092FA036, come back null and are skipped.
            /// </summary>
            LegsGroupButton = 0x092FA030,
            ArmsGroupButton = 0x092FA031,
            ChestGroupButton = 0x092FA032,
            BackGroupButton = 0x092FA033,

            CalvesButton = 0x092FA034,
            FeetButton = 0x092FA035,

            UpperChestButton = 0x092FA038,
            StomachButton = 0x092FA039,

            UpperBackButton = 0x092FA03B,
            FullBackButton = 0x092FA03C,
            LowerBackButton = 0x092FA03D,

            /// <summary>
            /// Sub-button panels switched by the group buttons; the arms group has none, so all
            /// three are hidden for it.
            /// </summary>
            LegsPanel = 0x092FA060,
            ChestPanel = 0x092FA061,
            BackPanel = 0x092FA062,
        }
        /// <summary>
        /// Region passed to SetBodyHairCamera to pick a camera and a sim rotation; None gives the
        /// full body view.
        /// </summary>
        private enum CameraFocusRegion : short
        {
            None,
            Feet,
            Chest,
            Arms,
            Back,
            Ankle,
        }

        // ui data
        private static Layout sBodyHairLayout;
        /// <summary>
        /// Lists a 'None' entry and then the presets of every visible part for mActiveBodyHairType;
        /// each item's tag is a CASPartPreset.
        /// </summary>
        private ItemGrid mBodyHairPresetsGrid;
        private Button mMatchHairColorButton;
        private CASPartPreset mCurrentColorPreset;
        /// <summary>
        /// Last preset clicked, or matched to the worn part, in the body hair grid.
        /// </summary>
        private CASPartPreset mCurrentBodyHairPreset;
        private Button mFilterButton;
        private Button mTrashButton;
        private Button mShareButton;
        /// <summary>
        /// Color preset grid; each item's tag is the preset's ResourceKey, which the color handlers
        /// cast back.
        /// </summary>
        private ItemGrid mColorPresetsGrid;
        /// <summary>
        /// Filled by Init with every nav button found, keyed by its ID, so OnNavButtonClicked can
        /// select a group's default sub-button.
        /// </summary>
        private Dictionary<ControlIDs, Button> mNavButtons = new Dictionary<ControlIDs, Button>();
        /// <summary>
        /// Body hair slot that all grid, color and camera requests target; Init sets it to upper
        /// chest and only OnNavButtonClicked changes it, setting None for senders it does not
        /// handle.
        /// </summary>
        private BodyTypes mActiveBodyHairType;
        private WindowBase mLegsPanel;
        private WindowBase mChestPanel;
        private WindowBase mBackPanel;
        /// <summary>
        /// First FadeEffect in the panel's effect list, or null when there is none, in which case
        /// SetState closes without a fade.
        /// </summary>
        private FadeEffect mFadeEffect;
        /// <summary>
        /// Fade duration as found in Init, kept so a zero-length fast transition can be undone.
        /// </summary>
        private float mFadeTime;
        /// <summary>
        /// State handed to shutdownCallback by UnloadThis after a fade-out; set by SetState just
        /// before StartOuttro.
        /// </summary>
        private CASState mTargetState;
        /// <summary>
        /// Combined listener list behind the UINodeShutdown event.
        /// </summary>
        private UINodeShutdownCallback shutdownCallback;
        #endregion

        #region singleton code
        /// <summary>
        /// The instance taken by Load; null after Unload, or if exported window 1 is not a
        /// CASBodyHair.
        /// </summary>
        internal static CASBodyHair gSingleton;
        /// <summary>
        /// Loads the layout into the CAS category and takes its exported window 1 as the singleton;
        /// must run before gSingleton is used.
        /// </summary>
        internal static void Load()
        {
            ResourceKey key = ResourceKey.CreateUILayoutKey("CASBodyHair", 0);
            sBodyHairLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.CAS);

            //grab singleton for exposing public functions to CAS..
            gSingleton = sBodyHairLayout.GetWindowByExportID(1) as CASBodyHair;
        }

        /// <summary>
        /// Disposes the singleton first, which unhooks its model and dialog handlers, then shuts
        /// down and disposes the layout; both fields are nulled, so a second call does nothing.
        /// </summary>
        private static void Unload()
        {
            if (gSingleton != null)
            {
                gSingleton.Dispose();
                gSingleton = null;
            }

            if (sBodyHairLayout != null)
            {
                sBodyHairLayout.Shutdown();
                sBodyHairLayout.Dispose();
                sBodyHairLayout = null;
            }
        }
        #endregion

        #region constructors/destructors
        public CASBodyHair(uint winHandle)
            : base(winHandle)
        {
        }
        #endregion

        #region init and destructors
        /// <summary>
        /// Sets up fade settings, control lookups, event subscriptions and nav buttons, then fills
        /// both grids. Dispose removes the dialog and model subscriptions made here.
        /// </summary>
        public override void Init()
        {
            // Only the first FadeEffect is kept; if there is none, mFadeEffect stays null and
            // fades are skipped.
            foreach (EffectBase current in EffectList)
            {
                FadeEffect fadeEffect = (current as FadeEffect);
                if (fadeEffect != null)
                {
                    mFadeEffect = fadeEffect;
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }

            this.FadeTransitionFinished += OnFadeFinished;

            // Both presets start empty, so later reads find an object before anything is picked.
            mCurrentBodyHairPreset = new CASPartPreset();
            mCurrentColorPreset = new CASPartPreset();

            // Matches the chest panel made visible below, whose default sub-button is upper chest.
            mActiveBodyHairType = BodyTypes.BodyHairUpperChest;
            base.Init();
            {
                Button btn = (GetChildByID((uint)ControlIDs.BodyHairColorButton, true) as Button);
                btn.Click += OnBodyHairColorClick;

                mFilterButton = (GetChildByID((uint)ControlIDs.BodyHairFilterButton, true) as Button);
                mFilterButton.Click += OnBodyHairFilterClick;

                mMatchHairColorButton = (GetChildByID((uint)ControlIDs.MatchHairColorButton, true) as Button);
                mMatchHairColorButton.Click += OnMatchHairColorButtonClick;
                // Starts from the model's current setting; undo and redo read it back through
                // OnUndoRedo.
                mMatchHairColorButton.Selected = Responder.Instance.CASModel.BodyHairUseHairColor;

                mColorPresetsGrid = (GetChildByID((uint)ControlIDs.ColorPresetsGrid, true) as ItemGrid);
                mColorPresetsGrid.ItemClicked += OnColorPresetsGridClicked;

                mTrashButton = (GetChildByID((uint)ControlIDs.DeleteColorPresetButton, true) as Button);
                mShareButton = (GetChildByID((uint)ControlIDs.ShareColorPresetButton, true) as Button);
                mShareButton.Click += OnShareButtonClick;
                mTrashButton.Click += OnTrashButtonClick;

                mBodyHairPresetsGrid = (GetChildByID((uint)ControlIDs.BodyHairPresetsGrid, true) as ItemGrid);
                mBodyHairPresetsGrid.ItemClicked += OnBodyHairGridItemClicked;
                // Double clicks use the same handler, which sends no request when the clicked
                // preset is already on the worn part.
                mBodyHairPresetsGrid.ItemDoubleClicked += OnBodyHairGridItemClicked;
                mBodyHairPresetsGrid.ForceCellTooltips = CASController.Singleton.DebugTooltips;

                // PopulateColorPresets below then sets the short panel height from the resized
                // area.
                CASPhysical.gSingleton.SetLongPanel(false);

                // The color grid is filled once here with the filter button's initial state; the
                // filter, trash and save handlers refill it.
                PopulateColorPresets(mFilterButton.Selected);

                // These are static events, so Dispose must remove the same handlers or the dialog
                // would keep calling this instance.
                CASSingleColorPickerDialog.OnColorChanged += new CASSingleColorPickerDialog.ColorChanged(this.OnColorChanged);
                CASSingleColorPickerDialog.OnDialogClosed += new CASSingleColorPickerDialog.DialogClosed(this.OnDialogClosed);
                CASSingleColorPickerDialog.OnColorSaved += new CASSingleColorPickerDialog.ColorSaved(this.OnColorSaved);

                ICASModel model = Responder.Instance.CASModel;
                // Model notifications used to recompute grid selections after a color or preset
                // change reaches the model.
                model.OnSetHairColor += new SetHairColorDelegate(OnSetHairColor);
                model.OnPresetAppliedToPart += new PresetAppliedToPart(OnPresetAppliedToPart);

                ISimDescription simDescription = Responder.Instance.CASModel.CurrentSimDescription;

                {
                    // IDs in the range with no child window come back null and are skipped by the
                    // null check.
                    for (ControlIDs ctrl = ControlIDs.LegsGroupButton; ctrl <= ControlIDs.LowerBackButton; ctrl++)
                    {
                        Button winBtnId = (GetChildByID((uint)ctrl, true) as Button);
                        if (winBtnId != null)
                        {
                            mNavButtons.Add(ctrl, winBtnId);
                            winBtnId.Click += OnNavButtonClicked;
                        }
                    }

                    // Set up initial visibility of nav panels
                    mLegsPanel = GetChildByID((uint)ControlIDs.LegsPanel, true);
                    mChestPanel = GetChildByID((uint)ControlIDs.ChestPanel, true);
                    mBackPanel = GetChildByID((uint)ControlIDs.BackPanel, true);
                    // Chest panel starts visible to match the upper chest type set above.
                    mLegsPanel.Visible = false;
                    mChestPanel.Visible = true;
                    mBackPanel.Visible = false;

                    // Set up initial nav focus
                    SetBodyHairCamera(CameraFocusRegion.None);
                    // PopulateBodyHairGrid sets the camera again, so the chest view replaces the
                    // full body view set just before, and the grid is built for upper chest.
                    PopulateBodyHairGrid(CameraFocusRegion.Chest);
                }
            }
        }

        /// <summary>
        /// Removing freshly built delegates works because delegate equality compares target and
        /// method.
        /// </summary>
        public override void Dispose()
        {
            ICASModel model = Responder.Instance.CASModel;
            model.OnSetHairColor -= new SetHairColorDelegate(OnSetHairColor);
            model.OnPresetAppliedToPart -= new PresetAppliedToPart(OnPresetAppliedToPart);

            CASSingleColorPickerDialog.OnColorChanged -= new CASSingleColorPickerDialog.ColorChanged(this.OnColorChanged);
            CASSingleColorPickerDialog.OnDialogClosed -= new CASSingleColorPickerDialog.DialogClosed(this.OnDialogClosed);
            CASSingleColorPickerDialog.OnColorSaved -= new CASSingleColorPickerDialog.ColorSaved(this.OnColorSaved);

            // Cancels any sim rotation in progress, such as one requested by SetBodyHairCamera.
            CASPuck.CancelSimRotation();

            base.Dispose();
        }
        #endregion

        #region event handlers
        #region private stuff
        // Grid stuff
        private CASPart mInvalidCASPart = default(CASPart);
        private string[] kMaterialVariableNames = new[] { "Pattern A", "Pattern B", "Pattern C", "Pattern D" };
        /// <summary>
        /// Rebuilds the body hair grid for mActiveBodyHairType and selects the worn item. Item 0 is
        /// a 'None' entry whose part is mInvalidCASPart, the default CASPart used throughout as the
        /// 'nothing worn' sentinel, so the counter for real presets starts at 1.
        /// </summary>
        private void PopulateBodyHairGrid(CameraFocusRegion region)
        {
            // The camera moves first, so it changes even when the part list is empty.
            SetBodyHairCamera(region);
            mBodyHairPresetsGrid.Clear();

            string activeHair = string.Empty;
            // With no active type there is no worn preset string to match, so only part keys can
            // select an item.
            if (mActiveBodyHairType != BodyTypes.None)
            {
                // Get currently equipped part if any since we need to display a highlight for it.
                List<CASPart> equippedParts = Responder.Instance.CASModel.GetWornParts(mActiveBodyHairType);
                if (equippedParts != null && equippedParts.Count > 0)
                {
                    // Preset string of the first worn part, used to match presets by content as
                    // well as by part key.
                    activeHair = Responder.Instance.CASModel.GetDesignPreset(equippedParts[0]);
                }
            }

            // Grid index of the 'current' preset
            int index = 1;
            bool gridIndexMatched = false;

            ResourceKey presetLayout = ResourceKey.CreateUILayoutKey("GenericCasItem", 0);
            // 'None' entry, added first so that index 0 means nothing worn.
            AddPresetGridItem(mBodyHairPresetsGrid, presetLayout, new CASPartPreset(), mInvalidCASPart, 0);

            // mInvalidCASPart when nothing is worn, so the key comparisons below fail for every
            // real part.
            CASPart activePart = GetWornPart(mActiveBodyHairType);
            ArrayList partList = Responder.Instance.CASModel.GetVisibleCASParts(mActiveBodyHairType);
            foreach (CASPart part in partList)
            {
                // Marking it as the affected part to acquire texture/material information later
                ObjectDesigner.SetCASPart(part.Key);

                CASPartPreset casPartPreset = null;
                // Each authored preset of a part gets its own item, with presetIndex + 1 passed as
                // the item index.
                uint numPresets = CASUtils.PartDataNumPresets(part.Key);
                for (uint presetIndex = 0; presetIndex < numPresets; presetIndex++)
                {
                    casPartPreset = new CASPartPreset(part, CASUtils.PartDataGetPresetId(part.Key, presetIndex),
                        CASUtils.PartDataGetPreset(part.Key, presetIndex));
                    AddPresetGridItem(mBodyHairPresetsGrid, presetLayout, casPartPreset, part, presetIndex + 1);
                    // Every preset of the worn part matches by key and later matches overwrite
                    // earlier ones, so the last preset of that part ends up selected. Example: if
                    // part A, with presets 0 and 1, is worn, items 1 and 2 both match and item 2
                    // stays selected.
                    if ((activePart.Key == part.Key) || (activeHair == casPartPreset.mPresetString))
                    {
                        mCurrentBodyHairPreset = casPartPreset;
                        mBodyHairPresetsGrid.SelectedItem = index;
                        gridIndexMatched = true;
                    }

                    index++;
                }

                // some parts have no presets, so let's create one to show them off
                if (numPresets == 0)
                {
                    // A part without authored presets gets one item built from the model's design
                    // preset for it; invalid ones are left out and do not advance the index.
                    casPartPreset = new CASPartPreset(part, Responder.Instance.CASModel.GetDesignPreset(part));

                    if (casPartPreset.Valid)
                    {
                        AddPresetGridItem(mBodyHairPresetsGrid, presetLayout, casPartPreset, part, 0);
                        if (activePart.Key == part.Key)
                        {
                            mCurrentBodyHairPreset = casPartPreset;
                            mBodyHairPresetsGrid.SelectedItem = index;
                            gridIndexMatched = true;
                        }

                        index++;
                    }
                }
            }

            // If we didn't find the part index, set it to be the 'none' preset
            if (!gridIndexMatched)
            {
                // Nothing matched, so the 'None' entry at 0 is selected.
                mBodyHairPresetsGrid.SelectedItem = 0;
            }
        }

        /// <summary>
        /// Sets only the button state; the model's use-hair-color setting is not changed here.
        /// </summary>
        private void UpdateMatchHairColor(bool enable)
        {
            mMatchHairColorButton.Selected = enable;
        }
        #endregion

        #region body hair stuff

        /// <summary>
        /// Turns a grid click into model requests: the 'None' entry removes every worn part of the
        /// active type, another part is added, and a new preset on the worn part is committed. This
        /// handler does not change the grid selection itself.
        /// </summary>
        private void OnBodyHairGridItemClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            // AddPresetGridItem tags every item with a CASPartPreset, so the cast holds for items
            // from this grid.
            CASPartPreset partPreset = (itemClicked.mTag as CASPartPreset);

            // 'None' preset for the part we're currently working on
            if (partPreset.mPart.Key == mInvalidCASPart.Key)
            {
                // Remove everything we're wearing
                List<CASPart> partsToRemove = Responder.Instance.CASModel.GetWornParts(mActiveBodyHairType);
                foreach (CASPart part in partsToRemove)
                {
                    // Each worn part is removed with its own request.
                    Responder.Instance.CASModel.RequestRemoveCASPart(part);
                }
            }
            else
            {
                mCurrentBodyHairPreset = partPreset;

                CASPart activePart = GetWornPart(mActiveBodyHairType);
                // For the worn part only a different preset is committed, so clicking the current
                // item again does not add a duplicate operation to the undo history.
                if (partPreset.mPart.Key != activePart.Key)
                {
                    // Adding a different part sends only the part; the clicked preset string is
                    // not sent in this branch.
                    Responder.Instance.CASModel.RequestAddCASPart(partPreset.mPart, false);
                }
                else if (partPreset.mPresetString != Responder.Instance.CASModel.GetDesignPreset(activePart))
                {
                    Responder.Instance.CASModel.RequestCommitPresetToPart(partPreset.mPart, partPreset.mPresetString);
                }
            }

            Audio.StartSound("ui_tertiary_button");
        }

        private void OnBodyHairColorClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            // The color dialog runs in AdvancedDialogTask on a simulator task instead of inside
            // this click handler.
            Simulator.AddObject(new OneShotFunctionTask(AdvancedDialogTask));
        }

        private void OnBodyHairFilterClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            bool filter = mFilterButton.Selected;
            // Refills the color grid using the filter button's current state.
            PopulateColorPresets(filter);
        }

        private void OnMatchHairColorButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            ICASModel casModel = Responder.Instance.CASModel;
            bool enable = args.ButtonSelected;
            // Only a request; the button is set from the model again on undo or redo.
            casModel.RequestBodyHairUseHairColor(enable);
        }

        /// <summary>
        /// Model OnSetHairColor handler; for any of the eight body hair types, the color grid
        /// selection is recomputed from the model's current color.
        /// </summary>
        public void OnSetHairColor(BodyTypes bodyType)
        {
            switch (bodyType)
            {
                case BodyTypes.BodyHairUpperChest:
                case BodyTypes.BodyHairStomach:
                case BodyTypes.BodyHairLowerBack:
                case BodyTypes.BodyHairUpperBack:
                case BodyTypes.BodyHairFullBack:
                case BodyTypes.BodyHairForearm:
                case BodyTypes.BodyHairLeg:
                case BodyTypes.BodyHairAnkle:
                    ReselectCurrentColorPreset();
                    break;
            }
        }

        /// <summary>
        /// Subscribed only while the state is BodyHair; see SetState.
        /// </summary>
        private void OnUndo()
        {
            OnUndoRedo();
        }

        private void OnRedo()
        {
            OnUndoRedo();
        }

        /// <summary>
        /// Undo or redo can change both the use-hair-color flag and the color, so both the button
        /// and the color selection are read back from the model.
        /// </summary>
        private void OnUndoRedo()
        {
            UpdatedUseHairColor(Responder.Instance.CASModel.BodyHairUseHairColor);
            ReselectCurrentColorPreset();
        }

        /// <summary>
        /// Selects the grid item for a preset the model reports as applied to a body hair part.
        /// </summary>
        private void OnPresetAppliedToPart(CASPart part, string preset)
        {
            switch (part.BodyType)
            {
                case BodyTypes.BodyHairUpperChest:
                case BodyTypes.BodyHairStomach:
                case BodyTypes.BodyHairLowerBack:
                case BodyTypes.BodyHairUpperBack:
                case BodyTypes.BodyHairFullBack:
                case BodyTypes.BodyHairForearm:
                case BodyTypes.BodyHairLeg:
                case BodyTypes.BodyHairAnkle:

                    // Worn part for the reported type, which need not be mActiveBodyHairType;
                    // matches are sought in the grid as it stands.
                    CASPart casPart = GetWornPart(part.BodyType);

                    int index = 0;

                    foreach (ItemGridCellItem item in mBodyHairPresetsGrid.Items)
                    {
                        CASPartPreset casPartPreset = (CASPartPreset)item.mTag;
                        ResourceKey partKey = casPartPreset.mPart.Key;

                        // The 'None' entry is skipped. The first item whose part is worn, or whose
                        // preset string equals the applied one, is selected, and if none matches,
                        // the selection stays as it was. Index counts every item, so with None, A0
                        // and A1 and part A worn, index 1 is chosen.
                        if (partKey != mInvalidCASPart.Key && (casPart.Key == partKey || preset == casPartPreset.mPresetString))
                        {
                            mBodyHairPresetsGrid.SelectedItem = index;
                            mCurrentBodyHairPreset = casPartPreset;
                            break;
                        }

                        index++;
                    }

                    break;
            }
        }
        #endregion

        #region ColorPresets
        /// <summary>
        /// Unlike UpdateMatchHairColor, also invalidates the button so it redraws at once.
        /// </summary>
        private void UpdatedUseHairColor(bool enable)
        {
            mMatchHairColorButton.Selected = enable;
            mMatchHairColorButton.Invalidate();
        }

        /// <summary>
        /// Applies a clicked color preset to the active body hair type; a click with no cell window
        /// only plays the sound.
        /// </summary>
        private void OnColorPresetsGridClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            if (itemClicked.mWin != null)
            {
                // Picking a preset turns the match-hair-color button off, on the button only.
                if (mMatchHairColorButton.Selected)
                {
                    UpdatedUseHairColor(false);
                }

                ResourceKey preset = (ResourceKey)itemClicked.mTag;
                if (preset != ResourceKey.kInvalidResourceKey)
                {
                    ColorInfo colorInfo = ColorInfo.FromResourceKey(preset);
                    // The preset's highlight entry becomes the body hair base color;
                    // FindCurrentColorPresetIndex matches on the same entry, so the clicked preset
                    // is found again when the model reports the change.
                    Color color = colorInfo.Colors[kHighlightIndex];

                    Responder.Instance.CASModel.RequestSetHairColor(mActiveBodyHairType, kBaseIndex, color, true);
                }

                //update buttons
                UpdateCustomContentButtons();
            }

            Audio.StartSound("ui_tertiary_button");
        }

        // For removing custom color presets
        private void OnTrashButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Only a selected user preset is deleted; UpdateCustomContentButtons already disables
            // the trash button for built-in presets.
            if (mColorPresetsGrid.SelectedItem != -1)
            {
                ResourceKey curPreset = (ResourceKey)mColorPresetsGrid.SelectedTag;
                bool isCustom = IsCustomColor(curPreset);

                if (isCustom)
                {
                    Audio.StartSound("ui_style_delete");

                    // The rebuilt grid recomputes the selection and the share and trash button
                    // states.
                    ColorInfo.DeletePreset(curPreset);

                    //update buttons!
                    PopulateColorPresets(mFilterButton.Selected);
                }
            }
        }
        private void OnShareButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The share dialog runs on a simulator task, like the color dialog.
            Simulator.AddObject(new OneShotFunctionTask(ShareDialogTask));
        }

        private void ShareDialogTask()
        {
            // A null result ends the task without sharing; otherwise its first two entries are
            // passed to ShareColorInfo.
            List<string> strResult = CASController.ShareDialogResponse("Body Hair Color");
            if (strResult != null)
            {
                // Shares whichever color preset is selected when the dialog returns; the share
                // button is enabled only for a selected user preset.
                ColorInfo selectedColorInfo = ColorInfo.FromResourceKey((ResourceKey)mColorPresetsGrid.SelectedTag);

                ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Sharing", new object[0]));

                // Try to capture a thumbnail of our color)
                CASHair.GetHairColorInfoThumbnail(selectedColorInfo);

                // The progress dialog is closed on both paths before the result message is shown.
                if (selectedColorInfo.ShareColorInfo(strResult[0], strResult[1], ResourceTypes.CasModel))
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
        #endregion

        // Event handler for window fade ending
        private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            // After a fade-out the panel is hidden and is unloaded on a separate simulator task;
            // after a fade-in, the saved duration is restored in case Activate set it to zero.
            if (!this.Visible)
            {
                Simulator.AddObject(new OneShotFunctionTask(Unload));
            }
            else
            {
                mFadeEffect.Duration = mFadeTime;
            }
        }

        /// <summary>
        /// Reports the state recorded by SetState before the fade-out to every UINodeShutdown
        /// listener.
        /// </summary>
        protected override void UnloadThis()
        {
            if (shutdownCallback != null)
            {
                shutdownCallback(mTargetState);
            }
        }

        /// <summary>
        /// Live color from the picker, sent with a final false; the accepted color in
        /// OnDialogClosed is sent with true, as preset clicks are.
        /// </summary>
        private void OnColorChanged(Color color)
        {
            Responder.Instance.CASModel.RequestSetHairColor(mActiveBodyHairType, kBaseIndex, color, false);
        }

        /// <summary>
        /// Nothing happens unless the color changed. Accepting sends the final color; cancelling
        /// requests one undo and then clears the redo operations, so the discarded color cannot be
        /// redone.
        /// </summary>
        private void OnDialogClosed(bool accept, bool colorChanged, Color color)
        {
            if (colorChanged)
            {
                ICASModel casModel = Responder.Instance.CASModel;
                if (accept)
                {
                    casModel.RequestSetHairColor(mActiveBodyHairType, kBaseIndex, color, true);

                }
                else
                {
                    casModel.RequestUndo();

                    casModel.RequestClearRedoOperations();
                }
            }
        }

        /// <summary>
        /// Saves the picked color as a new user preset only when no existing preset already matches
        /// the current body hair color; otherwise nothing is saved and no message is shown.
        /// </summary>
        private void OnColorSaved(Color color)
        {
            int index = FindCurrentColorPresetIndex();

            if (index == -1)
            {
                ColorInfo customColorInfo = new ColorInfo();
                customColorInfo.Usage = ColorInfo.PreferredUse.Other;

                // All four hair slots take the same color, followed by four default colors.
                customColorInfo.Colors = new Color[]
                {
                    color, color, color, color,
                    default(Color), default(Color), default(Color), default(Color) 
                };

                // Encode the preset data in a key...
                ResourceKey newPreset = customColorInfo.SaveHairPreset();

                // The grid is refilled before the result message, so a saved preset appears and
                // can be selected by ReselectCurrentColorPreset.
                PopulateColorPresets(mFilterButton.Selected);

                if (newPreset != ResourceKey.kInvalidResourceKey)
                {
                    CASController.Singleton.ErrorMsg(CASErrorCode.SaveSuccess);
                }
                else
                {
                    CASController.Singleton.ErrorMsg(CASErrorCode.SaveFailed);
                }
            }
        }

        /// <summary>
        /// Maps the clicked nav button to a body hair type and camera region, then rebuilds the
        /// grid. Group buttons also switch the visible sub-panel and select their default
        /// sub-button; sub-buttons change only the type and region.
        /// </summary>
        private void OnNavButtonClicked(WindowBase sender, UIButtonClickEventArgs args)
        {
            // Defaults for a sender ID not handled below: no body hair type and the full body
            // camera.
            mActiveBodyHairType = BodyTypes.None;
            CameraFocusRegion focusRegion = CameraFocusRegion.None;

            ControlIDs controlId = (ControlIDs)sender.ID;
            switch (controlId)
            {
                case ControlIDs.ChestGroupButton:
                    mLegsPanel.Visible = false;
                    mChestPanel.Visible = true;
                    mBackPanel.Visible = false;

                    mActiveBodyHairType = BodyTypes.BodyHairUpperChest;
                    focusRegion = CameraFocusRegion.Chest;

                    // Select initial button
                    mNavButtons[ControlIDs.UpperChestButton].Selected = true;
                    break;

                case ControlIDs.UpperChestButton:
                    mActiveBodyHairType = BodyTypes.BodyHairUpperChest;
                    focusRegion = CameraFocusRegion.Chest;
                    break;

                case ControlIDs.StomachButton:
                    mActiveBodyHairType = BodyTypes.BodyHairStomach;
                    focusRegion = CameraFocusRegion.Chest;
                    break;

                // Arms have no sub-buttons, so all sub-panels are hidden and forearm is the only
                // type.
                case ControlIDs.ArmsGroupButton:
                    mLegsPanel.Visible = false;
                    mChestPanel.Visible = false;
                    mBackPanel.Visible = false;

                    mActiveBodyHairType = BodyTypes.BodyHairForearm;
                    focusRegion = CameraFocusRegion.Arms;

                    break;

                case ControlIDs.BackGroupButton:
                    mLegsPanel.Visible = false;
                    mChestPanel.Visible = false;
                    mBackPanel.Visible = true;

                    mActiveBodyHairType = BodyTypes.BodyHairUpperBack;
                    focusRegion = CameraFocusRegion.Back;

                    // Select initial button
                    mNavButtons[ControlIDs.UpperBackButton].Selected = true;
                    break;

                case ControlIDs.LowerBackButton:
                    mActiveBodyHairType = BodyTypes.BodyHairLowerBack;
                    focusRegion = CameraFocusRegion.Back;
                    break;

                case ControlIDs.UpperBackButton:
                    mActiveBodyHairType = BodyTypes.BodyHairUpperBack;
                    focusRegion = CameraFocusRegion.Back;
                    break;

                case ControlIDs.FullBackButton:
                    mActiveBodyHairType = BodyTypes.BodyHairFullBack;
                    focusRegion = CameraFocusRegion.Back;
                    break;

                case ControlIDs.LegsGroupButton:
                    mLegsPanel.Visible = true;
                    mChestPanel.Visible = false;
                    mBackPanel.Visible = false;

                    mActiveBodyHairType = BodyTypes.BodyHairLeg;
                    // Legs use the feet camera; only the feet button uses the ankle camera.
                    focusRegion = CameraFocusRegion.Feet;

                    // Select initial button
                    mNavButtons[ControlIDs.CalvesButton].Selected = true;
                    break;

                case ControlIDs.CalvesButton:
                    mActiveBodyHairType = BodyTypes.BodyHairLeg;
                    focusRegion = CameraFocusRegion.Feet;
                    break;

                case ControlIDs.FeetButton:
                    mActiveBodyHairType = BodyTypes.BodyHairAnkle;
                    focusRegion = CameraFocusRegion.Ankle;
                    break;
            }
            // Runs on every click, including a click on the button that is already active.
            PopulateBodyHairGrid(focusRegion);
        }

        /// <summary>
        /// Chooses the camera for a region and asks CASPuck to turn the sim; angles are in radians,
        /// so π is a half turn for the back and -π/2 a quarter turn for the arms.
        /// </summary>
        private void SetBodyHairCamera(CameraFocusRegion region)
        {
            switch (region)
            {
                case CameraFocusRegion.Ankle:
                    CASController.Singleton.SetAnkleCam(true);
                    CASPuck.TryRotateSimTowards(0);
                    break;

                case CameraFocusRegion.Feet:
                    CASController.Singleton.SetFeetCam(true);
                    CASPuck.TryRotateSimTowards(0);
                    break;

                case CameraFocusRegion.Chest:
                    CASController.Singleton.SetTopCam(true);
                    CASPuck.TryRotateSimTowards(0);
                    break;

                case CameraFocusRegion.Back:
                    CASController.Singleton.SetTopCam(true);
                    CASPuck.TryRotateSimTowards((float)Math.PI);
                    break;

                case CameraFocusRegion.Arms:
                    CASController.Singleton.SetHandCam(true);
                    CASPuck.TryRotateSimTowards((float)Math.PI * -0.5f);
                    break;

                case CameraFocusRegion.None:
                    CASController.Singleton.SetFullbodyCam(true);
                    CASPuck.TryRotateSimTowards(0f);
                    break;
            }
        }

        // Returns the first part worn for a given body type.  If no parts
        // are currently being worn, returns an invalid part.
        private CASPart GetWornPart(BodyTypes bodyType)
        {
            List<CASPart> wornParts = Responder.Instance.CASModel.GetWornParts(bodyType);
            if (wornParts.Count > 0)
            {
                return wornParts[0];
            }

            // Callers compare keys against mInvalidCASPart.Key to detect this case.
            return mInvalidCASPart;
        }
        #endregion

        #region private functions
        #region ColorPreset Grid
        /// <summary>
        /// Rebuilds the color grid from the model's hair color presets. With filter set, only
        /// presets that UIUtils.IsCustomFiltered accepts are listed; without it, all are.
        /// Afterwards it reselects the current color, sets whether the filter button can be used
        /// and resizes the panel.
        /// </summary>
        private void PopulateColorPresets(bool filter)
        {
            ResourceKey presetLayout = ResourceKey.CreateUILayoutKey("HairColorPresetGridItem", 0);

            mColorPresetsGrid.Clear();

            List<object> presetCustomColors = Responder.Instance.CASModel.GetHairColorPresets();

            int numLocked = 0;
            foreach (object obj in presetCustomColors)
            {
                ResourceKey preset = (ResourceKey)obj;
                ResourceKeyContentCategory contentType = UIUtils.GetCustomContentType(preset);

                // Count hidden boxes
                if (UIUtils.IsCustomFiltered(contentType))
                {
                    // Counted whether or not filtering is on; the count decides below whether the
                    // filter button is enabled.
                    numLocked++;
                }

                if (!filter || UIUtils.IsCustomFiltered(contentType))
                {
                    AddColorGridItem(mColorPresetsGrid, presetLayout, preset, contentType);
                }
            }

            // If our current color is in a locked CCP and this is the only one that was locked
            // we need to turn off the filter so we can see anything
            if (mColorPresetsGrid.Count == 0 && mFilterButton.Selected)
            {
                // The filter is on but nothing passed it, so the filter is switched off and the
                // grid refilled unfiltered. The nested call has filter false and the button off,
                // so it cannot recurse again.
                mFilterButton.Selected = false;
                PopulateColorPresets(false);
                return;
            }

            // Runs after the grid is final, so the selected index refers to the items just added.
            ReselectCurrentColorPreset();

            // Enable the filter if there are no custom color presets
            // or are showing only custom color presets
            mFilterButton.Enabled = (mFilterButton.Selected || numLocked > 0);

            // We are growing the isSelected panel downward to allow for scrolling, so
            // we need to increase the height and move the bottom down, if required, while
            // keeping the top in the same place.
            bool verticalScrollbarEnabled = (mColorPresetsGrid.Count > (mColorPresetsGrid.VisibleRows * mColorPresetsGrid.VisibleColumns));

            // The panel grows when there are more presets than visible cells. Example: with 4
            // visible rows and 5 columns, 20 presets keep the height at 628, while 21 set it to
            // 628 + 17 = 645.
            float heightExtension = 0f;
            if (verticalScrollbarEnabled)
            {
                heightExtension = 17;
            }
            Rect area = Area;
            area.Height = (kPanelHeight + heightExtension);
            Area = area;
            // Set the member so the masks are set correctly when deactivated
            CASPhysical.gSingleton.SetShortPanelHeight(area.Height);
        }

        /// <summary>
        /// Loads one swatch item for a preset. Up to kNumHairColors swatches are shaded from the
        /// preset's colors, and the item is tagged with the preset key. No item is added if the
        /// layout or its window 1 is missing.
        /// </summary>
        private void AddColorGridItem(ItemGrid grid, ResourceKey layoutKey, ResourceKey preset, ResourceKeyContentCategory contentType)
        {
            Layout thumbnailLayout = UIManager.LoadLayout(layoutKey);

            if (thumbnailLayout != null)
            {
                WindowBase window = thumbnailLayout.GetWindowByExportID(1);
                if (window != null)
                {
                    WindowBase swatch = window.GetChildByID((uint)ControlIDs.ItemThumbnailWindow, true);

                    ColorInfo colorInfo = ColorInfo.FromResourceKey(preset);

                    for (int i = 0; i < kNumHairColors; i++)
                    {
                        WindowBase idx = swatch.GetChildByID((uint)(ControlIDs.ItemThumbnailColor1 + (uint)i), false);
                        // Example: a preset with two colors shows swatches 0 and 1 and hides 2 and
                        // 3.
                        if (i < colorInfo.Colors.Length)
                        {
                            idx.Visible = true;
                            idx.ShadeColor = colorInfo.Colors[i];
                        }
                        else
                        {
                            idx.Visible = false;
                        }
                    }

                    // Add an icon on the thumbnail if the current preset represents downloaded or downloaded based content.
                    CustomContentIcon customContentIcon = (window.GetChildByID((uint)ControlIDs.ItemCustom, true) as CustomContentIcon);
                    customContentIcon.ContentType = contentType;

                    grid.AddItem(new ItemGridCellItem(window, preset));
                }
            }

        }

        /// <summary>
        /// Returns the grid index of the first preset whose highlight color is similar to the
        /// active body hair's color in slot 0, or -1 when none is. Colors are compared as vectors
        /// with IsSimilarTo, not exactly.
        /// </summary>
        private int FindCurrentColorPresetIndex()
        {
            Color colorUsed = Responder.Instance.CASModel.GetHairColor(mActiveBodyHairType, 0);
            Vector3 v3 = CompositorUtil.ColorToVector3(colorUsed);

            int index = 0;
            foreach (ItemGridCellItem item in mColorPresetsGrid.Items)
            {
                // Items without a key tag are skipped and not counted, so the index equals the
                // grid position while every item carries a key tag, as AddColorGridItem gives
                // them.
                if (!(item.mTag is ResourceKey))
                {
                    continue;
                }

                ResourceKey key = (ResourceKey)item.mTag;
                ColorInfo presetColorInfo = ColorInfo.FromResourceKey(key);

                if (CompositorUtil.ColorToVector3(presetColorInfo.Colors[kHighlightIndex]).IsSimilarTo(v3))
                {
                    return index;
                }
                index++;
            }

            return -1;
        }

        /// <summary>
        /// Brings the color grid selection in line with the model, then updates the share and trash
        /// buttons.
        /// </summary>
        private void ReselectCurrentColorPreset()
        {
            int index = FindCurrentColorPresetIndex();

            // No color preset is selected while body hair follows the hair color
            if (Responder.Instance.CASModel.BodyHairUseHairColor)
            {
                index = -1;
            }

            mColorPresetsGrid.SelectedItem = index;

            UpdateCustomContentButtons();
        }

        /// <summary>
        /// Share and trash are enabled only when a selected preset is a user preset; with no
        /// selection or a built-in preset, both are off.
        /// </summary>
        private void UpdateCustomContentButtons()
        {
            bool isCustom = false;

            // check if custom hair
            if (mColorPresetsGrid.SelectedItem != -1 && mColorPresetsGrid.SelectedTag != null)
            {
                ResourceKey preset = (ResourceKey)mColorPresetsGrid.SelectedTag;

                // Disable if not custom
                isCustom = IsCustomColor(preset);
            }

            if (mColorPresetsGrid.SelectedItem == -1)
            {
                // default mode
                mShareButton.Enabled = false;
                mTrashButton.Enabled = false;
            }
            else if (isCustom)
            {
                // custom mode
                mShareButton.Enabled = true;
                mTrashButton.Enabled = true;
            }
            else
            {
                // default mode
                mShareButton.Enabled = false;
                mTrashButton.Enabled = false;
            }
        }
        #endregion
        /// <summary>
        /// User presets are the ones the share and trash buttons act on.
        /// </summary>
        private bool IsCustomColor(ResourceKey colorPreset)
        {
            return ObjectDesigner.IsUserColorInfoPreset(colorPreset);
        }

        /// <summary>
        /// Shows the single color picker for the active body hair, starting from its current base
        /// color; live changes, closing and saving arrive through the dialog handlers. The Done
        /// button is disabled before Show and enabled again after it returns.
        /// </summary>
        private void AdvancedDialogTask()
        {
            CASPhysical.gSingleton.DoneButton.Enabled = false;

            Color previousColor = Responder.Instance.CASModel.GetHairColor(mActiveBodyHairType, kBaseIndex);
            string title = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Physical:BodyHairColor", new object[0]);
            if (CASSingleColorPickerDialog.Show(previousColor, title, true, "dm_swatch_basics_natural"))
            {
                // Custom single color dialog sets color for body hair, not overlay, so we need to reset
                // our hair overlays to not mapped
                UpdateMatchHairColor(false);
            }

            CASPhysical.gSingleton.DoneButton.Enabled = true;
        }

        /// <summary>
        /// Loads one grid item for a body hair preset and tags it with the preset. Items whose
        /// content type is disabled are left out, as are items whose layout or window 1 is missing.
        /// </summary>
        private void AddPresetGridItem(ItemGrid catalog, ResourceKey layoutKey, CASPartPreset preset, CASPart part, uint idx)
        {
            Layout thumbnailLayout = UIManager.LoadLayout(layoutKey);

            if (thumbnailLayout != null)
            {
                WindowBase window = thumbnailLayout.GetWindowByExportID(1);
                if (window != null)
                {
                    ResourceKeyContentCategory contentType = UIUtils.GetCustomContentType(part.Key, preset.mPresetId);
                    if (UIUtils.IsContentTypeDisabled(contentType))
                    {
                        return;
                    }

                    // Tooltip is the name of the preset's part.
                    window.TooltipText = CASUtils.PartDataGetName(preset.mPart.Key);

                    // Get the thumbnail overlay
                    Window overlay = window.GetChildByID((uint)ControlIDs.ItemThumbnailWindow, true) as Window;
                    if (overlay != null)
                    {
                        ImageDrawable drw = (overlay.Drawable as ImageDrawable);
                        if (drw != null)
                        {
                            // Set image
                            if (part.Key != mInvalidCASPart.Key)
                            {
                                // Set icon
                                ThumbnailKey key = new ThumbnailKey(preset.mPart.Key,
                                    (preset.mPresetId != uint.MaxValue) ? (Int32)preset.mPresetId : -1,
                                    (uint)preset.mPart.BodyType,
                                                                        (uint)preset.mPart.AgeGenderSpecies,
                                    ThumbnailSize.Medium);

                                // The key built above passes a preset id of uint.MaxValue as -1.
                                // Only real parts get a thumbnail, so the 'None' entry gets no
                                // image from here.
                                drw.Image = UIManager.GetCASThumbnailImage(key);

                                overlay.Visible = true;
                            }
                            overlay.Invalidate();
                        }
                    }

                    // Marks the content type on the item the same way the color swatches do.
                    CustomContentIcon customContentIcon = (window.GetChildByID((uint)ControlIDs.ItemCustom, true) as CustomContentIcon);
                    customContentIcon.ContentType = contentType;

                    catalog.AddItem(new ItemGridCellItem(window, preset));
                }
            }
        }
        #endregion

        #region ICASUINode Members
        /// <summary>
        /// Entering BodyHair makes this the controller's current node and hooks undo and redo;
        /// removing the handlers first keeps a single subscription when the state is set again. Any
        /// other state unhooks them and closes the panel.
        /// </summary>
        public void SetState(CASState state)
        {
            if (state.mPhysicalState == CASPhysicalState.BodyHair)
            {
                CASController.Singleton.mCurrUINode = this;
                Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(OnUndo);
                Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(OnRedo);

                Responder.Instance.CASModel.UndoSelected += new UndoRedoSelected(OnUndo);
                Responder.Instance.CASModel.RedoSelected += new UndoRedoSelected(OnRedo);
            }
            else
            {
                Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(OnUndo);
                Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(OnRedo);

                // Moving to hair, eyebrows or beard closes without a fade.
                bool showFade = true;
                switch (state.mPhysicalState)
                {
                    case CASPhysicalState.Hair:
                    case CASPhysicalState.Eyebrows:
                    case CASPhysicalState.Beard:
                    case CASPhysicalState.BodyHair:
                        showFade = false;
                        break;
                }

                // Closes at once when there is no fade effect, no fade is wanted or the panel is
                // already hidden; listeners get the new state before Unload disposes the panel.
                if (mFadeEffect == null || !showFade || !Visible)
                {
                    // call the callback to close us...
                    if (shutdownCallback != null)
                        shutdownCallback(state);

                    // kill ourselves
                    Unload();
                }
                else
                {
                    // Otherwise the target is stored for UnloadThis and the outro starts;
                    // OnFadeFinished unloads when the fade ends with the panel hidden.
                    mTargetState = state;
                    StartOuttro();
                }
            }
        }

        /// <summary>
        /// A fast transition sets the fade duration to zero; OnFadeFinished restores mFadeTime once
        /// the panel is visible again.
        /// </summary>
        public void Activate(bool fastTransition)
        {
            if (mFadeEffect != null)
            {
                if (fastTransition)
                {
                    mFadeEffect.Duration = 0;
                }
                else
                {
                    mFadeEffect.Duration = mFadeTime;
                }
            }

            ActivateUnderwear();
        }

        /// <summary>
        /// Custom accessors keep listeners in shutdownCallback, which UnloadThis and SetState call
        /// directly.
        /// </summary>
        public event UINodeShutdownCallback UINodeShutdown
        {
            add
            {
                shutdownCallback = (UINodeShutdownCallback)Delegate.Combine(this.shutdownCallback, value);
            }
            remove
            {
                shutdownCallback = (UINodeShutdownCallback)Delegate.Remove(this.shutdownCallback, value);
            }
        }
        #endregion
    }
}
