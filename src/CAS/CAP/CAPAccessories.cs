/*
 * Shows the pet accessory picker in Create-a-Sim and keeps its outfit tabs, the model's outfit
 * category and the controller's clothing state in step. Load builds the layout and sets
 * gSingleton. Init records the fade effect, wires the Done and tab buttons, and subscribes to the
 * model's outfit-category event. SetState routes by clothing state: None closes the window,
 * Summary chooses a camera and turns the current category into a clothing state, and any other
 * state is passed to the clothing category node. Tab clicks change the model's category and call
 * SetState, while the category event updates the controller and the tab selection.
 */
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Store;


namespace Sims3.UI.CAS.CAP
{
    public class CAPAccessories : Window, ICASUINode
    {

        /// <summary>
        /// Init makes this visible only for horses, and UpdateState does nothing while it is
        /// hidden.
        /// </summary>
        Window mOutfitTabsWindow;
        Button mEverydayButton;
        Button mBridleButton;
        /// <summary>
        /// Init fetches the racing and jumping buttons only for a horse in Tack mode, so in every
        /// other case they stay null and UpdateState has to check them.
        /// </summary>
        Button mRacingButton;
        Button mJumpingButton;

        /// <summary>
        /// Activate forwards to this node. SetState clears it, and only SetState's default branch
        /// sets it again, to the clothing category singleton.
        /// </summary>
        ICASUINode mActiveNode;

        FadeEffect mFadeEffect = null;
        /// <summary>
        /// Holds the fade's duration from the layout. Activate sets the duration to zero for a fast
        /// transition, and OnFadeFinished puts this value back once the window is shown.
        /// </summary>
        float mFadeTime;
        /// <summary>
        /// Set when a close starts with a fade running, and passed to UINodeShutdown only after the
        /// fade-out finishes.
        /// </summary>
        CASState mTargetState;
        /// <summary>
        /// Read once in Init from the controller's current state and reused as the top state of
        /// every CASState built here.
        /// </summary>
        CASTopState mTopState;

        static Layout sCAPAccessoriesLayout;

        internal static CAPAccessories gSingleton = null;

        enum ControlIDs : uint
        {
            DoneButton = 0x7CECE601,
            HorseOutfitTabs = 0x7CECE610,
            EverydayButton = 0x7CECE611,
            BridleButton = 0x7CECE612,
            RacingButton = 0x7CECE613,
            JumpingButton = 0x7CECE614,

        }

        #region Layout Initialization
        /// <summary>
        /// Loads the "CAPAccessories" layout into the CAS UI category and takes its window with
        /// export ID 1 as the shared instance. gSingleton ends up null if that window is not a
        /// CAPAccessories.
        /// </summary>
        internal static void Load()
        {
            ResourceKey accessoriesLayoutKey = ResourceKey.CreateUILayoutKey("CAPAccessories", 0);
            sCAPAccessoriesLayout = UIManager.LoadLayoutAndAddToWindow(accessoriesLayoutKey, UICategory.CAS);
            gSingleton = sCAPAccessoriesLayout.GetWindowByExportID(1) as CAPAccessories;
        }
        /// <summary>
        /// Shuts down and disposes the layout, then clears the singleton. A second call skips the
        /// teardown because the layout field is already null.
        /// </summary>
        static void Unload()
        {
            if (sCAPAccessoriesLayout != null)
            {
                sCAPAccessoriesLayout.Shutdown();
                sCAPAccessoriesLayout.Dispose();
                sCAPAccessoriesLayout = null;
            }
            gSingleton = null;
        }
        #endregion

        public CAPAccessories(uint winHandle) : base(winHandle)
        {
        }

        public override void Init()
        {

            #region Base Content Initialization
            // Do all base content related operations here
            // NOT in event handlers for child controls
            // This will prevent needing to keep track of state
            foreach (EffectBase effect in EffectList)
            {
                // Keeps the first FadeEffect in the list. If there is none, mFadeEffect ends up
                // null, and SetState then closes at once without a fade.
                mFadeEffect = effect as FadeEffect;
                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }

            this.FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(OnFadeFinished);

            Button doneButton = GetChildByID((uint)ControlIDs.DoneButton, true) as Button;
            doneButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDoneButtonClick);

