using Sims3.SimIFace;

namespace Sims3.UI
{
	/// <summary>
	/// The TextEdit Class.
	/// </summary>
	public class TextEdit : WindowBase
	{
		/// <summary>
		/// Engine property keys; each one is read and written through WinHandle.
		/// </summary>
		protected enum PropertyID : uint
		{
			kPropWindowFillDrawable = 0xEEC1B007,
			/// <summary>
			/// The boolean properties all share this one property key, and each of them owns a
			/// single bit of it.
			/// </summary>
			kPropTextEditStateFlags = 0x0FF11730, // type: uint32, read/write
			kPropTextEditLineWrapMode = 0x0FF11734, // type: uint32, read/write
			kPropTextEditMaxTextLength = 0x0FF11735, // type: uint32, read/write
			kPropTextEditCursorIndex = 0x0FF11736, // type: uint32, read/write
			kPropTextEditAnchorIndex = 0x0FF11737, // type: uint32, read/write
			kPropTextEditUndoHistorySize = 0x0FF11738, // type: uint32, read/write
			kPropTextEditHScrollbarEnabled = 0x0FF11739, // type: uint32, read/write
			kPropTextEditVScrollbarEnabled = 0x0FF1173A, // type: uint32, read/write
		}

		/// <summary>
		/// Engine event IDs; each comment names the args class the handler receives.
		/// </summary>
		public enum TextEditEvents : uint
		{
			kEventTextEditTextChange = 0x9B1552D8,  // returns UITextChangeEventArgs class
			kEventTextEditValidate = 0x9B1552DA,    // returns UITextValidateEventArgs class
			kEventTextEditError = 0x9B1552DB,       // returns UITextEditErrorEventArgs class
			kEventTextEditTab = 0x9B1552DC,         // returns UIEventArgs class
			kEventTextEditAccept = 0x00000016,      // returns UITextEditAcceptEventArgs class
		}

		/// <summary>
		/// Bit masks within kPropTextEditStateFlags. Each mask is a distinct power of two, so
		/// setting one flag leaves the other bits as they were.
		/// </summary>
		protected enum TextEditStateFlags : uint
		{
			kMaskTextEditStateFlagsReadOnly = 0x00000001,
			kMaskTextEditStateFlagsAcceptsReturn = 0x00000002,
			kMaskTextEditStateFlagsAcceptsInsertKey = 0x00000004,
			kMaskTextEditStateFlagsOverwrite = 0x00000008,
			kMaskTextEditStateFlagsHideInactiveSelection = 0x00000010,
			kMaskTextEditStateFlagsHideCaret = 0x00000020,
			kMaskTextEditStateFlagsEnableClipboard = 0x00000040,
			kMaskTextEditStateFlagsPasswordMode = 0x00000080,
		}

		/// <summary>
		/// The numeric values are sent to the engine unchanged, so renumbering changes what is
		/// stored.
		/// </summary>
		public enum ScrollbarEnabled : uint
		{
			Never = 0,
			AsNeeded = 1,
			Always = 2,
		}

		/// <summary>
		/// The engine reads these values as raw uint32, so they must not be renumbered.
		/// </summary>
		public enum WrapModes : uint
		{
			SingleLine = 0,
			MultiLine = 1,
			MultiLineWordWrap = 2,
		}

		/// <summary>
		/// Codes received in UITextEditErrorEventArgs.TextEditError. No member has value 0.
		/// </summary>
		public enum TextEditErrors : uint
		{
			InvalidKey = 1,
			ValidateFailed = 2,
			CapacityReached = 3,
			CursorLimit = 4,
			UndoLimitReached = 5,
			Misc = 6,
		}

		/// <summary>
		/// Class identifier for this control type.
		/// </summary>
		internal const uint ClassId = 0x6F42B4F0;

		/// <summary>
		/// The undo history is cleared to 0 on every wrap of a handle, which also resets any size
		/// the engine already held.
		/// </summary>
		protected internal TextEdit(uint winHandle)
			: base (winHandle)
		{
			UndoHistorySize = 0;
		}

		/// <summary>
		/// Factory that wraps an existing engine window handle; it does not create a window.
		/// </summary>
		protected static TextEdit Create(uint winHandle)
		{
			return new TextEdit(winHandle);
		}

		#region Events

		// Summary:
		//     Occurs when the contents have been modified.
		public event UIEventHandler<UITextChangeEventArgs> TextChange
		{
			// Each add and remove forwards the handler to UIManager under this event's ID, and the
			// type argument must match the args class the ID delivers.
			add
			{
				UIManager.RegisterEvent<UITextChangeEventArgs>(this, (uint)TextEditEvents.kEventTextEditTextChange, value);
			}
			remove
			{
				UIManager.DeRegisterEvent<UITextChangeEventArgs>(this, (uint)TextEditEvents.kEventTextEditTextChange, value);
			}
		}

