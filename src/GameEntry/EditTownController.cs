using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Math = System.Math;

namespace Sims3.UI.GameEntry
{
   public class EditTownController : IDisposable
    {
        #region Static Methods

        // command system registration for enabling/disabling town editor
        private static CommandHandler sCommandHandler = null;
        private static bool sEditTownEnabled = true;
        private static EditTownController sController;

        private IEditTownModel mModel;
        private EditTownMaptagController mMaptagController;
        private uint mTriggerHandle;

        /// <summary>
        /// Are we currently in the new edit town mode?
        /// </summary>		
        public static bool EditTownEnabled
        {
            get 
            { 
                return sEditTownEnabled; 
            }
        }

        /// <summary>
        /// This function is called by the developer console to enable/disable the town editor.
        /// Is used for debugging/testing only.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private static int OnEnable(object[] parameters)
        {
            // Only a bool first argument changes the flag. A non-bool first argument leaves the
            // flag untouched. An empty array turns the editor on. A null array fails the first
            // test and then throws on the Length check in the else branch.
            if ((parameters != null) && (parameters.Length > 0) && (parameters[0] is bool))
                sEditTownEnabled = (bool)parameters[0];
            else if (parameters.Length == 0)
                sEditTownEnabled = true;
            return 0;
        }

        /// <summary>
        /// Registers town editor in the command system.
        /// </summary>
        internal static void InitClass()
        {
            sCommandHandler = new CommandHandler(OnEnable);
            CommandSystem.RegisterCommand("edittownenable",
                                          "Enable the new EditTown interface",
                                          sCommandHandler);
        }

