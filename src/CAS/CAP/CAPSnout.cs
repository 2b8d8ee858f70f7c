/*
 * Snout panel of pet creation, offering facial-blend presets, a species-specific button into the
 * advanced editor and, for every species but horses, a skin-tone slider with its ramp image. Init
 * wires the controls and model events. Slider drags send skin-tone requests to the CAS model,
 * while undo, redo, random faces and species changes clear or refill the preset selection.
 * SetState keeps the panel for the Snout physical state; for any other state it notifies
 * UINodeShutdown listeners and unloads, fading out only when leaving the facial and body states.
 * The three public static helpers read the current model rather than panel fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using static Sims3.SimIFace.FacialBlend;

namespace Sims3.UI.CAS.CAP
{
	public class CAPSnout : CASFacialBlendPanel, ICASUINode
	{
		private enum ControlIDs : uint
		{
			PresetsGrid = 2326311425u,
			AdvancedModeButtonDog = 2326311426u,
			AdvancedModeButtonCat = 2326311427u,
			AdvancedModeButtonHorse = 2326311428u,
			SkinToneWindow = 2326311440u,
			SkinToneCustomContentIcon = 2326311441u,
			SkinToneSlider = 2326311446u,
			SkinToneRamp = 2326311447u
		}

		private static Layout sCAPSnoutLayout;

		private ItemGrid mPresetsGrid;

		private Button mAdvancedModeButton;

		private Slider mSkinToneSlider;

		private CustomContentIcon mSkinToneCustomContentIcon;

		private Window mSkinToneRamp;

		internal static CAPSnout gSingleton;

		private FadeEffect mFadeEffect;

		private float mFadeTime;

		/// <summary>
		/// Current skin tone as a fraction of the slider range. New slider values are compared
		/// against it, so an unchanged position sends no request.
		/// </summary>
		private float mSkin;

		/// <summary>
		/// True from mouse-down until the first value change of a drag. It is passed to
		/// RequestSkinTone with that first change and read on mouse-up to tell whether the drag
		/// changed anything.
		/// </summary>
		private bool mFirstSliderChange;

		private UINodeShutdownCallback lk;

		public event UINodeShutdownCallback UINodeShutdown
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				lk += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				lk -= value;
			}
		}

		internal static void Load()
		{
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CAPSnout", 0u);
			sCAPSnoutLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);
			gSingleton = (sCAPSnoutLayout.GetWindowByExportID(1) as CAPSnout);
		}

		private static void Unload()
		{
			if (gSingleton != null)
			{
				gSingleton = null;
			}
			if (sCAPSnoutLayout != null)
			{
				sCAPSnoutLayout.Shutdown();
				sCAPSnoutLayout.Dispose();
				sCAPSnoutLayout = null;
			}
		}

		public CAPSnout(uint winHandle)
			: base(winHandle)
		{
		}

		public override void Init()
		{
			// The fade effect is looked up before base.Init runs, and its designed duration is
			// kept so Activate can zero it and OnFadeFinished can restore it.
			foreach (object item in EffectList)
			{
				mFadeEffect = (item as FadeEffect);
				if (mFadeEffect != null)
				{
					mFadeTime = mFadeEffect.Duration;
					break;
				}
			}
			FadeTransitionFinished += OnFadeFinished;
			base.Init();
			ICASModel casModel = Responder.Instance.CASModel;
			// Horse and Cat each have their own advanced-mode button; every other species uses the
			// dog button.
			switch (casModel.Species)
			{
			case CASAgeGenderFlags.Horse:
				mAdvancedModeButton = (GetChildByID(2326311428u, true) as Button);
				break;
			case CASAgeGenderFlags.Cat:
				mAdvancedModeButton = (GetChildByID(2326311427u, true) as Button);
				break;
			default:
				mAdvancedModeButton = (GetChildByID(2326311426u, true) as Button);
				break;
			}
			mAdvancedModeButton.Visible = true;
			mAdvancedModeButton.Click += OnAdvancedModeClick;
			mPresetsGrid = (GetChildByID(2326311425u, true) as ItemGrid);
			mPresetsGrid.ItemClicked += OnPresetsGridSelect;
			mPresetsGrid.ForceCellTooltips = CASController.Singleton.DebugTooltips;
			// Horses get no skin-tone controls: the window is hidden and SetLongPanel receives
			// false.
			bool hasSkinTone = casModel.Species != CASAgeGenderFlags.Horse;
			WindowBase skinToneWindow = GetChildByID(2326311440u, true);
			if (hasSkinTone)
			{
				mSkinToneSlider = (skinToneWindow.GetChildByID(2326311446u, true) as Slider);
				mSkinToneSlider.SliderValueChange += OnSkinToneSliderChanged;
				mSkinToneSlider.MouseDown += OnSliderMouseDown;
				mSkinToneSlider.MouseUp += OnSliderMouseUp;
				mSkinToneRamp = (skinToneWindow.GetChildByID(2326311447u, true) as Window);
				mSkinToneCustomContentIcon = (skinToneWindow.GetChildByID(2326311441u, true) as CustomContentIcon);
				mSkin = casModel.GetSkinTone();
				// The model's tone is scaled onto the integer slider; with a maximum of 100, for
				// example, a tone of 0.42 gives the value 42. ValidatePetSkinTone may switch the
				// model to another ramp before the ramp image is drawn.
				mSkinToneSlider.Value = (int)Math.Round((double)(mSkin * (float)kSliderMaxFloat));
				ResourceKey skinToneRampKey = ValidatePetSkinTone(mSkin);
				SetSkinToneRamp(skinToneRampKey, mSkinToneCustomContentIcon, null, mSkinToneRamp);
			}
			else
			{
				skinToneWindow.Visible = false;
			}
			casModel.OnSimFaceRandomized += OnSimFaceRandomized;
			casModel.OnSimSpeciesChanged += OnSimSpeciesChanged;
			PopulatePresetsGrid(mPresetsGrid, (PresetFacialRegions)2032134);
			// -1 leaves no preset highlighted after the grid is filled.
			mPresetsGrid.SelectedItem = -1;
			CAPFBDBasic.gSingleton.SetLongPanel(hasSkinTone);
		}

		public override void Dispose()
		{
			Responder.Instance.CASModel.OnSimFaceRandomized -= OnSimFaceRandomized;
			Responder.Instance.CASModel.OnSimSpeciesChanged -= OnSimSpeciesChanged;
			base.Dispose();
		}

		private void OnSimSpeciesChanged(CASAgeGenderFlags species)
		{
			PopulatePresetsGrid(mPresetsGrid, (PresetFacialRegions)2032134);
			mPresetsGrid.SelectedItem = -1;
		}

		private void OnSkinToneSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			Slider slider = sender as Slider;
			if (slider != null)
			{
				// This reverses the scaling in Init: with a maximum of 100, the value 37 gives
				// 0.37. A request is sent only when the result differs from mSkin, and the ramp
				// key is retyped with the same type id used by the static helpers before the pixel
				// at that tone is picked.
				float skin = (float)slider.Value / (float)kSliderMaxFloat;
				if (skin != mSkin)
				{
					ICASModel casModel = Responder.Instance.CASModel;
					IUIManager uiManager = (IUIManager)AppDomain.CurrentDomain.GetData("UIManager");
					mSkin = skin;
					ResourceKey skinToneRampKey = CASUtils.GetSkinToneRampKey(casModel.GetSkinToneKey());
					skinToneRampKey.TypeId = 796721156u;
					uiManager.PickPixel(skinToneRampKey, mSkin, mSkin);
					casModel.RequestSkinTone(mSkin, mFirstSliderChange);
					// Only the first change of a drag carries true; later changes in the same drag
					// carry false.
					mFirstSliderChange = false;
				}
			}
		}

		private void OnSliderMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			// OnBodyTypeChanged fires on release only when a value change has cleared the flag. A
			// press and release without movement leaves the flag true, so nothing fires.
			if (!mFirstSliderChange && CASController.Singleton.OnBodyTypeChanged != null)
			{
				CASController.Singleton.OnBodyTypeChanged();
			}
			mFirstSliderChange = false;
		}

		private void OnSliderMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			mFirstSliderChange = true;
		}

		private void OnSimFaceRandomized()
		{
			mPresetsGrid.SelectedItem = -1;
		}

		private void OnAdvancedModeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			CAPFBDAdvanced.sStartState = CASPhysicalState.Snout;
			CASController.Singleton.SetCurrentState(new CASState(CASTopState.FBDAdvanced, CASMidState.None, CASPhysicalState.None, CASClothingState.None));
			eventArgs.Handled = true;
		}

		private void OnUndo()
		{
			mPresetsGrid.SelectedItem = -1;
		}

		private void OnRedo()
		{
			mPresetsGrid.SelectedItem = -1;
		}

		private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
		{
			if (!Visible)
			{
				// A panel that is hidden when the fade ends is closing, so Unload is queued as a
				// one-shot simulator task. A finished fade-in restores the duration and shows the
				// pet sheet's randomize-shape button.
				Simulator.AddObject(new OneShotFunctionTask(Unload));
			}
			else
			{
				mFadeEffect.Duration = mFadeTime;
				Button randomizeShapeButton = CAPPetSheet.gSingleton.RandomizeShapeButton;
				randomizeShapeButton.Visible = true;
			}
		}

		public static void PopulateSkinToneGrid(ItemGrid skinToneGrid)
		{
			IUIManager uiManager = (IUIManager)AppDomain.CurrentDomain.GetData("UIManager");
			ICASModel casModel = Responder.Instance.CASModel;
			List<ResourceKey> skinToneRamps = casModel.GetSkinToneRamps();
			// The grid is emptied even when the model returns no ramps. Each ramp with a valid
			// ramp key gets a preset window from a freshly loaded layout, tinted with the ramp's
			// centre pixel at (0.5, 0.5). The ramp with the fixed instance id is skipped, and each
			// cell keeps the original key rather than the ramp key.
			skinToneGrid.Clear();
			if (skinToneRamps != null)
			{
				ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CASSkinTonePreset", 0u);
				ResourceKey rampKey = default(ResourceKey);
				foreach (ResourceKey item in skinToneRamps)
				{
					if (item.InstanceId == 5388694181538607522uL)
					{
						continue;
					}
					rampKey = CASUtils.GetSkinToneRampKey(item);
					if (!(rampKey == ResourceKey.kInvalidResourceKey))
					{
						rampKey.TypeId = 796721156u;
						Window presetWindow = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1) as Window;
						if (presetWindow == null)
						{
							continue;
						}
						Color color = uiManager.PickPixel(rampKey, 0.5f, 0.5f);
						Window swatch = presetWindow.GetChildByID(2u, true) as Window;
						if (swatch != null)
						{
							swatch.ShadeColor = color;
						}
						CustomContentIcon icon = presetWindow.GetChildByID(3u, true) as CustomContentIcon;
						if (icon != null)
						{
							icon.ContentType = UIUtils.GetCustomContentType(item);
						}
						skinToneGrid.AddItem(new ItemGridCellItem(presetWindow, item));
					}
				}
			}
		}

		public static void SetSkinToneRamp(ResourceKey myKey, CustomContentIcon customIcon, Window swatchWindow, Window rampWindow)
		{
			// An instance id of 0 makes this do nothing. The colour is sampled at (tone, tone)
			// using the model's current tone rather than a value passed in. The swatch window and
			// the ramp window are each optional.
			if (myKey.InstanceId != 0)
			{
				IUIManager uiManager = (IUIManager)AppDomain.CurrentDomain.GetData("UIManager");
				ResourceKey skinToneRampKey = CASUtils.GetSkinToneRampKey(myKey);
				if (!(skinToneRampKey == ResourceKey.kInvalidResourceKey))
				{
					customIcon.ContentType = UIUtils.GetCustomContentType(myKey);
					skinToneRampKey.TypeId = 796721156u;
					float skinTone = Responder.Instance.CASModel.GetSkinTone();
					Color shadeColor = uiManager.PickPixel(skinToneRampKey, skinTone, skinTone);
					if (swatchWindow != null)
					{
						swatchWindow.ShadeColor = shadeColor;
					}
					if (rampWindow != null)
					{
						ImageDrawable drawable = rampWindow.Drawable as ImageDrawable;
						if (drawable != null)
						{
							drawable.Image = UIManager.LoadUIImage(skinToneRampKey);
							rampWindow.Invalidate();
						}
					}
				}
			}
		}

		public static ResourceKey ValidatePetSkinTone(float skinValue)
		{
			// Humans and horses keep whatever key the model has. Other species must use the ramp
			// with the fixed instance id: when the current key is invalid or different, that ramp
			// is looked up among the model's ramps, forced with skinValue as its amount, and
			// returned. If it is not found, the current key is returned unchanged.
			ICASModel casModel = Responder.Instance.CASModel;
			ResourceKey skinToneKey = casModel.GetSkinToneKey();
			switch (casModel.Species)
			{
			case CASAgeGenderFlags.Human:
			case CASAgeGenderFlags.Horse:
				break;
			default:
				if (skinToneKey == ResourceKey.kInvalidResourceKey || skinToneKey.InstanceId != 3067435768076268991uL)
				{
					List<ResourceKey> skinToneRamps = casModel.GetSkinToneRamps();
					if (skinToneRamps != null)
					{
						foreach (ResourceKey item in skinToneRamps)
						{
							if (item.InstanceId == 3067435768076268991uL)
							{
								SkinTonePreset preset = new SkinTonePreset();
								preset.skinToneResourceKey = item;
								preset.amount = skinValue;
								casModel.RequestForceSetSkinTonePreset(preset);
								return item;
							}
						}
					}
				}
				break;
			}
			return skinToneKey;
		}

		public void SetState(CASState state)
		{
			CASPhysicalState physicalState = state.mPhysicalState;
			// Staying on Snout makes this panel the controller's current node and re-subscribes
			// undo and redo once each.
			if (physicalState == CASPhysicalState.Snout)
			{
				CASController.Singleton.mCurrUINode = this;
				Responder.Instance.CASModel.UndoSelected -= OnUndo;
				Responder.Instance.CASModel.RedoSelected -= OnRedo;
				Responder.Instance.CASModel.UndoSelected += OnUndo;
				Responder.Instance.CASModel.RedoSelected += OnRedo;
			}
			else
			{
				Responder.Instance.CASModel.UndoSelected -= OnUndo;
				Responder.Instance.CASModel.RedoSelected -= OnRedo;
				if (lk != null)
				{
					lk(state);
				}
				// Moving to another facial or body physical state unloads at once without a fade.
				// So does a missing fade effect or an already hidden panel. Any other state hides
				// the panel and leaves the unloading to OnFadeFinished.
				bool fadeOut = true;
				switch (state.mPhysicalState)
				{
				case CASPhysicalState.Face:
				case CASPhysicalState.Eyes:
				case CASPhysicalState.Snout:
				case CASPhysicalState.Ears:
				case CASPhysicalState.Body:
				case CASPhysicalState.FaceBody:
					fadeOut = false;
					break;
				}
				if (mFadeEffect == null || !fadeOut || !base.Visible)
				{
					Unload();
				}
				else
				{
					base.Visible = false;
				}
			}
		}

		public void Activate(bool fastTransition)
		{
			// A fast transition makes the fade instant; otherwise the duration recorded in Init is
			// restored.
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
			base.Visible = true;
		}
	}
}
