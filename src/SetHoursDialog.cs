/*
 * A modal dialog lets the player toggle day, night and graveyard shifts and returns the chosen set
 * as Shifts flags. The constructor sizes the dialog around its prompt, marks each shift button
 * from the starting flags and labels it with times and cost. OnEnd rebuilds the flags from the
 * buttons only when OK ends the dialog. Show wraps construction, StartModal and disposal,
 * returning the starting flags unchanged on cancel and None when modal dialogs are off.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class SetHoursDialog : ModalDialog
    {
        private enum ControlID : uint
        {
            kPromptTextID = 1,
            kOKButtonID = 2,
            kCancelButtonID = 3,
            kShiftOneButton = 4,
            kShiftTwoButton = 5,
            kShiftThreeButton = 6
        }

        /// <summary>
        /// Display data for the three shift buttons; each label shows its shift's start text, the
        /// next shift's start text as its end, and its cost.
        /// </summary>
        public struct ShiftTimeAndCost
        {
            public int dayShiftStart;
            public int nightShiftStart;
            public int graveyardShiftStart;

            public string dayShiftStartText;
            public string nightShiftStartText;
            public string graveyardShiftStartText;

            public float dayShiftCost;
            public float nightShiftCost;
            public float graeyardShiftCost;
        }

        /// <summary>
        /// Bit flags combined with |; for example, Day and Graveyard together are 0x05.
        /// </summary>
        public enum Shifts
        {
            None = 0x00,
            Day = 0x01,
            Night = 0x02,
            Graveyard = 0x04
        }

        private const string kLayoutName = "SetHoursDialog";
        private const int kWinExportID = 0x00010000;

        /// <summary>
        /// Starts as the shifts passed to the constructor and is rewritten only on OK, so a
        /// cancelled dialog hands back the starting set.
        /// </summary>
        private SetHoursDialog.Shifts mReturnShifts;

        private Button mShiftOneButton;
        private Button mShiftTwoButton;
        private Button mShiftThreeButton;

        public static SetHoursDialog.Shifts Show(SetHoursDialog.Shifts startShifts, SetHoursDialog.ShiftTimeAndCost timeAndCost)
        {

            if (EnableModalDialogs)
            {
                // The using block disposes the dialog after its result has been read.
                using (SetHoursDialog newDialog = new SetHoursDialog(startShifts,timeAndCost))
                {
                    newDialog.StartModal();
                    return newDialog.mReturnShifts;

                }
            }
            return SetHoursDialog.Shifts.None;
        }

        protected SetHoursDialog(SetHoursDialog.Shifts startShifts, SetHoursDialog.ShiftTimeAndCost timeAndCost)
            : base("SetHoursDialog", kWinExportID, true, ModalDialog.PauseMode.PauseSimulator, null)
        {
            if (mModalDialogWindow != null)
            {
                float fDeltaHeight = 0.0f;

                Text promptText = mModalDialogWindow.GetChildByID((uint)ControlID.kPromptTextID, false) as Text;
                float fOrigPromptHeight = 0;
                if (promptText != null)
                {
                    // The prompt can be multi-lined so grow the prompt windows by the delta height.
                    fOrigPromptHeight = promptText.Area.Height;
                    promptText.AutoSize(true);

                    // fDeltaHeight is the extra height the autosized prompt needs; a prompt that
                    // autosizes shorter is set back to its original height, and the delta stays
                    // zero.
                    if (promptText.Area.Height > fOrigPromptHeight)
                    {
                        fDeltaHeight = promptText.Area.Height - fOrigPromptHeight;
                    }
                    else if (promptText.Area.Height <= fOrigPromptHeight)
                    {
                        promptText.Area = new Rect(
                            promptText.Area.TopLeft,
                            new Vector2(promptText.Area.BottomRight.x, promptText.Area.TopLeft.y + fOrigPromptHeight));

                    }
                }

                Button okButton = mModalDialogWindow.GetChildByID((uint)ControlID.kOKButtonID, false) as Button;
                Button cancelButton = mModalDialogWindow.GetChildByID((uint)ControlID.kCancelButtonID, false) as Button;

                // grow the whole dialog by the delta height
                Rect dialogArea = mModalDialogWindow.Area;
                // For example, a prompt growing from 20 to 44 adds 24 to the dialog's height
                // before the dialog is centred.
                dialogArea.Height += fDeltaHeight;
                mModalDialogWindow.Area = dialogArea;

                mModalDialogWindow.CenterInParent();

                mReturnShifts = startShifts;

                mShiftOneButton = mModalDialogWindow.GetChildByID((uint)ControlID.kShiftOneButton, false) as Button;
                // Each button starts selected when its flag is set in startShifts.
                mShiftOneButton.Selected = !((mReturnShifts & Shifts.Day) == 0);
                Text shiftOneText = mShiftOneButton.GetChildByID(0, false) as Text;
                // Day ends at the night start, night ends at the graveyard start and graveyard
                // ends at the day start, as the argument pairs of the three captions show.
                shiftOneText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SetHoursDialog:Day",
                                                                                        timeAndCost.dayShiftStartText,
                                                                                        timeAndCost.nightShiftStartText,
                                                                                        timeAndCost.dayShiftCost);
                mShiftOneButton.TooltipText = shiftOneText.Caption;

                mShiftTwoButton = mModalDialogWindow.GetChildByID((uint)ControlID.kShiftTwoButton, false) as Button;
                mShiftTwoButton.Selected = !((mReturnShifts & Shifts.Night) == 0);
                Text shiftTwoText = mShiftTwoButton.GetChildByID(0, false) as Text;
                shiftTwoText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SetHoursDialog:Night",
                                                                                        timeAndCost.nightShiftStartText,
                                                                                        timeAndCost.graveyardShiftStartText,
                                                                                        timeAndCost.nightShiftCost);
                mShiftTwoButton.TooltipText = shiftTwoText.Caption;

                mShiftThreeButton = mModalDialogWindow.GetChildByID((uint)ControlID.kShiftThreeButton, false) as Button;
                mShiftThreeButton.Selected = !((mReturnShifts & Shifts.Graveyard) == 0);
                Text shiftThreeText = mShiftThreeButton.GetChildByID(0, false) as Text;
                shiftThreeText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/SetHoursDialog:Graveyard",
                                                                                           timeAndCost.graveyardShiftStartText,
                                                                                           timeAndCost.dayShiftStartText,
                                                                                           timeAndCost.graeyardShiftCost);
                mShiftThreeButton.TooltipText = shiftThreeText.Caption;

                // OK and Cancel are looked up without recursion and may not be found; when found,
                // both go to OnButtonClick.
                if (okButton != null)
                {
                    okButton.Click += OnButtonClick;
                }

                if (cancelButton != null)
                {
                    cancelButton.Click += OnButtonClick;
                }

                OkayID = (uint)ControlID.kOKButtonID;
                CancelID = (uint)ControlID.kCancelButtonID;
                // OK starts as the selected control; OnTriggerForward and OnTriggerBackward swap
                // it with Cancel.
                SelectedID = (uint)ControlID.kOKButtonID;

            }

        }

        private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Any button other than OK ends the dialog as a cancel.
            if (eventArgs.ButtonID == (uint)ControlID.kOKButtonID)
            {
                eventArgs.Handled = true;
                EndDialog((uint)ControlID.kOKButtonID);
            }
            else
            {
                eventArgs.Handled = true;
                EndDialog((uint)ControlID.kCancelButtonID);
            }
        }

        protected override bool OnEnd(uint endID)
        {
            if (endID == (uint)ControlID.kOKButtonID)
            {
                // The flags are rebuilt from scratch, so deselecting a shift that started on
                // removes it from the result.
                mReturnShifts = SetHoursDialog.Shifts.None;

                if (mShiftOneButton.Selected)
                {
                    mReturnShifts |= SetHoursDialog.Shifts.Day;
                }
                if (mShiftTwoButton.Selected)
                {
                    mReturnShifts |= SetHoursDialog.Shifts.Night;
                }
                if (mShiftThreeButton.Selected)
                {
                    mReturnShifts |= SetHoursDialog.Shifts.Graveyard;
                }

            }
            return base.OnEnd(endID);

        }

        /// <summary>
        /// With only two targets, forward and backward both toggle between OK and Cancel.
        /// </summary>
        public override void OnTriggerForward()
        {
            if (SelectedID == (uint)ControlID.kOKButtonID)
            {
                SelectedID = (uint)ControlID.kCancelButtonID;
            }
            else
            {
                SelectedID = (uint)ControlID.kOKButtonID;
            }
        }

        public override void OnTriggerBackward()
        {
            if (SelectedID == (uint)ControlID.kOKButtonID)
            {
                SelectedID = (uint)ControlID.kCancelButtonID;
            }
            else
            {
                SelectedID = (uint)ControlID.kOKButtonID;
            }
        }
    }
}
