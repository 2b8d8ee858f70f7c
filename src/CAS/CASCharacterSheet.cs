/*
 * Drives the top-level Create-a-Sim character sheet: a layout-backed singleton window whose
 * navigation buttons map to CASState values. It routes each incoming CASState either to shutting
 * itself down or to one lazily loaded child panel (basics, character, physical, facial details or
 * clothing). States come in through SetState, from CASController or from a child's UINodeShutdown
 * callback. Button clicks go out through SetStateFromID to CASController. mButtons[3] and
 * mButtons[5] stay disabled while a transformed werewolf is being edited, tracked in mWerewolfMode
 * from the controller's events. Load must run before gSingleton is read, and the handlers Init
 * subscribes are removed again in Dispose.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using SFATypes = Sims3.UI.Hud.OccultTypes;

namespace Sims3.UI.CAS
{
   public class CASCharacterSheet : CASSheetWindow, ICASUINode
   {
      /// <summary>
      /// Layout that owns this window; set by Load and released by Unload, so it is non-null only
      /// while the sheet is loaded.
      /// </summary>
      private static Layout sCharacterSheetLayout = null;
      /// <summary>
      /// True while the CAS model reports a transformed werewolf being edited; read by
      /// OnOccultTypeChosen to keep mButtons[3] and mButtons[5] disabled.
      /// </summary>
      private bool mWerewolfMode = false;
      /// <summary>
      /// Localized tooltip shown on the two disabled buttons in werewolf mode; filled once in Init.
      /// </summary>
      private string kWerewolfDisabledTooltip;

      /// <summary>
      /// Child window IDs in the sheet's layout; the navigation buttons and captions are
      /// consecutive offsets from a base ID so the base class can address them as ranges.
      /// </summary>
      private enum ControlIDs : uint
      {
         BasicsButton = 7827456,
         LooksButton = 7827456 + 1,
         FaceButton = 7827456 + 2,
         CharacterButton = 7827456 + 3,
         ClothingButton = 7827456 + 5,

         BasicsFButton = 7827463,

         BasicsText = 7827472,
         LooksText = 7827472 + 1,
         FaceText = 7827472 + 2,
         CharacterText = 7827472 + 3,
         ClothingText = 7827472 + 5,

         TextPanel = 7827488,
         BackPanel = 7827488 + 1,

         RandomizeButton = 7827634,
         RandomizeFaceButton = 7827636,
         TempDesignButton = 7827635
      }

      /// <summary>
      /// The loaded sheet, or null when unloaded; other panels such as CASMoles check it before
      /// touching the sheet.
      /// </summary>
      internal static CASCharacterSheet gSingleton = null;

      #region UI Calls

      /// <summary>
      /// Loads the layout into the CAS UI category and takes export window 1 as the singleton; the
      /// "as" cast leaves gSingleton null if that window is not a CASCharacterSheet.
      /// </summary>
      internal static void Load()
      {
         ResourceKey key = ResourceKey.CreateUILayoutKey("CASCharacterSheet",
                                                         0);
         sCharacterSheetLayout = UIManager.LoadLayoutAndAddToWindow(key,
                                                            UICategory.CAS);
         gSingleton = sCharacterSheetLayout.GetWindowByExportID(1)
                                   as CASCharacterSheet;
      }

      /// <summary>
      /// Clears the singleton before tearing down the layout, and only shuts down and disposes a
      /// layout that is still held, so a second call does nothing.
      /// </summary>
      private static void Unload()
      {
         gSingleton = null;
         if (sCharacterSheetLayout != null)
         {
            sCharacterSheetLayout.Shutdown();
            sCharacterSheetLayout.Dispose();
            sCharacterSheetLayout = null;
         }
      }

      /// <summary>
      /// Looked up on every read; yields null if the child is missing or is not a Button, so
      /// callers must check.
      /// </summary>
      public Button RandomizeFaceButton
      {
         get
         {
            return GetChildByID((uint)ControlIDs.RandomizeFaceButton, true) as Button;
         }
      }

      /// <summary>
      /// With ButtonEnd this gives the navigation button ID range, 7827456 to 7827461.
      /// </summary>
      protected override uint ButtonStart
      {
         get
         {
            return (uint)ControlIDs.BasicsButton;
         }
      }

      protected override uint ButtonEnd
      {
         get
         {
            return (uint)ControlIDs.ClothingButton;
         }
      }

      /// <summary>
      /// With CaptionEnd this gives the caption ID range, 7827472 to 7827477, matching the button
      /// range offset for offset.
      /// </summary>
      protected override uint CaptionStart
      {
         get
         {
            return (uint)ControlIDs.BasicsText;
         }
      }

      protected override uint CaptionEnd
      {
         get
         {
            return (uint)ControlIDs.ClothingText;
         }
      }

      /// <summary>
      /// The alternate Basics button, mapped to the same state as BasicsButton in SetStateFromID.
      /// </summary>
      protected override uint SecondaryButton
      {
         get
         {
            return (uint)ControlIDs.BasicsFButton;
         }
      }

      protected override CASTopState TopState
      {
         get { return CASTopState.CreateASim; }
      }

      protected override void InternalUnload()
      {
         Unload();
      }

      /// <summary>
      /// Turns a navigation button ID into a full CASState and hands it to CASController; IDs not
      /// listed here are ignored.
      /// </summary>
      protected override void SetStateFromID(uint id)
      {
         switch ((ControlIDs)id)
         {
            case ControlIDs.BasicsButton:
            // The secondary Basics button leads to the same state as the main one.
            case ControlIDs.BasicsFButton:
               CASController.Singleton.SetCurrentState(
                    new CASState(
                    CASTopState.CreateASim,
                    CASMidState.Basics,
                    CASPhysicalState.None,
                    CASClothingState.None));
               break;
            case ControlIDs.LooksButton:
               CASController.Singleton.SetCurrentState(
                    new CASState(
                    CASTopState.CreateASim,
                    CASMidState.Physical,
                    CASPhysicalState.BasicsSummary,
                    CASClothingState.None));
               break;
            case ControlIDs.FaceButton:
               CASController.Singleton.SetCurrentState(
                    new CASState(
                    CASTopState.CreateASim,
                    CASMidState.FacialDetails,
                    CASPhysicalState.FacialDetailsSummary,
                    CASClothingState.None));
               break;
            case ControlIDs.CharacterButton:
               CASController.Singleton.SetCurrentState(
                    new CASState(
                    CASTopState.CreateASim,
                    CASMidState.Character,
                    CASPhysicalState.None,
                    CASClothingState.None));
               break;
            case ControlIDs.ClothingButton:
               CASController.Singleton.SetCurrentState(
                    new CASState(
                    CASTopState.CreateASim,
                    CASMidState.Clothing,
                    CASPhysicalState.None,
                    CASClothingState.Summary));
               break;
         }
      }

      public CASCharacterSheet(uint winHandle)
         : base(winHandle)
      {
      }

      /// <summary>
      /// Base Init runs first, presumably filling mButtons and mSecondaryButton, which are read
      /// further down.
      /// </summary>
      public override void Init()
      {
         base.Init();
         // Randomize Button
         Button button = GetChildByID((uint)ControlIDs.RandomizeButton,
                                      true) as Button;
         button.Click += new UIEventHandler<UIButtonClickEventArgs>(
                                                  OnRandomizeSimClick);
         // Both randomize buttons share one EffectFinished handler that only marks the event
         // handled.
         button.EffectFinished += new UIEventHandler<UIHandledEventArgs>(
                                    OnRandomizeButtonEffectFinished);

         // Randomize Face Button
         button = GetChildByID((uint)ControlIDs.RandomizeFaceButton,
                               true) as Button;
         button.Click += new UIEventHandler<UIButtonClickEventArgs>(
                                            OnRandomizeFaceButtonClick);
         button.EffectFinished += new UIEventHandler<UIHandledEventArgs>(
                              OnRandomizeButtonEffectFinished);

         // Design Mode Button
         button = GetChildByID((uint)ControlIDs.TempDesignButton,
                               true) as Button;
         button.Click += new UIEventHandler<UIButtonClickEventArgs>(
                                                   OnDesignModeClick);

         CASController controller = CASController.Singleton;
         // Werewolf transform notifications keep mWerewolfMode and the two button states current
         // after Init; Dispose removes these same handlers.
         controller.OnEditWerewolfTransformed +=
            new CASController.EditWerewolfTransformed(
               OnEditWerewolfTransformed);
         controller.OnEditWerewolfTransformedDone +=
            new CASController.EditWerewolfTransformedDone(
               OnEditWerewolfTransformedDone);
         kWerewolfDisabledTooltip = Responder.Instance.LocalizationModel.
            LocalizeString("UI/Controllers/CasBasicsEP07:DisabledWhileTransformed");
         // Seeds werewolf mode from the model, because the sheet may load while a transformed
         // werewolf is already being edited.
         mWerewolfMode = Responder.Instance.CASModel.
            CurrentlyEditingTransformedWerewolf();
         Button characterButton, clothesButton;
         // Index 5 is the button SetState activates for Clothing and index 3 the one it activates
         // for Character; both are disabled while in werewolf mode.
         characterButton = mButtons[5];
         clothesButton = mButtons[3];
         characterButton.Enabled = !mWerewolfMode;
         mButtons[3].Enabled = !mWerewolfMode;
         Window textPanel = GetChildByID((uint)ControlIDs.TextPanel,
                                         true) as Window;
         if (mWerewolfMode)
         {
            characterButton.TooltipText = kWerewolfDisabledTooltip;
            clothesButton.TooltipText = kWerewolfDisabledTooltip;
         }
         else
         {
            // A visible text panel already shows captions, so the tooltip is cleared; otherwise
            // the button's Tag string serves as its tooltip.
            if (textPanel.Visible)
            {
               characterButton.TooltipText = string.Empty;
               clothesButton.TooltipText = string.Empty;
            }
            else
            {
               characterButton.TooltipText = characterButton.Tag as string;
               clothesButton.TooltipText = clothesButton.Tag as string;
            }
         }
         ICASModel CASModel = Responder.Instance.CASModel;
         // Occult changes re-run the button enabling rules in OnOccultTypeChosen.
         CASModel.OccultTypeSelected += new OccultTypeChosenDelegate(
                                                   OnOccultTypeChosen);
      }

      /// <summary>
      /// Unsubscribes with new delegates that compare equal to the ones added in Init, so the
      /// controller and model drop their references before base disposal.
      /// </summary>
      public override void Dispose()
      {
         CASController controller = CASController.Singleton;
         controller.OnEditWerewolfTransformed -=
            new CASController.EditWerewolfTransformed(
               OnEditWerewolfTransformed);
         controller.OnEditWerewolfTransformedDone -=
            new CASController.EditWerewolfTransformedDone(
               OnEditWerewolfTransformedDone);
         ICASModel CASModel = Responder.Instance.CASModel;
         CASModel.OccultTypeSelected -= new OccultTypeChosenDelegate(
                                                   OnOccultTypeChosen);
         base.Dispose();
      }

      #endregion

      /// <summary>
      /// Applies the same enabled and tooltip rules as Init each time the werewolf transform state
      /// changes, then records the new mode.
      /// </summary>
      private void OnEditWerewolfTransformed(bool nowTransformed)
      {
         Window textPanel = GetChildByID((uint)ControlIDs.TextPanel,
                                         true) as Window;
         Button characterButton, clothesButton;
         characterButton = mButtons[5];
         clothesButton = mButtons[3];
         if (nowTransformed)
         {
            characterButton.Enabled = false;
            characterButton.TooltipText = kWerewolfDisabledTooltip;
            clothesButton.Enabled = false;
            clothesButton.TooltipText = kWerewolfDisabledTooltip;
         }
         else
         {
            characterButton.Enabled = true;
            characterButton.TooltipText = textPanel.Visible ? string.Empty :
                                          characterButton.Tag as string;
            clothesButton.Enabled = true;
            clothesButton.TooltipText = textPanel.Visible ? string.Empty :
                                        clothesButton.Tag as string;
         }
         mWerewolfMode = nowTransformed;
      }

      private void OnEditWerewolfTransformedDone()
      {
      }

      private void OnRandomizeFaceButtonClick(WindowBase sender,
                                              UIButtonClickEventArgs eventArgs)
      {
         Responder.Instance.CASModel.RequestRandomizeFace();
      }

      /// <summary>
      /// Asks the model to randomize the whole sim, then blocks puck input while the request is
      /// carried out.
      /// </summary>
      private void OnRandomizeSimClick(WindowBase sender,
                                       UIButtonClickEventArgs eventArgs)
      {
         Responder.Instance.CASModel.RequestRandomizeSim();
         CASPuck.ShowInputBlocker();
      }

      /// <summary>
      /// Marks the randomize button's effect event handled so it goes no further.
      /// </summary>
      private void OnRandomizeButtonEffectFinished(WindowBase sender,
                                                 UIHandledEventArgs args)
      {
         args.Handled = true;
      }

      /// <summary>
      /// Selects the navigation button that matches state.mMidState and fires the normal click path
      /// as if the user had pressed it; mid states not listed leave the selection unchanged.
      /// </summary>
      public void SetButtonsAndState(CASState state)
      {
         Button button = null;
         switch (state.mMidState)
         {
            case CASMidState.Basics:
               // When the main Basics button is hidden, the secondary Basics button stands in;
               // e.g. with mButtons[0].Visible false, mSecondaryButton gets selected.
               button = mButtons[0].Visible ?
                  mButtons[0] : mSecondaryButton;
               break;
            case CASMidState.Physical:
               button = mButtons[1];
               break;
            case CASMidState.FacialDetails:
               button = mButtons[2];
               break;
            case CASMidState.Clothing:
               button = mButtons[5];
               break;
            case CASMidState.Character:
               button = mButtons[3];
               break;
         }

         if (button != null)
         {
            button.Selected = true;
            OnNavigationButtonClick(button, new UIButtonClickEventArgs());
         }
      }

      /// <summary>
      /// Toggles the texture compositor tool. Turning it on moves to the Summary state with the
      /// full-body camera. Turning it off returns to the state of the last navigation button, if
      /// there was one.
      /// </summary>
      private void OnDesignModeClick(WindowBase sender,
                                     UIButtonClickEventArgs eventArgs)
      {
         CASCompositorController.Instance.DesignModeToolActive =
            eventArgs.ButtonSelected;
         if (eventArgs.ButtonSelected == true)
         {
            Responder.Instance.TutorialModel.TriggerTutorial(
                  TutorialTriggers.ClickingOnTextureCompositor);
            CASController controller = CASController.Singleton;
            controller.SetCurrentState(new CASState(CASTopState.CreateASim,
                                       CASMidState.Summary,
                                       CASPhysicalState.None,
                                       CASClothingState.None));
            controller.SetFullbodyCam(true);
         }
         else
         {
            if (mPrevNavigationButton != null)
            {
               SetStateFromID(mPrevNavigationButton.ID);
            }
         }
      }
      
      /// <summary>
      /// Re-enables the navigation buttons for the listed occult types, but keeps mButtons[3] and
      /// mButtons[5] off while mWerewolfMode is true. PlantSim, Robot, TimeTraveler and any
      /// unlisted value leave the buttons as they are.
      /// </summary>
      private void OnOccultTypeChosen( SFATypes utility)
      {
         switch (utility)
         {
            case SFATypes.None:
            case SFATypes.Vampire:
            case SFATypes.Genie:
            case SFATypes.Werewolf:
            case SFATypes.Ghost:
            case SFATypes.Fairy:
            case SFATypes.Witch:
               mButtons[0].Enabled = true;
               mButtons[1].Enabled = true;
               mButtons[2].Enabled = true;
               mButtons[3].Enabled = !mWerewolfMode;
               mButtons[5].Enabled = !mWerewolfMode;
               // The secondary button may not exist, hence the null check.
               if (mSecondaryButton != null)
               {
                  mSecondaryButton.Enabled = true;
               }
               break;

            case SFATypes.PlantSim:
               break;
            case SFATypes.Robot:
               break;

            case SFATypes.TimeTraveler:
               break;
            
         }
         
      }

      /// <summary>
      /// After the base fade handling, reapplies the occult and werewolf rules so the buttons match
      /// the current model.
      /// </summary>
      protected override void OnFadeFinished(WindowBase sender,
                                             UIHandledEventArgs args)
      {
         base.OnFadeFinished(sender, args);
         OnOccultTypeChosen(Responder.Instance.CASModel.CurrentOccultType);

      }

      /// <summary>
      /// Runs the base update first and then the occult rules, so the werewolf disabling outlasts
      /// whatever the base class sets.
      /// </summary>
      protected override void UpdateButtonInfo()
      {
         base.UpdateButtonInfo();
         ICASModel model = Responder.Instance.CASModel;
         OnOccultTypeChosen(model.CurrentOccultType);
      }

      /// <summary>
      /// Routes a CASState. FamilyScreen, Designer and LoadSim top states notify the listener and
      /// unload the sheet. CreateAPet hides or unloads it. Any other top state shows the sheet and
      /// dispatches on the mid state to itself or to one child panel.
      /// </summary>
      public void SetState(CASState state)
      {
         // Cleared first so that only the child-panel branches below leave an active child for
         // Activate to forward to.
         mActiveChild = null;
         if (state.mTopState == CASTopState.FamilyScreen)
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
         if (state.mTopState == CASTopState.CreateAPet)
         {
            Responder.Instance.CASModel.SimsVisible(true);
            AutoVisible = false;
            if (UINodeShutdown != null)
            {
               UINodeShutdown(state);
            }

            // A visible sheet is only hidden, not unloaded; a sheet that is already hidden is
            // unloaded straight away.
            if (Visible == true)
            {
               Visible = false;
            }
            else
            {
               Unload();
            }
            return;
         }
         if (state.mTopState == CASTopState.LoadSim)
         {
            if (UINodeShutdown != null)
            {
               UINodeShutdown(state);
            }
            Unload();
            return;
         }
         //Change the visibility to the Puck.
         Responder.Instance.CASModel.SimsVisible(true);
         CASPuck.gSingleton.Visible = true;
         CASController.Singleton.SimSelectionModeEnabled = true;
         // AutoVisible set to false by the CreateAPet branch suppresses showing the sheet once; it
         // is reset to true just below for later calls.
         if (AutoVisible == true)
         {
            gSingleton.Visible = true;
         }
         AutoVisible = true;
         CASPuck.Instance.ShowSkewer(true, false);
         switch (state.mMidState)
         {
            // No mid state means the sheet itself is leaving, so it notifies and unloads.
            case CASMidState.None:
               if (UINodeShutdown != null)
               {
                  UINodeShutdown(state);
               }
               Unload();
               break;
            case CASMidState.Summary:
               {
                  // Summary has no child panel: the sheet becomes the current UI node, clears the
                  // active navigation button and refreshes button enabling.
                  CASController.Singleton.mCurrUINode = this;
                  CASController.Singleton.SetFullbodyCam(true);
                  ActivateButton(null);
                  UpdateButtonInfo();
               }
               break;
            case CASMidState.Basics:
               {
                  ActivateButton(mButtons[0]);
                  // Child panels load on first use; subscribing this SetState to the child's
                  // shutdown sends any state the child gives up back through this router.
                  if (CASBasics.gSingleton == null)
                  {
                     CASBasics.Load();
                     CASBasics.gSingleton.UINodeShutdown +=
                        new UINodeShutdownCallback(SetState);
                  }
                  mActiveChild = CASBasics.gSingleton;
                  CASBasics.gSingleton.SetState(state);
               }
               break;
            case CASMidState.Character:
               {
                  ActivateButton(mButtons[3]);
                  if (CASCharacter.gSingleton == null)
                  {
                     CASCharacter.Load();
                     CASCharacter.gSingleton.UINodeShutdown +=
                        new UINodeShutdownCallback(SetState);
                  }
                  mActiveChild = CASCharacter.gSingleton;
                  CASCharacter.gSingleton.SetState(state);
               }
               break;
            case CASMidState.Physical:
               {
                  ActivateButton(mButtons[1]);
                  if (CASPhysical.gSingleton == null)
                  {
                     CASPhysical.Load();
                     CASPhysical.gSingleton.UINodeShutdown +=
                        new UINodeShutdownCallback(SetState);
                  }
                  mActiveChild = CASPhysical.gSingleton;
                  CASPhysical.gSingleton.SetState(state);
               }
               break;
            case CASMidState.FacialDetails:
               {
                  ActivateButton(mButtons[2]);
                  if (CASFacialDetails.gSingleton == null)
                  {
                     CASFacialDetails.Load();
                     CASFacialDetails.gSingleton.UINodeShutdown +=
                        new UINodeShutdownCallback(SetState);
                  }
                  mActiveChild = CASFacialDetails.gSingleton;
                  CASFacialDetails.gSingleton.SetState(state);
               }
               break;
            case CASMidState.Clothing:
            // Likes and Mirror states are also handled by the clothing panel.
            case CASMidState.Likes:
            case CASMidState.Mirror:
               {
                  ActivateButton(mButtons[5]);
                  if (CASClothing.gSingleton == null)
                  {
                     CASClothing.Load();
                     CASClothing.gSingleton.UINodeShutdown +=
                        new UINodeShutdownCallback(SetState);
                  }
                  mActiveChild = CASClothing.gSingleton;
                  CASClothing.gSingleton.SetState(state);
               }
               break;
         }

      }

      /// <summary>
      /// Runs the sheet's transition and, on a fast transition, activates the current child panel
      /// too; the sheet is shown unless a LoadSim panel is loaded, and the puck is marked not busy.
      /// </summary>
      public void Activate(bool fastTransition)
      {
         DoTransition(fastTransition);
         if (fastTransition == true)
         {
            if (mActiveChild != null)
            {
               mActiveChild.Activate(true);
            }
         }
         if (CASLoadSim.gSingleton == null)
         {
            Visible = true;
         }
         CASPuck.Instance.UiBusy = false;
      }

      /// <summary>
      /// Raised with the outgoing state when the sheet hands control away; the parent node uses it
      /// to take over routing.
      /// </summary>
      public event UINodeShutdownCallback UINodeShutdown;
   }
}
