/*
 * Runs the Create-a-Style compositor window as a single loaded instance, and handles dropping a
 * dragged material, color or color set onto a design object through a dialog with four buttons
 * that preview it on one of four pattern slots. StartTransferDialog snapshots the current preset
 * into mSavedPreset. It then hides panels, and the skewer's hide effect, through
 * OnSkewerTransInFinishedFirstPart, opens the dialog. Each selection first resets the current
 * preset from that snapshot and then applies mTransferData to the chosen slot. Cancel undoes and
 * confirm finalizes; both defer cleanup to simulator tasks that poll the design object's
 * Processing flag and stop once Instance becomes null. EndTransferDialog's skewer effect then
 * restores the panels only after mTransferCleanupInProgress clears.
 */
using System.Collections.Generic;
using Sims3.UI;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

#region Source_CASCompositorController
namespace Sims3.UI.CAS
{
    public partial class CASCompositorController : Window
    {
        #region Constants
        const string kInProgressMaterials = "InProgress";

        const uint kPatternUpdateInterval = 150;

        const string kMiscFilter = "Miscellaneous";
        const string kFavoriteFilter = "Favorite";
        #endregion

        #region Private methods

        /// <summary>
        /// Sets each of the four transfer buttons to preview the dragged item by mDragType. A
        /// material shows the cursor image. A color set copies four swatches from row 0 of
        /// mCursorMultiColorWindow. A single color copies the shade of mCursorColorWindow[0]. Each
        /// branch shows its own preview child and hides the other two. With any other drag type the
        /// buttons are left as they were, but the data is still stored.
        /// </summary>
        private void SetupTransferDialog(object transferData)
        {
            // Only a material drag gets its own caption; color and color-set drags share the color
            // caption.
            if (mDragType == DragType.Material)
            {
                mTransferDialogText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CreateAStyle:TransferMaterial");
            }
            else
            {
                mTransferDialogText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CreateAStyle:TransferColor");
            }

            for (int i = 0; i < 4; ++i)
            {
                Button button = mTransferButtons[i];
                if (mDragType == DragType.Material)
                {
                    button.GetChildByID(81929u, true).Visible = false;
                    button.GetChildByID(81934u, true).Visible = false;
                    Window thumb = button.GetChildByID(81928u, true) as Window;
                    if (thumb != null) //should never be null but we wrap it anyway just in case
                    {
                        ImageDrawable drawable = thumb.Drawable as ImageDrawable;
                        if (drawable != null)
                        {
                            // The button thumbnail reuses the exact image currently shown on the
                            // drag cursor.
                            drawable.Image = mCursorImage.Image;
                        }
                    }
                    button.GetChildByID(81927u, true).Visible = true;
                }
                else if (mDragType == DragType.MultiColor)
                {
                    button.GetChildByID(81927u, true).Visible = false;
                    button.GetChildByID(81934u, true).Visible = false;
                    // Swatch j sits at child ID 81930u + j and takes both shade and visibility
                    // from column j, so a pattern with fewer colors keeps its unused swatches
                    // hidden on the buttons too.
                    for (uint j = 0; j < 4; j++)
                    {
                        Window thumb = button.GetChildByID(81930u + j, true) as Window;
                        thumb.ShadeColor = mCursorMultiColorWindow[0, j].ShadeColor;
                        thumb.Visible = mCursorMultiColorWindow[0, j].Visible;
                    }
                    button.GetChildByID(81929u, true).Visible = true;
                }
                else if (mDragType == DragType.Color)
                {
                    button.GetChildByID(81927u, true).Visible = false;
                    button.GetChildByID(81929u, true).Visible = false;
                    Window thumb = button.GetChildByID(32u, true) as Window;
                    thumb.ShadeColor = mCursorColorWindow[0].ShadeColor;
                    button.GetChildByID(81934u, true).Visible = true;
                }
            }
            // Kept as a plain object; SelectTransferButton picks the ApplyMaterial overload from
            // its runtime type (Complate, Color or Color[]).
            mTransferData = transferData;

            for (int i = 0; i < 4; ++i)
            {
                // The skewer's pattern buttons and drag-over area stop taking the mouse while the
                // dialog is up; EndTransferDialog turns them back on.
                mMaterialsSkewerPatternButton[i].IgnoreMouse = true;
            }
            mMaterialsSkewerHoverDragOver.IgnoreMouse = true;
        }
        /// <summary>
        /// The snapshot must be taken before anything is previewed, because every button selection
        /// and a cancel restore the current preset from mSavedPreset. The remaining UI work is
        /// deferred to a simulator task instead of running inside this call.
        /// </summary>
        private void StartTransferDialog()
        {
            CopyPreset(mCurrentPreset, mSavedPreset);
            Audio.StartSound("ui_style_close");
            mPresetWindow.Visible = false;

            if (EnterFullEditMode != null)
                EnterFullEditMode();

            Simulator.AddObject(new OneShotFunctionTask(StartTransferDialogDask));
        }
        /// <summary>
        /// The handler is attached before the skewer is hidden, so that the effect started by this
        /// hide ends in OnSkewerTransInFinishedFirstPart, which is what finally shows the dialog.
        /// </summary>
        private void StartTransferDialogDask()
        {
            mTabHolder.Visible = false;
            mMaterialsBinWindow.Visible = false;

            mMaterialsSkewerWindow.EffectFinished += new UIEventHandler<UIHandledEventArgs>(OnSkewerTransInFinishedFirstPart);
            mMaterialsSkewerWindow.Visible = false;
        }
        /// <summary>
        /// Shared by cancel and confirm, after each has queued its cleanup task. Outside full
        /// design mode it leaves full edit mode. In full design mode it hides the skewer again, and
        /// that effect's end restores the panels through SkewerTransOutHelper. Both paths clear
        /// mTransferData and give the mouse back to the skewer.
        /// </summary>
        private void EndTransferDialog()
        {
            mMaterialsSkewerCollapsed = false;

            if (!mFullDesignMode)
            {
                if (ExitFullEditMode != null)
                    ExitFullEditMode();
            }

            mTransferDialogWindow.Visible = false;
            if (mFullDesignMode)
            {
                mMaterialsSkewerWindow.EffectFinished += new UIEventHandler<UIHandledEventArgs>(OnSkewerTransOutFinishedFirstPart);
                mMaterialsSkewerWindow.Visible = false;
                Audio.StartSound("ui_softwindow_close");
            }

            mTransferData = null;

            //snap to the state of the transfer dialog activation
            for (int i = 0; i < 4; ++i)
            {
                mMaterialsSkewerPatternButton[i].IgnoreMouse = false;
            }
            mMaterialsSkewerHoverDragOver.IgnoreMouse = false;
        }
        /// <summary>
        /// The button index (0 to 3) becomes the selected skewer pattern. Because the current
        /// preset is reset from the saved snapshot before applying, previews never stack. For
        /// example, choosing slot 1 and then slot 3 leaves only slot 3 changed. If mTransferData is
        /// null or of another type, the preset is still reset but nothing is applied.
        /// </summary>
        private void SelectTransferButton(uint button)
        {
            MaterialSkewerSelectedPattern = (int)button;

            //deselect other buttons, and let the button update itself.
            for (int i = 0; i < 4; ++i)
            {
                if(i == button)
                {
                    continue;
                }
                mTransferButtons[i].Selected = false;
                // Child 0 of each transfer button acts as its selection highlight; it is hidden
                // here and shown on the chosen button at the end.
                mTransferButtons[i].GetChildByIndex(0).Visible = false;
            }
            ApplyPresetToPreset(mSavedPreset, mCurrentPreset, false);

            if (mTransferData is Complate)
            {
                ApplyMaterial(mTransferData as Complate, (int)button, false, false);
            }
            else if (mTransferData is Color)
            {
                ApplyMaterial((Color)mTransferData, (int)button, false, false);
            }
            else if (mTransferData is Color[])
            {
                ApplyMaterial((mTransferData as Color[]), (int)button, false, false);
            }

            // button must be below 4, the length of mTransferButtons, or this indexing throws.
            mTransferButtons[button].Selected = true;
            mTransferButtons[button].GetChildByIndex(0).Visible = true;
        }
        /// <summary>
        /// Restores the snapshot and undoes the preview on the design object. The cleanup flag is
        /// raised before EndTransferDialog runs, so the skewer restore started there waits for
        /// CancelTransferHelper to finish.
        /// </summary>
        private void OnCancelTransfer(WindowBase sender, UIButtonClickEventArgs args)
        {
            ApplyPresetToPreset(mSavedPreset, mCurrentPreset, false);

            mCurrentDesignObject.Undo();
            mTransferCleanupInProgress = true;
            Simulator.AddObject(new OneShotFunctionTask(CancelTransferHelper));

            EndTransferDialog();

            args.Handled = true;
        }
        /// <summary>
        /// Yields with Sleep(0) until the design object stops processing, and quits whenever the
        /// controller has been unloaded. It then ends the design without keeping it, restores the
        /// preset again, and switches back to the pre-transfer object. The pre-transfer object is
        /// disposed only if it did not end up as the current one. Clearing the flag last releases
        /// SkewerTransOutHelper.
        /// </summary>
        private void CancelTransferHelper()
        {
            if (Instance == null)
                return;

            while (mCurrentDesignObject.Processing)
            {
                Simulator.Sleep(0);
                if (Instance == null)
                    return;
            }

            mCurrentDesignObject.EndDesign(false);

            ApplyPresetToPreset(mSavedPreset, mCurrentPreset, false);

            // With no pre-transfer object (nothing was being designed before the drop), the
            // dropped-on object stays current.
            if (mPreTransferObject != null)
            {
                SetNewDesignObject(mPreTransferObject);
                if (mCurrentDesignObject != mPreTransferObject) { mPreTransferObject.Dispose(); }
            }
            mPreTransferObject = null;

            mTransferCleanupInProgress = false;
        }

