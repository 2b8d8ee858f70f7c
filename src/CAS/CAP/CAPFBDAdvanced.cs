using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Color = Sims3.SimIFace.Color;

namespace Sims3.UI.CAS.CAP
{
	/// <summary>
	/// Controller for the FBD Advanced UI.  Responsible for loading and unloading the LEF, deleting
	/// custom eye color presets, and receiving messages from the CAS engine
	/// (ex: on character clicked, on undo).
	/// </summary>
	public class CAPFBDAdvanced : CASFacialBlendPanel, ICASUINode
	{
		#region Lifecycle

		//layout-owning object is static because there should only be one instance of it at a time
		static Layout sFBDAdvancedLayout = null;
		internal static CAPFBDAdvanced gSingleton = null;

		//keep the outfit state that needs to be restored on exit
		public static OutfitCategories mOriginalOutfitCategory = OutfitCategories.None;
		public static int mOriginalOutfitIndex = -1;

		internal static void Load()
		{
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CAPFBDAdvanced", 0u);
			sFBDAdvancedLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);
			// The controller is the layout window exported with ID 1. If that window is not this
			// type, gSingleton is null.
			gSingleton = sFBDAdvancedLayout.GetWindowByExportID(1) as CAPFBDAdvanced;
		}

		private static void Unload()
		{
			gSingleton = null;

			if (sFBDAdvancedLayout != null)
			{
				sFBDAdvancedLayout.Shutdown();
				sFBDAdvancedLayout.Dispose();
				sFBDAdvancedLayout = null;
			}
		}

		public CAPFBDAdvanced(uint winHandle)
			: base(winHandle)
		{
		}

		public override void Init()
		{
			FadeTransitionFinished += OnFadeFinished;

			Window colorPickerPos = GetChildByID((uint)ControlIDs.ColorPickerPosition, true) as Window;
			// The picker position is captured once, in screen coordinates, at Init.
			mColorPickerPosition = colorPickerPos.WindowToScreen(new Vector2(0, 0));

			//minimap panel/button
			mMinimapMainPanel = GetChildByID((uint)ControlIDs.MinimapMainPanel, true) as Window;
			Button e = GetChildByID((uint)ControlIDs.MinimizeMapButton, true) as Button;
			e.Click += OnMinimizeClick;

			mSliderMainPanel = GetChildByID((uint)ControlIDs.SliderMainPanel, true) as Window;
			mShortBGWindow = mSliderMainPanel.GetChildByID((uint)ControlIDs.ShortBGWindow, true) as Window;
			mLongBGWindow = mSliderMainPanel.GetChildByID((uint)ControlIDs.LongBGWindow, true) as Window;
			mSliderGrid = mSliderMainPanel.GetChildByID((uint)ControlIDs.SliderGrid, true) as ItemGrid;
			mRegionNameText = mSliderMainPanel.GetChildByID((uint)ControlIDs.RegionNameText, true) as Text;
			e = mMinimapMainPanel.GetChildByID((uint)ControlIDs.MinimizeSlidersButton, true) as Button;
			e.Click += OnMinimizeClick;

			//color panel init.
			mEyeColorPanel = mSliderMainPanel.GetChildByID((uint)ControlIDs.EyeColorPanel, true) as Window;
			mEyeColorPresetsGrid = mEyeColorPanel.GetChildByID((uint)ControlIDs.EyeColorGrid, true) as ItemGrid;
			mEyeColorPresetsGrid.ItemClicked += OnEyeColorGridItemClicked;
			mTrashButton = mEyeColorPanel.GetChildByID((uint)ControlIDs.EyeColorDeleteButton, true) as Button;
			mTrashButton.Click += OnDeleteEyeColorButtonClick;
			mCustomColorButton = mEyeColorPanel.GetChildByID((uint)ControlIDs.EyeColorCustomButton, true) as Button;
			mCustomColorButton.Click += OnCustomEyeColorClick;

			mNoseColorPanel = mSliderMainPanel.GetChildByID((uint)ControlIDs.NoseColorPanel, true) as Window;
			mSkinToneSlider = mNoseColorPanel.GetChildByID((uint)ControlIDs.SkinToneSlider, true) as Slider;
			mSkinToneSlider.SliderValueChange += OnSkinToneSliderChanged;
			mSkinToneSlider.MouseDown += OnSkinToneSliderMouseDown;
			mSkinToneSlider.MouseUp += OnSkinToneSliderMouseUp;
			mSkinToneRamp = mNoseColorPanel.GetChildByID((uint)ControlIDs.SkinToneRamp, true) as Window;
			mSkinToneCustomContentIcon = mNoseColorPanel.GetChildByID((uint)ControlIDs.SkinToneCustomContentIcon, true) as CustomContentIcon;

			//setup minimap buttons
			InitMinimap();
			InitEyePanel();
			InitNosePanel();

			ICASModel model = Responder.Instance.CASModel;

			model.OnCASPartAdded += OnPartAdded;
			model.OnPresetAppliedToPart += OnPresetAppliedToPart;
			model.OnSimSpeciesChanged += OnSimSpeciesChanged;

			//save the original category and index so that the new outfit generated for sim-clicking can be undone once the curr state exits.
			mOriginalOutfitCategory = model.OutfitCategory;
			// The outfit is saved here, before the temporary outfit below replaces it. SetState
			// restores it when leaving this state.
			mOriginalOutfitIndex = model.OutfitIndex;

			/* Sets undo compression so that no matter what is clicked, we can undo the whole state at once
			   instead of being forced to undo changes one at a time. */
			model.RequestSetUndoBlock();

			//Generate a temporary outfit for sim clicking and region selection
			model.RequestStateOutfit(OutfitCategories.Everyday, 0, null);
		}

		public override void Dispose()
		{
			ICASModel model = Responder.Instance.CASModel;

			model.HighlightMode = CASHighlightModes.Normal;
			model.OnCASPartAdded -= OnPartAdded;
			model.OnPresetAppliedToPart -= OnPresetAppliedToPart;
			model.OnSimSpeciesChanged -= OnSimSpeciesChanged;

			base.Dispose();
		}

