/*
 * Runs the create-a-sim screens through one shared controller. LoadFullCASMode wires model hooks,
 * loads the puck, grid and compositor, hooks mouse input and then calls Init, which picks a
 * starting state from the CAS mode. SetCurrentState passes each state to SetState, which loads
 * that top state's sheet on first use, listens for its shutdown so the sheet can hand a state
 * back, and activates it; a None top state undoes the setup. Mouse input becomes pick data for
 * hover highlights and click-driven state changes, a drag rotates the sim, and the wheel zooms a
 * camera rebuilt from age, species, close-up target and zoom. Console handlers set flags and
 * report export results through a deferred dialog.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.UI.CAS.CAB;
using Sims3.UI.CAS.CAP;
using Sims3.UI.Hud;

#endregion

namespace Sims3.UI.CAS
{
    public class CASController : ICASUINode
    {
        #region Member Variables

        /// <summary>
        /// Upper bound in seconds between left press and release for OnCameraMouseUp to count the
        /// gesture as a click and raise SimClicked; a longer hold counts only as a rotation drag.
        /// </summary>
        [TunableComment("Time to determine a click (in seconds).")]
        [Tunable]
        internal static float kClickTime = 0.3f;
        /// <summary>
        /// Multiplies the raw wheel delta in OnCameraMouseWheel before it becomes mZoomDelta; a
        /// wheel delta of 120 gives 120 × 0.0004 = 0.048.
        /// </summary>
        [TunableComment("CAS camera zoom sensitivity")]
        [Tunable]
        internal static float kCASCameraZoomSensitivity = 0.0004f;

        /// <summary>
        /// Node that SetCurrentState hands each state to. It starts as this controller, so SetState
        /// runs here, and SetState clears it for None and Designer, after which SetCurrentState
        /// calls SetState directly, with the same effect.
        /// </summary>
        internal ICASUINode mCurrUINode = null;
        /// <summary>
        /// Sheet chosen by the last SetState; Activate forwards to it and does nothing while it is
        /// null.
        /// </summary>
        private ICASUINode mActivateChild = null;

        /// <summary>
        /// Created when the class is first used, so the constructor's command registration happens
        /// before LoadFullCASMode runs; every static entry point works on this instance.
        /// </summary>
        private static CASController gSingleton = new CASController();
        /// <summary>
        /// Static and shared by all sheets: the last effect triggered by TriggerParentGlowEffect,
        /// compared there to skip retriggering the same effect, and cleared by
        /// ReverseParentGlowEffect on focus loss.
        /// </summary>
        private static GlowModulateEffect mCurrentEffect = null;

        /// <summary>
        /// Mid state recorded on entering full edit mode and used by OnExitFullEditMode as the mid
        /// state to return to.
        /// </summary>
        private CASMidState mOldState = CASMidState.Clothing;

        /// <summary>
        /// Written by ErrorMsg and read by the deferred ErrorTask, which resets it to None; a
        /// second ErrorMsg before the task runs replaces the first code.
        /// </summary>
        private CASErrorCode mErrorCode = CASErrorCode.None;

        private bool mRelationshipsVisited = false;

        /// <summary>
        /// Console command names under which one handler reports that an async preset or outfit
        /// export finished; SetState's None branch unregisters both.
        /// </summary>
        private const string kPresetExportDoneCheat = "presetexportdone";
        private const string kOutfitExportDoneCheat = "outfitexportdone";
        private Sims3.SimIFace.CommandHandler mPresetExportCompleteHandler = null;

        public const int kMaxHouseholdNameLength = 24;

        /// <summary>
        /// Placeholder returned by CurrentSimName for a nameless sim; Init fills it from the
        /// localized string service and leaves it as it was if that service is missing.
        /// </summary>
        private string mNoNameString = "";

        /// <summary>
        /// These are public delegate fields, not events, so outside code may assign or invoke them
        /// directly; of them, only OnCameraRefreshed is invoked in this class, at the end of
        /// RefreshCamera.
        /// </summary>
        public SimNameChanged OnSimFirstNameChanged;
        public SimNameChanged OnSimLastNameChanged;
        public BodyTypeChanged OnBodyTypeChanged;
        public CameraRefreshed OnCameraRefreshed;
        public EditWerewolfTransformed OnEditWerewolfTransformed;
        public EditWerewolfTransformedDone OnEditWerewolfTransformedDone;
        public PreOccultChangeCallback OnOccultAboutToChange;

        /// <summary>
        /// Facial blend units built by LoadFacialBlendUnits and kept sorted with BlendUnitComparer;
        /// ClearFacialBlendUnits disposes them and replaces the list with an empty one.
        /// </summary>
        private List<BlendUnit> mBlendUnits = new List<BlendUnit>();

        private const float MAX_ZOOM = 1f;
        /// <summary>
        /// Close-up target whose name is spliced into the camera ids built by RefreshCamera; the
        /// Set*Cam methods change it, and most of them do nothing when it already matches.
        /// </summary>
        private CameraMode mCloseUpCamera = CameraMode.face;
        /// <summary>
        /// Chooses the design family of camera ids in RefreshCamera; it changes only through
        /// SetDesignCamera, which refreshes the camera when the value flips.
        /// </summary>
        private bool mDesignCamera = false;

        //Camera Information
        private float mZoomDelta = 0.0f;
        /// <summary>
        /// Zoom passed to every camera request: Init uses 0 for Full, Dresser and Mermaid and 0.9
        /// for close-up modes, and the Set*Cam methods either fix it or copy the model's ZoomLevel.
        /// mZoomDelta holds the latest wheel step and every camera preset zeroes it.
        /// </summary>
        private float mZoom = 0.0f;

        /// <summary>
        /// Sit flag sent with pet camera requests and to the model's sim offset;
        /// UpdateSimPostureAndPosition sets it, true for the pet face view and the collar view.
        /// </summary>
        private bool mbUseSitPosture = false;

        // true if the mouse is currently left down (for sim rotation)
        private bool mbLeftDragging = false;

        /// <summary>
        /// Started on a left press that begins a drag and reset on release; the elapsed seconds
        /// decide whether the release counts as a click.
        /// </summary>
        private StopWatch mClickTimer = StopWatch.Create(StopWatch.TickStyles.Seconds);

        // the sim angle
        private float mSimAngle = 0.0f;

        /// <summary>
        /// Current state as last passed to SetCurrentState; starts as a default-constructed
        /// CASState.
        /// </summary>
        private CASState mCASState = new CASState();

        /// <summary>
        /// Raised by SetState with the None state so listeners can react to the controller shutting
        /// down.
        /// </summary>
        public event UINodeShutdownCallback UINodeShutdown;

        /// <summary>
        /// When false, mouse moves and short clicks no longer raise SimHovered or SimClicked,
        /// though a left drag still rotates the sim.
        /// </summary>
        private bool mSimSelectionModeEnabled = true;

        /// <summary>
        /// Read by ValidForHighlighting and OnSimClicked; false stops all highlighting and all
        /// click handling.
        /// </summary>
        private bool mAllowSimHighlight = true;

        // mouse info
        private Vector2 mAnchor = new Vector2(0, 0);
		/// <summary>
		/// Raised from mouse handling with fresh pick data; Init subscribes OnSimClicked and
		/// OnSimHover, AllowSimClicking removes or re-adds them, and the None state removes them.
		/// </summary>
		public event SimMouseClick SimClicked;
		public event SimMouseHover SimHovered;

        private bool mbDebugTooltips = false; // to debug stickies

        /// <summary>
        /// Holds the delegate registered for the unlockOutfits command in the constructor.
        /// </summary>
        private CommandHandler mHiddenInCASHandler = null;
        /// <summary>
        /// Set to true by OnAccessCareerCommand and never cleared in this class; read through
        /// AccessCareer.
        /// </summary>
        private bool mAccessCareer = false;

        /// <summary>
        /// Toggled by OnClothingFilterCommand and read through DisableClothingFilter.
        /// </summary>
        private bool mDisableClothingFilter = false;

        //A "Cheat" for the UI to be able to show lifetime wishes
        private bool mShowLifetimeWishes = false;

        //A "Cheat" to be able to view makeup advanced panels
        private bool mShowAllMakeupPresets = false;

		public BlendUnit[] BlendUnits
		{
			// Each call copies the list into a new array, so adding to or removing from the
			// returned array leaves the controller's list unchanged.
			get { return mBlendUnits.ToArray(); }
		}

        /// <summary>
        /// LoadFullCASMode resets this to false each time full CAS loads.
        /// </summary>
        public bool RelationshipsVisited
        {
            get { return mRelationshipsVisited; }
            set { mRelationshipsVisited = value; }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Get the active instance of the CAS controller object
        /// </summary>
        public static CASController Singleton
        {
            // Never null, since the field is set at type initialization and not reassigned in this
            // class.
            get { return gSingleton; }
        }

        /// <summary>
        /// Property that tells whether the undo button should be enabled
        /// in CAS
        /// </summary>
        public bool UndoEnabled
        {
            get
            {
                // Falls back to false when no puck is loaded, so callers need not check for it.
                if (CASPuck.Instance != null)
                {
                    return CASPuck.Instance.UndoEnabled;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Property that tells whether the redo button should be enabled
        /// in CAS
        /// </summary>
        public bool RedoEnabled
        {
            get
            {
                // Same fallback as UndoEnabled: false while no puck is loaded.
                if (CASPuck.Instance != null)
                {
                    return CASPuck.Instance.RedoEnabled;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The current CASState
        /// </summary>
        public CASState CurrentState
        {
            get { return mCASState; }
        }

        /// <summary>
        /// True if the UI is currently blocking any interaction with the Sim,
        /// due to a 'modal' state of the UI, such as a dialog window.
        /// </summary>
        public bool UiBusy
        {
            // Reads CASPuck.gSingleton directly, so the puck must be loaded when this is read.
            get { return CASPuck.gSingleton.UiBusy; }
        }

        public bool AllowSimHighlight
        {
            get
            {
                return mAllowSimHighlight;
            }
            // Setting false turns off hover highlighting and makes OnSimClicked ignore clicks
            // until it is set back.
            set
            {
                mAllowSimHighlight = value;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Creates the controller and registers the outfit unlock command.
        /// </summary>
        public CASController()
        {
            // With the controller as its own UI node, SetCurrentState calls this class's SetState
            // until a None or Designer state clears the node.
            mCurrUINode = this;
            mHiddenInCASHandler = new Sims3.SimIFace.CommandHandler(OnHiddenInCASCommand);
            // Runs once, when gSingleton is created, so the command exists before CAS is entered;
            // the handler stores the inverse of its bool argument in the model's HiddenInCAS.
            Sims3.SimIFace.CommandSystem.RegisterCommand("unlockOutfits", "Usage: on/off - This must be entered before going into CAS. Shows career outfits and service uniforms", mHiddenInCASHandler);
        }

        /// <summary>
        /// This method load the CAS UI controller object in full mode.
        /// </summary>
        static public void LoadFullCASMode()
        {
            // Order matters here: model hooks and export commands come first, then the puck, grid
            // and compositor are loaded so the compositor instance exists for the edit-mode
            // subscriptions, then blend units and scene input, and only after SetUIInitialized
            // does Init choose the first state.
            ICASModel casModel = Responder.Instance.CASModel;

            casModel.ShowUI += new ShowUIDelegate( OnShowUI );
            casModel.ClosingDown += new ClosingDownDelegate( OnClosingDown );

            // One handler serves both export-done commands; SetState's None branch unregisters
            // both and drops the handler.
            gSingleton.mPresetExportCompleteHandler = new Sims3.SimIFace.CommandHandler(OnPresetExportComplete);
            Sims3.SimIFace.CommandSystem.RegisterCommand(kPresetExportDoneCheat, "Notifies UI that async export has completed", gSingleton.mPresetExportCompleteHandler);
            Sims3.SimIFace.CommandSystem.RegisterCommand(kOutfitExportDoneCheat, "Notifies UI that async export has completed", gSingleton.mPresetExportCompleteHandler);

            gSingleton.mRelationshipsVisited = false;
          

            CASPuck.Load();
            // The pet creation debug panel loads only with this command-line switch, and
            // SetState's None branch checks the same switch before unloading it.
            if (CommandLine.FindSwitch("DebugCrapUi") != null)
            {
                CASPetCreationDEBUG.Load();

            }
            CASSelectionGrid.Load();
            CASCompositorController.Load();

            // Both overloads reach OnEnterFullEditMode; the parameterless one makes the exit
            // return to the Clothing mid state.
            CASCompositorController.Instance.EnterFullEditModeWithParam += new CASCompositorController.EnterFullEditModeHandlerWithParam(gSingleton.OnEnterFullEditMode);
            CASCompositorController.Instance.EnterFullEditMode+=new CASCompositorController.EnterFullEditModeHandler(gSingleton.OnEnterFullEditMode);
            CASCompositorController.Instance.ExitFullEditMode += new CASCompositorController.ExitFullEditModeHandler(gSingleton.OnExitFullEditMode);

            gSingleton.LoadFacialBlendUnits();
            // OnClosingDown removes these scene window handlers again; AllowCameraMovement can
            // also remove and re-add all of them except FocusLost.
            SceneMgrWindow sw = UIManager.GetSceneWindow();
            sw.MouseDown += gSingleton.OnCameraMouseDown;
            sw.MouseUp += gSingleton.OnCameraMouseUp;
            sw.MouseMove += gSingleton.OnCameraMouseMove;
            sw.MouseWheel += gSingleton.OnCameraMouseWheel;
            sw.FocusLost += gSingleton.OnSceneWindowFocusLost;
            // Model errors go through OnCASError to ErrorMsg; SetState's None branch removes this
            // subscription.
            casModel.OnCASError += gSingleton.OnCASError;

            casModel.SetUIInitialized(true);

            gSingleton.Init();

        }

        /// <summary>
        /// This method will initialize the CAS controller object.
        /// </summary>
        public void Init()
        {
            // Closes any open popup and releases a leftover mouse capture so a new session doesn't
            // start with input captured by an earlier window.
            PopupMenu.CloseOptions();

            WindowBase capturing = UIManager.GetCaptureTarget(InputContext.kICMouse);
            if (capturing != null)
            {
                UIManager.ReleaseCapture(InputContext.kICMouse, capturing);
            }

            // The string service is looked up through AppDomain data; if it is absent,
            // mNoNameString keeps its previous value.
            IStringTable stringSvc = System.AppDomain.CurrentDomain.GetData("LocalizedStringService") as IStringTable;
            if (stringSvc != null)
            {
                mNoNameString = stringSvc.GetLocalizedString("UI/Feedback/CAS:NoName");
            }

            // kick into CAS mode
            CASState state;
            // Each CAS mode picks a summary state plus the starting zoom and close-up target;
            // close-up modes such as Mirror start at zoom 0.9, while Full, Dresser and Mermaid
            // start at 0. A mode with no case here takes the Full branch.
            switch (Responder.Instance.CASModel.CASMode)
            {
                case CASMode.Full:
                default:
                    // Only the Human species gets the sim summary; every other species value, zero
                    // included, gets the pet summary.
                    if (Responder.Instance.CASModel.Species == CASAgeGenderFlags.Human)
                    {
                        state = CASState.Summary;
                    }
                    else
                    {
                        state = CASState.PetSummary;
                    }
                    mZoom = 0.0f;
                    mCloseUpCamera = CameraMode.face;
                    break;
                case CASMode.Dresser:
                    state = CASState.DresserSummary;
                    mZoom = 0.0f;
                    mCloseUpCamera = CameraMode.face;
                    break;
                case CASMode.Mirror:
                    state = CASState.MirrorSummary;
                    mZoom = 0.9f;
                    mCloseUpCamera = CameraMode.face;
                    break;
                case CASMode.Tattoo:
                    state = CASState.TattooSummary;
                    mZoom = 0.9f;
                    mCloseUpCamera = CameraMode.face;
                    break;
                case CASMode.Stylist:
                    state = CASState.StylistSummary;
                    mZoom = 0.9f;
                    mCloseUpCamera = CameraMode.face;
                    break;
                case CASMode.Tack:
                    state = CASState.TackSummary;
                    mZoom = 0.9f;
                    mCloseUpCamera = CameraMode.body;
                    break;
                case CASMode.Collar:
                    state = CASState.CollarSummary;
                    mZoom = 0.9f;
                    mCloseUpCamera = CameraMode.collar;
                    break;
                case CASMode.PlasticSurgeryBody:
                    state = CASState.PlasticSurgeryBodySummary;
                    mZoom = 0.9f;
                    mCloseUpCamera = CameraMode.face;
                    break;
                case CASMode.PlasticSurgeryFace:
                    state = CASState.PlasticSurgeryFaceSummary;
                    mZoom = 0.9f;
                    mCloseUpCamera = CameraMode.face;
                    break;
                case CASMode.Mermaid:
                    state = CASState.MermaidSummary;
                    mZoom = 0.0f;
                    mCloseUpCamera = CameraMode.legs;
                    break;
                case CASMode.CreateABot:
                    state = CASState.BotSummary;
                    mZoom = 0.9f;
                    mCloseUpCamera = CameraMode.body;
                    break;
            }

            // These handlers are removed again by SetState's None branch and by
            // AllowSimClicking(false).
            SimClicked += OnSimClicked;
            SimHovered += OnSimHover;


            // The state is set before Activate so mActivateChild already points to the sheet
            // chosen for it; the refresh then uses the zoom and close-up target chosen above.
            SetCurrentState(state);
            Activate(true);

            RefreshCamera(CASCameraLerp.LERP_FAST);
            CASPuck.gSingleton.Visible = true;

            // Rotation starts from 0 in each session, and RotateSim adds to this value.
            mSimAngle = 0;

            LoadScreen.BeginWatchingSimState();
        }

        /// <summary>
        /// This method will shutdown the CAS controller object.
        /// </summary>
        public void Shutdown()
        {
            // A None top state makes SetState remove the click handlers, unload the puck and grid,
            // unregister the export commands, tell the model it is done and dispose the blend
            // units.
            SetCurrentState(new CASState(CASTopState.None, CASMidState.None, CASPhysicalState.None, CASClothingState.None));
        }

        /// <summary>
        /// This method loads up all the CAS definitions found on BlendGeometry resource,
        /// and organizes them into BlendUnits.
        /// </summary>
        public void LoadFacialBlendUnits()
        {
            // Clearing first disposes units from an earlier load, so calling this again doesn't
            // keep two sets.
            ClearFacialBlendUnits();

            // Every resource this type search finds becomes one BlendUnit; sorting afterwards
            // makes the list order independent of the search order.
            KeySearch search = new KeySearch(0xB52F5055u);
            foreach (ResourceKey key in search)
            {
                mBlendUnits.Add(new BlendUnit(key));
            }

            mBlendUnits.Sort(new BlendUnitComparer());
        }

        /// <summary>
        /// Removes the CAS controller mode.
        /// </summary>
        static public void Unload()
        {
            // Same teardown as Shutdown, reached statically through the singleton.
            CASState state = new CASState(CASTopState.None, CASMidState.None, CASPhysicalState.None, CASClothingState.None);
            gSingleton.SetCurrentState(state);
        }

        /// <summary>
        /// Returns the current names of the sim
        /// If a blank is found, and placeholder string is returned
        /// </summary>
        /// <returns></returns>
        public string CurrentSimName()
        {
            ICASModel casModel = Responder.Instance.CASModel;

            // Starts from the placeholder and swaps in the localized full name only when some name
            // exists; the result is trimmed, so if the format puts a space between the parts, that
            // space disappears when one part is empty.
            string retString = mNoNameString;
            if (CurrentSimHasName())
            {
                ILocalizationModel lm = Responder.Instance.LocalizationModel;

                retString = lm.LocalizeString("Ui/Global:FullName", new object[] { casModel.FirstName, casModel.LastName });
                retString = retString.Trim();
            }
            return retString;
        }

        /// <summary>
        /// Whether the current sim has first or last name
        /// </summary>
        /// <returns></returns>
        public bool CurrentSimHasName()
        {
            ICASModel casModel = Responder.Instance.CASModel;
            string firstName = casModel.FirstName;
            string lastName = casModel.LastName;
            // Null and empty are treated alike; a name made only of spaces still counts as a name.
            return ((firstName != null && firstName != string.Empty) || (lastName != null && lastName != string.Empty));
        }

        public string NoNameString
        {
            get { return mNoNameString; }
        }

        /// <summary>
        /// Disposes all the loaded blend units.
        /// </summary>
        public void ClearFacialBlendUnits()
        {
            foreach (BlendUnit bu in mBlendUnits)
                bu.Dispose();
            mBlendUnits = new List<BlendUnit>();
        }

        /// <summary>
        /// Checks a name string for valid characters
        /// </summary>
        /// <returns></returns>
        public static bool IsNameValid(string name)
        {
            // Rejects a name containing any of < > : ; " | ? * \ / { }, so "Bob" passes and "Bo/b"
            // fails; an empty string passes, and a null name makes IsMatch throw.
            Regex r = new Regex(@"<|>|:|;|""|(\|)|(\?)|(\*)|(\\)|(\/)|{|}");
            bool hasIgnoredCharacters = r.IsMatch(name);
            return !hasIgnoredCharacters;
        }

        /// <summary>
        /// Darkens or brightens the shade of all major background panels
        /// part of CAS.
        /// </summary>
        /// <param name="darken"></param>
        public static void DarkenBackgroundPanels(bool darken)
        {
            // Darkening uses a mid grey of 120 on each channel; otherwise the shade is the preset
            // value with every bit set.
            Color c = darken ? new Color(120, 120, 120) : (Color.Preset)~0;

            // Each panel is optional, so only the ones currently loaded get the shade.
            if (CASPuck.gSingleton != null)
                CASPuck.gSingleton.ShadeColor = c;

            if (CASCharacterSheet.gSingleton != null)
                CASCharacterSheet.gSingleton.ShadeColor = c;

            if (CAPPetSheet.gSingleton != null)
                CAPPetSheet.gSingleton.ShadeColor = c;

            if (CASCharacter.gSingleton != null)
                CASCharacter.gSingleton.ShadeColor = c;

            if (CAPCharacter.gSingleton != null)
                CAPCharacter.gSingleton.ShadeColor = c;

            if (CASRequiredItemsDialog.sDialog != null)
                CASRequiredItemsDialog.sDialog.ModalDialogWindow.ShadeColor = c;
        }

        public List<BreedOutfit> GetPetBreeds(CASAgeGenderFlags species)
        {
            return Responder.Instance.CASModel.GetPetBreeds( species );
        }
		public bool SimSelectionModeEnabled
		{
			get { return mSimSelectionModeEnabled;}
			set { mSimSelectionModeEnabled = value; }
		}
        #endregion
		#region UI Events

        /// <summary>
        /// This method will be called to show or hide the UI elements, when
        /// CAS enter and exit.
        /// </summary>
        /// <param name="toShow"></param>
        private static void OnShowUI( bool toShow )
        {
            // The model calls this with true when CAS shows, hiding the three game windows, and
            // with false to show them again.
            if ( toShow )
            {
                HideGameUIs();
            }
            else
            {
                UnHideGameUIs();
            }
        }

        /// <summary>
        /// This method will be called when CAS is closing down.
        /// </summary>
        private static void OnClosingDown()
        {
            // Detaches the handlers LoadFullCASMode added so the scene window stops calling into
            // this controller, then tells the model to quit.
            SceneMgrWindow sw = UIManager.GetSceneWindow();
            sw.MouseDown -= gSingleton.OnCameraMouseDown;
            sw.MouseUp -= gSingleton.OnCameraMouseUp;
            sw.MouseMove -= gSingleton.OnCameraMouseMove;
            sw.MouseWheel -= gSingleton.OnCameraMouseWheel;
            sw.FocusLost -= gSingleton.OnSceneWindowFocusLost;
            Responder.Instance.CASModel.Quit();
        }

        /// <summary>
        /// Trigger a glow modulate effect for a sheet
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void TriggerParentGlowEffect( WindowBase sender, UIMouseEventArgs args )
        {
            // Triggers every effect on the sender's parent that differs from the last one
            // recorded, recording each in turn, so hovering the same sheet again doesn't restart
            // its glow; the cast records null when an effect isn't a GlowModulateEffect.
            WindowBase parent = sender.Parent;
            if ( parent != null ) 
            {
                foreach ( EffectBase effect in parent.EffectList )
                {
                    if ( mCurrentEffect != effect )
                    {
                        effect.TriggerEffect( false );
                        mCurrentEffect = effect as GlowModulateEffect;
                    }
                }
            }
        }

        /// <summary>
        /// Reverse the glow modulate effect for a sheet
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void ReverseParentGlowEffect( WindowBase sender, UIFocusChangeEventArgs args )
        {
            // On focus loss the recorded effect is forgotten so the next hover triggers again, and
            // every effect is triggered with true; on focus gain they get false, the same flag
            // TriggerParentGlowEffect uses.
            WindowBase parent = sender.Parent;
            if ( parent != null )
            {
                foreach ( EffectBase effect in parent.EffectList )
                {
                    if ( !args.FocusAcquired )
                    {
                        mCurrentEffect = null;
                    }
                    effect.TriggerEffect( !args.FocusAcquired );
                }
            }
        }
        private void OnEnterFullEditMode()
        {
            // Edit mode entered without a target mid state returns to Clothing on exit.
            this.OnEnterFullEditMode(CASMidState.Clothing);
        }

        private void OnEnterFullEditMode(CASMidState toReturnTo)
        {
            // The design camera and piece highlighting are set before the Designer state, which
            // clears mCurrUINode and mActivateChild so no sheet receives it.
            mOldState = toReturnTo;

            SetDesignCamera(true, true);

            Responder.Instance.CASModel.HighlightMode = CASHighlightModes.Piece;
            SetCurrentState(new CASState(CASTopState.Designer, CASMidState.None,
                CASPhysicalState.None, CASClothingState.None));
        }

        private void OnExitFullEditMode()
        {
            // Undoes OnEnterFullEditMode: hides the grid, returns to whole-sim highlighting,
            // leaves the design camera, then rebuilds a state from mOldState and the CAS mode.
            CASSelectionGrid.gSingleton.Visible = false;

            Responder.Instance.CASModel.HighlightMode = CASHighlightModes.Sim;

            SetDesignCamera(false, true);

            // The default is CreateASim with the recorded mid state and a clothing summary; the
            // switch replaces parts of it per mode, and Mermaid or any mode without a case keeps
            // the default.
            CASState state = new CASState(CASTopState.CreateASim, mOldState,
                    CASPhysicalState.None, CASClothingState.Summary);
                    
        // figure out which state we are going back too
            switch ( Responder.Instance.CASModel.CASMode )
            {
                case CASMode.Dresser:
                    state.mTopState = CASTopState.Dresser;
                    break;
                case CASMode.Full:
                    if ( Responder.Instance.CASModel.CurrentSimDescription.IsHuman )
                    {
                        state.mTopState = CASTopState.CreateASim;
                        // For a human in Full mode, selection index 1 goes to hair editing unless
                        // the recorded mid state was Basics; for example, returning from Clothing
                        // with index 1 lands on Physical with Hair.
                        if ((Responder.Instance.CASModel.SelectionIndex == 1)
                            && (this.mOldState != CASMidState.Basics))
                        {
                            state.mMidState = CASMidState.Physical;
                            state.mPhysicalState = CASPhysicalState.Hair;
                            state.mClothingState = CASClothingState.None;
                        }
                    }
                    else
                    {
                        // A non-human sim in Full mode keeps the recorded mid state but switches
                        // to the pet sheet.
                        state.mTopState = CASTopState.CreateAPet;
                    }
                    break;
                case CASMode.Mirror:
                   state.mTopState = CASTopState.Mirror;
                   state.mMidState = CASMidState.Physical;
                   state.mPhysicalState = CASPhysicalState.Hair;
                   break;
                case CASMode.Tattoo:
                    state.mTopState = CASTopState.Tattoo;
                    state.mMidState = CASMidState.FacialDetails;
                   state.mPhysicalState = CASPhysicalState.Tattoos;
                    break;
                case CASMode.Stylist:
                   // Stylist goes to hair editing only for selection index 1; any other index
                   // returns to the dresser sheet.
                   if ( Responder.Instance.CASModel.SelectionIndex == 1 )
                   {
                       state.mTopState = CASTopState.Stylist;
                       state.mMidState = CASMidState.Physical;
                       state.mPhysicalState = CASPhysicalState.Hair;
                   }
                   else
                   {
                       state.mTopState = CASTopState.Dresser;
                   }
                   break;
                case CASMode.Tack:
                    state.mTopState = CASTopState.Tack;
                    break;
                case CASMode.Collar:
                    state.mTopState = CASTopState.Collar;
                    break;
                case CASMode.PlasticSurgeryBody:
                    state.mTopState = CASTopState.PlasticSurgeryBody;
                    state.mMidState = CASMidState.Physical;
                   state.mPhysicalState = CASPhysicalState.PlasticSurgeryBody;
                   break;
                case CASMode.PlasticSurgeryFace:
                   state.mTopState = CASTopState.PlasticSurgeryFace;
                    state.mMidState = CASMidState.FacialDetails;
                    state.mPhysicalState = CASPhysicalState.None;
                    break;
                case CASMode.CreateABot:
                   state.mTopState = CASTopState.CreateABot;
                   state.mPhysicalState = CASPhysicalState.None;
                   break;
            }

            // Activate follows so the sheet chosen for the new state is shown.
            SetCurrentState( state );
            Activate( true );
	    }

        /// <summary>
        /// Accessor for CameraZoom
        /// </summary>
        internal float CameraZoom
        {
            get { return mZoom; }
        }

        /// <summary>
        /// Refresh the camera directly.
        /// </summary>
        internal void RefreshCamera( CASCameraLerp lerp )
        {
            // Builds a base camera id and a close-up id from age, species, close-up target and a
            // suffix, then asks the model to lerp there. For a human outside design mode with the
            // face target, the ids are the age text + "basenew" and the age text + "face" + "new".
            ICASModel casModel = Responder.Instance.CASModel;
            string ageStr = casModel.Age.ToString();

            if ( mDesignCamera )
            {
                // Humans and a species of 0 use age-prefixed ids and never sit; other species use
                // species-prefixed ids, with the age prefix added only for Child, and pass
                // mbUseSitPosture.
                if ( ( casModel.Species == CASAgeGenderFlags.Human ) || ( casModel.Species == 0 ) )
                {
                    casModel.RequestLerpCamera( ageStr + "basedesign", ageStr + mCloseUpCamera.ToString() + "design", mZoom, mZoomDelta, lerp, false );
                }
                else
                {
                    string sp = casModel.Species.ToString();
                    if (casModel.Age == CASAgeGenderFlags.Child)
                    {
                        casModel.RequestLerpCamera(ageStr + sp + "basedesign", ageStr + sp + mCloseUpCamera.ToString() + "design", mZoom, mZoomDelta, lerp, mbUseSitPosture);
                    }
                    else
                    {
                    casModel.RequestLerpCamera(sp + "basedesign", sp + mCloseUpCamera.ToString() + "design", mZoom, mZoomDelta, lerp, mbUseSitPosture);
                }
            }
            }
            else
            {
                if ((casModel.Species == CASAgeGenderFlags.Human) || (casModel.Species == 0))
                {
                    casModel.RequestLerpCamera(ageStr + "basenew", ageStr + mCloseUpCamera.ToString() + "new", mZoom, mZoomDelta, lerp, false);
                }
                else
                {
                    // Outside design mode, pet ids end in CCM or FBD while that advanced top state
                    // is current, and in new otherwise.
                    string casState = "new";
                    if (CurrentState.mTopState == CASTopState.CCMAdvanced)
                    {
                        casState = "CCM";
                    }
                    else if (CurrentState.mTopState == CASTopState.FBDAdvanced)
                    {
                        casState = "FBD";
                    }
                    string sp = casModel.Species.ToString();
                    if (casModel.Age == CASAgeGenderFlags.Child)
                    {
                        casModel.RequestLerpCamera(ageStr + sp + "base" + casState, ageStr + sp + mCloseUpCamera.ToString() + casState, mZoom, mZoomDelta, lerp, mbUseSitPosture);
                    }
                    else
                    {
                        casModel.RequestLerpCamera(sp + "base" + casState, sp + mCloseUpCamera.ToString() + casState, mZoom, mZoomDelta, lerp, mbUseSitPosture);
                    }
                }
            }
            // Listeners hear of every refresh, wheel zoom steps included.
            if (OnCameraRefreshed != null)
            {
                OnCameraRefreshed();
            }
        }

        internal void UpdateSimPostureAndPosition(bool sittingPosture)
        {
            // Stores the sit flag for later camera requests and moves the sim offset at once; the
            // camera methods call this before RefreshCamera so posture and camera agree.
            mbUseSitPosture = sittingPosture;
            Responder.Instance.CASModel.UpdateSimOffset(mbUseSitPosture);
        }

        /// <summary>
        /// Toggle between the design camera and the standard camera
        ///   for design mode
        /// </summary>
        internal bool SetDesignCamera( bool designCamera, bool lerp )
        {
            // When the flag already matches, nothing is requested and false is returned; lerp
            // false jumps to the new camera immediately.
            if ( mDesignCamera != designCamera )
            {
                mDesignCamera = designCamera;

                RefreshCamera( ( lerp ) ? CASCameraLerp.LERP_FAST : CASCameraLerp.LERP_IMMEDIATE );

                return true;
            }

            return false;
        }

        /// <summary>
        /// Refresh the cam
        /// </summary>
        internal void RefreshCam( bool lerp )
        {
            // Takes the zoom from the model, drops any pending wheel step and keeps the current
            // close-up target.
            mZoom = Responder.Instance.CASModel.ZoomLevel;
            mZoomDelta = 0f;

            RefreshCamera( ( lerp ) ? CASCameraLerp.LERP_FAST : CASCameraLerp.LERP_IMMEDIATE );
        }

        internal bool SetFaceCam(bool lerp)
        {
            // Unlike the guarded camera methods, this always refreshes and returns true, forcing
            // zoom 0.9; any species other than Human or None sits for the face view.
            mZoom = 0.9f;
            mZoomDelta = 0.0f;
            mCloseUpCamera = CameraMode.face;

            CASAgeGenderFlags species = Responder.Instance.CASModel.Species;
            UpdateSimPostureAndPosition(!((species == CASAgeGenderFlags.Human) || (species == CASAgeGenderFlags.None)));

            RefreshCamera(lerp ? CASCameraLerp.LERP_FAST : CASCameraLerp.LERP_IMMEDIATE);
            return true;
        }

        internal bool SetFullbodyCam(bool value)
        {
            // Humans and None frame the body, other species the legs; zoom goes to 0 and posture
            // to standing, and the flag picks fast or immediate lerp.
            CASAgeGenderFlags species = Responder.Instance.CASModel.Species;
            CameraMode camMode = ((species == CASAgeGenderFlags.Human) || (species == CASAgeGenderFlags.None)) ? CameraMode.body : CameraMode.legs;
            
            mZoom = 0.0f;
            mZoomDelta = 0.0f;
            mCloseUpCamera = camMode;

            UpdateSimPostureAndPosition(false);

            RefreshCamera(value ? CASCameraLerp.LERP_FAST : CASCameraLerp.LERP_IMMEDIATE);
            return true;
        }

        internal bool SetSaddleCam(bool lerp)
        {
            // Does nothing and returns false when already on the saddle view; otherwise keeps the
            // model's zoom level, stands the sim and refreshes.
            if ( mCloseUpCamera != CameraMode.saddle )
            {
                mZoom = Responder.Instance.CASModel.ZoomLevel;
                mZoomDelta = 0.0f;
                mCloseUpCamera = CameraMode.saddle;

                UpdateSimPostureAndPosition(false);

                RefreshCamera(lerp ? CASCameraLerp.LERP_FAST : CASCameraLerp.LERP_IMMEDIATE);
                return true;
            }
            return false;
        }

        internal bool SetTopCam(bool lerp)
        {
            // Same pattern as SetSaddleCam, for the belt view.
            if ( mCloseUpCamera != CameraMode.belt )
            {
                mZoom = Responder.Instance.CASModel.ZoomLevel;
                mZoomDelta = 0.0f;
                mCloseUpCamera = CameraMode.belt;

                UpdateSimPostureAndPosition(false);

                RefreshCamera( lerp ? CASCameraLerp.LERP_FAST : CASCameraLerp.LERP_IMMEDIATE );
                return true;
            }
            return false;
        }

        internal bool SetFeetCam(bool lerp)
        {
            // Same pattern as SetSaddleCam, for the feet view.
            if ( mCloseUpCamera != CameraMode.feet )
            {
                mZoom = Responder.Instance.CASModel.ZoomLevel;
                mZoomDelta = 0.0f;
                mCloseUpCamera = CameraMode.feet;

                UpdateSimPostureAndPosition(false);

                RefreshCamera(lerp ? CASCameraLerp.LERP_FAST : CASCameraLerp.LERP_IMMEDIATE);
                return true;
            }
            return false;
        }

        internal bool SetAnkleCam(bool lerp)
        {
            // Same pattern as SetSaddleCam, for the ankle view.
            if ( mCloseUpCamera != CameraMode.ankle )
            {
                mZoom = Responder.Instance.CASModel.ZoomLevel;
                mZoomDelta = 0.0f;
                mCloseUpCamera = CameraMode.ankle;

                UpdateSimPostureAndPosition(false);

                RefreshCamera(lerp ? CASCameraLerp.LERP_FAST : CASCameraLerp.LERP_IMMEDIATE);
                return true;
            }
            return false;
        }

        internal bool SetHandCam(bool lerp)
        {
            // Same pattern as SetSaddleCam, for the hand view.
            if ( mCloseUpCamera != CameraMode.hand )
            {
                mZoom = Responder.Instance.CASModel.ZoomLevel;
                mZoomDelta = 0.0f;
                mCloseUpCamera = CameraMode.hand;

                UpdateSimPostureAndPosition(false);

                RefreshCamera(lerp ? CASCameraLerp.LERP_FAST : CASCameraLerp.LERP_IMMEDIATE);
                return true;
            }
            return false;
        }

        internal bool SetLegsCam(bool lerp)
        {
            // Same pattern as SetSaddleCam, for the legs view.
            if ( mCloseUpCamera != CameraMode.legs )
            {
                mZoom = Responder.Instance.CASModel.ZoomLevel;
                mZoomDelta = 0.0f;
                mCloseUpCamera = CameraMode.legs;

                UpdateSimPostureAndPosition(false);

                RefreshCamera(lerp ? CASCameraLerp.LERP_FAST : CASCameraLerp.LERP_IMMEDIATE);
                return true;
            }
            return false;
        }

        internal bool SetCollarCam(bool lerp)
        {
            // Guarded like the other close-up methods, but with a fixed zoom of 0.9 and the
            // sitting posture.
            if ( mCloseUpCamera != CameraMode.collar )
            {
                mZoom = .9f;
                mZoomDelta = 0.0f;
                mCloseUpCamera = CameraMode.collar;

                UpdateSimPostureAndPosition(true);

                RefreshCamera( lerp ? CASCameraLerp.LERP_FAST : CASCameraLerp.LERP_IMMEDIATE );
                return true;
            }
            return false;
        }



        internal bool SetAccessoryCam(BodyTypes bodyType, bool lerp)
        {
            // Maps an accessory's body type to a camera preset through Singleton, each branch
            // asking for a fast lerp; body types without a case fall back to the belt view.
            switch (bodyType)
            {
                case BodyTypes.Earrings:
                case BodyTypes.Glasses:
                case BodyTypes.Headband:
                case BodyTypes.Piercings:
                case BodyTypes.Hat:
                    return Singleton.SetFaceCam(true);

                case BodyTypes.Bracelet:
                case BodyTypes.LeftRing:
                case BodyTypes.Gloves:
                case BodyTypes.RightRing:
                case BodyTypes.WristAccessory:
                    return Singleton.SetHandCam(true);

                case BodyTypes.Socks:
                    return Singleton.SetFeetCam(true);

                case BodyTypes.Tail:
                    return Singleton.SetFullbodyCam(true);

                // Head masks use the face view for horses and the collar view for every other
                // species.
                case BodyTypes.MasksHead:
                    if (Responder.Instance.CASModel.Species == CASAgeGenderFlags.Horse)
                        return Singleton.SetFaceCam(true);
                    else
                        return Singleton.SetCollarCam(true);

                case BodyTypes.TackNeck:
                case BodyTypes.TackLargeNeck:
                case BodyTypes.TackFull:
                    return Singleton.SetSaddleCam(true);

                default:
                    return Singleton.SetTopCam(true);
            }
        }
        #endregion

        #region Input events Handlers
        /// <summary>
        /// Decides whether the piece under the cursor may light up. Face blend regions qualify only
        /// while no design tool is active; a picked part is filtered by design-tool state or CAS
        /// mode; with neither, only the CCM and FBD advanced states accept a defined pick region.
        /// </summary>
        private bool ValidForHighlighting(CASPickData pickData)
        {
            if (!mAllowSimHighlight)
            {
                return false;
            }
            if (pickData.faceBlendRegion == FaceBlendPickRegions.Face_Chin ||
                pickData.faceBlendRegion == FaceBlendPickRegions.Face_Mouth ||
                pickData.faceBlendRegion == FaceBlendPickRegions.Face_Nose ||
                pickData.faceBlendRegion == FaceBlendPickRegions.Face_Cheeks ||
                pickData.faceBlendRegion == FaceBlendPickRegions.Face_Brow)
            {
                return !CASCompositorController.Instance.DesignModeToolActive;
            }

            // A part with a valid key is decided entirely inside this block; the region checks
            // after it run only when no part was picked.
            if (pickData.part.Key != ResourceKey.kInvalidResourceKey)
            {
                // Not sure what is getting this weird body part, but we need to stop it
                if (pickData.part.BodyType == BodyTypes.Nose)
                {
                    return false;
                }

                // With a design tool active, scalp and face are excluded, socks count only for
                // non-mermaids, hair only when it is a hat, and every other body type is allowed.
                if (CASCompositorController.Instance.DesignModeToolActive)
                {
                    switch (pickData.part.BodyType)
                    {
                        case BodyTypes.Scalp:
                        case BodyTypes.Face:
                            return false;

                        case BodyTypes.Socks:
                            return (Responder.Instance.CASModel.CurrentOccultType != OccultTypes.Mermaid);
                       
                        case BodyTypes.Hair:
                            return CASHair.PartIsHat(pickData.part);
                        default:
                            return true;
                    }
                }
                else
                {
                    // Modes without a case below, such as Full and CreateABot, leave retval true
                    // so every part highlights.
                    bool retval = true;
                    switch (Responder.Instance.CASModel.CASMode)
                    {
                        case CASMode.Mirror:

                            // highlight only hats in the mirror
                            retval = (pickData.part.BodyType == BodyTypes.Hair && CASHair.PartIsHat(pickData.part));
                            break;

                        // Dresser keeps true only for clothing, shoes, glasses, rings, gloves and
                        // wrist accessories, and allows socks unless the sim is a mermaid.
                        case CASMode.Dresser:
                            switch (pickData.part.BodyType)
                            {
                                case BodyTypes.FullBody:
                                case BodyTypes.UpperBody:
                                case BodyTypes.LowerBody:
                                case BodyTypes.Shoes:
                                case BodyTypes.Glasses:
                                case BodyTypes.LeftRing:
                                case BodyTypes.Gloves:
                                case BodyTypes.RightRing:
                                case BodyTypes.WristAccessory:
                                    break;

                                case BodyTypes.Socks:
                                    retval = (Responder.Instance.CASModel.CurrentOccultType != OccultTypes.Mermaid);
                                    break;

                                default:
                                    retval = false;
                                    break;
                            }
                            break;

                        case CASMode.Tack:
                            switch (pickData.part.BodyType)
                            {
                                case BodyTypes.MasksHead:
                                case BodyTypes.TackNeck:
                                case BodyTypes.TackLargeNeck:
                                case BodyTypes.TackFull:
                                    retval = true;
                                    break;

                                default:
                                    retval = false;
                                    break;
                            }
                            break;

                        case CASMode.Collar:
                            retval = (pickData.part.BodyType == BodyTypes.MasksHead);
                            break;

                        case CASMode.Tattoo:
                        case CASMode.Stylist:
                        case CASMode.PlasticSurgeryBody:
                        case CASMode.PlasticSurgeryFace:
                            retval = false;
                            break;

                        case CASMode.Mermaid:
                            // Nothing highlights while the scales editor is editing this body
                            // type; otherwise only socks and, for females teen or older, the upper
                            // body.
                            if (CASScales.IsEditing(pickData.part.BodyType))
                            {
                                retval = false;
                            }
                            else
                            {
                                switch (pickData.part.BodyType)
                                {
                                    case BodyTypes.Socks:
                                        retval = true;
                                        break;

                                    case BodyTypes.UpperBody:
                                        retval = (Responder.Instance.CASModel.CurrentSimDescription.IsFemale) && 
                                            (Responder.Instance.CASModel.CurrentSimDescription.TeenOrAbove);
                                        break;

                                    default:
                                        retval = false;
                                        break;
                                }
                            }
                            break;
                    }

                    return retval;
                }
            }

            // disable CCM & FBD advanced modes if a valid pick region not present
            switch (CurrentState.mTopState)
            {
                case CASTopState.CCMAdvanced:
                    // The region must be nonzero and a defined enum value, so a pick id that
                    // matches no named region fails.
                    return ((pickData.ccmBodyRegion != 0) && (Enum.IsDefined(typeof(CCMAdvancedPickRegions), pickData.ccmBodyRegion)));

                case CASTopState.FBDAdvanced:
                    // FBD accepts either a body region or a head region that passes the same test.
                    return ((((pickData.fbdBodyRegion != 0) && (Enum.IsDefined(typeof(FBDBodyPickRegions), pickData.fbdBodyRegion)))) ||
                        ((pickData.fbdHeadRegion != 0) && (Enum.IsDefined(typeof(FBDHeadPickRegions), pickData.fbdHeadRegion))));

                default:
                    return false;
            }
        }

        /// <summary>
        /// Callback for mouse move
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        public void OnCameraMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // Motion is measured from mAnchor, set on press and after each move, so dx is the step
            // since the last event. During a left drag the sim turns 0.05 per pixel, so a 20-pixel
            // move calls RotateSim(1.0); otherwise hover gets fresh pick data.
            float dx = eventArgs.MousePosition.x - mAnchor.x;
            float dy = eventArgs.MousePosition.y - mAnchor.y;

            // An event without movement leaves mAnchor unchanged and does no pick.
            if ((dx == 0) && (dy == 0))
            {
                return;
            }

            if ( mbLeftDragging )
            {
                RotateSim(dx * 0.05f );
            }
			else if(mSimSelectionModeEnabled && SimHovered != null)
            {
				SimHovered(GetCASPickData());
            }

            mAnchor = new Vector2(eventArgs.MousePosition.x, eventArgs.MousePosition.y);
        }

        public void UpdateHover()
        {
			// Repeats the hover pick without a mouse move, under the same selection-mode and
			// subscriber checks as OnCameraMouseMove.
			if(mSimSelectionModeEnabled && SimHovered != null)
			{
				SimHovered(GetCASPickData());
			}
		}

		public void AllowCameraMovement(bool allow)
		{
			SceneMgrWindow sw;
			sw = UIManager.GetSceneWindow();
			// Always removes the four handlers first so repeated calls with true don't add them
			// twice; FocusLost is left alone.
			sw.MouseDown -= OnCameraMouseDown;
			sw.MouseUp -= OnCameraMouseUp;
			sw.MouseMove -= OnCameraMouseMove;
			sw.MouseWheel -= OnCameraMouseWheel;
			if(allow)
			{
				sw.MouseDown += OnCameraMouseDown;
				sw.MouseUp += OnCameraMouseUp;
				sw.MouseMove += OnCameraMouseMove;
				sw.MouseWheel += OnCameraMouseWheel;
			}
			return;
		}
		public void AllowSimClicking(bool allow)
		{
			// Removes before adding, so repeated calls with true keep one subscription of each
			// handler.
			SimHovered -= OnSimHover;
			SimClicked -= OnSimClicked;
			if (allow)
			{
				SimHovered += OnSimHover;
				SimClicked += OnSimClicked;
			}
			return;
		}

		public void OnSimHover(CASPickData casPickData)
		{
			ICASModel casModel = Responder.Instance.CASModel;

			// Highlighting stays as it is while a transformed werewolf is being edited.
			if ( casModel.CurrentlyEditingTransformedWerewolf() )
				return;

			// While the scene window shows this one cursor id, the highlight is cleared and the
			// cursor kept; otherwise a valid pick highlights its raw id and sets one cursor, and
			// an invalid pick clears the highlight and sets another.
			if (UIManager.GetSceneWindow().CursorID != 4099u)
			{
				if (ValidForHighlighting(casPickData))
				{
					casModel.HighlightIndex = (uint) casPickData.rawPickId;
                   UIManager.GetSceneWindow().CursorID = 106160384u;
                }
				else
				{
					casModel.HighlightIndex = 0;
                   UIManager.GetSceneWindow().CursorID = 95342848u;
				}
			}
			else
			{
				casModel.HighlightIndex = 0;
			}
		}

		public void OnSimClicked(CASPickData casPickData)
		{
			// Turns a click into a new CASState. Clicks are dropped when the character sheet has
			// input disabled, highlighting is off, the UI is busy, the family screen is up or a
			// transformed werewolf is being edited.
			if (CASCharacterSheet.gSingleton != null)
			{
				if (!CASCharacterSheet.gSingleton.EnableInput)
					return;
			}

			if (!mAllowSimHighlight)
			{
				return;
			}

			if (CASPuck.gSingleton != null && CASPuck.gSingleton.UiBusy)
			{
				// UI is busy or a modal window is open, don't process clicks
				return;
			}

			if (mCASState.mTopState == CASTopState.FamilyScreen)
			{
				// we are going to another sim, don't process this click
				return;
			}

            if ( Responder.Instance.CASModel.CurrentlyEditingTransformedWerewolf() )
            {
                return;
            }

			// A click during an active design tool goes to the tool, so by default no state change
			// follows; cases below can also turn it off.
			bool bSetState = !CASCompositorController.Instance.DesignModeToolActive;
			CASState newState = new CASState();

            CASMode mode = Responder.Instance.CASModel.CASMode;

            if (Responder.Instance.CASModel.CurrentOccultType == OccultTypes.Mermaid && mode != CASMode.Mermaid && casPickData.part.BodyType == BodyTypes.Socks)
            { // can't edit mermaid things in non mermaid mode
               return;
            }
            if (Responder.Instance.CASModel.CurrentOccultType == OccultTypes.Mermaid && mode == CASMode.Mermaid)
            { // as a mermaid we cannot edit face, brows or hair
                if (casPickData.part.BodyType == BodyTypes.Face ||
                    casPickData.part.BodyType == BodyTypes.Eyebrows ||
                    casPickData.part.BodyType == BodyTypes.Hair)
                   return;
            }
			// The top state comes from the CAS mode; tattoo, stylist and surgery modes never
			// change state on a click, and Mermaid leaves the top state as newly constructed.
			switch (mode)
			{
				case CASMode.Dresser:
					newState.mTopState = CASTopState.Dresser;
					break;

                case CASMode.Full:
                    if ( Responder.Instance.CASModel.Species == CASAgeGenderFlags.Human )
                        newState.mTopState = CASTopState.CreateASim;
                    else
                        newState.mTopState = CASTopState.CreateAPet;
                    break;

				case CASMode.Mirror:
					newState.mTopState = CASTopState.Mirror;
					break;

				case CASMode.Tack:
					newState.mTopState = CASTopState.Tack;
					break;

				case CASMode.Collar:
					newState.mTopState = CASTopState.Collar;
					break;

				case CASMode.Tattoo:
				case CASMode.Stylist:
				case CASMode.PlasticSurgeryBody:
				case CASMode.PlasticSurgeryFace:
					bSetState = false;
					break;

                case CASMode.CreateABot:
                   newState.mTopState = CASTopState.CreateABot;
                    break;
            }

            CASPart part = casPickData.part;
			// A part counts as picked when its key differs from a default CASPart's key.
			if (part.Key != new CASPart().Key)
			{
				switch (part.BodyType)
				{
					case BodyTypes.Face:
						// Face clicks do nothing in Dresser or while a design tool is active or
						// starting; Mirror goes to makeup, and other modes go to head and ears
						// under CreateASim.
						if (mode == CASMode.Dresser || CASCompositorController.Instance.DesignModeToolActiveOrStarting )
						{
							bSetState = false;
						}
						else if (mode == CASMode.Mirror)
						{
							newState.mMidState = CASMidState.FacialDetails;
							newState.mPhysicalState = CASPhysicalState.Makeup;
							newState.mClothingState = CASClothingState.None;
						}
						else
						{
							newState.mTopState = CASTopState.CreateASim;
							newState.mPhysicalState = CASPhysicalState.HeadAndEars;
							newState.mMidState = CASMidState.FacialDetails;
						}
						break;

					case BodyTypes.Eyebrows:
						if (mode == CASMode.Dresser || CASCompositorController.Instance.DesignModeToolActiveOrStarting )
						{
							bSetState = false;
						}
						else
						{
							newState.mMidState = CASMidState.Physical;
							newState.mPhysicalState = CASPhysicalState.Hair;
							newState.mClothingState = CASClothingState.None;
						}
						break;

					case BodyTypes.Hair:
						// In Dresser a hat may become the design tool's secondary target, but the
						// state never changes; Dresser then still runs the non-bot branch below,
						// which only fills fields.
						if (mode == CASMode.Dresser )
						{
							if ( CASHair.PartIsHat( part ) && CASCompositorController.Instance.DesignModeToolActive )
							{
								CASCompositorController.Instance.SetSecondaryTargetObject( part, (int)casPickData.partRegion );
							}

							bSetState = false;
						}

                        // Bots route hair to the head: as a secondary target during a design tool,
                        // to the compositor when the head sheet is open, or else to the CABHead
                        // mid state.
                        if (mode == CASMode.CreateABot)
                        {
                            if ( CASCompositorController.Instance.DesignModeToolActive )
                            {
                                CASCompositorController.Instance.SetSecondaryTargetObject( part, (int)casPickData.partRegion );
                            }
                            else if (CABHeadSheet.gSingleton != null)
                            {
                                CASCompositorController.Instance.SetTargetObject( part, CASMidState.CABHead );
                                bSetState = false;
                                // This break leaves the switch early, skipping the hair state
                                // fields below.
                                break;
                            }
                            else
                            {
                                newState.mMidState = CASMidState.CABHead;
                                newState.mPhysicalState = CASPhysicalState.None;
                                newState.mClothingState = CASClothingState.None;
                            }
                        }
                        else
                        {
                            // A hat goes to the hair panel's compositor target when that panel is
                            // open, or becomes a secondary target; either case keeps the state,
                            // otherwise hair editing opens.
                            if (CASHair.PartIsHat(part))
                            {
                                if ( CASHair.gSingleton != null )
                                {
                                    CASCompositorController.Instance.SetTargetObject( part );
                                    bSetState = false;
                                }
                                else if ( CASCompositorController.Instance.SetSecondaryTargetObject( part, (int)casPickData.partRegion ) )
                                {
                                    bSetState = false;
                                }
                            }

                            newState.mMidState = CASMidState.Physical;
                            newState.mPhysicalState = CASPhysicalState.Hair;
                            newState.mClothingState = CASClothingState.None;
                        }
						break;

					default:
                        // In mermaid mode the upper body maps to Body only for females teen or
                        // older, and any other part maps to Tail.
                        if (mode == CASMode.Mermaid)
                        {
                            if ( part.BodyType == BodyTypes.UpperBody )
                            {
                                newState.mPhysicalState = CASPhysicalState.Body;
                                if ((Responder.Instance.CASModel.CurrentSimDescription.IsFemale) && 
                                    (Responder.Instance.CASModel.CurrentSimDescription.TeenOrAbove))
                                {
                                    break;
                                }
                                else
                                {
                                    bSetState = false;
                                }
                            }
                            else
                            {
                                newState.mPhysicalState = CASPhysicalState.Tail;
                            }
                        }
						else if (mode == CASMode.Mirror)
						{
							if ( CASCompositorController.Instance.DesignModeToolActive )
							{
								CASCompositorController.Instance.SetSecondaryTargetObject( part, (int)casPickData.partRegion );
							}

							bSetState = false;
						}
						else if (!CASClothingCategory.SetBodyType(part.BodyType))
						{
                            if (CASCompositorController.Instance.SetSecondaryTargetObject( part, (int)casPickData.partRegion ))
                            {
                                bSetState = false;
                            }
                            else if (mode == CASMode.CreateABot)
                            {
                                if ( CASCompositorController.Instance.DesignModeToolActive )
                                {
                                    bSetState = false;
                                    break;
                                }

                                // Each bot body type maps to a sheet mid state; when that sheet is
                                // already open the compositor targets the part there instead of
                                // changing state. Shoes map to the arms sheet.
                                switch (part.BodyType)
                                {
                                    case BodyTypes.FullBody:
                                    case BodyTypes.UpperBody:
                                        {
                                            newState.mMidState = CASMidState.CABBody;
                                            if (CABBodySheet.gSingleton != null)
                                            {
                                                CASCompositorController.Instance.SetTargetObject( part, CASMidState.CABBody );
                                                bSetState = false;
                                            }
                                        }
                                        break;

                                    case BodyTypes.LowerBody:
                                        {
                                            newState.mMidState = CASMidState.CABLegs;
                                            if (CABLegsSheet.gSingleton != null)
                                            {
                                                CASCompositorController.Instance.SetTargetObject( part, CASMidState.CABLegs );
                                                bSetState = false;
                                            }
                                        }
                                        break;

                                    case BodyTypes.Shoes:
                                        {
                                            newState.mMidState = CASMidState.CABArms;
                                            if (CABArmsSheet.gSingleton != null)
                                            {
                                                CASCompositorController.Instance.SetTargetObject( part, CASMidState.CABArms );
                                                bSetState = false;
                                            }
                                        }
                                        break;
                                }

                                newState.mPhysicalState = CASPhysicalState.None;
                                newState.mClothingState = CASClothingState.Summary;
                                break;
                            }

						    // this might have instead gone to selection mode
                            if ((CASClothingCategory.gSingleton != null) && (CASClothingCategory.gSingleton.IsFading == true) )
                            {
                                bSetState = false;
                                break;
                            }

						    // Otherwise the click opens the clothing summary.
						    newState.mMidState = CASMidState.Clothing;
						    newState.mPhysicalState = CASPhysicalState.None;
						    newState.mClothingState = CASClothingState.Summary;
						}
						else
						{
							bSetState = false;
						}
						break;
				}
			}
			else if (mCASState.mTopState == CASTopState.CCMAdvanced && casPickData.ccmBodyRegion != 0)
			{ // if an active CCM advanced panel - route to handler & exit
				CAPCCMAdvanced.gSingleton.OnSimClicked(casPickData);
				bSetState = false;
			}
			else if (mCASState.mTopState == CASTopState.FBDAdvanced &&
				(casPickData.fbdBodyRegion != 0 || casPickData.fbdHeadRegion != 0))
			{ // if an active FBD advanced panel - route to handler & exit
				CAPFBDAdvanced.gSingleton.OnSimClicked(casPickData);
				bSetState = false;
			}
			else
			{
				// With no part and no advanced region the click hit a face region: chin maps to
				// head and ears, cheeks and brow to eyes, mouth and nose to their own states, and
				// anything else cancels.
				newState.mClothingState = CASClothingState.None;
				newState.mMidState = CASMidState.FacialDetails;

				switch (casPickData.faceBlendRegion)
				{
					case FaceBlendPickRegions.Face_Chin:
						newState.mPhysicalState = CASPhysicalState.HeadAndEars;
						break;

					case FaceBlendPickRegions.Face_Cheeks:
					case FaceBlendPickRegions.Face_Brow:
						newState.mPhysicalState = CASPhysicalState.Eyes;
						break;

					case FaceBlendPickRegions.Face_Mouth:
						newState.mPhysicalState = CASPhysicalState.Mouth;
						break;

					case FaceBlendPickRegions.Face_Nose:
						newState.mPhysicalState = CASPhysicalState.Nose;
						break;

					default:
                        bSetState = false;
                        break;
                }
			}

			// Activate(false) runs only when SetCurrentState reports no major change, meaning the
			// top state and mid state stayed within the same sheet.
			if (bSetState && !Singleton.SetCurrentState(newState))
            {
				Activate( false );
			}
		}
		public CASPickData GetCASPickData()
		{
			// Reads the id under the cursor and fills only the field the current highlight mode
			// gives meaning to, leaving the rest at their defaults; without a scene window an
			// empty pick is returned.
			CASPickData casPickData = new CASPickData( );

			// position the 3d scene
			SceneMgrWindow sw = UIManager.GetSceneWindow();
			if (sw == null)
			{
				return casPickData;
			}
			ScenePickArgs args = (ScenePickArgs) sw.GetPickArgs();

			int pickId = args.mCASId;
			casPickData.rawPickId = pickId;

			switch (Responder.Instance.CASModel.HighlightMode)
			{
				case CASHighlightModes.Piece:
				case CASHighlightModes.Region:
				case CASHighlightModes.Default:
					// In piece, region and default modes ids up to 60 name a part through the
					// compositor; larger ids fall through and, with no case below for these modes,
					// remain only as rawPickId.
					if (pickId <= 60)
					{
						if (CASCompositorController.Instance != null)
						{
							casPickData.part = CASCompositorController.Instance.GetPartFromCASId(pickId);
						}

						return casPickData;
					}
					break;
			}

			switch (Responder.Instance.CASModel.HighlightMode)
			{
				case CASHighlightModes.MorphOrColor:
					casPickData.faceBlendRegion = (FaceBlendPickRegions) pickId;
					break;
				case CASHighlightModes.Makeup:
					casPickData.makeupRegion = (MakeupPickRegions) pickId;
					break;
				case CASHighlightModes.WholeBodyColor:
				case CASHighlightModes.MultiColors:
					{
						int bodyType = 0;
						int region = 0;
						// The model splits the id into a body type and a fabric region; the body
						// type then looks up a part like a direct pick id.
						Responder.Instance.CASModel.GetBodyTypeAndRegionFromPickData( pickId, ref bodyType, ref region );
						casPickData.part = CASCompositorController.Instance.GetPartFromCASId( bodyType );
						casPickData.partRegion = (CASFabricRegion) ( (ushort) region );
					}
					break;
				case CASHighlightModes.FBDBody:
					casPickData.fbdBodyRegion = (FBDBodyPickRegions) pickId;
					break;
				case CASHighlightModes.FBDHead:
					casPickData.fbdHeadRegion = (FBDHeadPickRegions) pickId;
					break;
				case CASHighlightModes.CCMBody:
					casPickData.ccmBodyRegion = (CCMAdvancedPickRegions) pickId;
					break;
			}

			return casPickData;
		}

		/// <summary>
		/// Released the held mouse
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		public void OnCameraMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			// Only ends a left drag started by OnCameraMouseDown; with kClickTime at 0.3, a 0.2 s
			// press raises SimClicked while a 0.5 s press is just a finished rotation.
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft && mbLeftDragging)
			{
				mbLeftDragging = false;

				UIManager.ReleaseCapture(InputContext.kICMouse, sender);

				// handle a mouse click on a CAS part
				if (mSimSelectionModeEnabled && mClickTimer.GetElapsedTimeFloat() < kClickTime)
				{
                    // try to select a CAS part if it's clicked
					if (SimClicked != null)
                    {
                        SimClicked(GetCASPickData());
                    }
				}
                // Reset after each drag so the next press times from zero.
                mClickTimer.Reset();
			}
		}
		
		/// <summary>
		/// Captures the mouse
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		public void OnCameraMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
            // A second left press during a drag keeps the first anchor and timer; the click sound
            // plays whenever something is highlighted.
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                if (!mbLeftDragging)
                {
                    mbLeftDragging = true;
                    mAnchor.Set(eventArgs.MousePosition.x, eventArgs.MousePosition.y);

                    UIManager.SetCaptureTarget(InputContext.kICMouse, sender);

                    mClickTimer.Start();
                }

                if (Responder.Instance.CASModel.HighlightIndex != 0)
                    Audio.StartSound("ui_tertiary_button");
            }
		}

		/// <summary>
		/// Zooms the camera when the scroll wheel is used
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		public void OnCameraMouseWheel(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			// zoom camera
			float delta = eventArgs.MouseWheelDelta;

			{
				delta *= kCASCameraZoomSensitivity;
			}

			// The scaled step replaces the previous mZoomDelta rather than adding to it.
			ZoomCamera(delta);
		}

		/// <summary>
		/// Set the highlightId to 0 if we dont have focus in CAS while using it
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		public void OnSceneWindowFocusLost( WindowBase sender, UIFocusChangeEventArgs args )
		{
			// Only a focus loss clears the highlight; the cursor is reset unless it has that one
			// special id, and the event is marked handled.
			if ( !args.FocusAcquired )
			{
				Responder.Instance.CASModel.HighlightIndex = 0;

                WindowBase sceneWindow = UIManager.GetSceneWindow();
                if (sceneWindow != null)
			    {
                    if (sceneWindow.CursorID != 4099u)
					    sceneWindow.CursorID = 95342848u;
			    }

				args.Handled = true;
			}
		}
		#endregion
		#region State Helpers
        /// <summary>
        /// Rotate the current sim around
        /// </summary>
        /// <param name="angleDelta"></param>
        public void RotateSim( float angleDelta )
        {
            // The angle changes only when no offset lerp is running and the model accepts the new
            // orientation; a rejected delta is dropped, so mSimAngle follows what the model
            // applied.
            ICASModel casModel = Responder.Instance.CASModel;
            // Only rotate the sim if we are not currently  lerping

            if ( ( !casModel.SimOffsetLerpInProgress ) && ( casModel.OrientSimToward( mSimAngle + angleDelta ) ) )
            {
                mSimAngle += angleDelta;
            }
        }

        public float SimRotationAngle
        {
            get { return mSimAngle; }
            // Same guard as RotateSim, applied to an absolute angle.
            set
            {
                ICASModel casModel = Responder.Instance.CASModel;

                if ( ( !casModel.SimOffsetLerpInProgress ) && ( casModel.OrientSimToward( value ) ) )
                {
                    mSimAngle = value;
                }

            }
        }

        public void ZoomCamera( float delta )
        {
            // Stores the step and asks for a delayed lerp; mZoom itself is left unchanged here.
            mZoomDelta = delta;
            RefreshCamera(CASCameraLerp.LERP_DELAYED );
        }
        #endregion
        #region Uihelpers
        private static void HideGameUIs()
        {
            // The three windows are looked up recursively from the top window on each call;
            // UnHideGameUIs shows the same three.
            UIManager.GetUITopWindow().GetChildByID(57857284u, true).Visible = false;
            UIManager.GetUITopWindow().GetChildByID(57857282u, true).Visible = false;
            UIManager.GetUITopWindow().GetChildByID(57857290u, true).Visible = false;
        }

        private static void UnHideGameUIs()
        {
            UIManager.GetUITopWindow().GetChildByID(57857284u, true).Visible = true;
            UIManager.GetUITopWindow().GetChildByID(57857282u, true).Visible = true;
            UIManager.GetUITopWindow().GetChildByID(57857290u, true).Visible = true;
        }

        internal bool SetCurrentState( CASState state )
        {
            // Stores the new state, passes it to the current UI node, hides the grid outside
            // Designer, and returns whether the change is big enough for a camera cut.
            CASState prevState = mCASState;
            mCASState = state;

            //
            //   Send that state to our intermediate state to delegate
            //    using it.  If this is not used, this is the class
            //    that will delegate.
            //
            if (mCurrUINode != null)
            {
                mCurrUINode.SetState(state);
            }
            else
            {
                SetState(state);
            }

            //  Using the previous state, determine if we want to 
            //  actually refocus the camera
            //  Only go into "the cut" if the major state has changed
            //  in a way that should trigger a lerp

            bool bChange = true;
            // No cut when the top state is unchanged or was None and the mid state is unchanged or
            // was None or Summary; under CreateASim, Clothing to Physical returns true, while
            // Summary to Clothing returns false.
            if ((prevState.mTopState == state.mTopState ) ||
                (prevState.mTopState == CASTopState.None))
            {
                if ( (prevState.mMidState == state.mMidState) ||
                    (prevState.mMidState == CASMidState.None) ||
                    (prevState.mMidState == CASMidState.Summary))
                {
                    bChange = false;
                }
            }

            if ((CASSelectionGrid.Instance != null) &&
                (state.mTopState != CASTopState.Designer))
            {
                CASSelectionGrid.Instance.Visible = false;
            }

            return bChange;
        }

        public void SetState(CASState state)
        {
            // For each top state, loads its sheet on first use, subscribes SetState to the sheet's
            // shutdown so it can push the next state back, makes it the activation target and
            // forwards the state.
            switch (state.mTopState)
            {
                case CASTopState.None: //alive, but not in use
                    // Teardown order: click handlers off, puck and grid unloaded, error hook
                    // removed, shutdown listeners told, export commands unregistered, model marked
                    // done, blend units freed, design camera off.
                    SimClicked -= OnSimClicked;
                    SimHovered -= OnSimHover;
                    CASTattoo.ResetDefaults();
                    mCurrUINode = null; //deactivate GUI access under current node, is basically a refresh
                    mActivateChild = null;
                    CASPuck.Unload();
                    if (CommandLine.FindSwitch("DebugCrapUi") != null)
                    {
                        CASPetCreationDEBUG.Unload();
                    }
                    CASSelectionGrid.Unload();
                    Responder.Instance.CASModel.OnCASError -= OnCASError;

                    if (UINodeShutdown != null)
                    {
                        UINodeShutdown(state);
                    }
                    Sims3.SimIFace.CommandSystem.UnregisterCommand(kPresetExportDoneCheat);
                    Sims3.SimIFace.CommandSystem.UnregisterCommand(kOutfitExportDoneCheat);
                    mPresetExportCompleteHandler = null;

                    Responder.Instance.CASModel.Done();
                    ClearFacialBlendUnits();
                    Singleton.SetDesignCamera(false, true);
                    break;

                case CASTopState.Designer:
                    mCurrUINode = null;
                    mActivateChild = null;
                    //no GUI change, but pass on to children
                    break;

                case CASTopState.FamilyScreen:
                    if (CAF.gSingleton == null)
                    {
                        CAF.Load();
                        CAF.gSingleton.UINodeShutdown += SetState;
                    }
                    mActivateChild = CAF.gSingleton;

                    CAF.gSingleton.SetState(state);
                  break;

                case CASTopState.Genetics:
                    if (CASGenetics.gSingleton == null)
                    {
                        CASGenetics.Load();
                        CASGenetics.gSingleton.UINodeShutdown += SetState;
                    }
                    mActivateChild = CASGenetics.gSingleton;

                    CASGenetics.gSingleton.SetState(state);
                    break;

                case CASTopState.LoadSim:
                case CASTopState.FirstLoadSim:
                    if (CASLoadSim.gSingleton == null)
                    {
                        CASLoadSim.Load();
                        CASLoadSim.gSingleton.UINodeShutdown += SetState;
                    }
                    {
                        // The load screen returns to the sim summary, or to the pet summary for
                        // non-human species.
                        CASState returnToState = new CASState(CASTopState.CreateASim, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None);
                        if (Responder.Instance.CASModel.Species != CASAgeGenderFlags.Human)
                        {
                            returnToState.mTopState = CASTopState.CreateAPet;
                        }

                        CASLoadSim.gSingleton.ReturnState = returnToState;
                    }
                    CASLoadSim.gSingleton.SetState(state);
                    break;

                case CASTopState.CreateASim:
                    if (CASCharacterSheet.gSingleton == null)
                    {
                        CASCharacterSheet.Load();
                        CASCharacterSheet.gSingleton.UINodeShutdown += SetState;
                    }
                    mActivateChild = CASCharacterSheet.gSingleton;

                    CASCharacterSheet.gSingleton.SetState(state);
                    break;

                case CASTopState.CreateAPet:
                    if (CAPPetSheet.gSingleton == null)
                    {
                        CAPPetSheet.Load();
                        CAPPetSheet.gSingleton.UINodeShutdown += SetState;
                    }
                    mActivateChild = CAPPetSheet.gSingleton;

                    CAPPetSheet.gSingleton.SetState( state );
                    break;

                case CASTopState.CCMAdvanced:
                    if (CAPCCMAdvanced.gSingleton == null)
                    {
                        CAPCCMAdvanced.Load();
                        CAPCCMAdvanced.gSingleton.UINodeShutdown += SetState;
                    }
                    mActivateChild = CAPCCMAdvanced.gSingleton;

                    CAPCCMAdvanced.gSingleton.SetState( state );
                    break;

                case CASTopState.FBDAdvanced:
                    if (CAPFBDAdvanced.gSingleton == null)
                    {
                        CAPFBDAdvanced.Load();
                        CAPFBDAdvanced.gSingleton.UINodeShutdown += SetState;
                    }
                    mActivateChild = CAPFBDAdvanced.gSingleton;

                    CAPFBDAdvanced.gSingleton.SetState( state );
                    break;

                case CASTopState.Dresser:
                    if (CASDresserSheet.gSingleton == null)
                    {
                        CASDresserSheet.Load();
                        CASDresserSheet.gSingleton.UINodeShutdown += SetState;
                    }
                    mActivateChild = CASDresserSheet.gSingleton;

                    CASDresserSheet.gSingleton.SetState(state);
                    break;

                case CASTopState.Mirror:
                    if (CASMirrorSheet.gSingleton == null)
                    {
                        CASMirrorSheet.Load();
                        CASMirrorSheet.gSingleton.UINodeShutdown += SetState;
                    }
                    mActivateChild = CASMirrorSheet.gSingleton;

                    CASMirrorSheet.gSingleton.SetState(state);
                    break;

                case CASTopState.Tattoo:
                    if (CASTattooSheet.gSingleton == null)
                    {
                        CASTattooSheet.Load();
                        CASTattooSheet.gSingleton.UINodeShutdown += SetState;
                    }
                    mActivateChild = CASTattooSheet.gSingleton;

                    CASTattooSheet.gSingleton.SetState(state);
                    break;

                case CASTopState.Stylist:
                    if (CASStylistSheet.gSingleton == null)
                    {
                        CASStylistSheet.Load();
                        CASStylistSheet.gSingleton.UINodeShutdown += SetState;
                    }
                    mActivateChild = CASStylistSheet.gSingleton;

                    CASStylistSheet.gSingleton.SetState(state);
                    break;

                case CASTopState.Collar:
                case CASTopState.Tack:
                    if (CAPTackCollarSheet.gSingleton == null)
                    {
                        CAPTackCollarSheet.Load();
                        CAPTackCollarSheet.gSingleton.UINodeShutdown += SetState;
                    }
                    mActivateChild = CAPTackCollarSheet.gSingleton;

                    CAPTackCollarSheet.gSingleton.SetState(state);
                    break;

                case CASTopState.PlasticSurgeryFace:
                    if (CASPlasticSurgeryFaceSheet.gSingleton == null)
                    {
                        CASPlasticSurgeryFaceSheet.Load();
                        CASPlasticSurgeryFaceSheet.gSingleton.UINodeShutdown += SetState;
                    }
                    mActivateChild = CASPlasticSurgeryFaceSheet.gSingleton;

                    CASPlasticSurgeryFaceSheet.gSingleton.SetState(state);
                    break;

                case CASTopState.PlasticSurgeryBody:
                    if (CASPlasticSurgeryBodySheet.gSingleton == null)
                    {
                        CASPlasticSurgeryBodySheet.Load();
                        CASPlasticSurgeryBodySheet.gSingleton.UINodeShutdown += SetState;
                    }
                    mActivateChild = CASPlasticSurgeryBodySheet.gSingleton;

                    CASPlasticSurgeryBodySheet.gSingleton.SetState(state);
                    break;

                case CASTopState.Mermaid:
                    if (CASMermaidSheet.gSingleton == null)
                    {
                        CASMermaidSheet.Load();
                        CASMermaidSheet.gSingleton.UINodeShutdown += SetState;
                    }
                    mActivateChild = CASMermaidSheet.gSingleton;

                    CASMermaidSheet.gSingleton.SetState(state);
                    break;

                case CASTopState.CreateABot:
                    if (CABBotSheet.gSingleton == null)
                    {
                        CABBotSheet.Load();
                        CABBotSheet.gSingleton.UINodeShutdown += SetState;
                    }
                    mActivateChild = CABBotSheet.gSingleton;

                    CABBotSheet.gSingleton.SetState(state);
                    break;

                case CASTopState.LoadRobot:
                    if (CABLoadRobot.gSingleton == null)
                    {
                        CABLoadRobot.Load();
                        CABLoadRobot.gSingleton.UINodeShutdown += SetState;
                    }
                    {
                        // The robot load screen always returns to the bot summary.
                        CASState returnToState = CASState.BotSummary;
                        CABLoadRobot.gSingleton.ReturnState = returnToState;
                    }
                    CABLoadRobot.gSingleton.SetState( state );
                    break;

                // Persona states change nothing here and keep the previous activation target.
                case CASTopState.Persona:
                case CASTopState.FirstLoadPersona:
                    break;
            }
        }

        public void Activate(bool fastTransition)
        {
            // Does nothing until SetState has chosen a child sheet.
            if (mActivateChild != null)
            {
                mActivateChild.Activate(fastTransition);
            }
        }
		#endregion
		#region Debug Functions

		/// <summary>
		/// for debugging tooltips.
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		int OnDebugTooltipsCommand(object[] parameters)
		{
			// A missing or non-bool argument is ignored, and 1 is returned either way.
			if (parameters.Length > 0 && parameters[0] is bool)
			{
				DebugTooltips = (bool)parameters[0];
			}

			return 1;
		}

        /// <summary>
        /// for debugging tooltips.
        /// </summary>
        public bool DebugTooltips
        {
            get { return mbDebugTooltips; }
            set
            {
                mbDebugTooltips = value;
            }
        }

		/// <summary>
		/// Toggle HiddenInCAS 'Cheat'
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		int OnHiddenInCASCommand(object[] parameters)
		{
			ICASModel casModel = Responder.Instance.CASModel;
			if (parameters.Length > 0 && parameters[0] is bool)
			{
				// The bool arrives as on/off; true sets HiddenInCAS to false.
				casModel.HiddenInCAS = !((bool)parameters[0]);
			}

			return 1;
		}

        public bool AccessCareer
        {
            get { return mAccessCareer; }
        }

        int OnAccessCareerCommand(object[] parameters)
        {
            // The flag is set even outside CAS; inside CAS the outfit category switches to career
            // and the state jumps to career clothing.
            mAccessCareer = true;
            if ( Responder.Instance.InCasMode )
            {
                Responder.Instance.CASModel.OutfitCategory = OutfitCategories.Career;
                Singleton.SetCurrentState( new CASState( CASTopState.CreateASim, CASMidState.Clothing, CASPhysicalState.None, CASClothingState.Career ) );
            }
            return 1;
        }

        int OnUseOutfitHairColorCommand( object[] parameters )
        {
            Responder.Instance.CASModel.ExtractOutfitHairColor();
            return 1;
        }

        int OnSetOutfitIndexCommand(object[] parameters)
        {
            ICASModel casModel = Responder.Instance.CASModel;
            if ( parameters.Length > 0 && parameters[0] is int )
            {
                int outfitIndex = (int)parameters[0];
                casModel.OutfitIndex = outfitIndex;
            }
            return 1;
        }

        #region Lifetime filtering

        /// <summary>
        /// Disables lifetime filtering
        /// </summary>
        public bool DisableClothingFilter
        {
            get { return mDisableClothingFilter; }
        }

        int OnClothingFilterCommand( object[] parameters )
        {
            // Same argument rule as OnDebugTooltipsCommand.
            if ( parameters.Length > 0 && parameters[0] is bool )
            {
                mDisableClothingFilter = (bool)parameters[0];
            }

            return 1;
        }
        #endregion

        #region Lifetime wish list filtering

        //Having this on allows personality to be accessed
        public bool ShowLifetimeWishesCheat
        {
            get { return mShowLifetimeWishes; }
        }
        int OnShowLifetimeWishes( object[] parameters )
        {
            // Same argument rule as OnDebugTooltipsCommand.
            if ( parameters.Length > 0 && parameters[ 0 ] is bool )
            {
                mShowLifetimeWishes = (bool)parameters[0];
            }

            return 1;
        }
        #endregion

        //Having this on allows all makeup presets to be shown
        public bool ShowAllMakeupPresetsCheat
        {
            get { return mShowAllMakeupPresets; }
        }
        int OnShowAllMakeupPresetsCheat( object[] parameters )
        {
            // Same argument rule as OnDebugTooltipsCommand.
            if ( parameters.Length > 0 && parameters[ 0 ] is bool )
            {
                mShowAllMakeupPresets = (bool)parameters[0];
            }

            return 1;
        }

        /// <summary>
        /// Save the current facial morphs into a data file.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        int OnSaveBlendPresetCommand(object[] parameters)
        {
            // No arguments, or a first argument that isn't a string, save nothing.
            if (parameters.Length > 0)
            {
                string pathName = parameters[0] as string;
                if (pathName == null)
                {
                    return 1;
                }
                Responder.Instance.CASModel.SaveBlendPreset(pathName);
            }

            return 1;
		}
        
        int OnFixSimsCommand( object [] parameters )
        {
            // Each argument is parsed case-insensitively first as an OutfitSources name, then as a
            // SimFixes name; one that is neither returns 0. Empty masks become All, so no
            // arguments mean every source with every fix, and a single source name applies every
            // fix to that source.
            uint mask = 0;
            uint fixes = 0;
            if (parameters.Length > 0)
            {
                mask = 0;
                foreach (object s in parameters)
                {
                    try
                    {
                        mask |= (uint)(OutfitSources)Enum.Parse(typeof(OutfitSources), s as string, true);
                    }
                    catch (Exception)
                    {
                        try
                        {
                            fixes |= (uint)(SimFixes)Enum.Parse(typeof(SimFixes), s as string, true);
                        }
                        catch (Exception)
                        {
                            return 0;
                        }
                    }
                }
            }
            mask = (mask == 0) ? (uint) OutfitSources.All : mask;
            fixes = (fixes == 0) ? (uint) SimFixes.All : fixes;
            Responder.Instance.CASModel.FixSims( (OutfitSources)mask, (SimFixes)fixes );
            return 1;
        }

        int OnReportBrokenOutfitsCommand( object [] parameters )
        {
            // Any argument that isn't an OutfitSources name fails the whole command with 0; no
            // arguments report all sources.
            uint mask = (uint) OutfitSources.All;
            if (parameters.Length > 0)
            {
                mask = 0;
                foreach (object s in parameters)
                {
                    try
                    {
                        mask |= (uint)(OutfitSources)Enum.Parse(typeof(OutfitSources), s as string, true);
                    }
                    catch (Exception)
                    {
                        return 0;
                    }
                }
            }
            Responder.Instance.CASModel.ReportBrokenOutfits( (OutfitSources) mask );
            return 1;
            }

        /// <summary>
        /// Save the currently selected wearable as a preset parts
        /// 
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        int OnSavePartPresetCommand( object[] parameters )
        {
            // Needs a body type name and a preset name; a name that doesn't parse leaves part at 0
            // and returns. Only a body type with exactly one worn part is saved, so zero or
            // several matches return without saving.
            if ( parameters.Length > 1 )
            {
                string bodyTypeName = parameters[ 0 ] as string;

                if ( bodyTypeName == null )
                {
                    return 1;
                }

                // make sure this is a valid bodyType

                BodyTypes part = 0;

                try
                {
                    part = (BodyTypes)Enum.Parse( typeof( BodyTypes ), bodyTypeName, true );
                }
                catch ( Exception )
                {
                    // not a valid parse, return
                }

                if ( part == 0 )
                {
                    return 1;
                }

                // make sure this a valid part worn by the current page
                List<CASPart> parts = Responder.Instance.CASModel.GetWornParts( part );

                if ( parts.Count != 1 )
                {
                    return 1;
                }

                // get the preset name
                string presetName = parameters[ 1 ] as string;

                if ( presetName == null )
                {
                    return 1;
                }

                // save the preset
                Responder.Instance.CASModel.SavePartPreset( parts[ 0 ], presetName );
            }

            return 1;
        }

        int OnSaveSimFacesDataCommand( object[] parameters )
        {
            // Defaults of 10 columns and an empty file name apply when arguments are missing or of
            // the wrong type; the blend units are copied into a new list before the call.
            int numCols = 10;
            string outputFile = string.Empty;

            if ( parameters.Length > 0 && parameters[ 0 ] is int )
            {
                numCols = (int)parameters[ 0 ];
            }

            if ( parameters.Length > 1 && parameters[ 1 ] is string )
            {
                outputFile = (string)parameters[ 1 ];
            }

            ICASModel casModel = Responder.Instance.CASModel;

            if ( casModel != null )
            {
                List<BlendUnit> blendUnits = new List<BlendUnit>( BlendUnits );
                casModel.SaveSimFacesData( blendUnits, numCols, outputFile );
            }
            return 1;
        }
        
        /// <summary>
        /// save the current outfit to the given name
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        static public int OnSaveUniformCommand( object[] parameters )
        {
            if ( parameters.Length > 0 && parameters[ 0 ] is string )
            {
                string outfitTitle = parameters[ 0 ] as string;
                CASUniformDialog.Load( outfitTitle );
            }

            return 1;
        }
        
        /// <summary>
        /// load the outfit with the given title
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        static public int OnLoadUniformCommand( object[] parameters )
        {
            ICASModel casModel = Responder.Instance.CASModel;

            if ( parameters.Length > 0 && parameters[ 0 ] is string )
            {
                string outfitTitle = parameters[ 0 ] as string;

                // A title the model already knows is applied directly; otherwise a key is built
                // from the title and an optional product name, using group 0 when that name is
                // absent or not recognized.
                SimOutfit outfit = casModel.GetSimOutfitFromTitle( outfitTitle );
                if ( outfit != null )
                {
                    casModel.RequestSetOutfit( outfit );
                }
                else
                {
                    // check for optional product id
                    uint groupId = 0;
                    if ( parameters.Length > 1 )
                    {
                        if ( parameters[ 1 ] is string )
                        {
                            string productIdName = parameters[ 1 ] as string;
                            if ( productIdName != null )
                            {
                                // make sure this is in lower case
                                productIdName = productIdName.ToLower();
                                ProductID_CS productId = ProductID_CS.BaseGame;

                                if ( ResourceUtils.TryConvertStringToProductId( productIdName, out productId ) )
                                {
                                    groupId = ResourceUtils.ProductIdToGroupId( productId );
                                }
                            }
                        }
                    }

                    ResourceKey key = ResourceKey.CreateOutfitKey( outfitTitle, groupId );
                    outfit = new SimOutfit( key );
                    // The outfit is applied only when the built key is valid.
                    if (outfit.Key != ResourceKey.kInvalidResourceKey)
                    {
                        casModel.RequestSetOutfit(outfit);
                    }
                }
            }

            return 1;
        }

        static public int OnExportOutfitXML( object[] parameters )
        {
            ICASModel casModel = Responder.Instance.CASModel;

            if ( casModel != null )
            {
                casModel.DumpCASData();
            }

            return 1;
        }

        static public int OnExportSupernaturalData( object[] parameters )
        {
            // Needs an int occult argument; anything else does nothing but still returns 1.
            if ( parameters.Length > 0 && parameters[ 0 ] is int )
            {
                int occult = (int)parameters[ 0 ];
                ICASModel casModel = Responder.Instance.CASModel;
                if ( casModel != null )
                {
                    casModel.RequestExportSupernaturalData( occult );
                }
            }
            return 1;
        }

		public void OnCASError(CASErrorCode errorCode)
		{
			ErrorMsg( errorCode );
		}
		#endregion
		#region Error Messaging
		public void ErrorMsg( CASErrorCode errorCode )
        {
            // The dialog is shown later by a simulator task rather than inside the caller, and
            // only one pending code is held.
            mErrorCode = errorCode;

			Simulator.AddObject(new OneShotFunctionTask(ErrorTask));
        }

		private void ErrorTask()
		{
			string audioSound = "ui_error";
			string closeButtonAudioSound = "ui_hardwindow_close";
			
			ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;

			string messageKey = null;
			// Codes without a case show nothing, but the code is still reset to None.
			switch (mErrorCode)
			{
				case CASErrorCode.NotYetSupported:
					messageKey = "UI/Feedback/CAS:ErrorMsg1";
					break;

				case CASErrorCode.AlreadyEditing:
					messageKey = "UI/Feedback/CAS:ErrorMsg2";
					break;

				case CASErrorCode.SimNeedsName:
					messageKey = "UI/Feedback/CAS:ErrorMsg3";
					break;

				case CASErrorCode.TooMany:
					messageKey = "UI/Feedback/CAS:ErrorMsg4";
					break;

				case CASErrorCode.TooManySims:
					messageKey = "UI/Feedback/CAS:ErrorTooManySims";
					break;

				case CASErrorCode.TooManyPets:
					messageKey = "UI/Feedback/CAS:ErrorTooManyPets";
					break;

				case CASErrorCode.AllSimsNeedName:
					messageKey = "UI/Feedback/CAS:ErrorMsg5";
					break;

                case CASErrorCode.AllSimsNeedFavorites:
                    messageKey = "UI/Feedback/CAS:ErrorMsgFavorites";
                    break;

				// Success codes swap in their own sounds; failures keep the error sound.
				case CASErrorCode.ExportSuccess:
					messageKey = "UI/Feedback/CAS:ExportSuccessMsg";
					audioSound = "ui_cas_save_success";
                    closeButtonAudioSound = "ui_hardwindow_close";
					break;

				case CASErrorCode.ExportFailed:
					messageKey = "UI/Feedback/CAS:ExportFailedMsg";
					break;

				case CASErrorCode.SaveToBinSuccess:
					messageKey = "UI/Feedback/CAS:ErrorMsg7";
					break;

				case CASErrorCode.InvalidSimIndex:
					messageKey = "UI/Feedback/CAS:ErrorMsg8";
					break;

				case CASErrorCode.SaveSuccess:
					messageKey = "UI/Feedback/CAS:SaveSuccessMsg";
					audioSound = "ui_style_save";
					break;
				
				case CASErrorCode.SaveFailed:
					messageKey = "UI/Feedback/CAS:SaveFailedMsg";
					break;
			}

			if (messageKey != null)
			{
				string msg = localizationModel.LocalizeString(messageKey);

				SimpleMessageDialog.Show(null, msg, ModalDialog.PauseMode.PauseTask,
					new Vector2(-1f, -1f), audioSound, closeButtonAudioSound);
			}
			mErrorCode = CASErrorCode.None;
		}
		#endregion
		#region Misc

        /// <summary>
        /// Get the share part from the user
        /// </summary>
        /// <param name="categoryName"></param>
        /// <returns></returns>
        static public List<string> ShareDialogResponse(string categoryName)
        {
           // An empty default description is passed through unchanged.
           return ShareDialogResponse(categoryName, "");
        }

        static public List<string> ShareDialogResponse( string categoryName, string defaultDesc )
        {
            ILocalizationModel loc = Responder.Instance.LocalizationModel;

            string header = loc.LocalizeString( "Ui/Caption/Global:Share" );
            string descText = loc.LocalizeString( "Ui/Caption/Global:ShareDialogPrompt" );
            string credText = loc.LocalizeString( "Ui/Caption/Global:ShareSecondDialogPrompt" );
            string acceptText = loc.LocalizeString( "Ui/Caption/Global:Share" );
            string cancelText = loc.LocalizeString( "Ui/Caption/Global:Cancel" );
            // A default that is a localization key is shown localized; any other text is shown
            // literally.
            string defaultStr = loc.HasLocalizationString( defaultDesc ) ? loc.LocalizeString( defaultDesc ) : defaultDesc;
            return TwoStringInputDialog.Show( header, descText, credText, "", defaultStr, acceptText, cancelText, true );
        }

        private static int OnPresetExportComplete(object[] param)
        {
            // Closes the progress dialog first, then turns the bool argument into a success or
            // failure message; without an argument only the dialog closes, and a non-bool argument
            // throws on the cast.
            ProgressDialog.Close();

            if (Singleton != null)
            {
                if (param != null && param.Length > 0)
                {
                    bool success = (bool)param[0];
                    if (success)
                    {
                        Singleton.ErrorMsg(CASErrorCode.ExportSuccess);
                    }
                    else
                    {
                        Singleton.ErrorMsg(CASErrorCode.ExportFailed);
                    }
                }
            }

            return 1;
        }
        #endregion

        #region Nested types
        /// <summary>
        /// Name and localization key of one breed outfit, with an empty coat key list that the code
        /// building it fills.
        /// </summary>
        public class BreedOutfit
        {
            public string BreedOutfitName;
            public string BreedLocKey;
            public List<ResourceKey> CoatKeys;

            public BreedOutfit(string outfitName, string locKey)
            {
                BreedOutfitName = outfitName;
                BreedLocKey = locKey;
                CoatKeys = new List<ResourceKey>();
            }
        }

        public delegate void BodyTypeChanged();
        public delegate void CameraRefreshed();
        public delegate void EditWerewolfTransformed(bool nowTransformed);
        public delegate void EditWerewolfTransformedDone();
        public delegate void PreOccultChangeCallback(OccultTypes changeTo);
        #endregion
    }
}
