/*
 * Handles the mouse, slider and drag-and-drop events of a coat layer editor, where each layer is a
 * grid row whose tag is a ComparableCASPart. Most handlers read a part's pattern set through
 * CompositorUtil.GetPatternsFromCASPart, change it or its layer number, and send the result to
 * Responder.Instance.CASModel. Slider and color handlers send a preview request while the value
 * moves and a committing request when the mouse is released. A drag goes through shared fields in
 * order: a mouse-down records mDraggedComparableCASPart and mMouseClickPos and captures the mouse,
 * a mouse-move past the drag distance starts the drag, the drop handlers accept or apply it, and
 * OnDragEnd resets that state. mEditingLayerGridItem names the row that the name editor or the
 * color picker acts on, so it is set before either one opens.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;

namespace Sims3.UI.CAS.CAP
{
	public partial class CAPCCMAdvanced : Window, ICASUINode
	{
		private void OnColorGridClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
		{
			// Clicks that land outside a cell have no window and change nothing, but the click
			// sound below still plays.
			if (itemClicked.mWin != null)
			{
				ResourceKey colorKey = (ResourceKey)itemClicked.mTag;
				if (colorKey != ResourceKey.kInvalidResourceKey)
				{
					SetCoatColors(colorKey, true);
					// The delete button is enabled only when the chosen color is a user preset,
					// because OnTrashColorInfoButtonClick can delete only those.
					mColorDeleteButton.Enabled = ObjectDesigner.IsUserColorInfoPreset(colorKey);
				}
			}

			Audio.StartSound("ui_tertiary_button");
		}

		private void OnLayerCategoryClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			switch ((ControlIDs)sender.ID)
			{
			case ControlIDs.LayersButton:
				SetLayersButtonSelected(true);
				break;
			case ControlIDs.BlendsButton:
				SetBlendButtonSelected(true);
				break;
			// Any sender ID other than the layers and blends buttons selects the coats view.
			default:
				SetCoatsButtonSelected(true);
				break;
			}
		}

		private void OnColorPickerClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// The picker acts on the selected row, which is remembered here so the task that runs
			// later still knows which row to edit.
			mEditingLayerGridItem = mLayerGrid.Items[mLayerGrid.SelectedItem];
			// Linked layers open the picker through a separate task from unlinked ones.
			if (mLayersAreLinked)
			{
				Simulator.AddObject(new OneShotFunctionTask(ShowColorPickerShiftTask));
			}
			else
			{
				Simulator.AddObject(new OneShotFunctionTask(ShowColorPickerTask));
			}
		}

		private void OnLayerNameClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// The button's Tag holds the row window, and that window's Tag holds the grid item, so
			// two steps reach the layer.
			WindowBase winChild = sender.Tag as WindowBase;
			mEditingLayerGridItem = (ItemGridCellItem)winChild.Tag;

			// The name editor is placed at the clicked button's screen position, so it appears
			// over the row being renamed.
			mLayerNameHolder.Position = sender.Parent.WindowToScreen(sender.Position);

			// extract name
			KeyValuePair<string, Dictionary<string, Complate>> partPatterns = CompositorUtil.GetPatternsFromCASPart((mEditingLayerGridItem.mTag as ComparableCASPart).CASPart);
			mLayerNameTextEdit.Caption = ExtractName(partPatterns);

			mLayerNameHolder.Visible = true;
			// Keyboard focus goes to the text box so the user can type at once; OnLayerNameAccept
			// applies the text and hides the editor.
			UIManager.SetFocus(InputContext.kICKeyboard, mLayerNameTextEdit);
		}

		private void OnLayerLinkClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			WindowBase winChild = sender.Tag as WindowBase;
			ItemGridCellItem gridChild = (ItemGridCellItem)winChild.Tag;
			ComparableCASPart thisComparableCASPart = gridChild.mTag as ComparableCASPart;
			CASPart part = thisComparableCASPart.CASPart;
			Complate pattern = null;
			KeyValuePair<string, Dictionary<string, Complate>> partPatterns = CompositorUtil.GetPatternsFromCASPart(part);
			bool isButtonSelected = eventArgs.ButtonSelected;

			// The pattern stored under the pattern set's own key is the one whose "Linked"
			// variable is changed; if it is missing or has no such variable, nothing is written
			// back to the part.
			if (partPatterns.Value.TryGetValue(partPatterns.Key, out pattern))
			{
				Complate.Variable linkedVar = pattern.FindVariable("Linked");
				if (linkedVar != null)
				{
					// bool.ToString writes "True" or "False"; the pattern is reprocessed, turned
					// into a preset string and committed to the part.
					linkedVar.Value = isButtonSelected.ToString();
					pattern.Process();

					string partPatternsString = CompositorUtil.GetPresetString(partPatterns);

					Responder.Instance.CASModel.RequestCommitPresetToPart(part, partPatternsString, true);
				}
			}

			// mLinkedCompParts is kept free of duplicates: a part is added only if absent and
			// removed when unlinked.
			if (isButtonSelected)
			{
				if (!mLinkedCompParts.Contains(thisComparableCASPart))
				{
					mLinkedCompParts.Add(thisComparableCASPart);
				}
			}
			else
			{
				mLinkedCompParts.Remove(thisComparableCASPart);
			}

			// refresh values
			if (thisComparableCASPart == (mLayerGrid.SelectedTag as ComparableCASPart))
			{
				mLayersAreLinked = isButtonSelected;
				UpdateMapSquare(part, partPatterns);
				PopulateColors();
			}
			else
			{
				UpdateMapSquare();
			}
		}

		private void OnLayerNameAccept(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
		{
			CASPart part = (mEditingLayerGridItem.mTag as ComparableCASPart).CASPart;
			KeyValuePair<string, Dictionary<string, Complate>> partPatterns = CompositorUtil.GetPatternsFromCASPart(part);

			// Nothing is applied while the editor is hidden, so an accept after the editor has
			// closed does nothing.
			if (mLayerNameHolder.Visible)
			{
				// The row's tooltip holds the current name; writing it back to the part is skipped
				// when the text did not change.
				if (mEditingLayerGridItem.mWin.TooltipText != mLayerNameTextEdit.Caption)
				{
					InjectName(partPatterns, mLayerNameTextEdit.Caption, part);
					mEditingLayerGridItem.mWin.TooltipText = mLayerNameTextEdit.Caption;
				}
				Audio.StartSound("ui_secondary_button");
				mLayerNameHolder.Visible = false;
			}
		}

		private void OnLayerColorClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			WindowBase winChild = sender.Tag as WindowBase;
			mEditingLayerGridItem = (ItemGridCellItem)winChild.Tag;
			// Unlike OnColorPickerClick, this always uses the unlinked picker task.
			Simulator.AddObject(new OneShotFunctionTask(ShowColorPickerTask));
		}

		private void OnTrashColorInfoButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// With no selected color the index is -1 and nothing happens; only user presets are
			// deleted, after which the color list is rebuilt.
			if (mColorsGrid.SelectedItem != -1)
			{
				ResourceKey colorInfo = (ResourceKey)mColorsGrid.SelectedTag;
				bool colorInfoIsPreset = ObjectDesigner.IsUserColorInfoPreset(colorInfo);
				if (colorInfoIsPreset)
				{
					Audio.StartSound("ui_style_delete");
					ColorInfo.DeletePreset(colorInfo);
					PopulateColors();
				}
			}
		}

		private void OnSliderChangeCommon(UIValueChangedEventArgs args)
		{
			// Records the value the slider had before the first change of a drag; later changes in
			// the same drag keep that first value.
			if (!mSliderChanged && args.OldValue != args.NewValue)
			{
				mInitialSliderValue = args.OldValue;
				mSliderChanged = true;
			}
		}

		private void OnSliderMouseUpCommon(int value)
		{
			// An undo step is added only when the released value differs from the starting value;
			// a slider dragged from 40 to 60 and back to 40 adds none. The flag is cleared either
			// way so the next drag starts fresh.
			if (mSliderChanged == true && mInitialSliderValue != value)
			{
				AddTempItem();
			}
			mSliderChanged = false;
		}

		private void OnOpacitySliderChange(WindowBase sender, UIValueChangedEventArgs args)
		{
			Slider slider = sender as Slider;

			if (slider == null)
			{
				return;
			}

			ComparableCASPart comparableCASPart = mLayerGrid.SelectedTag as ComparableCASPart;
			// Blank layers get no opacity, but the change is still tracked so the mouse-up logic
			// stays consistent.
			if (comparableCASPart != null && !comparableCASPart.Blank)
			{
				// The slider value is scaled to the range 0 to 1 by its maximum; for example a
				// value of 50 with a maximum of 100 gives 0.5. False sends a preview without
				// committing.
				SetOpacity(comparableCASPart.CASPart, (float)slider.Value / (float)slider.MaxValue, false);
			}

			OnSliderChangeCommon(args);
		}

		private void OnOpacitySliderMouseUp(WindowBase sender, UIMouseEventArgs args)
		{
			Slider slider = sender as Slider;

			if (slider == null)
			{
				return;
			}

			int sliderVal = slider.Value;
			// Undo tracking runs before the committing SetOpacity call, using the value read once
			// at release.
			OnSliderMouseUpCommon(sliderVal);
			ComparableCASPart comparableCASPart = mLayerGrid.SelectedTag as ComparableCASPart;
			if (comparableCASPart != null && !comparableCASPart.Blank)
			{
				SetOpacity(comparableCASPart.CASPart, (float)sliderVal / (float)slider.MaxValue, true);
			}
		}

		private void OnRotationSliderChange(WindowBase sender, UIValueChangedEventArgs args)
		{
			Slider slider = sender as Slider;

			if (slider == null)
			{
				return;
			}

			ComparableCASPart comparableCASPart = mLayerGrid.SelectedTag as ComparableCASPart;
			if (comparableCASPart != null && !comparableCASPart.Blank)
			{
				// The slider value is scaled to degrees: a value of 25 with a maximum of 100 gives
				// 25 / 100 * 360 = 90.
				SetRotation(comparableCASPart.CASPart, (float)slider.Value / (float)slider.MaxValue * 360.0f, false);
			}
			
			OnSliderChangeCommon(args);
		}

		private void OnRotationSliderMouseUp(WindowBase sender, UIMouseEventArgs args)
		{
			Slider slider = sender as Slider;

			if (slider == null)
			{
				return;
			}

			int sliderVal = slider.Value;
			OnSliderMouseUpCommon(sliderVal);
			ComparableCASPart comparableCASPart = mLayerGrid.SelectedTag as ComparableCASPart;
			if (comparableCASPart != null && !comparableCASPart.Blank)
			{
				// Same mapping as the change handler, but true commits the rotation on release.
				SetRotation(comparableCASPart.CASPart, (float)sliderVal / (float)slider.MaxValue * 360.0f, true);
			}
		}

		private void OnNumCurlsSliderChange(WindowBase sender, UIValueChangedEventArgs args)
		{
			Slider slider = sender as Slider;

			if (slider == null)
			{
				return;
			}

			// Maps the slider's 0 to maximum range onto kMinCurls to kMaxCurls: value 0 gives
			// kMinCurls, the maximum gives kMaxCurls, and half the maximum gives the midpoint. No
			// undo step is tracked for this slider.
			Responder.Instance.CASModel.RequestSetNumCurls(((float)slider.Value / (float)slider.MaxValue * (kMaxCurls - kMinCurls) + kMinCurls), false);
		}

		private void OnNumCurlsSliderMouseUp(WindowBase sender, UIMouseEventArgs args)
		{
			Slider slider = sender as Slider;

			if (slider == null)
			{
				return;
			}

			int sliderVal = slider.Value;
			// Same mapping as OnNumCurlsSliderChange, sent with commit true on release.
			Responder.Instance.CASModel.RequestSetNumCurls(((float)sliderVal / (float)slider.MaxValue * (kMaxCurls - kMinCurls) + kMinCurls), true);
		}

		private void OnFurMapSliderChange(WindowBase sender, UIValueChangedEventArgs args)
		{
			Slider slider = sender as Slider;

			if (slider == null)
			{
				return;
			}

			// The slider value is used directly as an index into mFurMaps, so the slider's range
			// has to stay inside that array's bounds.
			Responder.Instance.CASModel.RequestSetFurMap(mFurMaps[slider.Value], false);
		}

		private void OnFurMapSliderMouseUp(WindowBase sender, UIMouseEventArgs args)
		{
			Slider slider = sender as Slider;

			if (slider == null)
			{
				return;
			}

			int sliderVal = slider.Value;

			// Same index lookup as the change handler, committed on release.
			Responder.Instance.CASModel.RequestSetFurMap(mFurMaps[sliderVal], true);
		}

		private void OnCurlSizeSliderChange(WindowBase sender, UIValueChangedEventArgs args)
		{
			Slider slider = sender as Slider;

			if (slider == null)
			{
				return;
			}

			// Maps the slider linearly onto kMinCurlSize to kMaxCurlSize, in the same way as the
			// curl count slider.
			Responder.Instance.CASModel.RequestSetCurlSize(((float)slider.Value / (float)slider.MaxValue * (kMaxCurlSize - kMinCurlSize) + kMinCurlSize), false);
		}

		private void OnCurlSizeSliderMouseUp(WindowBase sender, UIMouseEventArgs args)
		{
			Slider slider = sender as Slider;

			if (slider == null)
			{
				return;
			}

			int sliderVal = slider.Value;

			// Committing form of the curl size mapping, sent on release.
			Responder.Instance.CASModel.RequestSetCurlSize(((float)sliderVal / (float)slider.MaxValue * (kMaxCurlSize - kMinCurlSize) + kMinCurlSize), true);
		}

		private void OnLayerSelectionChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
		{
			ComparableCASPart comparableCASPart = mLayerGrid.SelectedTag as ComparableCASPart;

			if (comparableCASPart != null)
			{
				CASPart part = comparableCASPart.CASPart;
				// A blank layer has no pattern set to read, so UpdateFromPart gets an empty pair
				// with null key and value.
				KeyValuePair<string, Dictionary<string, Complate>> patternPreset = new KeyValuePair<string, Dictionary<string, Complate>>(null, null);

				if (!comparableCASPart.Blank)
				{
					patternPreset = CompositorUtil.GetPatternsFromCASPart(part);
				}
				UpdateFromPart(comparableCASPart, patternPreset);
			}
		}
		#region Drag/drop helpers
		/// <summary>
		/// Starts a possible layer drag: with more than two rows, a left press on a paint layer
		/// records the press point and captures the mouse, and the drag itself begins in
		/// OnLayerGridMouseMove. Other layers are not dragged from here.
		/// </summary>
		private void OnLayerGridMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
			{
				ItemGrid grid = mLayerGrid;
				ItemGridCellItem itemChild = new ItemGridCellItem();

				// begin to detect a drag/drop on a layer item
				if (grid.GetItemAtPosition(eventArgs.MousePosition, ref itemChild))
				{
					Audio.StartSound("ui_tertiary_button");
					// With two rows or fewer there is no layer drag, and mDraggedComparableCASPart
					// is not set here.
					if (grid.Count > 2)
					{
						mDraggedComparableCASPart = itemChild.mTag as ComparableCASPart;

						if (mDraggedComparableCASPart.CASPart.BodyType == BodyTypes.Paint)
						{
							mMouseClickPos = sender.WindowToScreen(eventArgs.MousePosition);
							UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
						}
						else
						{
							mDraggedComparableCASPart = null;
						}
					}
				}
			}
		}

		private void OnLayerGridMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			// A drag is pending only while a press point and a dragged part are both recorded;
			// otherwise the move only updates the hover cursor.
			if (mMouseClickPos != kInvalidMousePos && mDraggedComparableCASPart != null)
			{
				// Continue dragging if the cursor moved minimum distance outside of mouse click
				if ((sender.WindowToScreen(eventArgs.MousePosition) - mMouseClickPos).LengthSqr() > UIManager.kMouseDragDistanceSquared)
				{
					// Capture is released before the drag starts, and ClearClickEvent below ends
					// the press so the release is not also taken as a click.
					UIManager.ReleaseCapture(InputContext.kICMouse, sender);

					mLayerDragWindowHolder.Visible = true;
					KeyValuePair<string, Dictionary<string, Complate>> partPatterns = CompositorUtil.GetPatternsFromCASPart(mDraggedComparableCASPart.CASPart);
					// Both cursor windows are filled with the dragged layer before the drag begins
					// so either can be shown during it.
					PopulateLayerWindow(mCursorDragLayerWindow, mDraggedComparableCASPart, partPatterns, true);
					PopulateLayerWindow(mCursorNoDragLayerWindow, mDraggedComparableCASPart, partPatterns, true);

					mLayerDragging = true;
					Audio.StartSound("ui_style_pickup");
					StartDragDrop(mDraggedComparableCASPart, 199455360u, 199455361u, true);
					ClearClickEvent();
				}
			}
			else
			{
				// adjust cursor when over the drawing layer
				ItemGridCellItem itemChild = new ItemGridCellItem();
				if (mLayerGrid.GetItemAtPosition(eventArgs.MousePosition, ref itemChild))
				{
					ComparableCASPart comparableCASPart = itemChild.mTag as ComparableCASPart;
					if (comparableCASPart.CASPart.BodyType == BodyTypes.Paint)
					{
						// Paint layer rows get a special cursor, and every other row or empty
						// space resets it to 0.
						mLayerGrid.CursorID = 95342849u;
					}
					else
					{
						mLayerGrid.CursorID = 0;
					}
				}
				else
				{
					mLayerGrid.CursorID = 0;
				}
			}
		}

		private void OnLayerGridMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
			{
				UIManager.ReleaseCapture(InputContext.kICMouse, sender);
				ClearClickEvent();
			}
		}

		/// <summary>
		/// Starts a possible drag from a row's color button (ID 257) or part button; a plain click
		/// without a drag is handled in OnColorOrPartMouseUp.
		/// </summary>
		private void OnColorOrPartMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
			{
				WindowBase winChild = sender.Tag as WindowBase;
				ItemGridCellItem itemChild = (ItemGridCellItem)winChild.Tag;

				// get the layer count and ensure we're not deleting the last layer, unless we're changing colors
				uint dedupCount = 0;
				ComparableCASPart comparableCASPart;
				foreach (ItemGridCellItem itemChildIterator in mLayerGrid.Items)
				{
					comparableCASPart = itemChildIterator.mTag as ComparableCASPart;
					if (comparableCASPart != null)
					{
						if (!comparableCASPart.Blank)
						{
							dedupCount++;
						}
						if (dedupCount > 3)
						{
							break;
						}
					}
				}
				// The ID 257 button needs at least two non-blank layers, any other button at least
				// three; with exactly two, a color can be dragged but a part cannot.
				if ((sender.ID == 257u && (dedupCount >= 2)) || (dedupCount >= 3))
				{
					// only play the sound of the action happens for deletes
					if (sender.ID != 257u)
					{
						Audio.StartSound("ui_tertiary_button");
					}
					mDraggedComparableCASPart = itemChild.mTag as ComparableCASPart;

					// Layers that hold the invalid part or are blank cannot be dragged, so the
					// recorded part is cleared again.
					if (mDraggedComparableCASPart.CASPart.Key != kInvalidCASPart.Key && !mDraggedComparableCASPart.Blank)
					{
						mMouseClickPos = sender.WindowToScreen(eventArgs.MousePosition);
						UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
					}
					else
					{
						mDraggedComparableCASPart = null;
					}
				}
			}
		}

		private void OnColorOrPartMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (mMouseClickPos != kInvalidMousePos && mDraggedComparableCASPart != null)
			{
				// Continue dragging if the cursor moved minimum distance outside of mouse click
				if ((sender.WindowToScreen(eventArgs.MousePosition) - mMouseClickPos).LengthSqr() > UIManager.kMouseDragDistanceSquared)
				{
					UIManager.ReleaseCapture(InputContext.kICMouse, sender);

					mColorPartDragWindowHolder.Visible = true;
					KeyValuePair<string, Dictionary<string, Complate>> partPatterns = CompositorUtil.GetPatternsFromCASPart(mDraggedComparableCASPart.CASPart);

					mLayerDragging = true;
					// The ID 257 button drags the row's coat colors as a Color array; other
					// buttons drag the ComparableCASPart, which is how the drop handlers tell the
					// two kinds apart.
					if (sender.ID == 257u)
					{
						PopulateLayerWindow(mCursorDragColorWindow, mDraggedComparableCASPart, partPatterns, true);
						PopulateLayerWindow(mCursorNoDragColorWindow, mDraggedComparableCASPart, partPatterns, true);
						Audio.StartSound("ui_style_pickup");
						StartDragDrop(ExtractCoatColors(partPatterns, false), 199455362u, 199455363u, true);
					}
					else
					{
						PopulateLayerWindow(mCursorDragPartWindow, mDraggedComparableCASPart, partPatterns, true);
						PopulateLayerWindow(mCursorNoDragPartWindow, mDraggedComparableCASPart, partPatterns, true);
						Audio.StartSound("ui_style_pickup");
						StartDragDrop(mDraggedComparableCASPart, 199455364u, 199455365u, true);
					}

					WindowBase buttonChild;
					// The ID 257, 258 and 260 buttons of every row stop taking the mouse during
					// the drag; OnDragEnd turns them back on.
					foreach (ItemGridCellItem itemChild in mLayerGrid.Items)
					{
						buttonChild = itemChild.mWin.GetChildByID(257u, true);
						if (buttonChild != null)
						{
							buttonChild.IgnoreMouse = true;
						}
						buttonChild = itemChild.mWin.GetChildByID(258u, true);
						if (buttonChild != null)
						{
							buttonChild.IgnoreMouse = true;
						}
						buttonChild = itemChild.mWin.GetChildByID(260u, true);
						if (buttonChild != null)
						{
							buttonChild.IgnoreMouse = true;
						}
					}

					ClearClickEvent();
				}
			}
		}

		private void OnColorOrPartMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
			{
				UIManager.ReleaseCapture(InputContext.kICMouse, sender);

				// if the window was not dragged, change color or select part
				if (!mLayerDragging)
				{
					WindowBase winChild = sender.Tag as WindowBase;

					if (sender.ID == 257u)
					{
						mEditingLayerGridItem = (ItemGridCellItem)winChild.Tag;
						Simulator.AddObject(new OneShotFunctionTask(ShowColorPickerTask));
					}
					else
					{
						mLayerGrid.SelectByComparableTag(((ItemGridCellItem)winChild.Tag).mTag as ComparableCASPart, false);
						// The selection handler is called directly with null arguments; it reads
						// only the grid's selected tag.
						OnLayerSelectionChanged(null, null);
					}
				}
				ClearClickEvent();
			}
		}

		/// <summary>
		/// Ends any drag: restores mouse input on row buttons, hides both drag holders and clears
		/// the drag state set by the mouse-down and mouse-move handlers.
		/// </summary>
		private void OnDragEnd(WindowBase sender, UIDragEventArgs args)
		{
			// restore all color and part buttons to mouse
			foreach (ItemGridCellItem itemChild in mLayerGrid.Items)
			{
				ComparableCASPart comparableCASPart = itemChild.mTag as ComparableCASPart;
				WindowBase buttonChild = itemChild.mWin.GetChildByID(257u, true);
				if (buttonChild != null)
				{
					buttonChild.IgnoreMouse = false;
				}
				buttonChild = itemChild.mWin.GetChildByID(258u, true);
				if (buttonChild != null)
				{
					buttonChild.IgnoreMouse = false;
				}
				// The ID 260 button is turned back on only on paint layer rows.
				if (comparableCASPart.CASPart.BodyType == BodyTypes.Paint)
				{
					buttonChild = itemChild.mWin.GetChildByID(260u, true);
					if (buttonChild != null)
					{
						buttonChild.IgnoreMouse = false;
					}
				}
			}

			mLayerDragWindowHolder.Visible = false;
			mColorPartDragWindowHolder.Visible = false;
			mLayerDragging = false;
			mDraggedComparableCASPart = null;
		}

		private void OnLayerGridDragOver(WindowBase sender, UIDragEventArgs args)
		{
			// toggle on accepting drop if mouse over a layer
			ItemGridCellItem itemChild = new ItemGridCellItem();
			// Dropping is refused by default and allowed only over a row.
			args.Result = false;
			if (mLayerGrid.GetItemAtPosition(args.MousePosition, ref itemChild))
			{
				ComparableCASPart dropConpComparableCASPart = args.Data as ComparableCASPart;
				ComparableCASPart overComparableCASPart = itemChild.mTag as ComparableCASPart;

				// a dragged part is accepted only over a paint layer, dragged colors only over a layer that is not blank
				if (dropConpComparableCASPart != null)
				{
					// Dragged parts are accepted only over paint layers, and dragged colors only
					// over layers that are not blank.
					args.Result = (overComparableCASPart.CASPart.BodyType == BodyTypes.Paint);
				}
				else
				{
					args.Result = !overComparableCASPart.Blank;
				}
			}
		}

		private void OnLayerGridDragDrop(WindowBase sender, UIDragEventArgs args)
		{
			ItemGridCellItem itemChild = new ItemGridCellItem();
			if (mLayerGrid.GetItemAtPosition(args.MousePosition, ref itemChild))
			{
				Audio.StartSound("ui_style_plop");
				ComparableCASPart dropCompComparableCASPart = args.Data as ComparableCASPart;
				ComparableCASPart overComparableCASPart = itemChild.mTag as ComparableCASPart;

				CASPart overCASPart = overComparableCASPart.CASPart;
				KeyValuePair<string, Dictionary<string, Complate>> overPartPatterns = CompositorUtil.GetPatternsFromCASPart(overCASPart);

				// The target's current colors are read before anything changes, so a part drop can
				// keep them and a color drop can merge into them.
				Color[] existingColors = ExtractCoatColors(overPartPatterns, false);

				// replace the part, keeping the existing colors unless the layer is blank
				if (dropCompComparableCASPart != null)
				{
					CASPart dropCASPart = dropCompComparableCASPart.CASPart;
					overPartPatterns = CompositorUtil.GetPatternsFromCASPart(dropCASPart);

					// A blank target has no colors of its own, so the dropped part keeps its own
					// colors.
					if (!overComparableCASPart.Blank)
					{
						overPartPatterns = InjectCoatColors(existingColors, overPartPatterns);
					}

					// retain the layer number of the target layer
					overComparableCASPart.CASPart = dropCASPart;
					overComparableCASPart.Blank = false;
					SetCASPartLayer(ref overComparableCASPart.CASPart, GetCASPartLayer(overCASPart));

					string overPartPatternsString = CompositorUtil.GetPresetString(overPartPatterns);
					Responder.Instance.CASModel.RequestChangePeltLayerPart(overComparableCASPart.CASPart, overCASPart, overPartPatternsString);

					PopulateLayerWindow(itemChild.mWin, overComparableCASPart, overPartPatterns, false);
					AddTempItem();
				}
				// use the existing coat and just change the color
				else
				{
					Color[] newColors = args.Data as Color[];

					// replace the colors
					for (int i = 0, count = Math.Min(existingColors.Length, newColors.Length); i < count; ++i)
					{
						existingColors[i] = newColors[i];
					}
					UpdateColors(itemChild.mWin, existingColors);
					SetCoatColors(overComparableCASPart.CASPart, existingColors, true);
				}
			}
		}

		private void OnDragScrollFocusAcquire(WindowBase sender, UIFocusChangeEventArgs args)
		{
			// Moving focus onto a scroll button during a drag scrolls the layer grid as if the
			// button were pressed, and losing focus stops it.
			mLayerGrid.OnScrollButtonMouseDown(sender, new UIMouseEventArgs());
		}

		private void OnDragScrollFocusLost(WindowBase sender, UIFocusChangeEventArgs args)
		{
			mLayerGrid.OnScrollButtonMouseUp(sender, new UIMouseEventArgs());
		}

		/// <summary>
		/// Runs each tick while the first insertion slot is hovered with the grid scrolled; once
		/// the grid is back at its top row and that row is not the dragged part, it shows the mark,
		/// allows the drop and removes itself.
		/// </summary>
		private void OnTick(WindowBase sender, UIEventArgs eventArgs)
		{
			if (mLayerGrid.InternalGrid.CellTags[0, 0] != mDraggedComparableCASPart && mLayerGrid.GetFirstVisibleItem() == 0)
			{
				Window gemsChild = sender.GetChildByIndex(0u) as Window;
				if (!gemsChild.Visible)
				{
					gemsChild.Visible = true;
					UIManager.DragDropResult = true;
				}
				sender.Tick -= new UIEventHandler<UIEventArgs>(OnTick);
			}
		}

		/// <summary>
		/// Shows or hides a slot's insertion mark while a part is dragged over it, using the same
		/// placement rules that OnLayerDragInsertionMarkDragOver uses to accept a drop.
		/// </summary>
		private void OnLayerDragInsertionMarkFocusAcquired(WindowBase sender, UIFocusChangeEventArgs args)
		{
			Window insertMarkChild = sender.GetChildByIndex(0u) as Window;
			if (mDraggedComparableCASPart != null)
			{
				uint firstVisibleItem = (uint)mLayerGrid.GetFirstVisibleItem();

				// insert at start drop location
				if (sender.ID == 100663296u)
				{
					// if the first item IS the dragged item, make it non-visible
					if (mLayerGrid.InternalGrid.CellTags[0, 0] == mDraggedComparableCASPart)
					{
						insertMarkChild.Visible = false;
					}
					// general drop-prevention from first layer in position
					else if (firstVisibleItem != 0)
					{
						// Removing before adding keeps exactly one OnTick handler attached, even
						// if focus arrives more than once.
						sender.Tick -= new UIEventHandler<UIEventArgs>(OnTick);
						sender.Tick += new UIEventHandler<UIEventArgs>(OnTick);
						insertMarkChild.Visible = false;
					}
					else
					{
						insertMarkChild.Visible = true;
					}
				}
				// other drop locations
				else
				{
					// The slot's ID minus 199205155 is added to the first visible row, giving the
					// row above the slot. For example, first visible row 3 and ID 199205157 give
					// row 5, and the slot lies between rows 5 and 6.
					firstVisibleItem += sender.ID - 199205155;
					// The mark is hidden near the end of the grid and next to the dragged part
					// itself, where a drop would not move it.
					if (firstVisibleItem >= mLayerGrid.Count - 1 || // prevent dropping at index (count - 1)
						mLayerGrid.InternalGrid.CellTags[0, (int)firstVisibleItem] == mDraggedComparableCASPart ||
						mLayerGrid.InternalGrid.CellTags[0, (int)firstVisibleItem + 1] == mDraggedComparableCASPart)
					{
						insertMarkChild.Visible = false;
					}
					else
					{
						insertMarkChild.Visible = true;
					}
				}
			}
			else
			{
				insertMarkChild.Visible = false;
			}
		}

		private void OnLayerDragInsertionMarkFocusLost(WindowBase sender, UIFocusChangeEventArgs args)
		{
			Window insertMarkChild = sender.GetChildByIndex(0u) as Window;
			// The pending tick handler is removed so a slot left before the grid scrolled back
			// does not show its mark later.
			sender.Tick -= new UIEventHandler<UIEventArgs>(OnTick);
			insertMarkChild.Visible = false;
		}

		private void OnLayerDragInsertionMarkDragOver(WindowBase sender, UIDragEventArgs args)
		{
			// test drop for acceptance based on the target drop location
			ComparableCASPart comparableCASPart = args.Data as ComparableCASPart;
			if (comparableCASPart != null)
			{
				uint firstVisibleItem = (uint)mLayerGrid.GetFirstVisibleItem();

				// put as first layer
				if (sender.ID == 100663296u)
				{
					// test that the first visible item is exactly the first layer in the collection
					if (firstVisibleItem != 0 ||
						mLayerGrid.InternalGrid.CellTags[0, 0] == mDraggedComparableCASPart)
					{
						args.Result = false;
					}
					else
					{
						args.Result = true;
					}
				}
				// other inserts
				else
				{
					firstVisibleItem += sender.ID - 199205155;
					// Same rule as the focus handler, but tested against the dragged data; with 8
					// rows, row index 7 or more is refused.
					if (firstVisibleItem >= mLayerGrid.Count - 1 || // prevent dropping at index (count - 1)
						mLayerGrid.InternalGrid.CellTags[0, (int)firstVisibleItem] == comparableCASPart ||
						mLayerGrid.InternalGrid.CellTags[0, (int)firstVisibleItem + 1] == comparableCASPart)
					{
						args.Result = false;
					}
					else
					{
						args.Result = true;
					}
				}
			}
			else
			{
				args.Result = false;
			}
		}

		private void OnLayerDragInsertionMarkDragDrop(WindowBase sender, UIDragEventArgs args)
		{
			ComparableCASPart comparableCASPart = args.Data as ComparableCASPart;
			if (comparableCASPart != null)
			{
				CASPart dropCASPart = comparableCASPart.CASPart;

				uint firstVisibleItem = (uint)mLayerGrid.GetFirstVisibleItem();
				uint overLayerNum = 0;
				uint sourceDropLayerNum = GetCASPartLayer(dropCASPart);

				CASPart overCASPart = kInvalidCASPart;
				// insert at start drop location
				if (sender.ID == 100663296u)
				{
					// test that the first visible item is exactly the first layer in the collection
					if (firstVisibleItem != 0)
					{
						// A drop on the first slot while the grid is scrolled is ignored.
						return;
					}
					overCASPart = (mLayerGrid.InternalGrid.CellTags[0, 0] as ComparableCASPart).CASPart;
					overLayerNum = GetCASPartLayer(overCASPart);
				}
				// other drop locations
				else
				{
					firstVisibleItem += sender.ID - 199205155;
					ComparableCASPart comparableCASPart0 = mLayerGrid.InternalGrid.CellTags[0, (int)firstVisibleItem] as ComparableCASPart;
					ComparableCASPart comparableCASPart1 = mLayerGrid.InternalGrid.CellTags[0, (int)firstVisibleItem + 1] as ComparableCASPart;

					overLayerNum = GetCASPartLayer(comparableCASPart0.CASPart);
					overCASPart = comparableCASPart0.CASPart;

					// did we mouse over the previous normal drop target? then apply for the next target, which is the one under it
					if (overLayerNum > sourceDropLayerNum)
					{
						overCASPart = comparableCASPart1.CASPart;
						overLayerNum = GetCASPartLayer(overCASPart);
					}
				}

				Audio.StartSound("ui_style_plop");

				bool changeLayerNum = false;
				// Walks the rows in grid order and shifts every layer number from the first match
				// with the target or dragged part through the second match, then stops. Moving up
				// subtracts one from each and moving down adds one; for example, a part at layer 2
				// dropped onto layer 5 moves the layers in between down by one.
				foreach (ItemGridCellItem itemChild in mLayerGrid.Items)
				{
					ComparableCASPart comparableCASPartIterator = itemChild.mTag as ComparableCASPart;
					if (comparableCASPartIterator != null)
					{
						// either the overlayered location or the actual dragged location matches the current item iterator
						CASPart iteratorCASPart = comparableCASPartIterator.CASPart;
						bool foundNumber = (iteratorCASPart.Key == overCASPart.Key) || (iteratorCASPart.Key == dropCASPart.Key);
						// decrement or increment layers when it's after or before the drop location
						if (changeLayerNum || foundNumber)
						{
							// moving layer heap UP
							if (overLayerNum > sourceDropLayerNum)
							{
								SetCASPartLayer(ref comparableCASPartIterator.CASPart, GetCASPartLayer(iteratorCASPart) - 1);
							}
							// moving layer heap DOWN
							else
							{
								SetCASPartLayer(ref comparableCASPartIterator.CASPart, GetCASPartLayer(iteratorCASPart) + 1);
							}
						}
						// stop shifting layers at the second match
						if (foundNumber)
						{
							if (changeLayerNum)
							{
								break;
							}
							else
							{
								changeLayerNum = true;
							}
						}
					}
				}
				// The dragged part then takes the target's layer number before the move is sent to
				// the model.
				SetCASPartLayer(ref comparableCASPart.CASPart, GetCASPartLayer(overCASPart));
				Responder.Instance.CASModel.RequestMovePeltLayer(dropCASPart, comparableCASPart.CASPart);

				// commit back our sorted list to the Grid
				SortGrid();
				mLayerGrid.SelectByComparableTag(comparableCASPart, false);
				AddTempItem();
			}
		}

		private void OnLayerDragTrashDragOver(WindowBase sender, UIDragEventArgs args)
		{
			ComparableCASPart comparableCASPart = args.Data as ComparableCASPart;
			if (comparableCASPart != null)
			{
				// The trash accepts dragged layers only, never dragged colors.
				args.Result = true;
			}
			else
			{
				args.Result = false;
			}
		}

		private void OnLayerDragTrashDragDrop(WindowBase sender, UIDragEventArgs args)
		{
			ComparableCASPart comparableCASPart = args.Data as ComparableCASPart;
			if (comparableCASPart != null)
			{
				// The drop is passed to OnLayerErase with no sender or arguments.
				OnLayerErase(null, null);
			}
		}
		#endregion

		private void ShowColorPickerTask()
		{
			ComparableCASPart comparableCASPart = mEditingLayerGridItem.mTag as ComparableCASPart;

			// Blank layers have no colors to edit, so no picker opens for them.
			if (comparableCASPart.Blank)
			{
				return;
			}

			CASPart oldPart = comparableCASPart.CASPart;

			// The three dialog handlers are attached just around the Show call and detached as
			// soon as it returns, so they stay subscribed to the static dialog events only for
			// this task.
			CAPSmallMultiColorPickerDialog.OnColorsChanged += new CAPSmallMultiColorPickerDialog.ColorsChanged(OnColorsChanged);
			CAPSmallMultiColorPickerDialog.OnColorsSaved += new CAPSmallMultiColorPickerDialog.ColorsSaved(OnColorsSaved);
			CAPSmallMultiColorPickerDialog.OnDialogClosed += new CAPSmallMultiColorPickerDialog.DialogClosed(OnDialogClosed);
			KeyValuePair<string, Dictionary<string, Complate>> oldPartPatterns = CompositorUtil.GetPatternsFromCASPart(oldPart);
			Color[] oldColors = ExtractCoatColors(oldPartPatterns, false);
			// When the part yields no colors the dialog is not shown, but the handlers are still
			// attached and detached.
			if (oldColors != null)
			{
				CAPSmallMultiColorPickerDialog.Show(oldColors, oldColors.Length, true, "dm_swatch_pet_coat", CAPSmallMultiColorPickerDialog.PickerType.Pelt, mColorPickerPositionWindow.WindowToScreen(new Vector2(0,0)));
			}
			CAPSmallMultiColorPickerDialog.OnColorsChanged -= new CAPSmallMultiColorPickerDialog.ColorsChanged(OnColorsChanged);
			CAPSmallMultiColorPickerDialog.OnColorsSaved -= new CAPSmallMultiColorPickerDialog.ColorsSaved(OnColorsSaved);
			CAPSmallMultiColorPickerDialog.OnDialogClosed -= new CAPSmallMultiColorPickerDialog.DialogClosed(OnDialogClosed);
		}

		/// <summary>
		/// Live preview while the picker is open: the row's ID 257 button shows the new colors and
		/// the part is updated with commit false.
		/// </summary>
		private void OnColorsChanged(Color[] colors)
		{
			ComparableCASPart comparableCASPart = mEditingLayerGridItem.mTag as ComparableCASPart;
			CASPart part = comparableCASPart.CASPart;

			WindowBase buttonChild = mEditingLayerGridItem.mWin.GetChildByID(257u, true);
			if (buttonChild != null)
			{
				UpdateColors(buttonChild, colors);
			}
			SetCoatColors(part, colors, false);
		}
	}
}
