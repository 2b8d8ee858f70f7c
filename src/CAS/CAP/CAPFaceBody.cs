/*
 * Drives the pet CAS panel for picking face, ears, body or whole face-and-body blend presets
 * through one shared layout instance. Load creates the layout and gSingleton. Init wires the
 * preset grid, the species-specific advanced button and the model events. SetState then either
 * repopulates the grid for a detail state, or raises UINodeShutdown and unloads the panel, fading
 * out first when a fade effect exists. For dogs and little dogs on the ears view, picking an
 * ears-up or ears-down preset swaps the worn ear CAS part instead of only applying the blend, and
 * mbUsingUpEarPart tracks which part is worn across clicks, undo and redo.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS.CAP
{
    public class CAPFaceBody : CASFacialBlendPanel, ICASUINode
    {
        public event UINodeShutdownCallback UINodeShutdown;

        /// <summary>
        /// Window IDs looked up in the layout; only one of the three advanced buttons is used,
        /// chosen by species in Init.
        /// </summary>
        private enum ControlIDs : uint
        {
            TitleText = 0x218491F1u,
            PresetsGrid = 0x218491F2u,
            AdvancedButtonDog = 0x218491F3u,
            AdvancedButtonCat = 0x218491F4u,
            AdvancedButtonHorse = 0x218491F5u,
            ItemThumbnailWindow = 0x20u,
            ItemCustom = 0x23u,
            ItemWardrobe = 0x29u
        }

        /// <summary>
        /// Body type whose worn parts IsUpEarPart inspects.
        /// </summary>
        private const BodyTypes kEarsBodyType = (BodyTypes)49u;

        /// <summary>
        /// Converted to the group id of the ear part keys built by SwitchEarCASPart.
        /// </summary>
        private const ProductVersion kEarPartProductVersion = (ProductVersion)512;

        /// <summary>
        /// Resource type placed in the key of the ear CAS part built by SwitchEarCASPart.
        /// </summary>
        private const uint kCASPartResourceType = 55242443u;

        /// <summary>
        /// Region masks passed to PopulatePresetsGrid, one for each detail state handled in
        /// SetFaceBodyCategory.
        /// </summary>
        private const FacialBlend.PresetFacialRegions kFaceRegions = (FacialBlend.PresetFacialRegions)192;

        private const FacialBlend.PresetFacialRegions kEarsRegions = (FacialBlend.PresetFacialRegions)16;

        private const FacialBlend.PresetFacialRegions kBodyRegions = (FacialBlend.PresetFacialRegions)58368;

        private const FacialBlend.PresetFacialRegions kFaceBodyRegions = (FacialBlend.PresetFacialRegions)2090967;

        private Text mTitleText;

        private ItemGrid mPresetsGrid;

        private Button mAdvancedButton;

        private FadeEffect mFadeEffect;

        /// <summary>
        /// Layout fade duration, kept so that Activate and OnFadeFinished can restore it after a
        /// fast transition has set it to zero.
        /// </summary>
        private float mFadeTime;

        /// <summary>
        /// True only while the Ears view is shown for a Dog or LittleDog; turns on the ear part
        /// swap in OnBlendPresetsGridSelect and the re-check after undo and redo.
        /// </summary>
        private bool mbCheckEarPartSwap;

        /// <summary>
        /// Whether the up ear part is worn; updated by preset clicks and read back from the model
        /// by IsUpEarPart on entering Ears, on undo and on redo.
        /// </summary>
        private bool mbUsingUpEarPart;

        private CASPart mCurrentCASPart;

        private static Layout sFaceBodyLayout;

        /// <summary>
        /// Set by Load from export ID 1 of the layout and cleared by Unload, so it is null while
        /// the panel is not loaded.
        /// </summary>
        internal static CAPFaceBody gSingleton;

        internal static void Load()
        {
            // Loads the layout into the CAS UI category and takes the panel window from it;
            // gSingleton is only usable after this runs.
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CAPFaceBody", 0u);
            sFaceBodyLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);
            gSingleton = sFaceBodyLayout.GetWindowByExportID(1) as CAPFaceBody;
        }

        private static void Unload()
        {
            // Both references are cleared, so a second call does nothing.
            if (gSingleton != null)
            {
                gSingleton = null;
            }
            if (sFaceBodyLayout != null)
            {
                sFaceBodyLayout.Shutdown();
                sFaceBodyLayout.Dispose();
                sFaceBodyLayout = null;
            }
        }

        public CAPFaceBody(uint winHandle)
            : base(winHandle)
        {
        }

        public override void Init()
        {
            // Keeps the first FadeEffect in EffectList; if there is none, mFadeEffect stays null
            // and SetState unloads without fading.
            foreach (object effect in EffectList)
            {
                mFadeEffect = effect as FadeEffect;
                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }
            FadeTransitionFinished += OnFadeFinished;
            base.Init();
            mTitleText = GetChildByID((uint)ControlIDs.TitleText, true) as Text;
            mPresetsGrid = GetChildByID((uint)ControlIDs.PresetsGrid, true) as ItemGrid;
            mPresetsGrid.ItemClicked += OnBlendPresetsGridSelect;
            mPresetsGrid.ForceCellTooltips = CASController.Singleton.DebugTooltips;
            ICASModel model = Responder.Instance.CASModel;
            // Horse and Cat get their own button; every other species, dogs included, uses the dog
            // button.
            switch (model.Species)
            {
                case CASAgeGenderFlags.Horse:
                    mAdvancedButton = GetChildByID((uint)ControlIDs.AdvancedButtonHorse, true) as Button;
                    break;
                case CASAgeGenderFlags.Cat:
                    mAdvancedButton = GetChildByID((uint)ControlIDs.AdvancedButtonCat, true) as Button;
                    break;
                default:
                    mAdvancedButton = GetChildByID((uint)ControlIDs.AdvancedButtonDog, true) as Button;
                    break;
            }
            mAdvancedButton.Visible = true;
            mAdvancedButton.Click += OnAdvancedModeClick;
            CAPFBDBasic.gSingleton.SetLongPanel(false);
            // These three subscriptions are removed in Dispose; the undo and redo handlers are
            // added and removed by SetState instead.
            model.OnSimFaceRandomized += OnSimFaceRandomized;
            model.OnCASPartAdded += OnCASPartAdded;
            model.OnSimSpeciesChanged += OnSimSpeciesChanged;
        }

        public override void Dispose()
        {
            Responder.Instance.CASModel.OnSimFaceRandomized -= OnSimFaceRandomized;
            Responder.Instance.CASModel.OnCASPartAdded -= OnCASPartAdded;
            Responder.Instance.CASModel.OnSimSpeciesChanged -= OnSimSpeciesChanged;
            base.Dispose();
        }

        private void OnSimSpeciesChanged(CASAgeGenderFlags species)
        {
            // Re-runs the category setup for the current state so the grid and the ear swap flag
            // match the new species.
            SetFaceBodyCategory(CASController.Singleton.CurrentState.mPhysicalState);
        }

        private void OnBlendPresetsGridSelect(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            // Example: with down ears worn, clicking a blend named DogEarsUp (lowercased, it
            // contains earsup) swaps to the up part and applies the blend at full strength 1,
            // skipping OnPresetsGridSelect. A second ears-up click while up ears are worn falls
            // through to the normal preset path.
            if (mbCheckEarPartSwap)
            {
                CompoundBlend blend = itemClicked.mTag as CompoundBlend;
                if (blend.Name.ToLower().Contains("earsup") && !mbUsingUpEarPart)
                {
                    SwitchEarCASPart(true, blend, 1f);
                    mbUsingUpEarPart = true;
                    return;
                }
                if (blend.Name.ToLower().Contains("earsdown") && mbUsingUpEarPart)
                {
                    SwitchEarCASPart(false, blend, 1f);
                    mbUsingUpEarPart = false;
                    return;
                }
                OnPresetsGridSelect(sender, itemClicked);
                return;
            }
            OnPresetsGridSelect(sender, itemClicked);
        }

        private void OnCASPartGridSelect(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            CASPartPreset preset = itemClicked.mTag as CASPartPreset;
            // Requests the part only when it differs from the last part reported through
            // OnCASPartAdded; the click sound plays either way.
            if (preset != null && preset.mPart.Key != mCurrentCASPart.Key)
            {
                Responder.Instance.CASModel.RequestAddCASPart(preset.mPart, preset.mPresetString);
            }
            Audio.StartSound("ui_tertiary_button");
        }

        private void OnSimFaceRandomized()
        {
            // The face has changed, so no preset stays highlighted.
            mPresetsGrid.SelectedItem = -1;
        }

        private void OnCASPartAdded(CASPart part)
        {
            mCurrentCASPart = part;
        }

        private void OnUndo()
        {
            // Undo may have restored the other ear part, so the worn part is read back from the
            // model and the grid highlight is cleared.
            if (mbCheckEarPartSwap)
            {
                mbUsingUpEarPart = IsUpEarPart();
            }
            mPresetsGrid.SelectedItem = -1;
        }

        private void OnRedo()
        {
            // Same re-check as OnUndo, for the state restored by redo.
            if (mbCheckEarPartSwap)
            {
                mbUsingUpEarPart = IsUpEarPart();
            }
            mPresetsGrid.SelectedItem = -1;
        }

        private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            // Visible is false here only after SetState started the fade-out; Unload is queued on
            // a simulator one-shot task instead of running inside this handler.
            if (!Visible)
            {
                Simulator.AddObject(new OneShotFunctionTask(new Function(Unload)));
                return;
            }
            // Restores the normal duration after a fast Activate and shows the pet sheet's
            // randomize shape button again.
            mFadeEffect.Duration = mFadeTime;
            Button randomizeButton = CAPPetSheet.gSingleton.RandomizeShapeButton;
            randomizeButton.Visible = true;
        }

        private void OnAdvancedModeClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            // Records the current detail state, then switches the top state to FBDAdvanced with
            // every sub-state cleared.
            CAPFBDAdvanced.sStartState = CASController.Singleton.CurrentState.mPhysicalState;
            CASController.Singleton.SetCurrentState(new CASState(CASTopState.FBDAdvanced, CASMidState.None, CASPhysicalState.None, CASClothingState.None));
            args.Handled = true;
        }

        public static void SwitchEarCASPart(bool bUseUpEarPart, CompoundBlend blend, float blendAmount)
        {
            ICASModel model = Responder.Instance.CASModel;
            string partName = "";
            // Child selects the c names and other ages the a names; Dog selects d and any other
            // species l. For example, an adult Dog going up gives adEarsUp. Within this class the
            // swap is enabled only for Dog and LittleDog, so the l names serve LittleDog here.
            if (bUseUpEarPart)
            {
                if (model.Age == CASAgeGenderFlags.Child)
                {
                    partName = model.Species == CASAgeGenderFlags.Dog ? "cdEarsUp" : "clEarsUp";
                }
                else
                {
                    partName = model.Species == CASAgeGenderFlags.Dog ? "adEarsUp" : "alEarsUp";
                }
            }
            else if (model.Age == CASAgeGenderFlags.Child)
            {
                partName = model.Species == CASAgeGenderFlags.Dog ? "cdEarsDown" : "clEarsDown";
            }
            else
            {
                partName = model.Species == CASAgeGenderFlags.Dog ? "adEarsDown" : "alEarsDown";
            }
            // The key instance is the 64-bit hash of the part name, with the fixed CAS part type
            // and the group from kEarPartProductVersion; the part and the blend are requested
            // together.
            CASPart part = new CASPart(new ResourceKey(ResourceUtils.HashString64(partName), kCASPartResourceType, ResourceUtils.ProductVersionToGroupId(kEarPartProductVersion)));
            model.RequestAddCASPartAndApplyBlend(part, blend, blendAmount);
        }

        public static bool IsUpEarPart()
        {
            // Expects at least one worn ears part, because indexing an empty list throws. Only the
            // first part is compared, against the hash of the up name for the current age and
            // species; any other part, the down one included, gives false.
            List<CASPart> wornParts = Responder.Instance.CASModel.GetWornParts(kEarsBodyType);
            CASPart earPart = wornParts[0];
            if (Responder.Instance.CASModel.Age == CASAgeGenderFlags.Child)
            {
                if (Responder.Instance.CASModel.Species == CASAgeGenderFlags.Dog)
                {
                    return earPart.Key.InstanceId == ResourceUtils.HashString64("cdEarsUp");
                }
                return earPart.Key.InstanceId == ResourceUtils.HashString64("clEarsUp");
            }
            if (Responder.Instance.CASModel.Species == CASAgeGenderFlags.Dog)
            {
                return earPart.Key.InstanceId == ResourceUtils.HashString64("adEarsUp");
            }
            return earPart.Key.InstanceId == ResourceUtils.HashString64("alEarsUp");
        }

        public void SetState(CASState state)
        {
            switch (state.mPhysicalState)
            {
                case CASPhysicalState.None:
                    // None closes the panel: the selection index is reset unless the Designer top
                    // state is active, undo and redo handlers are dropped, listeners are told, and
                    // the layout unloads at once without fading.
                    if (state.mTopState != CASTopState.Designer)
                    {
                        Responder.Instance.CASModel.SelectionIndex = 0u;
                    }
                    Responder.Instance.CASModel.UndoSelected -= OnUndo;
                    Responder.Instance.CASModel.RedoSelected -= OnRedo;
                    if (UINodeShutdown != null)
                    {
                        UINodeShutdown(state);
                    }
                    Unload();
                    return;
                case CASPhysicalState.Face:
                case CASPhysicalState.Ears:
                case CASPhysicalState.Body:
                case CASPhysicalState.FaceBody:
                    // Remembers the last detail state and makes this panel the controller's
                    // current node.
                    CAPFBDBasic.sLastFBDetailsState = state.mPhysicalState;
                    // Removing before adding keeps a single subscription for each handler, even
                    // when SetState runs for several detail states in a row.
                    Responder.Instance.CASModel.UndoSelected -= OnUndo;
                    Responder.Instance.CASModel.RedoSelected -= OnRedo;
                    CASController.Singleton.mCurrUINode = this;
                    Responder.Instance.CASModel.UndoSelected += OnUndo;
                    Responder.Instance.CASModel.RedoSelected += OnRedo;
                    SetFaceBodyCategory(state.mPhysicalState);
                    return;
                default:
                    // Any other state leaves the panel, after the undo and redo handlers are
                    // dropped and listeners are told.
                    Responder.Instance.CASModel.UndoSelected -= OnUndo;
                    Responder.Instance.CASModel.RedoSelected -= OnRedo;
                    if (UINodeShutdown != null)
                    {
                        UINodeShutdown(state);
                    }
                    bool fadeOut = true;
                    // Of the states that can reach this point, Eyes and Snout skip the fade and
                    // unload at once.
                    switch (state.mPhysicalState)
                    {
                        case CASPhysicalState.Eyes:
                        case CASPhysicalState.Face:
                        case CASPhysicalState.Snout:
                        case CASPhysicalState.Ears:
                        case CASPhysicalState.Body:
                        case CASPhysicalState.FaceBody:
                            fadeOut = false;
                            break;
                    }
                    // With no fade effect, or when already hidden, Unload runs now; otherwise
                    // hiding starts the fade, and OnFadeFinished unloads once it ends.
                    if (mFadeEffect == null || !fadeOut || !Visible)
                    {
                        Unload();
                        return;
                    }
                    Visible = false;
                    return;
            }
        }

        public void Activate(bool fastTransition)
        {
            if (mFadeEffect != null)
            {
                // A fast transition sets the fade to zero; OnFadeFinished restores mFadeTime
                // afterwards.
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

        private void SetFaceBodyCategory(CASPhysicalState physicalState)
        {
            // Each detail state sets the ear swap flag, the camera (face for Face and Ears, full
            // body for the others), the preset regions and the title, then clears the grid
            // selection.
            switch (physicalState)
            {
                case CASPhysicalState.Face:
                    mbCheckEarPartSwap = false;
                    CASController.Singleton.SetFaceCam(true);
                    PopulatePresetsGrid(mPresetsGrid, kFaceRegions);
                    mTitleText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/CAP/Face:Title");
                    mPresetsGrid.SelectedItem = -1;
                    return;
                case CASPhysicalState.Ears:
                    CASAgeGenderFlags species = Responder.Instance.CASModel.Species;
                    // Only Dog and LittleDog check the swap; the worn part is read now so the
                    // first click knows which direction means a swap.
                    mbCheckEarPartSwap = species == CASAgeGenderFlags.Dog || species == CASAgeGenderFlags.LittleDog;
                    if (mbCheckEarPartSwap)
                    {
                        mbUsingUpEarPart = IsUpEarPart();
                    }
                    CASController.Singleton.SetFaceCam(true);
                    PopulatePresetsGrid(mPresetsGrid, kEarsRegions);
                    mTitleText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/CAP/Ears:Title");
                    mPresetsGrid.SelectedItem = -1;
                    return;
                case CASPhysicalState.Body:
                    mbCheckEarPartSwap = false;
                    CASController.Singleton.SetFullbodyCam(true);
                    PopulatePresetsGrid(mPresetsGrid, kBodyRegions);
                    mTitleText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/CAP/Body:Title");
                    mPresetsGrid.SelectedItem = -1;
                    return;
                case CASPhysicalState.FaceBody:
                    mbCheckEarPartSwap = false;
                    CASController.Singleton.SetFullbodyCam(true);
                    PopulatePresetsGrid(mPresetsGrid, kFaceBodyRegions);
                    mTitleText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/CAP/FaceBody:Title");
                    mPresetsGrid.SelectedItem = -1;
                    return;
                default:
                    return;
            }
        }
    }
}