		/// <summary>
		/// Refresh all minimap, slider grids, and color picker panels.
		/// </summary>
		public void Refresh()
		{
			InitMinimap();
			InitEyePanel();
			InitNosePanel();

			Window panelToFocusOn;

			//either restore states from the previous exited state or init them to defaults. This is kind of a hacked-in feature.
			if (mBodyToggleBtn.Visible)
			{
				panelToFocusOn = mHeadPanel;
				mHeadPanel.Visible = true;
				mBodyPanel.Visible = false;

				CASController.Singleton.SetFaceCam(true);
			}
			else
			{
				panelToFocusOn = mBodyPanel;
				mHeadPanel.Visible = false;
				mBodyPanel.Visible = true;

				CASController.Singleton.SetFullbodyCam(true);
			}

			Button headButton = panelToFocusOn.GetChildByIndex(0) as Button;

			if (headButton != null)
			{
				headButton.Selected = true;
				OnMinimapPartClick(headButton, null);
			}

			ICASModel model = Responder.Instance.CASModel;

			// A refresh keeps the original outfit saved at Init (the model now wears the temporary
			// one), then regenerates the temporary Everyday outfit.
			model.RequestClearUndoBlock();
			model.RequestStateOutfit(OutfitCategories.Everyday, 0, null);
		}
		#endregion

		#region Minimap

		private void InitMinimap()
		{
			// hacked in feature to either restore states from the previous exited state or init them to defaults. This is kind of a hacked-in feature.
			bool bodyState = mBodyToggleBtn != null ? mBodyToggleBtn.Visible : false;

			// Handlers are unhooked from the previous minimap before new ones are bound. Otherwise
			// a refresh after a species change would stack click handlers.
			if (mPartsPanel != null)
			{
				mPartsPanel.Visible = false;
				SetupMinimapPartButtons(mHeadPanel, false);
				SetupMinimapPartButtons(mBodyPanel, false);

				mHeadToggleBtn.Click -= OnHeadBodyToggleClick;
				mBodyToggleBtn.Click -= OnHeadBodyToggleClick;
				mLeftToggleBtn.Click -= OnLeftRightToggleClick;
				mRightToggleBtn.Click -= OnLeftRightToggleClick;
			}

			//Determine species before populating based on current species CAS model
			ICASModel casModel = Responder.Instance.CASModel;
			// DogMinimap is the default for any species not listed below. In that case
			// mSpeciesBlendCategory keeps its previous value.
			uint minimapID = (uint)ControlIDs.DogMinimap;

			//determine sim species
			switch (casModel.Species)
			{
				case CASAgeGenderFlags.Dog:
					minimapID = (uint)ControlIDs.DogMinimap;
					mSpeciesBlendCategory = FacialBlendCategories.DogBlend;
					break;

				case CASAgeGenderFlags.LittleDog:
					minimapID = (uint)ControlIDs.DogMinimap;
					mSpeciesBlendCategory = FacialBlendCategories.LittleDogBlend;
					break;

				case CASAgeGenderFlags.Cat:
					minimapID = (uint)ControlIDs.CatMinimap;
					mSpeciesBlendCategory = FacialBlendCategories.CatBlend;
					break;

				case CASAgeGenderFlags.Horse:
					minimapID = (uint)ControlIDs.HorseMinimap;
					mSpeciesBlendCategory = FacialBlendCategories.HorseBlend;
					break;
			}

			mPartsPanel = GetChildByID(minimapID, true) as Window;
			mHeadPanel = mPartsPanel.GetChildByID((uint)ControlIDs.HeadMinimap, true) as Window;
			mBodyPanel = mPartsPanel.GetChildByID((uint)ControlIDs.BodyMinimap, true) as Window;

			mHeadToggleBtn = mPartsPanel.GetChildByID((uint)ControlIDs.HeadToggleButton, true) as Button;
			mHeadToggleBtn.Click += OnHeadBodyToggleClick;
			mHeadToggleBtn.Visible = !bodyState;

			mBodyToggleBtn = mPartsPanel.GetChildByID((uint)ControlIDs.BodyToggleButton, true) as Button;
			mBodyToggleBtn.Click += OnHeadBodyToggleClick;
			mBodyToggleBtn.Visible = bodyState;

			mLeftToggleBtn = mPartsPanel.GetChildByID((uint)ControlIDs.LeftToggleButton, true) as Button;
			mLeftToggleBtn.Click += OnLeftRightToggleClick;
			mRightToggleBtn = mPartsPanel.GetChildByID((uint)ControlIDs.RightToggleButton, true) as Button;
			mRightToggleBtn.Click += OnLeftRightToggleClick;

			if (mPartsPanel != null)
			{
				mPartsPanel.Visible = true;
				SetupMinimapPartButtons(mHeadPanel, true);
				SetupMinimapPartButtons(mBodyPanel, true);
			}
		}

		private void SetupMinimapPartButtons(Window panel, bool bInit)
		{
			if (panel != null)
			{
				uint i = 0;
				WindowBase child = panel.GetChildByIndex(i++);

				while (child != null)
				{
					Button minimapButton = child as Button;

					if (minimapButton != null)
					{
						if (bInit)
						{
							minimapButton.Click += OnMinimapPartClick;
						}
						else
						{
							minimapButton.Click -= OnMinimapPartClick;
						}

					}

					child = panel.GetChildByIndex(i++);
				}
			}
		}

