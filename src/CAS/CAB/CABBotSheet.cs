/*
 * Top-level sheet of bot creation that routes CAS states to child sheets. SetState looks at the
 * top state first. Leaving for the family screen, the designer or a load screen notifies
 * UINodeShutdown listeners and unloads at once. Switching to CreateASim, CCMAdvanced or
 * FBDAdvanced notifies and hides. Any other top state shows the puck and dispatches on the mid
 * state, where each case lights its navigation button and lazily loads the basics, body, head,
 * arms or legs sheet, subscribing this SetState to the child's UINodeShutdown so the state a child
 * closes with comes back here. SetStateFromID only asks the controller for a new CreateABot state.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS.CAB
{
	public class CABBotSheet : CASSheetWindow, ICASUINode
	{
		private enum ControlIDs : uint
		{
			BasicsButton = 7827456u,
			HeadButton = 7827457u,
			BodyButton = 7827458u,
			LegsButton = 7827459u,
			ArmsButton = 7827460u,
			BasicsFButton = 7827463u,
			BasicsText = 7827472u,
			HeadText = 7827473u,
			BodyText = 7827474u,
			LegsText = 7827475u,
			ArmsText = 7827476u,
			RandomizeButton = 7827634u,
			TempDesignButton = 7827635u
		}

		private static Layout sBotSheetLayout;

		private Dictionary<CASAgeGenderFlags, WindowBase> mSpeciesButtonPanels = new Dictionary<CASAgeGenderFlags, WindowBase>();

		internal static CABBotSheet gSingleton;

		private UINodeShutdownCallback ll;

		public event UINodeShutdownCallback UINodeShutdown
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				ll += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				ll -= value;
			}
		}

		protected override uint ButtonStart => 7827456u;

		protected override uint ButtonEnd => 7827456u;

		protected override uint CaptionStart => 7827472u;

		protected override uint CaptionEnd => 7827476u;

		protected override uint SecondaryButton => 7827463u;

		protected override CASTopState TopState => CASTopState.CreateABot;

		protected override void InternalUnload()
		{
			Unload();
		}

		protected override void SetStateFromID(uint id)
		{
			// Only the five navigation ids map to states, with the primary and secondary basics
			// buttons sharing one. Any other id is ignored.
			ControlIDs controlIDs = (ControlIDs)id;
			switch (controlIDs)
			{
			case ControlIDs.BasicsButton:
			case ControlIDs.BasicsFButton:
				CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateABot, CASMidState.Basics, CASPhysicalState.None, CASClothingState.None));
				break;
			case ControlIDs.HeadButton:
				CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateABot, CASMidState.CABHead, CASPhysicalState.None, CASClothingState.None));
				break;
			case ControlIDs.ArmsButton:
				CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateABot, CASMidState.CABArms, CASPhysicalState.None, CASClothingState.None));
				break;
			case ControlIDs.BodyButton:
				CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateABot, CASMidState.CABBody, CASPhysicalState.None, CASClothingState.None));
				break;
			case ControlIDs.LegsButton:
				CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateABot, CASMidState.CABLegs, CASPhysicalState.None, CASClothingState.None));
				break;
			}
		}

		internal static void Load()
		{
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CABBotSheet", 0u);
			sBotSheetLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);
			gSingleton = (sBotSheetLayout.GetWindowByExportID(1) as CABBotSheet);
		}

		private static void Unload()
		{
			gSingleton = null;
			if (sBotSheetLayout != null)
			{
				sBotSheetLayout.Shutdown();
				sBotSheetLayout.Dispose();
				sBotSheetLayout = null;
			}
		}

		public CABBotSheet(uint winHandle)
			: base(winHandle)
		{
		}

		public override void Init()
		{
			base.Init();
			// Whatever base.Init placed in mButtons is kept, and the list is padded with nulls up
			// to five entries so indices 1 to 4 can be assigned directly. For example, if the list
			// holds one button, four nulls are appended. Index 0 is left as it was.
			int lastButtonIndex = 4;
			while (mButtons.Count <= lastButtonIndex)
			{
				mButtons.Add(null);
			}
			// The fixed slots are head 1, body 2, legs 3 and arms 4. SetButtonsAndState and
			// SetState index mButtons with these same numbers, so all three must stay in step.
			Button button = GetChildByID(7827458u, true) as Button;
			InitButton(button);
			mButtons[2] = button;
			button = (GetChildByID(7827457u, true) as Button);
			InitButton(button);
			mButtons[1] = button;
			button = (GetChildByID(7827460u, true) as Button);
			InitButton(button);
			mButtons[4] = button;
			button = (GetChildByID(7827459u, true) as Button);
			InitButton(button);
			mButtons[3] = button;
			Button toolButton = GetChildByID(7827634u, true) as Button;
			toolButton.Click += OnRandomizeSimClick;
			toolButton.EffectFinished += OnRandomizeButtonEffectFinished;
			toolButton = (GetChildByID(7827635u, true) as Button);
			toolButton.Click += OnDesignModeClick;
		}

		private void OnRandomizeSimClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Responder.Instance.CASModel.RequestRandomizeRobot();
			CASPuck.ShowInputBlocker();
		}

		private void OnRandomizeButtonEffectFinished(WindowBase sender, UIHandledEventArgs args)
		{
			args.Handled = true;
		}

		public void SetButtonsAndState(CASState state)
		{
			Button button = null;
			switch (state.mMidState)
			{
			case CASMidState.Basics:
				// Basics selects the primary basics button when it is visible and the secondary
				// one otherwise. Mid states without a button leave nothing selected, and no click
				// is replayed.
				button = (mButtons[0].Visible ? mButtons[0] : mSecondaryButton);
				break;
			case CASMidState.CABHead:
				button = mButtons[1];
				break;
			case CASMidState.CABArms:
				button = mButtons[4];
				break;
			case CASMidState.CABLegs:
				button = mButtons[3];
				break;
			case CASMidState.CABBody:
				button = mButtons[2];
				break;
			}
			if (button != null)
			{
				button.Selected = true;
				UIButtonClickEventArgs clickArgs = new UIButtonClickEventArgs();
				// A click with fresh event args is passed through the base navigation handler, so
				// the same handling runs as for a user click.
				OnNavigationButtonClick(button, clickArgs);
			}
		}

		private void OnDesignModeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// The tool follows the toggle's selected state. Turning it on moves to the bot Summary
			// state with the full-body camera. Turning it off returns to the state of the last
			// navigation button through SetStateFromID, and does nothing if no button was pressed.
			CASCompositorController.Instance.DesignModeToolActive = eventArgs.ButtonSelected;
			if (eventArgs.ButtonSelected)
			{
				Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.ClickingOnTextureCompositor);
				CASController singleton = CASController.Singleton;
				singleton.SetCurrentState(new CASState(CASTopState.CreateABot, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None));
				singleton.SetFullbodyCam(true);
			}
			else if (mPrevNavigationButton != null)
			{
				SetStateFromID(mPrevNavigationButton.ID);
			}
		}

		protected override void OnSimPreviewChange(int index)
		{
			base.OnSimPreviewChange(index);
		}

		private void OnInTransitionFinished(WindowBase sender, UIHandledEventArgs args)
		{
			if (sender == this && base.Visible)
			{
				// The handler removes itself, so it runs once per Activate, and only for this
				// window's own effect while the window is visible. It then activates the current
				// child without a fast transition.
				base.EffectFinished -= OnInTransitionFinished;
				if (mActiveChild != null)
				{
					mActiveChild.Activate(false);
				}
			}
		}

		public void SetState(CASState state)
		{
			// The child reference is cleared first and set again only by the mid-state cases that
			// load a child. Summary and every closing branch therefore leave no child to activate.
			mActiveChild = null;
			if (state.mTopState == CASTopState.FamilyScreen)
			{
				if (ll != null)
				{
					ll(state);
				}
				Unload();
			}
			else if (state.mTopState == CASTopState.Designer)
			{
				Responder.Instance.CASModel.SimsVisible(true);
				CASPuck.Instance.ShowSkewer(false, false);
				if (ll != null)
				{
					ll(state);
				}
				Unload();
			}
			else if (state.mTopState == CASTopState.LoadSim || state.mTopState == CASTopState.LoadRobot)
			{
				if (ll != null)
				{
					ll(state);
				}
				Unload();
			}
			else if (state.mTopState == CASTopState.CreateASim || state.mTopState == CASTopState.CCMAdvanced || state.mTopState == CASTopState.FBDAdvanced)
			{
				if (state.mTopState == CASTopState.CreateASim)
				{
					// AutoVisible is cleared only when going to CreateASim. The else branch below
					// reads it before setting it back to true, so the next return to bot states
					// does not force gSingleton visible.
					CASSheetWindow.AutoVisible = false;
				}
				Responder.Instance.CASModel.SimsVisible(true);
				if (ll != null)
				{
					ll(state);
				}
				// When the sheet is visible, hiding starts the transition and nothing is unloaded
				// here; when it is already hidden, the layout is unloaded directly.
				if (base.Visible)
				{
					base.Visible = false;
				}
				else
				{
					Unload();
				}
			}
			else
			{
				Responder.Instance.CASModel.SimsVisible(true);
				CASPuck.gSingleton.Visible = true;
				CASController.Singleton.SimSelectionModeEnabled = true;
				if (CASSheetWindow.AutoVisible && gSingleton != null)
				{
					gSingleton.Visible = true;
				}
				CASSheetWindow.AutoVisible = true;
				CASPuck.Instance.ShowSkewer(true, false);
				// Clothing is remapped to Summary before dispatch, so it takes the Summary path.
				if (state.mMidState == CASMidState.Clothing)
				{
					state.mMidState = CASMidState.Summary;
				}
				switch (state.mMidState)
				{
				// A None mid state closes this sheet as the family-screen branch does: listeners
				// are notified, then the layout is unloaded.
				case CASMidState.None:
					if (ll != null)
					{
						ll(state);
					}
					Unload();
					break;
				case CASMidState.Summary:
					CASController.Singleton.mCurrUINode = this;
					CASController.Singleton.SetFullbodyCam(true);
					// Summary clears the highlighted navigation button and refreshes the button
					// info, with no child sheet.
					ActivateButton(null);
					UpdateButtonInfo();
					break;
				case CASMidState.Basics:
				{
					ActivateButton(mButtons[0]);
					// Subscribing only right after Load keeps one handler per loaded child. Once a
					// child unloads and clears its gSingleton, as CABBodySheet.Unload does, the
					// next visit loads it again and subscribes again.
					if (CABBasicsSheet.gSingleton == null)
					{
						CABBasicsSheet.Load();
						CABBasicsSheet.gSingleton.UINodeShutdown += SetState;
					}
					mActiveChild = CABBasicsSheet.gSingleton;
					CABBasicsSheet.gSingleton.SetState(state);
					break;
				}
				case CASMidState.CABBody:
				{
					ActivateButton(mButtons[2]);
					if (CABBodySheet.gSingleton == null)
					{
						CABBodySheet.Load();
						CABBodySheet.gSingleton.UINodeShutdown += SetState;
					}
					mActiveChild = CABBodySheet.gSingleton;
					CABBodySheet.gSingleton.SetState(state);
					break;
				}
				case CASMidState.CABHead:
				{
					ActivateButton(mButtons[1]);
					if (CABHeadSheet.gSingleton == null)
					{
						CABHeadSheet.Load();
						CABHeadSheet.gSingleton.UINodeShutdown += SetState;
					}
					mActiveChild = CABHeadSheet.gSingleton;
					CABHeadSheet.gSingleton.SetState(state);
					break;
				}
				case CASMidState.CABArms:
				{
					ActivateButton(mButtons[4]);
					if (CABArmsSheet.gSingleton == null)
					{
						CABArmsSheet.Load();
						CABArmsSheet.gSingleton.UINodeShutdown += SetState;
					}
					mActiveChild = CABArmsSheet.gSingleton;
					CABArmsSheet.gSingleton.SetState(state);
					break;
				}
				case CASMidState.CABLegs:
				{
					ActivateButton(mButtons[3]);
					if (CABLegsSheet.gSingleton == null)
					{
						CABLegsSheet.Load();
						CABLegsSheet.gSingleton.UINodeShutdown += SetState;
					}
					mActiveChild = CABLegsSheet.gSingleton;
					CABLegsSheet.gSingleton.SetState(state);
					break;
				}
				}
			}
		}

		public void Activate(bool fastTransition)
		{
			DoTransition(fastTransition);
			// With a fast transition the child is activated right away. Otherwise, if the sheet
			// was hidden and no CASLoadSim is open, it is made visible and OnInTransitionFinished
			// activates the child when the in effect ends; removing before adding avoids a second
			// handler if Activate runs twice before then.
			if (fastTransition && mActiveChild != null)
			{
				mActiveChild.Activate(true);
			}
			if (CASLoadSim.gSingleton == null && !base.Visible)
			{
				base.Visible = true;
				base.EffectFinished -= OnInTransitionFinished;
				base.EffectFinished += OnInTransitionFinished;
			}
		}
	}
}
