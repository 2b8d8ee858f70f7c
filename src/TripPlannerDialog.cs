/*
 * Modal trip planner in which the player picks a destination, moves Sims between a candidate grid
 * and a travel-party grid, and picks a trip length on a slider. The two lists in
 * mSimTravelInfoList back the grids, and arrow clicks or double-clicks move Sims between them
 * before PopulateGrids rebuilds both grids. PopulateGrids finds the party's highest visa level and
 * the summed duration modifiers. UpdateSlider caps the choosable duration with the destination's
 * limit for that visa level, and Validate totals the cost and enables OK only when the household
 * can pay. OK packs the choice into a Result, which the static Show returns.
 */
using System;
using System.Collections.Generic;
using Sims3.UI.CAS;
using Sims3.SimIFace;
using S3SI = Sims3.SimIFace;

namespace Sims3.UI
{
    public class TripPlannerDialog : ModalDialog
    {
        #region Constants
        protected const string kLayoutName = "TripPlanner";
        /// <summary>
        /// Export ID of the dialog window inside the TripPlanner layout.
        /// </summary>
        protected const int kWinExportID = 0x2;

        // Font colors
        private const uint kDisabledColor = 0xFFA0A0A0;             // grey
        private const uint kTooExpensiveColor = 0xFFB11F13;         // red

        // Used to position slider arrows
        private const float kDisabledPad = 10f;
        private const float kEnabledPad = 20f;
        private const float kSliderPad = 20f; // pad * 2, cuz of left range

        /// <summary>
        /// Minimum number of seconds the visa warning stays up once shown; HideVisa compares the
        /// stopwatch against it.
        /// </summary>
        private const float kMinVisaWarningDuration = 2f; // seconds


        /// <summary>
        /// IDs looked up with GetChildByID in the dialog and in the destination entry layout.
        /// </summary>
        protected enum ControlID : uint
        {
            kCancelButtonID = 0x2,
            kAcceptButtonID = 0x3,
            kLeftArrow = 0x4,
            kRightArrow = 0x5,

            // "TabPlanPanel" group child windows
            kOutgoingPlanPanel = 0xb0,
                kDurationSlider = 0xb1,
                kActiveClipper = 0xb2,
                kDisabledClipper = 0xb3,
                kTravelParty = 0xb4,
            kDestinationDescription = 0xb8,
            kDestinationGrid = 0xb9,

            // "TabPlanPanel" and "TabConfirmPanel" window group child windows
            kSourceListGrid = 0xba,
            kConfirmDestinationDescription = 0xbb,
            kConfirmDestinationImage = 0xbc,

            // "TabConfirmPanel" child windows
            kTravelPartyGrid = 0xbd,
            kConfirmCost = 0xbe,
            kConfirmDuration = 0xbf,
            kVisaWarning = 0xc0,
         
            /// <summary>
            /// The ten duration labels use consecutive IDs from 0xd0 to 0xd9; the constructor reads
            /// them as kTextDurationStart plus 0 to 9.
            /// </summary>
            kTextDurationStart = 0xd0,
            kTextDurationEnd = 0xd9,

            kDestinationImage = 0xa0
        }
        #endregion Constants

        // Results
        public class Result
        {
            private int mDuration;
            private int mCost;

            private IDestinationInfo mDestination;
            private List<ISimDescription> mSims;

            /// <summary>
            /// Built only by OnOKClick. The Sims list starts with the default traveler, followed by
            /// the party members.
            /// </summary>
            public Result(int duration, int cost, IDestinationInfo destination, List<ISimDescription> sims)
            {
                mDuration = duration;
                mCost = cost;
                mDestination = destination;
                mSims = sims;
            }

            // Properties
            public int Duration
            {
                get { return mDuration; }
            }
            public int Cost
            {
                get { return mCost; }
            }
            public IDestinationInfo Destination
            {
                get { return mDestination; }
            }
            public List<ISimDescription> Sims
            {
                get { return mSims; }
            }

        }

        // Source info interface
        public interface IDestinationInfo
        {
            // Internal data
            string Image { get; }
            string Name { get; }

            // Left window
            string Description { get; }

