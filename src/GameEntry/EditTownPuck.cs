/*
 * Drives the edit-town control panel: Load builds one shared window from a UI layout, Init finds
 * its child controls and wires their handlers, and Unload detaches those handlers and clears the
 * static instance that the static wizard properties depend on. The tool buttons set the shared
 * EditTownTool.CurrentTool, and OnToolChange copies each tool change back into which button is
 * selected. Leaving edit town, changing households and editing another world run later as one-shot
 * simulator tasks, and mExitingGameEntry lets only one of them be pending at a time.
 * UpdateBackButton chooses which of the two return buttons is shown, and it runs again after tool,
 * map-tag and visibility changes.
 */
using System;
using System.Runtime.CompilerServices;

using Sims3.SimIFace;
using Sims3.UI.Hud;

namespace Sims3.UI.GameEntry
{
    internal class EditTownPuck : Window
    {
        /// <summary>
        /// Signature for CancelClicked subscribers; it takes no arguments, and FireCancelEvent
        /// raises it.
        /// </summary>
        public delegate void CancelClickHandler();

        /// <summary>
        /// The add and remove accessors are synchronized, so they lock on this instance while they
        /// change the mCancelClicked delegate chain.
        /// </summary>
        public event EditTownPuck.CancelClickHandler CancelClicked
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                mCancelClicked += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                mCancelClicked -= value;
            }
        }

        /// <summary>
        /// Child window IDs inside the EditTownPuck layout, cast to uint and passed to GetChildByID
        /// in Init. The camera rotate, zoom and pitch buttons are looked up by literal IDs in Init
        /// instead of through this enum.
        /// </summary>
        private enum ControlIDs : uint
        {
            GameEntryOptionsButton = 1404022018u,
            ToolsWindow = 1404022032u,
            FilterHouseholdsButton = 1404022033u,
            FilterEmptyHousesButton = 1404022034u,
            FilterEmptyLotsButton = 1404022035u,
            FilterCommunityLotsButton = 1404022036u,
            EditTownButtons = 1404022048u,
            MoveRotateButton = 1404022049u,
            BuilldozeButton = 1404022050u,
            BuildButton = 1404022051u,
            DefaultButton = 1404022053u,
            ReturnToLiveButton = 1404022080u,
            ReturnToPlayFlowButton = 1404022081u,
            ChangeSelectedHouseholdButton = 1404022082u,
            LocationChooserWindow = 1404022083u,
            LocationChooserGrid = 1404022084u,
            PlacementText = 1404022085u,
            WizardLocationDialog = 1404022086u,
            WizardLocationText = 1404022087u,
            WizardLocationYes = 1404022088u,
            WizardLocationNo = 1404022089u,
            WizardLocationManual = 1404022090u,
            Background = 1404022064u,
            PloppablesCameraControlWindow = 107546089u,
            EnterNeighborhoodPloppablesButton = 922523399u,
            MainCameraControlWindow = 107546088u
        }

        /// <summary>
        /// Layout that Load loads. Unload shuts it down and disposes it.
        /// </summary>
        private static Layout sLayout = null;

        /// <summary>
        /// The one live panel, or null before Load or after Unload. The static properties below
        /// dereference it without a null check, so they need Load to have succeeded first.
        /// </summary>
        private static EditTownPuck sInstance = null;

        /// <summary>
        /// Edit-town model taken from Responder in the constructor. It answers world, household and
        /// wizard-flow questions and raises MapTagsChanged.
        /// </summary>
        private IEditTownModel mModel;

        private Button mGameEntryOptionsButton;

        private Button mEnterNeighborhoodPloppablesButton;

        private Window mNeighborhoodPloppablesCameraControlWindow;

        private Button mCameraRotateLeft;

        private Button mCameraRotateRight;

        private Button mCameraZoomOut;

        private Button mCameraZoomIn;

        private Button mCameraPitchUp;

        private Button mCameraPitchDown;

        private Window mMainCameraControlWindow;

        private Button mCameraRotateLeftBig;

        private Button mCameraRotateRightBig;

        private Window mEditTownButtons;

        private Button mMoveRotateButton;

        private Button mBulldozeButton;

        private Button mBuildButton;

        private Button mDefaultButton;

        private Button mReturnToLiveButton;

        private Button mReturnToPlayFlowButton;

        private Button mChangeSelectedHouseholdButton;

        private Window mBackground;

        /// <summary>
        /// Delegate chain behind the CancelClicked event. It is null while nothing is subscribed.
        /// </summary>
        private EditTownPuck.CancelClickHandler mCancelClicked;

        /// <summary>
        /// Shared puck helper that shows the options menu and handles camera button presses. It is
        /// created in Init and released in Dispose.
        /// </summary>
        private PuckCommon mPuckCommon;

        private Text mPlacementText;

        private WindowBase mWizardLocationDialog;

        private Text mWizardLocationText;

        /// <summary>
        /// Guard set when a world switch or an exit task is queued and cleared at the end of that
        /// task, whatever its outcome. While it is set, further clicks on the return buttons or
        /// world tiles are ignored.
        /// </summary>
        private bool mExitingGameEntry;

        /// <summary>
        /// True between EnterNeighborhoodPloppablesMode and ExitNeighborhoodPloppablesMode. Both
        /// methods check it, so repeated calls do nothing.
        /// </summary>
        private bool mIsInPloppablesMode;

        /// <summary>
        /// Loads the layout into the GameEntry UI category and takes the window with export ID 1 as
        /// the instance. If that window is not an EditTownPuck, the as-cast leaves sInstance null.
        /// </summary>
        internal static void Load()
        {
            ResourceKey resourceKey = ResourceKey.CreateUILayoutKey("EditTownPuck", 0);
            sLayout = UIManager.LoadLayoutAndAddToWindow(resourceKey, UICategory.GameEntry);
            WindowBase windowByExportID = sLayout.GetWindowByExportID(1);
            sInstance = windowByExportID as EditTownPuck;
        }

        /// <summary>
        /// Detaches the tool-change, map-tag and visibility handlers from the instance, hides it,
        /// then shuts down and disposes the layout. Each half is skipped when its static is already
        /// null, so calling this twice does nothing the second time.
        /// </summary>
        internal static void Unload()
        {
            if (EditTownPuck.sInstance != null) {
                EditTownTool.ToolChanged -= new EditTownToolChange(EditTownPuck.sInstance.OnToolChange);
                EditTownPuck.sInstance.mModel.MapTagsChanged -= new EventHandler(EditTownPuck.sInstance.OnMapTagsChanged);
                EditTownPuck.sInstance.VisibilityChange -= new UIEventHandler<UIVisibilityChangeEventArgs>(EditTownPuck.sInstance.OnVisibilityChange);
                EditTownPuck.sInstance.Visible = false;
                EditTownPuck.sInstance = null;
            }
            if (EditTownPuck.sLayout != null) {
                EditTownPuck.sLayout.Shutdown();
                EditTownPuck.sLayout.Dispose();
                EditTownPuck.sLayout = null;
            }
        }

        /// <summary>
        /// Sets the text of the wizard location dialog. It needs a loaded instance.
        /// </summary>
        internal static string WizardPlacementText
        {
            set
            {
                EditTownPuck.sInstance.mWizardLocationText.Caption = value;
            }
        }

        /// <summary>
        /// Showing the wizard dialog disables the tool and ploppables buttons, and hiding it
        /// enables them again. The change-household button is enabled only if the dialog is hidden,
        /// the world is not travel-based, the current world is active, and the game is not in
        /// edit-in-game-from-WB mode. These are the same conditions UpdateBackButton and
        /// SetPlacementCaption check.
        /// </summary>
        internal static bool WizardPlacementVisible
        {
            set
            {
                EditTownPuck.sInstance.mWizardLocationDialog.Visible = value;
                EditTownPuck.sInstance.mBulldozeButton.Enabled = !value;
                EditTownPuck.sInstance.mDefaultButton.Enabled = !value;
                EditTownPuck.sInstance.mBuildButton.Enabled = !value;
                EditTownPuck.sInstance.mMoveRotateButton.Enabled = !value;
                EditTownPuck.sInstance.mEnterNeighborhoodPloppablesButton.Enabled = !value;
                EditTownPuck.sInstance.mChangeSelectedHouseholdButton.Enabled = !value && !GameUtils.IsAnyTravelBasedWorld() && EditTownPuck.sInstance.mModel.IsCurrentWorldActive() && !World.IsEditInGameFromWBMode();
            }
        }

        internal static EditTownPuck Instance
        {
            get
            {
                return EditTownPuck.sInstance;
            }
        }

        /// <summary>
        /// Read-only view of the exit guard, so other code can see whether a transition is pending.
        /// </summary>
        public bool ExitingGameEntry
        {
            get
            {
                return mExitingGameEntry;
            }
        }

        public bool IsInPloppablesMode
        {
            get
            {
                return mIsInPloppablesMode;
            }
        }

        /// <summary>
        /// The window starts hidden, and Init makes it visible at its end. Responder.Instance must
        /// already exist here, because the model is read from it.
        /// </summary>
        public EditTownPuck(uint winHandle)
            : base(winHandle)
        {
            Visible = false;
            mModel = Responder.Instance.EditTownModel;
        }

        /// <summary>
        /// Finds every control, sets the change-household button and the return caption for the
        /// current world, registers all handlers, fills the location chooser, and only then shows
        /// the window. Because it shows the window last, no handler can fire against a field that
        /// has not been assigned yet.
        /// </summary>
        public override void Init()
        {
            mPuckCommon = new PuckCommon();
            mGameEntryOptionsButton = (GetChildByID((uint)ControlIDs.GameEntryOptionsButton, true) as Button);
            mEnterNeighborhoodPloppablesButton = (GetChildByID((uint)ControlIDs.EnterNeighborhoodPloppablesButton, true) as Button);
            mNeighborhoodPloppablesCameraControlWindow = (GetChildByID((uint)ControlIDs.PloppablesCameraControlWindow, true) as Window);
            // The camera buttons use literal child IDs that are not in ControlIDs. All eight are
            // sent to the same PuckCommon mouse handlers further down.
            mCameraRotateLeft = (GetChildByID(4188667904u, true) as Button);
            mCameraRotateRight = (GetChildByID(4188667905u, true) as Button);
            mCameraZoomOut = (GetChildByID(4188667906u, true) as Button);
            mCameraZoomIn = (GetChildByID(4188667907u, true) as Button);
            mCameraPitchUp = (GetChildByID(4188667908u, true) as Button);
            mCameraPitchDown = (GetChildByID(4188667909u, true) as Button);
            mMainCameraControlWindow = (GetChildByID((uint)ControlIDs.MainCameraControlWindow, true) as Window);
            mCameraRotateLeftBig = (GetChildByID(4188667910u, true) as Button);
            mCameraRotateRightBig = (GetChildByID(4188667911u, true) as Button);
            mEditTownButtons = (GetChildByID((uint)ControlIDs.EditTownButtons, true) as Window);
            mMoveRotateButton = (GetChildByID((uint)ControlIDs.MoveRotateButton, true) as Button);
            mBulldozeButton = (GetChildByID((uint)ControlIDs.BuilldozeButton, true) as Button);
            mBuildButton = (GetChildByID((uint)ControlIDs.BuildButton, true) as Button);
            mDefaultButton = (GetChildByID((uint)ControlIDs.DefaultButton, true) as Button);
            mPlacementText = (GetChildByID((uint)ControlIDs.PlacementText, true) as Text);
            mWizardLocationDialog = GetChildByID((uint)ControlIDs.WizardLocationDialog, true);
            mWizardLocationText = (GetChildByID((uint)ControlIDs.WizardLocationText, true) as Text);
            // The three wizard buttons are looked up only to hook their Click events. They are not
            // kept in fields.
            Button button = GetChildByID((uint)ControlIDs.WizardLocationYes, true) as Button;
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnWizardAutoClick);
            button = GetChildByID((uint)ControlIDs.WizardLocationNo, true) as Button;
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnWizardSkipClick);
            button = GetChildByID((uint)ControlIDs.WizardLocationManual, true) as Button;
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnWizardManualClick);
            mReturnToLiveButton = (GetChildByID((uint)ControlIDs.ReturnToLiveButton, true) as Button);
            mReturnToPlayFlowButton = (GetChildByID((uint)ControlIDs.ReturnToPlayFlowButton, true) as Button);
            mChangeSelectedHouseholdButton = (GetChildByID((uint)ControlIDs.ChangeSelectedHouseholdButton, true) as Button);
            // At most one of these three branches applies. Each one disables the change-household
            // button and sets a tooltip explaining why.
            if (GameUtils.IsOnVacation()) {
                mChangeSelectedHouseholdButton.Enabled = false;
                mChangeSelectedHouseholdButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown/EP01:CantChangeActiveOnVacation", new object[0]);
            } else if (GameUtils.IsUniversityWorld()) {
                mChangeSelectedHouseholdButton.Enabled = false;
                mChangeSelectedHouseholdButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown/EP09:CantChangeActiveInUniversity", new object[0]);
            } else if (GameUtils.IsFutureWorld()) {
                mChangeSelectedHouseholdButton.Enabled = false;
                mChangeSelectedHouseholdButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown/EP11:CantChangeActiveInFuture", new object[0]);
            }
            // This check runs after the branches above, so for an inactive world or WB edit mode
            // its tooltip replaces any tooltip set above.
            if (!mModel.IsCurrentWorldActive() || World.IsEditInGameFromWBMode()) {
                mChangeSelectedHouseholdButton.Enabled = false;
                mChangeSelectedHouseholdButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown/EP01:CantChangeActiveInactiveWorld", new object[0]);
            }
            // With no valid active household at home, and outside WB edit mode, the return-to-live
            // button borrows the play-flow button's caption.
            if (!mModel.IsValidActiveHouseholdAtHome() && !World.IsEditInGameFromWBMode()) {
                // Change Return to Live Button Caption to Return to Play Button
                mReturnToLiveButton.Caption = mReturnToPlayFlowButton.Caption;
            }
            mBackground = (GetChildByID((uint)ControlIDs.Background, true) as Window);
            mGameEntryOptionsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOptionsClick);
            // The four tool buttons also get the ploppables handler, registered before their own
            // tool handlers below. Pressing a tool button while in ploppables mode therefore
            // leaves that mode without forcing the default tool.
            mEnterNeighborhoodPloppablesButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnEnterNeighborhoodPloppableClick);
            mMoveRotateButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnEnterNeighborhoodPloppableClick);
            mBulldozeButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnEnterNeighborhoodPloppableClick);
            mBuildButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnEnterNeighborhoodPloppableClick);
            mDefaultButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnEnterNeighborhoodPloppableClick);
            mCameraRotateLeft.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseDown);
            mCameraRotateLeft.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseUp);
            mCameraRotateRight.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseDown);
            mCameraRotateRight.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseUp);
            mCameraZoomOut.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseDown);
            mCameraZoomOut.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseUp);
            mCameraZoomIn.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseDown);
            mCameraZoomIn.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseUp);
            mCameraPitchUp.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseDown);
            mCameraPitchUp.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseUp);
            mCameraPitchDown.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseDown);
            mCameraPitchDown.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseUp);
            mCameraRotateLeftBig.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseDown);
            mCameraRotateLeftBig.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseUp);
            mCameraRotateRightBig.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseDown);
            mCameraRotateRightBig.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseUp);
            mMoveRotateButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnMoveRotate);
            mBulldozeButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnBulldoze);
            mBuildButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnBuild);
            mDefaultButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDefaultClick);
            mReturnToLiveButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnReturnToLive);
            mReturnToPlayFlowButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnReturnToPlayFlow);
            // The change-household button shares the play-flow handler, so it follows the same
            // confirmation path.
            mChangeSelectedHouseholdButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnReturnToPlayFlow);
            EditTownTool.ToolChanged += new EditTownToolChange(OnToolChange);
            VisibilityChange += new UIEventHandler<UIVisibilityChangeEventArgs>(OnVisibilityChange);
            mModel.MapTagsChanged += new EventHandler(OnMapTagsChanged);
            // Fills the location chooser with one tile per available world, skipping the current
            // world. The world whose value casts to -1 is added only in a travel-based world. The
            // chooser is made visible only when the list is non-empty and the lots wizard is not
            // running. It stays visible even if every entry was filtered out.
            WindowBase locationChooser = GetChildByID((uint)ControlIDs.LocationChooserWindow, true);
            ItemGrid itemGrid = GetChildByID((uint)ControlIDs.LocationChooserGrid, true) as ItemGrid;
            System.Collections.Generic.List<SimIFace.WorldName> availableLocations = mModel.GetAvailableLocations();
            if (availableLocations.Count > 0 && !mModel.IsPlaceLotsWizardFlow) {
                ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("LocationGridItem", 0u);
                foreach (SimIFace.WorldName worldName in availableLocations) {
                    if (worldName != GameUtils.GetCurrentWorld()) {
                        if ((int)worldName != -1 || GameUtils.IsAnyTravelBasedWorld()) {
                            AddGridItem(itemGrid, layoutKey, worldName);
                        }
                    }
                }
                locationChooser.Visible = true;
            }
            TriggerDown += new UIEventHandler<UITriggerEventArgs>(OnTriggerDown);
            Visible = true;
        }

        /// <summary>
        /// Releases the puck helper and detaches the tool and map-tag handlers before the base
        /// dispose. After this, mPuckCommon is null, so the options menu and camera handlers must
        /// not run.
        /// </summary>
        public override void Dispose()
        {
            mPuckCommon.Dispose();
            mPuckCommon = null;
            EditTownTool.ToolChanged -= new EditTownToolChange(OnToolChange);
            mModel.MapTagsChanged -= new EventHandler(OnMapTagsChanged);
            base.Dispose();
        }

        internal void ShowCancelButton(bool show)
        {
        }

        /// <summary>
        /// Calls every CancelClicked subscriber. With no subscribers it does nothing.
        /// </summary>
        internal void FireCancelEvent()
        {
            if (mCancelClicked != null) {
                mCancelClicked();
            }
        }

        internal void EnableFilterButtons(bool enable)
        {
        }

        /// <summary>
        /// Switches back to the default tool and hides the info panel if one is showing.
        /// GotoWorldTask, ReturnToLive and ReturnToPlayFlow call it before they leave the current
        /// view.
        /// </summary>
        internal void HidePanels()
        {
            EditTownTool.CurrentTool = EditTownDefaultTool.Instance;
            if (EditTownInfoPanel.Instance != null && EditTownInfoPanel.Instance.Visible) {
                EditTownInfoPanel.Instance.Visible = false;
            }
        }

        /// <summary>
        /// An empty or null caption ends placement: it re-enables the tool buttons, hides the text
        /// and re-enables change-household under the same world conditions as UpdateBackButton. Any
        /// other caption disables all of them and shows the text centered. For example, "Place lot"
        /// disables the tool buttons and shows the text, and "" restores them.
        /// </summary>
        internal void SetPlacementCaption(string captionString)
        {
            if (string.IsNullOrEmpty(captionString)) {
                mBulldozeButton.Enabled = true;
                mDefaultButton.Enabled = true;
                mBuildButton.Enabled = true;
                mMoveRotateButton.Enabled = true;
                mEnterNeighborhoodPloppablesButton.Enabled = true;
                mPlacementText.Caption = captionString;
                mPlacementText.Visible = false;
                if (!GameUtils.IsAnyTravelBasedWorld() && mModel.IsCurrentWorldActive() && !World.IsEditInGameFromWBMode() && !mWizardLocationDialog.Visible) {
                    mChangeSelectedHouseholdButton.Enabled = true;
                }
            } else {
                mBulldozeButton.Enabled = false;
                mDefaultButton.Enabled = false;
                mBuildButton.Enabled = false;
                mMoveRotateButton.Enabled = false;
                mEnterNeighborhoodPloppablesButton.Enabled = false;
                mPlacementText.Caption = captionString;
                mPlacementText.AutoSize(false);
                mPlacementText.CenterInParent(true, false);
                mPlacementText.Visible = true;
                mChangeSelectedHouseholdButton.Enabled = false;
            }
        }

        /// <summary>
        /// Each wizard button first hides the dialog, which re-enables the panel buttons. It then
        /// calls the place tool only if that is the current tool, so nothing more happens under any
        /// other tool.
        /// </summary>
        private void OnWizardAutoClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            EditTownPuck.WizardPlacementVisible = false;
            EditTownPlaceTool editTownPlaceTool = EditTownTool.CurrentTool as EditTownPlaceTool;
            if (editTownPlaceTool != null) {
                editTownPlaceTool.AutoPlace();
            }
        }

        private void OnWizardSkipClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            EditTownPuck.WizardPlacementVisible = false;
            EditTownPlaceTool editTownPlaceTool = EditTownTool.CurrentTool as EditTownPlaceTool;
            if (editTownPlaceTool != null) {
                editTownPlaceTool.OnSkipLot();
            }
        }

        private void OnWizardManualClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            EditTownPuck.WizardPlacementVisible = false;
            EditTownPlaceTool editTownPlaceTool = EditTownTool.CurrentTool as EditTownPlaceTool;
            if (editTownPlaceTool != null) {
                editTownPlaceTool.ManualPlace();
            }
        }

        /// <summary>
        /// Does nothing without a scene window. In ploppables mode any of the five wired buttons
        /// exits the mode, and the flag passed along says whether it was the ploppables button
        /// itself. Outside the mode, only the ploppables button enters it, and tool buttons fall
        /// through to their own handlers.
        /// </summary>
        private void OnEnterNeighborhoodPloppableClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // isPloppablesButton is true only for the ploppables button itself.
            bool isPloppablesButton = sender.ID == (uint)ControlIDs.EnterNeighborhoodPloppablesButton;
            SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
            if (sceneWindow != null) {
                if (mIsInPloppablesMode) {
                    ExitNeighborhoodPloppablesMode(isPloppablesButton);
                } else if (isPloppablesButton) {
                    EnterNeighborhoodPloppablesMode();
                }
            }
        }

        /// <summary>
        /// Undoes EnterNeighborhoodPloppablesMode. It resets the user tool with zeroed resource
        /// keys, sends events back to the game and returns the camera to the map view. It then
        /// restores the main camera panel and clears the flag. The default tool is set only when
        /// the ploppables button was pressed; a tool button sets its own tool next.
        /// </summary>
        private void ExitNeighborhoodPloppablesMode(bool wasPloppablesButtonHit)
        {
            if (mIsInPloppablesMode) {
                SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
                if (sceneWindow != null) {
                    // User-tool forwarding is turned on before SetCurrentUserTool and switched
                    // back to game forwarding after it. Enter does not switch back, so in
                    // ploppables mode events keep going to user tools.
                    sceneWindow.StartForwardingEventsToUserTools();
                    ResourceKey key = new ResourceKey(0uL, 0u, 0u);
                    UserToolUtils.SetCurrentUserTool(28, key, key, key, null, 0u);
                    sceneWindow.StartForwardingEventsToGame();
                    Responder.Instance.CameraModel.SetCameraView(CameraView.MapView, false);
                }
                // These panel and flag updates run even when there is no scene window, so the mode
                // always ends here.
                mMainCameraControlWindow.Visible = true;
                mNeighborhoodPloppablesCameraControlWindow.Visible = false;
                mEnterNeighborhoodPloppablesButton.Selected = false;
                mIsInPloppablesMode = false;
                if (wasPloppablesButtonHit) {
                    EditTownTool.CurrentTool = EditTownDefaultTool.Instance;
                }
            }
        }

        /// <summary>
        /// Triggers the world-editor tutorial, sends scene events to user tools, switches to the
        /// ploppables camera view, swaps the camera panels and makes the ploppables tool current.
        /// </summary>
        private void EnterNeighborhoodPloppablesMode()
        {
            if (!mIsInPloppablesMode) {
                // Trigger Tutorial EnterWorldEditor
                Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.EnterWorldEditor);
                SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
                if (sceneWindow != null) {
                    sceneWindow.StartForwardingEventsToUserTools();
                    ResourceKey key = new ResourceKey(0uL, 0u, 0u);
                    UserToolUtils.SetCurrentUserTool(28, key, key, key, null, 0u);
                    Responder.Instance.CameraModel.SetCameraView(CameraView.NHoodPlopView, false);
                }
                mMainCameraControlWindow.Visible = false;
                mNeighborhoodPloppablesCameraControlWindow.Visible = true;
                mEnterNeighborhoodPloppablesButton.Selected = true;
                mIsInPloppablesMode = true;
                EditTownTool.CurrentTool = EditTownNeighborhoodPloppablesTool.Instance;
            }
        }

        /// <summary>
        /// The four tool handlers below each set a singleton tool as current and select the pressed
        /// button. A sender that is not a Button is ignored.
        /// </summary>
        private void OnDefaultClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button button = sender as Button;
            if (button != null) {
                EditTownTool.CurrentTool = EditTownDefaultTool.Instance;
                button.Selected = true;
            }
        }

        private void OnMoveRotate(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button button = sender as Button;
            if (button != null) {
                EditTownTool.CurrentTool = EditTownMoveRotateTool.Instance;
                button.Selected = true;
            }
        }

        private void OnBulldoze(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button button = sender as Button;
            if (button != null) {
                EditTownTool.CurrentTool = EditTownBulldozeTool.Instance;
                button.Selected = true;
            }
        }

        private void OnBuild(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button button = sender as Button;
            if (button != null) {
                EditTownTool.CurrentTool = EditTownBuildTool.Instance;
                button.Selected = true;
            }
        }

        /// <summary>
        /// Ignores the press if a transition is already pending. Otherwise it sets the guard and
        /// queues GotoWorldTask with the tile itself, whose Tag holds the world.
        /// </summary>
        private void OnGridItemMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            SimIFace.WorldName worldId = (SimIFace.WorldName)sender.Tag;
            if (!mExitingGameEntry) {
                mExitingGameEntry = true;
                Simulator.AddObject(new OneShotFunctionWithParams(GotoWorldTask, sender));
            }
        }

        /// <summary>
        /// Runs only with both models present, no save in progress, in the game-entry HUD state,
        /// and with a tile as input. On vacation or in the future world it refuses unless a base
        /// camp lot exists and shows a failure dialog. Otherwise it hides panels and back buttons,
        /// then asks two questions in order: a location prompt using the tile's tooltip, then the
        /// clipboard prompt, which is skipped if the first is declined. Only if both are accepted
        /// does it edit the other world; otherwise the buttons are restored. The guard is cleared
        /// on every path.
        /// </summary>
        private void GotoWorldTask(object inObject)
        {
            WindowBase worldTile = inObject as WindowBase;
            if (Responder.Instance.HudModel != null && Responder.Instance.OptionsModel != null && worldTile != null && !Responder.Instance.OptionsModel.SaveGameInProgress && Responder.Instance.HudModel.IsGameEntryState()) {
                if (GameUtils.IsOnVacation() && !mModel.IsAnyLotBaseCampEP1()) {
                    ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
                    string title = localizationModel.LocalizeString("Ui/Caption/Global:Failed", new object[0]);
                    string needBaseCampMessage = localizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown/EP01:NeedBasecamp", new object[0]);
                    SimpleMessageDialog.Show(title, needBaseCampMessage, ModalDialog.PauseMode.PauseSimulator, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");
                } else if (GameUtils.IsFutureWorld() && !mModel.IsAnyLotBaseCampFutureEP11()) {
                    ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
                    string title = localizationModel.LocalizeString("Ui/Caption/Global:Failed", new object[0]);
                    string needFutureBaseCampMessage = localizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown/EP11:NeedBasecampFuture", new object[0]);
                    SimpleMessageDialog.Show(title, needFutureBaseCampMessage, ModalDialog.PauseMode.PauseSimulator, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");
                } else {
                    HidePanels();
                    UpdateBackButton(true);
                    SimIFace.WorldName worldName = (SimIFace.WorldName)worldTile.Tag;
                    if (AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/EditTown/Puck:EditLocationPrompt", new object[]
					{
						worldTile.TooltipText
					})) && EditTownController.PromptForNonEmptyClipboard()) {
                        mModel.EditOtherWorld(worldName);
                    } else {
                        UpdateBackButton(false);
                    }
                }
            }
            mExitingGameEntry = false;
        }

        /// <summary>
        /// Marks the click handled, and ignores it while a transition is pending. Ploppables mode
        /// is closed first, without forcing the default tool, and then ReturnToLive is queued.
        /// </summary>
        private void OnReturnToLive(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            if (!mExitingGameEntry) {
                mExitingGameEntry = true;
                if (mIsInPloppablesMode) {
                    ExitNeighborhoodPloppablesMode(false);
                }
                Simulator.AddObject(new OneShotFunctionTask(ReturnToLive));
            }
        }

        /// <summary>
        /// Uses the same state and base-camp checks as GotoWorldTask. During the lots wizard the
        /// player must also confirm cancelling it. The back buttons are hidden while exiting and
        /// restored if ExitEditTown returns false. Only a successful exit clears the wizard flag.
        /// The guard is cleared on every path.
        /// </summary>
        internal void ReturnToLive()
        {
            if (Responder.Instance.HudModel != null && Responder.Instance.OptionsModel != null && !Responder.Instance.OptionsModel.SaveGameInProgress && Responder.Instance.HudModel.IsGameEntryState()) {
                if (GameUtils.IsOnVacation() && !mModel.IsAnyLotBaseCampEP1()) {
                    ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
                    string title = localizationModel.LocalizeString("Ui/Caption/Global:Failed", new object[0]);
                    string needBaseCampMessage = localizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown/EP01:NeedBasecamp", new object[0]);
                    SimpleMessageDialog.Show(title, needBaseCampMessage, ModalDialog.PauseMode.PauseSimulator, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");
                } else if (GameUtils.IsFutureWorld() && !mModel.IsAnyLotBaseCampFutureEP11()) {
                    ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
                    string title = localizationModel.LocalizeString("Ui/Caption/Global:Failed", new object[0]);
                    string needFutureBaseCampMessage = localizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown/EP11:NeedBasecampFuture", new object[0]);
                    SimpleMessageDialog.Show(title, needFutureBaseCampMessage, ModalDialog.PauseMode.PauseSimulator, new Vector2(-1f, -1f), "ui_error", "ui_hardwindow_close");
                } else if (!mModel.IsPlaceLotsWizardFlow || AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/PlaceEPLotsWizard:CancelPrompt", new object[0]))) {
                    HidePanels();
                    UpdateBackButton(true);
                    if (!Responder.Instance.EditTownModel.ExitEditTown(false)) {
                        UpdateBackButton(false);
                    } else {
                        mModel.IsPlaceLotsWizardFlow = false;
                    }
                }
            }
            mExitingGameEntry = false;
        }

        private void OnReturnToPlayFlow(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            if (!mExitingGameEntry) {
                mExitingGameEntry = true;
                if (mIsInPloppablesMode) {
                    ExitNeighborhoodPloppablesMode(false);
                }
                Simulator.AddObject(new OneShotFunctionTask(ReturnToPlayFlow));
            }
        }

        /// <summary>
        /// Checks only that no save is in progress, and keeps panels open during the lots wizard. A
        /// valid active household needs two confirmations and the wizard needs a third; declining
        /// any of them stops the change. If PlayFlow fails the back buttons come back. On success a
        /// wizard run unlocks the camera before the wizard flag is cleared. The guard is cleared on
        /// every path.
        /// </summary>
        internal void ReturnToPlayFlow()
        {
            if (!Responder.Instance.OptionsModel.SaveGameInProgress) {
                if (!mModel.IsPlaceLotsWizardFlow) {
                    HidePanels();
                }
                // confirmed is true while the player has not cancelled. With a valid active household,
                // two confirmations in a row are required, and cancelling either one stops the
                // change.
                bool confirmed = true;
                if (mModel.ValidActiveHousehold) {
                    string changeHouseholdPrompt = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:ChangeActiveHousehold", new object[0]);
                    if (!AcceptCancelDialog.Show(changeHouseholdPrompt)) {
                        confirmed = false;
                    } else if (!AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:LoseWPWarning", new object[0]))) {
                        confirmed = false;
                    }
                }
                if (confirmed && (!mModel.IsPlaceLotsWizardFlow || AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/PlaceEPLotsWizard:CancelPrompt", new object[0])))) {
                    UpdateBackButton(true);
                    if (!Responder.Instance.OptionsModel.PlayFlow()) {
                        UpdateBackButton(false);
                    } else {
                        if (mModel.IsPlaceLotsWizardFlow) {
                            Responder.Instance.EditTownModel.UnlockCamera();
                        }
                        mModel.IsPlaceLotsWizardFlow = false;
                    }
                }
            }
            mExitingGameEntry = false;
        }

        /// <summary>
        /// Builds the options menu for the current entry route. The game-entry list and the
        /// fallback list are the same, and WB edit mode gets a shorter list with ReturnToLive. When
        /// the game has a save name, SaveGameAs is inserted right after SaveGame if SaveGame is in
        /// the list; otherwise nothing is added.
        /// </summary>
        private void OnOptionsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            System.Collections.Generic.List<PuckCommon.OptionsMenuItems> menuItems = new System.Collections.Generic.List<PuckCommon.OptionsMenuItems>();
            int saveIndex;
            if (mModel.FromGameEntry) {
                menuItems.AddRange(new PuckCommon.OptionsMenuItems[]{
					default(PuckCommon.OptionsMenuItems),
					PuckCommon.OptionsMenuItems.Tutorials,
					PuckCommon.OptionsMenuItems.Options,
					PuckCommon.OptionsMenuItems.MainMenu,
					PuckCommon.OptionsMenuItems.QuitToWindowsAndSave,
					PuckCommon.OptionsMenuItems.QuitToWindows,
					PuckCommon.OptionsMenuItems.QuitToLauncher
				});
            } else if (World.IsEditInGameFromWBMode()) {
                menuItems.AddRange(new PuckCommon.OptionsMenuItems[]{
					default(PuckCommon.OptionsMenuItems),
					PuckCommon.OptionsMenuItems.Options,
					PuckCommon.OptionsMenuItems.ReturnToLive,
					PuckCommon.OptionsMenuItems.QuitToWindows
				});
            } else {
                menuItems.AddRange(new PuckCommon.OptionsMenuItems[]{
					default(PuckCommon.OptionsMenuItems),
					PuckCommon.OptionsMenuItems.Tutorials,
					PuckCommon.OptionsMenuItems.Options,
					PuckCommon.OptionsMenuItems.MainMenu,
					PuckCommon.OptionsMenuItems.QuitToWindowsAndSave,
					PuckCommon.OptionsMenuItems.QuitToWindows,
					PuckCommon.OptionsMenuItems.QuitToLauncher
				});
            }
            if (!string.IsNullOrEmpty(Responder.Instance.OptionsModel.SaveName)) {
                saveIndex = menuItems.IndexOf(PuckCommon.OptionsMenuItems.SaveGame);
                if (saveIndex >= 0 && saveIndex < menuItems.Count) {
                    menuItems.Insert(saveIndex + 1, PuckCommon.OptionsMenuItems.SaveGameAs);
                }
            }
            mPuckCommon.OptionsMenu(sender, menuItems);
        }

        /// <summary>
        /// Selects exactly the button matching the new tool type and clears the others. Default and
        /// Place both select the default button, and other types leave all four unselected. The
        /// back buttons are then refreshed.
        /// </summary>
        private void OnToolChange(EditTownTool.Type type)
        {
            if (type == EditTownTool.Type.Bulldoze) {
                mBulldozeButton.Selected = true;
            } else {
                mBulldozeButton.Selected = false;
            }
            if (type == EditTownTool.Type.Edit) {
                mBuildButton.Selected = true;
            } else {
                mBuildButton.Selected = false;
            }
            if (type == EditTownTool.Type.MoveRotate) {
                mMoveRotateButton.Selected = true;
            } else {
                mMoveRotateButton.Selected = false;
            }
            if (type == EditTownTool.Type.Default || type == EditTownTool.Type.Place) {
                mDefaultButton.Selected = true;
            } else {
                mDefaultButton.Selected = false;
            }
            UpdateBackButton(false);
        }

        private void OnMapTagsChanged(object sender, EventArgs args)
        {
            UpdateBackButton(false);
        }

        /// <summary>
        /// Marks the visibility event handled after refreshing the back buttons.
        /// </summary>
        private void OnVisibilityChange(WindowBase sender, UIHandledEventArgs args)
        {
            UpdateBackButton(false);
            args.Handled = true;
        }

        /// <summary>
        /// While visible, this trigger code opens the options menu as if the options button were
        /// clicked. The null event args are fine because OnOptionsClick does not read them.
        /// </summary>
        private void OnTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
        {
            if (Visible && eventArgs.TriggerCode == 38010884u) {
                OnOptionsClick(mGameEntryOptionsButton, null);
                eventArgs.Handled = true;
            }
        }

        /// <summary>
        /// forceHide hides both return buttons and disables change-household while a transition is
        /// tried. Callers pass false to restore them afterwards. Otherwise change-household may be
        /// re-enabled, and then the first matching rule picks the button: game entry shows
        /// play-flow; a valid household, an inactive world or WB mode shows return-to-live. If
        /// neither rule matches and return-to-live alone was showing, the panel switches to
        /// play-flow and queues a notice that the active household changed. For example, when a
        /// household is moved out, ValidActiveHousehold becomes false, so return-to-live is swapped
        /// for play-flow and the notice is shown once.
        /// </summary>
        public void UpdateBackButton(bool forceHide)
        {
            if (forceHide) {
                mChangeSelectedHouseholdButton.Enabled = false;
                mReturnToPlayFlowButton.Visible = false;
                mReturnToLiveButton.Visible = false;
                return;
            }
            if (!GameUtils.IsAnyTravelBasedWorld() && mModel.IsCurrentWorldActive() && !World.IsEditInGameFromWBMode() && !mWizardLocationDialog.Visible) {
                mChangeSelectedHouseholdButton.Enabled = true;
            }
            if (mModel.FromGameEntry) {
                mReturnToPlayFlowButton.Visible = true;
                mReturnToLiveButton.Visible = false;
                return;
            }
            if (mModel.ValidActiveHousehold || !mModel.IsCurrentWorldActive() || World.IsEditInGameFromWBMode()) {
                mReturnToPlayFlowButton.Visible = false;
                mReturnToLiveButton.Visible = true;
                return;
            }
            // The notice appears only on the change from return-to-live to play-flow. The next
            // refresh finds play-flow already visible and falls to the plain case below.
            if (!mReturnToPlayFlowButton.Visible && mReturnToLiveButton.Visible) {
                mReturnToPlayFlowButton.Visible = true;
                mReturnToLiveButton.Visible = false;
                Simulator.AddObject(new OneShotFunctionTask(delegate() {
                    SimpleMessageDialog.Show("", Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:ActiveHouseholdChanged", new object[0]));
                }));
                return;
            }
            mReturnToPlayFlowButton.Visible = true;
            mReturnToLiveButton.Visible = false;
        }

        /// <summary>
        /// Camera presses reach PuckCommon only from enabled buttons. Disabled buttons are ignored.
        /// </summary>
        private void OnCameraButtonMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (sender.Enabled) {
                mPuckCommon.OnCameraButtonMouseDown(sender, eventArgs);
            }
        }

        private void OnCameraButtonMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (sender.Enabled) {
                mPuckCommon.OnCameraButtonMouseUp(sender, eventArgs);
            }
        }

        /// <summary>
        /// Loads a new tile layout for each world and adds its export-1 window to the grid. The
        /// icon, the click handler and the Tag are set only when the tile has child window 2, so a
        /// tile without it cannot be clicked. The tooltip uses the second form of LocationName only
        /// when the plain name is non-empty. Tag stores the world, which GotoWorldTask casts back.
        /// </summary>
        private void AddGridItem(ItemGrid grid, ResourceKey layoutKey, SimIFace.WorldName world)
        {
            Layout layout = UIManager.LoadLayout(layoutKey);
            Window window = layout.GetWindowByExportID(1) as Window;
            if (window != null) {
                grid.AddItem(new ItemGridCellItem(window, null));
                Window iconWindow = window.GetChildByID(2u, false) as Window;
                if (iconWindow != null) {
                    ImageDrawable imageDrawable = iconWindow.Drawable as ImageDrawable;
                    string icon = Responder.Instance.HudModel.LocationIconName(world);
                    if (imageDrawable != null && icon != null) {
                        imageDrawable.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(icon, 0u));
                    }
                    window.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnGridItemMouseDown);
                    string title = Responder.Instance.HudModel.LocationName(world);
                    if (!string.IsNullOrEmpty(title)) {
                        window.TooltipText = Responder.Instance.HudModel.LocationName(world, true);
                    }
                    window.Tag = world;
                }
            }
        }
    }
}
