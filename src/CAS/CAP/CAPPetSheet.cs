/*
 * Runs the pet-creation sheet: it loads its layout as one static instance, wires the navigation,
 * randomize and design-mode buttons, and routes CAS state changes to child sheets. Init must run
 * first, because it pads mButtons to six slots, registers the dog, cat and horse button panels,
 * and lets UpdateSpeciesPanel fill slots 1, 2, 4 and 5 from the panel that matches the current
 * species, while slot 3 holds the shared character button. SetState is the hub: exits to another
 * top state notify UINodeShutdown subscribers and unload, while mid states load a child sheet on
 * demand, subscribe this.SetState to its shutdown event and forward the state. SetStateFromID and
 * SetButtonsAndState translate between button IDs or slots and CASState values.
 */
namespace Sims3.UI.CAS.CAP
{
    public class CAPPetSheet : CASSheetWindow, ICASUINode
    {
        #region Attributes
        /// <summary>
        /// Layout that holds the sheet; Load sets it, and Unload shuts it down, disposes it and
        /// clears it.
        /// </summary>
        private static Layout sPetSheetLayout;
        /// <summary>
        /// The live sheet, taken from export ID 1 of the layout; it is null between Unload and the
        /// next Load, or if that window is not a CAPPetSheet.
        /// </summary>
        internal static CAPPetSheet gSingleton;
        /// <summary>
        /// Backing delegate for the UINodeShutdown event; SetState invokes it with the new state
        /// just before it unloads on each exit path.
        /// </summary>
        private UINodeShutdownCallback fx;
        /// <summary>
        /// Maps Dog, Cat and Horse to their button panels, filled in Init; LittleDog has no entry
        /// and reuses the Dog panel in UpdateSpeciesPanel, and a second Add of the same key would
        /// throw.
        /// </summary>
        private System.Collections.Generic.Dictionary<Sims3.SimIFace.CAS.CASAgeGenderFlags, WindowBase> mSpeciesButtonPanels = new System.Collections.Generic.Dictionary<Sims3.SimIFace.CAS.CASAgeGenderFlags, WindowBase>();
        #endregion

