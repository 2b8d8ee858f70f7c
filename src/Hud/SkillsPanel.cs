/*
 * Shows the current Sim's skills in a scrolling HUD panel, with a detailed tooltip for each skill.
 * Load places the panel layout, and Init records the static instance, looks up child windows,
 * builds one row per skill entry from the HUD model and subscribes to model and trigger events.
 * Unload tears the rows, handlers and layout down again. PopulateSkills rebuilds every row, or
 * shows an empty message chosen by age or species. OnSkillChanged refreshes bubble meters and any
 * open SkillTooltip in place, rebuilding only when the entry count or order differs. Skill journal
 * requests are queued on the simulator.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;

namespace Sims3.UI.Hud
{
	/// <summary>
	/// A tooltip built once from a skill entry. Its height is stretched to fit the description and
	/// the optional hint, and Update later refreshes only the level and progress parts.
	/// </summary>
	public class SkillTooltip : Tooltip
	{
		/// <summary>
		/// IDs start at 2 and count up, matching the literals used below: 3 is the icon, 4 the
		/// level text, 8 the fill bar, 9 the mastered text and 10 the bar window.
		/// </summary>
		private enum ControlID
		{
			kSkillName = 2,
			kIconHelpWin,
			kSkillLevelText,
			kSkillDescription,
			kSkillHintText,
			kSkillHintBackWin,
			kFillBarControlID,
			kSkillMasteredText,
			kSkillBarWin
		}
		private const string kLayoutName = "SkillsTooltip";
		private const int kTooltipWinExportID = 1;
		private const float kHintPadding = 20f;
		private ISkillJournalEntry mSkill;
		public SkillTooltip(ISkillJournalEntry entry) : base("SkillsTooltip", 1)
		{
			mSkill = entry;
			Window window = TooltipWindow.GetChildByID(3u, true) as Window;
			ImageDrawable imageDrawable = (window.Drawable as ImageDrawable);
			imageDrawable.Image = UIManager.LoadUIImage(mSkill.SkillUIIconKey);
			window.Invalidate();
			Text label = TooltipWindow.GetChildByID(2u, false) as Text;
			label.Caption = entry.Name;
			label = (TooltipWindow.GetChildByID(5u, false) as Text);
			label.Caption = entry.Description;
			label.AutoSize(true);
			// The full auto-sized description height is added to the tooltip's height at the end,
			// together with the hint background's height when a hint exists.
			float extraHeight = label.Area.Height;
			label = (TooltipWindow.GetChildByID(4u, false) as Text);
			// At maximum level the bar window and level text are hidden and the mastered text is
			// shown instead; below that level the fill bar runs from 0 to 1, so Progress is placed
			// on that scale.
			if (entry.SkillLevel == entry.MaxSkillLevel)
			{
				window = (TooltipWindow.GetChildByID(10u, false) as Window);
				window.Visible = false;
				label.Visible = false;
				label = (TooltipWindow.GetChildByID(9u, false) as Text);
				label.Visible = true;
			}
			else
			{
				FillBarController fillBarController = TooltipWindow.GetChildByID(8u, true) as FillBarController;
				fillBarController.Initialize(0f, 1f, mSkill.Progress);
				label.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Shopping/Info:CurrentLevel", new object[]
				{
					entry.SkillLevel
				});
			}
			if (!string.IsNullOrEmpty(entry.HintText))
			{
				label = (TooltipWindow.GetChildByID(6u, true) as Text);
				label.Caption = entry.HintText;
				label.Visible = true;
				label.AutoSize(true);
				// The hint background grows by the hint's height, and its new full height is
				// counted: a 10-high background with a 30-high hint becomes 40 and adds 40.
				window = (TooltipWindow.GetChildByID(7u, true) as Window);
				window.Visible = true;
				Rect area = window.Area;
				area.Height += label.Area.Height;
				window.Area = area;
				extraHeight += window.Area.Height;
			}
			Rect tooltipArea = mTooltipWindow.Area;
			tooltipArea.Height += extraHeight;
			mTooltipWindow.Area = tooltipArea;
		}
		public void Update(ISkillJournalEntry entry)
		{
			// Acts only for the entry this tooltip was built from, compared by reference, so
			// OnSkillChanged can pass every entry; the tooltip's size is not recomputed.
			if (entry == mSkill)
			{
				Text label = TooltipWindow.GetChildByID(4u, false) as Text;
				if (entry.SkillLevel == entry.MaxSkillLevel)
				{
					Window window = (TooltipWindow.GetChildByID(10u, false) as Window);
					window.Visible = false;
					label.Visible = false;
					label = (TooltipWindow.GetChildByID(9u, false) as Text);
					label.Visible = true;
				}
				else
				{
					FillBarController fillBarController = TooltipWindow.GetChildByID(8u, true) as FillBarController;
					fillBarController.Value = mSkill.Progress;
					label.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Shopping/Info:CurrentLevel", new object[]
					{
						entry.SkillLevel
					});
				}
			}
		}
	}
	/// <summary>
	/// Owns the skill rows as separately loaded layouts inside the scrolling window, with one
	/// static instance reachable through Instance.
	/// </summary>
	internal class SkillsPanel : Panel, ITooltippable
	{
		/// <summary>
		/// The raw numbers passed to GetChildByID are these members written as literals, counting
		/// up from Base and SkillIcon: 799349250 is ScrollWindow, 105545897 is SkillButton,
		/// 105545903 is BubbleMeterID and 105545904 is TooltipMaskID.
		/// </summary>
		private enum ControlIDs
		{
			Base = 799349248,
			Close,
			ScrollWindow,
			DragWindow,
			ScrollingWindow,
			NoSkillsText,
			SkillJournal,
			ScrollBorderWinID,
			NoSkillsToddlerText,
			ScrollBackgroundWinID,
			NoSkillsBabyText,
			SkillIcon = 105545888,
			SkillLevel,
			SkillName,
			ExpClip,
			ExpFill,
			Opportunity1,
			Opportunity2,
			Opportunity3,
			Opportunity4,
			SkillButton,
			ExpBar,
			MasteredText,
			UpArrow,
			DownArrow,
			CheatClick,
			BubbleMeterID,
			TooltipMaskID,
			NoSkillsPets = 201041249
		}
		private static Layout sLayout;
		private static SkillsPanel sInstance;
		private IHudModel mHudModel;
		private ScrollWindow mScrollWindow;
		private Window mScrollBorderWin;
		private Window mScrollBGWin;
		private bool mbDragging;
		private Rect mInitialRect;
		private float mAnchor;
		private Window mScrollingWindow;
		private Text mNoSkillsText;
		private Text mNoSkillsToddlerText;
		private WindowBase mNoSkillsBabyText;
		private WindowBase mNoSkillPets;
		/// <summary>
		/// Row layouts added by PopulateSkills; each one is shut down and disposed before a rebuild
		/// or in Unload.
		/// </summary>
		private List<Layout> mScrollingLayouts;
		/// <summary>
		/// The tooltip currently shown, kept so OnSkillChanged can refresh it; NotifyTooltipHidden
		/// clears it.
		/// </summary>
		private SkillTooltip mSkillTooltip;
		/// <summary>
		/// Entries as last read from the model; OnSkillChanged compares their count with a fresh
		/// read.
		/// </summary>
		private List<ISkillJournalEntry> mEntries;
		protected uint mTriggerHandle;
		private bool mDragging;
		private float mNewProgress;
        public override ulong ShouldShowTooltip(Vector2 mousePosition, WindowBase mousedOverWindow)
		{
            // PopulateSkills tags each row's tooltip mask window with its entry, and such windows
            // return their InstanceID as the tooltip key; any window without an entry Tag returns
            // 0.
            if (mousedOverWindow.Tag != null && mousedOverWindow.Tag is ISkillJournalEntry)
            {
                return mousedOverWindow.InstanceID;
            }
            return 0uL;
		}
        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
		{
            ISkillJournalEntry entry = mousedOverWindow.Tag as ISkillJournalEntry;
            if (entry != null)
            {
                mSkillTooltip = new SkillTooltip(entry);
                return mSkillTooltip;
            }
            return null;
		}
		public override void NotifyTooltipHidden()
		{
			mSkillTooltip = null;
		}
		/// <summary>
		/// Loads the panel layout into the NewHUD category; sInstance is set only when the panel's
		/// Init runs.
		/// </summary>
		internal static void Load()
		{
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("HUDSkillsPanel", 0u);
			sLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.NewHUD);
		}
		internal static void Unload()
		{
			// Reads sInstance's fields, so Init must have run first. Rows are disposed before the
			// model handlers, trigger hook and panel layout are released, and sInstance is cleared
			// even when no layout was loaded.
			if (sLayout != null)
			{
				foreach (Layout current in sInstance.mScrollingLayouts)
				{
					current.Shutdown();
					current.Dispose();
				}
				sInstance.mScrollingLayouts.Clear();
				sInstance.mHudModel.SimChanged -= new SimChangedCallback(sInstance.OnSimChanged);
				sInstance.mHudModel.SkillChanged -= new SkillChangedCallback(sInstance.OnSkillChanged);
				sInstance.RemoveTriggerHook(sInstance.mTriggerHandle);
				sLayout.Shutdown();
				sLayout.Dispose();
				sLayout = null;
			}
			sInstance = null;
		}
		internal static SkillsPanel Instance
		{
			get
			{
				return sInstance;
			}
		}
		public SkillsPanel(uint winHandle) : base(winHandle)
		{
			// HudController.Instance must exist when the panel window is created, because the
			// model is taken from it here.
			mHudModel = HudController.Instance.Model;
		}
		public override void Init()
		{
			// Assigned before base.Init, so Instance already returns this panel while the base
			// initialization runs.
			sInstance = this;
			base.Init();
			mbDragging = false;
			mScrollWindow = (GetChildByID(799349250u, true) as ScrollWindow);
			mScrollBorderWin = (GetChildByID(799349255u, true) as Window);
			mScrollBGWin = (GetChildByID(799349257u, true) as Window);
			mScrollingWindow = (GetChildByID(799349252u, true) as Window);
			mScrollingWindow.MouseWheel += new UIEventHandler<UIMouseEventArgs>(OnScrollingWindowMouseWheel);
			Scrollbar verticalScrollBar = mScrollWindow.VerticalScrollBar;
			verticalScrollBar.ScrollToIncrement = true;
			mNoSkillsText = (GetChildByID(799349253u, true) as Text);
			mNoSkillsToddlerText = (GetChildByID(799349256u, true) as Text);
			mNoSkillsBabyText = GetChildByID(799349258u, true);
			mNoSkillPets = GetChildByID(201041249u, true);
			Button button = GetChildByID(799349254u, true) as Button;
			button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSkillJsournalClick);
			mScrollingLayouts = new List<Layout>();
			PopulateSkills();
			// SimChanged is attached only while the panel is visible, and OnVisibilityChange
			// toggles it later; SkillChanged stays attached so the HUD flash happens even while
			// the panel is hidden.
			if (Visible)
			{
				mHudModel.SimChanged += new SimChangedCallback(OnSimChanged);
			}
			mHudModel.SkillChanged += new SkillChangedCallback(OnSkillChanged);
			VisibilityChange += new UIEventHandler<UIVisibilityChangeEventArgs>(OnVisibilityChange);
			// The handle of the permanent SkillJournal trigger is kept for RemoveTriggerHook in
			// Unload; its presses reach OnTriggerDown.
			mTriggerHandle = base.AddTriggerHook("SkillJournal", TriggerActivationMode.kPermanent, 1);
			base.TriggerDown += new UIEventHandler<UITriggerEventArgs>(OnTriggerDown);
		}
		public override void Dispose()
		{
			sInstance = null;
			base.Dispose();
		}
		private void PopulateSkills()
		{
			// The scroll content stays hidden during the rebuild and, when there are no entries,
			// afterwards as well.
			this.mScrollingWindow.Visible = false;
			foreach (Layout current in this.mScrollingLayouts)
			{
				current.Shutdown();
				current.Dispose();
			}
			this.mScrollingLayouts.Clear();
			this.mEntries = this.mHudModel.SkillPanelEntries;
			// Rows are stacked top to bottom: each row is placed at the bottom of the one before,
			// and contentHeight ends as the total content height.
			if (this.mEntries.Count != 0)
			{
				this.mScrollBorderWin.Visible = true;
				this.mScrollBGWin.Visible = true;
				this.mNoSkillsToddlerText.Visible = false;
				this.mNoSkillsText.Visible = false;
				this.mNoSkillsBabyText.Visible = false;
				this.mNoSkillPets.Visible = false;
				float contentHeight = 0f;
				using (List<ISkillJournalEntry>.Enumerator entryEnumerator = this.mEntries.GetEnumerator())
				{
					while (entryEnumerator.MoveNext())
					{
						ISkillJournalEntry entry = entryEnumerator.Current;
						ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("HUDSmallSkillEntry", 0u);
						// A row whose layout fails to load is skipped and does not advance
						// contentHeight.
						Layout layout = UIManager.LoadLayoutAndAddToWindow(layoutKey, this.mScrollingWindow);
						if (layout != null)
						{
							this.mScrollingLayouts.Add(layout);
							Window window = layout.GetWindowByExportID(1) as Window;
							Vector2 size = new Vector2(window.Area.Width, window.Area.Height);
							Vector2 position = new Vector2(0f, contentHeight);
							// Each row keeps its layout size but is moved to x 0 and y
							// contentHeight.
							window.Area = new Rect(position, position + size);
							Window iconWindow = window.GetChildByID(105545888u, true) as Window;
							ImageDrawable imageDrawable = (iconWindow.Drawable as ImageDrawable);
							imageDrawable.Image = UIManager.LoadUIImage(entry.IconKey);
							iconWindow.Invalidate();
							BubbleMeter bubbleMeter = window.GetChildByID(105545903u, true) as BubbleMeter;
							// The meter's maximum is the skill's maximum level, so a 10-level
							// skill gets one level per bubble.
							bubbleMeter.Initialize(0, entry.MaxSkillLevel, entry.SkillLevel);
							IOccupationEntry currentOccupation = this.mHudModel.CurrentOccupation;
							// Career highlighting applies only with an occupation that does not
							// show the retired career UI, and every perf factor for this skill is
							// applied in turn.
							if (currentOccupation != null && !currentOccupation.ShowRetiredCareerUI)
							{
								List<PerfFactor> perfFactors = currentOccupation.PerfFactors;
								if (perfFactors != null)
								{
									foreach (PerfFactor perfFactor in perfFactors)
									{
										if (perfFactor.SkillGuid == entry.SkillGuid)
										{
											bubbleMeter.SetupCareerHighlighting(entry.SkillLevel, perfFactor.NegPerfLevel, perfFactor.NeutralPerfLevel, perfFactor.PosPerfLevel);
										}
									}
								}
							}
							Button button = window.GetChildByID(105545897u, true) as Button;
							button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOpenSkillJournal);
							// The button Tag holds the skill name: OnOpenSkillJournal passes it on
							// to the journal dialog, and OnSkillChanged compares it to detect a
							// reordered list.
							button.Tag = entry.Name;
							// Rows forward mouse wheel events to the same handler, so scrolling
							// still works while the pointer is over a row.
							button.MouseWheel += new UIEventHandler<UIMouseEventArgs>(OnScrollingWindowMouseWheel);
							Window tooltipMaskWindow = window.GetChildByID(105545904u, true) as Window;
							// Tagging the mask window with the entry is what makes
							// ShouldShowTooltip and CreateTooltip react to it.
							tooltipMaskWindow.Tag = entry;
							tooltipMaskWindow.MouseWheel += new UIEventHandler<UIMouseEventArgs>(OnScrollingWindowMouseWheel);
							contentHeight = window.Area.BottomRight.y;
						}
					}
				}
				Rect area = this.mScrollingWindow.Area;
				Vector2 contentSize = new Vector2(area.Width, contentHeight);
				Vector2 topLeft = this.mScrollingWindow.Area.TopLeft;
				// Setting y to 0 shows the content from its top, matching the scrollbar reset
				// below.
				topLeft.y = 0f;
				this.mScrollingWindow.Area = new Rect(topLeft, topLeft + contentSize);
				Scrollbar verticalScrollBar = this.mScrollWindow.VerticalScrollBar;
				// The arrow step is the average row height: five rows totalling 300 give 60, so
				// one wheel notch moves about one row.
				verticalScrollBar.ArrowDelta = (int)contentHeight / this.mEntries.Count;
				verticalScrollBar.Value = 0;
				verticalScrollBar.TargetValue = 0;
				this.mScrollWindow.Update();
				this.mScrollingWindow.Visible = true;
				return;
			}
			// With no entries, the general text is shown unless the Sim is a pet, a toddler or a
			// baby, checked in that order, in which case the matching text replaces it.
			Sims3.UI.CAS.ISimDescription simDescription = this.mHudModel.GetSimDescription();
			this.mNoSkillsText.Visible = true;
			this.mNoSkillsToddlerText.Visible = false;
			this.mNoSkillsBabyText.Visible = false;
			this.mNoSkillPets.Visible = false;
			if (simDescription != null)
			{
				if (simDescription.IsPet)
				{
					this.mNoSkillPets.Visible = true;
					this.mNoSkillsText.Visible = false;
				}
				else if (simDescription.Toddler)
				{
					this.mNoSkillsText.Visible = false;
					this.mNoSkillsToddlerText.Visible = true;
					this.mNoSkillsBabyText.Visible = false;
				}
				else if (simDescription.Baby)
				{
					this.mNoSkillsText.Visible = false;
					this.mNoSkillsToddlerText.Visible = false;
					this.mNoSkillsBabyText.Visible = true;
				}
			}
			this.mScrollBorderWin.Visible = false;
			this.mScrollBGWin.Visible = false;
			this.mScrollWindow.VerticalScrollBar.Visible = false;
		}
		protected void DialogTask(object tag)
		{
			SkillJournalDialog.Show(tag as string);
		}
		private void OnScrollingWindowMouseWheel(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (this.mScrollWindow.VerticalScrollBar.Visible)
			{
				// The wheel delta becomes notches with the sign flipped, so negative means toward
				// the top: 240 gives -2, and a small delta such as 50 rounds to 0 and is forced to
				// -1.
				int notches = -(eventArgs.MouseWheelDelta / 100);
				if (notches == 0)
				{
					notches = ((eventArgs.MouseWheelDelta >= 0) ? -1 : 1);
				}
				if ((notches < 0 && !this.mScrollWindow.VerticalScrollBar.AtTop()) || (notches > 0 && !this.mScrollWindow.VerticalScrollBar.AtBottom()))
				{
					int scrollDelta = notches * this.mScrollWindow.VerticalScrollBar.ArrowDelta;
					// The step is clamped so Value stays between MinValue and UpperBoundValue
					// minus VisibleRange: with ArrowDelta 60, Value 30 and MinValue 0, one notch
					// up becomes -30.
					scrollDelta = ((this.mScrollWindow.VerticalScrollBar.Value + scrollDelta < this.mScrollWindow.VerticalScrollBar.MinValue) ? (this.mScrollWindow.VerticalScrollBar.MinValue - this.mScrollWindow.VerticalScrollBar.Value) : scrollDelta);
					scrollDelta = ((this.mScrollWindow.VerticalScrollBar.Value + scrollDelta > this.mScrollWindow.VerticalScrollBar.UpperBoundValue - this.mScrollWindow.VerticalScrollBar.VisibleRange) ? (this.mScrollWindow.VerticalScrollBar.UpperBoundValue - this.mScrollWindow.VerticalScrollBar.VisibleRange - this.mScrollWindow.VerticalScrollBar.Value) : scrollDelta);
					// The content moves opposite to the delta, so -30 raises y by 30.
					this.mScrollingWindow.Position = new Vector2(this.mScrollingWindow.Position.x, this.mScrollingWindow.Position.y - (float)scrollDelta);
					this.mScrollWindow.Update();
				}
			}
		}
		private void OnArrowFade(WindowBase sender, UIHandledEventArgs eventArgs)
		{
			if (sender.Visible)
			{
				sender.Visible = false;
				sender.Tag = true;
			}
			else
			{
				sender.Tag = null;
			}
		}
		private void OnOpenSkillJournal(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// The dialog is opened through a one-shot simulator object rather than inside the
			// click handler, and the button's Tag carries the skill name through to DialogTask.
			Simulator.AddObject(new OneShotFunctionWithParams(new FunctionWithParam(this.DialogTask), sender.Tag));
			eventArgs.Handled = true;
		}
		private void OnCapturedMouseButtonEvent(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft && !this.mbDragging)
			{
				this.mInitialRect = base.Area;
				sender.MouseUp += new UIEventHandler<UIMouseEventArgs>(this.OnReleaseMouseButtonEvent);
				sender.MouseMove += new UIEventHandler<UIMouseEventArgs>(this.OnMouseMoveEvent);
				UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
				this.mAnchor = sender.WindowToScreen(eventArgs.MousePosition).y;
				this.mbDragging = true;
				eventArgs.Handled = true;
			}
		}
		private void OnReleaseMouseButtonEvent(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft && this.mbDragging)
			{
				sender.MouseUp -= new UIEventHandler<UIMouseEventArgs>(this.OnReleaseMouseButtonEvent);
				sender.MouseMove -= new UIEventHandler<UIMouseEventArgs>(this.OnMouseMoveEvent);
				UIManager.ReleaseCapture(InputContext.kICMouse, sender);
				this.mbDragging = false;
				eventArgs.Handled = true;
			}
		}
		/// <summary>
		/// Moves the panel's top edge by the vertical mouse distance from mAnchor, starting from
		/// mInitialRect, and keeps it at least 20 above the bottom edge. The scroll window's
		/// bottom-right corner is saved in screen space first and converted back afterwards, so it
		/// keeps its screen position.
		/// </summary>
		public void OnMouseMoveEvent(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (this.mbDragging)
			{
				float dragDelta = sender.WindowToScreen(eventArgs.MousePosition).y - this.mAnchor;
				Vector2 topLeft = this.mInitialRect.TopLeft;
				topLeft.y += dragDelta;
				topLeft.y = Math.Min(topLeft.y, base.Area.BottomRight.y - 20f);
				Vector2 position = this.mScrollWindow.Parent.WindowToScreen(this.mScrollWindow.Area.BottomRight);
				base.Area = new Rect(topLeft, base.Area.BottomRight);
				this.mScrollWindow.Area = new Rect(this.mScrollWindow.Area.TopLeft, this.mScrollWindow.Parent.ScreenToWindow(position));
			}
		}
		private void OnSimChanged(ObjectGuid objectGuid)
		{
			this.PopulateSkills();
		}
		protected void OnTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
		{
			// Bots are ignored while robot skills are off.
			if (this.mHudModel.GetSimDescription() != null && this.mHudModel.GetSimDescription().IsEP11Bot && !this.mHudModel.RobotSkillsEnabled)
			{
				return;
			}
			// The journal opens with no skill chosen only outside CAS and build/buy mode, for a
			// known Sim older than a toddler, and only while a particular child of the top UI
			// window is visible.
			if (!Responder.Instance.HudModel.IsCasState() && !Responder.Instance.HudModel.IsBuildBuyMode() && this.mHudModel.GetSimDescription() != null && !this.mHudModel.GetSimDescription().ToddlerOrBelow)
			{
				WindowBase uITopWindow = UIManager.GetUITopWindow();
				if (uITopWindow != null)
				{
					WindowBase childByID = uITopWindow.GetChildByID(57857293u, true);
					if (childByID.Visible)
					{
						Simulator.AddObject(new OneShotFunctionWithParams(new FunctionWithParam(this.DialogTask), null));
					}
				}
			}
		}
		private void OnSkillJsournalClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionWithParams(new FunctionWithParam(this.DialogTask), null));
		}
		private void OnSkillChanged()
		{
			// The count is taken before the model is re-read, so a changed count leads to a full
			// rebuild.
			uint entryCount = (uint)this.mEntries.Count;
			// The skills flash happens before the visibility check, so it also fires while the
			// panel is hidden.
			HudController.FlashInfoState(InfoState.Skills, FlashLevel.Positive);
			if (!this.Visible)
			{
				return;
			}
			this.mEntries = this.mHudModel.SkillPanelEntries;
			if ((long)this.mEntries.Count != (long)((ulong)entryCount))
			{
				this.PopulateSkills();
				return;
			}
			entryCount = (uint)this.mEntries.Count;
			bool orderChanged = false;
			if (this.mEntries.Count != 0)
			{
				foreach (ISkillJournalEntry current in this.mEntries)
				{
					// The decrement happens before the index is read, so entries pair with
					// children from the last index down: with three entries the indices are 2, 1
					// and 0.
					Window window = this.mScrollingWindow.GetChildByIndex(entryCount -= 1u) as Window;
					if (window != null)
					{
						Button button = window.GetChildByID(105545897u, true) as Button;
						// A name that differs from the row's button Tag means the order changed,
						// so the walk stops and the whole list is rebuilt.
						if (current.Name != (button.Tag as string))
						{
							orderChanged = true;
							break;
						}
						BubbleMeter bubbleMeter = window.GetChildByID(105545903u, true) as BubbleMeter;
						// When the order is unchanged, only the fill and any open tooltip are
						// refreshed; SkillTooltip.Update ignores every entry but its own.
						bubbleMeter.FillValue = current.SkillLevel;
						if (this.mSkillTooltip != null)
						{
							SkillTooltip skillTooltip = this.mSkillTooltip;
							skillTooltip.Update(current);
						}
					}
				}
				if (orderChanged)
				{
					this.PopulateSkills();
				}
			}
		}
		private void OnVisibilityChange(WindowBase sender, UIVisibilityChangeEventArgs eventArgs)
		{
			// The handler is removed first so it is never attached twice, and it is added back,
			// with a rebuild, only when the panel becomes visible.
			this.mHudModel.SimChanged -= new SimChangedCallback(this.OnSimChanged);
			if (eventArgs.Visible)
			{
				this.PopulateSkills();
				this.mHudModel.SimChanged += new SimChangedCallback(this.OnSimChanged);
			}
		}
		private void CheatClickMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (HudController.Instance != null && HudController.Instance.Model.CheatsEnabled)
			{
				UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
				this.mDragging = true;
				this.SetSkillBar(sender, this.ComputeDragValue(sender, eventArgs.MousePosition.x));
			}
		}
		private void CheatClickMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (this.mDragging)
			{
				UIManager.ReleaseCapture(InputContext.kICMouse, sender);
				this.mDragging = false;
				ISkillJournalEntry skillJournalEntry = sender.Tag as ISkillJournalEntry;
				if (skillJournalEntry != null)
				{
					this.mNewProgress = this.ComputeDragValue(sender, eventArgs.MousePosition.x);
					Simulator.AddObject(new OneShotFunctionWithParams(new FunctionWithParam(this.CheatSetSkillProgress), skillJournalEntry));
				}
			}
		}
		private void CheatClickMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (this.mDragging)
			{
				this.SetSkillBar(sender, this.ComputeDragValue(sender, eventArgs.MousePosition.x));
			}
		}
		private float ComputeDragValue(WindowBase sender, float x)
		{
			// Gives mouse x as a fraction of the sender's width, clamped to 0 to 1: x 150 of width
			// 200 gives 0.75, and x -10 gives 0.
			float fraction = x / (float)sender.Area.Width;
			if (fraction < 0f)
			{
				fraction = 0f;
			}
			if (fraction > 1f)
			{
				fraction = 1f;
			}
			return fraction;
		}
		private void CheatSetSkillProgress(object param)
		{
			ISkillJournalEntry skillJournalEntry = param as ISkillJournalEntry;
			if (skillJournalEntry != null)
			{
				skillJournalEntry.ChangeSkillProgress(this.mNewProgress);
			}
		}
		private void SetSkillBar(WindowBase container, float value)
		{
		}
	}
}
