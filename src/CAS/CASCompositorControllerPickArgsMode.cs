/*
 * Edits the design of a picked scene part, such as a wall, floor, fence or stairs, at a picked
 * world position. Each instance seeds its undo/redo queue with the preset read at that position.
 * CommitPreset trims redo entries, moves the index and queues FinalizePresetTask on the simulator.
 * That task applies the preset, builds materials through a DesignModeSwap it creates once and
 * keeps, applies them to the object, and waits on the designer before clearing Processing. Saving
 * runs as a simulator task chosen by pick type.
 */
namespace Sims3.UI.CAS
{
    using Sims3.Metadata;
    using Sims3.SimIFace;
    using Sims3.SimIFace.CAS;
    using Sims3.SimIFace.CustomContent;
    using System;
    using System.Collections.Generic;
    using System.Xml;

    public partial class CASCompositorController : Window
    {
        private partial class PickArgsCompositorObject : CompositorObject
        {
            // Fields
            private const int kInvalidFloorLevel = -100;
            /// <summary>
            /// Set by a commit without finalize. RequestFinalize then commits the current preset
            /// again with finalize true.
            /// </summary>
            private bool mDirty;
            private bool mDirtyDesigner;
            private IBuyModel mBuyModel;
            private ResourceKey mHoverPatternKey;
            private ResourceKey mHoverPresetKey;
            /// <summary>
            /// World position used to read the design preset and to point the design swap at its
            /// source object.
            /// </summary>
            private Vector3 mPickPos;
            private bool mProcessing;
            /// <summary>
            /// Static tables shared by every instance. Each maps a localized category name to its
            /// type string and is filled once from the FloorWallCategories XML in
            /// SavePatternPreset.
            /// </summary>
            private static Dictionary<string, object> mFloorCategories;
            private static Dictionary<string, object> mWallCategories;

            /// <summary>
            /// Subsort applied to the design swap and saved with presets. It is 0 for model presets
            /// and chosen in a dialog for floor and wall presets.
            /// </summary>
            private uint mCurrentSubsort;
            private bool mUndoOnDelete;
            /// <summary>
            /// When set, the next finalize step performs an undo. FinalizePresetTask calls
            /// UndoCallback, or RequestFinalize queues it when nothing is dirty. It is cleared
            /// before each use so the undo runs once.
            /// </summary>
            private bool mUndoOnFinalize;
            /// <summary>
            /// Passed to the design swap only when the swap is created, so later changes have no
            /// effect on an existing swap.
            /// </summary>
            private bool mFlood;

            private ScenePickObjectType mPickType;
            /// <summary>
            /// Derived from the pick type. kNoDesignMode and kRotate skip pointing the swap at a
            /// source object.
            /// </summary>
            private eDesignModeType mCurrentDesignModeType;
            /// <summary>
            /// Created on first use by FinalizePresetTask and reused by later finalizations.
            /// </summary>
            private DesignModeSwap mDesignModeSwap;

            /// <summary>
            /// Slot 0 of the undo queue holds the preset found at pickPos before any edit. Patterns
            /// reads mCurrentDesignModeType and mPickPos, so both must be assigned before the queue
            /// is seeded.
            /// </summary>
            public PickArgsCompositorObject(Vector3 pickPos, ResourceKey hoverPatternKey, ResourceKey hoverPresetKey, ScenePickObjectType pickType)
            {
                this.mBuyModel = Responder.Instance.BuyModel;
                this.mPickPos = pickPos;
                this.mHoverPatternKey = hoverPatternKey;
                this.mHoverPresetKey = hoverPresetKey;
                this.mPickType = pickType;
                this.mCurrentDesignModeType = CompositorUtil.DesignModeTypeFromPickType(this.mPickType);
                base.mUndoRedoQueue.Add(SimBuilder.GetPresetStringFromPresetEntry(this.Patterns));
                this.mUndoOnDelete = false;
            }

            /// <summary>
            /// Same as the other constructor, except the position and pick type come from the pick
            /// args and the hover keys come from the controller.
            /// </summary>
            public PickArgsCompositorObject(ScenePickArgs inArgs)
            {
                this.mBuyModel = Responder.Instance.BuyModel;
                this.mPickPos = inArgs.mWorldPos;
                this.mHoverPatternKey = base.mController.mHoverPatternKey;
                this.mHoverPresetKey = base.mController.mHoverPresetKey;
                this.mPickType = inArgs.mObjectType;
                this.mCurrentDesignModeType = CompositorUtil.DesignModeTypeFromPickType(this.mPickType);
                base.mUndoRedoQueue.Add(SimBuilder.GetPresetStringFromPresetEntry(this.Patterns));
                this.mUndoOnDelete = false;
            }

