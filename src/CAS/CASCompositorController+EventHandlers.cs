/*
 * Handles the color and material editing events of the pattern design panel: picking and dragging
 * color swatches, typing colors as hex or RGB numbers, clicking and saving items in the material
 * bin, and closing or cancelling a design session. A left press on a swatch selects it at once and
 * schedules a pickup task after kPickupDelay seconds; either that task or moving past the drag
 * distance starts the drag, which records the source slot and design object. Drop handlers write
 * colors into every sub-pattern listed in the selected skewer window's Tag through
 * UpdatePatternColor, then copy the first sub-pattern's colors into mSavedColors. Picker and text
 * edits go through the shared mColorPickerColor, mColorFinalized, the pattern update timer and
 * ApplyColor. Close and cancel share mCloseTask, so only one of them can be pending, and their
 * slow waits run in simulator tasks.
 */
namespace Sims3.UI.CAS
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml.Serialization;
    using Sims3.Metadata;
    using Sims3.SimIFace;
    using Sims3.SimIFace.CAS;
    using Sims3.SimIFace.CustomContent;
    using Sims3.UI;
    using Sims3.UI.Hud;
    using Sims3.UI.Store;

    public partial class CASCompositorController : Window
    {
      /// <summary>
      /// Drops a dragged color between swatches. The drop position is the marker's ID offset from
      /// ColorsInsertionMark1, so marker N sits before swatch N. Each sub-pattern of the selected
      /// skewer slot gets the same shift of its colors.
      /// </summary>
      private void OnColorsInsertionMarkDragDrop(WindowBase sender, UIDragEventArgs args)
      {
        // Drops from material or multi-color drags are ignored, so only single-color drags reach
        // the shift logic.
        if (mDragType != DragType.Color) return;

        if (!(args.Data is Color)) return;
        if (mCurrentDesignObject==null || mCurrentDesignObject.Processing || mMaterialSkewerSelectedPattern==-1) return;
        Audio.StartSound("ui_style_plop");
        Color color = (Color)args.Data;
        int currentSelectedColor = MaterialSkewerSelectedPattern;
        // Each skewer slot window keeps in its Tag the names of the sub-patterns it drives; all of
        // them are kept in step.
        List<string> subPatterns = mMaterialsSkewerPatternWindow[MaterialSkewerSelectedPattern].Tag as List<string>;
        int c = subPatterns.Count;
        for (int i = 0; i < c; i++)
        {
          string patternName = subPatterns[i];
          Complate pattern = mCurrentPreset.Value[patternName];
          // Neighbor colors are read from the popup swatch windows' ShadeColor, not from this
          // sub-pattern, so every sub-pattern is shifted using the colors shown on screen.
          int numPatternColors = CompositorUtil.GetPatternColors(pattern).Length;
          Window[] colorWins = new Window[numPatternColors];
          Window skewerColorThumb = null;
          // Only the last sub-pattern gets the skewer thumbnail, its own slot index instead of -1,
          // and true as the final flag on the write that places the dropped color.
          if (i == (c - 1))
            skewerColorThumb = mMaterialsSkewerPatternWindow[MaterialSkewerSelectedPattern];
          for (int j = 0; j < numPatternColors; j++)
          {
            colorWins[j] = mColorsPopupWindow[j];
          }
          int dropIndex = (int)sender.ID - (int)ControlId.ColorsInsertionMark1;
          // A reorder within the same pattern applies only when the drag came from this design
          // object and this skewer slot and started on a real swatch. Any other drop is an insert.
          if (mDraggedPatternObject.MatchesCurrent() && mDraggedColorPatternIndex == currentSelectedColor && mDraggedColorIndex!=-1)
          {
            // Moving right: slots from the source up to one before the marker each take their
            // right neighbor's color, and the dragged color lands at dropIndex-1. Example: dragged
            // 0, marker 3 gives slot 0 = old 1, slot 1 = old 2, slot 2 = dragged.
            if (mDraggedColorIndex < dropIndex)
            {
              for (int j = mDraggedColorIndex; j < dropIndex; j++)
              {
                if (j == (dropIndex - 1))
                  UpdatePatternColor(pattern, patternName, j, CompositorUtil.ColorToVector3(color), ((i == (c - 1)) ? j : -1), skewerColorThumb, true, (i == (c - 1)));
                else
                  UpdatePatternColor(pattern, patternName, j, CompositorUtil.ColorToVector3(colorWins[j + 1].ShadeColor), ((i == (c - 1)) ? j : -1), skewerColorThumb, false, false);
              }
            }
            else if (mDraggedColorIndex > dropIndex)
            {
              for (int j = mDraggedColorIndex; j >= dropIndex; j--)
              {
                if (j == (dropIndex))
                  UpdatePatternColor(pattern, patternName, j, CompositorUtil.ColorToVector3(color), ((i == (c - 1)) ? j : -1), skewerColorThumb, true, (i == (c - 1)));
                else
                  UpdatePatternColor(pattern, patternName, j, CompositorUtil.ColorToVector3(colorWins[j - 1].ShadeColor), ((i == (c - 1)) ? j : -1), skewerColorThumb, false, false);
              }
            }
          }
          else
          {
            for (int j = (numPatternColors - 1); j >= dropIndex; j--)
            {
              if (j == (dropIndex))
                UpdatePatternColor(pattern, patternName, j, CompositorUtil.ColorToVector3(color), ((i == (c - 1)) ? j : -1), skewerColorThumb, true, (i == (c - 1)));
              else
                UpdatePatternColor(pattern, patternName, j, CompositorUtil.ColorToVector3(colorWins[j - 1].ShadeColor), ((i == (c - 1)) ? j : -1), skewerColorThumb, false, false);
            }
          }
        }
        // mSavedColors is refreshed from the first sub-pattern only, once all sub-pattern writes
        // are done.
        Complate cPattern = mCurrentPreset.Value[subPatterns[0]];
        Color[] cPatternColors = CompositorUtil.GetPatternColors(cPattern);
        for (int j = 0; j < cPatternColors.Length; j++)
        {
          mSavedColors[j] = CompositorUtil.ColorToVector3(cPatternColors[j]);
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void OnColorChanged(Vector3 color)
      {
        // Picker changes count only when no selection is queued: mColorToSelect is set to -1 by
        // the palette press and to a swatch index by the grid press while the object is
        // processing, so -2 is the value neither of them uses.
        if ( (mMaterialToSelect == -1) && (mColorToSelect == -2) )
        {
          // The timer is started only if it is idle, so a stream of picker moves leaves one run
          // pending while mColorPickerColor holds the latest color.
          if (!mPatternUpdateTimer.IsRunning())
            mPatternUpdateTimer.Start();
          
          mColorPickerColor = color;
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void OnColorFinalized()
      {
        // Same queued-selection guard as OnColorChanged. This handler sets only the finalized flag
        // and leaves the stored color alone.
        if ( (mMaterialToSelect == -1) && (mColorToSelect == -2) )
        {
          if (!mPatternUpdateTimer.IsRunning())
            mPatternUpdateTimer.Start();
          
          mColorFinalized = true;
        }
      }

      /////////////////////////////////////////////////////////////////////
      private int SelectedColorIndex
      {
        get { return mSelectedColorIndex; }
        // Keeps the four swatch buttons, their point markers and the palette drag button in step.
        // Value -1 means the palette is selected, and 0 to 3 means a swatch is; value must stay
        // below 4 because it indexes the button array.
        set
        {
          for (int i = 0; i < 4; i++)
          {
            // The matching slot's Selected flag is left alone inside the loop and set just below,
            // but only for non-negative values.
            if (i == value)
              mColorsPopupPoint[i].Visible = true;
            else
            {
              mColorsPopupButton[i].Selected = false;
              mColorsPopupPoint[i].Visible = false;
            }
          }
          if (value >= 0)
          {
            mColorsPopupButton[value].Selected = true;
            mColorsDragButton.Selected = false;
          }
          else
          {
            mColorsDragButton.Selected = true;
          }
          mSelectedColorIndex = value;
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void StartColorDrag()
      {
        // Runs either from the delayed pickup task or from a mouse move, so the controller may
        // already be gone when the task fires.
        if (Instance==null) return;
        // The dragged slot comes from which popup button was pressed, as an offset from
        // ColorsPopupButton1.
        mDraggedColorIndex = (int)mClickedWin.ID - (int)ControlId.ColorsPopupButton1;

        Window swatchColorWin = mColorsPopupWindow[mDraggedColorIndex] as Window;

        // Both cursor windows take the swatch color, so the drag cursor shows the color being
        // moved.
        mCursorColorWindow[0].ShadeColor = swatchColorWin.ShadeColor;
        mCursorColorWindow[1].ShadeColor = swatchColorWin.ShadeColor;

        // start the drag event
        StartDragDrop(swatchColorWin.ShadeColor,
                      95343113u,
                      95343114u,
                      true);

        mDragType = DragType.Color;
        // The source button is shaded with kDraggedPatternShadeColor to mark the slot being
        // lifted.
        mColorsPopupButton[mDraggedColorIndex].ShadeColor = kDraggedPatternShadeColor;
        // The slot and object recorded here are what the insertion-mark drop checks to decide
        // between a reorder and an insert.
        mDraggedColorPatternIndex = MaterialSkewerSelectedPattern;
        mDraggedPatternObject = mCurrentDesignObject;
        ClearClickEvent();
        Audio.StartSound("ui_style_pickup");
      }

      /////////////////////////////////////////////////////////////////////
      private void ColorSelect(int colorToChange, bool immediate)
      {
        // Choosing a single swatch turns off the palette button. The picker always shows the color
        // from the first sub-pattern.
        mColorsDragButton.Selected = false;

        List<string> subPatterns = mMaterialsSkewerPatternWindow[MaterialSkewerSelectedPattern].Tag as List<string>;
        string patternName = subPatterns[0];
        Complate pattern = mCurrentPreset.Value[patternName];

        SelectedColorIndex = colorToChange;
        mColorPickerColor = CompositorUtil.GetPatternColor(pattern, SelectedColorIndex);

        mMaterialsColorPicker.StartingColor = mColorPickerColor;
        mMaterialsColorPicker.Color = mColorPickerColor;

        // Channels in 0..1 are scaled to 0..255 and truncated. Example: (1.0, 0.5, 0.0) gives
        // "ff7f00" and the captions 255, 127, 0.
        mMaterialsColorHex.Caption = string.Format("{0:x2}{1:x2}{2:x2}",
                                                   (int)(mColorPickerColor.x * 255.0f),
                                                   (int)(mColorPickerColor.y * 255.0f),
                                                   (int)(mColorPickerColor.z * 255.0f));
        mMaterialsColorRed.Caption = ((int)(mColorPickerColor.x * 255.0f)).ToString();
        mMaterialsColorGreen.Caption = ((int)(mColorPickerColor.y * 255.0f)).ToString();
        mMaterialsColorBlue.Caption = ((int)(mColorPickerColor.z * 255.0f)).ToString();
        if (immediate)
          Audio.StartSound("ui_tertiary_button");
      }

      /////////////////////////////////////////////////////////////////////
      private void OnMaterialsColorGridMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
      {
        // With no object or no skewer slot, the press is consumed when the button is enabled but
        // has no effect.
        if (mCurrentDesignObject==null || mMaterialSkewerSelectedPattern==-1)
        {
          if (sender.Enabled)
            eventArgs.Handled = true;
          return;
        }

        // While the object is processing, the pressed swatch is only queued in mColorToSelect and
        // nothing else happens.
        if (mCurrentDesignObject.Processing)
        {
          mColorToSelect = (int)sender.ID - (int)ControlId.ColorsPopupButton1;
          if (sender.Enabled)
            eventArgs.Handled = true;
          return;
        }

        if ( (eventArgs.MouseKey == MouseKeys.kMouseLeft) && sender.Enabled )
        {
          mClickedWin = sender;
          mMouseClickPos = sender.WindowToScreen(eventArgs.MousePosition);
          // The swatch is selected on the press itself. The drag begins later, either from the
          // pickup task after kPickupDelay seconds or from a move.
          ColorSelect((int)mClickedWin.ID - (int)ControlId.ColorsPopupButton1, true);
          mPickupScript = Simulator.AddObject(new OneShotFunctionTask(StartColorDrag,
                                                                      StopWatch.TickStyles.Seconds,
                                                                      kPickupDelay));
          // Capturing the mouse keeps move and up events coming to this button even after the
          // cursor leaves it.
          UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
          eventArgs.Handled = true;
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void OnMaterialsColorGridMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
      {
        if ( (mMouseClickPos != kInvalidMousePos) && (mClickedWin != null ))
        {
          Vector2 mousePos = sender.WindowToScreen(eventArgs.MousePosition);
          // Squared lengths are compared, which avoids a square root. The drag starts as soon as
          // the pointer has moved farther than the UI drag distance from the press point.
          if ((mousePos - mMouseClickPos).LengthSqr() > UIManager.kMouseDragDistanceSquared)
          {
            StartColorDrag();
            return;
          }
        }
        else if (sender.Enabled)
        {
          eventArgs.Handled = true;
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void OnMaterialsColorGridMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
      {
        if ((eventArgs.MouseKey == MouseKeys.kMouseLeft) && mClickedWin != null)
        {
          // A left release with a recorded press releases the capture and clears the press state.
          // Other releases are only consumed.
          UIManager.ReleaseCapture(InputContext.kICMouse, sender);
          ClearClickEvent();
        }
        else
        {
          if (sender.Enabled)
            eventArgs.Handled = true;
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void OnMaterialsColorHoverDragOver(WindowBase sender, UIDragEventArgs args)
      {
        // Hovering a color drag over the swatch area shows the insertion markers. This handler
        // does not accept the drop.
        if (mDragType == DragType.Color)
        {
          mColorsInsertionMarkers.Visible = true;
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void OnColorPopupGridDragDrop(WindowBase sender, UIDragEventArgs args)
      {
        // Replaces one swatch's color in every sub-pattern. The insertion-mark handler shifts
        // colors instead.
        if (!(args.Data is Color))
          return;
        if (mCurrentDesignObject==null || mCurrentDesignObject.Processing || mMaterialSkewerSelectedPattern==-1) return;
        int colorToChange = (int)sender.ID - (int)ControlId.ColorsPopupButton1;

        // Dropping a color back onto its own source slot plays no sound. The write still happens.
        if (mDraggedColorIndex != colorToChange)
          Audio.StartSound("ui_style_plop");

        Color color = (Color)args.Data;
        // Converts 0..255 channels to the 0..1 vector form. Example: Red 255, Green 128, Blue 0
        // gives (1.0, 0.502, 0.0).
        Vector3 skewerColor = new Vector3((float)color.Red / 255.0f, (float)color.Green / 255.0f, (float)color.Blue / 255.0f);
        List<string> subPatterns = (mMaterialsSkewerPatternWindow[MaterialSkewerSelectedPattern].Tag as List<string>);
        int c = subPatterns.Count;
        for (int i = 0; i < c; i++)
        {
          string patternName = subPatterns[i];
          // Only the last sub-pattern passes the slot index, the skewer window and true as the
          // final flag. Earlier ones pass -1, null and false.
          UpdatePatternColor(mCurrentPreset.Value[patternName], patternName, colorToChange, skewerColor, ((i == (c - 1)) ? colorToChange : -1), ((i == (c - 1)) ? mMaterialsSkewerPatternWindow[MaterialSkewerSelectedPattern] : null), true, (i == (c - 1)));
        }
        // mSavedColors is refreshed from the first sub-pattern after all writes are done.
        Complate cPattern = mCurrentPreset.Value[subPatterns[0]];
        Color[]  cPatternColors = CompositorUtil.GetPatternColors(cPattern);
        for (int i = 0; i < cPatternColors.Length; i++)
        {
          mSavedColors[i] = CompositorUtil.ColorToVector3(cPatternColors[i]);
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void OnColorPopupGridDragOver(WindowBase sender, UIDragEventArgs args)
      {
        if (mDragType == DragType.Color)
        {
          mColorsInsertionMarkers.Visible = true;
          // Setting Result accepts the drop, and it is set only for an enabled swatch during a
          // color drag.
          if (sender.Enabled)
            args.Result = true;
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void OnColorHexEditValidate(WindowBase sender, UITextValidateEventArgs eventArgs)
      {
        // An empty change is allowed so the field can be cleared. Anything else must parse as
        // hexadecimal.
        eventArgs.TextValidated = true;
        int hexVal;
        string textChange = eventArgs.TextChange;

        if ( (textChange.Length != 0) && !int.TryParse(textChange, System.Globalization.NumberStyles.HexNumber, null, out hexVal) )
        {
          eventArgs.TextValidated = false;
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void OnColorHexEditAccepted(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
      {
        int hexVal;
        string captionVal = mMaterialsColorHex.Caption;

        // Parsing goes through int with NumberStyles.HexNumber. The value is then cast to UInt32
        // to build a Color, so "ff8000" becomes 0xFF8000 before conversion.
        if ( (captionVal.Length != 0) && int.TryParse(captionVal, System.Globalization.NumberStyles.HexNumber, null, out hexVal) )
        {
          Vector3 dat = CompositorUtil.ColorToVector3(new Color((UInt32)hexVal));
          // An unchanged color skips ApplyColor, so pressing Enter on an untouched field does
          // nothing.
          if (dat != mColorPickerColor)
          {
            mColorPickerColor = dat;
            mMaterialsColorPicker.StartingColor = mColorPickerColor;
            mMaterialsColorPicker.Color = mColorPickerColor;
            mColorFinalized = true;
            ApplyColor();
          }
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void OnColorHexEditFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
      {
        // Only focus lost through the mouse applies the text. Keyboard focus moves, such as the
        // Tab cycling in OnColorTab, leave the value unapplied.
        if (eventArgs.InputContext == InputContext.kICMouse)
        {
          int hexVal;
          string captionVal = mMaterialsColorHex.Caption;

          if ( (captionVal.Length != 0) && int.TryParse(captionVal, System.Globalization.NumberStyles.HexNumber, null, out hexVal) )
          {
            Vector3 dat = CompositorUtil.ColorToVector3(new Color((UInt32)hexVal));
            if (dat != mColorPickerColor)
            {
              mColorPickerColor = dat;
              mMaterialsColorPicker.StartingColor = mColorPickerColor;
              mMaterialsColorPicker.Color = mColorPickerColor;
              mColorFinalized = true;
              ApplyColor();
            }
          }
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void OnColorEditValidate(WindowBase sender, UITextValidateEventArgs eventArgs)
      {
        eventArgs.TextValidated = true;
        int colorVal;
        string textChange = eventArgs.TextChange;

        // Decimal parsing only. The 0 to 255 range is enforced when the value is accepted, not
        // while typing.
        if ( (textChange.Length != 0) && !int.TryParse(textChange, out colorVal) )
        {
          eventArgs.TextValidated = false;
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void OnColorEditAccepted(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
      {
        // An empty field becomes "0" and a value above 255 is rewritten to "255". Both happen
        // before all three fields are read, so the rewritten captions are the ones used. Example:
        // typing 300 in red gives red = 255.
        if (sender.Caption.Length == 0)
          sender.Caption = "0";
        int colorVal = 0;
        if (int.TryParse(sender.Caption, out colorVal))
        {
          if (colorVal > 255) sender.Caption = "255";
          int r = 0;
          int g = 0;
          int b = 0;
          // All three channel fields are re-read, so accepting any one of them rebuilds the whole
          // color. A field that fails to parse counts as 0.
          int.TryParse(mMaterialsColorRed.Caption, out r);
          int.TryParse(mMaterialsColorGreen.Caption, out g);
          int.TryParse(mMaterialsColorBlue.Caption, out b);

          Vector3 dat = CompositorUtil.ColorToVector3(new Color(r,g,b));
          // The color is applied only when it differs from the current picker color.
          if (dat != mColorPickerColor)
          {
            mColorPickerColor = dat;
            mMaterialsColorPicker.StartingColor = mColorPickerColor;
            mMaterialsColorPicker.Color = mColorPickerColor;
            mColorFinalized = true;
            ApplyColor();
          }
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void OnColorEditFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
      {
        // Same rules as OnColorEditAccepted, applied only when focus is lost through the mouse.
        if (eventArgs.InputContext == InputContext.kICMouse)
        {
          if (sender.Caption.Length == 0)
            sender.Caption = "0";
          int colorVal = 0;
          if (int.TryParse(sender.Caption, out colorVal))
          {
            if (colorVal > 255) sender.Caption = "255";
            int r = 0;
            int g = 0;
            int b = 0;
            int.TryParse(mMaterialsColorRed.Caption, out r);
            int.TryParse(mMaterialsColorGreen.Caption, out g);
            int.TryParse(mMaterialsColorBlue.Caption, out b);

            Vector3 dat = CompositorUtil.ColorToVector3(new Color(r, g, b));
            if (dat != mColorPickerColor)
            {
              mColorPickerColor = dat;
              mMaterialsColorPicker.StartingColor = mColorPickerColor;
              mMaterialsColorPicker.Color = mColorPickerColor;
              mColorFinalized = true;
              ApplyColor();
            }
          }
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void OnColorTab(WindowBase sender, UIEventArgs args)
      {
        TextEdit nextWindow = null;
        // Tab cycles hex, red, green, blue and back to hex. Other senders get no focus change.
        switch ((ControlId)(int)sender.ID)
        {
          case ControlId.MaterialsColorHex:
            {
              nextWindow = mMaterialsColorRed;
              break;
            }
          case ControlId.MaterialsColorRed:
            {
              nextWindow = mMaterialsColorGreen;
              break;
            }
          case ControlId.MaterialsColorGreen:
            {
              nextWindow = mMaterialsColorBlue;
              break;
            }
          case ControlId.MaterialsColorBlue:
            {
              nextWindow = mMaterialsColorHex;
              break;
            }
        }
        if (nextWindow != null)
        {
          UIManager.SetFocus(InputContext.kICKeyboard, nextWindow);
          // Placing the cursor at the end with the anchor at 0 selects the whole text, so typing
          // replaces it.
          nextWindow.CursorIndex = (uint)nextWindow.Caption.Length;
          nextWindow.AnchorIndex = 0;
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void OnMaterialsComboBoxChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
      {
        // The filter is the tag stored with the chosen combo entry.
        mCurrentFilter = mMaterialComboBox.EntryTags[(int)eventArgs.NewIndex] as string;
        // The save button's enabled state is read before the grid is cleared and passed to the
        // repopulate call.
        bool showMask = mMaterialsSaveButton.Enabled;
        mMaterialsWindowGrid.Clear();
        PopulateMaterialsBinGrid(showMask);
      }

      /////////////////////////////////////////////////////////////////////
      private void OnMaterialsWindowTabClick(WindowBase sender, UIButtonClickEventArgs args)
      {
        // A pending color edit is finalized before the control panel is switched.
        mCurrentDesignObject.RequestFinalize();
        // Swap out material control panel.
        switch ((ControlId)(int)sender.ID)
        {
          case ControlId.MaterialsTabButtonColorWheel:
            {
              // The color wheel tab shows the picker without presets. The swatch tab shows presets
              // from sSwatch1. The numbers tab swaps the picker for the hex and RGB fields.
              mMaterialsColorPicker.PresetsVisible = false;
              mMaterialsColorPicker.Visible = true;
              mMaterialsColorNumberWindow.Visible = false;
              break;
            }
          case ControlId.MaterialsTabButtonSwatch1:
            {
              mMaterialsColorPicker.PresetsVisible = true;
              mMaterialsColorPicker.Swatch = sSwatch1;
              mMaterialsColorPicker.Visible = true;
              mMaterialsColorNumberWindow.Visible = false;
              break;
            }
          case ControlId.MaterialsTabButtonNumbers:
            {
              mMaterialsColorPicker.Visible = false;
              mMaterialsColorNumberWindow.Visible = true;

              break;
            }
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void OnMaterialsCloseClick(WindowBase sender, UIButtonClickEventArgs args)
      {
        // Nothing happens while the window is disabled or while a close or cancel task is already
        // pending.
        if (!Enabled || mCloseTask != ObjectGuid.InvalidObjectGuid)
          return;

        mCurrentDesignObject.RequestFinalize();
        // A CAS object is committed to the part and disposed right away. Other objects are handed
        // to CloseHelper in a simulator task, which waits for processing to finish.
        if (mCurrentDesignObject is CASCompositorObject)
        {
          Responder.Instance.CASModel.RequestFinalizeCommitPresetToPart();
          mCurrentDesignObject.Dispose();
        }
        else
        {
          mCloseTask = Simulator.AddObject(new OneShotFunctionWithParams(CloseHelper, mCurrentDesignObject));
        }
        mHoverObject = null;
        mMaterialsBinWindow.Visible = false;
        mMaterialsSkewerWindow.Visible = false;
        mFullDesignMode = false;
        DesignModeToolActive = false;
        DesignModeToolActiveOrStarting = false;
        MaterialSkewerSelectedPattern = -1;
        mLastSkewerMaterialSelected = -1;
        mUndoRedoIndex=0;
        // Every undo entry except the live design object is disposed here, because the live object
        // is disposed above or by CloseHelper.
        foreach(CompositorObject cO in mUndoRedoQueue)
        {
          if (cO!=mCurrentDesignObject)
          {
            cO.Dispose();
          }
        }
        mUndoRedoQueue.Clear();
        mCurrentDesignObject=null;
        mDraggedPatternObject=null;
        // State is reset before CloseHelper may have run, so the panel closes without waiting for
        // the deferred object.
        if (ExitFullEditMode!=null) ExitFullEditMode();
        Audio.StartSound("ui_style_close");
      }
  
      /////////////////////////////////////////////////////////////////////
      private void CloseHelper(object arg)
      {
        // This runs later as a simulator task, so the controller may be gone. Instance is checked
        // again after the wait for the same reason.
        if (Instance==null) return;

        CompositorObject cO = arg as CompositorObject;
        if (cO!=null)
        {
          ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Processing"));
          // Sleep(0) yields to the simulator on each pass until the object finishes processing.
          // EndDesign and Dispose are only called after that.
          while (cO.Processing)
          {
            Simulator.Sleep(0);
          }
          if (Instance==null)
          {
            return;
          }
          cO.EndDesign(true);
          cO.Dispose();
          ProgressDialog.Close();
        }
        // Clearing mCloseTask lets the close and cancel buttons work again.
        mCloseTask=ObjectGuid.InvalidObjectGuid;
      }

      /////////////////////////////////////////////////////////////////////
      private void OnMaterialsCancelClick(WindowBase sender, UIButtonClickEventArgs args)
      {
        if (!Enabled || mCloseTask != ObjectGuid.InvalidObjectGuid)
          return;
        // Cancel runs as a simulator task, so the confirmation dialog and the processing waits in
        // CancelTask happen there rather than in the click handler.
        mCloseTask = Simulator.AddObject(new OneShotFunctionTask(CancelTask));
      }

      /////////////////////////////////////////////////////////////////////
      private void CancelTask()
      {
        ILocalizationModel loc = Responder.Instance.LocalizationModel;
        string localizedText = loc.LocalizeString("Ui/Caption/CreateAStyle:ConfirmCancelPrompt");
        string yesButtonText = loc.LocalizeString("Ui/Caption/Global:Yes");
        string noButtonText = loc.LocalizeString("Ui/Caption/Global:No");

        // With nothing to undo, the prompt is skipped and the cancel goes ahead at once.
        if (!Undoable || TwoButtonDialog.Show(localizedText, yesButtonText, noButtonText))
        {
          ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Processing"));

          // CAS objects skip the end-of-design steps. Other objects wait for their own processing,
          // end the design, then wait until ObjectDesigner finishes.
          if (!(mCurrentDesignObject is CASCompositorObject))
          {
            while (mCurrentDesignObject.Processing)
            {
              Simulator.Sleep(0);
            }
            mCurrentDesignObject.EndDesign(true);
            while (ObjectDesigner.IsProcessing)
            {
              Simulator.Sleep(0);
            }
          }
          ProgressDialog.Close();
          mDraggedPatternObject=null;
          mCurrentDesignObject = null;
          mHoverObject = null;
          mMaterialsBinWindow.Visible = false;
          mMaterialsSkewerWindow.Visible = false;
          mFullDesignMode = false;
          DesignModeToolActive = false;
          DesignModeToolActiveOrStarting = false;
          MaterialSkewerSelectedPattern = -1;
          mLastSkewerMaterialSelected = -1;
          // Undo entries are rolled back from newest to oldest, so later edits are undone before
          // the ones they built on.
          for (int i = (mUndoRedoQueue.Count-1); i >= 0; i--)
          {
            mUndoRedoQueue[i].UndoAll();
          }
          mUndoRedoIndex=0;
          mUndoRedoQueue.Clear();

          if (ExitFullEditMode!=null) ExitFullEditMode();
          Audio.StartSound("ui_style_close");
        }
        // mCloseTask is reset whether or not the user confirmed, so a declined cancel leaves the
        // panel usable.
        mCloseTask = ObjectGuid.InvalidObjectGuid;
      }

      /////////////////////////////////////////////////////////////////////
      private void StartPaletteDrag()
      {
        if (Instance==null) return;
        // start the drag event
        // create cursor
        if(mNumPatternColors > 1)
        {
          Color[] dragDropArray = new Color[4];
          for (int i=0; i < 4; i++)
          {
            dragDropArray[i] = mMultiColorsThumb[i].ShadeColor;
            for (int j=0; j < 2;j++)
            {
              mCursorMultiColorWindow[j, i].ShadeColor = dragDropArray[i];
            }
          }
          StartDragDrop(dragDropArray, 95343115u, 95343116u, true);
          mDragType = DragType.MultiColor;
        }
        else
        {
          // A single-color pattern drags like swatch 0. The recorded slot and object let the
          // insertion marks treat the drop as a reorder from slot 0.
          mDraggedColorIndex = 0;
          mCursorColorWindow[0].ShadeColor = mMultiColorsThumb[0].ShadeColor;
          mCursorColorWindow[1].ShadeColor = mMultiColorsThumb[0].ShadeColor;
          StartDragDrop(mMultiColorsThumb[0].ShadeColor, 95343113u, 95343114u, true);
          mDragType = DragType.Color;
          mDraggedColorPatternIndex = MaterialSkewerSelectedPattern;
          mDraggedPatternObject = mCurrentDesignObject;
        }
        ClearClickEvent();
        Audio.StartSound("ui_style_pickup");
      }

      /////////////////////////////////////////////////////////////////////
      private void PaletteSelect(bool immediate)
      {
        // Selecting the palette finalizes the pending edit. The picker then shows color 0 of the
        // first sub-pattern, with the same hex and RGB formatting as ColorSelect.
        mCurrentDesignObject.RequestFinalize();
        SelectedColorIndex = -1;
        mColorsDragButton.Selected = true;

        List<string> subPatterns = mMaterialsSkewerPatternWindow[MaterialSkewerSelectedPattern].Tag as List<string>;
        string patternName = subPatterns[0];
        Complate pattern = mCurrentPreset.Value[patternName];

        mColorPickerColor = CompositorUtil.GetPatternColor(pattern, 0);

        mMaterialsColorPicker.StartingColor = mColorPickerColor;
        mMaterialsColorPicker.Color = mColorPickerColor;

        mMaterialsColorHex.Caption = string.Format("{0:x2}{1:x2}{2:x2}", (int)(mColorPickerColor.x * 255.0f), (int)(mColorPickerColor.y * 255.0f), (int)(mColorPickerColor.z * 255.0f));
        mMaterialsColorRed.Caption = ((int)(mColorPickerColor.x * 255.0f)).ToString();
        mMaterialsColorGreen.Caption = ((int)(mColorPickerColor.y * 255.0f)).ToString();
        mMaterialsColorBlue.Caption = ((int)(mColorPickerColor.z * 255.0f)).ToString();
        if (immediate)
          Audio.StartSound("ui_tertiary_button");
      }

      /////////////////////////////////////////////////////////////////////
      private void OnMaterialsColorDragMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
      {
        if (mCurrentDesignObject==null || mMaterialSkewerSelectedPattern==-1) return;
        if (mCurrentDesignObject.Processing)
        {
          // While the object is processing, -1 is queued in mColorToSelect to mean the palette was
          // pressed.
          mColorToSelect = -1;
          Audio.StartSound("ui_tertiary_button");
          return;
        }
        if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
        {
          mClickedWin = sender;
          mMouseClickPos = sender.WindowToScreen(eventArgs.MousePosition);
          PaletteSelect(true);
          // As with the swatches, selection happens on the press, and the drag starts after
          // kPickupDelay seconds or on a move past the drag distance.
          mPickupScript = Simulator.AddObject(new OneShotFunctionTask(StartPaletteDrag,
                                                                      StopWatch.TickStyles.Seconds,
                                                                      kPickupDelay));
          UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void OnMaterialsColorDragMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
      {
        if ( (mMouseClickPos != kInvalidMousePos) && (mClickedWin != null ))
        {
          Vector2 mousePos = sender.WindowToScreen(eventArgs.MousePosition);
          if ((mousePos - mMouseClickPos).LengthSqr() > UIManager.kMouseDragDistanceSquared)
          {
            StartPaletteDrag();
          }
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void OnMaterialsColorDragMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
      {
        if ((eventArgs.MouseKey == MouseKeys.kMouseLeft) && mClickedWin != null)
        {
          UIManager.ReleaseCapture(InputContext.kICMouse, sender);
          ClearClickEvent();
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void MaterialsWindowGridItemClicked(WindowBase sender, ItemGridCellClickEvent clickedItem)
      {
        // Grid items with no tag are ignored.
        if (clickedItem.mTag != null)
        {
          Audio.StartSound("ui_tertiary_button");
          // Any temporary grid item is removed before the clicked item is applied.
          mMaterialsWindowGrid.RemoveTempItem();

          Complate applyPattern = null;
          Complate templatePattern = clickedItem.mTag as Complate;

          ResourceKey key;
          ColorInfo  colorInfo;
          //the actual metadata is saved in the GridItem's tag
          if (templatePattern != null)
          {
            // A template pattern is cloned, so applying and editing it leaves the grid item's copy
            // unchanged. Any other tag is treated as a resource key and converted through
            // ColorInfo.
            applyPattern = templatePattern.Clone() as Complate;
          }
          else
          {
            key = (ResourceKey)clickedItem.mTag;
            colorInfo = ColorInfo.FromResourceKey(key);
            applyPattern = CompositorUtil.ColorInfoToComplate(colorInfo);
          }

          // The material is applied only when it has a valid key and a skewer slot is selected.
          if ( (applyPattern != null) && (applyPattern.Key!=ResourceKey.kInvalidResourceKey) )
          {
            int actualSelection = MaterialSkewerSelectedPattern;
            if (actualSelection>=0)
            {
              //Put together a complete list of undo and redo VisualPropActions that would be taken when switching to this item
              ApplyMaterial(applyPattern,actualSelection,true,true);
            }
          }
          // Colors are refreshed even when nothing was applied.
          RepopulateColors(true);
          // The icon is the child window with ID 34, and its content type is remembered for later
          // saves.
          CustomContentIcon icon = clickedItem.mWin.GetChildByID(34, false) as CustomContentIcon;
          mLastSelectedType=(uint)icon.ContentType;
          // Favorite is allowed unless favorites are already shown. Trash is allowed for custom
          // content or in the favorites view. Share is allowed for local-user items.
          mMaterialsFavoriteButton.Enabled = (mCurrentFilter!=kFavoriteFilter);
          mMaterialsSaveButton.Enabled = false;
          mMaterialsTrashButton.Enabled = (icon.IsCustomContent || (mCurrentFilter==kFavoriteFilter));
          mMaterialsShareButton.Enabled = (icon.Localuser);
          // but be sure it's a legit pattern and not a generated theme
          if((applyPattern != null) && (applyPattern.Key == ResourceKey.kInvalidResourceKey))
          {
            mMaterialsShareButton.Enabled = false;
            return;
          }
          mUndoOnDelete = true;
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void OnMaterialsWindowGridDragDropHelper(object inObject)
      {
        // Runs as a simulator task from the grid drop, so the controller may be gone by then.
        if (Instance==null) return;
        ColorInfo ci = inObject as ColorInfo;
        if (ci != null)
        {
          // only save pattern if we're actively in the color bin or if we clicked on the favorite filter and we are calling that color a favorite
          if (mMaterialsSaveButton.Enabled || (mMaterialsFavoriteButton.Enabled && ci.Favorite))
          {
            // save the current pattern
            ResourceKey saveKey = ci.SaveCASPreset();
            Complate complatePattern = CompositorUtil.ColorInfoToComplate(ci);

            // The new preset may be converted from one category to another so some of
            // the metadata is missing from the pattern. To put it back in we quick
            // create a designer object and call ExportData to pick up the metadata.
            TextureCompositor t = complatePattern.CreateTextureCompositor();
            uint thumb = 0;
            if(t != null)
            {
              byte[] tData = t.ExportData(null, null, null);
              Sims3.SimIFace.ObjectDesigner.SetNewPattern(complatePattern.Name, tData);
              Sims3.SimIFace.ObjectDesigner.UpdateTextures();
              thumb = CompositorUtil.GetPatternThumbnail(complatePattern.Category, saveKey.InstanceId, tData);
            }
            else
            {
              thumb = CompositorUtil.GetPatternThumbnail(complatePattern.Category, saveKey.InstanceId, null);
            }


            // update the grid
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("MaterialsGridItem", 0);

            // if this is a favorite make sure the favorite pattern is displayed
            if (ci.Favorite && mCurrentFilter!=kFavoriteFilter)
            {
              mMaterialsFavoriteButton.Enabled = false;
              SetFilter(kFavoriteFilter);
              mMaterialsWindowGrid.Clear();
              PopulateMaterialsBinGrid();
            }
            else if (PatternFitsFilter(complatePattern.Category, ci.Favorite))
            {
              AddMaterialBinGridItem(layoutKey, saveKey, new UIImage(thumb), complatePattern.Name, UIUtils.GetCustomContentType(saveKey));
              SelectCurrentMaterialInBin();
              mMaterialsWindowGrid.ShowSelectedItem(!mMaterialsBinWindow.Visible);
            }
            else
            {
              if(ci.Favorite)
              {
                mMaterialsFavoriteButton.Enabled = false;
              }
              else
              {
                mMaterialsSaveButton.Enabled = false;
              }
            }
          }
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void OnMaterialsWindowGridDragDrop(WindowBase sender, UIDragEventArgs args)
      {
        // Only material drags are handled here. The dropped pattern goes through a ColorInfo round
        // trip before it replaces the first sub-pattern of the dragged slot in the preset.
        if (mDragType == DragType.Material)
        {
          Audio.StartSound("ui_style_plop");
          // set the new pattern based on the metadata
          Complate complatePattern = args.Data as Complate;
          ColorInfo ci = CompositorUtil.ComplateToColorInfo(complatePattern);
          List<string> subPatterns = mMaterialsRedirector[mDraggedPatternIndex];
          string patternName = subPatterns[0];
          Complate repPattern = CompositorUtil.ColorInfoToComplate(ci);
          mCurrentPreset.Value[patternName] = repPattern;
          // save it off so we know if we're going to the favorite filter (and know the CT 
          // in case we lose the displayed grid item, which can happen)
          ci.Favorite = mCurrentFilter==kFavoriteFilter;
          ci.FavoriteContentType = mLastSelectedType;
          // Save the pattern... This takes a fairly long time, so we call into an asynch helper function
          Simulator.AddObject(new OneShotFunctionWithParams(OnMaterialsWindowGridDragDropHelper, ci));
        }
      }

      /////////////////////////////////////////////////////////////////////
      private void OnMaterialsWindowGridDragOver(WindowBase sender, UIDragEventArgs args)
      {
        // if it's a legit metadata resource then we allow the drag drop
        if(args.Data is Complate)
        {
          // Any dragged pattern is accepted. Non-material drags are still filtered out in the drop
          // handler.
          args.Result = true;
        }
      }


    }
}
