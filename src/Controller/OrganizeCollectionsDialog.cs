/*
 * Shows a modal dialog in which the player reorders entries by drag and drop. With a collection ID
 * of 0 it orders the collections that have no room type flag; otherwise it orders the presets
 * inside that collection. On OK it writes the order back through UserToolUtils and calls the
 * accept callback. mListOfStuff is the data source: PopulateItemGrid builds one cell per entry
 * tagged with its list index, that index is the drag payload, DragOver decides whether the drop
 * lands before or after a cell, and DragDrop moves the entry and rebuilds the grid.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.Hud;
using System;
using System.Collections.Generic;

namespace Sims3.UI.Controller
{
    public class OrganizeCollectionsDialog : ModalDialog
    {
        /// <summary>
        /// Export ID 1 picks both the dialog window from its layout and the root window of each
        /// entry layout in PopulateItemGrid.
        /// </summary>
        private const int kWinExportID = 0x00000001;
        private const string kLayoutName = "OrganizeCollections";

        #region Private Member Variables
        /// <summary>
        /// Called only when the dialog ends through OK, after the new order is saved, with
        /// mCollectionToEdit as its argument, which is 0 in the collections mode.
        /// </summary>
        EditCallback mEditAcceptedCallback;

        ItemGrid mItemGrid = null;
        Button mOkayButton = null;
        Button mCloseButton = null;

        /// <summary>
        /// 0 selects reordering of the collections themselves; any other value is the collection
        /// whose presets are reordered, and it also picks the entry layout, cursor windows, title
        /// and save path.
        /// </summary>
        private UInt64 mCollectionToEdit;

        // Drag Drop States and stuff 
        private Window mCursorDragWindow = null;
        /// <summary>
        /// These are the icon children of the drag and no-drag cursor windows; OnItemGridMouseDown
        /// copies the pressed cell's icon image into both, so the cursor shows the dragged item.
        /// </summary>
        private Window mCursorNoDragWindow = null;
        /// <summary>
        /// These insertion zones are in a cell's local coordinates and are set in the constructor
        /// from the grid's cell size and padding.
        /// </summary>
        private Rect mBoundsInsertionBefore = new Rect();
        private Rect mBoundsInsertionAfter = new Rect();
        /// <summary>
        /// True from a successful MouseDown until DragEnd; while it is set, MouseMove events are
        /// marked handled.
        /// </summary>
        private bool mDragging = false;
        /// <summary>
        /// This is the cell whose insertion handles may be showing, kept so that the next DragOver,
        /// DragLeave or DragEnd can hide them.
        /// </summary>
        private WindowBase mLastHighlightedWindow = null;
        /// <summary>
        /// Recomputed on every DragOver and read by DragDrop to turn the hovered cell's index into
        /// the insertion point.
        /// </summary>
        private InsertionType mInsertionType = InsertionType.None;

        /// <summary>
        /// Holds IBBCollectionData entries when mCollectionToEdit is 0 and BuildBuyPreset entries
        /// otherwise; OnEnd casts each entry to the type its mode expects.
        /// </summary>
        private List<object> mListOfStuff = new List<object>();

        #endregion

        #region Control & Cursor IDs

        private enum ControlIDs : int
        {
            ITEM_GRID = 0x00000001,
            OKAY_BUTTON = 0x00000002,
            CANCEL_BUTTON = 0x00000003,
            EDIT_BUTTON = 0x00000004,
            DELETE_BUTTON = 0x00000005,
            NEW_BUTTON = 0x00000006,
            Title = 0x05EF6BD3,
            InsertionHandleLeftWin = 0x066B7E05,
            InsertionHandleRightWin = 0x066B7E06,
            ContentIcon = 0x066B7E07,
        }

        private enum CollectionGridControlIDs : int
        {
            ICON_ID = 0x00000001,
            TEXT_ID = 0x00000002,
        }

        /// <summary>
        /// InitCursors registers both IDs, and OnEnd deregisters them by enumerating this enum, so
        /// a member added here gets deregistered with no further change.
        /// </summary>
        private enum CursorId : uint
        {
            Drag = 0x0BF37280,
            NoDrag = 0x0BF37281
        }

        #endregion

        public delegate void EditCallback(ulong collectionId);

        #region Show and Ctor
        /// <summary>
        /// Returns before the dialog appears: the helper only queues a task, and the dialog is
        /// built and shown when the simulator runs that task.
        /// </summary>
        public static void Show(EditCallback editAcceptedCallback, ulong collection, bool showCancelButton)
        {
            new ShowHelper(editAcceptedCallback, collection, showCancelButton);
        }

        class ShowHelper
        {
            public ShowHelper(EditCallback editAcceptedCallback, ulong collection, bool showCancelButton)
            {
                mOneShot = new OneShotFunctionTask(new Function(ShowDialog));
                mShowCancelButton = showCancelButton;
                mEditAcceptedCallback = editAcceptedCallback;
                mCollectionToEdit = collection;
                Simulator.AddObject(mOneShot);
            }

            public void ShowDialog()
            {
                try
                {
                    // The using block disposes the dialog once StartModal returns, and the finally
                    // block destroys the one-shot task even when the constructor throws, for
                    // example on a grid or button that cannot be found.
                    using (OrganizeCollectionsDialog dialog = new OrganizeCollectionsDialog(mEditAcceptedCallback, mCollectionToEdit, mShowCancelButton))
                    {
                        dialog.StartModal();
                    }
                }
                finally
                {
                    Simulator.DestroyObject(mOneShot.ObjectId);
                    mOneShot = null;
                }
            }

            OneShotFunctionTask mOneShot;
            bool mShowCancelButton;
            EditCallback mEditAcceptedCallback;
            UInt64 mCollectionToEdit;
        }

        /// <summary>
        /// When the layout fails to load, the whole setup below is skipped, and every field keeps
        /// its initial value.
        /// </summary>
        public OrganizeCollectionsDialog(EditCallback editAcceptedCallback, UInt64 collectionToEdit, bool showCancelButton)
            : base(kLayoutName, kWinExportID, true, PauseMode.PauseSimulator, null)
        {
            // Added null check because the modalDialogWindow can be NULL if the layout could not be loaded.
            if (mModalDialogWindow != null)
            {
                mModalDialogWindow.CenterInParent();

                mEditAcceptedCallback = editAcceptedCallback;
                mCollectionToEdit = collectionToEdit;

                mItemGrid = mModalDialogWindow.GetChildByID((uint)ControlIDs.ITEM_GRID, false) as ItemGrid;
                mOkayButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.OKAY_BUTTON, false) as Button;
                mCloseButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.CANCEL_BUTTON, false) as Button;

                // A grid or OK/close button that cannot be found throws here, before any handler
                // is attached.
                if ((mItemGrid == null) || (mOkayButton == null) || (mCloseButton == null))
                {
                    throw new NullReferenceException("Error hooking up the Edit Collections!");
                }

                mItemGrid.InternalGrid.MouseDown += OnItemGridMouseDown;
                mItemGrid.InternalGrid.MouseMove += OnItemGridMouseMove;
                mItemGrid.InternalGrid.DragLeave += OnItemGridDragLeave;
                mItemGrid.InternalGrid.DragOver += OnItemGridDragOver;
                mItemGrid.InternalGrid.DragDrop += OnItemGridDragDrop;
                // DragEnd is hooked on the dialog window, the same window StartDragDrop is called
                // on in OnItemGridMouseDown.
                mModalDialogWindow.DragEnd += OnDragEnd;

                mCloseButton.Click += OnCloseButtonClick;
                mOkayButton.Click += OnOkayButtonClick;

                // populate our list with all the data we need for the dialog.
                if (mCollectionToEdit == 0)
                {
                    // CollectionData is read only after LoadCollectionsInfo has run.
                    Responder.Instance.BuyModel.CollectionInfo.LoadCollectionsInfo();

                    List<IBBCollectionData> collectionData = Responder.Instance.BuyModel.CollectionInfo.CollectionData;

                    foreach (IBBCollectionData item in collectionData)
                    {
                        // only get collections without a room type flag
                        if (item.RoomTypeFlag == 0)
                        {
                            mListOfStuff.Add(item);
                        }
                    }
                }
                else
                {
                    // In the contents mode, the title switches to the localized contents caption,
                    // and the entries are the presets that GetCollectionPresetList returns for the
                    // collection.
                    Text title = mModalDialogWindow.GetChildByID((uint)ControlIDs.Title, false) as Text;
                    title.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/BuildBuy/CatalogProductFilter:OrganizeCollectionContents", new object[] { });

                    List<object> presetList = UserToolUtils.GetCollectionPresetList(mCollectionToEdit);
                    foreach (object item in presetList)
                    {
                        mListOfStuff.Add(item);
                    }
                }

                // The grid is filled before the insertion zones below are computed; the zones
                // depend only on cell size and padding, not on the entries.
                PopulateItemGrid();

                // Init controls
                mCloseButton.Visible = showCancelButton;
                OkayID = (uint)ControlIDs.OKAY_BUTTON;
                SelectedID = (uint)ControlIDs.OKAY_BUTTON;
                CancelID = (uint)ControlIDs.CANCEL_BUTTON;

                // Set up cursors
                InitCursors();

                // Rect takes left, top, right and bottom. With a cell area of 100 by 80 and
                // padding of 4 on every side, Before spans (-4, -4) to (50, 83) and After spans
                // (50, -4) to (103, 83), so the two halves plus padding meet at x 50.
                mBoundsInsertionBefore = new Rect(
                    -mItemGrid.CellPadding.TopLeft.x,  // left
                    -mItemGrid.CellPadding.TopLeft.y,  // top
                    mItemGrid.CellArea.x * 0.5f,       // right
                    mItemGrid.CellArea.y + mItemGrid.CellPadding.BottomRight.y - 1); // bottom

                mBoundsInsertionAfter = new Rect(
                    mItemGrid.CellArea.x * 0.5f,
                    -mItemGrid.CellPadding.TopLeft.y,
                    mItemGrid.CellArea.x + mItemGrid.CellPadding.BottomRight.x - 1,
                    mItemGrid.CellArea.y + mItemGrid.CellPadding.BottomRight.y - 1);
            }
        }
        #endregion

        private void PopulateItemGrid()
        {
            // This is the index of the last visible cell before rebuilding: with the first visible
            // cell at 6 in a grid showing 3 columns by 2 rows, it is 6 + 6 - 1 = 11.
            int firstVisible = mItemGrid.GetFirstVisibleItem() + (int)(mItemGrid.VisibleColumns * mItemGrid.VisibleRows) - 1;
            if (mItemGrid.InternalGrid != null)
            {
                mItemGrid.Clear();
            }

            // Collection entries and preset entries use different entry layouts, and both export
            // their root window as 1.
            ResourceKey layoutKeyToUse = ResourceKey.CreateUILayoutKey("OrganizeCollectionEntry", 0x00000000);
            if (mCollectionToEdit != 0)
            {
                layoutKeyToUse = ResourceKey.CreateUILayoutKey("OrganizeCollectionContentsEntry", 0x00000000);
            }

            int i = 0;
            foreach (object entry in mListOfStuff)
            {
                // Each entry gets a freshly loaded layout; an entry whose root window is not found
                // gets no cell and does not advance i.
                WindowBase win = UIManager.LoadLayout(layoutKeyToUse).GetWindowByExportID(kWinExportID);
                if (win != null)
                {
                    // Child 1 is the icon window whose image is set here and later copied into the
                    // drag cursors in OnItemGridMouseDown.
                    Window icon = win.GetChildByID((uint)CollectionGridControlIDs.ICON_ID, false) as Window;

                    IBBCollectionData data = entry as IBBCollectionData;
                    if (data != null)
                    {
                        // Set Image
                        icon.SetImage(data.IconKey);

                        win.TooltipText = data.CollectionName;
                    }
                    else
                    {
                        BuildBuyPreset preset = entry as BuildBuyPreset;
                        if (preset != null)
                        {
                            // The preset's content category is combined bitwise with the type
                            // returned for its product key, and the result drives the content
                            // icon, which is made visible for every preset.
                            ResourceKeyContentCategory contentCategory = preset.ContentCategory;
                            contentCategory |= UIUtils.GetEPContentType(preset.Product.ProductResourceKey);

                            CustomContentIcon contentIcon = win.GetChildByID((uint)ControlIDs.ContentIcon, true) as CustomContentIcon;
                            contentIcon.Visible = true;
                            contentIcon.ContentType = contentCategory;

                            ImageDrawable drawable = icon.Drawable as ImageDrawable;
                            drawable.Image = UIManager.GetThumbnailImage(new ThumbnailKey(preset.KeyForThumbnail, ThumbnailSize.Medium));

                            win.TooltipText = Responder.Instance.LocalizationModel.FillInTokens(false, preset.Product.CatalogName, new object[] { }); ;
                        }
                    }
                    // The tag is the entry's index in mListOfStuff; OnItemGridMouseDown passes it
                    // as drag data, and OnItemGridDragOver compares it with the hovered cell's
                    // tag.
                    win.Tag = i;

                    mItemGrid.AddItem(new ItemGridCellItem(win, i));

                    ++i;
                }
            }

            // preserve scroll position
            firstVisible = Math.Min(firstVisible, mItemGrid.Count - 1);
            // After the clamp to Count - 1, which gives -1 for an empty list, selecting the
            // remembered cell and asking the grid to show it scrolls it into view. The selection
            // is then cleared so no cell stays highlighted.
            mItemGrid.SelectedItem = firstVisible;
            mItemGrid.ShowSelectedItem(true);
            mItemGrid.SelectedItem = -1;
        }

        #region Cursors

        /// <summary>
        /// The collections mode uses cursor windows 1 and 2 from the cursor layout, and the
        /// contents mode uses 3 and 4. In each mode the first becomes the drag cursor and the
        /// second the no-drag cursor, both registered with the same (20, 22) offset after being
        /// made visible.
        /// </summary>
        private void InitCursors()
        {
            ResourceKey cursorLayoutKey = ResourceKey.CreateUILayoutKey("OrganizeCollectionsCursors", 0);

            Layout cursorLayout = UIManager.LoadLayout(cursorLayoutKey);

            WindowBase dragWindow;
            if (mCollectionToEdit == 0)
            {
                dragWindow = cursorLayout.GetWindowByExportID(0x00000001);
                dragWindow.Visible = true;
                mCursorDragWindow = dragWindow.GetChildByID(0x00000001, true) as Window; // 1 is the export id for the icon
                UIManager.RegisterWindowCursor((uint)CursorId.Drag, dragWindow, new Vector2(20, 22));

                dragWindow = cursorLayout.GetWindowByExportID(0x00000002);
                dragWindow.Visible = true;
                mCursorNoDragWindow = dragWindow.GetChildByID(0x00000001, true) as Window; // 1 is the export id for the icon
                UIManager.RegisterWindowCursor((uint)CursorId.NoDrag, dragWindow, new Vector2(20, 22));
            }
            else
            {
                dragWindow = cursorLayout.GetWindowByExportID(0x00000003);
                dragWindow.Visible = true;
                mCursorDragWindow = dragWindow.GetChildByID(0x00000001, true) as Window; // 1 is the export id for the icon
                UIManager.RegisterWindowCursor((uint)CursorId.Drag, dragWindow, new Vector2(20, 22));

                dragWindow = cursorLayout.GetWindowByExportID(0x00000004);
                dragWindow.Visible = true;
                mCursorNoDragWindow = dragWindow.GetChildByID(0x00000001, true) as Window; // 1 is the export id for the icon
                UIManager.RegisterWindowCursor((uint)CursorId.NoDrag, dragWindow, new Vector2(20, 22));
            }
        }
        #endregion

        #region Drag drop Handling

        internal enum InsertionType
        {
            None = 0,
            Before,
            After,
        }

        /// <summary>
        /// mousePosition must be in the cell window's local coordinates, the space of the two
        /// insertion zones. Before is tested first, so a point inside both zones counts as Before;
        /// outside both, the handles are hidden and None is returned.
        /// </summary>
        internal InsertionType UpdateHighlight(Vector2 mousePosition, WindowBase window)
        {
            WindowBase leftHandle = window.GetChildByID((uint)ControlIDs.InsertionHandleLeftWin, true);
            WindowBase rightHandle = window.GetChildByID((uint)ControlIDs.InsertionHandleRightWin, true);

            if (mBoundsInsertionBefore.Contains(mousePosition))
            {
                // Display highlight
                leftHandle.Visible = true;
                rightHandle.Visible = false;

                return InsertionType.Before;
            }
            else if (mBoundsInsertionAfter.Contains(mousePosition))
            {
                // Display highlight
                leftHandle.Visible = false;
                rightHandle.Visible = true;

                return InsertionType.After;
            }
            else if (leftHandle != null)
            {
                // clear previous highlight
                leftHandle.Visible = false;
                rightHandle.Visible = false;
            }

            return InsertionType.None;
        }

        /// <summary>
        /// Does nothing for a null window; otherwise it hides both handles if the cell has them.
        /// </summary>
        internal void ClearHighlight(WindowBase window)
        {
            if (window != null)
            {
                WindowBase leftHandle = window.GetChildByID((uint)ControlIDs.InsertionHandleLeftWin, true);
                WindowBase rightHandle = window.GetChildByID((uint)ControlIDs.InsertionHandleRightWin, true);
                if (leftHandle != null)
                {
                    // clear previous highlight
                    leftHandle.Visible = false;
                    rightHandle.Visible = false;
                }
            }
        }

        private void OnItemGridMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // Only the left button starts a drag, and only when the press lands on a cell; the
            // click sound plays for any left press, on a cell or not.
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                ItemGridCellItem itemAtPosition = new ItemGridCellItem();
                if (mItemGrid.GetItemAtPosition(eventArgs.MousePosition, ref itemAtPosition))
                {
                    // The cell's tag, its list index, becomes the drag data that DragOver and
                    // DragDrop read back.
                    int objectId = (int)itemAtPosition.mTag;

                    Window window = itemAtPosition.mWin.GetChildByID((uint)CollectionGridControlIDs.ICON_ID, false) as Window;

                    // set cursor image
                    ImageDrawable drawableToUse = window.Drawable as ImageDrawable;
                    ImageDrawable drawableToSet = mCursorDragWindow.Drawable as ImageDrawable;
                    drawableToSet.Image = drawableToUse.Image;
                    // Invalidate makes each cursor window redraw with the new image.
                    mCursorDragWindow.Invalidate();

                    drawableToSet = mCursorNoDragWindow.Drawable as ImageDrawable;
                    drawableToSet.Image = drawableToUse.Image;
                    mCursorNoDragWindow.Invalidate();

                    mModalDialogWindow.StartDragDrop(objectId, (uint)CursorId.Drag, (uint)CursorId.NoDrag, true);
                    mDragging = true;
                }

                Audio.StartSound("ui_tertiary_button");
            }
        }

        private void OnItemGridMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (mDragging)
            {
                // do not let scroll view be resized while dragging!
                eventArgs.Handled = true;
            }
        }

        private void OnItemGridDragOver(WindowBase sender, UIDragEventArgs eventArgs)
        {
            if (mLastHighlightedWindow != null)
            {
                // Recomputing the old cell with the new pointer position hides its handles once
                // the pointer has left its zones. The position is converted from the sender's
                // space through the screen into the cell's space.
                mInsertionType = UpdateHighlight(mLastHighlightedWindow.ScreenToWindow(sender.WindowToScreen(eventArgs.MousePosition)), mLastHighlightedWindow);
            }

            ItemGridCellItem itemAtPosition = new ItemGridCellItem();
            if (mItemGrid.GetItemAtPosition(mItemGrid.ScreenToWindow(sender.WindowToScreen(eventArgs.MousePosition)), ref itemAtPosition))
            {
                WindowBase winAtPosition = itemAtPosition.mWin;

                // The tracked cell is reassigned only when the hovered cell changes; an unchanged
                // cell was already updated above.
                if (winAtPosition != mLastHighlightedWindow)
                {
                    // get highlighted window & set highlight
                    mLastHighlightedWindow = winAtPosition;

                    if (mLastHighlightedWindow != null)
                    {
                        mInsertionType = UpdateHighlight(mLastHighlightedWindow.ScreenToWindow(sender.WindowToScreen(eventArgs.MousePosition)), mLastHighlightedWindow);
                    }
                }

                // ignore complementary insertion types
                int draggedIndex = (int)eventArgs.Data;
                // Drops that would leave the order unchanged are rejected: index 3 dropped onto
                // itself, after index 2, or before index 4 would all put it back at 3.
                int hoveredIndex = (int)(mLastHighlightedWindow.Tag);

                if (draggedIndex == hoveredIndex)
                {
                    mInsertionType = InsertionType.None;
                    ClearHighlight(mLastHighlightedWindow);
                }
                else if (draggedIndex == hoveredIndex + 1 && mInsertionType == InsertionType.After)
                {
                    mInsertionType = InsertionType.None;
                    ClearHighlight(mLastHighlightedWindow);
                }
                else if (draggedIndex == hoveredIndex - 1 && mInsertionType == InsertionType.Before)
                {
                    mInsertionType = InsertionType.None;
                    ClearHighlight(mLastHighlightedWindow);
                }
            }
            else
            {
                // Clear highlight and previously highlighted window & do nothing
                ClearHighlight(mLastHighlightedWindow);
                mLastHighlightedWindow = null;
                mInsertionType = InsertionType.None;
            }

            // return true if accepting the drop
            eventArgs.Result = mInsertionType != InsertionType.None;
        }

        private void OnItemGridDragLeave(WindowBase sender, UIDragEventArgs eventArgs)
        {
            // clear previously highlighted window & do nothing
            ClearHighlight(mLastHighlightedWindow);
            mLastHighlightedWindow = null;
            mInsertionType = InsertionType.None;
        }

        private void OnItemGridDragDrop(WindowBase sender, UIDragEventArgs eventArgs)
        {
            // This relies on mInsertionType from the last DragOver. With A B C D E, dropping B
            // (index 1) after D (index 3) gives an insertion point of 4. Removing B leaves A C D
            // E, the point drops to 3 because it lay past B, and inserting gives A C D B E.
            // Dropping D (3) before B (1) inserts at 1 unchanged, giving A D B C E.
            int insertionIndex = mItemGrid.GetItemIndexAtPosition(mItemGrid.ScreenToWindow(sender.WindowToScreen(eventArgs.MousePosition)));
            if (mInsertionType == InsertionType.After)
            {
                ++insertionIndex;
            }

            // Update data source
            int objectToMove = (int)eventArgs.Data;
            object movedEntry = mListOfStuff[objectToMove];
            mListOfStuff.RemoveAt(objectToMove);

            // Removing the entry first shifts every later index down by one, so an insertion point
            // past the old position has to move down with them.
            if (insertionIndex > objectToMove)
            {
                --insertionIndex;
            }

            mListOfStuff.Insert(insertionIndex, movedEntry);

            // Rebuild dialog
            PopulateItemGrid();
        }

        private void OnDragEnd(WindowBase sender, UIDragEventArgs args)
        {
            // Returns all drag state to idle and clears the grid selection.
            mItemGrid.SelectedItem = -1;
            mDragging = false;
            mInsertionType = InsertionType.None;

            // clear previously highlighted window & do nothing
            ClearHighlight(mLastHighlightedWindow);
            mLastHighlightedWindow = null;
        }

        #endregion

        #region Button Handlers

        private void OnCloseButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            // Ending with the cancel ID skips the save in OnEnd but still deregisters the cursors.
            EndDialog((uint)ControlIDs.CANCEL_BUTTON);
        }

        private void OnOkayButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            EndDialog((uint)ControlIDs.OKAY_BUTTON);
        }

        #endregion

        /// <summary>
        /// Only an end through OkayID saves the order and calls the callback; cursor deregistration
        /// runs for every end ID.
        /// </summary>
        protected override bool OnEnd(uint endID)
        {
            if (endID == (uint)OkayID)
            {
                // save the current order to simulator
                int numObjects = mListOfStuff.Count;
                if (mCollectionToEdit == 0)
                {
                    // Collection IDs are stored in list order, starting at index 0.
                    ulong[] collectionIdOrdering = new ulong[numObjects];
                    for (int i = 0; i < numObjects; ++i)
                    {
                        IBBCollectionData data = mListOfStuff[i] as IBBCollectionData;
                        collectionIdOrdering[i] = data.CollectionId;
                    }

                    // let simulator re-order
                    UserToolUtils.SetCollectionOrder(collectionIdOrdering);
                }
                else
                {
                    uint[] presetOrdering = new uint[numObjects];

                    // The byte stream starts with the entry count, then holds each preset's
                    // product key as type, group and instance, in the same order that
                    // presetOrdering holds the preset IDs.
                    FastStreamWriter writer = new FastStreamWriter();
                    writer.Write(numObjects);

                    for (int i = 0; i < numObjects; ++i)
                    {
                        BuildBuyPreset preset = mListOfStuff[i] as BuildBuyPreset;
                        presetOrdering[i] = preset.ID;

                        ResourceKey resourceKey = preset.Product.ProductResourceKey;
                        writer.Write(resourceKey.TypeId);
                        writer.Write(resourceKey.GroupId);
                        writer.Write(resourceKey.InstanceId);
                    }
                    byte[] serializedObjectData = writer.ToArray();
                    // let simulator re-order
                    UserToolUtils.SetItemOrderInCollection(mCollectionToEdit, serializedObjectData, presetOrdering);
                }

                if (mEditAcceptedCallback != null)
                {
                    mEditAcceptedCallback(mCollectionToEdit);
                }
            }

            Array cursors = Enum.GetValues(typeof(CursorId));
            foreach (CursorId cursor in cursors)
            {
                UIManager.DeRegisterWindowCursor((uint)cursor);
            }
            return true;
        }
    }
}
