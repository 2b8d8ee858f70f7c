using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using static Sims3.SimIFace.FacialBlend;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;

namespace Sims3.UI.CAS.CAP
{
    /// <summary>
    /// Encapsulates the UI and logic associated with the Create-a-Pet Eyes sub-panel, which allows users
    /// to modify the presets, color and appearance of the eyes.
    /// </summary>
    public class CAPEyes : CASFacialBlendPanel, ICASUINode
    {
	/// <summary>
	/// The graphic layout object used to load the CAS CAPEyes panel, encapsulating all of its sub-controls.
	/// </summary>
        private static Layout sCAPEyesLayout;

	/// <summary>
	/// The singleton for the CAPEyes window.
	/// </summary>
        internal static CAPEyes gSingleton = null;

	/// <summary>
	/// Eye presets item grid
	/// </summary>
        private ItemGrid mPresetsGrid;

	/// <summary>
	/// Eye color grid that allows users to apply different standard colors
	/// </summary>
        private ItemGrid mColorPresetsGrid;

	//
	// CAPEye buttons
	//

	/// <summary>
	/// Trashcan button
	/// </summary>
        private Button mTrashButton;

	/// <summary>
	/// Button used to display the custom eye color color picker dialog
	/// </summary>
	private Button mCustomColorButton;

	/// <summary>
	/// Button used to switch to the Advanced FaceBlend Editor (FBDAdvanced)
	/// </summary>
        private Button mAdvancedModeButton;

	/// <summary>
	/// List of CASParts that make up the eyes
	/// </summary>
	private ArrayList mEyeColorPartsList;

	/// <summary>
	/// The CASPart that should be used when saving out a new preset
	/// </summary>
	private CASPart mCurrentEyeColorPart;

	/// <summary>
	/// The CASPartPreset of the currently selected eye color
	/// </summary>
	private CASPartPreset mCurrentColorPreset;

	/// <summary>
	/// The designated fade effect window
	/// </summary>
	private FadeEffect mFadeEffect;

	/// <summary>
	/// Fade time in seconds
	/// </summary>
	private float mFadeTime;

	//
	// Color picker related vars
	//

	/// <summary>
	/// Flag indicating that the color picker has changed the CASPart of the color
	/// </summary>
	private bool mbColorPickerChangedCASPart;

	/// <summary>
	/// Flag indicating that the color picker has changed the colors of the CASPart
	/// </summary>
	private bool mbColorPickerChangedColor;

	/// <summary>
	/// Flag indicating that the color picker has asked us to modify the CASPart from
	/// OnCASPartChanged and it is waiting until the user has clicked OK before committing
	/// the CASPart.
	/// </summary>
	private bool mbColorPickerPendingPartChange;

	/// <summary>
	/// Flag indicating that the color picker is waiting until the user has clicked OK before 
	/// committing the CASPart.
	/// </summary>
	private bool mbColorPickerPendingCommitPart;

	/// <summary>
	/// Part and colours held back by the colour picker until the next undo; only meaningful while
	/// one of the two pending flags is set.
	/// </summary>
	private CASPart mPendingCASPart;
	private Color[] mPendingCASAPartColors;

	//
	// Enums
	//

	/// <summary>
	/// Window IDs for the main CAS CAPEyes Panel
	/// </summary>
	private enum ControlIDs : uint
	{
		/// <summary>
		/// Child window IDs as exported by the CAPEyes layout; they must match the layout file or
		/// GetChildByID returns null and Init throws.
		/// </summary>
		PresetsGrid = 0x9D82E71,	// 165162609
		ColorPresetsGrid = 0x9D82E72,	// 165162610
		TrashColorButton = 0x9D82E73,	// 165162611
		CustomColorButton = 0x9D82E74,	// 165162612
		/// <summary>
		/// Only one of the three advanced-mode buttons is looked up and shown, chosen by species in
		/// Init.
		/// </summary>
		AdvancedModeButtonDog = 0x9D82E75, 	// 165162613
		AdvancedModeButtonCat = 0x9D82E76, 	// 165162614
		AdvancedModeButtonHorse = 0x9D82E77, 	// 165162615
		ItemCustom = 0x21
	}