        /// <summary>
        /// Mirrors OnCancelTransfer but asks the design object to finalize the previewed result
        /// instead of undoing it, and uses ConfirmTransferHelper for the deferred cleanup.
        /// </summary>
        private void OnConfirmTransfer(WindowBase sender, UIButtonClickEventArgs args)
        {
            mCurrentDesignObject.RequestFinalize();

            mTransferCleanupInProgress = true;
            Simulator.AddObject(new OneShotFunctionTask(ConfirmTransferHelper));

            EndTransferDialog();

            args.Handled = true;
        }

        /// <summary>
        /// Unlike the cancel path, it neither ends the design nor restores the snapshot, so the
        /// last previewed preset stays in effect. It only waits for processing to settle before
        /// switching back to the pre-transfer object.
        /// </summary>
        private void ConfirmTransferHelper()
        {
            if (Instance == null)
                return;

            while (mCurrentDesignObject.Processing)
            {
                Simulator.Sleep(0);
                if (Instance == null)
                    return;
            }

            if (mPreTransferObject != null)
            {
                SetNewDesignObject(mPreTransferObject);
                if (mCurrentDesignObject != mPreTransferObject) { mPreTransferObject.Dispose(); }
            }
            mPreTransferObject = null;

            mTransferCleanupInProgress = false;
        }
        private void OnTransferButtonClick(WindowBase sender, UIButtonClickEventArgs args)
        {
            // Transfer button IDs are consecutive from 81923u, so the subtraction yields the slot
            // index; for example, ID 81925u selects slot 2.
            SelectTransferButton(sender.ID - 81923u);

            args.Handled = true;
        }
        #region ClickHelpers
        /// <summary>
        /// Acts only on the skewer's own effect. It unsubscribes at once so later hides of the
        /// skewer don't reopen the dialog, and defers the rest to a simulator task.
        /// </summary>
        private void OnSkewerTransInFinishedFirstPart(WindowBase sender, UIHandledEventArgs args)
        {
            if(sender == mMaterialsSkewerWindow)
            {
                mMaterialsSkewerWindow.EffectFinished -= new UIEventHandler<UIHandledEventArgs>(OnSkewerTransInFinishedFirstPart);
                Simulator.AddObject(new OneShotFunctionTask(SkewerTransInFinishedFirstPartHelper));

                args.Handled = true;
            }
        }
        /// <summary>
        /// Refreshes the skewer, then previews the transfer on whichever pattern slot the skewer
        /// already has selected, before showing the skewer and the dialog together.
        /// </summary>
        private void SkewerTransInFinishedFirstPartHelper()
        {
            if (Instance == null)
                return;
            UpdateMaterialSkewerTask();
            SelectTransferButton((uint)MaterialSkewerSelectedPattern);

            mMaterialsSkewerWindow.Visible = true;
            mTransferDialogWindow.Visible = true;
            Audio.StartSound("ui_softwindow_open");
        }

