using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;

namespace Sims3.UI.CAS
{
    public partial class CASCompositorController : Window
    {
        /// <summary>
        /// Index of the selected pattern slot in the materials skewer. The getter maps "no
        /// selection" (-1) to slot 0 so callers can index the slot arrays directly; code that must
        /// tell "none" apart reads mMaterialSkewerSelectedPattern instead.
        /// </summary>
        private int MaterialSkewerSelectedPattern
        {
            get {
                return this.mMaterialSkewerSelectedPattern >= 0 ? this.mMaterialSkewerSelectedPattern : 0;
            }
            // Accepts -1 to clear the selection. Otherwise the value must be 0..3, because it
            // indexes the four slot buttons and lines. Only the chosen slot shows its line, and
            // every other button is deselected.
            set {
                for (int i = 0; i < 4; i++)
                {
                    if (i == value)
                    {
                        this.mMaterialsSkewerPatternLine[i].Visible = true;
                    }
                    else
                    {
                        this.mMaterialsSkewerPatternLine[i].Visible = false;
                        this.mMaterialsSkewerPatternButton[i].Selected = false;
                    }
                }

                // Guarded so that -1 hides every line without indexing the button array with a
                // negative value.
                if (value >= 0)
                {
                    this.mMaterialsSkewerPatternButton[value].Selected = true;
                }

                this.mMaterialSkewerSelectedPattern = value;
            }
        }

        /// <summary>
        /// Starts dragging the whole preset. It is ignored when design mode is off, when the object
        /// is busy processing, or when no slot is selected, so a drag never starts against a preset
        /// that is mid-update.
        /// </summary>
        private void OnPresetDragHitMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (!this.mDesignModeToolActive)
            {
                return;
            }

            if (this.mCurrentDesignObject == null || this.mCurrentDesignObject.Processing)
            {
                return;
            }

            if (this.mMaterialSkewerSelectedPattern == -1)
            {
                return;
            }

            Audio.StartSound("ui_style_pickup");
            this.StartDragDrop(this.mCurrentPreset, 95343106u, 95343107u, true);
            this.mDragType = CASCompositorController.DragType.Preset;
            // Highlighting the current part applies only to CAS compositor objects. Other design
            // objects keep their highlight mode.
            if (this.mCurrentDesignObject as CASCompositorController.CASCompositorObject != null)
            {
                Responder.Instance.CASModel.HighlightMode = CASHighlightModes.kCurrentPart;
            }

            // The cursor images copy the four slot thumbnails only for a real preset. With the
            // invalid entry the cursor keeps the images it already had.
            if (this.mCurrentPreset.Key != CompositorUtil.kInvalidPresetEntry.Key)
            {
                for (int i = 0; i < 4; i++)
                {
                    Window window = this.mMaterialsSkewerPatternWindow[i];
                    ImageDrawable imageDrawable = window.Drawable as ImageDrawable;
                    // Two cursor variants, one for where a drop is allowed and one for where it is
                    // not, are filled for each slot. This matches the two cursor ids passed to
                    // StartDragDrop.
                    for (int j = 0; j < 2; j++)
                    {
                        this.mCursorPresetImages[j, i].Image = imageDrawable.Image;
                        this.mCursorPresetWindows[j, i].Invalidate();
                    }
                }
            }

            if (this.mPresetDragHitTear != null)
            {
                this.mPresetDragHitTear.Visible = false;
            }

            eventArgs.Handled = true;
            return;
        }

        private void OnPresetDragHitMove(WindowBase sender, UIMouseEventArgs args)
        {
            // The tear indicator shows only on hover with no drag in progress. During a drag it
            // stays hidden from mouse-down.
            if (this.mDragType == CASCompositorController.DragType.None)
            {
                this.mPresetDragHitTear.Visible = true;
            }

            return;
        }

        private void OnPresetDragHitFocusLost(WindowBase sender, UIFocusChangeEventArgs args)
        {
            this.mPresetDragHitTear.Visible = false;
            return;
        }

        /// <summary>
        /// Deferred work runs on the tick once the design object stops processing. A pending colour
        /// apply comes first and returns early, so a selection queued while processing waits for a
        /// later tick.
        /// </summary>
        private void OnTick(WindowBase sender, UIEventArgs args)
        {
            if (!this.mDesignModeToolActive)
            {
                return;
            }

            if (!this.mCurrentDesignObject.Processing)
            {
                if (this.mPatternUpdateTimer.IsRunning() && this.mPatternUpdateTimer.GetElapsedTime() > CASCompositorController.kPatternUpdateInterval)
                {
                    this.ApplyColor();
                    this.mPatternUpdateTimer.Reset();
                    return;
                }
                else if (this.mMaterialToSelect >= 0)
                {
                    this.MaterialSelect(this.mMaterialToSelect, false);
                }
                else if (this.mColorToSelect == -1)
                {
                    this.PaletteSelect(false);
                }
                else if (this.mColorToSelect >= 0)
                {
                    this.ColorSelect(this.mColorToSelect, false);
                }

                // Both pending requests are cleared together, so only the first matching branch
                // runs for each tick.
                this.mColorToSelect = -2;
                this.mMaterialToSelect = -1;
            }
            return;
        }

