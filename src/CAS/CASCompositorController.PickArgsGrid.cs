/*
 * Drives the preset grid and undo/redo for a picked building surface (walls, floors, ceilings,
 * fences, stairs, foundations, railings) inside the compositor, and defines the window, cursor and
 * drag-type ids used by that UI. Select points ObjectDesigner at the hovered pattern and preset,
 * waits for it to finish, and settles the subsort. PopulatePresetsGrid then lists the designer's
 * presets, tagging each cell with a WFTagObject. GridItemSelected and TrashPreset read that tag
 * back to commit or delete a preset. Undo, Redo and UndoCallback move mUndoRedoIndex through
 * mUndoRedoQueue and reapply the stored preset strings through simulator tasks, sharing
 * mController.mCurrentPreset and mController.mPresetGrid.
 */
using System;
using System.Collections.Generic;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;

namespace Sims3.UI.CAS
{
    public partial class CASCompositorController : Window
    {
        public delegate void EnterFullEditModeHandler();

        /// <summary>
        /// Same as the parameterless handler, but it carries the CASMidState to return to.
        /// </summary>
        public delegate void EnterFullEditModeHandlerWithParam(CASMidState toReturnTo);

        public delegate void ExitFullEditModeHandler();

        private partial class PickArgsCompositorObject : CompositorObject
        {
            /// <summary>
            /// Pairs a preset entry with its design preset id so a clicked or selected grid cell
            /// gives back both; PopulatePresetsGrid stores it as each cell's tag, and
            /// GridItemSelected and TrashPreset ignore any tag that is not a WFTagObject.
            /// </summary>
            private struct WFTagObject
            {
                /// <summary>
                /// Held as object; readers act on it only when it is a KeyValuePair&lt;String,
                /// Dictionary&lt;String, Complate&gt;&gt;.
                /// </summary>
                public object mPresetEntry;

                public uint mPresetId;

                public WFTagObject(object presetEntry, uint id)
                {
                    mPresetEntry = presetEntry;
                    mPresetId = id;
                }
            }

