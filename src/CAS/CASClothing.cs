/*
 * Runs the clothing panel of the Create-a-Sim editor. Each category button sets the model's outfit
 * category and moves the panel to the matching clothing state. CASClothing keeps its buttons in
 * step with the model through the OnSimOutfitCategoryChanged event. It also loads a
 * CASClothingCategory child node on demand and passes states down to it, and it receives that
 * child's shutdown states back through SetState. Load must run before the singleton is used. A
 * None state closes the panel, either at once or after its fade, and then unloads the layout.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.UI.CAS
{
	public class CASClothing : Window, ICASUINode
	{
		/// <summary>
		/// Members without a value take the previous one plus one, so FormalButton is 98288899 and
		/// OuterwearButton is 98288903. CareerButton restarts at 98288905, which makes NakedButton
		/// 98288906. The click handler casts the sender's ID to this enum, so these values must
		/// match the literal IDs that Init looks up.
		/// </summary>
		private enum ControlIDs : uint
		{
			EverydayButton = 98288898u,
			FormalButton,
			SleepwearButton,
			SwimwearButton,
			ExerciseButton,
			OuterwearButton,
			CareerButton = 98288905u,
			NakedButton,
			DoneButton = 98278400u
		}

		/// <summary>
		/// Holds the loaded layout. Unload uses null here to mean there is nothing left to shut
		/// down or dispose.
		/// </summary>
		private static Layout sClothingLayout = null;

		private Button mEverydayButton;

		private Button mFormalButton;

		private Button mSleepwearButton;

		private Button mSwimwearButton;

		private Button mExerciseButton;

		private Button mOuterwearButton;

		private Button mCareerButton;

		private Button mNakedButton;

		/// <summary>
		/// Holds the child node that Activate forwards to. SetState clears it first and sets it
		/// again only for states handled by the clothing-category node.
		/// </summary>
		private ICASUINode mActiveNode;

		/// <summary>
		/// Holds the first FadeEffect found in the window's effect list, if there is one. When it
		/// is null, SetState closes the panel without waiting for a fade.
		/// </summary>
		private FadeEffect mFadeEffect;

		/// <summary>
		/// Keeps the fade's normal duration so OnFadeFinished can restore it after Activate has
		/// zeroed it for a fast transition.
		/// </summary>
		private float mFadeTime;

		/// <summary>
		/// Stores the None state passed to SetState so OnFadeFinished can hand it to UINodeShutdown
		/// once the fade-out completes.
		/// </summary>
		private CASState mTargetState;

		internal static CASClothing gSingleton = null;

		/// <summary>
		/// Sets the lower bound in SetHeight. Smaller requests are raised to this value.
		/// </summary>
		private static float kMinHeight = 525f;

		public event UINodeShutdownCallback UINodeShutdown;

		/// <summary>
		/// Loads the layout and takes the window exported with ID 1 as the singleton. That window's
		/// Init runs as part of the layout load and wires its controls.
		/// </summary>
		internal static void Load()
		{
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CASClothing", 0u);
			sClothingLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);
			gSingleton = (sClothingLayout.GetWindowByExportID(1) as CASClothing);
		}

		/// <summary>
		/// Detaches the model handler through gSingleton before disposing the layout, then clears
		/// the singleton so the next SetState caller must Load again.
		/// </summary>
		private static void Unload()
		{
			if (sClothingLayout != null)
			{
				Responder.Instance.CASModel.OnSimOutfitCategoryChanged -= new SimOutfitCategoryChanged(gSingleton.OnSimOutfitCategoryChanged);
				sClothingLayout.Shutdown();
				sClothingLayout.Dispose();
				sClothingLayout = null;
			}
			gSingleton = null;
		}

		/// <summary>
		/// Maps a model outfit category to the panel state. For example, Athletic becomes Exercise
		/// and Formalwear becomes Formal. Any category not listed here yields None.
		/// </summary>
		public static CASClothingState CASClothingStateFromOutfitCategory(OutfitCategories outfitCategory)
		{
			OutfitCategories outfitCategories = outfitCategory;
			if (outfitCategories == OutfitCategories.Career)
			{
				return CASClothingState.Career;
			}
			if (outfitCategories == OutfitCategories.Outerwear)
			{
				return CASClothingState.Outerwear;
			}
			switch (outfitCategories)
			{
			case OutfitCategories.Everyday:
				return CASClothingState.Everyday;
			case OutfitCategories.Formalwear:
				return CASClothingState.Formal;
			case OutfitCategories.Sleepwear:
				return CASClothingState.Sleepwear;
			case OutfitCategories.Athletic:
				return CASClothingState.Exercise;
			case OutfitCategories.Swimwear:
				return CASClothingState.Swimwear;
			case OutfitCategories.Naked:
				return CASClothingState.Naked;
			default:
				return CASClothingState.None;
			}
		}

		public CASClothing(uint winHandle) : base(winHandle)
		{
		}

		/// <summary>
		/// Uses the first FadeEffect it finds and stops searching, so the saved duration belongs to
		/// that effect alone.
		/// </summary>
		public override void Init()
		{
			foreach (EffectBase current in EffectList)
			{
				this.mFadeEffect = (current as FadeEffect);
				if (this.mFadeEffect != null)
				{
					this.mFadeTime = this.mFadeEffect.Duration;
					break;
				}
			}
			FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(OnFadeFinished);
			Button button = GetChildByID(98278400u, true) as Button;
			button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDoneButtonClick);
			mEverydayButton = (GetChildByID(98288898u, true) as Button);
			mFormalButton = (GetChildByID(98288899u, true) as Button);
			mSleepwearButton = (GetChildByID(98288900u, true) as Button);
			mSwimwearButton = (GetChildByID(98288901u, true) as Button);
			mExerciseButton = (GetChildByID(98288902u, true) as Button);
			mOuterwearButton = (GetChildByID(98288903u, true) as Button);
			mCareerButton = (GetChildByID(98288905u, true) as Button);
			mNakedButton = (GetChildByID(98288906u, true) as Button);
			mEverydayButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnClothingCategoryButtonClick);
			mFormalButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnClothingCategoryButtonClick);
			mSleepwearButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnClothingCategoryButtonClick);
			mSwimwearButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnClothingCategoryButtonClick);
			mExerciseButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnClothingCategoryButtonClick);
			mOuterwearButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnClothingCategoryButtonClick);
			mCareerButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnClothingCategoryButtonClick);
			mNakedButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnClothingCategoryButtonClick);
			SetCareerVisibility(CASController.Singleton.AccessCareer);
			// Toddlers get no Exercise, Swimwear or Naked buttons. SetState's Summary case moves a
			// toddler out of those categories to match.
			bool isToddler = Responder.Instance.CASModel.Age == CASAgeGenderFlags.Toddler;
			if (isToddler)
			{
				mExerciseButton.Visible = false;
				mSwimwearButton.Visible = false;
				mNakedButton.Visible = false;
			}
			// The Naked button is also hidden whenever this flag is zero, whatever the age.
			if (CASDresserSheet.kEditNaked == 0)
			{
				mNakedButton.Visible = false;
			}
			// When ProductVersion.EP8 is installed, the Outerwear button is shown. For a toddler
			// it takes the area of the hidden Exercise button so that no gap is left.
			if (GameUtils.IsInstalled(ProductVersion.EP8))
			{
				mOuterwearButton.Visible = true;
				if (isToddler)
				{
					mOuterwearButton.Area = mExerciseButton.Area;
				}
			}
			// From here on, a model category change from any source updates this panel. SetState's
			// None case and Unload remove this subscription.
			Responder.Instance.CASModel.OnSimOutfitCategoryChanged += new SimOutfitCategoryChanged(OnSimOutfitCategoryChanged);
		}

		/// <summary>
		/// Clears every button's selection and then selects at most one. None and Summary select
		/// nothing.
		/// </summary>
		private void UpdateState(CASClothingState state)
		{
			Button button = null;
			mEverydayButton.Selected = false;
			mFormalButton.Selected = false;
			mSleepwearButton.Selected = false;
			mSwimwearButton.Selected = false;
			mExerciseButton.Selected = false;
			mOuterwearButton.Selected = false;
			mCareerButton.Selected = false;
			mNakedButton.Selected = false;
			switch (state)
			{
			case CASClothingState.Everyday:
				button = mEverydayButton;
				break;
			case CASClothingState.Formal:
				button = mFormalButton;
				break;
			case CASClothingState.Sleepwear:
				button = mSleepwearButton;
				break;
			case CASClothingState.Swimwear:
				button = mSwimwearButton;
				break;
			case CASClothingState.Exercise:
				button = mExerciseButton;
				break;
			case CASClothingState.Outerwear:
				button = mOuterwearButton;
				break;
			case CASClothingState.Career:
				button = mCareerButton;
				break;
			case CASClothingState.Naked:
				button = mNakedButton;
				break;
			}
			if (button != null)
			{
				button.Selected = true;
			}
		}

		private void OnDoneButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Asks the controller for the Create-a-Sim summary with no clothing state. Leaving the
			// clothing mid-state is expected to bring a None state back to this node.
			CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateASim, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None));
			eventArgs.Handled = true;
		}

		private void OnClothingCategoryButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// The event is marked handled first, so the early returns below still consume the
			// click.
			eventArgs.Handled = true;
			CASClothingState state = CASClothingState.None;
			switch ((CASClothing.ControlIDs)sender.ID)
			{
			case CASClothing.ControlIDs.EverydayButton:
				state = CASClothingState.Everyday;
				// Clicking the category that is already current returns before any model or state
				// change, so the panel stays as it is.
				if (Responder.Instance.CASModel.OutfitCategory == OutfitCategories.Everyday)
				{
					return;
				}
				Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Everyday;
				break;
			case CASClothing.ControlIDs.FormalButton:
				state = CASClothingState.Formal;
				if (Responder.Instance.CASModel.OutfitCategory == OutfitCategories.Formalwear)
				{
					return;
				}
				Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Formalwear;
				break;
			case CASClothing.ControlIDs.SleepwearButton:
				state = CASClothingState.Sleepwear;
				if (Responder.Instance.CASModel.OutfitCategory == OutfitCategories.Sleepwear)
				{
					return;
				}
				Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Sleepwear;
				break;
			case CASClothing.ControlIDs.SwimwearButton:
				state = CASClothingState.Swimwear;
				if (Responder.Instance.CASModel.OutfitCategory == OutfitCategories.Swimwear)
				{
					return;
				}
				Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Swimwear;
				break;
			case CASClothing.ControlIDs.ExerciseButton:
				state = CASClothingState.Exercise;
				if (Responder.Instance.CASModel.OutfitCategory == OutfitCategories.Athletic)
				{
					return;
				}
				Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Athletic;
				break;
			case CASClothing.ControlIDs.OuterwearButton:
				state = CASClothingState.Outerwear;
				if (Responder.Instance.CASModel.OutfitCategory == OutfitCategories.Outerwear)
				{
					return;
				}
				Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Outerwear;
				break;
			case CASClothing.ControlIDs.CareerButton:
				state = CASClothingState.Career;
				if (Responder.Instance.CASModel.OutfitCategory == OutfitCategories.Career)
				{
					return;
				}
				Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Career;
				break;
			case CASClothing.ControlIDs.NakedButton:
				state = CASClothingState.Naked;
				if (Responder.Instance.CASModel.OutfitCategory == OutfitCategories.Naked)
				{
					return;
				}
				Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Naked;
				break;
			}
			// A new category always opens on the Tops type category before the child node receives
			// the state.
			CASClothingCategory.CurrentTypeCategory = CASClothingCategory.Category.Tops;
			SetState(new CASState(CASTopState.CreateASim, CASMidState.Clothing, CASPhysicalState.None, state));
		}

		private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
		{
			if (!Visible)
			{
				if (UINodeShutdown != null)
				{
					// Passes on the None state stored by SetState, so the parent sees the state
					// that was actually requested.
					UINodeShutdown(this.mTargetState);
				}
				CASController.Singleton.Activate(false);
				// The unload is deferred to a one-shot simulator task instead of running inside
				// this fade callback.
				Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(new Function(CASClothing.Unload)));
			}
			else
			{
				// A fade-in has ended, so the duration Activate may have set to zero is put back
				// to its saved value.
				this.mFadeEffect.Duration = this.mFadeTime;
			}
			args.Handled = true;
		}

		/// <summary>
		/// Converts the new category, refreshes the sim's thumbnail, sets the controller state,
		/// reactivates it and then updates the button selection.
		/// </summary>
		private void OnSimOutfitCategoryChanged(OutfitCategories outfitCategory)
		{
			CASClothingState state = CASClothing.CASClothingStateFromOutfitCategory(outfitCategory);
			CASPuck.Instance.OnDynamicUpdateCurrentSimThumbnail();
			CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateASim, CASMidState.Clothing, CASPhysicalState.None, state));
			CASController.Singleton.Activate(true);
			UpdateState(state);
		}

		/// <summary>
		/// Example: a request of 400 becomes 525. The bottom edge moves to top plus 525, and 525 is
		/// returned so the caller knows the height that was applied.
		/// </summary>
		public float SetHeight(float newHeight)
		{
			if (newHeight < CASClothing.kMinHeight)
			{
				newHeight = CASClothing.kMinHeight;
			}
			Vector2 bottomRight = new Vector2(this.Area.BottomRight.x, this.Area.TopLeft.y + newHeight);
			this.Area = new Rect(this.Area.TopLeft, bottomRight);
			return newHeight;
		}

		public void SetCareerVisibility(bool visible)
		{
			mCareerButton.Visible = visible;
		}

		/// <summary>
		/// Accepts the states routed through the controller as well as those returned by the child
		/// node's shutdown, since it is subscribed to that event.
		/// </summary>
		public void SetState(CASState state)
		{
			this.mActiveNode = null;
			switch (state.mClothingState)
			{
			case CASClothingState.None:
				Sims3.SimIFace.Audio.StartSound("ui_hardwindow_close");
				// Detaches now, so category changes during the fade-out do not push new states.
				// Unload removes the same handler again, which has no effect on an event that no
				// longer holds it.
				Responder.Instance.CASModel.OnSimOutfitCategoryChanged -= new SimOutfitCategoryChanged(OnSimOutfitCategoryChanged);
				this.mTargetState = state;
				// Closes at once when there is no fade or the panel is already hidden. Otherwise
				// hiding starts the fade-out, and OnFadeFinished finishes the shutdown.
				if (this.mFadeEffect == null || !Visible)
				{
					if (UINodeShutdown != null)
					{
						UINodeShutdown(state);
					}
					CASController.Singleton.Activate(false);
					CASClothing.Unload();
					return;
				}
				Visible = false;
				return;
			case CASClothingState.Summary:
			{
				// Summary makes this node current and turns it into a concrete clothing state
				// taken from the model's category, sent back through the controller.
				CASController.Singleton.mCurrUINode = this;
				CASController.Singleton.SetTopCam(true);
				bool isToddler = Responder.Instance.CASModel.Age == CASAgeGenderFlags.Toddler;
				CASClothingState cASClothingState = CASClothing.CASClothingStateFromOutfitCategory(Responder.Instance.CASModel.OutfitCategory);
				// If a toddler is in Swimwear, Naked or Athletic, both the state and the model are
				// reset to Everyday, because Init hides those buttons for toddlers.
				if (isToddler)
				{
					OutfitCategories outfitCategory = Responder.Instance.CASModel.OutfitCategory;
					if (outfitCategory == OutfitCategories.Swimwear || outfitCategory == OutfitCategories.Naked || outfitCategory == OutfitCategories.Athletic)
					{
						cASClothingState = CASClothingState.Everyday;
						Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Everyday;
					}
				}
				CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateASim, CASMidState.Clothing, CASPhysicalState.None, cASClothingState));
				return;
			}
			}
			// The child node is loaded only once per lifetime of this panel. Its shutdown comes
			// back into SetState, so a state it passes on on closing is handled here.
			if (CASClothingCategory.gSingleton == null)
			{
				CASClothingCategory.Load();
				CASClothingCategory.gSingleton.UINodeShutdown += new UINodeShutdownCallback(SetState);
			}
			this.mActiveNode = CASClothingCategory.gSingleton;
			UpdateState(state.mClothingState);
			CASClothingCategory.gSingleton.SetState(state);
		}

		/// <summary>
		/// Showing the window starts its fade-in. Forwarding to the active node lets the child
		/// appear together with this panel.
		/// </summary>
		public void Activate(bool fastTransition)
		{
			if (!Visible)
			{
				if (fastTransition && this.mFadeEffect != null)
				{
					// A zero duration makes the fade instant. OnFadeFinished restores mFadeTime
					// when the fade-in completes.
					this.mFadeEffect.Duration = 0f;
				}
				Visible = true;
			}
			if (this.mActiveNode != null)
			{
				this.mActiveNode.Activate(fastTransition);
			}
			Sims3.SimIFace.Audio.StartSound("ui_hardwindow_open");
		}
	}
}
