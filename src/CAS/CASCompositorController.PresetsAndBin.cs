/*
 * Fills the compositor's materials bin and preset grid, builds its drag cursors, and copies
 * pattern settings between presets. Filling the bin runs as a simulator task in two passes, first
 * pattern categories and then saved color presets. It yields after every added cell and stops as
 * soon as Instance becomes null, and the window stays disabled until a fill reaches its end. The
 * skewer update tasks wait for the current design object to stop processing, refresh thumbnails,
 * and then either start a fresh fill or reselect the current material. Preset data is a pair of
 * preset name and a map from variable name to Complate, and every copy between presets stores
 * clones. CompositorObject is the base for the design targets that CreateCompositorObject builds,
 * and most of its virtual members are empty defaults.
 */
using System;
using System.Collections.Generic;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;

namespace Sims3.UI.CAS
{
    public partial class CASCompositorController : Window
    {
        private static CASCompositorController sController = null;

        private static Layout sLayout = null;

        private static string sSwatch1 = "dt_swatch_basics_rev2";

        /// <summary>
        /// The Tunable attribute lets tuning data replace this value; 0.75 is only the default.
        /// </summary>
        [Tunable]
        [TunableComment("Delay before pickup")]
        internal static float kPickupDelay = 0.75f;

        /// <summary>
        /// Tint for pattern cells at rest, paired with the tint below for a cell being dragged.
        /// Both are built from packed uint color values.
        /// </summary>
        private static readonly Color kNormalPatternShadeColor = new Color(uint.MaxValue);

        private static readonly Color kDraggedPatternShadeColor = new Color(1442840575u);