            public override void Select(bool showSelection)
            {
                // Closes the previous object's design session before ObjectDesigner is pointed at
                // this pattern; it runs even when the controller instance is gone.
                EndDesignPrevious();
                if (CASCompositorController.Instance == null)
                {
                    return;
                }
                // Build-buy product kinds go through SetBuildBuyProduct with their design mode,
                // and everything else, walls and floors included, uses SetPattern.
                switch (mPickType)
                {
                    case ScenePickObjectType.Fence:
                    case ScenePickObjectType.HalfWallTop:
                        ObjectDesigner.SetBuildBuyProduct(eDesignModeType.Fence, mHoverPatternKey, mHoverPresetKey);
                        break;
                    case ScenePickObjectType.ModularStairs:
                        ObjectDesigner.SetBuildBuyProduct(eDesignModeType.ModularStairs, mHoverPatternKey, mHoverPresetKey);
                        break;
                    case ScenePickObjectType.StiltedFoundation:
                        ObjectDesigner.SetBuildBuyProduct(eDesignModeType.StiltedFoundation, mHoverPatternKey, mHoverPresetKey);
                        break;
                    case ScenePickObjectType.ModularRailings:
                        ObjectDesigner.SetBuildBuyProduct(eDesignModeType.ModularRailings, mHoverPatternKey, mHoverPresetKey);
                        break;
                    default:
                        ObjectDesigner.SetPattern(mHoverPatternKey, mHoverPresetKey);
                        break;
                }
                // The designer finishes its work asynchronously, so this yields to the simulator
                // until it is idle; otherwise CurrentSubsort below could still belong to the
                // previous pattern.
                while (ObjectDesigner.IsProcessing)
                {
                    Simulator.Sleep(0u);
                }
                mCurrentSubsort = ObjectDesigner.CurrentSubsort;
                BuildBuyProduct bbp = null;
                // Maps the pick type to a catalog product type. HalfWallTop maps to WallFacing
                // here, Wall and HalfWallBottom share Walls, and Floor and Ceiling share Floor;
                // any other type leaves bbp null and keeps the designer's subsort.
                switch (mPickType)
                {
                    case ScenePickObjectType.Fence:
                        bbp = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.Fence, mHoverPatternKey);
                        break;
                    case ScenePickObjectType.HalfWallTop:
                        bbp = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.WallFacing, mHoverPatternKey);
                        break;
                    case ScenePickObjectType.ModularStairs:
                        bbp = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.ModularStairs, mHoverPatternKey);
                        break;
                    case ScenePickObjectType.StiltedFoundation:
                        bbp = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.Foundation, mHoverPatternKey);
                        break;
                    case ScenePickObjectType.ModularRailings:
                        bbp = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.ModularRailings, mHoverPatternKey);
                        break;
                    case ScenePickObjectType.FloorEdge:
                        bbp = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.FoundationEdge, mHoverPatternKey);
                        break;
                    case ScenePickObjectType.Wall:
                    case ScenePickObjectType.HalfWallBottom:
                        bbp = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.Walls, mHoverPatternKey);
                        break;
                    case ScenePickObjectType.Floor:
                    case ScenePickObjectType.Ceiling:
                        bbp = UserToolUtils.GetProduct(UserToolUtils.BuildBuyProductType.Floor, mHoverPatternKey);
                        break;
                }
                if (bbp != null)
                {
                    // Looks for the product preset matching the current Patterns string, passing
                    // true only when the subsort is 2; a match overrides the subsort taken from
                    // the designer.
                    BuildBuyPreset bbpr = bbp.PresetMatchingString(SimBuilder.GetPresetStringFromPresetEntry(Patterns), mCurrentSubsort == 2);
                    if (bbpr != null)
                    {
                        mCurrentSubsort = bbpr.Subsort;
                    }
                }
                // With showSelection false only the designer and subsort are updated and the grid
                // is left as it was.
                if (showSelection)
                {
                    mController.mPresetGrid.Clear();
                    PopulatePresetsGrid();
                }
            }

            public override void EndDesign(bool save)
            {
                // Only a session marked dirty is ended. If the current preset gives no string, the
                // designer is neither ended nor released, yet the flag is still cleared, so a
                // repeat call does nothing.
                if (mDirtyDesigner)
                {
                    String preset = SimBuilder.GetPresetStringFromPresetEntry(mController.mCurrentPreset);
                    if (preset != null)
                    {
                        ObjectDesigner.EndDesigning(save, preset);
                        // Detaches the designer from any object once the design has been ended.
                        ObjectDesigner.SetObject(ObjectGuid.InvalidObjectGuid);
                    }
                    mDirtyDesigner = false;
                }
            }

            public override CompositorObject Clone()
            {
                // Built from the pick position, both hover keys and the pick type only, so the
                // undo queue, subsort and dirty flags of this object are not passed along.
                return new PickArgsCompositorObject(mPickPos, mHoverPatternKey, mHoverPresetKey, mPickType);
            }

            public override bool MatchesCurrent()
            {
                return IsSame(mController.mCurrentDesignObject);
            }

            public override bool IsSame(CompositorObject testObject)
            {
                // Two objects count as the same when they share this subclass, both hover keys and
                // an equal preset entry. Pick position and pick type are not compared, so the same
                // pattern picked on two walls matches. A null or different subclass gives false.
                PickArgsCompositorObject comp = testObject as PickArgsCompositorObject;
                if (comp != null && mHoverPatternKey == comp.mHoverPatternKey && mHoverPresetKey == comp.mHoverPresetKey && SamePresetEntry(Patterns, comp.Patterns))
                {
                    return true;
                }
                return false;
            }

            public override bool Processing
            {
                get
                {
                    return mProcessing;
                }
                // Besides the flag, the setter blocks mouse input on the preset grid and its inner
                // grid, so cells can't be clicked while a finalize task is running.
                set
                {
                    mProcessing = value;
                    mController.mPresetGrid.IgnoreMouse = value;
                    mController.mPresetGrid.InternalGrid.IgnoreMouse = value;
                }
            }

            public override bool Undo()
            {
                // Set before RequestFinalize so the finalize path sees that an undo is under way;
                // it is cleared again on each failure path.
                mUndoOnFinalize = true;
                RequestFinalize();
                if (!Undoable)
                {
                    mUndoOnFinalize = false;
                    return false;
                }
                // Steps back one entry, for example from index 3 to queue[2]. Undo only sets
                // mCurrentPreset and leaves mUndoOnFinalize set; it does not apply the preset to
                // the designer here.
                mUndoRedoIndex--;
                Object presetEntry = SimBuilder.GetPresetEntryFromPresetString(mUndoRedoQueue[mUndoRedoIndex]);
                if (presetEntry is KeyValuePair<String, Dictionary<String, Complate>>)
                {
                    KeyValuePair<String, Dictionary<String, Complate>> preset = (KeyValuePair<String, Dictionary<String, Complate>>)presetEntry;
                    mController.mCurrentPreset = preset;
                    // Stops a following trash from triggering a second undo.
                    mUndoOnDelete = false;
                    return true;
                }
                mUndoOnFinalize = false;
                return false;
            }

            /// <summary>
            /// Applies the entry at the index Undo already moved to. A nonzero index finalizes that
            /// preset on a simulator task with the grid locked. Index 0 means back at the start, so
            /// it calls UserToolGeneric(100, invalid key) and disposes and nulls mDesignModeSwap.
            /// If the entry does not decode to the expected pair, nothing is refreshed.
            /// </summary>
            private void UndoCallback()
            {
                if (CASCompositorController.Instance == null)
                {
                    return;
                }
                Object presetEntry = SimBuilder.GetPresetEntryFromPresetString(mUndoRedoQueue[mUndoRedoIndex]);
                if (presetEntry is KeyValuePair<String, Dictionary<String, Complate>>)
                {
                    KeyValuePair<String, Dictionary<String, Complate>> preset = (KeyValuePair<String, Dictionary<String, Complate>>)presetEntry;
                    if (mUndoRedoIndex != 0)
                    {
                        Processing = true;
                        Simulator.AddObject(new OneShotFunctionWithParams(FinalizePresetTask, preset));
                    }
                    else
                    {
                        Processing = false;
                        UserToolUtils.UserToolGeneric(100, ResourceKey.kInvalidResourceKey);
                        mDesignModeSwap.Dispose();
                        mDesignModeSwap = null;
                    }
                    mController.UpdateUndoRedo();
                    PopulatePresetsGrid();
                }
            }

            public override bool Redo()
            {
                // Cleared even when there is nothing to redo.
                mUndoOnDelete = false;
                if (!Redoable)
                {
                    return false;
                }
                // Unlike Undo, Redo applies the next entry at once: it sets the preset, locks the
                // grid through Processing, queues FinalizePresetTask and rebuilds the grid.
                mUndoRedoIndex++;
                Object presetEntry = SimBuilder.GetPresetEntryFromPresetString(mUndoRedoQueue[mUndoRedoIndex]);
                if (presetEntry is KeyValuePair<String, Dictionary<String, Complate>>)
                {
                    KeyValuePair<String, Dictionary<String, Complate>> preset = (KeyValuePair<String, Dictionary<String, Complate>>)presetEntry;
                    mController.mCurrentPreset = preset;
                    Processing = true;
                    Simulator.AddObject(new OneShotFunctionWithParams(FinalizePresetTask, preset));
                    PopulatePresetsGrid();
                    return true;
                }
                return false;
            }

            public override void UndoAll()
            {
                // Does nothing when there is no history. Otherwise it does the same teardown as
                // UndoCallback's index-0 branch and rewinds the index, without clearing the queue
                // or touching mCurrentPreset.
                if (!Undoable)
                {
                    return;
                }
                UserToolUtils.UserToolGeneric(100, ResourceKey.kInvalidResourceKey);
                mDesignModeSwap.Dispose();
                mDesignModeSwap = null;
                mUndoRedoIndex = 0;
            }

            public override void GridItemSelected(ItemGrid sender, ItemGridCellClickEvent itemClicked)
            {
                base.GridItemSelected(sender, itemClicked);
                if (itemClicked.mTag == null)
                {
                    return;
                }
                if (itemClicked.mTag is WFTagObject)
                {
                    WFTagObject tagObject = (WFTagObject)itemClicked.mTag;
                    // The preset id is saved even when the entry is not of the expected type.
                    mSavedPresetId = tagObject.mPresetId;
                    Object presetEntry = tagObject.mPresetEntry;
                    if (presetEntry is KeyValuePair<String, Dictionary<String, Complate>>)
                    {
                        KeyValuePair<String, Dictionary<String, Complate>> preset = (KeyValuePair<String, Dictionary<String, Complate>>)presetEntry;
                        mController.mCurrentPreset = preset;
                        CommitPreset(preset, true, false);
                        // Refreshing the material skewer thumbnails runs as a separate simulator
                        // task, not inline in the click handler.
                        Simulator.AddObject(new OneShotFunctionTask(mController.UpdateMaterialSkewerThumbnailsTask));
                    }
                    // Marks the preset as freshly picked, so trashing it next rolls back to the
                    // previous preset through Undo.
                    mUndoOnDelete = true;
                }
            }

            public override void PopulatePresetsGrid()
            {
                ItemGrid presetsGrid = mController.mPresetGrid;
                // A subsort of 0 is treated as unset and taken from the designer.
                if (mCurrentSubsort == 0)
                {
                    mCurrentSubsort = ObjectDesigner.CurrentSubsort;
                }
                presetsGrid.Clear();
                presetsGrid.SelectedItem = -1;
                String originalPresetString = SimBuilder.GetPresetStringFromPresetEntry(mController.mCurrentPreset);
                bool foundSelectedPreset = false;
                bool doPatternsMatch = false;
                ResourceKey gridThumbnailStyle = ResourceKey.CreateUILayoutKey("GenericCasItem", 0u);
                // Counting i from 1 and using j = i - 1 as the zero-based index keeps the loop in
                // unsigned ints. When NumDesignPresets is 0 the body never runs.
                for (uint presetCount = ObjectDesigner.NumDesignPresets, i = 1u; i <= presetCount; i++)
                {
                    uint j = i - 1;
                    uint presetId = ObjectDesigner.GetDesignPresetIdFromIndex(j);
                    // The thumbnail key keeps the pattern's instance and type, keeps the top 8
                    // bits of its group id and puts the low 24 bits of the preset id below them.
                    // For example, group 0x12000000 with preset id 5 gives 0x12000005.
                    ResourceKey rkGridPreset = new ResourceKey(mHoverPatternKey.InstanceId, mHoverPatternKey.TypeId, (mHoverPatternKey.GroupId & 4278190080u) | (presetId & 0xFFFFFFu));
                    ThumbnailKey thumbKey = new ThumbnailKey(rkGridPreset, ThumbnailSize.Large);
                    ResourceKeyContentCategory category = UIUtils.GetCustomContentTypeFromKeyAndPresetIndex(mHoverPatternKey, j);
                    // A preset reported as installed falls back to the category of the pattern
                    // itself.
                    if (category == ResourceKeyContentCategory.kInstalled)
                    {
                        category = UIUtils.GetCustomContentType(mHoverPatternKey);
                    }
                    String gridPresetString = ObjectDesigner.GetDesignPreset(j);
                    bool floorcheck = false;
                    // Only Wall, Floor, Ceiling and HalfWallBottom filter by subsort. PoolWall,
                    // HalfWallTop and every other type list all presets.
                    switch (mPickType)
                    {
                        case ScenePickObjectType.Wall:
                        case ScenePickObjectType.Floor:
                        case ScenePickObjectType.Ceiling:
                        case ScenePickObjectType.HalfWallBottom:
                            floorcheck = true;
                            break;
                        case ScenePickObjectType.PoolWall:
                        case ScenePickObjectType.HalfWallTop:
                            break;
                    }
                    uint subsort = (!floorcheck) ? 0u : ObjectDesigner.GetSubsort(j);
                    // Keeps a preset only if its subsort bits overlap the current ones. With
                    // current 2, a preset subsort of 1 gives 2&1=0 and is skipped, while 3 gives
                    // 2&3=2 and is kept.
                    if (floorcheck && ((uint)mCurrentSubsort & subsort) == 0)
                    {
                        continue;
                    }
                    if (gridPresetString != null)
                    {
                        KeyValuePair<String, Dictionary<String, Complate>> gridPresetEntry = (KeyValuePair<String, Dictionary<String, Complate>>)SimBuilder.GetPresetEntryFromPresetString(gridPresetString);
                        // Presets that decode to a null or empty dictionary are left out of the
                        // grid and out of the match search.
                        if (gridPresetEntry.Value != null && gridPresetEntry.Value.Count > 0)
                        {
                            // Re-encodes the entry so it is compared in the same form as
                            // originalPresetString, which also came from
                            // GetPresetStringFromPresetEntry.
                            gridPresetString = SimBuilder.GetPresetStringFromPresetEntry(gridPresetEntry);
                            doPatternsMatch = CASUtils.DesignPresetCompare(gridPresetString, originalPresetString);
                            // The match is recorded before the custom filter runs, so a matching
                            // preset hidden by the filter still counts as found and keeps its id.
                            if (doPatternsMatch)
                            {
                                foundSelectedPreset = true;
                                mSavedPresetId = presetId;
                            }
                            // While the filter button is selected, only presets whose category
                            // passes IsCustomFiltered get a cell.
                            if (mController.mPresetFilterButton.Selected && !UIUtils.IsCustomFiltered(category))
                            {
                                continue;
                            }
                            UIImage thumbLargest = UIManager.GetThumbnailImage(thumbKey);
                            // Each cell's tag carries the decoded entry and the design preset id,
                            // plus this cell's match result.
                            AddPresetsGridItem(presetsGrid, gridThumbnailStyle, new WFTagObject(gridPresetEntry, presetId), thumbLargest, category, doPatternsMatch, false);
                        }
                    }
                }
                // When no listed preset matches the current preset, a temporary cell is added for
                // it.
                if (!foundSelectedPreset)
                {
                    AddTemporaryItem();
                }
                presetsGrid.ShowSelectedItem(true);
                // If no cell ended up selected, save, trash and share are disabled because they
                // act on the selected cell.
                if (presetsGrid.SelectedItem == -1)
                {
                    mController.mPresetSaveButton.Enabled = false;
                    mController.mPresetTrashButton.Enabled = false;
                    mController.mPresetShareButton.Enabled = false;
                }
            }

            public override void TrashPreset()
            {
                object tag = mController.mPresetGrid.SelectedTag;
                // Only cells tagged by PopulatePresetsGrid can be trashed.
                if (!(tag is WFTagObject))
                {
                    return;
                }
                Audio.StartSound("ui_style_delete");
                uint presetId = ((WFTagObject)tag).mPresetId;
                ResourceKeyContentCategory category = UIUtils.GetCustomContentType(mHoverPatternKey, presetId);
                // Installed presets are not removed from the designer, but the sound, undo and
                // refresh below still run for them.
                if (category != ResourceKeyContentCategory.kInstalled)
                {
                    ObjectDesigner.RemoveDesignPresetById(presetId);
                }
                // A preset picked since the last undo or redo is rolled back through Undo. That
                // path does not rebuild the grid here; in every other case the grid is rebuilt.
                if (mUndoOnDelete)
                {
                    Undo();
                    Simulator.AddObject(new OneShotFunctionTask(mController.UpdateMaterialSkewerThumbnailsTask));
                    return;
                }
                PopulatePresetsGrid();
            }

            protected override void Dispose(bool fromDtor)
            {
                // Releases the design-mode swap if one is still held.
                if (mDesignModeSwap != null)
                {
                    mDesignModeSwap.Dispose();
                    mDesignModeSwap = null;
                }
                // When called through Dispose rather than the finalizer, this stops the finalizer
                // from running again.
                if (!fromDtor)
                {
                    GC.SuppressFinalize(this);
                }
            }
        }

        /// <summary>
        /// Window ids for the materials, skewer, transfer-dialog and preset windows. Several names
        /// share a value (32 is used by four names), so turning a value back into a name yields
        /// only one of the aliases. Child ids sit just above their window's id, for example
        /// MaterialsWindowGrid at 73728 + 1.
        /// </summary>
        private enum ControlId : uint
        {
            GridItemThumbnail = 32u,
            GridItemThumbnailTop = 32u,
            CursorDragThumbnail = 32u,
            GridItemThumbnailBottom = 33u,
            CursorNoDragThumbnail = 33u,
            GridItemCustom = 34u,
            GridItemUnknown = 35u,
            GridPresetThumbnailStart = 32u,
            GridPresetThumbnailStop = 35u,
            GridItemButton = 36u,
            MaterialsBinWindow = 73728u,
            CurrentMaterialsWindow = 77824u,
            TransferDialogWindow = 81920u,
            PresetWindow = 86016u,
            MaterialsWindowGrid = 73729u,
            MaterialsTrashButton = 73730u,
            MaterialsShareButton = 73731u,
            MaterialsComboBox = 73732u,
            MaterialsColorNumberWindow = 73733u,
            MaterialsTabButtonSwatch1 = 73734u,
            MaterialsTabButtonColorWheel = 73735u,
            MaterialsNoContentText = 73736u,
            MaterialsFilterButton = 73737u,
            MaterialsCloseButton = 73738u,
            MaterialsColorPicker = 73739u,
            MaterialsUndoButton = 73740u,
            MaterialsRedoButton = 73741u,
            MaterialsColorDragButton = 73742u,
            MaterialsTabButtonNumbers = 73743u,
            MaterialsFavoriteButton = 1179664u,
            MaterialsBinBackground = 73745u,
            MaterialsSaveButton = 73748u,
            MaterialsCancelButton = 73749u,
            MaterialsColorHex = 73752u,
            MaterialsColorRed = 73753u,
            MaterialsColorGreen = 73754u,
            MaterialsColorBlue = 73755u,
            MaterialTabHolder = 73776u,
            /// <summary>
            /// Start/End pairs are inclusive ranges; 73770 to 73773 covers four color buttons.
            /// </summary>
            MaterialsColorButtonStart = 73770u,
            // First of the four colour buttons, looked up at 0x1202a + index.
            ColorsPopupButton1 = 73770u,
            MaterialsColorButtonEnd = 73773u,
            MaterialsColorTextureStart = 73786u,
            MaterialsColorTextureEnd = 73789u,
            MaterialsColorHover = 73792u,
            MaterialsColorPointStart = 73802u,
            MaterialsColorPointEnd = 73805u,
            MaterialsSkewerPatternGrid = 77825u,
            MaterialsSkewerCollapseError = 77826u,
            MaterialsSkewerCollapseButton = 77828u,
            MaterialsSkewerUncollapseButton = 77829u,
            MaterialsSkewerCollapsedCountWindowStart = 77830u,
            MaterialsSkewerCollapsedCountWindowEnd = 77833u,
            MaterialsSkewerButtonStart = 77834u,
            MaterialsSkewerButtonEnd = 77837u,
            MaterialsSkewerTextureStart = 77850u,
            MaterialsSkewerTextureEnd = 77853u,
            MaterialsSkewerLineStart = 77866u,
            MaterialsSkewerLineEnd = 77869u,
            PresetsDragHitButton = 77856u,
            PresetDragHitTear = 77857u,
            MaterialsSkewerHoverDragOver = 77872u,
            /// <summary>
            /// Each marker group has a base id followed by five consecutive marks.
            /// </summary>
            MaterialsInsertionMarkers = 78080u,
            MaterialsInsertionMark1 = 78081u,
            MaterialsInsertionMark2 = 78082u,
            MaterialsInsertionMark3 = 78083u,
            MaterialsInsertionMark4 = 78084u,
            MaterialsInsertionMark5 = 78085u,
            ColorsInsertionMarkers = 78336u,
            ColorsInsertionMark1 = 78337u,
            ColorsInsertionMark2 = 78338u,
            ColorsInsertionMark3 = 78339u,
            ColorsInsertionMark4 = 78340u,
            ColorsInsertionMark5 = 78341u,
            TransferDialogConfirm = 81921u,
            TransferDialogCancel = 81922u,
            TransferDialogButton1 = 81923u,
            TransferDialogButton2 = 81924u,
            TransferDialogButton3 = 81925u,
            TransferDialogButton4 = 81926u,
            TransferDialogMaterialHolder = 81927u,
            TransferDialogThumbnail = 81928u,
            TransferDialogMultiColorHolder = 81929u,
            TransferDialogColor1 = 81930u,
            TransferDialogColor2 = 81931u,
            TransferDialogColor3 = 81932u,
            TransferDialogColor4 = 81933u,
            TransferDialogColorHolder = 81934u,
            TransferDialogText = 81935u,
            PresetFilterButton = 86017u,
            PresetTrashButton = 86018u,
            PresetShareButton = 86019u,
            PresetSaveButton = 86020u,
            PresetGrid = 86021u,
            PresetPointerTarget = 86022u,
            WindowPointer = 90112u,
            MaterialsBinMask = 90113u,
            MatchOtherColorsButton = 1925590274u
        }

        /// <summary>
        /// Members without an initializer count up from the one before: CursorNoDrag is 95343105
        /// and CursorPresetNoDrag is 95343107. CursorShare restarts at 95343109, so 95343108 has no
        /// name here, and CursorGrabbed is 95342850.
        /// </summary>
        private enum CursorId : uint
        {
            CursorDrag = 95343104u,
            CursorNoDrag,
            CursorPresetDrag,
            CursorPresetNoDrag,
            CursorShare = 95343109u,
            CursorNoShare,
            CursorTrash,
            CursorNoTrash,
            CursorColorDrag,
            CursorColorNoDrag,
            CursorMultiColorDrag,
            CursorMultiColorNoDrag,
            CursorGrabbable = 95342849u,
            CursorGrabbed,
            CursorDesign = 95342854u
        }

        private enum DragType
        {
            /// <summary>
            /// None is 0, which is also the enum's default value.
            /// </summary>
            None,
            Preset,
            Material,
            Color,
            Share,
            Trash,
            MultiColor
        }
    }
}