        /// <summary>
        /// Create the <see cref="EditTownController"/> and init it.
        /// </summary>
        /// <returns>Returns false if the eidt town model is not ready.</returns>
        public static bool Load()
        {
            IEditTownModel model = Responder.Instance.EditTownModel;

            if (model != null)
            {
                sController = new EditTownController(model);
                sController.Init();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unload the <see cref="EditTownController"/>.
        /// </summary>		
        public static void Unload()
        {
            if (sController != null)
            {
                sController.Dispose();
                sController = null;
            }
        }

        /// <summary>
        /// Returns true when the caller may go ahead. That is the case when there is no model, when
        /// the clipboard is empty, or when the user chose Continue, after which the clipboard has
        /// been emptied. Returns false only when the user cancels.
        /// </summary>
        public static bool PromptForNonEmptyClipboard()
        {
            IEditTownModel model = Responder.Instance.EditTownModel;

            if (model != null)
            {
                List<UIBinInfo> gameBinInfo = model.GetGameBinInfoList();
                if (gameBinInfo.Count > 0)
                {
                    // warn user the clipboard is not empty
                    ILocalizationModel locModel = Responder.Instance.LocalizationModel;
                    string message = locModel.LocalizeString("Ui/Caption/PromptedSave:PromptClipboardNonEmpty", new object[0]);
                    string buttonOne = locModel.LocalizeString("Ui/Caption/PromptedSave:Continue", new object[0]);
                    string buttonTwo = locModel.LocalizeString("Ui/Caption/PromptedSave:Cancel", new object[0]);

                    bool result = TwoButtonDialog.Show(message, buttonOne, buttonTwo);

                    // If user clicked continue, delete the contents of the active clipboard
                    if (result)
                    {
                        // have to clone the list, because you cannot enumerate a list and alter it at the same time
                        List<UIBinInfo> clonedGameBinInfo = new List<UIBinInfo>(Responder.Instance.EditTownModel.GetGameBinInfoList());                                               
                        foreach (UIBinInfo binInfo in clonedGameBinInfo)
                        {                          
                            Responder.Instance.EditTownModel.DeleteFromGameBin(binInfo);
                        }
                    }

                    return result;
                }
            }

            return true;
        }

        #endregion

        #region Instance Members

        public static EditTownController Instance
		{
			get
			{
				return sController;
			}
		}


        /// <summary>
        /// Dispose the <see cref="EditTownController"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(false);
        }

        /// <summary>
        /// Construct a new <see cref="EditTownController"/>.
        /// </summary>
        /// <param name="model"> A <see cref="IEditTownModel"/> instance on which to operate.</param>
        internal EditTownController(IEditTownModel model)
        {
            mModel = model;
            mModel.Initialize();
        }        

        /// <summary>
        /// Init the <see cref="EditTownController"/>.
        /// </summary>
        private void Init()
        {
            mMaptagController = new EditTownMaptagController();

            // Create the puck
            EditTownPuck.Load();

            // Create the info panel
            EditTownInfoPanel.Load();

            // Create the library panel
            EditTownLibraryPanel.Load();

            // Create the clipoboard panel
			EditTownClipboard.Load();

            // Create the neighborhood ploppables panel
            EditTownNeighborhoodPloppablesPanel.Load();

            // Just in case the puck is already visible, move it to the 
            // front so the puck will be visible over the info panel.
            if (EditTownPuck.Instance != null)
            {
                EditTownPuck.Instance.MoveToFront();
            }

            // Load cursors used by edit tools
            EditTownTool.InitCursors();

            // The place-lots wizard starts on the place tool. Every other entry starts on the
            // default tool.
            if (mModel.IsPlaceLotsWizardFlow)
            {
                EditTownTool.CurrentTool = EditTownPlaceTool.Instance;
            }
            else
            {
                EditTownTool.CurrentTool = EditTownDefaultTool.Instance;
            }

            // Pie menus stay suppressed for the whole editor session. Dispose turns them back on.
            Responder.Instance.SuppressPieMenu = true;
            MapTagController.Instance.MapTagFilter = MapTagFilterType.All;

            // The puck receives the "gameEntry" triggers permanently while the editor is up.
            // Dispose removes the hook and clears the handle, so it is never removed twice.
            mTriggerHandle = UIManager.AddTriggerHook(EditTownPuck.Instance, "gameEntry", TriggerActivationMode.kPermanent, 0, true);
            // Dispose unsubscribes this handler with a fresh delegate. That works because delegate
            // removal compares target and method.
            EditTownPuck.Instance.TriggerDown += new UIEventHandler<UITriggerEventArgs>(OnTriggerDown);
        }

        /// <summary>
        /// React to enter/exit edit neighborhood ploppables mode
        /// </summary>
        public void OnNeighborhoodPloppableChange(bool showUi)
        {
            if (EditTownPuck.Instance != null)
            {
                EditTownPuck.Instance.Visible = true;

                if (EditTownLibraryPanel.Instance != null)
                {
                    // Ploppables mode and the library and clipboard panels are shown exclusively
                    // of each other. The info panel is hidden in both cases.
                    EditTownLibraryPanel.Instance.Visible = !showUi;
                }

                if (EditTownClipboard.Instance != null)
                {
                    EditTownClipboard.Instance.Visible = !showUi;
                }

                if (EditTownInfoPanel.Instance != null)
                {
                    EditTownInfoPanel.Instance.Visible = false;
                }

                if (EditTownNeighborhoodPloppablesPanel.Instance != null)
                {
                    EditTownNeighborhoodPloppablesPanel.Instance.Visible = showUi;
                }                

                // clear the selection if needed
                if (mModel != null)
                {
                    // Changing modes drops any current selection.
                    mModel.SetCurrentSelection(null, InfoSource.Unknown);
                }
            }
        }

        /// <summary>
        /// Dispose the <see cref="EditTownController"/>.		
        /// </summary>
        private void Dispose(bool fromDtor)
        {
            // This runs before EditTownPuck.Unload, while the puck instance still exists.
            EditTownPuck.Instance.TriggerDown -= new UIEventHandler<UITriggerEventArgs>(OnTriggerDown);

            if (mTriggerHandle != 0)
            {
                UIManager.RemoveTriggerHook(mTriggerHandle);
                mTriggerHandle = 0;
            }            

            // Unload Puck
            EditTownPuck.Unload();
            // The current tool is cleared before the tool singletons are disposed, so no disposed
            // tool stays active.
            EditTownTool.CurrentTool = null;
            EditTownTool.ShutdownCursors();

            if (EditTownDefaultTool.Instance != null)
            {
                EditTownDefaultTool.Instance.Dispose();
            }

            if (EditTownBulldozeTool.Instance != null)
            {
                EditTownBulldozeTool.Instance.Dispose();
            }

            if (EditTownBuildTool.Instance != null)
            {
                EditTownBuildTool.Instance.Dispose();
            }

            if (EditTownMoveRotateTool.Instance != null)
            {
                EditTownMoveRotateTool.Instance.Dispose();
            }
            
            if (EditTownNeighborhoodPloppablesTool.Instance != null)
            {
                EditTownNeighborhoodPloppablesTool.Instance.Dispose();
            }

            // Unload Clipboard
			EditTownClipboard.Unload();

            // Unload Library
            EditTownLibraryPanel.Unload();

            // Unload Info
            EditTownInfoPanel.Unload();

            // Unload Neighborhood ploppables panel
            EditTownNeighborhoodPloppablesPanel.Unload();

            mMaptagController.Dispose();
            mMaptagController = null;

            if (mModel != null)
            {
                mModel.Shutdown();
            }

            // Dispose(false) is the public path, so the finalizer is always suppressed there.
            if (!fromDtor)
            {
                // So finalizer doesn't run
                GC.SuppressFinalize(this);
            }

            // This undoes the pie-menu suppression set in Init, after everything else has been
            // torn down.
            Responder.Instance.SuppressPieMenu = false;
        }
        
        /// <summary>
        /// Funcion called when a trigger is fired from the game we are trying to suppress.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="eventArgs">Some information about the event.</param>
        private void OnTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
        {
            // Check this trigger ourselves first
            if (!OnTriggerDown(eventArgs))
            {
                // Use this trigger to change our logic somehow, and then re-send it out to the UI
                mModel.ForwardTrigger(sender, eventArgs);
            }
        }

        /// <summary>
        /// Process a trigger.
        /// </summary>
        /// <param name="eventArgs">Arguments reporting the trigger</param>
        /// <returns>True if the trigger was handled here.</returns>
        public bool OnTriggerDown(UITriggerEventArgs eventArgs)
        {
            // Escape and Delete are always consumed here, even when the puck is hidden. So they
            // are never forwarded through the model.
            if ((eventArgs.TriggerCode == (uint)Triggers.Escape) ||
                (eventArgs.TriggerCode == (uint)Triggers.Delete))
            {
                if (EditTownPuck.Instance.Visible)
                {
                    EditTownPuck.Instance.FireCancelEvent();
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike OnNeighborhoodPloppableChange, this assumes every panel instance exists.
        /// </summary>
        internal void ShowUI(bool show)
        {
            EditTownPuck.Instance.Visible = show;
            EditTownLibraryPanel.Instance.Visible = show;
            EditTownClipboard.Instance.Visible = show;
            EditTownInfoPanel.Instance.Visible = false;
            EditTownNeighborhoodPloppablesPanel.Instance.Visible = false;
        }

        /// <summary>
        /// Whether an object may be picked up while the puck is in neighborhood ploppables mode.
        /// </summary>
        /// <param name="product">The build/buy product of the object, or null</param>
        /// <returns>True if the object may be picked up</returns>
        public static bool CanPickupObjectInNeighborhoodPloppablesMode(BuildBuyProduct product)
        {
            if ((EditTownPuck.Instance != null) && EditTownPuck.Instance.IsInPloppablesMode)
            {
                // Null product counts as pickable here. Otherwise the product must be visible in
                // the world builder and have at least one of the bits in the 0xA800 mask set in
                // its build category flags. Outside ploppables mode this always returns false.
                if ((product == null) || (product.IsVisibleInWorldBuilder && ((product.BuildCategoryFlags & 0xA800) != 0)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Dialog for changing a community lot's type
        /// </summary>
        public class ChangeLotTypeDialog : ModalDialog
        {
            private const string kLayoutName = "ChangeLotType";
            private const int kWinExportID = 1;

            // Window IDs defined by <see cref="ChangeLotType"/> layout
            private enum ControlID : uint
            {
                kResidentialButtonId = 2,
                kCommercialButtonId = 3,
                kComboBoxId = 4,
                kOKButtonID = 32,
                kCancelButtonID = 33,
                kTitleTextID = 5,
            }

            private Button mOkButton;
            private Button mCancelButton;
            private ComboBox mCombo;

            // values of current type, current subtype, selected type, selected subtype, selected subtype's name
            private LotType mCurrentLotType;
            private LotType mNewLotType;

            private string mLotTypeName;

            private CommercialLotSubType mCurrentCommercialSubType;
            private ResidentialLotSubType mCurrentResidentialSubType;

            // Houseboat flag
            private bool bIsHouseboatLot;
            // Result of the dialog: if true then user clicked ok and new values were selected.
            private bool mResult;

            /// <summary>
            ///  Show a change lot type dialog
            /// </summary>
            /// <param name="currentType">current lot type</param>
            /// <param name="currentCommercialSubType">commercial subtype if current lot is commercial type</param>
            /// <param name="currentResidentialSubType">residential subtype if current lot is residential type</param>
            /// <param name="lotTypeName">display name of the lot type, if successful</param>
            /// <param name="isHouseboatLot">whether or not lot is a houseboat lot</param>
            /// <returns>True if successful</returns>
            public static bool Show(ref LotType currentType, ref CommercialLotSubType currentCommercialSubType, ref ResidentialLotSubType currentResidentialSubType, ref string lotTypeName, bool isHouseboatLot)
            {
                // The (-1, -1) position asks the constructor to centre the dialog.
                return Show(ref currentType, ref currentCommercialSubType, ref currentResidentialSubType, ref lotTypeName, new Vector2(-1.0f, -1.0f), PauseMode.PauseSimulator, isHouseboatLot);
            }

            public static bool Show(ref LotType currentType, ref CommercialLotSubType currentCommercialSubType, ref ResidentialLotSubType currentResidentialSubType, ref string lotTypeName)
            {
                return Show(ref currentType, ref currentCommercialSubType, ref currentResidentialSubType, ref lotTypeName, new Vector2(-1.0f, -1.0f), PauseMode.PauseSimulator, false);
            }

            public static bool Show(ref LotType currentType, ref CommercialLotSubType currentCommercialSubType, ref ResidentialLotSubType currentResidentialSubType, ref string lotTypeName, Vector2 position, ModalDialog.PauseMode pauseMode, bool isHouseboatLot)
            {
                // When modal dialogs are disabled, fail without displaying the dialog.
                if (!ModalDialog.EnableModalDialogs) return false;

                bool result;
                // The dialog's fields are copied out before disposal. They hold the input values
                // unchanged unless OnEnd accepted a change.
                using (ChangeLotTypeDialog dlg = new ChangeLotTypeDialog(currentType, currentCommercialSubType, currentResidentialSubType, position, pauseMode, isHouseboatLot))
                {
                    dlg.StartModal();
                    currentType = dlg.mCurrentLotType;
                    currentCommercialSubType = dlg.mCurrentCommercialSubType;
                    currentResidentialSubType = dlg.mCurrentResidentialSubType;
                    lotTypeName = dlg.mLotTypeName;
                    result = dlg.Result;
                }
                return result;
            }

            /// <summary>
            /// Set the possibility of selecting lot types.
            /// </summary>
            /// <param name="currentLotType">Current lot type</param>
            /// <param name="currentCommercialSubType">Current commercial lot subtype</param>
            /// <param name="currentResidentialSubType">Current residential lot subtype</param>
            /// <param name="position">Position of dialog</param>
            /// <param name="pauseMode">Simulator paused?</param>
            ///<param name="isHouseboatLot">Whether or not lot is houseboat lot</param>
            public ChangeLotTypeDialog(LotType currentLotType, CommercialLotSubType currentCommercialSubType, ResidentialLotSubType currentResidentialSubType, Vector2 position, PauseMode pauseMode, bool isHouseboatLot)
                : base(kLayoutName, kWinExportID, true, pauseMode, null)
            {
                // If the layout failed to load, no fields or controls are set up and the dialog
                // does nothing. In that case the fields keep their defaults and Show copies those
                // back to the caller.
                if (mModalDialogWindow != null)
                {
                    // Store current lot's type and subtype
                    mCurrentLotType = currentLotType;
                    mNewLotType = currentLotType;
                    mCurrentCommercialSubType = currentCommercialSubType;
                    mCurrentResidentialSubType = currentResidentialSubType;

                    mCombo = mModalDialogWindow.GetChildByID((uint)ControlID.kComboBoxId, true) as ComboBox;
                    mCombo.SelectionChange += new UIEventHandler<UISelectionChangeEventArgs>(OnComboChanged);

                    // Set the appropriate type radio button as selected
                    Button button = mModalDialogWindow.GetChildByID((uint)ControlID.kCommercialButtonId, true) as Button;

                    if (mCurrentLotType == LotType.Commercial)
                    {
                        button.Selected = true;
                    }
                    button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnLotTypeClick);

                    button = mModalDialogWindow.GetChildByID((uint)ControlID.kResidentialButtonId, true) as Button;

                    if (mCurrentLotType == LotType.Residential)
                    {
                        button.Selected = true;
                    }
                    button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnLotTypeClick);

                    Rect area = mModalDialogWindow.Area;

                    float x = position.x;
                    float y = position.y;

                    float minimumWidth = area.BottomRight.x - area.TopLeft.x;
                    float minimumHeight = area.BottomRight.y - area.TopLeft.y;

                    // A position of (-1, -1) from the Show overloads means "centre in the parent".
                    // For example, a 400x300 dialog in a 1280x720 parent lands at (440, 210). Only
                    // both coordinates being negative triggers centring. One negative coordinate
                    // is used as given.
                    if ((x < 0) && (y < 0))
                    {
                        Rect rect = mModalDialogWindow.Parent.Area;
                        float actualWidth = rect.BottomRight.x - rect.TopLeft.x;
                        float actualHeight = rect.BottomRight.y - rect.TopLeft.y;
                        x = (float)Math.Round((actualWidth - minimumWidth) / 2);
                        y = (float)Math.Round((actualHeight - minimumHeight) / 2);
                    }

                    // The size is kept from the layout. Only the top-left corner moves.
                    area.Set(x, y, x + minimumWidth, y + minimumHeight);

                    mModalDialogWindow.Area = area;

                    mOkButton = mModalDialogWindow.GetChildByID((uint)ControlID.kOKButtonID, false) as Button;
                    if (mOkButton != null)
                    {
                        mOkButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnButtonClick);
                    }

                    mCancelButton = mModalDialogWindow.GetChildByID((uint)ControlID.kCancelButtonID, false) as Button;
                    if (mCancelButton != null)
                    {
                        mCancelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnButtonClick);
                    }

                    // Since the chooseable lot type is set by these two buttons at this point, we should set up 
                    // the combo box accordingly.
                    bIsHouseboatLot = isHouseboatLot;
                    // The combo starts from the current lot type. The radio buttons rebuild it
                    // later through OnLotTypeClick.
                    PopulateComboBox(currentLotType == LotType.Residential, isHouseboatLot);

                    OkayID = (uint)ControlID.kOKButtonID;
                    SelectedID = OkayID;
                    CancelID = (uint)ControlID.kCancelButtonID;
                }
            }

            /// <summary>
            /// Build combo-box list dynamically: residential hides the public open home subtype unless it is the current one
            /// </summary>
            /// <param name="isResidential">Whether or not lot is running as residential</param>
            private void PopulateComboBox(bool isResidential, bool isHouseboat)
            {
                if (isResidential)
                {
                    // mNewLotType tracks which radio button was last chosen. OnEnd reads it to
                    // decide which subtype enum the selected tag holds.
                    mNewLotType = LotType.Residential;

                    mCombo.ValueList.Clear();

                    Dictionary<ResidentialLotSubType, string> residentialSubTypes = Responder.Instance.EditTownModel.ResidentialSubTypes;

                    foreach (KeyValuePair<ResidentialLotSubType, string> subType in residentialSubTypes)
                    {
                        // The current subtype is always listed and preselected, even when it is
                        // kPublicOpenHome. Every other kPublicOpenHome entry is skipped. If the
                        // current subtype is not in the dictionary, nothing is explicitly
                        // selected.
                        if (subType.Key == mCurrentResidentialSubType)
                        {
                            mCombo.ValueList.Add(subType.Value, subType.Key);
                            mCombo.CurrentSelection = (uint)(mCombo.ValueList.Count - 1);
                            continue;
                        }
                        
                        if (subType.Key != ResidentialLotSubType.kPublicOpenHome)
                        {
                            mCombo.ValueList.Add(subType.Value, subType.Key);
                        }
                        
                    }

                    mOkButton.Enabled = true;
                }
                else
                {
                    mNewLotType = LotType.Commercial;

                    mCombo.ValueList.Clear();

                    Dictionary<CommercialLotSubType, string> commercialSubTypes = Responder.Instance.EditTownModel.GetCommercialSubTypes(false, isHouseboat);

                    // The lot was converted from a residential lot and needs the type chosen
                    if (mCurrentCommercialSubType == CommercialLotSubType.kInvalid)
                    {
                        mCombo.ValueList.Add(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/EditTown/ChangeLotType:ChooseLotType"), CommercialLotSubType.kInvalid);
                        mCombo.CurrentSelection = (uint)(mCombo.ValueList.Count - 1);
                        mOkButton.Enabled = false;
                    }

                    foreach (KeyValuePair<CommercialLotSubType, string> subType in commercialSubTypes)
                    {
                        mCombo.ValueList.Add(subType.Value, subType.Key);

                        // OK is only re-enabled when the current subtype is present in the list.
                        // If it is absent and not kInvalid, the OK button keeps whatever enabled
                        // state it had before.
                        if (subType.Key == mCurrentCommercialSubType)
                        {
                            mCombo.CurrentSelection = (uint)(mCombo.ValueList.Count - 1);
                            mOkButton.Enabled = true;
                        }
                    }
                }

                // The selection is assigned to itself, presumably so the combo re-applies it after
                // its value list was rebuilt.
                mCombo.CurrentSelection = mCombo.CurrentSelection;
                mCombo.Invalidate();

                // With one entry or none there is nothing to choose, so the combo is disabled. For
                // example, a residential lot whose only listed subtype is the current one gets a
                // disabled combo.
                if (mCombo.ValueList.Count > 1)
                {
                    mCombo.Enabled = true;
                }
                else
                {
                    mCombo.Enabled = false;
                }
            }

            public bool Result
            {
                get
                {
                    return mResult;
                }
            }

            private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
            {
                eventArgs.Handled = true;
                EndDialog(sender.ID);
            }

            /// <summary>
            /// Switch between commerical and residential lot types
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="eventArgs"></param>
            private void OnLotTypeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
            {
                eventArgs.Handled = true;

                // Any sender other than the residential button is treated as commercial.
                PopulateComboBox((sender.ID == (uint)ControlID.kResidentialButtonId), bIsHouseboatLot);
            }

            /// <summary>
            /// Triggered when a new zoning has been selected in the combobox.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="args"></param>
            private void OnComboChanged(WindowBase sender, UISelectionChangeEventArgs args)
            {
                args.Handled = true;

                // Entry tags are boxed enum values, so the type test comes before the cast.
                // Residential tags never match here, so picking any residential entry re-enables
                // OK. Only the commercial "choose a type" placeholder keeps it disabled.
                if (((mCombo.EntryTags[(int)args.NewIndex] is CommercialLotSubType) && 
                    ((CommercialLotSubType)mCombo.EntryTags[(int)args.NewIndex] == CommercialLotSubType.kInvalid)))
                {
                    mOkButton.Enabled = false;
                }
                else
                {
                    mOkButton.Enabled = true;
                }
            }

            protected override bool OnEnd(uint buttonID)
            {
                // Store new lot type and subtype
                if (buttonID == (uint)ControlID.kOKButtonID)
                {
                    if (mNewLotType == LotType.Commercial)
                    {
                        // This assumes the combo has a current selection whose tag is a
                        // CommercialLotSubType. PopulateComboBox always leaves commercial tags in
                        // the list when mNewLotType is Commercial, so the cast matches the list
                        // contents.
                        CommercialLotSubType newCommercialSubType = (CommercialLotSubType)mCombo.EntryTags[(int)mCombo.CurrentSelection];
                        // The lot type is compared as well as the subtype. Switching residential
                        // to commercial counts as a change even if the subtype values happen to
                        // match. If nothing changed, mResult stays false and the caller sees the
                        // dialog as cancelled although OK was pressed.
                        if ((newCommercialSubType != mCurrentCommercialSubType) || (mNewLotType != mCurrentLotType))
                        {
                            mCurrentLotType = mNewLotType;
                            mCurrentCommercialSubType = newCommercialSubType;
                            mLotTypeName = mCombo.ValueList[(int)mCombo.CurrentSelection] as string;
                            mResult = true;
                        }
                    }
                    else
                    {
                        ResidentialLotSubType newResidentialSubType = (ResidentialLotSubType)mCombo.EntryTags[(int)mCombo.CurrentSelection];                        
                        if ((newResidentialSubType != mCurrentResidentialSubType) || (mNewLotType != mCurrentLotType))
                        {
                            mCurrentLotType = mNewLotType;
                            mCurrentResidentialSubType = newResidentialSubType;
                            mLotTypeName = mCombo.ValueList[(int)mCombo.CurrentSelection] as string;
                            mResult = true;
                        }
                    }
                }

                // Always returning true lets every button close the dialog. Only OK can set
                // mResult.
                return true;
            }
        }

		private enum Triggers
		{
			Escape = 170131665,
			Delete = 170131666,
		}

		#endregion

        #region Library Methods

        /// <summary>
        /// Open eviction dialog for selected household.
        /// </summary>
        /// <param name="info">Bin information for the selected household</param>
        public void EvictHousehold(UIBinInfo info)
        {
            // The work is queued as a one-shot simulator object, not run inline. The task may
            // block on modal dialogs.
            Simulator.AddObject(new OneShotFunctionWithParams(EvictConfirmTask, info));
        }

        /// <summary>
        /// Open eviction dialog for selected household.
        /// </summary>
        /// <param name="info">Bin information for the selected household</param>
        public void EvictAndBulldoze(UIBinInfo info)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(EvictAndBulldozeTask, info));
        }

        /// <summary>
        /// Confirm that the selected package from library should be shared,
        /// then share it to the community.
        /// </summary>
        /// <param name="info">Bin information for the source package</param>
        public void ShareFromLibrary(UIBinInfo info)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(ShareConfirmTask, info));
        }

        /// <summary>
        /// Confirm that the selected package should be deleted, then
        /// delete it.
        /// </summary>
        /// <param name="info">Bin information for the source package</param>
        public void DeleteFromLibrary(UIBinInfo info)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(DeleteFromLibraryConfirmTask, info));
        }