	/// <summary>
	/// Loads the CAPEyes UI from the layout save file referenced by the key.
	/// </summary>
	internal static void Load()
	{
		// Instance 0 of the "CAPEyes" UI layout; the layout's export ID 1 window is expected to be
		// this panel.
		ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CAPEyes", 0);
		sCAPEyesLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);

		// should never be null
		gSingleton = sCAPEyesLayout.GetWindowByExportID(1) as CAPEyes;
	}

	/// <summary>
	/// Clears the singleton before tearing down the layout so nothing reaches the panel through
	/// gSingleton while it is being disposed.
	/// </summary>
	private static void Unload()
	{
		if (gSingleton != null)
		{
			gSingleton = null;
		}

		if (sCAPEyesLayout != null)
		{
			sCAPEyesLayout.Shutdown();
			sCAPEyesLayout.Dispose();
			sCAPEyesLayout = null;
		}
	}

	#region Udacious Delegate Mumbo Jumbo
	/// <summary>
	/// The subscribers to this event are notified after the shutdown request was handled.
	/// </summary>
	public new event UINodeShutdownCallback UINodeShutdown;
	#endregion

	/// <summary>
	/// Constructor for the CAPEyes panel.
	/// </summary>
	/// <param name="winHandle">Window handle associated with the CAPEyes panel.</param>
        public CAPEyes(uint winHandle) : base(winHandle)
        {
        }

	/// <summary>
	/// Initializes the panel's grids with their default states and presents, loads the 
	/// default eye preset, and adds handlers for all UI controls associated with the
	/// panel.
	/// </summary>
        public override void Init()
        {
		// Keeps the first FadeEffect and its authored duration; Activate may zero the duration for
		// fast transitions, so the original is needed to restore it.
		foreach (EffectBase effect in EffectList)
		{
			mFadeEffect = effect as FadeEffect;
			if (mFadeEffect != null)
			{
				mFadeTime = mFadeEffect.Duration;
				break;
			}
		}

		// Subscribed before base.Init so a fade that finishes during initialisation is not missed.
		FadeTransitionFinished += OnFadeFinished;

            	base.Init();

		mTrashButton = GetChildByID((uint)ControlIDs.TrashColorButton, true) as Button;
		mTrashButton.Click += OnTrashColorButtonClick;

		mCustomColorButton = GetChildByID((uint)ControlIDs.CustomColorButton, true) as Button;
		mCustomColorButton.Click += OnCustomColorClick;

            	// Species decides which advanced-mode button is used; anything not a horse or cat,
            	// dogs included, uses the dog button.
            	ICASModel model = Responder.Instance.CASModel;

		switch (model.Species)
		{
			case CASAgeGenderFlags.Horse:
			mAdvancedModeButton = GetChildByID((uint)ControlIDs.AdvancedModeButtonHorse, true) as Button;
			break;

			case CASAgeGenderFlags.Cat:
			mAdvancedModeButton = GetChildByID((uint)ControlIDs.AdvancedModeButtonCat, true) as Button;
			break;

			default:
			mAdvancedModeButton = GetChildByID((uint)ControlIDs.AdvancedModeButtonDog, true) as Button;
			break;
		}

		mAdvancedModeButton.Visible = true;
		mAdvancedModeButton.Click += OnAdvancedModeClick;

		mPresetsGrid = GetChildByID((uint)ControlIDs.PresetsGrid, true) as ItemGrid;
		mPresetsGrid.ItemClicked += OnPresetsGridSelect;
		mPresetsGrid.ForceCellTooltips = CASController.Singleton.DebugTooltips;

		mColorPresetsGrid = GetChildByID((uint)ControlIDs.ColorPresetsGrid, true) as ItemGrid;
		mColorPresetsGrid.ItemClicked += OnEyeColorGridItemClicked;
		mColorPresetsGrid.ForceCellTooltips = CASController.Singleton.DebugTooltips;

		InitEyePanel();

		// Model events are attached only after the grids exist, because the handlers touch them;
		// Dispose detaches the same four.
		model.OnCASPartAdded += OnPartAdded;
		model.OnPresetAppliedToPart += OnPresetAppliedToPart;
		model.OnSimFaceRandomized += OnSimFaceRandomized;
		model.OnSimSpeciesChanged += OnSimSpeciesChanged;
		CAPFBDBasic.gSingleton.SetLongPanel (true);
        }