        /// <summary>
        /// The closing counterpart of OnSkewerTransInFinishedFirstPart: it unsubscribes after one
        /// call and defers the panel restore.
        /// </summary>
        private void OnSkewerTransOutFinishedFirstPart(WindowBase sender, UIHandledEventArgs args)
        {
            if (sender == mMaterialsSkewerWindow)
            {
                mMaterialsSkewerWindow.EffectFinished -= new UIEventHandler<UIHandledEventArgs>(OnSkewerTransOutFinishedFirstPart);
                Simulator.AddObject(new OneShotFunctionTask(SkewerTransOutHelper));

                args.Handled = true;
            }
        }
        /// <summary>
        /// Waits for the cancel or confirm helper to clear mTransferCleanupInProgress, so the
        /// skewer refresh reads the design object that is finally kept. Instance is checked again
        /// after the update, before any window is touched.
        /// </summary>
        private void SkewerTransOutHelper()
        {
            if (Instance == null)
                return;

            //gotta wait for the finalizing to complete before updating everything
            while (mTransferCleanupInProgress)
            {
                Simulator.Sleep(0);
                if (Instance == null)
                    return;
            }
            UpdateMaterialSkewerTask();
            if (Instance == null)
                return;

            mMaterialsSkewerWindow.Visible = true;
            mMaterialsBinWindow.Visible = true;
            mPresetWindow.Visible = true;
            mTabHolder.Visible = true;
            Audio.StartSound("ui_style_open");
        }
         