            // Right window
            string ConfirmImage { get; }
            string ConfirmDescription { get; }

            /// <summary>
            /// UpdateSlider calls MaxBaseDuration with the party's visa level to cap the slider.
            /// Validate and OnOKClick call BaseCost with the base day count, without modifiers.
            /// </summary>
            int MaxBaseDuration(int visaLevel);
            int BaseCost(int duration);

            // indexer
            int Index { get; }
        }

        // Sim info interface
        public interface ISimTravelInfo
        {
            ISimDescription SimDescription { get; }
            int Cost { get; }
            /// <summary>
            /// Called with the selected destination's Index. Positive results add days to every
            /// shown duration.
            /// </summary>
            int DurationModifier(int locationIndex);

            /// <summary>
            /// Null or empty means the Sim's grid entry is enabled; any other text disables it and
            /// becomes its tooltip.
            /// </summary>
            string InvalidReason { get; }
            int VisaLevel(IDestinationInfo destInfo);
        }

        #region Properties
        // Buttons
        private Button mLeftArrow;
        private Button mRightArrow;
        private Button mAcceptButton;
        /// <summary>
        /// Set once OK is accepted; from then on the arrows, double-clicks, OK and Cancel do
        /// nothing.
        /// </summary>
        private bool mBlockInput;

        // Text
        private Text[] mDurationText = new Text[10];
       
        private Slider mDurationSlider;
        /// <summary>
        /// Overwritten in the constructor with the first duration label's color from the layout.
        /// </summary>
        private uint mEnabledColor = 0xFF3F48AA;

        // Clippers
        private WindowBase mActiveClipper;
        private WindowBase mDisabledClipper;

        // Confirm page
        private TextEdit mDestinationDescription;
        private ItemGrid mDestinationGrid;
        private Text mConfirmDestinationDescription;
        private Window mConfirmDestinationImage;

        // Other
        private Text mConfirmCost;
        private Text mConfirmDuration;
        private Text mVisaWarning;
        private Text mTravelParty;

        // Grids
        private ItemGrid[] mSimListGrid = new ItemGrid[2];

        // Results
        private Result mResult;

        // Global data
        private ISimTravelInfo mActivator;                                   // This Sim must be activated, index 0
        /// <summary>
        /// Cost text color from the layout, restored whenever the trip is affordable.
        /// </summary>
        private uint mFinalCostNormal;

        /// <summary>
        /// Index 0 is the caller's list, stored without copying, so moving Sims changes it. Index 1
        /// starts empty.
        /// </summary>
        private List<ISimTravelInfo>[] mSimTravelInfoList = new List<ISimTravelInfo>[2];    // Index 1 optional, pay for, index 2 default
        private List<int> mDurations;
        
        /// <summary>
        /// Horizontal gap between the first two duration labels as laid out; UpdateSlider spreads
        /// the labels in units of this gap.
        /// </summary>
        private float mDurationSeparation;

        /// <summary>
        /// Base days of the chosen duration, before modifiers. The starting value holds only until
        /// the first UpdateSlider sets it from mDurations.
        /// </summary>
        private int mCurrentDuration = 3;
        private StopWatch mStopWatch;

        /// <summary>
        /// Highest visa level among the default traveler and the party for the selected
        /// destination; 0 if no destination is selected.
        /// </summary>
        private int mCurrentVisaLevel;

        /// <summary>
        /// Sum of positive duration modifiers. It is reset before the party grid is filled, so only
        /// the default traveler and the party count.
        /// </summary>
        private int mTotalDurationMod;
        #endregion Properties

