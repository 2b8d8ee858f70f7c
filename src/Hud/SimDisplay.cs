/*
 * Drives the heads-up panel for the selected sim: a portrait bust, a mood meter with a moodlet
 * grid, a wish area made of a staging button, four promise slots and a lifetime-wish frame, plus
 * quest, job, lunar, magic-motive and season indicators. Init looks up each child control by ID,
 * caches effect durations from the layout, and subscribes to HUD, opportunity and
 * dreams-and-promises model events, and Dispose undoes these subscriptions. Model events call
 * update methods that redraw only the affected widget. Multi-step wish animations chain one-shot
 * simulator tasks. They keep the step number and the pending task ID in window Tags so the
 * animations can be cancelled. A static instance pointer lets static members reach the live panel.
 */
namespace Sims3.UI.Hud
{
   #region using

   using CAS;
   using Sims3.SimIFace;
   using Sims3.SimIFace.CAS;
   using System;
   using System.Collections.Generic;

   #endregion

   /// <summary>
   /// Implements ITooltippable so that wish slots, the lifetime frame, the staging button and the
   /// job tracker get tooltips chosen per hovered window; other children register their own tooltip
   /// callbacks in Init.
   /// </summary>
   public class SimDisplay : Window, ITooltippable
   {
      /// <summary>
      /// Sentinel mood value meaning nothing has been drawn yet. OnSimChanged stores it in
      /// mMoodValue so the next UpdateMoodBar sees a change and redraws, and a sim reporting
      /// exactly this value is not drawn on the meter.
      /// </summary>
      private const int kBadMoodValue = 0x7fffffff;
      /// <summary>
      /// Dreams offered in the staging area, in arrival order; new dreams are appended, and both
      /// the entrance and declined animations finish by showing the last entry. OnRefreshWishes
      /// replaces this list with the one the model passes in.
      /// </summary>
      private List<IDreamAndPromise> mStagingAreaDreams = new List<IDreamAndPromise>();
      /// <summary>
      /// Index into mStagingAreaDreams of the dream on the staging button, or -1 for none;
      /// RefreshStagingAreaCurrent treats any out-of-range value as no dream.
      /// </summary>
      private int mCurrentStagingAreaIndex = -1;
      /// <summary>
      /// Mood last applied to the bust thumbnail and mood tooltip; compared with SimInfo.mMood so
      /// those are rebuilt only when the mood really changes.
      /// </summary>
      private MoodID mMood = MoodID.Invalid;
      /// <summary>
      /// Mood value the meter was last drawn for; it starts at the sentinel so the first real value
      /// is drawn.
      /// </summary>
      private int mMoodValue = 0x7fffffff;
      private Button mExpandPanelsButton;
      private SimIFace.ObjectGuid mSimGuid = SimIFace.ObjectGuid.InvalidObjectGuid;
      private Window mBustWin;
      private Button mWishStagingAreaButton;
      private Window mWishStagingGoldBorder;
      private Button mWishStagingAreaPageLeftButton;
      private Button mWishStagingAreaPageRightButton;
      private Window mWishLifetimeFrameWin;
      private Window mWishLifetimeCompletedPlaqueWin;
      private Window mWishStagingAreaGlowWin;
      private Window mWishStagingAreaSmokeFlareWin;
      /// <summary>
      /// The four promise slot buttons in ControlIDs order. A slot's Tag is the promise it holds,
      /// an int step number while a fulfill or broken-promise animation runs, or null when the slot
      /// is free.
      /// </summary>
      private Button[] mWishSlotButtons;
      private Button mNeedsButton;
      private ItemGrid mMoodletItemGrid;
      private Window mMoodMeterSizeReferenceWin;
      private Window mMoodMeterBackgroundFillWin;
      private Window mMoodMeterForegroundFillWin;
      private Window mMoodMeterSizeControlWin;
      private Window mMoodMeterGlowWin;
      private Window mWishTooltipAnchorWin;
      private Window mLifetimeWishTooltipAnchorWin;
      private Window mMoodletTooltipAnchorWin;
      private Window mNoWishCoverUpWin;
      private Window mNoWishCoverUpWinChildPet;
      private Window mNoLifetimeWishCoverUpWinPet;
      private Window mNoLifetimeWishCoverUpWinRobot;
      /// <summary>
      /// True while the staging-area entrance or declined animation runs. It blocks a second
      /// entrance animation, stops RefreshStagingAreaCurrent from resetting effect settings, and
      /// makes clicks finish the animation first.
      /// </summary>
      private bool mbWishStagingAreaEffectInProgress;
      private InflateEffect mWishStagingAreaButtonInflateEffect;
      private InflateEffect mWishStagingAreaGlowInflateEffect;
      private FadeEffect mWishStagingAreaButtonFadeEffect;
      private FadeEffect mWishStagingAreaGlowFadeEffect;
      /// <summary>
      /// Scale and duration of the staging button's inflate effect as authored in the layout;
      /// animations set effects to these values and go back to scale 1 or duration 0 to switch them
      /// off.
      /// </summary>
      private float mStagingAreaEffectScale;
      private float mStagingAreaEffectDuration;
      /// <summary>
      /// Simulator task ID of the next pending staging-area animation step, or InvalidObjectGuid
      /// when none is pending; KillWishStagingAreaEffect destroys it.
      /// </summary>
      private SimIFace.ObjectGuid mWishStagingAreaOneShotTask;
      /// <summary>
      /// Durations read once in Init from the first slot's child effects and reused to time the
      /// fulfill, promise and broken animations of every slot.
      /// </summary>
      private float mFulfillPromiseGlowEffectDuration;
      private float mFulfillPromiseIconGrowEffectDuration;
      private float mSmokeFlareFadeEffectDuration;
      private float mLifetimePlaqueEffectDuration;
      /// <summary>
      /// Heights of the neutral and bonus markers as fractions of the meter measured from the
      /// bottom; UpdateMoodBar maps mood ranges onto the three spans they split the meter into.
      /// </summary>
      private float mMoodMeterHalfwayMarker;
      private float mMoodMeterBonusMarker;
      private IHudModel mHudModel;
      private IDreamsAndPromisesModel mDAPModel;
      /// <summary>
      /// Pixel height of the mood meter reference window, which is what a fill fraction of 1.0 maps
      /// to.
      /// </summary>
      private float mMoodMeterFullHeight;
      private IOpportunityTrackerModel mOppsModel;
      private WindowBase mQuestWindow;
      private Button mQuestWindowInteractionButton;
      private Text mQuestWindowTodoText;
      private Button mTrackerToggleButton;
      private Button mTrackerJournalButton;
      private WindowBase mQuestTrackerPulseWindow;
      /// <summary>
      /// Caption height from the layout; the quest text is never resized below it.
      /// </summary>
      private float mMinQuestWindowTextHeight;
      /// <summary>
      /// Last moon phase drawn on the lunar icon; OnLunarCycleUpdate ignores repeats of it.
      /// </summary>
      private uint mLastMoonPhase;
      private Window mLunarCycleIcon;
      private Window mLunarCycleChangeWindow;
      private Window mMagicMotiveBarWindow;
      private Window mMagicMotiveChangeWindow;
      private WindowBase mMagicMotiveSizeReferenceWin;
      private WindowBase mMagicMotiveSizeControlWin;
      /// <summary>
      /// Set by the magic-motive change event and used up by the next OnMotivesChanged, which
      /// flashes the change effect once.
      /// </summary>
      private bool mFlashMagicMotiveBar;
      /// <summary>
      /// Opportunity index last shown in the quest tracker, tried as a fallback when the
      /// opportunities panel's current index has no data.
      /// </summary>
      private int mLastOppIndex = -1;
      private WindowBase mJobTrackerWindow;
      private Text mJobTrackerWindowJobText;
      private Button mJobTrackerToggleButton;
      private ItemGrid mJobTrackerTaskItemGrid;
      private float mMinJobTrackerWindowTextHeight;
      /// <summary>
      /// Whether the job tracker should show; read through the static JobTrackerVisibility and set
      /// by the toggle button, the lot-change handler and the JobTrackerVisibility setter.
      /// </summary>
      internal bool mShowJobTracker;
      private WindowBase mCurrentSeasonWindow;
      private WindowBase mSeasonIndicatorHolder;
      /// <summary>
      /// Layout loaded by Load and held here until Unload shuts it down and disposes it.
      /// </summary>
      private static Layout sLayout = null;
      /// <summary>
      /// The live panel, set at the start of Init and cleared in Dispose and Unload; static members
      /// that reach the panel skip their work while it is null.
      /// </summary>
      private static SimDisplay sInstance = null;
      /// <summary>
      /// Interaction button positions used with and without the adventure journal button beside it;
      /// the button moves left to x = 24 when the journal button is hidden.
      /// </summary>
      private static readonly Vector2 kQuestWindowInteractionButtonWithJournalPosition = new Vector2(37, 11);
      private static readonly Vector2 kQuestWindowInteractionButtonNoJournalButtonPosition = new Vector2(24, 11);
      /// <summary>
      /// Quest tracker on/off state. It is static and Unload does not reset it, so a newly built
      /// panel starts from the last choice.
      /// </summary>
      internal static bool sShowQuestTracker = true;
      /// <summary>
      /// Padding added below the job tracker before it is compared with the topmost skewer, and how
      /// far right of that skewer the tracker's parent is moved; both are used by
      /// CheckSkewerDisplacement.
      /// </summary>
      private static float kSkewerPadding = 10.0f;
      private static float kSkewerDisplacement = 80.0f;

      #region Control IDs
      /// <summary>
      /// Control IDs for the SimDisplay window's child controls.  Control IDs come from the
      /// LayoutEditor tool, and must match the layout specified for this window.
      /// </summary>
      private enum ControlIDs
      {
         /// <summary>
         /// IDs in the hundreds of millions are looked up in this panel's layout. The small values
         /// further down (1, 2, 3) are IDs inside separately loaded cell layouts or inside a season
         /// window, which is why several of them repeat.
         /// </summary>
         ExpandPanelsButton = 116766720,
         BustWin = 116766721,
         WishStagingAreaButton = 116766724,
         WishStagingAreaPageLeftButton = 116766725,
         WishStagingAreaPageRightButton = 116766726,
         WishStagingAreaGoldFrame = 116766837,
         WishLifetimeCompletedPlaqueWin = 116766838,
         WishLifetimeFrameWin = 116766727,
         WishTooltipAnchorWin = 116766728,
         WishStagingAreaGlowWin = 116766729,
         /// <summary>
         /// WishSlotButtonStart names the same ID as the first slot, and WishSlotButtonCount is one
         /// past the last slot. Init therefore allocates 116766740 - 116766736 = 4 slot buttons and
         /// loops over the IDs between them, so slot IDs must stay contiguous and below the count
         /// value.
         /// </summary>
         WishSlotButtonStart = 116766736,
         WishSlotNWButton = 116766736,
         WishSlotNEButton = 116766737,
         WishSlotSWButton = 116766738,
         WishSlotSEButton = 116766739,
         WishSlotButtonCount = 116766740,
         NeedsButton = 116766752,
         MoodletItemGrid = 116766753,
         MoodletTooltipAnchorWin = 116766754,
         WishStagingAreaSmokeFlareWin = 116766755,
         NoWishCoverUpWin = 116766756,
         LifetimeWishTooltipAnchorWin = 116766757,
         NoWishChildPetCoverUpWin = 201120390,
         NoWishPetCoverUpWin = 201120394,
         NoLifetimeWishCoverUpWinRobot = 261497536,
         MoodletIconWin = 116766768,
         MoodletTimeLeftText = 116766769,
         MoodletNoTimeoutIconWin = 116766770,
         MoodMeterSizeReferenceWin = 116766784,
         MoodMeterBackgroundFillWin = 116766785,
         MoodMeterForegroundFillWin = 116766786,
         MoodMeterSizeControlWin = 116766787,
         MoodMeterGlowWin = 116766788,
         MoodMeterHalfwayMarkerWin = 116766789,
         MoodMeterBonusMarkerWin = 116766790,
         QuestTrackerWindow = 116770880,
         QuestTrackerText = 116770881,
         QuestTrackerToggleButton = 116770882,
         QuestTrackerJournalButton = 116770883,
         QuestTrackerInteractionButton = 116770884,
         QuestTrackerPulseWindow = 116770885,
         JobTrackerWindow = 116774976,
         JobTrackerText = 116774977,
         JobTrackerToggleButton = 116774978,
         JobTrackerTaskItemGrid = 116774979,
         /// <summary>
         /// Looked up inside job tracker row windows, not in this panel's layout.
         /// </summary>
         JobTrackerTaskText = 1,
         JobTrackerTaskIconIncomplete = 2,
         JobTrackerTaskIconComplete = 3,
         JobTrackerTaskHeader = 1,
         LunarCycleIcon = 230824800,
         LunarCycleChangeEffect = 230920288,
         MagicMotiveBar = 234629504,
         MagicMotiveChangeEffect = 234633216,
         MagicMotiveBarSizeReferenceWin = 234629536,
         MagicMotiveBarSizeControlWin = 234629520,
         SeasonsIndicatorHolder = 116779072,
         SeasonsSummer = 116779073,
         SeasonsFall = 116779074,
         SeasonsWinter = 116779075,
         SeasonsSpring = 116779076,
         /// <summary>
         /// Child IDs inside the current season window, matched by UpdateTemperatureWaveType.
         /// </summary>
         HeatWaveIndicator = 1,
         ColdWaveIndicator = 2,
         TutorialHiderHolder = 116781056,
      }
      #endregion

      #region Enums

      /// <summary>
      /// Temperature wave reported by the HUD model; None hides both the heat and the cold
      /// indicator of the current season window.
      /// </summary>
      public enum WaveTypes
      {
         None,
         HeatWave,
         ColdWave,
      };
      #endregion

      #region Loading, Unloading

      /// <summary>
      /// Called by the UI system to load the SimDisplay.
      /// </summary>
      internal static void Load()
      {
         // The loaded layout is kept in sLayout so Unload can shut it down later.
         ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("HUDSimDisplay", 0);
         sLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.NewHUD);
      }

      /// <summary>
      /// Called by the UI system to unload the SimDisplay.
      /// </summary>
      internal static void Unload()
      {
         // The static pointer is cleared first so static members stop touching the panel while its
         // layout is torn down.
         sInstance = null;
         if (sLayout != null)
         {
            sLayout.Shutdown();
            sLayout.Dispose();
            sLayout = null;
         }
      }

      #endregion


      #region Public Properties

      internal static bool QuestTrackerVisibility
      {
         get
         {
            return sShowQuestTracker;
         }
         set 
         {
            // Only a real change refreshes the tracker, and that refresh may pulse the window
            // because the parameterless UpdateQuestTracker allows flashing.
            if (sShowQuestTracker != value)
            {
               sShowQuestTracker = value;
               if (sInstance != null)
               {
                  sInstance.UpdateQuestTracker();
               }
            }
         }
      }

      internal bool JobTrackerWindowVisible
      {
         set
         {
            mJobTrackerWindow.Visible = value;
         }
      }

      public static bool JobTrackerVisibility
      {
         get
         {
            // Reads false when no panel is live.
            return (sInstance != null && sInstance.mShowJobTracker);
         }
         set
         {
            // Ignored when no panel is live or the value does not change; otherwise the tracker is
            // rebuilt at once.
            if (sInstance != null && sInstance.mShowJobTracker != value)
            {
               sInstance.mShowJobTracker = value;
               sInstance.UpdateJobTracker();
            }
         }
      }

      internal static void CheckJobTrackerSkewerDisplacement()
      {
         if (sInstance != null)
         {
            // Lets other code re-run the skewer overlap check without reaching the instance; does
            // nothing when no panel is live.
            sInstance.CheckSkewerDisplacement();
         }
      }

