/*
 * A modal dialog that shows one career entry at a time from the career selection model, lets the
 * user cycle through the entries, and returns the entry accepted with the OK button. The
 * constructor fills in the first entry, reports it to the model as selected, darkens the
 * background, begins the modal, sets an override cursor and disables saving. OnEnd reverses each
 * of these steps and restores the map view mode saved at construction. The see-location toggle
 * ends the modal and hides the game UI while the model shows the location, then begins the modal
 * again when toggled off.
 */
using Sims3.SimIFace;
using Sims3.UI.Hud;
using System.Collections.Generic;

namespace Sims3.UI
{
    public class CareerSelectionDialog : ModalDialog
    {
        private IHudModel mHudModel;
        private ICareerSelectionModel mCareerSelectionModel;

        /// <summary>
        /// The entry currently shown; Show returns it when the dialog ends with OK.
        /// </summary>
        private IOccupationEntry mSelectedCareer;
        private List<IOccupationEntry> mCareerEntries;
        /// <summary>
        /// Set in OnEnd; true only for OK with a selected entry.
        /// </summary>
        private bool mbResult;
        private bool mIsFemale;
        /// <summary>
        /// The map view mode at construction, which OnEnd restores.
        /// </summary>
        private bool mWasMapview;

        /// <summary>
        /// Every day label first gets the not-working colour, and the working colour then marks the
        /// days named in the entry's work-day string.
        /// </summary>
        private readonly Color kDayTextNotWorkingColor = new Color(0x80808080);
        private readonly Color kDayTextWorkingColor = new Color(0xFF002040);

        private static string kLayoutName = "CareerSelectDialog";
        private static int kExportID = 0x1;

        public static IOccupationEntry Show(bool isFemale)
        {
            return CareerSelectionDialog.Show(isFemale, false);
        }

        /// <summary>
        /// Returns null without opening anything while a screen grab is in progress. Otherwise it
        /// runs the dialog modally, blocking until it ends, then disposes it. The result is the
        /// selected entry only if OnEnd recorded success.
        /// </summary>
        public static IOccupationEntry Show(bool isFemale, bool forActiveCareer)
        {
            if (ScreenGrabController.InProgress)
            {
                return null;
            }
            Responder.Instance.HudModel.RestoreUIVisibility();
            using (CareerSelectionDialog dialog = new CareerSelectionDialog(isFemale))
            {
                dialog.StartModal();
                return dialog.mbResult ? dialog.mSelectedCareer : null;
            }
        }

        /// <summary>
        /// The model's location view is turned off for the selected entry's index, whether or not
        /// it was ever shown.
        /// </summary>
        protected override bool OnEnd(uint endID)
        {
            this.mbResult = (endID == OkayID && this.mSelectedCareer != null);
            Responder.Instance.OptionsModel.UIDisableSave = false;
            int entryIndex = this.mCareerEntries.IndexOf(this.mSelectedCareer);
            this.mCareerSelectionModel.SetLocation(false, entryIndex);
            UIManager.DarkenBackground(false);
            this.SetGameUIVisibility(true);
            BorderTreatmentsController.SetButtonEnabled(true);
            UIManager.GetSceneWindow().MapViewModeEnabled = this.mWasMapview;
            WindowBase modalWindow = UIManager.GetModalWindow();
            // The see-location toggle may already have ended the modal, so EndModal is called only
            // while this dialog is still the modal window.
            if (modalWindow == this.mModalDialogWindow)
            {
                UIManager.EndModal(this.mModalDialogWindow);
            }
            PieMenu.Hide();
            UIManager.SetOverrideCursor(0);
            return base.OnEnd(endID);
        }

        /// <summary>
        /// Shows or hides six fixed children of the top UI window, looked up recursively by id.
        /// </summary>
        private void SetGameUIVisibility(bool visible)
        {
            WindowBase gameUI = UIManager.GetUITopWindow().GetChildByID(57857282U, true);
            gameUI.Visible = visible;
            gameUI = UIManager.GetUITopWindow().GetChildByID(57857283U, true);
            gameUI.Visible = visible;
            gameUI = UIManager.GetUITopWindow().GetChildByID(57857291U, true);
            gameUI.Visible = visible;
            gameUI = UIManager.GetUITopWindow().GetChildByID(57857293U, true);
            gameUI.Visible = visible;
            gameUI = UIManager.GetUITopWindow().GetChildByID(57857296U, true);
            gameUI.Visible = visible;
            gameUI = UIManager.GetUITopWindow().GetChildByID(57857295U, true);
            gameUI.Visible = visible;
        }