        #endregion
        #endregion

        #region Public Properties
        /// <summary>
        /// A change is ignored if the value is the same, the tool is in full design mode, or the
        /// transfer dialog is showing. Turning the tool off resets the scene cursor, cancels any
        /// drag and detaches the scene handlers. Turning it on attaches them only once startup has
        /// completed. The window's visibility follows the value.
        /// </summary>
        public bool DesignModeToolActive
        {
            get
            {
                return mDesignModeToolActive;
            }
            set
            {
                if (mDesignModeToolActive != value && !mFullDesignMode && !mTransferDialogWindow.Visible)
                {
                    Visible = value;
                    mDesignModeToolActive = value;
                    if (value == false)
                    {
                        UIManager.GetSceneWindow().CursorID = 0;
                        CancelDrag();
                        RemoveHandlersFromSceneWindow();
                    }
                    else
                    {
                        if(mbStartupCompleted)
                            AddHandlersToSceneWindow();
                    }
                }
            }
        }
        public bool DesignModeToolActiveOrStarting
        {
            get
            {
                return mDesignModeToolActiveOrStarting;
            }
            set
            {
                mDesignModeToolActiveOrStarting = value;
            }
        }
        public bool Dragging
        {
            get
            {
                // Every drag type except None counts as dragging.
                return mDragType != DragType.None;
            }
        }

