/*
 * Runs a modal picker for a sim's lifetime wish and returns the chosen wish's primitive id, or 0
 * when nothing was chosen or the dialog could not open. The constructor fills the header and puts
 * each offered wish on its own numbered button through UpdateButton. It also wires the last slot
 * and the customize button to open a second, fuller picker. Clicking a tagged button commits that
 * wish through SelectWish, which also enables OK. Mouse hover previews a wish's text, and losing
 * focus shows the committed wish again. Cancel clears the selection, so Result reads 0.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.UI.Hud;

namespace Sims3.UI
{
    /// <summary>
    /// Dialog for choosing a sim's lifetime wish.
    /// </summary>
    public class LifetimeWishSelectionDialog : ModalDialog
    {
        protected const string kLayoutName = "LifetimeWishSelectionDialog";
        private const int kWinExportID = 1;
        /// <summary>
        /// Index of the last button slot: Button0 + 5 is Button5 (0x15), the slot that holds a wish
        /// picked from the custom picker.
        /// </summary>
        const int kMaxViewableWishes = 5;

        /// <summary>
        /// The wish buttons are numbered one after another from 0x10, so Button0 + index reaches
        /// slot index; for example, index 3 gives 0x13, Button3.
        /// </summary>
        private enum ControlIDs : uint
        {
            //Text
            TextHeader = 0x01,
            TextWishName = 0x02,
            TextDescription = 0x03,
            TextRequiredText = 0x04,

            // Buttons
            Button0 = 0x10,
            Button1 = 0x11,
            Button2 = 0x12,
            Button3 = 0x13,
            Button4 = 0x14,
            Button5 = 0x15,
            CustomizeButton = 0x1A,
            ButtonOk = 0x20,
            ButtonCancel = 0x21,

            //Back Frames
            NormalBackWinID = 0x30,
            NoCancelBackWinId = 0x31,
        }
        /// <summary>
        /// The one open instance. Show refuses to open a second dialog while this is set, and
        /// clears it after the modal loop returns.
        /// </summary>
        static LifetimeWishSelectionDialog sDialog = null;

        private Text mWishName = null;
        private Text mDescriptionText = null;
        private Text mRequiredText = null;
        private Button mOkayButton = null;
        private Button mPickerButton = null;
        private string mStartText;


        private List<IInitialMajorWish> mPossibleWishes = null;
        private List<IInitialMajorWish> mGenericWishes = null;
        private ISimDescription mSimDesc;

        /// <summary>
        /// The committed choice. It backs Result and is what the text panel returns to when hover
        /// focus leaves a button.
        /// </summary>
        private IInitialMajorWish mSelectedWish;
        /// <summary>
        /// Shows the dialog.
        /// </summary>
        public static uint Show(ISimDescription simDesc, string startText, List<IInitialMajorWish> possibleWishes, List<IInitialMajorWish> genericWishes)
        {
            return Show(simDesc, startText, possibleWishes, genericWishes, true);
        }
        /// <summary>
        /// Shows the dialog.
        /// </summary>

        public static uint Show(ISimDescription simDesc, string startText, List<IInitialMajorWish> possibleWishes, List<IInitialMajorWish> genericWishes, bool allowCancel)
        {
            uint result = 0;

            // A refused open returns 0, the same value as a dialog closed with no wish chosen.
            if (EnableModalDialogs && (sDialog == null))
            {
                sDialog = new LifetimeWishSelectionDialog(simDesc, startText, possibleWishes, genericWishes, allowCancel);
                sDialog.StartModal();
                // Result is read before sDialog is cleared, while the instance is still reachable.
                result = sDialog.Result;
                sDialog = null;
                return result;
            }

            return 0;
        }

        /// <summary>
        /// Gets the primitive id of the selected lifetime wish, or 0 if none was selected.
        /// </summary>
        public uint Result
        {
            get
            {
                if (mSelectedWish != null)
                {
                    return mSelectedWish.PrimitiveId;
                }
                return 0;
            }
        }

        /// <param name="possibleWishes">The available choices given to the user.</param>        
        public LifetimeWishSelectionDialog(ISimDescription simDesc, string startDescriptionText, List<IInitialMajorWish> possibleWishes, List<IInitialMajorWish> genericWishes, bool allowCancel)
            : base(kLayoutName, kWinExportID, true, PauseMode.PauseSimulator, null)
        {
            // If the layout failed to load, no fields are set and the dialog shows nothing.
            if (mModalDialogWindow != null)
            {
                mSimDesc = simDesc;
                mPossibleWishes = possibleWishes;
                mGenericWishes = genericWishes;
                mStartText = startDescriptionText;

                Text headerText = mModalDialogWindow.GetChildByID((uint)ControlIDs.TextHeader, true) as Text;
                // Passes whether the sim is female to the localizer, along with the sim's full
                // name for the header.
                headerText.Caption = Responder.Instance.LocalizationModel.LocalizeString((simDesc.Gender == CASAgeGenderFlags.Female), "Ui/Caption/LifetimeWishSelectionDialog:Header", simDesc.FullName);

                mWishName = mModalDialogWindow.GetChildByID((uint)ControlIDs.TextWishName, true) as Text;
                mWishName.Caption = string.Empty;

                mRequiredText = mModalDialogWindow.GetChildByID((uint)ControlIDs.TextRequiredText, true) as Text;
                mDescriptionText = mModalDialogWindow.GetChildByID((uint)ControlIDs.TextDescription, true) as Text;
                mDescriptionText.Caption = startDescriptionText;

                mOkayButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonOk, true) as Button;
                if (mOkayButton != null)
                {
                    // OK stays disabled until SelectWish runs, so the dialog cannot be confirmed
                    // without a wish.
                    mOkayButton.Enabled = false;
                    mOkayButton.Click += OnOkayButtonClick;
                }

                Button cancelButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonCancel, true) as Button;
                if (allowCancel)
                {
                    cancelButton.Click += OnCancelButtonClick;
                }
                else
                {
                    // hide the cancel button and window and adjust the back window.
                    WindowBase win = mModalDialogWindow.GetChildByID((uint)ControlIDs.NormalBackWinID, true);
                    win.Visible = false;

                    win = mModalDialogWindow.GetChildByID((uint)ControlIDs.NoCancelBackWinId, true);
                    win.Visible = true;
                
                    cancelButton.Visible = false;
                }

                uint index = 0;
                // Wishes fill slots in list order starting at Button0. With five wishes, indices 0
                // to 4 are used and Button5 is left free for the custom pick.
                foreach (IInitialMajorWish wish in possibleWishes)
                {
                    UpdateButton(wish, index);
                    index++;
                }

                // Button5 has no Tag until a custom wish is placed in it. Until then, a click on
                // it falls to the untagged branch of OnWishButtonClick and opens the picker.
                Button custom = mModalDialogWindow.GetChildByID((uint)ControlIDs.Button5, true) as Button;
                if (custom != null)
                {
                    custom.Click += OnWishButtonClick;
                    custom.FocusLost += OnButtonFocusChange;
                    custom.FocusAcquired += OnButtonFocusChange;
                    custom.Visible = true;
                }

                // This button is never given a Tag, so each of its clicks opens the custom picker.
                mPickerButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.CustomizeButton, true) as Button;
                if (mPickerButton != null)
                {
                    mPickerButton.Click += OnWishButtonClick;
                }
                
                OkayID = (uint)ControlIDs.ButtonOk;

                mModalDialogWindow.CenterInParent();
                mModalDialogWindow.Visible = true;
            }
        }

        /// <summary>
        /// Fills slot index from the wish. Drawable layer 1 takes the primary icon. Layer 2 takes
        /// the secondary icon, or is cleared when the wish has no valid secondary key.
        /// </summary>
        private void UpdateButton(IInitialMajorWish wish, uint index)
        {
            Button button = mModalDialogWindow.GetChildByID((uint)ControlIDs.Button0 + index, true) as Button;
            if (button != null)
            {
                MultiDrawable md = button.Drawable as MultiDrawable;

                IconDrawable id = md[1] as IconDrawable;
                if (id != null)
                {
                    id.Image = UIManager.LoadUIImage(wish.PrimaryIconKey);
                }

                ImageDrawable iconOverlay = md[2] as ImageDrawable;
                ResourceKey key = wish.SecondaryIconKey;
                if (iconOverlay != null)
                {
                    if (key != ResourceKey.kInvalidResourceKey)
                    {
                        iconOverlay.Image = UIManager.LoadUIImage(key);
                    }
                    else
                    {
                        iconOverlay.Image = null;
                    }
                }

                // The Tag is how the click and focus handlers get the wish back from the button.
                button.Tag = wish;
                button.Click += OnWishButtonClick;
                button.FocusLost += OnButtonFocusChange;
                button.FocusAcquired += OnButtonFocusChange;
                button.Invalidate();
                button.Visible = true;
            }
        }


        /// <summary>
        /// Runs as a scheduled task rather than inside the click handler. If the picker returns
        /// null, nothing here changes and the earlier selection stays.
        /// </summary>
        private void CustomWishDialog()
        {
            IInitialMajorWish wish = WishPickerDialog.Show(mSimDesc, 0, mPossibleWishes, mGenericWishes, false, true);
            if (wish != null)
            {
                SelectWish(wish);
                // Places the picked wish on the last slot, so later clicks on Button5 select it
                // directly instead of reopening the picker.
                UpdateButton(wish, kMaxViewableWishes);

                // Visits all six slots, 0 through 5 inclusive, and leaves only slot 5 marked
                // Selected, so earlier highlights are cleared.
                for (uint index = 0; index <= kMaxViewableWishes; index++)
                {
                    Button button = mModalDialogWindow.GetChildByID((uint)ControlIDs.Button0 + index, true) as Button;
                    button.Selected = index == kMaxViewableWishes;
                }

                mPickerButton.Enabled = true;
                mPickerButton.Visible = true;
            }
        }

        /// <summary>
        /// Committing any wish enables OK and shows that wish's text.
        /// </summary>
        private void SelectWish(IInitialMajorWish wish)
        {
            mOkayButton.Enabled = true;
            mSelectedWish = wish;
            UpdateWishText(wish);
        }

        /// <summary>
        /// A null wish restores the empty name and requirements and the opening description text.
        /// </summary>
        private void UpdateWishText(IInitialMajorWish wish)
        {
            if (wish != null)
            {
                mWishName.Caption = wish.GetMajorWishName(mSimDesc);
                mDescriptionText.Caption = wish.GetMajorWishDescription(mSimDesc);
                mRequiredText.Caption = CASCharacter.GetLifetimeWishBullets(wish, mSimDesc);
            }
            else
            {
                mWishName.Caption = string.Empty;
                mDescriptionText.Caption = mStartText;
                mRequiredText.Caption = string.Empty;
            }
        }
        /// <summary>
        /// The end code is always 0. The caller's result comes from mSelectedWish through Result,
        /// not from this code.
        /// </summary>
        private void OnOkayButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            this.EndDialog(0);
        }

        private void OnWishButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button clicked = sender as Button;
            // Untagged senders are the empty custom slot and the customize button. Both take the
            // else branch.
            if (clicked != null && clicked.Tag != null)
            {
                IInitialMajorWish wish = clicked.Tag as IInitialMajorWish;
                if (wish != null)
                {
                    SelectWish(wish);
                }
            }
            else
            {
                // Deferred to a simulator task so the nested modal picker does not open from
                // inside this click callback.
                Simulator.AddObject(new OneShotFunctionTask(CustomWishDialog));
            }

            eventArgs.Handled = true;
        }

        private void OnCancelButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Clearing the selection makes Result return 0, the same as closing without choosing.
            mSelectedWish = null;
            eventArgs.Handled = true;
            this.EndDialog(0);
        }

        private void OnButtonFocusChange(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            // Only mouse focus changes affect the text, so focus moved by other input leaves the
            // panel as it is.
            if (eventArgs.InputContext == InputContext.kICMouse)
            {
                if (eventArgs.FocusAcquired)
                {
                    Button focused = sender as Button;
                    if (focused != null && focused.Tag != null)
                    {
                        IInitialMajorWish wish = focused.Tag as IInitialMajorWish;
                        if (wish != null)
                        {
                            UpdateWishText(wish);
                            return;
                        }
                    }
                    // Focusing an untagged button, such as the empty custom slot, shows the
                    // starting text.
                    UpdateWishText(null);
                }
                else
                {
                    // On focus loss, the panel goes back to the committed wish, or to the starting
                    // text if none is selected.
                    UpdateWishText(mSelectedWish);
                }
            }
        }
    }
}
