/*
 * Runs a modal dialog where the player picks a baby's gender, hair colour preset, eye colour
 * preset and two traits, then passes those choices to Responder.Instance.CustomizeBabyDNAModel.
 * Show creates the dialog, sets NeedToBePregnant, calls Init to set up the model's sim and wire
 * every control, and then runs StartModal. The gender, colour and trait handlers all write to
 * shared fields: mGender, mHairColor, mEyePartPreset and mCurrentTraits. An accept handler sends
 * those fields to the model, and which one depends on the pregnant flag. The advanced colour
 * pickers and the trait picker run as one-shot simulator tasks, and when they return, the grids
 * are rebuilt or the trait slots are redrawn.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.SimIFace.CAS;
using Sims3.Metadata;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI.Hud;
using ArrayList = System.Collections.ArrayList;
using Responder = Sims3.UI.Responder;

namespace Sims3.UI.Controller
{
 /// <summary>
 /// EndDialog is always called with CancelID, so only Result, which is set by an accept handler,
 /// tells whether the player confirmed.
 /// </summary>
 public class CustomizeBabyDNAUI : ModalDialog
 {
     /// <summary>
     /// Child window IDs looked up in the CustomBabyDNA layout. kTraitSlot2 must stay exactly
     /// kTraitSlot1 + 1, because UpdateExternalTraitIcon adds the slot index to kTraitSlot1 to find
     /// each slot.
     /// </summary>
     private enum ControlIDs : int
     {
         kBabyHairColor = 266943760,
         kBabyEyeColor = 266943761,
         kFemaleGenderButton = 266943762,
         kMaleGenderButton = 266943763,
         kRandomizeTraits = 266943764,
         kAddTraitsButton = 266943765,
         kTraitSlot1 = 266943766,
         kTraitSlot2 = 266943767,
         kAcceptButton = 2,
         kCloseButton = 3,
         kAdvancedHairColorButton =268925664,
         kHairColorTrashButton =268925632,
         kAdvancedEyeColorButton =268926240,
         kEyeColorTrashButton =268926208,
         kItemThumbnailWindow = 32,
         kItemCustom = 35,
         kItemThumbnailColor1 = 48,
         TraitsPopupWindow = 98907138,
         TraitsInstructionText = 83886081,
     }

     //layout keys
     static int kExportID = 1;
     /// <summary>
     /// Together with kExportID, this names the layout the base ModalDialog constructor loads.
     /// </summary>
     static string kLayoutName = "CustomBabyDNA";

     const float kPresetsPanelHeightWithScrollbars = 182f;
     const float kPresetsPanelHeightWithNoScrollbars = 161f;

     /// <summary>
     /// Number of colour swatches in each hair preset cell, and number of colours handed to the
     /// advanced hair dialog.
     /// </summary>
     const int kNumHairColors = 4;
     /// <summary>
     /// Number of trait slots; UpdateExternalTraitIcon clears every slot from the current trait
     /// count up to this value.
     /// </summary>
     const int kMaxTraits = 2;

     /// <summary>
     /// Passed to the model's SetUpSim in Init, so later model queries refer to this sim.
     /// </summary>
     private ulong mBabyCustomizerSimId;
     private ItemGrid mHairColorGrid;
     private ItemGrid mEyeColorGrid;
     private Text mTraitsInstructionText;
     private Button mAcceptButton;
     /// <summary>
     /// Colours of the chosen hair preset, sent to the model on accept. It may hold fewer than
     /// kNumHairColors entries when the preset has fewer colours.
     /// </summary>
     private Sims3.SimIFace.Color[] mHairColor;
     /// <summary>
     /// Current eye preset. UpdateEyeColor rewrites its preset string in place when a custom colour
     /// is picked, so the string sent on accept can differ from the stored preset.
     /// </summary>
     private CASPartPreset mEyePartPreset;
     /// <summary>
     /// Null until the trait picker, randomizer or UpdateTraitGrid fills it; UpdateTraitGrid
     /// replaces null with an empty list.
     /// </summary>
     private List<ITraitEntryInfo> mCurrentTraits;

     const uint kItemThumbnailWindow = 32;
     const uint kItemCustom = 35;
     const uint kItemThumbnailColor1 = 48;
     ItemGridUtility mItemGridUtility;
     /// <summary>
     /// Chooses between the two modes: true routes accept to OnAcceptClicked and preloads earlier
     /// saved choices, false routes accept to OnAcceptClickedCreated.
     /// </summary>
     bool mNeedToBePregnant = false;

     /// <summary>
     /// Only index 0 is read, as the material key into a parsed eye preset entry and as the pattern
     /// name for the preview texture.
     /// </summary>
     private string[] kMaterialVariableNames = new string[]
     {
         "Pattern A", "Pattern B", "Pattern C", "Pattern D"
     };

     public bool NeedToBePregnant
     {
         get { return mNeedToBePregnant; }
         set { mNeedToBePregnant = value; }
     }

     private static Sims3.UI.Function lg;

     /// <summary>
     /// The constructor only stores the sim id. Controls are wired later in Init, which lets Show
     /// set NeedToBePregnant first, since SetBackground reads it.
     /// </summary>
     public CustomizeBabyDNAUI(ulong simGuid)
         : base(
         CustomizeBabyDNAUI.kLayoutName,
         CustomizeBabyDNAUI.kExportID,
         true,
         ModalDialog.PauseMode.PauseSimulator,
         null)
     {
         this.mBabyCustomizerSimId = simGuid;
     }

     /// <summary>
     /// SetUpSim must run before SetBackground, because populating the grids and traits queries the
     /// model for this sim's eye part, gender and saved choices.
     /// </summary>
     private void Init()
     {
         Responder.Instance.CustomizeBabyDNAModel.SetUpSim(mBabyCustomizerSimId);

         this.SetBackground(this.mBabyCustomizerSimId);
     }

     /// <summary>
     /// Changes only mGender; the model learns the gender when accept is clicked. A click on the
     /// gender already held returns early.
     /// </summary>
     void OnGenderButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
     {
         if (sender.ID == (uint)ControlIDs.kMaleGenderButton)
         {
             if (CASAgeGenderFlags.Male == mGender)
                 return;

             mGender = CASAgeGenderFlags.Male;
         }
         else
         {
             if (CASAgeGenderFlags.Female == mGender)
                 return;

             mGender = CASAgeGenderFlags.Female;
         }
     }

     /// <summary>
     /// Shows the trait picker from a separate one-shot simulator task instead of inside the click
     /// handler; the trait slot buttons use this handler as well.
     /// </summary>
     void OnShowTraitsButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
     {
         Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(ShowTraitsDialogTask));
     }

     void OnShowAdvancedHairColorButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
     {
         Simulator.AddObject(new OneShotFunctionTask(ShowAdvancedHairColorDialogTask));
     }

     /// <summary>
     /// Does nothing when no cell is selected (-1) or when the selected key is a built-in preset.
     /// After a user preset is deleted, the grid is rebuilt, and that rebuild also picks a new
     /// selection and mHairColor.
     /// </summary>
     void OnHairColorTrashButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
     {
         if (mHairColorGrid.SelectedItem != -1)
         {
             Sims3.SimIFace.ResourceKey presetResKey = (Sims3.SimIFace.ResourceKey)mHairColorGrid.SelectedTag;

             bool isCustom = IsCustomHairColor(presetResKey);
             if (isCustom)
             {
                 Sims3.SimIFace.Audio.StartSound("ui_style_delete");
                 Sims3.Metadata.ColorInfo.DeletePreset(presetResKey);
                 PopulateHairColorPresets();
             }
         }
     }

     /// <summary>
     /// The colour list sent to the advanced dialog always has four entries. If mHairColor is
     /// empty, all four are Black, the starting value of c.
     /// </summary>
     void ShowAdvancedHairColorDialogTask()
     {
         List<Sims3.SimIFace.Color> originalColors = new List<Sims3.SimIFace.Color>();
         Sims3.SimIFace.Color c = Sims3.SimIFace.Color.Black;
         // The four hair colours are copied into a new list before the advanced dialog opens; a
         // preset with fewer colours repeats its last one.
         for (uint i = 0; i < kNumHairColors; i++)
         {
             if (i < mHairColor.Length)
             {
                 c = mHairColor[i];
             }
             originalColors.Add(c);
         }

         // When the dialog reports true, the grid is rebuilt so new or changed presets appear and
         // the selection and mHairColor are chosen again.
         if (CASHairAdvancedDialog.Show(Sims3.SimIFace.CAS.BodyTypes.Hair, originalColors, Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Hair:HairColor"), true))
         {
             PopulateHairColorPresets();
         }
     }

     /// <summary>
     /// A key counts as custom only when ObjectDesigner reports it as a user ColorInfo preset; only
     /// such keys may be deleted by the trash button.
     /// </summary>
     bool IsCustomHairColor(Sims3.SimIFace.ResourceKey hairColorPreset)
     {
         bool isCustom = Sims3.SimIFace.ObjectDesigner.IsUserColorInfoPreset(hairColorPreset);
         return isCustom;
     }

     /// <summary>
     /// Set at the end of SetBackground from the gender buttons and changed by OnGenderButtonClick.
     /// It is read on accept, and by the tooltip in created mode.
     /// </summary>
     private Sims3.SimIFace.CAS.CASAgeGenderFlags mGender;
     /// <summary>
     /// The cell tag is the preset's ResourceKey, set in AddHairColorGridItem. Its colours replace
     /// mHairColor before the model is asked to refresh.
     /// </summary>
     void OnHairColorSelectionChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
     {
         Sims3.SimIFace.ResourceKey hairPreset = (Sims3.SimIFace.ResourceKey)mHairColorGrid.SelectedTag;
         mHairColor = Sims3.Metadata.ColorInfo.FromResourceKey(hairPreset).Colors;
         Responder.Instance.CustomizeBabyDNAModel.RefreshSelection();
     }

     void OnShowAdvancedEyeColorButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
     {
         Simulator.AddObject(new OneShotFunctionTask(ShowAdvancedEyeColorDialogTask));
     }

     /// <summary>
     /// SetCASPart makes the eye part current before the preset is removed by id. The user
     /// thumbnails are then invalidated and the grid rebuilt. The event is marked handled even when
     /// mEyePartPreset is not valid and nothing was removed.
     /// </summary>
     void OnEyeColorTrashButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
     {
         if (mEyePartPreset.Valid)
         {
             Sims3.SimIFace.Audio.StartSound("ui_style_delete");
             Sims3.SimIFace.ObjectDesigner.SetCASPart(mEyePartPreset.mPart.Key);
             Sims3.SimIFace.ObjectDesigner.RemoveDesignPresetById(mEyePartPreset.mPresetId);
             InvalidatePresetThumbnails(mEyePartPreset.mPart);
             PopulateEyeColorGrid();
         }
         eventArgs.Handled = true;
     }

     /// <summary>
     /// Choosing a stored preset drops the custom flag, so a later grid rebuild with no selection
     /// falls back to item 0.
     /// </summary>
     void OnEyeColorSelectionChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
     {
         CASPartPreset p = (CASPartPreset)mEyeColorGrid.SelectedTag;

         mEyePartPreset = p;
         mSetUpCustomEyeColor = false;
     }

     /// <summary>
     /// True only after one of the two accept handlers has run; Close leaves it false.
     /// </summary>
     public bool Result
     {
         get { return mAcceptClicked; }
     }

     bool mAcceptClicked = false;


     /// <summary>
     /// Set when the player accepts a changed colour in the eye picker. While it is set,
     /// PopulateEyeColorGrid does not select item 0, so the custom colour stays current.
     /// </summary>
     bool mSetUpCustomEyeColor = false;

     /// <summary>
     /// The three static picker events are subscribed only around the Show call. Removing a
     /// delegate built from the same instance method detaches the handler, so events from a later
     /// picker do not reach this dialog.
     /// </summary>
     void ShowAdvancedEyeColorDialogTask()
     {
         CASSingleColorPickerDialog.OnColorChanged += new CASSingleColorPickerDialog.ColorChanged(OnColorChanged);
         CASSingleColorPickerDialog.OnDialogClosed += new CASSingleColorPickerDialog.DialogClosed(OnDialogClosed);
         CASSingleColorPickerDialog.OnColorSaved += new CASSingleColorPickerDialog.ColorSaved(OnColorSaved);

         Sims3.SimIFace.Color color = GetEyeColor();
         string caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Physical:EyeColor");
         CASSingleColorPickerDialog.Show(color, caption, true, "dm_swatch_basics_eyes");

         CASSingleColorPickerDialog.OnColorChanged -= new CASSingleColorPickerDialog.ColorChanged(OnColorChanged);
         CASSingleColorPickerDialog.OnDialogClosed -= new CASSingleColorPickerDialog.DialogClosed(OnDialogClosed);
         CASSingleColorPickerDialog.OnColorSaved -= new CASSingleColorPickerDialog.ColorSaved(OnColorSaved);
     }

     /// <summary>
     /// Maps 0–255 channels to 0–1, so (128, 64, 255) becomes about (0.502, 0.251, 1.0). The preset
     /// string is parsed, pattern colour 0 of "Pattern A" is set, and a new texture is pushed to
     /// ObjectDesigner for the preview. The rebuilt string is then stored back in mEyePartPreset.
     /// </summary>
     void UpdateEyeColor(Sims3.SimIFace.Color color, bool finalize)
     {
         Sims3.SimIFace.Vector3 clr = new Sims3.SimIFace.Vector3((float)color.Red / 255f, (float)color.Green / 255f, (float)color.Blue / 255f);
         string preset = mEyePartPreset.mPresetString;
         KeyValuePair<string, Dictionary<string, Complate>> entry = CompositorUtil.GetPresetEntry(preset, 0, false);

         string matVar = kMaterialVariableNames[0];

         Complate comp = entry.Value[matVar];
         CompositorUtil.SetPatternColor(comp, 0, clr);
         {
             // When no compositor is created, the preview texture is not refreshed, but the preset
             // string is still rewritten.
             TextureCompositor texComp = comp.CreateTextureCompositor(null, null, 0);
             if (texComp != null)
             {
                 byte[] texData = texComp.ExportData(null);
                 ObjectDesigner.SetNewPattern(matVar, texData);
                 ObjectDesigner.UpdateTextures();
             }
         }
         preset = SimBuilder.GetPresetStringFromPresetEntry(entry);

         mEyePartPreset.mPresetString = preset;
     }

     /// <summary>
     /// Every live colour change updates the preset string and clears the grid selection.
     /// OnColorSaved reads a selection of -1 as "a custom colour is current".
     /// </summary>
     void OnColorChanged(Sims3.SimIFace.Color color)
     {
         UpdateEyeColor(color, false);
         mEyeColorGrid.SelectedItem = -1;
     }

     /// <summary>
     /// Only an accepted close with a changed colour sets the custom flag and writes the final
     /// colour. A cancel keeps whatever string the live OnColorChanged calls already wrote.
     /// </summary>
     void OnDialogClosed(bool accept, bool colorChanged, Sims3.SimIFace.Color color)
     {
         if (colorChanged)
         {
             if (accept)
             {
                 mSetUpCustomEyeColor = true;
                 UpdateEyeColor(color, true);
             }
         }
     }

     /// <summary>
     /// Saves only when the eye part key is valid. With a grid cell selected, the colour counts as
     /// a duplicate of that preset. Otherwise every stored preset of the part is scanned, and a
     /// pattern colour that IsSimilarTo the new one marks it as a duplicate. A colour that is not a
     /// duplicate is added as a design preset, the grid is rebuilt and success or failure is shown.
     /// A duplicate gets a message dialog instead.
     /// </summary>
     void OnColorSaved(Sims3.SimIFace.Color color)
     {
         if (mEyePartPreset.mPart.Key != ResourceKey.kInvalidResourceKey)
         {
             bool eyecolorDuplicate = false;
             // if custom color is currently selected, just update the current preset. Otherwise, add a new preset
             if (mEyeColorGrid.SelectedItem == -1)
             {
                 Sims3.SimIFace.ObjectDesigner.SetCASPart(mEyePartPreset.mPart.Key);

                 string preset = mEyePartPreset.mPresetString;

                 Sims3.SimIFace.Vector3 clr3 = CompositorUtil.ColorToVector3(color);
                 uint count = CASUtils.PartDataNumPresets(mEyePartPreset.mPart.Key);
                 for (uint presetIndex = 0; presetIndex < count; presetIndex++)
                 {
                     string p = CASUtils.PartDataGetPreset(mEyePartPreset.mPart.Key, presetIndex);
                     KeyValuePair<string, Dictionary<string, Complate>> entry = CompositorUtil.GetPresetEntry(p, 0, false);
                     Complate comp = entry.Value[kMaterialVariableNames[0]];

                     Sims3.SimIFace.Vector3 existingColor = CompositorUtil.GetPatternColor(comp, 0);
                     // The first similar preset ends the scan, since one match is enough to refuse
                     // the save.
                     if (clr3.IsSimilarTo(existingColor))
                     {
                         eyecolorDuplicate = true;
                         break;
                     }
                 }

                 if (!eyecolorDuplicate)
                 {
                     uint ObjectDesignerPresetId = ObjectDesigner.AddDesignPreset(preset);
                     InvalidatePresetThumbnails(mEyePartPreset.mPart);
                     PopulateEyeColorGrid();

                     // The returned preset id decides which message appears; the grid has already
                     // been rebuilt either way.
                     if (ObjectDesignerPresetId != kBadControlID)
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
                 eyecolorDuplicate = true;
             }

             if (eyecolorDuplicate)
             {
                 // The duplicate message is shown from its own simulator task with PauseTask,
                 // after this handler returns.
                 Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(delegate()
                 {
                     string errorOkButton = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Hair:SaveDuplicate");
                     SimpleMessageDialog.Show(null, errorOkButton, PauseMode.PauseTask, new Vector2(-1, -1), "ui_error", "ui_hardwindow_close");
                 }
                    ));
             }
         }
     }

     /// <summary>
     /// For every design preset of the part that is flagged as user-made, its large thumbnail is
     /// invalidated so the rebuilt grid loads a fresh image. Built-in preset thumbnails are left
     /// cached. The same index i is used for IsUserDesignPreset and PartDataGetPresetId.
     /// </summary>
     void InvalidatePresetThumbnails(Sims3.SimIFace.CAS.CASPart part)
     {
         ObjectDesigner.SetCASPart(part.Key);
         uint numPresets = ObjectDesigner.NumDesignPresets;
         for (uint i = 0; i < numPresets; ++i)
         {
             if (ObjectDesigner.IsUserDesignPreset(i))
             {
                 uint presetId = Sims3.SimIFace.CAS.CASUtils.PartDataGetPresetId(part.Key, i);
                 ThumbnailKey key = new ThumbnailKey(part.Key, (int)presetId, (uint)part.BodyType, (uint)part.AgeGenderSpecies, ThumbnailSize.Large);
                 ThumbnailManager.InvalidateThumbnail(key);
             }
         }
     }

     /// <summary>
     /// Reverses UpdateEyeColor's scaling by truncation, so a stored channel of 0.5 gives
     /// (int)127.5 = 127. The result seeds the colour picker.
     /// </summary>
     Sims3.SimIFace.Color GetEyeColor()
     {
         string preset = mEyePartPreset.mPresetString;
         KeyValuePair<string, Dictionary<string, Complate>> entry = CompositorUtil.GetPresetEntry(preset, 0, false);
         string matVar = kMaterialVariableNames[0];

         Complate comp = entry.Value[matVar];
         Sims3.SimIFace.Vector3 diffuse = CompositorUtil.GetPatternColor(comp, 0);
         return new Sims3.SimIFace.Color((int)(diffuse.x * 255f), (int)(diffuse.y * 255f), (int)(diffuse.z * 255f));
     }

     /// <summary>
     /// The picker starts from traits keyed by guid, taken from mCurrentTraits, or from the model
     /// when that is still null. Dictionary.Add throws on a repeated guid, so each current trait
     /// must be distinct. The full choice list comes from GetDictionaryTraits, and the picker
     /// allows at most 2.
     /// </summary>
     void ShowTraitsDialogTask()
     {
         Dictionary <ulong, ITraitEntryInfo> CurrentTraitsDetails = new Dictionary <ulong, ITraitEntryInfo>();
         if (mCurrentTraits == null)
         {
             foreach (ITraitEntryInfo traitinfo in Responder.Instance.CustomizeBabyDNAModel.GetCurrentTraits())
             {
                 CurrentTraitsDetails.Add(traitinfo.TraitGuid, traitinfo);
             }
         }
         else
         {
             foreach (ITraitEntryInfo traitinfo in mCurrentTraits)
             {
                 CurrentTraitsDetails.Add(traitinfo.TraitGuid, traitinfo);
             }
         }

         List<ITraitEntryInfo> traits = new List<ITraitEntryInfo>();
         Sims3.SimIFace.CAS.CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(CASAgeGenderFlags.Human | CASAgeGenderFlags.Baby);

         foreach (ITraitEntryInfo traitinfo in Responder.Instance.CustomizeBabyDNAModel.GetDictionaryTraits())
         {
             traits.Add(traitinfo);
         }

         {
             List<ulong> selectedTraits = null;

             // Background panels stay darkened only while the picker is open.
             CASController.DarkenBackgroundPanels(true);
             selectedTraits = TraitsPickerDialog.Show(Responder.Instance.CustomizeBabyDNAModel.GetSimDescription(), 2, CurrentTraitsDetails, traits, null, true, true, false, true);
             CASController.DarkenBackgroundPanels(false);
             // A non-null result is converted to trait entries in mCurrentTraits, and accept is
             // enabled only for exactly 2. A null result clears the traits and disables accept.
             if (selectedTraits != null)
             {
                 if (mCurrentTraits == null)
                 {
                     mCurrentTraits = new List<ITraitEntryInfo>();
                 }
                 Responder.Instance.CustomizeBabyDNAModel.GetTraitsFromTraitID(selectedTraits, ref mCurrentTraits);

                 if (selectedTraits.Count == 2)
                 {
                     mAcceptButton.Enabled = true;
                 }
                 else
                 {
                     mAcceptButton.Enabled = false;
                 }
             }
             else
             {
                 mCurrentTraits.Clear();
                 mAcceptButton.Enabled = false;
             }
             // The slots are redrawn on both paths. Since UpdateTraitGrid never disables accept,
             // the state set above holds unless it enables accept.
             UpdateTraitGrid();
         }
     }

     /// <summary>
     /// Closes without telling the model anything, so Result stays false.
     /// </summary>
     public virtual void OnCloseClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
     {
         EndDialog(CancelID);
     }

     /// <summary>
     /// Pregnant mode: the four fields are stored through SetCustomizedBabyData and Result becomes
     /// true. CancelID is used here too; Result is what records the accept.
     /// </summary>
     public virtual void OnAcceptClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
     {
         Responder.Instance.CustomizeBabyDNAModel.SetCustomizedBabyData(mGender, mHairColor, mEyePartPreset, mCurrentTraits);

         mAcceptClicked = true;
         EndDialog(CancelID);
     }

     /// <summary>
     /// Created mode: the same fields go to SetCurrnetCustomizedBabyUIData instead; closing and
     /// Result work as in OnAcceptClicked.
     /// </summary>
     public virtual void OnAcceptClickedCreated(WindowBase sender, UIButtonClickEventArgs eventArgs)
     {
        Responder.Instance.CustomizeBabyDNAModel.SetCurrnetCustomizedBabyUIData(mGender, mHairColor, mEyePartPreset, mCurrentTraits);
         mAcceptClicked = true;
         EndDialog(CancelID);
     }

     /// <summary>
     /// Replaces the traits with the model's random set. Accept becomes enabled only when
     /// UpdateTraitGrid sees exactly two.
     /// </summary>
     void OnTraitsRandomizeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
     {
         mCurrentTraits = Responder.Instance.CustomizeBabyDNAModel.GetRandomTraits();
         UpdateTraitGrid();
     }

     /// <summary>
     /// Finds each control by ID, fills both colour grids, attaches every click and selection
     /// handler, and sets the initial gender, accept state and trait slots. The hair grid must be
     /// filled before the pregnant-mode preload, because PopulateHairColorPresets also sets
     /// mHairColor.
     /// </summary>
     void SetBackground(ulong SimId)
     {
         mHairColorGrid = this.mModalDialogWindow.GetChildByID((uint)ControlIDs.kBabyHairColor, true) as ItemGrid;
         mHairColorGrid.SelectionChanged += new UIEventHandler<UISelectionChangeEventArgs>(OnHairColorSelectionChanged);
         if (mHairColorGrid != null)
         {
             PopulateHairColorPresets();
         }

         mEyeColorGrid = this.mModalDialogWindow.GetChildByID((uint)ControlIDs.kBabyEyeColor, true) as ItemGrid;
         mEyeColorGrid.SelectionChanged += new UIEventHandler<UISelectionChangeEventArgs>(OnEyeColorSelectionChanged);
         if (mEyeColorGrid != null)
         {
             PopulateEyeColorGrid();
         }

         Button FemaleGenderButton = this.mModalDialogWindow.GetChildByID((uint)ControlIDs.kFemaleGenderButton, true) as Button;
         Button MaleGenderButton = this.mModalDialogWindow.GetChildByID((uint)ControlIDs.kMaleGenderButton, true) as Button;

         FemaleGenderButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnGenderButtonClick);
         MaleGenderButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnGenderButtonClick);

         // In pregnant mode with an already customized baby, the gender buttons show the gender
         // the model has stored.
         if (mNeedToBePregnant && Responder.Instance.CustomizeBabyDNAModel.IsBabyAlreadyCustomized())
         {
             if (Responder.Instance.CustomizeBabyDNAModel.IsFemale())
             {
                 MaleGenderButton.Selected = false;
                 FemaleGenderButton.Selected = true;
             }
             else
             {
                 FemaleGenderButton.Selected = false;
                 MaleGenderButton.Selected = true;
             }
         }

         // mGender starts from the gender the buttons show, Female when none is selected, so the
         // value sent on accept matches the selected button until the player clicks another.
         mGender = MaleGenderButton.Selected ? CASAgeGenderFlags.Male : CASAgeGenderFlags.Female;

         Button AddTraitsButton = this.mModalDialogWindow.GetChildByID((uint)ControlIDs.kAddTraitsButton, true) as Button;
         AddTraitsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnShowTraitsButtonClick);

         mTraitsInstructionText = this.mModalDialogWindow.GetChildByID((uint)ControlIDs.TraitsInstructionText, true) as Text;

         Button CloseButton = this.mModalDialogWindow.GetChildByID((uint)ControlIDs.kCloseButton, true) as Button;
         CloseButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCloseClicked);
         // Every EndDialog call in the class uses this value.
         CancelID = (uint)ControlIDs.kCloseButton;

         mAcceptButton = this.mModalDialogWindow.GetChildByID((uint)ControlIDs.kAcceptButton, true) as Button;
         // Mode decides which model method receives the choices on accept.
         if (mNeedToBePregnant)
         {
             mAcceptButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAcceptClicked);
         }
         else
         {
             mAcceptButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAcceptClickedCreated);
         }
         // Starts disabled; the UpdateTraitGrid call below enables it for two traits or for a
         // preloaded customization.
         mAcceptButton.Enabled = false;

         Button TraitsRandomizeButton = this.mModalDialogWindow.GetChildByID((uint)ControlIDs.kRandomizeTraits, true) as Button;
         TraitsRandomizeButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnTraitsRandomizeClick);


         Button AdvancedHairColorButton = this.mModalDialogWindow.GetChildByID((uint)ControlIDs.kAdvancedHairColorButton, true) as Button;
         AdvancedHairColorButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnShowAdvancedHairColorButtonClick);

         Button HairColorTrashButton = this.mModalDialogWindow.GetChildByID((uint)ControlIDs.kHairColorTrashButton, true) as Button;
         HairColorTrashButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnHairColorTrashButtonClick);

         Button AdvancedEyeColorButton = this.mModalDialogWindow.GetChildByID((uint)ControlIDs.kAdvancedEyeColorButton, true) as Button;
         AdvancedEyeColorButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnShowAdvancedEyeColorButtonClick);

         Button EyeColorTrashButton = this.mModalDialogWindow.GetChildByID((uint)ControlIDs.kEyeColorTrashButton, true) as Button;
         EyeColorTrashButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnEyeColorTrashButtonClick);

         // Both trait slots open the same picker as the add-traits button.
         Button slot1 = this.mModalDialogWindow.GetChildByID((uint)ControlIDs.kTraitSlot1, true) as Button;
         if (slot1 != null)
         {
             slot1.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Traits:AddTraits");
             slot1.Click += new UIEventHandler<UIButtonClickEventArgs>(OnShowTraitsButtonClick);
         }

         Button slot2 = this.mModalDialogWindow.GetChildByID((uint)ControlIDs.kTraitSlot2, true) as Button;
         if (slot2 != null)
         {
             slot2.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Traits:AddTraits");
             slot2.Click += new UIEventHandler<UIButtonClickEventArgs>(OnShowTraitsButtonClick);
         }

         // First draw of the slots; in pregnant mode this also preloads the saved traits.
         UpdateTraitGrid();
         Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.TraitsOpened);
     }

     /// <summary>
     /// Ensures mCurrentTraits exists. In pregnant mode with a saved customization, an empty list
     /// is filled from the model and accept is enabled. Accept is also enabled for exactly two
     /// traits, and never disabled here. Traits fill slots in order and the rest are cleared. For
     /// one trait, slot 0 shows it and slot 1 is emptied.
     /// </summary>
     void UpdateTraitGrid()
     {
         if (mCurrentTraits == null)
         {
             mCurrentTraits = new List<ITraitEntryInfo>();
         }
         int slot = 0;
         if (mNeedToBePregnant && Responder.Instance.CustomizeBabyDNAModel.IsBabyAlreadyCustomized())
         {
             if (mCurrentTraits.Count == 0)
             {
                 foreach (ITraitEntryInfo traitinfo in Responder.Instance.CustomizeBabyDNAModel.GetCurrentTraits())
                 {
                     mCurrentTraits.Add(traitinfo);
                 }
             }
             mAcceptButton.Enabled = true;
         }

         if (mCurrentTraits.Count == 2)
         {
             mAcceptButton.Enabled = true;
         }

         // this causes the trait to be listed to only be in the first available slot
         foreach (ITraitEntryInfo trait in mCurrentTraits)
         {
             UpdateExternalTraitIcon(slot, trait);
             slot++;
         }

         // Clears each slot after the last trait; with no traits both slots are cleared.
         for(int i=slot; i < kMaxTraits; i++)
         {
             UpdateExternalTraitIcon(i, null);
         }

         // The instruction caption switches between "add" and "change" depending on whether any
         // trait is set.
         if (mCurrentTraits.Count == 0)
         {
             mTraitsInstructionText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Traits:AddTraits");
         }
         else
         {
             mTraitsInstructionText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Traits:ChangeTraits");
         }
     }

     /// <summary>
     /// Orders two traits by their localized names, using the model's gender for gendered strings.
     /// It returns the culture-aware string.CompareTo result, so it fits List.Sort.
     /// </summary>
     int CompareTraits(ITraitEntryInfo traitA, ITraitEntryInfo traitB)
     {
         bool isFemale = Responder.Instance.CustomizeBabyDNAModel.IsFemale();

         string nameA = Responder.Instance.LocalizationModel.LocalizeString(isFemale, traitA.TraitNameInfo);
         string nameB = Responder.Instance.LocalizationModel.LocalizeString(isFemale, traitB.TraitNameInfo);

         return nameA.CompareTo(nameB);
     }

     /// <summary>
     /// Slot button id is kTraitSlot1 + index, so index 0 maps to kTraitSlot1 and index 1 to
     /// kTraitSlot2. The icon sits in layer 1 of the slot's MultiDrawable. The tag keeps the trait
     /// for CreateExternalTraitsTooltip, and a tooltip callback is attached only when a trait is
     /// present.
     /// </summary>
     void UpdateExternalTraitIcon(int index, ITraitEntryInfo trait)
     {
         Button slot = this.mModalDialogWindow.GetChildByID((uint)ControlIDs.kTraitSlot1 + (uint)index, true) as Button;
         if (slot != null)
         {
             MultiDrawable base2Draw = slot.Drawable as MultiDrawable;
             IconDrawable traitIconDraw = base2Draw[1] as IconDrawable;
             if (traitIconDraw != null)
             {
                 traitIconDraw.Image = trait == null ? null : CASCharacter.GetTraitIcon(trait);
                 slot.Invalidate();
             }
             slot.Tag = trait;
             if (trait == null)
             {
                 slot.CreateTooltipCallbackFunction = null;
             }
             else
             {
                 slot.CreateTooltipCallbackFunction = new WindowBase.CreateTooltipCallback(CreateExternalTraitsTooltip);
             }
         }
     }

     /// <summary>
     /// Places the tooltip at the slot's top-right corner, converted to screen coordinates through
     /// the parent window. Gendered text uses the model's gender in pregnant mode and mGender
     /// otherwise. It returns null when the slot tag holds no trait.
     /// </summary>
     Tooltip CreateExternalTraitsTooltip(Vector2 mousePos, WindowBase parent, ref Vector2 tooltipPosition)
     {
         tooltipPosition = new Vector2(parent.Area.BottomRight.x, parent.Area.TopLeft.y);
         tooltipPosition = parent.Parent.WindowToScreen(tooltipPosition);

         bool isFemale = false;
         if (this.mNeedToBePregnant)
         {
             isFemale = Responder.Instance.CustomizeBabyDNAModel.IsFemale();
         }
         else
         {
             isFemale = mGender == CASAgeGenderFlags.Female;
         }

         if (parent.Tag is ITraitEntryInfo)
         {
             ITraitEntryInfo trait = (ITraitEntryInfo)parent.Tag;
             return new CASTraitsTooltip(trait, this.mCurrentTraits, isFemale);
         }
         return null;
     }

     /// <summary>
     /// Rebuilds the grid from every stored preset of the model's eye part. In pregnant mode with
     /// saved data, the cell whose preset id matches the saved eye preset is selected and becomes
     /// mEyePartPreset.
     /// </summary>
     void PopulateEyeColorGrid()
     {
         mEyeColorGrid.Clear();

         ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("EyeColorPresetGridItem", 0);
         CASPart eyePart = Responder.Instance.CustomizeBabyDNAModel.GetEyePart();

         uint numPresets = CASUtils.PartDataNumPresets(eyePart.Key);

         ArrayList presets = new ArrayList();
         for (uint presetIndex = 0; presetIndex < numPresets; presetIndex++)
         {
             CASPartPreset p = new CASPartPreset(eyePart, CASUtils.PartDataGetPresetId(eyePart.Key, presetIndex), CASUtils.PartDataGetPreset(eyePart.Key, presetIndex));
             presets.Add(p);
         }

         // Reversed order shows the last stored preset first; presets [P0, P1, P2] appear as P2,
         // P1, P0.
         presets.Reverse();

         for (int presetIndex = 0; presetIndex < numPresets; presetIndex++)
         {
             CASPartPreset p = presets[presetIndex] as CASPartPreset;
             AddPresetGridItem(mEyeColorGrid, layoutKey, p, eyePart, (uint)presetIndex + 1);
             if (mNeedToBePregnant && Responder.Instance.CustomizeBabyDNAModel.IsBabyAlreadyCustomized())
             {
                 if (p.mPresetId == Responder.Instance.CustomizeBabyDNAModel.GetEyeColorPreset().mPresetId)
                 {
                     mEyeColorGrid.SelectedItem = presetIndex;
                     mEyePartPreset = p;
                 }
             }
         }

         // If this is the first time through, select the first preset
         if (mEyeColorGrid.SelectedItem == -1 && mSetUpCustomEyeColor == false)
         {
             mEyeColorGrid.SelectedItem = 0;
             // After the reversal, item 0 is the last stored preset, so mEyePartPreset is set to
             // match the selected cell.
             mEyePartPreset = presets[0] as CASPartPreset;
         }
     }

     /// <summary>
     /// Loads a new copy of the cell layout for each preset. A preset whose custom content type is
     /// disabled is skipped. An id equal to kBadControlID is sent as -1 in the thumbnail key. The
     /// cell is tagged with the CASPartPreset, which OnEyeColorSelectionChanged casts back.
     /// </summary>
     void AddPresetGridItem(ItemGrid catalog, ResourceKey layoutKey, Sims3.UI.CAS.CASPartPreset preset, CASPart part, uint idx)
     {
         WindowBase gridItem = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1);
         if (gridItem != null)
         {
             Sims3.SimIFace.CustomContent.ResourceKeyContentCategory customType = UIUtils.GetCustomContentType(part.Key, preset.mPresetId);

             if (UIUtils.IsContentTypeDisabled(customType))
             {
                 return;
             }

             Window w = gridItem.GetChildByID(kItemThumbnailWindow, true) as Window;
             if (w != null)
             {
                 ImageDrawable imgDrawable = w.Drawable as ImageDrawable;
                 if (imgDrawable != null)
                 {
                     int presetId = preset.mPresetId == kBadControlID ? -1 : (int)preset.mPresetId;
                     Sims3.SimIFace.ThumbnailKey key = new Sims3.SimIFace.ThumbnailKey(preset.mPart.Key, presetId, (uint)preset.mPart.BodyType, (uint)preset.mPart.AgeGenderSpecies, Sims3.SimIFace.ThumbnailSize.Large);

                     imgDrawable.Image = UIManager.GetCASThumbnailImage(key);
                     w.Visible = true;
                     w.Invalidate();
                 }
             }

             CustomContentIcon c = gridItem.GetChildByID(kItemCustom, true) as CustomContentIcon;
             c.ContentType = customType;

             catalog.AddItem(new ItemGridCellItem(gridItem, preset));
         }
     }

     /// <summary>
     /// Rebuilds the grid from the CAS model's hair presets and picks a selection. When the model
     /// has no advanced preset index, mHairColor comes from the first preset. The grid then selects
     /// nothing if a customized colour was already set, and item 0 otherwise. Pregnant mode may
     /// then override the selection through ReselectCurrentHairPresetItem.
     /// </summary>
     void PopulateHairColorPresets()
     {
         ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("HairColorPresetGridItem", 0);

         mHairColorGrid.Clear();

         List<Object> colorPresets = Responder.Instance.CASModel.GetHairColorPresets();
         foreach (Object p in colorPresets)
         {
             ResourceKey preset = (ResourceKey)p;
             Sims3.SimIFace.CustomContent.ResourceKeyContentCategory customType = UIUtils.GetCustomContentType(preset);
             AddHairColorGridItem(mHairColorGrid, layoutKey, preset, customType);
         }

         mHairColorGrid.Tag = false;

         int index = Responder.Instance.CustomizeBabyDNAModel.FindCurrentAdvancedColorPresetIndex();
         // if baby has not been customized and not has been created on screen, then the hair color should be black. Other wise, the hair color should be saved one
         if(index == -1)
         {
             // Indexing element 0 requires at least one hair preset; an empty list throws
             // ArgumentOutOfRangeException.
             mHairColor = Sims3.Metadata.ColorInfo.FromResourceKey((Sims3.SimIFace.ResourceKey)colorPresets[0]).Colors;
             mHairColorGrid.SelectedItem = Responder.Instance.CustomizeBabyDNAModel.HasCustomizedColorBeenSet() ? -1 : 0;
         }
         else
         {
             // SelectedTag is read right after the selection is set, so mHairColor matches the
             // cell at the model's index.
             mHairColorGrid.SelectedItem = index;
             Sims3.SimIFace.ResourceKey newHairPresetKey = (Sims3.SimIFace.ResourceKey)mHairColorGrid.SelectedTag;
             mHairColor = Sims3.Metadata.ColorInfo.FromResourceKey(newHairPresetKey).Colors;
         }

         if (mNeedToBePregnant)
         {
             ReselectCurrentHairPresetItem();
         }
     }

     /// <summary>
     /// Each cell shows up to kNumHairColors swatches, with child IDs 48 to 51. A preset with 3
     /// colours shows 48, 49 and 50 and hides 51. The cell is tagged with the preset's ResourceKey,
     /// which the selection and trash handlers cast back.
     /// </summary>
     void AddHairColorGridItem(ItemGrid grid, ResourceKey layoutKey, Sims3.SimIFace.ResourceKey preset, Sims3.SimIFace.CustomContent.ResourceKeyContentCategory contentType)
     {
         WindowBase gridItem = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1);
         if (gridItem != null)
         {
             WindowBase thumbnailWindow = gridItem.GetChildByID(kItemThumbnailWindow, true);

             Sims3.Metadata.ColorInfo hairPreset = Sims3.Metadata.ColorInfo.FromResourceKey(preset);

             int numPresets = hairPreset.Colors.Length;
             for (int i = 0; i < kNumHairColors; ++i)
             {
                 WindowBase colorThumbnailWindow = thumbnailWindow.GetChildByID(kItemThumbnailColor1 + (uint)i, false);

                 if (i < hairPreset.Colors.Length)
                 {
                     colorThumbnailWindow.Visible = true;
                     colorThumbnailWindow.ShadeColor = hairPreset.Colors[i];
                 }
                 else
                 {
                     colorThumbnailWindow.Visible = false;
                 }
             }

             CustomContentIcon c = gridItem.GetChildByID(kItemCustom, true) as CustomContentIcon;
             c.ContentType = contentType;

             grid.AddItem(new ItemGridCellItem(gridItem, preset));
         }
     }

     /*
      * Force the selected hair colors array to update. This is usually called after coming out of the advanced color dialog.
      */
     private void ReselectCurrentHairPresetItem()
     {
         // When the model finds no matching preset (-1), the selection and mHairColor chosen by
         // PopulateHairColorPresets stay as they were.
         int index = Responder.Instance.CustomizeBabyDNAModel.FindCurrentHairColorPresetIndex();
         if (index != -1)
         {
             mHairColorGrid.SelectedItem = index;
             Sims3.SimIFace.ResourceKey newHairPresetKey = (Sims3.SimIFace.ResourceKey)mHairColorGrid.SelectedTag;
             mHairColor = Sims3.Metadata.ColorInfo.FromResourceKey(newHairPresetKey).Colors;
         }
     }

     /// <summary>
     /// Returns false without opening anything during a screen grab. NeedToBePregnant is set before
     /// Init because SetBackground reads it. StartModal returns when EndDialog ends the dialog, and
     /// Result then says whether accept was clicked.
     /// </summary>
     public static bool Show(ulong SimId, bool needToBePregnant)
     {
         //If screengrab in progress, don't open the dialog
         if (ScreenGrabController.InProgress)
         {
             return false;
         }

         CustomizeBabyDNAUI dialog = new CustomizeBabyDNAUI(SimId);
         dialog.NeedToBePregnant = needToBePregnant;
         dialog.Init();
         dialog.StartModal();
         return dialog.Result;
     }
 }
}