        /// <summary>
        /// Set by Load and cleared by Unload; the deferred transfer helpers stop as soon as it
        /// reads null.
        /// </summary>
        public static CASCompositorController Instance
        {
            get
            {
                return sController;
            }
        }
        /// <summary>
        /// True if any queued object can undo. Both a null queue and an empty queue give false;
        /// Redoable below follows the same rule.
        /// </summary>
        public bool Undoable
        {
            get
            {
                if (mUndoRedoQueue == null)
                {
                    return false;
                }
                foreach (CompositorObject obj in mUndoRedoQueue)
                {
                    if (obj.Undoable)
                        return true;
                }
                return false;
            }
        }
        public bool Redoable
        {
            get
            {
                if (mUndoRedoQueue == null)
                {
                    return false;
                }
                foreach (CompositorObject obj in mUndoRedoQueue)
                {
                    if (obj.Redoable)
                        return true;
                }
                return false;
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Before the filter button exists, the getter reports true and the setter only changes the
        /// base window. Afterwards the getter mirrors the filter button, and the setter also
        /// toggles the combo box, close and cancel buttons and the scene cursor. When enabling over
        /// a CASCompositorObject, it clears the cursor and refreshes CAS hover. When enabling over
        /// anything else, it sets cursor 95342854u. When disabling, it sets cursor 4099u.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return (mFilterButton != null ? mFilterButton.Enabled : true);
            }
            set
            {
                base.Enabled = value;
                if (mFilterButton != null)
                {
                    mFilterButton.Enabled = value;
                    mMaterialComboBox.Enabled = value;
                    mMaterialsCloseButton.Enabled = value;
                    mMaterialsCancelButton.Enabled = value;
                    WindowBase scene = UIManager.GetSceneWindow();
                    if (scene != null)
                    {
                        if (value == true)
                        {
                            if (mCurrentDesignObject is CASCompositorObject)
                            {
                                scene.CursorID = 0;
                                CASController.Singleton.UpdateHover();
                            }
                            else
                            {
                                scene.CursorID = 95342854u;
                            }
                        }
                        else
                        {
                            scene.CursorID = 4099u;
                        }
                    }
                }
            }
        }
        #endregion

        #region Properties
        public string CurrentPresetStr
        {
            get
            {
                // Built from mCurrentPreset by CompositorUtil each time it is read.
                return CompositorUtil.GetPresetString(mCurrentPreset);
            }
        }
        #endregion

        #region Loading\Unloading

        /// <summary>
        /// In Create-a-Bot mode the CAB layout is loaded instead of the CAS one. Nothing is loaded
        /// while a layout is already held. If the window exported as ID 1 is not a
        /// CASCompositorController, the layout is shut down and released, leaving sLayout null so a
        /// later Load can try again.
        /// </summary>
        public static void Load()
        {
            ResourceKey compositorLayoutKey;
            if (Responder.Instance.CASModel.CASMode == CASMode.CreateABot)
                compositorLayoutKey = ResourceKey.CreateUILayoutKey("CABCompositor", 0);
            else
                compositorLayoutKey = ResourceKey.CreateUILayoutKey("CASCompositor", 0);

            //just to be safe
            if (sLayout == null)
            {
                sLayout = UIManager.LoadLayoutAndAddToWindow(compositorLayoutKey, UICategory.CAS);

                sController = sLayout.GetWindowByExportID(1) as CASCompositorController;

                if (sController == null)
                {
                    sLayout.Shutdown();
                    sLayout.Dispose();
                    sLayout = null;
                }
            }
        }

        /// <summary>
        /// Disposes every queued compositor object and empties the queue, hides the controller, and
        /// disposes it unless the UI designer is running. It then nulls the singleton, which makes
        /// pending transfer helpers return. With nothing loaded, both blocks are skipped.
        /// </summary>
        public static void Unload()
        {
            if (sController != null)
            {
                //cleanup some child tags, as they'll be destroyed before us
                for (int i = 0; i < 4; ++i)
                {
                    if (sController.mMaterialsSkewerPatternWindow[i] != null)
                    {
                        sController.mMaterialsSkewerPatternWindow[i].Tag = null;
                    }
                }

                //free our queue of stored materials in the event of a reload or unload of this layout
                if (sController.mUndoRedoQueue != null)
                {
                    foreach (CompositorObject obj in sController.mUndoRedoQueue)
                    {
                        obj.Dispose();
                    }
                    sController.mUndoRedoQueue.Clear();
                }

                sController.Visible = false;
                if (!UIManager.IsRunningDesigner)
                {
                    sController.Dispose();
                }

                sController = null;
            }

            //shutdown and destory the layout
            if (sLayout != null)
            {
                sLayout.Shutdown();
                sLayout.Dispose();
                sLayout = null;
            }
        }
        #endregion

