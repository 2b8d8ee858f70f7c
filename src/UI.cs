using Sims3.SimIFace;
using System;
using Sims3.UI.Hud;

namespace Sims3.UI
{
    public class ProgressDialog : ModalDialog
    {
        #region Member Variables

        /// <summary>
        /// Tunable delay, in seconds, between creating the dialog and showing its window.
        /// </summary>
        [Tunable, TunableComment( "default delay before progress dialog displays (in seconds)" )]
        static float kProgressDialogDelay = 0.5f;

        protected const string kLayoutName = "ProgressDialog";

        private const int kWinExportID = 1;

        private const float kMinimumWidth = 200.0f;

        private static ProgressDialog sDialog = null;

        private Window mAnimHolder = null;

        private bool overRideCursor = false;

        protected enum ControlID : uint
        {
            // Static
            kMessageTextID = 1,
            kAnimHolder = 2,
        };

        #endregion  //Member Variables

        #region Public Static Methods

        public static void Show(string titleText)
        {
            Show(titleText, PauseMode.NoPause, true, new Vector2(-1.0f, -1.0f), true, false, true);
        }

        public static void Show(string titleText, bool delay)
        {
            Show(titleText, PauseMode.NoPause, true, new Vector2(-1.0f, -1.0f), delay, false, true);
        }

        public static void Show(string titleText, bool delay, bool sleep)
        {
            Show(titleText, PauseMode.NoPause, true, new Vector2(-1.0f, -1.0f), delay, false, sleep);
        }

        public static void ShowCursorOnly()
        {
            Show("", PauseMode.NoPause, true, new Vector2(-1.0f, -1.0f), true, true, true);
        }

        /// <summary>
        /// A position of (-1, -1) means centered in the parent. With pauseMode NoPause and delay
        /// on, this is the usual entry point used by the shorter overloads.
        /// </summary>
        public static void Show(string titleText, PauseMode pauseMode, bool modal, Vector2 position, bool delay, bool cursorOnly, bool sleep)
        {
            // Check wether the modal dialog should be shown at all
            if (ModalDialog.EnableModalDialogs == true)
            {
                // Only one progress dialog exists at a time. Further Show calls never create a
                // second dialog or stack another cursor override; they can only cancel a pending
                // delay.
                if (sDialog == null)
                {
                    sDialog = new ProgressDialog(titleText, position, pauseMode, modal, delay, cursorOnly);
                    sDialog.StartModal();

                    // Disable Quit Option while Progress dialog is running. This is to avoid loss of AppMinidumps 
                    // which can happen when User issues an Quit after Progress dialog comes up. If User decides to Quit while 
                    // progress dialog is still running then system will have no time to store the information collected. Thereby will 
                    // loose crash dump.
                    Responder.Instance.DisableQuit();

                    // The sleep lets the dialog and cursor appear before the caller's long
                    // operation starts. It only happens when the caller asked for it and the
                    // current context can yield, because sleeping outside a yielding context is
                    // not allowed.
                    if (sleep && (true == Sims3.SimIFace.Simulator.CheckYieldingContext(false)))
                    {
                        Simulator.Sleep(0);
                    }
                }
                else if (delay == false && cursorOnly == false && sDialog.mDelayScript != ObjectGuid.InvalidObjectGuid)
                {
                    // skip the delay
                    sDialog.MakeVisible();
                }
            }
        }

        public static new void Close()
        {
            // Close may be called from a context that cannot yield. In that case it reschedules
            // itself as a one-shot simulator task, so the sleep, the re-enabling of quit and
            // EndDialog all run later from a yielding context. Calling it twice before that task
            // runs queues two tasks.
            if (Simulator.CheckYieldingContext(false))
            {
                // Yielding once before ending gives pending work a frame to finish while quit is
                // still disabled. Quit is re-enabled before the null check, so it is restored even
                // when no dialog is open.
                Simulator.Sleep(0);
                Responder.Instance.EnableQuit();

                if (sDialog != null)
                {
                    sDialog.EndDialog(0);
                }
            }
            else
            {
                Simulator.AddObject(new OneShotFunctionTask(Close));
            }
        }
        #endregion  //Public Static Methods