        /// <summary>
        /// Decides whether a pattern category shows under mCurrentFilter. The "Old" category never
        /// shows. A favorite shows only under the favorites filter, even when its category matches
        /// the current filter. A non-favorite shows when its category equals the filter, or under
        /// the misc filter when no combo box entry claims its category. The in-progress category is
        /// hidden everywhere except under its own filter.
        /// </summary>
        private bool PatternFitsFilter(string category, bool isFavorite)
        {
            if (category == "Old")
            {
                return false;
            }
            if (isFavorite)
            {
                if (mCurrentFilter == kFavoriteFilter)
                {
                    return true;
                }
            }
            else
            {
                if (mCurrentFilter == category)
                {
                    return true;
                }
                // This test follows the exact-match test on purpose, so the in-progress category
                // still shows when it is the selected filter.
                if (category == kInProgressMaterials)
                {
                    return false;
                }
                // The misc filter collects leftovers. If a category matches any tag in the
                // material combo box, it has its own entry and is rejected here. If it matches
                // none, it is accepted.
                if (mCurrentFilter == kMiscFilter)
                {
                    // The loop bound comes from ValueList but indexes EntryTags, so both lists
                    // must have the same length or EntryTags must be the longer one.
                    int count = mMaterialComboBox.ValueList.Count;
                    for (int i = 0; i < count; i++)
                    {
                        string strB = mMaterialComboBox.EntryTags[i] as string;
                        if (category == strB)
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Destroys any pending bin-fill task before a new one starts, so two fills never add cells
        /// to the grid at the same time.
        /// </summary>
        private void KillGridPopulateTask()
        {
            if (mPopulateItemGridTask != null)
            {
                Simulator.DestroyObject(mPopulateItemGridTask.ObjectId);
                mPopulateItemGridTask = null;
            }
        }

        private void PopulateMaterialsBinGrid()
        {
            PopulateMaterialsBinGrid(true);
        }

        /// <summary>
        /// Does nothing if the grid already holds cells, so callers must clear mMaterialsWindowGrid
        /// first, as the update tasks do. The window stays disabled until the task finishes its
        /// full pass.
        /// </summary>
        private void PopulateMaterialsBinGrid(bool changeTemp)
        {
            if (mMaterialsWindowGrid.Count > 0)
            {
                return;
            }
            Enabled = false;
            KillGridPopulateTask();
            // changeTemp goes through to the task as a boxed bool and is finally passed to
            // SelectCurrentMaterialInBin.
            mPopulateItemGridTask = new OneShotFunctionWithParams(PopulateMaterialsBinGridTimeslicedTask, changeTemp);
            Simulator.AddObject(mPopulateItemGridTask);
        }

        /// <summary>
        /// Runs as a simulator task. Each Simulator.Sleep(0) hands control back for a slice, and
        /// the controller may be torn down during that time. That is why Instance is checked after
        /// every yield, and a return there leaves the window disabled.
        /// </summary>
        private void PopulateMaterialsBinGridTimeslicedTask(object inArg)
        {
            bool changeTemp = (bool)inArg;
            if (Instance == null)
            {
                return;
            }
            // One layout key serves every cell that either pass adds.
            ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("MaterialsGridItem", 0u);
            string[] patternCategories = Pattern.GetPatternCategories();
            string[] categories = patternCategories;
            foreach (string category in categories)
            {
                if (!PatternFitsFilter(category, false))
                {
                    continue;
                }
                ResourceKey[] patternsForCategory = Pattern.GetPatternsForCategory(category);
                foreach (ResourceKey resourceKey2 in patternsForCategory)
                {
                    ResourceKeyContentCategory customContentType = UIUtils.GetCustomContentType(resourceKey2);
                    // While the filter button is selected, only patterns whose custom content type
                    // passes UIUtils.IsCustomFiltered are added.
                    if (!mFilterButton.Selected || UIUtils.IsCustomFiltered(customContentType))
                    {
                        // The thumbnail is first looked up with no compositor data, and a result
                        // of 0 counts as not found. Only then is the pattern's compositor fetched
                        // and passed in for a second try.
                        uint thumbnailId = CompositorUtil.GetPatternThumbnail(category, resourceKey2.InstanceId, null);
                        if (thumbnailId == 0)
                        {
                            thumbnailId = CompositorUtil.GetPatternThumbnail(category, resourceKey2.InstanceId, Pattern.GetCompositor(resourceKey2));
                        }
                        AddMaterialBinGridItem(resourceKey, Pattern.GetComplate(resourceKey2), new UIImage(thumbnailId), Pattern.GetComplateName(resourceKey2), customContentType);
                        // Yields after every cell, so a large category spreads across many slices
                        // instead of freezing the UI.
                        Simulator.Sleep(0u);
                        if (Instance == null)
                        {
                            return;
                        }
                    }
                }
            }
            // Second pass: saved color presets of the pattern listing types, each converted back
            // into a Complate.
            List<ResourceKey> colorInfos = ColorInfo.GetColorInfos(ResourceUtils.PatternListingTypes);
            foreach (ResourceKey item in colorInfos)
            {
                if (!mFilterButton.Selected || UIUtils.IsCustomFiltered(UIUtils.GetCustomContentType(item)))
                {
                    ColorInfo colorInfo = ColorInfo.FromResourceKey(item);
                    // Presets that fail to load, or that carry more than one fabric, are not
                    // shown.
                    if (colorInfo == null || colorInfo.Fabrics.Length > 1)
                    {
                        continue;
                    }
                    Complate complate = CompositorUtil.ColorInfoToComplate(colorInfo);
                    // A preset whose Complate cannot be resolved gets the invalid key. It is
                    // deleted from storage right away instead of being shown.
                    if (complate.Key == ResourceKey.kInvalidResourceKey)
                    {
                        ColorInfo.DeletePreset(item);
                        continue;
                    }
                    if (!PatternFitsFilter(complate.Category, colorInfo.Favorite))
                    {
                        continue;
                    }
                    // When a texture compositor can be built, its exported data is pushed to
                    // ObjectDesigner. The task waits for ObjectDesigner to finish processing, and
                    // then the thumbnail is made from those same bytes. Otherwise the thumbnail is
                    // looked up without data.
                    TextureCompositor textureCompositor = complate.CreateTextureCompositor(null, null, 0u);
                    uint thumbnailId = 0u;
                    if (textureCompositor != null)
                    {
                        byte[] bytes = textureCompositor.ExportData(null, null, null);
                        ObjectDesigner.SetNewPattern(complate.Name, bytes);
                        ObjectDesigner.UpdateTextures();
                        // Polls once per slice until the designer is idle. Instance is only
                        // checked after the wait.
                        while (ObjectDesigner.IsProcessing)
                        {
                            Simulator.Sleep(0u);
                        }
                        if (Instance == null)
                        {
                            return;
                        }
                        thumbnailId = CompositorUtil.GetPatternThumbnail(complate.Category, item.InstanceId, bytes);
                    }
                    else
                    {
                        thumbnailId = CompositorUtil.GetPatternThumbnail(complate.Category, item.InstanceId, null);
                    }
                    // Under the favorites filter, the cell shows the content type stored on the
                    // preset itself rather than the one read from its resource key.
                    if (mCurrentFilter != kFavoriteFilter)
                    {
                        AddMaterialBinGridItem(resourceKey, item, new UIImage(thumbnailId), complate.Name, UIUtils.GetCustomContentType(item));
                    }
                    else
                    {
                        AddMaterialBinGridItem(resourceKey, item, new UIImage(thumbnailId), complate.Name, (ResourceKeyContentCategory)colorInfo.FavoriteContentType);
                    }
                    Simulator.Sleep(0u);
                    if (Instance == null)
                    {
                        return;
                    }
                }
            }
            // Reselects the skewer's current material only when a slot is selected, which is when
            // mMaterialSkewerSelectedPattern is zero or more.
            if (mMaterialSkewerSelectedPattern >= 0)
            {
                SelectCurrentMaterialInBin(changeTemp);
            }
            // If both passes added nothing, the no-content text is shown.
            if (mMaterialsWindowGrid.Count == 0)
            {
                mMaterialsNoContentText.Visible = true;
            }
            // Re-enabling the window and flushing complates happen only on this completion path.
            // Every early return above skips both.
            Enabled = true;
            Pattern.FlushPatternComplates();
        }

        /// <summary>
        /// Loads the drag-cursor layout and registers each exported window as a named window cursor
        /// with its hotspot. Create-a-Bot mode uses its own layout group. Exports 1 and 2 provide
        /// single images, 3 and 4 provide rows 0 and 1 of four preset previews, 5 and 6 provide
        /// single color windows, and 7 and 8 provide rows of four multi-color windows.
        /// </summary>
        private void InitCursors()
        {
            string groupName = "CompositorDragCursor";
            if (Responder.Instance.CASModel.CASMode == CASMode.CreateABot)
            {
                groupName = "CompositorDragCursorCAB";
            }
            ResourceKey resourceKey = ResourceKey.CreateUILayoutKey(groupName, 0u);
            Layout layout = UIManager.LoadLayout(resourceKey);
            WindowBase windowByExportID = layout.GetWindowByExportID(1);
            windowByExportID.Visible = true;
            Window child = windowByExportID.GetChildByID(32u, true) as Window;
            mCursorImage = (child.Drawable as ImageDrawable);
            UIManager.RegisterWindowCursor(95343104u, windowByExportID, new Vector2(20f, 22f));
            windowByExportID = layout.GetWindowByExportID(2);
            windowByExportID.Visible = true;
            child = (windowByExportID.GetChildByID(33u, true) as Window);
            mCursorNoDragImage = (child.Drawable as ImageDrawable);
            UIManager.RegisterWindowCursor(95343105u, windowByExportID, new Vector2(20f, 22f));
            windowByExportID = layout.GetWindowByExportID(3);
            windowByExportID.Visible = true;
            // Child ids 32 to 35 map to columns 0 to 3 through childId - 32. For example, child 34
            // fills column 2.
            for (uint childId = 32u; childId <= 35u; childId++)
            {
                uint key = childId - 32;
                mCursorPresetWindows[0u, key] = (windowByExportID.GetChildByID(childId, true) as Window);
                mCursorPresetImages[0u, key] = (mCursorPresetWindows[0u, key].Drawable as ImageDrawable);
            }
            UIManager.RegisterWindowCursor(95343106u, windowByExportID, new Vector2(22f, 35f));
            windowByExportID = layout.GetWindowByExportID(4);
            windowByExportID.Visible = true;
            for (uint childId = 32u; childId <= 35u; childId++)
            {
                uint key2 = childId - 32;
                mCursorPresetWindows[1u, key2] = (windowByExportID.GetChildByID(childId, true) as Window);
                mCursorPresetImages[1u, key2] = (mCursorPresetWindows[1u, key2].Drawable as ImageDrawable);
            }
            UIManager.RegisterWindowCursor(95343107u, windowByExportID, new Vector2(22f, 35f));
            windowByExportID = layout.GetWindowByExportID(5);
            windowByExportID.Visible = true;
            mCursorColorWindow[0] = (windowByExportID.GetChildByID(32u, true) as Window);
            UIManager.RegisterWindowCursor(95343113u, windowByExportID, new Vector2(18f, 18f));
            windowByExportID = layout.GetWindowByExportID(6);
            windowByExportID.Visible = true;
            mCursorColorWindow[1] = (windowByExportID.GetChildByID(32u, true) as Window);
            UIManager.RegisterWindowCursor(95343114u, windowByExportID, new Vector2(18f, 18f));
            windowByExportID = layout.GetWindowByExportID(7);
            windowByExportID.Visible = true;
            // The multi-color children use consecutive ids that start at 81930, one for each
            // column from 0 to 3.
            for (uint colorIndex = 0u; colorIndex < 4; colorIndex++)
            {
                mCursorMultiColorWindow[0u, colorIndex] = (windowByExportID.GetChildByID(81930u + colorIndex, true) as Window);
            }
            UIManager.RegisterWindowCursor(95343115u, windowByExportID, new Vector2(18f, 18f));
            windowByExportID = layout.GetWindowByExportID(8);
            windowByExportID.Visible = true;
            for (uint colorIndex = 0u; colorIndex < 4; colorIndex++)
            {
                mCursorMultiColorWindow[1u, colorIndex] = (windowByExportID.GetChildByID(81930u + colorIndex, true) as Window);
            }
            UIManager.RegisterWindowCursor(95343116u, windowByExportID, new Vector2(18f, 18f));
            // The second cursor layout is optional. If it does not load, that one cursor is simply
            // not registered.
            layout = UIManager.LoadLayout(ResourceKey.CreateUILayoutKey("BuildBuyCursors", 0u));
            if (layout == null)
            {
                return;
            }
            windowByExportID = layout.GetWindowByExportID(95342854);
            if (windowByExportID != null)
            {
                UIManager.RegisterWindowCursor(95342854u, windowByExportID, new Vector2(0f, 0f));
            }
        }

        /// <summary>
        /// Defaults to copying only the enabled pattern variables.
        /// </summary>
        private void ApplyPresetToPreset(KeyValuePair<string, Dictionary<string, Complate>> source, KeyValuePair<string, Dictionary<string, Complate>> target)
        {
            ApplyPresetToPreset(source, target, true);
        }

        /// <summary>
        /// Copies Complates from source into target for each variable name that ValidVariable
        /// accepts and that target already holds. Target never gains or loses keys. With
        /// enabledOnly, the names come from the Complate stored under the preset's own name inside
        /// source.Value. Each of its Pattern variables counts, except one whose enabled attribute
        /// names another variable whose value is not the text "true" in any case. Without
        /// enabledOnly, every key in source is used.
        /// </summary>
        private void ApplyPresetToPreset(KeyValuePair<string, Dictionary<string, Complate>> source, KeyValuePair<string, Dictionary<string, Complate>> target, bool enabledOnly)
        {
            List<string> keys = new List<string>();
            if (enabledOnly)
            {
                Dictionary<string, Complate> value = source.Value;
                string presetKey = source.Key;
                Complate value2 = null;
                // If the source map is null or has no entry under its own name, the key list stays
                // empty and nothing is copied.
                if (value != null && value.TryGetValue(presetKey, out value2))
                {
                    foreach (Complate.Variable variable in value2.Variables)
                    {
                        if (variable.Type == Complate.Variable.Types.Pattern)
                        {
                            string name = variable.Name;
                            string enabledValue = variable[Complate.kEnabledAttribute];
                            // An empty enabled attribute means the variable is always included.
                            // Otherwise the attribute is read as the name of a second variable,
                            // and that variable's value decides. For example, if that value is
                            // "False" or cannot be parsed, the pattern is skipped.
                            if (enabledValue != string.Empty)
                            {
                                enabledValue = value2[enabledValue];
                                bool result = false;
                                if (!bool.TryParse(enabledValue, out result) || !result)
                                {
                                    continue;
                                }
                            }
                            keys.Add(name);
                        }
                    }
                }
            }
            else
            {
                // The keys are copied into a list first, so the loop that writes target does not
                // enumerate source.Value directly.
                foreach (string key2 in source.Value.Keys)
                {
                    keys.Add(key2);
                }
            }
            foreach (string item in keys)
            {
                if (ValidVariable(item) && target.Value.ContainsKey(item))
                {
                    // Clones are stored, so later edits to the target preset do not reach the
                    // source Complate.
                    target.Value[item] = (source.Value[item].Clone() as Complate);
                }
            }
        }

        /// <summary>
        /// Copies clones of valid variables from a bare pattern map into target. The loop stops at
        /// the first valid key that target lacks, so no later key is copied, even one that target
        /// holds.
        /// </summary>
        private void ApplyPresetToPreset(Dictionary<string, Complate> patterns, KeyValuePair<string, Dictionary<string, Complate>> target)
        {
            List<string> keys = new List<string>();
            foreach (string key in patterns.Keys)
            {
                keys.Add(key);
            }
            foreach (string item in keys)
            {
                if (ValidVariable(item))
                {
                    if (!target.Value.ContainsKey(item))
                    {
                        break;
                    }
                    target.Value[item] = (patterns[item].Clone() as Complate);
                }
            }
        }

        /// <summary>
        /// Replaces target's whole contents with clones of the source variables that ValidVariable
        /// accepts. Variables it rejects are dropped, and anything that target held before is
        /// cleared.
        /// </summary>
        private void CopyPreset(KeyValuePair<string, Dictionary<string, Complate>> source, KeyValuePair<string, Dictionary<string, Complate>> target)
        {
            // Source keys are copied into a list before target is cleared and refilled.
            List<string> keys = new List<string>();
            foreach (string key in source.Value.Keys)
            {
                keys.Add(key);
            }
            target.Value.Clear();
            foreach (string item in keys)
            {
                if (ValidVariable(item))
                {
                    if (!target.Value.ContainsKey(item))
                    {
                        target.Value.Add(item, source.Value[item].Clone() as Complate);
                    }
                    else
                    {
                        target.Value[item] = (source.Value[item].Clone() as Complate);
                    }
                }
            }
        }

        /// <summary>
        /// The filter change is applied by rebuilding the preset grid through the current design
        /// object.
        /// </summary>
        private void OnPresetFilterButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mCurrentDesignObject.PopulatePresetsGrid();
            eventArgs.Handled = true;
        }

        /// <summary>
        /// While the design object is processing, the click is stored and replayed later. A newer
        /// click replaces an older pending one, and a default mDelayGridClickScript means no replay
        /// task is scheduled yet, so at most one task exists at a time.
        /// </summary>
        private void OnPresetGridItemSelected(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            Audio.StartSound("ui_tertiary_button");
            if (mCurrentDesignObject.Processing)
            {
                mDelayedClick = itemClicked;
                if (mDelayGridClickScript == default(ObjectGuid))
                {
                    mDelayGridClickScript = Simulator.AddObject(new OneShotFunctionTask(OnPresetGridItemSelectedDelayed));
                }
            }
            else
            {
                mCurrentDesignObject.GridItemSelected(sender, itemClicked);
            }
        }

        /// <summary>
        /// Waits until processing ends, then replays the stored click. The guid is cleared before
        /// the replay, so a click that arrives during the replay can schedule a new task. The
        /// replay always targets mMaterialsWindowGrid, whatever grid was clicked.
        /// </summary>
        private void OnPresetGridItemSelectedDelayed()
        {
            if (Instance == null)
            {
                return;
            }
            while (mCurrentDesignObject.Processing)
            {
                Simulator.Sleep(0u);
                if (Instance == null)
                {
                    return;
                }
            }
            mDelayGridClickScript = default(ObjectGuid);
            mCurrentDesignObject.GridItemSelected(mMaterialsWindowGrid, mDelayedClick);
            mDelayedClick = default(ItemGridCellClickEvent);
        }

        /// <summary>
        /// The confirmation dialog is shown from its own task rather than inside the click handler.
        /// </summary>
        private void OnPresetTrashButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(PresetTrashButtonDialogTask));
            eventArgs.Handled = true;
        }

        /// <summary>
        /// The preset is deleted only when the user picks the first button, the localized "Yes".
        /// </summary>
        private void PresetTrashButtonDialogTask()
        {
            if (Instance == null)
            {
                return;
            }
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            string prompt = localizationModel.LocalizeString("Ui/Tooltip/CreateAStyle:DeleteConfirmation");
            string yesCaption = localizationModel.LocalizeString("Ui/Caption/Global:Yes");
            string noCaption = localizationModel.LocalizeString("Ui/Caption/Global:No");
            if (TwoButtonDialog.Show(prompt, yesCaption, noCaption))
            {
                mCurrentDesignObject.TrashPreset();
            }
        }

        /// <summary>
        /// Refreshes the skewer thumbnails while keeping the selection on the same material. Before
        /// the refresh, it records the Complate under the first key of the selected slot; this
        /// happens only after a collapse click. Afterwards, it picks the first of the four slots
        /// whose first key holds a matching Complate. For example, if slot 2 was selected and its
        /// material now sits in slot 0, slot 0 becomes selected. CollapseButtonsEnabled is set back
        /// to true on every exit.
        /// </summary>
        private void UpdateMaterialSkewerThumbnailsTask()
        {
            if (Instance == null)
            {
                CollapseButtonsEnabled = true;
                return;
            }
            int selectedPattern = MaterialSkewerSelectedPattern;
            Complate value = null;
            // A slot's Tag holds its list of variable keys, and only the first key is compared.
            if (mCollapseClicked && selectedPattern >= 0)
            {
                List<string> slotKeys = mMaterialsSkewerPatternWindow[selectedPattern].Tag as List<string>;
                if (slotKeys != null && slotKeys.Count > 0)
                {
                    string key = slotKeys[0];
                    value = mCurrentPreset.Value[key];
                }
            }
            DoUpdateMaterialSkewerThumbnails();
            if (Instance == null)
            {
                CollapseButtonsEnabled = true;
                return;
            }
            ShowMaterialSkewer();
            // If no recorded Complate matches any slot, the old index is kept.
            if (value != null && selectedPattern >= 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    List<string> otherSlotKeys = mMaterialsSkewerPatternWindow[i].Tag as List<string>;
                    if (otherSlotKeys != null && otherSlotKeys.Count > 0)
                    {
                        string key2 = otherSlotKeys[0];
                        if (SameComplate(value, mCurrentPreset.Value[key2]))
                        {
                            selectedPattern = i;
                            break;
                        }
                    }
                }
            }
            if (selectedPattern >= 0)
            {
                MaterialSkewerSelectedPattern = selectedPattern;
                RepopulateColors(true);
                // When the transfer dialog is open, its selected button follows the new skewer
                // slot.
                if (mTransferDialogWindow.Visible)
                {
                    SelectTransferButton((uint)MaterialSkewerSelectedPattern);
                }
            }
            // The bin is rebuilt when UpdateFilter returns true or when the grid is empty. In that
            // case the fill task re-enables the window. Otherwise the current material is
            // reselected and the window is enabled here.
            if ((UpdateFilter() || mMaterialsWindowGrid.Count == 0))
            {
                mMaterialsWindowGrid.Clear();
                PopulateMaterialsBinGrid();
            }
            else
            {
                if (selectedPattern >= 0)
                {
                    SelectCurrentMaterialInBin();
                }
                Enabled = true;
            }
            CollapseButtonsEnabled = true;
        }

