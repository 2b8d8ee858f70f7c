using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS.CAP
{
	/// <summary>
	/// This UI node restricts user choices when modifying the Create A Pet
	/// Facial details in CAS.
	///
	/// Layout    : CAPFBDBasic
	/// </summary>
	public class CAPFBDBasic : Window, ICASUINode
	{

		#region Control IDs

		/// <summary>
		/// Values must match the export IDs in the CAPFBDBasic layout, and the button values are
		/// also cast back from sender.ID in the click handler.
		/// </summary>
		private enum ControlIDs : uint
		{
			// main window
			DoneButton			= 0x40F22201,

			// panel for each species
			DogTabPanel			= 0x40F22202,
			/// <summary>
			/// Only the panel for the current species is made visible in Init. Dog and little dog
			/// share the dog panel.
			/// </summary>
			CatTabPanel			= 0x40F22203,
			HorseTabPanel		= 0x40F22204,		

			// tab groups for each species
			FaceBodyButton		= 0x40F22210,
			FaceButton			= 0x40F22211,
			EyesButton			= 0x40F22212,
			SnoutButton			= 0x40F22213,
			EarsButton			= 0x40F22214,
			BodyButton			= 0x40F22215,

			/// <summary>
			/// Exactly one of these panels is visible at a time, as set through SetLongPanel.
			/// </summary>
			LongPanel			= 0x40F22220,
			ShortPanel			= 0x40F22221,
		}
		#endregion
		#region Attributes

		/// <summary>Layout of this node</summary>
		static Layout sFBDBasicLayout = null;

		/// <summary>The singleton instance currently controlling the UI</summary>
		internal static CAPFBDBasic gSingleton = null;

		Button mDoneButton = null;

		/// <summary>
		/// These stay null when the species matches none of the three panels. SetState null-checks
		/// the selected button, but the summary and editor states still run.
		/// </summary>
		Button mFaceBodyButton = null;
		Button mFaceButton = null;
		Button mEyesButton = null;
		Button mSnoutButton = null;
		Button mEarsButton = null;
		Button mBodyButton = null;

		Window mLongPanel = null;
		Window mShortPanel = null;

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
		/// NOTE: The CAS UI controller handles the Forward/Back concept.
		/// </summary>
		private CASState mTargetState = CASState.None;

		/// <summary>
		/// Handlers of the UINodeShutdown event.
		/// </summary>
		private UINodeShutdownCallback mUINodeShutdown;

		/// <summary>
		/// Last state chosen in CAP FBD
		/// </summary>
		public static CASPhysicalState sLastFBDetailsState = CASPhysicalState.FaceBody;

		/// <summary>
		/// NOTE: The height value for the short panel layout containing the Snout, Eyes, Body, and
		///		  Ears menus, where the copy, randomize, revert, and species tools are not visible.
		/// </summary>
		const float kShortPanelGridHeight = 448.0f;

		/// <summary>
		/// NOTE: The height value for the short panel layout containing the Face and Body menus,
		///		  where the copy, randomize, revert, and species tools are visible.
		/// </summary>
		const float kShortPanelSlidersHeight = 545.0f;

		/// <summary>
		/// NOTE: The height value for the long panel layout when there are decorative scroll bars
		/// around the panel.
		/// </summary>
		const float kLongPanelHeightWithScrollbars = 616.0f;

		/// <summary>
		/// NOTE: The height value for the long panel layout when there are no decorative scroll bars
		/// around the panel.
		/// </summary>
		const float kLongPanelHeightWithNoScrollbars = 595.0f;
		#endregion
		#region Load and Unload

		/// <summary>
		/// Load the UI via its layout, make it the singleton, and make it visible.
		/// </summary>
		internal static void Load()
		{
			// Loading adds the layout to the CAS window category. The root window with export ID 1
			// becomes the singleton, and its Init runs during loading.
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CAPFBDBasic", /*instanceID:*/0);
			sFBDBasicLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);

			// Get the root window of the layout
			gSingleton = sFBDBasicLayout.GetWindowByExportID(1) as CAPFBDBasic;
		}


		/// <summary>
		/// Only used when deactivating. Clears the singleton value for this
		/// node, and shuts it down/disposes the instance.
		///
		/// </summary>
		private static void Unload()
		{
			// The singleton is cleared before the layout is disposed, so the parent loads a fresh
			// instance on the next SetState.
			gSingleton = null;

			if(sFBDBasicLayout!=null)
			{
				// Shutdown any state in the layout.
				sFBDBasicLayout.Shutdown();
				sFBDBasicLayout.Dispose();
				sFBDBasicLayout = null;
			}
		}
		#endregion
		#region Constructor

		/// <summary>
		/// Constructors never called, but good practice.
		/// </summary>
		public CAPFBDBasic(uint winHandle) : base(winHandle)  {}
		#endregion
		#region Init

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

			Window activePanel = null;
			// Any species outside dog, little dog, cat and horse leaves activePanel null, so no
			// tab buttons are wired.
			switch (Responder.Instance.CASModel.Species)
			{
				case CASAgeGenderFlags.Dog:
				case CASAgeGenderFlags.LittleDog:
					activePanel = GetChildByID((uint)ControlIDs.DogTabPanel, true) as Window;
					break;
				case CASAgeGenderFlags.Cat:
					activePanel = GetChildByID((uint)ControlIDs.CatTabPanel, true) as Window;
					break;
				case CASAgeGenderFlags.Horse:
					activePanel = GetChildByID((uint)ControlIDs.HorseTabPanel, true) as Window;
					break;
			}

			if (activePanel != null)
			{
				activePanel.Visible = true;

				// Set up controls found in all states.
				mFaceBodyButton	= activePanel.GetChildByID((uint)ControlIDs.FaceBodyButton, true) as Button;
				mFaceButton		= activePanel.GetChildByID((uint)ControlIDs.FaceButton, true) as Button;
				mEyesButton		= activePanel.GetChildByID((uint)ControlIDs.EyesButton, true) as Button;
				mSnoutButton	= activePanel.GetChildByID((uint)ControlIDs.SnoutButton, true) as Button;
				mEarsButton		= activePanel.GetChildByID((uint)ControlIDs.EarsButton, true) as Button;
				mBodyButton		= activePanel.GetChildByID((uint)ControlIDs.BodyButton, true) as Button;

				// Inside a panel all six buttons are assumed present, because each is used without
				// a null check.
				mFaceBodyButton.Click	+= new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);
				mFaceButton.Click		+= new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);
				mEyesButton.Click		+= new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);
				mSnoutButton.Click		+= new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);
				mEarsButton.Click		+= new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);
				mBodyButton.Click		+= new UIEventHandler<UIButtonClickEventArgs>(OnPhysicalNavigationButtonClick);
			}

			mDoneButton		= GetChildByID((uint)ControlIDs.DoneButton, true) as Button;

			// Set up Done Button
			mDoneButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDoneButtonClick);

			// Set up layout panels.
			mLongPanel = GetChildByID((uint)ControlIDs.LongPanel, true) as Window;
			mShortPanel = GetChildByID((uint)ControlIDs.ShortPanel, true) as Window;
		}
		#endregion
		#region Button Handlers

		/// <summary>
		/// Handle the Done Button, return to the Create A Pet summary.
		/// </summary>
		private void OnDoneButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Always returns to the Create A Pet summary, whatever top state opened this node.
			CASTopState newTopState = CASTopState.CreateAPet;

			// Shutoff active UI.
			CASState generate = new CASState(newTopState, CASMidState.Summary);
			CASController.Singleton.SetCurrentState(generate);
			eventArgs.Handled = true;
		}


		/// <summary>
		/// Update the UI state via the CAS Controller.
		/// </summary>
		private void OnPhysicalNavigationButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Get the desired physical state based on which button was clicked.
			CASPhysicalState newState = CASPhysicalState.None;
			// An unknown sender keeps None, and the resulting state shuts the node down through
			// SetState's default branch.
			switch((ControlIDs)sender.ID)
			{
				case ControlIDs.FaceBodyButton:
					newState = CASPhysicalState.FaceBody;
					break;
				case ControlIDs.FaceButton:
					newState = CASPhysicalState.Face;
					break;
				case ControlIDs.EyesButton:
					newState = CASPhysicalState.Eyes;
					break;
				case ControlIDs.SnoutButton:
					newState = CASPhysicalState.Snout;
					break;
				case ControlIDs.EarsButton:
					newState = CASPhysicalState.Ears;
					break;
				case ControlIDs.BodyButton:
					newState = CASPhysicalState.Body;
					break;
			}

			// Update the CAS controller with the new facial details state.
			CASState coatState = new CASState(CASTopState.CreateAPet, CASMidState.FacialDetails, newState);
			CASController.Singleton.SetCurrentState(coatState);
			// A fast transition sets the fade duration to zero, so switching editors shows no
			// fade.
			CASController.Singleton.Activate(/*fastTransition:*/true);
			eventArgs.Handled = true;
		}
		#endregion
		#region Transition Overrides

		/// <summary>
		/// Handle the fade transition finished event, particularly hide the UI.
		/// </summary>
		private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
		{
			// Hidden means the fade out started by SetState has finished, so shutdown completes
			// here.
			if (Visible == false)
			{
				// If we are hiding, pass the state back to the CAS Controller.
				if (mUINodeShutdown != null)
				{
					mUINodeShutdown(mTargetState);
				}

				// Deactivate CAS UI, if no longer needed.
				if(mTargetState.mTopState != CASTopState.FBDAdvanced)
				{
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
		#region Non-Overrides

		/// <summary>
		/// Set the height of the full UI.
		/// </summary>
		/// <param name="newHeight">New height of the UI.</param>
		/// <returns>Constant height of the UI.</returns>
		public float SetHeight(float newHeight)
		{
			Vector2 bottomRight;
			Rect area = Area;
			// Resizes this window and not a panel. The top-left stays fixed and only the bottom
			// edge moves, so a top y of 50 and height 600 give a bottom y of 650.
			bottomRight = new Vector2(area.BottomRight.x, Area.TopLeft.y+newHeight);
			Area = new Rect(Area.TopLeft, bottomRight);

			return newHeight;
		}

		/// <summary>
		/// Set the height of the Long Panel for the sub-panels child window.
		///
		/// NOTE: Called by sub-panel controllers.
		/// </summary>
		/// <param name="withScrollBars">Whether the panel is surrounded by decorative scroll bars.</param>
		public void SetLongPanelHeight(bool withScrollBars)
		{
			SetLongPanelHeight(withScrollBars, 0.0f);
		}


		/// <summary>
		/// Set the height of the Long Panel for the sub-panels child window.
		///
		/// NOTE: Called by sub-panel controllers.
		/// </summary>
		/// <param name="withScrollBars">Whether the panel is surrounded by decorative scroll bars.</param>
		/// <param name="addedHeight">Additional height added to the panel.</param>
		public void SetLongPanelHeight(bool withScrollBars, float addedHeight)
		{
			Rect panelArea = mLongPanel.Area;
			// For example, with scroll bars and an added height of 30, the panel becomes 616 + 30
			// = 646 tall.
			float panelHeight = withScrollBars ? kLongPanelHeightWithScrollbars  : kLongPanelHeightWithNoScrollbars;

			// Due to dynamically growing title panels we have to add additional height to this panel for the title bar.
			panelHeight += addedHeight;

			panelArea.Height = panelHeight;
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
			mLongPanel.Visible = (use == true);
			mShortPanel.Visible = (use==false);
		}


		/// <summary>
		/// Set the height of the Short Panel for the sub-panels child window,
		/// and adjust where the lower UI controls start.
		///
		/// NOTE: Called by sub-panel controllers.
		/// </summary>
		/// <param name="showSliders">Determines if we should use the larger
		///							  panel height that accommodates the sliders.</param>
		public void SetShortPanelHeight(bool showSliders)
		{
			Rect panelArea = mShortPanel.Area;
			// Rect is copied out, changed and assigned back so that the window receives the new
			// area.
			panelArea.Height = showSliders ? kShortPanelSlidersHeight : kShortPanelGridHeight;
			mShortPanel.Area = panelArea;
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
			Rect panelArea = mShortPanel.Area;
			panelArea.Height = height;
			mShortPanel.Area = panelArea;
		}
		#endregion
		#region ICASUINode
		/// <summary>
		/// Implementation of ICASUINode, sets up the appropriate
		/// UINode to active for the passed in state.
		/// </summary>
		/// <param name="state">New CAS state</param>
		public void SetState(CASState state)
		{
			// Cleared first, so that summary and shutdown states leave Activate with no sub node
			// to forward to.
			mActiveNode = null;

			// Only editing states under the FacialDetails mid state are remembered. The summary
			// and None must not overwrite the last choice.
			if ( (state.mPhysicalState != CASPhysicalState.None)
				&& (state.mPhysicalState != CASPhysicalState.FacialDetailsSummary)
				&& (state.mMidState == CASMidState.FacialDetails) )
			{
				sLastFBDetailsState = state.mPhysicalState;
			}

			// Defaults to the face and body button. The selection stays empty when no species
			// panel was found.
			Button activeButton = mFaceBodyButton;
			switch (sLastFBDetailsState)
			{
				case CASPhysicalState.FaceBody:
					activeButton = mFaceBodyButton;
					break;

				case CASPhysicalState.Face:
					activeButton = mFaceButton;
					break;

				case CASPhysicalState.Eyes:
					activeButton = mEyesButton;
					break;

				case CASPhysicalState.Snout:
					activeButton = mSnoutButton;
					break;

				case CASPhysicalState.Ears:
					activeButton = mEarsButton;
					break;

				case CASPhysicalState.Body:
					activeButton = mBodyButton;
					break;
			}

			if (activeButton != null)
			{
				activeButton.Selected = true;
			}
			switch (state.mPhysicalState)
			{
				// The summary redirects to the remembered detail under the CreateAPet top state.
				// This also resets a top state left as FBDAdvanced.
				case CASPhysicalState.FacialDetailsSummary: // set Old CAP Appearance UI active
					CASController.Singleton.mCurrUINode = this;

					// if we're coming directly from FBD Adv (top state is set to FBDAdvanced),
					// set back to FBD Basic (the new current top state)
					CASState fbDetailsState = new CASState(CASTopState.CreateAPet, CASMidState.FacialDetails, sLastFBDetailsState);
					CASController.Singleton.SetCurrentState(fbDetailsState);
					break;

				// Face, ears, body and the combined face and body states share one editor.
				case CASPhysicalState.Face:
				case CASPhysicalState.Ears:
				case CASPhysicalState.Body:
				case CASPhysicalState.FaceBody:
					// The sub node is loaded lazily and its shutdown is routed back to SetState.
					// The event is hooked only when a new instance loads.
					if (CAPFaceBody.gSingleton == null)
					{
						CAPFaceBody.Load();
						CAPFaceBody.gSingleton.UINodeShutdown += new UINodeShutdownCallback(SetState);
					}
					mActiveNode = CAPFaceBody.gSingleton;
					CAPFaceBody.gSingleton.SetState(state);
					break;

				case CASPhysicalState.Eyes:
					if (CAPEyes.gSingleton == null)
					{
						CAPEyes.Load();
						CAPEyes.gSingleton.UINodeShutdown += new UINodeShutdownCallback(SetState);
					}
					mActiveNode = CAPEyes.gSingleton;
					CAPEyes.gSingleton.SetState(state);
					break;

				case CASPhysicalState.Snout:
					if (CAPSnout.gSingleton == null)
					{
						CAPSnout.Load();
						CAPSnout.gSingleton.UINodeShutdown += new UINodeShutdownCallback(SetState);
					}
					mActiveNode = CAPSnout.gSingleton;
					CAPSnout.gSingleton.SetState(state);
					break;

				default: // shutting down, exit UI
					Audio.StartSound("ui_hardwindow_close");
					mTargetState = state;

					// The pet sheet's randomize shape button is hidden whenever this node closes,
					// if the sheet exists.
					if (CAPPetSheet.gSingleton != null)
					{
						Button shapeButton = CAPPetSheet.gSingleton.RandomizeShapeButton;
						shapeButton.Visible = false;
					}
					
					// With no fade, or when already hidden, no fade-finished event would follow,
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

						// fix the cam position if we are coming back from a vase cam
						CASController.Singleton.SetFullbodyCam(/*isVerySpecial*/true);
						Unload();
					}
					else
					{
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
			// A zero duration skips the fade in. OnFadeFinished restores the cached duration once
			// the fade in finishes.
			if (Visible == false)
			{
				if ((fastTransition == true) && (mFadeEffect != null))
				{
					mFadeEffect.Duration = 0f;
				}

				// show the UI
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
