/*
 * Runs a modal dialog for editing up to four color channels of a CAS item. Each edit is written
 * straight into the caller's Color array and announced through static events. A static Show call
 * builds the dialog, runs it modally, reads Result and disposes it, and sDialog keeps a second
 * dialog from opening while one is open. The constructor picks one channel panel by PickerType, or
 * one panel per CAS part for eye color, ties the ColorPicker to the selected channel and registers
 * two drag cursors. Pressing a channel button selects that channel, and dragging it onto another
 * button copies its color there.
 */
using System;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.CAS
{
	public class CASMultiColorPickerDialog : ModalDialog
	{
		/// <summary>
		/// Child window IDs in the dialog layout. The code below uses these numbers as literals
		/// rather than the names, so both must stay in step with the layout.
		/// </summary>
		private enum ControlIDs : uint
		{
			GridItemThumbnail = 32u,
			ChannelLine = 21u,
			ColorPickerID = 41u,
			TabSwatch = 34u,
			TabColorWheel = 35u,

			/// <summary>
			/// Channel buttons are 36 to 39, region windows 64 to 67 and fill windows 68 to 71, so
			/// a channel index is the ID minus its block's base. For example, button 38 is channel
			/// 2, whose region is 66 and whose fill is 70.
			/// </summary>
			ButtonChannel1 = 36u,
			ButtonChannel2,
			ButtonChannel3,
			ButtonChannel4,
			ButtonCancelID = 48u,
			ButtonOkID,
			ButtonSaveID,

			WindowRegion1 = 64u,
			WindowRegion2,
			WindowRegion3,
			WindowRegion4,
			FillWindow1 = 68u,
			FillWindow2,
			FillWindow3,
			FillWindow4,
			MakeupPanel = 80u,
			TattooPanel = 81u,
			PeltPanel = 82u,
			EyeColorPanel = 83u,
			HornPanel = 84u,
			/// <summary>
			/// Part buttons 96 and 97 match part panels 112 and 113 by index, which is why
			/// SetupColorSubPanels handles at most two parts.
			/// </summary>
			CASPartBtnFirst = 96u,
			CASPartBtnLast = 97u,

			CASPartPanelFirst = 112u,
			CASPartPanelLast = 113u,

			MouseTrap = 1925590527u
		}

		public enum PickerType : int
		{
			Makeup,
			Tattoo,
			Pelt,
			EyeColor,
			Horn
		}

		/// <summary>
		/// The drag handlers pass these IDs to StartDragDrop as literals. OnEnd deregisters every
		/// member through Enum.GetValues, so a cursor added here is released without further code.
		/// </summary>
		private enum CursorId : uint
		{
			CursorColorDrag = 95343113u,
			CursorColorNoDrag
		}

		protected const string kLayoutName = "CASMultiColorPickerDialog";

		private const int kWinExportID = 1;

		private static CASMultiColorPickerDialog sDialog;

		private Window mMouseTrap;

		private ColorPicker mColorPicker;

		private Color[] mColors;

		private Button mSaveButton;

		private int mCurrentIndex;

		private WindowBase mTypePanel;

		private WindowBase mTypePanelParent;

		private WindowBase mDragWindow;

		private Color mLineShadeColor;

		private CASPart[] mParts;

		private bool mColorChanged;

		/// <summary>
		/// Sentinel meaning no pending click. OnButtonChannelMouseMove only tests for a drag while
		/// mMouseClickPos differs from it.
		/// </summary>
		private readonly Vector2 kInvalidMousePos = new Vector2(-1f, -1f);

		/// <summary>
		/// Handle of the delayed StartColorDrag task. ClearClickEvent disables it so the task
		/// cannot fire after a release or after a drag has already started.
		/// </summary>
		private ObjectGuid mPickupScript = default(ObjectGuid);

		/// <summary>
		/// Index 0 is tinted for the drag cursor and index 1 for the no-drag cursor.
		/// </summary>
		private WindowBase[] mCursorColorWindow = new WindowBase[2];

		private Vector2 mMouseClickPos = new Vector2(-1f, -1f);

		/// <summary>
		/// Starts at -1, so the first part-button click always switches panels, even onto the panel
		/// that SetupColorSubPanels already showed.
		/// </summary>
		private int mCurrentCASPartIndex = -1;

		private bool mResult;

		/// <summary>
		/// Returns false without showing anything while a dialog is already open. Otherwise Result
		/// is read after StartModal returns, so true means the OK button closed the dialog.
		/// </summary>
		public static bool Show(Color[] colors, int numChannels, bool allowSave, string swatchResource, PickerType type, Vector2 position)
		{
			bool result = false;
			if (sDialog == null)
			{
				sDialog = new CASMultiColorPickerDialog(colors, numChannels, allowSave, swatchResource, type, position);
				sDialog.StartModal();
				result = sDialog.Result;
				sDialog.Dispose();
				// Cleared once the dialog has closed, so the next call can open a fresh dialog.
				sDialog = null;
			}
			return result;
		}

		public static bool Show(Color[] colors, int numChannels, bool allowSave, string swatchResource, PickerType type)
		{
			bool result = false;
			if (sDialog == null)
			{
				sDialog = new CASMultiColorPickerDialog(colors, numChannels, allowSave, swatchResource, type);
				sDialog.StartModal();
				result = sDialog.Result;
				sDialog.Dispose();
				sDialog = null;
			}
			return result;
		}

		/// <summary>
		/// Overload used for eye color sub-panels. Vector2.Invalid keeps the layout's own position.
		/// </summary>
		public static bool Show(Color[] colors, int numChannels, bool allowSave, string swatchResource, PickerType type, CASPart[] parts, CASPart currentPart)
		{
			bool result = false;
			if (sDialog == null)
			{
				sDialog = new CASMultiColorPickerDialog(colors, numChannels, allowSave, swatchResource, type, parts, currentPart, Vector2.Invalid);
				sDialog.StartModal();
				result = sDialog.Result;
				sDialog.Dispose();
				sDialog = null;
			}
			return result;
		}

		/// <summary>
		/// Defaults to the makeup panel.
		/// </summary>
		public static bool Show(Color[] colors, int numChannels, bool allowSave, string swatchResource)
		{
			bool result = false;
			if (sDialog == null)
			{
				sDialog = new CASMultiColorPickerDialog(colors, numChannels, allowSave, swatchResource, PickerType.Makeup);
				sDialog.StartModal();
				result = sDialog.Result;
				sDialog.Dispose();
				sDialog = null;
			}
			return result;
		}

		public static bool ShowTattoo(Color[] colors, int numChannels, bool allowSave, string swatchResource)
		{
			bool result = false;
			if (sDialog == null)
			{
				sDialog = new CASMultiColorPickerDialog(colors, numChannels, allowSave, swatchResource, PickerType.Tattoo);
				sDialog.StartModal();
				result = sDialog.Result;
				sDialog.Dispose();
				sDialog = null;
			}
			return result;
		}

		public bool Result
		{
			get
			{
				return mResult;
			}
		}

		public CASMultiColorPickerDialog(Color[] colors, int numChannels, bool allowSave, string swatchResource, PickerType type, Vector2 position)
			: this(colors, numChannels, allowSave, swatchResource, type, null, default(CASPart), position)
		{
		}

		public CASMultiColorPickerDialog(Color[] colors, int numChannels, bool allowSave, string swatchResource, PickerType type)
			: this(colors, numChannels, allowSave, swatchResource, type, null, default(CASPart), Vector2.Invalid)
		{
		}
		/// <summary>
		/// When the base could not create a window, every step below is skipped and no handlers are
		/// attached.
		/// </summary>
		public CASMultiColorPickerDialog(Color[] colors, int numChannels, bool allowSave, string swatchResource, PickerType type, CASPart[] parts, CASPart currentPart, Vector2 position)
			: base("CASMultiColorPickerDialog", 1, true, PauseMode.PauseSimulator, null)
		{
			if (mModalDialogWindow != null)
			{
				mEnableBackgroundDarkening = false;
				mMouseTrap = (mModalDialogWindow.GetChildByID(1925590527u, true) as Window);
				// Cancel (48) and OK (49) share one handler, which tells them apart by sender ID.
				Button button = (mModalDialogWindow.GetChildByID(48u, true) as Button);
				button.Click += OnCloseButtonClick;
				button = (mModalDialogWindow.GetChildByID(49u, true) as Button);
				button.Click += OnCloseButtonClick;
				mSaveButton = (mModalDialogWindow.GetChildByID(50u, true) as Button);
				// Save is shown and wired only when allowSave is set. Edits still toggle its
				// Enabled state in either case.
				if (allowSave)
				{
					mSaveButton.Visible = true;
					mSaveButton.Click += OnSaveButtonClick;
				}
				mCurrentIndex = 0;
				// Only the reference is stored, so every edit lands in the caller's array, and
				// event subscribers receive that same array.
				mColors = colors;
				mParts = parts;
				button = (mModalDialogWindow.GetChildByID(34u, true) as Button);
				button.Click += OnWheelTabClick;
				button = (mModalDialogWindow.GetChildByID(35u, true) as Button);
				button.Click += OnWheelTabClick;
				// The line's original shade is kept as the color for unselected channels in
				// SelectColor. The line found here is set to the white that marks a selected
				// channel.
				WindowBase childByID = mModalDialogWindow.GetChildByID(21u, true);
				mLineShadeColor = childByID.ShadeColor;
				childByID.ShadeColor = (Color)Color.Preset.White;
				bool usesSubPanels = false;
				// Makeup, Tattoo, Pelt and Horn each show one fixed panel. EyeColor instead shows
				// the parent panel, whose sub-panels are set up per CAS part.
				PickerType pickerType = type;
				if (pickerType != PickerType.Makeup)
				{
					if (pickerType != PickerType.Tattoo)
					{
						if (pickerType != PickerType.Pelt)
						{
							if (pickerType != PickerType.Horn)
							{
								if (pickerType == PickerType.EyeColor)
								{
									usesSubPanels = true;
									mTypePanelParent = mModalDialogWindow.GetChildByID(83u, true);
									SetupColorSubPanels(parts, currentPart, numChannels, colors);
								}
							}
							else
							{
								mTypePanel = mModalDialogWindow.GetChildByID(84u, true);
							}
						}
						else
						{
							mTypePanel = mModalDialogWindow.GetChildByID(82u, true);
						}
					}
					else
					{
						mTypePanel = mModalDialogWindow.GetChildByID(81u, true);
					}
				}
				else
				{
					mTypePanel = mModalDialogWindow.GetChildByID(80u, true);
				}
				// Eye color panels were already initialized inside SetupColorSubPanels.
				if (!usesSubPanels)
				{
					mTypePanel.Visible = true;
					InitColorPanel(mTypePanel, numChannels, colors);
				}
				mColorPicker = mModalDialogWindow.GetChildByID(41u, true) as ColorPicker;
				mColorPicker.Init(swatchResource, "HairColorGridItem", 6u, 7u);
				mColorPicker.SeparatePresetsAndWheel = false;
				// Both picker events feed OnColorSelectionChanged, and the wheel starts at channel
				// 0's color because mCurrentIndex is 0.
				mColorPicker.WheelColorChanged += OnColorSelectionChanged;
				mColorPicker.ColorChanged += OnColorSelectionChanged;
				mColorPicker.WheelColor = ColorToVector3(mColors[mCurrentIndex]);
				mColorPicker.UpdateColorChange();
				ModalDialogWindow.Visible = true;
				if (position != Vector2.Invalid)
				{
					mModalDialogWindow.Position = position;
				}
				// The trap forwards mouse input to CASController's camera handlers. Its area
				// starts at the screen origin in window coordinates and spans the screen size, so
				// it covers the whole screen.
				if (mMouseTrap != null)
				{
					CASController singleton = CASController.Singleton;
					mMouseTrap.MouseDown += singleton.OnCameraMouseDown;
					mMouseTrap.MouseUp += singleton.OnCameraMouseUp;
					mMouseTrap.MouseMove += singleton.OnCameraMouseMove;
					mMouseTrap.MouseWheel += singleton.OnCameraMouseWheel;
					Rect screenArea = UIManager.ScreenArea;
					mMouseTrap.Area = new Rect(mModalDialogWindow.ScreenToWindow(new Vector2(0f, 0f)), new Vector2(screenArea.Width, screenArea.Height));
				}
				// Layout exports 5 and 6 become the drag and no-drag cursors. Child 32 of each is
				// kept so StartColorDrag can tint it with the dragged channel's color.
				ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("CompositorDragCursor", 0u);
				Layout layout = UIManager.LoadLayout(resourceKey);
				WindowBase windowByExportID = layout.GetWindowByExportID(1);
				windowByExportID = layout.GetWindowByExportID(5);
				windowByExportID.Visible = true;
				mCursorColorWindow[0] = windowByExportID.GetChildByID(32u, true);
				UIManager.RegisterWindowCursor((uint)CursorId.CursorColorDrag, windowByExportID, new Vector2(18f, 18f));
				windowByExportID = layout.GetWindowByExportID(6);
				windowByExportID.Visible = true;
				mCursorColorWindow[1] = windowByExportID.GetChildByID(32u, true);
				UIManager.RegisterWindowCursor((uint)CursorId.CursorColorNoDrag, windowByExportID, new Vector2(18f, 18f));
			}
		}

		/// <summary>
		/// These events are static, so subscribers stay attached across dialog instances until they
		/// remove themselves.
		/// </summary>
		public static event ColorsChanged OnColorsChanged;

		public static event DialogClosed OnDialogClosed;

		public static event ColorsSaved OnColorsSaved;

		public static event CASPartChanged OnCASPartChanged;

		private void OnCloseButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// OK ends the dialog with 1 and Cancel with 0. OnEnd turns 1 into a true Result.
			EndDialog((sender.ID == 49u) ? 1u : 0u);
			eventArgs.Handled = true;
		}

		/// <summary>
		/// The sound plays only for a button that is not yet selected. This check runs before
		/// SelectColor marks the button as selected.
		/// </summary>
		private void OnButtonChannelMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			Button button = sender as Button;
			if (button != null && !button.Selected)
			{
				Audio.StartSound("ui_tertiary_button");
			}
			// A left press on an enabled button selects channel ID minus 36 and schedules
			// StartColorDrag after kPickupDelay seconds. It also captures the mouse so that moves
			// and the release reach this button.
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft && sender.Enabled)
			{
				mDragWindow = sender;
				mMouseClickPos = sender.WindowToScreen(eventArgs.MousePosition);
				SelectColor((int)(mDragWindow.ID - 36));
				mPickupScript = Simulator.AddObject(new OneShotFunctionTask(StartColorDrag, StopWatch.TickStyles.Seconds, CASCompositorController.kPickupDelay));
				UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
				eventArgs.Handled = true;
			}
		}

		private void OnButtonChannelMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			// Releasing before a drag starts cancels the pending pickup. Without a pending press,
			// the event is only marked handled.
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft && mDragWindow != null)
			{
				UIManager.ReleaseCapture(InputContext.kICMouse, sender);
				ClearClickEvent();
			}
			else
			{
				eventArgs.Handled = true;
			}
		}

		private void OnButtonChannelMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (mMouseClickPos != kInvalidMousePos && mDragWindow != null)
			{
				Vector2 a = sender.WindowToScreen(eventArgs.MousePosition);
				// Squared distances avoid a square root. For example, a move of 3 by 4 pixels
				// gives 25, which starts the drag early only if it exceeds the squared threshold.
				if ((a - mMouseClickPos).LengthSqr() > UIManager.kMouseDragDistanceSquared)
				{
					StartColorDrag();
				}
			}
			else
			{
				eventArgs.Handled = true;
			}
		}

		private void OnButtonChannelDragEnter(WindowBase sender, UIDragEventArgs args)
		{
			// Only a dragged channel button is accepted, since StartColorDrag passes the button
			// itself as the drag data.
			if (args.Data is Button)
			{
				args.Result = true;
			}
		}

		private void OnButtonChannelDragDrop(WindowBase sender, UIDragEventArgs args)
		{
			// The source channel's color is copied onto the target. For example, dropping button
			// 38 on button 36 sets mColors[0] to mColors[2] and retints fill 68 and region 64.
			if (args.Data is Button)
			{
				Button button = args.Data as Button;
				int targetChannel = (int)(sender.ID - 36u);
				int sourceChannel = (int)(button.ID - 36u);
				mColors[targetChannel] = mColors[sourceChannel];
				WindowBase childByID = mTypePanel.GetChildByID(68u + (uint)targetChannel, true);
				childByID.ShadeColor = mColors[targetChannel];
				WindowBase childByID2 = mTypePanel.GetChildByID(64u + (uint)targetChannel, true);
				childByID2.ShadeColor = mColors[targetChannel];
				if (OnColorsChanged != null)
				{
					OnColorsChanged(mColors);
				}
				mColorChanged = true;
				mSaveButton.Enabled = true;
			}
		}

		private void OnWheelTabClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Audio.StartSound("ui_panel_shift");
			// Only the color wheel tab (35) shows the wheel, and the swatch tab (34) hides it.
			mColorPicker.WheelVisible = (sender.ID == 35u);
		}

		private void OnColorSelectionChanged(Vector3 color)
		{
			// Writes the picked color into whichever channel is current, then refreshes that
			// channel's swatches and notifies subscribers.
			mColors[mCurrentIndex] = Vector3ToColor(color);
			WindowBase childByID = mTypePanel.GetChildByID(68u + (uint)mCurrentIndex, true);
			childByID.ShadeColor = mColors[mCurrentIndex];
			WindowBase childByID2 = mTypePanel.GetChildByID(64u + (uint)mCurrentIndex, true);
			childByID2.ShadeColor = mColors[mCurrentIndex];
			if (OnColorsChanged != null)
			{
				OnColorsChanged(mColors);
			}
			mColorChanged = true;
			mSaveButton.Enabled = true;
		}

		private void OnSaveButtonClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			if (OnColorsSaved != null)
			{
				OnColorsSaved(mColors);
			}
			// Stays disabled until the next color change or part switch.
			mSaveButton.Enabled = false;
		}

		private void OnCASPartBtnClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			// Tag holds the part index set in SetupColorSubPanels. Clicking the part that is
			// already current does nothing.
			int partIndex = (int)Convert.ToUInt32(sender.Tag);
			if (partIndex == mCurrentCASPartIndex)
			{
				return;
			}
			mTypePanel.Visible = false;
			mCurrentCASPartIndex = partIndex;
			mTypePanel = mTypePanelParent.GetChildByID(112u + (uint)mCurrentCASPartIndex, true);
			mTypePanel.Visible = true;
			// Each part panel has its own swatch windows while the colors are shared, so every
			// channel is retinted on the newly shown panel.
			for (int i = 0; i < mColors.Length; i++)
			{
				WindowBase childByID = mTypePanel.GetChildByID(68u + (uint)i, true);
				childByID.ShadeColor = mColors[i];
				WindowBase childByID2 = mTypePanel.GetChildByID(64u + (uint)i, true);
				childByID2.ShadeColor = mColors[i];
				mSaveButton.Enabled = true;
			}
			// mColorChanged is set even when no color was edited, so OnDialogClosed reports a
			// change after any part switch.
			if (OnCASPartChanged != null && mParts != null)
			{
				OnCASPartChanged(mParts[mCurrentCASPartIndex], mColors);
			}
			mColorChanged = true;
		}

		/// <summary>
		/// Always walks four channel slots. The colors array needs at least numChannels entries,
		/// and channels at or past numChannels are hidden.
		/// </summary>
		private void InitColorPanel(WindowBase colorPanel, int numChannels, Color[] colors)
		{
			for (uint channel = 0u; channel < 4u; channel += 1u)
			{
				Button button = colorPanel.GetChildByID(36u + channel, true) as Button;
				// A single channel gets no drag handlers, because there is no other channel to
				// copy to.
				if (numChannels > 1)
				{
					button.MouseDown += OnButtonChannelMouseDown;
					button.MouseMove += OnButtonChannelMouseMove;
					button.MouseUp += OnButtonChannelMouseUp;
					button.DragEnter += OnButtonChannelDragEnter;
					button.DragDrop += OnButtonChannelDragDrop;
				}
				button.Visible = (channel < (uint)numChannels);
				if (button.Visible)
				{
					WindowBase childByID = colorPanel.GetChildByID(68u + channel, true);
					childByID.Visible = true;
					childByID.ShadeColor = colors[(int)((int)channel)];
					WindowBase childByID2 = colorPanel.GetChildByID(64u + channel, true);
					childByID2.ShadeColor = colors[(int)((int)channel)];
				}
				else
				{
					WindowBase childByID3 = button.GetChildByID(21u, false);
					childByID3.Visible = false;
				}
			}
		}

		private void SelectColor(int index)
		{
			for (uint channel = 0u; channel < 4u; channel += 1u)
			{
				Button button = mTypePanel.GetChildByID(36u + channel, true) as Button;
				Window window = button.GetChildByID(21u, false) as Window;
				button.Selected = (channel == index);
				// Radio-style selection: only the chosen channel's button is selected and its line
				// shown white.
				window.ShadeColor = ((channel == index) ? (Color)Color.Preset.White : mLineShadeColor);
			}
			mCurrentIndex = index;
			mColorPicker.Color = ColorToVector3(mColors[mCurrentIndex]);
		}

		private void StartColorDrag()
		{
			int channel = (int)(mDragWindow.ID - 36u);
			mCursorColorWindow[0].ShadeColor = mColors[channel];
			mCursorColorWindow[1].ShadeColor = mColors[channel];
			// The button is passed as the drag data, which is what the DragEnter and DragDrop
			// handlers test for.
			mDragWindow.StartDragDrop(mDragWindow, 95343113u, 95343114u, true);
			// Disables the timer and clears mDragWindow, so neither the timer nor further mouse
			// moves start the same drag again.
			ClearClickEvent();
			Audio.StartSound("ui_style_pickup");
		}

		private void ClearClickEvent()
		{
			Simulator.DisableScript(mPickupScript);
			mPickupScript = default(ObjectGuid);
			mMouseClickPos = kInvalidMousePos;
			mDragWindow = null;
		}

		protected override bool OnEnd(uint endId)
		{
			// Reports the outcome before the cursors are deregistered and the picker handlers
			// detached, so the ColorPicker no longer calls back into a closed dialog.
			this.mResult = (endId == 1u);
			if (OnDialogClosed != null)
			{
				OnDialogClosed(this.mResult, mColorChanged, mColors);
			}
			Array values = Enum.GetValues(typeof(CursorId));
			foreach (CursorId value in values)
			{
				UIManager.DeRegisterWindowCursor((uint)value);
			}
			if (mColorPicker != null)
			{
				mColorPicker.WheelColorChanged -= OnColorSelectionChanged;
				mColorPicker.ColorChanged -= OnColorSelectionChanged;
			}
			return true;
		}

		private Color Vector3ToColor(Vector3 v)
		{
			// Rounds to the nearest byte. For example, 0.5 gives 127.5 + 0.5 = 128.
			return new Color((int)(255f * v.x + 0.5f), (int)(255f * v.y + 0.5f), (int)(255f * v.z + 0.5f));
		}

		private Vector3 ColorToVector3(Color c)
		{
			// Roughly 1/255, so 128 maps to about 0.502, and Vector3ToColor turns that back into
			// 128.
			float byteToUnit = 0.003921569f;
			return new Vector3((float)c.Red * byteToUnit, (float)c.Green * byteToUnit, (float)c.Blue * byteToUnit);
		}

		private void SetupColorSubPanels(CASPart[] casPartList, CASPart currentCASPart, int numChannels, Color[] colors)
		{
			mTypePanelParent.Visible = true;
			if (casPartList != null)
			{
				// Capped at two parts, matching part buttons 96 and 97 and part panels 112 and
				// 113.
				uint partCount = 2u;
				if (partCount >= casPartList.Length)
				{
					partCount = (uint)casPartList.Length;
				}
				for (uint partIndex = 0u; partIndex < partCount; partIndex += 1u)
				{
					Button button = mTypePanelParent.GetChildByID(96u + partIndex, true) as Button;
					button.Visible = true;
					button.Tag = partIndex;
					button.Click += OnCASPartBtnClick;
					WindowBase childByID = mTypePanelParent.GetChildByID(112u + partIndex, true);
					InitColorPanel(childByID, numChannels, colors);
					// The part whose key matches currentCASPart gets its button selected and its
					// panel shown as mTypePanel. Other parts' panels are initialized but not made
					// visible.
					if (currentCASPart.Key == casPartList[(int)((int)partIndex)].Key)
					{
						button.Selected = true;
						mTypePanel = childByID;
						mTypePanel.Visible = true;
					}
				}
			}
			else
			{
				// Without a part list, only the first part panel is used and no part buttons are
				// shown.
				WindowBase childByID2 = mTypePanelParent.GetChildByID(112u, true);
				InitColorPanel(childByID2, numChannels, colors);
				mTypePanel = childByID2;
				mTypePanel.Visible = true;
			}
		}

		public delegate void ColorsChanged(Color[] colors);

		public delegate void DialogClosed(bool accept, bool colorChanged, Color[] colors);

		public delegate void ColorsSaved(Color[] colors);

		public delegate void CASPartChanged(CASPart part, Color[] colors);
	}
}