        #region Properties
        /// <summary>
        /// ButtonStart and ButtonEnd both return BasicsButton, giving a range of a single ID, while
        /// the caption range spans BasicsText to AccessoriesText.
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
                return (uint)ControlIDs.BasicsButton;
            }
        }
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
                return (uint)ControlIDs.AccessoriesText;
            }
        }
        /// <summary>
        /// BasicsFButton, which SetStateFromID treats the same as BasicsButton.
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
            get
            {
                return CASTopState.CreateAPet;
            }
        }
        /// <summary>
        /// Looked up on every access by a recursive child search; the result is null if the child
        /// is missing or is not a Button.
        /// </summary>
        public Button RandomizeShapeButton
        {
            get
            {
                return GetChildByID((uint)ControlIDs.RandomizeShapeButton, true) as Button;
            }
        }
        public Button RandomizeCoatButton
        {
            get
            {
                return GetChildByID((uint)ControlIDs.RandomizeCoatButton, true) as Button;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Unload is static, so this releases the shared layout and clears gSingleton rather than
        /// touching only this instance.
        /// </summary>
        protected override void InternalUnload()
        {
            Unload();
        }

        /// <summary>
        /// Maps a clicked navigation button ID to a CreateAPet state and hands it to the
        /// controller; randomize, design and unknown IDs land in the empty default branch and
        /// change nothing. Example: CoatButton gives mid state Coat with physical state CCMSummary,
        /// and FaceButton gives FacialDetails with FacialDetailsSummary.
        /// </summary>
        protected override void SetStateFromID(uint id)
        {
            switch (((ControlIDs)(id)))
            {
                case ControlIDs.RandomizeButton:
                case ControlIDs.TempDesignButton:
                case ControlIDs.RandomizeShapeButton:
                case ControlIDs.RandomizeCoatButton:
                default:
                    break;
                case ControlIDs.BasicsButton:
                case ControlIDs.BasicsFButton:
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateAPet, CASMidState.Basics, CASPhysicalState.None, CASClothingState.None));
                    break;
                case ControlIDs.BreedButton:
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateAPet, CASMidState.Breed, CASPhysicalState.None, CASClothingState.None));
                    break;
                case ControlIDs.CoatButton:
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateAPet, CASMidState.Coat, CASPhysicalState.CCMSummary, CASClothingState.None));
                    break;
                case ControlIDs.FaceButton:
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateAPet, CASMidState.FacialDetails, CASPhysicalState.FacialDetailsSummary, CASClothingState.None));
                    break;
                case ControlIDs.CharacterButton:
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateAPet, CASMidState.Character, CASPhysicalState.None, CASClothingState.None));
                    break;
                case ControlIDs.AccessoriesButton:
                    CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateAPet, CASMidState.Clothing, CASPhysicalState.None, CASClothingState.Summary));
                    break;
            }
        }

        /// <summary>
        /// Loads the sheet's UI layout under the CAS category and takes the window exported as ID 1
        /// as gSingleton, so this must run before gSingleton is used.
        /// </summary>
        internal static void Load()
        {
            Sims3.SimIFace.ResourceKey key = Sims3.SimIFace.ResourceKey.CreateUILayoutKey("CAPPetSheet", 0);
            sPetSheetLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.CAS);
            gSingleton = sPetSheetLayout.GetWindowByExportID(1) as CAPPetSheet;
        }

        /// <summary>
        /// Clears gSingleton first, then shuts down and disposes the layout; the null check makes a
        /// second call do nothing.
        /// </summary>
        private static void Unload()
        {
            gSingleton = null;
            if ((sPetSheetLayout != null))
            {
                sPetSheetLayout.Shutdown();
                sPetSheetLayout.Dispose();
                sPetSheetLayout = null;
            }
        }

        public CAPPetSheet(uint winHandle) : 
                base(winHandle)
        {
        }

        public override void Init()
        {
            base.Init();
            const int COUNT_FIRST_MENU_BUTTONS = 5;
            // Pads mButtons to at least six entries so indexes 0 to 5 can be assigned directly;
            // for example, a count of 1 grows to 6 with five nulls.
            while ((mButtons.Count <= COUNT_FIRST_MENU_BUTTONS))
            {
                mButtons.Add(null);
            }
            // The character button sits outside the species panels, so one button serves every
            // species at slot 3.
            Button bas = GetChildByID((uint)ControlIDs.CharacterButton, true) as Button;
            InitButton(bas);
            mButtons[3] = bas;
            WindowBase winBase = GetChildByID((uint)ControlIDs.DogPanel, true);
            mSpeciesButtonPanels.Add(Sims3.SimIFace.CAS.CASAgeGenderFlags.Dog, winBase);
            winBase = GetChildByID((uint)ControlIDs.CatPanel, true);
            mSpeciesButtonPanels.Add(Sims3.SimIFace.CAS.CASAgeGenderFlags.Cat, winBase);
            winBase = GetChildByID((uint)ControlIDs.HorsePanel, true);
            mSpeciesButtonPanels.Add(Sims3.SimIFace.CAS.CASAgeGenderFlags.Horse, winBase);
            // Each species panel has its own breed, coat, face and accessories buttons, so all
            // four are initialised in every panel even though only one panel shows at a time.
            foreach (System.Collections.Generic.KeyValuePair<Sims3.SimIFace.CAS.CASAgeGenderFlags, WindowBase> kvp in mSpeciesButtonPanels)
            {
                winBase = kvp.Value;
                bas = winBase.GetChildByID((uint)ControlIDs.BreedButton, true) as Button;
                InitButton(bas);
                bas = winBase.GetChildByID((uint)ControlIDs.CoatButton, true) as Button;
                InitButton(bas);
                bas = winBase.GetChildByID((uint)ControlIDs.FaceButton, true) as Button;
                InitButton(bas);
                bas = winBase.GetChildByID((uint)ControlIDs.AccessoriesButton, true) as Button;
                InitButton(bas);
            }
            // Must come after the panels are registered, because it picks the visible panel and
            // copies its buttons into mButtons.
            UpdateSpeciesPanel();
            Button rButton = GetChildByID((uint)ControlIDs.RandomizeButton, true) as Button;
            // All three randomize buttons share OnRandomizeButtonEffectFinished, which does
            // nothing but mark their effect events handled.
            rButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnRandomizeSimClick);
            rButton.EffectFinished += new UIEventHandler<UIHandledEventArgs>(this.OnRandomizeButtonEffectFinished);
            Button rShapeButton = GetChildByID((uint)ControlIDs.RandomizeShapeButton, true) as Button;
            rShapeButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnRandomizeShapeButtonClick);
            rShapeButton.EffectFinished += new UIEventHandler<UIHandledEventArgs>(this.OnRandomizeButtonEffectFinished);
            Button rCoatButton = GetChildByID((uint)ControlIDs.RandomizeCoatButton, true) as Button;
            rCoatButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnRandomizeCoatButtonClick);
            rCoatButton.EffectFinished += new UIEventHandler<UIHandledEventArgs>(this.OnRandomizeButtonEffectFinished);
            Button designModeB = GetChildByID((uint)ControlIDs.TempDesignButton, true) as Button;
            designModeB.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDesignModeClick);
        }

        /// <summary>
        /// Asks the CAS model for a new random pet shape; no input blocker is shown here.
        /// </summary>
        private void OnRandomizeShapeButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Responder.Instance.CASModel.RequestRandomizePetShape();
        }

        /// <summary>
        /// Asks the CAS model for a new random pet coat; no input blocker is shown here.
        /// </summary>
        private void OnRandomizeCoatButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Responder.Instance.CASModel.RequestRandomizePetCoat();
        }

        /// <summary>
        /// Unlike the shape and coat randomizers, a full randomize also shows the CASPuck input
        /// blocker.
        /// </summary>
        private void OnRandomizeSimClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Responder.Instance.CASModel.RequestRandomizePet();
            CASPuck.ShowInputBlocker();
        }

        private void OnRandomizeButtonEffectFinished(WindowBase sender, UIHandledEventArgs args)
        {
            args.Handled = true;
        }

        /// <summary>
        /// Works in reverse of SetStateFromID by picking the mButtons slot for the state's mid
        /// state, selecting it and replaying a navigation click on it. The slots are 0 basics, 1
        /// breed, 2 face, 3 character, 4 coat and 5 accessories, and Basics falls back to
        /// mSecondaryButton when slot 0 is hidden. Any other mid state leaves bc null, so nothing
        /// happens.
        /// </summary>
        public void SetButtonsAndState(CASState state)
        {
            Button bc = null;
            switch (state.mMidState)
            {
                case CASMidState.Basics:
                    bc = mButtons[0].Visible ? mButtons[0] : mSecondaryButton;
                    break;
                case CASMidState.Breed:
                    bc = mButtons[1];
                    break;
                case CASMidState.Coat:
                    bc = mButtons[4];
                    break;
                case CASMidState.FacialDetails:
                    bc = mButtons[2];
                    break;
                case CASMidState.Clothing:
                    bc = mButtons[5];
                    break;
                case CASMidState.Character:
                    bc = mButtons[3];
                    break;
            }
            if ((bc != null))
            {
                bc.Selected = true;
                // Reuses the base navigation click handler with an empty event args object, so the
                // selection follows the same path as a real click.
                OnNavigationButtonClick(bc, new UIButtonClickEventArgs());
            }
        }

        /// <summary>
        /// Switches the compositor's design tool on or off from the button's selected state.
        /// Turning it off returns to the screen of the last navigation button by feeding that
        /// button's ID back through SetStateFromID; with no previous button the state is left as it
        /// is.
        /// </summary>
        private void OnDesignModeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            CASCompositorController.Instance.DesignModeToolActive = eventArgs.ButtonSelected;
            if (eventArgs.ButtonSelected)
            {
                Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.ClickingOnTextureCompositor);
                CASController instance = CASController.Singleton;
                // The design tool runs under the CreateAPet top state, in the pet summary.
                instance.SetCurrentState(new CASState(CASTopState.CreateAPet, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None));
                instance.SetFullbodyCam(true);
            }
            else
            {
                if ((mPrevNavigationButton != null))
                {
                    SetStateFromID(mPrevNavigationButton.ID);
                }
            }
        }

        /// <summary>
        /// After the base handler runs, the species panel and randomizer icons are refreshed,
        /// because the newly previewed pet may be a different species.
        /// </summary>
        protected override void OnSimPreviewChange(int index)
        {
            base.OnSimPreviewChange(index);
            UpdateSpeciesPanel();
        }

        /// <summary>
        /// One-shot handler added by Activate: once this sheet's own effect ends while the sheet is
        /// visible, it unsubscribes itself and activates the current child with a normal
        /// transition. Effects from other senders are ignored.
        /// </summary>
        private void OnInTransitionFinished(WindowBase sender, UIHandledEventArgs args)
        {
            if (((sender == this)
                        && Visible))
            {
                // Removing through a new delegate works because delegates compare equal by target
                // and method.
                EffectFinished -= new UIEventHandler<UIHandledEventArgs>(OnInTransitionFinished);
                if ((mActiveChild != null))
                {
                    mActiveChild.Activate(false);
                }
            }
        }

        /// <summary>
        /// Shows only the panel for the current species and points slots 1, 2, 4 and 5 at its
        /// buttons, with LittleDog using the Dog panel. Example: species Cat hides the Dog and
        /// Horse panels and takes the Cat panel's buttons. For Human the slots stay as they are
        /// unless slot 1 is still null, in which case all four are filled by a recursive search of
        /// the whole sheet.
        /// </summary>
        private void UpdateSpeciesPanel()
        {
            Sims3.SimIFace.CAS.CASAgeGenderFlags species = Responder.Instance.CASModel.Species;
            if ((species != Sims3.SimIFace.CAS.CASAgeGenderFlags.Human))
            {
                foreach (System.Collections.Generic.KeyValuePair<Sims3.SimIFace.CAS.CASAgeGenderFlags, WindowBase> kvp in mSpeciesButtonPanels)
                {
                    Sims3.SimIFace.CAS.CASAgeGenderFlags curSpecies = kvp.Key;
                    bool visible = ((curSpecies == species) 
                                || ((species == Sims3.SimIFace.CAS.CASAgeGenderFlags.LittleDog) 
                                && (curSpecies == Sims3.SimIFace.CAS.CASAgeGenderFlags.Dog)));
                    kvp.Value.Visible = visible;
                    if (visible)
                    {
                        WindowBase winBase = kvp.Value;
                        mButtons[1] = winBase.GetChildByID((uint)ControlIDs.BreedButton, true) as Button;
                        mButtons[4] = winBase.GetChildByID((uint)ControlIDs.CoatButton, true) as Button;
                        mButtons[2] = winBase.GetChildByID((uint)ControlIDs.FaceButton, true) as Button;
                        mButtons[5] = winBase.GetChildByID((uint)ControlIDs.AccessoriesButton, true) as Button;
                    }
                }
            }
            else if ((mButtons[1] == null))
            {
                mButtons[1] = GetChildByID((uint)ControlIDs.BreedButton, true) as Button;
                mButtons[4] = GetChildByID((uint)ControlIDs.CoatButton, true) as Button;
                mButtons[2] = GetChildByID((uint)ControlIDs.FaceButton, true) as Button;
                mButtons[5] = GetChildByID((uint)ControlIDs.AccessoriesButton, true) as Button;
            }

            // Each randomizer's drawable is a MultiDrawable whose element 1 is the icon that is
            // swapped for each species; a species not listed in the switch below keeps its current
            // images.
            Button petShapeRandomizer = GetChildByID((uint)ControlIDs.RandomizeShapeButton, true) as Button;
            MultiDrawable parentIcon = petShapeRandomizer.Drawable as MultiDrawable;
            IconDrawable pIcon = parentIcon[1] as IconDrawable;

            Button petCoatRandomizer = GetChildByID((uint)ControlIDs.RandomizeCoatButton, true) as Button;
            parentIcon = petCoatRandomizer.Drawable as MultiDrawable;
            IconDrawable cIcon = parentIcon[1] as IconDrawable;

            Button petRandomizer = GetChildByID((uint)ControlIDs.RandomizeButton, true) as Button;
            parentIcon = petRandomizer.Drawable as MultiDrawable;
            IconDrawable randIcon = parentIcon[1] as IconDrawable;

            switch (species)
            {
                case Sims3.SimIFace.CAS.CASAgeGenderFlags.Dog:
                case Sims3.SimIFace.CAS.CASAgeGenderFlags.LittleDog:
                    pIcon.Image = UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("cas_glb_i_randdogface", 0));
                    cIcon.Image = UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("cas_glb_i_randdogcoat", 0));
                    randIcon.Image = UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("cas_glb_i_randdog", 0));
                    break;
                case Sims3.SimIFace.CAS.CASAgeGenderFlags.Cat:
                    pIcon.Image = UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("cas_glb_i_randcatface", 0));
                    cIcon.Image = UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("cas_glb_i_randcatcoat", 0));
                    randIcon.Image = UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("cas_glb_i_randcat", 0));
                    break;
                case Sims3.SimIFace.CAS.CASAgeGenderFlags.Horse:
                    pIcon.Image = UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("cas_glb_i_randhorseface", 0));
                    cIcon.Image = UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("cas_glb_i_randhorsecoat", 0));
                    randIcon.Image = UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("cas_glb_i_randhorse", 0));
                    break;
            }

            // Invalidate each button so it redraws with its new icon.
            petCoatRandomizer.Invalidate();
            petShapeRandomizer.Invalidate();
            petRandomizer.Invalidate();
        }

        /// <summary>
        /// Reached from the controller and from the shutdown events of child sheets. mActiveChild
        /// is cleared first and set again only when a mid state hands off to a child sheet.
        /// </summary>
        public void SetState(CASState state)
        {
            mActiveChild = null;
            // Exits to the family screen or to load-sim only notify subscribers and unload.
            if ((state.mTopState == CASTopState.FamilyScreen))
            {
                if ((fx != null))
                {
                    fx(state);
                }
                Unload();
            }
            else if ((state.mTopState == CASTopState.Designer))
            {
                // A designer exit restores the sims, puck and selection mode, shows gSingleton
                // only if AutoVisible was set, then resets AutoVisible to true before it unloads.
                Responder.Instance.CASModel.SimsVisible(true);
                CASPuck.Instance.ShowSkewer(false, false);
                if ((fx != null))
                {
                    fx(state);
                }
                CASPuck.gSingleton.Visible = true;
                CASController.Singleton.SimSelectionModeEnabled = true;
                if (CASSheetWindow.AutoVisible)
                {
                    gSingleton.Visible = true;
                }
                CASSheetWindow.AutoVisible = true;
                CASPuck.Instance.ShowSkewer(true, false);
                Unload();
            }
            else if ((state.mTopState == CASTopState.LoadSim))
            {
                if ((fx != null))
                {
                    fx(state);
                }
                Unload();
            }
            else if (((state.mTopState == CASTopState.CreateASim) 
                        || ((state.mTopState == CASTopState.CCMAdvanced)
                        || (state.mTopState == CASTopState.FBDAdvanced))))
            {
                // Only CreateASim clears AutoVisible, so the next return to this sheet or the
                // designer skips one automatic gSingleton.Visible = true.
                if ((state.mTopState == CASTopState.CreateASim))
                {
                    CASSheetWindow.AutoVisible = false;
                }
                Responder.Instance.CASModel.SimsVisible(true);
                if ((fx != null))
                {
                    fx(state);
                }
                // A visible sheet is only hidden and stays loaded; a hidden one is unloaded.
                if (Visible)
                {
                    Visible = false;
                }
                else
                {
                    Unload();
                }
            }
            else
            {
                // Any other top state stays on this sheet: the shared CAS view is restored first,
                // then the mid state picks the child.
                Responder.Instance.CASModel.SimsVisible(true);
                CASPuck.gSingleton.Visible = true;
                CASController.Singleton.SimSelectionModeEnabled = true;
                if (CASSheetWindow.AutoVisible)
                {
                    gSingleton.Visible = true;
                }
                CASSheetWindow.AutoVisible = true;
                CASPuck.Instance.ShowSkewer(true, false);
                switch (state.mMidState)
                {
                    // Mid state None means leaving the sheet, so subscribers are notified and the
                    // sheet unloads.
                    case CASMidState.None:
                        if ((fx != null))
                        {
                            fx(state);
                        }
                        Unload();
                        break;
                    // Summary makes this sheet the controller's current UI node, with no active
                    // button and a full-body camera.
                    case CASMidState.Summary:
                        CASController.Singleton.mCurrUINode = this;
                        CASController.Singleton.SetFullbodyCam(true);
                        ActivateButton(null);
                        UpdateButtonInfo();
                        break;
                    case CASMidState.Basics:
                        ActivateButton(mButtons[0]);
                        // Each child sheet is loaded on first use, and this.SetState is subscribed
                        // to its shutdown event only then, so the child's next state comes back
                        // here once per load.
                        if ((CAPBasics.gSingleton == null))
                        {
                            CAPBasics.Load();
                            CAPBasics.gSingleton.UINodeShutdown += new UINodeShutdownCallback(this.SetState);
                        }
                        mActiveChild = CAPBasics.gSingleton;
                        CAPBasics.gSingleton.SetState(state);
                        break;
                    case CASMidState.Character:
                        ActivateButton(mButtons[3]);
                        if ((CAPCharacter.gSingleton == null))
                        {
                            CAPCharacter.Load();
                            CAPCharacter.gSingleton.UINodeShutdown += new UINodeShutdownCallback(this.SetState);
                        }
                        mActiveChild = CAPCharacter.gSingleton;
                        CAPCharacter.gSingleton.SetState(state);
                        break;
                    case CASMidState.Physical:
                        // Physical shares slot 1 with Breed but loads CASPhysical.
                        ActivateButton(mButtons[1]);
                        if ((CASPhysical.gSingleton == null))
                        {
                            CASPhysical.Load();
                            CASPhysical.gSingleton.UINodeShutdown += new UINodeShutdownCallback(this.SetState);
                        }
                        mActiveChild = CASPhysical.gSingleton;
                        CASPhysical.gSingleton.SetState(state);
                        break;
                    case CASMidState.Coat:
                        ActivateButton(mButtons[4]);
                        if ((CAPCCMBasic.gSingleton == null))
                        {
                            CAPCCMBasic.Load();
                            CAPCCMBasic.gSingleton.UINodeShutdown += new UINodeShutdownCallback(this.SetState);
                        }
                        mActiveChild = CAPCCMBasic.gSingleton;
                        CAPCCMBasic.gSingleton.SetState(state);
                        break;
                    case CASMidState.FacialDetails:
                        ActivateButton(mButtons[2]);
                        if ((CAPFBDBasic.gSingleton == null))
                        {
                            CAPFBDBasic.Load();
                            CAPFBDBasic.gSingleton.UINodeShutdown += new UINodeShutdownCallback(this.SetState);
                        }
                        mActiveChild = CAPFBDBasic.gSingleton;
                        CAPFBDBasic.gSingleton.SetState(state);
                        break;
                    case CASMidState.Breed:
                        ActivateButton(mButtons[1]);
                        if ((CAPBreeds.gSingleton == null))
                        {
                            CAPBreeds.Load();
                            CAPBreeds.gSingleton.UINodeShutdown += new UINodeShutdownCallback(this.SetState);
                        }
                        mActiveChild = CAPBreeds.gSingleton;
                        CAPBreeds.gSingleton.SetState(state);
                        break;
                    // These states change no button, and mActiveChild stays null.
                    case CASMidState.FamilyOptions:
                    case CASMidState.Artist:
                        break;
                    case CASMidState.Clothing:
                    case CASMidState.Likes:
                    case CASMidState.Mirror:
                    case CASMidState.Voice:
                    // Accessory-style states and any mid state not listed fall through to the
                    // accessories child at slot 5.
                    default:
                        ActivateButton(mButtons[5]);
                        if ((CAPAccessories.gSingleton == null))
                        {
                            CAPAccessories.Load();
                            CAPAccessories.gSingleton.UINodeShutdown += new UINodeShutdownCallback(this.SetState);
                        }
                        mActiveChild = CAPAccessories.gSingleton;
                        CAPAccessories.gSingleton.SetState(state);
                        break;
                }
            }
        }

        /// <summary>
        /// Runs the base transition; on a fast transition the child activates at once, otherwise
        /// OnInTransitionFinished activates it when the sheet's effect ends. The sheet is made
        /// visible here only while no CASLoadSim sheet exists.
        /// </summary>
        public void Activate(bool fastTransition)
        {
            DoTransition(fastTransition);
            if ((fastTransition && (mActiveChild != null)))
            {
                mActiveChild.Activate(true);
            }
            if ((CASLoadSim.gSingleton == null) && !Visible)
            {
                Visible = true;
                // Removing before adding keeps OnInTransitionFinished subscribed at most once if
                // Activate runs again before the effect finishes.
                EffectFinished -= new UIEventHandler<UIHandledEventArgs>(OnInTransitionFinished);
                EffectFinished += new UIEventHandler<UIHandledEventArgs>(OnInTransitionFinished);
            }
        }

        /// <summary>
        /// Custom accessors store handlers in fx, and Synchronized locks the instance around each
        /// combine or remove.
        /// </summary>
        public event UINodeShutdownCallback UINodeShutdown
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                fx = (UINodeShutdownCallback)System.Delegate.Combine(fx, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                fx = (UINodeShutdownCallback)System.Delegate.Remove(fx, value);
            }
        }
        #endregion
        /// <summary>
        /// IDs of child windows in the sheet layout, looked up with a recursive GetChildByID; the
        /// per-species buttons reuse the same IDs inside each species panel.
        /// </summary>
        private enum ControlIDs : uint
        {
            BasicsButton = 7827456u,
            BreedButton = 7827457u,
            FaceButton = 7827458u,
            CharacterButton = 7827459u,
            CoatButton = 7827460u,
            AccessoriesButton = 7827461u,
            BasicsFButton = 7827463u,
            BasicsText = 7827472u,
            BreedText = 7827473u,
            FaceText = 7827474u,
            CharacterText = 7827475u,
            CoatText = 7827476u,
            AccessoriesText = 7827477u,
            DogPanel = 7827490u,
            HorsePanel = 7827491u,
            CatPanel = 7827492u,
            RandomizeButton = 7827634u,
            RandomizeShapeButton = 7827636u,
            TempDesignButton = 7827635u,
            RandomizeCoatButton = 7827637u,
        }
    }
}
