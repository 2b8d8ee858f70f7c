/*
 * Drives a window that lists coat outfits and coat color presets for the current pet, applies a
 * chosen coat or color to the worn parts, and saves, shares or deletes user-made entries. Init
 * caches the controls, subscribes to CAS model events and fills both grids. After that, model
 * events, undo/redo and grid clicks either repopulate the grids or reselect whichever entry
 * matches what the pet wears; IsSameCoat and CoatPresetCompare decide matches by comparing preset
 * variables within small tolerances. When the worn coat matches no listed outfit, a temporary
 * unknown cell stands in and enables saving. Load creates the window kept in gSingleton, and
 * SetState or the fade callback later unloads it.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using CustomContent = Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Rect = Sims3.SimIFace.Rect;
using Color = Sims3.SimIFace.Color;

#endregion

namespace Sims3.UI.CAS.CAP
{
    /// <summary>
    /// Implements ICASUINode so CASController can drive it through SetState and Activate. Load
    /// stores the instance it creates in gSingleton.
    /// </summary>
    public class CAPCoat : Window, ICASUINode
    {
        #region Constants
        /// <summary>
        /// Height removed from both the color panel and the pelt outfits window when the color grid
        /// fits without a scrollbar; see the end of PopulateColors.
        /// </summary>
        private const float kScrollbarDelta = 21.0f;
        /// <summary>
        /// Number of pattern color slots checked in CoatPresetCompare, giving the variable names
        /// Color0 through Color3 and their Enabled flags. GetHairColorInfoThumbnail declares its
        /// own local copies of this and the index constants below.
        /// </summary>
        private const int kNumCoatColors = 4;
        private const int kBaseIndex = 2;
        private const int kHighlightIndex = 3;
        private const int kRootIndex = 0;
        private const int kTipIndex = 1;

        // Threshold constants used for error checking to determine whether we need to save values
        // for the current coat outfit.
        private const float kMaxTranslateDelta = .001f;
        /// <summary>
        /// Rotation tolerance in degrees: CoatPresetCompare treats a wrapped difference below 1 or
        /// above 359 as the same angle.
        /// </summary>
        private const float kMaxRotateDelta = 1.0f;
        private const float kMaxScaleDelta = .001f;
        /// <summary>
        /// Color component tolerance of about 0.0039, applied to the first three comma-separated
        /// components of each enabled pattern color.
        /// </summary>
        private const float kMaxColorDelta = 1.0f / 256.0f;

        // Outfit components that make up a coat
        private const ulong kCoatComponents = 0x0060000000000000ul;

        #endregion

        #region Readonly fields

        private readonly Rect kClipWhileScrolling = new Rect(0, -1, 10, 7);
        private readonly Rect kClipWhileGrowing = new Rect(0, 10, 10, 20);
        #endregion

        #region Private fields
        private Button mColorDeleteButton;
        private Button mPeltOutfitSaveButton;
        private Button mSortButton;
        private Window mColorPanel;
        private ItemGrid mCoatsGrid;
        private ItemGrid mColorsGrid;
        private Window mPeltOutfitsWindow;
        private Button mPeltOutfitDeleteButton;
        private Button mPeltOutfitShareButton;
        private Button mAdvancedButton;
        private Button mColorPickerButton;
        private ArrayList mPartsList;
        private CASAgeGenderFlags mAgeGenderSpecies;
        /// <summary>
        /// Layout that owns this window; Load sets it and Unload shuts it down and disposes it.
        /// </summary>
        private static Layout sCoatLayout;
        private FadeEffect mFadeEffect;
        /// <summary>
        /// Fade duration found in the constructor. Activate and OnFadeFinished restore it after a
        /// fast transition has set the effect's duration to zero.
        /// </summary>
        private float mFadeTime;
        /// <summary>
        /// Set when a coat cell is clicked. While it is set, OnOutfitSaved issues two undo requests
        /// instead of repopulating the coat grid. PopulateCoatsGrid, AddTempItem and the share
        /// handlers clear it.
        /// </summary>
        private bool mUndoOnDelete;
        /// <summary>
        /// Set when a color cell is clicked. OnTrashColorInfoButtonClick reads it to decide whether
        /// to undo after deleting a color preset. ReselectCurrentHairPresetItem, AddTempItem and
        /// the share handlers clear it.
        /// </summary>
        private bool mUndoOnDeleteColor;
        /// <summary>
        /// Laid-out height of the pelt outfits window, taken once in Init. PopulateColors subtracts
        /// kScrollbarDelta from this stored value when no scrollbar is needed.
        /// </summary>
        private float mPanelHeightWithScrollbars;
        /// <summary>
        /// Laid-out height of the color panel, taken once in Init and used the same way as
        /// mPanelHeightWithScrollbars.
        /// </summary>
        private float mColorPanelHeightWithScrollbars;
        /// <summary>
        /// Set by Load to the layout's export ID 1 window and cleared by Unload; other panels reach
        /// this one through it.
        /// </summary>
        internal static CAPCoat gSingleton;
        #endregion

        /// <summary>
        /// Loads the layout into the CAS UI category and keeps its export ID 1 window. The as-cast
        /// leaves gSingleton null if that window is not a CAPCoat.
        /// </summary>
        internal static void Load()
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CAPCoat", 0);
            sCoatLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);
            gSingleton = sCoatLayout.GetWindowByExportID(1) as CAPCoat;
        }

        /// <summary>
        /// Drops the singleton first, then shuts down and disposes the layout. It runs directly
        /// from SetState or as a simulator task from OnFadeFinished. A second call finds both
        /// references null and does nothing.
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

        #region Event Definitions

        /// <summary>
        /// Raised when we navigate away from this window.
        /// </summary>
        public event UINodeShutdownCallback UINodeShutdown;

        #endregion

        #region Control IDs and Exposed Fields for Data-Bound Controls

        private enum ControlIDs : uint
        {
            // Used for loading a layout
            ItemThumbnailWindow = 0x20,
            /// <summary>
            /// Custom content icon inside each grid cell; both grid builders set its ContentType
            /// and Ep5AsBase.
            /// </summary>
            ItemCustom = 0x23,
            ItemWardrobe = 0x29,
            /// <summary>
            /// The four swatch IDs are consecutive, and AddColorGridItem adds the color index to
            /// ItemThumbnailColor1. For example, the third color (i = 2) maps to 0x32.
            /// </summary>
            ItemThumbnailColor1 = 0x30,
            ItemThumbnailColor2 = 0x31,
            ItemThumbnailColor3 = 0x32,
            ItemThumbnailColor4 = 0x33,
            // Used for loading a layout
            ItemUnknownWindow = 0x24,
            // Disabled overlay
            DisabledButtonOverlay = 0x3000,
            TrashColorButton = 0x05DBB903,
            PeltOutfitsSaveButton = 0x05DBB90C,
            AdvancedButton = 0x05DBB90D,
            SortButton = 0x05DBB90F,
            ColorPickerButton = 0x05DBB950,
            ColorPanel = 0x05DBCF20,
            CoatsGrid = 0x05DBCF21,
            ColorsGrid = 0x05DBCF22,
            PeltOutfitsButtons = 0x05DBCF30,
            PeltOutfitsShareButton = 0x05DBCF31,
            PeltOutfitsDeleteButton = 0x05DBCF32
        }

        private CASPart mInvalidCASPart;
        /// <summary>
        /// While true, upper-body color changes also refresh the current sim's thumbnail in
        /// OnSetHairColor.
        /// </summary>
        private bool mUpdateThumbnail = true;

        // Constant names for preset keys
        private readonly string[] kHairVarNames = { "Diffuse Color",
                                                  "Highlight Color",
                                                  "Root Color",
                                                  "Tip Color"
                                                };

        private readonly CASPart kInvalidCASPart = new CASPart();
        #endregion

        #region Constructor/Destructor/Init
        /// <summary>
        /// Keeps the first FadeEffect in the window's effect list together with its duration, so
        /// fast transitions can zero the duration and restore it later. If there is none,
        /// mFadeEffect stays null and SetState unloads at once instead of fading.
        /// </summary>
        public CAPCoat(uint winHandle) : base(winHandle)
        {
            // get the equivalent fade effect for the sliding panel
            foreach (object obj in EffectList)
            {
                mFadeEffect = obj as FadeEffect;
                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }

            // OnFadeFinished unloads the panel once a fade-out completes.
            FadeTransitionFinished += OnFadeFinished;
        }

        /// <summary>
        /// Removes the model handlers that Init added, so the model no longer calls into this
        /// disposed window, then disposes the base.
        /// </summary>
        public override void Dispose()
        {
            var m = Responder.Instance.CASModel;
            m.OnHairPresetApplied -= OnHairPresetApplied;
            m.OnSetHairColor -= OnSetHairColor;
            m.OnSimAddedToHousehold -= OnSimAddedToHousehold;
            m.OnSimLoaded -= OnSimLoaded;
            m.OnSimFaceRandomized -= OnUndoRedoRandom;
            Responder.Instance.CASModel.OnCASContentAdded -= new NewCASContentInstalled(OnNewCASPartAdded);
            m.OnSimOutfitIndexChanged -= OnSimOutfitIndexChanged;
            m.OnOutfitSavedDeleted -= OnOutfitSaved;
            base.Dispose();
        }

        /// <summary>
        /// Expects every looked-up child control to exist, because each as-cast result is used
        /// without a null check. Both grids get their Tag before PopulateColors runs, since
        /// PopulateColors unboxes both Tags as int.
        /// </summary>
        public override void Init()
        {
            var m = Responder.Instance.CASModel;
            CompositorUtil.InitHairCompositors();

            #region Create controls and subscribe to events
            mSortButton = GetChildByID((uint)(ControlIDs.SortButton),true) as Button;
            mPeltOutfitSaveButton = GetChildByID((uint)(ControlIDs.PeltOutfitsSaveButton),true) as Button;
            mColorDeleteButton = GetChildByID((uint)(ControlIDs.TrashColorButton),true) as Button;
            mAdvancedButton = GetChildByID((uint)(ControlIDs.AdvancedButton),true) as Button;
            mColorPickerButton = GetChildByID((uint)ControlIDs.ColorPickerButton, true) as Button;
            mColorPanel = GetChildByID((uint)ControlIDs.ColorPanel,true) as Window;
            // This full laid-out height serves as the with-scrollbar height. PopulateColors always
            // shrinks from the stored value rather than the current size, so repeated calls never
            // shrink the panel further.
            mColorPanelHeightWithScrollbars = mColorPanel.Area.Height;
            mCoatsGrid = GetChildByID((uint)(ControlIDs.CoatsGrid),true) as ItemGrid;
            mCoatsGrid.Tag = 0; // store number non-vanilla content items
            mColorsGrid = GetChildByID((uint)ControlIDs.ColorsGrid, true) as ItemGrid;
            mColorsGrid.Tag = 0; // store number non-vanilla content items
            mCoatsGrid.ItemClicked += OnCoatsGridItemClicked;
            mCoatsGrid.ForceCellTooltips = CASController.Singleton.DebugTooltips;
            mColorsGrid.ItemClicked += OnColorGridClicked;
            mSortButton.Click += OnSortButtonClick;
            mPeltOutfitSaveButton.Click += OnSaveButtonClick;
            mColorDeleteButton.Click += OnTrashColorInfoButtonClick;
            mColorPickerButton.Click += OnColorPickerClick;
            mAdvancedButton.Click += OnAdvancedModeClick;
            mPeltOutfitsWindow = GetChildByID((uint)(ControlIDs.PeltOutfitsButtons),true) as Window;
            mPanelHeightWithScrollbars = mPeltOutfitsWindow.Area.Height;
            mPeltOutfitDeleteButton = GetChildByID((uint)(ControlIDs.PeltOutfitsDeleteButton),true) as Button;
            mPeltOutfitDeleteButton.Click += OnTrashButtonClick;
            mPeltOutfitShareButton = GetChildByID((uint)(ControlIDs.PeltOutfitsShareButton),true) as Button;
            mPeltOutfitShareButton.Click += OnShareButtonClick;
            mAgeGenderSpecies = m.Gender | m.Age | m.Species;
            #endregion

            mPartsList = new ArrayList();

            // Subscribe to CAS Model events
            m.OnSimOutfitIndexChanged += OnSimOutfitIndexChanged;
            m.OnHairPresetApplied += OnHairPresetApplied;
            m.OnSetHairColor += OnSetHairColor;
            m.OnSimAddedToHousehold += OnSimAddedToHousehold;
            m.OnSimLoaded += OnSimLoaded;
            m.OnSimFaceRandomized += OnUndoRedoRandom;
            Responder.Instance.CASModel.OnCASContentAdded += OnNewCASPartAdded;
            m.OnOutfitSavedDeleted += OnOutfitSaved;

            // Colors come first: PopulateColors reselects the matching swatch and sizes the
            // panels. PopulateCoatsGrid then selects the matching coat or adds the temporary cell.
            PopulateColors(false);
            PopulateCoatsGrid(false);
            ReselectCurrentHairPresetItem();
            // Tells the parent panel to use its short layout; PopulateColors has already passed it
            // the short panel height.
            CAPCCMBasic.gSingleton.SetLongPanel(false);
        }

        private void OnNewCASPartAdded()
        {
            RefreshCoatGrid();
        }

        private void OnSortButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            RefreshCoatGrid();
        }


        /// <summary>
        /// Rebuilds both grids using the sort button's selected state as the filter, so a pressed
        /// button lists only file-based content. Runs on the sort click and when new CAS content is
        /// installed.
        /// </summary>
        private void RefreshCoatGrid()
        {
            bool filter = mSortButton.Selected;
            PopulateColors(filter);
            PopulateCoatsGrid(filter);
        }

        /// <summary>
        /// Switches CAS to the advanced editor state. Because the new top state is CCMAdvanced with
        /// no physical state, SetState hides this window instead of unloading it. The click is
        /// marked handled.
        /// </summary>
        private void OnAdvancedModeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            CAPCCMAdvanced.SetBlendsButtonToBeSelected(false);
            CASController.Singleton.SetCurrentState(new CASState(CASTopState.CCMAdvanced, CASMidState.None,
                CASPhysicalState.None, CASClothingState.None));
            eventArgs.Handled = true;
        }

        /// <summary>
        /// Deletes the selected color preset only when it is a user preset. The undo flag is copied
        /// before PopulateColors runs, because PopulateColors calls ReselectCurrentHairPresetItem,
        /// which clears mUndoOnDeleteColor. If the deleted color had just been applied by clicking
        /// it, an undo is then requested.
        /// </summary>
        private void OnTrashColorInfoButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mColorsGrid.SelectedItem != -1)
            {
                ResourceKey key = (ResourceKey)mColorsGrid.SelectedTag;

                bool deleteOutfit = IsCustomColor(key);

                if (deleteOutfit)
                {
                    Audio.StartSound("ui_style_delete");
                    bool undoAfterDelete = mUndoOnDeleteColor;
                    ColorInfo.DeletePreset(key);
                    PopulateColors(mSortButton.Selected);
                    // Perform an undo after a deletion because memory is invalid
                    if (undoAfterDelete)
                    {
                        Responder.Instance.CASModel.RequestUndo();
                    }
                }
            }
        }

        /// <summary>
        /// Requests deletion of the selected coat outfit only when its content category is Custom.
        /// The grid is rebuilt later by the OnOutfitSavedDeleted handler, OnOutfitSaved.
        /// </summary>
        private void OnTrashButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mCoatsGrid.SelectedItem != -1)
            {
                SimOutfit outfit = mCoatsGrid.SelectedTag as SimOutfit;
                if (outfit != null)
                {
                    CustomContent.ResourceKeyContentCategory contentType = UIUtils.GetCustomContentType(outfit.Key);

                    // Only content that we installed is removable
                    if (contentType == CustomContent.ResourceKeyContentCategory.Custom)
                    {
                        Audio.StartSound("ui_style_delete");
                        Responder.Instance.CASModel.RequestDeleteUserUniform(outfit.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the share dialog as a simulator task, because ShareColorInfoDialogTask sleeps while
        /// the thumbnail is processed. Clears both undo flags so a later save or delete event
        /// rebuilds the grid instead of undoing.
        /// </summary>
        private void OnShareColorInfoButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(ShareColorInfoDialogTask));
            mUndoOnDeleteColor = false;
            mUndoOnDelete = false;
        }

        /// <summary>
        /// Same pattern for coats: the dialog runs in its own simulator task and both undo flags
        /// are cleared.
        /// </summary>
        private void OnShareButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(ShareCoatDialogTask));
            mUndoOnDelete = false;
            mUndoOnDeleteColor = false;
        }

        /// <summary>
        /// Saves the worn coat as a user outfit made of the kCoatComponents parts; the grid refresh
        /// follows through OnOutfitSaved.
        /// </summary>
        private void OnSaveButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Audio.StartSound("ui_style_save");
            Responder.Instance.CASModel.RequestSaveUserUniform(kCoatComponents);
            eventArgs.Handled = true;
        }

        /// <summary>
        /// Handles the model's save/delete event. If a coat was applied by clicking its cell since
        /// the last rebuild, two undo requests are issued and the flag is cleared. Otherwise the
        /// coat grid is rebuilt with the current filter.
        /// </summary>
        void OnOutfitSaved()
        {
            if (mUndoOnDelete)
            {
                Responder.Instance.CASModel.RequestUndo();
                Responder.Instance.CASModel.RequestUndo();
                mUndoOnDelete = false;
            }
            else
            {
                PopulateCoatsGrid(mSortButton.Selected);
            }
        }

        /// <summary>
        /// Applies the clicked outfit as the coat with finalize set, and removes the temporary cell
        /// because the worn coat is now a listed entry. Share and delete are enabled only for
        /// Custom outfits. Cells with a null tag, such as the temporary one, apply nothing but
        /// still play the click sound.
        /// </summary>
        private void OnCoatsGridItemClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            SimOutfit outfit = itemClicked.mTag as SimOutfit;
            if (outfit != null)
            {
                Responder.Instance.CASModel.RequestSetCoat(outfit, true);
                mCoatsGrid.RemoveTempItem();
                mPeltOutfitSaveButton.Enabled = false;
                mPeltOutfitShareButton.Enabled = (UIUtils.GetCustomContentType(outfit.Key) ==
                    CustomContent.ResourceKeyContentCategory.Custom);
                mPeltOutfitDeleteButton.Enabled = mPeltOutfitShareButton.Enabled;
                mUndoOnDelete = true;
            }
            Audio.StartSound("ui_tertiary_button");
        }

        /// <summary>
        /// Applies a color preset to the worn coat, and the invalid-key check skips cells without a
        /// real preset. The delete button follows whether the preset is a user preset, and the undo
        /// flag records that this color came from a click.
        /// </summary>
        private void OnColorGridClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            if (itemClicked.mWin != null)
            {
                ResourceKey key = (ResourceKey)itemClicked.mTag;
                if (key != ResourceKey.kInvalidResourceKey)
                {
                    SetCoatColors(key, true);
                    mUndoOnDeleteColor = true;
                    mColorDeleteButton.Enabled = ObjectDesigner.IsUserColorInfoPreset(key);
                }
            }
            Audio.StartSound("ui_tertiary_button");
        }

        private void OnUndoRedoRandom()
        {
            // The selected item should be cleared because undo and redo are not
            // handled automatically by the ItemGrid
            mCoatsGrid.SelectedItem = -1;
            // After the reset, rebuilding restores a selection only if some outfit still matches
            // the worn parts; otherwise the temporary cell is added.
            PopulateCoatsGrid(mSortButton.Selected);
            ReselectCurrentHairPresetItem();
        }
        #endregion

        #region Hair Color Handlers

        /// <summary>
        /// Only upper-body color changes concern the coat, and other body types are ignored. They
        /// reselect the matching color swatch and, while mUpdateThumbnail is set, refresh the puck
        /// thumbnail.
        /// </summary>
        public void OnSetHairColor(BodyTypes bodyType)
        {
            if (bodyType == BodyTypes.UpperBody)
            {
                ReselectCurrentHairPresetItem();
                if (mUpdateThumbnail)
                {
                    CASPuck.Instance.OnDynamicUpdateCurrentSimThumbnail();
                }
            }
        }

        public void OnSimOutfitIndexChanged(int index)
        {
            ReselectCurrentHairPresetItem();
        }

        public void OnHairPresetApplied(BodyTypes bodyType, ColorInfo hairColors)
        {
        }

        private void OnSimAddedToHousehold(int simIndex)
        {
            ReselectCurrentHairPresetItem();
        }

        void OnSimLoaded(ResourceKey key)
        {
            ReselectCurrentHairPresetItem();
        }

        #endregion

        #region Handlers
        /// <summary>
        /// The picker runs as a simulator task, so ShowColorPickerTask can attach handlers, show
        /// the dialog and detach them in sequence.
        /// </summary>
        private void OnColorPickerClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(ShowColorPickerTask));
        }

        /// <summary>
        /// After a fade-out, the window is unloaded from a separate simulator task rather than
        /// inside this callback. After a fade-in, the duration is restored in case Activate set it
        /// to zero for a fast transition.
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

        #endregion

        #region Members

        #region Populate
        /// <summary>
        /// Public entry point that rebuilds only the color grid, using the sort button state as the
        /// filter.
        /// </summary>
        public void PopulateHairPresets()
        {
            PopulateColors(mSortButton.Selected);
        }

        /// <summary>
        /// Builds a hair swatch thumbnail for a color preset and blocks until ObjectDesigner
        /// finishes, so it needs a context where Simulator.Sleep may run, such as a
        /// OneShotFunctionTask. Returns at once for null input.
        /// </summary>
        public static void GetHairColorInfoThumbnail(ColorInfo hairColorInfo)
        {
            const int kNumCoatColors = 4;
            if (hairColorInfo == null)
            {
                return;
            }

            const int kBaseIndex = 2;
            const int kHighlightIndex = 3;
            const int kRootIndex = 0;
            const int kTipIndex = 1;

            string colorKey = "";
            int colorsArrayLength = hairColorInfo.Colors.Length;
            Color[] shadesToApply = new Color[kNumCoatColors];
            // Each of the four shades takes Colors[i], replaced by Colors[i + 4] when that entry
            // exists and has nonzero alpha. Example: with six colors, shades 0 and 1 may come from
            // Colors[4] and Colors[5], while shades 2 and 3 use Colors[2] and Colors[3]. A shade
            // beyond the array keeps its starting value.
            for (int currentShade = 0; currentShade < kNumCoatColors; currentShade++)
            {
                Color shadeToApply = new Color(0xFF000000);
                if (colorsArrayLength > currentShade)
                {
                    shadeToApply = hairColorInfo.Colors[currentShade];

                    int colorOffset = (currentShade + kNumCoatColors);
                    if (colorsArrayLength > colorOffset)
                    {
                        if (hairColorInfo.Colors[colorOffset].Alpha > 0)
                        {
                            shadeToApply = hairColorInfo.Colors[colorOffset];
                        }
                    }
                }

                shadesToApply[currentShade] = shadeToApply;
                // The key is the four ARGB values as eight hex digits each, 32 characters in all,
                // so identical shade sets produce identical keys.
                colorKey += shadeToApply.ARGB.ToString("X8");
            }

            // Shades are passed in root, base, highlight, tip order, which is array positions 0,
            // 2, 3, 1.
            ObjectDesigner.GetHairSwatchThumbnail(colorKey, shadesToApply[kRootIndex], shadesToApply[kBaseIndex],
                                                  shadesToApply[kHighlightIndex],
                                                  shadesToApply[kTipIndex]);

            // Polls until the swatch is done, yielding to the simulator on each pass with
            // Sleep(0).
            while (ObjectDesigner.IsProcessing)
            {
                Simulator.Sleep(0);
            }
        }
        #endregion

        /// <summary>
        /// Asks for share details, then exports the selected color preset only if it is a user
        /// preset; a null response or no selection does nothing. The thumbnail is generated before
        /// the export. The progress dialog is closed on both success and failure before the result
        /// message appears.
        /// </summary>
        private void ShareColorInfoDialogTask()
        {
            List<string> shareDialogValues = CASController.ShareDialogResponse("Hair Color");
            if (shareDialogValues != null && mColorsGrid.SelectedItem != -1)
            {
                // Get the outfit resource
                ResourceKey key = (ResourceKey)mColorsGrid.SelectedTag;
                bool exportColor = IsCustomColor(key);
                if (exportColor)
                {
                    // Get the color preset
                    ColorInfo colorInfo = ColorInfo.FromResourceKey(key);
                    // Display the progress dialog
                    ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Sharing"));
                    // Get the thumbnail of the item
                    GetHairColorInfoThumbnail(colorInfo);
                    // Export the outfit to a package file
                    if (ColorInfo.ShareColorInfo(shareDialogValues[0], shareDialogValues[1], key, (ResourceTypes)0x063261DA))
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
        /// Asks for share details and exports the worn coat components as an outfit. On failure the
        /// progress dialog is closed and an export error is shown; the success path shows no
        /// message in this method.
        /// </summary>
        private void ShareCoatDialogTask()
        {
            List<string> shareDialogValues = CASController.ShareDialogResponse("Hat Design");
            if (shareDialogValues != null)
            {
                // Display the progress dialog
                ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Sharing"));
                // Export the coat to a package file
                if (!Responder.Instance.CASModel.ShareOutfit(shareDialogValues[0], shareDialogValues[1], kCoatComponents))
                {
                    ProgressDialog.Close();
                    CASController.Singleton.ErrorMsg(CASErrorCode.ExportFailed);
                }
            }
        }

        /// <summary>
        /// Recolors the worn coat from a preset. The preset's first color is converted to an HSV
        /// shift and applied to the worn part and to the layers from GetLayersToShift, with
        /// finalize passed on to the model. Nothing happens when no part is worn. Afterwards the
        /// coat grid gets its temporary cell, which enables saving.
        /// </summary>
        private void SetCoatColors(ResourceKey key, bool finalize)
        {
            CASPart wornPart = GetWornPart();
            if (wornPart.Key != mInvalidCASPart.Key)
            {
                ColorInfo colorInfo = ColorInfo.FromResourceKey(key);
                Vector3 primaryColor = CompositorUtil.ColorToVector3(colorInfo.Colors[0]);
                Vector3 hsvShift = CompositorUtil.ColorShifter.ColorToHsv(primaryColor);
                Responder.Instance.CASModel.RequestPeltHueShift(hsvShift, wornPart, GetLayersToShift(), finalize);
                AddTempItem();
            }
        }

        /// <summary>
        /// Collects the upper-body worn parts to recolor. A part whose category flags include kTail
        /// is kept only when its base key, from CAPCCMAdvanced.BaseKeyFromResourceKey, is in the
        /// active wardrobe; every other part is kept. Returns an empty list when nothing is worn on
        /// the upper body.
        /// </summary>
        private List<CASPart> GetLayersToShift()
        {
            const uint kTail = 0x01000000;

            var model = Responder.Instance.CASModel;
            var layersToShift = new List<CASPart>();
            var allComponents = model.GetWornParts(BodyTypes.UpperBody);

            foreach (var part in allComponents)
            {
                if ((part.CategoryFlags & kTail) != 0)
                {
                    CASPart tailBase = new CASPart(CAPCCMAdvanced.BaseKeyFromResourceKey(part.Key));
                    if (model.ActiveWardrobeContains(tailBase))
                        layersToShift.Add(part);
                }
                else
                {
                    layersToShift.Add(part);
                }
            }

            return layersToShift;
        }

        /// <summary>
        /// Prefers the first whole-body worn part and falls back to the first upper-body part. With
        /// neither, it returns mInvalidCASPart, whose key callers compare against to detect that
        /// case.
        /// </summary>
        private CASPart GetWornPart()
        {
            List<CASPart> wornParts = Responder.Instance.CASModel.GetWornParts(BodyTypes.WholeBody);
            if (wornParts.Count == 0)
            {
                wornParts = Responder.Instance.CASModel.GetWornParts(BodyTypes.UpperBody);
            }
            if (wornParts.Count > 0)
            {
                return wornParts[0];
            }

            return mInvalidCASPart;
        }

        /// <summary>
        /// Returns an empty string for the invalid key instead of looking up a name.
        /// </summary>
        private string GetPartName(CASPart part)
        {
            // If we can not find a part, just return an empty string
            if (part.Key == ResourceKey.kInvalidResourceKey) return "";

            string partName = CASUtils.PartDataGetName(part.Key);
            return partName;
        }

        /// <summary>
        /// Rebuilds the color grid from the model's makeup color presets, keeping only those in the
        /// Coat sub-category. Non-vanilla presets are counted whether or not they are shown, so the
        /// sort button stays usable even when the filter hides everything. Afterwards the matching
        /// swatch is reselected and both panels are resized.
        /// </summary>
        private void PopulateColors(bool filter)
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("HairColorShiftPresetGridItem", 0);
            mColorsGrid.Clear();
            List<ResourceKey> colorPresets = Responder.Instance.CASModel.GetMakeupColorPresets();
            int fileBasedContent = 0;
            foreach (ResourceKey colorPreset in colorPresets)
            {
                ColorInfo colorInfo = ColorInfo.FromResourceKey(colorPreset);

                if (colorInfo.UsageSubCategory != ColorInfo.eUsageSubCategory.Coat)
                {
                    continue;
                }

                // Retrieve the content type of the resource
                CustomContent.ResourceKeyContentCategory contentType = UIUtils.GetCustomContentType(colorPreset);

                // If the resource is not vanilla content, increment the content count
                if (UIUtils.IsCustomFiltered(contentType))
                {
                    fileBasedContent++;
                }

                // With the filter on, vanilla presets are skipped only after they have been
                // counted.
                if (filter && !UIUtils.IsCustomFiltered(contentType))
                {
                    continue;
                }

                AddColorGridItem(mColorsGrid, layoutKey, colorInfo, colorPreset, contentType);
            }
            // The count is kept in the grid Tag and is read back below together with the coat
            // grid's Tag.
            mColorsGrid.Tag = fileBasedContent;

            ReselectCurrentHairPresetItem();

            // Enable the sort button only if it's already pressed already or if there is file-based content
            mSortButton.Enabled = mSortButton.Selected || (int)mCoatsGrid.Tag > 0 || (int)mColorsGrid.Tag > 0;

            // Fix up the visible panel height after the grid is populated since we don't want to see empty cells
            bool showScrollBar = mColorsGrid.Count > mColorsGrid.VisibleRows * mColorsGrid.VisibleColumns;
            // Example: with 3 visible rows and 4 columns, 13 presets keep both full heights, while
            // 12 or fewer remove kScrollbarDelta (21) from both the color panel and the pelt
            // outfits window.
            var area = mColorPanel.Area;
            area.Height = showScrollBar ? mColorPanelHeightWithScrollbars : mColorPanelHeightWithScrollbars - kScrollbarDelta;
            mColorPanel.Area = area;
            area = mPeltOutfitsWindow.Area;
            area.Height = showScrollBar ? mPanelHeightWithScrollbars : mPanelHeightWithScrollbars - kScrollbarDelta;
            mPeltOutfitsWindow.Area = area;
            // The parent panel gets the new pelt outfits height so its short layout matches it.
            CAPCCMBasic.gSingleton.SetShortPanelHeight(mPeltOutfitsWindow.Area.Height);
        }

        /// <summary>
        /// Delegates to ObjectDesigner; only user color presets count as custom and may be deleted
        /// or shared.
        /// </summary>
        private bool IsCustomColor(ResourceKey colorPreset)
        {
            return ObjectDesigner.IsUserColorInfoPreset(colorPreset);
        }

        /// <summary>
        /// Loads one cell layout per preset, tints one swatch per preset color, and tags the cell
        /// with the preset key, which the click and reselect code cast back to ResourceKey. If the
        /// layout has no export ID 1 window, no cell is added.
        /// </summary>
        private void AddColorGridItem(ItemGrid grid, ResourceKey layoutKey, ColorInfo colorInfo,
            ResourceKey preset, CustomContent.ResourceKeyContentCategory contentType)
        {
            WindowBase win = UIManager.LoadLayout(layoutKey).GetWindowByExportID(0x1);
            if (win != null)
            {
                WindowBase colorGroup = win.GetChildByID((uint)ControlIDs.ItemThumbnailWindow, true);
                int numColors = colorInfo.Colors.Length;
                for (int i = 0; i < numColors; i++)
                {
                    // A preset with two colors tints 0x30 and 0x31 and leaves the other swatches
                    // as the layout defines them. A swatch ID the layout lacks returns null and is
                    // skipped.
                    WindowBase color = colorGroup.GetChildByID((uint)((uint)(ControlIDs.ItemThumbnailColor1) + i), false);
                    if (color != null)
                    {
                        if (i < colorInfo.Colors.Length)
                        {
                            color.Visible = true;
                            color.ShadeColor = colorInfo.Colors[i];
                        }
                        else
                        {
                            color.Visible = false;
                        }
                    }
                }
                // The icon is used without a null check, so the cell layout needs an ItemCustom
                // child.
                CustomContentIcon icon = win.GetChildByID((uint)ControlIDs.ItemCustom, true) as CustomContentIcon;
                icon.ContentType = contentType;
                icon.Ep5AsBase = true;
                grid.AddItem(new ItemGridCellItem(win, preset));
            }
        }

        /// <summary>
        /// Maps each worn whole-body and upper-body part to its design preset string; this is the
        /// current state that IsSameCoat compares outfits against. Dictionary.Add throws on a
        /// repeated key, so the two part lists must not share a part.
        /// </summary>
        public static Dictionary<CASPart, string> CreateDictionaryOfCurrentParts()
        {
            ICASModel model = Responder.Instance.CASModel;

            List<CASPart> worn = model.GetWornParts(BodyTypes.WholeBody);
            worn.AddRange(model.GetWornParts(BodyTypes.UpperBody));

            Dictionary<CASPart, string> partsAndPresets = new Dictionary<CASPart, string>();

            foreach (CASPart part in worn)
            {
                partsAndPresets.Add(part, model.GetDesignPreset(part));
            }

            return partsAndPresets;
        }

        /// <summary>
        /// For each breed, appends the breed's outfit key, built from its name in the EP5 group,
        /// and then its coat keys. Keys already in the list are skipped, so each key keeps its
        /// first position. A null breed list adds nothing. Contains is a linear scan, so each check
        /// grows with the list.
        /// </summary>
        public static void AddBreedCoats(List<ResourceKey> coats, List<CASController.BreedOutfit> breeds)
        {
            if (breeds != null)
            {
                uint groupId = ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5);
                foreach (CASController.BreedOutfit breed in breeds)
                {
                    ResourceKey breedKey = ResourceKey.CreateOutfitKey(breed.BreedOutfitName, groupId);
                    // Only add the outfit once
                    if (!coats.Contains(breedKey))
                    {
                        coats.Add(breedKey);
                    }

                    foreach (ResourceKey key in breed.CoatKeys)
                    {
                        if (!coats.Contains(key))
                        {
                            coats.Add(key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the coat grid from breed coats first, then every other outfit resource of the
        /// current species, keeping only outfits whose components equal kCoatComponents exactly. It
        /// selects the cell matching the worn coat, or adds the temporary cell when none matches,
        /// and resets the save, share, delete and sort buttons along the way.
        /// </summary>
        private void PopulateCoatsGrid(bool filter)
        {
            mCoatsGrid.SelectedItem = -1;
            mCoatsGrid.Clear();

            CASAgeGenderFlags species = Responder.Instance.CASModel.Species;
            CASAgeGenderFlags age = Responder.Instance.CASModel.Age;
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey(mCoatsGrid.DefaultLayout, 0x0);
            var localizationModel = Responder.Instance.LocalizationModel;
            uint partGroupId = ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5);

            // Primary source of information about the current parts and presets.
            Dictionary<CASPart, string> partsAndPresets = CreateDictionaryOfCurrentParts();

            bool hasNonVanillaContent = false;
            bool matchFound = false;
            // All three buttons start disabled; only a matching Custom cell, or the temporary cell
            // for save, re-enables them.
            mPeltOutfitSaveButton.Enabled = false;
            mPeltOutfitShareButton.Enabled = false;
            mPeltOutfitDeleteButton.Enabled = false;

            List<ResourceKey> allCoats = new List<ResourceKey>();

            // Start with the breed outfits
            if ((species == CASAgeGenderFlags.LittleDog) || (species == CASAgeGenderFlags.Dog))
            {
                // Dogs of either size get breed coats from both dog breed lists; other species get
                // only their own breeds.
                List<CASController.BreedOutfit> breedOutfits =
                    CASController.Singleton.GetPetBreeds(CASAgeGenderFlags.Dog);
                AddBreedCoats(allCoats, breedOutfits);

                breedOutfits = CASController.Singleton.GetPetBreeds(CASAgeGenderFlags.LittleDog);
                AddBreedCoats(allCoats, breedOutfits);
            }
            else
            {
                List<CASController.BreedOutfit> breedOutfits = CASController.Singleton.GetPetBreeds(species);
                AddBreedCoats(allCoats, breedOutfits);
            }

            // Load the remaining outfits of the current species
            foreach (ResourceKey key in new KeySearch((uint)ResourceTypes.Outfit))
            {
                // Keys already added as breed coats are skipped, as is any key whose instance ID
                // is 1.
                if (allCoats.Contains(key))
                {
                    continue;
                }

                if (key.InstanceId == 1)
                {
                    continue;
                }

                if (species == CASAgeGenderFlags.LittleDog || species == CASAgeGenderFlags.Dog)
                {
                    // The species is read from the masked group ID bits. For dogs either dog value
                    // is accepted; for other species the bits must equal the current species
                    // exactly.
                    CASAgeGenderFlags speciesFromGroupId = (CASAgeGenderFlags)(key.GroupId & 0x0000cf00);
                    if (speciesFromGroupId == CASAgeGenderFlags.LittleDog || speciesFromGroupId == CASAgeGenderFlags.Dog)
                    {
                        allCoats.Add(key);
                    }
                }
                else
                {
                    if (((key.GroupId & 0x0000cf00) == (uint)species))
                    {
                        allCoats.Add(key);
                    }
                }
            }

            // Add coats
            foreach (ResourceKey key in allCoats)
            {
                // Retrieve the content type
                CustomContent.ResourceKeyContentCategory contentType = UIUtils.GetCustomContentType(key);

                SimOutfit outfit = new SimOutfit(key);
                // Only outfits whose component mask equals kCoatComponents are listed; an outfit
                // with extra or fewer components is left out.
                if (outfit.GetComponents() == kCoatComponents)
                {
                    // Matching is checked before the filter, so a matching vanilla coat hidden by
                    // the filter still counts as found and prevents the temporary cell.
                    bool foundMatches = IsSameCoat(partsAndPresets, outfit);

                    if (foundMatches)
                    {
                        matchFound = true;
                    }

                    // Skip vanilla content when filtering
                    if (filter && !UIUtils.IsCustomFiltered(contentType))
                    {
                        continue;
                    }

                    if (UIUtils.IsCustomFiltered(contentType))
                    {
                        hasNonVanillaContent = true;
                    }

                    Window win = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1) as Window;
                    if (win != null)
                    {
                        Window thumbnail = win.GetChildByID((uint)ControlIDs.ItemThumbnailWindow, true) as Window;
                        if (thumbnail != null)
                        {
                            var image = thumbnail.Drawable as ImageDrawable;
                            if (image != null)
                            {
                                // Renders the outfit for the current age and species at extra
                                // large size with the portrait camera; the last argument is the
                                // species value with bit 0x20 set.
                                ThumbnailKey thumbnailKey = new ThumbnailKey(outfit, (int)((CASAgeGenderFlags)((int)age |
                                    (int)species)), ThumbnailSize.ExtraLarge,
                                    ThumbnailCamera.Portrait,
                                    (uint)species | 0x20u);
                                image.Image = UIManager.GetThumbnailImage(thumbnailKey);
                                win.Invalidate();
                            }
                        }

                        CustomContentIcon icon = win.GetChildByID((uint)ControlIDs.ItemCustom, true) as CustomContentIcon;
                        icon.Ep5AsBase = true;
                        icon.ContentType = contentType;

                        // The outfit becomes the cell tag, which OnCoatsGridItemClicked and
                        // OnTrashButtonClick cast back to SimOutfit.
                        mCoatsGrid.AddItem(new ItemGridCellItem(win, outfit));
                        if (foundMatches)
                        {
                            // The matching cell is the one just added, at Count - 1; if several
                            // outfits match, the last one stays selected.
                            mCoatsGrid.SelectedItem = mCoatsGrid.Count - 1;
                            // Toggle trash and share buttons
                            if (contentType == CustomContent.ResourceKeyContentCategory.Custom)
                            {
                                mPeltOutfitShareButton.Enabled = true;
                                mPeltOutfitDeleteButton.Enabled = true;
                            }
                        }
                    }
                }
            }

            // No listed outfit matches the worn parts, so the temporary cell stands in and enables
            // saving.
            if (!matchFound)
            {
                AddTempItem();
            }
            else
            {
                mCoatsGrid.ShowSelectedItem(true);
            }

            // Enable the sort button if it's already pressed already or if there is non-vanilla content
            mSortButton.Enabled = mSortButton.Selected || hasNonVanillaContent;
            // Cleared last, so a later save or delete event repopulates the grid instead of
            // undoing.
            mUndoOnDelete = false;
        }

        /// <summary>
        /// Adds at most one temporary cell. It shows the unknown-item window instead of a
        /// thumbnail, carries a null tag, and enables the save button. Both undo flags are cleared
        /// even when the cell already exists, because the worn coat is no longer a clicked entry.
        /// </summary>
        private void AddTempItem()
        {
            if (!mCoatsGrid.HasTempItem)
            {
                ResourceKey layout = ResourceKey.CreateUILayoutKey(mCoatsGrid.DefaultLayout, 0x00000000);
                WindowBase win = UIManager.LoadLayout(layout).GetWindowByExportID(0x00000001);
                if (win != null)
                {
                    Window thumbnail = win.GetChildByID((uint)ControlIDs.ItemThumbnailWindow, true) as Window;
                    if (thumbnail != null)
                    {
                        thumbnail.Visible = false;
                    }
                    thumbnail = win.GetChildByID((uint)ControlIDs.ItemUnknownWindow, true) as Window;
                    if (thumbnail != null)
                    {
                        thumbnail.Visible = true;
                    }

                    mCoatsGrid.AddTempItem(new ItemGridCellItem(win, null));
                }
                mPeltOutfitSaveButton.Enabled = true;
                mCoatsGrid.ShowSelectedItem(true);
            }
            mUndoOnDelete = false;
            mUndoOnDeleteColor = false;
        }

        /// <summary>
        /// Decides whether an outfit describes the worn coat. First, each whole-body or upper-body
        /// part of the outfit must be a key of the current map, and their count must equal the
        /// map's size. Then each current part's preset must match the outfit's preset via
        /// CoatPresetCompare. Example: two worn parts, and an outfit with those two plus a part of
        /// another body type, give two matches and pass the first step.
        /// </summary>
        public static bool IsSameCoat(Dictionary<CASPart, string> currentPartAndPresets, SimOutfit outfit)
        {
            // Outfit might still be the same despite having a different number of components
            // e.g. if the outfit includes decorations or tattoos, those won't be loaded
            // as a part and could add to the component count.
            int numMatches = 0;
            int totalParts = currentPartAndPresets.Count;
            foreach (CASPart outfitPart in outfit.Parts)
            {
                if (outfitPart.BodyType == BodyTypes.UpperBody ||
                    outfitPart.BodyType == BodyTypes.WholeBody)
                {
                    numMatches++;
                    // Stops early once the outfit has more relevant parts than are worn, or names
                    // a part that is not worn; a third upper-body part beyond two worn ones fails
                    // here.
                    if (numMatches > totalParts || !currentPartAndPresets.ContainsKey(outfitPart))
                    {
                        return false;
                    }
                }
            }
            if (numMatches != totalParts)
            {
                return false;
            }


            foreach (KeyValuePair<CASPart, string> kvPair in currentPartAndPresets)
            {
                ResourceKey partKey = kvPair.Key.Key;
                var presetString = outfit.GetPartPreset(partKey);

                // part not in outfit
                if (presetString == null)
                {
                    // Check against the base - the part being missing might just mean there's no additional color data
                    partKey = CAPCCMAdvanced.BaseKeyFromResourceKey(partKey);
                    // When the outfit holds no preset for a part, the base part's preset is used
                    // instead. The base key is given to ObjectDesigner, and the preset XML is
                    // loaded from the resource with the base key's instance and group and the type
                    // shown.
                    ObjectDesigner.SetCASPart(partKey);
                    if (string.IsNullOrEmpty(presetString))
                    {
                        var resKey = new ResourceKey(partKey.InstanceId, 0x0333406C, partKey.GroupId);
                        presetString = Simulator.LoadXMLString(resKey);
                    }
                }

                // part in outfit has different preset
                if (!CoatPresetCompare(kvPair.Value, presetString))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Parses both preset strings into pattern entries and compares rotation, translation, X
        /// and Y scale and the four color slots, each within its tolerance. The presets differ if
        /// either parse does not yield the expected pair, if a pattern for the entry key is
        /// missing, or if a variable appears in only one pattern. Variables absent from both are
        /// skipped. Values go through float.Parse, so a malformed number throws.
        /// </summary>
        private static bool CoatPresetCompare(string presetStringA, string presetStringB)
        {
            KeyValuePair<string, Dictionary<string, Complate>> entryA = new KeyValuePair<string, Dictionary<string, Complate>>();
            object presetEntry = SimBuilder.GetPresetEntryFromPresetString(presetStringA);
            if (presetEntry is KeyValuePair<string, Dictionary<string, Complate>>)
            {
                entryA = (KeyValuePair<string, Dictionary<string, Complate>>)presetEntry;
            }
            else
            {
                return false;
            }
            KeyValuePair<string, Dictionary<string, Complate>> entryB = new KeyValuePair<string, Dictionary<string, Complate>>();
            presetEntry = SimBuilder.GetPresetEntryFromPresetString(presetStringB);
            if (presetEntry is KeyValuePair<string, Dictionary<string, Complate>>)
            {
                entryB = (KeyValuePair<string, Dictionary<string, Complate>>)presetEntry;
            }
            else
            {
                return false;
            }
            Complate entryAPattern = null;
            if (entryA.Value != null && entryA.Value.TryGetValue(entryA.Key, out entryAPattern))
            {
                Complate entryBPattern = null;
                if (entryB.Value != null &&
                    entryB.Value.TryGetValue(entryB.Key, out entryBPattern))
                {
                    Complate.Variable varA;
                    Complate.Variable varB;

                    // We have the complates; we'll want to compare one variable at a time.
                    // First, we check whether the variables are in sync 
                    // and that variables aren't null (e.g. that
                    // the preset is the same preset). If both are null, we can just continue.
                    if (!GetVars("Rotation", entryAPattern, entryBPattern, out varA, out varB))
                    {
                        return false;
                    }
                    if (varA != null)
                    {
                        // We know they're not null
                        float valueA = float.Parse(varA.Value);
                        float valueB = float.Parse(varB.Value);
                        float deltaAngle = valueA - valueB;
                        // Wraps the difference into [0, 360). Example: 359.5 minus 0.2 gives
                        // 359.3, which lies above 359 and so counts as the same angle. 10 minus 5
                        // gives 5, which makes the presets differ.
                        while (deltaAngle >= 360)
                        {
                            deltaAngle -= 360;
                        }
                        while (deltaAngle < 0)
                        {
                            deltaAngle += 360;
                        }
                        // if the difference in rotation values exceeds a threshold of (X) degrees, conclude
                        // the outfits are different.
                        if (deltaAngle >= kMaxRotateDelta && deltaAngle <= (360 - kMaxRotateDelta))
                        {
                            return false;
                        }
                    }

                    if (!GetVars("Translation", entryAPattern, entryBPattern, out varA, out varB))
                    {
                        return false;
                    }
                    if (varA != null)
                    {
                        // We know they're not null
                        string[] translation = varA.Value.Split(',');
                        // Translation is stored as comma-separated X and Y, and each axis may
                        // differ by at most 0.001.
                        float offsetAX = float.Parse(translation[0]);
                        float offsetAY = float.Parse(translation[1]);

                        translation = varB.Value.Split(',');
                        float offsetBX = float.Parse(translation[0]);
                        float offsetBY = float.Parse(translation[1]);

                        if ((Math.Abs(offsetAX - offsetBX) > kMaxTranslateDelta) ||
                            (Math.Abs(offsetAY - offsetBY) > kMaxTranslateDelta))
                        {
                            return false;
                        }
                    }

                    if (!GetVars("ScaleX", entryAPattern, entryBPattern, out varA, out varB))
                    {
                        return false;
                    }
                    if (varA != null)
                    {
                        // Scale is compared per axis with the same 0.001 tolerance.
                        float scaleAX = float.Parse(varA.Value);
                        float scaleBX = float.Parse(varB.Value);

                        if (Math.Abs(scaleAX - scaleBX) > kMaxScaleDelta)
                        {
                            return false;
                        }
                    }

                    if (!GetVars("ScaleY", entryAPattern, entryBPattern, out varA, out varB))
                    {
                        return false;
                    }
                    if (varA != null)
                    {
                        float scaleAY = float.Parse(varA.Value);
                        float scaleBY = float.Parse(varB.Value);

                        if (Math.Abs(scaleAY - scaleBY) > kMaxScaleDelta)
                        {
                            return false;
                        }
                    }

                    // Check colors: four possible colors in the pattern
                    for (int index = 0; index < kNumCoatColors; index++)
                    {
                        // For each slot, the Enabled strings must be identical. Colors are
                        // compared only when both read true in any letter case; when both are
                        // disabled, the slot is ignored.
                        if (!GetVars("Color" + index + " Enabled", entryAPattern, entryBPattern, out varA, out varB))
                        {
                            return false;
                        }
                        if (varA != null)
                        {
                            if (varA.Value == varB.Value)
                            {
                                if (varA.Value.ToLower() == "true")
                                {
                                    // Get the color values
                                    if (!GetVars("Color" + index, entryAPattern, entryBPattern, out varA, out varB))
                                    {
                                        return false;
                                    }

                                    if (varA != null)
                                    {
                                        // Split up the colors into their respective components
                                        string[] colorAs = varA.Value.Split(',');
                                        string[] colorBs = varB.Value.Split(',');

                                        // Only the first three comma-separated components are
                                        // compared, each within 1/256, and any further component
                                        // is not checked. Example: 0.500 against 0.503 differs by
                                        // 0.003 and passes; 0.500 against 0.505 fails.
                                        for (int comp = 0; comp < 3; comp += 1)
                                        {
                                            // Compare the color values and return if they're different
                                            float colorA = float.Parse(colorAs[comp]);
                                            float colorB = float.Parse(colorBs[comp]);
                                            if (Math.Abs(colorB - colorA) > kMaxColorDelta)
                                            {
                                                return false;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks up the named variable in both patterns and returns true when both exist or both
        /// are missing, so callers can treat a null varA as absent from both.
        /// </summary>
        private static bool GetVars(string varName, Complate complateA, Complate complateB,
            out Complate.Variable varA, out Complate.Variable varB)
        {
            varA = complateA.FindVariable(varName);
            varB = complateB.FindVariable(varName);

            return (varA == null) == (varB == null);
        }

        /// <summary>
        /// Selects the first color cell whose preset matches the worn coat's extracted colors
        /// according to CASMakeup.CompareColors, and enables delete only for a user preset.
        /// Selection is cleared first, so with no worn part or no match nothing is selected and
        /// delete is disabled. mUndoOnDeleteColor is cleared when the pass completes; the early
        /// return for no worn part leaves it unchanged.
        /// </summary>
        private void ReselectCurrentHairPresetItem()
        {
            mColorsGrid.SelectedItem = -1;
            int currentIndex = 0;
            List<ItemGridCellItem> items = mColorsGrid.Items;

            CASPart worn = GetWornPart();
            if (worn.Key == kInvalidCASPart.Key)
            {
                mColorDeleteButton.Enabled = false;
                return;
            }

            #region Extract coat colors from CAS Part
            KeyValuePair<string, Dictionary<string, Complate>> pattern = CompositorUtil.GetPatternsFromCASPart(worn);

            Color[] colors = CAPCCMAdvanced.ExtractCoatColors( pattern, true );

            Vector3[] colorValues = new Vector3[colors.Length];
            foreach (Color color in colors)
            {
                colorValues[currentIndex] = CompositorUtil.ColorToVector3(color);
                currentIndex++;
            }
            #endregion


            currentIndex = 0;
            // currentIndex counts cells, so the matched index equals the cell's grid position.
            foreach (ItemGridCellItem item in items)
            {
                ResourceKey colorPreset = (ResourceKey)item.mTag;
                ColorInfo colorInfo = ColorInfo.FromResourceKey(colorPreset);
                if (CASMakeup.CompareColors(colorValues, colorInfo, true))
                {
                    mColorsGrid.SelectedItem = currentIndex;
                    bool deletePreset = ObjectDesigner.IsUserColorInfoPreset(colorPreset);
                    if (deletePreset)
                    {
                        mColorDeleteButton.Enabled = true;
                    }
                    else
                    {
                        mColorDeleteButton.Enabled = false;
                    }
                    break;
                }
                currentIndex++;
            }
            if (mColorsGrid.SelectedItem == -1)
            {
                mColorDeleteButton.Enabled = false;
            }

            mUndoOnDeleteColor = false;
        }

        #endregion

        #region Picker related methods

        /// <summary>
        /// Opens the single-color picker on the worn coat's first extracted color. The dialog
        /// handlers are attached only around Show and detached right after it returns. With no worn
        /// part or no extracted colors, no dialog opens.
        /// </summary>
        private void ShowColorPickerTask()
        {
            CASPart wornPart = GetWornPart();
            if (wornPart.Key == mInvalidCASPart.Key)
            {
                return;
            }

            CASSingleColorPickerDialog.OnColorChanged += OnColorChanged;
            CASSingleColorPickerDialog.OnColorSaved += OnColorSaved;
            CASSingleColorPickerDialog.OnDialogClosed += OnDialogClosed;

            KeyValuePair<string, Dictionary<string, Complate>> patterns = CompositorUtil.GetPatternsFromCASPart(wornPart);
            Color[] colors = CAPCCMAdvanced.ExtractCoatColors(patterns, false);
            if (colors != null)
            {
                CASSingleColorPickerDialog.Show(colors[0], Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/CAP/CCM:CoatShift"), true, "dm_swatch_pet_coat");              
            }

            CASSingleColorPickerDialog.OnColorChanged -= OnColorChanged;
            CASSingleColorPickerDialog.OnColorSaved -= OnColorSaved;
            CASSingleColorPickerDialog.OnDialogClosed -= OnDialogClosed;
        }

        /// <summary>
        /// Live preview: applies the picked color as an HSV shift without finalizing, and adds the
        /// temporary cell.
        /// </summary>
        private void OnColorChanged(Color color)
        {
            CASPart wornPart = GetWornPart();

            Vector3 primaryColor = CompositorUtil.ColorToVector3(color);
            Vector3 hsvShift = CompositorUtil.ColorShifter.ColorToHsv( primaryColor );
            Responder.Instance.CASModel.RequestPeltHueShift(hsvShift, wornPart, GetLayersToShift(), false);
            AddTempItem();
        }

        /// <summary>
        /// Saves the picked color as a new single-color Coat preset unless a listed preset's first
        /// color is similar by Vector3.IsSimilarTo. Only cells currently in the grid are compared,
        /// so with the filter on only the shown presets count. Reports success, shows a duplicate
        /// dialog on its own task, or reports failure when the save returns the invalid key.
        /// </summary>
        private void OnColorSaved(Color color)
        {
            // See whether the color for this save is unique
            bool saved = false;
            // Search for a duplication in the coat colors
            bool hasDuplicateSave = false;
            foreach (ItemGridCellItem gridItem in mColorsGrid.Items)
            {
                hasDuplicateSave = false; // reset the condition

                ResourceKey currentColorKey = (ResourceKey)gridItem.mTag;
                ColorInfo currentColorInfo = ColorInfo.FromResourceKey(currentColorKey);
                Vector3 colorToSave = CompositorUtil.ColorToVector3(color);
                Vector3 currentColorToCheck = CompositorUtil.ColorToVector3(currentColorInfo.Colors[0]);
                if (colorToSave.IsSimilarTo(currentColorToCheck))
                {
                    hasDuplicateSave = true;
                    break;
                }
            }

            if (!hasDuplicateSave)
            {
                ColorInfo colorInfo = new ColorInfo();
                colorInfo.Usage = ColorInfo.PreferredUse.All;
                colorInfo.UsageSubCategory = ColorInfo.eUsageSubCategory.Coat;

                Color[] coatColors = { color };
                colorInfo.Colors = coatColors;    
                ResourceKey key = colorInfo.SaveMakeupPreset(colorInfo.UsageSubCategory);
                saved = key != ResourceKey.kInvalidResourceKey;

                PopulateColors(mSortButton.Selected);

            }

            if (saved)
            {
                CASController.Singleton.ErrorMsg(CASErrorCode.SaveSuccess);
            }
            else if (hasDuplicateSave)
            {
                Simulator.AddObject(new OneShotFunctionTask(() =>
                {
                    string message = Responder.Instance.LocalizationModel.LocalizeString(
                        "Ui/Caption/CAS/Hair:SaveDuplicate");
                    SimpleMessageDialog.Show(null, message, ModalDialog.PauseMode.PauseTask, new Vector2(-1f, -1f),
                                                    "ui_error", "ui_hardwindow_close");
                }));
            }
            else
            {
                CASController.Singleton.ErrorMsg(CASErrorCode.SaveFailed);
            }
        }

        /// <summary>
        /// On accept, the color is applied with finalize set and the color grid reselects any
        /// matching preset. On cancel after live changes, one undo request reverts them and the
        /// redo stack is cleared so the preview cannot be redone.
        /// </summary>
        private void OnDialogClosed(bool accept, bool colorChanged, Color color)
        {
            if (accept)
            {
                CASPart wornPart = GetWornPart();

                Vector3 coatColor = CompositorUtil.ColorToVector3(color);
                Vector3 hsvShift = CompositorUtil.ColorShifter.ColorToHsv(coatColor);
                Responder.Instance.CASModel.RequestPeltHueShift(hsvShift, wornPart, GetLayersToShift(), true);
                AddTempItem();

                ReselectCurrentHairPresetItem();
            }
            else
            {
                // There's a live update going on so we want to revert any changes when the dialog is cancelled
                if (colorChanged)
                {
                    Responder.Instance.CASModel.RequestUndo();
                    Responder.Instance.CASModel.RequestClearRedoOperations();
                }
            }
        }
        #endregion

        #region ICASUINode members
        #region Activate and SetState
        /// <summary>
        /// CASController calls this on each state change. A state with no physical part, or with
        /// another part, shuts this node down: undo/redo handlers are removed and UINodeShutdown is
        /// raised. The Coat state selects the upper body, makes this the current node and
        /// resubscribes to undo/redo.
        /// </summary>
        public void SetState(CASState state)
        {
            switch (state.mPhysicalState)
            {
                case CASPhysicalState.None:
                    if (state.mTopState != CASTopState.Designer)
                    {
                        Responder.Instance.CASModel.SelectionIndex = (uint)BodyTypes.None;
                    }
                    Responder.Instance.CASModel.UndoSelected -= OnUndoRedoRandom;
                    Responder.Instance.CASModel.RedoSelected -= OnUndoRedoRandom;
                    if (UINodeShutdown != null)
                    {
                        UINodeShutdown(state);
                    }
                    // CAPPetSheet.gSingleton may be null here, so the randomize button is hidden
                    // only when the sheet exists.
                    if (Responder.Instance.CASModel.CASMode == CASMode.EBCAS && CAPPetSheet.gSingleton != null)
                    {
                        CAPPetSheet.gSingleton.RandomizeCoatButton.Visible = false;
                    }
                    // Going to the advanced editor only hides the window and keeps it loaded; any
                    // other top state unloads it immediately.
                    if (state.mTopState == CASTopState.CCMAdvanced)
                    {
                        Visible = false;
                    }
                    else
                    {
                        Unload();
                    }
                    break;
                case CASPhysicalState.Coat:
                    Responder.Instance.CASModel.SelectionIndex = (uint)BodyTypes.UpperBody;
                    Responder.Instance.CASModel.HighlightIndex = 0;
                    CASController.Singleton.mCurrUINode = this;

                    // Removing before adding keeps exactly one subscription when the Coat state is
                    // entered repeatedly.
                    Responder.Instance.CASModel.UndoSelected -= OnUndoRedoRandom;
                    Responder.Instance.CASModel.RedoSelected -= OnUndoRedoRandom;
                    Responder.Instance.CASModel.UndoSelected += OnUndoRedoRandom;
                    Responder.Instance.CASModel.RedoSelected += OnUndoRedoRandom;

                    if (Responder.Instance.CASModel.CASMode == CASMode.EBCAS)
                    {
                        CAPPetSheet.gSingleton.RandomizeCoatButton.Visible = true;
                    }
                    break;
                default:
                    if (Responder.Instance.CASModel.CASMode == CASMode.EBCAS)
                    {
                        CAPPetSheet.gSingleton.RandomizeCoatButton.Visible = false;
                    }

                    Responder.Instance.CASModel.SelectionIndex = (uint)BodyTypes.None;
                    Responder.Instance.CASModel.UndoSelected -= OnUndoRedoRandom;
                    Responder.Instance.CASModel.RedoSelected -= OnUndoRedoRandom;
                    if (UINodeShutdown != null)
                    {
                        UINodeShutdown(state);
                    }
                    // Switching to a sibling pet-part state such as Mane or Tail unloads at once
                    // without a fade. Otherwise a visible window with a fade effect is hidden, and
                    // OnFadeFinished unloads it when the fade ends.
                    bool effect = true;
                    switch (state.mPhysicalState)
                    {
                        case CASPhysicalState.Coat:
                        case CASPhysicalState.Mane:
                        case CASPhysicalState.Tail:
                        case CASPhysicalState.Hooves:
                        case CASPhysicalState.FurShape:
                            effect = false;
                            break;
                    }
                    if (mFadeEffect == null || !effect || !Visible)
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
        /// A fast transition sets the fade duration to zero, and a normal one restores the stored
        /// duration. Then the full-body camera is enabled and the window is shown.
        /// </summary>
        public void Activate(bool fastTransition)
        {
            if (mFadeEffect != null)
            {
                if (!fastTransition)
                {
                    mFadeEffect.Duration = mFadeTime;
                }
                else
                {
                    mFadeEffect.Duration = 0f;
                }
            }

            CASController.Singleton.SetFullbodyCam(true);
            Visible = true;
        }
        #endregion
        #endregion
    }
}