            // Methods
            public override void CommitPreset(KeyValuePair<string, Dictionary<string, Complate>> preset, bool finalize)
            {
                // Public commits always add a temporary grid item when the grid has none.
                this.CommitPreset(preset, finalize, true);
            }

            /// <summary>
            /// Each commit clears the controller's future queue and drops redo history past the
            /// index. For example, a queue of 5 at index 1 loses slots 2 to 4, leaving count 2.
            /// </summary>
            private void CommitPreset(KeyValuePair<string, Dictionary<string, Complate>> preset, bool finalize, bool addTemp)
            {
                this.mDirtyDesigner = true;
                this.mUndoOnDelete = false;
                this.Processing = true;
                int count = base.mUndoRedoQueue.Count;
                this.mController.ClearFutureQueue();
                if (base.mUndoRedoIndex < (count - 1))
                {
                    base.mUndoRedoQueue.RemoveRange(base.mUndoRedoIndex + 1, count - (base.mUndoRedoIndex + 1));
                    count = base.mUndoRedoQueue.Count;
                }
                if (finalize)
                {
                    this.mDirty = false;
                    // The index moves only when it sits on the last entry and is below
                    // int.MaxValue. The finalized string is then appended at that new index.
                    if ((base.mUndoRedoIndex == (count - 1)) && (base.mUndoRedoIndex != 0x7fffffff))
                    {
                        base.mUndoRedoIndex++;
                    }
                    base.mUndoRedoQueue.Add(SimBuilder.GetPresetStringFromPresetEntry(preset));
                    Simulator.AddObject(new OneShotFunctionWithParams(new FunctionWithParam(this.FinalizePresetTask), preset));
                }
                else
                {
                    // A preview moves the index the same way but appends nothing. For example,
                    // count 2 at index 1 goes to index 2. The later finalizing commit sees index 2
                    // and count 2, skips both the trim and the bump, and appends into slot 2, so
                    // the index and the entry line up.
                    this.mDirty = true;
                    if ((base.mUndoRedoIndex == (count - 1)) && (base.mUndoRedoIndex != 0x7fffffff))
                    {
                        base.mUndoRedoIndex++;
                    }
                    Simulator.AddObject(new OneShotFunctionWithParams(new FunctionWithParam(this.FinalizePresetTask), preset));
                }
                // The temporary grid item is added only if the grid lacks one, so repeated
                // previews do not stack items.
                if (addTemp && !base.mController.mPresetGrid.HasTempItem)
                {
                    base.AddTemporaryItem();
                    base.mController.mPresetGrid.ShowSelectedItem(false);
                }
            }