        public TripPlannerDialog(List<IDestinationInfo> destinations, List<int> durations, List<ISimTravelInfo> simTravelInfoList, ISimTravelInfo defaultTraveler, PauseMode pauseMode) : base(kLayoutName, kWinExportID, true, pauseMode, null, true, UICategory.Dialogs)
        {
            // Validity check
            if (mModalDialogWindow == null)
            {
                // If the layout did not load, every field stays null and the dialog is never
                // shown.
                return;
            }

            // Localization
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;

            // Save flunkies
            mSimTravelInfoList[0] = simTravelInfoList;
            mActivator = defaultTraveler;
            mDurations = durations;
            mSimTravelInfoList[1] = new List<ISimTravelInfo>();


            // OK button
            mAcceptButton = mModalDialogWindow.GetChildByID((uint)ControlID.kAcceptButtonID, true) as Button;
            mAcceptButton.Click += OnOKClick;
            
            // Cancel button
            Button cancelButton = mModalDialogWindow.GetChildByID((uint)ControlID.kCancelButtonID, true) as Button;
            cancelButton.Click += OnCancelClick;

            // Left arrow
            mLeftArrow = mModalDialogWindow.GetChildByID((uint)ControlID.kLeftArrow, true) as Button;
            mLeftArrow.Click += OnArrowClick;

            // Right arrow
            mRightArrow = mModalDialogWindow.GetChildByID((uint)ControlID.kRightArrow, true) as Button;
            mRightArrow.Click += OnArrowClick;

            // Duration slider
            mDurationSlider = mModalDialogWindow.GetChildByID((uint)ControlID.kDurationSlider, true) as Slider;
            mDurationSlider.SliderValueChange += OnDurationSliderChanged;
            mDurationSlider.MouseUp += OnSliderMouseUp;

            mActiveClipper = mModalDialogWindow.GetChildByID((uint)ControlID.kActiveClipper, true);
            mDisabledClipper = mModalDialogWindow.GetChildByID((uint)ControlID.kDisabledClipper, true);

            uint i;
            for (i = 0; i < 10; ++i)
            {
                mDurationText[i] = mModalDialogWindow.GetChildByID((uint)(ControlID.kTextDurationStart + i), true) as Text;
            }

            // Label spacing comes from the layout's positions of labels 0 and 1, so the layout
            // must place them in order.
            mDurationSeparation = mDurationText[1].Position.x - mDurationText[0].Position.x;
            mEnabledColor = mDurationText[0].TextColor.ARGB;

            // Confirm acceptance page
            mDestinationDescription = mModalDialogWindow.GetChildByID((uint)ControlID.kDestinationDescription, true) as TextEdit; 
            mDestinationGrid = mModalDialogWindow.GetChildByID((uint)ControlID.kDestinationGrid, true) as ItemGrid;
            mDestinationGrid.ItemClicked += OnDestinationGridItemClicked;

            mSimListGrid[0] = mModalDialogWindow.GetChildByID((uint)ControlID.kSourceListGrid, true) as ItemGrid;
            mSimListGrid[0].ItemClicked += OnGridItemClicked;
            mSimListGrid[0].ItemDoubleClicked += OnGridItemDoubleClicked;

            mConfirmDestinationDescription = mModalDialogWindow.GetChildByID((uint)ControlID.kConfirmDestinationDescription, true) as Text;
            mConfirmDestinationImage = mModalDialogWindow.GetChildByID((uint)ControlID.kConfirmDestinationImage, true) as Window;
            

            // Confirm page
            mSimListGrid[1] = mModalDialogWindow.GetChildByID((uint)ControlID.kTravelPartyGrid, true) as ItemGrid;
            mSimListGrid[1].ItemClicked += OnGridItemClicked;
            mSimListGrid[1].ItemDoubleClicked += OnGridItemDoubleClicked;
            mConfirmCost = mModalDialogWindow.GetChildByID((uint)ControlID.kConfirmCost, true) as Text;

            mFinalCostNormal = mConfirmCost.TextColor.ARGB;
            mConfirmDuration = mModalDialogWindow.GetChildByID((uint)ControlID.kConfirmDuration, true) as Text;
            mVisaWarning = mModalDialogWindow.GetChildByID((uint)ControlID.kVisaWarning, true) as Text;
            // With autosize off, a warning wider than 180 is cut to 180 wide and kDisabledPad
            // high, then autosize is turned back on.
            mVisaWarning.AutoSize(false);
            
            Vector2 size;
            {
                Rect area = mVisaWarning.Area;
                if (area.Width > 180f)
                {
                    size = new Vector2(180f, kDisabledPad);
                    mVisaWarning.Area = new Rect(mVisaWarning.Area.TopLeft, mVisaWarning.Area.TopLeft + size);
                }
            }
            mVisaWarning.AutoSize(true);
            mTravelParty = mModalDialogWindow.GetChildByID((uint)ControlID.kTravelParty, true) as Text;

            Rect areaRect = mVisaWarning.Area;
            areaRect.Width += 1;
            mVisaWarning.Area = areaRect;

            // Destinations go in first, because UpdateDestination calls PopulateGrids, and
            // AddItemGridItem reads the selected destination. The stopwatch is made afterwards,
            // and these calls pass updateWarning false, so they never reach it.
            PopulateDestinationGrids(destinations);
            PopulateGrids();
            
            mStopWatch = S3SI.StopWatch.Create(StopWatch.TickStyles.ProgramTickStyle);

            mModalDialogWindow.CenterInParent();
            mModalDialogWindow.Visible = true;
        }


