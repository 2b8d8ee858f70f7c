/*
 * Shows a modal confirmation for an opportunity-style offer and reports whether the player
 * accepted. Show builds the single static dialog, plays a sting, runs the modal loop and returns
 * the result stored by the okay or cancel path. The constructor fills in captions, thumbnails and
 * the description background, then resizes the dialog by the net height change of its text rows
 * and its location row. The location button toggles a camera view of the map-tag target through
 * ShowSelected. That view suspends the dialog's modal state and hides the game UI until it is
 * toggled back or the dialog ends in OnEnd.
 */
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    public class OpportunityDialog : ModalDialog
    {
        public enum DescriptionBackgroundType
        {
            NotSet,
            StaticBackground,
            ThoughtBalloon,
            SpeechBalloon,
            ThoughtBalloonWithNoSourceThumbnail
        }

        private enum ControlIDs
        {
            Text = 1,
            Okay = 2,
            Cancel = 3,
            Icon = 4,
            Description = 5,
            SimImage = 6,
            SimText = 7,
            ThoughtBG = 8,
            SpeechBG = 9,
            StaticBG = 10,
            DescriptionScrollwindow = 11,
            IconBG = 12,
            ScrollWindowAreaHolderWithThumb = 13,
            ScrollWindowAreaHolderWithoutThumb = 14,
            ObjectiveText = 15,
            RewardText = 16,
            ButtonBuffer = 17,
            LocationButton = 18,
            ConfirmText = 19,
            ScrollWindow = 20,
            RewardTextTitle = 21
        }

        public enum OpportunityType
        {
            Opportunity,
            Adventure,
            Case,
            Renovation,
            SkillBasedCareer,
            FreeVacation
        }

        public struct MaptagObjectInfo
        {
            public ObjectGuid mObjectGuid;
            public IMapTag mMapTag;
            public ulong mLotId;
            public ulong mHouseholdLotId;
        }

        private const string kLayoutName = "OpportunityConfirmDialog";

        private const int kWinExportID = 0x10000;

        /// <summary>
        /// Only one dialog exists at a time. Show sets it, keeps it while the modal loop runs and
        /// clears it afterwards, and the static map-tag queries read it.
        /// </summary>
        private static OpportunityDialog sDialog;
        /// <summary>
        /// True while the location view is shown. It is set at the end of ShowSelected and read by
        /// IsShowingMaptags and OnEnd.
        /// </summary>
        private static bool sShowingSelected;
        /// <summary>
        /// Opportunity thumbnail kept from the constructor so BeginZoop can glide it to the
        /// opportunities tab.
        /// </summary>
        private UIImage mIconImage;
        private bool mResult;
        /// <summary>
        /// Camera pose saved when the location view opens and lerped back to when it closes.
        /// </summary>
        private float mPrevPitch;
        private float mPrevYaw;
        private Vector3 mPrevPosition;
        private float mPrevZoom;
        private bool mWasMapviewEnabled;
        private MaptagObjectInfo mMapTagObject;

        public static bool Show(ThumbnailKey imageKey, ObjectGuid simGuid, ObjectGuid sourceSimGuid, string simName, OpportunityType oppType, string caption, string description, string objective, string reward, MaptagObjectInfo mapTagObject, bool noEnabled, DescriptionBackgroundType backgroundType)
        {
            return Show(imageKey, simGuid, sourceSimGuid, simName, oppType, caption, description, objective, reward, mapTagObject, noEnabled, backgroundType, false, false);
        }

        /// <summary>
        /// Returns false without showing anything when modal dialogs are disabled or another
        /// opportunity dialog still has its window. A leftover instance whose window is gone is
        /// disposed and replaced.
        /// </summary>
        public static bool Show(ThumbnailKey imageKey, ObjectGuid simGuid, ObjectGuid sourceSimGuid, string simName, OpportunityType oppType, string caption, string description, string objective, string reward, MaptagObjectInfo mapTagObject, bool noEnabled, DescriptionBackgroundType backgroundType, bool isFemale, bool disableLocationButton)
        {
            if (!ModalDialog.EnableModalDialogs)
            {
                return false;
            }
            if (sDialog != null)
            {
                if (sDialog.ModalDialogWindow != null)
                {
                    return false;
                }
                sDialog.Dispose();
                sDialog = null;
            }
            sDialog = new OpportunityDialog(imageKey, simGuid, sourceSimGuid, simName, oppType, caption, description, objective, reward, mapTagObject, noEnabled, backgroundType, isFemale, disableLocationButton);
            Audio.StartSound("sting_opp_presented");
            // The result is read after StartModal returns, so the okay or cancel path must have
            // set mResult before the dialog ends.
            sDialog.StartModal();
            bool mResult = sDialog.mResult;
            sDialog.Dispose();
            sDialog = null;
            return mResult;
        }

        public static bool IsShowingMaptags()
        {
            return sDialog != null && sShowingSelected && sDialog.mMapTagObject.mMapTag != null;
        }

        /// <summary>
        /// Reads sDialog without a null check, so it needs an open dialog. IsShowingMaptags reports
        /// whether there is one, with a map tag set and the location view shown.
        /// </summary>
        public static List<IMapTag> GetCurrentMapTags()
        {
            return new List<IMapTag> { sDialog.mMapTagObject.mMapTag };
        }

        /// <summary>
        /// All setup runs only when the base class produced a window from the layout. Otherwise the
        /// dialog has no controls and mResult stays false.
        /// </summary>
        private OpportunityDialog(ThumbnailKey imageKey, ObjectGuid simGuid, ObjectGuid sourceSimGuid, string simName, OpportunityType oppType, string caption, string description, string objective, string reward, MaptagObjectInfo mapTagObject, bool noEnabled, DescriptionBackgroundType backgroundType, bool isFemale, bool disableLocationButton) : base(kLayoutName, kWinExportID, true, PauseMode.PauseSimulator, null)
        {
            if (mModalDialogWindow != null)
            {
                UIImage thumbnailImage = null;
                // Thumbnail source: an invalid key gives no image, a key whose description
                // instance id is zero is fetched as a thumbnail, and any other key loads its
                // description resource as an image.
                if (imageKey == ThumbnailKey.kInvalidThumbnailKey)
                {
                    thumbnailImage = null;
                }
                else if (imageKey.mDescKey.InstanceId == 0uL)
                {
                    thumbnailImage = UIManager.GetThumbnailImage(imageKey);
                }
                else
                {
                    thumbnailImage = UIManager.LoadUIImage(imageKey.mDescKey);
                }
                if (thumbnailImage != null)
                {
                    mIconImage = thumbnailImage;
                }
                if (simGuid != ObjectGuid.InvalidObjectGuid)
                {
                    ThumbnailKey thumbnailForGameObject = Responder.Instance.HudModel.GetThumbnailForGameObject(simGuid);
                    thumbnailForGameObject.mCamera = default(ThumbnailCamera);
                    Window simImage = mModalDialogWindow.GetChildByID(6u, true) as Window;
                    ImageDrawable imageDrawable = simImage.Drawable as ImageDrawable;
                    imageDrawable.Image = UIManager.GetThumbnailImage(thumbnailForGameObject);
                    simImage.Invalidate();
                }
                // The source sim's picture fills the icon slot unless there is no source or the
                // thought-balloon-without-thumbnail style is asked for. In either of those cases
                // the icon's background frame is hidden.
                if (sourceSimGuid != ObjectGuid.InvalidObjectGuid && backgroundType != DescriptionBackgroundType.ThoughtBalloonWithNoSourceThumbnail)
                {
                    ThumbnailKey sourceThumbnailKey = Responder.Instance.HudModel.GetThumbnailForGameObject(sourceSimGuid);
                    sourceThumbnailKey.mCamera = default(ThumbnailCamera);
                    Window iconWindow = mModalDialogWindow.GetChildByID(4u, true) as Window;
                    ImageDrawable iconDrawable = iconWindow.Drawable as ImageDrawable;
                    iconDrawable.Image = UIManager.GetThumbnailImage(sourceThumbnailKey);
                    iconWindow.Invalidate();
                }
                else
                {
                    Window iconBackground = mModalDialogWindow.GetChildByID(12u, true) as Window;
                    iconBackground.Visible = false;
                }
                Text text = mModalDialogWindow.GetChildByID(1u, true) as Text;
                if (text != null)
                {
                    text.Caption = caption;
                }
                text = (mModalDialogWindow.GetChildByID(7u, true) as Text);
                // Skill-based career offers leave the for-sim line at its layout text.
                if (text != null && oppType != OpportunityType.SkillBasedCareer)
                {
                    text.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/OpportunityConfirmDialog:ForSim", new object[]
                    {
                        simName
                    });
                }
                ScrollWindow scrollWindow = mModalDialogWindow.GetChildByID(20u, true) as ScrollWindow;
                if (scrollWindow != null)
                {
                    WindowBase areaHolder;
                    WindowBase background;
                    // Picks the holder area the description scrolls in and the background shown
                    // behind it. With NotSet, no source sim (and not a skill-based career) gives
                    // the wide holder with the static background; a source equal to the sim gives
                    // a thought balloon; any other source gives a speech balloon. An explicit type
                    // maps directly, and StaticBackground uses the wide holder.
                    if (backgroundType == DescriptionBackgroundType.NotSet)
                    {
                        if (sourceSimGuid == ObjectGuid.InvalidObjectGuid && oppType != OpportunityType.SkillBasedCareer)
                        {
                            areaHolder = mModalDialogWindow.GetChildByID(14u, true);
                            background = mModalDialogWindow.GetChildByID(10u, true);
                        }
                        else
                        {
                            if (sourceSimGuid == simGuid)
                            {
                                areaHolder = mModalDialogWindow.GetChildByID(13u, true);
                                background = mModalDialogWindow.GetChildByID(8u, true);
                            }
                            else
                            {
                                areaHolder = mModalDialogWindow.GetChildByID(13u, true);
                                background = mModalDialogWindow.GetChildByID(9u, true);
                            }
                        }
                    }
                    else
                    {
                        if (backgroundType == DescriptionBackgroundType.SpeechBalloon)
                        {
                            areaHolder = mModalDialogWindow.GetChildByID(13u, true);
                            background = mModalDialogWindow.GetChildByID(9u, true);
                        }
                        else
                        {
                            if (backgroundType == DescriptionBackgroundType.ThoughtBalloon || backgroundType == DescriptionBackgroundType.ThoughtBalloonWithNoSourceThumbnail)
                            {
                                areaHolder = mModalDialogWindow.GetChildByID(13u, true);
                                background = mModalDialogWindow.GetChildByID(8u, true);
                            }
                            else
                            {
                                areaHolder = mModalDialogWindow.GetChildByID(14u, true);
                                background = mModalDialogWindow.GetChildByID(10u, true);
                            }
                        }
                    }
                    if (areaHolder != null)
                    {
                        // The scroll window takes the holder's rectangle, so its size follows
                        // whether a source thumbnail sits beside it.
                        scrollWindow.Area = areaHolder.Area;
                    }
                    if (background != null)
                    {
                        background.Visible = true;
                    }
                    Text descriptionText = mModalDialogWindow.GetChildByID(5u, true) as Text;
                    if (descriptionText != null)
                    {
                        descriptionText.Caption = description;
                        // The description grows to fit its text before the scroll window updates
                        // its scrollbars for the new content.
                        descriptionText.AutoSize(true);
                    }
                    scrollWindow.Update();
                }
                // Running total of how much the objective, reward and location rows grow or
                // shrink. The dialog height is adjusted by it once all rows are set.
                float heightDelta = 0f;
                Text objectiveText = mModalDialogWindow.GetChildByID(15u, true) as Text;
                // Renovation and free-vacation objectives are shown as given, and the other types
                // wrap the objective in a localized template.
                switch (oppType)
                {
                    case OpportunityType.Renovation:
                    case OpportunityType.FreeVacation:
                        objectiveText.Caption = objective;
                        break;
                    case OpportunityType.SkillBasedCareer:
                        objectiveText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/OpportunityConfirmDialog:CareerDescription", new object[]
                        {
                            objective
                        });
                        break;
                    default:
                        objectiveText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/OpportunityConfirmDialog:ObjectiveText", new object[]
                        {
                            objective
                        });
                        break;
                }
                heightDelta += DeltaSize(objectiveText);
                Text rewardText = mModalDialogWindow.GetChildByID(16u, true) as Text;
                Text rewardTitleText = mModalDialogWindow.GetChildByID(21u, true) as Text;
                // These three types drop the reward title: its caption is cleared, and its height
                // (for example 20) is collapsed to 0 and subtracted from the total.
                switch (oppType)
                {
                    case OpportunityType.Renovation:
                    case OpportunityType.SkillBasedCareer:
                    case OpportunityType.FreeVacation:
                        rewardText.Caption = reward;
                        rewardTitleText.Caption = "";
                        {
                            Rect area = rewardTitleText.Area;
                            heightDelta -= area.Height;
                            area.Height = 0f;
                            rewardTitleText.Area = area;
                        }
                        break;
                    default:
                        rewardTitleText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/OpportunityConfirmDialog:RewardTitle", new object[0]);
                        rewardText.Caption = reward;
                        break;
                }
                heightDelta += DeltaSize(rewardText);
                Button locationButton = mModalDialogWindow.GetChildByID(18u, true) as Button;
                // With no map-tag object, or when the button is disabled by the caller, the
                // location button is hidden and the height of its buffer row is taken off the
                // dialog. Otherwise the map-tag info is kept for ShowSelected and the map-tag
                // queries.
                if (mapTagObject.mObjectGuid == ObjectGuid.InvalidObjectGuid || disableLocationButton)
                {
                    locationButton.Visible = false;
                    WindowBase child = mModalDialogWindow.GetChildByID(17u, true);
                    heightDelta -= child.Area.Height;
                }
                else
                {
                    locationButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnLocationButtonClick);
                    mMapTagObject = mapTagObject;
                }
                // Example: the objective grows by 30, the reward title collapses by 20 and a
                // 40-high button row is removed, so a dialog 400 high becomes 370.
                Rect area2 = mModalDialogWindow.Area;
                area2.Height += heightDelta;
                mModalDialogWindow.Area = area2;
                Text confirmText = mModalDialogWindow.GetChildByID(19u, true) as Text;
                // Each type gets its own confirmation line. The skill-based career and free
                // vacation lines also pass the sim's gender to the localizer.
                switch (oppType)
                {
                    case OpportunityType.Adventure:
                        confirmText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/OpportunityConfirmDialog:ConfirmAdventure", new object[0]);
                        break;
                    case OpportunityType.Opportunity:
                        confirmText.Caption = Responder.Instance.LocalizationModel.LocalizeString(16118722810333272253ul);
                        break;
                    case OpportunityType.Case:
                        confirmText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/OpportunityConfirmDialog:ConfirmCase", new object[0]);
                        break;
                    case OpportunityType.Renovation:
                        confirmText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/OpportunityConfirmDialog:ConfirmRenovation", new object[0]);
                        break;
                    case OpportunityType.SkillBasedCareer:
                        confirmText.Caption = Responder.Instance.LocalizationModel.LocalizeString(isFemale, "Ui/Caption/OpportunityConfirmDialog:ConfirmSkillBasedCareer", new object[0]);
                        break;
                    case OpportunityType.FreeVacation:
                        confirmText.Caption = Responder.Instance.LocalizationModel.LocalizeString(isFemale, "Ui/Caption/OpportunityConfirmDialog:FreeVacation", new object[0]);
                        break;
                }
                Button okayButton = mModalDialogWindow.GetChildByID(2u, false) as Button;
                if (okayButton != null)
                {
                    okayButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnButtonClick);
                }
                Button cancelButton = mModalDialogWindow.GetChildByID(3u, false) as Button;
                if (cancelButton != null)
                {
                    cancelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnButtonClick);
                    // The cancel button is enabled only when noEnabled is true.
                    cancelButton.Enabled = noEnabled;
                }
                // Tells the base dialog which buttons count as okay and cancel, and makes okay the
                // default selection.
                OkayID = 2u;
                CancelID = 3u;
                SelectedID = 2u;
                UIManager.SetOverrideCursor(95342848u);
                // Saving is disabled while the dialog is open, and OnEnd turns it back on.
                Responder.Instance.OptionsModel.UIDisableSave = true;
                mModalDialogWindow.Visible = true;
            }
        }

        /// <summary>
        /// Only the okay button accepts and starts the icon glide; any other button ID declines.
        /// </summary>
        private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (eventArgs.ButtonID == 2u)
            {
                mResult = true;
                eventArgs.Handled = true;
                BeginZoop();
                EndDialog(2u);
                return;
            }
            mResult = false;
            eventArgs.Handled = true;
            EndDialog(3u);
        }

        /// <summary>
        /// The button's Selected state after the click decides the direction. Selected opens the
        /// location view and switches the caption to return-to-sim; unselected closes the view and
        /// restores the see-location caption.
        /// </summary>
        private void OnLocationButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button button = sender as Button;
            bool selected = button.Selected;
            ShowSelected(selected);
            if (selected)
            {
                button.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/OpportunityConfirmDialog:ReturnToSim", new object[0]);
            }
            else
            {
                button.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CareerSelection:SeeLocation", new object[0]);
            }
            eventArgs.Handled = true;
        }

        private void ShowSelected(bool selected)
        {
            // Saves the camera pose, then aims the camera at the household lot if one is set, else
            // the lot, else locks onto the object. ulong.MaxValue in a lot field sends the choice
            // on to the next option.
            if (selected)
            {
                mPrevPitch = CameraController.GetPitchDegrees();
                mPrevYaw = CameraController.GetYawDegrees();
                mPrevPosition = CameraController.GetTarget();
                mPrevZoom = CameraController.GetZoom();
                mWasMapviewEnabled = UIManager.GetSceneWindow().MapViewModeEnabled;
                if (mMapTagObject.mHouseholdLotId != 18446744073709551615uL)
                {
                    CameraController.Unlock();
                    CameraController.TetherToLot(mMapTagObject.mHouseholdLotId);
                }
                else
                {
                    if (mMapTagObject.mLotId != 18446744073709551615uL)
                    {
                        CameraController.Unlock();
                        CameraController.TetherToLot(mMapTagObject.mLotId);
                    }
                    else
                    {
                        CameraController.Lock(mMapTagObject.mObjectGuid, Vector3.Zero, -100f, -100f, -100f, 1f);
                    }
                }
                CameraController.EnableMapViewMode();
            }
            else
            {
                // Releases the camera the same way it was attached, untethering for either lot and
                // unlocking for an object lock, then lerps back to the saved pose.
                if (mMapTagObject.mHouseholdLotId != 18446744073709551615uL || mMapTagObject.mLotId != 18446744073709551615uL)
                {
                    CameraController.Untether();
                }
                else
                {
                    CameraController.Unlock();
                }
                CameraController.RequestLerpToTarget(mPrevPosition, 1f, true);
                CameraController.RequestLerpToZoomAndRotation(mPrevZoom, mPrevPitch, mPrevYaw, 1f);
            }
            // Opening the view turns the scene window's map-view flag off, and closing it restores
            // the flag saved when the view opened.
            if (selected)
            {
                UIManager.GetSceneWindow().MapViewModeEnabled = false;
            }
            else
            {
                UIManager.GetSceneWindow().MapViewModeEnabled = mWasMapviewEnabled;
            }
            // While the location shows, the background is not darkened, the listed game UI windows
            // are hidden, the border buttons are disabled and the dialog's modal state is ended.
            // Closing the view reverses each step, and begins the modal state again only when the
            // dialog is not already the modal window.
            UIManager.DarkenBackground(!selected);
            SetGameUIVisibility(!selected);
            BorderTreatmentsController.SetButtonEnabled(!selected);
            WindowBase modalWindow = UIManager.GetModalWindow();
            if (selected && modalWindow == mModalDialogWindow)
            {
                UIManager.EndModal(mModalDialogWindow);
            }
            else
            {
                if (modalWindow != mModalDialogWindow)
                {
                    UIManager.BeginModal(mModalDialogWindow);
                }
            }
            Responder.Instance.HudModel.RefreshMapTags();
            sShowingSelected = selected;
        }

        /// <summary>
        /// Accepting through the base dialog's trigger does the same as clicking okay.
        /// </summary>
        public override void OnTriggerOk()
        {
            mResult = true;
            BeginZoop();
            EndDialog(2u);
        }

        public override void OnTriggerCancel()
        {
            mResult = false;
            EndDialog(3u);
        }

        /// <summary>
        /// Runs only when an info-state panel is open. The icon ends 10 to the right of the
        /// opportunities tab and starts 50 above that point: a tab at (400, 700) gives an end of
        /// (410, 700) and a start of (410, 650). The thumbnail is passed with no image, no tag or
        /// callback, and fade-in on.
        /// </summary>
        private void BeginZoop()
        {
            if (HudController.InfoState != InfoState.None)
            {
                Vector2 globalPositionForInfoStateTab = Navigation.Instance.GetGlobalPositionForInfoStateTab(InfoState.Opportunities);
                globalPositionForInfoStateTab.x += 10f;
                Vector2 startPt = new Vector2(globalPositionForInfoStateTab.x, globalPositionForInfoStateTab.y - 50f);
                UIManager.LoadUIImage(ResourceKey.CreatePNGKey("aj_i_coins", 0u));
                IconZoop.Zoop(null, mIconImage, startPt, globalPositionForInfoStateTab, false, null, null, true);
            }
        }

        /// <summary>
        /// Returns how much a text control's height changes when sized to its caption. An empty
        /// caption collapses the control to zero height and returns minus the old height, for
        /// example -20 for a 20-high control. Otherwise a control that grows from 20 to 50 returns
        /// 30.
        /// </summary>
        private float DeltaSize(Text text)
        {
            Rect area = text.Area;
            text.AutoSize(true);
            if (string.IsNullOrEmpty(text.Caption))
            {
                float height = area.Height;
                area.Height = 0f;
                text.Area = area;
                return -height;
            }
            return text.Area.Height - area.Height;
        }

        /// <summary>
        /// Shows or hides six fixed windows under the top UI window, and each lookup assumes its
        /// child exists.
        /// </summary>
        private void SetGameUIVisibility(bool visible)
        {
            UIManager.GetUITopWindow().GetChildByID(57857282u, true).Visible = visible;
            UIManager.GetUITopWindow().GetChildByID(57857283u, true).Visible = visible;
            UIManager.GetUITopWindow().GetChildByID(57857291u, true).Visible = visible;
            UIManager.GetUITopWindow().GetChildByID(57857293u, true).Visible = visible;
            UIManager.GetUITopWindow().GetChildByID(57857296u, true).Visible = visible;
            UIManager.GetUITopWindow().GetChildByID(57857295u, true).Visible = visible;
        }

        /// <summary>
        /// The modal loop stops only if OnEnd allows it.
        /// </summary>
        protected override void EndDialog(uint endID)
        {
            if (OnEnd(endID))
            {
                StopModal();
            }
        }

        /// <summary>
        /// Undoes the dialog's changes to the game. It closes the location view first so the camera
        /// and map view are restored, then re-enables saving, clears the darkening and shows the
        /// game UI and border buttons. It ends the modal state if the dialog still holds it, hides
        /// the pie menu and resets the cursor before the base class decides whether to end.
        /// </summary>
        protected override bool OnEnd(uint endID)
        {
            if (sShowingSelected)
            {
                ShowSelected(false);
            }
            Responder.Instance.OptionsModel.UIDisableSave = false;
            UIManager.DarkenBackground(false);
            SetGameUIVisibility(true);
            BorderTreatmentsController.SetButtonEnabled(true);
            WindowBase modalWindow = UIManager.GetModalWindow();
            if (modalWindow == mModalDialogWindow)
            {
                UIManager.EndModal(mModalDialogWindow);
            }
            PieMenu.Hide();
            UIManager.SetOverrideCursor(0u);
            return base.OnEnd(endID);
        }
    }
}
