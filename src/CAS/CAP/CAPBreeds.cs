/*
 * Shows the pet breed picker in Create-a-Sim: a grid of breed outfit thumbnails for one species,
 * plus little-dog and big-dog buttons for dogs. Load and Unload manage the shared layout and
 * gSingleton. Init wires the controls, fills the grid for the model's species and subscribes to
 * species changes. Picking a breed asks the model for that breed, or for a new species and breed
 * when the grid's species differs from the model's, and then waits for the preview load to refresh
 * the thumbnail. SetState in the Breed mid state hooks undo and redo and sets the camera, and any
 * other state closes the window with a fade that OnFadeFinished completes.
 */
using System.Collections.Generic;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.UI.Store;

namespace Sims3.UI.CAS.CAP
{
    public class CAPBreeds : Window, ICASUINode
    {
        Button mDoneButton;
        ItemGrid mBreedsGrid;
        // Species specific controls
        Window mDogTypePanel; // Contains dog type buttons, only shown for dog sims
        Button mLittleDogButton;
        Button mBigDogButton;

        FadeEffect mFadeEffect = null;
        float mFadeTime;
        /// <summary>
        /// Set when a close starts with a fade running, and passed to UINodeShutdown only after the
        /// fade-out finishes.
        /// </summary>
        CASState mTargetState;

        static Layout sBreedsLayout;

        /// <summary>
        /// The species the grid currently shows. It starts at zero so the first PopulateBreedsGrid
        /// call fills the grid. OnBreedsGridSelect also compares it with the model's species to
        /// decide whether the species must change.
        /// </summary>
        CASAgeGenderFlags mCurrentSpeciesFilter = 0;

        internal static CAPBreeds gSingleton = null;

        enum ControlIDs : uint
        {
            DoneButton = 0xB5B95101,
            BreedsGrid = 0xB5B95102,
            /// <summary>
            /// The thumbnail's ID inside each grid item's own layout, not inside this window.
            /// </summary>
            GridItemThumbnail = 0x00000020,

            DogButtonPanel = 0xB5B95110,
            LittleDogButton = 0xB5B95111,
            BigDogButton = 0xB5B95112,
        }