        #region Creation/Initialization Methods
        private ObjectGuid mDelayScript = ObjectGuid.InvalidObjectGuid;

        public ProgressDialog(string titleText, Vector2 position, PauseMode pauseMode, bool windowModal, bool delay, bool cursorOnly)
            : base(kLayoutName, kWinExportID, windowModal, pauseMode, null)
        {
            if (mModalDialogWindow != null)
            {
                Text textTitle = mModalDialogWindow.GetChildByID((uint)ControlID.kMessageTextID, true) as Text;

                Rect area = mModalDialogWindow.Area;
                if (textTitle != null)
                {
                    // Save border dimensions
                    float borderWidth = mModalDialogWindow.Area.Width - textTitle.Area.Width;

                    textTitle.Caption = titleText;
                    // AutoSize(false) resizes horizontally only, so the window grows to fit one
                    // line of title. For example, a 300-wide text plus a 40 border gives 340; a
                    // 100-wide text plus 40 is clamped up to 200.
                    textTitle.AutoSize(false);

                    // Clamp the width of the parent to a minimum
                    area.Width = Math.Max(textTitle.Area.Width + borderWidth, ProgressDialog.kMinimumWidth);
                    mModalDialogWindow.Area = area;
                }

                mAnimHolder = mModalDialogWindow.GetChildByID((uint)ControlID.kAnimHolder, true) as Window;
                
                float width = area.BottomRight.x - area.TopLeft.x;
                float height = area.BottomRight.y - area.TopLeft.y;
                float positionX = position.x;
                float positionY = position.y;

                // Default to centered.
                if (positionX < 0 && positionY < 0)
                {
                    Rect parentArea = mModalDialogWindow.Parent.Area;
                    float parentWidth = parentArea.BottomRight.x - parentArea.TopLeft.x;
                    float parentHeight = parentArea.BottomRight.y - parentArea.TopLeft.y;

                    // Rounding keeps the window on whole pixels. For example, a parent 1024 wide
                    // and a window 341 wide gives x = round(341.5) = 342.
                    positionX = (float)Math.Round((parentWidth - width) / 2);
                    positionY = (float)Math.Round((parentHeight - height) / 2);
                }

                area.Set(positionX, positionY, positionX + width, positionY + height);
                mModalDialogWindow.Area = area;

                // Attach the animation to the window message cycle.
                if (mAnimHolder != null)
                {
                    // Attaching the holder to the message cycle drives the throbber animation at a
                    // 1/36 s interval. OnEnd must detach it, or the cycle would keep ticking the
                    // window.
                    UIManager.WinAttachToCycle(mAnimHolder, 1.0f / 36.0f); // Fading throbber at FPS = 36.
                }

                // Change the cursor to a spinning "thinking" cursor.
                // This will show in all cases since it is explicitly stating something
                // is happening.
                UIManager.SetOverrideCursor(4099);
                overRideCursor = true;

                // In cursor-only mode the window stays hidden and no delay task is created, so
                // only the cursor shows that work is in progress.
                if (cursorOnly == false)
                {
                    if (delay)
                    {
                        // The dialog only becomes visible if the work lasts longer than
                        // kProgressDialogDelay seconds. Short operations show just the cursor.
                        mDelayScript = Simulator.AddObject(new OneShotFunctionTask(MakeVisible, StopWatch.TickStyles.Ticks, kProgressDialogDelay));
                    }
                    else
                    {
                        mModalDialogWindow.Visible = true;
                        if (mEnableBackgroundDarkening)
                        {
                            UIManager.DarkenBackground(true);
                        }
                    }
                }

                // No control is selected, and both sounds are cleared so a dialog that may appear
                // and vanish quickly makes no noise.
                SelectedID = 0;
                OpenSound = null; // this dialog shouldn't have a sound
                CloseSound = null;
            }
        }

