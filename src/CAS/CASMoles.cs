/*
 * Shows the facial moles, freckles and weathering choices as checkbox thumbnails in three grids
 * and turns each click into an add or remove request on the CAS model. Load creates the singleton
 * from its layout, and Init caches the fade effect, fills the grids and wires handlers. SetState
 * keeps the panel as the current UI node for the Moles state; for any other state it passes the
 * state on and closes the panel. Undo and redo re-sync the checkboxes from the worn parts, and a
 * fade-out ends in Unload from OnFadeFinished.
 */
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
   public class CASMoles : CASFacialBlendPanel, ICASUINode
   {
      private enum ControlIDs : uint
      {
         ItemThumbnailCheckbox = 35,
         
         FrecklesGrid = 256,
         MolesGrid = 257,
         WeatheringGrid = 258,
         WartGrid = 264,
         VeimGrid = 265,
         RemoveAllDetailsButton = 259,

         FrecklesText = 261,
         MolesText = 262,
         WeatheringText = 263
      }

      /// <summary>
      /// Layout that owns the panel; non-null only between Load and Unload.
      /// </summary>
      private static Layout sMolesLayout = null;
      internal static CASMoles gSingleton = null;

      private ItemGrid mFrecklesGrid;
      private ItemGrid mMolesGrid;
      private ItemGrid mWeatheringGrid;

      /// <summary>
      /// Checkbox buttons of the real parts, used to re-sync or clear selection; hidden placeholder
      /// entries are left out.
      /// </summary>
      private List<Button> mCheckBoxes = new List<Button>();
      /// <summary>
      /// First FadeEffect found in EffectList, or null; Activate shortens it for fast transitions
      /// and OnFadeFinished restores mFadeTime.
      /// </summary>
      private FadeEffect mFadeEffect;
      private float mFadeTime;

      /// <summary>
      /// Default-constructed part whose Key is compared with each listed part in AddGridItem to
      /// spot placeholder entries.
      /// </summary>
      private CASPart mInvalidCASPart = new CASPart();

      #region UI Calls

      /// <summary>
      /// Loads the panel layout into the CAS category and takes export window 1 as the singleton; a
      /// failed cast leaves gSingleton null.
      /// </summary>
      internal static void Load()
      {
         ResourceKey key = ResourceKey.CreateUILayoutKey("CASMoles",
                                                         0);
         sMolesLayout = UIManager.LoadLayoutAndAddToWindow(key,
                                                         UICategory.CAS);
         gSingleton = sMolesLayout.GetWindowByExportID(1) as CASMoles;
      }

      /// <summary>
      /// Safe to call twice: the layout is shut down and disposed only while it is still held.
      /// </summary>
      private static void Unload()
      {
         if(gSingleton != null)
         {
            gSingleton = null;
         }
         if (sMolesLayout != null)
         {
            sMolesLayout.Shutdown();
            sMolesLayout.Dispose();
            sMolesLayout = null;
         }
      }

      public CASMoles(uint winHandle)
         : base(winHandle)
      {
      }

      /// <summary>
      /// Finds the fade effect and its normal duration before base.Init, so the cached values exist
      /// before any fade can start.
      /// </summary>
      public override void Init()
      {
         foreach (EffectBase effect in EffectList)
         {
            mFadeEffect = effect as FadeEffect;
            if (mFadeEffect != null)
            {
               mFadeTime = mFadeEffect.Duration;
               break;
            }
         }
         FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(
                                          OnFadeFinished);
         base.Init();
         mFrecklesGrid = GetChildByID((uint)ControlIDs.FrecklesGrid,
                                      true) as ItemGrid;
         mMolesGrid = GetChildByID((uint)ControlIDs.MolesGrid,
                                   true) as ItemGrid;
         mWeatheringGrid = GetChildByID((uint)ControlIDs.WeatheringGrid,
                                   true) as ItemGrid;

         Button removeAll = GetChildByID((uint)ControlIDs.RemoveAllDetailsButton,
                                        true) as Button;
         removeAll.Click += new UIEventHandler<UIButtonClickEventArgs>(
                                             OnRemoveDetailsClick); 
         PopulateGrid();
         // Assumes the facial details panel is loaded, since it is dereferenced without a null
         // check.
         CASFacialDetails.gSingleton.SetLongPanel(false);
         CASFacialDetails.gSingleton.SetShortPanelHeight(false);
      }

      /// <summary>
      /// After undo or redo the worn parts may differ from the checkboxes, so each checkbox's
      /// selection is recomputed from the combined worn list of all three categories.
      /// </summary>
      private void OnUndoRedo()
      {
         ICASModel model = Responder.Instance.CASModel;
         List<CASPart> parts = model.GetWornParts(BodyTypes.FacialMoles);
         parts.AddRange(model.GetWornParts(BodyTypes.FacialFreckles));
         parts.AddRange(model.GetWornParts(BodyTypes.FacialWeathering));

         foreach (Button button in mCheckBoxes)
         {
            CASPart part = (CASPart)button.Tag;
            button.Selected = parts.Contains(part);
         }
      }

      /// <summary>
      /// Removes every worn mole, freckle and weathering part in one request and clears all
      /// checkboxes; with nothing worn it sends no request and leaves the boxes as they are.
      /// </summary>
      private void OnRemoveDetailsClick(WindowBase sender,
                                        UIButtonClickEventArgs args)
      {
         ICASModel model = Responder.Instance.CASModel;
         List<CASPart> parts = model.GetWornParts(BodyTypes.FacialMoles);
         parts.AddRange(model.GetWornParts(BodyTypes.FacialFreckles));
         parts.AddRange(model.GetWornParts(BodyTypes.FacialWeathering));
         if (parts.Count > 0)
         {
            model.RequestRemoveCASParts(parts.ToArray());
            foreach (Button button in mCheckBoxes)
            {
               button.Selected = false;
            }
         }
      }

      /// <summary>
      /// The checkbox's Tag holds its CASPart: selecting adds the part to the sim and deselecting
      /// removes it.
      /// </summary>
      private void OnCheckBoxClick(WindowBase sender,
                                   UIButtonClickEventArgs args)
      {
         CASPart part = (CASPart)sender.Tag;
         ICASModel model = Responder.Instance.CASModel;
         if (args.ButtonSelected == true)
         {
            model.RequestAddCASPart(part, false);
         }
         else
         {
            model.RequestRemoveCASPart(part);
         }
      }

      /// <summary>
      /// A fade that ends hidden unloads the panel through a one-shot simulator task instead of
      /// inside this callback; a fade that ends visible restores the normal fade length and shows
      /// the sheet's randomize-face button.
      /// </summary>
      private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
      {
         if (Visible == false)
         {
            Simulator.AddObject(new OneShotFunctionTask(
               new Function(Unload)));
         }
         else
         {
            mFadeEffect.Duration = mFadeTime;
            if (CASCharacterSheet.gSingleton != null)
            {
               Button b = CASCharacterSheet.gSingleton.RandomizeFaceButton;
               if (b != null)
               {
                  b.Visible = true;
               }
            }
         }
      }

      /// <summary>
      /// Rebuilds all three grids from the model's visible parts, marking each thumbnail selected
      /// when that part is already worn.
      /// </summary>
      private void PopulateGrid()
      {
         mFrecklesGrid.Clear();
         mMolesGrid.Clear();
         mWeatheringGrid.Clear();
         mCheckBoxes.Clear();

         List<CASPart> parts =
            Responder.Instance.CASModel.GetWornParts(BodyTypes.FacialMoles);
         ArrayList availParts =
            Responder.Instance.CASModel.GetVisibleCASParts(
            BodyTypes.FacialMoles);
         ResourceKey resKey = ResourceKey.CreateUILayoutKey(
               "MolesFrecklesEntry", 0);
         foreach (CASPart part in availParts)
         {
            AddGridItem(mMolesGrid, resKey, part, parts);
         }

         parts = Responder.Instance.CASModel.GetWornParts(
            BodyTypes.FacialFreckles);
         availParts = Responder.Instance.CASModel.GetVisibleCASParts(
            BodyTypes.FacialFreckles);
         resKey = ResourceKey.CreateUILayoutKey(
               "MolesFrecklesEntry", 0);
         foreach (CASPart part in availParts)
         {
            AddGridItem(mFrecklesGrid, resKey, part, parts);
         }

         parts = Responder.Instance.CASModel.GetWornParts(
            BodyTypes.FacialWeathering);
         availParts = Responder.Instance.CASModel.GetVisibleCASParts(
            BodyTypes.FacialWeathering);
         resKey = ResourceKey.CreateUILayoutKey(
               "MolesFrecklesEntry", 0);
         foreach (CASPart part in availParts)
         {
            AddGridItem(mWeatheringGrid, resKey, part, parts);
         }

         // availParts now holds only the weathering list, so the weathering caption (ID 263) is
         // hidden when no weathering parts are available.
         if (availParts.Count <= 0)
         {
            WindowBase child =
               GetChildByID(263, true);
            child.Visible = false;
         }
      }

      /// <summary>
      /// Each entry is a fresh copy of the entry layout. A placeholder part keeps its cell but its
      /// checkbox is hidden and left out of mCheckBoxes; a real part's checkbox starts selected if
      /// it is worn.
      /// </summary>
      private void AddGridItem(ItemGrid grid, ResourceKey layoutKey,
                               CASPart part, List<CASPart> wornParts)
      {
         Layout l = UIManager.LoadLayout(layoutKey);
         WindowBase container = l.GetWindowByExportID(1);
         if (container != null)
         {
            Button thumbButton = container.GetChildByID((uint)ControlIDs.
                                   ItemThumbnailCheckbox, true) as Button;
            if (thumbButton != null)
            {
               if (part.Key == mInvalidCASPart.Key)
               {
                  thumbButton.Visible = false;
               }
               else
               {
                  thumbButton.Selected = wornParts.Contains(part);
                  mCheckBoxes.Add(thumbButton);
               }
               // The Tag is set for every entry, placeholders included, because OnCheckBoxClick
               // casts it back to a CASPart.
               thumbButton.Tag = part;
               thumbButton.Click += new UIEventHandler<UIButtonClickEventArgs>(
            OnCheckBoxClick);
            }
            grid.AddItem(new ItemGridCellItem(container, part));
         }
      }

      /// <summary>
      /// For the Moles physical state the panel stays and becomes the current UI node. Otherwise it
      /// stops listening for undo and redo, notifies its listener and closes.
      /// </summary>
      public void SetState(CASState state)
      {
         if (state.mPhysicalState == CASPhysicalState.Moles)
         {
            CASController.Singleton.mCurrUINode = this;
            // Removing before adding keeps repeated Moles states from subscribing the handler
            // twice, which would run OnUndoRedo more than once.
            Responder.Instance.CASModel.UndoSelected -= 
               new UndoRedoSelected(OnUndoRedo);
            Responder.Instance.CASModel.RedoSelected -= 
               new UndoRedoSelected(OnUndoRedo);
            Responder.Instance.CASModel.UndoSelected += 
               new UndoRedoSelected(OnUndoRedo);
            Responder.Instance.CASModel.RedoSelected +=
               new UndoRedoSelected(OnUndoRedo);
            return;
         }
         Responder.Instance.CASModel.UndoSelected -=
            new UndoRedoSelected(OnUndoRedo);
         Responder.Instance.CASModel.RedoSelected -=
            new UndoRedoSelected(OnUndoRedo);
         if (UINodeShutdown != null)
         {
            UINodeShutdown(state);
         }
         // Moving to another facial sub-panel unloads at once without fading; any other state
         // fades out when possible.
         bool doFade = true;
         switch (state.mPhysicalState)
         {
            case CASPhysicalState.HeadAndEars:
            case CASPhysicalState.Eyes:
            case CASPhysicalState.Mouth:
            case CASPhysicalState.Nose:
            case CASPhysicalState.Jaw:
            case CASPhysicalState.Moles:
            case CASPhysicalState.Makeup:
               doFade = false;
               break;
         }
         // Without a fade effect, or when already hidden, no fade would fire OnFadeFinished, so
         // Unload runs directly; otherwise hiding starts the fade that ends in Unload.
         if (mFadeEffect == null || doFade == false || Visible == false)
         {
            Unload();
         }
         else
         {
            Visible = false;
         }
      }

      /// <summary>
      /// A fast transition sets the fade length to zero so the panel appears at once;
      /// OnFadeFinished later restores mFadeTime.
      /// </summary>
      public void Activate(bool fastTransition)
      {
         if (mFadeEffect != null)
         {
            if (fastTransition == true)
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
      /// Raised with the outgoing state when the panel gives up control, so its parent can route
      /// the new state.
      /// </summary>
      public event UINodeShutdownCallback UINodeShutdown;

      #endregion
   }
}