        /// <summary>
        /// A drop onto a skewer slot. The slot index is the sender's window ID minus the first
        /// slot's ID, so slot buttons must keep consecutive IDs.
        /// </summary>
        private void OnMaterialsSkewerGridDragDrop(WindowBase sender, UIDragEventArgs args)
        {
            if (this.mCurrentDesignObject == null || this.mCurrentDesignObject.Processing)
            {
                return;
            }

            if (this.mMaterialSkewerSelectedPattern == -1)
            {
                return;
            }

            bool flag = false;
            if (args.Data is Complate)
            {
                Complate complate = args.Data as Complate;
                int num = (int)(sender.ID - 77834u);
                // No sound plays when a material is dropped back onto the slot it was dragged
                // from.
                if (num != this.mDraggedPatternIndex)
                {
                    Audio.StartSound("ui_style_plop");
                }

                this.ApplyMaterial(complate, num, true, true);
                this.mDragType = CASCompositorController.DragType.Material;
                // Only a material drop resets the colour selection. Colour drops keep the selected
                // colour index.
                flag = true;
            }
            else if (args.Data is Color)
            {
                Audio.StartSound("ui_style_plop");
                int num2 = (int)(sender.ID - 77834u);
                this.ApplyMaterial((Color)args.Data, num2, true, true);
            }
            else if (args.Data is Color[])
            {
                Audio.StartSound("ui_style_plop");
                int num3 = (int)(sender.ID - 77834u);
                this.ApplyMaterial((Color[])args.Data, num3, true, true);
            }

            this.SelectCurrentMaterialInBin();
            this.RepopulateColors(flag);
            return;
        }

        private void OnMaterialsSkewerHoverDragOver(WindowBase sender, UIDragEventArgs args)
        {
            if (args.Data is Complate)
            {
                this.mMaterialsInsertionMarkers.Visible = true;
            }

            return;
        }

        private void OnMaterialsSkewerGridDragOver(WindowBase sender, UIDragEventArgs args)
        {
            // Disabled slots reject every drag, so neither the drop handler nor the insertion
            // markers trigger for them.
            if (!sender.Enabled)
            {
                return;
            }

            // Only a material shows the insertion markers, because only materials can be inserted
            // between slots. Colours can only replace a slot's colours.
            if (args.Data is Complate)
            {
                this.mMaterialsInsertionMarkers.Visible = true;
                args.Result = true;
            }
            else if (args.Data is Color)
            {
                args.Result = true;
            }
            else if (args.Data is Color[])
            {
                args.Result = true;
            }

            return;
        }

        private void OnObjectSaveButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            if (this.mCurrentDesignObject == null)
            {
                return;
            }

