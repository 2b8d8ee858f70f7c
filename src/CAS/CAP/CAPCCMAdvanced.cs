/*
 * Runs the advanced coat editor panel of pet creation. Load builds the layout and keeps the window
 * as gSingleton. Init wires child windows and model events. SetState starts or ends a session, and
 * Unload tears the panel down. Entering the CCMAdvanced state saves the current outfit, switches
 * the sim to Everyday outfit 0, sets an undo block, registers undo/redo handlers and shows the
 * advanced puck. Leaving clears the block, restores the saved outfit and fades the window out,
 * after which OnFadeFinished schedules Unload. Static state is shared between panel instances:
 * gSingleton, sLayout, sRegion, sIsMarking and sBlendsToBeSelected.
 */
using System;
using System.Collections.Generic;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS.CAP
{
    public partial class CAPCCMAdvanced : Window, ICASUINode
    {
        private const string BlendLocString = "Ui/Tooltip/CAS/CAP/CAPCCMAdvanced/BlendNames:";
        /// <summary>
        /// Written into the Name variable of the preset that CreateBlankPreset builds.
        /// </summary>
        private const string kBlankName = "[BLANK]";
        private const int kNumCoatColors = 4;
        private const float kComplateLimits = 0.5f;
        private const uint kLayerMask = 16777215u;
        private const uint kGroupIdMask = 4278190080u;

        /// <summary>
        /// Bin grid; InitBin sets its Tag to 0 and routes item clicks to OnBinGridItemClicked.
        /// </summary>
        private ItemGrid mBinGrid;

        private WindowBase mMapPanel;
        private Button mMapHideButton;

        private Button mCoatDeleteButton;
        private Button mCoatShareButton;
        private List<Button> mCoatSaveButtons = new List<Button>();
        private ItemGrid mLayerGrid;
        private CASAgeGenderFlags mSpecies;
        /// <summary>
        /// When set, the next OnOutfitSaved requests two undos instead of repopulating the coats
        /// grid, then clears this flag.
        /// </summary>
        private bool mUndoOnDelete;
        private List<WindowBase> mLayerWindowCache = new List<WindowBase>();

        private Button mCopyLayerButton;
        private Button mEraseLayerButton;
        private Button mAddLayerButton;
        private Window mColorPanel;

        ItemGrid mColorsGrid;
        Button mColorDeleteButton;
        Button mColorPickerButton;
        Slider mOpacitySlider;
        Slider mRotationSlider;
        Slider mNumCurlsSlider;
        Slider mFurMapSlider;
        Slider mCurlSizeSlider;

        WindowBase mBaseSlidersPanel;
        WindowBase mLayersSubPanel;
        WindowBase mBlendsSubPanel;
        WindowBase mCoatsSubPanel;
        private ItemGrid mCoatGrid;

        private WindowBase mLayerGridHolder;
        private Rect mDefaultGridHolderArea;
        private WindowBase mLayerDragWindowHolder;
        private WindowBase mColorPartDragWindowHolder;
        private ComparableCASPart mDraggedComparableCASPart;

        private WindowBase mCursorDragLayerWindow;
        private WindowBase mCursorNoDragLayerWindow;
        private WindowBase mCursorDragColorWindow;
        private WindowBase mCursorNoDragColorWindow;
        private WindowBase mCursorDragPartWindow;
        private WindowBase mCursorNoDragPartWindow;
        /// <summary>
        /// Cleared by OnUndoRedo after it cancels any drag-drop in progress.
        /// </summary>
        private bool mLayerDragging;
        private bool mMarkDragging;
        /// <summary>
        /// Starts as the invalid guid.
        /// </summary>
        private ObjectGuid mPopulateLayerTaskHandle = ObjectGuid.InvalidObjectGuid;
        private WindowBase mRegionMap;
        private WindowBase mMarkingMap;
        private WindowBase mDogRug;
        private WindowBase mCatRug;
        private WindowBase mHorseRug;
        private Rect mMarkingLimits;
        private WindowBase mMarkingPeltLimitsWin;
        private Rect mInitialMarkingSquareArea;
        private Window mMarkingSquare;
        private WindowBase mMarkingDraggingWindow;
        private RotateEffect mMarkingSquareRotate;
        private TextEdit mLayerNameTextEdit;
        private WindowBase mLayerNameHolder;

        private ResourceKey[] mFurMaps = new ResourceKey[5];
        /// <summary>
        /// Holds two buttons. OnGridCategoryClick treats a click on either one as a switch to
        /// markings, with region None.
        /// </summary>
        private Button[] mMarkingsButtons = new Button[2];
        /// <summary>
        /// Holds four buttons. InitBin fills slot 0 from one ID and slots 1 to 3 from three
        /// consecutive IDs.
        /// </summary>
        private Button[] mRegionsButtons = new Button[4];
        private float mInitialAngle;
        private bool mRotatingDrag;
        private ItemGridCellItem mEditingLayerGridItem;
        private List<Button> mCoatsButtons = new List<Button>();

        private List<Button> mBlendsButtons = new List<Button>();

        private List<Button> mLayersButtons = new List<Button>();

        /// <summary>
        /// UpdateSpecies indexes the Dog, Horse and Cat keys directly, so each of those keys must
        /// be present or the indexer throws KeyNotFoundException.
        /// </summary>
        private Dictionary<CASAgeGenderFlags, WindowBase> mSpeciesLayerButtons =
            new Dictionary<CASAgeGenderFlags, WindowBase>(3);

        private Window[] mLayerDragInsertionBrackets = new Window[5];
        ItemGrid mBlendsItemGrid;
        Slider mBlendLengthSlider;
        public bool mLayersAreLinked;
        private FacialBlend mDefaultBlend;
        private float mMinFurBlendLength;
        private float mMaxFurBlendLength;
        /// <summary>
        /// Starts at the same (-1, -1) sentinel as kInvalidMousePos.
        /// </summary>
        private Vector2 mMouseClickPos = new Vector2(-1f, -1f);
        private Text mRegionText;
        private List<ComparableCASPart> mLinkedCompParts = new List<ComparableCASPart>();
        /// <summary>
        /// Rebuilt by UpdateSpecies from the region panel of the current species.
        /// </summary>
        private List<Button> mRegionButtons = new List<Button>();
        /// <summary>
        /// Same rule as mSpeciesLayerButtons: entries for Dog, Horse and Cat must exist before
        /// UpdateSpecies runs.
        /// </summary>
        private Dictionary<CASAgeGenderFlags, WindowBase> mSpeciesRegionPanel = new Dictionary<CASAgeGenderFlags, WindowBase>();
        private Dictionary<CursorDirs, List<Window>> mMarkingSquareScaleGrabs = new Dictionary<CursorDirs, List<Window>>();
        private Vector2 mLastMousePos = new Vector2(-1f, -1f);
        private CASPart mRemovedCasPart = default(CASPart);
        private Dictionary<FacialBlend, FurBlendInfo> mFurBlendInfos = new Dictionary<FacialBlend, FurBlendInfo>();
        private Dictionary<FacialBlend, FurBlendInfo> mOldFurBlendInfos = new Dictionary<FacialBlend, FurBlendInfo>();
        /// <summary>
        /// Saved together with mInitialOutfitCategory when a session starts, and passed back to
        /// RequestStateOutfit when SetState leaves for another top state.
        /// </summary>
        private int mInitialOutfitIndex;
        /// <summary>
        /// Camera-turn buttons for dogs. UpdateSpecies shows them for both Dog and LittleDog.
        /// </summary>
        private List<Button> mDogButtons = new List<Button>();
        private List<Button> mCatButtons = new List<Button>();
        private List<Button> mHorseButtons = new List<Button>();
        private WindowBase mColorPickerPositionWindow;
        private bool mSliderChanged;
        private int mInitialSliderValue;
        private CASPartPreset mBlankPartPreset;
        /// <summary>
        /// Stays Formal until a session start overwrites it with the model's current category.
        /// </summary>
        private OutfitCategories mInitialOutfitCategory = OutfitCategories.Formal;
        private static readonly Vector2 kInvalidMousePos = new Vector2(-1f, -1f);
        /// <summary>
        /// Four stock resize cursors, in the order WE, NWSE, NS, NESW.
        /// </summary>
        private static readonly StockCursorIds[] kCursors = new StockCursorIds[]
        {
            StockCursorIds.SizeWE,
            StockCursorIds.SizeNWSE,
            StockCursorIds.SizeNS,
            StockCursorIds.SizeNESW
        };
        private const uint kCursorGrabDelta = 199958545u;
        private bool mRotateRug;
        /// <summary>
        /// Multicast delegate built through the UINodeShutdown accessors. SetState invokes it with
        /// the new state when it leaves this panel.
        /// </summary>
        private UINodeShutdownCallback mShutdownCallback;
        /// <summary>
        /// Caps how many layer entries are added per update.
        /// </summary>
        private const uint kNewLayersAddedPerUpdate = 10u;

        /// <summary>
        /// Loads the layout into the CAS UI category and takes the window exported with ID 1 as the
        /// singleton. The as-cast gives null if that window is not a CAPCCMAdvanced.
        /// </summary>
        internal static void Load()
        {
            ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("CAPCCMAdvanced", 0u);
            sLayout = UIManager.LoadLayoutAndAddToWindow(resourceKey, UICategory.CAS);
            gSingleton = (sLayout.GetWindowByExportID(1u) as CAPCCMAdvanced);
        }

        /// <summary>
        /// Stops layer population before it drops the singleton. Then it shuts down and disposes
        /// the layout. The null checks let a repeated call skip those steps, but every CursorId
        /// value is still deregistered as a window cursor each time.
        /// </summary>
        private static void Unload()
        {
            if (gSingleton != null)
            {
                gSingleton.StopLayerPopulation();
                gSingleton = null;
            }
            if (sLayout != null)
            {
                sLayout.Shutdown();
                sLayout.Dispose();
                sLayout = null;
            }
            Array values = Enum.GetValues(typeof(CursorId));
            foreach (CursorId id in values)
            {
                UIManager.DeRegisterWindowCursor((uint)id);
            }
        }

        /// <summary>
        /// Sets a static flag that Init reads, so a panel created later opens with the blends
        /// button selected.
        /// </summary>
        public static void SetBlendsButtonToBeSelected(bool selected)
        {
            sBlendsToBeSelected = selected;
        }

        /// <summary>
        /// Builds mBlankPartPreset, a copy of the given preset whose Name is [BLANK] and whose
        /// Opacity is "0". It proceeds only when the parsed entry is a key/value pair whose
        /// dictionary holds a complate under the entry's own key, and when both variables exist.
        /// Name is set before Opacity is looked up, so if Opacity is missing the complate is
        /// already renamed but no preset is stored. If any check fails, mBlankPartPreset keeps its
        /// earlier value.
        /// </summary>
        private void CreateBlankPreset(CASPartPreset preset)
        {
            object presetEntry = SimBuilder.GetPresetEntryFromPresetString(preset.mPresetString);
            if (presetEntry is KeyValuePair<string, Dictionary<string, Complate>>)
            {
                KeyValuePair<string, Dictionary<string, Complate>> entry = (KeyValuePair<string, Dictionary<string, Complate>>)presetEntry;
                Complate complate = null;
                if (entry.Value != null && entry.Value.TryGetValue(entry.Key, out complate))
                {
                    Complate.Variable variable = complate.FindVariable("Name");
                    if (variable != null)
                    {
                        variable.Value = kBlankName;
                        variable = complate.FindVariable("Opacity");
                        if (variable != null)
                        {
                            variable.Value = "0";
                            complate.Process();
                            string presetString = CompositorUtil.GetPresetString(entry);
                            mBlankPartPreset = new CASPartPreset(preset.mPart, presetString);
                        }
                    }
                }
            }
        }

        public void Refresh()
        {
            ICASModel model = Responder.Instance.CASModel;
            // Removing the handler before adding it keeps repeated Refresh calls from registering
            // it twice. The handler also unsubscribes itself after one call.
            model.OnSimOutfitCategoryChanged -= OnOutfitCategoryChanged;
            model.OnSimOutfitCategoryChanged += OnOutfitCategoryChanged;
            mBlankPartPreset = null;
            // Updates the rugs, camera buttons and mRegionButtons for the current species before
            // the region and grids are rebuilt.
            UpdateSpecies();
            SetRegion(sRegion, true);
            CASController.Singleton.RefreshCamera(CASCameraLerp.Fast);
            PopulateCoatsGrid();
            PopulateBlendsPanel(true);
            UpdateSliders();
            // The outfit recorded here is the one SetState restores on exit; the editor itself
            // then works on Everyday outfit 0.
            mInitialOutfitCategory = model.OutfitCategory;
            mInitialOutfitIndex = model.OutfitIndex;
            model.RequestStateOutfit(OutfitCategories.Everyday, 0, null);
        }

        public CAPCCMAdvanced(uint winHandle) : base(winHandle)
        {
        }

        /// <summary>
        /// Resets the highlight mode to None and removes the handlers that InitBin, Init and
        /// SetState or Refresh attach, then disposes the base window.
        /// </summary>
        public override void Dispose()
        {
            ICASModel model = Responder.Instance.CASModel;
            model.HighlightMode = CASHighlightModes.None;

            model.OnCASContentAdded -= OnNewCASPartAdded;
            model.OnSimOutfitIndexChanged -= OnOutfitChanged;
            model.OnPresetAppliedToPart -= OnPostColorShift;

            model.OnSimOutfitCategoryChanged -= OnOutfitCategoryChanged;
            model.OnOutfitSavedDeleted -= OnOutfitSaved;
            base.Dispose();
        }

        public override void Init()
        {
            // Each hide button carries in its Tag the panel it toggles; OnPanelHideClick reads it
            // back from there.
            WindowBase child = GetChildByID(199204864u, true);
            Button button = GetChildByID(199204896u, true) as Button;
            button.Tag = child;
            button.Click += OnPanelHideClick;

            child = GetChildByID(199205120u, true);
            button = (GetChildByID(199205136u, true) as Button);
            button.Tag = child;
            button.Click += OnPanelHideClick;

            mMapPanel = GetChildByID(199205376u, true);
            mMapHideButton = (GetChildByID(199205392u, true) as Button);
            mMapHideButton.Tag = mMapPanel;
            mMapHideButton.Click += OnPanelHideClick;

            button = (GetChildByID(199205393u, true) as Button);
            // Each camera-turn button stores a float angle in its Tag. The paired buttons use the
            // same magnitude with opposite signs, and OnCameraTurnClick unboxes that value.
            button.Tag = -1.2566371f;
            button.Click += OnCameraTurnClick;
            mDogButtons.Add(button);

            button = (GetChildByID(199205394u, true) as Button);
            button.Tag = 1.2566371f;
            button.Click += OnCameraTurnClick;
            mDogButtons.Add(button);

            // The cat and horse turn buttons are looked up with a null check and are added to
            // their lists only when found.
            button = (GetChildByID(199205395u, true) as Button);
            if (button != null)
            {
                button.Tag = -1.2566371f;
                button.Click += OnCameraTurnClick;
                mCatButtons.Add(button);
            }
            button = (GetChildByID(199205396u, true) as Button);
            if (button != null)
            {
                button.Tag = 1.2566371f;
                button.Click += OnCameraTurnClick;
                mCatButtons.Add(button);
            }
            button = (GetChildByID(199205397u, true) as Button);
            if (button != null)
            {
                button.Tag = -1.2566371f;
                button.Click += OnCameraTurnClick;
                mHorseButtons.Add(button);
            }
            button = (GetChildByID(199205398u, true) as Button);
            if (button != null)
            {
                button.Tag = 1.2566371f;
                button.Click += OnCameraTurnClick;
                mHorseButtons.Add(button);
            }
            mColorPickerPositionWindow = GetChildByID(199205632u, true);
            InitBin();
            InitLayer();
            InitMap();
            InitBlendsPanel();
            InitCoatsPanel();
            // UpdateSpecies dereferences the three rug windows and indexes both species
            // dictionaries, so all of them must be set by this point.
            UpdateSpecies();
            // In marking mode the panel opens with region None; otherwise it opens with the last
            // stored sRegion.
            if (sIsMarking)
            {
                SetRegion(eCASPeltLayerRegionFlags.None, true);
            }
            else
            {
                SetRegion(sRegion, true);
            }
            if (sBlendsToBeSelected)
            {
                SetBlendButtonSelected(true);
            }
            // Once a fade ends with the window hidden, OnFadeFinished schedules Unload.
            EffectFinished += OnFadeFinished;
            ICASModel model = Responder.Instance.CASModel;
            // Stored so OnUndoRedo can tell whether an undo or redo changed the species.
            mSpecies = model.Species;
            model.OnSimOutfitIndexChanged += OnOutfitChanged;
            model.OnOutfitSavedDeleted += OnOutfitSaved;
        }

        /// <summary>
        /// First hides every species-specific rug, button and panel, then shows the set for the
        /// current species; LittleDog uses the dog set. For a species outside the switch nothing is
        /// shown and mRegionButtons keeps its old contents. Only the horse case switches the panel
        /// to layers when the blends sub-panel is visible.
        /// </summary>
        private void UpdateSpecies()
        {
            var value = Responder.Instance.CASModel.Species;
            WindowBase windowBase = null;
            WindowBase windowBase2 = null;
            mDogRug.Visible = false;
            mCatRug.Visible = false;
            mHorseRug.Visible = false;
            foreach (Button current in mHorseButtons)
            {
                current.Visible = (value == CASAgeGenderFlags.Horse);
            }
            foreach (Button current2 in mCatButtons)
            {
                current2.Visible = (value == CASAgeGenderFlags.Cat);
            }
            foreach (Button current3 in mDogButtons)
            {
                current3.Visible = (value == CASAgeGenderFlags.Dog || value == CASAgeGenderFlags.LittleDog);
            }
            mSpeciesLayerButtons[CASAgeGenderFlags.Dog].Visible = false;
            mSpeciesLayerButtons[CASAgeGenderFlags.Horse].Visible = false;
            mSpeciesLayerButtons[CASAgeGenderFlags.Cat].Visible = false;
            mSpeciesRegionPanel[CASAgeGenderFlags.Dog].Visible = false;
            mSpeciesRegionPanel[CASAgeGenderFlags.Horse].Visible = false;
            mSpeciesRegionPanel[CASAgeGenderFlags.Cat].Visible = false;
            switch (value)
            {
                case CASAgeGenderFlags.Horse:
                    mHorseRug.Visible = true;
                    if (mBlendsSubPanel.Visible)
                    {
                        SetLayersButtonSelected(true);
                    }
                    windowBase = mSpeciesRegionPanel[CASAgeGenderFlags.Horse];
                    windowBase2 = mSpeciesLayerButtons[CASAgeGenderFlags.Horse];
                    mRotateRug = false;
                    break;
                case CASAgeGenderFlags.Cat:
                    mCatRug.Visible = true;
                    windowBase = mSpeciesRegionPanel[CASAgeGenderFlags.Cat];
                    windowBase2 = mSpeciesLayerButtons[CASAgeGenderFlags.Cat];
                    mRotateRug = false;
                    break;
                case CASAgeGenderFlags.Dog:
                case CASAgeGenderFlags.LittleDog:
                    mDogRug.Visible = true;
                    windowBase = mSpeciesRegionPanel[CASAgeGenderFlags.Dog];
                    windowBase2 = mSpeciesLayerButtons[CASAgeGenderFlags.Dog];
                    mRotateRug = false;
                    break;
            }
            if (windowBase2 != null)
            {
                windowBase2.Visible = true;
            }
            if (windowBase != null)
            {
                windowBase.Visible = true;
                mRegionButtons.Clear();
                Array values = Enum.GetValues(typeof(eCASPeltLayerRegionFlags));
                foreach (eCASPeltLayerRegionFlags current4 in values)
                {
                    // A region button is the child whose ID equals the region enum value. Values
                    // with no matching child are skipped. The remove-then-add keeps repeated calls
                    // from stacking click handlers.
                    Button button = windowBase.GetChildByID((uint)current4, true) as Button;
                    if (button != null)
                    {
                        mRegionButtons.Add(button);
                        button.Click -= OnRegionButtonClick;
                        button.Click += OnRegionButtonClick;
                    }
                }
            }
        }

        private UIImage GetThumbnailImage(CASPart part)
        {
            // Masks the part's age/gender/species flags with a fixed constant. A fur part with no
            // pelt region also gets an extra flag OR'd in, so it asks for a different thumbnail
            // than region layers.
            uint ageGenderSpecies = (uint)((uint)part.AgeGenderSpecies & 4294959103u);
            if (part.BodyType == BodyTypes.Fur && part.PeltRegion == eCASPeltLayerRegionFlags.None)
            {
                ageGenderSpecies |= 8192u;
            }
            ResourceKey part2 = BaseKeyFromResourceKey(part.Key);
            // The thumbnail key uses the part's base resource key, index -1, the body type as a
            // uint and the adjusted flags, at Large size.
            ThumbnailKey key = new ThumbnailKey(part2, -1, (uint)part.BodyType, ageGenderSpecies, ThumbnailSize.Large);
            return UIManager.GetCASThumbnailImage(key);
        }

        /// <summary>
        /// Returns kInvalidCASPart when no layer is selected or when the selected tag is not a
        /// ComparableCASPart.
        /// </summary>
        private CASPart GetWornPart()
        {
            ComparableCASPart comparableCASPart = mLayerGrid.SelectedTag as ComparableCASPart;
            if (comparableCASPart == null)
            {
                return kInvalidCASPart;
            }
            return comparableCASPart.CASPart;
        }

        /// <summary>
        /// One-shot handler: SetState subscribes it on each entry, and it unsubscribes itself after
        /// it triggers the animation.
        /// </summary>
        private void OnSimPreviewLoadFinished()
        {
            ICASModel model = Responder.Instance.CASModel;
            model.TriggerAdvancedModeAnimation();
            model.OnSimPreviewLoadFinished -= OnSimPreviewLoadFinished;
        }

        /// <summary>
        /// The two RequestUndo calls run together and the flag is reset right after, so only one
        /// save event is treated this way.
        /// </summary>
        private void OnOutfitSaved()
        {
            if (mUndoOnDelete)
            {
                Responder.Instance.CASModel.RequestUndo();
                Responder.Instance.CASModel.RequestUndo();
                mUndoOnDelete = false;
            }
            else
            {
                PopulateCoatsGrid();
            }
        }

        /// <summary>
        /// Unsubscribes itself, so only the first category change after Refresh or SetState
        /// repopulates the layer grid.
        /// </summary>
        private void OnOutfitCategoryChanged(OutfitCategories category)
        {
            ICASModel model = Responder.Instance.CASModel;
            model.OnSimOutfitCategoryChanged -= OnOutfitCategoryChanged;
            PopulateLayerGrid();
        }

        private void OnPanelHideClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            WindowBase windowBase = sender.Tag as WindowBase;
            // A selected hide button means the panel is hidden, so visibility is the inverse of
            // ButtonSelected.
            windowBase.Visible = !eventArgs.ButtonSelected;
            if (windowBase.Visible)
            {
                // Reopening the map panel also selects the layers button.
                if (sender.ID == 199205392u)
                {
                    SetLayersButtonSelected(true);
                }
                Audio.StartSound("ui_hardwindow_open");
                sender.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/CAP/FBDAdvanced:Minimize", new object[0]);
            }
            else
            {
                Audio.StartSound("ui_hardwindow_close");
                sender.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/CAP/FBDAdvanced:Maximize", new object[0]);
            }
        }

        private void OnCameraTurnClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Only works for the buttons wired in Init, whose Tag holds a boxed float; unboxing
            // any other Tag throws InvalidCastException.
            CASPuck.TryRotateSimTowards((float)sender.Tag);
        }

        private void OnOutfitChanged(int index)
        {
            // Clears the layer selection before the grid is refilled for the new outfit.
            mLayerGrid.SelectedItem = -1;
            PopulateLayerGrid();
            PopulateBlendsPanel(false);
            UpdateSliders();
        }

        private void OnUndoRedo()
        {
            // Any drag in progress is cancelled first, because the layer grid is about to be
            // rebuilt from the restored state.
            UIManager.CancelAnyDragDrop();
            mLayerDragging = false;
            ClearClickEvent();
            PopulateLayerGrid();
            // The blends panel is fully rebuilt only when the undo or redo changed the species.
            // mSpecies is updated after this comparison, so the next call compares against the new
            // species.
            PopulateBlendsPanel(mSpecies != Responder.Instance.CASModel.Species);
            UpdateSliders();
            mSpecies = Responder.Instance.CASModel.Species;
            PopulateCoatsGrid();
        }

        private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            if (!Visible)
            {
                // Unload disposes the layout that holds this window. It runs as a one-shot
                // simulator task instead of inside this window's own event handler.
                Simulator.AddObject(new OneShotFunctionTask(Unload));
                CASController.Singleton.Activate(true);
            }
        }

        /// <summary>
        /// Maps a picked body region to the matching pelt region. For example, a click on TailTip
        /// calls SetRegion(TailTip). Pick regions not listed leave None and the click is ignored.
        /// </summary>
        public void OnSimClicked(CASPickData casPickData)
        {
            eCASPeltLayerRegionFlags peltRegion = eCASPeltLayerRegionFlags.None;
            switch (casPickData.ccmBodyRegion)
            {
                case CCMAdvancedPickRegions.HandL:
                    peltRegion = eCASPeltLayerRegionFlags.LeftHand;
                    break;
                case CCMAdvancedPickRegions.HandR:
                    peltRegion = eCASPeltLayerRegionFlags.RightHand;
                    break;
                case CCMAdvancedPickRegions.FootL:
                    peltRegion = eCASPeltLayerRegionFlags.LeftFoot;
                    break;
                case CCMAdvancedPickRegions.FootR:
                    peltRegion = eCASPeltLayerRegionFlags.RightFoot;
                    break;
                case CCMAdvancedPickRegions.Head:
                    peltRegion = eCASPeltLayerRegionFlags.Head;
                    break;
                case CCMAdvancedPickRegions.Chest:
                    peltRegion = eCASPeltLayerRegionFlags.Chest;
                    break;
                case CCMAdvancedPickRegions.Back:
                    peltRegion = eCASPeltLayerRegionFlags.Back;
                    break;
                case CCMAdvancedPickRegions.TailBase:
                    peltRegion = eCASPeltLayerRegionFlags.TailBase;
                    break;
                case CCMAdvancedPickRegions.TailTip:
                    peltRegion = eCASPeltLayerRegionFlags.TailTip;
                    break;
                case CCMAdvancedPickRegions.UnderBelly:
                    peltRegion = eCASPeltLayerRegionFlags.UnderBelly;
                    break;
            }
            if (peltRegion != eCASPeltLayerRegionFlags.None)
            {
                SetRegion(peltRegion);
            }
        }

        /// <summary>
        /// Has three paths. Top state None runs the shutdown callback and unloads at once, without
        /// restoring the outfit. Any other state outside CCMAdvanced ends the session. CCMAdvanced
        /// starts one.
        /// </summary>
        public void SetState(CASState state)
        {
            ICASModel model = Responder.Instance.CASModel;
            if (state.mTopState == CASTopState.None)
            {
                if (mShutdownCallback != null)
                {
                    mShutdownCallback(state);
                }
                Unload();
                return;
            }
            if (state.mTopState != CASTopState.CCMAdvanced)
            {
                // The undo/redo handlers are removed here because they were added when the session
                // started.
                model.SelectionIndex = 0u;
                model.UndoSelected -= OnUndoRedo;
                model.RedoSelected -= OnUndoRedo;
                switch (state.mTopState)
                {
                    case CASTopState.CreateAPet:
                        CASSheetWindow.AutoVisible = false;
                        break;
                    case CASTopState.CreateASim:
                        CASSheetWindow.AutoVisible = false;
                        break;
                    case CASTopState.Collar:
                    case CASTopState.Tack:
                        CAPTackCollarSheet.AutoVisible = false;
                        break;
                }
                if (mShutdownCallback != null)
                {
                    mShutdownCallback(state);
                }
                // Clears the undo block set on entry, then returns the sim to the outfit saved at
                // session start.
                model.RequestClearUndoBlock();
                model.RequestStateOutfit(mInitialOutfitCategory, mInitialOutfitIndex, null);
                // A panel that is already hidden will not fire a fade, so it reactivates the
                // controller and unloads directly. A visible one fades out and is unloaded by
                // OnFadeFinished.
                if (!Visible)
                {
                    CASController.Singleton.Activate(true);
                    Unload();
                    return;
                }
                if (CASPuck.Instance != null)
                {
                    CASPuck.Instance.HideAdvancedCAPPuck();
                }
                Audio.StartSound("ui_style_close");
                Visible = false;
                return;
            }
            // Remove-then-add keeps repeated entries from registering the undo/redo handlers
            // twice.
            model.UndoSelected -= OnUndoRedo;
            model.RedoSelected -= OnUndoRedo;
            model.UndoSelected += OnUndoRedo;
            model.RedoSelected += OnUndoRedo;
            CASController.Singleton.mCurrUINode = this;
            // Paired with RequestClearUndoBlock when SetState leaves for another state.
            model.RequestSetUndoBlock();
            model.OnSimOutfitCategoryChanged -= OnOutfitCategoryChanged;
            model.OnSimOutfitCategoryChanged += OnOutfitCategoryChanged;
            mInitialOutfitCategory = model.OutfitCategory;
            mInitialOutfitIndex = model.OutfitIndex;
            model.RequestStateOutfit(OutfitCategories.Everyday, 0, null);
            model.OnSimPreviewLoadFinished += OnSimPreviewLoadFinished;
            Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.CCMAdvanced);
            model.HighlightMode = CASHighlightModes.MarkingRegionMarks;
            // The puck state follows the CAS mode: Tack mode gives Tack, Collar mode gives Collar,
            // and any other mode gives CreateAPet.
            CASTopState topState = CASTopState.CreateAPet;
            if (model.CASMode == CASMode.Tack)
            {
                topState = CASTopState.Tack;
            }
            else
            {
                if (model.CASMode == CASMode.Collar)
                {
                    topState = CASTopState.Collar;
                }
            }
            CASPuck.Instance.ShowAdvancedCAPPuck(new CASState(topState, CASMidState.Coat, CASPhysicalState.CCMSummary, CASClothingState.None));
        }

        /// <summary>
        /// fastTransition is ignored; the panel always plays the open sound and becomes visible.
        /// </summary>
        public void Activate(bool fastTransition)
        {
            Audio.StartSound("ui_style_open");
            Visible = true;
        }
        
        /// <summary>
        /// Locks on this instance while combining or removing, so concurrent subscriptions do not
        /// lose a delegate.
        /// </summary>
        public event UINodeShutdownCallback UINodeShutdown
        {
            add
            {
                lock (this)
                {
                    mShutdownCallback = (UINodeShutdownCallback)Delegate.Combine(mShutdownCallback, value);
                }
            }
            remove
            {
                lock (this)
                {
                    mShutdownCallback = (UINodeShutdownCallback)Delegate.Remove(mShutdownCallback, value);
                }
            }
        }

        private void InitBin()
        {
            ICASModel model = Responder.Instance.CASModel;
            mBinGrid = (GetChildByID(199204869u, true) as ItemGrid);
            mBinGrid.Tag = 0;
            mBinGrid.ItemClicked += OnBinGridItemClicked;
            mBinGrid.ForceCellTooltips = CASController.Singleton.DebugTooltips;
            mMarkingsButtons[0] = (GetChildByID(199204880u, true) as Button);
            mMarkingsButtons[0].Click += OnGridCategoryClick;
            mMarkingsButtons[1] = (GetChildByID(199204885u, true) as Button);
            mMarkingsButtons[1].Click += OnGridCategoryClick;
            mRegionsButtons[0] = (GetChildByID(199204881u, true) as Button);
            mRegionsButtons[0].Click += OnGridCategoryClick;
            int buttonIndex = 1;
            // The loop runs three times. Because buttonIndex is incremented on the second line,
            // the three consecutive IDs land in slots 1, 2 and 3.
            for (uint buttonId = 199204886u; buttonId <= 199204888u; buttonId += 1u)
            {
                mRegionsButtons[buttonIndex] = (GetChildByID(buttonId, true) as Button);
                mRegionsButtons[buttonIndex++].Click += OnGridCategoryClick;
            }
            model.OnCASContentAdded += OnNewCASPartAdded;
        }

        /// <summary>
        /// Refills the bin grid whenever the model reports new CAS content.
        /// </summary>
        private void OnNewCASPartAdded()
        {
            PopulateBinGrid();
        }

        /// <summary>
        /// Either markings button switches to region None. Every other category button reselects
        /// the stored sRegion. Both paths pass false as the second argument.
        /// </summary>
        private void OnGridCategoryClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (sender == mMarkingsButtons[0] || sender == mMarkingsButtons[1])
            {
                SetRegion(eCASPeltLayerRegionFlags.None, false);
            }
            else
            {
                SetRegion(sRegion, false);
            }
        }
    }
}
