/*
 * Runs the character-creation panel for hair-related edits: hair, eyebrows, beard and body hair.
 * Load builds the window from a layout and stores it in gSingleton, and Init wires the buttons and
 * hides the ones that do not fit the sim's age or occult type. SetState routes every state change.
 * Hair-related states select the matching button and forward to a child panel, which is loaded on
 * first use and whose shutdown feeds back into SetState. Any other state fades this panel out,
 * raises UINodeShutdown, reactivates the controller and unloads the layout. Activate shows the
 * window and passes activation on to the current child panel.
 */
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
	public class CASPhysical : Window, ICASUINode
	{
		private enum ControlIDs : uint
		{
			LongPanel = 98278656u,
			ShortPanel = 98278657u,
			DoneButton = 98278400u,
			HairButton = 98278403u,
			EyebrowButton = 98278409u,
			BeardButton = 98278410u,
			BodyHairButton = 98278412u
		}

		/// <summary>
		/// Long panel heights chosen by SetLongPanelHeight; the scrollbar layout is 21 units taller
		/// (616 against 595).
		/// </summary>
		private const float kLongPanelHeightWithScrollbars = 616f;

		private const float kLongPanelHeightWithNoScrollbars = 595f;

		/// <summary>
		/// Layout that owns this window; Unload shuts it down and disposes it.
		/// </summary>
		private static Layout sPhysicalLayout = null;

		/// <summary>
		/// Null before Load and again after Unload.
		/// </summary>
		internal static CASPhysical gSingleton = null;

		/// <summary>
		/// Static, so it survives Unload and Load and a reopened panel returns to the last
		/// hair-related tab; it starts at Hair.
		/// </summary>
		public static CASPhysicalState sLastPhysicalState = CASPhysicalState.Hair;

		private Button mDoneButton;

		private Button mHairButton;

		private Button mEyebrowButton;

		private Button mBeardButton;

		private Button mBodyHairButton;

		private Window mLongPanel;

		private Window mShortPanel;

		private ICASUINode mActiveNode;

		private FadeEffect mFadeEffect;

		private float mFadeTime;

		/// <summary>
		/// State passed to the closing branch of SetState, read later by OnFadeFinished once the
		/// fade-out ends.
		/// </summary>
		private CASState mTargetState;

		public Button DoneButton => mDoneButton;

		public event UINodeShutdownCallback UINodeShutdown;

		internal static void Load()
		{
			ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("CASPhysical", 0u);
			sPhysicalLayout = UIManager.LoadLayoutAndAddToWindow(resourceKey, UICategory.CAS);
			// If the window with export ID 1 is not a CASPhysical, the cast leaves gSingleton
			// null.
			gSingleton = (sPhysicalLayout.GetWindowByExportID(1) as CASPhysical);
		}

		private static void Unload()
		{
			// The singleton is cleared first; later calls only clear it again, because the layout
			// check stops a second dispose.
			gSingleton = null;
			if (sPhysicalLayout != null)
			{
				sPhysicalLayout.Shutdown();
				sPhysicalLayout.Dispose();
				sPhysicalLayout = null;
			}
		}

		public CASPhysical(uint winHandle)
			: base(winHandle)
		{
		}

		public override void Init()
		{
			// Keeps the first FadeEffect and its authored duration. Activate may zero the duration
			// for fast transitions, and OnFadeFinished restores it from mFadeTime.
			foreach (object effect in base.EffectList)
			{
				mFadeEffect = (effect as FadeEffect);
				if (mFadeEffect != null)
				{
					mFadeTime = mFadeEffect.Duration;
					break;
				}
			}
			base.FadeTransitionFinished += OnFadeFinished;
			mDoneButton = (GetChildByID((uint)ControlIDs.DoneButton, true) as Button);
			mHairButton = (GetChildByID((uint)ControlIDs.HairButton, true) as Button);
			mEyebrowButton = (GetChildByID((uint)ControlIDs.EyebrowButton, true) as Button);
			mBeardButton = (GetChildByID((uint)ControlIDs.BeardButton, true) as Button);
			mBodyHairButton = (GetChildByID((uint)ControlIDs.BodyHairButton, true) as Button);
			mLongPanel = (GetChildByID((uint)ControlIDs.LongPanel, true) as Window);
			mShortPanel = (GetChildByID((uint)ControlIDs.ShortPanel, true) as Window);
			mDoneButton.Click += OnDoneButtonClick;
			mHairButton.Click += OnPhysicalNavigationButtonClick;
			mEyebrowButton.Click += OnPhysicalNavigationButtonClick;
			mBeardButton.Click += OnPhysicalNavigationButtonClick;
			mBodyHairButton.Click += OnPhysicalNavigationButtonClick;
			// AgeMask keeps only the age bits, so gender flags do not upset the comparisons below.
			CASAgeGenderFlags age = Responder.Instance.CASModel.Age & CASAgeGenderFlags.AgeMask;
			if (age == CASAgeGenderFlags.Toddler || age == CASAgeGenderFlags.Child)
			{
				mBeardButton.Visible = false;
			}
			bool isWerewolf = Responder.Instance.CASModel.CurrentOccultType == OccultTypes.Werewolf;
			bool isTeenOrOlder = age == CASAgeGenderFlags.Teen || age == CASAgeGenderFlags.YoungAdult || age == CASAgeGenderFlags.Adult || age == CASAgeGenderFlags.Elder;
			// Werewolves show body hair from child age up. Other sims lose it below teen age, and
			// for teens and older the layout's own visibility stands. A werewolf toddler therefore
			// gets no body-hair button.
			if (isWerewolf)
			{
				mBodyHairButton.Visible = isTeenOrOlder || age == CASAgeGenderFlags.Child;
			}
			else if (!isTeenOrOlder)
			{
				mBodyHairButton.Visible = false;
			}
		}

		public float SetHeight(float newHeight)
		{
			// Keeps the top-left corner and right edge and moves the bottom to top plus newHeight.
			// For example, a top of 100 with newHeight 500 puts the bottom at 600.
			Vector2 pt = new Vector2(mLongPanel.Area.BottomRight.x, mLongPanel.Area.TopLeft.y + newHeight);
			mLongPanel.Area = new Rect(mLongPanel.Area.TopLeft, pt);
			return newHeight;
		}

		public void SetShortPanelHeight(float height)
		{
			Rect area = mShortPanel.Area;
			area.Height = height;
			mShortPanel.Area = area;
		}

		public void SetLongPanelHeight(bool withScrollBars)
		{
			Rect area = mLongPanel.Area;
			area.Height = (withScrollBars ? kLongPanelHeightWithScrollbars : kLongPanelHeightWithNoScrollbars);
			mLongPanel.Area = area;
		}

		public void SetLongPanel(bool use)
		{
			// Exactly one of the two panels is visible after this call.
			mLongPanel.Visible = use;
			mShortPanel.Visible = !use;
		}

		private void OnDoneButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Each mode returns to its own top state's summary, as navigation clicks do.
			CASTopState topState = CASTopState.CreateASim;
			if (Responder.Instance.CASModel.CASMode == CASMode.Mirror)
			{
				topState = CASTopState.Mirror;
			}
			else if (Responder.Instance.CASModel.CASMode == CASMode.Dresser)
			{
				topState = CASTopState.Dresser;
			}
			else if (Responder.Instance.CASModel.CASMode == CASMode.Stylist)
			{
				topState = CASTopState.Stylist;
			}
			// The mid state is set to Summary, with the physical and clothing substates cleared to
			// None.
			CASController.Singleton.SetCurrentState(new CASState(topState, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None));
			eventArgs.Handled = true;
		}

		private void OnPhysicalNavigationButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// A sender that matches none of the four buttons leaves None.
			CASPhysicalState physicalState = CASPhysicalState.None;
			switch ((ControlIDs)sender.ID)
			{
			case ControlIDs.HairButton:
				physicalState = CASPhysicalState.Hair;
				break;
			case ControlIDs.EyebrowButton:
				physicalState = CASPhysicalState.Eyebrows;
				break;
			case ControlIDs.BeardButton:
				physicalState = CASPhysicalState.Beard;
				break;
			case ControlIDs.BodyHairButton:
				physicalState = CASPhysicalState.BodyHair;
				break;
			}
			// Mirror, Dresser and Stylist keep their own top state, and any other mode uses
			// CreateASim.
			CASTopState topState = CASTopState.CreateASim;
			if (Responder.Instance.CASModel.CASMode == CASMode.Mirror)
			{
				topState = CASTopState.Mirror;
			}
			else if (Responder.Instance.CASModel.CASMode == CASMode.Dresser)
			{
				topState = CASTopState.Dresser;
			}
			else if (Responder.Instance.CASModel.CASMode == CASMode.Stylist)
			{
				topState = CASTopState.Stylist;
			}
			CASController.Singleton.SetCurrentState(new CASState(topState, CASMidState.Physical, physicalState, CASClothingState.None));
			CASController.Singleton.Activate(fastTransition: true);
			eventArgs.Handled = true;
		}

		private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
		{
			// Hidden means the fade-out started by SetState has ended. Visible means a fade-in has
			// ended.
			if (!base.Visible)
			{
				if (this.UINodeShutdown != null)
				{
					this.UINodeShutdown(mTargetState);
				}
				// In the Dresser top state the controller is not reactivated here.
				if (mTargetState.mTopState != CASTopState.Dresser)
				{
					CASController.Singleton.Activate(fastTransition: false);
				}
				// The unload is deferred to a one-shot simulator task, so the layout is not torn
				// down from inside its own fade callback.
				Simulator.AddObject(new OneShotFunctionTask(Unload));
			}
			else
			{
				// Restores the duration that Activate may have set to zero for a fast transition.
				mFadeEffect.Duration = mFadeTime;
			}
			args.Handled = true;
		}

		public void SetState(CASState state)
		{
			mActiveNode = null;
			// Only non-zero states outside the face and basics group count as hair tabs. They
			// update sLastPhysicalState and select the matching button.
			if (state.mPhysicalState != 0 && state.mPhysicalState != CASPhysicalState.FacialDetailsSummary && state.mPhysicalState != CASPhysicalState.BasicsSummary && state.mPhysicalState != CASPhysicalState.HeadAndEars && state.mPhysicalState != CASPhysicalState.Eyes && state.mPhysicalState != CASPhysicalState.Nose && state.mPhysicalState != CASPhysicalState.Mouth && state.mPhysicalState != CASPhysicalState.Makeup && state.mPhysicalState != CASPhysicalState.Moles)
			{
				sLastPhysicalState = state.mPhysicalState;
				// Any state that passes the filter but is not one of the four tabs selects the
				// Hair button.
				ControlIDs wantID = ControlIDs.HairButton;
				switch (sLastPhysicalState)
				{
				case CASPhysicalState.Hair:
					wantID = ControlIDs.HairButton;
					break;
				case CASPhysicalState.Eyebrows:
					wantID = ControlIDs.EyebrowButton;
					break;
				case CASPhysicalState.Beard:
					wantID = ControlIDs.BeardButton;
					break;
				case CASPhysicalState.BodyHair:
					wantID = ControlIDs.BodyHairButton;
					break;
				}
				Button button = GetChildByID((uint)wantID, true) as Button;
				if (button != null)
				{
					button.Selected = true;
				}
			}
			switch (state.mPhysicalState)
			{
			case CASPhysicalState.BasicsSummary:
			{
				// Makes this panel the controller's current node, then redirects to the remembered
				// tab. If that tab's button is hidden, such as Beard for a child, the redirect
				// goes to Hair. The top state is always CreateASim here.
				CASController.Singleton.mCurrUINode = this;
				CASController.Singleton.SetFullbodyCam(value: true);
				CASPhysicalState mLastPhysicalState = sLastPhysicalState;
				bool buttonHidden = false;
				switch (mLastPhysicalState)
				{
				case CASPhysicalState.Beard:
					buttonHidden = !mBeardButton.Visible;
					break;
				case CASPhysicalState.BodyHair:
					buttonHidden = !mBodyHairButton.Visible;
					break;
				}
				if (buttonHidden)
				{
					mLastPhysicalState = CASPhysicalState.Hair;
				}
				CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateASim, CASMidState.Physical, mLastPhysicalState, CASClothingState.None));
				break;
			}
			case CASPhysicalState.Hair:
				// Each child panel is loaded once. Subscribing SetState to its shutdown lets this
				// panel route whatever state the child leaves for.
				if (CASHair.gSingleton == null)
				{
					CASHair.Load();
					CASHair.gSingleton.UINodeShutdown += SetState;
				}
				mActiveNode = CASHair.gSingleton;
				CASHair.gSingleton.SetState(state);
				break;
			case CASPhysicalState.Eyebrows:
				if (CASEyebrows.gSingleton == null)
				{
					CASEyebrows.Load();
					CASEyebrows.gSingleton.UINodeShutdown += SetState;
				}
				mActiveNode = CASEyebrows.gSingleton;
				CASEyebrows.gSingleton.SetState(state);
				break;
			case CASPhysicalState.Beard:
				if (CASBeard.gSingleton == null)
				{
					CASBeard.Load();
					CASBeard.gSingleton.UINodeShutdown += SetState;
				}
				mActiveNode = CASBeard.gSingleton;
				CASBeard.gSingleton.SetState(state);
				break;
			case CASPhysicalState.BodyHair:
				if (CASBodyHair.gSingleton == null)
				{
					CASBodyHair.Load();
					CASBodyHair.gSingleton.UINodeShutdown += SetState;
				}
				mActiveNode = CASBodyHair.gSingleton;
				CASBodyHair.gSingleton.SetState(state);
				break;
			// Every other state leaves this panel. If it is visible and has a fade effect, hiding
			// it starts the fade and OnFadeFinished finishes the work. Otherwise the notification,
			// reactivation and unload happen at once.
			default:
				Audio.StartSound("ui_hardwindow_close");
				mTargetState = state;
				if (mFadeEffect != null && base.Visible)
				{
					base.Visible = false;
					break;
				}
				if (this.UINodeShutdown != null)
				{
					this.UINodeShutdown(state);
				}
				CASController.Singleton.Activate(fastTransition: false);
				Unload();
				break;
			}
		}

		public void Activate(bool fastTransition)
		{
			// A fast transition zeroes the fade duration before showing, so the window appears at
			// once; OnFadeFinished later restores the duration.
			if (!base.Visible)
			{
				if (fastTransition && mFadeEffect != null)
				{
					mFadeEffect.Duration = 0f;
				}
				base.Visible = true;
			}
			if (mActiveNode != null)
			{
				mActiveNode.Activate(fastTransition);
			}
			// The open sound plays on every call, even when the window was already visible.
			Audio.StartSound("ui_hardwindow_open");
		}
	}
}
