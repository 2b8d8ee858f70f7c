using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.Hud;

namespace Sims3.UI
{
    /// <summary>
    /// Map tag picker dialog used for the phone's Call Invite to Lot function.
    /// </summary>
    public class MapTagPickerDialog : ModalDialog
    {
        protected const string kLayoutName = "MapTagPickerDialog";
        private const int kWinExportID = 1;

        private enum ControlIDs : uint
        {
            //Indirect Controls
            CancelButton    = 0xAF201,
            CancelSelectionButton = 0xAF202,
            //Need Indirect Button IDs
            CameraRotateLeft = 0xAF301,
            CameraRotateRight = 0xAF302,
            CameraZoomOut = 0xAF303,
            CameraZoomIn = 0xAF304,
            CameraPitchUp = 0xAF305,
            CameraPitchDown = 0xAF306,

            //Direct Controls
            TitleText = 0x6A1BA70,
            ConfirmText = 0x6A1BA71,
            NameText    = 0x6A1BA72,
            ConfirmPanel = 0x6A1BA73,
            Thumbnail = 0x6A1BA74,
            ConfirmButton = 0x6A1BA75,
            DescriptionBackground = 0x6A1BA76,
            AddressText = 0x6A1BA77,
            PriceText = 0x6A1BA78,
            DescriptionText = 0x6A1BA79,
            ExclusiveAccessCheckBox = 0x6A1BA7F,
            ConfirmHotspot = 0x6A1BA7A,
            DescriptionHot = 0x6A1BA7B,
            HouseholdFundsText  = 0x6A1BA7C,
            AutosizeBaseControllerMainData   = 0x6A1BA7D,

            TextAreaPanel = 0x6A1BA80,
            DescriptionTextAreaMimic = 0x6A1BA81,
        }

        private enum PuckControlIDs : uint
        {
			Base = 0xAF000
        }

        [Tunable, TunableComment("Zoom Tick amount.")]
        internal static int kZoomIncrement = 10;
        [Tunable, TunableComment("Pitch Tick amount.")]
        internal static int kPitchIncrement = 10;
        [Tunable, TunableComment("Yaw Tick amount.")]
        internal static int kYawIncrement = 45;
        [Tunable, TunableComment("Time to determine a click (in seconds).")]
        internal static float kClickTime = 0.3f;
        [Tunable, TunableComment("Camera Lerp time on click (in seconds)")]
        internal static float kLerpTime = 0.5f;

        private static MapTagPickerDialog sDialog = null;

        private Button mCancelButton = null;
        private Text mConfirmText = null;
        private Text mNameText = null;
        private Text mAddressText = null;
        private Text mPriceText = null;
        private Text mHouseholdFundsText = null;
        private Text mDescriptionText = null;
        private Window mConfirmWindow = null;
        private WindowBase mDescriptionBackground = null;
        private Window mThumbWindow = null;
        private Button mConfirmButton = null;
        private Button mExclusiveAccessButton = null;
        private WindowBase mTextAreaPanel = null;
        private WindowBase mDescriptionTextAreaMimic = null;
        private float mDescriptionTextHeightDefault = 0.0f;

        private float mPrevPitch;
        private float mPrevYaw;
        private Vector3 mPrevPosition;
        private float mPrevZoom;
        private float mNameOriginalYPos;

        private PuckController mPuckController = null;

        private List<IMapTagPickerInfo> mMapTagPickerInfos = null;
        private IMapTagPickerInfo mResult = null;
        private bool mHasExclusiveAccess = false;
        private bool mbForceShowCost;
        private bool mbToggleForwardingEventsToGame = true; // usually do, but additional dialogs that push on top may not be able to, because they'd undo what the parent did.
        private float mExclusivityMultiplier = 0;

        private string mConfirmTextString = null;
        private string mAlternateConfirmTextString = null;

