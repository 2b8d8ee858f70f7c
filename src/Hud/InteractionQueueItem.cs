/*
 * Draws and drives one entry of the HUD's interaction queue, showing either a queued interaction
 * or the current posture, with optional tone combo box, stage dragger, progress bar, relationship
 * bar, discovery box and tooltips. The queue loads an entry with SetInteraction or SetPosture,
 * refreshes it with UpdateInteraction, UpdateInteractionFull or UpdatePosture, and calls
 * UpdatePosition every frame to slide it horizontally. The chosen InteractionStyle indexes shared
 * static image tables and a width table; UpdateInteractionBG shows the child windows for that
 * style and Layout sizes the entry. Mouse handlers on the dragger change mDraggerWidth, which
 * UpdateStagesFull turns into an active stage through the DragState fields. Init must run before
 * any other member, because every update path dereferences the child windows it binds.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Sims3.SimIFace;
using Sims3.UI.CAS;

using Sims3.UI;



namespace Sims3.UI.Hud
{
	/// <summary>
	/// A window bound to a native handle that also answers the tooltip manager through
	/// ITooltippable. Instances are reused: FlushOldData clears per-interaction state so the same
	/// control can be loaded again.
	/// </summary>
	class InteractionQueueItem : Window, ITooltippable
	{
		#region Hud's Interaction Queue
        /// <summary>
        /// IDs of child windows in the designer layout, resolved through GetChildByID in Init and
        /// in the arrow helpers.
        /// </summary>
        private enum ControlIDs : int
        {
            InteractionButton = 0x04F67D00,
            Dragger = 0x04F67D01,
            Tones = 0x04F67D02,
            StageIconWin = 0x04F67D03,
            TonesTooltipText = 0x04F67D04,
            CancelImageWin = 0x04F67D05,
            ConnectorWin = 0x04F67D07,
            IconWin = 0x04F67D08,
            CareerStatusWin = 0x04F67D0C,
            CareerThumbWin = 0x04F67D0D,
            ProgressBarBGWin = 0x04F67E00,
            ProgressBarClipWin = 0x04F67E01,
            ProgressBarFillWin = 0x04F67E02,
            RelationshipBGWin = 0x04F67F00,
            DiscoveryBoxWin = 0x04F67F01,
            DiscoveredText = 0x04F67F02,
            DiscoveredItemIconWin = 0x04F67F03,
            DiscoveredItemText = 0x04F67F04,
            STCBubbleWin = 0x04F67F05,
            STCText = 0x04F67F06,
            RelationshipBarClipWin = 0x04F67F07,
            RelationshipBarFillWin = 0x04F67F08,
            /// <summary>
            /// ArrowStart aliases Plus and ArrowEnd aliases Minus2, so the inclusive range
            /// ArrowStart..ArrowEnd covers exactly the four arrow windows that HideAllArrows walks.
            /// </summary>
            RelationshipBarArrowStart = 0x04F67F09,
            RelationshipBarPlus = 0x04F67F09,
            RelationshipBarPlus2 = 0x04F67F0A,
            RelationshipBarMinus = 0x04F67F0B,
            RelationshipBarMinus2 = 0x04F67F0C,
            RelationshipBarArrowEnd = 0x04F67F0C,
            LTRText = 0x04F67F0D,
            LTRTextEffect = 0x04F67F0E,
            PetOverlayWin = 0x04F67F0F
        }

        /// <summary>
        /// Arrow animation delays in seconds, read by ArrowAnimStep: 0.15 s between sliding the two
        /// arrows, 0.3 s held on screen, 1.0 s before a repeat.
        /// </summary>
        const float ARROW_ANIM_BETWEEN_TIME = 0.15f;
        const float ARROW_ANIM_WAIT_TIME = 0.3f;
        const float ARROW_ANIM_REPEAT_TIME = 1.0f;
        /// <summary>
        /// With one repeat allowed the arrow sequence plays twice: mAnimRepeat goes 0 to 1 at the
        /// first end of the sequence and stops at the second.
        /// </summary>
        const int ARROW_ANIM_NUM_REPEATS = 1;

        // Designer layout controls
        #region Member Variables
        // Designer
        private Button mInteractionButton;
        /// <summary>
        /// Stage dragger; only visible in the Draggable and ToneDraggable styles, and its mouse
        /// events drive mDraggerWidth.
        /// </summary>
        private Button mDragger;
        /// <summary>
        /// Tone picker; entry 0 is the default tone and entries 1..n map to
        /// AvailableTonesForDisplay, so ToneSelectionChange and UpdateTonesFull must keep that
        /// mapping in step.
        /// </summary>
        private ComboBox mTones;
        /// <summary>
        /// Shown whenever SetElementsEnable disables the entry; InteractionMouseUp uses its
        /// visibility to decide whether to play the delete sound.
        /// </summary>
        private Window mCancelImageWin;
        private Text mTonesTooltipText;
        /// <summary>
        /// Connector shown only for the Posture and Relationship styles while Pinned is true.
        /// </summary>
        private Window mConnectorWin;
        private Window mIconWin;
        private Window mCareerStatusWin;
        /// <summary>
        /// Bound to the CareerThumbWin ID, it holds the interaction icon in the tone styles, in
        /// place of mIconWin.
        /// </summary>
        private Window mTonesIconWin;

        /// <summary>
        /// Visibility of the progress background is the flag that switches button height (65 or
        /// 77), button images and hit mask to their progress variants.
        /// </summary>
        private Window mProgressBarBGWin;
        /// <summary>
        /// Its width is set to base width times the active stage's completed portion, which reveals
        /// part of the fill window beneath it.
        /// </summary>
        private Window mProgressBarClipWin;
        private Window mProgressBarFillWin;

        /// <summary>
        /// Relationship-style widgets: the background, the discovery box that temporarily replaces
        /// the STC bubble, and the clip/fill pair of the relationship bar.
        /// </summary>
        private Window mRelationshipBGWin;
        private Window mDiscoveryBoxWin;
        private Text mDiscoveredText;
        private Window mDiscoveredItemIconWin;
        private Text mDiscoveredItemText;
        private Window mSTCBubbleWin;
        private Text mSTCText;
        private Window mRelationshipBarClipWin;
        private Window mRelationshipBarFillWin;
        private Window mStageIconWin;
        private Text mLTRText;
        /// <summary>
        /// Effect window made visible in UpdateSocializing when the relationship text changes, and
        /// hidden again by FadeNotifyEffectFinished.
        /// </summary>
        private Window mLTREfftect;
        private Window mPetOverlayWindow;

        /// <summary>
        /// Taken from HudController in Init; source of sim descriptions, relationships and known
        /// info.
        /// </summary>
        private IHudModel mHudModel;

        private DragState mDragState;
        /// <summary>
        /// Used directly as a row index into mInteractionStyleWidths and the static image tables,
        /// so its value must stay below Count whenever those are read.
        /// </summary>
        internal InteractionStyle mInteractionStyle;
        private int mButtonIndex;

        // Member variables
        public ulong InteractionId;
        /// <summary>
        /// Icon key last shown; UpdateInteractionFull reloads the icon only when this or
        /// InteractionId changes.
        /// </summary>
        public ThumbnailKey InteractionThumbnailKey = ThumbnailKey.kInvalidThumbnailKey;

        // Tones
        private bool mbCurrentToneModifiable;
        /// <summary>
        /// Text of the simple tooltip; when empty ShouldShowTooltip returns 0 and no tooltip is
        /// offered.
        /// </summary>
        private string mTooltipText = string.Empty;
        /// <summary>
        /// Filled through the out parameter of ITone.Modifiable, and reset to null for the default
        /// tone.
        /// </summary>
        private string mImmutableReason;

        // Progress info
        private bool mbIsCurrentToneProgress;
        /// <summary>
        /// Tone progress scaled by 1/100, e.g. a Progress of 45 becomes 0.45, passed to the tone
        /// progress tooltip.
        /// </summary>
        private float mCurrentToneProgress;

        // Relationship bar
        private Vector2 mRelationshipClipMidpoint;
        /// <summary>
        /// Half of the clip width, the length that a relationship value of 100 (or -100) fills.
        /// </summary>
        private float mRelationshipClipHalfWidth;
        /// <summary>
        /// Designer size of the tone combo box, restored when the drop-down closes after being
        /// widened.
        /// </summary>
        private Vector2 mTonesComboBoxOriginalSize;
        /// <summary>
        /// Designer width used as a cap when the tone description text is auto-sized.
        /// </summary>
        private float mTonesTooltipOriginalWidth;
        /// <summary>
        /// Designer heights of the STC bubble and text, kept so UpdateSocializing can grow the
        /// bubble by however much the text grew, then shrink back.
        /// </summary>
        private float mSTCBubbleOriginalHeight;
        private float mSTCTextOriginalHeight;
        /// <summary>
        /// Position change applied in the most recent UpdatePosition call; internal so other queue
        /// code can read it.
        /// </summary>
        internal float mLastDelta;

        /// <summary>
        /// Designer heights of the discovery box and its two texts, used by AlertLearnedInfo to
        /// size the box to its content.
        /// </summary>
        private float mDiscoveredBackWinOrigHeight;
        private float mDiscoveredTextOrigHeight;
        private float mDiscoveredItemTextOrigHeight;
        

        /// <summary>
        /// Button heights in screen units: 65 normally, 77 when the progress bar is visible.
        /// </summary>
        private static float kQueueButtonNormalHeight = 65.0f;
        private static float kQueueButtonProgressHeight = 77.0f;
        [Tunable, TunableComment("The vertical offset from the top of the queue of each interaction control.")]
        private static int kQueueButtonVerticalOffset = 5;
        [Tunable, TunableComment("The space between controls in the queue.")]
        private static int kQueueButtonOffsetWidth = 3;
        [Tunable, TunableComment("The distance in screen units the dragger will snap."),]
        private static float kQueueDraggerSnapDistance = 50.0f;
        [Tunable, TunableComment("The maximum number of screen units a control can move per real second.")]
        private static float kQueueMovementSpeed = 200.0f;
        [Tunable, TunableComment("The maximum acceleration of the control per real second.")]
        private static float kQueueAcceleration = 10.0f;
        /// <summary>
        /// Extra horizontal offset, past the combo box's content width, where the tone progress
        /// tooltip is placed.
        /// </summary>
        private static float kTonesComboBoxWidthBuffer = 11.0f;
        /// <summary>
        /// Base progress fill widths by style; the two stretchable widths have mDraggerWidth added,
        /// so the bar grows with the dragger.
        /// </summary>
        private static float kProgressBarNormalWidth = 49.0f;
        private static float kProgressBarTonesWidth = 109.0f;
        private static float kProgressBarStretchableBaseWidth = 49.0f;
        private static float kProgressBarStretchableTonesBaseWidth = 90.0f;
        [Tunable, TunableComment("Number of seconds to show greyed-out tooltip for tones.")]
        private static float kNumSecondsToShowTooltip = 5.0f;
        [Tunable, TunableComment("Set to false if Hud Interaction is going to use below tunable values.")]
        private static bool kToolTip_Use_ToolTipManager_Defaults = true;
        [Tunable, TunableComment("Time before tooltip show up.")]
        private static float kToolTip_HudInteraction_StartTime = 1.5f;
        [Tunable, TunableComment("Timeout time, when tooltip will go away. Set to -1 if tooltip should always display when on")]
        private static float kToolTip_HudInteraction_TimeoutTime = 15;
        [Tunable, TunableComment("Transition Time when to use start time after rolling off another tooltip item. Set to -1 if transition time will use Tooltip Manager Default")]
        private static float kToolTip_HudInteraction_TransitionTime = -1;
        [Tunable, TunableComment("Amount of time (in seconds) the discovery box stays up for.")]
        private static float kDiscoveryBoxTimeoutTime = 5.0f;

        /// <summary>
        /// Button widths indexed by InteractionStyle: Normal 65, Posture 65, Tones 123, Draggable
        /// 80, Relationship 180, ToneDraggable 123. Element 0 also serves as the spacing between
        /// stage stops, so stage i sits at i * 65.
        /// </summary>
        private readonly float[] mInteractionStyleWidths = new float[]{ 65.0f, 65.0f, 123.0f, 80.0f, 180.0f, 123.0f };
        
        /// <summary>
        /// Known info about the talked-to sim, split by type; UpdateSimfo compares new data against
        /// these lists to decide what counts as newly learned.
        /// </summary>
        private List<KnownInfo> mTraitKnownInfo = new List<KnownInfo>();
        private List<KnownInfo> mUnknownTraitKnownInfo = new List<KnownInfo>();
        private List<KnownInfo> mMiscKnownInfo = new List<KnownInfo>();
        /// <summary>
        /// Incomplete stages that are selectable or active, in stage order; index i corresponds to
        /// a dragger width of i * 65, and index 0 is treated as the default stage.
        /// </summary>
        private List<IStage> mSelectableStages = new List<IStage>();

        /// <summary>
        /// Times how long the greyed-out tone tooltip has been visible.
        /// </summary>
        private StopWatch mTooltipTimer = StopWatch.Create(StopWatch.TickStyles.Seconds);

        /// <summary>
        /// Image tables shared by every entry and loaded once in LoadInteractionBGImages; rows are
        /// InteractionStyle values and columns are button states.
        /// </summary>
        private static UIImage[] sCareerPerformanceImages = null;
        private static UIImage[,] sInteractionStyleImages = null;
        private static UIImage[,] sPetInteractionStyleImages = null;
        private static UIHitMask[,] sInteractionStyleHitmasks = null;
        private static UIImage[,] sTonesComboBoxImages = null;

        /// <summary>
        /// Talked-to sim at the last caption refresh, so UpdatePosture can refresh when the
        /// conversation partner changes.
        /// </summary>
        private Sims3.UI.CAS.ISimDescription mLastTalkingToSim;
        /// <summary>
        /// Selected sim recorded when socializing tracking starts; the relationship text effect
        /// only plays while the selected sim is still this one.
        /// </summary>
        private Sims3.UI.CAS.ISimDescription mCurrentSimDesc = null;

        #region Dragger Handling
        // Positions
        private float mDragBase;
        /// <summary>
        /// Extra button width beyond the style width; after snapping it is a multiple of 65
        /// matching a selectable stage.
        /// </summary>
        private float mDraggerWidth;
        /// <summary>
        /// Dragger width at the previous UpdatePosition, used to report how much this entry grew or
        /// shrank.
        /// </summary>
        private float mOldDraggerWidth;
        private float mDesiredX;
        /// <summary>
        /// float.MaxValue is a marker for no previous frame, and it switches off the acceleration
        /// limit on the first move after SetInteraction or SetPosture.
        /// </summary>
        private float mLastVelocity;

        // Updating flags
        private float mLastPerformanceChange = 0f;
        /// <summary>
        /// Set when progress bar visibility changes; tells UpdateInteraction and
        /// UpdateInteractionStyle to rebuild images and layout.
        /// </summary>
        private bool mbUpdateImages = false;
        #endregion

        // Discovery Box 
        private OneShotFunctionTask mAlertTask = null;

        // Misc
        private bool mDraggable = false;

        private bool mPinned;
        private static readonly Vector2 kGreyedOutTooltipOffset = new Vector2(75, 75);
        private Text mGreyedOutTextBox = null;

        private string mDefaultToneDescription = null;

        /// <summary>
        /// Relationship bar shading for non-negative and negative values.
        /// </summary>
        private readonly Color FILL_COLOR_POS = new Color(0xFF00F188);
        private readonly Color FILL_COLOR_NEG = new Color(0xFFE8005D);

        /// <summary>
        /// Pending timer task for the next arrow animation step.
        /// </summary>
        private OneShotFunctionTask mCurrentAnimation;
        /// <summary>
        /// Positive-change animation uses steps 0-3, negative-change steps 4-7; step % 4 selects
        /// the phase.
        /// </summary>
        private int mAnimStep = 0;
        private int mAnimRepeat = 0;
        #endregion

        #region Accessors
        internal bool Draggable
        {
            get { return mDraggable; }
        }

        /// <summary>
        /// Changing the pin state rebuilds the background because the connector window depends on
        /// it.
        /// </summary>
        internal bool Pinned
        {
            get { return mPinned; }
            set
            {
                if (mPinned != value)
                {
                    mPinned = value;
                    UpdateInteractionBG();
                }
            }
        }

        public int ButtonIndex
        {
            set { mButtonIndex = value; }
        }

        #endregion

        /// <summary>
        /// Only wraps the native handle; all child binding happens in Init.
        /// </summary>
        public InteractionQueueItem(uint winHandle) : base(winHandle)
        {
        }

        #region Window Overrides
        /// <summary>
        /// Binds the designer child windows, records their original sizes before anything resizes
        /// them, loads the shared images and wires event handlers.
        /// </summary>
        public override void Init()
        {

            mHudModel = HudController.Instance.Model;

            #region Hooking up UI
            mInteractionButton = GetChildByID((uint)ControlIDs.InteractionButton, true) as Button;
            mDragger = GetChildByID((uint)ControlIDs.Dragger, true) as Button;
            // Idle cursor for the dragger; DragMouseDown swaps in a different cursor and
            // DragMouseUp restores this one.
            mDragger.CursorID = 0x064E7FE0u;
            // Focus handlers set and clear a draw-state bit on the interaction button while the
            // dragger has focus.
            mDragger.FocusAcquired += OnDraggerFocusChange;
            mDragger.FocusLost += OnDraggerFocusLost;
            
            mTones = GetChildByID((uint)ControlIDs.Tones, true) as ComboBox;
            // Recorded once here; OnTonesBoxOpened restores this size when the drop-down closes.
            mTonesComboBoxOriginalSize = new Sims3.SimIFace.Vector2(mTones.Area.Width, mTones.Area.Height);
            mTonesTooltipText = GetChildByID((uint)ControlIDs.TonesTooltipText, true) as Text;
            mTonesTooltipOriginalWidth = mTonesTooltipText.Area.Width;
            
            mCancelImageWin = GetChildByID((uint)ControlIDs.CancelImageWin, true) as Window;
            mConnectorWin = GetChildByID((uint)ControlIDs.ConnectorWin, true) as Window;
            mIconWin = GetChildByID((uint)ControlIDs.IconWin, true) as Window;
            mCareerStatusWin = GetChildByID((uint)ControlIDs.CareerStatusWin, true) as Window;
            mTonesIconWin = GetChildByID((uint)ControlIDs.CareerThumbWin, true) as Window;
            mProgressBarBGWin = GetChildByID((uint)ControlIDs.ProgressBarBGWin, true) as Window;
            mProgressBarClipWin = GetChildByID((uint)ControlIDs.ProgressBarClipWin, true) as Window;
            mProgressBarFillWin = GetChildByID((uint)ControlIDs.ProgressBarFillWin, true) as Window;

            mRelationshipBGWin = GetChildByID((uint)ControlIDs.RelationshipBGWin, true) as Window;
            mDiscoveryBoxWin = GetChildByID((uint)ControlIDs.DiscoveryBoxWin, true) as Window;
            // Heights captured before any AutoSize call, so later resizing always returns to the
            // designer sizes.
            mDiscoveredBackWinOrigHeight = mDiscoveryBoxWin.Area.Height;
            mDiscoveredText = GetChildByID((uint)ControlIDs.DiscoveredText, true) as Text;
            mDiscoveredTextOrigHeight = mDiscoveredText.Area.Height;
            mDiscoveredItemIconWin = GetChildByID((uint)ControlIDs.DiscoveredItemIconWin, true) as Window;
            mDiscoveredItemText = GetChildByID((uint)ControlIDs.DiscoveredItemText, true) as Text;
            mDiscoveredItemTextOrigHeight = mDiscoveredItemText.Area.Height;
            mSTCBubbleWin = GetChildByID((uint)ControlIDs.STCBubbleWin, true) as Window;
            mSTCBubbleOriginalHeight = mSTCBubbleWin.Area.Height;
            mSTCText = GetChildByID((uint)ControlIDs.STCText, true) as Text;
            mSTCTextOriginalHeight = mSTCText.Area.Height;
            mRelationshipBarClipWin = GetChildByID((uint)ControlIDs.RelationshipBarClipWin, true) as Window;
            // Midpoint x is left edge plus half the width, e.g. a clip at x=10 with width 100
            // gives a midpoint at x=60.
            mRelationshipClipMidpoint = new Vector2(mRelationshipBarClipWin.Area.TopLeft.x + mRelationshipBarClipWin.Area.Width / 2, mRelationshipBarClipWin.Area.TopLeft.y);
            mRelationshipClipHalfWidth = mRelationshipBarClipWin.Area.Width / 2f;
            mRelationshipBarFillWin = GetChildByID((uint)ControlIDs.RelationshipBarFillWin, true) as Window;
            mStageIconWin = GetChildByID((uint)ControlIDs.StageIconWin, true) as Window;
            mLTRText = GetChildByID((uint)ControlIDs.LTRText, true) as Text;
            mLTREfftect = GetChildByID((uint)ControlIDs.LTRTextEffect, true) as Window;
            mPetOverlayWindow = GetChildByID((uint)ControlIDs.PetOverlayWin, true) as Window;

            LoadInteractionBGImages();

            // Lets the relationship text effect hide itself after its fade finishes.
            mLTREfftect.FadeTransitionFinished += FadeNotifyEffectFinished; 

            // Only the button and dragger are required for the handlers below; the exception stops
            // the entry from being used half-bound.
            if (mInteractionButton == null || mDragger == null)
            {
                throw new NullReferenceException("Error hooking up InteractionQueueItem!");
            }

            mInteractionButton.MouseUp += InteractionMouseUp;
            mDragger.MouseDown += DragMouseDown;
            mDragger.MouseMove += DragMouseMove;
            mDragger.MouseUp += DragMouseUp;
            // Tone handlers rebuild the list on open, validate a chosen tone, and show
            // descriptions while entries are hovered.
            if (mTones != null)
            {
                mTones.Opened += OnTonesBoxOpened;
                mTones.SelectionChange += ToneSelectionChange;
                mTones.TooltipSelectionChange += OnTonesBoxTooltipSelectionChange;
            }

            // Each entry loads its own greyed-out tooltip text and adds it as a child, so it is
            // positioned relative to this entry.
            Layout layout = UIManager.LoadLayout(ResourceKey.CreateUILayoutKey("GreyedOutPieMenuTooltip", 0));
            mGreyedOutTextBox = layout.GetWindowByExportID(0x1) as Text;
            AddChild(mGreyedOutTextBox);

            #endregion
        }

        /// <summary>
        /// Unhooks from the HUD model only in the Relationship style, the one case where
        /// UpdatePosture subscribed, and kills any pending arrow step so it cannot run after
        /// disposal.
        /// </summary>
        public override void Dispose()
        {
            mLTREfftect.FadeTransitionFinished -= FadeNotifyEffectFinished;
            if (mInteractionStyle == InteractionStyle.Relationship)
            {
                mHudModel.RelationshipsChanged -= OnSocializingChanged;
            }
            if (mCurrentAnimation != null)
            {
                Simulator.DestroyObject(mCurrentAnimation.ObjectId);
                HideAllArrows();
            }
            base.Dispose();
        }

        #region Designer Functions

        /// <summary>
        /// Fills the static tables only when they are still null, so the first entry pays the load
        /// cost and later entries reuse the images.
        /// </summary>
        private void LoadInteractionBGImages()
        {
            // These should never get changed
            if (sInteractionStyleImages == null)
            {
                // Columns: 0 normal, 1 highlighted, 2 progress normal, 3 progress highlighted. The
                // Posture and Relationship rows load only columns 0 and 1. The Draggable and
                // ToneDraggable rows load the same stretch images.
                sInteractionStyleImages = new UIImage[6, 4];

                sInteractionStyleImages[0, 0] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_norm", 0));
                sInteractionStyleImages[0, 1] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_hl", 0));
                sInteractionStyleImages[0, 2] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_progress_norm", 0));
                sInteractionStyleImages[0, 3] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_progress_hl", 0));

                sInteractionStyleImages[1, 0] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_social_norm", 0));
                sInteractionStyleImages[1, 1] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_social_hl", 0));

                sInteractionStyleImages[2, 0] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_tone", 0));
                sInteractionStyleImages[2, 1] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_tone_hl", 0));
                sInteractionStyleImages[2, 2] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_tone_progress_norm", 0));
                sInteractionStyleImages[2, 3] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_tone_progress_hl", 0));

                sInteractionStyleImages[3, 0] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_stretch_norm", 0));
                sInteractionStyleImages[3, 1] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_stretch_hl", 0));
                sInteractionStyleImages[3, 2] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_stretch_progress_norm", 0));
                sInteractionStyleImages[3, 3] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_stretch_progress_hl", 0));

                sInteractionStyleImages[4, 0] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_relationship_bk", 0));
                sInteractionStyleImages[4, 1] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_relationship_bk_hl", 0));

                sInteractionStyleImages[5, 0] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_stretch_norm", 0));
                sInteractionStyleImages[5, 1] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_stretch_hl", 0));
                sInteractionStyleImages[5, 2] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_stretch_progress_norm", 0));
                sInteractionStyleImages[5, 3] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_stretch_progress_hl", 0));
            }

            // Same layout as the table above, with pet variants chosen by UpdateButtonDrawable
            // when the selected sim is a pet; the Relationship row shares the non-pet images.
            if (sPetInteractionStyleImages == null)
            {
                sPetInteractionStyleImages = new UIImage[6, 4];

                sPetInteractionStyleImages[0, 0] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_norm_pets", 0));
                sPetInteractionStyleImages[0, 1] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_hl_pets", 0));
                sPetInteractionStyleImages[0, 2] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_progress_norm_pets", 0));
                sPetInteractionStyleImages[0, 3] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_progress_hl_pets", 0));

                sPetInteractionStyleImages[1, 0] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_social_norm_pets", 0));
                sPetInteractionStyleImages[1, 1] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_social_hl_pets", 0));

                sPetInteractionStyleImages[2, 0] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_tone_pets", 0));
                sPetInteractionStyleImages[2, 1] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_tone_hl_pets", 0));
                sPetInteractionStyleImages[2, 2] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_tone_progress_norm_pets", 0));
                sPetInteractionStyleImages[2, 3] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_tone_progress_hl_pets", 0));

                sPetInteractionStyleImages[3, 0] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_stretch_norm_pets", 0));
                sPetInteractionStyleImages[3, 1] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_stretch_hl_pets", 0));
                sPetInteractionStyleImages[3, 2] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_stretch_progress_norm_pets", 0));
                sPetInteractionStyleImages[3, 3] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_stretch_progress_hl_pets", 0));

                sPetInteractionStyleImages[4, 0] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_relationship_bk", 0));
                sPetInteractionStyleImages[4, 1] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_relationship_bk_hl", 0));

                sPetInteractionStyleImages[5, 0] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_stretch_norm_pets", 0));
                sPetInteractionStyleImages[5, 1] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_stretch_hl_pets", 0));
                sPetInteractionStyleImages[5, 2] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_stretch_progress_norm_pets", 0));
                sPetInteractionStyleImages[5, 3] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_stretch_progress_hl_pets", 0));
            }

            // Column 0 is the hit mask without a progress bar and column 1 with it; rows follow
            // InteractionStyle.
            if (sInteractionStyleHitmasks == null)
            {
                sInteractionStyleHitmasks = new UIHitMask[6, 2];

                sInteractionStyleHitmasks[0, 0] = UIManager.LoadUIHitMask(ResourceKey.CreatePNGKey("int_norm_hit", 0));
                sInteractionStyleHitmasks[0, 1] = UIManager.LoadUIHitMask(ResourceKey.CreatePNGKey("int_progress_hit", 0));

                sInteractionStyleHitmasks[1, 0] = UIManager.LoadUIHitMask(ResourceKey.CreatePNGKey("int_social_", 0));

                sInteractionStyleHitmasks[2, 0] = UIManager.LoadUIHitMask(ResourceKey.CreatePNGKey("int_tone_hit", 0));
                sInteractionStyleHitmasks[2, 1] = UIManager.LoadUIHitMask(ResourceKey.CreatePNGKey("int_tone_progress_hit", 0));

                sInteractionStyleHitmasks[3, 0] = UIManager.LoadUIHitMask(ResourceKey.CreatePNGKey("int_stretch_hit", 0));
                sInteractionStyleHitmasks[3, 1] = UIManager.LoadUIHitMask(ResourceKey.CreatePNGKey("int_stretch_progress_hit", 0));

                sInteractionStyleHitmasks[4, 0] = UIManager.LoadUIHitMask(ResourceKey.CreatePNGKey("int_relationship_hit", 0));

                sInteractionStyleHitmasks[5, 0] = UIManager.LoadUIHitMask(ResourceKey.CreatePNGKey("int_stretch_hit", 0));
                sInteractionStyleHitmasks[5, 1] = UIManager.LoadUIHitMask(ResourceKey.CreatePNGKey("int_stretch_progress_hit", 0));
            }

            // Row 0 is for non-pets and row 1 for pets; columns are combo normal, highlight,
            // disabled, active, drop-down background and tooltip background.
            if (sTonesComboBoxImages == null) 
            {
                sTonesComboBoxImages = new UIImage[2,6];

                sTonesComboBoxImages[0, 0] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_combo_norm", 0));
                sTonesComboBoxImages[0, 1] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_combo_hl", 0));
                sTonesComboBoxImages[0, 2] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_combo_di", 0));
                sTonesComboBoxImages[0, 3] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_combo_ac", 0));
                sTonesComboBoxImages[0, 4] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("combo_drop_bk", 0));
                sTonesComboBoxImages[0, 5] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("tooltip_special_xsm", 0));

                sTonesComboBoxImages[1, 0] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_combo_norm_pets", 0));
                sTonesComboBoxImages[1, 1] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_combo_hl_pets", 0));
                sTonesComboBoxImages[1, 2] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_combo_di_pets", 0));
                sTonesComboBoxImages[1, 3] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("int_combo_ac_pets", 0));
                sTonesComboBoxImages[1, 4] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("combo_drop_bk_pets", 0));
                sTonesComboBoxImages[1, 5] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("tooltip_special_xsm_pets", 0));
            }

            // Index 0 is the performance gain arrow and index 1 the loss arrow, used by
            // UpdateJobPerformance.
            if (sCareerPerformanceImages == null) 
            {
                sCareerPerformanceImages = new UIImage[2];
                sCareerPerformanceImages[0] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("iq_arrow_gain", 0));
                sCareerPerformanceImages[1] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("iq_arrow_loss", 0));
            }
        }

        /// <summary>
        /// Hides a fading window once its fade completes, and marks the event handled only when it
        /// actually hid something.
        /// </summary>
        void FadeNotifyEffectFinished(object sender, UIHandledEventArgs eventArgs)
        {
            WindowBase effect = sender as WindowBase;
            if ( (effect != null) && (effect.Visible == true) )
            {
                effect.Visible = false;
                eventArgs.Handled = true;
            }
        }

        /// <summary>
        /// Both left and right clicks cancel. A nonzero InteractionId cancels that interaction if
        /// the player may; zero means this entry shows the posture, so socializing or the posture
        /// is cancelled.
        /// </summary>
        private void InteractionMouseUp(object sender, UIMouseEventArgs eventArgs)
        {
            if (eventArgs.MouseKey == MouseKeys.kMouseRight || eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                if (InteractionId != 0)
                {
                    if (Responder.Instance.HudModel.IsInteractionCancellableByPlayer(InteractionId) )
                    {
                        // Play Element Deletion Sound when cancel Image is not visible
                        if (mCancelImageWin.Visible == false)
                        {
                            Audio.StartSound("ui_queue_delete");
                        }

                        List<IInteractionInstance> interactionList = Responder.Instance.HudModel.GetInteractionList();

                        // An autonomous interaction is reported to the HUD model before the cancel
                        // request is made.
                        foreach (IInteractionInstance instance in interactionList)
                        {
                            if (instance.Id == InteractionId)
                            {
                                if (instance.Autonomous)
                                {
                                    Responder.Instance.HudModel.OnAutonomousInteractionCancelledFromUI();
                                }

                                break;
                            }
                        }

                        Responder.Instance.HudModel.CancelInteraction( InteractionId );
                    }
                }
                else
                {
                    if (this.mInteractionStyle == InteractionStyle.Relationship)
                    {
                        Responder.Instance.HudModel.CancelSocializing();
                    }
                    else
                    {
                        Responder.Instance.HudModel.CancelPosture();
                    }
                }
            }
        }
        #endregion

        #region Dragging
        /// <summary>
        /// Called once dragging is concluded and finalizes the position of the dragger.
        /// </summary>
        /// <param name="newWidth"></param>
        private void UpdateDraggerWidth(float newWidth)
        {
            // Snaps to the nearest stage stop within the snap distance, then clamps. With three
            // stages the stops are 0, 65 and 130; a width of 100 is 35 from 65 and 30 from 130, so
            // it snaps to 130. A width of 200 is 70 or more from every stop, keeps 200 and is
            // clamped to 130. With no stages the range is 0..0.
            mDraggerWidth = newWidth;

            // Find the nearest stops in the width of this interaction control.
            float minWidth = float.MaxValue, maxWidth = 0;
            float closestWidth = float.MaxValue;
            int stageCounter = 0;
            foreach (IStage stage in this.mSelectableStages)
            {
                float currStageWidth = (stageCounter++) * mInteractionStyleWidths[0];
                float distance = Math.Abs(newWidth - currStageWidth);
                
                if (distance < kQueueDraggerSnapDistance && distance < closestWidth)
                {
                    mDraggerWidth = currStageWidth;
                    closestWidth = distance;
                }

                if (currStageWidth < minWidth)
                {
                    minWidth = currStageWidth;
                }
                
                if (currStageWidth > maxWidth)
                {
                    maxWidth = currStageWidth;
                }
            }

            // Check floor and ceiling of this width
            if (minWidth < 0 || minWidth == float.MaxValue)
            {
                minWidth = 0;
            }

            if (mDraggerWidth <= minWidth) // lowest
            {
                mDraggerWidth = minWidth;
            }
            else if (mDraggerWidth >= maxWidth) // highest
            {
                mDraggerWidth = maxWidth;
            }
        }

        // Dragger event handling
        private void DragMouseDown(object sender, UIMouseEventArgs eventArgs)
        {
            mDragState = DragState.kDragging;
            mDragger.CursorID = 0x064E7FE1u;

            Vector2 mousePosition = mInteractionButton.ScreenToWindow(mDragger.WindowToScreen(eventArgs.MousePosition));
            mDragBase = mousePosition.x - mDraggerWidth;

            // Capture
            UIManager.SetCaptureTarget(InputContext.kICMouse, mDragger);

            // Enable queue dragging
            InteractionQueue.Instance.Dragging = true;
        }

        /// <summary>
        /// Moves outside a drag are ignored; during one, the raw width is snapped on every move.
        /// </summary>
        private void DragMouseMove(object sender, UIMouseEventArgs eventArgs)
        {
            if (this.mDragState == DragState.kDragging)
            {
                Vector2 mousePosition = mInteractionButton.ScreenToWindow(mDragger.WindowToScreen(eventArgs.MousePosition));
                UpdateDraggerWidth(mousePosition.x - mDragBase);
            }
        }

        /// <summary>
        /// Ends the drag and leaves the state kPositionSelected, which the next UpdateStagesFull
        /// uses to commit the chosen stage and return to kNotDragging.
        /// </summary>
        private void DragMouseUp(object sender, UIMouseEventArgs eventArgs)
        {
            if (this.mDragState == DragState.kDragging)
            {
                mDragState = DragState.kPositionSelected;
                mDragger.CursorID = 0x064E7FE0u;

                Vector2 mousePosition = mInteractionButton.ScreenToWindow(mDragger.WindowToScreen(eventArgs.MousePosition));
                UpdateDraggerWidth(mousePosition.x - mDragBase);

                UIManager.ReleaseCapture(InputContext.kICMouse, mDragger);

                // Disable queue dragging
                InteractionQueue.Instance.Dragging = false;

                // Flag HudInteractionQueue
                InteractionQueue.Instance.OnQueueDirtied();
            }
        }

        /// <summary>
        /// Bit value 2 of DrawState stays set only while the dragger has focus; OnDraggerFocusLost
        /// clears the same bit.
        /// </summary>
        private void OnDraggerFocusChange(object sender, UIFocusChangeEventArgs eventArgs)
        {
            mInteractionButton.DrawState |= 2u;
        }

        private void OnDraggerFocusLost(object sender, UIFocusChangeEventArgs eventArgs)
        {
            mInteractionButton.DrawState &= ~2u;
        }
        #endregion

        #region Tones Callbacks
        /// <summary>
        /// Maps combo index 0 to the default (null) tone and index n to
        /// AvailableTonesForDisplay[n-1]. A tone whose test fails is not applied: its message
        /// appears in the greyed-out box and the combo goes back to the current tone's entry.
        /// </summary>
        void ToneSelectionChange(object sender, UISelectionChangeEventArgs eventArgs)
        {
            // Look up the interaction, update accordingly.
            IList<IInteractionInstance> interactionList = Responder.Instance.HudModel.GetInteractionList();

            foreach (IInteractionInstance instance in interactionList)
            {
                if (instance.Id == InteractionId)
                {
                    ITone oldTone = instance.CurrentITone;
                    uint index = eventArgs.NewIndex;
                    // Index zero is the default tone. We can assume that our default tone is always valid and so has no test function.
                    if (index == 0)
                    {
                        // The default tone needs no test; moving to it also drops any
                        // progress-tone subscription through UpdateToneProgressBar.
                        instance.CurrentITone = null;

                        UpdateToneProgressBar(oldTone, instance.CurrentITone);
                        UpdateCaption(instance);
                        break;
                    }

                    // Other tones have to be tested before they are accepted.
                    uint currIndex = 0;
                    IList<InteractionToneDisplay> toneList = instance.AvailableTonesForDisplay();
                    if (toneList == null)
                    {
                        break;
                    }

                    foreach (InteractionToneDisplay toneDisplay in toneList)
                    {
                        // Selecting combo entry 3 compares against currIndex 2, the third
                        // displayed tone.
                        if (currIndex == (index - 1))
                        {
                            if (toneDisplay.TestResult == true)
                            {
                                instance.CurrentITone = toneDisplay.InteractionTone;
                                
                                UpdateToneProgressBar(oldTone, instance.CurrentITone);
                                UpdateCaption(instance);
                                break;
                            }
                            else // Disabled.  Set it to unselect per usability
                            {
                                // Places the refusal message 75 units right of and below the
                                // entry; UpdateTones and UpdateTonesFull hide it after
                                // kNumSecondsToShowTooltip.
                                mGreyedOutTextBox.Caption = toneDisplay.ToolTipMessage(instance);
                                mGreyedOutTextBox.Position = this.Position + kGreyedOutTooltipOffset;
                                mGreyedOutTextBox.AutoSize(false);
                                mGreyedOutTextBox.Visible = true;
                                this.mTooltipTimer.Restart();

                                // CurrentITone is still the old tone here, so the search below
                                // finds its display position, starting from 1 because entry 0 is
                                // the default.
                                if (oldTone == null) // Default is the only other tone
                                {
                                    mTones.CurrentSelection = 0;
                                }
                                else
                                {
                                    uint i = 1;
                                    foreach (InteractionToneDisplay affinity in toneList)
                                    {
                                        if (affinity.InteractionTone == instance.CurrentITone)
                                        {
                                            mTones.CurrentSelection = i;
                                            break;
                                        }
                                        i++;
                                    }
                                }
                            }
                        }
                        currIndex++;
                    }
                    break;
                }
            }
            eventArgs.Handled = true;
        }

        /// <summary>
        /// While entries are hovered, shows the hovered tone's description, or the default
        /// description for entry 0, whose tag is null.
        /// </summary>
        private void OnTonesBoxTooltipSelectionChange(object sender, UISelectionChangeEventArgs eventArgs)
        {
            ITone tone = this.mTones.EntryTags[(int)eventArgs.NewIndex] as ITone;
            if (tone != null)
            {
                mTonesTooltipText.Caption = tone.Description();
            }
            else
            {
                mTonesTooltipText.Caption = this.mDefaultToneDescription;
            }
 
            mTonesTooltipText.AutoSize(false);
            Rect currArea = mTonesTooltipText.Area;
            // Caps the text at its designer width so long descriptions do not stretch past the
            // tooltip background.
            if (currArea.Width > mTonesTooltipOriginalWidth)
            {
                mTonesTooltipText.Area = new Rect(mTonesTooltipText.Position, new Vector2(mTonesTooltipText.Area.TopLeft.x + mTonesTooltipOriginalWidth, mTonesTooltipText.Area.BottomRight.y));
            }
            mTonesTooltipText.AutoSize(true);
        }

        /// <summary>
        /// On opening, rebuilds the entries from the live interaction and widens the combo if its
        /// content needs more room; on closing, restores the designer size and hides the
        /// description text.
        /// </summary>
        private void OnTonesBoxOpened(object sender, UIComboBoxOpenedEventArgs eventArgs)
        {
            if (eventArgs.ComboBoxOpened == true)
            {           
                IList<IInteractionInstance> interactionList = Responder.Instance.HudModel.GetInteractionList();

                foreach (IInteractionInstance instance in interactionList)
                {
                    if (instance.Id == InteractionId)
                    {
                        UpdateTonesFull(instance);
                        break;
                    }
                }
                
                float comboWidth = mTones.CalcWidth();
                if (comboWidth > mTones.Area.Width)
                {
                    mTones.Area = new Rect(mTones.Position, new Vector2(mTones.Position.x + comboWidth , mTones.Position.y + mTones.Area.Height));
                }
                mTonesTooltipText.Visible = true;
            }
            else
            {
                mTones.Area = new Rect(mTones.Position, mTones.Position + mTonesComboBoxOriginalSize);
                mTonesTooltipText.Visible = false;
            }
        }

        #endregion

        #region Socializing Callbacks
        /// <summary>
        /// RelationshipsChanged handler; passes false so the known info lists keep their contents
        /// and UpdateSimfo can spot newly learned items.
        /// </summary>
        private void OnSocializingChanged()
        {
            OnSocializingChanged(false);
        }

        /// <summary>
        /// With init true, the known info lists are reseeded before the update, so what is already
        /// known raises no discovery alert. mCurrentSimDesc is assigned only after
        /// UpdateSocializing has run. Nothing happens without a talked-to sim or a relationship
        /// with them.
        /// </summary>
        private void OnSocializingChanged(bool init)
        {
            ISimDescription simDesc = mHudModel.TalkedToSimDesc;

            if (simDesc != null)
            {
                IRelationship relationship = mHudModel.GetRelationshipWith(simDesc);
                if (relationship != null)
                {
                    if (init)
                    {
                        InitKnownInfo(simDesc);
                    }
                    UpdateSocializing(simDesc, relationship);
                    if (init)
                    {
                        mCurrentSimDesc = mHudModel.GetSimDescription();
                    }
                }
            }
        }

        /// <summary>
        /// Splits the talked-to sim's current known info into traits, unknown traits and everything
        /// else, the same split UpdateSimfo keeps.
        /// </summary>
        private void InitKnownInfo(ISimDescription simDesc)
        {
            mTraitKnownInfo.Clear();
            mUnknownTraitKnownInfo.Clear();
            mMiscKnownInfo.Clear();
            List<KnownInfo> initKnownInfo = mHudModel.GetKnownInfo(simDesc);
            foreach (KnownInfo info in initKnownInfo)
            {
                switch (info.mType)
                {
                    case KnownInfoType.Trait:
                        mTraitKnownInfo.Add(info);
                        break;
                    case KnownInfoType.TraitUnknown:
                        mUnknownTraitKnownInfo.Add(info);
                        break;
                    default:
                        mMiscKnownInfo.Add(info);
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Disabling shows the cancel image and turns off the button, dragger and tone box, e.g.
        /// for an interaction already cancelled but not yet finished.
        /// </summary>
        public void SetElementsEnable(bool enable)
        {
            if (mInteractionButton != null)
            {
                mInteractionButton.Enabled = enable;
            }
            if (mCancelImageWin != null)
            {
                mCancelImageWin.Visible = !enable;
            }
            if (mDragger != null)
            {
                mDragger.Enabled = enable;
            }
            if (mTones != null)
            {
                mTones.Enabled = enable;
            }
        }

        // Layout the elements of the interaction control in a smooth fashion as needed.
        private void Layout( float xOffset )
        {
            this.mInteractionButton.Area = new Rect(0.0f, 0.0f, mInteractionStyleWidths[(int)mInteractionStyle] + this.mDraggerWidth,
                mProgressBarBGWin.Visible ? kQueueButtonProgressHeight : kQueueButtonNormalHeight);

            float areaWidth = mInteractionStyleWidths[(int)mInteractionStyle] + kQueueButtonOffsetWidth + this.mDraggerWidth;
            this.Area = new Rect(xOffset, kQueueButtonVerticalOffset, xOffset + areaWidth,
                kQueueButtonVerticalOffset + (mProgressBarBGWin.Visible ? kQueueButtonProgressHeight : kQueueButtonNormalHeight));

            if (mInteractionStyle == InteractionStyle.Draggable)
            {
                if (mProgressBarBGWin.Visible == true)
                {
                    this.mProgressBarFillWin.Area = new Rect(this.mProgressBarFillWin.Position, new Vector2(mProgressBarFillWin.Position.x + kProgressBarStretchableBaseWidth + this.mDraggerWidth, this.mProgressBarFillWin.Area.BottomRight.y));
                }
            }
            else if (mInteractionStyle == InteractionStyle.ToneDraggable)
            {
                if (mProgressBarBGWin.Visible == true)
                {
                    this.mProgressBarFillWin.Area = new Rect(this.mProgressBarFillWin.Position, new Vector2(mProgressBarFillWin.Position.x + kProgressBarStretchableTonesBaseWidth + this.mDraggerWidth, this.mProgressBarFillWin.Area.BottomRight.y));
                }
            }
        }

        /// <summary>
        /// Animate interaction controls in a smooth fashion.
        /// </summary>
        /// <param name="dt">The number of seconds passed for this frame (time is real).</param>
        /// <param name="desiredX">The new X-value</param>
        /// <param name="shift"></param>
        /// <returns></returns>
        public float UpdatePosition(float dt, float desiredX, float shift)
        {
            // Returns how much this entry pushes later entries: the change in dragger width since
            // the last call plus any jump taken this frame. Rightward targets are reached at once;
            // leftward ones are approached at up to kQueueMovementSpeed.
            if (this.mInteractionButton == null)
            {
                return 0.0f;
            }

            float delta = mDraggerWidth - mOldDraggerWidth;
            mOldDraggerWidth = mDraggerWidth;

            float currentX = Area.TopLeft.x;
            // A target to the right is taken in one step and counted in the returned delta, so the
            // entry only animates when moving left.
            if ((desiredX > currentX))
            {
                delta += desiredX - currentX;
                currentX = desiredX;
            }
            else if (currentX < (mDesiredX + 0.01f))
            {
                delta += shift;
                currentX += shift;
            }
            mDesiredX = desiredX;

            float frameDelta = 0;
            // During a drag the entry holds still; otherwise the step is the smaller of speed*dt
            // and the remaining distance, signed toward the target. At dt 0.05 and 30 units left
            // to go the step is -10.
            if (mDragState != DragState.kDragging)
            {
                float totalDelta = mDesiredX - currentX;
                float totalDistance = Math.Abs(totalDelta);
                frameDelta = dt * kQueueMovementSpeed;
                if (frameDelta > totalDistance)
                {
                    frameDelta = totalDistance;
                }
                if (totalDelta < 0)
                {
                    frameDelta = -frameDelta;
                }
            }

            if (frameDelta == 0)
            {
                mLastVelocity = 0.0f;
            }
            else
            {
                // Limits how much faster a leftward move can get per frame: with last step -10 and
                // dt 0.05 the minimum is -10.5, so a requested -20 becomes -10.5. The MaxValue
                // marker skips this limit on the first moving frame.
                if (mLastVelocity != float.MaxValue)
                {
                    float maxAcceleration = dt * kQueueAcceleration;
                    float minVel = mLastVelocity - maxAcceleration;
                    if (frameDelta < minVel)
                    {
                        frameDelta = minVel;
                    }
                }
                mLastVelocity = frameDelta;
            }

            mLastDelta = frameDelta;
            this.Layout(currentX + frameDelta);
            return delta;
		}

        /// <summary>
        /// Resets the InteractionQueueItem to the given interaction data.
        /// </summary>
        /// <param name="instance">Interaction instance to extract</param>
        /// <param name="desiredBase">The desired X-value of this control.</param>
        /// <param name="bFirst">If this is the first item in the queue.</param>
        public void SetInteraction(IInteractionInstance instance, float desiredBase, bool bFirst)
        {
            // Resets drag and motion state for a newly assigned interaction. The full update may
            // set a dragger width from the active stage, and mOldDraggerWidth is synced afterward
            // so the first UpdatePosition does not report that width as growth.
            mDragState = DragState.kNotDragging;
            mDraggerWidth = 0.0f;
            mLastVelocity = float.MaxValue;
            this.mDesiredX = desiredBase;
            this.UpdateInteractionFull( instance, bFirst );

            this.Layout( desiredBase );
            mOldDraggerWidth = this.mDraggerWidth;
        }

        /// <summary>
        /// Updates interaction control to latest data for this interaction.  Use when this is not the first control (not cancellable).
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="bFirst"></param>
        public void UpdateInteraction(IInteractionInstance instance, bool bFirst)
        {
            // Cheap refresh: progress bar visibility, greyed-out tooltip timeout and career arrow,
            // with a style and layout rebuild only when mbUpdateImages was set. The caption
            // updates only when the instance asks.
            if (this.mInteractionButton == null)
            {
                return;
            }

            this.UpdateStages( instance, bFirst );

            // Progress bar visibility changed; the images and the height (65 or 77) must both
            // follow.
            if (mbUpdateImages)
            {
                UpdateInteractionStyle( instance, bFirst, this.mDraggable );
                this.Layout( Area.TopLeft.x );
            }

            if ( (mInteractionStyle == InteractionStyle.Tones) || (mInteractionStyle == InteractionStyle.ToneDraggable) )
            {
                UpdateTones( instance );
                if (instance.IsWorkingInCareerInteraction)
                {
                    UpdateJobPerformance( Responder.Instance.HudModel.CareerLastPerformanceChange );
                }
                else
                {
                    mCareerStatusWin.Visible = false;
                }
            }

            if (instance.UpdateCaption == true)
            {
                UpdateCaption(instance);
            }
        }

        /// <summary>
        /// Updates interaction control to latest data for this interaction.  Use when this is the first control (cancellable).
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="bFirst"></param>
        public void UpdateInteractionFull(IInteractionInstance instance, bool bFirst)
        {
            // Runs the stages first because they decide mDraggable and progress visibility, which
            // the style choice and the button images depend on. It then refreshes the icon, tones,
            // career arrow, caption and enabled state.
            if (this.mInteractionButton == null)
            {
                return;
            }

            // Display stage info if there is any
            this.UpdateStagesFull( instance, bFirst );

            UpdateInteractionStyle(instance, bFirst, this.mDraggable);

            // Update icon
            ThumbnailKey key = instance.GetIconKey();
            if ((InteractionId != instance.Id) || (key != InteractionThumbnailKey))
            {
                InteractionId = instance.Id;
                InteractionThumbnailKey = key;

                UIImage images;
                // Keys of this one resource type are loaded as plain UI images, and every other
                // key goes through the thumbnail system.
                if (key.mDescKey.TypeId != 0x2F7D0004u)
                {
                    images = UIManager.GetThumbnailImage(key);
                }
                else
                {
                    images = UIManager.LoadUIImage(key.mDescKey);
                }

                UpdateIcon(images);
            }

            if ((mInteractionStyle == InteractionStyle.Tones) || (mInteractionStyle == InteractionStyle.ToneDraggable) )
            {
                UpdateTonesFull(instance);
                if (instance.IsWorkingInCareerInteraction)
                {
                    UpdateJobPerformance(Responder.Instance.HudModel.CareerLastPerformanceChange);
                }
                else
                {
                    mCareerStatusWin.Visible = false;
                }
            }
            
            UpdateCaption(instance);

            // Disable the first interaction if cancelled till finished.
            SetElementsEnable(!instance.Cancelled);
        }

        /// <summary>
        /// Tones plus a draggable stage give ToneDraggable, a draggable stage alone gives
        /// Draggable, tones alone give Tones, neither gives Normal. The background is rebuilt only
        /// on a style change or pending image update. Otherwise just the button images are
        /// refreshed, since they also depend on progress visibility and on whether the selected sim
        /// is a pet.
        /// </summary>
        private void UpdateInteractionStyle(IInteractionInstance instance, bool bFirst, bool bDraggable)
        {
            InteractionStyle newStyle = InteractionStyle.Count;

            if ((bDraggable == true) && (instance.AvailableTonesForDisplay() != null))
            {
                newStyle = InteractionStyle.ToneDraggable;
            }
            else if (bDraggable == true)
            {
                newStyle = InteractionStyle.Draggable;
            }
            else if (instance.AvailableTonesForDisplay() != null)
            {
                newStyle = InteractionStyle.Tones;
            }
            else
            {
                newStyle = InteractionStyle.Normal;
            }

            if ((mInteractionStyle != newStyle) || mbUpdateImages)
            {
                mInteractionStyle = newStyle;
                UpdateInteractionBG();
            }
            else
            {
                this.UpdateButtonDrawable();
            }
        }

        /// <summary>
        /// Sets the same icon on both icon windows; UpdateInteractionBG shows only the one that
        /// fits the style.
        /// </summary>
        private void UpdateIcon(UIImage icon)
        {
            (mIconWin.Drawable as ImageDrawable).Image = icon;
            mIconWin.Invalidate();

            (mTonesIconWin.Drawable as ImageDrawable).Image = icon;
            mTonesIconWin.Invalidate();
        }

        /// <summary>
        /// Any exception from the name lookup gives an empty caption, which ShouldShowTooltip
        /// treats as no tooltip.
        /// </summary>
        private void UpdateCaption(IInteractionInstance interaction)
        {
            string caption;
            try
            {
                caption = interaction.GetInteractionNameForUI();
            }
            catch
            {
                // We had some death here with certain interaction
                // We just want to leave with a blank tooltip
                caption = "";
            }
            UpdateCaption(caption);
        }

        /// <summary>
        /// Also pushes the new text into a tooltip that is already showing.
        /// </summary>
        private void UpdateCaption(string caption)
        {
            mTooltipText = caption;
            UpdateTooltip(); // if tooltip visible, updates tooltip it shows
        }

        /// <summary>
        /// Moves the ProgressChanged subscription from the old tone to the new one and seeds the
        /// progress at once. The flag check means a repeated call with the same progress tone, as
        /// UpdateTonesFull makes on each refresh, does not subscribe twice.
        /// </summary>
        private void UpdateToneProgressBar(ITone oldTone, ITone newTone)
        {
            if ((oldTone != null) && (oldTone.IsProgressTone == true))
            {
                oldTone.ProgressChanged -= OnToneProgressChanged;
                mbIsCurrentToneProgress = false;
            }
            
            if ((mbIsCurrentToneProgress == false) && (newTone != null) && (newTone.IsProgressTone == true))
            {
                newTone.ProgressChanged += OnToneProgressChanged;
                OnToneProgressChanged(newTone);
                mbIsCurrentToneProgress = true; 
            }
        }

        /// <summary>
        /// Keeps the scaled progress and refreshes a visible progress tooltip.
        /// </summary>
        private void OnToneProgressChanged(ITone newTone)
        {
            mCurrentToneProgress = newTone.Progress / 100.0f;
            UpdateTooltip();
        }

        /// <summary>
        /// Loads a posture into this interaction control.
        /// </summary>
        /// <param name="postureName"></param>
        /// <param name="desiredBase">The desired X-value of this control.</param>
        /// <param name="simChanged"></param>
        public void SetPosture(string postureName, float desiredBase, bool simChanged)
        {
            // Same reset as SetInteraction, but for the posture entry; enabled state follows
            // whether the posture was cancelled.
            mDragState = DragState.kNotDragging;
            mDraggerWidth = 0.0f;
            mLastVelocity = float.MaxValue;
            this.mDesiredX = desiredBase;
            this.UpdatePosture(postureName, simChanged);

            this.Layout( desiredBase );
            mOldDraggerWidth = this.mDraggerWidth;

            // Disable the first interaction if cancelled till finished.
            this.SetElementsEnable(!Responder.Instance.HudModel.HasPostureBeenCanceled);
        }

        /// <summary>
        /// Updates posture
        /// </summary>
        /// <param name="postureName"></param>
        /// <param name="simChanged"></param>
        public void UpdatePosture(string postureName, bool simChanged)
        {
            // Switches between Posture and Relationship styles and subscribes to
            // RelationshipsChanged only while in Relationship. The caption and icon are reloaded
            // only when the posture name, the sim, the style or the talked-to sim changed.
            if (this.mInteractionButton == null)
            {
                return;
            }

            // Special style for socializing (part of the interaction window)
            bool simUpdated = false;
            InteractionStyle newStyle = InteractionStyle.Posture;

            // Relationship style needs a socializing posture, active socializing and a talked-to
            // sim who is not a baby.
            if ( mHudModel.IsPostureSocializing && mHudModel.IsSocializing  
                 && (mHudModel.TalkedToSimDesc != null) && !mHudModel.TalkedToSimDesc.Baby  )
            {
                newStyle = InteractionStyle.Relationship;
            }

            if (newStyle != this.mInteractionStyle)
            {
                // Leaving or entering Relationship flips the subscription and forces the
                // caption/icon refresh below through simUpdated.
                if (mInteractionStyle == InteractionStyle.Relationship)
                {
                    simUpdated = true;
                    mHudModel.RelationshipsChanged -= OnSocializingChanged;
                }

                this.mInteractionStyle = newStyle;

                if (mInteractionStyle == InteractionStyle.Relationship)
                {
                    simUpdated = true;
                    mHudModel.RelationshipsChanged += OnSocializingChanged;
                }
                UpdateInteractionBG();
            }
            else
            {
                this.UpdateButtonDrawable();
            }

            // InteractionId 0 tells InteractionMouseUp that clicks cancel the posture, and
            // clearing the key forces an icon reload if an interaction is later assigned.
            this.InteractionId = 0;
            InteractionThumbnailKey = ThumbnailKey.kInvalidThumbnailKey;

            // Only refresh when something changed, to prevent constant updating of the UI
            if (simChanged || (postureName != mTooltipText) || simUpdated || (mHudModel.TalkedToSimDesc != mLastTalkingToSim))
            {
                UpdateCaption(postureName);

                if (mInteractionStyle == InteractionStyle.Relationship)
                {
                    mLastTalkingToSim = mHudModel.TalkedToSimDesc;
                    if (mLastTalkingToSim != null)
                    {
                        // Shows the talked-to sim's large thumbnail, then reseeds known info so
                        // existing facts raise no alerts.
                        ThumbnailKey key = mHudModel.TalkedToSimThumbnail;
                        key.mSize = ThumbnailSize.Large;
                        UpdateIcon(UIManager.GetThumbnailImage(key));

                        // Start tracking sim relationships
                        OnSocializingChanged(true);
                    }

                    RelationshipsPanel.SocializeStarted();
                }
                else
                {
                    mLastTalkingToSim = null;
                    UpdateIcon(Responder.Instance.HudModel.PostureIcon);
                }
            }

            // Disable the first interaction if cancelled till finished.
            SetElementsEnable(!Responder.Instance.HudModel.HasPostureBeenCanceled);
        }

        /// <summary>
        /// Hides every optional child and then shows the ones for the current style, setting the
        /// fill width to the style's base; Layout later adds the dragger width for the stretchable
        /// styles. Clears mbUpdateImages because the images are rebuilt here.
        /// </summary>
        private void UpdateInteractionBG()
        {
            mbUpdateImages = false;

            mTones.Visible = false;
            mRelationshipBGWin.Visible = false;
            mDragger.Visible = false;
            mIconWin.Visible = false;
            mTonesIconWin.Visible = false;
            mCareerStatusWin.Visible = false;
            mConnectorWin.Visible = false;

            UpdateButtonDrawable();

            switch (mInteractionStyle)
            {
                case InteractionStyle.Normal:
                    mIconWin.Visible = true;
                    mProgressBarFillWin.Area = new Rect(this.mProgressBarFillWin.Position, new Vector2(mProgressBarFillWin.Position.x + kProgressBarNormalWidth, this.mProgressBarFillWin.Area.BottomRight.y));
                    break;

                case InteractionStyle.Posture:
                    mIconWin.Visible = true;

                    // Posture and Relationship entries show the connector only while pinned.
                    if (Pinned == true)
                    {
                        mConnectorWin.Visible = true;
                    }
                    break;

                case InteractionStyle.Tones:
                    mTones.Visible = true;
                    mTonesIconWin.Visible = true;
                    mProgressBarFillWin.Area = new Rect(this.mProgressBarFillWin.Position, new Vector2(mProgressBarFillWin.Position.x + kProgressBarTonesWidth, this.mProgressBarFillWin.Area.BottomRight.y));

                    break;

                case InteractionStyle.Draggable:
                    mIconWin.Visible = true;
                    mDragger.Visible = true;

                    mProgressBarFillWin.Area = new Rect(this.mProgressBarFillWin.Position, new Vector2(mProgressBarFillWin.Position.x + kProgressBarStretchableBaseWidth, this.mProgressBarFillWin.Area.BottomRight.y));

                    break;

                case InteractionStyle.Relationship:
                    mIconWin.Visible = true;
                    mRelationshipBGWin.Visible = true;

                    if (Pinned == true)
                    {
                        mConnectorWin.Visible = true;
                    }
                    break;

                case InteractionStyle.ToneDraggable:
                    mTones.Visible = true;
                    mTonesIconWin.Visible = true;
                    mDragger.Visible = true;

                    mProgressBarFillWin.Area = new Rect(this.mProgressBarFillWin.Position, new Vector2(mProgressBarFillWin.Position.x + kProgressBarStretchableTonesBaseWidth, this.mProgressBarFillWin.Area.BottomRight.y));
                    break;
            }
        }

        /// <summary>
        /// Chooses pet or non-pet images by whether the selected sim is a pet. It then picks
        /// progress or normal columns by progress bar visibility and sets the matching hit mask.
        /// The highlight image also serves as the active state.
        /// </summary>
        private void UpdateButtonDrawable()
        {
            UIImage[,] currentImageSet = sInteractionStyleImages;
            int TonesComboArraryPosition = 0; // default for non-pets

            // Special Images for Pet Objects
            ISimDescription simDescription = mHudModel.GetSimDescription();

            if ((simDescription != null) && (simDescription.IsPet == true)) 
            {
                currentImageSet = sPetInteractionStyleImages;
                TonesComboArraryPosition = 1;
            }

            StdDrawable drawable = mInteractionButton.Drawable as StdDrawable;
            if (mProgressBarBGWin.Visible == true)
            {
                drawable[DrawableBase.ControlStates.kNormal] = currentImageSet[(int)mInteractionStyle, 2];
                drawable[DrawableBase.ControlStates.kHighlighted] = currentImageSet[(int)mInteractionStyle, 3];
                drawable[DrawableBase.ControlStates.kActive] = currentImageSet[(int)mInteractionStyle, 3];

                drawable.HitMask = sInteractionStyleHitmasks[(int)mInteractionStyle, 1];
            }
            else
            {
                drawable[DrawableBase.ControlStates.kNormal] = currentImageSet[(int)mInteractionStyle, 0];
                drawable[DrawableBase.ControlStates.kHighlighted] = currentImageSet[(int)mInteractionStyle, 1];
                drawable[DrawableBase.ControlStates.kActive] = currentImageSet[(int)mInteractionStyle, 1];

                drawable.HitMask = sInteractionStyleHitmasks[(int)mInteractionStyle, 0];
            }

            mInteractionButton.Invalidate();

            // Element 1 of the combo's multi-drawable holds the combo face; every checked state
            // uses the active image, column 3.
            MultiDrawable multiDrawable = mTones.Drawable as MultiDrawable;
            if (multiDrawable != null)
            {
                StdDrawable comboBoxDrawable = multiDrawable[1] as StdDrawable;

                if (comboBoxDrawable != null)
                {
                    comboBoxDrawable[DrawableBase.ControlStates.kNormal] = sTonesComboBoxImages[TonesComboArraryPosition,0];
                    comboBoxDrawable[DrawableBase.ControlStates.kHighlighted] = sTonesComboBoxImages[TonesComboArraryPosition,1];
                    comboBoxDrawable[DrawableBase.ControlStates.kCheckedDisabled] = sTonesComboBoxImages[TonesComboArraryPosition,2];

                    comboBoxDrawable[DrawableBase.ControlStates.kActive] = sTonesComboBoxImages[TonesComboArraryPosition,3];
                    comboBoxDrawable[DrawableBase.ControlStates.kCheckedNormal] = sTonesComboBoxImages[TonesComboArraryPosition,3];
                    comboBoxDrawable[DrawableBase.ControlStates.kCheckedHighlighted] = sTonesComboBoxImages[TonesComboArraryPosition,3];
                    comboBoxDrawable[DrawableBase.ControlStates.kCheckedDisabled] = sTonesComboBoxImages[TonesComboArraryPosition,3];
                    comboBoxDrawable[DrawableBase.ControlStates.kCheckedActive] = sTonesComboBoxImages[TonesComboArraryPosition,3];
                }
            }

            // The drop-down background and the description text background get the pet or non-pet
            // images too.
            drawable = mTones.PullDownDrawable as StdDrawable;
            if (drawable != null)
            {
                drawable[DrawableBase.ControlStates.kNormal] = sTonesComboBoxImages[TonesComboArraryPosition,4];
            }

            drawable = mTonesTooltipText.Drawable as StdDrawable;
            if (drawable != null)
            {
                drawable[DrawableBase.ControlStates.kNormal] = sTonesComboBoxImages[TonesComboArraryPosition,5];
            }
        }

        /// <summary>
        /// Lightweight stage check: the progress bar shows only for the first entry whose active
        /// stage has visible progress. Any visibility change sets mbUpdateImages for
        /// UpdateInteraction.
        /// </summary>
        private void UpdateStages( IInteractionInstance instance, bool bFirst )
        {
            IEnumerable<IStage> stages = instance.IStages;
            if (stages == null)
            {
                if (mProgressBarBGWin.Visible == true)
                {
                    mProgressBarBGWin.Visible = false;
                    mbUpdateImages = true;
                }

                return;
            }

            if (instance.ActiveIStage != null && instance.ActiveIStage.VisibleProgress == true)
            {
                if (bFirst == true)
                {
                    if (mProgressBarBGWin.Visible == false)
                    {
                        mProgressBarBGWin.Visible = true;
                        mbUpdateImages = true;
                    }

                    // Update progress bar
                    UpdateProgressBar( instance );
                    return;
                }
            }

            // Turn progress bar off
            if (mProgressBarBGWin.Visible == true)
            {
                mProgressBarBGWin.Visible = false;
                mbUpdateImages = true;
            }
        }

        /// <summary>
        /// Builds the selectable stage list and finds the selectable stage nearest the dragger
        /// width, then acts on the drag state. With stages A (complete), B (active, not
        /// selectable), C and D (selectable) and a width of 70, the list is [B, C, D], B is index
        /// 0, and C wins at distance 5 over D at 60. The entry is draggable.
        /// </summary>
        private void UpdateStagesFull( IInteractionInstance instance, bool bFirst )
        {
            IEnumerable<IStage> stages = instance.IStages;
            if (stages == null)
            {
                if (mProgressBarBGWin.Visible == true)
                {
                    mProgressBarBGWin.Visible = false;
                    mbUpdateImages = true;
                }
                mDraggable = false;
                return;
            }

            IStage minWidthStage = null;
            float minDistance = float.MaxValue;
            List<IStage> incompleteStages = new List<IStage>();
            mSelectableStages.Clear();

            // Setup comparison table
            List<IStage> stageList = new List<IStage>(stages);
            int selectableCount = 0;
            int stageSelectableIndex = 0;
            int stageDraggerSelectableIndex = 0;
            foreach( IStage stage in stageList )
            {
                // Null and completed stages are skipped entirely, so they get no dragger stop.
                if ((stage == null) || stage.IsComplete( instance ))
                {
                    continue;
                }

                incompleteStages.Add( stage );

                // Determine the list of selectable stages
                if (!stage.Selectable && stage != instance.ActiveIStage)
                {
                    continue;
                }

                if ( stage == instance.ActiveIStage)
                {
                    stageDraggerSelectableIndex = selectableCount;
                }

                mSelectableStages.Add( stage );

                float currDistance = Math.Abs(mDraggerWidth - (selectableCount * mInteractionStyleWidths[0]));
                // Only selectable stages can be chosen by dragging; the active non-selectable
                // stage is never the snap target.
                if ((stage.Selectable == true) && (currDistance < minDistance))
                {
                    minWidthStage = stage;
                    stageSelectableIndex = selectableCount;
                    minDistance = currDistance;
                }

                selectableCount++;
            }
            mDraggable = selectableCount > 1;
            
            switch (mDragState)
            {
                case DragState.kNotDragging:
                    // If the current stage is missing, or complete before the standard entry was called,
                    // fall back to the first incomplete stage.
                    IStage currentStage = instance.ActiveIStage;
                    // An active stage that is missing, or complete before standard entry, is
                    // replaced by the first incomplete stage, or by none.
                    if (currentStage == null || ((currentStage.IsComplete(instance) == true) && (instance.StandardEntryCalled == false)))
                    {
                        if (incompleteStages.Count > 0)
                        {
                            this.SetActiveStage( instance, incompleteStages[0] );
                        }
                        else
                        {
                            this.SetActiveStage( instance, null );
                        }
                        
                        // Reset stage dragger
                        mDraggerWidth = 0.0f;
                    }

                    if (instance.ActiveIStage != null)
                    {
                        // The dragger follows the active stage's stop, e.g. selectable index 2
                        // gives a width of 130.
                        mDraggerWidth = stageDraggerSelectableIndex * this.mInteractionStyleWidths[0];
                        this.SetActiveStage( instance, instance.ActiveIStage );

                        if (bFirst == true && instance.ActiveIStage.VisibleProgress == true)
                        {
                            if (mProgressBarBGWin.Visible == false)
                            {
                                mProgressBarBGWin.Visible = true;
                                mbUpdateImages = true;
                            }
                            UpdateProgressBar( instance );
                        }
                        else
                        {
                            // Turn progress bar off
                            if (mProgressBarBGWin.Visible == true)
                            {
                                mProgressBarBGWin.Visible = false;
                                mbUpdateImages = true;
                            }                            
                        }
                    }
                    else
                    {
                        // Turn progress bar off
                        if (mProgressBarBGWin.Visible == true)
                        {
                            mProgressBarBGWin.Visible = false;
                            mbUpdateImages = true;
                        }
                    }
                    break;

                case DragState.kDragging:
                    // While dragging, the nearest stage becomes active live; the width is snapped
                    // to its stop only when the stage actually changed.
                    if (this.SetActiveStage( instance, minWidthStage ) == true)
                    {
                        mDraggerWidth = stageSelectableIndex * this.mInteractionStyleWidths[0];
                    }

                    if (instance.ActiveIStage != null && instance.ActiveIStage.VisibleProgress == true && bFirst == true)
                    {
                        if (mProgressBarBGWin.Visible == false)
                        {
                            mProgressBarBGWin.Visible = true;
                            mbUpdateImages = true;
                        }
                        UpdateProgressBar( instance );
                    }
                    else
                    {
                        // Turn progress bar off
                        if (mProgressBarBGWin.Visible == true)
                        {
                            mProgressBarBGWin.Visible = false;
                            mbUpdateImages = true;
                        }
                    }
                    break;

                // The drop from DragMouseUp is committed once here, and the state returns to
                // kNotDragging.
                case DragState.kPositionSelected:
                    mDragState = DragState.kNotDragging;
                    if (minWidthStage != null)
                    {
                        this.SetActiveStage( instance, minWidthStage );
                        mDraggerWidth = stageSelectableIndex * this.mInteractionStyleWidths[0];
                    }
                    break;
            }

            // An interaction with no active stage whose standard entry never ran is removed from
            // the queue.
            if (!instance.StandardEntryCalled && instance.ActiveIStage == null)
            {
                instance.RemoveInteractionByRef();
            }
        }

        /// <summary>
        /// Returns true only when the active stage changed. The stage icon appears only for a
        /// draggable entry whose stage is not the first selectable stage, which is treated as the
        /// default.
        /// </summary>
        private bool SetActiveStage( IInteractionInstance instance, IStage stage )
        {
            bool newStage = false;
            if (instance.ActiveIStage != stage )
            {
                instance.ActiveIStage = stage;
                newStage = true;
            }

            // default stage is always assumed to be at zero index of selectable stages.
            if (mDraggable == true && mSelectableStages.Count > 0 && stage != null && stage != mSelectableStages[0])
            {
                (mStageIconWin.Drawable as ImageDrawable).Image = UIManager.LoadUIImage(stage.GetIconKey());
                mStageIconWin.Invalidate();
                mStageIconWin.Visible = true;
            }
            else
            {
                mStageIconWin.Visible = false;
            }

            return newStage;
        }

        /// <summary>
        /// Updates the progress bar
        /// </summary>
        /// <param name="instance">The instance to update the progress bar from.</param>
        private void UpdateProgressBar(IInteractionInstance instance)
        {
            float baseWidth = 0.0f;

            if (mInteractionStyle == InteractionStyle.Normal)
            {
                baseWidth = kProgressBarNormalWidth;
            }
            else if (mInteractionStyle == InteractionStyle.Tones)
            {
                baseWidth = kProgressBarTonesWidth;
            }
            else if (mInteractionStyle == InteractionStyle.Draggable)
            {
                baseWidth = kProgressBarStretchableBaseWidth + mDraggerWidth;
            }
            else if (mInteractionStyle == InteractionStyle.ToneDraggable)
            {
                baseWidth = kProgressBarStretchableTonesBaseWidth + mDraggerWidth;
            }

            this.mProgressBarClipWin.Area =
                new Rect(
                    this.mProgressBarClipWin.Area.TopLeft,
                    new Vector2(mProgressBarClipWin.Area.TopLeft.x + (baseWidth * instance.ActiveIStage.PortionComplete(instance)),
                    mProgressBarClipWin.Area.BottomRight.y)
                   );
        }

        /// <summary>
        /// Changes the arrow only on a sign change: previous 0 then 3 shows the gain arrow, 5 keeps
        /// it, -1 switches to loss, and 0 hides it. A repeated 0 does nothing.
        /// </summary>
        private void UpdateJobPerformance(float lastPerfChange)
        {
            // Job performance display
            if (lastPerfChange > 0 && mLastPerformanceChange <= 0)
            {
                (mCareerStatusWin.Drawable as ImageDrawable).Image = sCareerPerformanceImages[0];
                mCareerStatusWin.Invalidate();
                mCareerStatusWin.Visible = true;
            }
            else if (lastPerfChange < 0 && mLastPerformanceChange >= 0)
            {
                (mCareerStatusWin.Drawable as ImageDrawable).Image = sCareerPerformanceImages[1];
                mCareerStatusWin.Invalidate();
                mCareerStatusWin.Visible = true;
            }
			else if (lastPerfChange == 0 && lastPerfChange != mLastPerformanceChange)
            {
                mCareerStatusWin.Visible = false;
            }

            mLastPerformanceChange = lastPerfChange;
        }

        // Hides the greyed-out tone tooltip once it has been shown long enough.
        private void UpdateTones(IInteractionInstance instance)
        {
            // Elapsed time counts from the Restart in ToneSelectionChange.
            if ( (mGreyedOutTextBox.Visible == true) && (mTooltipTimer.GetElapsedTimeFloat() >= kNumSecondsToShowTooltip) )
            {
                mTooltipTimer.Stop();
                mGreyedOutTextBox.Visible = false;
            }
        }

        // Sets up the tone combobox from the given instance.
        private void UpdateTonesFull(IInteractionInstance instance)
        {
            if ((mGreyedOutTextBox.Visible == true) && (mTooltipTimer.GetElapsedTimeFloat() >= kNumSecondsToShowTooltip))
            {
                mTooltipTimer.Stop();
                mGreyedOutTextBox.Visible = false;
            }
            
            // Null means the interaction has no tones and nothing is rebuilt; an empty list only
            // clears the progress flag.
            IList<InteractionToneDisplay> affinities = instance.AvailableTonesForDisplay();

            if (affinities == null)
            {
                return;
            }

            // Update default tone description (if we have a caption displayed)
            this.mDefaultToneDescription = instance.DefaultToneDescription;

            // Update immutable reason
            ITone tone = instance.CurrentITone;
            // The default tone (null) is always modifiable, with no reason string.
            if (tone != null)
            {
                mbCurrentToneModifiable = tone.Modifiable(out mImmutableReason);
            }
            else
            {
                mImmutableReason = null;
                mbCurrentToneModifiable = true;
            }

            // Update availible tones
            IEnumerator<InteractionToneDisplay> enumerator = affinities.GetEnumerator();
            if (enumerator.MoveNext() == true)
            {
                mTones.Enabled = mbCurrentToneModifiable;

                mTones.ValueList.Clear();

                uint count = 0;
                uint selection = 0;
                // Entry 0 is the default with a null tag; each tone after it is tagged with its
                // ITone, so EntryTags[i] and ToneSelectionChange's index-1 mapping line up.
                mTones.ValueList.Add(instance.DefaultToneText, null);
                do
                {
                    count++;
                    if (enumerator.Current.InteractionTone == tone)
                    {
                        // Selection is the current tone's position counted from 1, or stays 0
                        // (default) when no listed tone matches.
                        selection = count;
                        UpdateToneProgressBar(null, tone);
                    }
                    mTones.ValueList.Add(enumerator.Current.InteractionTone.Name(), enumerator.Current.InteractionTone);
                }
                while (enumerator.MoveNext() == true);

                mTones.CurrentSelection = selection;

                ITone currModel = this.mTones.EntryTags[(int)selection] as ITone;
                if (currModel != null)
                {
                    mTonesTooltipText.Caption = currModel.Description();
                }
                else
                {
                    mTonesTooltipText.Caption = instance.DefaultToneDescription;
                }
                mTonesTooltipText.AutoSize(true);
            }
            else
            {
                this.mbIsCurrentToneProgress = false;
            }
        }

        /// <summary>
        /// Updates the relationship text, bar, STC bubble and known info. The text effect plays
        /// only when its parent is visible, the text actually changed and the selected sim is the
        /// one recorded when tracking began.
        /// </summary>
        private void UpdateSocializing(ISimDescription simDesc, IRelationship relationship)
        {
            if (mLTREfftect.Parent.Visible && (mLTRText.Caption.Equals(relationship.Entry) == false)
                && mCurrentSimDesc != null && mCurrentSimDesc == mHudModel.GetSimDescription())
            {
                mLTREfftect.Visible = true;
            }
            mLTRText.Caption = relationship.Entry;

            UpdateRelationshipBar(relationship.Value, relationship.LastChange);

            // Update STC text via AutoSize, adjusting bubble height as needed.
            // If the text grew beyond its original height, grow the bubble to fit;
            // otherwise restore the original text and bubble heights.
            mSTCText.Caption = relationship.STCEntry;
            mSTCText.AutoSize(true);

            Rect newArea;
            Rect currArea = mSTCText.Area;
            if (currArea.Height > mSTCTextOriginalHeight)
            {
                newArea = mSTCBubbleWin.Area;
                // Text that grew from 20 to 34 units makes the bubble 14 units taller than its
                // designer height.
                newArea.Height = mSTCBubbleOriginalHeight + (mSTCText.Area.Height - mSTCTextOriginalHeight);

                mSTCBubbleWin.Area = newArea;
            }
            else
            {
                newArea = mSTCText.Area;
                newArea.Height = mSTCTextOriginalHeight;

                mSTCText.Area = newArea;

                newArea = mSTCBubbleWin.Area;
                newArea.Height = mSTCBubbleOriginalHeight;

                mSTCBubbleWin.Area = newArea;
            }

            UpdateSimfo(simDesc);
            UpdateTooltip();
        }

        /// <summary>
        /// Compares current known info against the stored lists and alerts once for each new trait
        /// or other fact. Unknown traits are rebuilt each time instead of being alerted.
        /// </summary>
        private void UpdateSimfo(ISimDescription simDesc)
        {
            List<KnownInfo> mHudKnownInfo = mHudModel.GetKnownInfo(simDesc);

            // We will clear the unknown trait list each time, since we break down traits into 
            // separate lists, and want to continue storing the ordering of the traits according to
            // the sim description
            mUnknownTraitKnownInfo.Clear();

            for (int i = 0; i < mHudKnownInfo.Count; i++)
            {
                KnownInfo info = mHudKnownInfo[i];
                switch (info.mType)
                {
                    case KnownInfoType.Trait:
                        if (!mTraitKnownInfo.Contains(info))
                        {
                            AlertLearnedInfo(info);
                            mTraitKnownInfo.Add(info);
                        }
                        break;
                    case KnownInfoType.TraitUnknown:
                        mUnknownTraitKnownInfo.Add(info);
                        break;
                    // At most one Partner entry is kept. If the partner is the selected sim, the
                    // entry is recorded without an alert; otherwise the first Partner entry raises
                    // an alert.
                    case KnownInfoType.Partner: // Partner info should always exist if they are married,
                        // so it should be the only one of type Partner, and it they are
                        // single, none should exist
                        bool isUnique = true;
                        foreach (KnownInfo miscInfo in mMiscKnownInfo)
                        {
                            if (miscInfo.mType == KnownInfoType.Partner)
                            {
                                isUnique = false;
                                break;
                            }
                        }
                        if (isUnique && simDesc.GetPartner() == mHudModel.GetSimDescription())
                        {
                            isUnique = false;
                            mMiscKnownInfo.Add(info);
                        }

                        if (isUnique)
                        {
                            AlertLearnedInfo(info);
                            mMiscKnownInfo.Add(info);
                        }
                        break;
                    default:
                        if (!mMiscKnownInfo.Contains(info))
                        {
                            AlertLearnedInfo(info);
                            mMiscKnownInfo.Add(info);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Replaces any pending hide so the new discovery gets the full timeout. It then sets the
        /// caption for the info type (empty for types not listed), grows the box by however much
        /// both texts grew, and swaps it in for the STC bubble.
        /// </summary>
        private void AlertLearnedInfo(KnownInfo info)
        {
            if (mAlertTask != null)
            {
                Simulator.DestroyObject(mAlertTask.ObjectId);
                mAlertTask = null;
            }

            string caption = string.Empty;
            switch (info.mType)
            {
                case KnownInfoType.Trait:
                    caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/InteractionQueue/KnownInfoLearned:Trait");
                    break;
                case KnownInfoType.Career:
                    caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/InteractionQueue/KnownInfoLearned:Career");
                    break;
                case KnownInfoType.Partner:
                    caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/InteractionQueue/KnownInfoLearned:Partner");
                    break;
                case KnownInfoType.Rich:
                    caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/InteractionQueue/KnownInfoLearned:Rich");
                    break;
                case KnownInfoType.Zodiac:
                    caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/InteractionQueue/KnownInfoLearned:Zodiac");
                    break;
                case KnownInfoType.FavoriteColor:
                    caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/InteractionQueue/KnownInfoLearned:FavoriteColor");
                    break;
                case KnownInfoType.FavoriteFood:
                    caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/InteractionQueue/KnownInfoLearned:FavoriteFood");
                    break;
                case KnownInfoType.FavoriteMusic:
                    caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/InteractionQueue/KnownInfoLearned:FavoriteMusic");
                    break;
                case KnownInfoType.AlmaMater:
                    caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/InteractionQueue/KnownInfoLearned:AlmaMater");
                    break;
                case KnownInfoType.SocialGroup:
                    caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/InteractionQueue/KnownInfoLearned:SocialGroup");
                    break;
                case KnownInfoType.Degree:
                    caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/InteractionQueue/KnownInfoLearned:Degree");
                    break;
            }

            float extraDiscoveryHeight = 0f;

            mDiscoveredText.Caption = caption;
            mDiscoveredText.AutoSize(true);
            Rect currArea = mDiscoveredText.Area;
            // Only growth is added; text that fits is reset to its designer height so the box does
            // not keep a height from an earlier discovery.
            if (currArea.Height > mDiscoveredTextOrigHeight)
            {
                extraDiscoveryHeight = mDiscoveredText.Area.Height - mDiscoveredTextOrigHeight;
            }
            else
            {
                Rect newArea = mDiscoveredText.Area;
                newArea.Height = mDiscoveredTextOrigHeight;

                mDiscoveredText.Area = newArea;
            }

            mDiscoveredItemText.Caption = info.mInfo;
            mDiscoveredItemText.AutoSize(true);
            currArea = mDiscoveredItemText.Area;
            if (currArea.Height > mDiscoveredItemTextOrigHeight)
            {
                extraDiscoveryHeight += mDiscoveredItemText.Area.Height - mDiscoveredItemTextOrigHeight;
            }
            else
            {
                Rect newArea = mDiscoveredItemText.Area;
                newArea.Height = mDiscoveredItemTextOrigHeight;

                mDiscoveredItemText.Area = newArea;
            }

            Rect currBackArea = mDiscoveryBoxWin.Area;
            currBackArea.Height = mDiscoveredBackWinOrigHeight + extraDiscoveryHeight;
            mDiscoveryBoxWin.Area = currBackArea;

            // Items without an icon key hide the icon window instead of showing a stale image.
            if (info.mIconKey != ResourceKey.kInvalidResourceKey)
            {
                UIImage image = UIManager.LoadUIImage(info.mIconKey);
                mDiscoveredItemIconWin.Visible = true;
                (mDiscoveredItemIconWin.Drawable as ImageDrawable).Image = image;
                mDiscoveredItemIconWin.Invalidate();
            }
            else
            {
                mDiscoveredItemIconWin.Visible = false;
            }

            mSTCBubbleWin.Visible = false;
            mDiscoveryBoxWin.Visible = true;
            mAlertTask = new OneShotFunctionTask(HideDiscoveryBox, StopWatch.TickStyles.Seconds, kDiscoveryBoxTimeoutTime);
            Simulator.AddObject(mAlertTask);
        }

        /// <summary>
        /// Runs from the one-shot task and restores the STC bubble.
        /// </summary>
        private void HideDiscoveryBox()
        {
            mAlertTask = null;
            mSTCBubbleWin.Visible = true;
            mDiscoveryBoxWin.Visible = false;
        }

        /// <summary>
        /// Fills from the midpoint: with half width 50, a value of 40 extends 20 units right and
        /// -60 extends 30 units left. A nonzero lastChange starts the arrow animation in its
        /// direction.
        /// </summary>
        private void UpdateRelationshipBar(float value, float lastChange)
        {
            // Fill bar
            Color fillColor = value >= 0 ? FILL_COLOR_POS : FILL_COLOR_NEG;
            mRelationshipBarFillWin.ShadeColor = fillColor;

            // Clip bar
            Rect newClipArea = mRelationshipBarClipWin.Area;
            if (value >= 0)
            {
                newClipArea = new Rect(mRelationshipClipMidpoint, new Vector2(mRelationshipClipMidpoint.x + (((value / 100) * mRelationshipClipHalfWidth)), newClipArea.BottomRight.y));
            }
            else
            {
                newClipArea = new Rect(new Vector2(mRelationshipClipMidpoint.x - (((Math.Abs(value) / 100) * mRelationshipClipHalfWidth)), newClipArea.TopLeft.y), new Vector2(mRelationshipClipMidpoint.x, newClipArea.BottomRight.y));
            }

            if (lastChange > 0)
            {
                StartArrowAnimation(true);
            }
            else if (lastChange < 0)
            {
                StartArrowAnimation(false);
            }

            mRelationshipBarClipWin.Area = newClipArea;
        }

        // Animation should work like this:
        // 0: Slide in arrows
        // 1: Wait briefly
        // 2: Slide out arrows
        // 3: Wait a second, then either repeat 0-3, or stop again.
        private void StartArrowAnimation(bool positive)
        {
            if (mCurrentAnimation != null)
            {
                Simulator.DestroyObject(mCurrentAnimation.ObjectId);
                // Hide the other arrows when we replace one animation with another
                HideAllArrows();
            }

            mAnimStep = positive ? 0 : 4;
            mAnimRepeat = 0;

            ArrowAnimStep();
        }

        /// <summary>
        /// Step sequence for one pass: show arrow 1, wait 0.15; show arrow 2, wait 0.3; hide arrow
        /// 1, wait 0.15; hide arrow 2. After the first pass the step goes back 4 and waits 1.0 s
        /// before the second pass.
        /// </summary>
        private void ArrowAnimStep()
        {
            // Update the arrows. The winID is different depending on the step, and the visibility
            // depends on the step as well
            ControlIDs id = (mAnimStep < 4 ?
                            ((mAnimStep % 2 == 0) ? ControlIDs.RelationshipBarPlus : ControlIDs.RelationshipBarPlus2) :
                            ((mAnimStep % 2 == 0) ? ControlIDs.RelationshipBarMinus : ControlIDs.RelationshipBarMinus2)
                            );
            ShowArrow(id, (mAnimStep % 4 == 0) || (mAnimStep % 4 == 1)); // first two steps show, third two hide

            // Given our current step, decide how long to wait before our next animation step
            float nextStepTime = 0f;
            switch (mAnimStep % 4)
            {
                case 0:
                    nextStepTime = ARROW_ANIM_BETWEEN_TIME;
                    break;
                case 1:
                    nextStepTime = ARROW_ANIM_WAIT_TIME;
                    break;
                case 2:
                    nextStepTime = ARROW_ANIM_BETWEEN_TIME;
                    break;
                case 3:
                    // If we've done the full animation twice, end it. Otherwise, repeat
                    if (mAnimRepeat < ARROW_ANIM_NUM_REPEATS)
                    {
                        mAnimRepeat++;
                        // Step 3 becomes -1 and the increment below brings it to 0; step 7 becomes
                        // 3 and then 4, keeping the same direction.
                        mAnimStep -= 4; // restart the animation by getting back to step 0 and not 4
                        nextStepTime = ARROW_ANIM_REPEAT_TIME;
                    }
                    else
                    {
                        // The end, never to be seen again
                        this.mAnimStep = 0;
                        this.mAnimRepeat = 0;
                        return;
                    }
                    break;
            }

            mAnimStep++;

            mCurrentAnimation = new OneShotFunctionTask(ArrowAnimStep, StopWatch.TickStyles.Seconds, nextStepTime);
            Simulator.AddObject(mCurrentAnimation);
        }

        /// <summary>
        /// Looks the arrow up by ID on each call; a missing child is ignored.
        /// </summary>
        private void ShowArrow(ControlIDs controlID, bool visible)
        {
            WindowBase visArrow = GetChildByID((uint)controlID, true);
            if (visArrow != null)
            {
                visArrow.Visible = visible;
            }
        }

        /// <summary>
        /// Walks the four IDs from Plus through Minus2 and hides each one found.
        /// </summary>
        private void HideAllArrows()
        {
            for (uint i = (uint)ControlIDs.RelationshipBarArrowStart; i <= (uint)ControlIDs.RelationshipBarArrowEnd; i++)
            {
                WindowBase arrow = GetChildByID(i, true);
                if (arrow != null)
                {
                    arrow.Visible = false;
                }
            }
        }
        #endregion

        #region ITooltippable members

        /// <summary>
        /// A nonzero return, the window's InstanceID, asks for a tooltip; 0 means none.
        /// </summary>
        ulong ITooltippable.ShouldShowTooltip(Vector2 mousePosition, WindowBase mousedOverWindow)
        {
            return mTooltipText == string.Empty ? 0 : InstanceID;
        }

        private Tooltip mTooltip;
        /// <summary>
        /// The Relationship style shows known info about the talked-to sim. Tone styles with the
        /// mouse over the combo show the progress tooltip, or nothing when the tone has no
        /// progress. Other cases show the caption. The tooltip is stored so UpdateTooltip can
        /// change it while visible.
        /// </summary>
        Tooltip ITooltippable.CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            if (mInteractionStyle == InteractionStyle.Relationship)
            {
                ISimDescription simDesc = mHudModel.TalkedToSimDesc;
                if (simDesc != null)
                {
                    mTooltip = new KnownInfoTooltip(simDesc.FullName, mLTRText.Caption, simDesc.HomeWorld, mHudModel.GetKnownInfo(simDesc));
                    tooltipPosition = mTooltip.TooltipWindow.Position;
                    return mTooltip;
                }
            }
            else
            {
                if ((mInteractionStyle == InteractionStyle.Tones) || (mInteractionStyle == InteractionStyle.ToneDraggable))
                {
                    // Don't show the icon tooltip if the mouse is over the Affinity box, as this would be distracting.
                    if (UIManager.GetWindowFromPoint(Parent.WindowToScreen(mousePosition)) == mTones)
                    {
                        if (mbIsCurrentToneProgress == true)
                        {
                            mTooltip = new ToneProgressTooltip(mCurrentToneProgress);
                            // Places the progress tooltip right of the combo's content width plus
                            // 11, 3 units above the button's bottom.
                            Vector2 position = new Vector2(mInteractionButton.Position.x + mTones.CalcWidth() + kTonesComboBoxWidthBuffer, mInteractionButton.Position.y + mInteractionButton.Area.Height - 3);
                            tooltipPosition = mInteractionButton.Parent.WindowToScreen(position);
                            return mTooltip;
                        }
                        return null;
                    }
                }

                if (mTooltipText != string.Empty)
                {
                    mTooltip = new SimpleTextTooltip(mTooltipText);
                    return mTooltip;
                }
            }

            return null;
        }

        /// <summary>
        /// Refreshes whichever tooltip type is showing with current data; no-op when none is
        /// showing.
        /// </summary>
        private void UpdateTooltip()
        {
            if (mTooltip != null)
            {
                KnownInfoTooltip knownInfoTooltip = mTooltip as KnownInfoTooltip;
                ToneProgressTooltip toneProgressTooltip = mTooltip as ToneProgressTooltip;
                SimpleTextTooltip simpleTextTooltip = mTooltip as SimpleTextTooltip;
                if (knownInfoTooltip != null)
                {
                    ISimDescription simDesc = mHudModel.TalkedToSimDesc;
                    if (simDesc != null)
                    {
                        knownInfoTooltip.Update(simDesc.FullName, mLTRText.Caption, simDesc.HomeWorld, mHudModel.GetKnownInfo(simDesc));
                    }
                }
                else if (toneProgressTooltip != null)
                {
                    toneProgressTooltip.Update(this.mCurrentToneProgress);
                }
                else if (simpleTextTooltip != null)
                {
                    simpleTextTooltip.TooltipText = mTooltipText;
                }
                else
                {
                    mTooltip.TooltipWindow.Caption = mTooltipText;
                }
            }
        }

        /// <summary>
        /// Dropping the reference stops UpdateTooltip from touching a hidden tooltip.
        /// </summary>
        void ITooltippable.NotifyTooltipHidden()
        {
            mTooltip = null;
        }

        /// <summary>
        /// Uses custom (tunable) tooltip delays and timeouts. Called when this tooltip requests to be shown.
        /// Return <c>false</c> to use these delays and timeouts instead of the default delays and timeouts in the tooltip manager.
        /// </summary>
        bool ITooltippable.UseDefaultTiming(ref float startTime, ref float timeoutTime, ref float transitionTime)
        {
            // The ref values are written only when the tunable defaults are switched off;
            // otherwise the manager keeps its own.
            if (!kToolTip_Use_ToolTipManager_Defaults)
            {
                startTime = kToolTip_HudInteraction_StartTime;
                timeoutTime = kToolTip_HudInteraction_TimeoutTime;
                transitionTime = kToolTip_HudInteraction_TransitionTime;
            }
            return kToolTip_Use_ToolTipManager_Defaults;
        }

        #endregion

        #region Misc
        /// <summary>
        /// Resets the entry for reuse. Setting the style to Count makes the next
        /// UpdateInteractionStyle or UpdatePosture see a change and rebuild the background, and it
        /// means no RelationshipsChanged unsubscribe happens twice.
        /// </summary>
        internal void FlushOldData()
        {
            mStageIconWin.Visible = false;
            mProgressBarBGWin.Visible = false;
            if (mInteractionStyle == InteractionStyle.Relationship)
            {
                mHudModel.RelationshipsChanged -= OnSocializingChanged;
            }
            mTones.Visible = false;
            this.mInteractionStyle = InteractionStyle.Count;
            mTraitKnownInfo.Clear();
            mUnknownTraitKnownInfo.Clear();
            mMiscKnownInfo.Clear();
            mTooltipText = string.Empty;
            this.mTooltipTimer.Reset();
            mGreyedOutTextBox.Visible = false;
            mLastPerformanceChange = 0;
        }
        #endregion

        /// <summary>
        /// Values index the width and image tables; Count is the marker for no style yet.
        /// </summary>
        internal enum InteractionStyle : int
        {
            Normal = 0,
            Posture,
            Tones,
            Draggable,
            Relationship,
            ToneDraggable,
            Count
        }

        /// <summary>
        /// kNotDragging goes to kDragging on mouse down, then to kPositionSelected on mouse up, and
        /// back to kNotDragging in UpdateStagesFull.
        /// </summary>
        private enum DragState : int
        {
            kNotDragging = 0,
            kDragging,
            kPositionSelected
        }
        #endregion
	}
}
