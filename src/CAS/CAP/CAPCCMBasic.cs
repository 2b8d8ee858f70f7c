using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS.CAP
{
	/// <summary>
	/// This UI node restricts user choices when modifying the animal CCM coat.
	///
	/// Layout    : CAPCCMBasic
	/// </summary>
	public class CAPCCMBasic : Window, ICASUINode
	{

		#region Control IDs

		/// <summary>
		/// Values must match the export IDs of the controls in the CAPCCMBasic layout, and the
		/// button values are also cast back from sender.ID in OnPhysicalNavigationButtonClick.
		/// </summary>
		private enum ControlIDs : uint
		{
			// top-level windows
			LongPanel			= 0x05DB9D00,
			/// <summary>
			/// The short panel is the one shown when SetLongPanel(false) is called, and only one of
			/// the long and short panels is visible at a time.
			/// </summary>
			ShortPanel			= 0x05DB9D01,
			DoneButton			= 0x05DB9C00,

			// species windows
			CoatButton			= 0x05DB9C03,
			/// <summary>
			/// These buttons are searched for only inside the chosen species panel, so the same ID
			/// can sit in each of the three species panels.
			/// </summary>
			FurShapeButton		= 0x05DB9C06,
			ManeButton			= 0x05DB9C09,
			TailButton			= 0x05DB9C0A,
			HoovesButton		= 0x05DB9C0C,
			UnicornButton		= 0x05DB9C0F,

			// species panels
			HorsePanel			= 0x05DB9E00,
			DogPanel			= 0x05DB9E01,
			CatPanel			= 0x05DB9E02,
		}
		#endregion
		#region Attributes

		/// <summary>Layout of this node</summary>
		static Layout sCCMBasicLayout = null;

		/// <summary>The singleton instance currently controlling the UI</summary>
		internal static CAPCCMBasic gSingleton = null;

		/// <summary>
		/// Init looks this button up on the whole window rather than the species panel, so it
		/// exists for every species.
		/// </summary>
		Button mDoneButton = null;

		Button mCoatButton = null;
		Button mManeButton = null;
		Button mTailButton = null;
		Button mHoovesButton = null;
		Button mUnicornButton = null;
		Button mFurshapeButton = null;

		/// <summary>
		/// Set once in Init from the species at load time, and read again by SetState to select the
		/// remembered button.
		/// </summary>
		WindowBase mSpeciesPanel = null;
		Window mLongPanel = null;
		Window mShortPanel = null;

		/// <summary>
		/// The sub node last handed the state. SetState clears it on every call and sets it only
		/// for the editing states, so Activate forwards to a sub node only while one is editing.
		/// </summary>
		ICASUINode mActiveNode = null;

		/// <summary>
		/// Reference to a fade effect in this UI's list of effects.
		/// </summary>
		FadeEffect mFadeEffect = null;

		/// <summary>
		/// Fade time of the UI's fade in/out transition.
		/// </summary>
		float mFadeTime = 0f;

		/// <summary>
		/// Next state.
		/// NOTE: The CAS UI controller handles the Forward/Back concept
		/// </summary>
		private CASState mTargetState;

		/// <summary>
		/// Cached top state for passing to sub nodes.
		/// </summary>
		CASTopState mTopState = CASTopState.None;

		/// <summary>
		/// Handlers of the UINodeShutdown event.
		/// </summary>
		private UINodeShutdownCallback mUINodeShutdown;

		/// <summary>
		/// Last physical state in the CCM summary.
		/// </summary>
		public static CASPhysicalState sLastPhysicalState = CASPhysicalState.Coat;

		#endregion
		#region Public Properties

		public Button DoneButton
		{
			get{ return mDoneButton; }
		}
		#endregion
		#region Load and Unload

		/// <summary>
		/// Load the UI via its layout, make it the singleton, and make it visible.
		/// </summary>
		internal static void Load()
		{
			// Loading adds the layout to the CAS window category. The root window with export ID 1
			// becomes the singleton, and its Init runs during loading.
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CAPCCMBasic", /*instanceID:*/0);
			sCCMBasicLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);

			// Get the root window of the layout.
			gSingleton = sCCMBasicLayout.GetWindowByExportID(1) as CAPCCMBasic;
		}


		/// <summary>
		/// Only used when deactivating. Clears the singleton value for this
		/// node, and shuts it down/disposes the instance.
		/// </summary>
		private static void Unload()
		{
			// The singleton is cleared before the layout is disposed, so a later SetState from the
			// parent finds no instance and loads a fresh one.
			gSingleton = null;

			if(sCCMBasicLayout!=null)
			{
				// Shutdown any state in the layout.
				sCCMBasicLayout.Shutdown();
				sCCMBasicLayout.Dispose();
				sCCMBasicLayout = null;
			}
		}
		#endregion
		#region Constructor and Init

		/// <summary>
		/// Constructors never called, but good practice.
		/// </summary>
		public CAPCCMBasic(uint winHandle) : base(winHandle)  {}


		/// <summary>
		/// Set up controls, add handlers and set on-screen location.
		/// </summary>
		public override void Init()
		{
			// Cache the fade effect, used in SetState.
			foreach(EffectBase effectBase in this.EffectList)
			{
				mFadeEffect = effectBase as FadeEffect;
				if(mFadeEffect != null)
				{
					mFadeTime = mFadeEffect.Duration;
					break;
				}
			}

			// Hook up the fade transition overrides, to show/hide the entire UI.
			FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(OnFadeFinished);

			// Determine the species that is currently being shown in CCM Basic
			CASAgeGenderFlags species = Responder.Instance.CASModel.Species;

			// Any species other than horse or cat, including dog kinds, uses the dog panel.
			if (species == CASAgeGenderFlags.Horse)
			{
				mSpeciesPanel = GetChildByID((uint)ControlIDs.HorsePanel, true);
			}
			else if (species == CASAgeGenderFlags.Cat)
			{
				mSpeciesPanel = GetChildByID((uint)ControlIDs.CatPanel, true);
			}
			else
			{
				mSpeciesPanel = GetChildByID((uint)ControlIDs.DogPanel, true);
			}

			// Make sure the species panel is shown.
			mSpeciesPanel.Visible = true;

			// Set up controls found in all states.
			mDoneButton		= GetChildByID((uint)ControlIDs.DoneButton, true) as Button;

			// Set up species controls
			mCoatButton		= mSpeciesPanel.GetChildByID((uint)ControlIDs.CoatButton, true) as Button;
			// Mane, hooves, unicorn and fur shape buttons may be missing from a species panel, so
			// each of them is null-checked below. The coat and tail buttons are assumed to be
			// present.
			mManeButton		= mSpeciesPanel.GetChildByID((uint)ControlIDs.ManeButton, true) as Button;
			mTailButton		= mSpeciesPanel.GetChildByID((uint)ControlIDs.TailButton, true) as Button;
			mHoovesButton	= mSpeciesPanel.GetChildByID((uint)ControlIDs.HoovesButton, true) as Button;
			mUnicornButton	= mSpeciesPanel.GetChildByID((uint)ControlIDs.UnicornButton, true) as Button;
			mFurshapeButton	= mSpeciesPanel.GetChildByID((uint)ControlIDs.FurShapeButton, true) as Button;

			mLongPanel		= GetChildByID((uint)ControlIDs.LongPanel, true) as Window;
			mShortPanel		= GetChildByID((uint)ControlIDs.ShortPanel, true) as Window;

			mDoneButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDoneButtonClick);

			// Every species button shares one handler, which tells them apart by sender.ID.
			mCoatButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);

			// Mane button may not exist for this species
			if (mManeButton != null)
			{
				mManeButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);
			}

			mTailButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);

			if (mHoovesButton != null)
			{
				mHoovesButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);
			}

			if (mUnicornButton != null)
			{
				mUnicornButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);

				// The button stays wired but is hidden unless the current model is a unicorn.
				if (Responder.Instance.CASModel.IsUnicorn() == false)
				{
					mUnicornButton.Visible = false;
				}
			}

			if (mFurshapeButton != null)
			{
				mFurshapeButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);
			}

			// Cached so that Done and the navigation buttons keep the top state this node was
			// opened under.
			mTopState = CASController.Singleton.CurrentState.mTopState;
		}
		#endregion
		#region Height management

		/// <summary>
		/// Set the height of the entire UI, which must take into account the fact that the UI
		/// grows downwards (from its top left corner).
		/// </summary>
		/// <param name="newHeight">New height of the UI,</param>
		/// <returns>The actual height after the change.</returns>
		public float SetHeight(float newHeight)
		{
			Vector2 bottomRight;
			Rect area = mLongPanel.Area;
			// Only the bottom edge moves. The top-left corner and width stay fixed, so a height of
			// 300 with top y of 100 gives a bottom y of 400.
			bottomRight = new Vector2(area.BottomRight.x, mLongPanel.Area.TopLeft.y+newHeight);
			mLongPanel.Area = new Rect(mLongPanel.Area.TopLeft, bottomRight);

			return newHeight;
		}


		/// <summary>
		/// Set the height of the Short Panel for the sub-panels child window,
		/// and adjust where the lower UI controls start.
		///
		/// NOTE: Called by sub-panel controllers.
		/// </summary>
		/// <param name="height">How tall to make the Short Panel containing sub-panels, this
		///						 affects actually position of lower elements in the UI.</param>
		public void SetShortPanelHeight(float height)
		{
			// Rect is copied out, changed and assigned back, since setting Height on the
			// property's value would not reach the window.
			Rect panelArea = mShortPanel.Area;
			panelArea.Height = height;
			mShortPanel.Area = panelArea;
		}


		/// <summary>
		/// Set the height of the Long Panel for the sub-panels child window,
		/// and adjust where the lower UI controls start.
		///
		/// NOTE: Called by sub-panel controllers.
		/// </summary>
		/// <param name="height">How tall to make the Long Panel containing sub-panels, this
		///						 affects actually position of lower elements in the UI.</param>
		public void SetLongPanelHeight(float height)
		{
			Rect panelArea = mLongPanel.Area;
			panelArea.Height = height;
			mLongPanel.Area = panelArea;
		}


		/// <summary>
		/// Swap between using the Long or Short Panels for the sub-panels.
		///
		/// NOTE: Called by sub-panel controllers.
		/// </summary>
		/// <param name="use">True to use the LongPanel, false to use the ShortPanel.</param>
		public void SetLongPanel(bool use)
		{
			// Exactly one of the two panels is visible after this call.
			mLongPanel.Visible = (use == true);
			mShortPanel.Visible = (use==false);
		}
		#endregion
		#region Button handlers

		/// <summary>
		/// Handle the Done Button, return to the summary.
		/// </summary>
		private void OnDoneButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Goes back to the summary under the cached top state and not under a fixed one.
			CASState summary = new CASState(mTopState, CASMidState.Summary);
			CASController.Singleton.SetCurrentState(summary);
			eventArgs.Handled = true;
		}


		/// <summary>
		/// Update the UI state via the CAS Controller.
		/// </summary>
		private void OnPhysicalNavigationButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// An unknown sender keeps None, which reaches SetState's default branch and shuts the
			// node down.
			CASPhysicalState newState = CASPhysicalState.None;
			switch((ControlIDs)sender.ID)
			{
				case ControlIDs.CoatButton:
					newState = CASPhysicalState.Coat;
					break;

				case ControlIDs.ManeButton:
					newState = CASPhysicalState.Mane;
					break;

				case ControlIDs.TailButton:
					newState = CASPhysicalState.Tail;
					break;

				case ControlIDs.HoovesButton:
					newState = CASPhysicalState.Hooves;
					break;

				case ControlIDs.UnicornButton:
					newState = CASPhysicalState.Unicorn;
					break;

				case ControlIDs.FurShapeButton:
					newState = CASPhysicalState.FurShape;
					break;
			}

			CASState coatState = new CASState(mTopState, CASMidState.Coat, newState);
			CASController.Singleton.SetCurrentState(coatState);
			// A fast transition sets the fade duration to zero, so the switch between editors
			// shows no fade.
			CASController.Singleton.Activate(/*fastTransition:*/true);

			eventArgs.Handled = true;
		}
		#endregion
		#region Transition overrides

		/// <summary>
		/// Handle the fade transition finished event, particularly hide the UI.
		/// </summary>
		private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
		{
			// Hidden means the fade out that SetState started has finished, so shutdown is done
			// here.
			if (Visible == false)
			{
				// If we are hiding, pass the state back to the CAS Controller.
				if (mUINodeShutdown != null)
				{
					mUINodeShutdown(mTargetState);
				}

				// The CAS UI stays active when moving to the dresser or to advanced CCM, which
				// take over from this node.
				if (mTargetState.mTopState != CASTopState.Dresser && mTargetState.mTopState != CASTopState.CCMAdvanced)
				{
					// Deactivate CAS UI, if no longer needed.
					CASController.Singleton.Activate(false);
				}

				// Unloading is deferred to a one-shot simulator task rather than disposing the
				// layout inside its own fade event.
				Simulator.AddObject(new OneShotFunctionTask(Unload));
			}
			else
			{
				// Reset the fade duration, if we are showing.
				mFadeEffect.Duration = mFadeTime;
			}

			args.Handled = true;
		}
		#endregion
		#region ICASUINode
		/// <summary>
		/// Implementation of ICASUINode, sets up the appropriate
		/// UINode to active for the sent in state.
		/// </summary>
		/// <param name="state"></param>
		public void SetState(CASState state)
		{
			// Cleared first, so that summary and shutdown states leave Activate with no sub node
			// to forward to.
			mActiveNode = null;

			// Only editing states under the Coat mid state are remembered. The summary and None
			// must not overwrite the last choice.
			if ( (state.mPhysicalState != CASPhysicalState.None)
				&& (state.mPhysicalState != CASPhysicalState.CCMSummary)
				&& (state.mMidState == CASMidState.Coat) )
			{
				sLastPhysicalState = state.mPhysicalState;
			}

			// Unmatched values fall back to the coat button.
			ControlIDs buttonID = ControlIDs.CoatButton;
			switch (sLastPhysicalState)
			{
				case CASPhysicalState.Coat:
					buttonID = ControlIDs.CoatButton;
					break;

				case CASPhysicalState.Mane:
					buttonID = ControlIDs.ManeButton;
					break;

				case CASPhysicalState.Tail:
					buttonID = ControlIDs.TailButton;
					break;

				case CASPhysicalState.Hooves:
					buttonID = ControlIDs.HoovesButton;
					break;

				case CASPhysicalState.Unicorn:
					buttonID = ControlIDs.UnicornButton;
					break;

				case CASPhysicalState.FurShape:
					buttonID = ControlIDs.FurShapeButton;
					break;
			}
			// The lookup is by ID in the species panel, so a button the species lacks gives null
			// and nothing is selected.
			Button activeButton = mSpeciesPanel.GetChildByID((uint)buttonID, true) as Button;
			if (activeButton != null)
			{
				activeButton.Selected = true;
			}

			switch (state.mPhysicalState)
			{
				// The summary is not shown itself. It redirects to the remembered editor, and the
				// resulting SetState call loads that editor.
				case CASPhysicalState.CCMSummary:
					CASController.Singleton.mCurrUINode = this;
					CASController.Singleton.SetFullbodyCam(/*isVerySpecial*/true);

					// check current state, for case where coming directly from CCM Adv
					// check if coming from Coat, Mane, Tail, or Hooves, 
					// if so, leave as is.  Otherwise, set to Coat
					CASPhysicalState tempState = sLastPhysicalState;

					// The remembered state may come from another species panel, so any part whose
					// button is missing here falls back to Coat.
					bool replace = false;
					switch (tempState)
					{
						case CASPhysicalState.Mane:
							if (mManeButton == null)
							{
								replace = true;
							}
							break;

						case CASPhysicalState.Hooves:
							if (mHoovesButton == null)
							{
								replace = true;
							}
							break;

						case CASPhysicalState.Tail:
							if (mTailButton == null)
							{
								replace = true;
							}
							break;

						case CASPhysicalState.Unicorn:
							if ((mUnicornButton == null) || (mUnicornButton.Visible == false))
							{
								replace = true;
							}
							break;

						case CASPhysicalState.FurShape:
							if (mFurshapeButton == null)
							{
								replace = true;
							}
							break;
					}
					if(replace)
					{
						tempState = CASPhysicalState.Coat;
					}

					CASState coatState = new CASState(mTopState, CASMidState.Coat, tempState);
					CASController.Singleton.SetCurrentState(coatState);
					break;

				case CASPhysicalState.Coat:
					// The sub node is loaded lazily and its shutdown event is routed back to
					// SetState. The event is hooked only on first load, because each reload
					// creates a new instance.
					if (CAPCoat.gSingleton == null)
					{
						CAPCoat.Load();
						CAPCoat.gSingleton.UINodeShutdown += new UINodeShutdownCallback(SetState);
					}
					mActiveNode = CAPCoat.gSingleton;
					CAPCoat.gSingleton.SetState(state);
					break;

				// Mane, tail and hooves share one coloring editor.
				case CASPhysicalState.Mane:
				case CASPhysicalState.Tail:
				case CASPhysicalState.Hooves:
					if (CAPColoringTMH.gSingleton == null)
					{
						CAPColoringTMH.Load();
						CAPColoringTMH.gSingleton.UINodeShutdown += new UINodeShutdownCallback(SetState);
					}
					mActiveNode = CAPColoringTMH.gSingleton;
					CAPColoringTMH.gSingleton.SetState(state);
					break;

				case CASPhysicalState.Unicorn:
					if (CAPUnicorn.gSingleton == null)
					{
						CAPUnicorn.Load();
						CAPUnicorn.gSingleton.UINodeShutdown += new UINodeShutdownCallback(SetState);
					}
					mActiveNode = CAPUnicorn.gSingleton;
					CAPUnicorn.gSingleton.SetState(state);
					break;

				case CASPhysicalState.FurShape:
					if (CAPFurShapes.gSingleton == null)
					{
						CAPFurShapes.Load();
						CAPFurShapes.gSingleton.UINodeShutdown += new UINodeShutdownCallback(SetState);
					}
					mActiveNode = CAPFurShapes.gSingleton;
					CAPFurShapes.gSingleton.SetState(state);
					break;

				// Any other state closes this node. The state is kept so that OnFadeFinished can
				// report it after the fade.
				default: // shutting down...
					Audio.StartSound("ui_hardwindow_close");
					mTargetState = state;

					// With no fade, or when already hidden, no fade-finished event would arrive,
					// so shutdown runs at once.
					if ( (mFadeEffect == null) || (Visible == false) )
					{
						// If we aren't animating the hide, shut down of the
						// UI occurs immediately.
						if (mUINodeShutdown != null)
						{
							mUINodeShutdown(state);
						}
						CASController.Singleton.Activate(false);
						Unload();
					}
					else
					{
						// Hiding starts the fade out, and OnFadeFinished completes the shutdown.
						Visible = false;
					}
					break;
			}
		}


		/// <summary>
		/// Activate the UI, allowing for fast transition.
		/// </summary>
		public void Activate(bool fastTransition)
		{
			if (Visible == false)
			{
				// A zero duration skips the fade in. OnFadeFinished restores the cached duration
				// once the fade in finishes.
				if ((fastTransition == true) && (mFadeEffect != null))
				{
					mFadeEffect.Duration = 0f;
				}

				// show the Body Coat UI
				Visible = true;
			}

			if (mActiveNode != null)
			{
				mActiveNode.Activate(fastTransition);
			}

			Audio.StartSound("ui_hardwindow_open");
		}


		/// <summary>
		/// Event generated when this UI node completes its shutdown.
		/// </summary>
		public event UINodeShutdownCallback UINodeShutdown
		{
			add { mUINodeShutdown += value; }
			remove { mUINodeShutdown -= value; }
		}
		#endregion
	}
}