        #region Variables
        /// <summary>
        /// True from a cancel or confirm click until its deferred helper finishes;
        /// SkewerTransOutHelper polls it before restoring the panels.
        /// </summary>
        bool mTransferCleanupInProgress;
        bool mDesignModeToolActiveOrStarting;
        bool mDesignModeToolActive;
        /// <summary>
        /// Decides in EndTransferDialog whether to leave full edit mode or animate the skewer back,
        /// and while set it blocks DesignModeToolActive changes.
        /// </summary>
        bool mFullDesignMode;
        WindowBase mMaterialsBinWindow;
        Window mMaterialsSkewerWindow;
        Window mTransferDialogWindow;
        WindowBase mPresetWindow;
        Button mFilterButton;
        ItemGrid mMaterialsWindowGrid;
        ColorPicker mMaterialsColorPicker;
        Button mColorsDragButton;
        Text mMaterialsNoContentText;
        Button mTab3Button;
        Button mTab4Button;
        WindowBase mMaterialsColorNumberWindow;
        WindowBase mMaterialsBinBackground;
        ComboBox mMaterialComboBox;
        Button mMaterialsSaveButton;
        Button mMaterialsShareButton;
        Button mMaterialsTrashButton;
        Button mMaterialsFavoriteButton;
        TextEdit mMaterialsColorHex;
        TextEdit mMaterialsColorRed;
        TextEdit mMaterialsColorBlue;
        TextEdit mMaterialsColorGreen;
        Button mUndoButton;
        Button mRedoButton;
        Button mMaterialsCloseButton;
        Button mMaterialsCancelButton;
        bool mUndoOnDelete;
        int mNumPatternColors;
        int mSelectedColorIndex;
        Vector3 mColorPickerColor;
        bool mColorFinalized;
        UIImage mNoMaterialImage;
        Button mPresetDragHitButton;
        Window mPresetDragHitTear;
        Window mTabHolder;
        Window mMaterialsSkewerHoverDragOver;
        Button mMaterialsSkewerCollapseButton;
        Text mMaterialsSkewerCollapseWindow;
        bool mMaterialsSkewerCollapsed;
        CompositorObject mDraggedPatternObject;
        int mDraggedColorPatternIndex;
        int mDraggedColorIndex;
        Window mMaterialsInsertionMarkers;
        Window mColorsInsertionMarkers;
        Text mTransferDialogText;
        Button mPresetFilterButton;
        Button mPresetSaveButton;
        Button mPresetTrashButton;
        Button mPresetShareButton;
        ItemGrid mPresetGrid;
        ImageDrawable mCursorImage;
        ImageDrawable mCursorNoDragImage;
        DragType mDragType;
        uint mTriggersHandle;
        bool mTriggerTransferOnReentry;
        ObjectGuid mPickupScript;
        WindowBase mClickedWin;
        Vector2 mMouseClickPos;
        CompositorObject mCurrentDesignObject;
        /// <summary>
        /// Both transfer helpers make this object current again and then set it to null.
        /// </summary>
        CompositorObject mPreTransferObject;
        /// <summary>
        /// Walked by Undoable and Redoable, and every entry is disposed by Unload.
        /// </summary>
        List<CompositorObject> mUndoRedoQueue;
        int mUndoRedoIndex;
        CompositorObject mHoverObject;
        int mHoverObjectIndex;
        /// <summary>
        /// Holds a Complate, a Color or a Color[] while the transfer dialog is open; it is null
        /// otherwise.
        /// </summary>
        object mTransferData;
        int mSavedScrollpoint;
        Vector2 mSavedBinPosition;
        ResourceKey mHoverPatternKey;
        ResourceKey mHoverPresetKey;
        string mCurrentFilter;
        bool mbStartupInited;
        bool mbStartupCompleted;
        bool mDebugTooltips;
        int mNumTextureChannels;
        bool mCollapseClicked;
        OneShotFunctionTask mPopulateItemGridTask;
        WindowPointer mBadPresetHelperPointer;
        WindowBase mBadPresetMask;
        uint mLastSelectedType;
        ItemGridCellClickEvent mDelayedClick;