		// Summary:
		//     Occurs when the contents of the TextEdit control need to be validated
		public event UIEventHandler<UITextValidateEventArgs> TextValidate
		{
			add
			{
				UIManager.RegisterEvent<UITextValidateEventArgs>(this, (uint)TextEditEvents.kEventTextEditValidate, value);
			}
			remove
			{
				UIManager.DeRegisterEvent<UITextValidateEventArgs>(this, (uint)TextEditEvents.kEventTextEditValidate, value);
			}
		}

		// Summary:
		//     Occurs when the Return key, Escape key, or tabbing between controls has been detected.
		public event UIEventHandler<UITextEditAcceptEventArgs> TextAccept
		{
			add
			{
				// Accept uses a small ID, unlike the other TextEdit events.
				UIManager.RegisterEvent<UITextEditAcceptEventArgs>(this, (uint)TextEditEvents.kEventTextEditAccept, value);
			}
			remove
			{
				UIManager.DeRegisterEvent<UITextEditAcceptEventArgs>(this, (uint)TextEditEvents.kEventTextEditAccept, value);
			}
		}

		// Summary:
		//     Occurs when an error in the TextEdit control has been detected.
		public event UIEventHandler<UITextEditErrorEventArgs> TextEditError
		{
			add
			{
				UIManager.RegisterEvent<UITextEditErrorEventArgs>(this, (uint)TextEditEvents.kEventTextEditError, value);
			}
			remove
			{
				UIManager.DeRegisterEvent<UITextEditErrorEventArgs>(this, (uint)TextEditEvents.kEventTextEditError, value);
			}
		}

		// Summary:
		//     Occurs when the Tab key has been pressed.
		public event UIEventHandler<UIEventArgs> TextEditTab
		{
			add
			{
				// Tab delivers plain UIEventArgs with no extra data.
				UIManager.RegisterEvent<UIEventArgs>(this, (uint)TextEditEvents.kEventTextEditTab, value);
			}
			remove
			{
				UIManager.DeRegisterEvent<UIEventArgs>(this, (uint)TextEditEvents.kEventTextEditTab, value);
			}
		}
		#endregion

		#region Properties