        /// <summary>
        /// The entry list must be non-empty, because the first entry is read without a check. That
        /// entry is displayed, used to set the accept button, stored as the selection and reported
        /// to the model.
        /// </summary>
        public CareerSelectionDialog(bool isFemale) : base(kLayoutName, kExportID, false, PauseMode.PauseSimulator, null)
        {
            this.mEnableBackgroundDarkening = false;
            this.mHudModel = HudController.Instance.Model;
            this.mCareerSelectionModel = Responder.Instance.CareerSelectionModel;
            this.mCareerEntries = this.mCareerSelectionModel.CareerSelectionEntries;
            this.mIsFemale = isFemale;
            Window objectImageWin = mModalDialogWindow.GetChildByID ((uint)ControlIDs.WindowObjectImage, true) as Window;
            ImageDrawable objectImageDrawable = objectImageWin.Drawable as ImageDrawable;
            objectImageDrawable.Image = UIManager.GetThumbnailImage(Responder.Instance.HudModel.GetThumbnailForGameObject(this.mCareerSelectionModel.InteractionObjectGuid));
            objectImageWin.Invalidate();
            Window simImageWin = mModalDialogWindow.GetChildByID ((uint)ControlIDs.WindowSimImage, true) as Window;
            ImageDrawable simImageDrawable = simImageWin.Drawable as ImageDrawable;
            simImageDrawable.Image = UIManager.GetThumbnailImage(Responder.Instance.HudModel.GetThumbnailForGameObject(this.mCareerSelectionModel.SimGuid));
            simImageWin.Invalidate();
            Button acceptButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonOK, true) as Button;
            acceptButton.Click += OnAcceptCareer;
            Button cancelButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.CancelButton, true) as Button;
            cancelButton.Click += OnCancelButtonClick;
            Button leftButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.CareerCycleLeftButton, true) as Button;
            // With a single entry the cycle buttons are hidden and get no handler, so
            // OnCareerSelectionChanged only runs when there are at least two entries.
            if (this.mCareerEntries.Count > 1)
            {
                leftButton.Click += OnCareerSelectionChanged;
            }
            else
            {
                leftButton.Visible = false;
            }
            Button rightButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.CareerCycleRightButton, true) as Button;
            if (this.mCareerEntries.Count > 1)
            {
                rightButton.Click += OnCareerSelectionChanged;
            }
            else
            {
                rightButton.Visible = false;
            }
            Button resolveButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.SeeLocationButton, true) as Button;
            resolveButton.Click += OnSeeLocationButtonClick;
            this.FillCareerInfo(this.mCareerEntries[0]);
            this.EnableDisableAcceptCareerButton(this.mCareerSelectionModel, this.mCareerEntries[0]);
            // The day-arrow windows have consecutive ids starting at WindowCurrentDayArrowStart,
            // so the current day's numeric value is added as an offset; a value of 3 gives
            // 107605811.
            uint currentDayID = (uint)ControlIDs.WindowCurrentDayArrowStart + (uint)this.mHudModel.CurrentDay;
            Window todayWin = mModalDialogWindow.GetChildByID(currentDayID, true) as Window;
            todayWin.Visible = true;
            this.mSelectedCareer = this.mCareerEntries[0];
            this.mCareerSelectionModel.CareerSelected(this.mSelectedCareer);
            // The base dialog's OK and cancel ids are pointed at these buttons, so the click
            // handlers can end the dialog with OkayID or CancelID.
            OkayID = (uint)ControlIDs.ButtonOK;
            CancelID = (uint)ControlIDs.CancelButton;
            this.mWasMapview = UIManager.GetSceneWindow().MapViewModeEnabled;
            UIManager.DarkenBackground(true);
            UIManager.BeginModal(this.mModalDialogWindow);
            UIManager.SetOverrideCursor(95342848);
            // Saving stays disabled until OnEnd clears this flag.
            Responder.Instance.OptionsModel.UIDisableSave = true;
        }

        /// <summary>
        /// TextDaySunday through TextDaySaturday must stay consecutive, because the day loops step
        /// through them by id.
        /// </summary>
        private enum ControlIDs : uint
        {
            ButtonOK = 65333248U,
            WindowObjectImage = 107605763U,
            WindowSimImage = 107605764U,
            TextCareerName = 107605765U,
            TextCareerTitle = 107605766U,
            TextPayPerHour = 107605767U,
            TextHours = 107605768U,
            ScrollDescription = 107605769U,
            ScrollWindow = 107605770U,
            TextDaySunday = 107605792U,
            TextDayMonday = 107605793U,
            TextDayTuesday = 107605794U,
            TextDayWednesday = 107605795U,
            TextDayThursday = 107605796U,
            TextDayFriday = 107605797U,
            TextDaySaturday = 107605798U,
            WindowCurrentDayArrowStart = 107605808U,
            CareerCycleLeftButton = 114633984U,
            CareerCycleRightButton = 114633985U,
            JobIconWin = 114633986U,
            SeeLocationButton = 114633987U,
            CancelButton = 114633988U
        }

        private bool OnPreSaveGame()
        {
            return false;
        }

        /// <summary>
        /// Steps cyclically: the left button adds one, and the other button adds count - 1, which
        /// is one step back modulo count. With four entries at index 0, left gives 1 and right
        /// gives (0 + 3) % 4 = 3.
        /// </summary>
        private void OnCareerSelectionChanged(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            int index = this.mCareerEntries.IndexOf(this.mSelectedCareer);
            int entryCount = this.mCareerEntries.Count;
            index = (((sender.ID != (uint)ControlIDs.CareerCycleLeftButton) ? (index + (entryCount - 1)) : (index + 1)) % entryCount);
            this.mSelectedCareer = this.mCareerEntries[index];
            this.FillCareerInfo(this.mSelectedCareer);
            this.EnableDisableAcceptCareerButton(this.mCareerSelectionModel, this.mSelectedCareer);
            if (this.mSelectedCareer != null)
            {
                this.mCareerSelectionModel.CareerSelected(this.mSelectedCareer);
                // Map view is switched off every time the selection changes.
                UIManager.GetSceneWindow().MapViewModeEnabled = false;
            }
            eventArgs.Handled = true;
        }

        private void OnAcceptCareer(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            base.EndDialog(OkayID);
            eventArgs.Handled = true;
        }

        private void OnCancelButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            base.EndDialog(CancelID);
            eventArgs.Handled = true;
        }

        private void OnSeeLocationButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The button's Selected state after the click is the toggle state: selected shows the
            // location and unselected hides it.
            bool visible = (sender as Button).Selected;
            int entryIndex = this.mCareerEntries.IndexOf(this.mSelectedCareer);
            this.mCareerSelectionModel.SetLocation(visible, entryIndex);
            if (visible)
            {
                UIManager.GetSceneWindow().MapViewModeEnabled = false;
            }
            UIManager.DarkenBackground(!visible);
            this.SetGameUIVisibility(!visible);
            BorderTreatmentsController.SetButtonEnabled(!visible);
            // The modal window is read once, before the modal is ended. When showing, this dialog
            // is modal, so it ends and the second test is false. When hiding after an earlier
            // show, this dialog is no longer modal, so the modal begins again.
            WindowBase modalWindow = UIManager.GetModalWindow();
            if (visible && modalWindow == this.mModalDialogWindow)
            {
                UIManager.EndModal(this.mModalDialogWindow);
            }
            if (modalWindow != this.mModalDialogWindow)
            {
                UIManager.BeginModal(this.mModalDialogWindow);
            }
        }

        /// <summary>
        /// Does nothing for a null entry. Otherwise it fills every field from the entry, localised
        /// by the sim's gender where the call accepts it.
        /// </summary>
        private void FillCareerInfo(IOccupationEntry entry)
        {
            if (entry != null)
            {
                Text nameText = mModalDialogWindow.GetChildByID((uint)ControlIDs.TextCareerName, true) as Text;
                nameText.Caption = entry.GetLocalizedCareerName(mIsFemale);
                Text titleText = mModalDialogWindow.GetChildByID((uint)ControlIDs.TextCareerTitle, true) as Text;
                titleText.Caption = Responder.Instance.LocalizationModel.LocalizeString(mIsFemale, entry.CareerEntryTitle, new object[0]);
                Text descriptionText = mModalDialogWindow.GetChildByID((uint)ControlIDs.ScrollDescription, true) as Text;
                descriptionText.Caption = this.mCareerSelectionModel.LocalizeCareerDetails(entry.CareerOfferInfo);
                // The description is resized to fit its text and moved to the top before the
                // scroll window is updated.
                descriptionText.AutoSize(true);
                descriptionText.Position =new Vector2(0f, 0f);
                ScrollWindow scrollWin = mModalDialogWindow.GetChildByID ((uint)ControlIDs.ScrollWindow, true) as ScrollWindow;
                scrollWin.Update();
                Text payText = mModalDialogWindow.GetChildByID((uint)ControlIDs.TextPayPerHour, true) as Text;
                // Pay is shown only when positive. Active careers use the weekly stipend caption
                // and others the pay caption, both formatted with the same value.
                if (entry.CareerOfferPayPerHour > 0.00f)
                {
                    string csPayHour = entry.IsActive ? "UI/Caption/CareerSelection:WeeklyStipend" : "Ui/Caption/CareerSelection:Pay";
                    payText.Caption = Responder.Instance.LocalizationModel.LocalizeString(csPayHour, new object[] { entry.CareerOfferPayPerHour });
                }
                else
                {
                    payText.Caption = string.Empty;
                }
                Text hoursText = mModalDialogWindow.GetChildByID((uint)ControlIDs.TextHours, true) as Text;
                hoursText.Caption = entry.HasOpenHours ? Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/CareerSelection:OpenHours", new object[0]) : entry.CareerOfferWorkHours;
                // Active careers with open hours hide the weekday labels; all other entries show
                // them with the working days highlighted.
                if (entry.IsActive && entry.HasOpenHours)
                {
                    this.HideWorkDays();
                }
                else
                {
                    this.UpdateDaysofWeek(entry.CareerOfferWorkDays);
                }
                Button resolveButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.SeeLocationButton, true) as Button;
                // An active career whose lot id is 0 hides the see-location button.
                if (entry.IsActive && entry.ActiveCareerLotID == 0UL)
                {
                    resolveButton.Visible = false;
                }
                else
                {
                    resolveButton.Visible = true;
                }
                Window jobIconWin = mModalDialogWindow.GetChildByID((uint)ControlIDs.JobIconWin, true) as Window;
                ImageDrawable ldrawable = jobIconWin.Drawable as ImageDrawable;
                ldrawable.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(entry.CareerIconColored, 0U));
                jobIconWin.Invalidate();
            }
        }

        /// <summary>
        /// Enables OK when the model's sim can accept the entry, clearing the tooltip. Otherwise it
        /// disables OK and shows the text from the callback CanAcceptCareer returned, or an empty
        /// tooltip if it returned none. A null entry leaves the button unchanged.
        /// </summary>
        private void EnableDisableAcceptCareerButton(ICareerSelectionModel model, IOccupationEntry entry)
        {
            if (entry != null)
            {
                GreyedOutTooltipCallback tooltipResult = null;
                Button acceptButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonOK, true) as Button;
                if (entry.CanAcceptCareer(model.SimGuid, ref tooltipResult))
                {
                    acceptButton.Enabled = true;
                    acceptButton.TooltipText = string.Empty;
                }
                else
                {
                    acceptButton.Enabled = false;
                    if (tooltipResult != null)
                    {
                        acceptButton.TooltipText = tooltipResult();
                    }
                    else
                    {
                        acceptButton.TooltipText = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Resets all seven labels to visible, not-working and not auto-sized, then marks each day
        /// letter found in workDays. The letters map as U Sunday, M Monday, T Tuesday, W Wednesday,
        /// R Thursday, F Friday and S Saturday, so "MWF" highlights Monday, Wednesday and Friday.
        /// </summary>
        private void UpdateDaysofWeek(string workDays)
        {
            for (uint dayID = (uint)ControlIDs.TextDaySunday; dayID <= (uint)ControlIDs.TextDaySaturday; dayID++)
            {
                Text dayText = mModalDialogWindow.GetChildByID (dayID, true) as Text;
                dayText.Visible = true;
                dayText.TextColor = kDayTextNotWorkingColor;
                dayText.AutoSize(false);
            }

            foreach (char c in workDays.ToCharArray())
            {
                uint dayID = 0;
                switch (c)
                {
                    case 'U':
                        dayID = (uint)ControlIDs.TextDaySunday;
                        break;
                    case 'M':
                        dayID = (uint)ControlIDs.TextDayMonday;
                        break;
                    case 'T':
                        dayID = (uint)ControlIDs.TextDayTuesday;
                        break;
                    case 'W':
                        dayID = (uint)ControlIDs.TextDayWednesday;
                        break;
                    case 'R':
                        dayID = (uint)ControlIDs.TextDayThursday;
                        break;
                    case 'F':
                        dayID = (uint)ControlIDs.TextDayFriday;
                        break;
                    case 'S':
                        dayID = (uint)ControlIDs.TextDaySaturday;
                        break;
                    // These letters, and any character not listed, leave dayID at 0 and mark no
                    // day.
                    case 'N':
                    case 'O':
                    case 'P':
                    case 'Q':
                    case 'V':
                        break;
                }
                if (dayID > 0)
                {
                    Text dayText = mModalDialogWindow.GetChildByID(dayID, true) as Text;
                    if (dayText != null)
                    {
                        dayText.TextColor = kDayTextWorkingColor;
                    }
                }
            }
        }

        /// <summary>
        /// Hides all seven labels; UpdateDaysofWeek makes them visible again.
        /// </summary>
        private void HideWorkDays()
        {
            for (uint dayID = (uint)ControlIDs.TextDaySunday; dayID <= (uint)ControlIDs.TextDaySaturday; dayID++)
            {
                Text dayText = mModalDialogWindow.GetChildByID(dayID, true) as Text;
                dayText.Visible = false;
            }
        }
    }
}
