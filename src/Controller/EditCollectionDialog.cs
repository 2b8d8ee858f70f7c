/*
 * Runs a modal dialog for naming a collection and choosing its icon, and creates a new collection
 * when given id 0. Show hands the dialog to ShowHelper, which registers a one-shot simulator task.
 * That task runs the dialog modally and then removes itself. The constructor wires the grid,
 * buttons and text box, loads the existing name and icon or creates a collection, and then fills
 * the icon grid. Typing updates mCollectionName and the OK button, and clicking an icon sets
 * mCollectionIconKey. OnEnd writes both back only when the dialog ends with OK, then calls the
 * accepted callback; Cancel calls the canceled callback instead.
 */
using System;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.Hud;

namespace Sims3.UI.Controller
{
    public class EditCollectionDialog : ModalDialog
    {
        /// <summary>
        /// Receives the id of the edited collection, including one created when the dialog opened.
        /// </summary>
        public delegate void EditCallback(ulong collectionId);

        /// <summary>
        /// Returns at once; the dialog opens later, on the simulator task that ShowHelper
        /// registers.
        /// </summary>
        public static void Show(ulong collectionId, EditCallback editAcceptedCallback, EditCallback editCanceledCallback)
        {
            // The instance is not stored; its constructor registers the task that does the work.
            new ShowHelper(collectionId, editAcceptedCallback, editCanceledCallback);
        }

        private class ShowHelper
        {
            public ShowHelper(ulong collectionId, EditCallback editAcceptedCallback, EditCallback editCanceledCallback)
            {
                mCollectionId = collectionId;
                mEditAcceptedCallback = editAcceptedCallback;
                mEditCanceledCallback = editCanceledCallback;
                mOneShot = new OneShotFunctionTask(new Function(ShowDialog));

                Simulator.AddObject(mOneShot);
            }

            public void ShowDialog()
            {
                try
                {
                    // The dialog is disposed as soon as StartModal returns.
                    using (EditCollectionDialog dialog = new EditCollectionDialog(mCollectionId, mEditAcceptedCallback, mEditCanceledCallback))
                    {
                        dialog.StartModal();
                    }
                }
                finally
                {
                    // Runs even if the dialog constructor throws on a missing control, so the task
                    // is still removed from the simulator.
                    Simulator.DestroyObject(mOneShot.ObjectId);
                    mOneShot = null;
                }
            }

            private ulong mCollectionId;
            private EditCallback mEditAcceptedCallback;
            private EditCallback mEditCanceledCallback;
            private OneShotFunctionTask mOneShot = null;
        }

        /// <summary>
        /// Child window ids inside the EditCollection layout.
        /// </summary>
        private enum ControlIDs : int
        {
            ITEM_GRID = 33,
            OKAY_BUTTON = 34,
            CANCEL_BUTTON = 35,
            TEXT_EDIT = 36
        };

        private const string kLayoutName = "EditCollection";
        /// <summary>
        /// Export id used both for the dialog window and for each icon cell that PopulateItemGrid
        /// loads.
        /// </summary>
        private const int kWinExportID = 1;

        /// <summary>
        /// Localization key for the prompt shown in the disabled text box while the name is empty.
        /// </summary>
        private const string kEmptyCollectionNameCaption = "Ui/Caption/Collections:EnterNewCollectionName";
        /// <summary>
        /// Icon names for the picker. A "name:version" entry is offered only when that version is
        /// installed (see GetCollectionIconKey). The first entry is the default icon for a new
        /// collection.
        /// </summary>
        [Tunable]
        [TunableComment("")]
        private static string[] kCollectionIconNames = new string[] { "scrapbook_mem_around_town", "scrapbook_mem_books", "scrapbook_mem_career", "scrapbook_mem_cars",
                                                                        "scrapbook_mem_celebrity", "scrapbook_mem_clothes", "scrapbook_mem_collecting", "scrapbook_mem_dancing",
                                                                        "scrapbook_mem_death", "scrapbook_mem_eat_something", "scrapbook_mem_enemies", "scrapbook_mem_fight",
                                                                        "scrapbook_mem_fire", "scrapbook_mem_fitness", "scrapbook_mem_fun_objects", "scrapbook_mem_funny_fail",
                                                                        "scrapbook_mem_growing_up", "scrapbook_mem_household", "scrapbook_mem_marriage", "scrapbook_mem_money",
                                                                        "scrapbook_mem_moving", "scrapbook_mem_naughty", "scrapbook_mem_party", "scrapbook_mem_people",
                                                                        "scrapbook_mem_police", "scrapbook_mem_pregnancy", "scrapbook_mem_real_estate", "scrapbook_mem_romance",
                                                                        "scrapbook_mem_school", "scrapbook_mem_skill", "scrapbook_mem_social", "scrapbook_mem_tattoos",
                                                                        "scrapbook_mem_tombs", "scrapbook_mem_traits", "scrapbook_mem_travel", "scrapbook_mem_vampires" };