        /// <summary>
        /// Reached either from the delay timer or directly from Show. The sDialog check covers a
        /// timer that fires after OnEnd has already cleared the static.
        /// </summary>
        private void MakeVisible()
        {
            // double check that we're not done with the dialog
            if (sDialog == null)
            {
                return;
            }

            // The delay task is disabled and its id cleared so OnEnd will not disable it a second
            // time. Clearing the id also stops Show from calling MakeVisible again.
            Simulator.DisableScript(mDelayScript);
            mDelayScript = ObjectGuid.InvalidObjectGuid;

            // Change cursor back to the previous cursor.
            if (overRideCursor)
            {
                UIManager.SetOverrideCursor(0);
                overRideCursor = false;
            }

            if (mModalDialogWindow != null)
            {
                mModalDialogWindow.Visible = true;
            }

            if (mEnableBackgroundDarkening)
            {
                UIManager.DarkenBackground(true);
            }
        }
        #endregion // Creation/Initialization Methods

        #region Overrides

        /// <summary>
        /// OnEnd releases everything the constructor acquired: the pending delay task, the
        /// animation cycle attachment and the cursor override. It then clears sDialog so the next
        /// Show builds a fresh dialog.
        /// </summary>
        protected override bool OnEnd(uint controlID)
        {
            if (mDelayScript != ObjectGuid.InvalidObjectGuid)
            {
                Simulator.DisableScript(mDelayScript);
                mDelayScript = ObjectGuid.InvalidObjectGuid;
            }

            // Disconnect from message cycle.
            UIManager.WinDetachFromCycle(mAnimHolder);

            // Change cursor back to the previous cursor.
            if (overRideCursor)
            {
                UIManager.SetOverrideCursor(0);
                overRideCursor = false;
            }

            // Until this line runs, every Show call only reuses the existing instance.
            sDialog = null;

            return true;
        }

        /// <summary>
        /// Progress Bars are not user closable, so trigger functions are unused
        /// </summary>
        public override void OnTriggerOk()
        {
        }

        /// <summary>
        /// Progress Bars are not user closable, so trigger functions are unused
        /// </summary>
        public override void OnTriggerCancel()
        {
        }

        #endregion  // Overrides
    }

    public class SimpleMessageDialog : ModalDialog
    {
        protected const string kLayoutName = "SimpleMessageDialogPretty";
        protected const string kSocialGroupLayoutName = "SimpleMessageDialogSocialGroups";
        private const int kWinExportID = 2;
        protected static SimpleMessageDialog sDialog = null;

        protected enum ControlID : uint
        {
            // Static
            kMessageTextID = 1,
            kOKButtonID = 2,
            kTitleTextID = 3,
            kInnerPanel = 4,
        };

        #region Public Static Methods

        public static void Show(string titleText, string messageText)
        {
            Show(titleText, messageText, PauseMode.PauseSimulator, new Vector2(-1.0f, -1.0f), "ui_window_drop", "ui_hardwindow_close");
        }

        public static void Show(string titleText, string messageText, string layoutName)
        {
            Show(titleText, messageText, layoutName, PauseMode.PauseSimulator, new Vector2(-1.0f, -1.0f), "ui_window_drop", "ui_hardwindow_close");
        }

        public static void Show(string titleText, string messageText, Vector2 position)
        {
            Show(titleText, messageText, kLayoutName, PauseMode.PauseSimulator, position, "ui_window_drop", "ui_hardwindow_close");
        }

        public static void Show(string titleText, string messageText, PauseMode pauseMode)
        {
            Show(titleText, messageText, kLayoutName, pauseMode, new Vector2(-1.0f, -1.0f), "ui_window_drop", "ui_hardwindow_close");
        }

        public static void ShowSocialGroup(string titleText, string messageText, PauseMode pauseMode)
        {
            Show(titleText, messageText, kSocialGroupLayoutName, pauseMode, new Vector2(-1.0f, -1.0f), "ui_window_drop", "ui_hardwindow_close");
        }

