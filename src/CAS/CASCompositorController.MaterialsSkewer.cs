/*
 * Runs the materials skewer, a row of four pattern slots in the compositor window. It handles
 * selecting a slot, dragging materials, colors or a whole preset onto or out of the slots,
 * reordering slots through insertion markers, collapsing duplicate slots, and keeping the
 * materials bin selection and the color swatches in step with the selected slot. Slots map to
 * preset entries through mMaterialsRedirector: each slot has a list of keys into
 * mCurrentPreset.Value, and the first key stands for the slot. A click selects a slot at once
 * through MaterialSelect and schedules StartMaterialDrag after kPickupDelay. Clicks made while the
 * design object is Processing are stored and applied later by OnTick.
 */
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
        /// Selected slot index, where -1 means no slot is selected. The setter keeps the
        /// pattern-line windows and slot buttons consistent with the stored index.
        /// </summary>
        private int MaterialSkewerSelectedPattern
        {
            get {
                // The getter maps -1, or any other negative value, to 0. Callers that index
                // mMaterialsSkewerPatternWindow through this property therefore always get slot 0
                // rather than an invalid index. Handlers that must know whether a slot is really
                // selected read the field directly.
                return this.mMaterialSkewerSelectedPattern >= 0 ? this.mMaterialSkewerSelectedPattern : 0;
            }
            set {
                // Only the chosen slot keeps its pattern line visible. Every other slot loses both
                // its line and its button selection. The value must be from -1 to 3, because it is
                // used as an index into the four-slot arrays below.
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

                // A value of -1 leaves every button deselected and every line hidden.
                if (value >= 0)
                {
                    this.mMaterialsSkewerPatternButton[value].Selected = true;
                }

                this.mMaterialSkewerSelectedPattern = value;
            }
        }

        /// <summary>
        /// Starts dragging the whole current preset when the user presses on the preset drag area.
        /// Nothing happens unless design mode is active, a design object exists and is idle, and a
        /// slot is selected. The drag carries mCurrentPreset, and mDragType becomes Preset.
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
            // The current-part highlight is turned on only when the design object is a
            // CASCompositorObject.
            if (this.mCurrentDesignObject as CASCompositorController.CASCompositorObject != null)
            {
                Responder.Instance.CASModel.HighlightMode = CASHighlightModes.kCurrentPart;
            }

            // The slot thumbnails are copied into the cursor only for a real preset entry. For the
            // invalid entry, the cursor images keep whatever they held before.
            if (this.mCurrentPreset.Key != CompositorUtil.kInvalidPresetEntry.Key)
            {
                for (int i = 0; i < 4; i++)
                {
                    Window window = this.mMaterialsSkewerPatternWindow[i];
                    ImageDrawable imageDrawable = window.Drawable as ImageDrawable;
                    // Each slot's image goes into both rows of mCursorPresetImages at column i.
                    // Each cursor window is then invalidated so that it redraws with the new
                    // image.
                    for (int j = 0; j < 2; j++)
                    {
                        this.mCursorPresetImages[j, i].Image = imageDrawable.Image;
                        this.mCursorPresetWindows[j, i].Invalidate();
                    }
                }
            }

            // The tear graphic is hidden once the drag starts. OnPresetDragHitMove only shows it
            // again when mDragType is None.
            if (this.mPresetDragHitTear != null)
            {
                this.mPresetDragHitTear.Visible = false;
            }

            eventArgs.Handled = true;
            return;
        }

        /// <summary>
        /// Shows the tear hint while the mouse moves over the preset drag area, but only when no
        /// drag of any kind is running.
        /// </summary>
        private void OnPresetDragHitMove(WindowBase sender, UIMouseEventArgs args)
        {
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
        /// Applies work that was postponed while the design object was Processing. The whole body
        /// is skipped while it is still processing, so pending requests wait for a later tick.
        /// </summary>
        private void OnTick(WindowBase sender, UIEventArgs args)
        {
            if (!this.mDesignModeToolActive)
            {
                return;
            }

            if (!this.mCurrentDesignObject.Processing)
            {
                // A running pattern-update timer past kPatternUpdateInterval takes priority. It
                // applies the color and returns early, which keeps any pending material or color
                // selection for a later tick.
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

                // Resets the pending markers. -2 means no color is pending, which keeps it
                // distinct from -1, the value that requests the palette. -1 means no material is
                // pending.
                this.mColorToSelect = -2;
                this.mMaterialToSelect = -1;
            }
            return;
        }

        /// <summary>
        /// Handles a drop onto a slot. A Complate replaces the slot's material and resets the color
        /// selection. A Color or Color[] recolors the slot and keeps the color selection. The bin
        /// selection and the color swatches are refreshed afterwards, for any kind of data.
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

            bool resetColorSelection = false;
            if (args.Data is Complate)
            {
                Complate complate = args.Data as Complate;
                // The slot index is the sender's ID minus 77834, so the slot windows need
                // consecutive IDs. Example: ID 77836 gives slot 2.
                int slotIndex = (int)(sender.ID - 77834u);
                // mDraggedPatternIndex is set by StartMaterialDrag. Dropping a material back on
                // its source slot therefore makes no sound.
                if (slotIndex != this.mDraggedPatternIndex)
                {
                    Audio.StartSound("ui_style_plop");
                }

                this.ApplyMaterial(complate, slotIndex, true, true);
                this.mDragType = CASCompositorController.DragType.Material;
                resetColorSelection = true;
            }
            else if (args.Data is Color)
            {
                Audio.StartSound("ui_style_plop");
                int slotIndex = (int)(sender.ID - 77834u);
                this.ApplyMaterial((Color)args.Data, slotIndex, true, true);
            }
            else if (args.Data is Color[])
            {
                Audio.StartSound("ui_style_plop");
                int slotIndex = (int)(sender.ID - 77834u);
                this.ApplyMaterial((Color[])args.Data, slotIndex, true, true);
            }

            this.SelectCurrentMaterialInBin();
            this.RepopulateColors(resetColorSelection);
            return;
        }

        /// <summary>
        /// Shows the material insertion markers when a Complate hovers over the skewer area. It
        /// does not set args.Result, so this area itself does not accept the drop.
        /// </summary>
        private void OnMaterialsSkewerHoverDragOver(WindowBase sender, UIDragEventArgs args)
        {
            if (args.Data is Complate)
            {
                this.mMaterialsInsertionMarkers.Visible = true;
            }

            return;
        }

        /// <summary>
        /// Accepts Complate, Color and Color[] drops on enabled slots. Any other data leaves
        /// args.Result untouched.
        /// </summary>
        private void OnMaterialsSkewerGridDragOver(WindowBase sender, UIDragEventArgs args)
        {
            if (!sender.Enabled)
            {
                return;
            }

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

            // The share dialog is queued as a one-shot simulator task instead of being run inside
            // the click handler.
            Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(this.mCurrentDesignObject.ShareDialogTask));
            return;
        }

        /// <summary>
        /// Begins dragging the material of the slot in mClickedWin. It is reached either from the
        /// delayed pickup task scheduled on mouse down, or from OnMaterialsSkewerGridMouseMove once
        /// the pointer passes the drag distance. It builds a cursor thumbnail from the slot's
        /// complate, starts the drag with DragType.Material, shades the source slot, and records
        /// the source slot and design object for a later reorder drop.
        /// </summary>
        private void StartMaterialDrag()
        {
            // When Instance is null the method returns at once, and ClearClickEvent is not called
            // on that path.
            if (Instance == null)
            {
                return;
            }

            // mClickedWin must have been set by OnMaterialsSkewerGridMouseDown. Its ID gives the
            // slot, and the slot's first redirector key gives the complate to drag.
            uint slotIndex = this.mClickedWin.ID - 77834u;
            List<string> slotKeys = this.mMaterialsRedirector[(int)slotIndex];
            string key = slotKeys[0];
            Complate complate = this.mCurrentPreset.Value[key];
            if (complate != null)
            {
                Audio.StartSound("ui_style_pickup");
                Window window = this.mMaterialsSkewerPatternWindow[(int)slotIndex];
                uint id = 0u;
                // A complate with no processed parts is processed first, so that the texture
                // compositor has data to export.
                if (complate.ProcessedParts.Length == 0)
                {
                    complate.Process();
                }

                // If no compositor is produced, id stays 0 and the cursor image is built from that
                // id.
                TextureCompositor textureCompositor = complate.CreateTextureCompositor(null, null, 0u);
                if (textureCompositor != null)
                {
                    byte[] image = textureCompositor.ExportData(null, null, null);
                    // The exported image is pushed in as the "cursor" pattern. The textures are
                    // updated, and a swatch thumbnail is made from the same bytes for the drag
                    // cursor.
                    ObjectDesigner.SetNewPattern("cursor", image);
                    ObjectDesigner.UpdateTextures();
                    id = CompositorUtil.GetPatternThumbnail(complate.Category, "cursor_swatch", image);
                }

                this.mCursorImage.Image = new UIImage(id);
                this.mCursorNoDragImage.Image = this.mCursorImage.Image;
                this.StartDragDrop(complate, 95343104u, 95343105u, true);
                this.mDragType = CASCompositorController.DragType.Material;
                window.ShadeColor = CASCompositorController.kDraggedPatternShadeColor;
                int patternIndex = 0;
                // Looks up the same window in mMaterialsSkewerPatternWindow. mDraggedPatternIndex
                // becomes the first index holding it, which is normally slotIndex.
                // mDraggedPatternObject records which design object the drag came from.
                while (patternIndex < this.mMaterialsSkewerPatternWindow.Length)
                {
                    if (this.mMaterialsSkewerPatternWindow[patternIndex] == window)
                    {
                        this.mDraggedPatternIndex = patternIndex;
                        this.mDraggedPatternObject = this.mCurrentDesignObject;
                        break;
                    }

                    patternIndex++;
                }
            }

            this.ClearClickEvent();
            return;
        }

        /// <summary>
        /// Makes a slot the selected one and syncs the rest of the panel to it. immediate is true
        /// for a direct click, which plays the click sound. It is false when OnTick replays a
        /// deferred click, whose sound already played on mouse down. The selected index must be set
        /// before RepopulateColors and UpdateFilter, because both read the slot through
        /// MaterialSkewerSelectedPattern.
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
            // A true result means the bin filter changed, so the bin grid is cleared and rebuilt.
            // Otherwise the window is enabled and the existing grid only has its selection
            // updated.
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

        /// <summary>
        /// Handles a press on a slot. With no design object or no selected slot, the event is only
        /// swallowed, and only if the slot is enabled.
        /// </summary>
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

            // While the object is Processing, the slot is remembered in mMaterialToSelect for
            // OnTick to select later. The click sound plays now, because the deferred
            // MaterialSelect call runs silently.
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

            // A left press on an enabled button records the window and the screen position, and
            // selects the slot at once. It then schedules StartMaterialDrag after kPickupDelay
            // seconds. The mouse capture keeps move and up events coming to this slot even when
            // the pointer leaves it. Other mouse keys fall through without being handled.
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft && (sender as Button).Enabled)
            {
                this.mClickedWin = sender;
                this.mMouseClickPos = sender.WindowToScreen(eventArgs.MousePosition);
                this.MaterialSelect((int)(this.mClickedWin.ID - 77834u), true);
                this.mPickupScript = Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(this.StartMaterialDrag, StopWatch.TickStyles.Seconds, CASCompositorController.kPickupDelay));
                UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
                eventArgs.Handled = true;
                return;
            }

            return;
        }

        /// <summary>
        /// While a click is pending, moving far enough starts the drag early, without waiting for
        /// the pickup delay. In every case the hovered slot's material is highlighted on the design
        /// object.
        /// </summary>
        private void OnMaterialsSkewerGridMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (this.mMouseClickPos != kInvalidMousePos && this.mClickedWin != null)
            {
                Vector2 vector = sender.WindowToScreen(eventArgs.MousePosition);
                // Squared distances are compared, so no square root is needed. Example: a press at
                // (100,100) and a move to (103,104) gives 9 + 16 = 25. The drag starts when 25
                // exceeds kMouseDragDistanceSquared.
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
            // A left release ends the capture taken on mouse down and clears the pending click.
            // Releases of other keys are only swallowed on enabled slots.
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
            // Passing -1 clears the highlight set during mouse move.
            this.mCurrentDesignObject.HighlightMaterial(-1);
            return;
        }

        /// <summary>
        /// Handles both collapse buttons. The collapse buttons are disabled first, so no second
        /// click can start while this one is handled. mMaterialsSkewerCollapsed is true only when
        /// the sender's ID is 77828.
        /// </summary>
        private void OnCollapseButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            this.CollapseButtonsEnabled = false;
            uint id = sender.ID;
            this.mMaterialsSkewerCollapsed = (id == 77828u);
            this.mCollapseClicked = true;
            // A collapse request with no duplicate slots cannot be done. It shows the collapse
            // window instead and re-enables the buttons. Every other case queues the thumbnail
            // update task, and the buttons stay disabled on that path.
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

        /// <summary>
        /// Write-only switch that enables or disables all four collapse icons and the collapse
        /// button together.
        /// </summary>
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
        /// True when any two non-empty slots hold the same material by SameComplate. filledSlotCount counts the
        /// non-empty slots already seen and is compared against redirector indices, so empty slots
        /// are assumed to come after the filled ones.
        /// </summary>
        private bool IsCollapseable()
        {
            int filledSlotCount = 0;
            List<string>[] redirectors = this.mMaterialsRedirector;
            for (int i = 0; i < redirectors.Length; i++)
            {
                List<string> slotKeys = redirectors[i];
                if (slotKeys.Count != 0)
                {
                    string key = slotKeys[0];
                    Complate complate = this.mCurrentPreset.Value[key];
                    int earlierSlot = 0;
                    // Example: with slots 0 and 1 filled and slots 2 and 3 empty, slot 0 has
                    // nothing to compare against. Slot 1 is compared with slot 0 only. A match
                    // returns true; otherwise the method returns false after the last slot.
                    while (earlierSlot < filledSlotCount)
                    {
                        List<string> earlierSlotKeys = this.mMaterialsRedirector[earlierSlot];
                        if (earlierSlotKeys.Count > 0)
                        {
                            key = earlierSlotKeys[0];
                            Complate complate2 = this.mCurrentPreset.Value[key];
                            if (CASCompositorController.SameComplate(complate, complate2))
                            {
                                return true;
                            }
                        }

                        earlierSlot++;
                    }

                    filledSlotCount++;
                }
            }

            return false;
        }

        /// <summary>
        /// Points the material combo box at a category. An entry whose tag equals newCategory wins.
        /// An entry tagged "Miscellaneous" is used only if no match was found before it in the
        /// list, and a later exact match still overrides it. Example: with tags [A, Miscellaneous,
        /// B] and newCategory C, Miscellaneous is chosen. With newCategory B, B is chosen. If
        /// several entries match, the last one wins.
        /// </summary>
        private bool SetFilter(string newCategory)
        {
            // EntryTags is indexed with the count from ValueList, so both lists must be at least
            // this long.
            int count = this.mMaterialComboBox.ValueList.Count;
            int selection = -1;
            for (int i = 0; i < count; i++)
            {
                string entryTag = this.mMaterialComboBox.EntryTags[i] as string;
                if (newCategory == entryTag)
                {
                    selection = i;
                    this.mCurrentFilter = entryTag;
                }

                if (entryTag == "Miscellaneous" && selection == -1)
                {
                    selection = i;
                    this.mCurrentFilter = entryTag;
                }
            }

            // Returns false only when neither the category nor "Miscellaneous" exists. In that
            // case the combo box and mCurrentFilter stay unchanged.
            if (selection != -1)
            {
                this.mMaterialComboBox.CurrentSelection = (uint)selection;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when the bin grid must be rebuilt for the selected slot's material. That
        /// happens when the filter button had to be turned off, or when the filter was switched to
        /// the material's category. It returns false for a slot with no keys.
        /// </summary>
        private bool UpdateFilter()
        {
            bool result = false;
            List<string> slotKeys = this.mMaterialsSkewerPatternWindow[this.MaterialSkewerSelectedPattern].Tag as List<string>;
            if (slotKeys != null)
            {
                if (slotKeys.Count > 0)
                {
                    if (this.mFilterButton.Selected)
                    {
                        this.mFilterButton.Selected = false;
                        result = true;
                    }

                    string key = slotKeys[0];
                    Complate complate = this.mCurrentPreset.Value[key];
                    // The filter is switched only when the material does not fit the current
                    // filter and its category is not "Old". SetFilter must also find a combo entry
                    // for that category.
                    if (!this.PatternFitsFilter(complate.Category, false) && complate.Category != "Old" && this.SetFilter(complate.Category))
                    {
                        return true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the four color swatches and the color picker from the selected slot's material.
        /// The pattern colors are stored in mSavedColors, which must have room for every color.
        /// With zero colors, the swatch block is skipped and the swatches keep their earlier state.
        /// A slot without keys instead clears every swatch and resets the color index.
        /// </summary>
        private void RepopulateColors(bool resetSelection)
        {
            List<string> slotKeys = this.mMaterialsSkewerPatternWindow[this.MaterialSkewerSelectedPattern].Tag as List<string>;
            if (slotKeys != null)
            {
                if (slotKeys.Count > 0)
                {
                    string key = slotKeys[0];
                    Complate complate = this.mCurrentPreset.Value[key];
                    Color[] patternColors = CompositorUtil.GetPatternColors(complate);
                    this.mSavedColors[0] = new Vector3(0f, 0f, 0f);
                    for (int i = 0; i < patternColors.Length; i++)
                    {
                        this.mSavedColors[i] = CompositorUtil.ColorToVector3(patternColors[i]);
                    }

                    ResourceKey.CreateUILayoutKey("ColorsGridItem", 0u);
                    this.mNumPatternColors = patternColors.Length;
                    uint colorIndex = 0u;
                    if (this.mNumPatternColors > 0)
                    {
                        this.mColorsDragButton.Visible = true;
                        this.mTab3Button.Enabled = true;
                        this.mTab4Button.Enabled = true;
                        // Example with 2 colors: swatches 0 and 1 take the colors and show
                        // brackets. Swatch 2 is disabled and its bracket marks the spot after the
                        // last color. Swatch 3 is disabled with no bracket. With 1 color, every
                        // swatch takes the else branch, so no brackets show, and thumb 0 still
                        // shows color 0.
                        while (colorIndex < 4u)
                        {
                            this.mColorsPopupButton[(int)colorIndex].Enabled = true;
                            Window window = this.mColorsPopupWindow[(int)colorIndex];
                            if (colorIndex < this.mNumPatternColors && this.mNumPatternColors > 1)
                            {
                                this.mMultiColorsThumb[(int)colorIndex].ShadeColor = patternColors[(int)colorIndex];
                                window.ShadeColor = patternColors[(int)colorIndex];
                                if (this.mNumPatternColors > 1)
                                {
                                    this.mColorInsertionBrackets[(int)colorIndex].Visible = true;
                                }
                                else
                                {
                                    this.mColorInsertionBrackets[(int)colorIndex].Visible = false;
                                }
                            }
                            else
                            {
                                window.ShadeColor = new Color(0u);
                                this.mColorsPopupButton[(int)colorIndex].Enabled = false;
                                if (colorIndex == this.mNumPatternColors && this.mNumPatternColors > 1)
                                {
                                    this.mColorInsertionBrackets[(int)colorIndex].Visible = true;
                                }
                                else
                                {
                                    this.mColorInsertionBrackets[(int)colorIndex].Visible = false;
                                }

                                if (colorIndex == 0u)
                                {
                                    this.mMultiColorsThumb[(int)colorIndex].ShadeColor = patternColors[(int)colorIndex];
                                }
                                else
                                {
                                    this.mMultiColorsThumb[(int)colorIndex].ShadeColor = new Color(0u);
                                }
                            }

                            colorIndex += 1u;
                        }

                        // The fifth bracket, after swatch 3, is shown only when all four colors
                        // are used.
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

                    // With no color selected, the picker shows the first saved color.
                    int pickerColorIndex = this.SelectedColorIndex;
                    if (pickerColorIndex == -1)
                    {
                        pickerColorIndex = 0;
                    }

                    this.mColorPickerColor = this.mSavedColors[pickerColorIndex];
                    this.mMaterialsColorPicker.StartingColor = this.mSavedColors[pickerColorIndex];
                    this.mMaterialsColorPicker.Color = this.mSavedColors[pickerColorIndex];
                    // Each component is scaled by 255 and truncated. Example: (1.0, 0.5, 0.0)
                    // becomes 255, 127, 0, so the hex caption is "ff7f00".
                    this.mMaterialsColorHex.Caption = string.Format("{0:x2}{1:x2}{2:x2}", (int)(this.mColorPickerColor.x * 255f), (int)(this.mColorPickerColor.y * 255f), (int)(this.mColorPickerColor.z * 255f));
                    this.mMaterialsColorRed.Caption = ((int)(this.mColorPickerColor.x * 255f)).ToString();
                    this.mMaterialsColorGreen.Caption = ((int)(this.mColorPickerColor.y * 255f)).ToString();
                    this.mMaterialsColorBlue.Caption = ((int)(this.mColorPickerColor.z * 255f)).ToString();
                    return;
                }
            }

            // No material in the selected slot: all four swatches are disabled and cleared, and
            // brackets 0 to 3 are hidden. Bracket 4 is not touched here.
            uint swatchIndex;
            for (swatchIndex = 0u; swatchIndex < 4u; swatchIndex += 1u)
            {
                this.mColorsPopupButton[(int)swatchIndex].Enabled = false;
                this.mColorsPopupWindow[(int)swatchIndex].ShadeColor = new Color(0u);
                this.mColorInsertionBrackets[(int)swatchIndex].Visible = false;
                this.mMultiColorsThumb[(int)swatchIndex].ShadeColor = new Color(0u);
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
        /// Finds the selected slot's material in the bin grid and selects that cell. Cells hold
        /// either a Complate or a ResourceKey that is converted through ColorInfo. The scan goes
        /// column by column, and within a column row by row. When nothing matches, changeTemp
        /// decides whether a temporary custom item is added. Materials outside the current filter
        /// clear the bin selection, unless the filter is "Favorite".
        /// </summary>
        private void SelectCurrentMaterialInBin(bool changeTemp)
        {
            List<string> slotKeys = this.mMaterialsSkewerPatternWindow[this.MaterialSkewerSelectedPattern].Tag as List<string>;
            if (slotKeys != null)
            {
                if (slotKeys.Count > 0)
                {
                    string key = slotKeys[0];
                    Complate complate = this.mCurrentPreset.Value[key];
                    if (complate != null)
                    {
                        if (this.PatternFitsFilter(complate.Category, false) || this.mCurrentFilter == "Favorite")
                        {
                            int columnCount = this.mMaterialsWindowGrid.InternalGrid.ColumnCount;
                            int rowCount = this.mMaterialsWindowGrid.InternalGrid.RowCount;
                            int column = 0;
                            while (column < columnCount)
                            {
                                int row = 0;
                                while (row < rowCount)
                                {
                                    object cellTag = this.mMaterialsWindowGrid.InternalGrid.CellTags[column, row];
                                    Complate complate2 = cellTag as Complate;
                                    if (complate2 == null && cellTag is ResourceKey)
                                    {
                                        ResourceKey key2 = (ResourceKey)cellTag;
                                        ColorInfo key3 = ColorInfo.FromResourceKey(key2);
                                        complate2 = CompositorUtil.ColorInfoToComplate(key3);
                                        // Trash and share are set for each cell visited. When a
                                        // match returns, they therefore reflect the matching cell.
                                        // Only user ColorInfo presets enable them. Under the
                                        // "Favorite" filter, share also needs FavoriteContentType
                                        // 4.
                                        this.mMaterialsTrashButton.Enabled = ObjectDesigner.IsUserColorInfoPreset((ResourceKey)cellTag);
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

                                    // On a match, the cell is selected and any temporary item is
                                    // removed. The view scrolls to the cell depending on whether
                                    // the bin window is visible. Save is disabled because the
                                    // material already exists in the bin. The icon child with ID
                                    // 34 supplies mLastSelectedType.
                                    if (complate2 != null && CASCompositorController.SameComplate(complate2, complate))
                                    {
                                        this.mMaterialsWindowGrid.InternalGrid.SetSelection(column, row);
                                        this.mMaterialsWindowGrid.RemoveTempItem();
                                        this.mMaterialsWindowGrid.ShowSelectedItem(!this.mMaterialsBinWindow.Visible);
                                        this.mMaterialsSaveButton.Enabled = false;
                                        if (this.mCurrentFilter == "Favorite")
                                        {
                                            this.mMaterialsFavoriteButton.Enabled = false;
                                        }

                                        WindowBase cellWindow = this.mMaterialsWindowGrid.InternalGrid.GetCellWindow(column, row);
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

                                    row++;
                                }

                                column++;
                            }

                            // No cell matched. With changeTemp, the material is shown as a
                            // temporary custom item. Without it, only the buttons are set and the
                            // grid is left unchanged.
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
        /// Shows the selected slot's material as a temporary grid item so that it can be saved. The
        /// item is built only when none exists yet: its thumbnail copies the slot window's image
        /// and takes a fixed shade color. Every call then enables save and favorite, disables trash
        /// and share, and sets mLastSelectedType to 4.
        /// </summary>
        private void AddCustomMaterial()
        {
            if (!this.mMaterialsWindowGrid.HasTempItem)
            {
                ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("MaterialsGridItem", 0u);
                WindowBase windowByExportID = UIManager.LoadLayout(resourceKey).GetWindowByExportID(1);
                WindowBase childByID = windowByExportID.GetChildByID(35u, false);
                childByID.Visible = true;
                Window thumbWindow = windowByExportID.GetChildByID(32u, false) as Window;
                thumbWindow.ShadeColor = new Color(2164260863u);
                ImageDrawable imageDrawable = thumbWindow.Drawable as ImageDrawable;
                Window slotWindow = this.mMaterialsSkewerPatternWindow[this.MaterialSkewerSelectedPattern];
                ImageDrawable imageDrawable2 = slotWindow.Drawable as ImageDrawable;
                imageDrawable.Image = imageDrawable2.Image;
                thumbWindow.Invalidate();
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
        /// Treats two complates as the same material when they have the same Key and the same
        /// variables in the same order. Types and names must match. Floats and colors may differ by
        /// up to 0.005 per value; variables of other types are compared by type and name only.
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
                int variableCount = complateA.Variables.Length;
                result = variableCount == complateB.Variables.Length;
                if (result)
                {
                    for (int i = 0; i < variableCount; i++)
                    {
                        if (complateA.Variables[i].Type != complateB.Variables[i].Type)
                        {
                            return false;
                        }

                        if (complateA.Variables[i].Name != complateB.Variables[i].Name)
                        {
                            return false;
                        }

                        // A negative float has 1 added before the comparison, so -0.25 counts as
                        // 0.75. Example: -0.1 and 0.9 are equal, and 0.3 and 0.304 are equal since
                        // the difference is 0.004.
                        if (complateA.Variables[i].Type == "float")
                        {
                            float valueA = float.Parse(complateA.Variables[i].Value);
                            if (valueA < 0f)
                            {
                                valueA = 1f + valueA;
                            }

                            float valueB = float.Parse(complateB.Variables[i].Value);
                            if (valueB < 0f)
                            {
                                valueB = 1f + valueB;
                            }

                            float difference = valueA - valueB;
                            if (Math.Abs(difference) > 0.005)
                            {
                                return false;
                            }
                        }
                        else if (complateA.Variables[i].Type == "color")
                        {
                            // Color values are read as comma-separated text, and only the first
                            // three components are compared.
                            string[] components = complateA.Variables[i].Value.Split(new char[]
                            {
                                ','
                            });
                            Vector3 colorA = new Vector3(float.Parse(components[0]), float.Parse(components[1]), float.Parse(components[2]));
                            components = complateB.Variables[i].Value.Split(new char[]
                            {
                                ','
                            });
                            Vector3 colorB = new Vector3(float.Parse(components[0]), float.Parse(components[1]), float.Parse(components[2]));
                            if (Math.Abs(colorA.x - colorB.x) > 0.005)
                            {
                                return false;
                            }

                            if (Math.Abs(colorA.y - colorB.y) > 0.005)
                            {
                                return false;
                            }

                            if (Math.Abs(colorA.z - colorB.z) > 0.005)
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
        /// Compares two preset entries by their dictionaries only; the outer string keys are
        /// ignored. Equal counts, plus every key of A being present in B, mean both entries have
        /// the same key set. The complates under each key must then match by SameComplate.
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

        /// <summary>
        /// Exact, case-sensitive membership test against kMaterialVariableNames.
        /// </summary>
        private bool ValidVariable(string testString)
        {
            string[] variableNames = this.kMaterialVariableNames;
            for (int i = 0; i < variableNames.Length; i++)
            {
                string variableName = variableNames[i];
                if (testString == variableName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Shows the insertion mark's first child, its highlight, while the mark has focus.
        /// OnInsertionMarkFocusLost hides it again.
        /// </summary>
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

        /// <summary>
        /// Insertion marks between slots accept only material drags.
        /// </summary>
        private void OnMaterialsInsertionMarkDragOver(WindowBase sender, UIDragEventArgs args)
        {
            if (this.mDragType == CASCompositorController.DragType.Material)
            {
                args.Result = true;
            }

            return;
        }

        /// <summary>
        /// Drops a material between slots. When the drag came from a slot of this same design
        /// object, the slots are reordered. Otherwise the material is inserted and later slots
        /// shift right. Every key in a slot's redirector list gets its own clone, so no two keys
        /// share one Complate instance.
        /// </summary>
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
            // The insertion index is the sender's ID minus 78081. Marker k sits before slot k.
            int insertionIndex = (int)(sender.ID - 78081u);
            if (this.mDraggedPatternIndex != -1 && this.mDraggedPatternObject.MatchesCurrent())
            {
                // Moving right shifts the slots between the source and the marker one step left,
                // then puts the dragged material just before the marker. Example: source 0 and
                // marker 3 give slot0←slot1, slot1←slot2, slot2←dragged. The ascending order reads
                // slot i+1 before it is overwritten.
                if (this.mDraggedPatternIndex < insertionIndex)
                {
                    for (int i = this.mDraggedPatternIndex; i < insertionIndex; i++)
                    {
                        if (i == insertionIndex - 1)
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
                                Complate complate2 = this.mCurrentPreset.Value[this.mMaterialsRedirector[i + 1][0]].Clone() as Complate;
                                this.mCurrentPreset.Value[key2] = complate2;
                            }
                        }
                    }

                    this.mCurrentDesignObject.CommitPreset(this.mCurrentPreset, true);
                    this.UpdateMaterialSkewerThumbnails();
                }
                else if (this.mDraggedPatternIndex > insertionIndex)
                {
                    for (int j = this.mDraggedPatternIndex; j >= insertionIndex; j--)
                    {
                        if (j == insertionIndex)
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
                // The shift is limited to the slots the part uses, capped by
                // kMaterialVariableNames.Length. The last slot's old material is dropped. Example:
                // with 3 patterns and marker 1, slot2←slot1 and slot1←dragged. A marker at or past
                // the last pattern skips the loop, but the preset is still committed and the
                // thumbnails refreshed.
                int numPatternsInPart = CompositorUtil.GetNumPatternsInPart(this.mCurrentPreset);
                numPatternsInPart = Math.Min(numPatternsInPart, this.kMaterialVariableNames.Length);
                for (int k = numPatternsInPart - 1; k >= insertionIndex; k--)
                {
                    if (k == insertionIndex)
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

        /// <summary>
        /// Color insertion marks accept only color drags.
        /// </summary>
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
