/*
 * Routes mouse, trigger and drag-and-drop input on the scene window to one of two consumers,
 * game-side pick handlers or the user-tool layer, and keeps the scene cursor in step with what
 * lies under the mouse. Init installs two manually activated trigger hooks, and the Start/Stop
 * forwarding methods keep at most one of them active; each mouse message becomes a ScenePickArgs
 * through GetPickArgs and is dispatched by SceneMgrWindow_MouseMessage according to the forwarding
 * flags. A second layer runs live drags of objects on the hand tool. mDraggedObjectGuids is a
 * stack whose index 0 is the held object, and hand-tool callbacks, drag events and the attach,
 * consume and sell methods edit it, then call UpdateEventForwarding and UpdateDragCursors so
 * forwarding and the drag cursor match it. Dispose undoes what Init registered.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.CAS;
using Sims3.SimIFace.CAS;

namespace Sims3.UI
{
    /// <summary>
    /// A window that interacts with the scene.
    /// </summary>
    public class SceneMgrWindow : WindowBase
    {
        /// <summary>
        /// Hides the base class's ClassId constant with this window class's own id.
        /// </summary>
        internal new const uint ClassId = 60170003;

        // Mouse message types
        private const uint kMsgMousePressed = 6;
        /// <summary>
        /// These values are compared against UIMouseEventArgs.Type in SceneMgrWindow_MouseMessage
        /// and the forwarding methods. Mouse-wheel messages reach the same handler but match none
        /// of them, so they cause a pick and nothing else.
        /// </summary>
        private const uint kMsgMouseReleased = 7;
        private const uint kMsgMouseMoved = 8;

        // Trigger codes handled while user tools are active
        private const uint kTriggerUndo = 0x02551000;
        /// <summary>
        /// Undo and redo are consumed by the compositor's design-mode tool in OnTriggerDown, and
        /// cancel is held back during an inventory drag that is not a buy-mode drag; every other
        /// code passes through to the user tools.
        /// </summary>
        private const uint kTriggerRedo = 0x02551001;
        private const uint kTriggerCancel = 0x02551004;

        //--------------------------------------------------------------------------------

        private bool mbForwardEventsToUserTools;
        /// <summary>
        /// mbForwardEventsToGame and mbForwardEventsToUserTools mirror which trigger hook is
        /// active, and the forwarding methods never leave both true.
        /// </summary>
        private bool mbForwardEventsToGame;
        /// <summary>
        /// Set through MapViewModeEnabled. In map view the cursor becomes the magnifying glass, and
        /// a left release on a valid pick in OnMouseUp leaves map view.
        /// </summary>
        private bool mbMapViewMode;
        /// <summary>
        /// True while the camera controller is in freeze frame, as set by OnCameraControllerSwitch.
        /// Mouse messages then skip picking and dispatch, and OnTick skips cursor updates, though a
        /// release still frees the mouse capture.
        /// </summary>
        private bool mbIgnoreMouseFromCamera;
        /// <summary>
        /// Tick counter for OnTick; the cursor is re-picked only when it is a multiple of
        /// mPickUpdateFrequency. Being a uint it wraps to 0 past its maximum, which only shifts
        /// which ticks sample.
        /// </summary>
        private uint mBackgroundPickUpdate;

        // Scene event handlers
        private ScenePickHandler m_GameMouseDown;
        /// <summary>
        /// m_GameMouseDown and m_GameMouseUp are raised only while forwarding to the game;
        /// m_GameMouseMove is also raised in user-tool mode for moves no handler marked as handled.
        /// </summary>
        private ScenePickHandler m_GameMouseUp;
        private ScenePickHandler m_GameMouseMove;
        /// <summary>
        /// A user-tool handler returning true claims the event; when any is registered, the value
        /// returned by the multicast call (that of the last handler) decides whether UserToolUtils
        /// also receives the raw mouse event.
        /// </summary>
        private ScenePickHandler m_UserToolMouseDown;
        private ScenePickHandler m_UserToolMouseUp;
        private ScenePickHandler m_UserToolMouseMove;

        //--------------------------------------------------------------------------------

#region Cursor ids

        public enum CursorIDs : int
        {
            /// <summary>
            /// ChangeCursorIfNeeded and GetRoutingCursorIdForLocation assign these values to
            /// CursorID; RotateCamera is the one registered as a window cursor here, from the
            /// CameraCursors layout.
            /// </summary>
            Default = 95342848,
            Interactive = 106160384,
            SimInteractive = 106160385,
            Disabled = 106160386,
            RouteTo = 106160387,
            CannotRouteTo = 106160388,
            InteractiveDraggable = 106160389,
            Grabbable = 95342849,
            Grabbed = 95342850,
            RotateCamera = 95343360,
            MapViewMagnifyingGlass = 115135080,
            UnoccupiedLot = 115135083,
            OwnedResidentialLot = 115135084,
            CelebrityLot = 115135086,
            SizeNSGrabbed = 199962649,
            SizeWEGrabbed = 199962650,
            SizeNWSEGrabbed = 199962651,
            SizeNESWGrabbed = 199962652,
            RotateGrabbed = 199962653,
            Rotate = 95342851,
            ClickableDraggable = 199962654
        }
#endregion

        // Used for registering cursors
        public enum DragCursorIds : int
        {
            /// <summary>
            /// RegisterDragCursors registers these ids with windows from the HudInventoryCursors
            /// layout, found by export ids equal to these same numbers, and StartLiveDrag passes
            /// them to StartDragDrop as the valid and invalid cursors.
            /// </summary>
            ValidDragCursor = 108125440,
            InvalidDragCursor = 108125441
        }

        // The recorded mouse position from mouse down
        // (used to determine distance travelled before
        // the hand tool bit is picked up).
        private Vector2 mMouseClickPos;
        /// <summary>
        /// (-1, -1) marks that no left press is pending. DragHelperOnMouseDown stores the press in
        /// screen coordinates, and a left release or a pickup attempt puts the marker back.
        /// </summary>
        private readonly Vector2 kInvalidMousePos = new Vector2(-1.0f, -1.0f);

        /// <summary>
        /// Stack size last written to the drag cursor windows; UpdateDragCursor compares it with
        /// the current count to refresh the cursor only when the stack size changes.
        /// </summary>
        private int mPreviousDraggedObjectGuidsCount;
        /// <summary>
        /// Makes the next UpdateDragCursor refresh thumbnail and count regardless of change; set by
        /// OnDragEnter and cleared at the end of UpdateDragCursors.
        /// </summary>
        private bool mbForceUpdateCursors;

        /// <summary>
        /// Guards RegisterLiveDragEvents and UnregisterLiveDragEvents, so the three World hand-tool
        /// callbacks are added at most once and removed only after being added.
        /// </summary>
        private bool mbLiveDragEventsRegistered;

        /// <summary>
        /// Stack of dragged objects: index 0 is the top object, the one attached to the hand tool,
        /// and the rest follow it, as after TryAttachToHandTool with a list, which attaches only
        /// the first. An empty list means no live drag, and outside buy mode UpdateEventForwarding
        /// then returns input to the game.
        /// </summary>
        private List<ObjectGuid> mDraggedObjectGuids = new List<ObjectGuid>();
        /// <summary>
        /// Window whose StartDragDrop began the current drag; HandToolEditHandler cancels its drag
        /// on escape or on a delete that empties the stack, and OnOtherWindowDragEnd forgets it
        /// when the drag ends.
        /// </summary>
        private WindowBase mDragOriginatingWindow;
        /// <summary>
        /// Set by TryAttachToHandTool with external true; passed to HandToolCanPlace and cleared
        /// once the stack empties through the hand-tool edit callback.
        /// </summary>
        private bool mbExternalDrag;
        /// <summary>
        /// In a buy-mode drag UpdateEventForwarding leaves forwarding alone, OnDragQueryContinue
        /// feeds synthetic left-button events to the user tools, and ending the drag does not call
        /// UserToolUtils.OnClose.
        /// </summary>
        private bool mbBuyModeDrag;
        /// <summary>
        /// Set by HandToolEditHandler when a drop, delete or sell empties the stack during buy
        /// mode; OnDragQueryContinue and ShouldEndBuyModeDrag use it to let the drag finish.
        /// </summary>
        private bool mbEndBuyModeDrag;

        /// <summary>
        /// The object last examined by ShouldShow2DCursorOnSceneWindow, cached with its answer so
        /// repeated picks of it skip the model queries; it is also the object unhighlighted when a
        /// drag ends.
        /// </summary>
        private ObjectGuid mLastPickedObjectGuid = ObjectGuid.InvalidObjectGuid;
        private bool mbLastPickedObjectShouldShow2DCursor = false;
        /// <summary>
        /// Latest placement validity, from the hand-tool validity callback in live mode or from
        /// OnDragOver in buy mode; reset to false at each drag start and required by drop and
        /// drag-over acceptance.
        /// </summary>
        private bool mbPlacementValid;
        /// <summary>
        /// Non-null only while HandToolDropOnObject runs inside OnDragDrop, so
        /// DragIsFromInventoryToInventory can report true only during that call.
        /// </summary>
        private LiveDragData mDroppingOnObjectData;
        /// <summary>
        /// Cleared at each drag start and set through ShiftedDrop; when OnOtherWindowDragEnd sees
        /// it true the drag ends even with objects left on the stack.
        /// </summary>
        private bool mbShiftedDrop;

        /// <summary>
        /// Cursor windows loaded in RegisterDragCursors and disposed in UnregisterDragCursors.
        /// </summary>
        private InventoryItemWin mValidCursor;
        private InventoryItemWin mInvalidCursor;

        //--------------------------------------------------------------------------------

        // Scene trigger hooks
        private uint mTriggerHandleUserTools = 0xFFFFFFFF;
        /// <summary>
        /// 0xFFFFFFFF means no hook is held; Dispose removes only handles that differ from it and
        /// then resets them to it.
        /// </summary>
        private uint mTriggerHandleGame = 0xFFFFFFFF;

        // The last mouse down pick args that we used (prior to trigger handling)
        private ScenePickArgs mPrevMouseDownPickArgs;
        /// <summary>
        /// Snapshots of the latest press, move and release picks, stored before dispatch.
        /// HandleRightClick and DragHelperOnMouseMove use the press snapshot to measure how far the
        /// mouse travelled since the press.
        /// </summary>
        private ScenePickArgs mPrevMouseMovePickArgs;
        private ScenePickArgs mPrevMouseUpPickArgs;

        /// <summary>
        /// Static, so it is shared by every instance. OnMouseMove compares the pick against it to
        /// skip cursor updates while hovering the same object or sim, and MapViewModeEnabled resets
        /// it to the current pick.
        /// </summary>
        private static ulong sLastMousedOverObjectID = 0xFFFFFFFFFFFFFFFF;

        /// <summary>
        /// OnTick samples every third tick with this value; it must stay nonzero, because integer
        /// modulo by zero throws DivideByZeroException.
        /// </summary>
        private uint mPickUpdateFrequency = 3;

        //--------------------------------------------------------------------------------

        /// <summary>
        /// SceneMgrWindow constructor.
        /// </summary>
        protected internal SceneMgrWindow(uint winHandle)
            : base(winHandle)
        {
        }

        /// <summary>
        /// Wraps the native window handle in a new instance; Init is not called here.
        /// </summary>
        internal static SceneMgrWindow Create(uint winHandle)
        {
            return new SceneMgrWindow(winHandle);
        }

        //--------------------------------------------------------------------------------

        // Inherited from WindowBase.
        public override void Init()
        {
            // Register events we want window messages for.
            this.MouseUp += new UIEventHandler<UIMouseEventArgs>(this.SceneMgrWindow_MouseMessage);
            this.MouseDown += new UIEventHandler<UIMouseEventArgs>(this.SceneMgrWindow_MouseMessage);
            this.MouseMove += new UIEventHandler<UIMouseEventArgs>(this.SceneMgrWindow_MouseMessage);
            this.MouseWheel += new UIEventHandler<UIMouseEventArgs>(this.SceneMgrWindow_MouseMessage);
            this.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(this.SceneMgrWindow_FocusLost);

            this.TriggerDown += new UIEventHandler<UITriggerEventArgs>(this.OnTriggerDown);
            this.TriggerUp += new UIEventHandler<UITriggerEventArgs>(this.OnTriggerUp);
            this.Tick += new UIEventHandler<UIEventArgs>(this.OnTick);

            // default scene event handlers
            m_GameMouseMove += new ScenePickHandler(this.OnMouseMove);
            // OnMouseMove joins both move lists so the cursor follows the pick whichever layer
            // receives input. A multicast call returns the last handler's value, which matters for
            // the lists whose result is checked.
            m_UserToolMouseMove += new ScenePickHandler(this.OnMouseMove);
            m_GameMouseUp += new ScenePickHandler(this.OnMouseUp);

            // The drag helper handlers are added after the defaults above, so they come last in
            // each list and their return value is the one the user-tool path acts on.
            SetupMouseHandlers();

            RegisterCameraCursors();

            // Register the ingame trigger hook (we want to hook up on ingame events)
            mTriggerHandleGame = AddTriggerHook("script_ingame", TriggerActivationMode.kManual, 0);

            // Now register the userTools hook (make second so userTools gets event first)
            mTriggerHandleUserTools = AddTriggerHook("userTools", TriggerActivationMode.kManual, 1);

            // Default to game control
            mbForwardEventsToGame = false;
            // Both flags start false so StartForwardingEventsToGame really activates the game
            // hook; hooks added with manual activation stay inactive until ActivateTriggerHook is
            // called.
            mbForwardEventsToUserTools = false;
            StartForwardingEventsToGame();

            // Keeps mbIgnoreMouseFromCamera in step with camera controller switches.
            CameraController.OnCameraControllerSwitchCallback += new CameraController.CameraControllerSwitchHandler(OnCameraControllerSwitch);
        }

        // Inherited from WindowBase.
        public override void Dispose()
        {
            // Removing a freshly created delegate works because delegate equality compares target
            // and method. Teardown follows Init: default handlers, trigger hooks, camera cursor,
            // then the drag helpers and drag cursors added by SetupMouseHandlers.
            m_GameMouseMove -= new ScenePickHandler(this.OnMouseMove);
            m_UserToolMouseMove -= new ScenePickHandler(this.OnMouseMove);
            m_GameMouseUp -= new ScenePickHandler(this.OnMouseUp);

            if (mTriggerHandleGame != 0xFFFFFFFF)
            {
                RemoveTriggerHook(mTriggerHandleGame);
                mTriggerHandleGame = 0xFFFFFFFF;
            }

            if (mTriggerHandleUserTools != 0xFFFFFFFF)
            {
                RemoveTriggerHook(mTriggerHandleUserTools);
                mTriggerHandleUserTools = 0xFFFFFFFF;
            }

            DeregisterCameraCursors();
            ShutdownMouseHandlers();

            CameraController.OnCameraControllerSwitchCallback -= new CameraController.CameraControllerSwitchHandler(OnCameraControllerSwitch);

            base.Dispose();
        }

        //--------------------------------------------------------------------------------

        // Map view mode
        public bool MapViewModeEnabled
        {
            get
            {
                return mbMapViewMode;
            }
            set
            {
                mbMapViewMode = value;

                // Re-picks at once and resets sLastMousedOverObjectID, so the cursor switches to
                // or from the magnifying glass without waiting for a move or tick.
                ScenePickArgs pickArgs = GetPickArgs();
                sLastMousedOverObjectID = pickArgs.mObjectId;

                ChangeCursorIfNeeded(pickArgs);
            }
        }

        public bool ForwardingEventsToGame
        {
            get
            {
                return mbForwardEventsToGame;
            }
        }

        public bool ForwardingEventsToUserTools
        {
            get
            {
                return mbForwardEventsToUserTools;
            }
        }

        public bool IgnoreMouseFromCamera
        {
            get
            {
                return mbIgnoreMouseFromCamera;
            }
        }

        //--------------------------------------------------------------------------------

        // Forward mouse events to game
        public void StartForwardingEventsToGame()
        {
            // Stop forwarding events to userTools
            StopForwardingEventsToUserTools();

            // Start forwarding events to game
            if (!mbForwardEventsToGame)
            {
                // Calling this while already forwarding to the game changes nothing; in user-tool
                // mode the user-tool hook is deactivated first, so at most one hook is ever
                // active.
                ActivateTriggerHook(mTriggerHandleGame);
                mbForwardEventsToGame = true;
            }
        }

        // Forward mouse events to userTools
        public void StartForwardingEventsToUserTools()
        {
            // Stop forwarding events to game
            StopForwardingEventsToGame();

            // Start forwarding events to userTools
            if (!mbForwardEventsToUserTools)
            {
                // The game hook is stopped first, so mbForwardEventsToGame is always false once
                // this sets mbForwardEventsToUserTools.
                ActivateTriggerHook(mTriggerHandleUserTools);
                mbForwardEventsToUserTools = true;
            }
        }

        // Stop forwarding events to game
        private void StopForwardingEventsToGame()
        {
            // The flag check makes repeated stops do nothing and keeps activate and deactivate
            // calls paired.
            if (mbForwardEventsToGame)
            {
                DeactivateTriggerHook(mTriggerHandleGame);
                mbForwardEventsToGame = false;
            }
        }

        // Stop forwarding events to userTools
        private void StopForwardingEventsToUserTools()
        {
            if (mbForwardEventsToUserTools)
            {
                DeactivateTriggerHook(mTriggerHandleUserTools);
                mbForwardEventsToUserTools = false;
            }
        }

        // Reset state, don't forward any events
        public void StopForwardingAllEvents()
        {
            // Leaves both flags false; SceneMgrWindow_MouseMessage then acts only on a
            // right-button release during a blueprint preview.
            StopForwardingEventsToGame();
            StopForwardingEventsToUserTools();
        }

        // Scene event registration functions
        public event ScenePickHandler GameMouseDown
        {
            // Public registration points for the private delegate fields that the dispatch methods
            // invoke directly; Synchronized makes each add and remove lock on this instance.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add 
            { 
                m_GameMouseDown += value; 
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove 
            { 
                m_GameMouseDown -= value; 
            }
        }

        public event ScenePickHandler GameMouseUp
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add 
            { 
                m_GameMouseUp += value; 
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove 
            { 
                m_GameMouseUp -= value; 
            }
        }

        public event ScenePickHandler GameMouseMove
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add 
            { 
                m_GameMouseMove += value; 
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove 
            { 
                m_GameMouseMove -= value; 
            }
        }

        /// <summary>
        /// A handler added here runs before the raw left-press forwarding; if the combined call
        /// returns true, UserToolUtils does not get MOUSEEVENT_LEFT_BUTTON_DOWN for that press.
        /// </summary>
        public event ScenePickHandler UserToolMouseDown
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add 
            { 
                m_UserToolMouseDown += value; 
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove 
            { 
                m_UserToolMouseDown -= value; 
            }
        }

        public event ScenePickHandler UserToolMouseUp
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add 
            { 
                m_UserToolMouseUp += value; 
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove 
            { 
                m_UserToolMouseUp -= value; 
            }
        }

        public event ScenePickHandler UserToolMouseMove
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add 
            { 
                m_UserToolMouseMove += value; 
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove 
            { 
                m_UserToolMouseMove -= value; 
            }
        }

        //--------------------------------------------------------------------------------

        public ScenePickArgs GetPreviousMouseDownPickArgs()
        {
            // The press snapshot stored by SceneMgrWindow_MouseMessage, read by HandleRightClick
            // through the scene window and by DragHelperOnMouseMove.
            return mPrevMouseDownPickArgs;
        }

        public ScenePickArgs GetPreviousMouseMovePickArgs()
        {
            return mPrevMouseMovePickArgs;
        }

        public ScenePickArgs GetPreviousMouseUpPickArgs()
        {
            return mPrevMouseUpPickArgs;
        }

        //--------------------------------------------------------------------------------

        // Hook up to triggers so we can pick them off once we have forwarded them along
        private void OnTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
        {
            // Nothing happens unless user tools are receiving events.
            if (mbForwardEventsToUserTools)
            {
                // While the compositor's design tool is active, undo and redo go to it and are not
                // forwarded to the user tools.
                if (CASCompositorController.Instance != null && CASCompositorController.Instance.DesignModeToolActive)
                {
                    if (eventArgs.TriggerCode == kTriggerUndo)
                    {
                        CASCompositorController.Instance.Undo();
                        return;
                    }

                    if (eventArgs.TriggerCode == kTriggerRedo)
                    {
                        CASCompositorController.Instance.Redo();
                        return;
                    }
                }

                // During a buy-mode drag the cancel trigger still reaches the user tools.
                if (InventoryPanel.Instance != null && InventoryPanel.Instance.Dragging && !mbBuyModeDrag
                    && eventArgs.TriggerCode == kTriggerCancel)
                {
                    // Cancelling while the inventory is dragging is not forwarded to the user tools.
                    return;
                }

                // Presses go through UserToolUtils' checking forwarder, while OnTriggerUp forwards
                // every release unchecked, so a release arrives even when this method consumed its
                // press.
                UserToolUtils.CheckAndForwardUserToolTriggerEvent(
                    UserToolUtils.TriggerAction.TriggerPressed,
                    eventArgs.TriggerCode
                    );
            }
        }

        private void OnTriggerUp(WindowBase sender, UITriggerEventArgs eventArgs)
        {
            if (mbForwardEventsToUserTools)
            {
                UserToolUtils.ForwardUserToolTriggerEvent(
                    UserToolUtils.TriggerAction.TriggerReleased,
                    eventArgs.TriggerCode
                    );
            }
        }

        //--------------------------------------------------------------------------------

        // Retrieve scene pick parameters at current cursor position local to this window
        public ScenePickArgs GetPickArgs()
        {
            ScenePickArgs args = new ScenePickArgs();
            uint picktype = 0;

            // Each call asks the UI manager for a new pick, so the result reflects the cursor at
            // that moment rather than at the last mouse message.
            UIManager.GetPickInfo(
                this,
                ref args.mX,
                ref args.mY,
                ref args.mObjectId,
                ref picktype,
                ref args.mWorldPos,
                ref args.mDisplayPos,
                ref args.mCASId
                );

            // The pick type comes back as a raw uint and is cast without a range check; a value
            // matching no named type reaches the final else branch of ChangeCursorIfNeeded and
            // shows Disabled.
            args.mObjectType = (ScenePickObjectType)picktype;

            return args;
        }

        //--------------------------------------------------------------------------------

        private void OnTick(WindowBase sender, UIEventArgs eventArgs)
        {
            // Freeze frame stops the background cursor updates too.
            if (this.mbIgnoreMouseFromCamera)
            {
                return;
            }
        
            mBackgroundPickUpdate++;
            // With the default frequency of 3, ticks 3, 6, 9 and so on pick while ticks 1, 2, 4
            // and 5 return early, so the cursor is refreshed even when no mouse message arrives.
            if (mBackgroundPickUpdate % mPickUpdateFrequency != 0)
            {
                return;
            }
        
            ScenePickArgs pickArgs = GetPickArgs();
            ChangeCursorIfNeeded(pickArgs);
        }

        // Handle event from scene window.
        private void SceneMgrWindow_MouseMessage(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // Capture is released before the freeze-frame check, so a press captured earlier is
            // let go even if the camera switched to freeze frame in between.
            if (eventArgs.Type == kMsgMouseReleased)
            {
                UIManager.ReleaseCapture(
                    InputContext.kICMouse,
                    this
                    );
            }
        
            if (this.mbIgnoreMouseFromCamera)
            {
                return;
            }
        
            ScenePickArgs pickArgs = GetPickArgs();

            // A press captures the mouse to this window, so the matching release and the moves of
            // a drag come back here even after the cursor leaves it.
            if (eventArgs.Type == kMsgMousePressed)
            {
                UIManager.SetCaptureTarget(
                    InputContext.kICMouse,
                    this
                    );
            }

            // The raw event is attached before the snapshots are stored, so stored args carry
            // their mouse event; OnMouseUp and the DragHelper handlers read mMouseEvent.
            pickArgs.mMouseEvent = eventArgs;
        
            if (eventArgs.Type == kMsgMousePressed)
            {
                mPrevMouseDownPickArgs = pickArgs;
            }
            if (eventArgs.Type == kMsgMouseMoved)
            {
                mPrevMouseMovePickArgs = pickArgs;
            }
            if (eventArgs.Type == kMsgMouseReleased)
            {
                mPrevMouseUpPickArgs = pickArgs;
            }
        
            // Pass on message
            if (mbForwardEventsToUserTools)
            {
                // In user-tool mode a release hides an open pie menu before the tools see it; the
                // game path does the same inside OnMouseUp.
                if (eventArgs.Type == kMsgMouseReleased && PieMenu.IsVisible)
                {
                    PieMenu.Hide();
                }
                
                ForwardEventsToUserTools(
                    sender, 
                    eventArgs, 
                    ref pickArgs
                    );
            }
            else if (mbForwardEventsToGame)
            {
                ForwardEventsToGame(
                    sender, 
                    eventArgs, 
                    ref pickArgs
                    );
            }
            else if (BlueprintController.IsPreviewing && eventArgs.Type == kMsgMouseReleased && 
                eventArgs.MouseKey == MouseKeys.kMouseRight)
            {
                // With neither hook active, only a right release during a blueprint preview is
                // handled, and it may move the camera to the clicked point.
                HandleRightClick(eventArgs, ref pickArgs);
            }
        }

        // Handle event from scene window.
        private void SceneMgrWindow_FocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            // Losing mouse focus in user-tool mode sends the tools a lost-focus event with
            // coordinates, key and modifiers all zero; loss of other input contexts is ignored.
            if (mbForwardEventsToUserTools && eventArgs.InputContext == InputContext.kICMouse)
            {
                UserToolUtils.ForwardUserToolMouseEvent(
                    UserToolUtils.UserToolMouseEventType.MOUSEEVENT_LOST_FOCUS,
                    0.0f,
                    0.0f,
                    0,
                    0);
            }
        }

        //--------------------------------------------------------------------------------

        private void HandleRightClick(UIMouseEventArgs eventArgs,  ref ScenePickArgs pickArgs)
        {
            // Ctrl+right click never moves the camera. Otherwise it counts as a click only if the
            // squared distance from the last press to the cursor is within
            // kMouseDragDistanceSquared: were that 16, a press at (100,100) with the cursor at
            // (103,102) gives 9+4=13 and passes, while (105,100) gives 25 and is treated as a
            // drag.
            if ((eventArgs.Modifiers & Modifiers.kModifierMaskControl) == 0)
            {
                // The press snapshot is read through the window UIManager reports as the scene
                // window; a null window or a snapshot without a mouse event skips the camera move.
                SceneMgrWindow win = UIManager.GetSceneWindow();
                if (win != null)
                {
                    ScenePickArgs pickArgs2 = win.GetPreviousMouseDownPickArgs();

                    if (pickArgs2.mMouseEvent != null)
                    {
                        //  No motion detected
                        if ((pickArgs2.mMouseEvent.MousePosition - UIManager.GetCursorPosition()).LengthSqr() <= UIManager.kMouseDragDistanceSquared)
                        {
                            // An Invalid pick has nothing to aim at; otherwise the camera lerps
                            // toward the picked display position.
                            if (pickArgs.mObjectType != ScenePickObjectType.Invalid)
                            {
                                CameraController.RequestLerpToTarget(pickArgs.mDisplayPos, 1.5f, false);
                            }
                        }
                    }
                }
            }
        }

        // Forward mouse event to user tools
        private void ForwardEventsToUserTools(WindowBase sender, UIMouseEventArgs eventArgs, ref ScenePickArgs pickArgs)
        {
            // Only left presses and releases are claimed: a handler returning true holds back the
            // raw UserToolUtils event, and either way Handled is set so later listeners skip it.
            // Right releases go to HandleRightClick, and other buttons stay unhandled.
            if (eventArgs.Type == kMsgMousePressed)
            {
                if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
                {
                    if (m_UserToolMouseDown == null || (m_UserToolMouseDown(this, ref pickArgs) == false))
                    {
                        UserToolUtils.ForwardUserToolMouseEvent(
                                UserToolUtils.UserToolMouseEventType.MOUSEEVENT_LEFT_BUTTON_DOWN,
                                eventArgs.MousePosition.x,
                                eventArgs.MousePosition.y,
                                (uint)eventArgs.MouseKey,
                                (uint)eventArgs.Modifiers
                            );
                    }

                    eventArgs.Handled = true;
                }

            }
            else if (eventArgs.Type == kMsgMouseReleased)
            {
                if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
                {
                    if (m_UserToolMouseUp == null || (m_UserToolMouseUp(this, ref pickArgs) == false))
                    {
                        UserToolUtils.ForwardUserToolMouseEvent(
                                UserToolUtils.UserToolMouseEventType.MOUSEEVENT_LEFT_BUTTON_UP,
                                eventArgs.MousePosition.x,
                                eventArgs.MousePosition.y,
                                (uint)eventArgs.MouseKey,
                                (uint)eventArgs.Modifiers
                            );
                    }

                    eventArgs.Handled = true;
                }
                else if (eventArgs.MouseKey == MouseKeys.kMouseRight)
                {
                    HandleRightClick(eventArgs, ref pickArgs);
                }

            }
            else if (eventArgs.Type == kMsgMouseMoved)
            {
                // Moves are forwarded whatever the button state and never set Handled here; with
                // DragHelperOnMouseMove last in m_UserToolMouseMove, a pickup it starts keeps this
                // raw move from the tools.
                if (m_UserToolMouseMove == null || (m_UserToolMouseMove(this, ref pickArgs) == false))
                {
                    UserToolUtils.ForwardUserToolMouseEvent(
                                UserToolUtils.UserToolMouseEventType.MOUSEEVENT_MOVED,
                                eventArgs.MousePosition.x,
                                eventArgs.MousePosition.y,
                                (uint)eventArgs.MouseKey,
                                (uint)eventArgs.Modifiers
                            );
                }
            }

            // Since the move branch above never sets Handled, this runs for every move unless a
            // handler set Handled on the shared event, so the game move handlers keep updating the
            // cursor and watching for pickups in user-tool mode.
            if (eventArgs.Type == kMsgMouseMoved && eventArgs.Handled == false)
            {
                TriggerScenePickHandler(m_GameMouseMove, eventArgs, ref pickArgs);
            }
        }

        // Forward mouse event to game
        private void ForwardEventsToGame(WindowBase sender, UIMouseEventArgs eventArgs, ref ScenePickArgs pickArgs)
        {
            // Game handlers receive every button, and unlike the user-tool path their return
            // values are ignored and nothing sets Handled.
            if(eventArgs.Type == kMsgMousePressed)
            {
                TriggerScenePickHandler(m_GameMouseDown, eventArgs, ref pickArgs);
            }
            else if (eventArgs.Type == kMsgMouseReleased)
            {
                TriggerScenePickHandler(m_GameMouseUp, eventArgs, ref pickArgs);
            }
            else if (eventArgs.Type == kMsgMouseMoved)
            {
                TriggerScenePickHandler(m_GameMouseMove, eventArgs, ref pickArgs);
            }
        }

        //--------------------------------------------------------------------------------

        // Trigger a scene pick event to listeners
        private void TriggerScenePickHandler(ScenePickHandler baseHandler, UIMouseEventArgs eventArgs, ref ScenePickArgs pickArgs)
        {
            // Null means no listeners. The multicast call runs the handlers in the order they were
            // added, all on the same ref args, so a change one makes is seen by the next.
            if (baseHandler != null)
            {
                baseHandler(this, ref pickArgs);
            }
        }

        //--------------------------------------------------------------------------------

        // Update the cursor for the current mouse position
        private void ChangeCursorIfNeeded(ScenePickArgs eventArgs)
        {
            // Outside live mode, and while user tools own input, the cursor is left as it is. The
            // remaining checks run in priority order: map-view hit mode, suppressed zoom-in, map
            // view, then pick type.
            if (Responder.Instance.InLiveMode == false)
            {
                return;
            }

            if (mbForwardEventsToUserTools)
            {
                // Don't change cursor for user tools
                return;
            }

            // This test comes before map view, so in get-hit-from-map-view mode the cursor is
            // RouteTo whatever lies under it.
            if (Responder.Instance.CameraModel.IsGetHitFromMapViewModeEnabled)
            {
                CursorID = (uint)CursorIDs.RouteTo;
                return;
            }

            if (Responder.Instance.CameraModel.SuppressZoomIn)
            {
                CursorID = (uint)CursorIDs.Default;
                return;
            }

            // In map view the pick type is ignored: the magnifying glass shows unless a pie menu
            // is open.
            if (this.mbMapViewMode)
            {
                if (!PieMenu.IsVisible)
                {
                    CursorID = (uint)CursorIDs.MapViewMagnifyingGlass;
                }
                else
                {
                    CursorID = (uint)CursorIDs.Default;
                }
            }
            else
            {
                // Get new cursor ID based on pick type
                if ((eventArgs.mObjectType == ScenePickObjectType.Object) ||
                    (eventArgs.mObjectType == ScenePickObjectType.Sim))
                {
                    // Objects and sims with valid interactions for the current sim get the
                    // interactive cursors, except terrain mimics, which get a routing cursor like
                    // ground. Without interactions, only an object the hand tool can pick up gets
                    // Grabbable; everything else is Disabled.
                    ObjectGuid objGuid = new ObjectGuid(eventArgs.mObjectId);
                    if (Responder.Instance.HudModel.CurrentSimHasValidInteractionsOn(objGuid, eventArgs))
                    {
                        if (Responder.Instance.HudModel.IsObjectTerrainMimic(objGuid))
                        {
                            CursorID = GetRoutingCursorIdForLocation(eventArgs.mWorldPos);
                        }
                        else
                        {
                            if (eventArgs.mObjectType == ScenePickObjectType.Object)
                            {
                                // The pickup test is made on the guid HandToolGetObjectToAttach
                                // returns for the pick, not on the picked guid itself; an invalid
                                // result gives Interactive.
                                ObjectGuid objGuidToAttach = Responder.Instance.LiveDragHelperModel.HandToolGetObjectToAttach(objGuid);
                                if ((objGuidToAttach != ObjectGuid.InvalidObjectGuid) && 
                                    Responder.Instance.LiveDragHelperModel.HandToolCanPickupObject(objGuidToAttach, false))
                                {
                                    CursorID = (uint)CursorIDs.InteractiveDraggable;
                                }
                                else
                                {
                                    CursorID = (uint)CursorIDs.Interactive;
                                }
                            }
                            else
                            {
                                CursorID = (uint)CursorIDs.SimInteractive;
                            }
                        }
                    }
                    else
                    {
                        if (eventArgs.mObjectType == ScenePickObjectType.Object)
                        {
                            ObjectGuid objGuidToAttach = Responder.Instance.LiveDragHelperModel.HandToolGetObjectToAttach(objGuid);
                            if ((objGuidToAttach != ObjectGuid.InvalidObjectGuid) && 
                                Responder.Instance.LiveDragHelperModel.HandToolCanPickupObject(objGuidToAttach, false))
                            {
                                CursorID = (uint)CursorIDs.Grabbable;
                            }
                            else
                            {
                                CursorID = (uint)CursorIDs.Disabled;
                            }
                        }
                        else
                        {
                            CursorID = (uint)CursorIDs.Disabled;
                        }
                    }
                }
                else if ((eventArgs.mObjectType == ScenePickObjectType.Floor) ||
                         (eventArgs.mObjectType == ScenePickObjectType.Terrain) ||
                         (eventArgs.mObjectType == ScenePickObjectType.RoadStreet) ||
                         (eventArgs.mObjectType == ScenePickObjectType.RoadSidewalk))
                {
                    // Ground picks whose mCASId is 0xf00d are judged by the terrain object's
                    // interactions, as water is; other ground picks get a routing cursor for their
                    // world position.
                    if (eventArgs.mCASId == 0xf00d)
                    {
                        IHudModel hudModel = Responder.Instance.HudModel;
                        if (hudModel.CurrentSimHasValidInteractionsOn(hudModel.TerrainObjectGuid, eventArgs))
                        {
                            this.CursorID = (uint) CursorIDs.Interactive;
                        }
                        else
                        {
                            this.CursorID = (uint) CursorIDs.Disabled;
                        }
                    }
                    else
                    {
                        this.CursorID = GetRoutingCursorIdForLocation(eventArgs.mWorldPos);
                    }

                }
                else if ((eventArgs.mObjectType == ScenePickObjectType.PoolWall) ||
                         (eventArgs.mObjectType == ScenePickObjectType.WaterPond) ||
                         (eventArgs.mObjectType == ScenePickObjectType.WaterSea) ||
                         (eventArgs.mObjectType == ScenePickObjectType.WaterPool) ||
                         (eventArgs.mObjectType == ScenePickObjectType.WaterFountain))
                {
                    // Pool walls and water never get a routing cursor; the terrain object's
                    // interactions choose Interactive or Disabled.
                    IHudModel hudModel = Responder.Instance.HudModel;
                    if (hudModel.CurrentSimHasValidInteractionsOn(hudModel.TerrainObjectGuid, eventArgs))
                    {
                        CursorID = (uint)CursorIDs.Interactive;
                    }
                    else
                    {
                        this.CursorID = (uint)CursorIDs.Disabled;
                    }
                }
                else if (eventArgs.mObjectType == ScenePickObjectType.Wall)
                {
                    // For Wall picks mObjectId is passed to the lot queries. Residential lots show
                    // unoccupied, then celebrity, then owned, tested in that order; other lots
                    // show Interactive or Disabled by their interactions.
                    if (Responder.Instance.HudModel.IsResidentialLotID(eventArgs.mObjectId))
                    {
                        if (Responder.Instance.HudModel.IsLotUnoccupied(eventArgs.mObjectId))
                        {
                            CursorID = (uint)CursorIDs.UnoccupiedLot;
                        }
                        else if (Responder.Instance.HudModel.IsCelebrityLot(eventArgs.mObjectId))
                        {
                            CursorID = (uint)CursorIDs.CelebrityLot;
                        }
                        else
                        {
                            CursorID = (uint)CursorIDs.OwnedResidentialLot;
                        }
                    }
                    else
                    {
                        if (Responder.Instance.HudModel.LotHasValidInteractions(eventArgs.mObjectId, eventArgs))
                        {
                            CursorID = (uint)CursorIDs.Interactive;
                        }
                        else
                        {
                            CursorID = (uint)CursorIDs.Disabled;
                        }
                    }
                }
                else 
                {
                    // Any other pick type, Invalid included, shows Disabled.
                    CursorID = (uint)CursorIDs.Disabled;
                }
            }
        }

        //--------------------------------------------------------------------------------

        private uint GetRoutingCursorIdForLocation(Vector3 worldPos)
        {
            IHudModel hudModel = Responder.Instance.HudModel;

            // Babies never get a routing cursor. Otherwise a route is tried only when
            // CurrentSimScubaLotTest passes for the point, and an empty route for the current sim
            // then chooses RouteTo or CannotRouteTo; a failed test or a null route falls through
            // to Disabled.
            if (hudModel.SimAge != CASAgeGenderFlags.Baby)
            {
                bool isScubaLotTest = hudModel.CurrentSimScubaLotTest(worldPos);
                if (isScubaLotTest)
                {
                    Route route = hudModel.CreateEmptyRouteForCurrentSim();
                    if (route != null)
                    {
                        if (route.IsPointRoutable(worldPos))
                        {
                            return (uint)CursorIDs.RouteTo;
                        }
                        else
                        {
                            return (uint)CursorIDs.CannotRouteTo;
                        }
                    }
                }
            }
            
            return (uint)CursorIDs.Disabled;
        }

        //--------------------------------------------------------------------------------

        // Scene event handlers

        private bool OnMouseMove(WindowBase sender, ref ScenePickArgs eventArgs)
        {
            ScenePickArgs pickArgsDown = GetPreviousMouseDownPickArgs();

            // The cursor is left alone only while the pick stays on the same Object or Sim as last
            // time; every other pick type updates it on each call. Returning false never claims
            // the event, so later handlers still run.
            if ((eventArgs.mObjectId != sLastMousedOverObjectID) ||
                ((eventArgs.mObjectType != ScenePickObjectType.Object) &&
                 (eventArgs.mObjectType != ScenePickObjectType.Sim)))
            {
                sLastMousedOverObjectID = eventArgs.mObjectId;

                // Do this every time except if we have moused over an invalid object and are still
                // doing so
                ChangeCursorIfNeeded(eventArgs);
            }

            return false;
        }

        private bool OnMouseUp(WindowBase sender, ref ScenePickArgs eventArgs)
        {
            // A release first just closes an open pie menu. In map view a left release on a valid
            // pick that cannot leave map view (tutorial, CAS, game entry or suppressed zoom) does
            // nothing, while other buttons in map view still go to gameplay unless the camera is
            // frozen or inactive.
            if (PieMenu.IsVisible)
            {
                PieMenu.Hide();
            }
            else if(mbMapViewMode && eventArgs.mMouseEvent.MouseKey == MouseKeys.kMouseLeft && 
                eventArgs.mObjectType != ScenePickObjectType.Invalid)
            {
                // Exit map view mode
                if (Responder.Instance.CameraModel.IsGetHitFromMapViewModeEnabled)
                {
                    // The mayor mode letterbox get hit is special
                    Responder.Instance.CameraModel.GetHitFromMapViewModeData.OnHitFromMapView(eventArgs.AsGameObjectHit());
                    Responder.Instance.CameraModel.ToggleMapView();
                    return true;
                }
                else if (!Responder.Instance.TutorialModel.IsTutorialRunning() &&
                    !Responder.Instance.HudModel.IsCasState() &&
                    !Responder.Instance.HudModel.IsGameEntryState() &&
                    !Responder.Instance.CameraModel.SuppressZoomIn)
                {
                    CameraController.RequestLerpToTarget(eventArgs.mDisplayPos, 1.0f, false);
                    Responder.Instance.CameraModel.ToggleMapView();
                    return true;
                }
            }
            else if (CameraController.GetControllerType() != CameraControllerType.kFreezeFrame &&
                         CameraController.GetControllerType() != CameraControllerType.kInactive)
            {
                Responder.Instance.HudModel.ForwardGameplayClickEvent(eventArgs);
                return true;
            }

            return false;
        }

        //--------------------------------------------------------------------------------

        private void RegisterCameraCursors()
        {
            // Loads the CameraCursors layout and registers its window with export id 1 as the
            // RotateCamera cursor, passing (15, 15) as the position.
            ResourceKey key = ResourceKey.CreateUILayoutKey("CameraCursors", 0);
            Layout layout = UIManager.LoadLayout(key);

            WindowBase root = layout.GetWindowByExportID(1);
            UIManager.RegisterWindowCursor(
                (uint)CursorIDs.RotateCamera,
                root,
                new Vector2(15, 15)
                );
        }

        private void DeregisterCameraCursors()
        {
            UIManager.DeRegisterWindowCursor((uint)CursorIDs.RotateCamera);
        }

        private void OnCameraControllerSwitch(CameraControllerType type)
        {
            // Any switch away from freeze frame clears the flag, so mouse handling resumes with
            // the next message.
            this.mbIgnoreMouseFromCamera = type == CameraControllerType.kFreezeFrame;
        }

        //--------------------------------------------------------------------------------

        private void SetupMouseHandlers()
        {
            // Starts with no pending press. The drag helper joins the game down, up and move lists
            // and also the user-tool move list, but presses and releases are recorded only on the
            // game path.
            mMouseClickPos = kInvalidMousePos;

            this.m_GameMouseDown += new ScenePickHandler(this.DragHelperOnMouseDown);
            this.m_GameMouseUp += new ScenePickHandler(this.DragHelperOnMouseUp);
            this.m_GameMouseMove += new ScenePickHandler(this.DragHelperOnMouseMove);
            this.m_UserToolMouseMove += new ScenePickHandler(this.DragHelperOnMouseMove);

            this.DragEnter += new UIEventHandler<UIDragEventArgs>(this.OnDragEnter);
            this.DragLeave += new UIEventHandler<UIDragEventArgs>(this.OnDragLeave);
            this.DragOver += new UIEventHandler<UIDragEventArgs>(this.OnDragOver);
            this.DragQueryContinue += new UIEventHandler<UIQueryContinueDragEventArgs>(this.OnDragQueryContinue);
            this.DragDrop += new UIEventHandler<UIDragEventArgs>(this.OnDragDrop);
            this.DragEnd += new UIEventHandler<UIDragEventArgs>(this.OnDragEnd);

            Responder.Instance.GameStateChanging += new GameStateChangingDelegate(this.OnGameStateChanging);

            RegisterDragCursors();
        }

        private void ShutdownMouseHandlers()
        {
            this.m_GameMouseDown -= new ScenePickHandler(this.DragHelperOnMouseDown);
            this.m_GameMouseUp -= new ScenePickHandler(this.DragHelperOnMouseUp);
            this.m_GameMouseMove -= new ScenePickHandler(this.DragHelperOnMouseMove);
            this.m_UserToolMouseMove -= new ScenePickHandler(this.DragHelperOnMouseMove);

            this.DragEnter -= new UIEventHandler<UIDragEventArgs>(this.OnDragEnter);
            this.DragLeave -= new UIEventHandler<UIDragEventArgs>(this.OnDragLeave);
            this.DragOver -= new UIEventHandler<UIDragEventArgs>(this.OnDragOver);
            this.DragQueryContinue -= new UIEventHandler<UIQueryContinueDragEventArgs>(this.OnDragQueryContinue);
            this.DragDrop -= new UIEventHandler<UIDragEventArgs>(this.OnDragDrop);
            this.DragEnd -= new UIEventHandler<UIDragEventArgs>(this.OnDragEnd);

            Responder.Instance.GameStateChanging -= new GameStateChangingDelegate(this.OnGameStateChanging);

            UnregisterDragCursors();
        }

        //--------------------------------------------------------------------------------

        private void OnDragEnd(WindowBase sender, UIDragEventArgs eventArgs)
        {
            // A false Result means the drag failed or was cancelled: the stack is cleared,
            // forwarding returns to the game, and live mode closes the user tools. With a true
            // Result and objects left on the stack, LiveDragEnded fires and the drag restarts from
            // this window with the same data, returning before the cleanup below.
            if (!eventArgs.Result)
            {
                if (!mbBuyModeDrag)
                {
                    UserToolUtils.OnClose();
                }
                mDraggedObjectGuids.Clear();
                UpdateEventForwarding();
            }
            else
            {
                if (mDraggedObjectGuids.Count > 0)
                {
                    if (LiveDragEnded != null)
                    {
                        LiveDragEnded();
                    }

                    if (mbBuyModeDrag)
                    {
                        StartBuyModeDrag(this, eventArgs.Data as LiveDragData, false);
                    }
                    else
                    {
                        StartLiveDrag(this, eventArgs.Data as LiveDragData);
                    }
                    return;
                }
                else if (!mbBuyModeDrag)
                {
                    UserToolUtils.OnClose();
                }
            }

            // Cleanup for a failed drag and for a successful one that emptied the stack: detach
            // the World callbacks, refresh cursors, leave buy mode, unhighlight the last picked
            // object unless it belongs to the secondary inventory, then notify listeners.
            UnregisterLiveDragEvents();
            UpdateDragCursors();

            mbBuyModeDrag = false;

            if (ShouldUnHighlight(mLastPickedObjectGuid))
            {
                World.SetObjectHighlight(mLastPickedObjectGuid, false);
            }

            if (LiveDragEnded != null)
            {
                LiveDragEnded();
            }
        }

        private void OnDragDrop(WindowBase sender, UIDragEventArgs eventArgs)
        {
            // Only LiveDragData drops are handled; in a buy-mode drag nothing is done here except
            // refreshing cursors, and Result keeps the value it arrived with.
            if (eventArgs.Data is LiveDragData)
            {
                ScenePickArgs pickArgs = GetPickArgs();
                ObjectGuid objGuid = new ObjectGuid(pickArgs.mObjectId);

                if (!mbBuyModeDrag)
                {
                    // Dropping onto an object or sim is tried only when it is valid, is not the
                    // top dragged object, the top object is not slotted and the target is not a
                    // rug. A target that accepts the drop receives it while mDroppingOnObjectData
                    // is set; otherwise the object is placed if placement is valid, else the drop
                    // fails.
                    if (((pickArgs.mObjectType == ScenePickObjectType.Object) ||
                         (pickArgs.mObjectType == ScenePickObjectType.Sim)) &&
                        objGuid != ObjectGuid.InvalidObjectGuid &&
                        objGuid != TopDraggedObject &&
                        Responder.Instance.LiveDragHelperModel.ObjectCurrentlySlotted(TopDraggedObject) == false &&
                        Responder.Instance.LiveDragHelperModel.ObjectIsRug(objGuid) == false)
                    {
                        if (Responder.Instance.LiveDragHelperModel.HandToolCanDropOnObject(objGuid))
                        {
                            mDroppingOnObjectData = eventArgs.Data as LiveDragData;
                            Responder.Instance.LiveDragHelperModel.HandToolDropOnObject(objGuid);
                            Audio.StartSound("ui_object_plop");
                            mDroppingOnObjectData = null;
                        }
                        else if (mbPlacementValid && Responder.Instance.LiveDragHelperModel.HandToolCanPlace(TopDraggedObject, mbExternalDrag))
                        {
                            World.HandToolShow();
                            EndSceneWindowDrag(eventArgs);
                            eventArgs.Result = mbPlacementValid;                                
                        }
                        else
                        {
                            eventArgs.Result = false;
                        }
                    }
                    else
                    {
                        // Any other drop places the object: the hand tool is shown, the user tools
                        // get a left release at the drop point, and the drop succeeds only if the
                        // last reported placement was valid.
                        World.HandToolShow();
                        EndSceneWindowDrag(eventArgs);
                        eventArgs.Result = mbPlacementValid;                        
                    }
                }

                UpdateDragCursors();
            }
            else
            {
                eventArgs.Result = false;
            }
        }

        private void OnDragQueryContinue(WindowBase sender, UIQueryContinueDragEventArgs eventArgs)
        {
            // A left release drops at once unless this is a buy-mode drag over this window; then a
            // synthetic left release goes to the user tools and the drag drops only once
            // mbEndBuyModeDrag is set. While the left button is held in buy mode each query sends
            // a synthetic left press; every other case continues.
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                if (!eventArgs.MouseDown)
                {
                    if (mbBuyModeDrag && (eventArgs.DestinationWindow == this))
                    {
                        Vector2 screenPos = UIManager.GetCursorPosition();
                        UserToolUtils.ForwardUserToolMouseEvent(
                            UserToolUtils.UserToolMouseEventType.MOUSEEVENT_LEFT_BUTTON_UP,
                            screenPos.x, screenPos.y, (uint)MouseKeys.kMouseLeft, 0);

                        if (mbEndBuyModeDrag)
                        {
                            eventArgs.Action = DragAction.Drop;
                            return;
                        }
                    }
                    else
                    {
                        eventArgs.Action = DragAction.Drop;
                        return;
                    }
                }
                else if (mbBuyModeDrag)
                {
                    Vector2 screenPos = UIManager.GetCursorPosition();
                    UserToolUtils.ForwardUserToolMouseEvent(
                        UserToolUtils.UserToolMouseEventType.MOUSEEVENT_LEFT_BUTTON_DOWN,
                        screenPos.x, screenPos.y, (uint)MouseKeys.kMouseLeft, 0);
                }
            }

            eventArgs.Action = DragAction.Continue;
        }

        private void OnDragEnter(WindowBase sender, UIDragEventArgs eventArgs)
        {
            // Forces a full cursor refresh on entry, then accepts the drag only for a pick on the
            // active lot: any such pick in buy mode, otherwise the same object and placement tests
            // as OnDragOver's live branch. Other drag data leaves Result unchanged here, while
            // OnDragOver sets it false.
            if (eventArgs.Data is LiveDragData)
            {
                World.HandToolShow();
                this.mbForceUpdateCursors = true;

                UpdateDragCursors();

                bool result = false;
                ScenePickArgs pickArgs = GetPickArgs();
                ObjectGuid objGuid = new ObjectGuid(pickArgs.mObjectId);

                if (mDraggedObjectGuids.Count > 0)
                {
                    ObjectGuid draggedObjGuid = mDraggedObjectGuids[0];

                    if (Responder.Instance.LiveDragHelperModel.PickCurrentlyOnActiveLot(pickArgs))
                    {
                        if (!mbBuyModeDrag)
                        {
                            if ((pickArgs.mObjectType == ScenePickObjectType.Object) ||
                                (pickArgs.mObjectType == ScenePickObjectType.Sim))
                            {
                                if (objGuid != ObjectGuid.InvalidObjectGuid && objGuid != draggedObjGuid)
                                {
                                    // A different object or sim under the cursor makes the drag
                                    // acceptable if it takes the dragged object or the dragged
                                    // object is slotted; a valid placement below also suffices.
                                    if (Responder.Instance.LiveDragHelperModel.HandToolCanDropOnObject(objGuid) ||
                                        Responder.Instance.LiveDragHelperModel.ObjectCurrentlySlotted(draggedObjGuid))
                                    {
                                        result = true;
                                    }
                                }
                            }

                            if (mbPlacementValid && Responder.Instance.LiveDragHelperModel.HandToolCanPlace(draggedObjGuid, mbExternalDrag))
                            {
                                result = true;
                            }
                        }
                        else
                        {
                            result = true;
                        }
                    }
                }

                eventArgs.Result = result;
            }
        }

        private void OnDragLeave(WindowBase sender, UIDragEventArgs eventArgs)
        {
            if (eventArgs.Data is LiveDragData)
            {
                // Leaving the scene hides the 3D hand tool, and with objects on the stack
                // UpdateDragCursors then shows the thumbnail because the window under the cursor
                // is no longer this one.
                World.HandToolHide();
                UpdateDragCursors();
            }
        }

        private void OnDragOver(WindowBase sender, UIDragEventArgs eventArgs)
        {
            if (eventArgs.Data is LiveDragData)
            {
                UpdateDragCursors();
                bool result = false;
                ScenePickArgs pickArgs = GetPickArgs();
                ObjectGuid objGuid = new ObjectGuid(pickArgs.mObjectId);

                if (mDraggedObjectGuids.Count > 0)
                {
                    ObjectGuid draggedObjGuid = mDraggedObjectGuids[0];

                    // In buy mode the placement test runs on every drag-over and is stored in
                    // mbPlacementValid for OnDragDrop, with no active-lot requirement; live mode
                    // keeps the validity reported by the hand-tool callback.
                    if (mbBuyModeDrag)
                    {
                        mbPlacementValid = Responder.Instance.LiveDragHelperModel.HandToolCanPlace(draggedObjGuid, mbExternalDrag);
                        result = mbPlacementValid;
                    }
                    else
                    {
                        if (Responder.Instance.LiveDragHelperModel.PickCurrentlyOnActiveLot(pickArgs))
                        {
                            if ((pickArgs.mObjectType == ScenePickObjectType.Object) ||
                                (pickArgs.mObjectType == ScenePickObjectType.Sim))
                            {
                                if (objGuid != ObjectGuid.InvalidObjectGuid && objGuid != draggedObjGuid)
                                {
                                    if (Responder.Instance.LiveDragHelperModel.HandToolCanDropOnObject(objGuid) ||
                                        Responder.Instance.LiveDragHelperModel.ObjectCurrentlySlotted(draggedObjGuid))
                                    {
                                        result = true;
                                    }
                                }
                            }

                            if (mbPlacementValid && Responder.Instance.LiveDragHelperModel.HandToolCanPlace(draggedObjGuid, mbExternalDrag))
                            {
                                result = true;
                            }
                        }
                    }
                }

                eventArgs.Result = result;
            }
            else
            {
                eventArgs.Result = false;
            }
        }

        private bool DragHelperOnMouseMove(WindowBase sender, ref ScenePickArgs eventArgs)
        {
            bool swallow = false;

            ScenePickArgs pickArgsDown = GetPreviousMouseDownPickArgs();
            ObjectGuid objGuidDown = new ObjectGuid(pickArgsDown.mObjectId);

            // The object to attach comes from the press snapshot, not the current pick, so
            // dragging off an object still picks up the one first pressed.
            ObjectGuid objGuidToAttach = Responder.Instance.LiveDragHelperModel.HandToolGetObjectToAttach(objGuidDown);
            ObjectGuid handToolObjGuid = World.HandToolGetObjectHeld();

            // A pickup begins once the cursor, converted to screen space like mMouseClickPos, is
            // past the UI drag distance from the press, the hand tool holds nothing, and the
            // attach target can be picked up and is not in an inventory. The press is cleared
            // before the attempt, so one press makes at most one attempt.
            if (this.mMouseClickPos != kInvalidMousePos)
            {
                if ((sender.Parent.WindowToScreen(eventArgs.mMouseEvent.MousePosition) - this.mMouseClickPos).LengthSqr()
                    > UIManager.kMouseDragDistanceSquared)
                {
                    if ((handToolObjGuid == ObjectGuid.InvalidObjectGuid) &&
                        (objGuidToAttach != ObjectGuid.InvalidObjectGuid) &&
                        Responder.Instance.LiveDragHelperModel.HandToolCanPickupObject(objGuidToAttach, false) &&
                        !Responder.Instance.LiveDragHelperModel.IsObjectInInventory(objGuidToAttach))
                    {
                        mMouseClickPos = kInvalidMousePos;

                        // A successful attach starts a live drag from this window with empty
                        // LiveDragData and returns true, which on the user-tool path keeps this
                        // raw move from the tools.
                        swallow = TryAttachToHandTool(objGuidToAttach, false);
                        if (swallow)
                        {
                            StartLiveDrag(this, new LiveDragData());
                        }
                    }
                }
            }

            return swallow;
        }

        private bool DragHelperOnMouseUp(WindowBase sender, ref ScenePickArgs eventArgs)
        {
            // A left release cancels any pending press, so a later move cannot start a pickup from
            // it.
            if (eventArgs.mMouseEvent.MouseKey == MouseKeys.kMouseLeft)
            {
                mMouseClickPos = kInvalidMousePos;
                return true;
            }

            return false;
        }

        private bool DragHelperOnMouseDown(WindowBase sender, ref ScenePickArgs eventArgs)
        {
            if (eventArgs.mMouseEvent.MouseKey == MouseKeys.kMouseLeft)
            {
                // Stores the press in screen coordinates through the parent window, the same
                // conversion DragHelperOnMouseMove applies; only the left button arms a pickup.
                mMouseClickPos = sender.Parent.WindowToScreen(eventArgs.mMouseEvent.MousePosition);
                return true;
            }

            return false;
        }

        public void EndSceneWindowDrag(UIDragEventArgs args)
        {
            // Sends the user tools a left release at the drop position; nothing is sent when they
            // are not receiving events.
            if (mbForwardEventsToUserTools)
            {
                UserToolUtils.ForwardUserToolMouseEvent(
                    UserToolUtils.UserToolMouseEventType.MOUSEEVENT_LEFT_BUTTON_UP,
                    args.MousePosition.x, args.MousePosition.y, (uint)MouseKeys.kMouseLeft, 0);
            }
        }

        //--------------------------------------------------------------------------------

        private void RegisterDragCursors()
        {
            ResourceKey key = ResourceKey.CreateUILayoutKey("HudInventoryCursors", 0);
            Layout layout = UIManager.LoadLayout(key);
            // The cursor windows are looked up by export ids equal to the DragCursorIds values,
            // and each window's CursorWin position is passed to its registration.
            mValidCursor = layout.GetWindowByExportID(108125440) as InventoryItemWin;
            mInvalidCursor = layout.GetWindowByExportID(108125441) as InventoryItemWin;

            UIManager.RegisterWindowCursor(
                (uint)DragCursorIds.ValidDragCursor,
                mValidCursor,
                mValidCursor.CursorWin.Position
                );
            UIManager.RegisterWindowCursor(
                (uint)DragCursorIds.InvalidDragCursor,
                mInvalidCursor,
                mInvalidCursor.CursorWin.Position
                );
        }

        private void UnregisterDragCursors()
        {
            UIManager.DeRegisterWindowCursor((uint)DragCursorIds.ValidDragCursor);
            UIManager.DeRegisterWindowCursor((uint)DragCursorIds.InvalidDragCursor);

            if (mInvalidCursor != null)
            {
                mInvalidCursor.Dispose();
            }

            if (mValidCursor != null)
            {
                mValidCursor.Dispose();
            }
        }

        private void UpdateDragCursors()
        {
            // Refreshes whichever of the two drag cursors the UI manager still holds, then clears
            // the force flag so later refreshes act only on real changes.
            InventoryItemWin win = UIManager.GetWindowCursor((uint)(DragCursorIds.ValidDragCursor)) as InventoryItemWin;
            if (win != null)
            {
                UpdateDragCursor(win);
            }

            win = UIManager.GetWindowCursor((uint)(DragCursorIds.InvalidDragCursor)) as InventoryItemWin;
            if (win != null)
            {
                UpdateDragCursor(win);
            }

            this.mbForceUpdateCursors = false;
        }

        private bool ShouldUnHighlight(ObjectGuid objGuid)
        {
            // Objects in the secondary inventory keep their highlight; everything else, including
            // objects with no inventory, is unhighlighted.
            IHudModel hudModel = Responder.Instance.HudModel;
            IInventory inventory = hudModel.GetInventoryForObject(objGuid);

            if ((inventory != null) && (inventory == hudModel.SecondaryInventory))
            {
                return false;
            }

            return true;
        }

        private bool ShouldShow2DCursorOnSceneWindow()
        {
            ScenePickArgs pickArgs = GetPickArgs();
            ObjectGuid objGuid = new ObjectGuid(pickArgs.mObjectId);

            // A repeated pick of the same game object reuses the cached answer, so highlight
            // updates and model queries happen only when the picked object changes.
            if (pickArgs.AsGameObjectHit().mType == GameObjectHitType.GameObjPick && 
                objGuid == mLastPickedObjectGuid)
            {
                return mbLastPickedObjectShouldShow2DCursor;
            }

            if (mDraggedObjectGuids.Count > 0)
            {
                ObjectGuid draggedObjGuid = mDraggedObjectGuids[0];
                bool canDropOnObject = false;

                if (objGuid != ObjectGuid.InvalidObjectGuid)
                {
                    if ((pickArgs.mObjectType == ScenePickObjectType.Sim) ||
                        (pickArgs.mObjectType == ScenePickObjectType.Object))
                    {
                        if (!mbBuyModeDrag)
                        {
                            canDropOnObject = Responder.Instance.LiveDragHelperModel.HandToolCanDropOnObject(objGuid);
                        }
                    }
                }

                // The thumbnail shows when the pick is off the active lot or the top object cannot
                // be placed; otherwise only over a sim or object that accepts a drop, which is
                // never the case in buy mode. For example, on the active lot with a placeable
                // object over an accepting target, the answer is true and the target is
                // highlighted.
                mbLastPickedObjectShouldShow2DCursor =
                    !Responder.Instance.LiveDragHelperModel.PickCurrentlyOnActiveLot(pickArgs) ||
                    !Responder.Instance.LiveDragHelperModel.HandToolCanPlace(draggedObjGuid, mbExternalDrag)
                    ? true
                    : canDropOnObject;

                // The previous object loses its highlight before the new one is recorded, so this
                // method leaves at most the current pick highlighted.
                if (ShouldUnHighlight(mLastPickedObjectGuid))
                {
                    World.SetObjectHighlight(mLastPickedObjectGuid, false);
                }

                mLastPickedObjectGuid = objGuid;

                if (mbLastPickedObjectShouldShow2DCursor)
                {
                    if (canDropOnObject)
                    {
                        World.SetObjectHighlight(mLastPickedObjectGuid, true);
                    }
                }

                return mbLastPickedObjectShouldShow2DCursor;
            }

            // With nothing dragged the 3D view is used.
            mbLastPickedObjectShouldShow2DCursor = false;
            return mbLastPickedObjectShouldShow2DCursor;
        }

        private void UpdateDragCursor(InventoryItemWin win)
        {
            if (win != null)
            {
                // The thumbnail is used over any other window, or when
                // ShouldShow2DCursorOnSceneWindow asks for it, and the 3D hand tool is hidden;
                // otherwise the hand tool shows and the thumbnail hides. Each switch happens only
                // when visibility, the stack count or the force flag calls for it, and the count
                // shown is the whole stack.
                WindowBase activeWin = UIManager.GetWindowFromPoint(UIManager.GetCursorPosition());

                ScenePickArgs pickArgs = GetPickArgs();
                ObjectGuid objGuid = new ObjectGuid(pickArgs.mObjectId);

                if (mDraggedObjectGuids.Count > 0)
                {
                    ObjectGuid draggedObjGuid = mDraggedObjectGuids[0];

                    if ((activeWin != this) || ShouldShow2DCursorOnSceneWindow())
                    {
                        if (win.ThumbnailWindow.Visible == false ||
                            mPreviousDraggedObjectGuidsCount != mDraggedObjectGuids.Count ||
                            this.mbForceUpdateCursors)
                        {
                            World.HandToolHide();
                            win.StackItemCount = mDraggedObjectGuids.Count;
                            mPreviousDraggedObjectGuidsCount = mDraggedObjectGuids.Count;

                            win.Thumbnail = draggedObjGuid;
                            win.ThumbnailWindow.Visible = true;
                        }
                    }
                    else
                    {
                        if (win.ThumbnailWindow.Visible == true ||
                            mPreviousDraggedObjectGuidsCount != mDraggedObjectGuids.Count ||
                            this.mbForceUpdateCursors)
                        {
                            World.HandToolShow();
                            win.StackItemCount = mDraggedObjectGuids.Count;
                            mPreviousDraggedObjectGuidsCount = mDraggedObjectGuids.Count;

                            win.ThumbnailWindow.Visible = false;
                        }
                    }
                }
                else
                {
                    // With nothing dragged only the thumbnail is hidden; the hand tool is left as
                    // it is.
                    if (win.ThumbnailWindow.Visible == true)
                    {
                        win.ThumbnailWindow.Visible = false;
                    }
                }
            }
        }

        //--------------------------------------------------------------------------------

        private void RegisterLiveDragEvents()
        {
            if (mbLiveDragEventsRegistered == false)
            {
                World.OnHandToolPickupCallback += new World.HandToolEventHandler(this.HandToolPickupHandler);
                World.OnHandToolEditCallback += new World.HandToolEventHandler(this.HandToolEditHandler);
                World.OnHandToolPlacementValidityChangedCallback += new World.HandToolEventHandler(this.HandToolPlacementValidityChangedHandler);

                mbLiveDragEventsRegistered = true;
            }
        }

        private void UnregisterLiveDragEvents()
        {
            if (mbLiveDragEventsRegistered)
            {
                World.OnHandToolPickupCallback -= new World.HandToolEventHandler(this.HandToolPickupHandler);
                World.OnHandToolEditCallback -= new World.HandToolEventHandler(this.HandToolEditHandler);
                World.OnHandToolPlacementValidityChangedCallback -= new World.HandToolEventHandler(this.HandToolPlacementValidityChangedHandler);

                mbLiveDragEventsRegistered = false;
            }
        }

        //--------------------------------------------------------------------------------

        // Game state callback to stop drag if we roll back to CAS in-game
        private void OnGameStateChanging(Responder.GameSubState previousState, Responder.GameSubState newState)
        {
            // Closes the user tools on every state change, whatever the two states are.
            UserToolUtils.OnClose();
        }

        //--------------------------------------------------------------------------------

        // World message callbacks.

        // Called when the hand tool starts somehow
        private void HandToolPickupHandler(object sender, World.HandToolEventArgs eventArgs)
        {
            World.HandToolPickupEventArgs realEventArgs = eventArgs as World.HandToolPickupEventArgs;

            // Pickups of the selected object are ignored. Otherwise the object goes onto the top
            // of the stack only if the hand tool now holds it, and forwarding switches to the user
            // tools outside buy mode.
            if (realEventArgs.PickupType == ePickupTypeHandTool.kPickup_SelectedObject)
            {
                return;
            }

            if (eventArgs.ObjectId != ObjectGuid.InvalidObjectGuid)
            {
                ObjectGuid objGuid = World.HandToolGetObjectHeld();
                if (objGuid == eventArgs.ObjectId)
                {
                    mDraggedObjectGuids.Insert(0, eventArgs.ObjectId);
                    UpdateDragCursors();
                    UpdateEventForwarding();
                }
            }
        }

        // Called when the object is being moved
        private void HandToolPlacementValidityChangedHandler(object sender, World.HandToolEventArgs eventArgs)
        {
            World.HandToolPlacementValidityEventArgs realEventArgs = eventArgs as World.HandToolPlacementValidityEventArgs;

            if (eventArgs.ObjectId != ObjectGuid.InvalidObjectGuid)
            {
                // A nonzero Valid means placement is valid; events without an object keep the last
                // value.
                mbPlacementValid = (realEventArgs.Valid != 0);
            }
        }

        // Called when the object is dropped, deleted, or the user presses a key (ESC to cancel)
        private void HandToolEditHandler(object sender, World.HandToolEventArgs eventArgs)
        {
            World.HandToolEditEventArgs realEventArgs = eventArgs as World.HandToolEditEventArgs;

            // Rotation leaves the stack and forwarding untouched.
            if (realEventArgs.EditType == World.eEditTypeHandTool.kEditType_Rotate)
            {
                return;
            }

            if (mDraggedObjectGuids.Count > 0)
            {
                // Drop, delete and sell pop the top object. If more remain and the next is not
                // already held, the World callbacks are off while it is attached, so a pickup
                // callback raised by the attach is not handled here and the object is not inserted
                // again; it is then added to the world.
                switch (realEventArgs.EditType)
                {
                    // Dropped.
                    case World.eEditTypeHandTool.kEditType_Default:
                    // Deleted.
                    case World.eEditTypeHandTool.kEditType_Delete:
                    // Sold.
                    case World.eEditTypeHandTool.kEditType_Sell:
                    {
                        mDraggedObjectGuids.RemoveAt(0);

                        if (mDraggedObjectGuids.Count > 0)
                        {
                            ObjectGuid newTopObject = mDraggedObjectGuids[0];
                            if (World.HandToolGetObjectHeld() != newTopObject)
                            {
                                UnregisterLiveDragEvents();
                                World.HandToolAttach(newTopObject, true);
                                RegisterLiveDragEvents();
                            }

                            Responder.Instance.LiveDragHelperModel.AddObjectToWorld(newTopObject);
                        }
                        else if (mbExternalDrag)
                        {
                            // An external drag whose stack has emptied clears its flag and
                            // detaches the World callbacks.
                            mbExternalDrag = false;
                            UnregisterLiveDragEvents();
                        }

                        // An empty stack in buy mode marks the drag ready to end, which
                        // OnDragQueryContinue and ShouldEndBuyModeDrag report.
                        if (mbBuyModeDrag && (mDraggedObjectGuids.Count == 0))
                        {
                            mbEndBuyModeDrag = true;
                        }
                        break;
                    }
                    default:
                        break;
                }
            }

            // Escape, or a delete that emptied the stack, cancels the originating window's drag,
            // and an external drag also drops whatever is left on the stack. Any delete then has
            // the inventory panel remove its top dragged object from the source inventory.
            if ((realEventArgs.EditType == World.eEditTypeHandTool.kEditType_Escape) ||
                ((realEventArgs.EditType == World.eEditTypeHandTool.kEditType_Delete) &&
                 (mDraggedObjectGuids.Count == 0)))
            {
                if (mDragOriginatingWindow != null)
                {
                    mDragOriginatingWindow.CancelDragDrop();
                }

                if (mbExternalDrag)
                {
                    mDraggedObjectGuids.Clear();
                    mbExternalDrag = false;
                    UnregisterLiveDragEvents();
                }
            }

            if ((realEventArgs.EditType == World.eEditTypeHandTool.kEditType_Delete) &&
                (InventoryPanel.Instance != null))
            {
                InventoryPanel.Instance.RemoveTopDraggedObjectFromOriginatingInventory();
            }

            // After escape in live mode the cursors are not refreshed here; every other edit
            // refreshes them, and forwarding is always re-evaluated from the stack.
            if (mbBuyModeDrag || realEventArgs.EditType != World.eEditTypeHandTool.kEditType_Escape)
            {
                UpdateDragCursors();
            }

            UpdateEventForwarding();
        }

        private void UpdateEventForwarding()
        {
            // Buy mode leaves forwarding untouched. Otherwise a non-empty stack means user tools
            // and an empty one the game, so popping the last dropped object (count 0) brings game
            // forwarding back.
            if (!mbBuyModeDrag)
            {
                if (mDraggedObjectGuids.Count > 0)
                {
                    StartForwardingEventsToUserTools();
                }
                else
                {
                    StartForwardingEventsToGame();
                }
            }
        }

        //--------------------------------------------------------------------------------

        public List<ObjectGuid> DraggedObjects
        {
            // Returns the live list rather than a copy, so changes made by callers act on the
            // stack directly.
            get
            {
                return mDraggedObjectGuids;
            }
        }

        internal void PurgeHandToolObjects()
        {
            // Empties the stack without adding it to any inventory, removing the top object from
            // the world and detaching the hand tool.
            ConsumeDraggedObjects(null, true);
        }

        internal bool SellItemsOnHandTool()
        {
            // Expects at least one dragged object; on an empty list the index throws
            // ArgumentOutOfRangeException. The top object is popped before the detach; if the hand
            // tool held nothing it is not sold, the rest stays on the stack and false is returned.
            // Otherwise every object is sold top first and the list ends empty.
            ObjectGuid topObjectGuid = mDraggedObjectGuids[0];
            mDraggedObjectGuids.RemoveAt(0);

            ObjectGuid handToolObjGuid = World.HandToolDetach();

            if (handToolObjGuid != ObjectGuid.InvalidObjectGuid)
            {
                Responder.Instance.LiveDragHelperModel.SellObject(topObjectGuid);
                while (mDraggedObjectGuids.Count > 0)
                {
                    topObjectGuid = mDraggedObjectGuids[0];
                    mDraggedObjectGuids.RemoveAt(0);

                    Responder.Instance.LiveDragHelperModel.SellObject(topObjectGuid);
                }

                return true;
            }
            return false;
        }        

        internal void StartLiveDrag(WindowBase originatingWindow, LiveDragData data)
        {
            // Stops camera rotation and resets placement validity; mbPlacementValid becomes true
            // only through the validity callback or a buy-mode drag-over.
            Responder.Instance.CameraModel.SetCameraRotating(false);

            // Initialize our state.
            mbPlacementValid = false;

            // Remember our orginator.
            mDragOriginatingWindow = originatingWindow;

            // When another window starts the drag, its DragEnd is watched here through
            // OnOtherWindowDragEnd and the 3D hand tool is hidden; a drag started by this window
            // ends through OnDragEnd instead.
            if (originatingWindow != this)
            {
                originatingWindow.DragEnd += new UIEventHandler<UIDragEventArgs>(this.OnOtherWindowDragEnd);
                World.HandToolHide();
            }

            // Listen for events.
            RegisterLiveDragEvents();

            // Start the drag
            originatingWindow.StartDragDrop(data, (uint)DragCursorIds.ValidDragCursor,
                (uint)DragCursorIds.InvalidDragCursor);

            // The World callbacks were registered before StartDragDrop so hand-tool events during
            // the drag reach this window; cursors and forwarding are then set from the stack, and
            // the shifted-drop flag is cleared before listeners hear LiveDragStarted.
            UpdateDragCursors();
            UpdateEventForwarding();

            mbShiftedDrop = false;

            if (LiveDragStarted != null)
            {
                LiveDragStarted();
            }
        }

        internal void StartBuyModeDrag(WindowBase originatingWindow, LiveDragData data, bool fromHandTool)
        {
            // Initialize our state.
            mbPlacementValid = false;

            // With fromHandTool the held object is appended to the stack; restarts from the
            // drag-end handlers pass false so the stack stays as it is. The buy flags are set
            // before StartLiveDrag so its UpdateEventForwarding leaves forwarding alone.
            if (fromHandTool)
            {
                ObjectGuid objGuid = World.HandToolGetObjectHeld();
                if (objGuid != ObjectGuid.InvalidObjectGuid)
                {
                    mDraggedObjectGuids.Add(objGuid);
                }
            }

            mbBuyModeDrag = true;
            mbEndBuyModeDrag = false;
            mbShiftedDrop = false;

            StartLiveDrag(originatingWindow, data);
        }

        internal bool ShouldEndBuyModeDrag()
        {
            // Sends the user tools a synthetic left release at the cursor, then reports
            // mbEndBuyModeDrag, which the edit callback sets when a drop, delete or sell empties
            // the stack during buy mode.
            Vector2 screenPos = UIManager.GetCursorPosition();
            UserToolUtils.ForwardUserToolMouseEvent(
                UserToolUtils.UserToolMouseEventType.MOUSEEVENT_LEFT_BUTTON_UP,
                screenPos.x, screenPos.y, (uint)MouseKeys.kMouseLeft, 0);
            return mbEndBuyModeDrag;
        }

        internal bool ShiftedDrop
        {
            set
            {
                // True marks the current drag to end at the originating window's DragEnd even with
                // objects left. False also detaches the World callbacks and resets cursors and
                // forwarding at once.
                mbShiftedDrop = value;

                if (!value)
                {
                    UnregisterLiveDragEvents();
                    UpdateDragCursors();
                    UpdateEventForwarding();
                }
            }
        }

        /// <summary>
        /// LiveDragStarted fires at the end of every StartLiveDrag, restarts included;
        /// LiveDragEnded fires before a drag restarts as well as when it finally ends.
        /// </summary>
        internal event VoidEventHandler LiveDragStarted;
        internal event VoidEventHandler LiveDragEnded;

        private void OnOtherWindowDragEnd(WindowBase sender, UIDragEventArgs eventArgs)
        {
            // The handler removes itself first because StartLiveDrag adds it again when the drag
            // restarts from the same window.
            sender.DragEnd -= new UIEventHandler<UIDragEventArgs>(this.OnOtherWindowDragEnd);

            // An empty stack or a shifted drop ends the drag; UpdateEventForwarding runs before
            // mbBuyModeDrag is cleared, so a buy-mode drag leaves forwarding as it was. Otherwise
            // the remaining objects restart the drag from the same window.
            if (mDraggedObjectGuids.Count == 0 || mbShiftedDrop)
            {
                UnregisterLiveDragEvents();
                if (!mbBuyModeDrag)
                {
                    UserToolUtils.OnClose();
                }

                mDragOriginatingWindow = null;

                if (ShouldUnHighlight(mLastPickedObjectGuid))
                {
                    World.SetObjectHighlight(mLastPickedObjectGuid, false);
                }

                UpdateDragCursors();
                UpdateEventForwarding();
                mbBuyModeDrag = false;

                if (LiveDragEnded != null)
                {
                    LiveDragEnded();
                }
            }
            else
            {
                if (LiveDragEnded != null)
                {
                    LiveDragEnded();
                }

                if (mbBuyModeDrag)
                {
                    StartBuyModeDrag(sender, eventArgs.Data as LiveDragData, false);
                }
                else
                {
                    StartLiveDrag(sender, eventArgs.Data as LiveDragData);
                }
            }

            return;
        }

        public bool TryAttachToHandTool(ObjectGuid objGuid, bool external)
        {
            bool result = false;
            // Refused while anything is dragged, in map view, or while the hand tool holds an
            // object. On success the object is added to the world, pushed onto the stack and
            // user-tool forwarding starts; an external attach also shows the hand tool and
            // registers the World callbacks here.
            if ((mDraggedObjectGuids.Count == 0) && (!CameraController.IsMapViewModeEnabled()))
            {
                ObjectGuid handObjGuid = World.HandToolGetObjectHeld();
                if (handObjGuid != ObjectGuid.InvalidObjectGuid)
                {
                    return false;
                }

                if (objGuid != ObjectGuid.InvalidObjectGuid &&
                    Responder.Instance.LiveDragHelperModel.HandToolCanPickupObject(objGuid, external)
                    && World.HandToolAttach(objGuid, true))
                {
                    Responder.Instance.LiveDragHelperModel.AddObjectToWorld(objGuid);

                    if (!mDraggedObjectGuids.Contains(objGuid))
                    {
                        mDraggedObjectGuids.Add(objGuid);
                    }
                    StartForwardingEventsToUserTools();

                    if (external)
                    {
                        mbExternalDrag = true;
                        World.HandToolShow();
                        RegisterLiveDragEvents();
                    }

                    result = true;
                }
            }

            return result;
        }

        public bool TryAttachToHandTool(List<ObjectGuid> objGuids)
        {
            bool result = false;
            if ((mDraggedObjectGuids.Count == 0) && (!CameraController.IsMapViewModeEnabled()))
            {
                ObjectGuid handObjGuid = World.HandToolGetObjectHeld();
                if (handObjGuid != ObjectGuid.InvalidObjectGuid)
                {
                    return false;
                }

                // An empty list returns false. Every guid must be valid and pickable or nothing is
                // attached; only the first is attached and added to the world, while the whole
                // list is appended so objGuids[0] is the top. No external flag is set and no World
                // callbacks are registered.
                if (objGuids.Count > 0)
                {
                    bool canPickup = true;

                    foreach (ObjectGuid objGuid in objGuids)
                    {
                        if (objGuid == ObjectGuid.InvalidObjectGuid
                            || !Responder.Instance.LiveDragHelperModel.HandToolCanPickupObject(objGuid, false))
                        {
                            canPickup = false;
                            break;
                        }
                    }

                    if (canPickup && World.HandToolAttach(objGuids[0], true))
                    {
                        Responder.Instance.LiveDragHelperModel.AddObjectToWorld(objGuids[0]);
                        mDraggedObjectGuids.AddRange(objGuids);
                        StartForwardingEventsToUserTools();

                        result = true;
                    }
                }
            }

            return result;
        }

        public bool DragIsFromInventoryToInventory()
        {
            // True only during a drop onto an object whose drag data carries inventory drag info.
            return mDroppingOnObjectData != null && mDroppingOnObjectData.mInventoryDragInfo != null;
        }

        public bool TryAddHandToolObjectsToInventory(IInventory inventory)
        {
            // During an inventory-to-inventory drop onto an object, the destination is written
            // into the drag info with index -1 and no insert, and the stack is left untouched.
            if (DragIsFromInventoryToInventory())
            {
                mDroppingOnObjectData.mInventoryDragInfo.mDragDestinationInventory = inventory;
                mDroppingOnObjectData.mInventoryDragInfo.mDragDestinationIndex = -1;
                mDroppingOnObjectData.mInventoryDragInfo.mbDragDestinationInsert = false;
                return true;
            }

            // Otherwise objects go top first: one the inventory already holds is popped and the
            // hand tool detached; else the remaining stack is added as one new stack through
            // ConsumeDraggedObjects, which empties it. A refusal stops with false, and an empty
            // stack returns true. Example: [A, B] with A already present pops A, then adds [B] and
            // returns true.
            bool anySucceeded = true;

            while ((mDraggedObjectGuids.Count > 0) && (anySucceeded != false))
            {
                if (inventory.Contains(mDraggedObjectGuids[0]))
                {
                    mDraggedObjectGuids.RemoveAt(0);
                    World.HandToolDetach();
                }
                else
                {
                    if (inventory.CanAddNewStackToInventory(mDraggedObjectGuids))
                    {
                        Audio.StartSound("ui_object_plop");
                        ConsumeDraggedObjects(inventory, true);
                    }
                    else
                    {
                        anySucceeded = false;
                    }
                }
            }

            return anySucceeded;
        }

        public ObjectGuid ConsumeDraggedObjectsTopObject(bool removeFromWorld)
        {
            ObjectGuid removedGuid = ObjectGuid.InvalidObjectGuid;
            if (mDraggedObjectGuids.Count >= 1)
            {
                // Pops the top object and returns it, or InvalidObjectGuid when nothing is
                // dragged. The World callbacks are off while the hand tool is detached and the
                // next object attached, and are registered again afterwards; the new top is added
                // to the world only if its attach succeeds.
                UnregisterLiveDragEvents();

                removedGuid = mDraggedObjectGuids[0];
                mDraggedObjectGuids.RemoveAt(0);

                ObjectGuid newTopObjectGuid = ObjectGuid.InvalidObjectGuid;
                if (mDraggedObjectGuids.Count > 0)
                {
                    newTopObjectGuid = mDraggedObjectGuids[0];
                }

                if (removedGuid != ObjectGuid.InvalidObjectGuid)
                {
                    if (removeFromWorld)
                    {
                        Responder.Instance.LiveDragHelperModel.RemoveObjectFromWorld(removedGuid);
                    }
                    World.HandToolDetach();
                }

                if (newTopObjectGuid != ObjectGuid.InvalidObjectGuid)
                {
                    bool succeeded = World.HandToolAttach(newTopObjectGuid, true);
                    if (succeeded)
                    {
                        Responder.Instance.LiveDragHelperModel.AddObjectToWorld(newTopObjectGuid);
                    }
                }

                RegisterLiveDragEvents();
                UpdateEventForwarding();
            }
            return removedGuid;
        }

        public bool ConsumeDraggedObjects(IInventory inventory, bool removeFromWorld)
        {
            if (mDraggedObjectGuids.Count > 0)
            {
                // Only the top object, the one on the hand tool, is added to the scene, optionally
                // removed from the world and detached; the inventory, if given, receives the whole
                // list as one new stack before Clear empties it. True is returned in every case,
                // an empty stack included.
                UnregisterLiveDragEvents();

                ObjectGuid objGuid = mDraggedObjectGuids[0];

                World.AddObjectToScene(mDraggedObjectGuids[0]);
                if (removeFromWorld)
                {
                    Responder.Instance.LiveDragHelperModel.RemoveObjectFromWorld(objGuid);
                }
                World.HandToolDetach();

                if (inventory != null)
                {
                    inventory.TryAddNewStackToInventory(mDraggedObjectGuids);
                }

                mDraggedObjectGuids.Clear();
                RegisterLiveDragEvents();
                UpdateEventForwarding();
            }

            return true;
        }

        public ObjectGuid TopDraggedObject
        {
            get
            {
                // InvalidObjectGuid stands for an empty stack; OnDragDrop compares picked objects
                // against this value.
                if (mDraggedObjectGuids.Count > 0)
                {
                    return mDraggedObjectGuids[0];
                }
                return ObjectGuid.InvalidObjectGuid;
            }
        }

        public int DraggedObjectsCount
        {
            get
            {
                return mDraggedObjectGuids.Count;
            }
        }
    }
}