        public static void Show(string titleText, string messageText, PauseMode pauseMode, Vector2 position, string openSound, string closeSound)
        {
            Show(titleText, messageText, kLayoutName, pauseMode, position, openSound, closeSound);
        }

        public static void Show(string titleText, string messageText, string layoutName, PauseMode pauseMode, Vector2 position, string openSound, string closeSound)
        {
            // Check wether the modal dialog should be shown at all
            if (ModalDialog.EnableModalDialogs == true)
            {
                // The window is modal unless pauseMode is NoPause. A new call replaces sDialog
                // without closing a dialog that is already open.
                sDialog = new SimpleMessageDialog(titleText, messageText, layoutName, position, !(pauseMode == PauseMode.NoPause), pauseMode);
                sDialog.OpenSound = openSound;
                sDialog.CloseSound = closeSound;
                sDialog.StartModal();
            }
        }

        #endregion  //Public Static Methods

        #region Creation/Initialization Methods

        public SimpleMessageDialog(string titleText, string messageText, string layoutName, Vector2 position, bool windowModal, PauseMode pauseMode)
            : base(layoutName, kWinExportID, windowModal, pauseMode, null)
        {
            if (mModalDialogWindow != null)
            {
                float textOriginalHeight = 0;

                Rect area = mModalDialogWindow.Area;

                Text textTitle = mModalDialogWindow.GetChildByID((uint)ControlID.kTitleTextID, true) as Text;
                if (textTitle != null)
                {
                    // The original height is recorded before the caption changes. Only growth is
                    // applied to the window, so a shorter title never shrinks the layout.
                    textOriginalHeight = textTitle.Area.Height;
                    textTitle.Caption = titleText;
                    textTitle.AutoSize(true);
                    if (textTitle.Area.Height > textOriginalHeight) // we've grown in height
                    {
                        // The window grows by exactly the extra title height. For example, a title
                        // going from 20 to 44 tall adds 24 to the window height.
                        area.Height += textTitle.Area.Height - textOriginalHeight;
                        mModalDialogWindow.Area = area;

                        // child window needs to be moved down to make room for the overflowing title text

                        WindowBase innerWindow = mModalDialogWindow.GetChildByID((uint)ControlID.kInnerPanel, true);
                        if (innerWindow != null)
                        {
                            Rect innerArea = innerWindow.Area;
                            // Only the top edge of the inner panel moves down, by the same delta
                            // as the title growth. Its bottom-right corner stays put, because the
                            // window has already grown by that same amount.
                            Rect newarea = new Rect(new Vector2(innerArea.TopLeft.x, innerWindow.Area.TopLeft.y + (textTitle.Area.Height - textOriginalHeight)), innerWindow.Area.BottomRight);
                            innerWindow.Area = newarea;
                        }
                    }
                }

                Text textMessage = mModalDialogWindow.GetChildByID((uint)ControlID.kMessageTextID, true) as Text;
                if (textMessage != null)
                {
                    textMessage.Caption = messageText;
                }
                {
                    textOriginalHeight = textMessage.Area.Height;
                    textMessage.AutoSize(true);
                    if (textMessage.Area.Height > textOriginalHeight) // we've grown in height
                    {
                        // The window area is re-read here because the title step may already have
                        // resized it. Adding the message growth on top keeps both increases.
                        area = mModalDialogWindow.Area;
                        area.Height += textMessage.Area.Height - textOriginalHeight;
                        mModalDialogWindow.Area = area;
                    }
                    else // bah. we need to fix the text area now because the drawable didn't autosize itself correctly below the line height minimum
                    {
                        // When the message did not grow, its height is reset to the layout's
                        // original height. This keeps a short message from leaving the text area
                        // below its minimum line height.
                        textMessage.Area = new Rect(textMessage.Area.TopLeft, new Vector2(textMessage.Area.BottomRight.x, textMessage.Area.TopLeft.y + textOriginalHeight));
                    }

                    float width = area.BottomRight.x - area.TopLeft.x;
                    float height = area.BottomRight.y - area.TopLeft.y;
                    float positionX = position.x;
                    float positionY = position.y;

                    // Default to centered.
                    if (positionX < 0 && positionY < 0)
                    {
                        // Centering happens after all the resizing, so it uses the final size of
                        // the window.
                        mModalDialogWindow.CenterInParent();
                    }
                    else
                    {
                        area.Set(positionX, positionY, positionX + width, positionY + height);
                        mModalDialogWindow.Area = area;
                    }
                    // We have a standard button, so we need to register an event.
                    Button okButton = mModalDialogWindow.GetChildByID((uint)ControlID.kOKButtonID, false) as Button;
                    if (okButton != null)
                    {
                        okButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnButtonClick);
                    }

                    // OK is both the okay result and the initially selected control, so the
                    // default action ends the dialog with the OK button's id.
                    OkayID = (uint)ControlID.kOKButtonID;
                    SelectedID = (uint)ControlID.kOKButtonID;
                }
            }
        }
        #endregion // Creation/Initialization Methods

