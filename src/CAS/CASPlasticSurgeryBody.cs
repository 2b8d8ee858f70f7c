/*
 * Provides two Create-a-Sim panels. The first is a body-shape panel that converts the model's
 * thin/fat, fit, secondary normal-map weights and a breast blend value to and from sliders running
 * 0 to 256. It also hides sliders by age and gender and resizes itself to fit the visible ones.
 * The second is a three-button mirror sheet that turns button clicks into controller state changes
 * and passes each state to a child panel that it loads on demand. It runs a text fade and a
 * back-panel glide behind an input blocker. Each class is created by its static Load, which sets
 * gSingleton; leaving the panel raises UINodeShutdown and calls Unload, which clears gSingleton.
 */
using System;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using System.Collections.Generic;
using Math = System.Math;

namespace Sims3.UI.CAS
{
    public class CASPlasticSurgeryBody : Window, ICASUINode
    {
        #region Constants

        /// <summary>
        /// Sliders run from 0 to 256, so the midpoint is 128. The thin/heavy slider treats 128 as
        /// neutral, with thin below it and heavy above it.
        /// </summary>
        private const int kSliderMaxValue = 256;
        private const float kSliderMaxFloat = 256.0f;
        private const int kSliderHalfValue = kSliderMaxValue / 2;
        protected const float kSliderHalfFloat = kSliderMaxFloat / 2.0f;
        private const float kScrollbarPadding = 19.0f;

        /// <summary>
        /// GetMaxNameLength returns 10 for the listed East Asian locales and 13 for every other
        /// locale.
        /// </summary>
        private const int kMaxNameLengthNormal = 13;
        private const int kMaxNameLengthShort = 10;

        /// <summary>
        /// Instance part of the resource key for the blend unit that Init wraps in
        /// mBreastSizeBlendData.
        /// </summary>
        private const long kBreastSliderInstanceID = 6997618900402679873L;

        /// <summary>
        /// Layout numbers for SetupWindowHeightFromVisibleSliderCount. The panel height is 438 plus
        /// 50 per visible holder, and holders stack from y = 30 in steps of 50. For example, three
        /// visible holders give a height of 588 and tops at 30, 80 and 130.
        /// </summary>
        private const uint kBaseHeight = 438;
        private const uint kSliderIncrement = 50;
        private const uint kTopSliderHolderPosition = 30;

        #endregion

        #region Controls

        /// <summary>
        /// Child-window IDs looked up with GetChildByID in Init; each must match the loaded layout.
        /// </summary>
        private enum ControlIDs : uint
        {
            InvalidCharacterWindow = 0x10,
            DoneButton = 0x5DB9700,
            ThinHeavySlider = 0x5DB9715,
            MuscleSlider = 0x5DB9716,
            MuscleDefinitionSlider = 0xA29C770,
            BreastSizeSlider = 0xA2F4A60,

            ThinHeavyHolder  = 0x5DB9719,
            MuscleHolder = 0x5DB971A,
            BodyModifierWindow = 0x5DB971B,
            MuscleDefinitionHolder = 0xA2F4A10,
            BreastSizeHolder = 0xA2F4A50,
        }

        #endregion
        #region Attributes

        private WindowBase mInvalidCharacterWindow;
        private Button mDoneButton;

        /// <summary>
        /// Height of the panel as authored, captured in Init before SetupControlValues resizes it.
        /// </summary>
        private float mPanelHeight;

        private Slider mThinHeavySlider;
        private Slider mMuscleSlider;
        private Slider mMuscleDefinitionSlider;
        private Slider mBreastSizeSlider;

        private Window mThinHeavyHolder;
        private Window mMuscleHolder;
        private Window mMuscleDefinitionHolder;
        private Window mBreastSizeHolder;

        /// <summary>
        /// Used as the amount of the skin tone preset that OnGridSelect sends.
        /// </summary>
        private float mSkin;

        /// <summary>
        /// Holds the breast blend amount in the range 0 to 1. SetupControlValues reads it into the
        /// slider, and the slider handler writes it back.
        /// </summary>
        private FacialBlendData mBreastSizeBlendData;

        /// <summary>
        /// First FadeEffect on this window and its authored duration. Activate(true) sets the
        /// duration to zero, and OnFadeFinished restores mFadeTime once the window has faded in.
        /// </summary>
        private FadeEffect mFadeEffect;
        private float mFadeTime;
        /// <summary>
        /// Target state saved by SetState before a fade-out, then passed to UINodeShutdown when
        /// OnFadeFinished sees the window hidden.
        /// </summary>
        private CASState mTargetState;

        /// <summary>
        /// Set on slider mouse down and passed to the first thin/fat or fit request of a drag,
        /// which then clears it. On mouse up, OnBodyTypeChanged fires only if such a request
        /// cleared it. The muscle definition and breast sliders never clear it.
        /// </summary>
        private bool mFirstSliderChange;

        private static Layout sBasicsLayout;