		// Summary:
		//     Gets or sets a value that indicates whether the contents of the TextEdit control are read-only.
		public bool ReadOnly
		{
			// Each flag property reads or writes only its own mask bit of the shared state word.
			get { return UIManager.GetFlagProperty(WinHandle, (uint)PropertyID.kPropTextEditStateFlags, (uint)TextEditStateFlags.kMaskTextEditStateFlagsReadOnly); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)PropertyID.kPropTextEditStateFlags, (uint)TextEditStateFlags.kMaskTextEditStateFlagsReadOnly, value); }
		}

		// Summary:
		//     Gets or sets if the Return key can be entered into the TextEdit control.
		public bool AcceptsReturn
		{
			get { return UIManager.GetFlagProperty(WinHandle, (uint)PropertyID.kPropTextEditStateFlags, (uint)TextEditStateFlags.kMaskTextEditStateFlagsAcceptsReturn); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)PropertyID.kPropTextEditStateFlags, (uint)TextEditStateFlags.kMaskTextEditStateFlagsAcceptsReturn, value); }
		}

		// Summary:
		//     Gets or sets if the Insert key can be entered into the TextEdit control.
		public bool AcceptsInsertKey
		{
			get { return UIManager.GetFlagProperty(WinHandle, (uint)PropertyID.kPropTextEditStateFlags, (uint)TextEditStateFlags.kMaskTextEditStateFlagsAcceptsInsertKey); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)PropertyID.kPropTextEditStateFlags, (uint)TextEditStateFlags.kMaskTextEditStateFlagsAcceptsInsertKey, value); }
		}

		// Summary:
		//     Gets or sets a value that indicates whether overwrite mode is used.
		public bool Overwrite
		{
			get { return UIManager.GetFlagProperty(WinHandle, (uint)PropertyID.kPropTextEditStateFlags, (uint)TextEditStateFlags.kMaskTextEditStateFlagsOverwrite); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)PropertyID.kPropTextEditStateFlags, (uint)TextEditStateFlags.kMaskTextEditStateFlagsOverwrite, value); }
		}

		// Summary:
		//     Gets or sets a value that indicates whether or not to hide the selection box when the controls is losing focus.
		public bool HideInactiveSelection
		{
			get { return UIManager.GetFlagProperty(WinHandle, (uint)PropertyID.kPropTextEditStateFlags, (uint)TextEditStateFlags.kMaskTextEditStateFlagsHideInactiveSelection); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)PropertyID.kPropTextEditStateFlags, (uint)TextEditStateFlags.kMaskTextEditStateFlagsHideInactiveSelection, value); }
		}

		// Summary:
		//     Gets or sets a value that indicates whether or not the caret is hidden.
		public bool HideCaret
		{
			get { return UIManager.GetFlagProperty(WinHandle, (uint)PropertyID.kPropTextEditStateFlags, (uint)TextEditStateFlags.kMaskTextEditStateFlagsHideCaret); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)PropertyID.kPropTextEditStateFlags, (uint)TextEditStateFlags.kMaskTextEditStateFlagsHideCaret, value); }
		}

		// Summary:
		//     Gets or sets a value that indicates whether or not the clipboard is enabled.
		public bool EnableClipboard
		{
			get { return UIManager.GetFlagProperty(WinHandle, (uint)PropertyID.kPropTextEditStateFlags, (uint)TextEditStateFlags.kMaskTextEditStateFlagsEnableClipboard); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)PropertyID.kPropTextEditStateFlags, (uint)TextEditStateFlags.kMaskTextEditStateFlagsEnableClipboard, value); }
		}

		// Summary:
		//     Gets or sets a value that indicates whether or not the password mode is on.
		public bool PasswordMode
		{
			// Password mode is one bit of the same shared state word.
			get { return UIManager.GetFlagProperty(WinHandle, (uint)PropertyID.kPropTextEditStateFlags, (uint)TextEditStateFlags.kMaskTextEditStateFlagsPasswordMode); }
			set { UIManager.SetFlagProperty(WinHandle, (uint)PropertyID.kPropTextEditStateFlags, (uint)TextEditStateFlags.kMaskTextEditStateFlagsPasswordMode, value); }
		}

		// Summary:
		//     Gets or sets a value that determines when the horizontal scrollbar appears.
		public ScrollbarEnabled HScrollbarEnabled
		{
			// The raw uint32 is cast straight to the enum, so a value the engine returns outside
			// the enum is passed through unchanged.
			get { return (ScrollbarEnabled)UIManager.GetUInt32Property(WinHandle, (uint)PropertyID.kPropTextEditHScrollbarEnabled); }
			set { UIManager.SetUInt32Property(WinHandle, (uint)PropertyID.kPropTextEditHScrollbarEnabled, (uint)value); }
		}

		// Summary:
		//     Gets or sets a value that determines when the vertical scrollbar appears.
		public ScrollbarEnabled VScrollbarEnabled
		{
			get { return (ScrollbarEnabled)UIManager.GetUInt32Property(WinHandle, (uint)PropertyID.kPropTextEditVScrollbarEnabled); }
			set { UIManager.SetUInt32Property(WinHandle, (uint)PropertyID.kPropTextEditVScrollbarEnabled, (uint)value); }
		}

		// Summary:
		//     Gets or sets the TextEdit control's Line Wrap Mode.
		public WrapModes WrapMode
		{
			get { return (WrapModes)UIManager.GetUInt32Property(WinHandle, (uint)PropertyID.kPropTextEditLineWrapMode); }
			set { UIManager.SetUInt32Property(WinHandle, (uint)PropertyID.kPropTextEditLineWrapMode, (uint)value); }
		}

		// Summary:
		//     Gets or sets the maximum length of the text allowed in the TextEdit control.
		public uint MaxTextLength
		{
			get { return UIManager.GetUInt32Property(WinHandle, (uint)PropertyID.kPropTextEditMaxTextLength); }
			// The value is written as is, so 0 is sent to the engine like any other value.
			set { UIManager.SetUInt32Property(WinHandle, (uint)PropertyID.kPropTextEditMaxTextLength, value); }
		}

		// Summary:
		//     Gets or sets the current position of the caret within the TextEdit control.
		public uint CursorIndex
		{
			get { return UIManager.GetUInt32Property(WinHandle, (uint)PropertyID.kPropTextEditCursorIndex); }
			// Together with AnchorIndex this sets the selection, which runs between the two
			// indices.
			set { UIManager.SetUInt32Property(WinHandle, (uint)PropertyID.kPropTextEditCursorIndex, value); }
		}

		// Summary:
		//     Gets or sets the current position of the anchor within the TextEdit control.
		public uint AnchorIndex
		{
			get { return UIManager.GetUInt32Property(WinHandle, (uint)PropertyID.kPropTextEditAnchorIndex); }
			set { UIManager.SetUInt32Property(WinHandle, (uint)PropertyID.kPropTextEditAnchorIndex, value); }
		}

		// Summary:
		//     Gets or sets the maximum undo history size of the TextEdit control.
		public uint UndoHistorySize
		{
			get { return UIManager.GetUInt32Property(WinHandle, (uint)PropertyID.kPropTextEditUndoHistorySize); }
			// The constructor sets this to 0 for every wrapped control.
			set { UIManager.SetUInt32Property(WinHandle, (uint)PropertyID.kPropTextEditUndoHistorySize, value); }
		}

		// Summary:
		//     Gets the DrawableBase corresponding to the Background
		public DrawableBase Drawable
		{
			// Reads the background drawable through the shared fill property key, passing 0 as the
			// last argument.
			get { return UIManager.GetDrawableProperty(WinHandle, (uint)PropertyID.kPropWindowFillDrawable, 0); }
		}
		#endregion
	}
}
