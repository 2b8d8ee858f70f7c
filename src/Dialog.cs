/*
 * Wraps a native dialog handle so that managed code can read and write the dialog's title, title
 * colour, frame flags and size limits, and subscribe to its close button. Every property makes a
 * get or set call on UIManager with the dialog's WinHandle and a property ID. The six boolean
 * properties all target one flags property and differ only in the bit mask they test or set.
 * Instances come from the internal Create factory or from subclasses, and always wrap a handle
 * that already exists.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.UI
{
	/// <summary>
	///  Encapsulates a <see cref="uint" /> that serves as an "instance handle", and thus can reference a "real" dialog widget instance on the native DLL side of the communication interface. A dialog is a "root" window that contains child windows. It has a frame, a border and a title bar.
	/// </summary>
	public class Dialog : WindowBase
	{
		/// <summary>
		/// Native event IDs that can be raised by a dialog; the close-button ID is the same literal
		/// that CloseButtonPressed registers.
		/// </summary>
		public enum DialogEvents : uint
		{
			kEventDialogClosePressed = 2404192898U
		}

		/// <summary>
		/// Native property IDs for a dialog; the accessors below pass either these enum values or
		/// the same numbers written as literals.
		/// </summary>
		protected enum PropertyID : uint
		{
			kPropDialogFlags = 4005732354U,
			kPropDialogTitleText = 4005732357U,
			kPropDialogTitleTextColor = 4005732359U,
			kPropDialogMinW = 4005732361U,
			/// <summary>
			/// Implicitly numbered one after another, so MinH, MaxW and MaxH are kPropDialogMinW
			/// plus 1, 2 and 3.
			/// </summary>
			kPropDialogMinH,
			kPropDialogMaxW,
			kPropDialogMaxH
		}

		/// <summary>
		/// Single-bit masks combined inside the kPropDialogFlags property; the boolean accessors
		/// each pass one of these values as a literal.
		/// </summary>
		protected enum DialogStateFlags : uint
		{
			kMaskDialogStateFlagsMoveable = 1U,
			/// <summary>
			/// Implicit value 2, the bit after Moveable, which matches the mask that Sizeable uses.
			/// </summary>
			kMaskDialogStateFlagsSizeable,
			kMaskDialogStateFlagsShowTitle = 4U,
			kMaskDialogStateFlagsShowTitleBar = 8U,
			kMaskDialogStateFlagsShowCloseButton = 16U,
			kMaskDialogStateFlagsShowBorder = 32U
		}

		internal const uint ClassId = 252414835U;

		/// <summary>
		/// Subscribing and unsubscribing go through UIManager with the close-pressed event ID, so
		/// handlers are keyed by this dialog and that ID rather than held in a managed delegate
		/// field.
		/// </summary>
		public event UIEventHandler<UIDialogFinishedEventArgs> CloseButtonPressed
		{
			add
			{
				UIManager.RegisterEvent<UIDialogFinishedEventArgs>(this, 2404192898U, value);
			}
			remove
			{
				UIManager.DeRegisterEvent<UIDialogFinishedEventArgs>(this, 2404192898U, value);
			}
		}

		public string TitleText
		{
			get
			{
				return UIManager.GetStringProperty(this.WinHandle, 4005732357U);
			}
			set
			{
				UIManager.SetStringProperty(this.WinHandle, 4005732357U, value);
			}
		}

		public Color TitleTextColor
		{
			get
			{
				return UIManager.GetColorProperty(this.WinHandle, 4005732359U);
			}
			set
			{
				UIManager.SetColorProperty(this.WinHandle, 4005732359U, value);
			}
		}

		/// <summary>
		/// This and the following five flag properties read or change only their own bit of
		/// kPropDialogFlags, so setting one leaves the other flags as they were.
		/// </summary>
		public bool Moveable
		{
			get
			{
				return UIManager.GetFlagProperty(this.WinHandle, 4005732354U, 1U);
			}
			set
			{
				UIManager.SetFlagProperty(this.WinHandle, 4005732354U, 1U, value);
			}
		}

		public bool Sizeable
		{
			get
			{
				return UIManager.GetFlagProperty(this.WinHandle, 4005732354U, 2U);
			}
			set
			{
				UIManager.SetFlagProperty(this.WinHandle, 4005732354U, 2U, value);
			}
		}

		public bool ShowTitle
		{
			get
			{
				return UIManager.GetFlagProperty(this.WinHandle, 4005732354U, 4U);
			}
			set
			{
				UIManager.SetFlagProperty(this.WinHandle, 4005732354U, 4U, value);
			}
		}

		public bool ShowTitleBar
		{
			get
			{
				return UIManager.GetFlagProperty(this.WinHandle, 4005732354U, 8U);
			}
			set
			{
				UIManager.SetFlagProperty(this.WinHandle, 4005732354U, 8U, value);
			}
		}

		public bool ShowCloseButton
		{
			get
			{
				return UIManager.GetFlagProperty(this.WinHandle, 4005732354U, 16U);
			}
			set
			{
				UIManager.SetFlagProperty(this.WinHandle, 4005732354U, 16U, value);
			}
		}

		public bool ShowBorder
		{
			get
			{
				return UIManager.GetFlagProperty(this.WinHandle, 4005732354U, 32U);
			}
			set
			{
				UIManager.SetFlagProperty(this.WinHandle, 4005732354U, 32U, value);
			}
		}

		// Size limit specifications for resziable windows only.
		public float MinWidth
		{
			get => UIManager.GetFloatProperty(WinHandle, (uint)PropertyID.kPropDialogMinW);
			set => UIManager.SetFloatProperty(WinHandle, (uint)PropertyID.kPropDialogMinW, value);
		}

		public float MaxWidth
		{
			get => UIManager.GetFloatProperty(WinHandle, (uint)PropertyID.kPropDialogMaxW);
			set => UIManager.SetFloatProperty(WinHandle, (uint)PropertyID.kPropDialogMaxW, value);
		}

		public float MinHeight
		{
			get => UIManager.GetFloatProperty(WinHandle, (uint)PropertyID.kPropDialogMinH);
			set => UIManager.SetFloatProperty(WinHandle, (uint)PropertyID.kPropDialogMinH, value);
		}

		public float MaxHeight
		{
			get => UIManager.GetFloatProperty(WinHandle, (uint)PropertyID.kPropDialogMaxH);
			set => UIManager.SetFloatProperty(WinHandle, (uint)PropertyID.kPropDialogMaxH, value);
		}

		/// <summary>
		/// Wraps an existing native handle without creating a new native dialog.
		/// </summary>
		internal static Dialog Create(uint winHandle)
		{
			return new Dialog(winHandle);
		}

		protected internal Dialog(uint winHandle) : base(winHandle)
		{
		}
	}
}