        private ulong mCollectionId;
        /// <summary>
        /// An empty name disables both the OK button and the text box; see UpdateOkayButton and
        /// UpdateTextEditInactiveCaption.
        /// </summary>
        private string mCollectionName = string.Empty;
        private ResourceKey mCollectionIconKey = ResourceKey.kInvalidResourceKey;

        private EditCallback mEditAcceptedCallback;
        private EditCallback mEditCanceledCallback;

        private ItemGrid mItemGrid;
        private Button mOkayButton;
        private Button mCloseButton;
        private TextEdit mTextEdit;

        public EditCollectionDialog(ulong collectionId, EditCallback editAcceptedCallback, EditCallback editCanceledCallback)
            : base(kLayoutName, kWinExportID, true, PauseMode.PauseSimulator, null) //use the pauseSimulation for modal dialogs rather than the default option
        {
            // If the base class produced no window, nothing is wired and every field keeps its
            // default.
            if (mModalDialogWindow != null)
            {
                mItemGrid = mModalDialogWindow.GetChildByID((uint)ControlIDs.ITEM_GRID, false) as ItemGrid;
                mOkayButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.OKAY_BUTTON, false) as Button;
                mCloseButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.CANCEL_BUTTON, false) as Button;
                mTextEdit = mModalDialogWindow.GetChildByID((uint)ControlIDs.TEXT_EDIT, false) as TextEdit;

                // All four controls are required; a missing one throws, and ShowHelper's finally
                // still removes the task.
                if (mItemGrid == null || mOkayButton == null || mCloseButton == null || mTextEdit == null)
                {
                    throw new NullReferenceException("Error hooking up the Edit Collection!");
                }

                mItemGrid.ItemClicked += OnItemClick;
                mCloseButton.Click += OnCloseButtonClick;
                mOkayButton.Click += OnOkayButtonClick;

                mTextEdit.FocusAcquired += OnTextEditFocusAcquired;
                mTextEdit.TextAccept += OnTextEditTextAccept;
                mTextEdit.TextChange += OnTextEditChanged;
                mTextEdit.MouseDown += OnMouseDown;

                // Id 0 means create. A collection is made right away so that mCollectionId is
                // valid for both callbacks. Its empty name keeps OK disabled until the user types
                // one.
                if (collectionId == 0)
                {
                    mCollectionId = Sims3.SimIFace.UserToolUtils.CreateNewCollection(
                        "NewCollection", (uint)ProductVersion.BaseGame, ResourceKey.kInvalidResourceKey, false);

                    mCollectionName = string.Empty;
                    mCollectionIconKey = GetCollectionIconKey(kCollectionIconNames[0]);
                }
                else
                {
                    mCollectionId = collectionId;

                    // The id is expected to exist, since the returned data is used directly.
                    Sims3.UI.Hud.IBBCollectionData data = GetCollectionData(mCollectionId);
                    mCollectionName = data.CollectionName;
                    mCollectionIconKey = data.IconKey;
                }

                // These run after the name and icon are set, so the button, the caption and the
                // grid selection all reflect them.
                UpdateOkayButton();
                UpdateTextEditInactiveCaption();
                PopulateItemGrid();

                // Registering OkayID lets OnEnd recognise the OK result passed to EndDialog.
                OkayID = (uint)ControlIDs.OKAY_BUTTON;
                SelectedID = (uint)ControlIDs.OKAY_BUTTON;
                CancelID = (uint)ControlIDs.CANCEL_BUTTON;