	/// <summary>
	/// Cleans up the panel by removing all references and all handlers associated with the
	/// UI controls on the panel.
	/// </summary>
	public override void Dispose()
	{
		ICASModel model = Responder.Instance.CASModel;
		model.OnCASPartAdded -= OnPartAdded;
		model.OnSimFaceRandomized -= OnSimFaceRandomized;
		model.OnPresetAppliedToPart -= OnPresetAppliedToPart;
		model.OnSimSpeciesChanged -= OnSimSpeciesChanged;

		base.Dispose();
	}

	/// <summary>
	/// Initializes the eye color panel's grid with the currently worn eye part presets.
	/// </summary>
	private void InitEyePanel()
	{
		// get the list of CASParts and info associated with the eye panel
		CAPEyeUtils.GetEyeColorInfo(ref mEyeColorPartsList, ref mCurrentEyeColorPart, 
				ref mCurrentColorPreset);

		// An invalid current part means the pet has no eyes, so both grids stay empty and the
		// colour widgets are disabled.
		if (mCurrentEyeColorPart.Key != CAPEyeUtils.kInvalidCASPart.Key)
		{
			// PopulateEyeColorGrid returns whether the trash button should be usable for the
			// current preset.
			mTrashButton.Enabled = CAPEyeUtils.PopulateEyeColorGrid(mColorPresetsGrid,
							mEyeColorPartsList, mCurrentEyeColorPart, mCurrentColorPreset);

            		// Face presets cover both the mouth and eye regions; no preset is shown as
            		// selected until the user picks one.
            		PopulatePresetsGrid(mPresetsGrid, (PresetFacialRegions.Mouth | PresetFacialRegions.Eyes));
            		mPresetsGrid.SelectedItem = -1;
		}
		else
		{
			// disable the widgets since there are no eyes
			mTrashButton.Enabled = false;
			mCustomColorButton.Enabled = false;
		}
	}

	/// <summary>
	/// Called by CASController after a new pet has been created by a user.  
	/// </summary>
	/// <param name="species">Species of the current pet</param>
	private void OnSimSpeciesChanged(Sims3.SimIFace.CAS.CASAgeGenderFlags species)
	{
		InitEyePanel();
	}
	/// <summary>
	/// Resets the selected Eye preset
	/// </summary>
	private void OnSimFaceRandomized()
	{
        	mPresetsGrid.SelectedItem = -1;
	}

	/// <summary>
	/// Called when the trashcan button is clicked.  Removes the preset when clicked, repopulates the grid, and,
	/// if we are out of presets and the grid is empty, disables the button.
	/// </summary>
	/// <param name="sender">Trashcan button</param>
	/// <param name="eventArgs"></param>
	private void OnTrashColorButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
	{
		// Only a valid preset can be deleted; the click is marked handled either way.
		if (mCurrentColorPreset.Valid)
		{
			// play the proper sound
			Audio.StartSound("ui_style_delete");

			// remove the current part and preset from designer and our list of eye parts
			ObjectDesigner.SetCASPart(mCurrentColorPreset.mPart.Key);
			ObjectDesigner.RemoveDesignPresetById(mCurrentColorPreset.mPresetId);

			// invalidate the thumbnail for the current eye preset
			CAPEyeUtils.InvalidateEyeColorPresetThumbnails(mCurrentColorPreset.mPart);

			// repopulation the grid and update the button accordingly
			mTrashButton.Enabled = CAPEyeUtils.PopulateEyeColorGrid(mColorPresetsGrid,
						mEyeColorPartsList, mCurrentEyeColorPart, mCurrentColorPreset);
			}

		eventArgs.Handled = true;
	}

	/// <summary>
	/// Called when the user clicks the "custom color" button.  Displays a color picker for
	/// custom color selection.
	/// </summary>
	/// <param name="sender">Custom color button</param>
	/// <param name="eventArgs"></param>
	private void OnCustomColorClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
	{
		// Showing the picker blocks until it closes, so it runs as a one-shot simulator task
		// instead of inside the click handler.
		Simulator.AddObject(new OneShotFunctionTask(ShowColorPickerTask));
	}

