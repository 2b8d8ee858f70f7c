/*
 * Runs the dresser's clothing panel, which lets the user pick among up to three outfits of the
 * current category, add one or delete one. Four model events keep the outfit buttons, the
 * per-outfit delete buttons and the add button's position in step with the model, and Dispose
 * detaches them. State changes pass through SetState: None closes the panel, at once or after a
 * fade, and Summary is turned into a concrete clothing state. Other states go to a lazily loaded
 * CASClothingCategory node. Load must run first to create the singleton.
 */
using System;
using System.Collections;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.UI.CAS
{
	public class CASDresserClothing : Window, ICASUINode
	{
		/// <summary>
		/// The outfit buttons run 98288898 to 98288900 and the delete buttons run 98288914 to
		/// 98288916, by implicit increment. The click handlers turn an ID into an outfit index by
		/// subtracting the first ID of each run.
		/// </summary>
		private enum ControlIDs : uint
		{
			OutfitButton1 = 98288898u,
			OutfitButton2,
			OutfitButton3,
			CloseButton1 = 98288914u,
			CloseButton2,
			CloseButton3,
			AddOutfitButton = 98192648u,
			DoneButton = 98278400u,
			DefaultCareerText = 215108992u
		}

		private Button mAddOutfitButton;

		private Text mDefaultText;

		/// <summary>
		/// Both arrays have three slots, one per outfit position. The loops below are bounded by
		/// this count of three.
		/// </summary>
		private Button[] mOutfitButtons = new Button[3];

		private Button[] mDeleteOutfitButtons = new Button[3];

		/// <summary>
		/// Holds the outfit count of the category last read by UpdateOutfitButtons.
		/// UpdateOutfitDeleteButtons uses it to decide whether deleting is allowed.
		/// </summary>
		private int mNumOutfits;

		/// <summary>
		/// Holds the vertical gap between the add button and the third outfit button in the layout.
		/// It is reapplied below whichever outfit button is the last one visible.
		/// </summary>
		private float mAddOutfitButtonOffset;

		private ICASUINode mActiveNode;

		private FadeEffect mFadeEffect;

		private float mFadeTime;

		private CASState mTargetState;

		private static Layout sClothingLayout;

		internal static CASDresserClothing gSingleton;

		public event UINodeShutdownCallback UINodeShutdown;

		internal static void Load()
		{
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CASDresserClothing", 0u);
			sClothingLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);
			gSingleton = (sClothingLayout.GetWindowByExportID(1) as CASDresserClothing);
		}

		/// <summary>
		/// Clears the singleton before disposing the layout, so the next SetState caller finds it
		/// null and must Load again.
		/// </summary>
		private static void Unload()
		{
			gSingleton = null;
			if (sClothingLayout != null)
			{
				sClothingLayout.Shutdown();
				sClothingLayout.Dispose();
				sClothingLayout = null;
			}
		}

		public CASDresserClothing(uint winHandle) : base(winHandle)
		{
		}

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
			mDefaultText = (GetChildByID(215108992u, true) as Text);
			if (mDefaultText != null)
			{
				mDefaultText.Visible = false;
			}
			// Looks up each outfit and delete button by adding the index to the first ID, and
			// pre-selects the button of the model's current outfit index.
			for (uint outfitIndex = 0u; outfitIndex < 3u; outfitIndex++)
			{
				this.mOutfitButtons[(int)outfitIndex] = (GetChildByID(98288898u + outfitIndex, true) as Button);
				mOutfitButtons[(int)outfitIndex].Click += new UIEventHandler<UIButtonClickEventArgs>(OnOutfitButtonClick);
				this.mDeleteOutfitButtons[(int)outfitIndex] = (GetChildByID(98288914u + outfitIndex, true) as Button);
				mDeleteOutfitButtons[(int)outfitIndex].Click += new UIEventHandler<UIButtonClickEventArgs>(OnOutfitDeleteButtonClick);
				if ((long)((ulong)outfitIndex) == Responder.Instance.CASModel.OutfitIndex)
				{
					this.mOutfitButtons[(int)outfitIndex].Selected = true;
				}
			}
			mAddOutfitButton = (GetChildByID(98192648u, true) as Button);
			mAddOutfitButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAddOutfitButtonClick);
			// Measured before UpdateOutfitButtons moves anything, so the layout's own spacing is
			// captured.
			mAddOutfitButtonOffset = mAddOutfitButton.Position.y - mOutfitButtons[2].Position.y;
			// When a uniform is being edited, no add button is offered.
			if (Responder.Instance.CASModel.IsEditingUniform)
			{
				mAddOutfitButton.Visible = false;
			}
			Responder.Instance.CASModel.OnSimOutfitCategoryChanged += new SimOutfitCategoryChanged(OnSimOutfitCategoryChanged);
			Responder.Instance.CASModel.OnSimOutfitIndexChanged += new SimOutfitIndexChanged(OnSimOutfitIndexChanged);
			Responder.Instance.CASModel.OnCASPartAdded += new CASPartAdded(OnCASPartAdded);
			Responder.Instance.CASModel.OnSimOutfitRemoved += new SimOutfitRemoved(OnSimOutfitRemoved);
			UpdateOutfitButtons(Responder.Instance.CASModel.OutfitCategory);
			UpdateOutfitDeleteButtons(Responder.Instance.CASModel.OutfitIndex);
		}

		public override void Dispose()
		{
			// Removes the four handlers added in Init before the window is disposed, so the model
			// stops calling into it.
			Responder.Instance.CASModel.OnSimOutfitCategoryChanged -= new SimOutfitCategoryChanged(OnSimOutfitCategoryChanged);
			Responder.Instance.CASModel.OnSimOutfitIndexChanged -= new SimOutfitIndexChanged(OnSimOutfitIndexChanged);
			Responder.Instance.CASModel.OnCASPartAdded -= new CASPartAdded(OnCASPartAdded);
			Responder.Instance.CASModel.OnSimOutfitRemoved -= new SimOutfitRemoved(OnSimOutfitRemoved);
			base.Dispose();
		}

		private void OnDoneButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			CASController.Singleton.SetCurrentState(new CASState(CASTopState.Dresser, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None));
			eventArgs.Handled = true;
		}

		/// <summary>
		/// Rebuilds the buttons for the new category and selects the model's outfit index. That
		/// index must be 0 to 2 here, or the array access fails.
		/// </summary>
		private void OnSimOutfitCategoryChanged(OutfitCategories outfitCategory)
		{
			UpdateOutfitButtons(outfitCategory);
			Button[] outfitButtons = mOutfitButtons;
			for (int i = 0; i < outfitButtons.Length; i++)
			{
				Button button = outfitButtons[i];
				button.Selected = false;
			}
			mOutfitButtons[(int)Responder.Instance.CASModel.OutfitIndex].Selected = true;
			CASClothingState cASClothingState = CASClothing.CASClothingStateFromOutfitCategory(outfitCategory);
			if (mDefaultText != null)
			{
				mDefaultText.Visible = false;
			}
			// Shows the delete button of the first outfit only, whatever index was selected above.
			UpdateOutfitDeleteButtons(0);
			CASPuck.Instance.OnDynamicUpdateCurrentSimThumbnail();
			CASController.Singleton.SetCurrentState(new CASState(CASTopState.Dresser, CASMidState.Clothing, CASPhysicalState.None, cASClothingState));
			CASController.Singleton.Activate(true);
			CASDresserSheet.UpdateCategory(outfitCategory);
		}

		private void OnSimOutfitIndexChanged(int index)
		{
			// Indexes outside the three button slots are ignored, and no selection or visibility
			// is changed.
			if (index < 0 || index >= mOutfitButtons.Length)
			{
				return;
			}
			Button[] outfitButtons = mOutfitButtons;
			for (int i = 0; i < outfitButtons.Length; i++)
			{
				Button button = outfitButtons[i];
				button.Selected = false;
			}
			ICASModel cASModel = Responder.Instance.CASModel;
			if (mDefaultText != null)
			{
				// The default-career text is shown only for the first outfit of the Career
				// category.
				if (index == 0 && cASModel.OutfitCategory == OutfitCategories.Career)
				{
					mDefaultText.Visible = true;
				}
				else
				{
					mDefaultText.Visible = false;
				}
			}
			mOutfitButtons[index].Selected = true;
			CASController.Singleton.Activate(true);
			UpdateOutfitButtons(Responder.Instance.CASModel.OutfitCategory);
			UpdateOutfitDeleteButtons(index);
			// Unlike the category handler, this one checks that the puck exists before refreshing
			// the thumbnail.
			if (CASPuck.Instance != null)
			{
				CASPuck.Instance.OnDynamicUpdateCurrentSimThumbnail();
			}
		}

		private void OnSimOutfitRemoved()
		{
			ICASModel cASModel = Responder.Instance.CASModel;
			UpdateOutfitButtons(cASModel.OutfitCategory);
			UpdateOutfitDeleteButtons((int)cASModel.OutfitIndex);
		}

		private void OnCASPartAdded(CASPart part)
		{
		}

		/// <summary>
		/// Example: a sender ID of 98288900 gives outfit index 2. Setting the model's index is
		/// expected to raise OnSimOutfitIndexChanged, which updates the selection.
		/// </summary>
		private void OnOutfitButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			ICASModel cASModel = Responder.Instance.CASModel;
			int outfitIndex = (int)(sender.ID - 98288898u);
			cASModel.OutfitIndex = outfitIndex;
			UpdateOutfitDeleteButtons(outfitIndex);
			eventArgs.Handled = true;
		}

		private void OnOutfitDeleteButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			ICASModel cASModel = Responder.Instance.CASModel;
			// Example: a sender ID of 98288915 gives index 1. After the removal request, the
			// buttons are rebuilt and the delete button moves to the first outfit.
			int outfitIndex = (int)(sender.ID - 98288914u);
			int firstOutfit = 0;
			cASModel.RequestRemoveOutfit(cASModel.OutfitCategory, outfitIndex, true);
			UpdateOutfitButtons(cASModel.OutfitCategory);
			UpdateOutfitDeleteButtons(firstOutfit);
			eventArgs.Handled = true;
		}

		private void OnAddOutfitButtonClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			ICASModel cASModel = Responder.Instance.CASModel;
			cASModel.RequestAddSelectOutfit(cASModel.OutfitCategory);
		}

		/// <summary>
		/// The controller is not deactivated when the target top state is Stylist. In every other
		/// case, shutdown ends with deactivation and a deferred unload.
		/// </summary>
		private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
		{
			if (!Visible)
			{
				if (UINodeShutdown != null)
				{
					UINodeShutdown(this.mTargetState);
				}
				if (this.mTargetState.mTopState != CASTopState.Stylist)
				{
					CASController.Singleton.Activate(false);
				}
				Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(new Function(CASDresserClothing.Unload)));
				return;
			}
			// A fade-in has ended, so the normal duration is restored after a fast Activate.
			this.mFadeEffect.Duration = this.mFadeTime;
		}

		private void UpdateOutfitButtons(OutfitCategories outfitCategory)
		{
			ICASModel cASModel = Responder.Instance.CASModel;
			// When the category has no outfits, one is added and the list is read again, so at
			// least one button is normally visible.
			ArrayList outfits = cASModel.GetOutfits(outfitCategory);
			this.mNumOutfits = outfits.Count;
			if (this.mNumOutfits == 0)
			{
				cASModel.AddOutfit(cASModel.OutfitCategory);
				outfits = cASModel.GetOutfits(outfitCategory);
				this.mNumOutfits = outfits.Count;
			}
			float lastButtonTop = 0f;
			// Shows one button per outfit up to three and tags each with its SimOutfit. Example:
			// with two outfits, buttons 0 and 1 show and button 2 is hidden.
			for (uint outfitIndex = 0u; outfitIndex < 3u; outfitIndex += 1u)
			{
				if ((long)((ulong)outfitIndex) < this.mNumOutfits)
				{
					SimOutfit simOutfit = outfits[(int)outfitIndex] as SimOutfit;
					mOutfitButtons[(int)outfitIndex].Visible = true;
					mOutfitButtons[(int)outfitIndex].Tag = simOutfit;
					lastButtonTop = mOutfitButtons[(int)outfitIndex].Position.y;
				}
				else
				{
					mOutfitButtons[(int)outfitIndex].Visible = false;
				}
			}
			// Adding is allowed only below three outfits. The add button is placed at the last
			// visible button's top plus the saved gap.
			mAddOutfitButton.Enabled = (outfits.Count < 3);
			mAddOutfitButton.Position = new Vector2(mAddOutfitButton.Position.x, lastButtonTop + mAddOutfitButtonOffset);
		}

		/// <summary>
		/// Shows only the delete button at the given index. An index outside 0 to 2 hides them all.
		/// All three are disabled when there is a single outfit, so the last outfit cannot be
		/// deleted.
		/// </summary>
		private void UpdateOutfitDeleteButtons(int index)
		{
			for (int i = 0; i < this.mDeleteOutfitButtons.Length; i++)
			{
				this.mDeleteOutfitButtons[i].Visible = (i == index);
				this.mDeleteOutfitButtons[i].Enabled = (this.mNumOutfits > 1);
			}
		}

		public void SetState(CASState state)
		{
			this.mActiveNode = null;
			switch (state.mClothingState)
			{
			// Stores the None state for OnFadeFinished. It closes at once when there is no fade or
			// the panel is hidden, and otherwise starts the fade-out.
			case CASClothingState.None:
				this.mTargetState = state;
				if (this.mFadeEffect == null || !Visible)
				{
					if (UINodeShutdown != null)
					{
						UINodeShutdown(state);
					}
					CASController.Singleton.Activate(false);
					CASDresserClothing.Unload();
					return;
				}
				Visible = false;
				return;
			case CASClothingState.Summary:
			{
				// Summary makes this node current and sends back a Dresser clothing state derived
				// from the model's category, without the toddler remapping that CASClothing
				// applies.
				CASController.Singleton.mCurrUINode = this;
				CASController.Singleton.SetTopCam(true);
				CASClothingState cASClothingState = CASClothing.CASClothingStateFromOutfitCategory(Responder.Instance.CASModel.OutfitCategory);
				CASController.Singleton.SetCurrentState(new CASState(CASTopState.Dresser, CASMidState.Clothing, CASPhysicalState.None, cASClothingState));
				return;
			}
			}
			// Loads the category node once and routes its shutdown state back into this SetState.
			// Button selection is left to the model event handlers.
			if (CASClothingCategory.gSingleton == null)
			{
				CASClothingCategory.Load();
				CASClothingCategory.gSingleton.UINodeShutdown += new UINodeShutdownCallback(SetState);
			}
			this.mActiveNode = CASClothingCategory.gSingleton;
			CASClothingCategory.gSingleton.SetState(state);
		}

		/// <summary>
		/// Showing the window starts its fade-in, which is made instant for fast transitions, and
		/// the active child node is activated with the same setting.
		/// </summary>
		public void Activate(bool fastTransition)
		{
			if (!Visible)
			{
				if (fastTransition && this.mFadeEffect != null)
				{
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
