/*
 * Runs the play-flow puck: a hidden window that the static Load method finds in its layout and
 * stores in gSingleton, and that Show and Unload later reach through that field. Init looks up the
 * child buttons and wires them up: the options button and a trigger key open a menu whose items
 * depend on the current flow, the pre-move button loads a save through the play-flow model, and
 * the camera buttons pass their mouse presses and releases to a PuckCommon helper. Dispose unhooks
 * most of these handlers, and Unload hides the window, clears the singleton and shuts down the
 * layout.
 */
namespace Sims3.UI.GameEntry
{
    using System;
    using System.Collections.Generic;
    using Sims3.SimIFace;

    /// <summary>
    /// Puck for Play Flow, window is created when the PlayFlowView loads
    /// </summary>
    public class PlayFlowPuck : Window
    {
        /// <summary>
        /// Child IDs that Init resolves with a recursive GetChildByID; if an ID is missing or is
        /// not a Button, the 'as' cast yields null and the event wiring in Init throws.
        /// </summary>
        private enum ControlIDs : uint
        {
            OptionsButton = 704513u,
            PreMoveLoadButton = 1404022082u,
            CameraRotateLeft = 4188667904u,
            CameraRotateRight = 4188667905u,
            CameraZoomOut = 4188667906u,
            CameraZoomIn = 4188667907u,
            CameraPitchUp = 4188667908u,
            CameraPitchDown = 4188667909u
        }

        /// <summary>
        /// Trigger code that OnTriggerDown treats as a request to open the options menu.
        /// </summary>
        private const uint kShowOptionsMenuTrigger = 38010884u;

        /// <summary>
        /// Created in Init and disposed then set to null in Dispose; the options-menu and camera
        /// handlers all go through it.
        /// </summary>
        private PuckCommon mPuckCommon;
        private Button mOptionsButton;
        private Button mPreMoveLoadbutton;
        private Button mCameraRotateLeft;
        private Button mCameraRotateRight;
        private Button mCameraPitchUp;
        private Button mCameraPitchDown;
        private Button mCameraZoomOut;
        private Button mCameraZoomIn;

        /// <summary>
        /// Layout that contains the puck window; Load sets it, and Unload shuts it down, disposes
        /// it and clears it.
        /// </summary>
        private static Layout sPuckLayout;

        /// <summary>
        /// Singleton instance to play flow puck window
        /// </summary>
        internal static PlayFlowPuck gSingleton = null;

        public PlayFlowPuck(uint winHandle)
            : base(winHandle)
        {
            // Starts hidden; from then on visibility is set by Load, Show and Unload.
            Visible = false;
        }
        
        public override void Init()
        {
            // Built before any handler is wired, because the camera and options handlers call into
            // it.
            mPuckCommon = new PuckCommon();

            mOptionsButton = GetChildByID((uint)ControlIDs.OptionsButton, true) as Button;
            mPreMoveLoadbutton = GetChildByID((uint)ControlIDs.PreMoveLoadButton, true) as Button;

            mCameraRotateLeft = GetChildByID((uint)ControlIDs.CameraRotateLeft, true) as Button;
            mCameraRotateRight = GetChildByID((uint)ControlIDs.CameraRotateRight, true) as Button;
            mCameraPitchUp = GetChildByID((uint)ControlIDs.CameraPitchUp, true) as Button;
            mCameraPitchDown = GetChildByID((uint)ControlIDs.CameraPitchDown, true) as Button;
            mCameraZoomIn = GetChildByID((uint)ControlIDs.CameraZoomIn, true) as Button;
            mCameraZoomOut = GetChildByID((uint)ControlIDs.CameraZoomOut, true) as Button;

            mOptionsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOptionsClick);
            mPreMoveLoadbutton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPreMoveLoadClick);

