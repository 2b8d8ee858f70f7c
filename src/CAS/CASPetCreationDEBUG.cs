/*
 * A debug window in Create-a-Sim lets the user pick a species, gender and age from three combo
 * boxes and then ask the CAS model for a new pet with that combination. Load builds the window
 * from its UI layout and keeps it in static fields, so Show, Hide and Unload act on that one
 * instance and do nothing before Load succeeds. Init fills the combo boxes and then computes the
 * combined flags. Each later selection change recomputes them, and the add button sends whatever
 * value was last computed.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS {
    public class CASPetCreationDEBUG : Window {
        private enum ControlIDs : uint {
            AddPetButton = 0x0b6127ffU,
            SpeciesComboBox = 0x0b6bb090U,
            GenderComboBox = 0x0b6bb0a0U,
            AgeComboBox = 0x0b6bb120U
        }

        /// <summary>
        /// Bitwise OR of the selected species, gender and age tags. It is rebuilt in full on every
        /// selection change and read by the add-pet handler.
        /// </summary>
        private CASAgeGenderFlags mAgeGenderSpecies;
        private Button mAddPetButton;
        private ComboBox mSpeciesComboBox;
        private ComboBox mGenderComboBox;
        private ComboBox mAgeComboBox;
        private static Layout sLayout;
        private static CASPetCreationDEBUG sInstance;

        public CASPetCreationDEBUG(uint winHandle) : base(winHandle) {
            // Empty constructor
        }

        public override void Init() {
            mAddPetButton = (GetChildByID(0x0b6127ffU, true) as Button);
            mAddPetButton.Click += OnAddPetButtonClick;
            mSpeciesComboBox = (GetChildByID(0x0b6bb090U, true) as ComboBox);
            mSpeciesComboBox.SelectionChange += OnAgeGenderSpeciesComboBoxSelectionChange;
            mGenderComboBox = (GetChildByID(0x0b6bb0a0U, true) as ComboBox);
            mGenderComboBox.SelectionChange += OnAgeGenderSpeciesComboBoxSelectionChange;
            mAgeComboBox = (GetChildByID(0x0b6bb120U, true) as ComboBox);
            mAgeComboBox.SelectionChange += OnAgeGenderSpeciesComboBoxSelectionChange;
            // Populating must come before the update below, because the update indexes EntryTags
            // by each box's CurrentSelection and would find empty lists otherwise.
            PopulateAgeGenderSpeciesComboBoxes();
            UpdateAgeGenderSpeciesFromComboBoxes();
        }

        public static bool Load() {
            ResourceKey key = ResourceKey.CreateUILayoutKey("CASPetCreationDEBUG", 0U);
            sLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.CAS);
            if (sLayout != null) {
                // The layout's window exported as ID 1 must be this class; if it is not, the
                // layout is torn down and Load reports failure, leaving both statics null.
                sInstance = (sLayout.GetWindowByExportID(1) as CASPetCreationDEBUG);
                if (sInstance != null) {
                    return true;
                }
                sLayout.Shutdown();
                sLayout.Dispose();
                sLayout = null;
            }
            return false;
        }

        public static void Unload() {
            if (sInstance != null) {
                sInstance.Visible = false;
                // Clearing the instance makes Show and Hide no-ops from here on; if Load never
                // kept a layout, the teardown below is skipped.
                sInstance = null;
            }
            if (sLayout != null) {
                sLayout.Shutdown();
                sLayout.Dispose();
                sLayout = null;
            }
        }

        public static void Show() {
            if (sInstance != null) {
                sInstance.Visible = true;
            }
        }

        public static void Hide() {
            if (sInstance != null) {
                sInstance.Visible = false;
            }
        }

        private void PopulateAgeGenderSpeciesComboBoxes() {
            mSpeciesComboBox.ValueList.Clear();
            mGenderComboBox.ValueList.Clear();
            mAgeComboBox.ValueList.Clear();
            // Each entry's tag is the flag itself, so EntryTags lines up index for index with the
            // order of adding here, and the shown text is the enum name.
            mSpeciesComboBox.ValueList.Add(CASAgeGenderFlags.Dog.ToString(), CASAgeGenderFlags.Dog);
            mSpeciesComboBox.ValueList.Add(CASAgeGenderFlags.LittleDog.ToString(), CASAgeGenderFlags.LittleDog);
            mSpeciesComboBox.ValueList.Add(CASAgeGenderFlags.Cat.ToString(), CASAgeGenderFlags.Cat);
            mSpeciesComboBox.ValueList.Add(CASAgeGenderFlags.Horse.ToString(), CASAgeGenderFlags.Horse);
            mGenderComboBox.ValueList.Add(CASAgeGenderFlags.Male.ToString(), CASAgeGenderFlags.Male);
            mGenderComboBox.ValueList.Add(CASAgeGenderFlags.Female.ToString(), CASAgeGenderFlags.Female);
            mAgeComboBox.ValueList.Add(CASAgeGenderFlags.Adult.ToString(), CASAgeGenderFlags.Adult);
            mAgeComboBox.ValueList.Add(CASAgeGenderFlags.Child.ToString(), CASAgeGenderFlags.Child);
            mAgeComboBox.ValueList.Add(CASAgeGenderFlags.Elder.ToString(), CASAgeGenderFlags.Elder);
            // Selecting the first entry of each list makes the starting combination Dog, Male,
            // Adult.
            mSpeciesComboBox.CurrentSelection = 0U;
            mGenderComboBox.CurrentSelection = 0U;
            mAgeComboBox.CurrentSelection = 0U;
        }

        private void UpdateAgeGenderSpeciesFromComboBoxes() {
            // The value is reset before OR-ing so flags from an earlier selection do not linger;
            // for example, choosing Cat after Dog yields Cat, Male, Adult rather than both
            // species.
            mAgeGenderSpecies = (CASAgeGenderFlags)0;
            CASAgeGenderFlags speciesFlags = (CASAgeGenderFlags)mSpeciesComboBox.EntryTags[(int)mSpeciesComboBox.CurrentSelection];
            CASAgeGenderFlags genderFlags = (CASAgeGenderFlags)mGenderComboBox.EntryTags[(int)mGenderComboBox.CurrentSelection];
            CASAgeGenderFlags ageFlags = (CASAgeGenderFlags)mAgeComboBox.EntryTags[(int)mAgeComboBox.CurrentSelection];
            mAgeGenderSpecies |= speciesFlags | genderFlags | ageFlags;
        }

        private void OnAddPetButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs) {
            ICASModel casModel = Responder.Instance.CASModel;
            // The request is sent only when both the pet count and the total household count are
            // under their limits; otherwise the click does nothing visible, though it is still
            // marked handled.
            if (casModel.NumPetsInHousehold < CASPuck.kMaxPetsPerHousehold && casModel.NumInHousehold < CASPuck.kMaxPerHousehold) {
                casModel.RequestCreateNewPet(mAgeGenderSpecies);
            }
            eventArgs.Handled = true;
        }

        private void OnAgeGenderSpeciesComboBoxSelectionChange(WindowBase sender, UISelectionChangeEventArgs eventArgs) {
            UpdateAgeGenderSpeciesFromComboBoxes();
            eventArgs.Handled = true;
        }
    }
}
