/*
 * Runs a modal almanac dialog with three tabs: world states and their trigger buttons, descendant
 * households with their members, and time statues. The constructor first stores the caller's data.
 * It then finds each child control by id and hooks its handlers, and fills each tab straight after
 * that tab's controls are found, because the fill methods read those fields. Nested row
 * controllers turn one data object into the cells of one table row, and the selection handlers
 * read that object back from row.RowController. Opening pauses the HUD music and starts the
 * dialog's own sound, which OnEnd stops. Result stays DoNothing unless a trigger button sets it
 * before the dialog ends.
 */
using System.Collections.Generic;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.UI.CAS;
using Sims3.UI.Dialogs;
using Sims3.UI.Hud;

namespace Sims3.UI.Dialogs
{
	public class TimeAlmanacDialog : ModalDialog
	{
		/// <summary>
		/// PNG resource name for the dystopia panel image; PopulateCauseEffectWindow builds a PNG
		/// key from it in the base game's resource group, so a tuned name is looked up in that
		/// group.
		/// </summary>
		[Tunable, TunableComment("Setup in TuningMode as follows --> { Image PNG file name (oppWorldState = trash convo dialog.. Default file name -> Time_Almanac_Event_Large01) } Example Dystopian World: Time_Almanac_Event_Large01")]
		public static string kDystopiaImagePngName = "Time_Almanac_Event_Large01";
		[Tunable, TunableComment("Setup in TuningMode as follows --> { Image PNG file name (oppWorldState = meteor convo dialog.. Default file name -> Time_Almanac_Event_Large02) } Example Normal World: Time_Almanac_Event_Large02")]
		public static string kNormalImagePngName = "Time_Almanac_Event_Large02";
		[Tunable, TunableComment("Setup in TuningMode as follows --> { Image PNG file name (oppWorldState = rainbow convo dialog.. Default file name -> Time_Almanac_Event_Large04) } Example Utopian World: Time_Almanac_Event_Large04")]
		public static string kUtopiaImagePngName = "Time_Almanac_Event_Large04";
		/// <summary>
		/// Sound name passed to Audio.StartSound at the end of the constructor.
		/// </summary>
		[Tunable, TunableComment("Setup in TuningMode as follows --> { The background music file name (default = music_mode_map) }")]
		public static string kBackgroundMusicName = "music_mode_map";
		/// <summary>
		/// Handle returned by Audio.StartSound. It is static, so every new dialog overwrites it,
		/// and OnEnd stops the sound only when the handle is non-zero.
		/// </summary>
		private static uint mBackgroundMusicHandle = 0;


		#region In-Family Tree

		/// <summary>
		/// Builds one household-table row from one IDescendantHouseholdUiData and keeps that object
		/// so selection handlers can get the household back through row.RowController.
		/// </summary>
		public class DescendantHouseholdRowController
		{
			/// <summary>
			/// Enum values index into row.CellWindows; kDescendantHousehold is 0, the table's only
			/// column.
			/// </summary>
			private enum ColumnIds
			{
				kDescendantHousehold
			};

			private IDescendantHouseholdUiData mDescendantHouseholdData;

			public IDescendantHouseholdUiData DescendantHouseholdData
			{
				get
				{
					return this.mDescendantHouseholdData;
				}
			}

			private TableRow mRow;

			private TableContainer mTable;

			public DescendantHouseholdRowController(TableRow row, TableContainer table, IDescendantHouseholdUiData descendantHouseholdData)
			{
				this.mRow = row;
				this.mTable = table;

				this.mDescendantHouseholdData = descendantHouseholdData;

				List<CellController> cellControllers = this.mRow.CellControllers;
				List<WindowBase> cellWindows = this.mRow.CellWindows;

				// The row shows the ancestor sim's name and medium thumbnail. When GetAncestorSim
				// returns null no cell controller is added, so the cell stays empty, but
				// PopulateDescendantWindow still adds the row.
				IMiniSimDescription descendant = this.mDescendantHouseholdData.GetAncestorSim();
				if (descendant != null)
				{
					TableThumbAndTextController c = new TableThumbAndTextController(cellWindows[(int)TimeAlmanacDialog.DescendantHouseholdRowController.ColumnIds.kDescendantHousehold]);
					c.Entry = descendant.FullName;
					c.Thumbnail = descendant.GetThumbnailKey(ThumbnailSize.Medium, 0);
					cellControllers.Add(c);
				}

				// Clears the tooltip text on every cell window of the row.
				foreach (WindowBase win in cellWindows)
				{
					win.TooltipText = string.Empty;
				}
			}
		}

		/// <summary>
		/// Builds one member-table row for a member of the selected household. It keeps both the
		/// member and the household's ancestor so CreateTooltip can ask the HUD model what the
		/// ancestor knows about this member.
		/// </summary>
		public class DescendantMembersRowController
		{
			public enum ColumnIds
			{
				kDescendantMember
			};

			private IMiniSimDescription mDescendantDesc;
			private IMiniSimDescription mAncestorDesc;

			public IMiniSimDescription DescendantDesc
			{
				get
				{
					return this.mDescendantDesc;
				}
			}

			private TableRow mRow;

			private TableContainer mTable;

			public DescendantMembersRowController(TableRow row, TableContainer table, IMiniSimDescription dscendantDesc, IMiniSimDescription ancestorDesc)
			{
				this.mRow = row;
				this.mTable = table;

				this.mDescendantDesc = dscendantDesc;
				this.mAncestorDesc = ancestorDesc;

				List<CellController> cellControllers = this.mRow.CellControllers;
				List<WindowBase> cellWindows = this.mRow.CellWindows;

				{
					// Only one column exists, so the cell at index kDescendantMember (0) holds
					// both the name and thumbnail controller and the tooltip callback.
					TableThumbAndTextController c = new TableThumbAndTextController(cellWindows[(int)TimeAlmanacDialog.DescendantMembersRowController.ColumnIds.kDescendantMember]);
					c.Entry = this.mDescendantDesc.FullName;
					c.Thumbnail = this.mDescendantDesc.GetThumbnailKey(ThumbnailSize.Medium, 0);

					// The tooltip is built on demand through a callback instead of fixed text, so
					// it reflects known info at hover time. OnDescendantMemberTableChanged binds
					// the same method again whenever the table changes.
					cellWindows[(int)TimeAlmanacDialog.DescendantMembersRowController.ColumnIds.kDescendantMember].CreateTooltipCallbackFunction = new WindowBase.CreateTooltipCallback(CreateTooltip);

					cellControllers.Add(c);
				}
			}