            private void FinalizePresetTask(object argument)
            {
                // This runs as a one-shot simulator task, and the controller instance can be gone
                // by the time it runs.
                if (CASCompositorController.Instance == null)
                {
                    return;
                }
                if (argument is KeyValuePair<string, Dictionary<string, Complate>>)
                {
                    KeyValuePair<string, Dictionary<string, Complate>> preset = (KeyValuePair<string, Dictionary<string, Complate>>)argument;
                    CompositorUtil.ApplyPreset(preset);
                    // Copies the complates into a SortedList ordered by key. Because the source is
                    // a dictionary, no duplicate key can reach Add.
                    SortedList<string, Complate> modelGroups = new SortedList<string, Complate>();
                    foreach (KeyValuePair<string, Complate> pair in preset.Value)
                    {
                        modelGroups.Add(pair.Key, pair.Value);
                    }
                    // The swap is made once and then kept. mFlood is read only at this point.
                    if (this.mDesignModeSwap == null)
                    {
                        this.mDesignModeSwap = new DesignModeSwap();
                        this.mDesignModeSwap.SetFlood(this.mFlood);
                    }
                    Complate modelGroup = null;
                    // A preset whose key has no matching complate stops here, clearing Processing
                    // first.
                    if (!modelGroups.TryGetValue(preset.Key, out modelGroup))
                    {
                        this.Processing = false;
                        this.mController.UpdateUndoRedo();
                        return;
                    }
                    // Collects bool variables whose lowercased name starts with "stencil " and
                    // ends with " enabled". For example, "Stencil A Enabled" with value "True" is
                    // stored as true under its original name.
                    SortedList<string, bool> stencils = new SortedList<string, bool>();
                    foreach (Complate.Variable variable in modelGroup.Variables)
                    {
                        if (variable.Type == Complate.Variable.Types.Bool)
                        {
                            string name = variable.Name.ToLower();
                            if (name.StartsWith("stencil ") && name.EndsWith(" enabled"))
                            {
                                stencils.Add(variable.Name, bool.Parse(variable.Value));
                            }
                        }
                    }
                    // Only real design modes point the swap at the build/buy source at mPickPos.
                    // Old compositors are cleared only when that succeeds.
                    if (((this.mCurrentDesignModeType != eDesignModeType.kNoDesignMode) && (this.mCurrentDesignModeType != eDesignModeType.kRotate)) && this.mDesignModeSwap.SetSourceBuildBuy(this.mCurrentDesignModeType, this.mPickPos))
                    {
                        this.mDesignModeSwap.ClearOldCompositors();
                    }
                    string presetString = SimBuilder.GetPresetStringFromPresetEntry(preset);
                    // When setup succeeds, the task yields each simulator tick until the material
                    // is built.
                    if (Complate.SetupDesignSwap(this.mDesignModeSwap, modelGroups, presetString, true, stencils))
                    {
                        while (!this.mDesignModeSwap.IsMaterialBuilt)
                        {
                            Simulator.Sleep(0);
                        }
                    }
                    // The subsort is set and the swap applied even when setup returned false.
                    this.mDesignModeSwap.SetSubsort(this.mCurrentSubsort);
                    this.mDesignModeSwap.ApplyToObject();
                    // Sound materials are pushed per facet in dictionary order, numbering facets
                    // 0, 1, 2 and so on, against a default ObjectGuid.
                    uint curFacet = 0;
                    foreach (KeyValuePair<string, Complate> entry in preset.Value)
                    {
                        World.OnObjectSoundMaterialUpdated(new ObjectGuid(), curFacet, entry.Value.SoundMaterial);
                        curFacet++;
                    }

                    // For a non-empty key present in the dictionary, that complate is written into
                    // a "<preset />" document and its references are converted to resource keys.
                    if ((preset.Key != string.Empty) && preset.Value.ContainsKey(preset.Key))
                    {
                        Complate complate = preset.Value[preset.Key];
                        XmlDocument document = new XmlDocument();
                        document.LoadXml("<preset />");
                        complate.AddToPreset(document, preset.Value);
                        Complate.ConvertPresetToResourceKeys(document, null);
                        string text = document.OuterXml;
                    }
                    // The designer's current object is captured before waiting for the designer to
                    // finish, then destroyed if valid.
                    ObjectGuid currentObject = Sims3.SimIFace.ObjectDesigner.CurrentObject;
                    while (Sims3.SimIFace.ObjectDesigner.IsProcessing)
                    {
                        Simulator.Sleep(0);
                    }
                    if (currentObject.IsValid)
                    {
                        Simulator.DestroyObject(currentObject);
                    }
                    // Checked again because the waits above yield to the simulator, and the
                    // controller may have closed in the meantime.
                    if (CASCompositorController.Instance == null)
                    {
                        return;
                    }
                    // A pending undo runs here, before Processing clears, so the controller sees
                    // the undone state when UpdateUndoRedo runs.
                    if (this.mUndoOnFinalize)
                    {
                        this.mUndoOnFinalize = false;
                        this.UndoCallback();
                    }
                    this.Processing = false;
                    this.mController.UpdateUndoRedo();
                }
            }

            /// <summary>
            /// Applies a preset with no material build, swap or queue change, then clears
            /// Processing.
            /// </summary>
            private void ApplyPresetTask(object argument)
            {
                if (CASCompositorController.Instance == null)
                {
                    return;
                }
                if (argument is KeyValuePair<string, Dictionary<string, Complate>>)
                {
                    CompositorUtil.ApplyPreset((KeyValuePair<string, Dictionary<string, Complate>>)argument);
                    this.Processing = false;
                }
            }

            /// <summary>
            /// Turns a dirty preview into a finalized queue entry. Otherwise it runs a pending undo
            /// as its own task when the base reports something to undo. A pending undo with nothing
            /// to undo is simply dropped.
            /// </summary>
            public override void RequestFinalize()
            {
                if (this.mDirty)
                {
                    this.CommitPreset(base.mController.mCurrentPreset, true);
                }
                else if (this.mUndoOnFinalize)
                {
                    this.mUndoOnFinalize = false;
                    if (base.Undoable)
                    {
                        this.Processing = true;
                        Simulator.AddObject(new OneShotFunctionTask(new Function(this.UndoCallback)));
                    }
                }
            }

