/*
 * Runs the basics page of the create-a-sim editor. The page covers the first and last name fields,
 * the gender and age buttons, a skin tone ramp picker and slider, the body shape sliders, and an
 * occult type popup with ghost death and fairy wing sub-panels. Load builds the layout and stores
 * the window in gSingleton, and Init binds the controls and hooks handlers to the shared ICASModel
 * and CASController. User edits go to the model through setters and Request calls. Model events
 * come back through UpdateFromModel, which queues a simulator task that waits for the model to
 * stop processing and then refreshes the controls. SetState and Activate show or hide the page,
 * and leaving it ends in Unload, either at once or after the fade effect finishes.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.UI.Hud;
using AppDomain = System.AppDomain;
using StopWatch = Sims3.SimIFace.StopWatch;
using EventArgs = System.EventArgs;

namespace Sims3.UI.CAS
{
    /// <summary>
    /// CAS Basics page
    /// </summary>
    public class CASBasics : Window, ICASUINode
    {
        #region Constants

        /// <summary>
        /// Icon names are matched to the model's death type names by position in PopulateGhostGrid:
        /// the nth name returned by GetDeathTypeNames gets the nth icon here. A death type past the
        /// end of this array keeps the button's default icon.
        /// </summary>
        private static string[] mGhostDeathNames = new string[] { "GhostDeath01", "GhostDeath02", "GhostDeath03", "GhostDeath04", "GhostDeath05", "GhostDeath06", "GhostDeath07", "GhostDeath09", "GhostDeath10", "GhostDeath11", "GhostDeath12", "GhostDeath13", "GhostDeath_by_freezing", "GhostDeath_BluntForce", "GhostDeath_Ranting", "GhostDeath_Shark", "GhostDeath_Scuba", "GhostDeath_Dehydration", "GhostDeath_Causality", "GhostDeath_JetPack", "GhostDeath_Hologram" };
        /// <summary>
        /// Indexed by the integer value of a WingTypes member in PopulateFairyWingItemGrid, for any
        /// age other than Child. For example, a wing type whose value is 3 gets "FairyWings04".
        /// </summary>
        private static string[] mAdultWingIconNames = new string[] { "FairyWings01", "FairyWings02", "FairyWings03", "FairyWings04", "FairyWings05", "FairyWings06" };
        /// <summary>
        /// Used in place of the adult array when the model's age is exactly Child, indexed the same
        /// way by the WingTypes value.
        /// </summary>
        private static string[] mChildWingIconNames = new string[] { "FairyWings07", "FairyWings08", "FairyWings09", "FairyWings10", "FairyWings11", "FairyWings12" };
        /// <summary>
        /// Static, so it outlives a single page instance. DoSelectOccultType shows the werewolf
        /// notification while this is false and then sets it, so later Load and Unload cycles in
        /// the same run do not show it again.
        /// </summary>
        private static bool mShowedWerewolfMsg = false;
        /// <summary>
        /// The three prefixes are prepended by LocalizeString, LocalizeEP07String and
        /// LocalizeEP07Tooltip to build full localization keys. For example,
        /// LocalizeEP07String("Witch") looks up "UI/Controllers/CasBasicsEP07:Witch".
        /// </summary>
        private const string kPrefix = "UI/Controllers/CasBasics:";
        private const string kEP07Prefix = "UI/Controllers/CasBasicsEP07:";
        private const string kEP07TooltipPrefix = "UI/Tooltip/CAS/CasBasicsEP07:";
        /// <summary>
        /// GetMaxNameLength returns one of these two limits, and Init applies it as MaxTextLength
        /// to both name fields.
        /// </summary>
        private const int kMaxNameLengthNormal = 13;
        private const int kMaxNameLengthShort = 10;
        /// <summary>
        /// Slider positions run from 0 to 256 and are divided by kSliderMaxFloat to get model
        /// values in the 0 to 1 range, so 192 becomes 0.75. The half values mark the centre of the
        /// thin/heavy slider, where both thin and fat are 0.
        /// </summary>
        private const int kSliderMaxValue = 256;
        private const float kSliderMaxFloat = 256;
        private const int kSliderHalfValue = 128;
        protected const float kSliderHalfFloat = 128;
        /// <summary>
        /// Instance part of the resource key that Init builds for mBreastSizeBlendData.
        /// </summary>
        private const long kBreastSliderInstanceID = 6997618900402679873L;
        /// <summary>
        /// Layout metrics for SetupWindowHeightFromVisibleSliderCount. The bottom of the panel is
        /// 438 plus 50 per visible slider holder, and holders are stacked from y = 30 in steps of
        /// 50. With three holders visible the bottom is 588.
        /// </summary>
        private const uint kBaseHeight = 438;
        private const uint kSliderIncrement = 50;
        private const uint kTopSliderHolderPosition = 30;
        private const float kScrollbarPadding = 19.0f;
        #endregion

        #region Control IDs
        /// <summary>
        /// IDs of child windows in the loaded CASBasics layout, looked up with GetChildByID.
        /// OnAgeButtonClick and OnGenderButtonClick also compare sender.ID against these values, so
        /// the values must match the layout.
        /// </summary>
        private enum ControlIDs : uint
        {
            /// <summary>
            /// Shown by OnNameTextEditValidate while the typed text fails validation, and hidden
            /// again once it passes.
            /// </summary>
            InvalidCharacterWindow = /* CASBasicsInvalidCharacterWindow */ 16,
            DoneButton = /* CASBasicsDoneButton */ 98277120,
            FirstNameTextEdit = /* CASBasicsFirstNameTextEdit */ 98277121,
            LastNameTextEdit = /* CASBasicsLastNameTextEdit */ 98277122,
            GenderMaleButton = /* CASBasicsGenderMaleButton */ 98277123,
            GenderFemaleButton = /* CASBasicsGenderFemaleButton */ 98277124,
            AgeToddlerButton = /* CASBasicsAgeToddlerButton */ 98277125,
            AgeChildButton = /* CASBasicsAgeChildButton */ 98277126,
            AgeTeenButton = /* CASBasicsAgeTeenButton */ 98277127,
            AgeYoungAdultButton = /* CASBasicsAgeYoungAdultButton */ 98277128,
            AgeAdultButton = /* CASBasicsAgeAdultButton */ 98277129,
            AgeElderButton = /* CASBasicsAgeElderButton */ 98277130,
            RandomizeNameButton = /* CASBasicsRandomizeNameButton */ 98277131,
            SkinToneSlider = /* CASBasicsSkinToneSlider*/ 98277136,
            SkinToneRamp = /*CASBasicsSkinToneRamp*/ 98277137,
            SkinToneSwatchButton = /*CASBasicsSkinToneSwatchButton*/ 98277138,
            SkinToneSwatch = /*CASBasicsSkinToneSwatch*/ 98277139,
            CustomContentIcon = /*CASBasicsCustomContentIcon*/ 98277140,
            ThinHeavySlider = /* CASBasicsThinHeavySlider */ 98277141,
            MuscleSlider = /* CASBasicsMuscleSlider */ 98277142,
            MuscleDefinitionSlider = /* CASBasicsMuscleDefinitionSlider */ 170510192,
            BreastSizeSlider = /* CASBasicsBreastSizeSlider */ 170871392,
            SkinToneGridHolder = /*CASBasicsSkinToneGridHolder*/ 98277143,
            SkinToneGrid = /*CASBasicsSkinToneGrid*/ 98277144,
            ThinHeavyHolder = /*CASBasicsThinHeavyHolder*/ 98277145,
            MuscleHolder = /*CASBasicsMuscleHolder*/ 98277146,
            BodyModifierWindow = 98277147,
            MuscleDefinitionHolder = /* CASBasicsMuscleDefinitionHolder */ 170871312,
            BreastSizeHolder = /* CASBasicsBreastSizeHolderHolder */ 170871376,
            SupernaturalTypeButton = /*CASBasicsSupernaturalTypeDropDown*/ 224269920,
            SupernaturalTypePopup = /* CASBasicsSupernaturalTypePopup */ 224615632,
            SupernaturalTypePopupItemGrid = /*CASBasicsSupernaturalTypePopupItemGrid*/ 224269936,
            BufferedThumbnailWindow = /*CASBasicsBufferedThumbnailWindow*/ 224273248,
            SupernaturalTypeText = /* CASBasicsSupernaturalTypeName */ 224337504,
            WitchButton = /*CASBasicsWitchButton*/ 224337440,
            FairyButton = /*CASBasicsFairyButton*/ 224337424,
            WerewolfButton = /*CASBasicsWerewolfButton*/ 224337392,
            HumanButton = /*CASBasicsHumanButton*/ 224348352,
            GhostButton = /*CASBasicsGhostButton*/ 224777360,
            GenieButton = /*CASBasicsGenieButton*/ 224780368,
            VampireButton = /*CASBasicsVampireButton*/ 224863552,

            // Supernatural  
            GhostDeathTypeSelectionWindow = 224777216,
            /// <summary>
            /// Item grid inside the ghost death panel. PopulateGhostGrid fills it with one cell per
            /// death type, and the custom wheel handler in InitGhostUI scrolls it.
            /// </summary>
            GhostDeathTypeSelectionWindow_ItemGrid = 228231280,

            /// <summary>
            /// The panel and the three buttons after it are switched by OnHumanBasicsClick,
            /// OnSupernaturalBasicsClick and UpdateOccultDependentUI. They decide which basics
            /// sub-panel is showing.
            /// </summary>
            HumanBasicsWindow = 228219856,
            HumanBasicsButton = 228218416,
            FairyBasicsButton = 228218417,
            GhostBasicsButton = 228218418,

            FairyWingSelectorWindow = 228218736,
            FairyWingSelectorItemGrid = 228218737,
            FairyWingColorPickerButton = 228230016,

            // User Interface
            SkinToneText = 228852464,

            SupernaturalTypeHeaderText = 230395088,


            /// <summary>
            /// Child window inside each GenericSupernaturalItem cell. Its visibility marks the
            /// selected ghost death or fairy wing cell, and the click handlers hide it in every
            /// cell before showing it in the clicked one.
            /// </summary>
            GridItemGlowWindow = 231002384,
        }

        #endregion

        #region Member Variables

        private WindowBase mInvalidCharacterWindow = null;

        private Button mDoneButton = null;

        private TextEdit mFirstNameTextEdit = null;

        private TextEdit mLastNameTextEdit = null;

        private Button mGenderMaleButton = null;

        private Button mGenderFemaleButton = null;

        private Button mAgeToddlerButton = null;

        private Button mAgeChildButton = null;

        private Button mAgeTeenButton = null;

        private Button mAgeYoungAdultButton = null;

        private Button mAgeAdultButton = null;

        private Button mAgeElderButton = null;

        private float mPanelHeight = 0;

        private Slider mSkinToneSlider = null;

        private Slider mThinHeavySlider = null;

        private Slider mMuscleSlider = null;

        private Slider mMuscleDefinitionSlider = null;

        private Slider mBreastSizeSlider = null;

        private ImageDrawable mRampDrawable = null;

        private CustomContentIcon mCustomContentIcon = null;

        private Window mSkinToneGridWindow = null;

        private Window mSkinToneSwatch = null;

        private Button mSkinToneSwatchButton = null;

        private ItemGrid mSkinToneGrid = null;

        private Window mThinHeavyHolder = null;

        private Window mMuscleHolder = null;

        private Window mMuscleDefinitionHolder = null;

        private Window mBreastSizeHolder = null;

        /// <summary>
        /// Current skin tone in the 0 to 1 range. OnSkinToneSliderChanged uses it to skip unchanged
        /// values, OnGridSelect sends it as the amount with a new ramp preset, and SetSkinToneRamp
        /// uses it to pick the swatch pixel.
        /// </summary>
        private float mSkin = 0;

        /// <summary>
        /// Position of the model's current skin tone key within the model's ramp list, set in
        /// SetupControlValues. List.FindIndex leaves it at -1 when the key is not in the list.
        /// </summary>
        private int mRampIndex = 0;

        /// <summary>
        /// Holds the raw breast slider fraction written by OnBreastSizeSliderChanged.
        /// SetupControlValues reads the value back to restore the slider position.
        /// </summary>
        private FacialBlendData mBreastSizeBlendData = null;

        /// <summary>
        /// The first FadeEffect found in the window's EffectList, or null if there is none.
        /// mFadeTime keeps its authored duration so that it can be restored after a fast transition
        /// sets the duration to 0.
        /// </summary>
        private FadeEffect mFadeEffect = null;

        private float mFadeTime = 0;

        private System.Collections.Generic.Dictionary<WindowBase, SimOutfit> mThumbOutfits = new System.Collections.Generic.Dictionary<WindowBase, SimOutfit>();

        /// <summary>
        /// State saved by SetState when leaving the page during a fade. OnFadeFinished passes it to
        /// UINodeShutdown once the fade-out completes.
        /// </summary>
        private CASState mTargetState;

        /// <summary>
        /// Set true by OnSliderMouseDown. The first value change of a drag passes true to the
        /// model's Request call and clears it. OnSliderMouseUp raises OnBodyTypeChanged only when a
        /// handler has cleared it during the drag.
        /// </summary>
        private bool mFirstSliderChange = false;

        private Button mSupernaturalTypeButton = null;

        private Window mSupernaturalTypePopup = null;

        private ItemGrid mSupernatrualTypePopupItemGrid = null;

        private Text mSupernaturalTypeName = null;

        private Window mGhostDeathTypeSelectionWindow = null;

        private ItemGrid mGhostDeathTypeItemGrid = null;

        private Window mHumanBasicsWindow = null;

        private Button mHumanBasicsButton = null;

        private Button mFairyBasicsButton = null;

        private Button mGhostBasicsButton = null;

        /// <summary>
        /// Set in Init. The other methods fetch Responder.Instance.CASModel again instead of
        /// reading this field.
        /// </summary>
        private ICASModel mModel = null;

        // supernatural support objects

        private Window mFairWingSelectionWindow = null;

        private ItemGrid mFairyWingSelectionItemGrid = null;

        private Button mFairyWingColorPickerButton = null;

        /// <summary>
        /// Wing color and wing type taken in OnColorPickerClick before the picker opens.
        /// OnDialogClosed restores them when a changed color is cancelled, and sends the color
        /// along with the accepted one.
        /// </summary>
        private Vector3 mOriginalFairyWingColor;

        private Sims3.SimIFace.CAS.WingTypes mOriginalWingType;

        /// <summary>
        /// Luminance of the last color handled by OnColorChanged or OnDialogClosed. It is passed to
        /// SetFairyWingColor together with the color.
        /// </summary>
        private float mPerceivedLuminance = 0.0f;

        /// <summary>
        /// The muscle slider's MaxValue as set in the layout, captured in Init before any change. A
        /// transformed werewolf gets 1.25 times this value, and OnEditWerewolfTransformed restores
        /// it afterwards.
        /// </summary>
        private int mNonTransformedMax = 0;

        /// <summary>
        /// Read by UpdateAgeSelectionButtons and UpdateAgeTooltip to disable the age buttons and
        /// change their tooltips. Init sets it from the model, and OnEditWerewolfTransformed keeps
        /// it current.
        /// </summary>
        private bool mWerewolfIsTransformed = false;

        private Text mSkinToneText = null;

        /// <summary>
        /// The layout that owns this window and the window itself. Unload sets both to null.
        /// DynamicUpdateCurrentSimThumbnailTask and DynamicUpdateCurrentSimThumbnail check
        /// gSingleton and return early, so queued tasks that run after Unload do nothing.
        /// </summary>
        private static Layout sBasicsLayout = null;

        internal static CASBasics gSingleton = null;

        #endregion

        #region Static Methods

        /// <summary>
        /// Looks up kPrefix + name in the localization model and passes the format parameters
        /// through. The two EP07 variants below differ only in the prefix they use.
        /// </summary>
        public static string LocalizeString(string name, params object[] parameters)
        { 
            return Responder.Instance.LocalizationModel.LocalizeString(kPrefix + name, parameters);
        }
        
        public static string LocalizeEP07String(string name, params object[] parameters)
        {
            return Responder.Instance.LocalizationModel.LocalizeString(kEP07Prefix + name, parameters);
        }
        
        public static string LocalizeEP07Tooltip(string name, params object[] parameters)
        {
            return Responder.Instance.LocalizationModel.LocalizeString(kEP07TooltipPrefix + name, parameters);
        }

        /// <summary>
        /// Loads the CASBasics layout into the CAS UI category and takes the window with export ID
        /// 1 as the singleton. If that window is not a CASBasics, gSingleton stays null.
        /// </summary>
        internal static void Load()
        {
            ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("CASBasics", 0);
            sBasicsLayout = UIManager.LoadLayoutAndAddToWindow(resourceKey, UICategory.CAS);

            gSingleton = sBasicsLayout.GetWindowByExportID(1) as CASBasics;
        }

        /// <summary>
        /// Clears the singleton first so that queued thumbnail tasks stop, then shuts down and
        /// disposes the layout. A second call finds sBasicsLayout null and only clears the
        /// singleton again.
        /// </summary>
        private static void Unload()
        {
            gSingleton = null;
            if (sBasicsLayout != null)
            {
                sBasicsLayout.Shutdown();
                sBasicsLayout.Dispose();
                sBasicsLayout = null;
            }
        }

        /// <summary>
        /// Returns kMaxNameLengthShort (10) for the six listed locale codes and
        /// kMaxNameLengthNormal (13) for any other locale string.
        /// </summary>
        public static int GetMaxNameLength()
        {
            string curLocale = StringTable.GetLocale();

            // Limited name length for Japanese, Korean, Traditional and Simplified Chinese
            switch (curLocale)
            {
                case "ja-jp":
                case "zh-cn":
                case "zh-sg":
                case "zh-tw":
                case "zh-hk":
                case "ko-kr":
                    return kMaxNameLengthShort;

                default:
                    return kMaxNameLengthNormal;
            }
        }
        #endregion

        public CASBasics(uint winHandle)
            : base(winHandle)
        {
        }

        /// <summary>
        /// Runs after the window is created. It looks up the child controls, hooks their handlers
        /// and the model and controller events, fills the grids and pushes the model's values into
        /// the controls. It reads the werewolf transformed state first, because several controls
        /// are set up differently for a transformed werewolf.
        /// </summary>
        public override void Init()
        {
            mModel = Responder.Instance.CASModel;
            
            mWerewolfIsTransformed = mModel.CurrentlyEditingTransformedWerewolf();

            // The loop assigns every effect through an "as" cast, so mFadeEffect ends up non-null
            // only if a FadeEffect is found, which also stops the loop. If no FadeEffect exists it
            // stays null, and SetState then shuts down at once instead of waiting for a fade.
            foreach (EffectBase effect in this.EffectList)
            {
                mFadeEffect = effect as FadeEffect;
                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }

            // Completes a hide started by SetState or restores the fade duration after a show. The
            // logic is in OnFadeFinished.
            this.FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(OnFadeFinished);

            // Builds the blend data from a resource key made of kBreastSliderInstanceID and a
            // fixed type ID. SetupControlValues and OnBreastSizeSliderChanged share this object.
            mBreastSizeBlendData = new FacialBlendData(new BlendUnit(new ResourceKey((ulong)kBreastSliderInstanceID, 0xB52F5055, 0)));

            mInvalidCharacterWindow = GetChildByID((uint)ControlIDs.InvalidCharacterWindow, true);

            mDoneButton = this.GetChildByID((uint)ControlIDs.DoneButton, true) as Button;

            mFirstNameTextEdit = this.GetChildByID((uint)ControlIDs.FirstNameTextEdit, true) as TextEdit;

            mLastNameTextEdit = this.GetChildByID((uint)ControlIDs.LastNameTextEdit, true) as TextEdit;

            mGenderMaleButton = this.GetChildByID((uint)ControlIDs.GenderMaleButton, true) as Button;

            mGenderFemaleButton = this.GetChildByID((uint)ControlIDs.GenderFemaleButton, true) as Button;

            mAgeToddlerButton = this.GetChildByID((uint)ControlIDs.AgeToddlerButton, true) as Button;

            mAgeChildButton = this.GetChildByID((uint)ControlIDs.AgeChildButton, true) as Button;

            mAgeTeenButton = this.GetChildByID((uint)ControlIDs.AgeTeenButton, true) as Button;

            mAgeYoungAdultButton = this.GetChildByID((uint)ControlIDs.AgeYoungAdultButton, true) as Button;

            mAgeAdultButton = this.GetChildByID((uint)ControlIDs.AgeAdultButton, true) as Button;

            mAgeElderButton = this.GetChildByID((uint)ControlIDs.AgeElderButton, true) as Button;

            Button randomizeNameButton = this.GetChildByID((uint)ControlIDs.RandomizeNameButton, true) as Button;

            randomizeNameButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnRandomizeNameClick);

            {
                // This is the same model object as mModel, fetched again into a local for the
                // block.
                ICASModel model = Responder.Instance.CASModel;

                if (model.CurrentlyEditingTransformedWerewolf())
                {
                    mGenderFemaleButton.Enabled = false;
                    mGenderMaleButton.Enabled = false;

                    // A chained assignment gives both gender buttons the same tooltip, which
                    // explains why gender cannot be changed while transformed.
                    mGenderFemaleButton.TooltipText = mGenderMaleButton.TooltipText = LocalizeEP07String("GenderSwapDisabled");
                }

                uint maxNameLength = (uint)GetMaxNameLength();
                mFirstNameTextEdit.MaxTextLength = maxNameLength;
                mLastNameTextEdit.MaxTextLength = maxNameLength;

                // A non-empty model name enables the field and shows the name. An empty one leaves
                // the field disabled until the user first clicks it (see SetupTextEdit).
                SetupTextEdit(mFirstNameTextEdit, model.FirstName);
                mFirstNameTextEdit.TextAccept += new UIEventHandler<UITextEditAcceptEventArgs>(OnNameTextEditAccept);
                mFirstNameTextEdit.TextChange += new UIEventHandler<UITextChangeEventArgs>(OnNameTextEditChange);
                mFirstNameTextEdit.TextEditTab += new UIEventHandler<UIEventArgs>(OnNameTextEditTab);
                mFirstNameTextEdit.TextValidate += new UIEventHandler<UITextValidateEventArgs>(OnNameTextEditValidate);

                SetupTextEdit(mLastNameTextEdit, model.LastName);
                mLastNameTextEdit.TextAccept += new UIEventHandler<UITextEditAcceptEventArgs>(OnNameTextEditAccept);
                mLastNameTextEdit.TextChange += new UIEventHandler<UITextChangeEventArgs>(OnNameTextEditChange);
                mLastNameTextEdit.TextEditTab += new UIEventHandler<UIEventArgs>(OnNameTextEditTab);
                mLastNameTextEdit.TextValidate += new UIEventHandler<UITextValidateEventArgs>(OnNameTextEditValidate);

                mGenderMaleButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnGenderButtonClick);
                mGenderFemaleButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnGenderButtonClick);

                mAgeToddlerButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAgeButtonClick);
                mAgeChildButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAgeButtonClick);
                mAgeTeenButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAgeButtonClick);
                mAgeYoungAdultButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAgeButtonClick);
                mAgeAdultButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAgeButtonClick);
                mAgeElderButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAgeButtonClick);

                mDoneButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDoneButtonClick);

                mPanelHeight = this.Area.Height;

                mSkinToneSlider = this.GetChildByID((uint)ControlIDs.SkinToneSlider, true) as Slider;
                mSkinToneSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnSkinToneSliderChanged);
                mSkinToneSlider.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnSliderMouseDown);
                mSkinToneSlider.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnSliderMouseUp);
                mCustomContentIcon = this.GetChildByID((uint)ControlIDs.CustomContentIcon, true) as CustomContentIcon;

                mThinHeavySlider = this.GetChildByID((uint)ControlIDs.ThinHeavySlider, true) as Slider;
                mThinHeavySlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnThinHeavySliderChanged);
                mThinHeavySlider.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnSliderMouseDown);
                mThinHeavySlider.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnSliderMouseUp);

                mMuscleSlider = this.GetChildByID((uint)ControlIDs.MuscleSlider, true) as Slider;
                mMuscleSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnMuscleSliderChanged);
                mMuscleSlider.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnSliderMouseDown);
                mMuscleSlider.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnSliderMouseUp);
                // Captured before the transformed-werewolf adjustment below, so it always holds
                // the layout's own maximum.
                mNonTransformedMax = mMuscleSlider.MaxValue;

                  if (model.CurrentlyEditingTransformedWerewolf())
                  {
                      // The result is truncated to an int. If the layout maximum were 256, the
                      // transformed maximum would be 320, which lets the fit value reach 320 / 256
                      // = 1.25 in OnMuscleSliderChanged.
                      mMuscleSlider.MaxValue = (int)(mNonTransformedMax * 1.25f);  
                      mMuscleSlider.Invalidate();
                  } 

                mMuscleDefinitionSlider = this.GetChildByID((uint)ControlIDs.MuscleDefinitionSlider, true) as Slider;
                mMuscleDefinitionSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnMuscleDefinitionSliderChanged);
                mMuscleDefinitionSlider.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnSliderMouseDown);
                mMuscleDefinitionSlider.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnSliderMouseUp);

                mBreastSizeSlider = this.GetChildByID((uint)ControlIDs.BreastSizeSlider, true) as Slider;
                mBreastSizeSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnBreastSizeSliderChanged);
                mBreastSizeSlider.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnSliderMouseDown);
                mBreastSizeSlider.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnSliderMouseUp);

                Window skinToneWindow = this.GetChildByID((uint)ControlIDs.SkinToneRamp, true) as Window;
                mRampDrawable = skinToneWindow.Drawable as ImageDrawable;

                mSkinToneGridWindow = this.GetChildByID((uint)ControlIDs.SkinToneGridHolder, true) as Window;

                mSkinToneGrid = this.GetChildByID((uint)ControlIDs.SkinToneGrid, true) as ItemGrid;

                // Clicking a grid cell goes to OnGridSelect, which applies that ramp. The grid's
                // holder window is what opens and closes it (see OnSwatchButtonClick).
                mSkinToneGrid.Visible = true;
                mSkinToneGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnGridSelect);

                mSkinToneSwatch = this.GetChildByID((uint)ControlIDs.SkinToneSwatch, true) as Window;
                mSkinToneSwatchButton = this.GetChildByID((uint)ControlIDs.SkinToneSwatchButton, true) as Button;
                mSkinToneSwatchButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSwatchButtonClick);

                mThinHeavyHolder = this.GetChildByID((uint)ControlIDs.ThinHeavyHolder, true) as Window;
                mMuscleHolder = this.GetChildByID((uint)ControlIDs.MuscleHolder, true) as Window;

                mMuscleDefinitionHolder = this.GetChildByID((uint)ControlIDs.MuscleDefinitionHolder, true) as Window;
                mBreastSizeHolder = this.GetChildByID((uint)ControlIDs.BreastSizeHolder, true) as Window;
                mSkinToneText = GetChildByID((uint)ControlIDs.SkinToneText, true) as Text;

                mSupernaturalTypeButton = this.GetChildByID((uint)ControlIDs.SupernaturalTypeButton, true) as Button;
                mSupernaturalTypeButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSupernaturalTypeButtonPressed);

                mSupernaturalTypePopup = this.GetChildByID((uint)ControlIDs.SupernaturalTypePopup, true) as Window;
                // The popup's Tick event is used to close the popup whenever the cursor is outside
                // it. See OnSupernaturalTypePopupFocusLost.
                mSupernaturalTypePopup.Tick += OnSupernaturalTypePopupFocusLost;

                mSupernatrualTypePopupItemGrid = this.GetChildByID((uint)ControlIDs.SupernaturalTypePopupItemGrid, true) as ItemGrid;

                //CASBasicsSupernaturalTypeName
                mSupernaturalTypeName = this.GetChildByID((uint)ControlIDs.SupernaturalTypeText, true) as Text;

                SetSupernaturalTypeNameCaption();

                if (model.CurrentlyEditingTransformedWerewolf())
                {
                    mSupernaturalTypeButton.Enabled = false;
                    mSupernaturalTypeButton.TooltipText = CASBasics.LocalizeEP07String("DisabledWhileTransformed");
                    mSupernaturalTypeName.TooltipText = CASBasics.LocalizeEP07String("DisabledWhileTransformed");
                }

                Text psHeader;
                // If EP07 isn't installed, then we don't show this.
                if (!GameUtils.IsInstalled(ProductVersion.EP7))
                {
                    psHeader = GetChildByID((uint)ControlIDs.SupernaturalTypeHeaderText, true) as Text;
                    psHeader.Enabled = false;
                    psHeader.Visible = false;
                    mSupernaturalTypeButton.Enabled = false;
                    mSupernaturalTypeButton.Visible = false;
                    mSupernaturalTypeName.Visible = false;
                }

                Button swButton;

                // Each occult button stores its OccultTypes value in Tag.
                // OnOccultTypeSelected(WindowBase, ...) casts Tag back to choose the type, and the
                // tooltip key is the type's name.
                swButton = GetChildByID((uint)ControlIDs.WitchButton, true) as Button;
                swButton.Tag = OccultTypes.Witch;
                swButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOccultTypeSelected);
                swButton.TooltipText = CASBasics.LocalizeEP07String(OccultTypes.Witch.ToString());

                swButton = GetChildByID((uint)ControlIDs.FairyButton, true) as Button;
                swButton.Tag = OccultTypes.Fairy;
                swButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOccultTypeSelected);
                swButton.TooltipText = CASBasics.LocalizeEP07String(OccultTypes.Fairy.ToString());

                swButton = GetChildByID((uint)ControlIDs.GhostButton, true) as Button;
                swButton.Tag = OccultTypes.Ghost;
                swButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOccultTypeSelected);
                swButton.TooltipText = CASBasics.LocalizeEP07String(OccultTypes.Ghost.ToString());

                swButton = GetChildByID((uint)ControlIDs.WerewolfButton, true) as Button;
                swButton.Tag = OccultTypes.Werewolf;
                swButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOccultTypeSelected);
                swButton.TooltipText = CASBasics.LocalizeEP07String(OccultTypes.Werewolf.ToString());

                swButton = GetChildByID((uint)ControlIDs.GenieButton, true) as Button;
                swButton.Tag = OccultTypes.Genie;
                swButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOccultTypeSelected);
                swButton.TooltipText = CASBasics.LocalizeEP07String(OccultTypes.Genie.ToString());
                // Without EP6 the Genie button is disabled and its tooltip is replaced with the
                // "EPNotInstalled" string.
                if (!GameUtils.IsInstalled(ProductVersion.EP6))
                {
                    swButton.TooltipText = CASBasics.LocalizeEP07String("EPNotInstalled");
                    swButton.Enabled = false;
                }

                swButton = GetChildByID((uint)ControlIDs.HumanButton, true) as Button;
                // Human is represented by OccultTypes.None, but its tooltip key comes from the
                // name of OccultTypesAll.None, matching SetSupernaturalTypeNameCaption.
                swButton.Tag = OccultTypes.None; // None is human!
                swButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOccultTypeSelected);
                swButton.TooltipText = CASBasics.LocalizeEP07String(OccultTypesAll.None.ToString());

                swButton = GetChildByID((uint)ControlIDs.VampireButton, true) as Button;
                swButton.Tag = OccultTypes.Vampire;
                swButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOccultTypeSelected);
                swButton.TooltipText = CASBasics.LocalizeEP07String(OccultTypes.Vampire.ToString());

                mHumanBasicsWindow = GetChildByID((uint)ControlIDs.HumanBasicsWindow, true) as Window;

                mHumanBasicsButton = GetChildByID((uint)ControlIDs.HumanBasicsButton, true) as Button;
                mHumanBasicsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnHumanBasicsClick);

                mFairyBasicsButton = GetChildByID((uint)ControlIDs.FairyBasicsButton, true) as Button;
                mFairyBasicsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSupernaturalBasicsClick);

                mGhostBasicsButton = GetChildByID((uint)ControlIDs.GhostBasicsButton, true) as Button;
                mGhostBasicsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSupernaturalBasicsClick);

                // The order matters. PopulateGrid must fill mSkinToneGrid before
                // SetupControlValues searches its items for the current skin tone key. The ghost
                // and fairy grids are filled here even though their panels start hidden.
                InitGhostUI();
                InitFairyUI();

                PopulateGrid();
                SetupControlValues();
                UpdateAgeSelectionButtons();
                UpdateAgeTooltip();

                // Each subscription below is removed in Dispose. Most of these events lead to
                // UpdateFromModel, OnDynamicUpdateCurrentSimThumbnail, or both.
                model.OnSimPreviewChange += new SimPreviewChangeDelegate(OnSimPreviewChange);
                model.OnSimAddedToHousehold += new SimAddedToHouseholdDelegate(OnSimAddedToHousehold);
                model.OnSimDeleted += new SimDeletedDelegate(OnSimDeleted);
                model.OnSimLoaded += new SimLoadedDelegate(OnSimLoaded);
                model.OnSimRandomized += new SimRandomizedDelegate(OnSimRandomized);
                model.OnSimAgeGenderChanged += new SimAgeGenderChanged(OnSimAgeGenderChanged);
                model.OnSimPreviewLoadFinished += new SimPreviewLoadFinished(OnSimPreviewLoadFinished);
                model.OnDynamicUpdateCurrentSimThumbnail += new DynamicUpdateCurrentSimThumbnailDelegate(OnDynamicUpdateCurrentSimThumbnail);
                model.OccultTypeSelected += new OccultTypeChosenDelegate(OnOccultTypeSelected);
                model.OnSimReplaced += new SimReplacedDelegate(OnSimReplaced);
                model.OnUpdateThumbnails += new Sims3.UI.CAS.UpdateThumbnailsDelegate(OnDynamicUpdateCurrentSimThumbnail);

                // Queues a one-shot simulator task with a timing argument instead of refreshing
                // inline, so the selector icon is also refreshed some time after Init returns.
                Simulator.AddObject(new OneShotFunctionTask(DynamicUpdateCurrentSimThumbnailTask, (StopWatch.TickStyles)5, 2.5f));
                SetSupernaturalTypeNameCaption();

                model.UpdateVisualsToCurrent();

                // Shows the Human, Ghost and Fairy basics buttons that suit the sim's current
                // occult type, then updates which age buttons are enabled.
                UpdateOccultDependentUI(model.CurrentOccultType);

                // Register for occult change based events here!
                CASController cont = CASController.Singleton;
                // These controller events keep the gender, age, done and occult selector controls
                // in step with the werewolf's transformed state. Dispose removes them.
                cont.OnEditWerewolfTransformed += new CASController.EditWerewolfTransformed(OnEditWerewolfTransformed);
                cont.OnEditWerewolfTransformedDone += new CASController.EditWerewolfTransformedDone(OnEditWerewolfTransformedDone);
            }
        }

        /// <summary>
        /// Finds the ghost death panel and grid, attaches a wheel handler that scrolls the grid's
        /// scrollbar directly, and fills the grid.
        /// </summary>
        private void InitGhostUI()
        {
            mGhostDeathTypeSelectionWindow = this.GetChildByID((uint)ControlIDs.GhostDeathTypeSelectionWindow, true) as Window;
            mGhostDeathTypeItemGrid = GetChildByID((uint)ControlIDs.GhostDeathTypeSelectionWindow_ItemGrid, true) as ItemGrid;
            mGhostDeathTypeItemGrid.MouseWheel += new UIEventHandler<UIMouseEventArgs>(mGhostDeathTypeItemGrid_MouseWheel);
            PopulateGhostGrid();
        }

        /// <summary>
        /// Turns the wheel delta into whole steps of the scrollbar's ArrowDelta. A delta of 120
        /// gives -(120 / 100) = -1, so the grid scrolls up one step, and -240 gives 2. A delta
        /// smaller than 100 either way becomes 0 from integer division, and the fallback turns it
        /// into a single step: negative deltas move down and other deltas move up.
        /// </summary>
        private void mGhostDeathTypeItemGrid_MouseWheel(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            int wheelVelocity = -(eventArgs.MouseWheelDelta / 100);
            if (wheelVelocity == 0)
            {
                wheelVelocity = (eventArgs.MouseWheelDelta < 0) ? 1 : -1;
            }

            // The grid scrolls only when it is not already at the end it is moving towards. The
            // existing comment below covers the clamping; for example, Value 2 with a step of -3
            // and MinValue 0 is clamped to -2, giving Value 0.
            if ((wheelVelocity < 0 && !mGhostDeathTypeItemGrid.VScrollbar.AtTop()) ||
                (wheelVelocity > 0 && !mGhostDeathTypeItemGrid.VScrollbar.AtBottom()))
            {
                int val = wheelVelocity * mGhostDeathTypeItemGrid.VScrollbar.ArrowDelta;
                // The step is clamped so the scroll value stays between MinValue and
                // UpperBoundValue - VisibleRange. The scrollbar value, and the grid's first visible
                // row with it, are then moved by that amount, so it never scrolls past either end.
                val = (mGhostDeathTypeItemGrid.VScrollbar.Value + val < mGhostDeathTypeItemGrid.VScrollbar.MinValue) ? 
                    mGhostDeathTypeItemGrid.VScrollbar.MinValue - mGhostDeathTypeItemGrid.VScrollbar.Value : val;
                val = (mGhostDeathTypeItemGrid.VScrollbar.Value + val > mGhostDeathTypeItemGrid.VScrollbar.UpperBoundValue - mGhostDeathTypeItemGrid.VScrollbar.VisibleRange) ?
                    mGhostDeathTypeItemGrid.VScrollbar.UpperBoundValue - mGhostDeathTypeItemGrid.VScrollbar.VisibleRange - mGhostDeathTypeItemGrid.VScrollbar.Value : val;
                mGhostDeathTypeItemGrid.VScrollbar.Value = mGhostDeathTypeItemGrid.VScrollbar.Value + val;
                // Moves the grid's first visible row to the new scrollbar value so that the cells
                // follow the scrollbar.
                mGhostDeathTypeItemGrid.InternalGrid.SetFirstVisibleCell(0, mGhostDeathTypeItemGrid.VScrollbar.Value);
            }
        }

        /// <summary>
        /// Attached to the cells and their buttons. It marks wheel events as not handled, so that
        /// wheel input over a cell is not consumed there.
        /// </summary>
        private void OnMouseWheel(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            eventArgs.Handled = false;
        }

        
        /// <summary>
        /// Builds one GenericSupernaturalItem cell per death type name from the model. The name
        /// becomes the button's Tag, its tooltip and the cell tag, and the button whose name equals
        /// the model's current GhostDeathTypeString is marked selected. A second pass shows the
        /// glow window only on selected buttons, so exactly the current death type is highlighted
        /// when it is in the list.
        /// </summary>
        private void PopulateGhostGrid()
        {
            string currentDeath = Responder.Instance.CASModel.GhostDeathTypeString;
            List<string> deathStrings = Responder.Instance.CASModel.GetDeathTypeNames();
            uint count = 0;
            foreach (string death in deathStrings)
            {
                ResourceKey key = ResourceKey.CreateUILayoutKey("GenericSupernaturalItem", 0);

                // Each iteration loads the layout again, so each cell gets its own window, and the
                // window with export ID 1 is the cell root. A null result skips the entry.
                WindowBase newItem = UIManager.LoadLayout(key).GetWindowByExportID(1);
                if (newItem != null)
                {
                    newItem.FocusAcquired += OnSupernaturalGenericItem_FocusAcquired;
                    newItem.FocusLost += OnSupernaturalGenericItem_FocusLost;
                    newItem.MouseWheel += OnMouseWheel;

                    Button butt = newItem.GetChildByIndex(0) as Button;
                    if (butt != null)
                    {
                        butt.MouseWheel += OnMouseWheel;
                        
                        butt.Tag = death;
                        butt.TooltipText = death;
                        butt.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDeathTypeButtonClick);

                        IconDrawable icon = butt.Drawable as IconDrawable;
                        if (icon != null)
                        {
                            if (count < mGhostDeathNames.Length)
                            {
                                ResourceKey iconKey = ResourceKey.CreatePNGKey(mGhostDeathNames[count], 0);
                                // load the associated ghost death images here
                                icon.Image = UIManager.LoadUIImage(iconKey);
                            }
                        }

                        if (currentDeath == death)
                        {
                            butt.Selected = true;
                        }

                        mGhostDeathTypeItemGrid.AddItem(new ItemGridCellItem(newItem, death));
                    }
                }
                // The counter is incremented outside the null checks, so it stays equal to the
                // name's position in deathStrings. Icons stay aligned with names even when a cell
                // fails to load.
                ++count;
            }

            // now turn off the other selection glows!
            foreach (ItemGridCellItem item in mGhostDeathTypeItemGrid.Items)
            {
                WindowBase deathGridItemWin = item.mWin;
                if (deathGridItemWin != null)
                {
                    Button selectedGridButton = deathGridItemWin.GetChildByIndex(0) as Button;
                    Window glowWindow = deathGridItemWin.GetChildByID((uint)ControlIDs.GridItemGlowWindow, true) as Window;

                    glowWindow.Visible = selectedGridButton.Selected;

                    glowWindow.MouseWheel += OnMouseWheel;
                }
            }
        }
        /// <summary>
        /// Finds the fairy wing panel, grid and color picker button, hooks the picker, and fills
        /// the wing grid.
        /// </summary>
        private void InitFairyUI()
        {
            mFairWingSelectionWindow = GetChildByID((uint)ControlIDs.FairyWingSelectorWindow, true) as Window;
            mFairyWingSelectionItemGrid = GetChildByID((uint)ControlIDs.FairyWingSelectorItemGrid, true) as ItemGrid;
            mFairyWingColorPickerButton = GetChildByID((uint)ControlIDs.FairyWingColorPickerButton, true) as Button;

            mFairyWingColorPickerButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnColorPickerClick);

            PopulateFairyWingItemGrid();
        }

        /// <summary>
        /// Rebuilds the wing grid with one cell per WingTypes value except None. The button's Tag
        /// and cell tag hold the wing type, and the button matching the model's CurrentWingType is
        /// marked selected. As in the ghost grid, a second pass shows the glow only on the selected
        /// cell.
        /// </summary>
        private void PopulateFairyWingItemGrid()
        {
            mFairyWingSelectionItemGrid.Clear();
            foreach (WingTypes type in Enum.GetValues(typeof(WingTypes)))
            {
                if (type == WingTypes.None) // Skip the None wingtype...
                    continue;

                ResourceKey key = ResourceKey.CreateUILayoutKey("GenericSupernaturalItem", 0);

                WindowBase newItem = UIManager.LoadLayout(key).GetWindowByExportID(1);

                newItem.FocusAcquired += OnSupernaturalGenericItem_FocusAcquired;
                newItem.FocusLost += OnSupernaturalGenericItem_FocusLost;

                // The age decides which icon array is used. The grid is rebuilt from
                // OnSupernaturalBasicsClick, so it picks up the age in effect at that moment.
                CASAgeGenderFlags age = Responder.Instance.CASModel.Age;

                if (newItem != null)
                {
                    Button butt = newItem.GetChildByIndex(0) as Button;
                    if (butt != null)
                    {
                        butt.Tag = type;
                        butt.TooltipText = CASBasics.LocalizeEP07Tooltip(type.ToString());
                        butt.Click += new UIEventHandler<UIButtonClickEventArgs>(OnFairyWingButtonClick);

                        string iconName;

                        if (age == CASAgeGenderFlags.Child)
                        {
                            // The WingTypes value indexes the six-entry icon array directly, so
                            // this depends on the enum's integer values lining up with the array
                            // positions.
                            iconName = CASBasics.mChildWingIconNames[(int)type];
                        }
                        else
                        {
                            iconName = CASBasics.mAdultWingIconNames[(int)type];
                        }

                        IconDrawable icon = butt.Drawable as IconDrawable;
                        ResourceKey iconKey = ResourceKey.CreatePNGKey(iconName, 0);
                        icon.Image = UIManager.LoadUIImage(iconKey);

                        if (Responder.Instance.CASModel.CurrentWingType == type)
                        {
                            butt.Selected = true;
                        }

                        mFairyWingSelectionItemGrid.AddItem(new ItemGridCellItem(newItem, type));
                    }
                }
            }

            // now turn off the other selection glows!
            foreach (ItemGridCellItem item in mFairyWingSelectionItemGrid.Items)
            {
                WindowBase fairyItemWindow = item.mWin;
                if (fairyItemWindow != null)
                {
                    Button selectedButton = fairyItemWindow.GetChildByIndex(0) as Button;
                    Window glowWindow = fairyItemWindow.GetChildByID((uint)ControlIDs.GridItemGlowWindow, true) as Window;
                    glowWindow.Visible = selectedButton.Selected;
                }
            }
        }
        #region Release

        /// <summary>
        /// Removes the model and controller subscriptions made in Init. Removing a newly created
        /// delegate removes an earlier one with the same target and method, which is standard C#
        /// delegate behaviour. The undo and redo handlers are removed in SetState and
        /// OnFadeFinished instead.
        /// </summary>
        public override void Dispose()
        {
            ICASModel model = Responder.Instance.CASModel;
            model.OnSimPreviewChange -= new SimPreviewChangeDelegate(OnSimPreviewChange);
            model.OnSimAddedToHousehold -= new SimAddedToHouseholdDelegate(OnSimAddedToHousehold);
            model.OnSimDeleted -= new SimDeletedDelegate(OnSimDeleted);
            model.OnSimLoaded -= new SimLoadedDelegate(OnSimLoaded);
            model.OnSimRandomized -= new SimRandomizedDelegate(OnSimRandomized);
            model.OnSimAgeGenderChanged -= new SimAgeGenderChanged(OnSimAgeGenderChanged);
            model.OnSimPreviewLoadFinished -= new SimPreviewLoadFinished(OnSimPreviewLoadFinished);
            model.OnDynamicUpdateCurrentSimThumbnail -= new DynamicUpdateCurrentSimThumbnailDelegate(OnDynamicUpdateCurrentSimThumbnail);
            model.OccultTypeSelected -= new OccultTypeChosenDelegate(OnOccultTypeSelected);
            model.OnSimReplaced -= new SimReplacedDelegate(OnSimReplaced);
            model.OnUpdateThumbnails -= new Sims3.UI.CAS.UpdateThumbnailsDelegate(OnDynamicUpdateCurrentSimThumbnail);
            CASController cont = CASController.Singleton;
            cont.OnEditWerewolfTransformed -= new CASController.EditWerewolfTransformed(OnEditWerewolfTransformed);
            cont.OnEditWerewolfTransformedDone -= new CASController.EditWerewolfTransformedDone(OnEditWerewolfTransformedDone);

            base.Dispose();
        }
        #endregion

        #region Setup

        /// <summary>
        /// Rebuilds the skin tone grid with one CASSkinTonePreset cell per ramp from the model. A
        /// ramp is skipped when its instance ID is one of the two excluded values, when it has no
        /// ramp key, or when its cell fails to load. The cell tag keeps the model's ramp key, not
        /// the derived ramp resource key, so OnGridSelect and SetupControlValues can compare it
        /// with GetSkinToneKey.
        /// </summary>
        private void PopulateGrid()
        {
            IUIManager manager = (IUIManager)AppDomain.CurrentDomain.GetData("UIManager");

            ICASModel model = Responder.Instance.CASModel;
            List<ResourceKey> rampsKeys = model.GetSkinToneRamps();

            mSkinToneGrid.Clear();

            if (rampsKeys != null)
            {
                ResourceKey key = ResourceKey.CreateUILayoutKey("CASSkinTonePreset", 0);
                foreach (ResourceKey rampKey in rampsKeys)
                {
                    // The ramps with these two instance IDs are not offered in the grid.
                    if (rampKey.InstanceId == 5388694181538607522ul || rampKey.InstanceId == 3067435768076268991ul)
                        continue;

                    ResourceKey rampResKey = CASUtils.GetSkinToneRampKey(rampKey);
                    if (rampResKey == ResourceKey.kInvalidResourceKey)
                        continue;

                    // Rewrites the type ID of the derived key before it is used as an image for
                    // PickPixel. SetSkinToneRamp and OnSkinToneSliderChanged use the same type ID.
                    rampResKey.TypeId = 0x2F7D0004;

                    Window newItem = UIManager.LoadLayout(key).GetWindowByExportID(1) as Window;
                    if (newItem == null)
                        continue;

                    // The cell's colour comes from the centre pixel (0.5, 0.5) of the ramp image.
                    // The cell's child 2 is tinted with it, and child 3, if present, shows the
                    // custom content type of the ramp key.
                    Color rampPixel = manager.PickPixel(rampResKey, 0.5f, 0.5f);

                    Window colorWindow = newItem.GetChildByID(2, true) as Window;

                    if (colorWindow != null)
                    {
                        colorWindow.ShadeColor = rampPixel;
                    }
                    CustomContentIcon customContentIcon = newItem.GetChildByID(3, true) as CustomContentIcon;
                    if (customContentIcon != null)
                    {
                        customContentIcon.ContentType = UIUtils.GetCustomContentType(rampKey);
                    }

                    mSkinToneGrid.AddItem(new ItemGridCellItem(newItem, rampKey));
                }
            }
        }

        /// <summary>
        /// When the starting value is non-empty, the field is first activated with
        /// OnTextEditFirstMouseDown and then given its caption. The activation clears the caption,
        /// so the two steps cannot be swapped. When the value is empty or null, activation waits
        /// for the first mouse down on the field.
        /// </summary>
        public static void SetupTextEdit(TextEdit textEdit, string startingValue)
        {
            if ((startingValue != String.Empty) && (startingValue != null))
            {
                OnTextEditFirstMouseDown(textEdit, null);
                textEdit.Caption = startingValue;
            }
            else
            {
                textEdit.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnTextEditFirstMouseDown);
            }
        }

        /// <summary>
        /// Copies the model's gender, age, body shape and skin tone into the controls and works out
        /// which slider holders are visible. A slider whose Tag is the boolean false is being
        /// dragged (set in OnSliderMouseDown), so it is skipped and the refresh does not move a
        /// thumb under the cursor. A Tag that is null or true lets the slider update. It ends by
        /// resizing the panel for the visible holders.
        /// </summary>
        private void SetupControlValues()
        {
            ICASModel model = Responder.Instance.CASModel;

            mGenderMaleButton.Selected = (model.Gender == CASAgeGenderFlags.Male);
            mGenderFemaleButton.Selected = (model.Gender == CASAgeGenderFlags.Female);

            CASAgeGenderFlags age = model.Age;
            mAgeToddlerButton.Selected = (age == CASAgeGenderFlags.Toddler);
            mAgeChildButton.Selected = (age == CASAgeGenderFlags.Child);
            mAgeTeenButton.Selected = (age == CASAgeGenderFlags.Teen);
            mAgeYoungAdultButton.Selected = (age == CASAgeGenderFlags.YoungAdult);
            mAgeAdultButton.Selected = (age == CASAgeGenderFlags.Adult);
            mAgeElderButton.Selected = (age == CASAgeGenderFlags.Elder);

            bool showMuscle = true;
            bool showThinHeavy = true;

            // Relies on the enum's ordering: ages below Teen and Elder hide the muscle slider, and
            // only Toddler hides the thin/heavy slider.
            if ((age < CASAgeGenderFlags.Teen) || (age == CASAgeGenderFlags.Elder))
            {
                showMuscle = false;
            }

            if (age == CASAgeGenderFlags.Toddler)
            {
                showThinHeavy = false;
            }

            mThinHeavyHolder.Visible = showThinHeavy;
            mMuscleHolder.Visible = showMuscle;
 
            SetupTertiarySliderVisibility(age, model.Gender);

            if (model.Gender == CASAgeGenderFlags.Female)
            {
                if ((!(mBreastSizeSlider.Tag is bool)) || ((bool)mBreastSizeSlider.Tag))
                {
                    // Restores the slider from the stored blend fraction, so a value of 0.5 gives
                    // 128.
                    mBreastSizeSlider.Value = (int)(mBreastSizeBlendData.Value * kSliderMaxFloat);
                }
            }

            if ((!(mMuscleDefinitionSlider.Tag is bool)) || ((bool)mMuscleDefinitionSlider.Tag))
            {
                // The muscle definition slider shows the first secondary normal map weight, so
                // 0.25 gives 64.
                mMuscleDefinitionSlider.Value = (int)(model.SecondaryNormalMapWeights[0] * kSliderMaxFloat);
            }

            WindowBase modifierWindow = GetChildByID((uint)ControlIDs.BodyModifierWindow, true);
            if (modifierWindow != null)
            {
                // The body modifier window is shown when at least one of the thin/heavy and muscle
                // holders is visible.
                modifierWindow.Visible = (mThinHeavyHolder.Visible || mMuscleHolder.Visible);
            }

            float thin;
            float fat;
            if ((!(mThinHeavySlider.Tag is bool)) || ((bool)mThinHeavySlider.Tag))
            {
                thin = model.GetMorphThin();
                fat = model.GetMorphFat();
                // This is the inverse of OnThinHeavySliderChanged. A thin value of 0.25 gives 128
                // - 32 = 96. When thin is 0 the fat value is used, so a fat value of 0.5 gives 128
                // + 64 = 192.
                if (thin > 0)
                {
                    mThinHeavySlider.Value = kSliderHalfValue - (int)Math.Round(thin * kSliderHalfFloat);
                }
                else
                {
                    mThinHeavySlider.Value = kSliderHalfValue + (int)Math.Round(fat * kSliderHalfFloat);
                }
            }

            float fit;
            if ((!(mMuscleSlider.Tag is bool)) || ((bool)mMuscleSlider.Tag))
            {
                fit = model.GetMorphFit();
                // A fit value of 0.75 gives round(192) = 192. For a transformed werewolf the fit
                // can exceed 1, and the raised MaxValue leaves room for that.
                mMuscleSlider.Value = (int)Math.Round(fit * kSliderMaxFloat);
            }

            if ((!(mSkinToneSlider.Tag is bool)) || ((bool)mSkinToneSlider.Tag))
            {
                mSkin = model.GetSkinTone();
                mSkinToneSlider.Value = (int)Math.Round(mSkin * kSliderMaxFloat);
            }

            ResourceKey key = model.GetSkinToneKey();

            List<ResourceKey> rampKeys = model.GetSkinToneRamps();
            mRampIndex = rampKeys.FindIndex(delegate(ResourceKey tempKey) { return (tempKey == key); });

            // Finds the grid cell whose tag equals the current skin tone key. If no cell matches,
            // counter ends equal to the number of items.
            int counter = 0;
            foreach (ItemGridCellItem gridItem in mSkinToneGrid.Items)
            {
                if ((ResourceKey)gridItem.mTag == key)
                {
                    break;
                }
                counter++;
            }
            mSkinToneGrid.SelectedItem = counter;
            // mSkin is set above, before this call, because SetSkinToneRamp picks the swatch pixel
            // at (mSkin, mSkin).
            SetSkinToneRamp(key);

            mSkinToneSwatchButton.Visible = true;
            mSkinToneSlider.Visible = true;
            mSkinToneText.Visible = true;

            SetupWindowHeight();
        }

        /// <summary>
        /// Muscle definition is shown from Teen upward, and breast size only for females from Teen
        /// upward. DisableSliderVisibility then only recomputes the panel height.
        /// </summary>
        private void SetupTertiarySliderVisibility(CASAgeGenderFlags age, CASAgeGenderFlags gender)
        {
            bool showMuscleDefinition = true;
            bool showBreastSize = (gender == CASAgeGenderFlags.Female);

            if (age < CASAgeGenderFlags.Teen)
            {
                showBreastSize = false;
                showMuscleDefinition = false;
            }

            mMuscleDefinitionHolder.Visible = showMuscleDefinition;
            mBreastSizeHolder.Visible = showBreastSize;

            DisableSliderVisibility(Responder.Instance.CASModel.CurrentOccultType);
        }
        #endregion

        #region Controls

        /// <summary>
        /// For a ghost with the death type panel open, the panel gets a fixed bottom of 588 to fit
        /// the grid. In every other case the height comes from the number of visible slider
        /// holders.
        /// </summary>
        private void SetupWindowHeight()
        {
            OccultTypes occultType = Responder.Instance.CASModel.CurrentOccultType;

            if (mGhostDeathTypeSelectionWindow.Visible && occultType == OccultTypes.Ghost)
            {
                Rect myArea = this.Area;
                Vector2 myBottomRight = myArea.BottomRight;
                Vector2 myTopLeft = myArea.TopLeft;

                // Keeps the left, top and right edges and moves only the bottom edge to 588.
                myArea.Set(myTopLeft.x, myTopLeft.y, myBottomRight.x, 588);
                this.Area = myArea;
            }
            else
            {
                SetupWindowHeightFromVisibleSliderCount();
            }
        }

        private void SetupWindowHeightFromVisibleSliderCount()
        {
            // Holders are collected in a fixed order (thin/heavy, muscle, muscle definition,
            // breast size), and that order decides their vertical stacking below.
            List<Window> visibleSliderHolders = new List<Window>();
            if (mThinHeavyHolder.Visible)
                visibleSliderHolders.Add(mThinHeavyHolder);

            if (mMuscleHolder.Visible)
                visibleSliderHolders.Add(mMuscleHolder);

            if (mMuscleDefinitionHolder.Visible)
                visibleSliderHolders.Add(mMuscleDefinitionHolder);

            if (mBreastSizeHolder.Visible)
                visibleSliderHolders.Add(mBreastSizeHolder);

            Rect myArea = this.Area;
            Vector2 myBottomRight = myArea.BottomRight;
            Vector2 myTopLeft = myArea.TopLeft;
            // With two visible holders the bottom edge becomes 438 + 2 × 50 = 538. With none it is
            // 438.
            myArea.Set(myTopLeft.x, myTopLeft.y, myBottomRight.x, kBaseHeight + ((uint)visibleSliderHolders.Count * kSliderIncrement));
            this.Area = myArea;

            // Holders are placed at y = 30, 80, 130 and so on, each keeping its own height. Hidden
            // holders are not moved.
            uint yPos = kTopSliderHolderPosition;
            foreach (Window win in visibleSliderHolders)
            {
                Rect winArea = win.Area;
                Vector2 winBottomRight = winArea.BottomRight;
                Vector2 winTopLeft = winArea.TopLeft;
                float height = winArea.Height;
                winArea.Set(winTopLeft.x, yPos, winBottomRight.x, yPos + height);
                win.Area = winArea;
                yPos += kSliderIncrement;
            }
        }

        /// <summary>
        /// Returns true only when both the sender and the window that gained or lost focus are this
        /// page or one of its children, and the two have the same ID. The checks search children by
        /// ID, not by reference.
        /// </summary>
        private bool IAmSenderAndFocusChangedWindow(WindowBase sender, WindowBase FocusChangeWindow)
        {
            bool senderOK = false;
            bool focusChangeWindowOK = false;
            bool idMatch = false;

            // first check if the sender is us or has us as a parent
            if (sender == this || GetChildByID(sender.ID, true) != null)
                senderOK = true;

            // second check if the ID'd Window is us or has us as a parent
            if (FocusChangeWindow == this || GetChildByID(FocusChangeWindow.ID, true) != null)
                focusChangeWindowOK = true;

            if (FocusChangeWindow.ID == sender.ID)
                idMatch = true;

            if (senderOK && focusChangeWindowOK)
                return idMatch;

            // none of the above.. return false
            return false;

        }

        /// <summary>
        /// Captures the moment the user's cursor focuses on a particular window in the item grid, aka when the cursor is hovering over an item.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnSupernaturalGenericItem_FocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            // Plays the grow effect on the first effect in the cell's EffectList. Gaining focus
            // passes false and losing focus passes true.
            if (IAmSenderAndFocusChangedWindow(sender, eventArgs.FocusChangeWindow))
            {
                GrowEffect ge = sender.EffectList[0] as GrowEffect;
                ge.TriggerEffect(false);
            }
        }

        /// <summary>
        /// Captures the moment the user's cursor stops focusing on a particular window in the item grid, aka when the cursor hovered away from an item.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnSupernaturalGenericItem_FocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (IAmSenderAndFocusChangedWindow(sender, eventArgs.FocusChangeWindow))
            {
                GrowEffect ge = sender.EffectList[0] as GrowEffect;
                ge.TriggerEffect(true);
            }
        }

        #endregion

        // This function is responsible for updating the UI state of CAS based on the werewolf's
        // occult state.
        private void OnEditWerewolfTransformed(bool nowTransformed)
        {
            { // scope this for clarity
                ICASModel model = Responder.Instance.CASModel;
                if (nowTransformed) 
                {
                    // The same 1.25 factor as in Init. The done button stays disabled until
                    // OnEditWerewolfTransformedDone re-enables it.
                    mMuscleSlider.MaxValue = (int)(mNonTransformedMax * 1.25f);
                    mMuscleSlider.Invalidate();
                    mGenderFemaleButton.Enabled = false;
                    mGenderMaleButton.Enabled = false;

                    mSupernaturalTypeButton.Enabled = false;
                    mSupernaturalTypeButton.TooltipText = CASBasics.LocalizeEP07String("DisabledWhileTransformed");

                    mDoneButton.Enabled = false;

                    mSupernaturalTypeName.TooltipText = CASBasics.LocalizeEP07String("DisabledWhileTransformed");
                    mGenderFemaleButton.TooltipText = mGenderMaleButton.TooltipText = CASBasics.LocalizeEP07String("GenderSwapDisabled");
                }
                else
                {
                    // Reset to whatever it was before.
                    mMuscleSlider.MaxValue = mNonTransformedMax;
                    mMuscleSlider.Invalidate();

                    mGenderFemaleButton.Enabled = true;
                    mGenderMaleButton.Enabled = true;
                    mDoneButton.Enabled = true;
                    mSupernaturalTypeButton.Enabled = true;

                    mSupernaturalTypeButton.TooltipText = String.Empty;
                    mSupernaturalTypeName.TooltipText = String.Empty;
                    mGenderFemaleButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Basics:Female");
                    mGenderMaleButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Basics:Male");
                }

                // The flag is only stored here. The age buttons and their tooltips change the next
                // time UpdateAgeSelectionButtons or UpdateAgeTooltip runs.
                mWerewolfIsTransformed = nowTransformed;
            }
        }

        // This will enable the done button after the Werewolf has been transformed
        private void OnEditWerewolfTransformedDone()
        {
            mDoneButton.Enabled = true;
        }

        /// <summary>
        /// This method is triggered whenever the model reports a newly selected occult type.
        /// </summary>
        /// <param name="currentType"></param>
        private void OnOccultTypeSelected(OccultTypes currentType)
        {
            // Re-enables the swatch and gender buttons and restores the gender tooltips that a
            // transformed werewolf replaced. Both slider visibility calls only recompute the panel
            // height.
            mSkinToneSwatchButton.Enabled = true;

            mGenderFemaleButton.Enabled = true;
            mGenderMaleButton.Enabled = true;
            mGenderFemaleButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Basics:Female");
            mGenderMaleButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Basics:Male");

            DisableSliderVisibility(currentType);

            EnableSliderVisibility(currentType);

            // Update our Sim's preview.
            OnDynamicUpdateCurrentSimThumbnail();
        }

        /// <summary>
        /// Refreshes the controls and the selector icon after the model replaces the sim at the
        /// given index. Both calls only queue simulator tasks.
        /// </summary>
        private void OnSimReplaced(int simIndex)
        {
            UpdateFromModel();
            OnDynamicUpdateCurrentSimThumbnail();
        }

        /// <summary>
        /// Hides the glow in every wing cell, marks the clicked button selected, and shows the glow
        /// in the clicked button's own cell. It then asks the model to apply the wing type held in
        /// the button's Tag. The Selected flag of other buttons is not cleared here.
        /// </summary>
        private void OnFairyWingButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Window glowWin;
            foreach (ItemGridCellItem item in mFairyWingSelectionItemGrid.Items)
            {
                WindowBase fairyItemWindow = item.mWin;
                if (fairyItemWindow != null)
                {
                    glowWin = fairyItemWindow.GetChildByID((uint)ControlIDs.GridItemGlowWindow, true) as Window;
                    glowWin.Visible = false;
                }
            }

            Button senderButton = sender as Button;
            if (senderButton != null)
                senderButton.Selected = true;

            glowWin = sender.Parent.GetChildByID((uint)CASBasics.ControlIDs.GridItemGlowWindow, true) as Window;
            glowWin.Visible = true;

            WingTypes type = (WingTypes)sender.Tag;
            Responder.Instance.CASModel.RequestSetFairyWings(type);
        }

        private void OnToggleToTransformed(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Responder.Instance.CASModel.SetVisualOverride(Responder.Instance.CASModel.CurrentOccultType);
        }

        private void OnToggleToHuman(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Responder.Instance.CASModel.SetVisualOverride(OccultTypes.None);
        }
        
        /// <summary>
        /// The cell tag is the model's ramp key. The new preset keeps the current tone amount
        /// mSkin, so picking a ramp does not move the slider. It then closes the grid and unselects
        /// the swatch toggle.
        /// </summary>
        private void OnGridSelect(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            Audio.StartSound("ui_tertiary_button");

            ICASModel model = Responder.Instance.CASModel;

            ResourceKey key = (ResourceKey)itemClicked.mTag;
            SkinTonePreset preset = new SkinTonePreset();
            preset.skinToneResourceKey = key;
            preset.amount = mSkin;
            model.RequestSetSkinTonePreset(preset);
            SetSkinToneRamp(key);
            mSkinToneGridWindow.Visible = false;
            mSkinToneSwatchButton.Selected = false;
        }

        private void OnSwatchButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The swatch button acts as a toggle: its selected state opens or closes the skin tone
            // grid.
            mSkinToneGridWindow.Visible = eventArgs.ButtonSelected;
        }

        private void OnDoneButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Asks the controller to move to the Summary state of CreateASim and marks the click
            // handled.
            CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateASim, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None));
            eventArgs.Handled = true;
        }

        /// <summary>
        /// Activates a disabled name field on first use. It enables the field, clears its
        /// placeholder caption, applies a text style, gives it keyboard focus and unsubscribes
        /// itself. It does nothing for a field that is already enabled, so repeated calls are
        /// harmless, and the event arguments are never read, so callers pass null.
        /// </summary>
        private static void OnTextEditFirstMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            TextEdit textEdit = sender as TextEdit;
            if ((textEdit != null) && (!textEdit.Enabled))
            {
                textEdit.Enabled = true;
                textEdit.Caption = String.Empty;
                textEdit.TextStyle = 0x062EAE02;
                UIManager.SetFocus(InputContext.kICKeyboard, textEdit);
                textEdit.MouseDown -= OnTextEditFirstMouseDown;
            }
        }

        private void OnRandomizeNameClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (!mFirstNameTextEdit.Enabled)
            {
                OnTextEditFirstMouseDown(mFirstNameTextEdit, null);
                OnTextEditFirstMouseDown(mLastNameTextEdit, null);
            }
            // Subscribes a one-shot handler to the controller's first-name delegate before
            // requesting the random name. OnSimNameChanged removes itself and refreshes the
            // controls from the model.
            CASController.Singleton.OnSimFirstNameChanged += new SimNameChanged(OnSimNameChanged);
            Responder.Instance.CASModel.RequestRandomizeName();
        }

        private void OnSimNameChanged(string firstName, string lastName, CASAgeGenderFlags age, CASAgeGenderFlags gender, string astrologySign)
        {
            CASController.Singleton.OnSimFirstNameChanged -= new SimNameChanged(OnSimNameChanged);

            UpdateFromModel();
        }

        /// <summary>
        /// Maps the clicked button's ID to an age, falling back to Adult. Nothing happens when the
        /// model already has that age. Otherwise the input blocker is shown, and
        /// OnSimAgeGenderChanged hides it once the model reports the change. Slider visibility is
        /// worked out from the new age before the model is updated.
        /// </summary>
        private void OnAgeButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            CASAgeGenderFlags age = CASAgeGenderFlags.Adult;

            switch ((ControlIDs)sender.ID)
            {
                case ControlIDs.AgeToddlerButton:
                    age = CASAgeGenderFlags.Toddler;
                    break;
                case ControlIDs.AgeChildButton:
                    age = CASAgeGenderFlags.Child;
                    break;
                case ControlIDs.AgeTeenButton:
                    age = CASAgeGenderFlags.Teen;
                    break;
                case ControlIDs.AgeYoungAdultButton:
                    age = CASAgeGenderFlags.YoungAdult;
                    break;
                case ControlIDs.AgeAdultButton:
                    age = CASAgeGenderFlags.Adult;
                    break;
                case ControlIDs.AgeElderButton:
                    age = CASAgeGenderFlags.Elder;
                    break;
            }

            ICASModel model = Responder.Instance.CASModel;

            if (model.Age != age)
            {
                SetupTertiarySliderVisibility(age, model.Gender);

                // Update the werewolf puck.
                CASPuck.UpdateWerewolfButton();

                CASPuck.ShowInputBlocker();
                model.Age = age;
                CASController controller = CASController.Singleton;
                // Sends the current names with the new age to the controller's first-name
                // delegate. The astrology sign is the fixed string "Gemini", not the model's
                // zodiac.
                controller.OnSimFirstNameChanged(model.FirstName, model.LastName, age, model.Gender, "Gemini");
                controller.RefreshCamera(CASCameraLerp.kCASCameraFastLerpTime);
                
                SetupWindowHeight();
            }
        }

        private void OnGenderButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            CASAgeGenderFlags gender = CASAgeGenderFlags.Male;
            if (sender.ID == (uint)ControlIDs.GenderMaleButton)
            {
                gender = CASAgeGenderFlags.Male;
            }
            else
            {
                gender = CASAgeGenderFlags.Female;
            }

            ICASModel model = Responder.Instance.CASModel;

            // Slider visibility and the panel height are updated even when the gender does not
            // change. The model and the controller are only touched when it does.
            SetupTertiarySliderVisibility(model.Age, gender);

            if (model.Gender != gender)
            {
                CASPuck.ShowInputBlocker();
                model.Gender = gender;
                CASController controller = CASController.Singleton;
                controller.OnSimFirstNameChanged(model.FirstName, model.LastName, model.Age, gender, "Gemini");
            }

            SetupWindowHeight();
        }

        /// <summary>
        /// Writes the field's caption to the model on every text change, then notifies the
        /// controller's first-name or last-name delegate, if one is set, with the model's zodiac.
        /// </summary>
        private void OnNameTextEditChange(WindowBase sender, UITextChangeEventArgs eventArgs)
        {
            ICASModel model = Responder.Instance.CASModel;
            CASController controller = CASController.Singleton;

            if (sender.ID == (uint)ControlIDs.FirstNameTextEdit)
            {
                model.FirstName = sender.Caption;
            }
            else
            {
                model.LastName = sender.Caption;
            }

            if ((sender == mFirstNameTextEdit) && (controller.OnSimFirstNameChanged != null))
            {
                controller.OnSimFirstNameChanged(mFirstNameTextEdit.Caption, model.LastName, model.Age, model.Gender, model.Zodiac.ToString());
            }

            if ((sender == mLastNameTextEdit) && (controller.OnSimLastNameChanged != null))
            {
                controller.OnSimLastNameChanged(model.FirstName, mLastNameTextEdit.Caption, model.Age, model.Gender, model.Zodiac.ToString());
            }
        }

        private void OnNameTextEditAccept(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
        {
            // On accept the caption is trimmed first, so the model receives the name without
            // leading or trailing whitespace.
            sender.Caption = sender.Caption.Trim();

            ICASModel model = Responder.Instance.CASModel;
            if (sender.ID == (uint)ControlIDs.FirstNameTextEdit)
            {
                model.FirstName = sender.Caption;
            }
            else
            {
                model.LastName = sender.Caption;
            }

            CASController controller = CASController.Singleton;
            controller.OnSimFirstNameChanged(model.FirstName, model.LastName, model.Age, model.Gender, "Gemini");
        }

        private void OnNameTextEditValidate(WindowBase sender, UITextValidateEventArgs eventArgs)
        {
            // Validates the pending change with CASController.IsNameValid and marks the event
            // handled. The invalid-character window tracks the result.
            eventArgs.TextValidated = CASController.IsNameValid(eventArgs.TextChange);
            eventArgs.Handled = true;

            mInvalidCharacterWindow.Visible = !eventArgs.TextValidated;
        }

        /// <summary>
        /// Each of these model event handlers queues a refresh. The thumbnail call and
        /// UpdateFromModel both add simulator tasks, which wait until the model stops processing.
        /// </summary>
        private void OnSimPreviewChange(int simIndex)
        {
            OnDynamicUpdateCurrentSimThumbnail();
            UpdateFromModel();
        }

        private void OnSimAddedToHousehold(int simIndex)
        {
            UpdateFromModel();
        }

        private void OnSimDeleted(int newSimIndex)
        {
            UpdateFromModel();
        }

        private void OnSimLoaded(ResourceKey key)
        {
            OnDynamicUpdateCurrentSimThumbnail();
            UpdateFromModel();
        }

        private void OnSimRandomized()
        {
            OnDynamicUpdateCurrentSimThumbnail();
            UpdateFromModel();
        }

        private void OnSimPreviewLoadFinished()
        {
            OnDynamicUpdateCurrentSimThumbnail();
            UpdateFromModel();
        }

        /// <summary>
        /// Age tooltips depend on gender and on werewolf state, so they are rebuilt here. This also
        /// releases the input blocker raised by the age and gender handlers.
        /// </summary>
        private void OnSimAgeGenderChanged(CASAgeGenderFlags age, CASAgeGenderFlags gender)
        {
            UpdateAgeTooltip();
            CASPuck.HideInputBlockerWhenReady();
        }

        /// <summary>
        /// Tab moves keyboard focus between the two name fields, activating the target field first
        /// if it is still disabled, and puts the cursor at the end of its text.
        /// </summary>
        private void OnNameTextEditTab(WindowBase sender, UIEventArgs args)
        {
            if (sender == mFirstNameTextEdit)
            {
                if (!mLastNameTextEdit.Enabled)
                {
                    OnTextEditFirstMouseDown(mLastNameTextEdit, null);
                }
                UIManager.SetFocus(InputContext.kICKeyboard, mLastNameTextEdit);
                mLastNameTextEdit.CursorIndex = (uint)mLastNameTextEdit.Caption.Length;
            }
            else if (sender == mLastNameTextEdit)
            {
                if (!mFirstNameTextEdit.Enabled)
                {
                    OnTextEditFirstMouseDown(mFirstNameTextEdit, null);
                }
                UIManager.SetFocus(InputContext.kICKeyboard, mFirstNameTextEdit);
                mFirstNameTextEdit.CursorIndex = (uint)mFirstNameTextEdit.Caption.Length;
            }
        }

        private void OnSkinToneSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
        {
            Slider slider = sender as Slider;
            if (slider == null)
            {
                return;
            }

            // A slider value of 192 gives 0.75. Nothing is sent when the value equals the cached
            // mSkin.
            float newValue = slider.Value / kSliderMaxFloat;

            if (newValue != mSkin)
            {
                ICASModel model = Responder.Instance.CASModel;

                IUIManager manager = (IUIManager)AppDomain.CurrentDomain.GetData("UIManager");
                mSkin = newValue;

                ResourceKey rampKey = CASUtils.GetSkinToneRampKey(model.GetSkinToneKey());
                rampKey.TypeId = 0x2F7D0004;

                // Samples the current ramp image at (mSkin, mSkin) for the swatch colour, so a
                // tone of 0.75 samples (0.75, 0.75).
                Color rampPixel = manager.PickPixel(rampKey, mSkin, mSkin);
                mSkinToneSwatch.ShadeColor = rampPixel;

                model.RequestSkinTone(mSkin, mFirstSliderChange);

                mFirstSliderChange = false;
            }
        }

        private void OnThinHeavySliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
        {
            Slider slider = sender as Slider;
            if (slider == null)
            {
                return;
            }

            int sliderValue = slider.Value;

            float thin = 0;
            float fat = 0;

            // Values below 128 map to thin and the rest to fat. For example, 64 gives thin = 64 /
            // 128 = 0.5, 200 gives fat = 72 / 128 = 0.5625, and 128 gives 0 for both.
            if (sliderValue < kSliderHalfValue)
            {
                fat = 0;
                thin = (float)(kSliderHalfValue - sliderValue) / kSliderHalfFloat;
            }
            else
            {
                thin = 0;
                fat = ((float)sliderValue - kSliderHalfValue) / kSliderHalfFloat;
            }

            ICASModel model = Responder.Instance.CASModel;
            float curThin = model.GetMorphThin();
            float curFat = model.GetMorphFat();

            // Sends a request only when thin or fat differs from the model's current values, so
            // repeated events at the same position do not resend.
            if ((thin != curThin) || (fat != curFat))
            {
                model.RequestMorphThinFat(thin, fat, mFirstSliderChange);

                mFirstSliderChange = false;
            }
        }

        private void OnMuscleSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
        {
            Slider slider = sender as Slider;
            if (slider == null)
            {
                return;
            }

            ICASModel model = Responder.Instance.CASModel;
            // The value is divided by 256 even when the maximum is raised, so a transformed
            // werewolf at a maximum of 320 reaches a fit of 1.25.
            float newValue = slider.Value / kSliderMaxFloat;
            if (newValue != model.GetMorphFit())
            {
                model.RequestMorphFit(newValue, mFirstSliderChange);

                mFirstSliderChange = false;
            }
        }

        private void OnMuscleDefinitionSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
        {
            Slider slider = sender as Slider;
            if (slider == null)
            {
                return;
            }

            ICASModel model = Responder.Instance.CASModel;
            float newValue = slider.Value / kSliderMaxFloat;

            // Sends the first secondary normal map weight on every change, always with false, and
            // leaves mFirstSliderChange set.
            model.RequestSecondaryNormalMapWeight(0, newValue, false);
        }

        private void OnBreastSizeSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
        {
            Slider slider = sender as Slider;
            if (slider == null)
            {
                return;
            }

            ICASModel model = Responder.Instance.CASModel;

            if (model.Gender == CASAgeGenderFlags.Female)
            {
                // The blend data stores the raw fraction, but the weight sent to the model peaks
                // at the middle. A value of 0.25 gives 0.5, 0.5 gives 1.0, 0.75 gives 0.75 and 1.0
                // gives 0.5, while a negative value is held at 0.
                float newValue = slider.Value / kSliderMaxFloat;
                mBreastSizeBlendData.Value = newValue;

                float breastSize = newValue;
                if (breastSize < 0)
                {
                    breastSize = 0;
                }
                else if (breastSize < 0.5f)
                {
                    breastSize *= 2.0f;
                }
                else
                {
                    breastSize = 1.5f - breastSize;
                }

                model.RequestSecondaryNormalMapWeight(1, breastSize, true);
            }
        }

        private void OnSliderMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // Raises OnBodyTypeChanged only if a value change during this drag cleared the flag.
            // The muscle definition and breast size handlers do not clear it, so dragging them
            // alone does not raise it. Setting Tag to true lets SetupControlValues update this
            // slider again.
            if (!mFirstSliderChange)
            {
                CASController controller = CASController.Singleton;
                if (controller.OnBodyTypeChanged != null)
                {
                    controller.OnBodyTypeChanged();
                }
            }
            mFirstSliderChange = false;
            sender.Tag = true;
        }

        private void OnSliderMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // Marks the start of a drag. The next body change request is sent with true, and Tag
            // false makes SetupControlValues leave this slider alone until mouse up.
            mFirstSliderChange = true;
            sender.Tag = false;
        }

        /// <summary>
        /// Does nothing for a key with instance ID 0, and returns before changing anything if no
        /// ramp key can be derived. Otherwise it sets the custom content icon, tints the swatch
        /// from the ramp image at (mSkin, mSkin), and loads the ramp image into the ramp window.
        /// </summary>
        private void SetSkinToneRamp(ResourceKey myKey)
        {
            if (myKey.InstanceId != 0)
            {
                IUIManager manager = (IUIManager)AppDomain.CurrentDomain.GetData("UIManager");

                ResourceKey rampKey = CASUtils.GetSkinToneRampKey(myKey);
                if (rampKey == ResourceKey.kInvalidResourceKey)
                    return;

                mCustomContentIcon.ContentType = UIUtils.GetCustomContentType(myKey);

                rampKey.TypeId = 0x2F7D0004;
                Color rampPixel = manager.PickPixel(rampKey, mSkin, mSkin);
                mSkinToneSwatch.ShadeColor = rampPixel;

                Window skinToneWindow = this.GetChildByID((uint)CASBasics.ControlIDs.SkinToneRamp, true) as Window;
                if (skinToneWindow != null)
                {
                    ImageDrawable rampDrawable = skinToneWindow.Drawable as ImageDrawable;
                    if (rampDrawable != null)
                    {
                        rampDrawable.Image = UIManager.LoadUIImage(rampKey);
                        skinToneWindow.Invalidate();
                    }
                }
            }
        }

        private void OnUndo()
        {
            // Undo and redo can change any model value, so the whole page is refreshed. These
            // handlers are registered in SetState.
            UpdateFromModel();
        }

        private void OnRedo()
        {
            UpdateFromModel();
        }

        /// <summary>
        /// When the fade ends with the page hidden, it finishes the shutdown that SetState put off:
        /// it removes the undo and redo handlers, reports mTargetState, deactivates the controller
        /// and queues Unload as a simulator task. When the fade ends with the page visible, it
        /// restores the duration that a fast Activate set to 0.
        /// </summary>
        private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            if (!Visible)
            {
                ICASModel icasModel = Responder.Instance.CASModel;
                icasModel.UndoSelected -= new Sims3.UI.CAS.UndoRedoSelected(this.OnUndo);
                icasModel.RedoSelected -= new Sims3.UI.CAS.UndoRedoSelected(this.OnRedo);

                if (this.UINodeShutdown != null)
                {
                    this.UINodeShutdown(this.mTargetState); 
                }
                CASController.Singleton.Activate(false);
                Simulator.AddObject(new OneShotFunctionTask(Unload));

            }
            else
            {
                mFadeEffect.Duration = mFadeTime;
            }
        }

        // Method below is responsible for showing the occult selection popup when the button above it is clicked
        private void OnSupernaturalTypeButtonPressed(WindowBase sender, UIHandledEventArgs args)
        {
            // Toggles the popup. OnSupernaturalTypePopupFocusLost closes it again once the cursor
            // leaves it.
            mSupernaturalTypePopup.Visible = !mSupernaturalTypePopup.Visible;
        }

        private void OnOccultTypeSelected(WindowBase sender, UIHandledEventArgs args)
        {
            CASController cont = CASController.Singleton;
            // Tells the controller about the coming change first, then queues DoSelectOccultType
            // as a simulator task, because that method sleeps while waiting for the model.
            cont.OnOccultAboutToChange((OccultTypes)sender.Tag);
            Simulator.AddObject(new OneShotFunctionWithParams(DoSelectOccultType, sender.Tag));
        }

        private void OnDynamicUpdateCurrentSimThumbnail()
        {
            // Defers the selector icon update to a task that first waits for the model to finish
            // processing.
            Simulator.AddObject(new OneShotFunctionTask(DynamicUpdateCurrentSimThumbnailTask));
        }

        private void OnSupernaturalBasicsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Hides and disables all three sub-panels, then shows only the one for the current
            // occult type. Ghost and Fairy rebuild their grid so that it reflects the current
            // selection, and any other type leaves all panels hidden.
            mHumanBasicsWindow.Visible = false;
            mFairWingSelectionWindow.Visible = false;
            mGhostDeathTypeSelectionWindow.Visible = false;

            mHumanBasicsWindow.Enabled = false;
            mFairWingSelectionWindow.Enabled = false;
            mGhostDeathTypeSelectionWindow.Enabled = false;

            switch (Responder.Instance.CASModel.CurrentOccultType)
            {
                case OccultTypes.Ghost:
                    mGhostDeathTypeSelectionWindow.Visible = true;
                    mGhostDeathTypeSelectionWindow.Enabled = true;

                    UpdateGhostDeathTypeFromModel();
                    mGhostDeathTypeItemGrid.Clear();
                    PopulateGhostGrid();
                    break;

                case OccultTypes.Fairy:
                    mFairWingSelectionWindow.Visible = true;
                    mFairWingSelectionWindow.Enabled = true;

                    mFairyWingSelectionItemGrid.Clear();
                    PopulateFairyWingItemGrid();
                    break;
            }

            SetupWindowHeight();
        }

        private void OnHumanBasicsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Returns to the human basics panel, then resizes the panel, which drops the fixed
            // ghost height.
            mHumanBasicsWindow.Visible = true;
            mHumanBasicsWindow.Enabled = true;

            mFairWingSelectionWindow.Visible = false;
            mGhostDeathTypeSelectionWindow.Visible = false;

            mFairWingSelectionWindow.Enabled = false;
            mGhostDeathTypeSelectionWindow.Enabled = false;

            SetupWindowHeight();
        }

        private void OnGhostDeathTypeDropDown_SelectionChange(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {

        }

        private void OnDeathTypeButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        { 
            // The Tag holds the death type name exactly as the model supplied it in
            // PopulateGhostGrid, and it is written back as the current death type string.
            string newType = (string)sender.Tag;
            newType.Replace(" ", String.Empty);

            Responder.Instance.CASModel.GhostDeathTypeString = newType;
            OnDynamicUpdateCurrentSimThumbnail();

            // Moves the highlight the same way as OnFairyWingButtonClick: it hides every glow,
            // then shows the glow in the clicked button's cell.
            Window glowWin;
            foreach (ItemGridCellItem item in mGhostDeathTypeItemGrid.Items)
            {
                WindowBase ghostItemWindow = item.mWin;
                if (ghostItemWindow != null)
                {
                    glowWin = ghostItemWindow.GetChildByID((uint)ControlIDs.GridItemGlowWindow, true) as Window;
                    glowWin.Visible = false;
                }
            }

            Button senderButton = sender as Button;
            if (senderButton != null)
                senderButton.Selected = true;

            glowWin = sender.Parent.GetChildByID((uint)CASBasics.ControlIDs.GridItemGlowWindow, true) as Window;
            glowWin.Visible = true;
        }

        private void OnColorPickerClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            // Takes the current wing colour and type before the dialog can change them, so that
            // cancelling can restore both. The dialog itself is opened from a queued task.
            mOriginalFairyWingColor = Responder.Instance.CASModel.CurrentWingColor;
            mOriginalWingType = Responder.Instance.CASModel.CurrentWingType;

            Simulator.AddObject(new OneShotFunctionTask(ShowColorPickerTask));
            args.Handled = true;
        }

        private void OnSupernaturalTypePopupFocusLost(WindowBase sender, UIEventArgs args)
        {
            if (mSupernaturalTypePopup.Visible)
            {
                Vector2 ptInWindow = UIManager.GetCursorPosition();
                ptInWindow = mSupernaturalTypePopup.ScreenToWindow(ptInWindow);

                if (!mSupernaturalTypePopup.Area.Contains(ptInWindow))
                {
                    this.HidePopup();
                }
            }
        }

        private void ShowColorPickerTask()
        {
            // The colour handlers are attached only around the Show call and removed right after
            // it returns.
            CASSingleColorPickerDialog.OnColorChanged += new CASSingleColorPickerDialog.ColorChanged(this.OnColorChanged);
            CASSingleColorPickerDialog.OnDialogClosed += new CASSingleColorPickerDialog.DialogClosed(this.OnDialogClosed);
            Vector3 originalColor = Responder.Instance.CASModel.CurrentWingColor;
            // The model colour is stored as 0 to 1 components and is scaled to the dialog's 0 to
            // 255 range with truncation, so 0.5 becomes 127.
            Color color = new Color((int)(originalColor.x * 255), (int)(originalColor.y * 255), (int)(originalColor.z * 255), 1);
            string localizedDescription = CASBasics.LocalizeEP07String("FairyWingColorPicker");
            CASSingleColorPickerDialog.Show(color, localizedDescription, false, (string)null);
            CASSingleColorPickerDialog.OnColorChanged -= new CASSingleColorPickerDialog.ColorChanged(this.OnColorChanged);
            CASSingleColorPickerDialog.OnDialogClosed -= new CASSingleColorPickerDialog.DialogClosed(this.OnDialogClosed);
        }

        private void OnColorChanged(Color color)
        {
            // Previews each colour the user picks by converting it back to 0 to 1 components and
            // applying it with its perceived luminance.
            Vector3 wingRemappedColor = new Vector3((float)color.Red / 255f, (float)color.Green / 255f, (float)color.Blue / 255f);
            this.mPerceivedLuminance = Color.CalculatePerceivedLuminence(wingRemappedColor);
            Responder.Instance.CASModel.SetFairyWingColor(wingRemappedColor, this.mPerceivedLuminance);
        }

        private void OnDialogClosed(bool accept, bool colorChanged, Color color)
        {
            // Acts only when the colour changed. On accept it requests the new wings with the
            // original colour passed alongside. On cancel it reapplies the original colour and
            // wing type, using the luminance from the last previewed colour.
            if (colorChanged)
            {
                ICASModel model = Responder.Instance.CASModel;
                if (accept)
                {
                    Vector3 wingRemappedColor = new Vector3((float)color.Red / 255f, (float)color.Green / 255f, (float)color.Blue / 255f);
                    this.mPerceivedLuminance = Color.CalculatePerceivedLuminence(wingRemappedColor);
                    Responder.Instance.CASModel.RequestSetFairyWings(wingRemappedColor, this.mOriginalFairyWingColor);
                }
                else
                {
                    Responder.Instance.CASModel.SetFairyWingColor(this.mOriginalFairyWingColor, this.mPerceivedLuminance);
                    Responder.Instance.CASModel.SetFairyWingType(this.mOriginalWingType);
                }
            }
        }

        /// <summary>
        /// Both of these helpers only recompute the panel height for the current layout state.
        /// </summary>
        private void DisableSliderVisibility(OccultTypes currentType)
        {
            SetupWindowHeight();
        }

        private void EnableSliderVisibility(OccultTypes currentType)
        {
            SetupWindowHeight();
        }

        /// <summary>
        /// Runs as a simulator task and sleeps. It shows the input blocker, shows the werewolf
        /// notice the first time a werewolf is picked, and requests the new type. It then yields 30
        /// times and waits until the model stops processing before refreshing the occult buttons,
        /// caption, popup and controls. The blocker is released with a callback that refreshes the
        /// selector icon.
        /// </summary>
        private void DoSelectOccultType(object newType)
        {
            CASPuck.ShowInputBlocker();
            OccultTypes newOccult = (OccultTypes)newType;

            if (newOccult == OccultTypes.Werewolf)
            {
                if (!mShowedWerewolfMsg)
                {
                    mShowedWerewolfMsg = true;

                    // Used a string from the loc file to allow for translation
                    string werewolf_message = CASBasics.LocalizeEP07String("WerewolfSelectedTNSText");
                    StyledNotification.Format notificationFormat = new StyledNotification.Format(werewolf_message, StyledNotification.NotificationStyle.kSystemMessage);
                    StyledNotification.Show(notificationFormat, "Select_Werewolf");
                }
            }

            // Without the yields and the wait that follow, the refresh below could read the model
            // before the new occult type has been applied.
            Responder.Instance.CASModel.RequestSetOccultType(newOccult);

            for (int i = 0; i < 30; i++)
            {
                Simulator.Sleep(0);
            }

            ICASModel icasModel = Responder.Instance.CASModel;
            while (icasModel.IsProcessing())
            {
                Simulator.Sleep(0);
            }

            UpdateOccultDependentUI(newOccult);
            Responder.Instance.CASModel.UpdateVisualsToCurrent();
            SetSupernaturalTypeNameCaption();

            HidePopup();
            UpdateFromModel();

            mGenderFemaleButton.Enabled = true;
            mGenderMaleButton.Enabled = true;
            mGenderFemaleButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Basics:Female");
            mGenderMaleButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Basics:Male");

            CASPuck.HideInputBlockerWhenReadyWithCallback(new Sims3.UI.Function(OnDynamicUpdateCurrentSimThumbnail));
        }

        /// <summary>
        /// This method updates visuals based on the Sim's current occult type.
        /// </summary>
        private void UpdateVisualOverrides()
        {
            OccultTypes type = Responder.Instance.CASModel.CurrentOccultType;
            // Vampire, Genie, Werewolf and Ghost each get their own visual override, and None,
            // Fairy and Witch get the None override. Any other type leaves the override unchanged.
            switch (type) // based on the occult type, go through occult specific methods to handle visual overrides
            {
                case OccultTypes.Vampire:
                    Responder.Instance.CASModel.SetVisualOverride(OccultTypes.Vampire);
                    break;
                case OccultTypes.Genie:
                    Responder.Instance.CASModel.SetVisualOverride(OccultTypes.Genie);
                    break;
                case OccultTypes.Werewolf:
                    Responder.Instance.CASModel.SetVisualOverride(OccultTypes.Werewolf);
                    break;
                case OccultTypes.Ghost:
                    Responder.Instance.CASModel.SetVisualOverride(OccultTypes.Ghost);
                    break;
                case OccultTypes.None: // Human
                case OccultTypes.Fairy:
                case OccultTypes.Witch:
                    Responder.Instance.CASModel.SetVisualOverride(OccultTypes.None);
                    break;
            }
        }

        private void UpdateGhostDeathTypeFromModel()
        {
        }

        /// <summary>
        /// The argument is not read. Which basics buttons are shown depends on the model's
        /// CurrentOccultType: a Ghost gets Human and Ghost, a Fairy gets Human and Fairy, and every
        /// other type gets none.
        /// </summary>
        private void UpdateOccultDependentUI(OccultTypes oldType)
        {
            // First, disable everything on the occult selector below
            mHumanBasicsButton.Visible = false;
            mGhostBasicsButton.Visible = false;
            mFairyBasicsButton.Visible = false;

            mHumanBasicsButton.Enabled = false;
            mGhostBasicsButton.Enabled = false;
            mFairyBasicsButton.Enabled = false;

            switch (Responder.Instance.CASModel.CurrentOccultType)
            {
                // now, depending on the occult type, we get to enable everything that
                // allows the user to modify some occult 'specific' attributes, like Fairy Wing selection :D
                case OccultTypes.Ghost:
                    mHumanBasicsButton.Visible = true;
                    mGhostBasicsButton.Visible = true;

                    mHumanBasicsButton.Enabled = true;
                    mGhostBasicsButton.Enabled = true;
                    break;

                case OccultTypes.Fairy:
                    mHumanBasicsButton.Visible = true;
                    mFairyBasicsButton.Visible = true;

                    mHumanBasicsButton.Enabled = true;
                    mFairyBasicsButton.Enabled = true;
                    break;
            }

            UpdateAgeSelectionButtons();
        }

        /// <summary>
        /// Enables all six age buttons for the listed types. A werewolf gets them only while it is
        /// not transformed, and any other type leaves their state as it was.
        /// </summary>
        private void UpdateAgeSelectionButtons()
        {
            switch (Responder.Instance.CASModel.CurrentOccultType)
            {
                case OccultTypes.None:
                case OccultTypes.Vampire:
                case OccultTypes.Genie:
                case OccultTypes.Ghost:
                case OccultTypes.Fairy:
                case OccultTypes.Witch:
                case OccultTypes.Mermaid:
                case OccultTypes.TimeTraveler:
                    mAgeToddlerButton.Enabled = true;
                    mAgeChildButton.Enabled = true;
                    mAgeTeenButton.Enabled = true;
                    mAgeYoungAdultButton.Enabled = true;
                    mAgeAdultButton.Enabled = true;
                    mAgeElderButton.Enabled = true;
                    break;

                case OccultTypes.Werewolf:
                    // disable age changes and respective tooltip if it's in transformed mode
                    if (mWerewolfIsTransformed)
                    {
                        mAgeToddlerButton.Enabled = false;
                        mAgeChildButton.Enabled = false;
                        mAgeTeenButton.Enabled = false;
                        mAgeYoungAdultButton.Enabled = false;
                        mAgeAdultButton.Enabled = false;
                        mAgeElderButton.Enabled = false;

                        UpdateAgeTooltip();
                    }
                    else // enable when they're not in transformed
                    {
                        mAgeToddlerButton.Enabled = true;
                        mAgeChildButton.Enabled = true;
                        mAgeTeenButton.Enabled = true;
                        mAgeYoungAdultButton.Enabled = true;
                        mAgeAdultButton.Enabled = true;
                        mAgeElderButton.Enabled = true;
                    }
                    break;
            }
        }

        private void HidePopup()
        {
            mSupernaturalTypePopup.Visible = false;
        }

        private void SetSupernaturalTypeNameCaption()
        {
            // Humans use the name of OccultTypesAll.None as the localization key, and other types
            // use their own enum name.
            OccultTypes current = Responder.Instance.CASModel.CurrentOccultType;
            string name = current.ToString();
            if (current == OccultTypes.None)
                name = OccultTypesAll.None.ToString();
            mSupernaturalTypeName.Caption = CASBasics.LocalizeEP07String(name);
        }

        private void UpdateFromModel()
        {
            // Queues HandleUpdateFromModel instead of refreshing inline. Each call adds its own
            // task, so several quick events lead to several refreshes.
            Simulator.AddObject(new OneShotFunctionTask(HandleUpdateFromModel));
        }

        private void HandleUpdateFromModel()
        {
            ICASModel model = Responder.Instance.CASModel;

            // Waits for the model to finish processing so that the names, occult state and slider
            // values read below are current.
            while (model.IsProcessing())
            {
                Simulator.Sleep(0);
            }

            mFirstNameTextEdit.Caption = model.FirstName;

            mLastNameTextEdit.Caption = model.LastName;

            SetSupernaturalTypeNameCaption();

            Responder.Instance.CASModel.UpdateVisualsToCurrent();

            this.UpdateOccultDependentUI(model.CurrentOccultType);

            SetupControlValues();
        }

        private void UpdateAgeTooltip()
        {
            ILocalizationModel locModel = Responder.Instance.LocalizationModel;

            CASAgeGenderFlags gender = Responder.Instance.CASModel.Gender;

            // Female sims get the female-specific tooltip keys for the three adult ages. Every
            // other gender value falls through to the default keys.
            switch (gender)
            {
                case CASAgeGenderFlags.Male:
                default:
                    mAgeYoungAdultButton.TooltipText = locModel.LocalizeString("UI/Feedback/CAS:YoungAdult");
                    mAgeAdultButton.TooltipText = locModel.LocalizeString("UI/Feedback/CAS:Adult");
                    mAgeElderButton.TooltipText = locModel.LocalizeString("UI/Feedback/CAS:Elder");
                    break;

                case CASAgeGenderFlags.Female:
                    mAgeYoungAdultButton.TooltipText = locModel.LocalizeString("UI/Feedback/CAS:YoungAdult_Female");
                    mAgeAdultButton.TooltipText = locModel.LocalizeString("UI/Feedback/CAS:Adult_Female");
                    mAgeElderButton.TooltipText = locModel.LocalizeString("UI/Feedback/CAS:Elder_Female");
                    break;
            }

            // handle tooltips for age browser buttons if it's a werewolf
            if (Responder.Instance.CASModel.CurrentOccultType == OccultTypes.Werewolf)
            {
                if (mWerewolfIsTransformed)
                {
                    mAgeToddlerButton.TooltipText = CASBasics.LocalizeEP07Tooltip("DisabledWhileTransformed");
                    mAgeChildButton.TooltipText = CASBasics.LocalizeEP07Tooltip("DisabledWhileTransformed");
                    mAgeTeenButton.TooltipText = CASBasics.LocalizeEP07Tooltip("DisabledWhileTransformed");
                    mAgeYoungAdultButton.TooltipText = CASBasics.LocalizeEP07Tooltip("DisabledWhileTransformed");
                    mAgeAdultButton.TooltipText = CASBasics.LocalizeEP07Tooltip("DisabledWhileTransformed");
                    mAgeElderButton.TooltipText = CASBasics.LocalizeEP07Tooltip("DisabledWhileTransformed");
                }
                else
                {
                    mAgeToddlerButton.TooltipText = locModel.LocalizeString(7910245267444548691ul);
                    mAgeChildButton.TooltipText = locModel.LocalizeString(500530120883980433ul);
                    mAgeTeenButton.TooltipText = locModel.LocalizeString(14567006414377803977ul);
                }
            }
        }

        private void DynamicUpdateCurrentSimThumbnailTask()
        {
            // Returns if the page has been unloaded since the task was queued. It then waits until
            // the model stops processing.
            if (gSingleton == null)
            {
                return;
            }

            ICASModel model = Responder.Instance.CASModel;

            while (model.IsProcessing())
            {
                Simulator.Sleep(0);
            }

            this.DynamicUpdateCurrentSimThumbnail();
        }

        /// <summary>
        /// Updates only the selector button's icon: layer 1 of its MultiDrawable gets the PNG
        /// "Select_" followed by the type name, so a vampire gets "Select_Vampire", or
        /// "Select_Human" for OccultTypes.None. Any exception thrown along the way is caught and
        /// ignored.
        /// </summary>
        public void DynamicUpdateCurrentSimThumbnail()
        {
            // Just in case..
            if (gSingleton == null)
            {
                return;
            }

            //Update supernatural thumbnail 
            try 
            {
                    ICASModel model = Responder.Instance.CASModel;

                    ISimDescription simDescription = model.CurrentSimDescription;

                    if (mSupernaturalTypeButton != null && simDescription != null)
                    {
                        MultiDrawable multiDrawable = mSupernaturalTypeButton.Drawable as MultiDrawable;
                        if (multiDrawable != null)
                        {
                            ImageDrawable supernaturalTypeDrawable = multiDrawable[1] as ImageDrawable;
                            if (supernaturalTypeDrawable != null)
                            {
                                OccultTypes currentType = Responder.Instance.CASModel.CurrentOccultType;
                                string toLoad = "Select_";
                                if (currentType != OccultTypes.None)
                                {
                                    toLoad += Responder.Instance.CASModel.CurrentOccultType.ToString();
                                }
                                else
                                {
                                    toLoad += "Human";
                                }
                                supernaturalTypeDrawable.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(toLoad, 0));
                                mSupernaturalTypeButton.Invalidate();
                            }
                        }
                    }
            } catch (Exception) {}
        }


        /// <summary>
        /// Leaving Basics saves the target state. With no fade effect, or with the page already
        /// hidden, it shuts down and unloads at once; otherwise it hides the page and
        /// OnFadeFinished finishes the job. Entering Basics removes and then re-adds the undo and
        /// redo handlers so that they are registered only once, makes this page the controller's
        /// current UI node, and switches to the full-body camera.
        /// </summary>
        public void SetState(CASState state)
        {
            CASMidState mid = state.mMidState;
            if (mid != CASMidState.Basics)
            {
                Audio.StartSound("ui_hardwindow_close");

                mTargetState = state;

                if ((mFadeEffect == null) || (!Visible))
                {
                    ICASModel icasModel = Responder.Instance.CASModel;
                    icasModel.UndoSelected -= new Sims3.UI.CAS.UndoRedoSelected(this.OnUndo);
                    icasModel.RedoSelected -= new Sims3.UI.CAS.UndoRedoSelected(this.OnRedo);
                    if (this.UINodeShutdown != null)
                    {
                        this.UINodeShutdown(state);
                    }
                    CASController.Singleton.Activate(false);
                    Unload();
                }
                else
                {
                    Visible = false;
                }

            }
            else
            {
                ICASModel model = Responder.Instance.CASModel;
                model.UndoSelected -= new Sims3.UI.CAS.UndoRedoSelected(this.OnUndo);
                model.RedoSelected -= new Sims3.UI.CAS.UndoRedoSelected(this.OnRedo);
                model.UndoSelected += new Sims3.UI.CAS.UndoRedoSelected(this.OnUndo);
                model.RedoSelected += new Sims3.UI.CAS.UndoRedoSelected(this.OnRedo);

                CASController.Singleton.mCurrUINode = this;
                CASController.Singleton.SetFullbodyCam(true);
            }
        }

        public void Activate(bool fastTransition)
        {
            // A fast transition sets the fade duration to 0. OnFadeFinished restores mFadeTime
            // once the page is visible.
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

            this.Visible = true;
            Audio.StartSound("ui_hardwindow_open");
        }

        /// <summary>
        /// Raised with the target state when the page shuts down, either directly from SetState or
        /// after the fade-out in OnFadeFinished.
        /// </summary>
        public event UINodeShutdownCallback UINodeShutdown;
    }
}
