/*
 * Backs the advanced pet coat editor's color presets and marking map. The color picker callbacks
 * preview coat colors or hue shifts on the edited layer, save them as presets unless a similar one
 * exists, and either commit or undo the preview when the dialog closes. The map code turns a pelt
 * layer's Rotation, ScaleX, ScaleY and Translation template variables into a draggable, rotatable
 * marking square, and turns square edits back into translation and scale requests. Drag state
 * (click position, initial area, the window being dragged) is set on mouse down and read by every
 * later mouse move.
 */
using System;
using System.Collections.Generic;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS.CAP
{
	public partial class CAPCCMAdvanced : Window, ICASUINode
	{
		/// <summary>
		/// Saves the picked coat colors as a new preset unless an existing grid preset matches; the
		/// result is reported as success, a duplicate warning, or failure.
		/// </summary>
		private void OnColorsSaved(Color[] colors)
		{
			bool saved = false;
			bool duplicate = false;
			int colorCount = colors.Length;
			foreach (ItemGridCellItem itemGridCellItem in this.mColorsGrid.Items)
			{
				// A preset counts as a duplicate when every color compared so far is similar; only
				// the first min(preset length, picked length) colors are compared, so a shorter
				// picked list can match a longer preset. An empty grid leaves duplicate false and
				// always saves.
				duplicate = true;
				ResourceKey makeupPresetKey = (ResourceKey)itemGridCellItem.mTag;
				ColorInfo colorInfo = ColorInfo.FromResourceKey(makeupPresetKey);
				for (int colorIndex = 0; colorIndex < colorInfo.Colors.Length; colorIndex++)
				{
					if (colorIndex >= colorCount)
					{
						break;
					}
					Vector3 newColor = CompositorUtil.ColorToVector3(colors[colorIndex]);
					Vector3 presetColor = CompositorUtil.ColorToVector3(colorInfo.Colors[colorIndex]);
					if (!newColor.IsSimilarTo(presetColor))
					{
						duplicate = false;
						break;
					}
				}
				if (duplicate)
				{
					break;
				}
			}
			if (!duplicate)
			{
				ColorInfo newColorInfo = new ColorInfo();
				newColorInfo.Usage = ColorInfo.PreferredUse.CoatColors;
				newColorInfo.UsageSubCategory = ColorInfo.eUsageSubCategory.PetCommonPelt;
				// Presets are stored with at least four colors; shorter input is padded by
				// repeating its last color, so [A, B] becomes [A, B, B, B].
				if (colorCount < 4)
				{
					Color[] paddedColors = new Color[4];
					for (int i = 0; i < 4; i++)
					{
						if (i < colorCount)
						{
							paddedColors[i] = colors[i];
						}
						else
						{
							paddedColors[i] = colors[colorCount - 1];
						}
					}
					newColorInfo.Colors = paddedColors;
				}
				else
				{
					newColorInfo.Colors = colors;
				}
				ResourceKey resourceKey = newColorInfo.SaveMakeupPreset(newColorInfo.UsageSubCategory);
				saved = (resourceKey != ResourceKey.kInvalidResourceKey);
				// The grid is rebuilt right after saving so the new preset appears.
				this.PopulateColors();
			}
			if (saved)
			{
				CASController.Singleton.ErrorMsg(CASErrorCode.SaveSuccess);
				return;
			}
			if (duplicate)
			{
				// The duplicate warning is queued as a one-shot simulator task rather than shown
				// inline from this callback.
				Simulator.AddObject(new OneShotFunctionTask(delegate
				{
					string message = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Hair:SaveDuplicate", new object[0]);
					SimpleMessageDialog.Show(null, message, ModalDialog.PauseMode.PauseTask, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");
				}));
				return;
			}
			CASController.Singleton.ErrorMsg(CASErrorCode.SaveFailed);
		}

		/// <summary>
		/// On accept, commits the picked colors to the edited layer's swatch window and part. On
		/// cancel with a previewed change, the preview is undone and the redo stack cleared so it
		/// can't be reapplied.
		/// </summary>
		private void OnDialogClosed(bool accept, bool colorChanged, Color[] colors)
		{
			if (accept)
			{
				CASPart part = (this.mEditingLayerGridItem.mTag as CAPCCMAdvanced.ComparableCASPart).CASPart;
				WindowBase colorsWindow = this.mEditingLayerGridItem.mWin.GetChildByID(257U, true);
				if (colorsWindow != null)
				{
					this.UpdateColors(colorsWindow, colors);
				}
				this.SetCoatColors(part, colors, true);
				this.ReselectCurrentHairPresetItem();
				return;
			}
			if (colorChanged)
			{
				Responder.Instance.CASModel.RequestUndo();
				Responder.Instance.CASModel.RequestClearRedoOperations();
			}
		}

		/// <summary>
		/// Blank layers have nothing to shift. The hue-shift handlers are attached only around the
		/// Show call and detached once it returns, so they don't stay registered on the shared
		/// static events.
		/// </summary>
		private void ShowColorPickerShiftTask()
		{
			CAPCCMAdvanced.ComparableCASPart comparableCASPart = this.mEditingLayerGridItem.mTag as CAPCCMAdvanced.ComparableCASPart;
			if (comparableCASPart.Blank)
			{
				return;
			}
			CASPart casPart = comparableCASPart.CASPart;
			CAPSmallSingleColorPickerDialog.OnColorChanged += this.OnColorShiftChanged;
			CAPSmallSingleColorPickerDialog.OnColorSaved += this.OnColorShiftSaved;
			CAPSmallSingleColorPickerDialog.OnDialogClosed += this.OnDialogShiftClosed;
			KeyValuePair<string, Dictionary<string, Complate>> patterns = CompositorUtil.GetPatternsFromCASPart(casPart);
			Color[] coatColors = ExtractCoatColors(patterns, false);
			if (coatColors != null)
			{
				// The picker opens on the first coat color of the current pattern; if no coat
				// colors can be extracted the dialog is skipped.
				CAPSmallSingleColorPickerDialog.Show(coatColors[0], Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/CAP/CCM:CoatShift", new object[0]), true, "dm_swatch_pet_coat", this.mColorPickerPositionWindow.WindowToScreen(new Vector2(0f, 0f)));
			}
			CAPSmallSingleColorPickerDialog.OnColorChanged -= this.OnColorShiftChanged;
			CAPSmallSingleColorPickerDialog.OnColorSaved -= this.OnColorShiftSaved;
			CAPSmallSingleColorPickerDialog.OnDialogClosed -= this.OnDialogShiftClosed;
		}

		/// <summary>
		/// Live preview while the picker moves: the color becomes an HSV triple and the shift is
		/// requested with the final flag false; OnDialogShiftClosed repeats it with true on accept.
		/// </summary>
		private void OnColorShiftChanged(Color color)
		{
			CASPart casPart = (this.mEditingLayerGridItem.mTag as CAPCCMAdvanced.ComparableCASPart).CASPart;
			Vector3 colorVector = CompositorUtil.ColorToVector3(color);
			Vector3 hsv = CompositorUtil.ColorShifter.ColorToHsv(colorVector);
			Responder.Instance.CASModel.RequestPeltHueShift(hsv, casPart, this.GetCurrentLinkedParts(), false);
		}

		/// <summary>
		/// Like OnColorsSaved but for a single color: only the first color of each existing preset
		/// is compared, and a new preset holds just this color under the no-color-field
		/// subcategory.
		/// </summary>
		private void OnColorShiftSaved(Color color)
		{
			bool saved = false;
			bool duplicate = false;
			foreach (ItemGridCellItem itemGridCellItem in this.mColorsGrid.Items)
			{
				duplicate = false;
				ResourceKey makeupPresetKey = (ResourceKey)itemGridCellItem.mTag;
				ColorInfo colorInfo = ColorInfo.FromResourceKey(makeupPresetKey);
				Vector3 newColor = CompositorUtil.ColorToVector3(color);
				Vector3 presetColor = CompositorUtil.ColorToVector3(colorInfo.Colors[0]);
				if (newColor.IsSimilarTo(presetColor))
				{
					duplicate = true;
					break;
				}
			}
			if (!duplicate)
			{
				ColorInfo newColorInfo = new ColorInfo();
				newColorInfo.Usage = ColorInfo.PreferredUse.CoatColors;
				newColorInfo.UsageSubCategory = ColorInfo.eUsageSubCategory.PetCoatNoColorField;
				newColorInfo.Colors = new Color[]
				{
					color
				};
				ResourceKey resourceKey = newColorInfo.SaveMakeupPreset(newColorInfo.UsageSubCategory);
				saved = (resourceKey != ResourceKey.kInvalidResourceKey);
				this.PopulateColors();
			}
			if (saved)
			{
				CASController.Singleton.ErrorMsg(CASErrorCode.SaveSuccess);
				return;
			}
			if (duplicate)
			{
				Simulator.AddObject(new OneShotFunctionTask(delegate
				{
					string message = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Hair:SaveDuplicate", new object[0]);
					SimpleMessageDialog.Show(null, message, ModalDialog.PauseMode.PauseTask, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");
				}));
				return;
			}
			CASController.Singleton.ErrorMsg(CASErrorCode.SaveFailed);
		}

		/// <summary>
		/// Accept without a change does nothing. Accept with a change applies the shift as final,
		/// then redraws swatches for every layer in the linked set, since the shift is applied to
		/// linked parts too.
		/// </summary>
		private void OnDialogShiftClosed(bool accept, bool colorChanged, Color color)
		{
			if (accept)
			{
				if (colorChanged)
				{
					CASPart casPart = (this.mEditingLayerGridItem.mTag as CAPCCMAdvanced.ComparableCASPart).CASPart;
					Vector3 colorVector = CompositorUtil.ColorToVector3(color);
					Vector3 hsv = CompositorUtil.ColorShifter.ColorToHsv(colorVector);
					Responder.Instance.CASModel.RequestPeltHueShift(hsv, casPart, this.GetCurrentLinkedParts(), true);
					foreach (ItemGridCellItem itemGridCellItem in this.mLayerGrid.Items)
					{
						CAPCCMAdvanced.ComparableCASPart comparableCASPart = itemGridCellItem.mTag as CAPCCMAdvanced.ComparableCASPart;
						if (this.mLinkedCompParts.Contains(comparableCASPart))
						{
							KeyValuePair<string, Dictionary<string, Complate>> patterns = CompositorUtil.GetPatternsFromCASPart(comparableCASPart.CASPart);
							this.UpdateColors(itemGridCellItem.mWin, ExtractCoatColors(patterns, false));
						}
					}
					this.ReselectCurrentHairPresetItem();
					this.AddTempItem();
				}
			}
			else if (colorChanged)
			{
				// Cancel after previewing rolls back the preview and drops redo history, as in
				// OnDialogClosed.
				Responder.Instance.CASModel.RequestUndo();
				Responder.Instance.CASModel.RequestClearRedoOperations();
			}
		}

		/// <summary>
		/// Looks up the map windows and wires mouse handlers. The limits area is cached once here,
		/// so later map math uses this size. The first RotateEffect on the marking square drives
		/// its rotation; if none exists, SetRotation and GetRotation do nothing and report zero.
		/// </summary>
		private void InitMap()
		{
			this.mRegionMap = base.GetChildByID(199205377U, true);
			this.mMarkingMap = base.GetChildByID(199205408U, true);
			WindowBase regionPanel = base.GetChildByID(199205378U, true);
			this.mSpeciesRegionPanel.Add(CASAgeGenderFlags.Dog, regionPanel);
			regionPanel = base.GetChildByID(199205379U, true);
			this.mSpeciesRegionPanel.Add(CASAgeGenderFlags.Horse, regionPanel);
			regionPanel = base.GetChildByID(199205380U, true);
			this.mSpeciesRegionPanel.Add(CASAgeGenderFlags.Cat, regionPanel);
			this.mRegionText = (base.GetChildByID(199205399U, true) as Text);
			this.mMarkingPeltLimitsWin = base.GetChildByID(199205409U, true);
			this.mMarkingLimits = this.mMarkingPeltLimitsWin.Area;
			this.mMarkingSquare = (base.GetChildByID(199205410U, true) as Window);
			foreach (EffectBase effectBase in this.mMarkingSquare.EffectList)
			{
				this.mMarkingSquareRotate = (effectBase as RotateEffect);
				if (this.mMarkingSquareRotate != null)
				{
					break;
				}
			}
			this.mMarkingSquare.MouseDown += this.OnMapSquareMouseDown;
			this.mMarkingSquare.MouseUp += this.OnMapSquareMouseUp;
			this.mMarkingSquare.MouseMove += this.OnMapSquareMouseMove;
			this.mMarkingSquare.CursorID = 95342849U;
			this.mDogRug = base.GetChildByID(199205419U, true);
			this.mCatRug = base.GetChildByID(199205420U, true);
			this.mHorseRug = base.GetChildByID(199205421U, true);
			this.mMarkingSquareScaleGrabs.Clear();
			// Walks edge and corner control IDs as a consecutive numeric range, so these IDs must
			// stay contiguous. Opposite edges or corners share a resize direction and are grouped
			// under it so SetRotation can swap their cursors together.
			for (CAPCCMAdvanced.ControlIDs controlIDs = CAPCCMAdvanced.ControlIDs.MapMarkingTopEdge; (uint)controlIDs <= 199205418U; controlIDs++)
			{
				Window window = base.GetChildByID((uint)controlIDs, true) as Window;
				switch (controlIDs)
				{
				case CAPCCMAdvanced.ControlIDs.MapMarkingTopEdge:
				case CAPCCMAdvanced.ControlIDs.MapMarkingBottomEdge:
				{
					List<Window> grabs;
					if (!this.mMarkingSquareScaleGrabs.TryGetValue(CAPCCMAdvanced.CursorDirs.NS, out grabs))
					{
						grabs = new List<Window>();
						this.mMarkingSquareScaleGrabs.Add(CAPCCMAdvanced.CursorDirs.NS, grabs);
					}
					grabs.Add(window);
					window.CursorID = 4104U;
					break;
				}
				case CAPCCMAdvanced.ControlIDs.MapMarkingLeftEdge:
				case CAPCCMAdvanced.ControlIDs.MapMarkingRightEdge:
				{
					List<Window> grabs;
					if (!this.mMarkingSquareScaleGrabs.TryGetValue(CAPCCMAdvanced.CursorDirs.WE, out grabs))
					{
						grabs = new List<Window>();
						this.mMarkingSquareScaleGrabs.Add(CAPCCMAdvanced.CursorDirs.WE, grabs);
					}
					grabs.Add(window);
					window.CursorID = 4105U;
					break;
				}
				case CAPCCMAdvanced.ControlIDs.MapMarkingTLCorner:
				case CAPCCMAdvanced.ControlIDs.MapMarkingBRCorner:
				{
					List<Window> grabs;
					if (!this.mMarkingSquareScaleGrabs.TryGetValue(CAPCCMAdvanced.CursorDirs.NWSE, out grabs))
					{
						grabs = new List<Window>();
						this.mMarkingSquareScaleGrabs.Add(CAPCCMAdvanced.CursorDirs.NWSE, grabs);
					}
					grabs.Add(window);
					window.CursorID = 4106U;
					break;
				}
				case CAPCCMAdvanced.ControlIDs.MapMarkingBLCorner:
				case CAPCCMAdvanced.ControlIDs.MapMarkingTRCorner:
				{
					List<Window> grabs;
					if (!this.mMarkingSquareScaleGrabs.TryGetValue(CAPCCMAdvanced.CursorDirs.NESW, out grabs))
					{
						grabs = new List<Window>();
						this.mMarkingSquareScaleGrabs.Add(CAPCCMAdvanced.CursorDirs.NESW, grabs);
					}
					grabs.Add(window);
					window.CursorID = 4107U;
					break;
				}
				}
				// Every edge and corner uses the same handlers as the square itself; the handlers
				// tell them apart by sender ID.
				window.MouseDown += this.OnMapSquareMouseDown;
				window.MouseUp += this.OnMapSquareMouseUp;
				window.MouseMove += this.OnMapSquareMouseMove;
			}
			// Rotation handles are another consecutive ID range and get their own rotate handlers.
			for (CAPCCMAdvanced.ControlIDs controlIDs = CAPCCMAdvanced.ControlIDs.MapMarkingRotateTL; (uint)controlIDs <= 199205425U; controlIDs++)
			{
				Window rotateHandle = base.GetChildByID((uint)controlIDs, true) as Window;
				rotateHandle.CursorID = 95342851U;
				rotateHandle.MouseDown += this.OnMapSquareRotateMouseDown;
				rotateHandle.MouseUp += this.OnMapSquareRotateMouseUp;
				rotateHandle.MouseMove += this.OnMapSquareRotateMouseMove;
			}
		}

		/// <summary>
		/// Copies the named variable's value from the template into var; returns false and leaves
		/// var unchanged when the template is null or lacks the variable.
		/// </summary>
		private bool SetDefaultVar(Complate.Variable var, Complate targComplate, string varName)
		{
			if (targComplate != null)
			{
				Complate.Variable variable = targComplate.FindVariable(varName);
				if (variable != null)
				{
					var.Value = variable.Value;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Converts a pattern's template variables into a map rectangle in limits coordinates and
		/// outputs its rotation in degrees, normalized into [0, 360). Missing ScaleX, ScaleY or
		/// Translation yields a rect whose TopLeft is Vector2.Invalid, which callers test for.
		/// </summary>
		private Rect GetRect(KeyValuePair<string, Dictionary<string, Complate>> preset, out float rotation)
		{
			Complate complate = null;
			Rect result = new Rect(0f, 0f, 0f, 0f);
			rotation = 0f;
			if (preset.Value != null && preset.Value.TryGetValue(preset.Key, out complate))
			{
				Complate.Variable variable = complate.FindVariable("Rotation");
				if (variable != null)
				{
					rotation = float.Parse(variable.Value);
					// For a rotated rug the map is turned a quarter turn: rotation loses 90
					// degrees and the translation (x, y) becomes (y, -x); GetTranslation applies
					// the inverse.
					if (this.mRotateRug)
					{
						rotation -= 90f;
					}
					if (rotation >= 360f)
					{
						rotation -= 360f;
					}
					else if (rotation < 0f)
					{
						rotation += 360f;
					}
				}
				variable = complate.FindVariable("ScaleX");
				if (variable != null)
				{
					result.Width = this.mMarkingLimits.Width * float.Parse(variable.Value);
					variable = complate.FindVariable("ScaleY");
					if (variable != null)
					{
						result.Height = this.mMarkingLimits.Height * float.Parse(variable.Value);
						variable = complate.FindVariable("Translation");
						if (variable != null)
						{
							string[] parts = variable.Value.Split(new char[]
							{
								','
							});
							float x = float.Parse(parts[0]);
							float y = float.Parse(parts[1]);
							if (this.mRotateRug)
							{
								float oldX = x;
								x = y;
								y = -oldX;
							}
							// Translation is a center offset where 0 is the map center; adding 0.5
							// and scaling gives a position. Example: width 200, ScaleX 0.25 gives
							// width 50; x 0.1 gives center 120 and left edge 95.
							x = (x + 0.5f) / 1f * this.mMarkingLimits.Width;
							y = (y + 0.5f) / 1f * this.mMarkingLimits.Height;
							x -= result.Width / 2f;
							y -= result.Height / 2f;
							result.TopLeft = new Vector2(x, y);
							result.BottomRight += new Vector2(x, y);
							return result;
						}
					}
				}
			}
			result.TopLeft = Vector2.Invalid;
			return result;
		}

		/// <summary>
		/// Grows area to enclose another linked layer's rectangle. Each corner is turned by that
		/// layer's own rotation about its center, then by the negated selected rotation about
		/// area's center, so the union is built in the selected square's unrotated frame; the
		/// union's center is then rotated back. An invalid rect leaves area unchanged.
		/// </summary>
		private Rect IncludeLayerArea(KeyValuePair<string, Dictionary<string, Complate>> preset, float rotation, Rect area)
		{
			Vector2 areaCenter = area.Center();
			float angleInDegrees;
			Rect rect = this.GetRect(preset, out angleInDegrees);
			if (rect.TopLeft != Vector2.Invalid)
			{
				Vector2[] corners = new Vector2[4];
				corners[0] = rect.TopLeft;
				corners[1] = rect.TopLeft + new Vector2(rect.Width, 0f);
				corners[2] = rect.TopLeft + new Vector2(0f, rect.Height);
				corners[3] = rect.BottomRight;
				Vector2 pointOfRotation = rect.Center();
				foreach (Vector2 point in corners)
				{
					Vector2 rotatedCorner = this.RotatePoint(point, pointOfRotation, angleInDegrees);
					rotatedCorner = this.RotatePoint(rotatedCorner, areaCenter, -rotation);
					Rect cornerArea = new Rect(rotatedCorner, rotatedCorner);
					area = Rect.Union(area, cornerArea);
				}
				Vector2 rotatedCenter = this.RotatePoint(area.Center(), areaCenter, rotation);
				Vector2 topLeft = new Vector2(rotatedCenter.x - area.Width / 2f, rotatedCenter.y - area.Height / 2f);
				area = new Rect(topLeft, new Vector2(topLeft.x + area.Width, topLeft.y + area.Height));
			}
			return area;
		}

		/// <summary>
		/// Shows the square for the selected non-blank layer, otherwise hides it.
		/// </summary>
		private void UpdateMapSquare()
		{
			CAPCCMAdvanced.ComparableCASPart comparableCASPart = this.mLayerGrid.SelectedTag as CAPCCMAdvanced.ComparableCASPart;
			if (comparableCASPart != null && !comparableCASPart.Blank)
			{
				CASPart casPart = comparableCASPart.CASPart;
				KeyValuePair<string, Dictionary<string, Complate>> preset = CompositorUtil.GetPatternsFromCASPart(casPart);
				this.UpdateMapSquare(casPart, preset);
				return;
			}
			this.mMarkingSquare.Visible = false;
		}

		private void UpdateMapSquare(CASPart part, KeyValuePair<string, Dictionary<string, Complate>> preset)
		{
			// While layers are linked, edge grabs ignore the mouse so only corners resize, and the
			// corner code keeps the aspect ratio.
			foreach (Window window in this.mMarkingSquareScaleGrabs[CAPCCMAdvanced.CursorDirs.NS])
			{
				window.IgnoreMouse = this.mLayersAreLinked;
			}
			foreach (Window grab in this.mMarkingSquareScaleGrabs[CAPCCMAdvanced.CursorDirs.WE])
			{
				grab.IgnoreMouse = this.mLayersAreLinked;
			}
			// Only pelt layers without a region have a movable marking; others, and layers with
			// incomplete variables, hide the square.
			if (part.BodyType == BodyTypes.Pelt && part.PeltRegion == eCASPeltLayerRegionFlags.None)
			{
				float angleInDegrees;
				Rect rect = this.GetRect(preset, out angleInDegrees);
				this.mMarkingSquare.Area = rect;
				if (rect.TopLeft != Vector2.Invalid)
				{
					bool hasLinkedParts = false;
					// The square is widened to cover every other linked part. With linked parts no
					// single thumbnail fits, so the drawable's image is cleared.
					foreach (CASPart casPart in this.GetCurrentLinkedParts())
					{
						hasLinkedParts = true;
						if (part.Key != casPart.Key)
						{
							preset = CompositorUtil.GetPatternsFromCASPart(casPart);
							this.mMarkingSquare.Area = this.IncludeLayerArea(preset, angleInDegrees, this.mMarkingSquare.Area);
						}
					}
					StdDrawable stdDrawable = this.mMarkingSquare.Drawable as StdDrawable;
					if (!hasLinkedParts)
					{
						stdDrawable[DrawableBase.ControlStates.kNormal] = this.GetThumbnailImage(part);
					}
					else
					{
						stdDrawable[DrawableBase.ControlStates.kNormal] = null;
					}
					this.mMarkingSquare.Invalidate();
					this.mMarkingSquare.Visible = true;
					return;
				}
			}
			this.mMarkingSquare.Visible = false;
		}

		/// <summary>
		/// Inverse of GetRect's translation step: the rect center is mapped back to an offset from
		/// the map middle. Example: left 95, width 50, limits width 200 gives 120 / 200 - 0.5 =
		/// 0.1.
		/// </summary>
		private Vector2 GetTranslation(Rect area, Rect limits)
		{
			float x = area.TopLeft.x;
			float y = area.TopLeft.y;
			x += area.Width / 2f;
			y += area.Height / 2f;
			x = x * 1f / limits.Width - 0.5f;
			y = y * 1f / limits.Height - 0.5f;
			if (this.mRotateRug)
			{
				float oldX = x;
				x = -y;
				y = oldX;
			}
			return new Vector2(x, y);
		}

		/// <summary>
		/// Sends scale as the ratio of the current to the drag-start size, plus both translations,
		/// for the selected and linked parts. Finalize also adds a temp item; mouse moves pass
		/// false for a live preview.
		/// </summary>
		private void UpdatePresetFromMapSquare(bool finalize)
		{
			Rect area = this.mMarkingSquare.Area;
			Vector2 initialTranslation = this.GetTranslation(this.mInitialMarkingSquareArea, this.mMarkingLimits);
			Vector2 translation = this.GetTranslation(area, this.mMarkingLimits);
			Responder.Instance.CASModel.RequestSetPeltLayersTranslationScale(this.GetWornPart(), this.GetCurrentLinkedParts(), area.Width / this.mInitialMarkingSquareArea.Width, area.Height / this.mInitialMarkingSquareArea.Height, translation, initialTranslation, finalize);
			if (finalize)
			{
				this.AddTempItem();
			}
		}

		/// <summary>
		/// The effect angle is the negated rotation. For cursors the negated angle is normalized,
		/// offset by 22.5 and reduced in 45-degree steps from offset 8. Example: 0 leaves offset 8,
		/// so group i keeps kCursors[i]; 90 gives offset 6, so group 0 takes kCursors[2]. Casting i
		/// to CursorDirs requires values 0 to 3 to be the four groups InitMap fills.
		/// </summary>
		private void SetRotation(float rotation)
		{
			if (this.mMarkingSquareRotate != null)
			{
				rotation = -rotation;
				this.mMarkingSquareRotate.Angle = rotation;
				this.mMarkingSquareRotate.ResetEffect(true);
				this.mMarkingSquare.Invalidate();
				while (rotation >= 360f)
				{
					rotation -= 360f;
				}
				while (rotation < 0f)
				{
					rotation += 360f;
				}
				rotation += 22.5f;
				int cursorOffset = 8;
				while (rotation > 45f)
				{
					rotation -= 45f;
					cursorOffset--;
				}
				for (int i = 0; i < 4; i++)
				{
					List<Window> grabs = this.mMarkingSquareScaleGrabs[(CAPCCMAdvanced.CursorDirs)i];
					foreach (Window window in grabs)
					{
						window.CursorID = (uint)CAPCCMAdvanced.kCursors[(i + cursorOffset) % 4];
					}
				}
			}
		}

		/// <summary>
		/// Undoes the negation in SetRotation; the added 360 can push the result above 360, which
		/// RotatePoint handles.
		/// </summary>
		private float GetRotation()
		{
			if (this.mMarkingSquareRotate != null)
			{
				return -this.mMarkingSquareRotate.Angle + 360f;
			}
			return 0f;
		}

		/// <summary>
		/// Standard 2D rotation of point about pointOfRotation. Components within
		/// MathUtils.IsSimilar of zero snap to exactly 0, so right-angle turns don't leave tiny
		/// offsets.
		/// </summary>
		private Vector2 RotatePoint(Vector2 point, Vector2 pointOfRotation, float angleInDegrees)
		{
			Vector2 offset = point - pointOfRotation;
			float x = offset.x;
			float y = offset.y;
			float angle = MathUtils.Degree2Radian(angleInDegrees);
			float cos = (float)Math.Cos((double)angle);
			float sin = (float)Math.Sin((double)angle);
			float rotatedX = x * cos - y * sin;
			if (MathUtils.IsSimilar(rotatedX, 0f))
			{
				rotatedX = 0f;
			}
			float rotatedY = x * sin + y * cos;
			if (MathUtils.IsSimilar(rotatedY, 0f))
			{
				rotatedY = 0f;
			}
			return new Vector2(rotatedX + pointOfRotation.x, rotatedY + pointOfRotation.y);
		}

		private void OnRegionButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Region buttons' window IDs are used directly as region flag values.
			this.SetRegion((eCASPeltLayerRegionFlags)sender.ID, false);
		}

		/// <summary>
		/// Left button only. Grab handles live on the rotated square, so their click is turned back
		/// by the current rotation about the square's screen center into the unrotated frame the
		/// move math uses. The grab cursor delta is added only once, and mouse capture keeps moves
		/// routed to the sender.
		/// </summary>
		private void OnMapSquareMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey != MouseKeys.kMouseLeft)
			{
				return;
			}
			this.mMouseClickPos = sender.WindowToScreen(eventArgs.MousePosition);
			this.mInitialMarkingSquareArea = this.mMarkingSquare.Area;
			if (sender.ID != 199205410U)
			{
				this.mMouseClickPos = this.RotatePoint(this.mMouseClickPos, this.mMarkingPeltLimitsWin.WindowToScreen(this.mInitialMarkingSquareArea.Center()), -this.GetRotation());
			}
			this.mLastMousePos = this.mMouseClickPos;
			this.mMarkingDraggingWindow = sender;
			if (this.mMarkingDraggingWindow.ID == 199205410U)
			{
				this.mMarkingDraggingWindow.CursorID = 95342850U;
			}
			else if (this.mMarkingDraggingWindow.CursorID < CAPCCMAdvanced.kCursorGrabDelta)
			{
				this.mMarkingDraggingWindow.CursorID += CAPCCMAdvanced.kCursorGrabDelta;
			}
			UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
		}

		/// <summary>
		/// Ignored unless a drag started, or while a layer drag is in progress; unchanged positions
		/// are skipped to avoid redundant preset requests.
		/// </summary>
		private void OnMapSquareMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (this.mMouseClickPos == CAPCCMAdvanced.kInvalidMousePos)
			{
				return;
			}
			if (this.mLayerDragging)
			{
				return;
			}
			Vector2 mousePos = sender.WindowToScreen(eventArgs.MousePosition);
			Vector2 centerOfRotation = this.mInitialMarkingSquareArea.Center();
			if (sender.ID != 199205410U)
			{
				mousePos = this.RotatePoint(mousePos, this.mMarkingPeltLimitsWin.WindowToScreen(centerOfRotation), -this.GetRotation());
			}
			if (mousePos == this.mLastMousePos)
			{
				return;
			}
			this.mLastMousePos = mousePos;
			Vector2 delta = mousePos - this.mMouseClickPos;
			// Moving the whole square: the skirt lets it hang past the limits by at most
			// kMarkingSkirtSize, shrunk so at least kMinMarkingSize stays inside. With limits
			// width 200, square width 50 and a skirt of 10, left is clamped to [-10, 160].
			if (sender.ID == 199205410U)
			{
				Vector2 topLeft = this.mInitialMarkingSquareArea.TopLeft + delta;
				float skirtX = Math.Min(this.mInitialMarkingSquareArea.Width - CAPCCMAdvanced.kMinMarkingSize, CAPCCMAdvanced.kMarkingSkirtSize);
				float skirtY = Math.Min(this.mInitialMarkingSquareArea.Height - CAPCCMAdvanced.kMinMarkingSize, CAPCCMAdvanced.kMarkingSkirtSize);
				topLeft.x = Math.Max(-skirtX, Math.Min(topLeft.x, this.mMarkingLimits.Width - this.mInitialMarkingSquareArea.Width + skirtX));
				topLeft.y = Math.Max(-skirtY, Math.Min(topLeft.y, this.mMarkingLimits.Height - this.mInitialMarkingSquareArea.Height + skirtY));
				this.mMarkingSquare.Position = topLeft;
			}
			else
			{
				Rect area = this.mInitialMarkingSquareArea;
				float x = area.TopLeft.x;
				float x2 = area.BottomRight.x;
				float y = area.TopLeft.y;
				float y2 = area.BottomRight.y;
				switch ((CAPCCMAdvanced.ControlIDs)sender.ID)
				{
				case CAPCCMAdvanced.ControlIDs.MapMarkingTopEdge:
				case CAPCCMAdvanced.ControlIDs.MapMarkingTLCorner:
				case CAPCCMAdvanced.ControlIDs.MapMarkingTRCorner:
					// Top-side handles move y between -skirt and kMinMarkingSize short of the
					// bottom, or of the limits height if smaller; bottom-side handles mirror this,
					// keeping height at least kMinMarkingSize.
					y = Math.Max(-CAPCCMAdvanced.kMarkingSkirtSize, Math.Min(Math.Min(this.mMarkingLimits.Height, y2) - CAPCCMAdvanced.kMinMarkingSize, y + delta.y));
					break;
				case CAPCCMAdvanced.ControlIDs.MapMarkingBottomEdge:
				case CAPCCMAdvanced.ControlIDs.MapMarkingBLCorner:
				case CAPCCMAdvanced.ControlIDs.MapMarkingBRCorner:
					y2 = Math.Max(Math.Max(y, 0f) + CAPCCMAdvanced.kMinMarkingSize, Math.Min(this.mMarkingLimits.Height + CAPCCMAdvanced.kMarkingSkirtSize, y2 + delta.y));
					break;
				}
				switch ((CAPCCMAdvanced.ControlIDs)sender.ID)
				{
				case CAPCCMAdvanced.ControlIDs.MapMarkingLeftEdge:
				case CAPCCMAdvanced.ControlIDs.MapMarkingTLCorner:
				case CAPCCMAdvanced.ControlIDs.MapMarkingBLCorner:
					x = Math.Max(-CAPCCMAdvanced.kMarkingSkirtSize, Math.Min(Math.Min(this.mMarkingLimits.Width, x2) - CAPCCMAdvanced.kMinMarkingSize, x + delta.x));
					break;
				case CAPCCMAdvanced.ControlIDs.MapMarkingRightEdge:
				case CAPCCMAdvanced.ControlIDs.MapMarkingTRCorner:
				case CAPCCMAdvanced.ControlIDs.MapMarkingBRCorner:
					x2 = Math.Max(Math.Max(x, 0f) + CAPCCMAdvanced.kMinMarkingSize, Math.Min(this.mMarkingLimits.Width + CAPCCMAdvanced.kMarkingSkirtSize, x2 + delta.x));
					break;
				}
				// When linked, the dragged corner is pulled onto the diagonal through the
				// drag-start center with slope height/width, so the start aspect ratio is kept;
				// the two lower-left/upper-right diagonals use the negated slope.
				if (this.mLayersAreLinked)
				{
					float slope = area.Height / area.Width;
					switch ((CAPCCMAdvanced.ControlIDs)sender.ID)
					{
					case CAPCCMAdvanced.ControlIDs.MapMarkingBLCorner:
						slope = -slope;
						x = Math.Max(x, (y2 - centerOfRotation.y) / slope + centerOfRotation.x);
						y2 = Math.Min(y2, (x - centerOfRotation.x) * slope + centerOfRotation.y);
						break;
					case CAPCCMAdvanced.ControlIDs.MapMarkingTLCorner:
						x = Math.Max(x, (y - centerOfRotation.y) / slope + centerOfRotation.x);
						y = Math.Max(y, (x - centerOfRotation.x) * slope + centerOfRotation.y);
						break;
					case CAPCCMAdvanced.ControlIDs.MapMarkingBRCorner:
						x2 = Math.Min(x2, (y2 - centerOfRotation.y) / slope + centerOfRotation.x);
						y2 = Math.Min(y2, (x2 - centerOfRotation.x) * slope + centerOfRotation.y);
						break;
					case CAPCCMAdvanced.ControlIDs.MapMarkingTRCorner:
						slope = -slope;
						x2 = Math.Min(x2, (y - centerOfRotation.y) / slope + centerOfRotation.x);
						y = Math.Max(y, (x2 - centerOfRotation.x) * slope + centerOfRotation.y);
						break;
					}
				}
				this.mMarkingSquare.Area = new Rect(x, y, x2, y2);
				// The new rect was computed unrotated, so its center is rotated back about the
				// drag-start center and the square is repositioned around it.
				Vector2 rotatedCenter = this.RotatePoint(this.mMarkingSquare.Area.Center(), centerOfRotation, this.GetRotation());
				this.mMarkingSquare.Position = new Vector2(rotatedCenter.x - this.mMarkingSquare.Area.Width / 2f, rotatedCenter.y - this.mMarkingSquare.Area.Height / 2f);
			}
			this.mMarkDragging = true;
			this.mMarkingSquare.Invalidate();
			this.UpdatePresetFromMapSquare(false);
		}
	}
}
