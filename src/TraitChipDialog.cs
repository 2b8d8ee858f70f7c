/*
 * Shows a modal dialog that pauses the simulator and lists trait chip schematics in a three-column
 * table. It returns the chosen schematic's creation GUID, or "Invalid" when it is cancelled or
 * refused. The constructor wires the controls and calls BuildSchematicList, which clears the table
 * and feeds each entry of the full list to PopulateRowCallback. There, every entry gets a
 * TraitChipDialogRowController that fills its cells and decides whether it is craftable, and
 * ShouldDisplayRecipe keeps or drops the row according to the current filter and the unlearned
 * check box. Changing either control schedules another rebuild, and selecting a row enables Create
 * only for a craftable schematic.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;

using Sims3.SimIFace;

namespace Sims3.UI
{
    public class TraitChipDialog : ModalDialog
    {
        /// <summary>
        /// Result returned when nothing was created: on cancel, before any choice is made, or when
        /// Show refuses to open.
        /// </summary>
        private const string kInvalidCreation = "Invalid";
        /// <summary>
        /// Number of component slots per schematic; the row controller reads this many entries of
        /// mComponents, so every schematic needs at least three.
        /// </summary>
        private const int kMaxComponents = 3;
        private const int kMaxTooltipWidth = 320;
        
        private static string kLayoutName = "CreateTraitChipDialog";
        private static int kExportID = 1;

        private enum ControlIds : uint
        {
            kTableController        = 0x0D5B4F70,
            kCancelButton           = 0x0D5B4F71,
            kCreateButton           = 0x0D5B4F72,
            kTitleText              = 0x0D5B4F73,
            kFilterCombobox         = 0x0D5B4F74,
            kUnlearnedCheckBox      = 0x0D5B4F75,

            kSkillColumn            = 0x0D5B4F80,
            kSchematicColumn        = 0x0D5B4F81,
            kComponentColumn        = 0x0D5B4F82,
        };

        /// <summary>
        /// These values double as combo box indexes, because OnSchematicFilterChanged casts the
        /// selected index straight to this enum, so the combo entries must be added in this order.
        /// </summary>
        private enum SchematicFilters : uint
        {
            kAllSchematics = 0,
            kAvailableComponents,
            kLearnedSchematics,
        };

        public class TraitChipDialogRowController
        {
            /// <summary>
            /// Cell order in each row, which has to match the order in which the constructor
            /// appends the cell controllers.
            /// </summary>
            private enum ColumnIds : int
            {
                kSchematicLevel = 0,
                kSchematic,
                kComponent,
            }

            private string mSchematicGuid;
            /// <summary>
            /// True only when the schematic is learned and all three component slots report
            /// Available.
            /// </summary>
            private bool isCraftable = false;

            public string SchematicId
            {
                get { return mSchematicGuid; }
            }

            public bool Craftable
            {
                get { return isCraftable; }
            }

            /// <summary>
            /// Tooltip callback for the schematic thumbnail: it wraps the thumbnail window's own
            /// tooltip text in a simple text tooltip no wider than kMaxTooltipWidth, and it leaves
            /// tooltipPosition unchanged.
            /// </summary>
            private Tooltip CreateTooltip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
            {
                SimpleTextTooltip tooltip = new SimpleTextTooltip(parent.TooltipText, false, "SimpleTextTooltip", 1, kMaxTooltipWidth);
                return tooltip;
            }

            public TraitChipDialogRowController(TableRow row, TableContainer table, TraitChipSchematicEntry schematic, bool isLearned)
            {
                List<CellController> cellControllers = row.CellControllers;
                List<WindowBase> windows = row.CellWindows;

                // Controllers are appended in ColumnIds order, so the index casts below find the
                // matching controller for each cell window.
                cellControllers.Add(new TableTextController(windows[(int)ColumnIds.kSchematicLevel]));
                cellControllers.Add(new TableThumbAndTextController(windows[(int)ColumnIds.kSchematic]));
                cellControllers.Add(new TraitChipTableThreeTumbController(windows[(int)ColumnIds.kComponent], kMaxComponents));

                TableTextController chipLevel = cellControllers[(int)ColumnIds.kSchematicLevel] as TableTextController;
                chipLevel.Entry = schematic.mCreationLevel.ToString();
                chipLevel.SortValue = schematic.mCreationLevel;

                // An unlearned schematic stays listed, but each of its three cells is disabled.
                if (!isLearned)
                {
                    chipLevel.Enabled = false;
                }

                TableThumbAndTextController chip = cellControllers[(int)ColumnIds.kSchematic] as TableThumbAndTextController;

                chip.Thumbnail = schematic.mCreationImage;
                chip.Entry = schematic.mCreationName;
                // The thumbnail tooltip is the name, a blank line, then the description, and it is
                // rendered through CreateTooltip.
                chip.ThumbnailToolTip = schematic.mCreationName + "\n\n" + schematic.mCreationDesc;
                chip.ThumbnailTooltipCallback = new WindowBase.CreateTooltipCallback(CreateTooltip);

                if (!isLearned)
                {
                    chip.Enabled = false;
                }

                ThumbnailKey[] thumbnails = new ThumbnailKey[kMaxComponents];
                string[] tooltips = new string[kMaxComponents];
                Color[] tints = new Color[kMaxComponents];
                bool[] visible = new bool[kMaxComponents];

                TraitChipTableThreeTumbController component = cellControllers[(int)ColumnIds.kComponent] as TraitChipTableThreeTumbController;

                // Craftability starts from whether the schematic is learned, and any unavailable
                // slot in the loop clears it.
                isCraftable = isLearned;
                int weightedCrafty = 0;

                // Every slot is processed, including hidden ones: a slot with an invalid image key
                // is hidden and not counted in weightedCrafty, but its Available flag still
                // affects craftability.
                for (uint i = 0; i < kMaxComponents; ++i)
                {
                    thumbnails[i] = schematic.mComponents[i].ImageKey;
                    tooltips[i] = schematic.mComponents[i].Tooltip;
                    visible[i] = true;
                    if (schematic.mComponents[i].ImageKey == ThumbnailKey.kInvalidThumbnailKey)
                    {
                        visible[i] = false;
                    }
                    else
                    {
                        weightedCrafty++;
                    }
                    // Unavailable components get a different tint from available ones and make the
                    // schematic uncraftable.
                    if (schematic.mComponents[i].Available)
                    {
                        tints[i] = new Color(0xFFFFFFFF);
                    }
                    else
                    {
                        tints[i] = new Color(0xFF808080);
                        isCraftable = false;
                    }
                    component.SetCount(i, schematic.mComponents[i].Count);
                }

                component.Thumbnails = thumbnails;
                component.ToolTips = tooltips;
                component.ShadeValues = tints;
                component.ThumbnailsVisible = visible;

                // An unlearned row also disables the component cell and shows a localized
                // unlearned caption in it.
                if (!isLearned)
                {
                    component.Enabled = false;
                    component.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/EP11/TraitChipCreation:UnlearnedSchematic");
                    component.TextVisible = true;
                }

                // Sort key for the component column: craftable rows get minus the number of empty
                // slots, and other rows get the number of shown slots. For example, craftable with
                // 2 shown slots gives 0 - (3 - 2) = -1, craftable with 3 gives 0, and uncraftable
                // with 2 shown gives 3 - 1 = 2, so craftable rows fall in -3..0 and uncraftable
                // rows in 0..3.
                component.SortValue = (isCraftable ? 0 : kMaxComponents) - (kMaxComponents - weightedCrafty);

                mSchematicGuid = schematic.mCreationGuid;
            }
        };

        private TableContainer mSchematicTable;
        private Button mCreateButton;
        private ComboBox mFilterComboBox;
        private Button mDisplayUnlearnedCheckBox;
        /// <summary>
        /// The full list supplies the rows, while the known list only decides learned state; a null
        /// known list leaves the table empty.
        /// </summary>
        private List<TraitChipSchematicEntry> mKnownSchematicList = null;
        private List<TraitChipSchematicEntry> mAllSchematicList = null;
        /// <summary>
        /// Starts as kInvalidCreation and becomes a row's SchematicId only when Create or OK picks
        /// a selected row.
        /// </summary>
        private string mResult;
        private SchematicFilters mCurrentFilter;

        public string Result
        {
            get { return mResult; }
        }

        public static string Show(List<TraitChipSchematicEntry> allSchematicList, List<TraitChipSchematicEntry> knownSchematicList)
        {
            // While a screen grab is running, the dialog is not shown and kInvalidCreation is
            // returned.
            if (ScreenGrabController.InProgress)
            {
                return kInvalidCreation;
            }

            using (TraitChipDialog dialog = new TraitChipDialog(allSchematicList, knownSchematicList))
            {
                // Result is read after StartModal returns and before the using block disposes the
                // dialog.
                dialog.StartModal();

                return dialog.Result;
            }
        }

        public TraitChipDialog(List<TraitChipSchematicEntry> allSchematicList, List<TraitChipSchematicEntry> knownSchematicList)
            : base(kLayoutName, kExportID, true, ModalDialog.PauseMode.PauseSimulator, null)
        {
            ILocalizationModel languageModel = Responder.Instance.LocalizationModel;
            
            mSchematicTable = mModalDialogWindow.GetChildByID((uint)ControlIds.kTableController, true) as TableContainer;
            mSchematicTable.SelectionChanged += new UIEventHandler<UISelectionChangeEventArgs>(OnRowSelected);
            
            // Each column header is optional, and a missing one is skipped; setting the id
            // properties localizes and applies the caption and tooltip at once.
            ColumnControl cColumn = mSchematicTable.GetChildByID((uint)ControlIds.kSkillColumn, true) as ColumnControl;

            if(cColumn != null)
            {
                cColumn.HeaderCaptionId = "Gameplay/Skills/EP11/BotMaking/SkillJournal:SkillLevelName";
                cColumn.HeaderTooltipTextId = "UI/Tooltip/EP11/TraitChipCreation:LevelColumnTooltip";
            }

            cColumn = mSchematicTable.GetChildByID((uint)ControlIds.kSchematicColumn, true) as ColumnControl;
            if (cColumn != null)
            {
                cColumn.HeaderCaptionId = "UI/Caption/EP11/TraitChipCreation:SchematicTitle";
                cColumn.HeaderTooltipTextId = "UI/Tooltip/EP11/TraitChipCreation:SchematicColumnTooltip";
            }

            cColumn = mSchematicTable.GetChildByID((uint)ControlIds.kComponentColumn, true) as ColumnControl;
            if (cColumn != null)
            {
                cColumn.HeaderCaptionId = "UI/Caption/EP11/TraitChipCreation:ComponentTitle";
                cColumn.HeaderTooltipTextId = "UI/Tooltip/EP11/TraitChipCreation:ComponentColumnTooltip";
            }

            mKnownSchematicList = knownSchematicList;
            mAllSchematicList = allSchematicList;

            // Any close other than Create or OK therefore returns kInvalidCreation.
            mResult = kInvalidCreation;

            // Cancel button
            Button cancelButton = mModalDialogWindow.GetChildByID((uint)ControlIds.kCancelButton, true) as Button;
            cancelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCloseButtonClick);

            // Create button
            mCreateButton = mModalDialogWindow.GetChildByID((uint)ControlIds.kCreateButton, true) as Button;
            if (mCreateButton != null)
            {
                mCreateButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCreateClicked);
                // Create stays disabled, with a tooltip saying why, until OnRowSelected finds a
                // craftable row.
                mCreateButton.Enabled = false;
                mCreateButton.TooltipText = languageModel.LocalizeString("UI/Caption/EP11/TraitChipCreation:CannotCreate");
            }

            // Title text
            Text titleText = mModalDialogWindow.GetChildByID((uint)ControlIds.kTitleText, true) as Text;
            if (titleText != null)
            {
                titleText.Caption = languageModel.LocalizeString("UI/Caption/EP11/TraitChipCreation:DialogTitle");
            }

            mCurrentFilter = SchematicFilters.kAllSchematics;
            mFilterComboBox = mModalDialogWindow.GetChildByID((uint)ControlIds.kFilterCombobox, true) as ComboBox;
            mFilterComboBox.ValueList.Add(languageModel.LocalizeString("UI/Caption/EP11/TraitChipCreation:FilterAllSchematics"), SchematicFilters.kAllSchematics);
            mFilterComboBox.ValueList.Add(languageModel.LocalizeString("UI/Caption/EP11/TraitChipCreation:FilterHasComponents"), SchematicFilters.kAvailableComponents);
            // The selection is set before SelectionChange is hooked, so the initial value cannot
            // trigger a rebuild through OnSchematicFilterChanged.
            mFilterComboBox.CurrentSelection = (uint)mCurrentFilter;
            mFilterComboBox.SelectionChange += new UIEventHandler<UISelectionChangeEventArgs>(OnSchematicFilterChanged);

            mDisplayUnlearnedCheckBox = mModalDialogWindow.GetChildByID((uint)ControlIds.kUnlearnedCheckBox, true) as Button;
            if (mDisplayUnlearnedCheckBox != null)
            {
                mDisplayUnlearnedCheckBox.Caption = languageModel.LocalizeString("UI/Caption/EP11/TraitChipCreation:ShowUnlearned");
                mDisplayUnlearnedCheckBox.TooltipText = languageModel.LocalizeString("UI/Tooltip/EP11/TraitChipCreation:ShowUnlearned");
                mDisplayUnlearnedCheckBox.Click += new UIEventHandler<UIButtonClickEventArgs>(OnUnlearnedCheckBoxClicked);
                mDisplayUnlearnedCheckBox.Selected = false;
                mDisplayUnlearnedCheckBox.Enabled = true;

                // The check box's first child also gets the caption, when that child is a Text
                // control.
                Text checkBoxText = mDisplayUnlearnedCheckBox.GetChildByIndex(0) as Text;
                if (checkBoxText != null)
                {
                    checkBoxText.Caption = languageModel.LocalizeString("UI/Caption/EP11/TraitChipCreation:ShowUnlearned");
                }
            }

            // OnCloseButtonClick ends the dialog with this id.
            CancelID = (uint)ControlIds.kCancelButton;

            // Runs last because ShouldDisplayRecipe reads the filter, the check box and both lists
            // set above.
            BuildSchematicList();
        }

        private void BuildSchematicList()
        {
            // Clearing and flushing first makes each rebuild start from an empty table instead of
            // adding rows to the old ones.
            mSchematicTable.Clear();
            mSchematicTable.Flush();

            if (mKnownSchematicList != null)
            {
                TableContainer.TablePopulateCallback callback = new TableContainer.TablePopulateCallback(PopulateRowCallback);
                // Rows come from the full list, but the null check is on the known list, because
                // PopulateRowCallback and ShouldDisplayRecipe use the known list for every entry.
                mSchematicTable.BeginPopulating(callback, mAllSchematicList, 100);
            }

            mSchematicTable.Invalidate();
        }

        private bool PopulateRowCallback(TableContainer table, TableRow newRow, object context)
        {
            // A null context marks the end of population: the first row, if any, is selected, the
            // Create button is refreshed for it, and false is returned; each real entry returns
            // true.
            if (context == null)
            {
                // select the first item in the table
                if (table.NumberRows > 0)
                {
                    table.SetSelection(0);
                    OnRowSelected(null,null);
                }
                return false;
            }

            // Every entry gets a controller even when it is then filtered out, because the filter
            // needs the controller's Craftable value.
            newRow.RowController = new TraitChipDialogRowController(newRow, mSchematicTable, context as TraitChipSchematicEntry, mKnownSchematicList.Contains(context as TraitChipSchematicEntry));

            if(ShouldDisplayRecipe(context as TraitChipSchematicEntry, newRow.RowController as TraitChipDialogRowController))
            {
                table.AddRow(newRow);
            }

            return true;
        }

        private bool ShouldDisplayRecipe(TraitChipSchematicEntry recipe, TraitChipDialogRowController row)
        {
            bool isKnown = mKnownSchematicList.Contains(recipe);
            // Unlearned entries can be shown only when the check box exists and is selected.
            bool displayUnlearned = isKnown || ((mDisplayUnlearnedCheckBox != null) && mDisplayUnlearnedCheckBox.Selected);

            switch(mCurrentFilter)
            {
                // Craftable already implies learned, so this shows learned schematics whose slots
                // are all available, and the check box has no effect here.
                case SchematicFilters.kAvailableComponents:
                    return (isKnown && row.Craftable);
                case SchematicFilters.kLearnedSchematics:
                    return isKnown;
                case SchematicFilters.kAllSchematics:
                    return displayUnlearned;
                default:
                    return true;
            }
        }
        
        private void OnCloseButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mResult = kInvalidCreation;
            // The result is reset before closing with the cancel id, so Show returns
            // kInvalidCreation.
            EndDialog(CancelID);
            eventArgs.Handled = true;
        }

        private void OnCreateClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // The dialog closes even when no row is selected, and Result then keeps its previous
            // value.
            int index = mSchematicTable.SelectedItem;
            if (index >= 0)
            {
                TableRow row = mSchematicTable.GetRow(index);
                if (row != null)
                {
                    TraitChipDialogRowController controller = row.RowController as TraitChipDialogRowController;
                    mResult = controller.SchematicId;
                }
            }

            EndDialog(OkayID);
            eventArgs.Handled = true;
        }

        /// <summary>
        /// Also called with null arguments after population, so it relies only on the table's
        /// selection. A craftable row enables Create with an empty tooltip; an uncraftable row or
        /// no selection disables it with the cannot-create tooltip.
        /// </summary>
        private void OnRowSelected(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            int index = mSchematicTable.SelectedItem;
            if (index >= 0)
            {
                TableRow row = mSchematicTable.GetRow(index);
                if (row != null)
                {
                    TraitChipDialogRowController controller = row.RowController as TraitChipDialogRowController;
                    mCreateButton.Enabled = controller.Craftable;
                    if (!mCreateButton.Enabled)
                    {
                        mCreateButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/EP11/TraitChipCreation:CannotCreate");
                    }
                    else
                    {
                        mCreateButton.TooltipText = "";
                    }
                    return;
                }                
            }
            mCreateButton.Enabled = false;
            mCreateButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/EP11/TraitChipCreation:CannotCreate");
        }

        private void OnSchematicFilterChanged(WindowBase sender, UISelectionChangeEventArgs eventArgs)
        {
            // The combo index is cast straight to the filter, so index 0 means all schematics and
            // 1 means available components, the order in which they were added.
            mCurrentFilter = (SchematicFilters)eventArgs.NewIndex;

            // The unlearned check box is disabled under the available-components filter, which
            // ignores it.
            if(mCurrentFilter == SchematicFilters.kAvailableComponents)
            {
                mDisplayUnlearnedCheckBox.Enabled = false;
            }
            else
            {
                mDisplayUnlearnedCheckBox.Enabled = true;
            }
            // The rebuild is queued as a one-shot simulator task instead of running inside the
            // event handler.
            Simulator.AddObject(new OneShotFunctionTask(BuildSchematicList));
        }

        private void OnUnlearnedCheckBoxClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(BuildSchematicList));
        }

        /// <summary>
        /// Unlike the Create button, confirming through OK closes the dialog only when the selected
        /// row is craftable; otherwise the dialog stays open and Result is left unchanged.
        /// </summary>
        public override void OnTriggerOk()
        {
            int index = mSchematicTable.SelectedItem;
            if (index >= 0)
            {
                TableRow row = mSchematicTable.GetRow(index);
                if (row != null)
                {
                    TraitChipDialogRowController controller = row.RowController as TraitChipDialogRowController;
                    if (controller.Craftable)
                    {
                        mResult = controller.SchematicId;
                        EndDialog(OkayID);
                    }
                }
            }
        }
    }
}