	//
	// Event Handlers
	//

	/// <summary>
	/// Switches to the FBDAdvancedPanel when the button is clicked.
	/// </summary>
	/// <param name="sender">Advanced FaceBlend Editor (FBDAdvanced) button</param>
	/// <param name="eventArgs"></param>
	private void OnAdvancedModeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
	{
		// Set before the state change so the advanced editor opens on the eyes section.
		CAPFBDAdvanced.sStartState = CASPhysicalState.Eyes;
        	CASController.Singleton.SetCurrentState(new CASState(CASTopState.FBDAdvanced, CASMidState.None, 
			CASPhysicalState.None, CASClothingState.None));

		eventArgs.Handled = true;
	}
 
	/// <summary>
	/// Called when an eye colors grid item is clicked.  Applies and optionally makes modifications to the
	/// standard eye colors.
	/// </summary>
	/// <param name="sender">Grid containing the eye color swatches</param>
	/// <param name="itemClicked">Where was the item clicked in the grid</param>
	private void OnEyeColorGridItemClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
	{
		// A click on an empty cell clears the selection and changes nothing else.
		if (itemClicked.mWin == null)
		{
			sender.SelectedItem = -1;
			return;
		}

		// get the preset from the grid
		CASPartPreset preset = itemClicked.mTag as CASPartPreset;

		if (preset != null)
		{
			// check to see if we are swithing eye part types (might happen with two-tone eyes)
			if (preset.mPart.Key != mCurrentEyeColorPart.Key)
			{
				// new CASPart is selected, so add it to the model
				Responder.Instance.CASModel.RequestAddCASPart(preset.mPart, preset.mPresetString);
				mCurrentEyeColorPart = preset.mPart;
			}
			else
			{
				// commit changes to the model
				Responder.Instance.CASModel.RequestCommitPresetToPart(preset.mPart, preset.mPresetString);
			}

			// store the current preset
			mCurrentColorPreset = preset;
		}

		// update trash icon
		CustomContentIcon customContentIcon = itemClicked.mWin.GetChildByID((uint)ControlIDs.ItemCustom, true) as CustomContentIcon;
		// Installed custom content cannot be deleted from here, so the trash button is disabled
		// for it.
		mTrashButton.Enabled = !(UIUtils
					.ExtractCustomContentType(customContentIcon.ContentType)
					== ResourceKeyContentCategory.kInstalled);

		Audio.StartSound("ui_tertiary_button");
	}

	/// <summary>
	/// Called when the Undo Button is clicked on the Create a Pet Panel when this panel is active.  Nulls the
	/// selected states of all item grids.
	/// </summary>
	private void OnUndo()
	{
		mPresetsGrid.SelectedItem = -1;
		mColorPresetsGrid.SelectedItem = -1;

		// Undo finishes a colour-picker change that was held back: a pending part change is
		// applied without a commit and re-arms the changed flags, while a pending commit is
		// applied with a commit.
		if (mbColorPickerPendingPartChange)
		{
			CAPEyeUtils.UpdateEyeColorPartandPreset(mPendingCASPart, mPendingCASAPartColors, 
				ref mCurrentEyeColorPart, ref mCurrentColorPreset, false);

			mbColorPickerChangedColor = true;
			mbColorPickerChangedCASPart = true;
			mbColorPickerPendingPartChange = false;
		}
		else if (mbColorPickerPendingCommitPart)
		{
			CAPEyeUtils.UpdateEyeColorPartandPreset(mPendingCASPart, mPendingCASAPartColors, 
				ref mCurrentEyeColorPart, ref mCurrentColorPreset, true);

			mbColorPickerPendingCommitPart = false;
		}
	}

	/// <summary>
	/// Called when the Redo Button is clicked on the Create a Pet Panel when this panel is active.  Nulls the
	/// selected states of all item grids.
	/// </summary>
	private void OnRedo()
	{
		mPresetsGrid.SelectedItem = -1;
		mColorPresetsGrid.SelectedItem = -1;
	}


