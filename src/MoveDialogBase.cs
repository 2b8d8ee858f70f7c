/*
 * Runs a modal dialog in which Sims are moved between two households, a source side and a target
 * side, backed by an IMovingModel. The constructor builds one SideInfo per side from the loaded
 * layout and fills it from the model. Each side's sim dictionary is then edited directly by the
 * arrow and double-click handlers. Almost every handler pushes a choice to the model, refreshes
 * funds, and then calls PopulateGrids or Validate. Validate decides which panels show and whether
 * Accept is enabled. Subclasses supply InitSideInfo, UpdateLotName and IsGameEntry, and Restart
 * re-enters the dialog with a new target lot.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.UI;
using Sims3.SimIFace.Enums;
using Button = Sims3.UI.Button;

namespace Sims3.UI
{
    /// <summary>
    /// Both sides share one layout. Target-side controls differ from source-side controls only by
    /// the kTargetFlag bit in their IDs, so every sided lookup goes through GetSidedID.
    /// </summary>
    public abstract class MoveDialogBase : ModalDialog
    {
        protected const string kLayoutName = "MovingDialog";
        protected const int kWinExportID = 2;
        /// <summary>
        /// A target-side control ID is the source ID with this bit set. For example, kHouseholdName
        /// is 17 on the source side and 17 | 0x100 = 273 on the target side.
        /// </summary>
        protected const uint kTargetFlag = 0x100;
        /// <summary>
        /// Fill colour applied by AddItemGridItem to rows of Sims that cannot be transferred.
        /// </summary>
        private uint kDisabledColor = 0xFFA0A0A0;

        /// <summary>
        /// Values are source-side IDs. The arrows, the Accept button and kBinSellFurniture are
        /// looked up with their raw ID; the rest go through GetSidedID.
        /// </summary>
        protected enum ControlID : uint
        {
            kCancelButtonID = 2u,
            kAcceptButtonID = 3u,
            kLeftArrow = 4u,
            kRightArrow = 5u,
            kTitleText = 6u,
            kActiveButton = 16u,
            kHouseholdName = 17u,
            kHouseholdFunds = 18u,
            kHouseholdNameTextEdit = 19u,
            kHouseholdDescriptionButton = 20u,
            kWorthPanel = 21u,
            kWorthText = 22u,
            kLotName = 23u,
            kLotThumb = 24u,
            kSimListGrid = 25u,
            kStatusPanel = 26u,
            kSelectGameBin = 27u,
            kSelectLot = 28u,
            kSelector = 29u,
            kSellPanel = 30u,
            kHomeCheck = 31u,
            kPackfurniture = 32u,
            kSellFurniture = 33u,
            kMovePanel = 34u,
            kMoveAwayCheck = 35u,
            kMoveAutomatic = 36u,
            kMoveTempBin = 37u,
            kDescriptionPanel = 38u,
            kHouseholdPanel = 39u,
            kDescription = 40u,
            kNoneSelected = 41u,
            kNamePanel = 48u,
            kNoLotText = 49u,
            kNoLotX = 50u,
            kSelectPort = 51u,
            kSourceHouseHoldName = 52u,
            kBinSellFurniture = 545u,
        }

        /// <summary>
        /// The loops in the constructor and PopulateGrids step from Source while (int)side &lt;= 1,
        /// so these two values must stay 0 and 1 in this order.
        /// </summary>
        protected enum Side
        {
            Source,
            Target
        }

        /// <summary>
        /// mResult is set to Running when the layout loads; no other value is assigned in this
        /// class.
        /// </summary>
        public enum Result
        {
            Cancelled,
            Accepted,
            Running,
            LotSelect,
            HouseSelect,
            LotAndHouseSelect,
            PortSelect
        }

        /// <summary>
        /// Holds one side's control references plus its current member list. The constructor
        /// creates exactly two, keyed by Side in mSideInfo.
        /// </summary>
        protected class SideInfo
        {
            public Side mSide;
            public Button mActiveButton;
            public Button mSellHouseButton;
            public Button mPackFurnitureButton;
            public Button mSellFurnitureButton;
            public Button mMoveButton;
            public Button mAutoMoveButton;
            public Button mMoveToBinButton;
            public Button mBinButton;
            public Button mSelectLotButton;
            public Button mSelectPortButton; 
            public Text mHouseholdText;
            public Text mFundsText;
            public Text mLotName;
            public Text mLotWorth;
            public Text mSourceHouseHoldName;
            public TextEdit mNameEdit;
            public TextEdit mDescription;
            public ItemGrid mSimsList;
            public Window mInvalidWin;
            public Window mDescriptionPanel;
            public Window mLotInfoPanel;
            public Window mLotThumb;
            public Window mLotWorthPanel;
            public Window mPickerPanel;
            public Window mSellPanel;
            public Window mMovePanel;
            public WindowBase mNoneSelected;
            public WindowBase mNoneSelectedText;
            public WindowBase mNoneSelectedX;

            /// <summary>
            /// Maps each Sim shown on this side to whether it may be transferred. A false value
            /// makes its grid row disabled, and the arrow and double-click handlers ignore it. Sims
            /// moved in are always added with true.
            /// </summary>
            public Dictionary<ISimDescription, bool> mSims;
        }

        protected Dictionary<Side, SideInfo> mSideInfo;
        protected Button mLeftArrow;
        protected Button mRightArrow;

        protected Button mAcceptButton;

        /// <summary>
        /// When true, the transfer, sell, move and active-household handlers return at once. The
        /// description and text-edit handlers do not check it.
        /// </summary>
        protected bool mBlockInput;
        protected IMovingModel mModel;
        protected Result mResult;
        /// <summary>
        /// Set when Sims move or when the target side's name or description changes. Cleared at
        /// construction and in Restart.
        /// </summary>
        protected bool mDirty;

        /// <summary>
        /// Looked up once without a side, and hidden by every Validate call.
        /// </summary>
        protected WindowBase mBinSellFurnitureButton;

        public MoveDialogBase(IMovingModel model, PauseMode pauseMode)
            : base(kLayoutName, kWinExportID, true, pauseMode)
        {
            // Everything below runs only if the base class produced a window; otherwise the dialog
            // keeps default field values.
            if (mModalDialogWindow != null)
            {
                mResult = Result.Running;

                mBlockInput = false;

                Boolean kIsFutureWorld = GameUtils.IsFutureWorld();

                ILocalizationModel loMan = Responder.Instance.LocalizationModel;

                mModel = model;

                mAcceptButton = mModalDialogWindow.GetChildByID((uint)ControlID.kAcceptButtonID, true) as Button;

                // Both arrows share OnArrowClick, which tells them apart by sender ID.
                if (mModel != null)
                {
                    mLeftArrow = mModalDialogWindow.GetChildByID((uint)ControlID.kLeftArrow, true) as Button;
                    mLeftArrow.Click += OnArrowClick;
                    mRightArrow = mModalDialogWindow.GetChildByID((uint)ControlID.kRightArrow, true) as Button;
                    mRightArrow.Click += OnArrowClick;
                }

                mSideInfo = new Dictionary<Side, SideInfo>();

                // Builds and fills the SideInfo for Source and then Target, using the sided ID of
                // each control.
                for (Side side = Side.Source; (int)side <= 1; side += 1)
                {
                    SideInfo info = new SideInfo();
                    mSideInfo.Add(side, info);

                    info.mSide = side;

                    bool kIsSource = IsSource(side);

                    Button descButton = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kHouseholdDescriptionButton, side), true) as Button;
                    descButton.Click += OnDescriptionButtonClick;

                    info.mBinButton = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kSelectGameBin, side), true) as Button;
                    info.mBinButton.Enabled = true;

                    info.mActiveButton = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kActiveButton, side), true) as Button;
                    // The source button is selected when SourceIsSelectedHousehold returns true,
                    // and the target button when it returns false. Exactly one side therefore
                    // starts as the active household.
                    info.mActiveButton.Selected = (mModel.SourceIsSelectedHousehold() == (side != Side.Target));
                    info.mActiveButton.Click += OnActiveClick;
                    info.mActiveButton.Enabled = !kIsFutureWorld;
                    info.mActiveButton.Visible = !kIsFutureWorld;

                    info.mHouseholdText = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kHouseholdName, side), true) as Text;
                    String householdName = mModel.GetHouseholdName(kIsSource);
                    // Normalised to an empty string so UpdateName and the length check below never
                    // see null.
                    if (householdName == null)
                    {
                        householdName = "";
                    }
                    UpdateName(side, householdName);

                    info.mFundsText = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kHouseholdFunds, side), true) as Text;
                    UpdateFunds(side, mModel.GetHouseholdFunds(kIsSource));

                    info.mNameEdit = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kHouseholdNameTextEdit, side), true) as TextEdit;

                    // This handler detaches itself on the first real click, so the placeholder
                    // text is cleared only once.
                    info.mNameEdit.MouseDown += OnTextEditFirstMouseDown;
                    info.mNameEdit.TextAccept += OnTextEditAccepted;
                    info.mNameEdit.FocusLost += OnTextEditFocusLost;
                    info.mNameEdit.MaxTextLength = 24;

                    // Calling the first-click handler with null arguments enables the edit,
                    // applies its style and detaches the handler without clearing the caption. A
                    // later click therefore won't wipe an existing household name.
                    if (householdName != null && householdName.Length > 0)
                    {
                        info.mNameEdit.Caption = householdName;
                        OnTextEditFirstMouseDown(info.mNameEdit, null);
                    }

                    info.mSimsList = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kSimListGrid, side), true) as ItemGrid;
                    info.mSimsList.ItemClicked += OnGridItemClicked;
                    info.mSimsList.ItemDoubleClicked += OnGridItemDoubleClicked;

                    // The model's dictionary is stored as is; the transfer handlers add and remove
                    // Sims in it directly.
                    info.mSims = mModel.GetSims(kIsSource);

                    info.mDescriptionPanel = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kDescriptionPanel, side), true) as Window;

                    info.mDescription = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kDescription, side), true) as TextEdit;
                    info.mDescription.MouseDown += OnTextEditFirstMouseDown;
                    info.mDescription.TextAccept += OnTextEditAccepted;
                    info.mDescription.FocusLost += OnTextEditFocusLost;
                    info.mDescription.Enabled = !kIsFutureWorld;
                    info.mDescription.Visible = !kIsFutureWorld;

                    // householdName is reused here for the description, and below for the
                    // formatted worth.
                    householdName = mModel.GetHouseholdDescription(kIsSource);
                    if (householdName != null && householdName.Length > 0)
                    {
                        info.mDescription.Caption = householdName;
                        OnTextEditFirstMouseDown(info.mDescription, null);
                    }

                    info.mPickerPanel = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kSelector, side), true) as Window;
                    info.mPickerPanel.Visible = true;

                    info.mLotInfoPanel = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kHouseholdPanel, side), true) as Window;

                    info.mLotName = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kLotName, side), true) as Text;
                    info.mLotThumb = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kLotThumb, side), true) as Window;
                    info.mNoneSelected = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kNoneSelected, side), true);

                    info.mNoneSelectedText = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kNoLotText, side), true);
                    info.mNoneSelectedX = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kNoLotX, side), true);

                    bool showPortButton = ShowPortButton(side);

                    if (showPortButton)
                    {
                        // Only when ShowPortButton is true (target side with EP10 installed) does
                        // the empty-lot text switch to the port variant.
                        info.mNoneSelectedText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/MovingDialog:EP10NoneSelected", new object[0]);
                    }

                    ThumbnailKey thumbKey = mModel.GetLotImage(kIsSource);

                    // A key whose mDescKey differs from the default key's means the model has a
                    // lot for this side. The lot thumbnail then replaces both the picker and the
                    // none-selected placeholder.
                    if (thumbKey.mDescKey != default(ThumbnailKey).mDescKey)
                    {
                        ImageDrawable drawable = info.mLotThumb.Drawable as ImageDrawable;
                        drawable.Image = UIManager.GetThumbnailImage(thumbKey);
                        info.mLotThumb.Invalidate();

                        info.mLotThumb.Visible = true;
                        info.mPickerPanel.Visible = false;
                        info.mNoneSelected.Visible = false;
                    }

                    info.mLotWorthPanel = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kWorthPanel, side), true) as Window;
                    info.mLotWorth = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kWorthText, side), true) as Text;

                    int valu = mModel.GetLotWorth(kIsSource);
                    // A negative worth means there is nothing to value, so the worth panel is
                    // hidden.
                    if (valu >= 0)
                    {
                        householdName = UI.UIUtils.FormatMoney(valu);
                        info.mLotWorth.Caption = householdName;
                        info.mLotWorthPanel.Visible = true;
                    }
                    else
                    {
                        info.mLotWorthPanel.Visible = false;
                    }

                    info.mSellPanel = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kSellPanel, side), true) as Window;

                    info.mSellHouseButton = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kHomeCheck, side), true) as Button;
                    info.mSellHouseButton.Click += OnSellHouse;

                    info.mPackFurnitureButton = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kPackfurniture, side), true) as Button;
                    info.mPackFurnitureButton.Click += OnPackFurniture;

                    info.mSellFurnitureButton = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kSellFurniture, side), true) as Button;
                    info.mSellFurnitureButton.Click += OnSellFurniture;

                    info.mMovePanel = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kMovePanel, side), true) as Window;

                    info.mMoveButton = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kMoveAwayCheck, side), true) as Button;
                    info.mMoveButton.Click += OnMove;

                    info.mAutoMoveButton = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kMoveAutomatic, side), true) as Button;
                    info.mAutoMoveButton.Click += OnAutoMove;

                    info.mMoveToBinButton = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kMoveTempBin, side), true) as Button;
                    info.mMoveToBinButton.Click += OnMoveToBin;

                    info.mInvalidWin = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kStatusPanel, side), true) as Window;

                    info.mSelectLotButton = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kSelectLot, side), true) as Button;
                    info.mSelectLotButton.Enabled = true;

                    info.mSelectPortButton = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kSelectPort, side), true) as Button;
                    info.mSelectPortButton.Enabled = true;
                    info.mSelectPortButton.Visible = showPortButton;

                    info.mSourceHouseHoldName = mModalDialogWindow.GetChildByID(GetSidedID(ControlID.kSourceHouseHoldName, side), true) as Text;

                    // In a future world the source side's name label and name edit are both hidden
                    // and disabled.
                    if (kIsFutureWorld && (side == Side.Source))
                    {
                        info.mSourceHouseHoldName.Enabled = false;
                        info.mSourceHouseHoldName.Visible = false;
                        info.mNameEdit.Enabled = false;
                        info.mNameEdit.Visible = false;
                    }

                    // Called only after every control field of info is filled, so subclass code
                    // can use any of them.
                    InitSideInfo(side, info);

                    // Attached only after the name caption is filled and InitSideInfo has run.
                    // From then on each change goes through OnTextEdit, which writes the name to
                    // the model and revalidates.
                    info.mNameEdit.TextChange += OnTextEditChanged;
                }

                mBinSellFurnitureButton = mModalDialogWindow.GetChildByID((uint)ControlID.kBinSellFurniture, true);
                
                mDirty = false;

                // Fills both grids and runs Validate on each side. It must come after the loop
                // because it reads every SideInfo and both arrows.
                PopulateGrids();

                mModalDialogWindow.CenterInParent();

                mModalDialogWindow.Visible = true;
            }
        }

        protected void SetHouseboatSize(HouseboatSize size)
        {
            mModel.SetHouseboatSize(size);
        }

        /// <summary>
        /// Re-enters the dialog for a new target lot. Target-side data and Sims are reloaded
        /// through UpdateSide, and the source Sims are re-fetched from the model. Both replace any
        /// moves made since the last load. Funds, grids and validation are then rebuilt before the
        /// modal loop starts again.
        /// </summary>
        protected virtual void Restart( ulong lotId )
        {
            mModel.SetTargetLot(lotId);

            UpdateSide(Side.Target);

            UpdateFunds();

            mSideInfo[Side.Source].mSims = mModel.GetSims(true);

            mDirty = false;

            PopulateGrids();

            Validate();

            StartModal();
        }

        protected uint GetSidedID(ControlID id, Side side)
        {
            return GetSidedID((uint)id, side);
        }

        /// <summary>
        /// The source side clears kTargetFlag and the target side sets it. For example,
        /// kSimListGrid 25 gives 25 on the source side and 25 | 0x100 = 281 on the target side.
        /// Passing an already sided ID for either side gives the correct result.
        /// </summary>
        protected uint GetSidedID(uint id, Side side)
        {
            if (side == Side.Source)
            {
                return id & ~kTargetFlag;
            }
            else
            {
                return id | kTargetFlag;
            }
        }

        /// <summary>
        /// Reads the kTargetFlag bit back out of a control ID. Unsided controls such as the arrows
        /// (4, 5) and Accept (3) report Source.
        /// </summary>
        protected Side GetSide(uint id)
        {
            if ((id & kTargetFlag) == kTargetFlag)
            {
                return Side.Target;
            }
            else
            {
                return Side.Source;
            }
        }

        protected Side GetOtherSide(Side side )
        {
            if (side == Side.Target)
            {
                return Side.Source;
            }
            else
            {
                return Side.Target;
            }
        }

        protected bool IsSource(Side side)
        {
            return side == Side.Source;
        }

        protected abstract void InitSideInfo(Side side, SideInfo info);

        /// <summary>
        /// A non-empty name is formatted through the localised caption and gets an ellipsis tooltip
        /// if it overflows. An empty name clears both the caption and the tooltip.
        /// </summary>
        private void UpdateName(Side side, string caption)
        {
            Text householdName = mSideInfo[side].mHouseholdText;

            if (caption != null && caption.Length > 0)
            {
                householdName.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/MovingDialog:NameCaption", new object[] { caption });
                UI.UIUtils.TooltipEllipsisTextIfNecessary(householdName);
            }
            else
            {
                householdName.Caption = String.Empty;
                householdName.TooltipText = String.Empty;
            }
        }

        /// <summary>
        /// Both sides are refreshed because selling, furniture handling, active-household changes
        /// and Sim moves can each change either side's funds in the model.
        /// </summary>
        private void UpdateFunds()
        {
            UpdateFunds(Side.Source, mModel.GetHouseholdFunds(true));
            UpdateFunds(Side.Target, mModel.GetHouseholdFunds(false));
        }

        private void UpdateFunds(Side side, int funds)
        {
            Text fundsText = mSideInfo[side].mFundsText;
            fundsText.Caption = UI.UIUtils.FormatMoney(funds);
        }

        /// <summary>
        /// Rebuilds both grids from each side's mSims, keeping the previous selection when that Sim
        /// is still on the same side. A side with no Sims, or only roommates, cannot keep the
        /// active household or send anyone across, so its outgoing arrow and active button are
        /// disabled. Each side is validated right after its own grid is rebuilt.
        /// </summary>
        protected void PopulateGrids()
        {
            for (Side side = Side.Source; (int)side <= 1; side += 1)
            {
                SideInfo info = mSideInfo[side];

                // The selected Sim is read before Clear, which would drop it. AddItemGridItem
                // re-selects it if it is added again.
                ISimDescription selectedTag = info.mSimsList.SelectedTag as ISimDescription;

                info.mSimsList.SelectedItem = -1;
                info.mSimsList.Clear();
                info.mSimsList.ForceCellTooltips = true;

                int roomies = 0;

                foreach (KeyValuePair<ISimDescription, bool> kvp in info.mSims)
                {
                    AddItemGridItem(info.mSimsList, kvp.Key, kvp.Value, kvp.Key == selectedTag);

                    if (mModel.IsRoommate(kvp.Key))
                    {
                        ++roomies;
                    }
                }

                // Roommates don't count as members. For example, 3 Sims of whom 3 are roommates
                // gives 3 - 3 = 0, and the side is treated as empty.
                if ((info.mSims.Count == 0) || (info.mSims.Count - roomies == 0))
                {
                    if (side == Side.Source)
                    {
                        // The right arrow moves Sims from source to target, so it is disabled when
                        // the source has no one to move.
                        mRightArrow.Enabled = false;

                        if (info.mActiveButton.Selected)
                        {
                            info.mActiveButton.Selected = false;
                            mSideInfo[GetOtherSide(side)].mActiveButton.Selected = true;
                            // The argument follows OnActiveClick: true when the source becomes
                            // active, false when the target does. Here the empty source hands
                            // active status to the target.
                            mModel.SetTargetActiveHousehold(false);
                        }
                    }
                    else
                    {
                        // The left arrow moves Sims from target to source.
                        mLeftArrow.Enabled = false;

                        if (info.mActiveButton.Selected)
                        {
                            info.mActiveButton.Selected = false;
                            mSideInfo[GetOtherSide(side)].mActiveButton.Selected = true;
                            mModel.SetTargetActiveHousehold(true);
                        }
                    }

                    info.mActiveButton.Enabled = false;
                }
                else
                {
                    info.mActiveButton.Enabled = true;
                }

                // Validation runs inside the loop. The source is therefore validated before the
                // target grid is rebuilt, and the target's Validate call finally sets the Accept
                // state.
                Validate(info);
            }
        }

        /// <summary>
        /// Adds one row per Sim by loading a fresh row layout. If the layout yields no window, the
        /// Sim is skipped without error and gets no row. Rows for non-transferable Sims are
        /// disabled and tinted, and in a future world they also get a not-in-world tooltip.
        /// </summary>
        private void AddItemGridItem(ItemGrid grid, ISimDescription simDesc, bool transferable, bool currentSelection)
        {
            ResourceKey tableBorderThumbAndText = ResourceKey.CreateUILayoutKey("TableBorderThumbAndText", 0U);
            WindowBase win = UIManager.LoadLayout(tableBorderThumbAndText).GetWindowByExportID(1);

            if (win != null)
            {
                TableThumbAndTextController controller = new TableThumbAndTextController(win);
                controller.ImageSize = 31;
                controller.ForceAutosize(grid.CellArea.y);
                controller.Entry = simDesc.FullName;
                ThumbnailKey thumbnailKey = simDesc.GetThumbnailKey(ThumbnailSize.Large, 0);
                thumbnailKey.mCamera = ThumbnailCamera.Default;
                controller.Thumbnail = thumbnailKey;

                if (!transferable)
                {
                    win.Enabled = false;
                    win.FillColor = new Sims3.SimIFace.Color(kDisabledColor);

                    if (GameUtils.IsFutureWorld())
                    {
                        win.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Tooltip/EP11/Move:NotInWorld", new object[0]);
                    }
                }

                ItemGridCellItem cell = new ItemGridCellItem(win, simDesc);
                grid.AddItem(cell);

                if (currentSelection)
                {
                    // The new row is the last one, so its index is Count - 1. For example, after
                    // adding a third row, index 2 is selected.
                    grid.SelectedItem = grid.Count - 1;
                }
            }
        }

        /// <summary>
        /// When true, Validate forces furniture to be sold, keeps the sell panel available and
        /// never offers the move-away panel.
        /// </summary>
        protected abstract bool IsGameEntry
        {
            get;
        }

        /// <summary>
        /// Works in three stages for one side. It shows the sell panel when a lot is shown but its
        /// grid is empty. It then sets the move panel and status window from the model's lot
        /// validity. Finally it enables Accept only if neither side's status window is visible.
        /// </summary>
        private void Validate(SideInfo info)
        {
            bool isSource = IsSource(info.mSide);
            bool oldVisible;

            // mNoneSelected hidden means a lot thumbnail is shown, so an empty grid here means a
            // lot is being left with no one in it.
            if ((info.mSimsList.Count == 0) && !info.mNoneSelected.Visible)
            {
                if (IsGameEntry || info.mPickerPanel.Visible == false)
                {
                    oldVisible = info.mSellPanel.Visible;
                    info.mSellPanel.Visible = true;

                    // An emptied lot must be sold, so the sell-house box is forced on and locked.
                    info.mSellHouseButton.Selected = true;
                    info.mSellHouseButton.Enabled = false;

                    info.mPackFurnitureButton.Enabled = true;
                    info.mSellFurnitureButton.Enabled = true;

                    // Packing is only offered to the source side when it is the active household,
                    // and never on game entry. Otherwise selling the furniture is forced.
                    if ((!mModel.SourceIsActiveHousehold() && isSource) || IsGameEntry)
                    {
                        info.mPackFurnitureButton.Selected = false;
                        info.mPackFurnitureButton.Enabled = false;
                        info.mSellFurnitureButton.Selected = true;
                    }

                    info.mSellHouseButton.Invalidate();
                    info.mPackFurnitureButton.Invalidate();
                    info.mSellFurnitureButton.Invalidate();

                    // A side with no members cannot stay the active household, so active status
                    // passes to the other side's button.
                    if (info.mActiveButton.Selected)
                    {
                        info.mActiveButton.Selected = false;
                        mSideInfo[GetOtherSide(info.mSide)].mActiveButton.Selected = true;
                        mModel.SetTargetActiveHousehold(false);
                    }

                    // Choices are pushed to the model only when the panel has just become visible.
                    // Later toggles are sent by the button handlers instead.
                    if (oldVisible == false)
                    {
                        mModel.SetSellHome(info.mSellHouseButton.Selected);
                        mModel.SetFurnitureHandling(info.mPackFurnitureButton.Selected);
                    }

                    UpdateFunds();
                }
                else
                {
                    info.mSellPanel.Visible = false;
                }
            }
            else
            {
                info.mSellPanel.Visible = false;
            }

            String tooltip = null;
            // The model may fill tooltip with the reason the lot is not valid; it is shown on the
            // status window below.
            MoveValidity validity = mModel.IsLotValid(isSource, ref tooltip);
            // PlayerOnly on a side that is not active can only be resolved by moving the occupants
            // away. Until the move box is checked, the status window stays visible and blocks
            // Accept.
            if ((validity == MoveValidity.PlayerOnly) && !info.mActiveButton.Selected)
            {
                if (info.mSide == Side.Target)
                {
                    info.mMovePanel.Visible = true;
                    mModel.SetMoveAway(info.mMoveButton.Selected);
                    mModel.SetAutoMoveDestination(info.mAutoMoveButton.Selected);
                }

                // Once move-away is checked, the reason tooltip is cleared. If the target side
                // still has a lot image, the target lot is reset to 0 and the side is reloaded.
                if (info.mMoveButton.Selected)
                {
                    tooltip = null;
                    info.mInvalidWin.Visible = false;

                    ThumbnailKey thumbKey = mModel.GetLotImage(isSource);

                    if (thumbKey.mDescKey != default(ThumbnailKey).mDescKey)
                    {
                        if (!isSource)
                        {
                            mModel.SetTargetLot(0ul);
                            UpdateSide(info.mSide);
                            UpdateFunds();
                        }
                    }
                }
                else
                {
                    info.mInvalidWin.Visible = true;
                }
            }
            else if (validity == MoveValidity.None)
            {
                if (!info.mActiveButton.Selected && info.mSide == Side.Target && mModel.AllowKickOut() && !IsGameEntry)
                {
                    info.mMovePanel.Visible = true;
                }
                else
                {
                    info.mMovePanel.Visible = false;
                }

                info.mInvalidWin.Visible = true;

                info.mMoveButton.Selected = false;

                info.mBinButton.Enabled = true;
                info.mSelectLotButton.Enabled = true;
                info.mSelectPortButton.Enabled = true;
                info.mNoneSelectedText.Visible = true;
                info.mNoneSelectedX.Visible = false;

                mModel.SetMoveAway(false);
            }
            else
            {
                if (!info.mActiveButton.Selected && info.mSide == Side.Target && mModel.AllowKickOut() && !IsGameEntry)
                {
                    info.mMovePanel.Visible = true;
                }
                else
                {
                    info.mMovePanel.Visible = false;
                }

                info.mInvalidWin.Visible = false;

                info.mMoveButton.Selected = false;

                info.mBinButton.Enabled = true;
                info.mSelectLotButton.Enabled = true;
                info.mSelectPortButton.Enabled = true;
                info.mNoneSelectedText.Visible = true;
                info.mNoneSelectedX.Visible = false;

                mModel.SetMoveAway(false);
            }

            mBinSellFurnitureButton.Visible = false;

            // Null is turned into an empty string so a stale reason isn't left on the status
            // window.
            if (tooltip == null)
            {
                tooltip = "";
            }
            info.mInvalidWin.TooltipText = tooltip;

            // Reads the other side's status window, which may not have been revalidated yet. For
            // example, if the source shows its status window and the target does not, Accept stays
            // disabled whichever side is validated last.
            if (!info.mInvalidWin.Visible && !mSideInfo[GetOtherSide(info.mSide)].mInvalidWin.Visible)
            {
                mAcceptButton.Enabled = true;
            }
            else
            {
                mAcceptButton.Enabled = false;
            }
        }

        /// <summary>
        /// Source first, then target, so the target's pass has the last word on the Accept button.
        /// </summary>
        private void Validate()
        {
            Validate(mSideInfo[Side.Source]);
            Validate(mSideInfo[Side.Target]);
        }

        /// <summary>
        /// Reloads one side entirely from the model: name, funds, Sims, description, lot name,
        /// thumbnail and worth. Its mSims is replaced with the model's dictionary, which drops any
        /// moves into or out of it not yet held by the model.
        /// </summary>
        protected void UpdateSide(Side side)
        {
            SideInfo info = mSideInfo[side];
            bool kIsSource = IsSource(side);

            String name = mModel.GetHouseholdName(kIsSource);

            if (name == null)
            {
                name = "";
            }
            UpdateName(side, name);
            UpdateFunds(side, mModel.GetHouseholdFunds(kIsSource));

            // name is never null here. An enabled name edit is overwritten even with an empty
            // name, while a disabled edit stays untouched and disabled when the model has no name.
            if ((name != null && name.Length > 0) || info.mNameEdit.Enabled)
            {
                info.mNameEdit.Caption = name;
                OnTextEditFirstMouseDown(info.mNameEdit, null);
            }

            info.mSims = mModel.GetSims(kIsSource);

            name = mModel.GetHouseholdDescription(kIsSource);

            if (name != null && name.Length > 0)
            {
                info.mDescription.Caption = name;
                OnTextEditFirstMouseDown(info.mDescription, null);
            }

            UpdateLotName(side, info);

            ThumbnailKey thumbKey = mModel.GetLotImage(kIsSource);

            // Unlike the constructor, both outcomes are handled here, so a cleared lot brings the
            // none-selected placeholder back.
            if (thumbKey.mDescKey != default(ThumbnailKey).mDescKey)
            {
                ImageDrawable drawable = info.mLotThumb.Drawable as ImageDrawable;
                drawable.Image = UIManager.GetThumbnailImage(thumbKey);
                info.mLotThumb.Invalidate();

                info.mLotThumb.Visible = true;
                info.mNoneSelected.Visible = false;
            }
            else
            {
                info.mLotThumb.Visible = false;
                info.mNoneSelected.Visible = true;
            }

            int valu = mModel.GetLotWorth(kIsSource);
            if (valu >= 0)
            {
                name = EAText.GetMoneyString(valu);
                info.mLotWorth.Caption = name;
                info.mLotWorthPanel.Visible = true;
            }
            else
            {
                info.mLotWorthPanel.Visible = false;
            }
        }

        /// <summary>
        /// Implemented by subclasses to fill info.mLotName for the current lot.
        /// </summary>
        protected abstract void UpdateLotName(Side side, SideInfo info);

        /// <summary>
        /// The port selector is offered only on the target side, and only when EP10 is installed.
        /// </summary>
        private bool ShowPortButton(Side side)
        {
            if (side == Side.Source)
            {
                return false;
            }

            if (!GameUtils.IsInstalled(ProductVersion.EP10))
            {
                return false;
            }

            return true;
        }

        void OnGridItemClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            Audio.StartSound("ui_tertiary_button");

            WindowBase arrow;

            // Sims leave the source grid through the right arrow and the target grid through the
            // left one.
            if (GetSide(sender.ID) == Side.Source)
            {
                arrow = mRightArrow;
            }
            else
            {
                arrow = mLeftArrow;
            }

            // Clicking a disabled, non-transferable row clears the selection so the arrow cannot
            // move that Sim.
            if (itemClicked.mWin.Enabled == false)
            {
                sender.InternalGrid.ClearSelection();

                arrow.Enabled = false;
            }
            else
            {
                arrow.Enabled = true;
            }
        }

        /// <summary>
        /// Double-clicking an enabled row moves that Sim across at once, doing the same work as the
        /// arrow. Disabled rows are ignored, but both grids are still rebuilt.
        /// </summary>
        void OnGridItemDoubleClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            if (mBlockInput) 
                return;

            Side side = GetSide(sender.ID);

            ISimDescription simDesc = itemClicked.mTag as ISimDescription;

            if (simDesc != null && itemClicked.mWin.Enabled)
            {
                Audio.StartSound("ui_panel_shift");

                mSideInfo[side].mSims.Remove(simDesc);

                SideInfo otherSide = mSideInfo[GetOtherSide(side)];

                // The Sim always arrives as transferable. Dictionary.Add throws if the Sim is
                // already a key on the receiving side.
                otherSide.mSims.Add(simDesc, true);

                mDirty = true;

                // When the first Sim arrives on a side whose name edit is still disabled, that
                // Sim's last name becomes the household name and the edit is enabled without
                // clearing it.
                if ((otherSide.mSims.Count == 1) && otherSide.mNameEdit.Enabled == false)
                {
                    string lastName = simDesc.LastName;

                    otherSide.mNameEdit.Caption = lastName;
                    mModel.SetHouseholdName(IsSource(otherSide.mSide), lastName);
                    UpdateName(otherSide.mSide, lastName);
                    OnTextEditFirstMouseDown(otherSide.mNameEdit, null);
                }

                UpdateFunds();
            }

            // The moved Sim is no longer in this grid, so the outgoing arrow is disabled until
            // another row is clicked.
            if (side == Side.Source)
            {
                mRightArrow.Enabled = false;
            }
            else
            {
                mLeftArrow.Enabled = false;
            }

            PopulateGrids();
        }

        /// <summary>
        /// Toggling sell-house sends the choice and the current pack/sell furniture choice to the
        /// model. The furniture options are enabled only while selling.
        /// </summary>
        void OnSellHouse(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mBlockInput) 
                return;

            mModel.SetSellHome(eventArgs.ButtonSelected);

            Side side = GetSide(sender.ID);

            SideInfo info = mSideInfo[side];

            mModel.SetFurnitureHandling(info.mPackFurnitureButton.Selected);

            if (eventArgs.ButtonSelected == true)
            {
                info.mPackFurnitureButton.Enabled = true;
                info.mSellFurnitureButton.Enabled = true;
            }
            else
            {
                info.mPackFurnitureButton.Enabled = false;
                info.mSellFurnitureButton.Enabled = false;
            }

            info.mPackFurnitureButton.Invalidate();
            info.mSellFurnitureButton.Invalidate();

            UpdateFunds();
            Validate();
        }

        /// <summary>
        /// True here and false in OnSellFurniture are the two furniture choices. Validate sends the
        /// same flag from the pack button's selected state.
        /// </summary>
        void OnPackFurniture(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mBlockInput) 
                return;

            mModel.SetFurnitureHandling(true);

            UpdateFunds();

            Side side = GetSide(sender.ID);

            SideInfo info = mSideInfo[side];

            Validate();
        }

        void OnSellFurniture(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mBlockInput) 
                return;

            mModel.SetFurnitureHandling(false);

            UpdateFunds();

            Side side = GetSide(sender.ID);

            SideInfo info = mSideInfo[side];

            Validate();
        }

        /// <summary>
        /// Toggling move-away enables the destination choices. On the target side it also blanks
        /// the lot display and sets the target lot to ulong.MaxValue.
        /// </summary>
        void OnMove(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mBlockInput)
                return;

            mModel.SetMoveAway(eventArgs.ButtonSelected);

            Side side = GetSide(sender.ID);

            SideInfo info = mSideInfo[side];

            mModel.SetAutoMoveDestination(info.mAutoMoveButton.Selected);

            if (eventArgs.ButtonSelected)
            {
                info.mAutoMoveButton.Enabled = true;
                info.mMoveToBinButton.Enabled = true;

                if (info.mSide == Side.Target)
                {
                    info.mLotName.Caption = "";
                    info.mLotWorth.Caption = "";
                    info.mLotWorthPanel.Visible = false;
                    info.mLotThumb.Visible = false;
                    info.mNoneSelected.Visible = true;
                    mModel.SetTargetLot(ulong.MaxValue);

                }

                UpdateFunds();
            }
            else
            {
                info.mAutoMoveButton.Enabled = false;
                info.mMoveToBinButton.Enabled = false;
            }

            // state is true when the move button is not selected. Moving away disables the lot,
            // bin and port pickers and shows the X mark instead of the none-selected text.
            bool state = !(sender as Button).Selected;

            info.mBinButton.Enabled = state;
            info.mSelectLotButton.Enabled = state;
            info.mSelectPortButton.Enabled = state;

            info.mNoneSelectedText.Visible = state;
            info.mNoneSelectedX.Visible = !state;

            info.mBinButton.Invalidate();
            info.mSelectLotButton.Invalidate();
            info.mSelectPortButton.Invalidate();
            info.mAutoMoveButton.Invalidate();
            info.mMoveToBinButton.Invalidate();

            Validate();
        }

        /// <summary>
        /// True here and false in OnMoveToBin are the two auto-move destination choices.
        /// </summary>
        void OnAutoMove(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mBlockInput) 
                return;

            mModel.SetAutoMoveDestination(true);

            Side side = GetSide(sender.ID);

            SideInfo info = mSideInfo[side];

            Validate();
        }

        /// <summary>
        /// Records the bin destination. No revalidation follows.
        /// </summary>
        void OnMoveToBin(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mBlockInput) 
                return;

            mModel.SetAutoMoveDestination(false);

            Side side = GetSide(sender.ID);

            SideInfo info = mSideInfo[side];
        }

        /// <summary>
        /// The other side's active button is deselected, and the model is told the clicked side is
        /// active: true for source, false for target.
        /// </summary>
        private void OnActiveClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mBlockInput) 
                return;

            Side side = GetSide(sender.ID);

            mSideInfo[GetOtherSide(side)].mActiveButton.Selected = false;

            if ( mModel != null )
            {
                mModel.SetTargetActiveHousehold( IsSource(side) );
            }

            UpdateFunds();

            Validate();
        }

        /// <summary>
        /// Schedules the description prompt as a one-shot simulator object with the side as its
        /// parameter, instead of opening the input dialog inside the click handler.
        /// </summary>
        private void OnDescriptionButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Button desc = sender as Button;

            if (desc != null)
            {
                Side side = GetSide(sender.ID);
                Simulator.AddObject(new OneShotFunctionWithParams(OnDescriptionButtonClickDialog, side));
            }
        }

        /// <summary>
        /// A null or empty reply leaves the stored description unchanged. Only a target-side change
        /// marks the dialog dirty.
        /// </summary>
        void OnDescriptionButtonClickDialog(object inObject)
        {
            Side side = (Side)inObject;

            String caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/MovingDialog:Description", new object[0]);
            String desc = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/MovingDialog:EnterDesc", new object[0]);

            String newDesc = StringInputDialog.Show(caption, desc, mModel.GetHouseholdDescription(IsSource(side)), false, true);

            if (newDesc != null && newDesc.Length > 0)
            {
                mModel.SetHouseholdDescription(IsSource(side), newDesc);

                if (side == Side.Target)
                {
                    mDirty = true;
                }
            }
        }

        /// <summary>
        /// Shared by the accept, change and focus-lost events of both edits. Mapping the ID back to
        /// its source form tells them apart; for example, the target description 40 | 0x100 = 296
        /// maps back to 40. Any other edit is treated as the name edit, whose change refreshes the
        /// label and funds and revalidates.
        /// </summary>
        private void OnTextEdit(WindowBase sender)
        {
            Side side = GetSide(sender.ID);
            uint srcID = GetSidedID((ControlID)sender.ID, Side.Source);
            if (srcID == (uint)ControlID.kDescription)
            {
                if (mModel != null)
                {
                    mModel.SetHouseholdDescription(IsSource(side), sender.Caption);
                }
            }
            else
            {
                String name = sender.Caption;

                if (mModel != null)
                {
                    mModel.SetHouseholdName(IsSource(side), name);
                }

                UpdateName(side, name);
                UpdateFunds(side, mModel.GetHouseholdFunds(IsSource(side)));
                Validate();
            }

            if (side == Side.Target)
            {
                mDirty = true;
            }
        }

        private void OnTextEditAccepted(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
        {
            OnTextEdit(sender);
        }

        private void OnTextEditChanged(WindowBase sender, UITextChangeEventArgs eventArgs)
        {
            OnTextEdit(sender);
        }

        private void OnTextEditFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            // Losing focus commits the text only when focus was in the keyboard input context.
            if (eventArgs.InputContext == InputContext.kICKeyboard)
            {
                OnTextEdit(sender);
            }
        }

        /// <summary>
        /// Moves the Sim selected in the sending grid across. The left arrow goes from target to
        /// source, the right arrow from source to target. With no selection nothing moves, but the
        /// arrow is still disabled and the grids rebuilt.
        /// </summary>
        void OnArrowClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mBlockInput) 
                return;

            SideInfo fromSide;
            SideInfo toSide;

            if (sender.ID == (uint)ControlID.kLeftArrow)
            {
                fromSide = mSideInfo[Side.Target];
                toSide = mSideInfo[Side.Source];
            }
            else
            {
                fromSide = mSideInfo[Side.Source];
                toSide = mSideInfo[Side.Target];
            }

            ISimDescription simDesc = fromSide.mSimsList.SelectedTag as ISimDescription;

            if (simDesc != null)
            {
                Audio.StartSound("ui_panel_shift");

                fromSide.mSims.Remove(simDesc);

                toSide.mSims.Add(simDesc, true);

                mDirty = true;

                if (toSide.mSims.Count == 1 && toSide.mNameEdit.Enabled == false)
                {
                    string lastName = simDesc.LastName;

                    toSide.mNameEdit.Caption = lastName;
                    mModel.SetHouseholdName(IsSource(toSide.mSide), lastName);
                    UpdateName(toSide.mSide, lastName);
                    OnTextEditFirstMouseDown(toSide.mNameEdit, null);
                }

                UpdateFunds();
            }

            // The arrow stays disabled until an enabled row in the sending grid is clicked again.
            sender.Enabled = false;

            PopulateGrids();
        }

        /// <summary>
        /// Static so the same delegate can be removed from any TextEdit. A real click clears the
        /// caption and takes keyboard focus. A call with null arguments only enables and styles the
        /// edit. Either way the handler detaches itself, so only the first click clears text.
        /// </summary>
        static void OnTextEditFirstMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            TextEdit te = sender as TextEdit;
            if (te != null)
            {
                te.Enabled = true;
                te.TextStyle = 0x62EAE06;

                if (eventArgs != null)
                {
                    te.Caption = string.Empty;
                    UIManager.SetFocus(InputContext.kICKeyboard, te);
                }

                te.MouseDown -= OnTextEditFirstMouseDown;
            }
        }
    }
}
