/*
 * Drives a create-a-sim panel with two preset grids. One grid lists saved coat-subcategory colour
 * presets and applies them as the four hair colours of the first worn HairDefault part. The other
 * lists the design presets of the first worn Horn part and commits the one chosen. A toggle adds
 * or removes a part built from a fixed hashed name, and two multi-colour picker dialogs, run as
 * simulator tasks, preview edits, save new presets and undo on cancel. Load creates the single
 * instance, Init wires it, the Populate and Reselect methods keep both grids in step with the
 * model, and SetState with the fade effect decides when Unload tears it down.
 */
using System.Collections;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Metadata;
using Sims3.SimIFace.CAS;
using System;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.GameEntry;

namespace Sims3.UI.CAS.CAP
{
    /// <summary>
    /// Implements ICASUINode so the controller can drive it through SetState and Activate; the
    /// instance is reachable through gSingleton between Load and Unload.
    /// </summary>
    public class CAPUnicorn : Window, ICASUINode
    {
        /// <summary>
        /// Runs when new content is installed, so newly added presets appear in both grids without
        /// reopening the panel.
        /// </summary>
        private void OnNewCASPartAdded()
        {
            RefreshCoatGrid();
        }

        /// <summary>
        /// A sort click just rebuilds both grids through RefreshCoatGrid.
        /// </summary>
        private void OnSortButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            RefreshCoatGrid();
        }

        /// <summary>
        /// Same pair of calls as PopulateHairPresets: beard colours first, then horn presets; each
        /// populate call also reselects the item matching the worn part.
        /// </summary>
        private void RefreshCoatGrid()
        {
            PopulateBeardColors();
            PopulateHornColors();
        } 

        /// <summary>
        /// Height removed from a colour panel when its grid fits without a scrollbar; applied at
        /// the end of PopulateBeardColors and PopulateHornColors.
        /// </summary>
        private const float kScrollbarDelta = 21f;

        /// <summary>
        /// Number of hair colour slots read from the model, shown as swatches in a cell and written
        /// to the AnimalHair pattern.
        /// </summary>
        private const int kNumBeardColors = 4;

        /// <summary>
        /// Slot positions used in GetHairColorInfoThumbnail: slot 0 is passed as root, slot 2 as
        /// base, slot 3 as highlight and slot 1 as tip.
        /// </summary>
        private const int kBaseIndex = 2;
        private const int kHighlightIndex = 3;
        private const int kRootIndex = 0;
        private const int kTipIndex = 1;

        private Button mAddBeardButton;

        private Button mBeardColorDeleteButton;


        private Button mBeardColorShareButton;

        private Button mHornColorDeleteButton;

        private Window mBeardColorPanel;

        private ItemGrid mBeardColorsGrid;

        private Window mHornColorPanel;

        private ItemGrid mHornColorsGrid;

        private Window mMainWindow;

        private Button mBeardColorPickerButton;

        private Button mHornColorPickerButton;

        private Window mDisableBeardWindow;

        /// <summary>
        /// Keys of the two horn patterns; GetHornColors, UpdateHornColors and HornPresetCompare
        /// walk them in this order, so index 0 is the first picker colour.
        /// </summary>
        private static readonly string[] kMaterialVariableNames = new string[]
        {
            "Pattern A",
            "Pattern B",
        };

        /// <summary>
        /// Variable names in the AnimalHair pattern; SetBeardColors writes colors[i] into the name
        /// at index i, so element order decides which colour lands in which variable.
        /// </summary>
        private readonly string[] kHairVarNames = new string[]
        {
            "Diffuse Color",
            "Highlight Color",
            "Root Color",
            "Tip Color"
        };

        /// <summary>
        /// Default part returned by GetWornBeardPart and GetWornHornPart when nothing is worn;
        /// callers detect the no-part case by comparing against its Key.
        /// </summary>
        private CASPart mInvalidCASPart = new CASPart();

        /// <summary>
        /// Default part compared against in the add-part branch of SetBeardColors.
        /// </summary>
        private readonly CASPart kInvalidCASPart = new CASPart();

        /// <summary>
        /// When true, its initial value and never changed in this class, OnSetHairColor also
        /// refreshes the current sim's thumbnail.
        /// </summary>
        private bool mUpdateThumbnail = true;

        /// <summary>
        /// Combined gender, age and species flags captured once in Init.
        /// </summary>
        private CASAgeGenderFlags mAgeGenderSpecies;

        /// <summary>
        /// Horn preset treated as current: set by grid clicks and by the matching passes, read by
        /// the trash button and by UpdateHornColors as the base preset string.
        /// </summary>
        private CASPartPreset mCurrentHornColorPreset;

        /// <summary>
        /// Layout that holds this window; Load fills it and Unload shuts it down, disposes it and
        /// clears it.
        /// </summary>
        private static Layout sCoatLayout = null;

        /// <summary>
        /// Loads the layout and takes its window with export ID 1 as the singleton; the as-cast
        /// yields null if that window is of another type.
        /// </summary>
        internal static void Load()
        {
            ResourceKey key = ResourceKey.CreateUILayoutKey("CAPUnicorn",0);
            sCoatLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.CAS);

