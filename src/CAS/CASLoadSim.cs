/*
 * Lets the user browse saved Sim and pet descriptions held by the CAS model, filter them by
 * species, age, gender and body shape, and load one into the current household. Load builds the
 * layout and singleton; Init wires the controls and model events, picks a starting species and
 * fills the grid. Each species, age, gender or body shape click stores the chosen button ID in a
 * ControlIDs field and calls PopulateSimGrid, which hands AddGridItem to the grid as a per-item
 * callback and treats a null item as the end of population. Clicking a cell requests a load and
 * sets mLoading, which blocks further grid clicks and the Close and Load handlers until a model
 * event queues WaitForSimLoad to clear it. SetState and OnFadeFinished decide when the controller
 * is deactivated and the layout unloaded, and thumbnails kept in mItems are disposed on every
 * refill and on Dispose.
 */
using System.Collections;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.Hud;

namespace Sims3.UI.CAS
{
    public class CASLoadSim : Window, ICASUINode
    {
        /// <summary>
        /// Holds one cell's thumbnail image so ClearThumbnailItems can dispose it later; an entry
        /// is added to mItems only when the cell's thumbnail window has an image drawable.
        /// </summary>
        private class SimThumbnailItem
        {
            public UIImage mThumbnail;
        }

        /// <summary>
        /// Snapshot of the filter values taken when population starts and passed as the context to
        /// every AddGridItem call, so one population run keeps using the filters it began with.
        /// </summary>
        private class SimGridContext
        {
            /// <summary>
            /// Index the current selection's key landed on during this run; it stays -1 when the
            /// key was not added, and -1 is also the value SetCustomButtonStates reads as no grid
            /// selection.
            /// </summary>
            public int mSelectedIndex = -1;
            public ICASModel mCasLogic;

            public CASAgeGenderFlags mSpeciesFlag;

            public CASAgeGenderFlags mAgeFlag;

            public CASAgeGenderFlags mGenderFlag;

            public BodyshapeType mBodyShape;

            public SimGridContext(ICASModel casLogic, CASAgeGenderFlags speciesflag, CASAgeGenderFlags ageFlag, CASAgeGenderFlags genderFlag, BodyshapeType bodyshape)
            {
                mCasLogic = casLogic;
                mSpeciesFlag = speciesflag;
                mAgeFlag = ageFlag;
                mGenderFlag = genderFlag;
                mBodyShape = bodyshape;
            }
        }

        /// <summary>
        /// Window IDs of the layout's children. Their numeric order matters: Init loops over
        /// contiguous runs (AllSpeciesSort to HorseSort, ElderlyTab to ToddlerTab, BodyshapeAllSort
        /// to BodyshapeFatSort), and the click handlers cast sender.ID back into this enum.
        /// </summary>
        private enum ControlIDs : uint
        {
            CloseButton = 98211839u,
            LoadButton = 98211841u,
            DeleteButton = 98211842u,
            ShareButton = 98211843u,
            FilterButton = 98211844u,
            SaveToBinButton = 98211846u,
            FilterInputBlocker = 98211847u,
            HeaderText = 98211872u,
            SimGrid = 98211845u,
            NoCustomText = 98211848u,
            ElderlyTab = 98211858u,
            AdultTab = 98211859u,
            YoungAdultTab = 98211860u,
            TeenTab = 98211861u,
            ChildTab = 98211862u,
            ToddlerTab = 98211863u,
            BabyTab = 98211864u,
            FemaleSort = 98212112u,
            MaleSort = 98212113u,
            AllGendersSort = 98212114u,
            BodyshapeHolder = 98212118u,
            BodyshapeAllSort = 98212119u,
            BodyshapeThinSort = 98212120u,
            BodyshapeAverageSort = 98212121u,
            BodyshapeFatSort = 98212122u,
            SpeciesFilterWindow = 201898384u,
            DetailFilterWindow = 201898368u,
            AllSpeciesSort = 201898464u,
            SimSort = 201898465u,
            DogSort = 201898466u,
            CatSort = 201898467u,
            HorseSort = 201898468u,
            AgeDetailBlock = 201966016u,
            PetAgeDetailBlock = 202315920u,
            DogBodySizeBlock = 202315904u,
            PetAdultTab = 202315936u,
            PetElderTab = 202315952u,
            DogBodySizeAll = 202315712u,
            DogBodySizeLittle = 202315728u,
            DogBodySizeFullSize = 202315744u
        }

        /// <summary>
        /// Tag stored with each grid cell and read back in OnSimGridClicked; being a struct,
        /// mCurrSimDescKeyPair holds a copy, and its HasValue tells whether anything is selected.
        /// </summary>
        private struct SimDescriptionKeyPair
        {
            public ISimDescription mSimDesc;

            public ResourceKey mSimDescKey;

            public ResourceKeyContentCategory mContentCategory;
        }

        private const string sLocalizationKey = "Ui/Caption/CAS/LoadSim";

        private Button mCloseButton;

        private Button mLoadButton;

        private ItemGrid mSimGrid;

        private Button mAllGendersSort;

        private Button mFemaleSort;

        private Button mMaleSort;

        private Button mShareButton;

        private Button mDeleteButton;

        private Button mSaveToBinButton;

        private Text mHeaderText;

        private Text mNoCustomText;

        /// <summary>
        /// Set from the filter toggle; while true, AddSimGridItem drops every entry whose icon does
        /// not report custom content.
        /// </summary>
        private bool mFilter;

        /// <summary>
        /// True from a grid click until WaitForSimLoad finishes; while set, grid clicks revert to
        /// mPreviousSelection and the Close and Load handlers return early.
        /// </summary>
        private bool mLoading;

        /// <summary>
        /// The window's fade effect found in Init, or null when none was found; Activate checks it
        /// for null before changing its duration.
        /// </summary>
        private FadeEffect mFadeEffect;

        /// <summary>
        /// The fade's original duration, kept so a zero-length fast transition from Activate can be
        /// undone.
        /// </summary>
        private float mFadeTime;

        /// <summary>
        /// Layout that owns the window; Load creates it and Unload shuts it down and disposes it.
        /// </summary>
        private static Layout sLoadSimLayout;

        /// <summary>
        /// Set by Load from the layout's first exported window and cleared by Unload.
        /// </summary>
        internal static CASLoadSim gSingleton;

        /// <summary>
        /// State the controller is sent to on Close or Load; the Load handler overwrites its top
        /// state with CreateASim or CreateAPet according to the selected description's species.
        /// </summary>
        private CASState mReturnState = new CASState(CASTopState.CreateASim, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None);

