/*
 * Shows the active sim's relationships as a single row of entries in a resizable grid, filtered by
 * category buttons and sorted by RelationshipCompare. Repopulate rebuilds the whole grid from the
 * model's relationship dictionary, while OnTick applies coalesced change notices in place and
 * falls back to Repopulate when entries were added or removed, or the last-talked-to sim changed.
 * While the panel is hidden, model events only set mbForceUpdate, and OnVisibilityChange does the
 * deferred rebuild when it is shown. A drag handle widens or narrows the panel in whole-column
 * steps, never below its width at Init.
 */
using Sims3.SimIFace;
using Sims3.UI.CAS;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Sims3.UI.Hud
{
	internal class RelationshipsPanel : Panel
	{
		/// <summary>
		/// Orders dictionary entries boxed as KeyValuePair objects for ArrayList.Sort. The tests
		/// run in this order: the same relationship object, the last-interacted sim, full
		/// ISimDescription keys ahead of mini ones, kVisitors flag, kUnknownVisitor flag, then
		/// higher Value first. For example, two full descriptions with no visitor flags and values
		/// 40 and -10 put the 40 entry first.
		/// </summary>
		private class RelationshipCompare : IComparer
		{
			public int Compare(object x, object y)
			{
				KeyValuePair<IMiniSimDescription, IRelationship> xPair = (KeyValuePair<IMiniSimDescription, IRelationship>)x;
				KeyValuePair<IMiniSimDescription, IRelationship> yPair = (KeyValuePair<IMiniSimDescription, IRelationship>)y;
				bool xIsSimDesc = xPair.Key is ISimDescription;
				bool yIsSimDesc = yPair.Key is ISimDescription;
				IRelationship xRelationship = xPair.Value;
				IRelationship yRelationship = yPair.Value;
				if (xRelationship == yRelationship)
				{
					return 0;
				}
				// The sim stored by UpdateLastTalkedTo always sorts to the front, ahead of every
				// other rule.
				if (xRelationship.SimDescID == sLastInteractedWith)
				{
					return -1;
				}
				if (yRelationship.SimDescID == sLastInteractedWith)
				{
					return 1;
				}
				if (xIsSimDesc && !yIsSimDesc)
				{
					return -1;
				}
				if (yIsSimDesc && !xIsSimDesc)
				{
					return 1;
				}
				if ((xRelationship.Type & RelationshipCategory.kVisitors) != 0 && (yRelationship.Type & RelationshipCategory.kVisitors) == 0)
				{
					return -1;
				}
				if ((xRelationship.Type & RelationshipCategory.kVisitors) == 0 && (yRelationship.Type & RelationshipCategory.kVisitors) != 0)
				{
					return 1;
				}
				if ((xRelationship.Type & RelationshipCategory.kUnknownVisitor) != 0 && (yRelationship.Type & RelationshipCategory.kUnknownVisitor) == 0)
				{
					return -1;
				}
				if ((xRelationship.Type & RelationshipCategory.kUnknownVisitor) == 0 && (yRelationship.Type & RelationshipCategory.kUnknownVisitor) != 0)
				{
					return 1;
				}
				if (xRelationship.Value > yRelationship.Value)
				{
					return -1;
				}
				if (xRelationship.Value < yRelationship.Value)
				{
					return 1;
				}
				return 0;
			}
		}

		/// <summary>
		/// Literal IDs passed to GetChildByID below match these members; for example, 2525709572 is
		/// DragIconWindow and 37 is EntryLTREffectWin. The Entry members are IDs inside one grid
		/// entry's layout.
		/// </summary>
		private enum ControlIDs : uint
		{
			Base = 2525709568u,
			DragWindow,
			Table = 2525709571u,
			DragIconWindow,
			AllButton,
			FamilyButton,
			FriendsButton,
			CoworkersButton,
			VisitorsButton,
			RelItemGrid,
			EntryThumbWindow = 2u,
			EntryRelTypeText,
			EntryFillControl = 5u,
			EntryBackground = 11u,
			EntryAnchorWin = 8u,
			EntryVisitorWin = 9u,
			EntryDisabledWin,
			EntryInputEater = 12u,
			EntryRelativeIconWin = 33u,
			EntryCoworkerIconWin,
			EntryBossIconWin,
			EntryProfessorIconWin = 245179312u,
			EntryLTRIconWin = 36u,
			EntryLTREffectWin,
			EntryLocationIconWin,
			EntryRoommateIcon = 244031360u,
			EntryVampireWin = 39u,
			EntryHuntedByVampire,
			EntryWerewolfWin,
			EntryWitchWin = 228497392u,
			EntryFairyWin = 228498192u,
			EntryCheatWin = 1031173u
		}

		/// <summary>
		/// Seconds the last-talked-to sim stays pinned to the front after the model stops reporting
		/// one.
		/// </summary>
		private const float kLastInteractedTime = 10f;

		/// <summary>
		/// Dragging is allowed only when the screen is wider than this; OnDragWindowFocusAcquired
		/// compares against the same value written as a literal.
		/// </summary>
		private const float kMinScreenWidthForDrag = 1024f;

		private static Layout sLayout;

		private static RelationshipsPanel sInstance;

		/// <summary>
		/// SimDescriptionId of the last-talked-to sim, read by the comparer; 0 means none, which
		/// ClearTask restores.
		/// </summary>
		public static ulong sLastInteractedWith;

		private ResourceKey mGridEntryLayoutKey = ResourceKey.kInvalidResourceKey;

		private IHudModel mHudModel;

		private Button mCoworkerFilter;

		private ItemGrid mRelItemGrid;

		private Vector2 mInitialPosition;

		private Window mDragWindow;

		private Window mDragIconWindow;

		private bool mbAllowDragging = true;

		private bool mbDragging;

		private float mInitialWidth;

		private float mAnchor;

		/// <summary>
		/// True while an OnTick handler is queued, so repeated change notices within one frame
		/// cause one update.
		/// </summary>
		private bool mDirtyFlag;

		/// <summary>
		/// Set by events that arrive while the panel is hidden; OnVisibilityChange then does a full
		/// Repopulate instead of an in-place update.
		/// </summary>
		private bool mbForceUpdate;

		/// <summary>
		/// When false, the next Repopulate does not scroll back to the old position; Repopulate
		/// sets it back to true afterwards.
		/// </summary>
		private bool mbKeepGridIndexPosition = true;

		/// <summary>
		/// Bit mask tested against each relationship's Type; an entry is shown when any bit
		/// overlaps.
		/// </summary>
		private RelationshipCategory mCurrentFilter;

		/// <summary>
		/// Ids of sims whose relationship label changed, so a rebuilt entry can play the change
		/// effect.
		/// </summary>
		private List<ulong> mSimLTRChangedList = new List<ulong>();

		private OneShotFunctionTask mLastInteractedWithTask;

		private KnownInfoTooltip mToolTip;

		internal static RelationshipsPanel Instance => sInstance;

		/// <summary>
		/// Loads the layout into the HUD; the panel's constructor and Init run through the layout
		/// system, which is where sInstance gets set.
		/// </summary>
		internal static void Load()
		{
			sLayout = UIManager.LoadLayoutAndAddToWindow(ResourceKey.CreateUILayoutKey("HUDRelationshipsPanel", 0u), UICategory.NewHUD);
		}

		/// <summary>
		/// Shuts down and disposes the layout, then clears both statics so Instance reports null
		/// afterwards.
		/// </summary>
		internal static void Unload()
		{
			if (sLayout != null)
			{
				sLayout.Shutdown();
				sLayout.Dispose();
				sLayout = null;
			}
			sInstance = null;
		}

		/// <summary>
		/// Outside hook that queues a deferred update; does nothing when the panel is not loaded.
		/// </summary>
		public static void SocializeStarted()
		{
			if (Instance != null)
			{
				Instance.OnRelationshipsChanged();
			}
		}

		public RelationshipsPanel(uint winHandle)
			: base(winHandle)
		{
			mHudModel = HudController.Instance.Model;
			mGridEntryLayoutKey = ResourceKey.CreateUILayoutKey("HudRelationshipsPanelEntry", 0u);
		}

		/// <summary>
		/// Finds the child controls, wires the buttons and model events, and builds the first grid.
		/// mRelItemGrid and mCurrentFilter must be set before Repopulate runs.
		/// </summary>
		public override void Init()
		{
			sInstance = this;
			base.Init();
			mInitialPosition = Position;
			mbDragging = false;
			mDragIconWindow = (GetChildByID(2525709572u, true) as Window);
			mDragIconWindow.MouseDown += OnCapturedMouseButtonEvent;
			mDragIconWindow.FocusAcquired += OnDragWindowFocusAcquired;
			mDragIconWindow.FocusLost += OnDragIconWindowFocusLost;
			mDragWindow = (GetChildByID(2525709569u, true) as Window);
			// The drag window's starting width is the minimum that drag and area handlers keep.
			mInitialWidth = mDragWindow.Area.Width;
			mRelItemGrid = (GetChildByID(2525709578u, true) as ItemGrid);
			ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
			// The All, Family, Friends and Visitors buttons all share OnSortClick, which tells
			// them apart by sender ID.
			Button button = GetChildByID(2525709573u, true) as Button;
			button.Click += OnSortClick;
			button = (GetChildByID(2525709574u, true) as Button);
			button.Click += OnSortClick;
			button = (GetChildByID(2525709575u, true) as Button);
			button.Click += OnSortClick;
			button = (GetChildByID(2525709577u, true) as Button);
			button.Click += OnSortClick;
			// Kept in a field because OnSimAgeChanged hides it for children and pets.
			mCoworkerFilter = (GetChildByID(2525709576u, true) as Button);
			mCoworkerFilter.Click += OnSortClick;
			mCurrentFilter = RelationshipCategory.kAll;
			Repopulate(mHudModel.CurrentRelationships);
			mHudModel.SimChanged += OnSimChanged;
			mHudModel.SimAgeChanged += OnSimAgeChanged;
			mHudModel.CareerUpdated += OnCareerUpdated;
			mHudModel.OccultUpdated += OnOccultChanged;
			mHudModel.RelationshipsChanged += OnRelationshipsChanged;
			mHudModel.SimAppearanceChanged += OnSimAppearanceChanged;
			mHudModel.VisitorsChanged += OnVisitorsChanged;
			mHudModel.SimCurrentWorldChanged += OnSimCurrentWorldChanged;
			VisibilityChange += OnVisibilityChange;
			AreaChange += OnAreaChanged;
		}

		/// <summary>
		/// When the drag window's right edge passes the right edge of the top UI window, the panel
		/// shrinks back to mInitialWidth. For example, with an initial width of 400 and a current
		/// width of 600, delta is -200, and both the grid and the drag window lose 200.
		/// </summary>
		private void OnAreaChanged(WindowBase sender, UIAreaChangeEventArgs eventArgs)
		{
			Vector2 topRight = UIManager.GetUITopWindow().Parent.WindowToScreen(UIManager.GetUITopWindow().Area.BottomRight);
			Rect area = mDragWindow.Area;
			float right = mDragWindow.Parent.WindowToScreen(area.BottomRight).x;
			if (right > topRight.x)
			{
				float delta = mInitialWidth - area.Width;
				Rect gridArea = mRelItemGrid.Area;
				gridArea.Width += delta;
				mRelItemGrid.Area = gridArea;
				// Visible columns are the grid width over one cell plus its padding; for example,
				// 500 / (90 + 10) rounds to 5.
				mRelItemGrid.VisibleColumns = (uint)Math.Round(gridArea.Width / (mRelItemGrid.CellArea.x + mRelItemGrid.CellPadding.Width));
				area.Width += delta;
				mDragWindow.Area = area;
			}
		}

		/// <summary>
		/// Destroys any pending clear timer so ClearTask cannot run on a disposed panel, then
		/// removes the model handlers added in Init.
		/// </summary>
		public override void Dispose()
		{
			if (mLastInteractedWithTask != null)
			{
				Simulator.DestroyObject(mLastInteractedWithTask.ObjectId);
				mLastInteractedWithTask = null;
			}
			mHudModel.SimChanged -= OnSimChanged;
			mHudModel.SimAgeChanged -= OnSimAgeChanged;
			mHudModel.CareerUpdated -= OnCareerUpdated;
			mHudModel.OccultUpdated -= OnOccultChanged;
			mHudModel.RelationshipsChanged -= OnRelationshipsChanged;
			mHudModel.SimAppearanceChanged -= OnSimAppearanceChanged;
			mHudModel.VisitorsChanged -= OnVisitorsChanged;
			mHudModel.SimCurrentWorldChanged -= OnSimCurrentWorldChanged;
			AreaChange -= OnAreaChanged;
			sInstance = null;
			base.Dispose();
		}

		/// <summary>
		/// Rebuilds the grid from the dictionary: it keeps entries that match mCurrentFilter, sorts
		/// them, and adds one cell per entry. A full rebuild makes any queued OnTick pointless, so
		/// that handler is removed and both update flags are cleared. If the entry layout key is
		/// invalid, the grid is left empty.
		/// </summary>
		private void Repopulate(Dictionary<IMiniSimDescription, IRelationship> relationships)
		{
			int firstVisible = mRelItemGrid.GetFirstVisibleItem();
			mbForceUpdate = false;
			mDirtyFlag = false;
			Tick -= OnTick;
			mRelItemGrid.Clear();
			ArrayList entries = new ArrayList();
			if (mGridEntryLayoutKey != ResourceKey.kInvalidResourceKey)
			{
				foreach (KeyValuePair<IMiniSimDescription, IRelationship> relationship in relationships)
				{
					if ((relationship.Value.Type & mCurrentFilter) != 0)
					{
						entries.Add(relationship);
					}
				}
				entries.Sort(new RelationshipCompare());
			}
			foreach (KeyValuePair<IMiniSimDescription, IRelationship> entry in entries)
			{
				AddRelationToGrid(entry.Key, entry.Value);
			}
			entries.Clear();
			// Restores the scroll position by making the last item of the old page visible. For
			// example, with first visible item 10 and 5 columns, item 14 is shown, clamped to the
			// last item.
			if (mbKeepGridIndexPosition && firstVisible >= 0)
			{
				firstVisible += (int)mRelItemGrid.VisibleColumns - 1;
				if (firstVisible >= mRelItemGrid.Count)
				{
					firstVisible = mRelItemGrid.Count - 1;
				}
				mRelItemGrid.MakeItemVisible(firstVisible);
			}
			mbKeepGridIndexPosition = true;
		}

		/// <summary>
		/// Builds one cell from a freshly loaded entry layout. The cell tag is the relationship
		/// (read by CellTags scans), the entry window's Tag is the description (read by OnTick and
		/// the click handlers), and the thumbnail's Tag is the sim's ObjectGuid (read on
		/// right-click).
		/// </summary>
		private void AddRelationToGrid(IMiniSimDescription simDesc, IRelationship relationship)
		{
			Window window = UIManager.LoadLayout(mGridEntryLayoutKey).GetWindowByExportID(1) as Window;
			if (window != null)
			{
				mRelItemGrid.AddItem(new ItemGridCellItem(window, relationship));
				window.Tag = simDesc;
				Window childWindow = (window.GetChildByID(2u, true) as Window);
				childWindow.CreateTooltipCallbackFunction = CreateKnownInfoToolTip;
				childWindow.Tag = relationship.SimGuid;
				// Relatives and visitors get the handler that also supports right-click camera
				// moves; every other sim gets left-click picking only.
				if ((relationship.Type & RelationshipCategory.kRelative) != 0 || (relationship.Type & RelationshipCategory.kVisitors) != 0 || (relationship.Type & RelationshipCategory.kUnknownVisitor) != 0)
				{
					childWindow.MouseUp += OnSimOnLotMouseUp;
				}
				else
				{
					childWindow.MouseUp += OnSimNotOnLotMouseUp;
				}
				// Each child forwards mouse wheel events to the grid, so scrolling works over any
				// part of an entry.
				childWindow.MouseWheel += mRelItemGrid.OnGridMouseWheel;
				ImageDrawable imageDrawable = childWindow.Drawable as ImageDrawable;
				if (imageDrawable != null)
				{
					ThumbnailKey thumbnailKey = simDesc.GetThumbnailKey(ThumbnailSize.Large, 0);
					thumbnailKey.mCamera = ThumbnailCamera.Default;
					imageDrawable.Image = UIManager.GetThumbnailImage(thumbnailKey);
					childWindow.Invalidate();
				}
				childWindow = (window.GetChildByID(8u, true) as Window);
				childWindow.MouseWheel += mRelItemGrid.OnGridMouseWheel;
				// Unknown visitors get a generic tooltip and no Tag on the anchor, which is how
				// CreateKnownInfoToolTip later tells them apart.
				if ((relationship.Type & RelationshipCategory.kUnknownVisitor) != 0)
				{
					childWindow.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Hud/RelationshipsPanel:Visitor");
				}
				else
				{
					childWindow.Tag = simDesc;
					childWindow.TooltipText = relationship.Entry;
				}
				Text relTypeText = (window.GetChildByID(3u, true) as Text);
				relTypeText.Caption = relationship.CurrentLTRNameLocalized;
				FillBarController fillBarController = window.GetChildByID(5u, true) as FillBarController;
				if (fillBarController != null)
				{
					// Relationship values are shown on a -100 to 100 bar.
					fillBarController.Initialize(-100f, 100f, relationship.Value);
					if (mHudModel.CheatsEnabled)
					{
						fillBarController.EnableCheatWindow(simDesc);
						fillBarController.CheatBarDragged += OnRelationshipDrag;
					}
					fillBarController.MouseWheel += mRelItemGrid.OnGridMouseWheel;
				}
				childWindow = (fillBarController.GetChildByID(1031173u, true) as Window);
				childWindow.MouseWheel += mRelItemGrid.OnGridMouseWheel;
				if ((relationship.SimGuid != ObjectGuid.InvalidObjectGuid && (relationship.Type & RelationshipCategory.kVisitors) != 0) || (relationship.Type & RelationshipCategory.kUnknownVisitor) != 0)
				{
					childWindow = (window.GetChildByID(9u, true) as Window);
					if (childWindow != null)
					{
						childWindow.Visible = true;
						childWindow.MouseWheel += mRelItemGrid.OnGridMouseWheel;
					}
				}
				// A zero CurrentLTRName leaves the label icon hidden.
				if (relationship.CurrentLTRName != 0)
				{
					childWindow = (window.GetChildByID(36u, true) as Window);
					if (childWindow != null)
					{
						childWindow.TooltipText = relationship.CurrentLTRNameLocalized;
						imageDrawable = childWindow.Drawable as ImageDrawable;
						if (imageDrawable != null)
						{
							imageDrawable.Image = UIManager.LoadUIImage(RelationshipFunctions.GetLTRRelationshipImageKey(relationship.CurrentLTRName, relationship.IsPetToPetRelationship));
						}
						childWindow.Visible = true;
						childWindow.Invalidate();
						// Sims that OnTick marked as changed before a rebuild show the change
						// effect; FadeNotifyEffectFinished hides it again. Removing the handler
						// before adding it stops it from being attached twice.
						if (mSimLTRChangedList.Count > 0 && mSimLTRChangedList.Contains(simDesc.SimDescriptionId))
						{
							childWindow = (window.GetChildByID(37u, true) as Window);
							childWindow.FadeTransitionFinished -= FadeNotifyEffectFinished;
							childWindow.FadeTransitionFinished += FadeNotifyEffectFinished;
							childWindow.Visible = true;
						}
						childWindow.MouseWheel += mRelItemGrid.OnGridMouseWheel;
					}
				}
				if (relationship.AreRoommates)
				{
					childWindow = (window.GetChildByID(244031360u, true) as Window);
					if (childWindow != null)
					{
						childWindow.Visible = true;
						childWindow.MouseWheel += mRelItemGrid.OnGridMouseWheel;
					}
				}
				// Boss, professor and coworker are exclusive in that order, so a boss who is also
				// a coworker shows only the boss icon.
				if ((relationship.Type & RelationshipCategory.kBoss) != 0)
				{
					childWindow = (window.GetChildByID(35u, true) as Window);
					if (childWindow != null)
					{
						childWindow.Visible = true;
						childWindow.MouseWheel += mRelItemGrid.OnGridMouseWheel;
					}
				}
				else if ((relationship.Type & RelationshipCategory.kProfessor) != 0)
				{
					childWindow = (window.GetChildByID(245179312u, true) as Window);
					if (childWindow != null)
					{
						childWindow.Visible = true;
						childWindow.MouseWheel += mRelItemGrid.OnGridMouseWheel;
					}
				}
				else if ((relationship.Type & RelationshipCategory.kCoworker) != 0)
				{
					childWindow = (window.GetChildByID(34u, true) as Window);
					if (!string.IsNullOrEmpty(relationship.CoworkerTitle) && childWindow != null)
					{
						childWindow.TooltipText = relationship.CoworkerTitle;
						childWindow.Visible = true;
						childWindow.MouseWheel += mRelItemGrid.OnGridMouseWheel;
					}
				}
				// The family icon is skipped for roommates, who show the roommate icon instead.
				if (!string.IsNullOrEmpty(relationship.FamilialString) && !relationship.AreRoommates)
				{
					childWindow = (window.GetChildByID(33u, true) as Window);
					if (childWindow != null)
					{
						childWindow.TooltipText = relationship.FamilialString;
						childWindow.Visible = true;
						childWindow.MouseWheel += mRelItemGrid.OnGridMouseWheel;
					}
				}
				// The location icon appears only when the model returns an icon name for the sim's
				// home world.
				string text = mHudModel.LocationIconName(simDesc.HomeWorld);
				if (text != null)
				{
					childWindow = (window.GetChildByID(38u, true) as Window);
					if (childWindow != null)
					{
						imageDrawable = childWindow.Drawable as ImageDrawable;
						imageDrawable.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(text, 0u));
						childWindow.Invalidate();
						childWindow.Visible = true;
						childWindow.MouseWheel += mRelItemGrid.OnGridMouseWheel;
					}
				}
				if (relationship.DisabledLook)
				{
					childWindow = (window.GetChildByID(10u, true) as Window);
					if (childWindow != null)
					{
						childWindow.Visible = true;
						childWindow.MouseWheel += mRelItemGrid.OnGridMouseWheel;
					}
				}
				if (simDesc.IsVampire)
				{
					childWindow = (window.GetChildByID(39u, true) as Window);
					if (childWindow != null)
					{
						childWindow.Visible = true;
						childWindow.MouseWheel += mRelItemGrid.OnGridMouseWheel;
					}
				}
				if (simDesc.IsWerewolf)
				{
					childWindow = (window.GetChildByID(41u, true) as Window);
					if (childWindow != null)
					{
						childWindow.Visible = true;
						childWindow.MouseWheel += mRelItemGrid.OnGridMouseWheel;
					}
				}
				if (simDesc.IsFairy)
				{
					childWindow = (window.GetChildByID(228498192u, true) as Window);
					if (childWindow != null)
					{
						childWindow.Visible = true;
						childWindow.MouseWheel += mRelItemGrid.OnGridMouseWheel;
					}
				}
				if (simDesc.IsWitch)
				{
					childWindow = (window.GetChildByID(228497392u, true) as Window);
					if (childWindow != null)
					{
						childWindow.Visible = true;
						childWindow.MouseWheel += mRelItemGrid.OnGridMouseWheel;
					}
				}
				if ((relationship.Type & RelationshipCategory.kHuntedByVampire) != 0)
				{
					childWindow = (window.GetChildByID(40u, true) as Window);
					if (childWindow != null)
					{
						childWindow.Visible = true;
						childWindow.MouseWheel += mRelItemGrid.OnGridMouseWheel;
					}
				}
				childWindow = (window.GetChildByID(12u, true) as Window);
				childWindow.MouseWheel += mRelItemGrid.OnGridMouseWheel;
			}
		}

		/// <summary>
		/// Updates only the value of an existing entry's fill bar, without rebuilding the entry.
		/// </summary>
		private void UpdateRelBar(Window parentWindow, float value)
		{
			if (parentWindow != null)
			{
				FillBarController fillBarController = parentWindow.GetChildByID(5u, true) as FillBarController;
				if (fillBarController != null)
				{
					fillBarController.Value = value;
				}
			}
		}

		/// <summary>
		/// Tooltip callback for an entry's thumbnail. It reads the anchor window: if the anchor has
		/// a description Tag, it shows the sim's known info; if the anchor only has tooltip text
		/// (an unknown visitor), it shows a title and description tooltip; otherwise there is no
		/// tooltip.
		/// </summary>
		private Tooltip CreateKnownInfoToolTip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
		{
			Window window = parent.GetChildByID(8u, true) as Window;
			if (window != null)
			{
				IMiniSimDescription miniSimDescription = window.Tag as IMiniSimDescription;
				if (miniSimDescription != null)
				{
					mToolTip = new KnownInfoTooltip(miniSimDescription.FullName, window.TooltipText, miniSimDescription.HomeWorld, mHudModel.GetKnownInfo(miniSimDescription));
					// Moves the tooltip back by the mouse's offset from the anchor and then by the
					// tooltip's own width and height, so it opens up and to the left of the
					// anchor.
					tooltipPosition = tooltipPosition - (mousePosition - parent.Position - window.Position) - new Vector2(mToolTip.TooltipWindow.Area.Width, mToolTip.TooltipWindow.Area.Height);
					return mToolTip;
				}
				if (!string.IsNullOrEmpty(window.TooltipText))
				{
					ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
					TitleDescriptionTooltip titleDescriptionTooltip = new TitleDescriptionTooltip(window.TooltipText, localizationModel.LocalizeString("Ui/Tooltip/HUD/RelationshipsPanel:UnkownVisitor"));
					tooltipPosition = tooltipPosition - (mousePosition - parent.Position - window.Position) - new Vector2(titleDescriptionTooltip.TooltipWindow.Area.Width, titleDescriptionTooltip.TooltipWindow.Area.Height);
					return titleDescriptionTooltip;
				}
			}
			return null;
		}

		/// <summary>
		/// Focus on the drag handle turns on dragging and a drag cursor only on screens wider than
		/// kMinScreenWidthForDrag; narrower screens block the drag for this focus.
		/// </summary>
		private void OnDragWindowFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			if (UIManager.ScreenArea.Width > 1024f)
			{
				mbAllowDragging = true;
				UIManager.SetOverrideCursor(95342849u);
			}
			else
			{
				mbAllowDragging = false;
			}
		}

		private void OnDragIconWindowFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			mbAllowDragging = true;
			UIManager.SetOverrideCursor(0u);
		}

		/// <summary>
		/// On a left press with dragging allowed, subscribes release and move handlers and captures
		/// the mouse, so moves outside the handle still arrive until release. The mbDragging check
		/// stops a second press from subscribing again.
		/// </summary>
		private void OnCapturedMouseButtonEvent(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
			{
				if (mbAllowDragging && !mbDragging)
				{
					UIManager.SetOverrideCursor(95342850u);
					sender.MouseUp += OnReleaseMouseButtonEvent;
					sender.MouseMove += OnMouseMoveEvent;
					UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
					mAnchor = sender.WindowToScreen(eventArgs.MousePosition).x;
					mbDragging = true;
					eventArgs.Handled = true;
				}
			}
		}

		/// <summary>
		/// Undoes exactly what OnCapturedMouseButtonEvent set up; it only acts while a drag is
		/// active.
		/// </summary>
		private void OnReleaseMouseButtonEvent(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
			{
				if (mbDragging)
				{
					UIManager.SetOverrideCursor(0u);
					sender.MouseUp -= OnReleaseMouseButtonEvent;
					sender.MouseMove -= OnMouseMoveEvent;
					UIManager.ReleaseCapture(InputContext.kICMouse, sender);
					mbDragging = false;
					eventArgs.Handled = true;
				}
			}
		}

		/// <summary>
		/// Resizes while dragging. The offset from the drag window's right edge proposes a width,
		/// and the grid and window are changed only when the column count would change, by exactly
		/// one column in the drag direction.
		/// </summary>
		public void OnMouseMoveEvent(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (mbDragging)
			{
				Rect area = mDragWindow.Area;
				float mouseX = sender.WindowToScreen(eventArgs.MousePosition).x;
				float delta = mouseX - mDragWindow.Parent.WindowToScreen(area.BottomRight).x;
				float width = area.Width + delta;
				Vector2 topRight = UIManager.GetUITopWindow().Parent.WindowToScreen(UIManager.GetUITopWindow().Area.BottomRight);
				// Moves that would go below the initial width, or with the mouse at or past the
				// screen's right edge, are ignored.
				if (!(width < mInitialWidth) && !(mouseX >= topRight.x))
				{
					Rect gridArea = mRelItemGrid.Area;
					gridArea.Width += delta;
					// For example, a 90-wide cell with 8 left padding gives a 100-wide column; a
					// grid of 480 plus 20 grid padding dragged 80 wider gives round(580 / 100) = 6
					// instead of 5, so it grows by exactly 100.
					float columnWidth = mRelItemGrid.CellArea.x + mRelItemGrid.CellPadding.TopLeft.x + 2f;
					uint columns = (uint)Math.Round((gridArea.Width + mRelItemGrid.GridPadding.Width) / columnWidth);
					if (columns != mRelItemGrid.VisibleColumns)
					{
						delta = ((delta > 0f) ? columnWidth : (0f - columnWidth));
						if (columns > mRelItemGrid.VisibleColumns)
						{
							// When growing, the step is dropped if the proposed width is too far
							// from the one-column-wider width, or if the widened panel would pass
							// the screen's right edge; area is only used for that edge test.
							float newWidth = mDragWindow.Area.Width + delta;
							float difference = Math.Abs(width - newWidth);
							if (difference > newWidth - columnWidth / 2f)
							{
								return;
							}
							area.Width += delta;
							if (mDragWindow.Parent.WindowToScreen(area.BottomRight).x > topRight.x)
							{
								return;
							}
						}
						else
						{
							// When shrinking, the step is reduced so the width never goes below
							// mInitialWidth.
							width = area.Width + delta;
							if (width < mInitialWidth)
							{
								delta += width - mInitialWidth;
							}
						}
						gridArea = mRelItemGrid.Area;
						gridArea.Width += delta;
						mRelItemGrid.Area = gridArea;
						mRelItemGrid.VisibleColumns = (uint)Math.Round((gridArea.Width + mRelItemGrid.GridPadding.Width) / columnWidth);
						area = mDragWindow.Area;
						area.Width += delta;
						mDragWindow.Area = area;
					}
				}
			}
		}

		/// <summary>
		/// Hides the label change effect after its fade and detaches, so the handler runs once for
		/// each time the effect is shown.
		/// </summary>
		private void FadeNotifyEffectFinished(WindowBase sender, UIHandledEventArgs eventArgs)
		{
			if (sender.Visible)
			{
				sender.FadeTransitionFinished -= FadeNotifyEffectFinished;
				sender.Visible = false;
				eventArgs.Handled = true;
			}
		}

		/// <summary>
		/// A different active sim means a new list, so the old scroll position and pending change
		/// marks are dropped. It also calls OnSimAgeChanged so the coworker button matches the new
		/// sim.
		/// </summary>
		private void OnSimChanged(ObjectGuid objectGuid)
		{
			mbKeepGridIndexPosition = false;
			if (Visible)
			{
				mSimLTRChangedList.Clear();
				Repopulate(mHudModel.CurrentRelationships);
			}
			else
			{
				mbForceUpdate = true;
			}
			OnSimAgeChanged(objectGuid);
		}

		/// <summary>
		/// Refreshes only thumbnails of shown entries whose sim matches the guid and whose key is a
		/// full ISimDescription; entries are read from row 0, column by column.
		/// </summary>
		private void OnSimAppearanceChanged(ObjectGuid objectGuid)
		{
			if (Visible && mRelItemGrid.Count > 0)
			{
				for (int i = 0; i < mRelItemGrid.InternalGrid.ColumnCount; i++)
				{
					IRelationship relationship = mRelItemGrid.InternalGrid.CellTags[i, 0] as IRelationship;
					if (relationship != null && relationship.SimGuid == objectGuid)
					{
						Window window = mRelItemGrid.InternalGrid.GetCellWindow(i, 0) as Window;
						ISimDescription simDescription = window.Tag as ISimDescription;
						if (simDescription == null)
						{
							continue;
						}
						Window thumbWindow = window.GetChildByID(2u, true) as Window;
						ImageDrawable imageDrawable = thumbWindow.Drawable as ImageDrawable;
						if (imageDrawable != null)
						{
							ThumbnailKey thumbnailKey = simDescription.GetThumbnailKey(ThumbnailSize.Large, 0);
							thumbnailKey.mCamera = ThumbnailCamera.Default;
							imageDrawable.Image = UIManager.GetThumbnailImage(thumbnailKey, imageDrawable.Image);
							thumbWindow.Invalidate();
						}
					}
				}
			}
		}

		/// <summary>
		/// Acts only for the currently selected sim: the coworker filter is shown unless that sim
		/// is a child or younger, or a pet. A missing description also shows it.
		/// </summary>
		private void OnSimAgeChanged(ObjectGuid objGuid)
		{
			SimInfo currentSimInfo = mHudModel.GetCurrentSimInfo();
			if (currentSimInfo != null && currentSimInfo.mGuid == objGuid)
			{
				ISimDescription simDescription = mHudModel.GetSimDescription();
				if (simDescription == null || (!simDescription.ChildOrBelow && !simDescription.IsPet))
				{
					mCoworkerFilter.Visible = true;
				}
				else
				{
					mCoworkerFilter.Visible = false;
				}
			}
		}

		private void OnCareerUpdated()
		{
			if (Visible)
			{
				Repopulate(mHudModel.CurrentRelationships);
			}
			else
			{
				mbForceUpdate = true;
			}
		}

		private void OnOccultChanged()
		{
			if (Visible)
			{
				Repopulate(mHudModel.CurrentRelationships);
			}
			else
			{
				mbForceUpdate = true;
			}
		}

		/// <summary>
		/// Queues a single OnTick; later calls before that tick do nothing, because mDirtyFlag is
		/// still set.
		/// </summary>
		private void OnRelationshipsChanged()
		{
			if (!mDirtyFlag)
			{
				mDirtyFlag = true;
				Tick += OnTick;
			}
		}

		/// <summary>
		/// Applies queued changes. It first updates each shown entry's bar and label in place, then
		/// rebuilds fully if a shown sim left the dictionary, the filtered count differs from the
		/// grid count, or the last-talked-to sim changed. While hidden, it only tracks the
		/// talked-to sim and marks a rebuild for later.
		/// </summary>
		private void OnTick(WindowBase sender, UIEventArgs eventArgs)
		{
			mDirtyFlag = false;
			Tick -= OnTick;
			if (Visible)
			{
				Dictionary<IMiniSimDescription, IRelationship> dictionary = mHudModel.CurrentRelationships;
				int count = mRelItemGrid.Count;
				int filteredCount = 0;
				foreach (KeyValuePair<IMiniSimDescription, IRelationship> entry in dictionary)
				{
					if ((entry.Value.Type & mCurrentFilter) != 0)
					{
						filteredCount++;
					}
				}
				bool forceUpdate = false;
				List<Window> changedWindows = new List<Window>();
				for (int i = 0; i < mRelItemGrid.InternalGrid.ColumnCount; i++)
				{
					Window window = mRelItemGrid.InternalGrid.GetCellWindow(i, 0) as Window;
					IMiniSimDescription miniSimDescription = window.Tag as IMiniSimDescription;
					if (miniSimDescription != null)
					{
						// The lookup uses the description stored in the entry window's Tag as the
						// dictionary key.
						if (!dictionary.TryGetValue(miniSimDescription, out IRelationship value))
						{
							forceUpdate = true;
							break;
						}
						UpdateRelBar(window, value.Value);
						Text relTypeText = window.GetChildByID(3u, true) as Text;
						if (relTypeText != null)
						{
							// A label change swaps the label icon and anchor tooltip, and marks
							// the sim so its change effect can be shown.
							if (!relTypeText.Caption.Equals(value.CurrentLTRNameLocalized))
							{
								Window childWindow = window.GetChildByID(36u, true) as Window;
								if (childWindow != null)
								{
									childWindow.TooltipText = value.CurrentLTRNameLocalized;
									ImageDrawable imageDrawable = childWindow.Drawable as ImageDrawable;
									if (imageDrawable != null)
									{
										imageDrawable.Image = UIManager.LoadUIImage(RelationshipFunctions.GetLTRRelationshipImageKey(value.CurrentLTRName, value.IsPetToPetRelationship));
									}
								}
								childWindow = (window.GetChildByID(8u, true) as Window);
								if ((value.Type & RelationshipCategory.kUnknownVisitor) != 0)
								{
									childWindow.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Hud/RelationshipsPanel:Visitor");
								}
								else
								{
									childWindow.TooltipText = value.Entry;
								}
								mSimLTRChangedList.Add(miniSimDescription.SimDescriptionId);
								changedWindows.Add(window);
							}
							relTypeText.Caption = value.CurrentLTRNameLocalized;
						}
					}
				}
				forceUpdate |= UpdateLastTalkedTo();
				// A different count means entries were added or removed, which also flashes the
				// relationships indicator.
				if (filteredCount != count)
				{
					forceUpdate = true;
					HudController.FlashInfoState(InfoState.Relationships, FlashLevel.Neutral);
				}
				if (forceUpdate)
				{
					// On the rebuild path mSimLTRChangedList is left filled, so AddRelationToGrid
					// shows the change effect on the rebuilt entries.
					changedWindows.Clear();
					Repopulate(dictionary);
					return;
				}
				if (changedWindows.Count > 0)
				{
					foreach (Window changedWindow in changedWindows)
					{
						if (changedWindow != null)
						{
							WindowBase effectWindow = changedWindow.GetChildByID(37u, true);
							if (effectWindow != null)
							{
								effectWindow.FadeTransitionFinished -= FadeNotifyEffectFinished;
								effectWindow.FadeTransitionFinished += FadeNotifyEffectFinished;
								effectWindow.Visible = true;
							}
						}
					}
					mSimLTRChangedList.Clear();
					changedWindows.Clear();
				}
			}
			else
			{
				mbForceUpdate |= UpdateLastTalkedTo();
			}
		}

		/// <summary>
		/// Returns true when the model's talked-to sim differs from sLastInteractedWith, which
		/// needs a re-sort to move it to the front. If the model reports no sim but one is stored,
		/// it starts a kLastInteractedTime one-shot timer to ClearTask, destroying any earlier
		/// timer so each call restarts the wait.
		/// </summary>
		private bool UpdateLastTalkedTo()
		{
			bool result = false;
			if (mHudModel.TalkedToSimDesc != null)
			{
				ulong simDescriptionId = mHudModel.TalkedToSimDesc.SimDescriptionId;
				// A talked-to sim being present cancels any pending clear, so the sim stays pinned
				// while talking continues.
				if (mLastInteractedWithTask != null)
				{
					Simulator.DestroyObject(mLastInteractedWithTask.ObjectId);
				}
				if (sLastInteractedWith != simDescriptionId)
				{
					result = true;
					sLastInteractedWith = simDescriptionId;
				}
			}
			else if (sLastInteractedWith != 0)
			{
				if (mLastInteractedWithTask != null)
				{
					Simulator.DestroyObject(mLastInteractedWithTask.ObjectId);
				}
				mLastInteractedWithTask = new OneShotFunctionTask(ClearTask, StopWatch.TickStyles.Seconds, kLastInteractedTime);
				Simulator.AddObject(mLastInteractedWithTask);
			}
			return result;
		}

		/// <summary>
		/// Maps the clicked button's ID to a filter mask and rebuilds from the start of the list;
		/// IDs that match no case keep the current filter.
		/// </summary>
		private void OnSortClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			switch ((ControlIDs)sender.ID)
			{
			case ControlIDs.AllButton:
				mCurrentFilter = RelationshipCategory.kAll;
				break;
			case ControlIDs.FriendsButton:
				mCurrentFilter = RelationshipCategory.kFriend;
				break;
			case ControlIDs.FamilyButton:
				mCurrentFilter = RelationshipCategory.kRelative;
				break;
			case ControlIDs.CoworkersButton:
				// The filter is a bit mask, so an entry passes if it has the coworker category.
				mCurrentFilter = RelationshipCategory.kCoworker;
				break;
			case ControlIDs.VisitorsButton:
				mCurrentFilter = (RelationshipCategory.kConcern | RelationshipCategory.kVisitors);
				break;
			}
			mbKeepGridIndexPosition = false;
			Repopulate(mHudModel.CurrentRelationships);
			eventArgs.Handled = true;
		}

		/// <summary>
		/// On show, does the deferred full rebuild if a hidden-time event needs one, or else queues
		/// a normal in-place update.
		/// </summary>
		private void OnVisibilityChange(WindowBase sender, UIVisibilityChangeEventArgs eventArgs)
		{
			if (eventArgs.Visible)
			{
				if (mbForceUpdate)
				{
					Repopulate(mHudModel.CurrentRelationships);
				}
				else
				{
					OnRelationshipsChanged();
				}
			}
		}

		private void OnVisitorsChanged()
		{
			if (Visible)
			{
				Repopulate(mHudModel.CurrentRelationships);
			}
			else
			{
				mbForceUpdate = true;
			}
		}

		/// <summary>
		/// Rebuilds when the sim that changed worlds is one of the shown entries; while hidden, it
		/// marks a rebuild for later.
		/// </summary>
		private void OnSimCurrentWorldChanged(bool toCurrentWorld, IMiniSimDescription simDesc)
		{
			if (Visible)
			{
				if (mRelItemGrid.Count <= 0)
				{
					return;
				}
				for (int i = 0; i < mRelItemGrid.InternalGrid.ColumnCount; i++)
				{
					IRelationship relationship = mRelItemGrid.InternalGrid.CellTags[i, 0] as IRelationship;
					if (relationship != null && relationship.SimDescID == simDesc.SimDescriptionId)
					{
						Repopulate(mHudModel.CurrentRelationships);
					}
				}
			}
			else
			{
				mbForceUpdate = true;
			}
		}

		/// <summary>
		/// Used for relatives and visitors: a left click picks the sim stored on the entry window,
		/// and a right click moves the camera to the guid stored on the thumbnail, if that guid is
		/// valid.
		/// </summary>
		private void OnSimOnLotMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			Window window = sender as Window;
			if (window != null && window.Parent != null)
			{
				if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
				{
					IMiniSimDescription miniSimDescription = window.Parent.Tag as IMiniSimDescription;
					if (miniSimDescription != null)
					{
						miniSimDescription.OnPickFromPanel(eventArgs, new GameObjectHit(GameObjectHitType.PanelItem));
					}
				}
				else if (eventArgs.MouseKey == MouseKeys.kMouseRight)
				{
					ObjectGuid objectGuid = (window.Tag != null) ? ((ObjectGuid)window.Tag) : ObjectGuid.InvalidObjectGuid;
					if (objectGuid != ObjectGuid.InvalidObjectGuid)
					{
						mHudModel.MoveCameraToSim(objectGuid);
					}
				}
			}
		}

		/// <summary>
		/// Used for other sims, who get left-click picking only.
		/// </summary>
		private void OnSimNotOnLotMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			Window window = sender as Window;
			if (window != null && window.Parent != null && eventArgs.MouseKey == MouseKeys.kMouseLeft)
			{
				IMiniSimDescription miniSimDescription = window.Parent.Tag as IMiniSimDescription;
				if (miniSimDescription != null)
				{
					miniSimDescription.OnPickFromPanel(eventArgs, new GameObjectHit(GameObjectHitType.PanelItem));
				}
			}
		}

		/// <summary>
		/// Timer callback: unpins the last-talked-to sim and re-sorts, unless an OnTick update is
		/// already queued.
		/// </summary>
		private void ClearTask()
		{
			sLastInteractedWith = 0uL;
			mLastInteractedWithTask = null;
			if (!mDirtyFlag)
			{
				Repopulate(mHudModel.CurrentRelationships);
			}
		}

		/// <summary>
		/// Cheat bar handler: writes the dragged value to the model only when cheats are on and the
		/// sender's Tag holds a full ISimDescription.
		/// </summary>
		private void OnRelationshipDrag(WindowBase sender, float value)
		{
			if (mHudModel.CheatsEnabled)
			{
				ISimDescription simDescription = sender.Tag as ISimDescription;
				if (simDescription != null)
				{
					mHudModel.ChangeRelationship(simDescription, value);
				}
			}
		}
	}
}