            public override void SavePreset()
            {
                // Pattern surfaces save through the subsort dialog, and model-like parts save with
                // subsort 0. Water, terrain, roads, pool walls, sims and any unlisted type save
                // nothing.
                switch (this.mPickType)
                {
                    case ScenePickObjectType.Wall:
                    case ScenePickObjectType.Floor:
                    case ScenePickObjectType.Ceiling:
                    case ScenePickObjectType.HalfWallBottom:
                        Simulator.AddObject(new OneShotFunctionTask(new Function(this.SavePatternPreset)));
                        break;

                    case ScenePickObjectType.PoolWall:
                    case ScenePickObjectType.Terrain:
                    case ScenePickObjectType.RoadStreet:
                    case ScenePickObjectType.RoadSidewalk:
                    case ScenePickObjectType.Sim:
                    case ScenePickObjectType.WaterPond:
                    case ScenePickObjectType.WaterSea:
                    case ScenePickObjectType.WaterPool:
                    case ScenePickObjectType.WaterFountain:
                        break;

                    case ScenePickObjectType.HalfWallTop:
                    case ScenePickObjectType.Fence:
                    case ScenePickObjectType.ModularStairs:
                    case ScenePickObjectType.ModularRailings:
                    case ScenePickObjectType.FloorEdge:
                    case ScenePickObjectType.StiltedFoundation:
                        Simulator.AddObject(new OneShotFunctionTask(new Function(this.SaveModelPreset)));
                        break;
                }
            }

            private void SaveModelPreset()
            {
                if (CASCompositorController.Instance == null)
                {
                    return;
                }
                // Subsort is reset to 0 before finalizing, so a dirty preview commits with it
                // before the preset string is read.
                this.mCurrentSubsort = 0;
                this.RequestFinalize();
                string preset = CompositorUtil.GetPresetString(base.mController.mCurrentPreset);
                // An empty preset string saves nothing and shows no progress dialog.
                if (preset != string.Empty)
                {
                    ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Options:Saving", new object[0]));
                    uint index = Sims3.SimIFace.ObjectDesigner.AddDesignPreset(preset);
                    uint designPresetIdFromIndex = Sims3.SimIFace.ObjectDesigner.GetDesignPresetIdFromIndex(index);
                    Sims3.SimIFace.Audio.StartSound("ui_style_save");
                    // Waits for the designer to finish before rebuilding the grid. The instance
                    // check after the wait covers the window closing meanwhile.
                    while (Sims3.SimIFace.ObjectDesigner.IsProcessing)
                    {
                        Simulator.Sleep(0);
                    }
                    if (CASCompositorController.Instance == null)
                    {
                        return;
                    }
                    this.PopulatePresetsGrid();
                    ProgressDialog.Close();
                }
            }