      internal static bool SeasonalLunarVisibility
      {
         set
         {
            if (sInstance != null)
            {
               // Toggles the TutorialHiderHolder window, so everything laid out inside it follows.
               WindowBase hiderHolderWindow = sInstance.GetChildByID((uint)SimDisplay.ControlIDs.TutorialHiderHolder, true);
               hiderHolderWindow.Visible = value;
            }
         }
      }

      internal static SimDisplay Instance
      {
         get
         {
            return sInstance;
         }
      }

      #endregion


      #region Public Methods

      public SimDisplay(uint winHandle)
          : base(winHandle)
      {
         // Only the HUD model is captured here; child lookups and event subscriptions happen in
         // Init.
         mHudModel = HudController.Instance.Model;
      }

      public void SetupMoodMeterMouseOverHandlers()
      {
         // Routes mood-meter focus changes to the tutorial model. RemoveMoodMeterMouseOverHandlers
         // can detach them with newly built delegates because C# delegates to the same target and
         // method compare equal.
         mMoodMeterSizeReferenceWin.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(Responder.Instance.TutorialModel.FocusAcquired);
         mMoodMeterSizeReferenceWin.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(Responder.Instance.TutorialModel.FocusLost);
      }

      public void RemoveMoodMeterMouseOverHandlers()
      {
         mMoodMeterSizeReferenceWin.FocusAcquired -= new UIEventHandler<UIFocusChangeEventArgs>(Responder.Instance.TutorialModel.FocusAcquired);
         mMoodMeterSizeReferenceWin.FocusLost -= new UIEventHandler<UIFocusChangeEventArgs>(Responder.Instance.TutorialModel.FocusLost);
      }

      public void SetupMoodletMouseOverHandlers()
      {
         // Grid mouse-over reports which moodlet cell is hovered, and GetCellWindow lets the
         // tutorial side turn that cell back into its window.
         mMoodletItemGrid.InternalGrid.MouseOver += new UIEventHandler<UIGridMouseEventArgs>(Responder.Instance.TutorialModel.CellMouseOver);
         mMoodletItemGrid.InternalGrid.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(Responder.Instance.TutorialModel.FocusLost);
      }

      public void RemoveMoodletMouseOverHandlers()
      {
         mMoodletItemGrid.InternalGrid.MouseOver -= new UIEventHandler<UIGridMouseEventArgs>(Responder.Instance.TutorialModel.CellMouseOver);
         mMoodletItemGrid.InternalGrid.FocusLost -= new UIEventHandler<UIFocusChangeEventArgs>(Responder.Instance.TutorialModel.FocusLost);
      }

      public void SetupPromiseMouseOverHandlers()
      {
         // Each of the four slots gets the same tutorial focus handlers; calling this twice
         // without the matching Remove attaches them twice.
         foreach (Button slot in mWishSlotButtons)
         {
            slot.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(Responder.Instance.TutorialModel.FocusAcquired);
            slot.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(Responder.Instance.TutorialModel.FocusLost);
         }
      }
      public void RemovePromiseMouseOverHandlers()
      {
         foreach (Button slot in mWishSlotButtons)
         {
            slot.FocusAcquired -= new UIEventHandler<UIFocusChangeEventArgs>(Responder.Instance.TutorialModel.FocusAcquired);
            slot.FocusLost -= new UIEventHandler<UIFocusChangeEventArgs>(Responder.Instance.TutorialModel.FocusLost);
         }
      }

      public object GetCellWindow(int column, int row)
      {
         // Column and row go straight to the moodlet grid; used together with the CellMouseOver
         // handler attached above.
         return this.mMoodletItemGrid.InternalGrid.GetCellWindow(column, row);
      }

      public override void Init()
      {
         // Published before anything else, so handlers fired during setup and static members
         // already see this panel.
         sInstance = this;

         // Takes a reference on the sim image cache that Dispose releases; bust placeholders and
         // cached bust images come from this cache.
         mHudModel.SimImageCache().AddCacheReference();

         mExpandPanelsButton = GetChildByID((uint)ControlIDs.ExpandPanelsButton, true) as Button;
         mExpandPanelsButton.Click += OnExpandPanelsButtonClick;
         // Starts selected whenever an info panel is open, the same rule OnInfoStateChange applies
         // later.
         mExpandPanelsButton.Selected = !(HudController.InfoState == InfoState.None);

         mBustWin = GetChildByID((uint)ControlIDs.BustWin, true) as Window;
         mBustWin.MouseDown += OnBustWinMouseDown;
         mBustWin.MouseUp += OnBustWinMouseUp;

         mWishStagingGoldBorder = GetChildByID((uint)ControlIDs.WishStagingAreaGoldFrame, true) as Window;
         
         mWishStagingAreaButton = GetChildByID((uint)ControlIDs.WishStagingAreaButton, true) as Button;
         mWishStagingAreaButton.MouseDown += OnWishStagingAreaMouseDown;
         mWishStagingAreaButton.MouseUp += OnWishStagingAreaMouseUp;

         mWishStagingAreaPageLeftButton = GetChildByID((uint)ControlIDs.WishStagingAreaPageLeftButton, true) as Button;
         mWishStagingAreaPageRightButton = GetChildByID((uint)ControlIDs.WishStagingAreaPageRightButton, true) as Button;
         mWishStagingAreaPageLeftButton.Click += OnStagingAreaPageButtonClick;
         mWishStagingAreaPageRightButton.Click += OnStagingAreaPageButtonClick;

         mWishLifetimeFrameWin = GetChildByID((uint)ControlIDs.WishLifetimeFrameWin, true) as Window;
         mWishLifetimeCompletedPlaqueWin = GetChildByID((uint)ControlIDs.WishLifetimeCompletedPlaqueWin, true) as Window;
         // Effect lists are read by position: on these windows index 0 is the inflate effect and
         // index 1 the fade effect, so the layout must keep that order or these casts give null.
         mLifetimePlaqueEffectDuration = (mWishLifetimeCompletedPlaqueWin.EffectList[0] as InflateEffect).Duration;

         mWishStagingAreaGlowWin = GetChildByID((uint)ControlIDs.WishStagingAreaGlowWin, true) as Window;

         mWishStagingAreaButtonInflateEffect = mWishStagingAreaButton.EffectList[0] as InflateEffect;
         mWishStagingAreaButtonFadeEffect = mWishStagingAreaButton.EffectList[1] as FadeEffect;
         mWishStagingAreaGlowInflateEffect = mWishStagingAreaGlowWin.EffectList[0] as InflateEffect;
         mWishStagingAreaGlowFadeEffect = mWishStagingAreaGlowWin.EffectList[1] as FadeEffect;
         mWishStagingAreaSmokeFlareWin = GetChildByID((uint)ControlIDs.WishStagingAreaSmokeFlareWin, true) as Window;

         // The button's authored inflate scale and duration become the reference values that all
         // staging and slot animations restore.
         mStagingAreaEffectScale = mWishStagingAreaButtonInflateEffect.Scale;
         mStagingAreaEffectDuration = mWishStagingAreaButtonInflateEffect.Duration;

         // Array index is the control ID minus WishSlotButtonStart, so the NW, NE, SW and SE
         // buttons land at 0 to 3.
         mWishSlotButtons = new Button[(int)ControlIDs.WishSlotButtonCount - (int)ControlIDs.WishSlotButtonStart];
         for (ControlIDs i = ControlIDs.WishSlotButtonStart; i < ControlIDs.WishSlotButtonCount; i++)
         {
            mWishSlotButtons[i - ControlIDs.WishSlotButtonStart] = GetChildByID((uint)i, true) as Button;
            mWishSlotButtons[i - ControlIDs.WishSlotButtonStart].MouseDown += OnWishSlotButtonMouseDown;
            mWishSlotButtons[i - ControlIDs.WishSlotButtonStart].MouseUp += OnWishSlotButtonMouseUp;
         }

         // Slot children are addressed by small IDs: 1 is the icon (with its color overlay 2
         // inside it), 3 the glow/smoke window, 4 the broken-promise window, and 5 to 7 the flares
         // set by SetWishIcon. The first slot's effects supply the durations for all slots.
         mFulfillPromiseGlowEffectDuration = (mWishSlotButtons[0].GetChildByID(3, false).EffectList[1] as FadeEffect).Duration;
         mFulfillPromiseIconGrowEffectDuration = (mWishSlotButtons[0].GetChildByID(1, false).EffectList[0] as InflateEffect).Duration;
         mSmokeFlareFadeEffectDuration = (mWishSlotButtons[0].GetChildByID(4, true).EffectList[1] as FadeEffect).Duration;

         mNeedsButton = GetChildByID((uint)ControlIDs.NeedsButton, true) as Button;
         mMoodletItemGrid = GetChildByID((uint)ControlIDs.MoodletItemGrid, true) as ItemGrid;
         mMoodletItemGrid.ItemClicked += OnMoodletClicked;

         mMoodMeterSizeReferenceWin = GetChildByID((uint)ControlIDs.MoodMeterSizeReferenceWin, true) as Window;
         mMoodMeterSizeReferenceWin.CreateTooltipCallbackFunction = CreateMoodMeterTooltip;
         // Full meter height in pixels, captured once from the layout.
         mMoodMeterFullHeight = mMoodMeterSizeReferenceWin.Area.Height;
         mMoodMeterBackgroundFillWin = GetChildByID((uint)ControlIDs.MoodMeterBackgroundFillWin, true) as Window;
         mMoodMeterForegroundFillWin = GetChildByID((uint)ControlIDs.MoodMeterForegroundFillWin, true) as Window;
         mMoodMeterSizeControlWin = GetChildByID((uint)ControlIDs.MoodMeterSizeControlWin, true) as Window;
         mMoodMeterGlowWin = GetChildByID((uint)ControlIDs.MoodMeterGlowWin, true) as Window;
         mMoodMeterSizeReferenceWin.MouseDown += OnMoodBarMouseDown;
         // Marker positions become fractions measured from the bottom: a marker whose top sits 60
         // pixels down a 200-pixel meter gives 1 - 60/200 = 0.7.
         mMoodMeterHalfwayMarker = 1.0f - GetChildByID((uint)ControlIDs.MoodMeterHalfwayMarkerWin, true).Area.TopLeft.y / mMoodMeterSizeReferenceWin.Area.Height;
         mMoodMeterBonusMarker = 1.0f - GetChildByID((uint)ControlIDs.MoodMeterBonusMarkerWin, true).Area.TopLeft.y / mMoodMeterSizeReferenceWin.Area.Height;

         mWishTooltipAnchorWin = GetChildByID((uint)ControlIDs.WishTooltipAnchorWin, true) as Window;
         mLifetimeWishTooltipAnchorWin = GetChildByID((uint)ControlIDs.LifetimeWishTooltipAnchorWin, true) as Window;
         mMoodletTooltipAnchorWin = GetChildByID((uint)ControlIDs.MoodletTooltipAnchorWin, true) as Window;
         mNoWishCoverUpWin = GetChildByID((uint)ControlIDs.NoWishCoverUpWin, true) as Window;
         mNoLifetimeWishCoverUpWinPet = GetChildByID((uint)ControlIDs.NoWishPetCoverUpWin, true) as Window;
         mNoLifetimeWishCoverUpWinRobot = GetChildByID((uint)ControlIDs.NoLifetimeWishCoverUpWinRobot, true) as Window;
         mNoWishCoverUpWinChildPet = GetChildByID((uint)ControlIDs.NoWishChildPetCoverUpWin, true) as Window;

         mQuestWindow = GetChildByID((uint)ControlIDs.QuestTrackerWindow, true);
         mQuestWindowInteractionButton = GetChildByID((uint)ControlIDs.QuestTrackerInteractionButton, true) as Button;
         mQuestWindowInteractionButton.Click += OnQuestTrackerInteractionClick;
         mQuestWindowTodoText = GetChildByID((uint)ControlIDs.QuestTrackerText, true) as Text;
         // The authored caption height becomes the minimum the quest text resizes to.
         mMinQuestWindowTextHeight = mQuestWindowTodoText.Area.Height;
         mTrackerToggleButton = GetChildByID((uint)ControlIDs.QuestTrackerToggleButton, true) as Button;
         // The toggle is hidden without ProductVersion.EP1 and also whenever the sim is not on
         // vacation; UpdateQuestTracker shows it again whenever any opportunity exists.
         if (!GameUtils.IsInstalled(ProductVersion.EP1))
         {
            mTrackerToggleButton.Visible = false;
         }
         if (!GameUtils.IsOnVacation())
         {
            mTrackerToggleButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Hud/SimDisplay:OppTracker");
            mTrackerToggleButton.Visible = false;
         }
         // Mirrors the static on/off state, which may carry over from an earlier panel.
         mTrackerToggleButton.Selected = QuestTrackerVisibility;
         mTrackerToggleButton.Click += OnToggleQuestTracker;

         mTrackerJournalButton = GetChildByID((uint)ControlIDs.QuestTrackerJournalButton, true) as Button;
         mTrackerJournalButton.Click += OnAdventureJournalOpen;
         // Without ProductVersion.EP1 the journal button is hidden and the interaction button
         // takes the narrower position.
         if (!GameUtils.IsInstalled(ProductVersion.EP1))
         {
            mTrackerJournalButton.Visible = false;
            mQuestWindowInteractionButton.Position = kQuestWindowInteractionButtonNoJournalButtonPosition;
         }

         mQuestTrackerPulseWindow = GetChildByID((uint)ControlIDs.QuestTrackerPulseWindow, true);

         mOppsModel = Responder.Instance.OpportunityTrackerModel;
         // The parameterless UpdateQuestTracker overload is the handler, so opportunity changes
         // may pulse the tracker.
         mOppsModel.OpportunitiesChanged += UpdateQuestTracker;
       
         // 8 serves as the starting phase, so the first OnLunarCycleUpdate with any other phase
         // redraws the icon.
         mLastMoonPhase = 8;
         mLunarCycleChangeWindow = GetChildByID((uint)ControlIDs.LunarCycleChangeEffect, true) as Window;
         mLunarCycleIcon = GetChildByID((uint)ControlIDs.LunarCycleIcon, true) as Window;
         // The lunar icon is shown and seeded with the current phase only when ProductVersion.EP7
         // is installed.
         if (GameUtils.IsInstalled(ProductVersion.EP7))
         {
            mLunarCycleIcon.Visible = true;
            OnLunarCycleUpdate((uint)World.GetLunarPhase());
         }

         mMagicMotiveBarWindow = GetChildByID((uint)ControlIDs.MagicMotiveBar, true) as Window;
         mMagicMotiveChangeWindow = GetChildByID((uint)ControlIDs.MagicMotiveChangeEffect, true) as Window;
         // The size windows are looked up inside the magic-motive bar, not across the whole panel.
         mMagicMotiveSizeReferenceWin = mMagicMotiveBarWindow.GetChildByID((uint)ControlIDs.MagicMotiveBarSizeReferenceWin, true);
         mMagicMotiveSizeControlWin = mMagicMotiveBarWindow.GetChildByID((uint)ControlIDs.MagicMotiveBarSizeControlWin, true);

         mJobTrackerWindow = GetChildByID((uint)ControlIDs.JobTrackerWindow, true);
         mJobTrackerWindowJobText = GetChildByID((uint)ControlIDs.JobTrackerText, true) as Text;
         mMinJobTrackerWindowTextHeight = mJobTrackerWindowJobText.Area.Height;
         mJobTrackerToggleButton = GetChildByID((uint)ControlIDs.JobTrackerToggleButton, true) as Button;
         mJobTrackerTaskItemGrid = GetChildByID((uint)ControlIDs.JobTrackerTaskItemGrid, true) as ItemGrid;
         // Task rows take no mouse input of their own.
         mJobTrackerTaskItemGrid.InternalGrid.IgnoreMouse = true;
         // With ActiveCareerInstalled the job tracker toggle is hidden, although its click handler
         // is still attached below.
         if (mHudModel.ActiveCareerInstalled)
         {
            mJobTrackerToggleButton.Visible = false;
         }
         mJobTrackerToggleButton.Click += OnToggleJobTracker;

         // Each subscription below is removed in Dispose, so adding one here needs a matching
         // removal there.
         mHudModel.SimChanged += OnSimChanged;
         mHudModel.SimAppearanceChanged += OnSimAppearanceChanged;
         mHudModel.SimMoodValueChanged += OnMoodValueChanged;
         mHudModel.SimMotivesChanged += OnMotivesChanged;
         mHudModel.SimMoodChanged += OnMoodChanged;
         mHudModel.SimBuffsChanged += OnBuffsChanged;
         mHudModel.SimNameChanged += OnSimNameChanged;
         mHudModel.CareerUpdated += UpdateJobTracker;
         mHudModel.JobTrackingUpdated += UpdateJobTracker;
         mHudModel.SimLotChanged += OnSimLotChanged;
         mHudModel.OccultUpdated += OnOccultChanged;
         mHudModel.MagicMotiveChanged += OnMagicMotiveChange;
         Responder.Instance.SimMinuteChanged += OnSimMinuteChanged;
         HudController.Instance.InfoStateChange += OnInfoStateChange;

         // The lunar handler is only subscribed when the moon icon is in use. It is removed in
         // Dispose.
         if (GameUtils.IsInstalled(ProductVersion.EP7))
         {
            mHudModel.LunarUpdate += OnLunarCycleUpdate;
         }

         // The dreams-and-promises model is created for this panel and destroyed in Dispose; a
         // null model leaves the wish area without model events.
         mDAPModel = Responder.Instance.CreateDreamsAndPromisesModel();
         if (mDAPModel != null)
         {
            mDAPModel.AddDream += OnAddDream;
            mDAPModel.RemoveDream += OnRemoveDream;
            mDAPModel.PromiseDream += OnPromiseDream;
            mDAPModel.RefreshAll += OnRefreshWishes;
            mDAPModel.BreakPromise += OnBreakPromise;
            mDAPModel.FulfillPromise += OnFulfillPromise;
            mDAPModel.VerifyUI += OnVerifyUI;
            // Handlers are attached before Init so anything the model raises during Init already
            // reaches this panel.
            mDAPModel.Init();
         }

         // Seasons
         if (GameUtils.IsInstalled(ProductVersion.EP8) && !GameUtils.IsOnVacation())
         {
            mSeasonIndicatorHolder = GetChildByID((uint)ControlIDs.SeasonsIndicatorHolder, true);
            mSeasonIndicatorHolder.CreateTooltipCallbackFunction = CreateSeasonTooltip;
            mSeasonIndicatorHolder.Visible = true;

            this.mCurrentSeasonWindow = null;

            this.mHudModel.SeasonTransitioned += this.UpdateSeason;
            this.UpdateSeason();

            this.UpdateTemperatureWaveType(this.mHudModel.GetTemperatureWaveType());
            this.mHudModel.TemperatureWaveChanged += this.OnTemperatureWaveChanged;
         }


         // The bust tooltip is built on demand from the current sim rather than stored as text.
         mBustWin.CreateTooltipCallbackFunction = CreateSimTooltip;
      }

