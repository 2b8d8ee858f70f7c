using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.UI;

namespace Sims3.UI
{
	/// <summary>
	/// Dialog for the Sim Finder app on the Sim's smartphone.
	/// </summary>
	public class SimFinderAppDialog : SmartphoneDialogBase
	{
		#region ControlIDs

		/// <summary>
		/// ControlIDs taken from 'SimFinder.layout'.
		/// </summary>
		private enum ControlIDs : int
		{
			GenderComboBox = 0x0EA61810,
			AgeComboBox = 0x0EA618E0,
			SignComboBox = 0x0EA618F0,
			Trait1ComboBox = 0x0EA61900,
			Trait2ComboBox = 0x0EA61910,
			Trait3ComboBox = 0x0EA61920,
			Trait4ComboBox = 0x0EA61930,
			Trait5ComboBox = 0x0EA61940,
			FindASimButton = 0x0EA61970,
			/// <summary>
			/// Looked up by ID like the other controls; SetupControls assumes each ID resolves to a
			/// control of the cast type, as every field is used without a null check.
			/// </summary>
			CrackedOverlay = 0x00000001
		}
		#endregion

		private enum GenderSelection
		{
			/// <summary>
			/// Zero leaves gender unconstrained in the search.
			/// </summary>
			SurpriseMe = 0,
			Male,
			Female
		}
		private const string sLocalizationKey = "UI/Caption/SimFinderApp";
		private static string kLayoutName = "SimFinder";

		protected static string LocalizeString(string name, params object[] parameters)
		{
			return Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/SimFinderApp:" + name, parameters);
		}

		private Sims3.SimIFace.ObjectGuid mSimGuid = Sims3.SimIFace.ObjectGuid.InvalidObjectGuid;
		private ISimFinderAppModel mAppModel = null;
		private ComboBox mGenderCombo = null;
		private ComboBox mAgeCombo = null;
		private ComboBox mAstrologyCombo = null;
		private ComboBox mTrait1Combo = null;
		private ComboBox mTrait2Combo = null;
		private ComboBox mTrait3Combo = null;
		private ComboBox mTrait4Combo = null;
		private ComboBox mTrait5Combo = null;
		private Button mFindASimButton = null;
		private Window mCrackedOverlay = null;

		/// <summary>
		///	Constructor.
		/// </summary>
		/// <param name="simId">GUID of Sim used to load/save settings.</param>
		public SimFinderAppDialog(Sims3.SimIFace.ObjectGuid simId)
			: base(simId, Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/SimFinderApp:AppTitle"), kLayoutName)
		{
			mSimGuid = simId;
			mAppModel = Responder.Instance.SimFinderAppModel;

			// Controls must be looked up before they are populated, and the overlay must exist
			// before its visibility is set below.
			SetupControls();
			PopulateComboBoxes();

			//Show cracked layout when the smarphone is semi broken
			mCrackedOverlay.Visible = mAppModel.IsSmartPhoneBroken(mSimGuid);
		}

		/// <summary>
		/// Hooks up all the controls and event handlers
		/// </summary>
		private void SetupControls()
		{
			mGenderCombo = mModalDialogWindow.GetChildByID((uint)ControlIDs.GenderComboBox, true) as ComboBox;
			mGenderCombo.SelectionChange += OnGenderChanged;
			mAgeCombo = mModalDialogWindow.GetChildByID((uint)ControlIDs.AgeComboBox, true) as ComboBox;
			mAstrologyCombo = mModalDialogWindow.GetChildByID((uint)ControlIDs.SignComboBox, true) as ComboBox;
			mTrait1Combo = mModalDialogWindow.GetChildByID((uint)ControlIDs.Trait1ComboBox, true) as ComboBox;
			mTrait2Combo = mModalDialogWindow.GetChildByID((uint)ControlIDs.Trait2ComboBox, true) as ComboBox;
			mTrait3Combo = mModalDialogWindow.GetChildByID((uint)ControlIDs.Trait3ComboBox, true) as ComboBox;
			mTrait4Combo = mModalDialogWindow.GetChildByID((uint)ControlIDs.Trait4ComboBox, true) as ComboBox;
			mTrait5Combo = mModalDialogWindow.GetChildByID((uint)ControlIDs.Trait5ComboBox, true) as ComboBox;
			mFindASimButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.FindASimButton, true) as Button;
			mFindASimButton.Click += OnFindASimClicked;
			mCrackedOverlay = mModalDialogWindow.GetChildByID((uint)ControlIDs.CrackedOverlay, true) as Window;
		}