        internal static CASPlasticSurgeryBody gSingleton;

        #endregion

        #region Methods

        /// <summary>
        /// Loads the layout into the CAS UI category and takes the window exported as ID 1 as the
        /// singleton. gSingleton is null if that window is not a CASPlasticSurgeryBody.
        /// </summary>
        internal static void Load()
        {
            ResourceKey key = ResourceKey.CreateUILayoutKey("CASPlasticSurgeryBody", 0);
            sBasicsLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.CAS);
            gSingleton = (sBasicsLayout.GetWindowByExportID(1) as CASPlasticSurgeryBody);
        }

        /// <summary>
        /// Clears the singleton before tearing down the layout. After the first call, sLayout is
        /// null, so later calls only clear gSingleton.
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

        public static int GetMaxNameLength()
        {
            string locale = StringTable.GetLocale();
            switch (locale)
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

        /// <summary>
        /// Created by the UI framework with a native window handle; all setup happens in Init.
        /// </summary>
        public CASPlasticSurgeryBody(uint winHandle) : base(winHandle)
        {
        }

        /// <summary>
        /// Caches the fade effect, builds the breast blend data, binds every control and its
        /// handlers, fills the controls from the model, and subscribes to model events.
        /// </summary>
        public override void Init()
        {
            // These attributes are used to fade the window in and out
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
            
            // The blend data must exist before SetupControlValues runs, because that method reads
            // its Value for female Sims.
            mBreastSizeBlendData = new FacialBlendData(new BlendUnit(new ResourceKey(kBreastSliderInstanceID, 0xB52F5055, 0)));            

            mInvalidCharacterWindow = GetChildByID((uint) ControlIDs.InvalidCharacterWindow, true);
            mDoneButton = GetChildByID((uint)ControlIDs.DoneButton, true) as Button;
            {
                ICASModel model = Responder.Instance.CASModel;
                int maxNameLength = GetMaxNameLength();
                mDoneButton.Click += OnDoneButtonClick;
                // In PlasticSurgeryBody mode the Done button starts disabled, so the panel is left
                // through SetState instead.
                if (Responder.Instance.CASModel.CASMode == CASMode.PlasticSurgeryBody)
                {
                    mDoneButton.Enabled = false;
                }

                mPanelHeight = Area.Height;
                mThinHeavySlider = GetChildByID((uint)ControlIDs.ThinHeavySlider, true) as Slider;
                mThinHeavySlider.SliderValueChange += OnThinHeavySliderChanged;
                // All four sliders share the mouse-down and mouse-up handlers that track
                // mFirstSliderChange.
                mThinHeavySlider.MouseDown += OnSliderMouseDown;
                mThinHeavySlider.MouseUp += OnSliderMouseUp;

                mMuscleSlider = GetChildByID((uint)ControlIDs.MuscleSlider, true) as Slider;
                mMuscleSlider.SliderValueChange += OnMuscleSliderChanged;
                mMuscleSlider.MouseDown += OnSliderMouseDown;
                mMuscleSlider.MouseUp += OnSliderMouseUp;


                mMuscleDefinitionSlider = GetChildByID((uint)ControlIDs.MuscleDefinitionSlider, true) as Slider;
                mMuscleDefinitionSlider.SliderValueChange += OnMuscleDefinitionSliderChanged;
                mMuscleDefinitionSlider.MouseDown += OnSliderMouseDown;
                mMuscleDefinitionSlider.MouseUp += OnSliderMouseUp;
        
                mBreastSizeSlider = GetChildByID((uint)ControlIDs.BreastSizeSlider, true) as Slider;
                mBreastSizeSlider.SliderValueChange += OnBreastSizeSliderChanged;
                mBreastSizeSlider.MouseDown += OnSliderMouseDown;
                mBreastSizeSlider.MouseUp += OnSliderMouseUp;

                mThinHeavyHolder = GetChildByID((uint)ControlIDs.ThinHeavyHolder, true) as Window;
                mMuscleHolder = GetChildByID((uint)ControlIDs.MuscleHolder, true) as Window;
                mMuscleDefinitionHolder = GetChildByID((uint)ControlIDs.MuscleDefinitionHolder, true) as Window;
                mBreastSizeHolder = GetChildByID((uint)ControlIDs.BreastSizeHolder, true) as Window;

                // final setup
                SetupControlValues();

                // Listen for CAS events from the model:
                model.OnSimPreviewChange += OnSimPreviewChange;
                // Each model event below except age/gender change refreshes every control through
                // UpdateFromModel. Dispose removes these same handlers.
                model.OnSimAddedToHousehold += OnSimAddedToHousehold;
                model.OnSimDeleted += OnSimDeleted;
                model.OnSimLoaded += OnSimLoaded;
                model.OnSimRandomized += OnSimRandomized;
                model.OnSimAgeGenderChanged += OnSimAgeGenderChanged;
            }
        }

        /// <summary>
        /// Removes only the model handlers added in Init. The undo and redo handlers are removed in
        /// SetState and OnFadeFinished.
        /// </summary>
        public override void Dispose()
        {
            // Stop listening for CAS events from the model:
            ICASModel model = Responder.Instance.CASModel;
            model.OnSimPreviewChange -= OnSimPreviewChange;
            model.OnSimAddedToHousehold -= OnSimAddedToHousehold;
            model.OnSimDeleted -= OnSimDeleted;
            model.OnSimLoaded -= OnSimLoaded;
            model.OnSimRandomized -= OnSimRandomized;
            model.OnSimAgeGenderChanged -= OnSimAgeGenderChanged;
            base.Dispose();
        }

        #region Set and UI Events

        /// <summary>
        /// Rebuilds the whole panel from the current model: it sets visibility, then slider
        /// positions, then the panel height. Init and every model refresh call it.
        /// </summary>
        private void SetupControlValues()
        {
            ICASModel model = Responder.Instance.CASModel;
            CASAgeGenderFlags age = model.Age;
            
            bool enableMuscle = true;
            bool enableThinHeavy = true;

            // These checks rely on CASAgeGenderFlags values being ordered by age. Muscle is hidden
            // below Teen and for Elder, while thin/heavy is hidden only for Toddler.
            if (age < CASAgeGenderFlags.Teen || age == CASAgeGenderFlags.Elder )
            {
                enableMuscle = false;
            }

            if (age == CASAgeGenderFlags.Toddler)
            {
                enableThinHeavy = false;
            }
            
            mThinHeavyHolder.Visible = enableThinHeavy;
            mMuscleHolder.Visible = enableMuscle;

            SetupTertiarySliderVisibility(age, model.Gender);

            if (model.Gender == CASAgeGenderFlags.Female)
            {
                // Blend value times 256, truncated; for example, 0.5 becomes 128. For males the
                // slider keeps whatever value it last had.
                mBreastSizeSlider.Value = (int)(mBreastSizeBlendData.Value * (float)kSliderMaxFloat);
            }
            mMuscleDefinitionSlider.Value = (int)(model.SecondaryNormalMapWeights[0] * kSliderMaxFloat);

            // Divider found by a raw ID outside ControlIDs. It shows when either primary holder
            // shows, and a missing divider is skipped.
            WindowBase divider = GetChildByID(98277147, true);
            if (divider != null)
                divider.Visible = (mThinHeavyHolder.Visible || mMuscleHolder.Visible);

            float thin = model.GetMorphThin();
            float fat = model.GetMorphFat();
            // Thin wins when both morphs are set. Thin 0.5 gives 128 − round(64) = 64, while thin
            // 0 with fat 0.25 gives 128 + round(32) = 160.
            if (thin > 0.0f)
            {
                mThinHeavySlider.Value = kSliderHalfValue - (int)System.Math.Round((double)(thin * kSliderHalfFloat));
            }
            else
            {
                mThinHeavySlider.Value = kSliderHalfValue + (int)System.Math.Round((double)(fat * kSliderHalfFloat));
            }
            float fit = model.GetMorphFit();
            // Fit maps over the whole range, so fit 0.75 gives slider 192.
            mMuscleSlider.Value = (int) System.Math.Round((double)(fit * kSliderMaxFloat));

            // Must run after every Visible assignment above, because the height depends on how
            // many holders are visible.
            SetupWindowHeightFromVisibleSliderCount();
        }

        /// <summary>
        /// Shows muscle definition from Teen upward, including Elder, which SetupControlValues
        /// hides the muscle slider for. Breast size shows only for females Teen or older.
        /// </summary>
        private void SetupTertiarySliderVisibility(CASAgeGenderFlags age, CASAgeGenderFlags gender)
        {
            bool enableMuscleDef = true;
            bool enableBreast = (gender == CASAgeGenderFlags.Female);

            if (age < CASAgeGenderFlags.Teen)
            {
                enableBreast = false;
                enableMuscleDef = false;
            }

            mMuscleDefinitionHolder.Visible = enableMuscleDef;
            mBreastSizeHolder.Visible = enableBreast;
        }

        /// <summary>
        /// Collects the visible holders in a fixed order: thin/heavy, muscle, muscle definition,
        /// then breast. It then sets the panel height from their count and restacks them in that
        /// order. Each holder keeps its height and horizontal extent, and hidden holders are not
        /// moved.
        /// </summary>
        private void SetupWindowHeightFromVisibleSliderCount()
        {
            List<Window> sliders = new List<Window>();

            if (mThinHeavyHolder.Visible)
            {
                sliders.Add(mThinHeavyHolder);
            }
            if (mMuscleHolder.Visible)
            {
                sliders.Add(mMuscleHolder);
            }
            if (mMuscleDefinitionHolder.Visible)
            {
                sliders.Add(mMuscleDefinitionHolder);
            }
            if (mBreastSizeHolder.Visible)
            {
                sliders.Add(mBreastSizeHolder);
            }
            
            Rect area = this.Area;
            Vector2 bottomRight = area.BottomRight;
            Vector2 topLeft = area.TopLeft;

            // Keeps the left, top and right edges and sets the bottom to 438 + 50 × count; with no
            // visible holders the height is just 438.
            area.Set(topLeft.x, topLeft.y, bottomRight.x, kBaseHeight + (kSliderIncrement * sliders.Count));
            this.Area = area;

            uint idx = kTopSliderHolderPosition;
            foreach(Window slider in sliders)
            {
                area = slider.Area;
                bottomRight = area.BottomRight;
                topLeft = area.TopLeft;
                float height = area.Height;
                
                // Moves the holder's top to idx and its bottom to idx plus its height. For
                // example, the second visible holder spans 80 to 80 + height.
                area.Set(topLeft.x, idx, bottomRight.x, idx + height);
                slider.Area = area;

                idx += kSliderIncrement;
            }


        }

        /// <summary>
        /// The clicked cell's mTag must be a ResourceKey for the cast to succeed. The resulting
        /// preset pairs that key with mSkin.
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
        }