        AutosizeBaseController mAutoSizeBaseController  = null;

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="mapTagPickerInfos">The picker info containing the maptags info.</param>
        /// <param name="titleText">The title of the dialog.</param>
        /// <param name="confirmText">The text that appears in the field that would normally hold the name if the tag was selected.</param>
        /// <returns>The IMapTagPickerInfo passed in, or null if it was cancelled.</returns>
        public static IMapTagPickerInfo Show(List<IMapTagPickerInfo> mapTagPickerInfos, string titleText, string confirmText)
        {
			return Show(mapTagPickerInfos, titleText, confirmText, false);
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="mapTagPickerInfos">The picker info containing the maptags info.</param>
        /// <param name="titleText">The title of the dialog.</param>
        /// <param name="confirmText">The text that appears in the field that would normally hold the name if the tag was selected.</param>
        /// <param name="forceShowCost">Whether we should show the cost of the lots or not (if cost is greater than zero).</param>
        /// <returns>The IMapTagPickerInfo passed in, or null if it was cancelled.</returns>
        public static IMapTagPickerInfo Show(List<IMapTagPickerInfo> mapTagPickerInfos, string titleText, string confirmText, bool forceShowCost)
        {
            bool hasExclusiveAccess;
            // A multiplier of 0 hides the exclusive-access checkbox, and the out flag is simply
            // dropped.
            return Show(mapTagPickerInfos, titleText, confirmText, forceShowCost, 0, out hasExclusiveAccess);
        }

        public static IMapTagPickerInfo Show(List<IMapTagPickerInfo> mapTagPickerInfos, string titleText, string confirmText, bool forceShowCost, float exclusivityMultiplier, out bool hasExclusiveAccess)
        {
            // With a multiplier of 0 the exclusive-access checkbox stays hidden. Scene event
            // forwarding is still toggled.
            return Show(mapTagPickerInfos, titleText, confirmText, null, forceShowCost, exclusivityMultiplier, true, out hasExclusiveAccess);
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="mapTagPickerInfos">The picker info containing the maptags info.</param>
        /// <param name="titleText">The title of the dialog.</param>
        /// <param name="confirmText">The text that appears in the field that would normally hold the name if the tag was selected.</param>
        /// <param name="alternateConfirmText">The alternate text that appears in the field that would normally hold the confirm text if the tag was selected.  This will be used if the cost of the lot is zero (and forceShowCost is true).</param>
        /// <param name="forceShowCost">Whether we should show the cost of the lots or not (if cost is greater than zero).</param>
        /// <param name="exclusivityMultiplier">The multiplier to apply to the cost of the lot when the exclusive access checkbox is active, if it's not 0.  If it is 0, then the checkbox won't be shown.</param>
        /// <returns>The IMapTagPickerInfo passed in, or null if it was cancelled.</returns>
        public static IMapTagPickerInfo Show(List<IMapTagPickerInfo> mapTagPickerInfos, string titleText, string confirmText, string alternateConfirmText, bool forceShowCost, float exclusivityMultiplier, bool toggleForwardingEventsToGame, out bool hasExclusiveAccess)
        {
            // The out flag is false on every early return, whether the screen grab is running,
            // modal dialogs are disabled, or another picker is already open.
            hasExclusiveAccess = false;

            PopupMenu.CloseOptions();

            // Prevent dialog display while screen grabbing. (It messes up the output.)
            if (ScreenGrabController.InProgress)
            {
                return null;
            }
            
            // Clear current object.
            UserToolUtils.OnClose();

            Responder.Instance.HudModel.RestoreUIVisibility();
            
            // Only one picker can be open at a time. A nested call while sDialog is set returns
            // null and leaves the caller's state untouched.
            if (EnableModalDialogs && sDialog == null)
            {
                // The map filter is forced to All so every offered tag can be seen. The previous
                // filter is saved and put back once the modal loop returns.
                MapTagFilterType lastFilter = MapViewController.sLastFilterType;
                MapViewController.sLastFilterType = MapTagFilterType.All;
                MapTagController.Instance.MapTagFilter = MapTagFilterType.All;

                sDialog = new MapTagPickerDialog(mapTagPickerInfos, titleText, confirmText, alternateConfirmText, forceShowCost, exclusivityMultiplier, toggleForwardingEventsToGame, PauseMode.PauseSimulator, false);
                // StartModal blocks until EndDialog runs. The result and the exclusive-access flag
                // must be read before sDialog is cleared.
                sDialog.StartModal();
                IMapTagPickerInfo result = sDialog.mResult;
                hasExclusiveAccess = sDialog.mHasExclusiveAccess;
                // Clearing sDialog lets the next Show open a new dialog. It also makes Instance
                // report null once the picker has closed.
                sDialog = null;

                MapViewController.sLastFilterType = lastFilter;

                Responder.Instance.HudModel.RefreshMapTags();
                return result;
            }

            return null;
        }

        /// <param name="mapTagPickerInfos">The picker info containing the maptags info.</param>
        /// <param name="titleText">The title of the dialog.</param>
        /// <param name="confirmText">The text that appears in the field that would normally hold the name if the tag was selected.</param>
        /// <param name="alternateConfirmText">The alternate text that appears in the field that would normally hold the confirm text if the tag was selected.  This will be used if the cost of the lot is zero (and forceShowCost is true).</param>
        /// <param name="forceShowCost">Whether we should show the cost of the lots or not (if cost is greater than zero).</param>
        /// <param name="exclusivityMultiplier">The multiplier to apply to the cost of the lot when the exclusive access checkbox is active.  If it it 0, then the checkbox won't be shown.</param>
        public MapTagPickerDialog(List<IMapTagPickerInfo> mapTagPickerInfos, string titleText, string confirmText, string alternateConfirmText, bool forceShowCost, float exclusivityMultiplier, bool toggleForwardingEventsToGame, PauseMode pauseMode, bool modal)
            : base(kLayoutName, kWinExportID, modal, pauseMode, "MapTagPicker", false, UICategory.Dialogs)
        {
            mEnableBackgroundDarkening = false;
            if (mModalDialogWindow != null)
            {
                mMapTagPickerInfos = mapTagPickerInfos;
                mbForceShowCost = forceShowCost;
                mbToggleForwardingEventsToGame = toggleForwardingEventsToGame;
                mExclusivityMultiplier = exclusivityMultiplier;

                // The puck drives the camera buttons in the layout, starting from
                // PuckControlIDs.Base. The tunables set its step sizes, the click threshold and
                // the lerp time.
                this.mPuckController = new PuckController(); ;
                this.mPuckController.Init(mModalDialogWindow, (uint)PuckControlIDs.Base, false, false,
                    false, true, MapTagPickerDialog.kZoomIncrement, MapTagPickerDialog.kPitchIncrement,
                    MapTagPickerDialog.kYawIncrement, MapTagPickerDialog.kClickTime, MapTagPickerDialog.kLerpTime);

                //Cancel Button appears at top.
                mCancelButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.CancelButton, true) as Button;
                mCancelButton.Click += OnCancelDialogClick;

                //Link::This links to the cancel selection button on the indirect controls
                Button cancelSelectionButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.CancelSelectionButton, true) as Button;
                cancelSelectionButton.Click += OnCancelSelectionClick;

                // The camera pitch, yaw, target and zoom are stored here, but OnEnd never puts
                // these values back.
                mPrevPitch = CameraController.GetPitchDegrees();
                mPrevYaw = CameraController.GetYawDegrees();
                mPrevPosition = CameraController.GetTarget();
                mPrevZoom = CameraController.GetZoom();

                Text mTitleText = mModalDialogWindow.GetChildByID((uint)ControlIDs.TitleText, true) as Text;
                mTitleText.Caption = titleText;

                mConfirmText = mModalDialogWindow.GetChildByID((uint)ControlIDs.ConfirmText, true) as Text;
                mConfirmTextString = confirmText;
                mAlternateConfirmTextString = alternateConfirmText;

                mNameText = mModalDialogWindow.GetChildByID((uint)ControlIDs.NameText, true) as Text;
                // The name's resting Y position is cached so OnMapTagSelect can reset it before
                // each new selection. Without the reset the name would creep down with every pick.
                mNameOriginalYPos = mNameText.Position.y;

                mAddressText = mModalDialogWindow.GetChildByID((uint)ControlIDs.AddressText, true) as Text;
                mPriceText = mModalDialogWindow.GetChildByID((uint)ControlIDs.PriceText, true) as Text;
                mHouseholdFundsText = mModalDialogWindow.GetChildByID((uint)ControlIDs.HouseholdFundsText, true) as Text;
                mDescriptionText = mModalDialogWindow.GetChildByID((uint)ControlIDs.DescriptionText, true) as Text;

                mAutoSizeBaseController = mModalDialogWindow.GetChildByID((uint)ControlIDs.AutosizeBaseControllerMainData, true) as AutosizeBaseController;

                mDescriptionBackground = mModalDialogWindow.GetChildByID((uint)ControlIDs.DescriptionBackground, true);

                mConfirmWindow = (mModalDialogWindow.GetChildByID((uint)ControlIDs.ConfirmPanel, true)) as Window;
                mThumbWindow = (mModalDialogWindow.GetChildByID((uint)ControlIDs.Thumbnail, true)) as Window;

                mConfirmButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.ConfirmButton, true) as Button;
                mConfirmButton.Click += OnConfirmClick;
                // The confirm button serves as both the Okay and the default-selected control of
                // the modal dialog.
                OkayID = mConfirmButton.ID;
                SelectedID = mConfirmButton.ID;

                mExclusiveAccessButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.ExclusiveAccessCheckBox, true) as Button;
                mExclusiveAccessButton.Click += OnExclusiveAccessClick;
                // A multiplier of 0 means no exclusive-access option, so the checkbox is only
                // shown when a multiplier was given.
                mExclusiveAccessButton.Visible = mExclusivityMultiplier != 0;

