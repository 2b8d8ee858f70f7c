/*
 * Runs the head-and-ears facial panel with two tabs: a basics tab with a presets grid and an
 * advanced tab. The advanced tab has five slider grids (chin, cheek, jaw, ear, misc), and one
 * filter button per grid selects which is shown. Init finds the controls, fills the grids through
 * the base class populate helpers and clears the preset selection whenever randomize, undo or redo
 * changes the face. SetState keeps the panel current for the HeadAndEars physical state. On
 * leaving, it notifies shutdown listeners and either fades out, unloading once the fade ends, or
 * unloads at once. It unloads at once when the next state is another facial panel.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
	public class CASHeadEars : CASFacialBlendPanel, ICASUINode
	{
		private enum ControlIDs : uint
		{
			BasicsTab = 98284289u,
			AdvancedTab = 98284290u,
			BasicsPanel = 98284304u,
			PresetsGrid = 98284306u,
			AdvancedPanel = 98284320u,
			ChinButton = 98286369u,
			CheekButton = 98286370u,
			JawButton = 98286371u,
			EarButton = 98286372u,
			MiscButton = 98286373u,
			EarGrid = 98284337u,
			ChinGrid = 98286385u,
			CheekGrid = 98286401u,
			JawGrid = 98286417u,
			MiscGrid = 98286433u,
			EarText = 98284338u,
			ChinText = 98286386u,
			CheekText = 98286402u,
			JawText = 98286418u,
			MiscText = 98286434u
		}

		private ItemGrid mPresetsGrid;

		private ItemGrid mEarGrid;

		private ItemGrid mChinGrid;

		private ItemGrid mCheekGrid;

		private ItemGrid mJawGrid;

		private ItemGrid mMiscGrid;

		private Text mEarText;

		private Text mChinText;

		private Text mCheekText;

		private Text mJawText;

		private Text mMiscText;

		private Window mBasicsPanel;

		private Window mAdvancedPanel;

		private static Layout sHeadEarsLayout;

		internal static CASHeadEars gSingleton;

		private FadeEffect mFadeEffect;

		private float mFadeTime;

		private UINodeShutdownCallback OnUINodeShutdown;

		/// <summary>
		/// Loads the "CASHeadEars" layout into the CAS category and takes export ID 1 as the
		/// singleton.
		/// </summary>
		internal static void Load()
		{
			ResourceKey key = ResourceKey.CreateUILayoutKey("CASHeadEars", 0u);
			sHeadEarsLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.CAS);
			gSingleton = (sHeadEarsLayout.GetWindowByExportID(1) as CASHeadEars);
		}

		/// <summary>
		/// Clears the singleton, then shuts down and disposes the layout. Null checks make repeated
		/// calls do nothing.
		/// </summary>
		private static void Unload()
		{
			if (gSingleton != null)
			{
				gSingleton = null;
			}
			if (sHeadEarsLayout != null)
			{
				sHeadEarsLayout.Shutdown();
				sHeadEarsLayout.Dispose();
				sHeadEarsLayout = null;
			}
		}

		public CASHeadEars(uint winHandle)
			: base(winHandle)
		{
		}

		/// <summary>
		/// The fade effect is found and its duration stored before base.Init runs. As in the loop's
		/// assignment pattern, mFadeEffect stays null when no effect is a FadeEffect.
		/// </summary>
		public override void Init()
		{
			foreach (EffectBase effect in EffectList)
			{
				mFadeEffect = (effect as FadeEffect);
				if (mFadeEffect != null)
				{
					mFadeTime = mFadeEffect.Duration;
					break;
				}
			}
			FadeTransitionFinished += OnFadeFinished;
			base.Init();
			// One button variable is reused for all five filters. Each grid starts visible only if
			// its filter button is already selected, and each text label copies its grid's
			// visibility.
			Button filterButton = GetChildByID(98286369u, true) as Button;
			filterButton.Click += OnFilterClick;
			mChinGrid = (GetChildByID(98286385u, true) as ItemGrid);
			mChinGrid.Visible = filterButton.Selected;
			mChinText = (GetChildByID(98286386u, true) as Text);
			mChinText.Visible = mChinGrid.Visible;
			filterButton = (GetChildByID(98286370u, true) as Button);
			filterButton.Click += OnFilterClick;
			mCheekGrid = (GetChildByID(98286401u, true) as ItemGrid);
			mCheekGrid.Visible = filterButton.Selected;
			mCheekText = (GetChildByID(98286402u, true) as Text);
			mCheekText.Visible = mCheekGrid.Visible;
			filterButton = (GetChildByID(98286371u, true) as Button);
			filterButton.Click += OnFilterClick;
			mJawGrid = (GetChildByID(98286417u, true) as ItemGrid);
			mJawGrid.Visible = filterButton.Selected;
			mJawText = (GetChildByID(98286418u, true) as Text);
			mJawText.Visible = mJawGrid.Visible;
			filterButton = (GetChildByID(98286372u, true) as Button);
			filterButton.Click += OnFilterClick;
			mEarGrid = (GetChildByID(98284337u, true) as ItemGrid);
			mEarGrid.Visible = filterButton.Selected;
			mEarText = (GetChildByID(98284338u, true) as Text);
			mEarText.Visible = mEarGrid.Visible;
			filterButton = (GetChildByID(98286373u, true) as Button);
			filterButton.Click += OnFilterClick;
			mMiscGrid = (GetChildByID(98286433u, true) as ItemGrid);
			mMiscGrid.Visible = filterButton.Selected;
			mMiscText = (GetChildByID(98286434u, true) as Text);
			mMiscText.Visible = mMiscGrid.Visible;
			mPresetsGrid = (GetChildByID(98284306u, true) as ItemGrid);
			mPresetsGrid.ItemClicked += OnPresetsGridSelect;
			// The presets grid forces cell tooltips when the controller's DebugTooltips is set.
			mPresetsGrid.ForceCellTooltips = CASController.Singleton.DebugTooltips;
			mBasicsPanel = (GetChildByID(98284304u, true) as Window);
			mAdvancedPanel = (GetChildByID(98284320u, true) as Window);
			Button b = (GetChildByID(98284289u, true) as Button);
			b.Click += OnButtonTabClick;
			b = (GetChildByID(98284290u, true) as Button);
			b.Click += OnButtonTabClick;
			mEarGrid = (GetChildByID(98284337u, true) as ItemGrid);
			// The misc grid gets two categories, EarsMisc and EarsPointiness, so pointiness
			// sliders appear under the misc filter. The ear grid gets only EarsSize.
			PopulateSliderGrid(mMiscGrid, FacialBlendRegions.HeadEars, FacialBlendCategories.EarsMisc);
			PopulateSliderGrid(mMiscGrid, FacialBlendRegions.HeadEars, FacialBlendCategories.EarsPointiness);
			PopulateSliderGrid(mEarGrid, FacialBlendRegions.HeadEars, FacialBlendCategories.EarsSize);
			PopulateSliderGrid(mChinGrid, FacialBlendRegions.HeadEars, FacialBlendCategories.Chin);
			PopulateSliderGrid(mCheekGrid, FacialBlendRegions.HeadEars, FacialBlendCategories.Cheekbones);
			PopulateSliderGrid(mJawGrid, FacialBlendRegions.HeadEars, FacialBlendCategories.JawShape);
			PopulatePresetsGrid(mPresetsGrid, FacialBlend.PresetFacialRegions.HeadAndEars);
			// -1 leaves no preset selected after the grid is filled.
			mPresetsGrid.SelectedItem = -1;
			// Init reads CASFacialDetails.gSingleton without a null check, so that panel must
			// already be loaded. Its short-panel height follows whether the advanced tab is
			// visible.
			CASFacialDetails.gSingleton.SetLongPanel(false);
			CASFacialDetails.gSingleton.SetShortPanelHeight(mAdvancedPanel.Visible);
			// Subscribed here and removed in Dispose, so the model does not keep calling a
			// disposed panel.
			Responder.Instance.CASModel.OnSimFaceRandomized += OnSimFaceRandomized;
		}

		public override void Dispose()
		{
			Responder.Instance.CASModel.OnSimFaceRandomized -= OnSimFaceRandomized;
			base.Dispose();
		}

		/// <summary>
		/// After a randomized face no preset stays marked as selected.
		/// </summary>
		private void OnSimFaceRandomized()
		{
			mPresetsGrid.SelectedItem = -1;
		}

		private void OnTabSelect(TabControl oldTab, TabControl newTab)
		{
			UpdateSlidersFromData();
		}

		/// <summary>
		/// Undo and redo change the face outside the presets grid, so the preset selection is
		/// cleared, as it is after randomizing.
		/// </summary>
		private void OnUndo()
		{
			mPresetsGrid.SelectedItem = -1;
		}

		private void OnRedo()
		{
			mPresetsGrid.SelectedItem = -1;
		}

		/// <summary>
		/// Only the grid whose filter ID matches the sender is shown, and each label follows its
		/// grid. For example, the Jaw button (98286371) shows mJawGrid and mJawText and hides the
		/// other four pairs.
		/// </summary>
		private void OnFilterClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			mMiscGrid.Visible = (sender.ID == 98286373u);
			mEarGrid.Visible = (sender.ID == 98286372u);
			mChinGrid.Visible = (sender.ID == 98286369u);
			mCheekGrid.Visible = (sender.ID == 98286370u);
			mJawGrid.Visible = (sender.ID == 98286371u);
			mChinText.Visible = mChinGrid.Visible;
			mCheekText.Visible = mCheekGrid.Visible;
			mJawText.Visible = mJawGrid.Visible;
			mEarText.Visible = mEarGrid.Visible;
			mMiscText.Visible = mMiscGrid.Visible;
		}

		/// <summary>
		/// A hidden window means a fade-out ended, so unloading is queued as a one-shot task. After
		/// a fade-in, the stored duration is restored. The character sheet's randomize-face button
		/// is shown unless the model reports that a transformed werewolf is being edited.
		/// </summary>
		private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
		{
			if (!Visible)
			{
				Simulator.AddObject(new OneShotFunctionTask(Unload));
				return;
			}
			mFadeEffect.Duration = mFadeTime;
			if (CASCharacterSheet.gSingleton != null)
			{
				Button randomizeFaceButton = CASCharacterSheet.gSingleton.RandomizeFaceButton;
				if (randomizeFaceButton != null)
				{
					randomizeFaceButton.Visible = !Responder.Instance.CASModel.CurrentlyEditingTransformedWerewolf();
				}
			}
		}

		/// <summary>
		/// Shows the panel matching the clicked tab's ID and resizes the facial details panel for
		/// the advanced or short layout.
		/// </summary>
		private void OnButtonTabClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			mBasicsPanel.Visible = (sender.ID == 98284289u);
			mAdvancedPanel.Visible = (sender.ID == 98284290u);
			CASFacialDetails.gSingleton.SetShortPanelHeight(mAdvancedPanel.Visible);
		}

		/// <summary>
		/// For HeadAndEars the panel becomes the controller's current node, and undo and redo are
		/// re-subscribed by removing and then adding, so the handlers never stack.
		/// </summary>
		public void SetState(CASState state)
		{
			CASPhysicalState mPhysicalState = state.mPhysicalState;
			if (mPhysicalState == CASPhysicalState.HeadAndEars)
			{
				CASController.Singleton.mCurrUINode = this;
				Responder.Instance.CASModel.UndoSelected -= OnUndo;
				Responder.Instance.CASModel.RedoSelected -= OnRedo;
				Responder.Instance.CASModel.UndoSelected += OnUndo;
				Responder.Instance.CASModel.RedoSelected += OnRedo;
				return;
			}
			// For any other state the panel unsubscribes from undo and redo and passes the new
			// state to the shutdown listeners before closing.
			Responder.Instance.CASModel.UndoSelected -= OnUndo;
			Responder.Instance.CASModel.RedoSelected -= OnRedo;
			if (OnUINodeShutdown != null)
			{
				OnUINodeShutdown(state);
			}
			// When leaving for an unlisted state, the panel fades out if it has a fade effect and
			// is visible, and unloads when the fade ends. When leaving for Eyes, Mouth, Nose, Jaw,
			// Moles or Makeup, or when no fade applies, it falls through to Unload immediately.
			switch (state.mPhysicalState)
			{
			default:
				if (mFadeEffect != null && Visible)
				{
					Visible = false;
					return;
				}
				break;
			case CASPhysicalState.HeadAndEars:
			case CASPhysicalState.Eyes:
			case CASPhysicalState.Mouth:
			case CASPhysicalState.Nose:
			case CASPhysicalState.Jaw:
			case CASPhysicalState.Moles:
			case CASPhysicalState.Makeup:
				break;
			}
			Unload();
		}

		/// <summary>
		/// A fast transition sets the fade duration to zero and a normal one restores it, then the
		/// panel is shown.
		/// </summary>
		public void Activate(bool fastTransition)
		{
			if (mFadeEffect != null)
			{
				if (fastTransition)
				{
					mFadeEffect.Duration = 0f;
				}
				else
				{
					mFadeEffect.Duration = mFadeTime;
				}
			}
			Visible = true;
		}

		/// <summary>
		/// The event uses custom accessors over a private delegate field, which SetState invokes
		/// directly.
		/// </summary>
		public event UINodeShutdownCallback UINodeShutdown
		{
			add
			{
				OnUINodeShutdown = (UINodeShutdownCallback)Delegate.Combine(OnUINodeShutdown, value);
			}
			remove
			{
				OnUINodeShutdown = (UINodeShutdownCallback)Delegate.Remove(OnUINodeShutdown, value);
			}
		}
	}
}