        /// <summary>
        /// Sends the controller to the Create-a-Sim summary. The controller then calls SetState,
        /// which fades this panel out.
        /// </summary>
        private void OnDoneButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateASim, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None));
            eventArgs.Handled = true;
        }

        /// <summary>
        /// Runs on the first mouse down on a disabled TextEdit: it enables the field, blanks its
        /// caption, applies a text style, takes keyboard focus, and unsubscribes itself so it runs
        /// only once.
        /// </summary>
        private static void OnTextEditFirstMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            TextEdit textEdit = sender as TextEdit;
            if (textEdit != null && !textEdit.Enabled)
            {
                textEdit.Enabled = true;
                textEdit.Caption = string.Empty;
                textEdit.TextStyle = 103722498U;
                UIManager.SetFocus(InputContext.kICKeyboard, textEdit);
                textEdit.MouseDown -= OnTextEditFirstMouseDown;
            }
        }

        #endregion

        #region Slider Events
        private void OnSimPreviewChange(int simIndex)
        {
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
            UpdateFromModel();
        }

        private void OnSimRandomized()
        {
            UpdateFromModel();
        }

        /// <summary>
        /// Only hides the puck's input blocker; it does not refresh the sliders itself.
        /// </summary>
        private void OnSimAgeGenderChanged(CASAgeGenderFlags age, CASAgeGenderFlags gender)
        {
            CASPuck.HideInputBlockerWhenReady();
        }

        /// <summary>
        /// Inverse of the mapping in SetupControlValues. Slider 64 gives thin (128 − 64) / 128 =
        /// 0.5 and fat 0, slider 160 gives fat 0.25, and exactly 128 gives both 0.
        /// </summary>
        private void OnThinHeavySliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
        {
            Slider slider = sender as Slider;
            if (slider == null)
            {
                return; 
            }
            int sliderValue = slider.Value;
            float thin;
            float fat;
            if (sliderValue < kSliderHalfValue)
            {
                fat = 0.0f;
                thin = (kSliderHalfValue - sliderValue) / kSliderHalfFloat;
            }
            else
            {
                thin = 0.0f;
                fat = (sliderValue - kSliderHalfValue) / kSliderHalfFloat;
            }
            ICASModel model = Responder.Instance.CASModel;
            float currentThin = model.GetMorphThin();
            float currentFat = model.GetMorphFat();
            // Skips the request when the model already holds these values, so mFirstSliderChange
            // stays set until a real change is sent.
            if (thin != currentThin || fat != currentFat)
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
            // Slider 192 gives fit 0.75. The flag handling matches the thin/heavy handler.
            float fit = slider.Value / kSliderMaxFloat;
            if (fit != model.GetMorphFit())
            {
                model.RequestMorphFit(fit, mFirstSliderChange);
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
            // Sends a weight for normal-map index 0 on every change, with no equality check and
            // without touching mFirstSliderChange.
            float weight = slider.Value / kSliderMaxFloat;
            model.RequestSecondaryNormalMapWeight(0U, weight, false);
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
                // The raw 0–1 value goes into the blend data. The normal-map weight rises to 1.0
                // at 0.5 and then falls: 0.25 gives 0.5, 0.5 gives 1.0, and 1.0 gives 0.5.
                float breastSize = slider.Value / kSliderMaxFloat;
                mBreastSizeBlendData.Value = breastSize;
                float normalMapWeight = breastSize;
                if (normalMapWeight < 0f)
                {
                    normalMapWeight = 0f;
                }
                else if (normalMapWeight < 0.5f)
                {
                    normalMapWeight *= 2f;
                }
                else
                {
                    normalMapWeight = 1.5f - normalMapWeight;
                }
                // The index 1 weight is sent with true, whereas the muscle definition request for
                // index 0 passes false.
                model.RequestSecondaryNormalMapWeight(1U, normalMapWeight, true);
            }
        }

        /// <summary>
        /// A false flag here means a thin/fat or fit request was sent during this drag. The flag is
        /// reset in both cases.
        /// </summary>
        private void OnSliderMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if(!mFirstSliderChange && CASController.Singleton.OnBodyTypeChanged != null)
                CASController.Singleton.OnBodyTypeChanged();
            mFirstSliderChange = false; 
        }

        /// <summary>
        /// Marks the start of a drag so the next morph request is flagged as the first of the drag.
        /// </summary>
        private void OnSliderMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            mFirstSliderChange = true;
        }
        #endregion

        /// <summary>
        /// Subscribed only while SetState has the panel in the PlasticSurgeryBody state; re-reads
        /// the model after an undo or redo.
        /// </summary>
        private void OnUndo()
        {
            UpdateFromModel();
        }

        private void OnRedo()
        {
            UpdateFromModel();
        }
        
        /// <summary>
        /// Called at the end of both fade directions. After a fade-in it restores the authored
        /// duration. After a fade-out it detaches undo and redo, reports mTargetState, deactivates
        /// the controller, and schedules Unload as a one-shot simulator task instead of calling it
        /// from within this handler.
        /// </summary>
        private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            if (Visible)
            {
                mFadeEffect.Duration = mFadeTime;
                return;
            }
            ICASModel model = Responder.Instance.CASModel;
            model.UndoSelected -= OnUndo;
            model.RedoSelected -= OnRedo;
            if (UINodeShutdown != null)
            {
                UINodeShutdown(mTargetState);
            }
            CASController.Singleton.Activate(false);
            Simulator.AddObject(new OneShotFunctionTask(Unload));
        }

        private void UpdateFromModel()
        {
            ICASModel model = Responder.Instance.CASModel;
            SetupControlValues();
        }

        /// <summary>
        /// Entering PlasticSurgeryBody removes the undo and redo handlers before adding them again,
        /// so repeated entries never subscribe twice. Any other state starts the exit.
        /// </summary>
        public void SetState(CASState state)
        {
            CASMidState mMidState = state.mMidState;
            if (mMidState == CASMidState.PlasticSurgeryBody)
            {
                ICASModel model = Responder.Instance.CASModel;
                model.UndoSelected -= OnUndo;
                model.RedoSelected -= OnRedo;
                model.UndoSelected += OnUndo;
                model.RedoSelected += OnRedo;
                CASController.Singleton.mCurrUINode = this;
                CASController.Singleton.SetFullbodyCam(true);
                return;
            }
            Audio.StartSound("ui_hardwindow_close");
            mTargetState = state;
            // Without a fade effect, or when already hidden, no fade will finish. The panel
            // therefore shuts down synchronously with the given state here. Otherwise hiding
            // starts the fade-out, and OnFadeFinished completes it.
            if (mFadeEffect == null || !Visible)
            {
                ICASModel model = Responder.Instance.CASModel;
                model.UndoSelected -= OnUndo;
                model.RedoSelected -= OnRedo;
                if (UINodeShutdown != null)
                {
                    UINodeShutdown(state);
                }
                CASController.Singleton.Activate(false);
                Unload();
                return;
            }
            Visible = false;
        }

        /// <summary>
        /// A fast transition sets the fade duration to zero before showing the window;
        /// OnFadeFinished puts the authored duration back.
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
            Audio.StartSound("ui_hardwindow_open");
        }

        /// <summary>
        /// Raised with the next state when this panel leaves. CASMirrorSheet subscribes its own
        /// SetState to the same event on its child panels.
        /// </summary>
        public event UINodeShutdownCallback UINodeShutdown;

        #endregion
    }

    /// <summary>
    /// Sheet with three navigation buttons that sends the controller to Mirror states and hosts the
    /// child panel for the chosen state. Leaving the summary fades the text panel out and then
    /// glides the back panel away. Returning glides it back and fades the text in, with an input
    /// blocker shown in between.
    /// </summary>
    public class CASMirrorSheet : Window, ICASUINode
    {
        #region Constants

        /// <summary>
        /// Text color of the focused button; mBaseColor restores the color when focus is lost.
        /// </summary>
        private const uint kHighlightColor = 0xFFFFFFFF;
        private const int kNumButtons = 3;

        #endregion

        #region Controls

        private enum ControlIDs : uint
        {
            /// <summary>
            /// Button and text IDs are consecutive, so Init finds them as 0x777000 + i and 0x777010
            /// + i. The focus handlers recover i by subtracting Button1.
            /// </summary>
            Button1 = 0x777000,
            Button2 = 0x777001,
            Button3 = 0x777002,
            Button1Text = 0x777010,
            Button2Text = 0x777011,
            Button3Text = 0x777012,

            TextPanel = 0x777020,
            BackPanel = 0x777021,
            InputBlocker = 0x777FFF
        }

        #endregion

        #region Attributes

        // Child Windows
        private Window mTextWindow;

        // Panel fading
        private FadeEffect mFadeEffect;
        private GlideEffect mGlideEffect;
        private float mFadeTime;
        private float mGlideTime;
        private uint mBaseColor;

        /// <summary>
        /// The selected button, or null while the sheet shows its summary. DoTransition uses it to
        /// decide between animating out and animating in.
        /// </summary>
        private Button mPrevNavigationButton;

        /// <summary>
        /// mTransitionOut is the direction of the current animation, while mFading and mGliding
        /// mark a text fade or panel glide still running. DoTransition reads them to continue or
        /// reverse an animation part-way through.
        /// </summary>
        private bool mTransitionOut;
        private bool mFading;
        private bool mGliding;

        private Button[] mButtons = new Button[kNumButtons];
        private Text[] mButtonText = new Text[kNumButtons];

        /// <summary>
        /// Shown from the start of a transition until the final fade or glide handler hides it.
        /// </summary>
        private WindowBase mInputBlocker;

        /// <summary>
        /// Child panel chosen by SetState. After the sheet finishes animating out it is activated,
        /// and SetState clears it on every call.
        /// </summary>
        private ICASUINode mActiveChild;

        private static Layout sMirrorSheetLayout;

        internal static CASMirrorSheet gSingleton;

        #endregion

        /// <summary>
        /// Same pattern as the body panel: loads the layout and takes the window exported as ID 1
        /// as the singleton.
        /// </summary>
        internal static void Load()
        {
            ResourceKey key = ResourceKey.CreateUILayoutKey("CASMirrorSheet", 0);
            sMirrorSheetLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.CAS);
            gSingleton = (sMirrorSheetLayout.GetWindowByExportID(1) as CASMirrorSheet);
        }

        /// <summary>
        /// Clears the singleton, then shuts down and disposes the layout once; sMirrorSheetLayout
        /// is null on later calls.
        /// </summary>
        private static void Unload()
        {
            gSingleton = null;
            if (sMirrorSheetLayout != null)
            {
                sMirrorSheetLayout.Shutdown();
                sMirrorSheetLayout.Dispose();
                sMirrorSheetLayout = null;
            }
        }

        #region Init

        public CASMirrorSheet(uint winHandle) : base(winHandle)
        {
        }

        /// <summary>
        /// For each button, binds the handlers and moves the authored tooltip into Tag while
        /// blanking the visible tooltip. DoTransition restores the tooltips from Tag when the text
        /// panel hides.
        /// </summary>
        public override void Init()
        {
            for (uint i = 0; i < kNumButtons; ++i)
            {
                mButtons[i] = GetChildByID(0x777000 + i, true) as Button;
                mButtons[i].Click += OnNavigationButtonClick;
                mButtons[i].FocusAcquired += OnNavigationFocusAcquired;
                mButtons[i].FocusLost += OnNavigationFocusLost;
                mButtons[i].MouseDown += OnNavigationButtonMouseDown;

                mButtons[i].Tag = mButtons[i].TooltipText;
                mButtons[i].TooltipText = "";

                mButtonText[i] = GetChildByID(0x777010 + i, true) as Text;
            }
         
            // The index works out to 0, so the base color is taken from the first button's text.
            mBaseColor = mButtonText[(int)ControlIDs.Button1 - (int)ControlIDs.Button1].TextColor.ARGB;

            mTextWindow = GetChildByID(0x777020, true) as Window;

            mTextWindow.FadeTransitionFinished += OnTextFadeFinished;
            foreach(object effect in mTextWindow.EffectList)
            {
                mFadeEffect = effect as FadeEffect;
                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break; 
                }
            }

            // Starts hidden; clicks and transitions show it.
            mInputBlocker = GetChildByID(0x777FFF, true);
            mInputBlocker.Visible = false;

            // The glide effect on the back panel drives OnPanelGlideFinished. Its authored
            // duration is kept so a fast transition can zero it and restore it later.
            Window backPanel = GetChildByID(0x777021, true) as Window;
            backPanel.EffectFinished += OnPanelGlideFinished;
            foreach (object effect in backPanel.EffectList)
            {
                mGlideEffect = effect as GlideEffect;
                if (mGlideEffect != null)
                {
                    mGlideTime = mGlideEffect.Duration;
                    break;
                }
            }

        }
        
        #endregion


        #region UI Event handling
        /* UI EVENT HANDLING
         * These functions are UI event handlers
         */

        private void OnNavigationButtonMouseDown(WindowBase sender, UIMouseEventArgs args)
        {
            // Swallows mouse downs while the puck reports it is busy.
            if (CASPuck.gSingleton.UiBusy)
            {
                args.Handled = true;
            }
        }

        /// <summary>
        /// Clicking the selected button again returns to the Mirror summary. Clicking any other
        /// button selects it and changes state. When no button was selected before, the blocker
        /// also shows and the controller is deactivated.
        /// </summary>
        private void OnNavigationButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (CASPuck.gSingleton.UiBusy)
            {
                return; 
            }
            Button button = sender as Button;
            if (mPrevNavigationButton != null)
            {
                mPrevNavigationButton.Selected = false;
            }
            if (button != null)
            {
                if (button == mPrevNavigationButton)
                {
                    mInputBlocker.Visible = true;
                    mPrevNavigationButton = null;

                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.Mirror, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None));
                }
                else
                {
                    bool enableBlocker = mPrevNavigationButton == null; 
                    mPrevNavigationButton = button;
                    SetStateFromID((ControlIDs)sender.ID);

                    if (enableBlocker)
                    {
                        mInputBlocker.Visible = true;
                        CASController.Singleton.Activate(false);
                    }

                }
                eventArgs.Handled = true;
            }
        }
        
        /// <summary>
        /// A finished fade-out continues the exit by gliding the back panel out. A finished fade-in
        /// ends the entry by hiding the blocker.
        /// </summary>
        private void OnTextFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            mFading = false;

            if (mTransitionOut)
            {
                mGliding = true;
                mGlideEffect.TriggerEffect(false);
            }
            else
            {
                mInputBlocker.Visible = false;
            }
        }

        /// <summary>
        /// For example, Button3 gives index 2. IDs below Button1 wrap to a large unsigned number
        /// and fail the &lt; 3 test, so other windows are ignored.
        /// </summary>
        private void OnNavigationFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.FocusChangeWindow == sender)
            {
                Text buttonText = null;
                uint buttonID = sender.ID - (uint)ControlIDs.Button1;
                if (0 <= buttonID && buttonID < kNumButtons)
                {
                    buttonText = mButtonText[buttonID];
                }
                if (buttonText != null)
                {
                    buttonText.TextColor = new Color(kHighlightColor);
                    buttonText.Invalidate();
                }
            }
        }

        private void OnNavigationFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.FocusChangeWindow == sender)
            {
                Text buttonText = null;
                uint buttonID = sender.ID - (uint)ControlIDs.Button1;
                if (0 <= buttonID && buttonID < kNumButtons)
                {
                    buttonText = mButtonText[buttonID];
                }
                if (buttonText != null)
                {
                    buttonText.TextColor = new Color(mBaseColor);
                    buttonText.Invalidate();
                }
            }
        }

        /// <summary>
        /// After an exit glide, the child is activated only when the fade duration is not zero.
        /// After a fast transition, Activate has already activated the child. The authored
        /// durations are then restored and the blocker hidden. After an entry glide, the text panel
        /// is shown so it fades in.
        /// </summary>
        private void OnPanelGlideFinished(WindowBase sender, UIHandledEventArgs args)
        {
            mGliding = false;
            if (mTransitionOut)
            {
                if (mFadeEffect.Duration != 0)
                {
                    mActiveChild.Activate(false);
                }
                mFadeEffect.Duration = mFadeTime;
                mGlideEffect.Duration = mGlideTime;

                Visible = true;
                mInputBlocker.Visible = false;
            }
            else
            {
                mTextWindow.Visible = true;
                for (int i = 0; i < kNumButtons; ++i)
                {
                    mButtons[i].TooltipText = string.Empty;
                }
                mFading = true;
            }
        }
        #endregion


        /// <summary>
        /// Button1 maps to Physical/Hair, Button2 to FacialDetails/Makeup and Button3 to
        /// Physical/Beard; any other ID changes nothing.
        /// </summary>
        private void SetStateFromID(ControlIDs id)
        {
            switch (id)
            {
                case ControlIDs.Button1:
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.Mirror, CASMidState.Physical, CASPhysicalState.Hair, CASClothingState.None));
                    return;
                case ControlIDs.Button2:
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.Mirror, CASMidState.FacialDetails, CASPhysicalState.Makeup, CASClothingState.None));
                    return;
                case ControlIDs.Button3:
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.Mirror, CASMidState.Physical, CASPhysicalState.Beard, CASClothingState.None));
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Moves the Selected highlight to the new button; passing null clears the selection.
        /// </summary>
        private void ActivateButton(Button newActiveButton)
        {
            if (mPrevNavigationButton != newActiveButton)
            {
                if (mPrevNavigationButton != null)
                {
                    mPrevNavigationButton.Selected = false;
                }
                mPrevNavigationButton = newActiveButton;
                if (mPrevNavigationButton != null)
                {
                    mPrevNavigationButton.Selected = true;
                }
            }
        }

        /// <summary>
        /// With a button selected, the sheet animates out in stages. If the text is visible it
        /// hides first, and if a glide is running it is retriggered outward. If neither animation
        /// is running, the child is activated directly. A fast transition with visible text zeroes
        /// both durations first.
        /// </summary>
        private void DoTransition(bool fastTransition)
        {
            if (mPrevNavigationButton != null)
            {
                mTransitionOut = true;
                if (fastTransition && mTextWindow.Visible)
                {
                    mGlideEffect.Duration = 0f;
                    mFadeEffect.Duration = 0f;
                }
                if (mTextWindow.Visible)
                {
                    mFading = true;
                    mTextWindow.Visible = false;
                    for (int i = 0; i < kNumButtons; ++i)
                    {
                        mButtons[i].TooltipText = (mButtons[i].Tag as string);
                    }
                }
                else if (mGliding)
                {
                    mGlideEffect.TriggerEffect(false);
                }
                else if (!mFading && !fastTransition && mActiveChild != null)
                {
                    mActiveChild.Activate(false);
                }
            }
            // With no button selected and the text hidden, the sheet animates in. A fade-out still
            // running is reversed by showing the text again; otherwise the glide-in starts.
            if (mPrevNavigationButton == null && !mTextWindow.Visible)
            {
                mTransitionOut = false;
                if (mFading)
                {
                    mTextWindow.Visible = true;
                    for (int j = 0; j < kNumButtons; ++j)
                    {
                        mButtons[j].TooltipText = string.Empty;
                    }
                }
                else
                {
                    mGliding = true;
                    mGlideEffect.TriggerEffect(true);
                }
            }
        }

        /// <summary>
        /// Routes every state. None and Designer report the state and unload the sheet. Mirror
        /// shows the sheet and hands the state to the matching child panel. Each child is loaded on
        /// first use, and its UINodeShutdown is wired back to this method.
        /// </summary>
        public void SetState(CASState state)
        {
            mActiveChild = null;
            if (state.mTopState == CASTopState.None)
            {
                if (UINodeShutdown != null)
                {
                    UINodeShutdown(state);
                }
                Unload();
                return;
            }
            if (state.mTopState == CASTopState.Designer)
            {
                Responder.Instance.CASModel.SimsVisible(true);
                CASPuck.Instance.ShowSkewer(false, false);
                if (UINodeShutdown != null)
                {
                    UINodeShutdown(state);
                }
                Unload();
                return;
            }
            if (state.mTopState == CASTopState.Mirror)
            {
                Responder.Instance.CASModel.SimsVisible(true);
                CASPuck.Instance.ShowSkewer(true, false);
                gSingleton.Visible = true;
                switch (state.mMidState)
                {
                    //
                    // Teleport to the top-level Sheets UI
                    //
                    case CASMidState.Summary:
                        // The summary has no child panel: the sheet becomes the controller's
                        // current node, switches to the face camera and clears the selection.
                        CASController.Singleton.mCurrUINode = this;
                        CASController.Singleton.SetFaceCam(true);
                        ActivateButton(null);
                        break;
                    //
                    // Mirror Sheet: MAKEUP
                    //
                    case CASMidState.FacialDetails:
                        ActivateButton(mButtons[1]);
                        if (CASFacialDetails.gSingleton == null)
                        {
                            CASFacialDetails.Load();
                            CASFacialDetails.gSingleton.UINodeShutdown += SetState;
                        }
                        // The child must be loaded before SetState is passed on, because Load is
                        // what sets its gSingleton.
                        mActiveChild = CASFacialDetails.gSingleton;
                        CASFacialDetails.gSingleton.SetState(state);
                        break;
                    //
                    // Mirror Sheet: PHYSICAL
                    //
                    case CASMidState.Physical:
                        ActivateButton(mButtons[0]);
                        if (CASPhysical.gSingleton == null)
                        {
                            CASPhysical.Load();
                            CASPhysical.gSingleton.UINodeShutdown += SetState;
                        }
                        mActiveChild = CASPhysical.gSingleton;
                        CASPhysical.gSingleton.SetState(state);
                        break;
                    //
                    // Mirror Sheet: MIRROR
                    //
                    case CASMidState.None:
                    // None, Mirror and any mid state not listed above all open CASMirror with the
                    // first button selected.
                    case CASMidState.Mirror:
                    default:
                        ActivateButton(mButtons[0]);
                        if (CASMirror.gSingleton == null)
                        {
                            CASMirror.Load();
                            CASMirror.gSingleton.UINodeShutdown += SetState;
                        }
                        mActiveChild = CASMirror.gSingleton;
                        CASMirror.gSingleton.SetState(state);
                        break;
                }
            }
        }

        /// <summary>
        /// For a fast transition the child is activated right away, because OnPanelGlideFinished
        /// skips activation when the fade duration is zero.
        /// </summary>
        public void Activate(bool fastTransition)
        {
            DoTransition(fastTransition);
            if (fastTransition && mActiveChild != null)
            {
                mActiveChild.Activate(true);
            }

            Visible = true;
        }

        /// <summary>
        /// Raised with the incoming state just before the sheet unloads for None or Designer.
        /// </summary>
        public event UINodeShutdownCallback UINodeShutdown;
    }
}
