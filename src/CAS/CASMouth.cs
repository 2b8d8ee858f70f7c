/*
 * Runs the mouth editing panel of the Create-a-Sim face editor. Load builds the layout and sets
 * gSingleton, and Unload clears both. Init finds the child controls, fills the slider and preset
 * grids, and hooks up the tab, filter and randomize handlers. SetState makes the panel the current
 * node and listens for undo and redo while in the Mouth state. For any other state it raises
 * UINodeShutdown and unloads, either at once or after a fade-out that OnFadeFinished completes.
 * Activate sets the fade speed before showing the panel.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
    public class CASMouth : CASFacialBlendPanel, ICASUINode
    {
        /// <summary>
        /// Child window IDs looked up with GetChildByID; each Upper, Lower and Misc button has a
        /// matching grid and text label.
        /// </summary>
        private enum ControlIDs : uint
        {
            BasicsTab = 0x05DBB701 /* 98285313 */,
            AdvancedTab = 0x05DBB702 /* 98285314 */,
            BasicsPanel = 0x05DBB710 /* 98285328 */,
            PresetsGrid = 0x05DBB712 /* 98285330 */,
            AdvancedPanel = 0x05DBB720 /* 98285344 */,
            UpperButton = 0x05DBB721 /* 98285345 */,
            LowerButton = 0x05DBB722 /* 98285346 */,
            MiscButton = 0x05DBB723 /* 98285347 */,

            UpperGrid = 0x05DBB731 /* 98285361 */,
            LowerGrid = 0x05DBB741 /* 98285377 */,
            MiscGrid = 0x05DBB751 /* 98285393 */,
            UpperText = 0x05DBB732 /* 98285362 */,
            LowerText = 0x05DBB742 /* 98285378 */,
            MiscText = 0x05DBB752 /* 98285394 */,
        }

        private ItemGrid mPresetsGrid;
        private ItemGrid mMiscGrid;
        private ItemGrid mUpperGrid;
        private ItemGrid mLowerGrid;
        private Text mUpperText;
        private Text mLowerText;
        private Text mMiscText;
        private Window mBasicsPanel;
        private Window mAdvancedPanel;

        /// <summary>
        /// The first FadeEffect found in EffectList, and its original duration, kept so the
        /// duration can be restored after a fast transition sets it to 0.
        /// </summary>
        private FadeEffect mFadeEffect;
        private float mFadeTime = 0;

        /// <summary>
        /// Backing delegate for the public UINodeShutdown event; SetState raises it with the new
        /// state when leaving Mouth.
        /// </summary>
        private event UINodeShutdownCallback UINodeShutdownEvent;

        // Purely static methods and data

        private static Layout sMouthLayout;
        /// <summary>
        /// Set by Load and cleared by Unload, so it is null whenever the layout is not loaded.
        /// </summary>
        internal static CASMouth gSingleton;

        /// <summary>
        /// Loads the layout into the CAS UI category and takes the window exported as 1; the as
        /// cast leaves gSingleton null if that window is not a CASMouth.
        /// </summary>
        internal static void Load()
        {
            ResourceKey lyt = ResourceKey.CreateUILayoutKey("CASMouth", 0);
            sMouthLayout = UIManager.LoadLayoutAndAddToWindow(lyt, UICategory.CAS);
            gSingleton = sMouthLayout.GetWindowByExportID(1) as CASMouth;
        }

        /// <summary>
        /// Clears the singleton before shutting down and disposing the layout; the null checks make
        /// a second call do nothing.
        /// </summary>
        private static void Unload()
        {
            if (gSingleton != null)
            {
                gSingleton = null;
            }
            if (sMouthLayout != null)
            {
                sMouthLayout.Shutdown();
                sMouthLayout.Dispose();
                sMouthLayout = null;
            }
        }

        public CASMouth(uint winHandle)
            : base(winHandle)
        { }

        public override void Init()
        {
            // Stops at the first FadeEffect; if there is none, mFadeEffect stays null and
            // mFadeTime stays 0, so later code skips fades.
            foreach (object obj in EffectList)
            {
                mFadeEffect = obj as FadeEffect;
                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }

            FadeTransitionFinished += OnFadeFinished;

            base.Init();

            //Find controls

            Button tempb = GetChildByID((uint)ControlIDs.UpperButton, true) as Button;
            // All three filter buttons share OnFilterClick, which tells them apart by sender ID.
            tempb.Click += new UIEventHandler<UIButtonClickEventArgs>( OnFilterClick );

            mUpperGrid = GetChildByID((uint)ControlIDs.UpperGrid, true) as ItemGrid;
            // Each grid starts visible only if its button is selected, and each text label follows
            // its grid.
            mUpperGrid.Visible = tempb.Selected;

            mUpperText = GetChildByID((uint) ControlIDs.UpperText, true) as Text;
            mUpperText.Visible = mUpperGrid.Visible;

            tempb = GetChildByID((uint)ControlIDs.LowerButton, true) as Button;
            tempb.Click += new UIEventHandler<UIButtonClickEventArgs>(OnFilterClick);

            mLowerGrid = GetChildByID((uint)ControlIDs.LowerGrid, true) as ItemGrid;
            mLowerGrid.Visible = tempb.Selected;

            mLowerText = GetChildByID((uint)ControlIDs.LowerText, true) as Text;
            mLowerText.Visible = mLowerGrid.Visible;

            tempb = GetChildByID((uint)ControlIDs.MiscButton, true) as Button;
            tempb.Click += new UIEventHandler<UIButtonClickEventArgs>(OnFilterClick);

            mMiscGrid = GetChildByID((uint)ControlIDs.MiscGrid, true) as ItemGrid;
            mMiscGrid.Visible = tempb.Selected;

            mMiscText = GetChildByID((uint)ControlIDs.MiscText, true) as Text;
            mMiscText.Visible = mMiscGrid.Visible;

            Button tabb = GetChildByID((uint)ControlIDs.BasicsTab, true) as Button;
            tabb.Click += new UIEventHandler<UIButtonClickEventArgs>(OnButtonTabClick);

            tabb = GetChildByID((uint)ControlIDs.AdvancedTab, true) as Button;
            tabb.Click += new UIEventHandler<UIButtonClickEventArgs>(OnButtonTabClick);

            mBasicsPanel = GetChildByID((uint)ControlIDs.BasicsPanel, true) as Window;
            mAdvancedPanel = GetChildByID((uint)ControlIDs.AdvancedPanel, true) as Window;

            mPresetsGrid = GetChildByID((uint)ControlIDs.PresetsGrid, true) as ItemGrid;
            mPresetsGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnPresetsGridSelect);
            mPresetsGrid.ForceCellTooltips = CASController.Singleton.DebugTooltips;

            // Fill grids
            PopulateSliderGrid(mMiscGrid, FacialBlendRegions.Mouth, FacialBlendCategories.Physique);
            // The Misc grid is filled twice, with Physique sliders and then Teeth sliders, so it
            // holds both categories.
            PopulateSliderGrid(mMiscGrid, FacialBlendRegions.Mouth, FacialBlendCategories.Teeth);
            PopulateSliderGrid(mUpperGrid, FacialBlendRegions.Mouth, FacialBlendCategories.Lips_Upper);
            PopulateSliderGrid(mLowerGrid, FacialBlendRegions.Mouth, FacialBlendCategories.Lips_Lower);
            PopulatePresetsGrid(mPresetsGrid, FacialBlend.PresetFacialRegions.Mouth);
            // -1 leaves no preset highlighted when the panel opens.
            mPresetsGrid.SelectedItem = -1;
            CASFacialDetails.gSingleton.SetLongPanel(false);
            // The short panel height follows whether the Advanced panel is showing, the same rule
            // OnButtonTabClick applies.
            CASFacialDetails.gSingleton.SetShortPanelHeight(mAdvancedPanel.Visible);

            // Dispose removes this handler, so the model stops calling into the panel once it is
            // disposed.
            Responder.Instance.CASModel.OnSimFaceRandomized += OnSimFaceRandomized;
        }

        public override void Dispose()
        {
            Responder.Instance.CASModel.OnSimFaceRandomized -= OnSimFaceRandomized;

            base.Dispose();
        }

        /// <summary>
        /// Randomizing, undo and redo all change the face without going through the presets, so
        /// each one clears the preset highlight.
        /// </summary>
        private void OnSimFaceRandomized()
        {
            mPresetsGrid.SelectedItem = -1;
        }

        private void OnButtonTabClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            // Only the panel matching the clicked tab is shown; a sender with neither ID would
            // hide both.
            mBasicsPanel.Visible = sender.ID == (uint)ControlIDs.BasicsTab;
            mAdvancedPanel.Visible = sender.ID == (uint)ControlIDs.AdvancedTab;
            CASFacialDetails.gSingleton.SetShortPanelHeight(mAdvancedPanel.Visible);
        }

        private void OnFilterClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Shows only the grid for the clicked button, and the labels follow. For example,
            // clicking LowerButton shows the lower grid and text and hides the upper and misc
            // ones.
            mUpperGrid.Visible = (sender.ID == (uint)ControlIDs.UpperButton);

            mLowerGrid.Visible = (sender.ID == (uint)ControlIDs.LowerButton);
            
            mMiscGrid.Visible = (sender.ID == (uint)ControlIDs.MiscButton);

            mUpperText.Visible = mUpperGrid.Visible;
            mLowerText.Visible = mLowerGrid.Visible;
            mMiscText.Visible = mMiscGrid.Visible;
        }

        private void OnTabSelect(TabControl oldTab, TabControl newTab)
        {
            // Reloads the slider positions from the current face data.
            UpdateSlidersFromData();
        }

        private void OnUndo()
        {
            mPresetsGrid.SelectedItem = -1;
        }

        private void OnRedo()
        {
            mPresetsGrid.SelectedItem = -1;
        }

        /// <summary>
        /// Runs when a fade ends. If the panel faded out, Unload is queued as a simulator task
        /// rather than run inside this handler. If it faded in, the duration that Activate may have
        /// zeroed is restored and the randomize face button is shown again.
        /// </summary>
        private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            if (!Visible)
            {
                //destroy the layout once the fade out is complete.
                Simulator.AddObject(new OneShotFunctionTask(Unload));
            }
            else
            {
                mFadeEffect.Duration = mFadeTime;

                // restore randomize button
                if (CASCharacterSheet.gSingleton != null)
                {
                    Button rb = CASCharacterSheet.gSingleton.RandomizeFaceButton;
                    if (rb != null)
                    {
                        rb.Visible = true;
                    }
                }
            }
        }

        public void SetState(CASState state)
        {
            switch(state.mPhysicalState)
            {
                case CASPhysicalState.Mouth:
                {
                    
                    // Makes this panel the node that CASController treats as current.
                    CASController.Singleton.mCurrUINode = this;
                    
                    // Removing the handlers before adding them keeps them attached only once when
                    // SetState(Mouth) is called repeatedly.
                    Responder.Instance.CASModel.UndoSelected -= OnUndo;
                    Responder.Instance.CASModel.RedoSelected -= OnRedo;

                    Responder.Instance.CASModel.UndoSelected += OnUndo;
                    Responder.Instance.CASModel.RedoSelected += OnRedo;

                    break;
                }
                default:
                {
                    // Leaving Mouth detaches undo and redo, then tells shutdown listeners which
                    // state comes next.
                    Responder.Instance.CASModel.UndoSelected -= OnUndo;
                    Responder.Instance.CASModel.RedoSelected -= OnRedo;

                    if (UINodeShutdownEvent != null)
                    {
                        UINodeShutdownEvent(state);
                    }

                    // Outside of the scope of the 3 Face panes, so destroy
                    bool destroy = true;
                    // destroy stays true unless the new state is one of the seven listed face and
                    // detail states.
                    switch (state.mPhysicalState)
                    {
                        case CASPhysicalState.HeadAndEars:
                        case CASPhysicalState.Eyes:
                        case CASPhysicalState.Mouth:
                        case CASPhysicalState.Nose:
                        case CASPhysicalState.Jaw:
                        case CASPhysicalState.Moles:
                        case CASPhysicalState.Makeup:
                        {
                            destroy = false;
                            break;
                        }
                    }
                    // Unloads at once if there is no fade effect, if the new state is in the list
                    // above, or if the panel is already hidden. For example, moving to Eyes
                    // unloads immediately, while moving to a state outside the list with a
                    // visible, fading panel only hides it, and OnFadeFinished unloads it later.
                    if (mFadeEffect == null || destroy == false || Visible == false)
                    {
                        Unload();
                    }
                    else
                    {
                        //then dispose once fade transition is complete.
                        Visible = false;
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// A fast transition sets the fade duration to 0 so the panel shows at once; otherwise the
        /// saved mFadeTime is used. Without a fade effect it just becomes visible.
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

        public event UINodeShutdownCallback UINodeShutdown
        {
            add { UINodeShutdownEvent += value; }
            remove { UINodeShutdownEvent -= value; }
        }
    }
}