        /// <summary>
        /// Current choice of each filter group, stored as the ID of its selected button; mCurrAge
        /// is also overwritten by UpdateCurrentAgeId from the model's age whenever the age block is
        /// shown or hidden.
        /// </summary>
        private ControlIDs mCurrGender = ControlIDs.AllGendersSort;

        private ControlIDs mCurrAge = ControlIDs.YoungAdultTab;

        private ControlIDs mCurrBodyshapeID = ControlIDs.BodyshapeAllSort;

        private ControlIDs mCurrSpeciesID = ControlIDs.AllSpeciesSort;

        private ArrayList mItems = new ArrayList();

        /// <summary>
        /// Null when nothing is selected; drives SetCustomButtonStates and lets AddGridItem find
        /// and reselect the same key after a refill.
        /// </summary>
        private SimDescriptionKeyPair? mCurrSimDescKeyPair = null;

        /// <summary>
        /// Preview sim index captured when the LoadSim state is entered, restored by the Close
        /// handler without saving.
        /// </summary>
        private int mOriginalPreviewSim = -1;

        /// <summary>
        /// Grid selection to restore when the user clicks a cell while a load is still running.
        /// </summary>
        private int mPreviousSelection = -1;

        /// <summary>
        /// When true, the end of a fade-out deactivates the controller and queues Unload.
        /// </summary>
        private bool mUnloadAfterFade = true;

        public CASState ReturnState
        {
            get
            {
                return mReturnState;
            }
            set
            {
                mReturnState = value;
            }
        }

        public event UINodeShutdownCallback UINodeShutdown;

        public CASLoadSim(uint winHandle)
            : base(winHandle)
        {
        }

        /// <summary>
        /// Loads the layout into the CAS UI category and takes the window with export ID 1 as the
        /// singleton; the as cast leaves gSingleton null if that window is not a CASLoadSim.
        /// </summary>
        internal static void Load()
        {
            ResourceKey key = ResourceKey.CreateUILayoutKey("CASLoadSim", 0u);
            sLoadSimLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.CAS);
            gSingleton = sLoadSimLayout.GetWindowByExportID(1) as CASLoadSim;
        }

        /// <summary>
        /// Clears the singleton, then shuts down and disposes the layout; both fields are
        /// null-checked and cleared, so a second call does nothing.
        /// </summary>
        private static void Unload()
        {
            if (gSingleton != null)
            {
                gSingleton = null;
            }
            if (sLoadSimLayout != null)
            {
                sLoadSimLayout.Shutdown();
                sLoadSimLayout.Dispose();
                sLoadSimLayout = null;
            }
        }

        /// <summary>
        /// Order matters: the header, empty-text, grid and filter buttons are all fetched before
        /// UpdateDetailPicker and PopulateSimGrid, which dereference them, and the model events are
        /// subscribed last.
        /// </summary>
        public override void Init()
        {
            // Without EP5 the species picker is hidden and the detail picker is moved into its
            // place; mCurrSpeciesID is set to SimSort below, so only human filters apply.
            if (!GameUtils.IsInstalled(ProductVersion.EP5))
            {
                Window detailFilterWindow = GetChildByID(201898368u, recurse: true) as Window;
                Window speciesFilterWindow = GetChildByID(201898384u, recurse: true) as Window;
                detailFilterWindow.Position = speciesFilterWindow.Position;
                speciesFilterWindow.Visible = false;
            }
            // Each pass overwrites mFadeEffect and the loop stops at the first FadeEffect, so it
            // ends holding that effect or null.
            foreach (object effect in EffectList)
            {
                mFadeEffect = effect as FadeEffect;
                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }
            FadeTransitionFinished += OnFadeFinished;
            mCloseButton = GetChildByID(98211839u, recurse: true) as Button;
            mCloseButton.Click += OnCancelButtonClick;
            mLoadButton = GetChildByID(98211841u, recurse: true) as Button;
            mLoadButton.Click += OnLoadButtonClick;
            mDeleteButton = GetChildByID(98211842u, recurse: true) as Button;
            mDeleteButton.Click += OnDeleteButtonClick;
            mShareButton = GetChildByID(98211843u, recurse: true) as Button;
            mShareButton.Click += OnShareButtonClick;
            // Sets the Delete and Share tooltips for the model's current species before any cell
            // has been picked.
            UpdateTooltips(Responder.Instance.CASModel.Species);
            mSaveToBinButton = GetChildByID(98211846u, recurse: true) as Button;
            mSaveToBinButton.Click += OnSaveToBinButtonClick;
            // The button is hidden here and SetCustomButtonStates disables it in every branch.
            mSaveToBinButton.Visible = false;
            Button button = GetChildByID(98211844u, recurse: true) as Button;
            button.Click += OnFilterButtonClick;
            mAllGendersSort = GetChildByID(98212114u, recurse: true) as Button;
            mFemaleSort = GetChildByID(98212112u, recurse: true) as Button;
            mMaleSort = GetChildByID(98212113u, recurse: true) as Button;
            mAllGendersSort.Click += OnGenderAllSelect;
            mFemaleSort.Click += OnGenderFemaleSelect;
            mMaleSort.Click += OnGenderMaleSelect;
            // Relies on AllSpeciesSort through HorseSort having consecutive IDs; all five share
            // OnSpeciesSelect, which tells them apart by sender.ID.
            for (uint buttonId = 201898464u; buttonId <= 201898468u; buttonId++)
            {
                button = GetChildByID(buttonId, recurse: true) as Button;
                button.Click += OnSpeciesSelect;
            }
            // Covers ElderlyTab through ToddlerTab; the two pet age tabs have IDs outside this
            // run, so they are wired one by one below.
            for (uint buttonId = 98211858u; buttonId <= 98211863u; buttonId++)
            {
                button = GetChildByID(buttonId, recurse: true) as Button;
                button.Click += OnAgeTabSelect;
            }
            button = GetChildByID(202315936u, recurse: true) as Button;
            button.Click += OnAgeTabSelect;
            button = GetChildByID(202315952u, recurse: true) as Button;
            button.Click += OnAgeTabSelect;
            // Human body shape buttons and, below, the three dog size buttons share one handler;
            // GetCurrentBodyshape maps both sets onto BodyshapeType.
            for (uint buttonId = 98212119u; buttonId <= 98212122u; buttonId++)
            {
                button = GetChildByID(buttonId, recurse: true) as Button;
                button.Click += OnBodyshapeSelect;
            }
            button = GetChildByID(202315712u, recurse: true) as Button;
            button.Click += OnBodyshapeSelect;
            button = GetChildByID(202315728u, recurse: true) as Button;
            button.Click += OnBodyshapeSelect;
            button = GetChildByID(202315744u, recurse: true) as Button;
            button.Click += OnBodyshapeSelect;
            mSimGrid = GetChildByID(98211845u, recurse: true) as ItemGrid;
            mSimGrid.ItemClicked += OnSimGridClicked;
            mHeaderText = GetChildByID(98211872u, recurse: true) as Text;
            mNoCustomText = GetChildByID(98211848u, recurse: true) as Text;
            if (GameUtils.IsInstalled(ProductVersion.EP5))
            {
                mCurrSpeciesID = ControlIDs.AllSpeciesSort;
            }
            else
            {
                mCurrSpeciesID = ControlIDs.SimSort;
            }
            // Marks the starting species button selected so the UI matches mCurrSpeciesID before
            // the first population.
            button = (GetChildByID((uint)mCurrSpeciesID, recurse: true) as Button);
            button.Selected = true;
            UpdateDetailPicker();
            PopulateSimGrid();
            CASController.Singleton.SetFullbodyCam(true);
            ICASModel cASModel = Responder.Instance.CASModel;
            cASModel.OnSimLoaded += OnSimLoaded;
            cASModel.OnSimSaved += OnSimSaved;
            cASModel.OnSimPreviewChange += OnSimPreviewChange;
            cASModel.UndoSelected += OnUndoRedo;
            cASModel.RedoSelected += OnUndoRedo;
            Audio.StartSound("ui_hardwindow_open");
        }

