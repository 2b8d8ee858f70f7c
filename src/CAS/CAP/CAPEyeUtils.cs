/*
 * Static helpers that read, list, edit and save eye colour presets for the sim being edited in
 * CAS. GetEyeColorInfo loads the visible eye colour parts and the worn part with its preset.
 * PopulateEyeColorGrid then adds a swatch item for each saved preset of each part and selects the
 * one whose colours match. Colours pass between presets and Color arrays through
 * ExtractColorsFromPreset and InjectColorToPreset, which both walk the four tint variables of the
 * CasOverlayMultiTintable complate in order. The Update methods commit edited colours to the CAS
 * model, and SaveEyeColorPreset adds them as a new design preset unless they duplicate an existing
 * one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.UI.CAS;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;

using Sims3.UI;

namespace Sims3.UI.CAS.CAP
{
    public static class CAPEyeUtils
    {
        // Slots of the eye colour parts handed to the colour pickers.
        public enum EyeColorPart
        {
            Uniform,
            Iris
        }

        /// <summary>
        /// A default-constructed part that GetEyeColorInfo hands back when the sim still wears no
        /// eye colour part after initialisation.
        /// </summary>
        public static CASPart kInvalidCASPart = new CASPart();

        /// <summary>
        /// Fills all three ref arguments: the visible eye colour parts, the worn part, and a preset
        /// built from that part's current design preset. If no part is worn even after
        /// initialisation, only the part is set (to kInvalidCASPart), and the preset argument keeps
        /// whatever the caller passed in.
        /// </summary>
        public static void GetEyeColorInfo(ref ArrayList eyeColorPartsList,
                        ref CASPart currentEyeColorPart,
                        ref CASPartPreset currentEyeColorPreset)
        {
            // Get a reference to the CAS model object.
            ICASModel CASModel = Responder.Instance.CASModel;

            // Get an eye color list and a current eye color for the currently edited sim.
            eyeColorPartsList    = Responder.Instance.CASModel.GetVisibleCASParts(BodyTypes.EyeColor);
            List<CASPart> wornParts = CASModel.GetWornParts(BodyTypes.EyeColor);
            // If no part is worn, or the worn part's instance id is not among the visible parts,
            // the model initialises eye colour and the worn list is read again.
            if (wornParts.Count == 0 || !IsValidEyeColorPart(eyeColorPartsList, wornParts[0]))
            {
                Responder.Instance.CASModel.InitializeEyeColor();
                wornParts = CASModel.GetWornParts(BodyTypes.EyeColor);
            }
            // Initialisation can still leave the list empty, so the count is checked again before
            // indexing.
            if (wornParts.Count > 0)
            {
                currentEyeColorPart = wornParts[0];
                // The part is made current in ObjectDesigner before its design preset is read, the
                // same order the other methods here use before design preset calls.
                ObjectDesigner.SetCASPart(currentEyeColorPart.Key);
                // Preset id 0U is used here, whereas the grid presets take their ids from
                // PartDataGetPresetId.
                currentEyeColorPreset = new CASPartPreset(currentEyeColorPart, 0U, Responder.Instance.CASModel.GetDesignPreset(currentEyeColorPart));
            }
            else 
            {
                currentEyeColorPart = kInvalidCASPart;
            }
        }

        // Returns true if the item should be visible.
        // Returns false if the item should NOT be visible.
        public static bool PopulateEyeColorGrid(ItemGrid grid, ArrayList eyeColorPartList,
                                                CASPart currentEyeColorPart, CASPartPreset currentEyeColorPreset)
        {            
            // Stays false unless some grid item matches the current part and colours. If several
            // items match, the last match decides both the selection and the return value.
            bool bVisible = false;
            ObjectDesigner.SetCASPart(currentEyeColorPart.Key);
            KeyValuePair<string, Dictionary<string, Complate>> currentPresetEntry = (KeyValuePair<string, Dictionary<string, Complate>>)SimBuilder.GetPresetEntryFromPresetString(currentEyeColorPreset.mPresetString);
            // The current preset's colours are compared against each saved preset's colours to
            // find the item to select.
            Color[] currentPresetColors = ExtractColorsFromPreset(currentPresetEntry);

            // The grid is emptied first, so repeated calls rebuild it instead of appending to it.
            grid.Clear();
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("EyeColorMultiPresetGridItem", 0);

            // iterate over the list of Eye Color parts, adding a completely unique preset grid item each time.
            for (int partIndex = 0; partIndex < eyeColorPartList.Count; partIndex++)
            {
                CASPart part = (CASPart)eyeColorPartList[partIndex];
                
                // Determine whether the part being added is multi, or uniform. That is, does it have a "same color" for both eyes,
                // or does it have separate individual colors for each eye. The two cases actually require different UI elements
                // to be utilized, and thus specific parts must be activated and populated based on the case.
                bool bUniformEyeColorPart = IsUniformEyeColorPart(part);

                uint numPresets = CASUtils.PartDataNumPresets(part.Key);
                ArrayList presets = new ArrayList();
                // Saved presets are read by index from 0 to numPresets - 1, so a part with no
                // saved presets adds no items.
                for (uint savedPresetIndex = 0; savedPresetIndex < numPresets; savedPresetIndex++)
                {
                    CASPartPreset preset = new CASPartPreset(part, CASUtils.PartDataGetPresetId(part.Key, savedPresetIndex),
                                                             CASUtils.PartDataGetPreset(part.Key, savedPresetIndex));
                    presets.Add(preset);
                }

                for (int presetIndex = 0; presetIndex < numPresets; presetIndex++)
                {
                    CASPartPreset preset = presets[presetIndex] as CASPartPreset;                    
                    KeyValuePair<string,Dictionary<string,Complate>> presetEntry = (KeyValuePair<string,Dictionary<string,Complate>>)SimBuilder.GetPresetEntryFromPresetString(preset.mPresetString);
                    Color[] presetColors = ExtractColorsFromPreset(presetEntry);

                    // Add an instance of the grid item. The thumbnail preview for this item will automatically be generated.
                    AddPresetGridItem(grid, layoutKey, preset, part, presetColors, bUniformEyeColorPart);

                    // A match needs the same part instance id and all four extracted colours
                    // equal.
                    if (( part.Key.InstanceId == currentEyeColorPart.Key.InstanceId)
                        && ColorsMatch(currentPresetColors, presetColors))
                    {
                        // Selects the grid's last item at the time of the match.
                        grid.SelectedItem = grid.Count - 1;

                        ResourceKeyContentCategory customType = UIUtils.GetCustomContentType(part.Key, preset.mPresetId);
                        // Base game content makes the method return false; any other content
                        // category makes it return true.
                        if (UIUtils.ExtractCustomContentType(customType) == ResourceKeyContentCategory.BaseGame)
                        {
                            bVisible = false;
                        }
                        else
                        {
                            bVisible = true;
                        }
                    }
                }
            }
            return bVisible;
        }

        /// <summary>
        /// Builds one grid cell from the layout's window with export id 1 and appends it with the
        /// preset as its data. Nothing is added if the layout yields no window or the content type
        /// is disabled.
        /// </summary>
        private static void AddPresetGridItem(ItemGrid catalog, ResourceKey layoutKey, CASPartPreset preset, CASPart part, Color[] presetColors, bool bUniformEyeColor)
        {
            // Create a catalog entry, so we can pass it to an ItemGridCellItem.
            WindowBase record = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1);
            if (record != null)
            {
                ResourceKeyContentCategory customType = UIUtils.GetCustomContentType(part.Key, preset.mPresetId);
                if (UIUtils.IsContentTypeDisabled(customType))
                {
                    // do not display anything if this is disabled content
                    return;
                }

                // Uniform parts use the 4Color thumbnail window and multi parts the 2Color one;
                // only the chosen window is made visible.
                ControlIDs child = (bUniformEyeColor ? ControlIDs.ItemThumbnailWinEye_4Color : ControlIDs.ItemThumbnailWinEye_2Color);
                WindowBase eyeColorThumbnailWin = record.GetChildByID((uint)child, false);
                eyeColorThumbnailWin.Visible = true;

                int tintIndex;
                // Each of the four tints shades the swatch with id ItemThumbnailColor1 + index,
                // that is ids 1 to 4. For a uniform part the same colour is also written four ids
                // higher, so tint 0 fills ids 1 and 5, and tint 3 fills ids 4 and 8.
                for (tintIndex = 0; tintIndex < kMultiTintableVarnames.Length; tintIndex++)
                {
                    WindowBase eyeTint = eyeColorThumbnailWin.GetChildByID((uint)ControlIDs.ItemThumbnailColor1 + (uint)tintIndex, false);
                    eyeTint.ShadeColor = presetColors[tintIndex];

                    if (bUniformEyeColor)
                    {
                        eyeTint = eyeColorThumbnailWin.GetChildByID((uint)ControlIDs.ItemThumbnailColor1 + (uint)(tintIndex + kMultiTintableVarnames.Length), false);
                        eyeTint.ShadeColor = presetColors[tintIndex];
                    }
                }

                CustomContentIcon custom = record.GetChildByID((uint)ControlIDs.ItemCustom, true) as CustomContentIcon;
                custom.Ep5AsBase = true;
                // The icon shows the same content category that was used for the disabled check
                // above.
                custom.ContentType = customType;

                catalog.AddItem(new ItemGridCellItem(record, preset));
            }
        }

        /// <summary>
        /// Child ids inside the grid item layout. Swatch ids count up from ItemThumbnailColor1,
        /// which the tint loop in AddPresetGridItem relies on.
        /// </summary>
        private enum ControlIDs : uint
        {
            ItemCustom = 0x21,
            ItemThumbnailWinEye_4Color = 0x22,
            ItemThumbnailWinEye_2Color = 0x23,
            ItemThumbnailColor1 = 0x1
        }

        /// <summary>
        /// Drops the cached medium thumbnails of the part's user design presets; every other preset
        /// is skipped. The preset count comes from ObjectDesigner after SetCASPart, while the ids
        /// come from CASUtils at the same index.
        /// </summary>
        public static void InvalidateEyeColorPresetThumbnails(CASPart part)
        {                        
            ObjectDesigner.SetCASPart(part.Key);
            uint numPresets = ObjectDesigner.NumDesignPresets;
            for (uint presetIndex = 0; presetIndex < numPresets; presetIndex++)
            {
                if ( ObjectDesigner.IsUserDesignPreset(presetIndex) )
                {
                    uint presetId = CASUtils.PartDataGetPresetId(part.Key, presetIndex);
                    // The key combines the part key with the preset id, body type and
                    // age/gender/species, naming the thumbnail of that single preset.
                    ThumbnailKey thumbnailKey = new ThumbnailKey(part.Key, (int)presetId, (uint)part.BodyType, (uint)part.AgeGenderSpecies, ThumbnailSize.Medium);
                    ThumbnailManager.InvalidateThumbnail(thumbnailKey);
                }
            }
        }

        /// <summary>
        /// The four tint variable names, in the order the tints are enabled. Their count sets the
        /// length of every colour array here and the number of passes of the swatch loop.
        /// </summary>
        public static string[] kMultiTintableVarnames = new string[4] { "Tint Color A", "Tint Color B", "Tint Color C", "Tint Color D" };

        /// <summary>
        /// Parses the current preset string, overwrites its enabled tints with the given colours,
        /// and asks the model to commit that entry to the part. The finalize flag is passed through
        /// unchanged.
        /// </summary>
        public static void UpdateEyeColorPreset(CASPart currentEyeColorPart,
                                                CASPartPreset currentEyeColorPreset,
                                                Color[] colors,
                                                bool finalize)
        {            
            string presetString = currentEyeColorPreset.mPresetString;
            KeyValuePair<string, Dictionary<string, Complate>> presetEntry = (KeyValuePair<string, Dictionary<string, Complate>>)SimBuilder.GetPresetEntryFromPresetString(presetString);
            InjectColorToPreset(colors, presetEntry);
            Responder.Instance.CASModel.RequestCommitPresetToPart(currentEyeColorPart, presetEntry, finalize);
        }

        /// <summary>
        /// Switches the current part to the given one, rebuilds the current preset from the part's
        /// design preset, injects the colours and sends the change to the model. Both ref arguments
        /// are replaced, so callers see the new part and preset.
        /// </summary>
        public static void UpdateEyeColorPartandPreset(CASPart part,
                                                       Color[] colors,
                                                       ref CASPart currentEyeColorPart,
                                                       ref CASPartPreset currentEyeColorPreset,
                                                       bool finalize)
        {
            currentEyeColorPart = part;
            ObjectDesigner.SetCASPart(currentEyeColorPart.Key);
            currentEyeColorPreset = new CASPartPreset(currentEyeColorPart, 0U, Responder.Instance.CASModel.GetDesignPreset(currentEyeColorPart));
            KeyValuePair<string, Dictionary<string, Complate>> presetEntry = (KeyValuePair<string, Dictionary<string, Complate>>)SimBuilder.GetPresetEntryFromPresetString(currentEyeColorPreset.mPresetString);
            InjectColorToPreset(colors, presetEntry);
            // A non-final update first adds the part with the unedited preset string, then commits
            // the edited entry without finalising. A final update uses the single combined request
            // instead.
            if (!finalize)
            {
                Responder.Instance.CASModel.RequestAddCASPart(currentEyeColorPart, currentEyeColorPreset.mPresetString);
                Responder.Instance.CASModel.RequestCommitPresetToPart(currentEyeColorPart, presetEntry, false);
            }
            else
            {
                Responder.Instance.CASModel.RequestAddPartAndCommitPreset(currentEyeColorPart, presetEntry);
            }
        }

        /// <summary>
        /// A linear search that matches by instance id only; an empty list gives false.
        /// </summary>
        public static bool IsValidEyeColorPart(ArrayList validPartsList, CASPart eyeColorPart)
        {
            for (int i = 0; i < validPartsList.Count; i++)
            {
                if (eyeColorPart.Key.InstanceId == ((CASPart)validPartsList[i]).Key.InstanceId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For each listed species, the single part named by the hashed string counts as uniform,
        /// and every other part of that species is multi. Any other species returns true for every
        /// part.
        /// </summary>
        public static bool IsUniformEyeColorPart(CASPart part)
        {
            // Determines whether the part being passed in is uniformly over both eyes, or multi
            // over both eyes independently.

            // We investigate the species, because each species has its own definition of uniform.
            switch (Responder.Instance.CASModel.Species)
            {
                case CASAgeGenderFlags.Dog:
                    // The part name is hashed to 64 bits with HashString64 and compared with the
                    // part's instance id.
                    return (part.Key.InstanceId == (ulong)ResourceUtils.HashString64("adBodyEyeColor4same"));

                case CASAgeGenderFlags.LittleDog:
                    return (part.Key.InstanceId == (ulong)ResourceUtils.HashString64("alBodyEyeColor4same"));

                case CASAgeGenderFlags.Cat:
                    return (part.Key.InstanceId == (ulong)ResourceUtils.HashString64("acBodyEyeColor4same"));

                case CASAgeGenderFlags.Horse:
                    return (part.Key.InstanceId == (ulong)ResourceUtils.HashString64("ahBodyEyeColor4same"));
            }
            return true;
        }

        /// <summary>
        /// Returns four colours, one per tint. Tints are read in order until the first whose
        /// Enabled variable is not "true" (case-insensitive). The remaining slots, and every slot
        /// of a preset with no CasOverlayMultiTintable complate, keep the default Color, and
        /// ColorsMatch still compares those slots.
        /// </summary>
        public static Color[] ExtractColorsFromPreset( KeyValuePair<string, Dictionary<string, Complate>> preset)
        {
            Color[] colors = new Color[kMultiTintableVarnames.Length];
            if ((preset.Value != null) && preset.Value.ContainsKey("CasOverlayMultiTintable"))
            {
                Complate multiComplate = preset.Value["CasOverlayMultiTintable"];
                for (int tintIndex = 0; tintIndex < kMultiTintableVarnames.Length; tintIndex++)
                {                    
                    string enableVarName = kMultiTintableVarnames[tintIndex];
                    Complate.Variable enabled = multiComplate.FindVariable(enableVarName + " Enabled");
                    if (enabled.Value.ToLower() != "true")
                    {
                        // break out because all of the tints are enabled in order, so if this tint isn't
                        // enabled, none of the rest are either.
                        break;
                    }

                    Complate.Variable tint = multiComplate.FindVariable(enableVarName);
                    // The tint value is comma-separated. Its first three parts are parsed as
                    // floats, scaled by 255 and truncated, so "0.5,0.25,1" becomes (127, 63, 255).
                    string[] tintParts = tint.Value.Split(new Char[] { ','});
                    Vector3 tintVector3 = new Vector3(float.Parse(tintParts[0]), float.Parse(tintParts[1]), float.Parse(tintParts[2]));

                    colors[tintIndex] = new Color((int)(tintVector3.x*255), (int)(tintVector3.y*255), (int)(tintVector3.z*255));
                }
            }
            return colors;
        }

        /// <summary>
        /// Sets the tint variables in order, colour 0 into Tint Color A and so on. It stops at the
        /// first disabled tint or when the colours run out, so a two-colour array against four
        /// enabled tints sets only A and B. The preset must contain a CasOverlayMultiTintable
        /// complate, because the lookup is not guarded.
        /// </summary>
        public static void InjectColorToPreset(Color[] colors, KeyValuePair<string, Dictionary<string, Complate>> presetEntry)
        {
            Complate multiComplate = presetEntry.Value["CasOverlayMultiTintable"];
            int colorIndex = 0;
            Complate.Variable tintVar;
            Vector3 tintAsVector3;
            string tintAsString;
            foreach (string tint in kMultiTintableVarnames)
            {
                tintVar = multiComplate.FindVariable(tint + " Enabled");
                if (tintVar.Value.ToLower() != "true")
                {
                    // break out because all of the tints are enabled in order, so if this tint isn't
                    // enabled, none of the rest are either.
                    break;
                }

                if (colorIndex >= colors.Length)
                {
                    // break out because we've utilized all of the colors coming in; there are more tints
                    // enabled in this preset than there are colors available.
                    break;
                }

                tintVar = multiComplate.FindVariable(tint);
                tintAsVector3 = CompositorUtil.ColorToVector3(colors[colorIndex]);
                // Stored as "x,y,z,1": the same comma format that ExtractColorsFromPreset splits,
                // with a fourth component of 1.
                tintAsString = string.Concat(tintAsVector3.x, ",", tintAsVector3.y, ",", tintAsVector3.z, ",1");
                tintVar.Value = tintAsString;
                colorIndex++;
            }
        }

        /// <summary>
        /// Arrays of different length never match; otherwise every element must be Equal, so two
        /// empty arrays match.
        /// </summary>
        public static bool ColorsMatch(Color[] colors1, Color[] colors2)
        {
            if (colors1.Length != colors2.Length)
            {
                return false;
            }
            for (uint index = 0U; index < colors1.Length; index += 1U)
            {
                if (!colors1[(int)index].Equals(colors2[(int)index]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true when the colours duplicate a preset; in that case a duplicate message is
        /// shown and nothing is added. A selected grid item counts as a duplicate without any
        /// check. With no selection (-1), every saved preset of the part is compared, and a new
        /// design preset is added only if none matches.
        /// </summary>
        public static bool SaveEyeColorPreset(ItemGrid eyeColorGrid,
                                              CASPart currentEyeColorPart,
                                              Color[] colors)
        {
            bool bMatchesExisting = false;
            if (eyeColorGrid.SelectedItem == -1)
            {
                // if we matched an existing item, we don't need to save anything.
                ObjectDesigner.SetCASPart(currentEyeColorPart.Key);                
                string presetString = Responder.Instance.CASModel.GetDesignPreset(currentEyeColorPart);
                KeyValuePair<string, Dictionary<string, Complate>> presetEntry = (KeyValuePair<string, Dictionary<string, Complate>>)SimBuilder.GetPresetEntryFromPresetString(presetString);
                uint numPresets = CASUtils.PartDataNumPresets(currentEyeColorPart.Key);
                for (uint presetIndex = 0U; presetIndex < numPresets; presetIndex += 1U)
                {
                    string savedPresetString = CASUtils.PartDataGetPreset(currentEyeColorPart.Key, presetIndex);
                    presetEntry = (KeyValuePair<string, Dictionary<string, Complate>>)SimBuilder.GetPresetEntryFromPresetString(savedPresetString);
                    Color[] presetColors = ExtractColorsFromPreset(presetEntry);
                    // The loop keeps going after a match, and once the flag turns true it stays
                    // true.
                    bMatchesExisting = bMatchesExisting || ColorsMatch(colors, presetColors);
                }
                if (!bMatchesExisting)
                {
                    InjectColorToPreset(colors, presetEntry);
                    uint idToSaveFromActiveBin = ObjectDesigner.AddDesignPreset(presetString);
                    // AddDesignPreset reports failure with uint.MaxValue, which picks the
                    // SaveFailed message instead of SaveSuccess.
                    if (idToSaveFromActiveBin != uint.MaxValue)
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
                bMatchesExisting = true;
            }
            if (bMatchesExisting)
            {                            
                // The duplicate message dialog is shown from a one-shot task added to the
                // simulator, not inside this call.
                Simulator.AddObject(new OneShotFunctionTask(new Function(
                            delegate {
                                string csError = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Hair:SaveDuplicate", new object[0]);
                                SimpleMessageDialog.Show((string)null, csError, ModalDialog.PauseMode.PauseTask,
                                                         new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");
                            })));
            }
            return bMatchesExisting;
        }
    }
}                                
