/*
 * Runs a modal party-planning dialog in which the player picks a party type, a dress code, a start
 * hour and a capped number of guests. It returns the choice as a PartyInfo, or null on cancel.
 * Show builds the dialog, whose constructor wires every control, then blocks in StartModal and
 * disposes it. Guests move between a source table and an invitee table, and each move rebuilds
 * both tables from mSims and mInvitees. Every change ends in ValidateParty, which enables OK or
 * sets its tooltip to the first failed rule.
 */
using Sims3.SimIFace;
using Sims3.UI.CAS;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sims3.UI;
using Sims3.UI.Controller;

namespace Sims3.UI
{
	public class PartyPickerDialog : ModalDialog
	{
		/// <summary>
		/// Numeric IDs of child windows in the PartyPicker layout. The constructor looks controls
		/// up with the same values written as plain literals, and OnFilterClick and OnArrowClick
		/// compare sender IDs against them, so a changed ID has to be changed at each of those
		/// uses.
		/// </summary>
		private enum ControlIds : uint
		{
			kTimeTextEdit = 100604560u,
			kClothComboBox = 100604561u,
			kSimBust = 100604562u,
			kFilterLabel = 100604563u,
			kListPanel = 100604564u,
			kDressCodeText = 100604565u,
			kStartTimeText = 100604566u,
			kStartTimeMinutes = 100604567u,
			kStartTimeAm = 100604568u,
			kStartTimePm = 100604569u,
			kTypePartyCombo = 100601856u,
			kinviteeTable = 99576784u,
			kOKAY_BUTTON = 99576785u,
			kCANCEL_BUTTON = 99576786u,
			kPossiblesTable = 99576787u,
			kLeftArrow = 99576788u,
			kRightArrow = 99576789u,
			kAllFilter = 99576790u,
			kFriendsFilter = 99576791u,
			kCoworkerFilter = 99576792u,
			kDisabledSourceWin = 99576793u
		}
		/// <summary>
		/// Chosen by the three filter buttons: kFriends keeps only sims whose Friend flag is set,
		/// kCoworkers only those whose CoWorker flag is set, and kAll keeps everyone.
		/// </summary>
		private enum FilterType
		{
			kAll,
			kFriends,
			kCoworkers
		}
		/// <summary>
		/// kNone means no dress code has been chosen and keeps OK disabled; kCasual also serves as
		/// pajamas at slumber parties, and kRandom is offered only for the bachelor party.
		/// </summary>
		public enum ClothingType
		{
			kNone,
			kFormal,
			kCasual,
			kSwimwear,
			kCostumes,
			kRandom
		}
		/// <summary>
		/// Bit flags, so the constructor can receive several allowed types in one value and test
		/// each with a bitwise AND. kAll, 4095, sets the twelve lowest bits, kHouseParty through
		/// kPoolParty.
		/// </summary>
		public enum PartyType
		{
			kNone = 0,
			kHouseParty = 1,
			kFormalParty = 2,
			kCampaign = 4,
			kBirthday = 8,
			kGraduation = 16,
			kWedding = 32,
			kFuneral = 64,
			kBachelorParty = 128,
			kTeenParty = 256,
			kChildSlumberParty = 512,
			kTeenSlumberParty = 1024,
			kPoolParty = 2048,
			kFeastParty = 4096,
			kCostumeParty = 8192,
			kGiftGivingParty = 16384,
			kJuiceKeggerParty = 32768,
			kTailgatingParty = 65536,
			kBonfire = 131072,
			kVideoGameLANParty = 262144,
			kMasqueradeBall = 524288,
			kVictoryParty = 1048576,
			kAll = 4095
		}
		/// <summary>
		/// Result handed back to the caller. mTime holds a 0 to 23 hour, or -1 while no valid hour
		/// has been entered. SimList stays null until OK is clicked, when it is filled with the
		/// invitees' SimDescription objects.
		/// </summary>
		public class PartyInfo
		{
			public PartyPickerDialog.PartyType mPartyType;
			public PartyPickerDialog.ClothingType mClothingType;
			public int mTime;
			public List<object> mSimList;
			public PartyInfo()
			{
				this.mTime = -1;
			}
			public PartyPickerDialog.PartyType PartyType
			{
				get
				{
					return this.mPartyType;
				}
				set
				{
					this.mPartyType = value;
				}
			}
			public PartyPickerDialog.ClothingType ClothingType
			{
				get
				{
					return this.mClothingType;
				}
				set
				{
					this.mClothingType = value;
				}
			}
			public int Time
			{
				get
				{
					return this.mTime;
				}
				set
				{
					this.mTime = value;
				}
			}
			public List<object> SimList
			{
				get
				{
					return this.mSimList;
				}
				set
				{
					this.mSimList = value;
				}
			}
		}
		/// <summary>
		/// Controller for one row in either table: a thumbnail-and-name cell followed by a
		/// relationship cell, both with a hover tooltip. Its Enabled flag marks sims whose age does
		/// not fit the party type, and the dialog reads it before letting a sim be invited.
		/// </summary>
		public class PartyPickerRowController
		{
			/// <summary>
			/// Layout passed to RelationshipTooltip for the full tooltip shown on enabled rows that
			/// have a sim description.
			/// </summary>
			private const string kLayoutName = "RelationshipPartyTooltip";
			/// <summary>
			/// Column order matches the CellWindows indexes 0 and 1 used in the constructor.
			/// </summary>
			private enum ColumnIds
			{
				kSim,
				kRelationship
			}
			private TableRow mRow;
			private TableContainer mTable;
			private PhoneSimPicker.SimPickerInfo mInfo;
			/// <summary>
			/// Starts true; RepopulateSourceTable sets it from the age rule, while invitee rows
			/// keep the default.
			/// </summary>
			private bool mIsEnabled = true;
			public PartyPickerRowController(TableRow row, TableContainer table, PhoneSimPicker.SimPickerInfo info)
			{
				this.mRow = row;
				this.mTable = table;
				this.mInfo = info;
				// The row already holds its cell windows; controllers are appended in the same
				// order, thumbnail first, so controller and window indexes line up.
				List<CellController> cellController = this.mRow.CellControllers;
				List<WindowBase> cellWindows = this.mRow.CellWindows;
				TableThumbAndTextController tableThumbAndTextController = new TableThumbAndTextController(cellWindows[0]);
				cellController.Add(tableThumbAndTextController);
				tableThumbAndTextController.ImageSize = 40f;
				ISimDescription simDescription = info.SimDescription as ISimDescription;
				string simName = "";
				// Sims flagged IsEP11Bot are labelled with the first name alone; every other sim
				// gets the localized last-and-first-name caption built from both parts.
				if (simDescription.IsEP11Bot)
				{
					simName = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/ObjectPicker:FirstNameOnly", new object[]
					{
						info.FirstName
					});
				}
				else
				{
					simName = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/ObjectPicker:LastFirstName", new object[]
					{
						info.LastName,
						info.FirstName
					});
				}
				tableThumbAndTextController.Entry = simName;
				tableThumbAndTextController.Thumbnail = this.mInfo.Thumbnail;
				TableRelationshipController tableRelationshipController = new TableRelationshipController(cellWindows[1], false);
				cellController.Add(tableRelationshipController);
				tableRelationshipController.Number = this.mInfo.RelationShip;
				tableRelationshipController.ImageSize = 16f;
				tableRelationshipController.SetRelationshipImage(this.mInfo.LtrType, this.mInfo.IsPetToPetRel);
				// Both cells share one tooltip callback, so hovering anywhere on the row gives the
				// same tooltip.
				cellWindows[0].CreateTooltipCallbackFunction = new WindowBase.CreateTooltipCallback(this.MyCreateTooltip);
				cellWindows[1].CreateTooltipCallbackFunction = new WindowBase.CreateTooltipCallback(this.MyCreateTooltip);
				// OnRowChanged keeps these callbacks attached and unhooks itself when the row is
				// deleted.
				this.mRow.RowChanged += new TableRow.TableCellChangedEventHandler(this.OnRowChanged);
			}
			/// <summary>
			/// On kDeleteThis the handler removes itself from RowChanged so a deleted row no longer
			/// calls back into this controller. On any other update it clears and reassigns the
			/// tooltip callbacks on the row's current cell windows.
			/// </summary>
			private void OnRowChanged(TableRow.UpdateFlags flag)
			{
				if ((flag & TableRow.UpdateFlags.kDeleteThis) != 0)
				{
					this.mRow.RowChanged -= new TableRow.TableCellChangedEventHandler(this.OnRowChanged);
					return;
				}
				List<WindowBase> cellWindows = this.mRow.CellWindows;
				cellWindows[0].CreateTooltipCallbackFunction = null;
				cellWindows[1].CreateTooltipCallbackFunction = null;
				cellWindows[0].CreateTooltipCallbackFunction = new WindowBase.CreateTooltipCallback(this.MyCreateTooltip);
				cellWindows[1].CreateTooltipCallbackFunction = new WindowBase.CreateTooltipCallback(this.MyCreateTooltip);
			}
			public PhoneSimPicker.SimPickerInfo Info
			{
				get
				{
					return this.mInfo;
				}
			}
			/// <summary>
			/// Setting it greys out every cell window and the thumbnail controller, while the
			/// relationship controller only gets the window-level change. The stored flag also
			/// switches MyCreateTooltip to the age-restriction text.
			/// </summary>
			public bool Enabled
			{
				get
				{
					return this.mIsEnabled;
				}
				set
				{
					this.mIsEnabled = value;
					foreach (WindowBase cellWindow in this.mRow.CellWindows)
					{
						cellWindow.Enabled = this.mIsEnabled;
					}
					foreach (CellController cellController in this.mRow.CellControllers)
					{
						TableThumbAndTextController tableThumbAndTextController = cellController as TableThumbAndTextController;
						if (tableThumbAndTextController != null)
						{
							tableThumbAndTextController.Enabled = this.mIsEnabled;
						}
					}
				}
			}
			/// <summary>
			/// Picks one of four results. Enabled with a description gives the full relationship
			/// tooltip with age and celebrity level, and enabled without one gives a plain
			/// relationship tooltip. Disabled with a description gives the gendered age-restriction
			/// text, and disabled without one returns null, so no tooltip is created.
			/// </summary>
			private Tooltip MyCreateTooltip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
			{
				ISimDescription simDescription = this.mInfo.SimDescription as ISimDescription;
				if (this.mIsEnabled)
				{
					if (simDescription != null)
					{
						string relationshipText = string.Empty;
						// Strangers show the relationship text alone; any other relationship is
						// phrased relative to RelationshipWithFirstName.
						if (this.mInfo.LtrType == LongTermRelationshipTypes.Stranger)
						{
							relationshipText = this.mInfo.RelationshipText;
						}
						else
						{
							relationshipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Party:RelationshipWith", new object[]
							{
								this.mInfo.RelationshipWithFirstName,
								this.mInfo.RelationshipText
							});
						}
						return new RelationshipTooltip(kLayoutName, this.mInfo.RelationShip, relationshipText, simDescription.AgeLocalizedText, simDescription.CelebrityLevel);
					}
					return new RelationshipTooltip(this.mInfo.RelationShip, this.mInfo.RelationshipText);
				}
				if (simDescription != null)
				{
					return new SimpleTextTooltip(Responder.Instance.LocalizationModel.LocalizeString(simDescription.IsFemale, "Ui/Caption/Party:AgeRestriction", new object[0]));
				}
				return null;
			}
		}
		/// <summary>
		/// Set to null by the cancel button, which is how Show tells a cancel from an accept.
		/// </summary>
		private PartyPickerDialog.PartyInfo mResult;
		private ComboBox mPartyTypeCombo;
		private ComboBox mClothingCombo;
		private TextEdit mTextEdit;
		private Text mDressCodeText;
		private Text mStartTimeText;
		private Text mStartTimeMinutes;
		private Button mStartTimeAm;
		private Button mStartTimePm;
		private Window mPartyListPanel;
		private Window mDisableSourceWin;
		private Button mOkayButton;
		private Button mCloseButton;
		/// <summary>
		/// Current source-table filter, applied on every RepopulateSourceTable.
		/// </summary>
		private PartyPickerDialog.FilterType mFilter;
		private Text mFilterLabel;
		private TableContainer mSourceTable;
		private TableContainer mInviteesTable;
		private Button mLeftArrow;
		private Button mRightArrow;
		/// <summary>
		/// This is the caller's list itself, not a copy, so moving a sim between tables adds and
		/// removes entries in the caller's list. Each move takes a sim out of one of mSims and
		/// mInvitees and puts it in the other.
		/// </summary>
		private List<PhoneSimPicker.SimPickerInfo> mSims;
		private List<PhoneSimPicker.SimPickerInfo> mInvitees;
		/// <summary>
		/// Accepted range for typed hours: 1 to 12 on the twelve-hour clock, 0 to 23 otherwise.
		/// </summary>
		private int mMinHour;
		private int mMaxHour;
		/// <summary>
		/// Guest cap, copied from kDefaultMaxAllowed in the constructor; double clicks, the right
		/// arrow and the disabling overlay all check against it.
		/// </summary>
		private int mMaxGuests;
		private bool mbIsTwelveHourClock;
		/// <summary>
		/// Curfew hours, used only when children are invited to a party that is not a slumber
		/// party; see the last check in UpdateOkButton.
		/// </summary>
		private float mCurfewStart;
		private float mCurfewEnd;
		/// <summary>
		/// Venue hours; -1 in either one turns the venue check off.
		/// </summary>
		private float mVenueOpenTime;
		private float mVenueCloseTime;
		/// <summary>
		/// Dress code forced by the caller; kNone leaves the choice to the player.
		/// </summary>
		private PartyPickerDialog.ClothingType mRestrictClothingTypeTo;
		/// <summary>
		/// Count of invitees that are ChildOrBelow, rebuilt from zero by every
		/// RepopulateTargetTable.
		/// </summary>
		private int mNumChildrenInvited;
		/// <summary>
		/// Starting value of mMaxGuests.
		/// </summary>
		[Tunable, TunableComment("The maximum number of sim can be invited to party")]
		private static int kDefaultMaxAllowed = 10;
		/// <summary>
		/// Together with kMaxTimeNotPartyAllowed this bounds the hours blocked for ordinary
		/// parties; the range may wrap midnight, as it does with 22 and 8.
		/// </summary>
		[Tunable, TunableComment("The min time that party is not allowed in 0-23 value")]
		private static int kMinTimeNotPartyAllowed = 22;
		/// <summary>
		/// End of the ordinary blocked range, inclusive: with 8, a party starting at 8 is still
		/// refused.
		/// </summary>
		[Tunable, TunableComment("The max time that party is not allowed in 0-23 value")]
		private static int kMaxTimeNotPartyAllowed = 8;
		/// <summary>
		/// The teen pair is read the other way round: kMaxTimeForTeenPartyNotPartyAllowed is the
		/// first allowed hour and this value the last, so with 18 and 23 teen parties may start
		/// from 18 to 23 inclusive.
		/// </summary>
		[Tunable, TunableComment("The max time that party is not allowed in 0-23 value")]
		private static int kMinTimeForTeenPartyNotPartyAllowed = 23;
		[Tunable, TunableComment("The max time that party is not allowed in 0-23 value")]
		private static int kMaxTimeForTeenPartyNotPartyAllowed = 18;
		/// <summary>
		/// Slumber parties read their pair the same way as teen parties, so with these values start
		/// hours 18 through 23 are allowed.
		/// </summary>
		[Tunable, TunableComment("The max time that party is not allowed in 0-23 value")]
		private static int kMinTimeForSlumberPartyNotPartyAllowed = 23;
		[Tunable, TunableComment("The max time that party is not allowed in 0-23 value")]
		private static int kMaxTimeForSlumberPartyNotPartyAllowed = 18;
		/// <summary>
		/// Which half of the day a twelve-hour entry means; Convert12HourTo24Hour reads it and
		/// OnAmPmClick flips it. On a 24-hour clock it stays true and has no effect.
		/// </summary>
		private bool mModeIsAM = true;
		/// <summary>
		/// Colour applied to text labels when their controls become usable.
		/// </summary>
		private const uint kEnabledColor = 4278190080u;
		private const string kLayoutName = "PartyPicker";
		private const int kWinExportID = 1;
		/// <summary>
		/// Null after cancel; otherwise the PartyInfo kept up to date while the dialog ran.
		/// </summary>
		public PartyPickerDialog.PartyInfo Result
		{
			get
			{
				return this.mResult;
			}
		}
		public PartyPickerDialog(PartyPickerDialog.PartyType partyTypes, List<PhoneSimPicker.SimPickerInfo> sims, ThumbnailKey simThumb, bool isPartyAtHome, float curfewStart, float curfewEnd, float venueOpenTime, float venueCloseTime, PartyPickerDialog.ClothingType restrictClothingTypeTo, bool isHostFemale) : base("PartyPicker", 1, true, ModalDialog.PauseMode.PauseSimulator, null)
		{
			// All setup depends on the layout having loaded; without a dialog window none of the
			// fields below is assigned.
			if (this.mModalDialogWindow != null)
			{
				ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
				// The result starts as a house party, and the first offered type found below
				// replaces it.
				this.mResult = new PartyPickerDialog.PartyInfo();
				this.mResult.PartyType = PartyPickerDialog.PartyType.kHouseParty;
				this.mSims = sims;
				this.mInvitees = new List<PhoneSimPicker.SimPickerInfo>();
				this.mFilter = PartyPickerDialog.FilterType.kAll;
				this.mMaxGuests = PartyPickerDialog.kDefaultMaxAllowed;
				this.mCurfewStart = curfewStart;
				this.mCurfewEnd = curfewEnd;
				this.mVenueOpenTime = venueOpenTime;
				this.mVenueCloseTime = venueCloseTime;
				this.mRestrictClothingTypeTo = restrictClothingTypeTo;
				// Starting with the forced dress code means a restricted dialog needs no clothing
				// pick, while kNone keeps OK disabled until one is made.
				this.mResult.ClothingType = restrictClothingTypeTo;
				// Shows the host's thumbnail in the bust window when that window uses an image
				// drawable.
				Window window = this.mModalDialogWindow.GetChildByID(100604562u, true) as Window;
				if (window != null)
				{
					ImageDrawable imageDrawable = window.Drawable as ImageDrawable;
					if (imageDrawable != null)
					{
						imageDrawable.Image = UIManager.GetThumbnailImage(simThumb);
						window.Invalidate();
					}
				}
				this.mDisableSourceWin = (this.mModalDialogWindow.GetChildByID(99576793u, true) as Window);
				this.mPartyTypeCombo = (this.mModalDialogWindow.GetChildByID(100601856u, true) as ComboBox);
				this.mPartyTypeCombo.SelectionChange += new UIEventHandler<UISelectionChangeEventArgs>(this.OnTypeChange);
				this.mPartyTypeCombo.ValueList.Clear();
				// firstPartyType records the first type added to the combo, following the order of
				// the checks below rather than flag value. With kBirthday and kWedding both set,
				// the wedding entry is added first, so 32 becomes the starting type. If no listed
				// flag is set the value stays -1 and the house party default remains.
				int firstPartyType = -1;
				if ((partyTypes & PartyPickerDialog.PartyType.kHouseParty) != PartyPickerDialog.PartyType.kNone)
				{
					// Both branches offer kHouseParty; only the caption differs between a party at
					// home and one held elsewhere.
					if (isPartyAtHome)
					{
						this.mPartyTypeCombo.ValueList.Add(localizationModel.LocalizeString("Ui/Caption/Party:House", new object[0]), PartyPickerDialog.PartyType.kHouseParty);
						firstPartyType = ((firstPartyType == -1) ? 1 : firstPartyType);
					}
					else
					{
						this.mPartyTypeCombo.ValueList.Add(localizationModel.LocalizeString("Ui/Caption/Party:Street", new object[0]), PartyPickerDialog.PartyType.kHouseParty);
						firstPartyType = ((firstPartyType == -1) ? 1 : firstPartyType);
					}
				}
				if ((partyTypes & PartyPickerDialog.PartyType.kWedding) != PartyPickerDialog.PartyType.kNone)
				{
					this.mPartyTypeCombo.ValueList.Add(localizationModel.LocalizeString("Ui/Caption/Party:Wedding", new object[0]), PartyPickerDialog.PartyType.kWedding);
					firstPartyType = ((firstPartyType == -1) ? 32 : firstPartyType);
				}
				if ((partyTypes & PartyPickerDialog.PartyType.kBirthday) != PartyPickerDialog.PartyType.kNone)
				{
					this.mPartyTypeCombo.ValueList.Add(localizationModel.LocalizeString("Ui/Caption/Party:Birthday", new object[0]), PartyPickerDialog.PartyType.kBirthday);
					firstPartyType = ((firstPartyType == -1) ? 8 : firstPartyType);
				}
				if ((partyTypes & PartyPickerDialog.PartyType.kFuneral) != PartyPickerDialog.PartyType.kNone)
				{
					this.mPartyTypeCombo.ValueList.Add(localizationModel.LocalizeString("Ui/Caption/Party:Funeral", new object[0]), PartyPickerDialog.PartyType.kFuneral);
					firstPartyType = ((firstPartyType == -1) ? 64 : firstPartyType);
				}
				if ((partyTypes & PartyPickerDialog.PartyType.kCampaign) != PartyPickerDialog.PartyType.kNone)
				{
					this.mPartyTypeCombo.ValueList.Add(localizationModel.LocalizeString("Ui/Caption/Party:Campaign", new object[0]), PartyPickerDialog.PartyType.kCampaign);
					firstPartyType = ((firstPartyType == -1) ? 4 : firstPartyType);
				}
				if ((partyTypes & PartyPickerDialog.PartyType.kBachelorParty) != PartyPickerDialog.PartyType.kNone)
				{
					// From here on captions are looked up with the host's gender, so the localized
					// text can differ for a female host.
					this.mPartyTypeCombo.ValueList.Add(localizationModel.LocalizeString(isHostFemale, "Ui/Caption/Party:Bachelor", new object[0]), PartyPickerDialog.PartyType.kBachelorParty);
					firstPartyType = ((firstPartyType == -1) ? 128 : firstPartyType);
				}
				if ((partyTypes & PartyPickerDialog.PartyType.kTeenParty) != PartyPickerDialog.PartyType.kNone)
				{
					this.mPartyTypeCombo.ValueList.Add(localizationModel.LocalizeString("Ui/Caption/Party:Teen", new object[0]), PartyPickerDialog.PartyType.kTeenParty);
					firstPartyType = ((firstPartyType == -1) ? 256 : firstPartyType);
				}
				if ((partyTypes & PartyPickerDialog.PartyType.kChildSlumberParty) != PartyPickerDialog.PartyType.kNone)
				{
					this.mPartyTypeCombo.ValueList.Add(localizationModel.LocalizeString(isHostFemale, "Ui/Caption/Party:Slumber", new object[0]), PartyPickerDialog.PartyType.kChildSlumberParty);
					firstPartyType = ((firstPartyType == -1) ? 512 : firstPartyType);
				}
				if ((partyTypes & PartyPickerDialog.PartyType.kTeenSlumberParty) != PartyPickerDialog.PartyType.kNone)
				{
					// Both slumber types share one caption; only the entry tag differs.
					this.mPartyTypeCombo.ValueList.Add(localizationModel.LocalizeString(isHostFemale, "Ui/Caption/Party:Slumber", new object[0]), PartyPickerDialog.PartyType.kTeenSlumberParty);
					firstPartyType = ((firstPartyType == -1) ? 1024 : firstPartyType);
				}
				if ((partyTypes & PartyPickerDialog.PartyType.kPoolParty) != PartyPickerDialog.PartyType.kNone)
				{
					this.mPartyTypeCombo.ValueList.Add(localizationModel.LocalizeString(isHostFemale, "Ui/Caption/Party:Pool", new object[0]), PartyPickerDialog.PartyType.kPoolParty);
					firstPartyType = ((firstPartyType == -1) ? 2048 : firstPartyType);
				}
				if ((partyTypes & PartyPickerDialog.PartyType.kFeastParty) != PartyPickerDialog.PartyType.kNone)
				{
					this.mPartyTypeCombo.ValueList.Add(localizationModel.LocalizeString(isHostFemale, "Ui/Caption/Party:Feast", new object[0]), PartyPickerDialog.PartyType.kFeastParty);
					firstPartyType = ((firstPartyType == -1) ? 4096 : firstPartyType);
				}
				if ((partyTypes & PartyPickerDialog.PartyType.kCostumeParty) != PartyPickerDialog.PartyType.kNone)
				{
					this.mPartyTypeCombo.ValueList.Add(localizationModel.LocalizeString(isHostFemale, "Ui/Caption/Party:CostumeParty", new object[0]), PartyPickerDialog.PartyType.kCostumeParty);
					firstPartyType = ((firstPartyType == -1) ? 8192 : firstPartyType);
				}
				if ((partyTypes & PartyPickerDialog.PartyType.kGiftGivingParty) != PartyPickerDialog.PartyType.kNone)
				{
					this.mPartyTypeCombo.ValueList.Add(localizationModel.LocalizeString(isHostFemale, "Ui/Caption/Party:GiftGivingParty", new object[0]), PartyPickerDialog.PartyType.kGiftGivingParty);
					firstPartyType = ((firstPartyType == -1) ? 16384 : firstPartyType);
				}
				if ((partyTypes & PartyPickerDialog.PartyType.kJuiceKeggerParty) != PartyPickerDialog.PartyType.kNone)
				{
					this.mPartyTypeCombo.ValueList.Add(localizationModel.LocalizeString(isHostFemale, "Ui/Caption/Party:JuiceKegger", new object[0]), PartyPickerDialog.PartyType.kJuiceKeggerParty);
					firstPartyType = ((firstPartyType == -1) ? 32768 : firstPartyType);
				}
				if ((partyTypes & PartyPickerDialog.PartyType.kTailgatingParty) != PartyPickerDialog.PartyType.kNone)
				{
					this.mPartyTypeCombo.ValueList.Add(localizationModel.LocalizeString(isHostFemale, "Ui/Caption/Party:Tailgating", new object[0]), PartyPickerDialog.PartyType.kTailgatingParty);
					firstPartyType = ((firstPartyType == -1) ? 65536 : firstPartyType);
				}
				if ((partyTypes & PartyPickerDialog.PartyType.kBonfire) != PartyPickerDialog.PartyType.kNone)
				{
					this.mPartyTypeCombo.ValueList.Add(localizationModel.LocalizeString(isHostFemale, "Ui/Caption/Party:Bonfire", new object[0]), PartyPickerDialog.PartyType.kBonfire);
					firstPartyType = ((firstPartyType == -1) ? 131072 : firstPartyType);
				}
				if ((partyTypes & PartyPickerDialog.PartyType.kVideoGameLANParty) != PartyPickerDialog.PartyType.kNone)
				{
					this.mPartyTypeCombo.ValueList.Add(localizationModel.LocalizeString(isHostFemale, "Ui/Caption/Party:LANParty", new object[0]), PartyPickerDialog.PartyType.kVideoGameLANParty);
					firstPartyType = ((firstPartyType == -1) ? 262144 : firstPartyType);
				}
				if ((partyTypes & PartyPickerDialog.PartyType.kMasqueradeBall) != PartyPickerDialog.PartyType.kNone)
				{
					this.mPartyTypeCombo.ValueList.Add(localizationModel.LocalizeString(isHostFemale, "Ui/Caption/Party:MasqueradeBall", new object[0]), PartyPickerDialog.PartyType.kMasqueradeBall);
					firstPartyType = ((firstPartyType == -1) ? 524288 : firstPartyType);
				}
				if ((partyTypes & PartyPickerDialog.PartyType.kVictoryParty) != PartyPickerDialog.PartyType.kNone)
				{
					this.mPartyTypeCombo.ValueList.Add(localizationModel.LocalizeString(isHostFemale, "Ui/Caption/Party:VictoryParty", new object[0]), PartyPickerDialog.PartyType.kVictoryParty);
					firstPartyType = ((firstPartyType == -1) ? 1048576 : firstPartyType);
				}
				if (firstPartyType != -1)
				{
					this.mResult.PartyType = (PartyPickerDialog.PartyType)firstPartyType;
				}
				// The OK button must be looked up before PopulateClothingCombo, which writes its
				// tooltip and enabled state.
				this.mOkayButton = (this.mModalDialogWindow.GetChildByID(99576785u, true) as Button);
				this.mOkayButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnOkayButtonClick);
				this.mCloseButton = (this.mModalDialogWindow.GetChildByID(99576786u, true) as Button);
				this.mCloseButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnCloseButtonClick);
				this.mDressCodeText = (this.mModalDialogWindow.GetChildByID(100604565u, true) as Text);
				this.mClothingCombo = (this.mModalDialogWindow.GetChildByID(100604561u, true) as ComboBox);
				this.mClothingCombo.SelectionChange += new UIEventHandler<UISelectionChangeEventArgs>(this.OnClothingChange);
				// Builds the dress code list for the type chosen above, which is why this call
				// follows the party-type checks.
				this.PopulateClothingCombo();
				this.mStartTimeText = (this.mModalDialogWindow.GetChildByID(100604566u, true) as Text);
				this.mStartTimeMinutes = (this.mModalDialogWindow.GetChildByID(100604567u, true) as Text);
				this.mStartTimeAm = (this.mModalDialogWindow.GetChildByID(100604568u, true) as Button);
				this.mStartTimeAm.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnAmPmClick);
				this.mStartTimePm = (this.mModalDialogWindow.GetChildByID(100604569u, true) as Button);
				this.mStartTimePm.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnAmPmClick);
				// Twelve-hour range by default, widened below when the player uses a 24-hour
				// clock.
				this.mMinHour = 1;
				this.mMaxHour = 12;
				this.mTextEdit = (this.mModalDialogWindow.GetChildByID(100604560u, true) as TextEdit);
				// CurrentTime is a fractional hour; the cast drops the minutes and two hours are
				// added to suggest a start. At 14.9 this gives 16, 1.1 hours ahead, so the default
				// passes the one-hour notice check.
				int currentHour = (int)Responder.Instance.HudModel.CurrentTime;
				int startHour = (currentHour + 2) % 24;
				this.mbIsTwelveHourClock = Responder.Instance.OptionsModel.TwelveHourClock;
				// On a 24-hour clock the AM and PM buttons are hidden and the range widens. On a
				// twelve-hour clock the suggested hour becomes a display hour: 0 becomes 12 AM, 12
				// stays 12 with PM selected, and 13 to 23 drop by 12 with PM selected.
				if (!this.mbIsTwelveHourClock)
				{
					this.mMinHour = 0;
					this.mMaxHour = 23;
					this.mStartTimeAm.Visible = false;
					this.mStartTimePm.Visible = false;
				}
				else if (startHour == 0)
				{
					startHour = 12;
				}
				else if (startHour == 12)
				{
					this.mStartTimePm.Selected = true;
					this.mModeIsAM = false;
				}
				else if (13 <= startHour && startHour <= 23)
				{
					startHour -= 12;
					this.mStartTimePm.Selected = true;
					this.mModeIsAM = false;
				}
				// ValidateCaption reads mModeIsAM, set just above, to store the matching 24-hour
				// value in Result.Time.
				this.mTextEdit.Caption = EAText.GetTimeString(startHour, -1, -1, false);
				this.ValidateCaption();
				// Typed input is range-checked per change by TextValidate, while the stored time
				// is refreshed only on accept or on a click-driven focus loss.
				this.mTextEdit.TextValidate += new UIEventHandler<UITextValidateEventArgs>(this.TextValidate);
				this.mTextEdit.TextAccept += new UIEventHandler<UITextEditAcceptEventArgs>(this.OnEntryAccepted);
				this.mTextEdit.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(this.OnFocusLost);
				this.mTextEdit.MouseDown += new UIEventHandler<UIMouseEventArgs>(this.OnTimeMouseDown);
				this.mPartyListPanel = (this.mModalDialogWindow.GetChildByID(100604564u, true) as Window);
				this.mFilterLabel = (this.mModalDialogWindow.GetChildByID(100604563u, true) as Text);
				// The filter label starts with the All button's tooltip, matching the kAll filter
				// set earlier.
				Button button = this.mModalDialogWindow.GetChildByID(99576790u, true) as Button;
				button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterClick);
				this.mFilterLabel.Caption = button.TooltipText;
				button = (this.mModalDialogWindow.GetChildByID(99576791u, true) as Button);
				button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterClick);
				button = (this.mModalDialogWindow.GetChildByID(99576792u, true) as Button);
				button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnFilterClick);
				this.mLeftArrow = (this.mModalDialogWindow.GetChildByID(99576788u, true) as Button);
				this.mLeftArrow.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnArrowClick);
				this.mRightArrow = (this.mModalDialogWindow.GetChildByID(99576789u, true) as Button);
				this.mRightArrow.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnArrowClick);
				this.mInviteesTable = (this.mModalDialogWindow.GetChildByID(99576784u, true) as TableContainer);
				this.mInviteesTable.ItemDoubleClicked += new TableContainer.ItemGridItemClickedEventHandler(this.OnGridDoubleClicked);
				this.mInviteesTable.SelectionChanged += new UIEventHandler<UISelectionChangeEventArgs>(this.OnSelectionChanged);
				this.mSourceTable = (this.mModalDialogWindow.GetChildByID(99576787u, true) as TableContainer);
				this.mSourceTable.ItemDoubleClicked += new TableContainer.ItemGridItemClickedEventHandler(this.OnGridDoubleClicked);
				this.mSourceTable.SelectionChanged += new UIEventHandler<UISelectionChangeEventArgs>(this.OnSelectionChanged);
				// The source table is filled last, once the filter, arrows and sim list exist, and
				// the OK button is made the selected control.
				this.mModalDialogWindow.CenterInParent();
				this.mSourceTable.Flush();
				this.RepopulateSourceTable();
				this.mModalDialogWindow.Visible = true;
				this.SelectedID = 99576785u;
			}
		}
		/// <summary>
		/// Clears both tables as the dialog ends and always lets it end.
		/// </summary>
		protected override bool OnEnd(uint endID)
		{
			this.mSourceTable.Clear();
			this.mInviteesTable.Clear();
			return true;
		}
		/// <summary>
		/// Rebuilds the source table from mSims under the current filter and party type. The first
		/// visible row is read before clearing and scrolled back to afterwards, so a rebuild does
		/// not jump the list to the top.
		/// </summary>
		private void RepopulateSourceTable()
		{
			int firstVisibleRow = -1;
			int firstVisibleColumn = -1;
			this.mSourceTable.GetFirstVisibleCell(ref firstVisibleColumn, ref firstVisibleRow);
			this.mSourceTable.Clear();
			foreach (PhoneSimPicker.SimPickerInfo simInfo in this.mSims)
			{
				ISimDescription simDescription = simInfo.SimDescription as ISimDescription;
				// Age rule per party type: child slumber parties take children only; teen and teen
				// slumber parties take teens only; the adult types take young adults and above;
				// bonfires and LAN parties take children and above. Other types accept every age.
				bool ageAllowed = true;
				switch (this.Result.mPartyType)
				{
				case PartyPickerDialog.PartyType.kChildSlumberParty:
					ageAllowed = simDescription.Child;
					break;
				case PartyPickerDialog.PartyType.kTeenSlumberParty:
				case PartyPickerDialog.PartyType.kTeenParty:
					ageAllowed = simDescription.Teen;
					break;
				case PartyPickerDialog.PartyType.kBachelorParty:
				case PartyPickerDialog.PartyType.kJuiceKeggerParty:
				case PartyPickerDialog.PartyType.kTailgatingParty:
				case PartyPickerDialog.PartyType.kMasqueradeBall:
				case PartyPickerDialog.PartyType.kVictoryParty:
					ageAllowed = simDescription.YoungAdultOrAbove;
					break;
				case PartyPickerDialog.PartyType.kBonfire:
				case PartyPickerDialog.PartyType.kVideoGameLANParty:
					ageAllowed = simDescription.ChildOrAbove;
					break;
				}
				// The filter hides sims, while the age rule only disables their rows, so an
				// unsuitable sim stays visible but cannot be invited.
				if ((this.mFilter != PartyPickerDialog.FilterType.kCoworkers || simInfo.CoWorker) && (this.mFilter != PartyPickerDialog.FilterType.kFriends || simInfo.Friend))
				{
					TableRow tableRow = this.mSourceTable.CreateRow();
					PartyPickerDialog.PartyPickerRowController rowController = new PartyPickerDialog.PartyPickerRowController(tableRow, this.mSourceTable, simInfo);
					tableRow.RowController = rowController;
					rowController.Enabled = ageAllowed;
					this.mSourceTable.AddRow(tableRow);
				}
			}
			// The old selection no longer matches the rebuilt rows, so the selection and the right
			// arrow are reset.
			this.mSourceTable.ClearSelection();
			this.mRightArrow.Enabled = false;
			this.mSourceTable.Flush();
			this.mSourceTable.ScrollRowToTop(firstVisibleRow);
		}
		/// <summary>
		/// Rebuilds the invitee table and recounts children. Invitees who fail the age rule for the
		/// current type, the same rule as in RepopulateSourceTable, go back to mSims instead of
		/// being shown. They leave mInvitees only after the loop, because removing from a List
		/// during its foreach throws InvalidOperationException. Ends with ValidateParty, since
		/// guest and child counts may have changed.
		/// </summary>
		private void RepopulateTargetTable()
		{
			this.mInviteesTable.Clear();
			this.mNumChildrenInvited = 0;
			List<PhoneSimPicker.SimPickerInfo> removedInvitees = new List<PhoneSimPicker.SimPickerInfo>();
			foreach (PhoneSimPicker.SimPickerInfo simInfo in this.mInvitees)
			{
				ISimDescription simDescription = simInfo.SimDescription as ISimDescription;
				bool ageAllowed = true;
				switch (this.Result.mPartyType)
				{
				case PartyPickerDialog.PartyType.kChildSlumberParty:
					ageAllowed = simDescription.Child;
					break;
				case PartyPickerDialog.PartyType.kTeenSlumberParty:
				case PartyPickerDialog.PartyType.kTeenParty:
					ageAllowed = simDescription.Teen;
					break;
				case PartyPickerDialog.PartyType.kBachelorParty:
				case PartyPickerDialog.PartyType.kJuiceKeggerParty:
				case PartyPickerDialog.PartyType.kTailgatingParty:
				case PartyPickerDialog.PartyType.kMasqueradeBall:
				case PartyPickerDialog.PartyType.kVictoryParty:
					ageAllowed = simDescription.YoungAdultOrAbove;
					break;
				case PartyPickerDialog.PartyType.kBonfire:
				case PartyPickerDialog.PartyType.kVideoGameLANParty:
					ageAllowed = simDescription.ChildOrAbove;
					break;
				}
				if (!ageAllowed)
				{
					removedInvitees.Add(simInfo);
					this.mSims.Add(simInfo);
				}
				else
				{
					TableRow tableRow = this.mInviteesTable.CreateRow();
					PartyPickerDialog.PartyPickerRowController rowController = new PartyPickerDialog.PartyPickerRowController(tableRow, this.mInviteesTable, simInfo);
					tableRow.RowController = rowController;
					this.mInviteesTable.AddRow(tableRow);
					// Children count toward the curfew check in UpdateOkButton.
					if (simDescription != null && simDescription.ChildOrBelow)
					{
						this.mNumChildrenInvited++;
					}
				}
			}
			foreach (PhoneSimPicker.SimPickerInfo simInfo in removedInvitees)
			{
				this.mInvitees.Remove(simInfo);
			}
			this.ValidateParty();
		}
		/// <summary>
		/// Rebuilds the dress code list. With no forced dress code, or for a bachelor party even
		/// when one is forced, the player chooses. A None entry appears only while nothing has been
		/// chosen, followed by the options that fit the party type. Otherwise only the forced
		/// option is listed, and forced values other than casual, swimwear and formal add no entry.
		/// </summary>
		private void PopulateClothingCombo()
		{
			this.mClothingCombo.ValueList.Clear();
			ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
			if (this.mRestrictClothingTypeTo == PartyPickerDialog.ClothingType.kNone || this.mResult.mPartyType == PartyPickerDialog.PartyType.kBachelorParty)
			{
				if (this.mResult.mClothingType == PartyPickerDialog.ClothingType.kNone)
				{
					this.mClothingCombo.ValueList.Add(localizationModel.LocalizeString("Ui/Caption/Party:None", new object[0]), PartyPickerDialog.ClothingType.kNone);
				}
				switch (this.mResult.mPartyType)
				{
				case PartyPickerDialog.PartyType.kChildSlumberParty:
				case PartyPickerDialog.PartyType.kTeenSlumberParty:
					this.mClothingCombo.ValueList.Add(localizationModel.LocalizeString("Ui/Caption/Party:Pajamas", new object[0]), PartyPickerDialog.ClothingType.kCasual);
					break;
				case PartyPickerDialog.PartyType.kBachelorParty:
					this.mClothingCombo.ValueList.Add(localizationModel.LocalizeString("Ui/Caption/Party:RandomClothing", new object[0]), PartyPickerDialog.ClothingType.kRandom);
					break;
				case PartyPickerDialog.PartyType.kPoolParty:
					this.mClothingCombo.ValueList.Add(localizationModel.LocalizeString("Ui/Caption/Party:Swim", new object[0]), PartyPickerDialog.ClothingType.kSwimwear);
					break;
				case PartyPickerDialog.PartyType.kCostumeParty:
					this.mClothingCombo.ValueList.Add(localizationModel.LocalizeString("Ui/Caption/Party:Costume", new object[0]), PartyPickerDialog.ClothingType.kCostumes);
					break;
				default:
					this.mClothingCombo.ValueList.Add(localizationModel.LocalizeString("Ui/Caption/Party:Casual", new object[0]), PartyPickerDialog.ClothingType.kCasual);
					this.mClothingCombo.ValueList.Add(localizationModel.LocalizeString("Ui/Caption/Party:FormalAttire", new object[0]), PartyPickerDialog.ClothingType.kFormal);
					this.mClothingCombo.ValueList.Add(localizationModel.LocalizeString("Ui/Caption/Party:Swim", new object[0]), PartyPickerDialog.ClothingType.kSwimwear);
					break;
				}
				// Reselects the entry whose tag equals the current choice, so a rebuild keeps the
				// player's pick. After Formal is picked from None, Casual, Formal, Swim, the list
				// becomes Casual, Formal, Swim and index 1 is selected again.
				int count = this.mClothingCombo.ValueList.Count;
				for (int i = 0; i < count; i++)
				{
					if (this.mResult.mClothingType == (PartyPickerDialog.ClothingType)this.mClothingCombo.EntryTags[i])
					{
						this.mClothingCombo.CurrentSelection = (uint)i;
						break;
					}
				}
				// In this branch OK is always disabled here; ValidateParty, run by the later
				// handlers, turns it back on once everything is valid.
				this.mOkayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Party:InvalidClothingType", new object[0]);
				this.mOkayButton.Enabled = false;
			}
			else
			{
				switch (this.mRestrictClothingTypeTo)
				{
				case PartyPickerDialog.ClothingType.kCasual:
					this.mClothingCombo.ValueList.Add(localizationModel.LocalizeString("Ui/Caption/Party:Casual", new object[0]), PartyPickerDialog.ClothingType.kCasual);
					break;
				case PartyPickerDialog.ClothingType.kSwimwear:
					this.mClothingCombo.ValueList.Add(localizationModel.LocalizeString("Ui/Caption/Party:Swim", new object[0]), PartyPickerDialog.ClothingType.kSwimwear);
					break;
				case PartyPickerDialog.ClothingType.kFormal:
					this.mClothingCombo.ValueList.Add(localizationModel.LocalizeString("Ui/Caption/Party:FormalAttire", new object[0]), PartyPickerDialog.ClothingType.kFormal);
					break;
				}
			}
			// A list of exactly two can only be None plus one real option, as at a slumber party,
			// so index 1 preselects that option.
			if (this.mClothingCombo.ValueList.Count == 2)
			{
				this.mClothingCombo.CurrentSelection = 1u;
			}
		}
		/// <summary>
		/// Parses the text box as an hour, rewrites it through EAText.GetTimeString so it shows in
		/// the game's time format, and stores the 24-hour value in Result.Time. Empty or
		/// non-numeric text sets Result.Time to -1, which ValidateParty reports as an invalid time.
		/// No range check happens here, because TextValidate does that while typing.
		/// </summary>
		private void ValidateCaption()
		{
			int hour;
			if (this.mTextEdit.Caption.Length > 0 && int.TryParse(this.mTextEdit.Caption, out hour))
			{
				string timeString = EAText.GetTimeString(hour, -1, -1, false);
				this.mTextEdit.Caption = timeString.Trim();
				this.Result.Time = this.Convert12HourTo24Hour(hour);
				return;
			}
			this.Result.Time = -1;
		}
		/// <summary>
		/// On a twelve-hour clock, PM hours below 12 gain 12, and 12 AM gains 12 to reach 24, which
		/// the modulo turns into 0: 3 PM gives 15, 12 PM stays 12, 12 AM gives 0. On a 24-hour
		/// clock only the modulo applies, so 23 stays 23.
		/// </summary>
		private int Convert12HourTo24Hour(int number)
		{
			int hour = number;
			if (this.mbIsTwelveHourClock && ((!this.mModeIsAM && number < 12) || (this.mModeIsAM && number == 12)))
			{
				hour += 12;
			}
			return hour %= 24;
		}
		/// <summary>
		/// Checks each proposed change of the time box and sets OK's state from it. Empty text and
		/// 0 are let through but disable OK, so the player can clear the box and retype.
		/// Non-numbers and numbers outside mMinHour to mMaxHour are rejected, while an in-range
		/// number leaves TextValidated as the event supplied it. Result.Time is not written here.
		/// </summary>
		private void TextValidate(WindowBase sender, UITextValidateEventArgs eventArgs)
		{
			int hour = 0;
			if (eventArgs.TextChange.Length == 0)
			{
				eventArgs.TextValidated = true;
				this.mOkayButton.Enabled = false;
				return;
			}
			if (!int.TryParse(eventArgs.TextChange, out hour))
			{
				eventArgs.TextValidated = false;
			}
			else
			{
				// The first typed digit also reveals the guest panel.
				if (!this.mPartyListPanel.Visible)
				{
					this.mPartyListPanel.Visible = true;
					this.RepopulateSourceTable();
				}
				if (hour == 0)
				{
					eventArgs.TextValidated = true;
					this.mOkayButton.Enabled = false;
					return;
				}
				if (hour < this.mMinHour)
				{
					eventArgs.TextValidated = false;
				}
				else if (hour > this.mMaxHour)
				{
					eventArgs.TextValidated = false;
				}
			}
			// Repeats the first two checks of ValidateParty, then uses the hour just typed rather
			// than Result.Time, because Result.Time is refreshed only when the entry is accepted.
			if (eventArgs.TextValidated)
			{
				if (this.mResult.ClothingType == PartyPickerDialog.ClothingType.kNone)
				{
					this.mOkayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Party:InvalidClothingType", new object[0]);
					this.mOkayButton.Enabled = false;
					return;
				}
				if (this.mInvitees.Count < 1)
				{
					this.mOkayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Party:InvalidNumberOfGuests", new object[0]);
					this.mOkayButton.Enabled = false;
					return;
				}
				int time = this.Convert12HourTo24Hour(hour);
				this.UpdateOkButton(time);
			}
		}
		/// <summary>
		/// Runs the checks in a fixed order: dress code, at least one guest, a parsed time, then
		/// the time rules in UpdateOkButton. It stops at the first failure, so OK's tooltip names
		/// that problem.
		/// </summary>
		private void ValidateParty()
		{
			if (this.mResult.ClothingType == PartyPickerDialog.ClothingType.kNone)
			{
				this.mOkayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Party:InvalidClothingType", new object[0]);
				this.mOkayButton.Enabled = false;
				return;
			}
			if (this.mInvitees.Count < 1)
			{
				this.mOkayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Party:InvalidNumberOfGuests", new object[0]);
				this.mOkayButton.Enabled = false;
				return;
			}
			if (this.mResult.Time < 0)
			{
				this.mOkayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Party:InvalidTime", new object[0]);
				this.mOkayButton.Enabled = false;
				return;
			}
			this.UpdateOkButton(this.mResult.Time);
		}
		private void UpdateOkButton(int time)
		{
			float hoursOfNotice;
			// isSlumberParty marks the two slumber types. hasOwnHours adds the teen party, and these types use
			// their own allowed-hour windows instead of the general blocked window.
			bool isSlumberParty = this.Result.mPartyType == PartyPickerDialog.PartyType.kTeenSlumberParty || this.Result.mPartyType == PartyPickerDialog.PartyType.kChildSlumberParty;
			bool hasOwnHours = isSlumberParty || this.Result.mPartyType == PartyPickerDialog.PartyType.kTeenParty;
			// hoursOfNotice is the forward distance from now to the chosen hour, wrapping past
			// midnight. At 20.5 with a start of 8 it is 24 - 12.5 = 11.5, and at 10.5 with a start
			// of 11 it is 0.5. A start equal to the current hour gives 0, not 24.
			float currentTime = Responder.Instance.HudModel.CurrentTime;
			if (currentTime > (float)time)
			{
				hoursOfNotice = 24f - (currentTime - (float)time);
			}
			else
			{
				hoursOfNotice = (float)time - currentTime;
			}
			// Venue hours are checked first, before the type-specific windows. A start before
			// opening reports invalid time and any other outside hour reports too late; with a 9
			// to 17 venue, 8 gives the first message and 20 the second.
			if (this.mVenueOpenTime != -1f && this.mVenueCloseTime != -1f && !this.IsTimeBetweenTimes((float)time, this.mVenueOpenTime, this.mVenueCloseTime))
			{
				if ((float)time < this.mVenueOpenTime)
				{
					this.mOkayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Party:InvalidTime", new object[0]);
				}
				else
				{
					this.mOkayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Party:InvalidTimeTooLate", new object[0]);
				}
				this.mOkayButton.Enabled = false;
				return;
			}
			// Slumber and teen parties pass only when the hour lies in the allowed range between
			// their tunables, so with 18 and 23 a start at 17 is refused and 23 is accepted. The
			// tooltip receives the two bounds as arguments.
			if (isSlumberParty)
			{
				if (!this.IsTimeBetweenTimes((float)time, (float)PartyPickerDialog.kMaxTimeForSlumberPartyNotPartyAllowed, (float)PartyPickerDialog.kMinTimeForSlumberPartyNotPartyAllowed))
				{
					this.mOkayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Party:InvalidTimeWithTimes", new object[]
					{
						(float)PartyPickerDialog.kMaxTimeForSlumberPartyNotPartyAllowed,
						(float)PartyPickerDialog.kMinTimeForSlumberPartyNotPartyAllowed
					});
					this.mOkayButton.Enabled = false;
					return;
				}
			}
			else if (this.Result.mPartyType == PartyPickerDialog.PartyType.kTeenParty)
			{
				if (!this.IsTimeBetweenTimes((float)time, (float)PartyPickerDialog.kMaxTimeForTeenPartyNotPartyAllowed, (float)PartyPickerDialog.kMinTimeForTeenPartyNotPartyAllowed))
				{
					this.mOkayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Party:InvalidTimeWithTimes", new object[]
					{
						(float)PartyPickerDialog.kMaxTimeForTeenPartyNotPartyAllowed,
						(float)PartyPickerDialog.kMinTimeForTeenPartyNotPartyAllowed
					});
					this.mOkayButton.Enabled = false;
					return;
				}
			}
			else
			{
				// The general blocked window runs from kMinTimeNotPartyAllowed to
				// kMaxTimeNotPartyAllowed and may wrap midnight. With 22 and 8 the second branch
				// applies: 22..23 reports too late and 0..8 reports invalid time. If the two
				// tunables are equal, neither branch fires, so no hours are blocked. hasOwnHours is
				// always false here, because slumber and teen parties returned or passed through
				// the branches above.
				if (!hasOwnHours && PartyPickerDialog.kMinTimeNotPartyAllowed < PartyPickerDialog.kMaxTimeNotPartyAllowed && (time >= PartyPickerDialog.kMinTimeNotPartyAllowed && time <= PartyPickerDialog.kMaxTimeNotPartyAllowed))
				{
					this.mOkayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Party:InvalidTime", new object[0]);
					this.mOkayButton.Enabled = false;
					return;
				}
				if (!hasOwnHours && PartyPickerDialog.kMinTimeNotPartyAllowed > PartyPickerDialog.kMaxTimeNotPartyAllowed && (time >= PartyPickerDialog.kMinTimeNotPartyAllowed || time <= PartyPickerDialog.kMaxTimeNotPartyAllowed))
				{
					if (time <= PartyPickerDialog.kMaxTimeNotPartyAllowed)
					{
						this.mOkayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Party:InvalidTime", new object[0]);
					}
					else
					{
						this.mOkayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Party:InvalidTimeTooLate", new object[0]);
					}
					this.mOkayButton.Enabled = false;
					return;
				}
			}
			// At least one hour of notice is required for every party type.
			if (hoursOfNotice < 1f)
			{
				this.mOkayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Party:NotEnoughNotice", new object[0]);
				this.mOkayButton.Enabled = false;
				return;
			}
			// When any child is invited to a party that is not a slumber party, hours at or after
			// mCurfewStart and at or before mCurfewEnd are refused. With a curfew of 22 to 6, a
			// start at 23 or 5 is refused and 12 passes.
			if (!isSlumberParty && this.mNumChildrenInvited > 0 && (this.mCurfewStart <= (float)time || (float)time <= this.mCurfewEnd))
			{
				this.mOkayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Party:PassedCurfew", new object[0]);
				this.mOkayButton.Enabled = false;
				return;
			}
			// Only an hour that passed every check above enables OK.
			this.mOkayButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Accept", new object[0]);
			this.mOkayButton.Enabled = true;
		}
		/// <summary>
		/// Inclusive hour-range test that wraps midnight when startHour is not below endHour.
		/// IsTimeBetweenTimes(1, 20, 2) is true and IsTimeBetweenTimes(10, 20, 2) is false; equal
		/// bounds take the wrapping branch and match every hour.
		/// </summary>
		public bool IsTimeBetweenTimes(float betweenHour, float startHour, float endHour)
		{
			if (startHour < endHour)
			{
				return betweenHour >= startHour && betweenHour <= endHour;
			}
			return betweenHour >= startHour || betweenHour <= endHour;
		}
		/// <summary>
		/// The left arrow moves the selected invitee back to the source list, and the right arrow
		/// moves the selected source sim to the invitees. Neither the guest cap nor the row's age
		/// state is checked here; the right arrow is enabled only by OnSelectionChanged, which
		/// checks both. Both tables are then rebuilt from the updated lists, and the arrows stay
		/// disabled until a new selection is made.
		/// </summary>
		private void OnArrowClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (sender.ID == 99576788u)
			{
				TableRow row = this.mInviteesTable.GetRow(this.mInviteesTable.SelectedItem);
				PartyPickerDialog.PartyPickerRowController partyPickerRowController = row.RowController as PartyPickerDialog.PartyPickerRowController;
				PhoneSimPicker.SimPickerInfo info = partyPickerRowController.Info;
				this.mInvitees.Remove(info);
				this.mSims.Add(info);
			}
			else
			{
				TableRow row2 = this.mSourceTable.GetRow(this.mSourceTable.SelectedItem);
				PartyPickerDialog.PartyPickerRowController partyPickerRowController2 = row2.RowController as PartyPickerDialog.PartyPickerRowController;
				PhoneSimPicker.SimPickerInfo info2 = partyPickerRowController2.Info;
				this.mSims.Remove(info2);
				this.mInvitees.Add(info2);
			}
			// UpdateSourceAvailability reads mInvitees.Count, so it must run after the lists are
			// updated.
			this.UpdateSourceAvailability();
			this.mLeftArrow.Enabled = false;
			this.mRightArrow.Enabled = false;
			this.RepopulateSourceTable();
			this.RepopulateTargetTable();
			this.ValidateParty();
		}
		/// <summary>
		/// Clicking the mode that is not current shifts a stored time by 12 hours, so 3 becomes 15
		/// and 15 becomes 3. A click on the already-active button changes nothing. With no valid
		/// time (-1) only the mode flag is toggled.
		/// </summary>
		private void OnAmPmClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if ((sender.ID == 100604569u && this.mModeIsAM) || (sender.ID == 100604568u && !this.mModeIsAM))
			{
				if (this.mResult.Time >= 0)
				{
					this.mResult.mTime = (this.mResult.mTime + 12) % 24;
					this.ValidateParty();
				}
				this.mModeIsAM = !this.mModeIsAM;
			}
			if (!this.mPartyListPanel.Visible)
			{
				this.RepopulateSourceTable();
				this.mPartyListPanel.Visible = true;
			}
		}
		/// <summary>
		/// Clicking an enabled time box also reveals the guest panel, refilling the source table
		/// first.
		/// </summary>
		private void OnTimeMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (sender.Enabled && !this.mPartyListPanel.Visible)
			{
				this.RepopulateSourceTable();
				this.mPartyListPanel.Visible = true;
			}
		}
		/// <summary>
		/// Double-click shortcut for the arrows. A sim double-clicked in the invitee table always
		/// goes back, while one in the source table is invited only if its row is enabled and the
		/// invitee table holds fewer than mMaxGuests rows. When no move happens, nothing is rebuilt
		/// and no sound plays.
		/// </summary>
		private void OnGridDoubleClicked(TableContainer sender, TableRow row)
		{
			bool moved = false;
			if (sender.ID == 99576784u)
			{
				PartyPickerDialog.PartyPickerRowController partyPickerRowController = row.RowController as PartyPickerDialog.PartyPickerRowController;
				PhoneSimPicker.SimPickerInfo info = partyPickerRowController.Info;
				this.mInvitees.Remove(info);
				this.mSims.Add(info);
				moved = true;
			}
			else if (this.mInviteesTable.NumberRows < this.mMaxGuests)
			{
				PartyPickerDialog.PartyPickerRowController partyPickerRowController2 = row.RowController as PartyPickerDialog.PartyPickerRowController;
				if (partyPickerRowController2.Enabled)
				{
					PhoneSimPicker.SimPickerInfo info2 = partyPickerRowController2.Info;
					this.mSims.Remove(info2);
					this.mInvitees.Add(info2);
					moved = true;
				}
			}
			if (moved)
			{
				Audio.StartSound("ui_panel_shift");
				this.mLeftArrow.Enabled = false;
				this.mRightArrow.Enabled = false;
				this.UpdateSourceAvailability();
				this.RepopulateSourceTable();
				this.RepopulateTargetTable();
				this.ValidateParty();
			}
		}
		/// <summary>
		/// Clearing mResult makes Show return null; both buttons end the dialog with the same ID.
		/// </summary>
		private void OnCloseButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			this.mResult = null;
			eventArgs.Handled = true;
			this.EndDialog(0u);
		}
		/// <summary>
		/// Copies the invitees' SimDescription objects into SimList in invite order; the other
		/// result fields were kept up to date while the dialog ran.
		/// </summary>
		private void OnOkayButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			this.mResult.SimList = new List<object>();
			foreach (PhoneSimPicker.SimPickerInfo simInfo in this.mInvitees)
			{
				this.mResult.SimList.Add(simInfo.SimDescription);
			}
			eventArgs.Handled = true;
			this.EndDialog(0u);
		}
		/// <summary>
		/// ValidateCaption must run first, since ValidateParty reads the Result.Time it stores.
		/// </summary>
		private void OnEntryAccepted(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
		{
			this.ValidateCaption();
			this.ValidateParty();
		}
		/// <summary>
		/// Only a focus loss caused by a click refreshes the time; other focus changes leave the
		/// stored time and OK's state untouched.
		/// </summary>
		private void OnFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			if (eventArgs.InputContext == InputContext.kClicked)
			{
				this.ValidateCaption();
				this.ValidateParty();
			}
		}
		/// <summary>
		/// Stores the new type from the combo entry's tag, resets the dress code to the forced
		/// value and rebuilds the dialog for that type. The invitee table is rebuilt before the
		/// source table, so guests dropped for the wrong age are already back in mSims when the
		/// source table is drawn.
		/// </summary>
		private void OnTypeChange(WindowBase sender, UISelectionChangeEventArgs eventArgs)
		{
			ComboBox comboBox = sender as ComboBox;
			if (comboBox != null)
			{
				this.mResult.PartyType = (PartyPickerDialog.PartyType)comboBox.EntryTags[(int)eventArgs.NewIndex];
			}
			// A kNone tag only disables OK, and none of the entries added by the constructor
			// carries it.
			if (this.mResult.mPartyType != PartyPickerDialog.PartyType.kNone)
			{
				this.mClothingCombo.Enabled = true;
				this.mDressCodeText.TextColor = new Color(kEnabledColor);
				this.mResult.ClothingType = this.mRestrictClothingTypeTo;
				this.PopulateClothingCombo();
				this.RepopulateTargetTable();
				this.RepopulateSourceTable();
				this.UpdateSourceAvailability();
				this.ValidateParty();
				eventArgs.Handled = true;
				return;
			}
			this.mOkayButton.Enabled = false;
		}
		/// <summary>
		/// Shows the clicked button's tooltip as the filter name and refills the source table; the
		/// invitees are unaffected.
		/// </summary>
		private void OnFilterClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			this.mFilterLabel.Caption = sender.TooltipText;
			switch ((PartyPickerDialog.ControlIds)sender.ID)
			{
			case PartyPickerDialog.ControlIds.kAllFilter:
				this.mFilter = PartyPickerDialog.FilterType.kAll;
				break;
			case PartyPickerDialog.ControlIds.kFriendsFilter:
				this.mFilter = PartyPickerDialog.FilterType.kFriends;
				break;
			case PartyPickerDialog.ControlIds.kCoworkerFilter:
				this.mFilter = PartyPickerDialog.FilterType.kCoworkers;
				break;
			}
			this.RepopulateSourceTable();
			eventArgs.Handled = true;
		}
		/// <summary>
		/// Stores the picked dress code from the entry's tag. A real choice enables the time box
		/// and its labels, then rebuilds the list, which drops the None entry and reselects the
		/// pick, and revalidates. Picking None changes nothing else.
		/// </summary>
		private void OnClothingChange(WindowBase sender, UISelectionChangeEventArgs eventArgs)
		{
			ComboBox comboBox = sender as ComboBox;
			if (comboBox != null)
			{
				this.mResult.ClothingType = (PartyPickerDialog.ClothingType)comboBox.EntryTags[(int)eventArgs.NewIndex];
			}
			if (this.mResult.ClothingType != PartyPickerDialog.ClothingType.kNone)
			{
				this.mTextEdit.Enabled = true;
				this.mStartTimeText.TextColor = new Color(kEnabledColor);
				this.mStartTimeMinutes.TextColor = new Color(kEnabledColor);
				this.PopulateClothingCombo();
				this.ValidateParty();
			}
		}
		/// <summary>
		/// Keeps the arrows in step with the selections. The left arrow needs any selected invitee
		/// row. The right arrow needs a selected, enabled source row while the invitee table is
		/// below the guest cap; if the selected index has no row, the right arrow keeps its state.
		/// </summary>
		private void OnSelectionChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
		{
			if (sender == this.mInviteesTable)
			{
				if (this.mInviteesTable.SelectedItem >= 0 && this.mInviteesTable.GetRow(this.mInviteesTable.SelectedItem) != null)
				{
					this.mLeftArrow.Enabled = true;
					return;
				}
				this.mLeftArrow.Enabled = false;
				return;
			}
			else
			{
				if (this.mSourceTable.SelectedItem >= 0 && this.mInviteesTable.NumberRows < this.mMaxGuests)
				{
					TableRow row = this.mSourceTable.GetRow(this.mSourceTable.SelectedItem);
					if (row != null)
					{
						PartyPickerDialog.PartyPickerRowController partyPickerRowController = row.RowController as PartyPickerDialog.PartyPickerRowController;
						if (partyPickerRowController != null && partyPickerRowController.Enabled)
						{
							this.mRightArrow.Enabled = true;
						}
						else
						{
							this.mRightArrow.Enabled = false;
						}
					}
					return;
				}
				this.mRightArrow.Enabled = false;
				return;
			}
		}
		/// <summary>
		/// At the guest cap the overlay over the source list is shown and the right arrow's tooltip
		/// explains the limit; below the cap the overlay is hidden. With the default cap of 10, the
		/// tenth invite shows the overlay.
		/// </summary>
		private void UpdateSourceAvailability()
		{
			if (this.mInvitees.Count < this.mMaxGuests)
			{
				this.mDisableSourceWin.Visible = false;
				this.mRightArrow.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Global:Add", new object[0]);
				return;
			}
			this.mDisableSourceWin.Visible = true;
			this.mRightArrow.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Party:MaxGuest", new object[0]);
		}
		/// <summary>
		/// Entry point: builds the dialog, runs it modally with the simulator paused, and returns
		/// the PartyInfo on OK or null on cancel. The finally block disposes the dialog even when
		/// StartModal throws.
		/// </summary>
		public static PartyPickerDialog.PartyInfo Show(PartyPickerDialog.PartyType partyTypes, List<PhoneSimPicker.SimPickerInfo> sims, ThumbnailKey simThumb, bool isPartyAtHome, float curfewStart, float curfewEnd, float venueOpenTime, float venueCloseTime, PartyPickerDialog.ClothingType restrictClothingTypeTo, bool isHostFemale)
		{
			PartyPickerDialog partyPickerDialog = new PartyPickerDialog(partyTypes, sims, simThumb, isPartyAtHome, curfewStart, curfewEnd, venueOpenTime, venueCloseTime, restrictClothingTypeTo, isHostFemale);
			PartyPickerDialog.PartyInfo result;
			try
			{
				partyPickerDialog.StartModal();
				if (partyPickerDialog.Result == null)
				{
					result = null;
				}
				else
				{
					result = partyPickerDialog.Result;
				}
			}
			finally
			{
				if (partyPickerDialog != null)
				{
					((IDisposable)partyPickerDialog).Dispose();
				}
			}
			return result;
		}
	}
}