		//startState is the minimap to start off on
		private void SetDefaultPart(CASPhysicalState startState)
		{
			bool bHeadToggled = false;
			Button startButton = null;

			switch (startState)
			{
				case CASPhysicalState.Eyes:  //start on eyes
					bHeadToggled = true;
					startButton = mHeadPanel.GetChildByID((uint)CASFBDPart.Eyes, true) as Button;
					break;

				case CASPhysicalState.Snout: //start on snout
					bHeadToggled = true;

					if (Responder.Instance.CASModel.Species == CASAgeGenderFlags.Horse)
					{
						startButton = mHeadPanel.GetChildByID((uint)CASFBDPart.Mouth, true) as Button;
					}
					else
					{
						startButton = mHeadPanel.GetChildByID((uint)CASFBDPart.Nose, true) as Button;
					}

					break;

				case CASPhysicalState.Ears: //start on ears
					bHeadToggled = true;
					startButton = mHeadPanel.GetChildByID((uint)CASFBDPart.Ears, true) as Button;
					break;

				case CASPhysicalState.Face: //start on Face
					bHeadToggled = false;
					startButton = mBodyPanel.GetChildByID((uint)CASFBDPart.Face, true) as Button;
					break;

				case CASPhysicalState.FaceBody:
				case CASPhysicalState.Body: //start on Body
					bHeadToggled = false;
					startButton = mBodyPanel.GetChildByID((uint)CASFBDPart.Torso, true) as Button;
					break;

				default:
					break;
			}

			if (startButton != null)
			{
				// The toggle is set to match the target view, and eventArgs is passed as null.
				// This keeps OnHeadBodyToggleClick from auto-selecting the first button, so the
				// chosen startButton is the one shown.
				mBodyToggleBtn.Visible = bHeadToggled;
				mHeadToggleBtn.Visible = !bHeadToggled;
				OnHeadBodyToggleClick(bHeadToggled ? mHeadToggleBtn : mBodyToggleBtn, null);
				startButton.Selected = true;
				OnMinimapPartClick(startButton, null);
			}

			// The start state is cleared even when no button matched.
			sStartState = CASPhysicalState.None; //clear out consumed state.
		}

		//since ear light and dark versions are both using the up asset for their sliders, we should never send over the LightEars tag. We'll always need to send over CASFBDPart.Ears.
		private FacialBlendRegions GetCurrentEarSliderRegion()
		{
			List<CASPart> parts = Responder.Instance.CASModel.GetWornParts(BodyTypes.PetEars);
			// This assumes at least one pet ear part is worn. An empty list throws.
			CASPart earPart = parts[0];

			// The cached up/down state is refreshed here because ear presets can switch the worn
			// ear part.
			mbUsingUpEarPart = CAPFaceBody.IsUpEarPart();

			if (!mbUsingUpEarPart)
			{
				//using light lo ear
				return FacialBlendRegions.FBDLightLoEar;
			}

			//using light up ear or dark ear
			return FacialBlendRegions.FBDEars;
		}

		private void OnSimSpeciesChanged(CASAgeGenderFlags species)
		{
			Refresh();
		}

		//do an animation on sim preview so we can see the parts get assembled when the CAP is first loaded.
		private void OnSimPreviewLoadFinished()
		{
			ICASModel model = Responder.Instance.CASModel;

			model.TriggerAdvancedModeAnimation();
			model.OnSimPreviewLoadFinished -= OnSimPreviewLoadFinished;
		}

		#endregion

		#region Event Handling