			/// <summary>
			/// When HudModel.GetKnownInfo returns at least one entry for ancestor-to-member,
			/// returns a KnownInfoTooltip with the member's name, home world and that list. A null
			/// or empty list gives a title and description tooltip with the localized
			/// "UnknownDescendant" text instead.
			/// </summary>
			public Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
			{
				IHudModel hudModel = Responder.Instance.HudModel;

				List<KnownInfo> knownInfo = hudModel.GetKnownInfo(this.mAncestorDesc, this.mDescendantDesc);
				if ((knownInfo != null) && (knownInfo.Count >= 1))
				{
					return new KnownInfoTooltip(this.mDescendantDesc.FullName, null, this.mDescendantDesc.HomeWorld, hudModel.GetKnownInfo(this.mAncestorDesc, this.mDescendantDesc));
				}
				else
				{
					ILocalizationModel localizeString = Responder.Instance.LocalizationModel;

					TitleDescriptionTooltip toolTip = new TitleDescriptionTooltip(this.mDescendantDesc.FullName, TimeAlmanacDialog.LocalizeString("UnknownDescendant"));

					return toolTip;
				}
			}
		}
		#endregion

		#region In-StatueTable

		/// <summary>
		/// Builds one statue-table row from one ITimeStatueUiData. The kept data feeds
		/// OnTimeStatueChanged, OnViewTimeStatueClick, and the name match in
		/// ReferToTimeStatueInAlmanac.
		/// </summary>
		public class TimeStatueRowController
		{
			private enum ColumnIds
			{
				kStatueColumn
			};

			private ITimeStatueUiData mTimeStatueData;

			public ITimeStatueUiData TimeStatueData
			{
				get
				{
					return this.mTimeStatueData;
				}
			}

			private TableRow mRow;

			private TableContainer mTable;

			public TimeStatueRowController(TableRow row, TableContainer table, ITimeStatueUiData timeStatueData)
			{
				this.mRow = row;
				this.mTable = table;

				this.mTimeStatueData = timeStatueData;

				List<CellController> cellControllers = this.mRow.CellControllers;
				List<WindowBase> cellWindows = this.mRow.CellWindows;

				TableThumbAndTextController c = new TableThumbAndTextController(cellWindows[(int)TimeAlmanacDialog.TimeStatueRowController.ColumnIds.kStatueColumn]);
				c.Entry = this.mTimeStatueData.GetStatueName();
				// The statue icon is a resource key, so it is wrapped in a medium ThumbnailKey
				// rather than fetched from a sim description.
				c.Thumbnail = new ThumbnailKey(this.mTimeStatueData.GetStatueIcon(), ThumbnailSize.Medium);

				cellControllers.Add(c);

				foreach (WindowBase win in cellWindows)
				{
					win.TooltipText = string.Empty;
				}
			}
		}

		/// <summary>
		/// Builds a two-column row: a text cell with the record name, and a meter cell that shows
		/// the challenger and holder numbers on either side of a bar.
		/// </summary>
		public class TimeStatueStatsRowController
		{
			private enum ColumnIds
			{
				kStatNameColumn,
				kStatCompareColumn
			}

			private TableRow mRow;

			private TableContainer mTable;

			public TimeStatueStatsRowController(TableRow row, TableContainer table, string recordName, int challengerRecord, int holderRecord)
			{
				this.mRow = row;
				this.mTable = table;

				List<CellController> cellControllers = this.mRow.CellControllers;
				List<WindowBase> cellWindows = this.mRow.CellWindows;

				TableTextController recordNameTableTextController = new TableTextController(cellWindows[(int)TimeAlmanacDialog.TimeStatueStatsRowController.ColumnIds.kStatNameColumn]);
				recordNameTableTextController.Entry = recordName;

				cellControllers.Add(recordNameTableTextController);

				TableTextMeterTextController recordComparisionTableTextController = new TableTextMeterTextController(cellWindows[(int)TimeAlmanacDialog.TimeStatueStatsRowController.ColumnIds.kStatCompareColumn]);
				recordComparisionTableTextController.LeftEntry = challengerRecord.ToString();
				recordComparisionTableTextController.RightEntry = holderRecord.ToString();
				// The meter is the challenger/holder ratio capped at 1: 1 - (holder - challenger)
				// / holder equals challenger / holder. Example: challenger 30, holder 120 gives 1
				// - 90/120 = 0.25; challenger 150, holder 120 gives 1.
				float meterValue = 0f;
				// If either value is zero or negative the meter stays at 0, and the division by
				// holderRecord is never reached with a zero holder.
				if ((challengerRecord > 0) && (holderRecord > 0))
				{
					if (challengerRecord < holderRecord)
					{
						meterValue = 1f - ((float)(holderRecord - challengerRecord) / (float)holderRecord);
					}
					else
					{
						meterValue = 1f;
					}
				}

				recordComparisionTableTextController.SetMeterValue(meterValue);

				foreach (WindowBase win in cellWindows)
				{
					win.TooltipText = string.Empty;
				}
			}
		}
		#endregion

		#region Dialog Enums/Props

		/// <summary>
		/// Ids of child windows in the TimeAlmanac layout, passed to GetChildByID. OnTabSelect and
		/// UpdateWindowVisibility compare the three tab ids with TabControl.ID, and
		/// TriggerOpportunity matches the three trigger button ids against sender.ID.
		/// </summary>
		private enum ControlIds:uint
		{
			kCloseTimeAlmanacButton = 0x0C219374,

			kTabContainer = 0x05EF6BD6,

			kCauseEffectTab = unchecked((uint)0x00001000),
			kDescendantTab = unchecked((uint)0x00002000),
			kTimeStatueTab = unchecked((uint)0x00003000),

			kCauseEffectWindow = 0x0F7BF040,

			kDystopiaWorldNameText = 0x0F7BF120,
			kDystopiaWorldImage = 0x0F7BF110,
			kDystopiaWorldDescription = 0x0F7BF100,

			kDystopiaWorldActive = 0x0FC96DD0,

			kNormalWorldNameText = 0x0FC96BE0,
			kNormalWorldImage = 0x0FC96BF0,
			kNormalWorldDescription = 0x0FC96C00,

			kNormalWorldActive = 0x0FC96F40,

			kUtopiaWorldNameText = 0x0FC96C20,
			kUtopiaWorldImage = 0x0FC96C30,
			kUtopiaWorldDescription = 0x0FC96C40,

			kUtopiaWorldActive = 0x0FC96F50,

			kDescendantWindow = 0x0F7BF050,

			kDescendantHouseholdTable = 0x0F7BF150,
			kDescendantMemberTable = 0x0F7BF160,

			kDescendantWorth = 0x0F7BF180,
			kDescendantSize = 0x0F7BF1A0,

			kViewDescendantHouseholdButton = 0x0F7BF1C0,

			kDescendantContainerWindow = 0x0FF3EBD0,
			kDescendantNoDecendantsWindow = 0x0FF3EBD1,

			kTimeStatueWindow = 0x0F7BF060,

			kTimeStatueTable = 0x0F7BF1E0,

			kTimeStatueName = 0x0F7BF250,
			kTimeStatueDescription = 0x0F7BF260,
			kTimeStatueHolderImage = 0x0F7BF280,

			kViewTimeStatueButton = 0x0F7BF300,

			kDystopiaWorldTriggerEventButton = 0x0FED2790,
			kNormalWorldTriggerEventButton = 0x0FED2791,
			kUtopiaWorldTriggerEventButton = 0x0FED2792,