        /// <summary>
        /// Removes the same five model handlers Init added, so later model events no longer reach
        /// this window, then disposes the thumbnails.
        /// </summary>
        public override void Dispose()
        {
            Audio.StartSound("ui_hardwindow_close");
            ICASModel cASModel = Responder.Instance.CASModel;
            cASModel.OnSimLoaded -= OnSimLoaded;
            cASModel.OnSimSaved -= OnSimSaved;
            cASModel.OnSimPreviewChange -= OnSimPreviewChange;
            cASModel.UndoSelected -= OnUndoRedo;
            cASModel.RedoSelected -= OnUndoRedo;
            ClearThumbnailItems();
        }

        /// <summary>
        /// AllSpeciesSort, or any ID not listed, maps to SpeciesMask, which IsFilterSatisfied
        /// treats as any species filtered by gender only.
        /// </summary>
        private CASAgeGenderFlags GetCurrentSpecies()
        {
            switch (mCurrSpeciesID)
            {
                case ControlIDs.SimSort:
                    return CASAgeGenderFlags.Human;
                case ControlIDs.DogSort:
                    return CASAgeGenderFlags.Dog;
                case ControlIDs.CatSort:
                    return CASAgeGenderFlags.Cat;
                case ControlIDs.HorseSort:
                    return CASAgeGenderFlags.Horse;
                default:
                    return CASAgeGenderFlags.SpeciesMask;
            }
        }