        /// <summary>
        /// Detaches the tick handler so the warning stops calling HideVisa after the dialog ends.
        /// </summary>
        protected override bool OnEnd(uint endID)
        {
            if (mVisaWarning != null)
            {
                mVisaWarning.Tick -= OnVisaTick;
            }

            return base.OnEnd(endID);
        }
        #region Helpers


        /// <summary>
        /// Rebuilds both Sim grids from the lists, keeping each grid's selected Sim. It recomputes
        /// the visa level and the duration modifiers, then refreshes the slider and the cost.
        /// </summary>
        protected void PopulateGrids()
        {
            // Compute current visa level based on grids
            mCurrentVisaLevel = 0;
            IDestinationInfo dest = mDestinationGrid.SelectedTag as IDestinationInfo;

            for (int gridIndex = 0; gridIndex < 2; ++gridIndex)
            {
                // Captured before Clear so that AddItemGridItem can reselect the same Sim.
                ISimTravelInfo sim = mSimListGrid[gridIndex].SelectedTag as ISimTravelInfo;
                
                mSimListGrid[gridIndex].SelectedItem = -1;
                mSimListGrid[gridIndex].Clear();

                int visa;

                if (gridIndex == 1)
                {
                    // Reset here, after the candidate grid's entries have already added their
                    // modifiers, so those don't count.
                    mTotalDurationMod = 0;

                    // The default traveler is always the first party entry and is added as a
                    // disabled entry. It belongs to neither list.
                    AddItemGridItem(mSimListGrid[gridIndex], mActivator, false, (mActivator == sim));

                    if (dest != null)
                    {
                        visa = mActivator.VisaLevel(dest);

                        if (visa > mCurrentVisaLevel)
                        {
                            mCurrentVisaLevel = visa;
                        }
                    }
                }

                foreach (ISimTravelInfo info in mSimTravelInfoList[gridIndex])
                {
                    AddItemGridItem(mSimListGrid[gridIndex], info, info.InvalidReason == null || info.InvalidReason == string.Empty, (info == sim));

                    if (gridIndex == 1 && dest != null)
                    {
                        visa = info.VisaLevel(mDestinationGrid.SelectedTag as IDestinationInfo);

                        if (visa > mCurrentVisaLevel)
                        {
                            mCurrentVisaLevel = visa;
                        }
                    }
                }

                // An empty candidate list disables the right arrow, which adds to the party. An
                // empty party list disables the left arrow, which removes from the party.
                if (mSimTravelInfoList[gridIndex].Count == 0)
                {
                    if (gridIndex == 0)
                    {
                        mRightArrow.Enabled = false;
                    }
                    else
                    {
                        mLeftArrow.Enabled = false;
                    }
                }
                
                mSimListGrid[gridIndex].ShowSelectedItem(true);
            }

            // Reapplies the slider value, since a new visa level or modifier total can change the
            // cap or the labels.
            UpdateSlider(mDurationSlider.Value, false);
            Validate();
        }