            this.mCurrentDesignObject.SavePreset();
            return;
        }

        private void OnObjectShareButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            if (this.mCurrentDesignObject == null)
            {
                return;
            }

            // Sharing runs as a one-shot simulator task instead of inside the UI click handler.
            Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(this.mCurrentDesignObject.ShareDialogTask));
            return;
        }

        /// <summary>
        /// Begins dragging the material in the clicked slot. It is called either after the pickup
        /// delay or once the mouse has moved past the drag distance. ClearClickEvent at the end
        /// keeps the second trigger from starting another drag.
        /// </summary>
        private void StartMaterialDrag()
        {
            if (Instance == null)
            {
                return;
            }

            uint num = this.mClickedWin.ID - 77834u;
            List<string> list = this.mMaterialsRedirector[(int)num];
            // The first key in the redirector list stands for the slot. Every key in the list
            // holds an equal material.
            string key = list[0];
            Complate complate = this.mCurrentPreset.Value[key];
            if (complate != null)
            {
                Audio.StartSound("ui_style_pickup");
                Window window = this.mMaterialsSkewerPatternWindow[(int)num];
                uint id = 0u;
                // A material that has not been processed has no parts to composite yet, so it is
                // processed before the cursor texture is built.
                if (complate.ProcessedParts.Length == 0)
                {
                    complate.Process();
                }

                // If no compositor can be created, id stays 0 and the cursor shows an empty image,
                // but the drag still starts.
                TextureCompositor textureCompositor = complate.CreateTextureCompositor(null, null, 0u);
                if (textureCompositor != null)
                {
                    byte[] image = textureCompositor.ExportData(null, null, null);
                    ObjectDesigner.SetNewPattern("cursor", image);
                    ObjectDesigner.UpdateTextures();
                    id = CompositorUtil.GetPatternThumbnail(complate.Category, "cursor_swatch", image);
                }

                this.mCursorImage.Image = new UIImage(id);
                this.mCursorNoDragImage.Image = this.mCursorImage.Image;
                this.StartDragDrop(complate, 95343104u, 95343105u, true);
                this.mDragType = CASCompositorController.DragType.Material;
                window.ShadeColor = CASCompositorController.kDraggedPatternShadeColor;
                // The slot index is recorded together with the owning object. Later, a drop onto
                // an insertion mark checks that the object is still current before it treats the
                // drop as a reorder.
                int num2 = 0;
                while (num2 < this.mMaterialsSkewerPatternWindow.Length)
                {
                    if (this.mMaterialsSkewerPatternWindow[num2] == window)
                    {
                        this.mDraggedPatternIndex = num2;
                        this.mDraggedPatternObject = this.mCurrentDesignObject;
                        break;
                    }

                    num2++;
                }
            }

            this.ClearClickEvent();
            return;
        }

        /// <summary>
        /// Passing immediate = true means the user clicked directly, so the click sound plays.
        /// Replays from OnTick pass false because the sound already played when the click was
        /// queued.
        /// </summary>
        private void MaterialSelect(int material, bool immediate)
        {
            if (immediate)
            {
                Audio.StartSound("ui_tertiary_button");
            }

            this.mCurrentDesignObject.RequestFinalize();
            this.MaterialSkewerSelectedPattern = material;
            this.RepopulateColors(true);
            // A filter change means the bin has to be rebuilt, and rebuilding it applies the
            // selection. Without a change, the existing bin only needs to have the selection
            // moved.
            if (this.UpdateFilter())
            {
                this.mMaterialsWindowGrid.Clear();
                this.PopulateMaterialsBinGrid();
            }
            else
            {
                this.Enabled = true;
                this.SelectCurrentMaterialInBin();
            }

            this.mUndoOnDelete = false;
            return;
        }

        private void OnMaterialsSkewerGridMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (this.mCurrentDesignObject == null || this.mMaterialSkewerSelectedPattern == -1)
            {
                if (sender.Enabled)
                {
                    eventArgs.Handled = true;
                }

                return;
            }

            // While the object is busy, the click is only queued and OnTick replays it later. No
            // drag is started.
            if (this.mCurrentDesignObject.Processing)
            {
                this.mMaterialToSelect = (int)(sender.ID - 77834u);
                Audio.StartSound("ui_tertiary_button");
                if (sender.Enabled)
                {
                    eventArgs.Handled = true;
                }

                return;
            }

            if (eventArgs.MouseKey == MouseKeys.kMouseLeft && (sender as Button).Enabled)
            {
                this.mClickedWin = sender;
                this.mMouseClickPos = sender.WindowToScreen(eventArgs.MousePosition);
                this.MaterialSelect((int)(this.mClickedWin.ID - 77834u), true);
                // The drag starts after kPickupDelay seconds even if the mouse does not move. The
                // mouse is captured so the move and up events keep reaching this slot.
                this.mPickupScript = Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(this.StartMaterialDrag, StopWatch.TickStyles.Seconds, CASCompositorController.kPickupDelay));
                UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
                eventArgs.Handled = true;
                return;
            }

            return;
        }

        private void OnMaterialsSkewerGridMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // Movement counts only while a click is pending. Squared lengths are compared so no
            // square root is needed.
            if (this.mMouseClickPos != kInvalidMousePos && this.mClickedWin != null)
            {
                Vector2 vector = sender.WindowToScreen(eventArgs.MousePosition);
                if ((vector - this.mMouseClickPos).LengthSqr() > UIManager.kMouseDragDistanceSquared)
                {
                    this.StartMaterialDrag();
                }
            }

            this.mCurrentDesignObject.HighlightMaterial((int)(sender.ID - 77834u));
            return;
        }

        private void OnMaterialsSkewerGridMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                UIManager.ReleaseCapture(InputContext.kICMouse, sender);
                this.ClearClickEvent();
            }
            else if (sender.Enabled)
            {
                eventArgs.Handled = true;
            }

            return;
        }

        private void OnMaterialsSkewerGridFocusLost(WindowBase sender, UIFocusChangeEventArgs args)
        {
            this.mCurrentDesignObject.HighlightMaterial(-1);
            return;
        }

        private void OnCollapseButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            this.CollapseButtonsEnabled = false;
            uint id = sender.ID;
            // One button ID means "collapse" and any other means "expand". The buttons stay
            // disabled until the thumbnail task finishes, except when a collapse is refused.
            this.mMaterialsSkewerCollapsed = (id == 77828u);
            this.mCollapseClicked = true;
            // A collapse request with no duplicate slots is refused. The explanatory window is
            // shown and the buttons are re-enabled right away.
            if (this.mMaterialsSkewerCollapsed && !this.IsCollapseable())
            {
                this.mMaterialsSkewerCollapseWindow.Visible = true;
                this.CollapseButtonsEnabled = true;
            }
            else
            {
                Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(this.UpdateMaterialSkewerThumbnailsTask));
            }

            return;
        }

        private void OnCollapseWindowFocusLost(WindowBase sender, UIFocusChangeEventArgs args)
        {
            this.mMaterialsSkewerCollapseWindow.Visible = false;
            return;
        }

        private bool CollapseButtonsEnabled
        {
            set {
                this.mMaterialsSkewerCollapseIcon[0].Enabled = value;
                this.mMaterialsSkewerCollapseIcon[1].Enabled = value;
                this.mMaterialsSkewerCollapseIcon[2].Enabled = value;
                this.mMaterialsSkewerCollapseIcon[3].Enabled = value;
                this.mMaterialsSkewerCollapseButton.Enabled = value;
            }
        }

        /// <summary>
        /// True when any two non-empty slots hold the same material by SameComplate. num counts the
        /// non-empty slots already seen and is compared against redirector indices, so empty slots
        /// are assumed to come after the filled ones.
        /// </summary>
        private bool IsCollapseable()
        {
            int num = 0;
            List<string>[] array = this.mMaterialsRedirector;
            for (int i = 0; i < array.Length; i++)
            {
                List<string> list = array[i];
                if (list.Count != 0)
                {
                    string key = list[0];
                    Complate complate = this.mCurrentPreset.Value[key];
                    int num2 = 0;
                    while (num2 < num)
                    {
                        List<string> list2 = this.mMaterialsRedirector[num2];
                        if (list2.Count > 0)
                        {
                            key = list2[0];
                            Complate complate2 = this.mCurrentPreset.Value[key];
                            if (CASCompositorController.SameComplate(complate, complate2))
                            {
                                return true;
                            }
                        }

                        num2++;
                    }

                    num++;
                }
            }

            return false;
        }

        /// <summary>
        /// Selects the combo entry whose tag matches the category. If there is none, it falls back
        /// to "Miscellaneous". An exact match found after the fallback overrides it. Returns false
        /// only when neither exists.
        /// </summary>
        private bool SetFilter(string newCategory)
        {
            int count = this.mMaterialComboBox.ValueList.Count;
            int num = -1;
            for (int i = 0; i < count; i++)
            {
                string text = this.mMaterialComboBox.EntryTags[i] as string;
                if (newCategory == text)
                {
                    num = i;
                    this.mCurrentFilter = text;
                }

                if (text == "Miscellaneous" && num == -1)
                {
                    num = i;
                    this.mCurrentFilter = text;
                }
            }

            if (num != -1)
            {
                this.mMaterialComboBox.CurrentSelection = (uint)num;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when the bin must be rebuilt: the favourite filter was switched off, or the
        /// category was changed to show the selected material. Materials in the "Old" category
        /// never change the filter.
        /// </summary>
        private bool UpdateFilter()
        {
            bool result = false;
            List<string> list = this.mMaterialsSkewerPatternWindow[this.MaterialSkewerSelectedPattern].Tag as List<string>;
            if (list != null)
            {
                if (list.Count > 0)
                {
                    if (this.mFilterButton.Selected)
                    {
                        this.mFilterButton.Selected = false;
                        result = true;
                    }

                    string key = list[0];
                    Complate complate = this.mCurrentPreset.Value[key];
                    if (!this.PatternFitsFilter(complate.Category, false) && complate.Category != "Old" && this.SetFilter(complate.Category))
                    {
                        return true;
                    }
                }
            }

            return result;
        }

        private void RepopulateColors(bool resetSelection)
        {
            List<string> list = this.mMaterialsSkewerPatternWindow[this.MaterialSkewerSelectedPattern].Tag as List<string>;
            if (list != null)
            {
                if (list.Count > 0)
                {
                    string key = list[0];
                    Complate complate = this.mCurrentPreset.Value[key];
                    // mSavedColors keeps one entry for each pattern colour. Entry 0 is zeroed
                    // first, so a pattern with no colours still gives the picker black.
                    Color[] patternColors = CompositorUtil.GetPatternColors(complate);
                    this.mSavedColors[0] = new Vector3(0f, 0f, 0f);
                    for (int i = 0; i < patternColors.Length; i++)
                    {
                        this.mSavedColors[i] = CompositorUtil.ColorToVector3(patternColors[i]);
                    }

                    ResourceKey.CreateUILayoutKey("ColorsGridItem", 0u);
                    this.mNumPatternColors = patternColors.Length;
                    uint num = 0u;
                    if (this.mNumPatternColors > 0)
                    {
                        this.mColorsDragButton.Visible = true;
                        this.mTab3Button.Enabled = true;
                        this.mTab4Button.Enabled = true;
                        while (num < 4u)
                        {
                            this.mColorsPopupButton[(int)num].Enabled = true;
                            Window window = this.mColorsPopupWindow[(int)num];
                            // Single-colour patterns use no popup swatches or brackets. Their one
                            // colour is shown only in thumbnail 0, in the else branch.
                            if (num < this.mNumPatternColors && this.mNumPatternColors > 1)
                            {
                                this.mMultiColorsThumb[(int)num].ShadeColor = patternColors[(int)num];
                                window.ShadeColor = patternColors[(int)num];
                                if (this.mNumPatternColors > 1)
                                {
                                    this.mColorInsertionBrackets[(int)num].Visible = true;
                                }
                                else
                                {
                                    this.mColorInsertionBrackets[(int)num].Visible = false;
                                }
                            }
                            else
                            {
                                window.ShadeColor = new Color(0u);
                                this.mColorsPopupButton[(int)num].Enabled = false;
                                // The bracket just past the last colour marks where a new colour
                                // could be inserted. Bracket 4 does the same job when all four
                                // colours are used.
                                if (num == this.mNumPatternColors && this.mNumPatternColors > 1)
                                {
                                    this.mColorInsertionBrackets[(int)num].Visible = true;
                                }
                                else
                                {
                                    this.mColorInsertionBrackets[(int)num].Visible = false;
                                }

                                if (num == 0u)
                                {
                                    this.mMultiColorsThumb[(int)num].ShadeColor = patternColors[(int)num];
                                }
                                else
                                {
                                    this.mMultiColorsThumb[(int)num].ShadeColor = new Color(0u);
                                }
                            }

                            num += 1u;
                        }

                        if (4 == this.mNumPatternColors)
                        {
                            this.mColorInsertionBrackets[4].Visible = true;
                        }
                        else
                        {
                            this.mColorInsertionBrackets[4].Visible = false;
                        }
                    }

                    if (resetSelection)
                    {
                        this.SelectedColorIndex = -1;
                    }

                    // With no colour selected, the picker shows the first colour.
                    int num2 = this.SelectedColorIndex;
                    if (num2 == -1)
                    {
                        num2 = 0;
                    }

                    this.mColorPickerColor = this.mSavedColors[num2];
                    this.mMaterialsColorPicker.StartingColor = this.mSavedColors[num2];
                    this.mMaterialsColorPicker.Color = this.mSavedColors[num2];
                    // Components run from 0 to 1 and are truncated after scaling, so 0.5 gives
                    // 127, shown as 7f in hex.
                    this.mMaterialsColorHex.Caption = string.Format("{0:x2}{1:x2}{2:x2}", (int)(this.mColorPickerColor.x * 255f), (int)(this.mColorPickerColor.y * 255f), (int)(this.mColorPickerColor.z * 255f));
                    this.mMaterialsColorRed.Caption = ((int)(this.mColorPickerColor.x * 255f)).ToString();
                    this.mMaterialsColorGreen.Caption = ((int)(this.mColorPickerColor.y * 255f)).ToString();
                    this.mMaterialsColorBlue.Caption = ((int)(this.mColorPickerColor.z * 255f)).ToString();
                    return;
                }
            }

            // Reached when the slot has no material. All colour swatches are cleared and disabled.
            uint num3;
            for (num3 = 0u; num3 < 4u; num3 += 1u)
            {
                this.mColorsPopupButton[(int)num3].Enabled = false;
                this.mColorsPopupWindow[(int)num3].ShadeColor = new Color(0u);
                this.mColorInsertionBrackets[(int)num3].Visible = false;
                this.mMultiColorsThumb[(int)num3].ShadeColor = new Color(0u);
            }

            this.SelectedColorIndex = -1;
            return;
        }

        private void SelectCurrentMaterialInBin()
        {
            this.SelectCurrentMaterialInBin(true);
            return;
        }

        /// <summary>
        /// Finds the slot's material in the bin grid and selects it. If it is not found, changeTemp
        /// adds a temporary "custom" cell; otherwise only the button states are reset.
        /// </summary>
        private void SelectCurrentMaterialInBin(bool changeTemp)
        {
            List<string> list = this.mMaterialsSkewerPatternWindow[this.MaterialSkewerSelectedPattern].Tag as List<string>;
            if (list != null)
            {
                if (list.Count > 0)
                {
                    string key = list[0];
                    Complate complate = this.mCurrentPreset.Value[key];
                    if (complate != null)
                    {
                        if (this.PatternFitsFilter(complate.Category, false) || this.mCurrentFilter == "Favorite")
                        {
                            int columnCount = this.mMaterialsWindowGrid.InternalGrid.ColumnCount;
                            int rowCount = this.mMaterialsWindowGrid.InternalGrid.RowCount;
                            int num = 0;
                            while (num < columnCount)
                            {
                                int num2 = 0;
                                while (num2 < rowCount)
                                {
                                    object obj = this.mMaterialsWindowGrid.InternalGrid.CellTags[num, num2];
                                    Complate complate2 = obj as Complate;
                                    // Cells may hold a color preset key instead of a material.
                                    // Such cells are converted for comparison. Trash and share
                                    // apply only to user presets, and in Favorites sharing is
                                    // further limited by content type.
                                    if (complate2 == null && obj is ResourceKey)
                                    {
                                        ResourceKey key2 = (ResourceKey)obj;
                                        ColorInfo key3 = ColorInfo.FromResourceKey(key2);
                                        complate2 = CompositorUtil.ColorInfoToComplate(key3);
                                        this.mMaterialsTrashButton.Enabled = ObjectDesigner.IsUserColorInfoPreset((ResourceKey)obj);
                                        this.mMaterialsShareButton.Enabled = this.mMaterialsTrashButton.Enabled;
                                        if (this.mMaterialsShareButton.Enabled && this.mCurrentFilter == "Favorite" && key3.FavoriteContentType != 4u)
                                        {
                                            this.mMaterialsShareButton.Enabled = false;
                                        }
                                    }
                                    else
                                    {
                                        this.mMaterialsTrashButton.Enabled = false;
                                        this.mMaterialsShareButton.Enabled = false;
                                    }

                                    if (complate2 != null && CASCompositorController.SameComplate(complate2, complate))
                                    {
                                        this.mMaterialsWindowGrid.InternalGrid.SetSelection(num, num2);
                                        this.mMaterialsWindowGrid.RemoveTempItem();
                                        // Scrolling to the item happens only when the bin window
                                        // is hidden.
                                        this.mMaterialsWindowGrid.ShowSelectedItem(!this.mMaterialsBinWindow.Visible);
                                        this.mMaterialsSaveButton.Enabled = false;
                                        if (this.mCurrentFilter == "Favorite")
                                        {
                                            this.mMaterialsFavoriteButton.Enabled = false;
                                        }

                                        WindowBase cellWindow = this.mMaterialsWindowGrid.InternalGrid.GetCellWindow(num, num2);
                                        if (cellWindow != null)
                                        {
                                            CustomContentIcon customContentIcon = cellWindow.GetChildByID(34u, false) as CustomContentIcon;
                                            if (customContentIcon != null)
                                            {
                                                this.mLastSelectedType = (uint)customContentIcon.ContentType;
                                            }
                                        }

                                        return;
                                    }

                                    num2++;
                                }

                                num++;
                            }

                            if (changeTemp)
                            {
                                this.AddCustomMaterial();
                            }
                            else
                            {
                                this.mMaterialsTrashButton.Enabled = false;
                                this.mMaterialsShareButton.Enabled = false;
                                this.mMaterialsFavoriteButton.Enabled = true;
                            }
                        }
                        else
                        {
                            this.mMaterialsWindowGrid.SelectedItem = -1;
                            this.mMaterialsWindowGrid.RemoveTempItem();
                            this.mMaterialsTrashButton.Enabled = false;
                            this.mMaterialsShareButton.Enabled = false;
                        }
                    }
                    else
                    {
                        this.mMaterialsWindowGrid.SelectedItem = -1;
                        this.mMaterialsWindowGrid.RemoveTempItem();
                        this.mMaterialsTrashButton.Enabled = false;
                        this.mMaterialsShareButton.Enabled = false;
                        this.mMaterialsSaveButton.Enabled = false;
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Adds at most one temporary cell, showing the selected slot's thumbnail. The button
        /// states are set whether or not a cell was added.
        /// </summary>
        private void AddCustomMaterial()
        {
            if (!this.mMaterialsWindowGrid.HasTempItem)
            {
                ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("MaterialsGridItem", 0u);
                WindowBase windowByExportID = UIManager.LoadLayout(resourceKey).GetWindowByExportID(1);
                WindowBase childByID = windowByExportID.GetChildByID(35u, false);
                childByID.Visible = true;
                Window window = windowByExportID.GetChildByID(32u, false) as Window;
                window.ShadeColor = new Color(2164260863u);
                ImageDrawable imageDrawable = window.Drawable as ImageDrawable;
                Window window2 = this.mMaterialsSkewerPatternWindow[this.MaterialSkewerSelectedPattern];
                ImageDrawable imageDrawable2 = window2.Drawable as ImageDrawable;
                imageDrawable.Image = imageDrawable2.Image;
                window.Invalidate();
                this.mMaterialsNoContentText.Visible = false;
                this.mMaterialsWindowGrid.AddTempItem(new ItemGridCellItem(windowByExportID, null));
            }

            this.mMaterialsSaveButton.Enabled = true;
            this.mLastSelectedType = 4u;
            this.mMaterialsFavoriteButton.Enabled = true;
            this.mMaterialsTrashButton.Enabled = false;
            this.mMaterialsShareButton.Enabled = false;
            this.mMaterialsWindowGrid.ShowSelectedItem(!this.mMaterialsBinWindow.Visible);
            return;
        }

        /// <summary>
        /// Materials are equal when they have the same key and matching variables. Floats match
        /// within 0.005 after negative values are wrapped by adding 1, so -0.25 and 0.75 count as
        /// equal. Colours are "r,g,b" strings compared per component with the same tolerance.
        /// </summary>
        private static bool SameComplate(Complate complateA, Complate complateB)
        {
            bool result;
            if (complateA.Key != complateB.Key)
            {
                result = false;
            }
            else
            {
                int num = complateA.Variables.Length;
                result = num == complateB.Variables.Length;
                if (result)
                {
                    for (int i = 0; i < num; i++)
                    {
                        if (complateA.Variables[i].Type != complateB.Variables[i].Type)
                        {
                            return false;
                        }

                        if (complateA.Variables[i].Name != complateB.Variables[i].Name)
                        {
                            return false;
                        }

                        if (complateA.Variables[i].Type == "float")
                        {
                            float num2 = float.Parse(complateA.Variables[i].Value);
                            if (num2 < 0f)
                            {
                                num2 = 1f + num2;
                            }

                            float num3 = float.Parse(complateB.Variables[i].Value);
                            if (num3 < 0f)
                            {
                                num3 = 1f + num3;
                            }

                            float num4 = num2 - num3;
                            if (Math.Abs(num4) > 0.005)
                            {
                                return false;
                            }
                        }
                        else if (complateA.Variables[i].Type == "color")
                        {
                            string[] array = complateA.Variables[i].Value.Split(new char[]
                            {
                                ','
                            });
                            Vector3 vector = new Vector3(float.Parse(array[0]), float.Parse(array[1]), float.Parse(array[2]));
                            array = complateB.Variables[i].Value.Split(new char[]
                            {
                                ','
                            });
                            Vector3 vector2 = new Vector3(float.Parse(array[0]), float.Parse(array[1]), float.Parse(array[2]));
                            if (Math.Abs(vector.x - vector2.x) > 0.005)
                            {
                                return false;
                            }

                            if (Math.Abs(vector.y - vector2.y) > 0.005)
                            {
                                return false;
                            }

                            if (Math.Abs(vector.z - vector2.z) > 0.005)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Preset entries are equal when they hold the same keys and each pair of materials is
        /// equal by SameComplate. The entry keys themselves are not compared.
        /// </summary>
        private static bool SamePresetEntry(KeyValuePair<string, Dictionary<string, Complate>> entryA, KeyValuePair<string, Dictionary<string, Complate>> entryB)
        {
            bool result;
            if (entryA.Value.Count != entryB.Value.Count)
            {
                result = false;
            }
            else
            {
                using (Dictionary<string, Complate>.Enumerator enumerator = entryA.Value.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        KeyValuePair<string, Complate> current = enumerator.Current;
                        if (!entryB.Value.ContainsKey(current.Key))
                        {
                            return false;
                        }

                        if (!CASCompositorController.SameComplate(current.Value, entryB.Value[current.Key]))
                        {
                            return false;
                        }
                    }
                }

                result = true;
            }

            return result;
        }

        private bool ValidVariable(string testString)
        {
            string[] array = this.kMaterialVariableNames;
            for (int i = 0; i < array.Length; i++)
            {
                string text = array[i];
                if (testString == text)
                {
                    return true;
                }
            }

            return false;
        }

        private void OnInsertionMarkFocusAcquired(WindowBase sender, UIFocusChangeEventArgs args)
        {
            Window window = sender.GetChildByIndex(0u) as Window;
            window.Visible = true;
            return;
        }

        private void OnInsertionMarkFocusLost(WindowBase sender, UIFocusChangeEventArgs args)
        {
            Window window = sender.GetChildByIndex(0u) as Window;
            window.Visible = false;
            return;
        }

        private void OnMaterialsInsertionMarkDragOver(WindowBase sender, UIDragEventArgs args)
        {
            if (this.mDragType == CASCompositorController.DragType.Material)
            {
                args.Result = true;
            }

            return;
        }

        private void OnMaterialsInsertionMarkDragDrop(WindowBase sender, UIDragEventArgs args)
        {
            if (this.mDragType != CASCompositorController.DragType.Material)
            {
                return;
            }

            if (!(args.Data is Complate))
            {
                return;
            }

            if (this.mCurrentDesignObject == null || this.mCurrentDesignObject.Processing)
            {
                return;
            }

            if (this.mMaterialSkewerSelectedPattern == -1)
            {
                return;
            }

            Audio.StartSound("ui_style_plop");
            // Insertion marks have their own ID base. Mark n sits before slot n.
            int num = (int)(sender.ID - 78081u);
            // This is a reorder only when the drag came from a slot of the current object. Slots
            // between the source and the mark shift by one toward the source, and the dragged
            // material fills the freed slot. Moving slot 0 to mark 3 gives slots 1 and 2 moving
            // into 0 and 1, and the material landing in 2.
            if (this.mDraggedPatternIndex != -1 && this.mDraggedPatternObject.MatchesCurrent())
            {
                if (this.mDraggedPatternIndex < num)
                {
                    for (int i = this.mDraggedPatternIndex; i < num; i++)
                    {
                        if (i == num - 1)
                        {
                            foreach (string key in this.mMaterialsRedirector[i])
                            {
                                Complate complate = ((Complate)args.Data).Clone() as Complate;
                                this.mCurrentPreset.Value[key] = complate;
                            }
                        }
                        else
                        {
                            foreach (string key2 in this.mMaterialsRedirector[i])
                            {
                                // Each slot reads its neighbour's material before that neighbour
                                // is overwritten, so the walk direction must go away from the
                                // source.
                                Complate complate2 = this.mCurrentPreset.Value[this.mMaterialsRedirector[i + 1][0]].Clone() as Complate;
                                this.mCurrentPreset.Value[key2] = complate2;
                            }
                        }
                    }

                    this.mCurrentDesignObject.CommitPreset(this.mCurrentPreset, true);
                    this.UpdateMaterialSkewerThumbnails();
                }
                else if (this.mDraggedPatternIndex > num)
                {
                    for (int j = this.mDraggedPatternIndex; j >= num; j--)
                    {
                        if (j == num)
                        {
                            foreach (string key3 in this.mMaterialsRedirector[j])
                            {
                                Complate complate3 = ((Complate)args.Data).Clone() as Complate;
                                this.mCurrentPreset.Value[key3] = complate3;
                            }
                        }
                        else
                        {
                            foreach (string key4 in this.mMaterialsRedirector[j])
                            {
                                Complate complate4 = this.mCurrentPreset.Value[this.mMaterialsRedirector[j - 1][0]].Clone() as Complate;
                                this.mCurrentPreset.Value[key4] = complate4;
                            }
                        }
                    }

                    this.mCurrentDesignObject.CommitPreset(this.mCurrentPreset, true);
                    this.UpdateMaterialSkewerThumbnails();
                }
            }
            else
            {
                // A drop from the bin inserts the material. Slots from the mark to the end shift
                // right, with the last slot dropped, and the material goes in at the mark. The
                // count is limited to the number of variable names so the shift stays inside the
                // redirector.
                int numPatternsInPart = CompositorUtil.GetNumPatternsInPart(this.mCurrentPreset);
                numPatternsInPart = Math.Min(numPatternsInPart, this.kMaterialVariableNames.Length);
                for (int k = numPatternsInPart - 1; k >= num; k--)
                {
                    if (k == num)
                    {
                        foreach (string key5 in this.mMaterialsRedirector[k])
                        {
                            Complate complate5 = ((Complate)args.Data).Clone() as Complate;
                            this.mCurrentPreset.Value[key5] = complate5;
                        }
                    }
                    else
                    {
                        foreach (string key6 in this.mMaterialsRedirector[k])
                        {
                            Complate complate6 = this.mCurrentPreset.Value[this.mMaterialsRedirector[k - 1][0]].Clone() as Complate;
                            this.mCurrentPreset.Value[key6] = complate6;
                        }
                    }
                }

                this.mCurrentDesignObject.CommitPreset(this.mCurrentPreset, true);
                this.UpdateMaterialSkewerThumbnails();
            }

            return;
        }

        private void OnColorsInsertionMarkDragOver(WindowBase sender, UIDragEventArgs args)
        {
            if (this.mDragType == CASCompositorController.DragType.Color)
            {
                args.Result = true;
            }

            return;
        }
    }
}
