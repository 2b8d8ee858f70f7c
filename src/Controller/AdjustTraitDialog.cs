/*
 * Runs a modal dialog in which one sim moves trait chips between their own inventory and another
 * sim's numbered chip slots. The constructor reads the installed chips, the unlocked slot count
 * and the inventory chips from the chip model. SetupControls then wires the seven slot windows and
 * the two header portraits, and BuildChipList fills the inventory table through
 * PopulateRowCallback. Every edit changes only the slot-indexed mRobotChips array, and each
 * handler then refreshes the view by calling UpdateRobotChips, BuildChipList and
 * UpdateInstallButtons, in that order. Accept hands the array to the model's Execute; cancel just
 * closes, and both dispose the double-click stopwatch.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.UI.CAS;

namespace Sims3.UI.Controller
{
    public class AdjustTraitDialog : ModalDialog
    {
        /// <summary>
        /// Controller for one inventory table row; it caches the chip's guid and installed flag,
        /// which the dialog's handlers read instead of going back to the chip object.
        /// </summary>
        public class TraitChipDialogRowController
        {
            public enum ColumnIds
            {
                /// <summary>
                /// Index into the row's cell lists; rows have a single column, so 0 addresses both
                /// its controller and its window.
                /// </summary>
                kChipColumn,
            };

            private ulong chipGuid;
            private string toolTipText;
            /// <summary>
            /// Screen position of the table, captured at construction; CreateTooltip anchors every
            /// tooltip to it instead of to the mouse.
            /// </summary>
            private Sims3.SimIFace.Vector2 tablePosition;
            private bool isInstalled;
            private TableThumbAndTextController traitChipEntry;

            public ulong ChipGuid 
            { 
                get
                {
                    return chipGuid;
                }
            }

            public bool IsInstalled
            {
                get
                {
                    return isInstalled;
                }
                // Installed rows are shown disabled, and the install handlers also refuse a row
                // with IsInstalled set; if called before the cell controller exists, only the flag
                // is stored.
                set
                {
                    isInstalled = value;
                    if (traitChipEntry != null)
                    {
                        traitChipEntry.Enabled = !IsInstalled;
                    }
                }
            }

            /// <summary>
            /// The context object must be an ITraitEntryInfo: each cast result is dereferenced
            /// directly, so any other type throws a NullReferenceException. The column 0 cell gets
            /// a thumb-and-text controller for name and icon, and its window is tagged with the
            /// trait so CreateTooltip can recover it from the window alone.
            /// </summary>
            public TraitChipDialogRowController(TableRow row, TableContainer table, object chip)   
            {                    
                List<CellController> cellControllers = row.CellControllers;
                List<WindowBase> cellWindows = row.CellWindows;
                
                cellControllers.Add(new TableThumbAndTextController(cellWindows[(int)ColumnIds.kChipColumn]));
                // WindowToScreen converts the table's position into screen coordinates.
                tablePosition = table.WindowToScreen(table.Position);
                traitChipEntry = cellControllers[(int)ColumnIds.kChipColumn] as TableThumbAndTextController;
	            traitChipEntry.Entry = Responder.Instance.LocalizationModel.LocalizeString((chip as ITraitEntryInfo).TraitNameInfo);
                traitChipEntry.ThumbnailToolTip = (chip as ITraitEntryInfo).TraitDescriptionInfoForGameplay(false);
                // The cell's tooltip is built on demand by CreateTooltip instead of being a fixed
                // string.
                cellWindows[(int)ColumnIds.kChipColumn].CreateTooltipCallbackFunction = new WindowBase.CreateTooltipCallback(CreateTooltip);
                cellWindows[(int)ColumnIds.kChipColumn].Tag = chip as ITraitEntryInfo;
                toolTipText = (chip as ITraitEntryInfo).TraitDescriptionInfoForGameplay(false);
	            traitChipEntry.Icon = (chip as ITraitEntryInfo).IconKey;
                chipGuid = (chip as ITraitEntryInfo).TraitGuid;
            }

            /// <summary>
            /// Returns null, so no tooltip appears, when the hovered window's Tag is not a trait.
            /// The slot type checks university graduate first, then social group, and otherwise
            /// stays Normal. The tooltip is shifted right by half its width (floored) and raised by
            /// its full height above the table origin; for a table at (400, 300) and a 251 by 120
            /// tooltip, 251 / 2 = 125.5 floors to 125, giving (525, 180).
            /// </summary>
            public Tooltip CreateTooltip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
            {                
                ITraitEntryInfo trait = parent.Tag as ITraitEntryInfo;
                IHudModel hudModel = Responder.Instance.HudModel;
                if (trait != null)
                {
                    TraitSlot traitSlot = TraitSlot.Normal;

                    if (hudModel.IsUniversityGraduateTrait(trait))
                    {
                        traitSlot = TraitSlot.UniversityGraduate;
                    }
                    else if (hudModel.IsSocialGroupTrait(trait))
                    {
                        traitSlot = TraitSlot.SocialGroup;
                    }
                    
                    Tooltip tooltip = new CASTraitsTooltip(trait, hudModel.SimTraits, hudModel.GetSimDescription().IsFemale, false, hudModel.IsTraitReinforced(trait), false, traitSlot);                    
                    tooltipPosition = tablePosition;                    
		            tooltipPosition.x = tooltipPosition.x + (float)System.Math.Floor(Convert.ToDouble(tooltip.TooltipWindow.Area.Width / 2.0f));
                    tooltipPosition.y = tooltipPosition.y - tooltip.TooltipWindow.Area.Height;
                    return tooltip;
                }
                return null;
            }
        }

        /// <summary>
        /// TraitSlot1 to TraitSlot7 are consecutive, so SetupControls finds slot i's window by
        /// adding i to TraitSlot1.
        /// </summary>
        private enum ControlID : uint
        {
              AcceptButton      = 0x0C5A12D0
            , CloseButton       = 0x05DB9700

            , TraitSlot1        = 0x0F5EBF50
            , TraitSlot2        = 0x0F5EBF51
            , TraitSlot3        = 0x0F5EBF52
            , TraitSlot4        = 0x0F5EBF53
            , TraitSlot5        = 0x0F5EBF54
            , TraitSlot6        = 0x0F5EBF55
            , TraitSlot7        = 0x0F5EBF56

            , TableContainer    = 0x0F5EBF57
            , RobotThumbnail    = 0x0F6409A0
            , ActorThumbnail    = 0x0F6409A1

            , ActorName         = 0x0F641540
            , RobotName         = 0x0F641541
        };

        static string kLayoutName = "AdjustTraitDialog";
        /// <summary>
        /// Sizes ChipSlots and mRobotChips and bounds every slot loop; it must match the number of
        /// TraitSlot ids above.
        /// </summary>
        static uint kMaxNumberOfSlots = 7;
        /// <summary>
        /// Two left presses on slot thumbnails less than this many seconds apart count as a double
        /// click. The one timer is shared by all slots, so the slot under the second press is the
        /// one that gets cleared.
        /// </summary>
        const float kDoubleClickTimeS = 0.25f;
        static int kExportID = 0x1;

        /// <summary>
        /// Child controls of one slot window. The Visible flags of the locked, fixed and loaded
        /// backgrounds serve as the slot's state: UpdateInstallButtons and UpdateRobotChips read
        /// them to decide what the slot may do.
        /// </summary>
        private struct TraitChipSlot
        {
            public Window ChipSlot;
            public Window ChipThumbnail;
            public Button ChipSlotInstall;
            public Button ChipSlotRemove;
            public Window ChipLockedBackground;
            public Window ChipFixedBackground;
            public Window ChipLoadedBackground;

            private enum ControlID : uint
            {
                  ChipThumbnail         = 0x0F5EC550
                , RemoveButton          = 0x0F5EC551
                , InstallButton         = 0x0F5EC552
                , ChipFullBackground    = 0x0F613A30

                , ChipLockedBackground  = 0x0F6139D0
                , ChipFixedBackground   = 0x0F613A60
            };

            /// <summary>
            /// Every slot starts locked; SetupControls hides the locked background only for slots
            /// below the unlocked count.
            /// </summary>
            public TraitChipSlot(Window slot)
            {
                ChipSlot = slot;
                ChipThumbnail = (this.ChipSlot.GetChildByID((uint)ControlID.ChipThumbnail, true)) as Window;
                ChipSlotInstall = (this.ChipSlot.GetChildByID((uint)ControlID.InstallButton, true)) as Button;
                ChipSlotRemove = (this.ChipSlot.GetChildByID((uint)ControlID.RemoveButton, true)) as Button;
                ChipLockedBackground = (this.ChipSlot.GetChildByID((uint)ControlID.ChipLockedBackground, true)) as Window;
                ChipFixedBackground = (this.ChipSlot.GetChildByID((uint)ControlID.ChipFixedBackground, true)) as Window;
                ChipLoadedBackground = (this.ChipSlot.GetChildByID((uint)ControlID.ChipFullBackground, true)) as Window;

                ChipLockedBackground.Visible = true;
            }
        }

        /// <summary>
        /// The model array returned by GetRobotChips replaces the one from mRobotChips'
        /// initializer. The inventory list is computed from those chips, and SetupControls must run
        /// before BuildChipList because it creates mTableContainer.
        /// </summary>
        public AdjustTraitDialog(ulong simID, ulong targetSimID) : base(kLayoutName, kExportID, true, PauseMode.PauseSimulator, null)
        {
            this.mSimID = simID;
            this.mTargetSimID = targetSimID;
	        mAdjustTraitChipModel = Responder.Instance.AdjustTraitChipModel;
            mHouseholdRobot = mAdjustTraitChipModel.IsTargetInHousehold(mSimID, mTargetSimID);

            mRobotChips = mAdjustTraitChipModel.GetRobotChips(mTargetSimID);
            mNumUnlockedSlots = mAdjustTraitChipModel.GetNumberOfUnlockedChipSlots(mTargetSimID);
	        mAllChipsInInventory = mAdjustTraitChipModel.GetChipsInInventory(mRobotChips, mSimID);

            SetupControls();
            BuildChipList();
        }

        private List<ITraitEntryInfo> mAllChipsInInventory;
        private uint mNumUnlockedSlots;
        private Window mActorThumbnail, mRobotThumbnail;
        private Text mActorName, mRobotName;
        private bool mHouseholdRobot = true;
        private IAdjustTraitChipModel mAdjustTraitChipModel;
        private ulong mSimID, mTargetSimID;
        private TableContainer mTableContainer;        
        private Sims3.SimIFace.StopWatch mDoubleClickTimer;
        /// <summary>
        /// Indexed by slot number, the same index used by mRobotChips.
        /// </summary>
        private AdjustTraitDialog.TraitChipSlot[] ChipSlots = new AdjustTraitDialog.TraitChipSlot[kMaxNumberOfSlots];
        /// <summary>
        /// Chip per slot, with null meaning empty. The dialog edits this array in place and passes
        /// it to the model's Execute on accept.
        /// </summary>
        private ITraitEntryInfo[] mRobotChips = new ITraitEntryInfo[kMaxNumberOfSlots];

        private void SetupControls()
        {
            Button accept = (mModalDialogWindow.GetChildByID((uint)ControlID.AcceptButton, true) as Button);
            accept.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAcceptClicked);
            Button close = (mModalDialogWindow.GetChildByID((uint)ControlID.CloseButton, true) as Button);
            close.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCancelClicked);

            // Setup the robot chips
            for (uint  i = 0; i < kMaxNumberOfSlots; i++)
            {
                // Each slot's buttons and thumbnail are tagged with its index, so a single handler
                // serves all seven slots; the tag holds a boxed uint, which the handlers read back
                // with Convert.ToInt32.
                ChipSlots[i] = new AdjustTraitDialog.TraitChipSlot(mModalDialogWindow.GetChildByID((uint)((uint)ControlID.TraitSlot1 + i), true) as Window);
                ChipSlots[i].ChipSlotInstall.Click += new UIEventHandler<UIButtonClickEventArgs>(OnInstallClicked);
                ChipSlots[i].ChipSlotRemove.Click += new UIEventHandler<UIButtonClickEventArgs>(OnRemoveClicked);
                ChipSlots[i].ChipSlotInstall.Tag = i;
                ChipSlots[i].ChipSlotRemove.Tag = i;
                ChipSlots[i].ChipThumbnail.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnRobotChipMouseDown);
                ChipSlots[i].ChipThumbnail.Tag = i;

                // Slots at or beyond the unlocked count stay locked and never get a remove button
                // or icon here; with 3 unlocked slots, slots 0 to 2 open and 3 to 6 stay locked.
                if (i < mNumUnlockedSlots)
                {
                    ChipSlots[i].ChipLockedBackground.Visible = false;
                   
                    if (mRobotChips[i] != null)
                    {
                        ChipSlots[i].ChipLoadedBackground.Visible = true;
                        ChipSlots[i].ChipSlotRemove.Visible = true;
                        ChipSlots[i].ChipThumbnail.SetImage(mRobotChips[i].IconKey);
                        ChipSlots[i].ChipThumbnail.TooltipText = Responder.Instance.LocalizationModel.LocalizeString(mRobotChips[i].TraitNameInfo);
                    }
                }
            }

            mTableContainer = (mModalDialogWindow.GetChildByID((uint)ControlID.TableContainer, false) as TableContainer);
            mTableContainer.SelectionChanged += new UIEventHandler<UISelectionChangeEventArgs>(OnRowSelected);
            mTableContainer.ItemDoubleClicked += new TableContainer.ItemGridItemClickedEventHandler(OnChipDoubleClicked);

            mActorThumbnail = mModalDialogWindow.GetChildByID((uint)ControlID.ActorThumbnail, false) as Window;
            mActorName = mModalDialogWindow.GetChildByID((uint)ControlID.ActorName, false) as Text;

            // Each header control may be absent and is null-checked. A portrait shows a medium
            // headshot thumbnail of that sim's game object.
            if (mActorThumbnail != null)
            {
                // Get Object's thumbnail
                ImageDrawable thumb = (mActorThumbnail.Drawable as ImageDrawable);
                ObjectGuid thumbnailGuid = mAdjustTraitChipModel.GetSimGuid(mSimID);
                ThumbnailKey thumbKey = Responder.Instance.HudModel.GetThumbnailForGameObject(thumbnailGuid, ThumbnailSize.kMedium, 0);
                thumbKey.mCamera = ThumbnailCamera.kHeadshot;
                thumb.Image = UIManager.GetThumbnailImage(thumbKey, thumb.Image);
                mActorThumbnail.Invalidate();
                mActorThumbnail.Visible = true;
            }

            if (mActorName != null)
            {
                mActorName.Caption = mAdjustTraitChipModel.GetSimName(mSimID);
            }

            mRobotThumbnail = mModalDialogWindow.GetChildByID((uint)ControlID.RobotThumbnail, false) as Window;
            mRobotName = mModalDialogWindow.GetChildByID((uint)ControlID.RobotName, false) as Text;

            if (mRobotThumbnail != null)
            {
                // Get Object's thumbnail
                ImageDrawable thumb = (mRobotThumbnail.Drawable as ImageDrawable);
                ObjectGuid thumbnailGuid = mAdjustTraitChipModel.GetSimGuid(mTargetSimID);
                ThumbnailKey thumbKey = Responder.Instance.HudModel.GetThumbnailForGameObject(thumbnailGuid, ThumbnailSize.kMedium, 0);
                thumbKey.mCamera = ThumbnailCamera.kHeadshot;
                thumb.Image = UIManager.GetThumbnailImage(thumbKey, thumb.Image);
                mRobotThumbnail.Invalidate();
                mRobotThumbnail.Visible = true;
            }

            if (mRobotName != null)
            {
                mRobotName.Caption = mAdjustTraitChipModel.GetSimName(mTargetSimID);
            }

            // Created once here; OnAcceptClicked and OnCancelClicked dispose it and set it to
            // null.
            if(mDoubleClickTimer == null)
            {
                mDoubleClickTimer = StopWatch.Create(StopWatch.TickStyles.kClock | StopWatch.TickStyles.kAccurateTimer);   
            }
        }

        /// <summary>
        /// Rebuilds the whole table on every change, because PopulateRowCallback is where each
        /// row's installed state is decided. The first visible row is saved, and then clamped so
        /// the last page stays full: with 10 rows, 4 visible and row 8 at the top, 8 + 4 &gt; 10,
        /// so the table scrolls to row 6.
        /// </summary>
        private void BuildChipList()
        {
            int visibleItem = -1;
            int visibleColumn = -1;

            // Save current scroll position
            mTableContainer.GetFirstVisibleCell(ref visibleColumn, ref visibleItem);
            
            // Clear Table 
            mTableContainer.Clear();
            mTableContainer.Flush();

            // Set up table editor and populate
            TableContainer.TablePopulateCallback callback = new TableContainer.TablePopulateCallback(PopulateRowCallback);
            mTableContainer.BeginPopulating(callback, mAllChipsInInventory, 100);
            mTableContainer.Invalidate();

            // Resume Scroll position
            if ((visibleItem + mTableContainer.VisibleRows) > ((uint)mTableContainer.NumberRows))
            {
                visibleItem = mTableContainer.NumberRows - (int)mTableContainer.VisibleRows;
            }
            mTableContainer.ScrollRowToTop(visibleItem);
        }

        /// <summary>
        /// Called once per inventory item; a null context adds no row and returns false. A row is
        /// marked installed when any slot holds a chip with the same TraitGuid, so a separate
        /// inventory chip of an already installed trait is disabled too.
        /// </summary>
        private bool PopulateRowCallback(TableContainer table, TableRow newRow, object context)
        {
            if (context == null)
                return false;

            newRow.RowController = new AdjustTraitDialog.TraitChipDialogRowController(newRow, mTableContainer, context);

            // Disable Chips that are already installed
            ITraitEntryInfo currentChip = context as ITraitEntryInfo;
            if (currentChip != null)
            {
                foreach (ITraitEntryInfo chip in mRobotChips)
                {
                    if (chip != null && chip.TraitGuid == currentChip.TraitGuid)
                    {
                        (newRow.RowController as AdjustTraitDialog.TraitChipDialogRowController).IsInstalled = true;
                    }
                }
            }

            table.AddRow(newRow);

            return true;
        }

        /// <summary>
        /// Entry point: builds the dialog, which loads its state from the model, and runs it
        /// modally.
        /// </summary>
        public static void Show(ulong simID, ulong targetSimID)
        {            
            AdjustTraitDialog dialog = new AdjustTraitDialog(simID, targetSimID);
            dialog.StartModal();
        }

        /// <summary>
        /// When a table row is selected, each slot that is not loaded, locked or fixed, as read
        /// from its backgrounds, shows its install button. With no selection, each visible install
        /// button is hidden, and a loaded slot that is not fixed shows its remove button again.
        /// </summary>
        private void UpdateInstallButtons()
        {
            int chipSelected = mTableContainer.SelectedItem;

            if (chipSelected >= 0)
            {
                for (int i = 0; i < kMaxNumberOfSlots; i++)
                {
                    if (!ChipSlots[i].ChipLoadedBackground.Visible && !ChipSlots[i].ChipLockedBackground.Visible && !ChipSlots[i].ChipFixedBackground.Visible)
                    {
                        ChipSlots[i].ChipSlotInstall.Visible = true;
                    }
                }
            }
            else
            {
                for (int j = 0; j < kMaxNumberOfSlots; j++)
                {
                    if (ChipSlots[j].ChipSlotInstall.Visible)
                    {
                        ChipSlots[j].ChipSlotInstall.Visible = false;
                        if (ChipSlots[j].ChipLoadedBackground.Visible && !ChipSlots[j].ChipFixedBackground.Visible)
                        {
                            ChipSlots[j].ChipSlotRemove.Visible = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Brings the slot visuals in line with mRobotChips and skips fixed slots. Empty slots hide
        /// their icon and reset it to the invalid resource key. Locked state is never touched here.
        /// The loop bound comes from mRobotChips, so both arrays must have the same length.
        /// </summary>
        private void UpdateRobotChips()
        {
            for (int i = 0; i < mRobotChips.Length; i++)
            {
                if (!ChipSlots[i].ChipFixedBackground.Visible)
                {
                    if (mRobotChips[i] != null)
                    {
                        ChipSlots[i].ChipLoadedBackground.Visible = true;
                        ChipSlots[i].ChipSlotRemove.Visible = true;
                        ChipSlots[i].ChipThumbnail.Visible = true;
                        ChipSlots[i].ChipThumbnail.SetImage(mRobotChips[i].IconKey);
                        ChipSlots[i].ChipThumbnail.TooltipText = Responder.Instance.LocalizationModel.LocalizeString(mRobotChips[i].TraitNameInfo);
                    }
                    else
                    {
                        ChipSlots[i].ChipLoadedBackground.Visible = false;
                        ChipSlots[i].ChipSlotRemove.Visible = false;
                        ChipSlots[i].ChipThumbnail.Visible = false;
                        ChipSlots[i].ChipThumbnail.SetImage(ResourceKey.kInvalidResourceKey);
                    }
                }
            }
        }

        /// <summary>
        /// Execute receives the edited array and both sim ids; the dialog ends with the same result
        /// code as on cancel.
        /// </summary>
        private void OnAcceptClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mAdjustTraitChipModel.Execute(mRobotChips, mSimID, mTargetSimID);
            if (mDoubleClickTimer != null)
            {
                mDoubleClickTimer.Dispose();
                mDoubleClickTimer = null;
            }
            this.EndDialog(0);
        }

        private void OnCancelClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            if (mDoubleClickTimer != null)
            {
                mDoubleClickTimer.Dispose();
                mDoubleClickTimer = null;
            }
            this.EndDialog(0);
        }

        /// <summary>
        /// Puts the first inventory chip whose TraitGuid matches the selected row into the clicked
        /// slot, replacing any chip already there. The table and buttons are rebuilt even when
        /// nothing was installed.
        /// </summary>
        private void OnInstallClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            int chipSelected = mTableContainer.SelectedItem;
            int chipSlot = Convert.ToInt32(sender.Tag);

            if (chipSelected >= 0)
            {
                TraitChipDialogRowController trait = mTableContainer.GetRow(chipSelected).RowController as AdjustTraitDialog.TraitChipDialogRowController;

                if (trait != null && !trait.IsInstalled)
                {
                    foreach (ITraitEntryInfo chip in mAllChipsInInventory)
                    {
                        if (chip.TraitGuid == trait.ChipGuid)
                        {
                            mRobotChips[chipSlot] = chip;
                            UpdateRobotChips();
                            break;
                        }
                    }
                }
            }

            BuildChipList();
            UpdateInstallButtons();
        }
        
        /// <summary>
        /// The first left press starts the timer. Every left press restarts it, so each press is
        /// timed from the one before: presses at 0 s and 0.2 s clear the slot, because 0.2 is below
        /// 0.25. Clearing an empty slot does nothing.
        /// </summary>
        private void OnRobotChipMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                if (mDoubleClickTimer.IsRunning() && mDoubleClickTimer.GetElapsedTimeFloat() < kDoubleClickTimeS)
                {
                    int chipSlot = Convert.ToInt32(sender.Tag);

                    if (mRobotChips[chipSlot] != null)
                    {
                        mRobotChips[chipSlot] = null;
                        UpdateRobotChips();
                        BuildChipList();
                        UpdateInstallButtons();
                    }
                }
                mDoubleClickTimer.Restart();
            }
        }

        /// <summary>
        /// Clears the slot without any check and refreshes the view in the same order as the other
        /// handlers.
        /// </summary>
        private void OnRemoveClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            int chipSlot = Convert.ToInt32(sender.Tag);
            mRobotChips[chipSlot] = null;

            UpdateRobotChips();
            BuildChipList();
            UpdateInstallButtons();
        }

        /// <summary>
        /// Refreshes the install buttons only when a row that is not installed is selected.
        /// Deselecting a row, or selecting an installed one, leaves the buttons as they were.
        /// </summary>
        private void OnRowSelected(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            int selectedItem = mTableContainer.SelectedItem;

            if (selectedItem >= 0)
            {
                TraitChipDialogRowController row = mTableContainer.GetRow(selectedItem).RowController as AdjustTraitDialog.TraitChipDialogRowController;
                if (row != null && !row.IsInstalled)
                {                    
                    UpdateInstallButtons();
                }
            }
        }

        /// <summary>
        /// Installs into the lowest-numbered unlocked empty slot and does nothing when all unlocked
        /// slots are full; with 4 unlocked slots and slots 0 and 2 filled, the chip goes into slot
        /// 1. The chip comes from the table's SelectedItem, not from the row argument.
        /// </summary>
        private void OnChipDoubleClicked(TableContainer sender, TableRow row)
        {
            int nextSlot = -1;
            //Installs next available Chip
            for (int i = 0; i < kMaxNumberOfSlots; i++)
            {
                if (i < mNumUnlockedSlots && mRobotChips[i] == null)
                {
                    nextSlot = i;
                    break;
                }                
            }
            
            if(nextSlot < 0)
            {
                return;
            }
            int chipSelected = mTableContainer.SelectedItem;

            if (chipSelected >= 0)
            {
                TraitChipDialogRowController trait = mTableContainer.GetRow(chipSelected).RowController as AdjustTraitDialog.TraitChipDialogRowController;

                if (trait != null && !trait.IsInstalled)
                {
                    foreach (ITraitEntryInfo chip in mAllChipsInInventory)
                    {
                        if (chip.TraitGuid == trait.ChipGuid)
                        {
                            mRobotChips[nextSlot] = chip;
                            UpdateRobotChips();
                            break;
                        }
                    }
                }
            }

            BuildChipList();
            UpdateInstallButtons();
        }
    }
}