        /// <summary>
        /// Applies the enabled pattern variables of the source preset to the hovered object. The
        /// current design object is cloned before it is finalized. The hovered object then becomes
        /// current just long enough to commit the patterns, and afterwards the clone is restored as
        /// current and reselected. If SetNewDesignObject refuses the hover object, the commit is
        /// skipped but the restore still happens.
        /// </summary>
        private void ApplyPresetToHoverTask(object inObject)
        {
            KeyValuePair<string, Dictionary<string, Complate>> source = (KeyValuePair<string, Dictionary<string, Complate>>)inObject;
            KeyValuePair<string, Dictionary<string, Complate>> patterns = mHoverObject.Patterns;
            // A null pattern map, which the base CompositorObject returns by default, is reported
            // as a bad preset in a dialog run from a separate task. In that branch the window is
            // not re-enabled.
            if (patterns.Value != null)
            {
                ApplyPresetToPreset(source, patterns);
                CompositorObject compositorObject = mCurrentDesignObject.Clone();
                mCurrentDesignObject.RequestFinalize();
                while (mCurrentDesignObject.Processing)
                {
                    Simulator.Sleep(0u);
                }
                if (SetNewDesignObject(mHoverObject))
                {
                    mCurrentDesignObject.Select(false);
                    mCurrentDesignObject.CommitPreset(patterns, true);
                    while (mCurrentDesignObject.Processing)
                    {
                        Simulator.Sleep(0u);
                    }
                }
                SetNewDesignObject(compositorObject);
                mCurrentDesignObject.Select(false);
                Enabled = true;
            }
            else
            {
                Simulator.AddObject(new OneShotFunctionTask(delegate
                {
                    SimpleMessageDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CreateAStyle/Error:Error"), Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CreateAStyle/Error:BadPreset"), ModalDialog.PauseMode.PauseTask);
                }));
            }
        }

        /// <summary>
        /// Waits for the design object to become idle and builds the pattern cache behind a
        /// progress dialog if needed. It then refreshes thumbnails, selects the object, shows the
        /// skewer, and either starts a bin fill or re-enables the window. Instance is checked after
        /// each step that can yield.
        /// </summary>
        private void UpdateMaterialSkewerTask()
        {
            if (Instance == null)
            {
                return;
            }
            if (mCurrentDesignObject != null)
            {
                while (mCurrentDesignObject.Processing)
                {
                    Simulator.Sleep(0u);
                    if (Instance == null)
                    {
                        return;
                    }
                }
            }
            if (!Pattern.CacheBuilt)
            {
                ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CreateAStyle:ProcessingMaterials"));
                Pattern.BuildPatternCache();
            }
            DoUpdateMaterialSkewerThumbnails();
            if (Instance == null)
            {
                return;
            }
            mCurrentDesignObject.Select();
            if (Instance == null)
            {
                return;
            }
            ShowMaterialSkewer();
            if ((UpdateFilter() || mMaterialsWindowGrid.Count == 0))
            {
                mMaterialsWindowGrid.Clear();
                PopulateMaterialsBinGrid();
            }
            else
            {
                Enabled = true;
            }
            // The rest runs only while the transfer dialog is hidden.
            DesignModeToolActive = true;
            if (!mTransferDialogWindow.Visible)
            {
                // Enabled is still false here when a fill was started, and in that case the fill
                // task does the selecting itself when it finishes.
                if (Enabled)
                {
                    SelectCurrentMaterialInBin();
                }
                // The bin, preset and skewer windows are opened, with a sound, only on entry into
                // full design mode while the bin is hidden.
                if (!mFullDesignMode && !mMaterialsBinWindow.Visible)
                {
                    mMaterialsBinWindow.Visible = true;
                    mPresetWindow.Visible = true;
                    mMaterialsSkewerWindow.Visible = true;
                    Audio.StartSound("ui_style_open");
                }
                RepopulateColors(true);
                mFullDesignMode = true;
            }
            ProgressDialog.Close();
        }

        /// <summary>
        /// The input must be a ColorInfo. The two-string dialog returns null on cancel, and nothing
        /// is shared then. Otherwise its two entries are passed in order to ShareColorInfo, after a
        /// large thumbnail is created, and the progress dialog is closed on both the success and
        /// the failure path.
        /// </summary>
        private void ShareColorInfo(object input)
        {
            if (Instance == null)
            {
                return;
            }
            ColorInfo colorInfo = input as ColorInfo;
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            string caption = localizationModel.LocalizeString("Ui/Caption/Global:Share");
            string promptText = localizationModel.LocalizeString("Ui/Caption/Global:ShareDialogPrompt");
            string promptText2 = localizationModel.LocalizeString("Ui/Caption/Global:ShareSecondDialogPrompt");
            string okButtonCaption = localizationModel.LocalizeString("Ui/Caption/Global:Share");
            string cancelButtonCaption = localizationModel.LocalizeString("Ui/Caption/Global:Cancel");
            List<string> shareInfo = TwoStringInputDialog.Show(caption, promptText, promptText2, "", "", okButtonCaption, cancelButtonCaption, true);
            if (shareInfo != null)
            {
                ProgressDialog.Show(localizationModel.LocalizeString("Ui/Caption/Global:Sharing"));
                CompositorUtil.CreateLargePatternThumbnail(colorInfo);
                if (colorInfo.ShareColorInfo(shareInfo[0], shareInfo[1], ResourceUtils.PatternListingTypes))
                {
                    ProgressDialog.Close();
                    SimpleMessageDialog.Show(localizationModel.LocalizeString("Ui/Tooltip/CreateAStyle:CreateAStyle"), localizationModel.LocalizeString("Ui/Tooltip/CreateAStyle:PatternShared"), ModalDialog.PauseMode.PauseTask, new Vector2(-1f, -1f), "ui_cas_save_success", "ui_hardwindow_close");
                }
                else
                {
                    ProgressDialog.Close();
                    SimpleMessageDialog.Show(localizationModel.LocalizeString("Ui/Tooltip/CreateAStyle:CreateAStyle"), localizationModel.LocalizeString("Ui/Tooltip/CreateAStyle:PatternShareFailed"), ModalDialog.PauseMode.PauseTask, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");
                }
            }
        }

        public event EnterFullEditModeHandlerWithParam EnterFullEditModeWithParam;

        public event EnterFullEditModeHandler EnterFullEditMode;

        public event ExitFullEditModeHandler ExitFullEditMode;

        /// <summary>
        /// Builds the design target that fits the runtime type of the input. A CASPart qualifies
        /// when it is not the invalid part and not a scalp or face part; a hair part also needs one
        /// specific category flag bit. An ObjectGuid qualifies when it is not the default value,
        /// and ScenePickArgs always qualifies. Anything else gives null.
        /// </summary>
        private CompositorObject CreateCompositorObject(object inObject)
        {
            if (inObject is CASPart)
            {
                CASPart cASPart = (CASPart)inObject;
                if ((cASPart.Key != mInvalidCasPart.Key && (cASPart.BodyType != BodyTypes.Scalp && cASPart.BodyType != BodyTypes.Face)) && (cASPart.BodyType != BodyTypes.Hair || (cASPart.CategoryFlags & 4194304u) != 0))
                {
                    return new CASCompositorObject(cASPart);
                }
            }
            if (inObject is ObjectGuid)
            {
                ObjectGuid objectGuid = (ObjectGuid)inObject;
                if (objectGuid != default(ObjectGuid))
                {
                    return new ObjectCompositorObject(objectGuid);
                }
            }
            if (inObject is ScenePickArgs)
            {
                ScenePickArgs inPickArgs = (ScenePickArgs)inObject;
                return new PickArgsCompositorObject(inPickArgs);
            }
            return null;
        }

        private partial class CompositorObject : IDisposable
        {
            /// <summary>
            /// Set from a clicked CASPartPreset that reports itself invalid.
            /// </summary>
            protected uint mSavedPresetId;

            /// <summary>
            /// Undo history, read only through the index below in this class.
            /// </summary>
            protected List<string> mUndoRedoQueue;

            protected int mUndoRedoIndex;

            protected CASCompositorController mController;

            /// <summary>
            /// Binds the object to the controller instance that exists at construction time, and
            /// its grid and button helpers act on that controller.
            /// </summary>
            public CompositorObject()
            {
                mUndoRedoQueue = new List<string>();
                mUndoRedoIndex = 0;
                mController = Instance;
            }

            /// <summary>
            /// The default pair has a null Value, which ApplyPresetToHoverTask reports as a bad
            /// preset.
            /// </summary>
            public virtual KeyValuePair<string, Dictionary<string, Complate>> Patterns => default(KeyValuePair<string, Dictionary<string, Complate>>);

            public virtual void CommitPreset(KeyValuePair<string, Dictionary<string, Complate>> preset, bool finalize)
            {
            }

            public virtual void RequestFinalize()
            {
            }

            public virtual void SavePreset()
            {
            }

            public virtual void ShareDialogTask()
            {
            }

            public virtual void EndDesign(bool save)
            {
            }

            public virtual void Select()
            {
                Select(true);
            }

            public virtual void Select(bool showSelection)
            {
            }

            /// <summary>
            /// The base Clone returns a new blank object and does not copy the queue or the saved
            /// preset id.
            /// </summary>
            public virtual CompositorObject Clone()
            {
                return new CompositorObject();
            }

            public virtual bool MatchesCurrent()
            {
                return false;
            }

            public virtual void HighlightMaterial(int index)
            {
            }

            public virtual void LinkParts()
            {
            }

            /// <summary>
            /// The base object is never processing, so loops that wait on Processing end at once
            /// for it.
            /// </summary>
            public virtual bool Processing
            {
                get
                {
                    return false;
                }
                set
                {
                }
            }

            public virtual bool Undo()
            {
                return false;
            }

            public virtual bool Redo()
            {
                return false;
            }

            public virtual void UndoAll()
            {
            }

            public virtual bool IsSame(CompositorObject testObject)
            {
                return false;
            }

            public virtual bool Flood
            {
                set
                {
                }
            }

            /// <summary>
            /// With a history of three entries, index 0 is not undoable, and index 2 is not
            /// redoable because 2 equals Count - 1.
            /// </summary>
            public bool Undoable => mUndoRedoIndex != 0;

            public bool Redoable => mUndoRedoIndex != mUndoRedoQueue.Count - 1;

            /// <summary>
            /// Blocks, one slice at a time, until ObjectDesigner has finished its current work.
            /// </summary>
            protected void EndDesignPrevious()
            {
                while (ObjectDesigner.IsProcessing)
                {
                    Simulator.Sleep(0u);
                }
            }

            /// <summary>
            /// Updates the preset buttons for a clicked grid cell. A null tag is ignored. A string
            /// tag disables trash. An invalid CASPartPreset records its id and disables trash. Any
            /// other tag lets trash follow whether the content is local user content. Share follows
            /// that same flag in every non-null case, save is disabled, and any temporary cell is
            /// removed.
            /// </summary>
            public virtual void GridItemSelected(ItemGrid sender, ItemGridCellClickEvent itemClicked)
            {
                if (itemClicked.mTag == null)
                {
                    return;
                }
                CustomContentIcon customContentIcon = itemClicked.mWin.GetChildByID(35u, true) as CustomContentIcon;
                CASPartPreset cASPartPreset = itemClicked.mTag as CASPartPreset;
                if (itemClicked.mTag is string)
                {
                    mController.mPresetTrashButton.Enabled = false;
                }
                else if (cASPartPreset != null && !cASPartPreset.Valid)
                {
                    mSavedPresetId = cASPartPreset.mPresetId;
                    mController.mPresetTrashButton.Enabled = false;
                }
                else
                {
                    mController.mPresetTrashButton.Enabled = customContentIcon.Localuser;
                }
                mController.mPresetShareButton.Enabled = customContentIcon.Localuser;
                mController.mPresetSaveButton.Enabled = false;
                mController.mPresetGrid.RemoveTempItem();
            }

            /// <summary>
            /// Adds a placeholder cell with no data to the preset grid, hiding one child image and
            /// showing another. It enables save and disables trash and share, and GridItemSelected
            /// removes the placeholder again.
            /// </summary>
            protected void AddTemporaryItem()
            {
                ResourceKey key = ResourceKey.CreateUILayoutKey("GenericCasItem", 0u);
                WindowBase windowBase = UIManager.LoadLayout(key).GetWindowByExportID(1);
                if (windowBase != null)
                {
                    Window window = windowBase.GetChildByID(32u, true) as Window;
                    if (window != null)
                    {
                        window.Visible = false;
                    }
                    window = (windowBase.GetChildByID(36u, true) as Window);
                    if (window != null)
                    {
                        window.Visible = true;
                    }
                    mController.mPresetGrid.AddTempItem(new ItemGridCellItem(windowBase, null));
                }
                mController.mPresetSaveButton.Enabled = true;
                mController.mPresetTrashButton.Enabled = false;
                mController.mPresetShareButton.Enabled = false;
            }

            public virtual void PopulatePresetsGrid()
            {
            }

            public virtual void TrashPreset()
            {
            }

            /// <summary>
            /// Adds one preset cell whose thumbnail image and content-type icon are set from the
            /// arguments. Content types that UIUtils reports as disabled are skipped. When the cell
            /// is selected, it becomes the grid's last index, and the trash and share buttons are
            /// set from its content type. Part cells never allow trash, and save is disabled.
            /// </summary>
            protected void AddPresetsGridItem(ItemGrid grid, ResourceKey layoutKey, object data, UIImage thumbnailA, ResourceKeyContentCategory contentType, bool selected, bool part)
            {
                if (UIUtils.IsContentTypeDisabled(contentType))
                {
                    return;
                }
                WindowBase windowBase = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1);
                if (windowBase != null)
                {
                    Window window = windowBase.GetChildByID(32u, true) as Window;
                    if (window != null)
                    {
                        ImageDrawable imageDrawable = window.Drawable as ImageDrawable;
                        if (imageDrawable != null)
                        {
                            imageDrawable.Image = thumbnailA;
                        }
                    }
                    window.Invalidate();
                    CustomContentIcon customContentIcon = windowBase.GetChildByID(35u, true) as CustomContentIcon;
                    customContentIcon.ContentType = contentType;
                    grid.AddItem(new ItemGridCellItem(windowBase, data));
                    if (selected)
                    {
                        grid.SelectedItem = grid.Count - 1;
                        if (part)
                        {
                            mController.mPresetTrashButton.Enabled = false;
                        }
                        else
                        {
                            // Trash is enabled only when the extracted content type is CASPreset.
                            mController.mPresetTrashButton.Enabled = (UIUtils.ExtractCustomContentType(contentType) == ResourceKeyContentCategory.CASPreset);
                        }
                        mController.mPresetShareButton.Enabled = (UIUtils.ExtractCustomContentType(contentType) == ResourceKeyContentCategory.CASPreset);
                        mController.mPresetSaveButton.Enabled = false;
                    }
                }
            }

            /// <summary>
            /// The finalizer passes true and the public Dispose passes false. Only the false path
            /// suppresses finalization, so the flag reads as "called from the destructor".
            /// </summary>
            ~CompositorObject()
            {
                Dispose(true);
            }

            public void Dispose()
            {
                Dispose(false);
            }

            protected virtual void Dispose(bool fromDtor)
            {
                if (!fromDtor)
                {
                    GC.SuppressFinalize(this);
                }
            }
        }
    }
}