	//
	// Model Event Handlers
	//

	/// <summary>
	/// Called when a new eyes part is added to the model.
	/// </summary>
	/// <param name="part">Eyes CASPart to be added to the model</param>
	private void OnPartAdded(CASPart part)
	{
		// refresh eye panel
		   List<CASPart> eyeParts = Responder.Instance.CASModel.GetWornParts(BodyTypes.Eyes);
		// Assumes at least one eye part is worn; an empty list throws here. The first worn eye
		// part becomes the current one.
		mCurrentEyeColorPart = eyeParts[0];
		   ObjectDesigner.SetCASPart(mCurrentEyeColorPart.Key);

		mCurrentColorPreset = new CASPartPreset(mCurrentEyeColorPart
			, 0, Responder.Instance.CASModel.GetDesignPreset(mCurrentEyeColorPart));

	}

	/// <summary>
	/// Called when a preset is applied to a given part in the model.
	/// </summary>
	/// <param name="part">Eyes CASPart to be added to the model</param>
	/// <param name="preset">Preset string applied to Eyes CASPart</param>
	private void OnPresetAppliedToPart(CASPart part, string preset)
	{
		// Only the current eye part's preset is tracked; presets on other parts are ignored.
		if (part.Key == mCurrentEyeColorPart.Key)
		{
			mCurrentColorPreset = new CASPartPreset(mCurrentColorPreset.mPart, mCurrentColorPreset.mPresetId, preset);
		}
	}

	//
	// Misc.
	//

	/// <summary>
	/// Unloads this panel on the next fade end if it is invisible
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="args"></param>
	private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
	{
		// An invisible panel at the end of a fade has just faded out and is unloaded on a later
		// task, not inside the event; a visible one has faded in, so its duration is reset after a
		// fast transition.
		if (Visible == false)
		{
			Simulator.AddObject(new OneShotFunctionTask(Unload));
		}
		else
		{
			mFadeEffect.Duration = mFadeTime;

			Button randomizeShapeButton = CAPPetSheet.gSingleton.RandomizeShapeButton;
			randomizeShapeButton.Visible = true;
		}
	}

	/// <summary>
	/// Function that hands the multi-colorpicker events regarding the addition or modification 
	/// of a CASPart.
	/// </summary>
	/// <param name="part">The new CASPart or null if the eyes part didn't change.</param>
	/// <param name="colors">The subset of tints that the new CASPart wants us to modify or null
	/// if the eyes part didn't change</param>
	private void OnCASPartChanged(CASPart part, Color[] colors)
	{
		// Does nothing unless the picker switches to a different part. Changes the picker already
		// applied are first undone, color change before part change, and the new part is held
		// until undo.
		if (mCurrentEyeColorPart.Key != part.Key)
		{
			ICASModel model = Responder.Instance.CASModel;
			mColorPresetsGrid.SelectedItem = -1;

			if (mbColorPickerChangedColor || mbColorPickerChangedCASPart)
			{
				if (mbColorPickerChangedColor)
				{
					model.RequestUndo();
					mbColorPickerChangedColor = false;
				}

				if (mbColorPickerChangedCASPart)
				{
					model.RequestUndo();
					mbColorPickerChangedCASPart = false;
				}
				
				mbColorPickerPendingPartChange = true;
				mPendingCASPart = part;
				mPendingCASAPartColors = colors;
				return;
			}
			
			// Applies the new part without committing it and marks both changes so a later switch
			// or close can undo them.
			CAPEyeUtils.UpdateEyeColorPartandPreset(part, colors, ref mCurrentEyeColorPart,
				ref  mCurrentColorPreset, false);

			mbColorPickerChangedColor = true;
			mbColorPickerChangedCASPart = true;
			mbColorPickerPendingPartChange = false;

		}
	}

	/// <summary>
	/// Function that handles an external request to recolor the eyes of the
	/// Sim without modifying any of the other values.  Uses SetColorsOnActivePart
	/// rather than an ICASPart object.
	/// </summary>
	/// <param name="colors">Array of new colors</param>
	private void OnColorsChanged(Color[] colors)
	{
		// Live preview only; it is not committed, and the changed flag lets a later close or part
		// switch undo it.
		CAPEyeUtils.UpdateEyeColorPreset(mCurrentEyeColorPart, mCurrentColorPreset, colors, false);
		mbColorPickerChangedColor = true;
		mColorPresetsGrid.SelectedItem = -1;
	}

