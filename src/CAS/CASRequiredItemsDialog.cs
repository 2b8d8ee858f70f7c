/*
 * Runs a modal Create-a-Sim dialog that won't accept until the sim in the shared CAS model has a
 * first name, a last name (humans only), at least one trait and, for a human young adult or older,
 * a lifetime wish. The constructor first saves the model's current values, then builds the name,
 * trait and lifetime wish panels, sizes the window and starts a timed glow animation. Every edit
 * is written straight into the model from `Responder.Instance.CASModel`. Each edit then recomputes
 * the accept button and the hint glows, and the model's `TraitsUpdated` event refreshes the trait
 * grid and the wish list. `OnEnd` either keeps the edits, filling an empty household name from the
 * last name, or writes the saved values back, and then unsubscribes from the model.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Metadata;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;

namespace Sims3.UI.CAS
{
    /// <summary>
    /// Only one instance is shown at a time, through the static `Show`. The instance reads and
    /// writes the CAS model directly and keeps no copy of it apart from the values saved for
    /// cancel.
    /// </summary>
    public class CASRequiredItemsDialog : ModalDialog
    {
        protected const string kLayoutName = "CASRequiredItemsDialog";
        /// <summary>
        /// IDs of child windows in the layout. `ExternalTraitIcon1`..`ExternalTraitIcon5` and
        /// `Button0`..`Button4` are consecutive, so the code reaches slot n by adding n to the
        /// first ID.
        /// </summary>
        enum ControlIDs : uint
        {
            InvalidCharacterWindow = 0x00000010U,
            AcceptButton = 0x00000020U,
            CancelButton = 0x00000021U,

            FirstNameGlow = 0x00000100U,
            LastNameGlow = 0x00000101U,
            LifetimeWishGlow = 0x00000102U,
            TraitsGlow = 0x00000103U,
            RandomizeNameButton = 0x00000104U,

            TraitEntryIcon = 0x00000020U,
            TraitEntryText = 0x00000022U,
            TraitsWindow = 0x05000000U,
            TraitsInstructionText = 0x05000001U,
            ShowAddTraitsButton = 0x05E53401U,
            ExternalTraitIcon1 = 0x05001001U,
            ExternalTraitIcon2 = 0x05001002U,
            ExternalTraitIcon3 = 0x05001003U,
            ExternalTraitIcon4 = 0x05001004U,
            ExternalTraitIcon5 = 0x05001005U,
            Randomize = 0xAAAAAAAAU,

            NamesWindow = 0x06000000U,
            FirstNameTextEdit = 0x06000001U,
            LastNameTextEdit = 0x06000002U,

            LifetimeWishWindow = 0x07000000U,
            TextWishName = 0x07000002U,
            TextDescription = 0x07000003U,
            TextRequirements = 0x07000004U,
            ScrollWindow = 0x07000005U,
            Button0 = 0x07000010U,
            Button1 = 0x07000011U,
            Button2 = 0x07000012U,
            Button3 = 0x07000013U,
            Button4 = 0x07000014U,
        };

        /// <summary>
        /// Passed with the layout name to the base constructor to pick the window to build.
        /// </summary>
        const int kWinExportID = 1;
        /// <summary>
        /// Number of trait icon slots in the layout. Slots from `mMaxTraits` up to this count are
        /// hidden by `UpdateTraitIconPositions`.
        /// </summary>
        internal const int kDefaultNumTraits = 5;
        /// <summary>
        /// Number of wish buttons in the layout. It also sets how many steps the staggered glow
        /// animation runs.
        /// </summary>
        private const int kMaxViewableWishes = 5;
        /// <summary>
        /// Values saved before any handler can change the model. `OnEnd` writes them back when the
        /// dialog is cancelled.
        /// </summary>
        private uint mOriginalLifetimeWish;
        private string mOriginalFirstName;
        private string mOriginalLastName;
        private string mOriginalHouseholdName;
        private List<ulong> mOriginalTraits;

        /// <summary>
        /// Holds the default until `InitTraits` copies `model.MaxTraits`. The glow task and the
        /// layout code bound their trait loops by it.
        /// </summary>
        private int mMaxTraits = kDefaultNumTraits;
        private WindowBase mNamesWindow;
        private TextEdit mFirstNameTextEdit;
        private TextEdit mLastNameTextEdit;
        private WindowBase mInvalidCharacterWindow;

        private WindowBase mFirstNameGlow;
        private WindowBase mLastNameGlow;
        private WindowBase mLifetimeWishGlow;
        private WindowBase mTraitsGlow;

        private Button mAcceptButton;
        private Button mCancelButton;

        /// <summary>
        /// Set only in `OnEnd`: true after a valid accept, false after a cancel.
        /// </summary>
        private bool mResult;

        /// <summary>
        /// Non-null only while a dialog is running modally. `Show` uses it to refuse to open a
        /// second one.
        /// </summary>
        internal static CASRequiredItemsDialog sDialog;

        #region Public_API
        /// <summary>
        /// Returns false without showing anything when modal dialogs are disabled or a dialog is
        /// already open. Otherwise it blocks in `StartModal` until the dialog ends, then reads
        /// `Result` and clears `sDialog`.
        /// </summary>
        public static bool Show()
        {
            bool result = false;

            if (ModalDialog.EnableModalDialogs && sDialog == null)
            {
                sDialog = new CASRequiredItemsDialog();

                sDialog.mEnableBackgroundDarkening = false;
                
                sDialog.StartModal();
                result = sDialog.Result;
                sDialog = null;
            }

            return result;
        }

        /// <summary>
        /// Applies the same requirements as `UpdateAcceptButtonState`, but to a sim description,
        /// counting only visible traits. Example: a human young adult named "Ann" "Lee" with 2
        /// visible traits and `SimLifetimeWish` 0 gives true. A non-human with only a first name
        /// and 1 trait gives false.
        /// </summary>
        public static bool ShouldShow(ISimDescription simDesc)
        {
            string firstName = simDesc.FirstName;
            string lastName = simDesc.LastName;
            bool hasNameAndTraits = !string.IsNullOrEmpty(firstName) &&
                               (!string.IsNullOrEmpty(lastName) ||
                                !simDesc.IsHuman);

            int numTraitsSelected = simDesc.CountVisibleTraits();

            return (!hasNameAndTraits || 
                    (numTraitsSelected == 0) || 
                    (simDesc.YoungAdultOrAbove &&
                     simDesc.IsHuman &&
                     simDesc.SimLifetimeWish == 0));
        }

        public bool Result
        {
            get
            {
                return mResult;
            }
        }
        #endregion

        /// <summary>
        /// The base constructor builds the window from the layout. When it produces no window, the
        /// constructor returns at once and leaves every control field null.
        /// </summary>
        public CASRequiredItemsDialog()
            : base(kLayoutName, kWinExportID, true)
        {
            // now the window is created, we can cache it off
            if (mModalDialogWindow == null)
            {
                return;
            }

            mModalDialogWindow.CenterInParent();

            mAcceptButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.AcceptButton, true) as Button;
            // Accept ends the dialog with id 1 and cancel with id 0. `OnEnd` branches on those
            // ids.
            mAcceptButton.Click += OnAcceptButtonClick;

            mCancelButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.CancelButton, true) as Button;
            mCancelButton.Click += OnCancelButtonClick;

            mFirstNameGlow = mModalDialogWindow.GetChildByID((uint)ControlIDs.FirstNameGlow, true);
            mLastNameGlow = mModalDialogWindow.GetChildByID((uint)ControlIDs.LastNameGlow, true);
            mLifetimeWishGlow = mModalDialogWindow.GetChildByID((uint)ControlIDs.LifetimeWishGlow, true);
            mTraitsGlow = mModalDialogWindow.GetChildByID((uint)ControlIDs.TraitsGlow, true);

            Button randomize = mModalDialogWindow.GetChildByID((uint)ControlIDs.RandomizeNameButton, true) as Button;
            randomize.Click += OnRandomizeNameClick;

            // Store the initial values in case we cancel
            ICASModel model = Responder.Instance.CASModel;

            // The trait list is saved as GUIDs so that `RequestSetTraits` can take it back
            // unchanged on cancel.
            mOriginalLifetimeWish = model.LifetimeWish;

            mOriginalFirstName = model.FirstName;
            mOriginalLastName = model.LastName;
            mOriginalHouseholdName = model.HouseholdName;

            var traits = model.GetCurrentTraits();
            mOriginalTraits = new List<ulong>();

            foreach (ITraitEntryInfo trait in traits)
            {
                mOriginalTraits.Add(trait.TraitGuid);
            }

            // `InitName` must run first, because `UpdateGlowStates` compares focus with its text
            // edits. `InitTraits` sets `mTraitsWindow` and `mMaxTraits`, which the sizing step
            // below and the glow task read. `InitLifetimeWish` decides whether the wish panel is
            // visible, which the sizing step checks.
            InitName();
            InitTraits();
            InitLifetimeWish();

            ///////////////////////
            // Adjust overall window size to match content
            Window lifetimeWishWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.LifetimeWishWindow, true) as Window;

            // The dialog's height becomes that of the wish panel when it is shown, otherwise that
            // of the traits panel. Width and position stay as laid out.
            if (lifetimeWishWindow.Visible)
            {
                Rect originalArea = mModalDialogWindow.Area;
                Rect lifetimeWishArea = lifetimeWishWindow.Area;

                originalArea.Height = lifetimeWishArea.Height;

                mModalDialogWindow.Area = originalArea;
            }
            else
            {
                Rect originalArea = mModalDialogWindow.Area;
                originalArea.Height = mTraitsWindow.Area.Height;

                mModalDialogWindow.Area = originalArea;
            }

            // After the layout is final, the accept button and glows are set from the model so a
            // partly complete sim starts with the right hints.
            InitStaggeredGlowEffect();
            UpdateAcceptButtonState();
            UpdateGlowStates();
        }

        void OnAcceptButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            EndDialog(1);

            args.Handled = true;
        }

        void OnCancelButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            EndDialog(0);

            args.Handled = true;
        }

        /// <summary>
        /// Removes both model subscriptions. The wish handler is subscribed only when the wish
        /// panel was set up.
        /// </summary>
        void Cleanup()
        {
            Responder.Instance.CASModel.TraitsUpdated -= OnLifetimeWishTraitsChanged;
            Responder.Instance.CASModel.TraitsUpdated -= OnTraitsChanged;
        }

        /// <summary>
        /// Cleanup runs only when this returns true. On accept, the return value is the accept
        /// button's enabled state, so an accept while the requirements are unmet returns false and
        /// the model handlers stay attached.
        /// </summary>
        protected override bool OnEnd(uint endId)
        {
            bool result = false;

            if (endId == 1)
            {
                // The requirements are checked again here through the button's current enabled
                // state instead of assuming it.
                mResult = mAcceptButton.Enabled;

                // Without a household name, the household takes the last name.
                if (mResult == true)
                {
                    // Uses the household name saved at open. If it was empty, the household takes
                    // the sim's current last name, e.g. "Lee".
                    if (string.IsNullOrEmpty(mOriginalHouseholdName))
                    {
                        ICASModel model = Responder.Instance.CASModel;
                        model.HouseholdName = model.LastName;
                    }
                }
                result = mResult;
            }
            else // Cancel, also covers ESC
            {
                // Every end id other than 1, including 0 from cancel, restores the wish, the three
                // names and the traits saved in the constructor.
                ICASModel model = Responder.Instance.CASModel;

                // Set lifetime wish
                model.LifetimeWish = mOriginalLifetimeWish;

                model.FirstName = mOriginalFirstName;
                model.LastName = mOriginalLastName;
                model.HouseholdName = mOriginalHouseholdName;

                model.RequestSetTraits(mOriginalTraits, false);

                mResult = false;
                result = true; // They canceled.
            }

            if (result == true)
            {
                Cleanup();
            }

            return result;
        }

        #region Initial_dialog_state
        /// <summary>
        /// Used to stagger the appearance of the lifetime wish and trait checkmarks on dialog start
        /// </summary>
        void InitStaggeredGlowEffect()
        {
            // Runs as a one-shot simulator task. For i from 0 to 4 it waits until i times 0.3
            // seconds have passed (0, 0.3, 0.6, 0.9 and 1.2 s), yielding with `Sleep(0)`, then
            // enables glow child 0x110+i under both the wish glow and the trait glow.
            Function fcn = new Function
            (
                delegate
                {
                    StopWatch stopWatch = StopWatch.Create(StopWatch.TickStyles.Seconds);

                    stopWatch.Start();
                        
                    for (int i = 0; i < kMaxViewableWishes; ++i)
                    {
                        while (stopWatch.GetElapsedTimeFloat() < i * 0.3f)
                        {
                            Simulator.Sleep(0);
                        }

                        // Stops the animation early once the dialog window field is null. Breaking
                        // out of the loop still reaches the stopwatch disposal.
                        if (mModalDialogWindow == null)
                        {
                            break;
                        }

                        WindowBase lifetimeWish = mLifetimeWishGlow.GetChildByID((uint)(0x110 + i), false);
                        if (lifetimeWish != null)
                        {
                            lifetimeWish.Enabled = true;
                        }

                        WindowBase trait = mTraitsGlow.GetChildByID((uint)(0x110 + i), false);
                        // Trait checkmarks are limited to the slots in use. For example, with
                        // `mMaxTraits` 3 only children 0x110 to 0x112 are enabled.
                        if (trait != null && i < mMaxTraits)
                        {
                            trait.Enabled = true;
                        }
                    }

                    stopWatch.Dispose();
                }
            );

            Simulator.AddObject(new OneShotFunctionTask(fcn));
        }

        /// <summary>
        /// A name glow is hidden while its text edit holds keyboard focus or while the model name
        /// is non-empty. The wish glow shows for ages at or above young adult with no wish chosen.
        /// The trait glow shows when no traits are selected.
        /// </summary>
        void UpdateGlowStates()
        {
            ICASModel model = Responder.Instance.CASModel;

            WindowBase focusedControl = UIManager.GetFocus(InputContext.kICKeyboard);

            mFirstNameGlow.Visible = (focusedControl != mFirstNameTextEdit) && String.IsNullOrEmpty(model.FirstName);
            mLastNameGlow.Visible = (focusedControl != mLastNameTextEdit) && String.IsNullOrEmpty(model.LastName);
            mLifetimeWishGlow.Visible = (model.Age >= CASAgeGenderFlags.YoungAdult) && (model.LifetimeWish == 0);
            mTraitsGlow.Visible = model.GetCurrentTraits().Count == 0;
        }

        /// <summary>
        /// Enabled only with a first name, a last name unless the sim is not human, at least one
        /// trait, and then any one of these: the age is not young adult, adult or elder, a wish is
        /// set, or the species is not human. Example: a human adult with names and 3 traits but
        /// wish 0 is disabled; the same sim as a teen is enabled.
        /// </summary>
        void UpdateAcceptButtonState()
        {
            ICASModel model = Responder.Instance.CASModel;

            string firstName = model.FirstName;
            string lastName = model.LastName;

            bool hasNameAndTraits = !string.IsNullOrEmpty(firstName) &&
                      (!string.IsNullOrEmpty(lastName) ||
                      (model.Species != CASAgeGenderFlags.Human));
            
            int numTraitsSelected = model.GetCurrentTraits().Count;
            bool hasNameAndTraitsSelected = hasNameAndTraits && (numTraitsSelected > 0);

            bool lifetimeWishAvailable = (model.Age & (CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult | CASAgeGenderFlags.Elder)) != 0;
            mAcceptButton.Enabled = hasNameAndTraitsSelected &&
                                    (!lifetimeWishAvailable
                                    || (model.LifetimeWish != 0)
                                    || (model.Species != CASAgeGenderFlags.Human));
        }
        #endregion

        #region Name_picker_UI
        /// <summary>
        /// Both text edits share one set of handlers. The change and accept handlers tell the
        /// fields apart by ID, and the tab handler by reference.
        /// </summary>
        void InitName()
        {
            mNamesWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.NamesWindow, true);
            mFirstNameTextEdit = mModalDialogWindow.GetChildByID((uint)ControlIDs.FirstNameTextEdit, true) as TextEdit;
            mLastNameTextEdit = mModalDialogWindow.GetChildByID((uint)ControlIDs.LastNameTextEdit, true) as TextEdit;
            mInvalidCharacterWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.InvalidCharacterWindow, true);
            // Both fields are capped at the length that `CASBasics` reports.
            uint maxLength = (uint)CASBasics.GetMaxNameLength();
            mFirstNameTextEdit.MaxTextLength = maxLength;
            mLastNameTextEdit.MaxTextLength = maxLength;

            ICASModel model = Responder.Instance.CASModel;

            SetupTextEdit(mFirstNameTextEdit, model.FirstName);
            mFirstNameTextEdit.FocusAcquired += OnNameTextEditFocusChanged;
            mFirstNameTextEdit.FocusLost += OnNameTextEditFocusChanged;
            mFirstNameTextEdit.TextAccept += OnNameTextEditAccept;
            mFirstNameTextEdit.TextChange += new UIEventHandler<UITextChangeEventArgs>(OnNameTextEditChange);
            mFirstNameTextEdit.TextEditTab += new UIEventHandler<UIEventArgs>(OnNameTextEditTab);
            mFirstNameTextEdit.TextValidate += new UIEventHandler<UITextValidateEventArgs>(OnNameTextEditValidate);

            SetupTextEdit(mLastNameTextEdit, model.LastName);
            mLastNameTextEdit.FocusAcquired += OnNameTextEditFocusChanged;
            mLastNameTextEdit.FocusLost += OnNameTextEditFocusChanged;
            mLastNameTextEdit.TextAccept += OnNameTextEditAccept;
            mLastNameTextEdit.TextChange += new UIEventHandler<UITextChangeEventArgs>(OnNameTextEditChange);
            mLastNameTextEdit.TextEditTab += new UIEventHandler<UIEventArgs>(OnNameTextEditTab);
            mLastNameTextEdit.TextValidate += new UIEventHandler<UITextValidateEventArgs>(OnNameTextEditValidate);
        }

        /// <summary>
        /// A non-empty start value activates the field at once and then sets its caption. The
        /// caption must come second because activation clears it. An empty value leaves the field
        /// inactive until the first mouse press. If the field is already enabled, activation does
        /// nothing and only the caption is set.
        /// </summary>
        void SetupTextEdit(TextEdit textEdit, string startingValue)
        {
            // Because `InitName` activates the first name and then the last name, a sim with both
            // names opens with keyboard focus in the last name field.
            if (startingValue != string.Empty && startingValue != null)
            {
                OnTextEditFirstMouseDown(textEdit, null);
                textEdit.Caption = startingValue;
            }
            else
            {
                textEdit.MouseDown += OnTextEditFirstMouseDown;
            }
        }

        /// <summary>
        /// Acts only on a disabled text edit. It enables the field, clears its caption, sets its
        /// text style, gives it keyboard focus and unsubscribes itself, so it runs at most once per
        /// field.
        /// </summary>
        private void OnTextEditFirstMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            TextEdit textEdit = sender as TextEdit;

            if ((textEdit != null) && !textEdit.Enabled)
            {
                textEdit.Enabled = true;
                textEdit.Caption = string.Empty;
                textEdit.TextStyle = 0x062EAE02;
                UIManager.SetFocus(InputContext.kICKeyboard, textEdit);
                textEdit.MouseDown -= OnTextEditFirstMouseDown;
            }
        }
        void OnNameTextEditFocusChanged(WindowBase sender, UIFocusChangeEventArgs args)
        {
            // Glows are recomputed only for focus events whose input context value is 0.
            if ((uint)args.InputContext == 0)
            {
                UpdateGlowStates();
            }
        }

        /// <summary>
        /// Copies every change straight into the model without trimming. While no wish is chosen,
        /// the prompt is rebuilt from the localized full name so it follows the typed name.
        /// </summary>
        void OnNameTextEditChange(WindowBase sender, UITextChangeEventArgs eventArgs)
        {
            ICASModel model = Responder.Instance.CASModel;

            if (sender.ID == (uint)ControlIDs.FirstNameTextEdit)
            {
                model.FirstName = sender.Caption;
            }
            else
            {
                model.LastName = sender.Caption;
            }

            UpdateAcceptButtonState();
            UpdateGlowStates();

            if (model.LifetimeWish == 0)
            {
                UpdateLifetimeWishPromptText(Responder.Instance.LocalizationModel.LocalizeString("Ui/Global:FullName", new object[2] { model.FirstName, model.LastName } ));
            }
        }

        void OnNameTextEditAccept(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
        {
            // Trims leading and trailing spaces when the edit is accepted, e.g. "  Ann " becomes
            // "Ann", and writes the trimmed text both back into the field and into the model.
            sender.Caption = sender.Caption.Trim();
            
            ICASModel model = Responder.Instance.CASModel;

            if (sender.ID == (uint)ControlIDs.FirstNameTextEdit)
            {
                model.FirstName = sender.Caption;
            }
            else
            {
                model.LastName = sender.Caption;
            }

            UpdateAcceptButtonState();
            UpdateGlowStates();

            if (model.LifetimeWish == 0)
            {
                UpdateLifetimeWishPromptText(Responder.Instance.LocalizationModel.LocalizeString("Ui/Global:FullName", new object[2] { model.FirstName, model.LastName } ));
            }
        }

        /// <summary>
        /// Tab toggles focus between the two fields. It activates the target first if it is still
        /// disabled and puts the cursor after its last character.
        /// </summary>
        void OnNameTextEditTab(WindowBase sender, UIEventArgs args)
        {
            if (sender == mFirstNameTextEdit)
            {
                if (!mLastNameTextEdit.Enabled)
                {
                    OnTextEditFirstMouseDown(mLastNameTextEdit, null);
                }
                UIManager.SetFocus(InputContext.kICKeyboard, mLastNameTextEdit);
                mLastNameTextEdit.CursorIndex = (uint)mLastNameTextEdit.Caption.Length;
                return;
            }
            else if (sender == mLastNameTextEdit)
            {
                if (!mFirstNameTextEdit.Enabled)
                {
                    OnTextEditFirstMouseDown(mFirstNameTextEdit, null);
                }
                UIManager.SetFocus(InputContext.kICKeyboard, mFirstNameTextEdit);
                mFirstNameTextEdit.CursorIndex = (uint)mFirstNameTextEdit.Caption.Length;
                return;
            }
        }

        void OnNameTextEditValidate(WindowBase sender, UITextValidateEventArgs args)
        {
            // Each proposed change is accepted only if `CASController.IsNameValid` approves it.
            // The invalid-character warning stays visible for as long as the last change was
            // rejected.
            args.TextValidated = CASController.IsNameValid(args.TextChange);
            mInvalidCharacterWindow.Visible = !(args.TextValidated);
            args.Handled = true;
        }

        void OnRandomizeNameClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Activation clears captions, so both fields are activated before the new names are
            // written. `SetupTextEdit` below then finds them enabled and only sets their captions.
            if (!mFirstNameTextEdit.Enabled)
            {
                OnTextEditFirstMouseDown(mFirstNameTextEdit, null);
                OnTextEditFirstMouseDown(mLastNameTextEdit, null);
            }

            ICASModel model = Responder.Instance.CASModel;

            model.RandomizeName();

            // The controller is told about the new names together with the age, gender and zodiac
            // text.
            CASController.Singleton.OnSimFirstNameChanged(model.FirstName, model.LastName, model.Age, model.Gender, model.Zodiac.ToString());
            
            SetupTextEdit(mFirstNameTextEdit, model.FirstName);
            SetupTextEdit(mLastNameTextEdit, model.LastName);
        }
        #endregion

        #region Traits_Picker_UI
        WindowBase mTraitsWindow;
        Button mShowAddTraitsButton;
        Text mTraitsInstructionText;

        internal static readonly Color kTraitAvailableTextColor = new Color(0x19, 0x60, 0x75);
        internal static readonly Color kTraitUnavailableTextColor = new Color(0x96, 0x96, 0x96);

        // CAS Trait Picker Tooltip.
        internal static readonly Color kShadeColor1 = new Color(0xE9, 0xFA, 0xFF);
        internal static readonly Color kShadeColor2 = new Color(0xE0, 0xF2, 0xFF);

        /// <summary>
        /// Subscribes the grid refresh to `TraitsUpdated`, copies `MaxTraits`, and wires trait
        /// slots 0 to `mMaxTraits`-1 so a click opens the trait picker, just as the add-traits
        /// button does.
        /// </summary>
        void InitTraits()
        {
            mTraitsWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.TraitsWindow, true);
            mShowAddTraitsButton = mTraitsWindow.GetChildByID((uint)ControlIDs.ShowAddTraitsButton, true) as Button;
            mShowAddTraitsButton.Click += OnShowTraitsButtonClick;

            mTraitsInstructionText = mTraitsWindow.GetChildByID((uint)ControlIDs.TraitsInstructionText, true) as Text;

            Button randomize = mTraitsWindow.GetChildByID((uint)ControlIDs.Randomize, true) as Button;
            randomize.Click += OnTraitsRandomizeClick;

            ICASModel model = Responder.Instance.CASModel;
            model.TraitsUpdated += OnTraitsChanged;

            mMaxTraits = model.MaxTraits;

            for (int i = 0; i < mMaxTraits; i++)
            {
                Button button = mTraitsWindow.GetChildByID((uint)(ControlIDs.ExternalTraitIcon1 + (uint)i), true) as Button;
                if (button != null)
                {
                    button.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Traits:AddTraits");
                    button.Click += OnShowTraitsButtonClick;
                }
            }

            UpdateTraitIconPositions();
            UpdateExternalGrid();
        }

        /// <summary>
        /// Slot n is the button with ID `ExternalTraitIcon1`+n, and layer 1 of its drawable is the
        /// trait icon. A null trait clears the icon, the tag and the tooltip callback. The tag is
        /// what `CreateExternalTraitsTooltip` reads later.
        /// </summary>
        void UpdateExternalTraitIcon(int index, ITraitEntryInfo trait)
        {
            Button iconHost = mTraitsWindow.GetChildByID((uint)(ControlIDs.ExternalTraitIcon1 + (uint)index), true) as Button;
            if (iconHost != null)
            {
                MultiDrawable drawable = iconHost.Drawable as MultiDrawable;

                IconDrawable traitIcon = drawable[1] as IconDrawable;
                if (traitIcon != null)
                {
                    traitIcon.Image = (trait == null) ? null : CASCharacter.GetTraitIcon(trait);
                    iconHost.Invalidate();
                }

                iconHost.Tag = trait;

                if (trait == null)
                {
                    iconHost.CreateTooltipCallbackFunction = null;
                }
                else
                {
                    iconHost.CreateTooltipCallbackFunction = CreateExternalTraitsTooltip;
                }
            }
        }

        void UpdateExternalGrid()
        {
            List<ITraitEntryInfo> selectedTraits = Responder.Instance.CASModel.GetCurrentTraits();

            // Traits are sorted with `CASCharacter.CompareTraits` so slot order does not depend on
            // the order the model returns. Trailing slots up to `mMaxTraits` are cleared.
            selectedTraits.Sort(CASCharacter.CompareTraits);

            int index = 0;
            foreach (ITraitEntryInfo trait in selectedTraits)
            {
                UpdateExternalTraitIcon(index++, trait);
            }

            for (; index < mMaxTraits; index++)
            {
                UpdateExternalTraitIcon(index, null);
            }

            // Instruction text and alignment
            mTraitsInstructionText.Caption = Responder.Instance.LocalizationModel.LocalizeString((selectedTraits.Count == 0) ? "Ui/Caption/CAS/Traits:AddTraits" : "Ui/Caption/CAS/Traits:ChangeTraits");
        }

        /// <summary>
        /// Centres `mMaxTraits` icons on the centre of the middle default slot (slot 2,
        /// `ExternalTraitIcon3`). The gap comes from the distance between slots 2 and 1. Example:
        /// width 40, slot 2 at x=100, slot 1 at x=50 gives gap 10 and centre 120. With 3 traits, x
        /// = 120-60-10 = 50, so the icons sit at 50, 100 and 150, spanning 50..190 around 120.
        /// </summary>
        void UpdateTraitIconPositions()
        {
            WindowBase traitIcon = mTraitsWindow.GetChildByID((uint)(ControlIDs.ExternalTraitIcon1 + kDefaultNumTraits / 2), true);
            float traitIconWidth = traitIcon.Area.Width;
            float gridCenter = traitIcon.Position.x + traitIconWidth * .5f;
            WindowBase secondTraitIcon = mTraitsWindow.GetChildByID((uint)ControlIDs.ExternalTraitIcon2, true);
            float gap = traitIcon.Position.x - secondTraitIcon.Position.x - traitIconWidth;
            float y = traitIcon.Position.y;
            float x = gridCenter - mMaxTraits * .5f * traitIconWidth - (mMaxTraits * .5f - .5f) * gap;

            int index = 0;
            for (; index < mMaxTraits; index++)
            {
                WindowBase window = mTraitsWindow.GetChildByID((uint)(ControlIDs.ExternalTraitIcon1 + (uint)index), true);
                window.Position = new Vector2(x + index * (traitIconWidth + gap), y);

                // Make the glows visible.
                window = mTraitsGlow.GetChildByID((uint)(0x110 + index), false);
                // Checkmarks for the slots in use are made visible here. The staggered task
                // enables them later.
                window.Visible = true;
            }

            // Slots from `mMaxTraits` up to the layout's default count are hidden together with
            // their checkmarks.
            for (; index < kDefaultNumTraits; index++)
            {
                // Hack disable the other traits.
                WindowBase window = mTraitsWindow.GetChildByID((uint)(ControlIDs.ExternalTraitIcon1 + (uint)index), true);
                window.Visible = false;

                // Disable the glow checkmarks as well.
                window = mTraitsGlow.GetChildByID((uint)(0x110 + index), false);
                window.Visible = false;
            }

            // Moves the checkmark container to the x of the first icon.
            mTraitsGlow.Position = new Vector2(x, mTraitsGlow.Position.y);
        }

        void UpdateTraitsUIFromModel()
        {
            UpdateExternalGrid();
        }

        /// <summary>
        /// Places the tooltip at the slot's top-right corner, converted to screen space through the
        /// slot's parent. An empty slot has no trait tag and returns null.
        /// </summary>
        private Tooltip CreateExternalTraitsTooltip(Vector2 mousePos, WindowBase parent, ref Vector2 tooltipPosition)
        {
            tooltipPosition = new Vector2(parent.Area.BottomRight.x, parent.Area.TopLeft.y);
            tooltipPosition = parent.Parent.WindowToScreen(tooltipPosition);

            // True when the model sim is female. It is passed to the tooltip as-is.
            bool gender = (Responder.Instance.CASModel.Gender == CASAgeGenderFlags.Female);

            if (parent.Tag is ITraitEntryInfo)
            {
                ITraitEntryInfo trait = (ITraitEntryInfo)parent.Tag;
                return new CASTraitsTooltip(trait, Responder.Instance.CASModel.GetCurrentTraits(), gender);
            }

            return null;
        }

        void OnTraitsRandomizeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Refreshing the grid and the accept state is left to `OnTraitsChanged`, the
            // `TraitsUpdated` handler.
            Responder.Instance.CASModel.RandomizeTraits();
        }

        /// <summary>
        /// This `TraitsUpdated` handler refreshes the grid, the accept button and the glows. The
        /// wish panel has its own handler for the same event.
        /// </summary>
        void OnTraitsChanged()
        {
            UpdateExternalGrid();
            UpdateAcceptButtonState();
            UpdateGlowStates();
        }

        private void OnShowTraitsButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // bring trait selection dialog
            Simulator.AddObject(new OneShotFunctionTask(ShowTraitsDialogTask));
        }

        /// <summary>
        /// Disables accept and cancel while the picker is open. At the end it puts back the accept
        /// state saved before the picker and re-enables cancel.
        /// </summary>
        private void ShowTraitsDialogTask()
        {
            bool acceptButton = mAcceptButton.Enabled;
            mAcceptButton.Enabled = false;
            mCancelButton.Enabled = false;
            
            ICASModel model = Responder.Instance.CASModel;
            CASAgeGenderFlags currentAge = model.Age;

            Dictionary<ulong, ITraitEntryInfo> currentDict = new Dictionary<ulong, ITraitEntryInfo>();
            foreach (ITraitEntryInfo traitInfo in model.GetCurrentTraits())
            {
                // The current traits are keyed by GUID. `Dictionary.Add` throws if two current
                // traits share a GUID.
                currentDict.Add(traitInfo.TraitGuid, traitInfo);
            }

            // Only traits valid for the sim's combined age and species flags are offered in the
            // picker.
            CASAGSAvailabilityFlags currentAgs = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(currentAge | model.Species);
            List<ITraitEntryInfo> uiTraits = new List<ITraitEntryInfo>();
            foreach (ITraitEntryInfo traitInfo in model.GetDictionaryTraits())
            {
                if (traitInfo.TraitValidForAgeSpecies(currentAgs))
                {
                    uiTraits.Add(traitInfo);
                }
            }

            List<ulong> result = null;
            CASController.DarkenBackgroundPanels(true);
            result = TraitsPickerDialog.Show(model.CurrentSimDescription, model.MaxTraits, currentDict, uiTraits, null, true, true, true, true);
            CASController.DarkenBackgroundPanels(false);

            if (result != null)
            {
                Responder.Instance.CASModel.RequestSetTraits(result, false);
            }
            else
            {
                // They're not setting any traits.
                Responder.Instance.CASModel.RequestSetTraits(new List<ulong>(), false);
            }

            mAcceptButton.Enabled = acceptButton;
            mCancelButton.Enabled = true;
        }
        #endregion

        #region Lifetime_Wish_Picker
        /// <summary>
        /// One entry per wish button, filled from `Button0`..`Button4` when the wish panel is set
        /// up.
        /// </summary>
        private Button[] mWishButtons = new Button[kMaxViewableWishes];
        Text mWishName;
        Text mRequirementsText;
        Text mDescriptionText;
        ScrollWindow mScrollWindow;
        /// <summary>
        /// The layout areas of the wish name and description, saved once. `SelectWish` restores
        /// them before auto-sizing so each resize starts from the layout size.
        /// </summary>
        Rect mScrollContentsAreaName;
        Rect mScrollContentsAreaDescription;

        /// <summary>
        /// Unless the lifetime wish cheat is on, the panel is hidden and setup stops for sims
        /// younger than young adult, non-humans and sims being edited that already exist. In that
        /// case the wish text fields stay null and the wish handler is never subscribed.
        /// </summary>
        void InitLifetimeWish()
        {
            ICASModel model = Responder.Instance.CASModel;
            Window lifetimeWishWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.LifetimeWishWindow, true) as Window;

            bool isAccountSim = model.EditingExistingSim();

            bool lifetimeWishAvailable = ((model.Age & (CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult | CASAgeGenderFlags.Elder)) != 0);

            if (!CASController.Singleton.ShowLifetimeWishesCheat)
            {
                if (!lifetimeWishAvailable || isAccountSim || (model.Species != CASAgeGenderFlags.Human))
                {
                    lifetimeWishWindow.Visible = false;
                    return;
                }
            }

            lifetimeWishWindow.Visible = true;

            mWishName = mModalDialogWindow.GetChildByID((uint)ControlIDs.TextWishName, true) as Text;
            mRequirementsText = mModalDialogWindow.GetChildByID((uint)ControlIDs.TextRequirements, true) as Text;
            mDescriptionText = mModalDialogWindow.GetChildByID((uint)ControlIDs.TextDescription, true) as Text;
            mScrollWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.ScrollWindow, true) as ScrollWindow;
            // Sets the vertical scroll bar's arrow step to 10.
            mScrollWindow.VerticalScrollBar.ArrowDelta = 10;
            mScrollContentsAreaName = mWishName.Area;
            mScrollContentsAreaDescription = mDescriptionText.Area;

            for (uint i = 0; i < kMaxViewableWishes; ++i)
            {
                mWishButtons[i] = mModalDialogWindow.GetChildByID((uint)(ControlIDs.Button0 + i), true) as Button;
                mWishButtons[i].Click += OnWishButtonClick;
            }

            // Shows the current wish or the prompt before the buttons are filled in.
            SelectWish(null);

            UpdateAvailableDreams();

            model.TraitsUpdated += OnLifetimeWishTraitsChanged;
        }

        /// <summary>
        /// Fills the buttons in the order the model lists its wishes: wish n goes to `Button0`+n.
        /// Layer 1 of each button's drawable gets the primary icon. Layer 2 gets the secondary
        /// icon, or is cleared when the key is invalid.
        /// </summary>
        void UpdateAvailableDreams()
        {
            // Refresh wish icons.
            ICASModel model = Responder.Instance.CASModel;
            List<IInitialMajorWish> wishes = model.GetLifetimeWishes();

            ISimDescription dummySim = model.CurrentSimDescription;
            bool hasTraitsSelected = model.GetCurrentTraits().Count > 0;

            uint index = 0;
            uint lifetimeWish = model.LifetimeWish;

            foreach (IInitialMajorWish wish in wishes)
            {
                Button wishButton = mModalDialogWindow.GetChildByID((uint)(ControlIDs.Button0 + index), true) as Button;
                if (wishButton != null)
                {
                    MultiDrawable drawable = wishButton.Drawable as MultiDrawable;

                    IconDrawable primaryIcon = drawable[1] as IconDrawable;
                    if (primaryIcon != null)
                    {
                        primaryIcon.Image = UIManager.LoadUIImage(wish.PrimaryIconKey);
                    }

                    ImageDrawable secondaryIcon = drawable[2] as ImageDrawable;
                    ResourceKey key = wish.SecondaryIconKey;
                    if (secondaryIcon != null)
                    {
                        if (key != ResourceKey.kInvalidResourceKey)
                        {
                            secondaryIcon.Image = UIManager.LoadUIImage(key);
                        }
                        else
                        {
                            secondaryIcon.Image = null;
                        }
                    }

                    // Without any trait, every filled button is disabled and untagged, so
                    // `OnWishButtonClick` ignores it. With traits, the button whose wish id equals
                    // the model's wish is shown as selected.
                    if (hasTraitsSelected)
                    {
                        wishButton.Enabled = true;
                        wishButton.Tag = wish;
                        wishButton.TooltipText = wish.GetMajorWishName(dummySim);
                        wishButton.Selected = (wish.PrimitiveId == lifetimeWish);
                    }
                    else
                    {
                        wishButton.Enabled = false;
                        wishButton.Tag = null;
                        wishButton.TooltipText = "";
                        wishButton.Selected = false;
                    }
                }

                ++index;
            }
        }

        /// <summary>
        /// With no traits, all three captions are blanked. A given wish is shown directly. With
        /// null, the model's current wish is shown, or the naming prompt if there is none.
        /// </summary>
        void SelectWish(IInitialMajorWish wish)
        {
            ICASModel model = Responder.Instance.CASModel;
            ISimDescription dummySim = model.CurrentSimDescription;

            if (model.GetCurrentTraits().Count <= 0)
            {
                // no traits selected, so we can't have a wish yet
                mWishName.Caption = "";
                mRequirementsText.Caption = "";
                mDescriptionText.Caption = "";
            }
            else if (wish != null)
            {
                // LifetimeWish selected
                mWishName.Caption = wish.GetMajorWishName(dummySim);
                mRequirementsText.Caption = CASCharacter.GetLifetimeWishBullets(wish, dummySim);
                mDescriptionText.Caption = wish.GetMajorWishDescription(dummySim);
            }
            else
            {
                // display existing wish or a prompt
                IInitialMajorWish currentWish = null;

                if (model.LifetimeWish != 0)
                {
                    currentWish = model.GetLifetimeWish(model.LifetimeWish);
                }

                if (currentWish == null)
                {
                    UpdateLifetimeWishPromptText(dummySim.FullName);
                }
                else
                {
                    mDescriptionText.Caption = currentWish.GetMajorWishDescription(dummySim);
                    mRequirementsText.Caption = CASCharacter.GetLifetimeWishBullets(currentWish, dummySim);
                    mWishName.Caption = currentWish.GetMajorWishName(dummySim);
                }
            }

            // Scrolls back to the top, restores the saved areas and auto-sizes the three texts.
            // The requirements go 10 below the name, and the description 10 below the
            // requirements, or below the name when there are no requirements. Example: a name
            // bottom of 30 puts requirements at 40, and a requirements bottom of 90 puts the
            // description at 100.
            mScrollWindow.VerticalScrollBar.Value = mScrollWindow.VerticalScrollBar.MinValue;
            mWishName.Area = mScrollContentsAreaName;
            mDescriptionText.Area = mScrollContentsAreaDescription;

            mWishName.AutoSize(true);
            mRequirementsText.AutoSize(true);
            mDescriptionText.AutoSize(true);

            mRequirementsText.Position = new Vector2(mRequirementsText.Position.x, mWishName.Area.BottomRight.y + 10);

            WindowBase lastFixedText = (String.IsNullOrEmpty(mRequirementsText.Caption)) ? mWishName : mRequirementsText;
            mDescriptionText.Position = new Vector2(mDescriptionText.Position.x, lastFixedText.Area.BottomRight.y + 10);

            mScrollWindow.SetupScrollbars(Window.ScrollbarSettings.Never, Window.ScrollbarSettings.AsNeeded);
        }

        /// <summary>
        /// The name handlers call this even when the wish panel was never set up. The null check on
        /// `mDescriptionText` makes it do nothing in that case.
        /// </summary>
        void UpdateLifetimeWishPromptText( string name )
        {
           ICASModel model = Responder.Instance.CASModel;
           ISimDescription dummySim = model.CurrentSimDescription;

           // If the sim has no name, show this tooltip to encourage them to input their name.
           if (name == " ")
           {
              name = Responder.Instance.LocalizationModel.LocalizeString("UI/Feedback/CAS:NoName");
           }

            if (mDescriptionText != null)
            {
                // The prompt text is chosen by whether the sim is female, with the name filled in.
                mDescriptionText.Caption = Responder.Instance.LocalizationModel.LocalizeString(dummySim.Gender == CASAgeGenderFlags.Female, "Ui/Caption/CAS:WishPrompt", new object[] { name });
                mWishName.Caption = "";
                mRequirementsText.Caption = "";
            }
        }

        /// <summary>
        /// For sims young adult or older, any trait change resets the lifetime wish to 0. It then
        /// shows the prompt and refreshes the glows, the accept button and the wish buttons, which
        /// are re-enabled or disabled by the new trait count.
        /// </summary>
        void OnLifetimeWishTraitsChanged()
        {
            ICASModel model = Responder.Instance.CASModel;

            bool lifetimeWishAvailable = ((model.Age & (CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult | CASAgeGenderFlags.Elder)) != 0);

            if (lifetimeWishAvailable)
            {
                model.LifetimeWish = 0;

                SelectWish(null);

                UpdateGlowStates();
                UpdateAcceptButtonState();

                UpdateAvailableDreams();
            }
        }

        void OnWishButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button button = sender as Button;
            if (button != null && button.Tag != null)
            {
                IInitialMajorWish wish = button.Tag as IInitialMajorWish;
                // Clicking the wish that is already set does nothing. Otherwise the wish's text is
                // shown, then the model is updated and the accept button and glows are refreshed.
                if (Responder.Instance.CASModel.LifetimeWish != wish.PrimitiveId)
                {
                    SelectWish(wish);
                    Responder.Instance.CASModel.LifetimeWish = wish.PrimitiveId;

                    UpdateAcceptButtonState();
                    UpdateGlowStates();
                }
            }
        }

        /// <summary>
        /// Picks one of the five buttons with a new `Random`, marks it selected, shows its wish and
        /// stores the wish's id in the model.
        /// </summary>
        void OnLifetimeWishRandomizeClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            Random random = new Random();
            Button button = mWishButtons[random.Next(kMaxViewableWishes)];
            button.Selected = true;

            IInitialMajorWish wish = button.Tag as IInitialMajorWish;
            SelectWish(wish);
            Responder.Instance.CASModel.LifetimeWish = wish.PrimitiveId;
        }
        #endregion
    }
}
