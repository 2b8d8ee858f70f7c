/*
 * Runs the eyes panel of create-a-sim: static Load builds the layout and publishes the panel
 * through gSingleton, and Init wires its controls, fills the facial slider grids and makes sure
 * the worn eyeball part is the eye color part before listing its color presets. Grid clicks commit
 * a preset string to mEyeballPart. The color picker runs on a simulator task and reports through
 * OnColorChanged, OnDialogClosed and OnColorSaved, which render the new Pattern A color and commit
 * it. mCurrentColorPreset is shared state that grid clicks, preset notifications and the picker
 * read and replace. SetState swaps the undo and redo handlers when entering Eyes; otherwise it
 * either unloads at once or hides the panel so that OnFadeFinished queues Unload once the fade
 * ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Metadata;
using Sims3.SimIFace.CustomContent;
namespace Sims3.UI.CAS
{
    /// <summary>
    /// Only one instance is reachable at a time, through gSingleton, which Load sets and Unload
    /// clears.
    /// </summary>
    public class CASEyes : CASFacialBlendPanel, ICASUINode
    {
        /// <summary>
        /// Subscribers are combined into mShutdownCB, which SetState invokes with the new state
        /// whenever it switches away from the Eyes state.
        /// </summary>
        public event UINodeShutdownCallback UINodeShutdown
        {
            add
            {
                this.mShutdownCB = (UINodeShutdownCallback)Delegate.Combine(this.mShutdownCB, value);
            }
            remove
            {
                this.mShutdownCB = (UINodeShutdownCallback)Delegate.Remove(this.mShutdownCB, value);
            }
        }
        /// <summary>
        /// Loads the layout into the CAS category and takes exported window 1 as the panel; if that
        /// window is not a CASEyes, gSingleton ends up null.
        /// </summary>
        internal static void Load()
        {
            ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("CASEyes", 0u);
            CASEyes.sEyesLayout = UIManager.LoadLayoutAndAddToWindow(resourceKey, UICategory.CAS);
            CASEyes.gSingleton = (CASEyes.sEyesLayout.GetWindowByExportID(1u) as CASEyes);
        }
        /// <summary>
        /// Clears the singleton and then shuts down and disposes the layout. A second call finds
        /// both fields null and does nothing. It is called directly from SetState or queued from
        /// OnFadeFinished.
        /// </summary>
        private static void Unload()
        {
            if (CASEyes.gSingleton != null)
            {
                CASEyes.gSingleton = null;
            }
            if (CASEyes.sEyesLayout != null)
            {
                CASEyes.sEyesLayout.Shutdown();
                CASEyes.sEyesLayout.Dispose();
                CASEyes.sEyesLayout = null;
            }
        }
        /// <summary>
        /// mInvalidCASPart is a default value whose Key is the sentinel that the save handlers
        /// compare mEyeballPart against. Only index 0 of kMaterialVariableNames is read anywhere in
        /// this class.
        /// </summary>
        public CASEyes(uint winHandle) : base(winHandle)
        {
            this.mInvalidCASPart = default(CASPart);
            this.kMaterialVariableNames = new string[]
            {
                "Pattern A",
                "Pattern B",
                "Pattern C",
                "Pattern D"
            };
        }
        public override void Init()
        {
            // Keeps the first FadeEffect found and its duration, because Activate may set Duration
            // to zero for a fast transition and OnFadeFinished restores it. With no FadeEffect,
            // mFadeEffect stays null and SetState unloads instead of fading.
            foreach (object effect in base.EffectList)
            {
                this.mFadeEffect = (effect as FadeEffect);
                if (this.mFadeEffect != null)
                {
                    this.mFadeTime = this.mFadeEffect.Duration;
                    break;
                }
            }
            base.FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(this.OnFadeFinished);
            // This placeholder keeps mCurrentColorPreset non-null until the worn eyeball preset
            // replaces it further down.
            this.mCurrentColorPreset = new CASPartPreset();
            base.Init();
            this.mTrashButton = (this.GetChildByID(98285832u, true) as Button);
            this.mTrashButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnTrashColorButtonClick);
            this.mMaterialsButton = (this.GetChildByID(98285845u, true) as Button);
            this.mMaterialsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonMaterialsClick);

            // Each filter button shows its grid and caption only if the layout marks it selected.
            // After that, OnFilterButtonClick keeps exactly one grid visible.
            Button button = this.GetChildByID(98285857u, true) as Button;
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterButtonClick);
            this.mEyeLidGrid = (this.GetChildByID(98285873u, true) as ItemGrid);
            this.mEyeLidGrid.Visible = button.Selected;
            this.mEyeLidText = (this.GetChildByID(98285874u, true) as Text);
            this.mEyeLidText.Visible = this.mEyeLidGrid.Visible;
            button = (this.GetChildByID(98285859u, true) as Button);
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterButtonClick);
            this.mBrowGrid = (this.GetChildByID(98285905u, true) as ItemGrid);
            this.mBrowGrid.Visible = button.Selected;
            this.mBrowText = (this.GetChildByID(98285906u, true) as Text);
            this.mBrowText.Visible = this.mBrowGrid.Visible;
            button = (this.GetChildByID(98285861u, true) as Button);
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterButtonClick);
            this.mEyeShapeGrid = (this.GetChildByID(98285921u, true) as ItemGrid);
            this.mEyeShapeGrid.Visible = button.Selected;
            this.mEyeShapeText = (this.GetChildByID(98285922u, true) as Text);
            this.mEyeShapeText.Visible = this.mEyeShapeGrid.Visible;
            button = (this.GetChildByID(98285863u, true) as Button);
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterButtonClick);
            this.mMiscGrid = (this.GetChildByID(98285937u, true) as ItemGrid);
            this.mMiscGrid.Visible = button.Selected;
            this.mMiscText = (this.GetChildByID(98285938u, true) as Text);
            this.mMiscText.Visible = this.mMiscGrid.Visible;
            // The BasicsTab and AdvancedTab buttons share one handler, which tells the two tabs
            // apart by sender ID.
            button = (this.GetChildByID(98285825u, true) as Button);
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonTabClick);
            this.mBasicsPanel = (this.GetChildByID(98285840u, true) as Window);
            button = (this.GetChildByID(98285826u, true) as Button);
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonTabClick);
            this.mAdvancedPanel = (this.GetChildByID(98285856u, true) as Window);
            this.mPresetsGrid = (this.GetChildByID(98285842u, true) as ItemGrid);
            this.mPresetsGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnPresetsGridSelect);
            this.mPresetsGrid.ForceCellTooltips = CASController.Singleton.DebugTooltips;
            this.mColorPresetsGrid = (this.GetChildByID(98285844u, true) as ItemGrid);
            this.mColorPresetsGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnEyeballGridItemClicked);
            // A double click applies the same preset as a single click.
            this.mColorPresetsGrid.ItemDoubleClicked += new ItemGrid.ItemGridItemClickedEventHandler(this.OnEyeballGridItemClicked);
            this.mColorPresetsGrid.ForceCellTooltips = CASController.Singleton.DebugTooltips;
            // The misc grid gets two categories, attribute sliders followed by sumo sliders, so
            // both sets appear in one grid.
            this.PopulateSliderGrid(this.mMiscGrid, FacialBlendRegions.kBlendNone, FacialBlendCategories.kAttributes);
            this.PopulateSliderGrid(this.mMiscGrid, FacialBlendRegions.kBlendNone, FacialBlendCategories.kSumo);
            this.PopulateSliderGrid(this.mEyeLidGrid, FacialBlendRegions.kBlendNone, FacialBlendCategories.kEyelid);
            this.PopulateSliderGrid(this.mBrowGrid, FacialBlendRegions.kBlendNone, FacialBlendCategories.kEyebrow);
            this.PopulateSliderGrid(this.mEyeShapeGrid, FacialBlendRegions.kBlendNone, FacialBlendCategories.kSculpt);
            ICASModel cASModel = Responder.Instance.CASModel;
            List<CASPart> wornParts = cASModel.GetWornParts(BodyTypes.Eyeball);
            // Editing the color needs the worn eyeball part to be the eye color part, matched by
            // its hashed name. If nothing is worn, or a different part is, the model initializes
            // eye color and the list is read again. Index 0 is then used without a further check.
            if (wornParts.Count == 0 || wornParts[0].Key.InstanceId != ResourceUtils.HashString64("amFaceEyeColor"))
            {
                Responder.Instance.CASModel.InitializeEyeColor();
                wornParts = cASModel.GetWornParts(BodyTypes.Eyeball);
            }
            this.mEyeballPart = wornParts[0];
            // Preset id 0 with the current design string describes what is worn now.
            // PopulateEyeColorGrid replaces it if a grid preset has the same string.
            this.mCurrentColorPreset = new CASPartPreset(this.mEyeballPart, 0u, Responder.Instance.CASModel.GetDesignPreset(this.mEyeballPart));
            // Dispose removes both of these subscriptions again.
            cASModel.OnPresetAppliedToPart += new PresetAppliedToPart(this.OnPresetAppliedToPart);
            cASModel.OnSimFaceRandomized += new SimRandomizedDelegate(this.OnSimFaceRandomized);
            this.PopulateEyeColorGrid();
            this.PopulatePresetsGrid(this.mPresetsGrid, FacialBlend.PresetFacialRegions.kpfrEyes);
            // When the panel opens, no face preset is highlighted.
            this.mPresetsGrid.SelectedItem = -1;
            CASFacialDetails.gSingleton.SetLongPanel(true);
        }
        public override void Dispose()
        {
            // A new delegate instance removes the earlier subscription because delegate equality
            // compares target and method.
            Responder.Instance.CASModel.OnSimFaceRandomized -= new SimRandomizedDelegate(this.OnSimFaceRandomized);
            Responder.Instance.CASModel.OnPresetAppliedToPart -= new PresetAppliedToPart(this.OnPresetAppliedToPart);
            base.Dispose();
        }
        private void PopulateEyeColorGrid()
        {
            this.mColorPresetsGrid.Clear();
            // Points ObjectDesigner at the eyeball part so that the preset queries and later
            // designer calls apply to it.
            ObjectDesigner.SetCASPart(this.mEyeballPart.Key);
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("EyeColorPresetGridItem", 0u);
            string designPreset = Responder.Instance.CASModel.GetDesignPreset(this.mEyeballPart);
            uint presetCount = CASUtils.PartDataNumPresets(this.mEyeballPart.Key);
            ArrayList arrayList = new ArrayList();
            for (uint presetIndex = 0u; presetIndex < presetCount; presetIndex += 1u)
            {
                CASPartPreset value = new CASPartPreset(this.mEyeballPart, CASUtils.PartDataGetPresetId(this.mEyeballPart.Key, presetIndex), CASUtils.PartDataGetPreset(this.mEyeballPart.Key, presetIndex));
                arrayList.Add(value);
            }
            // Reversing puts the last preset first. For example, with 3 presets the grid order is
            // index 2, 1, 0, and the idx values passed along are 1, 2, 3.
            arrayList.Reverse();
            // The loop runs presetCount times over arrayList, which has exactly presetCount entries. The long
            // casts only compare the int counter with the uint count.
            for (int i = 0; (long)i < (long)((ulong)presetCount); i++)
            {
                CASPartPreset preset = arrayList[i] as CASPartPreset;
                this.AddPresetGridItem(this.mColorPresetsGrid, layoutKey, preset, this.mEyeballPart, (uint)(i + 1));
                // The cell whose preset string equals the worn design string becomes the current
                // preset and the selected cell. If several cells match, the last one wins. The
                // trash button is enabled only for custom content, meaning a category other than
                // Invalid.
                if (designPreset == preset.mPresetString)
                {
                    this.mCurrentColorPreset = preset;
                    this.mColorPresetsGrid.SelectedItem = i;
                    if (UIUtils.GetCustomContentType(this.mEyeballPart.Key, preset.mPresetId) == ResourceKeyContentCategory.Invalid)
                    {
                        this.mTrashButton.Enabled = false;
                    }
                    else
                    {
                        this.mTrashButton.Enabled = true;
                    }
                }
            }
            // When nothing matched, no deletable preset is selected, so trash stays disabled.
            if (this.mColorPresetsGrid.SelectedItem == -1)
            {
                this.mTrashButton.Enabled = false;
            }
            if (Responder.Instance.CASModel.CASMode == CASMode.Full)
            {
                // A scrollbar is needed when the cells outnumber rows times columns. For example,
                // with 3 visible rows of 4, 13 presets exceed the 12 visible cells, so the basics
                // panel becomes 521 high instead of 500 and the facial details panel is told to
                // grow.
                bool needsScrollbar = (long)this.mColorPresetsGrid.Count > (long)((ulong)((long)(this.mColorPresetsGrid.VisibleRows * this.mColorPresetsGrid.VisibleColumns)));
                CASFacialDetails.gSingleton.SetLongPanelHeight(needsScrollbar);
                Rect area = this.mBasicsPanel.Area;
                area.Height = (needsScrollbar ? 521f : 500f);
                this.mBasicsPanel.Area = area;
            }
        }
        private string GetPartName(CASPart part)
        {
            // A part with the invalid key yields an empty name rather than a lookup.
            if (!(part.Key != ResourceKey.kInvalidResourceKey))
            {
                return "";
            }
            return CASUtils.PartDataGetName(part.Key);
        }
        /// <summary>
        /// Returns the first worn part of the body type, or the invalid sentinel part when none is
        /// worn.
        /// </summary>
        private CASPart GetWornPart(BodyTypes bodyType)
        {
            List<CASPart> wornParts = Responder.Instance.CASModel.GetWornParts(bodyType);
            if (wornParts.Count > 0)
            {
                return wornParts[0];
            }
            return this.mInvalidCASPart;
        }
        private void AddPresetGridItem(ItemGrid catalog, ResourceKey layoutKey, CASPartPreset preset, CASPart part, uint idx)
        {
            // Each cell loads its own copy of the item layout. Nothing is added if the layout has
            // no exported window or if the preset's content type is disabled.
            WindowBase windowByExportID = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1u);
            if (windowByExportID != null)
            {
                ResourceKeyContentCategory customContentType = UIUtils.GetCustomContentType(part.Key, preset.mPresetId);
                if (UIUtils.IsContentTypeDisabled(customContentType))
                {
                    return;
                }
                Window window = windowByExportID.GetChildByID(32u, true) as Window;
                if (window != null)
                {
                    ImageDrawable imageDrawable = window.Drawable as ImageDrawable;
                    if (imageDrawable != null)
                    {
                        // A preset id of uint.MaxValue becomes -1 in the thumbnail key. Any other
                        // id is cast to int.
                        ThumbnailKey key = new ThumbnailKey(preset.mPart.Key, (preset.mPresetId != 4294967295u) ? ((int)preset.mPresetId) : -1, (uint)preset.mPart.BodyType, (uint)preset.mPart.AgeGenderSpecies, ThumbnailSize.Medium);
                        imageDrawable.Image = UIManager.GetCASThumbnailImage(key);
                        window.Visible = true;
                        window.Invalidate();
                    }
                }
                CustomContentIcon customContentIcon = windowByExportID.GetChildByID(35u, true) as CustomContentIcon;
                customContentIcon.ContentType = customContentType;
                // The preset becomes the cell's tag, and OnEyeballGridItemClicked reads it back
                // from there.
                catalog.AddItem(new ItemGridCellItem(windowByExportID, preset));
            }
        }
        /// <summary>
        /// Invalidates the cached thumbnails of user design presets only, so they are regenerated
        /// after a preset is added or removed. Callers do this before rebuilding the grid.
        /// </summary>
        private void InvalidatePresetThumbnails(CASPart part)
        {
            ObjectDesigner.SetCASPart(part.Key);
            uint numDesignPresets = ObjectDesigner.NumDesignPresets;
            for (uint presetIndex = 0u; presetIndex < numDesignPresets; presetIndex += 1u)
            {
                if (ObjectDesigner.IsUserDesignPreset(presetIndex))
                {
                    uint presetId = CASUtils.PartDataGetPresetId(part.Key, presetIndex);
                    ThumbnailKey key = new ThumbnailKey(part.Key, (int)presetId, (uint)part.BodyType, (uint)part.AgeGenderSpecies, ThumbnailSize.Medium);
                    ThumbnailManager.InvalidateThumbnail(key);
                }
            }
        }
        private void OnSimFaceRandomized()
        {
            // After randomizing, the face no longer matches the highlighted face preset, so the
            // selection is cleared.
            this.mPresetsGrid.SelectedItem = -1;
        }
        private void OnButtonTabClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            // The basics tab uses the long panel and the advanced tab uses the short panel height.
            this.mBasicsPanel.Visible = (sender.ID == 98285825u);
            this.mAdvancedPanel.Visible = (sender.ID == 98285826u);
            CASFacialDetails.gSingleton.SetLongPanel(this.mBasicsPanel.Visible);
            CASFacialDetails.gSingleton.SetShortPanelHeight(this.mAdvancedPanel.Visible);
        }
        private void OnTrashColorButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Removes the current preset by id from its part's designer, then rebuilds the grid.
            // The rebuild reselects a matching preset or disables trash. The event is marked
            // handled even when nothing was removed.
            if (this.mCurrentColorPreset.Valid)
            {
                Audio.StartSound("ui_style_delete");
                ObjectDesigner.SetCASPart(this.mCurrentColorPreset.mPart.Key);
                ObjectDesigner.RemoveDesignPresetById(this.mCurrentColorPreset.mPresetId);
                this.InvalidatePresetThumbnails(this.mCurrentColorPreset.mPart);
                this.PopulateEyeColorGrid();
            }
            eventArgs.Handled = true;
        }
        private void OnSaveColorButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Adds the worn design string as a new user preset with no duplicate check, unlike
            // OnColorSaved.
            if (this.mEyeballPart.Key != this.mInvalidCASPart.Key)
            {
                ObjectDesigner.SetCASPart(this.mEyeballPart.Key);
                string designPreset = Responder.Instance.CASModel.GetDesignPreset(this.mEyeballPart);
                ObjectDesigner.AddDesignPreset(designPreset);
                this.InvalidatePresetThumbnails(this.mEyeballPart);
                this.PopulateEyeColorGrid();
            }
            eventArgs.Handled = true;
        }
        private void OnButtonMaterialsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // ShowColorPickerTask removes its handlers right after Show returns, so they only
            // receive events raised while Show runs on that task.
            Simulator.AddObject(new OneShotFunctionTask(new Function(this.ShowColorPickerTask)));
        }
        private void OnFilterButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            // Exactly one of the four grids becomes visible, chosen by sender ID, and each caption
            // follows its grid.
            this.mMiscGrid.Visible = (sender.ID == 98285863u);
            this.mEyeLidGrid.Visible = (sender.ID == 98285857u);
            this.mBrowGrid.Visible = (sender.ID == 98285859u);
            this.mEyeShapeGrid.Visible = (sender.ID == 98285861u);
            this.mEyeLidText.Visible = this.mEyeLidGrid.Visible;
            this.mMiscText.Visible = this.mMiscGrid.Visible;
            this.mBrowText.Visible = this.mBrowGrid.Visible;
            this.mEyeShapeText.Visible = this.mEyeShapeGrid.Visible;
        }
        private void OnEyeballGridItemClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            // Clicking a cell with no window clears the selection instead of applying anything.
            if (itemClicked.mWin == null)
            {
                sender.SelectedItem = -1;
                return;
            }
            CASPartPreset preset = itemClicked.mTag as CASPartPreset;
            this.mCurrentColorPreset = preset;
            // Commits the tagged preset to the eyeball part. Trash availability is then read from
            // the cell's custom content icon.
            Responder.Instance.CASModel.RequestCommitPresetToPart(this.mEyeballPart, preset.mPresetString);
            CustomContentIcon customContentIcon = itemClicked.mWin.GetChildByID(35u, true) as CustomContentIcon;
            if (customContentIcon.ContentType == ResourceKeyContentCategory.Invalid)
            {
                this.mTrashButton.Enabled = false;
            }
            else
            {
                this.mTrashButton.Enabled = true;
            }
            Audio.StartSound("ui_tertiary_button");
        }
        private void OnUndo()
        {
            // After undo or redo the worn look may not match any preset, so both grids drop their
            // selection.
            this.mPresetsGrid.SelectedItem = -1;
            this.mColorPresetsGrid.SelectedItem = -1;
        }
        private void OnRedo()
        {
            this.mPresetsGrid.SelectedItem = -1;
            this.mColorPresetsGrid.SelectedItem = -1;
        }
        private void OnPresetAppliedToPart(CASPart part, string preset)
        {
            // Only changes to the eyeball part matter. The preset's part and id are kept and its
            // string is replaced, so UpdateEyeColor starts from what is actually applied.
            if (part.Key == this.mEyeballPart.Key)
            {
                this.mCurrentColorPreset = new CASPartPreset(this.mCurrentColorPreset.mPart, this.mCurrentColorPreset.mPresetId, preset);
            }
        }
        private void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
        {
            // A finished fade while the panel is hidden means a fade-out, so Unload is queued as a
            // one-shot simulator task.
            if (!this.Visible)
            {
                Simulator.AddObject(new OneShotFunctionTask(new Function(CASEyes.Unload)));
            }
            else
            {
                // A finished fade-in restores the duration that Activate may have zeroed and shows
                // the randomize face button again.
                this.mFadeEffect.Duration = this.mFadeTime;
                if (CASCharacterSheet.gSingleton != null)
                {
                    Button randomizeFaceButton = CASCharacterSheet.gSingleton.RandomizeFaceButton;
                    if (randomizeFaceButton != null)
                    {
                        randomizeFaceButton.Visible = true;
                    }
                }
            }
        }
        private Color GetEyeColor()
        {
            // Reads channel 0 of the Pattern A color and scales it from 0..1 to 0..255 with
            // truncation. For example, 0.5 gives 127.
            KeyValuePair<string, Dictionary<string, Complate>> patternsFromCASPart = CompositorUtil.GetPatternsFromCASPart(this.mEyeballPart);
            string key = this.kMaterialVariableNames[0];
            Complate compositor = patternsFromCASPart.Value[key];
            Vector3 patternColor = CompositorUtil.GetPatternColor(compositor, 0);
            return new Color((int)(patternColor.x * 255f), (int)(patternColor.y * 255f), (int)(patternColor.z * 255f));
        }
        private void UpdateEyeColor(Color color, bool finalize)
        {
            // Applies the inverse scale, so 255 becomes 1.0. The pattern is changed inside a
            // preset entry parsed from the current preset string.
            Vector3 patternCol = new Vector3((float)color.Red / 255f, (float)color.Green / 255f, (float)color.Blue / 255f);
            string mPresetString = this.mCurrentColorPreset.mPresetString;
            KeyValuePair<string, Dictionary<string, Complate>> presetEntry = CompositorUtil.GetPresetEntry(mPresetString, 0u, false);
            string key = this.kMaterialVariableNames[0];
            Complate compositor = presetEntry.Value[key];
            CompositorUtil.SetPatternColor(compositor, 0, patternCol);
            // When a compositor exists, its rendered pixels replace the named pattern in
            // ObjectDesigner. The preset is committed either way. finalize is false for live
            // previews and true on accept.
            TextureCompositor textureCompositor = compositor.CreateTextureCompositor(null, null, 0u);
            if (textureCompositor != null)
            {
                byte[] pixels = textureCompositor.ExportData(null, null, null);
                ObjectDesigner.SetNewPattern(key, pixels);
                ObjectDesigner.UpdateTextures();
            }
            Responder.Instance.CASModel.RequestCommitPresetToPart(this.mEyeballPart, presetEntry, finalize);
        }
        private void OnColorChanged(Color color)
        {
            this.UpdateEyeColor(color, false);
            // The previewed color no longer matches any grid preset, so the grid selection is
            // cleared.
            this.mColorPresetsGrid.SelectedItem = -1;
        }
        private void OnDialogClosed(bool accept, bool colorChanged, Color color)
        {
            // If the color never changed, closing does nothing. Accepting commits the color as
            // final. Cancelling requests one undo and clears the redo list.
            if (colorChanged)
            {
                ICASModel cASModel = Responder.Instance.CASModel;
                if (accept)
                {
                    this.UpdateEyeColor(color, true);
                    return;
                }
                cASModel.RequestUndo();
                cASModel.RequestClearRedoOperations();
            }
        }
        private void OnColorSaved(Color color)
        {
            if (this.mEyeballPart.Key != this.mInvalidCASPart.Key)
            {
                bool isDuplicate = false;
                // A duplicate check is needed only when no grid cell is selected. A selected cell
                // already is a saved preset, so it counts as a duplicate straight away.
                if (this.mColorPresetsGrid.SelectedItem == -1)
                {
                    ObjectDesigner.SetCASPart(this.mEyeballPart.Key);
                    string designPreset = Responder.Instance.CASModel.GetDesignPreset(this.mEyeballPart);
                    KeyValuePair<string, Dictionary<string, Complate>> presetEntry = CompositorUtil.GetPresetEntry(designPreset, 0u, false);
                    Complate compositor = presetEntry.Value[this.kMaterialVariableNames[0]];
                    Vector3 wornColor = CompositorUtil.GetPatternColor(compositor, 0);
                    uint presetCount = CASUtils.PartDataNumPresets(this.mEyeballPart.Key);
                    for (uint presetIndex = 0u; presetIndex < presetCount; presetIndex += 1u)
                    {
                        string preset = CASUtils.PartDataGetPreset(this.mEyeballPart.Key, presetIndex);
                        presetEntry = CompositorUtil.GetPresetEntry(preset, 0u, false);
                        compositor = presetEntry.Value[this.kMaterialVariableNames[0]];
                        Vector3 presetColor = CompositorUtil.GetPatternColor(compositor, 0);
                        // Any stored preset whose Pattern A color is similar to the worn one marks
                        // the save as a duplicate, and scanning stops.
                        if (wornColor.IsSimilarTo(presetColor))
                        {
                            isDuplicate = true;
                            break;
                        }
                    }
                    if (!isDuplicate)
                    {
                        uint addResult = ObjectDesigner.AddDesignPreset(designPreset);
                        this.InvalidatePresetThumbnails(this.mEyeballPart);
                        this.PopulateEyeColorGrid();
                        // An AddDesignPreset result of uint.MaxValue is reported as a failed save,
                        // and any other result as a success.
                        if (addResult != 4294967295u)
                        {
                            CASController.Singleton.ErrorMsg(CASErrorCode.SaveSuccess);
                        }
                        else
                        {
                            CASController.Singleton.ErrorMsg(CASErrorCode.SaveFailed);
                        }
                    }
                }
                else
                {
                    isDuplicate = true;
                }
                if (isDuplicate)
                {
                    // The duplicate notice is shown from a separate one-shot task.
                    Simulator.AddObject(new OneShotFunctionTask(delegate
                    {
                        string title = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Hair:SaveDuplicate", new object[0]);
                        SimpleMessageDialog.Show(null, title, ModalDialog.PauseMode.PauseTask, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");
                    }));
                }
            }
        }
        /// <summary>
        /// Handlers are attached before Show and detached after it, so each picker session
        /// subscribes once.
        /// </summary>
        private void ShowColorPickerTask()
        {
            CASSingleColorPickerDialog.OnColorChanged += new CASSingleColorPickerDialog.ColorChanged(this.OnColorChanged);
            CASSingleColorPickerDialog.OnDialogClosed += new CASSingleColorPickerDialog.DialogClosed(this.OnDialogClosed);
            CASSingleColorPickerDialog.OnColorSaved += new CASSingleColorPickerDialog.ColorSaved(this.OnColorSaved);
            Color eyeColor = this.GetEyeColor();
            string title = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Physical:EyeColor", new object[0]);
            CASSingleColorPickerDialog.Show(eyeColor, title, true, "dm_swatch_basics_eyes");
            CASSingleColorPickerDialog.OnColorChanged -= new CASSingleColorPickerDialog.ColorChanged(this.OnColorChanged);
            CASSingleColorPickerDialog.OnDialogClosed -= new CASSingleColorPickerDialog.DialogClosed(this.OnDialogClosed);
            CASSingleColorPickerDialog.OnColorSaved -= new CASSingleColorPickerDialog.ColorSaved(this.OnColorSaved);
        }
        public void SetState(CASState state)
        {
            CASPhysicalState mPhysicalState = state.mPhysicalState;
            // Entering Eyes makes this panel the current node. The undo and redo handlers are
            // removed before being added, so repeated calls leave one subscription each.
            if (mPhysicalState == CASPhysicalState.Eyes)
            {
                CASController.Singleton.mCurrUINode = this;
                Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(this.OnUndo);
                Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(this.OnRedo);
                Responder.Instance.CASModel.UndoSelected += new UndoRedoSelected(this.OnUndo);
                Responder.Instance.CASModel.RedoSelected += new UndoRedoSelected(this.OnRedo);
                return;
            }
            Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(this.OnUndo);
            Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(this.OnRedo);
            // Shutdown subscribers are told the new state before the panel decides whether to
            // unload or fade.
            if (this.mShutdownCB != null)
            {
                this.mShutdownCB(state);
            }
            bool leavingFacialDetails = true;
            // leavingFacialDetails stays true unless the target is one of the listed facial
            // states.
            switch (state.mPhysicalState)
            {
                case CASPhysicalState.HeadAndEars:
                case CASPhysicalState.Nose:
                case CASPhysicalState.Eyes:
                case CASPhysicalState.Mouth:
                case CASPhysicalState.Jaw:
                case CASPhysicalState.Moles:
                case CASPhysicalState.Makeup:
                    leavingFacialDetails = false;
                    break;
            }
            // The panel unloads immediately when it has no fade, when moving within facial
            // details, or when it is already hidden. Otherwise hiding it starts the fade, and
            // OnFadeFinished unloads it afterwards.
            if (this.mFadeEffect == null || !leavingFacialDetails || !this.Visible)
            {
                CASEyes.Unload();
            }
            else
            {
                this.Visible = false;
            }
        }
        public void Activate(bool fastTransition)
        {
            // A fast transition zeroes the fade duration. OnFadeFinished restores mFadeTime after
            // a fade-in.
            if (this.mFadeEffect != null)
            {
                if (fastTransition)
                {
                    this.mFadeEffect.Duration = 0f;
                }
                else
                {
                    this.mFadeEffect.Duration = this.mFadeTime;
                }
            }
            this.Visible = true;
        }
        /// <summary>
        /// These are the basics panel heights, the same values written as literals in
        /// PopulateEyeColorGrid.
        /// </summary>
        private const float kPanelHeightWithScrollbars = 521f;
        private const float kPanelHeightWithNoScrollbars = 500f;
        /// <summary>
        /// The layout that holds the panel. It is disposed only by Unload.
        /// </summary>
        private static Layout sEyesLayout;
        internal static CASEyes gSingleton;
        private ItemGrid mPresetsGrid;
        private ItemGrid mColorPresetsGrid;
        private Button mMaterialsButton;
        private Button mTrashButton;
        private Window mBasicsPanel;
        private Window mAdvancedPanel;
        private ItemGrid mEyeLidGrid;
        private ItemGrid mBrowGrid;
        private ItemGrid mEyeShapeGrid;
        private ItemGrid mMiscGrid;
        private Text mEyeLidText;
        private Text mBrowText;
        private Text mEyeShapeText;
        private Text mMiscText;
        private CASPart mInvalidCASPart;
        private CASPart mEyeballPart;
        /// <summary>
        /// The preset the panel treats as applied. The trash button deletes it, and UpdateEyeColor
        /// edits its string.
        /// </summary>
        private CASPartPreset mCurrentColorPreset;
        private string[] kMaterialVariableNames;
        private FadeEffect mFadeEffect;
        private float mFadeTime;
        private UINodeShutdownCallback mShutdownCB;
        /// <summary>
        /// Names for the child IDs that appear as literals above. Members without a value follow
        /// the previous one plus one; for example, AdvancedTab is 98285826 and MaterialsButton is
        /// 98285845.
        /// </summary>
        private enum ControlIDs : uint
        {
            ItemNameText = 2u,
            ItemValueText,
            ItemSlider,
            ItemThumbnailWindow = 32u,
            ItemTextWindow,
            ItemCustom = 35u,
            BasicsTab = 98285825u,
            AdvancedTab,
            TrashColorButton = 98285832u,
            BasicsPanel = 98285840u,
            PresetsGrid = 98285842u,
            ColorPresetsGrid = 98285844u,
            MaterialsButton,
            AdvancedPanel = 98285856u,
            EyeLidButton,
            BrowButton = 98285859u,
            GlobalsGrid,
            EyeShapeButton,
            MiscButton = 98285863u,
            EyeLidGrid = 98285873u,
            EyeLidText,
            BrowGrid = 98285905u,
            BrowText,
            EyeShapeGrid = 98285921u,
            EyeShapeText,
            MiscGrid = 98285937u,
            MiscText
        }
    }
}
