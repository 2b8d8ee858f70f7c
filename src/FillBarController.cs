/*
 * Draws a value inside a min/max range as a bar by resizing and moving a clip window that holds a
 * tinted fill window, along one axis in one of three fill modes. PreInit finds the two child
 * windows. Initialize, or the Value setter, then stores the numbers and calls RefreshBar, which
 * maps the value to a pixel length with ConvertRange. When cheats are enabled, EnableCheatWindow
 * lets a left-button drag on a capture child set the value directly. The drag owns mouse capture
 * and extra handlers until ClearCheat releases them and raises CheatBarDragged with the final
 * value.
 */
using Sims3.SimIFace;
using Sims3.UI.Hud;

namespace Sims3.UI
{
	public class FillBarController : Window
	{
		public enum ControlIDs : uint
		{
			FillBarWindow = 1031169u,
			/// <summary>
			/// Takes the next enum value after FillBarWindow, 1031170, which is the ID PreInit
			/// looks up for the clip window.
			/// </summary>
			ClipWindow,
			CheatCaptureWindow = 1031173u
		}
		public delegate void CheatFillBarDragHandler(WindowBase sender, float value);
		private float mMinValue;
		private uint mFillBarDirection;
		private uint mMainColor;
		private uint mSecondaryColor;
		private Window mFillBarWindow;
		private Window mClipWindow;
		private IHudModel mHudModel;
		private bool mbVertical;
		private Window mCheatWindow = null;
		private bool mbCheatDragging = false;
		/// <summary>
		/// Backing delegate for the CheatBarDragged event, invoked only from ClearCheat.
		/// </summary>
		private FillBarController.CheatFillBarDragHandler bk;
		private float mMaxValue = 100f;
		private float mCurValue = 1f;
		[DesignerEditable(112546867u)]
		public uint FillDirection
		{
			get
			{
				return this.mFillBarDirection;
			}
			set
			{
				this.mFillBarDirection = value;
			}
		}
		[DesignerEditable(112546905u)]
		public Color MainColor
		{
			get
			{
				return new Color(this.mMainColor);
			}
			set
			{
				this.mMainColor = value.ARGB;
			}
		}
		[DesignerEditable(112546913u)]
		public Color SecondaryColor
		{
			get
			{
				return new Color(this.mSecondaryColor);
			}
			set
			{
				this.mSecondaryColor = value.ARGB;
			}
		}
		public float MaxValue
		{
			get
			{
				return this.mMaxValue;
			}
			set
			{
				// A value not above the current minimum is silently ignored, so the order of bound
				// changes matters: to move a 0..100 range to 200..300, set MaxValue to 300 before
				// MinValue to 200, or the minimum is rejected.
				if (value > this.mMinValue)
				{
					this.mMaxValue = value;
				}
			}
		}
		public float MinValue
		{
			get
			{
				return this.mMinValue;
			}
			set
			{
				if (value < this.mMaxValue)
				{
					this.mMinValue = value;
				}
			}
		}
		public float Value
		{
			get
			{
				return this.mCurValue;
			}
			set
			{
				// An unchanged value returns early without redrawing; any other value is clamped
				// into the range before RefreshBar runs.
				if (this.mCurValue != value)
				{
					if (value < this.mMinValue)
					{
						value = this.mMinValue;
					}
					if (value > this.mMaxValue)
					{
						value = this.mMaxValue;
					}
					this.mCurValue = value;
					this.RefreshBar();
				}
			}
		}
		public bool VerticalFill
		{
			get
			{
				return this.mbVertical;
			}
			set
			{
				this.mbVertical = value;
			}
		}
		public FillBarController(uint winHandle) : base(winHandle)
		{
		}
		/// <summary>
		/// The fill window is looked up inside the clip window, not on this window, so a missing
		/// clip window leaves both fields null.
		/// </summary>
		public override void PreInit()
		{
			this.mClipWindow = (this.GetChildByID(1031170u, false) as Window);
			if (this.mClipWindow != null)
			{
				this.mFillBarWindow = (this.mClipWindow.GetChildByID(1031169u, false) as Window);
			}
		}
		/// <summary>
		/// Assigns the three fields directly, without the bound checks or clamping of the property
		/// setters, then redraws once.
		/// </summary>
		public void Initialize(float minValue, float maxValue, float curValue)
		{
			this.mMinValue = minValue;
			this.mMaxValue = maxValue;
			this.mCurValue = curValue;
			this.RefreshBar();
		}
		public override void Dispose()
		{
			// Ends any drag in progress first, so mouse capture and the drag handlers are let go
			// before the window goes away.
			this.ClearCheat();
			base.Dispose();
		}
		/// <summary>
		/// Needs both child windows from PreInit. Measures this window's own size and sizes the
		/// clip window from it. For a height of 100, range 0..100 and value 25, fillHeight is 25.
		/// Direction 0 gives a bar 25 high at its current position. Direction 2 places it at y 75,
		/// filling from the far end. Any other direction fills out from the middle (50): 25 is
		/// below it, giving a 25-high bar at y 25 in the secondary colour. A value of 75 gives a
		/// 25-high bar at y 50 in the main colour.
		/// </summary>
		public void RefreshBar()
		{
			Rect area = this.mClipWindow.Area;
			Vector2 position = this.mClipWindow.Position;
			if (this.mbVertical)
			{
				float height = this.Area.Height;
				float fillHeight = this.ConvertRange(this.mCurValue, this.mMinValue, this.mMaxValue, 0f, height);
				if (this.mFillBarDirection == 0u)
				{
					this.mFillBarWindow.ShadeColor = this.MainColor;
					area.Height = fillHeight;
				}
				else if (this.mFillBarDirection == 2u)
				{
					this.mFillBarWindow.ShadeColor = this.MainColor;
					position.y = height - fillHeight;
					area.Height = fillHeight;
				}
				else
				{
					float midHeight = height / 2f;
					if (fillHeight > midHeight)
					{
						this.mFillBarWindow.ShadeColor = this.MainColor;
						area.Height = fillHeight - midHeight;
						position.y = midHeight;
					}
					else
					{
						this.mFillBarWindow.ShadeColor = this.SecondaryColor;
						area.Height = midHeight - fillHeight;
						position.y = fillHeight;
					}
				}
			}
			else
			{
				float width = this.Area.Width;
				float fillWidth = this.ConvertRange(this.mCurValue, this.mMinValue, this.mMaxValue, 0f, width);
				if (this.mFillBarDirection == 0u)
				{
					this.mFillBarWindow.ShadeColor = this.MainColor;
					area.Width = fillWidth;
				}
				else if (this.mFillBarDirection == 2u)
				{
					this.mFillBarWindow.ShadeColor = this.MainColor;
					position.x = width - fillWidth;
					area.Width = fillWidth;
				}
				else
				{
					float midWidth = width / 2f;
					if (fillWidth > midWidth)
					{
						this.mFillBarWindow.ShadeColor = this.MainColor;
						area.Width = fillWidth - midWidth;
						position.x = midWidth;
					}
					else
					{
						this.mFillBarWindow.ShadeColor = this.SecondaryColor;
						area.Width = midWidth - fillWidth;
						position.x = fillWidth;
					}
				}
			}
			// Only the clip window's size and position change; the fill window inside it only has
			// its tint set.
			this.mClipWindow.Area = area;
			this.mClipWindow.Position = position;
		}
		private float ConvertRange(float value, float fromMin, float fromMax, float toMin, float toMax)
		{
			// Linear mapping between ranges: 30 in 0..60 mapped onto 0..200 gives 0 + 200/60 × 30
			// = 100.
			return toMin + (toMax - toMin) / (fromMax - fromMin) * (value - fromMin);
		}
		/// <summary>
		/// Does nothing if the capture child isn't present; then CheatTag reads null and setting it
		/// is ignored.
		/// </summary>
		public void EnableCheatWindow(object CheatTag)
		{
			this.mCheatWindow = (this.GetChildByID(1031173u, false) as Window);
			if (this.mCheatWindow != null)
			{
				this.mHudModel = HudController.Instance.Model;
				this.mCheatWindow.MouseDown += new UIEventHandler<UIMouseEventArgs>(this.CheatClickMouseDown);
				this.mCheatWindow.Tag = CheatTag;
			}
		}
		public object CheatTag
		{
			get
			{
				if (this.mCheatWindow != null)
				{
					return this.mCheatWindow.Tag;
				}
				return null;
			}
			set
			{
				if (this.mCheatWindow != null)
				{
					this.mCheatWindow.Tag = value;
				}
			}
		}
		public event FillBarController.CheatFillBarDragHandler CheatBarDragged
		{
			add
			{
				this.bk += value;
			}
			remove
			{
				this.bk -= value;
			}
		}
		private void CheatClickMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			// Starts a drag only with cheats on, the left button, and no drag already running, so
			// handlers are never subscribed twice.
			if (this.mHudModel.CheatsEnabled && !this.mbCheatDragging && this.mCheatWindow != null && eventArgs.MouseKey == MouseKeys.kMouseLeft)
			{
				// Capturing the mouse keeps move and up events coming to this window after the
				// pointer leaves it.
				UIManager.SetCaptureTarget(InputContext.kICMouse, this.mCheatWindow);
				this.mbCheatDragging = true;
				this.mCheatWindow.MouseUp += new UIEventHandler<UIMouseEventArgs>(this.CheatClickMouseUp);
				this.mCheatWindow.MouseMove += new UIEventHandler<UIMouseEventArgs>(this.CheatClickMouseMove);
				this.mCheatWindow.Detach += new UIEventHandler<UIEventArgs>(this.OnDetach);
				// The value comes from the horizontal mouse position across the fill window's
				// width. It is set on the field directly, skipping the Value setter and its clamp.
				this.mCurValue = this.ConvertRange(eventArgs.MousePosition.x, 0f, this.mFillBarWindow.Area.Width, this.mMinValue, this.mMaxValue);
				this.RefreshBar();
			}
		}
		private void CheatClickMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
			{
				this.ClearCheat();
			}
		}
		private void CheatClickMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (this.mHudModel.CheatsEnabled && this.mbCheatDragging && this.mCheatWindow != null)
			{
				float draggedValue = this.ConvertRange(eventArgs.MousePosition.x, 0f, this.mFillBarWindow.Area.Width, this.mMinValue, this.mMaxValue);
				// Clamped here because dragging past either end yields positions outside 0..width.
				this.mCurValue = MathUtils.Clamp(draggedValue, this.mMinValue, this.mMaxValue);
				this.RefreshBar();
			}
		}
		public void OnDetach(WindowBase sender, UIEventArgs eventArgs)
		{
			this.ClearCheat();
		}
		private void ClearCheat()
		{
			if (this.mbCheatDragging && this.mCheatWindow != null)
			{
				UIManager.ReleaseCapture(InputContext.kICMouse, this.mCheatWindow);
				this.mbCheatDragging = false;
				// Removing a freshly built delegate works because delegates on the same target and
				// method compare equal.
				this.mCheatWindow.MouseUp -= new UIEventHandler<UIMouseEventArgs>(this.CheatClickMouseUp);
				this.mCheatWindow.MouseMove -= new UIEventHandler<UIMouseEventArgs>(this.CheatClickMouseMove);
				this.mCheatWindow.Detach -= new UIEventHandler<UIEventArgs>(this.OnDetach);
				// Raised once per drag, when it ends, not on every move.
				if (this.bk != null)
				{
					this.bk(this.mCheatWindow, this.mCurValue);
				}
			}
		}
	}
}
