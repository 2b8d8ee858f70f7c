/*
 * Shows a modal dialog where a Sim picks a protest type, a cause and a start hour, and returns
 * those choices as a ProtestData, or null if cancelled. Show builds the dialog, runs it modally
 * and reads Result afterwards. The constructor fills the type combo and the cause table, with one
 * ProtestCauseRowController per cause, then seeds the hour box two hours ahead of the current game
 * time. Edits to the hour box, AM/PM clicks and cause picks all lead to ValidateCaption and
 * UpdateOkButton, which share mResult, mModeIsAM and mSelectedTableItem. OK is only enabled once a
 * cause row is picked and the chosen hour is more than kMinTimeUntilProtest hours away.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.UI.Dialogs
{
	public class AnnounceProtestDialog : ModalDialog
	{
		/// <summary>
		/// The record handed back by Show; after ValidateCaption runs, mTime holds a 24-hour hour
		/// from 0 to 23, or -1 when the hour box cannot be parsed.
		/// </summary>
		public class ProtestData
		{
			public ImprovedProtestSituationType mType;
			public ImprovedProtestCauses mCause;
			public int mTime;
		}

		/// <summary>
		/// One selectable cause. mDifficulty values 0, 1 and 2 show one, two and three filled
		/// stars, and any other value shows one. mCauseIconName names a PNG looked up in the EP9
		/// resource group.
		/// </summary>
		public class ProtestOptionData
		{
			public ImprovedProtestCauses mCause;
			public uint mDifficulty;
			public string mCauseIconName;
		}

		/// <summary>
		/// Fills the three cells of one causes-table row and keeps its ProtestOptionData, so the
		/// table selection handler can read the cause back from the row.
		/// </summary>
		public class ProtestCauseRowController
		{
			private enum ColumnIds
			{
				Cause,
				Description,
				Difficulty
			}

			private TableRow mRow;

			private TableContainer mTable;

			private ProtestOptionData mData;

			public ProtestOptionData Data
			{
				get
				{
					return mData;
				}
			}

			public ProtestCauseRowController(TableRow row, TableContainer table, ProtestOptionData data)
			{
				mRow = row;
				mTable = table;
				mData = data;
				// Cell controllers are appended in column order (name with icon, description,
				// difficulty), matching cellWindows indices 0 to 2.
				List<CellController> cellControllers = mRow.CellControllers;
				List<WindowBase> cellWindows = mRow.CellWindows;
				TableThumbAndTextController causeCell = new TableThumbAndTextController(cellWindows[0]);
				ResourceKey key = ResourceKey.CreatePNGKey(data.mCauseIconName, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9));
				cellControllers.Add(causeCell);
				causeCell.ImageSize = 40f;
				// The name and description keys are built from the cause enum's name, giving
				// ProtestCause_<cause>_Name and ProtestCause_<cause> under the dialog's caption
				// prefix.
				causeCell.Entry = LocalizeString("ProtestCause_" + data.mCause + "_Name");
				causeCell.Thumbnail = new ThumbnailKey(key, ThumbnailSize.Small);
				TableTextController descriptionCell = new TableTextController(cellWindows[1])
				{
					Entry = LocalizeString("ProtestCause_" + data.mCause)
				};
				cellControllers.Add(descriptionCell);
				TableMultiThumbController tableMultiThumbController = new TableMultiThumbController(cellWindows[2], 3);
				ThumbnailKey defaultThumbnailKey = new ThumbnailKey(ResourceKey.CreatePNGKey("hud_protest_star_empty", ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame)), ThumbnailSize.Small);
				ThumbnailKey thumbnailKey = new ThumbnailKey(ResourceKey.CreatePNGKey("hud_protest_star", ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame)), ThumbnailSize.Small);
				// All three stars start empty, and the switch fills them from the left.
				ThumbnailKey[] starThumbnails = new ThumbnailKey[3]
				{
					defaultThumbnailKey,
					defaultThumbnailKey,
					defaultThumbnailKey
				};
				// Unknown difficulties fall into default together with case 0 and show one star.
				// For example, difficulty 1 fills indices 0 and 1.
				switch (data.mDifficulty)
				{
				case 0u:
				default:
					starThumbnails[0] = thumbnailKey;
					break;
				case 1u:
					starThumbnails[1] = thumbnailKey;
					starThumbnails[0] = thumbnailKey;
					break;
				case 2u:
					starThumbnails[2] = thumbnailKey;
					starThumbnails[1] = thumbnailKey;
					starThumbnails[0] = thumbnailKey;
					break;
				}
				// SortValue lets the column sort by the raw difficulty number rather than by the
				// star images.
				tableMultiThumbController.SortValue = (int)data.mDifficulty;
				tableMultiThumbController.Thumbnails = starThumbnails;
				cellControllers.Add(tableMultiThumbController);
			}
		}

		/// <summary>
		/// Layout control IDs. The code passes the same numbers directly to GetChildByID and
		/// compares sender.ID against the AM and PM values.
		/// </summary>
		private enum ControlIds : uint
		{
			kTimeTextEdit = 100604560u,
			kCauseComboBox = 100604561u,
			kStartTimeText = 100604566u,
			kStartTimeMinutes = 100604567u,
			kStartTimeAm = 100604568u,
			kStartTimePm = 100604569u,
			kTypeProtestCombo = 100601856u,
			kOKAY_BUTTON = 99576785u,
			kCANCEL_BUTTON = 99576786u,
			KCausesTable = 224087920u
		}

		/// <summary>
		/// This is a strict lower bound: UpdateOkButton enables OK only when the gap is greater
		/// than this value, so a gap of exactly one hour is refused.
		/// </summary>
		[Tunable]
		[TunableComment("The minimum time until you can schedule a protest from now in hours")]
		private static float kMinTimeUntilProtest = 1f;

		private const string kAnnounceProtestDialogKey = "UI/Caption/AnnounceProtestDialog:";

		private const string kLayoutName = "AnnounceProtestDialog";

		private const int kWinExportID = 1;

		private ComboBox mProtestTypeCombo;

		private TextEdit mTextEdit;

		private Text mStartTimeText;

		private Text mStartTimeMinutes;

		private Button mStartTimeAm;

		private Button mStartTimePm;

		private Button mOkayButton;

		private Button mCloseButton;

		private TableContainer mCausesTable;

		private ProtestData mResult;

		/// <summary>
		/// Allowed typed hours are 1 to 12 on a twelve-hour clock and 0 to 23 otherwise.
		/// </summary>
		private int mMinHour;

		private int mMaxHour;

		private bool mbIsTwelveHourClock;

		/// <summary>
		/// Set once a cause row is picked. Until then UpdateOkButton keeps OK disabled and shows
		/// the NeedToSelectACause tooltip.
		/// </summary>
		private bool mSelectedTableItem;

		private ISimDescription mProtestOrganizer;

		private List<ImprovedProtestSituationType> mImprovedProtestSituationTypePossible;

		private List<ProtestOptionData> mCausesPossible;

		/// <summary>
		/// Only meaningful on a twelve-hour clock, where Convert12HourTo24Hour reads it to place
		/// the typed hour.
		/// </summary>
		private bool mModeIsAM = true;

		/// <summary>
		/// Prefixes every key with the dialog's caption path before lookup.
		/// </summary>
		public static string LocalizeString(string name, params object[] parameters)
		{
			return Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/AnnounceProtestDialog:" + name, parameters);
		}

		public ProtestData Result
		{
			get
			{
				return mResult;
			}
		}

		public AnnounceProtestDialog(ISimDescription initiator, List<ImprovedProtestSituationType> protestsPossible, List<ProtestOptionData> causesPossible)
			: base("AnnounceProtestDialog", 1, true, PauseMode.PauseSimulator, null)
		{
			mProtestOrganizer = initiator;
			mImprovedProtestSituationTypePossible = protestsPossible;
			mCausesPossible = causesPossible;
			mResult = new ProtestData();
			// Type starts at Peaceful, the combo's first entry. Cause starts at the first entry, so
			// the cause list must hold at least one item or this indexing throws.
			mResult.mType = ImprovedProtestSituationType.Peaceful;
			mResult.mCause = mCausesPossible[0].mCause;
			// Without a loaded window the dialog holds only the default result and wires no
			// handlers.
			if (mModalDialogWindow != null)
			{
				mProtestTypeCombo = (mModalDialogWindow.GetChildByID(100601856u, true) as ComboBox);
				mProtestTypeCombo.SelectionChange += OnProtestChange;
				PopulateProtestCombo(protestsPossible);
				mOkayButton = (mModalDialogWindow.GetChildByID(99576785u, true) as Button);
				mOkayButton.Click += OnOkayButtonClick;
				mCloseButton = (mModalDialogWindow.GetChildByID(99576786u, true) as Button);
				mCloseButton.Click += OnCloseButtonClick;
				mCausesTable = (mModalDialogWindow.GetChildByID(224087920u, true) as TableContainer);
				mCausesTable.SelectionChanged += OnCauseTableSelectedChange;
				PopulateCausesTable(causesPossible);
				mStartTimeText = (mModalDialogWindow.GetChildByID(100604566u, true) as Text);
				mStartTimeMinutes = (mModalDialogWindow.GetChildByID(100604567u, true) as Text);
				mStartTimeAm = (mModalDialogWindow.GetChildByID(100604568u, true) as Button);
				mStartTimeAm.Click += OnAmPmClick;
				mStartTimePm = (mModalDialogWindow.GetChildByID(100604569u, true) as Button);
				mStartTimePm.Click += OnAmPmClick;
				mMinHour = 1;
				mMaxHour = 12;
				mTextEdit = (mModalDialogWindow.GetChildByID(100604560u, true) as TextEdit);
				// Example: at 22:30 the hour truncates to 22 and the default is (22 + 2) % 24 = 0,
				// shown as 12 with AM kept. At 13:00 the default is 15, shown as 3 with PM
				// selected.
				int currentHour = (int)Responder.Instance.HudModel.CurrentTime;
				int startHour = (currentHour + 2) % 24;
				mbIsTwelveHourClock = Responder.Instance.OptionsModel.TwelveHourClock;
				if (!mbIsTwelveHourClock)
				{
					mMinHour = 0;
					mMaxHour = 23;
					mStartTimeAm.Visible = false;
					mStartTimePm.Visible = false;
				}
				else if (startHour == 0)
				{
					startHour = 12;
				}
				else if (startHour == 12)
				{
					mStartTimePm.Selected = true;
					mModeIsAM = false;
				}
				else if (13 <= startHour && startHour <= 23)
				{
					startHour -= 12;
					mStartTimePm.Selected = true;
					mModeIsAM = false;
				}
				// mTime briefly holds the display hour here. ValidateCaption then rewrites it as a
				// 24-hour hour, or as -1 if the caption does not parse.
				mResult.mTime = startHour;
				mTextEdit.Caption = EAText.GetTimeString(startHour);
				ValidateCaption();
				// The seeded caption was validated directly above; these handlers only cover later
				// edits.
				mTextEdit.TextValidate += TextValidate;
				mTextEdit.TextAccept += OnEntryAccepted;
				mTextEdit.FocusLost += OnFocusLost;
			}
		}

		/// <summary>
		/// Runs the dialog modally. It returns the filled ProtestData after OK, or null after the
		/// close button, because that button clears mResult.
		/// </summary>
		public static ProtestData Show(ISimDescription initiator, List<ImprovedProtestSituationType> protestsPossible, List<ProtestOptionData> causesPossible)
		{
			using (AnnounceProtestDialog announceProtestDialog = new AnnounceProtestDialog(initiator, protestsPossible, causesPossible))
			{
				announceProtestDialog.StartModal();
				if (announceProtestDialog.Result == null)
				{
					return null;
				}
				return announceProtestDialog.Result;
			}
		}

		/// <summary>
		/// Peaceful is always the first entry, labelled Standard. Hunger strike and riot follow
		/// only when listed in protestsPossible, so combo indices need not match enum values and
		/// OnProtestChange reads tags instead.
		/// </summary>
		private void PopulateProtestCombo(List<ImprovedProtestSituationType> protestsPossible)
		{
			mProtestTypeCombo.ValueList.Add(LocalizeString("ImprovedProtestSituationType_Standard"), ImprovedProtestSituationType.Peaceful);
			if (protestsPossible.Contains(ImprovedProtestSituationType.HungerStrike))
			{
				mProtestTypeCombo.ValueList.Add(LocalizeString("ImprovedProtestSituationType_HungerStrike"), ImprovedProtestSituationType.HungerStrike);
			}
			if (protestsPossible.Contains(ImprovedProtestSituationType.Riot))
			{
				mProtestTypeCombo.ValueList.Add(LocalizeString("ImprovedProtestSituationType_Riot"), ImprovedProtestSituationType.Riot);
			}
		}

		/// <summary>
		/// Clears the table, then adds one row per cause in list order, each with its own row
		/// controller, and flushes so the rows appear.
		/// </summary>
		private void PopulateCausesTable(List<ProtestOptionData> causesPossible)
		{
			mCausesTable.Clear();
			mCausesTable.Flush();
			foreach (ProtestOptionData causes in causesPossible)
			{
				TableRow tableRow = mCausesTable.CreateRow();
				ProtestCauseRowController rowController = new ProtestCauseRowController(tableRow, mCausesTable, causes);
				tableRow.RowController = rowController;
				mCausesTable.AddRow(tableRow);
			}
			mCausesTable.Flush();
		}

		private void OnEntryAccepted(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
		{
			ValidateCaption();
		}

		private void OnFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			if (eventArgs.InputContext == InputContext.kICKeyboard)
			{
				ValidateCaption();
			}
		}

		/// <summary>
		/// Reads the hour box, reformats it and converts it into mResult.mTime using the current
		/// AM/PM mode, then refreshes OK. For example, caption 3 in PM mode gives 15. An empty or
		/// non-numeric caption sets -1 and leaves OK unchanged.
		/// </summary>
		private void ValidateCaption()
		{
			int result;
			if (mTextEdit.Caption.Length > 0 && int.TryParse(mTextEdit.Caption, out result))
			{
				string timeString = EAText.GetTimeString(result);
				mTextEdit.Caption = timeString.Trim();
				Result.mTime = Convert12HourTo24Hour(result);
				UpdateOkButton(Result.mTime);
			}
			else
			{
				// -1 marks the entry as unusable. OnAmPmClick switches the mode but shifts no hour
				// while this holds.
				Result.mTime = -1;
			}
		}

		/// <summary>
		/// Records the picked cause, marks a cause as chosen and re-validates so OK reflects both
		/// the cause and the hour.
		/// </summary>
		private void OnCauseTableSelectedChange(WindowBase sender, UISelectionChangeEventArgs eventArgs)
		{
			TableRow tableRow = mCausesTable.GetRow(mCausesTable.SelectedItem);
			if (tableRow == null)
			{
				return;
			}
			ProtestCauseRowController protestCauseRowController = tableRow.RowController as ProtestCauseRowController;
			if (protestCauseRowController != null)
			{
				ProtestOptionData data = protestCauseRowController.Data;
				if (data != null)
				{
					mResult.mCause = data.mCause;
					mSelectedTableItem = true;
					ValidateCaption();
				}
			}
		}

		/// <summary>
		/// Maps a selection index straight into mCausesPossible, so it relies on entries being in
		/// the same order as that list.
		/// </summary>
		private void OnCauseChange(WindowBase sender, UISelectionChangeEventArgs eventArgs)
		{
			ProtestOptionData protestOptionData = mCausesPossible[(int)eventArgs.NewIndex];
			mResult.mCause = protestOptionData.mCause;
		}

		private void OnProtestChange(WindowBase sender, UISelectionChangeEventArgs eventArgs)
		{
			// The index is into the combo, whose entries carry their protest type as tag.
			ImprovedProtestSituationType improvedProtestSituationType = (ImprovedProtestSituationType)mProtestTypeCombo.EntryTags[(int)eventArgs.NewIndex];
			mResult.mType = improvedProtestSituationType;
		}

		/// <summary>
		/// Runs on each proposed edit. Empty text or 0 is accepted but disables OK; non-numbers and
		/// hours outside mMinHour to mMaxHour are refused; any other hour is converted and checked
		/// by UpdateOkButton. For example, 13 on a twelve-hour clock is refused, while 7 is
		/// accepted.
		/// </summary>
		private void TextValidate(WindowBase sender, UITextValidateEventArgs eventArgs)
		{
			int result = 0;
			if (eventArgs.TextChange.Length == 0)
			{
				eventArgs.TextValidated = true;
				mOkayButton.Enabled = false;
				return;
			}
			if (!int.TryParse(eventArgs.TextChange, out result))
			{
				eventArgs.TextValidated = false;
			}
			else
			{
				// Zero is allowed to stay in the box even on a twelve-hour clock, but OK is
				// disabled.
				if (result == 0)
				{
					eventArgs.TextValidated = true;
					mOkayButton.Enabled = false;
					return;
				}
				if (result < mMinHour)
				{
					eventArgs.TextValidated = false;
				}
				else if (result > mMaxHour)
				{
					eventArgs.TextValidated = false;
				}
			}
			if (!eventArgs.TextValidated)
			{
				return;
			}
			int time = Convert12HourTo24Hour(result);
			UpdateOkButton(time);
		}

		/// <summary>
		/// Clearing mResult is how Show reports cancellation.
		/// </summary>
		private void OnCloseButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			mResult = null;
			eventArgs.Handled = true;
			EndDialog(0u);
		}

		/// <summary>
		/// Leaves mResult as filled in, which Show then returns.
		/// </summary>
		private void OnOkayButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			EndDialog(0u);
		}

		/// <summary>
		/// Acts only when the button for the other mode is clicked. A valid hour moves by 12 (for
		/// example 3 to 15) and the mode flips, then ValidateCaption recomputes mTime from the
		/// caption under the new mode.
		/// </summary>
		private void OnAmPmClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if ((sender.ID == 100604569 && mModeIsAM) || (sender.ID == 100604568 && !mModeIsAM))
			{
				if (mResult.mTime >= 0)
				{
					mResult.mTime = (mResult.mTime + 12) % 24;
				}
				mModeIsAM = !mModeIsAM;
			}
			ValidateCaption();
		}

		/// <summary>
		/// On a twelve-hour clock, PM adds 12 to hours 1 to 11 and AM maps 12 to midnight: 3 PM
		/// gives 15, 12 AM gives 24 % 24 = 0, and 12 PM stays 12. On a 24-hour clock the hour
		/// passes through unchanged.
		/// </summary>
		private int Convert12HourTo24Hour(int number)
		{
			int hour24 = number;
			if (mbIsTwelveHourClock)
			{
				if ((!mModeIsAM && number < 12) || (mModeIsAM && number == 12))
				{
					hour24 += 12;
				}
			}
			return hour24 % 24;
		}

		/// <summary>
		/// Computes the hours from now to the chosen hour, wrapping past midnight. At 22.0 with
		/// hour 1 the gap is 24 - (22 - 1) = 3, which is enough; at 14.5 with hour 15 it is 0.5,
		/// which is too soon. Because the current time is fractional, minutes already passed count
		/// against the gap.
		/// </summary>
		private void UpdateOkButton(int time)
		{
			if (mSelectedTableItem)
			{
				float currentTime = Responder.Instance.HudModel.CurrentTime;
				float hoursUntilProtest = 0f;
				hoursUntilProtest = ((!(currentTime > (float)time)) ? ((float)time - currentTime) : (24f - (currentTime - (float)time)));
				if (hoursUntilProtest > kMinTimeUntilProtest)
				{
					mOkayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Accept");
					mOkayButton.Enabled = true;
				}
				else
				{
					mOkayButton.Enabled = false;
					mOkayButton.TooltipText = LocalizeString("NotEnoughNotice");
				}
			}
			else
			{
				mOkayButton.Enabled = false;
				mOkayButton.TooltipText = LocalizeString("NeedToSelectACause");
			}
		}
	}
}
