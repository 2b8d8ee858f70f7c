/*
 * Builds and runs a modal scrapbook for the active Sim with three tabs: a bio editor, paged memory
 * thumbnails and household statistics. Show creates one instance and blocks in StartModal, while
 * the constructor looks up the controls, wires handlers, fills the stats grid and the first memory
 * page, then queues a simulator task that polls online status. When that task finds the player
 * logged in, the shared-memory count becomes a target that the fill bar's Tick handler climbs one
 * memory per tick, swapping badges and playing stings at each threshold. The selected tab and the
 * pressed thumbnail live in static fields, so they persist across openings.
 */
using Sims3.SimIFace;
using Sims3.UI.CAS;
using Sims3.UI.Dialogs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
namespace Sims3.UI.Hud
{
	public class ScrapbookDialog : ModalDialog
	{
		private const string kLayoutName = "HUDScrapbook";
		private const int kWinExportID = 1;
		/// <summary>
		/// Matches the literal 12 used for paging, the thumb loop and GetMemoryIndexFromThumb, so
		/// changing it alone changes nothing.
		/// </summary>
		private const int kMemoriesPerPage = 12;
		private const string kDeviceKeyDisplayedEntitlements = "MemoriesDisplayedEntitlements";
		/// <summary>
		/// Four physical page windows that are reused in turn: logical page N is drawn into window
		/// N % 4, so more than four pages never need more windows.
		/// </summary>
		private static readonly uint[] kMemoryPageIds = new uint[]
		{
			182517856u,
			182517872u,
			182517888u,
			182517904u
		};
		/// <summary>
		/// Static, so the tab chosen last time is reopened next time. The default equals
		/// ControlId.ButtonContentsMemories, so a first opening shows the memories tab.
		/// </summary>
		private static uint sLastControlSelected = 141908513u;
		private static readonly ResourceKey kBackgroundGoodKey = ResourceKey.CreatePNGKey("memory_type_good", 0u);
		private static readonly ResourceKey kBackgroundBadKey = ResourceKey.CreatePNGKey("memory_type_bad", 0u);
		private static readonly ResourceKey kBackgroundNeutralKey = ResourceKey.CreatePNGKey("memory_type_neutral", 0u);
		private static readonly ResourceKey kForgottenMemoryKey = ResourceKey.CreatePNGKey("memory_has_been_forgotten", 0u);
		private IHudModel mHudModel;
		private TextEdit mBioTextEdit;
		private Button mBioSaveButton;
		private WindowBase mWindowPanelBio;
		private WindowBase mWindowPanelMemories;
		private WindowBase mWindowPanelStats;
		private Scrollbar mScrollbarMemories;
		private Button mScrollbarMemoriesButtonPrevious;
		private Button mScrollbarMemoriesButtonNext;
		private Text mScollbarMemoriesPaginationText;
		private FillBarController mFillBar;
		private ScrollWindow mStatsGrid;
		private List<WindowBase> mMemoryPages;
		/// <summary>
		/// Per page window, the thumbnail slot windows in child-index order. ShowMemoryPage reads
		/// indexes 0 to 11 of the current page, so each page needs all 12 slots.
		/// </summary>
		private List<List<WindowBase>> mMemoryThumbs;
		private int mMemoryPageIndex;
		/// <summary>
		/// Sorted once in the constructor. Thumb slot i on scrollbar page p shows element 12 * p +
		/// i.
		/// </summary>
		private List<ILifeEvent> mMemories;
		/// <summary>
		/// Stays null until online information arrives, and until then the Tick handler does
		/// nothing. It holds the shared-memory count the fill bar animates toward.
		/// </summary>
		private int? mFillBarTargetCount;
		/// <summary>
		/// How many shared memories the bar has animated so far. It starts at 0 and rises by one
		/// per Tick until it reaches the target.
		/// </summary>
		private int mFillBarCurrentCount;
		private Window mSharedMemoriesBadgeWindow;
		private Button mLoginButton;
		private Text mLoginText;
		private Text mLimitText;
		private OneShotFunctionTask mRequestOnlineInformationOneShot;
		private Window mStatScrollingWindow;
		/// <summary>
		/// Adjacent pairs form the fill bar's equal-height segments. With 8 entries there are 7
		/// segments, so each covers 1/7 of the bar whatever the gap in counts, and the 0-to-1
		/// segment fills as fast per memory as 200-to-1000 fills in total.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  int[]  Description:  Thermoeter tresholds to guide how fast it fills up")]
		private static int[] kSharedMemoriesThresholds = new int[]
		{
			0,
			1,
			4,
			10,
			25,
			70,
			200,
			1000
		};
		/// <summary>
		/// Compared with the index of the threshold just reached, not with a memory count: reaching
		/// thresholds[7] (1000) gives the high sting.
		/// </summary>
		[TunableComment("Range:  0+  Description:  Threshold index required for playing the high level sting")]
		[Tunable]
		private static int kSharedMemoriesTresholdSoundHigh = 7;
		[Tunable]
		[TunableComment("Range:  0+  Description:  Threshold index required for playing the medium level sting")]
		private static int kSharedMemoriesTresholdSoundMedium = 4;
		/// <summary>
		/// Non-null only while Show is running, which keeps a second dialog from opening on top of
		/// the first.
		/// </summary>
		private static ScrapbookDialog sDialog = null;
		/// <summary>
		/// Static slot shared by all thumbnails: a release on a thumb opens a memory only if the
		/// same thumb received the press.
		/// </summary>
		private static WindowBase sMouseDownControl = null;
		/// <summary>
		/// The numeric values match the raw IDs passed to GetChildByID in the code below. For
		/// example, the close button lookup uses the ButtonClose value.
		/// </summary>
		private enum ControlId
		{
			TextTitle = 184080928,
			TextLimit = 193505968,
			ButtonClose = 141904416,
			ButtonContentsBio = 141908512,
			ButtonContentsMemories = 141908513,
			ButtonContentsStats = 141908514,
			ButtonSaveBio = 182622592,
			TextEditBio = 182622544,
			PanelBio = 141912608,
			PanelMemories = 141916704,
			PanelStats = 141928992,
			FillBar = 183575952,
			StatWindow = 183578192,
			ScrollbarMemories = 182517952,
			ScrollbarMemoriesButtonPrevious = 184763952,
			ScrollbarMemoriesButtonNext = 184764816,
			ScrollbarMemoriesPaginationText = 184764832,
			StatBadgeWindow = 184080592,
			StatTotalMemories = 184080704,
			StatTotalCustomMemoriesShared = 184080800,
			StatTotalMemoriesShared = 184080816,
			StatUnlockableMessage = 184080864,
			StatThumbnailWindow = 183749600,
			StatMemoriesTrophyWindow = 183749632,
			StatUniqueMemoriesTrophyWindow = 183749648,
			StatRomanceReputationTrophyWindow = 183749664,
			StatMemoriesText = 183749680,
			StatUniqueMemoriesText = 183749696,
			StatRomanceText = 183749712,
			LoginText = 189875424,
			LoginButton = 189875488,
			StatCellAutoSize = 192987856,
			StatBackground = 192987616,
			StatScrollingWindow = 205445823
		}
		/// <summary>
		/// StartModal returns only when the dialog ends, and the using block then disposes it
		/// before the static is cleared for the next call.
		/// </summary>
		public static void Show()
		{
			if (ScrapbookDialog.sDialog == null)
			{
				using (ScrapbookDialog.sDialog = new ScrapbookDialog())
				{
					ScrapbookDialog.sDialog.StartModal();
				}
				ScrapbookDialog.sDialog = null;
			}
		}
		private ScrapbookDialog() : base("HUDScrapbook", 1, true, ModalDialog.PauseMode.PauseSimulator, "ScrapbookModalDialog", "ui_book_open", "ui_book_close")
		{
			// If the layout failed to load, no controls are looked up or wired and the dialog does
			// nothing.
			if (this.mModalDialogWindow != null)
			{
				this.mHudModel = HudController.Instance.Model;
				this.mMemories = this.mHudModel.LifeEventManager.GetVisibleLifeEvents();
				this.mMemories.Sort();
				// The close button becomes both the okay and default selection ID, so ending by
				// any route reports that ID.
				Button button = this.mModalDialogWindow.GetChildByID(141904416u, true) as Button;
				button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonCloseClick);
				this.OkayID = button.ID;
				this.SelectedID = button.ID;
				// The panels must be fetched before SetupContentsButton, because it may call a tab
				// handler at once and that handler sets these panels' visibility.
				this.mWindowPanelBio = this.mModalDialogWindow.GetChildByID(141912608u, true);
				this.mWindowPanelMemories = this.mModalDialogWindow.GetChildByID(141916704u, true);
				this.mWindowPanelStats = this.mModalDialogWindow.GetChildByID(141928992u, true);
				this.SetupContentsButton(ScrapbookDialog.ControlId.ButtonContentsBio, new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonContentsBioClick));
				this.SetupContentsButton(ScrapbookDialog.ControlId.ButtonContentsMemories, new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonContentsMemoriesClick));
				this.SetupContentsButton(ScrapbookDialog.ControlId.ButtonContentsStats, new UIEventHandler<UIButtonClickEventArgs>(this.OnButtonContentsStatsClick));
				this.mScrollbarMemoriesButtonPrevious = (this.mModalDialogWindow.GetChildByID(184763952u, true) as Button);
				this.mScrollbarMemoriesButtonPrevious.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnScrollbarPrevious);
				this.mScrollbarMemoriesButtonNext = (this.mModalDialogWindow.GetChildByID(184764816u, true) as Button);
				this.mScrollbarMemoriesButtonNext.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnScrollbarNext);
				this.mScollbarMemoriesPaginationText = (this.mModalDialogWindow.GetChildByID(184764832u, true) as Text);
				this.mScrollbarMemories = (this.mModalDialogWindow.GetChildByID(182517952u, true) as Scrollbar);
				this.mScrollbarMemories.ScrollbarValueChange += new UIEventHandler<UIValueChangedEventArgs>(this.OnScrollbarValueChange);
				this.mScrollbarMemories.VisibleRange = 1;
				// Page count, rounded up. For example, 25 memories give ceil(25 / 12) = 3 pages
				// (values 0 to 2), and 0 memories give 0, which ShowMemoryPage shows as 1 page.
				this.mScrollbarMemories.UpperBoundValue = (int)Math.Ceiling((double)((float)this.mMemories.Count / 12f));
				this.mSharedMemoriesBadgeWindow = (this.mModalDialogWindow.GetChildByID(184080592u, true) as Window);
				this.mSharedMemoriesBadgeWindow.MouseUp += new UIEventHandler<UIMouseEventArgs>(this.OnCheatControlMouseUp);
				this.mFillBar = (this.mModalDialogWindow.GetChildByID(183575952u, true) as FillBarController);
				this.mFillBar.Visible = false;
				this.mFillBar.VerticalFill = true;
				// The bar stays hidden until UpdateOnlineInformation reveals it, starting empty.
				this.mFillBar.Initialize(0f, 100f, 0f);
				this.mStatsGrid = (this.mModalDialogWindow.GetChildByID(183578192u, true) as ScrollWindow);
				this.mStatScrollingWindow = (this.mModalDialogWindow.GetChildByID(205445823u, true) as Window);
				this.mStatScrollingWindow.MouseWheel += new UIEventHandler<UIMouseEventArgs>(this.OnStatsScrollWheel);
				this.PopulateStatsGrid();
				this.mMemoryPages = new List<WindowBase>();
				this.mMemoryThumbs = new List<List<WindowBase>>();
				uint[] memoryPageIds = ScrapbookDialog.kMemoryPageIds;
				for (int i = 0; i < memoryPageIds.Length; i++)
				{
					uint pageId = memoryPageIds[i];
					WindowBase windowBase = this.mModalDialogWindow.GetChildByID(pageId, true);
					this.mMemoryPages.Add(windowBase);
					windowBase.MouseWheel += new UIEventHandler<UIMouseEventArgs>(this.OnMemoriesScrollWheel);
					List<WindowBase> pageThumbs = new List<WindowBase>();
					// Children missing from the layout are skipped, but ShowMemoryPage later
					// expects 12 slots on each page.
					for (int j = 0; j < 12; j++)
					{
						WindowBase childByIndex = windowBase.GetChildByIndex((uint)j);
						if (childByIndex != null)
						{
							// A single handler serves both press and release, and it tells them
							// apart by the event type.
							childByIndex.MouseDown += new UIEventHandler<UIMouseEventArgs>(this.OnMemoryThumbClick);
							childByIndex.MouseUp += new UIEventHandler<UIMouseEventArgs>(this.OnMemoryThumbClick);
							childByIndex.MouseWheel += new UIEventHandler<UIMouseEventArgs>(this.OnMemoriesScrollWheel);
							pageThumbs.Add(childByIndex);
						}
					}
					this.mMemoryThumbs.Add(pageThumbs);
				}
				foreach (WindowBase current in this.mMemoryPages)
				{
					current.Visible = false;
				}
				// All four windows are hidden first so that only window 0 shows. ShowMemoryPage
				// then fills it from scrollbar value 0.
				this.mMemoryPageIndex = 0;
				this.mMemoryPages[0].Visible = true;
				this.ShowMemoryPage();
				this.mLimitText = (this.mModalDialogWindow.GetChildByID(193505968u, true) as Text);
				this.UpdateLimitText();
				this.mBioTextEdit = (this.mModalDialogWindow.GetChildByID(182622544u, true) as TextEdit);
				this.mBioTextEdit.TextChange += new UIEventHandler<UITextChangeEventArgs>(this.OnBioTextEditChange);
				this.mBioTextEdit.Caption = this.mHudModel.GetSimDescription().Bio;
				this.mBioSaveButton = (this.mModalDialogWindow.GetChildByID(182622592u, true) as Button);
				this.mBioSaveButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnBioSaveButtonClick);
				this.mLoginButton = (this.mModalDialogWindow.GetChildByID(189875488u, true) as Button);
				this.mLoginButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnLoginButtonClick);
				this.mLoginText = (this.mModalDialogWindow.GetChildByID(189875424u, true) as Text);
				this.mModalDialogWindow.CenterInParent(false, true);
				this.mModalDialogWindow.Visible = true;
				// The Tick handler is attached last. It stays idle until the queued online task
				// sets a target count.
				this.RequestOnlineInformation();
				this.mFillBar.Tick += new UIEventHandler<UIEventArgs>(this.OnFillBarTick);
			}
		}
		/// <summary>
		/// The paging buttons' logic is reused: the wheel moves one page per event whatever its
		/// magnitude, and only while the memories panel is visible.
		/// </summary>
		private void OnMemoriesScrollWheel(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (this.mWindowPanelMemories.Visible)
			{
				// Integer division and negation turn a positive delta (wheel away) into previous.
				// For example, delta 120 gives -1 and delta -240 gives 2, which still moves only
				// one page forward. A delta smaller than 100 in size becomes ±1 from its sign.
				int scrollSteps = -(eventArgs.MouseWheelDelta / 100);
				if (scrollSteps == 0)
				{
					scrollSteps = ((eventArgs.MouseWheelDelta < 0) ? 1 : -1);
				}
				if (scrollSteps < 0)
				{
					this.OnScrollbarPrevious(sender, new UIButtonClickEventArgs());
				}
				else
				{
					if (scrollSteps > 0)
					{
						this.OnScrollbarNext(sender, new UIButtonClickEventArgs());
					}
				}
			}
		}
		/// <summary>
		/// Scrolls the stats entries by moving the child window directly, then lets the scroll
		/// window resync its scrollbar.
		/// </summary>
		private void OnStatsScrollWheel(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (this.mStatsGrid.Visible)
			{
				int scrollSteps = -(eventArgs.MouseWheelDelta / 100);
				if (scrollSteps == 0)
				{
					scrollSteps = ((eventArgs.MouseWheelDelta < 0) ? 1 : -1);
				}
				if ((scrollSteps < 0 && !this.mStatsGrid.VerticalScrollBar.AtTop()) || (scrollSteps > 0 && !this.mStatsGrid.VerticalScrollBar.AtBottom()))
				{
					// The step is clamped to stay within [MinValue, UpperBoundValue -
					// VisibleRange]. For example, with Value 90, ArrowDelta 20, UpperBoundValue
					// 200 and VisibleRange 100, the step 20 would reach 110, so it is cut to 10.
					int scrollDelta = scrollSteps * this.mStatsGrid.VerticalScrollBar.ArrowDelta;
					scrollDelta = ((this.mStatsGrid.VerticalScrollBar.Value + scrollDelta < this.mStatsGrid.VerticalScrollBar.MinValue) ? (this.mStatsGrid.VerticalScrollBar.MinValue - this.mStatsGrid.VerticalScrollBar.Value) : scrollDelta);
					scrollDelta = ((this.mStatsGrid.VerticalScrollBar.Value + scrollDelta > this.mStatsGrid.VerticalScrollBar.UpperBoundValue - this.mStatsGrid.VerticalScrollBar.VisibleRange) ? (this.mStatsGrid.VerticalScrollBar.UpperBoundValue - this.mStatsGrid.VerticalScrollBar.VisibleRange - this.mStatsGrid.VerticalScrollBar.Value) : scrollDelta);
					// Moving the content up by scrollDelta scrolls the view down, so y decreases
					// as the scroll value rises.
					this.mStatScrollingWindow.Position = new global::Sims3.SimIFace.Vector2(this.mStatScrollingWindow.Position.x, this.mStatScrollingWindow.Position.y - (float)scrollDelta);
					this.mStatsGrid.Update();
				}
			}
		}
		/// <summary>
		/// Animates the thermometer one shared memory per tick until the current count reaches the
		/// target, and detaches itself when done.
		/// </summary>
		private void OnFillBarTick(WindowBase sender, UIEventArgs eventArgs)
		{
			if (this.mFillBarTargetCount.HasValue)
			{
				int currentCount = this.mFillBarCurrentCount;
				int? targetCount = this.mFillBarTargetCount;
				if (currentCount < targetCount.GetValueOrDefault() && targetCount.HasValue)
				{
					// Finds the segment the next memory falls in. For a count of 0 or more the
					// index is at least 1, so thresholds[index - 1] below is valid.
					int thermometerThresholdIndex = this.GetThermometerThresholdIndex(this.mFillBarCurrentCount);
					// At or beyond the last threshold (1000) there is no segment left to fill, so
					// the animation stops.
					if (thermometerThresholdIndex == -1)
					{
						this.mFillBar.Tick -= new UIEventHandler<UIEventArgs>(this.OnFillBarTick);
						return;
					}
					// If MaxValue is 100, each of the 7 segments is about 14.29 units. At count 0
					// (segment 0 to 1) one tick adds 14.29. At counts 1 to 3 (segment 1 to 4) each
					// tick adds a third of that, about 4.76.
					float segmentSize = (float)this.mFillBar.MaxValue / (float)(ScrapbookDialog.kSharedMemoriesThresholds.Length - 1);
					float perMemoryShare = 1f / (float)(ScrapbookDialog.kSharedMemoriesThresholds[thermometerThresholdIndex] - ScrapbookDialog.kSharedMemoriesThresholds[thermometerThresholdIndex - 1]);
					this.mFillBar.Value += segmentSize * perMemoryShare;
					// On reaching a threshold exactly, the badge switches to that threshold's
					// index. For example, count 4 shows badge 2.
					if (++this.mFillBarCurrentCount == ScrapbookDialog.kSharedMemoriesThresholds[thermometerThresholdIndex])
					{
						this.UpdateSharedMemoriesBadge(thermometerThresholdIndex);
						// The sting plays only when the last tab chosen was the stats tab
						// (ButtonContentsStats), so filling on another tab stays silent.
						if (ScrapbookDialog.sLastControlSelected == 141908514u)
						{
							Audio.StartSound(ScrapbookDialog.GetSoundForSharedMemoriesThreshold(thermometerThresholdIndex));
						}
					}
				}
				else
				{
					this.mFillBar.Tick -= new UIEventHandler<UIEventArgs>(this.OnFillBarTick);
				}
			}
		}
		/// <summary>
		/// Calls compile in only when one of these symbols is defined. The prompt runs on a
		/// simulator task because StringInputDialog.Show blocks until answered.
		/// </summary>
		[Conditional("EA_DEBUGRELEASE"), Conditional("EA_DEBUG")]
		private void ShowCheatDialog()
		{
			Simulator.AddObject(new OneShotFunctionTask(delegate
			{
				this.mFillBar.Value = 0f;
				this.mFillBar.Tick -= new UIEventHandler<UIEventArgs>(this.OnFillBarTick);
				// Resets the bar, then replays the animation from zero toward the entered count.
				// The custom-shared count is passed as 0.
				string input = StringInputDialog.Show("Thermometer Test", "Enter the desired number of shared memories", string.Empty, true);
				if (!string.IsNullOrEmpty(input))
				{
					this.UpdateOnlineInformation(int.Parse(input), 0);
					this.mFillBar.Tick += new UIEventHandler<UIEventArgs>(this.OnFillBarTick);
				}
			}));
		}
		private void OnCheatControlMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
		}
		/// <summary>
		/// Lights the save button on the first edit only. Later edits find it enabled and skip the
		/// effect.
		/// </summary>
		private void OnBioTextEditChange(WindowBase sender, UITextChangeEventArgs eventArgs)
		{
			if (this.mBioSaveButton != null && !this.mBioSaveButton.Enabled)
			{
				this.mBioSaveButton.Enabled = true;
				(this.mBioSaveButton.EffectList[0] as EffectBase).TriggerEffect(false);
			}
			eventArgs.Handled = true;
		}
		private void OnBioSaveButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Disabling and resetting the effect returns the button to its idle state, so the next
			// edit lights it again.
			this.mBioSaveButton.Enabled = false;
			(this.mBioSaveButton.EffectList[0] as EffectBase).ResetEffect(false);
			// The bio is written back only here. Closing without saving leaves the Sim's bio
			// unchanged.
			this.mHudModel.GetSimDescription().Bio = this.mBioTextEdit.Caption;
			eventArgs.Handled = true;
		}
		private void OnLoginButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// The button is disabled around the prompt and re-enabled after the call returns.
			// RequestOnlineInformation is handed to the prompt as its success callback.
			this.mLoginButton.Enabled = false;
			LoginDialog.PromptIfSuccessCall(new Function(this.RequestOnlineInformation));
			this.mLoginButton.Enabled = true;
			eventArgs.Handled = true;
		}
		private void OnButtonContentsBioClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			this.OnButtonContentsClick(sender, this.mWindowPanelBio, eventArgs);
		}
		private void OnButtonContentsMemoriesClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			this.OnButtonContentsClick(sender, this.mWindowPanelMemories, eventArgs);
		}
		private void OnButtonContentsStatsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			this.OnButtonContentsClick(sender, this.mWindowPanelStats, eventArgs);
		}
		/// <summary>
		/// Shared by all three tabs: exactly one panel stays visible, and the static selection is
		/// updated so a later opening returns to this tab.
		/// </summary>
		private void OnButtonContentsClick(WindowBase sender, WindowBase panel, UIButtonClickEventArgs eventArgs)
		{
			ScrapbookDialog.sLastControlSelected = sender.ID;
			this.mWindowPanelBio.Visible = (panel == this.mWindowPanelBio);
			this.mWindowPanelMemories.Visible = (panel == this.mWindowPanelMemories);
			this.mWindowPanelStats.Visible = (panel == this.mWindowPanelStats);
			eventArgs.Handled = true;
		}
		private void OnButtonCloseClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			this.EndDialog(sender.ID);
		}
		/// <summary>
		/// On a left-button event whose type equals 6 the sender is recorded. Any other left-button
		/// event opens a memory only when it arrives on that same thumb.
		/// </summary>
		private void OnMemoryThumbClick(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
			{
				if (eventArgs.Type == 6u)
				{
					ScrapbookDialog.sMouseDownControl = sender;
				}
				else
				{
					if (sender == ScrapbookDialog.sMouseDownControl)
					{
						// The slot index comes from the thumb's ID offset from its page's ID,
						// minus 1. For example, a thumb whose ID is the page ID plus 3 is slot 2,
						// and on scrollbar page 1 that is memory 12 + 2 = 14.
						int memoryIndexFromThumb = this.GetMemoryIndexFromThumb((int)(sender.ID - sender.Parent.ID) - 1);
						// Forgotten memories still get a thumbnail but do not open.
						if (this.mMemories[memoryIndexFromThumb].IsVisible)
						{
							this.ShowLifeEventDialog(this.mMemories[memoryIndexFromThumb]);
						}
					}
				}
			}
			eventArgs.Handled = true;
		}
		/// <summary>
		/// The old window is hidden before the index changes. Window choice wraps by modulo:
		/// scrollbar value 5 uses window 1, while its content still comes from value 5.
		/// </summary>
		private void OnScrollbarValueChange(WindowBase sender, UIValueChangedEventArgs eventArgs)
		{
			this.mMemoryPages[this.mMemoryPageIndex].Visible = false;
			this.mMemoryPageIndex = this.mScrollbarMemories.Value % this.mMemoryPages.Count;
			this.ShowMemoryPage();
		}
		private void OnScrollbarPrevious(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Only the target value is set here. The page actually changes when the scrollbar
			// raises ScrollbarValueChange.
			this.mScrollbarMemories.TargetValue = this.mScrollbarMemories.Value - 1;
			eventArgs.Handled = true;
		}
		private void OnScrollbarNext(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			this.mScrollbarMemories.TargetValue = this.mScrollbarMemories.Value + 1;
			eventArgs.Handled = true;
		}
		/// <summary>
		/// Uses the scrollbar value, not mMemoryPageIndex, because the page window index wraps
		/// every four pages and the scrollbar value does not.
		/// </summary>
		private int GetMemoryIndexFromThumb(int thumbIndex)
		{
			return 12 * this.mScrollbarMemories.Value + thumbIndex;
		}
		/// <summary>
		/// Returns 0 when the device option has never been stored.
		/// </summary>
		private int GetNumberOfAlreadyDisplayedEntitlements()
		{
			uint result;
			if (DeviceConfig.GetOption("MemoriesDisplayedEntitlements", out result))
			{
				return (int)result;
			}
			return 0;
		}
		/// <summary>
		/// Takes a threshold index. With the defaults, index 7 gives high, indexes 4 to 6 give
		/// medium and indexes 1 to 3 give low.
		/// </summary>
		private static string GetSoundForSharedMemoriesThreshold(int threshold)
		{
			if (threshold >= ScrapbookDialog.kSharedMemoriesTresholdSoundHigh)
			{
				return "sting_mem_thermo_hi";
			}
			if (threshold >= ScrapbookDialog.kSharedMemoriesTresholdSoundMedium)
			{
				return "sting_mem_thermo_mid";
			}
			return "sting_mem_thermo_low";
		}
		/// <summary>
		/// Returns the first index whose threshold exceeds count, or -1 past the end. For example,
		/// 5 gives 3 (threshold 10), 0 gives 1, and 1000 gives -1.
		/// </summary>
		private int GetThermometerThresholdIndex(int count)
		{
			for (int i = 0; i < ScrapbookDialog.kSharedMemoriesThresholds.Length; i++)
			{
				if (count < ScrapbookDialog.kSharedMemoriesThresholds[i])
				{
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// Builds one stat entry per household member, skipping those flagged as roommates, and
		/// stacks the entries vertically in the scrolling window. The window's height is then set
		/// to the total so scrolling covers every entry.
		/// </summary>
		private void PopulateStatsGrid()
		{
			float nextTop = 0f;
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("HUDScrapbookStatEntry", 0u);
			foreach (ISimDescription current in this.mHudModel.GetSimDescription().GetAllHouseholdPetAndHumanSimDescriptions())
			{
				if (!this.mHudModel.GetSimDescription().HasRoomate(current.SimDescriptionId))
				{
					ILifeEventManager lifeEventManager = current.LifeEventManager;
					WindowBase windowByExportID = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1u);
					this.mStatScrollingWindow.AddChild(windowByExportID);
					Window window = windowByExportID.GetChildByID(192987616u, true) as Window;
					window.MouseWheel += new UIEventHandler<UIMouseEventArgs>(this.OnStatsScrollWheel);
					Window thumbWindow = windowByExportID.GetChildByID(183749600u, true) as Window;
					ImageDrawable imageDrawable = thumbWindow.Drawable as ImageDrawable;
					if (imageDrawable != null)
					{
						ThumbnailKey thumbnailKey = current.GetThumbnailKey(ThumbnailSize.Large, 0);
						thumbnailKey.mCamera = ThumbnailCamera.Default;
						imageDrawable.Image = UIManager.GetThumbnailImage(thumbnailKey);
						thumbWindow.Invalidate();
					}
					List<ILifeEvent> visibleLifeEvents = lifeEventManager.GetVisibleLifeEvents();
					// Only the keys matter: repeated IDs collapse, so events with IDs {7, 7, 9}
					// give 3 memories and 2 unique.
					Dictionary<uint, bool> uniqueEventIds = new Dictionary<uint, bool>();
					foreach (ILifeEvent current2 in visibleLifeEvents)
					{
						uniqueEventIds[current2.Id] = true;
					}
					int count = visibleLifeEvents.Count;
					int count2 = uniqueEventIds.Count;
					Text statText = windowByExportID.GetChildByID(183749680u, true) as Text;
					statText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/Scrapbook:StatMemories", new object[]
					{
						count
					});
					statText.AutoSize(true);
					statText = (windowByExportID.GetChildByID(183749696u, true) as Text);
					statText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/Scrapbook:StatMemoriesUnique", new object[]
					{
						count2
					});
					statText.AutoSize(true);
					Window iconWindow = windowByExportID.GetChildByID(183749632u, true) as Window;
					imageDrawable = (iconWindow.Drawable as ImageDrawable);
					if (imageDrawable != null)
					{
						imageDrawable.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(lifeEventManager.GetIconNameForTotalMemories(count), 0u));
						iconWindow.Invalidate();
					}
					iconWindow = (windowByExportID.GetChildByID(183749648u, true) as Window);
					imageDrawable = (iconWindow.Drawable as ImageDrawable);
					if (imageDrawable != null)
					{
						imageDrawable.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(lifeEventManager.GetIconNameForUniqueMemories(count2), 0u));
						iconWindow.Invalidate();
					}
					iconWindow = (windowByExportID.GetChildByID(183749664u, true) as Window);
					// When a Sim has no reputation icon the icon window is hidden rather than left
					// showing the layout default.
					string reputationIconName = current.GetReputationIconName();
					if (!string.IsNullOrEmpty(reputationIconName))
					{
						imageDrawable = (iconWindow.Drawable as ImageDrawable);
						if (imageDrawable != null)
						{
							imageDrawable.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(current.GetReputationIconName(), 0u));
							iconWindow.Invalidate();
						}
						iconWindow.Visible = true;
					}
					else
					{
						iconWindow.Visible = false;
					}
					statText = (windowByExportID.GetChildByID(183749712u, true) as Text);
					// A human with empty reputation statistics keeps the layout's default caption.
					if (current.IsHuman)
					{
						string reputationStatistics = current.GetReputationStatistics();
						if (!string.IsNullOrEmpty(reputationStatistics))
						{
							statText.Caption = reputationStatistics;
						}
					}
					else
					{
						statText.Visible = false;
						// Non-humans lose the reputation line, and the entry is shortened by that
						// text's height so the next entry stacks directly below.
						Rect area = windowByExportID.Area;
						Rect area2 = new Rect(area.TopLeft, windowByExportID.Area.BottomRight);
						area2.Height = area2.Height - statText.Area.Height;
						windowByExportID.Area = area2;
					}
					AutosizeBaseController autosizeBaseController = windowByExportID.GetChildByID(192987856u, true) as AutosizeBaseController;
					autosizeBaseController.AutosizeFields();
					// Each entry is placed at the previous entry's bottom edge. For example,
					// entries 120 and 100 tall sit at y 0 and y 120, and nextTop ends at 220.
					windowByExportID.Position = new global::Sims3.SimIFace.Vector2(0f, nextTop);
					nextTop = windowByExportID.Area.BottomRight.y;
				}
			}
			// The scrolling window is sized to the stacked content height, which the wheel
			// clamping in OnStatsScrollWheel depends on through the scrollbar's bounds.
			Rect area3 = this.mStatScrollingWindow.Area;
			Rect area4 = new Rect(area3.TopLeft, this.mStatScrollingWindow.Area.BottomRight)
			{
				Height = nextTop
			};
			this.mStatScrollingWindow.Area = area4;
			this.mStatsGrid.Update();
		}
		private void ShowLifeEventDialog(ILifeEvent lifeEvent)
		{
			// Runs on a simulator task because LifeEventDialog.Show blocks. Once it returns, the
			// current page and limit text are redrawn from current memory data.
			Simulator.AddObject(new OneShotFunctionTask(delegate
			{
				LifeEventDialog.Show(lifeEvent, false);
				this.ShowMemoryPage();
				this.UpdateLimitText();
			}));
		}
		/// <summary>
		/// Fills the visible page window's 12 slots from scrollbar page Value. Each slot holds a
		/// nature background as child 0, which in turn holds the snapshot image as its own child 0.
		/// </summary>
		private void ShowMemoryPage()
		{
			this.mMemoryPages[this.mMemoryPageIndex].Visible = true;
			// Shows 1-based page numbers, and a total of at least 1 so that no memories reads as
			// page 1 of 1.
			this.mScollbarMemoriesPaginationText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/Scrapbook:Pagination", new object[]
			{
				this.mScrollbarMemories.Value + 1,
				Math.Max(1, this.mScrollbarMemories.UpperBoundValue)
			});
			for (int i = 0; i < 12; i++)
			{
				Window window = this.mMemoryThumbs[this.mMemoryPageIndex][i] as Window;
				Window childByIndex = window.GetChildByIndex(0u) as Window;
				if (childByIndex != null)
				{
					Window thumbWindow = childByIndex.GetChildByIndex(0u) as Window;
					if (thumbWindow != null)
					{
						int memoryIndexFromThumb = this.GetMemoryIndexFromThumb(i);
						// Slots past the end of the list (the last page's tail) are hidden along
						// with their child images.
						if (memoryIndexFromThumb < this.mMemories.Count)
						{
							// A memory that is no longer visible shows the shared forgotten image
							// in place of its snapshot.
							ResourceKey image = ScrapbookDialog.kForgottenMemoryKey;
							if (this.mMemories[memoryIndexFromThumb].IsVisible)
							{
								image = this.mMemories[memoryIndexFromThumb].Snapshot;
							}
							// A nature outside the three handled cases keeps the invalid key as
							// its background.
							ResourceKey image2 = ResourceKey.kInvalidResourceKey;
							switch (this.mMemories[memoryIndexFromThumb].Nature)
							{
							case LifeEventNature.Negative:
								image2 = ScrapbookDialog.kBackgroundBadKey;
								break;
							case LifeEventNature.Neutral:
								image2 = ScrapbookDialog.kBackgroundNeutralKey;
								break;
							case LifeEventNature.Positive:
								image2 = ScrapbookDialog.kBackgroundGoodKey;
								break;
							}
							window.TooltipText = this.mMemories[memoryIndexFromThumb].GetLocalizedName(this.mHudModel.GetSimDescription());
							((ImageDrawable)childByIndex.Drawable).Image = UIManager.LoadUIImage(image2);
							childByIndex.Invalidate();
							((ImageDrawable)thumbWindow.Drawable).Image = UIManager.LoadUIImage(image);
							thumbWindow.Invalidate();
							window.Visible = true;
							childByIndex.Visible = true;
							thumbWindow.Visible = true;
						}
						else
						{
							window.Visible = false;
							childByIndex.Visible = false;
							thumbWindow.Visible = false;
						}
					}
				}
			}
		}
		/// <summary>
		/// Clears the button's selection, then, if it is the remembered tab, selects it and calls
		/// its handler directly so its panel opens. If no button matches, no panel is changed here.
		/// </summary>
		private void SetupContentsButton(ScrapbookDialog.ControlId controlId, UIEventHandler<UIButtonClickEventArgs> handler)
		{
			Button button = this.mModalDialogWindow.GetChildByID((uint)controlId, true) as Button;
			button.Selected = false;
			if (button.ID == ScrapbookDialog.sLastControlSelected)
			{
				button.Selected = true;
				handler(button, new UIButtonClickEventArgs());
			}
			button.Click += handler;
		}
		/// <summary>
		/// Queues the polling task and sets the login button from the current login state. The task
		/// later fills in the online stats once the status update finishes.
		/// </summary>
		private void RequestOnlineInformation()
		{
			this.mRequestOnlineInformationOneShot = new OneShotFunctionTask(new Function(this.RequestOnlineInformationOneShot));
			Simulator.AddObject(this.mRequestOnlineInformationOneShot);
			if (OnlineFeatures.IsLoggedIn())
			{
				this.mLoginButton.Visible = false;
				return;
			}
			this.mLoginButton.Visible = true;
		}
		private void RequestOnlineInformationOneShot()
		{
			OnlineFeatures.RequestStatusUpdate();
			// Polls each simulator tick with Sleep(0), and stops early if the dialog's window goes
			// away before the status arrives.
			while (this.mModalDialogWindow != null)
			{
				if (OnlineFeatures.IsStatusUpdateComplete())
				{
					// When not logged in, the thermometer and shared counts stay hidden.
					if (!OnlineFeatures.IsLoggedIn())
					{
						break;
					}
					this.UpdateOnlineInformation();
					break;
				}
				else
				{
					Simulator.Sleep(0u);
				}
			}
			// The task releases itself when it finishes, so the field is non-null only while
			// polling.
			this.mRequestOnlineInformationOneShot.Dispose();
			this.mRequestOnlineInformationOneShot = null;
		}
		private void UpdateOnlineInformation()
		{
			this.UpdateOnlineInformation((int)OnlineFeatures.GetNumberOfMemoriesShared(), (int)OnlineFeatures.GetNumberOfCustomMemoriesShared());
		}
		private void UpdateOnlineInformation(int numberOfMemoriesShared, int numberOfCustomMemoriesShared)
		{
			// Setting the target starts the Tick animation from the current count.
			this.mFillBarTargetCount = new int?(numberOfMemoriesShared);
			// The tooltip names the next threshold above the shared count. For example, 30 shared
			// gives index 5 and shows 70, while 1000 or more gives an empty tooltip.
			int thermometerThresholdIndex = this.GetThermometerThresholdIndex(this.mFillBarTargetCount.Value);
			if (thermometerThresholdIndex == -1)
			{
				this.mFillBar.TooltipText = string.Empty;
			}
			else
			{
				this.mFillBar.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/Scrapbook:ThermometerTooltip", new object[]
				{
					ScrapbookDialog.kSharedMemoriesThresholds[thermometerThresholdIndex]
				});
			}
			this.mFillBar.Visible = true;
			Text statText = this.mModalDialogWindow.GetChildByID(184080816u, true) as Text;
			statText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/Scrapbook:StatMemoriesShared", new object[]
			{
				numberOfMemoriesShared
			});
			statText.Visible = true;
			statText = (this.mModalDialogWindow.GetChildByID(184080800u, true) as Text);
			statText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/Scrapbook:StatCustomMemoriesShared", new object[]
			{
				numberOfCustomMemoriesShared
			});
			statText.Visible = true;
			this.mLoginText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/Scrapbook:LoggedIn", new object[0]);
			this.mLoginText.Visible = true;
			this.UpdateStoreEntitlements();
		}
		private void UpdateStoreEntitlements()
		{
			Text entitlementText = this.mModalDialogWindow.GetChildByID(184080864u, true) as Text;
			if (entitlementText != null)
			{
				uint availableEntitlements = OnlineFeatures.GetAvailableEntitlements(EntitlementSource.Store);
				// Widened to long so the unsigned available count and the signed stored count
				// compare without sign problems. For example, 3 available against 1 displayed
				// shows the message.
				if ((long)availableEntitlements > (long)this.GetNumberOfAlreadyDisplayedEntitlements())
				{
					entitlementText.Visible = true;
					entitlementText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/Scrapbook:EntitlementMessage", new object[]
					{
						availableEntitlements
					});
					return;
				}
				entitlementText.Visible = false;
			}
		}
		/// <summary>
		/// Takes a threshold index: index 3 loads the PNG named "badge3".
		/// </summary>
		private void UpdateSharedMemoriesBadge(int threshold)
		{
			((ImageDrawable)this.mSharedMemoriesBadgeWindow.Drawable).Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("badge" + threshold, 0u));
			this.mSharedMemoriesBadgeWindow.Visible = true;
			this.mSharedMemoriesBadgeWindow.Invalidate();
		}
		/// <summary>
		/// The text comes from the manager each time, so calling this again after a memory dialog
		/// picks up any change.
		/// </summary>
		private void UpdateLimitText()
		{
			this.mLimitText.Caption = this.mHudModel.LifeEventManager.GetLimitText();
		}
	}
}