			/// <summary>
			/// These two ids are looked up under each of the three "active" windows, so every world
			/// panel uses the same ids for its caption and check mark.
			/// </summary>
			kActiveWindowCaption = 0x0FC96C10,
			kActiveWindowCheck = 0x0FC96C11,

			kStepsForStatueText = 0x0FF29670,
			kStatuePerk = 0x0FF29671,

			kStatueHeaderText = 0x0FF3AB40,

			kDescendantNoDecendantsNormalText = 0x10133060,
			kDescendantNoDecendantsRobotText = 0x10133080,
			kDescendantNoDecendantsBabyText = 0x10137980,

			kDescendantInfoButton = 0x10209960
		}

		#endregion

		#region UI State/Data

		/// <summary>
		/// Id of the tab currently shown. It starts at 0, which equals none of the tab ids, so the
		/// first OnTabSelect with a non-zero tab id counts as a change and updates visibility.
		/// </summary>
		private ControlIds mCurrentSelectedWindow = 0;

		private Button mCloseTimeAlmanacButton = null;

		private TabContainer mTabContainer = null;
		private TabControl mTimeStatueTab = null;

		private Window mCauseEffectWindow = null;

		private Text mDystopiaWorldNameText = null;
		private Window mDystopiaWorldImage = null;
		private Text mDystopiaWorldDescription = null;

		private Window mDystopiaWorldActive = null;

		private Button mDystopiaWorldTriggerButton = null;

		private Text mUtopiaWorldNameText = null;
		private Window mUtopiaWorldImage = null;
		private Text mUtopiaWorldDescription = null;

		private Window mUtopiaWorldActive = null;

		private Button mUtopiaWorldTriggerButton = null;

		private Text mNormalWorldNameText = null;
		private Window mNormalWorldImage = null;
		private Text mNormalWorldDescription = null;

		private Window mNormalWorldActive = null;

		private Button mNormalWorldTriggerButton = null;

		private Window mDescendantWindow = null;

		/// <summary>
		/// Source of the world-state queries used by PopulateCauseEffectWindow; every query for a
		/// sim is made for mSimId.
		/// </summary>
		private ICauseEffectUiData mCauseEffectData;

		private TableContainer mDescendantHouseholdTable = null;
		private TableContainer mDescendantMemberTable = null;

		private Text mDescendantWorth = null;
		private Text mDescendantSize = null;

		private Button mViewDescendantHousehold = null;
		private Button mDescendantInfoButton = null;

		private Window mDescendantContainerWindow = null;
		private Window mDescendantExplanationWindow = null;
		private Text mDescendantExplanationNormal = null;
		private Text mDescendantExplanationRobot = null;
		private Text mDescendantExplanationBaby = null;

		/// <summary>
		/// Caller's household list, one table row per entry in list order; a null list leaves the
		/// household table empty.
		/// </summary>
		private List<IDescendantHouseholdUiData> mDescendantHouseholdInfo;

		private Window mTimeStatueWindow = null;

		private TableContainer mTimeStatueTable = null;

		private Text mTimeStatueName = null;
		private Text mTimeStatueDescription = null;
		private Window mTimeStatueHolderImage = null;

		private Button mViewTimeStatue = null;

		private Text mTimeStatueRequirements = null;
		private Text mTimeStatuePerk = null;

		/// <summary>
		/// Caller's statue list, one table row per entry; a null list leaves the statue table
		/// empty.
		/// </summary>
		private List<ITimeStatueUiData> mTimeStatueData;

		/// <summary>
		/// The sim whose view the dialog takes: it is passed to the in-progress checks,
		/// CanSimAlterFuture and IsRecordHolderHouseholdMember.
		/// </summary>
		private ObjectGuid mSimId = ObjectGuid.InvalidObjectGuid;

		#endregion

