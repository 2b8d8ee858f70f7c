/*
 * Drives the preset panel for a whole object in the compositor. It lists the object's saved design
 * presets in the controller's preset grid, applies a clicked preset as the controller's current
 * preset, deletes a selected preset, and steps forward through the undo/redo queue of preset
 * strings. Presets travel as strings that SimBuilder parses into a key and complate-dictionary
 * pair. That pair becomes mController.mCurrentPreset and is either committed or handed to
 * FinalizePresetTask as a one-shot simulator task. The mUndoOnDelete flag links the calls: a
 * tagged grid click sets it, Redo clears it, and TrashPreset reads it to choose between undoing
 * and only rebuilding the grid.
 */
namespace Sims3.UI.CAS
{
    using Sims3.Metadata;
    using Sims3.SimIFace;
    using Sims3.SimIFace.CAS;
    using Sims3.SimIFace.CustomContent;
    using System;
    using System.Collections.Generic;

    public partial class CASCompositorController : Window
    {
        private partial class ObjectCompositorObject : CompositorObject
        {
            // Methods
            public override bool Redo()
            {
                // Cleared first, so a TrashPreset after this redo rebuilds the grid instead of
                // undoing.
                this.mUndoOnDelete = false;
                // When the base reports nothing to redo, the index and queue are left as they are.
                if (!base.Redoable)
                {
                    return false;
                }
                // The index advances before the read. With index 2 and four queued strings, the
                // string in slot 3 is the one re-applied.
                base.mUndoRedoIndex++;
                object entry = SimBuilder.GetPresetEntryFromPresetString(base.mUndoRedoQueue[base.mUndoRedoIndex]);
                // Only the key and dictionary pair shape is applied. Any other parse result
                // returns false after the index has already moved.
                if (entry is KeyValuePair<string, Dictionary<string, Complate>>)
                {
                    KeyValuePair<string, Dictionary<string, Complate>> presetEntry = (KeyValuePair<string, Dictionary<string, Complate>>)entry;
                    base.mController.mCurrentPreset = presetEntry;
                    // Processing marks work in flight while FinalizePresetTask applies the preset
                    // on a later simulator tick.
                    this.Processing = true;
                    Simulator.AddObject(new OneShotFunctionWithParams(new FunctionWithParam(this.FinalizePresetTask), presetEntry));
                    // The grid is rebuilt from the already-updated mCurrentPreset, so the redone
                    // preset is the one marked current.
                    this.PopulatePresetsGrid();
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Returns the undo position to the first queue entry without trimming the queue. The
            /// design swap is released so that none is held afterwards.
            /// </summary>
            public override void UndoAll()
            {
                if (base.Undoable)
                {
                    UserToolUtils.UserToolGeneric(100, new ResourceKey(0, 0, 0));
                    this.mDesignModeSwap.Dispose();
                    // Nulled after disposal so that Dispose, which checks for null, does not
                    // dispose it a second time.
                    this.mDesignModeSwap = null;
                    base.mUndoRedoIndex = 0;
                }
            }

            public override void GridItemSelected(ItemGrid sender, ItemGridCellClickEvent itemClicked)
            {
                // The base handler runs first. The cell's tag then decides where the preset string
                // comes from.
                base.GridItemSelected(sender, itemClicked);
                // Cells without a tag change nothing here and leave mUndoOnDelete as it was.
                if (itemClicked.mTag != null)
                {
                    // BBTagObject tags come from the saved-preset items built in
                    // PopulatePresetsGrid. Their stored key is used to look up the preset text.
                    if (itemClicked.mTag is BBTagObject)
                    {
                        BBTagObject tagObject = (BBTagObject)itemClicked.mTag;
                        base.mSavedPresetId = tagObject.mPresetId;
                        string preset = this.mBuyModel.GetPresetString(tagObject.mKey);
                        // A missing or empty stored string falls back to the design preset fetched
                        // with id uint.MaxValue - 1, the same lookup PopulatePresetsGrid uses for
                        // its default item.
                        if ((preset == null) || (preset == string.Empty))
                        {
                            preset = Sims3.SimIFace.ObjectDesigner.GetDesignPreset(uint.MaxValue - 1);
                        }
                        object entry = Sims3.SimIFace.CAS.SimBuilder.GetPresetEntryFromPresetString(preset);
                        if (entry is KeyValuePair<string, Dictionary<string, Complate>>)
                        {
                            base.mController.mCurrentPreset = (KeyValuePair<string, Dictionary<string, Complate>>)entry;
                            this.CommitPreset(base.mController.mCurrentPreset, true, false);
                            // The skewer thumbnail refresh runs as a separate simulator task after
                            // the commit.
                            Simulator.AddObject(new OneShotFunctionTask(new Function(this.mController.UpdateMaterialSkewerThumbnailsTask)));
                        }
                    }
                    else if (itemClicked.mTag is string)
                    {
                        // String tags carry the preset text itself, as the default item added by
                        // PopulatePresetsGrid does.
                        object entry = Sims3.SimIFace.CAS.SimBuilder.GetPresetEntryFromPresetString(itemClicked.mTag as string);
                        if (entry is KeyValuePair<string, Dictionary<string, Complate>>)
                        {
                            base.mController.mCurrentPreset = (KeyValuePair<string, Dictionary<string, Complate>>)entry;
                            this.CommitPreset(base.mController.mCurrentPreset, true, false);
                            Simulator.AddObject(new OneShotFunctionTask(new Function(this.mController.UpdateMaterialSkewerThumbnailsTask)));
                        }
                    }
                    // Any tagged click, even one whose string does not parse, arms TrashPreset to
                    // undo rather than only rebuild the grid.
                    this.mUndoOnDelete = true;
                }
            }

            /// <summary>
            /// Rebuilds the grid from scratch: an optional default item, then one item per saved
            /// preset id, each marked current when it matches. A temporary item is added when
            /// nothing matches.
            /// </summary>
            public override void PopulatePresetsGrid()
            {
                ItemGrid grid = base.mController.mPresetGrid;
                grid.Clear();
                grid.SelectedItem = -1;
                // The current preset is formatted back to a string so that every candidate can be
                // compared with DesignPresetCompare in the same form.
                string m_CurrentPresetString = SimBuilder.GetPresetStringFromPresetEntry(base.mController.mCurrentPreset);
                bool foundCurrent = false;
                bool isCurrent = false;
                ResourceKey item = ResourceKey.CreateUILayoutKey("GenericCasItem", 0);
                // The default item's string is parsed and re-formatted before comparing, so it is
                // in the same normalized form as the current string.
                if (Sims3.SimIFace.ObjectDesigner.DefaultPresetId == uint.MaxValue)
                {
                    ThumbnailKey defaultPresetThumbnailKey;
                    defaultPresetThumbnailKey = this.mBuyModel.GetObjectProductThumbnailKey(this.mObject, ThumbnailSize.Large);
                    // Without a valid thumbnail description key the default item is skipped, and
                    // foundCurrent stays false.
                    if (defaultPresetThumbnailKey.mDescKey != ResourceKey.kInvalidResourceKey)
                    {
                        ResourceKeyContentCategory category = UIUtils.GetCustomContentType(defaultPresetThumbnailKey.mDescKey);
                        string defaultPresetString = Sims3.SimIFace.ObjectDesigner.GetDesignPreset(uint.MaxValue - 1);
                        object defaultEntry = Sims3.SimIFace.CAS.SimBuilder.GetPresetEntryFromPresetString(defaultPresetString);
                        defaultPresetString = SimBuilder.GetPresetStringFromPresetEntry((KeyValuePair<string, Dictionary<string, Complate>>)defaultEntry);
                        foundCurrent = CASUtils.DesignPresetCompare(defaultPresetString, m_CurrentPresetString);
                        // While the filter button is selected, only categories passing
                        // IsCustomFiltered are shown. A hidden match still counts toward
                        // foundCurrent.
                        if (!base.mController.mPresetFilterButton.Selected || UIUtils.IsCustomFiltered(category))
                        {
                            this.AddPresetsGridItem(grid, item, defaultPresetString, UIManager.GetThumbnailImage(defaultPresetThumbnailKey), category, foundCurrent, true);
                        }
                    }
                }
                uint numPresets = Sims3.SimIFace.ObjectDesigner.NumDesignPresets;
                uint[] idList = this.mBuyModel.GetObjectPresetIdList(this.mObject);
                for (uint i = 0; i < idList.Length; i++)
                {
                    // Fetched fresh on each pass, because its group id is rewritten below for this
                    // preset.
                    ThumbnailKey thumbnailKey = this.mBuyModel.GetObjectProductThumbnailKey(this.mObject, ThumbnailSize.Large);
                    if (thumbnailKey.mDescKey != ResourceKey.kInvalidResourceKey)
                    {
                        uint id = idList[i];
                        // Keeps the top 8 bits of the group id and puts the preset id in the low
                        // 24. For example, group 0x12000000 with id 0x345 gives 0x12000345. Id
                        // bits above 24 are dropped.
                        thumbnailKey.mDescKey.GroupId = (thumbnailKey.mDescKey.GroupId & 0xff000000) | (id & 0xffffff);
                        // The category comes from the product key and loop index i. Default falls
                        // back to the product's own category.
                        ResourceKeyContentCategory index = UIUtils.GetCustomContentTypeFromKeyAndPresetIndex(this.mBuyModel.GetObjectProductKey(this.mObject), i);
                        if (index == ResourceKeyContentCategory.Default)
                        {
                            index = UIUtils.GetCustomContentType(this.mBuyModel.GetObjectProductKey(this.mObject));
                        }
                        string presetDefinition = this.mBuyModel.GetPresetString(thumbnailKey.mDescKey);
                        // Null and empty strings are skipped; a string that does not parse to an
                        // entry yields an empty entry below.
                        if ((presetDefinition != null) && (presetDefinition != string.Empty))
                        {
                            object parsedEntry = Sims3.SimIFace.CAS.SimBuilder.GetPresetEntryFromPresetString(presetDefinition);
                            KeyValuePair<string, Dictionary<string, Complate>> presetEntry = (parsedEntry is KeyValuePair<string, Dictionary<string, Complate>>) ? (KeyValuePair<string, Dictionary<string, Complate>>)parsedEntry : new KeyValuePair<string, Dictionary<string, Complate>>();
                            // Entries with no complates are skipped. Kept entries are re-formatted
                            // from the parsed pair before comparing.
                            if ((presetEntry.Value != null) && (presetEntry.Value.Count > 0))
                            {
                                presetDefinition = SimBuilder.GetPresetStringFromPresetEntry(presetEntry);
                                isCurrent = CASUtils.DesignPresetCompare(presetDefinition, m_CurrentPresetString);
                                if (isCurrent)
                                {
                                    foundCurrent = true;
                                    // A match records its id as mSavedPresetId. If several presets
                                    // match, the last one wins.
                                    base.mSavedPresetId = id;
                                }
                                if (!base.mController.mPresetFilterButton.Selected || UIUtils.IsCustomFiltered(index))
                                {
                                    // Saved items carry a BBTagObject holding the rewritten key
                                    // and id, which GridItemSelected and TrashPreset read back.
                                    this.AddPresetsGridItem(grid, item, new BBTagObject(thumbnailKey.mDescKey, id), UIManager.GetThumbnailImage(thumbnailKey), index, isCurrent, false);
                                }
                            }
                        }
                    }
                }
                if (!foundCurrent)
                {
                    // The base adds a temporary item to represent the current preset, which no
                    // listed item matches.
                    base.AddTemporaryItem();
                }
                grid.ShowSelectedItem(true);
                // If nothing is selected after the rebuild, the save, trash and share buttons are
                // all disabled.
                if (grid.SelectedItem == -1)
                {
                    base.mController.mPresetSaveButton.Enabled = false;
                    base.mController.mPresetTrashButton.Enabled = false;
                    base.mController.mPresetShareButton.Enabled = false;
                }
            }

            public override void TrashPreset()
            {
                Sims3.SimIFace.Audio.StartSound("ui_style_delete");
                object tag = base.mController.mPresetGrid.SelectedTag;
                // Only BBTagObject selections can be deleted. Other selections just play the
                // delete sound.
                if (tag is BBTagObject)
                {
                    uint mPresetId = ((BBTagObject)tag).mPresetId;
                    ResourceKeyContentCategory customContentType = UIUtils.GetCustomContentType(this.mBuyModel.GetObjectProductKey(this.mObject), mPresetId);
                    // Presets in the Default category are not removed from the designer, but the
                    // undo or grid refresh below still runs.
                    if (customContentType != ResourceKeyContentCategory.Default)
                    {
                        Sims3.SimIFace.ObjectDesigner.RemoveDesignPresetById(mPresetId);
                        // Ids 0 and uint.MaxValue skip thumbnail invalidation. Other ids rebuild
                        // the same per-preset key used in PopulatePresetsGrid (high 8 group bits
                        // kept, low 24 from the id) and invalidate its cached thumbnail.
                        if ((mPresetId != uint.MaxValue) && (mPresetId != 0))
                        {
                            ThumbnailKey thumbnailKey = this.mBuyModel.GetObjectProductThumbnailKey(this.mObject, ThumbnailSize.Large);
                            if (thumbnailKey.mDescKey != ResourceKey.kInvalidResourceKey)
                            {
                                thumbnailKey.mDescKey.GroupId = (thumbnailKey.mDescKey.GroupId & 0xff000000) | (mPresetId & 0xffffff);
                                Sims3.SimIFace.ThumbnailManager.InvalidateThumbnail(thumbnailKey);
                            }
                        }
                    }
                    // After a tagged grid click, the delete also undoes that selection and
                    // refreshes the skewer thumbnails. Otherwise only the grid is rebuilt.
                    if (this.mUndoOnDelete)
                    {
                        this.Undo();
                        Simulator.AddObject(new OneShotFunctionTask(new Function(base.mController.UpdateMaterialSkewerThumbnailsTask)));
                    }
                    else
                    {
                        this.PopulatePresetsGrid();
                    }
                }
            }

            /// <summary>
            /// Releases the design swap if one exists. When called directly rather than from a
            /// finalizer, it also suppresses finalization so the cleanup runs once.
            /// </summary>
            protected override void Dispose(bool fromDtor)
            {
                if (this.mDesignModeSwap != null)
                {
                    this.mDesignModeSwap.Dispose();
                    this.mDesignModeSwap = null;
                }
                if (!fromDtor)
                {
                    GC.SuppressFinalize(this);
                }
            }

            // Nested Types
            private struct BBTagObject
            {
                /// <summary>
                /// Per-preset thumbnail description key whose group id holds the preset id in its
                /// low 24 bits. It is used to fetch the preset string.
                /// </summary>
                public ResourceKey mKey;
                public uint mPresetId;

                public BBTagObject(ResourceKey key, uint id)
                {
                    this.mKey = key;
                    this.mPresetId = id;
                }
            }
        }

    }
}