        /// <summary>
        /// Suffix for localization names: DogSort gives "Dog", so UpdateDetailPicker asks for
        /// "HeaderDog" and "NoCustomDog"; an unlisted ID gives an empty suffix.
        /// </summary>
        private string GetCurrentSpeciesLocKey()
        {
            switch (mCurrSpeciesID)
            {
                case ControlIDs.SimSort:
                    return "Sim";
                case ControlIDs.DogSort:
                    return "Dog";
                case ControlIDs.CatSort:
                    return "Cat";
                case ControlIDs.HorseSort:
                    return "Horse";
                case ControlIDs.AllSpeciesSort:
                    return "AllSpecies";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Reads the buttons' Selected state rather than mCurrGender, which is why the gender
        /// handlers set all three buttons; with neither Female nor Male selected both flags are
        /// returned and every gender matches.
        /// </summary>
        private CASAgeGenderFlags GetCurrentGender()
        {
            CASAgeGenderFlags result = CASAgeGenderFlags.Female | CASAgeGenderFlags.Male;
            if (mFemaleSort.Selected)
            {
                result = CASAgeGenderFlags.Female;
            }
            else if (mMaleSort.Selected)
            {
                result = CASAgeGenderFlags.Male;
            }
            return result;
        }

        /// <summary>
        /// The pet Adult and Elder tabs map onto the same flags as the human tabs; an ID not listed
        /// falls back to the mask of all seven ages.
        /// </summary>
        private CASAgeGenderFlags GetCurrentAge()
        {
            CASAgeGenderFlags result = CASAgeGenderFlags.Baby | CASAgeGenderFlags.Toddler | CASAgeGenderFlags.Child | CASAgeGenderFlags.Teen | CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult | CASAgeGenderFlags.Elder;
            switch (mCurrAge)
            {
                case ControlIDs.ElderlyTab:
                case ControlIDs.PetElderTab:
                    return CASAgeGenderFlags.Elder;
                case ControlIDs.AdultTab:
                case ControlIDs.PetAdultTab:
                    return CASAgeGenderFlags.Adult;
                case ControlIDs.YoungAdultTab:
                    return CASAgeGenderFlags.YoungAdult;
                case ControlIDs.TeenTab:
                    return CASAgeGenderFlags.Teen;
                case ControlIDs.ChildTab:
                    return CASAgeGenderFlags.Child;
                case ControlIDs.ToddlerTab:
                    return CASAgeGenderFlags.Toddler;
                case ControlIDs.BabyTab:
                    return CASAgeGenderFlags.Baby;
                default:
                    return result;
            }
        }

        /// <summary>
        /// The toddler tab forces All because PopulateSimGrid hides the body shape block for
        /// toddlers. Dog sizes reuse two values: DogBodySizeLittle gives Thin and
        /// DogBodySizeFullSize gives Fat, which IsFilterSatisfied reads as IsLittleDog and
        /// IsFullSizeDog; the two All buttons fall through to All.
        /// </summary>
        private BodyshapeType GetCurrentBodyshape()
        {
            if (mCurrAge == ControlIDs.ToddlerTab)
            {
                return BodyshapeType.All;
            }
            BodyshapeType result = BodyshapeType.All;
            switch (mCurrBodyshapeID)
            {
                case ControlIDs.BodyshapeAverageSort:
                    result = BodyshapeType.Average;
                    break;
                case ControlIDs.BodyshapeThinSort:
                case ControlIDs.DogBodySizeLittle:
                    result = BodyshapeType.Thin;
                    break;
                case ControlIDs.BodyshapeFatSort:
                case ControlIDs.DogBodySizeFullSize:
                    result = BodyshapeType.Fat;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Disposes each stored image and nulls it before emptying the list; every entry added to
        /// mItems is a SimThumbnailItem.
        /// </summary>
        private void ClearThumbnailItems()
        {
            for (int i = 0; i < mItems.Count; i++)
            {
                SimThumbnailItem simThumbnailItem = mItems[i] as SimThumbnailItem;
                if (simThumbnailItem.mThumbnail != null)
                {
                    simThumbnailItem.mThumbnail.Dispose();
                    simThumbnailItem.mThumbnail = null;
                }
            }
            mItems.Clear();
        }

        /// <summary>
        /// Sets the header and empty-list captions for the current species, then shows or hides the
        /// age and body shape blocks; each SetAgeBlockVisible call also resets mCurrAge from the
        /// model's age.
        /// </summary>
        private void UpdateDetailPicker()
        {
            string currentSpeciesLocKey = GetCurrentSpeciesLocKey();
            mHeaderText.Caption = LocalizeString("Header" + currentSpeciesLocKey);
            mNoCustomText.Caption = LocalizeString("NoCustom" + currentSpeciesLocKey);
            switch (mCurrSpeciesID)
            {
                case ControlIDs.AllSpeciesSort:
                    // All species hides both detail blocks, so age and body shape are not used for
                    // this view.
                    SetAgeBlockVisible(visible: false);
                    SetBodyShapeBlockVisible(visible: false);
                    break;
                case ControlIDs.SimSort:
                    SetAgeBlockVisible(visible: true);
                    SetBodyShapeBlockVisible(visible: true);
                    break;
                case ControlIDs.DogSort:
                    SetAgeBlockVisible(visible: true);
                    SetBodyShapeBlockVisible(visible: true);
                    break;
                case ControlIDs.CatSort:
                    SetAgeBlockVisible(visible: true);
                    SetBodyShapeBlockVisible(visible: false);
                    break;
                case ControlIDs.HorseSort:
                    SetAgeBlockVisible(visible: true);
                    SetBodyShapeBlockVisible(visible: false);
                    break;
            }
        }

        /// <summary>
        /// SimSort uses the human age block; every other species, All species included, uses the
        /// pet block. For pets the adult and elder tab icons are swapped to species images, taken
        /// from index 1 of each button's MultiDrawable; if either icon is missing, no image is
        /// changed.
        /// </summary>
        private void SetAgeBlockVisible(bool visible)
        {
            WindowBase childByID = GetChildByID(201966016u, recurse: true);
            WindowBase childByID2 = GetChildByID(202315920u, recurse: true);
            if (mCurrSpeciesID == ControlIDs.SimSort)
            {
                childByID.Visible = visible;
                childByID2.Visible = false;
            }
            else
            {
                childByID.Visible = false;
                childByID2.Visible = visible;
                if (visible)
                {
                    Button adultButton = GetChildByID(202315936u, recurse: true) as Button;
                    Button button = GetChildByID(202315952u, recurse: true) as Button;
                    IconDrawable iconDrawable = null;
                    IconDrawable iconDrawable2 = null;
                    MultiDrawable multiDrawable = adultButton.Drawable as MultiDrawable;
                    if (multiDrawable != null)
                    {
                        iconDrawable = (multiDrawable[1u] as IconDrawable);
                    }
                    multiDrawable = (button.Drawable as MultiDrawable);
                    if (multiDrawable != null)
                    {
                        iconDrawable2 = (multiDrawable[1u] as IconDrawable);
                    }
                    if (iconDrawable != null && iconDrawable2 != null)
                    {
                        switch (mCurrSpeciesID)
                        {
                            case ControlIDs.DogSort:
                                iconDrawable.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("cas_ccm_glb_dog_small", 0u));
                                iconDrawable2.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("cas_basics_i_age_elder_dog", 0u));
                                break;
                            case ControlIDs.CatSort:
                                iconDrawable.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("cas_ccm_glb_cat_small", 0u));
                                iconDrawable2.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("cas_basics_i_age_elder_cat", 0u));
                                break;
                            case ControlIDs.HorseSort:
                                iconDrawable.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("cas_ccm_glb_horse_small", 0u));
                                iconDrawable2.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("cas_basics_i_age_elder_horse", 0u));
                                break;
                        }
                        // Invalidate redraws both tabs so the new icons appear.
                        adultButton.Invalidate();
                        button.Invalidate();
                    }
                }
            }
            // Runs even when the block is being hidden, so mCurrAge always follows the model's
            // current age after a species change.
            UpdateCurrentAgeId();
        }

        /// <summary>
        /// Maps the model's age onto a tab of the block in use and selects that button. For
        /// example, with DogSort and a Teen model the pet switch takes its default and picks
        /// PetAdultTab; with SimSort an unlisted age picks AdultTab.
        /// </summary>
        private void UpdateCurrentAgeId()
        {
            ICASModel cASModel = Responder.Instance.CASModel;
            if (mCurrSpeciesID == ControlIDs.SimSort)
            {
                switch (cASModel.Age)
                {
                    case CASAgeGenderFlags.Baby:
                        mCurrAge = ControlIDs.BabyTab;
                        break;
                    case CASAgeGenderFlags.Toddler:
                        mCurrAge = ControlIDs.ToddlerTab;
                        break;
                    case CASAgeGenderFlags.Child:
                        mCurrAge = ControlIDs.ChildTab;
                        break;
                    case CASAgeGenderFlags.Teen:
                        mCurrAge = ControlIDs.TeenTab;
                        break;
                    case CASAgeGenderFlags.YoungAdult:
                        mCurrAge = ControlIDs.YoungAdultTab;
                        break;
                    case CASAgeGenderFlags.Adult:
                        mCurrAge = ControlIDs.AdultTab;
                        break;
                    case CASAgeGenderFlags.Elder:
                        mCurrAge = ControlIDs.ElderlyTab;
                        break;
                    default:
                        mCurrAge = ControlIDs.AdultTab;
                        break;
                }
            }
            else
            {
                switch (cASModel.Age)
                {
                    case CASAgeGenderFlags.Adult:
                        mCurrAge = ControlIDs.PetAdultTab;
                        break;
                    case CASAgeGenderFlags.Elder:
                        mCurrAge = ControlIDs.PetElderTab;
                        break;
                    default:
                        mCurrAge = ControlIDs.PetAdultTab;
                        break;
                }
            }
            Button button = GetChildByID((uint)mCurrAge, recurse: true) as Button;
            button.Selected = true;
        }

        /// <summary>
        /// Same split as the age block: the human body shape holder for SimSort, the dog size block
        /// for every other species.
        /// </summary>
        private void SetBodyShapeBlockVisible(bool visible)
        {
            WindowBase childByID = GetChildByID(98212118u, recurse: true);
            WindowBase childByID2 = GetChildByID(202315904u, recurse: true);
            if (mCurrSpeciesID == ControlIDs.SimSort)
            {
                childByID.Visible = visible;
                childByID2.Visible = false;
            }
            else
            {
                childByID.Visible = false;
                childByID2.Visible = visible;
            }
        }

        /// <summary>
        /// Rebuilds the grid from the model's descriptions. Thumbnails are disposed before the grid
        /// is cleared, the filters are snapshotted into a SimGridContext, and the input blocker
        /// stays visible until AddGridItem sees the end of the run. If the model has no description
        /// table, the grid stays empty and the empty-list text stays hidden.
        /// </summary>
        private void PopulateSimGrid()
        {
            ClearThumbnailItems();
            ICASModel cASModel = Responder.Instance.CASModel;
            if (mCurrSpeciesID == ControlIDs.SimSort)
            {
                // For humans the body shape block is hidden on the toddler tab, matching
                // GetCurrentBodyshape returning All for toddlers.
                SetBodyShapeBlockVisible(mCurrAge != ControlIDs.ToddlerTab);
            }
            mSimGrid.Clear();
            mNoCustomText.Visible = false;
            ResourceKey itemKey = ResourceKey.CreateUILayoutKey("CASLoadSimGridItem", 0u);
            SimGridContext context = new SimGridContext(cASModel, GetCurrentSpecies(), GetCurrentAge(), GetCurrentGender(), GetCurrentBodyshape());
            ResKeyTable simDescriptions = cASModel.SimDescriptions;
            if (simDescriptions != null)
            {
                WindowBase childByID = GetChildByID(98211847u, recurse: true);
                childByID.Visible = true;
                mSimGrid.BeginPopulating(AddGridItem, simDescriptions, 4, itemKey, context);
            }
            // Runs right after population starts, so it sees the previous mCurrSimDescKeyPair and
            // whatever the grid currently holds.
            SetCustomButtonStates();
        }

        /// <summary>
        /// Human gets the Sim strings; any other species flag gets the Pet strings.
        /// </summary>
        private void UpdateTooltips(CASAgeGenderFlags species)
        {
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            if (species == CASAgeGenderFlags.Human)
            {
                mDeleteButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip/CAS/Puck:DeleteSim", new object[0]);
                mShareButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip/CAS/Puck:ShareSim", new object[0]);
            }
            else
            {
                mDeleteButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip/CAS/Puck:DeletePet", new object[0]);
                mShareButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip/CAS/Puck:SharePet", new object[0]);
            }
        }

        /// <summary>
        /// With no selection every action button is disabled. Otherwise Load is enabled only while
        /// the household is below its cap for the selection's kind, for example a household whose
        /// sim count equals kMaxSimsPerHousehold disables Load and shows the capacity tooltip.
        /// Share and Delete are enabled only for custom or recently used content that is also
        /// selected in the grid.
        /// </summary>
        private void SetCustomButtonStates()
        {
            if (!mCurrSimDescKeyPair.HasValue)
            {
                mSaveToBinButton.Enabled = false;
                mShareButton.Enabled = false;
                mDeleteButton.Enabled = false;
                mLoadButton.Enabled = false;
                return;
            }
            ICASModel cASModel = Responder.Instance.CASModel;
            SimDescriptionKeyPair value = mCurrSimDescKeyPair.Value;
            if (value.mSimDesc.IsHuman)
            {
                mLoadButton.Enabled = (cASModel.NumSimsInHousehold < (uint)CASPuck.kMaxSimsPerHousehold);
                if (!mLoadButton.Enabled)
                {
                    mLoadButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Global:AtSimCapacity", new object[0]);
                }
                else
                {
                    mLoadButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Global:Accept", new object[0]);
                }
            }
            else
            {
                mLoadButton.Enabled = (cASModel.NumPetsInHousehold < (uint)CASPuck.kMaxPetsPerHousehold);
                if (!mLoadButton.Enabled)
                {
                    mLoadButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Global:AtPetCapacity", new object[0]);
                }
                else
                {
                    mLoadButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Global:Accept", new object[0]);
                }
            }
            switch (value.mContentCategory)
            {
                case ResourceKeyContentCategory.CustomContent:
                case ResourceKeyContentCategory.RecentlyUsedContent:
                    {
                        bool hasSelection = mSimGrid.SelectedItem != -1;
                        mSaveToBinButton.Enabled = false;
                        mShareButton.Enabled = hasSelection;
                        mDeleteButton.Enabled = hasSelection;
                        break;
                    }
                default:
                    mSaveToBinButton.Enabled = false;
                    mShareButton.Enabled = false;
                    mDeleteButton.Enabled = false;
                    break;
            }
        }

        /// <summary>
        /// Four cases, each testing flags with a bitwise AND that must be non-zero. SpeciesMask
        /// checks gender only; Human checks age, gender and body shape; Dog maps All, Thin and Fat
        /// onto any, little or full-size dogs; every other species needs an exact Species match
        /// plus age and gender, so body shape is ignored for cats and horses. For example, on the
        /// Cat Elder tab an adult cat gives Age &amp; Elder == 0 and is rejected.
        /// </summary>
        private bool IsFilterSatisfied(ISimDescription simDesc, SimGridContext gridContext)
        {
            if (gridContext.mSpeciesFlag == CASAgeGenderFlags.SpeciesMask)
            {
                return (simDesc.Gender & gridContext.mGenderFlag) != 0;
            }
            if (gridContext.mSpeciesFlag == CASAgeGenderFlags.Human && simDesc.IsHuman)
            {
                return ((simDesc.Age & gridContext.mAgeFlag) != 0) && ((simDesc.Gender & gridContext.mGenderFlag) != 0) && ((simDesc.Bodyshape & gridContext.mBodyShape) != 0);
            }
            if (gridContext.mSpeciesFlag == CASAgeGenderFlags.Dog && simDesc.IsADogSpecies)
            {
                return (gridContext.mBodyShape == BodyshapeType.All || (gridContext.mBodyShape == BodyshapeType.Thin && simDesc.IsLittleDog) || (gridContext.mBodyShape == BodyshapeType.Fat && simDesc.IsFullSizeDog)) && ((simDesc.Age & gridContext.mAgeFlag) != 0) && ((simDesc.Gender & gridContext.mGenderFlag) != 0);
            }
            // Also catches a Human or Dog filter paired with a description of another species,
            // which then fails the exact Species comparison.
            return ((simDesc.Species == gridContext.mSpeciesFlag) && ((simDesc.Age & gridContext.mAgeFlag) != 0) && ((simDesc.Gender & gridContext.mGenderFlag) != 0));
        }

        /// <summary>
        /// Per-item callback for the grid. It returns true only when the entry passed the filters
        /// and was handed to AddSimGridItem, and false for skipped entries and for the final null
        /// item.
        /// </summary>
        private bool AddGridItem(ItemGrid grid, object current, ResourceKey itemKey, object context)
        {
            SimGridContext simGridContext = context as SimGridContext;
            if (current != null)
            {
                ResourceKey resourceKey = (ResourceKey)current;
                // GetSimDescription overwrites this category through ref; BaseGame is only the
                // starting value.
                ResourceKeyContentCategory contentCategory = ResourceKeyContentCategory.BaseGame;
                ISimDescription simDescription = simGridContext.mCasLogic.GetSimDescription(resourceKey, ref contentCategory);
                OccultTypes occultTypeFromKey = simGridContext.mCasLogic.GetOccultTypeFromKey(resourceKey);
                // Downloaded content is skipped entirely while custom content is turned off.
                if (!DownloadContent.IsCustomContentEnabled() && DownloadContent.IsDownloadContentCategory(contentCategory))
                {
                    return false;
                }
                // Robots are always left out of the grid, whatever the filters are.
                if (occultTypeFromKey != OccultTypes.Robot && IsFilterSatisfied(simDescription, simGridContext))
                {
                    AddSimGridItem(simDescription, resourceKey, itemKey, contentCategory);
                    if (mCurrSimDescKeyPair.HasValue && mCurrSimDescKeyPair.Value.mSimDescKey == resourceKey)
                    {
                        // Count - 1 is the last cell in the grid, the one just appended when
                        // AddSimGridItem added it.
                        simGridContext.mSelectedIndex = mSimGrid.Count - 1;
                    }
                    return true;
                }
            }
            else
            {
                // End of population: reselect the current key's cell, remember that selection for
                // click reverts, remove the input blocker and show the empty-list text when no
                // cells were added.
                if (mCurrSimDescKeyPair.HasValue)
                {
                    mSimGrid.SelectedItem = simGridContext.mSelectedIndex;
                }
                mPreviousSelection = mSimGrid.SelectedItem;
                WindowBase childByID = GetChildByID(98211847u, recurse: true);
                childByID.Visible = false;
                if (mSimGrid.Count == 0)
                {
                    mNoCustomText.Visible = true;
                }
            }
            return false;
        }

        /// <summary>
        /// Loads a fresh cell layout and takes its first exported window; if that is not a Window
        /// nothing is added. Child 35 is the custom-content icon and child 3 the thumbnail window.
        /// </summary>
        private void AddSimGridItem(ISimDescription desc, ResourceKey simDescKey, ResourceKey itemKey, ResourceKeyContentCategory category)
        {
            Layout layout = UIManager.LoadLayout(itemKey);
            Window window = layout.GetWindowByExportID(1) as Window;
            if (window != null)
            {
                SimThumbnailItem simThumbnailItem = new SimThumbnailItem();
                CustomContentIcon customContentIcon = window.GetChildByID(35u, recurse: true) as CustomContentIcon;
                // The category is given to the icon and IsCustomContent is read back from it to
                // apply mFilter.
                customContentIcon.ContentType = category;
                if (!customContentIcon.IsCustomContent && mFilter)
                {
                    return;
                }
                Window thumbnailWindow = window.GetChildByID(3u, recurse: true) as Window;
                if (thumbnailWindow != null)
                {
                    ImageDrawable imageDrawable = thumbnailWindow.Drawable as ImageDrawable;
                    if (imageDrawable != null)
                    {
                        SimOutfit simOutfitFromSimDescriptionKey = Responder.Instance.CASModel.GetSimOutfitFromSimDescriptionKey(simDescKey, OutfitCategories.Everyday);
                        ThumbnailKey thumbnailKey = new ThumbnailKey(simOutfitFromSimDescriptionKey, 256, ThumbnailSize.Medium, ThumbnailCamera.Gameplay);
                        // The outfit-specific thumbnail is used when it is already in the
                        // database; otherwise the key is reused with index 0 and the description's
                        // age, gender and species flags ORed into one value.
                        if (ThumbnailManager.KeyExistsInDB(thumbnailKey))
                        {
                            simThumbnailItem.mThumbnail = UIManager.GetThumbnailImage(thumbnailKey);
                        }
                        else
                        {
                            thumbnailKey.mIndex = 0;
                            thumbnailKey.mAgeGender = (uint)(desc.Age | desc.Gender | desc.Species);
                            simThumbnailItem.mThumbnail = UIManager.GetThumbnailImage(thumbnailKey);
                        }
                        imageDrawable.Image = simThumbnailItem.mThumbnail;
                        thumbnailWindow.Invalidate();
                        // Stored so ClearThumbnailItems can dispose the image on the next refill
                        // or on Dispose.
                        mItems.Add(simThumbnailItem);
                    }
                }
                SimDescriptionKeyPair value;
                value.mSimDesc = desc;
                value.mSimDescKey = simDescKey;
                value.mContentCategory = category;
                // The key pair becomes the cell's tag, which OnSimGridClicked reads to load the
                // description.
                mSimGrid.AddItem(new ItemGridCellItem(window, value));
            }
        }

        private string AgeToText(CASAgeGenderFlags age)
        {
            string stringId = null;
            switch (age)
            {
                case CASAgeGenderFlags.Baby:
                    stringId = "UI/Feedback/CAS:Babies";
                    break;
                case CASAgeGenderFlags.Toddler:
                    stringId = "UI/Feedback/CAS:Toddlers";
                    break;
                case CASAgeGenderFlags.Child:
                    stringId = "UI/Feedback/CAS:Children";
                    break;
                case CASAgeGenderFlags.Teen:
                    stringId = "UI/Feedback/CAS:Teens";
                    break;
                case CASAgeGenderFlags.YoungAdult:
                    stringId = "UI/Feedback/CAS:YoungAdults";
                    break;
                case CASAgeGenderFlags.Adult:
                    stringId = "UI/Feedback/CAS:Adults";
                    break;
                case CASAgeGenderFlags.Elder:
                    stringId = "UI/Feedback/CAS:Elders";
                    break;
            }
            string result = string.Empty;
            if (stringId != null)
            {
                result = Responder.Instance.LocalizationModel.LocalizeString(stringId, new object[0]);
            }
            return result;
        }

        /// <summary>
        /// Clears the selection and queues WaitForSimLoad so mLoading and the cursor are reset once
        /// the model has finished the undo or redo.
        /// </summary>
        private void OnUndoRedo()
        {
            mSimGrid.SelectedItem = -1;
            Simulator.AddObject(new OneShotFunctionTask(WaitForSimLoad));
        }

        /// <summary>
        /// Ignored during a load; otherwise puts back the preview sim captured on entry without
        /// saving and returns to mReturnState.
        /// </summary>
        private void OnCancelButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mLoading)
            {
                return;
            }
            ICASModel cASModel = Responder.Instance.CASModel;
            cASModel.RequestSetPreviewSimNoSave(mOriginalPreviewSim);
            CASController.Singleton.SetCurrentState(mReturnState);
            eventArgs.Handled = true;
        }

        /// <summary>
        /// Ignored during a load. With a selection the sim at the preview index is replaced, all
        /// categories are updated and the model's stack is cleared; the return top state is then
        /// chosen by the selection's species.
        /// </summary>
        private void OnLoadButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mLoading)
            {
                return;
            }
            ICASModel cASModel = Responder.Instance.CASModel;
            if (mCurrSimDescKeyPair.HasValue)
            {
                cASModel.RequestReplaceSim(Responder.Instance.CASModel.PreviewSimIndex);
                cASModel.RequestUpdateCurrentSim(bAllCategories: true);
                cASModel.RequestClearStack();
            }
            if (mCurrSimDescKeyPair.Value.mSimDesc.IsHuman)
            {
                mReturnState.mTopState = CASTopState.CreateASim;
            }
            else
            {
                mReturnState.mTopState = CASTopState.CreateAPet;
            }
            CASController.Singleton.SetCurrentState(mReturnState);
            eventArgs.Handled = true;
        }

        /// <summary>
        /// The confirmation dialog runs on a queued one-shot task, and its result decides the
        /// deletion; afterwards the selection is cleared before refilling, so the buttons disable
        /// and nothing is reselected.
        /// </summary>
        private void OnDeleteButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (!mCurrSimDescKeyPair.HasValue)
            {
                return;
            }
            Simulator.AddObject(new OneShotFunctionTask(() =>
            {
                ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
                bool confirmed = TwoButtonDialog.Show(localizationModel.LocalizeString("Ui/Caption/CAS/Global:DeleteSimFromBin", new object[0]), localizationModel.LocalizeString("Ui/Tooltip/CAS/Global:Delete", new object[0]), localizationModel.LocalizeString("Ui/Tooltip/CAS/Global:Cancel", new object[0]));
                if (confirmed)
                {
                    Responder.Instance.CASModel.DeleteSimFromContent(mCurrSimDescKeyPair.Value.mSimDescKey);
                    mCurrSimDescKeyPair = default(SimDescriptionKeyPair?);
                    PopulateSimGrid();
                }
            }));
        }

        private void OnSaveToBinButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The progress dialog shown by the queued task is closed by OnSimSaved.
            Responder.Instance.CASModel.RequestSaveSim();
            Simulator.AddObject(new OneShotFunctionTask(() =>
            {
                ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Puck:SavingSim", new object[0]));
            }));
        }

        private void OnShareButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(ShareDialogTask));
        }

        /// <summary>
        /// Stores the toggle's new state and rebuilds the grid so mFilter applies at once.
        /// </summary>
        private void OnFilterButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mFilter = eventArgs.ButtonSelected;
            PopulateSimGrid();
        }

        /// <summary>
        /// The first two strings of the share response are passed to ExportSim; a null response
        /// skips the export. If the export fails, the progress dialog is closed and an export error
        /// is shown.
        /// </summary>
        private static void ShareDialogTask()
        {
            List<string> shareResponse = CASController.ShareDialogResponse("Sim", Responder.Instance.CASModel.Bio);
            if (shareResponse != null)
            {
                ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Sharing", new object[0]));
                if (!Responder.Instance.CASModel.ExportSim(shareResponse[0], shareResponse[1]))
                {
                    ProgressDialog.Close();
                    CASController.Singleton.ErrorMsg(CASErrorCode.ExportFailed);
                }
            }
        }

        /// <summary>
        /// A click on the already chosen species does nothing. UpdateDetailPicker runs first
        /// because it resets mCurrAge, which PopulateSimGrid reads through GetCurrentAge.
        /// </summary>
        private void OnSpeciesSelect(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if ((uint)mCurrSpeciesID != sender.ID)
            {
                mCurrSpeciesID = (ControlIDs)sender.ID;
                UpdateDetailPicker();
                PopulateSimGrid();
            }
        }

        /// <summary>
        /// Stores the clicked tab's ID and refills; clicking the current tab does nothing.
        /// </summary>
        private void OnAgeTabSelect(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if ((uint)mCurrAge != sender.ID)
            {
                mCurrAge = (ControlIDs)sender.ID;
                PopulateSimGrid();
            }
        }

        /// <summary>
        /// All three buttons are set explicitly because GetCurrentGender reads their Selected
        /// state, not mCurrGender; the ID comparison avoids a refill when the same button is
        /// clicked again.
        /// </summary>
        private void OnGenderMaleSelect(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if ((uint)mCurrGender != sender.ID)
            {
                mAllGendersSort.Selected = false;
                mMaleSort.Selected = true;
                mFemaleSort.Selected = false;
                mCurrGender = (ControlIDs)sender.ID;
                PopulateSimGrid();
            }
        }

        private void OnGenderFemaleSelect(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if ((uint)mCurrGender != sender.ID)
            {
                mAllGendersSort.Selected = false;
                mMaleSort.Selected = false;
                mFemaleSort.Selected = true;
                mCurrGender = (ControlIDs)sender.ID;
                PopulateSimGrid();
            }
        }

        private void OnGenderAllSelect(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if ((uint)mCurrGender != sender.ID)
            {
                mAllGendersSort.Selected = true;
                mMaleSort.Selected = false;
                mFemaleSort.Selected = false;
                mCurrGender = (ControlIDs)sender.ID;
                PopulateSimGrid();
            }
        }

        /// <summary>
        /// Shared by the human body shape and dog size buttons; the stored ID is mapped by
        /// GetCurrentBodyshape.
        /// </summary>
        private void OnBodyshapeSelect(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if ((uint)mCurrBodyshapeID != sender.ID)
            {
                mCurrBodyshapeID = (ControlIDs)sender.ID;
                PopulateSimGrid();
            }
        }

        /// <summary>
        /// While a load is running, the grid reverts to the previous selection and nothing else
        /// happens.
        /// </summary>
        private void OnSimGridClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            ICASModel cASModel = Responder.Instance.CASModel;
            if (mLoading)
            {
                mSimGrid.SelectedItem = mPreviousSelection;
                return;
            }
            if (itemClicked.mTag is SimDescriptionKeyPair)
            {
                SimDescriptionKeyPair simDescriptionKeyPair = (SimDescriptionKeyPair)itemClicked.mTag;
                // Only valid descriptions become current and are loaded. An invalid one returns
                // before the busy state below is entered. It is cleared only by WaitForSimLoad, which runs
                // after the model raises a load, preview, or undo/redo event.
                if (simDescriptionKeyPair.mSimDesc.IsValid)
                {
                    mCurrSimDescKeyPair = simDescriptionKeyPair;
                    cASModel.RequestLoadSim(simDescriptionKeyPair.mSimDesc, inHousehold: true);
                    SetCustomButtonStates();
                    UpdateTooltips(simDescriptionKeyPair.mSimDesc.Species);
                }
                else
                {
                    return;
                }
            }
            // Remembers the new selection for later reverts, enters the busy state and swaps the
            // cursor; WaitForSimLoad undoes the flag and the cursor.
            mPreviousSelection = sender.SelectedItem;
            mLoading = true;
            UIManager.SetOverrideCursor(4099u);
            Audio.StartSound("ui_secondary_button");
        }

        /// <summary>
        /// Model load and preview events both queue WaitForSimLoad, which ends the busy state once
        /// the model stops processing.
        /// </summary>
        private void OnSimLoaded(ResourceKey simDescKey)
        {
            Simulator.AddObject(new OneShotFunctionTask(WaitForSimLoad));
        }

        private void OnSimPreviewChange(int index)
        {
            Simulator.AddObject(new OneShotFunctionTask(WaitForSimLoad));
        }

        /// <summary>
        /// Closes the progress dialog opened by the save-to-bin click and plays the save sound,
        /// then reads the saved description on a queued task.
        /// </summary>
        private void OnSimSaved(ResourceKey key)
        {
            ProgressDialog.Close();
            Audio.StartSound("ui_save_success");
            Simulator.AddObject(new OneShotFunctionTask(() =>
            {
                ICASModel cASModel = Responder.Instance.CASModel;
                CASAgeGenderFlags currentAge = GetCurrentAge();
                CASAgeGenderFlags currentGender = GetCurrentGender();
                BodyshapeType currentBodyshape = GetCurrentBodyshape();
                ResourceKeyContentCategory category = ResourceKeyContentCategory.BaseGame;
                cASModel.GetSimDescription(key, ref category);
            }));
        }

        /// <summary>
        /// Runs on a simulator task: it polls IsProcessing, yielding with Sleep(0) on each pass,
        /// then clears mLoading, resets the override cursor and restores the full-body camera.
        /// </summary>
        private void WaitForSimLoad()
        {
            ICASModel cASModel = Responder.Instance.CASModel;
            while (cASModel.IsProcessing())
            {
                Simulator.Sleep(0u);
            }
            mLoading = false;
            UIManager.SetOverrideCursor(0u);
            CASController.Singleton.SetFullbodyCam(true);
        }

        /// <summary>
        /// When a fade ends with the window hidden, the controller is deactivated and Unload is
        /// queued; when it ends visible, the duration is restored so a zero-length fast transition
        /// does not stick.
        /// </summary>
        private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            if (!Visible)
            {
                if (mUnloadAfterFade)
                {
                    CASController.Singleton.Activate(false);
                    Simulator.AddObject(new OneShotFunctionTask(Unload));
                }
            }
            else
            {
                mFadeEffect.Duration = mFadeTime;
            }
        }

        /// <summary>
        /// None, FamilyScreen, CreateASim and CreateAPet all notify shutdown listeners, deactivate
        /// the controller and unload at once. LoadSim hides the puck's skewer, makes this the
        /// current UI node, captures the preview index for Close and shows the window; any other
        /// top state is ignored.
        /// </summary>
        public void SetState(CASState state)
        {
            switch (state.mTopState)
            {
                case CASTopState.None:
                    if (UINodeShutdown != null)
                    {
                        UINodeShutdown(state);
                    }
                    CASController.Singleton.Activate(false);
                    Unload();
                    break;
                case CASTopState.FamilyScreen:
                    if (UINodeShutdown != null)
                    {
                        UINodeShutdown(state);
                    }
                    CASController.Singleton.Activate(false);
                    Unload();
                    break;
                case CASTopState.LoadSim:
                    CASPuck.gSingleton.ShowSkewer(false, animate: true);
                    CASController.Singleton.mCurrUINode = this;
                    mOriginalPreviewSim = Responder.Instance.CASModel.PreviewSimIndex;
                    Visible = true;
                    CASController.Singleton.SimSelectionModeEnabled = false;
                    break;
                case CASTopState.CreateASim:
                case CASTopState.CreateAPet:
                    if (UINodeShutdown != null)
                    {
                        UINodeShutdown(state);
                    }
                    CASController.Singleton.Activate(false);
                    Unload();
                    break;
            }
        }

        /// <summary>
        /// A fast transition sets the fade duration to zero; OnFadeFinished restores mFadeTime
        /// after the window has faded in.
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
        /// Prefixes the name with the window's caption table, so "HeaderDog" is looked up as
        /// "Ui/Caption/CAS/LoadSim:HeaderDog".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/LoadSim:" + name, parameters);
        }
    }
}