		/// <summary>
		/// Populates all the controls with the relevant data.
		/// </summary>
		private void PopulateComboBoxes()
		{
			mAppModel.PopulateGenderComboBox(ref mGenderCombo);
			mAppModel.PopulateAgeComboBox(ref mAgeCombo);
			mAppModel.PopulateSignComboBox(ref mAstrologyCombo);
			// All five trait boxes are filled from the same source, so a player can pick the same
			// trait in more than one box.
			mAppModel.PopulateTraitComboBox(ref mTrait1Combo);
			mAppModel.PopulateTraitComboBox(ref mTrait2Combo);
			mAppModel.PopulateTraitComboBox(ref mTrait3Combo);
			mAppModel.PopulateTraitComboBox(ref mTrait4Combo);
			mAppModel.PopulateTraitComboBox(ref mTrait5Combo);
		}

		/// <summary>
		/// Called when the 'Find A Sim' Button is clicked. Searches for a sim and closes the window.
		/// </summary>
		private void OnFindASimClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Unable to create a smartphone proxy object on the same thread as the UI.
			// Redirect it to the Simulator.
			Simulator.AddObject(new OneShotFunctionTask(FindASim));
			eventArgs.Handled = true;
			StopModal();
		}

		/// <summary>
		/// Performs the actual sim finding execution.
		/// </summary>
		private void FindASim()
		{
			// Gender, age and sign are pushed to the model before FindASim reads them; the search
			// call must stay last.
			mAppModel.ChangeGenderForFinder(ref mGenderCombo);
			mAppModel.ChangeAgesForFinder(ref mAgeCombo);
			mAppModel.ChangeAstrologicalSignForFinder(ref mAstrologyCombo);
			// The trait list accumulates across the five ChangeTraitsForFinder calls below, so it
			// must be cleared before them or traits from an earlier search would carry over.
			mAppModel.ClearSearchFortraitList(); // When call FindASim, clear temp list at first.
			mAppModel.ChangeTraitsForFinder(ref mTrait1Combo);
			mAppModel.ChangeTraitsForFinder(ref mTrait2Combo);
			mAppModel.ChangeTraitsForFinder(ref mTrait3Combo);
			mAppModel.ChangeTraitsForFinder(ref mTrait4Combo);
			mAppModel.ChangeTraitsForFinder(ref mTrait5Combo);
			mAppModel.FindASim(mSimGuid);
		}

		/// <summary>
		/// 	Called when the 'Gender' combobox selection is changed
		/// </summary>
		private void OnGenderChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
		{
			mAppModel.ChangeGenderForFinder(ref mGenderCombo);
			// The gender is stored first so the age and trait lists can be rebuilt for the new
			// gender; reversing the order would filter against the previous gender.
			mAppModel.ChangeGendersOfAges(ref mAgeCombo);
			mAppModel.ChangeGendersOfTraits(ref mTrait1Combo);
			mAppModel.ChangeGendersOfTraits(ref mTrait2Combo);
			mAppModel.ChangeGendersOfTraits(ref mTrait3Combo);
			mAppModel.ChangeGendersOfTraits(ref mTrait4Combo);
			mAppModel.ChangeGendersOfTraits(ref mTrait5Combo);

			// Force a redraw on the combo-boxes
			mAgeCombo.Invalidate();
			mTrait1Combo.Invalidate();
			mTrait2Combo.Invalidate();
			mTrait3Combo.Invalidate();
			mTrait4Combo.Invalidate();
			mTrait5Combo.Invalidate();
		}

		public static void Show(Sims3.SimIFace.ObjectGuid simGuid)
		{
			// The Sim Finder can't open while a Screen Capture event is happening.
			if (ScreenGrabController.InProgress)
				return;

			// StartModal blocks until StopModal is called, after which the dialog is disposed by
			// the using block.
			using (SimFinderAppDialog simFinderDialog = new SimFinderAppDialog(simGuid))
				simFinderDialog.StartModal();
		}
	}
}