                mTextAreaPanel = mModalDialogWindow.GetChildByID((uint)ControlIDs.TextAreaPanel, true);
                mDescriptionTextAreaMimic = mModalDialogWindow.GetChildByID((uint)ControlIDs.DescriptionTextAreaMimic, true);
                // The mimic's initial height becomes the lower bound the description area may
                // shrink to in OnMapTagSelect.
                mDescriptionTextHeightDefault = mDescriptionTextAreaMimic.Area.Height;

                // This is run once at setup so the name, background and confirm panel are shifted
                // to fit the wrapped confirm text.
                UpdateConfirmText(mConfirmTextString);

                //Turn off the HUD;
                UIManager.GetUITopWindow().GetChildByID((uint)UIManager.ControlIDs.PreviewBar, true).Visible = false;
                UIManager.GetUITopWindow().GetChildByID((uint)UIManager.ControlIDs.HoverInfo, true).Visible = false;
                mModalDialogWindow.Visible = true;

                SceneMgrWindow sceneMgrWindow = UIManager.GetSceneWindow();
                // Forwarding is only stopped when the caller asked for it. OnEnd checks the same
                // flag, so a stacked dialog does not restart forwarding that its parent stopped.
                if (sceneMgrWindow != null && mbToggleForwardingEventsToGame)
                {
                    sceneMgrWindow.CursorID = 0;
                    sceneMgrWindow.StopForwardingAllEvents();
                }