		//rotate sim model
		private void OnLeftRightToggleClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (eventArgs.ButtonID == (uint)ControlIDs.LeftToggleButton)//left
			{
				// Each click rotates by PI / 2.5 radians, which is 72 degrees.
				CASPuck.TryRotateSimTowards((float)-Math.PI / 2.5f);
			}
			else if (eventArgs.ButtonID == (uint)ControlIDs.RightToggleButton)//right
			{
				CASPuck.TryRotateSimTowards((float)Math.PI / 2.5f);
			}
		}

		//switch between heads and bodies
		private void OnHeadBodyToggleClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (sender.ID == (uint)ControlIDs.HeadToggleButton)
			{
				mHeadPanel.Visible = true;
				mBodyPanel.Visible = false;
				mHeadToggleBtn.Visible = false;
				mBodyToggleBtn.Visible = true;

				//Switch to head cam
				CASController.Singleton.SetFaceCam(true);
				CASPuck.TryRotateSimTowards(0);

				//set head highlight mode
				Responder.Instance.CASModel.HighlightMode = CASHighlightModes.FBDHead;

				// A null eventArgs marks a programmatic call. The caller then chooses which region
				// button to select.
				if (eventArgs != null)
				{
					Button headButton = mHeadPanel.GetChildByIndex(0) as Button;

					if (headButton != null)
					{
						headButton.Selected = true;
						OnMinimapPartClick(headButton, null);
					}
				}
			}
			else if (sender.ID == (uint)ControlIDs.BodyToggleButton)
			{
				mHeadPanel.Visible = false;
				mBodyPanel.Visible = true;
				mHeadToggleBtn.Visible = true;
				mBodyToggleBtn.Visible = false;

				CASController.Singleton.SetFullbodyCam(true);

				//set full body highlight mode
				Responder.Instance.CASModel.HighlightMode = CASHighlightModes.FBDBody;

				if (eventArgs != null)
				{
					Button bodyButton = mBodyPanel.GetChildByIndex(0) as Button;

					if (bodyButton != null)
					{
						bodyButton.Selected = true;
						OnMinimapPartClick(bodyButton, null);
					}
				}
			}
		}

		//set the name of the current minimap button, parse its ID for asset names, populate the currently-used slider grid based on that ID
		private void OnMinimapPartClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			mRegionNameText.Caption = sender.TooltipText;

			// Minimap button IDs double as FacialBlendRegions values, so the layout IDs must match
			// the enum.
			FacialBlendRegions curRegion = (FacialBlendRegions)sender.ID;
			// The ear asset swap is checked only for dogs and little dogs on the ears region.
			// OnBlendPresetsGridSelect, OnUndo and OnRedo all rely on this flag.
			mbCheckEarPartSwap = ((mSpeciesBlendCategory == FacialBlendCategories.LittleDogBlend) || (mSpeciesBlendCategory == FacialBlendCategories.DogBlend)) && (curRegion == FacialBlendRegions.FBDEars);

			//if we're on the ears region, then we need to figure out which ear asset we're using, then send over that new region
			if (mbCheckEarPartSwap)
			{
				curRegion = GetCurrentEarSliderRegion();
			}

			ClearSliderGrid(mSliderGrid); //clear contents

			//populate based on standard presets
			PopulateSliderGrid(mSliderGrid, curRegion, mSpeciesBlendCategory); //the current grid

			//only dogs and cats use global presets (tail length attribute)
			if (mSpeciesBlendCategory != FacialBlendCategories.HorseBlend)
			{
				PopulateSliderGrid(mSliderGrid, curRegion, FacialBlendCategories.GlobalBlend);
			}

			//for possible body states, we need to set the camera a bit lower if we're doing the legs and feet
			if (mBodyPanel.Visible == true)
			{
				switch (curRegion)
				{
					case FacialBlendRegions.FBDFace:
					case FacialBlendRegions.FBDTorsoDetail:
						CASController.Singleton.SetFullbodyCam(true);
						break;

					case FacialBlendRegions.FBDLowerLegDetail:
						CASController.Singleton.SetLegsCam(true);
						break;
				}
			}

			mEyeColorPanel.Visible = (curRegion == FacialBlendRegions.FBDEyes);
			mNoseColorPanel.Visible = (curRegion == FacialBlendRegions.FBDNose);
			// The long background is shown whenever the eye or nose colour panel is visible, and
			// the short one otherwise.
			mLongBGWindow.Visible = mEyeColorPanel.Visible || mNoseColorPanel.Visible;
			mShortBGWindow.Visible = !mLongBGWindow.Visible;
		}

		//for caps ears
		private void OnBlendPresetsGridSelect(ItemGrid sender, ItemGridCellClickEvent itemClicked)
		{
			if (mbCheckEarPartSwap)
			{
				CompoundBlend preset = itemClicked.mTag as CompoundBlend;

				//if we've got an "up" preset and we were not up before, then perform the ear part swap
				if (preset.Name.Contains("Up") && (mbUsingUpEarPart == false))
				{
					CAPFaceBody.SwitchEarCASPart(true, preset, 1.0f);
					mbUsingUpEarPart = true;
				}
				//otherwise if we've got a "down" preset and we were up before, then swap over to down
				else if (preset.Name.Contains("Down") && (mbUsingUpEarPart == true))
				{
					CAPFaceBody.SwitchEarCASPart(false, preset, 1.0f);
					mbUsingUpEarPart = false;
				}
				else
				{
					OnPresetsGridSelect(sender, itemClicked);
				}
			}
			else //just do a normal request, nothing special with this
			{
				OnPresetsGridSelect(sender, itemClicked);
			}
		}

		//either open or close window
		private void OnMinimizeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			WindowBase win = null;

			if (eventArgs.ButtonID == (uint)ControlIDs.MinimizeMapButton)
			{
				win = mMinimapMainPanel;
			}
			else if (eventArgs.ButtonID == (uint)ControlIDs.MinimizeSlidersButton)
			{
				win = mSliderMainPanel;
			}

			if (win != null)
			{
				win.Visible = !win.Visible;
				//play analogous open-close sounds.
				if (win.Visible)
				{
					Audio.StartSound("ui_hardwindow_open");
					sender.TooltipText = Responder.Instance.LocalizationModel.LocalizeString(
						"Ui/Tooltip/CAS/CAP/FBDAdvanced:Minimize",
						new object[0]
					);
				}
				else
				{
					Audio.StartSound("ui_hardwindow_close");
					sender.TooltipText = Responder.Instance.LocalizationModel.LocalizeString(
						"Ui/Tooltip/CAS/CAP/FBDAdvanced:Maximize",
						new object[0]
					);
				}
			}
		}

		private void OnUndo()
		{
			if (mEyeColorPanel.Visible)
			{
				if (mbColorPickerPendingPartChange)
				{
					// This applies a part change deferred by OnCASPartChanged. It re-marks colour
					// and part as changed so a later part switch or dialog close can undo them
					// again.
					CAPEyeUtils.UpdateEyeColorPartandPreset(mPendingCASPart, mPendingCASAPartColors, ref mCurrentEyeColorPart,
																							ref mCurrentEyeColorPreset, false);

					mbColorPickerChangedColor = true;
					mbColorPickerChangedCASPart = true;

					mbColorPickerPendingPartChange = false;
				}
				else if (mbColorPickerPendingCommitPart)
				{
					// After an accepted picker session, the preview changes were undone. This
					// re-applies the final colours on the same part as a committed change.
					CAPEyeUtils.UpdateEyeColorPartandPreset(mPendingCASPart, mPendingCASAPartColors, ref mCurrentEyeColorPart,
																							ref mCurrentEyeColorPreset, true);

					mbColorPickerPendingCommitPart = false;
				}
			}

			//if we're on the ear spots, refresh the ear states
			if (mbCheckEarPartSwap)
			{
				mbUsingUpEarPart = CAPFaceBody.IsUpEarPart();
			}

			UpdateSlidersFromData();
		}

		private void OnRedo()
		{
			//if we're on the ear spots, refresh the ear states
			if (mbCheckEarPartSwap)
			{
				mbUsingUpEarPart = CAPFaceBody.IsUpEarPart();
			}

			UpdateSlidersFromData();
		}

		private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
		{
			if (!Visible)
			{
				// Unload is queued as a separate simulator task instead of running here, because
				// this handler is raised by a window that belongs to the layout Unload disposes.
				// CAS is reactivated at once, while the layout is torn down later.
				Simulator.AddObject(new OneShotFunctionTask(Unload));
				CASController.Singleton.Activate(true);
			}
		}

		/// <summary>
		/// Receives raycast results of a sim-model selection
		/// </summary>
		/// <param name="casPickData"></param>
		public void OnSimClicked(CASPickData casPickData)
		{
			bool headToggled = false;
			Button startButton = null;

			if (Responder.Instance.CASModel.HighlightMode == CASHighlightModes.FBDHead)
			{
				//handle head regions
				switch (casPickData.fbdHeadRegion)
				{
					case FBDHeadPickRegions.fbdEars:
						headToggled = true;
						startButton = mHeadPanel.GetChildByID((uint)CASFBDPart.Ears, true) as Button;
						break;

					case FBDHeadPickRegions.fbdHeadMesh:
						headToggled = true;
						startButton = mHeadPanel.GetChildByID((uint)CASFBDPart.Eyes, true) as Button;
						break;

					case FBDHeadPickRegions.fbdHeadOverlay:
						headToggled = true;
						startButton = mHeadPanel.GetChildByID((uint)CASFBDPart.Head, true) as Button;
						break;

					case FBDHeadPickRegions.fbdHighMuzzleOverlay:
						headToggled = true;
						startButton = mHeadPanel.GetChildByID((uint)CASFBDPart.Nose, true) as Button;
						break;

					case FBDHeadPickRegions.fbdLowerMuzzleLeft:
						headToggled = true;
						startButton = mHeadPanel.GetChildByID((uint)CASFBDPart.Mouth, true) as Button;
						break;

					case FBDHeadPickRegions.fbdNeckOverlay:
						headToggled = false;
						startButton = mBodyPanel.GetChildByID((uint)CASFBDPart.Torso, true) as Button;
						break;

					case FBDHeadPickRegions.fbdLowerLegLF:
						headToggled = false;
						startButton = mBodyPanel.GetChildByID((uint)CASFBDPart.LegsAndFeet, true) as Button;
						break;

					default:
						break;
				}
			}
			else if (Responder.Instance.CASModel.HighlightMode == CASHighlightModes.FBDBody)
			{
				//handle body regions
				switch (casPickData.fbdBodyRegion)
				{
					case FBDBodyPickRegions.fbdChestOverlay:
						headToggled = false;
						startButton = mBodyPanel.GetChildByID((uint)CASFBDPart.Face, true) as Button;
						break;

					case FBDBodyPickRegions.fbdHandLFPart:
						headToggled = false;
						startButton = mBodyPanel.GetChildByID((uint)CASFBDPart.Torso, true) as Button;
						break;

					case FBDBodyPickRegions.fbdCalfLFPart:
						headToggled = false;
						startButton = mBodyPanel.GetChildByID((uint)CASFBDPart.LegsAndFeet, true) as Button;
						break;

					default:
						break;
				}
			}

			if (startButton != null)
			{
				// This follows the same order as SetDefaultPart: switch the view without
				// auto-selecting, then select the region that was picked on the model.
				mBodyToggleBtn.Visible = headToggled;
				mHeadToggleBtn.Visible = !headToggled;
				OnHeadBodyToggleClick(headToggled ? mHeadToggleBtn : mBodyToggleBtn, null);
				startButton.Selected = true;
				OnMinimapPartClick(startButton, null);
			}
		}

		#endregion

		#region Eye Colors
		/// <summary>
		/// Sets up the eye color window section with eye color definitions: if eye color definitions
		/// exist, then populate the grid with the presets as well as set up the trash button and custom eye color button.
		/// </summary>
		private void InitEyePanel()
		{
			mEyeColorPartsList = new ArrayList();
			mCurrentEyeColorPart = CAPEyeUtils.kInvalidCASPart;
			mCurrentEyeColorPreset = null;

			CAPEyeUtils.GetEyeColorInfo(ref mEyeColorPartsList, ref mCurrentEyeColorPart, ref mCurrentEyeColorPreset);

			//if we have eye color part definitions (any at all), populate the eye color preset grid.
			if (mCurrentEyeColorPart.Key != CAPEyeUtils.kInvalidCASPart.Key)
			{
				// The trash button's state comes from PopulateEyeColorGrid. The custom colour
				// button is only ever disabled here, when no eye part exists.
				mTrashButton.Enabled = CAPEyeUtils.PopulateEyeColorGrid(mEyeColorPresetsGrid, mEyeColorPartsList,
																							mCurrentEyeColorPart, mCurrentEyeColorPreset);
			}
			else//empty the eye color preset grid.
			{
				mEyeColorPresetsGrid.Clear();
				mTrashButton.Enabled = false;
				mCustomColorButton.Enabled = false;
			}
		}

		//perform the swatch request when clicking
		private void OnEyeColorGridItemClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
		{
			// A click on an empty cell clears the selection and is otherwise ignored.
			if (itemClicked.mWin == null)
			{
				sender.SelectedItem = -1; //throw the click out
				return;
			}

			CASPartPreset preset = itemClicked.mTag as CASPartPreset;
			if (preset != null)
			{
				// A preset on a part other than the worn one adds that part. Otherwise only the
				// preset is committed.
				if (preset.mPart.Key != mCurrentEyeColorPart.Key)
				{
					//if the eye color swatch clicked is on a CAS part that isn't on the Sim, then perform an Add. Otherwise, just commit the new preset.
					Responder.Instance.CASModel.RequestAddCASPart(preset.mPart, preset.mPresetString);
					mCurrentEyeColorPart = preset.mPart;
				}
				else
				{
					Responder.Instance.CASModel.RequestCommitPresetToPart(preset.mPart, preset.mPresetString);
				}
				mCurrentEyeColorPreset = preset;
			}

			//if it's a custom preset selected, allow it to be deleted.
			CustomContentIcon cci = itemClicked.mWin.GetChildByID((uint)ControlIDs.GridItemCustomIcon, true) as CustomContentIcon;
			// Delete is allowed only for presets whose content type is not installed content.
			mTrashButton.Enabled = !(UIUtils.ExtractCustomContentType(cci.ContentType) == ResourceKeyContentCategory.kInstalled);

			Audio.StartSound("ui_tertiary_button");
		}

		//delete the selected, assuming that the currently selected one is a custom preset
		private void OnDeleteEyeColorButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Deletion first resets the designer to the preset's part, then removes the preset,
			// then rebuilds the thumbnails and the grid.
			if (mCurrentEyeColorPreset.Valid)
			{
				Audio.StartSound("ui_style_delete");

				//set the asset down to the original, then delete the preset.
				ObjectDesigner.SetCASPart(mCurrentEyeColorPreset.mPart.Key);
				ObjectDesigner.RemoveDesignPresetById(mCurrentEyeColorPreset.mPresetId);
				CAPEyeUtils.InvalidateEyeColorPresetThumbnails(mCurrentEyeColorPreset.mPart);

				mTrashButton.Enabled = CAPEyeUtils.PopulateEyeColorGrid(mEyeColorPresetsGrid, mEyeColorPartsList,
																							mCurrentEyeColorPart, mCurrentEyeColorPreset);
			}

			eventArgs.Handled = true;
		}

		private void OnCustomEyeColorClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionTask(ShowColorPickerTask));
		}

		private void OnPartAdded(CASPart part)
		{
			// happens when we undo a part add and the eye part is then added
			if (mEyeColorPanel.Visible)
			{
				List<CASPart> parts = Responder.Instance.CASModel.GetWornParts(BodyTypes.PetEyes);

				//we only have one eye part if we're adding one, so assume the only part in the list is what has been added
				mCurrentEyeColorPart = parts[0];
				ObjectDesigner.SetCASPart(mCurrentEyeColorPart.Key);
				mCurrentEyeColorPreset = new CASPartPreset(mCurrentEyeColorPart, 0u,
																				Responder.Instance.CASModel.GetDesignPreset(mCurrentEyeColorPart));
			}
		}

		private void OnPresetAppliedToPart(CASPart part, string preset)
		{
			if (mEyeColorPanel.Visible && (part.Key == mCurrentEyeColorPart.Key))
			{
				// This keeps the cached preset string in step with the model, so a later commit or
				// delete uses the current value.
				mCurrentEyeColorPreset = new CASPartPreset(mCurrentEyeColorPreset.mPart, mCurrentEyeColorPreset.mPresetId, preset);
			}
		}

		#region Custom Color Picker Callbacks

		// begin action on an eye color part change. Request undos for color changes as if the change had all happened
		// under the original part
		private void OnCASPartChanged(CASPart part, Color[] colors)
		{
			if (mCurrentEyeColorPart.Key != part.Key)
			{
				ICASModel model = Responder.Instance.CASModel;

				mEyeColorPresetsGrid.SelectedItem = -1;

				//if color or part changes have already been recorded, then throw them out.
				if (mbColorPickerChangedColor || mbColorPickerChangedCASPart)
				{
					if (mbColorPickerChangedColor)
					{
						// Each recorded picker change is one undo step. Colour and part changes
						// are unwound separately, and the new part is held as pending until OnUndo
						// sees the resulting undo and applies it.
						model.RequestUndo();
						mbColorPickerChangedColor = false;
					}
					if (mbColorPickerChangedCASPart)
					{
						model.RequestUndo();
						mbColorPickerChangedCASPart = false;
					}

					// The part switch is deferred. OnUndo applies mPendingCASPart after the model
					// has finished rolling back the earlier changes.
					mbColorPickerPendingPartChange = true;
					mPendingCASPart = part;
					mPendingCASAPartColors = colors;
				}
				else
				{
					CAPEyeUtils.UpdateEyeColorPartandPreset(part, colors, ref mCurrentEyeColorPart, ref mCurrentEyeColorPreset, false);
					mbColorPickerChangedColor = true;
					mbColorPickerChangedCASPart = true;
					mbColorPickerPendingPartChange = false;
				}
			}
		}

		// swatches first have a chance to update the tints on Sim's eyes
		private void OnColorsChanged(Color[] colors)
		{
			CAPEyeUtils.UpdateEyeColorPreset(mCurrentEyeColorPart, mCurrentEyeColorPreset, colors, false);
			mbColorPickerChangedColor = true;
			mEyeColorPresetsGrid.SelectedItem = -1;
		}

		//once we close the custom color picker, we can finally enable the ability to save a new eye color
		// or revert the changes.
		private void OnDialogClosed(bool accept, bool colorChanged, Color[] colors)
		{
			if (colorChanged)
			{
				ICASModel model = Responder.Instance.CASModel;

				//if we accept the changes, then commit them as a single undo-block group; otherwise, revert back to the original tints
				if (mbColorPickerChangedColor)
				{
					// Undoing the preview and then clearing redo means the discarded preview steps
					// cannot be redone. Only the pending commit, replayed in OnUndo, remains.
					model.RequestUndo();
					model.RequestClearRedoOperations();

					mbColorPickerChangedColor = false;
				}
				if (mbColorPickerChangedCASPart)
				{
					model.RequestUndo();
					model.RequestClearRedoOperations();

					mbColorPickerChangedCASPart = false;
				}

				// When the dialog is cancelled nothing is queued, so the undo calls above leave
				// the original tints in place.
				if (accept)
				{
					mbColorPickerPendingCommitPart = true;
					mPendingCASPart = mCurrentEyeColorPart;
					mPendingCASAPartColors = colors;
				}
			}
		}

		//save the swatch preset
		private void OnColorsSaved(Color[] colors)
		{
			bool success = CAPEyeUtils.SaveEyeColorPreset(mEyeColorPresetsGrid, mCurrentEyeColorPart, colors);

			// A failed save rebuilds thumbnails and the grid, so the grid never keeps a swatch
			// with no saved preset behind it.
			if (!success)
			{ //if it fails, refresh the grid and the preset associated with the added
				CAPEyeUtils.InvalidateEyeColorPresetThumbnails(mCurrentEyeColorPart);

				mTrashButton.Enabled = CAPEyeUtils.PopulateEyeColorGrid(mEyeColorPresetsGrid, mEyeColorPartsList,
																						mCurrentEyeColorPart, mCurrentEyeColorPreset);
			}
		}

		//starts the custom color picker by firing up its LEF, sets up any special callbacks, and passes on initial data and then finally shows it
		private void ShowColorPickerTask()
		{
			CAPSmallMultiColorPickerDialog.OnColorsChanged += OnColorsChanged;
			CAPSmallMultiColorPickerDialog.OnDialogClosed += OnDialogClosed;
			CAPSmallMultiColorPickerDialog.OnColorsSaved += OnColorsSaved;
			CAPSmallMultiColorPickerDialog.OnCASPartChanged += OnCASPartChanged;

			//Disable Sim highlighting so that changing the part won't affect the selection
			CASController.Singleton.AllowSimHighlight = false;

			//Build the selectable eye color parts if we have more than one part.
			CASPart[] eyeColorParts;

			if (mEyeColorPartsList.Count > 1)
			{
				// The array has exactly two slots, indexed by CAPEyeUtils.EyeColorPart. Any part
				// that is not uniform goes to the Iris slot, so with more than two parts a later
				// one overwrites an earlier one there.
				eyeColorParts = new CASPart[2];

				for (int i = 0; i < mEyeColorPartsList.Count; i++)
				{
					CASPart part = (CASPart)mEyeColorPartsList[i];
					if (CAPEyeUtils.IsUniformEyeColorPart(part))
					{
						eyeColorParts[(int)CAPEyeUtils.EyeColorPart.Uniform] = part;
					}
					else
					{
						eyeColorParts[(int)CAPEyeUtils.EyeColorPart.Iris] = part;
					}
				}
			}
			else
			{
				// With one part or none, null is passed, so the picker offers no part choice.
				eyeColorParts = null;
			}

			//clear out change records
			mbColorPickerChangedCASPart = false;
			mbColorPickerChangedColor = false;
			mbColorPickerPendingPartChange = false;
			mbColorPickerPendingCommitPart = false;

			//we're not going to actually use any specific named patterns here, but we're going to grab all the colors from the part.
			KeyValuePair<string, Dictionary<string, Complate>> patterns = CompositorUtil.GetPatternsFromCASPart(mCurrentEyeColorPart);

			Color[] colors = CAPEyeUtils.ExtractColorsFromPreset(patterns);

			//show the multi-color picker
			CAPSmallMultiColorPickerDialog.Show(colors, CAPEyeUtils.kMultiTintableVarnames.Length, true,
																			"dm_swatch_basics_eyes",
																			CAPSmallMultiColorPickerDialog.PickerType.EyeColor,
																			eyeColorParts, mCurrentEyeColorPart, mColorPickerPosition);

			//clear changes records with their callbacks.
			CAPSmallMultiColorPickerDialog.OnColorsChanged -= OnColorsChanged;
			CAPSmallMultiColorPickerDialog.OnDialogClosed -= OnDialogClosed;
			CAPSmallMultiColorPickerDialog.OnColorsSaved -= OnColorsSaved;
			CAPSmallMultiColorPickerDialog.OnCASPartChanged -= OnCASPartChanged;
		}

		#endregion

		#endregion

		#region Nose Color
		private void InitNosePanel()
		{
			ICASModel casModel = Responder.Instance.CASModel;

			mSkin = casModel.GetSkinTone();

			// round value and set slider
			mSkinToneSlider.Value = (int)Math.Round((mSkin * kSliderMaxFloat));

			// get dog skin ramp
			ResourceKey rampKey = CAPSnout.ValidatePetSkinTone(mSkin);

			// set the ramp and skin model
			CAPSnout.SetSkinToneRamp(rampKey, mSkinToneCustomContentIcon, null, mSkinToneRamp);
		}

		private void OnSkinToneSliderChanged(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			// first get the value of the slider as a percentage
			Slider skinToneSlider = sender as Slider;
			if (skinToneSlider == null)
				return;

			// kSliderMaxFloat is a float, so this is float division. Integer slider steps map back
			// to fractions between 0 and 1.
			float newValue = skinToneSlider.Value / kSliderMaxFloat;

			// if that value is different the Skin Tone value
			if (newValue != mSkin)
			{
				ICASModel casModel = Responder.Instance.CASModel;
				IUIManager mgr = (IUIManager)AppDomain.CurrentDomain.GetData("UIManager");

				mSkin = newValue;

				ResourceKey rampKey = CASUtils.GetSkinToneRampKey(casModel.GetSkinToneKey());
				// The type id of the ramp key is overridden before the pixel pick. The pick
				// samples the ramp at (mSkin, mSkin).
				rampKey.TypeId = 0x2F7D0004;

				mgr.PickPixel(rampKey, mSkin, mSkin);

				// The second argument is true only for the first change after a mouse press, then
				// false for the rest of the same drag.
				casModel.RequestSkinTone(mSkin, mFirstSliderChange);
				mFirstSliderChange = false;
			}
		}

		private void OnSkinToneSliderMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			// mFirstSliderChange is already false here only if at least one tone change happened
			// since mouse down, so body-type listeners are told only about real changes.
			if (mFirstSliderChange == false)
			{ //only notify if the slider actually changed the skin tone
				if (CASController.Singleton.OnBodyTypeChanged != null)
				{
					CASController.Singleton.OnBodyTypeChanged();
				}
			}

			mFirstSliderChange = false;
		}

		private void OnSkinToneSliderMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			mFirstSliderChange = true;
		}
		#endregion

		#region Menu Transitions

		/// <summary>
		/// Sets current state to the given state; either loads in the CAP or closes it entirely.
		/// </summary>
		/// <param name="state">what state we're loading like Body or Create A Sim, etc.</param>
		public void SetState(CASState state)
		{
			//If state is None, Quit was pressed and CAS will exit
			if (state.mTopState == CASTopState.None)
			{
				if (UINodeShutdown != null)
				{
					UINodeShutdown(state);
				}

				// Quit unloads right away, without restoring the outfit or fading.
				Unload();
				return;
			}

			if (state.mTopState != CASTopState.FBDAdvanced)
			{
				//unregister global undo/redo handling
				Responder.Instance.CASModel.UndoSelected -= OnUndo;
				Responder.Instance.CASModel.RedoSelected -= OnRedo;

				//Handle incoming UI
				if (state.mTopState == CASTopState.CreateAPet)
				{
					//Ensure CAS sheet window is hidden in the AutoVisible state
					CASSheetWindow.AutoVisible = false;
				}

				if (UINodeShutdown != null)
				{
					UINodeShutdown(state);
				}

				/* Clears out undo compression so that the app changes the state to match only these model
				   changes instead of all changes. */
				Responder.Instance.CASModel.RequestClearUndoBlock();

				//Restore the state the user had before coming into the state and adjust aged up Sim
				Responder.Instance.CASModel.RequestStateOutfit(mOriginalOutfitCategory, mOriginalOutfitIndex, null);

				//go back to standard CAS screen, load in next UINode.
				if (Visible)
				{
					// While visible, hiding starts the fade. OnFadeFinished then does the unload.
					CASPuck.Instance.HideAdvancedCAPPuck();

					Audio.StartSound("ui_style_close");
					Visible = false;
				}
				else
				{
					// When already hidden no fade will follow, so CAS is reactivated and the
					// layout unloaded directly.
					CASController.Singleton.Activate(true);
					Unload();
					return;
				}
			}
			else //when starting the CAP
			{
				//register global undo/redo handling
				Responder.Instance.CASModel.UndoSelected -= OnUndo;
				Responder.Instance.CASModel.RedoSelected -= OnRedo;
				// Removing the handlers before adding them means entering this state again never
				// subscribes OnUndo or OnRedo twice.
				Responder.Instance.CASModel.UndoSelected += OnUndo;
				Responder.Instance.CASModel.RedoSelected += OnRedo;
				CASController.Singleton.mCurrUINode = this;

				/* If an intro sheet set a specific start state, honor it, otherwise, go on the group's selected
				   state */
				SetDefaultPart(sStartState);

				// This handler removes itself after its first call, so the assembly animation runs
				// once per entry.
				Responder.Instance.CASModel.OnSimPreviewLoadFinished += OnSimPreviewLoadFinished;
				Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.FBDAdvanced);

				// The puck is shown as Create A Pet facial details for the whole face-and-body
				// state.
				CASPuck.Instance.ShowAdvancedCAPPuck(new CASState(CASTopState.CreateAPet, CASMidState.FacialDetails, CASPhysicalState.FaceBody, CASClothingState.None));
			}
		}

		#region Misc UI Node Implementation

		/// <summary>
		/// Activates the UI (literally just shows this LEF).
		/// </summary>
		/// <param name="fastTransition"></param>
		public void Activate(bool fastTransition)
		{
			Audio.StartSound("ui_style_open");
			Visible = true;
		}
		#endregion

		#region ECC

		/// <summary>
		/// Event used to notify observers of the class this UI will soon be hidden.
		/// </summary>
		public event UINodeShutdownCallback UINodeShutdown;
		#endregion

		#endregion

		//Constants
		#region IDs
		private enum ControlIDs : uint
		{
			//master window
			MinimapMainPanel = 0x03D01010, //63907344
			LeftToggleButton = 0x03D01011, //63907345 
			RightToggleButton = 0x03D01012, //63907346
			HeadToggleButton = 0x03D01013, //63907347
			BodyToggleButton = 0x03D01014, //63907348
			MinimizeMapButton = 0x03D01015, //63907349
			RegionNameText = 0x03D01016, //63907350

			//switcher panels
			DogMinimap = 0x03D01021, //63907361
			CatMinimap = 0x03D01022, //63907362
			HorseMinimap = 0x03D01023, //63907363

			//one active panel at a time
			HeadMinimap = 0x03D0102A, //63907370
			BodyMinimap = 0x03D0102B, //63907371

			//bottom slider panel
			SliderMainPanel = 0x03D01050, //63907408
			MinimizeSlidersButton = 0x03D01053, //63907411 
			ShortBGWindow = 0x03D01054, //63907412
			LongBGWindow = 0x03D01055, //63907413
			SliderGrid = 0x03D01061, //63907425

			// Eye color pickers
			EyeColorPanel = 0x03D01080, //63907456
			EyeColorGrid = 0x03D01081, //63907457
			EyeColorDeleteButton = 0x03D01082, //63907458
			EyeColorCustomButton = 0x03D01083, //63907459
			GridItemCustomIcon = 0x00000021, //33

			//Nose color pickers
			NoseColorPanel = 0x03D01090, //63907472
			SkinToneCustomContentIcon = 0x03D01091, //63907473
			SkinToneSlider = 0x03D01096, //63907478
			SkinToneRamp = 0x03D01097, //63907479

			//Position finders
			ColorPickerPosition = 0x03D01001, //63907329
		}
		#endregion

		#region Manipulate UI Window Fields
		private Window mMinimapMainPanel;
		private Button mHeadToggleBtn;
		private Button mBodyToggleBtn;
		private Button mRightToggleBtn;
		private Button mLeftToggleBtn;
		private Text mRegionNameText;
		private Window mPartsPanel;
		private Window mHeadPanel;
		private Window mBodyPanel;
		private Window mSliderMainPanel;
		private Window mShortBGWindow;
		private Window mLongBGWindow;
		private ItemGrid mSliderGrid;
		private FacialBlendCategories mSpeciesBlendCategory;

		// Variables for separate ear part asset swapping (normally done through compound blends)
		private bool mbCheckEarPartSwap;
		/// <summary>
		/// This caches whether the worn ear part is the up variant. It is refreshed on region
		/// change, undo and redo.
		/// </summary>
		private bool mbUsingUpEarPart;
		#endregion

		#region Eye Color

		//for eye colors
		private Window mEyeColorPanel; //eye colors panel
		private ItemGrid mEyeColorPresetsGrid; //eye color presets grid
		private Button mTrashButton; //eye color trash can, deletes the current eye preset
		private Button mCustomColorButton; //eye color launcher

		private ArrayList mEyeColorPartsList;
		private CASPart mCurrentEyeColorPart;
		private CASPartPreset mCurrentEyeColorPreset;
		private Vector2 mColorPickerPosition = Vector2.Invalid;

		private bool mbColorPickerChangedCASPart;
		private bool mbColorPickerChangedColor;
		/// <summary>
		/// When set, OnUndo switches to mPendingCASPart with mPendingCASAPartColors without
		/// committing.
		/// </summary>
		private bool mbColorPickerPendingPartChange;
		/// <summary>
		/// When set, OnUndo re-applies mPendingCASAPartColors on mPendingCASPart as a commit.
		/// </summary>
		private bool mbColorPickerPendingCommitPart;

		private CASPart mPendingCASPart;
		private Color[] mPendingCASAPartColors;
		#endregion

		#region Nose Color

		//for nose colors
		private Window mNoseColorPanel;
		private Slider mSkinToneSlider;
		private CustomContentIcon mSkinToneCustomContentIcon;
		private Window mSkinToneRamp;
		/// <summary>
		/// Skin tone is a fraction between 0 and 1 that mirrors the model. The slider holds it
		/// scaled by kSliderMaxFloat.
		/// </summary>
		private float mSkin = 0;
		/// <summary>
		/// This is true only between a mouse press and the first tone change of that drag.
		/// </summary>
		private bool mFirstSliderChange = false;
		#endregion

		#region Private Fields
		//for transition-ins from previous states, specifically tutorial messages. Set to a minimap type (head, body, etc.) to determine which one to start on.
		internal static CASPhysicalState sStartState = CASPhysicalState.None;

		#endregion
	}
}