        #region Event handlers
        /// <summary>
        /// The click is marked handled and the dialog ends with the clicked button's id as its
        /// result.
        /// </summary>
        private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            EndDialog(eventArgs.ButtonID);
        }
        #endregion //Event handlers

        #region Overrides

        /// <summary>
        /// Clearing the static lets the dialog be collected once it closes.
        /// </summary>
        protected override bool OnEnd(uint controlID)
        {
            sDialog = null;
            return true;
        }
        #endregion  // Overrides
    }

    public class Text : WindowBase
    {
        protected enum PropertyID : uint
        {
            // Drawable properties
            kPropWindowFillDrawable     = 0xEEC1B007,   // Node
            kPropTextColor              = 0x6F43FCCD,   // UIColor

            kWinTextPropWrap            = 0x6F43FCD1,
            kWinTextPropOverflow        = 0x6F43FCD2,
            kWinTextPropBorder          = 0x6F43FCCE,       
        };

        #region Internal Information
        /// <summary>
        /// <para>Applies to: Text WindowBase instances returned by Instantiate</para> 
        /// <para>The DJB hash of the class name.</para>
        /// </summary>
        internal new const uint ClassId = 0x6F15F51B;

        /// <summary>
        /// Wraps an existing native window handle. All properties below read and write that native
        /// window through UIManager.
        /// </summary>
        protected internal Text(uint winHandle)
            : base(winHandle)
        {
        }

        internal static new Text Create(uint winHandle)
        {
            return new Text(winHandle);
        }
        #endregion // Internal Information

        #region Public Enumerators

        /// <summary>
        /// These values are cast directly to and from the native uint property, so the numbers must
        /// match what the native side expects.
        /// </summary>
        public enum TextWrapModes : uint
        {
            kTWNone = 0,
            kTWOn = 4,
            kTWInherit = 5
        }

        public enum OverflowModes : uint
        {
            kTONone = 0,
            kTOClip = 1,
            kTOEllipsis = 2,
        }
        #endregion // Public Enumerators

        #region Public Properties

        public Sims3.SimIFace.Color TextColor
        {
            get { return UIManager.GetColorProperty(WinHandle, (uint)PropertyID.kPropTextColor); }
            set { UIManager.SetColorProperty(WinHandle, (uint)PropertyID.kPropTextColor, value); }
        }

        public DrawableBase Drawable
        {
            get { return UIManager.GetDrawableProperty(WinHandle, (uint) PropertyID.kPropWindowFillDrawable, 0); }
        }

        public TextWrapModes WordWrap
        {
            get { return (TextWrapModes)UIManager.GetUInt32Property(WinHandle, (uint)PropertyID.kWinTextPropWrap); }
            set { UIManager.SetUInt32Property(WinHandle, (uint)PropertyID.kWinTextPropWrap, (uint)value); }
        }

        public OverflowModes Overflow
        {
            get { return (OverflowModes)UIManager.GetUInt32Property(WinHandle, (uint)PropertyID.kWinTextPropOverflow); }
            set { UIManager.SetUInt32Property(WinHandle, (uint)PropertyID.kWinTextPropOverflow, (uint)value); }
        }

        public Sims3.SimIFace.Rect TextBorder
        {
            get { return UIManager.GetRectProperty(WinHandle, (uint)PropertyID.kWinTextPropBorder); }
            set { UIManager.SetRectProperty(WinHandle, (uint)PropertyID.kWinTextPropBorder, value); }
        }
        #endregion // Public Properties

        #region Methods
        /// <summary>
        /// Auto-sizes the text control to the dimensions of the text.
        /// </summary>
        public void AutoSize(bool vertical = true)
        {
            UIManager.TextAutoSize(this, vertical);
        }
        #endregion // Methods
    }
    public class Button : WindowBase
    {
        /// <summary>
        /// <para>Applies to: Button WindowBase instances returned by Instantiate</para> 
        /// <para>The DJB hash of the class name.</para>
        /// </summary>
        internal new const uint ClassId = 0xEEEFE2C3;

        /// <summary>Button drawable appearance properties.</summary>
        protected enum PropertyID : uint
        {
            kPropButtonDrawable = 0xEEC1B007,       // Node
            kPropButtonStateFlags = 0xEEC1D001, // Flags
            kPropButtonType = 0xEEC1D003, // uint32
            kPropButtonGroupID = 0xEEC1D005, // uint32
        };

        /// <summary>Button events - passed to RegisterEvent.</summary>
        public enum ButtonEvents : uint
        {
            kEventButtonClick = 0x287259F6,     // WindowBase.UIButtonClickEventHandler
        };

        /// <summary>
        /// Button control state flags.
        /// </summary>
        [System.FlagsAttribute()]
        public enum ButtonStateFlags : uint
        {
            kMaskButtonStateFlagsEnabled = 0x00000001,  // Enabled/disabled state
            kMaskButtonStateFlagsDepressed = 0x00000002,  // Button depressed (possibly highlighted) - used for Unselected event on FFFF release
            kMaskButtonStateFlagsSelected = 0x00000004,  // Button depressed (possibly highlighted) - used for Unselected event on FFFF release
            kMaskButtonStateFlagsHighlighted = 0x00000008,  // LMB button down
            kMaskButtonStateFlagsActive = 0x00000010     // button is the Active child (wrt FFFF - scope of Unselected event)
        };

        /// <summary>
        /// Button types.
        /// </summary>
        public enum ButtonTypes : uint
        {
            Standard = 1,
            Toggle = 2,
            Radio = 3
        };

        /// <summary>
        /// This is the drawable that can be applied to ButtonWindows.
        /// </summary>
        public class ButtonDrawable : DrawableBase
        {
            /// <summary>
            /// drawable class ids
            /// </summary>
            internal new const uint ClassId = 0x4F03465E;   // applies to buttondrawables created via CreateDrawable()

            public ButtonDrawable(uint drawableHandle)
                : base(drawableHandle)
            {
            }

            protected enum PropertyID : uint
            {
                kPropButtonDrawableImage = 0x0F3AC75E, // UIImage
            };

            public UIImage ButtonImage
            {
                get { return UIManager.GetImageProperty(DrawableHandle, (uint)PropertyID.kPropButtonDrawableImage, 0); }
                set { UIManager.SetImageProperty(DrawableHandle, (uint)PropertyID.kPropButtonDrawableImage, 0, value); }
            }
        }
        #region Internal Information

        /// <summary>
        /// Removing the handler before adding it keeps exactly one subscription. Revive does the
        /// same, so a revived window does not end up with two sound handlers.
        /// </summary>
        protected internal Button(uint winHandle):base(winHandle)
        {
            this.MouseDown -= new UIEventHandler<UIMouseEventArgs>(MouseDownEventForSound);
            this.MouseDown += new UIEventHandler<UIMouseEventArgs>(MouseDownEventForSound);
        }

        internal static new Button Create(uint winHandle)
        {
            return new Button(winHandle);
        }

        /// <summary>
        /// A revived wrapper gets a new handle, so the event hookup is redone against it.
        /// </summary>
        internal override void Revive(uint winHandle)
        {
            base.Revive(winHandle);
            this.MouseDown -= new UIEventHandler<UIMouseEventArgs>(MouseDownEventForSound);
            this.MouseDown += new UIEventHandler<UIMouseEventArgs>(MouseDownEventForSound);
        }

        private static void MouseDownEventForSound(WindowBase sender, UIMouseEventArgs args)
        {
        }
        #endregion // Internal Information

        #region Events
        /// <summary>
        /// Fires when we get a button-down from within a button window, and the notification is not suppressed by
        /// the button state
        /// </summary>
        public event UIEventHandler<UIButtonClickEventArgs> Click
        {
            // Subscriptions are forwarded to native event registration rather than stored in the
            // object. Removing a handler needs the same delegate that was added.
            add
            {
                UIManager.RegisterEvent<UIButtonClickEventArgs>(this, (uint)ButtonEvents.kEventButtonClick, value);
            }
            remove
            {
                UIManager.DeRegisterEvent<UIButtonClickEventArgs>(this, (uint)ButtonEvents.kEventButtonClick, value);
            }

        }
        #endregion // Events

        #region Public Properties

        /// <summary>
        /// Whether button is highlighted.  Buttons are highlighted on a mouseover.
        /// </summary>
        public bool Highlighted
        {
            get { return UIManager.GetFlagProperty(WinHandle, (uint)PropertyID.kPropButtonStateFlags, (uint)ButtonStateFlags.kMaskButtonStateFlagsHighlighted); }
            set { UIManager.SetFlagProperty(WinHandle, (uint)PropertyID.kPropButtonStateFlags, (uint)ButtonStateFlags.kMaskButtonStateFlagsHighlighted, value); }
        }

        /// <summary>
        /// Whether button is "Depressed" (Highlighted with the Left Mouse Button down).  This flag is currently
        /// not well defined and not used.  A button is highlighted when the cursor is over it, and depressed when
        /// the cursor is over it and the user is clicking.
        /// </summary>
        public bool Depressed
        {
            get { return UIManager.GetFlagProperty(WinHandle, (uint)PropertyID.kPropButtonStateFlags, (uint)ButtonStateFlags.kMaskButtonStateFlagsDepressed); }
            set { UIManager.SetFlagProperty(WinHandle, (uint)PropertyID.kPropButtonStateFlags, (uint)ButtonStateFlags.kMaskButtonStateFlagsDepressed, value); }
        }

        /// <summary>
        /// Whether button is selected.  Only useful for toggle buttons.
        /// </summary>
        public bool Selected
        {
            get { return UIManager.GetFlagProperty(WinHandle, (uint)PropertyID.kPropButtonStateFlags, (uint)ButtonStateFlags.kMaskButtonStateFlagsSelected); }
            set { UIManager.SetFlagProperty(WinHandle, (uint)PropertyID.kPropButtonStateFlags, (uint)ButtonStateFlags.kMaskButtonStateFlagsSelected, value); }
        }

        /// <summary>
        /// Type of button (Standard, Toggle, Radio)
        /// </summary>
        public ButtonTypes ButtonType
        {
            get { return (ButtonTypes)UIManager.GetUInt32Property(WinHandle, (uint)PropertyID.kPropButtonType); }
            set { UIManager.SetUInt32Property(WinHandle, (uint)PropertyID.kPropButtonType, (uint)value); }
        }

        /// <summary>
        /// Setting Enabled updates the base window and also the button's enabled state flag, so the
        /// button's drawn state stays in step.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
                UIManager.SetFlagProperty(WinHandle, (uint)PropertyID.kPropButtonStateFlags, (uint)ButtonStateFlags.kMaskButtonStateFlagsEnabled, value);
            }
        }

        /// <summary>
        /// The ID of this button's button group.  Only buttons with IDs in the same button group with the
        /// same button type (such as toggle, radio) can interact.
        /// </summary>
        public uint ButtonGroupID
        {
            get { return UIManager.GetUInt32Property(WinHandle, (uint)PropertyID.kPropButtonGroupID); }
            set { UIManager.SetUInt32Property(WinHandle, (uint)PropertyID.kPropButtonGroupID, (uint)value); }
        }

        /// <summary>
        /// This is the drawable that the button will use to draw itself.
        /// </summary>
        public DrawableBase Drawable
        {
            get { return UIManager.GetDrawableProperty(WinHandle, (uint)PropertyID.kPropButtonDrawable, 0); }
        }
        #endregion // Public Properties

        #region Methods
        /// <summary>
        /// Auto-sizes the button to the dimensions of the text if the drawable being used is a TextDrawable.
        /// </summary>
        public void AutoSize()
        {
            UIManager.ButtonAutoSize(this);
        }

        /// <summary>
        /// Set the buttons image to a thumbnail
        /// </summary>
        /// <param name="ImageKey">An instancename for the user previewing a sim created outfit</param>
        public bool SetImageThumbnail(ResourceKey ImageKey, ThumbnailSize size)
        {
            bool result = false; // assume failure
            UIImage Image = null;
            // special case for null texture, we need to clear out the drawables
            if (ImageKey != ResourceKey.kInvalidResourceKey)
            {
                // setup our own kind of resource key we can use with the world key
                ResourceKey thumbnailKey = new ResourceKey(ImageKey.InstanceId, 0xDC0FB990, 0);
                ThumbnailKey key = new ThumbnailKey(thumbnailKey, size);
                Image = UIUtils.GetUIImageFromThumbnailKey(key);
            }
            // An ImageDrawable takes the image directly. A StdDrawable takes it only for its
            // normal state, and any other drawable gets nothing.
            ImageDrawable imageDrawable = this.Drawable as ImageDrawable;
            if (imageDrawable != null)
            {
                imageDrawable.Image = Image;
                Invalidate();
                result = (Image != null);
            }
            else
            {
                StdDrawable button = this.Drawable as StdDrawable;
                if (button != null)
                {
                    button[DrawableBase.ControlStates.kNormal] = Image;
                    Invalidate();
                    result = (Image != null);
                }
                else // no image: dispose if we have it but didn't use it
                    if (Image != null)
                {
                    Image.Dispose();
                }
            }
            return result;
        }

        #endregion // Methods
    }

    public class SimpleMessageDialogCustom : SimpleMessageDialog
    {
        private const string kLayoutNameCustom = "SimpleMessageDialogCustom";
        /// <summary>
        /// This static hides the base class's sDialog, so each class tracks its own open dialog.
        /// </summary>
        protected static SimpleMessageDialogCustom sDialog = null;

        #region Constructor

        public SimpleMessageDialogCustom(string titleText, string messageText, string layoutName, Vector2 position, bool windowModal, PauseMode pauseMode)
            : base(titleText, messageText, layoutName, position, windowModal, pauseMode)
        {
        }
        #endregion

        #region Public Static Methods

        public static void ShowDialog(string titleText, string messageText, PauseMode pauseMode)
        {
            // Check wether the modal dialog should be shown at all
            if (ModalDialog.EnableModalDialogs == true)
            {
                // The custom layout goes through the base constructor, so it gets the same title
                // and message sizing and OK button wiring.
                sDialog = new SimpleMessageDialogCustom(titleText, messageText, kLayoutNameCustom, new Vector2(-1.0f, -1.0f), !(pauseMode == PauseMode.NoPause), pauseMode);
                sDialog.OpenSound = "ui_window_drop";
                sDialog.CloseSound = "ui_hardwindow_close";
                sDialog.StartModal();
            }
        }
        #endregion  //Public Static Methods

        #region Overrides

        /// <summary>
        /// Only this class's static is cleared; the base class's sDialog is left untouched.
        /// </summary>
        protected override bool OnEnd(uint controlID)
        {
            sDialog = null;
            return true;
        }
        #endregion
    }
}