                //Disable the Motions and zoom ins.
                Responder.Instance.CameraModel.SetCameraView(CameraView.MapView, false);
                Responder.Instance.CameraModel.SuppressZoomIn = true;

                // The map tags are refreshed from a simulator task rather than inline in the
                // constructor. By the time it runs, Instance already points at this dialog.
                Simulator.AddObject(new OneShotFunctionTask(RefreshMaptags));
            }
        }

        public void RefreshMaptags()
        {
            Responder.Instance.HudModel.RefreshMapTags();
        }

        public static MapTagPickerDialog Instance
        {
            get
            {                
                return sDialog;                
            }
        }

        public List<IMapTag> GetCurrentMapTags()
        {
            List<IMapTag> taginfo = new List<IMapTag>();

            // Each picker info is wrapped as a map tag whose selection calls back into
            // OnMapTagSelect. The list is rebuilt on every call.
            foreach (IMapTagPickerInfo info in mMapTagPickerInfos)
            {
                taginfo.Add(new PickerMaptag(info, OnMapTagSelect));                
            }

            return taginfo;
        }

        private void OnCancelDialogClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            this.mResult = null;
            this.EndDialog(eventArgs.ButtonID);
            eventArgs.Handled = true;
        }

        private void OnCancelSelectionClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // This only clears the pending choice and hides the confirm panel. The dialog stays
            // open so the player can pick another lot.
            this.mResult = null;
            this.mConfirmWindow.Visible = false;
        }

        private void OnConfirmClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // mResult keeps whatever tag was last selected, and that tag is what Show returns.
            this.EndDialog(eventArgs.ButtonID);
            eventArgs.Handled = true;
        }

        private void OnExclusiveAccessClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Exclusive pricing only applies when costs are shown. mResult must be set, which
            // holds because the checkbox lives on the confirm panel and that panel only appears
            // after a selection.
            if (mbForceShowCost)
            {
                float cost = mResult.Cost;

                mHasExclusiveAccess = false;
                if (mExclusiveAccessButton.Selected == true)
                {
                    mHasExclusiveAccess = true;
                    // The cost is scaled by the multiplier, then truncated to an int for display.
                    // For example, 150 × 1.5 gives 225. The funds check uses the untruncated
                    // float.
                    cost *= mExclusivityMultiplier;
                }

                UpdatePriceCaption((int)cost);

                int currentFundsValue = Responder.Instance.HudModel.HouseholdFunds;

                // Confirm is disabled whenever the household cannot afford the current price,
                // including the exclusive surcharge.
                mConfirmButton.Enabled = cost <= currentFundsValue;
            }
        }

        private void OnMapTagSelect(IMapTagPickerInfo tagInfo)
        {
            MapTagType tagType = tagInfo.TagType;
            // Unavailable lots are refused with an error sound. In that case mResult and the
            // confirm panel keep their earlier state.
            if (tagType == MapTagType.UnavailableEmptyHouse ||
               tagType == MapTagType.UnavailableEmptyLot ||
               tagType == MapTagType.UnavailableOwnableLot)
            {
                Audio.StartSound("ui_error");
                return;
            }
            else
            {
                Audio.StartSound("ui_hardwindow_open");
            }

            mResult = tagInfo;

            //Updates fields based on tag.
            mNameText.Caption = mResult.LotName;
            // The name is reset to its cached Y position so repeated selections do not add up
            // offsets.
            mNameText.Position = new Vector2(mNameText.Position.x, mNameOriginalYPos);
            mAddressText.Caption = mResult.LotAddress;
            int cost = mResult.Cost;

            // This relies on MapTagType being ordered, with every value from ForSale upward being
            // a for-sale tag. Those tags show a bare price rather than the rental caption.
            if ((int)tagType >= (int)MapTagType.ForSale && cost > 0)
            {
                mPriceText.Caption = UIUtils.FormatMoney(cost);
            }
            else if (mbForceShowCost && cost > 0)
            {
                UpdatePriceCaption(cost);
            }
            else
            {
                mPriceText.Caption = "";
            }

            if (mbForceShowCost)
            {
                if (cost > 0)
                {
                    int currentFundsValue = Responder.Instance.HudModel.HouseholdFunds;

                    // The affordability check here applies the exclusive checkbox's selected
                    // state, so a new selection keeps the exclusive price.
                    float selectedCost = cost;
                    if (mExclusiveAccessButton.Selected == true)
                    {
                        selectedCost *= mExclusivityMultiplier;
                        UpdatePriceCaption((int)selectedCost);
                    }
                    mConfirmButton.Enabled = selectedCost <= currentFundsValue;
                    mHouseholdFundsText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Shopping/Cart:AvailableFunds", UIUtils.FormatMoney(currentFundsValue));
                    mHouseholdFundsText.Visible = true;

                    UpdateConfirmText(mConfirmTextString);
                }
                else
                {
                    mHouseholdFundsText.Caption = "";
                    mHouseholdFundsText.Visible = false;

                    // For a free lot, the alternate confirm text is used only if one was given.
                    // Otherwise the current confirm text is left as it is.
                    if (string.IsNullOrEmpty(mAlternateConfirmTextString) == false)
                    {
                        UpdateConfirmText(mAlternateConfirmTextString);
                    }
                } 
            }

            mAutoSizeBaseController.AutosizeFields();

            mDescriptionText.Caption = mResult.Description ;
            
            // ResizeText returns the change in height. For example, a description that grows from
            // 40 to 70 gives +30, and that amount is added to the confirm panel.
            float resizeDeltaAdjust = ResizeText(mDescriptionText);            

            //ANTI-OverFlow hack on text area height
            float area_height_total = mTextAreaPanel.Area.Height + (mExclusiveAccessButton.Visible ? mExclusiveAccessButton.Area.Height : 0);
            // The height of the text area plus the visible checkbox is clamped to at least the
            // initial mimic height, so the panel never shrinks below its original size.
            if (area_height_total < mDescriptionTextHeightDefault)
            {
                // set to default height as it's too small/too implied
                area_height_total = mDescriptionTextHeightDefault;
            }
            Rect descrAreaRect = mDescriptionTextAreaMimic.Area;
            // The mimic's own height change is added to the same delta, so the confirm panel grows
            // by the sum of both adjustments.
            resizeDeltaAdjust += (area_height_total - descrAreaRect.Height);
            descrAreaRect.Height = area_height_total;
            mDescriptionTextAreaMimic.Area = descrAreaRect;

            Rect confirmWinRect = mConfirmWindow.Area;
            confirmWinRect.Height += resizeDeltaAdjust;
            mConfirmWindow.Area = confirmWinRect;

            // The thumbnail is only set when the window draws an image drawable. Otherwise the old
            // image stays.
            ImageDrawable imagePanel = (mThumbWindow.Drawable as ImageDrawable);
            if (imagePanel != null)
            {
                imagePanel.Image = UIManager.GetThumbnailImage(mResult.Thumbnail);
                mThumbWindow.Invalidate();
            }
            mConfirmWindow.Visible = true;
        }

        protected override bool OnEnd(uint controlID)
        {
            // OnEnd runs once, so the puck is disposed and cleared only here.
            this.mPuckController.Dispose();
            this.mPuckController = null;

            SceneMgrWindow sceneMgrWindow = UIManager.GetSceneWindow();
            // The same flag as in the constructor is used, so forwarding is only restarted if this
            // dialog was the one that stopped it.
            if (sceneMgrWindow != null && mbToggleForwardingEventsToGame)
            {
                sceneMgrWindow.StartForwardingEventsToGame();
            }

            Responder.Instance.CameraModel.SetMotion(MotionFlags.All, false);
            Responder.Instance.CameraModel.SuppressZoomIn = false;
            Responder.Instance.CameraModel.SetCameraView(CameraView.SimView, true);

            //Turn the HUD back on.
            UIManager.GetUITopWindow().GetChildByID((uint)UIManager.ControlIDs.PreviewBar, true).Visible = true;
            UIManager.GetUITopWindow().GetChildByID((uint)UIManager.ControlIDs.HoverInfo, true).Visible = true;

            return true;
        }

        private void UpdateConfirmText(string text)
        {
            mConfirmText.Caption = text;
            float resizeDeltaAdjust = ResizeText(mConfirmText);

            // The name moves down by the confirm text's height change and the confirm panel's top
            // moves up by the same amount, so the space between them stays the same.
            mNameText.Position = new Vector2(mNameText.Position.x, mNameText.Position.y + resizeDeltaAdjust);
            // The cached Y position is updated too. Otherwise OnMapTagSelect would snap the name
            // back to where it was before the confirm text resized.
            mNameOriginalYPos = mNameText.Position.y;

            mDescriptionBackground.Area = new Rect(new Vector2(mDescriptionBackground.Area.TopLeft.x, mDescriptionBackground.Area.TopLeft.y + resizeDeltaAdjust), mDescriptionBackground.Area.BottomRight);
            mConfirmWindow.Area = new Rect(new Vector2(mConfirmWindow.Area.TopLeft.x, mConfirmWindow.Area.TopLeft.y - resizeDeltaAdjust), mConfirmWindow.Area.BottomRight);
            mDescriptionTextAreaMimic.Position = mDescriptionTextAreaMimic.Position + new Vector2(0, resizeDeltaAdjust);
        }

        private void UpdatePriceCaption(int cost)
        {
            mPriceText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Objects/Electronics/Phone/CallInviteToLot:CostToRent") + " " + UIUtils.FormatMoney(cost);
        }
        
        private float GetStartValue(uint id)
        {
            // Unknown ids return -100.
            float startValue = -100;

            ControlIDs controlId = (ControlIDs)id;
            switch (controlId)
            {
                case ControlIDs.CameraZoomIn:
                    startValue = CameraController.GetZoom();
                    break;
                case ControlIDs.CameraZoomOut:
                    startValue = CameraController.GetZoom();
                    break;
                case ControlIDs.CameraRotateLeft:
                    startValue = CameraController.GetYawDegrees();
                    break;
                case ControlIDs.CameraRotateRight:
                    startValue = CameraController.GetYawDegrees();
                    break;
                case ControlIDs.CameraPitchUp:
                    startValue = CameraController.GetPitchDegrees();
                    break;
                case ControlIDs.CameraPitchDown:
                    startValue = CameraController.GetPitchDegrees();
                    break;
                default:
                    break;
            }

            // This relies on the enum order: values above CameraZoomOut are the rotate and pitch
            // controls, whose angles are wrapped by one turn. For example, -30 becomes 330.
            if (id > (uint)ControlIDs.CameraZoomOut)
            {
                if (startValue < 0)
                {
                    startValue += 360;
                }
                else if (startValue > 360.0f)
                {
                    startValue -= 360;
                }
            }

            return startValue;
        }

        private float ResizeText(Text text)
        {
            float prevHeight;
            Rect trueBounds = text.Area;
            prevHeight = trueBounds.Height;

            // Empty text is collapsed to zero height. The returned delta is then minus the old
            // height, so the layout above it closes the gap.
            if (string.IsNullOrEmpty(text.Caption))
            {
                text.Area = new Rect(text.Area.TopLeft, new Vector2(text.Area.BottomRight.x, text.Area.TopLeft.y));

                return -prevHeight;
            }
            else
            {
                // AutoSize changes the area in place. The difference from the earlier height is
                // what callers use to shift the nearby controls.
                text.AutoSize(true);
                return text.Area.Height - prevHeight;
            }
        }
    }
}
