/*
 * Runs the nose page of the face editor: it wires the page's tabs, filters, slider grids and
 * preset grid, and tears them down when the face editor leaves the Nose state. Load builds the UI
 * layout and takes the panel instance from it as gSingleton, and Init then fills the grids. The
 * basics and advanced tabs swap two panels, and in the advanced panel four filter buttons show one
 * slider grid and its caption at a time. Each time the CAS state changes, SetState either claims
 * the current UI node and undo/redo events or gives them up. On leaving, it unloads the panel at
 * once or hides it, so that OnFadeFinished queues the unload once the fade ends.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
	public class CASNose : CASFacialBlendPanel, ICASUINode
	{
		#region Variables
		/// <summary>
		/// Window IDs of child controls in the layout, passed to GetChildByID; the tab and filter
		/// button IDs are also compared with the click sender to decide which panel or grid to
		/// show.
		/// </summary>
		enum ControlIDs : uint
		{           
			BasicsTab = 98285825u,
			AdvancedTab = 98285826u,
			BasicsPanel = 98285840u,
			PresetsGrid = 98285842u,
			OptionsGrid = 98285843u,
			AdvancedPanel = 98285856u,

			BridgeButton = 98285857u,
			TipButton = 98285858u ,           
			NostrilButton = 98285859u,
			MiscButton = 98285860u,

			BridgeGrid = 98285873u,
			TipGrid = 98285889u,
			NostrilGrid = 98285905u,
			MiscGrid = 98285921u,

			BridgeText = 98285874u,
			TipText = 98285890u,
			NostrilText = 98285906u,
			MiscText = 98285922u
		}

		/// <summary>
		/// Owns the window tree that holds the panel instance; set by Load and shut down, disposed
		/// and cleared by Unload.
		/// </summary>
		private static Layout sNoseLayout; // The CASNose UI layout;

        /// <summary>
        /// The panel found in the layout under export ID 1; it is null before Load and after
        /// Unload.
        /// </summary>
        internal static CASNose gSingleton;

		private ItemGrid mPresetsGrid;

		private ItemGrid mBridgeGrid;
		private ItemGrid mTipGrid;
		private ItemGrid mNostrilGrid;
		private ItemGrid mMiscGrid;

		private Text mBridgeText;
		private Text mTipText;
		private Text mNostrilText;
		private Text mMiscText;

		private Window mBasicsPanel;
		private Window mAdvancedPanel;

		/// <summary>
		/// The first FadeEffect found in EffectList during Init; when it is null, SetState unloads
		/// at once instead of fading out.
		/// </summary>
		private FadeEffect mFadeEffect;
        /// <summary>
        /// Authored fade duration kept aside, because Activate can set the effect's duration to
        /// zero and OnFadeFinished puts this value back.
        /// </summary>
        private float mFadeTime = 0f;
        #endregion

        #region Function Calls
        /// <summary>
        /// Creates and adds the static Nose Layout.
        /// </summary>
        internal static void Load()
        {
            ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("CASNose", 0);

            sNoseLayout = UIManager.LoadLayoutAndAddToWindow(resourceKey, UICategory.CAS);

			// The as cast leaves gSingleton null if the window with export ID 1 is not a CASNose.
			gSingleton = sNoseLayout.GetWindowByExportID(1) as CASNose;
		}

        /// <summary>
        /// Frees the static Nose Layout and any assets contained.
        /// </summary>
        static private void Unload()
        {
			// The singleton is dropped before its layout is disposed.
			if (gSingleton != null)
			{
				gSingleton = null;
			}

            if (sNoseLayout != null)
            {
                // The layout is shut down, then disposed, then nulled, so a later Unload call
                // skips this block.
                sNoseLayout.Shutdown();
                sNoseLayout.Dispose();
                sNoseLayout = null;
            }
        }

        /// <summary>
        /// CASNose Constructor, for internal use only.
        /// </summary>
        /// <param name="winHandle">
        /// A window handle for the panel. If this value is zero a new window handle will be allocated from
        /// UIManager and the caller will be responsible for calling UIManager::DeleteWindow().
        /// </param>
        public CASNose(uint winHandle)
            : base(winHandle)
        {
        }

        /// <summary>
        /// Initializes the CASNose. Called externally to populate the scroll panel
        /// and add event handlers to the various child objects.
        /// </summary>
        public override void Init()
        {
            // Only the first FadeEffect is kept, because of the break. If the list has entries but
            // none of them is a FadeEffect, the last as cast leaves mFadeEffect null.
            foreach (object o in EffectList)
            {
                mFadeEffect = o as FadeEffect;
                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }

        	// Subscribed before base.Init so that every fade this panel runs reports to
        	// OnFadeFinished.
        	FadeTransitionFinished += OnFadeFinished;
            
            base.Init();

			{
				// Filter
				Button filterButton = GetChildByID((uint)ControlIDs.BridgeButton, true) as Button;
                // Each filter block follows the same steps: hook the button to the shared filter
                // handler, make its grid visible only if the button starts selected in the layout,
                // and make the caption follow the grid.
                filterButton.Click += OnFilterClick;
                mBridgeGrid = GetChildByID((uint)ControlIDs.BridgeGrid, true) as ItemGrid;
				mBridgeGrid.Visible = filterButton.Selected;

                mBridgeText = GetChildByID((uint)ControlIDs.BridgeText, true) as Text;
                mBridgeText.Visible = mBridgeGrid.Visible;


                filterButton = GetChildByID((uint)ControlIDs.TipButton, true) as Button;
                filterButton.Click += OnFilterClick;
                mTipGrid = GetChildByID((uint)ControlIDs.TipGrid, true) as ItemGrid;
                mTipGrid.Visible = filterButton.Selected;

                mTipText = GetChildByID((uint)ControlIDs.TipText, true) as Text;
                mTipText.Visible = mTipGrid.Visible;


                filterButton = GetChildByID((uint)ControlIDs.NostrilButton, true) as Button;
                filterButton.Click += OnFilterClick;
                mNostrilGrid = GetChildByID((uint)ControlIDs.NostrilGrid, true) as ItemGrid;
                mNostrilGrid.Visible = filterButton.Selected;

                mNostrilText = GetChildByID((uint)ControlIDs.NostrilText, true) as Text;
                mNostrilText.Visible = mNostrilGrid.Visible;


                filterButton = GetChildByID((uint)ControlIDs.MiscButton, true) as Button;
                filterButton.Click += OnFilterClick;
                mMiscGrid = GetChildByID((uint)ControlIDs.MiscGrid, true) as ItemGrid;
                mMiscGrid.Visible = filterButton.Selected;

                mMiscText = GetChildByID((uint)ControlIDs.MiscText, true) as Text;
                mMiscText.Visible = mMiscGrid.Visible;


                // Tabs
                Button tabButton = GetChildByID((uint)ControlIDs.BasicsTab, true) as Button;
                // Both tab buttons share one handler, which tells them apart by sender ID.
                tabButton.Click += OnButtonTabClick;

                tabButton = GetChildByID((uint)ControlIDs.AdvancedTab, true) as Button;
                tabButton.Click += OnButtonTabClick;

                // Panels
                mBasicsPanel = GetChildByID((uint)ControlIDs.BasicsPanel, true) as Window;
                mAdvancedPanel = GetChildByID((uint)ControlIDs.AdvancedPanel, true) as Window;

                mPresetsGrid = GetChildByID((uint)ControlIDs.PresetsGrid, true) as ItemGrid;
                mPresetsGrid.ItemClicked += OnPresetsGridSelect;
                // Cell tooltips are forced on only when the CAS controller has debug tooltips
                // enabled.
                mPresetsGrid.ForceCellTooltips = CASController.Singleton.DebugTooltips;

                // Sliders
                PopulateSliderGrid(mMiscGrid, FacialBlendRegions.Nose, FacialBlendCategories.Head);
                // The misc grid takes two categories, Head and then Prominence, while each of the
                // other grids takes one; the nostril grid is filled from the Nose category.
                PopulateSliderGrid(mMiscGrid, FacialBlendRegions.Nose, FacialBlendCategories.Prominence);

                PopulateSliderGrid(mBridgeGrid, FacialBlendRegions.Nose, FacialBlendCategories.Bridge);
                PopulateSliderGrid(mTipGrid, FacialBlendRegions.Nose, FacialBlendCategories.Tip);
                PopulateSliderGrid(mNostrilGrid, FacialBlendRegions.Nose, FacialBlendCategories.Nose);

				// Presets
				PopulatePresetsGrid(mPresetsGrid, FacialBlend.PresetFacialRegions.Nose);
				// A value of -1 clears the selection, so no preset shows as chosen after the grid
				// is filled.
				mPresetsGrid.SelectedItem = -1;

                CASFacialDetails.gSingleton.SetLongPanel(false);
                // The shared facial-details panel is set to its short layout, and its height
                // depends on whether the advanced panel starts visible.
                CASFacialDetails.gSingleton.SetShortPanelHeight(mAdvancedPanel.Visible);
            
                Responder.Instance.CASModel.OnSimFaceRandomized += OnSimFaceRandomized;
            }
        }

        public override void Dispose()
        {
            // Removing the handler before base.Dispose stops the CAS model from calling into a
            // disposed panel.
            Responder.Instance.CASModel.OnSimFaceRandomized -= OnSimFaceRandomized;

            base.Dispose();
        }
        #endregion

        #region Function Calls
		/// <summary>
		/// A randomized face clears the preset selection, just as undo and redo do below.
		/// </summary>
		private void OnSimFaceRandomized()
		{
			mPresetsGrid.SelectedItem = -1;
		}

        /// <summary>
        /// Swaps the content of the filter grid on button click.
        /// </summary>
        private void OnFilterClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
			// Only the grid whose button sent the click stays visible. For example, a click on Tip
			// shows mTipGrid and hides the misc, bridge and nostril grids. The captions are copied
			// from their grids afterwards.
			mMiscGrid.Visible = sender.ID == (uint)ControlIDs.MiscButton;
			mBridgeGrid.Visible = sender.ID == (uint)ControlIDs.BridgeButton;
			mTipGrid.Visible = sender.ID == (uint)ControlIDs.TipButton;
			mNostrilGrid.Visible = sender.ID == (uint)ControlIDs.NostrilButton;

			mBridgeText.Visible = mBridgeGrid.Visible;
            mTipText.Visible = mTipGrid.Visible;
            mNostrilText.Visible = mNostrilGrid.Visible;
            mMiscText.Visible = mMiscGrid.Visible;
        }

        /// <summary>
        /// Swaps the basic and advanced tab control panels.
        /// </summary>
        private void OnButtonTabClick(WindowBase sender, UIButtonClickEventArgs args)
        {
			// One panel is shown and the other hidden. For example, a click on Advanced gives
			// basics false and advanced true, and the facial-details height is then updated with
			// true.
			mBasicsPanel.Visible = sender.ID == (uint)ControlIDs.BasicsTab;
			mAdvancedPanel.Visible = sender.ID == (uint)ControlIDs.AdvancedTab;

            CASFacialDetails.gSingleton.SetShortPanelHeight(mAdvancedPanel.Visible);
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
		/// Finishes the transition of the CASNose panel into view and destroys
		/// itself after transitioning out of view.
		/// </summary>
		/// <param name="sender">The Window calling this function.</param>
		/// <param name="args">The event args associated with this call.</param>
		private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
		{
			// A hidden panel means a fade-out has just ended. Unload is not run here; it is queued
			// as a one-shot simulator task, and the handler returns without touching the panel
			// further.
			if (!Visible)
			{
				Simulator.AddObject(new OneShotFunctionTask(new Function(Unload)));
                                        return;
                                    }

            // Puts the authored duration back, in case Activate set it to zero for a fast
            // transition.
            mFadeEffect.Duration = mFadeTime;
			// The character sheet's randomize-face button is shown only if the sheet and the
			// button both exist.
			if (CASCharacterSheet.gSingleton != null)
                {
				Button btn = CASCharacterSheet.gSingleton.RandomizeFaceButton;
				if (btn != null)
					btn.Visible = true;
                }
			}

        /// <summary>
        /// Fades the CASNose panel out of view when the current state is not
        /// HeadAndEars, Eyes, Mouth, Nose, Jaw, Moles or Makeup,
        /// otherwise Unloads the CASNose panel immediately.
        /// </summary>
        /// <param name="state"></param>
        public void SetState(CASState state)
        {
			CASPhysicalState newState = state.mPhysicalState;
			if (newState == CASPhysicalState.Nose)
			{
				// While in the Nose state, this panel is the controller's current UI node.
				CASController.Singleton.mCurrUINode = this;

				// Removing the handlers before adding them means repeated SetState calls with Nose
				// leave exactly one undo handler and one redo handler.
				Responder.Instance.CASModel.UndoSelected -= OnUndo;
				Responder.Instance.CASModel.RedoSelected -= OnRedo;                
				
				Responder.Instance.CASModel.UndoSelected += OnUndo;
				Responder.Instance.CASModel.RedoSelected += OnRedo; 
			}
			else
			{
				// Leaving the Nose state drops the undo and redo handlers, so they no longer clear
				// the preset selection.
				Responder.Instance.CASModel.UndoSelected -= OnUndo;
				Responder.Instance.CASModel.RedoSelected -= OnRedo; 

                // Shutdown listeners receive the new state before the panel is unloaded or hidden.
                if (mUINodeShutdown != null)
                    mUINodeShutdown(state);

				bool fadeOut = true;

                // Moving to another face-editing state, for example from Nose to Eyes, turns
                // fadeOut off, so the panel is unloaded with no fade.
                switch (state.mPhysicalState)
                {
                    case CASPhysicalState.HeadAndEars:
                    case CASPhysicalState.Eyes:
                    case CASPhysicalState.Mouth:
                    case CASPhysicalState.Nose:
                    case CASPhysicalState.Jaw:
                    case CASPhysicalState.Moles:
                    case CASPhysicalState.Makeup:
                        fadeOut = false;
                        break;
                }

				// The panel is unloaded at once when there is no fade effect, when the next state
				// is a face state, or when it is already hidden. Otherwise it is set hidden, and
				// OnFadeFinished then sees Visible false and queues Unload.
				if (mFadeEffect == null || !fadeOut || !Visible)
				{
					Unload();
				}   
				else
				{
					Visible = false;
                }
            }
        }

        public void Activate(bool fastTransition)
        {
            if (mFadeEffect != null)
            {
                if (fastTransition)
                {
                    // A zero duration gives an instant transition; OnFadeFinished restores
                    // mFadeTime when the fade ends.
                    mFadeEffect.Duration = 0.0f;
                }
                else
                {
                    mFadeEffect.Duration = mFadeTime;
                }
            }

            Visible = true;
        }
        #endregion
        #region Events

        /// <summary>
        /// Custom accessors combine subscribers into mUINodeShutdown, which SetState invokes
        /// directly; the field is null when there are no listeners.
        /// </summary>
        public event UINodeShutdownCallback UINodeShutdown
        {
            add
            {
                mUINodeShutdown = (UINodeShutdownCallback)Delegate.Combine(mUINodeShutdown, value);
            }
            remove
            {
                mUINodeShutdown = (UINodeShutdownCallback)Delegate.Remove(mUINodeShutdown, value);
            }
        }

        private UINodeShutdownCallback mUINodeShutdown;

        #endregion
    }
}
