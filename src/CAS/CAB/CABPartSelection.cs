/*
 * Drives a part selector window. SetState maps a mid-state to a body type and fills mPartsList
 * with matching parts, and PopulateGrid hands that list to the item grid. The grid's AddGridItem
 * callback builds one clothing row per entry; on the final null entry it refreshes the buttons and
 * raises the finished-populating event. Row and button clicks then request adds, removals or
 * preset commits through the shared CAS model, while save, trash and share work on design presets
 * through ObjectDesigner. A static singleton, set by Load and cleared by Unload, lets static
 * callbacks reach the live instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS.CAB
{
    /// <summary>
    /// The window class of the CAB part selector.
    /// </summary>
    public class CABPartSelection : Window, ICASUINode, ICASRowController
    {
        public enum ContentType
        {
            Default = 0,
            Custom = 1
        }

        /// <summary>
        /// Child window IDs looked up with GetChildByID in Init, so each value must match an ID in
        /// the loaded layout. The first four count up from 0x20 by implicit increment (0x20, 0x21,
        /// 0x22, 0x23).
        /// </summary>
        private enum ControlIDs : uint
        {
            ItemThumbnailWindow = 0x20,
            ItemNameText,
            ItemPriceText,
            ItemCustom,

            GridInsetWindow = 0x5820670,
            SaveButton = 0x5DBB904,
            TrashButton = 0x5DBB905,

            CategoryText = 0x5DBCF01,
            CategoryButtonHolder = 0x5DBCF10,
            CategoryTopsButton = 0x5DBCF11,
            CategoryBottomsButton = 0x5DBCF12,
            CategoryShoesButton = 0x5DBCF13,
            CategoryOutfitsButton = 0x5DBCF14,
            CategoryAccessoriesButton = 0x5DBCF90,
            RandomizeButton = 0x5DBCF16,
            ShareButton = 0x5DBCF17,
            DesignButton = 0x5DBCF1A,

            ContentTypeFilterPositionHolder = 0x5DBCF20,

            PartGrid = 0x5DBCF21
        }

        private const string kLocalizationPrefix = "Ui/Caption/CAB/PartSelection:";

        private Button mTrashButton;
        private Button mSaveButton;
        private Button mShareButton;
        private Button mDesignButton;
        private Text mCategoryText;

        private ItemGrid mCABPartTypesGrid;
        /// <summary>
        /// Source list handed to BeginPopulating. LoadRobotParts or LoadRobotLegs clears and
        /// refills it with CASPart entries before each PopulateGrid.
        /// </summary>
        private ArrayList mPartsList;
        /// <summary>
        /// Presets the randomize button picks from and the trash button removes from. It is created
        /// empty in Init.
        /// </summary>
        private ArrayList mPartPresetsList;

        /// <summary>
        /// Row whose arrow glows and which OnTick advances each frame. PopulateGrid resets it, and
        /// OnUndoRedo chooses it again.
        /// </summary>
        CASClothingRow mCurrentFocusedRow;
        CASClothingRow mTempFocusedRow;

        private FadeEffect mFadeEffect;

        /// <summary>
        /// Fade duration read from the layout's fade effect in Init. Activate and OnFadeFinished
        /// use it to restore the duration after a zero-length fast transition.
        /// </summary>
        float mFadeTime = 0f;

        /// <summary>
        /// True from Init until the first fade completes in OnFadeFinished.
        /// </summary>
        bool mFading;

        ICASModel mModel;

        public delegate void PartGridFinishedPopulateDelegate();
        /// <summary>
        /// Raised by AddGridItem when the grid delivers its end-of-list null entry. PopulateGrid
        /// subscribes GridFinishedPopulating to it so the input blocker gets hidden.
        /// </summary>
        public static event PartGridFinishedPopulateDelegate OnPartGridFinishedPopulating;

        /// <summary>
        /// Selection kind of the last row that came back selected during population. UpdateButtons
        /// applies it once population ends.
        /// </summary>
        CASClothingRow.SelectedTypes mSelectedType;

        private static Layout sCABPartSelectionLayout = null;

        // not that pretty, but should work w/o having to loop through child windows to find this one later
        internal static CABPartSelection gSingleton;

        /// <summary>
        /// Body type the selector works on; SetState sets it. Save, share, design, randomize and
        /// item clicks all compare against or act on the worn part of this type.
        /// </summary>
        private BodyTypes mCurrentPart = BodyTypes.UpperBody;
        /// <summary>
        /// Sentinel returned by GetWornPart when nothing of a type is worn. Init sets its key to
        /// kInvalidResourceKey, and callers test for "nothing worn" by comparing keys with it.
        /// </summary>
        private CASPart mInvalidCASPart = new CASPart();
        private CASPartPreset mCurrentPreset = new CASPartPreset();

        /// <summary>
        /// Measures the time between ticks for OnTick.
        /// </summary>
        private StopWatch mStopWatch = StopWatch.Create(StopWatch.TickStyles.PlainIntervalDependant);

        public ItemGrid ContainerGrid
        {
            get { return mCABPartTypesGrid; }
        }

        public CASPart CurrentPart
        {
            // Never null here: when nothing of mCurrentPart is worn, it returns the invalid-part
            // sentinel.
            get { return GetWornPart(mCurrentPart); }
        }

        public CASPartPreset CurrentPreset
        {
            get { return mCurrentPreset; }
            set { mCurrentPreset = value; }
        }

        public CASClothingRow CurrentFocusedRow
        {
            get { return mCurrentFocusedRow; }
            set { mCurrentFocusedRow = value; }
        }

        public CASClothingRow TempFocusedRow
        {
            get { return mTempFocusedRow; }
            set { mTempFocusedRow = value; }
        }
        public ArrayList PartPresetsList
        {
            get { return mPartPresetsList; }
        }

        public bool IsFading
        {
            get { return mFading; }
        }

        // Virtual window constructor. Note that all virtual windows get the exact same constructor.
        public CABPartSelection(uint winHandle) : base(winHandle)
        {
            // The model is fetched once. Init subscribes to its undo, redo and part events.
            mModel = Responder.Instance.CASModel;
        }

        /// <summary>
        /// Loads the layout under parent and takes the window exported as ID 1 as the singleton. If
        /// that window is not this type, the as cast leaves gSingleton null. If the layout or
        /// window is missing, gSingleton keeps its previous value.
        /// </summary>
        internal static void Load(WindowBase parent)
        {
            ResourceKey key = ResourceKey.CreateUILayoutKey("CABPartCategory", 0);
            sCABPartSelectionLayout = UIManager.LoadLayoutAndAddToWindow(key, parent);

            if (sCABPartSelectionLayout != null)
            {
                WindowBase win = sCABPartSelectionLayout.GetWindowByExportID(1);
                if (win != null)
                {
                    gSingleton = win as CABPartSelection;
                }
            }
        }

        /// <summary>
        /// Clears the singleton, then shuts down and disposes the layout. After this,
        /// PresetAddedForPart finds no instance and does nothing.
        /// </summary>
        private static void Unload()
        {
            if (gSingleton != null)
            {
                gSingleton = null;
            }

            if (sCABPartSelectionLayout != null)
            {
                sCABPartSelectionLayout.Shutdown();
                sCABPartSelectionLayout.Dispose();
                sCABPartSelectionLayout = null;
            }
        }
    


        /// <summary>
        /// Called after a design preset is stored for part. The thumbnail key combines the part
        /// key, the preset id at presetIdIndex, the body type and the age-gender-species, so
        /// invalidating it forces that preset's large thumbnail to be regenerated.
        /// </summary>
        public static void PresetAddedForPart(CASPart part, uint presetIdIndex)
        {
            // first refresh the part's thumbnail since it's included in with the design preset thumbnail
            ThumbnailKey key = new ThumbnailKey(part.Key, (int)CASUtils.PartDataGetPresetId(part.Key, presetIdIndex), (uint)part.BodyType, (uint)part.AgeGenderSpecies, ThumbnailSize.Large);
            ThumbnailManager.InvalidateThumbnail(key);

            // Note: this route is only accessible from design mode, so all we have to do is refresh the page and find the item and highlight it
            if (gSingleton != null)
            {
                CASClothingRow row = gSingleton.FindRow(part);
                if (row != null)
                {
                    // The row's items are rebuilt before its grid is refilled, so the new preset
                    // is present when the grid is drawn.
                    row.CreateGridItems(true);
                    row.PopulateGrid(false);
                    gSingleton.UpdateButtons(row.SelectedType);
                    // The as cast yields null when the row's selection is a plain part rather than
                    // a preset, so mCurrentPreset becomes null in that case.
                    gSingleton.mCurrentPreset = row.Selection as CASPartPreset;
                }
            }
        }

        public bool IsAccessoryType(BodyTypes type)
        {
            bool result = false;
            return result;
        }

        /// <summary>
        /// Runs once on the new window. It caches fade data, wires child controls and subscribes to
        /// model events. The share, trash and save buttons start disabled until UpdateButtons sees
        /// a selection.
        /// </summary>
        public override void Init()
        {
            // Takes the first FadeEffect in the list. If there is none, mFadeEffect ends null, and
            // Activate skips its duration changes.
            foreach (EffectBase effect in EffectList)
            {
                mFadeEffect = effect as FadeEffect;
                if (mFadeEffect != null)
                {
                    mFadeTime = mFadeEffect.Duration;
                    break;
                }
            }

            mFading = true;
            FadeTransitionFinished += OnFadeFinished;

            // Gives the sentinel a key that no worn part has, so key comparisons against it detect
            // "nothing worn".
            mInvalidCASPart.Key = ResourceKey.kInvalidResourceKey;

            mTrashButton = GetChildByID((uint)ControlIDs.TrashButton, true) as Button;
            mSaveButton = GetChildByID((uint)ControlIDs.SaveButton, true) as Button;
            mShareButton = GetChildByID((uint)ControlIDs.ShareButton, true) as Button;
            mCategoryText = GetChildByID((uint)ControlIDs.CategoryText, true) as Text;
            mDesignButton = GetChildByID((uint)ControlIDs.DesignButton, true) as Button;
            mShareButton.Enabled = false;
            mTrashButton.Enabled = false;
            mSaveButton.Enabled = false;

            mCABPartTypesGrid = GetChildByID((uint)ControlIDs.PartGrid, true) as ItemGrid;

            mCABPartTypesGrid.InternalGrid.DrawPastLastRow = false;

            // Add all the callbacks for the buttons
            mTrashButton.Click += OnTrashButtonClick;
            mSaveButton.Click += OnSaveButtonClick;
            mShareButton.Click += OnShareButtonClick;
            mDesignButton.Click += OnDesignButtonClick;

            mShareButton.MouseMove += CASController.TriggerParentGlowEffect;
            mShareButton.FocusLost += CASController.ReverseParentGlowEffect;
            mTrashButton.MouseMove += CASController.TriggerParentGlowEffect;
            mTrashButton.FocusLost += CASController.ReverseParentGlowEffect;

            Button randomizeButton = GetChildByID((uint)ControlIDs.RandomizeButton, true) as Button;
            randomizeButton.Click += OnButtonRandomizeClick;

            mPartsList = new ArrayList();
            mPartPresetsList = new ArrayList();

            // Undo and redo share one handler, which rebuilds the selected rows and picks the
            // focused row again.
            mModel.UndoSelected += OnUndoRedo;
            mModel.RedoSelected += OnUndoRedo;

            mModel.OnCASPartAdded += OnCASPartAddedRemoved;
            mModel.OnCASPartRemoved += OnCASPartAddedRemoved;

            // Per-frame updates drive row animation through OnTick.
            Tick += OnTick;
        }

        /// <summary>
        /// Hides the input blocker that PopulateGrid showed before population began.
        /// </summary>
        void GridFinishedPopulating()
        {
            CASPuck.HideInputBlockerWhenReady();
        }

        private void OnTick(WindowBase sender, UIEventArgs args)
        {
            // Reads the time and restarts at once, so the next interval starts from this tick.
            float elapsedSeconds = mStopWatch.GetElapsedTimeFloat();
            mStopWatch.Restart();
            // Caps the step at 0.2 s. For example, a 1.5 s stall passes only 0.2 to the rows, so
            // their animations do not jump.
            elapsedSeconds = Math.Min(elapsedSeconds, 0.2f);

            if (mCurrentFocusedRow != null)
            {
                mCurrentFocusedRow.Update(elapsedSeconds);
            }
            if (mTempFocusedRow != null)
            {
                mTempFocusedRow.Update(elapsedSeconds);
            }
        }

        #region Button Callbacks

        /// <summary>
        /// Acts only on a valid current preset. The preset leaves the randomize list, its part is
        /// handed to ObjectDesigner and its id is removed. The owning row is then rebuilt so the
        /// preset disappears, and the buttons follow the row's new selection.
        /// </summary>
        private void OnTrashButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mCurrentPreset != null && mCurrentPreset.Valid)
            {
                mPartPresetsList.Remove(mCurrentPreset);
                // The part is set before the preset id is removed, the same order that save and
                // share use.
                ObjectDesigner.SetCASPart(mCurrentPreset.mPart.Key);
                ObjectDesigner.RemoveDesignPresetById(mCurrentPreset.mPresetId);

                CASClothingRow row = FindRow(mCurrentPreset.mPart);
                if (row != null)
                {
                    row.CreateGridItems(true);
                    row.PopulateGrid(true);
                    UpdateButtons(row.SelectedType);
                }
            }
        }

        /// <summary>
        /// Does nothing when nothing of mCurrentPart is worn. Otherwise it stores the model's
        /// preset string for the worn part. The returned index goes to PresetAddedForPart, which
        /// refreshes the thumbnail and the row.
        /// </summary>
        private void OnSaveButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            CASPart part = GetWornPart(mCurrentPart);
            if (part.Key != mInvalidCASPart.Key)
            {
                ObjectDesigner.SetCASPart(part.Key);
                string designPreset = mModel.GetDesignPreset(part);

                uint presetIdIndex = ObjectDesigner.AddDesignPreset(designPreset);

                PresetAddedForPart(part, presetIdIndex);
            }

        }

        private void OnShareButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (GetWornPart(mCurrentPart).Key != mInvalidCASPart.Key)
            {
                // The share dialog runs in a one-shot simulator task instead of inside the click
                // handler. ShareDialogTask reaches this window through gSingleton.
                Simulator.AddObject(new OneShotFunctionTask(ShareDialogTask));
            }
        }
        /// <summary>
        /// Picks the part to design by falling back in order: current type, upper body, lower body,
        /// full body. For example, worn hair without patterns plus an upper body with patterns
        /// selects the upper body. The full-body part is taken without a pattern check, and nothing
        /// happens if that last part is not worn.
        /// </summary>
        private void OnDesignButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            CASPart part = GetWornPart(mCurrentPart);

            // fallbacks for when there's no patterns on the wardrobe item we're wearing
            if (part.Key == mInvalidCASPart.Key || CompositorUtil.GetNumPatternsInPart(CompositorUtil.GetPatternsFromCASPart(part)) == 0)
            {
                part = GetWornPart(BodyTypes.UpperBody);

                if (part.Key == mInvalidCASPart.Key || CompositorUtil.GetNumPatternsInPart(CompositorUtil.GetPatternsFromCASPart(part)) == 0)
                {
                    part = GetWornPart(BodyTypes.LowerBody);

                    if (part.Key == mInvalidCASPart.Key || CompositorUtil.GetNumPatternsInPart(CompositorUtil.GetPatternsFromCASPart(part)) == 0)
                    {
                        part = GetWornPart(BodyTypes.FullBody);
                    }
                }
            }

            if (part.Key != mInvalidCASPart.Key)
            {
                // The compositor target is paired with the current mid state.
                CASCompositorController.Instance.SetTargetObject(part, CASController.Singleton.CurrentState.mMidState);
            }
        }

        private static void ShareDialogTask()
        {
            // Reads the live instance through the singleton, since the task is static.
            CASPart part = gSingleton.GetWornPart(gSingleton.mCurrentPart);

            ObjectDesigner.SetCASPart(part.Key);
            string designPreset = Responder.Instance.CASModel.GetDesignPreset(part);

            List<string> nameandmeta = CASController.ShareDialogResponse("Clothing Design");
            // A null response is treated as cancellation, and nothing is shared.
            if (nameandmeta != null)
            {
                ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Sharing"));

                // The first two response entries are passed as the first and third arguments. An
                // error shows when there is no current preset or the share call returns false, and
                // the progress dialog is closed only on that path.
                if (gSingleton.mCurrentPreset == null || !ObjectDesigner.ShareDesignPreset(nameandmeta[0], designPreset, nameandmeta[1], gSingleton.mCurrentPreset.mPresetId))
                {
                    ProgressDialog.Close();
                    CASController.Singleton.ErrorMsg(CASErrorCode.ExportFailed);
                }
            }

        }

        /// <summary>
        /// Picks a random preset and puts it on. With an empty list it returns at once.
        /// </summary>
        private void OnButtonRandomizeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            int count = mPartPresetsList.Count;
            if (count == 0)
            {
                return;
            }

            CASPartPreset preset = null;
            do
            {
                // NextDouble is in [0,1), so the index is in [0,count). For example, count 4 and
                // 0.74 give index 2.
                int index = (int)(count * RandomGen.NextDouble());
                preset = (CASPartPreset)mPartPresetsList[index];

            } while (count != 1 && preset.mPart.Key == GetWornPart(mCurrentPart).Key);

            if (preset != null)
            {
                if (preset.mPresetString != null)
                {
                    mModel.RequestAddCASPart(preset.mPart, preset.mPresetString);
                }
                else
                {
                    mModel.RequestAddCASPart(preset.mPart);
                }
                // The grid selection is cleared so no cell stays highlighted for the random pick.
                mCABPartTypesGrid.SelectedItem = -1;
            }
        }

        /// <summary>
        /// An empty cell clears the grid selection. Otherwise the cell tag is either a preset or a
        /// plain part. Nothing is requested when the clicked part is already worn. A preset with a
        /// null preset string only becomes mCurrentPreset.
        /// </summary>
        private void OnTypesGridItemClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            if (itemClicked.mWin == null)
            {
                sender.SelectedItem = -1;
                return;
            }

            // Reset first, so a plain-part click leaves an empty preset rather than the previous
            // one.
            mCurrentPreset = new CASPartPreset();

            CASPart part;

            CASPartPreset preset = itemClicked.mTag as CASPartPreset;
            if (preset != null)
            {
                part = preset.mPart;
            }
            else
            {
                part = (CASPart)itemClicked.mTag;
            }

            if (part.Key != GetWornPart(mCurrentPart).Key)
            {
                if (preset != null)
                {
                    mCurrentPreset = preset;
                    if (preset.mPresetString != null)
                    {
                        mModel.RequestCommitPresetToPart(part, preset.mPresetString);
                    }
                }
                else
                {
                    mModel.RequestAddCASPart(part);
                }
            }
        }

        /// <summary>
        /// Clears the grid selection and any glow, then rebuilds every row that still has a
        /// selection after the model change. The first such row becomes focused: it glows, gets the
        /// grid selection and drives the buttons and current preset.
        /// </summary>
        private void OnUndoRedo()
        {
            mCABPartTypesGrid.SelectedItem = -1;

            ItemGrid itemGrid = mCABPartTypesGrid;
            List<ItemGridCellItem> items = itemGrid.Items;

            int idx = 0;

            if (mCurrentFocusedRow != null)
            {
                mCurrentFocusedRow.SetArrowGlow(false);
            }
            mCurrentFocusedRow = null;

            foreach (ItemGridCellItem item in items)
            {
                CASClothingRow row = item.mWin as CASClothingRow;

                if (row != null)
                {
                    if (row.SelectedItem != -1)
                    {
                        row.CreateGridItems(true);
                        row.PopulateGrid(true);

                        if (mCurrentFocusedRow == null)
                        {
                            if (mCurrentFocusedRow != null)
                            {
                                mCurrentFocusedRow.SetArrowGlow(false);
                            }
                            // idx counts only clothing-row cells, so it matches the grid index
                            // only while every cell is a row.
                            mCABPartTypesGrid.SelectedItem = idx;
                            mCurrentFocusedRow = row;
                            mCurrentFocusedRow.SetArrowGlow(true);
                            UpdateButtons(row.SelectedType);
                            mCurrentPreset = row.Selection as CASPartPreset;
                        }
                    }

                    idx++;
                }
            }

        }

        /// <summary>
        /// Adding or removing a part can change whether the worn part has patterns, so design
        /// availability is rechecked.
        /// </summary>
        private void OnCASPartAddedRemoved(CASPart part)
        {
            UpdateDesignModeAvailability();
        }


        #endregion

        /// <summary>
        /// A hidden window after a fade means it faded out. Unload is then scheduled as a task
        /// rather than run inside this callback, and the design tool is turned off. A visible
        /// window faded in, and its duration is restored in case Activate zeroed it.
        /// </summary>
        private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            if (!Visible)
            {
                Simulator.AddObject(new OneShotFunctionTask(Unload));

                // if we've fadeDone from design mode, turn off the design mode tool
                if (CASCompositorController.Instance != null)
                {
                    CASCompositorController.Instance.DesignModeToolActive = false;
                }
            }
            else
            {
                mFadeEffect.Duration = mFadeTime;
            }

            mFading = false;
            // Marks the event handled so it stops here.
            args.Handled = true;
        }

        private bool IsWearingPart(CASPart part)
        {
            List<CASPart> wornParts = mModel.GetWornParts(part.BodyType);
            // Uses List.Contains, so the match follows CASPart's equality.
            return wornParts.Contains(part);
        }

        /// <summary>
        /// Requests removal of every worn part of the type, not just the first.
        /// </summary>
        private void RemoveAllPartsOfType(BodyTypes type)
        {
            List<CASPart> wornParts = mModel.GetWornParts(type);
            foreach (CASPart part in wornParts)
            {
                mModel.RequestRemoveCASPart(part);
            }
        }

        /// <summary>
        /// Returns the first worn part of the type, or the shared sentinel when none is worn.
        /// Callers compare keys instead of testing for null.
        /// </summary>
        public CASPart GetWornPart(BodyTypes bodyType)
        {
            List<CASPart> wornParts = mModel.GetWornParts(bodyType);

            if (wornParts.Count > 0)
            {
                return wornParts[0];
            }

            return mInvalidCASPart;
        }

        public string GetPartName(CASPart part)
        {
            // The sentinel and any other invalid key give an empty name without querying part
            // data.
            if (part.Key == ResourceKey.kInvalidResourceKey) { return ""; }

            string result = CASUtils.PartDataGetName(part.Key);

            return result;
        }

        /// <summary>
        /// Rebuilds mPartsList from the visible parts of the type. It passes the same flag value
        /// that IsBotPart then tests, and keeps only parts that pass IsBotPart.
        /// </summary>
        private void LoadRobotParts(BodyTypes type)
        {
            mPartsList.Clear();

            ArrayList AgeGenderSpeciesComboList = null;

            AgeGenderSpeciesComboList = mModel.GetVisibleCASParts(type, 0x80000u);

            foreach (CASPart temp in AgeGenderSpeciesComboList)
            {
                if (IsBotPart(temp))
                {
                    mPartsList.Add(temp);
                }
            }

        }

        /// <summary>
        /// Like LoadRobotParts for lower-body parts, but it splits them by hover effect. A part
        /// counts as hovering when the model returns a non-empty hover VFX name. With hover true,
        /// only those parts are kept; with false, only parts without one.
        /// </summary>
        private void LoadRobotLegs(bool hover)
        {
            mPartsList.Clear();

            ArrayList AgeGenderSpeciesComboList = null;
            const BodyTypes type = BodyTypes.LowerBody;

            AgeGenderSpeciesComboList = mModel.GetVisibleCASParts(type, 0x80000u);


            foreach (CASPart temp in AgeGenderSpeciesComboList)
            {
                bool hover2 = !String.IsNullOrEmpty(mModel.GetRobotHoverVFX(temp));
                if (IsBotPart(temp) && hover2 == hover)
                {
                    mPartsList.Add(temp);
                }
            }

        }

        /// <summary>
        /// Enables the design button only when a part of mCurrentPart is worn and has at least one
        /// pattern. The tooltip is reassigned on every call.
        /// </summary>
        private void UpdateDesignModeAvailability()
        {
            bool designAvailable = false;

            CASPart part = GetWornPart(mCurrentPart);
            if (part.Key != mInvalidCASPart.Key)
            {
                int numPatterns = CompositorUtil.GetNumPatternsInPart(CompositorUtil.GetPatternsFromCASPart(part));

                if (numPatterns != 0)
                {
                    designAvailable = true;
                }
            }

            mDesignButton.Enabled = designAvailable;
            mDesignButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Global:Design");
        }

        /// <summary>
        /// True only when the part key's group id equals the group id derived from EP11 and the
        /// part's category flags have the tested bit set. Any other group id gives false without
        /// checking flags.
        /// </summary>
        private bool IsBotPart(CASPart part)
        {
            bool result = false;
            if (part.Key.GroupId == ResourceUtils.ProductVersionToGroupId(ProductVersion.EP11))
            {
                result = ((part.CategoryFlags & 0x80000u) != 0);
            }

            return result;
        }

        // Listens to all the item selection row changes. This is to make sure that if the user
        // selects an item in one row, all of the other rows get their selection cleared.
        public void OnRowInItemSelected(CASClothingRow row, BodyTypes bodyType)
        {


            ItemGrid itemGrid = mCABPartTypesGrid;
            List<ItemGridCellItem> items = itemGrid.Items;
            foreach (ItemGridCellItem item in items)
            {
                CASClothingRow r = item.mWin as CASClothingRow;
                // Only rows of the same body type are cleared, so a selection in one body type
                // never clears another body type's row.
                if (r != row && r.CASPart.BodyType == bodyType)
                {
                    r.SelectedItem = -1;
                }
            }

            // Button state follows the row that was just selected.
            UpdateButtons(row.SelectedType);
        }

        /// <summary>
        /// A part counts as new when its key differs from the worn part of mCurrentPart. A preset
        /// with a string is added to a new part or committed to the worn one. A plain part is added
        /// only if new, and the selection grid moves to its body type. The sound plays even when
        /// nothing is requested.
        /// </summary>
        public void SelectItem(CASPart part, CASPartPreset preset)
        {
            bool newpart = false;
            if (part.Key != GetWornPart(mCurrentPart).Key)
            {
                newpart = true;
            }

            if (preset != null)
            {
                mCurrentPreset = preset;
                if (preset.mPresetString != null)
                {
                    if (newpart)
                    {
                        mModel.RequestAddCASPart(part, preset.mPresetString);
                    }
                    else
                    {
                        mModel.RequestCommitPresetToPart(part, preset.mPresetString);
                    }
                }
            }
            else if (newpart)
            {
                mModel.RequestAddCASPart(part);
                CASSelectionGrid.SetSelectionIndex((uint)part.BodyType);
            }

            Audio.StartSound("ui_tertiary_button");
        }

        public void RemoveItem(BodyTypes partType)
        {
            RemoveAllPartsOfType(partType);
            Audio.StartSound("ui_tertiary_button");
        }

        /// <summary>
        /// Linear search by part key. It returns the first row with that key, or null when none
        /// matches.
        /// </summary>
        internal CASClothingRow FindRow(CASPart part)
        {
            ItemGrid itemGrid = mCABPartTypesGrid;
            List<ItemGridCellItem> items = itemGrid.Items;
            foreach (ItemGridCellItem item in items)
            {
                CASClothingRow row = item.mWin as CASClothingRow;
                if (row.CASPart.Key == part.Key)
                {
                    return row;
                }
            }

            return null;
        }

        /// <summary>
        /// Temp enables only save, UserPreset enables trash and share, and None or any other value
        /// disables all three.
        /// </summary>
        public void UpdateButtons(CASClothingRow.SelectedTypes selectedType)
        {
            switch (selectedType)
            {
                case CASClothingRow.SelectedTypes.None:
                    mTrashButton.Enabled = false;
                    mShareButton.Enabled = false;
                    mSaveButton.Enabled = false;
                    break;
                case CASClothingRow.SelectedTypes.Temp:
                    mTrashButton.Enabled = false;
                    mShareButton.Enabled = false;
                    mSaveButton.Enabled = true;
                    break;
                case CASClothingRow.SelectedTypes.UserPreset:
                    mTrashButton.Enabled = true;
                    mShareButton.Enabled = true;
                    mSaveButton.Enabled = false;
                    break;
                default:
                    mTrashButton.Enabled = false;
                    mShareButton.Enabled = false;
                    mSaveButton.Enabled = false;
                    break;
            }
        }

        private void PopulateTypesGrid()
        {
            PopulateGrid();
        }

        // Populate the parts selector with the parts.
        private void PopulateGrid()
        {
            ItemGrid itemGrid = mCABPartTypesGrid;
            itemGrid.Clear();

            // Selection state is reset because the rows that held it are cleared. AddGridItem
            // restores it from whichever row comes back selected.
            mCurrentPreset = null;
            mCurrentFocusedRow = null;
            mTempFocusedRow = null;
            mSelectedType = CASClothingRow.SelectedTypes.None;
            mShareButton.Enabled = false;
            mTrashButton.Enabled = false;
            mSaveButton.Enabled = false;

            // The input blocker stays up until the finished-populating event runs
            // GridFinishedPopulating.
            OnPartGridFinishedPopulating += GridFinishedPopulating;
            CASPuck.ShowInputBlocker();

            ResourceKey key = ResourceKey.CreateUILayoutKey("CABClothingRow", 0);

            // AddGridItem is called for each entry, and a null entry marks the end of the list.
            itemGrid.BeginPopulating(AddGridItem, mPartsList, 3, key);
        }

        // Callback that processes the part/presetlist entries
        bool AddGridItem(ItemGrid grid, object current, ResourceKey layoutKey, object context)
        {
            // Returns true when an entry produced a row. A part row with zero items is not added
            // and returns false. An outfit row returns true even when it has no items. A null
            // entry finishes population: the buttons are updated and the event is raised.
            bool result = false;
            if (current != null)
            {
                if (current is CASPart)
                {
                    CASPart entry = (CASPart)current;
                    Layout thumbInsetLayout = UIManager.LoadLayout(layoutKey);
                    CASClothingRow row = thumbInsetLayout.GetWindowByExportID(1) as CASClothingRow;

                    row.CASPart = entry;
                    row.RowController = this;
                    ArrayList items = row.CreateGridItems(true);

                    if (items.Count > 0)
                    {
                        grid.AddItem(new ItemGridCellItem(row, null));
                        result = true;
                        if (row.SelectedItem != -1)
                        {
                            // The new cell is the last one, so its index is Count - 1. A later
                            // selected row overwrites this, so the last selected row wins.
                            grid.SelectedItem = grid.Count - 1;
                            mSelectedType = row.SelectedType;
                            mCurrentPreset = row.Selection as CASPartPreset;
                        }
                    }
                }
                else
                {
                    List<object> outfitRow = current as List<object>;
                    if (outfitRow != null)
                    {
                        Layout thumbInsetLayout = UIManager.LoadLayout(layoutKey);
                        CASClothingRow row = thumbInsetLayout.GetWindowByExportID(1) as CASClothingRow;

                        row.ObjectOfInterest = outfitRow;
                        row.RowController = this;
                        ArrayList items = row.CreateGridItems(true);
                        if (items.Count > 0)
                        {
                            grid.AddItem(new ItemGridCellItem(row, null));
                        }
                        result = true;
                    }
                }
            }
            else
            {
                UpdateButtons(mSelectedType);

                if (OnPartGridFinishedPopulating != null)
                {
                    OnPartGridFinishedPopulating();
                }
            }
            return result;
        }

        /// <summary>
        /// Maps the mid state to a body type and camera: head to hair with the face cam, body to
        /// upper body and arms to shoes with the top cam, legs to lower body filtered by hover with
        /// the feet cam. Any other state shuts this node down and returns without populating.
        /// Otherwise the grid is rebuilt and design availability is rechecked.
        /// </summary>
        public void SetState(CASState state)
        {
            switch (state.mMidState)
            {
                case CASMidState.CABHead:
                    {
                        const BodyTypes curParts = BodyTypes.Hair;
                        mCurrentPart = curParts;
                        LoadRobotParts(curParts);
                        CASController.Singleton.SetFaceCam(true);

                    }
                    break;
                case CASMidState.CABBody:
                    {
                        const BodyTypes curParts = BodyTypes.UpperBody;
                        mCurrentPart = curParts;
                        LoadRobotParts(curParts);
                        CASController.Singleton.SetTopCam(true);
                    }
                    break;
                case CASMidState.CABArms:
                    {
                        const BodyTypes curParts = BodyTypes.Shoes;
                        mCurrentPart = curParts;
                        LoadRobotParts(curParts);
                        CASController.Singleton.SetTopCam(true);
                    }
                    break;
                case CASMidState.CABLegs:
                    {
                        const BodyTypes curParts = BodyTypes.LowerBody;
                        mCurrentPart = curParts;
                        LoadRobotLegs(state.mPhysicalState == CASPhysicalState.Hover);
                        CASController.Singleton.SetFeetCam(true);
                    }
                    break;
                default:
                    // Listeners are told before the window hides and its layout is unloaded.
                    if (UINodeShutdown != null)
                    {
                        UINodeShutdown(state);
                    }
                    Visible = false;
                    Unload();
                    return;
            }

            PopulateTypesGrid();
            UpdateDesignModeAvailability();
        }

        /// <summary>
        /// A fast transition sets the fade to zero length, but only when a fade effect exists and
        /// the window is hidden; OnFadeFinished restores the duration. If the worn part of
        /// mCurrentPart has patterns, the selection grid moves to its body type with highlight 0;
        /// otherwise it moves to index 0. In both cases the compositor target is cleared.
        /// </summary>
        public void Activate(bool fastTransition)
        {
            if (mFadeEffect != null && !Visible)
            {
                if (fastTransition)
                {
                    mFadeEffect.Duration = 0.0f;
                }
                else
                {
                    mFadeEffect.Duration = mFadeTime;
                }
            }
            Visible = true;

            CASPart part = GetWornPart(mCurrentPart);
            if (part.Key != mInvalidCASPart.Key && CompositorUtil.GetNumPatternsInPart(CompositorUtil.GetPatternsFromCASPart(part)) != 0)
            {
                CASSelectionGrid.SetSelectionIndex((uint)part.BodyType);
                Responder.Instance.CASModel.HighlightIndex = 0;

                CASCompositorController.Instance.SetTargetObject(null);
            }
            else
            {
                CASSelectionGrid.SetSelectionIndex(0);
                CASCompositorController.Instance.SetTargetObject(null);
            }
        }

        /// <summary>
        /// Raised by SetState when the mid state is not one of the four states it handles.
        /// </summary>
        public event UINodeShutdownCallback UINodeShutdown;
    }
}
