/*
 * This window shows saved robot descriptions in a grid. Clicking one previews it by loading it
 * into the CAS model, and the user then either confirms with Load to go into Create-a-Bot or
 * cancels to restore the robot the model had when the window opened. Load builds the layout and
 * sets gSingleton. Init then wires the controls and model events, has the model record the
 * original robot, and fills the grid. The first fill walks the model's description table, keeps
 * only robots and caches them in mAllRobots; later fills after filter, gender or delete changes
 * read that cache. While a preview load runs, mLoading blocks grid clicks, Load and Cancel until
 * WaitForSimLoad sees the model stop processing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay;

namespace Sims3.UI.CAS.CAB
{
    public class CABLoadRobot : Window, ICASUINode
    {
        /// <summary>
        /// These values match the child IDs in the layout. Init passes the same numbers to
        /// GetChildByID as literals, and the gender and bodyshape handlers compare sender.ID
        /// against them, so both must change together.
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
            FemaleSort = 98212112u,
            MaleSort = 98212113u,
            AllGendersSort = 98212114u,
            BodyshapeHolder = 98212118u,
            BodyshapeAllSort = 98212119u,
            BodyshapeThinSort = 98212120u,
            BodyshapeAverageSort = 98212121u,
            BodyshapeFatSort = 98212122u
        }

        /// <summary>
        /// Stored as the tag of every grid cell and copied into mCurrSimDescKeyPair when a cell is
        /// clicked. The key finds the selected description again after a repopulation and is what
        /// gets deleted. The category decides which buttons are enabled.
        /// </summary>
        private struct SimDescriptionKeyPair
        {
            public ISimDescription mSimDesc;

            public ResourceKey mSimDescKey;

            public ResourceKeyContentCategory mContentCategory;
        }

        /// <summary>
        /// Value type of the mAllRobots cache, so later repopulations can rebuild cells without
        /// asking the model for the description again.
        /// </summary>
        private class ItemGridSim
        {
            public ISimDescription mSimDesc;

            public ResourceKeyContentCategory mCategory;

            public ItemGridSim(ISimDescription simDesc, ResourceKeyContentCategory category)
            {
                mSimDesc = simDesc;
                mCategory = category;
            }
        }

        /// <summary>
        /// Keeps the thumbnail image handed to a cell so ClearThumbnailItems can dispose it when
        /// the grid is rebuilt or the window is disposed.
        /// </summary>
        private class SimThumbnailItem
        {
            public UIImage mThumbnail;
        }

        /// <summary>
        /// Passed as the context of every BeginPopulating callback. IsFilterSatisfied reads only
        /// mGenderFlag. mSelectedIndex records the grid index at which the current selection was
        /// re-added, stays -1 if it was not re-added, and is applied in the final null callback.
        /// </summary>
        private class SimGridContext
        {
            public ICASModel mCasLogic;

            public CASAgeGenderFlags mSpeciesFlag;

            public CASAgeGenderFlags mAgeFlag;

            public CASAgeGenderFlags mGenderFlag;

            public BodyshapeType mBodyShape;

            public int mSelectedIndex = -1;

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
        /// The same prefix that LocalizeString writes out literally before appending ":" and the
        /// name.
        /// </summary>
        private const string sLocalizationKey = "Ui/Caption/CAS/LoadSim";

        /// <summary>
        /// Shared by the single live instance: Load creates it, and Unload shuts it down, disposes
        /// it and clears it.
        /// </summary>
        private static Layout sLoadSimLayout;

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
        /// Starts at the all-genders button. The gender handlers compare against it so that
        /// clicking the already active button does not rebuild the grid.
        /// </summary>
        private ControlIDs mCurrGender = ControlIDs.AllGendersSort;

        /// <summary>
        /// Starts at the "all" bodyshape button and is updated by OnBodyshapeSelect with the ID of
        /// the clicked button.
        /// </summary>
        private ControlIDs mCurrBodyshapeID = ControlIDs.BodyshapeAllSort;

        /// <summary>
        /// Holds one SimThumbnailItem for each cell whose thumbnail window had an ImageDrawable,
        /// which is not necessarily every cell in the grid.
        /// </summary>
        private ArrayList mItems = new ArrayList();

        /// <summary>
        /// Null until a cell with a valid description is clicked, and null again after a confirmed
        /// delete. While set, it enables the Load button and is used to reselect the same key after
        /// each repopulation.
        /// </summary>
        private System.Nullable<SimDescriptionKeyPair> mCurrSimDescKeyPair = default(System.Nullable<SimDescriptionKeyPair>);

        private int mOriginalPreviewSim = -1;

        /// <summary>
        /// Cancel switches back to this state unchanged. Load first overwrites its top state with
        /// CreateABot, so after a load ReturnState also reads CreateABot.
        /// </summary>
        private CASState mReturnState = new CASState(CASTopState.CreateASim, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None);

        /// <summary>
        /// Grid index that was selected before the latest click. OnSimGridClicked restores it when
        /// a click arrives during a load.
        /// </summary>
        private int mPreviousSelection = -1;

        /// <summary>
        /// Set from the filter button's selected state. When true, AddSimGridItem skips every
        /// description whose icon does not report custom content.
        /// </summary>
        private bool mFilter;

        /// <summary>
        /// True from a preview load request until WaitForSimLoad finishes, and also left false when
        /// the clicked description is invalid.
        /// </summary>
        private bool mLoading;

        /// <summary>
        /// Filled only during a population that reads the model. Once it is non-empty,
        /// PopulateSimGrid reads from it instead, and deletes remove entries. If it becomes empty,
        /// the next population scans the model again.
        /// </summary>
        private Dictionary<ResourceKey, ItemGridSim> mAllRobots = new Dictionary<ResourceKey, ItemGridSim>();

        private FadeEffect mFadeEffect;

        /// <summary>
        /// Original fade duration. Activate may set the effect's duration to zero for a fast
        /// transition, and OnFadeFinished puts this value back.
        /// </summary>
        private float mFadeTime;

        /// <summary>
        /// Always true here, so fading to hidden always deactivates the controller and unloads the
        /// layout.
        /// </summary>
        private bool mUnloadAfterFade = true;

        /// <summary>
        /// Set by Load from the layout's exported window and cleared by Unload. It is null if that
        /// window is not a CABLoadRobot.
        /// </summary>
        internal static CABLoadRobot gSingleton;

        public CASState ReturnState
        {
            set
            {
                mReturnState = value;
            }
            get
            {
                return mReturnState;
            }
        }

        [method: MethodImpl(MethodImplOptions.Synchronized)]
        public event UINodeShutdownCallback UINodeShutdown;

        public CABLoadRobot(uint winHandle) : base(winHandle)
        {
        }

        /// <summary>
        /// Loads the CABLoadRobot layout into the CAS UI category and takes window export ID 1 as
        /// the instance. Init runs as part of the window setup, so gSingleton becomes usable after
        /// this returns.
        /// </summary>
        internal static void Load()
        {
            ResourceKey resKey = ResourceKey.CreateUILayoutKey("CABLoadRobot", 0u);
            sLoadSimLayout = UIManager.LoadLayoutAndAddToWindow(resKey, UICategory.CAS);
            gSingleton = (sLoadSimLayout.GetWindowByExportID(1) as CABLoadRobot);
        }

        /// <summary>
        /// Clears the singleton before tearing down the layout. A second call does nothing, because
        /// both null checks fail.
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
        /// Looks up a caption under the LoadSim section. For example, name "Title" becomes the key
        /// "Ui/Caption/CAS/LoadSim:Title", with parameters passed through unchanged.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/LoadSim:" + name, parameters);
        }

        /// <summary>
        /// Order matters here. The delete and share buttons must be fetched before UpdateTooltips
        /// writes to them. Every control that PopulateSimGrid and SetCustomButtonStates touch must
        /// be bound before PopulateSimGrid runs. RequestSetOriginalRobot comes first so Cancel has
        /// something to restore.
        /// </summary>
        public override void Init()
        {
            // Enumerates EffectList by hand and disposes the enumerator as a foreach would. The
            // assignment is rewritten on every step and the loop stops at the first FadeEffect, so
            // mFadeEffect stays null when the list holds none; Activate checks for that.
            IEnumerator enumerator = EffectList.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    object effect = enumerator.Current;
                    mFadeEffect = (effect as FadeEffect);
                    if (mFadeEffect != null)
                    {
                        mFadeTime = mFadeEffect.Duration;
                        break;
                    }
                }
            }
            finally
            {
                IDisposable disposable;
                if ((disposable = (enumerator as IDisposable)) != null)
                {
                    disposable.Dispose();
                }
            }
            FadeTransitionFinished += OnFadeFinished;
            mCloseButton = (GetChildByID(98211839u, true) as Button);
            mCloseButton.Click += OnCancelButtonClick;
            mLoadButton = (GetChildByID(98211841u, true) as Button);
            mLoadButton.Click += OnLoadButtonClick;
            mDeleteButton = (GetChildByID(98211842u, true) as Button);
            mDeleteButton.Click += OnDeleteButtonClick;
            mShareButton = (GetChildByID(98211843u, true) as Button);
            mShareButton.Click += OnShareButtonClick;
            UpdateTooltips(Responder.Instance.CASModel.Species);
            mSaveToBinButton = (GetChildByID(98211846u, true) as Button);
            mSaveToBinButton.Click += OnSaveToBinButtonClick;
            // Hidden from the start, and SetCustomButtonStates leaves it disabled as well.
            mSaveToBinButton.Visible = false;
            Button button = GetChildByID(98211844u, true) as Button;
            button.Click += OnFilterButtonClick;
            mAllGendersSort = (GetChildByID(98212114u, true) as Button);
            mFemaleSort = (GetChildByID(98212112u, true) as Button);
            mMaleSort = (GetChildByID(98212113u, true) as Button);
            mAllGendersSort.Click += OnGenderAllSelect;
            mFemaleSort.Click += OnGenderFemaleSelect;
            mMaleSort.Click += OnGenderMaleSelect;
            // The four IDs run from BodyshapeAllSort to BodyshapeFatSort. All of them share one
            // handler, which tells them apart by sender.ID.
            for(uint i = 98212119; i <= 98212122; i = i + 1)
            {
                button = (GetChildByID(i, true) as Button);
                button.Click += OnBodyshapeSelect;
            }
            mSimGrid = (GetChildByID(98211845u, true) as ItemGrid);
            mSimGrid.ItemClicked += OnSimGridClicked;
            mHeaderText = (GetChildByID(98211872u, true) as Text);
            mNoCustomText = (GetChildByID(98211848u, true) as Text);
            Responder.Instance.CASModel.RequestSetOriginalRobot();
            PopulateSimGrid();
            CASController.Singleton.SetFullbodyCam(true);
            ICASModel cASModel = Responder.Instance.CASModel;
            // Dispose removes exactly these five subscriptions, so any handler added here needs a
            // matching removal there.
            cASModel.OnSimLoaded += OnSimLoaded;
            cASModel.OnSimSaved += OnSimSaved;
            cASModel.OnSimPreviewChange += OnSimPreviewChange;
            cASModel.UndoSelected += OnUndoRedo;
            cASModel.RedoSelected += OnUndoRedo;
            Audio.StartSound("ui_hardwindow_open");
        }

        /// <summary>
        /// Undoes the model subscriptions made in Init and disposes every thumbnail still held in
        /// mItems.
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
        /// Reads the buttons' Selected flags, not mCurrGender. Female selected returns Female, male
        /// selected returns Male, and neither selected returns Male|Female, which lets
        /// IsFilterSatisfied accept either gender.
        /// </summary>
        private CASAgeGenderFlags GetCurrentGender()
        {
            CASAgeGenderFlags result = CASAgeGenderFlags.Male | CASAgeGenderFlags.Female;
            if (mFemaleSort.Selected)
            {
                return CASAgeGenderFlags.Female;
            }
            if (mMaleSort.Selected)
            {
                return CASAgeGenderFlags.Male;
            }
            return result;
        }

        /// <summary>
        /// Maps the stored bodyshape button ID to a BodyshapeType. BodyshapeAllSort, and any ID not
        /// listed, map to All.
        /// </summary>
        private BodyshapeType GetCurrentBodyshape()
        {
            BodyshapeType result = BodyshapeType.All;
            switch (mCurrBodyshapeID)
            {
                case ControlIDs.BodyshapeThinSort:
                    result = BodyshapeType.Thin;
                    break;
                case ControlIDs.BodyshapeAverageSort:
                    result = BodyshapeType.Average;
                    break;
                case ControlIDs.BodyshapeFatSort:
                    result = BodyshapeType.Fat;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Disposes each cached thumbnail and then empties the list. The cast assumes mItems holds
        /// only SimThumbnailItem, which is all AddSimGridItem ever adds.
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
        /// Rebuilds the grid from scratch. It disposes old thumbnails, clears cells, hides the
        /// empty-list text and builds a fresh context with the current gender. It then shows the
        /// input blocker and starts populating from the cache if it has entries, otherwise from the
        /// model's table. The callbacks treat a null current as the end of population and hide the
        /// blocker there. If the cache is empty and the table is null, the grid stays empty and the
        /// empty-list text stays hidden.
        /// </summary>
        private void PopulateSimGrid()
        {
            ClearThumbnailItems();
            ICASModel casLogic = Responder.Instance.CASModel;
            mSimGrid.Clear();
            mNoCustomText.Visible = false;
            ResourceKey itemLayoutKey = ResourceKey.CreateUILayoutKey("CASLoadSimGridItem", 0u);
            SimGridContext context = new SimGridContext(casLogic, CASAgeGenderFlags.Human, CASAgeGenderFlags.Adult, GetCurrentGender(), BodyshapeType.All);
            if (mAllRobots.Count > 0)
            {
                WindowBase childByID = GetChildByID(98211847u, true);
                childByID.Visible = true;
                mSimGrid.BeginPopulating(AddGridItem, mAllRobots, 4, itemLayoutKey, context);
            }
            else
            {
                ResKeyTable simDescriptions = casLogic.SimDescriptions;
                if (simDescriptions != null)
                {
                    WindowBase childByID2 = GetChildByID(98211847u, true);
                    childByID2.Visible = true;
                    mSimGrid.BeginPopulating(AddGridItemAndList, simDescriptions, 4, itemLayoutKey, context);
                }
            }
            // Runs right after population starts, so it sees the grid selection as it stands at
            // this point.
            SetCustomButtonStates();
        }

        /// <summary>
        /// Human gets the Sim wording. Every other species value gets the Pet wording. Init calls
        /// it with the model's species, and each valid click calls it with the clicked
        /// description's species.
        /// </summary>
        private void UpdateTooltips(CASAgeGenderFlags species)
        {
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            if (species == CASAgeGenderFlags.Human)
            {
                mDeleteButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip/CAS/Puck:DeleteSim");
                mShareButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip/CAS/Puck:ShareSim");
            }
            else
            {
                mDeleteButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip/CAS/Puck:DeletePet");
                mShareButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip/CAS/Puck:SharePet");
            }
        }

        /// <summary>
        /// With no current pair, all four buttons are disabled. With one, Load is enabled; Share
        /// and Delete follow whether the grid has a selection, but only for the CASPart and Default
        /// categories. For example, a selected description in any other category enables Load
        /// alone.
        /// </summary>
        private void SetCustomButtonStates()
        {
            if (!mCurrSimDescKeyPair.HasValue)
            {
                mSaveToBinButton.Enabled = false;
                mShareButton.Enabled = false;
                mDeleteButton.Enabled = false;
                mLoadButton.Enabled = false;
            }
            else
            {
                SimDescriptionKeyPair value = mCurrSimDescKeyPair.Value;
                mLoadButton.Enabled = true;
                ResourceKeyContentCategory mContentCategory = value.mContentCategory;
                switch (mContentCategory)
                {
                    case ResourceKeyContentCategory.CASPart:
                    case ResourceKeyContentCategory.Default:
                        {
                            bool hasSelection = mSimGrid.SelectedItem != -1;
                            mSaveToBinButton.Enabled = false;
                            mShareButton.Enabled = hasSelection;
                            mDeleteButton.Enabled = hasSelection;
                            return;
                        }
                }
                mSaveToBinButton.Enabled = false;
                mShareButton.Enabled = false;
                mDeleteButton.Enabled = false;
            }
        }

        /// <summary>
        /// Passes when any gender bit overlaps. With Male|Female, a male or a female description
        /// passes; a description whose gender is None never passes.
        /// </summary>
        private bool IsFilterSatisfied(ISimDescription simDesc, SimGridContext gridContext)
        {
            return (simDesc.Gender & gridContext.mGenderFlag) != CASAgeGenderFlags.None;
        }

        /// <summary>
        /// Population callback for the cached path, where current is a KeyValuePair from
        /// mAllRobots. It returns true when the entry passes the gender filter and false for
        /// skipped entries and the final null call.
        /// </summary>
        private bool AddGridItem(ItemGrid grid, object current, ResourceKey itemKey, object context)
        {
            SimGridContext simGridContext = context as SimGridContext;
            if (current != null)
            {
                KeyValuePair<ResourceKey, ItemGridSim> keyValuePair = (KeyValuePair<ResourceKey, ItemGridSim>)current;
                if (IsFilterSatisfied(keyValuePair.Value.mSimDesc, simGridContext))
                {
                    AddSimGridItem(keyValuePair.Value.mSimDesc, keyValuePair.Key, itemKey, keyValuePair.Value.mCategory);
                    // The cell was just appended, so its index is Count - 1. For example, the
                    // third cell added gives Count 3 and index 2.
                    if (mCurrSimDescKeyPair.HasValue && mCurrSimDescKeyPair.Value.mSimDescKey == keyValuePair.Key)
                    {
                        simGridContext.mSelectedIndex = mSimGrid.Count - 1;
                    }
                    return true;
                }
            }
            else
            {
                // The final call restores the remembered selection and records it as the previous
                // selection. It hides the blocker and shows the empty-list text when no cell was
                // added. If the current key was filtered out, mSelectedIndex is still -1 and the
                // grid ends with no selection.
                if (mCurrSimDescKeyPair.HasValue)
                {
                    mSimGrid.SelectedItem = simGridContext.mSelectedIndex;
                }
                mPreviousSelection = mSimGrid.SelectedItem;
                WindowBase childByID = GetChildByID(98211847u, true);
                childByID.Visible = false;
                if (mSimGrid.Count == 0)
                {
                    mNoCustomText.Visible = true;
                }
            }
            return false;
        }

        /// <summary>
        /// Population callback for the model path, where current is a ResourceKey. Only Robot
        /// occult types are considered. With custom content turned off, descriptions in a download
        /// category are dropped before the gender test. Only descriptions that pass the gender
        /// filter in effect during this pass enter mAllRobots.
        /// </summary>
        private bool AddGridItemAndList(ItemGrid grid, object current, ResourceKey itemKey, object context)
        {
            SimGridContext simGridContext = context as SimGridContext;
            if (current != null)
            {
                ResourceKey simDescKey = (ResourceKey)current;
                OccultTypes occultTypeFromKey = simGridContext.mCasLogic.GetOccultTypeFromKey(simDescKey);
                if (occultTypeFromKey == OccultTypes.Robot)
                {
                    // GetSimDescription fills this through its ref parameter, so the initial
                    // default is only a placeholder.
                    ResourceKeyContentCategory resourceKeyContentCategory = default(ResourceKeyContentCategory);
                    ISimDescription simDescription = simGridContext.mCasLogic.GetSimDescription(simDescKey, ref resourceKeyContentCategory);
                    if (!DownloadContent.IsCustomContentEnabled() && DownloadContent.IsDownloadContentCategory(resourceKeyContentCategory))
                    {
                        return false;
                    }
                    if (IsFilterSatisfied(simDescription, simGridContext))
                    {
                        AddSimGridItem(simDescription, simDescKey, itemKey, resourceKeyContentCategory);
                        if (mCurrSimDescKeyPair.HasValue && mCurrSimDescKeyPair.Value.mSimDescKey == simDescKey)
                        {
                            simGridContext.mSelectedIndex = mSimGrid.Count - 1;
                        }
                        // The check prevents a duplicate-key exception from Dictionary.Add if the
                        // same key is reached again.
                        if (!mAllRobots.ContainsKey(simDescKey))
                        {
                            ItemGridSim value = new ItemGridSim(simDescription, resourceKeyContentCategory);
                            mAllRobots.Add(simDescKey, value);
                        }
                        return true;
                    }
                }
            }
            else
            {
                if (mCurrSimDescKeyPair.HasValue)
                {
                    mSimGrid.SelectedItem = simGridContext.mSelectedIndex;
                }
                mPreviousSelection = mSimGrid.SelectedItem;
                WindowBase childByID = GetChildByID(98211847u, true);
                childByID.Visible = false;
                if (mSimGrid.Count == 0)
                {
                    mNoCustomText.Visible = true;
                }
            }
            return false;
        }

        /// <summary>
        /// Loads a separate item layout for every cell. Child 35 is cast to the custom-content icon
        /// and given the category. With the filter on, a non-custom item returns here before a
        /// thumbnail or cell is created. Child 3's ImageDrawable receives the thumbnail. The cell
        /// is tagged with the description, key and category so clicks can recover them.
        /// </summary>
        private void AddSimGridItem(ISimDescription desc, ResourceKey simDescKey, ResourceKey itemKey, ResourceKeyContentCategory category)
        {
            Layout layout = UIManager.LoadLayout(itemKey);
            Window window = layout.GetWindowByExportID(1) as Window;
            if (window != null)
            {
                SimThumbnailItem simThumbnailItem = new SimThumbnailItem();
                CustomContentIcon customContentIcon = window.GetChildByID(35u, true) as CustomContentIcon;
                customContentIcon.ContentType = category;
                if (!customContentIcon.IsCustomContent && mFilter)
                {
                    return;
                }
                Window thumbnailWindow = window.GetChildByID(3u, true) as Window;
                if (thumbnailWindow != null)
                {
                    ImageDrawable imageDrawable = thumbnailWindow.Drawable as ImageDrawable;
                    if (imageDrawable != null)
                    {
                        SimOutfit simOutfitFromSimDescriptionKey = Responder.Instance.CASModel.GetSimOutfitFromSimDescriptionKey(simDescKey, OutfitCategories.Everyday);
                        ThumbnailKey key = new ThumbnailKey(simOutfitFromSimDescriptionKey, 256, ThumbnailSize.ExtraLarge, ThumbnailCamera.Default);
                        // Uses the Everyday outfit thumbnail when it exists in the database.
                        // Otherwise it retries with index 0 and the description's age, gender and
                        // species flags combined into mAgeGender.
                        if (ThumbnailManager.KeyExistsInDB(key))
                        {
                            simThumbnailItem.mThumbnail = UIManager.GetThumbnailImage(key);
                        }
                        else
                        {
                            key.mIndex = 0;
                            key.mAgeGender = (uint)desc.Age | (uint)desc.Gender | (uint)desc.Species;
                            simThumbnailItem.mThumbnail = UIManager.GetThumbnailImage(key);
                        }
                        imageDrawable.Image = simThumbnailItem.mThumbnail;
                        thumbnailWindow.Invalidate();
                        mItems.Add(simThumbnailItem);
                    }
                }
                SimDescriptionKeyPair simDescriptionKeyPair = default(SimDescriptionKeyPair);
                simDescriptionKeyPair.mSimDesc = desc;
                simDescriptionKeyPair.mSimDescKey = simDescKey;
                simDescriptionKeyPair.mContentCategory = category;
                ItemGridCellItem item = new ItemGridCellItem(window, simDescriptionKeyPair);
                mSimGrid.AddItem(item);
            }
        }

        /// <summary>
        /// Clears the grid selection and schedules WaitForSimLoad, so the loading flag and cursor
        /// are reset once the model finishes the undo or redo.
        /// </summary>
        private void OnUndoRedo()
        {
            mSimGrid.SelectedItem = -1;
            Simulator.AddObject(new OneShotFunctionTask(WaitForSimLoad));
        }

        /// <summary>
        /// Ignored during a load. Otherwise it restores the robot recorded in Init and switches
        /// back to mReturnState, which leads to SetState unloading this node.
        /// </summary>
        private void OnCancelButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (!mLoading)
            {
                ICASModel cASModel = Responder.Instance.CASModel;
                cASModel.RequestRestoreOriginalRobot();
                CASController.Singleton.SetCurrentState(mReturnState);
                eventArgs.Handled = true;
            }
        }

        /// <summary>
        /// Ignored during a load. Otherwise it asks the model to clear its stack, keeps the
        /// previewed robot and moves to the return state with CreateABot as the top state.
        /// </summary>
        private void OnLoadButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (!mLoading)
            {
                ICASModel cASModel = Responder.Instance.CASModel;
                cASModel.RequestClearStack();
                mReturnState.mTopState = CASTopState.CreateABot;
                CASController.Singleton.SetCurrentState(mReturnState);
                eventArgs.Handled = true;
            }
        }

        /// <summary>
        /// Nothing happens without a current pair. The confirmation runs as a simulator task, and
        /// the pair is read when the task runs. After a confirm, the description is removed from
        /// content and the cache, the selection is cleared and the grid is rebuilt, so no cell is
        /// reselected and the custom buttons end disabled.
        /// </summary>
        private void OnDeleteButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mCurrSimDescKeyPair.HasValue)
            {
                Simulator.AddObject(new OneShotFunctionTask(delegate
                {
                    ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
                    bool confirmed = TwoButtonDialog.Show(localizationModel.LocalizeString("Ui/Caption/CAS/Global:DeleteSimFromBin"), localizationModel.LocalizeString("Ui/Tooltip/CAS/Global:Delete"), localizationModel.LocalizeString("Ui/Tooltip/CAS/Global:Cancel"));
                    if (confirmed)
                    {
                        Responder.Instance.CASModel.DeleteSimFromContent(mCurrSimDescKeyPair.Value.mSimDescKey);
                        mAllRobots.Remove(mCurrSimDescKeyPair.Value.mSimDescKey);
                        mCurrSimDescKeyPair = default(System.Nullable<SimDescriptionKeyPair>);
                        PopulateSimGrid();
                    }
                }));
            }
        }

        /// <summary>
        /// Requests the save at once and shows the progress dialog from a task. OnSimSaved closes
        /// that dialog.
        /// </summary>
        private void OnSaveToBinButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Responder.Instance.CASModel.RequestSaveSim();
            Simulator.AddObject(new OneShotFunctionTask(delegate
            {
                ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Puck:SavingSim"));
            }));
        }

        /// <summary>
        /// The share dialog waits for a response, so it runs in a simulator task instead of inside
        /// the click handler.
        /// </summary>
        private void OnShareButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(ShareDialogTask));
        }

        private void OnFilterButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Takes the toggle's new selected state and rebuilds the grid so that AddSimGridItem
            // applies it.
            mFilter = eventArgs.ButtonSelected;
            PopulateSimGrid();
        }

        /// <summary>
        /// A null response leaves everything as it was. Otherwise it shows a progress dialog and
        /// exports the model's current description, using the first two response entries as
        /// arguments. If the export fails, it closes the dialog and reports ExportFailed.
        /// </summary>
        private static void ShareDialogTask()
        {
            List<string> shareResponse = CASController.ShareDialogResponse("Sim", Responder.Instance.CASModel.Bio);
            if (shareResponse != null)
            {
                ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Sharing"));
                bool exported = Responder.Instance.CASModel.ExportSim(shareResponse[0], shareResponse[1]);
                if (!exported)
                {
                    ProgressDialog.Close();
                    CASController.Singleton.ErrorMsg(CASErrorCode.ExportFailed);
                }
            }
        }

        /// <summary>
        /// The three gender handlers set the buttons mutually exclusive, because GetCurrentGender
        /// reads their Selected flags. Clicking the active one again does nothing.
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
        /// Records which of the four bodyshape buttons was clicked and rebuilds the grid. Clicking
        /// the active one again does nothing.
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
        /// During a load, the click is undone by restoring the previous selection. Otherwise a
        /// valid description starts a preview load. Tags that are not a SimDescriptionKeyPair only
        /// update the previous selection and play the sound.
        /// </summary>
        private void OnSimGridClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            ICASModel cASModel = Responder.Instance.CASModel;
            if (mLoading)
            {
                mSimGrid.SelectedItem = mPreviousSelection;
            }
            else
            {
                if (itemClicked.mTag is SimDescriptionKeyPair)
                {
                    SimDescriptionKeyPair simDescriptionKeyPair = (SimDescriptionKeyPair)itemClicked.mTag;
                    // Invalid descriptions are not loaded, so the loading state is entered only
                    // when a load is requested. It is cleared on the next model notification
                    // handled by WaitForSimLoad.
                    if (simDescriptionKeyPair.mSimDesc.IsValid)
                    {
                        // Stored before the load request so the following button and tooltip
                        // updates reflect the clicked robot.
                        mCurrSimDescKeyPair = new SimDescriptionKeyPair?(simDescriptionKeyPair);
                        cASModel.RequestLoadSim(simDescriptionKeyPair.mSimDesc, true);
                        mLoading = true;
                        UIManager.SetOverrideCursor(4099u);
                        SetCustomButtonStates();
                        UpdateTooltips(simDescriptionKeyPair.mSimDesc.Species);
                    }
                }
                mPreviousSelection = sender.SelectedItem;
                Audio.StartSound("ui_secondary_button");
            }
        }

        /// <summary>
        /// Any model notification schedules WaitForSimLoad. Several may be queued, and each ends by
        /// clearing the loading state.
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
        /// Closes the progress dialog shown by the save button, then fetches the saved key's
        /// description again in a simulator task.
        /// </summary>
        private void OnSimSaved(ResourceKey key)
        {
            ProgressDialog.Close();
            Audio.StartSound("ui_save_success");
            Simulator.AddObject(new OneShotFunctionTask(delegate
            {
                ICASModel cASModel = Responder.Instance.CASModel;
                ResourceKeyContentCategory category = default(ResourceKeyContentCategory);
                cASModel.GetSimDescription(key, ref category);
            }));
        }

        /// <summary>
        /// Runs as a simulator task and yields with Sleep(0) until the model stops processing. Only
        /// then does it clear mLoading, reset the cursor override and reapply the full-body camera.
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
        /// When a fade out ends, it deactivates the controller and schedules Unload as a separate
        /// task rather than unloading inside the event. When a fade in ends, it restores the
        /// duration that Activate may have zeroed.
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
        /// Any top state other than LoadRobot raises UINodeShutdown with that state, deactivates
        /// the controller and unloads at once. LoadRobot hides the skewer, makes this the
        /// controller's current node, records the model's preview index, shows the window and turns
        /// off sim selection.
        /// </summary>
        public void SetState(CASState state)
        {
            CASTopState mTopState = state.mTopState;
            if (mTopState != CASTopState.LoadRobot)
            {
                if (this.UINodeShutdown != null)
                {
                    this.UINodeShutdown(state);
                }
                CASController.Singleton.Activate(false);
                Unload();
            }
            else
            {
                CASPuck.gSingleton.ShowSkewer(false, true);
                CASController.Singleton.mCurrUINode = this;
                mOriginalPreviewSim = Responder.Instance.CASModel.PreviewSimIndex;
                Visible = true;
                CASController.Singleton.SimSelectionModeEnabled = false;
            }
        }

        /// <summary>
        /// A fast transition zeroes the fade duration before the window is shown. OnFadeFinished
        /// puts the stored duration back once the fade in completes.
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
    }
}
