/*
 * Builds and updates the layer list and colour swatches of the pelt editor, and passes each edit
 * to the CAS model as a preset string or a pelt request. Each layer's settings live in a Complate
 * looked up by the preset entry's key; helpers read and write its variables (Name, Linked, ColorN,
 * ColorN Enabled, Opacity, Rotation) and commit the result through RequestCommitPresetToPart.
 * mLinkedCompParts holds the layers flagged Linked; mLayersAreLinked tracks whether the selected
 * layer is one of them, which picks the colour preset set and the colour path (a hue shift over
 * all linked parts, or a direct colour write). Add, copy and erase handlers renumber mane layers,
 * rebuild or re-sort mLayerGrid, restore the selection and then call AddTempItem.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.Metadata;
using Sims3.UI.CAS;

namespace Sims3.UI.CAS.CAP
{
    public partial class CAPCCMAdvanced : Window, ICASUINode
    {
        /// <summary>
        /// Fills a layer cell from a part and its preset. A blank part shows no thumbnail,
        /// swatches, name or link button, and its dragger ignores the mouse. When isCursor is true
        /// the name step is skipped, so no tooltip is set and Blank is not touched.
        /// </summary>
        private void PopulateLayerWindow(WindowBase win, ComparableCASPart part, KeyValuePair<string, Dictionary<string, Complate>> preset, bool isCursor)
        {
            string name;
            if (!isCursor)
            {
                // Blank is only ever set to true here, never cleared, so a part keeps its Blank
                // flag across later calls.
                name = ExtractName(preset);
                if (name == kBlankName)
                {
                    part.Blank = true;
                }
                else
                {
                    // A base pelt with no stored name gets the localized base-layer caption, so
                    // its tooltip is never empty.
                    if (part.CASPart.BodyType == (BodyTypes)BodyPartIDs.BasePelt && string.IsNullOrEmpty(name))
                    {
                        name = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/CAP/CAPCCMAdvanced:BaseLayer", new object[0]);
                    }
                    win.TooltipText = name;
                }
            }
            // Read after the name step, so a part flagged blank just above is already treated as
            // blank below.
            bool blank = part.Blank;
            Window thumbnailWindow = win.GetChildByID((uint)CompWindowControls.Thumbnail, true) as Window;
            if (thumbnailWindow != null)
            {
                ImageDrawable drawable = thumbnailWindow.Drawable as ImageDrawable;
                if (drawable != null)
                {
                    if (!blank)
                    {
                        drawable.Image = GetThumbnailImage(part.CASPart);
                    }
                    else
                    {
                        drawable.Image = null;
                    }
                    thumbnailWindow.Invalidate();
                }
            }
            WindowBase colorWindow = win.GetChildByID((uint)CompWindowControls.Colors, true);
            if (colorWindow != null)
            {
                if (blank)
                {
                    colorWindow.Visible = false;
                }
                else
                {
                    colorWindow.CursorID = (uint)CursorIDs.eGrab;
                    colorWindow.Visible = true;
                    // Only enabled colours are shown; for example, with Color1 and Color3 enabled
                    // the cell shows two swatches, in that order.
                    Color[] colors = ExtractCoatColors(preset, false);
                    UpdateColors(colorWindow, colors);
                }
            }
            colorWindow = win.GetChildByID((uint)CompWindowControls.Dragger, true);
            if (colorWindow != null)
            {
                if (!blank)
                {
                    colorWindow.CursorID = (uint)CursorIDs.eGrabOpen;
                    // The base pelt can't be dragged, and neither can a cursor cell, because layer
                    // order is changed only through the other cells.
                    colorWindow.IgnoreMouse = isCursor || part.CASPart.BodyType == (BodyTypes)BodyPartIDs.BasePelt;
                }
                else
                {
                    colorWindow.IgnoreMouse = true;
                }
            }
            Button nameButton = win.GetChildByID((uint)CompWindowControls.Name, true) as Button;
            if (nameButton != null)
            {
                if (blank)
                {
                    nameButton.Visible = false;
                }
                else
                {
                    nameButton.CursorID = (uint)CursorIDs.eArrow;
                    nameButton.Visible = true;
                }
            }
            Button linkButton = win.GetChildByID((uint)CompWindowControls.Lock, true) as Button;
            if (linkButton != null)
            {
                linkButton.CursorID = (uint)CursorIDs.eArrow;
                // The link button starts unselected and hidden, and is shown only when the layer's
                // Complate has a Linked variable.
                linkButton.Selected = false;
                linkButton.Visible = false;
                if (!blank)
                {
                    Complate complate = null;
                    if (preset.Value != null && preset.Value.TryGetValue(preset.Key, out complate))
                    {
                        Complate.Variable variable = complate.FindVariable("Linked");
                        if (variable != null)
                        {
                            bool linked;
                            // If the value does not parse, TryParse leaves linked false, so the
                            // button shows as unlinked and the part is removed from the linked
                            // set.
                            bool.TryParse(variable.Value, out linked);
                            linkButton.Selected = linked;

                            if (linked)
                            {
                                // The Contains check keeps mLinkedCompParts free of duplicates
                                // when the same cell is filled again.
                                if (!mLinkedCompParts.Contains(part))
                                { mLinkedCompParts.Add(part); }
                            }
                            else
                            {
                                mLinkedCompParts.Remove(part);
                            }

                            linkButton.Visible = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wires the cell's child buttons to the shared grid and drag handlers. Each Tag is set to
        /// the cell window so a handler can find its layer from the sender.
        /// </summary>
        private void AddEvents(WindowBase win)
        {
            Button colorButton = win.GetChildByID((uint)CompWindowControls.Colors, true) as Button;
            if (colorButton != null)
            {
                colorButton.Tag = win;
                // Removing before adding means a second call on the same window doesn't attach the
                // handler twice; delegates built from the same target and method compare equal, so
                // the removal matches.
                colorButton.MouseWheel -= mLayerGrid.OnGridMouseWheel;
                colorButton.MouseWheel += mLayerGrid.OnGridMouseWheel;
                colorButton.MouseDown -= new UIEventHandler<UIMouseEventArgs>(OnColorOrPartMouseDown);
                colorButton.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnColorOrPartMouseDown);
                colorButton.MouseMove -= new UIEventHandler<UIMouseEventArgs>(OnColorOrPartMouseMove);
                colorButton.MouseMove += new UIEventHandler<UIMouseEventArgs>(OnColorOrPartMouseMove);
                colorButton.MouseUp -= new UIEventHandler<UIMouseEventArgs>(OnColorOrPartMouseUp);
                colorButton.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnColorOrPartMouseUp);
            }
            colorButton = win.GetChildByID((uint)CompWindowControls.Name, true) as Button;
            if (colorButton != null)
            {
                colorButton.Tag = win;
                colorButton.MouseWheel -= mLayerGrid.OnGridMouseWheel;
                colorButton.MouseWheel += mLayerGrid.OnGridMouseWheel;
                colorButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnLayerNameClick);
                colorButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnLayerNameClick);
            }
            // The dragger shares its down, move and up handlers with the colour swatch, so one
            // handler deals with both drag starts.
            colorButton = win.GetChildByID((uint)CompWindowControls.Dragger, true) as Button;
            if (colorButton != null)
            {
                colorButton.Tag = win;
                colorButton.MouseDown -= new UIEventHandler<UIMouseEventArgs>(OnColorOrPartMouseDown);
                colorButton.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnColorOrPartMouseDown);
                colorButton.MouseMove -= new UIEventHandler<UIMouseEventArgs>(OnColorOrPartMouseMove);
                colorButton.MouseMove += new UIEventHandler<UIMouseEventArgs>(OnColorOrPartMouseMove);
                colorButton.MouseUp -= new UIEventHandler<UIMouseEventArgs>(OnColorOrPartMouseUp);
                colorButton.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnColorOrPartMouseUp);
                colorButton.MouseWheel -= mLayerGrid.OnGridMouseWheel;
                colorButton.MouseWheel += mLayerGrid.OnGridMouseWheel;
            }
            colorButton = win.GetChildByID((uint)CompWindowControls.Lock, true) as Button;
            if (colorButton != null)
            {
                colorButton.Tag = win;
                colorButton.MouseWheel -= mLayerGrid.OnGridMouseWheel;
                colorButton.MouseWheel += mLayerGrid.OnGridMouseWheel;
                colorButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnLayerLinkClick);
                colorButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnLayerLinkClick);
            }
        }

        /// <summary>
        /// Loads the dedicated base-pelt cell layout and adds it to the grid, with the part as its
        /// tag.
        /// </summary>
        private void AddBasePart(ComparableCASPart part, KeyValuePair<string, Dictionary<string, Complate>> preset)
        {
            ResourceKey key = ResourceKey.CreateUILayoutKey("CAPBasePeltLayerItem", 0);
            WindowBase layerItem = UIManager.LoadLayout(key).GetWindowByExportID(1);
            PopulateLayerWindow(layerItem, part, preset, false);
            mLayerGrid.AddItem(new ItemGridCellItem(layerItem, part));
        }

        /// <summary>
        /// Rebuilds the colour preset grid. Linked layers get the colour-shift layout and
        /// Skin-category presets; unlinked layers get the hair preset layout and Hair-category
        /// presets.
        /// </summary>
        private void PopulateColors()
        {
            ResourceKey hairLayoutKey = ResourceKey.CreateUILayoutKey("TinyHairColorPresetGridItem", 0);
            if (mLayersAreLinked)
            {
                hairLayoutKey = ResourceKey.CreateUILayoutKey("TinyHairColorShiftGridItem", 0);
            }
            mColorsGrid.Clear();
            List<ResourceKey> motifs = Responder.Instance.CASModel.GetMakeupColorPresets();
            int filteredCount = 0;
            foreach (ResourceKey motif in motifs)
            {
                ColorInfo colorInfo = ColorInfo.FromResourceKey(motif);
                if (mLayersAreLinked)
                {
                    if (colorInfo.UsageSubCategory != ColorInfo.eUsageSubCategory.Skin)
                    {
                        continue;
                    }
                }
                else
                {
                    if (colorInfo.UsageSubCategory != ColorInfo.eUsageSubCategory.Hair)
                    {
                        continue;
                    }
                }
                // Custom content that the filter hides is still added to the grid; it is only
                // counted, and the count goes on the grid's Tag.
                ResourceKeyContentCategory contentType = UIUtils.GetCustomContentType(motif);
                if (UIUtils.IsCustomFiltered(contentType))
                {
                    ++filteredCount;
                }
                AddColorGridItem(mColorsGrid, hairLayoutKey, motif, colorInfo, contentType);
            }
            mColorsGrid.Tag = filteredCount;
            // Runs last, after the grid is fully built, so the preset that matches the selected
            // layer can be found and highlighted.
            ReselectCurrentHairPresetItem();
        }

        /// <summary>
        /// The cell tag is the preset ResourceKey; ReselectCurrentHairPresetItem casts it back to
        /// read the preset's colours.
        /// </summary>
        private void AddColorGridItem(ItemGrid grid, ResourceKey layoutKey, ResourceKey preset, ColorInfo info, ResourceKeyContentCategory contentType)
        {
            WindowBase item = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1);
            if (item != null)
            {
                Window colors = item.GetChildByID((uint)CompWindowControls.PresetColors, true) as Window;
                UpdateColors(colors, info.Colors);
                // The cast result is used without a null check, so every preset layout must
                // contain a Pack icon.
                CustomContentIcon packIcon = item.GetChildByID((uint)CompWindowControls.Pack, true) as CustomContentIcon;
                packIcon.Ep5AsBase = true;
                packIcon.ContentType = contentType;
                grid.AddItem(new ItemGridCellItem(item, preset));
            }
        }

        /// <summary>
        /// Shows up to four swatch children, Color1 through Color1 + 3, and tints each one with the
        /// matching colour. For example, two colours show the first two swatches and hide the last
        /// two; colours past the fourth are ignored.
        /// </summary>
        private void UpdateColors(WindowBase win, Color[] colors)
        {
            int colorCount = colors.Length;

            for (int i = 0; i < 4; ++i)
            {
                WindowBase colorGroup = win.GetChildByID((uint)CompWindowControls.Color1 + (uint)i, true);
                if (colorGroup != null)
                {
                    if (i < colorCount)
                    {
                        colorGroup.Visible = true;
                        colorGroup.ShadeColor = colors[i];
                    }
                    else
                    {
                        colorGroup.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// With no selection, or a blank selection, it just disables the delete button and leaves
        /// the grid selection unchanged.
        /// </summary>
        private void ReselectCurrentHairPresetItem()
        {
            ComparableCASPart compPart = mLayerGrid.SelectedTag as ComparableCASPart;
            if (compPart == null || compPart.Blank)
            {
                mColorDeleteButton.Enabled = false;
                return;
            }
            ReselectCurrentHairPresetItem(CompositorUtil.GetPatternsFromCASPart(compPart.CASPart));
        }

        private void ReselectCurrentHairPresetItem(KeyValuePair<string, Dictionary<string, Complate>> presetEntry)
        {
            // The selection is cleared first, so if no preset matches the layer's colours the grid
            // shows nothing selected.
            mColorsGrid.SelectedItem = -1;
            int index = 0;
            List<ItemGridCellItem> activeItems = mColorsGrid.Items;
            Color[] colors = ExtractCoatColors(presetEntry, false);
            Vector3[] vectors = new Vector3[colors.Length];
            foreach (Color col in colors)
            {
                vectors[index] = CompositorUtil.ColorToVector3(col);
                ++index;
            }
            index = 0;
            foreach (ItemGridCellItem item in activeItems)
            {
                // Grid order matches the index used for SelectedItem, so the counter tracks the
                // position of the item being tested.
                ResourceKey hairKey = (ResourceKey)item.mTag;
                ColorInfo itemColorInfo = ColorInfo.FromResourceKey(hairKey);
                // The first preset whose colours match the layer's enabled colours is selected,
                // and the loop stops there.
                if (CASMakeup.CompareColors(vectors, itemColorInfo, true))
                {
                    mColorsGrid.SelectedItem = index;
                    // Delete is enabled only when the matched preset is a user-saved colour
                    // preset.
                    bool isDeleteable = ObjectDesigner.IsUserColorInfoPreset(hairKey);
                    if (isDeleteable)
                    {
                        mColorDeleteButton.Enabled = true;
                    }
                    else
                    {
                        mColorDeleteButton.Enabled = false;
                    }
                    return;
                }
                ++index;
            }
            mColorDeleteButton.Enabled = false;
        }

        /// <summary>
        /// Applies a colour preset to the selected layer. With finalize false the change is a
        /// preview; with finalize true it also records an undo step through AddTempItem.
        /// </summary>
        private void SetCoatColors(ResourceKey key, bool finalize)
        {
            ComparableCASPart compPart = mLayerGrid.SelectedTag as ComparableCASPart;
            if (compPart == null || compPart.Blank)
            {
                return;
            }
            CASPart part = compPart.CASPart;
            ColorInfo info = ColorInfo.FromResourceKey(key);
            if (mLayersAreLinked)
            {
                // Linked layers take only the preset's first colour, turned into HSV and applied
                // as a hue shift to the selected part and every linked part.
                Vector3 colorVector = CompositorUtil.ColorToVector3(info.Colors[0]);
                Vector3 hsv = CompositorUtil.ColorShifter.ColorToHsv(colorVector);
                // Removing and then adding keeps one OnPostColorShift subscription, however many
                // previews fire before the model answers.
                Responder.Instance.CASModel.OnPresetAppliedToPart -= new PresetAppliedToPart(OnPostColorShift);
                Responder.Instance.CASModel.OnPresetAppliedToPart += new PresetAppliedToPart(OnPostColorShift);
                Responder.Instance.CASModel.RequestPeltHueShift(hsv, part, GetCurrentLinkedParts(), finalize);
                if (finalize)
                {
                    AddTempItem();
                }
            }
            else
            {
                // Looks up the selected layer's colour cell first, so its swatches can show the
                // colours that were actually committed.
                WindowBase tempColorWindow = mLayerGrid.InternalGrid.GetCellWindow(0, mLayerGrid.SelectedItem).GetChildByID((uint)CompWindowControls.Colors, true);
                KeyValuePair<string, Dictionary<string, Complate>> preset = SetCoatColors(part, info.Colors, finalize);
                if (tempColorWindow != null)
                {
                    Color[] colors = ExtractCoatColors(preset, false);
                    UpdateColors(tempColorWindow, colors);
                }
            }
        }

        /// <summary>
        /// Reads the part's preset, writes the colours into it, and commits it as a string. For an
        /// invalid part nothing is sent, and the returned entry is the default, whose dictionary is
        /// null.
        /// </summary>
        private KeyValuePair<string, Dictionary<string, Complate>> SetCoatColors(CASPart part, Color[] colors, bool finalize)
        {
            KeyValuePair<string, Dictionary<string, Complate>> presetEntry = default(KeyValuePair<string, Dictionary<string, Complate>>);
            if (part.Key != kInvalidCASPart.Key)
            {
                presetEntry = CompositorUtil.GetPatternsFromCASPart(part);
                presetEntry = InjectCoatColors(colors, presetEntry);
                string presetString = CompositorUtil.GetPresetString(presetEntry);
                Responder.Instance.CASModel.RequestCommitPresetToPart(part, presetString, finalize);
                if (finalize)
                {
                    AddTempItem();
                }
            }
            return presetEntry;
        }

        /// <summary>
        /// Writes colours into Color1 through ColorN, where N is the number of colours given.
        /// Missing variables are skipped, and the Enabled flags are not changed. For example, red,
        /// given as (1,0,0), becomes "1,0,0,1"; the fourth value is always 1.
        /// </summary>
        private static KeyValuePair<string, Dictionary<string, Complate>> InjectCoatColors(Color[] colors, KeyValuePair<string, Dictionary<string, Complate>> presetEntry)
        {
            Complate complate = null;
            // The entry's dictionary must not be null, because TryGetValue is called on it
            // directly.
            if (presetEntry.Value.TryGetValue(presetEntry.Key, out complate))
            {
                for (int i = 1; i <= colors.Length; ++i)
                {
                    string colorAlt = "Color" + i.ToString();
                    Complate.Variable variable = complate.FindVariable(colorAlt);
                    if (variable != null)
                    {
                        Vector3 coatVector = CompositorUtil.ColorToVector3(colors[i - 1]);
                        variable.Value = coatVector.x + "," + coatVector.y + "," + coatVector.z + ",1";
                    }
                }
            }
            // Process is called only when the key is in the dictionary, so complate is not null.
            if (complate != null)
            {
                complate.Process();
            }
            return presetEntry;
        }

        /// <summary>
        /// Reads up to four coat colours from the preset's ColorN variables. Without extractAll,
        /// only colours whose "ColorN Enabled" is true (in any letter case) are read; with
        /// extractAll, every colour whose Enabled variable exists is read. The result is empty when
        /// the key is missing.
        /// </summary>
        internal static Color[] ExtractCoatColors(KeyValuePair<string, Dictionary<string, Complate>> presetEntry, bool extractAll)
        {
            Complate complate = null;
            List<Color> colors = new List<Color>();
            if (presetEntry.Value.TryGetValue(presetEntry.Key, out complate))
            {
                for (int i = 1; i <= 4; ++i)
                {

                    //check if the color is enabled
                    string colorEnabled = "Color" + i.ToString() + " Enabled";

                    //get the variable from the complate that has this name
                    Complate.Variable colorVar = complate.FindVariable(colorEnabled);
                    if (colorVar != null)
                    {
                        // A missing Enabled variable skips that colour even when extractAll is
                        // true.
                        if (colorVar.Value.ToLower() == "true" || extractAll)
                        {
                            string colorAlt = "Color" + i.ToString();

                            //get the variable from the preset that contains the color.
                            colorVar = complate.FindVariable(colorAlt);
                            if (colorVar != null)
                            {
                                //convert the variable into a color
                                string[] coatColorSplit = colorVar.Value.Split(',');
                                // Only the first three comma fields are read; for example,
                                // "0.5,0.25,1,1" gives the vector (0.5, 0.25, 1).
                                Vector3 coatColorVector = new Vector3(float.Parse(coatColorSplit[0]), float.Parse(coatColorSplit[1]), float.Parse(coatColorSplit[2]));
                                colors.Add(CompositorUtil.Vector3ToColor(coatColorVector));
                            }
                        }
                    }
                }
            }
            return colors.ToArray();
        }

        /// <summary>
        /// Opacity goes to the part and, when the selected layer is linked, to every linked part.
        /// </summary>
        private void SetOpacity(CASPart part, float opacity, bool finalize)
        {
            if (part.Key == kInvalidCASPart.Key)
            {
                return;
            }
            Responder.Instance.CASModel.RequestSetPeltLayersOpacity(part, GetCurrentLinkedParts(), opacity, finalize);
        }

        /// <summary>
        /// Sends a layer rotation in degrees. A rug adds 90 degrees, and the result is wrapped once
        /// into 0 to 360. For example, 300 on a rug becomes 390 and then 30.
        /// </summary>
        private void SetRotation(CASPart part, float rotation, bool finalize)
        {
            ICASModel model = Responder.Instance.CASModel;

            if (part.Key == kInvalidCASPart.Key)
            {
                return;
            }
            // The single-argument overload gets the angle before the rug offset, which is the same
            // value UpdateFromPart later passes it.
            SetRotation(rotation);
            if (mRotateRug)
            {
                rotation = rotation + 90;
            }
            // One subtraction or addition only, so the input is expected to be within one turn of
            // the 0 to 360 range.
            if (rotation >= 360)
            {
                rotation = rotation - 360;
            }
            else if (rotation < 0)
            {
                rotation = rotation + 360;
            }
            // The current translation of the marking square, within its limits, is sent with the
            // rotation, so both travel in one request.
            model.RequestSetPeltLayersRotation(part, GetCurrentLinkedParts(), GetTranslation(mMarkingSquare.Area, mMarkingLimits), rotation, finalize);
        }

        /// <summary>
        /// Syncs the base sliders with the model. Each value is scaled linearly from its min to max
        /// range onto the slider; for example, a curl size halfway between kMinCurlSize and
        /// kMaxCurlSize sets the slider to half its MaxValue. Horses skip this, so their panel
        /// visibility is not changed.
        /// </summary>
        private void UpdateSliders()
        {
            ICASModel model = Responder.Instance.CASModel;

            if (model.Species != CASAgeGenderFlags.Horse)
            {
                mBaseSlidersPanel.Visible = true;

                mCurlSizeSlider.Value = (int)(((model.GetCurlSize() - kMinCurlSize) / (kMaxCurlSize - kMinCurlSize)) * mCurlSizeSlider.MaxValue);
                mNumCurlsSlider.Value = (int)(((model.GetNumCurls() - kMinCurls) / (kMaxCurls - kMinCurls)) * mNumCurlsSlider.MaxValue);
                ResourceKey expectedKey = model.GetFurMap();

                // The fur-map slider value is the index of the matching map; if no map matches,
                // the slider keeps its previous value.
                for (int i = 0; i < mFurMaps.Length; ++i)
                {
                    if (mFurMaps[i] == expectedKey)
                    {
                        mFurMapSlider.Value = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the editing panels for the given layer and loads its opacity and rotation into the
        /// sliders. The preset entry's dictionary must not be null for a non-blank part.
        /// </summary>
        private void UpdateFromPart(ComparableCASPart compPart, KeyValuePair<string, Dictionary<string, Complate>> presetEntry)
        {
            CASPart part = compPart.CASPart;
            if (compPart.Blank)
            {
                //handle blank cases, like clicking the First one, or the Erase Layer button.
                mColorPanel.Visible = false;
                mOpacitySlider.Visible = false;
                mRotationSlider.Visible = false;
                mBaseSlidersPanel.Visible = false;
                mMarkingSquare.Visible = false;

                // Copying stays possible only while the grid holds fewer than kMaxLayers items.
                mCopyLayerButton.Enabled = mLayerGrid.Count < kMaxLayers;
                mEraseLayerButton.Enabled = true;
                return;
            }

            //if this is the base pelt.
            if (part.BodyType == (BodyTypes)BodyPartIDs.BasePelt)
            {
                // The base pelt shows colours but has no opacity, rotation, copy or erase; its
                // base sliders panel is set by UpdateSliders.
                mColorPanel.Visible = true;
                mOpacitySlider.Visible = false;
                mRotationSlider.Visible = false;

                mCopyLayerButton.Enabled = false;
                mEraseLayerButton.Enabled = false;
            }
            else
            {
                //if it isn't the base pelt, show the layer controls and its region.
                mBaseSlidersPanel.Visible = false;
                mColorPanel.Visible = true;
                mOpacitySlider.Visible = true;

                mCopyLayerButton.Enabled = mLayerGrid.Count < kMaxLayers;
                mEraseLayerButton.Enabled = true;

                // Shows the part's own pelt region; false is passed as the second argument.
                SetRegion(part.PeltRegion, false);
            }
            Complate complate = null;
            Complate.Variable variable;
            float opacity, rotation;
            if (presetEntry.Value.TryGetValue(presetEntry.Key, out complate))
            {
                variable = complate.FindVariable("Opacity");
                if (variable != null)
                {
                    opacity = float.Parse(variable.Value);
                    // Opacity is stored as a fraction; for example, 0.5 sets the slider to half
                    // its MaxValue.
                    mOpacitySlider.Value = (int)(opacity * mOpacitySlider.MaxValue);
                }

                variable = complate.FindVariable("Rotation");
                if (variable != null)
                {
                    rotation = float.Parse(variable.Value);
                    // This undoes the 90-degree rug offset added in SetRotation. For example, a
                    // stored 30 becomes -60 and wraps to 300, so the slider sits at 300 / 360 of
                    // its MaxValue.
                    if (mRotateRug)
                    {
                        rotation = rotation - 90;
                    }
                    if (rotation >= 360)
                    {
                        rotation = rotation - 360;
                    }
                    else if (rotation < 0)
                    {
                        rotation = rotation + 360;
                    }
                    SetRotation(rotation);
                    rotation = rotation / 360;
                    mRotationSlider.Value = (int)(rotation * mRotationSlider.MaxValue);
                }
            }
            bool isPartLinked = mLinkedCompParts.Contains(compPart);
            // If linked state changed, the colour grid is rebuilt for the other preset set;
            // PopulateColors reselects on its own, so only the unchanged case reselects here.
            if (isPartLinked != mLayersAreLinked)
            {
                mLayersAreLinked = isPartLinked;
                PopulateColors();
            }
            else
            {
                ReselectCurrentHairPresetItem(presetEntry);
            }
            UpdateMapSquare(part, presetEntry);
        }

        /// <summary>
        /// Ends a mouse press: it restores the dragged window's cursor and clears the drag state.
        /// The transform square goes back to an open grab, a rotation handle goes to grab-up, and
        /// any other window has kCursorGrabDelta taken off its cursor ID when the ID is larger than
        /// that delta.
        /// </summary>
        private void ClearClickEvent()
        {
            if (mMarkingDraggingWindow != null)
            {
                if (mMarkingDraggingWindow.ID == (uint)CompWindowControls.TransformSquare)
                {
                    mMarkingDraggingWindow.CursorID = (uint)CursorIDs.eGrabOpen;
                }
                else if (mRotatingDrag)
                {
                    mMarkingDraggingWindow.CursorID = (uint)CursorIDs.eGrabUp;
                }
                else if (mMarkingDraggingWindow.CursorID > kCursorGrabDelta)
                {
                    mMarkingDraggingWindow.CursorID = mMarkingDraggingWindow.CursorID - kCursorGrabDelta;
                }
                mMarkingDraggingWindow = null;
                mRotatingDrag = false;
            }
            mMouseClickPos = kInvalidMousePos;
            // The dragged part is kept while a layer drag is still under way, so only non-layer
            // drags drop it here.
            if (!mLayerDragging)
            {
                mDraggedComparableCASPart = null;
            }
            mMarkDragging = false;
        }

        /// <summary>
        /// Registers six cursor windows from one layout, export IDs 1 to 6, as the drag and no-drag
        /// cursors for layers, colours and parts. All six share the hotspot (20, 22).
        /// </summary>
        private void InitCursors()
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CAPCCMCursors", 0);
            Layout layout = UIManager.LoadLayout(layoutKey);
            mCursorDragLayerWindow = layout.GetWindowByExportID(1);
            mCursorDragLayerWindow.Visible = true;
            UIManager.RegisterWindowCursor((uint)CursorId.LayerDrag, mCursorDragLayerWindow, new Vector2(20, 22));
            mCursorNoDragLayerWindow = layout.GetWindowByExportID(2);
            mCursorNoDragLayerWindow.Visible = true;
            UIManager.RegisterWindowCursor((uint)CursorId.LayerNoDrag, mCursorNoDragLayerWindow, new Vector2(20, 22));
            mCursorDragColorWindow = layout.GetWindowByExportID(3);
            mCursorDragColorWindow.Visible = true;
            UIManager.RegisterWindowCursor((uint)CursorId.ColorDrag, mCursorDragColorWindow, new Vector2(20, 22));
            mCursorNoDragColorWindow = layout.GetWindowByExportID(4);
            mCursorNoDragColorWindow.Visible = true;
            UIManager.RegisterWindowCursor((uint)CursorId.ColorNoDrag, mCursorNoDragColorWindow, new Vector2(20, 22));
            mCursorDragPartWindow = layout.GetWindowByExportID(5);
            mCursorDragPartWindow.Visible = true;
            UIManager.RegisterWindowCursor((uint)CursorId.PartDrag, mCursorDragPartWindow, new Vector2(20, 22));
            mCursorNoDragPartWindow = layout.GetWindowByExportID(6);
            mCursorNoDragPartWindow.Visible = true;
            UIManager.RegisterWindowCursor((uint)CursorId.PartNoDrag, mCursorNoDragPartWindow, new Vector2(20, 22));
        }

        /// <summary>
        /// Reads the layer name stored by InjectName, where each character holds one UTF-8 byte.
        /// The low byte of each character is taken and decoded as UTF-8; for example, the two
        /// characters U+00C3 U+00A9 decode to "é". It returns an empty string when the entry, its
        /// Complate, the Name variable or its value is missing.
        /// </summary>
        private string ExtractName(KeyValuePair<string, Dictionary<string, Complate>> presetEntry)
        {
            Complate complate = null;
            if (presetEntry.Value != null && presetEntry.Value.TryGetValue(presetEntry.Key, out complate))
            {
                Complate.Variable variable = complate.FindVariable("Name");
                if (variable == null)
                {
                    return string.Empty;
                }
                string hexName = variable.Value;
                if (!string.IsNullOrEmpty(hexName))
                {
                    char[] chars = hexName.ToCharArray();
                    int count = chars.Length;
                    byte[] bytes = new byte[count];
                    for (int i = 0; i < count; ++i)
                    {
                        bytes[i] = (byte)chars[i];
                    }

                    return System.Text.Encoding.UTF8.GetString(bytes);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Stores a layer name as its UTF-8 bytes, one character per byte, so ExtractName can
        /// decode it. It then reprocesses the Complate and commits the preset as final. It does
        /// nothing when the Complate has no Name variable.
        /// </summary>
        private void InjectName(KeyValuePair<string, Dictionary<string, Complate>> presetEntry, string name, CASPart part)
        {
            Complate complate = null;
            if (presetEntry.Value.TryGetValue(presetEntry.Key, out complate))
            {
                Complate.Variable variable = complate.FindVariable("Name");
                if (variable == null)
                {
                    return;
                }
                variable.Value = name;

                // For example, "é" gives the bytes 0xC3 0xA9, which are stored as two characters.
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(name);
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (byte utfByte in bytes)
                {
                    sb.Append((char)utfByte);
                }
                variable.Value = sb.ToString();
                complate.Process();
                string presetString = CompositorUtil.GetPresetString(presetEntry);
                Responder.Instance.CASModel.RequestCommitPresetToPart(part, presetString, true);
            }
        }

        /// <summary>
        /// Returns every linked part, including the selected one, only when the selected layer is
        /// itself linked; otherwise it returns an empty list, so opacity, rotation and hue requests
        /// affect the selected part alone.
        /// </summary>
        private List<CASPart> GetCurrentLinkedParts()
        {
            List<CASPart> linkedParts = new List<CASPart>();
            ComparableCASPart compPart = mLayerGrid.SelectedTag as ComparableCASPart;
            if (compPart == null || !mLinkedCompParts.Contains(compPart))
            {
                return linkedParts;
            }

            foreach (ComparableCASPart cPart in mLinkedCompParts)
            {
                linkedParts.Add(cPart.CASPart);
            }
            return linkedParts;
        }

        /// <summary>
        /// Runs once after a hue shift is applied. It refreshes the swatches of every linked layer,
        /// unsubscribes itself, and then reselects the matching colour preset.
        /// </summary>
        private void OnPostColorShift(CASPart part, string unusedPrset)
        {
            foreach (ItemGridCellItem item in mLayerGrid.Items)
            {
                ComparableCASPart itemCompPart = item.mTag as ComparableCASPart;
                if (mLinkedCompParts.Contains(itemCompPart))
                {
                    var presetDict = CompositorUtil.GetPatternsFromCASPart(itemCompPart.CASPart);
                    // extractAll is true here, so disabled colours that have an Enabled variable
                    // are shown as well.
                    UpdateColors(item.mWin, ExtractCoatColors(presetDict, true));
                }
            }
            Responder.Instance.CASModel.OnPresetAppliedToPart -= new PresetAppliedToPart(OnPostColorShift);
            ReselectCurrentHairPresetItem();
        }
        /// <summary>
        /// Inserts a new layer built from the blank-part preset, one layer above the selected one.
        /// A layer must be selected, because its CASPart is read without a null check.
        /// </summary>
        private void OnLayerAdd(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mBlankPartPreset != null)
            {
                ComparableCASPart selectedComparablePart = mLayerGrid.SelectedTag as ComparableCASPart;
                string presetString = mBlankPartPreset.mPresetString;
                KeyValuePair<string, Dictionary<string, Complate>> presetEntry = (KeyValuePair<string, Dictionary<string, Complate>>)SimBuilder.GetPresetEntryFromPresetString(presetString);

                //generate a "Duplicate"
                CASPart cClone = mBlankPartPreset.mPart;
                // The new part's layer number is the selected layer's number plus one.
                SetCASPartLayer(ref cClone, GetCASPartLayer(selectedComparablePart.CASPart) + 1);
                ComparableCASPart ccClone = new ComparableCASPart(cClone);
                Responder.Instance.CASModel.RequestAddPeltLayer(ccClone.CASPart, presetString);
                // Each mane item listed before the selected one moves up one layer. For example,
                // if the grid lists layers 3, 2, 1 with 2 selected, the new part takes 3 and the
                // old 3 becomes 4.
                foreach (ItemGridCellItem item in mLayerGrid.Items)
                {
                    ComparableCASPart itemCASPart = item.mTag as ComparableCASPart;
                    if (itemCASPart.CASPart.BodyType == (BodyTypes)BodyPartIDs.Mane)
                    {
                        if (itemCASPart.CASPart.Key == selectedComparablePart.CASPart.Key)
                        {
                            break;
                        }
                        uint partLayer = GetCASPartLayer(itemCASPart.CASPart);
                        SetCASPartLayer(ref itemCASPart.CASPart, ++partLayer);
                    }
                }

                //set the defaults and add it to the grid.
                WindowBase blankItem;
                GetLayerWindow(out blankItem);
                PopulateLayerWindow(blankItem, ccClone, presetEntry, false);
                Audio.StartSound("ui_style_pattern_expand");
                mLayerGrid.AddItem(new ItemGridCellItem(blankItem, ccClone));
                // The selection is cleared before SortGrid, then set again by tag, so it follows
                // the new layer to its sorted position.
                mLayerGrid.SelectedItem = -1;

                SortGrid();
                mLayerGrid.SelectByComparableTag(ccClone, false);
                mLayerGrid.ShowSelectedItem(true);
                UpdateFromPart(ccClone, presetEntry);
                AddTempItem();
            }
        }

        /// <summary>
        /// Duplicates the selected mane layer with its current preset. Other selections do nothing.
        /// </summary>
        private void OnLayerCopy(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            ComparableCASPart selectedComparablePart = mLayerGrid.SelectedTag as ComparableCASPart;

            if (selectedComparablePart.CASPart.BodyType == (BodyTypes)BodyPartIDs.Mane)
            {
                KeyValuePair<string, Dictionary<string, Complate>> presetEntry = CompositorUtil.GetPatternsFromCASPart(selectedComparablePart.CASPart);
                string presetString = CompositorUtil.GetPresetString(presetEntry);

                //generate a "Duplicate"
                ComparableCASPart duplicatedPart = new ComparableCASPart(selectedComparablePart.CASPart);
                Responder.Instance.CASModel.RequestAddPeltLayer(duplicatedPart.CASPart, presetString);
                ComparableCASPart finalDuplicateSpot = null;
                // The loop raises the layer of every mane item up to and including the selected
                // one, then stops. The original therefore ends one layer higher, and it is the
                // item selected after sorting.
                foreach (ItemGridCellItem item in mLayerGrid.Items)
                {
                    ComparableCASPart itemCASPart = item.mTag as ComparableCASPart;
                    if (itemCASPart.CASPart.BodyType == (BodyTypes)BodyPartIDs.Mane)
                    {
                        bool isExactSameItem = itemCASPart.CASPart.Key == selectedComparablePart.CASPart.Key;
                        uint partLayer = GetCASPartLayer(itemCASPart.CASPart);
                        SetCASPartLayer(ref itemCASPart.CASPart, ++partLayer);
                        if (isExactSameItem)
                        {
                            finalDuplicateSpot = itemCASPart;
                            break;
                        }
                    }
                }

                //set the defaults and add it to the grid.
                WindowBase duplicateLayerItem;
                GetLayerWindow(out duplicateLayerItem);
                PopulateLayerWindow(duplicateLayerItem, duplicatedPart, presetEntry, false);
                Audio.StartSound("ui_style_pattern_expand"); 
                mLayerGrid.AddItem(new ItemGridCellItem(duplicateLayerItem, duplicatedPart));
                mLayerGrid.SelectedItem = -1;

                SortGrid();
                mLayerGrid.SelectByComparableTag(finalDuplicateSpot, false);
                AddTempItem();
            }
        }

        /// <summary>
        /// Removes the selected mane layer through the model and rebuilds the grid without it.
        /// mRemovedCasPart holds the removed part during the rebuild and is reset to
        /// kInvalidCASPart afterward.
        /// </summary>
        private void OnLayerErase(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            ComparableCASPart selectedComparablePart = mLayerGrid.SelectedTag as ComparableCASPart;

            if (selectedComparablePart.CASPart.BodyType == (BodyTypes)BodyPartIDs.Mane)
            {
                Audio.StartSound("ui_style_delete");

                mRemovedCasPart = selectedComparablePart.CASPart;
                Responder.Instance.CASModel.RequestRemoveCASPart(selectedComparablePart.CASPart);

                int firstVisibleIndex = mLayerGrid.GetFirstVisibleItem();
                int previouslySelected = mLayerGrid.SelectedItem;
                // Moves the selection to the row just before the erased one; row 0 stays at 0.
                if (previouslySelected > 0)
                {
                    --previouslySelected;
                }
                
                //regenerate the look minus the selected layer.
                firstVisibleIndex += (int)mLayerGrid.VisibleRows - 2;
                firstVisibleIndex = Math.Min(mLayerGrid.Count - 2, firstVisibleIndex);
                PopulateLayerGridTask(false);
                // Selecting the scroll target and showing it scrolls the view; the real selection
                // is then set back to the earlier row.
                mLayerGrid.SelectedItem = firstVisibleIndex;
                mLayerGrid.ShowSelectedItem(true);
                mLayerGrid.SelectedItem = previouslySelected;
                mRemovedCasPart = kInvalidCASPart;
                // Calling the selection handler directly refreshes the panels for the row now
                // selected.
                OnLayerSelectionChanged(null, null);

                AddTempItem();
            }
        }
    }
}