            private void SavePatternPreset()
            {
                if (CASCompositorController.Instance == null)
                {
                    return;
                }
                ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
                // Both tables are built on first use. If the XML fails to load, they stay empty
                // and the method returns. Later calls find non-null tables and use them empty.
                if ((mFloorCategories == null) || (mWallCategories == null))
                {
                    mFloorCategories = new Dictionary<string, object>();
                    mWallCategories = new Dictionary<string, object>();
                    XmlDocument document = Simulator.LoadXML("FloorWallCategories");
                    if (document == null)
                    {
                        return;
                    }
                    // Only the first FloorWallCategories element is read. Each category maps its
                    // localized name to its type attribute.
                    XmlElement element = document.GetElementsByTagName("FloorWallCategories")[0] as XmlElement;
                    foreach (XmlElement floorElement in element.GetElementsByTagName("FloorCategory"))
                    {
                        string floorType = floorElement.Attributes.GetNamedItem("type").Value;
                        string floorName = floorElement.Attributes.GetNamedItem("localizedName").Value;
                        mFloorCategories.Add(localizationModel.LocalizeString(floorName, new object[0]), floorType);
                    }
                    foreach (XmlElement wallElement in element.GetElementsByTagName("WallCategory"))
                    {
                        string wallType = wallElement.Attributes.GetNamedItem("type").Value;
                        string wallName = wallElement.Attributes.GetNamedItem("localizedName").Value;
                        mWallCategories.Add(localizationModel.LocalizeString(wallName, new object[0]), wallType);
                    }
                }
                // Walls and lower half walls get wall categories. Floors and ceilings get floor
                // categories.
                Dictionary<string, object> comboList = ((this.mPickType == ScenePickObjectType.Wall) || (this.mPickType == ScenePickObjectType.HalfWallBottom)) ? mWallCategories : mFloorCategories;
                // The current subsort, as text, is the dialog's initial choice. A null result
                // saves nothing.
                string selectedValue = ComboSelectionDialog.Show(localizationModel.LocalizeString("Ui/Caption/CreateAStyle/FloorWall:SelectionType", new object[0]), comboList, this.mCurrentSubsort.ToString()) as string;
                if (selectedValue != null)
                {
                    // The chosen value is a type string from the XML and must parse as an unsigned
                    // integer.
                    uint subsort = uint.Parse(selectedValue);
                    this.mCurrentSubsort = subsort;
                    // Subsort is set before finalizing, so a finalize task queued here applies it
                    // to the swap.
                    this.RequestFinalize();
                    string preset = CompositorUtil.GetPresetString(base.mController.mCurrentPreset);
                    if (preset != string.Empty)
                    {
                        ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Options:Saving", new object[0]));
                        uint index = Sims3.SimIFace.ObjectDesigner.AddDesignPreset(preset, subsort);
                        // Unlike model saves, the new preset id is kept as mSavedPresetId for
                        // later sharing.
                        base.mSavedPresetId = Sims3.SimIFace.ObjectDesigner.GetDesignPresetIdFromIndex(index);
                        Sims3.SimIFace.Audio.StartSound("ui_style_save");
                        while (Sims3.SimIFace.ObjectDesigner.IsProcessing)
                        {
                            Simulator.Sleep(0);
                        }
                        // An existing swap gets the chosen subsort immediately.
                        if (this.mDesignModeSwap != null)
                        {
                            this.mDesignModeSwap.SetSubsort(this.mCurrentSubsort);
                        }
                        if (CASCompositorController.Instance == null)
                        {
                            return;
                        }
                        this.PopulatePresetsGrid();
                        ProgressDialog.Close();
                        // The notification text depends on whether the surface is a wall type.
                        if (this.mPickType == ScenePickObjectType.Wall || this.mPickType == ScenePickObjectType.HalfWallBottom)
                        {
                            StyledNotification.Show(new StyledNotification.Format(Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CreateAStyle:WallPresetSaved", new object[0]), StyledNotification.NotificationStyle.kSystemMessage));
                        }
                        else
                        {
                            StyledNotification.Show(new StyledNotification.Format(Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CreateAStyle:FloorPresetSaved", new object[0]), StyledNotification.NotificationStyle.kSystemMessage));
                        }
                    }
                }
            }

            public override void ShareDialogTask()
            {
                if (CASCompositorController.Instance == null)
                {
                    return;
                }
                string preset = SimBuilder.GetPresetStringFromPresetEntry(base.mController.mCurrentPreset);
                // A null response does nothing. Otherwise the first two returned strings go to
                // ShareDesignPreset, along with the current subsort and the last saved id.
                List<string> list = CASController.ShareDialogResponse("Clothing Design");
                if (list != null)
                {
                    ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Sharing", new object[0]));
                    // On failure the progress dialog is closed and an export error message is
                    // shown.
                    if (!Sims3.SimIFace.ObjectDesigner.ShareDesignPreset(list[0], preset, list[1], this.mCurrentSubsort, base.mSavedPresetId))
                    {
                        ProgressDialog.Close();
                        string text = Responder.Instance.LocalizationModel.LocalizeString("UI/Feedback/CAS:ExportFailedMsg", new object[0]);
                        SimpleMessageDialog.Show("", text, ModalDialog.PauseMode.PauseTask, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");
                    }
                }
            }

            // Properties
            public override KeyValuePair<string, Dictionary<string, Complate>> Patterns
            {
                get
                {
                    // Read from the designer on every access, using the current design mode and
                    // pick position.
                    string objectPresetWithCurrentFacet = Sims3.SimIFace.ObjectDesigner.GetBuildBuyDesignPreset(this.mCurrentDesignModeType, this.mPickPos);
                    return CompositorUtil.GetPresetEntry(objectPresetWithCurrentFacet, 0, false);
                }
            }

            public override bool Flood
            {
                // Write-only. The value takes effect only when FinalizePresetTask next creates a
                // design swap.
                set
                {
                    this.mFlood = value;
                }
            }
        }
    }
}