		#region Localization methods
		/// <summary>
		/// Prefixes the key with the dialog's table and a colon, so LocalizeString("InProgress")
		/// looks up "Ui/Dialog/TimeAlmanac:InProgress" with the given parameters.
		/// </summary>
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/TimeAlmanac" + ":" + name, parameters);
		}
		/// <summary>
		/// Same prefixing, but passes isFemale through so the localization model can pick a
		/// gendered string.
		/// </summary>
		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Responder.Instance.LocalizationModel.LocalizeString(isFemale, "Ui/Dialog/TimeAlmanac" + ":" + name, parameters);
		}
		#endregion

		#region Dialog Creation/Control

		private const string sLocalizationKey = "Ui/Dialog/TimeAlmanac";
		/// <summary>
		/// The layout name and export id are handed to the ModalDialog base constructor, which
		/// loads the window whose children are looked up by ControlIds.
		/// </summary>
		private const string kLayoutName = "TimeAlmanac";
		private const int kModalDialogExportID = 1;
		/// <summary>
		/// Tells the caller what to do after the dialog closes. TriggerOpportunity maps the
		/// dystopia button to TrashOpportunity, the normal button to MeteorOpportunity and the
		/// utopia button to RainbowOpportunity.
		/// </summary>
		public enum TimeAlmanacResult:int
		{
			DoNothing,
			TrashOpportunity,
			MeteorOpportunity,
			RainbowOpportunity
		};
		public TimeAlmanacResult Result
		{
			get { return mResult; }
		}

		private TimeAlmanacResult mResult = TimeAlmanacResult.DoNothing;
		private IHudModel mHudModel;
		/// <summary>
		/// When modal dialogs are disabled, returns DoNothing without building the dialog.
		/// Otherwise it runs StartModal, reads Result after it returns, and the using block
		/// disposes the dialog afterwards.
		/// </summary>
		public static TimeAlmanacResult Show(ObjectGuid simId, ICauseEffectUiData causeEffectData, List<IDescendantHouseholdUiData> descendantHouseholdInfo, List<ITimeStatueUiData> timeStatueData)
		{
			if (ModalDialog.EnableModalDialogs)
			{
				using (TimeAlmanacDialog dialog = new TimeAlmanacDialog(simId, causeEffectData, descendantHouseholdInfo, timeStatueData))
				{
					dialog.StartModal();

					return dialog.Result;
				}
			}

			return TimeAlmanacResult.DoNothing;
		}
		/// <summary>
		/// Works like Show, but opens on the statue tab with currTimeStatueData's row selected and
		/// its details filled in before the dialog starts.
		/// </summary>
		public static TimeAlmanacResult ReferToTimeStatueInAlmanac(ObjectGuid simId, ICauseEffectUiData causeEffectData, List<IDescendantHouseholdUiData> descendantHouseholdInfo, List<ITimeStatueUiData> timeStatueData, ITimeStatueUiData currTimeStatueData)
		{
			if (ModalDialog.EnableModalDialogs)
			{
				using (TimeAlmanacDialog dialog = new TimeAlmanacDialog(simId, causeEffectData, descendantHouseholdInfo, timeStatueData))
				{
					// Iterate through the time statue table until we find the one we're looking for
					// Set the selected item to point to that time statue
					int i = 0;
					// Rows are matched by statue name only, and the first match wins. If no row
					// matches, i keeps its start value and row 0 is selected.
					for (int rowIdx = 0; rowIdx < dialog.mTimeStatueTable.NumberRows; rowIdx++)
					{
						TableRow row = dialog.mTimeStatueTable.GetRow(rowIdx);
						if (row != null)
						{
							TimeAlmanacDialog.TimeStatueRowController timeStatueRowController = row.RowController as TimeAlmanacDialog.TimeStatueRowController;

							if (timeStatueRowController.TimeStatueData.GetStatueName() == currTimeStatueData.GetStatueName())
							{
								i = rowIdx;
								break;
							}
						}
					}
					// Select the time statue tab
					dialog.mTabContainer.SelectTab(dialog.mTimeStatueTab);

					// Set the selected time statue
					dialog.mTimeStatueTable.SetSelection(i);
					// Calling the handler directly fills the detail panel for row i before
					// StartModal; the handler never reads its sender or arguments, so passing null
					// is harmless.
					dialog.OnTimeStatueChanged(null, null);

					// Show the popup
					dialog.StartModal();

					return dialog.Result;
				}
			}

			return TimeAlmanacResult.DoNothing;
		}

		/// <summary>
		/// The caller's data is stored before any lookup because the Populate methods read mSimId
		/// and the data lists. Each Populate call comes after every control it or the handlers it
		/// calls touch has been assigned. For example, PopulateTimeStatueWindow runs only once
		/// mTimeStatueRequirements and mTimeStatuePerk exist.
		/// </summary>
		protected TimeAlmanacDialog(ObjectGuid simId, ICauseEffectUiData causeEffectData, List<IDescendantHouseholdUiData> descendantHouseholdInfo, List<ITimeStatueUiData> timeStatueData)
			: base(kLayoutName, kModalDialogExportID, true, PauseMode.PauseSimulator, null, true, UICategory.Dialogs)
		{
			// Used only by PopulateDescendantWindow, to get the active sim's description.
			mHudModel = HudController.Instance.Model;

			this.mSimId = simId;
			this.mCauseEffectData = causeEffectData;
			this.mDescendantHouseholdInfo = descendantHouseholdInfo;
			this.mTimeStatueData = timeStatueData;

			this.mCloseTimeAlmanacButton = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kCloseTimeAlmanacButton, true) as Button;
			// Closing through this button goes to OnTriggerOk and leaves Result unchanged.
			this.mCloseTimeAlmanacButton.Click += OnCloseTimeAlmanacClick;

			this.mTabContainer = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kTabContainer, true) as TabContainer;
			this.mTabContainer.TabSelect += OnTabSelect;

			this.mCauseEffectWindow = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kCauseEffectWindow, true) as Window;

			this.mDystopiaWorldNameText = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kDystopiaWorldNameText, true) as Text;
			this.mDystopiaWorldImage = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kDystopiaWorldImage, true) as Window;
			this.mDystopiaWorldDescription = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kDystopiaWorldDescription, true) as Text;
			this.mDystopiaWorldActive = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kDystopiaWorldActive, true) as Window;

			this.mDystopiaWorldTriggerButton = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kDystopiaWorldTriggerEventButton, true) as Button;
			// All three trigger buttons share TriggerOpportunity, which tells them apart by
			// sender.ID.
			this.mDystopiaWorldTriggerButton.Click += TriggerOpportunity;

			this.mUtopiaWorldNameText = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kUtopiaWorldNameText, true) as Text;
			this.mUtopiaWorldImage = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kUtopiaWorldImage, true) as Window;
			this.mUtopiaWorldDescription = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kUtopiaWorldDescription, true) as Text;
			this.mUtopiaWorldActive = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kUtopiaWorldActive, true) as Window;

			this.mUtopiaWorldTriggerButton = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kUtopiaWorldTriggerEventButton, true) as Button;
			this.mUtopiaWorldTriggerButton.Click += TriggerOpportunity;

			this.mNormalWorldNameText = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kNormalWorldNameText, true) as Text;
			this.mNormalWorldImage = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kNormalWorldImage, true) as Window;
			this.mNormalWorldDescription = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kNormalWorldDescription, true) as Text;
			this.mNormalWorldActive = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kNormalWorldActive, true) as Window;

			this.mNormalWorldTriggerButton = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kNormalWorldTriggerEventButton, true) as Button;
			this.mNormalWorldTriggerButton.Click += TriggerOpportunity;

			// Fills the three world panels now that all their text, image, active and button
			// controls are assigned.
			PopulateCauseEffectWindow();

			this.mDescendantWindow = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kDescendantWindow, true) as Window;

			this.mDescendantHouseholdTable = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kDescendantHouseholdTable, true) as TableContainer;
			this.mDescendantHouseholdTable.SelectionChanged += OnDescendantHouseholdSelectionChanged;

			this.mDescendantMemberTable = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kDescendantMemberTable, true) as TableContainer;
			this.mDescendantMemberTable.SelectionChanged += OnDescendantMemberSelectionChanged;
			// TableChanged binds the member-row tooltip callbacks again through
			// OnDescendantMemberTableChanged.
			this.mDescendantMemberTable.TableChanged += OnDescendantMemberTableChanged;

			this.mDescendantWorth = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kDescendantWorth, true) as Text;
			this.mDescendantSize = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kDescendantSize, true) as Text;

			this.mViewDescendantHousehold = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kViewDescendantHouseholdButton, true) as Button;
			this.mViewDescendantHousehold.Click += OnViewDescendantHouseholdClick;

			this.mDescendantInfoButton = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kDescendantInfoButton, true) as Button;
			this.mDescendantInfoButton.Click += OnDescendantInfoClick;

			this.mDescendantContainerWindow = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kDescendantContainerWindow, true) as Window;

			this.mDescendantExplanationWindow = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kDescendantNoDecendantsWindow, true) as Window;
			this.mDescendantExplanationNormal = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kDescendantNoDecendantsNormalText, true) as Text;
			this.mDescendantExplanationRobot = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kDescendantNoDecendantsRobotText, true) as Text;
			this.mDescendantExplanationBaby = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kDescendantNoDecendantsBabyText, true) as Text;

			// Runs after the member table, info button and explanation texts are found, because it
			// calls OnDescendantHouseholdSelectionChanged, which uses all of them.
			PopulateDescendantWindow();

			this.mTimeStatueTab = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kTimeStatueTab, true) as TabControl;

			this.mTimeStatueWindow = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kTimeStatueWindow, true) as Window;

			this.mTimeStatueTable = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kTimeStatueTable, true) as TableContainer;
			this.mTimeStatueTable.SelectionChanged += OnTimeStatueChanged;

			this.mTimeStatueName = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kTimeStatueName, true) as Text;
			this.mTimeStatueDescription = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kTimeStatueDescription, true) as Text;
			this.mTimeStatueHolderImage = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kTimeStatueHolderImage, true) as Window;

			this.mViewTimeStatue = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kViewTimeStatueButton, true) as Button;
			this.mViewTimeStatue.Click += OnViewTimeStatueClick;

			this.mTimeStatueRequirements = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kStepsForStatueText, true) as Text;
			this.mTimeStatuePerk = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kStatuePerk, true) as Text;

			PopulateTimeStatueWindow();

			// Music is paused and the dialog sound started last; OnEnd stops this sound and
			// restarts the HUD music.
			Responder.Instance.HudModel.PauseMusic();
			mBackgroundMusicHandle = Audio.StartSound(kBackgroundMusicName);
		}

		/// <summary>
		/// Fills three panels (dystopia, utopia, normal) the same way: name, image and description,
		/// then an "active" badge, then a trigger button. The button is visible only when its state
		/// is not already in effect, enabled only if CanSimAlterFuture allows it, and when disabled
		/// it carries the localized reason as its tooltip.
		/// </summary>
		private void PopulateCauseEffectWindow()
		{
			// Reused as the out parameter of all three CanSimAlterFuture calls, each overwriting
			// it. Its value is used as a key for LocalizeString, so a reason "X" shows the text of
			// "Ui/Dialog/TimeAlmanac:X".
			string disableReason = string.Empty;

			// Dystopia
			mDystopiaWorldNameText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/TimeTravel/CauseEffect:DumpsterStateName");
			// Builds the image key from the tunable PNG name in the base game's resource group.
			mDystopiaWorldImage.SetImage(ResourceKey.CreatePNGKey(kDystopiaImagePngName, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame)));
			mDystopiaWorldDescription.Caption = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/TimeTravel/CauseEffect:DumpsterStateDesc");

			// An opportunity already in progress for mSimId takes priority: the badge is forced
			// visible with the "InProgress" caption and the check mark hidden. Otherwise the badge
			// shows "EventActive" with a check, but only while that world state is active.
			if (mCauseEffectData.IsDystopiaWorldOppInProgress(mSimId))
			{
				mDystopiaWorldActive.Visible = true;
				mDystopiaWorldActive.GetChildByID((uint)ControlIds.kActiveWindowCaption, true).Caption = LocalizeString("InProgress");
				mDystopiaWorldActive.GetChildByID((uint)ControlIds.kActiveWindowCheck, true).Visible = false;
			}
			else
			{
				mDystopiaWorldActive.Visible = mCauseEffectData.IsDystopiaWorldActive();
				mDystopiaWorldActive.GetChildByID((uint)ControlIds.kActiveWindowCaption, true).Caption = LocalizeString("EventActive");
				mDystopiaWorldActive.GetChildByID((uint)ControlIds.kActiveWindowCheck, true).Visible = true;
			}

			mDystopiaWorldTriggerButton.Visible = !mCauseEffectData.IsDystopiaWorldActive();
			// The enabled state is read back at the next line, so the tooltip always matches what
			// CanSimAlterFuture returned.
			mDystopiaWorldTriggerButton.Enabled = mCauseEffectData.CanSimAlterFuture(mSimId, CauseEffectWorldState.Dystopia, out disableReason);
			if (mDystopiaWorldTriggerButton.Enabled == false)
			{
				mDystopiaWorldTriggerButton.TooltipText = LocalizeString(disableReason);
			}
			else
			{
				mDystopiaWorldTriggerButton.TooltipText = string.Empty;
			}

			// Utopia
			mUtopiaWorldNameText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/TimeTravel/CauseEffect:RainbowStateName");
			mUtopiaWorldImage.SetImage(ResourceKey.CreatePNGKey(kUtopiaImagePngName, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame)));
			mUtopiaWorldDescription.Caption = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/TimeTravel/CauseEffect:RainbowStateDesc");

			// Same badge rule as dystopia: in progress shows "InProgress", otherwise "EventActive"
			// only while the utopia state is active.
			if (mCauseEffectData.IsUtopiaWorldOppInProgress(mSimId))
			{
				mUtopiaWorldActive.Visible = true;
				mUtopiaWorldActive.GetChildByID((uint)ControlIds.kActiveWindowCaption, true).Caption = LocalizeString("InProgress");
				mUtopiaWorldActive.GetChildByID((uint)ControlIds.kActiveWindowCheck, true).Visible = false;
			}
			else
			{
				mUtopiaWorldActive.Visible = mCauseEffectData.IsUtopiaWorldActive();
				mUtopiaWorldActive.GetChildByID((uint)ControlIds.kActiveWindowCaption, true).Caption = LocalizeString("EventActive");
				mUtopiaWorldActive.GetChildByID((uint)ControlIds.kActiveWindowCheck, true).Visible = true;
			}

			mUtopiaWorldTriggerButton.Visible = !mCauseEffectData.IsUtopiaWorldActive();
			mUtopiaWorldTriggerButton.Enabled = mCauseEffectData.CanSimAlterFuture(mSimId, CauseEffectWorldState.Utopia, out disableReason);
			if (mUtopiaWorldTriggerButton.Enabled == false)
			{
				mUtopiaWorldTriggerButton.TooltipText = LocalizeString(disableReason);
			}
			else
			{
				mUtopiaWorldTriggerButton.TooltipText = string.Empty;
			}

			// Normal
			mNormalWorldNameText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/TimeTravel/CauseEffect:NormalStateName");
			mNormalWorldImage.SetImage(ResourceKey.CreatePNGKey(kNormalImagePngName, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame)));
			mNormalWorldDescription.Caption = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/TimeTravel/CauseEffect:NormalStateDesc");

			// The normal panel has no active flag of its own; elsewhere it counts as active when
			// neither utopia nor dystopia is active.
			if (mCauseEffectData.IsReturnNormalOppInProgress(mSimId))
			{
				mNormalWorldActive.Visible = true;
				mNormalWorldActive.GetChildByID((uint)ControlIds.kActiveWindowCaption, true).Caption = LocalizeString("InProgress");
				mNormalWorldActive.GetChildByID((uint)ControlIds.kActiveWindowCheck, true).Visible = true;
			}
			else
			{
				// Example: with dystopia active this badge is hidden, and at the next step the
				// normal trigger button becomes visible, offering a return.
				mNormalWorldActive.Visible = !mCauseEffectData.IsUtopiaWorldActive() && !mCauseEffectData.IsDystopiaWorldActive();
				mNormalWorldActive.GetChildByID((uint)ControlIds.kActiveWindowCaption, true).Caption = LocalizeString("EventActive");
				mNormalWorldActive.GetChildByID((uint)ControlIds.kActiveWindowCheck, true).Visible = true;
			}

			// The normal trigger is offered only while one of the other two states is in effect,
			// the reverse of the other two buttons' visibility rule.
			mNormalWorldTriggerButton.Visible = mCauseEffectData.IsUtopiaWorldActive() || mCauseEffectData.IsDystopiaWorldActive();
			mNormalWorldTriggerButton.Enabled = mCauseEffectData.CanSimAlterFuture(mSimId, CauseEffectWorldState.Normal, out disableReason);
			if (mNormalWorldTriggerButton.Enabled == false)
			{
				mNormalWorldTriggerButton.TooltipText = LocalizeString(disableReason);
			}
			else
			{
				mNormalWorldTriggerButton.TooltipText = string.Empty;
			}
		}

		/// <summary>
		/// Rebuilds the household table from mDescendantHouseholdInfo, empties the member table,
		/// and resets worth, size and the view button. It then selects the active sim's household
		/// row and lets the selection handler fill the members.
		/// </summary>
		private void PopulateDescendantWindow()
		{
			// Selection is turned off while rows are cleared and added, then turned back on with
			// at most one selectable row; the member table below follows the same pattern.
			this.mDescendantHouseholdTable.SelectableRows = false;
			this.mDescendantHouseholdTable.Clear();
			this.mDescendantHouseholdTable.Flush();

			if (mDescendantHouseholdInfo != null)
			{
				foreach (IDescendantHouseholdUiData descendantData in mDescendantHouseholdInfo)
				{
					TableRow row = this.mDescendantHouseholdTable.CreateRow();
					TimeAlmanacDialog.DescendantHouseholdRowController rowController = new TimeAlmanacDialog.DescendantHouseholdRowController(row, this.mDescendantHouseholdTable, descendantData);
					row.RowController = rowController;
					this.mDescendantHouseholdTable.AddRow(row);
				}
			}
			this.mDescendantHouseholdTable.NumSelectableRows = 1;
			this.mDescendantHouseholdTable.SelectableRows = true;

			this.mDescendantMemberTable.SelectableRows = false;
			this.mDescendantMemberTable.Clear();
			this.mDescendantMemberTable.Flush();
			this.mDescendantMemberTable.NumSelectableRows = 1;
			this.mDescendantMemberTable.SelectableRows = true;

			this.mDescendantWorth.Caption = string.Empty;
			this.mDescendantSize.Caption = string.Empty;
			// The view button stays disabled until OnDescendantMemberSelectionChanged enables it,
			// which happens only in the future world; the tooltip set here explains why it is
			// disabled in the meantime.
			this.mViewDescendantHousehold.Enabled = false;

			if (GameUtils.GetCurrentWorldType() == WorldType.FutureWorld)
				this.mViewDescendantHousehold.TooltipText = TimeAlmanacDialog.LocalizeString("SelectDescendant");
			else
				this.mViewDescendantHousehold.TooltipText = TimeAlmanacDialog.LocalizeString("OnlyAvailableInFuture");

			int i = 0;

			{
				// First thing we'll do is check if our sim is a descendant and thus display his household by default
				ISimDescription activeSimInfo = mHudModel.GetSimDescription();

				i = 0;
				// Looks for the row whose ancestor has the same SimDescriptionId as the active
				// sim. Rows with a null ancestor are skipped. When nothing matches, the loop ends
				// with i equal to NumberRows.
				for (i = 0; i < this.mDescendantHouseholdTable.NumberRows; i++)
				{
					TableRow row = this.mDescendantHouseholdTable.GetRow(i);

					if (row != null)
					{
						TimeAlmanacDialog.DescendantHouseholdRowController rowController = row.RowController as TimeAlmanacDialog.DescendantHouseholdRowController;

						IMiniSimDescription ancestorDesc = rowController.DescendantHouseholdData.GetAncestorSim();
						if (ancestorDesc != null && ancestorDesc.SimDescriptionId == activeSimInfo.SimDescriptionId)
						{
							break;
						}
					}
				}

				// When the active sim's household was found, its row is selected.
				this.mDescendantHouseholdTable.SetSelection(i);

				// Set max scrolled value to highest possible without causing early scroll to exist
				if (i + this.mDescendantHouseholdTable.VisibleRows > this.mDescendantHouseholdTable.NumberRows)
				{
					i = this.mDescendantHouseholdTable.NumberRows - (int)this.mDescendantHouseholdTable.VisibleRows;
				}

				this.mDescendantHouseholdTable.ScrollRowToTop(i);

				// Called directly to fill the member table for the row just selected; the handler
				// ignores its null sender and arguments.
				OnDescendantHouseholdSelectionChanged(null, null);
			}
		}

		/// <summary>
		/// Rebuilds the statue table from mTimeStatueData, blanks the name and description, shows a
		/// placeholder holder image, and disables the view button. It then selects row 0 and fills
		/// the details through OnTimeStatueChanged.
		/// </summary>
		private void PopulateTimeStatueWindow()
		{
			this.mTimeStatueTable.SelectableRows = false;
			this.mTimeStatueTable.Clear();
			this.mTimeStatueTable.Flush();

			if (mTimeStatueData != null)
			{
				foreach (ITimeStatueUiData statueData in mTimeStatueData)
				{
					TableRow row = this.mTimeStatueTable.CreateRow();
					TimeAlmanacDialog.TimeStatueRowController rowController = new TimeAlmanacDialog.TimeStatueRowController(row, this.mTimeStatueTable, statueData);
					row.RowController = rowController;
					this.mTimeStatueTable.AddRow(row);
				}
			}
			this.mTimeStatueTable.NumSelectableRows = 1;
			this.mTimeStatueTable.SelectableRows = true;

			this.mTimeStatueName.Caption = string.Empty;
			this.mTimeStatueDescription.Caption = string.Empty;

			// Placeholder image kept until OnTimeStatueChanged replaces it with a household record
			// holder's thumbnail or hides the image window.
			ThumbnailKey thumbnail = new ThumbnailKey(ResourceKey.CreatePNGKey("Time_Almanac_Event_Unknown", ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame)), ThumbnailSize.Large);

			if (this.mTimeStatueHolderImage != null)
			{
				// The image is set only when the window's drawable is an ImageDrawable; Invalidate
				// makes the window redraw with the new image.
				ImageDrawable holderImage = this.mTimeStatueHolderImage.Drawable as ImageDrawable;
				if (holderImage != null)
				{
					holderImage.Image = UIUtils.GetUIImageFromThumbnailKey(thumbnail);
					this.mTimeStatueHolderImage.Invalidate();
				}
			}

			// As with the descendant view button, this one is enabled only by the selection
			// handler, and only in the future world.
			this.mViewTimeStatue.Enabled = false;

			if (GameUtils.GetCurrentWorldType() == WorldType.FutureWorld)
				this.mViewTimeStatue.TooltipText = TimeAlmanacDialog.LocalizeString("SelectStatue");
			else
				this.mViewTimeStatue.TooltipText = TimeAlmanacDialog.LocalizeString("OnlyAvailableInFuture");

			this.mTimeStatueTable.SetSelection(0);
			OnTimeStatueChanged(null, null);
		}
		#endregion

		#region In Event Handlers
		/// <summary>
		/// Ends the dialog through OnTriggerOk without setting Result, so callers get DoNothing
		/// unless a trigger button ran first.
		/// </summary>
		void OnCloseTimeAlmanacClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			OnTriggerOk();
		}

		/// <summary>
		/// Stores the new tab's id as a ControlIds value and refreshes visibility only on a real
		/// change, so selecting the tab already shown does nothing.
		/// </summary>
		private void OnTabSelect(TabControl oldTab, TabControl newTab)
		{
			ControlIds test = this.mCurrentSelectedWindow;
			this.mCurrentSelectedWindow = (ControlIds)(newTab.ID);

			if (this.mCurrentSelectedWindow != test)
			{
				UpdateWindowVisibility();
			}
		}

		/// <summary>
		/// For the selected household, rebuilds the member table. If the household has members, it
		/// shows the member list with worth and size, selects the first member and runs that
		/// handler. If it has none, it shows an explanation panel chosen from the ancestor, and
		/// presses and disables the info button so that panel cannot be toggled off.
		/// </summary>
		private void OnDescendantHouseholdSelectionChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
		{
			if (this.mDescendantHouseholdTable.SelectedItem >= 0)
			{
				TableRow row = this.mDescendantHouseholdTable.GetRow(this.mDescendantHouseholdTable.SelectedItem);
				if (row != null)
				{
					// All three explanation texts are hidden and the info button reset first, so
					// at most one text shows once the branches below run.
					this.mDescendantExplanationNormal.Visible = false;
					this.mDescendantExplanationRobot.Visible = false;
					this.mDescendantExplanationBaby.Visible = false;
					this.mDescendantInfoButton.Selected = false;
					this.mDescendantInfoButton.Enabled = true;
					
					this.mDescendantMemberTable.Clear();
					this.mDescendantMemberTable.Flush();

					TimeAlmanacDialog.DescendantHouseholdRowController rowController = row.RowController as TimeAlmanacDialog.DescendantHouseholdRowController;

					// The member list comes from GetHouseholdMembers; a count of zero takes the
					// explanation branch instead of building rows.
					if (rowController.DescendantHouseholdData.GetHouseholdMembers().Count > 0)
					{
						this.mDescendantContainerWindow.Visible = true;
						this.mDescendantExplanationWindow.Visible = false;

						foreach (IMiniSimDescription desc in rowController.DescendantHouseholdData.GetHouseholdMembers())
						{
							TableRow memberRow = this.mDescendantMemberTable.CreateRow();
							TimeAlmanacDialog.DescendantMembersRowController memberRowController = new TimeAlmanacDialog.DescendantMembersRowController(memberRow, this.mDescendantMemberTable, desc, rowController.DescendantHouseholdData.GetAncestorSim());
							memberRow.RowController = memberRowController;
							this.mDescendantMemberTable.AddRow(memberRow);
						}

						this.mDescendantWorth.Caption = rowController.DescendantHouseholdData.GetHouseholdWorth();
						this.mDescendantSize.Caption = rowController.DescendantHouseholdData.GetHouseholdSize();

						// Selecting member 0 and calling its handler directly enables the view
						// button in the future world without waiting for user input.
						this.mDescendantMemberTable.SetSelection(0);
						OnDescendantMemberSelectionChanged(null, null);
					}
					else
					{
						this.mDescendantContainerWindow.Visible = false;
						this.mDescendantExplanationWindow.Visible = true;
						this.mDescendantInfoButton.Selected = true;
						this.mDescendantInfoButton.Enabled = false;

						// Set when the robot or baby text is shown; if it stays false, the normal
						// text is shown, which also covers a null ancestor or controller.
						bool unknownDescendant = false;
						{
							TimeAlmanacDialog.DescendantHouseholdRowController dhrc = row.RowController as TimeAlmanacDialog.DescendantHouseholdRowController;
							if (dhrc != null)
							{
								IMiniSimDescription desc = dhrc.DescendantHouseholdData.GetAncestorSim();
								if (desc != null)
								{
									// The robot check comes first, so an ancestor that is both a
									// robot and a baby gets the robot text.
									if (desc.IsEP11Bot == true)
									{
										this.mDescendantExplanationRobot.Visible = true;
										unknownDescendant  = true;
									}
									else if (desc.Baby == true)
									{
										this.mDescendantExplanationBaby.Visible = true;
										unknownDescendant = true;
									}
								}
							}

							if (unknownDescendant == false)
							{
								this.mDescendantExplanationNormal.Visible = true;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Enables the view button and gives it the "SelectToViewDescendant" tooltip when a member
		/// row is selected in the future world. It never disables the button;
		/// PopulateDescendantWindow does that.
		/// </summary>
		private void OnDescendantMemberSelectionChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
		{
			if (this.mDescendantMemberTable.SelectedItem >= 0)
			{
				TableRow row = this.mDescendantMemberTable.GetRow(this.mDescendantMemberTable.SelectedItem);
				if (row != null)
				{
					if (GameUtils.GetCurrentWorldType() == WorldType.FutureWorld)
					{
						this.mViewDescendantHousehold.Enabled = true;
						this.mViewDescendantHousehold.TooltipText = TimeAlmanacDialog.LocalizeString("SelectToViewDescendant");
					}
				}
			}
		}

		/// <summary>
		/// Binds CreateTooltip again on the first cell of every member row after the table changes,
		/// keeping each row's tooltip tied to its own controller.
		/// </summary>
		public void OnDescendantMemberTableChanged()
		{
			if (this.mDescendantMemberTable != null)
			{
				for (int i = 0; i < this.mDescendantMemberTable.NumberRows; i++)
				{
					TableRow row = this.mDescendantMemberTable.GetRow(i);

					if (row != null)
					{
						TimeAlmanacDialog.DescendantMembersRowController rowController = row.RowController as TimeAlmanacDialog.DescendantMembersRowController;

						List<WindowBase> cellWindows = row.CellWindows;
						// Index 0 is DescendantMembersRowController.ColumnIds.kDescendantMember,
						// the same cell the row controller bound at creation.
						WindowBase cellWindow = cellWindows[0];
						cellWindow.CreateTooltipCallbackFunction = new WindowBase.CreateTooltipCallback(rowController.CreateTooltip);
					}
				}
			}
		}

		/// <summary>
		/// Moves the camera to the selected member's home lot, then closes the dialog. The dialog
		/// closes even when no member is selected, and Result is left unchanged.
		/// </summary>
		private void OnViewDescendantHouseholdClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			IHudModel hudModel = Responder.Instance.HudModel;
			if (this.mDescendantMemberTable.SelectedItem >= 0)
			{
				TableRow row = this.mDescendantMemberTable.GetRow(this.mDescendantMemberTable.SelectedItem);
				if (row != null)
				{
					TimeAlmanacDialog.DescendantMembersRowController rowController = row.RowController as TimeAlmanacDialog.DescendantMembersRowController;

					hudModel.MoveCameraToLot(rowController.DescendantDesc.LotHomeId);
				}
			}

			OnTriggerOk();
		}

		/// <summary>
		/// The info button acts as a toggle through Selected. When pressed, it hides the member
		/// list and shows the normal explanation text. When released, it resets the tooltip and
		/// reruns the household handler, which hides the explanation texts, rebuilds the members
		/// and reselects the first one.
		/// </summary>
		private void OnDescendantInfoClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (this.mDescendantInfoButton.Selected == true)
			{
				this.mDescendantContainerWindow.Visible = false;
				this.mDescendantExplanationWindow.Visible = true;
				this.mDescendantExplanationNormal.Visible = true;
				this.mDescendantInfoButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Tooltip/EP11:ShowAlmanacDescendants");
			}
			else
			{
				this.mDescendantInfoButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Tooltip/EP11:AlmanacDescendantInfo");
				OnDescendantHouseholdSelectionChanged(null, null);
			}
		}

		/// <summary>
		/// Fills the statue detail panel from the selected row: name, description (given the
		/// current record holder), requirements and perk. It then sets the holder area and, in the
		/// future world, enables the view button.
		/// </summary>
		private void OnTimeStatueChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
		{
			if (this.mTimeStatueTable.SelectedItem >= 0)
			{
				TableRow row = this.mTimeStatueTable.GetRow(this.mTimeStatueTable.SelectedItem);
				if (row != null)
				{
					TimeAlmanacDialog.TimeStatueRowController rowController = row.RowController as TimeAlmanacDialog.TimeStatueRowController;
					this.mTimeStatueName.Caption = rowController.TimeStatueData.GetStatueName();
					this.mTimeStatueDescription.Caption = rowController.TimeStatueData.GetStatueDescription(rowController.TimeStatueData.GetCurrentRecordHolder());
					this.mTimeStatueRequirements.Caption = rowController.TimeStatueData.GetStatueRequirements();
					this.mTimeStatuePerk.Caption = rowController.TimeStatueData.GetStatuePerk();

					if (mTimeStatueHolderImage != null)
					{
						// The header text is looked up on each call rather than cached in a field.
						Text timeStatueHolderText = this.mModalDialogWindow.GetChildByID((uint)ControlIds.kStatueHeaderText, true) as Text;

						// Holder image and header depend on whether the current record holder
						// belongs to mSimId's household. If so, the image shows the holder's
						// medium thumbnail with their name as tooltip. If not, the image is
						// hidden.
						if (rowController.TimeStatueData.IsRecordHolderHouseholdMember(mSimId))
						{
							// Get thumbnail of sim & display in box

							IMiniSimDescription mini = rowController.TimeStatueData.GetCurrentRecordHolder();
							ThumbnailKey thumbnail = mini.GetThumbnailKey(ThumbnailSize.Medium, 0);

							{
								ImageDrawable holderImage = this.mTimeStatueHolderImage.Drawable as ImageDrawable;
								if (holderImage != null)
								{
									holderImage.Image = UIUtils.GetUIImageFromThumbnailKey(thumbnail);
									this.mTimeStatueHolderImage.Invalidate();
								}
							}

							this.mTimeStatueHolderImage.TooltipText = mini.FullName;

							// The header caption just after this is gendered by the holder's
							// IsFemale and receives the holder and statue name as parameters.
							this.mTimeStatueHolderImage.Visible = true;

							// Set Text Component to 'Currently held by:'
							timeStatueHolderText.Caption = Responder.Instance.LocalizationModel.LocalizeString(mini.IsFemale, "Ui/Caption/TimeAlmanac:StatueRecordHolder", new object[] { mini, rowController.TimeStatueData.GetStatueName() });
						}
						else
						{
							// Hiding the image and using the no-holder caption covers every case
							// where the holder is not in the household.
							this.mTimeStatueHolderImage.Visible = false;

							// Set Text component to 'Held by no menbers of your household'
							timeStatueHolderText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/TimeAlmanac:StatueNoHouseholdHolder", new object[] { rowController.TimeStatueData.GetStatueName() });
						}
					}

					if (GameUtils.GetCurrentWorldType() == WorldType.FutureWorld)
					{
						this.mViewTimeStatue.Enabled = true;
						this.mViewTimeStatue.TooltipText = TimeAlmanacDialog.LocalizeString("SelectToViewTimeStatue");
					}
				}
			}
		}

		/// <summary>
		/// Moves the camera to the selected statue's lot object, then closes the dialog whether or
		/// not a row is selected.
		/// </summary>
		private void OnViewTimeStatueClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			IHudModel hudModel = Responder.Instance.HudModel;
			if (this.mTimeStatueTable.SelectedItem >= 0)
			{
				TableRow row = this.mTimeStatueTable.GetRow(this.mTimeStatueTable.SelectedItem);
				if (row != null)
				{
					TimeAlmanacDialog.TimeStatueRowController rowController = row.RowController as TimeAlmanacDialog.TimeStatueRowController;

					hudModel.MoveCameraToLot(rowController.TimeStatueData.GetStatueLotObjectGuid());
				}
			}

			OnTriggerOk();
		}
		#endregion

		#region Opportunity Dialog Trigger Handler
		/// <summary>
		/// Maps the clicked button's id to a result. EndDialog is called only once the result is no
		/// longer DoNothing, with the button's id passed on to OnEnd; a sender id outside the three
		/// cases leaves Result as it was.
		/// </summary>
		private void TriggerOpportunity(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			switch ((ControlIds)sender.ID)
			{
				case ControlIds.kDystopiaWorldTriggerEventButton:
					mResult = TimeAlmanacResult.TrashOpportunity;
					break;
				case ControlIds.kNormalWorldTriggerEventButton:
					mResult = TimeAlmanacResult.MeteorOpportunity;
					break;
				case ControlIds.kUtopiaWorldTriggerEventButton:
					mResult = TimeAlmanacResult.RainbowOpportunity;
					break;
			}

			if (mResult != TimeAlmanacResult.DoNothing)
			{
				EndDialog(sender.ID);
			}
		}
		#endregion

		#region UI Cleanup functions
		/// <summary>
		/// Hides all three tab windows, then shows the one for mCurrentSelectedWindow. An
		/// unrecognised id is replaced with kCauseEffectTab and the method calls itself once, which
		/// then matches the first case, so the recursion stops there.
		/// </summary>
		private void UpdateWindowVisibility()
		{
			// Clear all windows
			this.mCauseEffectWindow.Visible = false;
			this.mDescendantWindow.Visible = false;
			this.mTimeStatueWindow.Visible = false;

			switch (this.mCurrentSelectedWindow)
			{
				case ControlIds.kCauseEffectTab:
					UpdateCauseEffectWindow();
					break;
				case ControlIds.kDescendantTab:
					UpdateDescendanttWindow();
					break;
				case ControlIds.kTimeStatueTab:
					UpdateTimeStatueWindow();
					break;
				default:
					this.mCurrentSelectedWindow = ControlIds.kCauseEffectTab;
					UpdateWindowVisibility();
					break;
			}
		}
		private void UpdateCauseEffectWindow()
		{
			this.mCauseEffectWindow.Visible = true;
		}

		private void UpdateDescendanttWindow()
		{
			this.mDescendantWindow.Visible = true;
		}

		private void UpdateTimeStatueWindow()
		{
			this.mTimeStatueWindow.Visible = true;
		}
		#endregion

		/// <summary>
		/// Runs when the dialog ends, whichever way it closes. It stops the dialog sound if one was
		/// started and restarts the HUD music paused by the constructor before handing the control
		/// id to the base class.
		/// </summary>
		protected override bool OnEnd(uint controlID)
		{
			if (mBackgroundMusicHandle != 0)
				Audio.StopSound(mBackgroundMusicHandle);
				
			Responder.Instance.HudModel.RestartMusic();

			return base.OnEnd(controlID);
		}
	}
}