        Window[] mMultiColorsThumb = new Window[4];
        Window[] mMaterialInsertionBrackets = new Window[5];
        Button[] mColorsPopupButton = new Button[4];
        Window[] mColorsPopupWindow = new Window[4];
        Window[] mColorsPopupPoint = new Window[4];
        Window[] mColorInsertionBrackets = new Window[5];
        Vector3[] mSavedColors = new Vector3[4];
        StopWatch mPatternUpdateTimer = StopWatch.Create(StopWatch.TickStyles.Milliseconds);

        Window[] mMaterialsSkewerPatternWindow = new Window[4];
        Button[] mMaterialsSkewerPatternButton = new Button[4];
        Window[] mMaterialsSkewerPatternLine = new Window[4];
        Button[] mMaterialsSkewerCollapseIcon = new Button[4];
        /// <summary>
        /// Starts at -1; SelectTransferButton sets it through MaterialSkewerSelectedPattern to the
        /// chosen slot, 0 to 3.
        /// </summary>
        int mMaterialSkewerSelectedPattern = -1;

        List<string>[] mMaterialsRedirector = new List<string>[4];

        int mDraggedPatternIndex = -1;

        Button[] mTransferButtons = new Button[4];

        /// <summary>
        /// One display name per pattern slot, matching the four slots used by the other
        /// four-element arrays.
        /// </summary>
        string[] kMaterialVariableNames = new string[] { "Pattern A", "Pattern B", "Pattern C", "Pattern D" };

        Window[] mCursorColorWindow = new Window[2];
        Window[,] mCursorPresetWindows = new Window[2, 4];
        ImageDrawable[,] mCursorPresetImages = new ImageDrawable[2, 4];
        /// <summary>
        /// Two rows of four swatches; SetupTransferDialog reads only row 0, here and in
        /// mCursorColorWindow.
        /// </summary>
        Window[,] mCursorMultiColorWindow = new Window[2, 4];

        readonly Vector2 kInvalidMousePos = new Vector2(-1f, -1f);

        /// <summary>
        /// Both presets start keyed "ObjectRgbMask" with empty maps of Complate by name.
        /// mSavedPreset is the snapshot that CopyPreset fills in StartTransferDialog and that
        /// selection and cancel apply back onto mCurrentPreset.
        /// </summary>
        KeyValuePair<string, Dictionary<string, Complate>> mCurrentPreset = new KeyValuePair<string, Dictionary<string, Complate>>("ObjectRgbMask", new Dictionary<string, Complate>());
        KeyValuePair<string, Dictionary<string, Complate>> mSavedPreset = new KeyValuePair<string, Dictionary<string, Complate>>("ObjectRgbMask", new Dictionary<string, Complate>());
        int mLastSkewerMaterialSelected = -1;

        bool mUpdateThumbnail = true;

        int mColorToSelect = -2;
        int mMaterialToSelect = -1;

        CASPart mInvalidCasPart = default(CASPart);

        ObjectGuid mCloseTask = ObjectGuid.InvalidObjectGuid;
        ObjectGuid mDelayGridClickScript = default(ObjectGuid);
        #endregion

        public CASCompositorController(uint winHandle) : base(winHandle)
        {
        }

        public override void Init()
        {
            // Subscribes OnDesignModeFoundPattern to the World's design-mode found-pattern event
            // when the window initializes.
            Sims3.SimIFace.World.OnDesignModeFoundPatternEventHandler += new Sims3.SimIFace.World.DesignModeFoundPatternEventHandler(OnDesignModeFoundPattern);
        }
    }
}
#endregion