            // Each camera button gets both a MouseDown and a MouseUp handler, so the helper sees
            // the press and the release of the same button.
            mCameraRotateLeft.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseDown);
            mCameraRotateLeft.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseUp);
            mCameraRotateRight.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseDown);
            mCameraRotateRight.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseUp);
            mCameraPitchUp.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseDown);
            mCameraPitchUp.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseUp);
            mCameraPitchDown.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseDown);
            mCameraPitchDown.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseUp);
            mCameraZoomOut.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseDown);
            mCameraZoomOut.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseUp);
            mCameraZoomIn.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseDown);
            mCameraZoomIn.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseUp);
            
            // Listens on the puck window itself, not on a child button; see OnTriggerDown for when
            // it acts.
            TriggerDown += new UIEventHandler<UITriggerEventArgs>(OnTriggerDown);            
        }

        public override void Dispose()
        {
            // The helper is released first, then the handlers are unhooked, and base.Dispose runs
            // last.
            mPuckCommon.Dispose();
            mPuckCommon = null;

            mOptionsButton.Click -= new UIEventHandler<UIButtonClickEventArgs>(OnOptionsClick);

            mCameraRotateLeft.MouseDown -= new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseDown);
            mCameraRotateLeft.MouseUp -= new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseUp);
            mCameraRotateRight.MouseDown -= new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseDown);
            mCameraRotateRight.MouseUp -= new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseUp);
            mCameraPitchUp.MouseDown -= new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseDown);
            mCameraPitchUp.MouseUp -= new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseUp);
            mCameraPitchDown.MouseDown -= new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseDown);
            mCameraPitchDown.MouseUp -= new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseUp);
            mCameraZoomOut.MouseDown -= new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseDown);
            mCameraZoomOut.MouseUp -= new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseUp);
            mCameraZoomIn.MouseDown -= new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseDown);
            mCameraZoomIn.MouseUp -= new UIEventHandler<UIMouseEventArgs>(OnCameraButtonMouseUp);

            base.Dispose();
        }

        /// <summary>
        /// Load the singleton instance of the PlayFlowPuck.
        /// </summary>
        internal static void Load()
        {
            ResourceKey key = ResourceKey.CreateUILayoutKey("PlayFlowPuck", 0);
            sPuckLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.GameEntry);

            // Export ID 1 must be a PlayFlowPuck; otherwise gSingleton is null and the next line
            // throws.
            WindowBase window = sPuckLayout.GetWindowByExportID((uint)1);
            gSingleton = window as PlayFlowPuck;
            gSingleton.Visible = false;
        }

        /// <summary>
        /// Unload the singleon instace of the PlayFlowPuck
        /// </summary>
        internal static void Unload()
        {
            // Both null checks let Unload run when Load never ran or Unload has already run.
            if (gSingleton != null)
            {
                gSingleton.Visible = false;
                gSingleton = null;
            }

            if (sPuckLayout != null)
            {
                sPuckLayout.Shutdown();
                sPuckLayout.Dispose();
                sPuckLayout = null;
            }
        }

        /// <summary>
        /// Show the aka the puck, this is the one point of entry into the play flow state graph
        /// </summary>
        /// <param name="show"></param>
        internal static void Show(bool show)
        {
            // Does nothing before Load or after Unload, since gSingleton is null then.
            if (gSingleton != null)
            {
                gSingleton.Visible = show;
            }
        }

        /// <summary>
        /// Event handler to show the puck options menu.
        /// </summary>
        /// <param name="sender">Object that triggered the event (the puck options button)</param>
        /// <param name="eventArgs">Event data</param>
        private void OnOptionsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The menu is built in three cases: a university flow, normal play, or the tutorial.
            List<PuckCommon.OptionsMenuItems> options = new List<PuckCommon.OptionsMenuItems>();
            int saveIndex;

            // A university flow offers only Tutorials and Options, so SaveGame is absent and the
            // SaveGameAs step below adds nothing.
            if (PlayFlowController.IsCurrentFlowUniversity())
            {
                options.AddRange(new PuckCommon.OptionsMenuItems[] {
                    PuckCommon.OptionsMenuItems.Tutorials, 
                    PuckCommon.OptionsMenuItems.Options
                 });
            }
            else if (!Responder.Instance.TutorialModel.IsDoTutorial)
            {
                // Normal play gets the full list; DownloadDashboard is appended as the last item
                // only when the dashboard is enabled.
                if (Sims3.UI.DownloadDashboard.Enable)
                {
                    // full puck options
                    options.AddRange(new PuckCommon.OptionsMenuItems[] {
                    PuckCommon.OptionsMenuItems.SaveGame,
                    PuckCommon.OptionsMenuItems.EditTown,
                    PuckCommon.OptionsMenuItems.Tutorials, 
                    PuckCommon.OptionsMenuItems.Options,
                    PuckCommon.OptionsMenuItems.MainMenu,
                    PuckCommon.OptionsMenuItems.QuitToWindowsAndSave,
                    PuckCommon.OptionsMenuItems.QuitToWindows,
                    PuckCommon.OptionsMenuItems.QuitToLauncher,
                    PuckCommon.OptionsMenuItems.DownloadDashboard
                 });

                }
                else
                {
                    // full puck options
                    options.AddRange(new PuckCommon.OptionsMenuItems[] {
                    PuckCommon.OptionsMenuItems.SaveGame,
                    PuckCommon.OptionsMenuItems.EditTown,
                    PuckCommon.OptionsMenuItems.Tutorials, 
                    PuckCommon.OptionsMenuItems.Options,
                    PuckCommon.OptionsMenuItems.MainMenu,
                    PuckCommon.OptionsMenuItems.QuitToWindowsAndSave,
                    PuckCommon.OptionsMenuItems.QuitToWindows,
                    PuckCommon.OptionsMenuItems.QuitToLauncher
                 });
                }
                
            }
            else
            {
                // do tutorial puck menu
                options.AddRange(new PuckCommon.OptionsMenuItems[] {
                    PuckCommon.OptionsMenuItems.Tutorials,
                    PuckCommon.OptionsMenuItems.EditTownTutorial, 
                    PuckCommon.OptionsMenuItems.Options,
                    PuckCommon.OptionsMenuItems.MainMenu,
                    PuckCommon.OptionsMenuItems.QuitToWindows,
                    PuckCommon.OptionsMenuItems.QuitToLauncher
                 });
            }

            // SaveGameAs is inserted only when a save name exists and SaveGame is in the list.
            // Example: in the full list SaveGame is at index 0, so SaveGameAs goes to index 1 and
            // EditTown moves to index 2. In the university and tutorial lists IndexOf returns -1,
            // so nothing is inserted.
            if (!string.IsNullOrEmpty(Responder.Instance.OptionsModel.SaveName))
            {
                saveIndex = options.IndexOf(PuckCommon.OptionsMenuItems.SaveGame);

                if ((saveIndex >= 0) && (saveIndex < options.Count))
                {
                    // insert save game as right after save game
                    options.Insert(saveIndex + 1, PuckCommon.OptionsMenuItems.SaveGameAs);
                }
            }

            // The sender goes to the helper along with the list; when the menu opens from a
            // trigger, the sender is mOptionsButton.
            mPuckCommon.OptionsMenu(sender, options);
        }

        private void OnPreMoveLoadClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Reads the model through the Model property, which looks it up on each access.
            Model.LoadMovingWorldSave();
        }
        
        /// <summary>
        /// On the Options Trigger Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
        {
            // The trigger only works while the puck is visible, and only this one code is marked
            // handled; other triggers pass through. The event args are passed as null, which
            // OnOptionsClick never reads.
            if ((this.Visible)
                && (eventArgs.TriggerCode == kShowOptionsMenuTrigger))
            {
                /* Show the Options Menu */
                OnOptionsClick(mOptionsButton, null);
                eventArgs.Handled = true;
            }
        }

        private void OnCameraButtonMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // Presses on a disabled camera button are ignored and never reach the helper.
            if (sender.Enabled)
            {
                mPuckCommon.OnCameraButtonMouseDown(sender, eventArgs);
            }
        }

        private void OnCameraButtonMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // Releases use the same enabled check as presses, so the helper only gets a release
            // from a button that is enabled at that moment.
            if (sender.Enabled)
            {
                mPuckCommon.OnCameraButtonMouseUp(sender, eventArgs);
            }
        }
        
        /// <summary>
        /// Not cached: each access fetches PlayFlowModel from Responder.Instance again.
        /// </summary>
        private IPlayFlowModel Model
        {
            get { return Responder.Instance.PlayFlowModel; }
        }

        /// <summary>
        /// Shows the button that loads the save made before moving.
        /// </summary>
        public void ShowLoadSaveFromMoveButton()
        {
            // Only shows the button; nothing in this class hides it again, so it stays visible
            // until the layout is unloaded.
            mPreMoveLoadbutton.Visible = true;
        }
    }
}
