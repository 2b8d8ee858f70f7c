/*
 * Builds and runs a modal journal dialog for the current non-pet sim. It has five panels, and only
 * one is shown at a time: adventures for each location tab, an about page for each location with
 * visa bars and stats, relics, relic collections and tomb stats. The constructor looks up every
 * panel and control in the loaded layout, wires the click handlers and fills the stats grids,
 * challenge lists and collection grids from the HUD model. It then restores the page and location
 * tab that static fields kept from the last time the dialog was open. Per-entry layouts are loaded
 * at run time and tracked in lists, so the Clear methods can shut them down and dispose them when
 * a page is refilled and in OnEnd. Scrolling content is stacked using a running height passed by
 * ref through AddOpportunity and AddChallenge, and that height then sizes the scrolling window.
 */
using System;
using System.Collections.Generic;

using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.UI.Hud
{
	public class AdventureJournalDialog : ModalDialog
	{
		//-----------------------------------------------------------------------------------------
		//	Interfaces
		//-----------------------------------------------------------------------------------------
		public interface IAdventureJournalAboutPageInfo
		{
			string ButtonText
			{
				get;
			}

			string Description
			{
				get;
			}

			string VisaTitle
			{
				get;
			}

			string VisaLevelText
			{
				get;
			}

			string VisaText
			{
				get;
			}

			/// <summary>
			/// Compared against the bar indices 0 to 2 in PopulateAboutInfo: bars below this level
			/// are full, the bar at this level shows VisaProgress, and any value of 3 or more
			/// counts as maximum visa.
			/// </summary>
			int VisaLevel
			{
				get;
			}

			/// <summary>
			/// Written directly into a fill bar whose range the constructor sets to 0 to 100, so it
			/// is read as a percentage of the current level.
			/// </summary>
			int VisaProgress
			{
				get;
			}

			/// <summary>
			/// Stored in the tab's Tag; OnTabSelect passes it to GetOpportunity as the opportunity
			/// index for every sim listed.
			/// </summary>
			int OpportunityIndex
			{
				get;
			}

			WorldName WorldName
			{
				get;
			}

			List<IAdventureTrackedStat> Stats
			{
				get;
			}
		}

		/// <summary>
		/// One row of a stats grid: PopulateStatsGrid shows Description in the title text and Value
		/// in the quantity text, both as plain strings.
		/// </summary>
		public interface IAdventureTrackedStat
		{
			string Description
			{
				get;
			}

			string Value
			{
				get;
			}
		}

		public interface IAdventureJournalRelicPageInfo
		{
			List<IAdventureTrackedStat> Stats
			{
				get;
			}
			/// <summary>
			/// The relics page lists every entry except index 1, and PopulateRelicCollectionsPage
			/// reads index 1 directly, so this list must hold at least two entries.
			/// </summary>
			List<ILifetimeOpportunity> LifetimeOpportunities
			{
				get;
			}
		}

		/// <summary>
		/// One cell in a collection grid; AddRelic joins Name, Age, LocationFound and Price into a
		/// four-line tooltip and shows QuantityFound only when it is greater than one.
		/// </summary>
		public interface IAdventureJournalRelicInfo
		{
			ThumbnailKey Thumb
			{
				get;
			}

			string Name
			{
				get;
			}

			int QuantityFound
			{
				get;
			}

			string Age
			{
				get;
			}

			string LocationFound
			{
				get;
			}

			string Price
			{
				get;
			}
		}

		public interface IAdventureJournalRelicCollection
		{
			string Name
			{
				get;
			}

			/// <summary>
			/// Number of cells drawn for the collection; slots beyond Relics.Count are drawn as
			/// empty cells.
			/// </summary>
			int TotalRelicCount
			{
				get;
			}

			List<IAdventureJournalRelicInfo> Relics
			{
				get;
			}
		}

		public interface IAdventureJournalRelicCollectionPageInfo
		{
			string InfoText
			{
				get;
			}

			List<IAdventureTrackedStat> Stats
			{
				get;
			}

			List<IAdventureJournalRelicCollection> Collections
			{
				get;
			}
		}

		/// <summary>
		/// Optional: when the HUD model returns null for this, no tomb stats button is set up and
		/// the tomb stats page is not filled.
		/// </summary>
		public interface IAdventureJournalTombStatsPageInfo
		{
			List<IAdventureTrackedStat> Stats
			{
				get;
			}
			List<ILifetimeOpportunity> LifetimeOpportunities
			{
				get;
			}
		}

		//-----------------------------------------------------------------------------------------
		//	Constants
		//-----------------------------------------------------------------------------------------
		private enum ControlIDs
		{
			OkayButton						= 141904416,

			SimName							= 141904417,

			AdventuresButton				= 141908512,
			RelicsButton					= 141908513,
			RelicCollectionsButton			= 141908514,

			LocationButtonStart				= 141908515,
			LocationButtonEnd				= 141908519,

			LocationButtonDead				= 141908520,

			AdventuresPanel					= 141912608,
			AdventuresTabContainer			= 141912609,

			AdventureScrollWindow			= 141912610,
			AdventureScrollingWindow		= 141912611,

			/// <summary>
			/// The small values are child IDs looked up inside individually loaded entry layouts,
			/// not in the dialog. The same value, such as 1, can therefore mean different controls
			/// in different entry layouts.
			/// </summary>
			AdventureEntryThumb				= 0x00000001,
			AdventureEntryDesc				= 0x00000002,

			AboutPanel						= 141916704,

			AboutPanelTitle					= 141916705,
			AboutPanelDescription			= 141916706,

			AboutPanelCoinCount				= 141916707,
			AboutPanelVisaTitle				= 141916708,
			AboutPanelVisaBarToolTipper		= 141916709,
			AboutPanelVisaLevelTitle		= 141916710,
			AboutPanelVisaText				= 141916711,

			AboutPanelStatsItemGrid			= 141916712,
			AboutPanelCoinTitle				= 141916713,

			/// <summary>
			/// Three consecutive IDs, Start, Start+1 and End, which the constructor reads in a loop
			/// to match the three-element mFillBars array.
			/// </summary>
			AboutPanelVisaBarStart			= 141916960,
			AboutPanelVisaBarEnd			= 141916962,

			RelicsPanel						= 141920800,
			RelicsPanelStatsItemGrid		= 141920801,
			RelicsPanelChallengesScrollWindow=141920802,
			RelicsPanelChallengesScrollingWindow = 141920803,

			RelicCollectionsPanel			= 141924896,

			RelicCollectionsStatsItemGrid	= 141924898,

			RelecCollectionOpenNameButton	= 141924899,
			RelicCollectionNameGrid			= 141924900,
			RelicCollectionGridHolder		= 141924901,
			RelicCollectionName				= 141924902,
			RelicCollectionNameGridBackground= 141924903,

			RelicCollectionsChallengesScrollWindow=141924904,

			RelicCollectionsChallengesScrollingWindow = 141924905,

			RelicEntryThumb					= 1,
			RelicEntryQuantity				= 2,

			CollectionGrid					= 1,

			ChallengeEntryIcon				= 1,
			ChallengeEntryTitle				= 2,
			ChallengeEntryDescription		= 3,
			ChallengeEntryNewIndicator		= 4,

			TombStatsPanel					= 141928992,

			TombStatsGrid					= 141928993,

			TombStatsChallengesScrollWindow = 141928994,

			TombStatsChallengesScrollingWindow =141928995,

			StatEntryTitle					= 1,
			StatEntryQuantity				= 2,
		}

		private const string kLayoutName = "HUDAdventureJournalDialog";

		// Export ID of the root window within Layouts (for window creation)
		const int kWinExportID = 0x1;

		private const uint kCompletedOppColor = 0xFF000000;

		//-----------------------------------------------------------------------------------------
		//	Fields
		//-----------------------------------------------------------------------------------------
		private static AdventureJournalDialog		sDialog = null;
		/// <summary>
		/// Static, so it outlives each dialog instance. It holds the OpportunityIndex of the last
		/// selected location tab, and -1 until a tab has been selected or a location matches the
		/// current world.
		/// </summary>
		private static int							sLastTabSelected = -1;
		/// <summary>
		/// Static ID of the last page button clicked; the constructor compares each page button
		/// with it to reopen the same page, and the adventures page is the default.
		/// </summary>
		private static uint							sLastControlSelected = (uint)ControlIDs.AdventuresButton;

		private IHudModel							mHudModel;														// a reference to the HUD Model object

		private WindowBase							mAdventureWindow;												// The Window to show the base for the adventures.
		private ScrollWindow						mAdventureScrollWindow;											// The Scroll window for the Adventure Window.
		private Window								mAdventureScrollingWindow;										// The window to add adventures into.
		private List<Layout>						mScrollingAdventureLayouts;										// The Layout for the adventure to be added to the Scroll Window.

		private WindowBase							mRelicsWindow;													// The Window to show the relics.
		private List<Layout>						mScrollingRelicLayouts;											// The Layout for the relics to be added to the Scroll Window.

		private WindowBase							mRelicCollectionsWindow;										// The window to show the relic collections.
		private List<Layout>						mRelicCollectionLayouts;										// The layouts for the relic collection to be added.
		private List<WindowBase>					mRelicCollectionWindows;										// The windows in the relic collections.
		private List<Layout>						mScrollingRelicCollectionLayouts;
		private WindowBase							mRelicCollectionNameBackground;									// The background for the rollup list.
		private Text								mRelicCollectionName;											// The name of the current collection.
		private Button								mRelicCollectionOpenButton;										// The button to open for relic collection names.
		/// <summary>
		/// Index of the collection last chosen by a click; hover previews show other collections
		/// but go back to this one.
		/// </summary>
		private int									mLastSelectedCollection;										// The last collection that was selected.
		private Button								mLastHighlightedCollectionNameButton;							// The last collection name button highlighted
		private Button								mLastSelectedCollectionNameButton;								// The last collection name button selected
		private ItemGrid							mRelicCollectionNameGrid;										// The item grid for collection names.

		private WindowBase							mTombStatsWindow;												// The window to show Tomb Stats.
		private List<Layout>						mScrollingTombStatsLayouts;										// The Layout for the Tomb Stats to be added to the Scroll Window.

		private WindowBase							mAboutWindow;													// The window to show the information about the world.
		private Text								mAboutTitle;													// The title for the about window.
		private TextEdit							mAboutDescription;												// The description for the about window.
		private Text								mAboutVisaTitle;												// The visa title for the about window.
		/// <summary>
		/// One bar per visa level, indexed 0 to 2 like the VisaLevel comparisons in
		/// PopulateAboutInfo.
		/// </summary>
		private FillBarController[]					mFillBars=new FillBarController[3];								// The fill bars for the visa.
		private Window								mVisaTipWindow;													// The window to add tool tips for the fill bars onto.
		private Text								mAboutVisaLevelTitle;											// The visa level title for the about window.
		private TextEdit							mAboutVisaText;													// The visa text for the about window.
		private ItemGrid							mAboutStats;													// The itemgrid for stats about the about window.

		//-----------------------------------------------------------------------------------------
		//	Static public functions
		//-----------------------------------------------------------------------------------------
		public static void Show()
		{
			// Guards against opening a second journal while one is already showing.
			if(sDialog == null)
			{
				SimInfo info = Responder.Instance.HudModel.GetCurrentSimInfo();

				// Pets never get a journal; the dialog opens only when a current sim exists and is
				// not a pet.
				if(info != null && info.mIsPet == false)
				{
					// The using block disposes the dialog once StartModal returns, and clearing
					// sDialog afterwards lets the journal be opened again.
					using(sDialog = new AdventureJournalDialog())
					{
						sDialog.StartModal();
					}
					sDialog = null;
				}
			}
		}

		public AdventureJournalDialog() : base(kLayoutName, kWinExportID, true, ModalDialog.PauseMode.PauseSimulator, "AdventureJournalModalDialog", "ui_book_open", "ui_book_close")
		{
			if(mModalDialogWindow != null)
			{
				// Every setup step is inside these null checks, so with no dialog window or no HUD
				// model the dialog stays empty and is not made visible.
				mHudModel = HudController.Instance.Model;

				if(mHudModel != null)
				{
					SimInfo info = mHudModel.GetCurrentSimInfo();

					Text nameLabel = mModalDialogWindow.GetChildByID((uint)ControlIDs.SimName, true) as Text;
					nameLabel.Caption = info.mName;

					// Grab the okay button and setup events, etc
					Button button = mModalDialogWindow.GetChildByID((uint)ControlIDs.OkayButton, true) as Button;
					button.Click += OnOkayButtonClick;
					OkayID = (uint)button.ID;
					SelectedID = button.ID;

					// All five panel fields must be assigned before any click handler is called
					// below, because every handler sets the visibility of all five panels.
					mAdventureWindow		= mModalDialogWindow.GetChildByID((uint)ControlIDs.AdventuresPanel, true);
					mRelicsWindow			= mModalDialogWindow.GetChildByID((uint)ControlIDs.RelicsPanel, true);
					mRelicCollectionsWindow	= mModalDialogWindow.GetChildByID((uint)ControlIDs.RelicCollectionsPanel, true);
					mAboutWindow			= mModalDialogWindow.GetChildByID((uint)ControlIDs.AboutPanel, true);
					mTombStatsWindow		= mModalDialogWindow.GetChildByID((uint)ControlIDs.TombStatsPanel, true);

					button = mModalDialogWindow.GetChildByID((uint)ControlIDs.AdventuresButton, true) as Button;
					// Restores the page used last time: the matching button is marked selected and
					// its handler is called directly, because setting Selected does not by itself
					// run the Click handler wired after it.
					if(button.ID == sLastControlSelected)
					{
						button.Selected = true;
						OnAdventuresClick(button, new UIButtonClickEventArgs());
					}
					button.Click += OnAdventuresClick;

					mAdventureScrollWindow		= mModalDialogWindow.GetChildByID((uint)ControlIDs.AdventureScrollWindow,	true) as ScrollWindow;
					mAdventureScrollingWindow	= mModalDialogWindow.GetChildByID((uint)ControlIDs.AdventureScrollingWindow,true) as Window;
					mScrollingAdventureLayouts  = new List<Layout>();

					button = mModalDialogWindow.GetChildByID((uint)ControlIDs.RelicsButton, true) as Button;
					if(button.ID == sLastControlSelected)
					{
						button.Selected = true;
						OnRelicsClick(button, new UIButtonClickEventArgs());
					}
					button.Click += OnRelicsClick;

					button = mModalDialogWindow.GetChildByID((uint)ControlIDs.RelicCollectionsButton, true) as Button;
					if(button.ID == sLastControlSelected)
					{
						button.Selected = true;
						OnRelicCollectionsClick(button, new UIButtonClickEventArgs());
					}
					button.Click += OnRelicCollectionsClick;

					mAboutTitle			= mModalDialogWindow.GetChildByID((uint)ControlIDs.AboutPanelTitle, true) as Text;
					mAboutDescription	= mModalDialogWindow.GetChildByID((uint)ControlIDs.AboutPanelDescription, true) as TextEdit;

					nameLabel = mModalDialogWindow.GetChildByID((uint)ControlIDs.AboutPanelCoinCount, true) as Text;
					nameLabel.Caption = EAText.GetNumberString(mHudModel.CurrentAncientCoins);

					nameLabel = mModalDialogWindow.GetChildByID((uint)ControlIDs.AboutPanelCoinTitle, true) as Text;
					nameLabel.AutoSize(false);

					mAboutVisaTitle = mModalDialogWindow.GetChildByID((uint)ControlIDs.AboutPanelVisaTitle, true) as Text;

					UInt32 i;
					// Binds the three visa bars to consecutive control IDs and fixes their range
					// to 0 to 100, matching the percentage in VisaProgress.
					for(i=0; i<3; i++)
					{
						mFillBars[i] = mModalDialogWindow.GetChildByID((uint)ControlIDs.AboutPanelVisaBarStart+i, true) as FillBarController;
						mFillBars[i].MaxValue = 100.0f;
						mFillBars[i].MinValue = 0.0f;
					}
					mVisaTipWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.AboutPanelVisaBarToolTipper, true) as Window;

					mAboutVisaLevelTitle	= mModalDialogWindow.GetChildByID((uint)ControlIDs.AboutPanelVisaLevelTitle, true) as Text;
					mAboutVisaText			= mModalDialogWindow.GetChildByID((uint)ControlIDs.AboutPanelVisaText, true) as TextEdit;
					mAboutStats				= mModalDialogWindow.GetChildByID((uint)ControlIDs.AboutPanelStatsItemGrid, true) as ItemGrid;

					// The loop counter is reused as the offset of the next free location button
					// ID; after the loop it points to the button the tomb stats page takes.
					i=0;

					TabContainer tabContainer = mModalDialogWindow.GetChildByID((uint)ControlIDs.AdventuresTabContainer, true) as TabContainer;
					// OnTabSelect is the only code in this class that builds the adventure list,
					// so the adventures page fills when a tab selection is raised.
					tabContainer.TabSelect += OnTabSelect;

					TabControl tabControlToSelect = null;

					WorldName worldName = GameUtils.GetCurrentWorld();

					foreach(IAdventureJournalAboutPageInfo aboutInfo in mHudModel.AdventureJournalAboutPages)
					{
						// Location buttons use consecutive IDs starting at LocationButtonStart.
						// The loop stops at the first ID with no matching control, so any about
						// pages beyond the available buttons get neither a button nor a tab.
						button = mModalDialogWindow.GetChildByID((uint)ControlIDs.LocationButtonStart+i, true) as Button;
						if(button == null)
						{
							break;
						}
						button.Click		+= OnLocationClick;
						button.Caption		= aboutInfo.ButtonText;
						button.Tag			= aboutInfo;
						button.Visible		= true;

						i++;
						ResourceKey tabContainerLayoutKey	= ResourceKey.CreateUILayoutKey("BrownFilterTabControlInstance", 0);
						TabControl tabControl				= UIManager.LoadLayout(tabContainerLayoutKey).GetWindowByExportID(kWinExportID) as TabControl;
						tabContainer.AddTab(tabControl);
						tabControl.Padding					= new Vector2(10.0f, 0.0f);
						tabControl.TooltipText				= mHudModel.LocationName(aboutInfo.WorldName);
						string					iconName	= mHudModel.SmallLocationIconName(aboutInfo.WorldName);
						// A location with no small icon name gets an all-zero resource key instead
						// of a PNG key.
						ResourceKey				resourceKey = !string.IsNullOrEmpty(iconName) ? ResourceKey.CreatePNGKey(iconName, 0) : new ResourceKey(0ul, 0u, 0u);
						tabControl.Icon						= UIManager.LoadUIImage(resourceKey);
						tabControl.Tag						= aboutInfo.OpportunityIndex;

						// The tab for the world the game is currently in takes priority: it
						// overwrites the remembered tab index before the comparison below, so the
						// current world's tab is selected on opening.
						if(worldName == aboutInfo.WorldName)
						{
							sLastTabSelected = aboutInfo.OpportunityIndex;
						}
						if(sLastTabSelected == aboutInfo.OpportunityIndex)
						{
							tabControlToSelect = tabControl;
						}

						// If the remembered page is this location, its about panel is filled and
						// shown right away.
						if(button.ID == sLastControlSelected)
						{
							button.Selected = true;
							PopulateAboutInfo(button.Tag);
						}
					}

					IAdventureJournalTombStatsPageInfo tombStatsPageInfo = mHudModel.AdventureJournalTombStatsPageInfo;
					mScrollingTombStatsLayouts  = new List<Layout>();
					if(tombStatsPageInfo != null)
					{
						// Takes the first location button ID the about pages left unused, so the
						// tomb stats button always sits right after the last location button.
						button = mModalDialogWindow.GetChildByID((uint)ControlIDs.LocationButtonStart+i, true) as Button;
						if(button != null)
						{
							button.Click		+= OnTombStatsClick;
							button.Caption		= Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/EP01/AdventureJournal:TombStats");
							button.Visible		= true;

							if(button.ID == sLastControlSelected)
							{
								button.Selected = true;
								OnTombStatsClick(button, new UIButtonClickEventArgs());
							}
						}
						// The tomb stats content is filled even when no button was free for it, so
						// the page is ready whenever it is shown.
						PopulateTombStatsPage(tombStatsPageInfo);
					}

					// Flush is called after all tabs are added and before SelectTab, so the
					// remembered tab is selected only once the container holds every tab.
					tabContainer.Flush();

					if(tabControlToSelect != null)
					{
						tabContainer.SelectTab(tabControlToSelect);
					}

					mScrollingRelicLayouts	  = new List<Layout>();
					IAdventureJournalRelicPageInfo relicPageInfo = mHudModel.AdventureJournalRelicPageInfo;
					// Relics and relic collections both read the same relic page info: the relics
					// page lists its challenges, and the collections page takes the one at index
					// 1.
					PopulateRelicsPage(relicPageInfo);

					mRelicCollectionLayouts			= new List<Layout>();
					mRelicCollectionWindows			= new List<WindowBase>();
					mScrollingRelicCollectionLayouts= new List<Layout>();
					PopulateRelicCollectionsPage(relicPageInfo);

					mModalDialogWindow.CenterInParent();
					mModalDialogWindow.Visible = true;
				}
			}
		}

		private void PopulateStatsGrid(ItemGrid grid, List<IAdventureTrackedStat> stats)
		{
			// Clears the grid first, so calling this again replaces the rows instead of appending
			// to them. Rows are created one per stat in list order.
			grid.Clear();
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("HUDAdventureJournalStatEntry", 0);
			foreach(IAdventureTrackedStat info in stats)
			{
				WindowBase statWindow= UIManager.LoadLayout(layoutKey).GetWindowByExportID(kWinExportID);
				grid.AddItem(new ItemGridCellItem(statWindow, null));
				Text statText = statWindow.GetChildByID((uint)ControlIDs.StatEntryTitle, true) as Text;
				statText.Caption	= info.Description;
				statText.AutoSize(false);

				statText = statWindow.GetChildByID((uint)ControlIDs.StatEntryQuantity, true) as Text;
				statText.Caption	= info.Value;
			}
		}

		/// <summary>
		/// Takes an object because it receives a button's Tag; anything that is not an about-page
		/// info is ignored and the about panel stays hidden.
		/// </summary>
		private void PopulateAboutInfo(object inObj)
		{
			IAdventureJournalAboutPageInfo info = inObj as IAdventureJournalAboutPageInfo;
			if(info != null)
			{
				mAboutTitle.Caption			= info.ButtonText;
				mAboutDescription.Caption	= info.Description;
				// Moves the cursor to index 0 after each caption change, so long text is shown
				// from its start.
				mAboutDescription.CursorIndex= 0;

				mAboutVisaTitle.Caption			=  info.VisaTitle;
				int i=0;
				// Example: with VisaLevel 1 and VisaProgress 40, bar 0 is 100, bar 1 is 40 and bar
				// 2 is 0; with VisaLevel 3 all three bars are full and the else-if branch never
				// matches.
				for(; i<3; i++)
				{
					if(i < info.VisaLevel)
					{
						mFillBars[i].Value = 100.0f;
					}
					else if(i == info.VisaLevel)
					{
						mFillBars[i].Value = info.VisaProgress;
					}
					else
					{
						mFillBars[i].Value = 0.0f;
					}
				}

				// Below maximum, the tooltip gets the progress and the next level, which is
				// VisaLevel+1, so level 0 reports progress toward level 1; at level 3 or above it
				// shows the maximum-visa text.
				if(info.VisaLevel < 3)
				{
					mVisaTipWindow.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/EP01/AdventureJournal:VisaProgress", info.VisaProgress, info.VisaLevel+1);
				}
				else
				{
					mVisaTipWindow.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/EP01/AdventureJournal:MaxVisa");
				}

				mAboutVisaLevelTitle.Caption	= info.VisaLevelText;
				mAboutVisaText.Caption			= info.VisaText;
				mAboutVisaText.CursorIndex		= 0;

				PopulateStatsGrid(mAboutStats, info.Stats);

				mAboutWindow.Visible			= true;
			}
		}

		/// <summary>
		/// Each of these Clear methods shuts down and disposes every layout it loaded into its
		/// scrolling window, then empties the list so a later refill starts from nothing.
		/// </summary>
		private void ClearAdventureLayouts()
		{
			foreach(Layout adventureLayout in mScrollingAdventureLayouts)
			{
				adventureLayout.Shutdown();
				adventureLayout.Dispose();
			}

			mScrollingAdventureLayouts.Clear();
		}

		private void ClearRelicsLayouts()
		{
			foreach(Layout relicLayout in mScrollingRelicLayouts)
			{
				relicLayout.Shutdown();
				relicLayout.Dispose();
			}

			mScrollingRelicLayouts.Clear();
		}

		private void ClearTombStatsLayouts()
		{
			foreach(Layout tombStatsLayout in mScrollingTombStatsLayouts)
			{
				tombStatsLayout.Shutdown();
				tombStatsLayout.Dispose();
			}

			mScrollingTombStatsLayouts.Clear();
		}

		private void ClearRelicColectionLayouts()
		{
			// The window list only holds windows that come from the layouts disposed just after,
			// so it is emptied first; ShowCollection then no longer reaches windows of disposed
			// layouts.
			mRelicCollectionWindows.Clear();
			foreach(Layout layout in mRelicCollectionLayouts)
			{
				layout.Shutdown();
				layout.Dispose();
			}

			mRelicCollectionLayouts.Clear();

			foreach(Layout layout in mScrollingRelicCollectionLayouts)
			{
				layout.Shutdown();
				layout.Dispose();
			}

			mScrollingRelicCollectionLayouts.Clear();
		}

		/// <summary>
		/// Adds one sim's entry to the adventure list at the running height, then advances the
		/// height by the entry's height. The layout is kept in mScrollingAdventureLayouts for later
		/// disposal.
		/// </summary>
		private void AddOpportunity(SimInfo info, int index, ref float height)
		{
			IOpportunityTrackerModel oppModel = Responder.Instance.OpportunityTrackerModel;
			OpportunityData opp = new OpportunityData();

			ResourceKey entryLayoutKey	= ResourceKey.CreateUILayoutKey("HUDAdventureJournalAdventureEntry", 0);
			Layout entryLayout			= UIManager.LoadLayoutAndAddToWindow(entryLayoutKey, mAdventureScrollingWindow);
			if(entryLayout != null)
			{
				mScrollingAdventureLayouts.Add(entryLayout);

				float maximumHeight;

				Text textToUse	= entryLayout.GetWindowByExportID(kWinExportID) as Text;
				textToUse.Position= new Vector2(textToUse.Position.x, height);

				Text descText				= textToUse.GetChildByID((uint)ControlIDs.AdventureEntryDesc, true) as Text;
				// The description's height as laid out in the entry layout is the minimum height
				// of every entry, whatever text it ends up with.
				float minimumHeight			= descText.Area.Height;
				maximumHeight				= minimumHeight;

				Window image				= textToUse.GetChildByID((uint)ControlIDs.AdventureEntryThumb, true) as Window;
				ImageDrawable drawable		= image.Drawable as ImageDrawable;
				// The sim's thumbnail is set only when the image has an image drawable and the sim
				// has a valid object GUID; the tooltip name below is set in every case.
				if(drawable != null && info.mGuid != ObjectGuid.InvalidObjectGuid)
				{
					ThumbnailKey thumbKey	= mHudModel.GetThumbnailForGameObject(info.mGuid, ThumbnailSize.Large, 0);
					drawable.Image			= UIManager.GetThumbnailImage(thumbKey);
					image.Invalidate();
				}

				image.TooltipText = info.mName;

				// GetOpportunity fills opp by ref and returns whether the sim has an opportunity
				// at this index.
				if(oppModel.GetOpportunity(info, index, ref opp))
				{
					// The description is followed by a blank line, then one line per progress
					// text, then the deadline only when one is set.
					string descripString	= opp.mDescription + "\n";
					foreach(string status in opp.mProgressText)
					{
						descripString		+= "\n";
						descripString		+= status;
					}
					if(!string.IsNullOrEmpty(opp.mDeadline))
					{
						descripString		+= "\n";
						descripString		+= opp.mDeadline;
					}
					descText.Caption		= descripString;
					descText.AutoSize(true);
					// An entry with an opportunity is as tall as its auto-sized description plus
					// its auto-sized title.
					maximumHeight			= descText.Area.Height;

					textToUse.Caption		= opp.mName;
					textToUse.AutoSize(true);
					maximumHeight			+= textToUse.Area.Height;
				}
				else
				{
					// Without an opportunity, only the title shows the no-adventure text, and the
					// entry height is the title height alone.
					textToUse.Caption		= Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/EP01/AdventureJournal:NoAdventure");
					textToUse.AutoSize(true);
					maximumHeight			= textToUse.Area.Height;
				}

				// Example: a layout description height of 40 and a no-adventure title of 20 gives
				// 20, which is raised to 40, so every entry is at least as tall as the layout's
				// description area.
				if(maximumHeight < minimumHeight)
				{
					maximumHeight = minimumHeight;
				}

				height += maximumHeight;
			}
		}

		/// <summary>
		/// Adds one challenge entry to the given scrolling window at the running height and records
		/// its layout in the caller's list, so the caller's Clear method disposes it. The height
		/// grows by the title height plus the auto-sized reward description height.
		/// </summary>
		private void AddChallenge(ILifetimeOpportunity opp, WindowBase scrollingWindow, ref float height, List<Layout> layoutList)
		{
			ResourceKey entryLayoutKey	= ResourceKey.CreateUILayoutKey("HUDAdventureJournalOppEntry", 0);
			Layout entryLayout			= UIManager.LoadLayoutAndAddToWindow(entryLayoutKey, scrollingWindow);
			if(entryLayout != null)
			{
				layoutList.Add(entryLayout);

				Window challengeWindow		= entryLayout.GetWindowByExportID(kWinExportID) as Window;
				challengeWindow.Position	= new Vector2(challengeWindow.Position.x, height);

				Window icon					= challengeWindow.GetChildByID((uint)ControlIDs.ChallengeEntryIcon, true) as Window;
				ImageDrawable drawable		= icon.Drawable as ImageDrawable;

				// A completed challenge gets the star icon. The new indicator shows only for
				// completed ones, and IsNew is reset on the opportunity itself so the indicator
				// shows once.
				if(drawable != null && opp.Completed == true)
				{
					ResourceKey resourceKey = ResourceKey.CreatePNGKey("skill_journal_full_star_r2", 0);
					drawable.Image			= UIManager.LoadUIImage(resourceKey);
					icon.Invalidate();

					if(opp.IsNew == true)
					{
						challengeWindow.GetChildByID((uint)ControlIDs.ChallengeEntryNewIndicator, true).Visible = true;
						opp.IsNew = false;
					}
				}

				Text titleText				= challengeWindow.GetChildByID((uint)ControlIDs.ChallengeEntryTitle, true) as Text;

				if(opp.Completed == true)
				{
					titleText.TextColor = new Color(kCompletedOppColor);
				}

				titleText.Caption			= opp.Title;
				// The title is not auto-sized, so it adds its layout height whatever its text
				// length.
				height						+= titleText.Area.Height;

				Text descriptionTitle		= challengeWindow.GetChildByID((uint)ControlIDs.ChallengeEntryDescription, true) as Text;

				if(opp.Completed == true)
				{
					descriptionTitle.TextColor = new Color(kCompletedOppColor);
				}

				descriptionTitle.Caption	= opp.RewardDescription;
				descriptionTitle.AutoSize(true);
				height						+= descriptionTitle.Area.Height;
			}

		}

		/// <summary>
		/// Fills the relics page stats and challenge list; old challenge layouts are disposed
		/// before new ones are added.
		/// </summary>
		private void PopulateRelicsPage(IAdventureJournalRelicPageInfo relicPageInfo)
		{
			ItemGrid grid					= mModalDialogWindow.GetChildByID((uint)ControlIDs.RelicsPanelStatsItemGrid, true) as ItemGrid;
			PopulateStatsGrid(grid, relicPageInfo.Stats);

			ClearRelicsLayouts();

			float height = 0;

			WindowBase scrollingWindow		= mModalDialogWindow.GetChildByID((uint)ControlIDs.RelicsPanelChallengesScrollingWindow, true);

			// A negative y means the content was scrolled; it is moved back to the top so new
			// entries start at height 0 in view.
			if(scrollingWindow.Position.y < 0)
			{
				scrollingWindow.Position	= new Vector2(scrollingWindow.Position.x, 0);
			}

			int i = 0;

			foreach(ILifetimeOpportunity opp in relicPageInfo.LifetimeOpportunities)
			{
				// The challenge at index 1 is left off this page because the relic collections
				// page shows it instead.
				if(i!=1)
				{
					AddChallenge(opp, scrollingWindow, ref height, mScrollingRelicLayouts);
				}
				++i;
			}

			// The scrolling window is sized to the summed entry height so the scroll window's
			// range fits the content, then the scroll bar goes back to the top.
			Rect area = scrollingWindow.Area;
			area.Height = height;
			scrollingWindow.Area = area;

			ScrollWindow challengeScrollWindow	= mModalDialogWindow.GetChildByID((uint)ControlIDs.RelicsPanelChallengesScrollWindow, true) as ScrollWindow;
			challengeScrollWindow.VerticalScrollBar.Value = 0;
			challengeScrollWindow.Update();
		}

		/// <summary>
		/// Same process as the relics page but lists every lifetime opportunity, with layouts
		/// tracked in mScrollingTombStatsLayouts.
		/// </summary>
		private void PopulateTombStatsPage(IAdventureJournalTombStatsPageInfo pageInfo)
		{
			ItemGrid grid					= mModalDialogWindow.GetChildByID((uint)ControlIDs.TombStatsGrid, true) as ItemGrid;
			PopulateStatsGrid(grid, pageInfo.Stats);

			ClearTombStatsLayouts();

			float height = 0;

			WindowBase scrollingWindow		= mModalDialogWindow.GetChildByID((uint)ControlIDs.TombStatsChallengesScrollingWindow, true);

			if(scrollingWindow.Position.y < 0)
			{
				scrollingWindow.Position	= new Vector2(scrollingWindow.Position.x, 0);
			}

			foreach(ILifetimeOpportunity opp in pageInfo.LifetimeOpportunities)
			{
				AddChallenge(opp, scrollingWindow, ref height, mScrollingTombStatsLayouts);
			}

			Rect area = scrollingWindow.Area;
			area.Height = height;
			scrollingWindow.Area = area;

			ScrollWindow challengeScrollWindow	= mModalDialogWindow.GetChildByID((uint)ControlIDs.TombStatsChallengesScrollWindow, true) as ScrollWindow;
			challengeScrollWindow.VerticalScrollBar.Value = 0;
			challengeScrollWindow.Update();
		}

		/// <summary>
		/// Makes the collection window at this index the only one visible. With save false this is
		/// a hover preview; only with save true are the shown name and mLastSelectedCollection
		/// updated.
		/// </summary>
		private void ShowCollection(int index, bool save)
		{
			int i = 0;
			foreach(WindowBase window in mRelicCollectionWindows)
			{
				// An index outside the list hides every collection window.
				if(i++ == index)
				{
					window.Visible = true;
					if(save)
					{
						mRelicCollectionName.Caption	= window.Tag as string;
						mLastSelectedCollection			= index;
					}
				}
				else
				{
					window.Visible = false;
				}
			}
		}

		/// <summary>
		/// Adds one cell to the grid. A null relic still adds a cell from the layout but sets no
		/// tooltip, thumbnail or quantity, leaving an empty slot.
		/// </summary>
		private void AddRelic(ItemGrid grid, IAdventureJournalRelicInfo relic)
		{
			ResourceKey relicLayoutKey	= ResourceKey.CreateUILayoutKey("HUDAdventureJournalRelicEntry", 0);
			WindowBase relicWindow		= UIManager.LoadLayout(relicLayoutKey).GetWindowByExportID(kWinExportID);
			if(relicWindow != null)
			{
				grid.AddItem(new ItemGridCellItem(relicWindow, null));
				if(relic != null)
				{
					relicWindow.TooltipText				= relic.Name + '\n' + relic.Age + '\n' + relic.LocationFound + '\n' + relic.Price;

					Window thumbWindow					= relicWindow.GetChildByID((uint)ControlIDs.RelicEntryThumb, true) as Window;
					ImageDrawable drawable				= thumbWindow.Drawable as ImageDrawable;
					if(drawable != null)
					{
						drawable.Image					= UIManager.GetThumbnailImage(relic.Thumb);
						thumbWindow.Invalidate();
					}

					Text quantityText					= relicWindow.GetChildByID((uint)ControlIDs.RelicEntryQuantity, true) as Text;
					// A count of one or less is hidden, so the number only appears on stacked
					// relics.
					if(relic.QuantityFound > 1)
					{
						quantityText.Caption			= relic.QuantityFound.ToString();
						quantityText.Visible			= true;
					}
					else
					{
						quantityText.Visible			= false;
					}
				}
			}
		}

		/// <summary>
		/// Creates the name button for this collection in the name grid, with its index as the cell
		/// tag, and the collection's own window of relic cells inside the holder. The index in the
		/// tag is what the hover and click handlers pass to ShowCollection.
		/// </summary>
		private void AddCollection(IAdventureJournalRelicCollection collection, ItemGrid nameGrid, WindowBase collectionHolder, int index)
		{
			ResourceKey collectionNameLayout = ResourceKey.CreateUILayoutKey("HUDAdventureJournalCollectionNameEntry", 0);
			Button collectionNameButton = UIManager.LoadLayout(collectionNameLayout).GetWindowByExportID(kWinExportID) as Button;
			collectionNameButton.Caption = collection.Name;
			nameGrid.AddItem(new ItemGridCellItem(collectionNameButton, index));
			// The first collection starts out selected, to match ShowCollection(0, true) in
			// PopulateRelicCollectionsPage.
			if(index == 0)
			{
				collectionNameButton.Selected = true;
				mLastSelectedCollectionNameButton = collectionNameButton;
			}


			ResourceKey collectionLayoutKey	= ResourceKey.CreateUILayoutKey("HUDAdventureJournalCollectionEntry", 0);
			Layout collectionLayout			= UIManager.LoadLayoutAndAddToWindow(collectionLayoutKey, collectionHolder);
			if(collectionLayout != null)
			{
				mRelicCollectionLayouts.Add(collectionLayout);

				WindowBase collectionWindow		= collectionLayout.GetWindowByExportID(kWinExportID);
				mRelicCollectionWindows.Add(collectionWindow);

				// ShowCollection reads this Tag back to set the shown collection name.
				collectionWindow.Tag			= collection.Name;

				ItemGrid grid					= collectionWindow.GetChildByID((uint)ControlIDs.CollectionGrid, true) as ItemGrid;
				grid.ForceCellTooltips			= true;
				grid.Clear();

				int i = 0;

				// Example: a TotalRelicCount of 6 with 4 relics found gives 4 filled cells and 2
				// empty ones; relics beyond TotalRelicCount are not drawn.
				for(; i<(int)collection.TotalRelicCount; ++i)
				{
					if(i<(int)collection.Relics.Count)
					{
						AddRelic(grid, collection.Relics[i]);
					}
					else
					{
						AddRelic(grid, null);
					}
				}
			}
		}

		/// <summary>
		/// Reads its collections from the HUD model's collection page info, but its challenge entry
		/// comes from the relic page info passed in.
		/// </summary>
		private void PopulateRelicCollectionsPage(IAdventureJournalRelicPageInfo relicPageInfo)
		{
			IAdventureJournalRelicCollectionPageInfo pageInfo	= mHudModel.AdventureJournalRelicCollectionPageInfo;

			ItemGrid pageGrid					= mModalDialogWindow.GetChildByID((uint)ControlIDs.RelicCollectionsStatsItemGrid, true) as ItemGrid;
			pageGrid.Clear();
			PopulateStatsGrid(pageGrid, pageInfo.Stats);

			ClearRelicColectionLayouts();

			// With no collections, the name list, open button and collection handlers are not set
			// up; only the stats and challenge are filled.
			if(pageInfo.Collections.Count > 0)
			{
				// Setup the button.
				mRelicCollectionNameGrid		= mModalDialogWindow.GetChildByID((uint)ControlIDs.RelicCollectionNameGrid, true) as ItemGrid;
				mRelicCollectionNameBackground	= mModalDialogWindow.GetChildByID((uint)ControlIDs.RelicCollectionNameGridBackground, true);
				mRelicCollectionName			= mModalDialogWindow.GetChildByID((uint)ControlIDs.RelicCollectionName, true) as Text;

				// When there are fewer collections than visible rows, the dropdown background's
				// top edge moves down one cell height per missing row. Example: 5 visible rows and
				// 3 collections move it down 2 cell heights, keeping the bottom edge fixed.
				if((uint)pageInfo.Collections.Count < mRelicCollectionNameGrid.VisibleRows)
				{
					uint diff						= mRelicCollectionNameGrid.VisibleRows - (uint)pageInfo.Collections.Count;
					Rect nameArea=mRelicCollectionNameBackground.Area;
					nameArea						= new Rect(new Vector2(nameArea.TopLeft.x, nameArea.TopLeft.y+(diff)*mRelicCollectionNameGrid.CellArea.y), nameArea.BottomRight);
					mRelicCollectionNameBackground.Area = nameArea;
				}

				mRelicCollectionNameGrid.InternalGrid.MouseMove +=OnNameGridMouseMove;
				mRelicCollectionNameBackground.FocusLost		+=OnNameGridFocusLost;
				// Setup the collections

				WindowBase collectionWindow			= mModalDialogWindow.GetChildByID((uint)(ControlIDs.RelicCollectionGridHolder), true);
				int i = 0;
				foreach(IAdventureJournalRelicCollection collection in pageInfo.Collections)
				{
					AddCollection(collection, mRelicCollectionNameGrid, collectionWindow, i);
					++i;
				}

				mRelicCollectionOpenButton		= mModalDialogWindow.GetChildByID((uint)(ControlIDs.RelecCollectionOpenNameButton), true) as Button;
				mRelicCollectionOpenButton.Click+= OnOpenCollectionClick;
				mRelicCollectionOpenButton.MouseDown+=OnOpenMouseDown;
				mRelicCollectionOpenButton.Enabled=true;

				// The selected item, the first button's Selected state and the shown collection
				// all start at index 0 so they agree.
				mRelicCollectionNameGrid.SelectedItem = 0;
				mRelicCollectionNameGrid.ItemClicked += OnCollectionNameClicked;
				ShowCollection(0, true);
			}

			float height;
			height = 0.0f;

			WindowBase challengeScrollingWindow					= mModalDialogWindow.GetChildByID((uint)ControlIDs.RelicCollectionsChallengesScrollingWindow, true);
			if(challengeScrollingWindow.Position.y < 0)
			{
				challengeScrollingWindow.Position				= new Vector2(challengeScrollingWindow.Position.x, 0);
			}

			// The challenge at index 1 of the relic page list, which PopulateRelicsPage skips, is
			// the only challenge this page shows.
			AddChallenge(relicPageInfo.LifetimeOpportunities[1], challengeScrollingWindow, ref height, mScrollingRelicCollectionLayouts);

			Rect area = challengeScrollingWindow.Area;
			area.Height = height;
			challengeScrollingWindow.Area = area;

			ScrollWindow challengeScrollWindow	= mModalDialogWindow.GetChildByID((uint)ControlIDs.RelicCollectionsChallengesScrollWindow, true) as ScrollWindow;
			challengeScrollWindow.VerticalScrollBar.Value = 0;
			challengeScrollWindow.Update();
		}

		//-----------------------------------------------------------------------------------------
		//	Protected/Private functions
		//-----------------------------------------------------------------------------------------
		private void OnOkayButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			EndDialog(sender.ID);
		}

		/// <summary>
		/// Disposes every run-time layout these lists track when the dialog ends; returning true
		/// lets the dialog close.
		/// </summary>
		protected override bool OnEnd(uint endID)
		{
			ClearAdventureLayouts();
			ClearRelicsLayouts();
			ClearRelicColectionLayouts();
			ClearTombStatsLayouts();
			return true;
		}

		//-----------------------------------------------------------------------------------------
		//	Event handling functions
		//-----------------------------------------------------------------------------------------
		private void OnAdventuresClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Each page handler records its button as the page to reopen, then shows its own panel
			// and hides the other four.
			sLastControlSelected						= sender.ID;
			mAboutWindow.Visible						= false;
			mAdventureWindow.Visible					= true;
			mRelicCollectionsWindow.Visible				= false;
			mRelicsWindow.Visible						= false;
			mTombStatsWindow.Visible					= false;
			eventArgs.Handled							= true;
		}

		private void OnRelicsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			sLastControlSelected						= sender.ID;
			mAboutWindow.Visible						= false;
			mAdventureWindow.Visible					= false;
			mRelicCollectionsWindow.Visible				= false;
			mRelicsWindow.Visible						= true;
			mTombStatsWindow.Visible					= false;
			eventArgs.Handled							= true;
		}

		private void OnRelicCollectionsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			sLastControlSelected						= sender.ID;
			mAboutWindow.Visible						= false;
			mAdventureWindow.Visible					= false;
			mRelicCollectionsWindow.Visible				= true;
			mRelicsWindow.Visible						= false;
			mTombStatsWindow.Visible					= false;
			eventArgs.Handled							= true;
		}

		/// <summary>
		/// Hides every panel, and PopulateAboutInfo shows the about panel only if the button's Tag
		/// holds about-page info.
		/// </summary>
		private void OnLocationClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			sLastControlSelected = sender.ID;
			mAboutWindow.Visible						= false;
			mAdventureWindow.Visible					= false;
			mRelicCollectionsWindow.Visible				= false;
			mRelicsWindow.Visible						= false;
			mTombStatsWindow.Visible					= false;

			PopulateAboutInfo(sender.Tag);
			eventArgs.Handled							= true;
		}

		private void OnTombStatsClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			sLastControlSelected						= sender.ID;
			mAboutWindow.Visible						= false;
			mAdventureWindow.Visible					= false;
			mRelicCollectionsWindow.Visible				= false;
			mRelicsWindow.Visible						= false;
			mTombStatsWindow.Visible					= true;
			eventArgs.Handled							= true;
		}

		private void OnOpenCollectionClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// The open button acts as a toggle: the name list is shown while it is selected. The
			// saved collection is shown again in case a hover preview is still showing.
			mRelicCollectionNameBackground.Visible = (sender as Button).Selected;
			ShowCollection(mLastSelectedCollection, false);
			// Keyboard focus goes to the name grid. OnNameGridFocusLost, hooked on the background,
			// closes the list when keyboard focus leaves.
			UIManager.SetFocus(InputContext.kICKeyboard, mRelicCollectionNameGrid.InternalGrid);
			eventArgs.Handled							= true;
		}

		private void OnOpenMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			// While the list is open, a mouse down on the open button puts keyboard focus back on
			// the name grid.
			if(mRelicCollectionNameBackground.Visible == true)
			{
				UIManager.SetFocus(InputContext.kICKeyboard, mRelicCollectionNameGrid.InternalGrid);
			}
		}

		private void OnNameGridMouseMove(WindowBase sender, UIMouseEventArgs args)
		{
			// The event comes from the item grid's internal grid, so the ItemGrid is found two
			// parents up.
			ItemGrid grid = ((sender.Parent.Parent) as ItemGrid);
			if(grid != null)
			{
				ItemGridCellItem cellItem = new ItemGridCellItem();
                if(grid.GetItemAtPosition(args.MousePosition, ref cellItem))
                {
                	// Hovering a name previews that collection without saving it and moves the
                	// highlight to its button.
                	if(cellItem.mTag is int)
                	{
	                	ShowCollection((int)cellItem.mTag, false);
	                	if(mLastHighlightedCollectionNameButton != null)
	                	{
	                		mLastHighlightedCollectionNameButton.Highlighted = false;
	                	}

	                	mLastHighlightedCollectionNameButton = cellItem.mWin as Button;
	                	if(mLastHighlightedCollectionNameButton != null)
	                	{
	                		mLastHighlightedCollectionNameButton.Highlighted = true;
	                	}
                	}
                }
                else
                {
                	// When the pointer is over no item, the saved collection is shown again and
                	// the highlight is cleared.
                	ShowCollection(mLastSelectedCollection, false);
                	if(mLastHighlightedCollectionNameButton != null)
                	{
                		mLastHighlightedCollectionNameButton.Highlighted = false;
                		mLastHighlightedCollectionNameButton = null;
                	}
                }
			}
		}

		private void OnNameGridFocusLost(WindowBase sender, UIFocusChangeEventArgs args)
		{
			if(args.InputContext == InputContext.kICKeyboard)
			{
				// When keyboard focus leaves, the list stays open if the window under mouse focus
				// is the background or inside it, found by walking up its parents.
				WindowBase focusedWindow;
				focusedWindow = UIManager.GetFocus(InputContext.kICMouse);
				while(focusedWindow != null)
				{
					if(focusedWindow == mRelicCollectionNameBackground)
					{
						return;
					}
					focusedWindow = focusedWindow.Parent;
				}
				// The list is also left open while the open button is highlighted, leaving that
				// button's own click to toggle it.
				if(mRelicCollectionOpenButton.Highlighted == false)
				{
					mRelicCollectionNameBackground.Visible = false;
					mRelicCollectionOpenButton.Selected = false;
				}
			}
			// Losing mouse focus ends any hover preview and goes back to the saved collection.
			if(args.InputContext == InputContext.kICMouse)
			{
            	ShowCollection(mLastSelectedCollection, false);
            	if(mLastHighlightedCollectionNameButton != null)
            	{
            		mLastHighlightedCollectionNameButton.Highlighted = false;
            		mLastHighlightedCollectionNameButton = null;
            	}
			}
		}

		/// <summary>
		/// A click saves the clicked collection, moves the Selected state from the previous name
		/// button to this one, then closes the list and resets the open toggle.
		/// </summary>
		private void OnCollectionNameClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
		{
			if(itemClicked.mTag is int)
			{
				ShowCollection((int)itemClicked.mTag, true);
			}

			if(mLastSelectedCollectionNameButton != null)
			{
				mLastSelectedCollectionNameButton.Selected = false;
			}

			mLastSelectedCollectionNameButton = itemClicked.mWin as Button;
			if(mLastSelectedCollectionNameButton != null)
			{
				mLastSelectedCollectionNameButton.Selected = true;
			}

			mRelicCollectionNameBackground.Visible = false;
			mRelicCollectionOpenButton.Selected = false;
		}

		private void OnTabSelect(TabControl oldTab, TabControl newTab)
		{
			// The tab's Tag holds the location's OpportunityIndex set in the constructor; it is
			// remembered statically for the next opening.
			int oppIndex								= (int)newTab.Tag;
			sLastTabSelected							= oppIndex;

			ClearAdventureLayouts();

			SimInfo info								= mHudModel.GetCurrentSimInfo();

			float height								= 0;

			if(mAdventureScrollingWindow.Position.y < 0)
			{
				mAdventureScrollingWindow.Position		= new Vector2(mAdventureScrollingWindow.Position.x, 0);
			}
			// Add this sim's opportunities
			AddOpportunity(info, oppIndex, ref height);

			// Add other sims' opportunities
			foreach (SimInfo simInfo in mHudModel.GetHouseholdSims())
			{
				if ((simInfo != info) && (simInfo.mIsPet == false))
				{
					AddOpportunity(simInfo, oppIndex, ref height);
				}
			}

			// The scrolling window's height becomes the summed entry heights, and the scroll bar
			// is reset to the top so the new list shows from its first entry.
			Rect area	= mAdventureScrollingWindow.Area;

			area.Height	= height;
			mAdventureScrollingWindow.Area = area;

			mAdventureScrollWindow.VerticalScrollBar.Value = 0;
			mAdventureScrollWindow.Update();
		}
	}
}
