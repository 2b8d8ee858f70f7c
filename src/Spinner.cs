/*
 * Wraps a native spinner window identified by its handle. Every property reads or writes a uint on
 * that window through UIManager under a fixed property ID, and the value-changed event is
 * registered with UIManager rather than kept on this object.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class Spinner : WindowBase
	{
		internal const uint ClassId = 0x4F063BB3;

		public enum SpinnerOrientation
		{
			Horizontal = 1,
			Vertical = 2
		}

		protected enum PropertyID : uint
		{
			kPropSpinnerValue = 0xEEC1F001,
			kPropSpinnerValueDelta = 0xEEC1F002,
			kPropSpinnerValuePeriod = 0xEEC1F003,
			kPropSpinnerMinValue = 0xEEC1F004,
			kPropSpinnerMaxValue = 0xEEC1F005,
			kPropSpinnerOrientation = 0xEEC1F006,
		}

		public enum SpinnerEvents : uint
		{
			kEventSpinnerValueChanged = 0xAF0B6441
		}

		/// <summary>
		/// Raised when spinner value is changed
		/// </summary>
		public event UIEventHandler<UIValueChangedEventArgs> SpinnerValueChange
		{
			// Subscriptions live in UIManager, keyed by this window and the event ID, so removing
			// one needs the same delegate that was added.
			add
			{
				UIManager.RegisterEvent<UIValueChangedEventArgs>(this, (uint)SpinnerEvents.kEventSpinnerValueChanged, value);
			}
			remove
			{
				UIManager.DeRegisterEvent<UIValueChangedEventArgs>(this, (uint)SpinnerEvents.kEventSpinnerValueChanged, value);
			}
		}

		public SpinnerOrientation Orientation
		{
			// A stored number other than 1 or 2 still casts, giving an unnamed SpinnerOrientation
			// value.
			get { return (SpinnerOrientation)UIManager.GetUInt32Property(WinHandle, (uint)PropertyID.kPropSpinnerOrientation); }
		}

		/// <summary>
		/// The value is stored as a uint: setting -1 writes 0xFFFFFFFF, and in an unchecked context
		/// reading it back casts to -1 again.
		/// </summary>
		public int Value
		{
			get { return (int)UIManager.GetUInt32Property(WinHandle, (uint)PropertyID.kPropSpinnerValue); }
			set { UIManager.SetUInt32Property(WinHandle, (uint)PropertyID.kPropSpinnerValue, (uint)value); }
		}

		/// <summary>
		/// MinValue and MaxValue are read-only here, and the Value setter does not clamp against
		/// them.
		/// </summary>
		public int MinValue
		{
			get { return (int)UIManager.GetUInt32Property(WinHandle, (uint)PropertyID.kPropSpinnerMinValue); }
		}

		public int MaxValue
		{
			get { return (int)UIManager.GetUInt32Property(WinHandle, (uint)PropertyID.kPropSpinnerMaxValue); }
		}

		public int ValueDelta
		{
			get { return (int)UIManager.GetUInt32Property(WinHandle, (uint)PropertyID.kPropSpinnerValueDelta); }
			set { UIManager.SetUInt32Property(WinHandle, (uint)PropertyID.kPropSpinnerValueDelta, (uint)value); }
		}

		public uint ValuePeriod
		{
			get { return UIManager.GetUInt32Property(WinHandle, (uint)PropertyID.kPropSpinnerValuePeriod); }
			set { UIManager.SetUInt32Property(WinHandle, (uint)PropertyID.kPropSpinnerValuePeriod, value); }
		}

		protected internal Spinner(uint winHandle)
		: base(winHandle)
		{
		}

		/// <summary>
		/// Only calls the constructor; it exists because that constructor is protected internal.
		/// </summary>
		internal static Spinner Create(uint winHandle)
		{
			return new Spinner(winHandle);
		}
	}
}