            gSingleton = sCoatLayout.GetWindowByExportID(1) as CAPUnicorn; 
        }

        /// <summary>
        /// Clears the singleton, then releases the layout; both steps are guarded by null checks,
        /// so a repeated call does nothing.
        /// </summary>
        private static void Unload()
        {
            if (gSingleton != null)
            {
                gSingleton = null;
            }
            if (sCoatLayout != null)
            {
                sCoatLayout.Shutdown();
                sCoatLayout.Dispose();
                sCoatLayout = null;
            }
        }

        /// <summary>
        /// First FadeEffect found in the window's effect list, or null when there is none; Activate
        /// and SetState skip fading without it.
        /// </summary>
        private FadeEffect mFadeEffect;

        /// <summary>
        /// Configured fade duration, kept so it can be restored after Activate sets the duration to
        /// zero for a fast transition.
        /// </summary>
        private float mFadeTime; 

        /// <summary>
        /// Main window height read in Init and handed to the sheet as the short panel height.
        /// </summary>
        private float mMainWindowHeighWithScrollbars;

        /// <summary>
        /// Full panel heights read in Init before the first Populate call; each Populate sets the
        /// height from this stored value rather than the current one, so repeated rebuilds never
        /// shrink a panel twice.
        /// </summary>
        private float mBeardColorPanelHeightWithScrollbars;

        private float mHornColorPanelHeightWithScrollbars;

        private readonly Rect kClipWhileScrolling = new Rect(0f, -1f, 10f, 7f);

        private readonly Rect kClipWhileGrowing = new Rect(0f, 10f, 10f, 20f);

        /// <summary>
        /// Child window IDs looked up in the layout and in grid cells. ItemThumbnailColor1 to 4 are
        /// consecutive (48 to 51), which AddBeardColorGridItem relies on by adding the slot index
        /// to the first ID.
        /// </summary>
        private enum ControlIDs : uint
        {
            ItemThumbnailWindow = 32u,
            ItemCustom = 35u,
            ItemWardrobe = 41u,
            ItemThumbnailColor1 = 48u,
            ItemThumbnailColor2,
            ItemThumbnailColor3,
            ItemThumbnailColor4,
            ItemUnknownWindow = 36u,

            DisabledButtonOverlay = 12288u,

            Title = 98291457u,

            BeardTrashColorButton = 202847696u,
            BeardShareColorButton,
            BeardColorPickerButton = 98285904u,
            BeardColorPanel = 98291488u,
            BeardColorsGrid = 98291490u,


            HornTrashColorButton = 98285827u,
            HornColorPickerButton = 202847712u,
            HornColorPanel = 202838336u,
            HornColorsGrid = 202847744u,


            PeltOutfitsButtons = 98291504u,
            AddBeardButton = 98285894u,

            DisableBeardWindow = 203447840u,
        }

        /// <summary>
        /// Scans the effect list for the first FadeEffect and remembers its duration; the
        /// fade-finished handler wired here is what unloads the panel after a fade-out started in
        /// SetState.
        /// </summary>
        public CAPUnicorn(UInt32 winHandle) : base(winHandle)
        {
            foreach (object o in EffectList)
            {
                mFadeEffect = o as FadeEffect;
                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }
            FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(OnFadeFinished);
        }

        /// <summary>
        /// Removes every model handler that Init added; a new delegate with the same target and
        /// method compares equal, so removal works even though each one is created afresh.
        /// </summary>
        public override void Dispose()
        {
            ICASModel casModel = Responder.Instance.CASModel; 
            casModel.OnHairPresetApplied -= new HairPresetAppliedDelegate(OnHairPresetApplied);
            casModel.OnSetHairColor -= new SetHairColorDelegate(OnSetHairColor);
            casModel.OnSimAddedToHousehold -= new SimAddedToHouseholdDelegate(OnSimAddedToHousehold);
            casModel.OnSimLoaded -= new SimLoadedDelegate(OnSimLoaded);
            casModel.OnSimRandomized -= new SimRandomizedDelegate(OnSimRandomized);
            Responder.Instance.CASModel.OnCASContentAdded -= new NewCASContentInstalled(OnNewCASPartAdded);
            base.Dispose();
        }

        /// <summary>
        /// Must run after Load. Each control lookup below is used without a null check, so every ID
        /// Init resolves has to exist in the layout. Handlers are wired before the grids are first
        /// populated.
        /// </summary>
        public override void Init()
        {
            ICASModel casModel = Responder.Instance.CASModel;
            // Called before the populate methods at the end of Init, which use CompositorUtil for
            // pattern work.
            CompositorUtil.InitHairCompositors(); 

            mMainWindow = GetChildByID((uint)ControlIDs.PeltOutfitsButtons, true) as Window;
            mBeardColorDeleteButton = GetChildByID((uint)ControlIDs.BeardTrashColorButton, true) as Button;
            mBeardColorShareButton = GetChildByID((uint)ControlIDs.BeardShareColorButton, true) as Button;
            mBeardColorPickerButton = GetChildByID((uint)ControlIDs.BeardColorPickerButton, true) as Button;

            mAddBeardButton = GetChildByID((uint)ControlIDs.AddBeardButton, true) as Button;
            mAddBeardButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAddBeardButtonClick);
            
            // A beard counts as worn when the first HairDefault part differs from the default
            // part; this one flag seeds the toggle, the disabling overlay and the picker button.
            bool hasBeard = GetWornBeardPart().Key != mInvalidCASPart.Key;
            mAddBeardButton.Selected = hasBeard;
            // Child age disables the toggle; other ages leave it enabled.
            mAddBeardButton.Enabled = casModel.Age != CASAgeGenderFlags.Child;


            mDisableBeardWindow = GetChildByID((uint)ControlIDs.DisableBeardWindow, true) as Window;
            mDisableBeardWindow.Visible = !hasBeard;

            mBeardColorPanel = GetChildByID((uint)ControlIDs.BeardColorPanel, true) as Window;
            // Read here because PopulateBeardColors at the end of Init may shrink the panel.
            mBeardColorPanelHeightWithScrollbars = mBeardColorPanel.Area.Height;
            mBeardColorsGrid = GetChildByID((uint)ControlIDs.BeardColorsGrid, true) as ItemGrid;
            // Starts at 0; PopulateBeardColors writes the tag again on every rebuild.
            mBeardColorsGrid.Tag = 0;
            mBeardColorsGrid.ItemClicked += OnBeardColorGridClicked;

            mBeardColorDeleteButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnBeardTrashColorInfoButtonClick);
            mBeardColorShareButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnBeardShareColorInfoButtonClick);
            mBeardColorPickerButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnBeardColorPickerClick);
            mBeardColorPickerButton.Enabled = hasBeard;

            mHornColorDeleteButton = GetChildByID((uint)ControlIDs.HornTrashColorButton, true) as Button;
            mHornColorPickerButton = GetChildByID((uint)ControlIDs.HornColorPickerButton, true) as Button;

            mHornColorPanel = GetChildByID((uint)ControlIDs.HornColorPanel, true) as Window;
            mHornColorPanelHeightWithScrollbars = mHornColorPanel.Area.Height;
            mHornColorsGrid = GetChildByID((uint)ControlIDs.HornColorsGrid, true) as ItemGrid;
            mHornColorsGrid.Tag = 0;
            mHornColorsGrid.ItemClicked += OnHornColorGridClicked;

            mHornColorDeleteButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnHornTrashColorInfoButtonClick);
            mHornColorPickerButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnHornColorPickerClick);


            mMainWindowHeighWithScrollbars = mMainWindow.Area.Height;
            

            mAgeGenderSpecies = casModel.Gender | casModel.Age | casModel.Species;
            // With no horn worn this is the default part, and the initial preset is built from it.
            CASPart hornPart = GetWornHornPart();
            // Preset id 0 paired with the model's current design preset string for the worn horn;
            // it serves as the current preset until a grid click or a matching pass replaces it.
            mCurrentHornColorPreset = new CASPartPreset(hornPart, 0U, casModel.GetDesignPreset(hornPart));


            // Model events that can change the worn colours or the sim; each handler re-syncs the
            // grid selections, and Dispose removes the same set.
            casModel.OnHairPresetApplied += new HairPresetAppliedDelegate(OnHairPresetApplied);
            casModel.OnSetHairColor += new SetHairColorDelegate(OnSetHairColor);
            casModel.OnSimAddedToHousehold += new SimAddedToHouseholdDelegate(OnSimAddedToHousehold);
            casModel.OnSimLoaded += new SimLoadedDelegate(OnSimLoaded);
            casModel.OnSimRandomized += new SimRandomizedDelegate(OnSimRandomized);

            Responder.Instance.CASModel.OnCASContentAdded += new NewCASContentInstalled(OnNewCASPartAdded);

            // Populating last means the grids see the handlers, button states and stored heights
            // set above.
            PopulateBeardColors();
            PopulateHornColors();

            // Switches the sheet to its short layout, sized to this panel's full main window
            // height.
            CAPCCMBasic.gSingleton.SetLongPanel(false);
            CAPCCMBasic.gSingleton.SetShortPanelHeight(mMainWindowHeighWithScrollbars);
        }

        /// <summary>
        /// Deletes only presets the user created; built-in presets are ignored even when selected.
        /// After a deletion the grid is rebuilt, which also reselects against the worn colours.
        /// </summary>
        private void OnBeardTrashColorInfoButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mBeardColorsGrid.SelectedItem != -1)
            {
                // The selected tag is a ResourceKey because AddBeardColorGridItem tags each cell
                // with its preset key.
                ResourceKey selectedColorKey = (ResourceKey)mBeardColorsGrid.SelectedTag;
                bool isCustom = IsCustomColor(selectedColorKey);
                if (isCustom)
                {
                    Audio.StartSound("ui_style_delete");
                    ColorInfo.DeletePreset(selectedColorKey);
                    PopulateBeardColors();
                }
            }
        }

        /// <summary>
        /// Sharing opens a dialog, so it runs as a simulator task instead of inside the click
        /// handler.
        /// </summary>
        private void OnBeardShareColorInfoButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(ShareColorInfoDialogTask));
        }

        /// <summary>
        /// Removes the current horn design preset by id, refreshes user-preset thumbnails and
        /// rebuilds the grid. The click is marked handled whenever a cell is selected, even if the
        /// current preset was not valid.
        /// </summary>
        private void OnHornTrashColorInfoButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mHornColorsGrid.SelectedItem != -1)
            {
                if (mCurrentHornColorPreset.Valid)
                {
                    Audio.StartSound("ui_style_delete");
                    // SetCASPart has to come first because RemoveDesignPresetById acts on the
                    // active ObjectDesigner part.
                    ObjectDesigner.SetCASPart(mCurrentHornColorPreset.mPart.Key);
                    ObjectDesigner.RemoveDesignPresetById(mCurrentHornColorPreset.mPresetId);
                    InvalidateHornPresetThumbnails(mCurrentHornColorPreset.mPart);
                    PopulateHornColors();
                }
                eventArgs.Handled = true;
            }
        }

        /// <summary>
        /// Makes the part active in ObjectDesigner. For every preset index that is a user preset,
        /// it builds the medium thumbnail key from the preset id and invalidates it so cells
        /// regenerate their images; built-in presets keep their cached thumbnails.
        /// </summary>
        private static void InvalidateHornPresetThumbnails(CASPart part)
        {
            ObjectDesigner.SetCASPart(part.Key);
            uint presetCount = ObjectDesigner.NumDesignPresets;
            for (uint i = 0u; i < presetCount; i += 1u)
            {
                if (ObjectDesigner.IsUserDesignPreset(i))
                {
                    uint presetId = CASUtils.PartDataGetPresetId(part.Key, i);
                    // Same key layout as AddHornPresetGridItem, so the invalidated entries are the
                    // ones the grid cells display.
                    ThumbnailKey thumbnailKey = new ThumbnailKey(part.Key, (int)presetId, (uint)part.BodyType, (uint)part.AgeGenderSpecies, ThumbnailSize.Medium);
                    ThumbnailManager.InvalidateThumbnail(thumbnailKey);
                }
            }
        }

        /// <summary>
        /// Acts on the button's new selected state: selecting asks the model to add a part with a
        /// fixed name hash, type and group, deselecting asks it to remove the worn beard. Grid,
        /// overlay and picker button change before the request, so the UI follows the choice at
        /// once.
        /// </summary>
        private void OnAddBeardButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            bool hasBeard = eventArgs.ButtonSelected;

            mBeardColorsGrid.Enabled = hasBeard;
            mDisableBeardWindow.Visible = !hasBeard;
            mBeardColorPickerButton.Enabled = hasBeard;

            if (hasBeard)
            {
                // The key is formed from a fixed name hash, a fixed resource type and the group ID
                // of the given product version.
                ResourceKey beardKey = new ResourceKey(ResourceUtils.HashString64("ahUnicornBeard"), 55242443u, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
                if (beardKey != ResourceKey.kInvalidResourceKey)
                {
                    CASPart beardPart = new CASPart(beardKey);
                    Responder.Instance.CASModel.RequestAddCASPart(beardPart, true);
                }
            }
            else
            {
                // If no beard is worn, the default part is what gets passed.
                Responder.Instance.CASModel.RequestRemoveCASPart(GetWornBeardPart());
            }
        }

        /// <summary>
        /// Cell tags are preset resource keys set in AddBeardColorGridItem. A click on a real cell
        /// with a valid key applies that preset as final, and the sound plays on every click.
        /// </summary>
        private void OnBeardColorGridClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            if (itemClicked.mWin != null)
            {
                ResourceKey colorKey = (ResourceKey)itemClicked.mTag;
                if (colorKey != ResourceKey.kInvalidResourceKey)
                {
                    SetBeardColors(colorKey, true);
                }
            }
            Audio.StartSound("ui_tertiary_button");
        }

        /// <summary>
        /// Cell tags are CASPartPreset objects from AddHornPresetGridItem. The chosen preset string
        /// is committed to the worn horn and becomes current, and the delete button follows the
        /// cell's content type: off for default content, on otherwise.
        /// </summary>
        private void OnHornColorGridClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            CASPartPreset preset = itemClicked.mTag as CASPartPreset;
            mCurrentHornColorPreset = preset;

            CASPart hornPart = GetWornHornPart();

            Responder.Instance.CASModel.RequestCommitPresetToPart(hornPart, preset.mPresetString);

            CustomContentIcon contentIcon = itemClicked.mWin.GetChildByID((uint)ControlIDs.ItemCustom, true) as CustomContentIcon; 

            if (UIUtils.ExtractCustomContentType(contentIcon.ContentType) == ResourceKeyContentCategory.DefaultContent)
            {
                mHornColorDeleteButton.Enabled = false;
            }
            else
            {
                mHornColorDeleteButton.Enabled = true;
            }

            Audio.StartSound("ui_tertiary_button");
        }

        /// <summary>
        /// After an undo or redo the worn colours may no longer match the selection, so both grids
        /// are matched again. These handlers are attached only while the panel is in the Unicorn
        /// state.
        /// </summary>
        private void OnUndo()
        {
            ReselectCurrentBeardHairPresetItem();
            ReselectCurrentHornPresetItem();
        }

        private void OnRedo()
        {
            ReselectCurrentBeardHairPresetItem();
            ReselectCurrentHornPresetItem();
        }

        /// <summary>
        /// Re-syncs both grids whenever the model reports a hair colour change, then refreshes the
        /// sim thumbnail when mUpdateThumbnail is set; the body type argument is not used to
        /// filter.
        /// </summary>
        public void OnSetHairColor(BodyTypes bodyType)
        {
            ReselectCurrentBeardHairPresetItem();
            ReselectCurrentHornPresetItem();

            if (mUpdateThumbnail)
            {
                CASPuck.Instance.OnDynamicUpdateCurrentSimThumbnail();
            }
        }

        public void OnHairPresetApplied(BodyTypes bodyType, ColorInfo hairColors)
        {
        }

        /// <summary>
        /// Household, load and randomize events can each change the worn parts, so both selections
        /// are recomputed.
        /// </summary>
        private void OnSimAddedToHousehold(int simIndex)
        {
            ReselectCurrentBeardHairPresetItem();
            ReselectCurrentHornPresetItem();
        }

        private void OnSimLoaded(ResourceKey key)
        {
            ReselectCurrentBeardHairPresetItem();
            ReselectCurrentHornPresetItem();
        }

        private void OnSimRandomized()
        {
            ReselectCurrentBeardHairPresetItem();
            ReselectCurrentHornPresetItem();
        }

        /// <summary>
        /// Picker dialogs are shown from simulator tasks; see ShowBeardColorPickerTask and
        /// ShowHornColorPickerTask.
        /// </summary>
        private void OnBeardColorPickerClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(ShowBeardColorPickerTask));
        }

        private void OnHornColorPickerClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(ShowHornColorPickerTask));
        }

        /// <summary>
        /// If the panel is hidden after the fade, it is unloaded through a task rather than inside
        /// the event. If it is still visible, the fade just played in, so the saved duration is
        /// restored in case Activate zeroed it.
        /// </summary>
        private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            if (!Visible)
            {
                Simulator.AddObject(new OneShotFunctionTask(Unload));
            }
            else
            {
                mFadeEffect.Duration = mFadeTime;
            }
        }

        /// <summary>
        /// Public entry point that rebuilds both grids.
        /// </summary>
        public void PopulateHairPresets()
        {
            PopulateBeardColors();
            PopulateHornColors();
        }

        /// <summary>
        /// Builds four swatch colours from a ColorInfo and asks ObjectDesigner for a hair swatch
        /// thumbnail, then sleeps until ObjectDesigner stops processing, so it must run inside a
        /// simulator task. Slot i starts as a fixed preset colour, takes Colors[i] when present,
        /// and takes Colors[i+4] instead when that entry exists with non-zero alpha. Example: with
        /// eight colours and Colors[5].Alpha 0, slot 1 uses Colors[1]; with Alpha 200 it uses
        /// Colors[5].
        /// </summary>
        public static void GetHairColorInfoThumbnail(ColorInfo hairColorInfo)
        {
            if (hairColorInfo == null)
            {
                return;
            }

            string colorNames = string.Empty;

            int hairColorInfoColors = hairColorInfo.Colors.Length;
            Color[] colors = new Color[kNumBeardColors];

            int i;
            for (i = 0; i < kNumBeardColors; i++)
            {
                // Default for any slot the ColorInfo does not cover.
                Color color = unchecked((Color.Preset)0xff000000);
                int secondaryColorIndex;

                if (hairColorInfoColors > i)
                {
                    color = hairColorInfo.Colors[i];
                    secondaryColorIndex = i + kNumBeardColors;

                    if (hairColorInfoColors > secondaryColorIndex)
                    {
                        if (hairColorInfo.Colors[secondaryColorIndex].Alpha > 0)
                        {
                            color = hairColorInfo.Colors[secondaryColorIndex];
                        }
                    }
                }
                colors[i] = color;
                // Appends each slot's ARGB as eight hex digits, so four slots give a 32-character
                // name for the thumbnail.
                colorNames += color.ARGB.ToString("X8");
            }

            // Slots are passed in root, base, highlight, tip order through the index constants.
            ObjectDesigner.GetHairSwatchThumbnail(colorNames, colors[kRootIndex],  colors[kBaseIndex], colors[kHighlightIndex], colors[kTipIndex]);
            // Sleep(0) yields to other tasks while the thumbnail is produced.
            while (ObjectDesigner.IsProcessing)
            {
                Simulator.Sleep(0u);
            }
        }

        /// <summary>
        /// Asks for share details; a null result ends the task with nothing shared. Only a selected
        /// user preset is shared: its swatch thumbnail is generated first under a progress dialog,
        /// then the preset is shared and the outcome is reported as an export success or failure.
        /// </summary>
        private void ShareColorInfoDialogTask()
        {
            List<String> results = CASController.ShareDialogResponse("Hair Color");

            if (results != null)
            {
                if (mBeardColorsGrid.SelectedItem != -1)
                {
                    ResourceKey selectedColorKey = (ResourceKey)mBeardColorsGrid.SelectedTag;
                    bool isCustom = IsCustomColor(selectedColorKey);
                    if (isCustom)
                    {
                        ColorInfo hairInfo = ColorInfo.FromResourceKey(selectedColorKey);
                        ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Sharing", new object[0]));
                        GetHairColorInfoThumbnail(hairInfo);
                        // Reads the first two dialog results, so the response list has to hold at
                        // least two entries.
                        bool success = ColorInfo.ShareColorInfo(results[0], results[1], selectedColorKey, (ResourceTypes)0x3A65AF29);
                        ProgressDialog.Close();
                        if (success)
                        {
                            CASController.Singleton.ErrorMsg(CASErrorCode.ExportSuccess);
                        }
                        else
                        {
                            CASController.Singleton.ErrorMsg(CASErrorCode.ExportFailed);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies a stored preset by loading its ColorInfo and sending all of its colours to the
        /// worn beard; does nothing when no beard is worn.
        /// </summary>
        private void SetBeardColors(ResourceKey key, bool finalize)
        {
            CASPart beardPart = GetWornBeardPart();

            if (beardPart.Key != mInvalidCASPart.Key)
            {
                ColorInfo colorInfo = ColorInfo.FromResourceKey(key);
                SetBeardColors(beardPart, colorInfo.Colors, finalize);
            }
        }

        /// <summary>
        /// Direct colour path used by the picker handlers; it always takes the model-request
        /// branch.
        /// </summary>
        private void SetBeardColors(CASPart part, Color[] colors, bool finalize)
        {
            SetBeardColors(part, colors, finalize, false);
        }

        /// <summary>
        /// With addPart false, the model is asked to set every hair colour on the part's body type,
        /// and finalize decides whether the change is committed. With addPart true, the AnimalHair
        /// pattern is edited in place, processed, and the part is added with those patterns.
        /// Colours beyond four, and variables missing from the pattern, are skipped.
        /// </summary>
        private void SetBeardColors(CASPart part, Color[] colors, bool finalize, bool addPart)
        {
            if (!addPart)
            {
                Responder.Instance.CASModel.RequestSetAllHairColor(part.BodyType, new List<Color>(colors), false, (Color.Preset)0U, finalize);
            }
            else if (part.Key != kInvalidCASPart.Key)
            {
                // Patterns are read from the part itself; only the AnimalHair entry is edited, and
                // the full set is sent with the add request.
                KeyValuePair<string, Dictionary<string, Complate>> patterns = CompositorUtil.GetPatternsFromCASPart(part);

                Complate materialPattern = null;
                if (patterns.Value.TryGetValue("AnimalHair", out materialPattern))
                {
                    for (int i = 0; i < kNumBeardColors; i++)
                    {
                        if (i >= colors.Length)
                        {
                            break;
                        }
                        string paintHairVariableName = kHairVarNames[i];
                        Complate.Variable hairColorVariable = materialPattern.FindVariable(paintHairVariableName);
                        if (hairColorVariable != null)
                        {
                            Vector3 color = CompositorUtil.ColorToVector3(colors[i]);
                            // Components are joined with commas and always followed by a fixed 1.
                            string nexValue = color.x + "," + color.y + "," + color.z + "," + "1";
                            hairColorVariable.Value = nexValue;
                        }
                    }
                    materialPattern.Process();
                }
                Responder.Instance.CASModel.RequestAddPartAndCommitPreset(part, patterns);
            }
        }

        /// <summary>
        /// First worn HairDefault part, or the default part when none is worn; any further worn
        /// parts are ignored.
        /// </summary>
        private CASPart GetWornBeardPart()
        {
            List<CASPart> parts = Responder.Instance.CASModel.GetWornParts(BodyTypes.HairDefault);
            if (parts.Count > 0)
            {
                return parts[0];
            }
            return mInvalidCASPart;
        }

        /// <summary>
        /// First worn Horn part, or the default part when none is worn.
        /// </summary>
        private CASPart GetWornHornPart()
        {
            List<CASPart> parts = Responder.Instance.CASModel.GetWornParts(BodyTypes.Horn);
            if (parts.Count > 0)
            {
                return parts[0];
            }
            return mInvalidCASPart;
        }

        /// <summary>
        /// Empty string for an invalid key, otherwise the part's name from part data.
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
        /// Rebuilds the beard grid from all makeup colour presets, keeping only the coat-colour
        /// subcategory, then reselects the item that matches the worn colours and resizes the
        /// panel.
        /// </summary>
        private void PopulateBeardColors()
        {
            ResourceKey cell = Sims3.SimIFace.ResourceKey.CreateUILayoutKey("HairColorPresetGridItem", 0U);

            mBeardColorsGrid.Clear();

            List<ResourceKey> makeupColorPresets = Responder.Instance.CASModel.GetMakeupColorPresets();

            int currentColorIndex = 0;

            foreach (ResourceKey preset in makeupColorPresets)
            {
                // Every preset is loaded to read its subcategory; presets from other subcategories
                // get no cell.
                ColorInfo hairInfo = ColorInfo.FromResourceKey(preset);
                if (hairInfo.UsageSubCategory == ColorInfo.eUsageSubCategory.CoatColor)
                {
                    // The content type drives the custom-content badge on the cell.
                    ResourceKeyContentCategory customContentType = UIUtils.GetCustomContentType(preset);
                    AddBeardColorGridItem(mBeardColorsGrid, cell, preset, hairInfo, customContentType);
                }
            }

            mBeardColorsGrid.Tag = currentColorIndex;

            ReselectCurrentBeardHairPresetItem();

            // Example: with 3 visible rows and 4 columns, 12 items fit and the panel shrinks by
            // 21; a 13th item restores the full height so the scrollbar has room.
            bool hasScrollbar = mBeardColorsGrid.Count > (mBeardColorsGrid.VisibleRows * mBeardColorsGrid.VisibleColumns);
            Rect rect = mBeardColorPanel.Area;
            rect.Height = hasScrollbar ? mBeardColorPanelHeightWithScrollbars : mBeardColorPanelHeightWithScrollbars - kScrollbarDelta;
            mBeardColorPanel.Area = rect;
        }

        /// <summary>
        /// Rebuilds the horn grid from the worn horn's design presets in part-data order. A preset
        /// whose colours match the worn design preset per HornPresetCompare becomes current and
        /// selected, with the delete button on unless it is default content. With no match the
        /// delete button is disabled.
        /// </summary>
        private void PopulateHornColors()
        {
            mHornColorsGrid.Clear();

            CASPart wornPart = GetWornHornPart();
            KeyValuePair<string, Dictionary<string, Complate>> patterns = CompositorUtil.GetPatternsFromCASPart(wornPart);
            // Later ObjectDesigner calls act on the part set here.
            ObjectDesigner.SetCASPart(wornPart.Key);

            ResourceKey cell = Sims3.SimIFace.ResourceKey.CreateUILayoutKey("EyeColorPresetGridItem", 0U);
            string currentPreset = Responder.Instance.CASModel.GetDesignPreset(wornPart);

            CASPartPreset preset;
            uint numGridItems = CASUtils.PartDataNumPresets(wornPart.Key);
            ArrayList presetList = new ArrayList();

            uint i;
            for(i = 0; i < numGridItems; i ++)
            {
                // Each entry pairs the part with the preset id and preset string read at index i.
                preset = new CASPartPreset(wornPart, CASUtils.PartDataGetPresetId(wornPart.Key, i), CASUtils.PartDataGetPreset(wornPart.Key, i));
                presetList.Add(preset);
            }

            int currentIndex;

            for (currentIndex = 0; currentIndex < numGridItems; currentIndex++)
            {
                preset = presetList[currentIndex] as CASPartPreset;
                // Passes a one-based position as idx.
                AddHornPresetGridItem(mHornColorsGrid, cell, preset, wornPart, (uint)(currentIndex + 1));

                // Matching continues past the first hit, so when several presets match, the last
                // one stays selected.
                if (HornPresetCompare(currentPreset, preset.mPresetString))
                {
                    mCurrentHornColorPreset = preset;
                    mHornColorsGrid.SelectedItem = currentIndex;

                    if (UIUtils.GetCustomContentType(wornPart.Key, preset.mPresetId) == ResourceKeyContentCategory.DefaultContent)
                    {
                        mHornColorDeleteButton.Enabled = false;
                    }
                    else
                    {
                        mHornColorDeleteButton.Enabled = true;
                    }
                }
            }

            if (mHornColorsGrid.SelectedItem == -1)
            {
                mHornColorDeleteButton.Enabled = false;
            }


            // Same scrollbar test and resize as the beard panel.
            bool hasScrollbar = mHornColorsGrid.Count > (mHornColorsGrid.VisibleRows * mHornColorsGrid.VisibleColumns);
            Rect rect = mHornColorPanel.Area;
            rect.Height = hasScrollbar ? mHornColorPanelHeightWithScrollbars : mHornColorPanelHeightWithScrollbars - kScrollbarDelta;
            mHornColorPanel.Area = rect;
        }

        /// <summary>
        /// True when ObjectDesigner reports the preset as user-created; this gates delete and share
        /// for beard colours.
        /// </summary>
        private bool IsCustomColor(ResourceKey colorPreset)
        {
            bool result = ObjectDesigner.IsUserColorInfoPreset(colorPreset);
            return result;
        }

        /// <summary>
        /// Loads a fresh cell layout per preset, shades one swatch per colour, hides the unused
        /// swatches and adds the cell tagged with the preset key. Example: a preset with two
        /// colours shades windows 48 and 49 and hides 50 and 51. A layout without export ID 1 adds
        /// nothing.
        /// </summary>
        private void AddBeardColorGridItem(ItemGrid grid, ResourceKey layoutKey, ResourceKey preset, ColorInfo info, ResourceKeyContentCategory contentType)
        {
            WindowBase cellLayout = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1u);
            if (cellLayout != null)
            {
                WindowBase thumbnailWindow = cellLayout.GetChildByID((uint)ControlIDs.ItemThumbnailWindow, true);

                int numColors = info.Colors.Length;

                for (int i = 0; i < kNumBeardColors; i += 1)
                {
                    WindowBase window = thumbnailWindow.GetChildByID((uint)ControlIDs.ItemThumbnailColor1 + (uint)i, false);
                    if (i < info.Colors.Length)
                    {
                        window.Visible = true;
                        window.ShadeColor = info.Colors[i];
                    }
                    else
                    {
                        window.Visible = false;
                    }
                }

                CustomContentIcon customContentWindow = cellLayout.GetChildByID((uint)ControlIDs.ItemCustom, true) as CustomContentIcon;
                customContentWindow.Ep5AsBase = true;
                customContentWindow.ContentType = contentType;
                grid.AddItem(new ItemGridCellItem(cellLayout, preset));
            }
        }

        /// <summary>
        /// Adds one cell for a horn preset unless its content type is disabled, in which case
        /// nothing is added. The icon shows the medium CAS thumbnail for the part and preset id,
        /// using -1 when the id is UInt32.MaxValue, and the cell is tagged with the preset object
        /// itself.
        /// </summary>
        private void AddHornPresetGridItem(ItemGrid catalog, ResourceKey layoutKey, CASPartPreset preset, CASPart part, uint idx)
        {
            WindowBase cellLayout = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1u);
            if (cellLayout != null)
            {
                ResourceKeyContentCategory customContentType = UIUtils.GetCustomContentType(part.Key, preset.mPresetId);
                if (UIUtils.IsContentTypeDisabled(customContentType))
                {
                    return;
                }

                Window iconWindow = cellLayout.GetChildByID((uint)ControlIDs.ItemThumbnailWindow, true) as Window;
                if (iconWindow != null)
                {
                    ImageDrawable iconWindowDrawable = iconWindow.Drawable as ImageDrawable;
                    if (iconWindowDrawable != null)
                    {
                        ThumbnailKey thumbnailKey = new ThumbnailKey(preset.mPart.Key, preset.mPresetId != UInt32.MaxValue ? (int)preset.mPresetId : -1, (uint)preset.mPart.BodyType, (uint)preset.mPart.AgeGenderSpecies, ThumbnailSize.Medium);
                        iconWindowDrawable.Image = UIManager.GetCASThumbnailImage(thumbnailKey);
                        iconWindow.Visible = true;
                        iconWindow.Invalidate();
                    }
                }

                CustomContentIcon customContentWindow = cellLayout.GetChildByID((uint)ControlIDs.ItemCustom, true) as CustomContentIcon;

                customContentWindow.Ep5AsBase = true;
                customContentWindow.ContentType = customContentType;

                catalog.AddItem(new ItemGridCellItem(cellLayout, preset));
            }
        }

        /// <summary>
        /// Clears the selection, then selects the first cell whose stored colours
        /// CASMakeup.CompareColors finds equal to the four worn colours. Delete and share are
        /// enabled only when a match exists and it is a user preset; no beard, or no match,
        /// disables both.
        /// </summary>
        private void ReselectCurrentBeardHairPresetItem()
        {
            mBeardColorsGrid.SelectedItem = -1; 

            int itemIndex = 0;
            List<ItemGridCellItem> items = mBeardColorsGrid.Items;

            CASPart beardPart = GetWornBeardPart();
            if (beardPart.Key == mInvalidCASPart.Key)
            {
                mBeardColorDeleteButton.Enabled = false;
                mBeardColorShareButton.Enabled = false;
                return;
            }
            Color[] hairColors = new Color[kNumBeardColors];
            Color color = (Color.Preset)0;
            uint i;
            for (i = 0; i < kNumBeardColors; i++)
            {
                color = Responder.Instance.CASModel.GetHairColor(BodyTypes.HairDefault, (int)i);
                // Alpha is set to full before conversion, as in ShowBeardColorPickerTask.
                color.Alpha = (byte)0xff;
                hairColors[i] = color;
            }

            Vector3[] colorVectors = new Vector3[hairColors.Length];
            foreach (Color curColor in hairColors)
            {
                colorVectors[itemIndex] = CompositorUtil.ColorToVector3(curColor);
                itemIndex++;
            }
            itemIndex = 0;
            ResourceKey key;
            ColorInfo item;
            bool isUserPreset = false;
            foreach (ItemGridCellItem curItem in items)
            {
                key = (ResourceKey)curItem.mTag;
                item = ColorInfo.FromResourceKey(key);

                // The first matching cell wins and the loop stops, so itemIndex is that cell's
                // grid position.
                if (CASMakeup.CompareColors(colorVectors, item))
                {
                    mBeardColorsGrid.SelectedItem = itemIndex;
                    isUserPreset = ObjectDesigner.IsUserColorInfoPreset(key);
                    break;

                }
                itemIndex += 1;
            }
            if (mBeardColorsGrid.SelectedItem == -1)
            {
                mBeardColorDeleteButton.Enabled = false;
                mBeardColorShareButton.Enabled = false;
                return;
            }
            else
            {
                if (isUserPreset)
                {
                    mBeardColorDeleteButton.Enabled = true;
                    mBeardColorShareButton.Enabled = true;
                }
                else
                {
                    mBeardColorDeleteButton.Enabled = false;
                    mBeardColorShareButton.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Uses the same matching as PopulateHornColors without rebuilding cells. The worn horn
        /// becomes the active ObjectDesigner part, each stored preset is compared with the current
        /// design preset, and a match becomes current and selected. The delete button follows
        /// whether the match is a user preset, and is disabled when nothing matched.
        /// </summary>
        private void ReselectCurrentHornPresetItem()
        {
            mHornColorsGrid.SelectedItem = -1;
            CASPart hornPart = GetWornHornPart();
            ObjectDesigner.SetCASPart(hornPart.Key);
            string currentPreset = Responder.Instance.CASModel.GetDesignPreset(hornPart);

            CASPartPreset casPreset;
            uint numPresets = CASUtils.PartDataNumPresets(hornPart.Key);
            ArrayList presetList = new ArrayList();
            for (uint i = 0; i < numPresets; i++)
            {
                casPreset = new CASPartPreset(hornPart, CASUtils.PartDataGetPresetId(hornPart.Key, i), CASUtils.PartDataGetPreset(hornPart.Key, i));
                presetList.Add(casPreset);
            }
            int presetNum;

            for (presetNum = 0; presetNum < numPresets; presetNum++)
            {
                casPreset = presetList[presetNum] as CASPartPreset;
                if (HornPresetCompare(currentPreset, casPreset.mPresetString))
                {
                    mCurrentHornColorPreset = casPreset;
                    mHornColorsGrid.SelectedItem = presetNum;
                    // User status is checked after converting the preset id to its index within
                    // the active part.
                    if(ObjectDesigner.IsUserDesignPreset(ObjectDesigner.GetDesignPresetIndexFromId(casPreset.mPresetId)))
                    {
                        mHornColorDeleteButton.Enabled = true;
                    }
                    else
                    {
                        mHornColorDeleteButton.Enabled = false;
                    }
                }
            }

            if (mHornColorsGrid.SelectedItem == -1)
            {
                mHornColorDeleteButton.Enabled = false;
            }
        }

        /// <summary>
        /// Parses both preset strings. For each of the two pattern keys, it compares the first
        /// three components of the first variable after scaling them by 255 and truncating. A parse
        /// failure, a missing pattern or an empty variable list returns false. Example: 0.500 and
        /// 0.501 both give 127 and match, while 0.500 and 0.504 give 127 and 128 and do not.
        /// </summary>
        private static bool HornPresetCompare(string presetStringA, string presetStringB)
        {
            KeyValuePair<string, Dictionary<string, Complate>> presetEntryA = new KeyValuePair<string, Dictionary<string, Complate>>();
            object parsedEntry = SimBuilder.GetPresetEntryFromPresetString(presetStringA);
            if (parsedEntry is KeyValuePair<string, Dictionary<string, Complate>>)
            {
                presetEntryA = (KeyValuePair<string, Dictionary<string, Complate>>)parsedEntry;
            }
            else
            {
                return false;
            }
            KeyValuePair<string, Dictionary<string, Complate>> presetEntryB = new KeyValuePair<string, Dictionary<string, Complate>>();

            parsedEntry = SimBuilder.GetPresetEntryFromPresetString(presetStringB);
            if (parsedEntry is KeyValuePair<string, Dictionary<string, Complate>>)
            {
                presetEntryB = (KeyValuePair<string, Dictionary<string, Complate>>)parsedEntry;
            }
            else
            {
                return false;
            }
            Complate patternA = null;
            Complate patternB = null;
            foreach (string keyName in kMaterialVariableNames)
            {
                if (presetEntryA.Value == null || !presetEntryA.Value.TryGetValue(keyName, out patternA))
                {
                    return false;
                }
                if (presetEntryB.Value == null || !presetEntryB.Value.TryGetValue(keyName, out patternB))
                {
                    return false;
                }

                if (patternA.Variables == null || patternB.Variables == null)
                {
                    return false;
                }
                if (patternA.Variables.Length == 0 || patternB.Variables.Length == 0)
                {
                    return false;
                }
                Complate.Variable variableA = patternA.Variables[0];
                Complate.Variable variableB = patternB.Variables[0];
                // Values are comma-separated, and each of the first three is parsed as a float.
                string[] variableValuesA = variableA.Value.Split(new char[]
                {
                    ','
                });
                string[] variableValuesB = variableB.Value.Split(new char[]
                {
                    ','
                });

                // Only the first three components take part, so a fourth component never affects
                // the result.
                for (int i = 0; i < 3; i++)
                {
                    int colorA = (int)(float.Parse(variableValuesA[i]) * 255f);
                    int colorB = (int)(float.Parse(variableValuesB[i]) * 255f);
                    if (colorA != colorB)
                    {
                        return false;
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Returns at once when no beard is worn. Otherwise it attaches the three static dialog
        /// events, opens the pelt picker with the four worn colours at full alpha, and detaches the
        /// same handlers after Show returns, so they only receive events raised while Show runs.
        /// </summary>
        private void ShowBeardColorPickerTask()
        {
            CASPart beardPart = GetWornBeardPart();
            if (beardPart.Key == mInvalidCASPart.Key)
            {
                return;
            }

            CASMultiColorPickerDialog.OnColorsChanged += new CASMultiColorPickerDialog.ColorsChanged(OnColorsChanged);
            CASMultiColorPickerDialog.OnColorsSaved += new CASMultiColorPickerDialog.ColorsSaved(OnColorsSaved);
            CASMultiColorPickerDialog.OnDialogClosed += new CASMultiColorPickerDialog.DialogClosed(OnDialogClosed);

            Color[] colors = new Color[kNumBeardColors];
            Color color = (Color.Preset)0;
            uint i;
            for (i = 0; i < kNumBeardColors; i++)
            {
                color = Responder.Instance.CASModel.GetHairColor(BodyTypes.HairDefault, (int)i);
                color.Alpha = (byte)0xff;
                colors[i] = color;
            }

            if (colors != null)
            {
                CASMultiColorPickerDialog.Show(colors, colors.Length, true, null, CASMultiColorPickerDialog.PickerType.Pelt);
            }

            CASMultiColorPickerDialog.OnColorsChanged -= new CASMultiColorPickerDialog.ColorsChanged(OnColorsChanged);
            CASMultiColorPickerDialog.OnColorsSaved -= new CASMultiColorPickerDialog.ColorsSaved(OnColorsSaved);
            CASMultiColorPickerDialog.OnDialogClosed -= new CASMultiColorPickerDialog.DialogClosed(OnDialogClosed);
        }

        /// <summary>
        /// Live preview: the colours are applied without finalizing.
        /// </summary>
        private void OnColorsChanged(Color[] colors)
        {
            SetBeardColors(GetWornBeardPart(), colors, false);
        }

        /// <summary>
        /// Saves the picker colours as a new coat-colour preset unless a grid item already holds
        /// similar colours. Success means the save returned a valid key; duplicates get a localized
        /// dialog shown from a separate task, and other failures get an error message.
        /// </summary>
        private void OnColorsSaved(Color[] colors)
        {
            bool success = false;
            bool alreadyExists = false;

            foreach (ItemGridCellItem item in mBeardColorsGrid.Items)
            {
                // An item counts as a duplicate until one of its colours differs. Only colours
                // present in both the saved preset and the incoming array are compared.
                alreadyExists = true;
                ResourceKey key = (ResourceKey)item.mTag;
                ColorInfo info = ColorInfo.FromResourceKey(key);
                for (int i = 0; i < info.Colors.Length && i < colors.Length; i++)
                {
                    Vector3 color = CompositorUtil.ColorToVector3(colors[i]);
                    Vector3 savedColor = CompositorUtil.ColorToVector3(info.Colors[i]);
                    if (!color.IsSimilarTo(savedColor))
                    {
                        alreadyExists = false;
                        break;
                    }
                }

                if (alreadyExists)
                {
                    break;
                }
            }

            {
                if (!alreadyExists)
                {
                    ColorInfo newInfo = new ColorInfo();
                    newInfo.Usage = ColorInfo.PreferredUse.HairColorCoat;
                    newInfo.UsageSubCategory = ColorInfo.eUsageSubCategory.CoatColor;
                    newInfo.Colors = colors;
                    // Saved under the coat-colour subcategory, which is the filter
                    // PopulateBeardColors applies, so the new preset appears in the rebuilt grid.
                    ResourceKey presetKey = newInfo.SaveMakeupPreset(newInfo.UsageSubCategory);
                    success = (presetKey != ResourceKey.kInvalidResourceKey);
                    PopulateBeardColors();
                }
                if (success)
                {
                    CASController.Singleton.ErrorMsg(CASErrorCode.SaveSuccess);
                }
                else
                {
                    if (alreadyExists)
                    {
                        // The modal dialog pauses its task, so it is shown from a new task rather
                        // than from this callback.
                        Simulator.AddObject(new OneShotFunctionTask(delegate
                        {
                            string kDuplicateColor = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Hair:SaveDuplicate", new object[0]);
                            SimpleMessageDialog.Show(null, kDuplicateColor, ModalDialog.PauseMode.PauseTask, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");
                        }));
                    }
                    else
                    {
                        CASController.Singleton.ErrorMsg(CASErrorCode.SaveFailed);
                    }
                }
            }
        }

        /// <summary>
        /// Accept applies the colours as final and re-syncs both grids. Cancel after any change
        /// requests one undo and clears redo operations, pairing with the non-final edits sent by
        /// OnColorsChanged.
        /// </summary>
        private void OnDialogClosed(bool accept, bool colorChanged, Color[] colors)
        {
            if (accept)
            {
                SetBeardColors(GetWornBeardPart(), colors, true);
                ReselectCurrentBeardHairPresetItem();
                ReselectCurrentHornPresetItem();
            }
            else
            {
                if (colorChanged)
                {
                    Responder.Instance.CASModel.RequestUndo();
                    Responder.Instance.CASModel.RequestClearRedoOperations();
                }
            }
        }

        /// <summary>
        /// Reads colour 0 of each horn pattern and scales its components by 255 with truncation, so
        /// 0.5 becomes 127. It stops at the first missing pattern and leaves later entries at their
        /// default.
        /// </summary>
        private Color[] GetHornColors()
        {
            CASPart part = GetWornHornPart();
            KeyValuePair<string, Dictionary<string, Complate>> presetEntry = CompositorUtil.GetPatternsFromCASPart(part);
            Color[] colors = new Color[kMaterialVariableNames.Length];
            Dictionary<string, Complate> presetPatterns = presetEntry.Value;

            for (int i = 0; i < kMaterialVariableNames.Length; i++)
            {
                string key = kMaterialVariableNames[i];
                Complate pattern;
                if (!presetPatterns.TryGetValue(key, out pattern))
                {
                    break;
                }
                Vector3 color = CompositorUtil.GetPatternColor(pattern, 0);
                colors[i] = new Color((int)(color.x * 255f), (int)(color.y * 255f), (int)(color.z * 255f));
            }
            return colors;
        }

        /// <summary>
        /// Starts from the current preset's string and writes each picker colour into colour 0 of
        /// the matching pattern. Each pattern is rendered through a texture compositor and its data
        /// passed to ObjectDesigner to update the textures. Then the horn grid is re-synced and the
        /// edited entry is committed to the worn horn with the finalize flag. A missing pattern
        /// returns early and skips the commit.
        /// </summary>
        private void UpdateHornColors(Color[] colors, bool finalize)
        {
            string presetString = mCurrentHornColorPreset.mPresetString;
            KeyValuePair<string, Dictionary<string, Complate>> presetEntry = CompositorUtil.GetPresetEntry(presetString, 0U, false);
            Dictionary<string, Complate> presetPatterns = presetEntry.Value;
            for (int i = 0; i < kMaterialVariableNames.Length; i++)
            {
                // colors must hold at least two entries, one per pattern name, since it is indexed
                // before the pattern lookup.
                Color clr = colors[i];
                // Example: Red 255, Green 128, Blue 0 becomes about 1.0, 0.502, 0.0.
                Vector3 color = new Vector3((float)clr.Red / 255f, (float)clr.Green / 255f, (float)clr.Blue / 255f);
                string key = kMaterialVariableNames[i];
                Complate pattern;
                if (!presetPatterns.TryGetValue(key, out pattern))
                {
                    return;
                }
                CompositorUtil.SetPatternColor(pattern, 0, color);
                // A null compositor skips the texture update for that pattern, but the loop
                // continues.
                TextureCompositor compositor = pattern.CreateTextureCompositor(null, null, 0u);
                if (compositor != null)
                {
                    byte[] data = compositor.ExportData(null, null, null);
                    ObjectDesigner.SetNewPattern(key, data);
                    ObjectDesigner.UpdateTextures();
                }
            }
            ReselectCurrentHornPresetItem();
            CASPart wornPart = GetWornHornPart();
            // The whole preset entry, with both patterns edited, is committed in one request.
            Responder.Instance.CASModel.RequestCommitPresetToPart(wornPart, presetEntry, finalize);
        }

        /// <summary>
        /// Clearing the selection after the preview matters for OnHornColorsSaved, which treats any
        /// selected cell as an existing preset.
        /// </summary>
        private void OnHornColorsChanged(Color[] colors)
        {
            UpdateHornColors(colors, false);
            mHornColorsGrid.SelectedItem = -1;
        }

        /// <summary>
        /// Does nothing when no colour changed. Otherwise accept commits the colours as final, and
        /// cancel requests one undo and clears redo operations.
        /// </summary>
        private void OnHornDialogClosed(bool accept, bool colorChanged, Color[] colors)
        {
            if (colorChanged)
            {
                ICASModel casModel = Responder.Instance.CASModel;
                if (accept)
                {
                    UpdateHornColors(colors, true);
                }
                else
                {
                    casModel.RequestUndo();
                    casModel.RequestClearRedoOperations();
                }
            }
        }

        /// <summary>
        /// Saves the worn horn's current design preset as a new user preset when it is not already
        /// stored. A selected cell, or any stored preset equal by DesignPresetCompare, counts as a
        /// duplicate and shows the localized duplicate dialog from a separate task. Nothing happens
        /// when no horn is worn.
        /// </summary>
        private void OnHornColorsSaved(Color[] color)
        {
            CASPart part = GetWornHornPart(); 
            if (part.Key != mInvalidCASPart.Key)
            {
                bool alreadyExists = false;
                // A selected cell means the current colours already equal a stored preset, so
                // nothing is saved.
                if (mHornColorsGrid.SelectedItem == -1)
                {
                    ObjectDesigner.SetCASPart(part.Key);
                    string presetString = Responder.Instance.CASModel.GetDesignPreset(part);
                    KeyValuePair<string, Dictionary<string, Complate>> presetEntry = CompositorUtil.GetPresetEntry(presetString, 0U, false);

                    uint numPresets = CASUtils.PartDataNumPresets(part.Key);
                    for (uint i = 0u; i < numPresets; i++)
                    {
                        string currentPresetString = CASUtils.PartDataGetPreset(part.Key, i);
                        KeyValuePair<string, Dictionary<string, Complate>> curPresetEntry = CompositorUtil.GetPresetEntry(currentPresetString, 0U, false);
                        if (CASUtils.DesignPresetCompare(currentPresetString, presetString))
                        {
                            alreadyExists = true;
                            break;
                        }
                    }

                    if (!alreadyExists)
                    {
                        // A return of UInt32.MaxValue is reported as a failed save; thumbnails and
                        // the grid are refreshed either way.
                        uint newIndex = ObjectDesigner.AddDesignPreset(presetString);
                        InvalidateHornPresetThumbnails(part);
                        PopulateHornColors();
                        if (newIndex != UInt32.MaxValue)
                        {
                            CASController.Singleton.ErrorMsg(CASErrorCode.SaveSuccess);
                        }
                        else
                        {
                            CASController.Singleton.ErrorMsg(CASErrorCode.SaveFailed);
                        }
                    }
                }
                else
                {
                    alreadyExists = true;
                }

                if (alreadyExists)
                {
                    Simulator.AddObject(new OneShotFunctionTask(delegate
                    {
                        string kDuplicateColor = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Hair:SaveDuplicate", new object[0]);
                        SimpleMessageDialog.Show(null, kDuplicateColor, ModalDialog.PauseMode.PauseTask, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");
                    }));
                }
            }
        }

        /// <summary>
        /// Horn version of the beard picker: the same attach, show, detach pattern with the horn
        /// handlers, seeded with the two pattern colours from GetHornColors.
        /// </summary>
        private void ShowHornColorPickerTask()
        {
            CASMultiColorPickerDialog.OnColorsChanged += new CASMultiColorPickerDialog.ColorsChanged(OnHornColorsChanged);
            CASMultiColorPickerDialog.OnColorsSaved += new CASMultiColorPickerDialog.ColorsSaved(OnHornColorsSaved);
            CASMultiColorPickerDialog.OnDialogClosed += new CASMultiColorPickerDialog.DialogClosed(OnHornDialogClosed);

            Color[] colors = GetHornColors();
            if (colors != null)
            {
                CASMultiColorPickerDialog.Show(colors, colors.Length, true, null, CASMultiColorPickerDialog.PickerType.Horn);
            }

            CASMultiColorPickerDialog.OnColorsChanged -= new CASMultiColorPickerDialog.ColorsChanged(OnHornColorsChanged);
            CASMultiColorPickerDialog.OnColorsSaved -= new CASMultiColorPickerDialog.ColorsSaved(OnHornColorsSaved);
            CASMultiColorPickerDialog.OnDialogClosed -= new CASMultiColorPickerDialog.DialogClosed(OnHornDialogClosed);
        }

        /// <summary>
        /// The None state leaves the panel and unloads it at once. The Unicorn state makes this the
        /// current node, selects HairDefault, turns on the face camera, re-syncs both grids and
        /// attaches undo and redo. Any other state hides the randomize coat button in clothing
        /// mode, clears the selection and undo and redo, then unloads at once or fades out first.
        /// </summary>
        public void SetState(CASState state)
        {
            switch (state.mPhysicalState)
            {
                case CASPhysicalState.None:
                    if (state.mTopState != CASTopState.Designer)
                    {
                        // Outside the designer the selection is reset to no body type.
                        Responder.Instance.CASModel.SelectionIndex = (uint)BodyTypes.None;
                    }
                    Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(OnUndo);
                    Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(OnRedo);

                    // The randomize coat button belongs to the pet sheet and is only toggled in
                    // clothing mode.
                    if (Responder.Instance.CASModel.CASMode == CASMode.Clothing)
                    {
                        CAPPetSheet.gSingleton.RandomizeCoatButton.Visible = false;
                    }

                    // Listeners are notified before the panel unloads.
                    if (UINodeShutdown != null)
                    {
                        UINodeShutdown(state);
                    }

                    Unload();
                    break;

                case CASPhysicalState.Unicorn:
                    // Handlers are removed before being added, so entering this state again leaves
                    // one subscription each.
                    Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(OnUndo);
                    Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(OnRedo);
                    Responder.Instance.CASModel.HighlightIndex = (uint)BodyTypes.None;
                    if (Responder.Instance.CASModel.CASMode == CASMode.Clothing)
                    {
                        CAPPetSheet.gSingleton.RandomizeCoatButton.Visible = true;
                    }
                    // HairDefault, the body type the beard part is read from, becomes the model's
                    // selection while this panel is active.
                    Responder.Instance.CASModel.SelectionIndex = (uint)BodyTypes.HairDefault;
                    CASController.Singleton.SetFaceCam(true);
                    ReselectCurrentBeardHairPresetItem();
                    ReselectCurrentHornPresetItem();
                    CASController.Singleton.mCurrUINode = this;
                    Responder.Instance.CASModel.UndoSelected += new UndoRedoSelected(OnUndo);
                    Responder.Instance.CASModel.RedoSelected += new UndoRedoSelected(OnRedo);
                    break;

                default:
                    if (Responder.Instance.CASModel.CASMode == CASMode.Clothing)
                    {
                        CAPPetSheet.gSingleton.RandomizeCoatButton.Visible = false;
                    }
                    Responder.Instance.CASModel.SelectionIndex = (uint)BodyTypes.None;
                    Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(OnUndo);
                    Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(OnRedo);

                    if (UINodeShutdown != null)
                    {
                        UINodeShutdown(state);
                    }

                    // Coat, Mane, Tail and Hooves unload immediately. Other states, with a fade
                    // effect and a visible panel, only hide it, and OnFadeFinished then unloads
                    // it.
                    bool fastExit = true;

                    switch (state.mPhysicalState)
                    {
                        case CASPhysicalState.Coat:
                        case CASPhysicalState.Mane:
                        case CASPhysicalState.Tail:
                        case CASPhysicalState.Hooves:
                            fastExit = false;
                            break;
                    }
                    if (mFadeEffect == null || !fastExit || !Visible)
                    {
                        Unload();
                    }
                    else
                    {
                        Visible = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// A fast transition sets the fade duration to zero, and OnFadeFinished restores it once
        /// the panel has faded in. Without a fade effect the panel simply becomes visible.
        /// </summary>
        public void Activate(bool fastTransition)
        {
            if (mFadeEffect != null)
            {
                if (fastTransition)
                {
                    mFadeEffect.Duration = 0f;
                }
                else
                {
                    mFadeEffect.Duration = mFadeTime;
                }
            }
            Visible = true;
        }

        // Events
        public event UINodeShutdownCallback UINodeShutdown;

        /// <summary>
        /// Set by Load and cleared by Unload, so it is null outside that span.
        /// </summary>
        internal static CAPUnicorn gSingleton = null;

    }
}