        public void HideLibraryPackage(UIBinInfo info)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(HideLibraryPackageConfirmTask, info));
        }

        public void UnhideAllLibraryPackages()
        {
            Simulator.AddObject(new OneShotFunctionTask(UnhideAllLibraryPackagesTask));
        }

        /// <summary>
        /// Export contents of an in-world lot or household, based on the bin info.
        /// </summary>
        /// <param name="info">Bin information for the source lot or household</param>
        public void ExportFromWorld(UIBinInfo info)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(ExportFromWorldTask, info));
        }

        public void ExportFromClipboard(UIBinInfo info)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(ExportFromClipboardTask, info));
        }

        /// <summary>
        /// Gather info required to export and then share
        /// </summary>
        /// <param name="info">Bin information for the source lot or household</param>
        public void ExportAndShareFromWorld(UIBinInfo info)
        {
            // always export lot first, even if we are going to share a household
            if (info.HouseholdId == ulong.MaxValue)
            {
                Simulator.AddObject(new OneShotFunctionWithParams(ExportAndShareLotFromWorldTask, info));
            }
            else
            {
                Simulator.AddObject(new OneShotFunctionWithParams(ExportAndShareHouseholdFromWorldTask, info));
            }
            
        }

        public void ExportAndShareFromClipboard(UIBinInfo info)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(ExportAndShareFromClipboardTask, info));
        }

        public void DeleteFromClipboard(UIBinInfo info)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(DeleteFromClipboardTask, info));
        }

        public void CopyLotToClipboard(UIBinInfo info)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(CopyLotToClipboardTask, info));
        }

        /// <summary>
        ///  Change the lot type of a residential/commercial lot to one of the available types (Commercial/Residential)
        /// </summary>
        /// <param name="info">Bin information for the source lot or household</param>
        public void ChangeLotType(UIBinInfo info)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(ChangeLotTypeTask, info));
        }

        public void MergeHouseholds(UIBinInfo from, UIBinInfo to)
        {
            // A null moving model means no merge can start, so no dialog is shown and no task is
            // queued.
            IMovingModel mergeModel = mModel.NewMovingModel(from);
            if (mergeModel != null)
            {
                mergeModel.SetTargetLot(to.LotId);
                EditTownMergeDialog.Show(mergeModel);
                // The merge dialog is set up here, and the queued task runs it and then always
                // shuts it down.
                Simulator.AddObject(new OneShotFunctionTask(MergeHouseholdsTask));
            }
        }

        public void SplitHousehold(UIBinInfo from)
        {
            IMovingModel splitModel = mModel.NewMovingModel(from);
            if (splitModel != null)
            {
                EditTownSplitDialog.Show(splitModel);
                // The split dialog is shown now. The queued task runs it and decides whether to
                // switch to lot picking.
                Simulator.AddObject(new OneShotFunctionWithParams(SplitHouseholdsTask, from));
            }
        }

        public void SplitHouseholdLotPick(UIBinInfo lotPicked)
        {            
            Simulator.AddObject(new OneShotFunctionWithParams(SplitHouseholdsLotPickTask, lotPicked));
        }

        /// <summary>
        /// Do stuff for the lot&household move to library: start it, check for empty lot, etc.
        /// </summary>
        /// <param name="obj">Bin info for the lot/household to move</param>
        private void EvictConfirmTask(object obj)
        {
            UIBinInfo info = obj as UIBinInfo;
            // Households the user cannot modify are silently ignored.
            if (info != null && mModel.CanModifyHousehold(info))
            {
                // For the active household, the user must first accept losing work points.
                // Declining aborts before the eviction dialog.
                if (mModel.IsActiveInfo(info) && !AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:LoseWPWarning")))
                {
                    return;
                }
                EvictConfirmTaskNoWPWarningDialog(obj);
            }
        }

        /// <summary>
        /// Do stuff for the lot&household move to library: start it, check for empty lot, etc.
        /// </summary>
        /// <param name="obj">Bin info for the lot/household to move</param>        
        private void EvictConfirmTaskNoWPWarningDialog(object obj)
        {
            UIBinInfo info = obj as UIBinInfo;
            if (info != null)
            {
                EditTownConfirmEvict.Result evictResult = EditTownConfirmEvict.Show(info);

                // Any other result leaves the household in place. Only the back button is
                // refreshed.
                switch (evictResult)
                {
                    case EditTownConfirmEvict.Result.EvictSell:
                        mModel.SetCurrentSelection(null, InfoSource.Unknown);
                        ScreenCaptureOverlay.Display(true);
                        ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Processing"));
                        mModel.EvictHousehold(info, EvictAction.SellLotContents);
                        ProgressDialog.Close();
                        ScreenCaptureOverlay.Display(false);
                        break;

                    case EditTownConfirmEvict.Result.EvictTake:
                        mModel.SetCurrentSelection(null, InfoSource.Unknown);
                        ScreenCaptureOverlay.Display(true);
                        ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Processing"));
                        mModel.EvictHousehold(info, EvictAction.TakeLotContents);
                        ProgressDialog.Close();
                        ScreenCaptureOverlay.Display(false);
                        break;
                }

                // if we can do more stuff to active household then enable back otherwise disable
                EditTownPuck.Instance.UpdateBackButton(false);
            }
        }

        private void EvictAndBulldozeTask(object obj)
        {
            UIBinInfo info = obj as UIBinInfo;
            if (info != null)
            {
                // The lot id is read before eviction, because the bin info may describe a
                // household that is gone afterwards.
                ulong lotId = info.LotId;
                // check if user has work points that could get lost
                if (mModel.IsActiveInfo(info) && !AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:LoseWPWarning")))
                {
                    return;
                }
                
                // continue with eviction
                EvictConfirmTaskNoWPWarningDialog(obj);                     
                // bulldoze lot if there were no household removed
                UIBinInfo bulldozInfo = mModel.FindHouseholdBinInfo(lotId);
                if (bulldozInfo == null)
                {                    
                        mModel.BulldozeLot(lotId);
                        
                        EditTownMaptagController.Instance.ResetMaptags();                                        
                }

                EditTownPuck.Instance.UpdateBackButton(false);
            }
        }

        /// <summary>
        /// Do stuff for the sharing an item form library: confirm, ask for name/desc, ask if user wants to start in system, etc.
        /// </summary>
        /// <param name="obj">Bin info for package to share </param>
        private void ShareConfirmTask(object obj)
        {
            // Get library information
            UIBinInfo info = obj as UIBinInfo;
            if (info == null)
            {
                return;
            }

            mModel.SetCurrentSelection(null, InfoSource.Unknown);
            
            // get name/description
            string defaultName = (info.BinType == ExportBinType.Lot) ? info.LotName : info.HouseholdName;
            string defaultDescrip = (info.BinType == ExportBinType.Lot) ? info.LotDescription : info.HouseholdBio;
            List<string> nameDescrip = ShareConfirmationDialog(defaultName, defaultDescrip);

            // if user clicks canceled then return
            if (nameDescrip != null)
            {
                // show the Screen capture
                ScreenCaptureOverlay.Display(true);

                // Create progress dialog
                ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Processing"));

                // Index 0 is the name and index 1 the description, as returned by the share
                // dialog.
                bool success = mModel.ShareFromExportBin(info, nameDescrip[0], nameDescrip[1]);

                ProgressDialog.Close();

                // close the Screen capture
                ScreenCaptureOverlay.Display(false);

                ShareSuccessFailureDialog(success, nameDescrip[0]);
            }  
        }

        /// <summary>
        /// Do stuff for the delete from library: confirm, ask if user wants to start in system, etc.
        /// </summary>
        /// <param name="obj">Bin info for package to delete </param>
        private void DeleteFromLibraryConfirmTask(object obj)
        {
            // Get library information
            UIBinInfo info = obj as UIBinInfo;
            if (info == null)
            {
                return;
            }

            ILocalizationModel locModel = Responder.Instance.LocalizationModel;

            string message = "";

            // The household name is preferred over the lot address. If both are null, the
            // confirmation message stays empty.
            if (info.HouseholdName != null)
            {
                message = locModel.LocalizeString("Ui/Caption/GameEntry/EditTown:ExportConfirmDeleteFamily", info.HouseholdName);
            }
            else if (info.LotAddress != null)
            {
                message = locModel.LocalizeString("Ui/Caption/GameEntry/EditTown:ExportConfirmDelete", info.LotAddress);
            }                                    

            if (AcceptCancelDialog.Show(message))
            {
                mModel.DeleteFromExportBin(info);
                mModel.SetCurrentSelection(null, InfoSource.Unknown);                
            }
        }

        private void HideLibraryPackageConfirmTask(object obj)
        {
            // Get library information
            UIBinInfo info = obj as UIBinInfo;
            if (info == null)
            {
                return;
            }

            ILocalizationModel locModel = Responder.Instance.LocalizationModel;
            string message = "";
            if (info.HouseholdName != null)
            {
                message = locModel.LocalizeString("Ui/Caption/GameEntry/EditTown:ConfirmHideLibraryFamily", info.HouseholdName);
            }
            else if (info.LotName != null)
            {
                message = locModel.LocalizeString("Ui/Caption/GameEntry/EditTown:ConfirmHideLibraryItem", info.LotName);

            }
            else
            {
                message = locModel.LocalizeString("Ui/Caption/GameEntry/EditTown:ConfirmHideLibraryItem", "");
            }

            if (AcceptCancelDialog.Show(message))
            {
                mModel.HidePackegeFromExportBin(info);
                mModel.SetCurrentSelection(null, InfoSource.Unknown);
            }
        }

        private void UnhideAllLibraryPackagesTask()
        {            
            ILocalizationModel locModel = Responder.Instance.LocalizationModel;
            string message = locModel.LocalizeString("Ui/Caption/GameEntry/EditTown:ConfirmShowHiddenLibraryItems");

            if (AcceptCancelDialog.Show(message))
            {
                mModel.UnhideAllExportBinPackages();
            }
        }

        /// <summary>
        /// Do stuff for the export from world to library: confirm, ask if sims should be reset first, ask what to export
        /// </summary>
        /// <param name="obj">Bin info for the lot/household to move</param>
        private void ExportFromWorldTask(object obj)
        {
            // Get household in world information
            UIBinInfo info = obj as UIBinInfo;
            if (info == null)
            {
                return;
            }
            // check if user has permission to export or has beem muted
           if (!mModel.CanModifyHousehold(info)) 
                return;

            mModel.SetCurrentSelection(null, InfoSource.Unknown);
           
            // show a confirmation that sims will be reset
           if (!AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:ConfirmSimsReset")))
               return;

           // A lot without a household is exported straight away. A household export first asks
           // whether to include its lot.
           if (info.HouseholdId == ulong.MaxValue)
           {
               ScreenCaptureOverlay.Display(true, true);

               // Create progress dialog
               ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Processing"));
               mModel.ExportLotFromWorld(info);

               ProgressDialog.Close();

               ScreenCaptureOverlay.Display(false, true);
           }
           else
           {
               // display a popup asking lot or ust lot
               EditTownConfirmExport.Result confirmResult = EditTownConfirmExport.Show(info);
               if (confirmResult == EditTownConfirmExport.Result.Cancel)
               {
                   return;
               }

               ScreenCaptureOverlay.Display(true, true);

               // Create progress dialog
               ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Processing"));
               // A household with transformed sims is not exported. A message is shown instead,
               // while the progress dialog is still open.
               if (!mModel.HouseholdHasTransformedSims(info))
               {
                  mModel.ExportHouseholdFromWorld(info, (confirmResult == EditTownConfirmExport.Result.ExportWithLot));
               }
               else
               {
                  SimpleMessageDialog.Show(String.Empty, Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:TransformExport"));
               }
               ProgressDialog.Close();

               ScreenCaptureOverlay.Display(false, true);
           }

        }

        private void ExportFromClipboardTask(object obj)
        {
            // Get clipboard information
            UIBinInfo info = obj as UIBinInfo;
            if (info == null)
            {
                return;
            }
            mModel.SetCurrentSelection(null, InfoSource.Unknown);

            ScreenCaptureOverlay.Display(true);

            // Create progress dialog
            ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Processing"));

            mModel.ExportFromGameBin(info);

            ProgressDialog.Close();

            ScreenCaptureOverlay.Display(false);
        }

        private void ExportAndShareLotFromWorldTask(object obj)
        {
            // Get lot in world information
            UIBinInfo info = obj as UIBinInfo;
            if (info == null)
            {
                return;
            }

            mModel.SetCurrentSelection(null, InfoSource.Unknown);
            // show a confirmation that sims will be reset
            if (!AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:ConfirmSimsReset")))
                return;

            // get name/description
            List<string> nameDescrip = ShareConfirmationDialog(info.LotName, info.LotDescription);
            // if user clicks canceled then return
            if (nameDescrip != null)
            {
                bool shareSuccess = false;

                // show the Screen capture
                ScreenCaptureOverlay.Display(true);

                // Create progress dialog
                ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Processing"));
            
                // get ID of new export bin
                ulong newExportBinId = mModel.ExportLotFromWorld(info);

                // ulong.MaxValue means the export produced no bin. The share is then skipped and
                // reported as failed.
                if (newExportBinId != ulong.MaxValue)
                {
                    // The info is replaced with the new library entry so that the exported copy is
                    // what gets shared.
                    info = mModel.FindExportBinInfo(newExportBinId);
                    if (info != null)
                    {
                        shareSuccess = mModel.ShareFromExportBin(info, nameDescrip[0], nameDescrip[1]);
                    }                
                }

                ProgressDialog.Close();

                // close the Screen capture
                ScreenCaptureOverlay.Display(false);
                ShareSuccessFailureDialog(shareSuccess, nameDescrip[0]);
            }
        }

        private void ExportAndShareHouseholdFromWorldTask(object obj)
        {
            // Get household in world information
            UIBinInfo info = obj as UIBinInfo;
            if (info == null)
            {
                return;
            }
            // check if user has permission to export
            if (!mModel.CanModifyHousehold(info))
                return;

            mModel.SetCurrentSelection(null, InfoSource.Unknown);

            // show a confirmation that sims will be reset
            if (!AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:ConfirmSimsReset")))
                return;

            // display a popup asking lot or ust lot
            EditTownConfirmExport.Result confirmResult = EditTownConfirmExport.Show(info);
            if (confirmResult == EditTownConfirmExport.Result.Cancel)
            {
                return;
            }

            // get name/description
            List<string> nameDescrip = ShareConfirmationDialog(info.HouseholdName, info.HouseholdBio);

            // if user clicks canceled then return
            if (nameDescrip != null)
            {
                // show the Screen capture
                ScreenCaptureOverlay.Display(true);

                // Create progress dialog
                ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Processing"));
                bool result = mModel.ExportAndShareInWorldHousehold(info, (confirmResult == EditTownConfirmExport.Result.ExportWithLot), nameDescrip[0], nameDescrip[1]);
                ProgressDialog.Close();

                // close the Screen capture
                ScreenCaptureOverlay.Display(false);

                ShareSuccessFailureDialog(result, nameDescrip[0]);
            }
        }

        private void ExportAndShareFromClipboardTask(object obj)
        {
            // Get clipboard information
            UIBinInfo info = obj as UIBinInfo;
            if (info == null)
            {
                return;
            }

            mModel.SetCurrentSelection(null, InfoSource.Unknown);

            string defaultName = (info.BinType == ExportBinType.Lot) ? info.LotName : info.HouseholdName;
            string defaultDescrip = (info.BinType == ExportBinType.Lot) ? info.LotDescription : info.HouseholdBio;
            // get name/description
            List<string> nameDescrip = ShareConfirmationDialog(defaultName, defaultDescrip);

            // if user clicks canceled then return
            if (nameDescrip != null)
            {
                bool shareSuccess = false;

                ScreenCaptureOverlay.Display(true);

                // Create progress dialog
                ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Processing"));

                ulong newExportBinId = mModel.ExportFromGameBin(info);

                if (newExportBinId != ulong.MaxValue)
                {
                    info = mModel.FindExportBinInfo(newExportBinId);
                    if (info != null)
                    {
                        shareSuccess = mModel.ShareFromExportBin(info, nameDescrip[0], nameDescrip[1]);
                    }
                }

                ProgressDialog.Close();

                ScreenCaptureOverlay.Display(false);

                ShareSuccessFailureDialog(shareSuccess, nameDescrip[0]);
            }
        }

        private void DeleteFromClipboardTask(object obj)
        {
            UIBinInfo info = obj as UIBinInfo;
            if (info != null)
            {
                // The household name is preferred over the lot address. If both are null, an empty
                // name is shown.
                string name = "";
                if (info.HouseholdName != null)
                {
                    name = info.HouseholdName;
                }
                else if (info.LotAddress != null)
                {
                    name = info.LotAddress;
                }

                ILocalizationModel locModel = Responder.Instance.LocalizationModel;
                string message = locModel.LocalizeString("Ui/Caption/GameEntry/EditTown:GameBinConfirmDelete", name);

                if (AcceptCancelDialog.Show(message))
                {
                    mModel.SetCurrentSelection(null, InfoSource.Unknown);
                    mModel.DeleteFromGameBin(info);
                }
            }
        }

        private void CopyLotToClipboardTask(object obj)
        {
            // Get lot in world information
            UIBinInfo info = obj as UIBinInfo;
            if (info == null)
            {
                return;
            }
            // check if user has permission to export
            if (!mModel.CanModifyHousehold(info))
                return;

            mModel.SetCurrentSelection(null, InfoSource.Unknown);

            ScreenCaptureOverlay.Display(true);

            // Create progress dialog
            ProgressDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Processing"));

            mModel.CopyLotToClipboard(info);           
            mModel.SetCurrentSelection(null, InfoSource.Unknown);

            ProgressDialog.Close();

            // close the Screen capture
            ScreenCaptureOverlay.Display(false);
        }

        /// <summary>
        ///  Convert a residential lot to commercial or vice versa.
        /// </summary>
        /// <param name="obj">Bin info which contains the lot id of the lot to convert</param>
        private void ChangeLotTypeTask(object obj)
        {
            // Get lot in world information
            UIBinInfo info = obj as UIBinInfo;
            // ulong.MaxValue marks a bin info with no lot, so there is nothing to convert.
            if (info == null || info.LotId == ulong.MaxValue)
            {
                return;
            }

            mModel.SetCurrentSelection(null, InfoSource.Unknown);

            ILocalizationModel loc = Responder.Instance.LocalizationModel;

            // Try no force first
            LotType newType = info.LotType;
            CommercialLotSubType commercialSubType = info.CommercialLotSubType;
            ResidentialLotSubType residentialSubType = info.ResidentialLotSubType;
            string lotTypeName = "";
            
            if (!ChangeLotTypeDialog.Show(ref newType, ref commercialSubType, ref residentialSubType, ref lotTypeName, info.IsHouseboatLot))
                return;

            // Only one base camp lot is allowed. A new base camp or future base camp is refused
            // while any lot already is one.
            if ((newType == LotType.Commercial) && (commercialSubType == CommercialLotSubType.kBasecamp) && mModel.IsAnyLotBaseCamp())
            {
                string caption = loc.LocalizeString("Ui/Caption/Global:Failed");
                string errorMessage = loc.LocalizeString("Ui/Caption/GameEntry/EditTown/EP01:BaseCampExists");
                SimpleMessageDialog.Show(caption, errorMessage, ModalDialog.PauseMode.PauseSimulator, new Vector2(-1.0f, -1.0f), "ui_error",
                    "ui_hardwindow_close");
                return;
            }
            if ((newType == LotType.Commercial) && (commercialSubType == CommercialLotSubType.kBasecampFuture))
            {
                if (mModel.IsAnyLotBaseCamp())
                {
                    string caption = loc.LocalizeString("Ui/Caption/Global:Failed");
                    string errorMessage = loc.LocalizeString("Ui/Caption/GameEntry/EditTown/EP11:BaseCampFutureExists");
                    SimpleMessageDialog.Show(caption, errorMessage, ModalDialog.PauseMode.PauseSimulator, new Vector2(-1.0f, -1.0f), "ui_error",
                        "ui_hardwindow_close");
                    return;
                }
            }

            // The first attempt does not force the change. If it fails, the user is asked, and the
            // forced attempt with true follows only on Accept.
            bool changeSuccess = mModel.ChangeLotType(info.LotId, false, newType, commercialSubType, residentialSubType);

            if (changeSuccess)
            {
                AlertLotTypeChangeSuccess(info, loc, newType, lotTypeName);                 
            }
            else
            {
                string message = string.Empty;

                string address = info.LotAddress;

                if (string.IsNullOrEmpty(address))
                {
                    address = info.LotName;
                }

                // A resort target has its own failure text. Every other target uses the community
                // or residential text.
                if (commercialSubType == CommercialLotSubType.kResort)
                {
                    message = loc.LocalizeString("Ui/Caption/GameEntry/EditTown:LotTypeResortFailed", new object[] { address });
                }
                else
                {
                    message = loc.LocalizeString(newType == LotType.Commercial ? "Ui/Caption/GameEntry/EditTown:LotTypeCommunityFailed" : "Ui/Caption/GameEntry/EditTown:LotTypeResidentialFailed", new object[] { address });
                }
                
                if (AcceptCancelDialog.Show(message))
                {
                    changeSuccess = mModel.ChangeLotType(info.LotId, true, newType, commercialSubType, residentialSubType);
                    if (changeSuccess)
                    {
                        AlertLotTypeChangeSuccess(info, loc, newType, lotTypeName);

                        // Maptags are reset twice on this path, once inside
                        // AlertLotTypeChangeSuccess and once here.
                        EditTownMaptagController.Instance.ResetMaptags();
                    }
                    else
                    {
                        string caption = loc.LocalizeString("Ui/Caption/Global:Failed");
                        string errorMessage = loc.LocalizeString("Ui/Caption/GameEntry/EditTown:LotTypeChangeFailed");
                        SimpleMessageDialog.Show(caption, errorMessage, ModalDialog.PauseMode.PauseSimulator, new Vector2(-1.0f, -1.0f), "ui_error",
                            "ui_hardwindow_close");
                    }
                }
            }
        }

        /// <summary>
        /// Notifies user that the lot has converted correctly and warns them if there are rabbitholes.
        /// </summary>
        /// <param name="info">The lot info of the lot that was converted</param>
        /// <param name="localizer">A localized string to use</param>
        /// <param name="newType">The new type of lot that the lot info represents</param>
        /// <param name="lotTypeName">The new lot type name</param>
        private static void AlertLotTypeChangeSuccess(UIBinInfo info, ILocalizationModel localizer, LotType newType, string lotTypeName) {
            // The type name is appended directly after the localized text, with no separator
            // added.
            string caption = localizer.LocalizeString("Ui/Caption/EditTown/ChangeLotType:Success") + lotTypeName;
            string title = localizer.LocalizeString("Ui/Caption/GameEntry/EditTown:LotTypeChange");
            SimpleMessageDialog.Show(title, caption);
            EditTownMaptagController.Instance.ResetMaptags();

            // The rabbit hole check uses the model from Responder, because this method is static.
            if (Responder.Instance.EditTownModel.LotHasRabbitHoles(info.LotId)) {
                SimpleMessageDialog.Show(null, localizer.LocalizeString("Ui/Caption/EditTown:RabbitholeWarning"));
            }
        }
        
        private void MergeHouseholdsTask()
        {
            MoveDialogBase.Result result = EditTownMergeDialog.Run();
            if (result == MoveDialogBase.Result.Accepted)
            {
                mModel.SetCurrentSelection(null, InfoSource.Unknown);
                EditTownTool.CurrentTool = EditTownDefaultTool.Instance;
            }
            EditTownMergeDialog.Shutdown();
    }

        private void SplitHouseholdsTask(object obj)
        {
            mModel.SetCurrentSelection(null, InfoSource.Unknown);
            UIBinInfo from = obj as UIBinInfo;
            if (from != null)
            {
                MoveDialogBase.Result result = EditTownSplitDialog.Run();
                // LotSelect keeps the split dialog alive and hands control to the split tool.
                // Every other result shuts it down.
                if (result == MoveDialogBase.Result.LotSelect)
                {
                    EditTownSplitTool.Instance.SetHouseholdToSplitFrom(from);
                    EditTownTool.CurrentTool = EditTownSplitTool.Instance;
                }
                else
                {
                    EditTownSplitDialog.Shutdown();
                }

                if (result == MoveDialogBase.Result.Accepted)
                {
                    // The split is applied only after the dialog has been shut down.
                    mModel.SplitHousehold(from);
                }
            }
        }

        private void SplitHouseholdsLotPickTask(object obj)
        {
            // ulong.MaxValue is passed when no lot was picked.
            ulong lotToSplitFrom = ulong.MaxValue;
            UIBinInfo from = obj as UIBinInfo;
            if (from != null)
            {
                lotToSplitFrom = from.LotId;
            }
            // Show split dialog and process results
            MoveDialogBase.Result result = EditTownSplitDialog.RunWithPickedLot(lotToSplitFrom);
            // Any result other than LotSelect ends the split and returns to the default tool.
            if (result == MoveDialogBase.Result.LotSelect)
            {
                EditTownTool.CurrentTool = EditTownSplitTool.Instance;                
            }
            else
            {
                EditTownSplitDialog.Shutdown();
                EditTownTool.CurrentTool = EditTownDefaultTool.Instance;
            }
        }

        /// <summary>
        /// Functions for asking the user to confirm/edit the export name and description
        /// </summary>
        /// <returns></returns>
        private List<string> ShareConfirmationDialog(string defaultName, string defaultDescrip)
        {
            ILocalizationModel locModel = Responder.Instance.LocalizationModel;
            string capStr = locModel.LocalizeString("Ui/Caption/Global:Share");
            string prompt = locModel.LocalizeString("Ui/Caption/Global:ShareDialogPrompt");
            string description = locModel.LocalizeString("Ui/Caption/Global:ShareSecondDialogPrompt");
            return TwoStringInputDialog.Show(capStr, prompt, description, defaultName, defaultDescrip, "", "", true);
        }

        /// <summary>
        /// Display a success or failure dialog after the export/share has completed
        /// </summary>
        /// <param name="success"></param>
        /// <param name="shareName"></param>
        private void ShareSuccessFailureDialog(bool success, string shareName)
        {
            // success display dialog
            ILocalizationModel locModel = Responder.Instance.LocalizationModel;
            string title = locModel.LocalizeString("Ui/Caption/GameEntry/EditTown:ItemShare");
            string message = locModel.LocalizeString((success ? "Ui/Caption/GameEntry/EditTown:ShareSuccess" : "Ui/Caption/GameEntry/EditTown:ShareFailed"), shareName);
            if (success)
                SimpleMessageDialog.Show(title, message, ModalDialog.PauseMode.PauseSimulator, new Vector2(-1.0f, -1.0f), "ui_cas_save_success", "ui_hardwindow_close");
            else
                SimpleMessageDialog.Show(title, message, ModalDialog.PauseMode.PauseSimulator, new Vector2(-1.0f, -1.0f), "ui_error", "ui_hardwindow_close");
         }

        #endregion
    }
}
