/*
 * Lets the user edit a sim by clicking on the model. Clicks and hovers, taken over from
 * CASController, pick a part, a face blend region or a makeup region. Left and right arrow buttons
 * placed beside the sim then cycle parts, design presets or facial blends for that pick. Init
 * takes over the controller's events, builds the lists and enters Body mode; Dispose hands the
 * events back. The current pick, the list being cycled and its index are state shared by the
 * handlers, and camera zoom moves the screen between Body and Face modes. Glasses and earrings
 * keep separate lists driven by their own buttons.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.UI.CAS
{
  /// <summary>
  /// Single window made from a UI layout; Load and Unload own its lifetime, and SetState and
  /// Activate implement ICASUINode for closing and showing it.
  /// </summary>
  public class CASClickOnSim : Window, ICASUINode
  {
    /// <summary>
    /// Loads the layout into the CAS UI category and keeps the window exported with id 1 as
    /// gSingleton; the as-cast yields null if that window is not a CASClickOnSim.
    /// </summary>
    internal static void Load()
    {
      ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CASClickOnSim", 0);
      sLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);
      gSingleton = sLayout.GetWindowByExportID(1) as CASClickOnSim;
    }

    /// <summary>
    /// The singleton reference is dropped first, then the layout is shut down before it is
    /// disposed. A second call finds sLayout null and only clears gSingleton again.
    /// </summary>
    private static void Unload()
    {
      gSingleton = null;

      if (sLayout != null)
      {
        sLayout.Shutdown();
        sLayout.Dispose();
        sLayout = null;
      }
    }

    /// <summary>
    /// mCurrentPresets is created here because UpdateCurrentPresetsList clears and fills it during
    /// Init, while the glasses and earrings preset lists are created in InitSpecialCases.
    /// </summary>
    public CASClickOnSim(uint winHandle) : base(winHandle)
    {
      mCurrentPresets = new ArrayList();
    }

    /// <summary>
    /// Order matters here: controls are looked up before handlers are attached, InitSpecialCases
    /// creates the glasses and earrings lists before SetMode rebuilds preset lists, and
    /// InitEyeballPart sets mEyeballPart before face editing can apply presets to it.
    /// </summary>
    public override void Init()
    {
      // Takes the first FadeEffect attached to the window and remembers its configured duration.
      // Activate may set the duration to zero for a fast transition, and OnFadeFinished restores
      // it from mFadeTime.
      foreach (EffectBase effect in this.EffectList)
      {
        mFadeEffect = effect as FadeEffect;

        if (mFadeEffect != null)
        {
          mFadeTime = mFadeEffect.Duration;
          break;
        }
      }

      // When a fade ends, OnFadeFinished decides between unloading a hidden window and restoring
      // the fade duration of a shown one.
      FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(OnFadeFinished);

      mCasModel = Responder.Instance.CASModel;

      mLabelText = GetChildByID((uint)ControlIDs.LabelText, true) as Text;
      mSubLabelText = GetChildByID((uint)ControlIDs.SubLabelText, true) as Text;

      // Both captions start empty; part selection, focus on the arrows and hovering fill them
      // later.
      mLabelText.Caption = "";
      mSubLabelText.Caption = "";

      mLeftArrowWindow = GetChildByID((uint)ControlIDs.LeftArrowWindow, true) as Window;
      mRightArrowWindow = GetChildByID((uint)ControlIDs.RightArrowWindow, true) as Window;

      mLeftArrowButton = GetChildByID((uint)ControlIDs.LeftArrowButton, true) as Button;
      mRightArrowButton = GetChildByID((uint)ControlIDs.RightArrowButton, true) as Button;

      mClothingControlsWindow = GetChildByID((uint)ControlIDs.ClothingControlsWindow, true) as Window;

      mEverydayButton = mClothingControlsWindow.GetChildByID((uint)ControlIDs.EverydayButton, true) as Button;
      mFormalButton = mClothingControlsWindow.GetChildByID((uint)ControlIDs.FormalButton, true) as Button;
      mSleepwearButton = mClothingControlsWindow.GetChildByID((uint)ControlIDs.SleepwearButton, true) as Button;
      mExerciseButton = mClothingControlsWindow.GetChildByID((uint)ControlIDs.ExerciseButton, true) as Button;
      mSwimwearButton = mClothingControlsWindow.GetChildByID((uint)ControlIDs.SwimwearButton, true) as Button;
      mNakedButton = mClothingControlsWindow.GetChildByID((uint)ControlIDs.NakedButton, true) as Button;

      // Each outfit button is selected only when it matches the model's current category, so at
      // most one of them shows as selected.
      OutfitCategories outfitCategory = mCasModel.OutfitCategory;

      mEverydayButton.Selected = (outfitCategory == OutfitCategories.EVERYDAY);
      mFormalButton.Selected = (outfitCategory == OutfitCategories.FORMAL);
      mSleepwearButton.Selected = (outfitCategory == OutfitCategories.SLEEP);
      mExerciseButton.Selected = (outfitCategory == OutfitCategories.EXERCISE);
      mSwimwearButton.Selected = (outfitCategory == OutfitCategories.SWIMWEAR);
      mNakedButton.Selected = (outfitCategory == OutfitCategories.NAKED);

      mMaleFaceControlsWindow = GetChildByID((uint)ControlIDs.MaleFaceControlsWindow, true) as Window;

      mFaceControlsWindow = GetChildByID((uint)ControlIDs.FaceControlsWindow, true) as Window;
      mEditFaceButton = mFaceControlsWindow.GetChildByID((uint)ControlIDs.EditFaceButton, false) as Button;
      mEditMakeupButton = mFaceControlsWindow.GetChildByID((uint)ControlIDs.EditMakeupButton, false) as Button;

      // Both arrows share one focus handler, which shows a hint for what they change or clears it.
      mLeftArrowButton.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnArrowFocusChanged);
      mLeftArrowButton.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnArrowFocusChanged);
      mRightArrowButton.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnArrowFocusChanged);
      mRightArrowButton.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnArrowFocusChanged);

      mLeftArrowButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnLeftArrowClick);
      mRightArrowButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnRightArrowClick);

      mEverydayButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOutfitButtonClick);
      mFormalButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOutfitButtonClick);
      mSleepwearButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOutfitButtonClick);
      mExerciseButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOutfitButtonClick);
      mSwimwearButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOutfitButtonClick);
      mNakedButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOutfitButtonClick);

      mEditFaceButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnEditFaceClick);
      mEditMakeupButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnEditMakeupClick);

      mCasModel.RequestEyebrowsUseHairColor(true);
      mCasModel.RequestBodyHairUseHairColor(true);

      InitSliders();
      InitEyeballPart();
      InitSpecialCases();

      // Enters Body mode and moves the camera; SetMode sets SelectionIndex from the starting body
      // type, and the next line resets it to 0.
      SetMode(Mode.Body, true);
      mCasModel.SelectionIndex = 0;

      // Swaps the controller's own click and hover handlers for this window's, so picks on the sim
      // reach OnSimClicked and OnSimHover; Dispose reverses exactly these swaps.
      CASController controller = CASController.Singleton;
      controller.OnCameraRefreshed += new CASController.CameraRefreshed(OnCameraRefreshed);
      controller.SimClicked -= new SimMouseClick(controller.OnSimClicked);
      controller.SimClicked += new SimMouseClick(OnSimClicked);
      controller.SimHovered -= new SimMouseHover(controller.OnSimHover);
      controller.SimHovered += new SimMouseHover(OnSimHover);
      Responder.Instance.CASModel.OnSimOutfitCategoryChanged += new SimOutfitCategoryChanged(OnSimOutfitCategoryChanged);

      mCasModel.HighlightMode = CASHighlightModes.CAS_HIGHLIGHT_SIM;
      CASPuck.Instance.ShowSkewer(true, false);
    }

    /// <summary>
    /// Undoes Init's hookups. The controller gets its own click and hover handlers back. One-shot
    /// part handlers that are still attached, because a requested add or remove never reported
    /// back, are detached so the model does not call into this window after disposal. Removing a
    /// delegate that is not attached has no effect.
    /// </summary>
    public override void Dispose()
    {
      CASController controller = CASController.Singleton;
      controller.OnCameraRefreshed -= new CASController.CameraRefreshed(OnCameraRefreshed);
      controller.SimClicked -= new SimMouseClick(OnSimClicked);
      controller.SimClicked += new SimMouseClick(controller.OnSimClicked);
      controller.SimHovered -= new SimMouseHover(OnSimHover);
      controller.SimHovered += new SimMouseHover(controller.OnSimHover);

      mCasModel.OnCASPartAdded -= new CASPartAdded(OnCASPartAdded);
      mCasModel.OnCASPartRemoved -= new CASPartRemoved(OnCASPartRemoved);
      mCasModel.OnCASPartAdded -= new CASPartAdded(OnSpecialCASPartAdded);
      mCasModel.OnCASPartRemoved -= new CASPartRemoved(OnSpecialCASPartRemoved);
      Responder.Instance.CASModel.OnSimOutfitCategoryChanged -= new SimOutfitCategoryChanged(OnSimOutfitCategoryChanged);

      mCasModel.HighlightMode = CASHighlightModes.CAS_HIGHLIGHT_NONE;
      base.Dispose();
    }

    /// <summary>
    /// Each of the three sliders gets the same three handlers. Each is positioned from the model's
    /// current value, a fraction scaled by the slider maximum: with a maximum of 100 and a fit
    /// morph of 0.374, the slider shows round(37.4) = 37.
    /// </summary>
    private void InitSliders()
    {
      Slider slider = GetChildByID((uint)ControlIDs.MuscleSlider, true) as Slider;
      slider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnSliderValueChanged);
      slider.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnSliderMouseDown);
      slider.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnSliderMouseUp);

      float morphFit = mCasModel.GetMorphFit();
      slider.Value = (int)Math.Round(morphFit * (float)slider.MaxValue);

      slider = GetChildByID((uint)ControlIDs.WeightSlider, true) as Slider;
      slider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnSliderValueChanged);
      slider.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnSliderMouseDown);
      slider.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnSliderMouseUp);

      float morphFat = mCasModel.GetMorphFat();
      slider.Value = (int)Math.Round(morphFat * (float)slider.MaxValue);

      slider = GetChildByID((uint)ControlIDs.SkintoneSlider, true) as Slider;
      slider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs>(OnSliderValueChanged);
      slider.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnSliderMouseDown);
      slider.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnSliderMouseUp);

      float skinTone = mCasModel.GetSkinTone();
      slider.Value = (int)Math.Round(skinTone * (float)slider.MaxValue);
    }

    /// <summary>
    /// Replaces the worn eye color parts with this window's own eyeball part and carries over the
    /// design preset of the first worn one. Eye color presets chosen later are applied to
    /// mEyeballPart through SelectPreset.
    /// </summary>
    private void InitEyeballPart()
    {
      String preset = null;
      List<CASPart> wornEyeball = mCasModel.GetWornParts(BodyTypes.EyeColor);

      if (wornEyeball.Count > 0)
      {
        preset = mCasModel.GetDesignPreset(wornEyeball[0]);

        foreach (CASPart eyeball in wornEyeball)
        {
          mCasModel.RequestRemoveCASPart(eyeball);
        }
      }

      // mEyeballPart keeps its default key until it is assigned here, so an instance id of 0
      // triggers creation. The key combines a 64-bit hash of a fixed name with a fixed resource
      // type and group 0. With no eye color worn, preset stays null.
      if (mEyeballPart.Key.InstanceId == 0)
      {
        mEyeballPart = new CASPart(new ResourceKey(ResourceUtils.HashString64("amFaceEyeColor"), 0x034AEECB, 0));
        mCasModel.RequestAddCASPart(mEyeballPart, preset);
      }
    }

    /// <summary>
    /// Called when the CAS state moves on from this screen. Sim selection is switched off and
    /// UINodeShutdown listeners are told the new state before the window hides or unloads.
    /// </summary>
    public void SetState(CASState state)
    {
      // The design camera call is skipped when the next top state is the family screen.
      if (state.mTopState != CASTopState.FamilyScreen)
      {
        CASController.Singleton.SetDesignCamera(false, true);
      }

      CASController.Singleton.SimSelectionModeEnabled = false;

      if (UINodeShutdown != null)
      {
        UINodeShutdown(state);
      }

      // Without a fade effect, or with the window already hidden, the layout unloads at once.
      // Otherwise hiding starts the fade, and OnFadeFinished queues Unload once it ends.
      if (mFadeEffect == null || !Visible)
      {
        Unload();
      }
      else
      {
        Visible = false;
      }
    }

    /// <summary>
    /// A fast transition sets the fade duration to 0 so the window appears at once. OnFadeFinished
    /// then puts the remembered duration back, so only this one transition is instant.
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

      Visible = true;
    }

    /// <summary>
    /// Raised from SetState with the target state, before the window hides or unloads.
    /// </summary>
    public event UINodeShutdownCallback UINodeShutdown;

    /// <summary>
    /// Ids of the child controls in the layout; the values must match the layout, and
    /// OnOutfitButtonClick and OnGlassesClick compare sender.ID against them. The male glasses
    /// buttons sit in the 0x4000 block with the same low digits as the female ones in the 0x3000
    /// block.
    /// </summary>
    private enum ControlIDs : uint
    {
      LabelText = 153,
      SubLabelText = 154,

      ClothingControlsWindow = 0x2000,
      EverydayButton = 0x2001,
      FormalButton = 0x2002,
      SleepwearButton = 0x2003,
      ExerciseButton = 0x2004,
      SwimwearButton = 0x2005,
      NakedButton = 0x2006,
      MuscleSlider = 0x2010,
      WeightSlider = 0x2011,
      SkintoneSlider = 0x2012,

      FaceControlsWindow = 0x3000,
      EditFaceButton = 0x3001,
      EditMakeupButton = 0x3002,
      PreviousGlassesButton = 0x3003,
      NextGlassesButton = 0x3004,
      PreviousEarringsButton = 0x3005,
      NextEarringsButton = 0x3006,

      MaleFaceControlsWindow = 0x4000,
      PreviousMaleGlassesButton = 0x4003,
      NextMaleGlassesButton = 0x4004,

      LeftArrowWindow = 0x0100,
      RightArrowWindow = 0x0101,
      LeftArrowButton = 0x0102,
      RightArrowButton = 0x0103
    }

    /// <summary>
    /// Steps backwards through the list the current pick edits. Eye shadow, lipstick and blush
    /// parts cycle their design presets, other parts cycle the parts themselves, and blend editing
    /// cycles the facial blends of the current region.
    /// </summary>
    private void OnLeftArrowClick(WindowBase sender, UIButtonClickEventArgs args)
    {
      switch (mEditType)
      {
        case EditType.Parts:
          switch (mCurrentPickData.part.BodyType)
          {
            case BodyTypes.EyeShadow:
            case BodyTypes.Lipstick:
            case BodyTypes.Blush:
              SelectPreviousPreset();
              break;
            default:
              SelectPreviousPart();
              break;
          }
          break;
        case EditType.Blends:
          SelectPreviousBlend();
          break;
      }
    }

    /// <summary>
    /// Forward counterpart of OnLeftArrowClick with the same dispatch.
    /// </summary>
    private void OnRightArrowClick(WindowBase sender, UIButtonClickEventArgs args)
    {
      switch (mEditType)
      {
        case EditType.Parts:
          switch (mCurrentPickData.part.BodyType)
          {
            case BodyTypes.EyeShadow:
            case BodyTypes.Lipstick:
            case BodyTypes.Blush:
              SelectNextPreset();
              break;
            default:
              SelectNextPart();
              break;
          }
          break;
        case EditType.Blends:
          SelectNextBlend();
          break;
      }
    }

    /// <summary>
    /// Only sets the model's outfit category; the part and preset lists are rebuilt in
    /// OnSimOutfitCategoryChanged when the model raises that event.
    /// </summary>
    private void OnOutfitButtonClick(WindowBase sender, UIButtonClickEventArgs args)
    {
      switch ((ControlIDs)sender.ID)
      {
        case ControlIDs.EverydayButton:
          mCasModel.OutfitCategory = OutfitCategories.EVERYDAY;
          break;
        case ControlIDs.FormalButton:
          mCasModel.OutfitCategory = OutfitCategories.FORMAL;
          break;
        case ControlIDs.SleepwearButton:
          mCasModel.OutfitCategory = OutfitCategories.SLEEP;
          break;
        case ControlIDs.ExerciseButton:
          mCasModel.OutfitCategory = OutfitCategories.EXERCISE;
          break;
        case ControlIDs.SwimwearButton:
          mCasModel.OutfitCategory = OutfitCategories.SWIMWEAR;
          break;
        case ControlIDs.NakedButton:
          mCasModel.OutfitCategory = OutfitCategories.NAKED;
          break;
      }
    }

    /// <summary>
    /// Both edit buttons switch mode and move the camera to the face.
    /// </summary>
    private void OnEditFaceClick(WindowBase sender, UIButtonClickEventArgs args)
    {
      SetMode(Mode.Face, true);
    }

    private void OnEditMakeupClick(WindowBase sender, UIButtonClickEventArgs args)
    {
      SetMode(Mode.Makeup, true);
    }

    /// <summary>
    /// Keeps the mode in step with camera zoom using two thresholds. Body switches to Face above
    /// 0.8, and Face or Makeup switch to Body below 0.2. A zoom of 0.5 keeps the current mode, so
    /// small zoom changes do not flip the mode back and forth.
    /// </summary>
    private void OnCameraRefreshed()
    {
      float zoom = CASController.Singleton.CameraZoom;

      if (mMode == Mode.Body && zoom > kCameraZoomExtentFace)
      {
        SetMode(Mode.Face, true);
      }

      if (mMode != Mode.Body && zoom < kCameraZoomExtentBody)
      {
        SetMode(Mode.Body, true);
      }

      // The arrows are placed again after each camera refresh, whether or not the mode changed.
      UpdateArrows();
    }

    /// <summary>
    /// A click that belongs to the other mode, such as hair in Body mode, only switches the mode
    /// and selects nothing. Otherwise a click on a real part selects that part, and a click whose
    /// part is empty is handled as a face blend or makeup region pick.
    /// </summary>
    private void OnSimClicked(CASPickData casPickData)
    {
      Mode newMode = CheckForNewMode(casPickData);

      if (newMode != Mode.None)
      {
        SetMode(newMode, true);
      }
      else
      {
        if (!IsPartInvalid(casPickData.part))
        {
          DoPartSelection(casPickData.part);
        }
        else
        {
          DoFacePickSelection(casPickData);
        }

        UpdateSimHoverText(casPickData);
      }

      UpdateArrows();
    }

    /// <summary>
    /// When IsValidForHighlighting accepts the pick, the picked item is highlighted and one cursor
    /// is shown. Otherwise the highlight is cleared with index 0 and the other cursor is shown. The
    /// raw pick id is cast to uint to serve as the highlight index.
    /// </summary>
    private void OnSimHover(CASPickData casPickData)
    {
      if (IsValidForHighlighting(casPickData))
      {
        mCasModel.HighlightIndex = (uint)casPickData.rawPickId;
        UIManager.GetSceneWindow().CursorID = 0x0653E100;
      }
      else
      {
        mCasModel.HighlightIndex = 0;
        UIManager.GetSceneWindow().CursorID = 0x05AED100;
      }

      UpdateSimHoverText(casPickData);
    }

    /// <summary>
    /// After the outfit category changes, the part of the current pick's body type is looked up in
    /// the new outfit and the lists are rebuilt around it. A pick with no type falls back to tops.
    /// If the new outfit wears nothing of that type, GetPartOfType returns a keyless part and the
    /// presets list ends up empty.
    /// </summary>
    private void OnSimOutfitCategoryChanged(OutfitCategories outfitCategory)
    {
      BodyTypes bodyType = mCurrentPickData.part.BodyType;
      if (bodyType == BodyTypes.None)
      {
        bodyType = BodyTypes.UpperBody;
      }
      CASPart currentPart = mCurrentPickData.part = GetPartOfType(bodyType);

      UpdateCurrentPartsList(currentPart);
      UpdateCurrentPresetsList(currentPart);
    }

    /// <summary>
    /// On gaining focus, shows a hint for what the arrows will change. Body types without a hint,
    /// such as glasses, leave the sub label unchanged because an empty code is skipped. Losing
    /// focus clears the sub label.
    /// </summary>
    private void OnArrowFocusChanged(WindowBase sender, UIFocusChangeEventArgs args)
    {
      if (args.FocusAcquired)
      {
        String localizationCode = "";

        switch (mEditType)
        {
          case EditType.Parts:
            switch (mCurrentPickData.part.BodyType)
            {
              case BodyTypes.Lipstick:
              case BodyTypes.EyeShadow:
              case BodyTypes.Blush:
                localizationCode = "Ui/Caption/CAS/ClickOnSim:ChangeColor";
                break;
              case BodyTypes.Eyeline:
              case BodyTypes.Eyebrows:
                localizationCode = "Ui/Caption/CAS/ClickOnSim:ChangeShape";
                break;
              case BodyTypes.UpperBody:
                localizationCode = "Ui/Caption/CAS/ClickOnSim:ChangeUpper";
                break;
              case BodyTypes.LowerBody:
                localizationCode = "Ui/Caption/CAS/ClickOnSim:ChangeLower";
                break;
              case BodyTypes.Shoes:
                localizationCode = "Ui/Caption/CAS/ClickOnSim:ChangeShoes";
                break;
              case BodyTypes.Hair:
                localizationCode = "Ui/Caption/CAS/ClickOnSim:ChangeHair";
                break;
            }
            break;
          case EditType.Blends:
            localizationCode = "Ui/Caption/CAS/ClickOnSim:ChangeShape";
            break;
        }

        if (localizationCode != String.Empty)
        {
          mSubLabelText.Caption = Responder.Instance.LocalizationModel.LocalizeString(localizationCode);
        }
      }
      else
      {
        mSubLabelText.Caption = "";
      }
    }

    /// <summary>
    /// Converts the slider position back to a fraction of its maximum, so 37 of 100 gives 0.37, and
    /// sends it only when it differs from the model's value. mFirstSliderChange is true only for
    /// the first change after a mouse down and is passed to the model with that change. It is then
    /// cleared, so the rest of the drag passes false.
    /// </summary>
    private void OnSliderValueChanged(WindowBase sender, UIValueChangedEventArgs args)
    {
      Slider slider = sender as Slider;
      if (slider == null)
        return;

      float val = (float)slider.Value / (float)slider.MaxValue;

      switch (sender.ID)
      {
        case (int)ControlIDs.MuscleSlider:
          if (val != mCasModel.GetMorphFit())
          {
            mCasModel.RequestMorphFit(val, mFirstSliderChange);
          }
          break;
        case (int)ControlIDs.WeightSlider:
          if (val != mCasModel.GetMorphFat())
          {
            mCasModel.RequestMorphFat(val, mFirstSliderChange);
          }
          break;
        case (int)ControlIDs.SkintoneSlider:
          if (val != mCasModel.GetSkinTone())
          {
            mCasModel.RequestSkinTone(val, mFirstSliderChange);
          }
          break;
      }

      mFirstSliderChange = false;
    }

    /// <summary>
    /// Notifies the controller of a body type change when the press moved a slider, which leaves
    /// mFirstSliderChange false. A press and release with no value change still has the flag true
    /// and does nothing. The flag is cleared for the next drag.
    /// </summary>
    private void OnSliderMouseUp(WindowBase sender, UIMouseEventArgs args)
    {
      if (!mFirstSliderChange && CASController.Singleton.OnBodyTypeChanged != null)
      {
        CASController.Singleton.OnBodyTypeChanged();
      }

      mFirstSliderChange = false;
    }

    /// <summary>
    /// Marks the start of a drag so the next value change is passed as the first one.
    /// </summary>
    private void OnSliderMouseDown(WindowBase sender, UIMouseEventArgs args)
    {
      mFirstSliderChange = true;
    }

    /// <summary>
    /// A hidden window at the end of a fade came from SetState, so Unload is queued as a one-shot
    /// simulator task rather than called here. A visible window has just finished Activate, so the
    /// normal duration is restored after a possible fast transition.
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
    /// One-shot callback after SelectPreviousPart or SelectNextPart requested an add. It makes the
    /// added part the current pick, rebuilds its presets and detaches itself, so later adds from
    /// elsewhere leave the pick alone.
    /// </summary>
    private void OnCASPartAdded(CASPart addedPart)
    {
      mCurrentPickData.part = addedPart;
      UpdateCurrentPresetsList(addedPart);
      mCasModel.OnCASPartAdded -= new CASPartAdded(OnCASPartAdded);
    }

    /// <summary>
    /// One-shot callback for a requested removal. The pick becomes the empty part, the presets are
    /// rebuilt for the removed part, and the handler detaches itself.
    /// </summary>
    private void OnCASPartRemoved(CASPart removedPart)
    {
      mCurrentPickData.part = kInvalidCASPart;
      UpdateCurrentPresetsList(removedPart);
      mCasModel.OnCASPartRemoved -= new CASPartRemoved(OnCASPartRemoved);
    }

    /// <summary>
    /// A part counts as empty when its key equals that of the default-constructed kInvalidCASPart.
    /// This covers the empty list entries and picks that carry no part.
    /// </summary>
    private bool IsPartInvalid(CASPart part)
    {
      return part.Key == kInvalidCASPart.Key;
    }

    /// <summary>
    /// Returns the first worn part of the type from the current outfit. With none worn, it returns
    /// a new part that carries only the type and leaves its key as constructed, so lists can still
    /// be built for that type.
    /// </summary>
    private CASPart GetPartOfType(BodyTypes type)
    {
      List<CASPart> typedParts = mCasModel.GetWornParts(type);

      if (typedParts.Count > 0)
      {
        return typedParts[0];
      }

      return new CASPart { BodyType = type };
    }

    /// <summary>
    /// Decides whether a click belongs to the other mode. Hair, facial hair or eyebrows clicked in
    /// Body mode ask for Face, and outfits, tops, bottoms or shoes clicked in Face or Makeup mode
    /// ask for Body. Anything else returns None, meaning stay in the current mode.
    /// </summary>
    private Mode CheckForNewMode(CASPickData casPickData)
    {
      if (mMode == Mode.Body)
      {
        switch (casPickData.part.BodyType)
        {
          case BodyTypes.Hair:
          case BodyTypes.FacialHair:
          case BodyTypes.Eyebrows:
            return Mode.Face;
        }
      }

      if (mMode != Mode.Body)
      {
        switch (casPickData.part.BodyType)
        {
          case BodyTypes.FullBody:
          case BodyTypes.UpperBody:
          case BodyTypes.LowerBody:
          case BodyTypes.Shoes:
            return Mode.Body;
        }
      }

      return Mode.None;
    }

    /// <summary>
    /// Switches mode and shows the matching control panel. It optionally moves the camera, sets the
    /// highlight mode and makes a starting selection: head shape in Face, the worn top in Body and
    /// blush in Makeup. Face and Makeup show the female or male face panel by the model's gender;
    /// any other gender value shows neither.
    /// </summary>
    private void SetMode(Mode mode, bool setCamera)
    {
      CASAgeGenderFlags userAgeGender = mCasModel.Gender;
      // A fresh pick is built for the starting selection; in Face and Makeup modes
      // DoFacePickSelection makes it mCurrentPickData.
      CASPickData newPickData = new CASPickData();

      mMode = mode;

      if (mMode == Mode.Face)
      {
        mClothingControlsWindow.Visible = false;

        mFaceControlsWindow.Visible = (userAgeGender == CASAgeGenderFlags.Female);
        mMaleFaceControlsWindow.Visible = (userAgeGender == CASAgeGenderFlags.Male);

        if (setCamera)
        {
          CASController.Singleton.SetFaceCam(true);
        }

        mEditFaceButton.Selected = true;
        mCasModel.HighlightMode = CASHighlightModes.CAS_HIGHLIGHT_FACE;

        newPickData.makeupRegion = MakeupPickRegions.INVALID;
        newPickData.faceBlendRegion = FaceBlendPickRegions.HEAD_SHAPE;
        newPickData.part = kInvalidCASPart;
        // mCurrentPickData still holds the previous pick here, so DoFacePickSelection builds the
        // head blend list unless the previous region was already head shape.
        DoFacePickSelection(newPickData);
      }
      else if (mMode == Mode.Body)
      {
        mClothingControlsWindow.Visible = true;

        mFaceControlsWindow.Visible = false;
        mMaleFaceControlsWindow.Visible = false;

        if (setCamera)
        {
          CASController.Singleton.SetFullbodyCam(true);
        }

        mCasModel.HighlightMode = CASHighlightModes.CAS_HIGHLIGHT_SIM;

        newPickData.makeupRegion = MakeupPickRegions.INVALID;
        newPickData.faceBlendRegion = FaceBlendPickRegions.INVALID;
        // DoPartSelection rebuilds the lists only when the current pick's body type differs from
        // UpperBody; if it is already UpperBody it cycles a preset instead. SelectionIndex is then
        // set from the body type's numeric value.
        newPickData.part = GetPartOfType(kStartingBodyType);
        DoPartSelection(newPickData.part);
        mCasModel.SelectionIndex = (uint)newPickData.part.BodyType;
      }
      else if (mMode == Mode.Makeup)
      {
        mClothingControlsWindow.Visible = false;

        mFaceControlsWindow.Visible = (userAgeGender == CASAgeGenderFlags.Female);
        mMaleFaceControlsWindow.Visible = (userAgeGender == CASAgeGenderFlags.Male);

        if (setCamera)
        {
          CASController.Singleton.SetFaceCam(true);
        }

        mEditMakeupButton.Selected = true;
        mCasModel.HighlightMode = CASHighlightModes.CAS_HIGHLIGHT_MAKEUP;

        newPickData.makeupRegion = MakeupPickRegions.BLUSH;
        newPickData.faceBlendRegion = FaceBlendPickRegions.INVALID;
        newPickData.part = kInvalidCASPart;
        // Starts on the blush region; DoFacePickSelection selects the worn blush, or the empty
        // entry at index 0 when no blush is worn.
        DoFacePickSelection(newPickData);
      }

      UpdateArrows();
    }

    /// <summary>
    /// Makeup types get an empty entry at the front of their part list so that cycling onto it
    /// removes the makeup. Other types, eyebrows included, get no such entry.
    /// </summary>
    private bool ShouldAddEmptyPart(BodyTypes bodyType)
    {
      switch (bodyType)
      {
        case BodyTypes.Blush:
        case BodyTypes.EyeShadow:
        case BodyTypes.Eyeline:
        case BodyTypes.Lipstick:
          return true;
        default:
          break;
      }

      return false;
    }

    /// <summary>
    /// Places the two arrow windows beside the sim at a height and sideways offset chosen from the
    /// current pick. The body type is checked first, then the face blend region, then the makeup
    /// region; the first match decides. Child and teen heights scale the adult value: adult tops at
    /// 1.20 give 0.60 for a child and 0.96 for a teen, while toddlers use their own constant.
    /// </summary>
    private void UpdateArrows()
    {
      float ArrowsHeight = 0.0f;
      float ArrowsWidth = 0.0f;

      bool ShowArrows = true;

      switch (mCurrentPickData.part.BodyType)
      {
        case BodyTypes.Hair:
          {
            CASAgeGenderFlags age = mCasModel.Age;
            switch (age)
            {
              case CASAgeGenderFlags.Toddler:
                ArrowsHeight = kToddlerHairArrowsHeight;
                break;
              case CASAgeGenderFlags.Child:
                ArrowsHeight = kChildAdultHeightRatio * kAdultHairArrowsHeight;
                break;
              case CASAgeGenderFlags.Teen:
                ArrowsHeight = kTeenAdultHeightRatio * kAdultHairArrowsHeight;
                break;
              default:
                ArrowsHeight = kAdultHairArrowsHeight;
                break;
            }
            ArrowsWidth = kHairHorizontalOffset;
            break;
          }
        case BodyTypes.EyeColor:
          {
            CASAgeGenderFlags age = mCasModel.Age;
            switch (age)
            {
              case CASAgeGenderFlags.Toddler:
                ArrowsHeight = kToddlerEyeColorArrowsHeight;
                break;
              case CASAgeGenderFlags.Child:
                ArrowsHeight = kChildAdultHeightRatio * kAdultEyeColorArrowsHeight;
                break;
              case CASAgeGenderFlags.Teen:
                ArrowsHeight = kTeenAdultHeightRatio * kAdultEyeColorArrowsHeight;
                break;
              default:
                ArrowsHeight = kAdultEyeColorArrowsHeight;
                break;
            }
            ArrowsWidth = kEyeColorHorizontalOffset;
            break;
          }
        case BodyTypes.Eyebrows:
          {
            CASAgeGenderFlags age = mCasModel.Age;
            switch (age)
            {
              case CASAgeGenderFlags.Toddler:
                ArrowsHeight = kToddlerEyebrowsArrowsHeight;
                break;
              case CASAgeGenderFlags.Child:
                ArrowsHeight = kChildAdultHeightRatio * kAdultEyebrowsArrowsHeight;
                break;
              case CASAgeGenderFlags.Teen:
                ArrowsHeight = kTeenAdultHeightRatio * kAdultEyebrowsArrowsHeight;
                break;
              default:
                ArrowsHeight = kAdultEyebrowsArrowsHeight;
                break;
            }
            ArrowsWidth = kEyebrowsHorizontalOffset;
            break;
          }
        case BodyTypes.UpperBody:
          {
            CASAgeGenderFlags age = mCasModel.Age;
            switch (age)
            {
              case CASAgeGenderFlags.Toddler:
                ArrowsHeight = kToddlerTopArrowsHeight;
                break;
              case CASAgeGenderFlags.Child:
                ArrowsHeight = kChildAdultHeightRatio * kAdultTopArrowsHeight;
                break;
              case CASAgeGenderFlags.Teen:
                ArrowsHeight = kTeenAdultHeightRatio * kAdultTopArrowsHeight;
                break;
              default:
                ArrowsHeight = kAdultTopArrowsHeight;
                break;
            }
            ArrowsWidth = kTopHorizontalOffset;
            break;
          }
        case BodyTypes.FullBody:
          {
            CASAgeGenderFlags age = mCasModel.Age;
            switch (age)
            {
              case CASAgeGenderFlags.Toddler:
                ArrowsHeight = kToddlerBodyArrowsHeight;
                break;
              case CASAgeGenderFlags.Child:
                ArrowsHeight = kChildAdultHeightRatio * kAdultBodyArrowsHeight;
                break;
              case CASAgeGenderFlags.Teen:
                ArrowsHeight = kTeenAdultHeightRatio * kAdultBodyArrowsHeight;
                break;
              default:
                ArrowsHeight = kAdultBodyArrowsHeight;
                break;
            }
            ArrowsWidth = kBodyHorizontalOffset;
            break;
          }
        case BodyTypes.LowerBody:
          {
            CASAgeGenderFlags age = mCasModel.Age;
            switch (age)
            {
              case CASAgeGenderFlags.Toddler:
                ArrowsHeight = kToddlerBottomArrowsHeight;
                break;
              case CASAgeGenderFlags.Child:
                ArrowsHeight = kChildAdultHeightRatio * kAdultBottomArrowsHeight;
                break;
              case CASAgeGenderFlags.Teen:
                ArrowsHeight = kTeenAdultHeightRatio * kAdultBottomArrowsHeight;
                break;
              default:
                ArrowsHeight = kAdultBottomArrowsHeight;
                break;
            }
            ArrowsWidth = kBottomHorizontalOffset;
            break;
          }
        case BodyTypes.Shoes:
          {
            CASAgeGenderFlags age = mCasModel.Age;
            switch (age)
            {
              case CASAgeGenderFlags.Toddler:
                ArrowsHeight = kToddlerShoesArrowsHeight;
                break;
              case CASAgeGenderFlags.Child:
                ArrowsHeight = kChildAdultHeightRatio * kAdultShoesArrowsHeight;
                break;
              case CASAgeGenderFlags.Teen:
                ArrowsHeight = kTeenAdultHeightRatio * kAdultShoesArrowsHeight;
                break;
              default:
                ArrowsHeight = kAdultShoesArrowsHeight;
                break;
            }
            ArrowsWidth = kShoesHorizontalOffset;
            break;
          }

        // Picks whose body type is not listed, such as a face blend pick with an empty part, fall
        // through to the face blend region.
        default:
          switch (mCurrentPickData.faceBlendRegion)
          {
            case FaceBlendPickRegions.HEAD_SHAPE:
              {
                CASAgeGenderFlags age = mCasModel.Age;
                switch (age)
                {
                  case CASAgeGenderFlags.Toddler:
                    ArrowsHeight = kToddlerHeadBlendsArrowsHeight;
                    break;
                  case CASAgeGenderFlags.Child:
                    ArrowsHeight = kChildAdultHeightRatio * kAdultHeadBlendsArrowsHeight;
                    break;
                  case CASAgeGenderFlags.Teen:
                    ArrowsHeight = kTeenAdultHeightRatio * kAdultHeadBlendsArrowsHeight;
                    break;
                  default:
                    ArrowsHeight = kAdultHeadBlendsArrowsHeight;
                    break;
                }
                ArrowsWidth = kHeadBlendsHorizontalOffset;
                break;
              }
            case FaceBlendPickRegions.MOUTH_SHAPE:
              {
                CASAgeGenderFlags age = mCasModel.Age;
                switch (age)
                {
                  case CASAgeGenderFlags.Toddler:
                    ArrowsHeight = kToddlerMouthBlendsArrowsHeight;
                    break;
                  case CASAgeGenderFlags.Child:
                    ArrowsHeight = kChildAdultHeightRatio * kAdultMouthBlendsArrowsHeight;
                    break;
                  case CASAgeGenderFlags.Teen:
                    ArrowsHeight = kTeenAdultHeightRatio * kAdultMouthBlendsArrowsHeight;
                    break;
                  default:
                    ArrowsHeight = kAdultMouthBlendsArrowsHeight;
                    break;
                }
                ArrowsWidth = kMouthBlendsHorizontalOffset;
                break;
              }
            case FaceBlendPickRegions.NOSE_SHAPE:
              {
                CASAgeGenderFlags age = mCasModel.Age;
                switch (age)
                {
                  case CASAgeGenderFlags.Toddler:
                    ArrowsHeight = kToddlerNoseBlendsArrowsHeight;
                    break;
                  case CASAgeGenderFlags.Child:
                    ArrowsHeight = kChildAdultHeightRatio * kAdultNoseBlendsArrowsHeight;
                    break;
                  case CASAgeGenderFlags.Teen:
                    ArrowsHeight = kTeenAdultHeightRatio * kAdultNoseBlendsArrowsHeight;
                    break;
                  default:
                    ArrowsHeight = kAdultNoseBlendsArrowsHeight;
                    break;
                }
                ArrowsWidth = kNoseBlendsHorizontalOffset;
                break;
              }
            case FaceBlendPickRegions.EYE_SHAPE:
              {
                CASAgeGenderFlags age = mCasModel.Age;
                switch (age)
                {
                  case CASAgeGenderFlags.Toddler:
                    ArrowsHeight = kToddlerEyeBlendsArrowsHeight;
                    break;
                  case CASAgeGenderFlags.Child:
                    ArrowsHeight = kChildAdultHeightRatio * kAdultEyeBlendsArrowsHeight;
                    break;
                  case CASAgeGenderFlags.Teen:
                    ArrowsHeight = kTeenAdultHeightRatio * kAdultEyeBlendsArrowsHeight;
                    break;
                  default:
                    ArrowsHeight = kAdultEyeBlendsArrowsHeight;
                    break;
                }
                ArrowsWidth = kEyeBlendsHorizontalOffset;
                break;
              }
            case FaceBlendPickRegions.EYE_COLOR:
              {
                CASAgeGenderFlags age = mCasModel.Age;
                switch (age)
                {
                  case CASAgeGenderFlags.Toddler:
                    ArrowsHeight = kToddlerEyeColorArrowsHeight;
                    break;
                  case CASAgeGenderFlags.Child:
                    ArrowsHeight = kChildAdultHeightRatio * kAdultEyeColorArrowsHeight;
                    break;
                  case CASAgeGenderFlags.Teen:
                    ArrowsHeight = kTeenAdultHeightRatio * kAdultEyeColorArrowsHeight;
                    break;
                  default:
                    ArrowsHeight = kAdultEyeColorArrowsHeight;
                    break;
                }
                ArrowsWidth = kEyeColorHorizontalOffset;
                break;
              }
            // The makeup regions have no toddler case, so a toddler gets the adult height there.
            default:
              switch (mCurrentPickData.makeupRegion)
              {
                case MakeupPickRegions.EYELINER:
                  {
                    CASAgeGenderFlags age = mCasModel.Age;
                    switch (age)
                    {
                      case CASAgeGenderFlags.Child:
                        ArrowsHeight = kChildAdultHeightRatio * kAdultEyeLinerArrowsHeight;
                        break;
                      case CASAgeGenderFlags.Teen:
                        ArrowsHeight = kTeenAdultHeightRatio * kAdultEyeLinerArrowsHeight;
                        break;
                      default:
                        ArrowsHeight = kAdultEyeLinerArrowsHeight;
                        break;
                    }
                    ArrowsWidth = kEyeLinerHorizontalOffset;
                    break;
                  }
                case MakeupPickRegions.EYESHADOW:
                  {
                    CASAgeGenderFlags age = mCasModel.Age;
                    switch (age)
                    {
                      case CASAgeGenderFlags.Child:
                        ArrowsHeight = kChildAdultHeightRatio * kAdultEyeShadowArrowsHeight;
                        break;
                      case CASAgeGenderFlags.Teen:
                        ArrowsHeight = kTeenAdultHeightRatio * kAdultEyeShadowArrowsHeight;
                        break;
                      default:
                        ArrowsHeight = kAdultEyeShadowArrowsHeight;
                        break;
                    }
                    ArrowsWidth = kEyeShadowHorizontalOffset;
                    break;
                  }
                case MakeupPickRegions.BLUSH:
                  {
                    CASAgeGenderFlags age = mCasModel.Age;
                    switch (age)
                    {
                      case CASAgeGenderFlags.Child:
                        ArrowsHeight = kChildAdultHeightRatio * kAdultBlushArrowsHeight;
                        break;
                      case CASAgeGenderFlags.Teen:
                        ArrowsHeight = kTeenAdultHeightRatio * kAdultBlushArrowsHeight;
                        break;
                      default:
                        ArrowsHeight = kAdultBlushArrowsHeight;
                        break;
                    }
                    ArrowsWidth = kBlushHorizontalOffset;
                    break;
                  }
                case MakeupPickRegions.LIPSTICK:
                  {
                    switch (mCasModel.Age)
                    {
                      case CASAgeGenderFlags.Child:
                        ArrowsHeight = kChildAdultHeightRatio * kAdultLipstickArrowsHeight;
                        break;
                      case CASAgeGenderFlags.Teen:
                        ArrowsHeight = kTeenAdultHeightRatio * kAdultLipstickArrowsHeight;
                        break;
                      default:
                        ArrowsHeight = kAdultLipstickArrowsHeight;
                        break;
                    }
                    ArrowsWidth = kLipstickHorizontalOffset;
                    break;
                  }
                // When nothing is recognised, ShowArrows is false, so the arrow windows are not
                // moved and stay where they were.
                default:
                  ShowArrows = false;
                  ArrowsHeight = 0.5f;
                  ArrowsWidth = 0.4f;
                  break;
              }
              break;
          }
          break;
      }

      if (ShowArrows)
      {
        // The left arrow takes the negative offset and the right arrow the positive one, both at
        // the same height; adult hair gives (-0.3, 1.70) and (0.3, 1.70).
        mCasModel.AttachWindowToSimRelativePosition(mLeftArrowWindow, -ArrowsWidth, ArrowsHeight);
        mCasModel.AttachWindowToSimRelativePosition(mRightArrowWindow, ArrowsWidth, ArrowsHeight);
      }
    }

    /// <summary>
    /// Switches to part editing for the worn part's type. It fetches the visible parts of that type
    /// and points mCurrentPartIndex at the worn part by key; if the worn part is not listed, the
    /// index stays 0. Example: lipstick with visible A, B, C and B worn gives [empty, A, B, C] and
    /// index 2. With no lipstick worn, the keyless part matches the empty entry at index 0.
    /// </summary>
    private void UpdateCurrentPartsList(CASPart wornPart)
    {
      mEditType = EditType.Parts;

      mCurrentPickData.part = wornPart;
      mCurrentParts = Responder.Instance.CASModel.GetVisibleCASParts(wornPart.BodyType);
      mLabelText.Caption = GetLocalizedBodyType(mCurrentPickData.part.BodyType);

      if (ShouldAddEmptyPart(mCurrentPickData.part.BodyType))
      {
        // Index 0 becomes the empty entry, so cycling onto it requests removal of the current
        // part.
        mCurrentParts.Insert(0, kInvalidCASPart);
      }

      mCurrentPartIndex = 0;
      for (int i = 0; i < mCurrentParts.Count; i++)
      {
        if (((CASPart)mCurrentParts[i]).Key == wornPart.Key)
        {
          mCurrentPartIndex = i;
          break;
        }
      }
    }

    /// <summary>
    /// Rebuilds the preset list for a part. Glasses and earrings (the Accessory type) fill their
    /// own lists, and any other type fills mCurrentPresets, which the arrows cycle. An empty part
    /// leaves the list empty. Hair gets hair color preset keys; other parts get their default
    /// preset first, then their non-empty designed presets.
    /// </summary>
    private void UpdateCurrentPresetsList(CASPart wornPart)
    {
      ArrayList presets = mCurrentPresets;

      if (wornPart.BodyType == BodyTypes.Glasses)
      {
        presets = mGlassesPresets;
      }
      else if (wornPart.BodyType == BodyTypes.Accessory)
      {
        presets = mEarringsPresets;
      }

      presets.Clear();

      // mCurrentPresetIndex is reset to 0 even when it is the glasses or earrings list being
      // rebuilt.
      mCurrentPresetIndex = 0;

      if (IsPartInvalid(wornPart))
      {
        return;
      }

      if (wornPart.BodyType == BodyTypes.Hair)
      {
        // create list of hair color presets
        List<object> colorPresets = Responder.Instance.CASModel.GetHairColorPresets();
        foreach (object colorPreset in colorPresets)
        {
          // Hair entries are ResourceKeys, not strings; SelectPreset casts an entry according to
          // the current body type.
          presets.Add((ResourceKey)colorPreset);
        }
      }
      else
      {
        String wornPreset = Responder.Instance.CASModel.GetDesignPreset(wornPart);
        // The default preset is read as XML from a resource that shares the part's instance and
        // group ids and uses a fixed type.
        ResourceKey designPresetsResourceKey = new ResourceKey(wornPart.Key.InstanceId, 0x0333406C, wornPart.Key.GroupId);
        String defaultPreset = Simulator.LoadXMLString(designPresetsResourceKey);
        presets.Add(defaultPreset);
        uint numberOfDesignedPresets = CASUtils.PartDataNumPresets(wornPart.Key);

        for (int i = 0; i < numberOfDesignedPresets; i++)
        {
          String preset = CASUtils.PartDataGetPreset(wornPart.Key, (uint)i);
          // Null or empty presets are skipped, so list positions can differ from preset numbers.
          // If preset 1 of 3 is empty, preset 2 lands at position 2 after the default and preset
          // 0.
          if (preset != null && preset != "")
          {
            presets.Add(preset);
            // Only designed presets are compared with the worn one. With presets p1, p2 and p2
            // worn, the list is [default, p1, p2] with index 2; a part wearing its default keeps
            // index 0.
            if (preset == wornPreset)
            {
              if (wornPart.BodyType == BodyTypes.Glasses)
              {
                mGlassesPresetIndex = presets.Count - 1;
              }
              else if (wornPart.BodyType == BodyTypes.Accessory)
              {
                mEarringsPresetIndex = presets.Count - 1;
              }
              else
              {
                mCurrentPresetIndex = presets.Count - 1;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Switches to blend editing for a face region and shows its caption. mCurrentPartIndex is
    /// shared with part editing, so it is restored from mBlendIndices, which keeps the last blend
    /// chosen per region. A region not visited before starts at 0.
    /// </summary>
    private void UpdateCurrentBlendsList(FacialBlend.PresetFacialRegions faceRegion, String text)
    {
      mEditType = EditType.Blends;
      mCurrentBlends = mCasModel.GetPresetBlendsForRegion(faceRegion, mCasModel.Species);

      mCurrentBlendRegion = faceRegion;
      mLabelText.Caption = text;

      mCurrentPartIndex = 0;
      if (mBlendIndices.ContainsKey(faceRegion))
      {
        mCurrentPartIndex = mBlendIndices[faceRegion];
      }
    }

    /// <summary>
    /// Steps back one part with wraparound: with 4 parts, index 0 goes to (0 + 4 - 1) % 4 = 3. Tops
    /// and outfits form one loop: stepping back from index 0 jumps to the last part of the other
    /// type, unless that type has no visible parts. A real part is requested as an add, and the
    /// empty entry requests removal of the current part. The one-shot handlers update the pick once
    /// the model reports the change.
    /// </summary>
    private void SelectPreviousPart()
    {
      bool needToSwitchBodyType = (mCurrentPartIndex == 0 && (mCurrentPickData.part.BodyType == BodyTypes.UpperBody || mCurrentPickData.part.BodyType == BodyTypes.FullBody));

      if (needToSwitchBodyType)
      {
        BodyTypes newBodyType = mCurrentPickData.part.BodyType == BodyTypes.UpperBody ? BodyTypes.FullBody : BodyTypes.UpperBody;
        ArrayList newParts = mCasModel.GetVisibleCASParts(newBodyType);

        if (newParts.Count > 0)
        {
          CASPart newPart = (CASPart)newParts[newParts.Count - 1];
          // On a type switch the selection changes at once through DoPartSelection, which rebuilds
          // the lists because the type differs, instead of waiting for OnCASPartAdded.
          mCasModel.RequestAddCASPart(newPart, false);
          DoPartSelection(newPart);
        }
        else
        {
          needToSwitchBodyType = false;
        }
      }

      if (!needToSwitchBodyType)
      {
        mCurrentPartIndex = (mCurrentPartIndex + mCurrentParts.Count - 1) % mCurrentParts.Count;
        CASPart newPart = (CASPart)mCurrentParts[mCurrentPartIndex];

        if (newPart.Key != kInvalidCASPart.Key)
        {
          mCasModel.RequestAddCASPart(newPart, false);
          mCasModel.OnCASPartAdded += new CASPartAdded(OnCASPartAdded);
        }
        else
        {
          mCasModel.RequestRemoveCASPart(mCurrentPickData.part);
          mCasModel.OnCASPartRemoved += new CASPartRemoved(OnCASPartRemoved);
        }
      }
    }

    /// <summary>
    /// Forward counterpart of SelectPreviousPart. After the last top or outfit it jumps to the
    /// first part of the other type; otherwise it steps to (index + 1) % count, so 3 of 4 goes to
    /// 0.
    /// </summary>
    private void SelectNextPart()
    {
      bool needToSwitchBodyType = (mCurrentPartIndex == mCurrentParts.Count - 1 && (mCurrentPickData.part.BodyType == BodyTypes.UpperBody || mCurrentPickData.part.BodyType == BodyTypes.FullBody));

      if (needToSwitchBodyType)
      {
        BodyTypes newBodyType = mCurrentPickData.part.BodyType == BodyTypes.UpperBody ? BodyTypes.FullBody : BodyTypes.UpperBody;
        ArrayList newParts = mCasModel.GetVisibleCASParts(newBodyType);

        if (newParts.Count > 0)
        {
          CASPart newPart = (CASPart)newParts[0];
          mCasModel.RequestAddCASPart(newPart, false);
          DoPartSelection(newPart);
        }
        else
        {
          needToSwitchBodyType = false;
        }
      }

      if (!needToSwitchBodyType)
      {
        mCurrentPartIndex = (mCurrentPartIndex + 1) % mCurrentParts.Count;
        CASPart newPart = (CASPart)mCurrentParts[mCurrentPartIndex];

        if (newPart.Key != kInvalidCASPart.Key)
        {
          mCasModel.RequestAddCASPart(newPart, false);
          mCasModel.OnCASPartAdded += new CASPartAdded(OnCASPartAdded);
        }
        else
        {
          mCasModel.RequestRemoveCASPart(mCurrentPickData.part);
          mCasModel.OnCASPartRemoved += new CASPartRemoved(OnCASPartRemoved);
        }
      }
    }

    /// <summary>
    /// Applies the next preset blend of the current region at full strength (1.0) and stores the
    /// index for that region, so returning to the region later resumes from here.
    /// </summary>
    private void SelectNextBlend()
    {
      mCurrentPartIndex = (mCurrentPartIndex + 1) % mCurrentBlends.Count;
      BaseBlend blend = mCurrentBlends[mCurrentPartIndex] as BaseBlend;
      mCasModel.RequestSetBlendAmount(blend, 1.0f);
      mBlendIndices[mCurrentBlendRegion] = mCurrentPartIndex;
    }

    /// <summary>
    /// Backward counterpart, wrapping from 0 to the last blend of the region.
    /// </summary>
    private void SelectPreviousBlend()
    {
      mCurrentPartIndex = (mCurrentPartIndex + mCurrentBlends.Count - 1) % mCurrentBlends.Count;
      BaseBlend blend = mCurrentBlends[mCurrentPartIndex] as BaseBlend;
      mCasModel.RequestSetBlendAmount(blend, 1.0f);
      mBlendIndices[mCurrentBlendRegion] = mCurrentPartIndex;
    }

    /// <summary>
    /// With one preset or none there is nothing to cycle, so the arrows leave the preset unchanged.
    /// </summary>
    private void SelectPreviousPreset()
    {
      if (mCurrentPresets.Count > 1)
      {
        int index = (mCurrentPresetIndex + mCurrentPresets.Count - 1) % mCurrentPresets.Count;
        SelectPreset(index);
      }
    }

    private void SelectNextPreset()
    {
      if (mCurrentPresets.Count > 1)
      {
        int index = (mCurrentPresetIndex + 1) % mCurrentPresets.Count;
        SelectPreset(index);
      }
    }

    /// <summary>
    /// Applies the preset at the index and ignores indexes past the end. In part editing, a hair
    /// preset is applied as a hair color key; other presets re-add the current part with that
    /// design preset string. In blend editing only the eye color region uses presets, applied to
    /// the window's eyeball part. This method reads mCurrentPresets, not the glasses or earrings
    /// lists.
    /// </summary>
    private void SelectPreset(int index)
    {
      if (index < mCurrentPresets.Count)
      {
        mCurrentPresetIndex = index;

        if (mEditType == EditType.Parts)
        {
          if (mCurrentPickData.part.BodyType == BodyTypes.Hair)
          {
            ResourceKey setHairKey = (ResourceKey)mCurrentPresets[mCurrentPresetIndex];
            mCasModel.RequestSetHairColorPreset(BodyTypes.Hair, setHairKey);
          }
          else
          {
            String designPreset = mCurrentPresets[mCurrentPresetIndex] as String;
            mCasModel.RequestAddCASPart(mCurrentPickData.part, designPreset);
          }
        }
        else if (mEditType == EditType.Blends && mCurrentPickData.faceBlendRegion == FaceBlendPickRegions.EYE_COLOR)
        {
          String designBlend = mCurrentPresets[mCurrentPresetIndex] as String;
          mCasModel.RequestAddCASPart(mEyeballPart, designBlend);
        }
      }
    }

    /// <summary>
    /// Handles a click on a real part. A type different from the current pick rebuilds the part and
    /// preset lists. Clicking the same type again cycles: makeup types and eyebrows move to the
    /// next part, other types to the next design preset or, for hair, the next color. The face
    /// blend region is cleared afterwards, so UpdateArrows places the arrows by body type and the
    /// next face click counts as a new region.
    /// </summary>
    private void DoPartSelection(CASPart part)
    {
      // If it's a new part, update the UI
      if (mCurrentPickData.part.BodyType != part.BodyType)
      {
        UpdateCurrentPartsList(part);
        UpdateCurrentPresetsList(part);
      }
      else
      {
        switch (part.BodyType)
        {
          case BodyTypes.EyeShadow:
          case BodyTypes.Lipstick:
          case BodyTypes.Blush:
          case BodyTypes.Eyebrows:
            SelectNextPart();
            break;
          default:
            SelectNextPreset();
            break;
        }
      }

      mCurrentPickData.faceBlendRegion = FaceBlendPickRegions.INVALID;
    }

    /// <summary>
    /// Handles a pick that carries no part. In Face mode, a region different from the current one
    /// builds that region's blend list, and eye shape and eye color also rebuild the eyeball
    /// presets. Picking eye color again cycles its preset, while picking another region again
    /// changes nothing. In Makeup mode the region selects the worn part of the matching makeup
    /// type. The pick then becomes mCurrentPickData and its region value becomes the model's
    /// SelectionIndex.
    /// </summary>
    private void DoFacePickSelection(CASPickData casPickData)
    {
      if (mMode == Mode.Face)
      {
        // previousRegion holds the region of the new pick; mCurrentPickData keeps the old region
        // until the assignment after the switch.
        FaceBlendPickRegions previousRegion = casPickData.faceBlendRegion;

        switch (casPickData.faceBlendRegion)
        {
          case FaceBlendPickRegions.HEAD_SHAPE:
            {
              if (mCurrentPickData.faceBlendRegion != previousRegion)
              {
                UpdateCurrentBlendsList(FacialBlend.PresetFacialRegions.HEAD, GetLocalizedFacePickRegion(previousRegion));
              }
              break;
            }
          case FaceBlendPickRegions.MOUTH_SHAPE:
            {
              if (mCurrentPickData.faceBlendRegion != previousRegion)
              {
                UpdateCurrentBlendsList(FacialBlend.PresetFacialRegions.MOUTH, GetLocalizedFacePickRegion(previousRegion));
              }
              break;
            }
          case FaceBlendPickRegions.NOSE_SHAPE:
            {
              if (mCurrentPickData.faceBlendRegion != previousRegion)
              {
                UpdateCurrentBlendsList(FacialBlend.PresetFacialRegions.NOSE, GetLocalizedFacePickRegion(previousRegion));
              }
              break;
            }
          case FaceBlendPickRegions.EYE_SHAPE:
            {

              if (mCurrentPickData.faceBlendRegion != previousRegion)
              {
                UpdateCurrentBlendsList(FacialBlend.PresetFacialRegions.EYES, GetLocalizedFacePickRegion(previousRegion));
                UpdateCurrentPresetsList(mEyeballPart);
              }

              break;
            }
          case FaceBlendPickRegions.EYE_COLOR:
            {
              if (mCurrentPickData.faceBlendRegion != previousRegion)
              {
                UpdateCurrentBlendsList(FacialBlend.PresetFacialRegions.EYE_COLOR, GetLocalizedFacePickRegion(previousRegion));
                UpdateCurrentPresetsList(mEyeballPart);
              }
              else
              {
                SelectNextPreset();
              }

              break;
            }
        }

        // Replacing the whole pick also replaces the part that an earlier part selection stored in
        // mCurrentPickData.
        mCurrentPickData = casPickData;
        mCasModel.SelectionIndex = (uint)mCurrentPickData.faceBlendRegion;
      }
      else if (mMode == Mode.Makeup)
      {
        switch (casPickData.makeupRegion)
        {
          case MakeupPickRegions.EYESHADOW:
            DoPartSelection(GetPartOfType(BodyTypes.EyeShadow));
            // The makeup type is written into the pick before it replaces mCurrentPickData. The
            // arrows, hover hints and focus captions switch on the part's body type and so treat
            // the pick as that makeup part.
            casPickData.part.BodyType = BodyTypes.EyeShadow;
            break;
          case MakeupPickRegions.EYELINER:
            DoPartSelection(GetPartOfType(BodyTypes.Eyeline));
            casPickData.part.BodyType = BodyTypes.Eyeline;
            break;
          case MakeupPickRegions.LIPSTICK:
            DoPartSelection(GetPartOfType(BodyTypes.Lipstick));
            casPickData.part.BodyType = BodyTypes.Lipstick;
            break;
          case MakeupPickRegions.BLUSH:
            DoPartSelection(GetPartOfType(BodyTypes.Blush));
            casPickData.part.BodyType = BodyTypes.Blush;
            break;
        }

        mCurrentPickData = casPickData;
        mCasModel.SelectionIndex = (uint)mCurrentPickData.makeupRegion;
      }
    }

    /// <summary>
    /// A pick is highlighted when it carries a clothing, hair, facial hair, eyebrow or glasses part
    /// in any mode. A makeup region also qualifies in Makeup mode, and a face blend region in Face
    /// mode.
    /// </summary>
    private bool IsValidForHighlighting(CASPickData casPickData)
    {
      switch (casPickData.part.BodyType)
      {
        case BodyTypes.Hair:
        case BodyTypes.FacialHair:
        case BodyTypes.Eyebrows:
        case BodyTypes.FullBody:
        case BodyTypes.UpperBody:
        case BodyTypes.LowerBody:
        case BodyTypes.Shoes:
        case BodyTypes.Glasses:
          return true;
      }

      if (mMode == Mode.Makeup)
      {
        switch (casPickData.makeupRegion)
        {
          case MakeupPickRegions.EYESHADOW:
          case MakeupPickRegions.EYELINER:
          case MakeupPickRegions.LIPSTICK:
          case MakeupPickRegions.BLUSH:
            return true;
        }
      }
      else if (mMode == Mode.Face)
      {
        switch (casPickData.faceBlendRegion)
        {
          case FaceBlendPickRegions.HEAD_SHAPE:
          case FaceBlendPickRegions.MOUTH_SHAPE:
          case FaceBlendPickRegions.NOSE_SHAPE:
          case FaceBlendPickRegions.EYE_SHAPE:
          case FaceBlendPickRegions.EYE_COLOR:
            return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Sets the hint for the item under the cursor, but only when it is already the selected item,
    /// telling what another click will change. A raw pick id of -1 leaves the hint empty. In part
    /// editing, clothing says change design and hair says change color. A matching makeup region
    /// says change application and wins when both match. In blend editing only re-hovering eye
    /// color gives a hint.
    /// </summary>
    private void UpdateSimHoverText(CASPickData casPickData)
    {
      mSubLabelText.Caption = "";

      if (casPickData.rawPickId == -1)
      {
        return;
      }

      String localizationCode = "";

      if (mEditType == EditType.Parts)
      {
        if (mCurrentPickData.part.BodyType == casPickData.part.BodyType)
        {
          switch (casPickData.part.BodyType)
          {
            case BodyTypes.UpperBody:
            case BodyTypes.LowerBody:
            case BodyTypes.FullBody:
            case BodyTypes.Shoes:
              localizationCode = "Ui/Caption/CAS/ClickOnSim:ChangeDesign";
              break;
            case BodyTypes.Hair:
              localizationCode = "Ui/Caption/CAS/ClickOnSim:ChangeColor";
              break;
          }
        }

        if (mCurrentPickData.makeupRegion == casPickData.makeupRegion)
        {
          switch (casPickData.makeupRegion)
          {
            case MakeupPickRegions.EYESHADOW:
            case MakeupPickRegions.EYELINER:
            case MakeupPickRegions.LIPSTICK:
            case MakeupPickRegions.BLUSH:
              localizationCode = "Ui/Caption/CAS/ClickOnSim:ChangeApplication";
              break;
          }
        }
      }
      else
      {
        if (mCurrentPickData.faceBlendRegion == casPickData.faceBlendRegion)
        {
          switch (casPickData.faceBlendRegion)
          {
            case FaceBlendPickRegions.EYE_COLOR:
              localizationCode = "Ui/Caption/CAS/ClickOnSim:ChangeColor";
              break;
          }
        }
      }

      if (localizationCode != String.Empty)
      {
        mSubLabelText.Caption = Responder.Instance.LocalizationModel.LocalizeString(localizationCode);
      }
    }

    /// <summary>
    /// Maps a face region to its localized caption; eye shape and eye color share the eyes caption,
    /// and other regions give an empty string.
    /// </summary>
    private String GetLocalizedFacePickRegion(FaceBlendPickRegions faceBlendRegion)
    {
      String localizationCode = null;

      switch (faceBlendRegion)
      {
        case FaceBlendPickRegions.HEAD_SHAPE:
          localizationCode = "Ui/Caption/CAS/Physical:HeadShape";
          break;
        case FaceBlendPickRegions.MOUTH_SHAPE:
          localizationCode = "Ui/Caption/CAS/Physical:Mouth";
          break;
        case FaceBlendPickRegions.NOSE_SHAPE:
          localizationCode = "Ui/Caption/CAS/Physical:Nose";
          break;
        case FaceBlendPickRegions.EYE_SHAPE:
        case FaceBlendPickRegions.EYE_COLOR:
          localizationCode = "Ui/Caption/CAS/Physical:Eyes";
          break;
      }

      if (localizationCode != null)
      {
        return Responder.Instance.LocalizationModel.LocalizeString(localizationCode);
      }

      return "";
    }

    /// <summary>
    /// Gives the localized caption for the part list label; types without an entry here, such as
    /// glasses, give an empty string.
    /// </summary>
    private String GetLocalizedBodyType(BodyTypes bodyType)
    {
      String localizationCode = null;

      switch (bodyType)
      {
        case BodyTypes.Blush:
          localizationCode = "Ui/Caption/CAS/Physical/Makeup:Blush";
          break;
        case BodyTypes.EyeShadow:
          localizationCode = "Ui/Caption/CAS/Physical/Makeup:EyeShadow";
          break;
        case BodyTypes.Eyebrows:
          localizationCode = "Ui/Caption/CAS/Physical:Eyebrows";
          break;
        case BodyTypes.Eyeline:
          localizationCode = "Ui/Caption/CAS/Physical/Makeup:EyeLiner";
          break;
        case BodyTypes.Lipstick:
          localizationCode = "Ui/Caption/CAS/Physical/Makeup:Lipstick";
          break;
        case BodyTypes.UpperBody:
          localizationCode = "Ui/Caption/CAS/Clothing:Tops";
          break;
        case BodyTypes.LowerBody:
          localizationCode = "Ui/Caption/CAS/Clothing:Bottoms";
          break;
        case BodyTypes.FullBody:
          localizationCode = "Ui/Caption/CAS/Clothing:Outfits";
          break;
        case BodyTypes.Shoes:
          localizationCode = "Ui/Caption/CAS/Clothing:Shoes";
          break;
        case BodyTypes.Hair:
          localizationCode = "Ui/Caption/CAS/Hair:Hair";
          break;
      }

      if (localizationCode != null)
      {
        return Responder.Instance.LocalizationModel.LocalizeString(localizationCode);
      }

      return "";
    }

    /// <summary>
    /// Prepares glasses and earrings (the Accessory type) apart from the main arrows. Each gets its
    /// visible parts with an empty entry at index 0 for removal, plus an index at the worn part, or
    /// at the empty entry when nothing is worn. Example: glasses G1, G2 with G2 worn give [empty,
    /// G1, G2] and index 2. The female and male glasses buttons share one handler.
    /// </summary>
    private void InitSpecialCases()
    {
      // init glasses
      mGlassesParts = mCasModel.GetVisibleCASParts(BodyTypes.Glasses);
      mGlassesPresets = new ArrayList();

      // The worn part is looked up before the empty entry is inserted, but matching by key still
      // finds that entry when nothing is worn.
      mGlassesPart = GetPartOfType(BodyTypes.Glasses);
      mGlassesParts.Insert(0, kInvalidCASPart);

      for (int i = 0; i < mGlassesParts.Count; i++)
      {
        CASPart part = (CASPart)mGlassesParts[i];
        if (mGlassesPart.Key == part.Key)
        {
          mGlassesPartIndex = i;
          break;
        }
      }

      // init earrings
      mEarringsParts = mCasModel.GetVisibleCASParts(BodyTypes.Accessory);
      mEarringsPresets = new ArrayList();

      mEarringsPart = GetPartOfType(BodyTypes.Accessory);
      mEarringsParts.Insert(0, kInvalidCASPart);

      for (int i = 0; i < mEarringsParts.Count; i++)
      {
        CASPart part = (CASPart)mEarringsParts[i];
        if (mEarringsPart.Key == part.Key)
        {
          mEarringsPartIndex = i;
          break;
        }
      }

      // add event handlers
      Button button;

      button = GetChildByID((uint)ControlIDs.PreviousGlassesButton, true) as Button;
      button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnGlassesClick);

      button = GetChildByID((uint)ControlIDs.NextGlassesButton, true) as Button;
      button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnGlassesClick);

      button = GetChildByID((uint)ControlIDs.PreviousMaleGlassesButton, true) as Button;
      button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnGlassesClick);

      button = GetChildByID((uint)ControlIDs.NextMaleGlassesButton, true) as Button;
      button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnGlassesClick);

      button = GetChildByID((uint)ControlIDs.PreviousEarringsButton, true) as Button;
      button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnEarringsClick);

      button = GetChildByID((uint)ControlIDs.NextEarringsButton, true) as Button;
      button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnEarringsClick);
    }

    /// <summary>
    /// Steps the glasses index with wraparound: previous from 0 in [empty, G1, G2] gives (0 - 1 +
    /// 3) % 3 = 2. A real part is requested as an add, and the empty entry requests removal of the
    /// glasses last stored in mGlassesPart. The one-shot special handlers record the result once
    /// the model reports it.
    /// </summary>
    private void OnGlassesClick(WindowBase sender, UIButtonClickEventArgs args)
    {
      if (sender.ID == (uint)ControlIDs.PreviousGlassesButton || sender.ID == (uint)ControlIDs.PreviousMaleGlassesButton)
      {
        mGlassesPartIndex = (mGlassesPartIndex - 1 + mGlassesParts.Count) % mGlassesParts.Count;
      }
      else
      {
        mGlassesPartIndex = (mGlassesPartIndex + 1) % mGlassesParts.Count;
      }

      CASPart newPart = (CASPart)mGlassesParts[mGlassesPartIndex];

      if (newPart.Key != kInvalidCASPart.Key)
      {
        mCasModel.RequestAddCASPart(newPart, false);
        mCasModel.OnCASPartAdded += new CASPartAdded(OnSpecialCASPartAdded);
      }
      else
      {
        mCasModel.RequestRemoveCASPart(mGlassesPart);
        mCasModel.OnCASPartRemoved += new CASPartRemoved(OnSpecialCASPartRemoved);
      }
    }

    /// <summary>
    /// Works like OnGlassesClick for earrings on the Accessory list; any sender other than the
    /// previous button steps forward.
    /// </summary>
    private void OnEarringsClick(WindowBase sender, UIButtonClickEventArgs args)
    {
      if (sender.ID == (uint)ControlIDs.PreviousEarringsButton)
      {
        mEarringsPartIndex = (mEarringsPartIndex - 1 + mEarringsParts.Count) % mEarringsParts.Count;
      }
      else
      {
        mEarringsPartIndex = (mEarringsPartIndex + 1) % mEarringsParts.Count;
      }

      CASPart newPart = (CASPart)mEarringsParts[mEarringsPartIndex];

      if (newPart.Key != kInvalidCASPart.Key)
      {
        mCasModel.RequestAddCASPart(newPart, false);
        mCasModel.OnCASPartAdded += new CASPartAdded(OnSpecialCASPartAdded);
      }
      else
      {
        mCasModel.RequestRemoveCASPart(mEarringsPart);
        mCasModel.OnCASPartRemoved += new CASPartRemoved(OnSpecialCASPartRemoved);
      }
    }

    /// <summary>
    /// One-shot callback for the glasses and earrings buttons. It stores the added part by type,
    /// rebuilds that type's preset list and then detaches itself.
    /// </summary>
    private void OnSpecialCASPartAdded(CASPart addedPart)
    {
      if (addedPart.BodyType == BodyTypes.Glasses)
      {
        mGlassesPart = addedPart;
      }
      else if (addedPart.BodyType == BodyTypes.Accessory)
      {
        mEarringsPart = addedPart;
      }

      UpdateCurrentPresetsList(addedPart);
      mCasModel.OnCASPartAdded -= new CASPartAdded(OnSpecialCASPartAdded);
    }

    /// <summary>
    /// Removal counterpart: the matching slot falls back to the empty part, the preset list is
    /// rebuilt from the removed part, and the handler detaches itself.
    /// </summary>
    private void OnSpecialCASPartRemoved(CASPart removedPart)
    {
      if (removedPart.BodyType == BodyTypes.Glasses)
      {
        mGlassesPart = kInvalidCASPart;
      }
      else if (removedPart.BodyType == BodyTypes.Accessory)
      {
        mEarringsPart = kInvalidCASPart;
      }

      UpdateCurrentPresetsList(removedPart);
      mCasModel.OnCASPartRemoved -= new CASPartRemoved(OnSpecialCASPartRemoved);
    }

    /// <summary>
    /// Body mode starts on the worn top through SetMode.
    /// </summary>
    private const Sims3.SimIFace.CAS.BodyTypes kStartingBodyType = BodyTypes.UpperBody;

    /// <summary>
    /// The adult heights are the base values; UpdateArrows multiplies them by
    /// kChildAdultHeightRatio for children and kTeenAdultHeightRatio for teens.
    /// </summary>
    [Tunable]
    [TunableComment("Arrow height in meters for adult hairs in CAS")]
    private static float kAdultHairArrowsHeight = 1.70f;

    [Tunable]
    [TunableComment("Arrow height in meters for adult tops in CAS")]
    private static float kAdultTopArrowsHeight = 1.20f;

    [Tunable]
    [TunableComment("Arrow height in meters for adult fullbodies in CAS")]
    private static float kAdultBodyArrowsHeight = 1.00f;

    [Tunable]
    [TunableComment("Arrow height in meters for adult bottoms in CAS")]
    private static float kAdultBottomArrowsHeight = 0.80f;

    [Tunable]
    [TunableComment("Arrow height in meters for adult shoes in CAS")]
    private static float kAdultShoesArrowsHeight = 0.10f;

    [Tunable]
    [TunableComment("Arrow height in meters for adult lipstick in CAS")]
    private static float kAdultLipstickArrowsHeight = 1.70f;

    [Tunable]
    [TunableComment("Arrow height in meters for adult blush in CAS")]
    private static float kAdultBlushArrowsHeight = 1.70f;

    [Tunable]
    [TunableComment("Arrow height in meters for adult eye liner in CAS")]
    private static float kAdultEyeLinerArrowsHeight = 1.70f;

    [Tunable]
    [TunableComment("Arrow height in meters for adult eye shadow in CAS")]
    private static float kAdultEyeShadowArrowsHeight = 1.70f;

    [Tunable]
    [TunableComment("Arrow height in meters for adult eye color in CAS")]
    private static float kAdultEyeColorArrowsHeight = 1.70f;

    [Tunable]
    [TunableComment("Arrow height in meters for adult eyebrows in CAS")]
    private static float kAdultEyebrowsArrowsHeight = 1.70f;

    [Tunable]
    [TunableComment("Arrow height in meters for adult eye blends in CAS")]
    private static float kAdultEyeBlendsArrowsHeight = 1.70f;

    [Tunable]
    [TunableComment("Arrow height in meters for adult nose blends in CAS")]
    private static float kAdultNoseBlendsArrowsHeight = 1.70f;

    [Tunable]
    [TunableComment("Arrow height in meters for adult head blends in CAS")]
    private static float kAdultHeadBlendsArrowsHeight = 1.70f;

    [Tunable]
    [TunableComment("Arrow height in meters for adult mouth blends in CAS")]
    private static float kAdultMouthBlendsArrowsHeight = 1.70f;

    /// <summary>
    /// Toddler heights are used as they are, with no ratio. There are no toddler makeup values, so
    /// toddlers get the adult makeup heights.
    /// </summary>
    [Tunable]
    [TunableComment("Arrow height in meters for toddler hairs in CAS")]
    private static float kToddlerHairArrowsHeight = 1.70f;

    [Tunable]
    [TunableComment("Arrow height in meters for toddler tops in CAS")]
    private static float kToddlerTopArrowsHeight = 0.30f;

    [Tunable]
    [TunableComment("Arrow height in meters for toddler fullbodies in CAS")]
    private static float kToddlerBodyArrowsHeight = 0.20f;

    [Tunable]
    [TunableComment("Arrow height in meters for toddler bottoms in CAS")]
    private static float kToddlerBottomArrowsHeight = 0.10f;

    [Tunable]
    [TunableComment("Arrow height in meters for toddler shoes in CAS")]
    private static float kToddlerShoesArrowsHeight = -0.10f;

    [Tunable]
    [TunableComment("Arrow height in meters for toddler eye color in CAS")]
    private static float kToddlerEyeColorArrowsHeight = 0.50f;

    [Tunable]
    [TunableComment("Arrow height in meters for toddler eyebrows in CAS")]
    private static float kToddlerEyebrowsArrowsHeight = 0.50f;

    [Tunable]
    [TunableComment("Arrow height in meters for toddler eye blends in CAS")]
    private static float kToddlerEyeBlendsArrowsHeight = 0.50f;

    [Tunable]
    [TunableComment("Arrow height in meters for toddler nose blends in CAS")]
    private static float kToddlerNoseBlendsArrowsHeight = 0.50f;

    [Tunable]
    [TunableComment("Arrow height in meters for toddler head blends in CAS")]
    private static float kToddlerHeadBlendsArrowsHeight = 0.50f;

    [Tunable]
    [TunableComment("Arrow height in meters for toddler mouth blends in CAS")]
    private static float kToddlerMouthBlendsArrowsHeight = 0.50f;

    /// <summary>
    /// The ratios multiply the adult height: a teen's hair arrows sit at 0.8 × 1.70 = 1.36.
    /// </summary>
    [Tunable]
    [TunableComment("Teen To Adult Height Ratio")]
    private static float kTeenAdultHeightRatio = 0.80f;

    [Tunable]
    [TunableComment("Child To Adult Height Ratio")]
    private static float kChildAdultHeightRatio = 0.50f;

    /// <summary>
    /// Each offset is applied with a minus sign to the left arrow and unchanged to the right arrow.
    /// </summary>
    [Tunable]
    [TunableComment("Arrow Offset for Hair")]
    private static float kHairHorizontalOffset = 0.3f;

    [Tunable]
    [TunableComment("Arrow Offset for Tops")]
    private static float kTopHorizontalOffset = 0.5f;

    [Tunable]
    [TunableComment("Arrow Offset for Fullbodies")]
    private static float kBodyHorizontalOffset = 0.5f;

    [Tunable]
    [TunableComment("Arrow Offset for Bottoms")]
    private static float kBottomHorizontalOffset = 0.5f;

    [Tunable]
    [TunableComment("Arrow Offset for Shoes")]
    private static float kShoesHorizontalOffset = 0.4f;

    [Tunable]
    [TunableComment("Arrow Offset for Blush")]
    private static float kBlushHorizontalOffset = 0.3f;

    [Tunable]
    [TunableComment("Arrow Offset for EyeLiner")]
    private static float kEyeLinerHorizontalOffset = 0.3f;

    [Tunable]
    [TunableComment("Arrow Offset for EyeShadow")]
    private static float kEyeShadowHorizontalOffset = 0.3f;

    [Tunable]
    [TunableComment("Arrow Offset for Eye Color")]
    private static float kEyeColorHorizontalOffset = 0.3f;

    [Tunable]
    [TunableComment("Arrow Offset for Eyebrows")]
    private static float kEyebrowsHorizontalOffset = 0.3f;

    [Tunable]
    [TunableComment("Arrow Offset for Lipstick")]
    private static float kLipstickHorizontalOffset = 0.3f;

    [Tunable]
    [TunableComment("Arrow Offset for Eye blends")]
    private static float kEyeBlendsHorizontalOffset = 0.3f;

    [Tunable]
    [TunableComment("Arrow Offset for Head blends")]
    private static float kHeadBlendsHorizontalOffset = 0.3f;

    [Tunable]
    [TunableComment("Arrow Offset for Nose blends")]
    private static float kNoseBlendsHorizontalOffset = 0.3f;

    [Tunable]
    [TunableComment("Arrow Offset for Mouth blends")]
    private static float kMouthBlendsHorizontalOffset = 0.3f;

    private const CASClickOnSim.Mode kStartingMode = Mode.Body;
    private const Sims3.SimIFace.CAS.FaceBlendPickRegions kStartingFaceBlendRegion = FaceBlendPickRegions.HEAD_SHAPE;
    private const Sims3.SimIFace.CAS.MakeupPickRegions kStartingMakeupRegion = MakeupPickRegions.BLUSH;

    /// <summary>
    /// Zoom thresholds for OnCameraRefreshed; zooms between 0.2 and 0.8 leave the mode unchanged.
    /// </summary>
    private const float kCameraZoomExtentFace = 0.8f;
    private const float kCameraZoomExtentBody = 0.2f;

    /// <summary>
    /// Shared by Load and Unload; null while no layout is loaded.
    /// </summary>
    private static Layout sLayout = null;

    /// <summary>
    /// Set by Load and cleared by Unload.
    /// </summary>
    internal static CASClickOnSim gSingleton = null;

    private ICASModel mCasModel;

    private Text mLabelText;
    private Text mSubLabelText;

    private Window mLeftArrowWindow;
    private Window mRightArrowWindow;

    private Button mLeftArrowButton;
    private Button mRightArrowButton;

    private Window mClothingControlsWindow;
    private Button mEverydayButton;
    private Button mFormalButton;
    private Button mSleepwearButton;
    private Button mExerciseButton;
    private Button mSwimwearButton;
    private Button mNakedButton;

    private Window mMaleFaceControlsWindow;

    private Window mFaceControlsWindow;
    private Button mEditFaceButton;
    private Button mEditMakeupButton;

    /// <summary>
    /// The last selection. Its part, face blend region and makeup region decide what the arrows
    /// cycle, where they sit and which hints show.
    /// </summary>
    private CASPickData mCurrentPickData;

    /// <summary>
    /// mCurrentParts and mCurrentBlends share mCurrentPartIndex; mEditType tells which list it
    /// indexes.
    /// </summary>
    private ArrayList mCurrentParts;
    /// <summary>
    /// Holds design preset strings, or ResourceKeys when hair colors are listed.
    /// </summary>
    private ArrayList mCurrentPresets;
    private ArrayList mCurrentBlends;

    private int mCurrentPartIndex;
    private int mCurrentPresetIndex;

    /// <summary>
    /// Marker for "no part": a default CASPart whose key identifies the empty list entries and
    /// triggers removal.
    /// </summary>
    private readonly CASPart kInvalidCASPart = new CASPart();

    /// <summary>
    /// Currently worn glasses and earrings, or kInvalidCASPart after a removal; the empty entry in
    /// their lists requests removal of these.
    /// </summary>
    private CASPart mGlassesPart;
    private CASPart mEarringsPart;

    private ArrayList mGlassesParts;
    private ArrayList mEarringsParts;

    private ArrayList mGlassesPresets;
    private ArrayList mEarringsPresets;

    private int mGlassesPartIndex;
    private int mEarringsPartIndex;

    /// <summary>
    /// Set when UpdateCurrentPresetsList finds the worn glasses or earrings preset.
    /// </summary>
    private int mGlassesPresetIndex;
    private int mEarringsPresetIndex;

    /// <summary>
    /// The last blend index chosen per face region, so UpdateCurrentBlendsList can resume where the
    /// user left off.
    /// </summary>
    private System.Collections.Generic.Dictionary<FacialBlend.PresetFacialRegions, int> mBlendIndices = new System.Collections.Generic.Dictionary<FacialBlend.PresetFacialRegions, int>();

    /// <summary>
    /// This window's eye color part, created in InitEyeballPart; eye color presets are applied to
    /// it.
    /// </summary>
    private CASPart mEyeballPart;

    /// <summary>
    /// Region of mCurrentBlends, used as the key when a blend index is stored.
    /// </summary>
    private FacialBlend.PresetFacialRegions mCurrentBlendRegion;

    /// <summary>
    /// True from a slider mouse down until the first value change or the mouse up.
    /// </summary>
    private bool mFirstSliderChange;

    private Mode mMode;

    /// <summary>
    /// Set by UpdateCurrentPartsList and UpdateCurrentBlendsList; the arrows, SelectPreset and
    /// hover hints branch on it.
    /// </summary>
    private EditType mEditType;

    /// <summary>
    /// First FadeEffect of the window and its configured duration, kept so that a fast transition
    /// can be undone.
    /// </summary>
    private FadeEffect mFadeEffect;
    private float mFadeTime;

    private enum EditType
    {
      None,
      Parts,
      Blends
    }

    /// <summary>
    /// CheckForNewMode returns None to mean no mode change, and OnSimClicked then leaves SetMode
    /// uncalled.
    /// </summary>
    private enum Mode
    {
      None,
      Face,
      Makeup,
      Body
    }
  }
}