        /// <summary>
        /// Loads the "CAPBreeds" layout into the CAS UI category and takes its window with export
        /// ID 1 as the shared instance.
        /// </summary>
        internal static void Load()
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CAPBreeds", 0);
            sBreedsLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);
            gSingleton = sBreedsLayout.GetWindowByExportID(1) as CAPBreeds;
        }
        /// <summary>
        /// Clears the singleton, then shuts down and disposes the layout if one is loaded.
        /// </summary>
        static void Unload()
        {
            gSingleton = null;

            if (sBreedsLayout != null)
            {
                sBreedsLayout.Shutdown();
                sBreedsLayout.Dispose();
                sBreedsLayout = null;
            }
        }


        public CAPBreeds(uint winHandle) : base(winHandle)
        {
            
        }

        public override void Init()
        {
            // Keeps the first FadeEffect. If there is none, SetState closes at once without a
            // fade.
            foreach (EffectBase effect in EffectList)
            {
                mFadeEffect = effect as FadeEffect;
                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }

            this.FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(OnFadeFinished);
            this.mDoneButton = GetChildByID((uint)ControlIDs.DoneButton, true) as Button;
            this.mBreedsGrid = GetChildByID((uint)ControlIDs.BreedsGrid, true) as ItemGrid;
            this.mDogTypePanel = GetChildByID((uint)ControlIDs.DogButtonPanel, true) as Window;

            this.mDoneButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDoneButtonClick);
            this.mBreedsGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnBreedsGridSelect);

            CASAgeGenderFlags species = Responder.Instance.CASModel.Species;
            // Our current species might be human if we're creating a pet and haven't selected a species yet
            if ((species == CASAgeGenderFlags.Dog) || (species == CASAgeGenderFlags.LittleDog))
            {
                this.mLittleDogButton = GetChildByID((uint)ControlIDs.LittleDogButton, true) as Button;
                this.mBigDogButton = GetChildByID((uint)ControlIDs.BigDogButton, true) as Button;
                this.mLittleDogButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDogTypeButtonClick);
                this.mBigDogButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDogTypeButtonClick);

                // The size button that matches the model's current dog species starts selected.
                if(species == CASAgeGenderFlags.Dog)
                {
                    mBigDogButton.Selected = true;
                }
                else
                {
                    mLittleDogButton.Selected = true;
                }
            }
            else
            {
                // Non-dog species hide the panel, and their size buttons stay null.
                mDogTypePanel.Visible = false;
            }

            PopulateBreedsGrid(Responder.Instance.CASModel.Species);
            Responder.Instance.CASModel.OnSimSpeciesChanged += OnSimSpeciesChanged;
        }

        public override void Dispose()
        {
            Responder.Instance.CASModel.OnSimSpeciesChanged -= OnSimSpeciesChanged;
            base.Dispose();
        }

        /// <summary>
        /// Does nothing when the species matches the current filter. Otherwise it records the
        /// filter, clears the grid and adds one item per breed. A null breed list records the new
        /// filter but leaves the grid empty, so a later call with the same species will not retry.
        /// </summary>
        private void PopulateBreedsGrid(CASAgeGenderFlags species)
        {
            if (mCurrentSpeciesFilter != species)
            {
                mCurrentSpeciesFilter = species;
                mBreedsGrid.Clear();

                List<CASController.BreedOutfit> breedList = CASController.Singleton.GetPetBreeds(species);
                if(breedList != null)
                {
                    ResourceKey gridItemLayoutKey = ResourceKey.CreateUILayoutKey(mBreedsGrid.DefaultLayout, 0);
                    ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
                    uint breedGroupId = ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5);

                    foreach(CASController.BreedOutfit outfitData in breedList)
                    {
                        Window gridItem = UIManager.LoadLayout(gridItemLayoutKey).GetWindowByExportID(1) as Window;
                        if(gridItem != null)
                        {
                            // Builds the breed's outfit key in the EP5 resource group, and the
                            // outfit becomes both the thumbnail source and the grid item's tag.
                            ResourceKey outfitKey = ResourceKey.CreateOutfitKey(outfitData.BreedOutfitName, breedGroupId);
                            SimOutfit outfit = new SimOutfit(outfitKey);

                            Window imageWindow = gridItem.GetChildByID((uint)ControlIDs.GridItemThumbnail, true) as Window;
                            if(imageWindow != null)
                            {
                                ImageDrawable imageDrawable = imageWindow.Drawable as ImageDrawable;
                                if(imageDrawable != null)
                                {
                                    ThumbnailKey snapShotKey = new ThumbnailKey(
                                        outfit,
                                        -4,
                                        ThumbnailSize.ExtraLarge,
                                        ThumbnailCamera.Body,
                                        ((uint)species | 0x20u)
                                    );
                                    // Fetches the thumbnail image from UIManager and invalidates
                                    // the item so it redraws with the new image.
                                    imageDrawable.Image = UIManager.GetThumbnailImage(snapShotKey);
                                    gridItem.Invalidate();
                                }
                            }

                            gridItem.TooltipText = localizationModel.LocalizeString(outfitData.BreedLocKey, new object[0]);
                            // The SimOutfit tag is what OnBreedsGridSelect reads back when the
                            // item is clicked.
                            mBreedsGrid.AddItem(new ItemGridCellItem(gridItem, outfit));
                        }
                    }
                }
            }
        }


        #region Event Handlers
        /// <summary>
        /// Always moves to the Create-a-Pet summary with no clothing state.
        /// </summary>
        void OnDoneButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            CASTopState topState = (CASTopState)CASTopState.CreateAPet;

            CASController.Singleton.SetCurrentState(
                new CASState(
                    topState,
                    CASMidState.Summary,
                    CASPhysicalState.None,
                    CASClothingState.None
                    )
                );

            eventArgs.Handled = true;
        }

        /// <summary>
        /// Only refills the grid for the chosen dog size. The model's species changes later, when a
        /// breed is picked.
        /// </summary>
        void OnDogTypeButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (sender.ID == (uint)ControlIDs.LittleDogButton)
            {
                PopulateBreedsGrid(CASAgeGenderFlags.LittleDog);
            }
            else if (sender.ID == (uint)ControlIDs.BigDogButton)
            {
                PopulateBreedsGrid(CASAgeGenderFlags.Dog);
            }

            eventArgs.Handled = true;
        }

        /// <summary>
        /// If the filter differs from the model's species (for example, the model is Dog and the
        /// little-dog grid is showing), it blocks input and requests both species and breed.
        /// OnSimSpeciesChanged lifts the block. Otherwise only the breed is requested. The preview
        /// handler is then attached, and it removes itself after it runs.
        /// </summary>
        protected void OnBreedsGridSelect(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            ICASModel casModel = Responder.Instance.CASModel;
            SimOutfit selectedBreedOutfit = itemClicked.mTag as SimOutfit;
            if(selectedBreedOutfit != null)
            {
                if (mCurrentSpeciesFilter != casModel.Species)
                {
                    CASPuck.ShowInputBlocker();

                    casModel.RequestSpeciesAndBreed(mCurrentSpeciesFilter, selectedBreedOutfit);
                }
                else
                {
                    casModel.RequestSetBreed(selectedBreedOutfit);
                }
            }

            Sims3.SimIFace.Audio.StartSound("ui_tertiary_button");
            Responder.Instance.CASModel.OnSimPreviewLoadFinished += OnSimPreviewLoadFinished;
        }

        /// <summary>
        /// Refreshes the camera and the sim's posture for the new species, then lets the input
        /// blocker from OnBreedsGridSelect go once it is ready.
        /// </summary>
        void OnSimSpeciesChanged(CASAgeGenderFlags species)
        {
            CASController.Singleton.RefreshCam(true);
            CASController.Singleton.UpdateSimPostureAndPosition(false);

            CASPuck.HideInputBlockerWhenReady();
        }

        /// <summary>
        /// Updates the puck thumbnail and plays the advanced-mode animation, then unsubscribes so
        /// that it runs once per breed pick.
        /// </summary>
        void OnSimPreviewLoadFinished()
        {
            CASPuck.Instance.OnDynamicUpdateCurrentSimThumbnail();
            ICASModel model = Responder.Instance.CASModel;
            model.TriggerAdvancedModeAnimation();
            model.OnSimPreviewLoadFinished -= OnSimPreviewLoadFinished;
        }

        /// <summary>
        /// After an undo or redo, the grid's selection is cleared.
        /// </summary>
        void OnUndoRedo()
        {
            mBreedsGrid.SelectedItem = -1;
        }

        /// <summary>
        /// Runs when a fade ends. If the window is hidden, a close is finishing: it drops the undo
        /// and redo hooks, reports mTargetState, deactivates the controller and queues Unload as a
        /// one-shot simulator task. If the window is shown, it puts back the normal fade duration.
        /// </summary>
        void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            if (!Visible)
            {
                Responder.Instance.CASModel.UndoSelected -= OnUndoRedo;
                Responder.Instance.CASModel.RedoSelected -= OnUndoRedo;

                if (this.UINodeShutdown != null)
                {
                    UINodeShutdown(mTargetState);
                }
                CASController.Singleton.Activate(false);

                Simulator.AddObject(new OneShotFunctionTask(Unload));
            }
            else
            {
                mFadeEffect.Duration = mFadeTime;
            }

            args.Handled = true;
        }
         #endregion

        /// <summary>
        /// Sets the fade duration on every call, to zero for a fast transition or to the recorded
        /// duration otherwise, then shows the window and plays the open sound.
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
            Sims3.SimIFace.Audio.StartSound("ui_hardwindow_open");
        }

        public event UINodeShutdownCallback UINodeShutdown;

        /// <summary>
        /// In the Breed mid state it removes and then re-adds the undo and redo handlers, so
        /// repeated calls leave a single subscription. It then takes over as the controller's
        /// current node with the full-body camera.
        /// </summary>
        public void SetState(CASState state)
        {
            CASMidState sectionState = state.mMidState;
            if (sectionState == CASMidState.Breed)
            {
                Responder.Instance.CASModel.UndoSelected -= OnUndoRedo;
                Responder.Instance.CASModel.RedoSelected -= OnUndoRedo;

                Responder.Instance.CASModel.UndoSelected += OnUndoRedo;
                Responder.Instance.CASModel.RedoSelected += OnUndoRedo;

                CASController.Singleton.mCurrUINode = this;
                CASController.Singleton.SetFullbodyCam(true);
            }
            else
            {
                // Any other mid state closes the window. With no fade, or with the window already
                // hidden, it shuts down and unloads at once. Otherwise hiding starts the fade, and
                // OnFadeFinished finishes with mTargetState.
                Audio.StartSound("ui_hardwindow_close");
                mTargetState = state;
                if (mFadeEffect == null || !Visible)
                {
                    Responder.Instance.CASModel.UndoSelected -= OnUndoRedo;
                    Responder.Instance.CASModel.RedoSelected -= OnUndoRedo;

                    if (this.UINodeShutdown != null)
                    {
                        UINodeShutdown(state);
                    }
                    CASController.Singleton.Activate(false);
                    Unload();
                }
                else
                {
                    Visible = false;
                }
            }
        }
    }
}