                mEditAcceptedCallback = editAcceptedCallback;
                mEditCanceledCallback = editCanceledCallback;
            }
        }

        private IBBCollectionData GetCollectionData(ulong collectionId)
        {
            // Reloads collection info on every call, then returns the first entry whose id
            // matches, or null if none does.
            Responder.Instance.BuyModel.CollectionInfo.LoadCollectionsInfo();

            foreach (IBBCollectionData data in Responder.Instance.BuyModel.CollectionInfo.CollectionData)
            {
                if (data.CollectionId == collectionId)
                {
                    return data;
                }
            }

            return null;
        }

        private void OnCloseButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            if (mEditCanceledCallback != null)
            {
                // Runs before the dialog closes and gets the id even for a collection created on
                // open.
                mEditCanceledCallback(mCollectionId);
            }
            EndDialog((uint)ControlIDs.CANCEL_BUTTON);
        }

        private void OnOkayButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            // Saving happens in OnEnd, not here.
            EndDialog((uint)ControlIDs.OKAY_BUTTON);
        }

        private void OnItemClick(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            // The cell tag set in PopulateItemGrid is the icon key, so the click stores it
            // directly.
            mCollectionIconKey = (ResourceKey)itemClicked.mTag;
        }

        private void OnTextEditChanged(WindowBase sender, UITextChangeEventArgs eventArgs)
        {
            eventArgs.Handled = true;

            // While disabled, the box shows the localized prompt rather than a name, so its
            // caption is not copied.
            if (mTextEdit.Enabled)
            {
                mCollectionName = mTextEdit.Caption;
            }

            UpdateOkayButton();
        }

        private void OnMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            // A click enables the box even when the name is empty, and gives it keyboard focus so
            // typing can start.
            mTextEdit.Enabled = true;
            UIManager.SetFocus(InputContext.kICKeyboard, mTextEdit);
        }

        private void OnTextEditFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            eventArgs.Handled = true;

            // Only keyboard focus swaps the prompt for the real name, which is empty for a new
            // collection.
            if (eventArgs.InputContext == InputContext.kICKeyboard)
            {
                mTextEdit.Caption = mCollectionName;
            }
        }

        private void OnTextEditTextAccept(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            // After text is accepted, an empty name sends the box back to the disabled prompt.
            UpdateTextEditInactiveCaption();
        }

        private void UpdateOkayButton()
        {
            if (string.IsNullOrEmpty(mCollectionName))
            {
                mOkayButton.Enabled = false;
            }
            else
            {
                mOkayButton.Enabled = true;
            }
        }

        private void UpdateTextEditInactiveCaption()
        {
            if (string.IsNullOrEmpty(mCollectionName))
            {
                mTextEdit.Enabled = false;
                mTextEdit.Caption = Responder.Instance.LocalizationModel.LocalizeString(kEmptyCollectionNameCaption);
            }
            else
            {
                mTextEdit.Enabled = true;
                mTextEdit.Caption = mCollectionName;
            }
        }

        /// <summary>
        /// Turns an icon name into a PNG key. "scrapbook_mem_books" gives a key in the base game
        /// group. "name:X" parses X as a version (BaseGame if it cannot be parsed) and gives a key
        /// in that version's group only if it is installed; otherwise the result is
        /// default(ResourceKey).
        /// </summary>
        private ResourceKey GetCollectionIconKey(string name)
        {
            string[] splitName = name.Split(':');
            if (splitName.Length == 1)
            {
                return ResourceKey.CreatePNGKey(splitName[0], ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));
            }
            else
            {
                ProductVersion version;
                Responder.Instance.HudModel.TryParseProductVersion(splitName[1], out version, ProductVersion.BaseGame);
                if (GameUtils.IsInstalled(version))
                {
                    return ResourceKey.CreatePNGKey(splitName[0], ResourceUtils.ProductVersionToGroupId(version));
                }
            }
            return default(ResourceKey);
        }

        private void PopulateItemGrid()
        {
            // The same cell layout key is loaded once per icon.
            ResourceKey key = ResourceKey.CreateUILayoutKey("EditCollectionIconPickerEntry", 0);
            int counter = 0;
            int selection = -1;
            foreach (string name in kCollectionIconNames)
            {
                Window cellWindow = UIManager.LoadLayout(key).GetWindowByExportID(kWinExportID) as Window;
                if (cellWindow != null)
                {
                    ResourceKey iconKey = GetCollectionIconKey(name);

                    // Skipped icons do not advance counter, so counter always equals the grid
                    // position of the next cell added.
                    if (iconKey != ResourceKey.kInvalidResourceKey)
                    {
                        cellWindow.SetImage(iconKey);
                        mItemGrid.AddItem(new ItemGridCellItem(cellWindow, iconKey));
                        // The cell matching the current icon is remembered so that it starts
                        // selected.
                        if (iconKey == mCollectionIconKey)
                        {
                            selection = counter;
                        }

                        ++counter;
                    }
                }
            }

            if (selection != -1)
            {
                // Turns the linear position into column and row: with 4 columns, position 9
                // becomes column 1, row 2.
                mItemGrid.InternalGrid.SetSelection(selection % mItemGrid.InternalGrid.ColumnCount, selection / mItemGrid.InternalGrid.ColumnCount);
            }
            else
            {
                // With no match, the first cell is highlighted, but mCollectionIconKey keeps its
                // value until an icon is clicked.
                mItemGrid.InternalGrid.SetSelection(0, 0);
            }
        }

        public override void OnTriggerOk()
        {
            // Confirming is ignored while OK is disabled, so an empty name cannot be saved this
            // way.
            if (mOkayButton.Enabled)
            {
                base.OnTriggerOk();
            }
        }

        protected override bool OnEnd(uint endID)
        {
            // Only OK writes the name and icon back; for every end id the method returns true.
            if (endID == OkayID)
            {
                Sims3.SimIFace.UserToolUtils.ModifyCollectionInfo(mCollectionId, mCollectionName, (uint)ProductVersion.BaseGame, mCollectionIconKey, true);

                if (mEditAcceptedCallback != null)
                {
                    mEditAcceptedCallback(mCollectionId);
                }
            }
            return true;
        }
    }
}