            this.mOutfitTabsWindow = GetChildByID((uint)ControlIDs.HorseOutfitTabs, true) as Window;
            ICASModel casModel = Responder.Instance.CASModel;
            // Init subscribes here, and both Dispose and SetState's None branch unsubscribe.
            casModel.OnSimOutfitCategoryChanged += OnSimOutfitCategoryChanged;
            // Only horses get outfit tabs, and Everyday and Bridle are always wired for them.
            if(casModel.Species == CASAgeGenderFlags.Horse)
            {
                mOutfitTabsWindow.Visible = true;

                this.mEverydayButton = mOutfitTabsWindow.GetChildByID((uint)ControlIDs.EverydayButton, true) as Button;
                this.mBridleButton = mOutfitTabsWindow.GetChildByID((uint)ControlIDs.BridleButton, true) as Button;

                this.mEverydayButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOutfitCategoryButtonClick);
                this.mBridleButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOutfitCategoryButtonClick);

                // Racing and jumping tabs exist only in Tack mode, and each is shown only if the
                // current sim has that outfit.
                if(casModel.CASMode == CASMode.Tack)
                {
                    this.mRacingButton = mOutfitTabsWindow.GetChildByID((uint)ControlIDs.RacingButton, true) as Button;
                    this.mJumpingButton = mOutfitTabsWindow.GetChildByID((uint)ControlIDs.JumpingButton, true) as Button;

                    this.mRacingButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOutfitCategoryButtonClick);
                    this.mJumpingButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOutfitCategoryButtonClick);

                    // Initialize visibility for racing and jumping accessories
                    // Due to a localize controller quirk we need to make racing visible and move jumping there if racing
                    // is invisible but jumping is visible
                    if (casModel.CurrentSimHasRacingOutfit())
                    {
                        mRacingButton.Visible = true;
                    }

                    if (casModel.CurrentSimHasJumpingOutfit())
                    {
                        mJumpingButton.Visible = true;
                    }

                    if(mJumpingButton.Visible && !mRacingButton.Visible)
                    {
                        mJumpingButton.Position = mRacingButton.Position;
                    }
                }
            }

            mTopState = CASController.Singleton.CurrentState.mTopState;
            #endregion
        }

        /// <summary>
        /// Unsubscribes from the model, which outlives this window, before the base disposal.
        /// </summary>
        public override void Dispose()
        {
            Responder.Instance.CASModel.OnSimOutfitCategoryChanged -= OnSimOutfitCategoryChanged;
            base.Dispose();
        }

        #region Event Handling
        /// <summary>
        /// Clears the selection on every tab that exists, then selects the tab that matches the
        /// state. Hidden or null racing and jumping tabs are skipped. A state without a tab, or
        /// Racing when mRacingButton is null, leaves every tab unselected.
        /// </summary>
        private void UpdateState(CASClothingState state)
        {
            if (this.mOutfitTabsWindow.Visible)
            {
                Button stateButton = null;

                mEverydayButton.Selected = false;
                mBridleButton.Selected = false;

                if (mRacingButton != null && mRacingButton.Visible)
                {
                    mRacingButton.Selected = false;
                }

                if (mJumpingButton != null && mJumpingButton.Visible)
                {
                    mJumpingButton.Selected = false;
                }

                switch (state)
                {
                    case CASClothingState.Everyday:
                        stateButton = mEverydayButton;
                        break;
                    case CASClothingState.Bridle:
                        stateButton = mBridleButton;
                        break;
                    case CASClothingState.Racing:
                        stateButton = mRacingButton;
                        break;
                    case CASClothingState.Jumping:
                        stateButton = mJumpingButton;
                        break;
                }

                if (stateButton != null)
                {
                    stateButton.Selected = true;
                }
            }
        }


        void OnDoneButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Returns to the summary for the current CAS mode. Any other mode changes nothing, but
            // the click is still marked handled.
            switch(Responder.Instance.CASModel.CASMode)
            {
                case CASMode.Full:
                    CASController.Singleton.SetCurrentState(CASState.PetSummary);
                    break;
                case CASMode.Tack:
                    CASController.Singleton.SetCurrentState(CASState.TackSummary);
                    break;
                case CASMode.Collar:
                    CASController.Singleton.SetCurrentState(CASState.CollarSummary);
                    break;
            }
            eventArgs.Handled = true;
        }

        /// <summary>
        /// Clicking the tab of the category that is already active returns early without changing
        /// state. Otherwise this sets the model's category and calls SetState with the matching
        /// clothing state, which goes through SetState's default branch. Example: clicking Bridle
        /// while on Everyday sets the category to Bridle, opens the clothing node with the Bridle
        /// state and selects the Bridle tab.
        /// </summary>
        void OnOutfitCategoryButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;

            CASClothingState selectionState = CASClothingState.None;

            switch ((ControlIDs)sender.ID)
            {
                case ControlIDs.EverydayButton:
                    if(Responder.Instance.CASModel.OutfitCategory != OutfitCategories.Everyday)
                    {
                        selectionState = CASClothingState.Everyday;
                        Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Everyday;
                    }
                    else
                    {
                        return;
                    }
                    break;
                case ControlIDs.BridleButton:
                    if(Responder.Instance.CASModel.OutfitCategory != OutfitCategories.Bridle)
                    {
                        selectionState = CASClothingState.Bridle;
                        Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Bridle;
                    }
                    else
                    {
                        return;
                    }
                    break;
                case ControlIDs.RacingButton:
                    if (Responder.Instance.CASModel.OutfitCategory != OutfitCategories.Racing)
                    {
                        selectionState = CASClothingState.Racing;
                        Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Racing;
                    }
                    else
                    {
                        return;
                    }
                    break;
                case ControlIDs.JumpingButton:
                    if (Responder.Instance.CASModel.OutfitCategory != OutfitCategories.Jumping)
                    {
                        selectionState = CASClothingState.Jumping;
                        Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Jumping;
                    }
                    else
                    {
                        return;
                    }
                    break;
            }
            // Resets the clothing node to its Tops subcategory before it receives the new state.
            CASClothingCategory.CurrentTypeCategory = CASClothingCategory.Category.Tops;
            SetState(new CASState(mTopState, CASMidState.Clothing, CASPhysicalState.None, selectionState));
        }

        /// <summary>
        /// Runs when a fade-in or fade-out ends. A hidden window means a close is finishing: it
        /// reports mTargetState, deactivates the controller and queues Unload as a one-shot
        /// simulator task, so the layout is torn down after this handler returns.
        /// </summary>
        void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            if (!Visible)
            {
                if (UINodeShutdown != null)
                {
                    UINodeShutdown(mTargetState);
                }
                
                CASController.Singleton.Activate(false);

                Simulator.AddObject(new OneShotFunctionTask(Unload));
			}
            else
            {
                // Puts back the normal duration after a zero-length fade-in from Activate.
                mFadeEffect.Duration = mFadeTime;
            }

            args.Handled = true;
        }

        /// <summary>
        /// Turns the new category into a clothing state, with any unlisted category giving None. It
        /// refreshes the puck thumbnail, sends the state through the controller, reactivates it and
        /// then syncs the tab selection.
        /// </summary>
        void OnSimOutfitCategoryChanged(OutfitCategories outfitCategory)
        {
            CASClothingState state = CASClothingState.None;

            switch(outfitCategory)
            {
                case OutfitCategories.Everyday:
                    state = CASClothingState.Everyday;
                    break;
                case OutfitCategories.Bridle:
                    state = CASClothingState.Bridle;
                    break;
                case OutfitCategories.Racing:
                    state = CASClothingState.Racing;
                    break;
                case OutfitCategories.Jumping:
                    state = CASClothingState.Jumping;
                    break;
            }

            CASPuck.Instance.OnDynamicUpdateCurrentSimThumbnail();

            CASController.Singleton.SetCurrentState(
                new CASState(mTopState, CASMidState.Clothing, CASPhysicalState.None, state));
            CASController.Singleton.Activate(true);
            UpdateState(state);
        }
        #endregion

        public event UINodeShutdownCallback UINodeShutdown;

        public void SetState(CASState state)
        {
            // Cleared first so that Activate forwards to a child only when the default branch
            // below sets one.
            mActiveNode = null;
            switch (state.mClothingState)
            {
                // None closes the window. Unsubscribing here keeps category changes from resetting
                // the controller state while the fade-out runs.
                case CASClothingState.None:
                    Audio.StartSound("ui_hardwindow_close");

                    Responder.Instance.CASModel.OnSimOutfitCategoryChanged -= OnSimOutfitCategoryChanged;

                    mTargetState = state;
                    // With no fade effect, or with the window already hidden, shutdown and Unload
                    // happen at once. Otherwise hiding starts the fade, and OnFadeFinished
                    // finishes the work with mTargetState.
                    if (mFadeEffect == null || !Visible)
                    {
                        if (UINodeShutdown != null)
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
                    break;
                case CASClothingState.Summary:
                    CASController.Singleton.mCurrUINode = this;

                    // True only for horses, which get the full-body camera. Other species get the
                    // collar camera.
                    bool hideClothingForArms = (Responder.Instance.CASModel.Species == CASAgeGenderFlags.Horse);
                    if (hideClothingForArms)
                    {
                        CASController.Singleton.SetFullbodyCam(true);
                    }
                    else
                    {
                        CASController.Singleton.SetCollarCam(true);
                    }

                    // Determine state to set accessories picker to based on current category
                    CASClothingState updatedState = CASClothingState.None;

                    // For species other than horses, Bridle, Racing and Jumping are forced back to
                    // Everyday in both the state and the model. Example: a dog whose category is
                    // Racing ends with updatedState Everyday and model category Everyday. Any
                    // other category leaves updatedState as None.
                    OutfitCategories currentCategory = Responder.Instance.CASModel.OutfitCategory;
                    switch(currentCategory)
                    {
                        case OutfitCategories.Everyday:
                            updatedState = CASClothingState.Everyday;
                            break;
                        case OutfitCategories.Bridle:
                            if (hideClothingForArms)
                            {
                                updatedState = CASClothingState.Bridle;
                            }
                            else
                            {
                                updatedState = CASClothingState.Everyday;
                                Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Everyday;
                            }
                            break;
                        case OutfitCategories.Racing:
                            if (hideClothingForArms)
                            {
                                updatedState = CASClothingState.Racing;
                            }
                            else
                            {
                                updatedState = CASClothingState.Everyday;
                                Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Everyday;
                            }
                            break;
                        case OutfitCategories.Jumping:
                            if (hideClothingForArms)
                            {
                                updatedState = CASClothingState.Jumping;
                            }
                            else
                            {
                                updatedState = CASClothingState.Everyday;
                                Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Everyday;
                            }
                            break;
                    }

                    // The result goes to the controller rather than to this SetState.
                    CASController.Singleton.SetCurrentState(new CASState(mTopState, CASMidState.Clothing, CASPhysicalState.None, updatedState));
                    break;
                // Loads the clothing category node the first time only. It subscribes SetState to
                // the node's shutdown so the state the node closes with comes back here, and marks
                // the node to use EP5 base content.
                default:
                    if (CASClothingCategory.gSingleton == null)
                    {
                        CASClothingCategory.Load();
                        CASClothingCategory.gSingleton.UINodeShutdown += SetState;
                        CASClothingCategory.gSingleton.UseEp5AsBaseContent = true;
                    }

                    mActiveNode = CASClothingCategory.gSingleton;
                    UpdateState(state.mClothingState);
                    CASClothingCategory.gSingleton.SetState(state);
                    break;
            }
        }
        /// <summary>
        /// Shows the window if it is hidden, with a zero-length fade when fastTransition is set and
        /// a fade exists. It then forwards to the active child. The open sound plays on every call,
        /// even when the window was already visible.
        /// </summary>
        public void Activate(bool fastTransition)
        {
            if (!Visible)
            {
                if (fastTransition && mFadeEffect != null)
                {
                    mFadeEffect.Duration = 0;
                }

                Visible = true;
            }

            if (mActiveNode != null)
            {
                mActiveNode.Activate(fastTransition);
            }

            Audio.StartSound("ui_hardwindow_open");

        }
    }
}