        /// <summary>
        /// Adds one entry per destination, tagged with that destination. Entries whose layout
        /// window fails to load are skipped. At least one entry must load, because the first one is
        /// selected and used right away.
        /// </summary>
        private void PopulateDestinationGrids(List<IDestinationInfo> destinations)
        {
            foreach (IDestinationInfo dest in destinations)
            {
                ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("TripPlannerDestinationEntry", 0);
                WindowBase entryWindow = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1);

                if (entryWindow != null)
                {
                    entryWindow.TooltipText = dest.Name;

                    Window imageWindow = entryWindow.GetChildByID((uint)ControlID.kDestinationImage, true) as Window;
                    ImageDrawable imageDrawable = imageWindow.Drawable as ImageDrawable;

                    if (imageDrawable != null)
                    {
                        imageDrawable.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(dest.Image, 0));
                        imageWindow.Invalidate();
                    }
                    
                    mDestinationGrid.AddItem(new ItemGridCellItem(entryWindow, dest));
                }
            }

            // Select first index by default
            mDestinationGrid.SelectedItem = 0;
            UpdateDestination(mDestinationGrid.SelectedTag as IDestinationInfo);
        }

        /// <summary>
        /// Builds one Sim entry tagged with info. The caption is the first name, then a modifier
        /// note when the modifier is positive, then the visa level. The modifier is also added to
        /// mTotalDurationMod, so callers must reset that total first.
        /// </summary>
        private void AddItemGridItem(ItemGrid grid, ISimTravelInfo info, bool transferable, bool currentSelection)
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("TableBorderThumbAndText", 0);
            WindowBase entryWindow = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1);

            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;

            if (entryWindow != null)
            {
                TableThumbAndTextController controller = new TableThumbAndTextController(entryWindow);
                controller.ImageSize = 31;

                controller.ForceAutosize(grid.CellArea.y);

                string simName = info.SimDescription.FirstName;

                // Needs a selected destination; it is not null-checked here.
                int modifier = info.DurationModifier((mDestinationGrid.SelectedTag as IDestinationInfo).Index);

                if (modifier > 0)
                {
                    mTotalDurationMod += modifier;
                    simName += ", " + localizationModel.LocalizeString("Ui/Caption/TripPlanner:EntryMods", modifier);
                    // This tooltip is replaced below when InvalidReason has text.
                    entryWindow.TooltipText = localizationModel.LocalizeString("Ui/Tooltip/TripPlanner:MaxDaysTip", info.SimDescription);
                }

                simName += ", " + localizationModel.LocalizeString("Ui/Caption/TripPlanner:VisaLevel", info.VisaLevel(mDestinationGrid.SelectedTag as IDestinationInfo));
                controller.Entry = simName;

                ThumbnailKey thumbnail = info.SimDescription.GetThumbnailKey(ThumbnailSize.Large, 0);
                thumbnail.mCamera = ThumbnailCamera.Default;
                controller.Thumbnail = thumbnail;

                // Non-transferable entries are disabled and filled grey, which also blocks
                // double-click moves.
                if (!transferable)
                {
                    entryWindow.Enabled = false;
                    entryWindow.FillColor = new Color(kDisabledColor);
                }

                string reason = info.InvalidReason;

                if (!string.IsNullOrEmpty(reason))
                {
                    entryWindow.TooltipText = reason;
                }

                grid.AddItem(new ItemGridCellItem(entryWindow, info));

                if (currentSelection)
                {
                    // Selects the entry just added, which is the last one in the grid.
                    grid.SelectedItem = grid.Count-1;
                }
            }
        }




        /// <summary>
        /// Totals the cost and duration and shows them. For example, a base cost of 500 for 3 days,
        /// two party members at 100 each and a default traveler at 50 gives 750. Modifiers of 2
        /// show 5 days. OK is enabled only if 750 is at most the household funds; otherwise the
        /// cost turns red and the tooltip says it can't be afforded.
        /// </summary>
        private void Validate()
        {

            IDestinationInfo dest = mDestinationGrid.SelectedTag as IDestinationInfo;

            int destCost = dest.BaseCost(mCurrentDuration);
            int duration = mCurrentDuration;

            foreach (ISimTravelInfo info in mSimTravelInfoList[1])
            {
                destCost += info.Cost;
            }

            destCost += mActivator.Cost;

            duration += mTotalDurationMod;

            // Localization
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;

            mTravelParty.Caption = localizationModel.LocalizeString("Ui/Caption/TripPlanner:TravelParty", mCurrentVisaLevel);
            mConfirmCost.Caption = UIUtils.FormatMoney(destCost);
            mConfirmDuration.Caption = localizationModel.LocalizeString("Ui/Caption/TripPlanner:ConfirmDays", duration);

            if (destCost <= Responder.Instance.HudModel.HouseholdFunds)
            {
                mAcceptButton.TooltipText = localizationModel.LocalizeString("Ui/Tooltip/CAS/Global:Accept");
                
                mAcceptButton.Enabled = true;
                mConfirmCost.TextColor = new Color(mFinalCostNormal);
            }
            else
            {
                mAcceptButton.TooltipText = localizationModel.LocalizeString("Ui/Caption/TripPlanner:CantAfford");
                
                mAcceptButton.Enabled = false;
                mConfirmCost.TextColor = new Color(kTooExpensiveColor);
            }
        }

        /// <summary>
        /// Shows the destination's texts and confirm image, moves the description cursor back to
        /// the start, then rebuilds the grids, because visa levels and modifiers depend on the
        /// destination.
        /// </summary>
        private void UpdateDestination(IDestinationInfo destination)
        {

            mDestinationDescription.Caption = destination.Description;
            mDestinationDescription.CursorIndex = 0;
            mConfirmDestinationDescription.Caption = destination.ConfirmDescription;

            ImageDrawable imageDrawable = mConfirmDestinationImage.Drawable as ImageDrawable;

            if (imageDrawable != null)
            {
                imageDrawable.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(destination.ConfirmImage, 0));
            }

            mConfirmDestinationImage.Invalidate();
            PopulateGrids();
        }

        /// <summary>
        /// Fits the slider to the durations the current visa level allows, lays out the labels,
        /// sizes the clippers and stores the chosen base days before revalidating.
        /// </summary>
        private void UpdateSlider(int newValue, bool updateWarning)
        {
            int maxDuration = (mDestinationGrid.SelectedTag as IDestinationInfo).MaxBaseDuration(mCurrentVisaLevel);
            int visaMaxDuration = maxDuration;

            int newIndex = 0;

            // Counts leading durations no larger than the cap, so mDurations is expected in
            // ascending order. For example, with {1,3,5,7} and a cap of 5 the count is 3, giving
            // index 2.
            foreach (int choice in mDurations)
            {
                if (choice > maxDuration)
                {
                    break;
                }

                ++newIndex;
            }

            --newIndex;

            // If even the first duration exceeds the cap, index 0 is still allowed. The index is
            // also clamped to 9 because there are only ten labels.
            if (newIndex < 0)
            {
                newIndex = 0;
            }

            if (newIndex > 9)
            {
                newIndex = 9;
            }

            // Last slider position, limited to the ten labels.
            int max = mDurations.Count -1;
            if (max > 9)
            {
                max = 9;
            }

            mDurationSlider.MaxValue = max;

            int i;
            for (i = 0; i < 10; ++i)
            {
                if (i <= newIndex) 
                {
                    mDurationText[i].TextColor = new Color(mEnabledColor);
                }
                else
                {
                    mDurationText[i].TextColor = new Color(kDisabledColor);
                }

                if (i < max + 1)
                {
                    // Each label shows its base days plus all modifiers; for example, 3 base days
                    // with modifiers of 2 reads "5".
                    mDurationText[i].Caption = (mDurations[i] + mTotalDurationMod).ToString();
                    mDurationText[i].Visible = true;

                    float newX = mDurationText[0].Position.x;
                    // With max 3 each label moves three base gaps, so the labels always
                    // span nine base gaps. When max is 0 (a single duration) this divides by zero;
                    // under float rules that is NaN for label 0.
                    newX += i * mDurationSeparation * 9f / max;

                    mDurationText[i].Position = new Vector2(newX, mDurationText[i].Position.y);
                }
                else
                {
                    mDurationText[i].Visible = false;
                }
            }
            
            // A value beyond the allowed index snaps the slider back. For user changes the warning
            // appears, and the stopwatch restarts only if the warning was hidden, so the minimum
            // display time counts from when it first appears.
            if (newValue > newIndex)
            {
                mDurationSlider.Value = newIndex;
                newValue = newIndex;

                if (updateWarning)
                {
                    if (!mVisaWarning.Visible)
                    {
                        mStopWatch.Restart();
                    }

                    mVisaWarning.Visible = true;
                }
            }
            else if (updateWarning)
            {
                HideVisa();
            }

            mDurationSlider.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/TripPlanner:SelectDuration");

            // When the cap is below the slider maximum, the tooltip adds the visa limit with
            // modifiers, and the disabled clipper covers the right part. For example, width 220,
            // max 3 and index 1 give (200×2/3)+10 ≈ 143 units, measured from the clipper's right
            // edge.
            if (newIndex != mDurationSlider.MaxValue)
            {
                mDurationSlider.TooltipText += "\n" + Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/TripPlanner:VisaNotHighEnough", visaMaxDuration + mTotalDurationMod);

                mDisabledClipper.Visible = true;

                Rect area = mDurationSlider.Area;
                float disabledAmount = (area.Width - kSliderPad) * ((float)(max - newIndex) / (float)(max)) + kDisabledPad;

                Rect disabledArea = mDisabledClipper.Area;
                mDisabledClipper.Area = new Rect(new Vector2(disabledArea.BottomRight.x - disabledAmount, disabledArea.TopLeft.y), disabledArea.BottomRight);

            }
            else
            {
                mDisabledClipper.Visible = false;
            }

            // Active width from the left edge. For example, width 220, value 1 and max 3 give
            // 200/3+20 ≈ 87 units.
            float activeAmount = (mDurationSlider.Area.Width - kSliderPad) * ((float)newValue / (float)(max)) + kEnabledPad;

            Rect activeArea = mActiveClipper.Area;
            
            mActiveClipper.Area = new Rect(activeArea.TopLeft, new Vector2(activeArea.TopLeft.x + activeAmount, activeArea.BottomRight.y));
            // Stores base days only; Validate and OnOKClick add the modifiers.
            mCurrentDuration = mDurations[newValue];

            Validate();
        }

        /// <summary>
        /// Hides the warning once it has been up for more than two seconds and resets the
        /// stopwatch. Until then, while the stopwatch runs, it reattaches itself to Tick so the
        /// check repeats. The handler is removed first so it is never attached twice.
        /// </summary>
        private void HideVisa()
        {
            mVisaWarning.Tick -= OnVisaTick;

            if (mStopWatch.GetElapsedTimeFloat() > kMinVisaWarningDuration)
            {
                mVisaWarning.Visible = false;
                mStopWatch.Reset();
            }
            else if (mStopWatch.IsRunning())
            {
                mVisaWarning.Tick += OnVisaTick;
            }
        }
        #endregion Helpers
        #region Event Handlers


        /// <summary>
        /// Enables the arrow that moves Sims out of the clicked grid: the right arrow for the
        /// candidate grid, the left for the party grid. Clicking a disabled entry clears the
        /// selection and disables that arrow.
        /// </summary>
        void OnGridItemClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            Audio.StartSound("ui_tertiary_button");

            Button arrow;

            if (sender.ID == (uint)ControlID.kSourceListGrid)
            {
                arrow = mRightArrow;
            }
            else
            {
                arrow = mLeftArrow;
            }

            if (!itemClicked.mWin.Enabled)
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
        /// Moves an enabled Sim to the other list. A double-click on the party grid moves it back
        /// to the candidates. The source grid's arrow is disabled either way before both grids are
        /// rebuilt.
        /// </summary>
        void OnGridItemDoubleClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            if (mBlockInput)
            {
                return;
            }

            int firstIndex = 0;
            int secondIndex = 1;

            if (sender.ID == (uint)ControlID.kTravelPartyGrid)
            {
                firstIndex = 1;
                secondIndex = 0;
            }

            ISimTravelInfo sim = itemClicked.mTag as ISimTravelInfo;

            if (sim != null && itemClicked.mWin.Enabled)
            {
                Audio.StartSound("ui_panel_shift");

                mSimTravelInfoList[firstIndex].Remove(sim);
                mSimTravelInfoList[secondIndex].Add(sim);
            }

            // Disable arrows
            if (firstIndex == 0)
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
        /// The left arrow moves the selected party Sim to the candidates; the right arrow moves the
        /// selected candidate into the party. The clicked arrow is disabled afterwards.
        /// </summary>
        void OnArrowClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mBlockInput)
            {
                return;
            }

            int firstIndex = 0;
            int secondIndex = 1;



            if (sender.ID == (uint)ControlID.kLeftArrow)
            {
                firstIndex = 1;
                secondIndex = 0;
            }

            ISimTravelInfo sim = mSimListGrid[firstIndex].SelectedTag as ISimTravelInfo;

            if (sim != null)
            {
                Audio.StartSound("ui_panel_shift");

                mSimTravelInfoList[firstIndex].Remove(sim);
                mSimTravelInfoList[secondIndex].Add(sim);
            }

            sender.Enabled = false;
            PopulateGrids();
        }

        /// <summary>
        /// Blocks any further input first, so repeated clicks can't build a second result.
        /// </summary>
        void OnOKClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mBlockInput)
            {
                return;
            }
            mBlockInput = true;

            if (eventArgs != null)
            {
                eventArgs.Handled = true;
            }

            // Collect results

            List<ISimDescription> sims = new List<Sims3.UI.CAS.ISimDescription>();
            IDestinationInfo dest = mDestinationGrid.SelectedTag as IDestinationInfo;
            

            // Same totals as Validate: base cost plus every traveler's cost, and base days plus
            // modifiers.
            int cost = dest.BaseCost(mCurrentDuration);
            int duration = mCurrentDuration;
            
            sims.Add(mActivator.SimDescription);
            cost += mActivator.Cost;
            duration += mTotalDurationMod;

            foreach (ISimTravelInfo info in mSimTravelInfoList[1])
            {
                sims.Add(info.SimDescription);
                cost += info.Cost;
            }

            mResult = new Result(duration, cost, mDestinationGrid.SelectedTag as IDestinationInfo, sims);

            OnTriggerOk();
        }

        void OnCancelClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mBlockInput)
            {
                return;
            }

            // mResult stays null, so Show returns null.
            OnTriggerCancel();
        }

        void OnDestinationGridItemClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            Audio.StartSound("ui_secondary_button");

            UpdateDestination(itemClicked.mTag as IDestinationInfo);
        }

        void OnDurationSliderChanged(WindowBase sender, UIValueChangedEventArgs args)
        {
            // User moves pass true so that going past the visa cap shows the warning.
            UpdateSlider(args.NewValue, true);
        }

        void OnSliderMouseUp(WindowBase sender, UIMouseEventArgs args)
        {
            // Releasing the slider starts hiding the warning, subject to the minimum display time.
            HideVisa();
        }

        void OnVisaTick(WindowBase sender, UIEventArgs args)
        {
            HideVisa();
        }
        #endregion Event Handlers
        

        // This method displays the ModalDialog as a singleton instance
        public static TripPlannerDialog.Result Show(List<TripPlannerDialog.IDestinationInfo> destinations, List<int> durations, List<ISimTravelInfo> simTravelInfoList, ISimTravelInfo defaultTraveler)
        {
            // Opens only when modal dialogs are enabled and no planner is already open. The result
            // is read once StartModal returns, so it is null unless OK was accepted.
            if (EnableModalDialogs && sDialog == null)
            {
                sDialog = new TripPlannerDialog(destinations, durations, simTravelInfoList, defaultTraveler, PauseMode.PauseSimulator);
                sDialog.StartModal();
                Result retVal = sDialog.mResult;
                sDialog = null;
                return retVal;
            }
            return null;
        }
        #region Singleton
        
        
        /// <summary>
        /// Holds the open planner while Show runs and guards against opening a second one.
        /// </summary>
        private static TripPlannerDialog sDialog = null;
        #endregion Singleton
    }   // ModalDialog
}
