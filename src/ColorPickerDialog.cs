/*
 * Modal color picker dialog that wraps a ColorPicker control found in the loaded layout and
 * forwards most of its color properties straight to that control. The static Show overloads build
 * a dialog, block in StartModal, and copy colors back to the caller only when the dialog ended
 * through OK. Each constructor hides the window, fetches the picker, seeds the colors, calls Init
 * to hook up the buttons and picker events, then shows the window and raises
 * ColorPickerInitialized. Color changes in the picker are re-raised on static events, and OnEnd
 * records the result and detaches those handlers. InitClass registers a "colortest" command that
 * opens the dialog from a separate task.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class ColorPickerDialog : ModalDialog
	{
		// Nested Types
		public delegate void ColorChangedHandler(Sims3.SimIFace.Vector3 color);
		public delegate void ColorPickerHandler(Sims3.UI.ColorPickerDialog colorPickerDialog);
		/// <summary>
		/// The raw hex IDs passed to GetChildByID, EndDialog, OkayID and CancelID below are these
		/// same values.
		/// </summary>
		private enum ControlIDs : uint
		{
			MouseTrap = 0x72C62DFF,
			WheelButton = 0x72C62D01,
			OKButton = 0x72C62D03,
			CancelButton = 0x72C62D04,
			ShowWheelButton = 0x72C62D05,
			ColorPicker = 0x72C62D06,
		}
		
		// Fields
		private const string kLayoutName = "ColorPickerDialog";
		private const int kWinExportID = 0x00010000;
		private Window mMouseTrap;
		/// <summary>
		/// Written only in OnEnd; true only when the dialog ended with the OK button's ID.
		/// </summary>
		private bool mResult;
		private Button mWheelButton;
		private Button mShowWheelButton;
		private ColorPicker mColorPicker;
		private static Sims3.SimIFace.CommandHandler sCommandHandler = null;
		/// <summary>
		/// Test color and swatch are shared between OnTest, which fills them, and DialogTask, which
		/// shows the dialog with them.
		/// </summary>
		private static Sims3.SimIFace.Vector3 sTestColor;
		private static string sTestSwatch = null;
		/// <summary>
		/// These events are static, so subscribers hear from whichever dialog instance is raising
		/// them.
		/// </summary>
		public static event Sims3.UI.ColorPickerDialog.ColorChangedHandler ColorChanged;
		public static event Sims3.UI.ColorPickerDialog.ColorChangedHandler WheelColorChanged;
		public static event UIEventHandler<UIButtonClickEventArgs> ShowWheelButtonClicked;
		public static event Sims3.UI.ColorPickerDialog.ColorPickerHandler ColorPickerInitialized;
		
		// Methods
		public static bool Show(ref Sims3.SimIFace.Vector3 color, string swatchResource)
		{
			// Color is read only after StartModal returns and only when Result is true, so a
			// cancel leaves the caller's color as it was.
			using (Sims3.UI.ColorPickerDialog dialog = new Sims3.UI.ColorPickerDialog(color, swatchResource))
			{
				dialog.StartModal();
				bool result = dialog.Result;
				if (result)
				{
					color = dialog.Color;
				}
				dialog.Dispose();
				return result;
			}
		}
		
		public static bool Show(ref Sims3.SimIFace.Vector3 color, string swatchResource, Sims3.SimIFace.Vector2 pos)
		{
			using (Sims3.UI.ColorPickerDialog dialog = new Sims3.UI.ColorPickerDialog(color, swatchResource, pos))
			{
				dialog.StartModal();
				bool result = dialog.Result;
				if (result)
				{
					color = dialog.Color;
				}
				dialog.Dispose();
				return result;
			}
		}
		
		/// <summary>
		/// The two-color form copies both Color and AltColor back on OK, and neither on cancel.
		/// </summary>
		public static bool Show(ref Sims3.SimIFace.Vector3 color, ref Sims3.SimIFace.Vector3 altColor, string swatchResource, string layoutName, bool showWheel)
		{
			using (Sims3.UI.ColorPickerDialog dialog = new Sims3.UI.ColorPickerDialog(color, altColor, swatchResource, layoutName, showWheel))
			{
				dialog.StartModal();
				bool result = dialog.Result;
				if (result)
				{
					color = dialog.Color;
					altColor = dialog.AltColor;
				}
				dialog.Dispose();
				return result;
			}
		}
		
		public ColorPickerDialog(Sims3.SimIFace.Vector3 color, string swatchResource) : base("ColorPickerDialog", 0x00010000, true, ModalDialog.PauseMode.PauseTask, null)
		{
			// The window stays hidden while it is filled and placed, and is made visible only at
			// the end.
			this.mModalDialogWindow.Visible = false;
			// Every later color access goes through mColorPicker without a null check, so the
			// layout must contain a ColorPicker child with this ID.
			this.mColorPicker = (this.mModalDialogWindow.GetChildByID(0x72C62D06, true) as ColorPicker);
			this.Color = color;
			this.StartingColor = color;
			this.Init(swatchResource, false);
			this.mEnableBackgroundDarkening = false;
			this.mModalDialogWindow.CenterInParent();
			this.mModalDialogWindow.Visible = true;
			// Raised last, so handlers receive a dialog that is wired up, positioned and visible.
			if (Sims3.UI.ColorPickerDialog.ColorPickerInitialized != null)
			{
				Sims3.UI.ColorPickerDialog.ColorPickerInitialized(this);
			}
		}
		
		public ColorPickerDialog(Sims3.SimIFace.Vector3 color, string swatchResource, Sims3.SimIFace.Vector2 pos) : base("ColorPickerDialog", 0x00010000, true, ModalDialog.PauseMode.PauseTask, null)
		{
			this.mModalDialogWindow.Visible = false;
			this.mColorPicker = (this.mModalDialogWindow.GetChildByID(0x72C62D06, true) as ColorPicker);
			this.Color = color;
			this.StartingColor = color;
			this.Init(swatchResource, false);
			this.mEnableBackgroundDarkening = false;
			// Uses the caller's position instead of centering the window.
			this.mModalDialogWindow.Position = pos;
			this.mModalDialogWindow.Visible = true;
			if (Sims3.UI.ColorPickerDialog.ColorPickerInitialized != null)
			{
				Sims3.UI.ColorPickerDialog.ColorPickerInitialized(this);
			}
		}
		
		public ColorPickerDialog(Sims3.SimIFace.Vector3 color, Sims3.SimIFace.Vector3 altColor, string swatchResource, string layoutName, bool showWheel) : base(layoutName, 0x00010000, true, ModalDialog.PauseMode.PauseTask, null)
		{
			this.mModalDialogWindow.Visible = false;
			this.mColorPicker = (this.mModalDialogWindow.GetChildByID(0x72C62D06, true) as ColorPicker);
			// Only this constructor turns on SeparatePresetsAndWheel, and it does so before any
			// colors are assigned or Init runs.
			this.SeparatePresetsAndWheel = true;
			this.Color = color;
			this.StartingColor = color;
			this.AltColor = altColor;
			this.AltStartingColor = altColor;
			this.Init(swatchResource, showWheel);
			this.mEnableBackgroundDarkening = false;
			this.mModalDialogWindow.CenterInParent();
			this.mModalDialogWindow.Visible = true;
			if (Sims3.UI.ColorPickerDialog.ColorPickerInitialized != null)
			{
				Sims3.UI.ColorPickerDialog.ColorPickerInitialized(this);
			}
		}
		
		private void Init(string swatchResource, bool showWheel)
		{
			// All wiring is skipped when the modal window is null; the OK and Cancel buttons are
			// then required, since they are used without null checks.
			if (this.mModalDialogWindow != null)
			{
				this.mMouseTrap = (this.mModalDialogWindow.GetChildByID(0x72C62DFF, true) as Window);
				Button button = (this.mModalDialogWindow.GetChildByID(0x72C62D03, true) as Button);
				button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnOkayClick);
				button = (this.mModalDialogWindow.GetChildByID(0x72C62D04, true) as Button);
				button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnCancelClick);
				this.mWheelButton = (this.mModalDialogWindow.GetChildByID(0x72C62D01, true) as Button);
				if (this.mWheelButton != null)
				{
					this.mWheelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnWheelButtonClick);
				}
				this.mShowWheelButton = (this.mModalDialogWindow.GetChildByID(0x72C62D05, true) as Button);
				if (this.mShowWheelButton != null)
				{
					this.mShowWheelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnShowWheelButton);
					this.mShowWheelButton.Selected = showWheel;
				}
				// The picker is initialized before its wheel visibility is set from the wheel
				// button's selected state.
				this.mColorPicker.Init(swatchResource, null);
				if (this.mWheelButton != null)
				{
					this.mColorPicker.WheelVisible = this.mWheelButton.Selected;
				}
				if (this.mShowWheelButton != null)
				{
					// Whenever a show-wheel button exists, the wheel button is read too, so both
					// must be present together. Example: showWheel false leaves the show-wheel
					// button unselected, which disables the wheel button.
					this.mWheelButton.Enabled = this.mShowWheelButton.Selected;
					// The show-wheel button is hidden while the wheel button is selected, matching
					// OnWheelButtonClick.
					this.mShowWheelButton.Visible = !this.mWheelButton.Selected;
				}
				this.mColorPicker.ColorChanged += new ColorPicker.ColorChangedHandler(this.OnColorChanged);
				this.mColorPicker.WheelColorChanged += new ColorPicker.ColorChangedHandler(this.OnWheelColorChanged);
				this.OkayID = 0x72C62D03;
				this.CancelID = 0x72C62D04;
			}
		}
		
		public bool Result
		{
			get
			{
				return this.mResult;
			}
		}
		
		public Window MouseTrap
		{
			get
			{
				return this.mMouseTrap;
			}
		}
		
		public Sims3.SimIFace.Vector3 Color
		{
			get
			{
				return this.mColorPicker.Color;
			}
			set
			{
				this.mColorPicker.Color = value;
			}
		}
		
		public Sims3.SimIFace.Vector3 StartingColor
		{
			get
			{
				return this.mColorPicker.StartingColor;
			}
			set
			{
				this.mColorPicker.StartingColor = value;
			}
		}
		
		public Sims3.SimIFace.Vector3 AltColor
		{
			get
			{
				return this.mColorPicker.AltColor;
			}
			set
			{
				this.mColorPicker.AltColor = value;
			}
		}
		
		public Sims3.SimIFace.Vector3 AltStartingColor
		{
			get
			{
				return this.mColorPicker.AltStartingColor;
			}
			set
			{
				this.mColorPicker.AltStartingColor = value;
			}
		}
		
		public bool SeparatePresetsAndWheel
		{
			get
			{
				return this.mColorPicker.SeparatePresetsAndWheel;
			}
			set
			{
				this.mColorPicker.SeparatePresetsAndWheel = value;
			}
		}
		
		public Sims3.SimIFace.Vector3 WheelColor
		{
			get
			{
				return this.mColorPicker.WheelColor;
			}
			set
			{
				this.mColorPicker.WheelColor = value;
			}
		}
		
		private void OnOkayClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			this.EndDialog(0x72C62D03);
		}
		
		private void OnCancelClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			this.EndDialog(0x72C62D04);
		}
		
		private void OnWheelButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Toggling the wheel button shows or hides the wheel and hides the show-wheel button
			// while the wheel is shown.
			this.mColorPicker.WheelVisible = eventArgs.ButtonSelected;
			if (this.mShowWheelButton != null)
			{
				this.mShowWheelButton.Visible = !eventArgs.ButtonSelected;
			}
		}
		
		private void OnShowWheelButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// The show-wheel button only enables or disables the wheel button. It does not show
			// the wheel itself, and it then passes the click on to static subscribers.
			this.mWheelButton.Enabled = eventArgs.ButtonSelected;
			if (Sims3.UI.ColorPickerDialog.ShowWheelButtonClicked != null)
			{
				Sims3.UI.ColorPickerDialog.ShowWheelButtonClicked(sender, eventArgs);
			}
		}
		
		protected override bool OnEnd(uint endID)
		{
			// Any end ID other than OK, including Cancel, gives a false Result. The picker
			// handlers are detached so a closed dialog no longer feeds the static events.
			this.mResult = (endID == 0x72C62D03);
			this.mColorPicker.ColorChanged -= new ColorPicker.ColorChangedHandler(this.OnColorChanged);
			this.mColorPicker.WheelColorChanged -= new ColorPicker.ColorChangedHandler(this.OnWheelColorChanged);
			return true;
		}
		
		private void OnColorChanged(Sims3.SimIFace.Vector3 color)
		{
			if (Sims3.UI.ColorPickerDialog.ColorChanged != null)
			{
				Sims3.UI.ColorPickerDialog.ColorChanged(color);
			}
		}
		
		private void OnWheelColorChanged(Sims3.SimIFace.Vector3 color)
		{
			if (Sims3.UI.ColorPickerDialog.WheelColorChanged != null)
			{
				Sims3.UI.ColorPickerDialog.WheelColorChanged(color);
			}
		}
		
		internal static void InitClass()
		{
			// The delegate is kept in a static field and registered under the "colortest" command.
			Sims3.UI.ColorPickerDialog.sCommandHandler = new Sims3.SimIFace.CommandHandler(Sims3.UI.ColorPickerDialog.OnTest);
			Sims3.SimIFace.CommandSystem.RegisterCommand("colortest", "Bring up color picker dialog.", Sims3.UI.ColorPickerDialog.sCommandHandler);
		}
		
		private static int OnTest(object[] parameters)
		{
			// Fewer than 3 parameters leaves a white color and no swatch. With ("s", 0.5f, 0.2f,
			// 0.1f), the swatch comes from index 0 and the color from indices 1 to 3. With (0.5f,
			// 0.2f, 0.1f, "s"), the color comes from 0 to 2 and the swatch from index 3. The casts
			// unbox, so the color values must be boxed floats.
			int numParameters = (parameters != null) ? parameters.Length : 0;
			Sims3.UI.ColorPickerDialog.sTestSwatch = null;
			Sims3.UI.ColorPickerDialog.sTestColor.Set(1.0f, 1.0f, 1.0f);
			if ((parameters != null) && (numParameters >= 3))
			{
				int index = 0;
				if (parameters[0] is string)
				{
					Sims3.UI.ColorPickerDialog.sTestSwatch = (string) parameters[0];
					index = 1;
				}
				// With a leading string and only 3 parameters, such as ("s", 1f, 0.5f), 3 is less
				// than 4, so the color stays white.
				if (numParameters >= (index + 3))
				{
					Sims3.UI.ColorPickerDialog.sTestColor.x = (float) parameters[index];
					Sims3.UI.ColorPickerDialog.sTestColor.y = (float) parameters[index + 1];
					Sims3.UI.ColorPickerDialog.sTestColor.z = (float) parameters[index + 2];
				}
				if (((index == 0) && (numParameters >= 4)) && (parameters[3] is string))
				{
					Sims3.UI.ColorPickerDialog.sTestSwatch = (string) parameters[3];
				}
			}
			// The dialog runs in its own one-shot task, and the command returns 0 at once.
			Simulator.AddObject(new OneShotFunctionTask(new Function(Sims3.UI.ColorPickerDialog.DialogTask)));
			return 0;
		}
		
		private static void DialogTask()
		{
			// sTestColor is passed by ref, so after OK it holds the chosen color.
			Sims3.UI.ColorPickerDialog.Show(ref Sims3.UI.ColorPickerDialog.sTestColor, Sims3.UI.ColorPickerDialog.sTestSwatch);
		}
	}
}
