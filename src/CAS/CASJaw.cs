/*
 * Drives the jaw page of the facial editor. A loaded layout supplies one instance, kept in
 * gSingleton, whose Init wires buttons, tabs and item grids and fills four slider grids and a
 * presets grid for the jaw region. SetState turns the page on and off. Entering the jaw state
 * makes it the current UI node and subscribes to undo and redo; any other state unsubscribes,
 * raises UINodeShutdown, and then either unloads at once or hides the window so OnFadeFinished can
 * unload after the fade. Activate shows the page, zeroing the fade duration for a fast transition,
 * and OnFadeFinished puts the saved duration back.
 */
using System.Runtime.CompilerServices;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.UI.CAS
{
    public class CASJaw : CASFacialBlendPanel, ICASUINode
    {
        /// <summary>
        /// Set by Load and cleared by Unload, so it is null before the first load and after every
        /// unload.
        /// </summary>
        internal static CASJaw gSingleton;

        private ItemGrid mPresetsGrid;
        private ItemGrid mOptionsGrid;
        private ItemGrid mChinGrid;
        private ItemGrid mCheekGrid;
        private ItemGrid mJawGrid;

        private Window mChinPanel;
        private Window mCheekPanel;
        private Window mJawPanel;

        /// <summary>
        /// The first FadeEffect in the window's effect list, or null if there is none. mFadeTime
        /// keeps its configured duration so that a zero duration set for a fast transition can be
        /// undone.
        /// </summary>
        private FadeEffect mFadeEffect;
        private float mFadeTime;

        /// <summary>
        /// Layout that owns this window; Unload shuts it down and disposes it, which tears the page
        /// down.
        /// </summary>
        private static Layout sJawLayout;

        /// <summary>
        /// Loads the layout into the CAS UI category and takes the window exported as ID 1 as the
        /// singleton; the cast gives null if that window is not a CASJaw.
        /// </summary>
        internal static void Load()
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CASJaw", 0);

            sJawLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);
            gSingleton = sJawLayout.GetWindowByExportID(1) as CASJaw;
        }

        /// <summary>
        /// A second call finds sJawLayout null and only clears the singleton again.
        /// </summary>
        private static void Unload()
        {
            gSingleton = null;

            if (sJawLayout != null)
            {
                sJawLayout.Shutdown();
                sJawLayout.Dispose();
                sJawLayout = null;
            }
        }

        public CASJaw(uint winHandle) : base(winHandle)
        {
        }

        public override void Init()
        {
            // Stops at the first FadeEffect; if the list holds none, mFadeEffect ends null.
            foreach (EffectBase effect in EffectList)
            {
                mFadeEffect = effect as FadeEffect;
                if(mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }

            FadeTransitionFinished += OnFadeFinished;

            base.Init();

            // Add Buttons
            Button saveButton = GetChildByID((uint)ControlIDs.SaveButton, true) as Button;
            saveButton.Click += OnSaveClick;
            Button deleteButton = GetChildByID((uint)ControlIDs.DeleteButton, true) as Button;
            deleteButton.Click += OnDeleteClick;

            Button chinButton = GetChildByID((uint)ControlIDs.ChinButton, true) as Button;
            chinButton.Click += OnChinClick;
            Button cheekButton = GetChildByID((uint)ControlIDs.CheekButton, true) as Button;
            cheekButton.Click += OnCheekClick;
            cheekButton.Selected = true;
            Button jawButton = GetChildByID((uint)ControlIDs.JawButton, true) as Button;
            jawButton.Click += OnJawClick;
            jawButton.Selected = true;

            // The Chin, Cheek and Jaw buttons toggle these panels so that exactly one is visible;
            // their starting visibility comes from the layout.
            mChinPanel = GetChildByID((uint)ControlIDs.ChinPanel, true) as Window;
            mCheekPanel = GetChildByID((uint)ControlIDs.CheekPanel, true) as Window;
            mJawPanel = GetChildByID((uint)ControlIDs.JawPanel, true) as Window;

            TabContainer tabContainer = GetChildByID((uint)ControlIDs.TabContainer, true) as TabContainer;
            tabContainer.TabSelect += OnTabSelect;
            tabContainer.Clip = false;

            // Each tab control is paired explicitly with the panel it shows.
            TabControl tabControl = GetChildByID((uint)ControlIDs.BasicsTab, true) as TabControl;
            SetupTab(tabControl);
            tabControl.Panel = GetChildByID((uint)ControlIDs.BasicsPanel, true) as Window;
            tabControl = GetChildByID((uint)ControlIDs.AdvancedTab, true) as TabControl;
            SetupTab(tabControl);
            tabControl.Panel = GetChildByID((uint)ControlIDs.AdvancedPanel, true) as Window;

            mPresetsGrid = GetChildByID((uint)ControlIDs.PresetsGrid, true) as ItemGrid;
            mPresetsGrid.ItemClicked += OnPresetsGridSelect;
            // The debug tooltip flag is copied once here, so a later change to the controller's
            // setting is not picked up.
            mPresetsGrid.ForceCellTooltips = CASController.Singleton.DebugTooltips;
            mOptionsGrid = GetChildByID((uint)ControlIDs.OptionsGrid, true) as ItemGrid;

            mChinGrid = GetChildByID((uint)ControlIDs.ChinGrid, true) as ItemGrid;
            mCheekGrid = GetChildByID((uint)ControlIDs.CheekGrid, true) as ItemGrid;
            mJawGrid = GetChildByID((uint)ControlIDs.JawGrid, true) as ItemGrid;

            // Each call passes the jaw region with a different category, giving one grid per
            // slider category.
            PopulateSliderGrid(mOptionsGrid, FacialBlendRegions.Jaw, FacialBlendCategories.JawProfile);
            PopulateSliderGrid(mChinGrid, FacialBlendRegions.Jaw, FacialBlendCategories.Chin);
            PopulateSliderGrid(mCheekGrid, FacialBlendRegions.Jaw, FacialBlendCategories.Cheek);
            PopulateSliderGrid(mJawGrid, FacialBlendRegions.Jaw, FacialBlendCategories.JawLine);

            PopulatePresetsGrid(mPresetsGrid, FacialBlend.PresetFacialRegions.Jaw);
            // -1 leaves no preset highlighted after filling, the same value that OnUndo and OnRedo
            // reset to.
            mPresetsGrid.SelectedItem = -1;

            CASFacialDetails.gSingleton.SetHeight(Area.Height);
        }

        /// <summary>
        /// Re-reads slider positions from the current face data on every tab switch.
        /// </summary>
        private void OnTabSelect(TabControl oldTab, TabControl newTab)
        {
            UpdateSlidersFromData();
        }

        /// <summary>
        /// The Chin, Cheek and Jaw handlers each show their own panel and hide the other two.
        /// </summary>
        private void OnChinClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mChinPanel.Visible = true;
            mCheekPanel.Visible = false;
            mJawPanel.Visible = false;
        }

        private void OnCheekClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mChinPanel.Visible = false;
            mCheekPanel.Visible = true;
            mJawPanel.Visible = false;
        }

        private void OnJawClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mChinPanel.Visible = false;
            mCheekPanel.Visible = false;
            mJawPanel.Visible = true;
        }

        private void OnSaveClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
        }

        private void OnDeleteClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
        }

        /// <summary>
        /// Any undo or redo clears the presets highlight. These handlers are subscribed only while
        /// SetState holds the jaw state.
        /// </summary>
        void OnUndo()
        {
            mPresetsGrid.SelectedItem = -1;
        }

        void OnRedo()
        {
            mPresetsGrid.SelectedItem = -1;
        }

        /// <summary>
        /// Runs when a fade ends. After a fade-out (window hidden), Unload is queued as a one-shot
        /// simulator task instead of being called inside this event handler. After a fade-in, the
        /// configured duration is restored in case Activate zeroed it.
        /// </summary>
        void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            if (!Visible)
                Simulator.AddObject(new OneShotFunctionTask(Unload));
            else
                mFadeEffect.Duration = mFadeTime;
        }

        public void SetState(CASState state)
        {
            CASPhysicalState stateToSet = state.mPhysicalState;

            switch (stateToSet)
            {
                case CASPhysicalState.Jaw:
                    {
                        // Marks this page as the active CAS node.
                        CASController.Singleton.mCurrUINode = this;

                        // Removing before adding keeps exactly one subscription even when SetState
                        // runs repeatedly with the jaw state; removing a handler that was never
                        // added does nothing.
                        Responder.Instance.CASModel.UndoSelected -= OnUndo;
                        Responder.Instance.CASModel.RedoSelected -= OnRedo;
                        Responder.Instance.CASModel.UndoSelected += OnUndo;
                        Responder.Instance.CASModel.RedoSelected += OnRedo;
                        break;
                    }
                default:
                    {
                        // On leaving the jaw state, the undo and redo handlers are dropped first
                        // so they no longer fire for this page.
                        Responder.Instance.CASModel.UndoSelected -= OnUndo;
                        Responder.Instance.CASModel.RedoSelected -= OnRedo;

                        // Listeners get the incoming state before the page hides or unloads.
                        if (UINodeShutdown != null)
                            UINodeShutdown(state);

                        // Switching to another face sub-page (head and ears, eyes, mouth, nose,
                        // moles, makeup) skips the fade, so the page unloads immediately; any
                        // other state fades out when it can.
                        bool fadeAway = true;

                        switch (state.mPhysicalState)
                        {
                            case CASPhysicalState.HeadAndEars:
                            case CASPhysicalState.Eyes:
                            case CASPhysicalState.Mouth:
                            case CASPhysicalState.Nose:
                            case CASPhysicalState.Jaw:
                            case CASPhysicalState.Moles:
                            case CASPhysicalState.Makeup:
                                fadeAway = false;
                                break;
                        }

                        // Fading needs both a fade effect and a visible window. Hiding lets the
                        // fade run, and OnFadeFinished later queues Unload; otherwise the layout
                        // unloads now. For example, leaving for the eyes page sets fadeAway false,
                        // so Unload runs at once.
                        if (mFadeEffect != null && fadeAway && Visible)
                            Visible = false;
                        else
                            Unload();

                        break;
                    }
            }
        }

        /// <summary>
        /// A fast transition sets the fade duration to 0 so the page appears at once; the normal
        /// path restores mFadeTime.
        /// </summary>
        public void Activate(bool fastTransition)
        {
            if (mFadeEffect != null)
            {
                if (fastTransition)
                    mFadeEffect.Duration = 0.0f;
                else
                    mFadeEffect.Duration = mFadeTime;
            }

            Visible = true;
        }

        /// <summary>
        /// Raised from SetState with the incoming state whenever the page leaves the jaw state.
        /// </summary>
        public event UINodeShutdownCallback UINodeShutdown;

        /// <summary>
        /// Child window IDs as assigned in the layout. Init finds each one with a recursive
        /// GetChildByID search, and its casts assume each ID names a control of the expected kind.
        /// </summary>
        private enum ControlIDs : uint
        {
            BasicsTab = 0x5DBBB01,
            AdvancedTab = 0x5DBBB02,
            TabContainer = 0x5DBBB03,
            SaveButton = 0x5DBBB04,
            DeleteButton = 0x5DBBB05,

            BasicsPanel = 0x5DBBB10,
            PresetsGrid = 0x5DBBB12,
            OptionsGrid = 0x5DBBB13,

            AdvancedPanel = 0x5DBBB20,
            ChinButton = 0x5DBBB21,
            CheekButton = 0x5DBBB22,
            JawButton = 0x5DBBB23,
            ChinPanel = 0x5DBBB30,
            ChinGrid = 0x5DBBB31,
            CheekPanel = 0x5DBBB40,
            CheekGrid = 0x5DBBB41,
            JawPanel = 0x5DBBB50,
            JawGrid = 0x5DBBB51,
        }
    }
}