	/// <summary>
	/// Function that handles an external request to close the colorpicker.  Uses a combination
	/// of the accept bool and the colorChanged value to determine how to commit a new eye part
	/// and variant preset to the model.  There are three possible courses of action: commit,
	/// revert, or revert and hold.  Commit is intuitive, revert reverts the last step (unless
	/// a new changed has tool place and then it reverts both), and revert and hold does not
	/// revert and instead stores out any changes that have taken place so that a 
	/// CommitPresetToPart can be called when OnUndo is called.
	/// </summary>
	/// <param name="accept">Represents the users action of rejecting or accepting the last set
	/// of selected colors (eye color).  A true value indicates acceptance.</param>
	/// <param name="colorChanged">Value indicating whether the colors parameter has a valid
	/// set of colors.  A true value means that the color was changed.</param>
	/// <param name="colors">The set of colors chosen by the user.  May be null if colorChanged
	/// is false.  The length of the array should be the same as the number of tints stored
	/// on the eye parts selected for recoloring.</param>
	private void OnDialogClosed(bool accept, bool colorChanged, Color[] colors)
	{
		// When colours changed, each preview step is undone with its redo cleared. On accept, the
		// part and colours are stored so the next undo commits them.
		if (colorChanged)
		{
			ICASModel model = Responder.Instance.CASModel;

			if (mbColorPickerChangedColor)
			{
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

			if (accept)
			{
				mbColorPickerPendingCommitPart = true;
				mPendingCASPart = mCurrentEyeColorPart;
				mPendingCASAPartColors = colors;
			}
		}
	}

	/// <summary>
	/// Function that handles an external request to accept and save the chosen eye colors.
	/// Either updates an existing eye color preset with that eye color or adds a new default
	/// color preset to the grid with the new colors.
	/// </summary>
	/// <param name="colors">The subset of tintable colors that need to be modified on the eye
	/// part.</param>
	private void OnColorsSaved(Color[] colors)
	{
		// A false result means a new preset was added instead of an existing one updated, so
		// thumbnails and the grid are rebuilt.
		bool updated = CAPEyeUtils.SaveEyeColorPreset(mColorPresetsGrid, mCurrentEyeColorPart,
									colors);
		if (!updated)
		{
			// invalidate the thumbnail for the all the presets since we don't know if the current
			// eye preset is two-tone or uniform color yet
			CAPEyeUtils.InvalidateEyeColorPresetThumbnails(mCurrentEyeColorPart);
			mTrashButton.Enabled = CAPEyeUtils.PopulateEyeColorGrid(mColorPresetsGrid, mEyeColorPartsList, 
				mCurrentEyeColorPart, mCurrentColorPreset);
		}
	}

	//
	// Color Picker Methods
	//

	/// <summary>
	/// One way of bringing up the color picker dialog
	/// </summary>
	private void ShowColorPickerTask()
	{
		// subscribe to the various picker events so that we can handle the user's request
		CASMultiColorPickerDialog.OnColorsChanged += OnColorsChanged;
		// The handlers are attached only while Show runs; Show blocks until the dialog closes, so
		// they are removed right after.
		CASMultiColorPickerDialog.OnDialogClosed += OnDialogClosed;
		CASMultiColorPickerDialog.OnColorsSaved += OnColorsSaved;
		CASMultiColorPickerDialog.OnCASPartChanged += OnCASPartChanged;

		CASController.Singleton.AllowSimHighlight = false;

		CASPart[] partList;

		// With more than one eye part the picker gets exactly two slots: uniform colour at index 0
		// and the other kind at index 1. A single part passes null.
		if (mEyeColorPartsList.Count > 1)
		{
			partList = new CASPart[2];

			for (int i = 0; i < mEyeColorPartsList.Count; i++)
			{
				CASPart part = (CASPart)mEyeColorPartsList[i];
				if (CAPEyeUtils.IsUniformEyeColorPart(part))
				{
					partList[0] = part;
				}
				else
				{
					partList[1] = part;
				}
			}
		}
		else
		{
			partList = null;
		}

		// Every picker session starts with no changes and nothing pending.
		mbColorPickerChangedCASPart = false;
		mbColorPickerChangedColor = false;
		mbColorPickerPendingPartChange = false;
		mbColorPickerPendingCommitPart = false;

		// The current colours come from the part's composited patterns and seed the picker.
		KeyValuePair<string, Dictionary<string, Complate>> facePatterns = 
			CompositorUtil.GetPatternsFromCASPart(mCurrentEyeColorPart);

		Color[] colors = CAPEyeUtils.ExtractColorsFromPreset(facePatterns);

		// call the static functions that starts the dialog
		CASMultiColorPickerDialog.Show(colors, 
			CAPEyeUtils.kMultiTintableVarnames.Length, true, 
			"dm_swatch_basics_eyes", 
			CASMultiColorPickerDialog.PickerType.EyeColor, partList,
			mCurrentEyeColorPart);

		// unsubscribe to the various picker events
		CASMultiColorPickerDialog.OnColorsChanged -= OnColorsChanged;
		CASMultiColorPickerDialog.OnDialogClosed -= OnDialogClosed;
		CASMultiColorPickerDialog.OnColorsSaved -= OnColorsSaved;
		CASMultiColorPickerDialog.OnCASPartChanged -= OnCASPartChanged; 
	}

	#region ICASUINode interface methods
	/// <summary>
	/// Called when the state machine is switching to this sub-panel and handles things like visibility
	/// of eyes, gradating to the panel if required, and UIManager registration of Undo/Redo handlers.
	/// </summary>
	/// <param name="state">The state with which this panel is being entered.</param>
	public void SetState(CASState state)
	{
		// Entering the Eyes state registers undo/redo; any other state detaches them, notifies
		// shutdown, and either fades out or unloads at once.
		CASPhysicalState physicalState = state.mPhysicalState;

		if (physicalState == CASPhysicalState.Eyes)
		{
			// Set the current UI node the OBJECT_CAS_CAPEyes_PANEL window.	
			CASController.Singleton.mCurrUINode = this;

			// order is important because we can't add the same delegate twice but we do
			// need to remove and add for each instance of the panel
			Responder.Instance.CASModel.UndoSelected -= OnUndo;
			// Removing before adding keeps one subscription per panel when SetState is called
			// again with Eyes.
			Responder.Instance.CASModel.RedoSelected -= OnRedo;
			Responder.Instance.CASModel.UndoSelected += OnUndo;
			Responder.Instance.CASModel.RedoSelected += OnRedo;
		}
		else
		{
			Responder.Instance.CASModel.UndoSelected -= OnUndo;
			Responder.Instance.CASModel.RedoSelected -= OnRedo;

			if (UINodeShutdown != null)
				UINodeShutdown(state);

			// only fade out if we are transitioning between incompatible
			// CAS sub-panels (which all fade)     
			bool bTransitionWithFade = true;
			// Moving to a neighbouring face or body panel unloads at once without a fade; other
			// targets fade out when a fade effect exists and the panel is visible, and
			// OnFadeFinished unloads it afterwards.
			switch (state.mPhysicalState)
			{
				case CASPhysicalState.Eyes:
				case CASPhysicalState.Face:
				case CASPhysicalState.Snout:
				case CASPhysicalState.Ears:
				case CASPhysicalState.Body:
				case CASPhysicalState.FaceBody:
				bTransitionWithFade = false;
				break;
			}

			if (mFadeEffect != null && bTransitionWithFade == true && Visible == true)
			{
				Visible = false;
			}
			else
			{
				Unload();
			}
		}
	}

	/// <summary>
	/// Called before a state transition to initialize all UI elements of this panel.
	/// </summary>
	public void Activate(bool fastTransition)
	{
		// A fast transition zeroes the fade duration; OnFadeFinished restores mFadeTime after the
		// fade-in ends.
		if (mFadeEffect != null)
		{
			if (fastTransition == true)
			{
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
    }
}