      public override void Dispose()
      {
         // Releases the cache reference taken in Init.
         mHudModel.SimImageCache().ReleaseCacheReference();

         // Cancels the pending wish animation steps that these kill methods track before the model
         // handlers are removed.
         KillFulfillPromiseEffects();
         KillWishStagingAreaEffect();
         KillBrokenPromiseEffects();
         mHudModel.SimChanged -= OnSimChanged;
         mHudModel.SimAppearanceChanged -= OnSimAppearanceChanged;
         mHudModel.SimMoodValueChanged -= OnMoodValueChanged;
         mHudModel.SimMotivesChanged -= OnMotivesChanged;
         mHudModel.SimMoodChanged -= OnMoodChanged;
         mHudModel.SimBuffsChanged -= OnBuffsChanged;
         mHudModel.SimNameChanged -= OnSimNameChanged;
         mHudModel.CareerUpdated -= UpdateJobTracker;
         mHudModel.JobTrackingUpdated -= UpdateJobTracker;
         mHudModel.SimLotChanged -= OnSimLotChanged;
         mHudModel.OccultUpdated -= OnOccultChanged;
         mHudModel.MagicMotiveChanged -= OnMagicMotiveChange;
         mHudModel.LunarUpdate -= OnLunarCycleUpdate;
         Responder.Instance.SimMinuteChanged -= OnSimMinuteChanged;
         HudController.Instance.InfoStateChange -= OnInfoStateChange;
         mOppsModel.OpportunitiesChanged -= UpdateQuestTracker;

         if (mDAPModel != null)
         {
            // The model is shut down while its handlers are still attached, then detached and
            // handed back to Responder for destruction. mDAPModel is nulled so OnRefreshWishes
            // ignores late calls.
            mDAPModel.Shutdown();
            mDAPModel.AddDream -= OnAddDream;
            mDAPModel.RemoveDream -= OnRemoveDream;
            mDAPModel.PromiseDream -= OnPromiseDream;
            mDAPModel.RefreshAll -= OnRefreshWishes;
            mDAPModel.BreakPromise -= OnBreakPromise;
            mDAPModel.FulfillPromise -= OnFulfillPromise;
            mDAPModel.VerifyUI -= OnVerifyUI;
            mDAPModel = null;
            Responder.Instance.DestroyDreamsAndPromisesModel();
         }

         this.mHudModel.TemperatureWaveChanged -= this.OnTemperatureWaveChanged;
         this.mHudModel.SeasonTransitioned -= this.UpdateSeason;

         mHudModel = null;
         mDAPModel = null;
         // Cleared before base.Dispose so static members stop routing to this panel.
         sInstance = null;
         base.Dispose();
      }

      #endregion

      #region UI Callbacks

      private void OnExpandPanelsButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         // Toggles the info panels; if no sim is selected afterwards the button is deselected
         // directly through OnInfoStateChange.
         Navigation.Instance.ToggleVisible();
         if (mHudModel.GetCurrentSimInfo() == null)
         {
            // this can happen if a sim disappears while expanded.
            OnInfoStateChange(InfoState.None);
         }
      }

      private void OnInfoStateChange(InfoState state)
      {
         mExpandPanelsButton.Selected = !(state == InfoState.None);
      }

      private void OnBustWinMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
      {
         // Left and right presses capture the mouse to the bust so the matching release is
         // delivered here even if the pointer has moved off.
         if (eventArgs.MouseKey == MouseKeys.kMouseLeft || eventArgs.MouseKey == MouseKeys.kMouseRight)
         {
            UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
            eventArgs.Handled = true;
         }
      }

      private void OnBustWinMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
      {
         if (eventArgs.MouseKey == MouseKeys.kMouseLeft || eventArgs.MouseKey == MouseKeys.kMouseRight)
         {
            // Acts only if the bust still holds the capture, which means the press also started on
            // it.
            if (UIManager.GetCaptureTarget(InputContext.kICMouse) == sender)
            {
               SimInfo info = mHudModel.GetCurrentSimInfo();
               if (info != null)
               {
                  if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
                  {
                     // Center camera on sim
                     mHudModel.MoveCameraToSim(info.mGuid);

                     // Check if the camera changes zoom level
                     float prezoom = CameraController.GetZoom();
                     // Zoom is compared after the camera move. If the sim view's zoom is larger
                     // than the current zoom the zoom-out sound plays, if smaller the zoom-in
                     // sound plays, and nearly equal values play nothing.
                     float zoom = Responder.Instance.CameraModel.GetViewZoom(CameraView.SimView);
                     if (!MathUtils.IsSimilar(zoom, prezoom))
                     {
                        if (zoom > prezoom)
                        {
                           Audio.StartSound("ui_button_preset_zoom_out");
                        }
                        else
                        {
                           Audio.StartSound("ui_button_preset_zoom_in");
                        }
                     }
                  }
                  else if (eventArgs.MouseKey == MouseKeys.kMouseRight)
                  {
                     // Follow sim
                     mHudModel.AttachCameraToSim(info.mGuid);
                  }
               }

               // Capture is released even when no sim is selected.
               UIManager.ReleaseCapture(InputContext.kICMouse, sender);
               eventArgs.Handled = true;
            }
         }
      }

      private void OnAdventureJournalOpen(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         // The journal is opened from a one-shot simulator task rather than inside the click
         // handler.
         Simulator.AddObject(new OneShotFunctionTask(ShowAdventureJournal));
         eventArgs.Handled = true;
      }
      private void ShowAdventureJournal()
      {
         AdventureJournalDialog.Show();
      }

      private void OnToggleQuestTracker(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         // Writes the static directly instead of through QuestTrackerVisibility and refreshes with
         // flashing off, so the user's own toggle never pulses the tracker.
         sShowQuestTracker = eventArgs.ButtonSelected;
         UpdateQuestTracker(false);
         eventArgs.Handled = true;
      }

      private void OnQuestTrackerInteractionClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         if(sender.Tag is int)
         {
            // The Tag is the opportunity index that UpdateQuestTracker stored on this button.
            int oppIndex = (int)sender.Tag;
            if (mOppsModel.TriggerInteraction(oppIndex) == PushInteractionErrorCode.TooManyInteractions)
            {
               // The greyed-out tooltip is anchored at the button's bottom-left corner, converted
               // to screen space.
               Rect myPos = sender.Area;
               Vector2 tooltipPoint = new Vector2(myPos.TopLeft.x, sender.Area.BottomRight.y);
               mHudModel.ShowGreyedOutTooltip("Gameplay/Abstracts/GameObject:TooManyInteractions", sender.WindowToScreen(tooltipPoint));
            }
         }
         eventArgs.Handled = true;       
      }

      private void OnToggleJobTracker(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         // Clicking hides the tracker: mShowJobTracker is cleared whatever the button state, and a
         // job-lot arrival or the JobTrackerVisibility setter turns it back on.
         mShowJobTracker = false;
         UpdateJobTracker();
      }

      #endregion //UI Callbacks

      #region SimInfo Callbacks

      private void OnSimMinuteChanged()
      {
         // Moodlet countdowns are refreshed every sim minute without rebuilding the grid.
         UpdateMoodletTimeouts();
      }

      private void OnMoodValueChanged(SimInfo info)
      {
         // Events for sims other than the selected one are ignored.
         if (info != null && info == mHudModel.GetCurrentSimInfo())
         {
            UpdateMoodBar(info);
         }
      }

      private void OnMotivesChanged(SimInfo info)
      {
         // Runs only while the magic-motive bar is shown; UpdateMagicMotiveBar makes it visible
         // and then calls this directly.
         if (info != null && mMagicMotiveBarWindow.Visible)
         {
            float magicmotiveMin = -100f;
            float magicmotiveDivisor = 0.005f;

            //Update size control
            Rect r = mMagicMotiveSizeControlWin.Area;
            // Maps the motive onto a width fraction: (value + 100) * 0.005, so -100 gives 0, 0
            // gives 0.5 and 100 gives 1. The size window keeps its left edge, and its right edge
            // moves to that fraction of the reference width.
            float newX = (info.OccultInfo.MagicMotiveValue - magicmotiveMin) * magicmotiveDivisor;
            r.Set(r.TopLeft.x, r.TopLeft.y, r.TopLeft.x + newX * mMagicMotiveSizeReferenceWin.Area.Width, r.BottomRight.y);
            mMagicMotiveSizeControlWin.Area = r;

            // A flash requested by OnMagicMotiveChange shows the change effect for 3 seconds
            // before OnMagicMotiveChangeFinish hides it.
            if (mFlashMagicMotiveBar)
            {
               mMagicMotiveChangeWindow.Visible = true;
               Simulator.AddObject(new OneShotFunctionTask(OnMagicMotiveChangeFinish, StopWatch.TickStyles.Seconds, 3f));
               mFlashMagicMotiveBar = false;
            }
         }
      }

      private void OnMagicMotiveChange()
      {
         mFlashMagicMotiveBar = true;
      }

      private void OnMagicMotiveChangeFinish()
      {
         mMagicMotiveChangeWindow.Visible = false;
      }

      private void OnMoodChanged(SimInfo info)
      {
         if (info != null && info == mHudModel.GetCurrentSimInfo())
         {
            // Bust and tooltip are rebuilt only on a real mood change, and the bust keeps its
            // current image as the placeholder while the new thumbnail loads.
            if (mMood != info.mMood)
            {
               mMood = info.mMood;
               UpdateSimBust(true);
               UpdateMoodTooltip();
            }
         }
      }

      private void OnMoodBarMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
      {
         // A Ctrl-click with cheats enabled steps the sim to the next mood state.
         if ((eventArgs.Modifiers & Modifiers.kModifierMaskControl) != 0 && mHudModel.CheatsEnabled)
         {
            mHudModel.NextMoodState();
         }
      }

      private void OnBuffsChanged(SimInfo info)
      {
         if (info != null && info == mHudModel.GetCurrentSimInfo())
         {
            PopulateBuffGrid(info);
         }
      }

      private Tooltip CreateSimTooltip(Vector2 mousePos, WindowBase parent, ref Vector2 tooltipPosition)
      {
         // Tooltip offsets are -20 and -50. With ProductVersion.EP9 and a selected sim the
         // influence tooltip is used; the three influence values start at -1 and the HUD model
         // fills them by reference.
         SimInfo simInfo = mHudModel.GetCurrentSimInfo();
         float xOffset = -20.0f;
         float yOffset = -50.0f;

         if (GameUtils.IsInstalled(ProductVersion.EP9) && simInfo != null)
         {
            int influenceLevel = -1, activeInfluenceMaximum = -1, activeInfluenceMinimum = -1;
            mHudModel.GetCurrentSimInfluence(simInfo, ref influenceLevel, ref activeInfluenceMaximum, ref activeInfluenceMinimum );

            return InfluentialCelebrityTooltip.CreateTooltipWithOffset(parent, ref tooltipPosition, simInfo, influenceLevel, activeInfluenceMaximum, activeInfluenceMinimum, xOffset, yOffset);
         }
         else
         {
            // Also reached with a null simInfo, which is passed on unchanged.
            return CelebrityTooltip.CreateTooltipWithOffset(parent, ref tooltipPosition, simInfo, xOffset, yOffset);
         }
      }

      #endregion

      #region Model Callbacks

      private void OnSimChanged(SimIFace.ObjectGuid objectGuid)
      {
         // Animations still running belong to the previous sim's wish windows, so they are cut off
         // before anything is redrawn.
         KillWishStagingAreaEffect();
         KillFulfillPromiseEffects();
         KillBrokenPromiseEffects();

         SimInfo simInfo = mHudModel.GetCurrentSimInfo();
         // With a valid sim the stored mood value is reset to the sentinel, so UpdateMoodBar
         // redraws even if the new sim has the same value as the last one. The bust is rebuilt
         // with the cache placeholder rather than the old sim's image.
         if (simInfo != null && objectGuid != SimIFace.ObjectGuid.InvalidObjectGuid)
         {
            mMoodValue = kBadMoodValue;
            mSimGuid = objectGuid;
            mMood = simInfo.mMood;

            UpdateWishArea();
            UpdateMoodBar(simInfo);
            UpdateMagicMotiveBar(simInfo);
            UpdateSimBust(false);
            UpdateMoodTooltip();
            PopulateBuffGrid(simInfo);
            UpdateQuestTracker(false);
            UpdateJobTracker();
         }
         else
         {
            // UpdateMoodBar does nothing for null. The bust is hidden and the GUID cleared, so
            // UpdateSimBust keeps the bust hidden until a valid sim arrives.
            UpdateMoodBar(null);
            mBustWin.Visible = false;
            mSimGuid = SimIFace.ObjectGuid.InvalidObjectGuid;
         }
      }

      private void OnSimNameChanged(SimIFace.ObjectGuid objectGuid)
      {
         // The sim is looked up by the event's GUID, and its name becomes the bust's tooltip text.
         SimInfo simInfo = mHudModel.GetSimInfo(objectGuid);
         if (simInfo != null)
         {
            mBustWin.TooltipText = simInfo.mName;
         }
      }

      private void OnLunarCycleUpdate(uint moonPhase)
      {
         // Redraws only on a phase change: phase p selects image MoonPhase{p} and localized key
         // MoonString{p+1}, so phase 0 uses MoonPhase0 and MoonString1. A positive count of days
         // until the full moon adds a second line.
         if (moonPhase != mLastMoonPhase)
         {
            string iconName = "MoonPhase" + moonPhase;
            mLunarCycleIcon.SetImage(iconName);
            string tooltipKey =  "UI/LunarCycle:MoonString" + (moonPhase+1);
            mLunarCycleIcon.TooltipText = Responder.Instance.LocalizationModel.LocalizeString(tooltipKey);
            int daysUntilFullMoon = World.GetNumDaysUntilFullMoon();
            if (daysUntilFullMoon > 0)
            {
               mLunarCycleIcon.TooltipText += "\n";
               mLunarCycleIcon.TooltipText += Responder.Instance.LocalizationModel.LocalizeString("UI/LunarCycle:NextFullMoon", daysUntilFullMoon);
            }

            // Shows the change effect for 0.4 seconds before OnMoonChangeInFinish hides it.
            mLunarCycleChangeWindow.Visible = true;
            Simulator.AddObject(new OneShotFunctionTask(OnMoonChangeInFinish, StopWatch.TickStyles.Seconds, 0.4f));
            mLastMoonPhase = moonPhase;
         }
      }

      private void OnMoonChangeInFinish()
      {
         mLunarCycleChangeWindow.Visible = false;
      }

      private void OnSimAppearanceChanged(SimIFace.ObjectGuid objectGuid)
      {
         SimInfo simInfo = mHudModel.GetCurrentSimInfo();
         // Only the selected sim counts. The wish area is refreshed too because its cover-ups
         // depend on the sim's kind, traits and age.
         if (simInfo != null && simInfo.mGuid == objectGuid)
         {
            if (mMood != simInfo.mMood)
            {
               mMood = simInfo.mMood;
               UpdateMoodTooltip();
            }
            UpdateWishArea();
            UpdateSimBust(true);
         }
      }

      private void OnSimLotChanged(ulong lotID, bool isHome)
      {
         // Arriving on a job lot opens a hidden job tracker; a tracker that is already shown is
         // left alone.
         if (mHudModel.SimOnJobLot && !mShowJobTracker)
         {
            mShowJobTracker = true;
            UpdateJobTracker();
         }
      }

      #endregion //SimInfo Callbacks

      private void OnMoodletClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
      {
         // Only left clicks act; the cell's tag is the IBuff stored by PopulateBuffGrid.
         if (itemClicked.mButton == MouseKeys.kMouseLeft)
         {
            IBuff buff = itemClicked.mTag as IBuff;
            if (buff != null)
            {
               if ((itemClicked.mModifiers & Modifiers.kModifierMaskControl) != 0 && mHudModel.CheatsEnabled)
               {
                  // remove the buff
                  mHudModel.RemoveBuff(buff);
               }
               else
               {
                  // Try to solve the buff
                  if (mHudModel.TrySolveBuff(buff))
                  {
                     Audio.StartSound("ui_queue");
                  }
               }
            }

         }
      }

      private void OnOccultChanged()
      {
         // The sim info is refreshed with the MotivesChange context before the bar's visibility
         // and fill are recomputed from it.
         SimInfo simInfo = mHudModel.GetCurrentSimInfo();
         mHudModel.UpdateSimInfo(simInfo, SimUpdateContext.MotivesChange);
         UpdateMagicMotiveBar(simInfo);
      }

      private void OnAddDream(IDreamAndPromise dream)
      {
         // Duplicate dreams are ignored, and the gold border is set for the incoming dream
         // straight away.
         if (!mStagingAreaDreams.Contains(dream))
         {
            mWishStagingGoldBorder.Visible = dream.IsMajorWish;
            
            mStagingAreaDreams.Add(dream);

            // While an animation runs, the dream is only queued; a running entrance animation
            // still shows it if it arrives before step 3 picks the last entry.
            if (!mbWishStagingAreaEffectInProgress)
            {
               PlayStagingAreaEntranceEffectStep(1);
            }

            Audio.StartSound("ui_dream_open");
         }
      }

      /// <summary>
      /// Four-step entrance animation in which each step schedules the next as a one-shot task.
      /// Step 1 hides the old dream and waits its fade time d. Step 2 shows the glow and waits d/2,
      /// step 3 shows the newest dream and waits d/2, and step 4 hides the glow and clears the
      /// in-progress flag. The new dream appears 1.5d after step 1 when an old one was shown, or
      /// d/2 after it when the staging area was empty.
      /// </summary>
      private void PlayStagingAreaEntranceEffectStep(object stepObj)
      {
         int step = (int)stepObj;
         switch (step)
         {
            // Shrink the old dream or nothing, if there's no dream there
            case 1:
               mbWishStagingAreaEffectInProgress = true;
               // With no dream shown, step 1 skips the shrink and runs step 2 at once.
               if (mCurrentStagingAreaIndex != -1)
               {
                  mWishStagingAreaButtonFadeEffect.Duration = mStagingAreaEffectDuration;
                  mWishStagingAreaButtonInflateEffect.Scale = 1;

                  mWishStagingAreaButton.Visible = false;
                  mWishStagingAreaOneShotTask = Simulator.AddObject(new OneShotFunctionWithParams(PlayStagingAreaEntranceEffectStep, 2, StopWatch.TickStyles.Seconds, mWishStagingAreaButtonFadeEffect.Duration));
               }
               else
               {
                  PlayStagingAreaEntranceEffectStep(2);
               }
               break;
            // Start glow pulse-inflate
            case 2:
               mWishStagingAreaGlowInflateEffect.Scale = mStagingAreaEffectScale;
               mWishStagingAreaGlowFadeEffect.Duration = mStagingAreaEffectDuration;
               mWishStagingAreaGlowWin.Visible = true;
               mWishStagingAreaOneShotTask = Simulator.AddObject(new OneShotFunctionWithParams(PlayStagingAreaEntranceEffectStep, 3, StopWatch.TickStyles.Seconds, mWishStagingAreaGlowFadeEffect.Duration / 2f));
               break;
            // Grow the new dream
            case 3:
               mWishStagingAreaButtonFadeEffect.Duration = mStagingAreaEffectDuration;
               mWishStagingAreaButtonInflateEffect.Scale = mStagingAreaEffectScale;
               // The newest dream, which is always the last in the list, becomes current.
               mCurrentStagingAreaIndex = mStagingAreaDreams.Count - 1;
               RefreshStagingAreaCurrent();
               mWishStagingAreaOneShotTask = Simulator.AddObject(new OneShotFunctionWithParams(PlayStagingAreaEntranceEffectStep, 4, StopWatch.TickStyles.Seconds, mWishStagingAreaButtonFadeEffect.Duration / 2f));
               break;
            // Finish the glow pulse
            case 4:
               mWishStagingAreaGlowInflateEffect.Scale = mStagingAreaEffectScale;
               mWishStagingAreaGlowFadeEffect.Duration = mStagingAreaEffectDuration;
               mWishStagingAreaGlowWin.Visible = false;

               // The flag is cleared before RefreshStagingAreaCurrent so that call resets the
               // button's effects to their idle settings.
               mbWishStagingAreaEffectInProgress = false;

               UpdateStagingAreaArrows();
               RefreshStagingAreaCurrent();

               // No task is pending after the last step, so a later kill has nothing to destroy.
               mWishStagingAreaOneShotTask = SimIFace.ObjectGuid.InvalidObjectGuid;
               break;
         }
      }

      private void KillWishStagingAreaEffect()
      {
         // Only a running animation with a pending step is torn down. Effects are zeroed so the
         // hides below happen without animating, and the staging button is left hidden for the
         // caller to refresh.
         if (mbWishStagingAreaEffectInProgress)
         {
            if (mWishStagingAreaOneShotTask != SimIFace.ObjectGuid.InvalidObjectGuid)
            {
               Simulator.DestroyObject(mWishStagingAreaOneShotTask);
               mWishStagingAreaGlowFadeEffect.Duration = 0;
               mWishStagingAreaButtonFadeEffect.Duration = 0;
               mWishStagingAreaGlowInflateEffect.Scale = 1;
               mWishStagingAreaButtonInflateEffect.Scale = 1;
               (mWishStagingAreaSmokeFlareWin.EffectList[1] as FadeEffect).Duration = 0;
               mWishStagingAreaGlowWin.Visible = false;
               mWishStagingAreaButton.Visible = false;
               mWishStagingAreaSmokeFlareWin.Visible = false;
               mWishStagingAreaOneShotTask = SimIFace.ObjectGuid.InvalidObjectGuid;
            }

            mbWishStagingAreaEffectInProgress = false;
         }
      }

      /// <summary>
      /// Declined-dream animation in four timed steps: smoke flare in, staging button hidden after
      /// the smoke fade time s, smoke out 0.2 seconds later, and after another s the newest
      /// remaining dream is shown. The total is 2s + 0.2 seconds, so a 0.5-second fade gives 1.2
      /// seconds.
      /// </summary>
      private void PlayDeclinedPromiseEffectStep(object stepObj)
      {
         int step = (int)stepObj;

         Window smokeWin = mWishStagingAreaSmokeFlareWin;
         // On the smoke window, index 1 is the fade effect; on the button, index 0 is the inflate
         // effect.
         FadeEffect smokeFlareFadeEffect = smokeWin.EffectList[1] as FadeEffect;
         WindowBase buttonWin = mWishStagingAreaButton;
         InflateEffect buttonInflate = buttonWin.EffectList[0] as InflateEffect;
         
         switch (step)
         {
            // Only one of these two effects should be visible at a given time
            case 1:
               mbWishStagingAreaEffectInProgress = true;

               smokeFlareFadeEffect.Duration = mSmokeFlareFadeEffectDuration;
               smokeWin.Visible = true;
               mWishStagingAreaOneShotTask = Simulator.AddObject(new OneShotFunctionWithParams(PlayDeclinedPromiseEffectStep, 2, StopWatch.TickStyles.Seconds, mSmokeFlareFadeEffectDuration));
               break;

            // Remove the dream from the screen
            case 2:
               buttonInflate.Scale = 1;
               buttonWin.Visible = false;
               mWishStagingAreaOneShotTask = Simulator.AddObject(new OneShotFunctionWithParams(PlayDeclinedPromiseEffectStep, 3, StopWatch.TickStyles.Seconds, 0.2f));
               break;

            // Fade out the smoke
            case 3:
               smokeFlareFadeEffect.Duration = mSmokeFlareFadeEffectDuration;
               smokeWin.Visible = false;
               mWishStagingAreaOneShotTask = Simulator.AddObject(new OneShotFunctionWithParams(PlayDeclinedPromiseEffectStep, 4, StopWatch.TickStyles.Seconds, mSmokeFlareFadeEffectDuration));
               break;

            // Show the new (highest-priority) dream in the staging area
            case 4:
               buttonInflate.Scale = mStagingAreaEffectScale;
               mWishStagingAreaOneShotTask = SimIFace.ObjectGuid.InvalidObjectGuid;
               mbWishStagingAreaEffectInProgress = false;
               // Shows the last dream in the list, or nothing if the list is now empty, because
               // RefreshStagingAreaCurrent treats -1 as no dream.
               mCurrentStagingAreaIndex = mStagingAreaDreams.Count - 1;
               RefreshStagingAreaCurrent();
               UpdateStagingAreaArrows();
               smokeWin.Tag = null;
               break;
         }
      }

      private void OnRemoveDream(IDreamAndPromise dream)
      {
         // IndexOf is taken before the removal so it can be compared with the current index.
         int dreamIndex = mStagingAreaDreams.IndexOf(dream);
         if (dreamIndex != -1)
         {
            mStagingAreaDreams.Remove(dream);
            // Removing the shown dream plays the declined animation, which selects the newest
            // dream when it ends; if another animation is already running, nothing more is done
            // here.
            if (mCurrentStagingAreaIndex == dreamIndex)
            {
               if (!mbWishStagingAreaEffectInProgress)
               {
                  PlayDeclinedPromiseEffectStep(1);
               }
            }
            else
            {
               // Removing some other dream keeps the index unless it falls out of range, where it
               // resets to 0, or to -1 once the list is empty. Example: dreams [A, B, C] showing
               // A; removing C gives [A, B] and A stays shown.
               if ((mCurrentStagingAreaIndex < 0) || (mCurrentStagingAreaIndex >= mStagingAreaDreams.Count))
               {
                  mCurrentStagingAreaIndex = 0;
               }

               if (mStagingAreaDreams.Count == 0)
               {
                  mCurrentStagingAreaIndex = -1;
               }

               RefreshStagingAreaCurrent();
            }

            // Arrows are updated in both branches because the count changed.
            UpdateStagingAreaArrows();
         }
      }

      private void OnPromiseDream(IDreamAndPromise dream)
      {
         int dreamIndex = mStagingAreaDreams.IndexOf(dream);
         if (dreamIndex != -1)
         {
            // A promised dream leaves the staging area without an animation of its own; the zoop
            // started by AcceptDream covers its visuals.
            mStagingAreaDreams.Remove(dream);

            if (mCurrentStagingAreaIndex == dreamIndex)
            {
               // The index is kept, so the next dream slides into view. With [A, B, C] showing B,
               // promising B gives [A, C] and index 1 shows C; promising C from index 2 leaves
               // index 2 out of range, so it wraps to 0 and shows A.
               if ((mCurrentStagingAreaIndex < 0) || (mCurrentStagingAreaIndex >= mStagingAreaDreams.Count))
               {
                  mCurrentStagingAreaIndex = 0;
               }

               if (mStagingAreaDreams.Count == 0)
               {
                  mCurrentStagingAreaIndex = -1;
               }

               RefreshStagingAreaCurrent();
            }

            UpdateStagingAreaArrows();
         }
      }

      private void OnRefreshWishes(IDreamAndPromise[] promises, List<IDreamAndPromise> dreams)
      {
         // Ignored once Dispose has cleared the model.
         if (mDAPModel == null)
         {
            return;
         }

         // The dream on display is remembered by reference so it stays shown if the new list still
         // holds it.
         IDreamAndPromise currentDream = null;
         if ((mCurrentStagingAreaIndex >= 0) && (mCurrentStagingAreaIndex < mStagingAreaDreams.Count))
         {
            currentDream = mStagingAreaDreams[mCurrentStagingAreaIndex];
         }
         // The field now refers to the caller's list object itself.
         mStagingAreaDreams = dreams;
         mCurrentStagingAreaIndex = -1;
         if (currentDream != null)
         {
            int newCurrentDreamIndex = mStagingAreaDreams.IndexOf(currentDream);
            if (newCurrentDreamIndex != -1)
            {
               mCurrentStagingAreaIndex = newCurrentDreamIndex;
            }
         }
         
         // If the old dream is gone the first dream is shown, and an empty list leaves -1.
         if ((mStagingAreaDreams.Count > 0) && (mCurrentStagingAreaIndex == -1))
         {
            mCurrentStagingAreaIndex = 0;
         }

         RefreshStagingAreaCurrent();
         UpdateStagingAreaArrows();

         bool setLifetimeWish = false;
         // Index 0 of promises is the lifetime wish and indices 1 onward map to slots 0 onward,
         // the same layout OnVerifyUI builds. When the model's major-wish entry is set, the frame
         // shows promises[0], and the completed plaque is hidden with a quick 0.1-second, scale-1
         // effect.
         if (promises[mDAPModel.MajorWishIndex] != null)
         {
            SetWishIcon(mWishLifetimeFrameWin, promises[0]);
            mWishLifetimeFrameWin.Visible = true;

            InflateEffect plaqueInflateEffect = mWishLifetimeCompletedPlaqueWin.EffectList[0] as InflateEffect;
            plaqueInflateEffect.Scale = 1.0f;
            plaqueInflateEffect.Duration = 0.1f;
            mWishLifetimeCompletedPlaqueWin.Visible = false;

            setLifetimeWish = true;
         }

         // Slots without a promise get a null Tag, which NextEmptyDreamSlot reads as free.
         for (int i = 1; i < promises.Length; i++)
         {
            Button slot = mWishSlotButtons[i - 1];
            if (slot != null)
            {
               if (promises[i] != null)
               {
                  SetWishIcon(slot, promises[i]);
                  slot.Selected = promises[i].IsHelperDream;
                  slot.Visible = true;
               }
               else
               {
                  slot.Tag = null;
                  slot.Visible = false;
               }
            }
         }

         // With no active lifetime promise, a completed lifetime wish is shown with its plaque;
         // otherwise the frame is cleared, which also frees it for accepting a major wish.
         if (!setLifetimeWish)
         {
            ISimDescription simDesc = mHudModel.GetSimDescription();
            if (simDesc != null && (simDesc.LifetimeWishNode != null && simDesc.HasCompletedLifetimeWish))
            {
               // Any fulfill animation on the frame is cut off first so its pending steps cannot
               // change the frame afterwards.
               KillFulfillEffect(mWishLifetimeFrameWin);
               SetWishIcon(mWishLifetimeFrameWin, simDesc.LifetimeWishNode);
               mWishLifetimeFrameWin.Visible = true;

               InflateEffect plaqueInflateEffect = mWishLifetimeCompletedPlaqueWin.EffectList[0] as InflateEffect;
               plaqueInflateEffect.Scale = 1.0f;
               plaqueInflateEffect.Duration = 0.1f;
               mWishLifetimeCompletedPlaqueWin.Visible = true;

               setLifetimeWish = true;
            }
            else
            {
               mWishLifetimeFrameWin.Tag = null;
               mWishLifetimeFrameWin.Visible = false;

               InflateEffect plaqueInflateEffect = mWishLifetimeCompletedPlaqueWin.EffectList[0] as InflateEffect;
               plaqueInflateEffect.Scale = 1.0f;
               plaqueInflateEffect.Duration = 0.1f;
               mWishLifetimeCompletedPlaqueWin.Visible = false;
            }
         }
      }

      private void RefreshStagingAreaCurrent()
      {
         // While idle, the button's inflate and fade are neutralized (scale 1, duration 0) so
         // showing or hiding it below is instant; during an animation the animation's settings are
         // kept.
         if (!mbWishStagingAreaEffectInProgress)
         {
            mWishStagingAreaButtonInflateEffect.Scale = 1;
            mWishStagingAreaButtonFadeEffect.Duration = 0;
         }
         
         // An out-of-range index clears the Tag, so clicks and tooltips on the staging button find
         // no dream.
         if (mCurrentStagingAreaIndex < 0 || mCurrentStagingAreaIndex >= mStagingAreaDreams.Count)
         {
            mWishStagingAreaButton.Tag = null;
            mWishStagingGoldBorder.Visible = false;
            mWishStagingAreaButton.Visible = false;
         }
         else
         {
            SetWishIcon(mWishStagingAreaButton, mStagingAreaDreams[mCurrentStagingAreaIndex]);
            mWishStagingAreaButton.Selected = mStagingAreaDreams[mCurrentStagingAreaIndex].IsHelperDream;
            mWishStagingGoldBorder.Visible = mStagingAreaDreams[mCurrentStagingAreaIndex].IsMajorWish;
            mWishStagingAreaButton.Visible = true;
         }
      }

      private void UpdateStagingAreaArrows()
      {
         // Paging needs at least two dreams.
         if (mStagingAreaDreams.Count <= 1)
         {
            mWishStagingAreaPageLeftButton.Visible = false;
            mWishStagingAreaPageRightButton.Visible = false;
         }
         else
         {
            mWishStagingAreaPageLeftButton.Visible = true;
            mWishStagingAreaPageRightButton.Visible = true;
         }
      }

      private void OnStagingAreaPageButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
      {
         // A click during an animation first skips to its end, where the newest dream is current.
         if (mbWishStagingAreaEffectInProgress)
         {
            KillWishStagingAreaEffect();
            mCurrentStagingAreaIndex = mStagingAreaDreams.Count - 1;
            UpdateStagingAreaArrows();
         }

         // Moves one step with wrap-around, where left adds Count - 1, which equals -1 modulo
         // Count. With 3 dreams at index 0, left gives (0 + 2) % 3 = 2 and right gives 1. The
         // arrows are shown only with two or more dreams.
         mCurrentStagingAreaIndex = (mCurrentStagingAreaIndex + ((sender == mWishStagingAreaPageLeftButton) ? mStagingAreaDreams.Count - 1 : 1)) % mStagingAreaDreams.Count;
         RefreshStagingAreaCurrent();
      }

      private void SetWishIcon(WindowBase mainWin, IDreamAndPromise wish)
      {
         // The Tag is the link the other methods use to learn which wish a window holds.
         mainWin.Tag = wish;

         // Children 5, 6 and 7 are optional flares for midlife-crisis, teen mood-swing and holiday
         // dreams; windows without them skip that step.
         Window flareWin = mainWin.GetChildByID(5, false) as Window;
         if (flareWin != null)
         {
            flareWin.Visible = wish.IsMLCrisisDream;
         }

         flareWin = mainWin.GetChildByID(6, false) as Window;
         if (flareWin != null)
         {
            flareWin.Visible = wish.IsTeenMoodSwingDream;
         }

         flareWin = mainWin.GetChildByID(7, false) as Window;
         if (flareWin != null)
         {
            flareWin.Visible = wish.IsHolidayDream;
         }

         // The icon child 1 and its color child 2 receive the wish images.
         Window imageWin = mainWin.GetChildByID(1, false) as Window;
         if (imageWin != null)
         {
            Window colorWin = imageWin.GetChildByID(2, false) as Window;
            UIUtils.SetWishIcons(wish, imageWin, colorWin);
         }
      }

      private void OnWishStagingAreaMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
      {
         // Consumes the press; all of the behavior happens on release.
         eventArgs.Handled = true;
      }
      
      private void OnWishStagingAreaMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
      {
         // A click during an animation completes it at once so the click acts on the newest dream.
         if (mbWishStagingAreaEffectInProgress)
         {
            KillWishStagingAreaEffect();
            mCurrentStagingAreaIndex = mStagingAreaDreams.Count - 1;
            RefreshStagingAreaCurrent();
            UpdateStagingAreaArrows();
         }

         IDreamAndPromise dream = sender.Tag as IDreamAndPromise;
         if (dream != null)
         {
            if (eventArgs.MouseKey == MouseKeys.kMouseRight)
            {
               // Decline the current dream using right click.
               if (!dream.IsMajorWish && dream.IsOneOffDream)
               {
                  // Non-major one-off dreams cannot be declined; the greyed tooltip appears at the
                  // wish anchor's bottom-left in screen space.
                  Vector2 tooltipPoint = mWishTooltipAnchorWin.Parent.WindowToScreen(new Vector2(mWishTooltipAnchorWin.Area.TopLeft.x, mWishTooltipAnchorWin.Area.BottomRight.y));
                  Responder.Instance.HudModel.ShowGreyedOutTooltip("Gameplay/Tutorial:CancelWish", tooltipPoint);
               }
               else
               {
                  // Only the model is notified here; no staging-area state changes in this
                  // handler.
                  mDAPModel.DreamRemoved(dream);
                  Audio.StartSound("ui_dream_deny");
               }
            }
            else if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
               // Accept the current dream using double click.
               if ((!dream.IsMajorWish && NextEmptyDreamSlot() != -1) ||
                   (dream.IsMajorWish && mWishLifetimeFrameWin.Tag == null))
               {
                  // Accepting needs a free slot for a normal dream or an empty lifetime frame for
                  // a major one. Child lifetime wishes, and midlife-crisis dreams when the model
                  // asks for a prompt, go through confirmation dialogs on one-shot tasks; others
                  // are accepted at once.
                  if (mDAPModel.IsLifetimeWishForChild(dream))
                  {
                     Simulator.AddObject(new OneShotFunctionWithParams(ShowDreamAcceptDialog, dream));
                  }
                  else if (dream.IsMLCrisisDream && mDAPModel.ShouldShowMidlifeCrisisPromisePrompt())
                  {
                     Simulator.AddObject(new OneShotFunctionWithParams(ShowMidlifeCrisisDreamAcceptDialog, dream));
                  }
                  else
                  {
                     AcceptDream(dream);
                  }
               }
               else 
               {
                  // If either no dream slots are available or the lifetime wish slot is occupied
                  Vector2 tooltipPoint = mWishTooltipAnchorWin.Parent.WindowToScreen(new Vector2(mWishTooltipAnchorWin.Area.TopLeft.x, mWishTooltipAnchorWin.Area.BottomRight.y));
                  Responder.Instance.HudModel.ShowGreyedOutTooltip("Ui/Tooltip/HUD/SimDisplay/Wish:WishSlotsFull", tooltipPoint);
               }
            }
         }
         eventArgs.Handled = true;
      }

      private int NextEmptyDreamSlot()
      {
         for (int i = 0; i < mWishSlotButtons.Length; i++)
         {
            Button slot = mWishSlotButtons[i];
            // An int Tag means the slot is mid-animation, so it counts as free. Returns the lowest
            // free index, or -1 when all four slots hold promises.
            if (slot.Tag == null || slot.Tag is int)
            {
               return i;
            }
         }

         return -1;
      }

      private void ShowDreamAcceptDialog(object dreamObj)
      {
         // Runs on a one-shot task with the dream passed as object; anything else is ignored, and
         // the dream is accepted only if the dialog returns true.
         IDreamAndPromise dream = dreamObj as IDreamAndPromise;
         if (dream != null)
         {
            string caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/Dreams:Accept", dream.Name);
            if (AcceptCancelDialog.Show(caption))
            {
               AcceptDream(dream);
            }
         }
      }

      private void ShowMidlifeCrisisDreamAcceptDialog(object dreamObj)
      {
         IDreamAndPromise dream = dreamObj as IDreamAndPromise;
         if (dream != null)
         {
            string caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/Dreams:MidLifeCrisisDreamAccept", dream.Name);
            if (AcceptCancelDialog.Show(caption))
            {
               AcceptDream(dream);
            }
         }
      }

      /// <summary>
      /// Order matters here. BeginDreamZoop must run while the dream is still in the staging list
      /// and before AddPromise fills the slot, so both pick the same free slot from
      /// NextEmptyDreamSlot. The model is notified last.
      /// </summary>
      private void AcceptDream(IDreamAndPromise dream)
      {
         BeginDreamZoop(dream);
         AddPromise(dream);

         mDAPModel.DreamPromised(dream);
         Audio.StartSound("ui_dream_confirm");
      }

      private void BeginDreamZoop(IDreamAndPromise dream)
      {
         int nextEmptySlot = NextEmptyDreamSlot();
         // Only a dream still offered in the staging area flies. Its target is the lifetime frame
         // or the next free slot, the same one AddPromise will fill.
         if (mStagingAreaDreams.Contains(dream))
         {
            if ((!dream.IsMajorWish && nextEmptySlot >= 0 && nextEmptySlot < mWishSlotButtons.Length) ||
                (dream.IsMajorWish && mWishLifetimeFrameWin.Tag == null))
            {
               WindowBase zoopTo = dream.IsMajorWish ? (WindowBase)mWishLifetimeFrameWin : (WindowBase)mWishSlotButtons[nextEmptySlot];

               // Leftover fulfill animation on the target is cut off; KillBrokenPromiseEffect also
               // hides the slot and shows its icon, and AddPromise makes the slot visible again.
               KillFulfillEffect(zoopTo);
               // don't kill broken promise effects, because they need to fully finish
               if (!dream.IsMajorWish)
               {
                  KillBrokenPromiseEffect(zoopTo);
               }

               // Start and end points are the screen positions of the two icon windows' origins.
               Vector2 from = mWishStagingAreaButton.GetChildByID(1, false).WindowToScreen(Vector2.Zero);
               Vector2 to = zoopTo.GetChildByID(1, false).WindowToScreen(Vector2.Zero);
               UIImage target = ((mWishStagingAreaButton.GetChildByID(1, false) as Window).Drawable as ImageDrawable).Image;
               UIImage source = ((mWishStagingAreaButton.GetChildByID(2, true) as Window).Drawable as ImageDrawable).Image;

               Window promiseFX = zoopTo.GetChildByID(3, false) as Window;
               // The target's glow is scheduled as a one-shot task, and its task ID is kept in the
               // glow window's Tag, where KillFulfillEffect can find it to cancel it.
               promiseFX.Tag = Simulator.AddObject(new OneShotFunctionWithParams(PlayPromiseWishEffect,zoopTo));

               // The icon flies from the staging button to the target, and OnZoopFinished gets the
               // dream back as its tag.
               IconZoop.Zoop(source, target, from, to, dream, new FunctionWithParam(OnZoopFinished));
            }
         }
      }

      /// <summary>
      /// Puts the promise in the lifetime frame or the next free slot with its icon hidden, so only
      /// the flying icon shows until OnZoopFinished reveals it. Returns true only for a normal
      /// promise that found a slot; a major wish returns false even though it is placed.
      /// </summary>
      public bool AddPromise(IDreamAndPromise promise)
      {
         if (promise.IsMajorWish)
         {
            SetWishIcon(mWishLifetimeFrameWin, promise);
            Window win = mWishLifetimeFrameWin.GetChildByID(1, false) as Window;
            win.Visible = false;
            mWishLifetimeFrameWin.Visible = true;
         }
         else
         {
            int nextEmptySlot = NextEmptyDreamSlot();
            if (nextEmptySlot >= 0 && nextEmptySlot <= mWishSlotButtons.Length)
            {
               SetWishIcon(mWishSlotButtons[nextEmptySlot], promise);
               Window win = mWishSlotButtons[nextEmptySlot].GetChildByID(1, false) as Window;
               win.Visible = false;
               mWishSlotButtons[nextEmptySlot].Visible = true;
               mWishSlotButtons[nextEmptySlot].Selected = false;

               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// Finds the slot whose Tag is this dream by reference and reveals its icon at scale 1; if no
      /// slot holds it, nothing happens.
      /// </summary>
      public void OnZoopFinished(object zoopTag)
      {
         IDreamAndPromise dream = zoopTag as IDreamAndPromise;
         if (dream != null)
         {
            // show wish buttons in their slots
            if (dream.IsMajorWish)
            {
               Window childWindow = (Window)mWishLifetimeFrameWin.GetChildByID(1, false);
               InflateEffect inflateEffect = (InflateEffect)childWindow.EffectList[0];
               inflateEffect.Scale = 1.0f;
               childWindow.Visible = true;
            }
            else
            {
               int slotIndex = 0;
               foreach (Button slot in mWishSlotButtons)
               {
                  if (slot.Tag == zoopTag)
                  {
                     Window childWindow = (Window)slot.GetChildByID(1, false);
                     InflateEffect inflateEffect = (InflateEffect)childWindow.EffectList[0];
                     inflateEffect.Scale = 1.0f;
                     childWindow.Visible = true;
                     slot.Selected = dream.IsHelperDream;
                     return;
                  }

                  slotIndex++;
               }
            }
         }
      }

      /// <summary>
      /// Shows the slot's glow window (child 3) for the fulfill-glow duration, then
      /// ShutdownPromiseWishEffect hides it; the pending task ID is kept in the glow window's Tag.
      /// </summary>
      private void PlayPromiseWishEffect(object slotObj)
      {
         WindowBase slot = slotObj as WindowBase;
         if (slot == null)
         {
            return;
         }

         Window smokeWin = slot.GetChildByID(3, false) as Window;
         FadeEffect smokeFlareFadeEffect = smokeWin.EffectList[1] as FadeEffect;

         smokeFlareFadeEffect.Duration = mFulfillPromiseGlowEffectDuration;
         smokeWin.Visible = true;
         smokeWin.Tag = Simulator.AddObject(new OneShotFunctionWithParams(ShutdownPromiseWishEffect, slot, StopWatch.TickStyles.Seconds, mFulfillPromiseGlowEffectDuration));
      }

      private void ShutdownPromiseWishEffect(object slotObj)
      {
         WindowBase slot = slotObj as WindowBase;
         if (slot == null)
         {
            return;
         }

         Window smokeWin = slot.GetChildByID(3, false) as Window;
         FadeEffect smokeFlareFadeEffect = smokeWin.EffectList[1] as FadeEffect;

         smokeFlareFadeEffect.Duration = mFulfillPromiseGlowEffectDuration;
         smokeWin.Tag = null;
         smokeWin.Visible = false;
      }

      /// <summary>
      /// Matches the promise by reference. The window's Tag becomes step 1, so NextEmptyDreamSlot
      /// treats the slot as free and the step method knows where to start.
      /// </summary>
      private void OnFulfillPromise(IDreamAndPromise promise)
      {
         if (promise.IsMajorWish)
         {
            if (mWishLifetimeFrameWin.Tag == promise)
            {
               mWishLifetimeFrameWin.Tag = null;
               mWishLifetimeFrameWin.Tag = 1;
               PlayFulfillPromiseEffectStep(mWishLifetimeFrameWin);
            }
         }
         else
         {
            foreach (Button slot in mWishSlotButtons)
            {
               if (slot.Tag == promise)
               {
                  slot.Tag = null;
                  slot.Tag = 1;

                  PlayFulfillPromiseEffectStep(slot);
                  break;
               }
            }
         }
      }

      /// <summary>
      /// Fulfill animation driven by the int Tag. Step 1 shows the glow for its duration. Step 2
      /// pops the completed plaque on the lifetime frame, or hides a slot's icon with an inflate,
      /// then waits half the icon-grow time. Step 3 hides the glow, fires the reward panel effect
      /// and restores the icon. A non-int Tag means the animation was cancelled or replaced, so the
      /// call returns.
      /// </summary>
      private void PlayFulfillPromiseEffectStep(object slotObj)
      {
         WindowBase slot = slotObj as WindowBase;
         if (slot == null || (!(slot.Tag is int)))
         {
            return;
         }

         int step = (int)slot.Tag;
         Window smokeWin = slot.GetChildByID(3, false) as Window;
         FadeEffect smokeFlareFadeEffect = smokeWin.EffectList[1] as FadeEffect;

         Window iconWin = slot.GetChildByID(1, false) as Window;
         InflateEffect iconInflateEffect = iconWin.EffectList[0] as InflateEffect;

         switch (step)
         {
            // Only one of these two effects should be visible at a given time
            case 1:
               smokeFlareFadeEffect.Duration = mFulfillPromiseGlowEffectDuration;
               smokeWin.Visible = true;
               slot.Tag = 2;
               smokeWin.Tag = Simulator.AddObject(new OneShotFunctionWithParams(PlayFulfillPromiseEffectStep, slot, StopWatch.TickStyles.Seconds, mFulfillPromiseGlowEffectDuration));
               break;

            case 2:
               if (slot == mWishLifetimeFrameWin)
               {
                  InflateEffect inflate = mWishLifetimeCompletedPlaqueWin.EffectList[0] as InflateEffect;
                  inflate.Scale = mStagingAreaEffectScale;
                  inflate.Duration = mLifetimePlaqueEffectDuration;
                  mWishLifetimeCompletedPlaqueWin.Visible = true;
               }
               else
               {
                  iconInflateEffect.Scale = mStagingAreaEffectScale;
                  iconWin.Visible = false;
               }
               slot.Tag = 3;
               smokeWin.Tag = Simulator.AddObject(new OneShotFunctionWithParams(PlayFulfillPromiseEffectStep, slot, StopWatch.TickStyles.Seconds, mFulfillPromiseIconGrowEffectDuration / 2));
               break;

            case 3:
               smokeFlareFadeEffect.Duration = mFulfillPromiseGlowEffectDuration;
               smokeWin.Visible = false;
               RewardTraitsPanel.Instance.TriggerWishFulfilledEffect();
               iconInflateEffect.Scale = mStagingAreaEffectScale;
               iconWin.Visible = true;
               // Slots are freed, while the lifetime frame switches to the sim's lifetime wish
               // node and stays visible.
               if (slot != mWishLifetimeFrameWin)
               {
                  slot.Visible = false;
                  slot.Tag = null;
               }
               else
               {
                  ISimDescription simDesc = Responder.Instance.HudModel.GetSimDescription();
                  if (simDesc != null && simDesc.LifetimeWishNode != null)
                  {
                     slot.Tag = simDesc.LifetimeWishNode;
                     slot.Visible = true;
                  }
               }
               smokeWin.Tag = null;
               break;
         }
      }

      private void KillFulfillPromiseEffects()
      {
         for (int i = 0; i < mWishSlotButtons.Length; i++)
         {
            KillFulfillEffect(mWishSlotButtons[i]);
         }
         KillFulfillEffect(mWishLifetimeFrameWin);
      }

      private void KillFulfillEffect(WindowBase mainWin)
      {
         // Acts only while the glow is visible, that is, while a fulfill or promise glow is
         // running.
         Window smokeWin = mainWin.GetChildByID(3, false) as Window;
         if (smokeWin.Visible)
         {
            if (smokeWin.Tag is SimIFace.ObjectGuid)
            {
                RewardTraitsPanel.Instance.TriggerWishFulfilledEffect(); // don't want to count on the effect to finish, since it may not if the game speed is slow or suddenly goes to 0.
                  Simulator.DestroyObject((SimIFace.ObjectGuid)smokeWin.Tag);
                  smokeWin.Tag = null;
            }
            (smokeWin.EffectList[1] as FadeEffect).Duration = 0;
            smokeWin.Visible = false;

            // Leaves the icon visible and the window hidden, which is the resting state of an
            // empty slot; this also hides the lifetime frame when it is passed in.
            Window iconWin = mainWin.GetChildByID(1, false) as Window;
            mainWin.Visible = true;
            iconWin.Visible = true;
            mainWin.Visible = false;
         }
      }

      private void OnBreakPromise(IDreamAndPromise promise)
      {
         // Only the four slots are searched; the lifetime frame has no broken-promise animation.
         foreach (Button slot in mWishSlotButtons)
         {
            if (slot.Tag == promise)
            {
               slot.Tag = null;
               slot.Tag = 1;

               PlayBrokenPromiseEffectStep(slot);
               break;
            }
         }
      }

      /// <summary>
      /// Broken-promise animation with the same timing as the declined-dream one: the broken window
      /// (child 4) fades in, the icon hides after the smoke fade time, the broken window fades out
      /// 0.2 seconds later, and after another fade time the slot is hidden and freed.
      /// </summary>
      private void PlayBrokenPromiseEffectStep(object slotObj)
      {
         WindowBase slot = slotObj as WindowBase;
         if (slot == null || (!(slot.Tag is int)))
         {
            return;
         }

         int step = (int)slot.Tag;
         Window brokenWin = slot.GetChildByID(4, true) as Window;
         FadeEffect promiseBrokenFadeEffect = brokenWin.EffectList[1] as FadeEffect; 
         
         Window iconWin = slot.GetChildByID(1, false) as Window;
         InflateEffect iconInflateEffect = iconWin.EffectList[0] as InflateEffect;

         switch (step)
         {
            // Only one of these two effects should be visible at a given time
            case 1:
               promiseBrokenFadeEffect.Duration = mSmokeFlareFadeEffectDuration;
               brokenWin.Visible = true;
               slot.Tag = 2;
               brokenWin.Tag = Simulator.AddObject(new OneShotFunctionWithParams(PlayBrokenPromiseEffectStep, slot, StopWatch.TickStyles.Seconds, mSmokeFlareFadeEffectDuration));
               break;
            // Remove the dream from the screen
            case 2:
               iconInflateEffect.Scale = 1;
               iconWin.Visible = false;
               slot.Tag = 3;
               brokenWin.Tag = Simulator.AddObject(new OneShotFunctionWithParams(PlayBrokenPromiseEffectStep, slot, StopWatch.TickStyles.Seconds, 0.2f));
               break;
            // fade out the smoke
            case 3:
               promiseBrokenFadeEffect.Duration = mSmokeFlareFadeEffectDuration;
               brokenWin.Visible = false;
               slot.Tag = 4;
               brokenWin.Tag = Simulator.AddObject(new OneShotFunctionWithParams(PlayBrokenPromiseEffectStep, slot, StopWatch.TickStyles.Seconds, mSmokeFlareFadeEffectDuration));
               break;
            // Remove the dream slot from the UI
            case 4:
               // The icon is restored to the authored scale and left visible inside the hidden
               // slot, ready for reuse.
               iconInflateEffect.Scale = mStagingAreaEffectScale;
               iconWin.Visible = true;
               slot.Visible = false;
               slot.Tag = null;
               brokenWin.Tag = null;
               break;
         }
      }

      private void KillBrokenPromiseEffects()
      {
         for (int i = 0; i < mWishSlotButtons.Length; i++)
         {
            KillBrokenPromiseEffect(mWishSlotButtons[i]);
         }
      }

      private void KillBrokenPromiseEffect(WindowBase slot)
      {
         // Cancels a pending step if there is one, then always leaves the slot hidden with its
         // icon visible; callers that reuse the slot must show it again.
         Window brokenWin = slot.GetChildByID(4, true) as Window;
         if (brokenWin.Tag is SimIFace.ObjectGuid)
         {
            Simulator.DestroyObject((SimIFace.ObjectGuid)brokenWin.Tag);
            brokenWin.Tag = null;
            (brokenWin.EffectList[1] as FadeEffect).Duration = 0;
            brokenWin.Visible = false;
         }

         Window iconWin = slot.GetChildByID(1, false) as Window;
         slot.Visible = true;
         iconWin.Visible = true;
         slot.Visible = false;
      }

      private void OnVerifyUI(out IDreamAndPromise[] promises, out List<IDreamAndPromise> dreams)
      {
         // Snapshot of what the panel shows, in the layout OnRefreshWishes expects: index 0 for
         // the lifetime frame, then one entry per slot, with null for empty or mid-animation
         // windows. The dream list is copied, so the caller cannot change the staging list through
         // it.
         promises = new IDreamAndPromise[mWishSlotButtons.Length + 1];
         promises[0] = mWishLifetimeFrameWin.Tag as IDreamAndPromise;
         for (int i = 0; i < mWishSlotButtons.Length; i++)
         {
            promises[i + 1] = mWishSlotButtons[i].Tag as IDreamAndPromise;
         }

         dreams = new List<IDreamAndPromise>(mStagingAreaDreams);
      }

      private void OnWishSlotButtonMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
      {
         eventArgs.Handled = true;

         // Right presses only play a click sound; the action waits for the release.
         if (eventArgs.MouseKey == MouseKeys.kMouseRight)
         {
            Audio.StartSound("ui_tertiary_button");
         }
      }

      private void OnWishSlotButtonMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
      {
         IDreamAndPromise dream = sender.Tag as IDreamAndPromise;
         if (dream != null)
         {
            if (eventArgs.MouseKey == MouseKeys.kMouseRight)
            {
               // break the promise using right click.
               if (dream.IsOneOffDream)
               {
                  // One-off dreams and midlife-crisis dreams cannot be broken, and each case shows
                  // its own greyed tooltip at the wish anchor.
                  Vector2 tooltipPoint = mWishTooltipAnchorWin.Parent.WindowToScreen(new Vector2(mWishTooltipAnchorWin.Area.TopLeft.x, mWishTooltipAnchorWin.Area.BottomRight.y));
                  Responder.Instance.HudModel.ShowGreyedOutTooltip("Gameplay/Tutorial:CancelWish", tooltipPoint);
               }
               else if (dream.IsMLCrisisDream)
               {
                  // Midlife crisis dreams cannot be cancelled.
                  Vector2 tooltipPoint = mWishTooltipAnchorWin.Parent.WindowToScreen(new Vector2(mWishTooltipAnchorWin.Area.TopLeft.x, mWishTooltipAnchorWin.Area.BottomRight.y));
                  Responder.Instance.HudModel.ShowGreyedOutTooltip("Ui/Caption/Hud/Dreams:MidLifeCrisisDreamUnableToCancel", tooltipPoint);
               }
               else
               {
                  // Only the model is notified here.
                  mDAPModel.PromiseBroken(dream);
                  Audio.StartSound("ui_dream_deny");
               }
            }
            else if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
               // A Ctrl-click with cheats enabled marks the promise fulfilled.
               if ((eventArgs.Modifiers & Modifiers.kModifierMaskControl) != 0 && mHudModel.CheatsEnabled)
               {
                  mDAPModel.PromiseFullfilled(dream);
               }
            }
         }
         eventArgs.Handled = true;
      }

      private void OnTemperatureWaveChanged(WaveTypes waveType)
      {
         this.UpdateTemperatureWaveType(waveType);
      }

      private void UpdateTemperatureWaveType(WaveTypes waveType)
      {
         // Walks the season window's children by index until GetChildByIndex returns null. Child 1
         // shows only for a heat wave and child 2 only for a cold wave, and other children are
         // left alone. Does nothing before a season window has been chosen.
         if (this.mCurrentSeasonWindow != null)
         {
            uint index = 0;
            WindowBase child = this.mCurrentSeasonWindow.GetChildByIndex(index);
            while (child != null)
            {
               switch (child.ID)
               {
                  case (uint)ControlIDs.HeatWaveIndicator:
                     child.Visible = (waveType == WaveTypes.HeatWave);
                     break;

                  case (uint)ControlIDs.ColdWaveIndicator:
                     child.Visible = (waveType == WaveTypes.ColdWave);
                     break;
               }

               child = this.mCurrentSeasonWindow.GetChildByIndex(++index);
            }
         }
      }

      private void UpdateSeason()
      {
         // The old season window is hidden before the new one is picked.
         if (this.mCurrentSeasonWindow != null)
         {
            this.mCurrentSeasonWindow.Visible = false;
         }

         // The holder's Tag records the chosen season. A season outside these four cases leaves
         // the previous window selected, and it is shown again below.
         switch (this.mHudModel.GetCurrentSeason())
         {
            case SimIFace.Enums.Season.Summer:
               this.mCurrentSeasonWindow = this.GetChildByID((uint)ControlIDs.SeasonsSummer, true);
               this.mSeasonIndicatorHolder.Tag = SimIFace.Enums.Season.Summer;
               break;

            case SimIFace.Enums.Season.Fall:
               this.mCurrentSeasonWindow = this.GetChildByID((uint)ControlIDs.SeasonsFall, true);
               this.mSeasonIndicatorHolder.Tag = SimIFace.Enums.Season.Fall;
               break;

            case SimIFace.Enums.Season.Winter:
               this.mCurrentSeasonWindow = this.GetChildByID((uint)ControlIDs.SeasonsWinter, true);
               this.mSeasonIndicatorHolder.Tag = SimIFace.Enums.Season.Winter;
               break;

            case SimIFace.Enums.Season.Spring:
               this.mCurrentSeasonWindow = this.GetChildByID((uint)ControlIDs.SeasonsSpring, true);
               this.mSeasonIndicatorHolder.Tag = SimIFace.Enums.Season.Spring;
               break;
         }

         this.mCurrentSeasonWindow.Visible = true;
      }

      private Tooltip CreateSeasonTooltip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
      {
         Tooltip seasonTooltip = new SeasonTooltip();
         return seasonTooltip;
      }


      #region Update Methods

      /// <summary>
      /// The hovered moodlet cell carries its IBuff as Tag, and the tooltip is placed with its
      /// bottom edge at the moodlet anchor's bottom-left.
      /// </summary>
      private Tooltip CreateBuffTooltip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
      {
         IBuff buff = parent.Tag as IBuff;
         if (buff != null)
         {
            Tooltip tooltip = new MoodletTooltip(buff);
            tooltipPosition = mMoodletTooltipAnchorWin.Parent.WindowToScreen(new Vector2(mMoodletTooltipAnchorWin.Area.TopLeft.x, mMoodletTooltipAnchorWin.Area.BottomRight.y));
            tooltipPosition.y -= tooltip.TooltipWindow.Area.Height; // move the tooltip up so it doesn't block the mood meter.
            return tooltip;
         }

         return null;
      }

      /// <summary>
      /// Maps the mood value onto the meter in three straight pieces. MoodValueMin to 0 fills up to
      /// the halfway marker, 0 to MoodValueLifetimeRewards fills up to the bonus marker, and values
      /// up to MoodValueMax fill the rest. With min -100, rewards 100, max 150 and markers 0.5 and
      /// 0.8: -50 gives 0.25, 50 gives 0.5 + 0.5 * 0.3 = 0.65, and 125 gives 0.8 + 0.5 * 0.2 = 0.9.
      /// </summary>
      private void UpdateMoodBar(SimInfo info)
      {
         if (info != null)
         {
            int currentMoodValue = info.mMoodValue;
            // Redraws only when the value differs from the one last drawn; the stored value is
            // updated even for the sentinel.
            if (mMoodValue != currentMoodValue)
            {
               float moodMeterMin = mHudModel.MoodValueMin;
               float moodMeterNeutral = 0;
               float moodMeterRewards = mHudModel.MoodValueLifetimeRewards;
               float moodMeterMax = mHudModel.MoodValueMax;
               if (currentMoodValue != kBadMoodValue)
               {
                  // Update size control
                  Rect r = mMoodMeterSizeControlWin.Area;
                  float newH = 0.0f;
                  if (currentMoodValue <= moodMeterNeutral)
                  {
                        // Point is in bottom half of meter
                     newH = ((currentMoodValue - moodMeterMin) / (moodMeterNeutral - moodMeterMin)) * mMoodMeterHalfwayMarker;
                  }
                  else if (currentMoodValue <= moodMeterRewards)
                  {
                        // Point is between default max and lifetime max
                     newH = ((currentMoodValue - moodMeterNeutral) / (moodMeterRewards - moodMeterNeutral)) * (mMoodMeterBonusMarker - mMoodMeterHalfwayMarker) + mMoodMeterHalfwayMarker;
                  }
                  else
                  {
                        // Point is above maximum
                     newH = ((currentMoodValue - moodMeterRewards) / (moodMeterMax - moodMeterRewards)) * (1.0f - mMoodMeterBonusMarker) + mMoodMeterBonusMarker;
                  }

                  // The bar grows upward: the bottom edge stays put and the top is placed newH
                  // times the full height above it, so 0.65 on a 200-pixel meter puts the top 130
                  // pixels up.
                  r.Set(r.TopLeft.x, r.BottomRight.y - newH * mMoodMeterFullHeight, r.BottomRight.x, r.BottomRight.y);
                  mMoodMeterSizeControlWin.Area = r;

                  mMoodMeterBackgroundFillWin.ShadeColor = info.mMoodBackColor;
                  mMoodMeterForegroundFillWin.ShadeColor = info.mMoodFillColor;

                  // The glow shows from the lifetime-rewards threshold upward.
                  mMoodMeterGlowWin.Visible = (currentMoodValue >= moodMeterRewards);
               }

               mMoodValue = currentMoodValue;
            }
         }
      }

      private void UpdateMagicMotiveBar(SimInfo info)
      {
         // The bar is visible only for a fairy who is a child or older, or a witch who is a teen
         // or older, and both need occult info; the fill is computed at once through
         // OnMotivesChanged.
         if ((info != null) && (info.OccultInfo != null) && 
             ((IsFairyAndChildOrOlder(info)) || (IsWitchAndTeenOrOlder(info))))
         {
            mMagicMotiveBarWindow.Visible = true;
            OnMotivesChanged(info);
         }
         else
         {
            mMagicMotiveBarWindow.Visible = false;
         }
      }

      private bool IsFairyAndChildOrOlder(SimInfo info)
      {
         // Age flags are tested with a bitwise AND, so any one listed life stage qualifies.
         return ((info.OccultInfo.OccultType == OccultTypes.Fairy) &&
                 ((info.mAge & (CASAgeGenderFlags.Child | CASAgeGenderFlags.Teen | CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult | CASAgeGenderFlags.Elder)) != 0));
      }

      private bool IsWitchAndTeenOrOlder(SimInfo info)
      {
         return ((info.OccultInfo.OccultType == OccultTypes.Witch) &&
                 ((info.mAge & (CASAgeGenderFlags.Teen | CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult | CASAgeGenderFlags.Elder)) != 0));
      }

      private void UpdateSimBust(bool useCurrentThumbAsPlaceholder)
      {
         ImageDrawable bustDrawable = mBustWin.Drawable as ImageDrawable;
         if ((bustDrawable != null) && (mSimGuid != SimIFace.ObjectGuid.InvalidObjectGuid))
         {
            // Negative moods are clamped to 0 before the thumbnail is requested.
            int mood = (int)mMood;
            if (mood < 0)
            {
               mood = 0;
            }

            ThumbnailKey key = mHudModel.GetThumbnailForGameObject(mSimGuid, ThumbnailSize.Large, mood);
            key.mCamera = ThumbnailCamera.Bust;
            // On mood or appearance changes the current image stays up while the new thumbnail
            // loads. On a sim switch the cache's placeholder for the new sim is used instead, so
            // the old sim's face is not shown.
            if (useCurrentThumbAsPlaceholder)
            {
               bustDrawable.Image = UIManager.GetThumbnailImage(key, bustDrawable.Image);
            }
            else
            {
               UIImage placeholder = mHudModel.SimImageCache().GetPlaceholderImageForSimBust(mSimGuid);
               bustDrawable.Image = UIManager.GetThumbnailImage(key, placeholder);
            }

            // The resulting image is stored in the sim image cache under this sim's GUID.
            mHudModel.SimImageCache().CacheBustImageForSim(mSimGuid, bustDrawable.Image);
            
            mBustWin.Invalidate();
            mBustWin.Visible = true;
         }
         else
         {
            mBustWin.Visible = false;
         }
      }

      private void UpdateMoodTooltip()
      {
         SimInfo info = mHudModel.GetCurrentSimInfo();
         if (info != null)
         {
            int moodFlavor = info.mActualMoodFlavor;
            // The key is built from the flavor number, so flavor 3 gives
            // Ui/Tooltip/HUD/SimDisplay:MoodFlavor3.
            string tooltip = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/SimDisplay:" + ("MoodFlavor" + moodFlavor));
            mMoodMeterSizeReferenceWin.TooltipText = tooltip;
         }
      }

      private Tooltip CreateMoodMeterTooltip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
      {
         // Placed like moodlet tooltips, with its bottom edge at the moodlet anchor's bottom-left;
         // returns null when no sim is selected.
         SimInfo info = mHudModel.GetCurrentSimInfo();
         if (info != null)
         {
            Tooltip tooltip = new MoodMeterTooltip(info);
            tooltipPosition = mMoodletTooltipAnchorWin.Parent.WindowToScreen(new Vector2(mMoodletTooltipAnchorWin.Area.TopLeft.x, mMoodletTooltipAnchorWin.Area.BottomRight.y));
            tooltipPosition.y -= tooltip.TooltipWindow.Area.Height; // move the tooltip up so it doesn't block the mood meter.
            return tooltip;
         }

         return null;
      }

      private void PopulateBuffGrid(SimInfo info)
      {
         // Each buff gets a fresh copy of the cell layout, and the grid is cleared first so a
         // rebuild does not duplicate cells.
         ResourceKey gridCellKey = ResourceKey.CreateUILayoutKey("HUDMoodletGridCell", 0);

         mMoodletItemGrid.Clear();

         if (info != null && info.mBuffs.Count > 0)
         {
            // The loop runs over a copy of the buff list.
            List<IBuff> orderedBuffs = new List<IBuff>(info.mBuffs);
            int layoutExportID;

            //Now populate the ItemGrid with a Moodlet for each Buff.
            foreach (IBuff buff in orderedBuffs)
            {
               // The export ID picks the cell variant by polarity: 1 for positive, 2 for negative,
               // 3 for neutral, and any other polarity falls back to 1.
               layoutExportID = 1;
               switch ( buff.UIBuffPolarity )
               {
                  case BuffPolarity.Positive:
                     layoutExportID = 1;
                     break;
                  case BuffPolarity.Negative:
                     layoutExportID = 2;
                     break;
                  case BuffPolarity.Neutral:
                     layoutExportID = 3;
                     break;
               }

               Window moodletWin = UIManager.LoadLayout(gridCellKey).GetWindowByExportID(layoutExportID) as Window;
               if (moodletWin != null)
               {
                  // The buff is both the window Tag, used by CreateBuffTooltip, and the item tag,
                  // used by click handling and the timeout refresh.
                  moodletWin.Tag = buff;
                  moodletWin.CreateTooltipCallbackFunction = CreateBuffTooltip;

                  Window iconWin = moodletWin.GetChildByID((uint)ControlIDs.MoodletIconWin, true) as Window;
                  ImageDrawable imageDrawable = iconWin.Drawable as ImageDrawable;
                  if (imageDrawable != null)
                  {
                     imageDrawable.Image = UIManager.LoadUIImage(buff.ThumbKey);
                  }

                  Text timeText = moodletWin.GetChildByID((uint)ControlIDs.MoodletTimeLeftText, true) as Text;
                  Window noTimeoutIcon = moodletWin.GetChildByID((uint)ControlIDs.MoodletNoTimeoutIconWin, true) as Window;

                  // An empty string means the buff has no timeout, which swaps the countdown text
                  // for the no-timeout icon.
                  string timeTextString = GetTimeLeftText(buff);
                  if (timeTextString != string.Empty)
                  {
                     timeText.Caption = timeTextString;
                     timeText.Visible = true;
                     noTimeoutIcon.Visible = false;
                  }
                  else
                  {
                     timeText.Visible = false;
                     noTimeoutIcon.Visible = true;
                  }

                  mMoodletItemGrid.AddItem(new ItemGridCellItem(moodletWin, buff));
               }
            }
         }
      }

      private void UpdateMoodletTimeouts()
      {
         // Updates each existing cell in place from its tagged buff; no cells are added, removed
         // or reordered.
         foreach (ItemGridCellItem item in mMoodletItemGrid.Items)
         {
            IBuff buff = item.mTag as IBuff;
            if (buff != null)
            {
               Text timeText = item.mWin.GetChildByID((uint)ControlIDs.MoodletTimeLeftText, true) as Text;
               Window noTimeoutIcon = item.mWin.GetChildByID((uint)ControlIDs.MoodletNoTimeoutIconWin, true) as Window;

               string timeTextString = GetTimeLeftText(buff);
               if (timeTextString != string.Empty)
               {
                  timeText.Caption = timeTextString;
                  timeText.Visible = true;
                  noTimeoutIcon.Visible = false;
               }
               else
               {
                  timeText.Visible = false;
                  noTimeoutIcon.Visible = true;
               }
            }
         }
      }

      private string GetTimeLeftText(IBuff buff)
      {
         // A negative timeout count means the buff does not expire; otherwise the count is
         // localized as a relative time.
         if (buff.UITimeoutCount < 0)
         {
            return string.Empty;
         }

         return (Responder.Instance.LocalizationModel.LocalizeRelativeTime("Ui/Caption/HUD/Buffs:Timeout", buff.UITimeoutCount, true));
      }

      private void UpdateWishArea()
      {
         ISimDescription simDesc = mHudModel.GetSimDescription();
         // Chooses which cover-up windows hide parts of the wish area. Bots lacking the trait with
         // this ID show only the robot cover, humans show the general cover only when toddler or
         // younger, and any other sim shows the pet lifetime cover plus, for children, the
         // child-pet cover. Each branch sets all four windows so none stays on from a previous
         // sim.
         if (simDesc.IsEP11Bot && !simDesc.HasTrait(1433270944659617984ul))
         {
            mNoLifetimeWishCoverUpWinRobot.Visible = true;
            mNoLifetimeWishCoverUpWinPet.Visible = false;
            mNoWishCoverUpWinChildPet.Visible = false;
            mNoWishCoverUpWin.Visible = false;
         }
         else if (simDesc.IsHuman)
         {
            mNoLifetimeWishCoverUpWinRobot.Visible = false;
            mNoLifetimeWishCoverUpWinPet.Visible = false;
            mNoWishCoverUpWinChildPet.Visible = false;
            mNoWishCoverUpWin.Visible = simDesc.ToddlerOrBelow;
         }
         else
         {
            mNoLifetimeWishCoverUpWinRobot.Visible = false;
            mNoLifetimeWishCoverUpWinPet.Visible = true;
            mNoWishCoverUpWinChildPet.Visible = simDesc.Child;
            mNoWishCoverUpWin.Visible = false;
         }
      }

      private void PulseTracker()
      {
         // Removing before adding keeps exactly one OnTrackerPulseIn attached however often the
         // tracker pulses.
         if (mQuestTrackerPulseWindow != null)
         {
            mQuestTrackerPulseWindow.EffectFinished -= OnTrackerPulseIn;
            mQuestTrackerPulseWindow.EffectFinished += OnTrackerPulseIn;
            mQuestTrackerPulseWindow.Visible = true;
         }
      }

      private void OnTrackerPulseIn(WindowBase sender, UIHandledEventArgs args)
      {
         // Once the pulse window's effect finishes while it is shown, the window is hidden and the
         // handler detaches itself.
         if (sender == mQuestTrackerPulseWindow && sender.Visible)
         {
            mQuestTrackerPulseWindow.EffectFinished -= OnTrackerPulseIn;
            mQuestTrackerPulseWindow.Visible = false;
            args.Handled = true;
         }
      }

      /// <summary>
      /// Event-driven refresh that is allowed to pulse the tracker.
      /// </summary>
      public void UpdateQuestTracker()
      {
         UpdateQuestTracker(true);
      }

      /// <summary>
      /// Picks an opportunity to show, then fills and resizes the tracker. canFlash false
      /// suppresses the pulse, which is otherwise triggered when the toggle button was hidden or
      /// the interaction caption changed.
      /// </summary>
      public void UpdateQuestTracker(bool canFlash)
      {
         bool flashSocialWindow = false;

         if (mOppsModel.HasAnyOpportunity())
         {
            // Fallback order for the shown opportunity: the opportunities panel's current index,
            // then the last index shown, then a per-world index (3, 4 or 5 in the three listed
            // worlds, else 0), then the first index from 0 to 8 with data. If all of these fail,
            // index 0 is used.
            int backupOppIndex = 0;
            switch (GameUtils.GetCurrentWorld())
            {
            case WorldName.Egypt:
               backupOppIndex = 3;
               break;
            case WorldName.China:
               backupOppIndex = 4;
               break;
            case WorldName.France:
               backupOppIndex = 5;
               break;
            default:
               backupOppIndex = 0;
               break;
            }

            int oppIndex = 0;
            OpportunityData data = new OpportunityData();
            if (mOppsModel.GetOpportunity(OpportunitiesPanel.Instance.CurrentOppIndex, ref data))
            {
               oppIndex = OpportunitiesPanel.Instance.CurrentOppIndex;
            }
            else if (mOppsModel.GetOpportunity(mLastOppIndex, ref data))
            {
               oppIndex = mLastOppIndex;
            }
            else if (mOppsModel.GetOpportunity(backupOppIndex, ref data))
            {
               oppIndex = backupOppIndex;
            }
            else
            {
               for (int i = 0; i < 9; ++i)
               {
                  if (mOppsModel.GetOpportunity(i, ref data))
                  {
                     oppIndex = i;
                     break;
                  }
               }
            }

            mLastOppIndex = oppIndex;

            // Showing a toggle that was hidden counts as a change worth flashing.
            if (!mTrackerToggleButton.Visible)
            {
               flashSocialWindow = true;
            }
            mTrackerToggleButton.Visible = true;

            if (QuestTrackerVisibility)
            {
               // The journal button shows for indices 3, 4 and 5, the same values the per-world
               // fallback uses.
               if ((oppIndex == 5) || (oppIndex == 3) || (oppIndex == 4))
               {
                  mTrackerJournalButton.Visible = true;
                  mQuestWindowInteractionButton.Position = kQuestWindowInteractionButtonWithJournalPosition;
               }
               else
               {
                  mTrackerJournalButton.Visible = false;
                  mQuestWindowInteractionButton.Position = kQuestWindowInteractionButtonNoJournalButtonPosition;
               }

               // Set the Progress text.
               string progressText = string.Empty;
               // Progress lines are joined with newlines; empty entries before the first non-empty
               // one add nothing, and later ones add blank lines.
               foreach (string todo in data.mProgressText)
               {
                  if (!string.IsNullOrEmpty(progressText))
                  {
                     progressText += "\n";
                  }
                  progressText += todo;
               }
               mQuestWindowTodoText.Caption = progressText;

               // Set the interaction text.
               {
                  string interactionText = string.Empty;
                  interactionText += data.mInteractionText;
                  mQuestWindowInteractionButton.Visible = !string.IsNullOrEmpty(interactionText);
                  if (mQuestWindowInteractionButton.Caption != interactionText)
                  {
                     flashSocialWindow = true;
                  }
                  mQuestWindowInteractionButton.Caption = interactionText;
                  mQuestWindowInteractionButton.Invalidate();
                  mQuestWindowInteractionButton.TooltipText = progressText;
                  if (mQuestWindowInteractionButton.Visible)
                  {
                     mQuestWindowTodoText.Caption = string.Empty;
                     UIUtils.TooltipEllipsisTextIfNecessary(mQuestWindowInteractionButton);
                  }
                  // Index kept for OnQuestTrackerInteractionClick.
                  mQuestWindowInteractionButton.Tag = oppIndex;
               }

               {
                  //Resize the text control window height so we can check how big the text needs to get.
                  float heightGrowth = 0;

                  // Auto-sizes the text and clamps it to the layout minimum, which is also used
                  // whenever the caption is empty. The window then grows by the difference and
                  // moves up by the same amount, so its bottom edge stays put. Example: text going
                  // from 40 to 60 pixels turns a 100-pixel window at y 300 into a 120-pixel window
                  // at y 280.
                  float oldTextHeight = mQuestWindowTodoText.Area.Height;
                  mQuestWindowTodoText.AutoSize(true);

                  Rect textBounds = mQuestWindowTodoText.Area;

                  if (textBounds.Height < mMinQuestWindowTextHeight || string.IsNullOrEmpty(mQuestWindowTodoText.Caption))
                  {
                     textBounds.Height = mMinQuestWindowTextHeight;
                     mQuestWindowTodoText.Area = textBounds;
                  }

                  heightGrowth = textBounds.Height - oldTextHeight;

                  Rect windowArea = mQuestWindow.Area;
                  float oldWindowHeight = windowArea.Height;
                  windowArea.Height += heightGrowth;
                  Vector2 position = mQuestWindow.Position;
                  position.y -= (windowArea.Height - oldWindowHeight);
                  mQuestWindow.Area = windowArea;
                  mQuestWindow.Position = position;

                  //Update the effect offsets.
                  foreach(EffectBase effect in mQuestWindow.EffectList)
                  {
                     // Glide effects slide the window by its own height, so their offsets follow
                     // the new height.
                     GlideEffect glide = effect as GlideEffect;
                     if(glide != null)
                     {
                        glide.Offset = new Vector2(0.0f, windowArea.Height);
                     }
                  }

                  mQuestWindow.Visible = true;
                  // The toggle shows as selected whenever the tracker window is open.
                  mTrackerToggleButton.Selected = true;
                  if (flashSocialWindow && canFlash)
                  {
                     PulseTracker();
                  }
               }
            }
            else
            {
               mQuestWindow.Visible = false;
            }
         }
         else
         {
            // With no opportunities both the toggle and the tracker are hidden.
            mTrackerToggleButton.Visible = false;
            mQuestWindow.Visible = false;
         }
      }

      #region Job Tracker

      private bool IsJobTrackerJob(IOccupationEntry currentJob)
      {
         // The occupation's UsesJobTracker flag alone decides.
         if (!currentJob.UsesJobTracker)
         {
            return false;
         }

         return true;
      }

      /// <summary>
      /// Rebuilds the job tracker when the current occupation uses it, visibility is on and it has
      /// at least one active task; otherwise the window is hidden.
      /// </summary>
      public void UpdateJobTracker()
      {
         IOccupationEntry currentJob = mHudModel.CurrentOccupation;

         if (currentJob != null && IsJobTrackerJob(currentJob) && JobTrackerVisibility)
         {
            Dictionary<uint, TaskInfo> taskList = currentJob.ActiveJobTasks;
            if (taskList.Count > 0)
            {
               if (mJobTrackerWindowJobText.Visible && mHudModel.SimOnJobLot)
               {
                  // Work around for the flow bug. Show the Job Tracker after the sim sees their boss.
                  mShowJobTracker = true;
               }
               // The job text window is hidden once tasks exist, and the rows are rebuilt from
               // scratch.
               mJobTrackerWindowJobText.Visible = false;

               mJobTrackerTaskItemGrid.Clear();

               // The job title goes into child 1, found by a deep search of the tracker window,
               // and its auto-size growth is later added to the window height.
               Text jobText = mJobTrackerWindow.GetChildByID((uint)ControlIDs.JobTrackerTaskText, true) as Text;
               jobText.Caption = currentJob.ActiveJobTitle;
               float textHeightOld = jobText.Area.Height;
               jobText.AutoSize(true);
               Rect textBounds = jobText.Area;
               float textHeightGrowth = textBounds.Height - textHeightOld;

               {
                  // Extra info lines come first, each loaded as a row from its own layout copy,
                  // and the task rows follow.
                  List<string> jobExtraInfo = currentJob.ActiveJobExtraInfo();
                  if (jobExtraInfo != null)
                  {
                     ResourceKey infoGridCellKey = ResourceKey.CreateUILayoutKey("HUDJobTrackerTaskItemExtraInfo", 0);
                     foreach (string s in jobExtraInfo)
                     {
                        Window infoWin = UIManager.LoadLayout(infoGridCellKey).GetWindowByExportID((int)ControlIDs.JobTrackerTaskHeader) as Window;
                        if (infoWin != null)
                        {
                           WindowBase labelWin = infoWin.GetChildByID((uint)ControlIDs.JobTrackerTaskText, true);
                           labelWin.Caption = s;
                        }

                        ItemGridCellItem item = new ItemGridCellItem(infoWin, null);
                        mJobTrackerTaskItemGrid.AddItem(item);
                     }
                  }
               }

               ResourceKey gridCellKey = ResourceKey.CreateUILayoutKey("HUDJobTrackerTaskItem", 0);
               foreach (TaskInfo info in taskList.Values)
               {
                  Window taskWin = UIManager.LoadLayout(gridCellKey).GetWindowByExportID((int)ControlIDs.JobTrackerTaskHeader) as Window;
                  if (taskWin != null)
                  {
                     Text label = taskWin.GetChildByID((uint)ControlIDs.JobTrackerTaskText, true) as Text;
                     label.Caption = info.TaskDescription;

                     // Completed tasks show the complete icon (child 3); the incomplete icon is
                     // left as the layout has it.
                     if (info.IsComplete)
                     {
                        WindowBase completeIcon = taskWin.GetChildByID((uint)ControlIDs.JobTrackerTaskIconComplete, true);
                        completeIcon.Visible = true;
                     }
                  }

                  ItemGridCellItem item = new ItemGridCellItem(taskWin, null);
                  mJobTrackerTaskItemGrid.AddItem(item);
               }

               // The grid shows every row, so its height becomes cell height times row count; 3
               // rows of 20 pixels give 60. The window grows downward by the text and grid growth
               // together.
               mJobTrackerTaskItemGrid.VisibleRows = (uint)mJobTrackerTaskItemGrid.Count;
               mJobTrackerTaskItemGrid.Visible = true;

               float gridHeightOld = mJobTrackerTaskItemGrid.Area.Height;
               Rect gridSize = mJobTrackerTaskItemGrid.Area;
               gridSize.Height = mJobTrackerTaskItemGrid.CellArea.y * mJobTrackerTaskItemGrid.VisibleRows;
               mJobTrackerTaskItemGrid.Area = gridSize;
               gridSize = mJobTrackerTaskItemGrid.Area;
               float gridHeightGrowth = gridSize.Height - gridHeightOld;
               float heightGrowth = textHeightGrowth + gridHeightGrowth;

               Rect windowArea = mJobTrackerWindow.Area;
               gridHeightOld = windowArea.Height;
               windowArea.Height += heightGrowth;
               mJobTrackerWindow.Area = windowArea;

               // The height changed, so the skewer overlap is checked again before the window is
               // shown.
               CheckSkewerDisplacement();

               JobTrackerWindowVisible = true;
               return;
            }
         }

         JobTrackerWindowVisible = false;
      }

      /// <summary>
      /// Moves the tracker's parent sideways when the tracker's bottom plus 10 pixels of padding
      /// lies below the topmost pet or sim skewer; the parent then moves to that skewer's x plus
      /// 80. Pets are checked first, and only when their position is valid; with no overlap x goes
      /// back to 0. Example: bottom at 400 and sim skewer at y 405, x 20 gives 410 &gt; 405, so x
      /// becomes 100.
      /// </summary>
      private void CheckSkewerDisplacement()
      {
         WindowBase skewerWindow = mJobTrackerWindow.Parent;
         // The tracker's bottom-right corner is converted to screen space through its parent.
         float checkHeight = skewerWindow.WindowToScreen(mJobTrackerWindow.Area.BottomRight).y + kSkewerPadding;
         Vector2 simSkewerPos = Skewer.GetMinumumSimSkewerPosition();
         Vector2 petSkewerPos = Skewer.GetMinumumPetSkewerPosition();

         if (petSkewerPos != Vector2.Invalid && checkHeight > petSkewerPos.y)
         {
            skewerWindow.Position = new Vector2(petSkewerPos.x + kSkewerDisplacement, skewerWindow.Position.y);
         }
         else if (checkHeight > simSkewerPos.y)
         {
            skewerWindow.Position = new Vector2(simSkewerPos.x + kSkewerDisplacement, skewerWindow.Position.y);
         }
         else
         {
            skewerWindow.Position = new Vector2(0, skewerWindow.Position.y);
         }
      }


      #endregion
      #endregion //Update Methods          

      #region ITooltippable Members

      /// <summary>
      /// Returns a key for the tooltip content. Over a slot, the lifetime frame or the staging
      /// button it is the hovered dream's hash; over the job tracker window or grid it is the
      /// career GUID when the active occupation wants a tooltip. In all other cases it is 0.
      /// </summary>
      ulong ITooltippable.ShouldShowTooltip(Vector2 mousePosition, WindowBase mousedOverWindow)
      {
         bool mouseOverPromiseSlot = false;
         for (int i = 0; i < mWishSlotButtons.Length; ++i)
         {
            if (mousedOverWindow == mWishSlotButtons[i])
            {
               mouseOverPromiseSlot = true;
            }
         }
         if (mouseOverPromiseSlot || mousedOverWindow == mWishLifetimeFrameWin || mousedOverWindow == mWishStagingAreaButton)
         {
            IDreamAndPromise dream = mousedOverWindow.Tag as IDreamAndPromise;
            if (dream != null)
            {
               return (ulong)dream.GetHashCode();
            }
         }

         switch (mousedOverWindow.ID)
         {
            case (uint)ControlIDs.JobTrackerWindow:
            case (uint)ControlIDs.JobTrackerTaskItemGrid:
               IOccupationEntry occupation = mHudModel.CurrentOccupation;
               if (occupation != null && occupation.IsActive && occupation.ShouldShowJobTrackerTooltip)
               {
                  return occupation.CareerGuid;
               }
               break;
         }

         return 0;
      }

      /// <summary>
      /// Builds the tooltip that ShouldShowTooltip's key stands for, checking the same windows in
      /// the same order.
      /// </summary>
      Tooltip ITooltippable.CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
      {
         bool mouseOverPromiseSlot = false;
         for (int i = 0; i < mWishSlotButtons.Length; ++i)
         {
            if (mousedOverWindow == mWishSlotButtons[i])
            {
               mouseOverPromiseSlot = true;
            }
         }

         bool mouseOverStagingArea = (mousedOverWindow == mWishStagingAreaButton);
         if (mouseOverPromiseSlot || mousedOverWindow == mWishLifetimeFrameWin || mouseOverStagingArea)
         {
            IDreamAndPromise dream = mousedOverWindow.Tag as IDreamAndPromise;
            if (dream != null)
            {
               Tooltip dreamTooltip;
               // Ordinary wishes get a WishTooltip that is told whether it sits over the staging
               // area. The lifetime frame or any major wish gets a LifetimeWishTooltip, flagged
               // true unless it is hovered in the staging area.
               if (mousedOverWindow != mWishLifetimeFrameWin && !dream.IsMajorWish)
               {
                  dreamTooltip = new WishTooltip(dream, mouseOverStagingArea);
               }
               else
               {
                  dreamTooltip = new LifetimeWishTooltip(dream, !mouseOverStagingArea);
               }

               // Major wishes anchor to the lifetime anchor and others to the wish anchor; the
               // tooltip is then raised by its own height.
               Window tooltipWindow = dream.IsMajorWish ? mLifetimeWishTooltipAnchorWin : mWishTooltipAnchorWin;
               tooltipPosition = tooltipWindow.Parent.WindowToScreen(new Vector2(tooltipWindow.Area.TopLeft.x, tooltipWindow.Area.BottomRight.y));
               tooltipPosition.y -= dreamTooltip.TooltipWindow.Area.Height; // move the tooltip up so it doesn't block the dream meter.

               return dreamTooltip;
            }
         }

         switch (mousedOverWindow.ID)
         {
            case (uint)ControlIDs.JobTrackerWindow:
            case (uint)ControlIDs.JobTrackerTaskItemGrid:
               IOccupationEntry occupation = mHudModel.CurrentOccupation;
               if (occupation != null && occupation.IsActive && occupation.ShouldShowJobTrackerTooltip)
               {
                  return occupation.JobTrackerTooltip();
               }
               break;
         }

         return null;
      }

      /// <summary>
      /// Nothing needs cleaning up when a tooltip hides.
      /// </summary>
      void ITooltippable.NotifyTooltipHidden()
      {
      }

      /// <summary>
      /// Keeps the default tooltip timing and leaves the ref values unchanged.
      /// </summary>
      bool ITooltippable.UseDefaultTiming(ref float startTime, ref float timeoutTime, ref float transitionTime)
      {
         return true;
      }


      #endregion
   }
}
